using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// Signature form field.
    /// </summary>
    public class CPDFSignatureWidget : CPDFWidget
    {
        internal CPDFSignatureWidget(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS)
        {
        }

        /// <summary>
        /// Make the appearance of the field from the strokes of a handwritten signature.
        /// </summary>
        /// <param name="inkPath">strokes, page space</param>
        /// <param name="color">color, "#RRGGBB" or "#AARRGGBB"</param>
        /// <param name="rotation">rotation of the page</param>
        public bool UpdateApWithInk(List<List<CPoint>> inkPath, string color, int rotation)
        {
            if (!IsValid() || inkPath == null || inkPath.Count <= 0)
            {
                return false;
            }
            List<float> endpoints = new List<float>();
            int[] pointCounts = new int[inkPath.Count];
            for (int i = 0; i < inkPath.Count; i++)
            {
                pointCounts[i] = inkPath[i].Count;
                foreach (CPoint point in inkPath[i])
                {
                    endpoints.Add(point.x);
                    endpoints.Add(point.y);
                }
            }
            float[] rgb = GetColor(color);
            return CPDFNative.UpdateApWithInk(Page.PagePtr, AnnotPtr, pointCounts, pointCounts.Length, endpoints.ToArray(), GetBorderWidth(), rgb[0], rgb[1], rgb[2]);
        }

        /// <summary>
        /// Make the appearance of the field from a typed signature.
        /// </summary>
        /// <param name="text">signature text</param>
        /// <param name="fontName">font name</param>
        /// <param name="color">color, "#RRGGBB" or "#AARRGGBB"</param>
        /// <param name="rotation">rotation of the page</param>
        public bool UpdateApWithText(string text, string fontName, string color, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }
            float[] rgb = GetColor(color);
            return CPDFNative.UpdateApWithText(AnnotPtr, text, fontName, rgb[0], rgb[1], rgb[2], rotation);
        }

        /// <summary>
        /// Make the appearance of the field from an image of a signature.
        /// </summary>
        /// <param name="imageData">BGRA pixels, 4 bytes each</param>
        /// <param name="imageWidth">image width</param>
        /// <param name="imageHeight">image height</param>
        /// <param name="scaleType">how the image fits the field</param>
        /// <param name="rotation">rotation of the page</param>
        public bool UpdateApWithImage(byte[] imageData, int imageWidth, int imageHeight, C_Scale_Type scaleType, int rotation)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.UpdateAPWithImageData(AnnotPtr, imageData, imageWidth, imageHeight, scaleType, rotation);
        }

        // "#RRGGBB" or "#AARRGGBB" to r, g, b in 0..1
        private static float[] GetColor(string color)
        {
            float[] rgb = new float[3];
            string hex = (color ?? "").TrimStart('#');
            if (hex.Length == 8)
            {
                hex = hex.Substring(2);
            }
            if (hex.Length != 6)
            {
                return rgb;
            }
            for (int i = 0; i < 3; i++)
            {
                rgb[i] = Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255.0f;
            }
            return rgb;
        }
    }
}
