/*
 * Lets the user draw and then adjust a rectangular snapshot region on a PDF page. It shades the
 * rest of the page and draws a dashed frame with eight square handles around the selection. A
 * press goes to HandleAnnotPress, which stores the drag origin and returns the handle (1–8),
 * interior (9) or miss (-1) under the cursor. Each redraw runs CalcVisualBound, which either lets
 * the base class size a new selection or applies the drag through CalcResizeRect. DrawRaw rebuilds
 * the handle list that GetControlPointAtPos hit-tests, and ProcessDrawFinish shows the tool panel
 * in the adorner canvas set up by Created. The region can be exported as a bitmap, copied to the
 * clipboard or converted to PDF points, while ProcessSave writes no annotation.
 */
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using MiveVo;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System;
using GalleFen.Import;

namespace MiveVo
{
    class SnapshotWithEditTool : SimpleShapeCreate
    {
        /// <summary>
        /// Shade painted over the page outside the selection; it is transparent when the args have
        /// no background color.
        /// </summary>
        public SolidColorBrush FillBrush;
        public SolidColorBrush HighLightBrush;
        public SolidColorBrush ControlPointBrush;
        public Pen DrawPen;

        public PagesViewer PageView;

        public double PenThickness;
        /// <summary>
        /// Gap between the selection rect and the frame the handles sit on, so the handles lie 6
        /// units outside the snapshot area itself.
        /// </summary>
        public  int BorderOffset = 6;
        /// <summary>
        /// Half the side of each square handle; both the hit boxes and the drawn handles are 6x6.
        /// </summary>
        public const int ControlPointRadius = 3;
        /// <summary>
        /// Smallest width or height CalcResizeRect allows, before the pen thickness is added to it.
        /// </summary>
        public const int MinSize = 10;

        /// <summary>
        /// Handle centers in the order DrawRaw adds them: top-left, middle-left, bottom-left,
        /// bottom-middle, bottom-right, middle-right, top-right, top-middle; list index + 1 is the
        /// case number in CalcResizeRect.
        /// </summary>
        protected List<Point> ControlPointList = new List<Point>();
        /// <summary>
        /// -1 means the selection is being created (base sizing), 1–8 means a handle is being
        /// dragged, and 9 means the whole rect is being moved.
        /// </summary>
        protected int ControlPointIndex = -1;
        /// <summary>
        /// Last pointer position consumed by CalcResizeRect; each call applies only the movement
        /// since this point.
        /// </summary>
        protected Point OffsetStartPos = new Point(0, 0);
        /// <summary>
        /// Presenter and canvas that host the tool panel above the PagesViewer; Created adds them
        /// and ProcessSave removes them.
        /// </summary>
        private  AdornerContentPresenter LayerContent;
        private  AdornerLayer Poplayer;
        private Canvas popCanvas;

