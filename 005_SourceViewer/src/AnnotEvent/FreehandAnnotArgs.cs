/*
 * Holds an ink annotation: color, width, opacity and the recorded strokes, kept as a list of point
 * lists. When pasted, AddPasteOffset moves the bounding rectangle, keeps it on the page and shifts
 * every stroke point by the offset actually applied, so the rectangle and strokes stay together.
 * The other members follow the same attribute update, read-out, comparison and cloning scheme as
 * the other annotation args.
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
    /// Ink
    /// </summary>
    public class FreehandAnnotArgs : AnnotHandlerEventArgs
    {

        /// <summary>
        /// Ink stroke color
        /// </summary>
        public Color InkColor;
        public double LineWidth;
        public double Transparency;
        /// <summary>
        /// Each inner list is one stroke; the field starts empty rather than null.
        /// </summary>
        public List<List<Point>> RawPointList = new List<List<Point>>();
        public bool IsSaveAsStamp;

        /// <summary>
        /// Constructor
        /// </summary>
        public FreehandAnnotArgs()
        {
            EventType = AnnotArgsType.AnnotFreehand;
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // Args of another event type return false before the cast.
            if (compareArgs.EventType != AnnotArgsType.AnnotFreehand) return false;
            var args = (FreehandAnnotArgs)compareArgs;
            var bRet = true;
            bRet &= ClientRect == args.ClientRect;
            bRet &= InkColor == args.InkColor;
            bRet &= LineWidth == args.LineWidth;
            bRet &= Transparency == args.Transparency;
            bRet &= Content == args.Content;
            bRet &= Locked == args.Locked;
            bRet &= Author == args.Author;
            // Strokes are compared only by their count and by the number of points in each stroke,
            // not by coordinates. An empty RawPointList never counts as equal, even against
            // another empty one.
            if (RawPointList.Count > 0 && RawPointList.Count == args.RawPointList.Count)
            {
                for (int i = 0; i < RawPointList.Count; i++)
                {
                    if (RawPointList[i].Count != args.RawPointList[i].Count)
                    {
                        bRet = false;
                        break;
                    }
                }
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }

        internal override void AddPasteOffset(int offsetX, int offsetY, Size pageSize)
        {
            // The original rectangle is kept so the offset can be recomputed after clamping.
            var oldRect = ClientRect;
            this.ClientRect.X += offsetX;
            this.ClientRect.Y += offsetY;
            // Each clamp recomputes the offset from the rectangle's real movement. Example: X = 10
            // with offsetX -25 gives -15, so X becomes 0 and offsetX becomes (int)-10 = -10.
            if (ClientRect.Left < 0)
            {
                this.ClientRect.X = 0;
                offsetX = (int)-oldRect.X;
            }
            if (ClientRect.Top < 0)
            {
                this.ClientRect.Y = 0;
                offsetY = (int)-oldRect.Y;
            }
            // Example on a 600-wide page: X = 580, width 50 and offsetX 25 give Right 655, so X
            // becomes 600 - 50 = 550 and offsetX becomes -30. A rectangle wider than the page is
            // set to X = 0.
            if (ClientRect.Right > pageSize.Width)
            {
                this.ClientRect.X = pageSize.Width - Math.Min(ClientRect.Width, pageSize.Width);
                offsetX = (int)(this.ClientRect.X - oldRect.X);
            }
            // Same clamp for the bottom edge. Right and bottom run after left and top, so they win
            // when both apply.
            if (ClientRect.Bottom > pageSize.Height)
            {
                this.ClientRect.Y = pageSize.Height - Math.Min(ClientRect.Height, pageSize.Height);
                offsetY = (int)(this.ClientRect.Y - oldRect.Y);
            }
            // Points are copied into new lists instead of edited in place, so stroke lists shared
            // with a clone keep their old coordinates. The offsets were cast to int, so after a
            // clamp from X = 10.6 the rectangle moves 10.6 but the points move 10.
            var tempRawPointList = new List<List<Point>>();
            foreach (var item in this.RawPointList)
            {
                var newItemList = new List<Point>();
                tempRawPointList.Add(newItemList);
                foreach (var p in item)
                {
                    newItemList.Add(new Point(p.X + offsetX, p.Y + offsetY));
                }
            }
            this.RawPointList = tempRawPointList;
        }

        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    InkColor = (Color)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.Transparency:
                    Transparency = Convert.ToDouble(updateData);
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
            // Each attribute key is recorded once, including ones the switch ignores.
            if (!ChangedAttribList.Contains(attrib)) ChangedAttribList.Add(attrib);
        }

        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            return new Dictionary<AnnotAttrib, object>()
            {
                [AnnotAttrib.Color] = InkColor,
                [AnnotAttrib.Thickness] = LineWidth,
                [AnnotAttrib.Transparency] = Transparency,
                [AnnotAttrib.NoteText] = Content,
                [AnnotAttrib.Locked] = Locked,
                [AnnotAttrib.Author] = Author,
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            // The outer stroke list is new, but the inner point lists are shared with this
            // instance. AddPasteOffset replaces them rather than editing them, so pasting a clone
            // does not move this instance's points.
            var args = new FreehandAnnotArgs()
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
                InkColor = this.InkColor,
                LineWidth = this.LineWidth,
                RawPointList = new List<List<Point>>(this.RawPointList),
                Transparency = this.Transparency,
                Locked = this.Locked
            };
            return args;
        }
    }
}
