/*
 * Saved signature list; each entry holds data text, an image file path and an image flag.
 */
using System.Collections.Generic;

namespace PDFSettings
{
    public class SignatureList:List<ImageItem> { }

    public class ImageItem
    {
        public string Filesdata { set; get; }

        public string ImageFilePath { set; get; }

        public bool IsImage { set; get; }
    }
}
