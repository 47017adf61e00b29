using GalleFen.PDFAnnotation;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Distance measure parameters
    /// </summary>
    public class LineMeasureArgs : AnnotHandlerEventArgs
    {
        public Color LineColor;
        public Color FontColor;
        public double LineWidth;
        public double Transparency;
        public DashStyle LineDash;
        public string FontName = string.Empty;
        public double FontSize;
        public bool IsBold;
        public bool IsItalic;
        public C_LINE_TYPE HeadLineType;
        public C_LINE_TYPE TailLineType;
        public double LeadLength;
        public double LeadOffset;
        public double LeadExtension;

        public LineMeasureArgs()
            : base()
        {
            EventType = AnnotArgsType.LineMeasure;
            LineDash = new DashStyle();
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.LineMeasure)
            {
                return false;
            }
            LineMeasureArgs innerCompareArgs = (LineMeasureArgs)compareArgs;
            bool isEqual = ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && LineColor == innerCompareArgs.LineColor;
            isEqual = isEqual && FontColor == innerCompareArgs.FontColor;
            isEqual = isEqual && LineWidth == innerCompareArgs.LineWidth;
            isEqual = isEqual && Transparency == innerCompareArgs.Transparency;
            isEqual = isEqual && CheckDashEqual(LineDash, innerCompareArgs.LineDash);
            isEqual = isEqual && FontName == innerCompareArgs.FontName;
            isEqual = isEqual && FontSize == innerCompareArgs.FontSize;
            isEqual = isEqual && IsBold == innerCompareArgs.IsBold;
            isEqual = isEqual && IsItalic == innerCompareArgs.IsItalic;
            isEqual = isEqual && HeadLineType == innerCompareArgs.HeadLineType;
            isEqual = isEqual && TailLineType == innerCompareArgs.TailLineType;
            isEqual = isEqual && LeadLength == innerCompareArgs.LeadLength;
            isEqual = isEqual && LeadOffset == innerCompareArgs.LeadOffset;
            isEqual = isEqual && LeadExtension == innerCompareArgs.LeadExtension;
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
                case AnnotAttrib.FontColor:
                    FontColor = (Color)updateData;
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
                case AnnotAttrib.FontName:
                    FontName = (string)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    FontSize = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.IsBold:
                    IsBold = (bool)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    IsItalic = (bool)updateData;
                    break;
                case AnnotAttrib.LineStart:
                    HeadLineType = (C_LINE_TYPE)updateData;
                    break;
                case AnnotAttrib.LineEnd:
                    TailLineType = (C_LINE_TYPE)updateData;
                    break;
                case AnnotAttrib.LeadLength:
                    LeadLength = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LeadOffset:
                    LeadOffset = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LeadExtension:
                    LeadExtension = Convert.ToDouble(updateData);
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
                { AnnotAttrib.Color, LineColor },
                { AnnotAttrib.FontColor, FontColor },
                { AnnotAttrib.Thickness, LineWidth },
                { AnnotAttrib.Transparency, Transparency },
                { AnnotAttrib.LineStyle, LineDash },
                { AnnotAttrib.FontName, FontName },
                { AnnotAttrib.FontSize, FontSize },
                { AnnotAttrib.IsBold, IsBold },
                { AnnotAttrib.IsItalic, IsItalic },
                { AnnotAttrib.LineStart, HeadLineType },
                { AnnotAttrib.LineEnd, TailLineType },
                { AnnotAttrib.LeadLength, LeadLength },
                { AnnotAttrib.LeadOffset, LeadOffset },
                { AnnotAttrib.LeadExtension, LeadExtension },
                { AnnotAttrib.NoteText, Content },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            return new LineMeasureArgs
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
                IsOnlyDrawRect = IsOnlyDrawRect,
                LineColor = LineColor,
                FontColor = FontColor,
                LineWidth = LineWidth,
                Transparency = Transparency,
                LineDash = LineDash != null ? LineDash.Clone() : null,
                FontName = FontName,
                FontSize = FontSize,
                IsBold = IsBold,
                IsItalic = IsItalic,
                HeadLineType = HeadLineType,
                TailLineType = TailLineType,
                LeadLength = LeadLength,
                LeadOffset = LeadOffset,
                LeadExtension = LeadExtension,
                Locked = Locked
            };
        }
    }

    /// <summary>
    /// Perimeter measure parameters
    /// </summary>
    public class PolyLineMeasureArgs : AnnotHandlerEventArgs
    {
        public Color LineColor;
        public Color FontColor;
        public double LineWidth;
        public double Transparency;
        public DashStyle LineDash;
        public string FontName = string.Empty;
        public double FontSize;
        public bool IsBold;
        public bool IsItalic;

        public PolyLineMeasureArgs()
            : base()
        {
            EventType = AnnotArgsType.PolyLineMeasure;
            LineDash = new DashStyle();
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.PolyLineMeasure)
            {
                return false;
            }
            PolyLineMeasureArgs innerCompareArgs = (PolyLineMeasureArgs)compareArgs;
            bool isEqual = ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && LineColor == innerCompareArgs.LineColor;
            isEqual = isEqual && FontColor == innerCompareArgs.FontColor;
            isEqual = isEqual && LineWidth == innerCompareArgs.LineWidth;
            isEqual = isEqual && Transparency == innerCompareArgs.Transparency;
            isEqual = isEqual && CheckDashEqual(LineDash, innerCompareArgs.LineDash);
            isEqual = isEqual && FontName == innerCompareArgs.FontName;
            isEqual = isEqual && FontSize == innerCompareArgs.FontSize;
            isEqual = isEqual && IsBold == innerCompareArgs.IsBold;
            isEqual = isEqual && IsItalic == innerCompareArgs.IsItalic;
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
                case AnnotAttrib.FontColor:
                    FontColor = (Color)updateData;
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
                case AnnotAttrib.FontName:
                    FontName = (string)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    FontSize = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.IsBold:
                    IsBold = (bool)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    IsItalic = (bool)updateData;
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
                { AnnotAttrib.Color, LineColor },
                { AnnotAttrib.FontColor, FontColor },
                { AnnotAttrib.Thickness, LineWidth },
                { AnnotAttrib.Transparency, Transparency },
                { AnnotAttrib.LineStyle, LineDash },
                { AnnotAttrib.FontName, FontName },
                { AnnotAttrib.FontSize, FontSize },
                { AnnotAttrib.IsBold, IsBold },
                { AnnotAttrib.IsItalic, IsItalic },
                { AnnotAttrib.NoteText, Content },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            return new PolyLineMeasureArgs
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
                IsOnlyDrawRect = IsOnlyDrawRect,
                LineColor = LineColor,
                FontColor = FontColor,
                LineWidth = LineWidth,
                Transparency = Transparency,
                LineDash = LineDash != null ? LineDash.Clone() : null,
                FontName = FontName,
                FontSize = FontSize,
                IsBold = IsBold,
                IsItalic = IsItalic,
                Locked = Locked
            };
        }
    }

    /// <summary>
    /// Area measure parameters
    /// </summary>
    public class PolygonMeasureArgs : AnnotHandlerEventArgs
    {
        public Color LineColor;
        public Color FontColor;
        public double LineWidth;
        public double Transparency;
        public DashStyle LineDash;
        public string FontName = string.Empty;
        public double FontSize;
        public bool IsBold;
        public bool IsItalic;
        public Color FillColor;
        /// <summary>
        /// Pen of the closing segment while drawing
        /// </summary>
        public Color EndLineColor;
        public double EndLineWidth;
        public double EndTransparency;
        public DashStyle EndLineDash;

        public PolygonMeasureArgs()
            : base()
        {
            EventType = AnnotArgsType.PolygonMeasure;
            LineDash = new DashStyle();
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.PolygonMeasure)
            {
                return false;
            }
            PolygonMeasureArgs innerCompareArgs = (PolygonMeasureArgs)compareArgs;
            bool isEqual = ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && LineColor == innerCompareArgs.LineColor;
            isEqual = isEqual && FontColor == innerCompareArgs.FontColor;
            isEqual = isEqual && LineWidth == innerCompareArgs.LineWidth;
            isEqual = isEqual && Transparency == innerCompareArgs.Transparency;
            isEqual = isEqual && CheckDashEqual(LineDash, innerCompareArgs.LineDash);
            isEqual = isEqual && FontName == innerCompareArgs.FontName;
            isEqual = isEqual && FontSize == innerCompareArgs.FontSize;
            isEqual = isEqual && IsBold == innerCompareArgs.IsBold;
            isEqual = isEqual && IsItalic == innerCompareArgs.IsItalic;
            isEqual = isEqual && FillColor == innerCompareArgs.FillColor;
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
                case AnnotAttrib.FontColor:
                    FontColor = (Color)updateData;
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
                case AnnotAttrib.FontName:
                    FontName = (string)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    FontSize = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.IsBold:
                    IsBold = (bool)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    IsItalic = (bool)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    FillColor = (Color)updateData;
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
                { AnnotAttrib.Color, LineColor },
                { AnnotAttrib.FontColor, FontColor },
                { AnnotAttrib.Thickness, LineWidth },
                { AnnotAttrib.Transparency, Transparency },
                { AnnotAttrib.LineStyle, LineDash },
                { AnnotAttrib.FontName, FontName },
                { AnnotAttrib.FontSize, FontSize },
                { AnnotAttrib.IsBold, IsBold },
                { AnnotAttrib.IsItalic, IsItalic },
                { AnnotAttrib.FillColor, FillColor },
                { AnnotAttrib.NoteText, Content },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            return new PolygonMeasureArgs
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
                IsOnlyDrawRect = IsOnlyDrawRect,
                LineColor = LineColor,
                FontColor = FontColor,
                LineWidth = LineWidth,
                Transparency = Transparency,
                LineDash = LineDash != null ? LineDash.Clone() : null,
                FontName = FontName,
                FontSize = FontSize,
                IsBold = IsBold,
                IsItalic = IsItalic,
                FillColor = FillColor,
                EndLineColor = EndLineColor,
                EndLineWidth = EndLineWidth,
                EndTransparency = EndTransparency,
                EndLineDash = EndLineDash != null ? EndLineDash.Clone() : null,
                Locked = Locked
            };
        }
    }
}
