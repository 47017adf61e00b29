using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Windows;

namespace GalleFen.PDFPage.Edit
{
    // An CPDFEditArea object represents a rectangular area in a PDF page. PDF page areas include area objects such as text, images, paths, and forms that may be edited. After CPDFDocument enters edit mode, you can set properties to change the size and location of the area.
    public class CPDFEditArea
    {
        /// <summary>
        /// EditAreaPtr pointer which is created when call GeteditArea.
        /// </summary>
        internal IntPtr EditAreaPtr { get; set; }
        internal CPDFEditPage EditPage { get; private set; }

        /// <summary>
        /// Type of edit area.
        /// </summary>
        public CPDFEditType Type { get; private set; }

        internal CPDFEditArea(CPDFEditPage editPage, IntPtr editAreaPtr, CPDFEditType type)
        {
            this.EditPage = editPage;
            EditAreaPtr = editAreaPtr;
            this.Type = type;
        }

        /// <summary>
        /// Detects whether current CPDFEditArea object is valid.
        /// </summary>
        public bool IsValid()
        {
            if (EditAreaPtr == IntPtr.Zero)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Get the frame of a specific PDF area.
        /// </summary>
        public Rect GetFrame()
        {
            Rect rect = new Rect();
          
            // An empty Rect is returned when either the area or its page is invalid.
            if (!IsValid() || !EditPage.Page.IsValid())
            {
                return rect;
            }

            CRect cRect1 = new CRect();
            CPDFNative.GetFrame(EditPage.Page.PagePtr, EditAreaPtr, ref cRect1);
            // The native rect is converted to a left/top origin plus width and height.
            rect = new Rect(cRect1.left, cRect1.top, cRect1.width(), cRect1.height());

            return rect;
        }

        /// <summary>
        /// Sets the frame of a specific PDF area.
        /// </summary>
        /// <param name="frame">Rectangle area, a Rect structure defines the position and size of the current edit area in the page..</param>
        /// <returns>Return true if set successful , otherwise false.</returns>
        public bool SetFrame(Rect frame)
        {
            if (!IsValid() || !EditPage.Page.IsValid())
            {
                return false;
            }
            if (Type == CPDFEditType.EditImage)
            {
                // The second value is frame.Y + frame.Height and the fourth is frame.Y. A frame at
                // (10, 20) sized 100×50 becomes (10, 70, 110, 20).
                CRect cRect = new CRect((float)frame.X, (float)(frame.Y + frame.Height), (float)(frame.X + frame.Width), (float)frame.Y);
                // Image areas are resized through SetClipRect; every other type goes through
                // SetFrame.
                CPDFNative.SetClipRect(EditPage.Page.PagePtr, EditAreaPtr, cRect,true);
            }
            else
            {
                CRect cRect = new CRect((float)frame.X, (float)(frame.Y+frame.Height), (float)(frame.X + frame.Width), (float)frame.Y);
                CPDFNative.SetFrame(EditPage.Page.PagePtr, EditAreaPtr, cRect, true);
            }
           
            // True once the native call is made; its outcome is not checked.
            return true;
        }
    }
}
