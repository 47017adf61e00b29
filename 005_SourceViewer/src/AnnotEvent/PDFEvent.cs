/*
 * Enumerations for annotation events: which annotation or tool an argument describes, link target
 * kinds, text stamp shapes and colours, and stamp categories.
 */
using GalleFen.PDFPage;
using MiveVo.AnnotEdit;
using System.Windows;

namespace MiveVo.AnnotEvent
{
    public enum AnnotArgsType
    {
        AnnotNone,
        AnnotSquare,
        AnnotCircle,
        AnnotSticky,
        AnnotLine,
        AnnotFreehand,
        AnnotErase,
        AnnotFreeText,
        AnnotStamp,
        AnnotHighlight,
        AnnotUnderline,
        AnnotStrikeout,
        AnnotSquiggly,
        AnnotLink,
        AnnotSelectTool,
        SnapshotTool,
        SnapshotWithEditTool,
        WidgetViewForm,
        AnnotSound,
        AnnotRedaction,
        LineMeasure,
        PolyLineMeasure,
        PolygonMeasure
    }

    public enum LINK_TYPE
    {
        /// <summary>
        /// Numbered from zero, so GOTO is 0, URI is 1 and UNKNOWN is 2.
        /// </summary>
        GOTO = 0,
        URI,
        UNKNOWN
    }

    public enum TextStampSharp
    {
        /// <summary>
        /// TEXTSTAMP_NONE takes 3, after the three shapes.
        /// </summary>
        TEXTSTAMP_RECT = 0,
        TEXTSTAMP_LEFT_TRIANGLE,
        TEXTSTAMP_RIGHT_TRIANGLE,
        TEXTSTAMP_NONE
    }

    public enum TextStampColor
    {
        TEXTSTAMP_WHITE = 0,
        TEXTSTAMP_RED,
        TEXTSTAMP_GREEN,
        TEXTSTAMP_BLUE
    }

    /// <summary>
    /// The enum stamp type.
    /// </summary>
    public enum StampType
    {
        UNKNOWN_STAMP,
        STANDARD_STAMP,
        IMAGE_STAMP,
        TEXT_STAMP
    }

}
