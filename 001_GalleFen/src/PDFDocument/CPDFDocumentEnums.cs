using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using GalleFen.Tool;
using GalleFen.Import;
using GalleFen.Utils;
using System.Collections.Concurrent;
using System.IO;

using System.Windows;
using GalleFen.Compare;
using GalleFen.DigitalSign;
using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;

namespace GalleFen.PDFDocument
{
    /// <summary>
    /// Document error codes in GalleFen
    /// When an error occurs or an invalid document object is produced to call related methods, there will be a specific error code
    /// </summary>
    public enum CPDFDocumentError
    {
        /// <summary>
        /// No error(0)
        /// </summary>
        CPDFDocumentErrorSuccess = 0,
        /// <summary>
        /// Unknown error(1)
        /// </summary>
        CPDFDocumentUnknownError = 1,
        /// <summary>
        /// File error(2)
        /// This type of error is returned, usually because the PDF file does not exist or the file path is incorrectly set
        /// When the file path or file format does not meet the requirements
        /// We will return the [FILE ERROR] to inform you of this error
        /// You can check to see if the file path is correct
        /// And can try again using the File Security Access Scenario Description
        /// If the path is correct, it is recommended that you try a different PDF file to determine if this error type `[FILE ERROR] is caused by the incorrect format of the PDF file
        /// </summary>
        CPDFDocumentFileError = 2,
        /// <summary>
        /// File format error(3)
        /// The path of the PDF you are trying to load is correct.
        /// But the file content is not in PDF format=.pdf file format error
        /// We will return FORMAT ERROR, word that is all files other than .pdf file format
        /// Or a .pdf file but the content is in another format.
        /// Can be directly determined as an error in the format of the PDF file
        /// The PDF file that needs to be loaded has failed to parse
        /// It is recommended that you try a different PDF file to determine whether FORMAT ERROR is caused by a malformed PDF file
        /// </summary>
        CPDFDocumentFormatError = 3,
        /// <summary>
        /// Password error(4)
        /// The password is not the correct password to open the file, which may be a wrong password or an empty password
        /// Refer to the documentation "5.1 File Security Access Scenario Description" to learn the corresponding method to open the PDF file with password
        /// </summary>
        CPDFDocumentPasswordError = 4,
        /// <summary>
        /// Security error(5)
        /// SDK does not have permission to open the file, you need to confirm the file has read permission
        /// If you are unsure, you can refer to the 7.3 5.1 File Security Access Scenario Description
        /// </summary>
        CPDFDocumentSecurityError = 5,
        /// <summary>
        /// Page error(6)
        /// Indicates that the loaded file page is damaged, not all pages will be loaded
        /// </summary>
        CPDFDocumentPageError = 6,
    }
    /// <summary>
    /// PDF file encyption level
    /// </summary>
    public enum CPDFDocumentEncryptionLevel
    {
        /// <summary>
        /// Low encryption – RC4 40 bits
        /// </summary>
        CPDFDocumentEncryptionLevelRC4 = 0,
        /// <summary>
        /// Middle encryption – AES 128 bits
        /// </summary>
        CPDFDocumentEncryptionLevelAES128,
        /// <summary>
        /// High encryption – AES 256 bits
        /// </summary>
        CPDFDocumentEncryptionLevelAES256,
        /// <summary>
        /// No Encrypt
        /// </summary>
        CPDFDocumentEncryptionLevelNoEncryptAlgo,
    }

    /// <summary>
    /// Internal enum with implicit values: ScaleToFill = 0, ScaleAspectFit = 1 and so on up to
    /// BottomRight = 11. Any value stored or passed as a number depends on this order staying
    /// fixed.
    /// </summary>
    internal enum CPDFDocumentImageMode
    {
        CPDFDocumentImageModeScaleToFill,
        CPDFDocumentImageModeScaleAspectFit,
        CPDFDocumentImageModeScaleAspectFill,
        CPDFDocumentImageModeCenter,
        CPDFDocumentImageModeTop,
        CPDFDocumentImageModeBottom,
        CPDFDocumentImageModeLeft,
        CPDFDocumentImageModeRight,
        CPDFDocumentImageModeTopLeft,
        CPDFDocumentImageModeTopRight,
        CPDFDocumentImageModeBottomLeft,
        CPDFDocumentImageModeBottomRight
    }

    /// <summary>
    /// Implicit values: None = 0, User = 1, Owner = 2. Inserting a member before Owner changes its
    /// number.
    /// </summary>
    internal enum CPDFDocumentPermissions
    {
        CPDFDocumentPermissionsNone,
        CPDFDocumentPermissionsUser,
        CPDFDocumentPermissionsOwner,
    }

}
