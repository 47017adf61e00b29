using GalleFen.NativeMethod;
using System;

namespace GalleFen.PDFDocument
{


    /// <summary>
    /// Header and Footer.
    /// </summary>
    public class CPDFHeaderFooter
    {
        /// <summary>
        /// A zero pointer marks the object as unavailable; every getter then returns a default and
        /// every setter returns false.
        /// </summary>
        internal IntPtr HeaderFooterPtr { get; set; }
        /// <summary>
        /// The pointer is not checked here; passing zero yields an object that is unavailable from
        /// the start.
        /// </summary>
        internal CPDFHeaderFooter(IntPtr headerFooterPtr) 
        {
            this.HeaderFooterPtr = headerFooterPtr;
        }

        /// <summary>
        /// Determine whether this CPDFHeaderFooter object is available.
        /// </summary>
        /// <returns>Return ( <see cref="Boolean"/> ) true: available, false: not available.</returns>
        public bool IsValid()
        {
            if(this.HeaderFooterPtr != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the header or footer text. left text, center text and right text.
        /// </summary>
        /// <param name="index">Index: 0 left, 1 center, or 2 right.</param>
        /// <returns>Return (<see cref="string"/>) text.</returns>
        public string GetText(int index)
        {
            if (!IsValid())
            {
                return "";
            }
             return CPDFNative.GetHeaderFooterText(HeaderFooterPtr, index);
        }

        /// <summary>
        /// Set the header and footer to text.
        /// </summary>
        /// <param name="index">Index: 0 left, 1 center, or 2 right.</param>
        /// <param name="text">Text.</param>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public bool SetText(int index, string text)
        {
            if (!IsValid())
            {
                return false;
            }
            // True means the native call was made; the native side reports no result here.
            CPDFNative.SetHeaderFooterText(HeaderFooterPtr, index, text);
            return true;
        }

        /// <summary>
        /// Gets the header and footer font name.
        /// </summary>
        /// <param name="index">Index: 0 left, 1 center, or 2 right.</param>
        /// <returns>Return (<see cref="string"/>) FontName .</returns>
        public string GetFontName(int index)
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetHeaderFooterFontName(HeaderFooterPtr, index);
        }

        /// <summary>
        /// Set the header and footer font name.
        /// </summary>
        /// <param name="index">Index: 0 left, 1 center, 2 right.</param>
        /// <param name="fontName">Font Name.</param>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public bool SetFontName(int index, string fontName)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetHeaderFooterFontName(HeaderFooterPtr, index, fontName);
            return true;
        }

        /// <summary>
        /// Get the header and footer font size.
        /// </summary>
        /// <param name="index">Index: 0 left 1 center 2 right.</param>
        /// <returns>Return (<see cref="float"/>) Font Size .</returns>
        public float GetFontSize(int index)
        {
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetHeaderFooterFontSize(HeaderFooterPtr, index);
        }

        /// <summary>
        /// Set the header and footer font size.
        /// </summary>
        /// <param name="index">Index: 0 left 1 center 2 right.</param>
        /// <param name="fontSize">Font Size.</param>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public bool SetFontSize(int index, float fontSize)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetHeaderFooterFontSize(HeaderFooterPtr, index, fontSize);
            return true;
        }

        /// <summary>
        /// Get the header and footer font color.
        /// </summary>
        /// <param name="index">Index: 0 left 1 center 2 right.</param>
        /// <returns>Return (<see cref="Byte[]"/>)Byte[3]
        ///     , Byte[0]: R, Byte[1]: G, Byte[2]: B.
        /// </returns>
        public byte[] GetTextColor(int index)
        {
            // Black is returned when the object is unavailable.
            byte[] color = new byte[3] { 0, 0, 0 };
            if (!IsValid())
            {
                return color;
            }
            // The native side works in float channels from 0 to 1.
            float[] f = new float[3] { 0, 0, 0};
            CPDFNative.GetHeaderFooterFontColor(HeaderFooterPtr, index, f);
            // Each channel is scaled by 255 and rounded, e.g. 0.5 * 255 = 127.5 rounds to 128.
            color[0] = (byte)Math.Round(f[0] * 255);
            color[1] = (byte)Math.Round(f[1] * 255);
            color[2] = (byte)Math.Round(f[2] * 255);
            return color;
        }

