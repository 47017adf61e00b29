using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.PdfViewer;

namespace MiveVo
{
    /// <summary>
    /// Visual of one PDF-edit area (text block or image): frame, control points, move and resize.
    /// Control point index: -1 outside, 0 inside, 1-8 the handles from top-left counter-clockwise
    /// (left-top, left-middle, left-bottom, middle-bottom, right-bottom, right-middle, right-top, middle-top), 9 the frame.
    /// Rects are in device pixels (Dpi related), as PaintRect.
    /// </summary>
    internal class BaseEditVisual : DrawingVisual
    {
        internal TextEditData RawData;
        public RefRect ClientRect;
        public double CurrentZoom = 1.0;
        public int PageIndex = -1;
        public int EditIndex = -1;
        public CPDFEditType EditType = CPDFEditType.None;
        public ActiveStatue StatueActive = ActiveStatue.NoActive;
        public Rect PaintRect;
        public Rect PaintOffset;
        /// <summary>
        /// Target rect of a multi-selection resize
        /// </summary>
        public Rect MultiMoveRect = Rect.Empty;
        /// <summary>
        /// Offset of the current move or resize
        /// </summary>
        internal Point OffsetPos;
        /// <summary>
        /// Bounds of the frame after CalcVisualBound
        /// </summary>
        public double Left, Up, Right, Down;
        public int ControlPointIndex = -1;
        public double ControlRadius = 5;
        public double Padding = 2;
        public DrawingContext DrawDC;

        public DrawingContext OpenDraw()
        {
            DrawDC = RenderOpen();
            return DrawDC;
        }

        public void CloseDraw()
        {
            if (DrawDC != null)
            {
                DrawDC.Close();
                DrawDC = null;
            }
        }

        public virtual void Draw()
        {
            switch (StatueActive)
            {
                case ActiveStatue.Actived:
                    DrawActive();
                    break;
                case ActiveStatue.ActiveMove:
                    DrawActive();
                    DrawMove();
                    break;
                case ActiveStatue.Move:
                    DrawRaw();
                    DrawMove();
                    break;
                case ActiveStatue.Hover:
                    DrawHover();
                    break;
                case ActiveStatue.ActivedMulti:
                    DrawActiveMulti();
                    break;
                default:
                    DrawRaw();
                    break;
            }
        }

        /// <summary>
        /// Unselected: the page rendering shows the content, nothing is drawn over it
        /// </summary>
        public virtual void DrawRaw()
        {
        }

        /// <summary>
        /// Frame with its eight control points
        /// </summary>
        public virtual void DrawActive()
        {
            Rect frame = GetFrameRect(PaintRect);
            DrawDC?.DrawRectangle(null, CommonDrawData.ActivePen, Helpers.GetDpiUnrelatedRect(frame));
            foreach (Point point in GetControlPoints(frame))
            {
                Point drawPoint = Helpers.GetDpiUnrelatedPoint(point);
                DrawDC?.DrawRectangle(Brushes.White, CommonDrawData.ActivePen, new Rect(drawPoint.X - ControlRadius / 2, drawPoint.Y - ControlRadius / 2, ControlRadius, ControlRadius));
            }
        }

        /// <summary>
        /// The moved or resized frame
        /// </summary>
        public virtual void DrawMove()
        {
            CalcVisualBound();
            if (Right > Left && Down > Up)
            {
                DrawDC?.DrawRectangle(CommonDrawData.MoveBrush, CommonDrawData.MovePen, Helpers.GetDpiUnrelatedRect(new Rect(Left, Up, Right - Left, Down - Up)));
            }
        }

        public virtual void DrawHover()
        {
            DrawDC?.DrawRectangle(null, CommonDrawData.ActivePen, Helpers.GetDpiUnrelatedRect(GetFrameRect(PaintRect)));
        }

        /// <summary>
        /// Member of a multi-selection: frame only, the viewer draws the common bounds
        /// </summary>
        public virtual void DrawActiveMulti()
        {
            DrawDC?.DrawRectangle(null, CommonDrawData.ActivePen, Helpers.GetDpiUnrelatedRect(GetFrameRect(PaintRect)));
        }

        /// <summary>
        /// Frame bounds after applying OffsetPos to the control point being dragged
        /// </summary>
        public virtual void CalcVisualBound()
        {
            Rect frame = GetFrameRect(PaintRect);
            double left = frame.Left, up = frame.Top, right = frame.Right, down = frame.Bottom;
            double dx = OffsetPos.X, dy = OffsetPos.Y;
            switch (ControlPointIndex)
            {
                case 1: left += dx; up += dy; break;
                case 2: left += dx; break;
                case 3: left += dx; down += dy; break;
                case 4: down += dy; break;
                case 5: right += dx; down += dy; break;
                case 6: right += dx; break;
                case 7: right += dx; up += dy; break;
                case 8: up += dy; break;
                case 9: left += dx; right += dx; up += dy; down += dy; break;
                default: break;
            }
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
            Up = Math.Min(up, down);
            Down = Math.Max(up, down);
        }

