/*
 * Thin wrapper for movie and rich media annotations; the caller supplies the type, and the three
 * methods pass the handle straight to native calls without validity checks or caching.
 */
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Movie and rich media annotation.
    /// </summary>
    public class CPDFMovieAnnotation : CPDFAnnotation
    {
        internal CPDFMovieAnnotation(CPDFPage page, IntPtr annotPtr, C_ANNOTATION_TYPE type) : base(page, annotPtr, type)
        {
            if (!IsValid()) {
                return;
            }
        }

        public C_MEDIASOURCE_TYPE GetMediaSrcType()
        {
            return CPDFNative.GetMediaSrcType(AnnotPtr);
        }
        public string LoadRichMediaSource(string richmediaFilePath, string richmediaName)
        {
            return CPDFNative.LoadRichMediaSource(AnnotPtr, richmediaFilePath, richmediaName);
        }

        public string GetRichMediaUrl()
        {
            return CPDFNative.GetRichMediaUrl(AnnotPtr);
        }

    }
}
