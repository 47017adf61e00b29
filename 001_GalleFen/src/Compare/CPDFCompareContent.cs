using System;

namespace GalleFen.Compare
{
    /// <summary>
    /// Wraps one native compare handle built from two documents. Once ComparePtr is zero, every
    /// method here does nothing and returns null, false or nothing. That happens after Release, or
    /// when native initialization returned zero.
    /// </summary>
    public class CPDFCompareContent
    {
        /// <summary>
        /// Alter the query comparison results of native memory pointers。
        /// </summary>
        internal IntPtr ComparePtr;
        internal PDFDocument.CPDFDocument OldDocument;
        internal PDFDocument.CPDFDocument NewDocument;
        /// <summary>
        /// To initialize a PDF file and PDF the comparison of contents, because PDF as a comparison of the file content function, so you must use the compare must invented method CPDFContentCompare object, with the corresponding page method can be more pages.
        /// </summary>
        /// <param name="oldDocument">old document</param>
        /// <param name="newDocument">new document</param>
        public CPDFCompareContent(PDFDocument.CPDFDocument oldDocument, PDFDocument.CPDFDocument newDocument)
        {
            // A zero handle from native is kept as is rather than reported. The constructor does
            // not fail, but each later call returns early.
            ComparePtr = NativeMethod.CPDFNative.InitCompare(oldDocument.DocumentPtr, newDocument.DocumentPtr);
            this.OldDocument = oldDocument;
            this.NewDocument = newDocument;
        }

        public CPDFCompareResults Compare(int oldPageIndex, int newPageIndex,
            CPDFCompareType compareType, bool drawHighlight)
        {
            // The license check runs before the handle check. Without the license the call writes
            // a trace line and returns null, even with a valid handle.
            if (!NativeMethod.CPDFSDKVerifier.Compare)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return null;
            }
            if (ComparePtr == IntPtr.Zero)
            {
                return null;
            }
            // DoCompare returns a separate results handle that this method owns and releases
            // before returning.
            IntPtr compare = NativeMethod.CPDFNative.DoCompare(ComparePtr, oldPageIndex, newPageIndex, compareType, drawHighlight);
            // CPDFCompareResults copies everything into managed lists and counts in its
            // constructor. It must therefore be built before ReleaseCompareResults frees the
            // native data.
            CPDFCompareResults results = new CPDFCompareResults(compare, OldDocument, NewDocument);
            NativeMethod.CPDFNative.ReleaseCompareResults(compare);
            compare = IntPtr.Zero;
            return results;
        }

        /// <summary>
        /// Replace, insert, and delete, 3 color type, all corresponding three methods in addition to delete color, RGB three points of any color
        /// </summary>
        /// <param name="color">colors</param>
        public void SetReplaceColor(byte[] color)
        {
            if (ComparePtr == IntPtr.Zero)
            {
                return;
            }
            // Only the first three bytes are read, as R, G and B, so color needs at least three
            // elements. They are widened to int because the native setter takes an int array.
            int[] setColor = new int[3];
            setColor[0] = color[0];
            setColor[1] = color[1];
            setColor[2] = color[2];
            NativeMethod.CPDFNative.SetReplaceResColor(ComparePtr, setColor);
        }

        /// <summary>
        /// Replace, insert, and delete, 3 color type, all corresponding three methods in addition to delete color, RGB three points of any color
        /// </summary>
        /// <param name="color">colors</param>
        public void SetInsertColor(byte[] color)
        {
            if (ComparePtr == IntPtr.Zero)
            {
                return;
            }
            int[] setColor = new int[3];
            setColor[0] = color[0];
            setColor[1] = color[1];
            setColor[2] = color[2];
            NativeMethod.CPDFNative.SetInsertResColor(ComparePtr, setColor);
        }

        /// <summary>
        /// Replace, insert, and delete, 3 color type, all corresponding three methods in addition to delete color, RGB three points of any color
        /// </summary>
        /// <param name="color">colors</param>
        public void SetDeleteColor(byte[] color)
        {
            if (ComparePtr == IntPtr.Zero)
            {
                return;
            }
            int[] setColor = new int[3];
            setColor[0] = color[0];
            setColor[1] = color[1];
            setColor[2] = color[2];
            NativeMethod.CPDFNative.SetDeleteResColor(ComparePtr, setColor);
        }

        /// <summary>
        /// Replace, insert, and delete, 3 transparency types, 3 corresponding methods
        /// </summary>
        /// <param name="transparency">transparency(0-255)</param>
        public void SetReplaceTransparency(byte transparency)
        {
            if (ComparePtr == IntPtr.Zero)
            {
                return;
            }
            NativeMethod.CPDFNative.SetReplaceResTransparency(ComparePtr, transparency);
        }

        /// <summary>
        /// Replace, insert, and delete, 3 transparency types, 3 corresponding methods
        /// </summary>
        /// <param name="transparency">transparency(0-255)</param>
        public void SetInsertTransparency(byte transparency)
        {
            if (ComparePtr == IntPtr.Zero)
            {
                return;
            }
            NativeMethod.CPDFNative.SetInsertResTransparency(ComparePtr, transparency);
        }

        /// <summary>
        /// Replace, insert, and delete, 3 transparency types, 3 corresponding methods
        /// </summary>
        /// <param name="transparency">transparency(0-255)</param>
        public void SetDeleteTransparency(byte transparency)
        {
            if (ComparePtr == IntPtr.Zero)
            {
                return;
            }
            NativeMethod.CPDFNative.SetDeleteResTransparency(ComparePtr, transparency);
        }

        /// <summary>
        /// Save the comparison document
        /// </summary>
        /// <param name="savePath">save path</param>
        public bool SaveAsComparisonDocument(string savePath)
        {
            if (ComparePtr == IntPtr.Zero)
            {
                return false;
            }
            // With no handle this returns false without touching savePath. Otherwise the native
            // result is returned unchanged.
            return NativeMethod.CPDFNative.GenerateNewDoc(ComparePtr, savePath);
        }

        /// <summary>
        /// Release resource
        /// </summary>
        public void Release()
        {
            // Zeroing the handle makes a second Release a no-op and turns every later call into an
            // early return.
            if (ComparePtr != IntPtr.Zero)
            {
                NativeMethod.CPDFNative.ReleaseCompare(ComparePtr);
                ComparePtr = IntPtr.Zero;
            }
        }
    }
}
