/*
 * A snapshot-area tool that draws an inset outline and fill like the selection tool but never
 * saves an annotation. When the drag ends, the on-screen box is converted to page-relative,
 * unzoomed coordinates and registered with the parent PagesViewer as a PoistionNotify. The viewer
 * then raises NotifyChanged, and the handler either hides the box or moves it to the reported view
 * rectangle and redraws it. CoverFullPage resizes the box to the whole page, registering a notify
 * if none exists yet. Nothing is drawn until Created sets isVisible.
 */
namespace MiveVo
{
    using MiveVo.AnnotEvent;
    using MiveVo.PdfViewer;
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// 视觉截图
    /// </summary>
    class SnapshotTool : SimpleShapeCreate
    {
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
        /// This stays false until Created runs and afterwards follows each notification's
        /// IsVisible.
        /// </summary>
        private bool isVisible = false;
        /// <summary>
        /// ProcessDrawFinish creates and registers a new instance on each call, while CoverFullPage
        /// reuses an existing one.
        /// </summary>
        private PoistionNotify notifyData = null;
        /// <summary>
        /// Tool构造器
        /// </summary>
        /// <param name="Args">参数</param>
        public SnapshotTool(AnnotHandlerEventArgs Args)
            : base(Args)
        {
            // The cast expects a SnapshotToolArgs; any other args type yields null and the next
            // line throws.
            var _args = (Args as SnapshotToolArgs);
            // Transparency scales the alpha as in the selection tool, writing into the args'
            // color.
            _args.LineColor.A = (byte)(_args.Transparency * 255);
            if (_args.HasBgColor)
            {
                _args.BgColor.A = (byte)(_args.Transparency * 255);
                FillBrush = new SolidColorBrush(_args.BgColor);
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }
            PenThickness = _args.LineWidth;
            DrawPen = new Pen(new SolidColorBrush(_args.LineColor), PenThickness);
            if (_args.LineDash != null && _args.LineDash.Dashes.Count > 0)
            {
                var _dash = new DashStyle();
                foreach (double item in _args.LineDash.Dashes)
                {
                    // Dash lengths are divided by the base width, because WPF dashes are multiples
                    // of the pen thickness.
                    _dash.Dashes.Add(item / _args.LineWidth);
                }
                DrawPen.DashStyle = _dash;
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }
        /// <summary>
        /// 绘制
        /// </summary>
        protected override void DrawRaw()
        {
            if (!isVisible)
            {
                return;
            }
            // A negative extent, which edge clamping can produce, is skipped.
            if (mRight - mLeft < 0 || mDown - mUp < 0)
            {
                return;
            }
            var drawRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
            // The pen is not rescaled by zoom here, and the thickness is truncated before the
            // integer halving, so 3 gives an inset of 1.
            int _half = (int)this.DrawPen.Thickness / 2;
            double innerW = drawRect.Width - _half * 2;
            double innerH = drawRect.Height - _half * 2;
            if (innerW <= 0 || innerH <= 0)
            {
                return;
            }
            var borderRect = new Rect((int)drawRect.Left + _half, (int)drawRect.Top + _half, (int)drawRect.Width - _half * 2, (int)drawRect.Height - _half * 2);
            DrawContext?.DrawRectangle(null, DrawPen, borderRect);
            // Floor gives the same inset as above for whole thicknesses, so the fill starts one
            // half-width inside the border rectangle.
            _half = (int)Math.Floor(DrawPen.Thickness / 2);
            innerW = borderRect.Width - _half * 2;
            innerH = borderRect.Height - _half * 2;
            if (innerW <= 0 || innerH <= 0)
            {
                return;
            }
            var innerRect = new Rect(borderRect.Left + _half, borderRect.Top + _half, borderRect.Width - 2 * _half, borderRect.Height - 2 * _half);
            DrawContext?.DrawRectangle(this.FillBrush, null, innerRect);
        }

        /// <summary>
        /// Returning false on every path keeps the snapshot box from being saved as an annotation.
        /// </summary>
        public override bool CanSave()
        {
            return false;
        }


        public override void ProcessDrawFinish()
        {
            // The cast throws unless the tool's visual parent is a PagesViewer.
            var pageViewer = (PagesViewer)this.VisualParent;
            // The bounds are recomputed from the final drag points before conversion.
            CalcVisualBound();
            var drawRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
            // The box is converted to page-relative, unzoomed coordinates: the page offset is
            // subtracted and the result divided by zoom. For example, mLeft 150 with page left 50
            // at zoom 2 gives 50.
            ClientRect = new Rect((mLeft - Helpers.GetDpiUnrelatedNum(PageBound.Left)) / ZoomFactor,
                (mUp - Helpers.GetDpiUnrelatedNum(PageBound.Top)) / ZoomFactor,
                drawRect.Width / ZoomFactor, drawRect.Height / ZoomFactor);
            notifyData = new PoistionNotify();
            // The handler is attached before registration, so the viewer's notifications reach
            // this tool.
            notifyData.NotifyChanged += NotifyData_NotifyChanged;
            notifyData.PageIndex = PageIndex;
            notifyData.RawPageLeft = ClientRect.Left;
            notifyData.RawPageTop = ClientRect.Top;
            notifyData.RawWidth = ClientRect.Width;
            notifyData.RawHeight = ClientRect.Height;
            pageViewer.AddPositionNotify(notifyData);
        }

        public override void Created()
        {
            this.isVisible = true;
        }

        private void NotifyData_NotifyChanged(object sender, PoistionNotifyEventArgs e)
        {
            // Draw still runs when the box is hidden; DrawRaw then sees isVisible false and paints
            // nothing.
            isVisible = e.IsVisible;
            if (e.IsVisible)
            {
                // The reported view rectangle becomes the new drag points, and PaintBorder
                // replaces PageBound, so later clamping uses the page's current placement.
                StartPoint = new Point(e.ViewLeft, e.ViewTop);
                CurrentPoint = new Point(StartPoint.X + e.ViewWidth, StartPoint.Y + e.ViewHeight);
                PageBound = e.PaintBorder;
            }
            Draw();
        }

        public void CoverFullPage()
        {
            // The page corners become the drag points, so after clamping the box spans the whole
            // page.
            StartPoint = Helpers.GetDpiUnrelatedPoint(new Point(PageBound.Left, PageBound.Top));
            CurrentPoint = Helpers.GetDpiUnrelatedPoint(new Point(PageBound.Right, PageBound.Bottom));
            CalcVisualBound();
            var drawRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
            ClientRect = new Rect((mLeft - Helpers.GetDpiUnrelatedNum(PageBound.Left)) / ZoomFactor,
                (mUp - Helpers.GetDpiUnrelatedNum(PageBound.Top)) / ZoomFactor,
                drawRect.Width / ZoomFactor, drawRect.Height / ZoomFactor);
            // A notify is registered only if none exists yet, unlike ProcessDrawFinish, which
            // always registers a new one.
            if (notifyData == null)
            {
                var pageViewer = (PagesViewer)this.VisualParent;
                notifyData = new PoistionNotify();
                notifyData.NotifyChanged += NotifyData_NotifyChanged;
                notifyData.PageIndex = PageIndex;
                pageViewer.AddPositionNotify(notifyData);
            }
            // The raw values are refreshed, so later notifications report the full-page area.
            notifyData.RawPageLeft = ClientRect.Left;
            notifyData.RawPageTop = ClientRect.Top;
            notifyData.RawWidth = ClientRect.Width;
            notifyData.RawHeight = ClientRect.Height;
            Draw();
        }
    }
}
