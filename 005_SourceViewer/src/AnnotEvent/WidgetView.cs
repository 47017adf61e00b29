/*
 * Shows one PDF form widget (radio button, check box, text field, push button, list box, combo box
 * or signature field) on a page view, draws its appearance from a cached bitmap, and lets the user
 * fill it in. Three entry points switch on the cached WidgeType. GetAnnotEventArgs builds a typed
 * event-args snapshot, GetAnnotAttrib builds an attribute dictionary, and UpdateAnnotInternal
 * writes back only the attributes named in ChangedAttribList. In fill mode, DrawRaw and
 * HandleAnnotPress call FillForm, which either toggles buttons at once or places a WPF TextBox,
 * ComboBox or ListBox in the parent's adorner layer; the handlers of those controls write the
 * value to the widget and log an undo entry through SaveFormInput. widgetImage is the shared
 * render cache: any path that changes the widget sets it to null so the next DrawRaw renders it
 * again, and the open editor is removed by RemoveClean at the start of the next DrawRaw.
 */
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using MiveVo.PdfViewer;
using MiveVo.Tools;
using ShapeRect = System.Windows.Shapes.Rectangle;
using GalleFen.NativeMethod;
using System.Diagnostics;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Position (ClientRect, PaintRect, PaintOffset), zoom, draw context and the lock and read-only
    /// flags are inherited; the members here add the widget-specific reading, writing, rendering
    /// and filling.
    /// </summary>
    internal class WidgetView : AnnotVisualRect
    {
        /// <summary>
        /// Cached appearance bitmap that DrawRaw draws. Null means stale: DrawRaw then rebuilds it
        /// with GetWidgetImage at CurrentZoom, so any code that changes the widget's look clears it
        /// first. Group toggles also clear it on other WidgetViews so their new state shows.
        /// </summary>
        internal System.Windows.Media.Imaging.BitmapImage widgetImage = null;
        /// <summary>
        /// Fallback viewer for when VisualParent is not a PagesViewer. The push-button action
        /// lookups, DrawRaw's edit-mode tint and RemoveClean consult it; the filling paths and
        /// SaveFormInput use VisualParent alone.
        /// </summary>
        internal PagesViewer CurrentPageView = null;

        /// <summary>
        /// Live WPF editors placed over the widget while it is being filled. Each Handle method
        /// creates a new one on every activation and wires its events.
        /// </summary>
        TextBox textFieldBox = null;
        ComboBox selectionComboBox = null;
        ListBox selectionListBox = null;
        /// <summary>
        /// Styling that GetWidgetProperties reads from the widget and applies to whichever editor
        /// is being built. fontSize is already converted to screen units at the current zoom.
        /// </summary>
        double fontSize;
        SolidColorBrush fontColor;
        SolidColorBrush bgColor;
        SolidColorBrush borderColor;
        Thickness borderThickness;
        string fontName;
        bool IsItalic;
        bool IsBold;
        /// <summary>
        /// Host canvas of the editor, the presenter that wraps it, and the adorner layer it was
        /// added to. A non-null widgetLayer tells DrawRaw that an editor is showing, and
        /// RemoveClean uses the layer and presenter to take it down.
        /// </summary>
        Canvas widgetCanvas = null;
        AdornerContentPresenter widgetPresenter = null;
        AdornerLayer widgetLayer = null;

        /// <summary>
        /// When true, drawing or pressing this widget starts filling through FillForm. The redraw
        /// paths set it back to false so that a redraw does not start filling again.
        /// </summary>
        public bool IsFormFill = false;
        /// <summary>
        /// When true, DrawRaw lays a translucent blue tint over every widget type except push
        /// buttons.
        /// </summary>
        public bool IsFormFieldHighlight = false;
        /// <summary>
        /// Widget kind, copied from the core widget in the constructor. All dispatch switches and
        /// group redraw loops test this field rather than the runtime type of the core object.
        /// </summary>
        internal C_WIDGET_TYPE WidgeType;

        #region 获取/更新 WidgetView 属性
        /// <summary>
        /// Copies the radio widget's current state into a new WidgetRadioButtonArgs, or returns
        /// null when AnnotCore is not a radio button. A missing border or background colour comes
        /// back as Colors.Transparent, and UpdateWidgetRadioButtonInternal turns that back into a
        /// clear call, so a snapshot round-trips. FillForm and SaveFormInput call this before and
        /// after a change to build the two halves of an undo entry.
        /// </summary>
        internal WidgetRadioButtonArgs GetRadioButtonEventArgs()
        {
            WidgetRadioButtonArgs eventArgs = null;

            if (AnnotCore is CPDFRadioButtonWidget)
            {
                eventArgs = new WidgetRadioButtonArgs();
                CPDFRadioButtonWidget radio = AnnotCore as CPDFRadioButtonWidget;
                // The colour getters fill a caller-supplied 3-byte RGB array and return false when
                // no colour is stored; in that case the array contents are not used.
                byte[] color = new byte[3];
                if (radio.GetWidgetBorderRGBColor(ref color))
                {
                    eventArgs.LineColor = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    eventArgs.LineColor = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (radio.GetWidgetBgRGBColor(ref bgcolor))
                {
                    eventArgs.BgColor = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    eventArgs.BgColor = Colors.Transparent;
                }
                eventArgs.LineWidth = radio.GetBorderWidth();
                eventArgs.BorderStyle = radio.GetWidgetBorderStyle();
                eventArgs.FieldName = radio.GetFieldName();
                eventArgs.IsChecked = radio.IsChecked();
                eventArgs.CheckStyle = radio.GetWidgetCheckStyle();
                CTextAttribute fontAttrib = radio.GetTextAttribute();
                // Font colour has no unset case: the first three bytes of FontColor are always
                // read as R, G and B.
                eventArgs.FontColor = System.Windows.Media.Color.FromRgb(fontAttrib.FontColor[0], fontAttrib.FontColor[1], fontAttrib.FontColor[2]);

                // The view and its index travel with the args, so handlers can find and redraw
                // this exact widget.
                eventArgs.AnnotIndex = this.AnnotIndex;
                eventArgs.AnnotVisual = this;

                eventArgs.ClientRect = this.ClientRect;
                eventArgs.PageIndex = this.PageIndex;
                eventArgs.CreateTime = radio.GetCreationDate();
                eventArgs.UpdateTime = radio.GetModifyDate();
                eventArgs.Author = radio.GetAuthor();
                eventArgs.Content = radio.GetContent();
                eventArgs.Locked = radio.GetIsLocked();
                eventArgs.ReadOnly = radio.GetIsReadOnly();

                // GetWidgetFormField folds the hidden state and the flag bits into one FormField
                // value.
                eventArgs.FormField = GetWidgetFormField(radio);
            }
            return eventArgs;
        }
        /// <summary>
        /// Applies to the radio widget only the attributes listed in args.ChangedAttribList; other
        /// fields in the args are ignored even when they differ from the document. Does nothing
        /// unless args is a WidgetRadioButtonArgs and AnnotCore is a radio button. The tail is
        /// fixed: IsNeedSave stamps the modify date, and IsNeedDraw regenerates the appearance
        /// stream, drops the cached bitmap and redraws through OpenDraw, Draw and CloseDraw.
        /// </summary>
        internal void UpdateWidgetRadioButtonInternal(AnnotHandlerEventArgs args)
        {
            WidgetRadioButtonArgs newArgs = args as WidgetRadioButtonArgs;
            CPDFRadioButtonWidget radio = AnnotCore as CPDFRadioButtonWidget;

            if (newArgs != null && radio != null)
            {
                // Each check is independent. Order matters only for IsChecked, where the group
                // must be cleared before this button is set.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.CheckStyle))
                {
                    radio.SetWidgetCheckStyle(newArgs.CheckStyle);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FieldName))
                {
                    radio.SetFieldName(newArgs.FieldName);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
                {
                    System.Windows.Media.Color color = newArgs.LineColor;
                    // Transparent stands for no colour here. It clears the stored border colour
                    // instead of writing RGB, which matches the getter that reports a missing
                    // colour as Transparent. Only a colour equal to Colors.Transparent (#00FFFFFF)
                    // takes this branch; any other colour, even one with alpha 0, is written as
                    // its three RGB bytes and the alpha is dropped.
                    if (newArgs.LineColor == System.Windows.Media.Colors.Transparent)
                    {
                        radio.ClearWidgetBorderRGBColor();
                    }
                    else
                    {
                        radio.SetWidgetBorderRGBColor(new byte[3] { newArgs.LineColor.R, newArgs.LineColor.G, newArgs.LineColor.B });
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
                {
                    System.Windows.Media.Color color = newArgs.BgColor;
                    // The fill colour follows the same rule: Transparent clears it, and any other
                    // value is written as three RGB bytes.
                    if (newArgs.BgColor == System.Windows.Media.Colors.Transparent)
                    {
                        radio.ClearWidgetBgRGBColor();
                    }
                    else
                    {
                        radio.SetWidgetBgRGBColor(new byte[3] { newArgs.BgColor.R, newArgs.BgColor.G, newArgs.BgColor.B });
                    }
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    // Reads the whole text attribute, replaces only the colour bytes and writes it
                    // back, so the font name and size stay as they were.
                    CTextAttribute fontAttrib = radio.GetTextAttribute();
                    fontAttrib.FontColor = new byte[3] { newArgs.FontColor.R, newArgs.FontColor.G, newArgs.FontColor.B };
                    radio.SetTextAttribute(fontAttrib);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
                {
                    // LineWidth is narrowed to float for the widget API.
                    radio.SetBorderWidth((float)newArgs.LineWidth);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
                {
                    radio.SetWidgetBorderStyle(newArgs.BorderStyle);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsChecked))
                {
                    // Checking a radio button first sets every same-named button on every page of
                    // the viewer's document to unchecked. It then redraws each radio WidgetView in
                    // the viewer's list so the cleared state shows, and only after that sets this
                    // button. Unchecking skips the group step, and without a PagesViewer parent
                    // only this button changes.
                    if (newArgs.IsChecked)
                    {
                        PagesViewer viewer = this.VisualParent as PagesViewer;
                        if (viewer != null)
                        {
                            int pageCount = viewer.Document.PageCount;
                            for (int i = 0; i < pageCount; i++)
                            {
                                viewer.SetFormButtonChecked(i, viewer.Document, radio.GetFieldName(), false);
                            }
                            // Every radio view in the viewer's list is redrawn, including radios
                            // of other groups.
                            foreach (VisualElement element in viewer.AnnotControlList)
                            {
                                if (element != null && element is WidgetView)
                                {
                                    WidgetView widgetView = (WidgetView)element;
                                    if (widgetView.WidgeType == C_WIDGET_TYPE.WIDGET_RADIOBUTTON)
                                    {
                                        // Dropping the cache forces a fresh render. IsFormFill is
                                        // turned off so this redraw does not call FillForm and
                                        // toggle the button again.
                                        widgetView.widgetImage = null;
                                        widgetView.IsFormFill = false;
                                        widgetView.OpenDraw();
                                        widgetView.Draw();
                                        widgetView.CloseDraw();
                                    }
                                }
                            }
                        }
                    }
                    // Applied last, so this button ends up checked after the group was cleared
                    // above.
                    radio.SetChecked(newArgs.IsChecked);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
                {
                    // Locked and ReadOnly are mirrored onto the view's own flags. FillForm checks
                    // AnnotReadOnly before it lets the user edit.
                    radio.SetIsLocked(newArgs.Locked);
                    this.AnnotLocked = newArgs.Locked;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ReadOnly))
                {
                    radio.SetIsReadOnly(newArgs.ReadOnly);
                    this.AnnotReadOnly = newArgs.ReadOnly;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormField))
                {
                    // After the flags change, AnnotVisible is recomputed with IsFormVisible so the
                    // view follows the new visibility.
                    SetFormField(newArgs.FormField, radio);

                    this.AnnotVisible = IsFormVisible(radio);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    this.AnnotCore.SetAuthor(newArgs.Author);
                }


                // Only a save stamps the modify date; a draw-only update leaves the date as it
                // was.
                if (newArgs.IsNeedSave)
                {
                    this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                }
                // The appearance stream is regenerated first, then the bitmap cache is dropped so
                // Draw renders again from the new stream; in the reverse order the old look would
                // be drawn.
                if (newArgs.IsNeedDraw)
                {
                    (this.AnnotCore as CPDFWidget).UpdateFormAp();
                    this.widgetImage = null;
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }

            }
        }
        /// <summary>
        /// Dictionary form of the same radio state, keyed by AnnotAttrib. Returns an empty
        /// dictionary, not null, when AnnotCore is not a radio button. Values are boxed in their
        /// native types, so a reader must cast Color, FillColor and FontColor to Color and
        /// FormField to FormField.
        /// </summary>
        internal Dictionary<AnnotAttrib, object> GetWidgetRadioButtonAttrib()
        {
            Dictionary<AnnotAttrib, object> attribPairs = new Dictionary<AnnotAttrib, object>();
            if (AnnotCore is CPDFRadioButtonWidget)
            {
                CPDFRadioButtonWidget radio = AnnotCore as CPDFRadioButtonWidget;

                attribPairs[AnnotAttrib.FieldName] = radio.GetFieldName();

                byte[] color = new byte[3];
                if (radio.GetWidgetBorderRGBColor(ref color))
                {
                    attribPairs[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.Color] = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (radio.GetWidgetBgRGBColor(ref bgcolor))
                {
                    attribPairs[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.FillColor] = Colors.Transparent;
                }
                attribPairs[AnnotAttrib.Thickness] = radio.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = radio.GetWidgetBorderStyle();
                CTextAttribute fontAttrib = radio.GetTextAttribute();
                attribPairs[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(fontAttrib.FontColor[0], fontAttrib.FontColor[1], fontAttrib.FontColor[2]);
                attribPairs[AnnotAttrib.Locked] = radio.GetIsLocked();
                attribPairs[AnnotAttrib.ReadOnly] = radio.GetIsReadOnly();
                attribPairs[AnnotAttrib.FormField] = GetWidgetFormField(radio);
                attribPairs[AnnotAttrib.CheckStyle] = radio.GetWidgetCheckStyle();
                attribPairs[AnnotAttrib.IsChecked] = radio.IsChecked();
                // Author is read through the base annotation reference, which is the same object
                // as the radio cast.
                attribPairs[AnnotAttrib.Author] = this.AnnotCore.GetAuthor();
            }
            return attribPairs;
        }

        /// <summary>
        /// Check-box version of GetRadioButtonEventArgs with the same field mapping. Returns null
        /// when AnnotCore is not a check box, and reports a missing border or background colour as
        /// Colors.Transparent.
        /// </summary>
        internal WidgetCheckBoxArgs GetCheckBoxEventArgs()
        {
            WidgetCheckBoxArgs eventArgs = null;

            if (AnnotCore is CPDFCheckBoxWidget)
            {
                eventArgs = new WidgetCheckBoxArgs();
                CPDFCheckBoxWidget checkBox = AnnotCore as CPDFCheckBoxWidget;
                byte[] color = new byte[3];
                if (checkBox.GetWidgetBorderRGBColor(ref color))
                {
                    eventArgs.LineColor = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    eventArgs.LineColor = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (checkBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    eventArgs.BgColor = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    eventArgs.BgColor = Colors.Transparent;
                }
                eventArgs.LineWidth = checkBox.GetBorderWidth();
                eventArgs.BorderStyle = checkBox.GetWidgetBorderStyle();
                eventArgs.FieldName = checkBox.GetFieldName();
                eventArgs.IsChecked = checkBox.IsChecked();
                eventArgs.CheckStyle = checkBox.GetWidgetCheckStyle();
                CTextAttribute fontAttrib = checkBox.GetTextAttribute();
                eventArgs.FontColor = System.Windows.Media.Color.FromRgb(fontAttrib.FontColor[0], fontAttrib.FontColor[1], fontAttrib.FontColor[2]);
                eventArgs.AnnotIndex = this.AnnotIndex;
                eventArgs.AnnotVisual = this;

                eventArgs.ClientRect = this.ClientRect;
                eventArgs.PageIndex = this.PageIndex;
                eventArgs.CreateTime = checkBox.GetCreationDate();
                eventArgs.UpdateTime = checkBox.GetModifyDate();
                eventArgs.Author = checkBox.GetAuthor();
                eventArgs.Content = checkBox.GetContent();
                eventArgs.Locked = checkBox.GetIsLocked();
                eventArgs.ReadOnly = checkBox.GetIsReadOnly();

                eventArgs.FormField = GetWidgetFormField(checkBox);
            }
            return eventArgs;
        }
        /// <summary>
        /// Attribute dictionary for a check box, empty when AnnotCore is not one. Keys are set by
        /// index, so a key written twice keeps its last value.
        /// </summary>
        internal Dictionary<AnnotAttrib, object> GetWidgetCheckBoxAttrib()
        {
            Dictionary<AnnotAttrib, object> attribPairs = new Dictionary<AnnotAttrib, object>();
            if (AnnotCore is CPDFCheckBoxWidget)
            {
                CPDFCheckBoxWidget checkBox = AnnotCore as CPDFCheckBoxWidget;
                attribPairs[AnnotAttrib.FieldName] = checkBox.GetFieldName();
                byte[] color = new byte[3];
                if (checkBox.GetWidgetBorderRGBColor(ref color))
                {
                    attribPairs[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.Color] = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (checkBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    attribPairs[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.FillColor] = Colors.Transparent;
                }
                attribPairs[AnnotAttrib.Thickness] = checkBox.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = checkBox.GetWidgetBorderStyle();
                CTextAttribute fontAttrib = checkBox.GetTextAttribute();
                attribPairs[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(fontAttrib.FontColor[0], fontAttrib.FontColor[1], fontAttrib.FontColor[2]);
                attribPairs[AnnotAttrib.Thickness] = checkBox.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = checkBox.GetWidgetBorderStyle();
                attribPairs[AnnotAttrib.Locked] = checkBox.GetIsLocked();
                attribPairs[AnnotAttrib.ReadOnly] = checkBox.GetIsReadOnly();
                attribPairs[AnnotAttrib.FormField] = GetWidgetFormField(checkBox);
                attribPairs[AnnotAttrib.CheckStyle] = checkBox.GetWidgetCheckStyle();
                attribPairs[AnnotAttrib.IsChecked] = checkBox.IsChecked();
                attribPairs[AnnotAttrib.Author] = this.AnnotCore.GetAuthor();
            }
            return attribPairs;
        }
        /// <summary>
        /// Writes back the changed check-box attributes in the same pattern as the radio version,
        /// except that IsChecked sets only this widget. Check-box groups are kept in step by
        /// HandleCheckBox during filling, not on this path.
        /// </summary>
        internal void UpdateWidgetCheckBoxInternal(AnnotHandlerEventArgs args)
        {
            WidgetCheckBoxArgs newArgs = args as WidgetCheckBoxArgs;
            CPDFCheckBoxWidget checkBox = AnnotCore as CPDFCheckBoxWidget;

            if (newArgs != null && checkBox != null)
            {
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.CheckStyle))
                {
                    checkBox.SetWidgetCheckStyle(newArgs.CheckStyle);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FieldName))
                {
                    checkBox.SetFieldName(newArgs.FieldName);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
                {
                    System.Windows.Media.Color color = newArgs.LineColor;
                    // Transparent clears the border colour; any other value is written as RGB
                    // bytes.
                    if (newArgs.LineColor == System.Windows.Media.Colors.Transparent)
                    {
                        checkBox.ClearWidgetBorderRGBColor();
                    }
                    else
                    {
                        checkBox.SetWidgetBorderRGBColor(new byte[3] { newArgs.LineColor.R, newArgs.LineColor.G, newArgs.LineColor.B });
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
                {
                    System.Windows.Media.Color color = newArgs.BgColor;
                    // Transparent clears the fill colour; any other value is written as RGB bytes.
                    if (newArgs.BgColor == System.Windows.Media.Colors.Transparent)
                    {
                        checkBox.ClearWidgetBgRGBColor();
                    }
                    else
                    {
                        checkBox.SetWidgetBgRGBColor(new byte[3] { newArgs.BgColor.R, newArgs.BgColor.G, newArgs.BgColor.B });
                    }
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    // Only the colour bytes of the text attribute change; the font name and size
                    // are kept.
                    CTextAttribute fontAttrib = checkBox.GetTextAttribute();
                    fontAttrib.FontColor = new byte[3] { newArgs.FontColor.R, newArgs.FontColor.G, newArgs.FontColor.B };
                    checkBox.SetTextAttribute(fontAttrib);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
                {
                    checkBox.SetBorderWidth((float)newArgs.LineWidth);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
                {
                    checkBox.SetWidgetBorderStyle(newArgs.BorderStyle);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
                {
                    checkBox.SetIsLocked(newArgs.Locked);
                    this.AnnotLocked = newArgs.Locked;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ReadOnly))
                {
                    checkBox.SetIsReadOnly(newArgs.ReadOnly);
                    this.AnnotReadOnly = newArgs.ReadOnly;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormField))
                {
                    SetFormField(newArgs.FormField, checkBox);

                    this.AnnotVisible = IsFormVisible(checkBox);
                }
                // Sets only this widget's checked state; other check boxes with the same name are
                // left alone here.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsChecked))
                {
                    checkBox.SetChecked(newArgs.IsChecked);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    this.AnnotCore.SetAuthor(newArgs.Author);
                }
                // The modify date is stamped only when the update is to be saved.
                if (newArgs.IsNeedSave)
                {
                    this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                }
                // Regenerates the appearance, drops the cache and redraws, in that order.
                if (newArgs.IsNeedDraw)
                {
                    (this.AnnotCore as CPDFWidget).UpdateFormAp();
                    this.widgetImage = null;
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }
        #region TextField
        /// <summary>
        /// Text-field snapshot. Besides the shared colours, border and metadata, it carries the
        /// text, font size, alignment, and the multi-line and password flags. Bold and italic are
        /// not stored separately: CFontNameHelper derives them from the font name, so they always
        /// agree with FontName. Returns null when AnnotCore is not a text widget.
        /// </summary>
        internal WidgetTextBoxArgs GetTextFieldEventArgs()
        {
            WidgetTextBoxArgs eventArgs = null;
            if (AnnotCore is CPDFTextWidget)
            {
                eventArgs = new WidgetTextBoxArgs();
                CPDFTextWidget textBox = AnnotCore as CPDFTextWidget;
                byte[] color = new byte[3];
                if (textBox.GetWidgetBorderRGBColor(ref color))
                {
                    eventArgs.LineColor = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    eventArgs.LineColor = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (textBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    eventArgs.BgColor = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    eventArgs.BgColor = Colors.Transparent;
                }
                CTextAttribute textAttrib = textBox.GetTextAttribute();
                // IsBold and IsItalic are read from the font name itself, so a font name that
                // names a bold variant reports IsBold true.
                eventArgs.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                eventArgs.FontName = textAttrib.FontName;
                eventArgs.IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                eventArgs.Text = textBox.Text;
                eventArgs.FontSize = textAttrib.FontSize;
                eventArgs.FontColor = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                eventArgs.Alignment = textBox.Alignment;
                eventArgs.IsMultiLine = textBox.IsMultiLine;
                eventArgs.IsPassword = textBox.IsPassword;
                eventArgs.BorderStyle = textBox.GetWidgetBorderStyle();
                eventArgs.LineWidth = textBox.GetBorderWidth();
                eventArgs.FieldName = textBox.GetFieldName();
                eventArgs.AnnotIndex = this.AnnotIndex;
                eventArgs.AnnotVisual = this;

                eventArgs.ClientRect = this.ClientRect;
                eventArgs.PageIndex = this.PageIndex;
                eventArgs.CreateTime = textBox.GetCreationDate();
                eventArgs.UpdateTime = textBox.GetModifyDate();
                eventArgs.Author = textBox.GetAuthor();
                eventArgs.Content = textBox.GetContent();
                eventArgs.Locked = textBox.GetIsLocked();
                eventArgs.ReadOnly = textBox.GetIsReadOnly();

                eventArgs.FormField = GetWidgetFormField(textBox);
            }
            return eventArgs;
        }
        /// <summary>
        /// Writes back changed text-field attributes. Font edits are collected on one copy of the
        /// text attribute and written at most once. Alignment, text, border, multi-line, lock,
        /// read-only, visibility and author are applied one at a time. Ends with the shared
        /// save-stamp and redraw tail.
        /// </summary>
        internal void UpdateWidgetTextFieldInternal(AnnotHandlerEventArgs args)
        {
            WidgetTextBoxArgs newArgs = args as WidgetTextBoxArgs;
            CPDFTextWidget textBox = AnnotCore as CPDFTextWidget;

            if (newArgs != null && textBox != null)
            {
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FieldName))
                {
                    textBox.SetFieldName(newArgs.FieldName);
                }

                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
                {
                    System.Windows.Media.Color color = newArgs.LineColor;
                    if (newArgs.LineColor == System.Windows.Media.Colors.Transparent)
                    {
                        textBox.ClearWidgetBorderRGBColor();
                    }
                    else
                    {
                        textBox.SetWidgetBorderRGBColor(new byte[3] { newArgs.LineColor.R, newArgs.LineColor.G, newArgs.LineColor.B });
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
                {
                    System.Windows.Media.Color color = newArgs.BgColor;
                    if (newArgs.BgColor == System.Windows.Media.Colors.Transparent)
                    {
                        textBox.ClearWidgetBgRGBColor();
                    }
                    else
                    {
                        textBox.SetWidgetBgRGBColor(new byte[3] { newArgs.BgColor.R, newArgs.BgColor.G, newArgs.BgColor.B });
                    }
                }
                // One copy of the text attribute gathers the colour and size edits, so all font
                // changes go back in a single SetTextAttribute call.
                CTextAttribute textAttrib = textBox.GetTextAttribute();
                bool fontChanged = false;
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    textAttrib.FontColor = new byte[3] { newArgs.FontColor.R, newArgs.FontColor.G, newArgs.FontColor.B };
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                {
                    textAttrib.FontSize = (float)newArgs.FontSize;
                    fontChanged = true;
                }
                // Bold, italic and font name are not written one by one. Any of them only marks
                // the font as changed, and the name is rebuilt below from the args' FontName,
                // IsBold and IsItalic.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || newArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || newArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
                {
                    fontChanged = true;
                }
                // Any font change, including colour or size alone, rebuilds the font name from the
                // args, so the args must carry a non-null FontName and the intended bold and
                // italic flags. The family is picked by substring: "Times" maps to Times,
                // otherwise "Courier" to Courier, otherwise Helvetica. For example, FontName
                // "Courier-Oblique" with IsBold true and IsItalic false asks ObtainFontName for
                // the bold, non-italic Courier variant. The rebuilt attribute reaches the widget
                // only when IsNeedSave is set.
                if (fontChanged)
                {
                    string originFont = "Helvetica";
                    if (newArgs.FontName.Contains("Times"))
                    {
                        originFont = "Times";
                    }
                    else if (newArgs.FontName.Contains("Courier"))
                    {
                        originFont = "Courier";
                    }
                    textAttrib.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(originFont), newArgs.IsBold, newArgs.IsItalic);
                    if (newArgs.IsNeedSave)
                    {
                        textBox.SetTextAttribute(textAttrib);
                    }
                }

                // Alignment, text and multi-line go straight to the widget and do not depend on
                // IsNeedSave.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.TextAlign))
                {
                    textBox.SetJustification(newArgs.Alignment);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Text))
                {
                    textBox.SetText(newArgs.Text);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
                {
                    textBox.SetBorderWidth((float)newArgs.LineWidth);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
                {
                    textBox.SetWidgetBorderStyle(newArgs.BorderStyle);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsMutilLine))
                {
                    textBox.SetMultiLine(newArgs.IsMultiLine);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
                {
                    textBox.SetIsLocked(newArgs.Locked);
                    this.AnnotLocked = newArgs.Locked;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ReadOnly))
                {
                    textBox.SetIsReadOnly(newArgs.ReadOnly);
                    this.AnnotReadOnly = newArgs.ReadOnly;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormField))
                {
                    SetFormField(newArgs.FormField, textBox);

                    this.AnnotVisible = IsFormVisible(textBox);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    this.AnnotCore.SetAuthor(newArgs.Author);
                }


                if (newArgs.IsNeedSave)
                {
                    this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                }
                if (newArgs.IsNeedDraw)
                {
                    (this.AnnotCore as CPDFWidget).UpdateFormAp();
                    this.widgetImage = null;
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }
        /// <summary>
        /// Attribute dictionary for a text field, empty when AnnotCore is not one. Besides the
        /// shared entries it adds FontSize, FontName, the derived IsBold and IsItalic, TextAlign,
        /// Text, and the multi-line and password flags.
        /// </summary>
        internal Dictionary<AnnotAttrib, object> GetWidgetTextFieldAttrib()
        {
            Dictionary<AnnotAttrib, object> attribPairs = new Dictionary<AnnotAttrib, object>();
            if (AnnotCore is CPDFTextWidget)
            {
                CPDFTextWidget textBox = AnnotCore as CPDFTextWidget;
                attribPairs[AnnotAttrib.FieldName] = textBox.GetFieldName();
                byte[] color = new byte[3];
                if (textBox.GetWidgetBorderRGBColor(ref color))
                {
                    attribPairs[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.Color] = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (textBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    attribPairs[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.FillColor] = Colors.Transparent;
                }
                CTextAttribute textAttrib = textBox.GetTextAttribute();
                attribPairs[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                attribPairs[AnnotAttrib.FontSize] = textAttrib.FontSize;
                attribPairs[AnnotAttrib.FontName] = textAttrib.FontName;
                attribPairs[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                attribPairs[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                attribPairs[AnnotAttrib.Thickness] = textBox.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = textBox.GetWidgetBorderStyle();
                attribPairs[AnnotAttrib.Locked] = textBox.GetIsLocked();
                attribPairs[AnnotAttrib.ReadOnly] = textBox.GetIsReadOnly();
                attribPairs[AnnotAttrib.FormField] = GetWidgetFormField(textBox);
                attribPairs[AnnotAttrib.TextAlign] = textBox.Alignment;
                attribPairs[AnnotAttrib.Text] = textBox.Text;
                attribPairs[AnnotAttrib.IsMutilLine] = textBox.IsMultiLine;
                attribPairs[AnnotAttrib.IsPassword] = textBox.IsPassword;
                attribPairs[AnnotAttrib.Author] = this.AnnotCore.GetAuthor();
            }
            return attribPairs;
        }
        #endregion TextField
        #region PushButton
        /// <summary>
        /// Push-button snapshot. The button title goes into Text, and the button's action is summed
        /// up in ActionDict as one entry keyed by action type. A go-to action stores its
        /// destination page index as a decimal string, and a URI action stores the URI. Any other
        /// action type, no action at all, or a go-to whose destination cannot be resolved leaves
        /// ActionDict as it was.
        /// </summary>
        internal WidgetPushButtonArgs GetPushButtonEventArgs()
        {
            WidgetPushButtonArgs eventArgs = null;
            if (AnnotCore is CPDFPushButtonWidget)
            {
                eventArgs = new WidgetPushButtonArgs();
                CPDFPushButtonWidget pushButton = AnnotCore as CPDFPushButtonWidget;
                byte[] color = new byte[3];
                if (pushButton.GetWidgetBorderRGBColor(ref color))
                {
                    eventArgs.LineColor = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    eventArgs.LineColor = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (pushButton.GetWidgetBgRGBColor(ref bgcolor))
                {
                    eventArgs.BgColor = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    eventArgs.BgColor = Colors.Transparent;
                }
                CTextAttribute textAttrib = pushButton.GetTextAttribute();
                eventArgs.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                eventArgs.FontName = textAttrib.FontName;
                eventArgs.IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                eventArgs.Text = pushButton.GetButtonTitle();
                eventArgs.FieldName = pushButton.GetFieldName();
                eventArgs.FontColor = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                eventArgs.FontSize = textAttrib.FontSize;

                eventArgs.LineWidth = pushButton.GetBorderWidth();
                eventArgs.BorderStyle = pushButton.GetWidgetBorderStyle();

                CPDFAction btnAction = pushButton.GetButtonAction();
                if (btnAction != null)
                {
                    switch (btnAction.ActionType)
                    {
                        case C_ACTION_TYPE.ACTION_TYPE_GOTO:
                            CPDFGoToAction gotoAction = btnAction as CPDFGoToAction;
                            // Resolving a destination needs the document, which is taken here only
                            // from a PagesViewer parent; with no such parent the go-to entry is
                            // left out.
                            PagesViewer viewer = this.VisualParent as PagesViewer;
                            if (viewer != null)
                            {
                                CPDFDestination destination = gotoAction.GetDestination(viewer.Document);
                                if (destination != null)
                                {
                                    // Example: a go-to action that points at page index 4 gives
                                    // ActionDict[ACTION_TYPE_GOTO] = "4".
                                    // UpdateWidgetPushButtonInternal parses this string back with
                                    // int.Parse.
                                    eventArgs.ActionDict[btnAction.ActionType] = destination.PageIndex.ToString();
                                }
                            }
                            break;
                        case C_ACTION_TYPE.ACTION_TYPE_URI:
                            CPDFUriAction uriAction = btnAction as CPDFUriAction;
                            eventArgs.ActionDict[btnAction.ActionType] = uriAction.GetUri();
                            break;
                        default:
                            break;
                    }
                }

                eventArgs.AnnotIndex = this.AnnotIndex;
                eventArgs.AnnotVisual = this;

                eventArgs.ClientRect = this.ClientRect;
                eventArgs.PageIndex = this.PageIndex;
                eventArgs.CreateTime = pushButton.GetCreationDate();
                eventArgs.UpdateTime = pushButton.GetModifyDate();
                eventArgs.Author = pushButton.GetAuthor();
                eventArgs.Content = pushButton.GetContent();
                eventArgs.Locked = pushButton.GetIsLocked();
                eventArgs.ReadOnly = pushButton.GetIsReadOnly();

                eventArgs.FormField = GetWidgetFormField(pushButton);
            }
            return eventArgs;
        }
        /// <summary>
        /// Writes back changed push-button attributes: colours, font (rebuilt as in the text-field
        /// path), title, border, action, lock, read-only, visibility and author, then the shared
        /// save and redraw tail. Does nothing unless args is a WidgetPushButtonArgs and AnnotCore
        /// is a push button.
        /// </summary>
        internal void UpdateWidgetPushButtonInternal(AnnotHandlerEventArgs args)
        {
            WidgetPushButtonArgs newArgs = args as WidgetPushButtonArgs;
            CPDFPushButtonWidget pushButton = AnnotCore as CPDFPushButtonWidget;

            if (newArgs != null && pushButton != null)
            {
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FieldName))
                {
                    pushButton.SetFieldName(newArgs.FieldName);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
                {
                    System.Windows.Media.Color color = newArgs.LineColor;
                    if (newArgs.LineColor == System.Windows.Media.Colors.Transparent)
                    {
                        pushButton.ClearWidgetBorderRGBColor();
                    }
                    else
                    {
                        pushButton.SetWidgetBorderRGBColor(new byte[3] { newArgs.LineColor.R, newArgs.LineColor.G, newArgs.LineColor.B });
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
                {
                    System.Windows.Media.Color color = newArgs.BgColor;
                    if (newArgs.BgColor == System.Windows.Media.Colors.Transparent)
                    {
                        pushButton.ClearWidgetBgRGBColor();
                    }
                    else
                    {
                        pushButton.SetWidgetBgRGBColor(new byte[3] { newArgs.BgColor.R, newArgs.BgColor.G, newArgs.BgColor.B });
                    }
                }
                CTextAttribute textAttrib = pushButton.GetTextAttribute();
                bool fontChanged = false;
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    textAttrib.FontColor = new byte[3] { newArgs.FontColor.R, newArgs.FontColor.G, newArgs.FontColor.B };
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                {
                    textAttrib.FontSize = (float)newArgs.FontSize;
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || newArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || newArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
                {
                    fontChanged = true;
                }
                // Same font rebuild as in UpdateWidgetTextFieldInternal: the family comes from a
                // substring of the args' FontName, the style from IsBold and IsItalic, and the
                // result is written only when IsNeedSave is set.
                if (fontChanged)
                {
                    string originFont = "Helvetica";
                    if (newArgs.FontName.Contains("Times"))
                    {
                        originFont = "Times";
                    }
                    else if (newArgs.FontName.Contains("Courier"))
                    {
                        originFont = "Courier";
                    }
                    textAttrib.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(originFont), newArgs.IsBold, newArgs.IsItalic);
                    if (newArgs.IsNeedSave)
                    {
                        pushButton.SetTextAttribute(textAttrib);
                    }
                }
                // The Text attribute maps to the button title.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Text))
                {
                    pushButton.SetButtonTitle(newArgs.Text);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
                {
                    pushButton.SetBorderWidth((float)newArgs.LineWidth);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
                {
                    pushButton.SetWidgetBorderStyle(newArgs.BorderStyle);
                }
                // Only the first ActionDict entry is used, and only when FormAction is listed and
                // the dictionary is not empty. The new action replaces the button's current one.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormAction) && newArgs.ActionDict != null && newArgs.ActionDict.Count > 0)
                {
                    C_ACTION_TYPE type = newArgs.ActionDict.ElementAt(0).Key;
                    switch (type)
                    {
                        case C_ACTION_TYPE.ACTION_TYPE_GOTO:
                            // Falls back to CurrentPageView for the document when the visual
                            // parent is not a PagesViewer. With neither viewer, no go-to action is
                            // set.
                            PagesViewer viewer = this.VisualParent as PagesViewer;
                            if (viewer == null) viewer = this.CurrentPageView;
                            if (viewer != null)
                            {
                                CPDFGoToAction goAction = new CPDFGoToAction();
                                CPDFDestination destination = new CPDFDestination();
                                // The page-index string must parse as an integer, or int.Parse
                                // throws FormatException; for example "2" targets page index 2.
                                // The vertical position is set to the height of the button's own
                                // page.
                                destination.PageIndex = int.Parse(newArgs.ActionDict[type]);
                                destination.Position_Y = (float)pushButton.Page.PageSize.Height;
                                goAction.SetDestination(viewer.Document, destination);
                                pushButton.SetButtonAction(goAction);
                            }
                            break;
                        case C_ACTION_TYPE.ACTION_TYPE_URI:
                            // A new URI action is built from the dictionary string and replaces
                            // the button's action.
                            CPDFUriAction uriAction = new CPDFUriAction();
                            uriAction.SetUri(newArgs.ActionDict[type]);
                            pushButton.SetButtonAction(uriAction);
                            break;
                        default:
                            break;
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
                {
                    pushButton.SetIsLocked(newArgs.Locked);
                    this.AnnotLocked = newArgs.Locked;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ReadOnly))
                {
                    pushButton.SetIsReadOnly(newArgs.ReadOnly);
                    this.AnnotReadOnly = newArgs.ReadOnly;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormField))
                {
                    SetFormField(newArgs.FormField, pushButton);

                    this.AnnotVisible = IsFormVisible(pushButton);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    this.AnnotCore.SetAuthor(newArgs.Author);
                }

                if (newArgs.IsNeedSave)
                {
                    this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                }
                if (newArgs.IsNeedDraw)
                {
                    (this.AnnotCore as CPDFWidget).UpdateFormAp();
                    this.widgetImage = null;
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }
        /// <summary>
        /// Attribute dictionary for a push button. FormAction always holds a
        /// Dictionary&lt;C_ACTION_TYPE, string&gt;, which is empty when there is no go-to or URI
        /// action to report. Unlike the event-args version, the go-to lookup here falls back to
        /// CurrentPageView for the document.
        /// </summary>
        internal Dictionary<AnnotAttrib, object> GetWidgetPushButtonAttrib()
        {
            Dictionary<AnnotAttrib, object> attribPairs = new Dictionary<AnnotAttrib, object>();
            if (AnnotCore is CPDFPushButtonWidget)
            {
                CPDFPushButtonWidget pushButton = AnnotCore as CPDFPushButtonWidget;
                attribPairs[AnnotAttrib.FieldName] = pushButton.GetFieldName();
                byte[] color = new byte[3];
                if (pushButton.GetWidgetBorderRGBColor(ref color))
                {
                    attribPairs[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.Color] = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (pushButton.GetWidgetBgRGBColor(ref bgcolor))
                {
                    attribPairs[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.FillColor] = Colors.Transparent;
                }
                CTextAttribute textAttrib = pushButton.GetTextAttribute();
                attribPairs[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                attribPairs[AnnotAttrib.FontSize] = textAttrib.FontSize;
                attribPairs[AnnotAttrib.FontName] = textAttrib.FontName;
                attribPairs[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                attribPairs[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                attribPairs[AnnotAttrib.Thickness] = pushButton.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = pushButton.GetWidgetBorderStyle();
                attribPairs[AnnotAttrib.Locked] = pushButton.GetIsLocked();
                attribPairs[AnnotAttrib.ReadOnly] = pushButton.GetIsReadOnly();
                attribPairs[AnnotAttrib.FormField] = GetWidgetFormField(pushButton);
                attribPairs[AnnotAttrib.Text] = pushButton.GetButtonTitle();
                CPDFAction btnAction = pushButton.GetButtonAction();
                // An empty dictionary is stored even when the button has no action, so a reader of
                // FormAction always gets a non-null value.
                Dictionary<C_ACTION_TYPE, string> actionDict = new Dictionary<C_ACTION_TYPE, string>();
                if (btnAction != null)
                {
                    C_ACTION_TYPE actionType = btnAction.ActionType;
                    switch (actionType)
                    {
                        case C_ACTION_TYPE.ACTION_TYPE_GOTO:
                            CPDFGoToAction gotoAction = btnAction as CPDFGoToAction;
                            PagesViewer viewer = this.VisualParent as PagesViewer;
                            if (viewer == null) viewer = this.CurrentPageView;
                            if (viewer != null)
                            {
                                CPDFDestination destination = gotoAction.GetDestination(viewer.Document);
                                if (destination != null)
                                {
                                    actionDict[btnAction.ActionType] = destination.PageIndex.ToString();
                                }
                            }
                            break;
                        case C_ACTION_TYPE.ACTION_TYPE_URI:
                            CPDFUriAction uriAction = btnAction as CPDFUriAction;

                            actionDict[btnAction.ActionType] = uriAction.GetUri();
                            break;
                        default:
                            break;
                    }
                }
                attribPairs[AnnotAttrib.FormAction] = actionDict;
                attribPairs[AnnotAttrib.Author] = this.AnnotCore.GetAuthor();
            }
            return attribPairs;
        }
        #endregion PushButton
        #region ListBox
        /// <summary>
        /// List-box snapshot. Besides the shared fields, it copies the options into ListOptions
        /// keyed by display text, and records in SelectedIndexList the 0-based positions whose text
        /// and value both equal the selected item. Example: items (A,1), (B,2), (C,3) with (B,2)
        /// selected give ListOptions {A:1, B:2, C:3} and SelectedIndexList [1]. Two items with the
        /// same text collapse into one ListOptions key that holds the later value.
        /// </summary>
        internal WidgetListBoxArgs GetListBoxEventArgs()
        {
            WidgetListBoxArgs eventArgs = null;
            if (AnnotCore is CPDFListBoxWidget)
            {
                eventArgs = new WidgetListBoxArgs();
                CPDFListBoxWidget listBox = AnnotCore as CPDFListBoxWidget;
                byte[] color = new byte[3];
                if (listBox.GetWidgetBorderRGBColor(ref color))
                {
                    eventArgs.LineColor = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    eventArgs.LineColor = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (listBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    eventArgs.BgColor = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    eventArgs.BgColor = Colors.Transparent;
                }
                CTextAttribute textAttrib = listBox.GetTextAttribute();
                eventArgs.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                eventArgs.FontName = textAttrib.FontName;
                eventArgs.IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                eventArgs.FontSize = textAttrib.FontSize;
                eventArgs.FontColor = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                eventArgs.FieldName = listBox.GetFieldName();
                eventArgs.LineWidth = listBox.GetBorderWidth();
                eventArgs.BorderStyle = listBox.GetWidgetBorderStyle();
                // Only one selected item is read, so only positions that match that single item
                // are recorded.
                CWidgetItem[] items = listBox.LoadWidgetItems();
                CWidgetItem selectedItem = listBox.GetSelectedItem();
                if (items != null && items.Length > 0)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        CWidgetItem item = items[i];
                        eventArgs.ListOptions[item.Text] = item.Value;
                        // Both text and value are compared; an item with the same text but a
                        // different value does not count as selected.
                        if (selectedItem != null && selectedItem.Text == item.Text && selectedItem.Value == item.Value)
                        {
                            eventArgs.SelectedIndexList.Add(i);
                        }
                    }
                }

                eventArgs.AnnotIndex = this.AnnotIndex;
                eventArgs.AnnotVisual = this;

                eventArgs.ClientRect = this.ClientRect;
                eventArgs.PageIndex = this.PageIndex;
                eventArgs.CreateTime = listBox.GetCreationDate();
                eventArgs.UpdateTime = listBox.GetModifyDate();
                eventArgs.Author = listBox.GetAuthor();
                eventArgs.Content = listBox.GetContent();
                eventArgs.Locked = listBox.GetIsLocked();
                eventArgs.ReadOnly = listBox.GetIsReadOnly();

                eventArgs.FormField = GetWidgetFormField(listBox);


            }
            return eventArgs;
        }
        /// <summary>
        /// Dictionary form of the list-box state. ListOptions holds the text-to-value map and
        /// DefaultChoice the list of selected positions; both are always present, possibly empty,
        /// when AnnotCore is a list box.
        /// </summary>
        internal Dictionary<AnnotAttrib, object> GetWidgetListBoxAttrib()
        {
            Dictionary<AnnotAttrib, object> attribPairs = new Dictionary<AnnotAttrib, object>();
            if (AnnotCore is CPDFListBoxWidget)
            {
                CPDFListBoxWidget listBox = AnnotCore as CPDFListBoxWidget;
                attribPairs[AnnotAttrib.FieldName] = listBox.GetFieldName();
                byte[] color = new byte[3];
                if (listBox.GetWidgetBorderRGBColor(ref color))
                {
                    attribPairs[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.Color] = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (listBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    attribPairs[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.FillColor] = Colors.Transparent;
                }
                CTextAttribute textAttrib = listBox.GetTextAttribute();
                attribPairs[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                attribPairs[AnnotAttrib.FontSize] = textAttrib.FontSize;
                attribPairs[AnnotAttrib.FontName] = textAttrib.FontName;
                attribPairs[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                attribPairs[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                attribPairs[AnnotAttrib.Thickness] = listBox.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = listBox.GetWidgetBorderStyle();
                attribPairs[AnnotAttrib.Locked] = listBox.GetIsLocked();
                attribPairs[AnnotAttrib.ReadOnly] = listBox.GetIsReadOnly();
                attribPairs[AnnotAttrib.FormField] = GetWidgetFormField(listBox);
                CWidgetItem[] items = listBox.LoadWidgetItems();
                CWidgetItem selectedItem = listBox.GetSelectedItem();
                Dictionary<string, string> options = new Dictionary<string, string>();
                List<int> selectedIndexes = new List<int>();
                if (items != null && items.Length > 0)
                {
                    // Starts at -1 and is incremented before the comparison, so the first item is
                    // position 0, the same numbering as the for loop in GetListBoxEventArgs.
                    int index = -1;
                    foreach (CWidgetItem item in items)
                    {
                        options[item.Text] = item.Value;
                        index++;
                        if (selectedItem != null && selectedItem.Text == item.Text && selectedItem.Value == item.Value)
                        {
                            selectedIndexes.Add(index);
                        }
                    }
                }
                attribPairs[AnnotAttrib.ListOptions] = options;
                attribPairs[AnnotAttrib.DefaultChoice] = selectedIndexes;
                attribPairs[AnnotAttrib.Author] = this.AnnotCore.GetAuthor();
            }
            return attribPairs;
        }
        /// <summary>
        /// Writes back changed list-box attributes. Options are replaced as a whole, and only the
        /// first entry of SelectedIndexList becomes the selection.
        /// </summary>
        internal void UpdateWidgetListBoxInternal(AnnotHandlerEventArgs args)
        {
            WidgetListBoxArgs newArgs = args as WidgetListBoxArgs;
            CPDFListBoxWidget listBox = AnnotCore as CPDFListBoxWidget;
            if (newArgs != null && listBox != null)
            {
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FieldName))
                {
                    listBox.SetFieldName(newArgs.FieldName);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
                {
                    System.Windows.Media.Color color = newArgs.LineColor;
                    if (newArgs.LineColor == System.Windows.Media.Colors.Transparent)
                    {
                        listBox.ClearWidgetBorderRGBColor();
                    }
                    else
                    {
                        listBox.SetWidgetBorderRGBColor(new byte[3] { newArgs.LineColor.R, newArgs.LineColor.G, newArgs.LineColor.B });
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
                {
                    System.Windows.Media.Color color = newArgs.BgColor;
                    if (newArgs.BgColor == System.Windows.Media.Colors.Transparent)
                    {
                        listBox.ClearWidgetBgRGBColor();
                    }
                    else
                    {
                        listBox.SetWidgetBgRGBColor(new byte[3] { newArgs.BgColor.R, newArgs.BgColor.G, newArgs.BgColor.B });
                    }
                }
                CTextAttribute textAttrib = listBox.GetTextAttribute();
                bool fontChanged = false;
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    textAttrib.FontColor = new byte[3] { newArgs.FontColor.R, newArgs.FontColor.G, newArgs.FontColor.B };
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                {
                    textAttrib.FontSize = (float)newArgs.FontSize;
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || newArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || newArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
                {
                    fontChanged = true;
                }
                if (fontChanged)
                {
                    string originFont = "Helvetica";
                    if (newArgs.FontName.Contains("Times"))
                    {
                        originFont = "Times";
                    }
                    else if (newArgs.FontName.Contains("Courier"))
                    {
                        originFont = "Courier";
                    }
                    textAttrib.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(originFont), newArgs.IsBold, newArgs.IsItalic);
                    if (newArgs.IsNeedSave)
                    {
                        listBox.SetTextAttribute(textAttrib);
                    }
                }
                // To replace the options, index 0 is removed as many times as there were items,
                // which empties the list. Each dictionary entry is then inserted at the next
                // position, passing the dictionary value and then its key, the display text.
                // Insertion follows the dictionary's enumeration order; if {"Red":"r","Blue":"b"}
                // enumerates Red first, Red lands at 0 and Blue at 1.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ListOptions))
                {
                    int count = listBox.GetItemsCount();
                    for (int i = 0; i < count; i++)
                    {
                        // Removing index 0 each time keeps the loop count valid, because after
                        // each removal the next item moves to position 0.
                        listBox.RemoveOptionItem(0);
                    }
                    int index = 0;
                    foreach (string key in newArgs.ListOptions.Keys)
                    {
                        listBox.AddOptionItem(index, newArgs.ListOptions[key], key);
                        index++;
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
                {
                    listBox.SetBorderWidth((float)newArgs.LineWidth);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
                {
                    listBox.SetWidgetBorderStyle(newArgs.BorderStyle);
                }
                // Only the first selected index is applied; any later indexes are ignored, and an
                // empty list changes nothing.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.DefaultChoice) && newArgs.SelectedIndexList != null && newArgs.SelectedIndexList.Count > 0)
                {
                    listBox.SelectItem(newArgs.SelectedIndexList[0]);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
                {
                    listBox.SetIsLocked(newArgs.Locked);
                    this.AnnotLocked = newArgs.Locked;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ReadOnly))
                {
                    listBox.SetIsReadOnly(newArgs.ReadOnly);
                    this.AnnotReadOnly = newArgs.ReadOnly;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormField))
                {
                    SetFormField(newArgs.FormField, listBox);

                    this.AnnotVisible = IsFormVisible(listBox);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    this.AnnotCore.SetAuthor(newArgs.Author);
                }

                if (newArgs.IsNeedSave)
                {
                    this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                }
                if (newArgs.IsNeedDraw)
                {
                    (this.AnnotCore as CPDFWidget).UpdateFormAp();
                    this.widgetImage = null;
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }
        #endregion ListBox
        #region ComboBox
        /// <summary>
        /// Combo-box attribute dictionary, built like the list-box one: the shared entries plus
        /// ListOptions (text to value) and DefaultChoice (positions whose text and value match the
        /// selected item). Empty when AnnotCore is not a combo box.
        /// </summary>
        internal Dictionary<AnnotAttrib, object> GetWidgetComboBoxAttrib()
        {
            Dictionary<AnnotAttrib, object> attribPairs = new Dictionary<AnnotAttrib, object>();
            if (AnnotCore is CPDFComboBoxWidget)
            {
                CPDFComboBoxWidget comboBox = AnnotCore as CPDFComboBoxWidget;
                attribPairs[AnnotAttrib.FieldName] = comboBox.GetFieldName();
                byte[] color = new byte[3];
                if (comboBox.GetWidgetBorderRGBColor(ref color))
                {
                    attribPairs[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.Color] = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (comboBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    attribPairs[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.FillColor] = Colors.Transparent;
                }
                CTextAttribute textAttrib = comboBox.GetTextAttribute();
                attribPairs[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                attribPairs[AnnotAttrib.FontSize] = textAttrib.FontSize;
                attribPairs[AnnotAttrib.FontName] = textAttrib.FontName;
                attribPairs[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                attribPairs[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                attribPairs[AnnotAttrib.Thickness] = comboBox.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = comboBox.GetWidgetBorderStyle();
                attribPairs[AnnotAttrib.Locked] = comboBox.GetIsLocked();
                attribPairs[AnnotAttrib.ReadOnly] = comboBox.GetIsReadOnly();
                attribPairs[AnnotAttrib.FormField] = GetWidgetFormField(comboBox);
                attribPairs[AnnotAttrib.Author] = this.AnnotCore.GetAuthor();
                // Items and the selection are read after the shared entries; positions are counted
                // from 0 as in the list-box version.
                CWidgetItem[] items = comboBox.LoadWidgetItems();
                CWidgetItem selectedItem = comboBox.GetSelectedItem();
                Dictionary<string, string> options = new Dictionary<string, string>();
                List<int> selectedIndexes = new List<int>();
                if (items != null && items.Length > 0)
                {
                    int index = -1;
                    foreach (CWidgetItem item in items)
                    {
                        options[item.Text] = item.Value;
                        index++;
                        if (selectedItem != null && selectedItem.Text == item.Text && selectedItem.Value == item.Value)
                        {
                            selectedIndexes.Add(index);
                        }
                    }
                }
                attribPairs[AnnotAttrib.ListOptions] = options;
                attribPairs[AnnotAttrib.DefaultChoice] = selectedIndexes;
            }
            return attribPairs;
        }
        /// <summary>
        /// Combo-box version of UpdateWidgetListBoxInternal, with the same rules for replacing
        /// options and applying only the first selected index.
        /// </summary>
        internal void UpdateWidgetComboBoxInternal(AnnotHandlerEventArgs args)
        {
            WidgetComboBoxArgs newArgs = args as WidgetComboBoxArgs;
            CPDFComboBoxWidget comboBox = AnnotCore as CPDFComboBoxWidget;
            if (newArgs != null && comboBox != null)
            {
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FieldName))
                {
                    comboBox.SetFieldName(newArgs.FieldName);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
                {
                    System.Windows.Media.Color color = newArgs.LineColor;
                    if (newArgs.LineColor == System.Windows.Media.Colors.Transparent)
                    {
                        comboBox.ClearWidgetBorderRGBColor();
                    }
                    else
                    {
                        comboBox.SetWidgetBorderRGBColor(new byte[3] { newArgs.LineColor.R, newArgs.LineColor.G, newArgs.LineColor.B });
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
                {
                    System.Windows.Media.Color color = newArgs.BgColor;
                    if (newArgs.BgColor == System.Windows.Media.Colors.Transparent)
                    {
                        comboBox.ClearWidgetBgRGBColor();
                    }
                    else
                    {
                        comboBox.SetWidgetBgRGBColor(new byte[3] { newArgs.BgColor.R, newArgs.BgColor.G, newArgs.BgColor.B });
                    }
                }
                CTextAttribute textAttrib = comboBox.GetTextAttribute();
                bool fontChanged = false;
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    textAttrib.FontColor = new byte[3] { newArgs.FontColor.R, newArgs.FontColor.G, newArgs.FontColor.B };
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                {
                    textAttrib.FontSize = (float)newArgs.FontSize;
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || newArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || newArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
                {
                    fontChanged = true;
                }
                if (fontChanged)
                {
                    string originFont = "Helvetica";
                    if (newArgs.FontName.Contains("Times"))
                    {
                        originFont = "Times";
                    }
                    else if (newArgs.FontName.Contains("Courier"))
                    {
                        originFont = "Courier";
                    }
                    textAttrib.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(originFont), newArgs.IsBold, newArgs.IsItalic);
                    if (newArgs.IsNeedSave)
                    {
                        comboBox.SetTextAttribute(textAttrib);
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ListOptions))
                {
                    // Empties the option list by removing index 0 repeatedly, then adds each
                    // dictionary entry, as in the list-box path.
                    int count = comboBox.GetItemsCount();
                    for (int i = 0; i < count; i++)
                    {
                        comboBox.RemoveOptionItem(0);
                    }
                    int index = 0;
                    foreach (string key in newArgs.ListOptions.Keys)
                    {
                        comboBox.AddOptionItem(index, newArgs.ListOptions[key], key);
                        index++;
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
                {
                    comboBox.SetBorderWidth((float)newArgs.LineWidth);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
                {
                    comboBox.SetWidgetBorderStyle(newArgs.BorderStyle);
                }
                // Only SelectedIndexList[0] is applied.
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.DefaultChoice) && newArgs.SelectedIndexList != null && newArgs.SelectedIndexList.Count > 0)
                {
                    comboBox.SelectItem(newArgs.SelectedIndexList[0]);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
                {
                    comboBox.SetIsLocked(newArgs.Locked);
                    this.AnnotLocked = newArgs.Locked;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ReadOnly))
                {
                    comboBox.SetIsReadOnly(newArgs.ReadOnly);
                    this.AnnotReadOnly = newArgs.ReadOnly;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormField))
                {
                    SetFormField(newArgs.FormField, comboBox);

                    this.AnnotVisible = IsFormVisible(comboBox);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    this.AnnotCore.SetAuthor(newArgs.Author);
                }


                if (newArgs.IsNeedSave)
                {
                    this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                }
                if (newArgs.IsNeedDraw)
                {
                    (this.AnnotCore as CPDFWidget).UpdateFormAp();
                    this.widgetImage = null;
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }
        /// <summary>
        /// Combo-box snapshot, with options and selected positions derived as in
        /// GetListBoxEventArgs. Returns null when AnnotCore is not a combo box.
        /// </summary>
        internal WidgetComboBoxArgs GetComboBoxEventArgs()
        {
            WidgetComboBoxArgs eventArgs = null;
            if (AnnotCore is CPDFComboBoxWidget)
            {
                eventArgs = new WidgetComboBoxArgs();
                CPDFComboBoxWidget comboBox = AnnotCore as CPDFComboBoxWidget;
                byte[] color = new byte[3];
                if (comboBox.GetWidgetBorderRGBColor(ref color))
                {
                    eventArgs.LineColor = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    eventArgs.LineColor = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (comboBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    eventArgs.BgColor = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    eventArgs.BgColor = Colors.Transparent;
                }
                CTextAttribute textAttrib = comboBox.GetTextAttribute();
                eventArgs.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                eventArgs.FontName = textAttrib.FontName;
                eventArgs.IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                eventArgs.FontColor = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                eventArgs.FontSize = textAttrib.FontSize;
                eventArgs.FieldName = comboBox.GetFieldName();
                eventArgs.LineWidth = comboBox.GetBorderWidth();
                eventArgs.BorderStyle = comboBox.GetWidgetBorderStyle();
                // The selected item is compared by both text and value against each loaded item.
                CWidgetItem[] items = comboBox.LoadWidgetItems();
                CWidgetItem selectedItem = comboBox.GetSelectedItem();
                if (items != null && items.Length > 0)
                {
                    for (int i = 0; i < items.Length; i++)
                    {
                        CWidgetItem item = items[i];
                        eventArgs.ListOptions[item.Text] = item.Value;
                        if (selectedItem != null && selectedItem.Text == item.Text && selectedItem.Value == item.Value)
                        {
                            eventArgs.SelectedIndexList.Add(i);
                        }
                    }
                }

                eventArgs.AnnotIndex = this.AnnotIndex;
                eventArgs.AnnotVisual = this;

                eventArgs.ClientRect = this.ClientRect;
                eventArgs.PageIndex = this.PageIndex;
                eventArgs.CreateTime = comboBox.GetCreationDate();
                eventArgs.UpdateTime = comboBox.GetModifyDate();
                eventArgs.Author = comboBox.GetAuthor();
                eventArgs.Content = comboBox.GetContent();
                eventArgs.Locked = comboBox.GetIsLocked();
                eventArgs.ReadOnly = comboBox.GetIsReadOnly();

                eventArgs.FormField = GetWidgetFormField(comboBox);
            }
            return eventArgs;
        }
        #endregion ComboBox
        #region Sign Widget

        /// <summary>
        /// Signature-field snapshot: colours, font name with the derived bold and italic, border
        /// and the shared metadata. There is no value or font size. Returns null when AnnotCore is
        /// not a signature widget.
        /// </summary>
        internal WidgetSignArgs GetSignEventArgs()
        {
            WidgetSignArgs eventArgs = null;
            if (AnnotCore is CPDFSignatureWidget)
            {
                eventArgs = new WidgetSignArgs();
                CPDFSignatureWidget SignBox = AnnotCore as CPDFSignatureWidget;
                byte[] color = new byte[3];
                if (SignBox.GetWidgetBorderRGBColor(ref color))
                {
                    eventArgs.LineColor = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    eventArgs.LineColor = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (SignBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    eventArgs.BgColor = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    eventArgs.BgColor = Colors.Transparent;
                }
                CTextAttribute textAttrib = SignBox.GetTextAttribute();
                eventArgs.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                eventArgs.FontName = textAttrib.FontName;
                eventArgs.IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                eventArgs.FieldName = SignBox.GetFieldName();
                eventArgs.LineWidth = SignBox.GetBorderWidth();
                eventArgs.BorderStyle = SignBox.GetWidgetBorderStyle();
                eventArgs.AnnotIndex = this.AnnotIndex;
                eventArgs.AnnotVisual = this;

                eventArgs.ClientRect = this.ClientRect;
                eventArgs.PageIndex = this.PageIndex;
                eventArgs.CreateTime = SignBox.GetCreationDate();
                eventArgs.UpdateTime = SignBox.GetModifyDate();
                eventArgs.Author = SignBox.GetAuthor();
                eventArgs.Content = SignBox.GetContent();
                eventArgs.Locked = SignBox.GetIsLocked();
                eventArgs.ReadOnly = SignBox.GetIsReadOnly();

                eventArgs.FormField = GetWidgetFormField(SignBox);
            }
            return eventArgs;
        }
        /// <summary>
        /// Writes back changed signature-field attributes under the same rules as the other types.
        /// Its redraw tail only drops the cached bitmap and redraws, without calling UpdateFormAp;
        /// SaveChangeInternal also skips regenerating the appearance for signature fields.
        /// </summary>
        internal void UpdateWidgetSignInternal(AnnotHandlerEventArgs args)
        {
            WidgetSignArgs newArgs = args as WidgetSignArgs;
            CPDFSignatureWidget CPDFSignatureWidget = AnnotCore as CPDFSignatureWidget;

            if (newArgs != null && CPDFSignatureWidget != null)
            {
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FieldName))
                {
                    CPDFSignatureWidget.SetFieldName(newArgs.FieldName);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
                {
                    System.Windows.Media.Color color = newArgs.LineColor;
                    if (newArgs.LineColor == System.Windows.Media.Colors.Transparent)
                    {
                        CPDFSignatureWidget.ClearWidgetBorderRGBColor();
                    }
                    else
                    {
                        CPDFSignatureWidget.SetWidgetBorderRGBColor(new byte[3] { newArgs.LineColor.R, newArgs.LineColor.G, newArgs.LineColor.B });
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
                {
                    System.Windows.Media.Color color = newArgs.BgColor;
                    if (newArgs.BgColor == System.Windows.Media.Colors.Transparent)
                    {
                        CPDFSignatureWidget.ClearWidgetBgRGBColor();
                    }
                    else
                    {
                        CPDFSignatureWidget.SetWidgetBgRGBColor(new byte[3] { newArgs.BgColor.R, newArgs.BgColor.G, newArgs.BgColor.B });
                    }
                }
                CTextAttribute textAttrib = CPDFSignatureWidget.GetTextAttribute();
                bool fontChanged = false;
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    textAttrib.FontColor = new byte[3] { newArgs.FontColor.R, newArgs.FontColor.G, newArgs.FontColor.B };
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                {
                    textAttrib.FontSize = (float)newArgs.FontSize;
                    fontChanged = true;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || newArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || newArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
                {
                    fontChanged = true;
                }
                if (fontChanged)
                {
                    string originFont = "Helvetica";
                    if (newArgs.FontName.Contains("Times"))
                    {
                        originFont = "Times";
                    }
                    else if (newArgs.FontName.Contains("Courier"))
                    {
                        originFont = "Courier";
                    }
                    textAttrib.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(originFont), newArgs.IsBold, newArgs.IsItalic);
                    if (newArgs.IsNeedSave)
                    {
                        CPDFSignatureWidget.SetTextAttribute(textAttrib);
                    }
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
                {
                    CPDFSignatureWidget.SetBorderWidth((float)newArgs.LineWidth);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.LineStyle))
                {
                    CPDFSignatureWidget.SetWidgetBorderStyle(newArgs.BorderStyle);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
                {
                    CPDFSignatureWidget.SetIsLocked(newArgs.Locked);
                    this.AnnotLocked = newArgs.Locked;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.ReadOnly))
                {
                    CPDFSignatureWidget.SetIsReadOnly(newArgs.ReadOnly);
                    this.AnnotReadOnly = newArgs.ReadOnly;
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.FormField))
                {
                    SetFormField(newArgs.FormField, CPDFSignatureWidget);

                    this.AnnotVisible = IsFormVisible(CPDFSignatureWidget);
                }
                if (newArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    this.AnnotCore.SetAuthor(newArgs.Author);
                }

                if (newArgs.IsNeedSave)
                {
                    this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
                }
                if (newArgs.IsNeedDraw)
                {
                    this.widgetImage = null;
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }

        }
        /// <summary>
        /// Signature attribute dictionary: the shared entries plus font size, font name and the
        /// derived bold and italic.
        /// </summary>
        internal Dictionary<AnnotAttrib, object> GetWidgetSignAttrib()
        {
            Dictionary<AnnotAttrib, object> attribPairs = new Dictionary<AnnotAttrib, object>();
            if (AnnotCore is CPDFSignatureWidget)
            {
                CPDFSignatureWidget SignBox = AnnotCore as CPDFSignatureWidget;
                attribPairs[AnnotAttrib.FieldName] = SignBox.GetFieldName();
                byte[] color = new byte[3];
                if (SignBox.GetWidgetBorderRGBColor(ref color))
                {
                    attribPairs[AnnotAttrib.Color] = System.Windows.Media.Color.FromRgb(color[0], color[1], color[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.Color] = Colors.Transparent;
                }
                byte[] bgcolor = new byte[3];
                if (SignBox.GetWidgetBgRGBColor(ref bgcolor))
                {
                    attribPairs[AnnotAttrib.FillColor] = System.Windows.Media.Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]);
                }
                else
                {
                    attribPairs[AnnotAttrib.FillColor] = Colors.Transparent;
                }
                CTextAttribute textAttrib = SignBox.GetTextAttribute();
                attribPairs[AnnotAttrib.FontColor] = System.Windows.Media.Color.FromRgb(textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]);
                attribPairs[AnnotAttrib.FontSize] = textAttrib.FontSize;
                attribPairs[AnnotAttrib.FontName] = textAttrib.FontName;
                attribPairs[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                attribPairs[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                attribPairs[AnnotAttrib.Thickness] = SignBox.GetBorderWidth();
                attribPairs[AnnotAttrib.LineStyle] = SignBox.GetWidgetBorderStyle();
                attribPairs[AnnotAttrib.Locked] = SignBox.GetIsLocked();
                attribPairs[AnnotAttrib.ReadOnly] = SignBox.GetIsReadOnly();
                attribPairs[AnnotAttrib.FormField] = GetWidgetFormField(SignBox);
                attribPairs[AnnotAttrib.Author] = this.AnnotCore.GetAuthor();
            }
            return attribPairs;
        }
        #endregion Sign Widget


        /// <summary>
        /// Folds the widget's hidden state and three flag bits (values 1, 4 and 32) into one
        /// FormField value; the tests run in order and the first match wins. Bits 32 and 4 together
        /// give HiddenPrintable. Otherwise the hidden state, bit 32 or bit 1 gives Hidden. With
        /// none of these and bit 4 clear the result is VisibleNoPrint, and the case left over, bit
        /// 4 alone, is Visible. Examples: flags 36 give HiddenPrintable, 33 give Hidden, 0 gives
        /// VisibleNoPrint, and 4 gives Visible when the widget is not hidden.
        /// </summary>
        internal static FormField GetWidgetFormField(CPDFWidget widget)
        {
            int flags = widget.GetFlags();
            // Each flag is tested by masking a single bit value out of the flag word.
            bool isInvisible = (flags & 1) != 0;
            bool isHiddenForm = (flags & 32) != 0;
            bool isNoView = (flags & 4) != 0;
            if (isHiddenForm && isNoView)
            {
                return FormField.HiddenPrintable;
            }
            else if (widget.GetIsHidden() || isHiddenForm || isInvisible)
            {
                return FormField.Hidden;
            }
            else if (!widget.GetIsHidden() && !isInvisible && !isHiddenForm && !isNoView)
            {
                return FormField.VisibleNoPrint;
            }
            else
            {
                return FormField.Visible;
            }
        }
        /// <summary>
        /// True when the widget is not hidden and neither bit 1 nor bit 32 is set; bit 4 plays no
        /// part. Visible and VisibleNoPrint therefore read as visible, while Hidden and
        /// HiddenPrintable do not.
        /// </summary>
        internal static bool IsFormVisible(CPDFWidget widget)
        {
            int flags = widget.GetFlags();
            bool isInvisible = (flags & 1) != 0;
            bool isHiddenForm = (flags & 32) != 0;
            return !widget.GetIsHidden() && !isInvisible && !isHiddenForm;
        }
        /// <summary>
        /// Reverse of GetWidgetFormField for three of the four values, editing the flag word read
        /// at the start. Hidden is the exception: it only calls SetIsHidden(true) and leaves the
        /// flags as read.
        /// </summary>
        internal static void SetFormField(FormField field, CPDFWidget widget)
        {
            int flags = widget.GetFlags();
            switch (field)
            {
                case FormField.Hidden:
                    widget.SetIsHidden(true);
                    break;
                case FormField.Visible:
                    // The mask 1|32|2 = 35 clears bits 1, 2 and 32, then bit 4 is set. Example:
                    // flags 39 become 39 & ~35 = 4, then 4|4 = 4, which GetWidgetFormField reads
                    // back as Visible.
                    int visibleMask = (1 << 0) | (1 << 5) | (1 << 1);
                    flags &= ~visibleMask;
                    flags |= (1 << 2);
                    widget.SetFlags(flags);
                    break;
                case FormField.VisibleNoPrint:
                    // The mask 1|32|4|2 = 39 clears all four bits and leaves the others. Example:
                    // flags 44 (32+8+4) become 8, which reads back as VisibleNoPrint.
                    int mask = (1 << 0) | (1 << 5) | (1 << 2) | (1 << 1);
                    flags &= ~mask;
                    widget.SetFlags(flags);
                    break;
                case FormField.HiddenPrintable:
                    // Sets bits 32 and 4 without clearing anything; for example, 0 becomes 36, the
                    // HiddenPrintable pattern.
                    flags |= (1 << 5) | (1 << 2);
                    widget.SetFlags(flags);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Annot Implement

        /// <summary>
        /// AnnotCore must be a CPDFWidget. Its widget type is cached once here and drives every
        /// later dispatch.
        /// </summary>
        public WidgetView(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex) { WidgeType = (AnnotCore as CPDFWidget).WidgeType; }
        /// <summary>
        /// Draw pass. First any open editor is removed, then fill mode starts filling. After that
        /// the cached bitmap is drawn into the DPI-independent PaintRect, after being rendered
        /// again at CurrentZoom if it is null. In effect, the first redraw after IsFormFill is set
        /// opens an editor or toggles a button.
        /// </summary>
        protected override void DrawRaw()
        {
            if (widgetLayer != null)
            {
                // An open adorner editor is taken down before every draw; a Handle method may
                // create a new one right after.
                RemoveClean();
            }
            // FillForm runs before the image check, so a toggle that clears widgetImage is
            // rendered again in this same pass.
            if (IsFormFill) FillForm();
            if (widgetImage == null)
            {
                GetWidgetImage(CurrentZoom);
            }

            // The bitmap, which may have more pixels than the rect, is scaled to fit PaintRect.
            DrawContext?.DrawImage(widgetImage, Helpers.GetDpiUnrelatedRect(PaintRect));
            if (IsFormFieldHighlight && WidgeType != C_WIDGET_TYPE.WIDGET_PUSHBUTTON)
            {
                // The tint alpha 0x28 is 40 of 255, about 16% opaque blue, over the whole widget
                // area.
                DrawContext?.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x28, 0x00, 0x00, 0xff)), null, Helpers.GetDpiUnrelatedRect(PaintRect));
            }
            // In form-edit mouse mode, push buttons whose FormField is Hidden or HiddenPrintable
            // get the same tint, which marks them on screen even though they are hidden.
            if (WidgeType == C_WIDGET_TYPE.WIDGET_PUSHBUTTON && AnnotCore is CPDFPushButtonWidget)
            {
                FormField field = GetWidgetFormField(AnnotCore as CPDFPushButtonWidget);
                PagesViewer viewer = this.VisualParent as PagesViewer;
                if (viewer == null) viewer = this.CurrentPageView;
                if (viewer != null && viewer.MouseMode == MouseModes.FormEditTool)
                {
                    if (field == FormField.Hidden || field == FormField.HiddenPrintable)
                    {
                        DrawContext?.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x28, 0x00, 0x00, 0xff)), null, Helpers.GetDpiUnrelatedRect(PaintRect));
                    }
                }
            }
        }

        protected override void DrawMove()
        {
            base.DrawMove();
        }
        #region GetWidgetImage
        /// <summary>
        /// Renders the widget's normal appearance into a BGRA bitmap and stores it in widgetImage.
        /// Zoom is capped at 5, and each side is doubled and kept at least 1 pixel. A 100×40 rect
        /// at zoom 1.5 becomes 300×120; at zoom 8 the zoom is clamped to 5 and the bitmap is
        /// 1000×400. DrawRaw later scales this bitmap into PaintRect.
        /// </summary>
        private void GetWidgetImage(double zoom)
        {
            zoom = Math.Min(zoom, 5);
            int width = (int)(this.ClientRect.Width * zoom) * 2;
            width = width < 1 ? 1 : width;
            int height = (int)(this.ClientRect.Height * zoom) * 2;
            height = height < 1 ? 1 : height;
            Rect imageRect = new Rect(0, 0, width, height);
            // The size rect is turned by -90° per quarter-turn of page rotation. Its bounding box
            // swaps width and height for odd quarter-turns, so the 300×120 example renders as
            // 120×300 on a page with rotation 1. Only the size of the result is used.
            Matrix matrix = new Matrix();
            matrix.RotateAt(-90 * this.AnnotCore.Page.Rotation, (this.PaintRect.Left + this.PaintRect.Right) / 2,
                (this.PaintRect.Top + this.PaintRect.Bottom) / 2);
            imageRect.Transform(matrix);
            // Four bytes per pixel, matching PixelFormats.Bgra32 and the stride of width × 4
            // passed to WritePixels.
            byte[] numArray = new byte[(int)imageRect.Width * (int)imageRect.Height * 4];
            (this.AnnotCore as CPDFWidget)?.RenderAnnot((int)imageRect.Width, (int)imageRect.Height, numArray, CPDFAppearanceType.Normal);
            WriteableBitmap bit = new WriteableBitmap((int)imageRect.Width, (int)imageRect.Height, Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);
            bit.WritePixels(new Int32Rect(0, 0, (int)imageRect.Width, (int)imageRect.Height), numArray, (int)imageRect.Width * 4, 0);
            // The page rotation is cast to the WPF Rotation enum (0 to 3 quarter-turns) and passed
            // with the bitmap to CommonTools.RotateImage; its result becomes the cache.
            this.widgetImage = CommonTools.RotateImage(bit, (System.Windows.Media.Imaging.Rotation)this.AnnotCore.Page.Rotation);
        }
        /// <summary>
        /// Renders again only when the zoom really changes, and does so before the base class
        /// applies the new zoom; the render uses the new value, not CurrentZoom.
        /// </summary>
        public override void ArrangeZoom(double zoom)
        {
            if (zoom != CurrentZoom)
            {
                GetWidgetImage(zoom);
                base.ArrangeZoom(zoom);
            }
        }

        /// <summary>
        /// After a successful base save, regenerates the appearance stream for every widget type
        /// except signature fields, then renders the bitmap again at the given zoom. A false result
        /// leaves both as they were.
        /// </summary>
        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            bool result = base.SaveChangeInternal(CurrentZoom);
            if (result)
            {
                CPDFWidget widget = AnnotCore as CPDFWidget;
                if (widget != null && widget.WidgeType != C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS)
                {
                    widget.UpdateFormAp();
                }
                GetWidgetImage(CurrentZoom);
            }
            return result;
        }
        #endregion GetWidgetImage
        /// <summary>
        /// In fill mode a press fills the form; otherwise the base press handling runs.
        /// </summary>
        public override void HandleAnnotPress(Point ClickPoint)
        {
            if (IsFormFill)
            {
                FillForm();
            }
            else
            {
                base.HandleAnnotPress(ClickPoint);
            }
        }
        /// <summary>
        /// Loads the editor styling fields from the widget. Does nothing if AnnotCore is not a
        /// CPDFWidget, which leaves the earlier values in place.
        /// </summary>
        private void GetWidgetProperties()
        {
            CPDFWidget widget = AnnotCore as CPDFWidget;
            if (widget != null)
            {
                CTextAttribute textAttrib = widget.GetTextAttribute();
                byte Transparency = widget.GetTransparency();
                // A stored size of 0 defaults to 14 pt. Points are converted to WPF units by 96/72
                // and scaled by zoom, so 12 pt at zoom 1.5 gives 12 × 1.5 × 96 / 72 = 24.
                fontSize = textAttrib.FontSize == 0 ? 14 : textAttrib.FontSize;
                fontSize *= CurrentZoom * 96 / 72;

                // The widget's transparency byte becomes the alpha of the font colour; the
                // background and border brushes are fully opaque.
                fontColor = new SolidColorBrush(Color.FromArgb(Transparency, textAttrib.FontColor[0], textAttrib.FontColor[1], textAttrib.FontColor[2]));
                byte[] bgcolor = new byte[3];
                if (widget.GetWidgetBgRGBColor(ref bgcolor))
                {
                    bgColor = new SolidColorBrush(Color.FromRgb(bgcolor[0], bgcolor[1], bgcolor[2]));
                }
                else
                {
                    // This is Brushes.Transparent itself, not a new brush, so the editors can
                    // detect it by reference and put white in its place.
                    bgColor = Brushes.Transparent;
                }
                byte[] bordercolor = new byte[3];
                if (widget.GetWidgetBorderRGBColor(ref bordercolor))
                {
                    borderColor = new SolidColorBrush(Color.FromRgb(bordercolor[0], bordercolor[1], bordercolor[2]));
                }
                else
                {
                    borderColor = Brushes.Transparent;
                }
                // Courier, Helvetica and Times font types map to Courier New, Arial and Times New
                // Roman; any other type falls back to Arial.
                fontName = "Arial";
                switch (CTextAttribute.CFontNameHelper.GetFontType(textAttrib.FontName))
                {
                    case CTextAttribute.CFontNameHelper.FontType.Courier:
                        fontName = "Courier New";
                        break;

                    case CTextAttribute.CFontNameHelper.FontType.Helvetica:
                        fontName = "Arial";
                        break;

                    case CTextAttribute.CFontNameHelper.FontType.Times_Roman:
                        fontName = "Times New Roman";
                        break;

                    default:
                        fontName = "Arial";
                        break;
                }
                IsBold = CTextAttribute.CFontNameHelper.IsBold(textAttrib.FontName);
                IsItalic = CTextAttribute.CFontNameHelper.IsItalic(textAttrib.FontName);
                // The border width is applied evenly to all four sides.
                borderThickness = new Thickness(widget.GetBorderWidth());
            }
        }
        #region 填写表单
        /// <summary>
        /// Entry point for user filling. It needs the SDK fill-form licence flag (without it only a
        /// trace message is written) and a widget that is not read-only. prevArgs is taken before
        /// any change so it can be the before half of the undo entry. Radio buttons and check boxes
        /// toggle at once and are recorded here with IsChecked as the changed attribute. Text,
        /// combo and list fields only open an editor whose handlers record the change later.
        /// Signature fields raise a click event, and push buttons do nothing.
        /// </summary>
        private void FillForm()
        {
            if (!CPDFSDKVerifier.FillForm)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            // Read-only widgets ignore filling without any message.
            if (AnnotReadOnly) return;
            bool saveChange = true;
            // The snapshot must be taken here, before HandleRadioButton or HandleCheckBox flips
            // the state.
            AnnotHandlerEventArgs prevArgs = GetAnnotEventArgs();
            switch (WidgeType)
            {
                case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                    saveChange = false;
                    break;
                case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                    HandleRadioButton();
                    // Marks IsChecked as the only changed attribute, so undo restores just the
                    // checked state.
                    prevArgs.ChangedAttribList = new List<AnnotAttrib>() { AnnotAttrib.IsChecked };
                    break;
                case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                    HandleCheckBox();
                    prevArgs.ChangedAttribList = new List<AnnotAttrib>() { AnnotAttrib.IsChecked };
                    break;
                case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                    saveChange = false;
                    HandleTextField();
                    break;
                case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                    saveChange = false;
                    HandleComboBox();
                    break;
                case C_WIDGET_TYPE.WIDGET_LISTBOX:
                    saveChange = false;
                    HandleListBox();
                    break;
                case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                    saveChange = false;
                    HandleSignClick();
                    break;
                default:
                    saveChange = false;
                    break;
            }


            // Only the immediate toggles are saved here; the editors call SaveFormInput themselves
            // once a value is committed.
            if (saveChange)
            {
                SaveFormInput(prevArgs);
            }
        }
        /// <summary>
        /// Records one Modify undo entry that pairs prevArgs (before) with a fresh snapshot
        /// (after), marks the document as savable, and broadcasts the change. The after snapshot
        /// borrows prevArgs' ChangedAttribList, so both halves list the same attributes. Does
        /// nothing when the visual parent is not a PagesViewer.
        /// </summary>
        private void SaveFormInput(AnnotHandlerEventArgs prevArgs)
        {
            PagesViewer viewer = this.VisualParent as PagesViewer;
            if (viewer != null)
            {
                // The savable flag is set on the parent view's undo manager, while the entry
                // itself is added through the viewer's UndoManager below.
                viewer.ParentView.UndoManager.CanSave = true;

                AnnotHandlerEventArgs arg = GetAnnotEventArgs();
                arg.ChangedAttribList = prevArgs.ChangedAttribList;
                AnnotSyncEvent syncArgs = new AnnotSyncEvent();
                UndoHistoryItem item = new UndoHistoryItem();
                item.Action = ActionType.Modify;
                item.DataPrev = prevArgs;
                item.DataCurrent = arg;
                // The sync event carries this view's attribute event plus a one-item history group
                // that holds the same undo item.
                syncArgs.AnnotEvent = AnnotAttribEvent.GetAnnotAttribEvent(new List<VisualElement> { this });
                syncArgs.HistoryItemGroup = new UndoHistoryItemGroup(item);
                viewer.UndoManager.AddChange(item);

                viewer.InvokeAnnotSyncChanged(syncArgs);
            }
        }
        /// <summary>
        /// Opens a WPF ComboBox over the widget in the parent's adorner layer. It lists the
        /// widget's item texts at the zoom-scaled font size and shows the selected item's text. The
        /// control is sized to the widget rect as it would be before page rotation and then turned
        /// with the page, so its text follows the page's orientation.
        /// </summary>
        private void HandleComboBox()
        {
            widgetCanvas = new Canvas();
            selectionComboBox = new ComboBox();

            CPDFComboBoxWidget comBox = AnnotCore as CPDFComboBoxWidget;

            CWidgetItem[] items = comBox.LoadWidgetItems();


            GetWidgetProperties();
            if (items != null)
            {
                foreach (CWidgetItem item in items)
                {
                    ComboBoxItem comboxItem = new ComboBoxItem();
                    comboxItem.FontSize = fontSize;
                    comboxItem.Content = item.Text;
                    selectionComboBox.Items.Add(comboxItem);
                }
            }
            // Placement under page rotation: the rect's size is turned by -90° per quarter-turn to
            // get the unrotated control size, so a 200×50 rect with rotation 1 gives a 50×200
            // control. Left = rect.Left + 100 - 25 and Top = rect.Top + 25 - 100 put the control's
            // centre on the rect's centre. The render transform set below then turns the control
            // +90° about its own centre so that it covers the 200×50 rect.
            Rect rect = Helpers.GetDpiUnrelatedRect(this.PaintRect);
            RotateTransform rotate = new RotateTransform();
            rotate.Angle = -90 * this.AnnotCore.Page.Rotation;
            rotate.CenterX = rect.Width / 2;
            rotate.CenterY = rect.Height / 2;
            Rect newBounds = rotate.TransformBounds(rect);
            // Text shows the selected item's display text, or nothing when no item is selected.
            selectionComboBox.Text = comBox.GetSelectedItem()?.Text;
            selectionComboBox.FontSize = fontSize;
            selectionComboBox.Foreground = fontColor;
            selectionComboBox.BorderBrush = borderColor;
            // White replaces a transparent background. The reference test works because
            // GetWidgetProperties assigns Brushes.Transparent itself.
            selectionComboBox.Background = (bgColor == Brushes.Transparent ? Brushes.White : bgColor);
            selectionComboBox.BorderThickness = borderThickness;

            selectionComboBox.FontFamily = new FontFamily(fontName);
            selectionComboBox.FontStyle = IsItalic ? FontStyles.Italic : FontStyles.Normal;
            selectionComboBox.FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal;

            selectionComboBox.RenderTransform = rotate;
            selectionComboBox.Width = newBounds.Width;
            selectionComboBox.Height = newBounds.Height;
            selectionComboBox.SetValue(Canvas.LeftProperty, rect.Left + rotate.CenterX - newBounds.Width / 2);
            selectionComboBox.SetValue(Canvas.TopProperty, rect.Top + rotate.CenterY - newBounds.Height / 2);
            // The same transform object is reused. After newBounds was computed with the negative
            // angle, it is reset to the positive angle about the control's centre, and these final
            // values are what render.
            rotate.Angle = 90 * this.AnnotCore.Page.Rotation;
            rotate.CenterX = newBounds.Width / 2;
            rotate.CenterY = newBounds.Height / 2;
            selectionComboBox.RenderTransform = rotate;

            // Picking an item writes it to the widget and records undo in
            // SelectionComboBox_SelectionChanged.
            selectionComboBox.SelectionChanged += new SelectionChangedEventHandler(SelectionComboBox_SelectionChanged);

            widgetCanvas.Children.Add(selectionComboBox);


            // The adorner layer above the parent viewer hosts the editor. Any presenter left from
            // an earlier activation is removed before the new one is added, and the stored
            // widgetLayer is what lets the next DrawRaw remove this editor.
            widgetLayer = AdornerLayer.GetAdornerLayer(this.VisualParent as Visual);
            if (widgetLayer != null && widgetPresenter != null)
            {
                widgetLayer.Remove(widgetPresenter);
            }
            // The new presenter wraps the canvas, which holds the positioned control.
            widgetPresenter = new AdornerContentPresenter(this.VisualParent as UIElement);
            widgetPresenter.VisualContent = widgetCanvas;
            widgetLayer.Add(widgetPresenter);
        }
        /// <summary>
        /// List-box version of HandleComboBox. It adds one ListBoxItem per widget item and
        /// preselects the item whose text equals the current selection's text, then applies the
        /// same rotation, styling and adorner placement.
        /// </summary>
        private void HandleListBox()
        {
            widgetCanvas = new Canvas();
            selectionListBox = new ListBox();

            CPDFListBoxWidget listBox = AnnotCore as CPDFListBoxWidget;

            CWidgetItem[] items = listBox.LoadWidgetItems();

            GetWidgetProperties();
            string curValue = listBox.GetSelectedItem()?.Text;
            if (items != null)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    ListBoxItem listBoxItem = new ListBoxItem();
                    listBoxItem.FontSize = fontSize;
                    listBoxItem.Content = items[i].Text;
                    selectionListBox.Items.Add(listBoxItem);
                    // Items are matched by text only; if several items share that text, the last
                    // one ends up selected.
                    if (curValue == items[i].Text)
                    {
                        // SelectedIndex is set before the SelectionChanged handler is attached, so
                        // preselecting neither writes to the widget nor records undo.
                        selectionListBox.SelectedIndex = i;
                    }
                }
            }
            Rect rect = Helpers.GetDpiUnrelatedRect(this.PaintRect);
            RotateTransform rotate = new RotateTransform();
            rotate.Angle = -90 * this.AnnotCore.Page.Rotation;
            rotate.CenterX = rect.Width / 2;
            rotate.CenterY = rect.Height / 2;
            Rect newBounds = rotate.TransformBounds(rect);

            selectionListBox.FontSize = fontSize;
            selectionListBox.Foreground = fontColor;
            selectionListBox.BorderBrush = borderColor;
            selectionListBox.Background = (bgColor == Brushes.Transparent ? Brushes.White : bgColor);
            selectionListBox.BorderThickness = borderThickness;

            selectionListBox.FontFamily = new FontFamily(fontName);
            selectionListBox.FontStyle = IsItalic ? FontStyles.Italic : FontStyles.Normal;
            selectionListBox.FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal;

            selectionListBox.RenderTransform = rotate;
            selectionListBox.Width = newBounds.Width;
            selectionListBox.Height = newBounds.Height;
            selectionListBox.SetValue(Canvas.LeftProperty, rect.Left + rotate.CenterX - newBounds.Width / 2);
            selectionListBox.SetValue(Canvas.TopProperty, rect.Top + rotate.CenterY - newBounds.Height / 2);
            rotate.Angle = 90 * this.AnnotCore.Page.Rotation;
            rotate.CenterX = newBounds.Width / 2;
            rotate.CenterY = newBounds.Height / 2;
            selectionListBox.RenderTransform = rotate;

            // Attached only after the preselection above, so only choices the user makes reach
            // SelectionListBox_SelectionChanged.
            selectionListBox.SelectionChanged += new SelectionChangedEventHandler(SelectionListBox_SelectionChanged);

            widgetCanvas.Children.Add(selectionListBox);


            widgetLayer = AdornerLayer.GetAdornerLayer(this.VisualParent as Visual);
            if (widgetLayer != null && widgetPresenter != null)
            {
                widgetLayer.Remove(widgetPresenter);
            }
            widgetPresenter = new AdornerContentPresenter(this.VisualParent as UIElement);
            widgetPresenter.VisualContent = widgetCanvas;
            widgetLayer.Add(widgetPresenter);
        }
        /// <summary>
        /// Opens a WPF TextBox over a text field, styled and placed like the combo and list
        /// editors. Loaded gives it focus with the caret at the end, and LostFocus is where the
        /// typed text is committed.
        /// </summary>
        private void HandleTextField()
        {
            widgetCanvas = new Canvas();
            textFieldBox = new TextBox();
            // Both handlers are attached before the control enters the tree, so Loaded fires on
            // its first layout.
            textFieldBox.Loaded += new RoutedEventHandler(TextFieldBox_Loaded);
            textFieldBox.LostFocus += new RoutedEventHandler(TextFieldBox_LostFocus);
            CPDFTextWidget textBox = AnnotCore as CPDFTextWidget;
            Rect rect = Helpers.GetDpiUnrelatedRect(this.PaintRect);
            RotateTransform rotate = new RotateTransform();
            rotate.Angle = -90 * this.AnnotCore.Page.Rotation;
            rotate.CenterX = rect.Width / 2;
            rotate.CenterY = rect.Height / 2;
            Rect newBounds = rotate.TransformBounds(rect);

            GetWidgetProperties();

            textFieldBox.FontSize = fontSize;
            textFieldBox.Foreground = fontColor;
            textFieldBox.BorderBrush = borderColor;
            textFieldBox.Background = (bgColor == Brushes.Transparent ? Brushes.White : bgColor);
            textFieldBox.BorderThickness = borderThickness;
            // The editor starts with the widget's current text; TextFieldBox_LostFocus compares
            // against this same source.
            textFieldBox.Text = textBox.Text;

            textFieldBox.FontFamily = new FontFamily(fontName);
            textFieldBox.FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal;
            textFieldBox.FontStyle = IsItalic ? FontStyles.Italic : FontStyles.Normal;

            // A background whose colour equals Colors.Transparent is replaced with light grey
            // 235,235,235.
            if ((textFieldBox.Background as SolidColorBrush).Color == Colors.Transparent)
            {
                textFieldBox.Background = new SolidColorBrush(Color.FromRgb(235, 235, 235));
            }

            // Multi-line fields accept Enter and wrap; single-line fields centre the text
            // vertically.
            if (textBox.IsMultiLine)
            {
                textFieldBox.AcceptsReturn = true;
                textFieldBox.TextWrapping = TextWrapping.Wrap;
            }
            else
            {
                textFieldBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            }
            // Left, right and centre map directly; any other alignment value keeps the TextBox
            // default.
            switch (textBox.Alignment)
            {
                case C_TEXT_ALIGNMENT.ALIGNMENT_LEFT:
                    textFieldBox.TextAlignment = TextAlignment.Left;
                    break;
                case C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT:
                    textFieldBox.TextAlignment = TextAlignment.Right;
                    break;
                case C_TEXT_ALIGNMENT.ALIGNMENT_CENTER:
                    textFieldBox.TextAlignment = TextAlignment.Center;
                    break;
                default:
                    break;
            }

            // Same rotation placement as in HandleComboBox: the control is sized to the unrotated
            // bounds, centred on the rect, then turned with the page.
            textFieldBox.RenderTransform = rotate;
            textFieldBox.Width = newBounds.Width;
            textFieldBox.Height = newBounds.Height;
            textFieldBox.SetValue(Canvas.LeftProperty, rect.Left + rotate.CenterX - newBounds.Width / 2);
            textFieldBox.SetValue(Canvas.TopProperty, rect.Top + rotate.CenterY - newBounds.Height / 2);
            rotate.Angle = 90 * this.AnnotCore.Page.Rotation;
            rotate.CenterX = newBounds.Width / 2;
            rotate.CenterY = newBounds.Height / 2;
            textFieldBox.RenderTransform = rotate;

            widgetCanvas.Children.Add(textFieldBox);

            widgetLayer = AdornerLayer.GetAdornerLayer(this.VisualParent as Visual);
            if (widgetLayer != null && widgetPresenter != null)
            {
                widgetLayer.Remove(widgetPresenter);
            }
            widgetPresenter = new AdornerContentPresenter(this.VisualParent as UIElement);
            widgetPresenter.VisualContent = widgetCanvas;
            // Unlike the combo and list editors, this one is not added when no adorner layer is
            // found.
            widgetLayer?.Add(widgetPresenter);
        }
        /// <summary>
        /// Toggles this radio button. Every same-named button on every page is first set to
        /// unchecked through the viewer, then this one gets the inverse of its previous state, so
        /// clicking a checked button leaves the whole group unchecked. The appearance stream is
        /// regenerated, every radio WidgetView in the viewer is redrawn, and then this view is
        /// redrawn.
        /// </summary>
        private void HandleRadioButton()
        {
            CPDFRadioButtonWidget radio = AnnotCore as CPDFRadioButtonWidget;
            PagesViewer viewer = this.VisualParent as PagesViewer;
            // The new state is computed before the group reset; after the reset every button in
            // the group would read as unchecked.
            bool check = !radio.IsChecked();
            if (viewer != null)
            {
                int pageCount = viewer.Document.PageCount;
                for (int i = 0; i < pageCount; i++)
                {
                    viewer.SetFormButtonChecked(i, viewer.Document, radio.GetFieldName(), false);
                }
            }
            // Sets the state after the group reset so this button keeps its new value.
            radio.SetChecked(check);
            // Regenerates the appearance so the redraws below render the new state.
            radio.UpdateFormAp();
            if (viewer != null)
            {
                foreach (VisualElement element in viewer.AnnotControlList)
                {
                    if (element != null && element is WidgetView)
                    {
                        WidgetView widgetView = (WidgetView)element;
                        if (widgetView.WidgeType == C_WIDGET_TYPE.WIDGET_RADIOBUTTON)
                        {
                            // Each radio view drops its cache and leaves fill mode. Clearing
                            // IsFormFill before DrawRaw keeps the redraw from entering FillForm
                            // again.
                            widgetView.widgetImage = null;
                            widgetView.IsFormFill = false;
                            widgetView.OpenDraw();

                            // Drawing is clipped to the view's PaintOffset rect in DPI-independent
                            // units.
                            RectangleGeometry rectGeometry = new RectangleGeometry();
                            rectGeometry.Rect = Helpers.GetDpiUnrelatedRect(widgetView.PaintOffset);
                            widgetView.DrawContext?.PushClip(rectGeometry);
                            widgetView.DrawRaw();
                            widgetView.DrawContext?.Pop();
                            widgetView.CloseDraw();
                        }
                    }
                }
            }
            // This view is redrawn directly as well, which also covers the case with no
            // PagesViewer parent.
            this.widgetImage = null;
            this.IsFormFill = false;
            this.OpenDraw();
            RectangleGeometry rectangle = new RectangleGeometry();
            rectangle.Rect = Helpers.GetDpiUnrelatedRect(this.PaintOffset);
            this.DrawContext?.PushClip(rectangle);
            this.DrawRaw();
            this.DrawContext?.Pop();
            this.CloseDraw();
        }
        /// <summary>
        /// Toggles this check box and pushes the same new state to every same-named box on every
        /// page. It then regenerates the appearance stream and redraws every check-box view in the
        /// viewer, followed by this view. Example: an unchecked box named "agree" that appears on
        /// pages 1 and 3 becomes checked on both.
        /// </summary>
        private void HandleCheckBox()
        {
            CPDFCheckBoxWidget checkBox = AnnotCore as CPDFCheckBoxWidget;
            PagesViewer viewer = this.VisualParent as PagesViewer;
            bool check = !checkBox.IsChecked();
            if (viewer != null)
            {
                int pageCount = viewer.Document.PageCount;
                for (int i = 0; i < pageCount; i++)
                {
                    // Unlike the radio path, the group receives the new state itself rather than
                    // being cleared.
                    viewer.SetFormButtonChecked(i, viewer.Document, checkBox.GetFieldName(), check);
                }
            }
            // This widget is set too, which also covers the case with no PagesViewer parent.
            checkBox.SetChecked(check);
            checkBox.UpdateFormAp();
            if (viewer != null)
            {
                foreach (VisualElement element in viewer.AnnotControlList)
                {
                    if (element != null && element is WidgetView)
                    {
                        WidgetView widgetView = (WidgetView)element;
                        if (widgetView.WidgeType == C_WIDGET_TYPE.WIDGET_CHECKBOX)
                        {
                            widgetView.widgetImage = null;
                            widgetView.IsFormFill = false;
                            widgetView.OpenDraw();

                            RectangleGeometry rectGeometry = new RectangleGeometry();
                            rectGeometry.Rect = Helpers.GetDpiUnrelatedRect(widgetView.PaintOffset);
                            widgetView.DrawContext?.PushClip(rectGeometry);
                            widgetView.DrawRaw();
                            widgetView.DrawContext.Pop();
                            widgetView.CloseDraw();
                        }
                    }
                }
            }
            this.widgetImage = null;
            this.IsFormFill = false;
            this.OpenDraw();
            RectangleGeometry rectangle = new RectangleGeometry();
            rectangle.Rect = Helpers.GetDpiUnrelatedRect(this.PaintOffset);
            this.DrawContext?.PushClip(rectangle);
            this.DrawRaw();
            this.DrawContext?.Pop();
            this.CloseDraw();
        }

        /// <summary>
        /// Raises the viewer's widget click event with a signature snapshot whose Sign points at
        /// this signature widget, then leaves fill mode and redraws. The event is raised only with
        /// a PagesViewer parent; the redraw always happens.
        /// </summary>
        private void HandleSignClick()
        {
            PagesViewer viewer = this.VisualParent as PagesViewer;

            if (viewer != null)
            {
                // The cast gives null when the snapshot is not a WidgetSignArgs; Sign is then not
                // set and null is passed to the handler.
                WidgetSignArgs widgetCClickEvent = GetAnnotEventArgs() as WidgetSignArgs;
                if (widgetCClickEvent != null)
                {
                    widgetCClickEvent.Sign = AnnotCore as CPDFSignatureWidget;
                }
                viewer.InvokeWidgetClickHander(widgetCClickEvent);
            }
            this.widgetImage = null;
            this.IsFormFill = false;
            this.OpenDraw();
            RectangleGeometry rectangle = new RectangleGeometry();
            rectangle.Rect = Helpers.GetDpiUnrelatedRect(this.PaintOffset);
            this.DrawContext?.PushClip(rectangle);
            this.DrawRaw();
            this.DrawContext?.Pop();
            this.CloseDraw();
        }
        /// <summary>
        /// Focuses the new editor once it is in the tree and moves the caret past the last
        /// character.
        /// </summary>
        private void TextFieldBox_Loaded(object sender, RoutedEventArgs e)
        {
            textFieldBox.Focus();
            textFieldBox.CaretIndex = textFieldBox.Text.Length;
        }
        /// <summary>
        /// Commits the editor text when it differs from the widget text; unchanged text records
        /// nothing and causes no redraw. The before snapshot is taken before SetText so that undo
        /// restores the old text. Then the appearance is regenerated, the cache dropped, one undo
        /// entry with Text as the changed attribute recorded, and the view redrawn, which also
        /// removes the editor through RemoveClean in DrawRaw.
        /// </summary>
        private void TextFieldBox_LostFocus(object sender, RoutedEventArgs e)
        {
            string curText = (AnnotCore as CPDFTextWidget).Text;
            if (curText != textFieldBox.Text)
            {
                AnnotHandlerEventArgs prevArgs = GetAnnotEventArgs();
                // Text is the only attribute the undo entry lists, so undoing leaves the other
                // properties alone.
                prevArgs.ChangedAttribList = new List<AnnotAttrib>()
                {
                    AnnotAttrib.Text
                };
                (AnnotCore as CPDFTextWidget).SetText(textFieldBox.Text);
                (AnnotCore as CPDFWidget)?.UpdateFormAp();
                // The cache is cleared after UpdateFormAp so the redraw below renders the
                // committed text.
                widgetImage = null;

                // Recorded before the redraw, so the undo entry exists even if drawing fails.
                SaveFormInput(prevArgs);

                // Redraw clipped to PaintOffset; DrawRaw's RemoveClean takes down the editor as
                // part of this pass.
                OpenDraw();
                RectangleGeometry rectangle = new RectangleGeometry();
                rectangle.Rect = Helpers.GetDpiUnrelatedRect(this.PaintOffset);
                DrawContext?.PushClip(rectangle);
                DrawRaw();
                DrawContext?.Pop();
                CloseDraw();
            }
        }
        /// <summary>
        /// Writes the chosen index to the combo widget and records undo; the before snapshot is
        /// taken first so that it holds the previous selection. The cache is cleared but nothing is
        /// redrawn here, so the new look appears on the next draw. A SelectedIndex of -1 is passed
        /// on unchanged.
        /// </summary>
        private void SelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectIndex = selectionComboBox.SelectedIndex;
            AnnotHandlerEventArgs prevArgs = GetAnnotEventArgs();
            (AnnotCore as CPDFComboBoxWidget).SelectItem(selectIndex);
            (AnnotCore as CPDFWidget).UpdateFormAp();
            SaveFormInput(prevArgs);
            widgetImage = null;
        }
        /// <summary>
        /// List-box version of the combo handler: it captures the before state, writes the index,
        /// regenerates the appearance, records undo, and leaves the redraw to the next draw.
        /// </summary>
        private void SelectionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectIndex = selectionListBox.SelectedIndex;
            AnnotHandlerEventArgs prevArgs = GetAnnotEventArgs();
            (AnnotCore as CPDFListBoxWidget).SelectItem(selectIndex);
            (AnnotCore as CPDFWidget).UpdateFormAp();
            SaveFormInput(prevArgs);
            widgetImage = null;
        }
        #endregion

        /// <summary>
        /// Takes down an open editor if there is one and clears both references, so DrawRaw no
        /// longer sees an editor. Focus moves to the viewer, or to CurrentPageView, before the
        /// presenter is removed, so the editor gives up focus while it is still in the tree; for a
        /// text field this is the LostFocus path that commits typed text.
        /// </summary>
        public override void RemoveClean()
        {

            if (widgetLayer != null && widgetPresenter != null)
            {
                PagesViewer viewer = VisualParent as PagesViewer;
                if (viewer == null) viewer = CurrentPageView;
                // With neither viewer available, focus is not moved but the presenter is still
                // removed.
                viewer?.Focus();
                widgetLayer.Remove(widgetPresenter);
                widgetLayer = null;
                widgetPresenter = null;
            }
        }
        /// <summary>
        /// Picks the snapshot builder by WidgeType; a type not listed gives null.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            switch (WidgeType)
            {
                case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                    return GetRadioButtonEventArgs();
                case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                    return GetCheckBoxEventArgs();
                case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                    return GetTextFieldEventArgs();
                case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                    return GetPushButtonEventArgs();
                case C_WIDGET_TYPE.WIDGET_LISTBOX:
                    return GetListBoxEventArgs();
                case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                    return GetComboBoxEventArgs();
                case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                    return GetSignEventArgs();
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Routes an update to the type-specific writer. Each writer ignores args of the wrong
        /// class, and a type not listed does nothing.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            switch (WidgeType)
            {
                case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                    UpdateWidgetRadioButtonInternal(Args);
                    break;
                case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                    UpdateWidgetCheckBoxInternal(Args);
                    break;
                case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                    UpdateWidgetTextFieldInternal(Args);
                    break;
                case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                    UpdateWidgetPushButtonInternal(Args);
                    break;
                case C_WIDGET_TYPE.WIDGET_LISTBOX:
                    UpdateWidgetListBoxInternal(Args);
                    break;
                case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                    UpdateWidgetComboBoxInternal(Args);
                    break;
                case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                    UpdateWidgetSignInternal(Args);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Returns the type-specific attribute dictionary, or the base implementation's result for
        /// a type not listed.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            switch (WidgeType)
            {
                case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                    return GetWidgetRadioButtonAttrib();
                case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                    return GetWidgetCheckBoxAttrib();
                case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                    return GetWidgetTextFieldAttrib();
                case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                    return GetWidgetPushButtonAttrib();
                case C_WIDGET_TYPE.WIDGET_LISTBOX:
                    return GetWidgetListBoxAttrib();
                case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                    return GetWidgetComboBoxAttrib();
                case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                    return GetWidgetSignAttrib();
                default:
                    break;
            }
            return base.GetAnnotAttrib();
        }
        #endregion Annot Implement
    }
}
