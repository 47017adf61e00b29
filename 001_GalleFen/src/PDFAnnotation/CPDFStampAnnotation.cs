using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Stamp annotation.
    /// </summary>
    public class CPDFStampAnnotation : CPDFAnnotation
    {
        internal CPDFStampAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_STAMP)
        {
        }

        /// <summary>
        /// Sets a standard stamp.
        /// </summary>
        /// <param name="stampText">name of the standard stamp, e.g. "Approved"</param>
        /// <param name="rotation">rotation of the page</param>
        /// <returns></returns>
        public bool SetStandardStamp(string stampText, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetStandardStamp(AnnotPtr, stampText, rotation);
        }

        /// <summary>
        /// Sets a text stamp.
        /// </summary>
        /// <param name="content">stamp text</param>
        /// <param name="date">date line, may be empty</param>
        /// <param name="stampShape">shape of the stamp</param>
        /// <param name="stampColor">color of the stamp</param>
        /// <param name="rotation">rotation of the page</param>
        /// <returns></returns>
        public bool SetTextStamp(string content, string date, C_TEXTSTAMP_SHAPE stampShape, C_TEXTSTAMP_COLOR stampColor, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetTextStamp(AnnotPtr, content, date, stampShape, stampColor, rotation);
        }

        /// <summary>
        /// Sets an image stamp from an image file.
        /// </summary>
        /// <param name="imagePath">image path</param>
        /// <param name="smaskPath">mask image path, may be empty</param>
        /// <param name="rotation">rotation of the page</param>
        /// <returns></returns>
        public bool SetImageStamp(string imagePath, string smaskPath, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetImageStamp(AnnotPtr, imagePath, smaskPath, rotation);
        }

        /// <summary>
        /// Sets an image stamp from BGRA pixels.
        /// </summary>
        /// <param name="imageData">pixels, 4 bytes each</param>
        /// <param name="imageWidth">image width</param>
        /// <param name="imageHeight">image height</param>
        /// <param name="rotation">rotation of the page</param>
        /// <returns></returns>
        public bool SetImageStamp(byte[] imageData, int imageWidth, int imageHeight, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetImageStampWithPixel(AnnotPtr, imageData, imageWidth, imageHeight, rotation);
        }

        /// <summary>
        /// Gets the kind of the stamp.
        /// </summary>
        /// <returns></returns>
        public C_STAMP_TYPE GetStampType()
        {
            if (!IsValid())
            {
                return C_STAMP_TYPE.UNKNOWN_STAMP;
            }
            return CPDFNative.GetStampType(AnnotPtr);
        }

        /// <summary>
        /// Gets the name of a standard stamp.
        /// </summary>
        /// <returns></returns>
        public string GetStandardStamp()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetStandardStamp(AnnotPtr);
        }

        /// <summary>
        /// Gets text, date, shape and color of a text stamp.
        /// </summary>
        /// <returns>if the stamp is a text stamp</returns>
        public bool GetTextStamp(ref string content, ref string date, ref C_TEXTSTAMP_SHAPE stampShape, ref C_TEXTSTAMP_COLOR stampColor)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.GetTextStamp(AnnotPtr, ref content, ref date, ref stampShape, ref stampColor);
        }
    }
}
