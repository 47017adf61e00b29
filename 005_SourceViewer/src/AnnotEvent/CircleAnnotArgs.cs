/*
 * Holds the editable state of a circle annotation and converts it to and from the attribute
 * dictionary used by edit events. UpdateAnnotAttrib applies one attribute change and records its
 * key in ChangedAttribList, and GetAnnotAttrib reads the current values back out. CheckDataEqual
 * compares two instances field by field, and Clone makes a detached copy for undo history and
 * events.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalleFen.PDFAnnotation;

#endregion

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Circle
    /// </summary>
    public class CircleAnnotArgs : AnnotHandlerEventArgs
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
            // Only the exact Colors.Transparent value means no fill. Any other color, including a
            // different fully transparent one, counts as a fill.
            get { return BgColor != Colors.Transparent; }
        }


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
        public DashStyle LineDash;

        /// <summary>
        /// Constructor
        /// </summary>
        public CircleAnnotArgs()
        {
            EventType = AnnotArgsType.AnnotCircle;
            // A fresh DashStyle, so LineDash is not null for the dash comparison and for Clone.
            LineDash = new DashStyle();
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            bool bRet = true;
            // Args of another event type return false and are never cast.
            if (compareArgs.EventType != AnnotArgsType.AnnotCircle) return false;
            var args = (CircleAnnotArgs)compareArgs;
            // Position, colors, width, opacity, dash, note text, lock state and author must all
            // match; AnnotIndex, PageIndex and the timestamps are not compared.
            bRet &= ClientRect == args.ClientRect;
            bRet &= LineColor == args.LineColor;
            bRet &= BgColor == args.BgColor;
            bRet &= LineWidth == args.LineWidth;
            bRet &= Transparency == args.Transparency;
            bRet &= CheckDashEqual(LineDash, args.LineDash);
            bRet &= Content == args.Content;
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
            // Every attribute passed in is recorded once, even one this switch ignores.
            if (!ChangedAttribList.Contains(attrib)) ChangedAttribList.Add(attrib);
        }

        /// <summary>
        /// Returns a new dictionary on each call, but LineDash is the same DashStyle object, not a
        /// copy.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            return new Dictionary<AnnotAttrib, object>()
            {
                [AnnotAttrib.LineStyle] = LineDash,
                [AnnotAttrib.Thickness] = LineWidth,
                [AnnotAttrib.FillColor] = BgColor,
                [AnnotAttrib.Color] = LineColor,
                [AnnotAttrib.Transparency] = Transparency,
                [AnnotAttrib.NoteText] = Content,
                [AnnotAttrib.Locked] = Locked,
                [AnnotAttrib.Author] = Author,
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            // AnnotVisual is left null, and ChangedAttribList and LineDash are copied, so changes
            // to the clone don't reach this instance's list or dash style.
            var args = new CircleAnnotArgs()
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
                BgColor = this.BgColor,
                LineColor = this.LineColor,
                LineDash = this.LineDash.Clone(),
                LineWidth = this.LineWidth,
                Transparency = this.Transparency,
                Locked = this.Locked
            };
            return args;
        }
    }
}