        /// <summary>
        /// Set the header and footer font color.
        /// </summary>
        /// <param name="index">Index: 0 left 1 center 2 right.</param>
        /// <param name="textColor">Byte[3] R G B, Byte[0]: R, Byte[1]: G, Byte[2]: B.</param>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public bool SetTextColor(int index, byte[] textColor)
        {
            // The color must have exactly three channels; any other length is rejected before the
            // native call.
            if (!IsValid()||textColor.Length!=3)
            {
                return false;
            }
            float[] color = new float[3];
            // The 255f divisor keeps the division in floating point, e.g. 128 / 255f ≈ 0.502
            // instead of integer 0.
            color[0] = textColor[0] / 255f;
            color[1] = textColor[1] / 255f;
            color[2] = textColor[2] / 255f;
            CPDFNative.SetHeaderFooterFontColor(HeaderFooterPtr, index, color);
            return true;
        }

        /// <summary>
        /// Gets the header and footer document margin.  top, left, bottom, right.
        /// </summary>
        /// <returns>Return (<see cref="float[]"/>) [ top, left, bottom, right ].</returns>
        public float[] GetMargin()
        {
            // Four zeros come back when the object is unavailable; the order is top, left, bottom,
            // right.
            float[] margins = new float[4] { 0, 0, 0, 0 };
            if (!IsValid())
            {
                return margins;
            }
           
            CPDFNative.GetHeaderFooterMargin(HeaderFooterPtr, margins);
            return margins;
        }

        /// <summary>
        /// Set the header and footer document margin. top, left, bottom, right.
        /// </summary>
        /// <param name="margins">[ top, left, bottom, right ].</param>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public bool SetMargin(float[] margins)
        {
            // Exactly four values are required, in the order top, left, bottom, right.
            if (!IsValid()||margins.Length!=4)
            {
                return false;
            }
            CPDFNative.SetHeaderFooterMargin(HeaderFooterPtr, margins);
            return true;
        }

       /// <summary>
       /// Gets CPDFDocument page offset.
       /// </summary>
       /// <returns>Return (<see cref="int"/>) page offset.</returns>
        public int GetPageOffset()
        {
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetHeaderFooterPageOffset(HeaderFooterPtr);
        }


        /// <summary>
        /// Set CPDFDocument page offset.
        /// </summary>
        /// <param name="pageOffect">Page Offset.</param>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public bool SetPageOffset(int pageOffect)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetHeaderFooterPageOffset(HeaderFooterPtr, pageOffect);
            return true;
        }

        /// <summary>
        /// Gets the page to update the header and footer. example: 0-2,5,8,12.
        /// </summary>
        /// <returns>Return (<see cref="String"/>) Pages .</returns>
        public string GetPages()
        {
            if (!IsValid())
            {
                return "";
            }
            // The returned range uses the same form that SetPages accepts, such as 0-2,5,8,12.
            return CPDFNative.GetHeaderFooterPages(HeaderFooterPtr);
        }

        /// <summary>
        /// Set the page to update the header and footer. example: 0-2,5,8,12.
        /// </summary>
        /// <param name="pages">Page example: string eg: 0-2,5,8,12.</param>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public bool SetPages(string pages)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetHeaderFooterPages(HeaderFooterPtr, pages);
            return true;
        }

        /// <summary>
        /// Update and apply header and footer to document.
        /// </summary>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public virtual bool Update()
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.UpdateHeaderFooter(HeaderFooterPtr);
            return true;
        }

        /// <summary>
        /// Clear the header and footer.
        /// </summary>
        /// <returns>Return (<see cref="Boolean"/>) true: success, false: failed.</returns>
        public virtual bool Clear()
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.ClearHeaderFooter(HeaderFooterPtr);
            return true;
        }

        /// <summary>
        /// Release CPDFHeaderFooter , it would not be available.
        /// </summary>
        public virtual void Release()
        {
            // Zeroing the pointer after release makes a second call do nothing and turns every
            // later getter and setter into its default result.
            if (this.IsValid())
            {
                CPDFNative.ReleaseHeaderFooter(HeaderFooterPtr);
                HeaderFooterPtr=IntPtr.Zero;
            }
        }
    }
}
