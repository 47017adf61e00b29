/*
 * Copies the outcome of one native page comparison into managed objects. The constructor runs the
 * same reader twice, first for text results and then for image results, and then asks the native
 * side for the delete, insert and replace totals. Because every value is copied out, the object
 * keeps working after the native results handle is released, which CPDFCompareContent.Compare does
 * as soon as construction returns.
 */
using GalleFen.PDFDocument;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Runtime.InteropServices;
namespace GalleFen.Compare
{
    public class CPDFCompareResults
    {
        /// <summary>
        /// Get the results of the text segment.
        /// </summary>
        public List<CPDFCompareResult> TextResults { get; private set; }
        /// <summary>
        /// Get the results of the picture fragment relative to the previous document.
        /// </summary>
        public List<CPDFCompareResult> ImageResults { get; private set; }
        /// <summary>
        /// Delete the number of fragments
        /// </summary>
        public int DeleteCount { get; private set; }
        /// <summary>
        /// Number of fragments inserted
        /// </summary>
        public int InsertCount { get; private set; }
        /// <summary>
        /// Replace the number of fragments
        /// </summary>
        public int ReplaceCount { get; private set; }

        internal CPDFCompareResults(IntPtr compareResultsPtr, CPDFDocument oldDocument, CPDFDocument newDocument)
        {
            this.TextResults = new List<CPDFCompareResult>();
            this.ImageResults = new List<CPDFCompareResult>();
            // The flag picks both the native result set and the target list: true fills
            // TextResults, false fills ImageResults.
            GetCompareResults(oldDocument, newDocument, compareResultsPtr, true);
            GetCompareResults(oldDocument, newDocument, compareResultsPtr, false);
            int deleteValue = 0;
            int insertValue = 0;
            int replaceValue = 0;
            NativeMethod.CPDFNative.GetResultsCountParams(compareResultsPtr, ref deleteValue, ref insertValue, ref replaceValue);
            DeleteCount = deleteValue;
            InsertCount = insertValue;
            ReplaceCount = replaceValue;
        }

        private void GetCompareResults(CPDFDocument oldDoc, CPDFDocument newDoc, IntPtr compareResultsPtr, bool isText)
        {
            int resultCount = NativeMethod.CPDFNative.GetCompareResultsCount(compareResultsPtr, isText);
            // With no results no buffer is allocated, and the list stays empty rather than null.
            if (resultCount == 0)
            {
                return;
            }
            // One contiguous unmanaged block sized for resultCount structs, which the native call
            // fills in place; it is freed once every entry has been copied.
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Import.C_CompareResult)) * resultCount);
            NativeMethod.CPDFNative.GetCompareResults(oldDoc.DocumentPtr, newDoc.DocumentPtr, compareResultsPtr, isText, ptr);
            for (int i = 0; i < resultCount; i++)
            {
                CPDFCompareResult result = new CPDFCompareResult();
                // Entry i starts at byte offset i times the struct size, so the third entry begins
                // at 2 * size.
                Import.C_CompareResult item = (Import.C_CompareResult)Marshal.PtrToStructure(ptr + i * Marshal.SizeOf(typeof(Import.C_CompareResult)), typeof(Import.C_CompareResult));
                result.Type = item.type;
                result.OldPageIndex = item.oldPageIndex;
                result.NewPageIndex = item.newPageIndex;
                // Native edges become origin plus size: left 10, top 20, right 110, bottom 70
                // gives a Rect at (10, 20) with width 100 and height 50.
                result.OldRect = new Rect(item.oldLeft, item.oldTop, item.oldRight - item.oldLeft, item.oldBottom - item.oldTop);
                result.NewRect = new Rect(item.newLeft, item.newTop, item.newRight - item.newLeft, item.newBottom - item.newTop);
                if (isText)
                {
                    TextResults.Add(result);
                }
                else
                {
                    ImageResults.Add(result);
                }
            }
            Marshal.FreeHGlobal(ptr);
        }
    }
}
