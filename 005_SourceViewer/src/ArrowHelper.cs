using GalleFen.PDFAnnotation;
using System;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// Builds the geometry of a line and of its two line ends
    /// </summary>
    internal class ArrowHelper
    {
        public Point LineStart;
        public Point LineEnd;
        public uint ArrowLength = 12;
        public C_LINE_TYPE StartSharp = C_LINE_TYPE.LINETYPE_NONE;
        public C_LINE_TYPE EndSharp = C_LINE_TYPE.LINETYPE_NONE;
        public Geometry Body;
        public Geometry StartArrow;
        public Geometry EndArrow;

        public void BuildArrowBody()
        {
            Body = new LineGeometry(LineStart, LineEnd);
            StartArrow = BuildLineEnd(LineStart, LineEnd, StartSharp);
            EndArrow = BuildLineEnd(LineEnd, LineStart, EndSharp);
        }

        /// <summary>
        /// Line end at tip, for a line coming from 'from'
        /// </summary>
        private Geometry BuildLineEnd(Point tip, Point from, C_LINE_TYPE sharp)
        {
            Vector dir = tip - from;
            if (dir.Length == 0)
            {
                return null;
            }
            dir.Normalize();
            Vector normal = new Vector(-dir.Y, dir.X);
            double len = ArrowLength;
            switch (sharp)
            {
                case C_LINE_TYPE.LINETYPE_ARROW:
                    return Polyline(false, tip - dir * len + normal * len / 2, tip, tip - dir * len - normal * len / 2);
                case C_LINE_TYPE.LINETYPE_CLOSEDARROW:
                    return Polyline(true, tip - dir * len + normal * len / 2, tip, tip - dir * len - normal * len / 2);
                case C_LINE_TYPE.LINETYPE_ROPENARROW:
                    return Polyline(false, tip + dir * len + normal * len / 2, tip, tip + dir * len - normal * len / 2);
                case C_LINE_TYPE.LINETYPE_RCLOSEDARROW:
                    return Polyline(true, tip + dir * len + normal * len / 2, tip, tip + dir * len - normal * len / 2);
                case C_LINE_TYPE.LINETYPE_SQUARE:
                    return new RectangleGeometry(new Rect(tip.X - len / 2, tip.Y - len / 2, len, len));
                case C_LINE_TYPE.LINETYPE_CIRCLE:
                    return new EllipseGeometry(tip, len / 2, len / 2);
                case C_LINE_TYPE.LINETYPE_DIAMOND:
                    return Polyline(true, tip + dir * len / 2, tip + normal * len / 2, tip - dir * len / 2, tip - normal * len / 2);
                case C_LINE_TYPE.LINETYPE_BUTT:
                    return new LineGeometry(tip + normal * len / 2, tip - normal * len / 2);
                case C_LINE_TYPE.LINETYPE_SLASH:
                    {
                        Vector slash = normal * Math.Cos(Math.PI / 6) + dir * Math.Sin(Math.PI / 6);
                        return new LineGeometry(tip + slash * len / 2, tip - slash * len / 2);
                    }
                default:
                    return null;
            }
        }

        private static Geometry Polyline(bool closed, params Point[] points)
        {
            PathFigure figure = new PathFigure { StartPoint = points[0], IsClosed = closed, IsFilled = closed };
            for (int i = 1; i < points.Length; i++)
            {
                figure.Segments.Add(new LineSegment(points[i], true));
            }
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }
    }
}
