/*
 * Three WPF visuals for PDF text markup annotations: squiggly, strikeout and underline. Each one
 * wraps a library annotation object and keeps its color and opacity in a WPF brush. DrawRaw walks
 * QuartRectList, maps each rectangle from page units into paint space using ClientRect,
 * CurrentZoom and PaintRect, and draws a mark plus a cover rectangle. UpdateAnnotInternal applies
 * the attributes named in ChangedAttribList to the brush right away, and to the core annotation
 * when IsNeedSave is set, then redraws if IsNeedDraw is set. GetAnnotEventArgs and GetAnnotAttrib
 * read the state back out, taking color from the brush and most other values from the core
 * annotation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;

namespace MiveVo
{
    /// <summary>
    /// Squigglymark-up annotation
    /// </summary>
    internal class TextSquigglyAnnot : AnnotVisualText
    {
        /// <summary>
        /// Holds the squiggly's color and opacity in its brush. This pen is where the visual keeps
        /// the color, and GetAnnotEventArgs and GetAnnotAttrib read the color back from its brush
        /// rather than from the core annotation.
        /// </summary>
        public Pen DrawPen;

        /// <summary>
        /// Assumes AnnotCore is a CPDFSquigglyAnnotation. Color bytes 0, 1 and 2 are used as red,
        /// green and blue, and the Transparency byte is scaled into a 0..1 opacity, so 128 gives
        /// about 0.502.
        /// </summary>
        public TextSquigglyAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            var Squiggly = AnnotCore as CPDFSquigglyAnnotation;
            DrawPen = new Pen(new SolidColorBrush(Color.FromRgb(Squiggly.Color[0], Squiggly.Color[1], Squiggly.Color[2])), DrawThickness);
            DrawPen.Brush.Opacity = Squiggly.Transparency / 255.0;
        }

        /// <summary>
        /// For each quad rectangle, builds a wavy Bezier path along one edge of the rectangle,
        /// chosen by page rotation, strokes it with DrawPen, and then fills the same rectangle with
        /// CoverBrush.
        /// </summary>
        protected override void DrawRaw()
        {
            // Thickness is refreshed from DrawThickness on every draw, so the pen follows the
            // current value rather than the one captured in the constructor.
            DrawPen.Thickness = DrawThickness;
            // Falls back to rotation 0 when there is no core annotation or page. The switch below
            // handles only 0 to 3; any other value leaves an empty figure, so no wave is drawn.
            int PageRotation = AnnotCore != null && AnnotCore.Page != null ? AnnotCore.Page.Rotation : 0;

            foreach (var Rect in QuartRectList)
            {
                // Converts page units to a paint offset: the distance from the ClientRect origin
                // times the zoom. For example, Rect.Left 110, ClientRect.Left 100 and zoom 1.5
                // give left = 15.
                var left = (Rect.Left - ClientRect.Left) * CurrentZoom;
                // The +2 moves the rectangle down two page units before scaling, so at zoom 2 the
                // wave sits 4 paint units lower.
                var top = (Rect.Top + 2 - ClientRect.Top) * CurrentZoom;

                //Render each quadrilateral
                Rect PathRect = new Rect(PaintRect.Left + left, PaintRect.Top + top, Rect.Width * CurrentZoom, Rect.Height * CurrentZoom);
                // The adjusted rectangle supplies the wave endpoints and sizes below as well as
                // the cover rectangle, so both use the same bounds.
                PathRect = Helpers.GetDpiUnrelatedRect(PathRect);

                // The figure collection is attached to the geometry before the figure is added,
                // and the placeholder PathFigure is replaced in the switch.
                PathGeometry path = new PathGeometry();
                PathFigureCollection pathFigureCollection = new PathFigureCollection();
                path.Figures = pathFigureCollection;
                PathFigure pathFigure = new PathFigure();

                // Rotation 0 runs the wave left to right along the bottom edge. Rotation 2 runs it
                // left to right along the top edge. Rotations 1 and 3 run it downward along the
                // left and right edges, passing true for the vertical mode.
                switch (PageRotation)
                {
                    case 0:
                        pathFigure = GetSquigglyPathFigure(new Point(PathRect.Left, PathRect.Bottom), new Point(PathRect.Right, PathRect.Bottom), PathRect.Width, PathRect.Height);
                        break;
                    case 1:
                        pathFigure = GetSquigglyPathFigure(new Point(PathRect.Left, PathRect.Top), new Point(PathRect.Left, PathRect.Bottom), PathRect.Width, PathRect.Height, true);
                        break;
                    case 2:
                        pathFigure = GetSquigglyPathFigure(new Point(PathRect.Left, PathRect.Top), new Point(PathRect.Right, PathRect.Top), PathRect.Width, PathRect.Height);
                        break;
                    case 3:
                        pathFigure = GetSquigglyPathFigure(new Point(PathRect.Right, PathRect.Top), new Point(PathRect.Right, PathRect.Bottom), PathRect.Width, PathRect.Height, true);
                        break;
                }

                pathFigureCollection.Add(pathFigure);
                // Only the pen is used and no fill, so the open Bezier wave is drawn as a line. A
                // null DrawContext skips both draws.
                DrawContext?.DrawGeometry(null, DrawPen, path);

                //Draw area
                DrawContext?.DrawRectangle(CoverBrush, null, PathRect);
            }
        }
        /// <summary>
        /// Draws the selection outline around PaintRect, padded by OutBoundPadding on all sides,
        /// plus extra height at the bottom for the wave. At zoom 1 with pen thickness 1, OutBound =
        /// max(2, 2) + 1 = 3. At zoom 3 it is 6 + 1 = 7.
        /// </summary>
        protected override void DrawActive()
        {
            double OutBound = Math.Max(2 * CurrentZoom, 2) + DrawPen.Thickness;

            Rect DrawBound = new Rect(PaintRect.Left - VisualElement.OutBoundPadding,
                PaintRect.Top - VisualElement.OutBoundPadding,
                PaintRect.Width + VisualElement.OutBoundPadding * 2,
                PaintRect.Height + VisualElement.OutBoundPadding * 2 + OutBound);
            // The outline uses ActivePen with no fill, after the same DPI adjustment that DrawRaw
            // applies.
            DrawContext?.DrawRectangle(null, ActivePen, Helpers.GetDpiUnrelatedRect(DrawBound));
        }

        /// <summary>
        /// Get sinusoidal line graph
        /// </summary>
        /// <param name="StartPoint">Start point</param>
        /// <param name="EndPoint">end point</param>
        /// <param name="PathWidth">Path width</param>
        /// <param name="PathHeight">Path Height</param>
        /// <param name="isVertical">Is it vertical</param>
        private PathFigure GetSquigglyPathFigure(Point StartPoint, Point EndPoint, double PathWidth, double PathHeight, bool isVertical = false)
        {
            // The figure starts at StartPoint. Each segment's Point1 equals the current position,
            // so the first control point of every curve lies on the baseline.
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = StartPoint;

            // Each Bezier segment advances 2 * PathStrockLine along the baseline, with its middle
            // control point offset PathStrockLine to one side. At zoom 1 that is a 4-unit step
            // with a 2-unit bulge.
            double PathStrockLine = 2 * CurrentZoom;

            //horizontal
            if (!isVertical)
            {
                // The loop runs while i < count, so it makes ceil(count) segments, and the last
                // may reach past the end point. For example, width 30 at zoom 1 gives count 7.5,
                // so 8 segments cover 32 units. A zero width gives no segments.
                double count = PathWidth / (PathStrockLine * 2);
                double startX = StartPoint.X;
                //right
                if (EndPoint.X > StartPoint.X)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Even segments bulge toward negative Y and odd ones toward positive Y.
                        // This alternation produces the up-down wave.
                        if (i % 2 == 0)
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(startX, StartPoint.Y),
                                Point2 = new Point(startX + PathStrockLine, StartPoint.Y - PathStrockLine),
                                Point3 = new Point(startX + PathStrockLine * 2, StartPoint.Y)
                            });
                        }
                        else
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(startX, StartPoint.Y),
                                Point2 = new Point(startX + PathStrockLine, StartPoint.Y + PathStrockLine),
                                Point3 = new Point(startX + PathStrockLine * 2, StartPoint.Y)
                            });
                        }

                        // startX tracks the end of the previous segment, so each new curve begins
                        // where the last one ended.
                        startX += PathStrockLine * 2;
                    }
                }
                else//left
                {
                    // Mirror of the rightward loop: steps move toward negative X, and even
                    // segments bulge toward positive Y first.
                    for (int i = 0; i < count; i++)
                    {
                        if (i % 2 == 0)
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(startX, StartPoint.Y),
                                Point2 = new Point(startX - PathStrockLine, StartPoint.Y + PathStrockLine),
                                Point3 = new Point(startX - PathStrockLine * 2, StartPoint.Y)
                            });
                        }
                        else
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(startX, StartPoint.Y),
                                Point2 = new Point(startX - PathStrockLine, StartPoint.Y - PathStrockLine),
                                Point3 = new Point(startX - PathStrockLine * 2, StartPoint.Y)
                            });
                        }

                        startX -= PathStrockLine * 2;
                    }
                }
            }
            else//vertical
            {
                // In vertical mode the segment count comes from the height, with the same ceil
                // behavior as the horizontal case.
                double count = PathHeight / (PathStrockLine * 2);
                double startY = StartPoint.Y;
                //downward
                if (EndPoint.Y > StartPoint.Y)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Going downward, even segments bulge toward positive X and odd ones
                        // toward negative X, alternating about the fixed StartPoint.X.
                        if (i % 2 == 0)
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(StartPoint.X, startY),
                                Point2 = new Point(StartPoint.X + PathStrockLine, startY + PathStrockLine),
                                Point3 = new Point(StartPoint.X, startY + PathStrockLine * 2)
                            });
                        }
                        else
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(StartPoint.X, startY),
                                Point2 = new Point(StartPoint.X - PathStrockLine, startY + PathStrockLine),
                                Point3 = new Point(StartPoint.X, startY + PathStrockLine * 2)
                            });
                        }

                        startY += PathStrockLine * 2;
                    }
                }
                else//upward
                {
                    // Upward mirror of the downward loop: steps move toward negative Y, and even
                    // segments bulge toward negative X first.
                    for (int i = 0; i < count; i++)
                    {
                        if (i % 2 == 0)
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(StartPoint.X, startY),
                                Point2 = new Point(StartPoint.X - PathStrockLine, startY - PathStrockLine),
                                Point3 = new Point(StartPoint.X, startY - PathStrockLine * 2)
                            });
                        }
                        else
                        {
                            pathFigure.Segments.Add(new BezierSegment()
                            {
                                Point1 = new Point(StartPoint.X, startY),
                                Point2 = new Point(StartPoint.X + PathStrockLine, startY - PathStrockLine),
                                Point3 = new Point(StartPoint.X, startY - PathStrockLine * 2)
                            });
                        }

                        startY -= PathStrockLine * 2;
                    }
                }
            }

            // Returns the figure unfrozen; DrawRaw adds it to its own geometry.
            return pathFigure;
        }

        /// <summary>
        /// Builds a snapshot for event handlers. Color comes from the pen brush, but Transparency
        /// is read from the core annotation. After an unsaved opacity change, the two can differ
        /// from what is on screen.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            var AnnotValue = new TextSquigglyAnnotArgs();
            var Squiggly = AnnotCore as CPDFSquigglyAnnotation;

            AnnotValue.Color = (DrawPen.Brush as SolidColorBrush).Color;
            AnnotValue.Transparency = Squiggly.Transparency / 255.0;
            AnnotValue.AnnotVisual = this;
            AnnotValue.ClientRect = ClientRect;
            AnnotValue.AnnotIndex = AnnotIndex;
            AnnotValue.PageIndex = PageIndex;
            AnnotValue.CreateTime = Squiggly.GetCreationDate();
            AnnotValue.UpdateTime = Squiggly.GetModifyDate();
            AnnotValue.Author = Squiggly.GetAuthor();
            AnnotValue.Content = Squiggly.GetContent();

            // Each quad rectangle is converted with Helpers.GetRawRect before it is exposed.
            List<Rect> RectList = new List<Rect>();
            foreach (var Rect in QuartRectList)
            {
                RectList.Add(Helpers.GetRawRect(Rect));
            }

            // The indexer assignment replaces any list already stored for this PageIndex, so the
            // args carry only this page's rectangles.
            AnnotValue.PagesSquigglyRectList[PageIndex] = RectList;

            // MarkupContent is filled only when the parent is a PagesViewer with a loaded
            // document; otherwise it keeps its default.
            if (VisualParent is PdfViewer.PagesViewer Viewer && Viewer.Document != null)
            {
                AnnotValue.MarkupContent = GetMarkupContent(Viewer.Document);
            }
            AnnotValue.Locked = Squiggly.GetIsLocked();

            return AnnotValue;
        }

        /// <summary>
        /// Applies each attribute listed in ChangedAttribList. The brush changes right away, but
        /// color, transparency and content reach the core only when IsNeedSave is set. Locked and
        /// Author are written to the core regardless of IsNeedSave.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            var sq = AnnotCore as CPDFSquigglyAnnotation;
            var msqArgs = Args as TextSquigglyAnnotArgs;

            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                // Alpha is forced to 255 because opacity is carried separately by Brush.Opacity,
                // and only the RGB bytes are saved below. The write goes into the caller's args
                // object.
                msqArgs.Color.A = 255;
                (DrawPen.Brush as SolidColorBrush).Color = msqArgs.Color;
                if (msqArgs.IsNeedSave)
                {
                    var Array = new byte[] { msqArgs.Color.R, msqArgs.Color.G, msqArgs.Color.B };
                    sq.SetColor(Array);
                }
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                // Expects Transparency as an opacity from 0 to 1, the same scale that
                // GetAnnotEventArgs reports.
                DrawPen.Brush.Opacity = msqArgs.Transparency;
                if (msqArgs.IsNeedSave)
                {
                    // Scales to a byte using Math.Round's default to-even rule, so 0.5 becomes
                    // 127.5 and rounds to 128.
                    var tmp = (byte)Math.Round(msqArgs.Transparency * 255);
                    sq.SetTransparency(tmp);
                }
            }

            // Regenerates the appearance and stamps the modify date after color and transparency
            // are saved. Here it runs before the NoteText, Locked and Author changes below are
            // written.
            if (msqArgs.ChangedAttribList.Count > 0 && msqArgs.IsNeedSave)
            {
                sq.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (msqArgs.IsNeedSave)
                {
                    // Null content is skipped, so an empty string still overwrites the existing
                    // note.
                    if (msqArgs.Content != null)
                    {
                        AnnotCore.SetContent(msqArgs.Content);
                    }
                }
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                this.AnnotLocked = msqArgs.Locked;
                AnnotCore.SetIsLocked(msqArgs.Locked);
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(msqArgs.Author);
            }
            // The redraw goes through OpenDraw, Draw and CloseDraw in that order.
            if (msqArgs.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Reports current values keyed by attribute. Color comes from the pen brush, and
        /// transparency is converted to 0..1 from the core's byte.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            var AnnotAttrbs = new Dictionary<AnnotAttrib, object>();
            var sq = AnnotCore as CPDFSquigglyAnnotation;
            AnnotAttrbs[AnnotAttrib.Color] = (DrawPen.Brush as SolidColorBrush).Color;
            AnnotAttrbs[AnnotAttrib.Transparency] = sq.Transparency / 255.0;
            AnnotAttrbs[AnnotAttrib.NoteText] = sq.GetContent();
            AnnotAttrbs[AnnotAttrib.Locked] = sq.GetIsLocked();
            AnnotAttrbs[AnnotAttrib.Author] = AnnotCore.GetAuthor();
            return AnnotAttrbs;
        }
    }

    /// <summary>
    /// Strikethrough annotation
    /// </summary>
    internal class TextStrikeoutAnnot : AnnotVisualText
    {
        /// <summary>
        /// DrawPen below is built on this same brush object, so changing FillBrush's color or
        /// opacity also changes the strike line.
        /// </summary>
        public SolidColorBrush FillBrush;
        public Pen DrawPen;

        public TextStrikeoutAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            // Assumes AnnotCore is a CPDFStrikeoutAnnotation. It takes the RGB bytes and
            // Transparency byte the same way as the squiggly constructor.
            var Strikeout = AnnotCore as CPDFStrikeoutAnnotation;
            FillBrush = new SolidColorBrush(Color.FromRgb(Strikeout.Color[0], Strikeout.Color[1], Strikeout.Color[2]));
            FillBrush.Opacity = Strikeout.Transparency / 255.0;
            DrawPen = new Pen(FillBrush, DrawThickness);
        }

        /// <summary>
        /// Draws one line per quad rectangle through its middle, then fills the rectangle with
        /// CoverBrush. Unlike the squiggly, it has no +2 shift.
        /// </summary>
        protected override void DrawRaw()
        {
            DrawPen.Thickness = DrawThickness;
            int PageRotation = AnnotCore != null && AnnotCore.Page != null ? AnnotCore.Page.Rotation : 0;

            foreach (var quartrect in QuartRectList)
            {
                // Offsets and sizes are cast to int, which truncates toward zero, so the drawn
                // rectangle snaps to whole paint units. For example, 15.8 becomes 15.
                int left = (int)((quartrect.Left - ClientRect.Left) * CurrentZoom);
                int top = (int)((quartrect.Top - ClientRect.Top) * CurrentZoom);

                Rect rect = new Rect(
                    (int)(base.PaintRect.Left + left),
                    (int)(base.PaintRect.Top + top),
                    (int)(quartrect.Width * CurrentZoom),
                    (int)(quartrect.Height * CurrentZoom));
                // At rotation 0 the line is horizontal at the vertical center, pushed down by the
                // pen thickness: y = Bottom + t - h/2. With Top 100, height 20 and t 2, y = 120 +
                // 2 - 10 = 112.
                Point startPoint = new Point(rect.Left, rect.Bottom + DrawPen.Thickness - rect.Height / 2.0);
                Point endPoint = new Point(rect.Right, rect.Bottom + DrawPen.Thickness - rect.Height / 2.0);
                // Rotations 1 and 3 draw a vertical line near the horizontal center, offset by the
                // thickness toward the left or right respectively. Rotation 2 draws a horizontal
                // line at the center offset upward. Other values keep the rotation 0 line.
                switch (PageRotation)
                {
                    case 1:
                        startPoint = new Point(rect.Left + rect.Width / 2.0 - DrawPen.Thickness, rect.Top - DrawPen.Thickness);
                        endPoint = new Point(rect.Left + rect.Width / 2.0 - DrawPen.Thickness, rect.Bottom - DrawPen.Thickness);
                        break;
                    case 2:
                        startPoint = new Point(rect.Left, rect.Top - DrawPen.Thickness + rect.Height / 2.0);
                        endPoint = new Point(rect.Right, rect.Top - DrawPen.Thickness + rect.Height / 2.0);
                        break;
                    case 3:
                        startPoint = new Point(rect.Right - rect.Width / 2.0 + DrawPen.Thickness, rect.Top - DrawPen.Thickness);
                        endPoint = new Point(rect.Right - rect.Width / 2.0 + DrawPen.Thickness, rect.Bottom - DrawPen.Thickness);
                        break;
                    default:
                        break;
                }
                // The endpoints and the rectangle are each adjusted with the DPI helpers only at
                // draw time; the geometry above is computed on unadjusted values.
                DrawContext?.DrawLine(DrawPen, Helpers.GetDpiUnrelatedPoint(startPoint), Helpers.GetDpiUnrelatedPoint(endPoint));
                DrawContext?.DrawRectangle(CoverBrush, null, Helpers.GetDpiUnrelatedRect(rect));
            }
        }

        /// <summary>
        /// Same snapshot as the squiggly version, but the color comes from FillBrush and the
        /// rectangles go into PagesStrikeoutRectList.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            var AnnotValue = new TextStrikeoutAnnotArgs();
            var Strikeout = AnnotCore as CPDFStrikeoutAnnotation;

            AnnotValue.Color = FillBrush.Color;
            AnnotValue.Transparency = Strikeout.Transparency / 255.0;
            AnnotValue.AnnotVisual = this;
            AnnotValue.ClientRect = ClientRect;
            AnnotValue.AnnotIndex = AnnotIndex;
            AnnotValue.PageIndex = PageIndex;
            AnnotValue.CreateTime = Strikeout.GetCreationDate();
            AnnotValue.UpdateTime = Strikeout.GetModifyDate();
            AnnotValue.Author = Strikeout.GetAuthor();
            AnnotValue.Content = Strikeout.GetContent();

            List<Rect> RectList = new List<Rect>();
            foreach (var Rect in QuartRectList)
            {
                RectList.Add(Helpers.GetRawRect(Rect));
            }

            // Replaces any entry for this page index with this visual's rectangles.
            AnnotValue.PagesStrikeoutRectList[PageIndex] = RectList;

            if (VisualParent is PdfViewer.PagesViewer Viewer && Viewer.Document != null)
            {
                AnnotValue.MarkupContent = GetMarkupContent(Viewer.Document);
            }
            AnnotValue.Locked = Strikeout.GetIsLocked();

            return AnnotValue;
        }

        /// <summary>
        /// Same attribute handling as the squiggly, but in a different order. Here UpdateAp and the
        /// modify date run after NoteText and Locked are applied, and only Author is written
        /// afterward.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            var ce = AnnotCore as CPDFStrikeoutAnnotation;
            var msqArgs = Args as TextStrikeoutAnnotArgs;

            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                // Alpha is pinned to 255 in the caller's args; opacity stays on FillBrush.Opacity,
                // which the pen shares.
                msqArgs.Color.A = 255;
                FillBrush.Color = msqArgs.Color;
                if (msqArgs.IsNeedSave)
                {
                    var Array = new byte[] { msqArgs.Color.R, msqArgs.Color.G, msqArgs.Color.B };
                    ce.SetColor(Array);
                }
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                FillBrush.Opacity = msqArgs.Transparency;
                if (msqArgs.IsNeedSave)
                {
                    // Converts the 0..1 opacity to a byte with to-even rounding, for example 0.5
                    // to 128.
                    var tmp = (byte)Math.Round(msqArgs.Transparency * 255);
                    ce.SetTransparency(tmp);
                }
            }

            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (msqArgs.IsNeedSave)
                {
                    if (msqArgs.Content != null)
                    {
                        AnnotCore.SetContent(msqArgs.Content);
                    }
                }
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                this.AnnotLocked = msqArgs.Locked;
                AnnotCore.SetIsLocked(msqArgs.Locked);
            }

            // Runs only if at least one attribute changed and the change is to be saved.
            if (msqArgs.ChangedAttribList.Count > 0 && msqArgs.IsNeedSave)
            {
                ce.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(msqArgs.Author);
            }
            if (msqArgs.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Color comes from FillBrush; transparency, content and lock state come from the core
        /// annotation.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            var AnnotAttrbs = new Dictionary<AnnotAttrib, object>();
            var ce = AnnotCore as CPDFStrikeoutAnnotation;
            AnnotAttrbs[AnnotAttrib.Color] = FillBrush.Color;
            AnnotAttrbs[AnnotAttrib.Transparency] = ce.Transparency / 255.0;
            AnnotAttrbs[AnnotAttrib.NoteText] = ce.GetContent();
            AnnotAttrbs[AnnotAttrib.Locked] = ce.GetIsLocked();
            AnnotAttrbs[AnnotAttrib.Author] = AnnotCore.GetAuthor();

            return AnnotAttrbs;
        }
    }

    /// <summary>
    /// Underline annotation
    /// </summary>
    internal class TextUnderlineAnnot : AnnotVisualText
    {
        /// <summary>
        /// Holds the underline's color and opacity in its brush, and the line is stroked with it.
        /// </summary>
        public Pen DrawPen;

        public TextUnderlineAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            // Assumes AnnotCore is a CPDFUnderlineAnnotation, reading its RGB and Transparency
            // bytes as the other constructors do.
            var Underline = AnnotCore as CPDFUnderlineAnnotation;
            DrawPen = new Pen(new SolidColorBrush(Color.FromRgb(Underline.Color[0], Underline.Color[1], Underline.Color[2])), DrawThickness);
            DrawPen.Brush.Opacity = Underline.Transparency / 255.0;
        }

        /// <summary>
        /// Draws a line along one edge of each quad rectangle, chosen by rotation, then covers the
        /// rectangle. Offsets stay fractional here, unlike the strikeout.
        /// </summary>
        protected override void DrawRaw()
        {
            DrawPen.Thickness = DrawThickness;
            int PageRotation = AnnotCore != null && AnnotCore.Page != null ? AnnotCore.Page.Rotation : 0;

            foreach (var Rect in QuartRectList)
            {
                var left = (Rect.Left - ClientRect.Left) * CurrentZoom;
                // Same +2 page-unit downward shift as the squiggly before zooming.
                var top = (Rect.Top + 2 - ClientRect.Top) * CurrentZoom;
                Rect PaiRect = new Rect(PaintRect.Left + left, PaintRect.Top + top, Rect.Width * CurrentZoom, Rect.Height * CurrentZoom);

                // Places the line one pen thickness above the bottom. If that would rise above the
                // top because the rectangle is thinner than the pen, it uses the bottom edge
                // instead. For example, height 1.5 with thickness 2 uses Bottom.
                double y = (PaiRect.Bottom - DrawPen.Thickness) < PaiRect.Top ? PaiRect.Bottom : (PaiRect.Bottom - DrawPen.Thickness);
                Point START = new Point(PaiRect.Left, y);
                Point END = new Point(PaiRect.Right, y);

                // Rotation 1 draws down the left edge, 2 along the top edge, and 3 down the right
                // edge, each shifted up by one pen thickness. Other values keep the bottom line.
                switch (PageRotation)
                {
                    case 1:
                        START = new Point(PaiRect.Left, PaiRect.Top - DrawPen.Thickness);
                        END = new Point(PaiRect.Left, PaiRect.Bottom - DrawPen.Thickness);
                        break;
                    case 2:
                        START = new Point(PaiRect.Left, PaiRect.Top - DrawPen.Thickness);
                        END = new Point(PaiRect.Right, PaiRect.Top - DrawPen.Thickness);
                        break;
                    case 3:
                        START = new Point(PaiRect.Right, PaiRect.Top - DrawPen.Thickness);
                        END = new Point(PaiRect.Right, PaiRect.Bottom - DrawPen.Thickness);
                        break;
                    default:
                        break;
                }
                // START, END and the cover rectangle are computed from the unadjusted PaiRect and
                // adjusted separately here.
                DrawContext?.DrawLine(DrawPen, Helpers.GetDpiUnrelatedPoint(START), Helpers.GetDpiUnrelatedPoint(END));
                DrawContext?.DrawRectangle(CoverBrush, null, Helpers.GetDpiUnrelatedRect(PaiRect));
            }
        }

        /// <summary>
        /// Same snapshot as the other visuals; the rectangles go into PagesUnderlineRectList under
        /// PageIndex.
        /// </summary>
        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            var AnnotValue = new TextUnderlineAnnotArgs();
            var Underline = AnnotCore as CPDFUnderlineAnnotation;

            AnnotValue.Color = (DrawPen.Brush as SolidColorBrush).Color;
            AnnotValue.Transparency = Underline.Transparency / 255.0;
            AnnotValue.AnnotVisual = this;
            AnnotValue.ClientRect = ClientRect;
            AnnotValue.AnnotIndex = AnnotIndex;
            AnnotValue.PageIndex = PageIndex;
            AnnotValue.CreateTime = Underline.GetCreationDate();
            AnnotValue.UpdateTime = Underline.GetModifyDate();
            AnnotValue.Author = Underline.GetAuthor();
            AnnotValue.Content = Underline.GetContent();

            List<Rect> RectList = new List<Rect>();
            foreach (var Rect in QuartRectList)
            {
                RectList.Add(Helpers.GetRawRect(Rect));
            }

            AnnotValue.PagesUnderlineRectList[PageIndex] = RectList;
            if (VisualParent is PdfViewer.PagesViewer Viewer && Viewer.Document != null)
            {
                AnnotValue.MarkupContent = GetMarkupContent(Viewer.Document);
            }
            AnnotValue.Locked = Underline.GetIsLocked();

            return AnnotValue;
        }

        /// <summary>
        /// Same flow as the strikeout: the brush changes right away, core writes happen on
        /// IsNeedSave, then the appearance refresh, then Author, then an optional redraw.
        /// </summary>
        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            var ul = AnnotCore as CPDFUnderlineAnnotation;
            var msqArgs = Args as TextUnderlineAnnotArgs;

            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                // Pins alpha to 255 in the caller's args so that opacity is controlled only by
                // Brush.Opacity.
                msqArgs.Color.A = 255;
                (DrawPen.Brush as SolidColorBrush).Color = msqArgs.Color;
                if (msqArgs.IsNeedSave)
                {
                    var Array = new byte[] { msqArgs.Color.R, msqArgs.Color.G, msqArgs.Color.B };
                    ul.SetColor(Array);
                }
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                (DrawPen.Brush as SolidColorBrush).Opacity = msqArgs.Transparency;
                if (msqArgs.IsNeedSave)
                {
                    // Scales the 0..1 opacity to a byte with to-even rounding, for example 0.5 to
                    // 128.
                    var tmp = (byte)Math.Round(msqArgs.Transparency * 255);
                    ul.SetTransparency(tmp);
                }
            }

            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (msqArgs.IsNeedSave)
                {
                    if (msqArgs.Content != null)
                    {
                        AnnotCore.SetContent(msqArgs.Content);
                    }
                }
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                this.AnnotLocked = msqArgs.Locked;
                AnnotCore.SetIsLocked(msqArgs.Locked);
            }

            // UpdateAp and the modify date follow the NoteText and Locked writes but precede the
            // Author write.
            if (msqArgs.ChangedAttribList.Count > 0 && msqArgs.IsNeedSave)
            {
                ul.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }
            if (msqArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(msqArgs.Author);
            }
            if (msqArgs.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        /// <summary>
        /// Color comes from the pen brush; the other values come from the core annotation, with
        /// transparency scaled to 0..1.
        /// </summary>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            var AnnotAttrbs = new Dictionary<AnnotAttrib, object>();
            var ul = AnnotCore as CPDFUnderlineAnnotation;
            AnnotAttrbs[AnnotAttrib.Color] = (DrawPen.Brush as SolidColorBrush).Color;
            AnnotAttrbs[AnnotAttrib.Transparency] = ul.Transparency / 255.0;
            AnnotAttrbs[AnnotAttrib.NoteText] = ul.GetContent();
            AnnotAttrbs[AnnotAttrib.Locked] = ul.GetIsLocked();
            AnnotAttrbs[AnnotAttrib.Author] = AnnotCore.GetAuthor();

            return AnnotAttrbs;
        }
    }
}
