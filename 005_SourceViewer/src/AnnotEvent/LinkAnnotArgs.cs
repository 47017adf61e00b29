using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Link annotation parameters
    /// </summary>
    public class LinkAnnotArgs : AnnotHandlerEventArgs
    {
        public Color LineColor;
        public Color BgColor;
        public double LineWidth;
        public double Transparency;
        public DashStyle LineDash;
        public LINK_TYPE LinkType = LINK_TYPE.UNKNOWN;
        public string URI = string.Empty;
        public int DestIndex = -1;

        /// <summary>
        /// Raised when the link area has been drawn; the bool tells whether the area is large enough to become a link.
        /// The host then sets LinkType, URI or DestIndex and calls InvokeLinkSaved().
        /// </summary>
        public event EventHandler<bool> LinkDrawFinished;

        /// <summary>
        /// Raised by InvokeLinkSaved(): the link tool saves the drawn area as a link annotation
        /// </summary>
        public event EventHandler LinkSaved;

        public LinkAnnotArgs()
            : base()
        {
            EventType = AnnotArgsType.AnnotLink;
            LineDash = new DashStyle();
        }

        internal void InvokeDrawFinished(object sender, bool isCreated)
        {
            LinkDrawFinished?.Invoke(sender, isCreated);
        }

        /// <summary>
        /// Saves the drawn link area with the current LinkType, URI and DestIndex
        /// </summary>
        public void InvokeLinkSaved()
        {
            LinkSaved?.Invoke(this, EventArgs.Empty);
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.AnnotLink)
            {
                return false;
            }
            LinkAnnotArgs innerCompareArgs = (LinkAnnotArgs)compareArgs;
            bool isEqual = ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && LinkType == innerCompareArgs.LinkType;
            isEqual = isEqual && URI == innerCompareArgs.URI;
            isEqual = isEqual && DestIndex == innerCompareArgs.DestIndex;
            isEqual = isEqual && Locked == innerCompareArgs.Locked;
            isEqual = isEqual && Author == innerCompareArgs.Author;
            return isEqual;
        }

        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.LinkType:
                    LinkType = (LINK_TYPE)updateData;
                    break;
                case AnnotAttrib.LinkUri:
                    URI = (string)updateData;
                    break;
                case AnnotAttrib.LinkDestIndx:
                    DestIndex = Convert.ToInt32(updateData);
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
                { AnnotAttrib.LinkType, LinkType },
                { AnnotAttrib.LinkUri, URI },
                { AnnotAttrib.LinkDestIndx, DestIndex },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            return new LinkAnnotArgs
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
                LinkType = LinkType,
                URI = URI,
                DestIndex = DestIndex,
                Locked = Locked
            };
        }
    }
}
