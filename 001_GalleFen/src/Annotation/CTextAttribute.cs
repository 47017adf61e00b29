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
    }
}
