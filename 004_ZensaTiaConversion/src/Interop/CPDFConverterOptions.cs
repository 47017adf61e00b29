namespace RenvoNor.Interop
{
    /// <summary>
    /// Base options for native conversion
    /// </summary>
    internal abstract class ConverterOptionsBase
    {
        /// <summary>
        /// Whether to contain images
        /// </summary>
        public bool IsContainImag = true;

        /// <summary>
        /// Whether to merge images
        /// </summary>
        public bool IsImgsMerge = true;

        /// <summary>
        /// Image DPI calculation type
        /// </summary>
        public RenvoNor.Native.ImageDpi ImgPixel = RenvoNor.Native.ImageDpi.IMG_300;

        /// <summary>
        /// Whether to contain annotations
        /// </summary>
        public bool IsContainAnnot = true;

        /// <summary>
        ///  Whether to rasterize annotations
        /// </summary>
        public bool IsAnnotToImg = true;

        /// <summary>
        /// Whether to rasterize paths
        /// </summary>
        public bool IsPathToImg = true;

        /// <summary>
        /// Whether to contain transparent text
        /// </summary>
        public bool IsContainEmptyChar = true;
    }
}
