/*
 * Drives a native text search over a text page through one searcher handle, which the constructor
 * creates. FindStart binds the keyword, options and start index to a text page. Repeated FindNext
 * calls then return matches through their ref parameters. FindClose clears the native search.
 * FindStart and FindNext both return false when the license flag is off, before doing anything
 * else.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Diagnostics;

namespace GalleFen.PDFPage
{
    /// <summary>
    /// Provides methods to search text in text pages.
    /// </summary>
    public class CPDFTextSearcher
    {
        private IntPtr textSearcherPtr;
        public CPDFTextSearcher()
        {
            // The handle is created here; IsValid reports false if the native call returned zero.
            textSearcherPtr = CPDFNative.InitTextFind();
        }
        /// <summary>
        ///  Checks whether textSearcherPtr marshaling pointer instance is valid 
        /// </summary>
        public Boolean IsValid()
        {
            return textSearcherPtr != IntPtr.Zero;
        }
        /// <summary>
        /// Start searching text
        /// </summary>
        public Boolean FindStart(CPDFTextPage textPage, string keyword, C_Search_Options searchOption, int startIndex)
        {
            // The license check runs first, so an unlicensed call only writes a trace message.
            if (!CPDFSDKVerifier.TextSearch)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            // Returns false without any native call for an invalid searcher or text page, or for a
            // null or empty keyword.
            if (!IsValid() || textPage == null || !textPage.IsValid() || string.IsNullOrEmpty(keyword)) return false;
            CPDFNative.FindStart(textPage.TextPagePtr, textSearcherPtr, keyword, searchOption, startIndex);
            // True means only that the search was started, not that a match exists.
            return true;
        }
        /// <summary>
        /// FindNext
        /// </summary>
        public Boolean FindNext(CPDFPage page, CPDFTextPage textPage, ref CRect rect, ref String content, ref int startIndex)
        {
            if (!CPDFSDKVerifier.TextSearch)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            // Both the page and its text page must be valid, because the native call takes both
            // pointers.
            if (!IsValid() || textPage == null || !textPage.IsValid() || page == null || !page.IsValid()) return false;

            // On each call the native search updates rect, content and startIndex by ref, so the
            // caller's variables hold the latest match.
            return CPDFNative.FindNext(page.PagePtr, textPage.TextPagePtr, textSearcherPtr, ref rect, ref content, ref startIndex);
        }
        /// <summary>
        /// FindClose
        /// </summary>
        public void FindClose()
        {
            if (!IsValid()) return;
            CPDFNative.ClearTextFind(textSearcherPtr);
        }

    }
}
