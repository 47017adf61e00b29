/*
 * Creates a PDF sound annotation as a fixed 50-unit square at the press point. ProcessSave first
 * clamps StartPoint so the square lies inside the page, then converts it to page coordinates at
 * zoom 1 with crop offsets. SaveInternal writes the annotation and records its page, index and a
 * Clone() of the args.
 */
using GalleFen.Import;
using MiveVo.AnnotEvent;
using System;
using System.IO;
using System.Windows;

namespace MiveVo
{
    class SoundCreate : SimpleShapeCreate
    {
        public SoundCreate(AnnotHandlerEventArgs Args) : base(Args)
        {

        }

        public override bool ProcessSave()
        {
            CalcVisualBound();

            // The size is 50 / zoom in page space, so the icon covers 50 units on screen at any
            // zoom; e.g. zoom 2 stores 25.
            ClientRect = new Rect((StartPoint.X / Helpers.ScaleDpi - PageBound.Left) / ZoomFactor + CropLeft, (StartPoint.Y / Helpers.ScaleDpi - PageBound.Top) / ZoomFactor + CropTop, 50 / ZoomFactor, 50 / ZoomFactor);

            return SaveInternal();
        }

        protected override void CalcVisualBound()
        {
            // Far edges are clamped before near ones, so on a page smaller than 50 the icon is
            // pinned to the left and top edges.
            Rect pageContentRect = Helpers.GetDpiUnrelatedRect(PageBound);
            if (StartPoint.X + 50 > pageContentRect.Right)
            {
                StartPoint.X = pageContentRect.Right - 50;
            }
            if (StartPoint.Y + 50 > pageContentRect.Bottom)
            {
                StartPoint.Y = pageContentRect.Bottom - 50;
            }
            if (StartPoint.X < pageContentRect.Left)
            {
                StartPoint.X = pageContentRect.Left;
            }
            if (StartPoint.Y < pageContentRect.Top)
            {
                StartPoint.Y = pageContentRect.Top;
            }
        }

        internal override bool SaveInternal()
        {
            try
            {
                // E.g. at zoom 50 the 50 / zoom size is exactly 1, so nothing is saved and false
                // is returned.
                if (ClientRect.Width > 1 && ClientRect.Height > 1)
                {
                    GalleFen.PDFPage.CPDFPage PdfPage = Document.PageAtIndex(PageIndex, true);
                    GalleFen.PDFAnnotation.CPDFSoundAnnotation newAnnot = PdfPage.CreateAnnot(GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_SOUND) as GalleFen.PDFAnnotation.CPDFSoundAnnotation;

                    if (newAnnot == null)
                    {
                        return false;
                    }

                    SoundAnnotArgs SoundArgs = AnnotArgs as SoundAnnotArgs;
                    Rect pdfClientRect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor, ClientRect.Height * Helpers.InvertScaleFactor);
                    // CRect receives left, bottom, right, top, after scaling by InvertScaleFactor.
                    newAnnot.SetRect(new CRect((float)pdfClientRect.Left, (float)pdfClientRect.Bottom, (float)pdfClientRect.Right, (float)pdfClientRect.Top));

                    newAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

                    if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                    {
                        newAnnot.SetAuthor(AnnotArgs.Author);
                    }

                    if (AnnotArgs.Content != null && AnnotArgs.Content != string.Empty)
                    {
                        newAnnot.SetContent(AnnotArgs.Content);
                    }

                    if (newAnnot.GetIsLocked() != AnnotArgs.Locked)
                    {
                        newAnnot.SetIsLocked(AnnotArgs.Locked);
                    }

                    // The sound is attached only if the file exists on disk; otherwise the
                    // annotation is saved without it.
                    if (!string.IsNullOrEmpty(SoundArgs.SoundFilePath) && File.Exists(SoundArgs.SoundFilePath))
                    {
                        newAnnot.SetSoundPath(SoundArgs.SoundFilePath);
                    }

                    newAnnot.ReleaseAnnot();

                    SoundArgs.ClientRect = ClientRect;
                    SoundArgs.PageIndex = PageIndex;
                    // The new annotation is taken to be the page's last one.
                    SoundArgs.AnnotIndex = PdfPage.GetAnnotCount() - 1;
                    AnnotIndex = SoundArgs.AnnotIndex;
                    CreatedArgs = SoundArgs.Clone();

                    return true;
                }

            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
