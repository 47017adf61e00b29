/*
 * A layer that differs from its base only by marking its type as customize.
 */
using MiveVo.Layer;

namespace GalleFen.Viewer.Layer
{
    public class CustomizeLayer : BaseLayer
    {
        public CustomizeLayer() : base()
        {
            CurrentType = LayerType.kCustomize;
        }
    }
}
