/*
 * Creates rectangle annotations. The constructor builds a preview pen and fill from
 * SquareAnnotArgs, and DrawRaw previews the shape inset so the stroke stays inside the drag rect.
 * ProcessSave converts that rect to page space, and SaveInternal writes a square annotation with
 * colors, transparency, width, border style and metadata. After a save, CreatedArgs is the args
 * object itself, which GetAnnotEventArgs copies into a fresh SquareAnnotArgs.
 */
using GalleFen.Import;
using MiveVo.AnnotEvent;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    class SquareCreate : SimpleShapeCreate
    {
        public SolidColorBrush FillBrush;
        public Pen DrawPen;

        private double PenThickness;

        public SquareCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            SquareAnnotArgs SqArgs = Args as SquareAnnotArgs;

            // Alpha is written into the args' own colors, with Transparency expected in 0..1. The
            // cast truncates, e.g. 0.5 gives 127, whereas SaveInternal rounds 127.5 to 128.
            SqArgs.LineColor.A = (byte)(SqArgs.Transparency * 255);
            if (SqArgs.HasBgColor)
            {
                SqArgs.BgColor.A = (byte)(SqArgs.Transparency * 255);
                FillBrush = new SolidColorBrush(SqArgs.BgColor);
            }
            else
            {
                FillBrush = new SolidColorBrush(Colors.Transparent);
            }
            PenThickness = SqArgs.LineWidth;
            DrawPen = new Pen(new SolidColorBrush(SqArgs.LineColor), PenThickness);
            if (SqArgs.LineDash != null && SqArgs.LineDash.Dashes.Count > 0)
            {
                DashStyle dashStyle = new DashStyle();
                foreach (double dashPattern in SqArgs.LineDash.Dashes)
                {
                    // Dash lengths are divided by the width because WPF measures dashes in
                    // multiples of the pen thickness.
                    dashStyle.Dashes.Add(dashPattern / SqArgs.LineWidth);
                }

                DrawPen.DashStyle = dashStyle;
                DrawPen.DashCap = PenLineCap.Flat;
            }
        }

        protected override void DrawRaw()
        {
            // The stroke scales with zoom and rounds up to a whole unit; e.g. width 1.5 at zoom
            // 1.5 gives 2.25, drawn as 3.
            DrawPen.Thickness = (int)Math.Ceiling(PenThickness * ZoomFactor);
            Rect annotRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
            //绘制线框时去掉线宽一半宽度，防止outside模式绘制时遮挡其他绘制内容
            int penLineHalfWidth = (int)Math.Ceiling(DrawPen.Thickness / 2);
            // With a 3-unit pen the half width rounds up to 2, so a 100x50 rect strokes a 96x46
            // rect; if the inset leaves no area, nothing is drawn.
            double rectWidth = annotRect.Width - penLineHalfWidth * 2;
            double rectHeight = annotRect.Height - penLineHalfWidth * 2;
            if (rectWidth > 0 && rectHeight > 0)
            {
                Rect lineRect = new Rect((int)annotRect.Left + penLineHalfWidth, (int)annotRect.Top + penLineHalfWidth, (int)annotRect.Width - penLineHalfWidth * 2, (int)annotRect.Height - penLineHalfWidth * 2);
                DrawContext?.DrawRectangle(null, DrawPen, lineRect);

                //绘制背景时去掉线宽一半宽度
                penLineHalfWidth = (int)Math.Floor(DrawPen.Thickness / 2);
                if ((lineRect.Width - penLineHalfWidth * 2) > 0 && (lineRect.Height - penLineHalfWidth * 2) > 0)
                {
                    Rect bgRect = new Rect(lineRect.Left + penLineHalfWidth, lineRect.Top + penLineHalfWidth, lineRect.Width - 2 * penLineHalfWidth, lineRect.Height - 2 * penLineHalfWidth);
                    DrawContext?.DrawRectangle(FillBrush, null, bgRect);
                }
            }
        }

        public override bool ProcessSave()
        {
            //rect to ratio image space
            Rect rectPoints = Helpers.GetDpiRelatedRect(new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp));
            // Page-relative, divided by zoom and offset by the crop, giving coordinates at zoom 1.
            ClientRect = new Rect((rectPoints.Left - PageBound.Left) / ZoomFactor + CropLeft, (rectPoints.Top - PageBound.Top) / ZoomFactor + CropTop, rectPoints.Width / ZoomFactor, rectPoints.Height / ZoomFactor);

            return SaveInternal();
        }

        internal override bool SaveInternal()
        {
            try
            {
                if (ClientRect.Width > 1 && ClientRect.Height > 1)
                {
                    GalleFen.PDFPage.CPDFPage PdfPage = Document.PageAtIndex(PageIndex, true);
                    GalleFen.PDFAnnotation.CPDFSquareAnnotation newAnnot = PdfPage.CreateAnnot(GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_SQUARE) as GalleFen.PDFAnnotation.CPDFSquareAnnotation;

                    if (newAnnot == null)
                    {
                        return false;
                    }

                    SquareAnnotArgs SqArgs = AnnotArgs as SquareAnnotArgs;

                    // Scaled by InvertScaleFactor before going into CRect as left, bottom, right,
                    // top.
                    Rect pdfClientRect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor, ClientRect.Height * Helpers.InvertScaleFactor);

                    // Only RGB goes to the PDF; opacity is carried separately by SetTransparency.
                    byte[] lineColorArray = new byte[3] { SqArgs.LineColor.R, SqArgs.LineColor.G, SqArgs.LineColor.B };
                    newAnnot.SetLineColor(lineColorArray);

                    if (SqArgs.HasBgColor)
                    {
                        byte[] fillColorArray = new byte[3] { SqArgs.BgColor.R, SqArgs.BgColor.G, SqArgs.BgColor.B };
                        newAnnot.SetBgColor(fillColorArray);
                    }
                    else
                    {
                        newAnnot.ClearBgColor();
                    }

                    byte transparency = (byte)Math.Round(SqArgs.Transparency * 255);
                    newAnnot.SetTransparency(transparency);
                    // The unscaled width is stored, not the zoomed preview thickness.
                    newAnnot.SetLineWidth((float)PenThickness);
                    newAnnot.SetRect(new CRect((float)pdfClientRect.Left, (float)pdfClientRect.Bottom, (float)pdfClientRect.Right, (float)pdfClientRect.Top));

                    // A null LineDash leaves the border style untouched and an empty list means
                    // solid. Otherwise the dash values are stored as given, not divided by the
                    // width as for the preview pen.
                    if (SqArgs.LineDash != null)
                    {
                        if (SqArgs.LineDash.Dashes.Count == 0)
                        {
                            newAnnot.SetBorderStyle(GalleFen.PDFAnnotation.C_BORDER_STYLE.BS_SOLID, new float[0]);
                        }
                        else
                        {
                            List<float> dashs = new List<float>();
                            foreach (double dashPattern in SqArgs.LineDash.Dashes)
                            {
                                dashs.Add((float)dashPattern);
                            }

                            newAnnot.SetBorderStyle(GalleFen.PDFAnnotation.C_BORDER_STYLE.BS_DASHDED, dashs.ToArray());
                        }
                    }

                    newAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

                    if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
                    {
                        newAnnot.SetAuthor(AnnotArgs.Author);
                    }

                    if (SqArgs.Content != null && SqArgs.Content != string.Empty)
                    {
                        newAnnot.SetContent(SqArgs.Content);
                    }

                    if (newAnnot.GetIsLocked() != SqArgs.Locked)
                    {
                        newAnnot.SetIsLocked(SqArgs.Locked);
                    }

                    // UpdateAp runs after every property is set and before ReleaseAnnot.
                    newAnnot.UpdateAp();

                    newAnnot.ReleaseAnnot();

                    SqArgs.ClientRect = ClientRect;
                    SqArgs.PageIndex = PageIndex;
                    // The new annotation is taken to be the page's last one.
                    SqArgs.AnnotIndex = PdfPage.GetAnnotCount() - 1;
                    AnnotIndex = SqArgs.AnnotIndex;
                    // Stored by reference, so later edits to the args also show in CreatedArgs.
                    CreatedArgs = SqArgs;

                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Returns null until a save has succeeded; ClientRect comes from this tool and the rest
        /// from the saved args.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            SquareAnnotArgs SqArgs = new SquareAnnotArgs();

            if (CreatedArgs != null)
            {
                SquareAnnotArgs CreatedSqArgs = CreatedArgs as SquareAnnotArgs;

                SqArgs.ClientRect = this.ClientRect;
                SqArgs.PageIndex = CreatedArgs.PageIndex;
                SqArgs.AnnotIndex = CreatedArgs.AnnotIndex;
                SqArgs.LineColor = CreatedSqArgs.LineColor;
                SqArgs.BgColor = CreatedSqArgs.BgColor;
                SqArgs.LineDash = CreatedSqArgs.LineDash;
                SqArgs.Transparency = CreatedSqArgs.Transparency;
                SqArgs.LineWidth = CreatedSqArgs.LineWidth;
                SqArgs.Author = CreatedArgs.Author;
                SqArgs.Content = CreatedArgs.Content;
                SqArgs.Locked = CreatedArgs.Locked;

                return SqArgs;
            }

            return null;
        }
    }
}
