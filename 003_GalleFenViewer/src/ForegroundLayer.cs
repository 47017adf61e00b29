/*
 * Event data for wheel zooming: a zoom flag and a behavior code, -1 by default.
 */
using System;
namespace MiveVo
{
    public class MouseWheelZoomArgs:EventArgs
    {
        public bool IsZoom { get; set; } = false;
        public int WheelBehavior { get; set; } = -1;
    }
}
