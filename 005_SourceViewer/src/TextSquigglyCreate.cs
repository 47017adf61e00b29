/*
 * Turns a text selection into one squiggly markup annotation per page and records event data for
 * each annotation. The constructor takes the args and their page-to-rectangles map. ProcessSave
 * replaces that map with the viewer's current selection, clears the selection and calls
 * SaveInternal. SaveInternal writes the annotations into Document and adds one args object per
 * page to CreateArgsList. GetAnnotEventArgs reads that list, so it only returns data after a save.
 * The args passed in must be TextSquigglyAnnotArgs, or the constructor's cast yields null and the
 * next line throws.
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
    class TextSquigglyCreate : Tool
    {
        public SolidColorBrush FillBrush;
        /// <summary>
        /// Keyed by page index, each value holding the selected text rectangles on that page. After
        /// construction it is the same dictionary object as the args' map, not a copy, until
        /// ProcessSave swaps in the selection's map.
        /// </summary>
        private Dictionary<int, List<Rect>> PagesSquigglyRectList = new Dictionary<int, List<Rect>>();
        /// <summary>
        /// Gets one args object per page that SaveInternal annotated; it is never cleared here, so
        /// repeated saves on one instance keep adding entries.
        /// </summary>
        private List<AnnotHandlerEventArgs> CreateArgsList = new List<AnnotHandlerEventArgs>();
        public TextSquigglyCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            TextSquigglyAnnotArgs textSquigglyArgs = Args as TextSquigglyAnnotArgs;
            // Alpha comes from Transparency by truncation: 0.5 gives (byte)127.5 = 127, while
            // SaveInternal rounds the same value to 128. Transparency is expected in the 0 to 1
            // range.
            textSquigglyArgs.Color.A = (byte)(textSquigglyArgs.Transparency * 255);
            PagesSquigglyRectList = textSquigglyArgs.PagesSquigglyRectList;
        }

        /// <summary>
        /// Saves from the live selection of the parent PagesViewer; returns false without touching
        /// the document when there is no such parent or nothing is selected.
        /// </summary>
        public override bool ProcessSave()
        {
            PagesViewer pagesViewer = VisualParent as PagesViewer;
            if (pagesViewer != null && pagesViewer.selectTextInfo != null)
            {
                TextSelectInfo selectTextInfo = pagesViewer.selectTextInfo;

                PagesSquigglyRectList = selectTextInfo.PageSelectTextRectList;
                // The selection is cleared before saving, so it is used up even when SaveInternal
                // returns false.
                pagesViewer.selectTextInfo = null;
                bool value = SaveInternal();
                if (value)
                {
                    // Redraws only after at least one annotation was written, so both the new
                    // markup and the removed selection show.
                    pagesViewer.InvalidateVisual();
                }
                return value;
            }
            return false;
        }

        /// <summary>
        /// Returns true once any page has been written, even if a later page throws, because the
        /// exception is swallowed and value_flag keeps its value.
        /// </summary>
        internal override bool SaveInternal()
        {
            bool value_flag = false;
            try
            {
                TextSquigglyAnnotArgs textSquigglyArgs = AnnotArgs as TextSquigglyAnnotArgs;
                foreach (int index in PagesSquigglyRectList.Keys)
                {
                    List<Rect> SquigglyRectList = PagesSquigglyRectList[index];
                    // Pages with no rectangles are skipped, so an empty map or all-empty lists
                    // yield false.
                    if (SquigglyRectList.Count > 0)
                    {
                        CPDFPage page = Document.PageAtIndex(index, true);
                        CPDFSquigglyAnnotation squigglyAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY) as CPDFSquigglyAnnotation;

                        if (squigglyAnnot == null)
                        {
                            // Returns false at once, though annotations already written for
                            // earlier pages stay in the document and in CreateArgsList.
                            return false;
                        }
                        List<CRect> list = new List<CRect>();

                        foreach (Rect rect in SquigglyRectList)
                        {
                            list.Add(new CRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom));
                        }
                        // Bounding box is the min and max over all rectangles, truncated to int:
                        // rectangles spanning x 10.6–110, y 20–32 and x 10–60.9, y 34–46.2 give
                        // xmin 10, ymin 20, xmax 110, ymax 46.
                        int xmin = (int)SquigglyRectList.Select(x => x.Left).Min();
                        int ymin = (int)SquigglyRectList.Select(x => x.Top).Min();
                        int xmax = (int)SquigglyRectList.Select(x => x.Right).Max();
                        int ymax = (int)SquigglyRectList.Select(x => x.Bottom).Max();

                        squigglyAnnot.SetQuardRects(list);
                        // The annotation rect takes ymax in the second slot and ymin in the
                        // fourth, the reverse of the quad order above.
                        squigglyAnnot.SetRect(new CRect(xmin, ymax, xmax, ymin));
                        // Only RGB goes into the color; opacity is set on its own from
                        // Transparency, rounded: 0.5 becomes Math.Round(127.5) = 128.
                        byte[] value = new byte[] { textSquigglyArgs.Color.R, textSquigglyArgs.Color.G, textSquigglyArgs.Color.B };

                        squigglyAnnot.SetColor(value);

                        byte transparency = (byte)Math.Round(textSquigglyArgs.Transparency * 255);

                        squigglyAnnot.SetTransparency(transparency);

                        // Explicit non-empty content wins; otherwise the content is the text found
                        // under this page's rectangles.
                        if (textSquigglyArgs.Content != null && textSquigglyArgs.Content != string.Empty)
                        {
                            squigglyAnnot.SetContent(textSquigglyArgs.Content);
                        }
                        else
                        {
                            squigglyAnnot.SetContent(GetMarkupContent(SquigglyRectList, index));
                        }
                        // The appearance is regenerated here, before date, author and lock are
                        // set.
                        squigglyAnnot.UpdateAp();
                        squigglyAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

                        if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                        {
                            squigglyAnnot.SetAuthor(AnnotArgs.Author);
                        }
                        if (squigglyAnnot.GetIsLocked() != AnnotArgs.Locked)
                        {
                            squigglyAnnot.SetIsLocked(AnnotArgs.Locked);
                        }
                        squigglyAnnot.ReleaseAnnot();
                        value_flag = true;

                        textSquigglyArgs.PageIndex = index;
                        // Takes the last annotation on the page as the one just created. With
                        // several pages, the caller's args and the tool's AnnotIndex end up
                        // holding the last page handled.
                        textSquigglyArgs.AnnotIndex = page.GetAnnotCount() - 1;
                        TextSquigglyAnnotArgs TextSquigglyArgs = new TextSquigglyAnnotArgs();
                        TextSquigglyArgs.PageIndex = index;
                        TextSquigglyArgs.AnnotIndex = textSquigglyArgs.AnnotIndex;
                        // Built from the truncated bounding box as Left, Top, Width, Height: the
                        // example above gives Rect(10, 20, 100, 26).
                        TextSquigglyArgs.ClientRect = new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
                        // Copies the list, so later changes to the selection map do not alter this
                        // event's rectangles.
                        TextSquigglyArgs.PagesSquigglyRectList[index] = new List<Rect>(SquigglyRectList);
                        AnnotIndex = TextSquigglyArgs.AnnotIndex;
                        CreateArgsList.Add(TextSquigglyArgs);
                    }
                }
            }
            catch (Exception)
            {

            }
            return value_flag;
        }
        /// <summary>
        /// Style fields are copied in at call time from AnnotArgs, so changes made to it after
        /// saving still show; returns null when nothing was saved.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (CreateArgsList.Count > 0)
            {
                TextSquigglyAnnotArgs annot = AnnotArgs as TextSquigglyAnnotArgs;
                foreach (TextSquigglyAnnotArgs item in CreateArgsList)
                {
                    item.Color = annot.Color;
                    item.Transparency = annot.Transparency;
                    // An empty author is reported as the OS user name, though SaveInternal leaves
                    // the annotation's author unset in that case.
                    item.Author = string.IsNullOrEmpty(annot.Author) ? Environment.UserName : annot.Author;
                    item.Content = annot.Content;
                }
                return CreateArgsList;
            }
            return null;
        }

        /// <summary>
        /// Reads text along each rectangle's horizontal centre line, from its left to its right
        /// edge, and joins the pieces with no separator. For example, a rectangle with Top 20 and
        /// Bottom 32 is read at y 26.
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
