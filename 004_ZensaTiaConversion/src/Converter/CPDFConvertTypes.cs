/*
 * Declares the converter's public vocabulary: which output format to produce, which result codes a
 * conversion can report, and the shape of the progress callback handed to native code.
 */
namespace RenvoNor.Converter
{
    using RenvoNor.Options;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;

    public enum CPDFConvertType
    {
        CPDFConvertTypeWord,
        CPDFConvertTypePPT,
        CPDFConvertTypeExcel,
        CPDFConvertTypeTxt,
        CPDFConvertTypeCsv,
        CPDFConvertTypeImg,
        CPDFConvertTypeRtf,
        CPDFConvertTypeHtml,
        CPDFConvertTypeJsonTable,
        CPDFConvertTypeJsonText,
        CPDFConvertTypeJsonPDF,
        CPDFConvertTypePDFSearchable
    }

    public enum ConvertError
    {
        e_ErrSuccess,
        e_ErrCancel,
        e_ErrFile,
        e_ErrPDFPassword,
        e_ErrPDFPage,
        e_ErrPDFFormat,
        e_ErrPDFSecurity,
        e_ErrOutOfMemory,
        e_ErrIO,
        e_ErrCompress,
        /// <summary>
        /// The explicit 20 leaves 10 to 19 unassigned, and the license codes then run from 20 to
        /// 28.
        /// </summary>
        e_ErrLicenseInvalid = 20,
        e_ErrLicenseExpire,
        e_ErrLicenseUnsupportedPlatform,
        e_ErrLicenseUnsupportedID,
        e_ErrLicenseUnsupportedDevice,
        e_ErrLicensePermissionDeny,
        e_ErrLicenseUninitialized,
        e_ErrLicenseIllegalAccess,
        e_ErrLicenseFileReadFailed,
        /// <summary>
        /// No-table is 40 and OCR failure is 41; unknown is 100.
        /// </summary>
        e_ErrNoTable = 40,
        e_ErrOCRFailure,
        e_ErrUnknown = 100,
        /// <summary>
        /// 0x3e8 is 1000, so e_ErrConverting is 1001.
        /// </summary>
        e_ErrLibraryNotLoad = 0x3e8,
        e_ErrConverting
    }

    /// <summary>
    /// Cdecl lets native code call this with the page index.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnProgress(int pageIndex);
}
