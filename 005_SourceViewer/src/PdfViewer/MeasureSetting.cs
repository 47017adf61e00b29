using GalleFen.Measure;
using GalleFen.PDFAnnotation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// Measure information sent while measuring and when a measure annotation changes
    /// </summary>
    public class MeasureEventArgs : EventArgs
    {
        public CPDFMeasureType Type;
        /// <summary>
        /// Angle of the line against the horizontal, in degrees
        /// </summary>
        public int Angle;
        public string Distance = string.Empty;
        public string Area = string.Empty;
        /// <summary>
        /// Width and height of the drawn extent, in PDF points
        /// </summary>
        public Point MousePos;
        public float RulerBase;
        public float RulerTranslate;
        public string RulerBaseUnit = string.Empty;
        public string RulerTranslateUnit = string.Empty;
        /// <summary>
        /// Number of decimals shown
        /// </summary>
        public int Precision;
    }

    /// <summary>
    /// Scale and display settings of the measure tools (RulerBase RulerBaseUnit on the page = RulerTranslate RulerTranslateUnit)
    /// </summary>
    public static class MeasureSetting
    {
        public static string RulerBaseUnit { get; set; } = CPDFMeasure.CPDF_CM;
        public static string RulerTranslateUnit { get; set; } = CPDFMeasure.CPDF_CM;
        public static float RulerBase { get; set; } = 1;
        public static float RulerTranslate { get; set; } = 1;
        /// <summary>
        /// Number of decimals shown
        /// </summary>
        public static int Precision { get; set; } = 2;
        public static bool IsShowArea { get; set; } = true;
        public static bool IsShowLength { get; set; } = false;
        /// <summary>
        /// Shortest mouse move, in view pixels, that counts as drawing
        /// </summary>
        public static double MoveDetectionLength { get; set; } = 5;

        /// <summary>
        /// Measure information while measuring and after a measure annotation changed
        /// </summary>
        public static event EventHandler<MeasureEventArgs> MeasureChanged;

        internal static void InvokeMeasureChangeEvent(object sender, MeasureEventArgs e)
        {
            MeasureChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// End point snapped to the nearest multiple of 45 degrees from the start point, kept inside the bound
        /// </summary>
        public static Point CalcAnglePoint(Point currentPoint, Point startPoint, Rect pageBound)
        {
            Vector line = currentPoint - startPoint;
            double length = line.Length;
            if (length == 0)
            {
                return currentPoint;
            }
            double angle = Math.Round(Math.Atan2(line.Y, line.X) / (Math.PI / 4)) * (Math.PI / 4);
            Point snapPoint = new Point(startPoint.X + length * Math.Cos(angle), startPoint.Y + length * Math.Sin(angle));
            snapPoint.X = Math.Min(Math.Max(snapPoint.X, pageBound.Left), pageBound.Right);
            snapPoint.Y = Math.Min(Math.Max(snapPoint.Y, pageBound.Top), pageBound.Bottom);
            return snapPoint;
        }

        /// <summary>
        /// Length between two view points (device independent pixels) in RulerTranslateUnit
        /// </summary>
        public static double GetMeasureLength(Point startPoint, Point endPoint, double zoom)
        {
            double pdfLength = (endPoint - startPoint).Length / zoom / 96.0 * 72.0;
            return pdfLength * GetMeasureAreaRatio() * RulerTranslate / RulerBase;
        }

        /// <summary>
        /// Area of a polygon (shoelace formula), in the square unit of its points
        /// </summary>
        public static double ComputePolygonArea(List<Point> points)
        {
            double area = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Point current = points[i];
                Point next = points[(i + 1) % points.Count];
                area += current.X * next.Y - next.X * current.Y;
            }
            return Math.Abs(area) / 2;
        }

        /// <summary>
        /// Length of one PDF point in RulerBaseUnit
        /// </summary>
        public static double GetMeasureAreaRatio()
        {
            switch (RulerBaseUnit)
            {
                case CPDFMeasure.CPDF_PT:
                    return CPDFMeasure.pt;
                case CPDFMeasure.CPDF_IN:
                    return CPDFMeasure.pt_in;
                case CPDFMeasure.CPDF_MM:
                    return CPDFMeasure.pt_mm;
                case CPDFMeasure.CPDF_M:
                    return CPDFMeasure.pt_m;
                case CPDFMeasure.CPDFO_KM:
                    return CPDFMeasure.pt_km;
                case CPDFMeasure.CPDF_FT:
                    return CPDFMeasure.pt_ft;
                case CPDFMeasure.CPDF_YD:
                    return CPDFMeasure.pt_yd;
                case CPDFMeasure.CPDF_MI:
                    return CPDFMeasure.pt_mi;
                default:
                    return CPDFMeasure.pt_cm;
            }
        }

        /// <summary>
        /// Precision as stored in a measure annotation (10 to the number of decimals)
        /// </summary>
        public static int GetMeasureSavePrecision()
        {
            return (int)Math.Pow(10, Precision);
        }

        /// <summary>
        /// Number of decimals of a stored precision
        /// </summary>
        public static int GetMeasureShowPrecision(int savePrecision)
        {
            return Math.Abs(savePrecision).ToString().Length - 1;
        }

        public static string GetPrecisionData(double value)
        {
            return value.ToString("F" + Math.Max(0, Precision), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends the measure of a distance annotation after it changed
        /// </summary>
        internal static void PostMeasureInfo(object sender, CPDFLineAnnotation annot)
        {
            PostMeasure(sender, annot?.GetDistanceMeasure());
        }

        /// <summary>
        /// Sends the measure of a perimeter annotation after it changed
        /// </summary>
        internal static void PostMeasureInfo(object sender, CPDFPolylineAnnotation annot)
        {
            PostMeasure(sender, annot?.GetPerimeterMeasure());
        }

        private static void PostMeasure(object sender, CPDFMeasure measure)
        {
            if (measure == null || measure.MeasureInfo == null)
            {
                return;
            }
            CPDFMeasureInfo info = measure.MeasureInfo;
            InvokeMeasureChangeEvent(sender, new MeasureEventArgs
            {
                Type = measure.MeasureType,
                Distance = measure.GetFormatValue(),
                RulerBase = info.RulerBase,
                RulerBaseUnit = info.RulerBaseUnit,
                RulerTranslate = info.RulerTranslate,
                RulerTranslateUnit = info.RulerTranslateUnit,
                Precision = GetMeasureShowPrecision(info.Precision)
            });
        }
    }
}
