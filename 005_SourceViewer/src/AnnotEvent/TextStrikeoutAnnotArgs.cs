/*
 * Carries a strikeout annotation's colour, opacity, note text, lock state and author, together
 * with the struck-through rectangles stored per page key. Single attribute edits arrive through
 * UpdateAnnotAttrib, which also adds them to ChangedAttribList, and GetAnnotAttrib returns the
 * editable values. CheckDataEqual compares two strikeouts, and Clone yields an instance that owns
 * its own change list and rectangle lists.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// 传递 删除线批注属性参数
    /// </summary>
    public class TextStrikeoutAnnotArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// 颜色
        /// </summary>
        public Color Color;

        /// <summary>
        /// 透明度
        /// </summary>
        public double Transparency;

        /// <summary>
        /// 多个页面删除线矩形列表
        /// </summary>
        public Dictionary<int, List<Rect>> PagesStrikeoutRectList = new Dictionary<int, List<Rect>>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public TextStrikeoutAnnotArgs()
            : base()
        {
            EventType = AnnotArgsType.AnnotStrikeout;
        }

        /// <summary>
        /// 批注是否相同
        /// </summary>
        /// <param name="compareArgs">对比的参数</param>
        /// <returns>true [bool]: 相同</returns>
        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            bool isEqual = true;

            // Mismatched annotation kinds fail here and never reach the cast.
            if (compareArgs.EventType != AnnotArgsType.AnnotStrikeout)
            {
                return false;
            }

            TextStrikeoutAnnotArgs innerCompareArgs = (TextStrikeoutAnnotArgs)compareArgs;

            // The comparison covers the rectangle, colour, opacity, lock state and author only.
            // Strikeout rectangles and note text in Content are left out, so differences there do
            // not make the result false.
            isEqual = isEqual && ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && Color == innerCompareArgs.Color;
            isEqual = isEqual && Transparency == innerCompareArgs.Transparency;
            isEqual = isEqual && Locked == innerCompareArgs.Locked;
            isEqual = isEqual && Author == innerCompareArgs.Author;
            return isEqual;
        }

        /// <summary>
        /// 批注属性参数
        /// </summary>
        /// <param name="attrib">注释参数</param>
        /// <param name="updateData">更新数据</param>
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    Color = (Color)updateData;
                    break;
                case AnnotAttrib.Transparency:
                    Transparency = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.NoteText:
                    // As in the other text markup arguments, the note goes to the inherited
                    // Content.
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
            // A touched attribute is appended once, even when the switch had no case for it.
            if (!ChangedAttribList.Contains(attrib))
            {
                ChangedAttribList.Add(attrib);
            }
        }

        /// <summary>
        /// 获取批注参数
        /// </summary>
        /// <returns></returns>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // The dictionary matches the five switch cases, and PagesStrikeoutRectList is not part
            // of it.
            return new Dictionary<AnnotAttrib, object>
            {
                { AnnotAttrib.Color, Color },
                { AnnotAttrib.Transparency, Transparency },
                { AnnotAttrib.NoteText, Content },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        /// <summary>
        /// 克隆函数
        /// </summary>
        /// <returns></returns>
        internal override AnnotHandlerEventArgs Clone()
        {
            // AnnotVisual is left null and ChangedAttribList is rebuilt as a new list for the
            // copy.
            TextStrikeoutAnnotArgs cloneData = new TextStrikeoutAnnotArgs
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
                Color = Color
            };

            // When the source dictionary is null, the clone's initializer-made empty dictionary
            // stays. Otherwise each page's list is rebuilt, and since Rect values are copied,
            // changes to one instance's rectangles do not show in the other.
            if (PagesStrikeoutRectList != null)
            {
                cloneData.PagesStrikeoutRectList = new Dictionary<int, List<Rect>>();
                foreach (int page in PagesStrikeoutRectList.Keys)
                {
                    List<Rect> rcs = PagesStrikeoutRectList[page];
                    cloneData.PagesStrikeoutRectList[page] = new List<Rect>(rcs);
                }
            }
            cloneData.Transparency = Transparency;
            cloneData.Locked = Locked;
            return cloneData;
        }
    }
}
