/*
 * Draws and edits a PDF distance-measure line annotation on a page view. The two leader lines and
 * the dimension line between them are derived from the annotation's line points and lead values;
 * normal display uses a cached rendered bitmap, while a selected or dragged annotation is redrawn
 * as outlines with handles. CalcMeasurePoints builds the segment geometry from the annotation, and
 * DrawActive draws the handles and fills ControlPointList, which HandleAnnotPress hit-tests to
 * pick what a drag edits. HandleAnnotMove records the drag offset, DrawMove turns it into
 * previewed screen points in the Move arrays, and SaveChangeInternal maps those back to page
 * units, writes them to the annotation, recomputes the geometry and repaints. Attribute edits go
 * out through GetAnnotAttrib and GetAnnotEventArgs and come back through UpdateAnnotInternal.
 */
using GalleFen.Import;
using GalleFen.Measure;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo
{
    /// <summary>
    /// Two coordinate spaces are kept. LinePoints, LeftLine, RightLine and CrossLine are page
    /// geometry in 96-per-inch units, converted from the PDF's 72-per-inch points. The Move arrays
    /// hold screen positions that already include zoom, paint offset and crop.
    /// </summary>
    internal class LineMeasureAnnot : VisualElement
    {
        /// <summary>
        /// Left leader. Index 0 is the base point, pushed off the measured line by the lead offset.
        /// Index 1 is the far end, which reaches past the dimension line by the lead extension.
        /// </summary>
        internal PointCollection LeftLine { get; set; } = new PointCollection();
        /// <summary>
        /// Right leader: the left leader shifted by the full vector from the first measured point
        /// to the second.
        /// </summary>
        internal PointCollection RightLine { get; set; } = new PointCollection();
        /// <summary>
        /// Dimension line joining the two leaders at distance |LeadLength| + |LeadOffset| from the
        /// measured line; index 0 is on the left leader side.
        /// </summary>
        internal PointCollection CrossLine { get; set; } = new PointCollection();
        /// <summary>
        /// Measured endpoints from the annotation, scaled from points to 96 units (72 becomes 96).
        /// </summary>
        internal PointCollection LinePoints { get; set; } = new PointCollection();

        /// <summary>
        /// The three lead values are read from the measure and scaled to 96 units. LeadLength's
        /// sign chooses the side of the measured line; the geometry itself uses absolute values.
        /// </summary>
        internal double LeadLength { get; set; }
        internal double LeadOffset { get; set; }
        internal double LeadExtension { get; set; }

        /// <summary>
        /// Measure object fetched by the last CalcMeasurePoints on a measured line.
        /// </summary>
        internal CPDFDistanceMeasure LineMeasure { get; set; }
        /// <summary>
        /// Screen-space preview of each segment during a drag, written by DrawMove and read by
        /// SaveChangeInternal. The index meanings match the page-space collections.
        /// </summary>
        internal Point[] MoveLeftLine { get; set; } = new Point[2];
        internal Point[] MoveRightLine { get; set; } = new Point[2];
        internal Point[] MoveCrossLine { get; set; } = new Point[2];
        internal Point[] MoveLinePoints { get; set; } = new Point[2];
        /// <summary>
        /// Handle centres from the last DrawActive, in the order left base, right base, dimension
        /// line midpoint. HandleAnnotPress turns a position in this list into ControlPointIndex 1
        /// to 3.
        /// </summary>
        protected List<Point> ControlPointList { get; set; } = new List<Point>();

        /// <summary>
        /// Cached rendering of the annotation appearance; setting it to null forces DrawImageAP to
        /// render again.
        /// </summary>
        internal BitmapImage PaintBitmap { get; set; }

        /// <summary>
        /// Rotation the cached bitmap was rendered for, used as a quarter-turn count: it is
        /// multiplied by -90 for the image box and cast to the WPF Rotation enum.
        /// </summary>
        private int PageRotation { get; set; }
        internal LineMeasureAnnot(CPDFAnnotation annot, int annotIndex) : base(annot, annotIndex)
        {
            CPDFLineAnnotation lineAnnotation = annot as CPDFLineAnnotation;
            // Seeds PageRotation from the annotation's page when the annotation is a line attached
            // to a page.
            if (lineAnnotation != null && lineAnnotation.Page != null)
            {
                PageRotation = AnnotCore.Page.Rotation;
            }
            // The geometry must exist before DrawActive or DrawMove index into the collections.
            // For an unmeasured line the collections stay empty.
            CalcMeasurePoints();
        }

        protected override void DrawActive()
        {
            // Each page-space point maps to screen as x * zoom + paint left - crop left * zoom,
            // and likewise for y. With X 100, zoom 2, paint left 10 and DPI-unrelated crop left 5,
            // this gives 200 + 10 - 10 = 200.
            Rect paintContextRect = Helpers.GetDpiUnrelatedRect(PaintOffset);
            ControlPointList.Clear();

            Point StartPoint = new Point(CrossLine[0].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, CrossLine[0].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
            Point EndPoint = new Point(CrossLine[1].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, CrossLine[1].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
            Point LeftPoint = new Point(LeftLine[0].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, LeftLine[0].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
            Point RightPoint = new Point(RightLine[0].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, RightLine[0].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom);
            // Handle order defines ControlPointIndex: 1 is the left base, 2 the right base, 3 the
            // midpoint of the dimension line.
            ControlPointList.Add(LeftPoint);
            ControlPointList.Add(RightPoint);
            ControlPointList.Add(new Point((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2));
            // Each leader is drawn from its base to the matching dimension line end, not to the
            // leader's far end; the dimension line is drawn last.
            DrawContext?.DrawLine(ActivePen, LeftPoint, StartPoint);
            DrawContext?.DrawLine(ActivePen, RightPoint, EndPoint);
            DrawContext?.DrawLine(ActivePen, StartPoint, EndPoint);

            foreach (Point controlPoint in ControlPointList)
            {
                // Each handle is a circle of radius 4, while HandleAnnotPress accepts clicks
                // within 16 of its centre.
                DrawContext?.DrawEllipse(ActiveBorderBrush, ActivePen, controlPoint, 4, 4);
            }

            // Selection frame: the paint rect grown by OutBoundPadding on every side. For example,
            // padding 5 turns a rect 100 wide into one 110 wide starting 5 further left.
            Rect paintRect = Helpers.GetDpiUnrelatedRect(PaintRect);
            paintRect.X -= VisualElement.OutBoundPadding;
            paintRect.Y -= VisualElement.OutBoundPadding;
            paintRect.Width += VisualElement.OutBoundPadding * 2;
            paintRect.Height += VisualElement.OutBoundPadding * 2;
            // The dash style is set only after the lines and handles above are drawn, so those are
            // solid and only the frame is dashed.
            ActivePen.DashStyle = DashStyles.Dash;
            DrawContext?.DrawRectangle(null, ActivePen, paintRect);
        }

        private void DrawImageAP()
        {
            // The cached bitmap is reused unless it is missing or the view rotation has changed
            // since it was rendered.
            CPDFLineAnnotation lineAnnotation = AnnotCore as CPDFLineAnnotation;
            Rect paintRect = Helpers.GetDpiUnrelatedRect(PaintRect);
            if (PaintBitmap == null || PageRotation != Rotation) 
            {
                // Recording the rotation first makes the render below use it both for the image
                // box and for the BitmapImage rotation.
                PageRotation = Rotation;
                GetLineMeasureImage(CurrentZoom);
                CRect annotRect = lineAnnotation.GetRect();
                // The annotation rect is converted from points to 96 units, scaled by zoom and
                // shifted by the client offset. The result is stored in DPI-related units in
                // PaintRect, so later draws that skip re-rendering reuse it.
                Rect rect = new Rect(annotRect.left / 72.0 * 96, annotRect.top / 72.0 * 96, (annotRect.right - annotRect.left) / 72.0 * 96, (annotRect.bottom - annotRect.top) / 72.0 * 96);
                Rect clientRect = Helpers.GetDpiUnrelatedRect(PaintOffset);
                paintRect = new Rect(rect.Left * CurrentZoom + clientRect.Left, rect.Top * CurrentZoom + clientRect.Top, rect.Width * CurrentZoom, rect.Height * CurrentZoom);
                PaintRect = Helpers.GetDpiRelatedRect(paintRect);
            }
            // Transparency is a 0 to 255 byte, so 128 draws at about 0.5 opacity. Pop pairs with
            // this push so later drawing is not faded.
            DrawContext?.PushOpacity(lineAnnotation.GetTransparency() / 255.0);
            // The destination rect is truncated to whole units before drawing.
            DrawContext?.DrawImage(PaintBitmap, new Rect((int)paintRect.Left, (int)paintRect.Top, (int)paintRect.Width, (int)paintRect.Height));
            DrawContext?.Pop();
        }

        private void GetLineMeasureImage(double CurrentZoom)
        {
            CPDFLineAnnotation lineAnnotation = AnnotCore as CPDFLineAnnotation;
            // An invalid annotation renders nothing and leaves PaintBitmap as it was, possibly
            // null.
            if (lineAnnotation.IsValid())
            {
                var annotRect = lineAnnotation.GetRect();
                // ClientRect becomes the annotation rect in points, scaled by Helpers.Dpi / 72.
                ClientRect.ClientRect = new Rect((float)annotRect.left / 72 * Helpers.Dpi, (float)annotRect.top / 72 * Helpers.Dpi, (float)annotRect.width() / 72 * Helpers.Dpi, (float)annotRect.height() / 72 * Helpers.Dpi);

                //imageWidth and imageheight need at least 1 pixel
                int imageWidth = (int)(ClientRect.Width * CurrentZoom);
                imageWidth = imageWidth < 1 ? 1 : imageWidth;
                int imageHeight = (int)(ClientRect.Height * CurrentZoom);
                imageHeight = imageHeight < 1 ? 1 : imageHeight;

                Rect imageRect = new Rect(0, 0, imageWidth, imageHeight);
                Matrix rotateMatrix = new Matrix();
                // Rotating the box about its centre yields its bounding box after the page
                // rotation. For a quarter turn, a 200 by 100 image becomes a 100 by 200 buffer.
                rotateMatrix.RotateAt(-90 * PageRotation, imageWidth / 2, imageHeight / 2);
                imageRect.Transform(rotateMatrix);
                // Four bytes per pixel for Bgra32; the stride passed to WritePixels is width * 4
                // to match.
                byte[] bitmapData = new byte[(int)imageRect.Width * (int)imageRect.Height * 4];
                lineAnnotation.RenderAnnot((int)imageRect.Width, (int)imageRect.Height, bitmapData, CPDFAppearanceType.Normal);
                WriteableBitmap bitmapImage = new WriteableBitmap((int)imageRect.Width, (int)imageRect.Height, Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);
                bitmapImage.WritePixels(new Int32Rect(0, 0, (int)imageRect.Width, (int)imageRect.Height), bitmapData, (int)imageRect.Width * 4, 0);
                // The pixels go through an in-memory PNG so that BitmapImage, which loads from
                // StreamSource, can apply Rotation when it decodes.
                PaintBitmap = new BitmapImage();

                PngBitmapEncoder bitmapEncoder = new PngBitmapEncoder();
                bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                MemoryStream memoryStream = new MemoryStream();
                bitmapEncoder.Save(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
                PaintBitmap.BeginInit();
                PaintBitmap.StreamSource = memoryStream;
                // OnLoad decodes fully during EndInit, so the image does not depend on reading the
                // stream afterwards.
                PaintBitmap.CacheOption = BitmapCacheOption.OnLoad;
                // The cast relies on PageRotation being 0 to 3, the values of the Rotation enum.
                PaintBitmap.Rotation = (System.Windows.Media.Imaging.Rotation)PageRotation;
                PaintBitmap.EndInit();
            }
        }

        protected override void DrawRaw()
        {
            // Normal display shows only the cached appearance image.
            DrawImageAP();
        }

        protected override void DrawMove()
        {
            // The handles and frame stay at their pre-drag positions, and the preview lines are
            // drawn on top of them.
            DrawActive();
            Rect paintContextRect = Helpers.GetDpiUnrelatedRect(PaintOffset);

            PointCollection leftLinePoints = new PointCollection();
            PointCollection rightLinePoints = new PointCollection();
            PointCollection crossLinePoints = new PointCollection();
            // Screen positions of both ends of all three segments, using the same mapping as
            // DrawActive.
            leftLinePoints.Add(new Point(LeftLine[0].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, LeftLine[0].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom));
            leftLinePoints.Add(new Point(LeftLine[1].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, LeftLine[1].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom));
            rightLinePoints.Add(new Point(RightLine[0].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, RightLine[0].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom));
            rightLinePoints.Add(new Point(RightLine[1].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, RightLine[1].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom));
            crossLinePoints.Add(new Point(CrossLine[0].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, CrossLine[0].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom));
            crossLinePoints.Add(new Point(CrossLine[1].X * CurrentZoom + paintContextRect.Left - Helpers.GetDpiUnrelatedNum(RawData.CropLeft) * CurrentZoom, CrossLine[1].Y * CurrentZoom + paintContextRect.Top - Helpers.GetDpiUnrelatedNum(RawData.CropTop) * CurrentZoom));
            // By default the preview equals the current geometry, so a zero offset or an unhandled
            // index leaves it unchanged.
            MoveLeftLine[0] = leftLinePoints[0];
            MoveLeftLine[1] = leftLinePoints[1];
            MoveRightLine[0] = rightLinePoints[0];
            MoveRightLine[1] = rightLinePoints[1];
            MoveCrossLine[0] = crossLinePoints[0];
            MoveCrossLine[1] = crossLinePoints[1];
            if (ControlPointIndex == 1)
            {
                // Dragging the left base: the drag point is clamped to the page and the right base
                // stays fixed. The direction from the right base to the new left base is scaled to
                // the old leader length and turned a quarter turn, giving both leaders' new far
                // ends. The turn direction depends on whether the left base lies above the start
                // of the dimension line.
                MoveLeftLine[0] = CalcRotateBound(leftLinePoints[0], OffsetPos);
                Vector moveRotateVector = MoveLeftLine[0] - rightLinePoints[0];
                Vector crossLenVector = leftLinePoints[1] - leftLinePoints[0];
                double rotateAngle = leftLinePoints[0].Y < crossLinePoints[0].Y ? -90 : 90;

                moveRotateVector.Normalize();
                moveRotateVector *= crossLenVector.Length;
                Matrix matrix = new Matrix();
                matrix.Rotate(rotateAngle);
                MoveRightLine[0] = rightLinePoints[0];
                MoveLeftLine[1] = MoveLeftLine[0] + moveRotateVector * matrix;
                MoveRightLine[1] = MoveRightLine[0] + moveRotateVector * matrix;
                // In this preview the dimension line sits at the leaders' far ends.
                MoveCrossLine[0] = MoveLeftLine[1];
                MoveCrossLine[1] = MoveRightLine[1];
                DrawContext?.DrawLine(ActivePen, MoveLeftLine[0], MoveLeftLine[1]);
                DrawContext?.DrawLine(ActivePen, MoveRightLine[0], MoveRightLine[1]);
                DrawContext?.DrawLine(ActivePen, MoveLeftLine[1], MoveRightLine[1]);
            }
            if (ControlPointIndex == 2)
            {
                // Dragging the right base mirrors index 1 with the left base fixed. Here the side
                // is chosen by comparing the mean Y of the two bases with the mean Y of the
                // dimension line ends.
                MoveRightLine[0] = CalcRotateBound(rightLinePoints[0], OffsetPos);
                Vector moveRotateVector = MoveRightLine[0] - leftLinePoints[0];
                Vector crossLenVector = rightLinePoints[1] - rightLinePoints[0];
                double rotateAngle = ((rightLinePoints[0].Y + leftLinePoints[0].Y) / 2.0 > (crossLinePoints[0].Y + crossLinePoints[1].Y) / 2.0 ? -90 : 90);

                moveRotateVector.Normalize();
                moveRotateVector *= crossLenVector.Length;
                Matrix matrix = new Matrix();
                matrix.Rotate(rotateAngle);
                MoveLeftLine[0] = leftLinePoints[0];
                MoveLeftLine[1] = MoveLeftLine[0] + moveRotateVector * matrix;
                MoveRightLine[1] = MoveRightLine[0] + moveRotateVector * matrix;
                MoveCrossLine[0] = MoveLeftLine[1];
                MoveCrossLine[1] = MoveRightLine[1];
                DrawContext?.DrawLine(ActivePen, MoveLeftLine[0], MoveLeftLine[1]);
                DrawContext?.DrawLine(ActivePen, MoveRightLine[0], MoveRightLine[1]);
                DrawContext?.DrawLine(ActivePen, MoveLeftLine[1], MoveRightLine[1]);
            }
            if (ControlPointIndex == 3)
            {
                // Dragging the dimension line midpoint changes only the lead distance. The line
                // keeps its direction and length, its midpoint moves along the line's normal, and
                // the bases stay put.
                Point crossMidBasePoint = new Point((crossLinePoints[0].X + crossLinePoints[1].X) / 2, (crossLinePoints[0].Y + crossLinePoints[1].Y) / 2);
                Point offsetPos = CalcRotateBound(crossMidBasePoint, OffsetPos);
                Vector crossLenVector = (crossLinePoints[1] - crossLinePoints[0]);
                bool isMoveValid = true;
                // For a vertical dimension line the Y part of the drag is dropped, and for a
                // horizontal one the X part. Either case falls through to a plain translation by
                // whatever remains.
                if (crossLenVector.X == 0)
                {
                    offsetPos.Y = crossMidBasePoint.Y;
                    isMoveValid = false;
                }
                if (crossLenVector.Y == 0)
                {
                    offsetPos.X = crossMidBasePoint.X;
                    isMoveValid = false;
                }
                if (isMoveValid)
                {
                    // The normal is flipped toward the drag, and the midpoint moves by the full
                    // drag length rather than its projection on the normal. For a line from (0,0)
                    // to (10,10) dragged by (0,4), the normal (-0.71,0.71) is within 90 degrees of
                    // the drag, so the midpoint (5,5) moves to about (2.17,7.83).
                    Vector moveCrossMidVector = offsetPos - crossMidBasePoint;
                    double moveLen = moveCrossMidVector.Length;
                    double crossLen = crossLenVector.Length;
                    crossLenVector.Normalize();
                    moveCrossMidVector.Normalize();
                    Vector normalVector = new Vector(-crossLenVector.Y, crossLenVector.X);
                    normalVector.Normalize();
                    if (Math.Abs(Vector.AngleBetween(moveCrossMidVector, normalVector)) > 90)
                    {
                        normalVector.Negate();
                    }
                    Point newMidPoint = normalVector * moveLen + crossMidBasePoint;
                    double newLen = crossLen / 2.0;
                    // The ends are rebuilt half the old length either side of the new midpoint,
                    // and index 0 stays on the side it started on.
                    Point newStartPoint = crossLenVector * newLen + newMidPoint;
                    Point newEndPoint = newMidPoint - crossLenVector * newLen;
                    MoveCrossLine[0] = newEndPoint;
                    MoveCrossLine[1] = newStartPoint;
                    MoveLeftLine[1] = newEndPoint;
                    MoveRightLine[1] = newStartPoint;
                    MoveLeftLine[0] = leftLinePoints[0];
                    MoveRightLine[0] = rightLinePoints[0];
                }
                else
                {
                    // Translation fallback: the dimension line and both far ends shift by the
                    // clamped offset, while the bases do not move.
                    Point newOffsetPos = new Point(offsetPos.X - crossMidBasePoint.X, offsetPos.Y - crossMidBasePoint.Y);
                    MoveCrossLine[0] = new Point(crossLinePoints[0].X + newOffsetPos.X, crossLinePoints[0].Y + newOffsetPos.Y);
                    MoveCrossLine[1] = new Point(crossLinePoints[1].X + newOffsetPos.X, crossLinePoints[1].Y + newOffsetPos.Y);
                    MoveLeftLine[0] = leftLinePoints[0];
                    MoveRightLine[0] = rightLinePoints[0];
                    MoveLeftLine[1] = new Point(leftLinePoints[1].X + newOffsetPos.X, leftLinePoints[1].Y + newOffsetPos.Y);
                    MoveRightLine[1] = new Point(rightLinePoints[1].X + newOffsetPos.X, rightLinePoints[1].Y + newOffsetPos.Y);
                }
                // The preview joins the dimension line ends back to the bases.
                DrawContext?.DrawLine(ActivePen, MoveCrossLine[0], MoveCrossLine[1]);
                DrawContext?.DrawLine(ActivePen, MoveCrossLine[0], MoveLeftLine[0]);
                DrawContext?.DrawLine(ActivePen, MoveCrossLine[1], MoveRightLine[0]);
            }
            if (ControlPointIndex == 4)
            {
                // Whole move: the offset is reduced so the bounding box of the four leader ends
                // stays inside the paint area. With box left 50, area left 20 and offset X -60, X
                // becomes 20 - 50 = -30.
                Rect TotalBound = new Rect(MoveLeftLine[0], MoveRightLine[1]);
                TotalBound.Union(MoveLeftLine[1]);
                TotalBound.Union(MoveRightLine[0]);
                Point TotalMovePoint = OffsetPos;
                if (TotalBound.Left + OffsetPos.X < paintContextRect.Left)
                {
                    TotalMovePoint.X = paintContextRect.Left - TotalBound.Left;
                }
                if (TotalBound.Right + TotalMovePoint.X > paintContextRect.Right)
                {
                    TotalMovePoint.X = paintContextRect.Right - TotalBound.Right;
                }
                if (TotalBound.Top + TotalMovePoint.Y < paintContextRect.Top)
                {
                    TotalMovePoint.Y = paintContextRect.Top - TotalBound.Top;
                }
                if (TotalBound.Bottom + TotalMovePoint.Y > paintContextRect.Bottom)
                {
                    TotalMovePoint.Y = paintContextRect.Bottom - TotalBound.Bottom;
                }
                // Every preview point receives the same clamped shift.
                MoveLeftLine[0].X = MoveLeftLine[0].X + TotalMovePoint.X;
                MoveLeftLine[0].Y = MoveLeftLine[0].Y + TotalMovePoint.Y;
                MoveLeftLine[1].X = MoveLeftLine[1].X + TotalMovePoint.X;
                MoveLeftLine[1].Y = MoveLeftLine[1].Y + TotalMovePoint.Y;
                MoveRightLine[0].X = MoveRightLine[0].X + TotalMovePoint.X;
                MoveRightLine[0].Y = MoveRightLine[0].Y + TotalMovePoint.Y;
                MoveRightLine[1].X = MoveRightLine[1].X + TotalMovePoint.X;
                MoveRightLine[1].Y = MoveRightLine[1].Y + TotalMovePoint.Y;
                MoveCrossLine[0].X = MoveCrossLine[0].X + TotalMovePoint.X;
                MoveCrossLine[0].Y = MoveCrossLine[0].Y + TotalMovePoint.Y;
                MoveCrossLine[1].X = MoveCrossLine[1].X + TotalMovePoint.X;
                MoveCrossLine[1].Y = MoveCrossLine[1].Y + TotalMovePoint.Y;
                DrawContext?.DrawLine(ActivePen, MoveLeftLine[0], MoveLeftLine[1]);
                DrawContext?.DrawLine(ActivePen, MoveRightLine[0], MoveRightLine[1]);
                DrawContext?.DrawLine(ActivePen, MoveCrossLine[0], MoveCrossLine[1]);
            }
            // After any case, the preview is reordered so that index 0 of the left leader has the
            // smaller X. This decides which point SaveChangeInternal writes as the first endpoint.
            if (MoveLeftLine[0].X > MoveRightLine[0].X)
            {
                Point tempPoint = MoveRightLine[0];
                MoveRightLine[0] = MoveLeftLine[0];
                MoveLeftLine[0] = tempPoint;
            }
            if (MoveLeftLine[1].X > MoveRightLine[1].X)
            {
                Point tempPoint = MoveRightLine[1];
                MoveRightLine[1] = MoveLeftLine[1];
                MoveLeftLine[1] = tempPoint;
            }
            // The stored CrossLine is also reordered by X here, before any save.
            if (CrossLine[0].X > CrossLine[1].X)
            {
                Point tempPoint = CrossLine[1];
                CrossLine[1] = CrossLine[0];
                CrossLine[0] = tempPoint;
            }
        }

        public override void HandleAnnotPress(Point ClickPoint)
        {
            // A new press starts with no offset, so SaveChangeInternal ignores a click that is not
            // followed by a move.
            OffsetPos = new Point(0, 0);
            // Handles are tested in list order and the first one within 16 wins. ControlPointList
            // comes from the last DrawActive, so if that has not run, every press becomes a whole
            // move.
            foreach (Point point in ControlPointList)
            {
                Vector distance = ClickPoint - point;
                if (distance.Length < 16)
                {
                    ControlPointIndex = ControlPointList.IndexOf(point) + 1;
                    return;
                }
            }
            // Index 4 means the whole annotation moves.
            ControlPointIndex = 4;
        }

        public override void HandleAnnotMove(Point NewOffset)
        {
            // A locked annotation keeps the zero offset set on press, so a drag neither previews
            // nor saves a change.
            if (AnnotLocked) { return; }
            OffsetPos = Helpers.GetDpiRelatedPoint(NewOffset);
        }

        private Point CalcRotateBound(Point rawPoint, Point moveOffset)
        {
            // Adds the drag offset to a screen point and clamps it into the page area. That area
            // is PaintOffset widened left and up by the crop times zoom, converted to
            // DPI-unrelated units. A point pushed past the right edge lands exactly on it.
            Point result = rawPoint;
            Rect paintRect = new Rect(PaintOffset.Left - RawData.CropLeft * CurrentZoom, PaintOffset.Top - RawData.CropTop * CurrentZoom, PaintOffset.Width + RawData.CropLeft * CurrentZoom, PaintOffset.Height + RawData.CropTop * CurrentZoom);
            paintRect = Helpers.GetDpiUnrelatedRect(paintRect);
            result.X += moveOffset.X;
            result.Y += moveOffset.Y;
            result.X = Math.Max(paintRect.Left, result.X);
            result.X = Math.Min(paintRect.Right, result.X);
            result.Y = Math.Max(paintRect.Top, result.Y);
            result.Y = Math.Min(paintRect.Bottom, result.Y);
            return result;
        }

        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            // Offsets of 1 or less in both axes count as a click and change nothing. The method
            // returns false in every case.
            if (Math.Abs(OffsetPos.X) > 1 || Math.Abs(OffsetPos.Y) > 1)
            {
                Rect paintContextRect = Helpers.GetDpiUnrelatedRect(PaintOffset);
                // Inverse of the DrawActive mapping: (screen - paint left) / zoom + crop left. The
                // earlier example value 200 maps back to (200 - 10) / 2 + 5 = 100.
                LeftLine[0] = new Point((MoveLeftLine[0].X - paintContextRect.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (MoveLeftLine[0].Y - paintContextRect.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                LeftLine[1] = new Point((MoveLeftLine[1].X - paintContextRect.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (MoveLeftLine[1].Y - paintContextRect.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                RightLine[0] = new Point((MoveRightLine[0].X - paintContextRect.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (MoveRightLine[0].Y - paintContextRect.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                RightLine[1] = new Point((MoveRightLine[1].X - paintContextRect.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (MoveRightLine[1].Y - paintContextRect.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                CrossLine[0] = new Point((MoveCrossLine[0].X - paintContextRect.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (MoveCrossLine[0].Y - paintContextRect.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                CrossLine[1] = new Point((MoveCrossLine[1].X - paintContextRect.Left) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropLeft), (MoveCrossLine[1].Y - paintContextRect.Top) / CurrentZoom + Helpers.GetDpiUnrelatedNum(RawData.CropTop));

                // Length of the left leader segment, used as the magnitude of the new lead length.
                Vector crossLenVec = LeftLine[0] - LeftLine[1];
                // Comparing the midpoint of the two bases with the midpoint of the dimension line
                // decides the sign of the lead length.
                Point leftMidPoint = new Point((LeftLine[0].X + RightLine[0].X) / 2, (LeftLine[0].Y + RightLine[0].Y) / 2);
                Point crossMidPoint = new Point((CrossLine[0].X + CrossLine[1].X) / 2, (CrossLine[0].Y + CrossLine[1].Y) / 2);
                Rect bound = new Rect(LeftLine[0], RightLine[0]);
                bound.Union(LeftLine[1]);
                bound.Union(RightLine[1]);

                CPDFLineAnnotation lineAnnotation = AnnotCore as CPDFLineAnnotation;
                // The bases become the line's endpoints, scaled from 96 units to points (96
                // becomes 72). The rect is the bounding box of the four leader ends.
                lineAnnotation.SetLinePoints(new CPoint((float)(LeftLine[0].X / 96 * 72), (float)(LeftLine[0].Y / 96 * 72)), new CPoint((float)(RightLine[0].X / 96 * 72), (float)(RightLine[0].Y / 96 * 72)));
                lineAnnotation.SetRect(new CRect((float)(bound.Left / 96 * 72), (float)(bound.Bottom / 96 * 72), (float)(bound.Right / 96 * 72), (float)(bound.Top / 96 * 72)));
                if (lineAnnotation.IsMersured())
                {
                    CPDFDistanceMeasure lineMeasure = lineAnnotation.GetDistanceMeasure();
                    double crossLen = crossLenVec.Length / 96 * 72;
                    // Bases above the dimension line (smaller Y) give a negative length and bases
                    // below give a positive one. On equal Y the X comparison decides, and
                    // coinciding midpoints leave the stored lead length unchanged.
                    if (leftMidPoint.Y < crossMidPoint.Y)
                    {
                        lineMeasure.SetLeadLength(-(float)crossLen);
                    }
                    if (leftMidPoint.Y > crossMidPoint.Y)
                    {
                        lineMeasure.SetLeadLength((float)crossLen);
                    }
                    if (leftMidPoint.Y == crossMidPoint.Y)
                    {
                        if (leftMidPoint.X > crossMidPoint.X)
                        {
                            lineMeasure.SetLeadLength(-(float)crossLen);
                        }
                        if (leftMidPoint.X < crossMidPoint.X)
                        {
                            lineMeasure.SetLeadLength((float)crossLen);
                        }
                    }

                    CPDFMeasureInfo measureInfo = lineMeasure.MeasureInfo;
                    // The current scale is reapplied unchanged before UpdateAnnotMeasure
                    // recomputes the measurement; the viewer's measure setting is then notified.
                    lineMeasure.SetMeasureScale(measureInfo.RulerBase, measureInfo.RulerBaseUnit, measureInfo.RulerTranslate, measureInfo.RulerTranslateUnit);
                    lineMeasure.UpdateAnnotMeasure();
                    PdfViewer.MeasureSetting.PostMeasureInfo(this, lineAnnotation);
                }

                // The geometry is rebuilt from the annotation as saved and the appearance
                // regenerated. The cached bitmap is then dropped so DrawRaw renders it again.
                CalcMeasurePoints();
                lineAnnotation.UpdateAp();
                OffsetPos = new Point(0, 0);
                PaintBitmap = null;
                OpenDraw();
                DrawRaw();
                CloseDraw();
                // Marks the page's undo state as saveable when the parent is a PagesViewer.
                PagesViewer page = this.Parent as PagesViewer;
                if (page != null && page.UndoManager != null)
                {
                    page.UndoManager.CanSave = true;
                }
            }
            return false;
        }

        public override void ArrangeZoom(double CurrentZoom)
        {
            // Only an actual zoom change triggers work; the bitmap is then rendered again at the
            // zoom passed in.
            if (CurrentZoom != this.CurrentZoom)
            {
                base.ArrangeZoom(CurrentZoom);

                GetLineMeasureImage(CurrentZoom);
            }
        }

        private void CalcMeasurePoints()
        {
            CPDFLineAnnotation lineAnnotation = AnnotCore as CPDFLineAnnotation;
            // Does nothing for an unmeasured line, leaving the collections as they were.
            if (lineAnnotation.IsMersured())
            {
                LinePoints.Clear();
                LeftLine.Clear();
                CrossLine.Clear();
                RightLine.Clear();
                foreach (CPoint point in lineAnnotation.Points)
                {
                    LinePoints.Add(new Point(point.x / 72.0 * 96, point.y / 72.0 * 96));
                }
                LineMeasure = lineAnnotation.GetDistanceMeasure();
                LeadLength = LineMeasure.GetLeadLength() / 72.0 * 96;
                LeadOffset = LineMeasure.GetLeadOffset() / 72.0 * 96;
                LeadExtension = LineMeasure.GetLeadExtension() / 72.0 * 96;

                // Worked example in 96 units: points (0,0) and (100,0), lead length 20, offset 5,
                // extension 3. The unit direction (1,0) turned by -90 is (0,-1), so the left base
                // is (0,-5), the left far end (0,-28) and the dimension line start (0,-25). The
                // right side adds (100,0) to each.
                Vector crossLenVector = LinePoints[1] - LinePoints[0];
                crossLenVector.Normalize();
                Vector lenVectorTotal = crossLenVector * (Math.Abs(LeadLength) + Math.Abs(LeadOffset) + Math.Abs(LeadExtension));
                Vector lenVectorOffset = crossLenVector * Math.Abs(LeadOffset);
                Vector lenVectorLen = crossLenVector * (Math.Abs(LeadLength) + Math.Abs(LeadOffset));
                Matrix rotateMatrix = new Matrix();
                // A negative lead length turns the direction the other way, which puts the leaders
                // on the opposite side of the measured line.
                double angle = LeadLength < 0 ? 90 : -90;
                rotateMatrix.Rotate(angle);
                Point lenPointLeft = rotateMatrix.Transform(lenVectorTotal) + LinePoints[0];
                Point offsetPointLeft = rotateMatrix.Transform(lenVectorOffset) + LinePoints[0];
                Point lenPointCross = rotateMatrix.Transform(lenVectorLen) + LinePoints[0];
                LeftLine.Add(offsetPointLeft);
                LeftLine.Add(lenPointLeft);
                CrossLine.Add(lenPointCross);
                // Reassigned without normalising, so the right side is the left side shifted by
                // the full measured vector.
                crossLenVector = LinePoints[1] - LinePoints[0];
                RightLine.Add(offsetPointLeft + crossLenVector);
                RightLine.Add(lenPointLeft + crossLenVector);
                CrossLine.Add(lenPointCross + crossLenVector);
            }
        }

        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // Snapshot of display attributes. Colours come from the first three bytes,
            // transparency is mapped from 0–255 to 0–1, and bold and italic are inferred from the
            // font name.
            Dictionary<AnnotAttrib, object> annotAttrib = new Dictionary<AnnotAttrib, object>();
            CPDFLineAnnotation lineAnnotation = AnnotCore as CPDFLineAnnotation;
            DashStyle lineDash = new DashStyle();
            // A missing or empty dash array gives an empty DashStyle, the same form
            // UpdateAnnotInternal treats as solid.
            if (lineAnnotation.Dash != null && lineAnnotation.Dash.Length > 0)
            {
                foreach (float dash in lineAnnotation.Dash)
                {
                    lineDash.Dashes.Add(dash);
                }
            }
            annotAttrib[AnnotAttrib.LineStyle] = lineDash;
            annotAttrib[AnnotAttrib.LineStart] = lineAnnotation.HeadLineType;
            annotAttrib[AnnotAttrib.LineEnd] = lineAnnotation.TailLineType;
            annotAttrib[AnnotAttrib.Thickness] = lineAnnotation.LineWidth;
            annotAttrib[AnnotAttrib.Color] = Color.FromRgb(lineAnnotation.LineColor[0], lineAnnotation.LineColor[1], lineAnnotation.LineColor[2]);
            annotAttrib[AnnotAttrib.Transparency] = lineAnnotation.Transparency / 255.0;
            CTextAttribute textAttribute = lineAnnotation.GetTextAttribute();
            annotAttrib[AnnotAttrib.FontName] = textAttribute.FontName;
            annotAttrib[AnnotAttrib.FontSize] = textAttribute.FontSize;
            annotAttrib[AnnotAttrib.FontColor] = Color.FromRgb(textAttribute.FontColor[0], textAttribute.FontColor[1], textAttribute.FontColor[2]);
            annotAttrib[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(textAttribute.FontName);
            annotAttrib[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(textAttribute.FontName);
            // Lead values are passed in PDF points as stored, not as the 96-unit values kept in
            // the fields. They are absent for an unmeasured line.
            if (lineAnnotation.IsMersured())
            {
                CPDFDistanceMeasure lineMeasure = lineAnnotation.GetDistanceMeasure();
                annotAttrib[AnnotAttrib.LeadLength] = lineMeasure.GetLeadLength();
                annotAttrib[AnnotAttrib.LeadOffset] = lineMeasure.GetLeadOffset();
                annotAttrib[AnnotAttrib.LeadExtension] = lineMeasure.GetLeadExtension();
            }
            annotAttrib[AnnotAttrib.NoteText] = lineAnnotation.GetContent();
            annotAttrib[AnnotAttrib.Locked] = lineAnnotation.GetIsLocked();
            annotAttrib[AnnotAttrib.Author] = AnnotCore.GetAuthor();
            return annotAttrib;
        }
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            // Builds the argument object a handler edits and passes back to UpdateAnnotInternal.
            // It carries the same attributes as GetAnnotAttrib plus dates, ClientRect, and the
            // page and annotation indices.
            LineMeasureArgs annotArgs = new LineMeasureArgs();
            annotArgs.AnnotVisual = this;
            CPDFLineAnnotation lineAnnotation = AnnotCore as CPDFLineAnnotation;
            annotArgs.LineColor = Color.FromRgb(lineAnnotation.LineColor[0], lineAnnotation.LineColor[1], lineAnnotation.LineColor[2]);
            annotArgs.LineWidth = lineAnnotation.LineWidth;
            annotArgs.Transparency = lineAnnotation.Transparency / 255.0;
            DashStyle lineDash = new DashStyle();
            if (lineAnnotation.Dash != null && lineAnnotation.Dash.Length > 0)
            {
                foreach (float dash in lineAnnotation.Dash)
                {
                    lineDash.Dashes.Add(dash);
                }
            }
            annotArgs.LineDash = lineDash;
            annotArgs.HeadLineType = lineAnnotation.HeadLineType;
            annotArgs.TailLineType = lineAnnotation.TailLineType;
            CTextAttribute textAttribute = lineAnnotation.GetTextAttribute();
            annotArgs.FontName = textAttribute.FontName;
            annotArgs.FontSize = textAttribute.FontSize;
            annotArgs.FontColor = Color.FromRgb(textAttribute.FontColor[0], textAttribute.FontColor[1], textAttribute.FontColor[2]);
            annotArgs.IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttribute.FontName);
            annotArgs.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttribute.FontName);
            // The lead fields keep their defaults for an unmeasured line.
            if (lineAnnotation.IsMersured())
            {
                CPDFDistanceMeasure lineMeasure = lineAnnotation.GetDistanceMeasure();
                annotArgs.LeadLength = lineMeasure.GetLeadLength();
                annotArgs.LeadOffset = lineMeasure.GetLeadOffset();
                annotArgs.LeadExtension = lineMeasure.GetLeadExtension();
            }
            annotArgs.Content = lineAnnotation.GetContent();
            annotArgs.Locked = lineAnnotation.GetIsLocked();
            annotArgs.CreateTime = lineAnnotation.GetCreationDate();
            annotArgs.UpdateTime = lineAnnotation.GetModifyDate();
            annotArgs.Author = lineAnnotation.GetAuthor();
            annotArgs.ClientRect = (Rect)ClientRect;
            annotArgs.AnnotIndex = AnnotIndex;
            annotArgs.PageIndex = PageIndex;

            return annotArgs;
        }

        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            // Only attributes in ChangedAttribList are applied. Most writes also require
            // IsNeedSave, but Locked, Author and the font changes are written regardless.
            CPDFLineAnnotation lineAnnotation = AnnotCore as CPDFLineAnnotation;
            LineMeasureArgs lineArgs = Args as LineMeasureArgs;
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
            {
                if (lineArgs.IsNeedSave) lineAnnotation.SetLineWidth((float)lineArgs.LineWidth);
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                if (lineArgs.IsNeedSave) lineAnnotation.SetLineColor(new byte[] { lineArgs.LineColor.R, lineArgs.LineColor.G, lineArgs.LineColor.B });
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                if (lineArgs.IsNeedSave)
                {
                    // Converts 0–1 back to a byte: 0.5 gives Math.Round(127.5), which is 128.
                    byte transparency = (byte)Math.Round(lineArgs.Transparency * 255);
                    lineAnnotation.SetTransparency(transparency);
                }
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle) && lineArgs.LineDash != null)
            {
                // An empty dash list means solid, saved with an empty array.
                if (lineArgs.LineDash.Dashes.Count == 0)
                {
                    if (lineArgs.IsNeedSave)
                    {
                        lineAnnotation.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                    }
                }
                else
                {
                    List<float> dashes = new List<float>();
                    DashStyle newDashStyle = new DashStyle();
                    // Dash lengths are saved as floats with the values given.
                    foreach (double dash in lineArgs.LineDash.Dashes)
                    {
                        dashes.Add((float)dash);
                        newDashStyle.Dashes.Add(dash / lineAnnotation.LineWidth);
                    }
                    if (lineArgs.IsNeedSave)
                    {
                        lineAnnotation.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, dashes.ToArray());
                    }
                }
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (lineArgs.IsNeedSave && lineArgs.Content != null)
                {
                    AnnotCore.SetContent(lineArgs.Content);
                }
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.LineStart))
            {
                // Each end's change keeps the other end's current type, so a head change and a
                // tail change can be applied one after the other.
                if (lineArgs.IsNeedSave) lineAnnotation.SetLineType(lineArgs.HeadLineType, lineAnnotation.TailLineType);
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.LineEnd))
            {
                if (lineArgs.IsNeedSave) lineAnnotation.SetLineType(lineAnnotation.HeadLineType, lineArgs.TailLineType);
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                // AnnotLocked is updated too, which makes HandleAnnotMove ignore later drags.
                AnnotLocked = lineArgs.Locked;
                lineAnnotation.SetIsLocked(lineArgs.Locked);
            }
            if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(lineArgs.Author);
            }
            if (lineAnnotation.IsMersured())
            {
                CPDFDistanceMeasure lineMeasure = lineAnnotation.GetDistanceMeasure();
                if (lineMeasure != null)
                {
                    // Font edits go to the measure's text attribute; any change to font name, bold
                    // or italic rebuilds the name.
                    CTextAttribute textAttribute = lineMeasure.TextAttribute;
                    bool textAttributeChanged = false;
                    if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                    {
                        textAttribute.FontColor = new byte[] { lineArgs.FontColor.R, lineArgs.FontColor.G, lineArgs.FontColor.B };
                        textAttributeChanged = true;
                    }
                    if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                    {
                        textAttribute.FontSize = (float)lineArgs.FontSize;
                        textAttributeChanged = true;
                    }
                    if (lineArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || lineArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || lineArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
                    {
                        textAttributeChanged = true;
                    }
                    if (textAttributeChanged)
                    {
                        // The family is reduced to Helvetica, Times or Courier by substring match,
                        // defaulting to Helvetica; for example "Times New Roman" becomes Times.
                        // Bold and italic are then combined into the final name.
                        string fontName = "Helvetica";
                        if (!string.IsNullOrEmpty(lineArgs.FontName))
                        {
                            if (lineArgs.FontName.Contains("Times"))
                            {
                                fontName = "Times";
                            }
                            else if (lineArgs.FontName.Contains("Courier"))
                            {
                                fontName = "Courier";
                            }
                        }
                        textAttribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(fontName), lineArgs.IsBold, lineArgs.IsItalic);
                    }
                    if (textAttributeChanged)
                    {
                        lineMeasure.SetTextAttribute(textAttribute);
                    }
                }
            }
            if (lineArgs.IsNeedSave)
            {
                // Regenerates the appearance, stamps the modify date and marks undo as saveable.
                lineAnnotation.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());

                PagesViewer page = this.Parent as PagesViewer;
                if (page != null && page.UndoManager != null)
                {
                    page.UndoManager.CanSave = true;
                }
            }
            if (lineArgs.IsNeedDraw)
            {
                // Dropping the bitmap makes the draw render the updated appearance.
                PaintBitmap = null;
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

    }
}
