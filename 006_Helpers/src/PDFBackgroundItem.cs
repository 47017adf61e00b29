/*
 * Plain data describing a page background, whether color or image, with placement, opacity and
 * page-range defaults. It derives from EventArgs so an instance can be passed in an event.
 */
using System;
using System.Collections.Generic;
using GalleFen.PDFDocument;

namespace PDFSettings
{
    public class PDFBackgroundList : List<PDFBackgroundItem>
    {
        public PDFBackgroundList():base()
        {

        }
    }

    public class PDFBackgroundItem:EventArgs
    {
        public C_Background_Type type;
        public string pageRange;
        public float horizOffset=0;
        public int imageWidth;
        public int imageHeight;
        public float rotation;
        public float vertOffset=0;
        public string templeteName = "Background";
        public byte[] bgColor = new byte[] { 255, 0, 0 };
        public C_Background_Horizalign horizalign = C_Background_Horizalign.BG_HORIZALIGN_CENTER;
        public string previeImagePath = "";
        public string imagepath = "";
        public byte opacity = 230;
        public float scale = (float)1.0;
        public C_Background_Vertalign vertalign = C_Background_Vertalign.BG_VERTALIGN_CENTER;
        /// <summary>
        /// Spacings of 10 and 20 millimetres are converted through Helpers.Dpi at construction: at
        /// 96 DPI, 10 * 96 / 25.4 gives about 37.8.
        /// </summary>
        public float horizontalSpacing = (float)(10 * Helpers.Dpi/25.4);
        public float verticalSpacing = (float)(20 * Helpers.Dpi/25.4);
        public bool isCanPrint = true;
        public bool isCanView = true;
        public string pageangeMode = "ALL";
    }
}
