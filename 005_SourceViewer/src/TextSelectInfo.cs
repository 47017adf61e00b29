using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// State of the current text selection, page by page (points and rects in PDF points)
    /// </summary>
    internal class TextSelectInfo
    {
        public int StartPage = -1;
        public int EndPage = -1;
        public Point StartPoint;
        public Point EndPoint;
        public Dictionary<int, KeyValuePair<Point, Point>> PageSelectPointList = new Dictionary<int, KeyValuePair<Point, Point>>();
        public Dictionary<int, List<Rect>> PageSelectTextRectList = new Dictionary<int, List<Rect>>();
        public Dictionary<int, string> PageSelectText = new Dictionary<int, string>();
        /// <summary>
        /// Page rotation the rects were found under
        /// </summary>
        public int PageRotate;
        /// <summary>
        /// The rects are turned by the difference between the page's rotation and PageRotate when painted
        /// </summary>
        public bool RotateRecord;
        public SolidColorBrush SelectBrush = new SolidColorBrush(Color.FromArgb(70, 70, 130, 180));
    }

    /// <summary>
    /// One search result to highlight
    /// </summary>
    public class TextSearchItem
    {
        public int PageIndex;
        /// <summary>
        /// Text rect in PDF points
        /// </summary>
        public Rect TextRect;
        /// <summary>
        /// Page rotation the rect was found under
        /// </summary>
        public int PageRotate;
    }
}
