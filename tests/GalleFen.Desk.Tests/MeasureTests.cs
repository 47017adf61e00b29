using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalleFen.Import;
using GalleFen.Measure;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class MeasureTests
    {
        private static List<CPoint> Points(params float[] xy)
        {
            var points = new List<CPoint>();
            for (int i = 0; i < xy.Length; i += 2)
                points.Add(new CPoint(xy[i], xy[i + 1]));
            return points;
        }

        [Fact]
        public void DistanceMeasure()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            var line = (CPDFLineAnnotation)document.PageAtIndex(0).CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_LINE);
            Assert.True(line.SetLinePoints(new CPoint(100, 100), new CPoint(172, 100)));
            CPDFDistanceMeasure measure = line.GetDistanceMeasure();
            Assert.True(line.IsMersured());

            // 72 pt are 2.54 cm on paper; at 1 cm = 2 m that is 5.08 m
            Assert.True(measure.SetMeasureScale(1, CPDFMeasure.CPDF_CM, 2, CPDFMeasure.CPDF_M));
            Assert.Equal("1 cm = 2 m", measure.GetMeasureScale());
            Assert.Equal("m", measure.MeasureInfo.Unit);
            Assert.Equal(CPDFMeasure.pt_cm, measure.MeasureInfo.Factor, 9);
            Assert.Equal(5.08, measure.GetMeasurementResults(CPDFCaptionType.CPDF_CAPTION_LENGTH), 6);
            Assert.Equal("5.08 m", measure.GetFormatValue());

            CPDFMeasureInfo info = measure.MeasureInfo;
            info.Precision = CPDFMeasure.PRECISION_VALUE_THREE;
            info.DecimalSymbol = ",";
            Assert.True(measure.SetMeasureInfo(info));
            Assert.True(measure.SetLabel("Width"));
            Assert.True(measure.SetLeadLength(12));
            Assert.True(measure.SetLeadOffset(3));
            Assert.True(measure.UpdateAnnotMeasure());
            Assert.Equal("Width 5,080 m", line.GetContent());

            // the measure is kept in the file
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();
            document = CPDFDocument.InitWithFilePath(path);
            measure = ((CPDFLineAnnotation)document.PageAtIndex(0).GetAnnotations().Single()).GetDistanceMeasure();
            Assert.Equal(1000, measure.MeasureInfo.Precision);
            Assert.Equal(2, measure.MeasureInfo.RulerTranslate);
            Assert.Equal("Width", measure.GetLabel());
            Assert.Equal(new[] { 12f, 3f, 0f }, new[] { measure.GetLeadLength(), measure.GetLeadOffset(), measure.GetLeadExtension() });
            Assert.Equal("5,080 m", measure.GetFormatValue());
        }

        [Fact]
        public void AreaAndPerimeterMeasure()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFPage page = document.PageAtIndex(0);
            var polygon = (CPDFPolygonAnnotation)page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_POLYGON);
            Assert.True(polygon.SetPoints(Points(100, 100, 172, 100, 172, 172, 100, 172)));
            CPDFAreaMeasure area = polygon.GetAreaMeasure();
            Assert.Equal(2.54 * 2.54, area.GetMeasurementResults(CPDFCaptionType.CPDF_CAPTION_AREA), 6);
            Assert.Equal(4 * 2.54, area.GetMeasurementResults(CPDFCaptionType.CPDF_CAPTION_LENGTH), 6);
            Assert.Equal("6.45 cm\u00b2", area.GetFormatValue());

            var polyline = (CPDFPolylineAnnotation)page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_POLYLINE);
            Assert.True(polyline.SetPoints(Points(100, 100, 172, 100, 172, 172)));
            CPDFPerimeterMeasure perimeter = polyline.GetPerimeterMeasure();
            Assert.True(perimeter.SetMeasureScale(1, CPDFMeasure.CPDF_IN, 1, CPDFMeasure.CPDF_FT));
            Assert.Equal(2, perimeter.GetMeasurementResults(CPDFCaptionType.CPDF_CAPTION_LENGTH), 6);
            Assert.Equal("2.00 ft", perimeter.GetFormatValue());
        }

        [Fact]
        public void TwoPointPolygonHasNoArea()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            var polygon = (CPDFPolygonAnnotation)document.PageAtIndex(0).CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_POLYGON);
            Assert.True(polygon.SetPoints(Points(100, 100, 172, 172)));
            Assert.Equal(0, polygon.GetAreaMeasure().GetMeasurementResults(CPDFCaptionType.CPDF_CAPTION_AREA));
        }

        // A line of 540 pt (7.5 in) measured in inches, shown with the precision and display given.
        private static string InchesShown(int precision, string display)
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            var line = (CPDFLineAnnotation)document.PageAtIndex(0).CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_LINE);
            Assert.True(line.SetLinePoints(new CPoint(36, 100), new CPoint(576, 100)));
            CPDFDistanceMeasure measure = line.GetDistanceMeasure();
            Assert.True(measure.SetMeasureScale(1, CPDFMeasure.CPDF_IN, 1, CPDFMeasure.CPDF_IN));
            CPDFMeasureInfo info = measure.MeasureInfo;
            info.Precision = precision;
            info.Display = display;
            Assert.True(measure.SetMeasureInfo(info));
            return measure.GetFormatValue();
        }

        [Fact]
        public void PrecisionZeroShowsWholeUnits() => Assert.Equal("8 in", InchesShown(CPDFMeasure.PRECISION_VALUE_ZERO, "D"));

        [Fact]
        public void FractionDisplayShowsAReducedFraction() => Assert.Equal("7 1/2 in", InchesShown(CPDFMeasure.PRECISION_VALUE_TWO, "F"));

        [Fact]
        public void QuickMeasureOfText()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            Rect box = document.PageAtIndex(0).GetTextContentRect(12, "Helvetica", "abcd\nab");
            Assert.Equal(new Rect(0, 0, 24, 24), box);
        }
    }
}
