using System;
using System.Windows;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// Holds one page's raw PDF coordinates and size, and the event that reports its position
    /// changes.
    /// </summary>
    internal class PoistionNotify
    {
        /// <summary>
        /// The page x-axis coordinate of pdf
        /// </summary>
        public double RawPageLeft = 0;
        /// <summary>
        /// The page y-axis coordinate of pdf
        /// </summary>
        public double RawPageTop = 0;
        /// <summary>
        /// Page width of PDF file
        /// </summary>
        public double RawWidth = 0;
        /// <summary>
        /// Page height of PDF file
        /// </summary>
        public double RawHeight =0;
        /// <summary>
        /// Position change event
        /// </summary>
        public event EventHandler<PoistionNotifyEventArgs> NotifyChanged;
        /// <summary>
        /// Whether there are any event subscriptions
        /// </summary>
        public bool HasEvent
        {
            get
            {
                if (NotifyChanged != null) return true;
                return false;
            }
        }
        /// <summary>
        /// Raise the position change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Notify(object sender, PoistionNotifyEventArgs args)
        {
            // Nothing is raised when no handler is subscribed, so callers may call Notify without
            // checking HasEvent.
            if (HasEvent) NotifyChanged(sender, args);
        }
        public int PageIndex = 0;
        public int NotifyId = 0;
        public bool LastVisible = true;
    }
    /// <summary>
    /// Event data for NotifyChanged, which pairs the raw PDF position in RawNotify with the View
    /// values.
    /// </summary>
    internal class PoistionNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Raw position information
        /// </summary>
        public PoistionNotify RawNotify;
        public double ViewLeft, ViewTop, ViewWidth, ViewHeight,ViewPortHeight,ViewPortWidth;
        public bool IsVisible;
        public bool? PlaceTop;
        public Rect PaintBorder;
    }
}
