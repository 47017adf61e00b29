/*
 * Declares the managed entry points into the native GalleFen.dll library. Apart from the DLLName
 * constant, every member is a static extern P/Invoke stub, grouped by region: license, document,
 * page, text, annotations, form widgets, signatures, watermark, background, header and footer,
 * editing, comparison and measurement. No managed logic runs here. Callers hold native handles as
 * IntPtr values, and a handle one import returns (document, page, annotation, edit area and so on)
 * becomes the first argument of the imports that work on it. Strings cross as UTF-16 where
 * CharSet.Unicode is set and as ANSI otherwise, bool results marked I1 are read as one byte, and
 * raw IntPtr buffers and callbacks are memory the caller provides and keeps alive.
 */
using GalleFen.Compare;
using GalleFen.Measure;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using GalleFen.PDFWatermark;
using System;
using System.Runtime.InteropServices;
using System.Security;
using C_EncryptAlgorithm = GalleFen.PDFDocument.CPDFDocumentEncryptionLevel;

namespace GalleFen.Import
{
    /// <summary>
    /// The enums and structs used in these signatures come from the namespaces imported above, and
    /// they are marshaled by value or by layout. Their member values and field order must match
    /// what the native exports read and write, because nothing here converts or checks them. The
    /// class is internal, so this raw surface stays inside the assembly.
    /// </summary>
    internal class CPDFImport
    {
        /// <summary>
        /// Every DllImport below names this one module. The runtime resolves it on the first call
        /// to any import and throws DllNotFoundException then if the file cannot be loaded. A
        /// missing export surfaces as EntryPointNotFoundException only when that particular method
        /// is first called, so one bad entry point does not stop the others from working.
        /// </summary>
        private const string DLLName = "GalleFen.dll";

        #region License
        /// <summary>
        /// No CharSet is set, so key, secret and identifier are marshaled as ANSI strings. The two
        /// ref arguments are outputs the native side writes into: pass initialized locals and read
        /// LicensePermission_Cpp and type after the call. current_time is a 32-bit int, so any time
        /// value passed in must fit that range.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SDKLicenseVerify")]
        public extern static int SDKLicenseVerify(string key, string secret, string identifier, int current_time, ref LicensePermission_Cpp permission, ref int type);

        /// <summary>
        /// The I1 return attribute reads exactly one byte as the bool, so any non-zero byte becomes
        /// true and the upper bytes of the native return register are ignored.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsSDKDeveloper")]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool IsSDKDeveloper();

        /// <summary>
        /// The license text crosses as UTF-16 because of CharSet.Unicode, while isFile, lacking
        /// MarshalAs, crosses as a four-byte BOOL. The two callback arguments are raw function
        /// pointers. If they come from Marshal.GetFunctionPointerForDelegate, the delegates must
        /// stay referenced for as long as the native library may call them, or the garbage
        /// collector can reclaim them. The short result is handed back unchanged for the caller to
        /// test.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SDKInitialize")]
        public extern static short SDKInitialize(string license, bool isFile, IntPtr dfCallback, IntPtr idCallback);

        /// <summary>
        /// The permission goes out as a plain int, so a caller holding an enum must cast it to its
        /// underlying value. The short result comes back uninterpreted.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SDKCheckPermission")]
        public extern static short SDKCheckPermission(int permission);

        /// <summary>
        /// Returns nothing, so managed code learns of no failure from this call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SDKTerminate")]
        public extern static void SDKTerminate();
        #endregion

        #region Document
        /// <summary>
        /// The handle comes back as an opaque IntPtr. The marshaler neither tracks nor frees it, so
        /// releasing it is the caller's job, and the docPtr parameters throughout this class take
        /// this value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitDocument")]
        public static extern IntPtr InitDocument();

        /// <summary>
        /// Takes the same handle InitDocument returned. The managed IntPtr is a plain value and
        /// still holds the old address afterwards, so callers must stop using it or reset it
        /// themselves.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ClearDocument")]
        public static extern void ClearDocument(IntPtr docPtr);

        /// <summary>
        /// Works on a handle that already exists, so InitDocument has to run first. The outcome is
        /// read as a one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CreateDocument")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CreateDocument(IntPtr docPtr);

        /// <summary>
        /// Path and password go out as UTF-16, so non-ASCII file names and passwords reach the
        /// native side intact. The result is read as the CPDFDocumentError enum from its underlying
        /// integer, so that enum's numbering must match the native status codes.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "LoadDocument")]
        public static extern CPDFDocumentError LoadDocument(IntPtr docPtr, string path, string password);

        /// <summary>
        /// The access structure is passed as a pointer to its marshaled layout instead of a file
        /// path. Unlike LoadDocument, no CharSet is set here, so the password is marshaled as ANSI
        /// text. If the structure carries delegates, they must stay referenced while the native
        /// side can still call them.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "LoadDocumentByStream")]
        public static extern CPDFDocumentError LoadDocumentByStream(IntPtr docPtr, [MarshalAs(UnmanagedType.LPStruct)] FPDF_FILEACCESS access, string password);

        /// <summary>
        /// Each of these four flag queries takes only the document handle and returns a one-byte
        /// bool, so they need no buffers or preparation beyond a loaded document handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsEncrypted")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsEncrypted(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "IsLocked")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsLocked(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "IsAllowCopy")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsAllowCopy(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "IsAllowPrint")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsAllowPrint(IntPtr docPtr);

        /// <summary>
        /// The permission value is cast from the native integer into CPDFPermissions as is. Any
        /// member values that enum defines must follow the native numbering.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPermissions")]
        public static extern CPDFPermissions GetPermissions(IntPtr docPtr);

        /// <summary>
        /// Fills a caller-supplied Permission_Cpp through the ref argument. The marshaler either
        /// pins the struct or copies it in and back out, depending on whether it is blittable, so
        /// its field layout must match the native struct exactly.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPermissionsInfo")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern void GetPermissionsInfo(IntPtr docPtr, ref Permission_Cpp info);

        /// <summary>
        /// Returned as a 32-bit int. The pageIndex arguments elsewhere are plain ints and nothing
        /// in managed code checks them against this count, so callers keep them in range
        /// themselves.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPageCount")]
        public static extern int GetPageCount(IntPtr docPtr);

        /// <summary>
        /// Works from the document handle and an index rather than a page handle, so a size can be
        /// read without creating a page. Width and height are written back through the two ref
        /// doubles.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPageSize")]
        public static extern void GetPageSize(IntPtr docPtr, int pageIndex, ref double width, ref double height);

        /// <summary>
        /// The key is marshaled as ANSI because no CharSet is given. The byte array is pinned and
        /// filled in place, and buflen tells the native side how many bytes it may write. The int
        /// result and the decoding of those bytes into text are both left to the caller.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetMetaText")]
        public static extern int GetMetaText(IntPtr docPtr, string key, byte[] buffer, int buflen);

        /// <summary>
        /// Both key and value cross as UTF-16 here because CharSet.Unicode is set, whereas
        /// GetMetaText marshals its key as ANSI.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetMetaText")]
        public static extern bool SetMetaText(IntPtr docPtr, string key, string value);

        /// <summary>
        /// For a string return, the default marshaler copies the UTF-16 text into a managed string
        /// and then frees the native pointer with CoTaskMemFree. That holds for every
        /// string-returning import in this class.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetPDFVersion")]
        public static extern string GetPDFVersion(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "CanSaveIncrementally")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CanSaveIncrementally(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "HasRepaired")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HasRepaired(IntPtr docPtr);

        /// <summary>
        /// The path crosses as UTF-16 and the save type is passed by its enum value. fileLen is a
        /// C# long, so it always travels as a 64-bit integer regardless of process bitness.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SaveDocument")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SaveDocument(IntPtr docPtr, string path, CPDFDocumentSaveType type, long fileLen);


        /// <summary>
        /// The writer structure goes by pointer, like the access structure in LoadDocumentByStream.
        /// The save type is a plain int here rather than the CPDFDocumentSaveType that SaveDocument
        /// takes, so callers cast the enum.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SaveDocumentByStream")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SaveDocumentByStream(IntPtr docPtr, [MarshalAs(UnmanagedType.LPStruct)] FPDF_FILEWRITE writer, int type);

        /// <summary>
        /// Reads rotation through the document handle and an index, whereas GetPageRotation in the
        /// page region needs an initialized page handle. Both return a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPageRotateByIndex")]
        public static extern int GetPageRotateByIndex(IntPtr docPtr, int pageIndex);

        [DllImport(DLLName, EntryPoint = "FlattenDocument")]
        public static extern void FlattenDocument(IntPtr docPtr);

        /// <summary>
        /// Both passwords are marshaled as ANSI since no CharSet is set. Permission_Cpp goes by
        /// value, so its fields are copied at the call and later changes to the managed struct have
        /// no effect on the document.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetPassword")]
        public static extern void SetPassword(IntPtr docPtr, string user_pw, string owner_pw, Permission_Cpp permission);

        /// <summary>
        /// Takes CPDFDocumentEncryptionLevel directly. The C_EncryptAlgorithm alias declared at the
        /// top names this same enum type.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetEncryptAlgorithm")]
        public static extern void SetEncryptAlgorithm(IntPtr docPtr, CPDFDocumentEncryptionLevel encryptionLevel);

        [DllImport(DLLName, EntryPoint = "GetEncryptAlgorithm")]
        public static extern CPDFDocumentEncryptionLevel GetEncryptAlgorithm(IntPtr docPtr);

        /// <summary>
        /// The name overlaps object.GetType. Only the IntPtr argument makes overload resolution
        /// pick this native import, so an unqualified GetType() inside the class still means the
        /// inherited method.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetType")]
        public static extern CPDFType GetType(IntPtr docPtr);

        /// <summary>
        /// Takes a target CPDFType and a UTF-16 path together with the document handle. The outcome
        /// comes back as a one-byte bool.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "ConvertType")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConvertType(IntPtr docPtr, CPDFType type, string path);

        /// <summary>
        /// The owner password is marshaled as ANSI text because this import sets no CharSet.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CheckOwnerPassword")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CheckOwnerPassword(IntPtr docPtr, string owner_pw);

        /// <summary>
        /// imagePath crosses as UTF-16. InsertPageWithBitmap below has the same shape but takes
        /// pixels from memory instead of a path.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "InsertPage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool InsertPage(IntPtr docPtr, int pageIndex, double width, double height, string imagePath, CPDFDocumentImageMode imageMode);

        /// <summary>
        /// imageData is pinned and passed as a pointer to its first byte. No image width or height
        /// travels with it, only the page width and height and the raw bytes.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InsertPageWithBitmap")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool InsertPageWithBitmap(IntPtr docPtr, int pageIndex, double width, double height, byte[] imageData, CPDFDocumentImageMode imageMode);

        /// <summary>
        /// MovePage and ExchangePage share one signature, two int indexes and a one-byte bool
        /// result. They differ only in the export they call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "MovePage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MovePage(IntPtr docPtr, int from_index, int to_index);