        public SnapshotWithEditTool(AnnotHandlerEventArgs Args) : base(Args)
        {
            // The args are expected to be SnapshotEditToolArgs, and the tool stores a
            // back-reference to itself in them.
            SnapshotEditToolArgs SeArgs = Args as SnapshotEditToolArgs;
            SeArgs.SnapshotEdit = this;

            if (SeArgs.HasBgColor)
            {
                FillBrush = new SolidColorBrush(SeArgs.BgColor);
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }

            HighLightBrush = new SolidColorBrush(SeArgs.HighLightColor);
            ControlPointBrush = new SolidColorBrush(SeArgs.ControlPointColor);

            PenThickness = SeArgs.LineWidth;

            DrawPen = new Pen(new SolidColorBrush(SeArgs.LineColor), PenThickness);
            if (SeArgs.LineDash != null && SeArgs.LineDash.Dashes.Count > 0)
            {
                DashStyle dashStyle = new DashStyle();
                foreach (double dashPattern in SeArgs.LineDash.Dashes)
                {
                    // WPF dash lengths are multiples of the pen thickness, so absolute lengths are
                    // divided by LineWidth; e.g. a 6-unit dash with a 2-unit line becomes 3.
                    dashStyle.Dashes.Add(dashPattern / SeArgs.LineWidth);
                }

                DrawPen.DashStyle = dashStyle;
                // Flat caps keep each dash at its exact length instead of extending it by the cap.
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }

        /// <summary>
        /// to responde to mouse press event, get the control point the user clicked and let the mouse captured.
        /// </summary>
        /// <param name="ClickPoint">the point the user clicked in this control.</param>
        /// <returns> -1-x,y doesn't in any control point; 1-8 are the control point index; 9- the area inside the selected rect</returns>
        public int HandleAnnotPress(Point ClickPoint)
        {
            // This point becomes the reference for the first CalcResizeRect delta.
            OffsetStartPos = ClickPoint;
            ControlPointIndex = GetControlPointAtPos(ClickPoint);
            SnapshotEditToolArgs SeArgs = AnnotArgs as SnapshotEditToolArgs;
            if (SeArgs != null)
            {
                if (SeArgs.ToolPanel != null)
                    SeArgs.ToolPanel.Visibility = Visibility.Collapsed;
            }
            return ControlPointIndex;
        }

        /// <summary>
        /// check if the mouse click is within the any control point circle
        /// </summary>
        /// <param name="CursorPoint"> the cursor point</param>
        /// <returns> -1-x,y doesn't in any control point; 1-8 are the control point index; 9- the area inside the selected rect</returns>
        public int GetControlPointAtPos(Point CursorPoint)
        {
            // Handles are tested before the interior, so a point inside both a handle box and the
            // rect returns the handle number. The list is empty until DrawRaw has run, and then
            // only the interior test applies.
            foreach (Point point in ControlPointList)
            {
                Rect controlpt = new Rect(point.X - ControlPointRadius, point.Y - ControlPointRadius, 2 * ControlPointRadius, 2 * ControlPointRadius);
                if (controlpt.Contains(CursorPoint))
                {
                    // E.g. a hit on the third stored point (bottom-left) returns 3.
                    return ControlPointList.IndexOf(point) + 1;
                }
            }

            // An empty or inverted rect cannot be hit, so a press then returns -1.
            if ((mRight - mLeft) > 0 && (mDown - mUp) > 0)
            {
                Rect annotRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
                if (annotRect.Contains(CursorPoint))
                    return 9;
            }

            return -1;
        }

        /// <summary>
        /// handles the scaling operation
        /// </summary>
        private void CalcResizeRect()
        {
            double left, centerx, centery, right, up, down;
            left = this.mLeft;
            centerx = this.mCenterX;
            centery = this.mCenterY;
            right = this.mRight;
            up = this.mUp;
            down = this.mDown;

            // This local shadows the constant; e.g. 10 plus a 2-unit pen gives 12, so the minimum
            // grows with the pen width.
            double MinSize = SnapshotWithEditTool.MinSize + DrawPen.Thickness;

            Rect Rc = new Rect(this.mLeft, this.mUp, this.mRight - this.mLeft, this.mDown - this.mUp);
            // The delta is incremental because OffsetStartPos advances to CurrentPoint. Calling
            // again with the same CurrentPoint changes nothing, so DrawRaw, GetSnapshotImage and
            // GetSnapshotPDFRect can all run CalcVisualBound without compounding the drag.
            Point OffsetChange = new Point(this.CurrentPoint.X - OffsetStartPos.X, this.CurrentPoint.Y - OffsetStartPos.Y);
            OffsetStartPos = CurrentPoint;

            // Case numbers follow ControlPointList. Odd cases are corners that move two edges and
            // even cases move one edge; each moving edge is clamped so the opposite edge stays
            // MinSize away.
            switch (ControlPointIndex)
            {
                case 1:
                    left = Rc.Left + OffsetChange.X;
                    // Example: with right 100 and MinSize 11, dragging the left edge to 95 gives
                    // 95 + 11 > 100, so left is held at 89.
                    if (left + MinSize > right)
                    {
                        left = right - MinSize;
                    }
                    up = Rc.Top + OffsetChange.Y;
                    if (up + MinSize > down)
                    {
                        up = down - MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2;
                    break;
                case 2:
                    left = Rc.Left + OffsetChange.X;
                    if (left + MinSize > right)
                    {
                        left = right - MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2; break;
                case 3:
                    left = Rc.Left + OffsetChange.X;
                    if (left + MinSize > right)
                    {
                        left = right - MinSize;
                    }
                    down = Rc.Bottom + OffsetChange.Y;
                    if (up + MinSize > down)
                    {
                        down = up + MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2;
                    break;
                case 4:
                    down = Rc.Bottom + OffsetChange.Y;
                    if (up + MinSize > down)
                    {
                        down = up + MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2;
                    break;
                case 5:
                    right = Rc.Right + OffsetChange.X;
                    if (left + MinSize > right)
                    {
                        right = left + MinSize;
                    }
                    down = Rc.Bottom + OffsetChange.Y;
                    if (up + MinSize > down)
                    {
                        down = up + MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2;
                    break;
                case 6:
                    right = Rc.Right + OffsetChange.X;
                    if (left + MinSize > right)
                    {
                        right = left + MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2;
                    break;
                case 7:
                    right = Rc.Right + OffsetChange.X;
                    if (left + MinSize > right)
                    {
                        right = left + MinSize;
                    }
                    up = Rc.Top + OffsetChange.Y;
                    if (up + MinSize > down)
                    {
                        up = down - MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2;
                    break;
                case 8:
                    up = Rc.Top + OffsetChange.Y;
                    if (up + MinSize > down)
                    {
                        up = down - MinSize;
                    }
                    centerx = (left + right) / 2;
                    centery = (up + down) / 2;
                    break;
                case 9:
                    // An interior drag moves every edge by the same delta, so the size is kept.
                    left = Rc.Left + OffsetChange.X;
                    centerx = Rc.Left + Rc.Width/2 + OffsetChange.X;
                    centery = Rc.Top + Rc.Height / 2 + OffsetChange.Y;
                    right = Rc.Right + OffsetChange.X;
                    up = Rc.Top + OffsetChange.Y;
                    down = Rc.Bottom + OffsetChange.Y;
                    break;
                default:
                    // -1 or any other value only recomputes the center from the current rect.
                    centerx = Rc.Left + Rc.Width / 2;
                    centery = Rc.Top + Rc.Height / 2;
                    break;
            }

            // Page clamp: when an edge leaves the page, the rect is pinned to that edge with the
            // width or height it had before this call. E.g. with page left 20 and an old rect
            // 30–130 moved to 10–110, left becomes 20 and right 120.
            Rect rc = Helpers.GetDpiUnrelatedRect(PageBound);
            if (left < rc.Left)
            {
                right = this.mRight - this.mLeft + rc.Left;
                left = rc.Left;
                centerx = (left + right) / 2;
            }

            if(up < rc.Top)
            {
                down = this.mDown - this.mUp + rc.Top;
                up = rc.Top;
                centery = (up + down) / 2;
            }
            
            // The right and bottom checks run after left and top, so a rect wider or taller than
            // the page ends up aligned to the right or bottom edge.
            if(right > rc.Right)
            {
                left = rc.Right - (this.mRight - this.mLeft);
                right = rc.Right;
                centerx = (left + right) / 2;
            }
            if(down > rc.Bottom)
            {
                up = rc.Bottom - (this.mDown - this.mUp);
                down = rc.Bottom;
                centery = (up + down) / 2;
            }


            // Fields are written only here, so the clamps above still see the sizes from before
            // this step.
            this.mLeft = left;
            this.mCenterX = centerx;
            this.mCenterY = centery;
            this.mRight = right;
            this.mUp = up;
            this.mDown = down;
        }

        /// <summary>
        /// Picks creation sizing by the base class or handle/move editing, based on
        /// ControlPointIndex.
        /// </summary>
        protected override void CalcVisualBound()
        {
            if (ControlPointIndex == -1)//create
            {
                base.CalcVisualBound();
            }
            else
            {
                CalcResizeRect();
            }
        }

        protected override void DrawRaw()
        {
            // Every draw runs the sizing step, which is where a pending drag delta is applied.
            CalcVisualBound();
            // With no selection, the whole page is shaded and no frame or handles are drawn;
            // ControlPointList keeps its previous contents.
            if ((mRight - mLeft) <= 0 || (mDown - mUp) <= 0)
            {
                DrawContext?.DrawRectangle(this.FillBrush, null, Helpers.GetDpiUnrelatedRect(PageBound));
                return;
            }

            Rect annotRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);

            // The page rect minus the selection (Exclude mode) shades everything except the
            // selected area, leaving it unobscured.
            CombinedGeometry fillGeo = new CombinedGeometry();
            fillGeo.Geometry1 = new RectangleGeometry()
            {
                Rect = Helpers.GetDpiUnrelatedRect(PageBound)
            };
            fillGeo.Geometry2 = new RectangleGeometry()
            {
                Rect = annotRect
            };

            fillGeo.GeometryCombineMode = GeometryCombineMode.Exclude;

            DrawContext?.DrawGeometry(this.FillBrush, null, fillGeo);

            RectangleGeometry ControlRect = new RectangleGeometry();

            GeometryGroup ControlPoints = new GeometryGroup();

            // E.g. a 100x50 selection at (10,10) yields a frame 112x62 at (4,4).
            Rect selectrect = new Rect(annotRect.Left - BorderOffset, annotRect.Top - BorderOffset, annotRect.Width + BorderOffset * 2, annotRect.Height + BorderOffset * 2);
            ControlRect.Rect = selectrect;

            // The list is rebuilt on every draw so hit-testing follows the latest frame; the order
            // here defines handle numbers 1–8.
            ControlPointList.Clear();
            ControlPointList.Add(new Point(selectrect.Left, selectrect.Top));
            ControlPointList.Add(new Point(selectrect.Left, (selectrect.Top + selectrect.Bottom) / 2));
            ControlPointList.Add(new Point(selectrect.Left, selectrect.Bottom));
            ControlPointList.Add(new Point((selectrect.Left + selectrect.Right) / 2, selectrect.Bottom));
            ControlPointList.Add(new Point(selectrect.Right, selectrect.Bottom));
            ControlPointList.Add(new Point(selectrect.Right, (selectrect.Top + selectrect.Bottom) / 2));
            ControlPointList.Add(new Point(selectrect.Right, selectrect.Top));
            ControlPointList.Add(new Point((selectrect.Left + selectrect.Right) / 2, selectrect.Top));

            for (int i = 0; i < 8; i++)
            {
                RectangleGeometry ControlPt = new RectangleGeometry();
                ControlPt.Rect = new Rect(ControlPointList[i].X - ControlPointRadius, ControlPointList[i].Y - ControlPointRadius, 2 * ControlPointRadius, 2 * ControlPointRadius);
                ControlPoints.Children.Add(ControlPt);
            }

            DrawContext?.DrawGeometry(null, DrawPen, ControlRect); //画选中区域边界虚线框

            DrawContext?.DrawGeometry(ControlPointBrush, DrawPen, ControlPoints);//画边界的8个控制点
        }

        public override void Created()
        {
            CurrentPoint = StartPoint;
            // VisualParent is cast to PagesViewer. Its adorner layer gets a presenter whose Canvas
            // stays empty until ProcessDrawFinish adds the tool panel.
            PagesViewer pagesViewer = (PagesViewer)VisualParent;
            Poplayer = AdornerLayer.GetAdornerLayer(pagesViewer);
            LayerContent = new AdornerContentPresenter(pagesViewer);

            popCanvas = new Canvas();

            LayerContent.VisualContent = popCanvas;
            Poplayer.Add(LayerContent);
            Draw();
        }

        /// <summary>
        /// Snapshots are never written into the PDF as annotations.
        /// </summary>
        public override bool CanSave()
        {
            return false;
        }

        /// <summary>
        /// Shows the tool panel right-aligned under a non-empty selection, or above it when it
        /// would pass the lower of the page bottom and the viewport height.
        /// </summary>
        public override void ProcessDrawFinish()
        {
            SnapshotEditToolArgs AnnotCancelArgs = AnnotArgs as SnapshotEditToolArgs;
            //snapshot toolbar
            PagesViewer pagesViewer = (PagesViewer)VisualParent;
            if (AnnotCancelArgs.ToolPanel != null && pagesViewer != null)
            {
                AnnotCancelArgs.ToolPanel.Visibility = Visibility.Collapsed;
                if (mDown - mUp > 0 && mRight - mLeft > 0)
                {
                    if (popCanvas != null)
                    {
                        // The panel is added to the canvas once; later calls only reposition it.
                        if (popCanvas.Children.Count == 0)
                        {
                            popCanvas.Children.Add(AnnotCancelArgs.ToolPanel);
                        }
                    }
                    AnnotCancelArgs.ToolPanel.Visibility = Visibility.Visible;
                    // Measuring against the page size fills DesiredSize before any layout pass.
                    AnnotCancelArgs.ToolPanel.Measure(Helpers.GetDpiUnrelatedSize(PageBound.Size));
                    Size annotCancelSize = AnnotCancelArgs.ToolPanel.DesiredSize;
                    // E.g. with mDown 500, a panel 40 high, page bottom 600 and viewport 520, 543
                    // > 520, so the panel goes above at mUp - 43, floored at 0 and truncated to an
                    // integer.
                    if ((mDown + annotCancelSize.Height + 3) > (Math.Min(Helpers.GetDpiUnrelatedNum(PageBound.Bottom), pagesViewer.ViewportHeight)))
                    {
                        AnnotCancelArgs.ToolPanel.SetValue(Canvas.LeftProperty, mRight - annotCancelSize.Width);
                        double num = (int)Math.Max(mUp - annotCancelSize.Height - 3, 0);
                        AnnotCancelArgs.ToolPanel.SetValue(Canvas.TopProperty, num);
                    }
                    else
                    {
                        AnnotCancelArgs.ToolPanel.SetValue(Canvas.LeftProperty, mRight - annotCancelSize.Width);
                        AnnotCancelArgs.ToolPanel.SetValue(Canvas.TopProperty, mDown + 3);
                    }
                    // If the panel is wider than the space left of mRight, it is pinned 3 units
                    // from the left.
                    if (mRight - annotCancelSize.Width < 0)
                    {
                        AnnotCancelArgs.ToolPanel.SetValue(Canvas.LeftProperty, 3d);
                    }
                }
            }
        }

        public void ReSnapshot()
        {
            // Returns to creation mode with start and current at the origin; index -1 routes
            // sizing back to the base class before the redraw and panel placement.
            StartPoint = CurrentPoint = new Point(0, 0);
            ControlPointIndex = -1;
            Draw();
            ProcessDrawFinish();
        }

        public override bool ProcessSave()
        {
            // Detaches the panel and removes the presenter from the adorner layer; it returns
            // false with no annotation written.
            if (popCanvas != null)
            {
                popCanvas.Children.Clear();
            }

            if (Poplayer != null && LayerContent != null)
            {
                Poplayer.Remove(LayerContent);
            }
            return false;
        }

        public void SaveSnapshotToClipboard()
        {
            // Any failure, including clipboard errors, is dropped silently, and nothing is copied
            // when GetSnapshotImage returns null.
            try
            {
                WriteableBitmap TemporaryImage = GetSnapshotImage();
                if (TemporaryImage != null)
                {
                    Clipboard.SetImage(TemporaryImage);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renders the selection from the PDF page into a 96-DPI Bgra32 bitmap. It returns null
        /// when there is no viewer or document, when the selection is empty, or when an exception
        /// occurs.
        /// </summary>
        public WriteableBitmap GetSnapshotImage()
        {
            PagesViewer pagesViewer = (PagesViewer)VisualParent;
            CalcVisualBound();
            if (pagesViewer != null && mRight - mLeft > 0 && mDown - mUp > 0)
            {
                try
                {
                    Rect annotRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
                    // ClientRect is the selection relative to the page origin, in the same units
                    // as mLeft.
                    ClientRect = new Rect(mLeft - Helpers.GetDpiUnrelatedNum(PageBound.Left), mUp - Helpers.GetDpiUnrelatedNum(PageBound.Top), annotRect.Width, annotRect.Height);

                    // Coordinates are truncated to whole numbers, converted with
                    // GetDpiRelatedRect, then shifted by the crop offset scaled by the zoom.
                    Rect rect = new Rect((int)(ClientRect.Left), (int)(ClientRect.Top), (int)ClientRect.Width, (int)ClientRect.Height);
                    rect = Helpers.GetDpiRelatedRect(rect);
                    rect = new Rect((int)(rect.Left + CropLeft * ZoomFactor), (int)(rect.Top + CropTop * ZoomFactor), (int)rect.Width, (int)rect.Height);


                    if (pagesViewer.Document!=null)
                    {
                        byte[] image = CPDFWrapper.RenderPDFPageToArray(pagesViewer.Document, PageIndex, rect, ZoomFactor, true, true, DrawModes.Draw_Mode_Normal, uint.MaxValue);
                        WriteableBitmap ClipboardBitmap = new WriteableBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Bgra32, null);
                        // The rendered array is copied with the bitmap's back-buffer stride, so
                        // its rows are expected to be Width × 4 bytes.
                        ClipboardBitmap.WritePixels(new Int32Rect(0, 0, (int)rect.Width, (int)rect.Height), image, ClipboardBitmap.BackBufferStride, 0);
                        return ClipboardBitmap;
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the selection to 72-per-inch page points at zoom 1, or returns Rect.Empty on an
        /// exception.
        /// </summary>
        public Rect GetSnapshotPDFRect()
        {
            try
            {
                CalcVisualBound();
                Rect annotRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
                // Offset from the page origin plus the crop offset scaled by zoom, still in
                // 96-per-inch units.
                Rect temporary = new Rect(mLeft - Helpers.GetDpiUnrelatedNum(PageBound.Left) + Helpers.GetDpiUnrelatedNum(CropLeft) * ZoomFactor, mUp - Helpers.GetDpiUnrelatedNum(PageBound.Top) + Helpers.GetDpiUnrelatedNum(CropTop) * ZoomFactor, annotRect.Width, annotRect.Height);

                // The int cast applies before the division, truncating first; e.g. left 192 at
                // zoom 2 gives 192 / 96 × 72 / 2 = 72.
                return new Rect((int)temporary.Left / 96d * 72 / ZoomFactor,
                    (int)temporary.Top / 96d * 72 / ZoomFactor,
                    (int)temporary.Width / 96d * 72 / ZoomFactor,
                    (int)temporary.Height / 96d * 72 / ZoomFactor);
            }
            catch (Exception)
            {
            }

            return Rect.Empty;
        }
    }
}
