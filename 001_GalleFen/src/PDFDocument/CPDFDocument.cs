using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using GalleFen.DigitalSign;
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFPage;
using GalleFen.PDFWatermark;

namespace GalleFen.PDFDocument
{
    public class CPDFDocument
    {
        /// <summary>
        /// Get PDF file whether it is encrypted.
        /// </summary>
        /// <returns></returns>
        public bool IsEncrypted { get; private set; }

        /// <summary>
        /// Get PDF file whether it is locked, you need unlock the document using password.
        /// </summary>
        /// <returns></returns>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// Get pages count of a PDF document.
        /// </summary>
        /// <returns></returns>
        public int PageCount { get; private set; }

        /// <summary>
        /// Get PDF file was repaired.
        /// </summary>
        /// <returns></returns>
        public bool HasRepaired { get; set; }

        /// <summary>
        /// Get document error type.
        /// </summary>
        /// <returns>error type.</returns>
        public CPDFDocumentError ErrorType { get; private set; }

        /// <summary>
        /// Get document's loaded path.
        /// </summary>
        /// <returns></returns>
        public string FilePath { get; private set; }

        /// <summary>
        /// Get document's file name.
        /// </summary>
        /// <returns></returns>
        public string FileName { get; private set; }

        private CPDFOutline outlineRoot;
        private CPDFInfo pdfInfo;
        private CPDFPermissionsInfo permissionInfo;
        private long fileLen;

        private List<CPDFBookmark> bookmarkList;
        private List<CPDFOutline> outlineList;
        private List<CPDFPage> pageList;
        private List<CPDFSignature> signatureList;

        internal IntPtr DocumentPtr { get; private set; }

        private CPDFDocument()
        {
            outlineRoot = null;
            pageList = new List<CPDFPage>();
            FilePath = "";
            FileName = "";
            ErrorType = CPDFDocumentError.CPDFDocumentUnknownError;
        }

