/*
 * Defines the property sets for form widgets on top of a shared base: combo box, list box, push
 * button, check box and radio button. The base holds border colour, fill colour, border style,
 * line width, font colour and field name. Each subclass constructor fixes EventType to
 * WidgetViewForm and sets its own WidgetType. Every subclass overrides three methods the same way.
 * UpdateAnnotAttrib writes one attribute chosen by AnnotAttrib and records it in
 * ChangedAttribList. Clone copies the fields into a fresh instance with new collections and no
 * visual. CheckDataEqual requires the same subclass, then compares fields, treating list and
 * dictionary contents as unordered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Ink;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Shared widget fields. The class declares no Clone, UpdateAnnotAttrib or CheckDataEqual of
    /// its own, so each subclass below must copy, update and compare these fields itself.
    /// </summary>
    public class WidgetArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// Only code inside this assembly can assign this. Each subclass sets it in its
        /// constructor, and the Clone methods rely on that rather than copying it.
        /// </summary>
        public C_WIDGET_TYPE WidgetType { get; internal set; }

        /// <summary>
        /// In every subclass, AnnotAttrib.Color updates LineColor and AnnotAttrib.FillColor updates
        /// BgColor. Both start transparent until such an update arrives.
        /// </summary>
        public Color LineColor = Colors.Transparent;
        public Color BgColor = Colors.Transparent;
        public C_BORDER_STYLE BorderStyle;
        public Double LineWidth;
        public Color FontColor;
        /// <summary>
        /// Starts as an empty string rather than null. It changes only when an
        /// AnnotAttrib.FieldName update supplies a new value.
        /// </summary>
        public String FieldName = String.Empty;
    }

    /// <summary>
    /// Property set for a combo box widget. It has font settings, option entries and the indices of
    /// the chosen entries.
    /// </summary>
    public class WidgetComboBoxArgs : WidgetArgs
    {
        public Double FontSize;
        public String FontName;
        public Boolean IsItalic;
        public Boolean IsBold;

        /// <summary>
        /// Option entries as string pairs. UpdateAnnotAttrib stores the caller's dictionary object
        /// itself, so later changes the caller makes to that dictionary show up here.
        /// </summary>
        public Dictionary<String, String> ListOptions;
        /// <summary>
        /// Indices of the chosen entries, set through AnnotAttrib.DefaultChoice. CheckDataEqual
        /// compares them without regard to order.
        /// </summary>
        public List<Int32> SelectedIndexList;

        /// <summary>
        /// Both collections start empty, so Clone can copy them on a freshly constructed instance.
        /// </summary>
        public WidgetComboBoxArgs()
        {
            this.EventType = AnnotArgsType.WidgetViewForm;
            this.WidgetType = C_WIDGET_TYPE.WIDGET_COMBOBOX;
            this.ListOptions = new Dictionary<String, String>();
            this.SelectedIndexList = new List<Int32>();
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            // The constructor already sets WidgetType and fresh collections. The assignments below
            // then replace every field that matters with the source's values.
            WidgetComboBoxArgs args = new WidgetComboBoxArgs();
            args.AnnotIndex = this.AnnotIndex;
            args.Author = this.Author;
            args.Content = this.Content;
            args.CreateTime = this.CreateTime;
            args.EventType = this.EventType;
            args.MarkupContent = this.MarkupContent;
            args.PageIndex = this.PageIndex;
            args.UpdateTime = this.UpdateTime;
            // The visual is cleared rather than shared. The change list is copied so updates made
            // on the clone are tracked apart from the source.
            args.AnnotVisual = null;
            args.ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList);
            args.ClientRect = this.ClientRect;
            args.BorderStyle = this.BorderStyle;
            args.LineWidth = this.LineWidth;
            // The collections are copied with their constructors, so the clone can add or remove
            // entries independently. This requires ListOptions and SelectedIndexList to be
            // non-null. The constructor ensures that, but UpdateAnnotAttrib stores whatever
            // reference it receives.
            args.ListOptions = new Dictionary<string, string>(this.ListOptions);
            args.IsItalic = this.IsItalic;
            args.IsBold = this.IsBold;
            args.FontSize = this.FontSize;
            args.FontName = this.FontName;
            args.FieldName = this.FieldName;
            args.FontColor = this.FontColor;
            args.BgColor = this.BgColor;
            args.LineColor = this.LineColor;
            args.SelectedIndexList = new List<int>(this.SelectedIndexList);
            args.Locked = this.Locked;
            args.ReadOnly = this.ReadOnly;
            // FormField is assigned as is, not copied.
            args.FormField = this.FormField;

            return args;
        }

        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, Object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    // The direct casts in this switch throw when updateData has a different type.
                    // A null unboxed into Boolean or Color also throws.
                    this.LineColor = (Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    this.BgColor = (Color)updateData;
                    break;
                case AnnotAttrib.FontColor:
                    this.FontColor = (Color)updateData;
                    break;
                case AnnotAttrib.FieldName:
                    this.FieldName = (String)updateData;
                    break;
                case AnnotAttrib.FontName:
                    this.FontName = (String)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    // A null update leaves FontSize unchanged. Otherwise the value is parsed from
                    // its string form, and TryParse writes 0 when parsing fails. For example,
                    // "12.5" gives 12.5, but "abc" resets FontSize to 0.
                    if (updateData != null)
                    {
                        Double.TryParse(updateData.ToString(), out FontSize);
                    }
                    break;
                case AnnotAttrib.IsBold:
                    this.IsBold = (Boolean)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    this.IsItalic = (Boolean)updateData;
                    break;
                case AnnotAttrib.ListOptions:
                    // Keeps the passed dictionary object itself, not a copy.
                    this.ListOptions = (Dictionary<String, String>)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    this.LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    this.BorderStyle = (C_BORDER_STYLE)updateData;
                    break;
                case AnnotAttrib.Locked:
                    this.Locked = (Boolean)updateData;
                    break;
                case AnnotAttrib.ReadOnly:
                    this.ReadOnly = (Boolean)updateData;
                    break;
                case AnnotAttrib.FormField:
                    this.FormField = (FormField)updateData;
                    break;
                case AnnotAttrib.DefaultChoice:
                    // DefaultChoice replaces the whole selection list with the passed list object.
                    this.SelectedIndexList = (List<Int32>)updateData;
                    break;
                case AnnotAttrib.Author:
                    this.Author = (String)updateData;
                    break;
                default:
                    break;
            }
            // Recorded once per attribute, even for an attribute that reaches the default branch
            // and changes nothing.
            if (!this.ChangedAttribList.Contains(attrib))
            {
                this.ChangedAttribList.Add(attrib);
            }
        }

        public override Boolean CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // Both the event type and the runtime class must match. A list box args with identical
            // field values still compares unequal to a combo box args.
            if (compareArgs.EventType != AnnotArgsType.WidgetViewForm || compareArgs is WidgetComboBoxArgs == false)
            {
                return false;
            }
            Boolean result = true;
            WidgetComboBoxArgs args = (WidgetComboBoxArgs)compareArgs;
            // All scalar fields are folded in with &=, so every one is evaluated. FontSize and
            // LineWidth must match exactly as doubles. Content is not compared.
            result &= (this.ClientRect == args.ClientRect);
            result &= (this.LineColor == args.LineColor);
            result &= (this.BgColor == args.BgColor);
            result &= (this.FontColor == args.FontColor);
            result &= (this.IsBold == args.IsBold);
            result &= (this.FontName == args.FontName);
            result &= (this.IsItalic == args.IsItalic);
            result &= (this.FontSize == args.FontSize);
            result &= (this.LineWidth == args.LineWidth);
            result &= (this.BorderStyle == args.BorderStyle);
            result &= (this.FieldName == args.FieldName);
            result &= (this.Locked == args.Locked);
            result &= (this.ReadOnly == args.ReadOnly);
            result &= (this.FormField == args.FormField);
            result &= (this.Author == args.Author);
            // Selections count as equal when both lists have the same length and each index here
            // also appears in the other. For example, [2, 0] matches [0, 2]. Since only
            // containment is tested, [1, 1] also matches [1, 2].
            if (this.SelectedIndexList != null && args.SelectedIndexList != null && this.SelectedIndexList.Count == args.SelectedIndexList.Count)
            {
                foreach (int index in this.SelectedIndexList)
                {
                    if (args.SelectedIndexList.Contains(index) == false)
                    {
                        result = false;
                        break;
                    }
                }
            }
            else if (this.SelectedIndexList != null || args.SelectedIndexList != null)
            {
                result = false;
            }
            // Options count as equal when the counts match and each key maps to the same string in
            // both, regardless of insertion order. Two null dictionaries also count as equal.
            if (this.ListOptions != null && args.ListOptions != null && this.ListOptions.Count == args.ListOptions.Count)
            {
                foreach (String key in this.ListOptions.Keys)
                {
                    if (args.ListOptions.ContainsKey(key) == false || args.ListOptions[key] != this.ListOptions[key])
                    {
                        result = false;
                        break;
                    }
                }
            }
            else if (this.ListOptions != null || args.ListOptions != null)
            {
                result = false;
            }
            return result;
        }
    }

    /// <summary>
    /// Property set for a list box widget. Its fields, cloning, updates and comparison mirror the
    /// combo box args; only the WidgetType and the accepted runtime class differ.
    /// </summary>
    public class WidgetListBoxArgs : WidgetArgs
    {
        public Double FontSize;
        public String FontName;
        public Boolean IsItalic;
        public Boolean IsBold;

        public Dictionary<String, String> ListOptions;
        public List<Int32> SelectedIndexList;

        /// <summary>
        /// Both collections start empty, so Clone can copy them on a freshly constructed instance.
        /// </summary>
        public WidgetListBoxArgs()
        {
            this.EventType = AnnotArgsType.WidgetViewForm;
            this.WidgetType = C_WIDGET_TYPE.WIDGET_LISTBOX;
            this.ListOptions = new Dictionary<String, String>();
            this.SelectedIndexList = new List<Int32>();
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            WidgetListBoxArgs args = new WidgetListBoxArgs();
            args.AnnotIndex = this.AnnotIndex;
            args.Author = this.Author;
            args.Content = this.Content;
            args.CreateTime = this.CreateTime;
            args.EventType = this.EventType;
            args.MarkupContent = this.MarkupContent;
            args.PageIndex = this.PageIndex;
            args.UpdateTime = this.UpdateTime;
            args.AnnotVisual = null;
            args.ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList);
            args.ClientRect = this.ClientRect;
            args.BorderStyle = this.BorderStyle;
            args.LineWidth = this.LineWidth;
            // The option and selection collections are copied into new ones. Both must be non-null
            // at this point, because UpdateAnnotAttrib can replace them with any reference.
            args.ListOptions = new Dictionary<string, string>(this.ListOptions);
            args.IsItalic = this.IsItalic;
            args.IsBold = this.IsBold;
            args.FontSize = this.FontSize;
            args.FontName = this.FontName;
            args.FieldName = this.FieldName;
            args.FontColor = this.FontColor;
            args.BgColor = this.BgColor;
            args.LineColor = this.LineColor;
            args.SelectedIndexList = new List<int>(this.SelectedIndexList);
            args.Locked = this.Locked;
            args.ReadOnly = this.ReadOnly;
            // FormField is assigned as is, not copied.
            args.FormField = this.FormField;

            return args;
        }

        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, Object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    this.LineColor = (Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    this.BgColor = (Color)updateData;
                    break;
                case AnnotAttrib.FontColor:
                    this.FontColor = (Color)updateData;
                    break;
                case AnnotAttrib.FieldName:
                    this.FieldName = (String)updateData;
                    break;
                case AnnotAttrib.FontName:
                    this.FontName = (String)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    if (updateData != null)
                    {
                        // TryParse stores 0 when the text does not parse. A null update skips
                        // parsing and keeps the current size.
                        Double.TryParse(updateData.ToString(), out FontSize);
                    }
                    break;
                case AnnotAttrib.IsBold:
                    this.IsBold = (Boolean)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    this.IsItalic = (Boolean)updateData;
                    break;
                case AnnotAttrib.ListOptions:
                    // Keeps the passed dictionary object itself, not a copy.
                    this.ListOptions = (Dictionary<String, String>)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    this.LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    this.BorderStyle = (C_BORDER_STYLE)updateData;
                    break;
                case AnnotAttrib.Locked:
                    this.Locked = (Boolean)updateData;
                    break;
                case AnnotAttrib.ReadOnly:
                    this.ReadOnly = (Boolean)updateData;
                    break;
                case AnnotAttrib.FormField:
                    this.FormField = (FormField)updateData;
                    break;
                case AnnotAttrib.DefaultChoice:
                    this.SelectedIndexList = (List<Int32>)updateData;
                    break;
                case AnnotAttrib.Author:
                    this.Author = (String)updateData;
                    break;
                default:
                    break;
            }
            // Recorded once per attribute, even for an attribute that reaches the default branch.
            if (!this.ChangedAttribList.Contains(attrib))
            {
                this.ChangedAttribList.Add(attrib);
            }
        }

        public override Boolean CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // A combo box args never equals a list box args, even with identical field values,
            // because the runtime class is checked.
            if (compareArgs.EventType != AnnotArgsType.WidgetViewForm || compareArgs is WidgetListBoxArgs == false)
            {
                return false;
            }
            Boolean result = true;
            WidgetListBoxArgs args = (WidgetListBoxArgs)compareArgs;
            result &= (this.ClientRect == args.ClientRect);
            result &= (this.LineColor == args.LineColor);
            result &= (this.BgColor == args.BgColor);
            result &= (this.FontColor == args.FontColor);
            result &= (this.IsBold == args.IsBold);
            result &= (this.FontName == args.FontName);
            result &= (this.IsItalic == args.IsItalic);
            result &= (this.FontSize == args.FontSize);
            result &= (this.LineWidth == args.LineWidth);
            result &= (this.BorderStyle == args.BorderStyle);
            result &= (this.FieldName == args.FieldName);
            result &= (this.Locked == args.Locked);
            result &= (this.ReadOnly == args.ReadOnly);
            result &= (this.FormField == args.FormField);
            result &= (this.Author == args.Author);
            // Equal when both lists have the same length and each index here appears in the other,
            // regardless of order. Two null lists also count as equal.
            if (this.SelectedIndexList != null && args.SelectedIndexList != null && this.SelectedIndexList.Count == args.SelectedIndexList.Count)
            {
                foreach (int index in this.SelectedIndexList)
                {
                    if (args.SelectedIndexList.Contains(index) == false)
                    {
                        result = false;
                        break;
                    }
                }
            }
            else if (this.SelectedIndexList != null || args.SelectedIndexList != null)
            {
                result = false;
            }
            // Equal when counts match and each key maps to the same string in both. A null
            // dictionary equals only another null.
            if (this.ListOptions != null && args.ListOptions != null && this.ListOptions.Count == args.ListOptions.Count)
            {
                foreach (String key in this.ListOptions.Keys)
                {
                    if (args.ListOptions.ContainsKey(key) == false || args.ListOptions[key] != this.ListOptions[key])
                    {
                        result = false;
                        break;
                    }
                }
            }
            else if (this.ListOptions != null || args.ListOptions != null)
            {
                result = false;
            }
            return result;
        }
    }

    /// <summary>
    /// Property set for a push button widget. It has caption text, font settings and a map from
    /// action type to a string per action.
    /// </summary>
    public class WidgetPushButtonArgs : WidgetArgs
    {
        public String Text = String.Empty;
        public Double FontSize;
        public String FontName;
        public Boolean IsItalic;
        public Boolean IsBold;

        /// <summary>
        /// Initialized here rather than in the constructor, so every instance starts with an empty
        /// map. UpdateAnnotAttrib with FormAction replaces it with the caller's dictionary object.
        /// </summary>
        public Dictionary<C_ACTION_TYPE, String> ActionDict = new Dictionary<C_ACTION_TYPE, String>();

        /// <summary>
        /// The text, the action map and the colours keep their field initializers; the constructor
        /// sets only the event and widget type.
        /// </summary>
        public WidgetPushButtonArgs()
        {
            this.EventType = AnnotArgsType.WidgetViewForm;
            this.WidgetType = C_WIDGET_TYPE.WIDGET_PUSHBUTTON;
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            WidgetPushButtonArgs args = new WidgetPushButtonArgs();
            args.AnnotIndex = this.AnnotIndex;
            args.Author = this.Author;
            args.Content = this.Content;
            args.CreateTime = this.CreateTime;
            args.EventType = this.EventType;
            args.MarkupContent = this.MarkupContent;
            args.PageIndex = this.PageIndex;
            args.UpdateTime = this.UpdateTime;
            args.AnnotVisual = null;
            args.ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList);
            args.ClientRect = this.ClientRect;
            args.BorderStyle = this.BorderStyle;
            args.LineWidth = this.LineWidth;
            args.IsItalic = this.IsItalic;
            args.IsBold = this.IsBold;
            args.FontSize = this.FontSize;
            args.FontName = this.FontName;
            args.FieldName = this.FieldName;
            args.FontColor = this.FontColor;
            args.BgColor = this.BgColor;
            args.LineColor = this.LineColor;
            args.Text = this.Text;
            // A new dictionary holds the same keys and string values, so adding or removing
            // actions on the clone leaves the source untouched. This requires ActionDict to be
            // non-null.
            args.ActionDict = new Dictionary<C_ACTION_TYPE, string>(this.ActionDict);
            args.Locked = this.Locked;
            args.ReadOnly = this.ReadOnly;
            args.FormField = this.FormField;

            return args;
        }

        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, Object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    this.LineColor = (Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    this.BgColor = (Color)updateData;
                    break;
                case AnnotAttrib.FontColor:
                    this.FontColor = (Color)updateData;
                    break;
                case AnnotAttrib.FieldName:
                    this.FieldName = (String)updateData;
                    break;
                case AnnotAttrib.FontName:
                    this.FontName = (String)updateData;
                    break;
                case AnnotAttrib.FontSize:
                    if (updateData != null)
                    {
                        // TryParse stores 0 when the text does not parse. A null update skips
                        // parsing and keeps the current size.
                        Double.TryParse(updateData.ToString(), out FontSize);
                    }
                    break;
                case AnnotAttrib.IsBold:
                    this.IsBold = (Boolean)updateData;
                    break;
                case AnnotAttrib.IsItalic:
                    this.IsItalic = (Boolean)updateData;
                    break;
                case AnnotAttrib.Text:
                    this.Text = (String)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    this.LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    this.BorderStyle = (C_BORDER_STYLE)updateData;
                    break;
                case AnnotAttrib.FormAction:
                    // Stores the caller's dictionary object itself, not a copy.
                    this.ActionDict = (Dictionary<C_ACTION_TYPE, String>)updateData;
                    break;
                case AnnotAttrib.Locked:
                    this.Locked = (Boolean)updateData;
                    break;
                case AnnotAttrib.ReadOnly:
                    this.ReadOnly = (Boolean)updateData;
                    break;
                case AnnotAttrib.FormField:
                    this.FormField = (FormField)updateData;
                    break;
                case AnnotAttrib.Author:
                    this.Author = (String)updateData;
                    break;
                default:
                    break;
            }
            // Recorded once per attribute, even for an attribute that reaches the default branch.
            if (!this.ChangedAttribList.Contains(attrib))
            {
                this.ChangedAttribList.Add(attrib);
            }
        }

        public override Boolean CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            if (compareArgs.EventType != AnnotArgsType.WidgetViewForm || compareArgs is WidgetPushButtonArgs == false)
            {
                return false;
            }
            Boolean result = true;
            WidgetPushButtonArgs args = (WidgetPushButtonArgs)compareArgs;
            result &= (this.ClientRect == args.ClientRect);
            result &= (this.LineColor == args.LineColor);
            result &= (this.BgColor == args.BgColor);
            result &= (this.FontColor == args.FontColor);
            result &= (this.IsBold == args.IsBold);
            // Text is compared along with the font and border fields. All results are folded in
            // with &=, so every field is evaluated.
            result &= (this.Text == args.Text);
            result &= (this.FontName == args.FontName);
            result &= (this.IsItalic == args.IsItalic);
            result &= (this.FontSize == args.FontSize);
            result &= (this.LineWidth == args.LineWidth);
            result &= (this.BorderStyle == args.BorderStyle);
            result &= (this.FieldName == args.FieldName);
            result &= (this.Locked == args.Locked);
            result &= (this.ReadOnly == args.ReadOnly);
            result &= (this.FormField == args.FormField);
            result &= (this.Author == args.Author);
            // Actions count as equal when the counts match and each action type maps to the same
            // string in both, regardless of order. Two null maps also count as equal.
            if (this.ActionDict != null && args.ActionDict != null && this.ActionDict.Count == args.ActionDict.Count)
            {
                foreach (C_ACTION_TYPE key in this.ActionDict.Keys)
                {
                    if (args.ActionDict.ContainsKey(key) == false || args.ActionDict[key] != this.ActionDict[key])
                    {
                        result = false;
                        break;
                    }
                }
            }
            else if (this.ActionDict != null || args.ActionDict != null)
            {
                result = false;
            }
            return result;
        }
    }

    /// <summary>
    /// Property set for a check box widget. It has no font name, size or style fields, only a check
    /// mark style and the checked state.
    /// </summary>
    public class WidgetCheckBoxArgs : WidgetArgs
    {
        public C_CHECK_STYLE CheckStyle;
        public Boolean IsChecked;

        public WidgetCheckBoxArgs()
        {
            this.EventType = AnnotArgsType.WidgetViewForm;
            this.WidgetType = C_WIDGET_TYPE.WIDGET_CHECKBOX;
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            // The constructor's defaults are overwritten by the copies below. The clone gets a new
            // change list and no visual.
            WidgetCheckBoxArgs args = new WidgetCheckBoxArgs();
            args.FieldName = this.FieldName;
            args.AnnotIndex = this.AnnotIndex;
            args.Author = this.Author;
            args.Content = this.Content;
            args.CreateTime = this.CreateTime;
            args.EventType = this.EventType;
            args.MarkupContent = this.MarkupContent;
            args.PageIndex = this.PageIndex;
            args.UpdateTime = this.UpdateTime;
            args.AnnotVisual = null;
            args.ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList);
            args.ClientRect = this.ClientRect;
            args.CheckStyle = this.CheckStyle;
            args.BorderStyle = this.BorderStyle;
            args.LineColor = this.LineColor;
            args.BgColor = this.BgColor;
            args.LineWidth = this.LineWidth;
            args.FontColor = this.FontColor;
            args.IsChecked = this.IsChecked;
            args.Locked = this.Locked;
            args.ReadOnly = this.ReadOnly;
            args.FormField = this.FormField;
            return args;
        }

        /// <summary>
        /// The update set is narrower than the text widgets'. Font name, size, bold, italic and
        /// options are not handled and fall to the default branch, which still records them as
        /// changed.
        /// </summary>
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, Object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    this.LineColor = (Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    this.BgColor = (Color)updateData;
                    break;
                case AnnotAttrib.FontColor:
                    this.FontColor = (Color)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    this.LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    this.BorderStyle = (C_BORDER_STYLE)updateData;
                    break;
                case AnnotAttrib.CheckStyle:
                    this.CheckStyle = (C_CHECK_STYLE)updateData;
                    break;
                case AnnotAttrib.FieldName:
                    this.FieldName = (String)updateData;
                    break;
                case AnnotAttrib.Locked:
                    this.Locked = (Boolean)updateData;
                    break;
                case AnnotAttrib.ReadOnly:
                    this.ReadOnly = (Boolean)updateData;
                    break;
                case AnnotAttrib.FormField:
                    this.FormField = (FormField)updateData;
                    break;
                // A null or non-Boolean value throws on the unboxing cast.
                case AnnotAttrib.IsChecked:
                    this.IsChecked = (Boolean)updateData;
                    break;
                case AnnotAttrib.Author:
                    this.Author = (String)updateData;
                    break;
                default:
                    break;
            }
            if (!this.ChangedAttribList.Contains(attrib))
            {
                this.ChangedAttribList.Add(attrib);
            }
        }

        public override Boolean CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // Both the event type and the runtime class must match, so a radio button args never
            // equals a check box args.
            if (compareArgs.EventType != AnnotArgsType.WidgetViewForm || compareArgs is WidgetCheckBoxArgs == false)
            {
                return false;
            }
            Boolean result = true;
            WidgetCheckBoxArgs args = (WidgetCheckBoxArgs)compareArgs;
            // Every field is evaluated because of &=. Content and the font-only fields of other
            // widgets play no part.
            result &= (this.ClientRect == args.ClientRect);
            result &= (this.LineColor == args.LineColor);
            result &= (this.BgColor == args.BgColor);
            result &= (this.FontColor == args.FontColor);
            result &= (this.LineWidth == args.LineWidth);
            result &= (this.BorderStyle == args.BorderStyle);
            result &= (this.CheckStyle == args.CheckStyle);
            result &= (this.FieldName == args.FieldName);
            result &= (this.Locked == args.Locked);
            result &= (this.ReadOnly == args.ReadOnly);
            result &= (this.FormField == args.FormField);
            result &= (this.IsChecked == args.IsChecked);
            result &= (this.Author == args.Author);
            return result;
        }
    }

    /// <summary>
    /// Property set for a radio button widget. It has the same fields as the check box, but its
    /// constructor sets explicit defaults.
    /// </summary>
    public class WidgetRadioButtonArgs : WidgetArgs
    {
        public C_CHECK_STYLE CheckStyle;
        public Boolean IsChecked;

        /// <summary>
        /// A new radio button starts with a solid border, a circle mark, a black font colour, a
        /// line width of 1 and an unchecked state. These are the values it keeps until
        /// UpdateAnnotAttrib changes them.
        /// </summary>
        public WidgetRadioButtonArgs()
        {
            this.EventType = AnnotArgsType.WidgetViewForm;
            this.WidgetType = C_WIDGET_TYPE.WIDGET_RADIOBUTTON;
            this.BorderStyle = C_BORDER_STYLE.BS_SOLID;
            this.CheckStyle = C_CHECK_STYLE.CK_CIRCLE;
            this.FontColor = Colors.Black;
            this.LineWidth = 1;
            this.IsChecked = false;
        }

        internal override AnnotHandlerEventArgs Clone()
        {
            // The constructor defaults are overwritten by the copies below, so a clone matches its
            // source rather than the defaults.
            WidgetRadioButtonArgs args = new WidgetRadioButtonArgs();
            args.AnnotIndex = this.AnnotIndex;
            args.Author = this.Author;
            args.Content = this.Content;
            args.CreateTime = this.CreateTime;
            args.EventType = this.EventType;
            args.MarkupContent = this.MarkupContent;
            args.PageIndex = this.PageIndex;
            args.UpdateTime = this.UpdateTime;
            args.AnnotVisual = null;
            args.ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList);
            args.ClientRect = this.ClientRect;
            args.CheckStyle = this.CheckStyle;
            args.BorderStyle = this.BorderStyle;
            args.LineColor = this.LineColor;
            args.BgColor = this.BgColor;
            args.FontColor = this.FontColor;
            args.LineWidth = this.LineWidth;
            args.FieldName = this.FieldName;
            args.IsChecked = this.IsChecked;
            args.Locked = this.Locked;
            args.ReadOnly = this.ReadOnly;
            args.FormField = this.FormField;
            return args;
        }

        /// <summary>
        /// Same attribute set as the check box. Font name and size updates fall to the default
        /// branch and are only recorded as changed.
        /// </summary>
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, Object updateData)
        {
            switch (attrib)
            {
                case AnnotAttrib.Color:
                    this.LineColor = (Color)updateData;
                    break;
                case AnnotAttrib.FillColor:
                    this.BgColor = (Color)updateData;
                    break;
                case AnnotAttrib.FontColor:
                    this.FontColor = (Color)updateData;
                    break;
                case AnnotAttrib.Thickness:
                    this.LineWidth = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.LineStyle:
                    this.BorderStyle = (C_BORDER_STYLE)updateData;
                    break;
                case AnnotAttrib.CheckStyle:
                    this.CheckStyle = (C_CHECK_STYLE)updateData;
                    break;
                case AnnotAttrib.FieldName:
                    this.FieldName = (String)updateData;
                    break;
                case AnnotAttrib.Locked:
                    this.Locked = (Boolean)updateData;
                    break;
                case AnnotAttrib.ReadOnly:
                    this.ReadOnly = (Boolean)updateData;
                    break;
                case AnnotAttrib.FormField:
                    this.FormField = (FormField)updateData;
                    break;
                case AnnotAttrib.IsChecked:
                    this.IsChecked = (Boolean)updateData;
                    break;
                case AnnotAttrib.Author:
                    this.Author = (String)updateData;
                    break;
                default:
                    break;
            }
            // Recorded once per attribute, even for an attribute that reaches the default branch.
            if (!this.ChangedAttribList.Contains(attrib))
            {
                this.ChangedAttribList.Add(attrib);
            }
        }

        public override Boolean CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            // Both the event type and the runtime class must match before any field is compared.
            if (compareArgs.EventType != AnnotArgsType.WidgetViewForm || compareArgs is WidgetRadioButtonArgs == false)
            {
                return false;
            }
            Boolean result = true;
            WidgetRadioButtonArgs args = (WidgetRadioButtonArgs)compareArgs;
            result &= (this.ClientRect == args.ClientRect);
            result &= (this.LineColor == args.LineColor);
            result &= (this.BgColor == args.BgColor);
            result &= (this.FontColor == args.FontColor);
            result &= (this.LineWidth == args.LineWidth);
            result &= (this.BorderStyle == args.BorderStyle);
            result &= (this.FieldName == args.FieldName);
            result &= (this.CheckStyle == args.CheckStyle);
            result &= (this.Locked == args.Locked);
            result &= (this.ReadOnly == args.ReadOnly);
            result &= (this.FormField == args.FormField);
            result &= (this.IsChecked == args.IsChecked);
            result &= (this.Author == args.Author);
            return result;
        }
    }
}
