/*
 * Draws a text-markup highlight by blending its fill color into a snapshot of the page as already
 * rendered, rather than painting a translucent overlay. The constructor reads color and opacity
 * from the annotation core into FillBrush. DrawRaw, reached through the base draw cycle, hands off
 * to BlendDraw, which takes the parent viewer's current image and darkens each pixel covered by a
 * quad. GetAnnotEventArgs and GetAnnotAttrib export the current state. UpdateAnnotInternal applies
 * edited attributes to the brush, writes them to the core when saving is requested, and redraws
 * when asked.
 */
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#nullable enable
namespace MiveVo
{
    internal class TextHightlightAnnot : AnnotVisualText
    {
        #region draw cores

        /// <summary>
        /// Holds the highlight color and opacity that BlendDraw uses; edits change it at once,
        /// while the core is written only when an update asks to save.
        /// </summary>
        public SolidColorBrush FillBrush;
        /// <summary>
        /// Snapshot of the viewer's rendered image, refreshed at the start of each blend; it is
        /// kept after a draw, so a draw with no PagesViewer parent reuses the previous snapshot.
        /// </summary>
        internal WriteableBitmap? SourceBg;
        /// <summary>
        /// Viewport size in whole pixels, truncated from the viewer's double values, used to clip
        /// the blended area to the visible client area.
        /// </summary>
        internal int ViewportWidth;
        internal int ViewportHeight;
        
        public TextHightlightAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            CPDFHighlightAnnotation atIns = AnnotCore as CPDFHighlightAnnotation;
            // Color bytes are read in R,G,B order; opacity is transparency / 255, so a stored 128
            // gives about 0.502.
            FillBrush = new SolidColorBrush(Color.FromRgb(atIns.Color[0], atIns.Color[1], atIns.Color[2]));
            FillBrush.Opacity = atIns.Transparency / 255.0;
        }

