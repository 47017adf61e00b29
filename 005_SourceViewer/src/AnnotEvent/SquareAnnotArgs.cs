/*
 * Carries the settings of a rectangle annotation: outline colour, fill, line width, opacity, dash
 * pattern, note text, lock state and author. UpdateAnnotAttrib writes one attribute at a time and
 * records it in the inherited ChangedAttribList. GetAnnotAttrib reads the same eight attributes
 * back as a dictionary. CheckDataEqual decides whether two instances describe the same rectangle,
 * and Clone produces a copy detached from any drawn visual.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// 传递 矩形批注属性参数
    /// </summary>
    public class SquareAnnotArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// Stroke颜色
        /// </summary>
        public Color LineColor;

        /// <summary>
        /// 背景颜色
        /// </summary>
        public Color BgColor;

        /// <summary>
        /// 线条宽度
        /// </summary>
        public double LineWidth;

        /// <summary>
        /// 批注透明度
        /// </summary>
        public double Transparency;

        /// <summary>
        /// 标记线条样式
        /// </summary>
        public System.Windows.Media.DashStyle LineDash;

        /// <summary>
        /// 是否设置了颜色
        /// </summary>
        public bool HasBgColor
        {
            get
            {
                // Only an exact match with Colors.Transparent counts as no fill. WPF Color
                // equality also compares the RGB channels, so a fully transparent black, such as
                // an unset Color field, reports true.
                return BgColor != Colors.Transparent;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SquareAnnotArgs()
            : base()
        {
            EventType = AnnotArgsType.AnnotSquare;
            // An empty DashStyle draws a solid line. Starting with an object rather than null
            // gives Clone and the dash comparison a value on a fresh instance.
            LineDash = new DashStyle();
        }

        /// <summary>
        /// 批注是否相同
        /// </summary>
        /// <param name="compareArgs">对比的参数</param>
        /// <returns>true [bool]: 相同</returns>
        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            bool isEqual = true;

            // Arguments of another annotation kind are never equal. Testing EventType before the
            // cast makes them return false rather than reach it.
            if (compareArgs.EventType != AnnotArgsType.AnnotSquare)
            {
                return false;
            }

            SquareAnnotArgs innerCompareArgs = (SquareAnnotArgs)compareArgs;

            // The fields are joined with &&, so the first mismatch decides the result. Doubles are
            // compared exactly: a width of 1.0 and one of 1.0000001 differ.
            isEqual = isEqual && ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && LineColor == innerCompareArgs.LineColor;
            isEqual = isEqual && BgColor == innerCompareArgs.BgColor;
            isEqual = isEqual && LineWidth == innerCompareArgs.LineWidth;
            isEqual = isEqual && Transparency == innerCompareArgs.Transparency;
            isEqual = isEqual && CheckDashEqual(LineDash, innerCompareArgs.LineDash);
            isEqual = isEqual && Content == innerCompareArgs.Content;
            isEqual = isEqual && Locked == innerCompareArgs.Locked;
            isEqual = isEqual && Author == innerCompareArgs.Author;

            return isEqual;
        }

        /// <summary>
        /// 更新批注参数
        /// </summary>
        /// <param name="attrib">批注属性</param>
        /// <param name="updateData">更新数据</param>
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
                    // A null Locked value makes the unboxing cast throw, while a null string is
                    // simply stored.
                    Locked = (bool)updateData;
                    break;
                case AnnotAttrib.Author:
                    Author = (string)updateData;
                    break;
                default:
                    break;
            }

            // Every attribute passed in is recorded exactly once, including ones the switch
            // ignores, so repeated edits of the same attribute add no duplicates.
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
            // Each key matches one case of UpdateAnnotAttrib. The DashStyle placed in the
            // dictionary is the same object as LineDash, not a copy.
            return new Dictionary<AnnotAttrib, object>
            {
                { AnnotAttrib.LineStyle, LineDash },
                { AnnotAttrib.Thickness, LineWidth },
                { AnnotAttrib.FillColor, BgColor },
                { AnnotAttrib.Color, LineColor },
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
            // AnnotVisual is left null so the copy is not bound to this instance's on-screen
            // visual. The change list and dash pattern are duplicated so later edits to the copy
            // stay out of this instance.
            SquareAnnotArgs cloneData = new SquareAnnotArgs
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
                BgColor = BgColor,
                LineColor = LineColor,
                LineDash = LineDash != null ? LineDash.Clone() : null,
                LineWidth = LineWidth,
                Transparency = Transparency,
                Locked = Locked
            };

            return cloneData;
        }
    }
}
