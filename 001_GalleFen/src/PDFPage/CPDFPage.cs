/*
 * Wraps one native page handle from a CPDFDocument and routes page work through CPDFNative:
 * rendering into caller buffers, text and edit helpers, crop and box bounds, redaction, and
 * creating or listing annotations and form widgets. The constructor opens the handle either parsed
 * or unparsed, and ParsePage can finish parsing later; ApplyRedaction and ErasureRedaction parse
 * the page themselves before they run. The text page, edit page, image selection, annotation list
 * and crop bounds are cached on the instance and reused until they are replaced. ReleasePage frees
 * the cached helpers and annotations before it clears the native page, and after that IsValid is
 * false.
 */
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFDocument;
using System;
using System.Collections.Generic;
using System.Windows;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using System.Diagnostics;

namespace GalleFen.PDFPage
{
    /// <summary>
    /// Page
    /// </summary>
    public class CPDFPage
    {
        /// <summary>
        /// cpdfDocument
        /// </summary>
        private CPDFDocument cpdfDocument;

        /// <summary>
        /// cropBounds
        /// </summary>
        private Rect cropBounds;

        /// <summary>
        /// textPage
        /// </summary>
        private CPDFTextPage textPage;

        /// <summary>
        /// editPage
        /// </summary>
        private CPDFEditPage editPage;

        /// <summary>
        /// imgSelection
        /// </summary>
        private CPDFImgSelection imgSelection;

        /// <summary>
        /// Gets Page pointer
        /// </summary>
        internal IntPtr PagePtr { get; private set; }
        /// <summary>
        /// Rotation is read from the native page in the constructor and kept in the range 0 to 3,
        /// with any other native value stored as 0. Setting this auto-property from inside the
        /// assembly changes only the managed value and makes no native call.
        /// </summary>
        public int Rotation { get; internal set; }
        internal CRect Bounds { get; private set; }

        /// <summary>
        /// Gets the page number of the page in the document
        /// </summary>
        public int PageIndex { get; private set; } = 0;

        /// <summary>
        /// Determine if the page has been parsed
        /// </summary>
        internal bool IsParsed { get; private set; }

        /// <summary>
        /// Gets page size
        /// </summary>
        public Size PageSize { get; private set; } = new Size(0, 0);

        /// <summary>
        /// Cache of wrappers built by GetAnnotations, one per native annotation that InitAnnot
        /// opened. Callers get this same list instance, so when ReleaseAllAnnotations clears it,
        /// any list a caller still holds is emptied too.
        /// </summary>
        private List<CPDFAnnotation> annotList = null;

        /// <summary>
        /// Constructor instantiates CPDFPage
        /// </summary>
        /// <param name="document">CPDFDocument</param>
        /// <param name="pageIndex">Page number</param>
        /// <param name="isNeedParse">Whether parsing or not</param>
        internal CPDFPage(CPDFDocument document, int pageIndex, bool isNeedParse)
        {
            cpdfDocument = document;
            PageIndex = pageIndex;
            // With isNeedParse false the handle is opened unparsed, and IsParsed stays false until
            // ParsePage, ApplyRedaction or ErasureRedaction parses it.
            if (isNeedParse)
            {
                PagePtr = CPDFNative.InitPage(cpdfDocument.DocumentPtr, pageIndex);
                IsParsed = true;
            }
            else
            {
                PagePtr = CPDFNative.InitPageWithoutParse(cpdfDocument.DocumentPtr, pageIndex);
                IsParsed = false;
            }
            Rotation = CPDFNative.GetPageRotation(PagePtr);
            // Out-of-range rotations are normalized: a native value of 4 or -1 becomes 0, while 0,
            // 1, 2 and 3 are kept as they are.
            if (Rotation < 0 || Rotation > 3)
                Rotation = 0;
            // The size comes from the document by page index, not from the page handle; CropPage
            // later replaces it with the size read from the native page after a box changes.
            PageSize = cpdfDocument.GetPageSize(pageIndex);

            // Rect.Empty marks the crop bounds as not yet computed, so the first GetCropBounds
            // call fills the cache.
            cropBounds = Rect.Empty;
        }