        /// <summary>
        /// Create document with file path.
        /// </summary>
        /// <param name="filePath">The full path to the file you want to be opened.</param>
        /// <returns>if success, return document illustrate object. or return null.</returns>
        public static CPDFDocument InitWithFilePath(string filePath)
        {
            try
            {
                switch (CPDFSDKVerifier.LicenseState)
                {
                    case LicenseIncorrectState.CORRECT:
                        break;
                    default:
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                        return null;
                }

                if (!File.Exists(filePath)) return null;

                CPDFDocument document = new CPDFDocument();

                FileInfo fileInfo = new FileInfo(filePath);
                document.fileLen = fileInfo.Length;

                document.DocumentPtr = CPDFNative.InitDocument();
                var result = CPDFNative.LoadDocument(document.DocumentPtr, filePath, "");
                document.ErrorType = result;

                if (result == CPDFDocumentError.CPDFDocumentErrorSuccess)
                {
                    document.PageCount = CPDFNative.GetPageCount(document.DocumentPtr);
                    document.HasRepaired = CPDFNative.HasRepaired(document.DocumentPtr);
                }
                else if (result != CPDFDocumentError.CPDFDocumentPasswordError)
                {
                    CPDFNative.ClearDocument(document.DocumentPtr);
                    document.DocumentPtr = IntPtr.Zero;
                    return null;
                }
                document.IsLocked = CPDFNative.IsLocked(document.DocumentPtr);
                document.IsEncrypted = CPDFNative.IsEncrypted(document.DocumentPtr);
                document.FilePath = filePath;
                document.FileName = Path.GetFileNameWithoutExtension(filePath);

                return document;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static CPDFDocument InitWithDocPtr(IntPtr docPtr)
        {
            CPDFDocument document = new CPDFDocument();
            document.DocumentPtr = docPtr;
            document.ErrorType = CPDFDocumentError.CPDFDocumentErrorSuccess;

            document.PageCount = CPDFNative.GetPageCount(document.DocumentPtr);
            document.IsLocked = false;
            document.IsEncrypted = false;
            document.HasRepaired = false;
            return document;
        }

        /// <summary>
        /// Create an new document.
        /// </summary>
        /// <returns></returns>
        public static CPDFDocument CreateDocument()
        {
            switch (CPDFSDKVerifier.LicenseState)
            {
                case LicenseIncorrectState.CORRECT:
                    break;
                default:
                    Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    return null;
            }

            var document = new CPDFDocument();
            document.DocumentPtr = CPDFNative.InitDocument();
            CPDFNative.CreateDocument(document.DocumentPtr);
            return document;
        }

        /// <summary>
        /// Unlock Document with password.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool UnlockWithPassword(string password)
        {
            try
            {
                if (!this.IsLocked) return true;

                if (string.IsNullOrEmpty(password)) return false;

                var errorType = CPDFNative.LoadDocument(DocumentPtr, this.FilePath, password);
                ErrorType = errorType;

                if (errorType == CPDFDocumentError.CPDFDocumentErrorSuccess)
                {
                    PageCount = CPDFNative.GetPageCount(DocumentPtr);
                    HasRepaired = CPDFNative.HasRepaired(DocumentPtr);

                    CPDFPermissions permissions = CPDFNative.GetPermissions(DocumentPtr);
                    if (permissions == CPDFPermissions.PermissionsOwner)
                    {
                        if (permissionInfo == null)
                        {
                            permissionInfo = new CPDFPermissionsInfo();
                        }
                        permissionInfo.AllowsPrinting = true;
                        permissionInfo.AllowsHighQualityPrinting = true;
                        permissionInfo.AllowsCopying = true;
                        permissionInfo.AllowsDocumentChanges = true;
                        permissionInfo.AllowsDocumentAssembly = true;
                        permissionInfo.AllowsCommenting = true;
                        permissionInfo.AllowsFormFieldEntry = true;
                    }
                }
                FileInfo fileInfo = new FileInfo(FilePath);
                fileLen = fileInfo.Length;
                IsLocked = CPDFNative.IsLocked(DocumentPtr);
                IsEncrypted = CPDFNative.IsEncrypted(DocumentPtr);
                return !IsLocked;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Is or not valid.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            if (DocumentPtr != IntPtr.Zero)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Try to write to loaded path, if the document has been modified, then it will save 
        /// the modified contents to the original file.
        /// </summary>
        /// <returns>Success or failed.</returns>
        public bool WriteToLoadedPath()
        {
            if (CPDFNative.HasRepaired(DocumentPtr))
            {
                return false;
            }

            if (!File.Exists(FilePath)) return false;

            FileInfo fileInfo = new FileInfo(FilePath);
            if (fileInfo.IsReadOnly)
            {
                return false;
            }

            if (CPDFNative.CanSaveIncrementally(DocumentPtr))
            {
                return CPDFNative.SaveDocument(DocumentPtr, FilePath, CPDFDocumentSaveType.CPDFDocumentSaveIncremental, fileLen);
            }

            return false;
        }

        /// <summary>
        /// Save document to file path.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool WriteToFilePath(string filePath)
        {
            if (FilePath.ToLower() == filePath.ToLower())
            {
                return false;
            }

            return CPDFNative.SaveDocument(DocumentPtr, filePath, CPDFDocumentSaveType.CPDFDocumentSaveNoIncremental, 0L);
        }

        /// <summary>
        /// Save the flattened document to disk.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool WriteFlattenToFilePath(string filePath)
        {
            if (!CPDFSDKVerifier.FlattenAnnot)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            CPDFNative.FlattenDocument(DocumentPtr);
            return CPDFNative.SaveDocument(DocumentPtr, filePath, CPDFDocumentSaveType.CPDFDocumentSaveNoIncremental, 0L);
        }

        /// <summary>
        /// Get info to the document, include Title, Author, Subject, Keywords, Creator, Producer, CreationDate, ModificationDate and Version.
        /// </summary>
        /// <returns></returns>
        public CPDFInfo GetInfo()
        {
            if (pdfInfo == null)
            {
                pdfInfo = new CPDFInfo();
                pdfInfo.Title = CPDFNative.GetInfo(DocumentPtr, "Title");
                pdfInfo.Author = CPDFNative.GetInfo(DocumentPtr, "Author");
                pdfInfo.Subject = CPDFNative.GetInfo(DocumentPtr, "Subject");
                pdfInfo.Creator = CPDFNative.GetInfo(DocumentPtr, "Creator");
                pdfInfo.Producer = CPDFNative.GetInfo(DocumentPtr, "Producer");
                pdfInfo.CreationDate = CPDFNative.GetInfo(DocumentPtr, "CreationDate");
                pdfInfo.ModificationDate = CPDFNative.GetInfo(DocumentPtr, "ModDate");
                pdfInfo.Keywords = CPDFNative.GetInfo(DocumentPtr, "Keywords");
                pdfInfo.Version = CPDFNative.GetPDFVersion(DocumentPtr);
            }
            return pdfInfo;
        }

        /// <summary>
        /// Set info into a PDF documnet.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool SetInfo(CPDFInfo info)
        {
            if (!CPDFSDKVerifier.EditorInfo)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            GetInfo();

            foreach (var property in info.GetType().GetProperties())
            {
                var value = property.GetValue(info);
                if (value != null)
                {
                    if (property.Name == "Version" || CPDFNative.SetInfo(DocumentPtr, property.Name == "ModificationDate" ? "ModDate" : property.Name, value.ToString()))
                    {
                        property.SetValue(pdfInfo, value, null);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Get permissions to the document, include AllowsCommenting, AllowsCopying, AllowsDocumentAssembly, AllowsDocumentChanges, AllowsFormFieldEntry, AllowsHighQualityPrinting and AllowsPrinting.
        /// </summary>
        /// <returns></returns>
        public CPDFPermissionsInfo GetPermissionsInfo()
        {
            if (permissionInfo == null)
            {
                permissionInfo = new CPDFPermissionsInfo();
                Permission_Cpp permission_Cpp = new Permission_Cpp();
                CPDFNative.GetPermissionsInfo(DocumentPtr, ref permission_Cpp);
                permissionInfo.AllowsPrinting = permission_Cpp.allowsPrinting;
                permissionInfo.AllowsHighQualityPrinting =
                    permission_Cpp.allowsHighQualityPrinting;
                permissionInfo.AllowsCopying = permission_Cpp.allowsCopying;
                permissionInfo.AllowsDocumentChanges = permission_Cpp.allowsDocumentChanges;
                permissionInfo.AllowsDocumentAssembly = permission_Cpp.allowsDocumentAssembly;
                permissionInfo.AllowsCommenting = permission_Cpp.allowsCommenting;
                permissionInfo.AllowsFormFieldEntry = permission_Cpp.allowsFormFieldEntry;
            }
            return permissionInfo;
        }

        /// <summary>
        /// Get a page size in points.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public Size GetPageSize(int pageIndex)
        {
            double width = 0, height = 0;
            CPDFNative.GetPageSize(DocumentPtr, pageIndex, ref width, ref height);

            return new Size(width, height);
        }

        /// <summary>
        /// Get outline list.
        /// </summary>
        /// <returns></returns>
        public List<CPDFOutline> GetOutlineList()
        {
            if (outlineList == null)
            {
                GetOutlineRoot();
                outlineList = CPDFOutline.LoadOutlineList(DocumentPtr, outlineRoot.OutlinePtr);
                foreach (var item in outlineList)
                {
                    if (item.Level != 0)
                    {
                        continue;
                    }
                    item.SetParent(outlineRoot);
                    outlineRoot.ChildList.Add(item);
                }
            }

            return outlineList;
        }

        /// <summary>
        /// Unload outline list.
        /// </summary>
        public void ReleaseOutlineList()
        {
            if (outlineList != null)
            {
                foreach (var item in outlineList)
                {
                    CPDFOutline.ClearOutline(item);
                }
                outlineList = null;
            }

            if (outlineRoot != null)
            {
                CPDFNative.ClearOutline(outlineRoot.OutlinePtr);
                outlineRoot = null;
            }
        }

        /// <summary>
        /// Get the outline root.
        /// </summary>
        /// <returns></returns>
        public CPDFOutline GetOutlineRoot()
        {
            if (outlineRoot == null)
            {
                var outlinePtr = CPDFNative.GetOutlineRoot(DocumentPtr);
                if (!CPDFNative.IsValid(outlinePtr))
                {
                    if (outlinePtr != IntPtr.Zero)
                    {
                        CPDFNative.ClearOutline(outlinePtr);
                        outlinePtr = IntPtr.Zero;
                    }
                    outlinePtr = CPDFNative.NewOutlineRoot(DocumentPtr);
                }
                outlineRoot = new CPDFOutline(outlinePtr);
            }

            return outlineRoot;
        }

        /// <summary>
        /// Get bookmark list
        /// </summary>
        /// <returns></returns>
        public List<CPDFBookmark> GetBookmarkList()
        {
            if (bookmarkList == null)
            {
                bookmarkList = CPDFBookmark.LoadBookmarkList(DocumentPtr);
            }

            return bookmarkList;
        }

        /// <summary>
        /// Add new bookmark to the document.
        /// </summary>
        /// <param name="bookmark"></param>
        /// <returns></returns>
        public bool AddBookmark(CPDFBookmark bookmark)
        {
            if (!CPDFSDKVerifier.EditBookmark)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (bookmarkList == null)
            {
                bookmarkList = CPDFBookmark.LoadBookmarkList(DocumentPtr);
            }

            if (bookmark == null) return false;

            foreach (var item in bookmarkList)
            {
                if (item.PageIndex == bookmark.PageIndex) return false;
            }

            CPDFNative.AddBookmark(this.DocumentPtr, bookmark.PageIndex, bookmark.Title, bookmark.Date);
            bookmarkList.Add(bookmark);
            return true;
        }

        /// <summary>
        /// Edit a bookmark.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public bool EditBookmark(int pageIndex, string title)
        {
            if (!CPDFSDKVerifier.EditBookmark)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (bookmarkList == null)
            {
                bookmarkList = CPDFBookmark.LoadBookmarkList(DocumentPtr);
            }

            foreach (var item in bookmarkList)
            {
                if (item.PageIndex == pageIndex)
                {
                    item.Title = title;
                    return CPDFNative.EditBookmark(DocumentPtr, pageIndex, title, item.Date);
                }
            }
            return false;
        }

        /// <summary>
        /// Remove bookmark from document.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public bool RemoveBookmark(int pageIndex)
        {
            if (!CPDFSDKVerifier.EditBookmark)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (bookmarkList == null)
            {
                bookmarkList = CPDFBookmark.LoadBookmarkList(DocumentPtr);
            }

            foreach (var item in bookmarkList)
            {
                if (item.PageIndex == pageIndex)
                {
                    bookmarkList.Remove(item);
                    return CPDFNative.RemoveBookmark(DocumentPtr, pageIndex);
                }
            }
            return false;
        }

        /// <summary>
        /// Query bookmark.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public CPDFBookmark BookmarkForPageIndex(int pageIndex)
        {
            if (bookmarkList == null)
            {
                bookmarkList = CPDFBookmark.LoadBookmarkList(DocumentPtr);
            }

            foreach (var item in bookmarkList)
            {
                if (item.PageIndex == pageIndex)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Insert a new and empty page to the PDF document.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public bool InsertPage(int pageIndex, double width, double height, string imagePath)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (pageIndex < 0 || pageIndex > PageCount) return false;

            bool isSucess = CPDFNative.InsertPage(DocumentPtr, pageIndex, width, height, imagePath,
                CPDFDocumentImageMode.CPDFDocumentImageModeScaleToFill);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
                PageCount = CPDFNative.GetPageCount(DocumentPtr);
            }
            return isSucess;
        }

        /// <summary>
        /// Insert a new page at pageIndex distance to the document.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="imageData"></param>
        /// <returns></returns>
        public bool InsertPage(int pageIndex, double width, double height, byte[] imageData)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (pageIndex < 0 || pageIndex > PageCount) return false;

            bool isSucess = CPDFNative.InsertPageWithBitmap(DocumentPtr, pageIndex, width, height, imageData,
                CPDFDocumentImageMode.CPDFDocumentImageModeScaleToFill);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
                PageCount = CPDFNative.GetPageCount(DocumentPtr);
            }
            return isSucess;
        }

        /// <summary>
        /// Insert a new options page at pageIndex distance to the document from a image file.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="imagePath"></param>
        /// <param name="imageMode"></param>
        /// <returns></returns>
        internal bool InsertPage(int pageIndex, double width, double height, string imagePath, CPDFDocumentImageMode imageMode)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (pageIndex < 0 || pageIndex > PageCount) return false;

            bool isSucess = CPDFNative.InsertPage(DocumentPtr, pageIndex, width, height, imagePath,
                imageMode);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
                PageCount = CPDFNative.GetPageCount(DocumentPtr);
            }
            return isSucess;
        }

        /// <summary>
        /// Insert a new options page at pageIndex distance to the document from a image byte[].
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="imageData"></param>
        /// <param name="imageMode"></param>
        /// <returns></returns>
        internal bool InsertPage(int pageIndex, double width, double height, byte[] imageData, CPDFDocumentImageMode imageMode)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (pageIndex < 0 || pageIndex > PageCount) return false;

            bool isSucess = CPDFNative.InsertPageWithBitmap(DocumentPtr, pageIndex, width, height, imageData,
                imageMode);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
                PageCount = CPDFNative.GetPageCount(DocumentPtr);
            }
            return isSucess;
        }

        /// <summary>
        /// Remove pages from a PDF document.
        /// </summary>
        /// <param name="pageIndexs"></param>
        /// <returns></returns>
        public bool RemovePages(int[] pageIndexs)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (pageIndexs == null || pageIndexs.Length == 0) return false;

            bool isSucess = false;

            Array.Sort(pageIndexs);
            for (var i = pageIndexs.Length - 1; i >= 0; i--)
            {
                isSucess = CPDFNative.RemovePage(DocumentPtr, pageIndexs[i]);
                if (!isSucess)
                {
                    break;
                }
            }

            bookmarkList = null;
            ReleaseOutlineList();

            ReleasePageList();
            PageCount = CPDFNative.GetPageCount(DocumentPtr);
            return isSucess;
        }

        /// <summary>
        /// Import pages from another document by using page range.
        /// </summary>
        /// <param name="otherDocument"></param>
        /// <param name="pageRange">The range of pages to be imported.</param>
        /// <returns></returns>
        public bool ImportPages(CPDFDocument otherDocument, string pageRange)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            bool isSucess = CPDFNative.ImportPages(DocumentPtr, otherDocument.DocumentPtr, pageRange);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
                PageCount = CPDFNative.GetPageCount(DocumentPtr);
            }
            return isSucess;

        }

