/*
 * A base for tools that drag out a rectangle. CalcVisualBound turns StartPoint and CurrentPoint
 * into left, right, top and bottom edges clamped to the DPI-converted page bound, plus the centre
 * point. Subclasses read these fields when they draw and when they finish a drag.
 */
namespace MiveVo
{
    using MiveVo.PdfViewer;
    using System.Windows;
    using MiveVo.AnnotEvent;

    /// <summary>
    /// 简单图形(方形,圆形)
    /// </summary>
    class SimpleShapeCreate : Tool
    {
        /// <summary>
        /// 矩形左
        /// </summary>
        protected double mLeft;
        /// <summary>
        /// x中点坐标
        /// </summary>
        protected double mCenterX;
        /// <summary>
        /// y中点坐标
        /// </summary>
        protected double mCenterY;
        /// <summary>
        /// 矩形右
        /// </summary>
        protected double mRight;
        /// <summary>
        /// 矩形上
        /// </summary>
        protected double mUp;
        /// <summary>
        /// 矩形下
        /// </summary>
        protected double mDown;

        /// <summary>
        /// Tool构造器
        /// </summary>
        /// <param name="Args">参数</param>
        public SimpleShapeCreate(AnnotHandlerEventArgs Args) : base(Args) { }

        /// <summary>
        /// 计算矩形边界
        /// </summary>
        protected override void CalcVisualBound()
        {
            // Building the rectangle from two points normalises any drag direction; start (50,40)
            // with current (10,90) gives left 10, right 50, top 40 and bottom 90.
            Rect rect = new Rect(this.StartPoint, this.CurrentPoint);
            var pdfLimitRect = Helpers.GetDpiUnrelatedRect(PageBound);
            mLeft = rect.Left;
            mRight = rect.Right;
            mUp = rect.Top;
            mDown = rect.Bottom;
            // Each edge is clamped on its own, so a drag lying wholly left of the page can leave
            // mRight below mLeft.
            if (rect.Left < pdfLimitRect.Left)
            {
                mLeft = pdfLimitRect.Left;
            }
            if (rect.Right > pdfLimitRect.Right)
            {
                mRight = pdfLimitRect.Right;
            }
            if (rect.Top < pdfLimitRect.Top)
            {
                mUp = pdfLimitRect.Top;
            }
            if (rect.Bottom > pdfLimitRect.Bottom)
            {
                mDown = pdfLimitRect.Bottom;
            }
            // The centre is taken from the clamped edges, not from the raw drag.
            this.mCenterX = (mLeft + mRight) / 2;
            this.mCenterY = (mUp + mDown) / 2;
        }
    }
}
