/*
 * Declares the annotation flag bits and the small enums for line ends, border styles, text
 * alignment, appearance states and free-text intents.
 */
using GalleFen.NativeMethod;
using GalleFen.Utils;
using System.Windows;
using System.Windows.Media.Media3D;

namespace GalleFen.PDFAnnotation
{
    public enum CPDFAnnotationFlags
    {
        /// <summary>
        /// Each flag is a single bit, so flags combine with |; for example Print | ReadOnly is 4 |
        /// 64 = 68, and one flag is tested with &amp;.
        /// </summary>
        CPDFAnnotationFlagInvisible = 1 << 0, // 0000 0001 //设置为不可见
        CPDFAnnotationFlagHidden = 1 << 1, // 0000 0010 //隐藏批注，当批注状态设置此标志后不能编辑批注内容
        CPDFAnnotationFlagPrint = 1 << 2, // 0000 0100 //批注可以进行打印
        CPDFAnnotationFlagNoZoom = 1 << 3, // 0000 1000 //用来限定批注不能进行缩放
        CPDFAnnotationFlagNoRotate = 1 << 4, // 0001 0000 //用来限定批注不能进行旋转
        CPDFAnnotationFlagNoView = 1 << 5, // 0010 0000 //设置为不可视
        CPDFAnnotationFlagReadOnly = 1 << 6, // 0100 0000 //不可修改批注属性和内容
        CPDFAnnotationFlagLocked = 1 << 7, // 1000 0000 //不可进行删除和编辑属性
        CPDFAnnotationFlagToggleNoView = 1 << 8, // 0001 0000 0000 //设置为隐藏批注或者是显示批注
        CPDFAnnotationFlagLockedContents = 1 << 9 // 0010 0000 0000 //不可修改批注内容
    };

    public enum C_LINE_TYPE
    {
        /// <summary>
        /// UNKNOWN is -1, so LINETYPE_NONE starts the implicit numbering at 0 and SLASH ends at 9.
        /// </summary>
        LINETYPE_UNKNOWN = -1,
        LINETYPE_NONE,
        LINETYPE_ARROW,
        LINETYPE_CLOSEDARROW,
        LINETYPE_SQUARE,
        LINETYPE_CIRCLE,
        LINETYPE_DIAMOND,
        LINETYPE_BUTT,
        LINETYPE_ROPENARROW,
        LINETYPE_RCLOSEDARROW,
        LINETYPE_SLASH
    }
    public enum C_BORDER_STYLE
    {
        BS_SOLID,
        BS_DASHDED,
        BS_BEVELED,
        BS_INSET,
        BS_UNDERLINE
    };
    public enum C_TEXT_ALIGNMENT
    {
        /// <summary>
        /// Same pattern: -1 for unknown, then LEFT 0, CENTER 1 and RIGHT 2.
        /// </summary>
        ALIGNMENT_UNKNOW = -1,
        ALIGNMENT_LEFT,
        ALIGNMENT_CENTER,
        ALIGNMENT_RIGHT
    }

    public enum CPDFAppearanceType
    {
        Normal = 0,
        Rollover,
        Down
    }




    /// <summary>
    /// Declared without an access modifier, so it is internal; FREETEXT_INTENSION_UNKNOWN is -1 and
    /// the three intents are 0 to 2.
    /// </summary>
    enum C_TEXT_INTENSION
    { 
        FREETEXT_INTENSION_UNKNOWN = -1,
        INTENSION_FREETEXT,
        INTENSION_FREETEXTCALLOUT,
        INTENSION_FREETEXTTYPEWRITER
    };


}
