/*
 * Enumerates annotation review states, annotation subtypes, media source kinds, stamp kinds, and
 * text-stamp colors and shapes.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using GalleFen.Tool;
using GalleFen.Utils;
using System.Collections.Concurrent;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Internal, unlike the other enums here; its values run from 0 (MARKED) to 7 (ERROR) in
    /// declaration order.
    /// </summary>
    internal enum CPDFAnnotationState
    {
        C_ANNOTATION_MARKED,
        C_ANNOTATION_UNMARKED,
        C_ANNOTATION_ACCEPTED,
        C_ANNOTATION_REJECTED,
        C_ANNOTATION_CANCELLED,
        C_ANNOTATION_COMPLETED,
        C_ANNOTATION_NONE,
        C_ANNOTATION_ERROR
    };
    /// <summary>
    /// Values after UNKOWN are implicit, so TEXT is 1 and each later member is one more (WIDGET is
    /// 20, INTERCHANGE is 28). Inserting a member renumbers every member after it and breaks any
    /// stored value.
    /// </summary>
    public enum C_ANNOTATION_TYPE
    {
        C_ANNOTATION_NONE = -1,
        C_ANNOTATION_UNKOWN = 0,
        C_ANNOTATION_TEXT,
        C_ANNOTATION_LINK,
        C_ANNOTATION_FREETEXT,
        C_ANNOTATION_LINE,
        C_ANNOTATION_SQUARE,
        C_ANNOTATION_CIRCLE,
        C_ANNOTATION_POLYGON,
        C_ANNOTATION_POLYLINE,
        C_ANNOTATION_HIGHLIGHT,
        C_ANNOTATION_UNDERLINE,
        C_ANNOTATION_SQUIGGLY,
        C_ANNOTATION_STRIKEOUT,
        C_ANNOTATION_STAMP,
        C_ANNOTATION_CARET,
        C_ANNOTATION_INK,
        C_ANNOTATION_POPUP,
        C_ANNOTATION_FILEATTACHMENT,  
        C_ANNOTATION_SOUND,
        C_ANNOTATION_MOVIE,
        C_ANNOTATION_WIDGET,
        C_ANNOTATION_SCREEN,
        C_ANNOTATION_PRINTERMARK,
        C_ANNOTATION_TRAPNET,
        C_ANNOTATION_WATERMARK,
        C_ANNOTATION_3D,
        C_ANNOTATION_RICHMEDIA,
        C_ANNOTATION_REDACT,
        C_ANNOTATION_INTERCHANGE,
    }
    public enum C_MEDIASOURCE_TYPE
    {
        MEDIA_SRC_TYPE_UNKNOWN,
        MEDIA_SRC_TYPE_URL,
        MEDIA_SRC_TYPE_STREAM
    };
    /// <summary>
    /// UNKNOWN_STAMP is 0, so a default C_STAMP_TYPE reads as unknown.
    /// </summary>
    public enum C_STAMP_TYPE
    {
        UNKNOWN_STAMP,
        STANDARD_STAMP,
        IMAGE_STAMP,
        TEXT_STAMP
    };

    public enum C_TEXTSTAMP_COLOR
    {
        TEXTSTAMP_WHITE,
        TEXTSTAMP_RED,
        TEXTSTAMP_GREEN,
        TEXTSTAMP_BLUE
    }
    /// <summary>
    /// TEXTSTAMP_NONE is the last member, with value 3, not 0.
    /// </summary>
    public enum C_TEXTSTAMP_SHAPE
    {
        TEXTSTAMP_RECT,
        TEXTSTAMP_LEFT_TRIANGLE,
        TEXTSTAMP_RIGHT_TRIANGLE,
        TEXTSTAMP_NONE
    }
}
