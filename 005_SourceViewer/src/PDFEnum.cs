/*
 * Viewer-wide enumerations: colour draw modes, page layout, rotation, form field visibility, fit
 * and range modes, split direction, annotation activity states, caret moves, undo action kinds,
 * colour spaces, alignment, clipboard commands, editable annotation attributes and hit-test
 * targets. A second namespace holds command ids, mouse modes and cursor types.
 */
using GalleFen.PDFAnnotation;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// The enum menger draw mode.
    /// </summary>
    public enum DrawModes
    {
        Draw_Mode_Normal = 0,
        Draw_Mode_Soft,
        Draw_Mode_Dark,
        Draw_Mode_Green,
        Draw_Mode_Custom,
    };

    public enum ViewMode//控制器的显示模式
    {
        /// <summary>
        /// Starts at 1, not 0, so Single is 1 and BookContinuous is 6.
        /// </summary>
        Single = 1,
        SingleContinuous,
        Double,
        DoubleContinuous,
        Book,
        BookContinuous,
    }

    public enum PageRotate
    {
        Normal = 0,
        Rotate90,
        Rotate180,
        Rotate270,
    }

    public enum FormField
    {
        /// <summary>
        /// Explicit values 0 to 3 pair visibility with print behaviour.
        /// </summary>
        Visible = 0,
        Hidden = 1,
        VisibleNoPrint = 2,
        HiddenPrintable = 3,
    }

    public enum FitMode
    {
        FitWidth = 0,
        FitHeight = 1,
        FitSize = 2,
        FitFree = 3,
    };

    internal enum RangeMode
    {
        FixSize = 0,
        FullPage = 1,
        FullView = 2,
    };

    public enum SplitMode
    {
        Horizontal = 0,
        Vertical = 1,
        None = 2
    }

    internal enum ActiveStatue
    {
        /// <summary>
        /// Numbered from 0 in the declared order, from inactive to multi-selection.
        /// </summary>
        NoActive,
        Actived,
        ActiveMove,
        Move,
        Hover,
        ActivedMulti
    };

    public enum CEditingLocation
    {
        /// <summary>
        /// Only the first member uses the CEditingLocation prefix; the rest use CEditingLoadType.
        /// Values run from 0 to 9.
        /// </summary>
        CEditingLocationLineBegin = 0,
        CEditingLoadTypeLineEnd,
        CEditingLoadTypeSectionBegin,
        CEditingLoadTypeSectionEnd,
        CEditingLoadTypePreWord,
        CEditingLoadTypeNextWord,
        CEditingLoadTypePreCharPlace,
        CEditingLoadTypeNextCharPlace,
        CEditingLoadTypeUpCharPlace,
        CEditingLoadTypeDownCharPlace
    }

    public enum ActionType
    {
        /// <summary>
        /// Values 0 to 3 in the order written.
        /// </summary>
        Add, Del, Modify, TextEdit
    };
    public enum DeviceColorSpace
    {
        DeviceRGB,
        DeviceGray
    }

    public enum AlignModes
    {
        AlignNone,
        AlignLeft,
        AlignVerticalCenter,
        AlignRight,
        AlignTop,
        AlignHorizonCenter,
        AlignBottom,
        DistributeVertical,
        DistributeHorizontal
    }

    public enum CommandType
    {
        Copy,
        Cut,
        Paste,
        Delete,
        SelectAll,
        Context
    }

    /// <summary>
    /// Members are numbered from 0 in declaration order, so inserting one shifts the numbers of
    /// every member after it.
    /// </summary>
    public enum AnnotAttrib
    {
        LineStyle,
        LineStart,
        LineEnd,
        Thickness,
        FillColor,
        Color,
        Transparency,
        FontSize,
        FontColor,
        FontName,
        IsItalic,
        IsBold,
        TextAlign,
        LinkType,
        LinkDestIndx,
        LinkUri,
        Text,
        NoteText,
        FieldName,
        CheckStyle,
        IsMutilLine,
        IsPassword,
        ListOptions,
        FormAction,
        DefaultChoice,
        Locked,
        ReadOnly,
        FormField,
        IsChecked,
        Author,
        LeadLength,
        LeadOffset,
        LeadExtension
    }

    public enum TargetType
    {
        None,
        Annot,
        TextEdit,
        SnapshotTool,
        WidgetView,
        ImageSelection,
    }
}

namespace MiveVo.PdfViewer
{
    internal enum CustomCommandId
    {
        PasteMatchStyle = 0
    }

    public enum MouseModes
    {
        /// <summary>
        /// Default is 0, and the rest follow in order up to PDFCompare at 7.
        /// </summary>
        Default = 0,
        Viewer,
        SelectTextTool,
        FormEditTool,
        PanTool,
        AnnotCreate,
        PDFEdit,
        PDFCompare
    }

    /// <summary>
    /// Window combobox or mouse panel cursor style enum type.
    /// </summary>
    internal enum CursorTypes
    {
        /// <summary>
        /// Cursor kinds are numbered from 0 in declaration order.
        /// </summary>
        Arrow,
        NESW,
        NWSE,
        NS,
        WE,
        VBeam,
        HBeam,
        Hand,
        PanTool,
        PanTool2,
        AnnotEdit,
        SizeAll,
    };
}
