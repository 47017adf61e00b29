/*
 * Lets the user draw a rectangle on a page and turns it into a link annotation with a go-to-page
 * or URI action. ProcessDrawFinish converts the drawn bounds into ClientRect in page units and
 * registers a PoistionNotify with the PagesViewer, so that later view changes can move and redraw
 * the rectangle. It then reports through linkArgs whether the rectangle is large enough. CanSave
 * and ProcessSave both return false; the annotation is written only when linkArgs raises
 * LinkSaved, whose handler removes the preview, calls SaveInternal, adds an undo entry and reloads
 * the visible annotations. isVisible starts false and gates DrawRaw until Created or a visibility
 * notification sets it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using GalleFen.Import;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFDocument;

namespace MiveVo
{
    internal class LinkAnnotCreate : SimpleShapeCreate
    {
        private LinkAnnotArgs linkArgs;
        public SolidColorBrush FillBrush;
        public Pen DrawPen;
        public double PenThickness;
        /// <summary>
        /// Created once, on the first ProcessDrawFinish, and reused afterwards.
        /// </summary>
        private PoistionNotify notifyData;
        private bool isVisible;
        private Color linkColor = Color.FromArgb(70, 70, 130, 180);

        public LinkAnnotCreate(AnnotHandlerEventArgs args) : base(args)
        {
            linkArgs = args as LinkAnnotArgs;
            // The transparency fraction becomes the alpha of both the border and the fill colors,
            // truncated by the byte cast.
            linkArgs.LineColor.A = (byte)(linkArgs.Transparency * 255);
            // Saving is tied to this event on the args object rather than to the tool's own save
            // methods.
            linkArgs.LinkSaved += LinkArgs_LinkSaveCalled;
            linkArgs.BgColor.A = (byte)(linkArgs.Transparency * 255);
            FillBrush = new SolidColorBrush(linkArgs.BgColor);
            PenThickness = linkArgs.LineWidth;
            DrawPen = new Pen(new SolidColorBrush(linkArgs.LineColor), PenThickness);
            //The dot style of the line
            if (linkArgs.LineDash != null && linkArgs.LineDash.Dashes.Count > 0)
            {
                DashStyle dashStyle = new DashStyle();
                foreach (var dash in linkArgs.LineDash.Dashes)
                {
                    dashStyle.Dashes.Add(dash / linkArgs.LineWidth);
                }
                DrawPen.DashStyle = dashStyle;
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }

        /// <summary>
        /// Handles LinkSaved.
        /// </summary>
        private void LinkArgs_LinkSaveCalled(object sender, EventArgs e)
        {
            // A hard cast: a null parent yields null and skips the save, while a parent of another
            // type would throw.
            var view = (PagesViewer)VisualParent;
            if (view != null)
            {
                // The preview visual is removed before saving so it is not left drawn over the
                // created link.
                view.RemoveVisual(this);
                // ClientRect is recomputed from the current view bounds using the same
                // view-to-page formula as LineCreate, including the crop offset.
                var paintRect = Helpers.GetDpiRelatedRect(new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp));
                ClientRect = new Rect((paintRect.Left - PageBound.Left) / ZoomFactor + CropLeft, (paintRect.Top - PageBound.Top) / ZoomFactor + CropTop,
                    paintRect.Width / ZoomFactor, paintRect.Height / ZoomFactor);

                if (SaveInternal())
                {
                    // The undo manager is flagged as having unsaved changes only after
                    // SaveInternal succeeds.
                    if (view.UndoManager != null)
                        view.UndoManager.CanSave = true;
                    var args = GetAnnotEventArgs();

                    if (args is AnnotHandlerEventArgs)
                    {
                        var eventargs = args as AnnotHandlerEventArgs;
                        if (eventargs != null && view.UndoManager != null)
                        {
                            // A null previous state with ActionType.Add records the change as an
                            // addition, so undoing it refers to the new annotation's event args.
                            UndoHistoryItem item = new UndoHistoryItem();
                            item.Action = ActionType.Add;
                            item.DataPrev = null;
                            item.DataCurrent = eventargs;
                            view.UndoManager.AddChange(item);
                        }
                    }
                    // Reloading shows the link as stored in the document now that the preview is
                    // gone.
                    view.ReloadVisibleAnnots();
                }
            }
        }

        /// <summary>
        /// Drawing logic
        /// </summary>
        protected override void DrawRaw()
        {
            // Nothing is drawn until Created runs or a notification marks the rectangle visible.
            if (isVisible)
            {
                // A rectangle with a negative width or height is skipped.
                if(mRight - mLeft< 0 || mDown - mUp < 0)
                {
                    return;
                }

                Rect paintRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);

                // Strokes are centered on the edge, so the border is inset by half the pen
                // thickness to keep it inside the bounds; at thickness 3 the inset is (int)3 / 2 =
                // 1.
                int offPoint= (int)DrawPen.Thickness / 2;

                double w = paintRect.Width - offPoint * 2;
                double h = paintRect.Height - offPoint * 2;

                if (w > 0 && h >0)
                {
                    // Coordinates are truncated to whole units before the border is drawn.
                    Rect rtDraw = new Rect((int)paintRect.Left + offPoint, (int)paintRect.Top + offPoint, (int)paintRect.Width - offPoint * 2, (int)paintRect.Height - offPoint * 2);
                    DrawContext?.DrawRectangle(null, DrawPen, rtDraw);

                    // A second inset of half the thickness keeps the fill inside the stroke; at
                    // thickness 4 both insets are 2.
                    offPoint = (int)Math.Floor(DrawPen.Thickness / 2);

                    double w2 = rtDraw.Width - offPoint * 2;
                    double h2 = rtDraw.Height - offPoint * 2;
                    if (w2 > 0 && h2 > 0)
                    {
                        Rect rtRemove = new Rect(rtDraw.Left + offPoint, rtDraw.Top + offPoint, rtDraw.Width - offPoint * 2, rtDraw.Height - offPoint * 2);
                        DrawContext?.DrawRectangle(FillBrush, null, rtRemove);
                    }                  
                }
            }
        }

        /// <summary>
        /// Runs when the tool is created and makes DrawRaw start painting.
        /// </summary>
        public override void Created()
        {
            isVisible = true;
        }

        /// <summary>
        /// set Draw finish
        /// </summary>
        public override void ProcessDrawFinish()
        {
            var pagesView = (PagesViewer)this.VisualParent;
            if (pagesView != null)
            {
                CalcVisualBound();
                var paintRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
                // Page-space rectangle: offset from the page's DPI-independent top-left, divided
                // by the zoom.
                ClientRect = new Rect((mLeft - Helpers.GetDpiUnrelatedNum(PageBound.Left)) / ZoomFactor,
                    (mUp - Helpers.GetDpiUnrelatedNum(PageBound.Top)) / ZoomFactor, paintRect.Width / ZoomFactor,
                    paintRect.Height / ZoomFactor);

                // The notifier is registered with the viewer only once; later finishes just update
                // its rectangle.
                if (notifyData == null)
                {
                    notifyData = new PoistionNotify();
                    notifyData.NotifyChanged += NotifyData_NotifyChanged;
                    notifyData.PageIndex = PageIndex;
                    pagesView.AddPositionNotify(notifyData);
                }

                // The raw page rectangle is what the viewer uses when it reports view positions
                // back to NotifyData_NotifyChanged.
                notifyData.RawPageLeft = ClientRect.Left;
                notifyData.RawPageTop = ClientRect.Top;
                notifyData.RawWidth = ClientRect.Width;
                notifyData.RawHeight = ClientRect.Height;
                if (linkArgs != null)
                {
                    // Under 5 page units in either dimension the finish is reported as
                    // unsuccessful (false); otherwise true.
                    if (ClientRect.Width < 5 || ClientRect.Height < 5)
                    {
                        linkArgs.InvokeDrawFinished(this, false);
                        return;
                    }
                    linkArgs.InvokeDrawFinished(this, true);
                }
            }
        }

        /// <summary>
        /// When visible, the view rectangle and page border from the notification replace
        /// StartPoint, CurrentPoint and PageBound; Draw runs either way, and with isVisible false
        /// DrawRaw paints nothing.
        /// </summary>
        private void NotifyData_NotifyChanged(object sender, PoistionNotifyEventArgs e)
        {
            isVisible = e != null && e.IsVisible;
            if (e.IsVisible)
            {
                StartPoint = new Point(e.ViewLeft, e.ViewTop);
                CurrentPoint = new Point(StartPoint.X + e.ViewWidth, StartPoint.Y + e.ViewHeight);
                PageBound = e.PaintBorder;
            }
            Draw();
        }

        #region Save

        /// <summary>
        /// Both save hooks return false, so the generic save path never writes a link; only the
        /// LinkSaved handler does.
        /// </summary>
        public override bool CanSave()
        {
            return false;
        }

        public override bool ProcessSave()
        {
            return false;
        }

        /// <summary>
        /// Get the event parameters after the link is created successfully
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            // A new args object copies the link type, target and indexes from CreatedArgs, or null
            // is returned when nothing has been saved yet.
            LinkAnnotArgs p = new LinkAnnotArgs();
            if (CreatedArgs != null)
            {
                LinkAnnotArgs subj = CreatedArgs as LinkAnnotArgs;
                p.ClientRect = ClientRect;
                p.DestIndex = subj.DestIndex;
                p.PageIndex = CreatedArgs.PageIndex;
                p.AnnotIndex = CreatedArgs.AnnotIndex;
                p.LinkType = subj.LinkType;
                p.URI = subj.URI;
                p.Author = CreatedArgs.Author;
                p.Content = CreatedArgs.Content;
                return p;
            }
            return null;
        }


        internal override bool SaveInternal()
        {
            try
            {
                // A rectangle under 1 unit in either dimension creates no annotation.
                if (ClientRect.Width < 1 || ClientRect.Height < 1)
                    return false;

                var page = Document.PageAtIndex(PageIndex, true);
                var link = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_LINK) as CPDFLinkAnnotation;
                if (link == null)
                    return false;

                var linkSubject = AnnotArgs as LinkAnnotArgs;
                // Page units are multiplied by InvertScaleFactor before they reach the library.
                Rect r = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor,
                    ClientRect.Width * Helpers.InvertScaleFactor, ClientRect.Height * Helpers.InvertScaleFactor);
                // A link type other than GOTO or URI leaves the link without an action.
                switch (linkSubject.LinkType)
                {
                        case LINK_TYPE.GOTO:
                            //Go To action
                            CPDFGoToAction goAction = new CPDFGoToAction();
                            CPDFDestination destination = new CPDFDestination();
                            destination.PageIndex = linkSubject.DestIndex;
                            destination.Position_X = 0;
                            // Y is the height of the page the link sits on; in PDF's bottom-up
                            // coordinates that is the top edge of a target page of equal height,
                            // with X at its left edge.
                            destination.Position_Y = (float)page.PageSize.Height;
                            goAction.SetDestination(Document, destination);
                            link.SetLinkAction(goAction);
                            break;
                        case LINK_TYPE.URI:
                            //URI
                            CPDFUriAction uriAction = new CPDFUriAction();
                            uriAction.SetUri(linkSubject.URI);
                            link.SetLinkAction(uriAction);
                            break;
                    
                }

                // CRect is given Left, Bottom, Right, Top, where Bottom is the larger Y.
                link.SetRect(new CRect((float)r.Left, (float)r.Bottom, (float)r.Right, (float)r.Top));
                link.SetCreationDate(Helpers.GetCurrentPdfTime());

                if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                {
                    link.SetAuthor(AnnotArgs.Author);
                }
                link.ReleaseAnnot();
                linkSubject.ClientRect = ClientRect;
                linkSubject.PageIndex = PageIndex;
                // The new link is taken to be the page's last annotation, so its index is the
                // count minus one.
                linkSubject.AnnotIndex = page.GetAnnotCount() - 1;
                AnnotIndex = linkSubject.AnnotIndex;
                CreatedArgs = linkSubject;
                return true;
            }
            catch (Exception)
            {
            }
            // Reached for a too-small rectangle, a failed creation, or any exception.
            return false;

        }
        #endregion
    }
}