        /// <summary>
        /// Control point under the mouse (view point, Dpi unrelated)
        /// </summary>
        public virtual int ControlPointHitTest(Point mousePos)
        {
            Point hitPoint = Helpers.GetDpiRelatedPoint(mousePos);
            Rect frame = GetFrameRect(PaintRect);
            List<Point> points = GetControlPoints(frame);
            for (int i = 0; i < points.Count; i++)
            {
                if ((hitPoint - points[i]).Length <= ControlRadius)
                {
                    return i + 1;
                }
            }
            if (PaintRect.Contains(hitPoint))
            {
                return 0;
            }
            frame.Inflate(Padding, Padding);
            if (frame.Contains(hitPoint))
            {
                return 9;
            }
            return -1;
        }

        public virtual void HandleBlockPress(Point clickPoint)
        {
            OffsetPos = new Point(0, 0);
            ControlPointIndex = ControlPointHitTest(clickPoint);
        }

        public virtual void HandleBlockMove(Point newOffset)
        {
            OffsetPos = Helpers.GetDpiRelatedPoint(newOffset);
        }

        public virtual void HandleSelectMove(Point currentPoint)
        {
        }

        public virtual bool SaveChange(double currentZoom)
        {
            return false;
        }

        public virtual bool SaveMultiMovedChange(double currentZoom, out Rect maxRect)
        {
            maxRect = Rect.Empty;
            return false;
        }

        internal virtual bool SaveMultiResizeChange(double currentZoom, out Rect maxRect)
        {
            maxRect = Rect.Empty;
            return false;
        }

        public virtual void RemoveCaret()
        {
        }

        public virtual PDFEditEvent GetPDFEditEvent()
        {
            return null;
        }

        internal virtual void UpdateByEventArgs(PDFEditEvent Args, UndoHistoryItemGroup historyGroup)
        {
        }

        /// <summary>
        /// Undo step of the edit page this area belongs to
        /// </summary>
        internal UndoHistoryItem AddHistoryChange()
        {
            if (RawData == null || RawData.EditPage == null || !RawData.EditPage.CanUndo())
            {
                return null;
            }
            return new UndoHistoryItem
            {
                Action = ActionType.TextEdit,
                EditPage = RawData.EditPage,
                PageIndex = PageIndex
            };
        }

        /// <summary>
        /// Updates the rects from the area's frame and repaints
        /// </summary>
        internal void UpdatePaintClient()
        {
            if (RawData != null && RawData.EditArea != null)
            {
                PaintFrame(RawData.EditArea);
            }
        }

        /// <summary>
        /// Takes the area's frame (PDF points) as ClientRect/PaintRect, repaints the page under the old and new frame and redraws
        /// </summary>
        internal void PaintFrame(CPDFEditArea editArea)
        {
            if (editArea == null || RawData == null)
            {
                return;
            }
            Rect frame = editArea is CPDFEditImageArea ? (editArea as CPDFEditImageArea).GetClipRect() : editArea.GetFrame();
            Rect oldPaintRect = PaintRect;
            ClientRect = new RefRect(frame.Left * Helpers.Dpi / 72, frame.Top * Helpers.Dpi / 72, frame.Width * Helpers.Dpi / 72, frame.Height * Helpers.Dpi / 72);
            RawData.ClientRect = ClientRect;
            PaintRect = new Rect(ClientRect.Left * CurrentZoom + PaintOffset.X - RawData.CropLeft * CurrentZoom,
                                 ClientRect.Top * CurrentZoom + PaintOffset.Y - RawData.CropTop * CurrentZoom,
                                 ClientRect.Width * CurrentZoom, ClientRect.Height * CurrentZoom);
            RawData.PaintRect = PaintRect;
            PaintChange(oldPaintRect, PaintRect);
            OpenDraw();
            Draw();
            CloseDraw();
        }

        /// <summary>
        /// The page content under these rects changed: the viewer renders the visible pages again
        /// </summary>
        internal void PaintChange(Rect oldRect, Rect newRect)
        {
            PagesViewer pageViewer = VisualParent as PagesViewer;
            if (pageViewer != null)
            {
                pageViewer.LastViewRect = Rect.Empty;
                pageViewer.InvalidateVisual();
            }
        }

        /// <summary>
        /// Frame drawn around the area, the pen's thickness outside it
        /// </summary>
        protected Rect GetFrameRect(Rect areaRect)
        {
            if (areaRect.IsEmpty)
            {
                return areaRect;
            }
            double thickness = CommonDrawData.ActivePen.Thickness;
            return new Rect(areaRect.Left - thickness, areaRect.Top - thickness, areaRect.Width + 2 * thickness, areaRect.Height + 2 * thickness);
        }

        protected static List<Point> GetControlPoints(Rect frame)
        {
            if (frame.IsEmpty)
            {
                return new List<Point>();
            }
            double centerX = (frame.Left + frame.Right) / 2;
            double centerY = (frame.Top + frame.Bottom) / 2;
            return new List<Point>
            {
                new Point(frame.Left, frame.Top),
                new Point(frame.Left, centerY),
                new Point(frame.Left, frame.Bottom),
                new Point(centerX, frame.Bottom),
                new Point(frame.Right, frame.Bottom),
                new Point(frame.Right, centerY),
                new Point(frame.Right, frame.Top),
                new Point(centerX, frame.Top),
            };
        }
    }
}
