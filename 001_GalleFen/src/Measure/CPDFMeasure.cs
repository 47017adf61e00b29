using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using System;
namespace GalleFen.Measure
{
    /// <summary>
    /// Adds nothing to the base class except fixing MeasureType to CPDF_AREA_MEASURE. The
    /// constructor is internal, so instances are only created inside the library from an existing
    /// annotation and native handle.
    /// </summary>
    public class CPDFAreaMeasure : CPDFMeasure
    {
        internal CPDFAreaMeasure(CPDFAnnotation annot, IntPtr measurePtr) : base(annot, measurePtr, CPDFMeasureType.CPDF_AREA_MEASURE)
        {

        }
    }
    public class CPDFPerimeterMeasure : CPDFMeasure
    {
        internal CPDFPerimeterMeasure(CPDFAnnotation annot, IntPtr measurePtr) : base(annot, measurePtr, CPDFMeasureType.CPDF_PERIMETER_MEASURE)
        {

        }
    }
    /// <summary>
    /// Only the distance measure exposes the lead length, offset and extension accessors. Area and
    /// perimeter measures have no such members.
    /// </summary>
    public class CPDFDistanceMeasure : CPDFMeasure
    {
        internal CPDFDistanceMeasure(CPDFAnnotation annot, IntPtr measurePtr) : base(annot, measurePtr, CPDFMeasureType.CPDF_DISTANCE_MEASURE)
        {

        }
        /// <summary>
        ///Set the extension length of the ruler length line(shared by the source code).				
        /// </summary>
        public Boolean SetLeadLength(float length)
        {
            // If the handle is zero, the setter returns false and makes no native call. Otherwise
            // it returns true whatever the native call did.
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetLeadLength(MeasurePtr, length);
            return true;
        }
        /// <summary>
        /// Obtain the extended length of the ruler length line(shared by the source code).		
        /// </summary>
        public float GetLeadLength()
        {
            // An invalid handle yields 0, so a caller cannot tell a released measure from one
            // whose stored lead length really is 0.
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetLeadLength(MeasurePtr);
        }
        /// <summary>
        /// Set the offset length of the length line of the ruler from the source point (shared by the source code).		
        /// </summary>
        public Boolean SetLeadOffset(float offset)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetLeadOffset(MeasurePtr, offset);
            return true;
        }
        /// <summary>
        /// Obtain the offset length of the length line of the ruler from the source point (shared by the source code).		
        /// </summary>
        public float GetLeadOffset()
        {
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetLeadOffset(MeasurePtr);

        }
        /// <summary>
        /// Set the extension length of the ruler source point to the scale line (shared by the source code).		
        /// </summary>
        public Boolean SetLeadExtension(float extension)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetLeadExtension(MeasurePtr, extension);
            return true;
        }
        /// <summary>
        /// Obtain the extension length (shared by source code) from the source point of the ruler to the scale line.		
        /// </summary>
        public float GetLeadExtension()
        {
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetLeadExtension(MeasurePtr);
        }
    }
    /// <summary>
    /// Predefined unit conversion coefficient
    /// </summary>
    public class CPDFMeasureInfo
    {
        /// <summary>
        /// This field has no initializer, so it defaults to the first enum member,
        /// CPDF_CAPTION_NONE.
        /// </summary>
        public CPDFCaptionType CaptionType;
        /// <summary>
        /// The conversion factor from the unit to the internationally defined measurement standard unit.
        /// </summary>
        public double Factor = 0.035277777777777776;
        /// <summary>
        /// Units for measurement conversion
        /// </summary>
        public string Unit = "cm";
        /// <summary>
        /// Symbol of decimal point
        /// </summary>
        public string DecimalSymbol = ".";
        /// <summary>
        /// Symbol of thousandth digit
        /// </summary>
        public string ThousandSymbol = "";
        /// <summary>
        /// Display the format of the numerical value.
        /// If it is "D", display the decimal format, for example: 1024.00;
        /// If "F" displays fractional format, for example, 1024 and 01/2
        /// </summary>
        public string Display = "D";
        /// <summary>
        /// Numerical value accuracy
        /// </summary>
        public int Precision = 100;
        /// <summary>
        /// Value prefix. Default space
        /// </summary>
        public string UnitPrefix = " ";
        /// <summary>
        /// Value suffix
        /// </summary>
        public string UnitSuffix = "";
        /// <summary>
        /// Value display position
        /// When it is "S", the measured value is displayed after the value, and the value unit is displayed after the value;
        /// If the setting is "P", the measured value is displayed after the value, and the unit of value is displayed after the value;
        /// If the setting is "D", the measured value is displayed after the value, and the value unit is displayed after the value.
        /// </summary>
        public string UnitPosition = "S";
        /// <summary>
        /// Scale proportion (left)
        /// </summary>
        public float RulerBase = 1;
        /// <summary>
        /// Scale proportion unit (left)
        /// </summary>
        public string RulerBaseUnit = "cm";
        /// <summary>
        /// Scale proportion (right)
        /// </summary>
        public float RulerTranslate = 1;
        /// <summary>
        /// Scale proportional unit (right)
        /// </summary>
        public string RulerTranslateUnit = "cm";

        /// <summary>
        /// Keeps the field defaults: unit "cm", the point-to-centimetre factor, Precision 100,
        /// prefix " ", unit position "S" and a 1 cm : 1 cm ruler scale.
        /// </summary>
        public CPDFMeasureInfo() { }
    }
    /// <summary>
    /// Measurement Annotation Class 
    /// </summary>
    public class CPDFMeasure
    {
        /// <summary>
        /// Pixel point system: 1 pt=1px.
        /// PDF length unit, which can be changed in PDF viewer
        /// </summary>
        public const double pt = 1;
        /// <summary>
        /// These are factors from points to each unit. A point is 1/72 inch, so pt_cm = 2.54 / 72 ≈
        /// 0.0352778 and pt_in = 1 / 72 ≈ 0.0138889. pt_mm, pt_m and pt_km are pt_cm times 10,
        /// 1/100 and 1/100000.
        /// </summary>
        public const double pt_cm = 0.035277777777777776;
        public const double pt_in = 0.013888888888888888;
        public const double pt_mm = 0.35277777777777775;
        public const double pt_m = 0.00035277777777777776;
        public const double pt_km = 0.0000003527777777777778;
        public const double pt_ft = 0.001157407361111111;
        public const double pt_yd = 0.00038580249999999993;
        public const double pt_mi = 2.1916666666666668e-7;
        public const string CPDF_PT = "pt";
        public const string CPDF_CM = "cm";
        public const string CPDF_IN = "in";
        public const string CPDF_MM = "mm";
        public const string CPDF_M = "m";
        public const string CPDFO_KM = "km";
        public const string CPDF_FT = "ft";
        public const string CPDF_YD = "yd";
        public const string CPDF_MI = "mi";
        /// <summary>
        /// Precision values are powers of ten, and the name gives the exponent. For example,
        /// PRECISION_VALUE_TWO = 100 = 10^2, the same as the default Precision in CPDFMeasureInfo.
        /// </summary>
        public const int PRECISION_VALUE_ZERO = 1;
        public const int PRECISION_VALUE_ONE = 10;
        public const int PRECISION_VALUE_TWO = 100;
        public const int PRECISION_VALUE_THREE = 1000;
        public const int PRECISION_VALUE_FOUR = 10000;
        ///Measure Annotation
        public CPDFAnnotation Annotation { get; private set; }
        /// <summary>
        /// Measurement type
        /// </summary>
        public CPDFMeasureType MeasureType { get; private set; }
        /// <summary>
        /// Text attributes
        /// </summary>
        public CTextAttribute TextAttribute { get; private set; }
        /// <summary>
        /// This is a cached copy of the native settings. It is read in the constructor and after
        /// SetMeasureScale, and replaced by SetMeasureInfo; nothing else refreshes it. If the
        /// handle was zero at construction, it stays null.
        /// </summary>
        public CPDFMeasureInfo MeasureInfo { get; private set; }
        internal IntPtr MeasurePtr { get; private set; }
        /// <summary>
        /// MeasurePtr must be assigned before GetMeasureInfo runs, because that method checks
        /// IsValid and would otherwise leave MeasureInfo null. annot must be non-null, since
        /// GetTextAttribute is called on it directly.
        /// </summary>
        internal CPDFMeasure(CPDFAnnotation annot, IntPtr measurePtr, CPDFMeasureType measureType)
        {
            Annotation = annot;
            MeasurePtr = measurePtr;
            MeasureType = measureType;
            TextAttribute = Annotation.GetTextAttribute();
            GetMeasureInfo();
        }

        /// <summary>
        /// Set the label text of the measurement annotation
        /// </summary>
        public Boolean SetLabel(string label)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetLabel(MeasurePtr, label);
            return true;
        }

        /// <summary>
        /// Obtain the tag text of the measurement annotation
        /// </summary>
        public string GetLabel()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetLabel(MeasurePtr);
        }
        /// <summary>
        /// Set up ruler scale
        /// </summary>
        /// <param name="rulerBase">Scale proportion (left)</param>
        /// <param name="rulerBaseUnit">Scale proportional unit (left)</param>
        /// <param name="rulerTranslate">Scale proportion (right)</param>
        /// <param name="rulerTranslateUnit">Scale proportion (right)</param>
        /// <returns></returns>
        public Boolean SetMeasureScale(float rulerBase, string rulerBaseUnit, float rulerTranslate, string rulerTranslateUnit)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetMeasureScale(MeasurePtr, rulerBase, rulerBaseUnit, rulerTranslate, rulerTranslateUnit);
            // After the scale changes, the whole info block is read back from native code, so
            // MeasureInfo shows what was stored rather than only the four arguments.
            GetMeasureInfo();
            return true;
        }
        /// <summary>
        //Get the scale of standard mapping and standard mapping. For example: (1cm:1 ') will return the corresponding standard mapping 1cm and standard mapping 1 '
        /// </summary>
        /// <returns></returns>
        public string GetMeasureScale()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetMeasureScale(MeasurePtr);
        }
        private void GetMeasureInfo()
        {
            if (!IsValid())
            {
                return;
            }
            // The native call fills this struct through ref. Its fields are then copied into a new
            // CPDFMeasureInfo, so an instance a caller obtained earlier is not changed.
            MeasureInfo_Cpp cpdf_MeasureInfo = new MeasureInfo_Cpp();
            CPDFNative.GetMeasureInfo(MeasurePtr, ref cpdf_MeasureInfo);
            MeasureInfo = new CPDFMeasureInfo();
            MeasureInfo.Factor = cpdf_MeasureInfo.factor;
            MeasureInfo.Unit = cpdf_MeasureInfo.unit;
            MeasureInfo.DecimalSymbol = cpdf_MeasureInfo.decimalSymbol;
            MeasureInfo.ThousandSymbol = cpdf_MeasureInfo.thousandSymbol;
            MeasureInfo.Display = cpdf_MeasureInfo.display;
            MeasureInfo.Precision = cpdf_MeasureInfo.precision;
            MeasureInfo.UnitPrefix = cpdf_MeasureInfo.unitPrefix;
            MeasureInfo.UnitSuffix = cpdf_MeasureInfo.unitSuffix;
            MeasureInfo.UnitPosition = cpdf_MeasureInfo.unitPosition;
            MeasureInfo.RulerBase = cpdf_MeasureInfo.rulerBase;
            MeasureInfo.RulerBaseUnit = cpdf_MeasureInfo.rulerBaseUnit;
            MeasureInfo.RulerTranslate = cpdf_MeasureInfo.rulerTranslate;
            MeasureInfo.RulerTranslateUnit = cpdf_MeasureInfo.rulerTranslateUnit;
            MeasureInfo.CaptionType = cpdf_MeasureInfo.captionType;
        }
        /// <summary>
        /// info must be non-null, as its fields are read without a check. The caller's object
        /// itself becomes MeasureInfo, not a copy, so later edits to it change the cached value
        /// without reaching native code.
        /// </summary>
        public Boolean SetMeasureInfo(CPDFMeasureInfo info)
        {
            if (!IsValid())
            {
                return false;
            }
            MeasureInfo_Cpp cpdf_MeasureInfo = new MeasureInfo_Cpp();
            cpdf_MeasureInfo.factor = info.Factor;
            cpdf_MeasureInfo.unit = info.Unit;
            cpdf_MeasureInfo.decimalSymbol = info.DecimalSymbol;
            cpdf_MeasureInfo.thousandSymbol = info.ThousandSymbol;
            cpdf_MeasureInfo.display = info.Display;
            cpdf_MeasureInfo.precision = info.Precision;
            cpdf_MeasureInfo.unitPrefix = info.UnitPrefix;
            cpdf_MeasureInfo.unitSuffix = info.UnitSuffix;
            cpdf_MeasureInfo.unitPosition = info.UnitPosition;
            cpdf_MeasureInfo.rulerBase = info.RulerBase;
            cpdf_MeasureInfo.rulerBaseUnit = info.RulerBaseUnit;
            cpdf_MeasureInfo.rulerTranslate = info.RulerTranslate;
            cpdf_MeasureInfo.rulerTranslateUnit = info.RulerTranslateUnit;
            cpdf_MeasureInfo.captionType = info.CaptionType;
            CPDFNative.SetMeasureInfo(MeasurePtr, cpdf_MeasureInfo);
            MeasureInfo = info;
            return true;
        }


        /// <summary>
        /// Obtain the measurement result string of the measurement annotation
        /// </summary>
        /// <returns></returns>
        public string GetFormatValue()
        {
            if (!IsValid())
            {
                return "";
            }
            // text starts as "" and is passed by ref. If the native call does not set it, the
            // result is an empty string rather than null.
            string text = "";
            CPDFNative.GetFormatValue(MeasurePtr, ref text);
            return text;
        }
        /// <summary>
        /// Set text attributes
        /// </summary>
        /// <param name="textAttribute"></param>
        /// <returns></returns>
        public Boolean SetTextAttribute(CTextAttribute textAttribute)
        {
            // This checks the annotation, not the measure handle, so it still works after Release
            // as long as the annotation is valid. The cached TextAttribute changes only when the
            // annotation accepts the new value; on failure the old one is kept.
            if (!Annotation.IsValid() || textAttribute == null)
            {
                return false;
            }
            if (!Annotation.SetTextAttribute(textAttribute))
            {
                return false;
            }
            this.TextAttribute = textAttribute;
            return true;
        }
        /// <summary>
        /// Update Measurement Annotation
        /// </summary>
        /// <returns></returns>
        public Boolean UpdateAnnotMeasure()
        {
            if (!IsValid())
            {
                return false;
            }
            // Unlike the setters, this returns the native result, so false can mean either an
            // invalid handle or a native failure.
            return CPDFNative.UpdateAnnotMeasure(MeasurePtr);
        }
        /// <summary>
        /// Obtain measurement results and return "0" when an error occurs
        /// </summary>
        /// <returns></returns>
        public double GetMeasurementResults(CPDFCaptionType type)
        {
            // An invalid handle yields 0, which cannot be told apart from a real measurement of
            // zero.
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetMeasurementResults(MeasurePtr, type);
        }

        /// <summary>
        /// Validity means only that the handle is non-zero. After Release it is zero, and every
        /// accessor returns its fallback value (false, 0 or "").
        /// </summary>
        public Boolean IsValid()
        {
            return MeasurePtr != IntPtr.Zero;
        }                       
        internal void Release()
        {
            if (!IsValid())
            {
                return;
            }
            // Zeroing the handle after releasing it makes a second Release do nothing. It also
            // keeps later calls from passing the freed handle to native code.
            CPDFNative.ReleaseMeasure(MeasurePtr);
            MeasurePtr = IntPtr.Zero;
        }
    }
}
