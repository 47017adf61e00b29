/*
 * Shows a PDF ink annotation as pen strokes in a WPF viewer and keeps its pen, points and
 * properties in step with the underlying annotation object. Stored points are in 72-per-inch
 * units. They are converted to pixels with Helpers.Dpi, then shifted from ClientRect to PaintRect
 * and scaled by CurrentZoom when drawn. ErasePoint cuts the points covered by an eraser rectangle
 * out of each stroke and writes the remaining strokes and their bounding rectangle back.
 * UpdateAnnotInternal applies changes from event args to the pen at once, and to the annotation
 * object only when the args ask for saving. Both ErasePoint and UpdateAnnotInternal redraw by
 * calling OpenDraw, Draw and CloseDraw in that order.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// The visual of freehand annotations
    /// </summary>
    class FreehandAnnot : AnnotVisualRect
    {
        #region -->PenThickness<--
        /// <summary>
        /// Pen Thickness
        /// </summary>
        double PenThickness;
        #endregion

        /// <summary>
        /// Constructor for FreehandAnnot
        /// </summary>
        /// <param name="AnnotCore">Encapsulated original annotation object</param>
        /// <param name="AnnotIndex"></param>
        public FreehandAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            // The constructor expects an ink annotation and reads its thickness, color and
            // transparency from it.
            CPDFInkAnnotation inkAnnot = AnnotCore as CPDFInkAnnotation;
            // A zero thickness becomes 0.5, so the strokes stay visible.
            PenThickness = inkAnnot.Thickness == 0 ? 0.5f : inkAnnot.Thickness;
            // The first three bytes of InkColor are read as red, green and blue.
            DrawPen = new Pen(new SolidColorBrush(Color.FromRgb(inkAnnot.InkColor[0], inkAnnot.InkColor[1], inkAnnot.InkColor[2])), PenThickness);
            // Transparency is a byte from 0 to 255 and becomes a 0–1 opacity; for example, 128
            // gives about 0.502.
            DrawPen.Brush.Opacity = inkAnnot.Transparency / 255.0;
            // Round caps give the strokes rounded ends.
            DrawPen.StartLineCap = PenLineCap.Round;
            DrawPen.EndLineCap = PenLineCap.Round;
        }

        /// <summary>
        /// Drawing Annotation
        /// </summary>
        protected override void DrawRaw()
        {
            GeometryGroup geometryGroup = new GeometryGroup();
            List<List<Point>> rawPointList = new List<List<Point>>();
            CPDFInkAnnotation inkAnnot = AnnotCore as CPDFInkAnnotation;
            if (inkAnnot != null && inkAnnot.InkPath != null)
            {
                foreach (List<CPoint> lstPoint in inkAnnot.InkPath)
                {
                    List<Point> tempPoint = new List<Point>();
                    foreach (CPoint point in lstPoint)
                    {
                        // Converts from 72-per-inch units to pixels; at a Dpi of 96, x = 72
                        // becomes 96.
                        tempPoint.Add(new Point(point.x / 72f * Helpers.Dpi, point.y / 72f * Helpers.Dpi));
                    }
                    rawPointList.Add(tempPoint);
                }
            }

            foreach (List<Point> points in rawPointList)
            {
                PathGeometry pathGeometry = new PathGeometry();
                PathFigureCollection pathFigureCollection = new PathFigureCollection();
                PathFigure pathFigure = new PathFigure();
                pathFigureCollection.Add(pathFigure);
                pathGeometry.Figures = pathFigureCollection;
                geometryGroup.Children.Add(pathGeometry);
                for (int i = 0; i < points.Count; i++)
                {
                    Point p = points[i];
                    // Point position relative to ClientRect, scaled by zoom and truncated to whole
                    // pixels. With X = 150, Left = 100 and zoom 1.5, the offset is 75, which is
                    // then added to PaintRect.Left.
                    int tempX = (int)((p.X - ClientRect.Left) * CurrentZoom);
                    int tempY = (int)((p.Y - ClientRect.Top) * CurrentZoom);
                    var newP = new Point(PaintRect.Left + tempX, PaintRect.Top + tempY);
                    // The first point starts the figure and each later point adds a straight
                    // segment, so a one-point stroke gives a figure with no segments.
                    if (i == 0)
                    {
                        pathFigure.StartPoint = Helpers.GetDpiUnrelatedPoint(new Point(PaintRect.Left + tempX, PaintRect.Top + tempY));
                    }
                    else
                    {
                        LineSegment lineSegment = new LineSegment();
                        lineSegment.Point = Helpers.GetDpiUnrelatedPoint(newP);
                        pathFigure.Segments.Add(lineSegment);
                    }
                }
            }

            var rect = new RectangleGeometry();
            rect.Rect = Helpers.GetDpiUnrelatedRect(PaintRect);
            // Clipping to PaintRect keeps strokes inside the annotation's area. Pop must follow
            // DrawGeometry to undo the clip, and nothing is drawn when DrawContext is null.
            DrawContext?.PushClip(rect);
            DrawContext?.DrawGeometry(null, DrawPen, geometryGroup);
            DrawContext?.Pop();
        }

        /// <summary>
        /// Adaptive zoom
        /// </summary>
        /// <param name="CurrentZoom"></param>
        public override void ArrangeZoom(double CurrentZoom)
        {
            base.ArrangeZoom(CurrentZoom);
            // PenThickness can be zero after UpdateAnnotInternal stores a raw zero width, so 0.5
            // is used again here. For example, 2 at zoom 1.5 gives a 3-pixel pen.
            double penThickness = PenThickness == 0 ? 0.5 : PenThickness;
            DrawPen.Thickness = penThickness * CurrentZoom;
        }

        /// <summary>
        /// Freehand drawing eraser
        /// </summary>
        /// <param name="eraseRect"></param>
        /// <returns></returns>
        public int ErasePoint(Rect eraseRect)
        {
            // The eraser rectangle is divided by the zoom so it can be compared with the unzoomed
            // pixel points built below.
            Rect ConvertRect = new Rect(eraseRect.Left / CurrentZoom, eraseRect.Top / CurrentZoom, eraseRect.Width / CurrentZoom, eraseRect.Height / CurrentZoom);
            List<List<Point>> rawPointList = new List<List<Point>>();
            List<List<Point>> newPointList = new List<List<Point>>();
            CPDFInkAnnotation inkAnnot = AnnotCore as CPDFInkAnnotation;
            bool flag = false;
            if (inkAnnot.InkPath != null)
            {
                foreach (List<CPoint> lstPoint in inkAnnot.InkPath)
                {
                    List<Point> tempPoint = new List<Point>();
                    foreach (CPoint point in lstPoint)
                    {
                        tempPoint.Add(new Point(point.x / 72f * Helpers.Dpi, point.y / 72f * Helpers.Dpi));
                    }
                    newPointList.Add(tempPoint);
                }
            }
            foreach (List<Point> points in newPointList)
            {
                List<Point> tempPoints = new List<Point>();
                foreach (var point in points)
                {
                    // A point inside the eraser ends the current piece of the stroke and the
                    // following points start a new piece. Only pieces of three or more points are
                    // kept. For example, in a 7-point stroke where point 4 is erased, points 1–3
                    // and 5–7 both survive; if point 3 is erased instead, points 1–2 are dropped.
                    if (!ConvertRect.Contains(point))
                    {
                        tempPoints.Add(point);
                    }
                    else
                    {
                        flag = true;
                        if (tempPoints.Count > 2)
                        {
                            rawPointList.Add(tempPoints);
                        }
                        tempPoints = new List<Point>();
                    }
                }
                if (tempPoints.Count > 2)
                {
                    rawPointList.Add(tempPoints);
                };
            }
            newPointList = rawPointList;
            // Returns 1 when no piece survives, including when InkPath is null. Nothing is written
            // back or redrawn in that case.
            if (rawPointList.Count == 0)
            {
                return 1;
            }

            // -1 marks a bound that has not been set yet; each surviving piece widens the bounds
            // with its own minimum and maximum.
            float inkRectLeft = -1;
            float inkRectRight = -1;
            float inkRectTop = -1;
            float inkRectBottom = -1;

            List<List<CPoint>> lstlstInkPoints = new List<List<CPoint>>();
            CPDFInkAnnotation inkAnnotNew = AnnotCore as CPDFInkAnnotation;
            foreach (List<Point> points in newPointList)
            {
                List<CPoint> lstInkPointTmp = new List<CPoint>();
                lstlstInkPoints.Add(lstInkPointTmp);
                foreach (var point in points)
                {
                    // Points go back to annotation units by multiplying by
                    // Helpers.InvertScaleFactor.
                    lstInkPointTmp.Add(new CPoint((float)(point.X * Helpers.InvertScaleFactor), (float)(point.Y * Helpers.InvertScaleFactor)));
                }
                if (inkRectLeft == -1)
                {
                    inkRectLeft = lstInkPointTmp.Min(x => x.x);
                }
                else
                {
                    inkRectLeft = Math.Min(inkRectLeft, lstInkPointTmp.Min(x => x.x));
                }

                if (inkRectRight == -1)
                {
                    inkRectRight = lstInkPointTmp.Max(x => x.x);
                }
                else
                {
                    inkRectRight = Math.Max(inkRectRight, lstInkPointTmp.Max(x => x.x));
                }

                if (inkRectTop == -1)
                {
                    inkRectTop = lstInkPointTmp.Min(x => x.y);
                }
                else
                {
                    inkRectTop = Math.Min(inkRectTop, lstInkPointTmp.Min(x => x.y));
                }
                if (inkRectBottom == -1)
                {
                    inkRectBottom = lstInkPointTmp.Max(x => x.y);
                }
                else
                {
                    inkRectBottom = Math.Max(inkRectBottom, lstInkPointTmp.Max(x => x.y));
                }
            }
            // The path and rectangle are written back only if at least one point fell inside the
            // eraser.
            if (flag)
            {
                inkAnnotNew.SetInkPath(lstlstInkPoints);
                // Arguments are passed as left, bottom, right, top, with the largest y as bottom
                // and the smallest y as top.
                inkAnnotNew.SetInkRect(new CRect(inkRectLeft, inkRectBottom, inkRectRight, inkRectTop));
                inkAnnotNew.UpdateAp();
            }
            // The redraw happens whether or not anything was erased.
            OpenDraw();
            Draw();
            CloseDraw();
            // Return codes: -1 means no point was hit, 0 means the path was changed, and 1 (above)
            // means nothing was left.
            if (!flag)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Get all attribute information of annotations
        /// </summary>
        /// <returns></returns>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            FreehandAnnotArgs args = new FreehandAnnotArgs();
            CPDFInkAnnotation inkAnnot = AnnotCore as CPDFInkAnnotation;
            // Color comes from the pen brush rather than the annotation, so it also reflects color
            // changes applied without saving.
            args.InkColor = (DrawPen.Brush as SolidColorBrush).Color;
            args.LineWidth = inkAnnot.Thickness;
            args.Transparency = inkAnnot.Transparency / 255.0;
            args.AnnotVisual = this;
            args.ClientRect = ClientRect;
            args.AnnotIndex = AnnotIndex;
            args.PageIndex = PageIndex;
            if (inkAnnot.InkPath != null)
            {
                foreach (List<CPoint> lstPoint in inkAnnot.InkPath)
                {
                    List<Point> tempPoint = new List<Point>();
                    args.RawPointList.Add(tempPoint);
                    foreach (CPoint point in lstPoint)
                    {
                        // Points are given in unzoomed pixels at Helpers.Dpi, the same form
                        // DrawRaw builds.
                        tempPoint.Add(new Point(point.x / 72f * Helpers.Dpi, point.y / 72f * Helpers.Dpi));
                    }
                }
            }
            args.CreateTime = inkAnnot.GetCreationDate();
            args.UpdateTime = inkAnnot.GetModifyDate();
            args.Author = inkAnnot.GetAuthor();
            args.Content = inkAnnot.GetContent();
            args.Locked = inkAnnot.GetIsLocked();
            return args;
        }

        /// <summary>
        /// internal method : Synchronous annotation update
        /// </summary>
        /// <param name="args"></param>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs args)
        {
            CPDFInkAnnotation inkAnnot = AnnotCore as CPDFInkAnnotation;
            FreehandAnnotArgs freehandAnnotArgs = args as FreehandAnnotArgs;

            // Each attribute is handled only if it is listed in ChangedAttribList. The pen is
            // updated right away, while the annotation object is written only when IsNeedSave is
            // set.
            if (freehandAnnotArgs.ChangedAttribList.Contains(AnnotAttrib.Thickness))
            {
                double penThickness = freehandAnnotArgs.LineWidth == 0 ? 0.5 : freehandAnnotArgs.LineWidth;
                DrawPen.Thickness = penThickness * CurrentZoom;
                // The raw width is kept here, even when it is zero; ArrangeZoom substitutes 0.5
                // later.
                PenThickness = freehandAnnotArgs.LineWidth;
                if (freehandAnnotArgs.IsNeedSave)
                    inkAnnot.SetThickness((float)freehandAnnotArgs.LineWidth);
            }

            if (freehandAnnotArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                // A new brush replaces the old one, so its opacity has to be set again.
                DrawPen.Brush = new SolidColorBrush(ColorExt.GetRGBColor(freehandAnnotArgs.InkColor));
                DrawPen.Brush.Opacity = freehandAnnotArgs.Transparency;
                if (freehandAnnotArgs.IsNeedSave)
                {
                    byte[] colorByte = new byte[] { freehandAnnotArgs.InkColor.R, freehandAnnotArgs.InkColor.G, freehandAnnotArgs.InkColor.B };
                    inkAnnot.SetInkColor(colorByte);
                }
            }

            if (freehandAnnotArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                DrawPen.Brush.Opacity = freehandAnnotArgs.Transparency;
                if (freehandAnnotArgs.IsNeedSave)
                {
                    // Opacity from 0 to 1 goes back to a byte; for example, 0.5 × 255 = 127.5,
                    // which rounds to 128.
                    byte tempData = (byte)Math.Round(freehandAnnotArgs.Transparency * 255);
                    inkAnnot.SetTransparency(tempData);
                }
            }
            if (freehandAnnotArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (freehandAnnotArgs.IsNeedSave)
                    if (freehandAnnotArgs.Content != null) AnnotCore.SetContent(freehandAnnotArgs.Content);
            }
            // Writes the whole point list back regardless of ChangedAttribList. This reverses the
            // conversion in GetAnnotEventArgs; for example, 96 at a Dpi of 96 becomes 72.
            if (freehandAnnotArgs.IsUpdateInternal && freehandAnnotArgs.IsNeedSave)
            {
                List<List<CPoint>> lstlstInkPoints = new List<List<CPoint>>();
                foreach (List<Point> points in freehandAnnotArgs.RawPointList)
                {
                    List<CPoint> lstInkPointTmp = new List<CPoint>();
                    lstlstInkPoints.Add(lstInkPointTmp);
                    foreach (Point point in points)
                    {
                        lstInkPointTmp.Add(new CPoint((float)(point.X / Helpers.Dpi * 72), (float)(point.Y / Helpers.Dpi * 72)));
                    }
                }
                inkAnnot.SetInkPath(lstlstInkPoints);
            }

            // The modify date is stamped only when something changed and saving was requested.
            if (freehandAnnotArgs.ChangedAttribList.Count > 0 && freehandAnnotArgs.IsNeedSave)
            {
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }


            // Locked and Author are written to the annotation even when IsNeedSave is false.
            if (freehandAnnotArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = freehandAnnotArgs.Locked;
                AnnotCore.SetIsLocked(freehandAnnotArgs.Locked);
            }
            if (freehandAnnotArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(freehandAnnotArgs.Author);
            }
            // The redraw happens only when the args request it.
            if (freehandAnnotArgs.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Get the annotation attributes of the modified UI
        /// </summary>
        /// <returns>The attributes of the modified UI</returns>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // Snapshot of the current attributes, keyed by attribute, with transparency as 0–1 and
            // color taken from the pen.
            Dictionary<AnnotAttrib, object> Attribs = new Dictionary<AnnotAttrib, object>();
            CPDFInkAnnotation inkAnnot = AnnotCore as CPDFInkAnnotation;
            Attribs[AnnotAttrib.Thickness] = inkAnnot.Thickness;
            Attribs[AnnotAttrib.Color] = (DrawPen.Brush as SolidColorBrush).Color;
            Attribs[AnnotAttrib.Transparency] = inkAnnot.Transparency / 255.0;
            Attribs[AnnotAttrib.NoteText] = inkAnnot.GetContent();
            Attribs[AnnotAttrib.Locked] = inkAnnot.GetIsLocked();
            Attribs[AnnotAttrib.Author] = AnnotCore.GetAuthor();
            return Attribs;
        }
    }
}