        /// <summary>
        /// Parse pages
        /// </summary>
        internal void ParsePage()
        {
            // The page is parsed at most once: calls on a page that is already parsed, or on a
            // released page whose PagePtr is zero, do nothing.
            if (!IsParsed && IsValid())
            {
                CPDFNative.ParsePage(PagePtr);
                IsParsed = true;
            }
        }

        /// <summary>
        /// Verify that the page is valid
        /// </summary>
        /// <returns>true Indicates successful verification</returns>
        public bool IsValid()
        {
            // Validity only reflects whether the handle is non-zero; ReleasePage sets it to zero,
            // and an open that returned zero leaves it zero.
            return PagePtr != IntPtr.Zero;
        }
        public int GetAnnotCount()
        {
            // A released or never-opened page reports zero annotations without making a native
            // call.
            if (PagePtr == IntPtr.Zero)
            {
                return 0;
            }
            return CPDFNative.GetAnnotCount(PagePtr);
        }
        /// <summary>
        /// Calls ReleaseAnnot on each cached wrapper, then clears and drops the list so the next
        /// GetAnnotations call rebuilds it from native data; it does nothing when no list has been
        /// built.
        /// </summary>
        public void ReleaseAllAnnotations()
        {
            if (annotList != null)
            {
                foreach (var item in annotList)
                {
                    item.ReleaseAnnot();
                }
                annotList.Clear();
                annotList = null;
            }
        }
        public List<CPDFAnnotation> GetAnnotations()
        {
            // Locks on the page instance so concurrent callers don't rebuild or release the shared
            // annotList at the same time; any other code that locks on the same CPDFPage contends
            // with this lock.
            lock (this)
            {
                if (PagePtr == IntPtr.Zero)
                {
                    return null;
                }
                int nAnnotCount = GetAnnotCount();

                // A page with no annotations returns null rather than an empty list, and any
                // existing cached list is left as it is.
                if (nAnnotCount == 0)
                {
                    return null;
                }
                // The cache is checked only by count: the list is rebuilt when no list exists or
                // its size differs from the native count. Example: 3 cached wrappers and a native
                // count of 4 release all 3 and create 4 new ones, while an edit that keeps the
                // count at 3 reuses the old wrappers.
                if (annotList == null || annotList.Count != nAnnotCount)
                {
                    ReleaseAllAnnotations();
                    annotList = new List<CPDFAnnotation>();

                    for (int i = 0; i < nAnnotCount; i++)
                    {
                        IntPtr annotPtr = CPDFNative.InitAnnot(PagePtr, i);
                        // An index whose native handle cannot be opened is skipped, so the list
                        // can end up shorter than nAnnotCount; in that case the count check fails
                        // on every later call and the list is rebuilt each time.
                        if (annotPtr == IntPtr.Zero)
                        {
                            continue;
                        }
                        CPDFAnnotation annot;
                        // The native type picks the wrapper subclass, and each wrapper receives
                        // this page and the annotation handle.
                        C_ANNOTATION_TYPE type = CPDFNative.GetAnnotType(annotPtr);
                        switch (type)
                        {
                            case C_ANNOTATION_TYPE.C_ANNOTATION_CIRCLE:
                                annot = new CPDFCircleAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_SQUARE:
                                annot = new CPDFSquareAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_LINE:
                                annot = new CPDFLineAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_TEXT:
                                annot = new CPDFTextAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_FREETEXT:
                                annot = new CPDFFreeTextAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_STAMP:
                                annot = new CPDFStampAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_INK:
                                annot = new CPDFInkAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_LINK:
                                annot = new CPDFLinkAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT:
                                annot = new CPDFHighlightAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE:
                                annot = new CPDFUnderlineAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT:
                                annot = new CPDFStrikeoutAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY:
                                annot = new CPDFSquigglyAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_SOUND:
                                annot = new CPDFSoundAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_MOVIE:
                            // Movie and rich-media annotations share one wrapper class, which is
                            // given the actual type so the two can be told apart.
                            case C_ANNOTATION_TYPE.C_ANNOTATION_RICHMEDIA:
                                annot = new CPDFMovieAnnotation(this, annotPtr, type);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_REDACT:
                                annot = new CPDFRedactAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_POLYGON:
                                annot = new CPDFPolygonAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_POLYLINE:
                                annot = new CPDFPolylineAnnotation(this, annotPtr);
                                break;
                            case C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET:
                                {
                                    // Widgets are dispatched a second time on the native widget
                                    // type, using the same mapping as CreateWidget; an
                                    // unrecognized widget type is wrapped as a plain CPDFWidget
                                    // marked WIDGET_UNKNOWN.
                                    C_WIDGET_TYPE widgetType = CPDFNative.GetWidgetType(annotPtr);
                                    switch (widgetType)
                                    {
                                        case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                                            annot = new CPDFPushButtonWidget(this, annotPtr);
                                            break;
                                        case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                                            annot = new CPDFTextWidget(this, annotPtr);
                                            break;
                                        case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                                            annot = new CPDFCheckBoxWidget(this, annotPtr);
                                            break;
                                        case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                                            annot = new CPDFRadioButtonWidget(this, annotPtr);
                                            break;
                                        case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                                            annot = new CPDFComboBoxWidget(this, annotPtr);
                                            break;
                                        case C_WIDGET_TYPE.WIDGET_LISTBOX:
                                            annot = new CPDFListBoxWidget(this, annotPtr);
                                            break;
                                        case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                                            annot = new CPDFSignatureWidget(this, annotPtr);
                                            break;
                                        default:
                                            annot = new CPDFWidget(this, annotPtr, C_WIDGET_TYPE.WIDGET_UNKNOWN);
                                            break;
                                    }
                                }
                                break;
                            default:
                                // Any other annotation type still gets a base CPDFAnnotation
                                // tagged C_ANNOTATION_UNKOWN, so every handle that opened is kept
                                // in the list and released with it.
                                annot = new CPDFAnnotation(this, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_UNKOWN);
                                break;
                        }
                        // Wrappers are appended in native index order, starting at 0.
                        annotList.Add(annot);
                    }
                }
                return annotList;
            }
        }
        /// <summary>
        /// Extract the text from the page
        /// </summary>
        /// <returns>return text</returns>
        public string GetString()
        {
            // Reuses the cached text page or creates one; when no text page can be made, the
            // result is an empty string rather than null.
            CPDFTextPage currentTextPage = GetTextPage();
            if (currentTextPage == null)
                return string.Empty;
            // The selection runs from the origin to the full page size with a fuzz of (10,10); for
            // example, a 612 by 792 page selects from (0,0) to (612,792).
            Point start = new Point(0, 0);
            Point end = new Point(PageSize.Width, PageSize.Height);
            Point fuzz = new Point(10, 10);
            return currentTextPage.GetSelectText(start, end, fuzz);
        }

