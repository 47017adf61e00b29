/*
 * Draws a PDF free text annotation on a page viewer and lets the user edit its text in place. The
 * constructor turns the core annotation's line color and width, font color, background and
 * transparency into WPF pens and brushes. DrawRaw paints a bitmap that the core renders at the
 * current zoom, or, while the pop-up editor is open, restyles a TextBox to match the annotation. A
 * second press within 250 ms opens that editor in the viewer's adorner layer, and RemoveClean
 * closes it, writing back the text, enlarging the rectangle if needed, recording undo history and
 * raising edit events. UpdateAnnotInternal applies changed attributes to the visual and, when
 * asked, to the core; RemoveClean, UpdateAnnotInternal and SaveChangeInternal clear FreetextImage
 * so the next draw renders it again.
 */
using GalleFen.PDFAnnotation;
using GalleFen.Import;

using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo
{
    /// <summary>
    /// Class used for the visual representation of free text annotations.
    /// （自由文本注释的可视化显示类）
    /// </summary>
    class FreeTextAnnot : AnnotVisualRect
    {
        /// <summary>
        /// Text color whose alpha is the annotation transparency; GetAnnotEventArgs and
        /// GetAnnotAttrib report its Color as the font color.
        /// </summary>
        public SolidColorBrush TextBrush;
        /// <summary>
        /// Time of the previous press, compared in HandleAnnotPress to detect a double press; it
        /// starts at DateTime's default, so the first press never counts as one.
        /// </summary>
        private DateTime lastPressTime;
        /// <summary>
        /// Canvas hosted in the adorner layer that holds textBorder; while it is non-null DrawRaw
        /// restyles the editor on every draw, and RemoveClean sets it back to null.
        /// </summary>
        private Canvas popContainer;//弹出编辑区域
        private TextBox textInput;
        private Border textBorder;//弹出编辑区域
        private AdornerContentPresenter layerContent;
        private AdornerLayer poplayer;
        /// <summary>
        /// Set by a double press and cleared by RemoveClean; while true DrawRaw skips the bitmap
        /// and DrawActive skips the base selection drawing.
        /// </summary>
        private bool isShowPop = false;//是否正在弹出编辑

        /// <summary>
        /// Pen thickness before zoom, which ArrangeZoom and UpdateAnnotInternal multiply by the
        /// zoom so repeated zooming does not compound.
        /// </summary>
        private double penThickness;//用于缩放计算
        /// <summary>
        /// Cached rendering of the annotation; null means DrawRaw renders it again before drawing.
        /// </summary>
        internal BitmapImage FreetextImage;
        /// <summary>
        /// Created once by PopupEdit; its NotifyChanged event shows or collapses the editor.
        /// </summary>
        private PoistionNotify notifyData;

        /// <summary>
        /// FreeText annotation constructor.
        /// （自由文本的构造函数）
        /// </summary>
        /// <param name="AnnotCore"> FreeText annotation object. （自由文本注释对象）</param>
        /// <param name="AnnotIndex"> FreeText annotation index.（自由文本的注释索引）</param>
        public FreeTextAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            // The constructor reads free text fields through this cast.
            CPDFFreeTextAnnotation freeTextAnnotcore = AnnotCore as CPDFFreeTextAnnotation;
            // Line width is in PDF points and is converted to WPF units by /72*96, so a 2 pt
            // border becomes about 2.67 units.
            DrawPen = new Pen(
                 new SolidColorBrush(
                    Color.FromRgb(freeTextAnnotcore.LineColor[0], freeTextAnnotcore.LineColor[1], freeTextAnnotcore.LineColor[2])),
                    ((freeTextAnnotcore.LineWidth) / 72) * 96);
            // Keeps the unzoomed thickness so ArrangeZoom can scale from it each time.
            penThickness = DrawPen.Thickness;

            byte[] colors = freeTextAnnotcore.FreeTextDa.FontColor;

            // The transparency byte becomes the alpha of the text color, while the pen and fill
            // receive it through Opacity below.
            TextBrush = new SolidColorBrush(Color.FromArgb(freeTextAnnotcore.Transparency, colors[0], colors[1], colors[2]));
            // Without a background color the fill is transparent, so only the border and text
            // show.
            if (freeTextAnnotcore.HasBgColor)
            {
                FillBrush = new SolidColorBrush(
                    Color.FromRgb(freeTextAnnotcore.BgColor[0], freeTextAnnotcore.BgColor[1], freeTextAnnotcore.BgColor[2]));
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }
            // Transparency 0..255 is mapped to an opacity 0..1; for example 204 gives 0.8.
            DrawPen.Brush.Opacity = freeTextAnnotcore.Transparency / 255.0;
            FillBrush.Opacity = freeTextAnnotcore.Transparency / 255.0;

        }

        /// <summary>
        /// Renders the annotation into a BGRA buffer at twice its zoomed size, wraps it in a
        /// WriteableBitmap and stores the rotated result in FreetextImage. Example: a 100 x 40
        /// ClientRect at zoom 1.5 gives (int)150*2 = 300 by (int)60*2 = 120 pixels; at zoom 8 the
        /// clamp to 5 gives 1000 x 400.
        /// </summary>
        private void GetFreetextImage(double zoom)
        {
            // Zoom is clamped to 1..5, so zooming out keeps at least full resolution and zooming
            // in cannot grow the buffer without bound.
            zoom = Math.Max(1, Math.Min(zoom, 5.0));
            int width = (int)(this.ClientRect.Width * zoom) * 2;
            // A zero-width rectangle still yields a one-pixel bitmap.
            width = width < 1 ? 1 : width;

            int height = (int)(this.ClientRect.Height * zoom) * 2;
            height = height < 1 ? 1 : height;
            Rect rcRender = new Rect(0, 0, width, height);

            //旋转之后获取渲染区域
            System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();
            // Quarter-turn page rotation swaps width and height for 90 and 270 degrees; only the
            // size of the transformed bounds is used later, so the rotation centre does not change
            // the buffer size.
            matrix.RotateAt(-90 * this.AnnotCore.Page.Rotation, (PaintRect.Left + PaintRect.Right) / 2, (PaintRect.Top + PaintRect.Bottom) / 2);
            rcRender.Transform(matrix);
            // Four bytes per pixel, matching the Bgra32 format used below.
            byte[] m_dib = new byte[((int)rcRender.Width) * ((int)rcRender.Height) * 4];
            // When AnnotCore is null the render is skipped and the buffer stays zeroed, which is
            // fully transparent in Bgra32.
            this.AnnotCore?.RenderAnnot(((int)rcRender.Width), ((int)rcRender.Height), m_dib);

            WriteableBitmap writeableBitmap = new WriteableBitmap(
                              (int)rcRender.Width, (int)rcRender.Height,
                              Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);

            // Stride is width times four bytes, matching the buffer layout.
            writeableBitmap.WritePixels(
                new Int32Rect(0, 0, ((int)rcRender.Width), ((int)rcRender.Height)), m_dib, ((int)rcRender.Width) * 4, 0);

            // The bitmap is passed with the page rotation to RotateImage, and the result is cached
            // for DrawRaw.
            this.FreetextImage = Tools.CommonTools.RotateImage(writeableBitmap, (Rotation)this.AnnotCore.Page.Rotation);
        }

        protected override void DrawRaw()
        {
            CPDFFreeTextAnnotation freeTextAnnotcore = AnnotCore as CPDFFreeTextAnnotation;

            // An editor that is still open on an annotation that is no longer active is committed
            // and closed first, so the bitmap branch below runs in the same draw.
            if (isShowPop && StatueActive == ActiveStatue.NoActive)
            {
                RemoveClean();
            }

            // Rotation is in quarter turns, multiplied by 90 below.
            int rotate = freeTextAnnotcore.GetRotation();

            if (!isShowPop)
            {
                // Renders lazily on the first draw or after the cache was cleared.
                if (null == FreetextImage)
                {
                    GetFreetextImage(CurrentZoom);
                }
                DrawContext?.DrawImage(FreetextImage, Helpers.GetDpiUnrelatedRect(PaintRect));
            }

            // Restyling on every draw lets zoom and attribute changes reach the editor while it is
            // open.
            if (popContainer != null)
            {
                // Rotating PaintRect about its own size centre and taking the bounds gives the
                // editor's unrotated size; only r2's width and height are used, so at 90 degrees a
                // 200 x 80 PaintRect yields an 80 x 200 r2 before the DPI helper.
                RotateTransform rotateTransformShow = new RotateTransform();
                rotateTransformShow.Angle = -90 * rotate;
                rotateTransformShow.CenterX = PaintRect.Width / 2;
                rotateTransformShow.CenterY = PaintRect.Height / 2;
                Rect r2 = Helpers.GetDpiUnrelatedRect(rotateTransformShow.TransformBounds(PaintRect));

                // Each family string lists a fallback font for characters the first font lacks;
                // any font type not matched below gets the default family.
                textInput.FontFamily = new FontFamily("Arial,Microsoft YaHei");
                switch (CTextAttribute.CFontNameHelper.GetFontType(freeTextAnnotcore.FreeTextDa.FontName))
                {
                    case CTextAttribute.CFontNameHelper.FontType.Courier:
                        textInput.FontFamily = new FontFamily("Courier New,Microsoft YaHei");
                        break;
                    case CTextAttribute.CFontNameHelper.FontType.Helvetica:
                        textInput.FontFamily = new FontFamily("Arial,Microsoft YaHei");
                        break;
                    case CTextAttribute.CFontNameHelper.FontType.Times_Roman:
                        textInput.FontFamily = new FontFamily("Times New Roman,Microsoft YaHei");
                        break;
                    default:
                        textInput.FontFamily = new FontFamily("Arial,Microsoft YaHei");
                        break;
                }

                // Any alignment other than center or right, justified included, shows as left.
                TextAlignment txtAlign = TextAlignment.Left;
                switch (freeTextAnnotcore.Alignment)
                {
                    case C_TEXT_ALIGNMENT.ALIGNMENT_CENTER:
                        txtAlign = TextAlignment.Center;
                        break;
                    case C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT:
                        txtAlign = TextAlignment.Right;
                        break;
                    default:
                        txtAlign = TextAlignment.Left;
                        break;
                }
                textInput.TextAlignment = txtAlign;

                // Bold and italic are not separate fields; they are derived from the font name.
                FontWeight weight = CTextAttribute.CFontNameHelper.IsBold(freeTextAnnotcore.FreeTextDa.FontName) ? FontWeights.Bold : FontWeights.Normal;
                FontStyle style = CTextAttribute.CFontNameHelper.IsItalic(freeTextAnnotcore.FreeTextDa.FontName) ? FontStyles.Italic : FontStyles.Normal;
                textInput.FontWeight = weight;
                textInput.FontStyle = style;

                // The editor text is drawn opaque from the RGB of TextBrush, while the background
                // keeps the transparency as its alpha.
                textInput.Foreground = new SolidColorBrush(Color.FromRgb(TextBrush.Color.R, TextBrush.Color.G, TextBrush.Color.B));
                if (freeTextAnnotcore.HasBgColor)
                {
                    textInput.Background = new SolidColorBrush(Color.FromArgb(freeTextAnnotcore.Transparency, FillBrush.Color.R, FillBrush.Color.G, FillBrush.Color.B));
                }
                else
                {
                    textInput.Background = Brushes.Transparent;
                }

                // Font size in points is scaled by zoom and 96/72; a size of 0 falls back to 12
                // pt, and for example 10 pt at zoom 1.5 gives 20 units.
                textInput.FontSize = freeTextAnnotcore.FreeTextDa.FontSize == 0f ? 12 * this.CurrentZoom * 96 / 72 : freeTextAnnotcore.FreeTextDa.FontSize * this.CurrentZoom * 96 / 72;

                // The TextBox is narrower than the border by both border sides, clamped at 0 for
                // thick borders on small boxes.
                textBorder.Width = r2.Width;
                textInput.Width = Math.Max(0,textBorder.Width - DrawPen.Thickness * 2);
               
                // MinHeight keeps the editor at least as tall as the annotation, and the NaN
                // height lets the border grow with the text.
                textInput.MinHeight = Math.Max(0,r2.Height - DrawPen.Thickness * 2);
                textBorder.Height = double.NaN;
                // Growth is capped at the distance from the annotation's top to the bottom of the
                // paint area.
                textBorder.MaxHeight = Helpers.GetDpiUnrelatedNum(PaintOffset.Bottom - PaintRect.Top);

                // Places the editor so its centre lies on the centre of PaintRect, which keeps it
                // over the annotation once rotated.
                textBorder.SetValue(Canvas.LeftProperty, Helpers.GetDpiUnrelatedNum(PaintRect.Left + rotateTransformShow.CenterX) - r2.Width / 2);
                textBorder.SetValue(Canvas.TopProperty, Helpers.GetDpiUnrelatedNum(PaintRect.Top + rotateTransformShow.CenterY) - r2.Height / 2);

                // The transform is reused with the opposite angle about the editor's own centre,
                // so the editor is turned to match the annotation; the earlier angle only served
                // to measure r2.
                rotateTransformShow.Angle = 90 * rotate;
                rotateTransformShow.CenterX = r2.Width / 2;
                rotateTransformShow.CenterY = r2.Height / 2;
                textBorder.RenderTransform = rotateTransformShow;
            }
        }

        protected override void DrawMove()
        {
            base.DrawMove();
        }

        /// <summary>
        /// Scales the stored thickness by zoom, with a floor of 1 for any positive result so thin
        /// borders stay visible; for example 0.5 at zoom 1.5 gives 0.75, drawn as 1. A zero width
        /// stays 0. The bitmap is rendered again for the new zoom.
        /// </summary>
        public override void ArrangeZoom(double CurrentZoom)
        {
            base.ArrangeZoom(CurrentZoom);

            double currentthickness = penThickness * CurrentZoom;
            if (currentthickness > 0)
            {
                DrawPen.Thickness = Math.Max(1.0, currentthickness);
            }
            else
            {
                DrawPen.Thickness = 0;
            }
            GetFreetextImage(CurrentZoom);
        }

        /// <summary>
        /// Two presses less than 250 ms apart open the editor; locked annotations never open it,
        /// but the press time is still recorded.
        /// </summary>
        public override void HandleAnnotPress(Point ClickPoint)
        {
            base.HandleAnnotPress(ClickPoint);
            DateTime pressTime = DateTime.Now;
            if (!AnnotLocked)
            {
                if ((pressTime - lastPressTime).TotalMilliseconds < 250)
                {
                    isShowPop = true;
                    PopupEdit();
                }
            }
            lastPressTime = pressTime;
        }

        /// <summary>
        /// While editing, the base active drawing is skipped so it does not overlay the TextBox.
        /// </summary>
        protected override void DrawActive()
        {
            if (!isShowPop)
            {
                base.DrawActive();
            }
        }

        /// <summary>
        /// Builds the editor the first time, when the parent is a PagesViewer, and adds it to that
        /// viewer's adorner layer; every call then repositions it over the annotation, sets its
        /// text color and font size, and updates notifyData with the raw rectangle.
        /// </summary>
        private void PopupEdit()
        {
            CPDFFreeTextAnnotation freeTextAnnotcore = AnnotCore as CPDFFreeTextAnnotation;
            PagesViewer pagesViewer = VisualParent as PagesViewer;
            int rotate = freeTextAnnotcore.GetRotation();
            if (popContainer == null && pagesViewer != null)
            {
                popContainer = new Canvas();
                textBorder = new Border();
                textInput = new TextBox();
                textInput.Cursor = System.Windows.Input.Cursors.IBeam;

                textBorder.Child = textInput;
                popContainer.Children.Add(textBorder);
                textInput.Background = this.FillBrush;
                textBorder.Padding = new Thickness(0);
                // The border color copies only the RGB of the pen brush, so the pen's opacity is
                // not carried over.
                textBorder.BorderBrush = new SolidColorBrush(
                Color.FromRgb((DrawPen.Brush as SolidColorBrush).Color.R, (DrawPen.Brush as SolidColorBrush).Color.G
                , (DrawPen.Brush as SolidColorBrush).Color.B));
                textBorder.BorderThickness = new Thickness(this.DrawPen.Thickness);
                textInput.BorderThickness = new Thickness(0);
                // The editor starts with the core's current content, which RemoveClean compares
                // against to decide whether anything changed.
                textInput.Text = freeTextAnnotcore.Content;
                textInput.AcceptsReturn = true;
                textInput.TextWrapping = TextWrapping.Wrap;
                // Loaded moves focus and the caret into the editor once it is in the visual tree.
                textInput.Loaded += TextInput_Loaded;
                textInput.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                textInput.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto; 
                // The presenter hosting the canvas is kept so RemoveClean can remove it from the
                // same layer.
                poplayer = AdornerLayer.GetAdornerLayer(pagesViewer);
                layerContent = new AdornerContentPresenter(pagesViewer);
                layerContent.VisualContent = popContainer;
                poplayer.Add(layerContent);
            }

            // Same centring and rotation steps as in DrawRaw, applied right after the editor is
            // built.
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.Angle = -90 * rotate;
            rotateTransform.CenterX = PaintRect.Width / 2;
            rotateTransform.CenterY = PaintRect.Height / 2;
            Rect r = Helpers.GetDpiUnrelatedRect(rotateTransform.TransformBounds(PaintRect));

            textInput.Foreground = TextBrush;
            // An unset size falls back to 14 times the zoom here, while DrawRaw computes FontSize
            // with the 96/72 factor when it restyles the editor.
            textInput.FontSize = freeTextAnnotcore.FreeTextDa.FontSize == 0f ?
                                            14 * CurrentZoom : freeTextAnnotcore.FreeTextDa.FontSize * CurrentZoom;
            textBorder.RenderTransform = rotateTransform;
            textBorder.SetValue(Canvas.LeftProperty, Helpers.GetDpiUnrelatedNum(PaintRect.Left + rotateTransform.CenterX) - r.Width / 2);
            textBorder.SetValue(Canvas.TopProperty, Helpers.GetDpiUnrelatedNum(PaintRect.Top + rotateTransform.CenterY) - r.Height / 2);

            rotateTransform.Angle = 90 * rotate;
            rotateTransform.CenterX = r.Width / 2;
            rotateTransform.CenterY = r.Height / 2;
            textBorder.RenderTransform = rotateTransform;

            // The handler is subscribed only once, as notifyData is reused by later edits.
            if (notifyData == null)
            {
                notifyData = new PoistionNotify();
                notifyData.NotifyChanged += NotifyData_NotifyChanged;
            }
            // Unzoomed page coordinates of the annotation are handed to notifyData.
            notifyData.PageIndex = PageIndex;
            notifyData.RawPageLeft = ClientRect.Left;
            notifyData.RawPageTop = ClientRect.Top;
            notifyData.RawWidth = ClientRect.Width;
            notifyData.RawHeight = ClientRect.Height;
        }

        /// <summary>
        /// Shows or collapses the editor as notifyData reports visibility.
        /// </summary>
        private void NotifyData_NotifyChanged(object sender, PoistionNotifyEventArgs e)
        {
            textBorder.Visibility = e.IsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Focus and a caret at the end let typing continue the existing text right away.
        /// </summary>
        private void TextInput_Loaded(object sender, RoutedEventArgs e)
        {
            textInput.Focus();
            textInput.CaretIndex = textInput.Text.Length;
        }

        /// <summary>
        /// Clean up events and memory before deleting or modifiying an annotation.
        /// (删除,修改前清理事件、内存)
        /// </summary>
        public override void RemoveClean()
        {
            // Acts only while the editor is attached and the annotation has a visual parent;
            // otherwise nothing changes and isShowPop keeps its value.
            if (poplayer != null && layerContent != null && this.VisualParent != null)
            {
                //保存
                CPDFFreeTextAnnotation freeTextAnnotcore = AnnotCore as CPDFFreeTextAnnotation;
                // With an invalid core nothing is written back, but the editor is still removed
                // below.
                if (freeTextAnnotcore != null && freeTextAnnotcore.IsValid())
                {
                    int rotate = freeTextAnnotcore.GetRotation();
                    //修改记录
                    UndoHistoryItem freeTextAnnotHistoryItem = new UndoHistoryItem();
                    freeTextAnnotHistoryItem.Action = ActionType.Modify;
                    freeTextAnnotHistoryItem.DataPrev = GetAnnotEventArgs();

                    // When the text is unchanged no history or events are produced and the editor
                    // is simply closed.
                    if (textInput.Text != freeTextAnnotcore.GetContent())
                    {
                        PagesViewer viewer = this.VisualParent as PagesViewer;

                        AnnotEditEvent annotEditEvent = new AnnotEditEvent();

                        // Empty text on an annotation with no border removes the annotation; the
                        // history item becomes a deletion whose current data equals the previous
                        // snapshot.
                        if (textInput.Text == string.Empty && freeTextAnnotcore.LineWidth == 0 && viewer != null)
                        {
                            AnnotHandlerEventArgs ee;
                            viewer.RemovePageAnnot(PageIndex, AnnotIndex, out ee, false);

                            freeTextAnnotHistoryItem.Action = ActionType.Del;
                            freeTextAnnotHistoryItem.DataCurrent = freeTextAnnotHistoryItem.DataPrev;
                            annotEditEvent.EditAction = ActionType.Del;
                            annotEditEvent.ChangedAttribs = GetAnnotAttrib();
                        }
                        else
                        {
                            // The editor's actual size is converted by the DPI helper, rotated
                            // back by the annotation rotation and divided by zoom to give a
                            // page-space size; ignoring the DPI helper, a 300 x 120 editor at zoom
                            // 1.5 gives 200 x 80.
                            double zoom = CurrentZoom;
                            RotateTransform rotateTransform = new RotateTransform();
                            rotateTransform.Angle = -90 * rotate;
                            rotateTransform.CenterX = textBorder.ActualWidth / 2;
                            rotateTransform.CenterY = textBorder.ActualHeight / 2;

                            Rect rr = Helpers.GetDpiRelatedRect(new Rect(0, 0, textBorder.ActualWidth, textBorder.ActualHeight));
                            rr = rotateTransform.TransformBounds(rr);

                            Rect newRect = new Rect(ClientRect.ClientRect.Left, ClientRect.ClientRect.Top, rr.Width / zoom, rr.Height / zoom);
                            // The rectangle is replaced only when the new one does not fit inside
                            // the current one, so a shorter text never shrinks the box.
                            if (!ClientRect.ClientRect.Contains(newRect))
                            {
                                ClientRect.ClientRect = newRect;
                                freeTextAnnotcore.SetRect(new CRect((float)(ClientRect.Left * Helpers.InvertScaleFactor), (float)(ClientRect.Bottom * Helpers.InvertScaleFactor),
                                   (float)(ClientRect.Right * Helpers.InvertScaleFactor), (float)(ClientRect.Top * Helpers.InvertScaleFactor)));
                            }

                            // Content is set before UpdateAp so the regenerated appearance shows
                            // the new text.
                            freeTextAnnotcore.SetContent(textInput.Text);
                            freeTextAnnotcore.UpdateAp();

                            freeTextAnnotHistoryItem.DataCurrent = GetAnnotEventArgs();
                            annotEditEvent.EditAction = ActionType.Modify;
                            annotEditEvent.ChangedAttribs = GetAnnotAttrib();
                            // PaintRect is recomputed from the updated ClientRect, zoom, offset
                            // and crop, and clearing the bitmap makes the next DrawRaw render the
                            // new appearance.
                            PaintRect = new Rect(
                                ClientRect.Left * this.CurrentZoom + this.PaintOffset.X - RawData.CropLeft,
                                ClientRect.Top * this.CurrentZoom + this.PaintOffset.Y - RawData.CropTop,
                                ClientRect.Width * this.CurrentZoom,
                                ClientRect.Height * this.CurrentZoom);
                            FreetextImage = null;
                        }

                        // Deletions go straight to the viewer's UndoManager; modifications go
                        // through AddChange and only when CheckDataEqual finds a difference.
                        if (freeTextAnnotHistoryItem.Action == ActionType.Del)
                        {
                            viewer.UndoManager?.AddChange(freeTextAnnotHistoryItem);
                        }
                        else if (!freeTextAnnotHistoryItem.DataPrev.CheckDataEqual(freeTextAnnotHistoryItem.DataCurrent))
                        {
                            this.AddChange(freeTextAnnotHistoryItem);
                        }

                        if (viewer != null)
                        {
                            // The same edit event is passed to the edit handler and, with the
                            // history item, to the sync event.
                            annotEditEvent.EditAnnotArgs = GetAnnotEventArgs();
                            annotEditEvent.AnnotIndex = annotEditEvent.EditAnnotArgs.AnnotIndex;
                            viewer.InvokeAnnotEditHandler(new List<AnnotEditEvent>() { annotEditEvent });
                            viewer.InvokeAnnotSyncChanged(new AnnotSyncEvent()
                            {
                                EditEventList = new List<AnnotEditEvent>() { annotEditEvent },
                                HistoryItemGroup = new UndoHistoryItemGroup(freeTextAnnotHistoryItem)
                            });
                        }
                    }

                }

                // Teardown removes the presenter and clears the layer and container fields, so the
                // next PopupEdit builds fresh controls.
                poplayer?.Remove(layerContent);
                poplayer = null;
                popContainer = null;
                isShowPop = false;
            }
        }

        //获取注释参数
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            // Snapshot of the annotation for events and undo: colors come from the visual's
            // brushes, the remaining values from the core, with font types mapped to WPF family
            // names and transparency scaled to 0..1.
            CPDFFreeTextAnnotation fModel = AnnotCore as CPDFFreeTextAnnotation;

            FreeTextAnnotArgs txtArgs = new FreeTextAnnotArgs();
            txtArgs.LineColor = (DrawPen.Brush as SolidColorBrush).Color;
            txtArgs.BgColor = FillBrush.Color;
            txtArgs.LineWidth = fModel.LineWidth;
            // For example a stored 204 is reported as 0.8.
            txtArgs.Transparency = fModel.Transparency / 255.0;
            txtArgs.LineDash = DrawPen.DashStyle;
            txtArgs.FontSize = fModel.FreeTextDa.FontSize;
            txtArgs.IsItalic = CTextAttribute.CFontNameHelper.IsItalic(fModel.FreeTextDa.FontName);
            switch (CTextAttribute.CFontNameHelper.GetFontType(fModel.FreeTextDa.FontName))
            {
                case CTextAttribute.CFontNameHelper.FontType.Courier:
                    txtArgs.FontName = "Courier New";
                    break;
                case CTextAttribute.CFontNameHelper.FontType.Helvetica:
                    txtArgs.FontName = "Arial";
                    break;
                case CTextAttribute.CFontNameHelper.FontType.Times_Roman:
                    txtArgs.FontName = "Times New Roman";
                    break;
                default:
                    txtArgs.FontName = "Arial";
                    break;
            }

            switch (fModel.Alignment)
            {
                case C_TEXT_ALIGNMENT.ALIGNMENT_CENTER:
                    txtArgs.Align = TextAlignment.Center;
                    break;
                case C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT:
                    txtArgs.Align = TextAlignment.Right;
                    break;
                default:
                    txtArgs.Align = TextAlignment.Left;
                    break;
            }

            txtArgs.IsBold = CTextAttribute.CFontNameHelper.IsBold(fModel.FreeTextDa.FontName);

            txtArgs.FontColor = TextBrush.Color;
            // TextContent and Content both carry the core's content.
            txtArgs.TextContent = fModel.Content;

            txtArgs.AnnotVisual = this;
            txtArgs.ClientRect = this.ClientRect;
            txtArgs.AnnotIndex = this.AnnotIndex;
            txtArgs.PageIndex = this.PageIndex;
            txtArgs.CreateTime = fModel.GetCreationDate();
            txtArgs.UpdateTime = fModel.GetModifyDate();
            txtArgs.Author = fModel.GetAuthor();
            txtArgs.Content = fModel.Content;
            txtArgs.Locked = fModel.GetIsLocked();
            return txtArgs;
        }

        /// <summary>
        /// For each attribute in ChangedAttribList the visual is updated, and the core is written
        /// only when IsNeedSave is set, except Locked and Author, which are always written. Saving
        /// ends with UpdateAp and a new modify date; IsNeedDraw clears the bitmap and redraws
        /// through OpenDraw, Draw and CloseDraw.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs args)
        {
            CPDFFreeTextAnnotation fModel = AnnotCore as CPDFFreeTextAnnotation;
            FreeTextAnnotArgs txtArgs = args as FreeTextAnnotArgs;
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
            {
                // The new line width is stored as the unzoomed thickness, then scaled with the
                // same floor-of-1 rule as ArrangeZoom.
                penThickness = txtArgs.LineWidth;
                double currentthickness = penThickness * CurrentZoom;
                if (currentthickness > 0)
                {
                    DrawPen.Thickness = Math.Max(1, currentthickness);
                }
                else
                {
                    DrawPen.Thickness = 0;
                }

                // An open editor's border follows the new thickness at once.
                if (popContainer != null && textBorder != null)
                {
                    textBorder.BorderThickness = new Thickness(this.DrawPen.Thickness);
                }

                if (txtArgs.IsNeedSave)
                {
                    fModel.SetLineWidth((float)txtArgs.LineWidth);
                }
            }

            // Font changes are collected in fontSet and written to the core with SetFreetextDa
            // only when saving.
            CTextAttribute fontSet = fModel.FreeTextDa;
            bool isSetFontSet = false;
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
            {
                this.TextBrush.Color = txtArgs.FontColor.GetRGBColor();
                byte[] p = new byte[] { txtArgs.FontColor.R, txtArgs.FontColor.G, txtArgs.FontColor.B };
                fontSet.FontColor = p;
                isSetFontSet = true;
            }

            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
            {
                fontSet.FontSize = (float)txtArgs.FontSize;
                isSetFontSet = true;
            }

            // Bold, italic and font name changes only set the flag; the full name is rebuilt below
            // from txtArgs.
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.IsBold) || txtArgs.ChangedAttribList.Contains(AnnotAttrib.IsItalic) || txtArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
            {
                isSetFontSet = true;
            }

            if (isSetFontSet)
            {
                // Any family is reduced to one of three base families: a name containing "Times"
                // gives Times, one containing "Courier" gives Courier, and anything else, null or
                // empty included, gives Helvetica; ObtainFontName then combines it with bold and
                // italic.
                string fontName = "Helvetica";
                if (!string.IsNullOrEmpty(txtArgs.FontName))
                {
                    if (txtArgs.FontName.Contains("Times"))
                    {
                        fontName = "Times";
                    }
                    else if (txtArgs.FontName.Contains("Courier"))
                    {
                        fontName = "Courier";
                    }
                }

                fontSet.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(fontName)
                    , txtArgs.IsBold, txtArgs.IsItalic);
                if (txtArgs.IsNeedSave)
                {
                    fModel.SetFreetextDa(fontSet);
                }
            }

            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                // Opacity is applied to all three brushes; when saving it is stored as a byte, for
                // example 0.5 gives Math.Round(127.5) = 128.
                TextBrush.Opacity = txtArgs.Transparency;
                DrawPen.Brush.Opacity = txtArgs.Transparency;
                FillBrush.Opacity = txtArgs.Transparency;
                if (txtArgs.IsNeedSave)
                {
                    byte op = (byte)Math.Round(txtArgs.Transparency * 255);
                    this.AnnotCore.SetTransparency(op);
                }
            }

            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                // The pen gets a new brush, which GetAnnotEventArgs and GetAnnotAttrib read back
                // as a SolidColorBrush.
                DrawPen.Brush = new SolidColorBrush(txtArgs.LineColor.GetRGBColor());
                if (txtArgs.IsNeedSave)
                {
                    byte[] colors = new byte[] { txtArgs.LineColor.R, txtArgs.LineColor.G, txtArgs.LineColor.B };
                    fModel.SetLineColor(colors);
                }
            }

            // Note text is written only when saving and when it is not null.
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText) && txtArgs.IsNeedSave)
            {
                if (txtArgs.TextContent != null)
                {
                    this.AnnotCore.SetContent(txtArgs.TextContent);
                }
            }

            // Alignment is only stored in the core; the visual shows it once the appearance is
            // rendered again.
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.TextAlign) && txtArgs.IsNeedSave)
            {
                switch (txtArgs.Align)
                {
                    case TextAlignment.Left:
                        fModel.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                        break;
                    case TextAlignment.Center:
                        fModel.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_CENTER);
                        break;
                    case TextAlignment.Right:
                        fModel.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT);
                        break;
                    default:
                        fModel.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                        break;
                }
            }

            // Without a background the fill becomes transparent and the core's background color is
            // cleared when saving.
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
            {
                if (txtArgs.HasBgColor)
                {
                    FillBrush.Color = txtArgs.BgColor.GetRGBColor();
                    if (txtArgs.IsNeedSave)
                    {
                        byte[] colors = new byte[] { txtArgs.BgColor.R, txtArgs.BgColor.G, txtArgs.BgColor.B };
                        fModel.SetBgColor(colors);
                    }
                }
                else
                {
                    FillBrush = new SolidColorBrush(Colors.Transparent);
                    if (txtArgs.IsNeedSave)
                    {
                        fModel.ClearBgColor();
                    }
                }
            }
            // Locked and Author are written to the core even when IsNeedSave is false.
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = txtArgs.Locked;
                this.AnnotCore.SetIsLocked(txtArgs.Locked);
            }
            if (txtArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                this.AnnotCore.SetAuthor(txtArgs.Author);
            }

            if (txtArgs.IsNeedSave)
            {
                fModel.UpdateAp();
                this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }

            if (txtArgs.IsNeedDraw)
            {
                // Clearing the cache makes Draw render the updated appearance.
                FreetextImage = null;
                this.OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Same values as GetAnnotEventArgs, keyed by attribute, with font types mapped to WPF
        /// family names and transparency scaled to 0..1; RemoveClean uses it to fill
        /// ChangedAttribs.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            Dictionary<AnnotAttrib, object> rt = new Dictionary<AnnotAttrib, object>();

            CPDFFreeTextAnnotation fModel = AnnotCore as CPDFFreeTextAnnotation;

            rt[AnnotAttrib.Color] = (DrawPen.Brush as SolidColorBrush).Color;
            rt[AnnotAttrib.FillColor] = FillBrush.Color;
            rt[AnnotAttrib.Thickness] = fModel.LineWidth;
            rt[AnnotAttrib.Transparency] = fModel.Transparency / 255.0;

            rt[AnnotAttrib.FontColor] = TextBrush.Color;
            rt[AnnotAttrib.FontSize] = fModel.FreeTextDa.FontSize;
            switch (CTextAttribute.CFontNameHelper.GetFontType(fModel.FreeTextDa.FontName))
            {
                case CTextAttribute.CFontNameHelper.FontType.Courier:
                    rt[AnnotAttrib.FontName] = "Courier New";
                    break;
                case CTextAttribute.CFontNameHelper.FontType.Helvetica:
                    rt[AnnotAttrib.FontName] = "Arial";
                    break;
                case CTextAttribute.CFontNameHelper.FontType.Times_Roman:
                    rt[AnnotAttrib.FontName] = "Times New Roman";
                    break;
                default:
                    rt[AnnotAttrib.FontName] = "Arial";
                    break;
            }

            rt[AnnotAttrib.IsItalic] = CTextAttribute.CFontNameHelper.IsItalic(fModel.FreeTextDa.FontName);
            rt[AnnotAttrib.IsBold] = CTextAttribute.CFontNameHelper.IsBold(fModel.FreeTextDa.FontName);
            switch (fModel.Alignment)
            {
                case C_TEXT_ALIGNMENT.ALIGNMENT_CENTER:
                    rt[AnnotAttrib.TextAlign] = TextAlignment.Center;
                    break;
                case C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT:
                    rt[AnnotAttrib.TextAlign] = TextAlignment.Right;
                    break;
                default:
                    rt[AnnotAttrib.TextAlign] = TextAlignment.Left;
                    break;
            }
            rt[AnnotAttrib.NoteText] = fModel.Content;
            rt[AnnotAttrib.Locked] = fModel.GetIsLocked();
            rt[AnnotAttrib.Author] = AnnotCore.GetAuthor();

            return rt;
        }

        /// <summary>
        /// When the base save reports a change, the cached bitmap is dropped so the next draw
        /// renders it again.
        /// </summary>
        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            bool isModified = base.SaveChangeInternal(CurrentZoom);
            if (isModified)
            {
                FreetextImage = null;
            }
            return isModified;
        }
    }
}
