using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFPage;

namespace GalleFen.PDFAnnotation
{
    public class CPDFCircleAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// Gets border color of circle annot.
        /// </summary>
        public byte[] LineColor { get; private set; }

        /// <summary>
        /// Gets interior color of circle annot.
        /// </summary>
        public byte[] BgColor { get; private set; }
        /// <summary>
        /// Gets transparency of circle annot.
        /// </summary>
        public byte Transparency { get; private set; }
        /// <summary>
        /// Gets if circle annot has fill color.
        /// </summary>
        public bool HasBgColor { get; private set; }
        /// <summary>
        /// Gets border size of circle annot.
        /// </summary>
        public float LineWidth { get; private set; }
        /// <summary>
        /// Gets rect data of circle annot.
        /// </summary>
        public CRect Rect { get; private set; }

        /// <summary>
        /// Gets border style of circle annot.
        /// </summary>
        public C_BORDER_STYLE BorderStyle { get; private set; }

        /// <summary>
        /// Gets the dash pattern is specified by an array.
        /// </summary>
        public float[] Dash { get; private set; }

        internal CPDFCircleAnnotation(CPDFPage page, System.IntPtr annotPtr, C_ANNOTATION_TYPE type = C_ANNOTATION_TYPE.C_ANNOTATION_CIRCLE)
            : base(page, annotPtr, type)
        {
            if (!IsValid())
            {
                return;
            }
            Transparency = GetTransparency();
            LineColor = GetRGBColor();
            byte[] filledColor = new byte[3];
            HasBgColor = GetFilledRGBColor(ref filledColor);
            if (HasBgColor)
            { 
                BgColor = filledColor;
            }
            else
            {
                BgColor = new byte[3];
                BgColor[0] = 255;
                BgColor[1] = 255;
                BgColor[2] = 255;
            }
            LineWidth = GetBorderWidth();
            Rect = GetRect();

            float boderwidth = 0;
            C_BORDER_STYLE bs = C_BORDER_STYLE.BS_SOLID;
            int dashsize = CPDFNative.GetAnnotBorderStyleDashSize(AnnotPtr);
            Dash = new float[dashsize];

            CPDFNative.GetAnnotBorderStyle(AnnotPtr, ref bs, ref boderwidth, Dash);

            if (System.Enum.IsDefined(typeof(C_BORDER_STYLE), bs))
            {
                BorderStyle = bs;
            }
            else
            {
                BorderStyle = C_BORDER_STYLE.BS_SOLID;
            }
        }

        /// <summary>
        /// Sets border color of circle annot.
        /// </summary>
        /// <param name="lineColor"></param>
        /// <returns></returns>
        public bool SetLineColor(byte[] lineColor)
        {
            if (!SetRGBColor(lineColor))
            {
                return false;
            }
            LineColor = lineColor;
            return true;
        }

        /// <summary>
        /// Sets interior color of circle annot.
        /// </summary>
        /// <param name="bgColor"></param>
        /// <returns></returns>
        public bool SetBgColor(byte[] bgColor)
        {
            if (!SetFilledRGBColor(bgColor))
            {
                return false;
            }
            if (!HasBgColor)
            {
                if (!SetFilledTransparency(Transparency))
                    return false;
            }
            BgColor = bgColor;
            HasBgColor = true;
            return true;
        }
        /// <summary>
        /// Sets transparency of circle annot.
        /// </summary>
        /// <param name="transparency"></param>
        /// <returns></returns>
        public override bool SetTransparency(byte transparency)
        {
            if (!base.SetTransparency(transparency))
            {
                return false;
            }
            if (HasBgColor)
            {
                if (!SetFilledTransparency(transparency))
                    return false;
            }
            Transparency = transparency;
            return true;
        }
        /// <summary>
        /// Clears interior color of circle annot.
        /// </summary>
        /// <returns></returns>
        public bool ClearBgColor()
        {
            if (!IsValid())
            {
                return false;
            }
            ClearFilledRGBColor();
            ClearFilledTransparency();
            HasBgColor = false;
            BgColor = new byte[3];
            BgColor[0] = 255;
            BgColor[1] = 255;
            BgColor[2] = 255;
            return true;
        }

        /// <summary>
        /// Sets border size of circle annot.
        /// </summary>
        /// <param name="lineWidth"></param>
        /// <returns></returns>
        public bool SetLineWidth(float lineWidth)
        {
            if (!SetBorderWidth(lineWidth))
            {
                return false;
            }
            if (!CPDFNative.SetAnnotBorderStyle(AnnotPtr, BorderStyle, lineWidth, Dash, Dash.Length))
            {
                return false;
            }

            LineWidth = lineWidth;
            return true;
        }


        /// <summary>
        /// Sets rect data of circle annot.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public override bool SetRect(CRect rect)
        {
            if (!base.SetRect(rect))
            {
                return false;
            }
            Rect = rect;
            return true;
        }

        /// <summary>
        /// Sets border style of circle annot.
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="dash"></param>
        /// <returns></returns>
        public bool SetBorderStyle(C_BORDER_STYLE bs, float[] dash)
        {
            if (!CPDFNative.SetAnnotBorderStyle(AnnotPtr, bs, LineWidth, dash, dash.Length))
            {
                return false;
            }
            BorderStyle = bs;
            Dash = dash;
            return true;
        }
    }
}
