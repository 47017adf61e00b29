using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Note (text) annotation.
    /// </summary>
    public class CPDFTextAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// Gets the color of the note.
        /// </summary>
        public byte[] Color { get; private set; } = null;

        /// <summary>
        /// Gets the transparency of the note.
        /// </summary>
        public byte Transparency { get; private set; } = 255;

        internal CPDFTextAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_TEXT)
        {
            if (!IsValid())
            {
                return;
            }
            Color = GetRGBColor();
            Transparency = GetTransparency();
        }

        /// <summary>
        /// Sets the color of the note.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool SetColor(byte[] color)
        {
            if (!SetRGBColor(color))
            {
                return false;
            }
            Color = color;
            return true;
        }

        /// <summary>
        /// Sets the transparency of the note.
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        public override bool SetTransparency(byte transparency)
        {
            if (!base.SetTransparency(transparency))
            {
                return false;
            }
            Transparency = transparency;
            return true;
        }
    }
}
