/*
 * Outlines a dragged rectangle with no fill, using a fixed-colour pen whose base thickness of 1 is
 * multiplied by ZoomFactor on every draw; GetPaintRect runs CalcVisualBound and returns the same
 * mLeft/mUp/mRight/mDown rectangle, unconverted.
 */
using System.Windows;
using System.Windows.Media;

namespace MiveVo.AnnotEdit
{
    internal class ImageEditTool : SimpleShapeCreate
    {
        Pen drawPen;
        double penThickness = 1;
        public ImageEditTool() : base(new AnnotEvent.AnnotHandlerEventArgs())
        {
            drawPen = new Pen(new SolidColorBrush(Color.FromRgb(120,180,219)), penThickness);
        }

        protected override void DrawRaw()
        {
            drawPen.Thickness = penThickness * ZoomFactor;

            Rect rect = new Rect(mLeft, mUp, (mRight - mLeft), (mDown - mUp));
            // Draw outer rectangle
            DrawContext?.DrawRectangle(null, drawPen, rect);
        }

        public Rect GetPaintRect()
        {            
            CalcVisualBound();
            return new Rect(mLeft, mUp, (mRight - mLeft), (mDown - mUp));
        }
    }
}
