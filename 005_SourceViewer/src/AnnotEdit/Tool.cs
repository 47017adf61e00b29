/*
 * Base class for annotation-editing tools. The constructor copies the start and current points,
 * page bounds, page index, zoom and crop offsets from the event arguments, and subclasses override
 * the drawing and saving hooks. Drawing runs as OpenDraw, then DrawRaw with the returned context,
 * then CloseDraw.
 */
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using MiveVo.AnnotEvent;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveVo.AnnotEdit
{
    internal abstract partial class Tool : IDrawVisual
    {
        /// <summary>
        /// OpenDraw returns null while this is unset.
        /// </summary>
        protected DrawingVisual _drawingVisual;

        internal CPDFDocument Document { get; set; }

        protected Point CurrentPoint { get; set; } = new Point(0, 0);

        protected Point StartPoint { get; set; } = new Point(0, 0);

        internal double ZoomFactor { get; set; } = 1;

        internal int CropLeft { get; set; } = 0;

        internal int CropTop { get; set; } = 0;

        /// <summary>
        /// Stays -1 until a subclass assigns an index.
        /// </summary>
        internal int AnnotIndex { set; get; } = -1;

        internal int PageIndex { set; get; } = -1;

        internal Rect PageBound { get; set; } = new Rect();

        internal CPDFPage PageRef { set; get; }

        internal AnnotHandlerEventArgs CreatedArgs { set; get; }

        /// <summary>
        /// Reads the live keyboard state on every access.
        /// </summary>
        internal bool IsCtrlDown { get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); } }

        public Tool(AnnotHandlerEventArgs Args)
        {
            StartPoint = Args.StartPoint;
            CurrentPoint = Args.CurrentPoint;
            PageBound = Args.PageBound;
            PageIndex = Args.PageIndex;
            ZoomFactor = Args.ZoomFactor;
            CropLeft = Args.CropLeft;
            CropTop = Args.CropTop;
        }

        protected virtual void DrawRaw() { }

        /// <summary>
        /// Calls through the interface reach the subclass override and use whatever DrawContext was
        /// stored last.
        /// </summary>
        void IDrawVisual.DrawRaw()
        {
            DrawRaw();
        }

        public virtual void Created() { }

        internal abstract bool SaveInternal();

        /// <summary>
        /// Defaults are: ProcessSave does not save, CanSave reports true, and Pagecrop accepts any
        /// page.
        /// </summary>
        public virtual bool ProcessSave() { return false; }

        public virtual bool CanSave() { return true; }

        internal virtual bool Pagecrop(int pageIndex)
        {
            return true;
        }


        public DrawingContext OpenDraw()
        {
            if (_drawingVisual != null)
                return _drawingVisual.RenderOpen();
            return null;
        }

        /// <summary>
        /// A null context is ignored and DrawContext keeps its previous value.
        /// </summary>
        public void DrawRaw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                return;
            }
            DrawContext = drawingContext;

            DrawRaw();
        }

        public void CloseDraw()
        {
            DrawContext?.Close();
        }

        public virtual void Draw()
        {
        }

        public virtual void DrawActive()
        {
        }
        public virtual void DrawMove()
        {
        }
        public virtual void DrawHover()
        {
        }

        public virtual void DrawActiveMulti()
        {
        }
    }
}