        /// <summary>
        /// Render page image
        /// </summary>
        /// <param name="ZoomFactor">Zoom factor</param>
        /// <param name="RenderRect">Render Area</param>
        /// <param name="bgColor">Background Color</param>
        /// <param name="bmp_data">Bitmap rawdata</param>
        /// <param name="flag">rendering tag</param>
        public void RenderPageBitmapWithMatrix(float ZoomFactor, Rect RenderRect, uint bgColor, byte[] bmp_data, int flag, bool form = false)
        {
            // The WPF rectangle is passed edge by edge as left, top, right and bottom floats with
            // no vertical flip, unlike CropPage; for example, Rect(0,0,200,100) becomes
            // (0,0,200,100).
            CRect rect = new CRect((float)RenderRect.Left, (float)RenderRect.Top, (float)RenderRect.Right, (float)RenderRect.Bottom);
            CPDFNative.RenderPageBitmapWithMatrix(PagePtr, ZoomFactor, rect, bgColor, bmp_data, flag,form);
        }

        /// <summary>
        /// Render page image
        /// </summary>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangular to which the bitmap is to be copied.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangular to which the bitmap is to be copied.</param>
        /// <param name="width">The width, in logical units, of the source and destination rectangles.</param>
        /// <param name="height">The height, in logical units, of the source and the destination rectangles</param>
        /// <param name="bgColor">Background Color</param>
        /// <param name="bmp_data">Bitmap rawdata</param>
        /// <param name="flag">rendering tag</param>
        public void RenderPageBitmap(int x, int y, int width, int height, uint bgColor, byte[] bmp_data, int flag, bool form = false)
        {
            // The integer region and the caller's buffer are passed straight through with no
            // validity check, so a released page hands IntPtr.Zero to the native renderer.
            CPDFNative.RenderPageBitmap(PagePtr, x, y, width, height, bgColor, bmp_data, flag,form);
        }