        /// <summary>
        /// Takes, for every pixel under a quad, the smaller of each background channel and the fill
        /// channel, so light paper takes the fill color and dark glyphs stay dark; e.g. a white
        /// pixel under a yellow fill (B 0, G 255, R 255) becomes yellow, and black text stays
        /// black.
        /// </summary>
        private void BlendDraw()
        {
            // Any exception during capture or blending is swallowed, so the highlight is simply
            // not drawn for this pass instead of breaking the render.
            try
            {
                PagesViewer? pagesViewer = this.VisualParent as PagesViewer;
                if (pagesViewer != null)
                {
                    // Refreshes LastViewImage before it is read, so the snapshot matches what is
                    // currently rendered.
                    pagesViewer.GetViewImage();
                    SourceBg = pagesViewer.LastViewImage;
                    ViewportWidth = (int)pagesViewer.ViewportWidth;
                    ViewportHeight = (int)pagesViewer.ViewportHeight;
                }

                if (SourceBg != null)
                {
                    // Starts from the visual rect, shifted by the paint offset only where that
                    // offset is positive, with size rounded up to whole pixels, then clips it to
                    // the DPI-adjusted client area so the copy stays inside the visible image.
                    Rect largeRange = new Rect((int)Math.Max(VisualRect.Left, VisualRect.Left + PaintOffset.Left), (int)Math.Max(VisualRect.Top, VisualRect.Top + PaintOffset.Top),
                        (double)(int)Math.Ceiling(VisualRect.Width), (int)Math.Ceiling(VisualRect.Height));
                    Rect clientRange = new Rect(0, 0, ViewportWidth, ViewportHeight);
                    largeRange.Intersect(Helpers.GetDpiRelatedRect(clientRange));

                    if (largeRange.Width > 0 && largeRange.Height > 0)
                    {
                        // Four bytes per pixel; the copy stride below is the clipped width times
                        // four, so rows in bgData are packed with no padding.
                        byte[] bgData = new byte[(int)(largeRange.Width * largeRange.Height) * 4];
                        Rect reactGet = new Rect((int)largeRange.Left, (int)largeRange.Top, (double)(int)largeRange.Width, (double)(int)largeRange.Height);
                        Rect imgRect = new Rect(0, 0, SourceBg.PixelWidth, SourceBg.PixelHeight);
                        // Pixels are copied only when the whole integer rectangle lies inside the
                        // snapshot; otherwise nothing is drawn this pass.
                        if (imgRect.Contains(reactGet))
                        {
                            SourceBg.CopyPixels(new Int32Rect((int)reactGet.Left, (int)reactGet.Top, (int)reactGet.Width, (int)reactGet.Height), bgData, (int)largeRange.Width * 4, 0);

                            // Integer bounds of the visual, used as the origin for each quad's
                            // blended patch.
                            Rect vsRange = new Rect((int)VisualRect.Left, (int)VisualRect.Top, (double)(int)Math.Ceiling(VisualRect.Width), (int)Math.Ceiling(VisualRect.Height));
                            byte blue = FillBrush.Color.B;
                            byte green = FillBrush.Color.G;
                            byte red = FillBrush.Color.R;
                            byte alpha = (byte)(FillBrush.Opacity * 255);
                            foreach (Rect rect in QuartRectList)
                            {
                                // Quad rects are in page units; multiplying by CurrentZoom and
                                // subtracting RangePoint gives view pixels, e.g. left 50 at zoom 2
                                // with RangePoint.X 30 starts at x 70.
                                Rect smallRange = new Rect((int)(((rect.Left * CurrentZoom) - RangePoint.X)), (int)(rect.Top * CurrentZoom - RangePoint.Y), (int)Math.Ceiling(rect.Width * CurrentZoom), (int)Math.Ceiling((rect.Height * CurrentZoom)));
                                if (smallRange.IntersectsWith(vsRange))
                                {
                                    Rect inter = smallRange;
                                    inter.Intersect(vsRange);
                                    // Makes the patch relative to the visual's top-left so it can
                                    // index the copied background and be positioned again when
                                    // drawn.
                                    inter.X -= vsRange.X;
                                    inter.Y -= vsRange.Y;
                                    // A quad that collapses to zero height while still inside the
                                    // visual gets one pixel row, so very thin highlights still
                                    // show.
                                    if (inter.Height == 0 && inter.Bottom < vsRange.Height)
                                    {
                                        inter.Height = 1;
                                    }
                                    if (inter.Height > 0 && inter.Width > 0)
                                    {
                                        inter = new Rect((int)inter.Left, (int)inter.Top, (double)(int)Math.Ceiling(inter.Width), (int)Math.Ceiling(inter.Height));
                                        byte[] mergeData = new byte[(int)inter.Width * (int)inter.Height * 4];
                                        for (int i = 0; i < (int)inter.Height; i++)
                                        {
                                            bool isBreakMerge = false;
                                            for (int j = 0; j < (int)inter.Width; j++)
                                            {
                                                // The source index walks bgData row by row, using
                                                // the clipped width as the row length; the
                                                // destination index is packed by the patch width.
                                                int offset = ((int)(j + (int)inter.Left + ((i + inter.Top) * largeRange.Width))) * 4;
                                                int offsetDest = (int)(j + (i * inter.Width)) * 4;
                                                // If either index runs past its buffer, the rest of
                                                // the patch stays zeroed, which the Bgra32 bitmap
                                                // shows as fully transparent.
                                                if (offset >= bgData.Length || offsetDest >= mergeData.Length)
                                                {
                                                    isBreakMerge = true;
                                                    break;
                                                }
                                                mergeData[offsetDest] = Math.Min(bgData[offset], blue);
                                                mergeData[offsetDest + 1] = Math.Min(bgData[offset + 1], green);
                                                mergeData[offsetDest + 2] = Math.Min(bgData[offset + 2], red);
                                                // Alpha is capped by the brush opacity, so the patch
                                                // is never more opaque than the configured
                                                // transparency.
                                                mergeData[offsetDest + 3] = Math.Min(bgData[offset + 3], alpha);
                                            }
                                            if (isBreakMerge == true)
                                            {
                                                break;
                                            }
                                        }

                                        var midImg = new WriteableBitmap((int)inter.Width, (int)inter.Height, Helpers.Dpi, Helpers.Dpi, System.Windows.Media.PixelFormats.Bgra32, null);
                                        midImg.WritePixels(new Int32Rect(0, 0, (int)inter.Width, (int)inter.Height), mergeData, (int)inter.Width * 4, 0);

                                        // Maps the patch back from visual-relative pixels by
                                        // adding the visual's position and Left/Top, then converts
                                        // it to DPI-independent units for drawing.
                                        Rect drawRect = new Rect((int)(VisualRect.Left + Left + inter.Left), (int)(VisualRect.Top + Top + inter.Top), inter.Width, inter.Height);
                                        DrawContext?.DrawImage(midImg, Helpers.GetDpiUnrelatedRect(drawRect));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        #endregion

        protected override void DrawRaw()    
        {
            // Only the blend is drawn; there is no plain fill, so the highlight stays invisible
            // when no background snapshot is available.
            this.BlendDraw();
        }

        /// <summary>
        /// Builds an args snapshot for handlers and undo; color comes from FillBrush but
        /// transparency from the core, so an unsaved color change shows here while an unsaved
        /// transparency change does not.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            TextHighlightAnnotArgs curArgs = new TextHighlightAnnotArgs();
            CPDFHighlightAnnotation HighAnnot = AnnotCore as CPDFHighlightAnnotation;
            curArgs.Color = FillBrush.Color;
            curArgs.Transparency = HighAnnot.Transparency / 255.0;
            curArgs.AnnotVisual = this;
            curArgs.ClientRect = this.ClientRect;
            curArgs.AnnotIndex = AnnotIndex;
            curArgs.PageIndex = PageIndex;
            curArgs.CreateTime = HighAnnot.GetCreationDate();
            curArgs.UpdateTime = HighAnnot.GetModifyDate();
            curArgs.Author = HighAnnot.GetAuthor();
            curArgs.Content = HighAnnot.GetContent();

            List<Rect> higlightRectList = new List<Rect>();
            foreach(Rect rect in this.QuartRectList)
            {
                // Quad rects are converted back to raw coordinates and filed under this
                // annotation's page index.
                higlightRectList.Add(Helpers.GetRawRect(rect));
            }
            curArgs.PagesHiglightRectList[this.PageIndex] = higlightRectList;

            // Markup content is filled only when the parent viewer has a document loaded.
            PagesViewer? pagesViewer = this.VisualParent as PagesViewer;
            if(pagesViewer != null && pagesViewer.Document != null)
            {
                curArgs.MarkupContent = GetMarkupContent(pagesViewer.Document);
            }
            
            curArgs.Locked = AnnotCore.GetIsLocked();
            return curArgs;
        }

        /// <summary>
        /// Applies only attributes listed in ChangedAttribList; color and transparency always
        /// update the live brush, while writing them to the core waits for IsNeedSave.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            CPDFHighlightAnnotation hlAnnot = AnnotCore as CPDFHighlightAnnotation;
            TextHighlightAnnotArgs curArgs = Args as TextHighlightAnnotArgs;

            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                // Alpha is forced to 255 because FillBrush.Opacity carries the opacity separately
                // and the core stores only RGB.
                curArgs.Color.A = 255;
                FillBrush.Color = curArgs.Color;
                if (curArgs.IsNeedSave)
                {
                    byte[] colorByte = new byte[] { curArgs.Color.R, curArgs.Color.G, curArgs.Color.B};
                    hlAnnot.SetColor(colorByte);
                }
            }
            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                FillBrush.Opacity = curArgs.Transparency;
                if (curArgs.IsNeedSave)
                {
                    // Transparency arrives as 0–1 and is truncated to a byte, e.g. 0.5 becomes
                    // 127.
                    hlAnnot.SetTransparency((byte)(curArgs.Transparency * 255));
                }
            }
            // The appearance is rebuilt and the modify date stamped whenever anything changed and
            // saving is on, including note text, lock or author changes written further down.
            if(curArgs.ChangedAttribList.Count > 0 && curArgs.IsNeedSave)
            {
                hlAnnot.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }

            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (curArgs.IsNeedSave == true)
                {
                    if (curArgs.Content != null)
                    {
                        AnnotCore.SetContent(curArgs.Content);
                    }
                }
            }

            // Lock and author are written to the core even when IsNeedSave is false.
            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                this.AnnotLocked = curArgs.Locked;
                AnnotCore.SetIsLocked(curArgs.Locked);
            }

            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(curArgs.Author);
            }
            if (curArgs.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }
        /// <summary>
        /// Returns the current value of every attribute this annotation supports, with color from
        /// the brush and transparency from the core scaled to 0–1.
        /// </summary>
        internal override Dictionary<AnnotAttrib, Object> GetAnnotAttrib()
        {
            Dictionary<AnnotAttrib, Object> result = new Dictionary<AnnotAttrib, Object>();
            CPDFHighlightAnnotation hlAnnot = AnnotCore as CPDFHighlightAnnotation;

            result[AnnotAttrib.Color] = FillBrush.Color;
            result[AnnotAttrib.Transparency] = hlAnnot.Transparency / 255.0;
            result[AnnotAttrib.NoteText] = AnnotCore.GetContent();
            result[AnnotAttrib.Locked] = AnnotCore.GetIsLocked();
            result[AnnotAttrib.Author] = AnnotCore.GetAuthor();

            return result;
        }
    }
}
#nullable restore
