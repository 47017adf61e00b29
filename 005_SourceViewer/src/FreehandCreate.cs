/*
 * Records a freehand stroke as the pointer moves and saves it to the PDF page as an ink annotation
 * or as a rendered image stamp. The constructor builds a round-capped pen from FreehandAnnotArgs.
 * Each DrawRaw call appends the clamped CurrentPoint to DrawPoints and redraws the whole polyline
 * from StartPoint, clipped to the page. ProcessSave converts the collected viewer points to page
 * coordinates, stores them as one stroke in RawPointList and calls SaveInternal, which picks
 * SaveAsInk or SaveAsStamp from IsSaveAsStamp. After a successful save, CreatedArgs and AnnotIndex
 * describe the new annotation for GetAnnotEventArgs.
 */
using GalleFen.PDFAnnotation;
using GalleFen.Import;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalleFen.PDFPage;
using static MiveVo.Helpers;

namespace MiveVo
{
    class FreehandCreate : Tool
    {
        /// <summary>
        /// Used for both the on-screen preview and the stamp bitmap. DrawRaw rescales its Thickness
        /// by zoom on every redraw, so SaveAsStamp uses the width from the last redraw.
        /// </summary>
        public Pen DrawPen;
        /// <summary>
        /// Stroke width before zoom scaling. A LineWidth of 0 is replaced by 0.5 here, but
        /// SaveAsInk still writes the original LineWidth.
        /// </summary>
        private double PenThickness;

        /// <summary>
        /// Pointer positions in DPI-unrelated viewer coordinates, one per DrawRaw call, in drawing
        /// order. StartPoint is kept separately and is not in this list.
        /// </summary>
        private List<Point> DrawPoints;

        public FreehandCreate(AnnotHandlerEventArgs Args) : base(Args)
        {
            FreehandAnnotArgs args = Args as FreehandAnnotArgs;
            PenThickness = args.LineWidth == 0 ? 0.5 : args.LineWidth;
            DrawPen = new System.Windows.Media.Pen(new SolidColorBrush(args.InkColor.GetRGBColor()), PenThickness);
            // Transparency is used here as a 0–1 brush opacity; SaveAsInk scales the same value to
            // 0–255.
            DrawPen.Brush.Opacity = args.Transparency;
            DrawPen.EndLineCap = PenLineCap.Round;
            DrawPen.StartLineCap = PenLineCap.Round;
            DrawPoints = new List<Point>();
        }

        /// <summary>
        /// Clamps CurrentPoint into the page rectangle so the stroke cannot leave the page. For
        /// example, with a page right edge of 600, a pointer at X 640 is stored as 600.
        /// </summary>
        protected override void CalcVisualBound()
        {
            Rect PageBoundDpiUnrelated = GetDpiUnrelatedRect(PageBound);
            if (CurrentPoint.X > PageBoundDpiUnrelated.Right)
                CurrentPoint.X = PageBoundDpiUnrelated.Right;
            if (CurrentPoint.X < PageBoundDpiUnrelated.Left)
                CurrentPoint.X = PageBoundDpiUnrelated.Left;

            if (CurrentPoint.Y > PageBoundDpiUnrelated.Bottom)
                CurrentPoint.Y = PageBoundDpiUnrelated.Bottom;

            if (CurrentPoint.Y < PageBoundDpiUnrelated.Top)
                CurrentPoint.Y = PageBoundDpiUnrelated.Top;
        }

        protected override void DrawRaw()
        {
            // Scaling by ZoomFactor on each redraw keeps the on-screen width proportional to the
            // page; a width of 2 at zoom 1.5 draws 3 wide.
            DrawPen.Thickness = PenThickness * ZoomFactor;
            PathGeometry Path = new PathGeometry();
            // Every redraw appends the current point, so the list grows with each call and the
            // whole path is rebuilt from scratch each time.
            DrawPoints.Add(CurrentPoint);

            Path.Figures = new PathFigureCollection();
            PathFigure aFigure = new PathFigure();
            Path.Figures.Add(aFigure);
            aFigure.StartPoint = StartPoint;
            foreach (Point aPoint in DrawPoints)
            {
                aFigure.Segments.Add(new LineSegment(aPoint, true));
            }

            Rect PageBoundDpiUnrelated = GetDpiUnrelatedRect(PageBound);
            RectangleGeometry myRectGeometry = new RectangleGeometry();
            myRectGeometry.Rect = PageBoundDpiUnrelated;

            // Clipping to the page keeps round caps and pen width from spilling past the page
            // edge. The null-conditional calls draw nothing when there is no context.
            DrawContext?.PushClip(myRectGeometry);
            DrawContext?.DrawGeometry(null, DrawPen, Path);
            DrawContext?.Pop();
        }

