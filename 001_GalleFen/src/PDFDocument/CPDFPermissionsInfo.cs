namespace GalleFen.PDFDocument
{


    /// <summary>
    /// CPDF Permissions Information.
    /// </summary>
    public class CPDFPermissionsInfo
    {
        /// <summary>
        /// Allow Printing.
        /// </summary>
        public bool AllowsPrinting { get; set; } = true;

        /// <summary>
        /// Allow High Quality Printing.
        /// </summary>
        public bool AllowsHighQualityPrinting { get; set; } = true;
        /// <summary>
        /// Allow Copying.
        /// </summary>
        public bool AllowsCopying { get; set; } = true;

        /// <summary>
        /// Allow Document Changes.
        /// </summary>
        public bool AllowsDocumentChanges { get; set; } = true;

        /// <summary>
        /// Allow Document Assembly.
        /// </summary>
        public bool AllowsDocumentAssembly { get; set; } = true;
        /// <summary>
        /// Allow Commenting.
        /// </summary>
        public bool AllowsCommenting { get; set; } = true;

        /// <summary>
        /// Allow Filling in Form Fields.
        /// </summary>
        public bool AllowsFormFieldEntry { get; set; } = true;

        /// <summary>
        /// The parameterless constructor leaves all permissions at their default of true.
        /// </summary>
        public CPDFPermissionsInfo() { }
    }
}
