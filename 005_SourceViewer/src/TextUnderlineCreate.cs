/*
 * Creates an underline markup annotation for each page of a text selection and records the data
 * describing each new annotation. The constructor links the tool to the args' page-to-rectangles
 * map. ProcessSave exchanges that map for the parent viewer's selection, clears the selection and
 * calls SaveInternal. SaveInternal writes the annotations and stores one args object per page in
 * CreateArgsList. GetAnnotEventArgs adds shared style to those stored objects, so it only has data
 * after a save. TextUnderlineAnnotArgs is required, because the constructor uses the cast result
 * directly.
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
using System.Windows.Media;

namespace MiveVo
{
    class TextUnderlineCreate : Tool
    {
        public SolidColorBrush FillBrush;
        /// <summary>
        /// Page index mapped to selected text rectangles. The constructor makes it share the args'
        /// dictionary, and ProcessSave replaces it with the selection's.
        /// </summary>
        private Dictionary<int, List<Rect>> PagesUnderlineRectList = new Dictionary<int, List<Rect>>();
        /// <summary>
        /// Filled per annotated page, and never emptied here, so several saves on one instance
        /// accumulate.
        /// </summary>
        private List<AnnotHandlerEventArgs> CreateArgsList = new List<AnnotHandlerEventArgs>();
        public TextUnderlineCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            TextUnderlineAnnotArgs textUnderlineArgs = Args as TextUnderlineAnnotArgs;
            // Alpha is set by truncation, so 0.5 yields 127 here but 128 from the rounding in
            // SaveInternal. Transparency should be between 0 and 1.
            textUnderlineArgs.Color.A = (byte)(textUnderlineArgs.Transparency * 255);
            PagesUnderlineRectList = textUnderlineArgs.PagesUnderlineRectList;
        }

        /// <summary>
        /// Requires a PagesViewer parent with an active selection; without one it returns false and
        /// writes nothing.
        /// </summary>
        public override bool ProcessSave()
        {
            PagesViewer pagesViewer = VisualParent as PagesViewer;
            if (pagesViewer != null && pagesViewer.selectTextInfo != null)
            {
                TextSelectInfo selectTextInfo = pagesViewer.selectTextInfo;

                PagesUnderlineRectList = selectTextInfo.PageSelectTextRectList;
                // The selection is dropped before the save runs, so it is gone even if saving
                // fails.
                pagesViewer.selectTextInfo = null;
                bool value = SaveInternal();
                if (value)
                {
                    // Invalidating after success shows the new underline and removes the drawn
                    // selection.
                    pagesViewer.InvalidateVisual();
                }
                return value;
            }

            return false;
        }

        /// <summary>
        /// Returns true when at least one page was written. A later exception does not change that,
        /// because the empty catch keeps value_flag.
        /// </summary>
        internal override bool SaveInternal()
        {
            bool value_flag = false;
            try
            {
                TextUnderlineAnnotArgs textUnderlineArgs = AnnotArgs as TextUnderlineAnnotArgs;
                foreach (int index in PagesUnderlineRectList.Keys)
                {
                    List<Rect> UnderlineRectList = PagesUnderlineRectList[index];
                    // Only non-empty lists produce annotations; an empty map returns false.
                    if (UnderlineRectList.Count > 0)
                    {
                        CPDFPage page = Document.PageAtIndex(index, true);
                        CPDFUnderlineAnnotation underlineAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE) as CPDFUnderlineAnnotation;

                        if (underlineAnnot == null)
                        {
                            // Returns false right away if the created annotation has the wrong
                            // type; earlier pages keep their annotations and entries.
                            return false;
                        }
                        List<CRect> list = new List<CRect>();
                        foreach (Rect rect in UnderlineRectList)
                        {
                            list.Add(new CRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom));
                        }
                        // Extremes over all rectangles, truncated: right edges 110 and 60.9 give
                        // xmax 110, tops 20 and 34 give ymin 20.
                        int xmin = (int)UnderlineRectList.Select(x => x.Left).Min();
                        int ymin = (int)UnderlineRectList.Select(x => x.Top).Min();
                        int xmax = (int)UnderlineRectList.Select(x => x.Right).Max();
                        int ymax = (int)UnderlineRectList.Select(x => x.Bottom).Max();

                        underlineAnnot.SetQuardRects(list);
                        // The rect's second and fourth values are ymax and ymin, in the opposite
                        // order to the quads.
                        underlineAnnot.SetRect(new CRect(xmin, ymax, xmax, ymin));
                        // RGB only; opacity is set next from Transparency rounded, so 0.5 becomes
                        // 128.
                        byte[] value = new byte[] { textUnderlineArgs.Color.R, textUnderlineArgs.Color.G, textUnderlineArgs.Color.B };

                        underlineAnnot.SetColor(value);
                        byte transparency = (byte)Math.Round(textUnderlineArgs.Transparency * 255);
                        underlineAnnot.SetTransparency(transparency);

                        // Non-empty content from the args is used as is; otherwise the selected
                        // text under the rectangles is stored.
                        if (textUnderlineArgs.Content != null && textUnderlineArgs.Content != string.Empty)
                        {
                            underlineAnnot.SetContent(textUnderlineArgs.Content);
                        }
                        else
                        {
                            underlineAnnot.SetContent(GetMarkupContent(UnderlineRectList, index));
                        }

                        // The appearance is built before date, author and lock, and built again
                        // after them below.
                        underlineAnnot.UpdateAp();
                        underlineAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

                        if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                        {
                            underlineAnnot.SetAuthor(AnnotArgs.Author);
                        }

                        // The lock is changed only when the new annotation's state differs from
                        // the args.
                        if (underlineAnnot.GetIsLocked() != AnnotArgs.Locked)
                        {
                            underlineAnnot.SetIsLocked(AnnotArgs.Locked);
                        }
                        underlineAnnot.UpdateAp();
                        underlineAnnot.ReleaseAnnot();
                        textUnderlineArgs.PageIndex = index;
                        // The created annotation is taken to be the page's last one. After several
                        // pages, the args and AnnotIndex reflect only the last page processed.
                        textUnderlineArgs.AnnotIndex = page.GetAnnotCount() - 1;

                        TextUnderlineAnnotArgs TextUnderlineArgs = new TextUnderlineAnnotArgs();
                        TextUnderlineArgs.PageIndex = index;
                        TextUnderlineArgs.AnnotIndex = textUnderlineArgs.AnnotIndex;
                        // Truncated bounds as Left, Top, Width, Height: xmin 10, ymin 20, xmax
                        // 110, ymax 46 make Rect(10, 20, 100, 26).
                        TextUnderlineArgs.ClientRect = new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
                        // Stores a separate copy of this page's rectangles for the event.
                        TextUnderlineArgs.PagesUnderlineRectList[index] = new List<Rect>(UnderlineRectList);
                        AnnotIndex = TextUnderlineArgs.AnnotIndex;
                        CreateArgsList.Add(TextUnderlineArgs);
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
        /// Stamps each stored args with the current color, transparency, author and content from
        /// AnnotArgs, and returns null if nothing was saved.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (CreateArgsList.Count > 0)
            {
                TextUnderlineAnnotArgs annot = AnnotArgs as TextUnderlineAnnotArgs;
                foreach (TextUnderlineAnnotArgs item in CreateArgsList)
                {
                    item.Color = annot.Color;
                    item.Transparency = annot.Transparency;
                    // An empty author is replaced by the OS user name for the event only; the
                    // annotation itself was saved without an author.
                    item.Author = string.IsNullOrEmpty(annot.Author) ? Environment.UserName : annot.Author;
                    // Can be null or empty even though the annotation received extracted text as
                    // content.
                    item.Content = annot.Content;
                }
                return CreateArgsList;
            }
            return null;
        }

        /// <summary>
        /// For each rectangle, text is selected from the left edge to the right edge at half its
        /// height, and the strings are joined directly with no separator.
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
