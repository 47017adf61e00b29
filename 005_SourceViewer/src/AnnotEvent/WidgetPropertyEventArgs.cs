/*
 * Carries the editable properties of a PDF form widget between the viewer and its annotation
 * handlers, for signature fields and for text fields. Each class fixes its event and widget type
 * in its constructor. UpdateAnnotAttrib takes one property change at a time: it casts the untyped
 * value into a field and records the attribute key once in ChangedAttribList. Clone duplicates an
 * instance and CheckDataEqual compares two of them. Clones drop the live AnnotVisual, so only an
 * attached instance can reach the page widget, and the signature class forwards text, image or ink
 * appearance updates to the CPDFSignatureWidget behind that visual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Property snapshot for a signature field: besides the shared widget values it holds font
    /// settings and can redraw the signature appearance through the attached visual.
    /// </summary>
    public class WidgetSignArgs : WidgetArgs
    {
        public double FontSize;

        public string FontName;

        public bool IsItalic;

        public bool IsBold;

        public CPDFSignatureWidget Sign { get; internal set; }

        /// <summary>
        /// Both identifiers are fixed here, so CheckDataEqual, which rejects any args whose
        /// EventType is not WidgetViewForm, accepts instances built with this constructor.
        /// </summary>
        public WidgetSignArgs()
        {
            EventType = AnnotArgsType.WidgetViewForm;
            WidgetType = C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS;
        }

        /// <summary>
        /// Copies every property field by assignment and gives the clone its own ChangedAttribList,
        /// so later updates on either instance do not show up in the other's list. AnnotVisual is
        /// left null, which makes the UpdateApWith methods return false on a clone.
        /// </summary>
        internal override AnnotHandlerEventArgs Clone()
        {
            return new WidgetSignArgs()
            {
                AnnotIndex = AnnotIndex,
                Author = Author,
                Content = Content,
                CreateTime = CreateTime,
                EventType = EventType,
                MarkupContent = MarkupContent,
                PageIndex = PageIndex,
                UpdateTime = UpdateTime,
                AnnotVisual = null,//no clone
                ChangedAttribList = new List<AnnotAttrib>(ChangedAttribList),
                ClientRect = ClientRect,
                BorderStyle = BorderStyle,
                LineWidth = LineWidth,
                IsItalic = IsItalic,
                IsBold = IsBold,
                FontSize = FontSize,
                FontName = FontName,
                FieldName = FieldName,
                FontColor = FontColor,
                BgColor = BgColor,
                LineColor = LineColor,
                Locked = Locked,
                ReadOnly = ReadOnly,
                FormField = this.FormField
            };
        }

        /// <summary>
        /// Applies one attribute change from an untyped value, which must already have the field's
        /// runtime type, e.g. a boxed Color for Color or FillColor and a boxed bool for IsBold. A
        /// wrong type makes the unboxing cast throw InvalidCastException, and null passed for a
        /// Color or bool attribute throws NullReferenceException.
        /// </summary>
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    LineColor = (System.Windows.Media.Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    BgColor = (System.Windows.Media.Color)updateData;
                    break;
                case AnnotAttrib.FontColor:
                    FontColor = (System.Windows.Media.Color)updateData;
                    break;
                case AnnotAttrib.FieldName:
                    FieldName = (string)updateData;
                    break;
                case AnnotAttrib.FontName:
                    FontName = (string)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    // FontSize accepts any value whose ToString parses as a double, so a boxed 12
                    // and the string "12.5" both work. Null leaves the size unchanged, while text
                    // that fails to parse sets FontSize to 0, because TryParse always writes its
                    // out argument.
                    if (updateData != null)
                    {
                        double.TryParse(updateData.ToString(), out FontSize);
                    }
                    break;
                case AnnotAttrib.IsBold:
                    IsBold = (bool)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    IsItalic = (bool)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    BorderStyle = (C_BORDER_STYLE)updateData;
                    break;
                case AnnotAttrib.Locked:
                    Locked = (bool)updateData;
                    break;
                case AnnotAttrib.ReadOnly:
                    ReadOnly = (bool)updateData;
                    break;
                case AnnotAttrib.FormField:
                    FormField = (FormField)updateData;
                    break;
                case AnnotAttrib.Author:
                    Author = (string)updateData;
                    break;
                // Attributes not listed change no field but are still recorded below.
                default:
                    break;
            }

            // The list holds each attribute at most once, in first-change order; updating Color
            // twice leaves one entry while LineColor holds the last value.
            if (!ChangedAttribList.Contains(attrib))
            {
                ChangedAttribList.Add(attrib);
            }
        }

        /// <summary>
        /// Reports whether two args describe the same widget properties. Only the listed style,
        /// font, state and field values are compared, so args with different PageIndex, AnnotIndex,
        /// Content or timestamps can still be equal.
        /// </summary>
        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // A text-box args shares the WidgetViewForm event type, so the type test is what
            // rejects it here; a null argument throws on the EventType access.
            if (compareArgs.EventType != AnnotArgsType.WidgetViewForm || (!(compareArgs is WidgetSignArgs)))
            {
                return false;
            }

            bool ret = true;
            var compare = (WidgetSignArgs)compareArgs;

            // FontSize and LineWidth use exact floating-point equality and the string fields
            // compare by content; evaluation stops at the first mismatch.
            ret = ret && ClientRect == compare.ClientRect && LineColor == compare.LineColor
                && BgColor == compare.BgColor && FontColor == compare.FontColor
                && IsBold == compare.IsBold && FontName == compare.FontName
                && IsItalic == compare.IsItalic && FontSize == compare.FontSize && LineWidth == compare.LineWidth
                && BorderStyle == compare.BorderStyle
                && FieldName == compare.FieldName && Locked == compare.Locked && ReadOnly == compare.ReadOnly
                && FormField == compare.FormField && Author == compare.Author;

            return ret;
        }

        /// <summary>
        /// 签名文本
        /// </summary>
        /// <param name="text">签名文本</param>
        /// <param name="fontName">字体</param>
        /// <param name="color">颜色</param>
        /// <param name="rotation">旋转角度</param>
        public bool UpdateApWithText(string text, string fontName, System.Windows.Media.Color color, int rotation)
        {
            // Works only on an instance still attached to a visual whose core is a signature
            // widget. The WPF color is passed in its hex string form, such as #FFFF0000, and the
            // widget's result is returned without the UpdateAp call that the image and ink
            // variants make.
            if(AnnotVisual != null && AnnotVisual.AnnotCore is CPDFSignatureWidget) 
            {
                var annot = (CPDFSignatureWidget)AnnotVisual.AnnotCore;
                return annot.UpdateApWithText(text, fontName, color.ToString(), rotation);
            }
            return false;
        }

        /// <summary>
        /// 签名图片
        /// </summary>
        /// <param name="imageData">签名图片二进制数据</param>
        /// <param name="imageWidth">签名图片宽度</param>
        /// <param name="imageHeight">签名图片高度</param>
        /// <param name="scaleType">缩放方式</param>
        /// <param name="rotation">旋转角度</param>
        public bool UpdateApWithImage(byte[] imageData, int imageWidth, int imageHeight, C_Scale_Type scaleType, int rotation)
        {
            // Returns false without touching the widget when no signature visual is attached.
            if (AnnotVisual != null && AnnotVisual.AnnotCore is CPDFSignatureWidget)
            {
                var widget = (CPDFSignatureWidget)AnnotVisual.AnnotCore;

                var ret = widget.UpdateApWithImage(imageData, imageWidth, imageHeight, scaleType, rotation);
                if (ret)
                {
                    // The appearance is regenerated only after the image was accepted; on false,
                    // UpdateAp is not called.
                    widget.UpdateAp();
                }
                return ret;
            }
            return false;
        }

        /// <summary>
        /// 签名笔迹
        /// </summary>
        /// <param name="inkPath">笔迹点集合</param>
        /// <param name="color">笔迹颜色</param>
        /// <param name="rotation">旋转角度</param>
        public bool UpdateApWithInk(List<List<CPoint>> inkPath, string color, int rotation)
        {
            if (AnnotVisual != null && AnnotVisual.AnnotCore is CPDFSignatureWidget)
            {
                var widget = (CPDFSignatureWidget)AnnotVisual.AnnotCore;
                // Each inner list is one stroke of points. The color goes through as the given
                // string, unlike the text variant, which converts a WPF Color.
                var ret = widget.UpdateApWithInk(inkPath, color, rotation);
                if (ret)
                {
                    widget.UpdateAp();
                }
                return ret;
            }
            return false;
        }
    }


    /// <summary>
    /// Property snapshot for a single text field, adding text content, alignment, multi-line and
    /// password flags to the shared widget values.
    /// </summary>
    public class WidgetTextBoxArgs : WidgetArgs
    {
        /// <summary>
        /// Starts empty rather than null; a Text update carrying null replaces it with null.
        /// </summary>
        public string Text = string.Empty;

        public double FontSize;

        public bool IsMultiLine;

        public bool IsPassword;

        public bool IsItalic;

        public bool IsBold;

        public C_TEXT_ALIGNMENT Alignment;

        public string FontName = string.Empty;

        public WidgetTextBoxArgs()
        {
            EventType = AnnotArgsType.WidgetViewForm;
            WidgetType = C_WIDGET_TYPE.WIDGET_TEXTFIELD;
        }

        /// <summary>
        /// Follows the same copying rules as the signature clone, plus the text-specific fields.
        /// </summary>
        internal override AnnotHandlerEventArgs Clone()
        {
            return new WidgetTextBoxArgs()
            {
                AnnotIndex = AnnotIndex,
                Author = Author,
                Content = Content,
                CreateTime = CreateTime,
                EventType = EventType,
                MarkupContent = MarkupContent,
                PageIndex = PageIndex,
                UpdateTime = UpdateTime,
                AnnotVisual = null,//no clone
                ChangedAttribList = new List<AnnotAttrib>(ChangedAttribList),
                ClientRect = ClientRect,
                BorderStyle = BorderStyle,
                LineWidth = LineWidth,
                IsItalic = IsItalic,
                IsBold = IsBold,
                FontSize = FontSize,
                FontName = FontName,
                FieldName = FieldName,
                FontColor = FontColor,
                BgColor = BgColor,
                LineColor = LineColor,
                Text = Text,
                IsMultiLine = IsMultiLine,
                IsPassword = IsPassword,
                Alignment = Alignment,
                Locked = Locked,
                ReadOnly = ReadOnly,
                FormField = this.FormField
            };
        }

        /// <summary>
        /// Handles the shared keys like the signature version, plus TextAlign (a boxed
        /// C_TEXT_ALIGNMENT), IsMutilLine and Text. No key here sets IsPassword, so that flag
        /// changes only through direct field assignment.
        /// </summary>
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    LineColor = (System.Windows.Media.Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    BgColor = (System.Windows.Media.Color)updateData;
                    break;
                case AnnotAttrib.FontColor:
                    FontColor = (System.Windows.Media.Color)updateData;
                    break;
                case AnnotAttrib.FieldName:
                    FieldName = (string)updateData;
                    break;
                case AnnotAttrib.FontName:
                    FontName = (string)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    if (updateData != null)
                    {
                        // Uses the same parsing rule as the signature args: "9" gives 9,
                        // unparsable text gives 0, and null is ignored.
                        double.TryParse(updateData.ToString(), out FontSize);
                    }
                    break;
                case AnnotAttrib.IsBold:
                    IsBold = (bool)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    IsItalic = (bool)updateData;
                    break;
                case AnnotAttrib.TextAlign:
                    Alignment = (C_TEXT_ALIGNMENT)updateData;
                    break;
                case AnnotAttrib.IsMutilLine:
                    IsMultiLine = (bool)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    BorderStyle = (C_BORDER_STYLE)updateData;
                    break;
                case AnnotAttrib.Text:
                    Text = (string)updateData;
                    break;
                case AnnotAttrib.Locked:
                    Locked = (bool)updateData;
                    break;
                case AnnotAttrib.ReadOnly:
                    ReadOnly = (bool)updateData;
                    break;
                case AnnotAttrib.FormField:
                    FormField = (FormField)updateData;
                    break;
                case AnnotAttrib.Author:
                    Author = (string)updateData;
                    break;
                default:
                    break;
            }

            // Each key is recorded once, even for keys that fell through to the default case.
            if (!ChangedAttribList.Contains(attrib))
            {
                ChangedAttribList.Add(attrib);
            }
        }

        /// <summary>
        /// Compares the same shared fields as the signature version plus the text-specific ones;
        /// Text compares case-sensitively, so "a" and "A" make the args unequal.
        /// </summary>
        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // WidgetSignArgs shares this event type, so the type test is what keeps signature args
            // out.
            if (compareArgs.EventType != AnnotArgsType.WidgetViewForm || (!(compareArgs is WidgetTextBoxArgs)))
            {
                return false;
            }

            bool ret = true;
            var compare = (WidgetTextBoxArgs)compareArgs;

            ret = ret && ClientRect == compare.ClientRect && LineColor == compare.LineColor
                && BgColor == compare.BgColor && FontColor == compare.FontColor
                && IsBold == compare.IsBold && FontName == compare.FontName
                && IsItalic == compare.IsItalic && FontSize == compare.FontSize && LineWidth == compare.LineWidth
                && BorderStyle == compare.BorderStyle
                && FieldName == compare.FieldName && Alignment == compare.Alignment && IsMultiLine == compare.IsMultiLine
                && IsPassword == compare.IsPassword && Text == compare.Text && Locked == compare.Locked && ReadOnly == compare.ReadOnly
                && FormField == compare.FormField && Author == compare.Author;

            return ret;
        }
    }
}
