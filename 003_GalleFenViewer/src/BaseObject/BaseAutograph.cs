/*
 * Base for drawable annotations: it holds the AnnotData record and the index the owning layer
 * assigns, and hit-tests points against its own drawn content. SetAnnotPoint moves the record's
 * paint rectangle, and subclasses may override the rest.
 */
using GalleFen.PDFAnnotation;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
namespace MiveVo.BaseObject
{
    public class BaseAnnot : BaseDraw
    {
        internal AnnotData annotData;
        internal int annotIndex;
        public AnnotType CurrentType { get; protected set; }
        internal BaseAnnot()
        {
            CurrentType = AnnotType.kUnknown;
            // -1 marks an object that no layer has indexed yet.
            annotIndex = -1;
        }
        internal bool AnnotHitTest(Point point)
        {
            Debug.Assert(annotData != null);
            // Tests the point against what this visual and its children have drawn, so an
            // annotation that has drawn nothing is never hit.
            HitTestResult hitTest = VisualTreeHelper.HitTest(this, point);
            if (hitTest != null)
            {
                return true;
            }

            return false;
        }
        internal virtual void UpdataAnnotData(AnnotData data)
        {
            annotData = data;
        }

        /// <summary>
        /// The point is an offset added to X and Y: a PaintRect at (10,10) moved by (5,-3) ends at
        /// (15,7).
        /// </summary>
        public virtual void SetAnnotPoint(Point point)
        {
            Debug.Assert(annotData != null);
            annotData.PaintRect.X += point.X;
            annotData.PaintRect.Y += point.Y;
        }
        public virtual void SetAnnotSize(Rect rect)
        {
        }
        public virtual AnnotData GetAnnotData()
        {
            return annotData;
        }
        public virtual void SetAnnotIndex(int index)
        {
            annotIndex = index;
        }
        public virtual int GetAnnotIndex()
        {
            return annotIndex;
        }
    }
}
