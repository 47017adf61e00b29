/*
 * Exposes the native PDF library through static wrappers that each forward one call to CPDFImport
 * while holding a single shared lock, so threads using this class reach the native code one call
 * at a time. Arguments, ref outputs and return values pass through unchanged. GetInfo is the only
 * wrapper with logic of its own: it sizes a buffer and decodes UTF-16 text. Handles from the Init,
 * Create and Get methods are passed by the caller into later wrappers: document handles into page
 * calls, page handles into annotation and edit calls. The lock covers a single call, so
 * count-then-fill and begin-then-end sequences are not atomic as a whole. CompressFile_Cancel is
 * the one wrapper that skips the lock.
 */
using System;
using GalleFen.Import;
using GalleFen.Measure;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using GalleFen.PDFWatermark;
using System.Runtime.InteropServices;
using System.Text;

namespace GalleFen.NativeMethod
{
    /// <summary>
    /// All members are static and the class keeps no per-instance state. Callers use it through the
    /// class name. The only shared state is LockString, which every locking wrapper uses as its
    /// monitor.
    /// </summary>
    internal class CPDFNative
    {
        /// <summary>
        /// The monitor object for the wrappers. string.Intern returns the runtime's pooled instance
        /// for this text, so every use of the field, and any other interned copy of the same text
        /// in the process, is one object and therefore one lock. Being static readonly, it is set
        /// once when the class is first used and cannot be reassigned. The C# lock statement
        /// releases the monitor in a finally block, so an exception thrown while forwarding a call
        /// does not leave the lock held.
        /// </summary>
        private static readonly string LockString = string.Intern("e362349b-001d-4cb2-bf55-a71606a3e36f");

        #region SDK

        /// <summary>
        /// The key, secret, identifier and caller-supplied current_time go to the native verifier
        /// unchanged. The native side fills permission and type through ref, so they are meaningful
        /// only after the call returns, and the int result is whatever status the native verifier
        /// reports. Because the time is a parameter, the check uses the caller's value rather than
        /// a clock read inside this wrapper.
        /// </summary>
        public static int SDKLicenseVerify(string key, string secret, string identifier, int current_time, ref LicensePermission_Cpp permission, ref int type)
        {
            lock (LockString)
            {
                return CPDFImport.SDKLicenseVerify(key, secret, identifier, current_time, ref permission, ref type);
            }
        }

        /// <summary>
        /// Returns the native flag directly. No result is cached here, so each call crosses into
        /// native code again under the lock.
        /// </summary>
        public static bool IsSDKDeveloper()
        {
            lock (LockString)
            {
                return CPDFImport.IsSDKDeveloper();
            }
        }

        /// <summary>
        /// The isFile flag tells the native side whether license holds the license text itself or a
        /// path to it. The two callbacks are raw function pointers. If they come from
        /// Marshal.GetFunctionPointerForDelegate, the delegates must stay referenced elsewhere for
        /// as long as native code may call them, because this wrapper keeps no reference once it
        /// returns.
        /// </summary>
        public static short SDKInitialize(string license, bool isFile, IntPtr dfCallback, IntPtr idCallback)
        {
            lock (LockString)
            {
                return CPDFImport.SDKInitialize(license, isFile, dfCallback, idCallback);
            }
        }

        /// <summary>
        /// Takes one integer permission code and returns the native short status. The codes and
        /// statuses are defined on the native side, and nothing here maps them to enums.
        /// </summary>
        public static short SDKCheckPermission(int permission)
        {
            lock (LockString)
            {
                return CPDFImport.SDKCheckPermission(permission);
            }
        }

        /// <summary>
        /// Uses the same lock as the other wrappers, so it waits until any locked call already in
        /// progress on another thread has returned. Calls that start after it returns still reach
        /// the native side, because nothing in this class blocks them.
        /// </summary>
        public static void SDKTerminate()
        {
            lock (LockString)
            {
                CPDFImport.SDKTerminate();
            }
        }
        #endregion

        #region Document

        /// <summary>
        /// Returns a native document handle. CreateDocument and LoadDocument both take an existing
        /// docPtr rather than returning one, so a handle like this one is needed before either can
        /// run.
        /// </summary>
        public static IntPtr InitDocument()
        {
            lock (LockString)
            {
                return CPDFImport.InitDocument();
            }
        }

