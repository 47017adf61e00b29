/*
 * Holds one find hit in edit mode. GetFindSelectionByIndex asks the native layer for the hit at an
 * index: its text-area pointer, start and end character places, and range. Each highlight
 * rectangle arrives through a callback into RectList. GetTextArea maps the native pointer back to
 * a CPDFEditTextArea from the page's area list, caches it, and copies the character places onto
 * it. GetTextAreaIndex and GetPageIndex report positions, or -1 when nothing matches.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalleFen.PDFPage.Edit
{
    public class CPDFEditTextFindSelection
    {
        private EditCharPlace_Cpp startPlace;
        private EditCharPlace_Cpp endPlace;
        private CPDFEditPage editPage;
        private IntPtr textAreaPtr = new IntPtr();
        private CRange range;
        /// <summary>
        /// The delegate is kept in a field so it cannot be garbage-collected while the native code
        /// holds its function pointer.
        /// </summary>
        private RectCallback rectCallback;
        private CPDFEditTextArea textArea;
        public List<CRect> RectList { get; private set; }

        internal CPDFEditTextFindSelection(CPDFEditPage editPage)
        {
            this.editPage = editPage;
            rectCallback = new RectCallback(GetRectList);
        }

        /// <summary>
        /// Runs once for each rectangle the native call reports. RectList must already exist, which
        /// GetFindSelectionByIndex ensures.
        /// </summary>
        private void GetRectList(CRect rect)
        {
            RectList.Add(rect);
        }

        internal void GetFindSelectionByIndex(int index)
        {
            // A fresh list per call keeps rectangles from an earlier index from accumulating.
            RectList = new List<CRect>();
            CPDFNative.GetFindSelection(editPage.Page.PagePtr, editPage.EditPagePtr, index, ref textAreaPtr, ref startPlace, ref endPlace, ref range, Marshal.GetFunctionPointerForDelegate(rectCallback));
        }

        public CPDFEditTextArea GetTextArea(bool isReplaced = false)
        {
            // Returns the cached area. When isReplaced is true, the area's existing start and end
            // places are left unchanged.
            if (textArea != null)
            {
                if (!isReplaced)
                {
                    textArea.startPlace = startPlace;
                    textArea.endPlace = endPlace;
                }
                return textArea;
            }
            List<CPDFEditArea> editAreaList = editPage.GetEditAreaList(false);
            for (int i = 0; i < editAreaList.Count; i++)
            {
                CPDFEditArea editArea = editAreaList[i];
                // An area matches only if it is a text area and its pointer equals the one the
                // native find returned.
                if (editArea.Type == CPDFEditType.EditText && editArea.EditAreaPtr == textAreaPtr)
                {
                    textArea = editArea as CPDFEditTextArea;
                    if (!isReplaced)
                    {
                        textArea.startPlace = startPlace;
                        textArea.endPlace = endPlace;
                    }
                    return textArea;
                }
            }
            // Returns null when no text area on the page has the found pointer.
            return null;
        }

        public int GetTextAreaIndex()
        {
            List<CPDFEditArea> editAreaList = editPage?.GetEditAreaList(false);
            if (editAreaList != null && editAreaList.Count > 0)
            {
                for (int i = 0; i < editAreaList.Count; i++)
                {
                    if (editAreaList[i].Type == CPDFEditType.EditText && editAreaList[i].EditAreaPtr == textAreaPtr)
                    {
                        // The index counts every area in the list, including non-text ones.
                        return i;
                    }
                }
            }
            return -1;
        }

        public int GetPageIndex()
        {
            if (editPage != null && editPage.Page != null)
            {
                return editPage.Page.PageIndex;
            }
            // -1 when there is no edit page or page.
            return -1;
        }
    }
}