        [DllImport(DLLName, EntryPoint = "ExchangePage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExchangePage(IntPtr docPtr, int from_index, int to_index);

        [DllImport(DLLName, EntryPoint = "RemovePage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RemovePage(IntPtr docPtr, int pageIndex);

        /// <summary>
        /// Takes a page handle even though it sits in the document region, so pagePtr must come
        /// from InitPage or InitPageWithoutParse.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RotatePage")]
        public static extern void RotatePage(IntPtr pagePtr, int rotation);

        /// <summary>
        /// originDoc and targetDoc are two separate document handles. pageRange is marshaled as
        /// ANSI because no CharSet is set. ImportPagesAtIndex below adds an int index to the same
        /// arguments.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ImportPages")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ImportPages(IntPtr originDoc, IntPtr targetDoc, string pageRange);

        [DllImport(DLLName, EntryPoint = "ImportPagesAtIndex")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ImportPagesAtIndex(IntPtr originDoc, IntPtr targetDoc, string pageRange, int index);
        #endregion

        #region Page
        /// <summary>
        /// Returns a page handle that the text, annotation, edit and render imports take as
        /// pagePtr. InitPageWithoutParse has the same signature, and ParsePage takes the handle
        /// either of them returns.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitPage")]
        public static extern IntPtr InitPage(IntPtr docPtr, int pageIndex);

        [DllImport(DLLName, EntryPoint = "InitPageWithoutParse")]
        public static extern IntPtr InitPageWithoutParse(IntPtr docPtr, int pageIndex);

        [DllImport(DLLName, EntryPoint = "ParsePage")]
        public static extern void ParsePage(IntPtr pagePtr);

        /// <summary>
        /// Takes a page handle back. As with documents, the managed IntPtr keeps its value
        /// afterwards, so callers must discard it themselves.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ClearPage")]
        public static extern void ClearPage(IntPtr pagePtr);

        [DllImport(DLLName, EntryPoint = "GetPageRotation")]
        public static extern int GetPageRotation(IntPtr pagePtr);

        /// <summary>
        /// bmp_data is pinned and passed as a raw pointer, and nothing on the managed side checks
        /// its length, so it must already hold every byte the renderer writes. If the native side
        /// writes four bytes per pixel, a 200 by 100 render needs at least 80,000 bytes. When the
        /// optional form argument is omitted, C# fills in false at the call site.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RenderPageBitmap")]
        public static extern void RenderPageBitmap(IntPtr pagePtr, int x, int y, int width, int height, uint bgColor, byte[] bmp_data, int flag, bool form = false);

        /// <summary>
        /// The CRect goes by value, so its field layout must match the native rectangle. As with
        /// RenderPageBitmap, the byte array is pinned and written in place.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RenderPageBitmapWithMatrix")]
        public static extern void RenderPageBitmapWithMatrix(IntPtr pagePtr, float scale, CRect rect, uint bgColor, byte[] bmp_data, int flag, bool form = false);

        /// <summary>
        /// Same native export as the byte[] overload. This one takes an address the caller already
        /// holds, such as a locked bitmap's pixel buffer, so no managed array is pinned and that
        /// memory must remain valid for the whole call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RenderPageBitmap")]
        public static extern void RenderPageBitmap(IntPtr pagePtr, int x, int y, int width, int height, uint bgColor, IntPtr bmp_data, int flag, bool form = false);

        /// <summary>
        /// Address-based counterpart of the scaled render above, calling the same export with a
        /// caller-owned pixel buffer.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RenderPageBitmapWithMatrix")]
        public static extern void RenderPageBitmapWithMatrix(IntPtr pagePtr, float scale, CRect rect, uint bgColor, IntPtr bmp_data, int flag, bool form = false);

        /// <summary>
        /// The ref CRect lets the native side overwrite the caller's rectangle. GetCropBounds and
        /// GetBoundsForBox use the same pattern, and GetBoundsForBox selects which box through
        /// CPDFDisplayBox.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBounds")]
        public static extern void GetBounds(IntPtr pagePtr, ref CRect bounds);

        [DllImport(DLLName, EntryPoint = "GetCropBounds")]
        public static extern void GetCropBounds(IntPtr pagePtr, ref CRect bounds);

        /// <summary>
        /// The size is written back into the caller's CSize through the ref argument.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSize")]
        public static extern void GetSize(IntPtr pagePtr, ref CSize size);

        [DllImport(DLLName, EntryPoint = "GetBoundsForBox")]
        public static extern void GetBoundsForBox(IntPtr pagePtr, CPDFDisplayBox box, ref CRect bounds);

        /// <summary>
        /// The rectangle goes by value, so the native side works on a copy and the caller's CRect
        /// is never changed.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetBoundsForBox")]
        public static extern void SetBoundsForBox(IntPtr pagePtr, CPDFDisplayBox box, CRect bounds);
        #endregion

        #region Text
        /// <summary>
        /// Builds a text handle from a page handle. The later text and find imports that need
        /// geometry take both pagePtr and textPtr.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitText")]
        public static extern IntPtr InitText(IntPtr pagePtr);

        [DllImport(DLLName, EntryPoint = "ClearText")]
        public static extern void ClearText(IntPtr textPtr);

        [DllImport(DLLName, EntryPoint = "GetCountChars")]
        public static extern int GetCountChars(IntPtr textPtr);

        /// <summary>
        /// Counts rectangles for one CRange, passed by value. GetRects below takes the same text
        /// handle and range plus two raw output addresses.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetRectsCount")]
        public static extern int GetRectsCount(IntPtr textPtr, CRange range);

        /// <summary>
        /// rangePtr and rectPtr are plain addresses. The marshaler neither allocates nor checks
        /// them, so the caller supplies unmanaged memory, for example from Marshal.AllocHGlobal,
        /// and frees it after reading.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetRects")]
        public static extern void GetRects(IntPtr pagePtr, IntPtr textPtr, CRange range, IntPtr rangePtr, IntPtr rectPtr);

        /// <summary>
        /// The range goes by value and the text comes back as UTF-16, copied and freed by the
        /// marshaler as described at GetPDFVersion.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTextContent")]
        public static extern string GetTextContent(IntPtr textPtr, CRange range);

        /// <summary>
        /// arrayPtr is caller-owned memory the native side writes character boxes into.
        /// GetCountChars takes the same text handle and reports the character count as a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetCharBoxes")]
        public static extern void GetCharBoxes(IntPtr pagePtr, IntPtr textPtr, CRange range, IntPtr arrayPtr);

        /// <summary>
        /// All three CPoint arguments go by value. The matched range is written back into the
        /// caller's CRange.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetCharsRangeAtPos")]
        public static extern void GetCharsRangeAtPos(IntPtr pagePtr, IntPtr textPtr, CPoint startPoint, CPoint endPoint, CPoint tolerance, ref CRange range);

        /// <summary>
        /// One call yields both the word, as the UTF-16 return value, and its box, written through
        /// the ref CRect.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSelectionForWordAtPos")]
        public static extern string GetSelectionForWordAtPos(IntPtr pagePtr, IntPtr textPtr, CPoint point, CPoint tolerance, ref CRect rect);

        /// <summary>
        /// Returns the character index as a plain int, with the point and tolerance passed by
        /// value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetCharIndexAtPos")]
        public static extern int GetCharIndexAtPos(IntPtr pagePtr, IntPtr textPtr, CPoint point, CPoint tolerance);
        #endregion

        #region PageObject
        /// <summary>
        /// InitImageObject's objectIndex is an int into this same page, and nothing in managed code
        /// checks it against this count.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPageObjectCount")]
        public static extern int GetPageObjectCount(IntPtr pagePtr);

        [DllImport(DLLName, EntryPoint = "InitImageObject")]
        public static extern IntPtr InitImageObject(IntPtr pagePtr, int objectIndex);

        /// <summary>
        /// Takes the object handle InitImageObject returned.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ReleaseImageObject")]
        public static extern void ReleaseImageObject(IntPtr pageObjectPtr);

        [DllImport(DLLName, EntryPoint = "GetImageRect")]
        public static extern void GetImageRect(IntPtr pagePtr, IntPtr pageObjectPtr, ref CRect rect);

        /// <summary>
        /// Width and height are written through the two ref ints. GetImageData below then takes an
        /// address with no length, so these values are what the caller has to size that buffer
        /// from.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetImageSize")]
        public static extern void GetImageSize(IntPtr pageObjectPtr, ref int width, ref int height);

        [DllImport(DLLName, EntryPoint = "GetImageData")]
        public static extern bool GetImageData(IntPtr pageObjectPtr, IntPtr bmp_data);
        #endregion

        #region Find
        /// <summary>
        /// Takes no arguments. The find handle is joined to a text handle only when FindStart
        /// receives both.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitTextFind")]
        public static extern IntPtr InitTextFind();

        [DllImport(DLLName, EntryPoint = "ClearTextFind")]
        public static extern void ClearTextFind(IntPtr textPtr);

        /// <summary>
        /// The search text crosses as UTF-16 and C_Search_Options goes by its enum value.
        /// startIndex is a plain int passed in.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "FindStart")]
        public static extern void FindStart(IntPtr textPtr, IntPtr textFindPtr, string text, C_Search_Options searchOptions, int startIndex);

        /// <summary>
        /// The three ref arguments are in-out. The native side writes the match rectangle, the
        /// matched text and a new index into them, and the values left in those variables are what
        /// a following call sends back in. content is a ref string: the native side receives a
        /// pointer to a string pointer, and the managed string is replaced with whatever it leaves
        /// there.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "FindNext")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool FindNext(IntPtr pagePtr, IntPtr textPtr, IntPtr textFindPtr, ref CRect rect, ref string content, ref int startIndex);
        #endregion

        #region Outline
        /// <summary>
        /// A plain count tied to the document handle. LoadBookmarkList below writes into arrayPtr,
        /// caller-owned memory with no length argument.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBookmarkCount")]
        public static extern int GetBookmarkCount(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "LoadBookmarkList")]
        public static extern void LoadBookmarkList(IntPtr docPtr, IntPtr arrayPtr);

        /// <summary>
        /// Title and date both cross as UTF-16. The date is a string, so its text format is
        /// whatever the native side accepts.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "AddBookmark")]
        public static extern void AddBookmark(IntPtr docPtr,int pageIndex, string title, string date);

        /// <summary>
        /// Keyed by a page index rather than by a bookmark handle. EditBookmark below follows the
        /// same scheme.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RemoveBookmark")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RemoveBookmark(IntPtr docPtr, int pageIndex);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "EditBookmark")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool EditBookmark(IntPtr docPtr, int pageIndex, string title, string date);

        /// <summary>
        /// Outline nodes are opaque handles. GetOutlineRoot returns the document's root and
        /// NewOutlineRoot returns one it creates; both take only the document handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetOutlineRoot")]
        public static extern IntPtr GetOutlineRoot(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "NewOutlineRoot")]
        public static extern IntPtr NewOutlineRoot(IntPtr docPtr);

        /// <summary>
        /// Returns a handle for the child inserted under parentOutlinePtr at the given int index.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InsertChildAtIndex")]
        public static extern IntPtr InsertChildAtIndex(IntPtr docPtr, IntPtr parentOutlinePtr, int index);

        /// <summary>
        /// Moves an existing child handle to a new index under the given parent, reporting the
        /// outcome as a one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "MoveChildAtIndex")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MoveChildAtIndex(IntPtr docPtr, IntPtr parentOutlinePtr, IntPtr childOutlinePtr, int index);

        [DllImport(DLLName, EntryPoint = "RemoveFromParent")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RemoveFromParent(IntPtr docPtr, IntPtr outlinePtr);

        /// <summary>
        /// Takes a single outline node handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ClearOutline")]
        public static extern void ClearOutline(IntPtr outlinePtr);

        /// <summary>
        /// GetFirst and GetNext each return one node handle. IsValid takes a node handle and
        /// answers with a one-byte bool, so a traversal can test each handle these two return.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFirst")]
        public static extern IntPtr GetFirst(IntPtr outlinePtr);

        [DllImport(DLLName, EntryPoint = "GetNext")]
        public static extern IntPtr GetNext(IntPtr outlinePtr);

        [DllImport(DLLName, EntryPoint = "IsValid")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsValid(IntPtr outlinePtr);

        /// <summary>
        /// Title text crosses as UTF-16 in both directions, for GetTitle and SetTitle below.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTitle")]
        public static extern string GetTitle(IntPtr outlinePtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetTitle")]
        public static extern void SetTitle(IntPtr outlinePtr, string title);


        /// <summary>
        /// Returns an action handle that the action region's getters take. SetOutlineAction
        /// attaches one, for example from InitAction.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetOutlineAction")]
        public static extern IntPtr GetOutlineAction(IntPtr outlinePtr);

        [DllImport(DLLName, EntryPoint = "SetOutlineAction")]
        public static extern void SetOutlineAction(IntPtr outlinePtr, IntPtr actionPtr);

        /// <summary>
        /// The page index, position and zoom are written back through the four ref arguments, and
        /// the document handle is passed along with the node.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetOutlineDestination")]
        public static extern bool GetOutlineDestination(IntPtr docPtr, IntPtr outlinePtr, ref int pageIndex, ref float posX, ref float posY, ref float zoom);

        [DllImport(DLLName, EntryPoint = "SetOutlineDestination")]
        public static extern void SetOutlineDestination(IntPtr docPtr, IntPtr outlinePtr, int pageIndex, float posX, float posY, float zoom);
        #endregion

        #region Action
        /// <summary>
        /// Creates a free-standing action handle with no document attached. ClearAction takes it
        /// back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitAction")]
        public static extern IntPtr InitAction();

        [DllImport(DLLName, EntryPoint = "ClearAction")]
        public static extern void ClearAction(IntPtr actionPtr);

        /// <summary>
        /// Type is read and written as C_ACTION_TYPE by its enum value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetActionType")]
        public static extern C_ACTION_TYPE GetActionType(IntPtr actionPtr);

        [DllImport(DLLName, EntryPoint = "SetActionType")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetActionType(IntPtr actionPtr, C_ACTION_TYPE actionType);

        /// <summary>
        /// Needs the document handle as well as the action. The four ref arguments receive page
        /// index, x, y and zoom.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetDestination")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetDestination(IntPtr actionPtr, IntPtr docPtr, ref int pageIndex, ref float posX, ref float posY, ref float zoom);

        /// <summary>
        /// Same five values as GetDestination, passed in by value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetDestination")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetDestination(IntPtr actionPtr, IntPtr docPtr, int pageIndex, float posX, float posY, float zoom);

        /// <summary>
        /// Path crosses as UTF-16 both ways, here and in SetFilePath.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetFilePath")]
        public static extern string GetFilePath(IntPtr actionPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetFilePath")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFilePath(IntPtr actionPtr, string filePath);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetUriPath")]
        public static extern string GetUriPath(IntPtr actionPtr);

        /// <summary>
        /// uriPath is marshaled as ANSI because no CharSet is set, while GetUriPath above returns
        /// UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetUriPath")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetUriPath(IntPtr actionPtr, string uriPath);

        /// <summary>
        /// One-byte bool read and write of the hide status. The setter's bool argument crosses as a
        /// four-byte BOOL because it has no MarshalAs.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetHideStatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetHideStatus(IntPtr actionPtr);

        [DllImport(DLLName, EntryPoint = "SetHideStatus")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetHideStatus(IntPtr actionPtr, bool hideStatus);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetNamedAction")]
        public static extern string GetNamedAction(IntPtr actionPtr);

        /// <summary>
        /// namedAction is marshaled as ANSI because this import sets no CharSet.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetNamedAction")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetNamedAction(IntPtr actionPtr, string namedAction);

        /// <summary>
        /// Flags move as a plain int in both directions and are not decoded on the managed side.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetActionFlags")]
        public static extern int GetActionFlags(IntPtr actionPtr);

        [DllImport(DLLName, EntryPoint = "SetActionFlags")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetActionFlags(IntPtr actionPtr, int flags);

        /// <summary>
        /// Script text returns as UTF-16. Only a getter is declared for it.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetJavaScript")]
        public static extern string GetJavaScript(IntPtr actionPtr);

        /// <summary>
        /// GetSubAction takes an int index into this count and returns another action handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSubActionCount")]
        public static extern int GetSubActionCount(IntPtr actionPtr);

        [DllImport(DLLName, EntryPoint = "GetSubAction")]
        public static extern IntPtr GetSubAction(IntPtr actionPtr, int index);

        /// <summary>
        /// Submit URL crosses as UTF-16 both ways.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSubmitUrl")]
        public static extern string GetSubmitUrl(IntPtr actionPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetSubmitUrl")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSubmitUrl(IntPtr actionPtr, string url);

        [DllImport(DLLName, EntryPoint = "GetSubmitFieldsCount")]
        public static extern int GetSubmitFieldsCount(IntPtr actionPtr);

        /// <summary>
        /// fieldsPtr is caller-owned memory with no length argument. GetSubmitFieldsCount takes the
        /// same action handle and reports the count as a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSubmitFields")]
        public static extern void GetSubmitFields(IntPtr actionPtr, IntPtr fieldsPtr);
        #endregion

        #region PageAnnot
        /// <summary>
        /// InitAnnot takes an int index into this page's annotations, and nothing in managed code
        /// checks it against this count.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotCount")]
        public static extern int GetAnnotCount(IntPtr pagePtr);

        /// <summary>
        /// Needs both the document and the page handle. The annotation type goes by its
        /// C_ANNOTATION_TYPE value, and the new annotation's handle comes back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CreateAnnot")]
        public static extern IntPtr CreateAnnot(IntPtr docPtr, IntPtr pagePtr, C_ANNOTATION_TYPE annotType);

        [DllImport(DLLName, EntryPoint = "InitAnnot")]
        public static extern IntPtr InitAnnot(IntPtr pagePtr, int index);

        /// <summary>
        /// Takes one annotation handle back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ClearAnnot")]
        public static extern void ClearAnnot(IntPtr annotPtr);

        /// <summary>
        /// The flag value is written into the ref int, while the one-byte result reports whether
        /// the read went through.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetAnnotFlag(IntPtr annotPtr, ref int flag);

        [DllImport(DLLName, EntryPoint = "SetAnnotFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotFlag(IntPtr annotPtr, int flag);

        /// <summary>
        /// rotation defaults to 0 when omitted. C# compiles optional values into each call site, so
        /// changing a default here only affects callers once they are recompiled.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateAnnotAp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateAnnotAp(IntPtr annotPtr, int rotation = 0);

        /// <summary>
        /// imagePath and smaskPath cross as UTF-16. The default smaskPath is an empty string, which
        /// is marshaled as an empty string, not as a null pointer.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "UpdateAnnotApWithImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateAnnotApWithImage(IntPtr annotPtr, string imagePath, string smaskPath = "", int rotation = 0);
        
        /// <summary>
        /// Unlike InsertPageWithBitmap, the pixel width and height travel with the pinned byte
        /// array here.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateAnnotApWithBitmap")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateAnnotApWithBitmap(IntPtr annotPtr, byte[] imageData, int imageWidth, int imageHeight, int rotation = 0);
        
        [DllImport(DLLName, EntryPoint = "HasAnnotAp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HasAnnotAp(IntPtr annotPtr);

        /// <summary>
        /// Rotation is returned as a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotApRotation")]
        public static extern int GetAnnotApRotation(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "GetAnnotType")]
        public static extern C_ANNOTATION_TYPE GetAnnotType(IntPtr annotPtr);

        /// <summary>
        /// Takes the page handle as well as the annotation, as do the other geometry imports here:
        /// SetAnnotRect, GetLinePoint, GetInkPoints, GetQuadPoints and the callout and vertex
        /// calls.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotRect")]
        public static extern void GetAnnotRect(IntPtr pagePtr, IntPtr annotPtr, ref CRect rect);

        [DllImport(DLLName, EntryPoint = "SetAnnotRect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotRect(IntPtr pagePtr, IntPtr annotPtr, CRect rect);

        /// <summary>
        /// Width is a float both ways. The setter reports its outcome as a one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotBorderWidth")]
        public static extern float GetAnnotBorderWidth(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetAnnotBorderWidth")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotBorderWidth(IntPtr annotPtr, float borderWidth);

        /// <summary>
        /// GetAnnotBorderStyle below receives its dash array without a length, so the array must be
        /// big enough for what the native side writes. This count is the value available to size
        /// it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotBorderStyleDashSize")]
        public static extern int GetAnnotBorderStyleDashSize(IntPtr annotPtr);

        /// <summary>
        /// Style and width come back through ref arguments, and the dash values are written into
        /// the pinned float array.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotBorderStyle")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetAnnotBorderStyle(IntPtr annotPtr, ref C_BORDER_STYLE borderStyle, ref float borderWidth, float[] dash);

        /// <summary>
        /// Here the dash length goes explicitly as dashSize, alongside the style and width passed
        /// by value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetAnnotBorderStyle")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotBorderStyle(IntPtr annotPtr, C_BORDER_STYLE borderStyle, float borderWidth, float[] dash, int dashSize);

        /// <summary>
        /// Title crosses as UTF-16 in both directions.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAnnotTitle")]
        public static extern string GetAnnotTitle(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetAnnotTitle")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotTitle(IntPtr annotPtr, string title);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAnnotIconName")]
        public static extern string GetAnnotIconName(IntPtr annotPtr);

        /// <summary>
        /// name is marshaled as ANSI because no CharSet is set, whereas GetAnnotIconName above
        /// returns UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetAnnotIconName")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotIconName(IntPtr annotPtr, string name);

        /// <summary>
        /// Dates travel as strings. GetAnnotCreationDate returns UTF-16, and SetAnnotCreationDate,
        /// which has no CharSet, sends ANSI.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAnnotCreationDate")]
        public static extern string GetAnnotCreationDate(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetAnnotCreationDate")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotCreationDate(IntPtr annotPtr, string date);

        /// <summary>
        /// The modify-date pair follows the same encoding split as the creation-date pair above.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAnnotRecentlyModifyDate")]
        public static extern string GetAnnotRecentlyModifyDate(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetAnnotRecentlyModifyDate")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotRecentlyModifyDate(IntPtr annotPtr, string date);

        /// <summary>
        /// Content crosses as UTF-16 in both directions.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAnnotContent")]
        public static extern string GetAnnotContent(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetAnnotContent")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotContent(IntPtr annotPtr, string content);

        /// <summary>
        /// rgbColor is a float array the native side fills in place. float is blittable, so the
        /// array is pinned and the writes are visible to the caller without an Out attribute. The
        /// matching setter takes r, g and b as three separate floats instead.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetAnnotRGBColor(IntPtr annotPtr, float[] rgbColor);

        [DllImport(DLLName, EntryPoint = "SetAnnotRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotRGBColor(IntPtr annotPtr, float r, float g, float b);

        /// <summary>
        /// Transparency is a single float each way.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotTransparency")]
        public static extern float GetAnnotTransparency(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetAnnotTransparency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotTransparency(IntPtr annotPtr, float transparency);

        /// <summary>
        /// Fill colour uses the same pinned-array read and three-float write as the stroke colour
        /// above.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotFilledRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetAnnotFilledRGBColor(IntPtr annotPtr, float[] filledRgbColor);

        [DllImport(DLLName, EntryPoint = "SetAnnotFilledRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotFilledRGBColor(IntPtr annotPtr, float r, float g, float b);

        [DllImport(DLLName, EntryPoint = "GetAnnotFilledTransparency")]
        public static extern float GetAnnotFilledTransparency(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetAnnotFilledTransparency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotFilledTransparency(IntPtr annotPtr, float filledTransparency);

        /// <summary>
        /// The polygon fill transparency has its own export, separate from
        /// GetAnnotFilledTransparency, although both take only the annotation handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPolygonFilledTransparency")]
        public static extern float GetPolygonFilledTransparency(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetPolygonFilledTransparency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetPolygonFilledTransparency(IntPtr annotPtr, float filledTransparency);

        /// <summary>
        /// These three clears each take only the annotation handle and report their outcome as a
        /// one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ClearAnnotFilledRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearAnnotFilledRGBColor(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "ClearAnnotFilledTransparency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearAnnotFilledTransparency(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "ClearPolygonFilledTransparency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearPolygonFilledTransparency(IntPtr annotPtr);

        /// <summary>
        /// Border colour uses the same pinned float array read and three-float write pattern.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotBorderRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetAnnotBorderRGBColor(IntPtr annotPtr, float[] rgbColor);

        [DllImport(DLLName, EntryPoint = "SetAnnotBorderRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotBorderRGBColor(IntPtr annotPtr, float r, float g, float b);


        /// <summary>
        /// Background colour uses the same pattern again.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotBgRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetAnnotBgRGBColor(IntPtr annotPtr, float[] rgbColor);

        [DllImport(DLLName, EntryPoint = "SetAnnotBgRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotBgRGBColor(IntPtr annotPtr, float r, float g, float b);

        /// <summary>
        /// Start and end points are written into the caller's two CPoint variables. The page handle
        /// is passed as well.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetLinePoint")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetLinePoint(IntPtr pagePtr, IntPtr annotPtr, ref CPoint startPoint, ref CPoint endPoint);

        [DllImport(DLLName, EntryPoint = "SetLinePoint")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLinePoint(IntPtr pagePtr, IntPtr annotPtr, CPoint startPoint, CPoint endPoint);


        /// <summary>
        /// Returns nothing and writes both line-end types through the ref enums.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetLineType")]
        public static extern void GetLineType(IntPtr annotPtr, ref C_LINE_TYPE lineHeadType, ref C_LINE_TYPE lineTailType);

        [DllImport(DLLName, EntryPoint = "SetLineType")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLineType(IntPtr annotPtr, C_LINE_TYPE lineHeadType, C_LINE_TYPE lineTailType);


        /// <summary>
        /// The font name is returned as UTF-16. The size is written to the ref float and the colour
        /// into the pinned float array.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAnnotFont")]
        public static extern string GetAnnotFont(IntPtr annotPtr, ref float fontSize, float[] fontColor);


        /// <summary>
        /// fontName is marshaled as ANSI because no CharSet is set, while the colour array is
        /// pinned and read in place.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetAnnotFont")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotFont(IntPtr annotPtr, string fontName, float fontSize, float[] fontColor);

        /// <summary>
        /// Same shape as GetAnnotFont but a separate export. Its setter below also sends the font
        /// name as ANSI.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAnnotFontDa")]
        public static extern string GetAnnotFontDa(IntPtr annotPtr, ref float fontSize, float[] fontColor);

        [DllImport(DLLName, EntryPoint = "SetAnnotFontDa")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetAnnotFontDa(IntPtr annotPtr, string fontName, float fontSize, float[] fontColor);

        /// <summary>
        /// The type is read and written by its C_TEXT_INTENSION value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFreeTextType")]
        public static extern C_TEXT_INTENSION GetFreeTextType(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetFreeTextType")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFreeTextType(IntPtr annotPtr, C_TEXT_INTENSION intension);

        /// <summary>
        /// Like GetAnnotFont, it also writes the alignment through a ref enum.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetFreeTextFont")]
        public static extern string GetFreeTextFont(IntPtr annotPtr, ref float fontSize, float[] fontColor, ref C_TEXT_ALIGNMENT alignment);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetFreeTextContent")]
        public static extern string GetFreeTextContent(IntPtr annotPtr);

        /// <summary>
        /// Sets font, size, colour, alignment and content in one call, with both strings as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetFreeText")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFreeText(IntPtr annotPtr, string fontName, float fontSize, float[] fontColor, C_TEXT_ALIGNMENT alignment, string content);

        /// <summary>
        /// The free-text colour setters take the colour as a float array rather than three floats,
        /// unlike SetAnnotRGBColor.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFreeTextBgColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetFreeTextBgColor(IntPtr annotPtr, float[] bgColor);

        [DllImport(DLLName, EntryPoint = "SetFreeTextBgColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFreeTextBgColor(IntPtr annotPtr, float[] bgColor);

        [DllImport(DLLName, EntryPoint = "ClearFreeTextBgColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearFreeTextBgColor(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "GetFreeTextBorderColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetFreeTextBorderColor(IntPtr annotPtr, float[] borderColor);

        [DllImport(DLLName, EntryPoint = "SetFreeTextBorderColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFreeTextBorderColor(IntPtr annotPtr, float[] borderColor);

        /// <summary>
        /// callbackPtr is a function pointer the native side calls with results instead of filling
        /// a buffer. A delegate behind it must stay referenced for at least the whole call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFreetextCallout")]
        public static extern void GetFreetextCallout(IntPtr pagePtr, IntPtr annotPtr, IntPtr callbackPtr);

        /// <summary>
        /// points is a pinned float array, and count is passed separately to say how much of it to
        /// read.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetFreetextCallout")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFreetextCallout(IntPtr pagePtr, IntPtr annotPtr, float[] points, int count);

        /// <summary>
        /// The rectangle is written back through ref in the getter and passed by value in the
        /// setter.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFreetextRectDiff")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetFreetextRectDiff(IntPtr pagePtr, IntPtr annotPtr, ref CRect rect);

        [DllImport(DLLName, EntryPoint = "SetFreetextRectDiff")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFreetextRectDiff(IntPtr pagePtr, IntPtr annotPtr, CRect rect);

        /// <summary>
        /// Line ending goes by C_LINE_TYPE value in both directions.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFreetextLineEnding")]
        public static extern C_LINE_TYPE GetFreetextLineEnding(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetFreetextLineEnding")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFreetextLineEnding(IntPtr annotPtr, C_LINE_TYPE lineType);

        /// <summary>
        /// The ink reads nest: a path count, then a point count for one path index, then that
        /// path's points written into caller memory at arrayPtr.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetInkPathCount")]
        public static extern int GetInkPathCount(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "GetInkPointsCount")]
        public static extern int GetInkPointsCount(IntPtr annotPtr, int index);

        [DllImport(DLLName, EntryPoint = "GetInkPoints")]
        public static extern void GetInkPoints(IntPtr pagePtr, IntPtr annotPtr, int index, IntPtr arrayPtr);

        /// <summary>
        /// lines holds linesLen ints and points is a flat float array. No separate length is passed
        /// for points.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetInkPath")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetInkPath(IntPtr pagePtr, IntPtr annotPtr, int[] lines, int linesLen, float[] points);

        /// <summary>
        /// Same count-then-fill shape as the ink reads. SetQuadPoints passes the count explicitly
        /// alongside the pinned array.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetQuadPointsCount")]
        public static extern int GetQuadPointsCount(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "GetQuadPoints")]
        public static extern void GetQuadPoints(IntPtr pagePtr, IntPtr annotPtr, IntPtr arrayPtr);

        [DllImport(DLLName, EntryPoint = "SetQuadPoints")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetQuadPoints(IntPtr pagePtr, IntPtr annotPtr, float[] points, int count);

        /// <summary>
        /// Action type comes back as a plain int rather than an enum.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetLinkActionType")]
        public static extern int GetLinkActionType(IntPtr annotPtr);

        /// <summary>
        /// The URI returns as UTF-16, while SetLinkUri, which has no CharSet, sends it as ANSI.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetLinkUri")]
        public static extern string GetLinkUri(IntPtr annotPtr);

        /// <summary>
        /// Needs the document handle and returns the destination as a plain int. SetLinkDest takes
        /// the same int form.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetLinkDest")]
        public static extern int GetLinkDest(IntPtr docPtr, IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetLinkUri")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLinkUri(IntPtr annotPtr, string uri);

        [DllImport(DLLName, EntryPoint = "SetLinkDest")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLinkDest(IntPtr docPtr, IntPtr annotPtr, int dest);

        /// <summary>
        /// Returns an action handle. SetLinkAction attaches one, for instance from InitAction.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetLinkAction")]
        public static extern IntPtr GetLinkAction(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetLinkAction")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLinkAction(IntPtr annotPtr, IntPtr actionPtr);

        /// <summary>
        /// Same page, position and zoom shape as GetDestination, but through the link annotation.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetLinkDestination")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetLinkDestination(IntPtr docPtr, IntPtr annotPtr, ref int pageIndex, ref float posX, ref float posY, ref float zoom);

        [DllImport(DLLName, EntryPoint = "SetLinkDestination")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLinkDestination(IntPtr docPtr, IntPtr annotPtr, int pageIndex, float posX, float posY, float zoom);

        /// <summary>
        /// content is marshaled as ANSI because this import sets no CharSet. rotation defaults to
        /// 0.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetStandardStamp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetStandardStamp(IntPtr annotPtr, string content, int rotation = 0);

        /// <summary>
        /// content and date cross as UTF-16. Shape and colour go by their enum values.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetTextStamp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextStamp(IntPtr annotPtr, string content, string date, C_TEXTSTAMP_SHAPE stampType, C_TEXTSTAMP_COLOR stampColor, int rotation = 0);

        /// <summary>
        /// Same path pair and defaults as UpdateAnnotApWithImage.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetImageStamp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetImageStamp(IntPtr annotPtr, string imagePath, string smaskPath = "", int rotation = 0);

        /// <summary>
        /// The pinned pixel array travels with its width and height.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetImageStampWithPixel")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetImageStampWithPixel(IntPtr annotPtr, byte[] imageData, int imageWidth, int imageHeight, int rotation = 0);

        /// <summary>
        /// Alignment is read and written by its C_TEXT_ALIGNMENT value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetTextAlignment")]
        public static extern C_TEXT_ALIGNMENT GetTextAlignment(IntPtr annotPtr);


        [DllImport(DLLName, EntryPoint = "SetTextAlignment")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextAlignment(IntPtr annotPtr, C_TEXT_ALIGNMENT alignment);
        
        /// <summary>
        /// Returns the stamp type by enum value. The two getters below read the standard-stamp and
        /// text-stamp details.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetStampType")]
        public static extern C_STAMP_TYPE GetStampType(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetStandardStamp")]
        public static extern string GetStandardStamp(IntPtr annotPtr);

        /// <summary>
        /// content and date are ref strings, so the native side writes new string pointers that
        /// replace the managed values. Shape and colour come back through ref enums.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTextStamp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTextStamp(IntPtr annotPtr, ref string content, ref string date, ref C_TEXTSTAMP_SHAPE stampType, ref C_TEXTSTAMP_COLOR stampColor);

        /// <summary>
        /// One-byte bool read. The setter's bool argument is a four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsStampSignature")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsStampSignature(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetStampSignature")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetStampSignature(IntPtr annotPtr, bool isStampSignature);

        /// <summary>
        /// srcPath crosses as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetSoundPath")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSoundPath(IntPtr annotPtr, string srcPath);

        /// <summary>
        /// Both arguments and the returned string are UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "LoadSoundSource")]
        public static extern string LoadSoundSource(IntPtr annotPtr, string soundFilePath, string soundFileName);

        [DllImport(DLLName, EntryPoint = "HasSoundSource")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HasSoundSource(IntPtr annotPtr);

        /// <summary>
        /// Returns the media source type by enum value. The rich-media loader below takes a path
        /// and a name and returns a string.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetMediaSrcType")]
        public static extern C_MEDIASOURCE_TYPE GetMediaSrcType(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "LoadRichMediaSource")]
        public static extern string LoadRichMediaSource(IntPtr annotPtr, string richmediaFilePath, string richmediaName);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetRichMediaUrl")]
        public static extern string GetRichMediaUrl(IntPtr annotPtr);
        /// <summary>
        /// Overlay text crosses as UTF-16 both ways.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetOverLayText")]
        public static extern string GetOverLayText(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetOverLayText")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetOverLayText(IntPtr annotPtr, string text);

        /// <summary>
        /// Uses the same pinned-array read, three-float write and clear pattern as the other
        /// annotation colours.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetOCColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetOCColor(IntPtr annotPtr, float[] occolor);

        [DllImport(DLLName, EntryPoint = "SetOCColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetOCColor(IntPtr annotPtr, float r, float g, float b);

        [DllImport(DLLName, EntryPoint = "ClearOCColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearOCColor(IntPtr annotPtr);

        /// <summary>
        /// Only a getter exists for this colour. It fills the pinned float array.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetROTextColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetROTextColor(IntPtr annotPtr, float[] roTextcolor);

        /// <summary>
        /// ApplyRedaction works on one annotation handle, while ApplyRedactionPage below works on a
        /// whole page handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ApplyRedaction")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ApplyRedaction(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "ApplyRedactionPage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ApplyRedactionPage(IntPtr pagePtr);

        /// <summary>
        /// The rectangle is passed by value with the page handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ErasureRedactionFromRect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ErasureRedactionFromRect(IntPtr pagePtr, CRect rect);

        /// <summary>
        /// Same buffer rule as RenderPageBitmap: the pinned array must hold every byte the native
        /// side writes for width by height.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RenderAnnot")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RenderAnnot(IntPtr annotPtr, int width, int height, byte[] bmp_data, CPDFAppearanceType type);

        /// <summary>
        /// Address-based overload of the same RenderAnnot export, for a caller-owned pixel buffer.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RenderAnnot")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RenderAnnot(IntPtr annotPtr, int width, int height, IntPtr bmp_data, CPDFAppearanceType type);

        /// <summary>
        /// Takes only the annotation handle. The managed IntPtr keeps its value afterwards, so
        /// callers must discard it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RemoveAnnot")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RemoveAnnot(IntPtr annotPtr);

        /// <summary>
        /// GetAnnotIndex and MoveAnnotIndex both take the page handle with the annotation, and the
        /// index is a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAnnotIndex")]
        public static extern int GetAnnotIndex(IntPtr pagePtr, IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "MoveAnnotIndex")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MoveAnnotIndex(IntPtr pagePtr, IntPtr annotPtr, int index);

        /// <summary>
        /// Both reply creators return a new annotation handle. The second also takes an initial
        /// CPDFAnnotationState.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CreateReplyAnnotation")]
        public static extern IntPtr CreateReplyAnnotation(IntPtr pagePtr, IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "CreateReplyStateAnnotation")]
        public static extern IntPtr CreateReplyStateAnnotation(IntPtr pagePtr, IntPtr annotPtr, CPDFAnnotationState state);

        /// <summary>
        /// Replies come back through the callback pointer, which must stay valid for the whole
        /// call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetReplies")]
        public static extern void GetReplies(IntPtr pagePtr, IntPtr annotPtr, IntPtr callbackPtr);

        [DllImport(DLLName, EntryPoint = "SetReplyAnnotation")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetReplyAnnotation(IntPtr annotPtr, IntPtr replyAnnotPtr);

        /// <summary>
        /// State is read and written by its CPDFAnnotationState value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetState")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetState(IntPtr annotPtr, CPDFAnnotationState state);

        [DllImport(DLLName, EntryPoint = "GetState")]
        public static extern CPDFAnnotationState GetState(IntPtr annotPtr);

        /// <summary>
        /// These three queries each take the annotation handle and return a one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsReplyAnnot")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsReplyAnnot(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "IsMarkedStateAnnot")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsMarkedStateAnnot(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "IsReviewStateAnnot")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsReviewStateAnnot(IntPtr annotPtr);

        /// <summary>
        /// title crosses as UTF-16 for both the marked and the review state setters.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetMarkedAnnotState")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetMarkedAnnotState(IntPtr pagePtr, IntPtr annotPtr, CPDFAnnotationState state, string title);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetReviewAnnotState")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetReviewAnnotState(IntPtr pagePtr, IntPtr annotPtr, CPDFAnnotationState state, string title);

        /// <summary>
        /// The title crosses as UTF-16 in both directions, because CharSet.Unicode is set on both
        /// imports.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetTitleUTF8")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTitleUTF8(IntPtr annotPtr, string title);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTitleUTF8")]
        public static extern string GetTitleUTF8(IntPtr annotPtr);

        /// <summary>
        /// points is a pinned float array read according to count. GetVertices returns its points
        /// through a callback instead.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetVertices")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetVertices(IntPtr pagePtr, IntPtr annotPtr, float[] points, int count);

        [DllImport(DLLName, EntryPoint = "GetVertices")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetVertices(IntPtr pagePtr, IntPtr annotPtr, IntPtr callbackPtr);

        /// <summary>
        /// One-byte bool query on the annotation handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsMeasured")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsMeasured(IntPtr annotPtr);
        #endregion

        #region PageAnnotWidget
        /// <summary>
        /// Same shape as CreateAnnot, with the widget kind given by C_WIDGET_TYPE.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CreateWidget")]
        public static extern IntPtr CreateWidget(IntPtr docPtr, IntPtr pagePtr, C_WIDGET_TYPE widgetType);

        [DllImport(DLLName, EntryPoint = "GetWidgetType")]
        public static extern C_WIDGET_TYPE GetWidgetType(IntPtr annotPtr);

        /// <summary>
        /// The field flag moves as a plain int. The setter returns nothing.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWidgetFieldFlag")]
        public static extern int GetWidgetFieldFlag(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetWidgetFieldFlag")]
        public static extern void SetWidgetFieldFlag(IntPtr annotPtr, int flag);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetWidgetFieldName")]
        public static extern string GetWidgetFieldName(IntPtr annotPtr);

        /// <summary>
        /// fieldName is marshaled as ANSI because no CharSet is set, while GetWidgetFieldName
        /// returns UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetWidgetFieldName")]
        public static extern void SetWidgetFieldName(IntPtr annotPtr, string fieldName);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetWidgetFieldType")]
        public static extern string GetWidgetFieldType(IntPtr annotPtr);

        /// <summary>
        /// fieldType is ANSI here as well, while its getter returns UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetWidgetFieldType")]
        public static extern void SetWidgetFieldType(IntPtr annotPtr, string fieldType);

        /// <summary>
        /// Widget colours use the pinned float array read, three-float write and clear pattern.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWidgetBackgroundRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWidgetBackgroundRGBColor(IntPtr annotPtr, float[] rgbColor);

        [DllImport(DLLName, EntryPoint = "SetWidgetBackgroundRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWidgetBackgroundRGBColor(IntPtr annotPtr, float r, float g, float b);

        [DllImport(DLLName, EntryPoint = "ClearWidgetBackgroundRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearWidgetBackgroundRGBColor(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "GetWidgetBorderRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWidgetBorderRGBColor(IntPtr annotPtr, float[] rgbColor);

        [DllImport(DLLName, EntryPoint = "SetWidgetBorderRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWidgetBorderRGBColor(IntPtr annotPtr, float r, float g, float b);

        [DllImport(DLLName, EntryPoint = "ClearWidgetBorderRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearWidgetBorderRGBColor(IntPtr annotPtr);

        /// <summary>
        /// Border and check styles are read and written by enum value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWidgetBorderStyle")]
        public static extern C_BORDER_STYLE GetWidgetBorderStyle(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetWidgetBorderStyle")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWidgetBorderStyle(IntPtr annotPtr, C_BORDER_STYLE borderStyle);

        [DllImport(DLLName, EntryPoint = "GetWidgetCheckStyle")]
        public static extern C_CHECK_STYLE GetWidgetCheckStyle(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetWidgetCheckStyle")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWidgetCheckStyle(IntPtr annotPtr, C_CHECK_STYLE checkStyle);

        /// <summary>
        /// Check colour has a getter and a setter but no clear call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWidgetCheckRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWidgetCheckRGBColor(IntPtr annotPtr, float[] rgbColor);

        [DllImport(DLLName, EntryPoint = "SetWidgetCheckRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWidgetCheckRGBColor(IntPtr annotPtr, float r, float g, float b);

        /// <summary>
        /// Field content crosses as UTF-16 both ways.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTextFieldContent")]
        public static extern string GetTextFieldContent(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetTextFieldContent")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextFieldContent(IntPtr annotPtr, string content);

        [DllImport(DLLName, EntryPoint = "IsMultiLine")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsMultiLine(IntPtr annotPtr);

        /// <summary>
        /// Returns nothing. The bool argument crosses as a four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetMultiLine")]
        public static extern void SetMultiLine(IntPtr annotPtr, bool isMultiLine);

        [DllImport(DLLName, EntryPoint = "IsPassword")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsPassword(IntPtr annotPtr);

        /// <summary>
        /// The getter returns a C_TEXTFILED_SPECIAL value, while the setter takes a bool rather
        /// than that enum.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetTextFieldSpe")]
        public static extern C_TEXTFILED_SPECIAL GetTextFieldSpe(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetTextFieldSpe")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextFieldSpe(IntPtr annotPtr, bool isDateSpe);

        /// <summary>
        /// Justification is read and written by its C_TEXT_ALIGNMENT value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWidgetTextJustification")]
        public static extern C_TEXT_ALIGNMENT GetWidgetTextJustification(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetWidgetTextJustification")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWidgetTextJustification(IntPtr annotPtr, C_TEXT_ALIGNMENT alignment);

        /// <summary>
        /// Button title crosses as UTF-16 both ways.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetButtonTitle")]
        public static extern string GetButtonTitle(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetButtonTitle")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetButtonTitle(IntPtr annotPtr, string buttonTitle);

        /// <summary>
        /// Returns an action handle. SetButtonAction attaches one.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetButtonAction")]
        public static extern IntPtr GetButtonAction(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetButtonAction")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetButtonAction(IntPtr annotPtr, IntPtr actionPtr);

        /// <summary>
        /// Action type and destination page come back as plain ints, and the destination page read
        /// also needs the document handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBtnActionType")]
        public static extern int GetBtnActionType(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "GetBtnActionDestPage")]
        public static extern int GetBtnActionDestPage(IntPtr docPtr, IntPtr annotPtr);

        /// <summary>
        /// Named action and URI return as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetBtnActionNamedAction")]
        public static extern string GetBtnActionNamedAction(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetBtnActionURI")]
        public static extern string GetBtnActionURI(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetItemsSelectedValue")]
        public static extern string GetItemsSelectedValue(IntPtr annotPtr);

        /// <summary>
        /// CharSet on a DllImport governs string parameters only. Any string fields inside
        /// WidgetItem_Cpp follow that struct's own layout attributes, and the struct is filled
        /// through the ref argument.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetItemsSelectedItem")]
        public static extern void GetItemsSelectedItem( IntPtr annotPtr, ref WidgetItem_Cpp selectedItem);


        /// <summary>
        /// Selects by a plain int index, with the outcome as a one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetItemsSelectedIndex")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetItemsSelectedIndex(IntPtr annotPtr, int index);

        /// <summary>
        /// GetWidgetItems writes into arrayPtr, caller-owned memory with no length argument. This
        /// count takes the same widget handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetItemsCount")]
        public static extern int GetItemsCount(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetWidgetItems")]
        public static extern void GetWidgetItems(IntPtr annotPtr, IntPtr arrayPtr);

        /// <summary>
        /// value and text cross as UTF-16 and are inserted at the given int index.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "AddOptionItem")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddOptionItem(IntPtr annotPtr, int index, string value, string text);

        [DllImport(DLLName, EntryPoint = "RemoveOptionItem")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RemoveOptionItem(IntPtr annotPtr, int index);

        /// <summary>
        /// One-byte bool queries on the widget handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsMultiSelectListBox")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsMultiSelectListBox(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "IsEditable")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsEditable(IntPtr annotPtr);

        /// <summary>
        /// Check box and radio button state each have a one-byte bool getter and a setter taking a
        /// four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetCheckBoxIsChecked")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetCheckBoxIsChecked(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetCheckBoxIsChecked")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCheckBoxIsChecked(IntPtr annotPtr, bool isChecked);

        [DllImport(DLLName, EntryPoint = "GetRadioButtonIsChecked")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetRadioButtonIsChecked(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetRadioButtonIsChecked")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetRadioButtonIsChecked(IntPtr annotPtr, bool isChecked);

        /// <summary>
        /// One-byte bool query on the widget handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsSigned")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsSigned(IntPtr annotPtr);

        /// <summary>
        /// text and fontName are marshaled as ANSI because no CharSet is set. The colour is three
        /// floats and rotation has no default here.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateApWithText")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateApWithText(IntPtr annotPtr, string text, string fontName, float r, float g, float b, int rotation);

        /// <summary>
        /// The pinned pixel array travels with its size, and C_Scale_Type goes by value. The
        /// path-based variant below sends its two paths as UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateAPWithImageData")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateAPWithImageData(IntPtr annotPtr, byte[] imageData, int imageWidth, int imageHeight, C_Scale_Type scaleType, int rotation);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "UpdateAPWithImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateAPWithImage(IntPtr annotPtr, string imagePath, string smaskPath, C_Scale_Type scaleType, int rotation);

        /// <summary>
        /// Takes the page handle too. lines and points follow the same layout as in SetInkPath,
        /// with stroke width and colour added.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateApWithInk")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateApWithInk(IntPtr pagePtr, IntPtr annotPtr, int[] lines, int linesLen, float[] points, float width, float r, float g, float b);

        /// <summary>
        /// These three calls take only the widget handle and report their outcome as a one-byte
        /// bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SignWithName")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SignWithName(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "ResetForm")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ResetForm(IntPtr annotPtr);
        
        [DllImport(DLLName, EntryPoint = "UpdateFormAp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateFormAp(IntPtr annotPtr);

        /// <summary>
        /// Required flag: one-byte bool getter, and a void setter taking a four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWidgetRequiredFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWidgetRequiredFlag(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetWidgetRequiredFlag")]
        public static extern void SetWidgetRequiredFlag(IntPtr annotPtr, bool flag);

        /// <summary>
        /// Tooltip and export value both cross as UTF-16, and their setters return nothing.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetWidgetToolTips")]
        public static extern string GetWidgetToolTips(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetWidgetToolTips")]
        public static extern void SetWidgetToolTips(IntPtr annotPtr, string toolTips);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetWidgetExportValue")]
        public static extern string GetWidgetExportValue(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetWidgetExportValue")]
        public static extern void SetWidgetExportValue(IntPtr annotPtr, string exportValue);

        /// <summary>
        /// Group member name and group name cross as UTF-16 in both directions.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetRdBtnGroupMemberName")]
        public static extern string GetRdBtnGroupMemberName(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetRdBtnGroupMemberName")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetRdBtnGroupMemberName(IntPtr annotPtr, string groupName);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetRdBtnGroupName")]
        public static extern string GetRdBtnGroupName(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetRdBtnGroupName")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetRdBtnGroupName(IntPtr annotPtr, string groupName);

        /// <summary>
        /// Each flag pair here is a one-byte bool getter and a setter that reports its outcome as a
        /// one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetRdBtnSelcetSameNameFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetRdBtnSelcetSameNameFlag(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetRdBtnSelcetSameNameFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetRdBtnSelcetSameNameFlag(IntPtr annotPtr, bool flag);

        [DllImport(DLLName, EntryPoint = "GetListBoxMultiSelcetFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetListBoxMultiSelcetFlag(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetListBoxMultiSelcetFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetListBoxMultiSelcetFlag(IntPtr annotPtr, bool flag);

        [DllImport(DLLName, EntryPoint = "GetComboBoxEditFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetComboBoxEditFlag(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetComboBoxEditFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetComboBoxEditFlag(IntPtr annotPtr, bool flag);

        [DllImport(DLLName, EntryPoint = "GetComboBoxCommitFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetComboBoxCommitFlag(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetComboBoxCommitFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetComboBoxCommitFlag(IntPtr annotPtr, bool flag);

        /// <summary>
        /// Default value crosses as UTF-16 both ways, and its setter returns nothing.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTextFieldDefaultValue")]
        public static extern string GetTextFieldDefaultValue(IntPtr annotPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetTextFieldDefaultValue")]
        public static extern void SetTextFieldDefaultValue(IntPtr annotPtr, string defaultValue);

        /// <summary>
        /// Scroll flag follows the same getter and setter pattern as the list and combo flags
        /// above.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetTextFieldScrollFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTextFieldScrollFlag(IntPtr annotPtr);

        [DllImport(DLLName, EntryPoint = "SetTextFieldScrollFlag")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextFieldScrollFlag(IntPtr annotPtr, bool flag);

        /// <summary>
        /// Tab index comes back as a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWidgetTabIndex")]
        public static extern int GetWidgetTabIndex(IntPtr annotPtr);

        /// <summary>
        /// Returns a new widget handle built from the given one.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CopyWidget")]
        public static extern IntPtr CopyWidget(IntPtr annotPtr);

        /// <summary>
        /// Selected items are delivered through the callback pointer. SetListBoxSelectedItems
        /// instead takes a pinned int array plus its count.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetListBoxSelectedItems")]
        public static extern void GetListBoxSelectedItems(IntPtr annotPtr, IntPtr callbackPtr);

        [DllImport(DLLName, EntryPoint = "SetListBoxSelectedItems")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetListBoxSelectedItems(IntPtr annotPtr, int[] index, int count);

        /// <summary>
        /// value crosses as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetComboBoxValue")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetComboBoxValue(IntPtr annotPtr, string value);
        #endregion

        #region DigSignature
        /// <summary>
        /// Builds a signature handle from a widget handle, whereas InitSignature in the signature
        /// region uses a document and an index.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitSignature2")]
        public static extern IntPtr InitSignature2(IntPtr annotPtr);

        /// <summary>
        /// SigConfig_Cpp goes by value, so its layout must match the native struct, and the native
        /// side gets a copy.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateApWithDigitalSigConfig")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateApWithDigitalSigConfig(IntPtr annotPtr, SigConfig_Cpp sigConfig);
        #endregion

        #region AnnotExport / AnnotImport / WidgetsExport / WidgetsImport
        /// <summary>
        /// All four exchange calls send their paths as UTF-16 together with a cache_path.
        /// ExportWidgets adds a separate pdf_path.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ExportAnnotations", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExportAnnotations(IntPtr docPtr, string path, string cache_path);

        [DllImport(DLLName, EntryPoint = "ImportAnnotations", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ImportAnnotations(IntPtr docPtr, string path, string cache_path);

        [DllImport(DLLName, EntryPoint = "ExportWidgets", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExportWidgets(IntPtr docPtr, string path, string cache_path, string pdf_path);

        [DllImport(DLLName, EntryPoint = "ImportWidgets", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ImportWidgets(IntPtr docPtr, string path, string cache_path);
        #endregion

        #region Watermark
        /// <summary>
        /// All strings cross as UTF-16 here. valign and halign are plain ints, while the
        /// handle-based setters below take C_Watermark_Vertalign and C_Watermark_Horizalign, so
        /// callers cast. fontColor is a pinned float array.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "AddTextWatermark", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddTextWatermark(IntPtr docPtr, float rotate, float scale, float opacity, int valign, int halign, float voffset, float hoffset, float fontSize, float[] fontColor, string fontName, string text, string pages, bool isFront, bool isFullScreen,float horizontalSpacing,float verticalSpacing);

        /// <summary>
        /// Same placement arguments as the text form, with image and mask paths in place of the
        /// font and text fields.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "AddImageWatermark", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddImageWatermark(IntPtr docPtr, float rotate, float scale, float opacity, int valign, int halign, float voffset, float hoffset, string imagePath, string maskPath, string pages, bool isFront, bool isFullScreen, float horizontalSpacing, float verticalSpacing);

        /// <summary>
        /// Pixel form of the same call: the pinned byte array travels with its width and height.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "AddImageWatermarkWithPixel", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddImageWatermarkWithPixel(IntPtr docPtr, float rotate, float scale, float opacity, int valign, int halign, float voffset, float hoffset, byte[] imageData, int imageWidth, int imageHeight, string pages, bool isFront, bool isFullScreen,float horizontalSpacing, float verticalSpacing);

        /// <summary>
        /// Takes only the document handle and returns nothing.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "DeleteWatermark")]
        public static extern void DeleteWatermark(IntPtr docPtr);

        /// <summary>
        /// A watermark handle can be made from a C_Watermark_Type or from an int index.
        /// ReleaseWatermark takes either one back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitWatermark")]
        public static extern IntPtr InitWatermark(IntPtr docPtr, C_Watermark_Type type);

        [DllImport(DLLName, EntryPoint = "InitWatermarkWithIndex")]
        public static extern IntPtr InitWatermarkWithIndex(IntPtr docPtr, int index);

        [DllImport(DLLName, EntryPoint = "ReleaseWatermark")]
        public static extern void ReleaseWatermark(IntPtr watermarkPtr);

        /// <summary>
        /// Each setter below changes one property on the watermark handle and returns nothing, so
        /// no failure is reported for these values.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetWatermarkScale")]
        public static extern void SetWatermarkScale(IntPtr watermarkPtr, float scale);

        [DllImport(DLLName, EntryPoint = "SetWatermarkRotation")]
        public static extern void SetWatermarkRotation(IntPtr watermarkPtr, float rotation);

        [DllImport(DLLName, EntryPoint = "SetWatermarkOpacity")]
        public static extern void SetWatermarkOpacity(IntPtr watermarkPtr, float opacity);

        [DllImport(DLLName, EntryPoint = "SetWatermarkVertalign")]
        public static extern void SetWatermarkVertalign(IntPtr watermarkPtr, C_Watermark_Vertalign valign);

        [DllImport(DLLName, EntryPoint = "SetWatermarkHorizalign")]
        public static extern void SetWatermarkHorizalign(IntPtr watermarkPtr, C_Watermark_Horizalign halign);

        [DllImport(DLLName, EntryPoint = "SetWatermarkVertOffset")]
        public static extern void SetWatermarkVertOffset(IntPtr watermarkPtr, float voffset);

        [DllImport(DLLName, EntryPoint = "SetWatermarkHorizOffset")]
        public static extern void SetWatermarkHorizOffset(IntPtr watermarkPtr, float hoffset);

        /// <summary>
        /// pages is marshaled as ANSI because no CharSet is set, while AddTextWatermark sends pages
        /// as UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetWatermarkPages")]
        public static extern void SetWatermarkPages(IntPtr watermarkPtr, string pages);

        [DllImport(DLLName, EntryPoint = "SetWatermarkIsFront")]
        public static extern void SetWatermarkIsFront(IntPtr watermarkPtr, bool isFront);

        [DllImport(DLLName, EntryPoint = "SetWatermarkIsFullScreen")]
        public static extern void SetWatermarkIsFullScreen(IntPtr watermarkPtr, bool isFullScreen);

        [DllImport(DLLName, EntryPoint = "SetWatermarkHorizontalSpacing")]
        public static extern void SetWatermarkHorizontalSpacing(IntPtr watermarkPtr, float horizontalSpacing);

        [DllImport(DLLName, EntryPoint = "SetWatermarkVerticalSpacing")]
        public static extern void SetWatermarkVerticalSpacing(IntPtr watermarkPtr, float verticalSpacing);

        /// <summary>
        /// text crosses as UTF-16, while SetWatermarkFontName below, which has no CharSet, sends
        /// fontName as ANSI.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetWatermarkText")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWatermarkText(IntPtr watermarkPtr, string text);

        [DllImport(DLLName, EntryPoint = "SetWatermarkFontName")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWatermarkFontName(IntPtr watermarkPtr, string fontName);

        [DllImport(DLLName, EntryPoint = "SetWatermarkFontSize")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWatermarkFontSize(IntPtr watermarkPtr, float fontSize);

        [DllImport(DLLName, EntryPoint = "SetWatermarkTextRGBColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWatermarkTextRGBColor(IntPtr watermarkPtr, float r, float g, float b);

        /// <summary>
        /// The bitmap form pins the byte array. The image form sends both paths as UTF-16 and also
        /// passes a width and height.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetWatermarkBitmap")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWatermarkBitmap(IntPtr watermarkPtr, byte[] imageData, int imageWidth, int imageHeight);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetWatermarkImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetWatermarkImage(IntPtr watermarkPtr, string imagePath, string smaskPath, int imageWidth, int imageHeight);


        /// <summary>
        /// Auto size is a one-byte bool read and a void write. The percentage pair below is a float
        /// each way.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWatermarkAutoSize")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWatermarkAutoSize(IntPtr watermarkPtr);

        [DllImport(DLLName, EntryPoint = "SetWatermarkAutoSize")]
        public static extern void SetWatermarkAutoSize(IntPtr watermarkPtr, bool autoSize);

        [DllImport(DLLName, EntryPoint = "GetWatermarkFontSizeWithPercentage")]
        public static extern float GetWatermarkFontSizeWithPercentage(IntPtr watermarkPtr);

        [DllImport(DLLName, EntryPoint = "SetWatermarkFontSizeWithPercentage")]
        public static extern void SetWatermarkFontSizeWithPercentage(IntPtr watermarkPtr, float percentage);

        /// <summary>
        /// Create, Clear and Update are three separate calls on the same watermark handle, and only
        /// CreateWatermark reports an outcome.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CreateWatermark")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CreateWatermark(IntPtr watermarkPtr);

        [DllImport(DLLName, EntryPoint = "ClearWatermark")]
        public static extern void ClearWatermark(IntPtr watermarkPtr);

        [DllImport(DLLName, EntryPoint = "UpdateWatermark")]
        public static extern void UpdateWatermark(IntPtr watermarkPtr);

        /// <summary>
        /// InitWatermarkWithIndex takes an int index into the document's watermarks, and this count
        /// is the managed-side bound for it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetWatermarkCount")]
        public static extern int GetWatermarkCount(IntPtr docPtr);
        #endregion

        #region Background
        /// <summary>
        /// Returns a background handle for the document. ReleaseBackground takes it back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitBackground")]
        public static extern IntPtr InitBackground(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "ReleaseBackground")]
        public static extern void ReleaseBackground(IntPtr backgroundPtr);

        /// <summary>
        /// Type, horizontal align and vertical align travel as plain ints rather than enums in this
        /// region.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBackgroundType")]
        public static extern int GetBackgroundType(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundType")]
        public static extern void SetBackgroundType(IntPtr backgroundPtr, int type);

        /// <summary>
        /// Opacity, scale, rotation and the two offset values are floats, each with a getter and a
        /// void setter.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBackgroundOpacity")]
        public static extern float GetBackgroundOpacity(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundOpacity")]
        public static extern void SetBackgroundOpacity(IntPtr backgroundPtr, float opacity);

        [DllImport(DLLName, EntryPoint = "GetBackgroundScale")]
        public static extern float GetBackgroundScale(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundScale")]
        public static extern void SetBackgroundScale(IntPtr backgroundPtr, float scale);

        [DllImport(DLLName, EntryPoint = "GetBackgroundRotation")]
        public static extern float GetBackgroundRotation(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundRotation")]
        public static extern void SetBackgroundRotation(IntPtr backgroundPtr, float rotation);

        [DllImport(DLLName, EntryPoint = "GetBackgroundHorizalign")]
        public static extern int GetBackgroundHorizalign(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundHorizalign")]
        public static extern void SetBackgroundHorizalign(IntPtr backgroundPtr, int horizalign);

        [DllImport(DLLName, EntryPoint = "GetBackgroundVertalign")]
        public static extern int GetBackgroundVertalign(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundVertalign")]
        public static extern void SetBackgroundVertalign(IntPtr backgroundPtr, int vertalign);

        [DllImport(DLLName, EntryPoint = "GetBackgroundHorizvalue")]
        public static extern float GetBackgroundHorizvalue(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundHorizvalue")]
        public static extern void SetBackgroundHorizvalue(IntPtr backgroundPtr, float horizvalue);

        [DllImport(DLLName, EntryPoint = "GetBackgroundVertvalue")]
        public static extern float GetBackgroundVertvalue(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundVertvalue")]
        public static extern void SetBackgroundVertvalue(IntPtr backgroundPtr, float vertvalue);

        /// <summary>
        /// View and print permissions: one-byte bool getters and void setters taking a four-byte
        /// BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBackgroundAllowsView")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetBackgroundAllowsView(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundAllowsView")]
        public static extern void SetBackgroundAllowsView(IntPtr backgroundPtr, bool canView);

        [DllImport(DLLName, EntryPoint = "GetBackgroundAllowsPrint")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetBackgroundAllowsPrint(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundAllowsPrint")]
        public static extern void SetBackgroundAllowsPrint(IntPtr backgroundPtr, bool canPrint);

        /// <summary>
        /// Pages return as UTF-16, while SetBackgroundPages, which has no CharSet, sends them as
        /// ANSI.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetBackgroundPages")]
        public static extern string GetBackgroundPages(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "SetBackgroundPages")]
        public static extern void SetBackgroundPages(IntPtr backgroundPtr, string pages);

        /// <summary>
        /// GetBackgroundImage then writes into bmp_data, a caller-owned address with no length, so
        /// these width and height values are what the caller sizes it from.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBackgroundImageSize")]
        public static extern void GetBackgroundImageSize(IntPtr backgroundPtr, ref int width, ref int height);

        [DllImport(DLLName, EntryPoint = "GetBackgroundImage")]
        public static extern void GetBackgroundImage(IntPtr backgroundPtr, IntPtr bmp_data);

        /// <summary>
        /// The bitmap form pins the byte array. The image form sends both paths as UTF-16. Both
        /// take a C_Scale_Type.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetBackgroundBitmap")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetBackgroundBitmap(IntPtr backgroundPtr, byte[] imageData, int imageWidth, int imageHeight, C_Scale_Type scaleType);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetBackgroundImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetBackgroundImage(IntPtr backgroundPtr, string imagePath, string smaskPath, C_Scale_Type scaleType);

        /// <summary>
        /// The three colour channels are written through the ref floats, and the bool reports the
        /// outcome in one byte.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBackgroundColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetBackgroundColor(IntPtr backgroundPtr, ref float r, ref float g, ref float b);

        [DllImport(DLLName, EntryPoint = "SetBackgroundColor")]
        public static extern void SetBackgroundColor(IntPtr backgroundPtr, float r, float g, float b);

        /// <summary>
        /// Update and Clear are separate calls on the same background handle, and both return
        /// nothing.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateBackground")]
        public static extern void UpdateBackground(IntPtr backgroundPtr);

        [DllImport(DLLName, EntryPoint = "ClearBackground")]
        public static extern void ClearBackground(IntPtr backgroundPtr);
        #endregion

        #region Quick Extension
        /// <summary>
        /// All three calls take the document handle, a page range and an output path, all as
        /// UTF-16, and return a one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "PdfToImage", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PdfToImage(IntPtr docPtr, string pageRange, string filePath);

        [DllImport(DLLName, EntryPoint = "PdfToText", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PdfToText(IntPtr docPtr, string pageRange, string filePath);

        [DllImport(DLLName, EntryPoint = "ExtractImage", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExtractImage(IntPtr docPtr, string pageRange, string filePath);
        #endregion

        #region Signature
        /// <summary>
        /// InitSignature takes an int index into this count and returns a signature handle that
        /// ReleaseSignature takes back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSignatureCount")]
        public static extern int GetSignatureCount(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "InitSignature")]
        public static extern IntPtr InitSignature(IntPtr docPtr, int index);

        [DllImport(DLLName, EntryPoint = "ReleaseSignature")]
        public static extern void ReleaseSignature(IntPtr signaturePtr);


        /// <summary>
        /// Needs no document. The strings cross as UTF-16, while flag and is_2048 are passed as an
        /// int and a four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GeneratePKCS12Cert")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GeneratePKCS12Cert(string info, string password, string savePath, int flag, bool is_2048);

        /// <summary>
        /// The document and signature handles go with four UTF-16 strings. The loaded path and the
        /// save path are separate arguments.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "AddSignature")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddSignature(IntPtr docPtr, IntPtr signaturePtr, string password, string certPath, string loadedPath, string savePath);

        /// <summary>
        /// isRemoveAP crosses as a four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RemoveSignature")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RemoveSignature(IntPtr docPtr, IntPtr signaturePtr, bool isRemoveAP);


        /// <summary>
        /// Both paths cross as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "VerifySignature")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool VerifySignature(IntPtr docPtr, string filePath, string caFilePath);

        /// <summary>
        /// Results arrive through the callback pointer, not a buffer.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSignatureDiffInfo")]
        public static extern void GetSignatureDiffInfo(IntPtr signaturePtr, IntPtr callbackPtr);

        /// <summary>
        /// Each of these getters returns one UTF-16 string for the signature handle.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignatureFieldName")]
        public static extern string GetSignatureFieldName(IntPtr signaturePtr);

        /// <summary>
        /// Needs the document handle as well, and writes the rectangle through the ref CRect.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSignatureRect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSignatureRect(IntPtr docPtr, IntPtr signaturePtr, ref CRect rect);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignatureName")]
        public static extern string GetSignatureName(IntPtr signaturePtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignatureTime")]
        public static extern string GetSignatureTime(IntPtr signaturePtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetPKCS7Time")]
        public static extern string GetPKCS7Time(IntPtr signaturePtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignatureFilter")]
        public static extern string GetSignatureFilter(IntPtr signaturePtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignatureSubFilter")]
        public static extern string GetSignatureSubFilter(IntPtr signaturePtr);

        /// <summary>
        /// Permissions move as a plain int. The setter also needs the document handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetSignaturePermissions")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSignaturePermissions(IntPtr docPtr, IntPtr signaturePtr, int permission);


        [DllImport(DLLName, EntryPoint = "GetSignaturePermissions")]
        public static extern int GetSignaturePermissions(IntPtr signaturePtr);

        /// <summary>
        /// Reason and location cross as UTF-16 both ways.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetSignatureReason")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSignatureReason(IntPtr signaturePtr, string reason);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignatureReason")]
        public static extern string GetSignatureReason(IntPtr signaturePtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetSignatureLocation")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSignatureLocation(IntPtr signaturePtr, string locaton);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignatureLocation")]
        public static extern string GetSignatureLocation(IntPtr signaturePtr);

        /// <summary>
        /// Needs the document handle as well, and returns the page index as a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSignaturePageIndex")]
        public static extern int GetSignaturePageIndex(IntPtr docPtr, IntPtr signaturePtr);
        #endregion

        #region Verify
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "VerifyTimestamp")]
        public static extern int VerifyTimestamp(IntPtr signaturePtr, IntPtr signerPtr, string caPath);

        /// <summary>
        /// One-byte bool answer comparing a signature handle with an annotation handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsSameAnnotDict")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsSameAnnotDict(IntPtr signaturePtr, IntPtr annotPtr);

        /// <summary>
        /// Signer handles arrive through the callback. GetTimeStampSignature then takes a signer
        /// handle and returns another handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSigner")]
        public static extern void GetSigner(IntPtr signaturePtr, IntPtr callbackPtr);

        [DllImport(DLLName, EntryPoint = "GetTimeStampSignature")]
        public static extern IntPtr GetTimeStampSignature(IntPtr signerPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "VerifyTimestamp")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool VerifyTimestamp(IntPtr signerPtr, string caFilePath);

        /// <summary>
        /// Both verify calls return a plain int the caller interprets, with the path as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "VerifySigner")]
        public static extern int VerifySigner(IntPtr signaturePtr, IntPtr signerPtr, string filePath);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "VerifyDocument")]
        public static extern int VerifyDocument(IntPtr docPtr, IntPtr signaturePtr, string filePath);



        /// <summary>
        /// GetOCSPRequest below fills requestData with no length argument. The pinned array must be
        /// at least as long as this value for the same certificate handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetOCSPRequestLen")]
        public static extern int GetOCSPRequestLen(IntPtr sigCertPtr);

        [DllImport(DLLName, EntryPoint = "GetOCSPRequest")]
        public static extern void GetOCSPRequest(IntPtr sigCertPtr, byte[] requestData);

        /// <summary>
        /// Returns a certificate handle from a signer handle. The chain arrives through the
        /// callback in GetSignCertChain.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSignCert")]
        public static extern IntPtr GetSignCert(IntPtr signerPtr);

        [DllImport(DLLName, EntryPoint = "GetSignCertChain")]
        public static extern void GetSignCertChain(IntPtr sigCertPtr, IntPtr callbackPtr);

        /// <summary>
        /// Version and key usage come back as plain ints, and the algorithm identifier as a UTF-16
        /// string.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSignVersion")]
        public static extern int GetSignVersion(IntPtr sigCertPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignAlgOid")]
        public static extern string GetSignAlgOid(IntPtr sigCertPtr);

        /// <summary>
        /// Subject, issuer and validity date each take an int index alongside the certificate
        /// handle.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignSubject")]
        public static extern string GetSignSubject(IntPtr sigCertPtr, int index);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignIssuer")]
        public static extern string GetSignIssuer(IntPtr sigCertPtr, int index);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignSerialNumber")]
        public static extern string GetSignSerialNumber(IntPtr sigCertPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSignValidDate")]
        public static extern string GetSignValidDate(IntPtr sigCertPtr, int index);

        /// <summary>
        /// Authority information, certificate policies, distribution points and OCSP URLs all come
        /// back through callbacks rather than buffers.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetAuthorityInfoAccess")]
        public static extern void GetAuthorityInfoAccess(IntPtr sigCertPtr, IntPtr callbackPtr);

        /// <summary>
        /// The text fields of the certificate, down to the digests, each return as a UTF-16 string.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetAuthorityKeyIdentifier")]
        public static extern string GetAuthorityKeyIdentifier(IntPtr sigCertPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSubjectKeyIdentifier")]
        public static extern string GetSubjectKeyIdentifier(IntPtr sigCertPtr);

        [DllImport(DLLName, EntryPoint = "GetKeyUsage")]
        public static extern int GetKeyUsage(IntPtr sigCertPtr);

        [DllImport(DLLName, EntryPoint = "GetCertificatePolicies")]
        public static extern void GetCertificatePolicies(IntPtr sigCertPtr, IntPtr callbackPtr);

        [DllImport(DLLName, EntryPoint = "GetCRLDistributionPoints")]
        public static extern void GetCRLDistributionPoints(IntPtr sigCertPtr, IntPtr callbackPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetBasicConstraints")]
        public static extern string GetBasicConstraints(IntPtr sigCertPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetPublicKey")]
        public static extern string GetPublicKey(IntPtr sigCertPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetX509Data")]
        public static extern string GetX509Data(IntPtr sigCertPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetSHA1Digest")]
        public static extern string GetSHA1Digest(IntPtr sigCertPtr);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetMD5Digest")]
        public static extern string GetMD5Digest(IntPtr sigCertPtr);

        [DllImport(DLLName, EntryPoint = "GetOCSPUrl")]
        public static extern void GetOCSPUrl(IntPtr sigCertPtr, IntPtr callbackPtr);

        /// <summary>
        /// The response bytes are pinned and len tells the native side how many to read. The result
        /// is a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "VerifyOCSPResponse")]
        public static extern int VerifyOCSPResponse(IntPtr sigCertPtr, byte[] responseData, int len);

        /// <summary>
        /// The CA path crosses as UTF-16 and the result is a plain int.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "VerifyGetChain")]
        public static extern int VerifyGetChain(IntPtr signaturePtr, IntPtr sigCertPtr, string caPath);

        /// <summary>
        /// The CA file path crosses as UTF-16 and the outcome is a one-byte bool.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SigCertVerify")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SigCertVerify(IntPtr signaturePtr, IntPtr sigCertPtr, string caFilePath);

        /// <summary>
        /// format is a plain int and filePath crosses as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "ExportToFilePath")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExportToFilePath(IntPtr sigCertPtr, string filePath, int format);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "CertPathInPath")]
        public static extern string CertPathInPath(IntPtr sigCertPtr, string filePath);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "IsExistsAtPath")]
        public static extern string IsExistsAtPath(IntPtr sigCertPtr, string filePath);

        /// <summary>
        /// Needs no document. It returns a handle built from a UTF-16 path and password, and
        /// CheckPKCS12Password below takes the same pair.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetX509ByPKCS12Cert")]
        public static extern IntPtr GetX509ByPKCS12Cert(string p12_path, string password);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "CheckPKCS12Password")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CheckPKCS12Password(string p12_path, string password);

        #endregion

        #region Compress
        /// <summary>
        /// imageQuality is a float. GetPageIndexPtr is a callback pointer, so a delegate behind it
        /// must stay referenced for as long as compression may call it. The returned options handle
        /// is what the start and cancel calls take.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CompressFile_Init")]
        public static extern IntPtr CompressFile_Init(float imageQuality, IntPtr GetPageIndexPtr);

        /// <summary>
        /// Writes through a writer structure passed by pointer. CompressFile_Start2 writes to a
        /// UTF-16 path instead.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CompressFile_Start")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CompressFile_Start(IntPtr docPtr, IntPtr compressOptPtr, [MarshalAs(UnmanagedType.LPStruct)] FPDF_FILEWRITE writer);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "CompressFile_Start2")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CompressFile_Start2(IntPtr docPtr, IntPtr compressOptPtr, string savePath);

        /// <summary>
        /// Takes the same options handle the start calls use.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CompressFile_Cancel")]
        public static extern void CompressFile_Cancel(IntPtr compressOptPtr);
        #endregion

        #region HeaderFooter
        /// <summary>
        /// The struct array is marshaled as a pointer to its first element. Non-blittable elements
        /// are copied into native memory for the call, so each C_CTTextData layout must match the
        /// native struct. margin is pinned, and pages crosses as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode,EntryPoint = "AddHeaderFooter")]
        public static extern void AddHeaderFooter(IntPtr docPtr, [MarshalAs(UnmanagedType.LPArray)] C_CTTextData[] textData, float[] margin, string pages,int startPage);

        [DllImport(DLLName, EntryPoint = "DeleteHeaderFooter")]
        public static extern void DeleteHeaderFooter(IntPtr docPtr);

        /// <summary>
        /// Same shape as AddHeaderFooter without a start page.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "AddBates")]
        public static extern void AddBates(IntPtr docPtr, [MarshalAs(UnmanagedType.LPArray)] C_CTTextData[] textData, float[] margin, string pages);

        [DllImport(DLLName, EntryPoint = "DeleteBates")]
        public static extern void DeleteBates(IntPtr docPtr);

        /// <summary>
        /// Returns a handle that the getters and setters below take. ReleaseHeaderFooter hands it
        /// back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitHeaderFooter")]
        public static extern IntPtr InitHeaderFooter(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "ReleaseHeaderFooter")]
        public static extern void ReleaseHeaderFooter(IntPtr headerFooterPtr);

        /// <summary>
        /// Text is indexed by an int per slot and crosses as UTF-16 both ways.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetHeaderFooterText")]
        public static extern string GetHeaderFooterText(IntPtr headerFooterPtr, int index);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetHeaderFooterText")]
        public static extern void SetHeaderFooterText(IntPtr headerFooterPtr, int index, string text);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetHeaderFooterFontName")]
        public static extern string GetHeaderFooterFontName(IntPtr headerFooterPtr, int index);

        /// <summary>
        /// fontName is marshaled as ANSI because no CharSet is set, while its getter returns
        /// UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetHeaderFooterFontName")]
        public static extern void SetHeaderFooterFontName(IntPtr headerFooterPtr, int index, string fontName);

        [DllImport(DLLName, EntryPoint = "GetHeaderFooterFontSize")]
        public static extern float GetHeaderFooterFontSize(IntPtr headerFooterPtr, int index);

        [DllImport(DLLName, EntryPoint = "SetHeaderFooterFontSize")]
        public static extern void SetHeaderFooterFontSize(IntPtr headerFooterPtr, int index, float fontSize);

        /// <summary>
        /// The colour array is pinned. The getter's native writes land in it, and the setter's
        /// values are read from it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetHeaderFooterFontColor")]
        public static extern void GetHeaderFooterFontColor(IntPtr headerFooterPtr, int index, float[] color);

        [DllImport(DLLName, EntryPoint = "SetHeaderFooterFontColor")]
        public static extern void SetHeaderFooterFontColor(IntPtr headerFooterPtr, int index, float[] color);

        /// <summary>
        /// Margins use the same pinned float array for reading and writing.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetHeaderFooterMargin")]
        public static extern void GetHeaderFooterMargin(IntPtr headerFooterPtr, float[] margin);

        [DllImport(DLLName, EntryPoint = "SetHeaderFooterMargin")]
        public static extern void SetHeaderFooterMargin(IntPtr headerFooterPtr, float[] margin);

        /// <summary>
        /// Page offset moves as a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetHeaderFooterPageOffset")]
        public static extern int GetHeaderFooterPageOffset(IntPtr headerFooterPtr);

        [DllImport(DLLName, EntryPoint = "SetHeaderFooterPageOffset")]
        public static extern void SetHeaderFooterPageOffset(IntPtr headerFooterPtr, int pageOffset);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetHeaderFooterPages")]
        public static extern string GetHeaderFooterPages(IntPtr headerFooterPtr);

        /// <summary>
        /// pages is marshaled as ANSI because no CharSet is set, while GetHeaderFooterPages returns
        /// UTF-16.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetHeaderFooterPages")]
        public static extern void SetHeaderFooterPages(IntPtr headerFooterPtr, string pages);

        /// <summary>
        /// Update and Clear are separate void calls on the same handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateHeaderFooter")]
        public static extern void UpdateHeaderFooter(IntPtr headerFooterPtr);

        [DllImport(DLLName, EntryPoint = "ClearHeaderFooter")]
        public static extern void ClearHeaderFooter(IntPtr headerFooterPtr);


        /// <summary>
        /// Bates numbering follows the same handle life as the header and footer: init, then update
        /// or clear, then release.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitBates")]
        public static extern IntPtr InitBates(IntPtr docPtr);

        [DllImport(DLLName, EntryPoint = "ReleaseBates")]
        public static extern void ReleaseBates(IntPtr batesPtr);

        [DllImport(DLLName, EntryPoint = "UpdateBates")]
        public static extern void UpdateBates(IntPtr batesPtr);

        [DllImport(DLLName, EntryPoint = "ClearBates")]
        public static extern void ClearBates(IntPtr batesPtr);
        #endregion

        #region Edit
        /// <summary>
        /// Builds an edit-page handle from a page handle. The edit imports below take it as
        /// editPagePtr.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitEditPage")]
        public static extern IntPtr InitEditPage(IntPtr pagePtr);

        [DllImport(DLLName, EntryPoint = "ClearEditPage")]
        public static extern void ClearEditPage(IntPtr editPagePtr);

        /// <summary>
        /// The callback pointer may be held by the native side after the call, so a delegate behind
        /// it must stay referenced until the edit page is cleared.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetEditPageCallback")]
        public static extern void SetEditPageCallback(IntPtr editPagePtr, IntPtr callback);

        /// <summary>
        /// The edit mode goes as a plain int. EndEdit and DoSomethingAfterEnd are separate calls on
        /// the same handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "BeginEdit")]
        public static extern void BeginEdit(IntPtr editPagePtr, int type);

        [DllImport(DLLName, EntryPoint = "EndEdit")]
        public static extern void EndEdit(IntPtr editPagePtr);

        [DllImport(DLLName, EntryPoint = "DoSomethingAfterEnd")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DoSomethingAfterEnd(IntPtr editPagePtr);

        /// <summary>
        /// Undo and redo each have a one-byte bool check, and the calls themselves return an IntPtr
        /// and write a place through the ref argument.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CanRedo")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CanRedo(IntPtr editPagePtr);

        [DllImport(DLLName, EntryPoint = "CanUndo")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CanUndo(IntPtr editPagePtr);

        [DllImport(DLLName, EntryPoint = "Redo")]
        public static extern IntPtr Redo(IntPtr editPagePtr,ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "Undo")]
        public static extern IntPtr Undo(IntPtr editPagePtr, ref EditCharPlace_Cpp place);

        /// <summary>
        /// GetEditArea takes an int index into this count. The removal calls take either the area
        /// handle or an index, plus an addUndo flag.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetEditAreaCount")]
        public static extern int GetEditAreaCount(IntPtr editPagePtr);

        [DllImport(DLLName, EntryPoint = "GetEditArea")]
        public static extern IntPtr GetEditArea(IntPtr editPagePtr, int index);

        [DllImport(DLLName, EntryPoint = "RemoveEditArea")]
        public static extern void RemoveEditArea(IntPtr editPagePtr, IntPtr editAreaPtr, bool addUndo);

        [DllImport(DLLName, EntryPoint = "RemoveEditAreaByIndex")]
        public static extern void RemoveEditAreaByIndex(IntPtr editPagePtr, int index, bool addUndo);

        /// <summary>
        /// fontName is marshaled as ANSI because no CharSet is set. color is a pinned float array
        /// and TextAlignType goes by value. addUndo, here and throughout, is a plain bool crossing
        /// as a four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CreateNewTextArea")]
        public static extern IntPtr CreateNewTextArea(IntPtr pagePtr, IntPtr editPagePtr, CRect rect, string fontName, float fontSize, float[] color, float transparency, bool isBold, bool isItalic, TextAlignType alignType, bool addUndo);
        
        /// <summary>
        /// The pinned pixel array travels with its size. CreateNewImageArea2 takes UTF-16 image and
        /// mask paths instead.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CreateNewImageArea")]
        public static extern IntPtr CreateNewImageArea(IntPtr pagePtr, IntPtr editPagePtr, CRect rect, byte[] imageData, int imageWidth, int imageHeight, bool addUndo);
        
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "CreateNewImageArea2")]
        public static extern IntPtr CreateNewImageArea2(IntPtr pagePtr, IntPtr editPagePtr, CRect rect, string filePath, string smaskPath, bool addUndo);

        /// <summary>
        /// Returns an info handle that PasteArea, GetCopyAreaContent and DestroyAreaInfo take as
        /// infoPtr, each together with the edit page handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CopyArea")]
        public static extern IntPtr CopyArea(IntPtr editPagePtr, IntPtr editAreaPtr);

        [DllImport(DLLName, EntryPoint = "PasteArea")]
        public static extern IntPtr PasteArea(IntPtr pagePtr, IntPtr editPagePtr, IntPtr infoPtr, CPoint point, bool addUndo);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetCopyAreaContent")]
        public static extern string GetCopyAreaContent(IntPtr editPagePtr, IntPtr infoPtr);

        [DllImport(DLLName, EntryPoint = "DestroyAreaInfo")]
        public static extern void DestroyAreaInfo(IntPtr editPagePtr, IntPtr infoPtr);

        /// <summary>
        /// One-byte bool queries telling which kind of area a handle refers to.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsTextArea")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsTextArea(IntPtr editAreaPtr);

        [DllImport(DLLName, EntryPoint = "IsImageArea")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsImageArea(IntPtr editAreaPtr);

        /// <summary>
        /// Frame rectangle: the getter writes through ref and the setter takes it by value with
        /// addUndo.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFrame")]
        public static extern void GetFrame(IntPtr pagePtr, IntPtr editAreaPtr, ref CRect rect);

        [DllImport(DLLName, EntryPoint = "SetFrame")]
        public static extern void SetFrame(IntPtr pagePtr, IntPtr editAreaPtr, CRect rect, bool addUndo);

        /// <summary>
        /// Both places are written through the ref EditCharPlace_Cpp arguments.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBeginAndEndCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetBeginAndEndCharPlace(IntPtr editAreaPtr, ref EditCharPlace_Cpp beginPlace, ref EditCharPlace_Cpp endPlace);

        /// <summary>
        /// The input place goes by value and the result is written to the ref place. One variable
        /// can be passed as both: the by-value argument is copied at the call, and only the ref
        /// argument is written back. The three movement imports below follow the same shape.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetPrevCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetPrevCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp prevPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetNextCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetNextCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp nextPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetUpCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetUpCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp upPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetDownCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetDownCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp downPlace, ref EditCharPlace_Cpp place);

        /// <summary>
        /// The point goes by value and the place found is written through ref.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SelectCharItemAtPos")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SelectCharItemAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint point, ref EditCharPlace_Cpp place);

        /// <summary>
        /// Two points in, two places written back through ref.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SelectCharsRangeAtPos")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SelectCharsRangeAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint startPoint, CPoint endPoint, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace);

        /// <summary>
        /// Both places are in-out, so the values the native side writes replace the caller's start
        /// and end.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "RefreshRange")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RefreshRange(IntPtr editAreaPtr, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace);

        /// <summary>
        /// GetSelectLineRects below writes into arrayPtr, caller-owned memory with no length, for
        /// the same start and end places.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetSelectLineRectsCounts")]
        public static extern int GetSelectLineRectsCounts(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace);

        [DllImport(DLLName, EntryPoint = "GetSelectLineRects")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSelectLineRects(IntPtr pagePtr, IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, IntPtr arrayPtr);

        /// <summary>
        /// Word, line and section lookups take a cursor point by value and write the start and end
        /// places through ref. The first two also write a rectangle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetRectForWordAtPos")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetRectForWordAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint cursorPosition, ref CRect rect, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace);

        [DllImport(DLLName, EntryPoint = "GetRectForLineAtPos")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetRectForLineAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint cursorPosition, ref CRect rect, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace);

        [DllImport(DLLName, EntryPoint = "GetSectionAtPos")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSectionAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint cursorPosition, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace);
        
        /// <summary>
        /// Both places go by value and the text returns as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTextByRange")]
        public static extern string GetTextByRange(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace);

        /// <summary>
        /// The position passed by value is where the delete acts, and the resulting place is
        /// written through ref.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "BackSpaceChar")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool BackSpaceChar(IntPtr editAreaPtr, EditCharPlace_Cpp backPlace, ref EditCharPlace_Cpp place, bool addUndo);

        [DllImport(DLLName, EntryPoint = "DeleteChar")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DeleteChar(IntPtr editAreaPtr, EditCharPlace_Cpp delPlace, ref EditCharPlace_Cpp place, bool addUndo);

        /// <summary>
        /// Deletes between two places given by value, then writes the resulting place through ref.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "DeleteChars")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DeleteChars(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, ref EditCharPlace_Cpp place, bool addUndo);

        /// <summary>
        /// The line, section and word navigation calls below share the current-place-in,
        /// new-place-out shape.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetLineBeginCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetLineBeginCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetLineEndCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetLineEndCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetSectionBeginCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSectionBeginCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetSectionEndCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSectionEndCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetNextWordCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetNextWordCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "GetPreWordCharPlace")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetPreWordCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place);

        /// <summary>
        /// fontColor is an int array here, unlike the float colours elsewhere. The two ref bool
        /// flags are marked I1 so each maps to a single byte the native side writes, because
        /// without that attribute a bool marshals as four bytes.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetTextStyle")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTextStyle(IntPtr editAreaPtr, EditCharPlace_Cpp place, ref float fontSize, int[] fontColor, ref float transparency, [MarshalAs(UnmanagedType.I1)] ref bool isBold, [MarshalAs(UnmanagedType.I1)] ref bool isItalic);

        /// <summary>
        /// Two cursor points are written back through ref.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetTextCursorPoints")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTextCursorPoints(IntPtr pagePtr, IntPtr editAreaPtr, EditCharPlace_Cpp place, ref CPoint lowPoint, ref CPoint highPoint);

        /// <summary>
        /// Range style setters take start and end by value. autoBlock and addUndo cross as
        /// four-byte BOOLs.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetCharsFontSize")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCharsFontSize(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, float fontSize, bool autoBlock, bool addUndo);

        /// <summary>
        /// color is a pinned int array.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetCharsFontColor")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCharsFontColor(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, int[] color, bool addUndo);

        [DllImport(DLLName, EntryPoint = "SetCharsFontTransparency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCharsFontTransparency(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, float transparency, bool addUndo);

        /// <summary>
        /// The rendering mode goes by its CPDFEditTextRenderingMode value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetCharsFontRederingMode")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCharsFontRederingMode(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, CPDFEditTextRenderingMode renderMode, bool addUndo);

        [DllImport(DLLName, EntryPoint = "SetCharsFontBold")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCharsFontBold(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo);

        /// <summary>
        /// Bold and italic each have a setter, a one-byte bool query over the range, and a clear.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "IsCharsFontBold")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsCharsFontBold(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace);

        [DllImport(DLLName, EntryPoint = "ClearCharsFontBold")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearCharsFontBold(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo);

        [DllImport(DLLName, EntryPoint = "SetCharsFontItalic")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetCharsFontItalic(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo);

        [DllImport(DLLName, EntryPoint = "IsCharsFontItalic")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsCharsFontItalic(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace);

        [DllImport(DLLName, EntryPoint = "ClearCharsFontItalic")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ClearCharsFontItalic(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo);

        /// <summary>
        /// fontName is marshaled as ANSI because no CharSet is set.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetFontFromNativeTrueTypeFont")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFontFromNativeTrueTypeFont(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, string fontName, bool addUndo);

        /// <summary>
        /// Font names arrive through the callback. One variant takes an edit area and the other an
        /// edit page.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetNativeTrueTypeFont")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetNativeTrueTypeFont(IntPtr editAreaPtr, IntPtr callbackPtr);

        [DllImport(DLLName, EntryPoint = "GetNativeTrueTypeFont2")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetNativeTrueTypeFont2(IntPtr editPagePtr, IntPtr callbackPtr);

        /// <summary>
        /// Returned as a raw IntPtr, so the marshaler neither copies nor frees it. Reading and
        /// releasing it is up to the caller; DeleteCharsPtr below takes an IntPtr.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetBaseFontName")]
        public static extern IntPtr GetBaseFontName(IntPtr editAreaPtr, EditCharPlace_Cpp place);

        [DllImport(DLLName, EntryPoint = "DeleteCharsPtr")]
        public static extern void DeleteCharsPtr(IntPtr ptr);

        /// <summary>
        /// text crosses as UTF-16. The insertion place goes by value and the resulting place comes
        /// back through ref.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "InsertText")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool InsertText(IntPtr editAreaPtr, EditCharPlace_Cpp insertPlace, string text, ref EditCharPlace_Cpp place, bool addUndo);

        /// <summary>
        /// Alignment goes as a plain int for the whole block, a section at a place, or a range.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetTextAligningBlock")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextAligningBlock(IntPtr editAreaPtr, int alignType, bool addUndo);

        [DllImport(DLLName, EntryPoint = "SetTextAligningSection")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextAligningSection(IntPtr editAreaPtr, int alignType, EditCharPlace_Cpp place, bool addUndo);

        [DllImport(DLLName, EntryPoint = "SetTextAligningRange")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTextAligningRange(IntPtr editAreaPtr, int alignType, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo);

        /// <summary>
        /// Returns the alignment for the section at a place as a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetTextSectionAlignType")]
        public static extern int GetTextSectionAlignType(IntPtr editAreaPtr, EditCharPlace_Cpp place);


        /// <summary>
        /// Both places are in-out, so the range left after replacement is written back into the
        /// caller's variables. replaceText crosses as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "ReplaceText")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReplaceText(IntPtr editAreaPtr, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace, string replaceText, bool addUndo);
        #endregion

        #region TextEdit
        /// <summary>
        /// text crosses as UTF-16. GetFindSelection then takes an int index into the count from
        /// GetFindSelectionsCount.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "TextEditFindStart")]
        public static extern void TextEditFindStart(IntPtr editPagePtr, string text, C_Search_Options searchOptions);

        [DllImport(DLLName, EntryPoint = "GetFindSelectionsCount")]
        public static extern int GetFindSelectionsCount(IntPtr editPagePtr);

        /// <summary>
        /// editAreaPtr is a ref IntPtr, so the native side overwrites the caller's handle variable
        /// with the area holding the match. The places and the range are written back too, and
        /// extra data arrives through the callback.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetFindSelection")]
        public static extern void GetFindSelection(IntPtr pagePtr, IntPtr editPagePtr, int index, ref IntPtr editAreaPtr, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace, ref CRange range, IntPtr callbackPtr);

        /// <summary>
        /// Takes the edit page handle and returns a plain int.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "TextEditFindClose")]
        public static extern int TextEditFindClose(IntPtr editPagePtr);
        #endregion

        #region ImageEdit
        /// <summary>
        /// Translate and scale each take x and y floats and an addUndo flag.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "TransformImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TransformImage(IntPtr editAreaPtr, float x, float y, bool addUndo);

        [DllImport(DLLName, EntryPoint = "ScaleImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ScaleImage(IntPtr editAreaPtr, float x, float y, bool addUndo);

        /// <summary>
        /// Rotation is read as an int, and RotateImage takes an int angle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetImageRotate")]
        public static extern int GetImageRotate(IntPtr editAreaPtr);

        [DllImport(DLLName, EntryPoint = "RotateImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RotateImage(IntPtr editAreaPtr, int angle, bool addUndo);

        /// <summary>
        /// Horizontal and vertical mirror each take only the area and addUndo.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "HorizontalMirrorImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HorizontalMirrorImage(IntPtr editAreaPtr, bool addUndo);

        [DllImport(DLLName, EntryPoint = "VerticalMirrorImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool VerticalMirrorImage(IntPtr editAreaPtr, bool addUndo);
        #endregion

        #region ImageClip
        /// <summary>
        /// The rectangle goes by value together with the page handle.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CutWithRect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CutWithRect(IntPtr pagePtr, IntPtr editAreaPtr, CRect rect, bool addUndo);

        /// <summary>
        /// Clip rectangle: the getter writes through ref and the setter takes it by value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetClipRect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetClipRect(IntPtr pagePtr, IntPtr editAreaPtr, ref CRect rect);

        [DllImport(DLLName, EntryPoint = "SetClipRect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetClipRect(IntPtr pagePtr, IntPtr editAreaPtr, CRect rect, bool addUndo);

        /// <summary>
        /// Image transparency is a float both ways.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetImageTransparency")]
        public static extern float GetImageTransparency(IntPtr editAreaPtr);

        [DllImport(DLLName, EntryPoint = "SetImageTransparency")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetImageTransparency(IntPtr editAreaPtr, float transparency, bool addUndo);

        /// <summary>
        /// Width, height and stride are written through ref. GetImageAreaData below gets an address
        /// with no length, so the buffer is sized from these values. With stride as bytes per row,
        /// a stride of 400 and a height of 50 needs 20,000 bytes.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetImageAreaSize")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetImageAreaSize(IntPtr editAreaPtr, ref int width, ref int height, ref int stride);

        [DllImport(DLLName, EntryPoint = "GetImageAreaData")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetImageAreaData(IntPtr editAreaPtr, IntPtr bmp_data);

        /// <summary>
        /// The three extract calls write to a UTF-16 path. The thumbnail form also takes a target
        /// width and height.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "ExtractImageArea")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExtractImageArea(IntPtr editAreaPtr, string path);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "ExtractOriginalImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExtractOriginalImage(IntPtr editAreaPtr, string path);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "ExtractThumbImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ExtractThumbImage(IntPtr editAreaPtr, string path, float width, float height);
        #endregion

        #region ImageReplace
        /// <summary>
        /// The pinned pixel array travels with its size. ReplaceImageArea2 takes UTF-16 paths
        /// instead, and both return an IntPtr.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "ReplaceImageArea")]
        public static extern IntPtr ReplaceImageArea(IntPtr pagePtr, IntPtr editPagePtr, IntPtr editAreaPtr, CRect rect, byte[] imageData, int imageWidth, int imageHeight, bool addUndo);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "ReplaceImageArea2")]
        public static extern IntPtr ReplaceImageArea2(IntPtr pagePtr, IntPtr editPagePtr, IntPtr editAreaPtr, CRect rect, string filePath, string smaskPath, bool addUndo);
        #endregion

        #region CompareDrawing
        /// <summary>
        /// Takes two document handles. The second form adds two page ranges, marshaled as ANSI
        /// because no CharSet is set.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitCompareDrawing")]
        public static extern IntPtr InitCompareDrawing(IntPtr docComparePtr, IntPtr docComparedPtr);

        [DllImport(DLLName, EntryPoint = "InitCompareDrawing2")]
        public static extern IntPtr InitCompareDrawing2(IntPtr docComparePtr, IntPtr docComparedPtr, string pageRangeCompare, string pageRangeCompared);

        [DllImport(DLLName, EntryPoint = "ReleaseCompareDrawing")]
        public static extern void ReleaseCompareDrawing(IntPtr compareDrawingPtr);

        /// <summary>
        /// Runs on the compare handle and returns nothing. GetDocGenerate then returns a document
        /// handle from it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "CompareContent")]
        public static extern void CompareContent(IntPtr compareDrawingPtr);

        /// <summary>
        /// Colour settings are pinned int arrays, and alpha settings are floats, one for each side.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetColorCompare")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetColorCompare(IntPtr compareDrawingPtr, int[] color);

        [DllImport(DLLName, EntryPoint = "SetColorCompared")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetColorCompared(IntPtr compareDrawingPtr, int[] color);

        [DllImport(DLLName, EntryPoint = "SetStrokeAlphaCompare")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetStrokeAlphaCompare(IntPtr compareDrawingPtr, float strokAlpha);

        [DllImport(DLLName, EntryPoint = "SetStrokeAlphaCompared")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetStrokeAlphaCompared(IntPtr compareDrawingPtr, float strokAlpha);

        [DllImport(DLLName, EntryPoint = "SetFillAlphaCompare")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFillAlphaCompare(IntPtr compareDrawingPtr, float fillAlpha);

        [DllImport(DLLName, EntryPoint = "SetFillAlphaCompared")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetFillAlphaCompared(IntPtr compareDrawingPtr, float fillAlpha);

        /// <summary>
        /// bNoFill crosses as a four-byte BOOL, and the blend mode goes by its CPDFBlendMode value.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetNoFill")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetNoFill(IntPtr compareDrawingPtr, bool bNoFill);

        [DllImport(DLLName, EntryPoint = "SetBlendMode")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetBlendMode(IntPtr compareDrawingPtr, CPDFBlendMode bm);

        [DllImport(DLLName, EntryPoint = "GetDocGenerate")]
        public static extern IntPtr GetDocGenerate(IntPtr compareDrawingPtr);
        #endregion

        #region CompareWord
        /// <summary>
        /// Takes a base and a comparison document handle. DoCompare returns a results handle that
        /// ReleaseCompareResults takes back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitCompare")]
        public static extern IntPtr InitCompare(IntPtr baseDocPtr, IntPtr compDocPtr);

        [DllImport(DLLName, EntryPoint = "ReleaseCompare")]
        public static extern void ReleaseCompare(IntPtr comparePtr);

        /// <summary>
        /// Page indexes are plain ints, and drawHighlight crosses as a four-byte BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "DoCompare")]
        public static extern IntPtr DoCompare(IntPtr comparePtr, int basePageIndex, int compPageIndex, CPDFCompareType compareType, bool drawHighlight);

        [DllImport(DLLName, EntryPoint = "ReleaseCompareResults")]
        public static extern void ReleaseCompareResults(IntPtr compareResultsPtr);

        /// <summary>
        /// isText selects which result set is counted. GetCompareResults fills arrayPtr,
        /// caller-owned memory, for the same choice and needs both document handles.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetCompareResultsCount")]
        public static extern int GetCompareResultsCount(IntPtr compareResultsPtr, bool isText);

        [DllImport(DLLName, EntryPoint = "GetCompareResults")]
        public static extern void GetCompareResults(IntPtr oldDocPtr, IntPtr newDocPtr, IntPtr compareResultsPtr, bool isText, IntPtr arrayPtr);

        /// <summary>
        /// The three counts are written through ref ints.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetResultsCountParams")]
        public static extern void GetResultsCountParams(IntPtr compareResultsPtr, ref int deleteCount, ref int insertCount, ref int replaceCount);

        /// <summary>
        /// Colours are pinned int arrays and transparencies are plain ints here, unlike the float
        /// alphas used for drawing comparison.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetReplaceResColor")]
        public static extern void SetReplaceResColor(IntPtr comparePtr, int[] color);

        [DllImport(DLLName, EntryPoint = "SetInsertResColor")]
        public static extern void SetInsertResColor(IntPtr comparePtr, int[] color);

        [DllImport(DLLName, EntryPoint = "SetDeleteResColor")]
        public static extern void SetDeleteResColor(IntPtr comparePtr, int[] color);

        [DllImport(DLLName, EntryPoint = "SetReplaceResTransparency")]
        public static extern void SetReplaceResTransparency(IntPtr comparePtr, int transparency);

        [DllImport(DLLName, EntryPoint = "SetInsertResTransparency")]
        public static extern void SetInsertResTransparency(IntPtr comparePtr, int transparency);

        [DllImport(DLLName, EntryPoint = "SetDeleteResTransparency")]
        public static extern void SetDeleteResTransparency(IntPtr comparePtr, int transparency);

        /// <summary>
        /// filePath crosses as UTF-16.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GenerateNewDoc")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GenerateNewDoc(IntPtr comparePtr, string filePath);
        #endregion

        #region AnnotMeasure
        /// <summary>
        /// Builds a measure handle from an annotation handle and a CPDFMeasureType. ReleaseMeasure
        /// takes it back.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "InitMeasure")]
        public static extern IntPtr InitMeasure(IntPtr annotPtr, CPDFMeasureType type);

        [DllImport(DLLName, EntryPoint = "ReleaseMeasure")]
        public static extern void ReleaseMeasure(IntPtr measurePtr);

        /// <summary>
        /// Label crosses as UTF-16 both ways.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetLabel")]
        public static extern void SetLabel(IntPtr measurePtr, string label);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetLabel")]
        public static extern string GetLabel(IntPtr measurePtr);

        /// <summary>
        /// Both unit strings cross as UTF-16. GetMeasureScale returns the scale as a single string
        /// rather than four values.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "SetMeasureScale")]
        public static extern void SetMeasureScale(IntPtr measurePtr, float rulerBase, string rulerBaseUnit, float rulerTranslate, string rulerTranslateUnit);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetMeasureScale")]
        public static extern string GetMeasureScale(IntPtr measurePtr);

        /// <summary>
        /// MeasureInfo_Cpp goes by value when set and by ref when read, so the caller's struct is
        /// filled in place.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetMeasureInfo")]
        public static extern void SetMeasureInfo(IntPtr measurePtr, MeasureInfo_Cpp info);

        [DllImport(DLLName, EntryPoint = "GetMeasureInfo")]
        public static extern void GetMeasureInfo(IntPtr measurePtr, ref MeasureInfo_Cpp info);

        /// <summary>
        /// value is a ref string, so the native side supplies a new string pointer that replaces
        /// the managed value.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetFormatValue")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetFormatValue(IntPtr measurePtr, ref string value);
         
        /// <summary>
        /// The result is a double selected by CPDFCaptionType.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "GetMeasurementResults")]
        public static extern double GetMeasurementResults(IntPtr measurePtr, CPDFCaptionType type);

        /// <summary>
        /// Lead length, offset and extension are each a float: set with a one-byte bool result, and
        /// read back directly.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "SetLeadLength")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLeadLength(IntPtr measurePtr, float length);

        /// <summary>
        /// Takes only the measure handle and reports its outcome as a one-byte bool.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "UpdateAnnotMeasure")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateAnnotMeasure(IntPtr measurePtr);

        [DllImport(DLLName, EntryPoint = "GetLeadLength")]
        public static extern float GetLeadLength(IntPtr measurePtr);

        [DllImport(DLLName, EntryPoint = "SetLeadOffset")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLeadOffset(IntPtr measurePtr, float offset);

        [DllImport(DLLName, EntryPoint = "GetLeadOffset")]
        public static extern float GetLeadOffset(IntPtr measurePtr);

        [DllImport(DLLName, EntryPoint = "SetLeadExtension")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetLeadExtension(IntPtr measurePtr, float extension);

        [DllImport(DLLName, EntryPoint = "GetLeadExtension")]
        public static extern float GetLeadExtension(IntPtr measurePtr);
        #endregion
        #region QuickMeasure
    
        /// <summary>
        /// Takes both document and page handles. fontName and textContent cross as UTF-16, and the
        /// computed rectangle is written into the caller's CRect through ref.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "GetTextContentRect")]
        public static extern void GetTextContentRect(IntPtr docPtr,IntPtr pagePtr, float fontSize, string fontName,string textContent, ref CRect rect);
        #endregion
    }
}
