/*
 * Base visual for annotation tools: holds the args, target document, page geometry and zoom that
 * subclasses read, and defines the draw and save hooks they override. Draw opens a render context,
 * lets the subclass size and paint itself, then closes the context. Saving goes through
 * ProcessSave, SaveInternal and GetAnnotEventArgs, which in this class return false or null.
 */
using GalleFen.Import;
using GalleFen.PDFDocument;
using MiveVo.AnnotEvent;
using System;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    // Single tool
    class Tool : DrawingVisual
    {
        /// <summary>
        /// Only set between OpenDraw and CloseDraw, so it is null outside a Draw call; subclasses
        /// can use it from CalcVisualBound and DrawRaw.
        /// </summary>
        protected DrawingContext DrawContext;

        public AnnotHandlerEventArgs AnnotArgs;
        protected AnnotHandlerEventArgs CreatedArgs;

      
        public int PageIndex = 0;//current tool's page index
        public Rect PageBound;
        public Point StartPoint;
        public Point CurrentPoint;
        public CPDFDocument Document;
        public int CropLeft = 0;
        public int CropTop = 0;
        //Arrow length, width constant
        internal const int ArrowSize = 12;
        internal Rect ClientRect;
        public double ZoomFactor = 1;
        
        /// <summary>
        /// -1 means no annotation has been saved; the markup creators set it to the new
        /// annotation's index.
        /// </summary>
        internal int AnnotIndex = -1; //Annotation order in document
        public Tool(AnnotHandlerEventArgs Args)
        {
            AnnotArgs = Args;
        }

        //open tool visual's drawing
        private DrawingContext OpenDraw()
        {
            DrawContext = RenderOpen();
            return DrawContext;
        }

        //Entrance to tool drawing 
        public void Draw()
        {
            // RenderOpen replaces whatever this visual drew before, and the new drawing shows only
            // once the context is closed.
            OpenDraw();

            CalcVisualBound();

            DrawRaw();

            CloseDraw();
        }

        protected virtual void DrawRaw()
        {

        }

        protected virtual void CalcVisualBound()
        {

        }

        public virtual void ProcessDrawFinish()
        {

        }

        public virtual bool CanSave()
        {
            return true;
        }

        /// <summary>
        /// The base versions report failure, so a tool that does not override them never writes to
        /// the document.
        /// </summary>
        public virtual bool ProcessSave()
        {
            return false;
        }

        public virtual bool ProcessSave(int saveWidth, int saveHeight)
        {          
            return false;
        }

        internal virtual bool SaveInternal()
        {
            return false;
        }

        public virtual Object GetAnnotEventArgs()
        {
            return null;
        }

        //close tool visual's drawing
        private void CloseDraw()
        {          
            // The null check makes closing a no-op when no context is open.
            if (DrawContext != null)
            {
                DrawContext.Close();
                DrawContext = null;
            }
        }

        //create annot will call the method，different tool create annot is different.
        public virtual void Created()
        {

        }

    }
}
