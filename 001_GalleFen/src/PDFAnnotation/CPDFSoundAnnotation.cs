/*
 * Wraps a native sound annotation handle, passing each call to CPDFNative with the handle held by
 * the base class. Setting a sound path also paints an embedded icon image onto the annotation
 * before the path is passed on.
 */
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    public class CPDFSoundAnnotation : CPDFAnnotation
    {
        internal CPDFSoundAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_SOUND)
        {
            IsValid();
        }

        public bool HasSoundSource()
        {
            return CPDFNative.HasSoundSource(AnnotPtr);
        }

        public bool SetSoundPath(string srcPath)
        {
            System.Windows.Media.Imaging.BitmapDecoder decoder =
                System.Windows.Media.Imaging.BitmapDecoder.Create(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("GalleFen.Resource.SoundAnnot.png"), System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.Default);
            if (decoder != null && decoder.Frames.Count > 0)
            {
                System.Windows.Media.Imaging.BitmapFrame bfa = decoder.Frames[0];
                // The buffer holds 4 bytes per pixel, with a row stride of width times 4; a 20 by
                // 20 frame needs 1600 bytes.
                byte[] rgbaraw = new byte[bfa.PixelWidth * bfa.PixelHeight * 4];
                bfa.CopyPixels(rgbaraw, bfa.PixelWidth * 4, 0);
                int width = bfa.PixelWidth;
                int height = bfa.PixelHeight;
                CPDFNative.SetImageStampWithPixel(AnnotPtr, rgbaraw, width, height, 0);
            }

            // This runs even when the decoder yields no frames, so the result reflects only the
            // native path call, not the icon step.
            return CPDFNative.SetSoundPath(AnnotPtr, srcPath);
        }

        public string LoadSoundSource(string soundFilePath, string soundFileName)
        {
            return CPDFNative.LoadSoundSource(AnnotPtr, soundFilePath, soundFileName);
        }
    }
}
