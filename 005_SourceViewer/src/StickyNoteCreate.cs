/*
 * Places a sticky-note (PDF text) annotation. The constructor makes a fill brush from the args
 * colour, with alpha taken from the transparency, and parses a fixed icon outline. Created clamps
 * the start point to the page, opens a movable StickyPopupControl near it for editing and draws
 * the 32-pixel icon. ProcessSave closes the popup, turns the icon position into a page rect and
 * calls SaveInternal, which writes the annotation with the popup's text and records a clone of the
 * args. GetAnnotEventArgs returns a copy built from that clone.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalleFen.PDFPage;
using GalleFen.PDFAnnotation;
using GalleFen.Import;

namespace MiveVo
{
    class StickyNoteCreate : Tool
    {
        /// <summary>
        /// The popup exists only after Created; until then saving falls back to the StickyNote text
        /// in the args.
        /// </summary>
        StickyPopupControl popCanvas;

        /// <summary>
        /// Shared by the icon drawing, the popup background and the saved colour and transparency.
        /// </summary>
        public SolidColorBrush FillBrush;

        Point drawPoint;
        bool drawVisible;

        PathGeometry iconGeometry;

        /// <summary>
        /// The path coordinates lie between 3.2 and 28.8, inside the 32 by 32 bitmap that
        /// GetStickyIcon renders.
        /// </summary>
        const string iconData = "M28.8,4.8 L28.8,24 L16,24 L8,28.8 L8,24 L3.2,24 L3.2,4.8 L28.8,4.8 Z M24,15.2 L8,15.2 L8,17.6 L24,17.6 L24,15.2 Z M17.6,9.6 L8,9.6 L8,12 L17.6,12 L17.6,9.6 Z";

        public StickyNoteCreate(MiveVo.AnnotEvent.AnnotHandlerEventArgs Args)
            : base(Args)
        {
            MiveVo.AnnotEvent.StickyAnnotArgs stickyArgs = Args as MiveVo.AnnotEvent.StickyAnnotArgs;

            // Transparency is expected in the range 0 to 1, and the cast truncates it: 0.5 gives
            // alpha 127, not 128.
            stickyArgs.Color.A = (byte)(stickyArgs.Transparency * 255);

            this.FillBrush = new SolidColorBrush(stickyArgs.Color);

            //生成复合路径

            TypeConverter tc = TypeDescriptor.GetConverter(typeof(Geometry));
            // The outline is converted to a PathGeometry once here and reused on every redraw.
            this.iconGeometry = PathGeometry.CreateFromGeometry(tc.ConvertFrom(iconData) as Geometry);
        }


        protected RenderTargetBitmap GetStickyIcon()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext dc = drawingVisual.RenderOpen();

            dc.DrawGeometry(this.FillBrush, null, this.iconGeometry);

            dc.Close();

            // Rendering at 96 DPI makes 32 pixels equal 32 device-independent units, which matches
            // the 32 by 32 rect in DrawRaw.
            RenderTargetBitmap stickyIcon = new RenderTargetBitmap(32, 32, 96d, 96d, PixelFormats.Pbgra32);
            stickyIcon.Render(drawingVisual);
            return stickyIcon;
        }


        /// <summary>
        /// Nothing is drawn until Created has set drawPoint and drawVisible. A new bitmap is
        /// rendered on every draw.
        /// </summary>
        protected override void DrawRaw()
        {
            if (this.drawVisible)
            {
                Rect iconRect = new Rect(this.drawPoint.X, this.drawPoint.Y, 32, 32);
                RenderTargetBitmap bitmap = GetStickyIcon();
                this.DrawContext?.DrawImage(bitmap, iconRect);
            }
        }

        /// <summary>
        /// Moves StartPoint so that a 20-unit area from it stays inside the page. With a right edge
        /// of 500, X 490 becomes 480. The left and top checks run last, so they win on a page
        /// narrower than 20.
        /// </summary>
        protected override void CalcVisualBound()
        {
            Rect tmpRect = Helpers.GetDpiUnrelatedRect(this.PageBound);

            if (StartPoint.X + 20 > tmpRect.Right)
            {
                StartPoint.X = tmpRect.Right - 20;
            }

            if (StartPoint.Y + 20 > tmpRect.Bottom)
            {
                StartPoint.Y = tmpRect.Bottom - 20;
            }

            if (StartPoint.X < tmpRect.Left)
            {
                StartPoint.X = tmpRect.Left;
            }

            if (StartPoint.Y < tmpRect.Top)
            {
                StartPoint.Y = tmpRect.Top;
            }
        }

        public override void Created()
        {
            this.CalcVisualBound();

            PdfViewer.PagesViewer viewer = (PdfViewer.PagesViewer)this.VisualParent;

            popCanvas = new StickyPopupControl(viewer);
            popCanvas.CanMove = true;
            popCanvas.PopupCreate = true;
            // The popup opens 40 units right of and below the start point.
            popCanvas.Left = this.StartPoint.X + 40;
            popCanvas.Top = this.StartPoint.Y + 40;

            Rect tmpRect = Helpers.GetDpiUnrelatedRect(this.PageBound);

            // The popup is first pulled back inside the page's right edge, then kept at least 40
            // units from the left edge.
            if (popCanvas.Left + popCanvas.StickyWidth > tmpRect.Right)
            {
                popCanvas.Left = tmpRect.Right - popCanvas.StickyWidth;
            }

            if (popCanvas.Left < tmpRect.Left + 40)
            {
                popCanvas.Left = tmpRect.Left + 40;
            }

            // If the popup would overflow the viewport height or the page bottom, it flips above
            // the start point with a 5-unit gap.
            if (popCanvas.Top + popCanvas.StickyHeight > viewer.ViewportHeight)
            {
                popCanvas.Top = this.StartPoint.Y - popCanvas.StickyHeight - 5;
            }

            if (popCanvas.Top + popCanvas.StickyHeight > tmpRect.Bottom)
            {
                popCanvas.Top = this.StartPoint.Y - popCanvas.StickyHeight - 5;
            }

            popCanvas.Closed += new EventHandler(PopCanvas_Closed);
            // Set to -1 because no annotation exists yet for the popup to refer to.
            popCanvas.PageIndex = -1;
            popCanvas.AnnotIndex = -1;
            popCanvas.Background = this.FillBrush;

            MiveVo.AnnotEvent.StickyAnnotArgs stickyArgs = this.AnnotArgs as MiveVo.AnnotEvent.StickyAnnotArgs;

            popCanvas.StickyText = stickyArgs.StickyNote;
            if (this.AnnotArgs.Author != null && this.AnnotArgs.Author != string.Empty)
            {
                popCanvas.StickyAuthor = this.AnnotArgs.Author;
            }
            else
            {
                popCanvas.StickyAuthor = Environment.UserName;
            }

            // Shows month/day/year with a 24-hour time.
            popCanvas.DateText.Text = DateTime.Now.ToString("MM/dd/yyyy HH:mm");

            // Fixes the icon at the clamped start point before the first draw.
            this.drawPoint = this.StartPoint;
            this.drawVisible = true;

            this.Draw();
        }

        /// <summary>
        /// Closing the popup releases the current tool through the viewer's ToolManager.
        /// </summary>
        private void PopCanvas_Closed(object sender, EventArgs e)
        {
            PdfViewer.PagesViewer viewer = (PdfViewer.PagesViewer)this.VisualParent;
            if (viewer != null)
            {
                viewer.ToolManager.ReleaseTool(true);
            }
        }


        /// <summary>
        /// Always false, so sticky notes are written only through ProcessSave.
        /// </summary>
        public override bool CanSave()
        {
            return false;
        }

        public override bool ProcessSave()
        {
            this.CalcVisualBound();

            if (this.popCanvas != null)
            {
                this.popCanvas.ClosePop();
            }

            (this.AnnotArgs as MiveVo.AnnotEvent.StickyAnnotArgs).ClientRect = new Rect((StartPoint.X / Helpers.ScaleDpi - this.PageBound.Left) / ZoomFactor + this.CropLeft,
                         (StartPoint.Y / Helpers.ScaleDpi - this.PageBound.Top) / ZoomFactor + this.CropTop,
                          32 / ZoomFactor, 32 / ZoomFactor);

            return SaveInternal();
        }




        /// <summary>
        /// Writes the text annotation from the ClientRect that ProcessSave set. Content comes from
        /// the popup when it exists, otherwise from StickyNote. Colour and alpha come from the
        /// brush, not from the args.
        /// </summary>
        internal override bool SaveInternal()
        {
            try
            {
                CPDFPage page = this.Document.PageAtIndex(this.PageIndex, true);

                CPDFTextAnnotation stickyAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_TEXT) as CPDFTextAnnotation;

                if (stickyAnnot == null)
                {
                    return false;
                }

                MiveVo.AnnotEvent.StickyAnnotArgs stickyArgs = (this.AnnotArgs as MiveVo.AnnotEvent.StickyAnnotArgs);


                Rect saveRect = new Rect(stickyArgs.ClientRect.Left * Helpers.InvertScaleFactor, stickyArgs.ClientRect.Top * Helpers.InvertScaleFactor,
                                         stickyArgs.ClientRect.Width * Helpers.InvertScaleFactor, stickyArgs.ClientRect.Height * Helpers.InvertScaleFactor);

                stickyAnnot.SetContent(this.popCanvas != null ? this.popCanvas.StickyText : stickyArgs.StickyNote); //添加内容

                byte[] colors = new byte[] { this.FillBrush.Color.R, this.FillBrush.Color.G, this.FillBrush.Color.B };
                stickyAnnot.SetColor(colors);
                // The transparency is passed as the alpha byte, from 0 to 255, not as a fraction.
                stickyAnnot.SetTransparency(this.FillBrush.Color.A);

                stickyAnnot.SetRect(new CRect((float)saveRect.Left, (float)saveRect.Bottom, (float)saveRect.Right, (float)saveRect.Top));

                stickyAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

                if (this.AnnotArgs.Author != null && this.AnnotArgs.Author != string.Empty)
                {
                    stickyAnnot.SetAuthor(this.AnnotArgs.Author);
                }

                if (stickyAnnot.GetIsLocked() != stickyArgs.Locked)
                {
                    stickyAnnot.SetIsLocked(stickyArgs.Locked);
                }

                stickyAnnot.UpdateAp();

                stickyArgs.PageIndex = this.PageIndex;
                // The new annotation's index is taken as the last one on the page.
                stickyArgs.AnnotIndex = page.GetAnnotCount() - 1;

                this.AnnotIndex = stickyArgs.AnnotIndex;

                // A clone is stored, so the later edits to colour, transparency and text do not
                // change the caller's args.
                this.CreatedArgs = stickyArgs.Clone();

                (this.CreatedArgs as MiveVo.AnnotEvent.StickyAnnotArgs).Color = this.FillBrush.Color;
                (this.CreatedArgs as MiveVo.AnnotEvent.StickyAnnotArgs).Transparency = this.FillBrush.Color.A / 255d;
                (this.CreatedArgs as MiveVo.AnnotEvent.StickyAnnotArgs).StickyNote = this.popCanvas != null ? this.popCanvas.StickyText : stickyArgs.StickyNote;

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns null before a successful save. Content is filled from StickyNote, and an empty
        /// author becomes the current operating-system user name.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (this.CreatedArgs != null)
            {
                MiveVo.AnnotEvent.StickyAnnotArgs stickyArgs = this.CreatedArgs as MiveVo.AnnotEvent.StickyAnnotArgs;

                return new MiveVo.AnnotEvent.StickyAnnotArgs()
                {
                    Transparency = stickyArgs.Transparency,
                    Color = stickyArgs.Color,
                    ClientRect = stickyArgs.ClientRect,
                    AnnotIndex = this.AnnotIndex,
                    PageIndex = this.PageIndex,
                    StickyNote = stickyArgs.StickyNote,
                    Author = string.IsNullOrEmpty(stickyArgs.Author) ? Environment.UserName : stickyArgs.Author,
                    Content = stickyArgs.StickyNote
                };
            }

            return null;
        }
    }
}