        public override bool ProcessSave()
        {
            // Strokes with five or fewer recorded points are discarded, and nothing is saved.
            if (DrawPoints.Count > 5)
            {
                // ClientRect is the integer-truncated bounding box of the recorded points in
                // viewer coordinates; SaveAsStamp inflates it and renders within it.
                int aMinX = (int)DrawPoints.Min(x => x.X);
                int aMinY = (int)DrawPoints.Min(x => x.Y);
                int aMaxX = (int)DrawPoints.Max(x => x.X);
                int aMaxY = (int)DrawPoints.Max(x => x.Y);
                ClientRect = new Rect(new Point(aMinX, aMinY), new Point(aMaxX, aMaxY));

                List<Point> aList = new List<Point>();
                // Converts to page space: the DPI-related viewer value minus the page's on-screen
                // origin, divided by zoom, plus the crop offset. For example, 300 with
                // PageBound.Left 100, zoom 2 and CropLeft 10 gives (300-100)/2+10 = 110.
                // StartPoint goes first so the stroke begins where the drag began.
                aList.Add(new Point((GetDpiRelatedNum(StartPoint.X) - PageBound.Left) / ZoomFactor + CropLeft, (GetDpiRelatedNum(StartPoint.Y) - PageBound.Top) / ZoomFactor + CropTop));
                foreach (Point Point in DrawPoints)
                {
                    aList.Add(new Point((GetDpiRelatedNum(Point.X) - PageBound.Left) / ZoomFactor + CropLeft, (GetDpiRelatedNum(Point.Y) - PageBound.Top) / ZoomFactor + CropTop));
                }
                // RawPointList holds a list of strokes; this tool always produces exactly one.
                List<List<Point>> aTotalPoints = new List<List<Point>>();
                aTotalPoints.Add(aList);

                (AnnotArgs as FreehandAnnotArgs).RawPointList = aTotalPoints;
                return SaveInternal();
            }
            return false;
        }

