/*
 * Wraps a native text-page handle that belongs to one page and answers hit-test queries on it.
 * Each query converts WPF points to float CPoint values, asks the native layer for the character
 * range between a start and end point, and then reads either rectangles or text for that range.
 * Both selection methods share lastStartPoint, which caches results per drag start. When a query
 * from the same start point finds nothing, it returns the previous non-empty result. Release
 * clears the handle, after which IsValid reports false.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace GalleFen.PDFPage
{
    /// <summary>
    /// Provides methods to manipulate text pages.
    /// </summary>
    public class CPDFTextPage
    {
        /// <summary>
        /// The page this text page belongs to
        /// </summary>
        private CPDFPage page;
        /// <summary>
        /// CPDF_TextPage instance pointer 
        /// </summary>
        internal IntPtr TextPagePtr { get; private set; }
 
       
        /// <summary>
        /// Start point of the most recent GetCharsRectAtPos or GetSelectText call. Both methods
        /// share this field, so each method resets its own cache only when the start differs from
        /// whatever either method saw last.
        /// </summary>
        private Point lastStartPoint = new Point();
        /// <summary>
        /// Rectangles from the last non-empty hit test for the current start point; a new start
        /// point replaces this with an empty list.
        /// </summary>
        private List<Rect> lastTextRect = new List<Rect>();

        /// <summary>
        /// Text from the last non-empty selection for the current start point.
        /// </summary>
        private String lastContent = "";
        /// <summary>
        /// The pointer is stored without any check; a zero pointer simply makes IsValid return
        /// false.
        /// </summary>
        internal CPDFTextPage(CPDFPage page, IntPtr textPagePtr)
        {
            this.page = page;
            TextPagePtr = textPagePtr;
        }
        /// <summary>
        /// Checks whether text page is opened in memory 
        /// </summary>
        /// <returns>Whether text page is opened in memory </returns>
        public Boolean IsValid()
        {
            return TextPagePtr != IntPtr.Zero;
        }

        /// <summary>
        /// Closes the text page 
        /// </summary>
        internal void Release()
        {
            // Calling Release more than once is harmless: after the first call the pointer is zero
            // and this returns early.
            if (!IsValid())
                return;
            CPDFNative.ClearTextPage(TextPagePtr);
            // Zeroing the pointer makes IsValid false, so callers can detect a closed text page.
            TextPagePtr = IntPtr.Zero;
        }

        /// <summary>
        /// According to startPoint endPoint tolerance Get CharsRect 
        /// </summary>
        /// <param name="startPoint">ÇŇłőµă</param>
        /// <param name="endPoint">˝áĘřµă</param>
        /// <param name="tolerance">˛îÖµ</param>
        public List<Rect> GetCharsRectAtPos(Point startPoint, Point endPoint, Point tolerance)
        {
            var textRect = new List<Rect>();
            CPoint start = new CPoint((float)startPoint.X, (float)startPoint.Y);
            CPoint end = new CPoint((float)endPoint.X, (float)endPoint.Y);
            CPoint errorTolerance = new CPoint((float)tolerance.X, (float)tolerance.Y);
            CRange cRange = new CRange();
            // The native call fills cRange by ref with the characters lying between start and end,
            // within the tolerance.
            CPDFNative.GetCharsRangeAtPos(page.PagePtr, TextPagePtr, start, end, errorTolerance, ref cRange);
            int rectsCount = CPDFNative.GetRectsCount(TextPagePtr, cRange);
            // A new drag start discards the cached rectangles, so stale results from another start
            // point are not returned.
            if (startPoint != lastStartPoint)
            {
                lastStartPoint = startPoint;
                lastTextRect = new List<Rect>();
            }
   
            // With no rectangles found, the cached list for this start is returned. For example, a
            // first call from (10,10) that hits nothing returns the empty list created above. A
            // later call from (10,10) that hits nothing returns the rectangles of the last
            // successful call.
            if(rectsCount == 0)
            {
                if (startPoint==lastStartPoint)
                {
                    return lastTextRect;
                }
            }else
            {
                // This unmanaged buffer holds rectsCount CRect structs that the native call writes
                // into; it must be freed below.
                var rectPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(System.Runtime.InteropServices.Marshal.SizeOf(typeof(CRect)) * rectsCount));

                var cRangePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)(System.Runtime.InteropServices.Marshal.SizeOf(typeof(CRange)) * rectsCount));

                // The native call writes one CRect per rectangle of the range into rectPtr.
                CPDFNative.GetRects(page.PagePtr, TextPagePtr, cRange, cRangePtr, rectPtr);

                for (int i = 0; i < rectsCount; i++)
                {
                    // The i-th struct is read at byte offset i × sizeof(CRect).
                    CRect cRect = (CRect)Marshal.PtrToStructure(rectPtr + i * Marshal.SizeOf(typeof(CRect)), typeof(CRect));
                    // Each CRect becomes a WPF Rect built from its left, top, width and height.
                    Rect rect = new Rect(cRect.left, cRect.top, cRect.width(), cRect.height());
                    textRect.Add(rect);
                }

                Marshal.FreeHGlobal(rectPtr);
                Marshal.FreeHGlobal(cRangePtr);
                 // Keeps this result so that later empty hits from the same start can fall back to
                 // it.
                 lastTextRect = textRect;
                return textRect;
            }


            return textRect;
        }


        /// <summary>
        /// According to startPoint endPoint tolerance Get the selected text
        /// </summary>
        /// <param name="startPoint">ÇŇłőµă</param>
        /// <param name="endPoint">˝áĘřµă</param>
        /// <param name="tolerance">˛îÖµ</param>
        public String GetSelectText(Point startPoint, Point endPoint, Point tolerance)
        {
            CPoint start = new CPoint((float)startPoint.X, (float)startPoint.Y);
            CPoint end = new CPoint((float)endPoint.X, (float)endPoint.Y);
            CPoint errorTolerance = new CPoint((float)tolerance.X, (float)tolerance.Y);
            CRange cRange = new CRange();
            //÷»ŐýĎňłőłĚĐňŁ¬˛ßÂÔĘäČëşóŁ¬´úŔíĹĐ¶ĎÄżµÄ¶Ë×ř±ę
            CPDFNative.GetCharsRangeAtPos(page.PagePtr, TextPagePtr, start, end, errorTolerance, ref cRange);
          
            // Reads the text of the character range that GetCharsRangeAtPos found.
            var textContent = CPDFNative.GetTextContent(TextPagePtr, cRange);
            if (startPoint != lastStartPoint)
            {
                lastStartPoint = startPoint;
                lastContent = "";
            }

            // An empty or null result falls back to the last text cached for this start point;
            // after a reset that cached value is "".
            if (String.IsNullOrEmpty(textContent))
            {
                if (startPoint == lastStartPoint)
                {
                    return lastContent;
                }
                return textContent;
                
            }else
            {
                // Caches the non-empty text for later empty hits from the same start.
                lastContent = textContent;
                return textContent;
            }
        }

        /// <summary>
        ///  According to point tolerance Get CharIndexAtPos
        /// </summary>
        public int GetCharIndexAtPos(Point point, Point tolerance)
        {
            CPoint target = new CPoint((float)point.X, (float)point.Y);
            CPoint errorTolerance = new CPoint((float)tolerance.X, (float)tolerance.Y);
            return CPDFNative.GetCharIndexAtPos(page.PagePtr, TextPagePtr, target, errorTolerance);
        }

        /// <summary>
        /// Returns the word found at the point and reports its bounds through wordRect.
        /// </summary>
        public string GetSelectionForWordAtPos(Point point, Point tolerance, ref Rect wordRect)
        {
            CPoint target = new CPoint((float)point.X, (float)point.Y);
            CPoint errorTolerance = new CPoint((float)tolerance.X, (float)tolerance.Y);
            CRect rect = new CRect();
            string word = CPDFNative.GetSelectionForWordAtPos(page.PagePtr, TextPagePtr, target, errorTolerance, ref rect);

            // wordRect is always replaced. It is built from whatever the native call left in rect,
            // starting from a default CRect.
            wordRect = new Rect(rect.left, rect.top, rect.width(), rect.height());

            return word;
        }

    }
}
