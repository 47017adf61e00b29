/*
 * Holds a free-text annotation's box style and text formatting, with the constructor supplying
 * font and color defaults. Attribute changes flow in through UpdateAnnotAttrib, which stores the
 * value and records the key in ChangedAttribList. GetAnnotAttrib reads the current values out for
 * edit events, CheckDataEqual compares two instances, and Clone produces a detached copy for undo
 * history.
 */
#region Using Directives

using System;

using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;

#endregion

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// FreeText
    /// </summary>
    public class FreeTextAnnotArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// Border color
        /// </summary>
        public Color LineColor;
        /// <summary>
        /// Fill color
        /// </summary>
        public Color BgColor;

        /// <summary>
        /// Whether a fill color is set
        /// </summary>
        public bool HasBgColor
        {
            // Only the exact Colors.Transparent value means no fill. The constructor starts
            // BgColor at that value, so a new instance has no fill.
            get { return BgColor != Colors.Transparent; }
        }
        /// <summary>
        /// Font color
        /// </summary>
        public Color FontColor;

        /// <summary>
        /// Border width
        /// </summary>
        public double LineWidth;

        /// <summary>
        /// Opacity
        /// </summary>
        public double Transparency;

        /// <summary>
        /// Dash style
        /// </summary>
        internal DashStyle LineDash;

        /// <summary>
        /// Whether inclined is enabled
        /// </summary>
        public bool IsItalic;
        /// <summary>
        /// Whether bold is enabled
        /// </summary>
        public bool IsBold;

        /// <summary>
        /// Font size
        /// </summary>
        public double FontSize;

        /// <summary>
        /// Font family
        /// </summary>
        public string FontName;

        /// <summary>
        /// Text
        /// </summary>
        public string TextContent = string.Empty;

        /// <summary>
        /// Text alignment
        /// </summary>
        public TextAlignment Align;

        /// <summary>
        /// Constructor
        /// </summary>
        public FreeTextAnnotArgs()
        {
            // Defaults: Arial at size 14, left aligned, black text, neither bold nor italic, with
            // a transparent border and fill and a solid dash.
            EventType = AnnotArgsType.AnnotFreeText;
            FontName = "Arial";
            Align = TextAlignment.Left;
            IsItalic = false;
            // DashStyles.Solid is a shared library instance, so Clone gives each copy its own
            // DashStyle.
            LineDash = DashStyles.Solid;
            LineColor = Colors.Transparent;
            BgColor = Colors.Transparent;
            FontColor = Colors.Black;
            FontSize = 14;
            IsBold = false;
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            bool bRet = true;
            // Args of another event type return false before the cast.
            if (compareArgs.EventType != AnnotArgsType.AnnotFreeText) return false;
            var args = (FreeTextAnnotArgs)compareArgs;
            // The shown text is compared through TextContent. The inherited Content field is not
            // compared, nor are AnnotIndex, PageIndex or the timestamps.
            bRet &= ClientRect == args.ClientRect;
            bRet &= LineColor == args.LineColor;
            bRet &= BgColor == args.BgColor;
            bRet &= FontColor == args.FontColor;
            bRet &= LineWidth == args.LineWidth;
            bRet &= Transparency == args.Transparency;
            bRet &= object.Equals(LineDash, args.LineDash);
            bRet &= IsItalic == args.IsItalic;
            bRet &= FontSize == args.FontSize;
            // string.Equals is ordinal and case-sensitive, so "arial" and "Arial" differ.
            bRet &= FontName.Equals(args.FontName);
            bRet &= TextContent == args.TextContent;
            bRet &= IsBold == args.IsBold;
            bRet &= Align == args.Align;
            bRet &= Locked == args.Locked;
            bRet &= Author == args.Author;
            return bRet;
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
                case AnnotAttrib.FontSize:
                    FontSize = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.FontColor:
                    FontColor = (Color)updateData;
                    break;
                case AnnotAttrib.IsBold:
                    IsBold = (bool)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    IsItalic = (bool)updateData;
                    break;
                case AnnotAttrib.FontName:
                    FontName = (string)updateData;
                    break;
                case AnnotAttrib.NoteText:
                    // For this type, note text goes into TextContent, not into Content as in
                    // CircleAnnotArgs.
                    TextContent = (string)updateData;
                    break;
                case AnnotAttrib.TextAlign:
                    Align = (TextAlignment)updateData;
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
            // Each attribute key is recorded once, including ones the switch ignores.
            if (!ChangedAttribList.Contains(attrib)) ChangedAttribList.Add(attrib);
        }

        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // A new dictionary on every call; NoteText carries TextContent, matching
            // UpdateAnnotAttrib.
            return new Dictionary<AnnotAttrib, object>()
            {
                [AnnotAttrib.Color] = LineColor,
                [AnnotAttrib.FillColor] = BgColor,
                [AnnotAttrib.Thickness] = LineWidth,
                [AnnotAttrib.Transparency] = Transparency,
                [AnnotAttrib.FontColor] = FontColor,
                [AnnotAttrib.FontSize] = FontSize,
                [AnnotAttrib.FontName] = FontName,
                [AnnotAttrib.IsItalic] = IsItalic,
                [AnnotAttrib.IsBold] = IsBold,
                [AnnotAttrib.TextAlign] = Align,
                [AnnotAttrib.NoteText] = TextContent,
                [AnnotAttrib.Locked] = Locked,
                [AnnotAttrib.Author] = Author,
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            // AnnotVisual is null, and ChangedAttribList and LineDash get their own copies, so
            // editing those on the clone doesn't alter this instance.
            var args = new FreeTextAnnotArgs()
            {
                AnnotIndex = this.AnnotIndex,
                Author = this.Author,
                Content = this.Content,
                CreateTime = this.CreateTime,
                EventType = this.EventType,
                MarkupContent = this.MarkupContent,
                PageIndex = this.PageIndex,
                UpdateTime = this.UpdateTime,
                AnnotVisual = null,
                ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList),

                ClientRect = this.ClientRect,
                Align = this.Align,
                BgColor = this.BgColor,
                FontColor = this.FontColor,
                FontName = this.FontName,
                FontSize = this.FontSize,
                IsItalic = this.IsItalic,
                IsBold = this.IsBold,
                LineColor = this.LineColor,
                LineDash = this.LineDash.Clone(),
                LineWidth = this.LineWidth,
                TextContent = this.TextContent,
                Transparency = this.Transparency,
                Locked = this.Locked
            };
            return args;
        }
    }
}
