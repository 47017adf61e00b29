using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Windows;
namespace GalleFen.PDFPage.Edit
{
    /// <summary>
    /// Snapshot of an edit area taken when it is copied. The type and frame are fixed at
    /// construction and do not follow later changes to the source area.
    /// </summary>
    public class CPDFCopyEditArea
    {
        private CPDFEditPage copyPage { get; set; }
        /// <summary>
        /// The CopyAreaPtr pointer object is allocated when calling the CopyArea method.
        /// </summary>
        internal IntPtr CopyAreaPtr { get; set; }
        public CPDFEditType Type { get; private set; }
        private Rect frame;

        internal CPDFCopyEditArea(CPDFEditArea editArea, IntPtr copyAreaPtr)
        {
            this.copyPage = editArea.EditPage;
            CopyAreaPtr = copyAreaPtr;
            Type = editArea.Type;
            // The frame is read once here, so GetFrame returns the frame from copy time.
            frame = editArea.GetFrame();
        }

        /// <summary>
        /// Gets the current editing area.
        /// </summary>
        public Rect GetFrame()
        {
            return frame;
        }
      
        /// <summary>
        /// get text area content
        /// </summary>
        public string GetCopyTextAreaContent()
        {
            // Returns an empty string, never null, for an invalid copy or a non-text area.
            if (!IsValid())
                return "";
            else if (this.Type != CPDFEditType.EditText)
            {
                return "";
            }
            return CPDFNative.GetCopyAreaContent(copyPage.EditPagePtr, CopyAreaPtr);

        }
            

        /// <summary>
        /// The PasteEditArea method pastes the copied editing area to the specified page.
        /// After pasting, the CopyAreaPtr pointer object will be destroyed. If you need to paste again, please assign it again.
        /// </summary>
        public CPDFEditArea PasteEditArea(CPDFEditPage pastePage, CPoint point)
        {
            if (!IsValid())
                return null;

            // Returns null if this copy is invalid or the native paste returns a zero pointer.
            IntPtr pArea = CPDFNative.PasteArea(pastePage.Page.PagePtr, pastePage.EditPagePtr, CopyAreaPtr, point, true);
            if (pArea == IntPtr.Zero)
            {
                return null;
            }


            // Any pasted area that is not text is wrapped as an image area.
            if (CPDFNative.IsTextArea(pArea))
            {
                return new CPDFEditTextArea(pastePage, pArea);
            }
            else
            {
                return new CPDFEditImageArea(pastePage, pArea);
            }
        }

        /// <summary>
        /// Check if it is valid
        /// </summary>
        public bool IsValid()
        {
            if (CopyAreaPtr == IntPtr.Zero)
                return false;
            else
                return true;

        }

        internal void Release()
        {
            if (!IsValid())
                return;
            // Destroyed through the edit page it was copied from, not the page it was pasted to;
            // the pointer is zeroed so repeat calls do nothing.
            CPDFNative.DestroyAreaInfo(copyPage.EditPagePtr, CopyAreaPtr);
            CopyAreaPtr = IntPtr.Zero;
        }
    }
}
