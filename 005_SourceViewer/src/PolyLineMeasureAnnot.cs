/*
 * Shows a polyline measurement annotation on a page and lets the user edit it. The annotation's
 * PDF points (72 per inch) are turned into 96-per-inch page units, and the annotation is drawn
 * from a cached bitmap of its rendered appearance. While it is selected, the code draws vertex
 * handles and a live outline of the drag. A press picks either one vertex within 16 units or the
 * whole line, and each move stores a clamped OffsetPos that DrawMove applies to build
 * PolyLineMovePoints. SaveChangeInternal maps those screen points back to PDF points, rewrites the
 * annotation's points, rect and measure, then redraws. Style changes and shape changes set
 * PaintBitmap to null so the next image draw renders it again.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using GalleFen.Measure;
namespace MiveVo
{
    /// <summary>
    /// The methods that cast AnnotCore, and the constructor, expect the wrapped annotation to be a
    /// CPDFPolylineAnnotation and use the cast result directly.
    /// </summary>
    internal class PolyLineMeasureAnnot : VisualElement
    {
        /// <summary>
        /// Vertices in 96-per-inch page units at zoom 1. Screen position is X * zoom + paint offset
        /// left - crop left * zoom, and the same with top for Y.
        /// </summary>
        internal PointCollection PolyLinePoints { get; set; } = new PointCollection();

        /// <summary>
        /// Screen-space vertex positions during a drag. DrawMove fills this list and
        /// SaveChangeInternal reads it and then clears it.
        /// </summary>
        internal PointCollection PolyLineMovePoints { get; set; } = new PointCollection();

        internal System.Windows.Media.Pen DrawPen { get; set; }

        /// <summary>
        /// Cached rendering of the appearance at the zoom and PageRotation it was built with. Null
        /// means the next DrawImageAP renders it again.
        /// </summary>
        internal BitmapImage PaintBitmap { get; set; }
        /// <summary>
        /// Quarter turns the bitmap was rendered for. DrawImageAP compares this with Rotation to
        /// detect a page rotation change.
        /// </summary>
        private int PageRotation { get; set; }

        internal PolyLineMeasureAnnot(CPDFAnnotation annot, int annotIndex) : base(annot, annotIndex)
        {
            var polyLineAnnot = annot as CPDFPolylineAnnotation;

            // The first three LineColor bytes are taken as red, green and blue.
            DrawPen = new System.Windows.Media.Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(polyLineAnnot.LineColor[0], polyLineAnnot.LineColor[1], polyLineAnnot.LineColor[2])), polyLineAnnot.LineWidth);
            // Transparency is a byte from 0 to 255 scaled to an opacity from 0 to 1, so 128 gives
            // about 0.502.
            DrawPen.Brush.Opacity = polyLineAnnot.Transparency / 255.0;

            // Dashes are set only for a positive width, because each dash length is divided by the
            // width below.
            if (polyLineAnnot.Dash != null && polyLineAnnot.Dash.Length > 0 && polyLineAnnot.LineWidth > 0)
            {
                var dashStyle = new DashStyle();
                foreach (var item in polyLineAnnot.Dash)
                {
                    // WPF dash lengths are multiples of the pen thickness, so PDF lengths are
                    // divided by the width. A dash of 6 with width 2 becomes 3.
                    dashStyle.Dashes.Add(item / polyLineAnnot.LineWidth);
                }

                DrawPen.DashStyle = dashStyle;
                // Flat caps keep each dash at its exact length instead of extending it past its
                // ends.
                DrawPen.DashCap = PenLineCap.Flat;
            }

            foreach (var item in polyLineAnnot.Points)
            {
                // Converts 72-per-inch PDF points to 96-per-inch units, so x = 72 becomes 96.
                PolyLinePoints.Add(new System.Windows.Point(item.x / 72.0 * 96, item.y / 72.0 * 96));
            }
        }

        /// <summary>
        /// Draws a handle of radius 4 at each vertex in screen space. When there are at least two
        /// vertices, it also draws a frame around PaintRect.
        /// </summary>
        protected override void DrawActive()
        {

            var DpiUnrelatedPaintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
            foreach (var point in PolyLinePoints)
            {
                // Page units to screen: scale by zoom, add the paint offset, and remove the zoomed
                // crop so that cropped pages line up.
                var newPoint = new System.Windows.Point(point.X * this.CurrentZoom + DpiUnrelatedPaintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * this.CurrentZoom, point.Y * this.CurrentZoom + DpiUnrelatedPaintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * this.CurrentZoom);
                DrawContext?.DrawEllipse(ActiveBorderBrush, ActivePen, newPoint, 4.0, 4.0);
            }

            if (PolyLinePoints != null && PolyLinePoints.Count > 1)
            {
                Rect DpiRelatedECPaintRect = Helpers.GetDpiUnrelatedRect(PaintRect);
                // Grows the frame by OutBoundPadding on every side. X and Y move back by the
                // padding, and width and height grow by twice the padding.
                DpiRelatedECPaintRect.X -= OutBoundPadding;
                DpiRelatedECPaintRect.Y -= OutBoundPadding;
                DpiRelatedECPaintRect.Width += OutBoundPadding * 2;
                DpiRelatedECPaintRect.Height += OutBoundPadding * 2;
                DrawContext?.DrawRectangle(null, ActivePen, DpiRelatedECPaintRect);
            }
        }

        /// <summary>
        /// Renders the annotation's normal appearance into a BGRA buffer at the given zoom and
        /// turns it into PaintBitmap, rotated by PageRotation quarter turns.
        /// </summary>
        private void GetPolyLineMeasureImage(double CurrentZoom)
        {
            var polylineannot = AnnotCore as CPDFPolylineAnnotation;
            if (polylineannot.IsValid())
            {
                var rect = polylineannot.GetRect();
                // ClientRect is set from the annotation rect scaled by Helpers.Dpi over 72.
                ClientRect.ClientRect = new Rect(rect.left / 72.0f * Helpers.Dpi, rect.top / 72.0f * Helpers.Dpi, rect.width() / 72.0f * Helpers.Dpi, rect.height() / 72.0f * Helpers.Dpi);

                var pagebmpW = (int)(ClientRect.Width * CurrentZoom);
                // Each side is clamped to at least 1 pixel, so a zero-size annotation still yields
                // a bitmap with a valid size.
                pagebmpW = pagebmpW < 1 ? 1 : pagebmpW;
                var pagebmpH = (int)(ClientRect.Height * CurrentZoom);
                pagebmpH = pagebmpH < 1 ? 1 : pagebmpH;
                var PDFRect = new Rect(0, 0, pagebmpW, pagebmpH);

                var matrix = new System.Windows.Media.Matrix();
                // Rect.Transform returns the bounding box of the rotated rect. For odd quarter
                // turns the width and height swap, so a 200x100 rect becomes 100x200.
                matrix.RotateAt(-90 * PageRotation, pagebmpW / 2, pagebmpH / 2);

                PDFRect.Transform(matrix);


                // Bgra32 uses 4 bytes per pixel, so a 100x200 buffer holds 80000 bytes.
                var pixelByteBuffer = new byte[(int)PDFRect.Width * (int)PDFRect.Height * 4];
                polylineannot.RenderAnnot((int)PDFRect.Width, (int)PDFRect.Height, pixelByteBuffer, CPDFAppearanceType.Normal);

                var bitmapAnnot = new WriteableBitmap((int)PDFRect.Width, (int)PDFRect.Height, Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);
                // The stride is one row of pixels at 4 bytes each.
                bitmapAnnot.WritePixels(new Int32Rect(0, 0, (int)PDFRect.Width, (int)PDFRect.Height), pixelByteBuffer, (int)PDFRect.Width * 4, 0);

                PaintBitmap = new BitmapImage();
                using (var memoryStream = new MemoryStream())
                {
                    // The pixels go through an in-memory PNG so that a BitmapImage can decode them
                    // with a Rotation applied.
                    var encoder = new PngBitmapEncoder() { Frames = { BitmapFrame.Create(bitmapAnnot) } };
                    encoder.Save(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    PaintBitmap.BeginInit();
                    PaintBitmap.StreamSource = memoryStream;
                    // OnLoad reads the whole stream during EndInit, so the image stays usable
                    // after the memory stream is disposed.
                    PaintBitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // Expects PageRotation from 0 to 3, which the Rotation enum maps to 0, 90, 180
                    // and 270 degrees.
                    PaintBitmap.Rotation = (Rotation)PageRotation;
                    PaintBitmap.EndInit();
                }
            }
        }

        /// <summary>
        /// Draws PaintBitmap into the paint rect. If there is no bitmap, or the page rotation has
        /// changed, it first renders the bitmap again and recomputes PaintRect.
        /// </summary>
        private void DrawImageAP()
        {
            var polyLineAnnot = AnnotCore as CPDFPolylineAnnotation;

            Rect DpiRelatedECPaintRect = Helpers.GetDpiUnrelatedRect(PaintRect);

            if (PaintBitmap == null || this.PageRotation != this.Rotation)
            {
                // PageRotation is updated before rendering, because GetPolyLineMeasureImage reads
                // it for the buffer size and rotation.
                this.PageRotation = this.Rotation;
                GetPolyLineMeasureImage(CurrentZoom);

                var pdfRect = polyLineAnnot.GetRect();
                // The annotation rect in 96-per-inch units, with height taken as bottom minus top.
                var pageOffsetRect = new Rect(pdfRect.left / 72.0 * 96, pdfRect.top / 72.0 * 96, (pdfRect.right - pdfRect.left) / 72.0 * 96, (pdfRect.bottom - pdfRect.top) / 72.0 * 96);

                var DpiUnrelatedPaintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);

                DpiRelatedECPaintRect = new Rect(pageOffsetRect.Left * CurrentZoom + DpiUnrelatedPaintOffset.Left, pageOffsetRect.Top * CurrentZoom + DpiUnrelatedPaintOffset.Top, pageOffsetRect.Width * CurrentZoom, pageOffsetRect.Height * CurrentZoom);
                // Stores the rect back in DPI-related form, so later draws that skip this block
                // reuse it.
                PaintRect = Helpers.GetDpiRelatedRect(DpiRelatedECPaintRect);

            }

            // The pushed opacity applies only to the image, because Pop removes it straight after.
            DrawContext?.PushOpacity(polyLineAnnot.GetTransparency() / 255.0);
            // Edges are truncated to whole units before drawing.
            DrawContext?.DrawImage(PaintBitmap, new Rect((int)DpiRelatedECPaintRect.Left, (int)DpiRelatedECPaintRect.Top, (int)DpiRelatedECPaintRect.Width, (int)DpiRelatedECPaintRect.Height));
            DrawContext?.Pop();
        }

        protected override void DrawRaw()
        {
            this.DrawImageAP();
        }

        /// <summary>
        /// Draws the handles, then the drag preview as an outline through the moved vertex
        /// positions.
        /// </summary>
        protected override void DrawMove()
        {
            this.DrawActive();

            this.PolyLineMovePoints.Clear();
            var DpiUnrelatedPaintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);

            foreach (var point in PolyLinePoints)
            {
                var newPoint = new System.Windows.Point(point.X * this.CurrentZoom + DpiUnrelatedPaintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * this.CurrentZoom, point.Y * this.CurrentZoom + DpiUnrelatedPaintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * this.CurrentZoom);
                PolyLineMovePoints.Add(newPoint);
            }
            // ControlPointIndex is 1-based. A value from 1 to Count moves a single vertex, and any
            // other value, such as the Count + 1 set by a press that hits no vertex, moves every
            // vertex.
            if (this.ControlPointIndex > 0 && this.ControlPointIndex <= PolyLinePoints.Count)
            {
                var p = PolyLineMovePoints[ControlPointIndex - 1];
                p.X += this.OffsetPos.X;
                p.Y += this.OffsetPos.Y;
                PolyLineMovePoints[this.ControlPointIndex - 1] = p;
            }
            else
            {
                for (int i = 0; i < PolyLineMovePoints.Count; i++)
                {
                    var p = PolyLineMovePoints[i];
                    p.X += this.OffsetPos.X;
                    p.Y += this.OffsetPos.Y;
                    PolyLineMovePoints[i] = p;
                }
            }
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathSub = new PathFigure();
            pathSub.StartPoint = PolyLineMovePoints[0];

            PolyLineSegment polySeg = new PolyLineSegment();
            for (int i = 1; i < PolyLineMovePoints.Count; i++)
            {
                polySeg.Points.Add(PolyLineMovePoints[i]);
            }
            // A segment is added only when there are at least two points. A figure with no
            // segments is not added, so a single vertex draws no line.
            if (polySeg.Points.Count > 0)
            {
                pathSub.Segments.Add(polySeg);
            }
            if (pathSub.Segments.Count > 0)
            {
                pathGeometry.Figures.Add(pathSub);
            }

            DrawContext?.DrawGeometry(null, ActivePen, pathGeometry);
        }

        /// <summary>
        /// Renders the bitmap again only when the zoom really changes, using CurrentZoom as it
        /// stands after base.ArrangeZoom.
        /// </summary>
        public override void ArrangeZoom(double zoom)
        {
            if (CurrentZoom != zoom)
            {
                base.ArrangeZoom(zoom);
                GetPolyLineMeasureImage(CurrentZoom);
            }
        }

        /// <summary>
        /// Chooses what a drag will move. The first vertex whose screen position lies within 16
        /// units of the click becomes a 1-based ControlPointIndex, and otherwise Count + 1 marks a
        /// whole-line drag.
        /// </summary>
        public override void HandleAnnotPress(System.Windows.Point ClickPoint)
        {
            // Resets the drag offset, so the preview and the save start from no movement.
            OffsetPos = new System.Windows.Point(0, 0);

            var DpiUnrelatedPaintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);

            foreach (var point in PolyLinePoints)
            {
                var newPoint = new System.Windows.Point(point.X * this.CurrentZoom + DpiUnrelatedPaintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * this.CurrentZoom, point.Y * this.CurrentZoom + DpiUnrelatedPaintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * this.CurrentZoom);
                var distance = (newPoint - ClickPoint).Length;
                if (distance < 16)
                {
                    // IndexOf returns the first equal point. An earlier equal point would already
                    // have matched in this loop, so the result is the current vertex's position.
                    ControlPointIndex = PolyLinePoints.IndexOf(point) + 1;
                    return;
                }
            }

            ControlPointIndex = PolyLinePoints.Count + 1;
        }

        /// <summary>
        /// Records the drag offset, keeping the vertex, or the whole line's bounding box, inside
        /// the page's paint area one axis at a time. Does nothing while the annotation is locked.
        /// </summary>
        public override void HandleAnnotMove(System.Windows.Point NewOffset)
        {
            if (AnnotLocked)
            {
                return;
            }

            var DpiUnrelatedPaintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
            if (this.ControlPointIndex > 0 && this.ControlPointIndex <= PolyLinePoints.Count)
            {
                var point = PolyLinePoints[this.ControlPointIndex - 1];
                point = new System.Windows.Point(point.X * this.CurrentZoom + DpiUnrelatedPaintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * this.CurrentZoom,
                                                 point.Y * this.CurrentZoom + DpiUnrelatedPaintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * this.CurrentZoom);

                // If the move would push the vertex outside the page horizontally, the previous X
                // offset is kept. The Y axis is checked on its own, so the vertex can still slide
                // along the edge.
                if (point.X + NewOffset.X < DpiUnrelatedPaintOffset.Left || point.X + NewOffset.X > DpiUnrelatedPaintOffset.Right)
                {
                    NewOffset.X = OffsetPos.X;
                }

                if (point.Y + NewOffset.Y < DpiUnrelatedPaintOffset.Top || point.Y + NewOffset.Y > DpiUnrelatedPaintOffset.Bottom)
                {
                    NewOffset.Y = OffsetPos.Y;
                }
            }
            else
            {
                // The bounding box of every vertex, converted to screen space below, decides
                // whether the whole line still fits on the page.
                var minX = PolyLinePoints.AsEnumerable().Select(x => x.X).Min();
                var maxX = PolyLinePoints.AsEnumerable().Select(x => x.X).Max();
                var minY = PolyLinePoints.AsEnumerable().Select(x => x.Y).Min();
                var maxY = PolyLinePoints.AsEnumerable().Select(x => x.Y).Max();

                minX = minX * this.CurrentZoom + DpiUnrelatedPaintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * this.CurrentZoom;
                maxX = maxX * this.CurrentZoom + DpiUnrelatedPaintOffset.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * this.CurrentZoom;
                minY = minY * this.CurrentZoom + DpiUnrelatedPaintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * this.CurrentZoom;
                maxY = maxY * this.CurrentZoom + DpiUnrelatedPaintOffset.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * this.CurrentZoom;

                // With a page left edge of 10 and minX 15, a NewOffset.X of -8 gives 7, so X keeps
                // its previous offset.
                if (minX + NewOffset.X < DpiUnrelatedPaintOffset.Left || maxX + NewOffset.X > DpiUnrelatedPaintOffset.Right)
                {
                    NewOffset.X = OffsetPos.X;
                }

                if (minY + NewOffset.Y < DpiUnrelatedPaintOffset.Top || maxY + NewOffset.Y > DpiUnrelatedPaintOffset.Bottom)
                {
                    NewOffset.Y = OffsetPos.Y;
                }
            }

            OffsetPos = NewOffset;
        }

        /// <summary>
        /// Commits a drag of more than 1 unit on either axis. It writes the moved points back to
        /// the annotation, refreshes the measure and appearance, redraws, and flags the undo
        /// manager. Returns false on every path.
        /// </summary>
        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            if (System.Math.Abs(OffsetPos.X) > 1 || System.Math.Abs(OffsetPos.Y) > 1)
            {
                if (PolyLineMovePoints.Count > 0)
                {
                    var DpiUnrelatedPaintOffset = Helpers.GetDpiUnrelatedRect(PaintOffset);
                    var pdfPoints = new List<CPoint>();
                    PolyLinePoints.Clear();
                    foreach (var mvPoint in PolyLineMovePoints)
                    {
                        // Inverse of the page-to-screen mapping. A screen X of 200, offset left
                        // 10, zoom 2 and dpi-unrelated crop 5 gives (200 - 10) / 2 + 5 = 100.
                        var point = new System.Windows.Point((mvPoint.X - DpiUnrelatedPaintOffset.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (mvPoint.Y - DpiUnrelatedPaintOffset.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                        PolyLinePoints.Add(point);

                        // Converts 96-per-inch units back to 72-per-inch PDF points, so 96 becomes
                        // 72.
                        pdfPoints.Add(new CPoint((float)(point.X / 96 * 72), (float)(point.Y / 96 * 72)));
                    }

                    float minX = (float)pdfPoints.Select(x => x.x).Min();
                    float maxX = (float)pdfPoints.Select(x => x.x).Max();
                    float minY = (float)pdfPoints.Select(x => x.y).Min();
                    float maxY = (float)pdfPoints.Select(x => x.y).Max();

                    var polylneAnnot = AnnotCore as CPDFPolylineAnnotation;
                    polylneAnnot.SetPoints(pdfPoints);
                    // The new rect is the bounding box of the points, with maxY passed as the
                    // second argument and minY as the fourth.
                    polylneAnnot.SetRect(new CRect(minX, maxY, maxX, minY));

                    if (polylneAnnot.IsMersured())
                    {

                        var cPerimeter = polylneAnnot.GetPerimeterMeasure();
                        var measureInfo = cPerimeter.MeasureInfo;
                        // Sets the scale again from the values already in MeasureInfo, before
                        // UpdateAnnotMeasure runs on the new points.
                        cPerimeter.SetMeasureScale(measureInfo.RulerBase, measureInfo.RulerBaseUnit, measureInfo.RulerTranslate, measureInfo.RulerTranslateUnit);

                        cPerimeter.UpdateAnnotMeasure();
                        PdfViewer.MeasureSetting.PostMeasureInfo(this, polylneAnnot);
                    }

                    // Rebuilds the appearance stream, which the bitmap rendered below uses.
                    polylneAnnot.UpdateAp();
                }

                PolyLineMovePoints.Clear();
                // Clearing the cache makes DrawRaw render the moved shape instead of the old
                // bitmap.
                PaintBitmap = null;
                OffsetPos = new System.Windows.Point(0, 0);
                OpenDraw();
                DrawRaw();
                CloseDraw();

                var pageView = this.Parent as PagesViewer;
                if (pageView != null && pageView.UndoManager != null)
                {
                    pageView.UndoManager.CanSave = true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the current style into a dictionary. Dash values stay in raw PDF units, unlike the
        /// pen built in the constructor, and transparency is scaled to the range 0 to 1.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            var retOb = new Dictionary<AnnotAttrib, object>();
            var polyLineAnnot = AnnotCore as CPDFPolylineAnnotation;
            var dashStyle = new DashStyle();
            if (polyLineAnnot.Dash != null && polyLineAnnot.Dash.Length > 0)
            {
                foreach (var item in polyLineAnnot.Dash)
                {
                    dashStyle.Dashes.Add(item);
                }
            }

            retOb[AnnotAttrib.LineStyle] = dashStyle;
            retOb[AnnotAttrib.LineStart] = polyLineAnnot.HeadLineType;
            retOb[AnnotAttrib.LineEnd] = polyLineAnnot.TailLineType;
            retOb[AnnotAttrib.Thickness] = polyLineAnnot.LineWidth;
            retOb[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(polyLineAnnot.LineColor[0], polyLineAnnot.LineColor[1], polyLineAnnot.LineColor[2]);
            retOb[AnnotAttrib.Transparency] = polyLineAnnot.Transparency / 255.0;
            var textAttribute = polyLineAnnot.GetTextAttribute();
            retOb[AnnotAttrib.FontName] = textAttribute.FontName;
            retOb[AnnotAttrib.FontSize] = textAttribute.FontSize;
            retOb[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(textAttribute.FontColor[0], textAttribute.FontColor[1], textAttribute.FontColor[2]);
            // Bold and italic are not separate properties. They are derived from the font name.
            retOb[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(textAttribute.FontName);
            retOb[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(textAttribute.FontName);
            retOb[AnnotAttrib.NoteText] = polyLineAnnot.GetContent();
            retOb[AnnotAttrib.Locked] = polyLineAnnot.GetIsLocked();
            retOb[AnnotAttrib.Author] = AnnotCore.GetAuthor();
            return retOb;
        }

        /// <summary>
        /// Builds a PolyLineMeasureArgs snapshot with the same style, text, lock and author values
        /// as GetAnnotAttrib, plus dates, ClientRect and the annotation and page indexes.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            var ret = new PolyLineMeasureArgs();
            ret.AnnotVisual = this;
            var polyLineAnnot = AnnotCore as CPDFPolylineAnnotation;
            ret.LineColor = System.Windows.Media.Color.FromRgb(polyLineAnnot.LineColor[0], polyLineAnnot.LineColor[1], polyLineAnnot.LineColor[2]);
            ret.LineWidth = polyLineAnnot.LineWidth;
            ret.Transparency = polyLineAnnot.Transparency / 255.0;
            var dashStyle = new DashStyle();
            if (polyLineAnnot.Dash != null && polyLineAnnot.Dash.Length > 0)
            {
                foreach (var item in polyLineAnnot.Dash)
                {
                    dashStyle.Dashes.Add(item);
                }
            }

            ret.LineDash = dashStyle;
            var textAttribute = polyLineAnnot.GetTextAttribute();
            ret.FontName = textAttribute.FontName;
            ret.FontSize = textAttribute.FontSize;
            ret.FontColor = System.Windows.Media.Color.FromRgb(textAttribute.FontColor[0], textAttribute.FontColor[1], textAttribute.FontColor[2]);
            ret.IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttribute.FontName);
            ret.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttribute.FontName);
            ret.Content = polyLineAnnot.GetContent();
            ret.Locked = polyLineAnnot.GetIsLocked();
            ret.CreateTime = polyLineAnnot.GetCreationDate();
            ret.UpdateTime = polyLineAnnot.GetModifyDate();
            ret.Author = polyLineAnnot.GetAuthor();

            ret.ClientRect = this.ClientRect;
            ret.AnnotIndex = AnnotIndex;
            ret.PageIndex = PageIndex;
            return ret;
        }

        /// <summary>
        /// Applies each attribute named in ChangedAttribList. Line width, color, transparency, dash
        /// and note text are written only when IsNeedSave is set. Locked, author and font changes
        /// are written whenever they are listed. Saving and redrawing are then controlled by
        /// IsNeedSave and IsNeedDraw.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            var polylneAnnot = AnnotCore as CPDFPolylineAnnotation;
            var polyLineArgs = Args as PolyLineMeasureArgs;
            if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
            {
                if (polyLineArgs.IsNeedSave)
                {
                    polylneAnnot.SetLineWidth((float)polyLineArgs.LineWidth);
                }
            }
            if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                if (polyLineArgs.IsNeedSave)
                {
                    polylneAnnot.SetLineColor(new byte[] { polyLineArgs.LineColor.R, polyLineArgs.LineColor.G, polyLineArgs.LineColor.B });
                }
            }
            if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                // Math.Round uses banker's rounding by default, so an opacity of 0.5 gives 127.5,
                // which rounds to 128.
                var trans = (byte)Math.Round(polyLineArgs.Transparency * 255);
                if (polyLineArgs.IsNeedSave)
                {
                    polylneAnnot.SetTransparency(trans);
                }
            }


            // A null LineDash leaves the border style unchanged, even when LineStyle is listed.
            if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle) && polyLineArgs.LineDash != null)
            {
                // An empty dash list means a solid border, saved with an empty pattern.
                if (polyLineArgs.LineDash.Dashes.Count == 0)
                {
                    if (polyLineArgs.IsNeedSave)
                    {
                        polylneAnnot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                    }
                }
                else
                {
                    var lineDashPattern = new List<float>();
                    var dashStyle = new DashStyle();

                    foreach (var item in polyLineArgs.LineDash.Dashes)
                    {
                        // The dash values are passed to the annotation unchanged, in PDF units.
                        lineDashPattern.Add((float)item);
                        dashStyle.Dashes.Add(item / polylneAnnot.LineWidth);
                    }

                    if (polyLineArgs.IsNeedSave)
                    {
                        polylneAnnot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, lineDashPattern.ToArray());
                    }
                }
            }

            if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (polyLineArgs.IsNeedSave && polyLineArgs.Content != null)
                {
                    this.AnnotCore.SetContent(polyLineArgs.Content);
                }
            }

            if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                // Both the visual's flag, which HandleAnnotMove checks, and the annotation's own
                // locked state are updated.
                this.AnnotLocked = polyLineArgs.Locked;
                polylneAnnot.SetIsLocked(polyLineArgs.Locked);
            }
            if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                this.AnnotCore.SetAuthor(polyLineArgs.Author);
            }
            // Font settings apply only to a measured annotation that has a perimeter measure. They
            // change that measure's text attribute.
            if (polylneAnnot.IsMersured())
            {
                var cPerimeter = polylneAnnot.GetPerimeterMeasure();
                if (cPerimeter != null)
                {
                    var textAttribute = cPerimeter.TextAttribute;
                    bool isUpdateTextAttribute = false;
                    if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                    {
                        var fontColor = new byte[] { polyLineArgs.FontColor.R, polyLineArgs.FontColor.G, polyLineArgs.FontColor.B };
                        textAttribute.FontColor = fontColor;
                        isUpdateTextAttribute = true;
                    }
                    if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                    {
                        textAttribute.FontSize = (float)polyLineArgs.FontSize;
                        isUpdateTextAttribute = true;
                    }
                    // Bold, italic and font name only set the update flag here. The font name
                    // itself is rebuilt below from FontName, IsBold and IsItalic together.
                    if (polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || polyLineArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
                    {
                        isUpdateTextAttribute = true;
                    }
                    if (isUpdateTextAttribute)
                    {
                        // Family falls back to Helvetica. Times or Courier are used when the font
                        // name contains those words, and the match is case-sensitive.
                        var fontFamily = "Helvetica";
                        if (!string.IsNullOrEmpty(polyLineArgs.FontName))
                        {
                            if (polyLineArgs.FontName.Contains("Times"))
                            {
                                fontFamily = "Times";
                            }
                            else if (polyLineArgs.FontName.Contains("Courier"))
                            {
                                fontFamily = "Courier";
                            }
                        }
                        textAttribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(fontFamily), polyLineArgs.IsBold, polyLineArgs.IsItalic);
                    }
                    if (isUpdateTextAttribute)
                    {
                        // The modified text attribute is written back to the perimeter measure
                        // only when one of the font attributes changed.
                        cPerimeter.SetTextAttribute(textAttribute);
                    }
                }

            }
            if (polyLineArgs.IsNeedSave)
            {
                polylneAnnot.UpdateAp();
                // The modification date is stamped only on a saving update. CanSave then flags the
                // undo manager that there is a change to save.
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                var pageView = this.Parent as PagesViewer;
                if (pageView != null && pageView.UndoManager != null)
                {
                    pageView.UndoManager.CanSave = true;
                }
            }
            if (polyLineArgs.IsNeedDraw)
            {
                // Clearing the cached bitmap makes the redraw render the updated appearance
                // instead of the old image.
                PaintBitmap = null;
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }
    }
}
