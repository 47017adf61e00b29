/*
 * Creates highlight annotations from a text selection, one annotation for each page that has
 * selection rectangles. Saving takes the rectangles from the parent viewer's current selection and
 * clears that selection. For each page it sets quad rectangles, a bounding rectangle, colour,
 * transparency, content, author and lock state, then records a small args object describing the
 * new annotation. GetAnnotEventArgs later copies the shared style onto those records and returns
 * them as one list.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage.Edit;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace MiveVo
{
    class TextHighlightCreate : Tool
    {
        /// <summary>
        /// Maps a page index to its highlight rectangles; ProcessSave replaces it with the viewer's
        /// selection rectangles.
        /// </summary>
        Dictionary<int, List<System.Windows.Rect>> PagesHiglightRectList = new Dictionary<int, List<System.Windows.Rect>>();
        /// <summary>
        /// Gets one entry for each page annotated by SaveInternal and is returned by
        /// GetAnnotEventArgs.
        /// </summary>
        private List<AnnotHandlerEventArgs> CreateArgsList = new List<AnnotHandlerEventArgs>();
        public TextHighlightCreate(AnnotHandlerEventArgs Args)
            : base(Args)
        {
            TextHighlightAnnotArgs createArgs = Args as TextHighlightAnnotArgs;
            // Transparency is scaled from 0–1 to a byte by truncation, so 0.5 gives 127;
            // SaveInternal rounds the same value to 128.
            createArgs.Color.A = (byte)(createArgs.Transparency * 255);
            PagesHiglightRectList = createArgs.PagesHiglightRectList;
        }

        public override bool ProcessSave()
        {

            // Saves only when the tool is hosted in a PagesViewer that has a current selection;
            // that selection is consumed, so it cannot be saved twice.
            PagesViewer renderViewer = this.VisualParent as PagesViewer;

            if (renderViewer != null && renderViewer.selectTextInfo != null)
            {
                var text = renderViewer.selectTextInfo;
                if (text != null)
                {
                    PagesHiglightRectList = text.PageSelectTextRectList;
                    renderViewer.selectTextInfo = null;
                    renderViewer.InvalidateVisual();
                    return SaveInternal();

                }
            }
            return false;
        }

        internal override bool SaveInternal()
        {

            try
            {
                if (PagesHiglightRectList != null)
                {
                    bool saveSuccess = false;
                    TextHighlightAnnotArgs textHighlightArgs = AnnotArgs as TextHighlightAnnotArgs;
                    // Pages with a null or empty list are skipped; if annotation creation fails on
                    // any page, false is returned at once.
                    foreach (var PageIndex in PagesHiglightRectList.Keys)
                    {
                        var QuardRectList = PagesHiglightRectList[PageIndex];
                        if (QuardRectList != null && QuardRectList.Count > 0)
                        {
                            #region GalleFen.Reader
                            var page = Document.PageAtIndex(PageIndex, true);
                            CPDFHighlightAnnotation highlightAnnot = page.CreateAnnot(GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT) as CPDFHighlightAnnotation;
                            if (highlightAnnot == null) return false;
                            List<CRect> QuardPointList = new List<CRect>();
                            foreach (var rect in QuardRectList)
                            {
                                QuardPointList.Add(new CRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom));
                            }
                            // The bounding box joins all the rectangles. For example,
                            // (10,20)-(50,30) and (10,35)-(40,45) give left 10, top 20, right 50
                            // and bottom 45.
                            var left = (float)QuardRectList.Select(x => x.Left).Min();
                            var top = (float)QuardRectList.Select(x => x.Top).Min();
                            var right = (float)QuardRectList.Select(x => x.Right).Max();
                            var bottom = (float)QuardRectList.Select(x => x.Bottom).Max();

                            highlightAnnot.SetQuardRects(QuardPointList);
                            // The arguments are passed as left, bottom, right, top.
                            highlightAnnot.SetRect(new CRect(left, bottom, right, top));

                            var HighlighterColour = new byte[] { textHighlightArgs.Color.R, textHighlightArgs.Color.G, textHighlightArgs.Color.B };
                            highlightAnnot.SetColor(HighlighterColour);

                            var DefaultTransparency = (byte)Math.Round(textHighlightArgs.Transparency * 255.0);
                            highlightAnnot.SetTransparency(DefaultTransparency);

                            // Without explicit content, the text under the highlighted rectangles
                            // becomes the annotation content.
                            if (textHighlightArgs.Content != null && textHighlightArgs.Content != string.Empty)
                            {
                                highlightAnnot.SetContent(textHighlightArgs.Content);
                            }
                            else
                            {
                                highlightAnnot.SetContent(GetMarkupContent(QuardRectList, PageIndex));
                            }

                            highlightAnnot.UpdateAp();
                            highlightAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());//设置创建时间
                            if (AnnotArgs.Author != null && AnnotArgs.Author != String.Empty)
                            {
                                highlightAnnot.SetAuthor(AnnotArgs.Author);
                            }
                            if (highlightAnnot.GetIsLocked() != AnnotArgs.Locked)
                            {
                                highlightAnnot.SetIsLocked(AnnotArgs.Locked);
                            }
                            highlightAnnot.ReleaseAnnot();
                            saveSuccess = true;
                            textHighlightArgs.PageIndex = PageIndex;
                            // The last annotation index on the page is taken as the new
                            // annotation's index.
                            textHighlightArgs.AnnotIndex = page.GetAnnotCount() - 1;
                            TextHighlightAnnotArgs args = new TextHighlightAnnotArgs();
                            args.PageIndex = PageIndex;
                            args.AnnotIndex = textHighlightArgs.AnnotIndex;
                            args.ClientRect = new System.Windows.Rect(left, top, right - left, bottom - top);
                            args.PagesHiglightRectList[PageIndex] = new List<System.Windows.Rect>(QuardRectList);
                            AnnotIndex = textHighlightArgs.AnnotIndex;
                            CreateArgsList.Add(args);
                            #endregion
                        }
                    }
                    return saveSuccess;
                }//End if
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Fills colour, transparency, content and author into every recorded args, using the
        /// system user name when no author is set. It returns null when nothing was created.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (CreateArgsList.Count > 0)
            {
                TextHighlightAnnotArgs textHighlightArgs = AnnotArgs as TextHighlightAnnotArgs;
                foreach (TextHighlightAnnotArgs args in CreateArgsList)
                {
                    args.Color = textHighlightArgs.Color;
                    args.Transparency = textHighlightArgs.Transparency;
                    args.Author = string.IsNullOrEmpty(textHighlightArgs.Author) ? Environment.UserName : textHighlightArgs.Author;
                    args.Content = textHighlightArgs.Content;
                }
                return CreateArgsList;
            }
            return null;
        }

        /// <summary>
        /// 高亮内容
        /// </summary>
        public string GetMarkupContent(List<System.Windows.Rect> QuartRectList, int PageIndex)
        {
            StringBuilder sb = new StringBuilder();

            foreach (System.Windows.Rect rect in QuartRectList)
            {
                string text = CPDFWrapper.GetSelectText(Document, PageIndex, new System.Windows.Point(rect.Left, (rect.Top + rect.Bottom) / 2), new System.Windows.Point(rect.Right, (rect.Top + rect.Bottom) / 2));
                if (text != string.Empty)
                {
                    sb.Append(text);
                }

            }

            return sb.ToString();
        }
    }
}
