/*
 * Creates redaction annotations either from a dragged rectangle or from the current text
 * selection. The constructor takes its starting rectangle list from RedactionAnnotArgs.QuardRects.
 * In text mode ProcessSave replaces the list with the selection's rectangles for HitPageIndex;
 * otherwise it replaces it with the single dragged rectangle converted to page units. SaveInternal
 * keeps only rectangles larger than 1 unit in both dimensions as quads, copies colors, font,
 * alignment and overlay text from the args, and sets the annotation rect to the bounding box of
 * the whole list. DrawRaw paints the drag rectangle with CoverBrush only when no text is being
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalleFen.Import;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using GalleFen.PDFAnnotation;

namespace MiveVo
{
    internal class RedactionCreate : SimpleShapeCreate
    {

        SolidColorBrush CoverBrush = new SolidColorBrush(Color.FromArgb(70, 70, 130, 180));

        /// <summary>
        /// Whether this time are select text 
        /// </summary>
        public bool IsTextSelected { get; set; }
        /// <summary>
        /// Click the page
        /// </summary>
        public int HitPageIndex { get; set; }

        /// <summary>
        /// save rect list
        /// </summary>
        List<Rect> SaveRectsList = new List<Rect>();
        /// <summary>
        /// Redaction
        /// </summary>
        public RedactionCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            RedactionAnnotArgs redaction = Args as RedactionAnnotArgs;
            // List assignment shares the args' list, so the Clear and Add in ProcessSave change
            // redaction.QuardRects as well.
            SaveRectsList = redaction.QuardRects;
        }


        protected override void DrawRaw()
        {
            // In text-selection mode this tool draws nothing.
            if (!IsTextSelected)
            {
                Rect rect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
                DrawContext?.DrawRectangle(CoverBrush, null, rect);
            }
        }

        public override bool ProcessSave()
        {
            if (IsTextSelected)
            {
                PagesViewer view = VisualParent as PagesViewer;
                // With no viewer or no selection, control falls through to the final SaveInternal
                // using whatever rectangles the list already holds.
                if (view != null && view.selectTextInfo != null)
                {
                    TextSelectInfo info = view.selectTextInfo;
                    // Only the selection on HitPageIndex is used; if that page has no entry, the
                    // list keeps its previous contents.
                    if (info != null && info.PageSelectTextRectList != null && info.PageSelectTextRectList.ContainsKey(HitPageIndex))
                    {
                        SaveRectsList = info.PageSelectTextRectList[HitPageIndex];
                    }

                    // The selection is cleared and the viewer repainted before saving, so the
                    // selection highlight goes away.
                    view.selectTextInfo = null;
                    view.InvalidateVisual();
                    return SaveInternal();
                }
            }
            else
            {
                // Same view-to-page conversion as the other create tools: DPI-related offset from
                // the page's top-left, divided by the zoom, plus the crop offset.
                var paintRect = Helpers.GetDpiRelatedRect(new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp));
                ClientRect = new Rect((paintRect.Left - PageBound.Left) / ZoomFactor + CropLeft, (paintRect.Top - PageBound.Top) / ZoomFactor + CropTop,
                    paintRect.Width / ZoomFactor, paintRect.Height / ZoomFactor);

                Rect r = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor,
                    ClientRect.Width * Helpers.InvertScaleFactor, ClientRect.Height * Helpers.InvertScaleFactor);

                // A dragged rectangle replaces every earlier rectangle, leaving exactly one.
                SaveRectsList.Clear();
                SaveRectsList.Add(r);
            }
            return SaveInternal();
        }

        internal override bool SaveInternal()
        {
            try
            {
                if (SaveRectsList != null && SaveRectsList.Count > 0)
                {
                    List<CRect> rects = new List<CRect>();
                    foreach (var item in SaveRectsList)
                    {
                        // Rectangles of 1 unit or less in either dimension are dropped from the
                        // quads.
                        if (item.Width > 1 && item.Height > 1)
                        {
                            rects.Add(new CRect((float)item.Left, (float)item.Top, (float)item.Right, (float)item.Bottom));
                        }
                    }
                    if (rects.Count == 0)
                    {
                        return false;
                    }

                    // The bounding box spans every rectangle in SaveRectsList, including those
                    // dropped above; textFilterBottom holds the smallest Top and textFilterTop the
                    // largest Bottom, so rects 10..50 by 20..30 and 15..60 by 35..45 give Left 10,
                    // Right 60, textFilterBottom 20 and textFilterTop 45.
                    var textFilterLeft = (float)SaveRectsList.Select(x => x.Left).Min();
                    var textFilterBottom = (float)SaveRectsList.Select(x => x.Top).Min();
                    var textFilterRight = (float)SaveRectsList.Select(x => x.Right).Max();
                    var textFilterTop = (float)SaveRectsList.Select(x => x.Bottom).Max();
                    // A bounding box under 1 unit wide or high creates nothing.
                    if (textFilterRight - textFilterLeft < 1 || textFilterTop - textFilterBottom < 1)
                    {
                        return false;
                    }

                    var page = Document.PageAtIndex(PageIndex, true);
                    var redaction = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_REDACT) as CPDFRedactAnnotation;

                    if (redaction == null)
                        return false;

                    redaction.SetQuardRects(rects);

                    var redactionSubject = AnnotArgs as RedactionAnnotArgs;

                    byte[] outlineColorComponents = new byte[3] { redactionSubject.LineColor.R, redactionSubject.LineColor.G, redactionSubject.LineColor.B };
                    redaction.SetOutlineColor(outlineColorComponents);
                    // A fill is set only when the background is not exactly Colors.Transparent.
                    if (redactionSubject.BgColor != Colors.Transparent)
                    {
                        byte[] FillColorComponents = new byte[3] { redactionSubject.BgColor.R, redactionSubject.BgColor.G, redactionSubject.BgColor.B };
                        redaction.SetFillColor(FillColorComponents);
                    }
                    CTextAttribute cTextAttribute = new CTextAttribute();
                    byte[] fontcolor = new byte[3] { redactionSubject.FontColor.R, redactionSubject.FontColor.G, redactionSubject.FontColor.B };
                    cTextAttribute.FontColor = fontcolor;
                    cTextAttribute.FontSize = (float)redactionSubject.FontSize;
                    cTextAttribute.FontName = CTextAttribute.CFontNameHelper.ObtainFontName(CTextAttribute.CFontNameHelper.GetFontType(redactionSubject.FontName), false, false);
                    redaction.SetTextAttribute(cTextAttribute);
                    switch (redactionSubject.Align)
                    {
                        case System.Windows.TextAlignment.Left:
                            redaction.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                            break;
                        case System.Windows.TextAlignment.Center:
                            redaction.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_CENTER);
                            break;
                        case System.Windows.TextAlignment.Right:
                            redaction.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT);
                            break;
                        // Any other alignment, such as Justify, is saved as left.
                        default:
                            redaction.SetTextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_LEFT);
                            break;
                    }

                    redaction.SetBorderWidth(1);
                    // Passed as Left, then the largest Y, Right, then the smallest Y.
                    redaction.SetRect(new CRect(textFilterLeft, textFilterTop, textFilterRight, textFilterBottom));
                    redaction.SetCreationDate(Helpers.GetCurrentPdfTime());

                    if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                    {
                        redaction.SetAuthor(AnnotArgs.Author);
                    }

                    if (redactionSubject.Content != null && redactionSubject.Content != string.Empty)
                    {
                        // The args' Content becomes the overlay text shown on the redaction.
                        redaction.SetOverlayText(redactionSubject.Content);
                    }

                    if (redaction.GetIsLocked() != redactionSubject.Locked)
                    {
                        redaction.SetIsLocked(redactionSubject.Locked);
                    }

                    redaction.UpdateAp();
                    redaction.ReleaseAnnot();

                    // ClientRect is stored as the bounding box in the scaled units that were
                    // passed to the library.
                    redactionSubject.ClientRect = new Rect(textFilterLeft, textFilterBottom, textFilterRight - textFilterLeft, textFilterTop - textFilterBottom);
                    redactionSubject.PageIndex = PageIndex;
                    // The new redaction is taken to be the page's last annotation, so its index is
                    // the count minus one.
                    redactionSubject.AnnotIndex = page.GetAnnotCount() - 1;
                    AnnotIndex = redactionSubject.AnnotIndex;
                    CreatedArgs = redactionSubject;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;

        }

        public override object GetAnnotEventArgs()
        {
            if (CreatedArgs != null)
            {
                // The caller gets a clone of CreatedArgs rather than the stored object.
                return CreatedArgs.Clone();
            }
            return null;
        }

    }
}
