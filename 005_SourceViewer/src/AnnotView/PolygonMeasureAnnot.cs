/*
 * Shows a measured polygon (area) annotation on a PDF page and lets the user move one vertex or
 * the whole shape. The constructor converts the annotation's PDF points into 96-per-inch page
 * units in PolygonPoints. Raw drawing renders the annotation's own appearance into a cached
 * PaintBitmap. During a drag, HandleAnnotPress picks a vertex or the whole shape, HandleAnnotMove
 * clamps the offset to the page, and DrawMove previews it in MovePolygonPoints. SaveChangeInternal
 * writes the moved points back, recomputes the area and length captions and raises a
 * measure-change event. UpdateAnnotInternal applies edited style, text and lock attributes.
 */
using GalleFen.Import;
using GalleFen.Measure;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo.AnnotView
{
    /// <summary>
    /// Visual implementation of Polygon annotation
    /// </summary>
    class PolygonMeasureAnnot : VisualElement
    {
        /// <summary>
        /// Vertices in page units at 96 per inch and zoom 1, before the crop offset; every screen
        /// mapping multiplies them by CurrentZoom and adds the page offset.
        /// </summary>
        internal PointCollection PolygonPoints { get; set; }

        /// <summary>
        /// Screen-space copy of the vertices with the drag offset applied, rebuilt by each DrawMove
        /// and read by SaveChangeInternal to compute the new PDF points.
        /// </summary>
        internal PointCollection MovePolygonPoints { get; set; }

        internal Pen DrawPen { get; set; }

        /// <summary>
        /// Filled from the annotation's background colour, or transparent when it has none.
        /// </summary>
        public SolidColorBrush FillBrush;

        /// <summary>
        /// Cached render of the annotation's appearance; setting it to null makes the next
        /// DrawImageAP render it again.
        /// </summary>
        internal BitmapImage PaintBitmap { get; set; }
        /// <summary>
        /// Gets or sets the page rotation
        /// </summary>
        int PageRotation { get; set; }

        /// <summary>
        /// Constructor of the Polygon annotation
        /// </summary>
        /// <param name="annot">CPDFAnnotation instance</param>
        /// <param name="annotIndex">Annotation index within the page</param>
        internal PolygonMeasureAnnot(CPDFAnnotation annot, int annotIndex)
        : base(annot, annotIndex)
        {
            PolygonPoints = new PointCollection();
            MovePolygonPoints = new PointCollection();

            // The constructor assumes the annotation is a polygon annotation; every later cast of
            // AnnotCore relies on the same type.
            CPDFPolygonAnnotation ComAnnot = annot as CPDFPolygonAnnotation;
            DrawPen = new System.Windows.Media.Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(ComAnnot.LineColor[0], ComAnnot.LineColor[1], ComAnnot.LineColor[2])), ComAnnot.LineWidth);
            if (ComAnnot.HasBgColor)
            {
                FillBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(ComAnnot.BgColor[0], ComAnnot.BgColor[1], ComAnnot.BgColor[2]));
            }
            else
            {
                FillBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
            DrawPen.Brush.Opacity = ComAnnot.Transparency / 255.0;

            if (ComAnnot.Dash != null && ComAnnot.Dash.Length > 0 && ComAnnot.LineWidth > 0)
            {
                // WPF dash lengths are multiples of the pen thickness, so each absolute dash
                // length is divided by LineWidth; a dash of 6 with width 2 becomes 3. The
                // LineWidth > 0 check keeps this from dividing by zero.
                var dashStyleTemp = new DashStyle();
                foreach (var dash in ComAnnot.Dash)
                {
                    dashStyleTemp.Dashes.Add(dash / ComAnnot.LineWidth);
                }
                DrawPen.DashStyle = dashStyleTemp;
                DrawPen.DashCap = PenLineCap.Flat;
            }
            foreach (var cpoint in ComAnnot.Points)
            {
                // PDF points are 72 per inch and WPF units 96 per inch, so each coordinate is
                // scaled by 96/72; a point at x = 72 becomes 96.
                PolygonPoints.Add(new Point(cpoint.x / 72.0 * 96.0, cpoint.y / 72.0 * 96.0));
            }

            DrawPen = new Pen(new SolidColorBrush(System.Windows.Media.Colors.Red), 2);
        }

        /// <summary>
        /// Draw the activated annotation
        /// </summary>
        protected override void DrawActive()
        {
            // Draws a 4-unit handle at each vertex, then a padded rectangle around the
            // annotation's bounds.
            Rect paintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
            foreach (var point in PolygonPoints)
            {
                // Page-to-screen mapping used throughout: value times zoom, plus the page's paint
                // offset, minus the crop margin times zoom. At zoom 2 with offset left 10 and no
                // crop, X = 96 maps to 202.
                Point pointOffset = new Point(point.X * CurrentZoom + paintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, point.Y * CurrentZoom + paintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
                DrawContext?.DrawEllipse(ActiveBorderBrush, ActivePen, pointOffset, 4, 4);
            }
            if (PolygonPoints != null && PolygonPoints.Count > 1)
            {
                var polygonAnnotation = AnnotCore as CPDFPolygonAnnotation;
                if (polygonAnnotation.IsValid())
                {
                    var rect = polygonAnnotation.GetRect();
                    double left = rect.left / 72.0f * 96;
                    double top = rect.top / 72.0f * 96;
                    double right = rect.right / 72.0f * 96;
                    double bottom = rect.bottom / 72.0f * 96;
                    // The bounds are widened by OutBoundPadding on every side, so width and height
                    // grow by twice the padding.
                    Rect drawingRect = new Rect(left * CurrentZoom + paintOffset.Left - VisualElement.OutBoundPadding - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, top * CurrentZoom + paintOffset.Top - VisualElement.OutBoundPadding - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom,
                           (right - left) * CurrentZoom + VisualElement.OutBoundPadding * 2, (bottom - top) * CurrentZoom + VisualElement.OutBoundPadding * 2);
                    DrawContext?.DrawRectangle(null, ActivePen, drawingRect);
                }
            }
        }

        /// <summary>
        /// Renders the annotation's normal appearance into PaintBitmap at the given zoom; the
        /// parameter shadows the CurrentZoom property.
        /// </summary>
        private void GetPolygonMeasureImage(double CurrentZoom)
        {
            var annot = AnnotCore as CPDFPolygonAnnotation;
            if (annot.IsValid())
            {
                var rect = annot.GetRect();
                // ClientRect is set from the annotation rectangle using Helpers.Dpi rather than a
                // fixed 96.
                ClientRect.ClientRect = new System.Windows.Rect(rect.left / 72.0f * Helpers.Dpi, rect.top / 72.0f * Helpers.Dpi, rect.width() / 72.0f * Helpers.Dpi, rect.height() / 72.0f * Helpers.Dpi);

                int w = (int)(ClientRect.Width * CurrentZoom);
                // Width and height are clamped to at least 1 so a tiny or empty rectangle still
                // yields a valid bitmap.
                w = w < 1 ? 1 : w;
                int h = (int)(ClientRect.Height * CurrentZoom);
                h = h < 1 ? 1 : h;
                var imageRect = new System.Windows.Rect(0, 0, w, h);
                var _pageRotation = PageRotation;
                Matrix matrix = new Matrix();
                // Rotating the rectangle about its centre by a quarter turn per rotation step
                // swaps its bounding width and height for odd steps; a 200 x 100 rectangle at step
                // 1 gives a 100 x 200 buffer.
                matrix.RotateAt(-90 * _pageRotation, w / 2, h / 2);
                imageRect.Transform(matrix);
                // Four bytes per pixel, matching the Bgra32 format used below.
                byte[] bitmap = new byte[(int)imageRect.Width * (int)imageRect.Height * 4];
                annot.RenderAnnot((int)imageRect.Width, (int)imageRect.Height, bitmap, CPDFAppearanceType.Normal);
                WriteableBitmap writeableBitmap = new WriteableBitmap((int)imageRect.Width, (int)imageRect.Height, Helpers.Dpi, Helpers.Dpi, System.Windows.Media.PixelFormats.Bgra32, null);
                // Stride is width times 4 bytes, with no row padding.
                writeableBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, (int)imageRect.Width, (int)imageRect.Height), bitmap, (int)imageRect.Width * 4, 0);

                // The pixels are encoded to PNG and loaded back as a BitmapImage so that its
                // Rotation can turn the image back to page orientation.
                PaintBitmap = new BitmapImage();
                MemoryStream stream = new MemoryStream();
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(writeableBitmap));
                encoder.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);

                PaintBitmap.BeginInit();
                PaintBitmap.StreamSource = stream;
                // OnLoad reads the whole stream during EndInit, so the image does not depend on
                // the stream afterwards.
                PaintBitmap.CacheOption = BitmapCacheOption.OnLoad;
                // The cast maps 0 to 3 onto Rotate0 to Rotate270.
                PaintBitmap.Rotation = (Rotation)PageRotation;
                PaintBitmap.EndInit();
            }
        }

        /// <summary>
        /// Draws the ap image
        /// </summary>
        private void DrawImageAP()
        {

            var measureAnnot = AnnotCore as CPDFPolygonAnnotation;
            {
                Rect offset = Helpers.GetDpiUnrelatedRect(PaintOffset);
                Rect drawRect = Helpers.GetDpiUnrelatedRect(PaintRect);
                // Re-renders only when nothing is cached or the page rotation changed; otherwise
                // the stored PaintRect is reused.
                if (PaintBitmap == null || PageRotation != Rotation)
                {
                    PageRotation = Rotation;
                    GetPolygonMeasureImage(CurrentZoom);
                    var rect = (AnnotCore as CPDFAnnotation).GetRect();
                    // Annotation rectangle in 96-per-inch units; unlike the vertex mapping, no
                    // crop margin is subtracted here.
                    var doubleRect = new Rect(rect.left / 72.0 * 96.0, rect.top / 72.0 * 96.0, (rect.right - rect.left) / 72.0 * 96.0, (rect.bottom - rect.top) / 72.0 * 96.0);
                    drawRect = new Rect(doubleRect.Left * CurrentZoom + offset.Left, doubleRect.Top * CurrentZoom + offset.Top, doubleRect.Width * CurrentZoom, doubleRect.Height * CurrentZoom);
                    // The screen rectangle is stored back in DPI-related form so later calls can
                    // reuse it without recomputing.
                    PaintRect = Helpers.GetDpiRelatedRect(drawRect);
                }
                // Opacity is pushed for the image only and popped straight after, so other drawing
                // is not affected.
                DrawContext?.PushOpacity(((CPDFAnnotation)measureAnnot).GetTransparency()/ 255.0);
                DrawContext?.DrawImage(PaintBitmap, new Rect((int)drawRect.Left, (int)drawRect.Top, (int)drawRect.Width, (int)drawRect.Height));
                DrawContext?.Pop();
            }
        }

        /// <summary>
        /// Draws raw annotation
        /// </summary>
        protected override void DrawRaw()
        {
            DrawImageAP();
        }

        /// <summary>
        /// Draws the moved annotation
        /// </summary>
        protected override void DrawMove()
        {
            // Draws the handles at the original positions first, then outlines the moved polygon
            // over them.
            this.DrawActive();
            MovePolygonPoints.Clear();
            Rect paintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
            foreach (var point in PolygonPoints)
            {
                Point movePoint = new Point(point.X * CurrentZoom + paintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, point.Y * CurrentZoom + paintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
                MovePolygonPoints.Add(movePoint);
            }

            // ControlPointIndex is 1-based: values 1 to Count move a single vertex, and any other
            // value (Count + 1 from HandleAnnotPress) moves every vertex.
            if (ControlPointIndex > 0 && ControlPointIndex <= PolygonPoints.Count)
            {
                var ClickPoint = MovePolygonPoints[ControlPointIndex - 1];
                ClickPoint.X += OffsetPos.X;
                ClickPoint.Y += OffsetPos.Y;
                MovePolygonPoints[ControlPointIndex - 1] = ClickPoint;
            }
            else
            {
                for (int i = 0; i < MovePolygonPoints.Count; i++)
                {
                    var point = MovePolygonPoints[i];
                    point.X += OffsetPos.X;
                    point.Y += OffsetPos.Y;
                    MovePolygonPoints[i] = point;
                }
            }

            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure();
            pathFigure.StartPoint = MovePolygonPoints[0];
            PolyLineSegment polyLineSegment = new PolyLineSegment();
            for (int i = 1; i < MovePolygonPoints.Count; i++)
            {
                polyLineSegment.Points.Add(MovePolygonPoints[i]);
            }

            // Appending the first point again closes the outline; with one vertex nothing is
            // appended and no segment is added.
            if (MovePolygonPoints.Count > 1)
            {
                polyLineSegment.Points.Add(MovePolygonPoints[0]);
            }

            if (polyLineSegment.Points.Count > 0)
            {
                pathFigure.Segments.Add(polyLineSegment);
            }

            if (pathFigure.Segments.Count > 0)
            {
                pathGeometry.Figures.Add(pathFigure);
            }
            // The geometry is drawn with no fill, only the active pen.
            DrawContext?.DrawGeometry(null, ActivePen, pathGeometry);
        }

        /// <summary>
        /// Change the zoom factor of the annotation
        /// </summary>
        /// <param name="zoom">zoom factor of the annotation</param>
        public override void ArrangeZoom(double zoom)
        {
            if (CurrentZoom != zoom)
            {
                base.ArrangeZoom(zoom);
                GetPolygonMeasureImage(CurrentZoom);
            }
        }

        /// <summary>
        /// Handing annotation pressed
        /// </summary>
        /// <param name="ClickPoint">mouse pressed point</param>
        public override void HandleAnnotPress(Point ClickPoint)
        {
            // Resets the drag offset and picks the drag target: the first vertex within 16 units
            // of the click, else the whole shape.
            OffsetPos = new Point(0, 0);
            Rect paintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
            foreach (var point in PolygonPoints)
            {
                Point pointOffset = new Point(point.X * CurrentZoom + paintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, point.Y * CurrentZoom + paintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
                // Hit test uses straight-line distance on screen, so the radius does not change
                // with zoom.
                if ((pointOffset - ClickPoint).Length < 16)
                {
                    // IndexOf returns the first equal point, so duplicate vertices always resolve
                    // to the earliest one.
                    ControlPointIndex = PolygonPoints.IndexOf(point) + 1;
                    return;
                }
            }
            // Count + 1 falls outside the vertex range and selects a whole-shape move.
            ControlPointIndex = PolygonPoints.Count + 1;
        }

        /// <summary>
        /// Handing annotation moved
        /// </summary>
        /// <param name="NewOffset">new offset of movement</param>
        public override void HandleAnnotMove(Point NewOffset)
        {
            // A locked annotation keeps its current offset and ignores movement.
            if (AnnotLocked)
            {
                return;
            }

            Rect paintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
            // Each axis is checked on its own; if the new offset would push the dragged vertex
            // past the page's paint rectangle, that axis keeps its previous offset. With a vertex
            // at screen X 100, page left 50 and a new X offset of -60, 40 < 50, so X stays
            // unchanged.
            if (ControlPointIndex > 0 && ControlPointIndex <= PolygonPoints.Count)
            {
                var ClickPoint = PolygonPoints[ControlPointIndex - 1];
                ClickPoint = new Point(ClickPoint.X * CurrentZoom + paintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, ClickPoint.Y * CurrentZoom + paintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
                if (ClickPoint.X + NewOffset.X < paintOffset.Left || ClickPoint.X + NewOffset.X > paintOffset.Right)
                {
                    NewOffset.X = OffsetPos.X;
                }
                if (ClickPoint.Y + NewOffset.Y < paintOffset.Top || ClickPoint.Y + NewOffset.Y > paintOffset.Bottom)
                {
                    NewOffset.Y = OffsetPos.Y;
                }
            }
            else
            {
                // For a whole-shape move the screen bounding box of all vertices must stay inside
                // the page on each axis.
                var xmin = PolygonPoints.Select(x => x.X).AsEnumerable().Min();
                var xmax = PolygonPoints.Select(x => x.X).AsEnumerable().Max();
                var ymin = PolygonPoints.Select(x => x.Y).AsEnumerable().Min();
                var ymax = PolygonPoints.Select(x => x.Y).AsEnumerable().Max();
                xmin = xmin * CurrentZoom + paintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom;
                xmax = xmax * CurrentZoom + paintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom;
                ymin = ymin * CurrentZoom + paintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom;
                ymax = ymax * CurrentZoom + paintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom;
                if (xmin + NewOffset.X < paintOffset.Left || xmax + NewOffset.X > paintOffset.Right)
                {
                    NewOffset.X = OffsetPos.X;
                }
                if (ymin + NewOffset.Y < paintOffset.Top || ymax + NewOffset.Y > paintOffset.Bottom)
                {
                    NewOffset.Y = OffsetPos.Y;
                }
            }
            // Stores the accepted offset for DrawMove and SaveChangeInternal.
            OffsetPos = NewOffset;
        }

        /// <summary>
        /// Save changed internal
        /// </summary>
        /// <param name="CurrentZoom">changed zoom when saved</param>
        /// <returns>always false</returns>
        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            try
            {
                // Offsets of 1 screen unit or less on both axes are ignored and nothing is saved.
                if (Math.Abs(OffsetPos.X) > 1 || Math.Abs(OffsetPos.Y) > 1)
                {
                    if (MovePolygonPoints.Count > 0)
                    {
                        Rect paintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
                        var polygonPoints = new List<CPoint>();
                        PolygonPoints.Clear();
                        foreach (var point in MovePolygonPoints)
                        {
                            // Inverts the page-to-screen mapping: subtract the paint offset,
                            // divide by zoom, add the crop margin. This gives page units at 96 per
                            // inch.
                            var calcution = new Point((point.X - paintOffset.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (point.Y - paintOffset.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                            PolygonPoints.Add(calcution);
                            // Converts back to PDF points with 72/96; 96 units become 72 points.
                            polygonPoints.Add(new CPoint((float)(calcution.X / 96 * 72), (float)(calcution.Y / 96 * 72)));
                        }

                        (AnnotCore as CPDFPolygonAnnotation).SetPoints(polygonPoints);

                        var polygonAnnotation = AnnotCore as CPDFPolygonAnnotation;

                        // Bounding box of the new points in PDF points, used below as the
                        // annotation rectangle.
                        var xmin = polygonPoints.Select(x => x.x).AsEnumerable().Min();

                        var xmax = polygonPoints.Select(x => x.x).AsEnumerable().Max();
                        var ymin = polygonPoints.Select(x => x.y).AsEnumerable().Min();
                        var ymax = polygonPoints.Select(x => x.y).AsEnumerable().Max();

                        var areaMeasure = polygonAnnotation.GetAreaMeasure();

                        if (areaMeasure != null)
                        {
                            // Re-applies the current measure info and scale, then lets the measure
                            // recompute before the rectangle and appearance are updated.
                            var MeasureInfo = areaMeasure.MeasureInfo;
                            areaMeasure.SetMeasureInfo(MeasureInfo);
                            areaMeasure.SetMeasureScale(MeasureInfo.RulerBase, MeasureInfo.RulerBaseUnit, MeasureInfo.RulerTranslate, MeasureInfo.RulerTranslateUnit);

                            areaMeasure.UpdateAnnotMeasure();

                            polygonAnnotation.SetRect(new CRect((float)xmin, (float)ymax, (float)xmax, (float)ymin));
                            polygonAnnotation.UpdateAp();

                            // Area and perimeter values are read after UpdateAp so they reflect
                            // the saved points.
                            var measurementResults = areaMeasure.GetMeasurementResults(CPDFCaptionType.CPDF_CAPTION_AREA);
                            var lengthResults = areaMeasure.GetMeasurementResults(CPDFCaptionType.CPDF_CAPTION_LENGTH);

                            var measureEventArgs = new MeasureEventArgs();
                            measureEventArgs.RulerTranslateUnit = MeasureInfo.RulerTranslateUnit;
                            measureEventArgs.RulerTranslate = MeasureInfo.RulerTranslate;
                            measureEventArgs.RulerBase = MeasureInfo.RulerBase;
                            measureEventArgs.RulerBaseUnit = MeasureInfo.RulerBaseUnit;
                            measureEventArgs.Precision = MeasureSetting.GetMeasureShowPrecision(MeasureInfo.Precision);
                            measureEventArgs.Type = CPDFMeasureType.CPDF_AREA_MEASURE;
                            NumberFormatInfo format = new NumberFormatInfo();
                            // Decimal places come from the digit count of the precision minus one:
                            // precision 100 gives "100", length 3, so 2 decimals; precision 1
                            // gives 0.
                            format.NumberDecimalDigits = Math.Abs(MeasureInfo.Precision).ToString().Length - 1;
                            measureEventArgs.Distance = lengthResults.ToString("N", format) + " " + MeasureInfo.RulerTranslateUnit;
                            // The "N" format adds group separators, and the area unit is prefixed
                            // with "sq".
                            measureEventArgs.Area = measurementResults.ToString("N", format) + " sq " + MeasureInfo.RulerTranslateUnit;
                            MeasureSetting.InvokeMeasureChangeEvent(this, measureEventArgs);
                        }
                    }
                    // Clearing PaintBitmap makes DrawRaw render the updated appearance, and the
                    // offset is reset for the next drag.
                    MovePolygonPoints.Clear();
                    PaintBitmap = null;
                    OffsetPos = new Point(0, 0);
                    OpenDraw();
                    DrawRaw();
                    CloseDraw();
                    var viewer = Parent as PagesViewer;
                    if (viewer != null && viewer.UndoManager != null)
                    {
                        // Marks the document as having unsaved changes.
                        viewer.UndoManager.CanSave = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Returns false on every path, including after an exception caught above.
            return false;
        }

        /// <summary>
        /// Get the dictionary of annotation attributes
        /// </summary>
        /// <returns>Annotation attribute dictionary</returns>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // Builds the current style and text attributes of the annotation, keyed by attribute
            // type.
            Dictionary<AnnotAttrib, object> attribDic = new Dictionary<AnnotAttrib, object>();
            CPDFPolygonAnnotation annot = AnnotCore as CPDFPolygonAnnotation;
            var dash = new DashStyle();
            // Dash values are copied as stored, not divided by line width as in the constructor.
            if (annot.Dash != null && annot.Dash.Length > 0)
            {
                foreach (var f in annot.Dash)
                {
                    dash.Dashes.Add(f);
                }
            }

            attribDic[AnnotAttrib.LineStyle] = dash;
            attribDic[AnnotAttrib.Thickness] = annot.LineWidth;
            attribDic[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(annot.LineColor[0], annot.LineColor[1], annot.LineColor[2]);
            if (annot.HasBgColor)
            {
                attribDic[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(annot.BgColor[0], annot.BgColor[1], annot.BgColor[2]);
            }
            else
            {
                attribDic[AnnotAttrib.FillColor] = System.Windows.Media.Colors.Transparent;
            }
            // Transparency is stored as 0 to 255 and given here as 0 to 1; 255 becomes 1.0.
            attribDic[AnnotAttrib.Transparency] = annot.Transparency / 255.0;

            var attrib = annot.GetTextAttribute();
            attribDic[AnnotAttrib.FontName] = attrib.FontName;
            attribDic[AnnotAttrib.FontSize] = attrib.FontSize;
            attribDic[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(attrib.FontColor[0], attrib.FontColor[1], attrib.FontColor[2]);
            // Bold and italic are derived from the font name, not stored separately.
            attribDic[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(attrib.FontName);
            attribDic[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(attrib.FontName);

            attribDic[AnnotAttrib.NoteText] = annot.GetContent();
            attribDic[AnnotAttrib.Locked] = annot.GetIsLocked();
            attribDic[AnnotAttrib.Author] = AnnotCore.GetAuthor();

            return attribDic;
        }

        /// <summary>
        /// Give the event arguments
        /// </summary>
        /// <returns>Annotation handler event arguments</returns>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            // Collects the same properties as GetAnnotAttrib into a PolygonMeasureArgs, adding
            // dates, author, client rectangle and page and annotation indexes.
            PolygonMeasureArgs args = new PolygonMeasureArgs();
            args.AnnotVisual = this;
            CPDFPolygonAnnotation annot = AnnotCore as CPDFPolygonAnnotation;
            args.LineColor = System.Windows.Media.Color.FromRgb(annot.LineColor[0], annot.LineColor[1], annot.LineColor[2]);
            if (annot.HasBgColor)
            {
                args.FillColor = System.Windows.Media.Color.FromRgb(annot.BgColor[0], annot.BgColor[1], annot.BgColor[2]);
            }
            else
            {
                args.FillColor = System.Windows.Media.Colors.Transparent;
            }
            args.LineWidth = annot.LineWidth;
            args.Transparency = annot.Transparency / 255.0;
            var dash = new DashStyle();
            if (annot.Dash != null && annot.Dash.Length > 0)
            {
                foreach (var f in annot.Dash)
                {
                    dash.Dashes.Add(f);
                }
            }

            args.LineDash = dash;
            var attrib = annot.GetTextAttribute();
            args.FontName = attrib.FontName;
            args.FontSize = attrib.FontSize;
            args.FontColor = System.Windows.Media.Color.FromRgb(attrib.FontColor[0], attrib.FontColor[1], attrib.FontColor[2]);
            args.IsBold = CTextAttribute.CFontNameHelper.IsBold(attrib.FontName);
            args.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(attrib.FontName);

            args.Content = annot.GetContent();
            args.Locked = annot.GetIsLocked();

            args.CreateTime = annot.GetCreationDate();
            args.UpdateTime = annot.GetModifyDate();
            args.Author = annot.GetAuthor();

            // ClientRect reflects the last GetPolygonMeasureImage call.
            args.ClientRect = ClientRect;

            args.AnnotIndex = AnnotIndex;
            args.PageIndex = PageIndex;

            return args;
        }

        /// <summary>
        /// Update the annotation properties internal
        /// </summary>
        /// <param name="Args">Annotation handler arguments</param>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            CPDFPolygonAnnotation annot = AnnotCore as CPDFPolygonAnnotation;
            PolygonMeasureArgs args = Args as PolygonMeasureArgs;
            // Style changes are written to the annotation only when the attribute is in
            // ChangedAttribList and IsNeedSave is set.
            if (args.ChangedAttribList.Contains(AnnotAttrib.Thickness) && args.IsNeedSave)
            {
                annot.SetLineWidth((float)args.LineWidth);
            }

            if (args.ChangedAttribList.Contains(AnnotAttrib.Color) && args.IsNeedSave)
            {
                byte[] color = new byte[] { args.LineColor.R, args.LineColor.G, args.LineColor.B };
                annot.SetLineColor(color);
            }

            if (args.ChangedAttribList.Contains(AnnotAttrib.FillColor) && args.IsNeedSave)
            {
                byte[] color = new byte[] { args.FillColor.R, args.FillColor.G, args.FillColor.B };
                annot.SetBgColor(color);
            }

            if (args.ChangedAttribList.Contains(AnnotAttrib.Transparency) && args.IsNeedSave)
            {
                // Converts 0 to 1 back to 0 to 255; 0.5 gives 127.5, which Math.Round rounds to
                // the even value 128.
                byte tran = (byte)Math.Round(args.Transparency * 255);
                annot.SetTransparency(tran);
            }

            if (args.ChangedAttribList.Contains(AnnotAttrib.LineStyle) && args.LineDash != null)
            {

                // An empty dash list means a solid border, and a non-empty one a dashed border
                // with the given lengths.
                if (args.LineDash.Dashes.Count == 0)
                {
                    if (args.IsNeedSave)
                    {
                        annot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[] { });
                    }
                }
                else
                {
                    List<float> dashList = new List<float>();
                    var tempDash = new DashStyle();
                    foreach (var dash in args.LineDash.Dashes)
                    {
                        dashList.Add((float)dash);
                        tempDash.Dashes.Add(dash / annot.LineWidth);
                    }
                    if (args.IsNeedSave)
                    {
                        annot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dashList.ToArray());
                    }
                }
            }
            if (args.ChangedAttribList.Contains(AnnotAttrib.NoteText) && args.IsNeedSave && args.Content != null)
            {
                AnnotCore.SetContent(args.Content);
            }
            // Lock state and author are applied whenever listed, even when IsNeedSave is false.
            if (args.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = args.Locked;
                annot.SetIsLocked(args.Locked);
            }
            if (args.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(args.Author);
            }

            // Font changes go to the measure's text attribute and are only applied when the
            // annotation is measured and has an area measure.
            if (annot.IsMersured())
            {
                var areaMeasure = annot.GetAreaMeasure();
                if (areaMeasure != null)
                {
                    var textAttribute = areaMeasure.TextAttribute;
                    bool IsNeedSetStyle = false;

                    if (args.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                    {
                        byte[] fontcolor = new byte[] { args.FontColor.R, args.FontColor.G, args.FontColor.B };
                        textAttribute.FontColor = fontcolor;
                        IsNeedSetStyle = true;
                    }
                    if (args.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                    {
                        textAttribute.FontSize = (float)args.FontSize;
                        IsNeedSetStyle = true;
                    }
                    if (args.ChangedAttribList.Contains(AnnotAttrib.IsBold) || args.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || args.ChangedAttribList.Contains(AnnotAttrib.FontName))
                    {
                        IsNeedSetStyle = true;
                    }
                    if (IsNeedSetStyle)
                    {
                        // The font family is reduced to Times, Courier or the Helvetica default by
                        // substring match, then combined with the bold and italic flags.
                        string FByFont = "Helvetica";
                        if (!String.IsNullOrEmpty(args.FontName))
                        {
                            if (args.FontName.Contains("Times"))
                            {
                                FByFont = "Times";
                            }
                            else if (args.FontName.Contains("Courier"))
                            {
                                FByFont = "Courier";
                            }
                        }
                        textAttribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(FByFont), args.IsBold, args.IsItalic);
                    }
                    if (IsNeedSetStyle)
                    {
                        areaMeasure.SetTextAttribute(textAttribute);
                    }
                }
            }


            // Saving refreshes the appearance, stamps the modify date and marks the document as
            // changed.
            if (args.IsNeedSave)
            {
                annot.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                var viewer = Parent as PagesViewer;
                if (viewer != null && viewer.UndoManager != null)
                {
                    viewer.UndoManager.CanSave = true;
                }
            }
            if (args.IsNeedDraw)
            {
                // Dropping the cached bitmap forces Draw to render the updated appearance.
                PaintBitmap = null;
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }
    }
}