        /// <summary>
        /// Render page image
        /// </summary>
        /// <param name="ZoomFactor">Zoom factor</param>
        /// <param name="RenderRect">Render Area</param>
        /// <param name="bgColor">Background Color</param>
        /// <param name="bmp_data">Bitmap rawdata ptr</param>
        /// <param name="flag">rendering tag</param>
        public void RenderPageBitmapWithMatrix(float ZoomFactor, Rect RenderRect, uint bgColor, IntPtr bmp_data, int flag, bool form = false)
        {
            // Uses the same conversion as the byte-array overload; here the destination is a raw
            // pointer supplied by the caller.
            CRect rect = new CRect((float)RenderRect.Left, (float)RenderRect.Top, (float)RenderRect.Right, (float)RenderRect.Bottom);
            CPDFNative.RenderPageBitmapWithMatrix(PagePtr, ZoomFactor, rect, bgColor, bmp_data, flag,form);
        }

        /// <summary>
        /// Render page image
        /// </summary>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangular to which the bitmap is to be copied.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangular to which the bitmap is to be copied.</param>
        /// <param name="width">The width, in logical units, of the source and destination rectangles.</param>
        /// <param name="height">The height, in logical units, of the source and the destination rectangles</param>
        /// <param name="bgColor">Background Color</param>
        /// <param name="bmp_data">Bitmap rawdata ptr</param>
        /// <param name="flag">rendering tag</param>
        public void RenderPageBitmap(int x, int y, int width, int height, uint bgColor, IntPtr bmp_data, int flag, bool form = false)
        {
            CPDFNative.RenderPageBitmap(PagePtr, x, y, width, height, bgColor, bmp_data, flag,form);
        }

        /// <summary>
        /// Get text page
        /// </summary>
        /// <returns>CPDFTextPage</returns>
        public CPDFTextPage GetTextPage()
        {
            // The cached text page is reused while it reports itself valid; otherwise a new native
            // text page is opened and cached. If the native open fails, null is returned and the
            // textPage field keeps its previous value.
            if (textPage != null && textPage.IsValid()) return textPage;
            IntPtr textPagePtr = CPDFNative.InitTextPage(PagePtr);
            if (textPagePtr == IntPtr.Zero) return null;
            textPage = new CPDFTextPage(this, textPagePtr);
            return textPage;
        }

        /// <summary>
        /// Get edit page
        /// </summary>
        /// <returns>CPDFEditPage</returns>
        public CPDFEditPage GetEditPage()
        {
            // Follows the same caching pattern as GetTextPage, applied to the edit page.
            if (editPage != null && editPage.IsValid()) return editPage;
            IntPtr editPagePtr = CPDFNative.InitEditPage(PagePtr);
            if (editPagePtr == IntPtr.Zero) return null;
            editPage = new CPDFEditPage(this, editPagePtr);
            return editPage;
        }

