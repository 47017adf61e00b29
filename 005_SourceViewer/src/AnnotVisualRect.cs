/*
 * Draws an annotation's selection frame with eight square resize handles and turns mouse drags on
 * that frame into a new annotation rectangle. A press stores a handle number (1 to 8) or the whole
 * body (9) in ControlPointIndex, and moves store the drag distance in OffsetPos. CalcVisualBound
 * combines PaintRect, OutBoundPadding, that offset and the chosen handle into the edge fields that
 * DrawActive paints. SaveChangeInternal converts those edges back through zoom, crop and DPI into
 * PDF points and writes them to the annotation. Press hit tests read ControlPointList, so
 * DrawActive must have run before a press is handled.
 */
using GalleFen.PDFAnnotation;
using GalleFen.Import;
using System.Windows;
using System.Windows.Media;
using System;
using System.Collections.Generic;

namespace MiveVo
{

    /// <summary>
    /// Rectangle annotation editor on top of VisualElement; its edge and handle fields are shared
    /// by drawing, hit testing and saving.
    /// </summary>
    internal class AnnotVisualRect : VisualElement
    {

        /// <summary>
        /// Left edge of the frame in UI coordinates, including padding and drag offset; only
        /// CalcVisualBound writes it, and the same holds for the other edge and center fields.
        /// </summary>
        protected double mLeft;

        /// <summary>
        /// Horizontal midpoint, recomputed from the final left and right edges so the top-middle
        /// and bottom-middle handles stay centered after clamping.
        /// </summary>
        protected double mCenterX;

        /// <summary>
        /// Vertical midpoint, used for the left-middle and right-middle handles.
        /// </summary>
        protected double mCenterY;

        protected double mRight;

        /// <summary>
        /// Top edge; it is taken from PaintRect.Top and mDown from PaintRect.Bottom, so mUp is the
        /// smaller value.
        /// </summary>
        protected double mUp;

        protected double mDown;

        /// <summary>
        /// When true, only the four corner handles are drawn, and corner drags keep the
        /// height-to-width ratio captured at press time.
        /// </summary>
        protected bool RatioControl;

        /// <summary>
        /// Handle centers from the last DrawActive, in fixed order: top-left, left-middle,
        /// bottom-left, bottom-middle, bottom-right, right-middle, top-right, top-middle; list
        /// position plus one is the matching ControlPointIndex case in CalcVisualBound.
        /// </summary>
        protected List<Point> ControlPointList = new List<Point>();

        /// <summary>
        /// ClientRect height divided by width, captured at press time; it is 1 until a press sets
        /// it.
        /// </summary>
        protected double RatioRate = 1;

        /// <summary>
        /// Its thickness widens the minimum frame size that CalcVisualBound enforces.
        /// </summary>
        public Pen DrawPen;

        public SolidColorBrush FillBrush;

        /// <summary>
        /// Starts with a red pen one unit thick and a transparent fill.
        /// </summary>
        public AnnotVisualRect(CPDFAnnotation annot, int annotIndex) : base(annot, annotIndex)
        {
            DrawPen = new Pen(Brushes.Red, 1);
            FillBrush = Brushes.Transparent;
        }

