namespace GalleFen.PDFDocument
{
    /// <summary>
    /// PDF Destinantion.
    /// </summary>
    public class CPDFDestination
    {
        /// <summary>
        /// pageIndex.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Position x
        /// </summary>
        public float Position_X { get; set; }

        /// <summary>
        /// Position y
        /// </summary>
        public float Position_Y { get; set; }

        /// <summary>
        /// Zoom.
        /// </summary>
        public float Zoom { get; set; }  
    }
}
