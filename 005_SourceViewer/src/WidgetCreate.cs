/*
 * A WPF drawing tool for creating PDF form fields (radio button, check box, text box, combo box,
 * list box, push button, signature) by dragging a rectangle over a page. While the user drags,
 * DrawRaw paints a dashed crosshair through the start point and a solid outline of the current
 * bounds. ProcessSave converts those screen bounds into page space in ClientRect, and SaveInternal
 * picks a per-type save method from the runtime type of AnnotArgs. Each save method creates the
 * widget on the page, copies colours, border, field name, font and permissions from the event
 * args, and stores a clone of the args in CreatedArgs, which GetAnnotEventArgs hands out.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;


namespace MiveVo
{
    /// <summary>
    /// 创建表单矩形批注工具。
    /// </summary>
    class WidgetCreate : SimpleShapeCreate
    {
        #region Constructors. 

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="Args">annot event args</param>

        public WidgetCreate(AnnotHandlerEventArgs Args)
            : base(Args) 
        {
            // Both pens use the same blue at 1 unit thick; they differ only in that the move pen
            // is dashed, so the crosshair and the field outline can be told apart.
            ActiveMovePen = new Pen(new SolidColorBrush(Color.FromRgb(71, 126, 222)), 1);
            ActiveWidgetPen = new Pen(new SolidColorBrush(Color.FromRgb(71, 126, 222)), 1);
            // The dash is set after construction, so only ActiveMovePen (the crosshair) is dashed
            // and the rectangle pen stays solid.
            ActiveMovePen.DashStyle = DashStyles.Dash;
        }

        #endregion

        #region Public Methods. 

        /// <summary>
        /// Draw Raw For Render Create Annot
        /// </summary>
        protected override void DrawRaw()
        {
            // This is a direct cast, so a parent that is not a PagesViewer throws here; a null
            // parent passes the cast and skips all drawing.
            PagesViewer viewer = (PagesViewer)VisualParent;
            if (viewer != null)
            {
                // The two lines form a crosshair through StartPoint that spans the whole viewport,
                // one horizontal at StartPoint.Y and one vertical at StartPoint.X; each call is
                // skipped when DrawContext is null.
                DrawContext?.DrawLine(ActiveMovePen, new Point(0, StartPoint.Y), new Point(viewer.ViewportWidth, StartPoint.Y));
                DrawContext?.DrawLine(ActiveMovePen, new Point(StartPoint.X, 0), new Point(StartPoint.X, viewer.ViewportHeight));

                // Width and height come from mRight - mLeft and mDown - mUp, so the outline
                // follows the current drag bounds in viewer coordinates.
                Rect rect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
                DrawContext?.DrawRectangle(null, ActiveWidgetPen, rect);
            }
        }

        /// <summary>
        /// Generate Creat Annot Widget
        /// </summary>
        public override void Created()
        {
            // Finishing creation only redraws the preview; nothing is written to the document
            // until ProcessSave runs.
            Draw();
        }

        /// <summary>
        /// Save Current Create Annot
        /// </summary>
        /// <returns>Save:True</returns>
        public override bool ProcessSave()
        {
            // CalcVisualBound runs before the bounds fields are read, so the rectangle built next
            // uses whatever bounds it has just computed.
            CalcVisualBound();

            // The drag rectangle is first passed through the DPI helper, and only then moved into
            // page space.
            Rect annotRect = Helpers.GetDpiRelatedRect(new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp));
            // Page offset is removed, the result is divided by zoom, then the crop offset is
            // added; for example, left 250, PageBound.Left 50, ZoomFactor 2 and CropLeft 10 give
            // (250 - 50) / 2 + 10 = 110, and a width of 80 becomes 40.
            ClientRect = new Rect((annotRect.Left - PageBound.Left) / ZoomFactor + CropLeft, (annotRect.Top - PageBound.Top) / ZoomFactor + CropTop, 
                annotRect.Width / ZoomFactor, annotRect.Height / ZoomFactor);
            // The result of ProcessSave is whatever SaveInternal returns: true only when one of
            // the typed save methods created a widget.
            return SaveInternal();
        }

        /// <summary>
        /// 保存功能
        /// </summary>
        internal override bool SaveInternal()
        {
            // Any exception thrown while saving is swallowed, and the method then returns false.
            // This includes a bad FontName or an unparsable page number further down.
            try
            {
                // The first args type that matches decides which save method runs. A size of 5 or
                // less on either axis counts as a click rather than a drag, and that side is
                // replaced by a per-type default passed through GetDpiRelatedNum.
                if (AnnotArgs is WidgetRadioButtonArgs)
                {
                    // Radio buttons default to 30 by 30. A 3 by 40 drag, for example, keeps height
                    // 40 and gets width GetDpiRelatedNum(30).
                    if (ClientRect.Width <= 5)
                    {
                        ClientRect.Width = Helpers.GetDpiRelatedNum(30);
                    }
                    if (ClientRect.Height <= 5)
                    {
                        ClientRect.Height = Helpers.GetDpiRelatedNum(30);
                    }
                    return SaveWidgetRadio();
                }
                else if (AnnotArgs is WidgetCheckBoxArgs)
                {
                    // Check boxes use the same 30 by 30 fallback as radio buttons.
                    if (ClientRect.Width <= 5)
                    {
                        ClientRect.Width = Helpers.GetDpiRelatedNum(30);
                    }
                    if (ClientRect.Height <= 5)
                    {
                        ClientRect.Height = Helpers.GetDpiRelatedNum(30);
                    }
                    return SaveWidgetCheckBox();
                }
                else if (AnnotArgs is WidgetTextBoxArgs)
                {
                    // Text boxes fall back to 200 wide and 40 high. Combo boxes below use the same
                    // size.
                    if (ClientRect.Width <= 5)
                    {
                        ClientRect.Width = Helpers.GetDpiRelatedNum(200);
                    }
                    if (ClientRect.Height <= 5)
                    {
                        ClientRect.Height = Helpers.GetDpiRelatedNum(40);
                    }
                    return SaveWidgetTextBox();
                }
                else if (AnnotArgs is WidgetComboBoxArgs)
                {
                    if (ClientRect.Width <= 5)
                    {
                        ClientRect.Width = Helpers.GetDpiRelatedNum(200);
                    }
                    if (ClientRect.Height <= 5)
                    {
                        ClientRect.Height = Helpers.GetDpiRelatedNum(40);
                    }
                    return SaveWidgetComboBox();
                }
                else if (AnnotArgs is WidgetListBoxArgs)
                {
                    // List boxes keep the 200 width but get a taller 130 fallback height.
                    if (ClientRect.Width <= 5)
                    {
                        ClientRect.Width = Helpers.GetDpiRelatedNum(200);
                    }
                    if (ClientRect.Height <= 5)
                    {
                        ClientRect.Height = Helpers.GetDpiRelatedNum(130);
                    }
                    return SaveWidgetListBox();
                }
                else if (AnnotArgs is WidgetPushButtonArgs)
                {
                    // Push buttons fall back to 200 by 50.
                    if (ClientRect.Width <= 5)
                    {
                        ClientRect.Width = Helpers.GetDpiRelatedNum(200);
                    }
                    if (ClientRect.Height <= 5)
                    {
                        ClientRect.Height = Helpers.GetDpiRelatedNum(50);
                    }
                    return SaveWidgetPushButton();
                }
                else if (AnnotArgs is WidgetSignArgs)
                {
                    // Signature fields fall back to 200 by 80.
                    if (ClientRect.Width <= 5)
                    {
                        ClientRect.Width = Helpers.GetDpiRelatedNum(200);
                    }
                    if (ClientRect.Height <= 5)
                    {
                        ClientRect.Height = Helpers.GetDpiRelatedNum(80);
                    }
                    return SaveWidgetSign();
                }
            }
            catch (Exception)
            {
            }
            // Reached when AnnotArgs matches none of the seven widget args types, or after a
            // caught exception.
            return false;
        }

        /// <summary>
        /// Gets create annot event args.
        /// </summary>
        /// <returns>Annot Event Args</returns>
        public override object GetAnnotEventArgs()
        {
            // Returns a fresh copy on each call, so callers cannot change CreatedArgs. It is null
            // until a save method has succeeded.
            return CreatedArgs?.Clone();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the locked flag, the read-only flag and the form field setting from the args onto
        /// the widget. Each setter is called only when the widget's current value differs from the
        /// requested one.
        /// </summary>
        private void SaveWidgetPermission(AnnotHandlerEventArgs eventArgs, CPDFWidget widget)
        {
            if (widget.GetIsLocked() != eventArgs.Locked)
            {
                widget.SetIsLocked(eventArgs.Locked);
            }

            if (widget.GetIsReadOnly() != eventArgs.ReadOnly)
            {
                widget.SetIsReadOnly(eventArgs.ReadOnly);
            }

            // The form field value is read and written through WidgetView's static helpers rather
            // than through the widget itself.
            if (WidgetView.GetWidgetFormField(widget) != eventArgs.FormField)
            {
                WidgetView.SetFormField(eventArgs.FormField, widget);
            }
        }

        /// <summary>
        /// 保存表单按钮
        /// </summary>
        private bool SaveWidgetRadio()
        {
            WidgetRadioButtonArgs eventArgs = AnnotArgs as WidgetRadioButtonArgs;
            CPDFPage pdfPage = Document.PageAtIndex(PageIndex);
            // Without a page at PageIndex or args of the expected type, nothing is created and the
            // method returns false.
            if (pdfPage != null && eventArgs != null)
            {
                string fieldName = eventArgs.FieldName;
                // Every radio button saved without a name gets the same fixed field name, so all
                // such buttons land in one group.
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    fieldName = "RadioGroup1";
                }

                // Runs before the new widget exists: when the new button is checked, every button
                // with this field name on every page is first set unchecked through the viewer.
                if (eventArgs.IsChecked)
                {
                    PagesViewer viewer = VisualParent as PagesViewer;
                    if (viewer != null)
                    {
                        int count = viewer.Document.PageCount;
                        for (int i = 0; i < count; i++)
                        {
                            viewer.SetFormButtonChecked(i, viewer.Document, fieldName, false);
                        }

                        // Each radio-button WidgetView in the viewer has its cached image and fill
                        // flag cleared and is redrawn between OpenDraw and CloseDraw. This applies
                        // to all radio views, not only those sharing fieldName.
                        foreach (VisualElement item in viewer.AnnotControlList)
                        {
                            if (item != null && item is WidgetView)
                            {
                                WidgetView widget = (WidgetView)item;
                                if (widget.WidgeType == C_WIDGET_TYPE.WIDGET_RADIOBUTTON)
                                {
                                    widget.widgetImage = null;
                                    widget.IsFormFill = false;
                                    widget.OpenDraw();
                                    widget.Draw();
                                    widget.CloseDraw();
                                }
                            }
                        }
                    }
                }

                // The cast relies on CreateWidget returning the radio subtype for
                // WIDGET_RADIOBUTTON. The same pattern is used for every widget type below.
                CPDFRadioButtonWidget radioButtonWidget = (CPDFRadioButtonWidget)pdfPage.CreateWidget(C_WIDGET_TYPE.WIDGET_RADIOBUTTON);

                // ClientRect is scaled by InvertScaleFactor on every edge. With factor 1, a
                // ClientRect at (100, 40) sized 40 by 20 stays (100, 40, 40, 20).
                Rect rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor,
                    ClientRect.Height * Helpers.InvertScaleFactor);
                // CRect takes left, bottom, right, top. WPF's Bottom is Top + Height, so the
                // example above becomes CRect(100, 60, 140, 40).
                radioButtonWidget.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));

                radioButtonWidget.SetWidgetCheckStyle(eventArgs.CheckStyle);
                radioButtonWidget.SetChecked(eventArgs.IsChecked);

                Color lineColor = eventArgs.LineColor;
                // A transparent colour means no border colour is written at all, leaving the
                // widget's own value; the same rule applies to the background below.
                if (eventArgs.LineColor != Colors.Transparent)
                {
                    radioButtonWidget.SetWidgetBorderRGBColor(new byte[] { lineColor.R, lineColor.G, lineColor.B });
                }

                radioButtonWidget.SetWidgetBorderStyle(eventArgs.BorderStyle);
                radioButtonWidget.SetBorderWidth((float)eventArgs.LineWidth);

                Color fillColor = eventArgs.BgColor;
                if (fillColor != Colors.Transparent)
                {
                    radioButtonWidget.SetWidgetBgRGBColor(new byte[] { fillColor.R, fillColor.G, fillColor.B });
                }

                // Check state and check style are applied again after the field name is set,
                // repeating the earlier calls.
                radioButtonWidget.SetFieldName(fieldName);
                radioButtonWidget.SetChecked(eventArgs.IsChecked);
                radioButtonWidget.SetWidgetCheckStyle(eventArgs.CheckStyle);

                // Permissions are applied after all appearance properties and before the
                // appearance stream is rebuilt.
                SaveWidgetPermission(eventArgs, radioButtonWidget);

                // Unlike the text, combo, list and button paths, radio and check box read the
                // widget's existing text attribute and replace only the font colour.
                CTextAttribute annotAttribute = radioButtonWidget.GetTextAttribute();
                annotAttribute.FontColor = new byte[] { eventArgs.FontColor.R, eventArgs.FontColor.G, eventArgs.FontColor.B };
                radioButtonWidget.SetTextAttribute(annotAttribute);

                // UpdateFormAp rebuilds the appearance from everything set above. After
                // ReleaseAnnot, the widget object is no longer touched in this method.
                radioButtonWidget.UpdateFormAp();
                radioButtonWidget.ReleaseAnnot();

                eventArgs.ClientRect = ClientRect;
                eventArgs.PageIndex = PageIndex;
                // The new widget is taken to be the page's last annotation, so its index is the
                // count minus one.
                eventArgs.AnnotIndex = pdfPage.GetAnnotCount() - 1;

                // The tool's AnnotIndex mirrors the stored index, and CreatedArgs is a snapshot
                // taken at this point.
                AnnotIndex = eventArgs.AnnotIndex;
                CreatedArgs = eventArgs.Clone();
                // A generated name is written only into the clone; AnnotArgs itself keeps its
                // empty FieldName, so another save with the same args produces a new name.
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    (CreatedArgs as WidgetRadioButtonArgs).FieldName = fieldName;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存表单复选框
        /// </summary>
        private bool SaveWidgetCheckBox()
        {
            WidgetCheckBoxArgs eventArgs = AnnotArgs as WidgetCheckBoxArgs;
            CPDFPage pdfPage = Document.PageAtIndex(PageIndex);

            if (pdfPage != null && eventArgs != null)
            {
                CPDFCheckBoxWidget checkBoxWidget = (CPDFCheckBoxWidget)pdfPage.CreateWidget(C_WIDGET_TYPE.WIDGET_CHECKBOX);

                Rect rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor,
                        ClientRect.Height * Helpers.InvertScaleFactor);
                checkBoxWidget.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));

                Color fillColor = eventArgs.BgColor;
                if (eventArgs.BgColor != Colors.Transparent)
                {
                    checkBoxWidget.SetWidgetBgRGBColor(new byte[] { fillColor.R, fillColor.G, fillColor.B });
                }

                Color lineColor = eventArgs.LineColor;
                if (eventArgs.LineColor != Colors.Transparent)
                {
                    checkBoxWidget.SetWidgetBorderRGBColor(new byte[] { lineColor.R, lineColor.G, lineColor.B });
                }

                checkBoxWidget.SetWidgetBorderStyle(eventArgs.BorderStyle);
                checkBoxWidget.SetBorderWidth((float)eventArgs.LineWidth);

                string fieldName = eventArgs.FieldName;
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    // The default name uses the page's annotation count after creation; on a page
                    // that now holds 3 annotations it becomes "CheckGroup3".
                    fieldName = string.Format("CheckGroup{0}", pdfPage.GetAnnotCount());
                }
                checkBoxWidget.SetFieldName(fieldName);

                CTextAttribute annotAttribute = checkBoxWidget.GetTextAttribute();
                annotAttribute.FontColor = new byte[] { eventArgs.FontColor.R, eventArgs.FontColor.G, eventArgs.FontColor.B };
                checkBoxWidget.SetTextAttribute(annotAttribute);

                // The checked state and check style are set after the text attribute and before
                // permissions.
                checkBoxWidget.SetChecked(eventArgs.IsChecked);
                checkBoxWidget.SetWidgetCheckStyle(eventArgs.CheckStyle);

                SaveWidgetPermission(eventArgs, checkBoxWidget);

                checkBoxWidget.UpdateFormAp();
                checkBoxWidget.ReleaseAnnot();

                eventArgs.ClientRect = ClientRect;
                eventArgs.PageIndex = PageIndex;
                eventArgs.AnnotIndex = pdfPage.GetAnnotCount() - 1;

                AnnotIndex = eventArgs.AnnotIndex;
                CreatedArgs = eventArgs.Clone();
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    (CreatedArgs as WidgetCheckBoxArgs).FieldName = fieldName;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存表单输入框
        /// </summary>
        private bool SaveWidgetTextBox()
        {
            WidgetTextBoxArgs eventArgs = AnnotArgs as WidgetTextBoxArgs;
            CPDFPage pdfPage = Document.PageAtIndex(PageIndex);
            if (pdfPage != null && eventArgs != null)
            {
                CPDFTextWidget textWidget = (CPDFTextWidget)pdfPage.CreateWidget(C_WIDGET_TYPE.WIDGET_TEXTFIELD);

                Rect rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor,
                        ClientRect.Height * Helpers.InvertScaleFactor);
                textWidget.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));

                Color fillColor = eventArgs.BgColor;
                if (eventArgs.BgColor != Colors.Transparent)
                {
                    textWidget.SetWidgetBgRGBColor(new byte[] { fillColor.R, fillColor.G, fillColor.B });
                }

                Color lineColor = eventArgs.LineColor;
                if (eventArgs.LineColor != Colors.Transparent)
                {
                    textWidget.SetWidgetBorderRGBColor(new byte[] { lineColor.R, lineColor.G, lineColor.B });
                }

                string fieldName = eventArgs.FieldName;
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    // Unnamed text fields are named "TextGroup" plus the page's annotation count,
                    // as with check boxes.
                    fieldName = string.Format("TextGroup{0}", pdfPage.GetAnnotCount());
                }

                // Initial text is written only when non-empty, so a null or empty value leaves the
                // field blank.
                if (!string.IsNullOrEmpty(eventArgs.Text))
                {
                    textWidget.SetText(eventArgs.Text);
                }

                // A new text attribute is built here instead of reading the widget's own, so
                // colour, size and font all come from the args.
                CTextAttribute annotAttribute = new CTextAttribute();
                annotAttribute.FontColor = new byte[] { eventArgs.FontColor.R, eventArgs.FontColor.G, eventArgs.FontColor.B };
                annotAttribute.FontSize = (float)eventArgs.FontSize;
                string fontName = "Helvetica";
                // The font is reduced to one of three families by substring: names containing
                // "Times" map to Times, names containing "Courier" map to Courier, and anything
                // else maps to Helvetica. A null FontName throws here.
                if (eventArgs.FontName.Contains("Times"))
                {
                    fontName = "Times";
                }
                else if (eventArgs.FontName.Contains("Courier"))
                {
                    fontName = "Courier";
                }

                // The family is combined with the bold and italic flags to pick the final font
                // name.
                annotAttribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(fontName),
                    eventArgs.IsBold, eventArgs.IsItalic);
                textWidget.SetTextAttribute(annotAttribute);
                textWidget.SetJustification(eventArgs.Alignment);

                textWidget.SetBorderWidth((float)eventArgs.LineWidth);
                textWidget.SetWidgetBorderStyle(eventArgs.BorderStyle);
                // Multi-line mode and justification come straight from the args.
                textWidget.SetMultiLine(eventArgs.IsMultiLine);
                textWidget.SetFieldName(fieldName);

                SaveWidgetPermission(eventArgs, textWidget);

                textWidget.UpdateFormAp();
                textWidget.ReleaseAnnot();

                eventArgs.ClientRect = ClientRect;
                eventArgs.PageIndex = PageIndex;
                eventArgs.AnnotIndex = pdfPage.GetAnnotCount() - 1;

                AnnotIndex = eventArgs.AnnotIndex;
                CreatedArgs = eventArgs.Clone();
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    (CreatedArgs as WidgetTextBoxArgs).FieldName = fieldName;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存表单组合框
        /// </summary>
        private bool SaveWidgetComboBox()
        {
            WidgetComboBoxArgs eventArgs = AnnotArgs as WidgetComboBoxArgs;
            CPDFPage pdfPage = Document.PageAtIndex(PageIndex);
            if (pdfPage != null && eventArgs != null)
            {
                CPDFComboBoxWidget comboBoxWidget = (CPDFComboBoxWidget)pdfPage.CreateWidget(C_WIDGET_TYPE.WIDGET_COMBOBOX);

                Rect rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor,
                       ClientRect.Height * Helpers.InvertScaleFactor);
                comboBoxWidget.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));

                Color fillColor = eventArgs.BgColor;
                if (eventArgs.BgColor != Colors.Transparent)
                {
                    comboBoxWidget.SetWidgetBgRGBColor(new byte[] { fillColor.R, fillColor.G, fillColor.B });
                }

                Color lineColor = eventArgs.LineColor;
                if (eventArgs.LineColor != Colors.Transparent)
                {
                    comboBoxWidget.SetWidgetBorderRGBColor(new byte[] { lineColor.R, lineColor.G, lineColor.B });
                }

                comboBoxWidget.SetWidgetBorderStyle(eventArgs.BorderStyle);
                comboBoxWidget.SetBorderWidth((float)eventArgs.LineWidth);

                string fieldName = eventArgs.FieldName;
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    // Unnamed combo boxes are named "DropDownGroup" plus the annotation count.
                    fieldName = string.Format("DropDownGroup{0}", pdfPage.GetAnnotCount());
                }
                comboBoxWidget.SetFieldName(fieldName);

                // Options are added only when the dictionary exists. Each key is the stored export
                // value and its dictionary value is the shown text, in enumeration order, indexed
                // from 0.
                if (eventArgs.ListOptions != null)
                {
                    int index = 0;
                    foreach (string key in eventArgs.ListOptions.Keys)
                    {
                        comboBoxWidget.AddOptionItem(index, eventArgs.ListOptions[key], key);
                        index++;
                    }
                    if (eventArgs.SelectedIndexList != null)
                    {
                        // Selections apply only when options were supplied; entries of -1 are
                        // skipped, and every other entry is passed to SelectItem as an index.
                        foreach (var item in eventArgs.SelectedIndexList)
                        {
                            if (item != -1)
                            {
                                comboBoxWidget.SelectItem(item);
                            }
                        }
                    }
                }

                // The font name here goes directly to GetFontType, without the
                // Times/Courier/Helvetica reduction used for text boxes.
                CTextAttribute annotAttribute = new CTextAttribute
                {
                    FontColor = new byte[] { eventArgs.FontColor.R, eventArgs.FontColor.G, eventArgs.FontColor.B },
                    FontSize = (float)eventArgs.FontSize,
                    FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(eventArgs.FontName), eventArgs.IsBold,
                    eventArgs.IsItalic)
                };
                comboBoxWidget.SetTextAttribute(annotAttribute);

                SaveWidgetPermission(eventArgs, comboBoxWidget);

                comboBoxWidget.UpdateFormAp();
                comboBoxWidget.ReleaseAnnot();

                eventArgs.ClientRect = ClientRect;
                eventArgs.PageIndex = PageIndex;
                eventArgs.AnnotIndex = pdfPage.GetAnnotCount() - 1;

                AnnotIndex = eventArgs.AnnotIndex;
                CreatedArgs = eventArgs.Clone();
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    (CreatedArgs as WidgetComboBoxArgs).FieldName = fieldName;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存表单列表框
        /// </summary>
        private bool SaveWidgetListBox()
        {
            WidgetListBoxArgs eventArgs = AnnotArgs as WidgetListBoxArgs;
            CPDFPage pdfPage = Document.PageAtIndex(PageIndex);
            if (pdfPage != null && eventArgs != null)
            {
                // A list box widget, held in a variable named comboBoxWidget; it is filled the
                // same way as the combo box above.
                CPDFListBoxWidget comboBoxWidget = (CPDFListBoxWidget)pdfPage.CreateWidget(C_WIDGET_TYPE.WIDGET_LISTBOX);

                Rect rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor,
                       ClientRect.Height * Helpers.InvertScaleFactor);
                comboBoxWidget.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));

                Color fillColor = eventArgs.BgColor;
                if (eventArgs.BgColor != Colors.Transparent)
                {
                    comboBoxWidget.SetWidgetBgRGBColor(new byte[] { fillColor.R, fillColor.G, fillColor.B });
                }

                Color lineColor = eventArgs.LineColor;
                if (eventArgs.LineColor != Colors.Transparent)
                {
                    comboBoxWidget.SetWidgetBorderRGBColor(new byte[] { lineColor.R, lineColor.G, lineColor.B });
                }

                comboBoxWidget.SetWidgetBorderStyle(eventArgs.BorderStyle);
                comboBoxWidget.SetBorderWidth((float)eventArgs.LineWidth);

                string fieldName = eventArgs.FieldName;
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    // Unnamed list boxes are named "ListGroup" plus the annotation count.
                    fieldName = string.Format("ListGroup{0}", pdfPage.GetAnnotCount());
                }
                comboBoxWidget.SetFieldName(fieldName);

                // Options and selections follow the same rules as the combo box: keys in
                // enumeration order, indexes from 0, and -1 ignored.
                if (eventArgs.ListOptions != null)
                {
                    int index = 0;
                    foreach (string key in eventArgs.ListOptions.Keys)
                    {
                        comboBoxWidget.AddOptionItem(index, eventArgs.ListOptions[key], key);
                        index++;
                    }
                    if (eventArgs.SelectedIndexList != null)
                    {
                        foreach (var item in eventArgs.SelectedIndexList)
                        {
                            if (item != -1)
                            {
                                comboBoxWidget.SelectItem(item);
                            }
                        }
                    }
                }

                CTextAttribute annotAttribute = new CTextAttribute
                {
                    FontColor = new byte[] { eventArgs.FontColor.R, eventArgs.FontColor.G, eventArgs.FontColor.B },
                    FontSize = (float)eventArgs.FontSize,
                    FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(eventArgs.FontName), eventArgs.IsBold,
                    eventArgs.IsItalic)
                };
                comboBoxWidget.SetTextAttribute(annotAttribute);

                SaveWidgetPermission(eventArgs, comboBoxWidget);

                comboBoxWidget.UpdateFormAp();
                comboBoxWidget.ReleaseAnnot();

                eventArgs.ClientRect = ClientRect;
                eventArgs.PageIndex = PageIndex;
                eventArgs.AnnotIndex = pdfPage.GetAnnotCount() - 1;

                AnnotIndex = eventArgs.AnnotIndex;
                CreatedArgs = eventArgs.Clone();
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    (CreatedArgs as WidgetListBoxArgs).FieldName = fieldName;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存表单按钮
        /// </summary>
        private bool SaveWidgetPushButton()
        {
            WidgetPushButtonArgs eventArgs = AnnotArgs as WidgetPushButtonArgs;
            CPDFPage pdfPage = Document.PageAtIndex(PageIndex);
            if (pdfPage != null && eventArgs != null)
            {
                CPDFPushButtonWidget pushButtonWidget = (CPDFPushButtonWidget)pdfPage.CreateWidget(C_WIDGET_TYPE.WIDGET_PUSHBUTTON);

                Rect rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor,
                       ClientRect.Height * Helpers.InvertScaleFactor);
                pushButtonWidget.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));

                Color fillColor = eventArgs.BgColor;
                if (eventArgs.BgColor != Colors.Transparent)
                {
                    pushButtonWidget.SetWidgetBgRGBColor(new byte[] { fillColor.R, fillColor.G, fillColor.B });
                }

                Color lineColor = eventArgs.LineColor;
                if (eventArgs.LineColor != Colors.Transparent)
                {
                    pushButtonWidget.SetWidgetBorderRGBColor(new byte[] { lineColor.R, lineColor.G, lineColor.B });
                }

                pushButtonWidget.SetWidgetBorderStyle(eventArgs.BorderStyle);
                pushButtonWidget.SetBorderWidth((float)eventArgs.LineWidth);

                string fieldName = eventArgs.FieldName;
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    // Unnamed push buttons are named "PushBtnGroup" plus the annotation count.
                    fieldName = string.Format("PushBtnGroup{0}", pdfPage.GetAnnotCount());
                }
                pushButtonWidget.SetFieldName(fieldName);

                // Only the empty string is skipped; a null Text still reaches SetButtonTitle.
                if (eventArgs.Text != string.Empty)
                {
                    pushButtonWidget.SetButtonTitle(eventArgs.Text);
                }

                CTextAttribute annotAttribute = new CTextAttribute
                {
                    FontColor = new byte[] { eventArgs.FontColor.R, eventArgs.FontColor.G, eventArgs.FontColor.B },
                    FontSize = (float)eventArgs.FontSize,
                    FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(eventArgs.FontName), eventArgs.IsBold,
                    eventArgs.IsItalic)
                };
                pushButtonWidget.SetTextAttribute(annotAttribute);

                SaveWidgetPermission(eventArgs, pushButtonWidget);

                // Only the first entry of ActionDict is used. Its key picks the action kind and
                // its value holds the target.
                if (eventArgs.ActionDict != null && eventArgs.ActionDict.Count > 0)
                {
                    C_ACTION_TYPE key = eventArgs.ActionDict.ElementAt(0).Key;
                    switch (key)
                    {
                        case C_ACTION_TYPE.ACTION_TYPE_GOTO:
                            {
                                // If no document is set, the viewer's document is adopted and kept
                                // in Document.
                                if (Document == null)
                                {
                                    PagesViewer viewer = VisualParent as PagesViewer;
                                    if (viewer != null)
                                    {
                                        Document = viewer.Document;
                                    }
                                }
                                if (Document != null)
                                {
                                    CPDFGoToAction cPDFGoToAction = new CPDFGoToAction();
                                    CPDFDestination dest = new CPDFDestination();
                                    // The dictionary value is parsed as a page index, so a
                                    // non-numeric value throws and the save returns false.
                                    dest.PageIndex = int.Parse(eventArgs.ActionDict[key]);
                                    // The destination's vertical position is the page height,
                                    // which is the top edge in PDF's bottom-up page space.
                                    dest.Position_Y = (float)pushButtonWidget.Page.PageSize.Height;
                                    cPDFGoToAction.SetDestination(Document, dest);
                                    pushButtonWidget.SetButtonAction(cPDFGoToAction);
                                }
                                break;
                            }
                        // For a URI action, the dictionary value is passed through as the link
                        // target without parsing.
                        case C_ACTION_TYPE.ACTION_TYPE_URI:
                            CPDFUriAction cPDFUriAction = new CPDFUriAction();
                            cPDFUriAction.SetUri(eventArgs.ActionDict[key]);
                            pushButtonWidget.SetButtonAction(cPDFUriAction);
                            break;
                        // Any other action kind leaves the button without an action.
                        default:
                            break;
                    }
                }
                pushButtonWidget.UpdateFormAp();
                pushButtonWidget.ReleaseAnnot();

                eventArgs.ClientRect = ClientRect;
                eventArgs.PageIndex = PageIndex;
                eventArgs.AnnotIndex = pdfPage.GetAnnotCount() - 1;

                AnnotIndex = eventArgs.AnnotIndex;
                CreatedArgs = eventArgs.Clone();
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    (CreatedArgs as WidgetPushButtonArgs).FieldName = fieldName;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存表单签名
        /// </summary>
        private bool SaveWidgetSign()
        {
            WidgetSignArgs eventArgs = AnnotArgs as WidgetSignArgs;
            CPDFPage pdfPage = Document.PageAtIndex(PageIndex);
            if (pdfPage != null && eventArgs != null)
            {
                // Signature fields get geometry, colours, border, name and permissions only; no
                // text attribute or content is set.
                CPDFSignatureWidget signatureWidget = (CPDFSignatureWidget)pdfPage.CreateWidget(C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS);

                Rect rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor,
                       ClientRect.Height * Helpers.InvertScaleFactor);
                signatureWidget.SetRect(new CRect((float)rect.Left, (float)rect.Bottom, (float)rect.Right, (float)rect.Top));

                Color fillColor = eventArgs.BgColor;
                if (eventArgs.BgColor != Colors.Transparent)
                {
                    signatureWidget.SetWidgetBgRGBColor(new byte[] { fillColor.R, fillColor.G, fillColor.B });
                }

                Color lineColor = eventArgs.LineColor;
                if (eventArgs.LineColor != Colors.Transparent)
                {
                    signatureWidget.SetWidgetBorderRGBColor(new byte[] { lineColor.R, lineColor.G, lineColor.B });
                }

                signatureWidget.SetWidgetBorderStyle(eventArgs.BorderStyle);
                signatureWidget.SetBorderWidth((float)eventArgs.LineWidth);

                string fieldName = eventArgs.FieldName;
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    // Unnamed signature fields are named "SignBtnGroup" plus the annotation count.
                    fieldName = string.Format("SignBtnGroup{0}", pdfPage.GetAnnotCount());
                }
                signatureWidget.SetFieldName(fieldName);

                SaveWidgetPermission(eventArgs, signatureWidget);

                signatureWidget.UpdateFormAp();
                signatureWidget.ReleaseAnnot();

                eventArgs.ClientRect = ClientRect;
                eventArgs.PageIndex = PageIndex;
                // As in the other save methods, the index assumes the new signature widget is the
                // page's last annotation.
                eventArgs.AnnotIndex = pdfPage.GetAnnotCount() - 1;

                AnnotIndex = eventArgs.AnnotIndex;
                CreatedArgs = eventArgs.Clone();
                if (string.IsNullOrEmpty(eventArgs.FieldName))
                {
                    (CreatedArgs as WidgetSignArgs).FieldName = fieldName;
                }
                return true;
            }
            return false;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Dashed pen, set in the constructor, that draws the crosshair through the drag start
        /// point.
        /// </summary>
        private Pen ActiveMovePen;
        /// <summary>
        /// Solid pen, in the same colour as the crosshair, that outlines the widget rectangle being
        /// dragged.
        /// </summary>
        private Pen ActiveWidgetPen;

        #endregion
    }
}
