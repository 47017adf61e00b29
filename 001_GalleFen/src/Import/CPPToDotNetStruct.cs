/*
 * Declares the managed copies of the native engine's structs, callback delegates and small
 * geometry types that cross the P/Invoke boundary. Each struct is laid out sequentially, so field
 * order and field types must match the native declarations exactly; reordering one field shifts
 * every field after it. String fields in CharSet.Unicode structs marshal as UTF-16 pointers, while
 * IntPtr fields hand raw native pointers to whatever code reads the struct. The delegates are
 * declared Cdecl so they can be handed to the engine as function pointers.
 */
using System;
using System.Runtime.InteropServices;
using GalleFen.Utils; 
using GalleFen.Compare;
using System.Resources;
using GalleFen.PDFAnnotation;
using System.Collections.Concurrent;
using GalleFen.DigitalSign;

namespace GalleFen.Import
{
    /// <summary>
    /// No StructLayout attribute is needed here because C# structs are sequential by default; Title
    /// and Date arrive as raw pointers that the receiver must read through Marshal itself.
    /// </summary>
    internal struct Bookmark_Cpp
    {
        public int PageIndex;
        public IntPtr Title;
        public IntPtr Date;
    }
    /// <summary>
    /// Both strings marshal as UTF-16, and the color travels as three separate floats rather than
    /// one packed value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct C_CTTextData
    {
        public string text;
        public string fontName;
        public float fontSize;
        public float fontColorR;
        public float fontColorG;
        public float fontColorB;
    }

    /// <summary>
    /// Flat form of one compare result: each side's rectangle is four float edges, where the public
    /// CPDFCompareResult holds a System.Windows.Rect per side.
    /// </summary>
    internal struct C_CompareResult
    {
        public CPDFCompareResultType type;
        public int oldPageIndex;
        public int newPageIndex;
        public float oldLeft;
        public float oldTop;
        public float oldRight;
        public float oldBottom;
        public float newLeft;
        public float newTop;
        public float newRight;
        public float newBottom;
    }
    public enum C_Scale_Type
    {
        fitXY,
        fitCenter,
        fitStart,
        fitEnd,
        center,
        centerCrop,
        centerInside,
        matrix
    };
    /// <summary>
    /// Receives DiffInfo_Cpp by value, so its info string is marshaled from a UTF-16 pointer on
    /// every call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DiffInfoCallback(DiffInfo_Cpp info);
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DiffInfo_Cpp
    {
        public CPDFModifyType type;
        public int pageindex;
        public int annot_subtype;
        public int annot_formtype;
        public string info;
    }
    internal struct EditCharPlace_Cpp
    {
        public int section_index;
        public int line_index;
        public int run_index;
        public int char_index;
    }
    /// <summary>
    /// Eight raw function-pointer slots; with a sequential layout each callback is found by its
    /// position, so the slots must not be reordered.
    /// </summary>
    internal struct EditPage_Callback
    {
        public IntPtr ReplaceFontPtr;
        public IntPtr UndoRedoCallbackPtr;
        public IntPtr GetSysFontNamePtr;
        public IntPtr GetSysFontDataPtr;
        public IntPtr FontNameGetSysFontDataPtr;
        public IntPtr DeleteFontDataPtr;
        public IntPtr UpdateUICallbackPtr;
        public IntPtr FindTextCallbackPtr;
    }
    /// <summary>
    /// The name is a raw pointer, and its length travels separately in fieldNameLen.
    /// </summary>
    internal struct Field_Cpp
    {
        public IntPtr fieldName;
        public int fieldNameLen;
    }
    /// <summary>
    /// One 16-bit value per module, in the same order as sub-types 1 to 9 in MoudleType, from
    /// viewer to signature.
    /// </summary>
    internal struct LicensePermission_Cpp { 
        public UInt16 viewer;
        public UInt16 annotation;
        public UInt16 form;
        public UInt16 editor;
        public UInt16 security;
        public UInt16 edit;
        public UInt16 conversion;
        public UInt16 compare;
        public UInt16 signature;
    }

