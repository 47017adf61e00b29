/*
 * Describes header, footer and Bates numbering settings as data. Each item holds numbering options
 * plus an array of text entries, and each entry is tagged with one of six page positions. Both
 * list types share the same item class.
 */
using System.Collections.Generic;
using GalleFen.PDFDocument;
using MiveVo;

namespace PDFSettings
{
    public class HeaderFooterList : List<BatesHeaderFooterItem> { }
    public class BatesList : List<BatesHeaderFooterItem> { }
    public class BatesHeaderFooterItem 
    {
        public string FileName { get; set; }=string.Empty;
        public string PageRange { get; set; } = "0";

        public int StarPagetNumber { get; set; } = 1;

        public string Prefix { get; set; } = string.Empty;

        public string Suffix { get; set; } = string.Empty;

        public int DigitNumber { get; set; } = 1;

        public string PageNumberFormat { get; set; } = "1";

        public string DateTimeFormat { get; set; } = "m/d";

        /// <summary>
        /// Has no initializer, so it is null until assigned; each entry's textTag picks its
        /// position.
        /// </summary>
        public contentItem[] TextData { get; set; }

        public float[] margin { get; set; }

        public string PageRangeTag { get; set; } = "All";

    }

    public enum BateHeaderFooter_ContentType
    {
        L_Header, C_Header, R_Header, L_Footer, C_Footer, R_Footer,
    }

    public struct contentItem
    {
        public string text { set; get; }

        public BateHeaderFooter_ContentType textTag { get; set; }

        public string fontName;

        public float fontSize;

        /// <summary>
        /// Font color is stored as three separate float components rather than as a color type.
        /// </summary>
        public float fontColorR;

        public float fontColorG;

        public float fontColorB;
    }
}
