/*
 * Verifies the SDK license through the native engine and turns the result into static boolean
 * permission flags that the rest of the library reads. LicenseVerify passes the key, a file flag
 * and two callbacks (machine name and process name) to CPDFNative.SDKInitialize. It then records
 * whether the result was success and asks the engine about each permission code in turn through
 * Permit. The permission codes are fixed integers grouped by module, following the bit layout that
 * Moudle and MoudleType describe. All state lives in static properties, so the most recent
 * LicenseVerify call decides what every caller sees.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using GalleFen.Import;
using GalleFen.Utils;
namespace GalleFen.NativeMethod
{
    /// <summary>
    /// Holds both the shift amounts (24 and 16) and the module numbers (1 and 2) in one enum; only
    /// the casts in MoudleType combine them.
    /// </summary>
    enum Moudle
    {
        PSO_MODULE_OFFSET = 24,
        PSO_MODULE_SUB_TYPE_OFFSET = 16,
        PSO_MODULE_PDF = 1,
        PSO_MODULE_CONVERSION = 2,
    }
    enum MoudleType
    {
        /// <summary>
        /// The module number starts at bit 24 and the sub-type at bit 16: PSO_MODULE_PDF_FLAG is 1
        /// &lt;&lt; 24 = 16777216, and the viewer sub-type is 1 &lt;&lt; 16 = 65536.
        /// </summary>
        PSO_MODULE_PDF_FLAG = ((int)Moudle.PSO_MODULE_PDF) << (int)Moudle.PSO_MODULE_OFFSET,
        PSO_MODULE_PDF_VIEWER_TYPE = 1 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_ANNOT_TYPE = 2 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_FORM_TYPE = 3 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_EDITOR_TYPE = 4 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_SECURITY_TYPE = 5 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_EDIT_TYPE = 6 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_CONVERSION_PDFA_TYPE = 7 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_COMPARE_TYPE = 8 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
        PSO_MODULE_PDF_SIGNATURE_TYPE = 9 << (int)Moudle.PSO_MODULE_SUB_TYPE_OFFSET,
    }
    enum ViewerPermission
    {
        /// <summary>
        /// Each value equals PSO_MODULE_PDF_FLAG plus its MoudleType sub-type plus one low bit, so
        /// 16777216 + 65536 + 1 = 16842753, followed by low bits 2, 4 and 8. The values are written
        /// as literals rather than computed, so a new code must be kept in step by hand.
        /// </summary>
        LICENSE_VIEWER_OUTLINE = 16842753,
        LICENSE_VIEWER_BOOKMARK = 16842754,
        LICENSE_VIEWER_RENDER = 16842756,
        LICENSE_VIEWER_SEARCH = 16842760,
    };

    enum AnnotationPermission
    {
        /// <summary>
        /// Sub-type 2 gives the base 16777216 + 131072 = 16908288; the low bits then run from 1 up
        /// to 2048, and LICENSE_ANNOT_XFDF is 16908288 + 2048.
        /// </summary>
        LICENSE_ANNOT_NOTE = 16908289,
        LICENSE_ANNOT_LINK = 16908290,
        LICENSE_ANNOT_FREETEXT = 16908292,
        LICENSE_ANNOT_SHAPE = 16908296,
        LICENSE_ANNOT_MARKUP = 16908304,
        LICENSE_ANNOT_STAMP_S = 16908320,
        LICENSE_ANNOT_STAMP_C = 16908352,
        LICENSE_ANNOT_INK = 16908416,
        LICENSE_ANNOT_SOUND = 16908544,
        LICENSE_ANNOT_DELETE = 16908800,
        LICENSE_ANNOT_FLATTEN = 16909312,
        LICENSE_ANNOT_XFDF = 16910336,
    };

    enum FormPermission
    {
        /// <summary>
        /// Sub-type 3 gives the base 16973824, plus 1 for the form code and 2 for form filling.
        /// </summary>
        LICENSE_FORM = 16973825,
        LICENSE_FORM_FILL = 16973826,
    };
    enum EditorPersmission
    {
        /// <summary>
        /// Sub-type 4 gives the base 17039360, with low bits 1, 2, 4 and 8.
        /// </summary>
        LICENSE_EDITOR_PAGE = 17039361,
        LICENSE_EDITOR_EXTRACT = 17039362,
        LICENSE_EDITOR_INFO = 17039364,
        LICENSE_EDITOR_CONVERT = 17039368,
    };

    enum SecurityPermission
    {
        /// <summary>
        /// Sub-type 5 gives the base 17104896; the low bits run up to 64 for
        /// LICENSE_SECURITY_BACKGROUND.
        /// </summary>
        LICENSE_SECURITY_ENCRYPT = 17104897,
        LICENSE_SECURITY_DECRYPT = 17104898,
        LICENSE_SECURITY_WATERMARK = 17104900,
        LICENSE_SECURITY_REDACTION = 17104904,
        LICENSE_SECURITY_HEADERFOOTER = 17104912,
        LICENSE_SECURITY_BATES = 17104928,
        LICENSE_SECURITY_BACKGROUND = 17104960,
    };

    enum EditPermission
    {
        /// <summary>
        /// Sub-type 6 gives the base 17170432, plus 1 and 2.
        /// </summary>
        LICENSE_EDIT_TEXT = 17170433,
        LICENSE_EDIT_IMAGE = 17170434,
    };

    enum PDFAPermission
    {
        /// <summary>
        /// Sub-type 7 gives the base 17235968, plus 1.
        /// </summary>
        LICENSE_CONVERSION_PDFA = 17235969,
    };

    enum ComparePermission
    {
        /// <summary>
        /// Sub-type 8 gives the base 17301504, plus 1.
        /// </summary>
        LICENSE_COMPARE = 17301505,
    };

    enum SignaturePermission
    {
        /// <summary>
        /// Sub-type 9 gives the base 17367040, plus 1.
        /// </summary>
        LICENSE_SIGNATURE = 17367041,
    };

    /// <summary>
    /// Declared Cdecl because the engine receives it only as a function pointer and must call it
    /// with that convention; DeviceFeatureCallback below follows the same rule.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate string AppIDCallback();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate string DeviceFeatureCallback();

    /// <summary>
    /// Error code in License Verification
    /// </summary>
    public enum LicenseErrorCode
    {
        /// <summary>
        /// License Verification Succeeded
        /// </summary>
        E_LICENSE_SUCCESS = 0,
        /// <summary>
        /// The value of LicenseKey is invaild.
        /// </summary>
        E_LICENSE_INVALID = -100,
        /// <summary>
        /// The license has expired (if it's License Mode).
        /// </summary>
        E_LICENSE_EXPIRE = -101,
        /// <summary>
        /// The API is not supported by current platform.
        /// </summary>
        E_LICENSE_UNSUPPORTED_PLATFORM = -102,
        E_LICENSE_UNSUPPORTED_ID = -103,
        /// <summary>
        /// The device is not registered under the license (Node-Lock mode).
        /// </summary>
        E_LICENSE_UNSUPPORTED_DEVICE = -104,
        /// <summary>
        /// The API is not permitted by the license (if it's License Validation By Feature). 
        /// </summary>
        E_LICENSE_PERMISSION_DENY = -105,
        E_LICENSE_UNINITIALIZED = -106,
        E_LICENSE_ILLEGAL_ACCESS = -1000,
        E_LICENSE_FILE_READ_FAILED = -1001,
    };

    /// <summary>
    /// Whether the SDK has been verified with a valid license.
    /// </summary>
    public enum LicenseIncorrectState
    {
        /// <summary>
        /// INCORRECT is 0, so LicenseState reads INCORRECT until LicenseVerify has run.
        /// </summary>
        INCORRECT = 0,
        CORRECT
    }

    /// <summary>
    /// Verifies the license with the engine and holds what it permits.
    /// </summary>
    public static class CPDFSDKVerifier
    {
        /// <summary>
        /// Written only by LicenseVerify; Permit reads it, so it must be assigned before any
        /// permission flag is computed.
        /// </summary>
        public static LicenseIncorrectState LicenseState { get; private set; }

        /// <summary>
        /// Every flag below starts false and is rewritten on each LicenseVerify call, so a failed
        /// call made after a successful one turns all of them off again.
        /// </summary>
        public static bool EditOutline { get; private set; }
        public static bool EditBookmark { get; private set; }
        public static bool RenderMode { get; private set; }
        public static bool TextSearch { get; private set; }
        public static bool AddNoteAnnot { get; private set; }
        public static bool AddLinkAnnot { get; private set; }
        public static bool AddFreeTextAnnot { get; private set; }
        public static bool AddShapeAnnot { get; private set; }
        public static bool AddMarkUpAnnot { get; private set; }
        public static bool AddStandardStampAnnot { get; private set; }
        public static bool AddCustomStampAnnot { get; private set; }
        public static bool AddInkAnnot { get; private set; }
        public static bool AddSoundAnnot { get; private set; }
        public static bool DeleteAnnot { get; private set; }
        public static bool FlattenAnnot { get; private set; }
        public static bool XFDFAnnot { get; private set; }
        public static bool EditForm { get; private set; }
        public static bool FillForm { get; private set; }
        public static bool EditorPage { get; private set; }
        public static bool EditorExtract { get; private set; }
        public static bool EditorInfo { get; private set; }
        public static bool EditorConvert { get; private set; }
        public static bool Encrypt { get; private set; }
        public static bool Decrypt { get; private set; }
        public static bool Watermark { get; private set; }
        public static bool Redaction { get; private set; }
        public static bool HeaderFooter { get; private set; }
        public static bool Bates { get; private set; }
        public static bool Background { get; private set; }
        public static bool EditText { get; private set; }
        public static bool EditImage { get; private set; }
        public static bool PDFA { get; private set; }
        public static bool Compare { get; private set; }
        public static bool Signature { get; private set; }

        /// <summary>
        /// Held in static readonly fields so the delegates stay reachable while the class is
        /// loaded, since a pointer from Marshal.GetFunctionPointerForDelegate is usable only while
        /// its delegate is alive. This one answers with the machine name.
        /// </summary>
        private static readonly DeviceFeatureCallback deviceFeatureCallback = () => System.Environment.MachineName;
        /// <summary>
        /// Answers with the current process name, which is the executable name without its
        /// extension.
        /// </summary>
        private static readonly AppIDCallback appIDCallback = () => System.Diagnostics.Process.GetCurrentProcess().ProcessName;

        /// <summary>
        /// Verify the license key (or the license file when isFile is true) and load the permissions it grants.
        /// </summary>
        public static LicenseErrorCode LicenseVerify(string license, bool isFile = false)
        {
            // The engine's integer result is cast straight to LicenseErrorCode, so a code the enum
            // does not declare still passes through and is returned unchanged.
            LicenseErrorCode result = (LicenseErrorCode)CPDFNative.SDKInitialize(license, isFile,
                Marshal.GetFunctionPointerForDelegate(deviceFeatureCallback), Marshal.GetFunctionPointerForDelegate(appIDCallback));
            // Only an exact 0 counts as CORRECT; any other code, negative or unknown, leaves the
            // state INCORRECT.
            LicenseState = result == LicenseErrorCode.E_LICENSE_SUCCESS ? LicenseIncorrectState.CORRECT : LicenseIncorrectState.INCORRECT;

            // Each flag is asked about separately; after a failed verification Permit
            // short-circuits, and every flag becomes false without calling the engine.
            EditOutline = Permit((int)ViewerPermission.LICENSE_VIEWER_OUTLINE);
            EditBookmark = Permit((int)ViewerPermission.LICENSE_VIEWER_BOOKMARK);
            RenderMode = Permit((int)ViewerPermission.LICENSE_VIEWER_RENDER);
            TextSearch = Permit((int)ViewerPermission.LICENSE_VIEWER_SEARCH);
            AddNoteAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_NOTE);
            AddLinkAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_LINK);
            AddFreeTextAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_FREETEXT);
            AddShapeAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_SHAPE);
            AddMarkUpAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_MARKUP);
            AddStandardStampAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_STAMP_S);
            AddCustomStampAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_STAMP_C);
            AddInkAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_INK);
            AddSoundAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_SOUND);
            DeleteAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_DELETE);
            FlattenAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_FLATTEN);
            XFDFAnnot = Permit((int)AnnotationPermission.LICENSE_ANNOT_XFDF);
            EditForm = Permit((int)FormPermission.LICENSE_FORM);
            FillForm = Permit((int)FormPermission.LICENSE_FORM_FILL);
            EditorPage = Permit((int)EditorPersmission.LICENSE_EDITOR_PAGE);
            EditorExtract = Permit((int)EditorPersmission.LICENSE_EDITOR_EXTRACT);
            EditorInfo = Permit((int)EditorPersmission.LICENSE_EDITOR_INFO);
            EditorConvert = Permit((int)EditorPersmission.LICENSE_EDITOR_CONVERT);
            Encrypt = Permit((int)SecurityPermission.LICENSE_SECURITY_ENCRYPT);
            Decrypt = Permit((int)SecurityPermission.LICENSE_SECURITY_DECRYPT);
            Watermark = Permit((int)SecurityPermission.LICENSE_SECURITY_WATERMARK);
            Redaction = Permit((int)SecurityPermission.LICENSE_SECURITY_REDACTION);
            HeaderFooter = Permit((int)SecurityPermission.LICENSE_SECURITY_HEADERFOOTER);
            Bates = Permit((int)SecurityPermission.LICENSE_SECURITY_BATES);
            Background = Permit((int)SecurityPermission.LICENSE_SECURITY_BACKGROUND);
            EditText = Permit((int)EditPermission.LICENSE_EDIT_TEXT);
            EditImage = Permit((int)EditPermission.LICENSE_EDIT_IMAGE);
            PDFA = Permit((int)PDFAPermission.LICENSE_CONVERSION_PDFA);
            Compare = Permit((int)ComparePermission.LICENSE_COMPARE);
            Signature = Permit((int)SignaturePermission.LICENSE_SIGNATURE);
            // The raw code is returned even on failure, so callers can tell, for example,
            // E_LICENSE_EXPIRE (-101) from E_LICENSE_PERMISSION_DENY (-105).
            return result;
        }

        /// <summary>
        /// A permission holds only when the license verified and SDKCheckPermission returns 0 for
        /// its code; any nonzero answer counts as denied.
        /// </summary>
        private static bool Permit(int permission)
        {
            return LicenseState == LicenseIncorrectState.CORRECT && CPDFNative.SDKCheckPermission(permission) == 0;
        }
    }
}