    /// <summary>
    /// Without a MarshalAs attribute each bool field marshals as a 4-byte Win32 BOOL, and the
    /// native layout has to use the same size.
    /// </summary>
    internal struct Permission_Cpp
    {
        public bool allowsPrinting;
        public bool allowsHighQualityPrinting;
        public bool allowsCopying;
        public bool allowsDocumentChanges;
        public bool allowsDocumentAssembly;
        public bool allowsCommenting;
        public bool allowsFormFieldEntry;
    }
    /// <summary>
    /// CPoint and CRect hold only floats, so these callbacks receive them by value without any
    /// conversion.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void PointsCallback(CPoint point);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void PtrCallback(IntPtr ptr);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void RectCallback(CRect rect);

    /// <summary>
    /// Every certificate field is a raw native pointer; the struct itself says nothing about how
    /// the text is encoded.
    /// </summary>
    internal struct SigCertInfo_Cpp
    {
        public IntPtr ver;
        public IntPtr sn;
        public IntPtr issuer;
        public IntPtr subjectName;
        public IntPtr validDate_begin;
        public IntPtr validDate_end;
        public IntPtr public_key;
    }

    /// <summary>
    /// Mixes marshaled strings, raw pixel pointers with their width and height, and 4-byte BOOL
    /// flags; content and text colors are separate RGB floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SigConfig_Cpp
    {
        public string content;
        public bool isDrawOnlyContent;
        public bool isDrawLogo;
        public bool isContentAlignLeft;
        public string text;
        public IntPtr logoData;
        public int logoWidth;
        public int logoHeight;
        public IntPtr imageData;
        public int imageWidth;
        public int imageHeight;
        public float contentColorR;
        public float contentColorG;
        public float contentColorB;
        public float textColorR;
        public float textColorG;
        public float textColorB;
    }
    /// <summary>
    /// MarshalAs LPUTF8Str overrides CharSet.Auto for these parameters, so key and value are read
    /// as UTF-8 and converted to .NET strings.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
    internal delegate void StringMapCallback([MarshalAs(UnmanagedType.LPUTF8Str)] String key, [MarshalAs(UnmanagedType.LPUTF8Str)] String value);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
    internal delegate void StringValueCallback([MarshalAs(UnmanagedType.LPUTF8Str)] String  text);
    /// <summary>
    /// Hands back the callback-block pointer together with the index of the page to update.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void UpdateUICallback(IntPtr editPageCallbackPtr,int pageIndex);
    internal struct WidgetItem_Cpp
    {
        public IntPtr values;
        public IntPtr strings;
    }
}

namespace GalleFen.Import
{
    /// <summary>
    /// A rectangle in page space, passed to and from the engine by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRect
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public CRect(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// Math.Abs makes the width independent of edge order: left 10 and right 110 give 100, and
        /// so do left 110 and right 10.
        /// </summary>
        public float width()
        {
            return Math.Abs(right - left);
        }

        /// <summary>
        /// Height works the same way: top 700 and bottom 650 give 50, whichever way the y axis
        /// runs.
        /// </summary>
        public float height()
        {
            return Math.Abs(bottom - top);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CPoint
    {
        public float x;
        public float y;

        public CPoint(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CSize
    {
        public float width;
        public float height;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CRange
    {
        public int location;
        public int length;
    }

    /// <summary>
    /// Declared as a class with explicit sequential layout, so passing it to a native method sends
    /// a pointer to these fields; m_GetBlock and m_Param are raw pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class FPDF_FILEACCESS
    {
        public uint m_FileLen;
        public IntPtr m_GetBlock;
        public IntPtr m_Param;
    }

    /// <summary>
    /// Also a formatted class, so it too reaches native code as a pointer to its two fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class FPDF_FILEWRITE
    {
        public int version;
        public IntPtr WriteBlock;
    }
}

namespace GalleFen.Utils
{
}
