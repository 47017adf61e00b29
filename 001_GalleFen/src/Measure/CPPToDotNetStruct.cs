using System;
using System.Runtime.InteropServices;

namespace GalleFen.Measure
{
    /// <summary>
    /// GalleFen.NET Caption Type
    /// </summary>
    public enum CPDFCaptionType
    {
         /// <summary>
        /// Freedom
        /// </summary>
        CPDF_CAPTION_NONE,
        /// <summary>
        /// Area
        /// </summary>
        CPDF_CAPTION_AREA,
        /// <summary>
        /// Length
        /// </summary>
        CPDF_CAPTION_LENGTH
    }
    /// <summary>
    /// GalleFen.NET Measurement Annotation Type
    /// </summary>
    public enum CPDFMeasureType
    {
        /// <summary>
        /// Distance
        /// </summary>
        CPDF_DISTANCE_MEASURE,
        /// <summary>
        /// Perimeter
        /// </summary>
        CPDF_PERIMETER_MEASURE,
        /// <summary>
        /// Area
        /// </summary>
        CPDF_AREA_MEASURE
    }

    /// <summary>
    /// Sequential layout means field order and types must match the native struct exactly; changing
    /// one shifts every field after it. With CharSet.Unicode, the strings marshal as UTF-16.
    /// rulerBase and rulerTranslate are float, while factor is double.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MeasureInfo_Cpp
    {
        public double factor;
        public string unit;
        public string decimalSymbol;
        public string thousandSymbol;
        public string display;
        public int precision;
        public string unitPrefix;
        public string unitSuffix;
        public string unitPosition;
        public float rulerBase;
        public string rulerBaseUnit;
        public float rulerTranslate;
        public string rulerTranslateUnit;
        /// <summary>
        /// This enum marshals as a 32-bit int, the default underlying type.
        /// </summary>
        public CPDFCaptionType captionType;
    }
}
