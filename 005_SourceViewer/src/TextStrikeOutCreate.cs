/*
 * Creates strikeout markup annotations from selected text, one per page that has rectangles, and
 * keeps event data for each annotation. The constructor binds the args' page map. ProcessSave
 * swaps in the parent viewer's selection, clears it, and runs SaveInternal. SaveInternal writes
 * each annotation, then appends a per-page args object to CreateArgsList. GetAnnotEventArgs fills
 * shared style into that list afterwards, so it returns null before any successful save. The args
 * must be TextStrikeoutAnnotArgs, since the constructor dereferences the cast result.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;


namespace MiveVo
{
    class TextStrikeoutCreate : Tool
    {
        /// <summary>
        /// Page index to text rectangles. It initially refers to the args' own dictionary, not a
        /// copy; ProcessSave points it at the selection's dictionary.
        /// </summary>
        private Dictionary<int, List<Rect>> PagesStrikeoutRectList = new Dictionary<int, List<Rect>>();
        /// <summary>
        /// Accumulates across saves on the same instance, since nothing here clears it.
        /// </summary>
        private List<AnnotHandlerEventArgs> CreateArgsList = new List<AnnotHandlerEventArgs>();
        public TextStrikeoutCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            TextStrikeoutAnnotArgs textStrikeoutArgs = Args as TextStrikeoutAnnotArgs;
            // Truncating cast: Transparency 0.5 sets alpha 127, whereas the saved opacity is
            // rounded to 128. Transparency is assumed to lie between 0 and 1.
            textStrikeoutArgs.Color.A = (byte)(textStrikeoutArgs.Transparency * 255);
            PagesStrikeoutRectList = textStrikeoutArgs.PagesStrikeoutRectList;
        }

        /// <summary>
        /// Works only when hosted in a PagesViewer that holds a selection; otherwise it returns
        /// false and the document is untouched.
        /// </summary>
        public override bool ProcessSave()
        {
            PagesViewer pagesViewer = VisualParent as PagesViewer;
            if (pagesViewer != null && pagesViewer.selectTextInfo != null)
            {
                TextSelectInfo selectTextInfo = pagesViewer.selectTextInfo;
                PagesStrikeoutRectList = selectTextInfo.PageSelectTextRectList;
                // Clearing happens before the save, so a failed save still discards the selection.
                pagesViewer.selectTextInfo = null;

                bool value = SaveInternal();

                if (value)
                {
                    // Repaint only on success, showing the new strikeout and dropping the
                    // selection highlight.
                    pagesViewer.InvalidateVisual();
                }
                return value;
            }

            return false;
        }

        /// <summary>
        /// The result is true if any page got an annotation, including when a later page throws,
        /// because the catch swallows the exception.
        /// </summary>
        internal override bool SaveInternal()
        {
            bool value_flag = false;
            try
            {
                TextStrikeoutAnnotArgs textStrikeoutArgs = AnnotArgs as TextStrikeoutAnnotArgs;
                foreach (int index in PagesStrikeoutRectList.Keys)
                {
                    List<Rect> StrikeoutRectList = PagesStrikeoutRectList[index];
                    // Empty page lists are skipped; if every list is empty the result stays false.
                    if (StrikeoutRectList.Count > 0)
                    {
                        CPDFPage page = Document.PageAtIndex(index, true);
                        CPDFStrikeoutAnnotation strikeoutAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT) as CPDFStrikeoutAnnotation;

                        if (strikeoutAnnot == null)
                        {
                            // An unexpected annotation type aborts with false, leaving annotations
                            // already written on earlier pages in place and listed.
                            return false;
                        }
                        List<CRect> list = new List<CRect>();
                        foreach (Rect rect in StrikeoutRectList)
                        {
                            list.Add(new CRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom));
                        }
                        // Min and max over all rectangles, cast to int, which truncates: left
                        // edges 10.6 and 10 give xmin 10, and a bottom of 46.2 gives ymax 46.
                        int xmin = (int)StrikeoutRectList.Select(x => x.Left).Min();
                        int ymin = (int)StrikeoutRectList.Select(x => x.Top).Min();
                        int xmax = (int)StrikeoutRectList.Select(x => x.Right).Max();
                        int ymax = (int)StrikeoutRectList.Select(x => x.Bottom).Max();

                        strikeoutAnnot.SetQuardRects(list);
                        // Unlike the quads, the annotation rect receives ymax second and ymin
                        // fourth.
                        strikeoutAnnot.SetRect(new CRect(xmin, ymax, xmax, ymin));
                        // The color carries RGB only; opacity is applied below through
                        // SetTransparency.
                        byte[] value = new byte[] { textStrikeoutArgs.Color.R, textStrikeoutArgs.Color.G, textStrikeoutArgs.Color.B };

                        strikeoutAnnot.SetColor(value);
                        byte transparency = (byte)Math.Round(textStrikeoutArgs.Transparency * 255);
                        strikeoutAnnot.SetTransparency(transparency);

                        // User content is used when non-empty; otherwise the text under the
                        // rectangles becomes the content.
                        if (textStrikeoutArgs.Content != null && textStrikeoutArgs.Content != string.Empty)
                        {
                            strikeoutAnnot.SetContent(textStrikeoutArgs.Content);
                        }
                        else
                        {
                            strikeoutAnnot.SetContent(GetMarkupContent(StrikeoutRectList, index));
                        }

                        strikeoutAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

                        if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                        {
                            strikeoutAnnot.SetAuthor(AnnotArgs.Author);
                        }

                        // Lock flag is written only when it differs, and it comes from the
                        // strikeout args.
                        if (strikeoutAnnot.GetIsLocked() != textStrikeoutArgs.Locked)
                        {
                            strikeoutAnnot.SetIsLocked(textStrikeoutArgs.Locked);
                        }
                        // Appearance is regenerated after content, date, author and lock are all
                        // set.
                        strikeoutAnnot.UpdateAp();
                        strikeoutAnnot.ReleaseAnnot();
                        textStrikeoutArgs.PageIndex = index;
                        // The newest annotation is assumed to be last on the page. Across several
                        // pages, the caller's args keep only the final page's indices.
                        textStrikeoutArgs.AnnotIndex = page.GetAnnotCount() - 1;

                        TextStrikeoutAnnotArgs TextStrikeoutArgs = new TextStrikeoutAnnotArgs();
                        TextStrikeoutArgs.PageIndex = index;
                        TextStrikeoutArgs.AnnotIndex = textStrikeoutArgs.AnnotIndex;
                        // Left, Top, Width, Height from the truncated bounds: xmin 10, ymin 20,
                        // xmax 110, ymax 46 give Rect(10, 20, 100, 26).
                        TextStrikeoutArgs.ClientRect = new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
                        // A copy, so the event keeps its rectangles if the selection map changes
                        // later.
                        TextStrikeoutArgs.PagesStrikeoutRectList[index] = new List<Rect>(StrikeoutRectList);
                        AnnotIndex = TextStrikeoutArgs.AnnotIndex;
                        CreateArgsList.Add(TextStrikeoutArgs);
                        value_flag = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return value_flag;
        }

        /// <summary>
        /// Color, transparency, author and content are taken from AnnotArgs at call time, not at
        /// save time.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (CreateArgsList.Count > 0)
            {
                TextStrikeoutAnnotArgs annot = AnnotArgs as TextStrikeoutAnnotArgs;
                foreach (TextStrikeoutAnnotArgs item in CreateArgsList)
                {
                    item.Color = annot.Color;
                    item.Transparency = annot.Transparency;
                    // An empty author becomes the OS user name here, while the saved annotation
                    // got no author.
                    item.Author = string.IsNullOrEmpty(annot.Author) ? Environment.UserName : annot.Author;
                    // This may be null even when the annotation's content was filled with
                    // extracted text.
                    item.Content = annot.Content;
                }
                return CreateArgsList;
            }
            return null;
        }

        /// <summary>
        /// Each rectangle is read by selecting from its left edge to its right edge at its vertical
        /// midpoint, and the results are concatenated without spaces or line breaks.
        /// </summary>
        public string GetMarkupContent(List<Rect> QuartRectList, int PageIndex)
        {
            StringBuilder markupContentSB = new StringBuilder();
            foreach (Rect rect in QuartRectList)
            {
                string stringFromRect = CPDFWrapper.GetSelectText(Document, PageIndex, new Point(rect.Left, (rect.Top + rect.Bottom) / 2), new Point(rect.Right, (rect.Top + rect.Bottom) / 2));
                if (stringFromRect != string.Empty)
                {
                    markupContentSB.Append(stringFromRect);
                }
            }
            return markupContentSB.ToString();
        }
    }
}
