/*
 * Reads a document's bookmarks from native code into managed CPDFBookmark objects.
 * LoadBookmarkList asks the native side for a count, allocates one unmanaged buffer for that many
 * Bookmark_Cpp structs, and lets native code fill it. It then copies each struct out and frees the
 * buffer.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalleFen.PDFDocument
{
    /// <summary>
    /// PDF Bookmark.
    /// </summary>
    public class CPDFBookmark
    {
        /// <summary>
        /// The page index of the cpdf bookmark .
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// The title of the cpdf bookmark .
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The date of the cpdf bookmark .
        /// </summary>
        public string Date { get; set; }

        internal static List<CPDFBookmark> LoadBookmarkList(IntPtr docPtr)
        {
            List<CPDFBookmark> cPDFBookmarkList = new List<CPDFBookmark>();
            int bookmarkCount = CPDFNative.GetBookmarkCount(docPtr);
            // With no bookmarks, an empty list is returned and nothing is allocated.
            if (bookmarkCount == 0)
            {
                return cPDFBookmarkList;
            }
            // The buffer size is the count times the struct size, e.g. 3 bookmarks take 3 struct
            // lengths.
            IntPtr bookmarkPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Bookmark_Cpp)) * bookmarkCount);
            CPDFNative.LoadBookmarkList(docPtr, bookmarkPtr);
            for (int i = 0; i < bookmarkCount; i++)
            {
                CPDFBookmark cPDFBookmark = new CPDFBookmark();
                // Struct i starts at offset i times the struct size from the buffer start.
                Bookmark_Cpp bookmark_Cpp = (Bookmark_Cpp)Marshal.PtrToStructure(bookmarkPtr + i * Marshal.SizeOf(typeof(Bookmark_Cpp)), typeof(Bookmark_Cpp));
                // Entries with a negative page index are skipped, so the list can be shorter than
                // the count.
                if(bookmark_Cpp.PageIndex >= 0)
                {
                    cPDFBookmark.PageIndex = bookmark_Cpp.PageIndex;
                    // The UTF-16 title and date are copied into managed strings.
                    cPDFBookmark.Title = Marshal.PtrToStringUni(bookmark_Cpp.Title);
                    cPDFBookmark.Date = Marshal.PtrToStringUni(bookmark_Cpp.Date);
                    cPDFBookmarkList.Add(cPDFBookmark);
                }
            }
            // The buffer is freed only after every entry has been copied out.
            Marshal.FreeHGlobal(bookmarkPtr);
            return cPDFBookmarkList;
        }
    }
}
