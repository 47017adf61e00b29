using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace MiveVo
{
    /// <summary>
    /// Blinking text caret of a text block being edited
    /// </summary>
    internal class CaretVisual : DrawingVisual
    {
        /// <summary>
        /// Top of the caret in the view (Dpi unrelated)
        /// </summary>
        public Point CaretPos;
        public double CaretHeight;
        /// <summary>
        /// Page rotation in degrees
        /// </summary>
        public double Angle;
        private DispatcherTimer blinkTimer;
        private bool caretShown;
        private Pen caretPen = new Pen(Brushes.Black, 1);

        /// <summary>
        /// Draws the caret, or clears it when isClear is true
        /// </summary>
        public void Draw(bool isClear)
        {
            caretShown = !isClear;
            using (DrawingContext dc = RenderOpen())
            {
                if (isClear || CaretHeight <= 0)
                {
                    return;
                }
                dc.PushTransform(new RotateTransform(Angle, CaretPos.X, CaretPos.Y));
                dc.DrawLine(caretPen, CaretPos, new Point(CaretPos.X, CaretPos.Y + CaretHeight));
                dc.Pop();
            }
        }

        public void StartTimer()
        {
            if (blinkTimer == null)
            {
                blinkTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                blinkTimer.Tick += (sender, e) => Draw(caretShown);
            }
            blinkTimer.Stop();
            blinkTimer.Start();
        }

        public void StopTimer()
        {
            blinkTimer?.Stop();
        }
    }
}
