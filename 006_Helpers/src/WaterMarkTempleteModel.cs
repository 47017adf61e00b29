/*
 * Plain data for a watermark template, either text or image, with font, color, placement, spacing
 * and page-range defaults. It derives from EventArgs so an instance can be passed in an event.
 */
using System;
using System.Collections.Generic;
using GalleFen.PDFWatermark;
using MiveVo;

namespace PDFSettings
{
    public class WaterMarkTempleteList : List<WaterMarkTemplete> { }

    public class WaterMarkTemplete : EventArgs
    {
        public C_Watermark_Type type;
        public string pageRange;
        public float horizOffset = 0;
        public int imageWidth = 0;
        public int imageHeight = 0;
        public float rotation;
        public float vertOffset = 0;
        public bool isFullScreen = false;
        public string templeteName = "Watermark";
        public string fontName = "Helvetica";
        public float fontSize = (float)48;
        public C_Watermark_Horizalign horizalign = C_Watermark_Horizalign.WATERMARK_HORIZALIGN_CENTER;
        public string previeImagePath = "";
        public string imagepath = "";
        public byte opacity = 230;
        public float scale = (float)1.0;
        public string text = "Watermark";
        /// <summary>
        /// Color is held as a three-byte array rather than as a color type.
        /// </summary>
        public byte[] textcolor = new byte[] { 255, 0, 0 };
        public C_Watermark_Vertalign vertalign = C_Watermark_Vertalign.WATERMARK_VERTALIGN_CENTER;
        /// <summary>
        /// 10 mm and 20 mm are converted through Helpers.Dpi when the instance is created: at 96
        /// DPI, 20 * 96 / 25.4 gives about 75.6.
        /// </summary>
        public float horizontalSpacing = (float)(10 * Helpers.Dpi / 25.4);
        public float verticalSpacing = (float)(20 * Helpers.Dpi / 25.4);
        public bool isfront = true;
        public string pageangeMode = "ALL";
    }
}
