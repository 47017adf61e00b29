/*
 * Draws a PDF redaction annotation in a WPF page view and keeps the view and the underlying
 * CPDFRedactAnnotation in step. The constructor turns the annotation's outline, fill and font
 * colors into a pen and brushes, and turns its quad rectangles from PDF points into pixels at
 * Helpers.Dpi. DrawRaw scales those rectangles by the current zoom and paints them either as a
 * thin outline or, while IsMouseHover is set, as the filled redaction preview. GetAnnotEventArgs
 * and GetAnnotAttrib report the current state with PDF font and alignment codes mapped to WPF
 * values. UpdateAnnotInternal applies only the attributes listed as changed, writes them back when
 * IsNeedSave is set, and redraws when IsNeedDraw is set.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using static GalleFen.PDFAnnotation.CTextAttribute;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;

namespace MiveVo
{
    /// <summary>
    /// Visual for one redaction annotation, which keeps a list of marked areas and switches between
    /// an outline view and a filled preview.
    /// </summary>
    class RedactionAnnot : AnnotVisualRect
    {
        /// <summary>
        /// Marked areas in pixels at Helpers.Dpi and zoom 1, relative to the page; DrawRaw applies
        /// CurrentZoom and the paint offset each time it draws.
        /// </summary>
        protected List<Rect> QuartRectList = new List<Rect>();
        /// <summary>
        /// White with alpha 1 of 255, so the outline view paints an almost invisible interior with
        /// a real brush rather than leaving it unfilled.
        /// </summary>
        private SolidColorBrush ConverBrush = new SolidColorBrush(Color.FromArgb(0X01, 0XFF, 0XFF, 0XFF));
        /// <summary>
        /// Red is only the starting value; the constructor replaces it with the annotation's font
        /// color.
        /// </summary>
        private SolidColorBrush TextBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);

        /// <summary>
        /// Selects which of the two DrawRaw views is painted.
        /// </summary>
        public bool IsMouseHover { get; set; } = false ;
        public RedactionAnnot(CPDFAnnotation annot, int annotIndex) : base(annot, annotIndex)
        {
            CPDFRedactAnnotation redactAnnot = annot as CPDFRedactAnnotation;

            // Keeps the outline at least 1 unit wide even when the annotation's border width is 0.
            double drawLineWidth = Math.Max(1f, redactAnnot.BorderWidth);

            // Color arrays are read as RGB bytes at indexes 0 to 2, so each needs at least three
            // entries.
            FillBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(redactAnnot.FillColor[0], redactAnnot.FillColor[1], redactAnnot.FillColor[2]));
            DrawPen = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(redactAnnot.OutlineColor[0], redactAnnot.OutlineColor[1], redactAnnot.OutlineColor[2])), drawLineWidth);
            TextBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(redactAnnot.TextDa.FontColor[0], redactAnnot.TextDa.FontColor[1], redactAnnot.TextDa.FontColor[2]));
            List<CRect> quads = redactAnnot.QuardRects;
            // With no quad rectangles, the annotation's own Rect becomes the only marked area.
            if (quads == null || quads.Count == 0)
            {
                quads = new List<CRect>();
                quads.Add(redactAnnot.Rect);
            }
            if (quads != null)
            {
                foreach (CRect Rect in quads)
                {
                    // Edges are ordered with Min and Max because a quad may store left and right,
                    // or top and bottom, the other way round.
                    double cleft = Math.Min(Rect.left, Rect.right);
                    double cright = Math.Max(Rect.left, Rect.right);
                    double ctop = Math.Min(Rect.top, Rect.bottom);
                    double cbottom = Math.Max(Rect.top, Rect.bottom);
                    if (cright - cleft < 0.0 || cbottom - ctop < 0.0) continue;
                    // Points are 1/72 inch, so each edge is scaled by Dpi/72; with Dpi 96, a quad
                    // from x 72 to 144 becomes left 96 and width 96.
                    Rect drawrect = new Rect(cleft / 72.0 * Helpers.Dpi, ctop / 72.0 * Helpers.Dpi, (cright - cleft) / 72.0 * Helpers.Dpi, (cbottom - ctop) / 72.0 * Helpers.Dpi);
                    QuartRectList.Add(drawrect);
                }
            }
        }


        /// <summary>
        /// Paints the core's own Normal appearance stream as a bitmap, used for the hover preview
        /// when the annotation has overlay text.
        /// </summary>
        private void DrawText(Rect drawRect)
        {
            try
            {
                CPDFRedactAnnotation AnnotCoreRedact = AnnotCore as CPDFRedactAnnotation;

                // The area starts at the size of the target rectangle, in the page's unrotated
                // orientation.
                Rect ImageAteaRect = new Rect(0, 0, drawRect.Width, drawRect.Height) ;

                Matrix m = new Matrix();
                int pageRotate = AnnotCore.Page.Rotation;
                // Turning by -90 times the page rotation about the centre swaps width and height
                // for odd rotations; a 200×100 target becomes a 100×200 area.
                m.RotateAt(-90 * pageRotate, drawRect.Width / 2, drawRect.Height / 2);
                ImageAteaRect.Transform(m);


                // Areas of 1 pixel or less on either side are skipped, so no zero-sized buffer or
                // bitmap is created.
                if (ImageAteaRect.Width > 1 && ImageAteaRect.Height>1)
                {
                    // Four bytes per pixel for Bgra32; a 100×200 area needs 80,000 bytes.
                    byte[] buf = new byte[((int)ImageAteaRect.Width) * ((int)ImageAteaRect.Height) * 4];
                    AnnotCoreRedact.RenderAnnot((int)ImageAteaRect.Width, (int)ImageAteaRect.Height, buf, CPDFAppearanceType.Normal);


                    var bitmap = new WriteableBitmap((int)ImageAteaRect.Width, (int)ImageAteaRect.Height, Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);
                    // The stride is the width times 4, matching the rows written by RenderAnnot.
                    bitmap.WritePixels(
                        new Int32Rect(0, 0, (int)ImageAteaRect.Width, (int)ImageAteaRect.Height),
                        buf,
                        ((int)ImageAteaRect.Width) * 4,
                        0
                    );

                    BitmapImage BitImage = new BitmapImage();
                    // The raw pixels are encoded to PNG in memory and decoded again, because only
                    // BitmapImage offers the Rotation setting used below.
                    var stream = new MemoryStream();
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.Save(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    BitImage.BeginInit();

                    BitImage.StreamSource = stream;
                    // OnLoad decodes the whole stream during EndInit.
                    BitImage.CacheOption = BitmapCacheOption.OnLoad;
                    // WPF's Rotation values 0 to 3 mean 0, 90, 180 and 270 degrees, so the page's
                    // quarter-turn count casts directly; the rotated image again has the target's
                    // shape.
                    BitImage.Rotation = (System.Windows.Media.Imaging.Rotation)pageRotate;
                    BitImage.EndInit();

                    DrawContext?.DrawImage(BitImage, Helpers.GetDpiUnrelatedRect(drawRect));
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Lays out text line by line inside a rectangle, clipped to it and turned with the
        /// annotation's rotation.
        /// </summary>
        private void DrawText(string textData, string fontName, double fontSize, C_TEXT_ALIGNMENT textAlign, Rect drawRect)
        {
            // The inset equals the pen thickness on every side, so text stays inside the outline.
            double space = Helpers.GetDpiRelatedNum(DrawPen.Thickness);
            double width = drawRect.Width - space * 2;
            double height = PaintRect.Height - space * 2;
            int rotate = AnnotCore.GetRotation();



            Rect rect = Helpers.GetDpiUnrelatedRect(new Rect(drawRect.Left + space, drawRect.Top + space, width, height));
            RectangleGeometry rg = new RectangleGeometry();
            rg.Rect = rect;
            // The clip pushed here is removed by the Pop at the end of the method, after the try
            // block, so the push and the pop stay balanced.
            DrawContext?.PushClip(rg);


            // 默认使用Arial字体
            FontFamily fontFamily = new FontFamily("Arial");

            // PDF base font families map to installed Windows fonts; any other name falls back to
            // Arial.
            switch (CFontNameHelper.GetFontType(fontName))
            {
                case CFontNameHelper.FontType.Courier:
                    fontFamily = new FontFamily("Courier New");
                    break;
                case CFontNameHelper.FontType.Helvetica:
                    fontFamily = new FontFamily("Arial");
                    break;
                case CFontNameHelper.FontType.Times_Roman:
                    fontFamily = new FontFamily("Times New Roman");
                    break;
                default:
                    fontFamily = new FontFamily("Arial");
                    break;
            }
            FontWeight fontWeight = FontWeights.Normal;
            FontStyle fontStyle = FontStyles.Normal;

            Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, new FontStretch());

            // 创建一个用于格式化文本的 TextFormatter
            TextFormatter textFormatter = TextFormatter.Create();
            int textPosition = 0;



            // WPF text formatting measures in device-independent units of 1/96 inch, so the ratio
            // to Helpers.Dpi is passed as pixels per dip.
            double pixelsPerDip = Helpers.Dpi / 96;
            DrawingGroup drawGroup = new DrawingGroup();
            CustomTextSource textSource = new CustomTextSource(pixelsPerDip);

            TextAlignment textAlignment;
            switch (textAlign)
            {
                case C_TEXT_ALIGNMENT.ALIGNMENT_CENTER:
                    textAlignment = TextAlignment.Center;
                    break;
                case C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT:
                    textAlignment = TextAlignment.Right;
                    break;
                default:
                    textAlignment = TextAlignment.Left;
                    break;
            }
            // A font size of 0 is treated as 12; either size is scaled by the zoom, so 10 at zoom
            // 1.5 gives 15.
            double defaultFontWidth = fontSize == 0 ? 12 * CurrentZoom: fontSize * CurrentZoom;
            FontRendering fontRendering = new FontRendering(defaultFontWidth, textAlignment, null, TextBrush, typeface);
            textSource.Text = textData;
            textSource.FontRendering = fontRendering;
            GenericTextParagraphProperties textParagraphProperties = new GenericTextParagraphProperties(fontRendering, pixelsPerDip);

            Rect showRect = rect; 
            Matrix m = new Matrix();
            // Lines wrap to the width of the rectangle turned back by the rotation; the transform
            // pushed below turns the drawn lines forward again about the same centre.
            m.RotateAt(-90 * rotate, (rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            showRect.Transform(m);  
            Point textPoint = new Point(showRect.Left, showRect.Top);
            

            try
            {
                DrawingContext drawingContext = drawGroup.Open();
                RotateTransform rotateTransform = new RotateTransform(rotate * 90) { CenterX = (showRect.Left + showRect.Right) / 2 ,    CenterY = (showRect.Top + showRect.Bottom) /2 };
                drawingContext.PushTransform(rotateTransform);
                // Each pass formats one line starting at textPosition, then moves the position by
                // that line's length and the pen down by its height, until every character has
                // been laid out.
                while (textPosition < textData.Length)
                {
                    TextLine textLine = textFormatter.FormatLine(
                        textSource,
                        textPosition,
                        showRect.Width,
                        textParagraphProperties,
                        null);
                    textLine.Draw(drawingContext, textPoint, InvertAxes.None);
                    textPosition += textLine.Length;
                    textPoint.Y += textLine.Height;
                }
                // The group must be closed before it is drawn into the main context, or it holds
                // no content.
                drawingContext.Close();
                DrawContext?.DrawDrawing(drawGroup);
            }
            catch (Exception)
            {
            }
            DrawContext?.Pop();
        }

        /// <summary>
        /// Paints every marked area; the hover preview draws the rendered appearance once, over the
        /// whole paint rectangle, and fills any later areas with the fill color.
        /// </summary>
        protected override void DrawRaw()
        {
            bool IsNeedDrawTest = true;
            bool existText = false; 
            CPDFRedactAnnotation AnnotCoreRedact = AnnotCore as CPDFRedactAnnotation;
            if (AnnotCoreRedact!=null&&AnnotCoreRedact.OverlayText != string.Empty)
            {
                existText = true;  
            }

            foreach (Rect Rect in QuartRectList)
            {
                // Offsets are taken from the client rectangle and scaled by the zoom; with Left
                // 150, ClientRect.Left 100 and zoom 2, x is 100, placed at PaintRect.Left + 100.
                int x = (int)((Rect.Left - ClientRect.Left) * CurrentZoom);
                int y = (int)((Rect.Top - ClientRect.Top) * CurrentZoom);
                Rect drawrect = new Rect(PaintRect.Left + x, PaintRect.Top + y, Rect.Width * CurrentZoom, Rect.Height * CurrentZoom);
                // While hovered, the filled preview is drawn; otherwise only the outline over the
                // near-transparent interior.
                if(IsMouseHover)
                {
                    if (existText && IsNeedDrawTest)
                    {
                        DrawText(PaintRect);
                    }
                    else
                    {
                        DrawContext?.DrawRectangle(FillBrush, null, Helpers.GetDpiUnrelatedRect(drawrect));
                    }
                    // Cleared after the first area, so the appearance bitmap is drawn at most once
                    // per DrawRaw call.
                    IsNeedDrawTest = false;
                }
                else
                {
                    DrawContext?.DrawRectangle(ConverBrush, DrawPen, Helpers.GetDpiUnrelatedRect(drawrect));

                }
            }

        }

        /// <summary>
        /// Selection frame: an unfilled rectangle grown by OutBoundPadding on every side of the
        /// paint rectangle.
        /// </summary>
        protected override void DrawActive()
        {
            Rect ActiveRect = new Rect(PaintRect.Left - VisualElement.OutBoundPadding,
                PaintRect.Top - VisualElement.OutBoundPadding,
                PaintRect.Width + VisualElement.OutBoundPadding * 2,
                PaintRect.Height + VisualElement.OutBoundPadding * 2);
            DrawContext?.DrawRectangle(null, ActivePen, Helpers.GetDpiUnrelatedRect(ActiveRect));
        }

        /// <summary>
        /// While moving, the same selection frame is drawn as in the active state.
        /// </summary>
        protected override void DrawMove()
        {
            DrawActive();
        }

        /// <summary>
        /// Empty, so moves leave the marked areas where they are.
        /// </summary>
        public override void HandleAnnotMove(Point NewOffset)
        {
        }



        /// <summary>
        /// Empty, so a press changes no state here.
        /// </summary>
        public override void HandleAnnotPress(Point ClickPoint)
        {
        }


        /// <summary>
        /// Builds an event snapshot; the colors come from the current brushes and pen, and the text
        /// settings come from the core annotation.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            CPDFRedactAnnotation AnnotCoreRedact = AnnotCore as CPDFRedactAnnotation;
            RedactionAnnotArgs args = new RedactionAnnotArgs();
            args.LineColor = (DrawPen.Brush as SolidColorBrush).Color;
            args.BgColor = FillBrush.Color;
            args.FontColor = TextBrush.Color;
            args.FontSize = AnnotCoreRedact.TextDa.FontSize;//获取字体大小约定

            // Same mapping as in text drawing, so the reported name is the Windows font actually
            // used.
            switch (CFontNameHelper.GetFontType(AnnotCoreRedact.TextDa.FontName))
            {
                case CFontNameHelper.FontType.Courier:
                    args.FontName = "Courier New";
                    break;
                case CFontNameHelper.FontType.Helvetica:
                    args.FontName = "Arial";
                    break;
                case CFontNameHelper.FontType.Times_Roman:
                    args.FontName = "Times New Roman";
                    break;
                default:
                    args.FontName = "Arial";
                    break;
            }
            switch (AnnotCoreRedact.TextAlignment)
            {
                case C_TEXT_ALIGNMENT.ALIGNMENT_CENTER:
                    args.Align = TextAlignment.Center;
                    break;
                case C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT:
                    args.Align = TextAlignment.Right;
                    break;
                default:
                    args.Align = TextAlignment.Left;
                    break;
            }
            args.Content = AnnotCoreRedact.OverlayText;
            // Quads are reported in PDF points with edges ordered, unlike QuartRectList, which
            // holds pixels; with no quads, QuardRects is left at its default.
            if (AnnotCoreRedact.QuardRects != null && AnnotCoreRedact.QuardRects.Count > 0)
            {
                List<Rect> quardRects = new List<Rect>();
                foreach (var quadRec in AnnotCoreRedact.QuardRects)
                {
                    double cleft = Math.Min(quadRec.left, quadRec.right);
                    double cright = Math.Max(quadRec.left, quadRec.right);
                    double ctop = Math.Min(quadRec.top, quadRec.bottom);
                    double cbottom = Math.Max(quadRec.top, quadRec.bottom);
                    quardRects.Add(new Rect(cleft, ctop, cright - cleft, cbottom - ctop));
                }
                args.QuardRects = quardRects;
            }
            args.AnnotVisual = this;
            args.ClientRect = ClientRect;
            args.AnnotIndex = AnnotIndex;
            args.PageIndex = PageIndex;
            args.CreateTime = AnnotCoreRedact.GetCreationDate();
            args.UpdateTime = AnnotCoreRedact.GetModifyDate();
            args.Author = AnnotCoreRedact.GetAuthor();
            args.Locked = AnnotCoreRedact.GetIsLocked();

            return args;

        }
        /// <summary>
        /// Applies only the attributes listed in ChangedAttribList; brushes change at once, while
        /// the core is written only when IsNeedSave is set, except for the lock state and author.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs args)
        {
            CPDFRedactAnnotation AnnotCoreRedact = AnnotCore as CPDFRedactAnnotation;
            RedactionAnnotArgs annotArgs = args as RedactionAnnotArgs;
            // Font color and size are set on this text attribute object and stored with SetTextDa.
            CTextAttribute da = AnnotCoreRedact.TextDa;

            bool changeTextDa = false;

            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.FontColor))
            {
                TextBrush.Color = ColorExt.GetRGBColor(annotArgs.FontColor);
                byte[] _fontColor = new byte[] { annotArgs.FontColor.R, annotArgs.FontColor.G, annotArgs.FontColor.B };
                da.FontColor = _fontColor;
                changeTextDa = true;
            }
            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.FontSize))
            {
                da.FontSize = (float)annotArgs.FontSize;
                changeTextDa = true;
            }
            // A font name change only marks the text attributes for rebuilding; the name itself is
            // taken from the arguments below.
            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.FontName))
            {
                changeTextDa = true;
            }
            if (changeTextDa)
            {
                // Every text attribute change rewrites the font name from annotArgs.FontName:
                // "Times New Roman" gives Times, "Courier New" gives Courier, and anything else,
                // including null or empty, gives Helvetica.
                string fontName = "Helvetica";
                if (!string.IsNullOrEmpty(annotArgs.FontName))
                {
                    if (annotArgs.FontName.Contains("Times"))
                    {
                        fontName = "Times";
                    }
                    else if (annotArgs.FontName.Contains("Courier"))
                    {
                        fontName = "Courier";
                    }
                }
                da.FontName = CFontNameHelper.ObtainFontName(CFontNameHelper.GetFontType(fontName), false, false);
                if (annotArgs.IsNeedSave) AnnotCoreRedact.SetTextDa(da);
            }
            // The pen gets a new brush, while the fill brush below has its color changed in place.
            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                DrawPen.Brush = new SolidColorBrush(ColorExt.GetRGBColor(annotArgs.LineColor));
                if (annotArgs.IsNeedSave)
                {
                    byte[] _outLineColor = new byte[] { annotArgs.LineColor.R, annotArgs.LineColor.G, annotArgs.LineColor.B };
                    AnnotCoreRedact.SetOutlineColor(_outLineColor);
                }
            }

            // Null content is never written, so clearing needs an empty string instead.
            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText) && annotArgs.IsNeedSave && annotArgs.Content != null)
            {
                AnnotCoreRedact.SetOverlayText(annotArgs.Content);
            }

            // Alignment values other than Center and Right are saved as left.
            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.TextAlign) && annotArgs.IsNeedSave)
            {
                switch (annotArgs.Align)
                {
                    case TextAlignment.Left:
                        AnnotCoreRedact.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                        break;
                    case TextAlignment.Center:
                        AnnotCoreRedact.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_CENTER);
                        break;
                    case TextAlignment.Right:
                        AnnotCoreRedact.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT);
                        break;
                    default:
                        AnnotCoreRedact.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                        break;
                }
            }

            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.FillColor))
            {

                // Only exact Colors.Transparent clears the fill; another colour with zero alpha is
                // stored as an RGB fill.
                if (annotArgs.BgColor != Colors.Transparent)
                {
                    FillBrush.Color = ColorExt.GetRGBColor(annotArgs.BgColor);

                    if (annotArgs.IsNeedSave)
                    {
                        byte[] _bgColor = new byte[] { annotArgs.BgColor.R, annotArgs.BgColor.G, annotArgs.BgColor.B };
                        AnnotCoreRedact.SetFillColor(_bgColor);
                    }
                }
                else
                {
                    // The brush is replaced instead of recoloured, and the core's fill color is
                    // removed instead of being set.
                    FillBrush = new SolidColorBrush(Colors.Transparent);
                    if (annotArgs.IsNeedSave) AnnotCoreRedact.ClearFillColor();
                }
            }



            // The lock state and the author are written to the core even when IsNeedSave is false.
            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = annotArgs.Locked;
                AnnotCoreRedact.SetIsLocked(annotArgs.Locked);
            }

            if (annotArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(annotArgs.Author);
            }

            if (annotArgs.IsNeedSave)
            {
                // The appearance stream is rebuilt after all the setters, so it reflects every
                // change made above.
                AnnotCoreRedact.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime()); // 标注属性修改后需要更新修改时间，否则不会重绘
            }
            if (annotArgs.IsNeedDraw)
            {
                // Drawing must be opened before Draw and closed after it.
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Returns the same values as GetAnnotEventArgs, keyed by attribute, with the font name and
        /// alignment mapped the same way.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            Dictionary<AnnotAttrib, object> Ret = new Dictionary<AnnotAttrib, object>();
            CPDFRedactAnnotation AnnotCoreRedact = AnnotCore as CPDFRedactAnnotation;
            Ret[AnnotAttrib.Color] = (DrawPen.Brush as SolidColorBrush).Color;
            Ret[AnnotAttrib.FillColor] = FillBrush.Color;
            Ret[AnnotAttrib.FontColor] = TextBrush.Color;
            Ret[AnnotAttrib.FontSize] = AnnotCoreRedact.TextDa.FontSize;

            switch (CFontNameHelper.GetFontType(AnnotCoreRedact.TextDa.FontName))
            {
                case CFontNameHelper.FontType.Courier:
                    Ret[AnnotAttrib.FontName] = "Courier New";
                    break;
                case CFontNameHelper.FontType.Helvetica:
                    Ret[AnnotAttrib.FontName] = "Arial";
                    break;
                case CFontNameHelper.FontType.Times_Roman:
                    Ret[AnnotAttrib.FontName] = "Times New Roman";
                    break;
                default:
                    Ret[AnnotAttrib.FontName] = "Arial";
                    break;
            }
            switch (AnnotCoreRedact.TextAlignment)
            {
                case C_TEXT_ALIGNMENT.ALIGNMENT_CENTER:
                    Ret[AnnotAttrib.TextAlign] = TextAlignment.Center;
                    break;
                case C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT:
                    Ret[AnnotAttrib.TextAlign] = TextAlignment.Right;
                    break;
                default:
                    Ret[AnnotAttrib.TextAlign] = TextAlignment.Left;
                    break;
            }

            Ret[AnnotAttrib.NoteText] = AnnotCoreRedact.OverlayText;
            Ret[AnnotAttrib.Locked] = AnnotCoreRedact.GetIsLocked();
            Ret[AnnotAttrib.Author] = AnnotCore.GetAuthor();
            return Ret;
        }
    }
}