        /// <summary>
        /// Get image selection
        /// </summary>
        /// <param name="regain">Whether to release</param>
        /// <returns>CPDFImgSelection</returns>
        public CPDFImgSelection GetImgSelection(bool regain = false)
        {
            // Without regain the existing selection is returned. With regain, or on first use, any
            // old selection is released and a fresh one is built for this page.
            if (!regain && imgSelection != null)
                return imgSelection;
            if (imgSelection != null)
                imgSelection.Release();
            imgSelection = new CPDFImgSelection(this);
            return imgSelection;
        }

        /// <summary>
        /// Crop Page
        /// </summary>
        /// <param name="cropBox">CPDFDisplayBox</param>
        /// <param name="cropRect">Crop Area</param>
        public void CropPage(CPDFDisplayBox cropBox, Rect cropRect)
        {
            // When the CPDFSDKVerifier.EditorPage flag is off, only a trace message is written and
            // the page is left unchanged.
            if (!CPDFSDKVerifier.EditorPage)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            // Converts a WPF rectangle to a CRect whose top is the larger Y and whose bottom is
            // the smaller: X=10, Y=20, Width=100, Height=50 gives left 10, top 70, right 110,
            // bottom 20. The render and erasure conversions instead pass Top and Bottom unchanged.
            Import.CRect rect = new Import.CRect((float)cropRect.X, (float)(cropRect.Y + cropRect.Height), (float)(cropRect.X + cropRect.Width), (float)cropRect.Y);
            CPDFNative.SetBoundsForBox(PagePtr, cropBox, rect);
            Import.CSize size = new Import.CSize();
            // After the box is set, the page size is read back from the native page, and the crop
            // cache is cleared so GetCropBounds recomputes it.
            CPDFNative.GetSize(PagePtr, ref size);
            PageSize = new Size(size.width, size.height);
            cropBounds = Rect.Empty;
        }

        /// <summary>
        /// Get page boundary
        /// </summary>
        /// <param name="displayBox">CPDFDisplayBox</param>
        /// <returns>Page boundary</returns>
        public Rect GetBoundsForBox(CPDFDisplayBox displayBox)
        {
            // Reads the chosen box from native code and turns it into a WPF Rect from its left,
            // top, width() and height(). Nothing is cached, so each call goes to native code.
            Import.CRect rect = new Import.CRect();
            CPDFNative.GetBoundsForBox(PagePtr, displayBox, ref rect);
            return new Rect(rect.left, rect.top, rect.width(), rect.height());
        }

        /// <summary>
        /// Get page boundary
        /// </summary>
        /// <returns>Page boundary</returns>
        public Rect GetCropBounds()
        {
            // The value is computed once and cached until CropPage resets it. If the crop box and
            // the bounds don't overlap, Intersect yields Rect.Empty, which looks uncomputed, so
            // the native reads repeat on every call.
            if (cropBounds == Rect.Empty)
            {
                Import.CRect cropBox = new Import.CRect();
                CPDFNative.GetCropBounds(PagePtr, ref cropBox);
                Import.CRect mediaBox = new CRect();
                CPDFNative.GetBounds(PagePtr, ref mediaBox);
                cropBounds = new Rect(cropBox.left, cropBox.top, cropBox.width(), cropBox.height());
                Rect tempBounds = new Rect(mediaBox.left, mediaBox.top, mediaBox.width(), mediaBox.height());
                // Clips the crop box to the media box: crop (0,0,600,800) against media
                // (0,0,612,792) gives (0,0,600,792).
                cropBounds.Intersect(tempBounds);
            }
            return cropBounds;
        }

        /// <summary>
        /// Release page
        /// </summary>
        internal void ReleasePage()
        {
            // A second release returns here, because the handle is already zero.
            if (!IsValid())
                return;
            // Helpers created from PagePtr are released before ClearPage frees that handle.
            if (textPage != null)
            {
                textPage.Release();
            }
            if (editPage != null)
            {
                editPage.Release();
            }
            if (imgSelection != null)
            {
                imgSelection.Release();
            }
            textPage = null;
            editPage = null;
            imgSelection = null;
            // Annotation wrappers are released after the helpers and before ClearPage. Afterwards
            // PagePtr is zero, IsValid is false and IsParsed is reset.
            ReleaseAllAnnotations();
            CPDFNative.ClearPage(PagePtr);
            PagePtr = IntPtr.Zero;
            IsParsed = false;
        }

