using MiveVo.BaseObject;
namespace MiveVo.Layer
{
    /// <summary>
    /// Base layer data carrier
    /// </summary>
    public class BaseLayer : BaseDraw
    {
        /// <summary>
        /// Each subclass constructor sets this; a layer that does not set it stays kUnknown.
        /// </summary>
        public LayerType CurrentType { get; protected set; }

        protected BaseLayer()
        {
            CurrentType = LayerType.kUnknown;
        }
    }
}
