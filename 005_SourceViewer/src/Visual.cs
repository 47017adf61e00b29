/*
 * Provides the base drawing visual for one PDF annotation on a page, plus the factory that builds
 * the subclass for each annotation type. The constructor copies page index, lock, read-only and
 * visibility from the annotation and sets up the selection frame pen and brushes. Rendering must
 * be bracketed by OpenDraw and CloseDraw, which own the shared DrawContext. Between them, Draw
 * picks the steps by StatueActive: it clips the virtual DrawRaw to PaintOffset, then adds
 * DrawActive or DrawMove unclipped. AddChange forwards undo entries to the parent PagesViewer when
 * the before and after data differ.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;

namespace MiveVo
{
    /// <summary>
    /// Most members are virtual hooks with empty or default bodies, filled in by the per-type
    /// subclasses built in Create.
    /// </summary>
    internal class VisualElement : DrawingVisual
    {
        public int Left;
        public int Top;
        public double CurrentZoom = 1.0;
        internal int AnnotIndex;
        internal int PageIndex;
        public Point RangePoint;
        public RefRect ClientRect;
        public int Rotation;
        public Rect PaintRect;
        public Rect PaintOffset;
        public Rect VisualRect;
        public CPDFAnnotation AnnotCore;
        protected DrawingContext DrawContext; // DrawContext is created when OpenDraw() is called, and closed(disposed) on CloseDraw().
        internal AnnotData RawData = new AnnotData();
        internal bool AnnotLocked, AnnotReadOnly;
        /// <summary>
        /// Starts at -1, the same value the base GetControlPointAtPos returns.
        /// </summary>
        internal int ControlPointIndex = -1;
        internal bool AnnotVisible = true;

        public ActiveStatue StatueActive;
        public SolidColorBrush ActiveBorderBrush;
        public SolidColorBrush ControlPointBrush;
        public Rect AnnotEditRect;
        public System.Windows.Media.Pen ActivePen;
        protected Point OffsetPos;

        public const int ControlPointRadius = 4;
        public const int MinSize = 10;
        /// <summary>
        /// Unlike the neighbouring constants, this is a mutable static, so it is shared by every
        /// instance.
        /// </summary>
        internal static int OutBoundPadding = 6;
        public const int ArrowSize = 20;

        internal VisualElement(CPDFAnnotation annot, int annotIndex)
        {
            AnnotCore = annot;
            // With a null annotation, PageIndex stays 0, lock and read-only stay false, and the
            // element counts as visible.
            if (annot != null)
            {
                PageIndex = annot.Page.PageIndex;
                AnnotLocked = annot.GetIsLocked();
                int annotFlags = annot.GetFlags();
                // The local noView tests the Invisible flag and hidden tests the NoView flag.
                // Either flag, or GetIsHidden, makes the element not visible.
                bool noView = (annotFlags & (int)CPDFAnnotationFlags.CPDFAnnotationFlagInvisible) != 0;
                bool hidden = (annotFlags & (int)CPDFAnnotationFlags.CPDFAnnotationFlagNoView) != 0;
                AnnotVisible = !annot.GetIsHidden() && !noView && !hidden;
                AnnotReadOnly = annot.GetIsReadOnly();
            }
            
            AnnotIndex = annotIndex;
            // Frame pen color for selected state
            ActiveBorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 180, 219));
            // Same colour as ActiveBorderBrush but a separate brush instance, one unit wide.
            ActivePen = new System.Windows.Media.Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 180, 219)), 1);
            ControlPointBrush = System.Windows.Media.Brushes.White;
            // ClientRect starts as a wrapped empty rect until a subclass or caller sets real
            // bounds.
            ClientRect = new RefRect(Rect.Empty);
        }

        public DrawingContext OpenDraw()
        {
            // RenderOpen starts new content for this visual, which replaces the old content once
            // the context is closed. Every call must be paired with CloseDraw.
            DrawContext = this.RenderOpen();
            return DrawContext;
        }

        public virtual void Draw()
        {
            // When the parent is a PagesViewer in form edit mode, the element is drawn even if it
            // is marked not visible.
            bool drawAnnot = AnnotVisible;
            PagesViewer pagesViewer = VisualParent as PagesViewer;
            if (pagesViewer != null && pagesViewer.MouseMode == MouseModes.FormEditTool)
            {
                drawAnnot = true;
            }
            if (drawAnnot)
            {
                RectangleGeometry globalRange = new RectangleGeometry();
                // The clip is PaintOffset after GetDpiUnrelatedRect. Each PushClip is matched by
                // Pop right after DrawRaw, so DrawActive and DrawMove are drawn outside the clip.
                globalRange.Rect = Helpers.GetDpiUnrelatedRect(PaintOffset);
                switch (StatueActive)
                {
                    case ActiveStatue.Actived:
                        DrawContext?.PushClip(globalRange);
                        DrawRaw();
                        DrawContext?.Pop();
                        DrawActive();
                        break;
                    case ActiveStatue.ActiveMove:
                        {
                            DrawContext?.PushClip(globalRange);
                            DrawRaw();
                            DrawContext?.Pop();
                            // A locked element in move state still shows its content but gets no
                            // move feedback.
                            if (!AnnotLocked)
                            {
                                DrawMove();
                            }
                        }
                        break;
                    case ActiveStatue.NoActive:
                        DrawContext?.PushClip(globalRange);
                        DrawRaw();
                        DrawContext?.Pop();
                        break;
                    // Any other status draws nothing. Inside an OpenDraw/CloseDraw pair, that
                    // leaves the visual empty.
                    default:
                        break;
                }               
            }
        }
        protected virtual void DrawActive()
        {
        }
        protected virtual void DrawMove()
        {
        }
        protected virtual void DrawRaw() { }
        /// <summary>
        /// The base saves nothing and reports false, and subclasses override it.
        /// </summary>
        internal virtual bool SaveChangeInternal(double CurrentZoom)
        {
            return false;
        }
        internal virtual void UpdateAnnotRect(Rect updateRect) { }
        internal void AddChange(UndoHistoryItem historyItem)
        {
            PagesViewer pViewer = this.VisualParent as PagesViewer;
            if (pViewer != null)
            {
                // Only edits that actually changed the data are recorded. Without a PagesViewer
                // parent, nothing is recorded at all.
                if(!historyItem.DataPrev.CheckDataEqual(historyItem.DataCurrent))
                {
                    pViewer.UndoManager.AddChange(historyItem);
                }
            }
        }
        internal virtual void UpdateAnnotInternal(AnnotHandlerEventArgs Args) { }
        public virtual void ArrangeZoom(double zoom)
        {
            CurrentZoom = zoom;
        }

        public virtual void HandleAnnotPress(Point ClickPoint) { }
        public virtual void HandleAnnotMove(Point NewOffset) { }
        public virtual int GetControlPointAtPos(Point CursorPoint)
        {
            return -1;
        }
        public virtual AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            return new AnnotHandlerEventArgs();
        }
        public void CloseDraw()
        {
            // Close commits what was drawn. Resetting to null makes a second call do nothing, and
            // makes later null-conditional drawing calls skip.
            if (DrawContext != null)
            {
                DrawContext.Close();
                DrawContext = null;
            }
        }

        public virtual void RemoveClean() { }

        internal virtual Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            return new Dictionary<AnnotAttrib, object>();
        }
        /// <summary>
        /// Chooses the subclass by annotation type. Line annotations split on IsMersured. Polylines
        /// and polygons without it become UnknowAnnot. Movie and screen share one view, and any
        /// type not listed returns null.
        /// </summary>
        public static VisualElement Create(CPDFAnnotation annot, int annotIndex)
        {
            VisualElement visualElement = null;
            switch (annot.Type)
            {
                case C_ANNOTATION_TYPE.C_ANNOTATION_SQUARE:
                    visualElement = new SquareAnnotVisual(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_CIRCLE:
                    visualElement = new CircleAnnotVisual(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_LINE:
                    {
                        CPDFLineAnnotation lineAnnot = annot as CPDFLineAnnotation;
                        if (!lineAnnot.IsMersured())
                        {
                            visualElement = new LineAnnotVisual(annot, annotIndex);
                        }
                        else
                        {
                            visualElement = new LineMeasureAnnot(annot, annotIndex);
                        }
                        break;
                    }
                case C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT:
                    visualElement = new TextHightlightAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE:
                    visualElement = new TextUnderlineAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT:
                    visualElement = new TextStrikeoutAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY:
                    visualElement = new TextSquigglyAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_STAMP:
                    visualElement = new StampAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_INK:
                    visualElement = new FreehandAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET:
                    visualElement = new WidgetView(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_TEXT:
                    visualElement = new StickyNoteAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_FREETEXT:
                    visualElement = new FreeTextAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_LINK:
                    visualElement = new LinkAnnotView(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_SOUND:
                    visualElement = new SoundAnnotView(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_MOVIE:
                case C_ANNOTATION_TYPE.C_ANNOTATION_SCREEN:
                    visualElement = new MovieAnnotView(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_REDACT:
                    visualElement = new RedactionAnnot(annot, annotIndex);
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_POLYLINE:
                    {
                        CPDFPolylineAnnotation polylineAnnot = annot as CPDFPolylineAnnotation;
                        if (polylineAnnot.IsMersured())
                        {
                            visualElement = new PolyLineMeasureAnnot(annot, annotIndex);
                        }
                        else
                        {
                            visualElement = new UnknowAnnot(annot, annotIndex);
                        }
                        break;
                    }                   
                case C_ANNOTATION_TYPE.C_ANNOTATION_POLYGON:
                    {
                        CPDFPolygonAnnotation polylineAnnot = annot as CPDFPolygonAnnotation;
                        if (polylineAnnot.IsMersured())
                        {
                            visualElement = new AnnotView.PolygonMeasureAnnot(annot, annotIndex);
                        }
                        else
                        {
                            visualElement = new UnknowAnnot(annot, annotIndex);
                        }
                        break;
                    }
                case C_ANNOTATION_TYPE.C_ANNOTATION_UNKOWN:
                    visualElement = new UnknowAnnot(annot, annotIndex);
                    break;
                default:
                    break;
            }
            return visualElement;
        }
    }
}
