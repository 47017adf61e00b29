namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Font of the text an annotation shows: name, size and RGB colour (0-255).
    /// </summary>
    public class CTextAttribute
    {
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public byte[] FontColor { get; set; }

        /// <summary>
        /// Names of the standard fonts an annotation can show: family, bold and italic.
        /// </summary>
        public static class CFontNameHelper
        {
            /// <summary>
            /// Font family.
            /// </summary>
            public enum FontType
            {
                Unknown = -1,
                Courier,
                Helvetica,
                Times_Roman
            }

            /// <summary>
            /// Gets the family of a font name (a standard font name such as "Times-Bold", or a system font name such as "Arial").
            /// </summary>
            /// <param name="fontName">font name</param>
            /// <returns>font family</returns>
            public static FontType GetFontType(string fontName)
            {
                if (string.IsNullOrEmpty(fontName))
                {
                    return FontType.Unknown;
                }
                string name = fontName.ToLower();
                if (name.Contains("courier"))
                {
                    return FontType.Courier;
                }
                if (name.Contains("helvetica") || name.Contains("arial"))
                {
                    return FontType.Helvetica;
                }
                if (name.Contains("times"))
                {
                    return FontType.Times_Roman;
                }
                return FontType.Unknown;
            }

            /// <summary>
            /// Gets whether a font name is bold.
            /// </summary>
            public static bool IsBold(string fontName)
            {
                return !string.IsNullOrEmpty(fontName) && fontName.ToLower().Contains("bold");
            }

            /// <summary>
            /// Gets whether a font name is italic.
            /// </summary>
            public static bool IsItalic(string fontName)
            {
                if (string.IsNullOrEmpty(fontName))
                {
                    return false;
                }
                string name = fontName.ToLower();
                return name.Contains("italic") || name.Contains("oblique");
            }

            /// <summary>
            /// Gets the standard font name of a family in bold and/or italic, e.g. "Helvetica-BoldOblique".
            /// </summary>
            /// <param name="fontType">font family</param>
            /// <param name="isBold">bold</param>
            /// <param name="isItalic">italic</param>
            /// <returns>standard font name</returns>
            public static string ObtainFontName(FontType fontType, bool isBold, bool isItalic)
            {
                string family = "Helvetica";
                string italic = "Oblique";
                if (fontType == FontType.Courier)
                {
                    family = "Courier";
                }
                else if (fontType == FontType.Times_Roman)
                {
                    family = "Times";
                    italic = "Italic";
                }
                string style = (isBold ? "Bold" : "") + (isItalic ? italic : "");
                if (style == "")
                {
                    return fontType == FontType.Times_Roman ? "Times-Roman" : family;
                }
                return family + "-" + style;
            }
        }
    }
}