        /// <summary>
        /// The handle is passed by value, so the caller's IntPtr keeps its old value after the
        /// native clear. The caller must stop passing it to the other wrappers.
        /// </summary>
        public static void ClearDocument(IntPtr docPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearDocument(docPtr);
            }
        }
        /// <summary>
        /// Works on the handle it is given and reports success as a bool. It does not return a new
        /// handle.
        /// </summary>
        public static bool CreateDocument(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.CreateDocument(docPtr);
            }
        }
        /// <summary>
        /// Passes the path and password through and returns the native CPDFDocumentError unchanged.
        /// Failures, including a rejected password, are reported only through that enum, because
        /// this wrapper throws nothing of its own.
        /// </summary>
        public static CPDFDocumentError LoadDocument(IntPtr docPtr, string path, string password)
        {
            lock (LockString)
            {
                return CPDFImport.LoadDocument(docPtr, path, password);
            }
        }

        /// <summary>
        /// The FPDF_FILEACCESS object is handed to CPDFImport as is, and that declaration decides
        /// how it is marshaled. Any delegate or buffer the object refers to must stay alive for as
        /// long as the native side reads through it.
        /// </summary>
        public static CPDFDocumentError LoadDocumentByStream(IntPtr docPtr, [MarshalAs(UnmanagedType.LPStruct)] FPDF_FILEACCESS access, string password)
        {
            lock (LockString)
            {
                return CPDFImport.LoadDocumentByStream(docPtr, access, password);
            }
        }

        /// <summary>
        /// Each encryption and permission query takes the lock separately. Reading IsEncrypted,
        /// then IsLocked, then GetPermissions gives three separate snapshots, and a change made by
        /// another thread between them can produce a combination that never held at a single
        /// moment.
        /// </summary>
        public static bool IsEncrypted(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsEncrypted(docPtr);
            }
        }

        public static bool IsLocked(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsLocked(docPtr);
            }
        }

        public static bool IsAllowCopy(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsAllowCopy(docPtr);
            }
        }

        public static bool IsAllowPrint(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsAllowPrint(docPtr);
            }
        }

        public static CPDFPermissions GetPermissions(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPermissions(docPtr);
            }
        }

        /// <summary>
        /// Fills a Permission_Cpp through ref. SetPassword takes the same structure type, so a
        /// value read here can be passed back there.
        /// </summary>
        public static void GetPermissionsInfo(IntPtr docPtr, ref Permission_Cpp info)
        {
            lock (LockString)
            {
                CPDFImport.GetPermissionsInfo(docPtr, ref info);
            }
        }

        /// <summary>
        /// The count is read under a lock that is released on return. InsertPage, RemovePage and
        /// the import wrappers change the value afterwards, so callers that loop over pages must
        /// re-read it after any of those calls.
        /// </summary>
        public static int GetPageCount(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPageCount(docPtr);
            }
        }
        /// <summary>
        /// Reads one metadata entry in two native calls under a single lock acquisition. The first
        /// call gets the size, and the second fills a buffer of exactly that size, so no other
        /// locked wrapper can change the entry between sizing and filling. The byte count is
        /// treated as UTF-16 text followed by a two-byte terminator, and the terminator is dropped
        /// before decoding.
        /// </summary>
        public static string GetInfo(IntPtr docPtr, string key)
        {
            lock (LockString)
            {
                // A null buffer with a capacity of 0 asks only for the size. The returned value is
                // then used as the byte length of the text including its terminator.
                int len = CPDFImport.GetMetaText(docPtr, key, null, 0);
                // A result of 2 or less leaves no room for a character after the two-byte
                // terminator. An empty entry, a missing entry, and any zero or negative result
                // therefore return an empty string. A negative length would otherwise make the
                // array allocation below throw.
                if (len <= 2)
                {
                    return string.Empty;
                }

                // The array is allocated at exactly the reported length, and the fill call below
                // receives that same length as its capacity.
                byte[] buffer = new byte[len];
                // The return value of the fill call is ignored. Decoding relies on the length
                // taken from the sizing call above.
                CPDFImport.GetMetaText(docPtr, key, buffer, len);
                // Decodes little-endian UTF-16 and leaves out the final two bytes. For example, if
                // the title is "Ab", the native side reports 6 bytes (4 for the two characters and
                // 2 for the terminator), so bytes 0 to 3 are decoded.
                return Encoding.Unicode.GetString(buffer, 0, len - 2);
            }
        }

        /// <summary>
        /// Unlike GetInfo, this wrapper does no manual encoding or buffer handling. The value
        /// string is marshaled however CPDFImport declares it, and the bool is the native result.
        /// </summary>
        public static bool SetInfo(IntPtr docPtr, string key, string value)
        {
            lock (LockString)
            {
                return CPDFImport.SetMetaText(docPtr, key, value);
            }
        }

        /// <summary>
        /// Returns the version string as marshaled by CPDFImport, with no buffer sizing here. That
        /// differs from GetInfo, which decodes its own bytes.
        /// </summary>
        public static string GetPDFVersion(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPDFVersion(docPtr);
            }
        }

        public static bool CanSaveIncrementally(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.CanSaveIncrementally(docPtr);
            }
        }

        /// <summary>
        /// Reports the native flag for the loaded document. Nothing here triggers a repair or acts
        /// on the result.
        /// </summary>
        public static bool HasRepaired(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.HasRepaired(docPtr);
            }
        }

        /// <summary>
        /// fileLen defaults to 0, so callers that leave it out pass zero. The path and
        /// CPDFDocumentSaveType go through unchanged, and a failed save is reported only by the
        /// false result, never by an exception.
        /// </summary>
        public static bool SaveDocument(IntPtr docPtr, string path, CPDFDocumentSaveType type, long fileLen = 0L)
        {
            lock (LockString)
            {
                return CPDFImport.SaveDocument(docPtr, path, type, fileLen);
            }
        }

        /// <summary>
        /// The save type here is a plain int rather than the CPDFDocumentSaveType used by
        /// SaveDocument, so a caller holding the enum must cast it. If the native side calls the
        /// writer's callbacks during the save, they run while this wrapper holds the lock. They
        /// must not wait on another thread that is itself calling into this class.
        /// </summary>
        public static bool SaveDocumentByStream(IntPtr docPtr, [MarshalAs(UnmanagedType.LPStruct)] FPDF_FILEWRITE writer, int type)
        {
            lock (LockString)
            {
                return CPDFImport.SaveDocumentByStream(docPtr, writer, type);
            }
        }

        /// <summary>
        /// Takes a document handle and a page index. GetPageRotation in the page region takes an
        /// initialized page handle instead, so rotation can be read without initializing the page.
        /// </summary>
        public static int GetPageRotateByIndex(IntPtr docPtr, int pageIndex)
        {
            lock (LockString)
            {
                return CPDFImport.GetPageRotateByIndex(docPtr, pageIndex);
            }
        }

        /// <summary>
        /// Acts on the whole document through docPtr with no result value, so the caller cannot
        /// tell here whether anything changed.
        /// </summary>
        public static void FlattenDocument(IntPtr docPtr)
        {
            lock (LockString)
            {
                CPDFImport.FlattenDocument(docPtr);
            }
        }
        #endregion

        /// <summary>
        /// Both passwords and the Permission_Cpp structure travel in one native call. The structure
        /// type is the one GetPermissionsInfo fills, so current permissions can be read, changed
        /// and passed back here.
        /// </summary>
        public static void SetPassword(IntPtr docPtr, string user_pw, string owner_pw, Permission_Cpp permission)
        {
            lock (LockString)
            {
                CPDFImport.SetPassword(docPtr, user_pw, owner_pw, permission);
            }
        }

        /// <summary>
        /// Takes the same CPDFDocumentEncryptionLevel enum that GetEncryptAlgorithm returns, so a
        /// value read from one document can be applied to another unchanged.
        /// </summary>
        public static void SetEncryptAlgorithm(IntPtr docPtr, CPDFDocumentEncryptionLevel encryptionLevel)
        {
            lock (LockString)
            {
                CPDFImport.SetEncryptAlgorithm(docPtr, encryptionLevel);
            }
        }

        public static CPDFDocumentEncryptionLevel GetEncryptAlgorithm(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetEncryptAlgorithm(docPtr);
            }
        }

        /// <summary>
        /// This static overload requires a document handle and returns CPDFType. It is separate
        /// from the parameterless object.GetType(), so calls must pass docPtr to reach it.
        /// </summary>
        public static CPDFType GetType(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetType(docPtr);
            }
        }

        /// <summary>
        /// Passes the target CPDFType with an output path and reports the outcome only as a bool.
        /// Nothing here checks the path or the type.
        /// </summary>
        public static bool ConvertType(IntPtr docPtr, CPDFType type, string path)
        {
            lock (LockString)
            {
                return CPDFImport.ConvertType(docPtr, type, path);
            }
        }

        /// <summary>
        /// Forwards the candidate owner password and returns the native bool.
        /// </summary>
        public static bool CheckOwnerPassword(IntPtr docPtr, string owner_pw)
        {
            lock (LockString)
            {
                return CPDFImport.CheckOwnerPassword(docPtr, owner_pw);
            }
        }
        #region DocPage

        /// <summary>
        /// Takes the page image from a file path. InsertPageWithBitmap takes the same index, size
        /// and image-mode arguments but supplies the image as a byte array.
        /// </summary>
        public static bool InsertPage(IntPtr docPtr, int pageIndex, double width, double height, string imagePath, CPDFDocumentImageMode imageMode)
        {
            lock (LockString)
            {
                return CPDFImport.InsertPage(docPtr, pageIndex, width, height, imagePath, imageMode);
            }
        }

        /// <summary>
        /// No pixel width or height is passed with imageData (width and height here are page
        /// dimensions). Any pixel layout the native side needs must therefore come from the data or
        /// the mode, unlike UpdateAnnotApWithBitmap, which sends explicit dimensions.
        /// </summary>
        public static bool InsertPageWithBitmap(IntPtr docPtr, int pageIndex, double width, double height, byte[] imageData, CPDFDocumentImageMode imageMode)
        {
            lock (LockString)
            {
                return CPDFImport.InsertPageWithBitmap(docPtr, pageIndex, width, height, imageData, imageMode);
            }
        }

        /// <summary>
        /// MovePage and ExchangePage have identical signatures, so calling one in place of the
        /// other compiles without warning even though they reach different native routines.
        /// </summary>
        public static bool MovePage(IntPtr docPtr, int from_index, int to_index)
        {
            lock (LockString)
            {
                return CPDFImport.MovePage(docPtr, from_index, to_index);
            }
        }

        public static bool ExchangePage(IntPtr docPtr, int from_index, int to_index)
        {
            lock (LockString)
            {
                return CPDFImport.ExchangePage(docPtr, from_index, to_index);
            }
        }

        /// <summary>
        /// Only the document handle and index are sent. Page handles the caller holds from InitPage
        /// are not touched here.
        /// </summary>
        public static bool RemovePage(IntPtr docPtr, int pageIndex)
        {
            lock (LockString)
            {
                return CPDFImport.RemovePage(docPtr, pageIndex);
            }
        }

        /// <summary>
        /// Unlike the surrounding wrappers, this one takes a page handle rather than a document
        /// handle and index. The rotation int is passed without any range check or normalization.
        /// </summary>
        public static void RotatePage(IntPtr pagePtr, int rotation)
        {
            lock (LockString)
            {
                CPDFImport.RotatePage(pagePtr, rotation);
            }
        }

        /// <summary>
        /// Takes two separate document handles, source first and target second, and passes both
        /// while a single lock is held. The pageRange string is forwarded without parsing, so its
        /// syntax is checked only on the native side.
        /// </summary>
        public static bool ImportPages(IntPtr originDoc, IntPtr targetDoc, string pageRange)
        {
            lock (LockString)
            {
                return CPDFImport.ImportPages(originDoc, targetDoc, pageRange);
            }
        }

        /// <summary>
        /// Same as ImportPages plus an insertion index in the target document. Swapping originDoc
        /// and targetDoc still compiles, because both are IntPtr.
        /// </summary>
        public static bool ImportPagesAtIndex(IntPtr originDoc, IntPtr targetDoc, string pageRange, int index)
        {
            lock (LockString)
            {
                return CPDFImport.ImportPagesAtIndex(originDoc, targetDoc, pageRange, index);
            }
        }

        /// <summary>
        /// Returns width and height through ref doubles, using a document handle and page index.
        /// GetSize in the page region returns a CSize from a page handle instead.
        /// </summary>
        public static void GetPageSize(IntPtr docPtr, int pageIndex, ref double width, ref double height)
        {
            lock (LockString)
            {
                CPDFImport.GetPageSize(docPtr, pageIndex, ref width, ref height);
            }
        }
        #region Core Page

        /// <summary>
        /// Returns a page handle. Most page, text, annotation and edit wrappers take that handle as
        /// pagePtr.
        /// </summary>
        public static IntPtr InitPage(IntPtr docPtr, int pageIndex)
        {
            lock (LockString)
            {
                return CPDFImport.InitPage(docPtr, pageIndex);
            }
        }

        /// <summary>
        /// Returns a page handle without the parse step. ParsePage is a separate wrapper and a
        /// separate lock acquisition, so other threads can call into the library between the two
        /// steps.
        /// </summary>
        public static IntPtr InitPageWithoutParse(IntPtr docPtr, int pageIndex)
        {
            lock (LockString)
            {
                return CPDFImport.InitPageWithoutParse(docPtr, pageIndex);
            }
        }

        public static void ParsePage(IntPtr pagePtr)
        {
            lock (LockString)
            {
                CPDFImport.ParsePage(pagePtr);
            }
        }

        /// <summary>
        /// Takes the handle by value, so the caller's IntPtr still holds the old address
        /// afterwards.
        /// </summary>
        public static void ClearPage(IntPtr pagePtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearPage(pagePtr);
            }
        }

        /// <summary>
        /// Reads rotation from an initialized page handle, which is the counterpart of
        /// GetPageRotateByIndex.
        /// </summary>
        public static int GetPageRotation(IntPtr pagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPageRotation(pagePtr);
            }
        }

        /// <summary>
        /// Renders into a managed byte array. Nothing here checks the array's length against width
        /// and height, so the caller must allocate at least as many bytes as the native renderer
        /// writes for that area. The form parameter defaults to false.
        /// </summary>
        public static void RenderPageBitmap(IntPtr pagePtr, int x, int y, int width, int height, uint bgColor, byte[] bmp_data, int flag, bool form = false)
        {
            lock (LockString)
            {
                CPDFImport.RenderPageBitmap(pagePtr, x, y, width, height, bgColor, bmp_data, flag, form);
            }
        }

        /// <summary>
        /// Takes a float scale and a CRect region in place of integer position and size. The other
        /// arguments match RenderPageBitmap.
        /// </summary>
        public static void RenderPageBitmapWithMatrix(IntPtr pagePtr, float scale, CRect rect, uint bgColor, byte[] bmp_data, int flag, bool form = false)
        {
            lock (LockString)
            {
                CPDFImport.RenderPageBitmapWithMatrix(pagePtr, scale, rect, bgColor, bmp_data, flag, form);
            }
        }

        /// <summary>
        /// Takes an unmanaged destination pointer. The caller allocates it, sizes it for the output
        /// and keeps it valid until the call returns, because nothing here allocates or checks it.
        /// </summary>
        public static void RenderPageBitmap(IntPtr pagePtr, int x, int y, int width, int height, uint bgColor, IntPtr bmp_data, int flag, bool form = false)
        {
            lock (LockString)
            {
                CPDFImport.RenderPageBitmap(pagePtr, x, y, width, height, bgColor, bmp_data, flag, form);
            }
        }

        /// <summary>
        /// The unmanaged-pointer form of RenderPageBitmapWithMatrix, with the same memory rules as
        /// the IntPtr RenderPageBitmap overload.
        /// </summary>
        public static void RenderPageBitmapWithMatrix(IntPtr pagePtr, float scale, CRect rect, uint bgColor, IntPtr bmp_data, int flag, bool form = false)
        {
            lock (LockString)
            {
                CPDFImport.RenderPageBitmapWithMatrix(pagePtr, scale, rect, bgColor, bmp_data, flag, form);
            }
        }

        /// <summary>
        /// Fills the caller's CRect through ref. GetCropBounds and GetBoundsForBox use the same
        /// pattern.
        /// </summary>
        public static void GetBounds(IntPtr pagePtr, ref CRect bounds)
        {
            lock (LockString)
            {
                CPDFImport.GetBounds(pagePtr, ref bounds);
            }
        }

        public static void GetCropBounds(IntPtr pagePtr, ref CRect bounds)
        {
            lock (LockString)
            {
                CPDFImport.GetCropBounds(pagePtr, ref bounds);
            }
        }

        /// <summary>
        /// Returns the size through ref as a CSize from a page handle, so no document handle or
        /// index is needed.
        /// </summary>
        public static void GetSize(IntPtr pagePtr, ref CSize size)
        {
            lock (LockString)
            {
                CPDFImport.GetSize(pagePtr, ref size);
            }
        }

        /// <summary>
        /// A CPDFDisplayBox selects which box is read. SetBoundsForBox takes the same enum, so a
        /// box read here can be written back unchanged.
        /// </summary>
        public static void GetBoundsForBox(IntPtr pagePtr, CPDFDisplayBox box, ref CRect bounds)
        {
            lock (LockString)
            {
                CPDFImport.GetBoundsForBox(pagePtr, box, ref bounds);
            }
        }

        public static void SetBoundsForBox(IntPtr pagePtr, CPDFDisplayBox box, CRect bounds)
        {
            lock (LockString)
            {
                CPDFImport.SetBoundsForBox(pagePtr, box, bounds);
            }
        }

        #endregion

        #region TextPage
        /// <summary>
        /// Forwards to CPDFImport.InitText. The returned text-page handle is the one GetCountChars,
        /// GetRectsCount, GetTextContent and FindStart take.
        /// </summary>
        public static IntPtr InitTextPage(IntPtr pagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.InitText(pagePtr);
            }
        }

        /// <summary>
        /// Forwards to CPDFImport.ClearText with the pointer it is given.
        /// </summary>
        public static void ClearTextPage(IntPtr pagePtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearText(pagePtr);
            }
        }

        public static int GetCountChars(IntPtr textPagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetCountChars(textPagePtr);
            }
        }

        /// <summary>
        /// Needs both the page handle and the text-page handle. The start and end points and a
        /// tolerance go in, and the resulting CRange comes back through ref.
        /// </summary>
        public static void GetCharsRangeAtPos(IntPtr pagePtr, IntPtr textPagePtr, CPoint startPoint, CPoint endPoint, CPoint tolerance, ref CRange range)
        {
            lock (LockString)
            {
                CPDFImport.GetCharsRangeAtPos(pagePtr, textPagePtr, startPoint, endPoint, tolerance, ref range);
            }
        }

        /// <summary>
        /// Returns the word's text and writes its rectangle through ref rect in the same native
        /// call, so text and rectangle describe the same lookup.
        /// </summary>
        public static string GetSelectionForWordAtPos(IntPtr pagePtr, IntPtr textPagePtr, CPoint point, CPoint tolerance, ref CRect rect)
        {
            lock (LockString)
            {
                return CPDFImport.GetSelectionForWordAtPos(pagePtr, textPagePtr, point, tolerance, ref rect);
            }
        }

        /// <summary>
        /// GetRects takes rangePtr and rectPtr with no length, so those buffers are sized from this
        /// count for the same CRange. The lock is released between the two calls, so the page must
        /// not change in between.
        /// </summary>
        public static int GetRectsCount(IntPtr textPagePtr, CRange range)
        {
            lock (LockString)
            {
                return CPDFImport.GetRectsCount(textPagePtr, range);
            }
        }

        /// <summary>
        /// Writes into two caller-allocated unmanaged buffers. Both must stay allocated until the
        /// call returns and be large enough for the count GetRectsCount reported.
        /// </summary>
        public static void GetRects(IntPtr pagePtr, IntPtr textPagePtr, CRange range, IntPtr rangePtr, IntPtr rectPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetRects(pagePtr, textPagePtr, range, rangePtr, rectPtr);
            }
        }

        /// <summary>
        /// Returns the text for the CRange as marshaled by CPDFImport. No bounds check on the range
        /// happens here.
        /// </summary>
        public static string GetTextContent(IntPtr textPagePtr, CRange range)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextContent(textPagePtr, range);
            }
        }

        /// <summary>
        /// Needs the page handle and the text handle together with a point and tolerance, and
        /// returns the native int index unchanged.
        /// </summary>
        public static int GetCharIndexAtPos(IntPtr pagePtr, IntPtr textPtr, CPoint point, CPoint tolerance)
        {
            lock (LockString)
            {
                return CPDFImport.GetCharIndexAtPos(pagePtr, textPtr, point, tolerance);
            }
        }

        #endregion

        /// <summary>
        /// Returns the native object count for a page handle. InitImageObject takes an objectIndex
        /// on the same page.
        /// </summary>
        public static int GetPageObjectCount(IntPtr pagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPageObjectCount(pagePtr);
            }
        }

        #region Image Object
        /// <summary>
        /// Returns a handle for the object at objectIndex. GetImageRect, GetImageSize, GetImageData
        /// and ReleaseImageObject all take that handle.
        /// </summary>
        public static IntPtr InitImageObject(IntPtr pagePtr, int objectIndex)
        {
            lock (LockString)
            {
                return CPDFImport.InitImageObject(pagePtr, objectIndex);
            }
        }

        public static void ReleaseImageObject(IntPtr pageObjectPtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseImageObject(pageObjectPtr);
            }
        }

        /// <summary>
        /// Needs the page handle as well as the object handle, and writes the rectangle through
        /// ref.
        /// </summary>
        public static void GetImageRect(IntPtr pagePtr, IntPtr pageObjectPtr, ref CRect rect)
        {
            lock (LockString)
            {
                CPDFImport.GetImageRect(pagePtr, pageObjectPtr, ref rect);
            }
        }

        /// <summary>
        /// GetImageData writes to bmp_data without a length, so the buffer must be allocated from
        /// the width and height returned here for the same object before that call.
        /// </summary>
        public static void GetImageSize(IntPtr pageObjectPtr, ref int width, ref int height)
        {
            lock (LockString)
            {
                CPDFImport.GetImageSize(pageObjectPtr, ref width, ref height);
            }
        }

        /// <summary>
        /// Writes pixel data into caller memory. The pixel format and bytes per pixel are set by
        /// the native side, so the buffer size must follow that format.
        /// </summary>
        public static bool GetImageData(IntPtr pageObjectPtr, IntPtr bmp_data)
        {
            lock (LockString)
            {
                return CPDFImport.GetImageData(pageObjectPtr, bmp_data);
            }
        }

        #endregion

        #region Find
        /// <summary>
        /// Takes no arguments. The find handle it returns is paired with a text page only when
        /// FindStart receives both.
        /// </summary>
        public static IntPtr InitTextFind()
        {
            lock (LockString)
            {
                return CPDFImport.InitTextFind();
            }
        }

        public static void ClearTextFind(IntPtr textPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearTextFind(textPtr);
            }
        }

        /// <summary>
        /// Passes the search text, options and starting index. Matches are then read one at a time
        /// through FindNext with the same text and find handles.
        /// </summary>
        public static void FindStart(IntPtr textPtr, IntPtr textFindPtr, string text, C_Search_Options searchOptions, int startIndex)
        {
            lock (LockString)
            {
                CPDFImport.FindStart(textPtr, textFindPtr, text, searchOptions, startIndex);
            }
        }

        /// <summary>
        /// Writes the match rectangle, its text and an index through ref parameters and returns a
        /// bool. Each FindNext is a separate lock acquisition, so other threads can use the same
        /// text page between calls.
        /// </summary>
        public static bool FindNext(IntPtr pagePtr, IntPtr textPtr, IntPtr textFindPtr, ref CRect rect, ref string content, ref int startIndex)
        {
            lock (LockString)
            {
                return CPDFImport.FindNext(pagePtr, textPtr, textFindPtr, ref rect, ref content, ref startIndex);
            }
        }
        #endregion
        #endregion

        #region Bookmark
        /// <summary>
        /// LoadBookmarkList writes to arrayPtr without a length, so the caller sizes that memory
        /// from this count. An AddBookmark or RemoveBookmark from another thread between the two
        /// calls would make the count stale.
        /// </summary>
        public static int GetBookmarkCount(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBookmarkCount(docPtr);
            }
        }

        /// <summary>
        /// Fills caller-allocated memory at arrayPtr. The layout of each entry is decided by the
        /// native side and by how the caller reads it back.
        /// </summary>
        public static void LoadBookmarkList(IntPtr docPtr, IntPtr arrayPtr)
        {
            lock (LockString)
            {
                CPDFImport.LoadBookmarkList(docPtr, arrayPtr);
            }
        }

        /// <summary>
        /// Bookmarks in this region are addressed by page index. The date is a caller-formatted
        /// string passed through without parsing.
        /// </summary>
        public static void AddBookmark(IntPtr docPtr, int pageIndex, string title, string date)
        {
            lock (LockString)
            {
                CPDFImport.AddBookmark(docPtr, pageIndex, title, date);
            }
        }

        /// <summary>
        /// Keyed by page index rather than a bookmark handle. The bool is the native result.
        /// </summary>
        public static bool RemoveBookmark(IntPtr docPtr, int pageIndex)
        {
            lock (LockString)
            {
                return CPDFImport.RemoveBookmark(docPtr, pageIndex);
            }
        }

        /// <summary>
        /// Uses the same page-index key and string arguments as AddBookmark, but reports success as
        /// a bool.
        /// </summary>
        public static bool EditBookmark(IntPtr docPtr, int pageIndex, string title, string date)
        {
            lock (LockString)
            {
                return CPDFImport.EditBookmark(docPtr, pageIndex, title, date);
            }
        }
        #endregion

        #region PDF table of contents
        /// <summary>
        /// Returns the existing root outline handle. NewOutlineRoot is the separate wrapper that
        /// returns a root from a different native routine.
        /// </summary>
        public static IntPtr GetOutlineRoot(IntPtr docPtr)
        {

            lock (LockString)
            {
                return CPDFImport.GetOutlineRoot(docPtr);
            }
        }

        public static IntPtr NewOutlineRoot(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.NewOutlineRoot(docPtr);
            }
        }

        /// <summary>
        /// Returns an outline handle for the child inserted under parentOutlinePtr at index. The
        /// document handle is passed too, because the native routine takes all three.
        /// </summary>
        public static IntPtr InsertChildAtIndex(IntPtr docPtr, IntPtr parentOutlinePtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.InsertChildAtIndex(docPtr, parentOutlinePtr, index);
            }
        }

        /// <summary>
        /// Takes the parent, the child handle and a target index, plus the document handle. The
        /// bool is the native result.
        /// </summary>
        public static bool MoveChildAtIndex(IntPtr docPtr, IntPtr parentOutlinePtr, IntPtr childOutlinePtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.MoveChildAtIndex(docPtr, parentOutlinePtr, childOutlinePtr, index);
            }
        }

        /// <summary>
        /// Needs the document handle as well as the outline handle. The caller's outline IntPtr is
        /// not changed by this call.
        /// </summary>
        public static bool RemoveFromParent(IntPtr docPtr, IntPtr outlinePtr)
        {
            lock (LockString)
            {
                return CPDFImport.RemoveFromParent(docPtr, outlinePtr);
            }
        }

        public static void ClearOutline(IntPtr outlinePtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearOutline(outlinePtr);
            }
        }

        /// <summary>
        /// GetFirst on a parent and GetNext on each result walk the children. The returned IntPtr
        /// is not checked here, so IsValid is the wrapper a loop can use to test each handle before
        /// using it.
        /// </summary>
        public static IntPtr GetFirst(IntPtr outlinePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetFirst(outlinePtr);
            }
        }

        public static IntPtr GetNext(IntPtr outlinePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetNext(outlinePtr);
            }
        }

        public static bool IsValid(IntPtr outlinePtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsValid(outlinePtr);
            }
        }

        /// <summary>
        /// Returns the title string as marshaled by CPDFImport. SetTitle takes a string and returns
        /// nothing, so a failed set is not reported.
        /// </summary>
        public static string GetTitle(IntPtr outlinePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTitle(outlinePtr);
            }
        }

        public static void SetTitle(IntPtr outlinePtr, string title)
        {
            lock (LockString)
            {
                CPDFImport.SetTitle(outlinePtr, title);
            }
        }

        /// <summary>
        /// Returns an action handle of the kind the Action region wrappers take. SetOutlineAction
        /// accepts one, such as a handle from InitAction.
        /// </summary>
        public static IntPtr GetOutlineAction(IntPtr outlinePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetOutlineAction(outlinePtr);
            }
        }

        public static void SetOutlineAction(IntPtr outlinePtr, IntPtr actionPtr)
        {
            lock (LockString)
            {
                CPDFImport.SetOutlineAction(outlinePtr, actionPtr);
            }
        }

        /// <summary>
        /// Returns the page index, x, y and zoom through ref, with the native bool as the result.
        /// SetOutlineDestination takes the same four values by value.
        /// </summary>
        public static bool GetOutlineDestination(IntPtr docPtr, IntPtr outlinePtr, ref int pageIndex, ref float posX, ref float posY, ref float zoom)
        {
            lock (LockString)
            {
                return CPDFImport.GetOutlineDestination(docPtr, outlinePtr, ref pageIndex, ref posX, ref posY, ref zoom);
            }
        }

        public static void SetOutlineDestination(IntPtr docPtr, IntPtr outlinePtr, int pageIndex, float posX, float posY, float zoom)
        {
            lock (LockString)
            {
                CPDFImport.SetOutlineDestination(docPtr, outlinePtr, pageIndex, posX, posY, zoom);
            }
        }
        #endregion

        #region Action
        /// <summary>
        /// Returns an action handle that the other Action wrappers take as actionPtr. It can also
        /// be attached to outlines, links or buttons through their SetAction wrappers.
        /// </summary>
        public static IntPtr InitAction()
        {
            lock (LockString)
            {
                return CPDFImport.InitAction();
            }
        }

        public static void ClearAction(IntPtr actionPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearAction(actionPtr);
            }
        }

        /// <summary>
        /// Returns the native C_ACTION_TYPE. SetActionType takes the same enum and reports success
        /// as a bool.
        /// </summary>
        public static C_ACTION_TYPE GetActionType(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetActionType(actionPtr);
            }
        }

        public static bool SetActionType(IntPtr actionPtr, C_ACTION_TYPE actionType)
        {
            lock (LockString)
            {
                return CPDFImport.SetActionType(actionPtr, actionType);
            }
        }

        /// <summary>
        /// The argument order differs from GetOutlineDestination and GetLinkDestination: here the
        /// action handle comes first and the document handle second. Both are IntPtr, so swapped
        /// arguments compile.
        /// </summary>
        public static bool GetDestination(IntPtr actionPtr, IntPtr docPtr, ref int pageIndex, ref float posX, ref float posY, ref float zoom)
        {
            lock (LockString)
            {
                return CPDFImport.GetDestination(actionPtr, docPtr, ref pageIndex, ref posX, ref posY, ref zoom);
            }
        }

        /// <summary>
        /// Uses the same action-then-document order as GetDestination and takes page index, x, y
        /// and zoom by value.
        /// </summary>
        public static bool SetDestination(IntPtr actionPtr, IntPtr docPtr, int pageIndex, float posX, float posY, float zoom)
        {
            lock (LockString)
            {
                return CPDFImport.SetDestination(actionPtr, docPtr, pageIndex, posX, posY, zoom);
            }
        }

        /// <summary>
        /// The path comes back as marshaled by CPDFImport. SetFilePath takes a plain string and
        /// returns the native bool.
        /// </summary>
        public static string GetFilePath(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetFilePath(actionPtr);
            }
        }

        public static bool SetFilePath(IntPtr actionPtr, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.SetFilePath(actionPtr, filePath);
            }
        }

        /// <summary>
        /// Returns the URI string for the action. SetUriPath writes one and reports success as a
        /// bool.
        /// </summary>
        public static string GetUriPath(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetUriPath(actionPtr);
            }
        }

        public static bool SetUriPath(IntPtr actionPtr, string uriPath)
        {
            lock (LockString)
            {
                return CPDFImport.SetUriPath(actionPtr, uriPath);
            }
        }

        /// <summary>
        /// GetHideStatus and SetHideStatus move a single bool between the action and the caller.
        /// </summary>
        public static bool GetHideStatus(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetHideStatus(actionPtr);
            }
        }

        public static bool SetHideStatus(IntPtr actionPtr, bool hideStatus)
        {
            lock (LockString)
            {
                return CPDFImport.SetHideStatus(actionPtr, hideStatus);
            }
        }

        /// <summary>
        /// Named actions are plain strings, passed and returned without any check against a list of
        /// names.
        /// </summary>
        public static string GetNamedAction(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetNamedAction(actionPtr);
            }
        }

        public static bool SetNamedAction(IntPtr actionPtr, string namedAction)
        {
            lock (LockString)
            {
                return CPDFImport.SetNamedAction(actionPtr, namedAction);
            }
        }

        /// <summary>
        /// The flags are a raw int with no enum mapping here. SetActionFlags writes the int back
        /// unchanged.
        /// </summary>
        public static int GetActionFlags(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetActionFlags(actionPtr);
            }
        }

        public static bool SetActionFlags(IntPtr actionPtr, int flags)
        {
            lock (LockString)
            {
                return CPDFImport.SetActionFlags(actionPtr, flags);
            }
        }

        /// <summary>
        /// Returns the script text as a string. Nothing here runs or checks it.
        /// </summary>
        public static string GetJavaScript(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetJavaScript(actionPtr);
            }
        }

        /// <summary>
        /// GetSubAction takes an index within this count and returns another action handle, which
        /// can be fed back into the Action wrappers.
        /// </summary>
        public static int GetSubActionCount(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSubActionCount(actionPtr);
            }
        }

        public static IntPtr GetSubAction(IntPtr actionPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetSubAction(actionPtr, index);
            }
        }

        /// <summary>
        /// The submit URL is a string. SetSubmitUrl returns the native bool.
        /// </summary>
        public static string GetSubmitUrl(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSubmitUrl(actionPtr);
            }
        }

        public static bool SetSubmitUrl(IntPtr actionPtr, string url)
        {
            lock (LockString)
            {
                return CPDFImport.SetSubmitUrl(actionPtr, url);
            }
        }

        /// <summary>
        /// GetSubmitFields writes to fieldsPtr without a length, so the caller sizes that memory
        /// from this count for the same action handle.
        /// </summary>
        public static int GetSubmitFieldsCount(IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSubmitFieldsCount(actionPtr);
            }
        }

        public static void GetSubmitFields(IntPtr actionPtr, IntPtr fieldsPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetSubmitFields(actionPtr, fieldsPtr);
            }
        }

        #endregion

        #region Annotation
        /// <summary>
        /// Returns the native count for a page handle. InitAnnot takes an index on the same page.
        /// </summary>
        public static int GetAnnotCount(IntPtr pagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotCount(pagePtr);
            }
        }

        /// <summary>
        /// Needs both the document and the page handle plus a C_ANNOTATION_TYPE, and returns the
        /// new annotation handle.
        /// </summary>
        public static IntPtr CreateAnnot(IntPtr docPtr, IntPtr pagePtr, C_ANNOTATION_TYPE annotType)
        {
            lock (LockString)
            {
                return CPDFImport.CreateAnnot(docPtr, pagePtr, annotType);
            }
        }

        /// <summary>
        /// Returns an annotation handle for the index on the page. Most of the Annotation wrappers
        /// take that handle as annotPtr.
        /// </summary>
        public static IntPtr InitAnnot(IntPtr pagePtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.InitAnnot(pagePtr, index);
            }
        }

        /// <summary>
        /// The handle is passed by value, so the caller's IntPtr keeps its old value after the
        /// clear.
        /// </summary>
        public static void ClearAnnot(IntPtr annotPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearAnnot(annotPtr);
            }
        }

        /// <summary>
        /// Returns the flag int through ref and a bool for success. SetAnnotFlag takes the int
        /// directly.
        /// </summary>
        public static bool GetAnnotFlag(IntPtr annotPtr, ref int flag)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotFlag(annotPtr, ref flag);
            }
        }

        public static bool SetAnnotFlag(IntPtr annotPtr, int flag)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotFlag(annotPtr, flag);
            }
        }

        /// <summary>
        /// rotation defaults to 0, so callers that leave it out pass zero to the appearance update.
        /// </summary>
        public static bool UpdateAnnotAp(IntPtr annotPtr, int rotation = 0)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateAnnotAp(annotPtr, rotation);
            }
        }

        /// <summary>
        /// Builds the appearance from an image file. The bitmap form below takes the pixels in
        /// memory with explicit dimensions.
        /// </summary>
        public static bool UpdateAnnotApWithImage(IntPtr annotPtr, string imagePath, string smaskPath = "", int rotation = 0)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateAnnotApWithImage(annotPtr, imagePath, smaskPath, rotation);
            }
        }

        /// <summary>
        /// imageWidth and imageHeight travel with the array. The array length must match what those
        /// dimensions need in the native pixel format, because nothing here compares them.
        /// </summary>
        public static bool UpdateAnnotApWithBitmap(IntPtr annotPtr, byte[] imageData, int imageWidth, int imageHeight, int rotation = 0)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateAnnotApWithBitmap(annotPtr, imageData, imageWidth, imageHeight, rotation);
            }
        }

        public static bool HasAnnotAp(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.HasAnnotAp(annotPtr);
            }
        }

        /// <summary>
        /// Returns the appearance rotation as an int. No setter pairs with it; rotation is given
        /// through the UpdateAnnotAp wrappers.
        /// </summary>
        public static int GetAnnotApRotation(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotApRotation(annotPtr);
            }
        }

        public static C_ANNOTATION_TYPE GetAnnotType(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotType(annotPtr);
            }
        }

        /// <summary>
        /// Both the getter and SetAnnotRect need the page handle as well as the annotation handle.
        /// The getter writes through ref.
        /// </summary>
        public static void GetAnnotRect(IntPtr pagePtr, IntPtr annotPtr, ref CRect rect)
        {
            lock (LockString)
            {
                CPDFImport.GetAnnotRect(pagePtr, annotPtr, ref rect);
            }
        }

        public static bool SetAnnotRect(IntPtr pagePtr, IntPtr annotPtr, CRect rect)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotRect(pagePtr, annotPtr, rect);
            }
        }

        /// <summary>
        /// Returns a float width. SetAnnotBorderWidth takes a float and reports success as a bool.
        /// </summary>
        public static float GetAnnotBorderWidth(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotBorderWidth(annotPtr);
            }
        }

        public static bool SetAnnotBorderWidth(IntPtr annotPtr, float borderWidth)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotBorderWidth(annotPtr, borderWidth);
            }
        }

        /// <summary>
        /// GetAnnotBorderStyle fills dash with no length argument, so allocate the dash array from
        /// this size first.
        /// </summary>
        public static int GetAnnotBorderStyleDashSize(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotBorderStyleDashSize(annotPtr);
            }
        }

        /// <summary>
        /// The style and width come back through ref, and the dash entries are written into the
        /// caller's array. That array must be at least as long as GetAnnotBorderStyleDashSize
        /// reports.
        /// </summary>
        public static bool GetAnnotBorderStyle(IntPtr annotPtr, ref C_BORDER_STYLE borderStyle, ref float borderWidth, float[] dash)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotBorderStyle(annotPtr, ref borderStyle, ref borderWidth, dash);
            }
        }

        /// <summary>
        /// dashSize tells the native side how many entries of dash to read, so it must not be
        /// larger than dash.Length.
        /// </summary>
        public static bool SetAnnotBorderStyle(IntPtr annotPtr, C_BORDER_STYLE borderStyle, float borderWidth, float[] dash, int dashSize)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotBorderStyle(annotPtr, borderStyle, borderWidth, dash, dashSize);
            }
        }

        /// <summary>
        /// Returns the title through CPDFImport's string marshaling. SetTitleUTF8 and GetTitleUTF8
        /// lower down reach different native routines.
        /// </summary>
        public static string GetAnnotTitle(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotTitle(annotPtr);
            }
        }
        public static bool SetAnnotTitle(IntPtr annotPtr, string title)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotTitle(annotPtr, title);
            }
        }

        public static string GetAnnotIconName(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotIconName(annotPtr);
            }
        }

        public static bool SetAnnotIconName(IntPtr annotPtr, string name)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotIconName(annotPtr, name);
            }
        }

        /// <summary>
        /// Dates are plain strings in both directions. No parsing or formatting happens here, so
        /// the caller provides whatever form the native side expects.
        /// </summary>
        public static string GetAnnotCreationDate(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotCreationDate(annotPtr);
            }
        }

        public static bool SetAnnotCreationDate(IntPtr annotPtr, string date)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotCreationDate(annotPtr, date);
            }
        }

        public static string GetAnnotRecentlyModifyDate(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotRecentlyModifyDate(annotPtr);
            }
        }

        public static bool SetAnnotRecentlyModifyDate(IntPtr annotPtr, string date)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotRecentlyModifyDate(annotPtr, date);
            }
        }

        /// <summary>
        /// Returns the contents string. SetAnnotContent writes one and returns the native bool.
        /// </summary>
        public static string GetAnnotContent(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotContent(annotPtr);
            }
        }

        public static bool SetAnnotContent(IntPtr annotPtr, string content)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotContent(annotPtr, content);
            }
        }

        /// <summary>
        /// The caller allocates rgbColor and the native side writes the components into it.
        /// SetAnnotRGBColor takes three separate floats instead of an array.
        /// </summary>
        public static bool GetAnnotRGBColor(IntPtr annotPtr, float[] rgbColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotRGBColor(annotPtr, rgbColor);
            }
        }

        public static bool SetAnnotRGBColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotRGBColor(annotPtr, r, g, b);
            }
        }
        /// <summary>
        /// Returns the transparency float unchanged, with no range check here. SetAnnotTransparency
        /// forwards its float the same way.
        /// </summary>
        public static float GetAnnotTransparency(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotTransparency(annotPtr);
            }
        }

        public static bool SetAnnotTransparency(IntPtr annotPtr, float transparency)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotTransparency(annotPtr, transparency);
            }
        }

        /// <summary>
        /// The fill color getter uses a caller-allocated array like GetAnnotRGBColor.
        /// ClearAnnotFilledRGBColor is the separate wrapper that removes it.
        /// </summary>
        public static bool GetAnnotFilledRGBColor(IntPtr annotPtr, float[] filledRgbColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotFilledRGBColor(annotPtr, filledRgbColor);
            }
        }

        public static bool SetAnnotFilledRGBColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotFilledRGBColor(annotPtr, r, g, b);
            }
        }

        public static float GetAnnotFilledTransparency(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotFilledTransparency(annotPtr);
            }
        }

        public static bool SetAnnotFilledTransparency(IntPtr annotPtr, float filledTransparency)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotFilledTransparency(annotPtr, filledTransparency);
            }
        }

        /// <summary>
        /// GetPolygonFilledTransparency and its setter and clear call native routines separate from
        /// the general fill transparency wrappers above. Switching between the two sets changes
        /// which routine runs.
        /// </summary>
        public static float GetPolygonFilledTransparency(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPolygonFilledTransparency(annotPtr);
            }
        }

        public static bool SetPolygonFilledTransparency(IntPtr annotPtr, float filledTransparency)
        {
            lock (LockString)
            {
                return CPDFImport.SetPolygonFilledTransparency(annotPtr, filledTransparency);
            }
        }

        /// <summary>
        /// Returns the native bool. Clearing is a separate call from SetAnnotFilledRGBColor, not a
        /// set with special values.
        /// </summary>
        public static bool ClearAnnotFilledRGBColor(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ClearAnnotFilledRGBColor(annotPtr);
            }
        }

        public static bool ClearAnnotFilledTransparency(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ClearAnnotFilledTransparency(annotPtr);
            }
        }

        public static bool ClearPolygonFilledTransparency(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ClearPolygonFilledTransparency(annotPtr);
            }
        }

        /// <summary>
        /// The border color getter follows the array-output pattern. The setter takes three floats.
        /// </summary>
        public static bool GetAnnotBorderRGBColor(IntPtr annotPtr, float[] rgbColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotBorderRGBColor(annotPtr, rgbColor);
            }
        }

        public static bool SetAnnotBorderRGBColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotBorderRGBColor(annotPtr, r, g, b);
            }
        }

        /// <summary>
        /// The background color getter follows the same array-in, floats-out pattern as the other
        /// annotation color wrappers.
        /// </summary>
        public static bool GetAnnotBgRGBColor(IntPtr annotPtr, float[] rgbColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotBgRGBColor(annotPtr, rgbColor);
            }
        }

        public static bool SetAnnotBgRGBColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotBgRGBColor(annotPtr, r, g, b);
            }
        }

        /// <summary>
        /// Start and end points come back through ref. The page handle is needed as well, and
        /// SetLinePoint takes the same pair of handles.
        /// </summary>
        public static bool GetLinePoint(IntPtr pagePtr, IntPtr annotPtr, ref CPoint startPoint, ref CPoint endPoint)
        {
            lock (LockString)
            {
                return CPDFImport.GetLinePoint(pagePtr, annotPtr, ref startPoint, ref endPoint);
            }
        }

        public static bool SetLinePoint(IntPtr pagePtr, IntPtr annotPtr, CPoint startPoint, CPoint endPoint)
        {
            lock (LockString)
            {
                return CPDFImport.SetLinePoint(pagePtr, annotPtr, startPoint, endPoint);
            }
        }

        /// <summary>
        /// Returns nothing and writes both line-end types through ref, so failure cannot be seen
        /// here. SetLineType does return a bool.
        /// </summary>
        public static void GetLineType(IntPtr annotPtr, ref C_LINE_TYPE lineHeadType, ref C_LINE_TYPE lineTailType)
        {
            lock (LockString)
            {
                CPDFImport.GetLineType(annotPtr, ref lineHeadType, ref lineTailType);
            }
        }

        public static bool SetLineType(IntPtr annotPtr, C_LINE_TYPE lineHeadType, C_LINE_TYPE lineTailType)
        {
            lock (LockString)
            {
                return CPDFImport.SetLineType(annotPtr, lineHeadType, lineTailType);
            }
        }

        /// <summary>
        /// Returns the font name, writes the size through ref and fills the caller's fontColor
        /// array. SetAnnotFontDa takes those three values back in.
        /// </summary>
        public static string GetAnnotFontDa(IntPtr annotPtr, ref float fontSize, float[] fontColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotFontDa(annotPtr, ref fontSize, fontColor);
            }
        }

        public static bool SetAnnotFontDa(IntPtr annotPtr, string fontName, float fontSize, float[] fontColor)
        {
            lock (LockString)
            {
                return CPDFImport.SetAnnotFontDa(annotPtr, fontName, fontSize, fontColor);
            }
        }

        /// <summary>
        /// Forwards to CPDFImport.GetFreeTextType, under a different name from this wrapper.
        /// </summary>
        public static C_TEXT_INTENSION GetFreeTextIntension(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetFreeTextType(annotPtr);
            }
        }

        /// <summary>
        /// Forwards to CPDFImport.SetFreeTextType with the C_TEXT_INTENSION value.
        /// </summary>
        public static bool SetFreeTextIntension(IntPtr annotPtr, C_TEXT_INTENSION intension)
        {
            lock (LockString)
            {
                return CPDFImport.SetFreeTextType(annotPtr, intension);
            }
        }

        /// <summary>
        /// Returns the font name and writes the size, the color array and the alignment in one
        /// call, which matches the arguments SetFreeText takes.
        /// </summary>
        public static string GetFreeTextFont(IntPtr annotPtr, ref float fontSize, float[] fontColor, ref C_TEXT_ALIGNMENT alignment)
        {
            lock (LockString)
            {
                return CPDFImport.GetFreeTextFont(annotPtr, ref fontSize, fontColor, ref alignment);
            }
        }

        public static string GetFreeTextContent(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetFreeTextContent(annotPtr);
            }
        }

        /// <summary>
        /// Sets font, size, color, alignment and content in a single native call and returns one
        /// bool for all of them.
        /// </summary>
        public static bool SetFreeText(IntPtr annotPtr, string fontName, float fontSize, float[] fontColor, C_TEXT_ALIGNMENT alignment, string content)
        {
            lock (LockString)
            {
                return CPDFImport.SetFreeText(annotPtr, fontName, fontSize, fontColor, alignment, content);
            }
        }

        /// <summary>
        /// Unlike the annotation color setters that take three floats, the free-text background and
        /// border setters take a float array, the same shape the getters fill.
        /// </summary>
        public static bool GetFreeTextBgColor(IntPtr annotPtr, float[] bgColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetFreeTextBgColor(annotPtr, bgColor);
            }
        }

        public static bool SetFreeTextBgColor(IntPtr annotPtr, float[] bgColor)
        {
            lock (LockString)
            {
                return CPDFImport.SetFreeTextBgColor(annotPtr, bgColor);
            }
        }

        public static bool ClearFreeTextBgColor(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ClearFreeTextBgColor(annotPtr);
            }
        }

        public static bool GetFreeTextBorderColor(IntPtr annotPtr, float[] borderColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetFreeTextBorderColor(annotPtr, borderColor);
            }
        }

        public static bool SetFreeTextBorderColor(IntPtr annotPtr, float[] borderColor)
        {
            lock (LockString)
            {
                return CPDFImport.SetFreeTextBorderColor(annotPtr, borderColor);
            }
        }

        /// <summary>
        /// Delivers the callout points through the callback pointer instead of a buffer. Any
        /// delegate behind callbackPtr must stay alive until the call returns.
        /// </summary>
        public static void GetFreetextCallout(IntPtr pagePtr, IntPtr annotPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetFreetextCallout(pagePtr, annotPtr, callbackPtr);
            }
        }

        /// <summary>
        /// points is read by the native side according to count, so count must agree with the
        /// array's length.
        /// </summary>
        public static bool SetFreetextCallout(IntPtr pagePtr, IntPtr annotPtr, float[] points, int count)
        {
            lock (LockString)
            {
                return CPDFImport.SetFreetextCallout(pagePtr, annotPtr, points, count);
            }
        }

        /// <summary>
        /// Needs both page and annotation handles, and returns a CRect through ref with a bool
        /// result.
        /// </summary>
        public static bool GetFreetextRectDiff(IntPtr pagePtr, IntPtr annotPtr, ref CRect rect)
        {
            lock (LockString)
            {
                return CPDFImport.GetFreetextRectDiff(pagePtr, annotPtr, ref rect);
            }
        }

        public static bool SetFreetextRectDiff(IntPtr pagePtr, IntPtr annotPtr, CRect rect)
        {
            lock (LockString)
            {
                return CPDFImport.SetFreetextRectDiff(pagePtr, annotPtr, rect);
            }
        }

        /// <summary>
        /// Returns a single C_LINE_TYPE, unlike GetLineType, which returns a head and a tail.
        /// </summary>
        public static C_LINE_TYPE GetFreetextLineEnding(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetFreetextLineEnding(annotPtr);
            }
        }

        public static bool SetFreetextLineEnding(IntPtr annotPtr, C_LINE_TYPE lineType)
        {
            lock (LockString)
            {
                return CPDFImport.SetFreetextLineEnding(annotPtr, lineType);
            }
        }

        /// <summary>
        /// Reading ink is a three-step sequence: first this path count, then GetInkPointsCount for
        /// each path index, then GetInkPoints into a buffer sized from that path's count.
        /// </summary>
        public static int GetInkPathCount(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetInkPathCount(annotPtr);
            }
        }

        public static int GetInkPointsCount(IntPtr annotPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetInkPointsCount(annotPtr, index);
            }
        }

        /// <summary>
        /// Writes the points of one path into arrayPtr without a length, so the memory has to be
        /// sized from GetInkPointsCount for the same index.
        /// </summary>
        public static void GetInkPoints(IntPtr pagePtr, IntPtr annotPtr, int index, IntPtr arrayPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetInkPoints(pagePtr, annotPtr, index, arrayPtr);
            }
        }

        /// <summary>
        /// lines and linesLen are passed with one flat points array. points has no length argument
        /// of its own, so nothing here tells the native side how long it is.
        /// </summary>
        public static bool SetInkPath(IntPtr pagePtr, IntPtr annotPtr, int[] lines, int linesLen, float[] points)
        {
            lock (LockString)
            {
                return CPDFImport.SetInkPath(pagePtr, annotPtr, lines, linesLen, points);
            }
        }

        /// <summary>
        /// GetQuadPoints fills arrayPtr with no length, so the caller sizes it from this count
        /// first.
        /// </summary>
        public static int GetQuadPointsCount(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetQuadPointsCount(annotPtr);
            }
        }

        public static void GetQuadPoints(IntPtr pagePtr, IntPtr annotPtr, IntPtr arrayPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetQuadPoints(pagePtr, annotPtr, arrayPtr);
            }
        }

        /// <summary>
        /// The native side reads points according to count, so count must match the array.
        /// </summary>
        public static bool SetQuadPoints(IntPtr pagePtr, IntPtr annotPtr, float[] points, int count)
        {
            lock (LockString)
            {
                return CPDFImport.SetQuadPoints(pagePtr, annotPtr, points, count);
            }
        }

        /// <summary>
        /// Returns the link's action type as a plain int rather than C_ACTION_TYPE.
        /// </summary>
        public static int GetLinkActionType(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLinkActionType(annotPtr);
            }
        }

        public static string GetLinkUri(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLinkUri(annotPtr);
            }
        }

        /// <summary>
        /// Returns the destination as a single int. SetLinkDest writes one back, and both need the
        /// document handle.
        /// </summary>
        public static int GetLinkDest(IntPtr docPtr, IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLinkDest(docPtr, annotPtr);
            }
        }

        public static bool SetLinkUri(IntPtr annotPtr, string uri)
        {
            lock (LockString)
            {
                return CPDFImport.SetLinkUri(annotPtr, uri);
            }
        }

        public static bool SetLinkDest(IntPtr docPtr, IntPtr annotPtr, int dest)
        {
            lock (LockString)
            {
                return CPDFImport.SetLinkDest(docPtr, annotPtr, dest);
            }
        }

        /// <summary>
        /// Returns an action handle usable with the Action region wrappers. SetLinkAction attaches
        /// one, such as a handle from InitAction.
        /// </summary>
        public static IntPtr GetLinkAction(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLinkAction(annotPtr);
            }
        }

        public static bool SetLinkAction(IntPtr annotPtr, IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.SetLinkAction(annotPtr, actionPtr);
            }
        }

        /// <summary>
        /// Takes the document handle first and the annotation handle second, like
        /// GetOutlineDestination and unlike GetDestination.
        /// </summary>
        public static bool GetLinkDestination(IntPtr docPtr, IntPtr annotPtr, ref int pageIndex, ref float posX, ref float posY, ref float zoom)
        {
            lock (LockString)
            {
                return CPDFImport.GetLinkDestination(docPtr, annotPtr, ref pageIndex, ref posX, ref posY, ref zoom);
            }
        }

        public static bool SetLinkDestination(IntPtr docPtr, IntPtr annotPtr, int pageIndex, float posX, float posY, float zoom)
        {
            lock (LockString)
            {
                return CPDFImport.SetLinkDestination(docPtr, annotPtr, pageIndex, posX, posY, zoom);
            }
        }

        /// <summary>
        /// Sets a standard stamp from a content string and a rotation. Both are passed through
        /// without a check.
        /// </summary>
        public static bool SetStandardStamp(IntPtr annotPtr, string content, int rotation)
        {
            lock (LockString)
            {
                return CPDFImport.SetStandardStamp(annotPtr, content, rotation);
            }
        }

        /// <summary>
        /// Takes content, date, shape, color and rotation in one call. GetTextStamp returns the
        /// same fields, apart from rotation, through ref.
        /// </summary>
        public static bool SetTextStamp(IntPtr annotPtr, string content, string date, C_TEXTSTAMP_SHAPE stampType, C_TEXTSTAMP_COLOR stampColor, int rotation)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextStamp(annotPtr, content, date, stampType, stampColor, rotation);
            }
        }

        /// <summary>
        /// The file-based image stamp. SetImageStampWithPixel takes in-memory pixels with explicit
        /// width and height.
        /// </summary>
        public static bool SetImageStamp(IntPtr annotPtr, string imagePath, string smaskPath = "", int rotation = 0)
        {
            lock (LockString)
            {
                return CPDFImport.SetImageStamp(annotPtr, imagePath, smaskPath, rotation);
            }
        }

        /// <summary>
        /// rotation defaults to 0. The array has to match imageWidth and imageHeight, because
        /// nothing here checks its length.
        /// </summary>
        public static bool SetImageStampWithPixel(IntPtr annotPtr, byte[] imageData, int imageWidth, int imageHeight, int rotation = 0)
        {
            lock (LockString)
            {
                return CPDFImport.SetImageStampWithPixel(annotPtr, imageData, imageWidth, imageHeight, rotation);
            }
        }

        public static C_TEXT_ALIGNMENT GetTextAlignment(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextAlignment(annotPtr);
            }
        }

        public static bool SetTextAlignment(IntPtr annotPtr, C_TEXT_ALIGNMENT alignment)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextAlignment(annotPtr, alignment);
            }
        }

        /// <summary>
        /// Returns a C_STAMP_TYPE. Which of GetStandardStamp or GetTextStamp is meaningful for a
        /// given annotation depends on the native value.
        /// </summary>
        public static C_STAMP_TYPE GetStampType(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetStampType(annotPtr);
            }
        }

        public static string GetStandardStamp(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetStandardStamp(annotPtr);
            }
        }

        /// <summary>
        /// Content and date are ref strings, and shape and color are ref enums. All four can be
        /// changed by the call, and the bool is the native result.
        /// </summary>
        public static bool GetTextStamp(IntPtr annotPtr, ref string content, ref string date, ref C_TEXTSTAMP_SHAPE stampType, ref C_TEXTSTAMP_COLOR stampColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextStamp(annotPtr, ref content, ref date, ref stampType, ref stampColor);
            }
        }

        public static bool IsStampSignature(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsStampSignature(annotPtr);
            }
        }

        public static bool SetStampSignature(IntPtr annotPtr, bool isStampSignature)
        {
            lock (LockString)
            {
                return CPDFImport.SetStampSignature(annotPtr, isStampSignature);
            }
        }

        /// <summary>
        /// Sets the sound from a source path. LoadSoundSource below goes the other way and takes a
        /// target path and file name.
        /// </summary>
        public static bool SetSoundPath(IntPtr annotPtr, string srcPath)
        {
            lock (LockString)
            {
                return CPDFImport.SetSoundPath(annotPtr, srcPath);
            }
        }

        /// <summary>
        /// Takes a file path and file name and returns a string from the native side. The wrapper
        /// itself writes no file.
        /// </summary>
        public static string LoadSoundSource(IntPtr annotPtr, string soundFilePath, string soundFileName)
        {
            lock (LockString)
            {
                return CPDFImport.LoadSoundSource(annotPtr, soundFilePath, soundFileName);
            }
        }

        public static bool HasSoundSource(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.HasSoundSource(annotPtr);
            }
        }

        public static C_MEDIASOURCE_TYPE GetMediaSrcType(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetMediaSrcType(annotPtr);
            }
        }

        /// <summary>
        /// Takes a path and a name like LoadSoundSource and returns a string, here for rich media.
        /// </summary>
        public static string LoadRichMediaSource(IntPtr annotPtr, string richmediaFilePath, string richmediaName)
        {
            lock (LockString)
            {
                return CPDFImport.LoadRichMediaSource(annotPtr, richmediaFilePath, richmediaName);
            }
        }

        public static string GetRichMediaUrl(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetRichMediaUrl(annotPtr);
            }
        }

        /// <summary>
        /// Overlay text is a plain string in both directions. The setter returns the native bool.
        /// </summary>
        public static string GetOverLayText(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetOverLayText(annotPtr);
            }
        }

        public static bool SetOverLayText(IntPtr annotPtr, string text)
        {
            lock (LockString)
            {
                return CPDFImport.SetOverLayText(annotPtr, text);
            }
        }

        /// <summary>
        /// The getter fills a caller-allocated array and the setter takes three floats.
        /// ClearOCColor removes the value in a separate call.
        /// </summary>
        public static bool GetOCColor(IntPtr annotPtr, float[] occolor)
        {
            lock (LockString)
            {
                return CPDFImport.GetOCColor(annotPtr, occolor);
            }
        }

        public static bool SetOCColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetOCColor(annotPtr, r, g, b);
            }
        }

        public static bool ClearOCColor(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ClearOCColor(annotPtr);
            }
        }

        /// <summary>
        /// Fills the caller's array and returns the native bool.
        /// </summary>
        public static bool GetROTextColor(IntPtr annotPtr, float[] roTextColor)
        {
            lock (LockString)
            {
                return CPDFImport.GetROTextColor(annotPtr, roTextColor);
            }
        }
        /// <summary>
        /// Applies redaction for one annotation handle. ApplyRedactionPage takes a page handle, and
        /// ErasureRedactionFromRect takes a page handle plus a rectangle.
        /// </summary>
        public static bool ApplyRedaction(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ApplyRedaction(annotPtr);
            }
        }

        public static bool ApplyRedactionPage(IntPtr pagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.ApplyRedactionPage(pagePtr);
            }
        }

        /// <summary>
        /// Works on a page handle and a CRect rather than an annotation. The bool is the native
        /// result.
        /// </summary>
        public static bool ErasureRedactionFromRect(IntPtr pagePtr, CRect rect)
        {
            lock (LockString)
            {
                return CPDFImport.ErasureRedactionFromRect(pagePtr, rect);
            }
        }

        /// <summary>
        /// Renders into a managed array of at least width by height pixels in the native format.
        /// The CPDFAppearanceType chooses which appearance is drawn.
        /// </summary>
        public static bool RenderAnnot(IntPtr annotPtr, int width, int height, byte[] bmp_data, CPDFAppearanceType type)
        {
            lock (LockString)
            {
                return CPDFImport.RenderAnnot(annotPtr, width, height, bmp_data, type);
            }
        }

        /// <summary>
        /// The unmanaged-buffer form of RenderAnnot. The caller allocates and keeps bmp_data valid
        /// until the call returns.
        /// </summary>
        public static bool RenderAnnot(IntPtr annotPtr, int width, int height, IntPtr bmp_data, CPDFAppearanceType type)
        {
            lock (LockString)
            {
                return CPDFImport.RenderAnnot(annotPtr, width, height, bmp_data, type);
            }
        }

        /// <summary>
        /// Takes only the annotation handle. The caller's IntPtr and any index read from
        /// GetAnnotIndex are not updated.
        /// </summary>
        public static bool RemoveAnnot(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.RemoveAnnot(annotPtr);
            }
        }

        /// <summary>
        /// Returns the annotation's index on the page. MoveAnnotIndex takes the same pair of
        /// handles plus a target index.
        /// </summary>
        public static int GetAnnotIndex(IntPtr pagePtr, IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAnnotIndex(pagePtr, annotPtr);
            }
        }

        public static bool MoveAnnotIndex(IntPtr pagePtr, IntPtr annotPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.MoveAnnotIndex(pagePtr, annotPtr, index);
            }
        }

        /// <summary>
        /// Returns a handle for a new reply to the annotation. CreateReplyStateAnnotation does the
        /// same with a CPDFAnnotationState.
        /// </summary>
        public static IntPtr CreateReplyAnnotation(IntPtr pagePtr, IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.CreateReplyAnnotation(pagePtr, annotPtr);
            }
        }

        public static IntPtr CreateReplyStateAnnotation(IntPtr pagePtr, IntPtr annotPtr, CPDFAnnotationState state)
        {
            lock (LockString)
            {
                return CPDFImport.CreateReplyStateAnnotation(pagePtr, annotPtr, state);
            }
        }

        /// <summary>
        /// Delivers the replies through a callback pointer. Any delegate behind callbackPtr must
        /// stay referenced until the call returns.
        /// </summary>
        public static void GetReplies(IntPtr pagePtr, IntPtr annotPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetReplies(pagePtr, annotPtr, callbackPtr);
            }
        }

        /// <summary>
        /// Links the reply handle to the annotation handle and returns the native bool.
        /// </summary>
        public static bool SetReplyAnnotation(IntPtr annotPtr, IntPtr replyAnnotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.SetReplyAnnotation(annotPtr, replyAnnotPtr);
            }
        }

        /// <summary>
        /// Writes the CPDFAnnotationState that GetState returns, so the two round-trip the same
        /// enum.
        /// </summary>
        public static bool SetState(IntPtr annotPtr, CPDFAnnotationState state)
        {
            lock (LockString)
            {
                return CPDFImport.SetState(annotPtr, state);
            }
        }

        public static CPDFAnnotationState GetState(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetState(annotPtr);
            }
        }

        /// <summary>
        /// Three separate native predicates. Each takes the lock on its own, so reading them
        /// together is not atomic.
        /// </summary>
        public static bool IsReplyAnnot(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsReplyAnnot(annotPtr);
            }
        }

        public static bool IsMarkedStateAnnot(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsMarkedStateAnnot(annotPtr);
            }
        }

        public static bool IsReviewStateAnnot(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsReviewStateAnnot(annotPtr);
            }
        }

        /// <summary>
        /// Takes the page and annotation handles, a state and a title string. SetReviewAnnotState
        /// has the same shape but reaches a different native routine.
        /// </summary>
        public static bool SetMarkedAnnotState(IntPtr pagePtr, IntPtr annotPtr, CPDFAnnotationState state, string title)
        {
            lock (LockString)
            {
                return CPDFImport.SetMarkedAnnotState(pagePtr, annotPtr, state, title);
            }
        }

        public static bool SetReviewAnnotState(IntPtr pagePtr, IntPtr annotPtr, CPDFAnnotationState state, string title)
        {
            lock (LockString)
            {
                return CPDFImport.SetReviewAnnotState(pagePtr, annotPtr, state, title);
            }
        }

        /// <summary>
        /// Calls a different native routine from SetAnnotTitle. How the string is encoded on the
        /// way in is set by CPDFImport's declaration.
        /// </summary>
        public static bool SetTitleUTF8(IntPtr annotPtr, string title)
        {
            lock (LockString)
            {
                return CPDFImport.SetTitleUTF8(annotPtr, title);
            }
        }

        public static string GetTitleUTF8(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTitleUTF8(annotPtr);
            }
        }

        /// <summary>
        /// points is read according to count. GetVertices, below, returns the vertices through a
        /// callback pointer instead of a buffer.
        /// </summary>
        public static bool SetVertices(IntPtr pagePtr, IntPtr annotPtr, float[] points, int count)
        {
            lock (LockString)
            {
                return CPDFImport.SetVertices(pagePtr, annotPtr, points, count);
            }
        }

        /// <summary>
        /// Returns a bool and delivers the vertices through callbackPtr. Any delegate behind it
        /// must stay alive for the call.
        /// </summary>
        public static bool GetVertices(IntPtr pagePtr, IntPtr annotPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetVertices(pagePtr, annotPtr, callbackPtr);
            }
        }

        /// <summary>
        /// Returns the native flag. InitMeasure in the Measure region takes the same kind of
        /// annotation handle.
        /// </summary>
        public static bool IsMeasured(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsMeasured(annotPtr);
            }
        }
        #endregion

        #region Widget

        /// <summary>
        /// Works like CreateAnnot but takes a C_WIDGET_TYPE, and returns a handle usable with both
        /// the widget and the general annotation wrappers.
        /// </summary>
        public static IntPtr CreateWidget(IntPtr docPtr, IntPtr pagePtr, C_WIDGET_TYPE widgetType)
        {
            lock (LockString)
            {
                return CPDFImport.CreateWidget(docPtr, pagePtr, widgetType);
            }
        }

        public static C_WIDGET_TYPE GetWidgetType(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetType(annotPtr);
            }
        }

        /// <summary>
        /// The field flag is a raw int. SetWidgetFieldFlag returns nothing, so a failed write is
        /// not visible here.
        /// </summary>
        public static int GetWidgetFieldFlag(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetFieldFlag(annotPtr);
            }
        }

        public static void SetWidgetFieldFlag(IntPtr annotPtr, int flag)
        {
            lock (LockString)
            {
                CPDFImport.SetWidgetFieldFlag(annotPtr, flag);
            }
        }

        /// <summary>
        /// Field name and field type are plain strings. Their setters return nothing.
        /// </summary>
        public static string GetWidgetFieldName(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetFieldName(annotPtr);
            }
        }

        public static void SetWidgetFieldName(IntPtr annotPtr, string fieldName)
        {
            lock (LockString)
            {
                CPDFImport.SetWidgetFieldName(annotPtr, fieldName);
            }
        }

        public static string GetWidgetFieldType(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetFieldType(annotPtr);
            }
        }

        public static void SetWidgetFieldType(IntPtr annotPtr, string fieldType)
        {
            lock (LockString)
            {
                CPDFImport.SetWidgetFieldType(annotPtr, fieldType);
            }
        }

        /// <summary>
        /// Forwards to CPDFImport.GetWidgetBackgroundRGBColor. The setter and the clear also reach
        /// the Background-named native routines.
        /// </summary>
        public static bool GetWidgetBgRGBColor(IntPtr annotPtr, float[] color)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetBackgroundRGBColor(annotPtr, color);
            }
        }

        public static bool SetWidgetBgRGBColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetWidgetBackgroundRGBColor(annotPtr, r, g, b);
            }
        }

        public static bool ClearWidgetBgRGBColor(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ClearWidgetBackgroundRGBColor(annotPtr);
            }
        }

        /// <summary>
        /// The border color getter fills a caller array and the setter takes three floats.
        /// ClearWidgetBorderRGBColor removes the color.
        /// </summary>
        public static bool GetWidgetBorderRGBColor(IntPtr annotPtr, float[] color)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetBorderRGBColor(annotPtr, color);
            }
        }

        public static bool SetWidgetBorderRGBColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetWidgetBorderRGBColor(annotPtr, r, g, b);
            }
        }

        public static bool ClearWidgetBorderRGBColor(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ClearWidgetBorderRGBColor(annotPtr);
            }
        }

        /// <summary>
        /// Returns the C_BORDER_STYLE enum. SetWidgetBorderStyle takes the same enum and reports
        /// success as a bool.
        /// </summary>
        public static C_BORDER_STYLE GetWidgetBorderStyle(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetBorderStyle(annotPtr);
            }
        }

        public static bool SetWidgetBorderStyle(IntPtr annotPtr, C_BORDER_STYLE borderStyle)
        {
            lock (LockString)
            {
                return CPDFImport.SetWidgetBorderStyle(annotPtr, borderStyle);
            }
        }

        /// <summary>
        /// The check style enum round-trips through the getter and SetWidgetCheckStyle.
        /// </summary>
        public static C_CHECK_STYLE GetWidgetCheckStyle(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetCheckStyle(annotPtr);
            }
        }

        public static bool SetWidgetCheckStyle(IntPtr annotPtr, C_CHECK_STYLE checkStyle)
        {
            lock (LockString)
            {
                return CPDFImport.SetWidgetCheckStyle(annotPtr, checkStyle);
            }
        }

        /// <summary>
        /// Returns nothing, unlike the other color getters in this class, so whether the array was
        /// filled cannot be told from this call.
        /// </summary>
        public static void GetWidgetCheckRGBColor(IntPtr annotPtr, float[] color)
        {
            lock (LockString)
            {
                CPDFImport.GetWidgetCheckRGBColor(annotPtr, color);
            }
        }

        public static bool SetWidgetCheckRGBColor(IntPtr annotPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetWidgetCheckRGBColor(annotPtr, r, g, b);
            }
        }

        /// <summary>
        /// Text field content is a plain string. SetTextFieldContent returns the native bool.
        /// </summary>
        public static string GetTextFieldContent(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextFieldContent(annotPtr);
            }
        }

        public static bool SetTextFieldContent(IntPtr annotPtr, string content)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextFieldContent(annotPtr, content);
            }
        }

        /// <summary>
        /// SetMultiLine returns nothing, unlike most setters in this region.
        /// </summary>
        public static bool IsMultiLine(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsMultiLine(annotPtr);
            }
        }

        public static void SetMultiLine(IntPtr annotPtr, bool isMultiLine)
        {
            lock (LockString)
            {
                CPDFImport.SetMultiLine(annotPtr, isMultiLine);
            }
        }

        public static bool IsPassword(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsPassword(annotPtr);
            }
        }

        /// <summary>
        /// The getter returns a C_TEXTFILED_SPECIAL enum, while SetTextFieldSpe takes only a bool,
        /// so a value read here cannot be passed straight to the setter.
        /// </summary>
        public static C_TEXTFILED_SPECIAL GetTextFieldSpe(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextFieldSpe(annotPtr);
            }
        }

        public static bool SetTextFieldSpe(IntPtr annotPtr, bool isDateSpe)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextFieldSpe(annotPtr, isDateSpe);
            }
        }

        /// <summary>
        /// Forwards to CPDFImport.GetWidgetTextJustification. The setter reaches
        /// SetWidgetTextJustification.
        /// </summary>
        public static C_TEXT_ALIGNMENT GetTextJustification(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetTextJustification(annotPtr);
            }
        }

        public static bool SetTextJustification(IntPtr annotPtr, C_TEXT_ALIGNMENT alignment)
        {
            lock (LockString)
            {
                return CPDFImport.SetWidgetTextJustification(annotPtr, alignment);
            }
        }

        /// <summary>
        /// The button title is a string. SetButtonTitle returns the native bool.
        /// </summary>
        public static string GetButtonTitle(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetButtonTitle(annotPtr);
            }
        }

        public static bool SetButtonTitle(IntPtr annotPtr, string buttonTitle)
        {
            lock (LockString)
            {
                return CPDFImport.SetButtonTitle(annotPtr, buttonTitle);
            }
        }

        /// <summary>
        /// Returns an action handle for the button. SetButtonAction accepts one, such as a handle
        /// from InitAction.
        /// </summary>
        public static IntPtr GetButtonAction(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetButtonAction(annotPtr);
            }
        }

        public static bool SetButtonAction(IntPtr annotPtr, IntPtr actionPtr)
        {
            lock (LockString)
            {
                return CPDFImport.SetButtonAction(annotPtr, actionPtr);
            }
        }

        /// <summary>
        /// Returns the selected value as a string. GetItemsSelectedItem fills a WidgetItem_Cpp
        /// through ref instead.
        /// </summary>
        public static string GetItemsSelectedValue(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetItemsSelectedValue(annotPtr);
            }
        }

        public static void GetItemsSelectedItem(IntPtr annotPtr, ref WidgetItem_Cpp selectedItem)
        {
            lock (LockString)
            {
                CPDFImport.GetItemsSelectedItem(annotPtr, ref selectedItem);
            }
        }

        /// <summary>
        /// Selects by index only. The index is not checked here against GetItemsCount.
        /// </summary>
        public static bool SetItemsSelectedIndex(IntPtr annotPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.SetItemsSelectedIndex(annotPtr, index);
            }
        }

        /// <summary>
        /// GetWidgetItems fills arrayPtr without a length, so size that memory from this count on
        /// the same handle.
        /// </summary>
        public static int GetItemsCount(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetItemsCount(annotPtr);
            }
        }

        public static void GetWidgetItems(IntPtr annotPtr, IntPtr arrayPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetWidgetItems(annotPtr, arrayPtr);
            }
        }

        /// <summary>
        /// Inserts an option at index with separate value and display text strings. The bool is the
        /// native result.
        /// </summary>
        public static bool AddOptionItem(IntPtr annotPtr, int index, string value, string text)
        {
            lock (LockString)
            {
                return CPDFImport.AddOptionItem(annotPtr, index, value, text);
            }
        }

        public static bool RemoveOptionItem(IntPtr annotPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.RemoveOptionItem(annotPtr, index);
            }
        }

        public static bool IsMultiSelectListBox(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsMultiSelectListBox(annotPtr);
            }
        }

        public static bool IsEditable(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsEditable(annotPtr);
            }
        }

        /// <summary>
        /// GetCheckBoxIsChecked and GetRadioButtonIsChecked reach different native routines, so the
        /// wrapper must match the widget's type.
        /// </summary>
        public static bool GetCheckBoxIsChecked(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetCheckBoxIsChecked(annotPtr);
            }
        }

        public static bool SetCheckBoxIsChecked(IntPtr annotPtr, bool isChecked)
        {
            lock (LockString)
            {
                return CPDFImport.SetCheckBoxIsChecked(annotPtr, isChecked);
            }
        }

        public static bool GetRadioButtonIsChecked(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetRadioButtonIsChecked(annotPtr);
            }
        }

        public static bool SetRadioButtonIsChecked(IntPtr annotPtr, bool isChecked)
        {
            lock (LockString)
            {
                return CPDFImport.SetRadioButtonIsChecked(annotPtr, isChecked);
            }
        }

        /// <summary>
        /// Returns the native flag for the widget.
        /// </summary>
        public static bool IsSigned(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsSigned(annotPtr);
            }
        }

        /// <summary>
        /// Sets the appearance from text, font name, an RGB color as three floats and a rotation.
        /// rotation has no default here.
        /// </summary>
        public static bool UpdateApWithText(IntPtr annotPtr, string text, string fontName, float r, float g, float b, int rotation)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateApWithText(annotPtr, text, fontName, r, g, b, rotation);
            }
        }

        /// <summary>
        /// The data form takes pixels with explicit dimensions and a C_Scale_Type. Unlike
        /// UpdateAnnotApWithBitmap, rotation is required.
        /// </summary>
        public static bool UpdateAPWithImageData(IntPtr annotPtr, byte[] imageData, int imageWidth, int imageHeight, C_Scale_Type scaleType, int rotation)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateAPWithImageData(annotPtr, imageData, imageWidth, imageHeight, scaleType, rotation);
            }
        }

        /// <summary>
        /// The file-based variant with a C_Scale_Type. smaskPath is required here, unlike
        /// UpdateAnnotApWithImage, where it has a default.
        /// </summary>
        public static bool UpdateAPWithImage(IntPtr annotPtr, string imagePath, string smaskPath, C_Scale_Type scaleType, int rotation)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateAPWithImage(annotPtr, imagePath, smaskPath, scaleType, rotation);
            }
        }

        /// <summary>
        /// Takes the same lines, linesLen and points arguments as SetInkPath plus a stroke width
        /// and an RGB color. points has no separate length argument here either.
        /// </summary>
        public static bool UpdateApWithInk(IntPtr pagePtr, IntPtr annotPtr, int[] lines, int linesLen, float[] points, float width, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateApWithInk(pagePtr, annotPtr, lines, linesLen, points, width, r, g, b);
            }
        }

        /// <summary>
        /// Returns the native bool. SignWithName, ResetForm and UpdateFormAp each take only the
        /// widget handle.
        /// </summary>
        public static bool SignWithName(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.SignWithName(annotPtr);
            }
        }

        public static bool ResetForm(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.ResetForm(annotPtr);
            }
        }

        public static bool UpdateFormAp(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateFormAp(annotPtr);
            }
        }

        /// <summary>
        /// The required flag is a bool in both directions. The setter returns nothing.
        /// </summary>
        public static bool GetWidgetRequiredFlag(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetRequiredFlag(annotPtr);
            }
        }

        public static void SetWidgetRequiredFlag(IntPtr annotPtr, bool flag)
        {
            lock (LockString)
            {
                CPDFImport.SetWidgetRequiredFlag(annotPtr, flag);
            }
        }

        /// <summary>
        /// Tooltip and export value are strings. Their setters return nothing.
        /// </summary>
        public static string GetWidgetToolTips(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetToolTips(annotPtr);
            }
        }

        public static void SetWidgetToolTips(IntPtr annotPtr, string toolTips)
        {
            lock (LockString)
            {
                CPDFImport.SetWidgetToolTips(annotPtr, toolTips);
            }
        }

        public static string GetWidgetExportValue(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetExportValue(annotPtr);
            }
        }

        public static void SetWidgetExportValue(IntPtr annotPtr, string exportValue)
        {
            lock (LockString)
            {
                CPDFImport.SetWidgetExportValue(annotPtr, exportValue);
            }
        }

        /// <summary>
        /// GetRdBtnGroupMemberName and GetRdBtnGroupName are separate native routines with separate
        /// setters, and each setter returns a bool.
        /// </summary>
        public static string GetRdBtnGroupMemberName(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetRdBtnGroupMemberName(annotPtr);
            }
        }

        public static bool SetRdBtnGroupMemberName(IntPtr annotPtr, string groupName)
        {
            lock (LockString)
            {
                return CPDFImport.SetRdBtnGroupMemberName(annotPtr, groupName);
            }
        }

        public static string GetRdBtnGroupName(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetRdBtnGroupName(annotPtr);
            }
        }

        public static bool SetRdBtnGroupName(IntPtr annotPtr, string groupName)
        {
            lock (LockString)
            {
                return CPDFImport.SetRdBtnGroupName(annotPtr, groupName);
            }
        }

        /// <summary>
        /// These flag pairs pass a bool each way and return the native result from the setter.
        /// </summary>
        public static bool GetRdBtnSelcetSameNameFlag(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetRdBtnSelcetSameNameFlag(annotPtr);
            }
        }

        public static bool SetRdBtnSelcetSameNameFlag(IntPtr annotPtr, bool flag)
        {
            lock (LockString)
            {
                return CPDFImport.SetRdBtnSelcetSameNameFlag(annotPtr, flag);
            }
        }

        public static bool GetListBoxMultiSelcetFlag(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetListBoxMultiSelcetFlag(annotPtr);
            }
        }

        public static bool SetListBoxMultiSelcetFlag(IntPtr annotPtr, bool flag)
        {
            lock (LockString)
            {
                return CPDFImport.SetListBoxMultiSelcetFlag(annotPtr, flag);
            }
        }

        public static bool GetComboBoxEditFlag(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetComboBoxEditFlag(annotPtr);
            }
        }

        public static bool SetComboBoxEditFlag(IntPtr annotPtr, bool flag)
        {
            lock (LockString)
            {
                return CPDFImport.SetComboBoxEditFlag(annotPtr, flag);
            }
        }

        public static bool GetComboBoxCommitFlag(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetComboBoxCommitFlag(annotPtr);
            }
        }

        public static bool SetComboBoxCommitFlag(IntPtr annotPtr, bool flag)
        {
            lock (LockString)
            {
                return CPDFImport.SetComboBoxCommitFlag(annotPtr, flag);
            }
        }

        /// <summary>
        /// The default value is a plain string. SetTextFieldDefaultValue returns nothing.
        /// </summary>
        public static string GetTextFieldDefaultValue(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextFieldDefaultValue(annotPtr);
            }
        }

        public static void SetTextFieldDefaultValue(IntPtr annotPtr, string defaultValue)
        {
            lock (LockString)
            {
                CPDFImport.SetTextFieldDefaultValue(annotPtr, defaultValue);
            }
        }

        /// <summary>
        /// The scroll flag is a bool each way. The setter returns the native result.
        /// </summary>
        public static bool GetTextFieldScrollFlag(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextFieldScrollFlag(annotPtr);
            }
        }

        public static bool SetTextFieldScrollFlag(IntPtr annotPtr, bool flag)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextFieldScrollFlag(annotPtr, flag);
            }
        }

        /// <summary>
        /// Returns the tab index int with no matching setter in this class.
        /// </summary>
        public static int GetWidgetTabIndex(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWidgetTabIndex(annotPtr);
            }
        }

        /// <summary>
        /// Returns a new widget handle. The original handle stays valid for the caller.
        /// </summary>
        public static IntPtr CopyWidget(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.CopyWidget(annotPtr);
            }
        }

        /// <summary>
        /// Delivers the selected items through a callback pointer. Any delegate behind it must stay
        /// alive for the call.
        /// </summary>
        public static void GetListBoxSelectedItems(IntPtr annotPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetListBoxSelectedItems(annotPtr, callbackPtr);
            }
        }

        /// <summary>
        /// The native side reads index according to count, so count must not exceed index.Length.
        /// </summary>
        public static bool SetListBoxSelectedItems(IntPtr annotPtr, int[] index, int count)
        {
            lock (LockString)
            {
                return CPDFImport.SetListBoxSelectedItems(annotPtr, index, count);
            }
        }

        /// <summary>
        /// Sets the combo box by value string rather than by index.
        /// </summary>
        public static bool SetComboBoxValue(IntPtr annotPtr, string value)
        {
            lock (LockString)
            {
                return CPDFImport.SetComboBoxValue(annotPtr, value);
            }
        }

        /// <summary>
        /// Forwards to CPDFImport.InitSignature2. The other InitSignature overload, in the
        /// Signature region, takes a document handle and index, and the compiler picks between them
        /// by argument count.
        /// </summary>
        public static IntPtr InitSignature(IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.InitSignature2(annotPtr);
            }
        }

        /// <summary>
        /// Takes a SigConfig_Cpp and returns the native bool.
        /// </summary>
        public static bool UpdateApWithDigitalSigConfig(IntPtr annotPtr, SigConfig_Cpp sigConfig)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateApWithDigitalSigConfig(annotPtr, sigConfig);
            }
        }
        #endregion

        #region Import Export Annotation and Widget

        /// <summary>
        /// Takes the output path and a cache path. ImportAnnotations takes the same pair for
        /// reading.
        /// </summary>
        public static bool ExportAnnotations(IntPtr docPtr, string path, string cache_path)
        {
            lock (LockString)
            {
                return CPDFImport.ExportAnnotations(docPtr, path, cache_path);
            }
        }

        public static bool ImportAnnotations(IntPtr docPtr, string path, string cache_path)
        {
            lock (LockString)
            {
                return CPDFImport.ImportAnnotations(docPtr, path, cache_path);
            }
        }

        /// <summary>
        /// ExportWidgets takes an extra pdf_path that ImportWidgets does not, so the two signatures
        /// differ by one argument.
        /// </summary>
        public static bool ExportWidgets(IntPtr docPtr, string path, string cache_path, string pdf_path)
        {
            lock (LockString)
            {
                return CPDFImport.ExportWidgets(docPtr, path, cache_path, pdf_path);
            }
        }

        public static bool ImportWidgets(IntPtr docPtr, string path, string cache_path)
        {
            lock (LockString)
            {
                return CPDFImport.ImportWidgets(docPtr, path, cache_path);
            }
        }

        #endregion

        #region Watermark

        /// <summary>
        /// Every watermark setting goes in one call. valign and halign are ints here, while
        /// SetWatermarkVertalign and SetWatermarkHorizalign take enums, so enum values must be cast
        /// to call this. fontColor is an array, and pages is forwarded without parsing.
        /// </summary>
        public static bool AddTextWatermark(IntPtr docPtr, float rotate, float scale, float opacity,
                int valign, int halign, float voffset, float hoffset, float fontSize, float[] fontColor, string fontName, string text, string pages
                , bool isFront, bool isFullScreen, float horizontalSpacing, float verticalSpacing)
        {
            lock (LockString)
            {
                return CPDFImport.AddTextWatermark(docPtr, rotate, scale, opacity,
                valign, halign, voffset, hoffset, fontSize, fontColor, fontName, text, pages,
                isFront, isFullScreen, horizontalSpacing, verticalSpacing);
            }
        }

        /// <summary>
        /// The file-image form of the one-call watermark, with the same layout arguments as
        /// AddTextWatermark minus the font fields.
        /// </summary>
        public static bool AddImageWatermark(IntPtr docPtr, float rotate, float scale, float opacity,
                int valign, int halign, float voffset, float hoffset, string imagePath, string maskPath, string pages, bool isFront, bool isFullScreen, float horizontalSpacing, float verticalSpacing)
        {
            lock (LockString)
            {
                return CPDFImport.AddImageWatermark(docPtr, rotate, scale, opacity,
                valign, halign, voffset, hoffset, imagePath, maskPath, pages, isFront, isFullScreen, horizontalSpacing, verticalSpacing);
            }
        }

        /// <summary>
        /// Takes pixels with explicit width and height instead of a path. The array has to match
        /// those dimensions.
        /// </summary>
        public static bool AddImageWatermarkWithPixel(IntPtr docPtr, float rotate, float scale, float opacity,
                int valign, int halign, float voffset, float hoffset, byte[] imageData, int imageWidth, int imageHeight, string pages, bool isFront, bool isFullScreen, float horizontalSpacing, float verticalSpacing)
        {
            lock (LockString)
            {
                return CPDFImport.AddImageWatermarkWithPixel(docPtr, rotate, scale, opacity,
                valign, halign, voffset, hoffset, imageData, imageWidth, imageHeight, pages, isFront, isFullScreen, horizontalSpacing, verticalSpacing);
            }
        }

        /// <summary>
        /// Acts on the whole document. It takes no watermark handle and returns no result.
        /// </summary>
        public static void DeleteWatermark(IntPtr docPtr)
        {
            lock (LockString)
            {
                CPDFImport.DeleteWatermark(docPtr);
            }
        }

        // pdfWatermark
        public static IntPtr InitWatermark(IntPtr docPtr, C_Watermark_Type type)
        {
            // InitWatermark returns a watermark handle from a document handle and a
            // C_Watermark_Type. The Set, Create, Update, Clear and Release wrappers below all take
            // that handle.
            lock (LockString)
            {
                return CPDFImport.InitWatermark(docPtr, type);
            }
        }

        /// <summary>
        /// Returns a handle for an existing watermark by index. GetWatermarkCount gives the count
        /// on the same document.
        /// </summary>
        public static IntPtr InitWatermarkWithIndex(IntPtr docPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.InitWatermarkWithIndex(docPtr, index);
            }
        }

        public static void ReleaseWatermark(IntPtr watermarkPtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseWatermark(watermarkPtr);
            }
        }

        /// <summary>
        /// The scale, rotation, opacity, alignment, offset, page, front, full-screen and spacing
        /// setters return nothing, so none of them reports a failed write.
        /// </summary>
        public static void SetWatermarkScale(IntPtr watermarkPtr, float scale)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkScale(watermarkPtr, scale);
            }
        }

        public static void SetWatermarkRotation(IntPtr watermarkPtr, float rotation)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkRotation(watermarkPtr, rotation);
            }
        }

        public static void SetWatermarkOpacity(IntPtr watermarkPtr, float opacity)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkOpacity(watermarkPtr, opacity);
            }
        }

        /// <summary>
        /// Alignment here uses the C_Watermark_Vertalign and C_Watermark_Horizalign enums, unlike
        /// the int arguments of AddTextWatermark.
        /// </summary>
        public static void SetWatermarkVertalign(IntPtr watermarkPtr, C_Watermark_Vertalign valign)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkVertalign(watermarkPtr, valign);
            }
        }

        public static void SetWatermarkHorizalign(IntPtr watermarkPtr, C_Watermark_Horizalign halign)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkHorizalign(watermarkPtr, halign);
            }
        }

        public static void SetWatermarkVertOffset(IntPtr watermarkPtr, float voffset)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkVertOffset(watermarkPtr, voffset);
            }
        }

        public static void SetWatermarkHorizOffset(IntPtr watermarkPtr, float hoffset)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkHorizOffset(watermarkPtr, hoffset);
            }
        }

        public static void SetWatermarkPages(IntPtr watermarkPtr, string pages)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkPages(watermarkPtr, pages);
            }
        }

        public static void SetWatermarkIsFront(IntPtr watermarkPtr, bool isFront)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkIsFront(watermarkPtr, isFront);
            }
        }

        public static void SetWatermarkIsFullScreen(IntPtr watermarkPtr, bool isFullScreen)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkIsFullScreen(watermarkPtr, isFullScreen);
            }
        }

        public static void SetWatermarkHorizontalSpacing(IntPtr watermarkPtr, float horizontalSpacing)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkHorizontalSpacing(watermarkPtr, horizontalSpacing);
            }
        }

        public static void SetWatermarkVerticalSpacing(IntPtr watermarkPtr, float verticalSpacing)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkVerticalSpacing(watermarkPtr, verticalSpacing);
            }
        }

        /// <summary>
        /// The text, font name, size and color setters return the native bool, unlike the layout
        /// setters above.
        /// </summary>
        public static bool SetWatermarkText(IntPtr watermarkPtr, string text)
        {
            lock (LockString)
            {
                return CPDFImport.SetWatermarkText(watermarkPtr, text);
            }
        }

        public static bool SetWatermarkFontName(IntPtr watermarkPtr, string fontName)
        {
            lock (LockString)
            {
                return CPDFImport.SetWatermarkFontName(watermarkPtr, fontName);
            }
        }

        public static bool SetWatermarkFontSize(IntPtr watermarkPtr, float fontSize)
        {
            lock (LockString)
            {
                return CPDFImport.SetWatermarkFontSize(watermarkPtr, fontSize);
            }
        }

        public static bool SetWatermarkTextRGBColor(IntPtr watermarkPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                return CPDFImport.SetWatermarkTextRGBColor(watermarkPtr, r, g, b);
            }
        }

        /// <summary>
        /// Takes pixels with width and height. SetWatermarkImage takes paths plus width and height.
        /// </summary>
        public static bool SetWatermarkBitmap(IntPtr watermarkPtr, byte[] imageData, int imageWidth, int imageHeight)
        {
            lock (LockString)
            {
                return CPDFImport.SetWatermarkBitmap(watermarkPtr, imageData, imageWidth, imageHeight);
            }
        }

        public static bool SetWatermarkImage(IntPtr watermarkPtr, string imagePath, string smaskPath, int imageWidth, int imageHeight)
        {
            lock (LockString)
            {
                return CPDFImport.SetWatermarkImage(watermarkPtr, imagePath, smaskPath, imageWidth, imageHeight);
            }
        }

        /// <summary>
        /// Auto-size is a bool. SetWatermarkAutoSize returns nothing.
        /// </summary>
        public static bool GetWatermarkAutoSize(IntPtr watermarkPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWatermarkAutoSize(watermarkPtr);
            }
        }

        public static void SetWatermarkAutoSize(IntPtr watermarkPtr, bool autoSize)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkAutoSize(watermarkPtr, autoSize);
            }
        }

        /// <summary>
        /// Font size as a percentage is a float each way, separate from SetWatermarkFontSize.
        /// </summary>
        public static float GetWatermarkFontSizeWithPercentage(IntPtr watermarkPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWatermarkFontSizeWithPercentage(watermarkPtr);
            }
        }

        public static void SetWatermarkFontSizeWithPercentage(IntPtr watermarkPtr, float percentage)
        {
            lock (LockString)
            {
                CPDFImport.SetWatermarkFontSizeWithPercentage(watermarkPtr, percentage);
            }
        }

        /// <summary>
        /// CreateWatermark, UpdateWatermark and ClearWatermark each take only the handle. Only
        /// CreateWatermark reports a result.
        /// </summary>
        public static bool CreateWatermark(IntPtr watermarkPtr)
        {
            lock (LockString)
            {
                return CPDFImport.CreateWatermark(watermarkPtr);
            }
        }

        public static void ClearWatermark(IntPtr watermarkPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearWatermark(watermarkPtr);
            }
        }

        public static void UpdateWatermark(IntPtr watermarkPtr)
        {
            lock (LockString)
            {
                CPDFImport.UpdateWatermark(watermarkPtr);
            }
        }

        /// <summary>
        /// InitWatermarkWithIndex takes indexes against this count.
        /// </summary>
        public static int GetWatermarkCount(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetWatermarkCount(docPtr);
            }
        }
        #endregion

        #region Background

        /// <summary>
        /// Takes only a document handle, with no type or index, and returns a background handle
        /// that the rest of this region takes.
        /// </summary>
        public static IntPtr InitBackground(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.InitBackground(docPtr);
            }
        }

        public static void ReleaseBackground(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseBackground(backgroundPtr);
            }
        }

        /// <summary>
        /// The background type is a raw int each way, with no enum mapping here.
        /// </summary>
        public static int GetBackgroundType(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundType(backgroundPtr);
            }
        }

        public static void SetBackgroundType(IntPtr backgroundPtr, int type)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundType(backgroundPtr, type);
            }
        }

        /// <summary>
        /// Opacity, scale and rotation are floats each way. The setters return nothing.
        /// </summary>
        public static float GetBackgroundOpacity(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundOpacity(backgroundPtr);
            }
        }

        public static void SetBackgroundOpacity(IntPtr backgroundPtr, float opacity)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundOpacity(backgroundPtr, opacity);
            }
        }

        public static float GetBackgroundScale(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundScale(backgroundPtr);
            }
        }

        public static void SetBackgroundScale(IntPtr backgroundPtr, float scale)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundScale(backgroundPtr, scale);
            }
        }

        public static float GetBackgroundRotation(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundRotation(backgroundPtr);
            }
        }

        public static void SetBackgroundRotation(IntPtr backgroundPtr, float rotation)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundRotation(backgroundPtr, rotation);
            }
        }

        /// <summary>
        /// Alignment is a raw int here, unlike the enum-typed watermark alignment setters.
        /// </summary>
        public static int GetBackgroundHorizalign(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundHorizalign(backgroundPtr);
            }
        }

        public static void SetBackgroundHorizalign(IntPtr backgroundPtr, int horizalign)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundHorizalign(backgroundPtr, horizalign);
            }
        }

        public static int GetBackgroundVertalign(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundVertalign(backgroundPtr);
            }
        }

        public static void SetBackgroundVertalign(IntPtr backgroundPtr, int vertalign)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundVertalign(backgroundPtr, vertalign);
            }
        }

        /// <summary>
        /// The horizontal and vertical values are floats. Their setters return nothing.
        /// </summary>
        public static float GetBackgroundHorizvalue(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundHorizvalue(backgroundPtr);
            }
        }

        public static void SetBackgroundHorizvalue(IntPtr backgroundPtr, float horizvalue)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundHorizvalue(backgroundPtr, horizvalue);
            }
        }

        public static float GetBackgroundVertvalue(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundVertvalue(backgroundPtr);
            }
        }

        public static void SetBackgroundVertvalue(IntPtr backgroundPtr, float vertvalue)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundVertvalue(backgroundPtr, vertvalue);
            }
        }

        /// <summary>
        /// View and print permissions are bools each way, with no result from the setters.
        /// </summary>
        public static bool GetBackgroundAllowsView(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundAllowsView(backgroundPtr);
            }
        }

        public static void SetBackgroundAllowsView(IntPtr backgroundPtr, bool canView)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundAllowsView(backgroundPtr, canView);
            }
        }

        public static bool GetBackgroundAllowsPrint(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundAllowsPrint(backgroundPtr);
            }
        }

        public static void SetBackgroundAllowsPrint(IntPtr backgroundPtr, bool canPrint)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundAllowsPrint(backgroundPtr, canPrint);
            }
        }

        /// <summary>
        /// Pages is a string each way, passed without parsing.
        /// </summary>
        public static string GetBackgroundPages(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundPages(backgroundPtr);
            }
        }

        public static void SetBackgroundPages(IntPtr backgroundPtr, string pages)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundPages(backgroundPtr, pages);
            }
        }

        /// <summary>
        /// GetBackgroundImage writes to bmp_data without a length, so the caller sizes that buffer
        /// from the width and height returned here first.
        /// </summary>
        public static void GetBackgroundImageSize(IntPtr backgroundPtr, ref int width, ref int height)
        {
            lock (LockString)
            {
                CPDFImport.GetBackgroundImageSize(backgroundPtr, ref width, ref height);
            }
        }

        /// <summary>
        /// Writes into caller-allocated unmanaged memory, which must stay valid until the call
        /// returns.
        /// </summary>
        public static void GetBackgroundImage(IntPtr backgroundPtr, IntPtr bmp_data)
        {
            lock (LockString)
            {
                CPDFImport.GetBackgroundImage(backgroundPtr, bmp_data);
            }
        }

        /// <summary>
        /// Takes in-memory pixels with width, height and a C_Scale_Type. The file-path variant
        /// below takes a mask path as well.
        /// </summary>
        public static bool SetBackgroundBitmap(IntPtr backgroundPtr, byte[] imageData, int imageWidth, int imageHeight, C_Scale_Type scaleType)
        {
            lock (LockString)
            {
                return CPDFImport.SetBackgroundBitmap(backgroundPtr, imageData, imageWidth, imageHeight, scaleType);
            }
        }

        public static bool SetBackgroundImage(IntPtr backgroundPtr, string imagePath, string smaskPath, C_Scale_Type scaleType)
        {
            lock (LockString)
            {
                return CPDFImport.SetBackgroundImage(backgroundPtr, imagePath, smaskPath, scaleType);
            }
        }

        /// <summary>
        /// Returns the color as three ref floats, unlike the annotation getters that fill an array.
        /// The bool is the native result.
        /// </summary>
        public static bool GetBackgroundColor(IntPtr backgroundPtr, ref float r, ref float g, ref float b)
        {
            lock (LockString)
            {
                return CPDFImport.GetBackgroundColor(backgroundPtr, ref r, ref g, ref b);
            }
        }

        public static void SetBackgroundColor(IntPtr backgroundPtr, float r, float g, float b)
        {
            lock (LockString)
            {
                CPDFImport.SetBackgroundColor(backgroundPtr, r, g, b);
            }
        }

        /// <summary>
        /// UpdateBackground and ClearBackground take only the handle and return nothing.
        /// </summary>
        public static void UpdateBackground(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                CPDFImport.UpdateBackground(backgroundPtr);
            }
        }

        public static void ClearBackground(IntPtr backgroundPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearBackground(backgroundPtr);
            }
        }

        #endregion

        #region Image
        /// <summary>
        /// Takes a document handle, a page range string and an output path. PdfToText and
        /// ExtractImage use the same three arguments.
        /// </summary>
        public static bool PdfToImage(IntPtr docPtr, string pageRange, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.PdfToImage(docPtr, pageRange, filePath);
            }
        }

        public static bool PdfToText(IntPtr docPtr, string pageRange, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.PdfToText(docPtr, pageRange, filePath);
            }
        }
        public static bool ExtractImage(IntPtr docPtr, string pageRange, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.ExtractImage(docPtr, pageRange, filePath);
            }
        }
        #endregion

        #region Signature
        /// <summary>
        /// InitSignature with an index reads against this count on the same document.
        /// </summary>
        public static int GetSignatureCount(IntPtr docPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureCount(docPtr);
            }
        }

        /// <summary>
        /// The document-and-index overload, which forwards to CPDFImport.InitSignature. The
        /// single-argument overload in the Widget region starts from an annotation handle instead.
        /// </summary>
        public static IntPtr InitSignature(IntPtr docPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.InitSignature(docPtr, index);
            }
        }

        /// <summary>
        /// Takes the signature handle by value, so the caller's IntPtr is not changed.
        /// </summary>
        public static void ReleaseSignature(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseSignature(signaturePtr);
            }
        }

        /// <summary>
        /// Needs no document handle. The info string, password, save path, flag and is_2048 go to
        /// the native generator, and the bool is the native result.
        /// </summary>
        public static bool GeneratePKCS12Cert(string info, string password, string savePath, int flag, bool is_2048)
        {
            lock (LockString)
            {
                return CPDFImport.GeneratePKCS12Cert(info, password, savePath, flag, is_2048);
            }
        }

        /// <summary>
        /// Takes the document and signature handles, the certificate password and path, and
        /// separate loaded and save paths.
        /// </summary>
        public static bool AddSignature(IntPtr docPtr, IntPtr signaturePtr, string password, string certPath, string loadedPath, string savePath)
        {
            lock (LockString)
            {
                return CPDFImport.AddSignature(docPtr, signaturePtr, password, certPath, loadedPath, savePath);
            }
        }

        /// <summary>
        /// isRemoveAP is forwarded as a bool. Both handles are required.
        /// </summary>
        public static bool RemoveSignature(IntPtr docPtr, IntPtr signaturePtr, bool isRemoveAP)
        {
            lock (LockString)
            {
                return CPDFImport.RemoveSignature(docPtr, signaturePtr, isRemoveAP);
            }
        }

        /// <summary>
        /// Delivers the difference information through a callback pointer. Any delegate behind
        /// callbackPtr must stay referenced until the call returns.
        /// </summary>
        public static void GetSignatureDiffInfo(IntPtr signaturePtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetSignatureDiffInfo(signaturePtr, callbackPtr);
            }
        }

        public static string GetSignatureFieldName(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureFieldName(signaturePtr);
            }
        }

        /// <summary>
        /// Needs the document handle as well as the signature handle, and writes the rectangle
        /// through ref.
        /// </summary>
        public static bool GetSignatureRect(IntPtr docPtr, IntPtr signaturePtr, ref CRect rect)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureRect(docPtr, signaturePtr, ref rect);
            }
        }

        public static string GetSignatureName(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureName(signaturePtr);
            }
        }

        /// <summary>
        /// GetSignatureTime and GetPKCS7Time reach separate native routines, and each returns its
        /// own string.
        /// </summary>
        public static string GetSignatureTime(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureTime(signaturePtr);
            }
        }

        public static string GetPKCS7Time(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPKCS7Time(signaturePtr);
            }
        }

        public static string GetSignatureFilter(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureFilter(signaturePtr);
            }
        }

        public static string GetSignatureSubFilter(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureSubFilter(signaturePtr);
            }
        }

        /// <summary>
        /// The setter needs the document handle, but GetSignaturePermissions takes only the
        /// signature handle. The permission value is a raw int each way.
        /// </summary>
        public static bool SetSignaturePermissions(IntPtr docPtr, IntPtr signaturePtr, int permission)
        {
            lock (LockString)
            {
                return CPDFImport.SetSignaturePermissions(docPtr, signaturePtr, permission);
            }
        }

        public static int GetSignaturePermissions(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignaturePermissions(signaturePtr);
            }

        }

        /// <summary>
        /// Reason and location are strings. Their setters return the native bool.
        /// </summary>
        public static bool SetSignatureReason(IntPtr signaturePtr, string reason)
        {
            lock (LockString)
            {
                return CPDFImport.SetSignatureReason(signaturePtr, reason);
            }
        }

        public static string GetSignatureReason(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureReason(signaturePtr);
            }
        }

        public static bool SetSignatureLocation(IntPtr signaturePtr, string locaton)
        {
            lock (LockString)
            {
                return CPDFImport.SetSignatureLocation(signaturePtr, locaton);
            }
        }

        public static string GetSignatureLocation(IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignatureLocation(signaturePtr);
            }
        }

        /// <summary>
        /// Needs the document handle and returns the native int unchanged.
        /// </summary>
        public static int GetSignaturePageIndex(IntPtr docPtr, IntPtr signaturePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignaturePageIndex(docPtr, signaturePtr);
            }
        }

        /// <summary>
        /// Returns an int status for the timestamp check with the signer handle and a CA path. The
        /// status values are defined natively.
        /// </summary>
        public static int VerifyTimestamp(IntPtr signaturePtr, IntPtr signerPtr, string caPath)
        {
            lock (LockString)
            {
                return CPDFImport.VerifyTimestamp(signaturePtr, signerPtr, caPath);
            }
        }

        public static bool IsSameAnnotDict(IntPtr signaturePtr, IntPtr annotPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsSameAnnotDict(signaturePtr, annotPtr);
            }
        }

        /// <summary>
        /// Delivers signer handles through a callback pointer. Those handles feed VerifySigner,
        /// GetTimeStampSignature and GetSignCert.
        /// </summary>
        public static void GetSigner(IntPtr signaturePtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetSigner(signaturePtr, callbackPtr);
            }
        }

        /// <summary>
        /// Returns another signature handle derived from the signer handle.
        /// </summary>
        public static IntPtr GetTimeStampSignature(IntPtr signerPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetTimeStampSignature(signerPtr);
            }
        }

        /// <summary>
        /// VerifySigner and VerifyDocument both return raw int statuses. VerifyDocument takes the
        /// document handle instead of a signer handle.
        /// </summary>
        public static int VerifySigner(IntPtr signaturePtr, IntPtr signerPtr, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.VerifySigner(signaturePtr, signerPtr, filePath);
            }
        }

        public static int VerifyDocument(IntPtr docPtr, IntPtr signaturePtr, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.VerifyDocument(docPtr, signaturePtr, filePath);
            }
        }

        /// <summary>
        /// Returns a certificate handle from a signer. The certificate getters below take that
        /// handle as sigCertPtr.
        /// </summary>
        public static IntPtr GetSignCert(IntPtr signerPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignCert(signerPtr);
            }
        }

        /// <summary>
        /// Delivers the chain through a callback pointer. Any delegate behind it must stay alive
        /// for the call.
        /// </summary>
        public static void GetSignCertChain(IntPtr sigCertPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetSignCertChain(sigCertPtr, callbackPtr);
            }
        }

        public static int GetSignVersion(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignVersion(sigCertPtr);
            }
        }

        public static string GetSignAlgOid(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignAlgOid(sigCertPtr);
            }
        }

        /// <summary>
        /// Subject, issuer and validity date take an index that chooses which entry the native side
        /// returns.
        /// </summary>
        public static string GetSignSubject(IntPtr sigCertPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignSubject(sigCertPtr, index);
            }
        }

        public static string GetSignIssuer(IntPtr sigCertPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignIssuer(sigCertPtr, index);
            }
        }

        public static string GetSignSerialNumber(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignSerialNumber(sigCertPtr);
            }
        }

        public static string GetSignValidDate(IntPtr sigCertPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetSignValidDate(sigCertPtr, index);
            }
        }

        /// <summary>
        /// The AIA, certificate policy, CRL and OCSP URL lists all arrive through callback pointers
        /// rather than return values.
        /// </summary>
        public static void GetAuthorityInfoAccess(IntPtr sigCertPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetAuthorityInfoAccess(sigCertPtr, callbackPtr);
            }
        }

        public static string GetAuthorityKeyIdentifier(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetAuthorityKeyIdentifier(sigCertPtr);
            }
        }

        public static string GetSubjectKeyIdentifier(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSubjectKeyIdentifier(sigCertPtr);
            }
        }

        /// <summary>
        /// Key usage comes back as a raw int with no flag mapping here.
        /// </summary>
        public static int GetKeyUsage(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetKeyUsage(sigCertPtr);
            }
        }

        public static void GetCertificatePolicies(IntPtr sigCertPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetCertificatePolicies(sigCertPtr, callbackPtr);
            }
        }

        public static void GetCRLDistributionPoints(IntPtr sigCertPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetCRLDistributionPoints(sigCertPtr, callbackPtr);
            }
        }

        public static string GetBasicConstraints(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetBasicConstraints(sigCertPtr);
            }
        }

        public static string GetPublicKey(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetPublicKey(sigCertPtr);
            }
        }

        public static string GetX509Data(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetX509Data(sigCertPtr);
            }
        }

        /// <summary>
        /// The SHA-1 and MD5 digests are returned as strings in whatever form the native side
        /// produces.
        /// </summary>
        public static string GetSHA1Digest(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSHA1Digest(sigCertPtr);
            }
        }

        public static string GetMD5Digest(IntPtr sigCertPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetMD5Digest(sigCertPtr);
            }
        }

        public static void GetOCSPUrl(IntPtr sigCertPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetOCSPUrl(sigCertPtr, callbackPtr);
            }
        }

        /// <summary>
        /// len tells the native side how many bytes of responseData to read, so it must not exceed
        /// responseData.Length.
        /// </summary>
        public static int VerifyOCSPResponse(IntPtr sigCertPtr, byte[] responseData, int len)
        {
            lock (LockString)
            {
                return CPDFImport.VerifyOCSPResponse(sigCertPtr, responseData, len);
            }
        }

        /// <summary>
        /// Returns an int status, where SigCertVerify returns a bool. Both take the signature and
        /// certificate handles plus a CA path.
        /// </summary>
        public static int VerifyGetChain(IntPtr signaturePtr, IntPtr sigCertPtr, string caPath)
        {
            lock (LockString)
            {
                return CPDFImport.VerifyGetChain(signaturePtr, sigCertPtr, caPath);
            }
        }

        public static bool SigCertVerify(IntPtr signaturePtr, IntPtr sigCertPtr, string caFilePath)
        {
            lock (LockString)
            {
                return CPDFImport.SigCertVerify(signaturePtr, sigCertPtr, caFilePath);
            }
        }

        /// <summary>
        /// The output format is a raw int, with no enum mapping in this class.
        /// </summary>
        public static bool ExportToFilePath(IntPtr sigCertPtr, string filePath, int format)
        {
            lock (LockString)
            {
                return CPDFImport.ExportToFilePath(sigCertPtr, filePath, format);
            }
        }

        /// <summary>
        /// CertPathInPath and IsExistsAtPath both return strings, not bools.
        /// </summary>
        public static string CertPathInPath(IntPtr sigCertPtr, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.CertPathInPath(sigCertPtr, filePath);
            }
        }

        public static string IsExistsAtPath(IntPtr sigCertPtr, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.IsExistsAtPath(sigCertPtr, filePath);
            }
        }

        /// <summary>
        /// Needs no document or signature handle. It returns a certificate handle built from a
        /// PKCS12 file and password.
        /// </summary>
        public static IntPtr GetX509ByPKCS12Cert(string p12_path, string password)
        {
            lock (LockString)
            {
                return CPDFImport.GetX509ByPKCS12Cert(p12_path, password);
            }
        }

        public static bool CheckPKCS12Password(string p12_path, string password)
        {
            lock (LockString)
            {
                return CPDFImport.CheckPKCS12Password(p12_path, password);
            }
        }
        #endregion

        #region PDFDocumentCompress

        /// <summary>
        /// Takes the image quality and a raw function pointer. If that pointer comes from a managed
        /// delegate, the delegate must stay referenced for as long as compression may call it.
        /// </summary>
        public static IntPtr CompressFile_Init(float imageQuality, IntPtr GetPageIndexPtr)
        {
            lock (LockString)
            {
                return CPDFImport.CompressFile_Init(imageQuality, GetPageIndexPtr);
            }
        }

        /// <summary>
        /// Forwards to CPDFImport.CompressFile_Start2 and holds the lock for the whole compression.
        /// Callbacks made during the run execute under the lock, and every other locking wrapper
        /// waits until it returns.
        /// </summary>
        public static bool CompressFile_Start(IntPtr docPtr, IntPtr compressOptPtr, string savePath)
        {
            lock (LockString)
            {
                return CPDFImport.CompressFile_Start2(docPtr, compressOptPtr, savePath);
            }
        }

        /// <summary>
        /// Does not take the lock. Because CompressFile_Start holds the lock for its whole run, a
        /// cancel that locked would wait until compression had already finished.
        /// </summary>
        public static void CompressFile_Cancel(IntPtr compressOptPtr)
        {
            CPDFImport.CompressFile_Cancel(compressOptPtr);
        }

        #endregion

        #region Header And Bates

        /// <summary>
        /// Takes an array of C_CTTextData entries, a margin array, a page string and a start page.
        /// The array attribute here does not change how CPDFImport marshals the call.
        /// </summary>
        public static void AddHeaderFooter(IntPtr docPtr, [MarshalAs(UnmanagedType.LPArray)] C_CTTextData[] textData, float[] margin, string pages, int startPage)
        {
            lock (LockString)
            {
                CPDFImport.AddHeaderFooter(docPtr, textData, margin, pages, startPage);
            }
        }

        /// <summary>
        /// DeleteHeaderFooter and DeleteBates act on the whole document and return nothing.
        /// </summary>
        public static void DeleteHeaderFooter(IntPtr docPtr)
        {
            lock (LockString)
            {
                CPDFImport.DeleteHeaderFooter(docPtr);
            }
        }

        /// <summary>
        /// Same arguments as AddHeaderFooter except the start page.
        /// </summary>
        public static void AddBates(IntPtr docPtr, [MarshalAs(UnmanagedType.LPArray)] C_CTTextData[] textData, float[] margin, string pages)
        {
            lock (LockString)
            {
                CPDFImport.AddBates(docPtr, textData, margin, pages);
            }
        }

        public static void DeleteBates(IntPtr docPtr)
        {
            lock (LockString)
            {
                CPDFImport.DeleteBates(docPtr);
            }
        }

        //PDFHeaderFooter
        public static IntPtr InitHeaderFooter(IntPtr docPtr)
        {
            // InitHeaderFooter returns a handle from a document handle. The text, font, color,
            // margin, offset and page wrappers below take it, and UpdateHeaderFooter,
            // ClearHeaderFooter and ReleaseHeaderFooter end its use.
            lock (LockString)
            {
                return CPDFImport.InitHeaderFooter(docPtr);
            }
        }

        public static void ReleaseHeaderFooter(IntPtr headerFooterPtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseHeaderFooter(headerFooterPtr);
            }
        }

        /// <summary>
        /// The text, font name, font size and font color wrappers each take an index that chooses
        /// which entry the native side reads or writes.
        /// </summary>
        public static string GetHeaderFooterText(IntPtr headerFooterPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetHeaderFooterText(headerFooterPtr, index);
            }
        }

        public static void SetHeaderFooterText(IntPtr headerFooterPtr, int index, string text)
        {
            lock (LockString)
            {
                CPDFImport.SetHeaderFooterText(headerFooterPtr, index, text);
            }
        }

        public static string GetHeaderFooterFontName(IntPtr headerFooterPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetHeaderFooterFontName(headerFooterPtr, index);
            }
        }

        public static void SetHeaderFooterFontName(IntPtr headerFooterPtr, int index, string fontName)
        {
            lock (LockString)
            {
                CPDFImport.SetHeaderFooterFontName(headerFooterPtr, index, fontName);
            }
        }

        public static float GetHeaderFooterFontSize(IntPtr headerFooterPtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetHeaderFooterFontSize(headerFooterPtr, index);
            }
        }

        public static void SetHeaderFooterFontSize(IntPtr headerFooterPtr, int index, float fontSize)
        {
            lock (LockString)
            {
                CPDFImport.SetHeaderFooterFontSize(headerFooterPtr, index, fontSize);
            }
        }

        /// <summary>
        /// Color moves through caller-allocated float arrays in both directions, and neither call
        /// returns a result.
        /// </summary>
        public static void GetHeaderFooterFontColor(IntPtr headerFooterPtr, int index, float[] color)
        {
            lock (LockString)
            {
                CPDFImport.GetHeaderFooterFontColor(headerFooterPtr, index, color);
            }
        }

        public static void SetHeaderFooterFontColor(IntPtr headerFooterPtr, int index, float[] color)
        {
            lock (LockString)
            {
                CPDFImport.SetHeaderFooterFontColor(headerFooterPtr, index, color);
            }
        }

        /// <summary>
        /// Margins use one float array for both get and set. The caller allocates it for the
        /// getter.
        /// </summary>
        public static void GetHeaderFooterMargin(IntPtr headerFooterPtr, float[] margin)
        {
            lock (LockString)
            {
                CPDFImport.GetHeaderFooterMargin(headerFooterPtr, margin);
            }
        }

        public static void SetHeaderFooterMargin(IntPtr headerFooterPtr, float[] margin)
        {
            lock (LockString)
            {
                CPDFImport.SetHeaderFooterMargin(headerFooterPtr, margin);
            }
        }

        /// <summary>
        /// The page offset is an int each way. The setter returns nothing.
        /// </summary>
        public static int GetHeaderFooterPageOffset(IntPtr headerFooterPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetHeaderFooterPageOffset(headerFooterPtr);
            }
        }

        public static void SetHeaderFooterPageOffset(IntPtr headerFooterPtr, int pageOffset)
        {
            lock (LockString)
            {
                CPDFImport.SetHeaderFooterPageOffset(headerFooterPtr, pageOffset);
            }
        }

        public static string GetHeaderFooterPages(IntPtr headerFooterPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetHeaderFooterPages(headerFooterPtr);
            }
        }

        public static void SetHeaderFooterPages(IntPtr headerFooterPtr, string pages)
        {
            lock (LockString)
            {
                CPDFImport.SetHeaderFooterPages(headerFooterPtr, pages);
            }
        }

        /// <summary>
        /// Takes only the handle and returns nothing, so errors during the update are not visible
        /// here.
        /// </summary>
        public static void UpdateHeaderFooter(IntPtr headerFooterPtr)
        {
            lock (LockString)
            {
                CPDFImport.UpdateHeaderFooter(headerFooterPtr);
            }
        }

        public static void ClearHeaderFooter(IntPtr headerFooterPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearHeaderFooter(headerFooterPtr);
            }
        }

        //PDFBates
        public static IntPtr InitBates(IntPtr docPtr)
        {
            // InitBates returns a handle from a document handle. UpdateBates, ClearBates and
            // ReleaseBates take it.
            lock (LockString)
            {
                return CPDFImport.InitBates(docPtr);
            }
        }

        public static void ReleaseBates(IntPtr batesPtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseBates(batesPtr);
            }
        }

        public static void UpdateBates(IntPtr batesPtr)
        {
            lock (LockString)
            {
                CPDFImport.UpdateBates(batesPtr);
            }
        }

        public static void ClearBates(IntPtr batesPtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearBates(batesPtr);
            }
        }

        #endregion

        #region Edit

        //EditPage
        public static IntPtr InitEditPage(IntPtr pagePtr)
        {
            // InitEditPage returns an edit-page handle from a page handle. The Edit wrappers take
            // that handle as editPagePtr, and the edit-area handles they return as editAreaPtr.
            lock (LockString)
            {
                return CPDFImport.InitEditPage(pagePtr);
            }
        }

        public static void ClearEditPage(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                CPDFImport.ClearEditPage(editPagePtr);
            }
        }

        /// <summary>
        /// Stores a raw callback pointer on the native side. If it comes from a managed delegate,
        /// that delegate must stay referenced for as long as the edit page may call it.
        /// </summary>
        public static void SetEditPageCallback(IntPtr editPagePtr, IntPtr callback)
        {
            lock (LockString)
            {
                CPDFImport.SetEditPageCallback(editPagePtr, callback);
            }
        }

        /// <summary>
        /// BeginEdit and EndEdit are separate lock acquisitions, so the lock is not held between
        /// them and other threads can call in during an edit.
        /// </summary>
        public static void BeginEdit(IntPtr editPagePtr, int type)
        {
            lock (LockString)
            {
                CPDFImport.BeginEdit(editPagePtr, type);
            }
        }

        public static void EndEdit(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                CPDFImport.EndEdit(editPagePtr);
            }
        }

        /// <summary>
        /// Returns the native bool after EndEdit. It takes only the edit-page handle.
        /// </summary>
        public static bool DoSomethingAfterEnd(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.DoSomethingAfterEnd(editPagePtr);
            }
        }

        public static bool CanRedo(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.CanRedo(editPagePtr);
            }
        }

        public static bool CanUndo(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.CanUndo(editPagePtr);
            }
        }

        /// <summary>
        /// Redo and Undo each return an IntPtr and write a character place through ref. CanRedo and
        /// CanUndo are separate calls, so another thread's edit can change the answer before these
        /// run.
        /// </summary>
        public static IntPtr Redo(IntPtr editPagePtr, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.Redo(editPagePtr, ref place);
            }
        }

        public static IntPtr Undo(IntPtr editPagePtr, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.Undo(editPagePtr, ref place);
            }
        }

        /// <summary>
        /// GetEditArea takes indexes against this count. Removing areas between the two calls makes
        /// the count stale.
        /// </summary>
        public static int GetEditAreaCount(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetEditAreaCount(editPagePtr);
            }
        }

        public static IntPtr GetEditArea(IntPtr editPagePtr, int index)
        {
            lock (LockString)
            {
                return CPDFImport.GetEditArea(editPagePtr, index);
            }
        }

        /// <summary>
        /// addUndo defaults to true here and in the other Edit wrappers that take it, so callers
        /// that leave it out pass true.
        /// </summary>
        public static void RemoveEditArea(IntPtr editPagePtr, IntPtr editAreaPtr, bool addUndo = true)
        {
            lock (LockString)
            {
                CPDFImport.RemoveEditArea(editPagePtr, editAreaPtr, addUndo);
            }
        }

        /// <summary>
        /// Removes by index rather than by handle, with the same addUndo default.
        /// </summary>
        public static void RemoveEditAreaByIndex(IntPtr editPagePtr, int index, bool addUndo = true)
        {
            lock (LockString)
            {
                CPDFImport.RemoveEditAreaByIndex(editPagePtr, index, addUndo);
            }
        }

        /// <summary>
        /// Takes the page and edit-page handles, a rectangle, font name, size, color array,
        /// transparency, bold, italic and a TextAlignType, and returns the new area handle.
        /// </summary>
        public static IntPtr CreateNewTextArea(IntPtr pagePtr, IntPtr editPagePtr, CRect rect, string fontName, float fontSize, float[] color, float transparency, bool isBold, bool isItalic, TextAlignType alignType, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.CreateNewTextArea(pagePtr, editPagePtr, rect, fontName, fontSize, color, transparency, isBold, isItalic, alignType, addUndo);
            }
        }

        /// <summary>
        /// Takes in-memory pixels with width and height. CreateNewImageArea2 takes a file path and
        /// mask path instead.
        /// </summary>
        public static IntPtr CreateNewImageArea(IntPtr pagePtr, IntPtr editPagePtr, CRect rect, byte[] imageData, int imageWidth, int imageHeight, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.CreateNewImageArea(pagePtr, editPagePtr, rect, imageData, imageWidth, imageHeight, addUndo);
            }
        }

        public static IntPtr CreateNewImageArea2(IntPtr pagePtr, IntPtr editPagePtr, CRect rect, string filePath, string smaskPath, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.CreateNewImageArea2(pagePtr, editPagePtr, rect, filePath, smaskPath, addUndo);
            }
        }

        /// <summary>
        /// Returns an info handle. PasteArea and GetCopyAreaContent take that handle, and
        /// DestroyAreaInfo takes it last.
        /// </summary>
        public static IntPtr CopyArea(IntPtr editPagePtr, IntPtr editAreaPtr)
        {
            lock (LockString)
            {
                return CPDFImport.CopyArea(editPagePtr, editAreaPtr);
            }
        }

        /// <summary>
        /// Pastes the copied info at a point on the given page and returns the new area handle.
        /// </summary>
        public static IntPtr PasteArea(IntPtr pagePtr, IntPtr editPagePtr, IntPtr infoPtr, CPoint point, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.PasteArea(pagePtr, editPagePtr, infoPtr, point, addUndo);
            }
        }

        public static string GetCopyAreaContent(IntPtr editPagePtr, IntPtr infoPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetCopyAreaContent(editPagePtr, infoPtr);
            }
        }

        /// <summary>
        /// Takes the edit-page handle along with the info handle from CopyArea.
        /// </summary>
        public static void DestroyAreaInfo(IntPtr editPagePtr, IntPtr infoPtr)
        {
            lock (LockString)
            {
                CPDFImport.DestroyAreaInfo(editPagePtr, infoPtr);
            }
        }

        /// <summary>
        /// IsTextArea and IsImageArea are separate native predicates, each taking only the area
        /// handle.
        /// </summary>
        public static bool IsTextArea(IntPtr editAreaPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsTextArea(editAreaPtr);
            }
        }

        public static bool IsImageArea(IntPtr editAreaPtr)
        {
            lock (LockString)
            {
                return CPDFImport.IsImageArea(editAreaPtr);
            }
        }

        /// <summary>
        /// The frame getter writes through ref. SetFrame needs the page handle as well and accepts
        /// addUndo.
        /// </summary>
        public static void GetFrame(IntPtr pagePtr, IntPtr editAreaPtr, ref CRect rect)
        {
            lock (LockString)
            {
                CPDFImport.GetFrame(pagePtr, editAreaPtr, ref rect);
            }
        }

        public static void SetFrame(IntPtr pagePtr, IntPtr editAreaPtr, CRect rect, bool addUndo = true)
        {
            lock (LockString)
            {
                CPDFImport.SetFrame(pagePtr, editAreaPtr, rect, addUndo);
            }
        }

        /// <summary>
        /// Writes the first and last character places of the area through two ref arguments.
        /// </summary>
        public static bool GetBeginAndEndCharPlace(IntPtr editAreaPtr, ref EditCharPlace_Cpp beginPlace, ref EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.GetBeginAndEndCharPlace(editAreaPtr, ref beginPlace, ref endPlace);
            }
        }

        /// <summary>
        /// The Prev, Next, Up and Down navigation wrappers take the starting place and write the
        /// result through ref place. The bool is the native result.
        /// </summary>
        public static bool GetPrevCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp prevPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetPrevCharPlace(editAreaPtr, prevPlace, ref place);
            }
        }

        public static bool GetNextCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp nextPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetNextCharPlace(editAreaPtr, nextPlace, ref place);
            }
        }

        public static bool GetUpCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp upPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetUpCharPlace(editAreaPtr, upPlace, ref place);
            }
        }

        public static bool GetDownCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp downPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetDownCharPlace(editAreaPtr, downPlace, ref place);
            }
        }

        /// <summary>
        /// Writes the place under the point through ref and returns a bool.
        /// </summary>
        public static bool SelectCharItemAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint point, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.SelectCharItemAtPos(pagePtr, editAreaPtr, point, ref place);
            }
        }

        /// <summary>
        /// Writes the start and end places for a drag between two points.
        /// </summary>
        public static bool SelectCharsRangeAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint startPoint, CPoint endPoint, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.SelectCharsRangeAtPos(pagePtr, editAreaPtr, startPoint, endPoint, ref startPlace, ref endPlace);
            }
        }

        /// <summary>
        /// Both places are ref, so the call can change the caller's start and end.
        /// </summary>
        public static bool RefreshRange(IntPtr editAreaPtr, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.RefreshRange(editAreaPtr, ref startPlace, ref endPlace);
            }
        }

        /// <summary>
        /// GetSelectLineRects fills arrayPtr with no length, so it is sized from this count for the
        /// same pair of places.
        /// </summary>
        public static int GetSelectLineRectsCounts(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.GetSelectLineRectsCounts(editAreaPtr, startPlace, endPlace);
            }
        }

        public static bool GetSelectLineRects(IntPtr pagePtr, IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, IntPtr arrayPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetSelectLineRects(pagePtr, editAreaPtr, startPlace, endPlace, arrayPtr);
            }
        }

        /// <summary>
        /// Writes the word rectangle and its start and end places through ref in one call.
        /// </summary>
        public static bool GetRectForWordAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint cursorPosition, ref CRect rect, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.GetRectForWordAtPos(pagePtr, editAreaPtr, cursorPosition, ref rect, ref startPlace, ref endPlace);
            }
        }

        public static bool GetRectForLineAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint cursorPosition, ref CRect rect, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.GetRectForLineAtPos(pagePtr, editAreaPtr, cursorPosition, ref rect, ref startPlace, ref endPlace);
            }
        }

        /// <summary>
        /// Like the word and line variants but without a rectangle. Only the start and end places
        /// come back.
        /// </summary>
        public static bool GetSectionAtPos(IntPtr pagePtr, IntPtr editAreaPtr, CPoint cursorPosition, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.GetSectionAtPos(pagePtr, editAreaPtr, cursorPosition, ref startPlace, ref endPlace);
            }
        }

        /// <summary>
        /// Returns the text between two places as a string.
        /// </summary>
        public static string GetTextByRange(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextByRange(editAreaPtr, startPlace, endPlace);
            }
        }

        /// <summary>
        /// BackSpaceChar, DeleteChar and DeleteChars write the caret place after the change through
        /// ref place, so the caller should continue from that value.
        /// </summary>
        public static bool BackSpaceChar(IntPtr editAreaPtr, EditCharPlace_Cpp backPlace, ref EditCharPlace_Cpp place, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.BackSpaceChar(editAreaPtr, backPlace, ref place, addUndo);
            }
        }

        public static bool DeleteChar(IntPtr editAreaPtr, EditCharPlace_Cpp delPlace, ref EditCharPlace_Cpp place, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.DeleteChar(editAreaPtr, delPlace, ref place, addUndo);
            }
        }

        public static bool DeleteChars(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, ref EditCharPlace_Cpp place, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.DeleteChars(editAreaPtr, startPlace, endPlace, ref place, addUndo);
            }
        }

        /// <summary>
        /// The line, section and word navigation wrappers all take the current place by value and
        /// write the result through ref.
        /// </summary>
        public static bool GetLineBeginCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetLineBeginCharPlace(editAreaPtr, currentPlace, ref place);
            }
        }

        public static bool GetLineEndCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetLineEndCharPlace(editAreaPtr, currentPlace, ref place);
            }
        }

        public static bool GetSectionBeginCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetSectionBeginCharPlace(editAreaPtr, currentPlace, ref place);
            }
        }

        public static bool GetSectionEndCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetSectionEndCharPlace(editAreaPtr, currentPlace, ref place);
            }
        }

        public static bool GetNextWordCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetNextWordCharPlace(editAreaPtr, currentPlace, ref place);
            }
        }

        public static bool GetPreWordCharPlace(IntPtr editAreaPtr, EditCharPlace_Cpp currentPlace, ref EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetPreWordCharPlace(editAreaPtr, currentPlace, ref place);
            }
        }

        /// <summary>
        /// fontColor is an int array here, while the annotation and text-area creation wrappers use
        /// float arrays. The other style values come back through ref.
        /// </summary>
        public static bool GetTextStyle(IntPtr editAreaPtr, EditCharPlace_Cpp place, ref float fontSize, int[] fontColor, ref float transparency, ref bool isBold, ref bool isItalic)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextStyle(editAreaPtr, place, ref fontSize, fontColor, ref transparency, ref isBold, ref isItalic);
            }
        }

        /// <summary>
        /// Writes the low and high caret points through ref, using the page handle for coordinates.
        /// </summary>
        public static bool GetTextCursorPoints(IntPtr pagePtr, IntPtr editAreaPtr, EditCharPlace_Cpp place, ref CPoint lowPoint, ref CPoint highPoint)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextCursorPoints(pagePtr, editAreaPtr, place, ref lowPoint, ref highPoint);
            }
        }

        /// <summary>
        /// autoBlock is forwarded as a bool with addUndo.
        /// </summary>
        public static bool SetCharsFontSize(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, float fontSize, bool autoBlock, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetCharsFontSize(editAreaPtr, startPlace, endPlace, fontSize, autoBlock, addUndo);
            }
        }

        /// <summary>
        /// Color is an int array, matching GetTextStyle.
        /// </summary>
        public static bool SetCharsFontColor(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, int[] color, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetCharsFontColor(editAreaPtr, startPlace, endPlace, color, addUndo);
            }
        }

        public static bool SetCharsFontTransparency(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, float transparency, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetCharsFontTransparency(editAreaPtr, startPlace, endPlace, transparency, addUndo);
            }
        }

        /// <summary>
        /// Takes a CPDFEditTextRenderingMode for the range.
        /// </summary>
        public static bool SetCharsFontRederingMode(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, CPDFEditTextRenderingMode renderMode, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetCharsFontRederingMode(editAreaPtr, startPlace, endPlace, renderMode, addUndo);
            }
        }

        /// <summary>
        /// Bold has separate set, query and clear wrappers. The query takes no addUndo because it
        /// changes nothing.
        /// </summary>
        public static bool SetCharsFontBold(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetCharsFontBold(editAreaPtr, startPlace, endPlace, addUndo);
            }
        }

        public static bool IsCharsFontBold(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.IsCharsFontBold(editAreaPtr, startPlace, endPlace);
            }
        }

        public static bool ClearCharsFontBold(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.ClearCharsFontBold(editAreaPtr, startPlace, endPlace, addUndo);
            }
        }

        /// <summary>
        /// Italic follows the same set, query and clear pattern as bold.
        /// </summary>
        public static bool SetCharsFontItalic(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetCharsFontItalic(editAreaPtr, startPlace, endPlace, addUndo);
            }
        }

        public static bool IsCharsFontItalic(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace)
        {
            lock (LockString)
            {
                return CPDFImport.IsCharsFontItalic(editAreaPtr, startPlace, endPlace);
            }
        }

        public static bool ClearCharsFontItalic(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.ClearCharsFontItalic(editAreaPtr, startPlace, endPlace, addUndo);
            }
        }

        /// <summary>
        /// Applies a font by name to the range and returns the native bool.
        /// </summary>
        public static bool SetFontFromNativeTrueTypeFont(IntPtr editAreaPtr, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, string fontName, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetFontFromNativeTrueTypeFont(editAreaPtr, startPlace, endPlace, fontName, addUndo);
            }
        }

        /// <summary>
        /// GetNativeTrueTypeFont takes an edit-area handle, while GetNativeTrueTypeFont2 takes an
        /// edit-page handle. Both deliver results through a callback pointer.
        /// </summary>
        public static bool GetNativeTrueTypeFont(IntPtr editAreaPtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetNativeTrueTypeFont(editAreaPtr, callbackPtr);
            }
        }

        public static bool GetNativeTrueTypeFont2(IntPtr editPagePtr, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetNativeTrueTypeFont2(editPagePtr, callbackPtr);
            }
        }

        /// <summary>
        /// Returns a raw IntPtr instead of a marshaled string, so the caller reads the text itself.
        /// DeleteCharsPtr, below, takes such a pointer.
        /// </summary>
        public static IntPtr GetBaseFontName(IntPtr editAreaPtr, EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetBaseFontName(editAreaPtr, place);
            }
        }

        public static void DeleteCharsPtr(IntPtr ptr)
        {
            lock (LockString)
            {
                CPDFImport.DeleteCharsPtr(ptr);
            }
        }

        /// <summary>
        /// Inserts text at insertPlace and writes the place after the insertion through ref place.
        /// </summary>
        public static bool InsertText(IntPtr editAreaPtr, EditCharPlace_Cpp insertPlace, string text, ref EditCharPlace_Cpp place, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.InsertText(editAreaPtr, insertPlace, text, ref place, addUndo);
            }
        }

        /// <summary>
        /// Block, section and range alignment take a raw int alignType, unlike the TextAlignType
        /// used by CreateNewTextArea.
        /// </summary>
        public static bool SetTextAligningBlock(IntPtr editAreaPtr, int alignType, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextAligningBlock(editAreaPtr, alignType, addUndo);
            }
        }

        public static bool SetTextAligningSection(IntPtr editAreaPtr, int alignType, EditCharPlace_Cpp place, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextAligningSection(editAreaPtr, alignType, place, addUndo);
            }
        }

        public static bool SetTextAligningRange(IntPtr editAreaPtr, int alignType, EditCharPlace_Cpp startPlace, EditCharPlace_Cpp endPlace, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetTextAligningRange(editAreaPtr, alignType, startPlace, endPlace, addUndo);
            }
        }

        /// <summary>
        /// Returns the alignment as a raw int for the section containing place.
        /// </summary>
        public static int GetTextSectionAlignType(IntPtr editAreaPtr, EditCharPlace_Cpp place)
        {
            lock (LockString)
            {
                return CPDFImport.GetTextSectionAlignType(editAreaPtr, place);
            }
        }

        /// <summary>
        /// Start and end places are ref, so the call can change the caller's bounds.
        /// </summary>
        public static bool ReplaceText(IntPtr editAreaPtr, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace, string replaceText, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.ReplaceText(editAreaPtr, ref startPlace, ref endPlace, replaceText, addUndo);
            }
        }

        /// <summary>
        /// After TextEditFindStart, read GetFindSelectionsCount, fetch each selection by index,
        /// then call TextEditFindClose. Each step is a separate lock acquisition.
        /// </summary>
        public static void TextEditFindStart(IntPtr editPagePtr, string text, C_Search_Options searchOptions)
        {
            lock (LockString)
            {
                CPDFImport.TextEditFindStart(editPagePtr, text, searchOptions);
            }
        }

        public static int GetFindSelectionsCount(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetFindSelectionsCount(editPagePtr);
            }
        }

        /// <summary>
        /// Writes the matching area handle, its start and end places and a CRange through ref, and
        /// also takes a callback pointer for additional results.
        /// </summary>
        public static void GetFindSelection(IntPtr pagePtr, IntPtr editPagePtr, int index, ref IntPtr editAreaPtr, ref EditCharPlace_Cpp startPlace, ref EditCharPlace_Cpp endPlace, ref CRange range, IntPtr callbackPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetFindSelection(pagePtr, editPagePtr, index, ref editAreaPtr, ref startPlace, ref endPlace, ref range, callbackPtr);
            }
        }

        public static void TextEditFindClose(IntPtr editPagePtr)
        {
            lock (LockString)
            {
                CPDFImport.TextEditFindClose(editPagePtr);
            }
        }

        /// <summary>
        /// TransformImage and ScaleImage each take an x and y float for an image area, plus
        /// addUndo.
        /// </summary>
        public static bool TransformImage(IntPtr editAreaPtr, float x, float y, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.TransformImage(editAreaPtr, x, y, addUndo);
            }
        }

        public static bool ScaleImage(IntPtr editAreaPtr, float x, float y, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.ScaleImage(editAreaPtr, x, y, addUndo);
            }
        }

        /// <summary>
        /// Returns the rotation int. RotateImage takes an angle int and addUndo.
        /// </summary>
        public static int GetImageRotate(IntPtr editAreaPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetImageRotate(editAreaPtr);
            }
        }

        public static bool RotateImage(IntPtr editAreaPtr, int angle, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.RotateImage(editAreaPtr, angle, addUndo);
            }
        }

        /// <summary>
        /// The horizontal and vertical mirror wrappers take only the area handle and addUndo.
        /// </summary>
        public static bool HorizontalMirrorImage(IntPtr editAreaPtr, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.HorizontalMirrorImage(editAreaPtr, addUndo);
            }
        }

        public static bool VerticalMirrorImage(IntPtr editAreaPtr, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.VerticalMirrorImage(editAreaPtr, addUndo);
            }
        }

        /// <summary>
        /// CutWithRect and SetClipRect take a page handle and a rectangle. GetClipRect writes the
        /// current clip through ref.
        /// </summary>
        public static bool CutWithRect(IntPtr pagePtr, IntPtr editAreaPtr, CRect rect, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.CutWithRect(pagePtr, editAreaPtr, rect, addUndo);
            }
        }

        public static bool GetClipRect(IntPtr pagePtr, IntPtr editAreaPtr, ref CRect rect)
        {
            lock (LockString)
            {
                return CPDFImport.GetClipRect(pagePtr, editAreaPtr, ref rect);
            }
        }

        public static bool SetClipRect(IntPtr pagePtr, IntPtr editAreaPtr, CRect rect, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetClipRect(pagePtr, editAreaPtr, rect, addUndo);
            }
        }

        /// <summary>
        /// Transparency is a float each way. The setter accepts addUndo.
        /// </summary>
        public static float GetImageTransparency(IntPtr editAreaPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetImageTransparency(editAreaPtr);
            }
        }

        public static bool SetImageTransparency(IntPtr editAreaPtr, float transparency, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.SetImageTransparency(editAreaPtr, transparency, addUndo);
            }
        }

        /// <summary>
        /// GetImageAreaData takes no length, so the caller sizes bmp_data from the width, height
        /// and stride reported here before filling.
        /// </summary>
        public static bool GetImageAreaSize(IntPtr editAreaPtr, ref int width, ref int height, ref int stride)
        {
            lock (LockString)
            {
                return CPDFImport.GetImageAreaSize(editAreaPtr, ref width, ref height, ref stride);
            }
        }

        public static bool GetImageAreaData(IntPtr editAreaPtr, IntPtr bmp_data)
        {
            lock (LockString)
            {
                return CPDFImport.GetImageAreaData(editAreaPtr, bmp_data);
            }
        }

        /// <summary>
        /// The three extract wrappers write image files to a path. ExtractThumbImage also takes a
        /// target width and height.
        /// </summary>
        public static bool ExtractImageArea(IntPtr editAreaPtr, string path)
        {
            lock (LockString)
            {
                return CPDFImport.ExtractImageArea(editAreaPtr, path);
            }
        }

        public static bool ExtractOriginalImage(IntPtr editAreaPtr, string path)
        {
            lock (LockString)
            {
                return CPDFImport.ExtractOriginalImage(editAreaPtr, path);
            }
        }

        public static bool ExtractThumbImage(IntPtr editAreaPtr, string path, float width, float height)
        {
            lock (LockString)
            {
                return CPDFImport.ExtractThumbImage(editAreaPtr, path, width, height);
            }
        }

        /// <summary>
        /// Replaces the area with in-memory pixels and returns a handle. ReplaceImageArea2 takes a
        /// file path and mask path instead.
        /// </summary>
        public static IntPtr ReplaceImageArea(IntPtr pagePtr, IntPtr editPagePtr, IntPtr editAreaPtr, CRect rect, byte[] imageData, int imageWidth, int imageHeight, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.ReplaceImageArea(pagePtr, editPagePtr, editAreaPtr, rect, imageData, imageWidth, imageHeight, addUndo);
            }
        }

        public static IntPtr ReplaceImageArea2(IntPtr pagePtr, IntPtr editPagePtr, IntPtr editAreaPtr, CRect rect, string filePath, string smaskPath, bool addUndo = true)
        {
            lock (LockString)
            {
                return CPDFImport.ReplaceImageArea2(pagePtr, editPagePtr, editAreaPtr, rect, filePath, smaskPath, addUndo);
            }
        }

        #endregion
        #region Compare

        // Compare Drawing
        public static IntPtr InitCompareDrawing(IntPtr docComparePtr, IntPtr docComparedPtr)
        {
            // InitCompareDrawing takes two document handles and returns a drawing-compare handle.
            // InitCompareDrawing2 adds a page range for each document.
            lock (LockString)
            {
                return CPDFImport.InitCompareDrawing(docComparePtr, docComparedPtr);
            }
        }

        public static IntPtr InitCompareDrawing2(IntPtr docComparePtr, IntPtr docComparedPtr, string pageRangeCompare, string pageRangeCompared)
        {
            lock (LockString)
            {
                return CPDFImport.InitCompareDrawing2(docComparePtr, docComparedPtr, pageRangeCompare, pageRangeCompared);
            }
        }

        public static void ReleaseCompareDrawing(IntPtr compareDrawingPtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseCompareDrawing(compareDrawingPtr);
            }
        }

        /// <summary>
        /// Runs the comparison on the handle. GetDocGenerate then returns a document handle for the
        /// result.
        /// </summary>
        public static void CompareContent(IntPtr compareDrawingPtr)
        {
            lock (LockString)
            {
                CPDFImport.CompareContent(compareDrawingPtr);
            }
        }

        /// <summary>
        /// The compare and compared colors are int arrays. The stroke and fill alpha setters take
        /// floats.
        /// </summary>
        public static bool SetColorCompare(IntPtr compareDrawingPtr, int[] color)
        {
            lock (LockString)
            {
                return CPDFImport.SetColorCompare(compareDrawingPtr, color);
            }
        }

        public static bool SetColorCompared(IntPtr compareDrawingPtr, int[] color)
        {
            lock (LockString)
            {
                return CPDFImport.SetColorCompared(compareDrawingPtr, color);
            }
        }

        public static bool SetStrokeAlphaCompare(IntPtr compareDrawingPtr, float strokAlpha)
        {
            lock (LockString)
            {
                return CPDFImport.SetStrokeAlphaCompare(compareDrawingPtr, strokAlpha);
            }
        }

        public static bool SetStrokeAlphaCompared(IntPtr compareDrawingPtr, float strokAlpha)
        {
            lock (LockString)
            {
                return CPDFImport.SetStrokeAlphaCompared(compareDrawingPtr, strokAlpha);
            }
        }

        public static bool SetFillAlphaCompare(IntPtr compareDrawingPtr, float fillAlpha)
        {
            lock (LockString)
            {
                return CPDFImport.SetFillAlphaCompare(compareDrawingPtr, fillAlpha);
            }
        }

        public static bool SetFillAlphaCompared(IntPtr compareDrawingPtr, float fillAlpha)
        {
            lock (LockString)
            {
                return CPDFImport.SetFillAlphaCompared(compareDrawingPtr, fillAlpha);
            }
        }

        /// <summary>
        /// SetNoFill takes a bool. SetBlendMode names GalleFen.Compare in full because that
        /// namespace is not among the using directives.
        /// </summary>
        public static bool SetNoFill(IntPtr compareDrawingPtr, bool bNoFill)
        {
            lock (LockString)
            {
                return CPDFImport.SetNoFill(compareDrawingPtr, bNoFill);
            }
        }

        public static bool SetBlendMode(IntPtr compareDrawingPtr, GalleFen.Compare.CPDFBlendMode bm)
        {
            lock (LockString)
            {
                return CPDFImport.SetBlendMode(compareDrawingPtr, bm);
            }
        }

        public static IntPtr GetDocGenerate(IntPtr compareDrawingPtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetDocGenerate(compareDrawingPtr);
            }
        }

        // Compare
        public static IntPtr InitCompare(IntPtr baseDocPtr, IntPtr compDocPtr)
        {
            // InitCompare returns a compare handle from a base and a compared document. DoCompare
            // then returns a results handle, which ReleaseCompareResults ends.
            lock (LockString)
            {
                return CPDFImport.InitCompare(baseDocPtr, compDocPtr);
            }
        }

        public static void ReleaseCompare(IntPtr comparePtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseCompare(comparePtr);
            }
        }

        /// <summary>
        /// Takes a page index from each document, a CPDFCompareType and a highlight flag, and
        /// returns a results handle.
        /// </summary>
        public static IntPtr DoCompare(IntPtr comparePtr, int basePageIndex, int compPageIndex, GalleFen.Compare.CPDFCompareType compareType, bool drawHighlight)
        {
            lock (LockString)
            {
                return CPDFImport.DoCompare(comparePtr, basePageIndex, compPageIndex, compareType, drawHighlight);
            }
        }

        public static void ReleaseCompareResults(IntPtr compareResultsPtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseCompareResults(compareResultsPtr);
            }
        }

        /// <summary>
        /// isText chooses which result count is returned. GetCompareResults must use the same
        /// isText value to fill an arrayPtr sized from it.
        /// </summary>
        public static int GetCompareResultsCount(IntPtr compareResultsPtr, bool isText)
        {
            lock (LockString)
            {
                return CPDFImport.GetCompareResultsCount(compareResultsPtr, isText);
            }
        }

        /// <summary>
        /// Needs both original document handles as well as the results handle, and writes into
        /// caller memory at arrayPtr.
        /// </summary>
        public static void GetCompareResults(IntPtr oldDocPtr, IntPtr newDocPtr, IntPtr compareResultsPtr, bool isText, IntPtr arrayPtr)
        {
            lock (LockString)
            {
                CPDFImport.GetCompareResults(oldDocPtr, newDocPtr, compareResultsPtr, isText, arrayPtr);
            }
        }

        /// <summary>
        /// Returns the delete, insert and replace counts through three ref ints in one call.
        /// </summary>
        public static void GetResultsCountParams(IntPtr compareResultsPtr, ref int deleteCount, ref int insertCount, ref int replaceCount)
        {
            lock (LockString)
            {
                CPDFImport.GetResultsCountParams(compareResultsPtr, ref deleteCount, ref insertCount, ref replaceCount);
            }
        }

        /// <summary>
        /// Result colors are int arrays, and result transparency is an int, unlike the float alphas
        /// of the drawing compare.
        /// </summary>
        public static void SetReplaceResColor(IntPtr comparePtr, int[] color)
        {
            lock (LockString)
            {
                CPDFImport.SetReplaceResColor(comparePtr, color);
            }
        }

        public static void SetInsertResColor(IntPtr comparePtr, int[] color)
        {
            lock (LockString)
            {
                CPDFImport.SetInsertResColor(comparePtr, color);
            }
        }

        public static void SetDeleteResColor(IntPtr comparePtr, int[] color)
        {
            lock (LockString)
            {
                CPDFImport.SetDeleteResColor(comparePtr, color);
            }
        }

        public static void SetReplaceResTransparency(IntPtr comparePtr, int transparency)
        {
            lock (LockString)
            {
                CPDFImport.SetReplaceResTransparency(comparePtr, transparency);
            }
        }

        public static void SetInsertResTransparency(IntPtr comparePtr, int transparency)
        {
            lock (LockString)
            {
                CPDFImport.SetInsertResTransparency(comparePtr, transparency);
            }
        }

        public static void SetDeleteResTransparency(IntPtr comparePtr, int transparency)
        {
            lock (LockString)
            {
                CPDFImport.SetDeleteResTransparency(comparePtr, transparency);
            }
        }

        /// <summary>
        /// Writes a new document to filePath from the compare handle and returns the native bool.
        /// </summary>
        public static bool GenerateNewDoc(IntPtr comparePtr, string filePath)
        {
            lock (LockString)
            {
                return CPDFImport.GenerateNewDoc(comparePtr, filePath);
            }
        }

        #endregion

        #region Measure

        // measurement
        public static IntPtr InitMeasure(IntPtr annotPtr, CPDFMeasureType type)
        {
            // InitMeasure returns a measure handle from an annotation handle and a
            // CPDFMeasureType. The Measure wrappers below take that handle.
            lock (LockString)
            {
                return CPDFImport.InitMeasure(annotPtr, type);
            }
        }

        public static void ReleaseMeasure(IntPtr measurePtr)
        {
            lock (LockString)
            {
                CPDFImport.ReleaseMeasure(measurePtr);
            }
        }

        public static void SetLabel(IntPtr measurePtr, string label)
        {
            lock (LockString)
            {
                CPDFImport.SetLabel(measurePtr, label);
            }
        }

        public static string GetLabel(IntPtr measurePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLabel(measurePtr);
            }
        }

        /// <summary>
        /// Takes a base value and unit and a translated value and unit. GetMeasureScale returns a
        /// single string, not these four parts.
        /// </summary>
        public static void SetMeasureScale(IntPtr measurePtr, float rulerBase, string rulerBaseUnit, float rulerTranslate, string rulerTranslateUnit)
        {
            lock (LockString)
            {
                CPDFImport.SetMeasureScale(measurePtr, rulerBase, rulerBaseUnit, rulerTranslate, rulerTranslateUnit);
            }
        }

        public static string GetMeasureScale(IntPtr measurePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetMeasureScale(measurePtr);
            }
        }

        /// <summary>
        /// Writes a MeasureInfo_Cpp. GetMeasureInfo fills the same type through ref.
        /// </summary>
        public static void SetMeasureInfo(IntPtr measurePtr, MeasureInfo_Cpp info)
        {
            lock (LockString)
            {
                CPDFImport.SetMeasureInfo(measurePtr, info);
            }
        }

        public static void GetMeasureInfo(IntPtr measurePtr, ref MeasureInfo_Cpp info)
        {
            lock (LockString)
            {
                CPDFImport.GetMeasureInfo(measurePtr, ref info);
            }
        }

        /// <summary>
        /// The formatted value comes back through a ref string, and the bool is the native result.
        /// </summary>
        public static bool GetFormatValue(IntPtr measurePtr, ref string value)
        {
            lock (LockString)
            {
                return CPDFImport.GetFormatValue(measurePtr, ref value);
            }
        }

        /// <summary>
        /// Returns a double for the CPDFCaptionType requested.
        /// </summary>
        public static double GetMeasurementResults(IntPtr measurePtr, CPDFCaptionType type)
        {
            lock (LockString)
            {
                return CPDFImport.GetMeasurementResults(measurePtr, type);
            }
        }

        public static bool UpdateAnnotMeasure(IntPtr measurePtr)
        {
            lock (LockString)
            {
                return CPDFImport.UpdateAnnotMeasure(measurePtr);
            }
        }

        /// <summary>
        /// Lead length, offset and extension are floats. Each setter returns the native bool.
        /// </summary>
        public static bool SetLeadLength(IntPtr measurePtr, float length)
        {
            lock (LockString)
            {
                return CPDFImport.SetLeadLength(measurePtr, length);
            }
        }

        public static float GetLeadLength(IntPtr measurePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLeadLength(measurePtr);
            }
        }

        public static bool SetLeadOffset(IntPtr measurePtr, float offset)
        {
            lock (LockString)
            {
                return CPDFImport.SetLeadOffset(measurePtr, offset);
            }
        }

        public static float GetLeadOffset(IntPtr measurePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLeadOffset(measurePtr);
            }
        }

        public static bool SetLeadExtension(IntPtr measurePtr, float extension)
        {
            lock (LockString)
            {
                return CPDFImport.SetLeadExtension(measurePtr, extension);
            }
        }

        public static float GetLeadExtension(IntPtr measurePtr)
        {
            lock (LockString)
            {
                return CPDFImport.GetLeadExtension(measurePtr);
            }
        }

        /// <summary>
        /// Needs document and page handles, a font size, a font name and the text, and writes the
        /// resulting rectangle through ref.
        /// </summary>
        public static void GetTextContentRect(IntPtr docPtr, IntPtr pagePtr, float fontSize, string fontName, string textContent, ref CRect rect)
        {
            lock (LockString)
            {
                CPDFImport.GetTextContentRect(docPtr, pagePtr, fontSize, fontName, textContent, ref rect);
            }
        }

        #endregion
    }
}
