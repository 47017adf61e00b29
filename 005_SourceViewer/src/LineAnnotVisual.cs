/*
 * Draws a PDF line annotation on the page view and lets the user drag either endpoint or the whole
 * line, writing the result back to the annotation. Endpoints stored in PDF points are converted to
 * pixels at Helpers.Dpi, then scaled by zoom and shifted by the paint offset and crop into
 * DrawPoints, in ArrangeZoom and again in DrawRaw. A press picks a control point from the handles
 * laid out by the last DrawActive. Moves store an offset that CalcVisualBound applies and clamps
 * into ActivePoints. SaveChangeInternal reverses the mapping to store the new points.
 * UpdateAnnotInternal applies property changes to the pen, the brushes and, when asked, the
 * annotation itself.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// This class is used for Line annotation, inherited from VisualElement.
    ///
    /// 该类用于线形类型的标注，继承VisualElement。
    /// </summary>
    internal class LineAnnotVisual : VisualElement
    {
        /// <summary>
        /// Stroke pen for the line body and arrow heads; its Thickness is the annotation width
        /// times the current zoom.
        /// </summary>
        public Pen DrawPen;
        /// <summary>
        /// Line width without zoom, kept so ArrangeZoom can rescale DrawPen.Thickness from the base
        /// value rather than compounding zooms.
        /// </summary>
        private double PenThickness;
        protected double DrawArrowSize;
        public SolidColorBrush FillBrush;
        /// <summary>
        /// Both endpoints in paint space at the current zoom, as last laid out or saved; drags are
        /// measured from these.
        /// </summary>
        private Point[] DrawPoints = new Point[2];
        /// <summary>
        /// Endpoints shown while active or dragging: DrawPoints plus OffsetPos, clamped to the page
        /// by CalcVisualBound.
        /// </summary>
        private Point[] ActivePoints = new Point[2];
        /// <summary>
        /// Handle centres recorded by the last DrawActive; HandleAnnotPress hit-tests against them,
        /// so before any active draw the list is empty and a press moves the whole line.
        /// </summary>
        protected List<Point> ControlPointList = new List<Point>();
        /// <summary>
        /// Base arrow-head length at zoom 1; DrawRaw multiplies it by the zoom.
        /// </summary>
        protected double ArrowLength = 12;

        /// <summary>
        /// Initialization.
        /// 初始化。
        /// </summary>
        /// <param name="AnnotCore">The annotation core.(标注的核心)</param>
        /// <param name="AnnotIndex">The annotation index.(标注的索引)</param>
        public LineAnnotVisual(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            // The core is cast without a check, so a core of another annotation type fails on the
            // next line with a null reference.
            CPDFLineAnnotation LineAnnot = AnnotCore as CPDFLineAnnotation;
            DrawPen = new Pen(new SolidColorBrush(Color.FromRgb(LineAnnot.LineColor[0], LineAnnot.LineColor[1], LineAnnot.LineColor[2])), LineAnnot.LineWidth);
            // Stored transparency runs 0 to 255 while WPF opacity runs 0 to 1, for example 204
            // becomes 0.8.
            DrawPen.Brush.Opacity = LineAnnot.Transparency / 255.0d;
            PenThickness = DrawPen.Thickness;
            DrawArrowSize = 20;
            // Width must be positive because each dash is divided by it below.
            if (LineAnnot.Dash != null && LineAnnot.Dash.Length > 0 && LineAnnot.LineWidth > 0)
            {
                DashStyle LineDash = new DashStyle();
                foreach (var it in LineAnnot.Dash)
                {
                    // WPF dash lengths are multiples of the pen thickness, so the stored lengths
                    // are divided by the width: dashes [6, 3] at width 3 become [2, 1], which a
                    // 3-wide pen draws as 6 and 3 again and which grow with the pen when zoom
                    // thickens it.
                    LineDash.Dashes.Add(it / LineAnnot.LineWidth);
                }
                DrawPen.DashStyle = LineDash;
                DrawPen.DashCap = PenLineCap.Flat;
            }

            // Without a background colour the fill brush is black, so closed arrow heads are
            // filled black.
            if (LineAnnot.HasBgColor)
            {
                FillBrush = new SolidColorBrush(Color.FromRgb(LineAnnot.BgColor[0], LineAnnot.BgColor[1], LineAnnot.BgColor[2]));
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Get annotation args for add undo\redo tips.
        /// 获得标注参数用于添加撤销恢复的提示
        /// </summary>
        /// <returns>AnnotHandlerEventArgs</returns>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            // Collects the current state as event args, which the summary says feed undo and redo
            // tips.
            LineAnnotArgs LineArgs = new LineAnnotArgs();
            CPDFLineAnnotation LineAnnot = AnnotCore as CPDFLineAnnotation;
            LineArgs.LineColor = (DrawPen.Brush as SolidColorBrush).Color;
            LineArgs.BgColor = FillBrush.Color;
            LineArgs.LineWidth = LineAnnot.LineWidth;
            // Converts the 0–255 stored transparency into a 0–1 fraction.
            LineArgs.Transparency = LineAnnot.Transparency / 255.0d;

            DashStyle dash = new DashStyle();
            // Dash lengths are copied raw here, unlike the view pen, which divides them by the
            // width.
            if (LineAnnot.Dash != null && LineAnnot.Dash.Length > 0)
            {
                foreach (var it in LineAnnot.Dash)
                {
                    dash.Dashes.Add(it);
                }
            }
            LineArgs.LineDash = dash;

            LineArgs.AnnotVisual = this;
            LineArgs.ClientRect = ClientRect;
            LineArgs.AnnotIndex = AnnotIndex;
            LineArgs.PageIndex = PageIndex;
            LineArgs.HeadLineType = LineAnnot.HeadLineType;
            LineArgs.TailLineType = LineAnnot.TailLineType;
            Point[] lineData = new Point[2];
            // LinePoints hold endpoints in pixels at Helpers.Dpi with no zoom, paint offset or
            // crop: a point at x = 144 PDF points with Dpi 96 becomes 144 / 72 * 96 = 192.
            lineData[0] = new Point(LineAnnot.Points[0].x / 72.0f * Helpers.Dpi, LineAnnot.Points[0].y / 72.0f * Helpers.Dpi);
            lineData[1] = new Point(LineAnnot.Points[1].x / 72.0f * Helpers.Dpi, LineAnnot.Points[1].y / 72.0f * Helpers.Dpi);
            LineArgs.LinePoints.Add(lineData[0]);
            LineArgs.LinePoints.Add(lineData[1]);

            LineArgs.CreateTime = LineAnnot.GetCreationDate();
            LineArgs.UpdateTime = LineAnnot.GetModifyDate();
            LineArgs.Author = LineAnnot.GetAuthor();
            LineArgs.Content = LineAnnot.GetContent();
            LineArgs.Locked = LineAnnot.GetIsLocked();
            return LineArgs;
        }

        /// <summary>
        /// Draw the actived annotation.(Called by VisualElement.Draw)
        /// 绘制已激活状态下的标注。（由VisualElement.Draw调用）
        /// </summary>
        protected override void DrawActive()
        {
            // Applies the pending drag offset first so the handles and outline follow the pointer.
            CalcVisualBound();
            ControlPointList.Clear();
            // Handles are stored in the same converted form as they are drawn, so a press is
            // compared against the positions the user sees.
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(ActivePoints[0]));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(ActivePoints[1]));
            // The 4-unit handle radius matches the squared-distance threshold of 16 in
            // HandleAnnotPress.
            DrawContext?.DrawEllipse(ActiveBorderBrush, ActivePen, Helpers.GetDpiUnrelatedPoint(ActivePoints[0]), 4, 4);
            DrawContext?.DrawEllipse(ActiveBorderBrush, ActivePen, Helpers.GetDpiUnrelatedPoint(ActivePoints[1]), 4, 4);
            DrawContext?.DrawLine(ActivePen, Helpers.GetDpiUnrelatedPoint(ActivePoints[0]), Helpers.GetDpiUnrelatedPoint(ActivePoints[1]));
        }

        /// <summary>
        /// Draw the current movement annotation.(Called by VisualElement.Draw)
        /// 绘制当前移动中的标注。（由VisualElement.Draw调用）
        /// </summary>
        protected override void DrawMove()
        {
            // Movement needs no separate drawing, because DrawActive already shows the offset
            // endpoints from CalcVisualBound.
            DrawActive();
        }

        /// <summary>
        /// Whether the current annotation is pressed.
        /// 当前标注是否被按下。
        /// </summary>
        /// <param name="ClickPoint">The clicked point.(点击的坐标点)</param>
        public override void HandleAnnotPress(Point ClickPoint)
        {
            // A press starts a new drag, so the offset is cleared and the active points are reset
            // to the laid-out endpoints.
            OffsetPos = new Point(0, 0);
            ActivePoints[0] = DrawPoints[0];
            ActivePoints[1] = DrawPoints[1];

            foreach (var it in ControlPointList)
            {
                // Squared distance under 16 means within 4 units of a handle: a click at (102,
                // 103) against a handle at (100, 100) gives 4 + 9 = 13 and selects it.
                if ((ClickPoint.X - it.X) * (ClickPoint.X - it.X) + (ClickPoint.Y - it.Y) * (ClickPoint.Y - it.Y) < 16)
                {
                    // Index 1 is the start point and 2 the end point, because the list holds them
                    // in that order; the first handle within range wins.
                    ControlPointIndex = ControlPointList.IndexOf(it) + 1;
                    return;
                }
            }
            // A press on neither handle sets 3, which CalcVisualBound treats as moving the whole
            // line.
            ControlPointIndex = 3;
        }

        /// <summary>
        /// When the current movement annotation, this method is called.
        /// 当前的移动标注，这个方法被调用。
        /// </summary>
        /// <param name="NewOffset">The current position.(当前点位置)</param>
        public override void HandleAnnotMove(Point NewOffset)
        {
            // A locked annotation ignores moves, so OffsetPos stays at the zero set on press and
            // nothing is saved.
            if (AnnotLocked)
            {
                return;
            }
            // The offset is relative to the press point, since HandleAnnotPress clears it; it
            // replaces the previous offset rather than adding to it.
            OffsetPos = Helpers.GetDpiRelatedPoint(NewOffset);
        }

        /// <summary>
        /// Draw annotation content to transparent layer.
        /// 将标注绘制至透明层。
        /// </summary>
        protected override void DrawRaw()
        {
            // Recomputes DrawPoints from the stored annotation points on every raw draw, so the
            // line always reflects the document rather than a pending drag.
            CPDFLineAnnotation LineAnnot = AnnotCore as CPDFLineAnnotation;
            var points = new Point[2];
            points[0] = new Point(LineAnnot.Points[0].x / 72.0f * Helpers.Dpi, LineAnnot.Points[0].y / 72.0f * Helpers.Dpi);
            points[1] = new Point(LineAnnot.Points[1].x / 72.0f * Helpers.Dpi, LineAnnot.Points[1].y / 72.0f * Helpers.Dpi);

            // Pixel position times zoom, plus paint offset, minus the crop scaled by zoom: 192 px
            // at zoom 2, paint X 10 and CropLeft 5 gives 384 + 10 - 10 = 384.
            DrawPoints[0].X = points[0].X * CurrentZoom + PaintOffset.X - RawData.CropLeft * CurrentZoom;
            DrawPoints[0].Y = points[0].Y * CurrentZoom + PaintOffset.Y - RawData.CropTop * CurrentZoom;
            DrawPoints[1].X = points[1].X * CurrentZoom + PaintOffset.X - RawData.CropLeft * CurrentZoom;
            DrawPoints[1].Y = points[1].Y * CurrentZoom + PaintOffset.Y - RawData.CropTop * CurrentZoom;

            ArrowHelper ah = new ArrowHelper();
            ah.LineStart = Helpers.GetDpiUnrelatedPoint(DrawPoints[0]);
            ah.LineEnd = Helpers.GetDpiUnrelatedPoint(DrawPoints[1]);
            // The arrow is at least three pen widths long: with zoom 1, a 2-wide pen gives max(6,
            // 12) = 12 and a 6-wide pen gives 18; the cast to uint drops any fraction.
            ah.ArrowLength = (uint)Math.Max(DrawPen.Thickness * 3, ArrowLength * CurrentZoom);
            ah.StartSharp = LineAnnot.HeadLineType;
            ah.EndSharp = LineAnnot.TailLineType;
            // Builds the body geometry and, for the head and tail line types, optional StartArrow
            // and EndArrow geometries.
            ah.BuildArrowBody();

            // The body is only stroked; arrow heads below are also filled with FillBrush.
            DrawContext?.DrawGeometry(null, DrawPen, ah.Body);
            if (null != ah.StartArrow)
            {
                DrawContext?.DrawGeometry(FillBrush, DrawPen, ah.StartArrow);
            }
            if (null != ah.EndArrow)
            {
                DrawContext?.DrawGeometry(FillBrush, DrawPen, ah.EndArrow);
            }
        }

        /// <summary>
        /// Scale the annotation according to the zoom factor.
        /// 根据缩放比例缩放标注。
        /// </summary>
        /// <param name="CurrentZoom">The zoom factor.(缩放比例)</param>
        public override void ArrangeZoom(double CurrentZoom)
        {
            // The base runs first so that the zoom, paint offset and crop used below are the new
            // ones.
            base.ArrangeZoom(CurrentZoom);
            CPDFLineAnnotation LineAnnot = AnnotCore as CPDFLineAnnotation;

            // Malformed or non-line cores keep their previous layout instead of indexing missing
            // points.
            if (null == LineAnnot || null == LineAnnot.Points || LineAnnot.Points.Length != 2)
            {
                return;
            }

            var points = new Point[2];
            points[0] = new Point(LineAnnot.Points[0].x / 72.0f * Helpers.Dpi, LineAnnot.Points[0].y / 72.0f * Helpers.Dpi);
            points[1] = new Point(LineAnnot.Points[1].x / 72.0f * Helpers.Dpi, LineAnnot.Points[1].y / 72.0f * Helpers.Dpi);

            DrawPoints[0].X = points[0].X * CurrentZoom + PaintOffset.X - RawData.CropLeft * CurrentZoom;
            DrawPoints[0].Y = points[0].Y * CurrentZoom + PaintOffset.Y - RawData.CropTop * CurrentZoom;
            DrawPoints[1].X = points[1].X * CurrentZoom + PaintOffset.X - RawData.CropLeft * CurrentZoom;
            DrawPoints[1].Y = points[1].Y * CurrentZoom + PaintOffset.Y - RawData.CropTop * CurrentZoom;

            // Thickness is rebuilt from the unzoomed width, so repeated zoom changes do not
            // multiply each other.
            DrawPen.Thickness = PenThickness * CurrentZoom;

            // Resets the active endpoints so a selected line redraws at the new scale without a
            // stale drag position.
            ActivePoints[0] = DrawPoints[0];
            ActivePoints[1] = DrawPoints[1];

            DrawArrowSize = 20 * CurrentZoom;
        }

        /// <summary>
        /// Calculate the boundary coordinates of the current annotation.
        /// 计算当前标注的边界坐标。
        /// </summary>
        private void CalcVisualBound()
        {
            var points = new Point[] { DrawPoints[0], DrawPoints[1] };
            // Clamp area is the paint rectangle extended left and up by the scaled crop, the same
            // shift applied to DrawPoints.
            Rect restrictRect = new Rect(PaintOffset.Left - RawData.CropLeft * CurrentZoom, PaintOffset.Top - RawData.CropTop * CurrentZoom, PaintOffset.Width + RawData.CropLeft * CurrentZoom, PaintOffset.Height + RawData.CropTop * CurrentZoom);
            // Values other than 1, 2 or 3 leave both endpoints unmoved.
            switch (ControlPointIndex)
            {
                case 1://起点控制点
                    // Only the start point moves; each axis is clamped on its own, so dragging
                    // past a corner pins the point to that corner.
                    points[0].X += OffsetPos.X;
                    points[0].Y += OffsetPos.Y;
                    if (points[0].X < restrictRect.Left)
                    {
                        points[0].X = restrictRect.Left;
                    }
                    if (points[0].Y < restrictRect.Top)
                    {
                        points[0].Y = restrictRect.Top;
                    }
                    if (points[0].X > restrictRect.Right)
                    {
                        points[0].X = restrictRect.Right;
                    }
                    if (points[0].Y > restrictRect.Bottom)
                    {
                        points[0].Y = restrictRect.Bottom;
                    }
                    break;

                case 2://终点控制点
                    points[1].X += OffsetPos.X;
                    points[1].Y += OffsetPos.Y;
                    if (points[1].X < restrictRect.Left)
                    {
                        points[1].X = restrictRect.Left;
                    }
                    if (points[1].Y < restrictRect.Top)
                    {
                        points[1].Y = restrictRect.Top;
                    }
                    if (points[1].X > restrictRect.Right)
                    {
                        points[1].X = restrictRect.Right;
                    }
                    if (points[1].Y > restrictRect.Bottom)
                    {
                        points[1].Y = restrictRect.Bottom;
                    }
                    break;

                // Both points move together; when the leading point on an axis would leave the
                // area, it is set on the edge and the other is placed at the original DrawPoints
                // spacing, keeping the line's size.
                case 3:
                    points[0].X += OffsetPos.X;
                    points[0].Y += OffsetPos.Y;
                    points[1].X += OffsetPos.X;
                    points[1].Y += OffsetPos.Y;
                    if (points[0].X < points[1].X)
                    {
                        if (points[0].X < restrictRect.Left)
                        {
                            // Example: DrawPoints x 50 and 80, offset -60, left edge 0: the points
                            // become -10 and 20, so points[1] = 0 - 50 + 80 = 30 and points[0] =
                            // 0.
                            points[1].X = restrictRect.Left - DrawPoints[0].X + DrawPoints[1].X;
                            points[0].X = restrictRect.Left;
                        }
                        if (points[1].X > restrictRect.Right)
                        {
                            points[0].X = restrictRect.Right - DrawPoints[1].X + DrawPoints[0].X;
                            points[1].X = restrictRect.Right;
                        }
                    }
                    else
                    {
                        if (points[1].X < restrictRect.Left)
                        {
                            points[0].X = restrictRect.Left - DrawPoints[1].X + DrawPoints[0].X;
                            points[1].X = restrictRect.Left;
                        }
                        if (points[0].X > restrictRect.Right)
                        {
                            points[1].X = restrictRect.Right - DrawPoints[0].X + DrawPoints[1].X;
                            points[0].X = restrictRect.Right;
                        }
                    }

                    // The vertical axis repeats the horizontal logic, choosing the upper point by
                    // comparing Y.
                    if (points[0].Y < points[1].Y)
                    {
                        if (points[0].Y < restrictRect.Top)
                        {
                            points[1].Y = restrictRect.Top - DrawPoints[0].Y + DrawPoints[1].Y;
                            points[0].Y = restrictRect.Top;
                        }
                        if (points[1].Y > restrictRect.Bottom)
                        {
                            points[0].Y = restrictRect.Bottom - DrawPoints[1].Y + DrawPoints[0].Y;
                            points[1].Y = restrictRect.Bottom;
                        }
                    }
                    else
                    {
                        if (points[1].Y < restrictRect.Top)
                        {
                            points[0].Y = restrictRect.Top - DrawPoints[1].Y + DrawPoints[0].Y;
                            points[1].Y = restrictRect.Top;
                        }
                        if (points[0].Y > restrictRect.Bottom)
                        {
                            points[1].Y = restrictRect.Bottom - DrawPoints[0].Y + DrawPoints[1].Y;
                            points[0].Y = restrictRect.Bottom;
                        }
                    }
                    break;
            }
            // The clamped result is kept for drawing and later for SaveChangeInternal.
            ActivePoints[0] = points[0];
            ActivePoints[1] = points[1];
        }

        /// <summary>
        /// Save the properties of the current annotation.(Called by VisualElement.SaveChanged)
        /// 保存当前标注属性。（由VisualElement.SaveChanged调用）
        /// </summary>
        /// <param name="CurrentZoom">The zoom factor.(缩放比例)</param>
        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            // Offsets of one unit or less on both axes count as a click, not a move, and nothing
            // is written.
            if (Math.Abs(OffsetPos.X) > 1 || Math.Abs(OffsetPos.Y) > 1)
            {
                CPDFLineAnnotation LineAnnot = AnnotCore as CPDFLineAnnotation;
                // Rect from two points normalises them, so the client rectangle is the bounding
                // box whichever endpoint is leftmost or higher.
                Rect calcRect = new Rect(ActivePoints[0], ActivePoints[1]);
                // Writes into the shared RefRect, so every holder of the same ClientRect sees the
                // new bounds.
                ClientRect.ClientRect = new Rect((calcRect.Left - PaintOffset.X) / CurrentZoom + RawData.CropLeft, (calcRect.Top - PaintOffset.Y) / CurrentZoom + RawData.CropTop, calcRect.Width / CurrentZoom, calcRect.Height / CurrentZoom);
                // The moved endpoints become the new base for the next drag.
                DrawPoints[0] = ActivePoints[0];
                DrawPoints[1] = ActivePoints[1];
                var points = new Point[2];
                // Reverses the layout mapping: subtract paint offset, divide by zoom, add back the
                // crop.
                points[0] = new Point((ActivePoints[0].X - PaintOffset.Left) / CurrentZoom + RawData.CropLeft, (ActivePoints[0].Y - PaintOffset.Top) / CurrentZoom + RawData.CropTop);
                points[1] = new Point((ActivePoints[1].X - PaintOffset.Left) / CurrentZoom + RawData.CropLeft, (ActivePoints[1].Y - PaintOffset.Top) / CurrentZoom + RawData.CropTop);
                // Scales by Helpers.InvertScaleFactor into the units passed to SetLinePoints.
                CPoint ConvertPoint0 = new CPoint((float)(points[0].X * Helpers.InvertScaleFactor), (float)(points[0].Y * Helpers.InvertScaleFactor));
                CPoint ConvertPoint1 = new CPoint((float)(points[1].X * Helpers.InvertScaleFactor), (float)(points[1].Y * Helpers.InvertScaleFactor));
                LineAnnot.SetLinePoints(ConvertPoint0, ConvertPoint1);
                // Appearance and modify date are refreshed only after the new points are set, and
                // the offset is cleared so a second save writes nothing.
                LineAnnot.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                OffsetPos = new Point(0, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update annotation properties internally.
        /// 在内部更新标注属性。
        /// </summary>
        /// <param name="Args">The annotation arguments.(标注参数)</param>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            // Both casts are unchecked; other args or annotation types fail with a null reference
            // below.
            CPDFLineAnnotation LineAnnot = AnnotCore as CPDFLineAnnotation;
            LineAnnotArgs LineArgs = Args as LineAnnotArgs;

            // Each block runs only for attributes in ChangedAttribList; the view always changes,
            // while the annotation is written only when IsNeedSave is set.
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
            {
                DrawPen.Thickness = LineArgs.LineWidth * CurrentZoom;
                PenThickness = LineArgs.LineWidth;
                if (LineArgs.IsNeedSave)
                {
                    LineAnnot.SetLineWidth((float)PenThickness);
                }
                if (null != LineArgs.LineDash && LineArgs.LineDash.Dashes.Count > 0)
                {
                    DashStyle dash = new DashStyle();
                    foreach (var it in LineArgs.LineDash.Dashes)
                    {
                        // Dashes are rescaled by the stored width for the same thickness-multiple
                        // reason as in the constructor.
                        dash.Dashes.Add(it / LineAnnot.LineWidth);
                    }

                    DrawPen.DashStyle = dash;
                    DrawPen.DashCap = PenLineCap.Flat;
                }
            }
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                LineArgs.LineColor.A = 255;
                DrawPen.Brush = new SolidColorBrush(LineArgs.LineColor);
                (DrawPen.Brush as SolidColorBrush).Opacity = LineArgs.Transparency;
                if (LineArgs.IsNeedSave)
                {
                    LineAnnot.SetLineColor(new byte[] { LineArgs.LineColor.R, LineArgs.LineColor.G, LineArgs.LineColor.B });
                }
            }
            // Without a background colour the fill becomes transparent, and with IsNeedSave the
            // stored colour is cleared.
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
            {
                if (LineArgs.HasBgColor)
                {
                    FillBrush.Color = LineArgs.BgColor.GetRGBColor();
                    if (LineArgs.IsNeedSave)
                    {
                        LineAnnot.SetBgColor(new byte[] { LineArgs.BgColor.R, LineArgs.BgColor.G, LineArgs.BgColor.B });
                    }
                }
                else
                {
                    FillBrush = new SolidColorBrush(Colors.Transparent);
                    if (LineArgs.IsNeedSave)
                    {
                        LineAnnot.ClearBgColor();
                    }
                }
            }
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                (DrawPen.Brush as SolidColorBrush).Opacity = LineArgs.Transparency;
                if (LineArgs.IsNeedSave)
                {
                    // A 0–1 fraction becomes a byte: 0.5 × 255 = 127.5, which Math.Round's default
                    // to-even rounding turns into 128.
                    byte alpha = (byte)Math.Round(LineArgs.Transparency * 255.0d);
                    LineAnnot.SetTransparency(alpha);
                }
            }
            // Points arrive in Dpi pixels, as GetAnnotEventArgs produces them, and are applied
            // only on internal updates with exactly two points.
            if (LineArgs.LinePoints.Count == 2 && Args.IsUpdateInternal)
            {
                if (LineArgs.IsNeedSave)
                {
                    // Pixels back to PDF points: 192 px at Dpi 96 gives 192 / 96 × 72 = 144.
                    CPoint ConvertPoint0 = new CPoint((float)LineArgs.LinePoints[0].X / Helpers.Dpi * 72.0f, (float)LineArgs.LinePoints[0].Y / Helpers.Dpi * 72.0f);
                    CPoint ConvertPoint1 = new CPoint((float)LineArgs.LinePoints[1].X / Helpers.Dpi * 72.0f, (float)LineArgs.LinePoints[1].Y / Helpers.Dpi * 72.0f);
                    LineAnnot.SetLinePoints(ConvertPoint0, ConvertPoint1);
                }
                var points = new Point[2];
                points[0] = LineArgs.LinePoints[0];
                points[1] = LineArgs.LinePoints[1];

                DrawPoints[0].X = points[0].X * CurrentZoom + PaintOffset.X;
                DrawPoints[0].Y = points[0].Y * CurrentZoom + PaintOffset.Y;
                DrawPoints[1].X = points[1].X * CurrentZoom + PaintOffset.X;
                DrawPoints[1].Y = points[1].Y * CurrentZoom + PaintOffset.Y;
            }
            // An empty dash list means a solid border; otherwise raw lengths are stored and
            // thickness multiples are drawn.
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle) && null != LineArgs.LineDash)
            {
                if (LineArgs.LineDash.Dashes.Count == 0)
                {
                    if (LineArgs.IsNeedSave)
                    {
                        LineAnnot.SetBorderStyle(C_BORDER_STYLE.BS_SOLID, new float[0]);
                    }
                    DrawPen.DashStyle = DashStyles.Solid;
                }
                else
                {
                    List<float> LineDashSave = new List<float>();
                    DashStyle LineDashView = new DashStyle();
                    foreach (var it in LineArgs.LineDash.Dashes)
                    {
                        LineDashSave.Add((float)it);
                        LineDashView.Dashes.Add(it / LineAnnot.LineWidth);
                    }
                    DrawPen.DashStyle = LineDashView;
                    DrawPen.DashCap = PenLineCap.Flat;
                    if (LineArgs.IsNeedSave)
                    {
                        LineAnnot.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, LineDashSave.ToArray());
                    }
                }
            }
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText) && LineArgs.IsNeedSave && null != LineArgs.Content)
            {
                AnnotCore.SetContent(LineArgs.Content);
            }
            // Start and end types are stored together, so the unchanged end is read back from the
            // annotation.
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.LineStart) && LineArgs.IsNeedSave)
            {
                LineAnnot.SetLineType(LineArgs.HeadLineType, LineAnnot.TailLineType);
            }
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.LineEnd) && LineArgs.IsNeedSave)
            {
                LineAnnot.SetLineType(LineAnnot.HeadLineType, LineArgs.TailLineType);
            }
            // The lock flag is applied to the view and the annotation even when IsNeedSave is
            // false.
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = LineArgs.Locked;
                LineAnnot.SetIsLocked(LineArgs.Locked);
            }
            if (LineArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(LineArgs.Author);
            }
            // The appearance is rebuilt once, after every stored property has been written.
            if (LineArgs.IsNeedSave)
            {
                LineAnnot.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }
            // The redraw is wrapped in OpenDraw and CloseDraw so the updated pen and brushes show
            // at once.
            if (LineArgs.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Get the properties of the current annotation.
        /// 获得当前标注属性。
        /// </summary>
        /// <returns>The properties of the current annotation.(当前标注的属性)</returns>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // Builds a fresh snapshot each call, with dash lengths raw and transparency as a 0–1
            // fraction.
            Dictionary<AnnotAttrib, object> Attribs = new Dictionary<AnnotAttrib, object>();
            CPDFLineAnnotation LineAnnot = AnnotCore as CPDFLineAnnotation;

            DashStyle dash = new DashStyle();
            if (LineAnnot.Dash != null && LineAnnot.Dash.Length > 0)
            {
                foreach (var it in LineAnnot.Dash)
                {
                    dash.Dashes.Add(it);
                }
            }

            Attribs[AnnotAttrib.LineStyle] = dash;
            Attribs[AnnotAttrib.LineStart] = LineAnnot.HeadLineType;
            Attribs[AnnotAttrib.LineEnd] = LineAnnot.TailLineType;
            Attribs[AnnotAttrib.Thickness] = LineAnnot.LineWidth;
            // Colours come from the live brushes, so they reflect unsaved view changes as well.
            Attribs[AnnotAttrib.Color] = (DrawPen.Brush as SolidColorBrush).Color;
            Attribs[AnnotAttrib.FillColor] = FillBrush.Color;
            Attribs[AnnotAttrib.Transparency] = LineAnnot.Transparency / 255.0d;
            Attribs[AnnotAttrib.NoteText] = LineAnnot.GetContent();
            Attribs[AnnotAttrib.Locked] = LineAnnot.GetIsLocked();
            Attribs[AnnotAttrib.Author] = AnnotCore.GetAuthor();
            return Attribs;
        }
    }
}