        /// <summary>
        /// Import pages from other document to page index.
        /// </summary>
        /// <param name="otherDocument"></param>
        /// <param name="pageRange">The range of pages to be imported.</param>
        /// <param name="pageIndex">The page index of the inserted position from 0.</param>
        /// <returns></returns>
        public bool ImportPagesAtIndex(CPDFDocument otherDocument, string pageRange, int pageIndex)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            bool isSucess = CPDFNative.ImportPagesAtIndex(DocumentPtr, otherDocument.DocumentPtr, pageRange, pageIndex);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
                PageCount = CPDFNative.GetPageCount(DocumentPtr);
            }
            return isSucess;
        }

        /// <summary>
        /// Move a page from start position to the position which you sepcified.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public bool MovePage(int startIndex, int endIndex)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (startIndex == endIndex)
                return true;

            bool isSucess = CPDFNative.MovePage(DocumentPtr, startIndex, endIndex);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
            }
            return isSucess;
        }

        /// <summary>
        /// Exchange two page position.
        /// </summary>
        /// <param name="firstIndex"></param>
        /// <param name="secondIndex"></param>
        /// <returns></returns>
        public bool ExchangePage(int firstIndex, int secondIndex)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (firstIndex == secondIndex)
                return true;

            bool isSucess = CPDFNative.ExchangePage(DocumentPtr, firstIndex, secondIndex);
            if (isSucess)
            {
                bookmarkList = null;
                ReleaseOutlineList();

                ReleasePageList();
            }
            return isSucess;
        }

        /// <summary>
        /// Set page rotation.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public bool RotatePage(int pageIndex, int rotation)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (pageIndex < 0 || pageIndex >= PageCount) return false;

            CPDFPage page = PageAtIndex(pageIndex);
            if (page == null)
                return false;

            CPDFNative.RotatePage(page.PagePtr, rotation);
            page.Rotation = CPDFNative.GetPageRotation(page.PagePtr);
            return true;
        }


        /// <summary>
        /// 用页码来查找已加载且存储的page
        /// </summary>
        /// <param name="pageIndex">The page index from 0.</param>
        /// <param name="isNeedParse">parse or not .</param>
        /// <returns></returns>
        public CPDFPage PageAtIndex(int pageIndex, bool isNeedParse = true)
        {
            if (pageIndex < 0 || pageIndex >= PageCount) return null;

            //用页码来查找已经加载并储存了的page
            //current page(avaliable)            
            var page = pageList.Where(p => p.PageIndex == pageIndex).FirstOrDefault();
            if (page != null && page.IsValid())//其他页码的page可能因为在退出编辑模式或者修改某些内容时被释放，然后变异常状态，需要重新加载
            {
                if (isNeedParse && !page.IsParsed)
                {
                    page.ParsePage();
                }
                return page;
            }
            lock (this)
            {
                //add new page
                if (page == null)
                {
                    page = new CPDFPage(this, pageIndex, isNeedParse);
                    pageList.Add(page);
                }
                else
                {
                    pageList.Remove(page);
                    page = new CPDFPage(this, pageIndex, isNeedParse);
                    pageList.Add(page);
                }
            }
            return page;
        }

        private void ReleasePageList()
        {
            foreach (var item in pageList)
            {
                item.ReleasePage();
            }
            pageList.Clear();
            pageList = new List<CPDFPage>();
        }



        public void Encrypt(string userPassword, string ownerPassword, CPDFPermissionsInfo permission,
            CPDFDocumentEncryptionLevel encryptionLevel = CPDFDocumentEncryptionLevel.CPDFDocumentEncryptionLevelRC4)
        {
            if (!CPDFSDKVerifier.Encrypt)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }

            Permission_Cpp native_permission = new Permission_Cpp();
            native_permission.allowsPrinting = permission.AllowsPrinting;
            native_permission.allowsHighQualityPrinting = permission.AllowsHighQualityPrinting;
            native_permission.allowsCopying = permission.AllowsCopying;
            native_permission.allowsDocumentChanges = permission.AllowsDocumentChanges;
            native_permission.allowsDocumentAssembly = permission.AllowsDocumentAssembly;
            native_permission.allowsCommenting = permission.AllowsCommenting;
            native_permission.allowsFormFieldEntry = permission.AllowsFormFieldEntry;
            CPDFNative.SetPassword(DocumentPtr, userPassword, ownerPassword, native_permission);
            CPDFNative.SetEncryptAlgorithm(DocumentPtr, encryptionLevel);
        }

        public CPDFDocumentEncryptionLevel GetEncryptAlgorithm()
        {
            return CPDFNative.GetEncryptAlgorithm(DocumentPtr);
        }

        /// <summary>
        /// Remove password from a document and save to filepath.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool Decrypt(string filePath)
        {
            if (!CPDFSDKVerifier.Decrypt)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.SaveDocument(DocumentPtr, filePath, CPDFDocumentSaveType.CPDFDocumentSaveRemoveSecurity, 0L);
        }


        /// <summary>
        /// Verify the password for owner permission.
        /// </summary>
        /// <param name="ownerPassword"></param>
        public bool CheckOwnerPassword(string ownerPassword)
        {
            switch (CPDFSDKVerifier.LicenseState)
            {
                case LicenseIncorrectState.CORRECT:
                    break;
                default:
                    Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    return false;
            }

            if (DocumentPtr == IntPtr.Zero)
            {
                return false;
            }

            bool result = CPDFNative.CheckOwnerPassword(DocumentPtr, ownerPassword);
            if (result)
            {
                if (permissionInfo == null)
                {
                    permissionInfo = new CPDFPermissionsInfo();
                }
                permissionInfo.AllowsPrinting = true;
                permissionInfo.AllowsHighQualityPrinting = true;
                permissionInfo.AllowsCopying = true;
                permissionInfo.AllowsDocumentChanges = true;
                permissionInfo.AllowsDocumentAssembly = true;
                permissionInfo.AllowsCommenting = true;
                permissionInfo.AllowsFormFieldEntry = true;
            }
            return result;
        }

        public bool ExportAnnotationToXFDFPath(string exportPath, string tempPath)
        {
            if (!CPDFSDKVerifier.XFDFAnnot)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.ExportAnnotations(DocumentPtr, exportPath, tempPath);
        }

        public bool ImportAnnotationFromXFDFPath(string importPath, string tempPath)
        {
            if (!CPDFSDKVerifier.XFDFAnnot)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.ImportAnnotations(DocumentPtr, importPath, tempPath);
        }

        internal bool ExportWidgetToXFDFPath(string exportPath, string tempPath)
        {
            if (!CPDFSDKVerifier.XFDFAnnot)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.ExportWidgets(DocumentPtr, exportPath, tempPath, FilePath);
        }

        internal bool ImportWidgetFromXFDFPath(string importPath, string tempPath)
        {
            if (!CPDFSDKVerifier.XFDFAnnot)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.ImportWidgets(DocumentPtr, importPath, tempPath);
        }

        /// <summary>
        /// Init watermark,different type different interface
        /// </summary>
        /// <param name="type">Watermark type</param>
        public CPDFWatermark InitWatermark(C_Watermark_Type type)
        {
            //only for WatermarkVerifier
            if (!CPDFSDKVerifier.Watermark)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return null;
            }

            IntPtr ptr = CPDFNative.InitWatermark(DocumentPtr, type);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            if (type == C_Watermark_Type.WATERMARK_TYPE_TEXT)
            {
                return new CPDFTextWatermark(ptr);
            }
            if (type == C_Watermark_Type.WATERMARK_TYPE_IMG)
            {
                return new CPDFImageWatermark(ptr);
            }
            return null;
        }

        /// <summary>
        /// Delete the watermark.
        /// </summary>
        public void DeleteWatermarks()
        {
            //only for WatermarkVerifier
            if (!CPDFSDKVerifier.Watermark)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }

            CPDFNative.DeleteWatermark(DocumentPtr);
        }

        /// <summary>
        /// Convert the original PDF to an image and save the image to the specified path.
        /// Both JPG and PNG are available.
        /// The width and height fix to 794 by 1123.
        /// </summary>
        /// <param name="pageRange">Specify a range of pages to convert, as well as a range of pages.
        /// This is the syntax of the expression.
        ///
        /// 2 - the second page (pagetree index 1) will be converted.
        /// 2R - the last ten pages' index (pagetree index PageCount-10 to PageCount-1) will be converted.
        /// 16807-34051 or 16807-16807 or 16807-16807,29755-34051 - the specified pages will be converted.
        /// 2,3,5-7 - the 2nd, 3rd, and 5th ~ 7th pages will be converted.
        /// -37-    - from the 38th page to the last page will be converted.
        /// -1,5   - Wrong page number!.
        /// ~1      - Wrong page number!.</param>
        /// <param name="filePath">The file path must be a folder path, do not contain filename and ext.</param>
        /// <returns></returns>
        public bool PdfToImage(string pageRange, string filePath)
        {
            if (!CPDFSDKVerifier.EditorConvert)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.PdfToImage(DocumentPtr, pageRange, filePath);
        }

        /// <summary>
        /// Convert the specified pages of the PDF to text and save it to the specified path.
        /// </summary>
        /// <param name="pageRange">The range of pages to convert.</param>
        /// <param name="filePath">The path to save to.</param>
        /// <returns></returns>
        public bool PdfToText(string pageRange, string filePath)
        {
            if (!CPDFSDKVerifier.EditorConvert)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.PdfToText(DocumentPtr, pageRange, filePath);
        }

        /// <summary>
        /// Export images as model, file path needs to be specified.
        /// </summary>
        /// <param name="pageRange">Empty means all pages.</param>
        /// <param name="filePath">The file path must be a folder path, do not contain filename and ext.</param>
        /// <returns></returns>
        public bool ExtractImage(string pageRange, string filePath)
        {
            //only for Extract
            if (!CPDFSDKVerifier.EditorExtract)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.ExtractImage(DocumentPtr, pageRange, filePath);
        }

        /// <summary>
        /// Adding Header and Footer to specified Rect.
        /// </summary>
        /// <param name="textData">HeaderFooter text data.</param>
        /// <param name="margin">size, offset.</param>
        /// <param name="pagesRange">The pages need to set.</param>
        /// <param name="startPage">Pages start to set.</param>
        public void AddHeaderFooter(C_CTTextData[] textData, float[] margin, string pagesRange, int startPage)
        {
            //only for HeaderFooter
            if (!CPDFSDKVerifier.HeaderFooter)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }

            CPDFNative.AddHeaderFooter(DocumentPtr, textData, margin, pagesRange, startPage);
        }

        /// <summary>
        /// Delete the header and footer.
        /// </summary>
        public void DeleteHeaderFooter()
        {
            //only for HeaderFooter
            if (!CPDFSDKVerifier.HeaderFooter)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }

            CPDFNative.DeleteHeaderFooter(DocumentPtr);
        }

        public void AddBates(C_CTTextData[] textData, float[] margin, string pagesRange)
        {
            //only for Bates
            if (!CPDFSDKVerifier.Bates)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }

            CPDFNative.AddBates(DocumentPtr, textData, margin, pagesRange);
        }

        public void DeleteBates()
        {
            //only for Bates
            if (!CPDFSDKVerifier.Bates)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }

            CPDFNative.DeleteBates(DocumentPtr);
        }

        /// <summary>
        /// Get the header and footer.
        /// </summary>
        /// <returns></returns>
        public CPDFHeaderFooter GetHeaderFooter()
        {
            //only for HeaderFooter
            if (!CPDFSDKVerifier.HeaderFooter)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return null;
            }

            IntPtr ptr = CPDFNative.InitHeaderFooter(DocumentPtr);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new CPDFHeaderFooter(ptr);
        }

        /// <summary>
        /// Get or new the bates.
        /// </summary>
        /// <returns></returns>
        public CPDFBates GetBates()
        {
            //only for Bates
            if (!CPDFSDKVerifier.Bates)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return null;
            }

            IntPtr ptr = CPDFNative.InitBates(DocumentPtr);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new CPDFBates(ptr);
        }

        /// <summary>
        /// Get or new the background.
        /// </summary>
        /// <returns></returns>
        public CPDFBackground GetBackground()
        {
            //only for Background
            if (!CPDFSDKVerifier.Background)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return null;
            }

            IntPtr ptr = CPDFNative.InitBackground(DocumentPtr);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return new CPDFBackground(ptr);
        }

        /// <summary>
        /// 初始化pdf文件图片质量压缩，减小pdf文件大小
        /// </summary>
        /// <param name="imageQuality">压缩比，PDF文件中需要压缩图片的质量百分比，范围为从0到100。</param>
        /// <param name="getPageIndexDelegate">需要压缩的页码回调</param>
        /// <returns>成功放回CompressOpt的指针，失败返回IntPtr.Zero。</returns>
        public IntPtr CompressFile_Init(float imageQuality, GetPageIndexDelegate getPageIndexDelegate)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return IntPtr.Zero;
            }

            return CPDFNative.CompressFile_Init(imageQuality, Marshal.GetFunctionPointerForDelegate(getPageIndexDelegate));
        }

        /// <summary>
        /// 开始压缩pdf文件图片质量，减小pdf文件大小，保存为savePath。
        /// </summary>
        /// <param name="compressOptPtr">CompressOpt指针，通过CompressFile_Init初始化返回的</param>
        /// <param name="savePath">保存为savePath</param>
        /// <returns>压缩成功返回true，失败返回false。</returns>
        public bool CompressFile_Start(IntPtr compressOptPtr, string savePath)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            return CPDFNative.CompressFile_Start(DocumentPtr, compressOptPtr, savePath);
        }

        public void CompressFile_Cancel(IntPtr compressOptPtr)
        {
            CPDFNative.CompressFile_Cancel(compressOptPtr);
        }

        /// <summary>
        /// 压缩pdf文件图片质量，减小pdf文件大小。
        /// </summary>
        /// <param name="imageQuality">压缩比，PDF文件中需要压缩图片的质量百分比，范围为从0到100。</param>
        /// <param name="savePath">storing the save path of compressed PDF files.</param>
        /// <param name="getPageIndexDelegate">需要压缩的页码回调</param>
        /// <returns>压缩成功返回true，失败返回false</returns>
        public bool CompressFile(float imageQuality, string savePath, GetPageIndexDelegate getPageIndexDelegate)
        {
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            var compressOpt = CPDFNative.CompressFile_Init(imageQuality, Marshal.GetFunctionPointerForDelegate(getPageIndexDelegate));
            if (compressOpt == IntPtr.Zero)
            {
                return false;
            }
            bool compressResult = CPDFNative.CompressFile_Start(DocumentPtr, compressOpt, savePath);
            GC.KeepAlive(getPageIndexDelegate);
            return compressResult;
        }

        /// <summary>
        /// When the document was opened, it can be obtained whether it is a PDFA document or not, and the standard type of for PDFA documents.
        /// </summary>
        /// <returns>type of PDFA and PDF.</returns>
        public CPDFType GetPDFType()
        {
            //only for PDFA
            if (!CPDFSDKVerifier.PDFA)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return CPDFType.CPDFTypePDF;
            }

            return CPDFNative.GetType(DocumentPtr);
        }

        /// <summary>
        /// Plan to transform PDF or PDFA documents into specified types of PDFA documents .
        /// </summary>
        /// <param name="type">expected type.</param>
        /// <param name="filePath">save the path of the converted PDFA documents.</param>
        /// <returns>Success or not.</returns>
        public bool WritePDFAToFilePath(CPDFType type, string filePath)
        {
            //only for PDFA
            if (!CPDFSDKVerifier.PDFA)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            string path = Path.GetDirectoryName(typeof(CPDFDocument).Assembly.Location);
            path = Path.Combine(path, "PDFA", "sRGB2014.icc");
            if (!CPDFNative.ConvertType(DocumentPtr, type, path))
            {
                return false;
            }
            return CPDFNative.SaveDocument(DocumentPtr, filePath, CPDFDocumentSaveType.CPDFDocumentSaveNoIncremental, 0L);
        }


        /// <summary>
        /// Execute marked redaction areas in the PDF document to delete the covering text content and marked areas.
        /// </summary>
        /// <returns>Success or not</returns>
        public bool ApplyRedaction()
        {
            //check license
            if (!CPDFSDKVerifier.Redaction)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            for (int i = 0; i < PageCount; i++)
            {
                CPDFPage page = PageAtIndex(i, false);
                if (page.HasRedactAnnot())
                {
                    page.ParsePage();
                    if (!CPDFNative.ApplyRedactionPage(page.PagePtr))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Add a digital signature...
        /// </summary>
        /// <param name="widget">signature widget.</param>
        /// <param name="savePath">file will be saved path.</param>
        /// <param name="pkcs12CertPath">P12 certificate path.</param>
        /// <param name="password">the password corresponding to the p12 certificate.</param>
        /// <param name="location">signatur location.</param>
        /// <param name="reason">signature reason.</param>
        /// <param name="permissions">signature permission (default,modifyOtherPages,noModify).</param>
        /// <returns>Success or not.</returns>
        public bool WriteSignatureToFilePath(CPDFSignatureWidget widget,
            string savePath,
            string pkcs12CertPath,
            string password,
            string location,
            string reason,
            CPDFSignaturePermissions permissions)
        {
            if (!CPDFSDKVerifier.Signature)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (!IsValid())
            {
                return false;
            }
            IntPtr signervPtr = CPDFNative.InitSignature(widget.AnnotPtr);
            if (signervPtr == IntPtr.Zero)
            {
                return false;
            }
            if (!CPDFNative.SetSignaturePermissions(DocumentPtr, signervPtr, (int)permissions))
            {
                return false;
            }

            if (!CPDFNative.SetSignatureLocation(signervPtr, location))
            {
                return false;
            }
            if (!CPDFNative.SetSignatureReason(signervPtr, reason))
            {
                return false;
            }
            return CPDFNative.AddSignature(DocumentPtr, signervPtr, password, pkcs12CertPath, FilePath, savePath);
        }

        /// <summary>
        /// Remove the PDF digital signature.
        /// </summary>
        /// <param name="signature">CPDFSignature</param>
        /// <param name="isRemoveAP">Remove the appearance stream or not.</param>
        /// <returns>Success or not.</returns>
        public bool RemoveSignature(CPDFSignature signature, bool isRemoveAP)
        {
            if (!CPDFSDKVerifier.Signature)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }

            if (!IsValid())
            {
                return false;
            }
            bool result = CPDFNative.RemoveSignature(DocumentPtr, signature.SignaturePtr, isRemoveAP);
            if (result)
            {
                ReleaseSignatureList();
                GetSignatureList();
            }
            return result;
        }

        /// <summary>
        /// Get the list of all digital Signatures in a file stream,A list of CPDFSignature.
        /// </summary>
        /// <returns></returns>
        public List<CPDFSignature> GetSignatureList()
        {
            if (!CPDFSDKVerifier.Signature)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return new List<CPDFSignature>();
            }

            if (!IsValid())
            {
                return new List<CPDFSignature>();
            }

            if (signatureList != null)
            {
                return signatureList;
            }

            signatureList = new List<CPDFSignature>();
            int count = CPDFNative.GetSignatureCount(DocumentPtr);
            for (int i = 0; i < count; i++)
            {
                IntPtr signervPtr = CPDFNative.InitSignature(DocumentPtr, i);
                if (signervPtr != IntPtr.Zero)
                {
                    CPDFSignature signature = new CPDFSignature(signervPtr);
                    signatureList.Add(signature);
                }
            }
            return signatureList;
        }

        private void ReleaseSignatureList()
        {
            if (signatureList == null)
            {
                return;
            }

            foreach (CPDFSignature item in signatureList)
            {
                item.Release();
            }
            signatureList.Clear();
            signatureList = null;
        }

        /// <summary>
        /// Unload document and release all list.
        /// </summary>
        public void Release()
        {
            ReleaseSignatureList();
            ReleasePageList();
            bookmarkList = null;
            ReleaseOutlineList();

            if (this.DocumentPtr != IntPtr.Zero)
            {
                CPDFNative.ClearDocument(DocumentPtr);
                DocumentPtr = IntPtr.Zero;
            }
        }

        public void ReleasePages(int pageIndex = -1)
        {
            if (pageIndex >= 0)
            {
                var page = pageList.Where(p => p.PageIndex == pageIndex).FirstOrDefault();
                if (page != null)
                {
                    page.ReleasePage();
                    pageList.Remove(page);
                }
            }
            else ReleasePageList();
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GetPageIndexDelegate(int pageIndex);
    }
}
