/*
 * Adds nothing to DrawingVisual; it serves only as a separate type.
 */
using System.Windows;
using System.Windows.Media;

namespace MiveVo.AnnotView
{
    internal class MultiActiveVisual : DrawingVisual
    {
        public MultiActiveVisual() : base()
        {
        }
    }
}
