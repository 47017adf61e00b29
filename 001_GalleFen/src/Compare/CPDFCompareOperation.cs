using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Windows;
namespace GalleFen.Compare
{
    /// <summary>
    /// Operation type on file content (text/image)
    /// </summary>
    public enum CPDFCompareResultType
    {
        /// <summary>
        /// The document objects differ in some way other than in their size.
        /// </summary>
        CPDFCompareResultTypeNone = 0,
        /// <summary>
        /// Delete old objects from the original document that are not in the new document
        /// </summary>
        CPDFCompareResultTypeDelete,
        /// <summary>
        /// Insert a new object into the original document
        /// </summary>
        CPDFCompareResultTypeInsert,
        /// <summary>
        /// Replace the old object in the original document with a new object
        /// </summary>
        CPDFCompareResultTypeReplace,
        /// <summary>
        /// Change the properties of an object in the original document
        /// </summary>
        CPDFCompareResultTypeChange,
    }
    /// <summary>
    /// Comparison result model
    /// </summary>
    public struct CPDFCompareResult
    {
        /// <summary>
        /// Operation type on file content (text/image)
        /// </summary>
        public CPDFCompareResultType Type;
        /// <summary>
        /// Original file page number
        /// </summary>
        public int OldPageIndex;
        /// <summary>
        /// New File Page Number
        /// </summary>
        public int NewPageIndex;
        /// <summary>
        /// Rectangles in the original file
        /// </summary>
        public Rect OldRect;
        /// <summary>
        /// Rectangles in new file
        /// </summary>
        public Rect NewRect;
    }
    /// <summary>
    /// Comparison options
    /// </summary>
    public enum CPDFCompareType
    {
        /// <summary>
        /// Compare TextOnly 
        /// </summary>
        CPDFCompareTypeText,
        /// <summary>
        /// Compare ImageOnly
        /// </summary>
        CPDFCompareTypeImage,
        /// <summary>
        /// Compare  TextAndImage
        /// </summary>
        CPDFCompareTypeAll
    }

    /// <summary>
    /// Blend mode in compare
    /// </summary>
    public enum CPDFBlendMode
    {
        /// <summary>
        /// Members have no explicit values, so they count up from zero in the order listed: Normal
        /// is 0 and Luminosity is 15. Inserting or reordering a member changes the number of every
        /// member after it.
        /// </summary>
        CPDFBlendModeNormal,
        CPDFBlendModeMultiply,
        CPDFBlendModeScreen,
        CPDFBlendModeOverlay,
        CPDFBlendModeDarken,
        CPDFBlendModeLighten,
        CPDFBlendModeColorDodge,
        CPDFBlendModeColorBurn,
        CPDFBlendModeHardLight,
        CPDFBlendModeSoftLight,
        CPDFBlendModeDifference,
        CPDFBlendModeExclusion,
        CPDFBlendModeHue,
        CPDFBlendModeSaturation,
        CPDFBlendModeColor,
        CPDFBlendModeLuminosity,
        /// <summary>
        /// This is an alias with the same value as Luminosity (15), not a sixteenth mode. It marks
        /// the highest member, so a loop or range check up to it covers every mode. A mode added
        /// after Luminosity needs this alias moved to it.
        /// </summary>
        CPDFBlendModeLast = CPDFBlendModeLuminosity
    }
}
