/*
 * A rubber-band selection tool for annotation visuals on a PagesViewer. The constructor turns
 * SelectToolArgs into a translucent pen and fill brush, and DrawRaw paints the dragged box inset
 * by the pen width. Created handles a press on an annotation under StartPoint, and ProcessSave
 * selects the annotations whose paint rectangle meets the dragged box. The selection lives in
 * PageView.MultiSelectAnnotList, shared with the viewer: each chosen visual is set to Actived,
 * redrawn through OpenDraw, Draw and CloseDraw, and the viewer is told through
 * InvokeAnnotActiveHandler. PageView must be set first, since both selection paths do nothing
 * while it is null.
 */
namespace MiveVo
{
    using MiveVo.AnnotEvent;
    using MiveVo.PdfViewer;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// 选择
    /// </summary>
    class SelectAnnotTool : SimpleShapeCreate
    {
        /// <summary>
        /// 选择时不会被选中的类型
        /// </summary>
        public static List<Type> ExcludeSelectTypes = new List<Type>
        {
            typeof(WidgetView),
            typeof(LinkAnnotView)
        };

        /// <summary>
        /// 填充画刷
        /// </summary>
        public SolidColorBrush FillBrush;
        /// <summary>
        /// 画笔
        /// </summary>
        public Pen DrawPen;
        /// <summary>
        /// 父容器
        /// </summary>
        public PagesViewer PageView;
        /// <summary>
        /// 边线宽
        /// </summary>
        public double PenThickness;
        /// <summary>
        /// Tool构造器
        /// </summary>
        /// <param name="Args">参数</param>
        public SelectAnnotTool(AnnotHandlerEventArgs Args)
            : base(Args)
        {
            // The cast expects Args to be a SelectToolArgs; with any other type it yields null and
            // the next line throws.
            var _args = (Args as SelectToolArgs);
            // Transparency is a 0 to 1 fraction scaled to the alpha byte, so 0.5 gives 127 after
            // truncation; the alpha is written back into the args' own color field.
            _args.LineColor.A = (byte)(_args.Transparency * 255);
            if (_args.HasBgColor)
            {
                _args.BgColor.A = (byte)(_args.Transparency * 255);
                FillBrush = new SolidColorBrush(_args.BgColor);
            }
            else
            {
                // Without a background color the fill is transparent, so only the border shows.
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }
            PenThickness = _args.LineWidth;
            DrawPen = new Pen(new SolidColorBrush(_args.LineColor), PenThickness);
            if (_args.LineDash != null && _args.LineDash.Dashes.Count > 0)
            {
                var _dash = new DashStyle();
                foreach (double item in _args.LineDash.Dashes)
                {
                    // WPF dash lengths are multiples of the pen thickness, so dividing by
                    // LineWidth keeps the given lengths at the base width; for example, dash 6
                    // with width 2 becomes 3.
                    _dash.Dashes.Add(item / _args.LineWidth);
                }
                DrawPen.DashStyle = _dash;
                // Flat caps keep each dash at its set length, with no cap added to its ends.
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }
        /// <summary>
        /// 绘制
        /// </summary>
        protected override void DrawRaw()
        {
            // The pen is rescaled on every draw and rounded up to a whole unit; for example, width
            // 1.5 at zoom 1.2 gives 1.8, which becomes 2.
            DrawPen.Thickness = (int)Math.Ceiling(PenThickness * ZoomFactor);
            Rect drawRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
            // The half width is rounded up, so thickness 3 gives an inset of 2.
            int _half = (int)Math.Ceiling(DrawPen.Thickness / 2);
            double innerW = drawRect.Width - _half * 2;
            double innerH = drawRect.Height - _half * 2;
            // A box too small to hold the border on both sides is not drawn at all.
            if (innerW <= 0 || innerH <= 0)
            {
                return;
            }
            // The stroke is centred on the rectangle edge, so insetting by half the width keeps it
            // inside the dragged area; the coordinates are truncated to whole units.
            var borderRect = new Rect((int)drawRect.Left + _half, (int)drawRect.Top + _half, (int)drawRect.Width - _half * 2, (int)drawRect.Height - _half * 2);
            DrawContext?.DrawRectangle(null, DrawPen, borderRect);
            // The fill is inset again, this time by half the width rounded down, so thickness 3
            // gives a border inset of 2 followed by a fill inset of 1.
            _half = (int)Math.Floor(DrawPen.Thickness / 2);
            innerW = borderRect.Width - _half * 2;
            innerH = borderRect.Height - _half * 2;
            if (innerW <= 0 || innerH <= 0)
            {
                return;
            }
            var innerRect = new Rect(borderRect.Left + _half, borderRect.Top + _half, borderRect.Width - 2 * _half, borderRect.Height - 2 * _half);
            // The fill is drawn without a pen so that it adds no second outline.
            DrawContext?.DrawRectangle(FillBrush, null, innerRect);
        }
        /// <summary>
        /// Finishing a drag selects annotations instead of saving one, and the method returns false
        /// on every path.
        /// </summary>
        public override bool ProcessSave()
        {
            if (this.PageView != null)
            {
                // The box uses the edges that CalcVisualBound has already clamped to the page.
                var rect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
                // The loop runs over an array snapshot of the viewer's list.
                var annoVisuals = this.PageView.AnnotControlList.ToArray();
                foreach (var visual in annoVisuals)
                {
                    // The exclusion is an exact type match, so subclasses of WidgetView or
                    // LinkAnnotView are still considered.
                    if (ExcludeSelectTypes.Contains(visual.GetType()))
                    {
                        continue;
                    }
                    // PaintRect goes through GetDpiUnrelatedRect before the test, as PageBound
                    // does in CalcVisualBound, so both rectangles are compared after the same
                    // conversion.
                    var intersectRect = rect.IntersectsWith(Helpers.GetDpiUnrelatedRect(visual.PaintRect));
                    if (intersectRect)
                    {
                        visual.StatueActive = ActiveStatue.Actived;

                        visual.OpenDraw();

                        visual.Draw();

                        visual.CloseDraw();

                        // This check keeps an already selected visual from being added twice.
                        if (!this.PageView.MultiSelectAnnotList.Contains(visual))
                        {
                            this.PageView.MultiSelectAnnotList.Add(visual);
                        }
                        // With multi-select disabled, only the first hit in list order is taken.
                        if (!this.PageView.EnableMultiSelectAnnot)
                        {
                            break;
                        }
                    }
                }
                // The viewer is notified once after the loop, even when nothing was hit.
                this.PageView.InvokeAnnotActiveHandler(null, false);
            }
            return false;
        }
        /// <summary>
        /// 选中
        /// </summary>
        public override void Created()
        {
            if (this.PageView == null)
            {
                return;
            }
            var toSearch = true;
            // The hit test finds the topmost visual at the press point.
            var ht = VisualTreeHelper.HitTest(this.PageView, this.StartPoint);
            if (ht != null)
            {
                // A hit that is not a VisualElement, or that has an excluded type, leaves toSearch
                // true, and the selection is then cleared below.
                if (ht.VisualHit is VisualElement)
                {
                    VisualElement _visualIns = (ht.VisualHit as VisualElement);
                    if (!ExcludeSelectTypes.Contains(_visualIns.GetType()))
                    {
                        toSearch = false;
                        // Every selected visual's ControlPointIndex is reset to -1 before
                        // HandleAnnotPress, so only the pressed one can report a control point
                        // afterwards.
                        foreach (VisualElement visualEle in this.PageView.MultiSelectAnnotList.ToArray())
                        {
                            visualEle.ControlPointIndex = -1;
                        }

                        _visualIns.HandleAnnotPress(this.StartPoint);
                        if (!this.PageView.MultiSelectAnnotList.Contains(_visualIns))
                        {
                            // Holding either Ctrl key extends the selection; otherwise the earlier
                            // selection is cleared first.
                            if (!Keyboard.IsKeyDown(Key.LeftCtrl)
                                && !Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                this.PageView.ClearSelectAnnots(true);
                            }

                            // 不允许两个连续绘制注释框的Page进行操作
                            if (this.PageView.MultiSelectAnnotList.Select(x => x.PageIndex).Concat(new[] { _visualIns.PageIndex }).Distinct().ToList().Count > 1)
                            {
                                // If the selection plus the new visual covers more than one page
                                // index, it is cleared. For example, with an annotation on page 2
                                // selected, a Ctrl-press on page 3 leaves only the page-3 one.
                                this.PageView.ClearSelectAnnots(true);
                            }

                            this.PageView.MultiSelectAnnotList.Add(_visualIns);
                            // The viewer is notified only when a visual was newly added; pressing
                            // an already selected visual keeps the group as it is.
                            this.PageView.InvokeAnnotActiveHandler(null, false);
                        }
                    }
                }
            }
            // A press that hit no selectable annotation clears everything and skips the redraw.
            if (toSearch)
            {
                this.PageView.ClearSelectAnnots(true);
                return;
            }
            // Every selected visual is redrawn as active, including those picked earlier with
            // Ctrl.
            var multiSelectAnnots = this.PageView.MultiSelectAnnotList.ToArray();
            foreach (VisualElement visual in multiSelectAnnots)
            {
                visual.StatueActive = ActiveStatue.Actived;

                visual.OpenDraw();

                visual.Draw();

                visual.CloseDraw();
            }
        }
        /// <summary>
        /// 计算最大可移动区域并返回实际移动偏移量
        /// </summary>
        /// <param name="maxRect">最大范围矩形</param>
        /// <returns>实际移动偏移量</returns>
        private Point CalcMoveBound(Rect maxRect)
        {
            //计算原始偏移量
            var offSet = new Point(CurrentPoint.X - StartPoint.X, CurrentPoint.Y - StartPoint.Y);
            var maxLeft = maxRect.Left;
            var maxRight = maxRect.Right;
            var maxTop = maxRect.Top;
            var maxBottom = maxRect.Bottom;
            var _left = maxLeft;
            var _right = maxRight;
            var _top = maxTop;
            var _bottom = maxBottom;

            // The group rectangle is shifted by the raw drag offset before being limited to
            // PageBound.
            _left = maxRect.Left + offSet.X;
            _right = maxRect.Right + offSet.X;
            _top = maxRect.Top + offSet.Y;
            _bottom = maxRect.Bottom + offSet.Y;

            // Each overflow pins that edge to the page and keeps the width. For example, with Left
            // 10, Right 60, page left 0 and an offset of -30, the left edge becomes 0 and the
            // right edge 50.
            if (_left < PageBound.Left)
            {
                _right = maxRight - maxLeft + PageBound.Left;
                _left = PageBound.Left;
            }
            if (_top < PageBound.Top)
            {
                _bottom = maxBottom - maxTop + PageBound.Top;
                _top = PageBound.Top;
            }
            // The right and bottom checks run after left and top, so a box wider or taller than
            // the page ends up aligned to the right or bottom edge.
            if (_right > PageBound.Right)
            {
                _left = PageBound.Right - (maxRight - maxLeft);
                _right = PageBound.Right;
            }
            if (_bottom > PageBound.Bottom)
            {
                _top = PageBound.Bottom - (maxBottom - maxTop);
                _bottom = PageBound.Bottom;
            }
            maxLeft = _left;
            maxRight = _right;
            maxTop = _top;
            maxBottom = _bottom;
            // The returned offset is the clamped position minus the original one; in the example
            // above, X is -10 instead of -30.
            offSet = new Point(maxLeft - maxRect.Left, maxTop - maxRect.Top);
            return offSet;
        }

        /// <summary>
        /// 获取调节注释大小的注释
        /// </summary>
        /// <returns>调节大小的注释</returns>
        private VisualElement GetAdjustControl()
        {
            // A line visual qualifies when its ControlPointIndex is neither -1 nor 3, and a rect
            // visual when it is neither -1 nor 9. The first match in list order wins, and null is
            // returned when there is none.
            VisualElement _result = null;
            foreach (VisualElement ele in this.PageView.MultiSelectAnnotList.ToArray())
            {
                if ((ele is LineAnnotVisual)
                    && ele.ControlPointIndex != -1
                    && ele.ControlPointIndex != 3)
                {
                    _result = ele;
                    break;
                }
                else if ((ele is AnnotVisualRect) && ele.ControlPointIndex != -1 && ele.ControlPointIndex != 9)
                {
                    _result = ele;
                    break;
                }
            }
            return _result;
        }

        /// <summary>
        /// 获取注释批量移动的最大边界矩形
        /// </summary>
        /// <returns>注释批量移动的最大边界矩形</returns>
        private Rect GetMoveMaxRect()
        {
            // The result starts as Rect.Empty, and the union of Empty with a rectangle is that
            // rectangle. An empty selection therefore returns Empty.
            var maxRect = Rect.Empty;
            var move = true;
            foreach (VisualElement ele in this.PageView.MultiSelectAnnotList.ToArray())
            {
                GalleFen.PDFAnnotation.C_ANNOTATION_TYPE type = ele.AnnotCore.Type;
                // Any selected annotation whose type lies in the enum range HIGHLIGHT to STRIKEOUT
                // makes the whole result Empty, because the loop breaks there.
                if (type >= GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT && type <= GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT)
                {
                    move = false;
                }
                if (!move)
                {
                    maxRect = Rect.Empty;
                    break;
                }
                else
                {
                    // PaintRect values are unioned as they are, without the DPI conversion used in
                    // ProcessSave.
                    maxRect.Union(ele.PaintRect);
                }
            }
            return maxRect;
        }
    }
}