        internal override bool SaveInternal()
        {
            // Any exception from either save path is swallowed and reported as false.
            bool ret = false;
            try
            {
                if (!(AnnotArgs as FreehandAnnotArgs).IsSaveAsStamp)
                {
                    ret = SaveAsInk();
                }
                else
                {
                    ret = SaveAsStamp();
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        private bool SaveAsInk()
        {
            // A null result from annotation creation or the cast returns false before anything is
            // set.
            CPDFPage aPage = Document.PageAtIndex(PageIndex, true);
            CPDFInkAnnotation aInk = aPage.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_INK) as CPDFInkAnnotation;
            if (aInk == null)
                return false;
            FreehandAnnotArgs FreeHandArgs = AnnotArgs as FreehandAnnotArgs;
            byte[] aColor = { FreeHandArgs.InkColor.R, FreeHandArgs.InkColor.G, FreeHandArgs.InkColor.B };
            aInk.SetInkColor(aColor);
            aInk.SetThickness((float)FreeHandArgs.LineWidth);

            List<List<CPoint>> aTotalPointList = new List<List<CPoint>>();
            // A value of -1 marks a bound not yet set. The first stroke initialises all four
            // bounds, and later strokes only widen them.
            float aMinX = -1, aMaxX = -1, aMinY = -1, aMaxY = -1;
            foreach (List<Point> PointList in FreeHandArgs.RawPointList)
            {
                List<CPoint> aList = new List<CPoint>();
                aTotalPointList.Add(aList);
                foreach (Point Point in PointList)
                {
                    // Each point is multiplied by InvertScaleFactor before it is stored; the
                    // rectangle below is built from these scaled values, so both share one scale.
                    aList.Add(new CPoint((float)(Point.X * Helpers.InvertScaleFactor), (float)(Point.Y * Helpers.InvertScaleFactor)));
                }
                if (aMinX == -1)
                {
                    aMinX = aList.Min(x => x.x);
                }
                else
                {
                    aMinX = Math.Min(aMinX, aList.Min(x => x.x));

                }
                if (aMaxX == -1)
                {
                    aMaxX = aList.Max(x => x.x);
                }
                else
                {
                    aMaxX = Math.Max(aMaxX, aList.Max(x => x.x));

                }
                if (aMinY == -1)
                {
                    aMinY = aList.Min(x => x.y);
                }
                else
                {
                    aMinY = Math.Min(aMinY, aList.Min(x => x.y));

                }
                if (aMaxY == -1)
                {
                    aMaxY = aList.Max(x => x.y);
                }
                else
                {
                    aMaxY = Math.Max(aMaxY, aList.Max(x => x.y));

                }
            }
            // The larger y (aMaxY) is passed second, matching the stamp and free-text rectangles,
            // where WPF's Bottom is the larger value.
            CRect aRect = new CRect(aMinX, aMaxY, aMaxX, aMinY);
            aInk.SetInkPath(aTotalPointList);
            aInk.SetInkRect(aRect);
            // Maps 0–1 opacity to a byte: 0.5 gives Math.Round(127.5) = 128, and 1.0 gives 255.
            byte aTran = (byte)Math.Round(FreeHandArgs.Transparency * 255);
            aInk.SetTransparency(aTran);
            // The appearance is regenerated after path, rect, colour, width and transparency are
            // set, so the rendered ink reflects them.
            aInk.UpdateAp();
            aInk.SetCreationDate(GetCurrentPdfTime());
            if (FreeHandArgs.Author != null && FreeHandArgs.Author != string.Empty)
            {
                aInk.SetAuthor(FreeHandArgs.Author);
            }
            if (FreeHandArgs.Content != null && FreeHandArgs.Content != string.Empty)
            {
                aInk.SetContent(FreeHandArgs.Content);
            }
            if (aInk.GetIsLocked() != FreeHandArgs.Locked)
            {
                aInk.SetIsLocked(FreeHandArgs.Locked);
            }

            aInk.ReleaseAnnot();
            FreeHandArgs.ClientRect = ClientRect;
            FreeHandArgs.PageIndex = PageIndex;

            // The new annotation's index is taken as the last one on the page after creation.
            FreeHandArgs.AnnotIndex = aPage.GetAnnotCount() - 1;
            AnnotIndex = FreeHandArgs.AnnotIndex;
            // CreatedArgs refers to the same args object, not a copy; GetAnnotEventArgs copies
            // from it.
            CreatedArgs = FreeHandArgs;

            return true;
        }




        private bool SaveAsStamp()
        {
            DrawingVisual MyDrawingVisual = new DrawingVisual();
            // Grows the box by half the pen width on each side, because the stroke is centred on
            // the points and its edges would otherwise be cut off in the bitmap. A 4-wide pen adds
            // 2 on every side.
            ClientRect = Rect.Inflate(ClientRect, DrawPen.Thickness / 2, DrawPen.Thickness / 2);

            DrawingContext aContext = MyDrawingVisual.RenderOpen();
            PathGeometry Path = new PathGeometry();

            Path.Figures = new PathFigureCollection();
            PathFigure aFigure = new PathFigure();
            Path.Figures.Add(aFigure);
            // Points are shifted by the box's top-left corner so the drawing lands at the bitmap
            // origin.
            aFigure.StartPoint = new Point(StartPoint.X - ClientRect.Left, StartPoint.Y - ClientRect.Top);
            foreach (Point aPoint in DrawPoints)
            {
                aFigure.Segments.Add(new LineSegment(new Point(aPoint.X - ClientRect.Left, aPoint.Y - ClientRect.Top), true));
            }
            aContext?.DrawGeometry(null, DrawPen, Path);
            aContext.Close();
            // The bitmap size rounds the box up to whole pixels at 96 DPI. Premultiplied BGRA uses
            // 4 bytes per pixel, which gives the buffer size and the width*4 stride below.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(ClientRect.Width), (int)Math.Ceiling(ClientRect.Height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(MyDrawingVisual);
            byte[] bin = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
            bitmap.CopyPixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), bin, bitmap.PixelWidth * 4, 0);

            CPDFPage aPage = Document.PageAtIndex(PageIndex, true);
            CPDFStampAnnotation aStamp = aPage.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_STAMP) as CPDFStampAnnotation;
            if (aStamp == null)
                return false;
            // The box goes through the same viewer-to-page conversion as the ink points. The crop
            // offset is added next, then InvertScaleFactor scaling as in SaveAsInk.
            Rect aRect = new Rect((GetDpiRelatedNum(ClientRect.Left) - PageBound.Left) / ZoomFactor, (GetDpiRelatedNum(ClientRect.Top) - PageBound.Top) / ZoomFactor, GetDpiRelatedNum(ClientRect.Width) / ZoomFactor, GetDpiRelatedNum(ClientRect.Height) / ZoomFactor);
            aRect.X = aRect.Left + CropLeft;
            aRect.Y = aRect.Top + CropTop;
            aRect = new Rect(aRect.Left * Helpers.InvertScaleFactor, aRect.Top * Helpers.InvertScaleFactor,
                aRect.Width * Helpers.InvertScaleFactor, aRect.Height * Helpers.InvertScaleFactor);
            aStamp.SetRect(new CRect((float)aRect.Left, (float)aRect.Bottom, (float)aRect.Right, (float)aRect.Top));
            // The pixel data is passed along with the page's rotation.
            aStamp.SetImageStamp(bin, bitmap.PixelWidth, bitmap.PixelHeight, aPage.Rotation);
            aStamp.UpdateAp();
            aStamp.SetCreationDate(GetCurrentPdfTime());
            if (AnnotArgs.Author != null && AnnotArgs.Author != string.Empty)
            {
                aStamp.SetAuthor(AnnotArgs.Author);
            }
            FreehandAnnotArgs FreeHandArgs = AnnotArgs as FreehandAnnotArgs;
            if (FreeHandArgs.Content != null && FreeHandArgs.Content != string.Empty)
            {
                aStamp.SetContent(FreeHandArgs.Content);
            }
            if (aStamp.GetIsLocked() != FreeHandArgs.Locked)
            {
                aStamp.SetIsLocked(FreeHandArgs.Locked);
            }
            // As with ink, the new stamp is taken as the page's last annotation.
            AnnotIndex = aPage.GetAnnotCount() - 1;
            (AnnotArgs as FreehandAnnotArgs).AnnotIndex = AnnotIndex;
            CreatedArgs = FreeHandArgs;
            return true;
        }

        /// <summary>
        /// Returns a fresh args object describing the created annotation, or null while CreatedArgs
        /// is unset. RawPointList is shared by reference with CreatedArgs, while ClientRect,
        /// AnnotIndex and PageIndex come from the tool itself.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (CreatedArgs != null)
            {
                FreehandAnnotArgs aArgs = new FreehandAnnotArgs();
                FreehandAnnotArgs BaseArgs = CreatedArgs as FreehandAnnotArgs;
                aArgs.InkColor = BaseArgs.InkColor;
                aArgs.LineWidth = BaseArgs.LineWidth;
                aArgs.Transparency = BaseArgs.Transparency;
                aArgs.ClientRect = ClientRect;
                aArgs.AnnotIndex = AnnotIndex;
                aArgs.PageIndex = PageIndex;
                aArgs.RawPointList = BaseArgs.RawPointList;
                aArgs.Author = BaseArgs.Author;
                aArgs.Content = BaseArgs.Content;
                aArgs.Locked = BaseArgs.Locked;

                return aArgs;
            }
            return null;
        }
    }
}
