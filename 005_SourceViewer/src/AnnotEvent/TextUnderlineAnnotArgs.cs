/*
 * Holds the editable state of an underline annotation: its colour, its transparency and the
 * underline rectangles grouped by page index. UpdateAnnotAttrib writes one attribute at a time and
 * records that attribute in ChangedAttribList. GetAnnotAttrib reads the same five attributes back
 * out as a dictionary. CheckDataEqual compares two instances field by field. Clone builds a
 * separate copy whose rectangle lists and change list can be edited without touching the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// 下划线注释的注释参数类
    /// </summary>
    public class TextUnderlineAnnotArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// Set through UpdateAnnotAttrib with AnnotAttrib.Color and reported under the same key by
        /// GetAnnotAttrib.
        /// </summary>
        public Color Color;
        public Double Transparency;
        /// <summary>
        /// Maps a page index to the rectangles underlined on that page. Clone copies each list, so
        /// a clone's rectangles can change without affecting this instance; CheckDataEqual does not
        /// look at this map.
        /// </summary>
        public Dictionary<Int32, List<System.Windows.Rect>> PagesUnderlineRectList = new Dictionary<Int32, List<System.Windows.Rect>>();
        /// <summary>
        /// 初始化
        /// </summary>
        public TextUnderlineAnnotArgs()
        {
            //生成完成所有实例变量初始化后自动调用
            this.EventType = AnnotArgsType.AnnotUnderline;
        }

        /// <summary>
        /// 比较two Args是否一样
        /// </summary>
        /// <param name="compareArgs"></param> 要比较的Args
        /// <returns></returns> 两个Args是否一样
        public override Boolean CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // Args of any other event type compare unequal before any field is read.
            if (compareArgs.EventType != AnnotArgsType.AnnotUnderline)
            {
                return false;
            }
            Boolean result = true;
            TextUnderlineAnnotArgs args = (TextUnderlineAnnotArgs)compareArgs;
            // Each comparison is folded in with &=, so all five fields are always evaluated.
            // Content and PagesUnderlineRectList take no part, so two args that differ only there
            // compare equal.
            result &= (this.ClientRect == args.ClientRect);
            result &= (this.Color == args.Color);
            result &= (this.Transparency == args.Transparency);
            result &= (this.Locked == args.Locked);
            result &= this.Author == args.Author;
            return result;
        }

        /// <summary>
        /// 更新注释属性
        /// </summary>
        /// <param name="attrib"></param> 要更新的属性
        /// <param name="updateData"></param> 要更新的数据
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, Object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    this.Color = (Color)updateData;
                    break;
                case AnnotAttrib.Transparency:
                    this.Transparency = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.NoteText:
                    this.Content = (String)updateData;
                    break;
                case AnnotAttrib.Locked:
                    this.Locked = (Boolean)updateData;
                    break;
                case AnnotAttrib.Author:
                    this.Author = (String)updateData;
                    break;
                default:
                    break;
            }
            // The attribute is recorded even when it reaches the default branch and nothing
            // changes. The Contains check keeps each attribute in the list once, so updating Color
            // twice leaves a single Color entry.
            if (!this.ChangedAttribList.Contains(attrib))
            {
                this.ChangedAttribList.Add(attrib);
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call with exactly the five attributes UpdateAnnotAttrib
        /// handles, so a caller can modify the result without affecting this instance.
        /// </summary>
        internal override Dictionary<AnnotAttrib, Object> GetAnnotAttrib()
        {
            return new Dictionary<AnnotAttrib, Object>()
            {
                {AnnotAttrib.Color,this.Color},
                {AnnotAttrib.Transparency,this.Transparency},
                {AnnotAttrib.NoteText,this.Content},
                {AnnotAttrib.Locked,this.Locked},
                {AnnotAttrib.Author,this.Author}
            };
        }


        internal override AnnotHandlerEventArgs Clone()
        {
            TextUnderlineAnnotArgs args = new TextUnderlineAnnotArgs();
            args.AnnotIndex = this.AnnotIndex;
            args.Author = this.Author;
            args.Content = this.Content;
            args.CreateTime = this.CreateTime;
            args.EventType = this.EventType;
            args.MarkupContent = this.MarkupContent;
            args.PageIndex = this.PageIndex;
            args.UpdateTime = this.UpdateTime;
            // The visual is not shared with the copy. The change list is copied into a new list so
            // later updates on the clone are recorded separately.
            args.AnnotVisual = null;
            args.ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList);
            args.ClientRect = this.ClientRect;
            args.Color = this.Color;
            // When the source map is null, the clone keeps the empty map from its field
            // initializer instead of null. Rect is a struct, so the copied lists hold independent
            // rectangle values.
            if (this.PagesUnderlineRectList != null)
            {
                args.PagesUnderlineRectList = new Dictionary<int, List<Rect>>();
                foreach (int key in this.PagesUnderlineRectList.Keys)
                {
                    List<Rect> value = PagesUnderlineRectList[key];
                    args.PagesUnderlineRectList[key] = new List<Rect>(value);
                }
            }
            args.Transparency = this.Transparency;
            args.Locked = this.Locked;
            return args;
        }
    }
}
