using System.Collections.Generic;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Sound annotation parameters
    /// </summary>
    public class SoundAnnotArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// Path of the sound file
        /// </summary>
        public string SoundFilePath;

        public SoundAnnotArgs()
            : base()
        {
            EventType = AnnotArgsType.AnnotSound;
        }

        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.AnnotSound)
            {
                return false;
            }
            SoundAnnotArgs innerCompareArgs = (SoundAnnotArgs)compareArgs;
            return ClientRect == innerCompareArgs.ClientRect && Locked == innerCompareArgs.Locked && Author == innerCompareArgs.Author;
        }

        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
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
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            return new SoundAnnotArgs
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
                SoundFilePath = SoundFilePath,
                Locked = Locked
            };
        }
    }
}
