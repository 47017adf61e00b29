/*
 * Wraps a WidgetAttribEvent in command args; construction only runs the base constructor.
 */
using System.Windows;
using System.Windows.Ink;

namespace MiveVo.AnnotEvent
{
    public class WidgetViewCommandArgs : AnnotCommandArgs
    {
        public WidgetAttribEvent AnnotEvent;

        public WidgetViewCommandArgs()
            : base()
        { }

    }
}