        /// <summary>
        /// Create Annotation
        /// </summary>
        /// <param name="annotType">Annotation Type: C_ANNOTATION_TYPE</param>
        public CPDFAnnotation CreateAnnot(C_ANNOTATION_TYPE annotType)
        {
            // Each supported type checks its CPDFSDKVerifier flag first, and a false flag writes a
            // trace message and leaves annot null. Types with no case here, such as movie, rich
            // media or widget, also return null; widgets are created through CreateWidget.
            CPDFAnnotation annot = null;
            switch (annotType)
            {
                case C_ANNOTATION_TYPE.C_ANNOTATION_CIRCLE:
                    if (!CPDFSDKVerifier.AddShapeAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        // The native call takes both the document handle and the page handle. The
                        // new wrapper is not added to annotList; the next GetAnnotations call
                        // rebuilds the list if the native count has changed.
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFCircleAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_SQUARE:
                    if (!CPDFSDKVerifier.AddShapeAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFSquareAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_LINE:
                    if (!CPDFSDKVerifier.AddShapeAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFLineAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_TEXT:
                    if (!CPDFSDKVerifier.AddNoteAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFTextAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_FREETEXT:
                    if (!CPDFSDKVerifier.AddFreeTextAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFFreeTextAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_STAMP:
                    // A stamp needs only one of the two stamp flags, so creation is refused only
                    // when both the standard and the custom stamp flags are off.
                    if (!CPDFSDKVerifier.AddStandardStampAnnot && !CPDFSDKVerifier.AddCustomStampAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFStampAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_INK:
                    if (!CPDFSDKVerifier.AddInkAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFInkAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_LINK:
                    if (!CPDFSDKVerifier.AddLinkAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFLinkAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_HIGHLIGHT:
                    if (!CPDFSDKVerifier.AddMarkUpAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFHighlightAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_UNDERLINE:
                    if (!CPDFSDKVerifier.AddMarkUpAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFUnderlineAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_STRIKEOUT:
                    if (!CPDFSDKVerifier.AddMarkUpAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFStrikeoutAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_SQUIGGLY:
                    if (!CPDFSDKVerifier.AddMarkUpAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFSquigglyAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_SOUND:
                    if (!CPDFSDKVerifier.AddSoundAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFSoundAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_REDACT:
                    // Redaction annotations are gated by the Redaction flag rather than by an
                    // annotation flag.
                    if (!CPDFSDKVerifier.Redaction)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFRedactAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_POLYGON:
                    if (!CPDFSDKVerifier.AddShapeAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFPolygonAnnotation(this, annotPtr);
                        }
                    }
                    break;
                case C_ANNOTATION_TYPE.C_ANNOTATION_POLYLINE:
                    if (!CPDFSDKVerifier.AddShapeAnnot)
                    {
                        Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    }
                    else
                    {
                        IntPtr annotPtr = CPDFNative.CreateAnnot(cpdfDocument.DocumentPtr, PagePtr, annotType);
                        if (annotPtr != IntPtr.Zero)
                        {
                            annot = new CPDFPolylineAnnotation(this, annotPtr);
                        }
                    }
                    break;


            }
            return annot;
        }

        /// <summary>
        /// Create widget
        /// </summary>
        /// <param name="widgetType">WIDGET_TYPE</param>
        public CPDFWidget CreateWidget(C_WIDGET_TYPE widgetType)
        {
            // Returns null without any native call when the EditForm flag is off, and also returns
            // null when the native widget cannot be created.
            if (!CPDFSDKVerifier.EditForm)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return null;
            }
            IntPtr widgetPtr = CPDFNative.CreateWidget(cpdfDocument.DocumentPtr, PagePtr, widgetType);

            if (widgetPtr == IntPtr.Zero) return null;
            CPDFWidget widget;
            // Dispatch uses the requested widgetType, not a type read back from the handle;
            // unlisted types are wrapped as a plain CPDFWidget marked WIDGET_UNKNOWN.
            switch (widgetType)
            {
                case C_WIDGET_TYPE.WIDGET_PUSHBUTTON:
                    widget = new CPDFPushButtonWidget(this, widgetPtr);
                    break;
                case C_WIDGET_TYPE.WIDGET_TEXTFIELD:
                    widget = new CPDFTextWidget(this, widgetPtr);
                    break;
                case C_WIDGET_TYPE.WIDGET_CHECKBOX:
                    widget = new CPDFCheckBoxWidget(this, widgetPtr);
                    break;
                case C_WIDGET_TYPE.WIDGET_RADIOBUTTON:
                    widget = new CPDFRadioButtonWidget(this, widgetPtr);
                    break;
                case C_WIDGET_TYPE.WIDGET_COMBOBOX:
                    widget = new CPDFComboBoxWidget(this, widgetPtr);
                    break;
                case C_WIDGET_TYPE.WIDGET_LISTBOX:
                    widget = new CPDFListBoxWidget(this, widgetPtr);
                    break;
                case C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS:
                    widget = new CPDFSignatureWidget(this, widgetPtr);
                    break;
                default:
                    widget = new CPDFWidget(this, widgetPtr, C_WIDGET_TYPE.WIDGET_UNKNOWN);
                    break;
            }
            return widget;
        }
        /// <summary>
        /// Asks native code, with both the document and page handles, for a rectangle for the given
        /// font size, font name and text. The result comes back as a WPF Rect built from left, top,
        /// width() and height().
        /// </summary>
        public Rect GetTextContentRect(float fontSize, string fontName, string textContent)
        {
            Import.CRect rect = new Import.CRect();
            CPDFNative.GetTextContentRect(cpdfDocument.DocumentPtr, PagePtr, fontSize, fontName, textContent, ref rect);
            return new Rect(rect.left, rect.top, rect.width(), rect.height());
        }


        /// <summary>
        /// Determine whether there is a redaction annotation on the page
        /// </summary>
        /// <returns>true:Exist/false:Non-existent</returns>
        internal bool HasRedactAnnot()
        {
            // Called to refresh annotList; the return value is ignored and the field is read
            // directly below.
            GetAnnotations();
            if (annotList == null)
                return false;
            // Only each cached wrapper's Type is checked, and the first redaction annotation found
            // returns true.
            foreach (CPDFAnnotation annot in annotList)
            {
                if (annot.Type == C_ANNOTATION_TYPE.C_ANNOTATION_REDACT)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Apply the redactions on the page
        /// </summary>
        /// <returns></returns>
        public bool ApplyRedaction()
        {
            // A released page returns false, and an unparsed page is parsed before the native
            // redaction call.
            if (!IsValid())
                return false;

            if (!IsParsed)
                ParsePage();
            return CPDFNative.ApplyRedactionPage(PagePtr);
        }

        /// <summary>
        /// PDF content removal
        /// </summary>
        /// <param name="pagePtr"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        internal bool ErasureRedaction(IntPtr pagePtr, Rect rect)
        {
            // Validity and parsing are checked on this page's own PagePtr, but the erasure itself
            // runs on the pagePtr argument, so the caller chooses which handle is erased.
            if (!IsValid())
                return false;
            if (!IsParsed)
                ParsePage();
            // Converted with Top as top and Bottom as bottom, like the render overloads and unlike
            // CropPage: Rect(10,20,100,50) becomes left 10, top 20, right 110, bottom 70.
            Import.CRect cropRect = new CRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom);
            return CPDFNative.ErasureRedactionFromRect(pagePtr, cropRect);
        }
    }

}
