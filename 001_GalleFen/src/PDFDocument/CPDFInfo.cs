using System;

namespace GalleFen.PDFDocument
{
    /// <summary>
    /// Document information
    /// </summary>
    public class CPDFInfo
    {
        /// Gets or sets the document title
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the document author
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// Gets or sets the document subject
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// Gets or sets the document creator
        /// </summary>
        public string Creator { get; set; }
        /// <summary>
        /// Gets or sets the document producer
        /// </summary>
        public string Producer { get; set; }
        /// <summary>
        /// Gets or sets the document creation date
        /// </summary>
        public string CreationDate { get; set; }
        /// <summary>
        /// Gets or sets the document modification date
        /// </summary>
        public string ModificationDate { get; set; }
        /// <summary>
        /// Gets or sets the document keywords
        /// </summary>
        public string Keywords { get; set; }
        /// <summary>
        /// Gets or sets the document version
        /// </summary>
        public string Version { get; set; }

    }
}
