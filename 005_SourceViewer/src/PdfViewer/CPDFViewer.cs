/*
 * A WPF grid that hosts one or two page views over a single shared PDF document and forwards each
 * public call to one or both of them. Calls that act on the focused view read ActiveViewIndex,
 * which mouse clicks update. Settings, tool parameters, crop mode and event subscriptions go to
 * both views. Annotation changes made in either view are synchronized to the other through sync
 * events, and undo history is kept by the first view only. The document lifecycle runs
 * InitDocument, CreateDocument or the overload taking a document, then Load, and CloseDocument
 * releases the document.
 */
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using GalleFen.NativeMethod;
using MiveVo.AnnotEvent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// Single view container or double view container.
    /// </summary>
    public enum SplitMode
    {
        /// <summary>
        /// There is no split container displayed.
        /// </summary>
        None,

        /// <summary>
        /// Display two views in the form of a vertical split.
        /// </summary>
        Horizontal,

        /// <summary>
        /// Display two views in a horizontal split.
        /// </summary>
        Vertical
    }

    /// <summary>
    /// Split-view container that owns two PagesViewer instances, each wrapped in its own
    /// ScrollViewer, plus a GridSplitter between them. The second view stays collapsed until
    /// SetSplitMode asks for a split. Both views share the Document property. The first view is the
    /// primary one: undo recording, PDF text editing, find and replace, scrolling and the
    /// MouseMode, ToolManager and UndoManager properties all come from it.
    /// </summary>
    public class CPDFViewer : Grid
    {
        #region Nested type: OnThumbnailGeneratedEventHandler
        /// <summary>
        /// Get thumbnail event.
        /// </summary>
        /// <param name="pageIndex">Target page index.</param>
        /// <param name="thumb">Thumbnail data.</param>
        /// <param name="w">Target width.</param>
        /// <param name="h">Target height.</param>
        public delegate void OnThumbnailGeneratedEventHandler(int pageIndex, byte[] thumb, int w, int h);
        #endregion

        #region Delegate
        /// <summary>
        /// Get thumbnail event.
        /// </summary>
        public OnThumbnailGeneratedEventHandler OnThumbnailGenerated;

        #endregion

        #region Data Member....
        /// <summary>
        /// Splitter placed in the middle grid track by SetSplitMode. It is collapsed whenever Mode
        /// is None.
        /// </summary>
        private GridSplitter Splitter;
        /// <summary>
        /// Primary view (PagesViewerId 0). It records undo history and is the only target of
        /// PDF-edit calls.
        /// </summary>
        private PagesViewer PdfViewerFirst;
        /// <summary>
        /// Secondary view (PagesViewerId 1). Its undo recording and select-active events are
        /// switched off in the constructor.
        /// </summary>
        private PagesViewer PdfViewerSecond;
        /// <summary>
        /// Scroll hosts whose Content is the matching view. SetSplitMode assigns them to grid rows
        /// or columns, and OnMouseLeftButtonDown hit-tests them as a fallback.
        /// </summary>
        private ScrollViewer ScrollViewerFirst;
        private ScrollViewer ScrollViewerSecond;
        /// <summary>
        /// Backing field for Mode. Go through the Mode setter so that InfoChanged fires.
        /// </summary>
        private SplitMode _splitMode;
        /// <summary>
        /// 0 selects PdfViewerFirst and 1 selects PdfViewerSecond. Any other value makes the
        /// active-view methods fall through to their default return values.
        /// </summary>
        private int _ActiveViewIndex;
        /// <summary>
        /// Grid-relative position of the last left-button press. PdfViewer_InfoChanged hit-tests it
        /// to decide whether a page-number update should be held back while the button is still
        /// down.
        /// </summary>
        private Point mouseLeftDownPos;
        #endregion

        #region Public Interface...
        /// <summary>
        /// Get the thumbnail.
        /// </summary>
        /// <param name="pageIndex">Page index.</param>
        /// <param name="imageWidth">Target width.</param>
        /// <param name="imageHeight">Target height.</param>
        public async Task GetThumbnail(int pageIndex, int imageWidth, int imageHeight)
        {
            // A zero or negative size produces no bitmap and raises no event.
            if (imageWidth <= 0 || imageHeight <= 0)
            {
                return;
            }

            // The page comes straight from the shared Document, so this works whether or not a
            // split is shown.
            var page = Document.PageAtIndex(pageIndex);
            // Four bytes per pixel. For example, 120 x 160 gives a 76,800-byte buffer, which
            // RenderPageBitmap fills in place.
            var bmpData = new byte[imageWidth * imageHeight * 4];
            // Rendering runs on the thread pool so the caller is not blocked.
            await Task.Run(() => page.RenderPageBitmap(0, 0, imageWidth, imageHeight, uint.MaxValue, bmpData, 1, true));
            // Raised after the await. When GetThumbnail is awaited from the UI thread, the handler
            // runs back on that thread with the filled buffer.
            OnThumbnailGenerated?.Invoke(pageIndex, bmpData, imageWidth, imageHeight);
        }

        /// <summary>
        /// Returns the comment list of whichever view is active, using that view's logic for the
        /// given document.
        /// </summary>
        public List<AnnotHandlerEventArgs> GetAnnotCommentList(int pageIndex, CPDFDocument currentDoc)
        {
            if(ActiveViewIndex == 0)
            {
                return PdfViewerFirst.GetAnnotCommentList(pageIndex, currentDoc);
            }else if (ActiveViewIndex == 1)
            {
                return PdfViewerSecond.GetAnnotCommentList(pageIndex, currentDoc);
            }
            // Reached only when ActiveViewIndex is neither 0 nor 1. Callers must handle null.
            return null;
        }

        /// <summary>
        /// Clears annotation selection in both views so that neither one keeps a stale highlight.
        /// triggerEvent is passed through unchanged.
        /// </summary>
        public void ClearSelectAnnots(bool triggerEvent = true)
        {
            PdfViewerFirst?.ClearSelectAnnots(triggerEvent);
            PdfViewerSecond?.ClearSelectAnnots(triggerEvent);
        }

        /// <summary>
        /// Clear selected PDF editing objects and active annotations.
        /// </summary>
        public void ClearSelectPDFEdit(bool triggerEvent = false)
        {
            // Only the first view takes part in PDF text editing, so only its selection is
            // cleared.
            PdfViewerFirst?.ClearSelectPDFEdit(triggerEvent);
        }

        /// <summary>
        /// Select annotation.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="annotIndex"></param>
        /// <returns></returns>
        public bool SelectAnnotation(int pageIndex, int annotIndex)
        {
            // Wraps the single (page, annotation) pair in the page-to-indices map that the
            // multi-select overload expects.
            Dictionary<int, List<int>> selectAnnotDicts = new Dictionary<int, List<int>>();
            selectAnnotDicts[pageIndex] = new List<int>() { annotIndex };
            return SelectAnnotation(selectAnnotDicts);
        }

        /// <summary>
        /// Applies the same selection map to both views. Keys are page indices and values are
        /// annotation indices on that page.
        /// </summary>
        public bool SelectAnnotation(Dictionary<int, List<int>> selectAnnotDicts)
        {
            bool result = true;
            if (PdfViewerFirst != null)
            {
                // The results are AND-ed, so true means that every present view accepted the
                // selection. For example, true and false yields false.
                result &= PdfViewerFirst.SelectAnnotation(selectAnnotDicts);
            }
            if(PdfViewerSecond != null)
            {
                result &= PdfViewerSecond.SelectAnnotation(selectAnnotDicts);
            }
            return result;
        }

        /// <summary>
        /// Issue a copy command.
        /// </summary>
        /// <returns>If copy is succeded.</returns>
        public bool ExecCopyCommand()
        {
            // The WPF Copy command is sent only to the active view and only if that view reports
            // it can execute. Otherwise the second view gets its chance under the same rule.
            if (ActiveViewIndex == 0 && ApplicationCommands.Copy.CanExecute(null, PdfViewerFirst))
            {
                ApplicationCommands.Copy.Execute(null, PdfViewerFirst);
                return true;
            }

            if (ActiveViewIndex == 1 && ApplicationCommands.Copy.CanExecute(null, PdfViewerSecond))
            {
                ApplicationCommands.Copy.Execute(null, PdfViewerSecond);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reload document.
        /// </summary>
        public void ReloadDocument()
        {
            // Both views are reloaded without null checks. They are created in the constructor and
            // never replaced.
            if (Document != null)
            {
                PdfViewerFirst.ReloadDocument();
                PdfViewerSecond.ReloadDocument();
            }
        }

        /// <summary>
        /// Refresh visible area.
        /// </summary>
        public void ReloadVisibleAnnots()
        {
            // Reloads annotations only where they can be seen.
            if (Document != null)
            {
                // A view is skipped when it is not Visible or when its viewport has zero width or
                // height, because there is no visible area to refresh.
                if (PdfViewerFirst != null &&
                    PdfViewerFirst.Visibility == Visibility.Visible &&
                    PdfViewerFirst.ViewportWidth > 0 &&
                    PdfViewerFirst.ViewportHeight > 0)
                {
                    PdfViewerFirst.ReloadVisibleAnnots();
                }

                if (PdfViewerSecond != null &&
                    PdfViewerSecond.Visibility == Visibility.Visible &&
                    PdfViewerSecond.ViewportWidth > 0 &&
                    PdfViewerSecond.ViewportHeight > 0)
                {
                    PdfViewerSecond.ReloadVisibleAnnots();
                }
            }
        }

        /// <summary>
        /// Unlike ReloadVisibleAnnots, this reloads annotations in both views no matter how visible
        /// they are.
        /// </summary>
        internal void ReloadAllAnnots()
        {
            if (Document != null)
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.ReloadAllAnnots();
                }
                if (PdfViewerSecond != null)
                {
                    PdfViewerSecond.ReloadAllAnnots();
                }
            }
        }
      
        /// <summary>
        /// Export annotation data to XFDF file.
        /// </summary>
        /// <param name="exportPath"></param>
        /// <returns></returns>
        public bool ExportAnnotationToXFDFPath(string exportPath)
        {
            if (Document != null)
            {
                // Scratch directory under the system temp path, handed to the document export as
                // its second argument. CreateDirectory does nothing if the directory already
                // exists.
                string exportDirPath = Path.Combine(Path.GetTempPath(), "xfdf");
                Directory.CreateDirectory(exportDirPath);
                bool ret = Document.ExportAnnotationToXFDFPath(exportPath, exportDirPath);
                // The scratch directory is deleted recursively after the export, whatever the
                // export returned.
                Directory.Delete(exportDirPath, true);
                return ret;
            }
            return false;
        }

        /// <summary>
        /// Import annotation data from the XFDF file to the view.
        /// </summary>
        /// <param name="importPath"></param>
        /// <returns></returns>
        public bool ImportAnnotationFromXFDFPath(string importPath)
        {
            if (Document != null)
            {
                // Same temp-directory pattern as the export: create the scratch directory, import,
                // then delete it recursively.
                string importDirPath = Path.Combine(Path.GetTempPath(), "xfdf");
                Directory.CreateDirectory(importDirPath);
                bool ret = Document.ImportAnnotationFromXFDFPath(importPath, importDirPath);
                Directory.Delete(importDirPath, true);
                return ret;
            }
            return false;
        }

        /// <summary>
        /// Sets the spacing between pages.
        /// </summary>
        /// <param name="offset"></param>
        public void SetPageSpacing(uint offset)
        {
            // Page spacing goes to both views so that a later split shows the same layout.
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.SetPageSpacing(offset);
            }

            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.SetPageSpacing(offset);
            }
        }

        /// <summary>
        /// Changes the page background brush.
        /// </summary>
        /// <param name="bkBrush"></param>
        public void SetBackgroundBrush(SolidColorBrush bkBrush)
        {
            // Each view keeps its own brush reference. InvalidateVisual forces a repaint, since
            // assigning the brush alone does not redraw the view here.
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.PageBackgroundBrush = bkBrush;
                PdfViewerFirst.InvalidateVisual();
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.PageBackgroundBrush = bkBrush;
                PdfViewerSecond.InvalidateVisual();
            }
        }

        /// <summary>
        /// Change the mode of mouse.
        /// </summary>
        /// <param name="mouseMode"></param>
        public void SetMouseMode(MouseModes mouseMode)
        {
            // Form editing and PDF text editing depend on verifier flags. When a flag is off, the
            // mode stays unchanged and only a trace line is written.
            if (!CPDFSDKVerifier.EditForm && mouseMode == MouseModes.FormEditTool)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            if (!CPDFSDKVerifier.EditText && mouseMode == MouseModes.PDFEdit)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            // While SetCropMode is running, mouse-mode changes are ignored so that the layout
            // recalculation is not interrupted.
            if (!autoCropFinished)
                return;

            if (PdfViewerFirst != null)
            {
                // Any tool in progress is released before the mode is compared, so the release
                // happens even when the mode does not change.
                PdfViewerFirst.ToolManager.ReleaseTool(false);
                if (mouseMode != PdfViewerFirst.MouseMode)
                {
                    PdfViewerFirst.MouseMode = mouseMode;
                }
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.ToolManager.ReleaseTool(false);
                if (mouseMode != PdfViewerSecond.MouseMode)
                {
                    PdfViewerSecond.MouseMode = mouseMode;
                }
            }
        }

        /// <summary>
        /// Sets the toolbox parameters.
        /// </summary>
        /// <param name="args"></param>
        public bool SetToolParam(AnnotHandlerEventArgs args)
        {
            // Each check pairs an annotation type with a verifier flag. The first disallowed match
            // writes a trace line and returns false, and neither view's tool manager is touched.
            if (args.EventType == AnnotArgsType.AnnotSticky && !CPDFSDKVerifier.AddNoteAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotLink && !CPDFSDKVerifier.AddLinkAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotFreeText && !CPDFSDKVerifier.AddFreeTextAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotCircle && !CPDFSDKVerifier.AddShapeAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotSquare && !CPDFSDKVerifier.AddShapeAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotLine && !CPDFSDKVerifier.AddShapeAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotHighlight && !CPDFSDKVerifier.AddMarkUpAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotUnderline && !CPDFSDKVerifier.AddMarkUpAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotStrikeout && !CPDFSDKVerifier.AddMarkUpAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (args.EventType == AnnotArgsType.AnnotSquiggly && !CPDFSDKVerifier.AddMarkUpAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            // A standard stamp is rejected only when the standard-stamp flag is off. This check
            // casts args to StampAnnotArgs, so any AnnotStamp args must be of that type.
            if (args.EventType == AnnotArgsType.AnnotStamp && !CPDFSDKVerifier.AddStandardStampAnnot && ((args as StampAnnotArgs).Type == StampType.STANDARD_STAMP))
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            // Image and text stamps are governed by the custom-stamp flag instead. A standard
            // stamp passes this check even when custom stamps are disallowed.
            if (args.EventType == AnnotArgsType.AnnotStamp && !CPDFSDKVerifier.AddCustomStampAnnot)
            {
                StampAnnotArgs stampAnnotArgs = args as StampAnnotArgs;
                if (stampAnnotArgs.Type == StampType.IMAGE_STAMP || stampAnnotArgs.Type == StampType.TEXT_STAMP)
                {
                    System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                    return false;
                }
            }
            if(args.EventType == AnnotArgsType.AnnotFreehand && !CPDFSDKVerifier.AddInkAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if(args.EventType == AnnotArgsType.AnnotSound && !CPDFSDKVerifier.AddSoundAnnot)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if(args.EventType == AnnotArgsType.AnnotRedaction && !CPDFSDKVerifier.Redaction)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            // Once every license check has passed, the same args object is handed to both views'
            // tool managers, so both draw with the same settings.
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.ToolManager.SetToolParam(args);
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.ToolManager.SetToolParam(args);
            }

            return true;
        }

        /// <summary>
        /// PDF-edit parameters go only to the first view. The method returns true whenever it is
        /// reached, even if there is no first view.
        /// </summary>
        public bool SetPDFEditParam(PDFEditEvent args)
        {
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.ToolManager.SetPDFEditParam(args);
            }
            return true;
        }

        /// <summary>
        /// The highlight flag is set on both views and both are repainted so that form fields
        /// update at once.
        /// </summary>
        public void SetFormFieldHighlight(bool isHighlight)
        {
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.IsFormFieldHighlight = isHighlight;
                PdfViewerFirst.InvalidateVisual();
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.IsFormFieldHighlight = isHighlight;
                PdfViewerSecond.InvalidateVisual();
            }
        }

        /// <summary>
        /// The scroll step divisor is copied to both views. The divisor's meaning is defined inside
        /// PagesViewer.
        /// </summary>
        public void SetScrollStepDivisor(double scrollStepDivisor)
        {
            if(PdfViewerFirst != null)
            {
                PdfViewerFirst.ScrollStepDivisor = scrollStepDivisor;
            }

            if(PdfViewerSecond != null)
            {
                PdfViewerSecond.ScrollStepDivisor = scrollStepDivisor;
            }
        }

        /// <summary>
        /// Returns whether form field highlighting.
        /// </summary>
        /// <returns></returns>
        public bool GetFormFieldHighlight()
        {
            // The first view's setting is reported. SetFormFieldHighlight keeps both views in
            // step, so the two normally agree.
            if (PdfViewerFirst != null)
            {
                return PdfViewerFirst.IsFormFieldHighlight;
            }
            if (PdfViewerSecond != null)
            {
                return PdfViewerSecond.IsFormFieldHighlight;
            }
            return false;
        }

        /// <summary>
        /// Crop pages.
        /// </summary>
        /// <param name="cropBox"></param>
        /// <param name="cropRect"></param>
        /// <param name="pagesList"></param>
        public void CropPage(CPDFDisplayBox cropBox, Rect cropRect, List<int> pagesList)
        {
            // Cropping is gated by the page-editing flag. When it is off, nothing is cropped and
            // no reload happens.
            if (!CPDFSDKVerifier.EditorPage)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            bool isCrop = false;
            if (Document != null)
            {
                // Out-of-range indices are skipped silently. With 3 pages and pagesList {0, 5,
                // -1}, only page 0 is cropped.
                foreach (int index in pagesList)
                {
                    if (index >= 0 && index < Document.PageCount)
                    {
                        CPDFPage page = Document.PageAtIndex(index);
                        page.CropPage(cropBox, cropRect);
                        isCrop = true;
                    }
                }
            }
            // Both views are reloaded only if at least one page was actually cropped, so a list
            // with no valid indices causes no reload.
            if (isCrop)
            {
                ReloadDocument();
            }
        }

        /// <summary>
        /// Set the crop mode.
        /// </summary>
        /// <param name="autoCrop"></param>
        public void SetCropMode(bool autoCrop)
        {
            SetCropMode(autoCrop, null);
        }

        /// <summary>
        /// Set the crop mode.
        /// </summary>
        /// <param name="autoCrop"></param>
        /// <param name="cropList"></param>
        public void SetCropMode(bool autoCrop, List<int> cropList)
        {
            // This flag is cleared for the whole operation, and SetMouseMode returns early while
            // it is false.
            autoCropFinished = false;
            if (PdfViewerFirst != null)
            {
                // Zoom and scroll are switched off on both views before crop mode changes, so user
                // input cannot alter the layout mid-change.
                PdfViewerFirst.EnableZoom(false);
                PdfViewerFirst.EnableScroll(false);
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.EnableZoom(false);
                PdfViewerSecond.EnableScroll(false);
            }
            // Each phase runs on both views before the next phase starts: set crop mode, then
            // recalculate the document layout, then refresh the page view.
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.SetCropMode(autoCrop, cropList);
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.SetCropMode(autoCrop, cropList);
            }
            // After the crop setting changes, the page geometry is recalculated before anything is
            // redrawn.
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.ReCalcDocument();
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.ReCalcDocument();
            }
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.RefreshPagesView();
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.RefreshPagesView();
            }
            // Zoom and scroll are turned back on only after both views have refreshed.
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.EnableZoom(true);
                PdfViewerFirst.EnableScroll(true);
            }
            if (PdfViewerSecond != null)
            {
                PdfViewerSecond.EnableZoom(true);
                PdfViewerSecond.EnableScroll(true);
            }
            autoCropFinished = true;
        }

        /// <summary>
        /// Crop mode counts as on if either view's render viewer reports AutoCrop. Views without a
        /// render viewer are ignored.
        /// </summary>
        public bool IsCropMode()
        {
            bool result = false;
            if (PdfViewerFirst != null && PdfViewerFirst.renderViewer != null)
            {
                result |= PdfViewerFirst.renderViewer.AutoCrop;
            }
            if (PdfViewerSecond != null && PdfViewerSecond.renderViewer != null)
            {
                result |= PdfViewerSecond.renderViewer.AutoCrop;
            }
            return result;
        }

        /// <summary>
        /// Reports whether a specific page is being auto-cropped. Crop mode must be on overall, and
        /// then one view must either have no page list or list this page.
        /// </summary>
        public bool IsCropMode(int pageIndex)
        {
            if (IsCropMode())
            {
                if(PdfViewerFirst != null && PdfViewerFirst.renderViewer !=null)
                {
                    // A null AutoCropPageList is treated as covering every page, so any pageIndex
                    // matches.
                    if(PdfViewerFirst.renderViewer.AutoCropPageList == null || PdfViewerFirst.renderViewer.AutoCropPageList.Contains(pageIndex))
                    {
                        return true;
                    }
                }
                if(PdfViewerSecond != null && PdfViewerSecond.renderViewer != null)
                {
                    if(PdfViewerSecond.renderViewer.AutoCropPageList == null || PdfViewerSecond.renderViewer.AutoCropPageList.Contains(pageIndex))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the images picked in the active view, keyed by page index. If the active view is
        /// missing or the index is not 0 or 1, an empty dictionary is returned rather than null.
        /// </summary>
        public Dictionary<int, List<System.Drawing.Bitmap>> GetSelectedImages()
        {
            if (null != PdfViewerFirst && ActiveViewIndex == 0)
            {
                return PdfViewerFirst.ImagePickHelper.GetSelectedImages(PdfViewerFirst);
            }
            else if (null != PdfViewerSecond && ActiveViewIndex == 1)
            {
                return PdfViewerSecond.ImagePickHelper.GetSelectedImages(PdfViewerSecond);
            }
            return new Dictionary<int, List<System.Drawing.Bitmap>>();
        }

        /// <summary>
        /// Counts picked images in the active view only, falling back to 0.
        /// </summary>
        public int GetSelectImageCount()
        {
            if (null != PdfViewerFirst && ActiveViewIndex == 0)
            {
                return PdfViewerFirst.ImagePickHelper.GetSelectImageCount();
            }
            else if (null != PdfViewerSecond && ActiveViewIndex == 1)
            {
                return PdfViewerSecond.ImagePickHelper.GetSelectImageCount();
            }
            return 0;
        }

        /// <summary>
        /// Applies the pen and brush to every view that has an image-pick helper.
        /// </summary>
        public bool SetImageSelectColor(Pen borderPen, SolidColorBrush fillBrush)
        {
            bool firstResult = false, secondResult = false;
            if (null != PdfViewerFirst && null != PdfViewerFirst.ImagePickHelper)
            {
                PdfViewerFirst.ImagePickHelper.BorderPen = borderPen;
                PdfViewerFirst.ImagePickHelper.BackgroundBrush = fillBrush;
                firstResult = true;
            }
            if (null != PdfViewerSecond && null != PdfViewerSecond.ImagePickHelper)
            {
                PdfViewerSecond.ImagePickHelper.BorderPen = borderPen;
                PdfViewerSecond.ImagePickHelper.BackgroundBrush = fillBrush;
                secondResult = true;
            }
            // Returns true only when both views received the colors. If one view lacks a helper,
            // the other is still updated but the method returns false.
            return firstResult && secondResult;
        }

        /// <summary>
        /// Set PDF edit type.
        /// </summary>
        /// <param name="editType"></param>
        public void SetPDFEditType(CPDFEditType editType)
        {
            // PDF text editing exists only on the first view. Changing the edit type clears its
            // current edit selection with events raised, then refreshes its pages.
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.TextEditMode = editType;
                PdfViewerFirst?.ClearSelectPDFEdit(true);
                PdfViewerFirst?.RefreshPagesView();
            }
        }

        /// <summary>
        /// Set PDF edit create type.
        /// </summary>
        /// <param name="type"></param>
        public void SetPDFEditCreateType(CPDFEditType type)
        {
            if (PdfViewerFirst != null)
            {
                // The enum is stored as an int on the view. GetPDFEditCreateType casts it back.
                PdfViewerFirst.TextCreateMode = (int)type;
            }

        }

        /// <summary>
        /// Get create PDF edit type.
        /// </summary>
        /// <returns></returns>
        public CPDFEditType GetPDFEditCreateType()
        {
            // Without a first view, the create type is reported as None.
            return PdfViewerFirst != null ? (CPDFEditType)PdfViewerFirst.TextCreateMode : CPDFEditType.None;
        }


        /// <summary>
        /// Add image to PDF edit area.
        /// </summary>
        /// <param name="imagePath">PDF edit image path.</param>
        public void AddPDFEditImage(string imagePath)
        {
            // The image is loaded through the stamp-args helper. A null drawing means the image
            // could not be turned into a bitmap, and then no tool parameter is set.
            StampAnnotArgs args = new StampAnnotArgs();
            args.ImagePath = imagePath;
            System.Windows.Media.Imaging.WriteableBitmap newDrawingGroup = args.GetStampDrawing();
            if (null == newDrawingGroup)
                return;
            // ToolManager here is the first view's manager, so the image is placed only through
            // the first view.
            if (this.ToolManager != null)
            {
                this.ToolManager.SetToolParam(args);
            }
        }

        /// <summary>
        /// Add redaction annotations.
        /// </summary>
        /// <param name="pageList"></param>
        /// <param name="args"></param>
        public void AddRedaction(List<int> pageList, AnnotCommandArgs args)
        {
            // Copies the clicked redaction annotation onto each other page in pageList. Any other
            // kind of hit element does nothing.
            if (args.hitElement is RedactionAnnot annot)
            {
                // The source page is removed from the caller's list, which this call therefore
                // changes, so that no duplicate redaction is created on the source page.
                pageList.Remove(annot.PageIndex);
                // The native redaction object whose geometry, colors and text settings are copied
                // onto each target page.
                CPDFRedactAnnotation currentAnnot = annot.RawData.Annot as CPDFRedactAnnotation;
                UndoHistoryItemGroup undolist = new UndoHistoryItemGroup();
                foreach (var item in pageList)
                {
                    // Target indices outside the document are skipped without error.
                    if (item >= 0 && item < Document.PageCount)
                    {
                        CPDFPage page = Document.PageAtIndex(item);
                        CPDFRedactAnnotation pageRedact = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_REDACT) as CPDFRedactAnnotation;
                        if (null != pageRedact)
                        {
                            pageRedact.SetQuardRects(currentAnnot.QuardRects);
                            pageRedact.SetOutlineColor(currentAnnot.OutlineColor);
                            pageRedact.SetFillColor(currentAnnot.FillColor);
                            // If the source has no font name, Helvetica is written into the
                            // source's text attributes before they are copied. This changes the
                            // source annotation as well as the copies.
                            if (currentAnnot.TextDa.FontName == "")
                            {
                                currentAnnot.TextDa.FontName = "Helvetica";
                            }
                            pageRedact.SetTextAttribute(currentAnnot.TextDa);
                            pageRedact.SetTextAlignment(currentAnnot.TextAlignment);
                            pageRedact.SetBorderWidth(currentAnnot.BorderWidth);
                            pageRedact.SetRect(currentAnnot.Rect);
                            pageRedact.SetCreationDate(Helpers.GetCurrentPdfTime());
                            pageRedact.SetAuthor(currentAnnot.GetAuthor());
                            pageRedact.SetOverlayText(currentAnnot.OverlayText);
                            pageRedact.SetIsLocked(currentAnnot.GetIsLocked());
                            // The appearance stream is rebuilt after all properties are set, so
                            // the new annotation renders with them. The native handle is then
                            // released.
                            pageRedact.UpdateAp();
                            pageRedact.ReleaseAnnot();

                            UndoHistoryItem tempHistory = new UndoHistoryItem();
                            tempHistory.Action = ActionType.Add;
                            tempHistory.DataPrev = null;
                            RedactionAnnotArgs eventArgs = (RedactionAnnotArgs)annot.GetAnnotEventArgs();
                            eventArgs.AnnotVisual = null;
                            // The new annotation is taken to be the last on its page, so its index
                            // is the page's annotation count minus one. For example, 4 annotations
                            // after creation gives index 3.
                            eventArgs.AnnotIndex = page.GetAnnotCount() - 1;
                            eventArgs.PageIndex = item;
                            List<Rect> quadPoints = new List<Rect>();
                            // Each quad rectangle is normalized to a positive-size WPF Rect
                            // whatever its corner order. For example, left 50, right 10, top 200,
                            // bottom 100 becomes Rect(10, 100, 40, 100).
                            foreach (var point in currentAnnot.QuardRects)
                            {
                                double left = Math.Min(point.left, point.right), right = Math.Max(point.left, point.right);
                                double top = Math.Min(point.top, point.bottom), bottom = Math.Max(point.top, point.bottom);
                                quadPoints.Add(new Rect(left, top, right - left, bottom - top));
                            }
                            eventArgs.QuardRects = quadPoints;
                            tempHistory.DataCurrent = eventArgs;
                            undolist.HistoryItemList.AddCheck(tempHistory);
                        }
                    }
                }
                if (undolist.HistoryItemList.Count > 0)
                {
                    // All copies go into one undo group on the first view, so a single undo
                    // removes every copy. Nothing is recorded when no page got a copy.
                    PdfViewerFirst?.UndoManager.AddChange(undolist);
                }
            }
        }

        /// <summary>
        /// Compare-selection rectangles are drawn only when the first view is active. Calls made
        /// while the second view is active are ignored.
        /// </summary>
        public void SetPageCompareSelectRect(Rect rawRect, Pen selectPen, int pageIndex)
        {
            if (0 == ActiveViewIndex)
            {
                PdfViewerFirst?.SetPageCompareSelectRect(rawRect, selectPen, pageIndex);
            }
        }

        /// <summary>
        /// The three cursor setters assign to both views without null checks. Both views exist from
        /// construction.
        /// </summary>
        public void SetPanToolCursor(Cursor cursor)
        {
            PdfViewerFirst.PanToolCursor = cursor;
            PdfViewerSecond.PanToolCursor = cursor;
        }

        public void SetPanTool2Cursor(Cursor cursor)
        {
            PdfViewerFirst.PanTool2Cursor = cursor;
            PdfViewerSecond.PanTool2Cursor = cursor;
        }

        public void SetAnnotEditCursor(Cursor cursor)
        {
            PdfViewerFirst.AnnotEditCursor = cursor;
            PdfViewerSecond.AnnotEditCursor = cursor;
        }

        /// <summary>
        /// Returns the active view's text selection, or an empty string rather than null.
        /// </summary>
        public string GetSelectedText()
        {
            if (ActiveViewIndex == 0 && PdfViewerFirst != null)
            {
                return PdfViewerFirst.GetSelectedText();
            }
            else if (ActiveViewIndex == 1 && PdfViewerSecond != null)
            {
                return PdfViewerSecond.GetSelectedText();
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the active view resets its form fields. The result is OR-ed so that any successful
        /// reset triggers the reload.
        /// </summary>
        public void ResetForm(List<int> pageList)
        {
            bool result = false;
            if (ActiveViewIndex == 0 && PdfViewerFirst != null)
            {
                result |= PdfViewerFirst.ResetForm(pageList);
            }
            if(ActiveViewIndex == 1 && PdfViewerSecond != null)
            {
                result |= PdfViewerSecond.ResetForm(pageList);
            }
            // After a reset, the document's loaded pages are released and both views reload, so
            // each view picks up the reset field values.
            if (result)
            {
                Document?.ReleasePages();
                PdfViewerFirst?.ReloadDocument();
                PdfViewerSecond?.ReloadDocument();
            }
        }

        /// <summary>
        /// Both edit-location helpers act only when the first view is in PDFEdit mouse mode.
        /// Otherwise the call is ignored.
        /// </summary>
        public void JumpEditingLoction(CEditingLocation editingLocation, bool isSelectRanage)
        {
            if (PdfViewerFirst != null)
            {
                if (PdfViewerFirst.MouseMode == MouseModes.PDFEdit)
                {
                    PdfViewerFirst.JumpEditingLoction(editingLocation, isSelectRanage);
                }
            }
        }

        /// <summary>
        /// timeCheck is passed through unchanged to the first view's MoveEditArea.
        /// </summary>
        public void MoveEditArea(Point movePos, bool timeCheck = true)
        {
            if (PdfViewerFirst != null)
            {
                if (PdfViewerFirst.MouseMode == MouseModes.PDFEdit)
                {
                    PdfViewerFirst.MoveEditArea(movePos, timeCheck);
                }
            }
        }

        /// <summary>
        /// Adds a handler for the specified routed event to the V object.
        /// </summary>
        /// <param name="routedEvent"></param>
        /// <param name="handler"></param>
        /// <param name="handledEventsToo"></param>
        /// <param name="addToLowLevel"></param>
        public new void AddHandler(RoutedEvent routedEvent, System.Delegate handler, bool handledEventsToo, bool addToLowLevel)
        {
            // With addToLowLevel set, the handler is attached to the first view rather than this
            // grid, so only events routed through that view reach it. The second view never gets
            // it.
            if (addToLowLevel)
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.AddHandler(routedEvent, handler, handledEventsToo);
                }
            }
            else
            {
                base.AddHandler(routedEvent, handler, handledEventsToo);
            }
        }

        /// <summary>
        /// Removal is attempted on both this grid and the first view, so a handler added by either
        /// AddHandler path is detached.
        /// </summary>
        public new void RemoveHandler(RoutedEvent routedEvent, System.Delegate handler)
        {
            base.RemoveHandler(routedEvent, handler);
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.RemoveHandler(routedEvent, handler);
            }
        }

        /// <summary>
        /// Scrolling and extent queries read and drive only the first view, whichever view is
        /// active.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset)
        {
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.SetHorizontalOffset(offset);
            }
        }

        /// <summary>
        /// The flag arguments are passed unchanged to the first view's skip-aware vertical offset
        /// setter.
        /// </summary>
        public void ScrollToVerticalOffset(double offset)
        {
            if (PdfViewerFirst != null)
            {
                PdfViewerFirst.SetVerticalOffsetSkip(offset, false, true);
            }
        }

        /// <summary>
        /// Without a first view, extent and offset queries return 0.
        /// </summary>
        public double GetExtendWidth()
        {
            if (PdfViewerFirst != null)
            {
                return PdfViewerFirst.ExtentWidth;
            }
            return 0;
        }

        public double GetExtendHeight()
        {
            if (PdfViewerFirst != null)
            {
                return PdfViewerFirst.ExtentHeight;
            }
            return 0;
        }

        public double GetVerticalOffset()
        {
            if (PdfViewerFirst != null)
            {
                return PdfViewerFirst.VerticalOffset;
            }
            return 0;
        }

        public double GetHorizontalOffset()
        {
            if (PdfViewerFirst != null)
            {
                return PdfViewerFirst.HorizontalOffset;
            }
            return 0;
        }

        /// <summary>
        /// Set align for selected PDF edit.
        /// </summary>
        /// <param name="align"></param>
        internal void SetPDFEditAligment(AlignModes align)
        {
            // Alignment applies to the first view's PDF-edit selection only.
            PdfViewerFirst?.SetPDFEditAlignment(align);
        }

        #endregion

        //The following is an event

        #region External event
        internal event EventHandler AfterDocumentChanged;
        /// <summary>
        /// DocumentLoaded is raised from Load through OnDocumentLoaded. DocumentClosed and
        /// AfterDocumentChanged have raise helpers below, but no shown path calls them.
        /// </summary>
        internal event EventHandler DocumentLoaded;
        internal event EventHandler DocumentClosed;

        /// <summary>
        /// The event of the document status changes.
        /// </summary>
        public event EventHandler<KeyValuePair<string, object>> InfoChanged;
        /// <summary>
        /// The event when the render completed.
        /// </summary>
        public event EventHandler<KeyValuePair<string, object>> RenderCompleted;

        /// <summary>
        /// This event and the ones below store no handlers on this class. Each subscription is
        /// forwarded to the inner views at the moment it is made, so unsubscribing must pass the
        /// same delegate to reach them.
        /// </summary>
        public event EventHandler<AnnotAttribEvent> AnnotActiveHandler
        { add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.AnnotActiveHandler += value;
                }

                if(PdfViewerSecond != null) {
                    PdfViewerSecond.AnnotActiveHandler += value;
                }
            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.AnnotActiveHandler -= value;
                }

                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.AnnotActiveHandler -= value;
                }
            }
        }

        public event EventHandler<AnnotCommandArgs> AnnotCommandHandler
        {
            add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.AnnotCommandHandler += value;
                }

                if (PdfViewerSecond != null)
                {
                    PdfViewerSecond.AnnotCommandHandler += value;
                }
            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.AnnotCommandHandler -= value;
                }
                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.AnnotCommandHandler -= value;
                }
            }
        }

        public event EventHandler<SnapshotCommandArgs> SnapshotCommandHandler
        {
            add
            {
                if(PdfViewerFirst != null)
                {
                    PdfViewerFirst.SnapshotCommandHandler += value;
                }
                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.SnapshotCommandHandler += value;
                }
            }
            remove
            {
                if(PdfViewerFirst != null)
                {
                    PdfViewerFirst.SnapshotCommandHandler -= value;
                }
                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.SnapshotCommandHandler -= value;
                }
            }
        }

        /// <summary>
        /// Increase, decrease, deletion, and great event of PDF text editing.
        /// </summary>
        public event EventHandler<PDFEditCommand> PDFEditCommandHandler
        {
            // The PDF-edit events are wired to the first view only, because text editing happens
            // only there. This one maps to the view's TextEditCommandHandler.
            add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.TextEditCommandHandler += value;
                }

            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.TextEditCommandHandler -= value;
                }
            }
        }

        /// <summary>
        /// Get PDF edit parameters.
        /// </summary>
        public event EventHandler<PDFEditEvent> PDFEditActiveHandler
        {
            add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.PDFEditActiveHandler += value;
                }

            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.PDFEditActiveHandler -= value;
                }
            }
        }

        public event EventHandler<List<PDFEditEvent>> PDFEditMultiActiveHandler
        {
            add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.PDFEditMultiActiveHandler += value;
                }

            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.PDFEditMultiActiveHandler -= value;
                }
            }
        }

        /// <summary>
        /// Wheel-zoom notifications from either view reach the same subscriber. The bool argument
        /// comes from the view.
        /// </summary>
        public event EventHandler<bool> MouseWheelZoomHandler
        {
            add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.MouseWheelZoomHandler += value;
                }

                if (PdfViewerSecond != null)
                {
                    PdfViewerSecond.MouseWheelZoomHandler += value;
                }
            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.MouseWheelZoomHandler -= value;
                }

                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.MouseWheelZoomHandler -= value;
                }
            }
        }

        /// <summary>
        /// Annotation editing events.
        /// </summary>
        public event EventHandler<List<AnnotEditEvent>> AnnotEditHandler
        { add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.AnnotEditHandler += value;
                }

                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.AnnotEditHandler += value;
                }
            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.AnnotEditHandler -= value;
                }

                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.AnnotEditHandler -= value;
                }
            }
        }

        /// <summary>
        /// The event of widget clicked.
        /// </summary>
        public event EventHandler<WidgetArgs> WidgetClickHandler
        {
            add
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.WidgetClickHandler += value;
                }
                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.WidgetClickHandler += value;
                }

            }
            remove
            {
                if (PdfViewerFirst != null)
                {
                    PdfViewerFirst.WidgetClickHandler -= value;
                }
                if(PdfViewerSecond != null)
                {
                    PdfViewerSecond.WidgetClickHandler -= value;
                }
            }
        }
        /// <summary>
        /// The event of PDFAction happen.
        /// </summary>
        public event EventHandler<CPDFAction> PDFActionHandler;
        #endregion


        #region Parameters...

        /// <summary>
        /// Split layout currently applied. Only SetSplitMode changes it, through the private
        /// setter.
        /// </summary>
        public SplitMode Mode
        {
            get
            {
                return _splitMode;
            }

            // InfoChanged fires with key "SplitMode" only when the value actually changes.
            private set
            {
                if (_splitMode != value)
                {
                    _splitMode = value;
                    InfoChanged?.Invoke(this, new KeyValuePair<string, object>("SplitMode", _splitMode));
                }
            }
        }

        /// <summary>
        /// Shared document for both views. It is set by InitDocument or CreateDocument and cleared
        /// by CloseDocument after release.
        /// </summary>
        public CPDFDocument Document { get; private set; }

        /// <summary>
        /// Index of the view that receives single-view calls. Unlike Mode, every assignment raises
        /// InfoChanged with key "ActiveViewIndex", even when the value has not changed.
        /// </summary>
        internal int ActiveViewIndex
        {
            get
            {
                return _ActiveViewIndex;
            }
            set
            {
                _ActiveViewIndex = value;
                if (InfoChanged != null)
                {
                    InfoChanged(this, new KeyValuePair<string, object>("ActiveViewIndex", _ActiveViewIndex));
                }
            }
        }
        #endregion
        /// <summary>
        /// False only while SetCropMode runs, and SetMouseMode checks it.
        /// </summary>
        private bool autoCropFinished = true;
        /// <summary>
        /// Builds both views and their scroll hosts, links them to this container, wires the
        /// annotation sync and mouse handlers, and starts with a single visible view. Mode is set
        /// to None and ActiveViewIndex to 0, which raises InfoChanged only if a subscriber already
        /// exists.
        /// </summary>
        public CPDFViewer() : base()
        {
            Document = null;

            Splitter = new GridSplitter();
            Splitter.ShowsPreview = true;

            PdfViewerFirst = new PagesViewer();
            PdfViewerSecond = new PagesViewer();
            
            // The ids 0 and 1 match ActiveViewIndex values, and ParentView lets each view call
            // back into this container.
            PdfViewerFirst.PagesViewerId = 0;
            PdfViewerSecond.PagesViewerId = 1;
            PdfViewerFirst.ParentView = this;
            PdfViewerSecond.ParentView = this;
           
            // Only the first view records undo entries. Changes made through the second view reach
            // the undo history via the sync path or the shared UndoManager property.
            PdfViewerSecond.UndoManager.EnableRecord = false;
            PdfViewerSecond.EnableSelectActiveEvent = false;
            
            // Each view's annotation change is forwarded to the other. See the two handlers below
            // for the split-mode condition.
            PdfViewerFirst.AnnotSyncChangedHandler += PdfViewerFirst_AnnotChangedHandler;
            PdfViewerSecond.AnnotSyncChangedHandler += PdfViewerSecond_AnnotChangedHandler;

            ScrollViewerFirst = new ScrollViewer();
            ScrollViewerSecond = new ScrollViewer();
            ScrollViewerFirst.Focusable = false;
            ScrollViewerSecond.Focusable = false;
            ScrollViewerFirst.Content = PdfViewerFirst;
            ScrollViewerSecond.Content = PdfViewerSecond;
            // Logical scrolling is enabled, and scroll bars appear only when the content
            // overflows.
            ScrollViewerSecond.CanContentScroll = ScrollViewerFirst.CanContentScroll = true;
            ScrollViewerSecond.HorizontalScrollBarVisibility = ScrollViewerFirst.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            ScrollViewerSecond.VerticalScrollBarVisibility = ScrollViewerFirst.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Registered with handledEventsToo, so the release is seen even when a scroll bar
            // thumb has already handled it.
            ScrollViewerFirst.AddHandler(ScrollViewer.MouseUpEvent, new MouseButtonEventHandler(ScrollViewer_MouseLeftButtonUp), true);
            ScrollViewerSecond.AddHandler(ScrollViewer.MouseUpEvent, new MouseButtonEventHandler(ScrollViewer_MouseLeftButtonUp), true);
            Splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            Splitter.VerticalAlignment = VerticalAlignment.Stretch;
            // The splitter and second host start collapsed, so the first view fills the grid until
            // a split is requested.
            Splitter.Visibility = Visibility.Collapsed;
            Splitter.Background = new SolidColorBrush(Color.FromRgb(207, 209, 217));

            ScrollViewerSecond.Visibility = Visibility.Collapsed;

            // All three children live in the grid from the start. SetSplitMode only changes their
            // row, column and visibility.
            Children.Add(Splitter);
            Children.Add(ScrollViewerFirst);
            Children.Add(ScrollViewerSecond);

            // Registered with handledEventsToo so that clicks already consumed by the views still
            // update ActiveViewIndex.
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseLeftButtonDown), true);
            Mode = SplitMode.None;
            ActiveViewIndex = 0;
        }

        /// <summary>
        /// Finishes a page-number update that PdfViewer_InfoChanged held back during a thumb drag.
        /// When the thumb is released, the active view's current page is reported as one-based.
        /// </summary>
        private void ScrollViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // For example, if CurrentIndex is 4 on release, RenderCompleted is raised with
            // RenderNum 5.
            if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb)//if the scroll bar thumb was dragged
            {
                if (ActiveViewIndex == 0 &&  PdfViewerFirst.renderViewer != null)//if this is the first view (main view)
                {
                    RenderCompleted?.Invoke(this, new KeyValuePair<string, object>("RenderNum", PdfViewerFirst.renderViewer.CurrentIndex + 1));
                }else if(ActiveViewIndex == 1 && PdfViewerSecond.renderViewer != null)//if this is the second view
                {
                    RenderCompleted?.Invoke(this, new KeyValuePair<string, object>("RenderNum", PdfViewerSecond.renderViewer.CurrentIndex + 1));
                }
            }
        }

        /// <summary>
        /// Changes made in the second view are always mirrored to the first, since the second view
        /// is shown only in split mode.
        /// </summary>
        private void PdfViewerSecond_AnnotChangedHandler(object sender, AnnotSyncEvent e)
        {
            PdfViewerFirst.AnnotSyncChange(e);
        }

        /// <summary>
        /// Changes made in the first view are mirrored only while a split is shown. In single mode
        /// the second view is not updated here.
        /// </summary>
        private void PdfViewerFirst_AnnotChangedHandler(object sender, AnnotSyncEvent e)
        {
            if (Mode != SplitMode.None)
            {
                PdfViewerSecond.AnnotSyncChange(e);
            }
        }

        /// <summary>
        /// Set up split view mode.
        /// </summary>
        /// <param name="newMode"></param>
        public void SetSplitMode(SplitMode newMode)
        {
            // A split is refused while the first view is in PDFEdit mouse mode. Returning to None
            // is still allowed.
            if (newMode != SplitMode.None && MouseMode == MouseModes.PDFEdit)
                return;
            // Calling with the current mode does nothing, so repeated calls do not rebuild the
            // layout.
            if (Mode != newMode)
            {
                Mode = newMode;

                // Row and column definitions and attached positions are reset first. This lets a
                // switch straight from Vertical to Horizontal, or back, start from a clean grid.
                RowDefinitions.Clear();
                ColumnDefinitions.Clear();

                ScrollViewerFirst.ClearValue(Grid.ColumnProperty);
                Splitter.ClearValue(Grid.ColumnProperty);
                ScrollViewerSecond.ClearValue(Grid.ColumnProperty);

                ScrollViewerFirst.ClearValue(Grid.RowProperty);
                Splitter.ClearValue(Grid.RowProperty);
                ScrollViewerSecond.ClearValue(Grid.RowProperty);

                // Both split modes need the splitter and second view shown. The None branch hides
                // them again.
                Splitter.Visibility = Visibility.Visible;
                ScrollViewerSecond.Visibility = Visibility.Visible;

                // Vertical puts the views side by side in three columns: left view, splitter,
                // right view.
                if (Mode == SplitMode.Vertical)
                {
                    ColumnDefinition def = new ColumnDefinition();
                    def.Width = new GridLength(1, GridUnitType.Star);
                    ColumnDefinitions.Add(def);
                    def = new ColumnDefinition();
                    // The outer tracks are one star each, sharing the remaining width equally. The
                    // middle track is Auto, so it takes the splitter's fixed width of 15.
                    def.Width = GridLength.Auto;
                    ColumnDefinitions.Add(def);
                    def = new ColumnDefinition();
                    def.Width = new GridLength(1, GridUnitType.Star);
                    ColumnDefinitions.Add(def);

                    ScrollViewerFirst.ClearValue(Grid.ColumnProperty);
                    ScrollViewerFirst.SetValue(Grid.ColumnProperty, 0);
                    Splitter.SetValue(Grid.ColumnProperty, 1);
                    Splitter.Width = 15;
                    Splitter.ClearValue(FrameworkElement.HeightProperty);
                    ScrollViewerSecond.SetValue(Grid.ColumnProperty, 2);
                    Splitter.Cursor = Cursors.SizeWE;

                    // The second view copies the first view's zoom and scroll offsets, so it opens
                    // on the same spot.
                    PdfViewerSecond.Zoom(PdfViewerFirst.ZoomFactor);
                    PdfViewerSecond.SetHorizontalOffset(PdfViewerFirst.HorizontalOffset);
                    PdfViewerSecond.SetVerticalOffset(PdfViewerFirst.VerticalOffset);
                }
                else if (Mode == SplitMode.Horizontal)
                {
                    // Horizontal stacks the views in three rows, with the same star, Auto, star
                    // sizing and a 15-high splitter.
                    RowDefinition def = new RowDefinition();
                    def.Height = new GridLength(1, GridUnitType.Star);
                    RowDefinitions.Add(def);
                    def = new RowDefinition();
                    def.Height = GridLength.Auto;
                    RowDefinitions.Add(def);
                    def = new RowDefinition();
                    def.Height = new GridLength(1, GridUnitType.Star);
                    RowDefinitions.Add(def);

                    ScrollViewerFirst.SetValue(Grid.RowProperty, 0);
                    Splitter.SetValue(Grid.RowProperty, 1);
                    Splitter.Height = 15;
                    Splitter.ClearValue(FrameworkElement.WidthProperty);
                    ScrollViewerSecond.SetValue(Grid.RowProperty, 2);
                    Splitter.Cursor = Cursors.SizeNS;

                    PdfViewerSecond.Zoom(PdfViewerFirst.ZoomFactor);
                    PdfViewerSecond.SetHorizontalOffset(PdfViewerFirst.HorizontalOffset);
                    PdfViewerSecond.SetVerticalOffset(PdfViewerFirst.VerticalOffset);
                }
                else if (Mode == SplitMode.None)
                {
                    // Leaving a split hides the second view and makes the first view active again.
                    // With the definitions cleared, the first view fills the grid.
                    Splitter.Visibility = Visibility.Collapsed;
                    ScrollViewerSecond.Visibility = Visibility.Collapsed;
                    ActiveViewIndex = 0;
                }
            }
        }

        /// <summary>
        /// Replaces the default splitter background set in the constructor.
        /// </summary>
        public void SetSplitBarColor(Color newColor)
        {
            Splitter.Background = new SolidColorBrush(newColor);
        }

        /// <summary>
        /// Initialize the depth of the specified document path, and undo the initialization of the previous document.
        /// </summary>
        /// <param name="filePath"></param>
        public void InitDocument(string filePath)
        {
            // Any current document is closed and released first. The views' InfoChanged
            // subscriptions are dropped, and the views let go of the document.
            if (Document != null)
            {
                CloseDocument();
                PdfViewerFirst.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerSecond.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerFirst.CloseDocument();
                PdfViewerSecond.CloseDocument();
            }
            // The new document is only stored here. Load must be called afterwards to show it in
            // the views.
            Document = CPDFDocument.InitWithFilePath(filePath);
        }

        /// <summary>
        /// Initialize with specified document.
        /// </summary>
        /// <param name="doc"></param>
        public void InitDocument(CPDFDocument doc)
        {
            if (Document != null)
            {
                CloseDocument();
                PdfViewerFirst.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerSecond.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerFirst.CloseDocument();
                PdfViewerSecond.CloseDocument();
            }
            // The given document is adopted as is. CloseDocument will later release it.
            Document = doc;
        }

        /// <summary>
        /// Initialize with the new document.
        /// </summary>
        public void CreateDocument()
        {
            if (Document != null)
            {
                CloseDocument();
                PdfViewerFirst.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerSecond.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerFirst.CloseDocument();
                PdfViewerSecond.CloseDocument();
            }
            // An empty document is created and, as with the other initializers, displayed only
            // after Load.
            Document = CPDFDocument.CreateDocument();
        }

        /// <summary>
        /// Optionally, you do not use the Load Function and load it manually.
        /// </summary>
        public void Load()
        {
            // Load does nothing when no document has been initialized.
            if (Document != null)
            {
                PdfViewerFirst.LoadDocument(Document);
                PdfViewerSecond.LoadDocument(Document);
                // Unsubscribing before subscribing keeps a single InfoChanged handler per view,
                // even when Load is called more than once.
                PdfViewerFirst.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerSecond.InfoChanged -= PdfViewer_InfoChanged;
                PdfViewerFirst.InfoChanged += PdfViewer_InfoChanged;
                PdfViewerSecond.InfoChanged += PdfViewer_InfoChanged;

                // Loading resets to single view. If Mode is already None, SetSplitMode does
                // nothing.
                SetSplitMode(SplitMode.None);
                OnDocumentLoaded(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turns view notifications into this control's events. "RenderNum" goes to RenderCompleted
        /// and every other key goes to InfoChanged with the original sender.
        /// </summary>
        private void PdfViewer_InfoChanged(object sender, KeyValuePair<string, object> e)
        {
            if (InfoChanged != null || RenderCompleted != null)
            {
                // If this control has no subscribers for either event, nothing is forwarded.
                if (e.Key == "RenderNum")
                {
                    // While the left button is held after a press that did not land on a
                    // PagesViewer, such as a scroll bar drag, page-number updates are dropped.
                    // ScrollViewer_MouseLeftButtonUp then reports the final page on release.
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        HitTestResult hitResult = VisualTreeHelper.HitTest(this, mouseLeftDownPos);
                        if (hitResult != null && hitResult.VisualHit != null)
                        {
                            if (!(hitResult.VisualHit is PagesViewer))
                            {
                                return;
                            }
                        }
                    }
                    // Raised with this control as the sender. Other keys keep the inner view as
                    // their sender.
                    RenderCompleted?.Invoke(this, e);
                }
                else
                {
                    InfoChanged?.Invoke(sender, e);
                }
            }
        }

        /// <summary>
        /// Close document and release reference.
        /// </summary>
        public void CloseDocument()
        {
            // Both views stop rendering before the document is released, and Document is set to
            // null so repeated calls are harmless.
            PdfViewerFirst.StopRenderWork();
            PdfViewerSecond.StopRenderWork();
            if (Document != null)
            {
                Document.Release();
                Document = null;
            }
        }

        /// <summary>
        /// Notify when document is changed.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnAfterDocumentChanged(EventArgs e)
        {
            // Subscribers are called with this control as the sender.
            AfterDocumentChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Notify when document is loaded.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDocumentLoaded(EventArgs e)
        {
            DocumentLoaded?.Invoke(this, e);
        }

        /// <summary>
        /// Notify when document is closed.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDocumentClosed(EventArgs e)
        {
            DocumentClosed?.Invoke(this, e);
        }

        /// <summary>
        /// Set view mode.
        /// </summary>
        /// <param name="newMode"></param>
        public void ChangeViewMode(ViewMode newMode)
        {
            // View mode, fit mode, zoom and navigation go only to the active view. The other view
            // keeps its own settings.
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.ChangeViewMode(newMode);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.ChangeViewMode(newMode);
            }
        }

        /// <summary>
        /// Change fit mode.
        /// </summary>
        /// <param name="newMode"></param>
        public void ChangeFitMode(FitMode newMode)
        {
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.ChangFitMode(newMode);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.ChangFitMode(newMode);
            }
        }

        /// <summary>
        /// Works out which view the user clicked and makes it active.
        /// </summary>
        protected void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press position is stored for PdfViewer_InfoChanged, which hit-tests it later
            // while the button is held.
            mouseLeftDownPos = e.GetPosition(this);
            // A direct hit on a view picks it immediately.
            HitTestResult firstResult = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (firstResult != null && firstResult.VisualHit == PdfViewerFirst)
            {
                ActiveViewIndex = 0;
            }
            else if (firstResult != null && firstResult.VisualHit == PdfViewerSecond)
            {
                ActiveViewIndex = 1;
            }
            else
            {
                // Clicks on scroll bars or padding do not hit the view itself, so each scroll host
                // is hit-tested in its own coordinates, first before second. A miss on both leaves
                // ActiveViewIndex unchanged.
                firstResult = VisualTreeHelper.HitTest(ScrollViewerFirst, e.GetPosition(ScrollViewerFirst));
                if (firstResult != null)
                {
                    ActiveViewIndex = 0;
                }
                else
                {
                    firstResult = VisualTreeHelper.HitTest(ScrollViewerSecond, e.GetPosition(ScrollViewerSecond));
                    if (firstResult != null)
                    {
                        ActiveViewIndex = 1;
                    }
                }
            }
        }
        /// <summary>
        /// Zoom the view by specify factor.
        /// </summary>
        /// <param name="newZoom"></param>
        public void Zoom(double newZoom)
        {
            // Zoom affects only the active view. SetSplitMode copies zoom only when a split opens.
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.Zoom(newZoom);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.Zoom(newZoom);
            }
        }

        /// <summary>
        /// Go to a specify page.
        /// </summary>
        /// <param name="pageIndex"></param>
        public void GoToPage(int pageIndex)
        {
            // Page indices are passed through unchanged. Range handling is left to the view.
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.GoToPage(pageIndex);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.GoToPage(pageIndex);
            }
        }

        /// <summary>
        /// Go to page in relative position.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pagePoint"></param>
        public void GoToPage(int pageIndex, Point pagePoint)
        {
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.GoToPage(pageIndex, pagePoint);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.GoToPage(pageIndex, pagePoint);
            }
        }

        /// <summary>
        /// This and the next three getters return the active view's value only if that view is
        /// Visible. Otherwise they fall back to 0, 0, FitFree and SingleContinuous.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                if (ActiveViewIndex == 0 && PdfViewerFirst.Visibility == Visibility.Visible)
                    return PdfViewerFirst.ZoomFactor;
                if (ActiveViewIndex == 1 && PdfViewerSecond.Visibility == Visibility.Visible)
                    return PdfViewerSecond.ZoomFactor;
                return 0;
            }
        }

        public int CurrentIndex
        {
            get
            {
                if (ActiveViewIndex == 0 && PdfViewerFirst.Visibility == Visibility.Visible)
                    return PdfViewerFirst.PageIndex;
                if (ActiveViewIndex == 1 && PdfViewerSecond.Visibility == Visibility.Visible)
                    return PdfViewerSecond.PageIndex;
                return 0;
            }
        }

        public FitMode ModeFit
        {
            get
            {
                if (ActiveViewIndex == 0 && PdfViewerFirst.Visibility == Visibility.Visible)
                    return PdfViewerFirst.ModeFit;
                if (ActiveViewIndex == 1 && PdfViewerSecond.Visibility == Visibility.Visible)
                    return PdfViewerSecond.ModeFit;
                return FitMode.FitFree;
            }
        }

        public ViewMode ModeView
        {
            get
            {
                if (ActiveViewIndex == 0 && PdfViewerFirst.Visibility == Visibility.Visible)
                    return PdfViewerFirst.ModeView;
                if (ActiveViewIndex == 1 && PdfViewerSecond.Visibility == Visibility.Visible)
                    return PdfViewerSecond.ModeView;
                return ViewMode.SingleContinuous;
            }
        }

        /// <summary>
        /// Get the current mouse mode.
        /// </summary>
        public MouseModes MouseMode
        {
            // Mouse mode is read from the first view. SetMouseMode keeps both views in step.
            get
            {
                return PdfViewerFirst.MouseMode;
            }
        }

        /// <summary>
        /// Gets the toolbox manager of the current view.
        /// </summary>
        public ToolManager ToolManager
        {
            // Always the first view's tool manager, even while the second view is active.
            get
            {
                return PdfViewerFirst.ToolManager;
            }
        }

        /// <summary>
        /// Get the undo manager of the current view.
        /// </summary>
        public UndoManager UndoManager
        {
            // The first view holds the only undo history that records entries, so changes from
            // either view are added here.
            get
            {
                return PdfViewerFirst.UndoManager;
            }
        }

        /// <summary>
        /// Turn on or off the multiple PDF editing.
        /// </summary>
        public bool EnableMultiSelectEdit
        {
            get
            {
                return PdfViewerFirst != null && PdfViewerFirst.EnableMultiSelectEdit;
            }
            set
            {
                // Only a real change takes effect. Turning multi-select off while more than one
                // edit item is selected clears that selection first, raising events.
                if (PdfViewerFirst != null && PdfViewerFirst.EnableMultiSelectEdit != value)
                {
                    if (PdfViewerFirst.EnableMultiSelectEdit && PdfViewerFirst.MultiSelectEditList.Count > 1)
                    {
                        PdfViewerFirst.ClearSelectPDFEdit(true);
                    }
                    PdfViewerFirst.EnableMultiSelectEdit = value;
                }

            }
        }

        /// <summary>
        /// Set the pages select text.
        /// </summary>
        /// <param name="searchTexts"></param>
        /// <param name="selectBrush"></param>
        public void SetPageSelectText(List<TextSearchItem> searchTexts, SolidColorBrush selectBrush)
        {
            // Search highlights are applied to the active view only.
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst?.SetPageSelectText(searchTexts, selectBrush);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond?.SetPageSelectText(searchTexts, selectBrush);
            }
        }

        /// <summary>
        /// Highlights are cleared in both views, since either one may hold them.
        /// </summary>
        public void ClearPageSelectText()
        {
            PdfViewerFirst?.ClearPageSelectText();
            PdfViewerSecond?.ClearPageSelectText();
        }

        /// <summary>
        /// Creates an annotation through the active view. On success it records one undo group and
        /// one edit event per created annotation, then notifies subscribers and the other view.
        /// </summary>
        public bool CreatePageAnnot(int pageIndex, AnnotHandlerEventArgs args)
        {
            bool result = false;
            object createdAnnot = null;
            List<AnnotEditEvent> annotEditList = new List<AnnotEditEvent>();
            UndoHistoryItemGroup undolist = new UndoHistoryItemGroup();
            PagesViewer viewSelected = null;
            // If ActiveViewIndex is neither 0 nor 1, no view runs, viewSelected stays null, and
            // the method returns false.
            if (ActiveViewIndex == 0)
            {
                result = PdfViewerFirst.CreatePageAnnot(pageIndex, args, out createdAnnot);
                viewSelected = PdfViewerFirst;
            }
            if (ActiveViewIndex == 1)
            {
                result = PdfViewerSecond.CreatePageAnnot(pageIndex, args, out createdAnnot);
                viewSelected = PdfViewerSecond;
            }
            if (result)
            {
                // The view may return a single args object or a list. Each case builds the same
                // Add history item and edit event per annotation.
                if (createdAnnot is AnnotHandlerEventArgs)
                {
                    AnnotHandlerEventArgs eventArgs = createdAnnot as AnnotHandlerEventArgs;
                    UndoHistoryItem tempHistory = new UndoHistoryItem();
                    tempHistory.Action = ActionType.Add;
                    tempHistory.DataPrev = null;
                    tempHistory.DataCurrent = eventArgs;
                    undolist.HistoryItemList.AddCheck(tempHistory);

                    AnnotEditEvent tempEvent = new AnnotEditEvent();
                    tempEvent.ChangedAttribs = eventArgs.GetAnnotAttrib();
                    tempEvent.EditAction = ActionType.Add;
                    tempEvent.EditAnnotArgs = eventArgs;
                    tempEvent.AnnotIndex = eventArgs.AnnotIndex;
                    annotEditList.Add(tempEvent);
                }
                // For a list of three created annotations, the group holds three Add items and
                // three edit events, one undo step in total.
                if (createdAnnot is List<AnnotHandlerEventArgs>)
                {
                    List<AnnotHandlerEventArgs> eventArgList = createdAnnot as List<AnnotHandlerEventArgs>;
                    foreach (var eventArgs in eventArgList)
                    {
                        UndoHistoryItem tempHistory = new UndoHistoryItem();
                        tempHistory.Action = ActionType.Add;
                        tempHistory.DataPrev = null;
                        tempHistory.DataCurrent = eventArgs;
                        undolist.HistoryItemList.AddCheck(tempHistory);

                        AnnotEditEvent tempEvent = new AnnotEditEvent();
                        tempEvent.ChangedAttribs = eventArgs.GetAnnotAttrib();
                        tempEvent.EditAction = ActionType.Add;
                        tempEvent.EditAnnotArgs = eventArgs;
                        tempEvent.AnnotIndex = eventArgs.AnnotIndex;
                        annotEditList.Add(tempEvent);
                    }
                }
                if (undolist.HistoryItemList.Count > 0)
                {
                    // Whichever view created the annotations, the group goes to the shared
                    // UndoManager of the first view.
                    UndoManager.AddChange(undolist);
                }
                // Edit subscribers and the sync path are notified only by the creating view, and
                // its selection is then cleared.
                if (annotEditList.Count > 0 && viewSelected != null)
                {
                    viewSelected.InvokeAnnotEditHandler(annotEditList);
                    viewSelected.InvokeAnnotSyncChanged(new AnnotSyncEvent()
                    {
                        EditEventList = annotEditList,
                        HistoryItemGroup = undolist
                    });
                    viewSelected.ClearSelectAnnots();
                }
            }
            return result;
        }

        /// <summary>
        /// Removes one annotation from the active view and reports the removal as a Del edit event.
        /// </summary>
        public bool RemovePageAnnot(int pageIndex, int annotIndex)
        {
            bool result = false;
            AnnotHandlerEventArgs removeEvent = null;
            if(ActiveViewIndex == 0)
            {
                result = PdfViewerFirst.RemovePageAnnot(pageIndex, annotIndex, out removeEvent);
                if(result && removeEvent != null)
                {
                    // In PDFEdit mode, the cached render and view images are dropped and a repaint
                    // is forced, so the removed annotation disappears from the cached page image.
                    if (PdfViewerFirst.MouseMode == MouseModes.PDFEdit)
                    {
                        PdfViewerFirst.LastRenderImage = null;
                        PdfViewerFirst.LastViewImage = null;
                        PdfViewerFirst.LastViewRect = Rect.Empty;
                        PdfViewerFirst.InvalidateVisual();
                    }
                    List<AnnotEditEvent> annotEditList = new List<AnnotEditEvent>();
                    UndoHistoryItemGroup undolist = new UndoHistoryItemGroup();
                    UndoHistoryItem tempHistory = new UndoHistoryItem();
                    tempHistory.Action = ActionType.Del;
                    tempHistory.DataPrev = null;
                    tempHistory.DataCurrent = removeEvent;
                    undolist.HistoryItemList.AddCheck(tempHistory);

                    AnnotEditEvent tempEvent = new AnnotEditEvent();
                    tempEvent.ChangedAttribs = removeEvent.GetAnnotAttrib();
                    tempEvent.EditAction = ActionType.Del;
                    tempEvent.EditAnnotArgs = removeEvent;
                    tempEvent.AnnotIndex = annotIndex;
                    annotEditList.Add(tempEvent);

                    // On this branch a single Del history item, not the group, is added to the
                    // first view's undo manager. The sync event then carries the group to the
                    // second view when split.
                    PdfViewerFirst.UndoManager?.AddChange(tempHistory);
                    PdfViewerFirst.InvokeAnnotSyncChanged(new AnnotSyncEvent()
                    {
                        EditEventList = annotEditList,
                        HistoryItemGroup = undolist
                    });
                }
            }
            if (ActiveViewIndex == 1)
            {
                result = PdfViewerSecond.RemovePageAnnot(pageIndex, annotIndex, out removeEvent);
                if (result && removeEvent != null)
                {
                    if (PdfViewerSecond.MouseMode == MouseModes.PDFEdit)
                    {
                        PdfViewerSecond.LastRenderImage = null;
                        PdfViewerSecond.LastViewImage = null;
                        PdfViewerSecond.LastViewRect = Rect.Empty;
                        PdfViewerSecond.InvalidateVisual();
                    }
                    List<AnnotEditEvent> annotEditList = new List<AnnotEditEvent>();
                    UndoHistoryItemGroup undolist = new UndoHistoryItemGroup();
                    UndoHistoryItem tempHistory = new UndoHistoryItem();
                    tempHistory.Action = ActionType.Del;
                    tempHistory.DataPrev = null;
                    tempHistory.DataCurrent = removeEvent;
                    undolist.HistoryItemList.AddCheck(tempHistory);

                    AnnotEditEvent tempEvent = new AnnotEditEvent();
                    tempEvent.ChangedAttribs = removeEvent.GetAnnotAttrib();
                    tempEvent.EditAction = ActionType.Del;
                    tempEvent.EditAnnotArgs = removeEvent;
                    tempEvent.AnnotIndex = annotIndex;
                    annotEditList.Add(tempEvent);
                    // The second-view branch records no undo entry itself. It raises the sync
                    // event, which the constructor wiring forwards to the first view.
                    PdfViewerSecond.InvokeAnnotSyncChanged(new AnnotSyncEvent()
                    {
                        EditEventList = annotEditList,
                        HistoryItemGroup = undolist
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Removes many annotations at once, keyed by page index to annotation indices, and records
        /// them as one Del undo group.
        /// </summary>
        public bool RemovePageAnnot(Dictionary<int, List<int>> removeAnnots)
        {
            bool result = false;
            List<AnnotHandlerEventArgs> removeEvents = new List<AnnotHandlerEventArgs>();
            if(ActiveViewIndex == 0)
            {
                result = PdfViewerFirst.RemovePageAnnot(removeAnnots, out removeEvents);
                if (result && removeEvents != null && removeEvents.Count >0)
                {
                    if (PdfViewerFirst.MouseMode == MouseModes.PDFEdit)
                    {
                        PdfViewerFirst.LastRenderImage = null;
                        PdfViewerFirst.LastViewImage = null;
                        PdfViewerFirst.LastViewRect = Rect.Empty;
                        PdfViewerFirst.InvalidateVisual();
                    }

                    UndoHistoryItemGroup undolist = new UndoHistoryItemGroup();
                    List<AnnotEditEvent> annotEditList = new List<AnnotEditEvent>();
                    foreach (var removeEvent in removeEvents)
                    {
                        UndoHistoryItem tempHistory = new UndoHistoryItem();
                        tempHistory.Action = ActionType.Del;
                        tempHistory.DataPrev = null;
                        tempHistory.DataCurrent = removeEvent;
                        undolist.HistoryItemList.AddCheck(tempHistory);

                        AnnotEditEvent tempEvent = new AnnotEditEvent();
                        tempEvent.ChangedAttribs = removeEvent.GetAnnotAttrib();
                        tempEvent.EditAction = ActionType.Del;
                        tempEvent.EditAnnotArgs = removeEvent;
                        tempEvent.AnnotIndex = removeEvent.AnnotIndex;
                        annotEditList.Add(tempEvent);
                    }
                    // Both branches add the group to the first view's UndoManager, so one undo
                    // restores every annotation removed in this call.
                    UndoManager.AddChange(undolist);
                    PdfViewerFirst.InvokeAnnotSyncChanged(new AnnotSyncEvent()
                    {
                        EditEventList = annotEditList,
                        HistoryItemGroup = undolist
                    });
                }

                // Each branch returns right away. If ActiveViewIndex is neither 0 nor 1, false is
                // returned with nothing removed.
                return result;
            }
            if(ActiveViewIndex == 1)
            {
                result = PdfViewerSecond.RemovePageAnnot(removeAnnots, out removeEvents);
                if(result && removeEvents != null && removeEvents.Count>0)
                {
                    if (PdfViewerSecond.MouseMode == MouseModes.PDFEdit)
                    {
                        PdfViewerSecond.LastRenderImage = null;
                        PdfViewerSecond.LastViewImage = null;
                        PdfViewerSecond.LastViewRect = Rect.Empty;
                        PdfViewerSecond.InvalidateVisual();
                    }

                    UndoHistoryItemGroup undolist = new UndoHistoryItemGroup();
                    List<AnnotEditEvent> annotEditList = new List<AnnotEditEvent>();
                    foreach (var removeEvent in removeEvents)
                    {
                        UndoHistoryItem tempHistory = new UndoHistoryItem();
                        tempHistory.Action = ActionType.Del;
                        tempHistory.DataPrev = null;
                        tempHistory.DataCurrent = removeEvent;
                        undolist.HistoryItemList.AddCheck(tempHistory);

                        AnnotEditEvent tempEvent = new AnnotEditEvent();
                        tempEvent.ChangedAttribs = removeEvent.GetAnnotAttrib();
                        tempEvent.EditAction = ActionType.Del;
                        tempEvent.EditAnnotArgs = removeEvent;
                        tempEvent.AnnotIndex = removeEvent.AnnotIndex;
                        annotEditList.Add(tempEvent);
                    }
                    UndoManager.AddChange(undolist);
                    PdfViewerSecond.InvokeAnnotSyncChanged(new AnnotSyncEvent()
                    {
                        EditEventList = annotEditList,
                        HistoryItemGroup = undolist
                    });
                }

                return result;
            }
            return result;
        }

        /// <summary>
        /// The default pageIndex of -1 is passed through to the view unchanged, and the view
        /// decides what it means.
        /// </summary>
        public  void RotatePage(PageRotate angle, bool isClockwise, int pageIndex = -1)
        {
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.RotatePage(angle, isClockwise, pageIndex);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.RotatePage(angle, isClockwise, pageIndex);
            }
            // Both views are reloaded after rotating, so the other view does not keep a stale
            // layout.
            ReloadDocument();
        }

        /// <summary>
        /// Show or hide link area.
        /// </summary>
        /// <param name="showLink"></param>
        public void SetShowLink(bool showLink)
        {
            // ShowLink and CurrentShowLink are set together on the active view. GetShowLink reads
            // CurrentShowLink back.
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.ShowLink = showLink;

                PdfViewerFirst.CurrentShowLink = showLink;
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.ShowLink = showLink;
                PdfViewerSecond.CurrentShowLink = showLink;
            }
        }

        /// <summary>
        /// Get the show link status.
        /// </summary>
        /// <returns></returns>
        public bool GetShowLink()
        {
            // Returns false when ActiveViewIndex is neither 0 nor 1.
            if (ActiveViewIndex == 0)
                return PdfViewerFirst.CurrentShowLink;
            if (ActiveViewIndex == 1)
                return PdfViewerSecond.CurrentShowLink;
            return false;
        }

        /// <summary>
        /// Process links.
        /// </summary>
        /// <param name="action"></param>
        public void ProcessAction(CPDFAction action)
        {
            // The action is executed by the active view. Views report actions back through
            // InvokePDFActionHandler.
            if (ActiveViewIndex == 0)
            {
                PdfViewerFirst.ProcessAction(action);
            }
            if (ActiveViewIndex == 1)
            {
                PdfViewerSecond.ProcessAction(action);
            }
        }

        /// <summary>
        /// Get draw mode.
        /// </summary>
        /// <returns></returns>
        public DrawModes GetDrawMode()
        {
            // Draw mode is read from the active view, with Normal as the fallback.
            if (ActiveViewIndex == 0)
            {
                return PdfViewerFirst.DrawMode;
            }
            if (ActiveViewIndex == 1)
            {
                return PdfViewerSecond.DrawMode;
            }
            return DrawModes.Draw_Mode_Normal;
        }

        /// <summary>
        /// Set draw mode.
        /// </summary>
        /// <param name="drawMode"></param>
        public void SetDrawMode(DrawModes drawMode, uint customBgColor = 0xffffffff)
        {
            // Render modes are gated by a verifier flag. When it is off, neither view changes.
            if (!CPDFSDKVerifier.RenderMode)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            // Both views get the same draw mode and background color so that a split shows
            // matching rendering.
            PdfViewerFirst.DrawMode = drawMode;
            PdfViewerFirst.CustomBgColor = customBgColor;

            PdfViewerSecond.DrawMode = drawMode;
            PdfViewerSecond.CustomBgColor = customBgColor;
        }

        /// <summary>
        /// Internal message sending.
        /// </summary>
        internal void InvokePDFActionHandler(CPDFAction action)
        {
            // Called by the views to raise PDFActionHandler with this control as the sender.
            PDFActionHandler?.Invoke(this, action);
        }

        #region Find & Replace
        /// <summary>
        /// Start find text
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="options"></param>
        public void StartFindText(string searchText, C_Search_Options options)
        {
            // Find and replace act on PDF-edit content in the first view only, so a search is
            // started only in PDFEdit mode.
            if (MouseMode != MouseModes.PDFEdit)
                return;
            // Existing search highlights in both views are cleared before the new search begins.
            ClearPageSelectText();
            PdfViewerFirst.StartFindText(searchText, options);
        }

        /// <summary>
        /// Find next text
        /// </summary>
        /// <returns></returns>
        public bool FindNext()
        {
            // Moves to the next match of the search started by StartFindText. The result comes
            // from the first view.
            return PdfViewerFirst.FindNext();
        }

        /// <summary>
        /// Find previous text
        /// </summary>
        /// <returns></returns>
        public bool FindPrevious()
        {
            return PdfViewerFirst.FindPrevious();
        }

        /// <summary>
        /// Replace text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool ReplaceText(string text)
        {
            // Replacement is done by the first view. The single-match form returns success, and
            // ReplaceAllText returns the view's count.
            return PdfViewerFirst.ReplaceText(text);
        }

        /// <summary>
        /// Replace all text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int ReplaceAllText(string text)
        {
            return PdfViewerFirst.ReplaceAllText(text);
        }
        #endregion
    }
}
