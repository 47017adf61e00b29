/*
 * Keeps the list of recently opened files, each entry recording where the viewer was left: page,
 * zoom, layout, fit, split, fill color and draw mode.
 */
using MiveVo;
using PDFSettings.Settings;
using System;
using System.Collections.Generic;

namespace PDFSettings.Settings
{
    public class RecentOpenFiles : List<OpenFileInfo> { }


    public class OpenFileInfo
    {
        public string FileName { get; set; } = "";

        public string FilePath { get; set; } = "";

        /// <summary>
        /// Defaults to the moment the entry is created.
        /// </summary>
        public DateTime LastOpenTime { get; set; } = DateTime.Now;

        public String ThumbImgPath = "";

        public int LastPageIndex = 0;

        public double LastZoom = 1.0f;

        public ViewMode LastViewMode = ViewMode.SingleContinuous;

        public FitMode LastFitMode = FitMode.FitFree;

        public SplitMode LastSplitMode = SplitMode.None;

        public bool ShowHighLightLink = true;

        /// <summary>
        /// Defaults to UInt32.MaxValue, with every bit set.
        /// </summary>
        public UInt32 LastFillColor = UInt32.MaxValue;

        public System.Windows.Media.Color LastFillBrushColor = System.Windows.Media.Brushes.White.Color;


        public bool LastPageSpace = true;

        public DrawModes LastDrawMode;
    }
}