        /// <summary>
        /// Recomputes the edges, stores them as AnnotEditRect, and draws the outline unfilled plus
        /// an 8 by 8 square centered on each handle. Points pass through
        /// Helpers.GetDpiUnrelatedPoint before they are stored, so later hit tests compare against
        /// the converted positions.
        /// </summary>
        protected override void DrawActive()
        {
            RectangleGeometry mainRect = new RectangleGeometry();
            GeometryGroup controlPointGeo = new GeometryGroup();
            CalcVisualBound();
            AnnotEditRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
            mainRect.Rect = Helpers.GetDpiUnrelatedRect(AnnotEditRect);
            ControlPointList.Clear();
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mLeft, mUp)));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mLeft, mCenterY)));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mLeft, mDown)));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mCenterX, mDown)));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mRight, mDown)));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mRight, mCenterY)));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mRight, mUp)));
            ControlPointList.Add(Helpers.GetDpiUnrelatedPoint(new Point(mCenterX, mUp)));
            // Even indices are the corners. With RatioControl the edge-middle handles are only
            // left undrawn; they stay in ControlPointList and still answer hit tests.
            for (var i = 0; i < 8; i++)
            {
                if (!RatioControl || i % 2 == 0)
                {
                    RectangleGeometry rectGeo = new RectangleGeometry();
                    rectGeo.Rect = new Rect(ControlPointList[i].X - 4, ControlPointList[i].Y - 4, 8, 8);
                    controlPointGeo.Children.Add(rectGeo);
                }
            }
            DrawContext?.DrawGeometry(null, ActivePen, mainRect);
            DrawContext?.DrawGeometry(ControlPointBrush, ActivePen, controlPointGeo);
        }

        /// <summary>
        /// A move redraws through DrawActive, which already applies OffsetPos via CalcVisualBound.
        /// </summary>
        protected override void DrawMove()
        {
            DrawActive();
        }

        /// <summary>
        /// Starts a drag: it clears the previous offset, captures the aspect ratio and records
        /// which handle was pressed. The first handle whose 8 by 8 box holds the click wins and is
        /// stored as its list index plus one; a click on the bottom-right handle (index 4) gives 5.
        /// A click outside every handle gives 9, which CalcVisualBound treats as moving the whole
        /// frame.
        /// </summary>
        public override void HandleAnnotPress(Point ClickPoint)
        {
            OffsetPos = new Point(0, 0);
            // A zero width falls back to 1.0 instead of dividing by zero.
            RatioRate = ClientRect.Width > 0 ? ClientRect.Height / ClientRect.Width : 1.0;
            foreach (Point p in ControlPointList)
            {
                Rect rect = new Rect(p.X - 4, p.Y - 4, 8, 8);
                if (rect.Contains(ClickPoint))
                {
                    ControlPointIndex = ControlPointList.IndexOf(p) + 1;
                    return;
                }
            }
            ControlPointIndex = 9;
        }

        /// <summary>
        /// Unlike HandleAnnotPress, this returns the zero-based list index, so 0 means the top-left
        /// handle here; when no handle is under the cursor, the base class decides.
        /// </summary>
        public override int GetControlPointAtPos(Point CursorPoint)
        {
            foreach (Point p in ControlPointList)
            {
                Rect rect = new Rect(p.X - 4, p.Y - 4, 8, 8);
                if (rect.Contains(CursorPoint))
                {
                    return ControlPointList.IndexOf(p);
                }
            }
            return base.GetControlPointAtPos(CursorPoint);
        }

        /// <summary>
        /// 根据界限以及选中编辑控点计算注释UI位置UI坐标
        /// </summary>
        protected void CalcVisualBound()
        {
            mLeft = PaintRect.Left;
            mRight = PaintRect.Right;
            mUp = PaintRect.Top;
            mDown = PaintRect.Bottom;
            double reLeft = mLeft;
            double reCenterX = mCenterX;
            double reCenterY = mCenterY;
            double reRight = mRight;
            double reUp = mUp;
            double reDown = mDown;
            // Smallest allowed frame width and height; with a pen thickness of 1 it is 11. When a
            // drag would shrink an axis below it, the dragged edge is pinned at that distance from
            // the fixed edge: in case 6, a left edge at 95 with the right edge dragged to 40 gives
            // a right edge of 106.
            double SmallDistance = 10 + DrawPen.Thickness;
            // Each case adds OffsetPos only to the edges the chosen handle owns: 1 top-left, 2
            // left, 3 bottom-left, 4 bottom, 5 bottom-right, 6 right, 7 top-right, 8 top, 9 every
            // edge. Any other value gives PaintRect grown by OutBoundPadding on all sides, with no
            // offset.
            switch (ControlPointIndex)
            {
                case 1:
                    reLeft = PaintRect.Left - OutBoundPadding + OffsetPos.X;
                    reRight = PaintRect.Right + OutBoundPadding;
                    if (reLeft + SmallDistance > reRight)
                    {
                        reLeft = reRight - SmallDistance;
                    }
                    reUp = PaintRect.Top - OutBoundPadding + OffsetPos.Y;
                    reDown = PaintRect.Bottom + OutBoundPadding;
                    if (reUp + SmallDistance > reDown)
                    {
                        reUp = reDown - SmallDistance;
                    }
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                case 2:
                    reLeft = PaintRect.Left - OutBoundPadding + OffsetPos.X;
                    reRight = PaintRect.Right + OutBoundPadding;
                    if (reLeft + SmallDistance > reRight)
                    {
                        reLeft = reRight - SmallDistance;
                    }
                    reUp = PaintRect.Top - OutBoundPadding;
                    reDown = PaintRect.Bottom + OutBoundPadding;
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                case 3:
                    reLeft = PaintRect.Left - OutBoundPadding + OffsetPos.X;
                    reRight = PaintRect.Right + OutBoundPadding;
                    if (reLeft + SmallDistance > reRight)
                    {
                        reLeft = reRight - SmallDistance;
                    }
                    reUp = PaintRect.Top - OutBoundPadding;
                    reDown = PaintRect.Bottom + OutBoundPadding + OffsetPos.Y;
                    if (reUp + SmallDistance > reDown)
                    {
                        reDown = reUp + SmallDistance;
                    }
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                case 4:
                    reLeft = PaintRect.Left - OutBoundPadding;
                    reRight = PaintRect.Right + OutBoundPadding;
                    reUp = PaintRect.Top - OutBoundPadding;
                    reDown = PaintRect.Bottom + OutBoundPadding + OffsetPos.Y;
                    if (reUp + SmallDistance > reDown)
                    {
                        reDown = reUp + SmallDistance;
                    }
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                case 5:
                    reLeft = PaintRect.Left - OutBoundPadding;
                    reRight = PaintRect.Right + OutBoundPadding + OffsetPos.X;
                    if (reLeft + SmallDistance > reRight)
                    {
                        reRight = reLeft + SmallDistance;
                    }
                    reUp = PaintRect.Top - OutBoundPadding;
                    reDown = PaintRect.Bottom + OutBoundPadding + OffsetPos.Y;
                    if (reUp + SmallDistance > reDown)
                    {
                        reDown = reUp + SmallDistance;
                    }
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                case 6:
                    reLeft = PaintRect.Left - OutBoundPadding;
                    reRight = PaintRect.Right + OutBoundPadding + OffsetPos.X;
                    if (reLeft + SmallDistance > reRight)
                    {
                        reRight = reLeft + SmallDistance;
                    }
                    reUp = PaintRect.Top - OutBoundPadding;
                    reDown = PaintRect.Bottom + OutBoundPadding;
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                case 7:
                    reLeft = PaintRect.Left - OutBoundPadding;
                    reRight = PaintRect.Right + OutBoundPadding + OffsetPos.X;
                    if (reLeft + SmallDistance > reRight)
                    {
                        reRight = reLeft + SmallDistance;
                    }
                    reUp = PaintRect.Top - OutBoundPadding + OffsetPos.Y;
                    reDown = PaintRect.Bottom + OutBoundPadding;
                    if (reUp + SmallDistance > reDown)
                    {
                        reUp = reDown - SmallDistance;
                    }
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                case 8:
                    reLeft = PaintRect.Left - OutBoundPadding;
                    reRight = PaintRect.Right + OutBoundPadding;
                    reUp = PaintRect.Top - OutBoundPadding + OffsetPos.Y;
                    reDown = PaintRect.Bottom + OutBoundPadding;
                    if (reUp + SmallDistance > reDown)
                    {
                        reUp = reDown - SmallDistance;
                    }
                    reCenterX = (reLeft + reRight) / 2;
                    reCenterY = (reUp + reDown) / 2;
                    break;
                // A whole-body move shifts all six values by the same offset, so the size does not
                // change before clamping.
                case 9:
                    reLeft = PaintRect.Left - OutBoundPadding + OffsetPos.X;
                    reCenterX = PaintRect.Left + PaintRect.Width / 2 + OffsetPos.X;
                    reCenterY = PaintRect.Top + PaintRect.Height / 2 + OffsetPos.Y;
                    reRight = PaintRect.Right + OutBoundPadding + OffsetPos.X;
                    reUp = PaintRect.Top - OutBoundPadding + OffsetPos.Y;
                    reDown = PaintRect.Bottom + OutBoundPadding + OffsetPos.Y;
                    break;
                default:
                    reLeft = PaintRect.Left - OutBoundPadding;
                    reCenterX = PaintRect.Left + PaintRect.Width / 2;
                    reCenterY = PaintRect.Top + PaintRect.Height / 2;
                    reRight = PaintRect.Right + OutBoundPadding;
                    reUp = PaintRect.Top - OutBoundPadding;
                    reDown = PaintRect.Bottom + OutBoundPadding;
                    break;
            }
            // The frame is then clamped inside PaintOffset, and a midpoint is recomputed whenever
            // one of its edges moves. Clamping runs after the minimum-size rule, so a frame
            // pressed against the border can end up narrower than SmallDistance.
            if (reLeft < PaintOffset.Left)
            {
                reLeft = PaintOffset.Left;

                reCenterX = (reLeft + reRight) / 2;
            }
            if (reUp < PaintOffset.Top)
            {
                reUp = PaintOffset.Top;
                reCenterY = (reUp + reDown) / 2;
            }
            if (reRight > PaintOffset.Right)
            {
                reRight = PaintOffset.Right;

                reCenterX = (reLeft + reRight) / 2;
            }
            if (reDown > PaintOffset.Bottom)
            {
                reDown = PaintOffset.Bottom;
                reCenterY = (reUp + reDown) / 2;
            }

            // Results are written back only here, so every read of the edge fields sees a
            // complete, clamped set.
            mLeft = reLeft;
            mCenterX = reCenterX;
            mCenterY = reCenterY;
            mRight = reRight;
            mUp = reUp;
            mDown = reDown;
        }

        /// <summary>
        /// Records the current drag distance, converted with Helpers.GetDpiRelatedPoint; nothing is
        /// redrawn or saved here. A locked annotation ignores moves and keeps its previous offset.
        /// </summary>
        public override void HandleAnnotMove(Point NewOffset)
        {
            if (AnnotLocked)
            {
                return;
            }
            OffsetPos = Helpers.GetDpiRelatedPoint(NewOffset);

            // 等比例控制
            if (RatioControl)
            {
                // Corner drags derive Y from X so the frame keeps its shape. Top-left and
                // bottom-right move both edges the same way; bottom-left and top-right move them
                // in opposite directions. With RatioRate 0.5, dragging bottom-right by X 20 gives
                // Y 10, and dragging top-right by X 20 gives Y -10, which lifts the top edge.
                if (ControlPointIndex == 1 || ControlPointIndex == 3 || ControlPointIndex == 5 || ControlPointIndex == 7)
                {
                    switch (ControlPointIndex)
                    {
                        case 1:
                        case 5:
                            OffsetPos = new Point(OffsetPos.X, OffsetPos.X * RatioRate);
                            break;
                        case 3:
                        case 7:
                            OffsetPos = new Point(OffsetPos.X, -1 * OffsetPos.X * RatioRate);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Commits the drag only when either offset component exceeds 1 and returns true; smaller
        /// movements return false and keep OffsetPos. The padded UI edges become page units by
        /// removing the padding, subtracting PaintOffset, dividing by the zoom and adding the crop
        /// origin; left 155, padding 5, PaintOffset.X 100, zoom 2 and CropLeft 0 give 30.
        /// </summary>
        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            //只有较大偏移变换才会应用
            if (Math.Abs(OffsetPos.X) > 1 || Math.Abs(OffsetPos.Y) > 1)
            {
                CalcVisualBound();
                // Truncated to int: a padded width of 105 with padding 5 at zoom 2 gives 47. A
                // result of 0 or less on either axis leaves the annotation untouched and returns
                // false.
                int targetW = (int)((mRight - mLeft - 2 * OutBoundPadding) / CurrentZoom);
                int targetH = (int)((mDown - mUp - 2 * OutBoundPadding) / CurrentZoom);
                if (targetW > 0 && targetH > 0)
                {
                    ClientRect.ClientRect = new Rect((mLeft + OutBoundPadding - PaintOffset.X) / CurrentZoom + RawData.CropLeft,
                        (mUp + OutBoundPadding - PaintOffset.Y) / CurrentZoom + RawData.CropTop,
                        targetW, targetH);
                    RawData.ClientRect.ClientRect = ClientRect;
                    // Only a whole-body move of an ink annotation takes this branch. The new
                    // rectangle keeps the annotation's previous width and height by resetting
                    // right and bottom from left and top.
                    if (AnnotCore is CPDFInkAnnotation && ControlPointIndex == 9)
                    {
                        // 墨迹的ink系列参数在绘制时，是绝对值，无法实现位移，只能先计算边框历史数据的高度和宽度，进行调整后再重画。
                        CRect rect = new CRect((float)ClientRect.Left / Helpers.Dpi * 72, (float)ClientRect.Bottom / Helpers.Dpi * 72,
                            (float)ClientRect.Right / Helpers.Dpi * 72, (float)ClientRect.Top / Helpers.Dpi * 72);
                        CRect oldrect = (AnnotCore as CPDFInkAnnotation).Rect;
                        if (oldrect.width() > 0 && oldrect.width() != rect.width())
                        {
                            rect.right = rect.left + oldrect.width();
                        }
                        if (oldrect.height() > 0 && oldrect.height() != rect.height())
                        {
                            rect.bottom = rect.top + oldrect.height();
                        }
                        (AnnotCore as CPDFAnnotation)?.SetRect(rect);
                    }
                    else
                    {
                        // Each coordinate is divided by Helpers.Dpi and multiplied by 72, so 96 at
                        // 96 DPI becomes 72 points; the arguments go in left, bottom, right, top
                        // order.
                        AnnotCore.SetRect(new CRect((float)ClientRect.Left / Helpers.Dpi * 72, (float)ClientRect.Bottom / Helpers.Dpi * 72,
                            (float)ClientRect.Right / Helpers.Dpi * 72, (float)ClientRect.Top / Helpers.Dpi * 72));
                    }

                    // The modify date is stamped only when a rectangle was actually written.
                    AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());

                    // Clearing the offset stops CalcVisualBound from adding this drag to PaintRect
                    // again.
                    OffsetPos = new Point(0, 0);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a UI rectangle straight to the annotation, using the same DPI-to-points
        /// conversion that SaveChangeInternal applies to ClientRect but with no zoom, padding or
        /// crop step, so updateRect should be in the same units as ClientRect.
        /// </summary>
        internal override void UpdateAnnotRect(Rect updateRect)
        {
            AnnotCore.SetRect(new CRect((float)updateRect.Left / Helpers.Dpi * 72, (float)updateRect.Bottom / Helpers.Dpi * 72,
                           (float)updateRect.Right / Helpers.Dpi * 72, (float)updateRect.Top / Helpers.Dpi * 72));
        }
    }
}
