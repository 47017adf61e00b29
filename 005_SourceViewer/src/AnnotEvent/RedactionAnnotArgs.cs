using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Redaction annotation parameters
    /// </summary>
    public class RedactionAnnotArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// Outline colour
        /// </summary>
        public Color LineColor;
        /// <summary>
        /// Fill colour once the redaction is applied
        /// </summary>
        public Color BgColor;
        public Color FontColor;
        public string FontName = string.Empty;
        public double FontSize;
        public TextAlignment Align = TextAlignment.Left;
        /// <summary>
        /// Areas to redact, in page coordinates
        /// </summary>
        public List<Rect> QuardRects = new List<Rect>();

        public RedactionAnnotArgs()
            : base()
        {
            EventType = AnnotArgsType.AnnotRedaction;
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.AnnotRedaction)
            {
                return false;
            }
            RedactionAnnotArgs innerCompareArgs = (RedactionAnnotArgs)compareArgs;
            bool isEqual = ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && LineColor == innerCompareArgs.LineColor;
            isEqual = isEqual && BgColor == innerCompareArgs.BgColor;
            isEqual = isEqual && FontColor == innerCompareArgs.FontColor;
            isEqual = isEqual && FontName == innerCompareArgs.FontName;
            isEqual = isEqual && FontSize == innerCompareArgs.FontSize;
            isEqual = isEqual && Align == innerCompareArgs.Align;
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
                case AnnotAttrib.FontColor:
                    FontColor = (Color)updateData;
                    break;
                case AnnotAttrib.FontName:
                    FontName = (string)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    FontSize = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.TextAlign:
                    Align = (TextAlignment)updateData;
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
                { AnnotAttrib.FillColor, BgColor },
                { AnnotAttrib.FontColor, FontColor },
                { AnnotAttrib.FontName, FontName },
                { AnnotAttrib.FontSize, FontSize },
                { AnnotAttrib.TextAlign, Align },
                { AnnotAttrib.NoteText, Content },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            return new RedactionAnnotArgs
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
                FontColor = FontColor,
                FontName = FontName,
                FontSize = FontSize,
                Align = Align,
                QuardRects = QuardRects != null ? new List<Rect>(QuardRects) : null,
                Locked = Locked
            };
        }
    }
}
