namespace GalleFen.DigitalSign
{
    /// <summary>
    /// Represents the configuration for a PDF signature.
    /// </summary>
    public class CPDFSignatureConfig
    {
        /// <summary>
        /// Gets or sets a value indicating whether to draw only content.
        /// </summary>
        public bool IsDrawOnlyContent { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether to draw the logo.
        /// </summary>
        public bool IsDrawLogo { get; set; } = false;
        /// <summary>
        /// Gets or sets a value indicating whether the content is aligned to the left.
        /// </summary>
        public bool IsContentAlignLeft { get; set; } = false;
        /// <summary>
        /// Gets or sets the content of the PDF signature.
        /// </summary>
        public string Content { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the text of the PDF signature.
        /// </summary>
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the content color of the PDF signature.
        /// </summary>
        public float[] ContentColor { get; set; } = new float[] { 1.0f, 0.0f, 0.0f };
        /// <summary>
        /// Gets or sets the text color of the PDF signature.
        /// </summary>
        public float[] TextColor { get; set; } = new float[] { 1.0f, 0.0f, 0.0f };
        /// <summary>
        /// Gets or sets the logo bitmap of the PDF signature.
        /// </summary>
        public System.Drawing.Bitmap LogoBitmap { get; set; } = null;
        /// <summary>
        /// Gets or sets the image bitmap of the PDF signature.
        /// </summary>
        public System.Drawing.Bitmap ImageBitmap { get; set; } = null;
    }
}
