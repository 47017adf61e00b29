/*
 * Bates numbering counterpart of the header/footer object, holding its native handle through the
 * base class. Update and Clear pass that handle to the Bates native calls and return false only
 * when the base validity check fails; Release frees the handle and sets it to zero.
 */
using System;

namespace GalleFen.PDFDocument
{
    public class CPDFBates : CPDFHeaderFooter
    {
        internal CPDFBates(IntPtr batesPtr) : base(batesPtr)
        {
        }
        /// <summary>
        /// Update the Bates setting.
        /// </summary>
        public override bool Update()
        {
            if (!IsValid())
            {
                return false;
            }
            NativeMethod.CPDFNative.UpdateBates(HeaderFooterPtr);
            return true;
        }

        /// <summary>
        /// Clear Bates setting.
        /// </summary>
        public override bool Clear()
        {
            if (!IsValid())
            {
                return false;
            }
            NativeMethod.CPDFNative.ClearBates(HeaderFooterPtr);
            return true;
        }

        public override void Release()
        {
            if (IsValid())
            {
                NativeMethod.CPDFNative.ReleaseBates(HeaderFooterPtr);
                HeaderFooterPtr = IntPtr.Zero;
            }
        }
    }
}
