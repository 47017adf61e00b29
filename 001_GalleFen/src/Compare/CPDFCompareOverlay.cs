using System;

namespace GalleFen.Compare
{
    /// <summary>
    /// Wraps a native drawing-comparison handle. Setters return false instead of throwing when the
    /// handle is zero, either after Release or when native initialization returned zero.
    /// </summary>
    public class CPDFCompareOverlay
    {
        /// <summary>
        /// Compare the pointer to the object. Alter the query comparison results of native memory pointers。
        /// </summary>
        internal IntPtr CompareDrawingPtr;

        /// <summary>
        /// Draw the comparison results of two CPDF overlaid into another North CPDF file
        /// </summary>
        /// <param name="oldDocument">Initialization CPDF class to be compared with the object</param>
        /// <param name="oldPageRange">Discrimination pages, the show format and printing format composed in line with the relevant formatı1-3,5-8ı "text string of ASCII</param>
        /// <param name="newDocument">Initialization CPDF class to be compared with the object</param>
        /// <param name="newPageRange">Discrimination pages, the show format and printing format composed in line with the relevant formatı1-3,5-8ı "text string of ASCII</param>
        public CPDFCompareOverlay(PDFDocument.CPDFDocument oldDocument, string oldPageRange, PDFDocument.CPDFDocument newDocument, string newPageRange)
        {
            // Both page range strings go to native unchanged. The two-document constructor uses a
            // different initializer that takes no ranges.
            CompareDrawingPtr = NativeMethod.CPDFNative.InitCompareDrawing2(oldDocument.DocumentPtr, newDocument.DocumentPtr, oldPageRange, newPageRange);
        }

        /// <summary>
        /// Draw the comparison results of two CPDF overlaid into another North CPDF file
        /// </summary>
        /// <param name="oldDocument">Initialization CPDF class to be compared with the object</param>
        /// <param name="newDocument">Initialization CPDF class to be compared with the object</param>
        public CPDFCompareOverlay(PDFDocument.CPDFDocument oldDocument, PDFDocument.CPDFDocument newDocument)
        {
            // The handle is stored even when it is zero, so failure shows up only as later calls
            // returning false or null.
            CompareDrawingPtr = NativeMethod.CPDFNative.InitCompareDrawing(oldDocument.DocumentPtr, newDocument.DocumentPtr);
        }

        /// <summary>
        /// Compare documents, compared with the document of the overlay to generate a comparison.
        /// </summary>
        public void Compare()
        {
            // This method returns nothing, so a missing license or a released handle can only be
            // seen in the trace output. It cannot be seen by the caller.
            if (!NativeMethod.CPDFSDKVerifier.Compare)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return;
            }
            // Any outcome of CompareContent is discarded here.
            NativeMethod.CPDFNative.CompareContent(CompareDrawingPtr);
        }

        /// <summary>
        /// Change the stroke color of the old document
        /// </summary>
        /// <param name="strokeColor">stroke color</param>
        public bool SetOldDocumentStrokeColor(byte[] strokeColor)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            // Only the first three bytes are used as R, G and B. The old document goes to
            // SetColorCompare and the new one to SetColorCompared, so the "Compare"/"Compared"
            // suffixes map to old/new.
            int[] color = new int[3];
            color[0] = strokeColor[0];
            color[1] = strokeColor[1];
            color[2] = strokeColor[2];
            return NativeMethod.CPDFNative.SetColorCompare(CompareDrawingPtr, color);
        }

        /// <summary>
        /// Change the stroke color of the new document
        /// </summary>
        /// <param name="strokeColor">stroke color</param>
        public bool SetNewDocumentStrokeColor(byte[] strokeColor)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            int[] color = new int[3];
            color[0] = strokeColor[0];
            color[1] = strokeColor[1];
            color[2] = strokeColor[2];
            return NativeMethod.CPDFNative.SetColorCompared(CompareDrawingPtr, color);
        }

        /// <summary>
        /// Change the stroke transparency of the old document
        /// </summary>
        /// <param name="strokeAlpha">stroke transparency</param>
        public bool SetOldDocumentStrokeAlpha(float strokeAlpha)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            // The alpha is passed to native without range checking or clamping.
            return NativeMethod.CPDFNative.SetStrokeAlphaCompare(CompareDrawingPtr, strokeAlpha);
        }

        /// <summary>
        /// Change the stroke transparency of the new document
        /// </summary>
        /// <param name="strokeAlpha">stroke transparency(0-1)</param>
        public bool SetNewDocumentStrokeAlpha(float strokeAlpha)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            return NativeMethod.CPDFNative.SetStrokeAlphaCompared(CompareDrawingPtr, strokeAlpha);
        }

        /// <summary>
        /// Change the fill transparency of the old document
        /// </summary>
        /// <param name="fillAlpha">fill transparency</param>
        public bool SetOldDocumentFillAlpha(float fillAlpha)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            return NativeMethod.CPDFNative.SetFillAlphaCompare(CompareDrawingPtr, fillAlpha);
        }

        /// <summary>
        /// Change the fill transparency of the new document
        /// </summary>
        /// <param name="fillAlpha">fill transparency(0-1)</param>
        public bool SetNewDocumentFillAlpha(float fillAlpha)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            return NativeMethod.CPDFNative.SetFillAlphaCompared(CompareDrawingPtr, fillAlpha);
        }

        /// <summary>
        /// Judge whether to draw the color fill. This setting only takes effect on the path types CPDF_FILL_STROKE and CPDF_FILL_ONLY.
        /// </summary>
        /// <param name="noFill">false to fill the color, true said without fill color</param>
        public bool SetNoFill(bool noFill)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            // true turns filling off and false turns it on. The native result is returned
            // unchanged.
            return NativeMethod.CPDFNative.SetNoFill(CompareDrawingPtr, noFill);
        }

        /// <summary>
        /// Change the blend of the new document
        /// </summary>
        /// <param name="bm">blend mode</param>
        public bool SetBlendMode(CPDFBlendMode bm)
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return false;
            }
            // The call takes only the handle and the mode; no document is chosen here.
            return NativeMethod.CPDFNative.SetBlendMode(CompareDrawingPtr, bm);
        }

        /// <summary>
        /// Gets the generated comparison document
        /// </summary>
        public PDFDocument.CPDFDocument ComparisonDocument()
        {
            if (CompareDrawingPtr == IntPtr.Zero)
            {
                return null;
            }
            // A zero pointer from native means no generated document, and the caller gets null.
            IntPtr docPtr = NativeMethod.CPDFNative.GetDocGenerate(CompareDrawingPtr);
            if (docPtr == IntPtr.Zero)
            {
                return null;
            }
            return PDFDocument.CPDFDocument.InitWithDocPtr(docPtr);
        }

        /// <summary>
        /// Release resources
        /// </summary>
        public void Release()
        {
            if (CompareDrawingPtr != IntPtr.Zero)
            {
                // Zeroing after release makes repeated Release calls harmless no-ops.
                NativeMethod.CPDFNative.ReleaseCompareDrawing(CompareDrawingPtr);
                CompareDrawingPtr = IntPtr.Zero;
            }
        }
    }
}
