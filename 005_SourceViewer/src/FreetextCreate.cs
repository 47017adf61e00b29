/*
 * Lets the user place a free-text annotation by clicking or dragging on a page, edit its text in a
 * floating TextBox, and write it to the PDF. The constructor copies style values from
 * FreeTextAnnotArgs. Created builds a bordered TextBox on the viewer's adorner layer at StartPoint
 * and focuses it once it loads. While the user drags, DrawRaw sizes the box to the drag bounds;
 * ProcessDrawFinish then freezes that size and gives a plain click a default size. ProcessSave
 * removes the editor, converts its on-screen box to page coordinates and, when there is text or a
 * visible border, calls SaveInternal to create and style the annotation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using MiveVo.PdfViewer;
using MiveVo.AnnotEvent;

namespace MiveVo
{
    class FreeTextCreate : SimpleShapeCreate
    {
        /// <summary>
        /// Border width converted from points to 96-DPI pixels at construction time, before zoom is
        /// applied.
        /// </summary>
        public double Thickness;
        public SolidColorBrush BorderBrush;
        public SolidColorBrush FillBrush;
        public SolidColorBrush TextBrush;
        public DashStyle LineDash;
        public bool IsItalic;
        public double FontSize;
        public string FontName;
        public bool IsBold;
        public TextAlignment Align;
        public string TextContent;

        /// <summary>
        /// Editor visuals created in Created and read back in ProcessSave. ProcessSave uses them
        /// without a null check, so Created must run first.
        /// </summary>
        private Canvas popCanvas;
        private TextBox popTextInput;
        private Border popTextBorder;
        private AdornerContentPresenter LayerContent;
        private AdornerLayer Poplayer;
        /// <summary>
        /// Set once the drag ends. After that, DrawRaw stops resizing the editor, so its final size
        /// comes from ProcessDrawFinish and the text typed.
        /// </summary>
        private bool drawFinished = false;

        public FreeTextCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            FreeTextAnnotArgs BaseArgs = Args as FreeTextAnnotArgs;
            // Without a background colour the fill is transparent. Transparency is applied only to
            // a real fill colour, not to the border or text brushes.
            if (BaseArgs.HasBgColor)
            {
                FillBrush = new SolidColorBrush(BaseArgs.BgColor.GetRGBColor());
                FillBrush.Opacity = BaseArgs.Transparency;
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }
            BorderBrush = new SolidColorBrush(BaseArgs.LineColor.GetRGBColor());
            TextBrush = new SolidColorBrush(BaseArgs.FontColor.GetRGBColor());
            // Points to pixels: a LineWidth of 1.5 gives 1.5/72*96 = 2.
            Thickness = (BaseArgs.LineWidth / 72.0) * 96.0;

            LineDash = BaseArgs.LineDash;
            IsItalic = BaseArgs.IsItalic;
            FontSize = BaseArgs.FontSize;
            FontName = BaseArgs.FontName;
            IsBold = BaseArgs.IsBold;
            Align = BaseArgs.Align;
            TextContent = BaseArgs.TextContent;
        }

        public override void Created()
        {
            // VisualParent is cast to PagesViewer without a check; its ZoomFactor scales the
            // editor's border and font.
            PagesViewer aViewer = (PagesViewer)VisualParent;

            popCanvas = new Canvas();
            popTextInput = new TextBox();
            popTextBorder = new Border();
            popTextInput.AcceptsReturn = true;
            popTextInput.TextWrapping = TextWrapping.Wrap;
            popTextBorder.BorderBrush = BorderBrush;
            popTextInput.Text = TextContent;
            var popThickness = Thickness * aViewer.ZoomFactor;
            if (popThickness > 0)
            {
                // A positive zoomed border is at least 1 pixel wide, so 0.5 at zoom 1 becomes 1. A
                // zero or negative width gives no border.
                popTextBorder.BorderThickness = new Thickness(Math.Max(1, popThickness));
            }
            else
            {
                popTextBorder.BorderThickness = new Thickness(0);
            }
            // Only the surrounding Border draws the outline; the TextBox's own border is turned
            // off.
            popTextInput.BorderThickness = new Thickness(0);

            popTextInput.Foreground = TextBrush;
            popTextInput.Background = FillBrush;
            // Converts font points to zoomed pixels, treating 0 as 14pt. For example, 12pt at zoom
            // 1.5 gives 12*1.5*96/72 = 24.
            popTextInput.FontSize = FontSize == 0.0 ? (14.0 * aViewer.ZoomFactor * 96.0 / 72.0) : (FontSize * aViewer.ZoomFactor * 96.0 / 72.0);
            if (!string.IsNullOrEmpty(FontName))
            {
                popTextInput.FontFamily = new FontFamily(FontName);
            }

            popTextInput.TextAlignment = Align;
            popTextInput.FontStyle = IsItalic ? FontStyles.Italic : FontStyles.Normal;
            popTextInput.FontWeight = IsBold ? FontWeights.Bold : FontWeights.Normal;
            // The initial position is the press point; DrawRaw and ProcessDrawFinish move the box
            // later.
            popTextBorder.SetValue(Canvas.LeftProperty, StartPoint.X);
            popTextBorder.SetValue(Canvas.TopProperty, StartPoint.Y);
            popTextBorder.Child = popTextInput;
            popCanvas.Children.Add(popTextBorder);

            // Focus is taken once the TextBox is in the visual tree. Losing focus releases the
            // tool through the viewer's ToolManager.
            popTextInput.Loaded += PopTextInput_Loaded;
            popTextInput.LostFocus += PopTextInput_LostFocus;

            popTextInput.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            popTextInput.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            // The editor is hosted in the viewer's adorner layer so it floats above the pages;
            // ProcessSave removes it again.
            Poplayer = AdornerLayer.GetAdornerLayer(aViewer);
            LayerContent = new AdornerContentPresenter(aViewer);
            LayerContent.VisualContent = popCanvas;

            Poplayer.Add(LayerContent);
        }

        private void PopTextInput_LostFocus(object sender, RoutedEventArgs e)
        {
            // When VisualParent is null, the release is skipped.
            PagesViewer aViewer = (PagesViewer)VisualParent;
            if (aViewer != null)
            {
                aViewer.ToolManager.ReleaseTool(true);
            }
        }

        public override void ProcessDrawFinish()
        {
            drawFinished = true;
            PagesViewer aViewer = (PagesViewer)VisualParent;
            Rect PageBoundDpiUnrelated = Helpers.GetDpiUnrelatedRect(PageBound);
            // A movement under 5 units in both directions counts as a click rather than a drag;
            // only then is a default box made.
            if (Math.Abs(StartPoint.X - CurrentPoint.X) < 5 && Math.Abs(StartPoint.Y - CurrentPoint.Y) < 5)
            {
                // The default box is 135x25 scaled by zoom, so 270x50 at zoom 2. If it would run
                // past the page's right edge, StartPoint moves left: with a right edge of 800 and
                // X of 700 at zoom 2, X becomes 530.
                popTextBorder.MinWidth = 135 * aViewer.ZoomFactor;
                popTextBorder.MinHeight = 25 * aViewer.ZoomFactor;

                if (StartPoint.X > PageBoundDpiUnrelated.Right - popTextBorder.MinWidth)
                {
                    StartPoint.X = PageBoundDpiUnrelated.Right - popTextBorder.MinWidth;
                }
                CurrentPoint = new Point(StartPoint.X + popTextBorder.MinWidth, StartPoint.Y + popTextBorder.MinHeight);

                // Called so that mLeft, mUp, mRight and mDown, read below, are derived from the
                // adjusted StartPoint and CurrentPoint.
                CalcVisualBound();

                popTextBorder.SetValue(Canvas.LeftProperty, mLeft);
                popTextBorder.SetValue(Canvas.TopProperty, mUp);

                popTextBorder.MinWidth = mRight - mLeft;
                popTextBorder.MinHeight = mDown - mUp;

                // The max size keeps the growing box within the page's right and bottom edges. A
                // NaN width and height let the box size itself to its text between those limits.
                popTextBorder.MaxWidth = PageBoundDpiUnrelated.Right - mLeft;
                popTextBorder.MaxHeight = PageBoundDpiUnrelated.Bottom - mUp;
                popTextBorder.Width = double.NaN;
                popTextBorder.Height = double.NaN;
            }
        }

        private void PopTextInput_Loaded(object sender, RoutedEventArgs e)
        {
            popTextInput.Focus();
        }

        protected override void DrawRaw()
        {
            // While dragging, the box follows the drag bounds. Width is fixed but only MinHeight
            // is set, so the box can still grow taller as text wraps.
            if (popTextInput != null && !drawFinished)
            {
                popTextBorder.SetValue(Canvas.LeftProperty, mLeft);
                popTextBorder.SetValue(Canvas.TopProperty, mUp);
                popTextBorder.Width = mRight - mLeft;
                popTextBorder.MinHeight = mDown - mUp;
            }
        }

        public override bool ProcessSave()
        {
            // Removes the editor first; the saved box is then taken from the Border's Canvas
            // position and its actual size.
            Poplayer.Remove(LayerContent);
            double Left = (double)popTextBorder.GetValue(Canvas.LeftProperty);
            double Top = (double)popTextBorder.GetValue(Canvas.TopProperty);
            Rect aRect = Helpers.GetDpiRelatedRect(new Rect(Left, Top, popTextBorder.ActualWidth, popTextBorder.ActualHeight));

            // Uses the same viewer-to-page conversion as the other tools: subtract the PageBound
            // origin, divide by zoom, add the crop offset. Width and height are only divided by
            // zoom. For example, left 300 with PageBound.Left 100, zoom 2 and CropLeft 0 gives
            // 100.
            ClientRect = new Rect((aRect.Left - PageBound.Left) / ZoomFactor + CropLeft, (aRect.Top - PageBound.Top) / ZoomFactor + CropTop, aRect.Width / ZoomFactor, aRect.Height / ZoomFactor);
            // Saves when there is text, or when an empty box has a visible border (positive width,
            // non-zero alpha) and an area over 25 square units; otherwise nothing is created.
            if (popTextInput.Text.Length > 0 || (Thickness > 0 && BorderBrush.Color.A > 0 && ClientRect.Width * ClientRect.Height > 25))
            {
                FreeTextAnnotArgs args = AnnotArgs as FreeTextAnnotArgs;
                // SaveInternal reads the edited text from AnnotArgs, so it is placed there for the
                // call and the construction-time TextContent is restored afterwards.
                args.TextContent = popTextInput.Text;
                bool ret = SaveInternal();
                args.TextContent = TextContent;
                return ret;
            }

            return false;
        }

        internal override bool SaveInternal()
        {
            try
            {
                CPDFPage aPage = Document.PageAtIndex(PageIndex, true);
                CPDFFreeTextAnnotation aFreeText = aPage.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_FREETEXT) as CPDFFreeTextAnnotation;
                if (aFreeText == null)
                    return false;
                FreeTextAnnotArgs baseArgs = AnnotArgs as FreeTextAnnotArgs;
                if (baseArgs.TextContent != null && baseArgs.TextContent != string.Empty)
                {
                    aFreeText.SetContent(baseArgs.TextContent);
                }
                // LineWidth is written in points as given, not the pixel Thickness used on screen.
                aFreeText.SetBorderWidth((float)baseArgs.LineWidth);

                CTextAttribute attribute = new CTextAttribute();
                byte[] color = { baseArgs.FontColor.R, baseArgs.FontColor.G, baseArgs.FontColor.B };
                attribute.FontColor = color;
                attribute.FontSize = (float)baseArgs.FontSize;
                // The font name is mapped to a font type and combined with the bold and italic
                // flags to pick the stored font name.
                attribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(baseArgs.FontName), baseArgs.IsBold, baseArgs.IsItalic);
                aFreeText.SetFreetextDa(attribute);

                // Justify and any other alignment fall back to left.
                switch (baseArgs.Align)
                {
                    case TextAlignment.Left:
                        aFreeText.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                        break;
                    case TextAlignment.Center:
                        aFreeText.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_CENTER);
                        break;
                    case TextAlignment.Right:
                        aFreeText.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT);
                        break;
                    default:
                        aFreeText.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                        break;
                }

                if (baseArgs.HasBgColor)
                {
                    byte[] bgColor = { baseArgs.BgColor.R, baseArgs.BgColor.G, baseArgs.BgColor.B };
                    aFreeText.SetBgColor(bgColor);
                }
                else
                {
                    aFreeText.ClearBgColor();
                }

                byte[] lineColor = { baseArgs.LineColor.R, baseArgs.LineColor.G, baseArgs.LineColor.B };
                aFreeText.SetLineColor(lineColor);

                // Maps 0–1 transparency to a byte; 0.25 gives Math.Round(63.75) = 64.
                aFreeText.SetTransparency((byte)Math.Round(baseArgs.Transparency * 255));

                // Scales by InvertScaleFactor as in the other tools. Bottom, the larger WPF y
                // value, is passed second.
                aFreeText.SetRect(new CRect((float)(ClientRect.Left * Helpers.InvertScaleFactor), (float)(ClientRect.Bottom * Helpers.InvertScaleFactor), (float)(ClientRect.Right * Helpers.InvertScaleFactor), (float)(ClientRect.Top * Helpers.InvertScaleFactor)));

                // The appearance is rebuilt after content, style and rect are set.
                aFreeText.UpdateAp();
                aFreeText.SetCreationDate(Helpers.GetCurrentPdfTime());
                if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                {
                    aFreeText.SetAuthor(AnnotArgs.Author);
                }
                if (aFreeText.GetIsLocked() != AnnotArgs.Locked)
                {
                    aFreeText.SetIsLocked(AnnotArgs.Locked);
                }
                aFreeText.ReleaseAnnot();

                baseArgs.ClientRect = ClientRect;
                baseArgs.PageIndex = PageIndex;
                // The new annotation's index is taken as the last one on the page.
                baseArgs.AnnotIndex = aPage.GetAnnotCount() - 1;

                AnnotIndex = baseArgs.AnnotIndex;
                // Cloned so that ProcessSave restoring TextContent on AnnotArgs leaves the created
                // record, with the edited text, intact.
                CreatedArgs = baseArgs.Clone();

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public override bool CanSave()
        {
            return false;
        }

        /// <summary>
        /// Builds a new args object from CreatedArgs, or returns null while none exists. The dash
        /// style is copied with CloneCurrentValue so the receiver does not share it, and Content
        /// mirrors TextContent.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (CreatedArgs != null)
            {
                FreeTextAnnotArgs aArgs = CreatedArgs as FreeTextAnnotArgs;
                return new FreeTextAnnotArgs()
                {
                    LineColor = aArgs.LineColor,
                    BgColor = aArgs.BgColor,
                    LineWidth = aArgs.LineWidth,
                    Transparency = aArgs.Transparency,
                    LineDash = aArgs.LineDash.CloneCurrentValue(),

                    FontSize = aArgs.FontSize,
                    IsItalic = aArgs.IsItalic,
                    FontName = aArgs.FontName,
                    IsBold = aArgs.IsBold,

                    FontColor = aArgs.FontColor,
                    TextContent = aArgs.TextContent,

                    ClientRect = aArgs.ClientRect,
                    AnnotIndex = AnnotIndex,
                    PageIndex = PageIndex,
                    Content = aArgs.TextContent,
                    Author = aArgs.Author,
                };
            }
            return null;
        }
    }
}
