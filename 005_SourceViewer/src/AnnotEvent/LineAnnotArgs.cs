using GalleFen.PDFAnnotation;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Line annotation parameters
    /// </summary>
    public class LineAnnotArgs : AnnotHandlerEventArgs
    {
        public Color LineColor;
        public Color BgColor;
        public double LineWidth;
        public double Transparency;
        public DashStyle LineDash;
        public C_LINE_TYPE HeadLineType;
        public C_LINE_TYPE TailLineType;
        public List<Point> LinePoints = new List<Point>();

        public bool HasBgColor
        {
            get
            {
                return BgColor != Colors.Transparent;
            }
        }

        public LineAnnotArgs()
            : base()
        {
            EventType = AnnotArgsType.AnnotLine;
            LineDash = new DashStyle();
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.AnnotLine)
            {
                return false;
            }
            LineAnnotArgs innerCompareArgs = (LineAnnotArgs)compareArgs;
            bool isEqual = ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && LineColor == innerCompareArgs.LineColor;
            isEqual = isEqual && BgColor == innerCompareArgs.BgColor;
            isEqual = isEqual && LineWidth == innerCompareArgs.LineWidth;
            isEqual = isEqual && Transparency == innerCompareArgs.Transparency;
            isEqual = isEqual && CheckDashEqual(LineDash, innerCompareArgs.LineDash);
            isEqual = isEqual && HeadLineType == innerCompareArgs.HeadLineType;
            isEqual = isEqual && TailLineType == innerCompareArgs.TailLineType;
            isEqual = isEqual && LinePoints.Count == innerCompareArgs.LinePoints.Count;
            for (int i = 0; isEqual && i < LinePoints.Count; i++)
            {
                isEqual = LinePoints[i] == innerCompareArgs.LinePoints[i];
            }
            isEqual = isEqual && Content == innerCompareArgs.Content;
            isEqual = isEqual && Locked == innerCompareArgs.Locked;
            isEqual = isEqual && Author == innerCompareArgs.Author;
            return isEqual;
        }

        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    LineColor = (Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    BgColor = (Color)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.Transparency:
                    Transparency = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    LineDash = (DashStyle)updateData;
                    break;
                case AnnotAttrib.LineStart:
                    HeadLineType = (C_LINE_TYPE)updateData;
                    break;
                case AnnotAttrib.LineEnd:
                    TailLineType = (C_LINE_TYPE)updateData;
                    break;
                case AnnotAttrib.NoteText:
                    Content = (string)updateData;
                    break;
                case AnnotAttrib.Locked:
                    Locked = (bool)updateData;
                    break;
                case AnnotAttrib.Author:
                    Author = (string)updateData;
                    break;
                default:
                    break;
            }
            if (!ChangedAttribList.Contains(attrib))
            {
                ChangedAttribList.Add(attrib);
            }
        }

        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            return new Dictionary<AnnotAttrib, object>
            {
                { AnnotAttrib.LineStyle, LineDash },
                { AnnotAttrib.LineStart, HeadLineType },
                { AnnotAttrib.LineEnd, TailLineType },
                { AnnotAttrib.Thickness, LineWidth },
                { AnnotAttrib.FillColor, BgColor },
                { AnnotAttrib.Color, LineColor },
                { AnnotAttrib.Transparency, Transparency },
                { AnnotAttrib.NoteText, Content },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            return new LineAnnotArgs
            {
                AnnotIndex = AnnotIndex,
                Author = Author,
                Content = Content,
                CreateTime = CreateTime,
                EventType = EventType,
                MarkupContent = MarkupContent,
                PageIndex = PageIndex,
                UpdateTime = UpdateTime,
                AnnotVisual = null,
                ChangedAttribList = new List<AnnotAttrib>(ChangedAttribList),
                ClientRect = ClientRect,
                LineColor = LineColor,
                BgColor = BgColor,
                LineWidth = LineWidth,
                Transparency = Transparency,
                LineDash = LineDash != null ? LineDash.Clone() : null,
                HeadLineType = HeadLineType,
                TailLineType = TailLineType,
                LinePoints = new List<Point>(LinePoints),
                Locked = Locked
            };
        }
    }
}
