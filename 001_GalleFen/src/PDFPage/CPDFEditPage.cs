/*
 * Wraps a native page-editing handle for one PDF page. It exposes editable text and image areas,
 * copying of areas, font listing, and find and replace of text. CPDFEditPage registers an
 * unmanaged callback struct when it is built, and the native side calls back with a page index;
 * the handler then drops this page's find results unless a page-wide replace is running. Edit
 * areas are cached in a list that is rebuilt when the native area count changes, and BeginEdit
 * discards that cache and any copies whenever the edit type changes. Copies live on one page at a
 * time, tracked by the static CopyPage. CPDFImgSelection opens its own edit handle in image mode
 * to list image rectangles and extract bitmaps, and its Release clears that handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using System.Windows;
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFPage.Edit;

namespace GalleFen.PDFPage
{
    public class CPDFEditPage
    {
        /// <summary>
        /// Cached wrappers for the native areas. It is null until GetEditAreaList runs, and is
        /// reset to null when the edit type changes or the page is released. RemoveEditArea indexes
        /// into this list, so the list must have been filled first.
        /// </summary>
        private List<CPDFEditArea> editAreaList;
        /// <summary>
        /// Copies made on this page. Copying on another page releases this list first, so only the
        /// page held in CopyPage keeps copies.
        /// </summary>
        private List<CPDFCopyEditArea> copyAreaList = new List<CPDFCopyEditArea>();
        /// <summary>
        /// Font names, cached after the first GetFontList call and never refreshed.
        /// </summary>
        private List<String> fontList;
        private List<CPDFEditTextFindSelection> textFindSelectionList = new List<CPDFEditTextFindSelection>();
        /// <summary>
        /// Held in a field so the delegate handed to native code as a function pointer is not
        /// garbage-collected while that pointer can still be called.
        /// </summary>
        private PtrCallback ptrCallback;

        private EditPage_Callback editPageCallback;
        /// <summary>
        /// Kept for the life of the page for the same reason: its function pointer is stored in the
        /// unmanaged callback struct.
        /// </summary>
        private UpdateUICallback updateUICallback;
        /// <summary>
        /// Unmanaged copy of editPageCallback, allocated with AllocHGlobal in the constructor and
        /// freed in Release.
        /// </summary>
        private IntPtr editPageCallbackPtr;
        /// <summary>
        /// True only while ReplacePageText runs, so the native update callback does not clear the
        /// selection list while it is being walked.
        /// </summary>
        private bool isReplacing = false;
        /// <summary>
        /// Last type passed to BeginEdit; a different type on the next call discards cached areas
        /// and copies.
        /// </summary>
        private CPDFEditType editType;

        /// <summary>
        /// The one page whose copies are current, shared across all instances; null when nothing is
        /// copied.
        /// </summary>
        public static CPDFEditPage CopyPage { get; private set; }
        internal IntPtr EditPagePtr { get; private set; }
        internal CPDFPage Page { get; private set; }

        internal CPDFEditPage(CPDFPage page, IntPtr editPagePtr)
        {
            this.Page = page;
            EditPagePtr = editPagePtr;

            updateUICallback = ClearTextFindSelectionList;
            editPageCallback = new EditPage_Callback();
            editPageCallback.UpdateUICallbackPtr = Marshal.GetFunctionPointerForDelegate(updateUICallback);

            // The struct is marshalled into newly allocated unmanaged memory because native code
            // keeps the pointer. Passing false skips freeing an earlier structure, since the block
            // is fresh.
            editPageCallbackPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(EditPage_Callback)));
            Marshal.StructureToPtr(editPageCallback, editPageCallbackPtr, false);
            CPDFNative.SetEditPageCallback(EditPagePtr, editPageCallbackPtr);
        }

        /// <summary>
        /// 获取编辑区域列表
        /// </summary>
        public List<CPDFEditArea> GetEditAreaList(bool regain = false)
        {
            if (!IsValid())
            {
                return new List<CPDFEditArea>();
            }
            int count = CPDFNative.GetEditAreaCount(EditPagePtr);
            // The cache is rebuilt when it is missing, when the native count differs from it, or
            // when regain is true; otherwise the same list object is returned. If any area pointer
            // is zero, the list ends up shorter than count, so every later call rebuilds it.
            if (editAreaList == null || editAreaList.Count != count || regain)
            {
                editAreaList = new List<CPDFEditArea>();
                for (int i = 0; i < count; i++)
                {
                    IntPtr ptr = CPDFNative.GetEditArea(EditPagePtr, i);
                    if (ptr == IntPtr.Zero)
                    {
                        continue;
                    }
                    CPDFEditArea area = null;
                    // Any area that is not a text area is wrapped as an image area.
                    if (CPDFNative.IsTextArea(ptr))
                    {
                        area = new CPDFEditTextArea(this, ptr);
                    }
                    else
                    {
                        area = new CPDFEditImageArea(this, ptr);
                    }

                    editAreaList.Add(area);
                }
            }

            return editAreaList;
        }

        /// <summary>
        /// 获取拷贝区域列表
        /// </summary>
        public List<CPDFCopyEditArea> GetCopyEditAreaList()
        {
            return copyAreaList;
        }

        /// <summary>
        /// 当前页编辑功能是否可用
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return EditPagePtr != IntPtr.Zero;
        }

        /// <summary>
        /// Repeated calls are harmless: once EditPagePtr is zeroed, IsValid fails and later calls
        /// return at once. Copies are released and each cached area's pointer is zeroed before the
        /// native page is cleared.
        /// </summary>
        internal void Release()
        {
            if (!IsValid())
            {
                return;
            }
            //释放拷贝区域
            ReleaseCopyEditAreaList();
            //释放编辑区域
            if (editAreaList != null)
            {
                foreach (var editArea in editAreaList)
                {
                    editArea.EditAreaPtr = IntPtr.Zero;
                }
                editAreaList.Clear();
                editAreaList = null;
            }
            //释放回调函数
            Marshal.FreeHGlobal(editPageCallbackPtr);
            editPageCallbackPtr = IntPtr.Zero;

            CPDFNative.ClearEditPage(EditPagePtr);
            EditPagePtr = IntPtr.Zero;
            editType = CPDFEditType.None;
        }

        /// <summary>
        /// 开始编辑
        /// </summary>
        /// type: <see cref="CPDFEditType.EditText"/> <br/>
        /// type: <see cref="CPDFEditType.EditImage"/> <br/>
        /// type: <see cref="CPDFEditType.EditTextAndImage"/> <br/>
        public void BeginEdit(CPDFEditType type)
        {
            if (!IsValid())
            {
                return;
            }
            // Each requested type is checked against the license flags. A refused single type
            // writes a trace message and returns without starting an edit.
            if (type == CPDFEditType.EditText && !CPDFSDKVerifier.EditText)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            if (type == CPDFEditType.EditImage && !CPDFSDKVerifier.EditImage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            // For the combined type with one flag missing, the request falls back to the allowed
            // one. With only EditText it becomes EditText, with only EditImage it becomes
            // EditImage, and with neither it logs and returns.
            if (type == CPDFEditType.EditTextAndImage && (!CPDFSDKVerifier.EditText || !CPDFSDKVerifier.EditImage))
            {
                if (CPDFSDKVerifier.EditText)
                {
                    type = CPDFEditType.EditText;
                }
                if (CPDFSDKVerifier.EditImage)
                {
                    type = CPDFEditType.EditImage;
                }
                if (!CPDFSDKVerifier.EditText && !CPDFSDKVerifier.EditImage)
                {
                    Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    return;
                }
            }
            // Changing type drops copies and zeroes the pointers of cached areas, and the next
            // GetEditAreaList rebuilds from native state. Calling again with the same type keeps
            // both caches.
            if (editType != type)
            {
                //释放拷贝区域
                ReleaseCopyEditAreaList();
                //释放编辑区域
                if (editAreaList != null)
                {
                    foreach (var editArea in editAreaList)
                    {
                        editArea.EditAreaPtr = IntPtr.Zero;
                    }
                    editAreaList.Clear();
                    editAreaList = null;
                }
                editType = type;
            }
            CPDFNative.BeginEdit(EditPagePtr, (Int32)type);
        }

        /// <summary>
        /// 结束编辑
        /// </summary>
        public void EndEdit()
        {
            if (!IsValid())
            {
                return;
            }
            // The native end call is made only when DoSomethingAfterEnd returns true.
            if (CPDFNative.DoSomethingAfterEnd(EditPagePtr))
            {
                CPDFNative.EndEdit(EditPagePtr);
            }
        }

        /// <summary>
        /// 当前步骤是否可以返回下一步
        /// </summary>
        public bool CanRedo()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.CanRedo(EditPagePtr);
        }

        /// <summary>
        /// 当前步骤是否可以返回上一步
        /// </summary>
        public bool CanUndo()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.CanUndo(EditPagePtr);
        }

        /// <summary>
        /// 返回下一步
        /// </summary>
        public bool Redo()
        {
            if (!IsValid())
            {
                return false;
            }
            // The place filled in by the native call is discarded. True is returned for any valid
            // page whether or not a redo step existed, so callers check CanRedo first.
            var result = new EditCharPlace_Cpp();
            CPDFNative.Redo(EditPagePtr, ref result);
            return true;
        }

        /// <summary>
        /// 返回上一步
        /// </summary>
        public bool Undo()
        {
            if (!IsValid())
            {
                return false;
            }
            // As with Redo, the returned place is discarded and the result is true for any valid
            // page.
            var result = new EditCharPlace_Cpp();
            CPDFNative.Undo(EditPagePtr, ref result);
            return true;
        }

        /// <summary>
        /// 根据传入的位置和样式信息添加文本区域
        /// </summary>
        public CPDFEditTextArea CreateNewTextArea(Rect rect, string fontName, float fontSize, byte[] fontColor, byte transparency = (byte)255, bool isBold = false, bool isItalic = false, TextAlignType alignType = TextAlignType.AlignLeft)
        {
            if (!IsValid())
            {
                return null;
            }
            // The WPF rect is passed as X, Y + Height, X + Width, Y. For X=10, Y=20, Width=100,
            // Height=50 that is (10, 70, 110, 20). Both CreateNewImageArea overloads use the same
            // conversion.
            var newRect = new CRect((float)rect.X, (float)(rect.Y + rect.Height), (float)(rect.X + rect.Width), (float)(rect.Y + 0));
            // Only the first three bytes are read, and they are widened to float without scaling,
            // so {255, 0, 0} becomes {255f, 0f, 0f}. Fewer than three bytes throws.
            var color = new float[] { fontColor[0], fontColor[1], fontColor[2] };
            // Transparency maps linearly onto 0..1: 255 gives 1.0, 128 gives about 0.502, and 0
            // gives 0.
            float alpha = transparency / 255f;
            var ptr = CPDFNative.CreateNewTextArea(Page.PagePtr, EditPagePtr, newRect, fontName, fontSize, color, alpha, isBold, isItalic, alignType, true);
            if (ptr != IntPtr.Zero)
            {
                // The new wrapper is not added to editAreaList. If the native count changed, the
                // count check rebuilds the list on the next GetEditAreaList call.
                return new CPDFEditTextArea(this, ptr);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 根据传入的文档位置和图片流信息添加一个图片区域
        /// </summary>
        public CPDFEditImageArea CreateNewImageArea(Rect rect, byte[] imageData, int imageWidth, int imageHeight)
        {
            if (!IsValid())
            {
                return null;
            }
            var newRect = new CRect((float)rect.X, (float)(rect.Y + rect.Height), (float)(rect.X + rect.Width), (float)(rect.Y + 0));
            var ptr = CPDFNative.CreateNewImageArea(Page.PagePtr, EditPagePtr, newRect, imageData, imageWidth, imageHeight, true);
            if (ptr != IntPtr.Zero)
            {
                return new CPDFEditImageArea(this, ptr);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 根据传入的文档位置和图片流信息添加一个图片区域
        /// </summary>
        public CPDFEditImageArea CreateNewImageArea(Rect rect, string filePath, string smaskPath)
        {
            if (!IsValid())
            {
                return null;
            }
            var newRect = new CRect((float)rect.X, (float)(rect.Y + rect.Height), (float)(rect.X + rect.Width), (float)(rect.Y + 0));
            var ptr = CPDFNative.CreateNewImageArea2(Page.PagePtr, EditPagePtr, newRect, filePath, smaskPath, true);
            if (ptr != IntPtr.Zero)
            {
                return new CPDFEditImageArea(this, ptr);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 根据传入的区域类型删除编辑区域
        /// </summary>
        public bool RemoveEditArea(int index)
        {
            if (!IsValid())
            {
                return false;
            }
            // The index refers to the cached list, so GetEditAreaList must have run. The native
            // removal and the list removal use the same index to keep the two in step.
            if (editAreaList == null || index < 0 || index >= editAreaList.Count)
            {
                return false;
            }
            CPDFNative.RemoveEditAreaByIndex(EditPagePtr, index, true);
            editAreaList.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// 拷贝一个区域
        /// </summary>
        public bool CopyEditArea(CPDFEditArea copyArea)
        {
            if (!IsValid())
            {
                return false;
            }
            // Only one page holds copies at a time. Copying here first releases any other page's
            // copies, while copies on this page accumulate.
            if (CopyPage != null && CopyPage != this)
            {
                CopyPage.ReleaseCopyEditAreaList();
            }

            // If the native copy returns a zero pointer, the list and CopyPage are left unchanged
            // and false is returned. A null copyArea throws when its pointer is read.
            var ptr = CPDFNative.CopyArea(EditPagePtr, copyArea.EditAreaPtr);
            if (ptr == IntPtr.Zero)
            {
                return false;
            }
            var area = new CPDFCopyEditArea(copyArea, ptr);
            copyAreaList.Add(area);
            CopyPage = this;
            return true;
        }

        /// <summary>
        /// 是否可以粘贴拷贝的区域
        /// </summary>
        public bool CanPasteEditArea()
        {
            // Reads only the static CopyPage, so every instance gives the same answer whether or
            // not this page is valid.
            if (CopyPage == null || CopyPage.copyAreaList.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 释放掉所有拷贝区域，当关闭编辑时请调用此函数释放拷贝区域
        /// </summary>
        public void ReleaseCopyEditAreaList()
        {
            // Each copy frees its own resources before the list is replaced. CopyPage is cleared
            // only when it points at this page, so releasing a page with no copies leaves another
            // page's copies intact.
            foreach (var copyArea in copyAreaList)
            {
                copyArea.Release();
            }
            copyAreaList.Clear();
            copyAreaList = new List<CPDFCopyEditArea>();

            if (CopyPage == this)
            {
                CopyPage = null;
            }
        }

        /// <summary>
        /// 获取字体列表
        /// </summary>
        public List<String> GetFontList()
        {
            if (!IsValid())
            {
                return new List<String>();
            }
            // Once filled, the cached list is returned as is, even if it is empty.
            if (fontList != null)
            {
                return fontList;
            }
            fontList = new List<string>();
            // The native call reports fonts through GetFontName, which appends to the same
            // fontList returned here. The delegate is kept in ptrCallback so its pointer stays
            // valid.
            ptrCallback = GetFontName;
            CPDFNative.GetNativeTrueTypeFont2(EditPagePtr, Marshal.GetFunctionPointerForDelegate(ptrCallback));
            return fontList;
        }
        private void GetFontName(IntPtr fontName)
        {
            // Each name is read from the native pointer as an ANSI string.
            fontList.Add(Marshal.PtrToStringAnsi(fontName));
        }

        /// <summary>
        /// 获取查找到字符列表
        /// </summary>
        public List<CPDFEditTextFindSelection> GetTextFindSelectionList()
        {
            return textFindSelectionList;
        }

        /// <summary>
        /// 查找字符
        /// </summary>
        public void FindText(String text, C_Search_Options options)
        {
            if (!IsValid())
            {
                return;
            }
            // A new list object replaces the old one, so lists returned earlier by
            // GetTextFindSelectionList keep the previous results.
            textFindSelectionList = new List<CPDFEditTextFindSelection>();
            // Selections are read by index between TextEditFindStart and TextEditFindClose, each
            // filled from the native find state before the find is closed.
            CPDFNative.TextEditFindStart(EditPagePtr, text, options);
            int count = CPDFNative.GetFindSelectionsCount(EditPagePtr);
            for (int i = 0; i < count; i++)
            {
                var textFindSelection = new CPDFEditTextFindSelection(this);
                textFindSelection.GetFindSelectionByIndex(i);
                textFindSelectionList.Add(textFindSelection);
            }
            CPDFNative.TextEditFindClose(EditPagePtr);
        }

        /// <summary>
        /// 替换文本
        /// </summary>
        public CPDFEditTextArea ReplaceText(CPDFEditTextFindSelection textFindSelection, String text)
        {
            if (!IsValid())
            {
                return null;
            }
            // A selection with no text area makes this return null without replacing anything.
            var textArea = textFindSelection.GetTextArea(false);
            textArea?.ReplaceText(text);
            return textArea;
        }

        /// <summary>
        /// 替换当前页查找到的所有字符
        /// </summary>
        public bool ReplacePageText(string text)
        {
            if (!IsValid())
            {
                return false;
            }
            // isReplacing stays true during the loop, which walks from the last selection to the
            // first. This stops the update callback fired by each replacement from clearing
            // textFindSelectionList mid-loop.
            isReplacing = true;
            for (int i = textFindSelectionList.Count - 1; i >= 0; i--)
            {
                var textArea = textFindSelectionList[i].GetTextArea(false);
                textArea?.ReplaceText(text);
            }
            isReplacing = false;
            textFindSelectionList.Clear();
            textFindSelectionList = new List<CPDFEditTextFindSelection>();
            return true;
        }

        /// <summary>
        /// 清除textFindSelection列表
        /// </summary>
        private void ClearTextFindSelectionList(IntPtr editPageCallbackPtr, int pageIndex)
        {
            // Called from native code through the registered struct. Calls for other page indices
            // are ignored; for this page, find results are dropped unless ReplacePageText is
            // running.
            if (pageIndex != Page.PageIndex)
            {
                return;
            }
            if (!isReplacing && textFindSelectionList.Count != 0)
            {
                textFindSelectionList.Clear();
                textFindSelectionList = new List<CPDFEditTextFindSelection>();
            }
        }
        public int GetPageIndex()
        {
            return Page.PageIndex;
        }
    }

    /// <summary>
    /// Opens a separate edit handle for the page in image mode and keeps only the areas reported as
    /// image areas. Indices here therefore count images only and can differ from native area
    /// indices.
    /// </summary>
    public class CPDFImgSelection
    {
        private CPDFPage page;
        private List<Rect> rectList;
        private IntPtr imgPagePtr;
        private List<IntPtr> imgPtrList;

        internal CPDFImgSelection(CPDFPage page)
        {
            this.page = page;
            imgPagePtr = CPDFNative.InitEditPage(page.PagePtr);
            CPDFNative.BeginEdit(imgPagePtr, (Int32)CPDFEditType.EditImage);

            int count = CPDFNative.GetEditAreaCount(imgPagePtr);
            imgPtrList = new List<IntPtr>();
            for (int i = 0; i < count; i++)
            {
                var ptr = CPDFNative.GetEditArea(imgPagePtr, i);
                if (CPDFNative.IsImageArea(ptr))
                { 
                    imgPtrList.Add(ptr);
                }
            }
        }

        /// <summary>
        /// 获取图片区域坐标
        /// </summary>
        public List<Rect> GetImageRects()
        {
            // Rectangles are computed once and cached. Each clip rect becomes a WPF Rect built
            // from its left, top, width and height.
            if (rectList != null)
            {
                return rectList;
            }
            rectList = new List<Rect>();
            foreach (var ptr in imgPtrList)
            {
                CRect crect = new CRect();
                CPDFNative.GetClipRect(page.PagePtr, ptr, ref crect);
                rectList.Add(new Rect(crect.left, crect.top, crect.width(), crect.height()));
            }
            return rectList;
        }

        /// <summary>
        /// 获取指定索引处的图片
        /// </summary>
        public System.Drawing.Bitmap GetImgBitmap(int index)
        {
            // Out-of-range indices return null; valid indices follow the same order as
            // GetImageRects.
            if (index < 0 || index >= imgPtrList.Count)
            {
                return null;
            }
            //不能生成缩略图，否则和图片选择区域不匹配
            return CPDFEditImageArea.ExtractBitmap(imgPtrList[index]);
        }

        internal void Release()
        {
            // Clears the separate image handle and sets both lists to null, so the object cannot
            // be used afterward.
            CPDFNative.ClearEditPage(imgPagePtr);
            imgPagePtr = IntPtr.Zero;
            imgPtrList.Clear();
            rectList?.Clear();
            imgPtrList = null;
            rectList = null;
        }

    }
}
