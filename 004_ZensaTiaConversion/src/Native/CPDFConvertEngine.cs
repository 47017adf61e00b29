/*
 * Declares the native-side types for a conversion: a UTF-8 string callback, enums for OCR
 * language, image resolution, spreadsheet mode and Word layout, and a struct of options passed to
 * native code.
 */
namespace RenvoNor.Native
{
    using RenvoNor.Converter;
    using RenvoNor.Options;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// MarshalAs on the parameter reads a UTF-8 C string and overrides the charset set on the
    /// attribute.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet=CharSet.Auto)]
    internal delegate bool StringCallback([In, MarshalAs(UnmanagedType.LPUTF8Str)] string pStr);

    internal enum OcrLanguage
    {
        UNKNOWN,
        CHINESE,
        CHINESE_TRA,
        ENGLISH,
        KOREAN,
        JAPANESE,
        LATIN
    }

    internal enum ImageDpi
    {
        /// <summary>
        /// The values are positions 0 to 4, not dots per inch: IMG_300 is 2.
        /// </summary>
        IMG_72,
        IMG_144,
        IMG_300,
        IMG_450,
        IMG_600
    }

    internal enum ExcelMode
    {
        OneTableOneSheet,
        PageTablesOneSheet,
        AllPagesTablesSingleSheet,
        PageTablesTextsOneSheet,
        PageTextsOnSheet,
        AllPagesTablesTextsSingleSheet
    }

    internal enum WordLayoutMode
    {
        /// <summary>
        /// The values 1, 3 and 4 differ from the 0, 1 and 2 of LayoutOptions.
        /// </summary>
        FlowMode = 1,
        FlowTableMode = 3,
        BoxMode = 4
    }

    /// <summary>
    /// Field order is the memory order, since C# structs default to sequential layout; each bool
    /// marked I1 takes one byte instead of the four-byte default.
    /// </summary>
    internal struct NativeConvertOptions
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool isOnlyAiTable;
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainImg;
        [MarshalAs(UnmanagedType.I1)]
        public bool isImgsMerge;
        public uint imgDpi;
        public ImgType imgType;
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainAnnot;
        [MarshalAs(UnmanagedType.I1)]
        public bool isAnnotToImg;
        [MarshalAs(UnmanagedType.I1)]
        public bool isPathToImg;
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainEmptyChar;
        public WordLayoutMode wordLayoutMode;
        public ExcelMode excelMode;
        [MarshalAs(UnmanagedType.I1)]
        public bool isSingleSheetOfExcel;
        [MarshalAs(UnmanagedType.I1)]
        public bool isAllowOcr;
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainOcrBg;
        public OcrLanguage ocrLanguage;
        public PageAndNavigationPaneOptions htmlOptions;
        [MarshalAs(UnmanagedType.I1)]
        public bool isCsvMerge;
    }
}
