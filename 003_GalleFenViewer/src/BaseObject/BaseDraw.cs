using System.Windows.Media;
namespace MiveVo.BaseObject
{
    /// <summary>
    /// Be able to draw base classes
    /// </summary>
    public class BaseDraw:DrawingVisual
    {
        DrawingContext DrawDC { get; set; }
        internal DrawingVisual CacheVisual { get; private set; } = new DrawingVisual();
        /// <summary>
        /// A value of -1 means no resource index has been assigned.
        /// </summary>
        private int ResourceObjcetIndex = -1;
        protected BaseDraw()
        {
            ResourceObjcetIndex = -1;
        }
        /// <summary>
        /// Stores the caller's counter and then advances it. A counter starting at 0 hands out 0,
        /// 1, 2 on successive calls.
        /// </summary>
        public void SetResIndex(ref int index)
        {
            ResourceObjcetIndex = index;
            index += 1;
        }
        public int GetResIndex()
        {
            return ResourceObjcetIndex;
        }
        /// <summary>
        /// DrawVisual Drawing is open
        /// </summary>
        protected DrawingContext Open()
        {
            DrawDC = RenderOpen();
            return DrawDC;
        }
        /// <summary>
        /// Drawintvisual Drawing has been completed
        /// </summary>
        protected void Present()
        {
            // Closing the context commits the drawn content to the visual. The null check lets
            // Present run even without a prior Open.
            DrawDC?.Close();
            DrawDC = null;
        }

        /// <summary>
        /// Rendering function
        /// </summary>
        public virtual void Draw()
        {
        }
    }
}
