/*
 * A WPF panel that implements IScrollInfo itself to show the pages of a loaded CPDFDocument, and
 * adds PDF editing, annotation visuals and undo to that view. Loading a document builds a
 * RenderViewer that lays out the pages and returns the scroll extent. A separate RenderJobThread
 * produces render frames and hands each finished frame back through NotifyRenderFinished. That
 * callback swaps the frame in on the dispatcher thread, updates the page cache list and
 * invalidates the panel. Visual children come from visualControlList, which the annotation,
 * text-edit and image-edit helpers add to and remove from. The MouseMode setter switches input
 * handling between PDF editing and the other tools, and PastePDFEditData places copied edit items
 * on a page as one undo group.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.AnnotEvent;
using MiveVo.AnnotView;
using static MiveVo.Helpers;
using MiveVo.PdfViewer;
using Drawing = System.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {

        public double ScrollStepDivisor { get; set; } = 0.1;

        public bool EnableSelectActiveEvent { get; set; } = true;

        public SolidColorBrush PageBackgroundBrush { get; set; } = new SolidColorBrush(Colors.LightGray);

        /// <summary>
        /// The frame currently shown. NotifyRenderFinished replaces it with each finished frame,
        /// and ReloadVisibleAnnots and ReloadAllAnnots read its jobs.
        /// </summary>
        internal RenderFrame jobTaskList = new RenderFrame();
        /// <summary>
        /// Its image data is freed together with jobTaskList's when a new frame arrives and when
        /// the document closes.
        /// </summary>
        internal RenderFrame prevJobTaskList = new RenderFrame();
        internal DateTime LastMoveTime { get; set; } = DateTime.Now;

        private double[] zoomLevel = { 1, 8.33, 12.5, 25, 33.33, 50, 66.67, 75, 100, 125, 150, 200, 300, 400, 600, 800 };

        private bool scrollEnable = true;
        private bool zoomEnable = true;

        private Size extendSize = new Size(0, 0);
        private Point scrollPosition = new Point(0, 0);

        /// <summary>
        /// Page indices whose render output has been cached. NotifyRenderFinished adds each page of
        /// a cache-enabled frame once, and FreeCachePage removes pages that are far from the
        /// rendered range.
        /// </summary>
        private List<int> CachePageList = new List<int>();

        private int currentSelectionIndex = -1;

        private bool canLoop = true;

        private int tempPageIndex = -1;

        internal List<VisualElement> AnnotControlList = new List<VisualElement>();
        internal List<TextEditVisual> TextEditControlList = new List<TextEditVisual>();
        internal List<ImageEditVisual> ImageEditControlList = new List<ImageEditVisual>();
        /// <summary>
        /// Backs VisualChildrenCount and GetVisualChild, so WPF only renders and hit-tests the
        /// visuals held in this list.
        /// </summary>
        private OrderList<DrawingVisual> visualControlList = new OrderList<DrawingVisual>();

        private List<PoistionNotify> PoistionNotifyList = new List<PoistionNotify>();
        #region base

        /// <summary>
        /// Sets the view defaults and the render thread's completion callback before any document
        /// exists. The Application exit hook stops the render thread when the app closes.
        /// BindCommand runs last, after the tool and undo managers exist.
        /// </summary>
        public PagesViewer()
        {
            ModeView = ViewMode.SingleContinuous;
            ModeFit = FitMode.FitFree;
            RenderPadding = 8;
            jobThread = new RenderJobThread();
            this.ImagePickHelper = new ImageSelectHelper(this);
            // NotifyRenderFinished marshals its work onto the dispatcher, so this callback can
            // safely be invoked from the render thread.
            jobThread.NotifyFinshed = new RenderJobThread.NotifyRenderFinished(NotifyRenderFinished);
            // Outside a WPF Application, Current is null and no exit hook is attached, so the
            // render thread is stopped by calling StopRenderWork.
            if (Application.Current != null)
            {
                Application.Current.Exit += Current_Exit;
            }
            MouseMode = MouseModes.PanTool;
            ToolManager = new ToolManager(this);
            UndoManager = new UndoManager(this);
            // Detaching before attaching keeps the handler from being subscribed twice.
            UndoManager.UndoHistoryItemAdded -= UndoManager_UndoHistoryItemAdded;
            UndoManager.UndoHistoryItemAdded += UndoManager_UndoHistoryItemAdded;
            ShowLink = false;
            CurrentShowLink = false;
            DrawMode = DrawModes.Draw_Mode_Normal;
            CustomBgColor = 0xFFFFFFFF;
            this.Focusable = true;
            BindCommand();
        }

        /// <summary>
        /// Acts only when the event flag is false. It resets the search place status when a find
        /// selection list exists, and then runs FindText again so the search results are rebuilt
        /// after the change.
        /// </summary>
        private void UndoManager_UndoHistoryItemAdded(object sender, bool e)
        {
            if (!e)
            {
                if (this.editTextFindSelectionList != null)
                {
                    this.ResetSearchPlaceStatus();
                }
                this.FindText("UndoManager_UndoHistoryItemAdded");
            }
        }

        /// <summary>
        /// When focus leaves in PDFEdit mode, every selected text edit visual stops drawing its
        /// caret and removes it, so no caret stays on screen while another control has focus.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (MouseMode == MouseModes.PDFEdit)
            {
                foreach (var item in MultiSelectEditList)
                {
                    if (item is TextEditVisual)
                    {
                        (item as TextEditVisual).isDrawCaret = false;
                        (item as TextEditVisual)?.RemoveCaret();
                    }
                }
            }
        }

        /// <summary>
        /// Signals the wait event so a waiting render thread wakes up, and sets the quit flag.
        /// LoadDocument calls StartJob again when it finds QuitThread set.
        /// </summary>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            jobThread.WaitEvent.Set();
            jobThread.QuitThread = true;
        }

        /// <summary>
        /// Same stop sequence as the exit hook, for hosts that have no WPF Application or that need
        /// to stop rendering early.
        /// </summary>
        public void StopRenderWork()
        {
            jobThread.WaitEvent.Set();
            jobThread.QuitThread = true;
        }

        /// <summary>
        /// Losing capture resets every press flag, so a later mouse move is not treated as a drag
        /// that continues. A rightPressPoint of (-1,-1) marks that no right-click point is pending
        /// for PastePDFEditData.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            mouseLBtnPressed = false;
            mouseLBtnPresssedInLink = false;
            mouseLBtnPressedInAnnot = false;
            mouseLBtnPressedInWidget = false;
            mouseLBtnPressedInText = false;
            mouseLBtnPressedOnAnnotEditRect = false;
            rightPressPoint = new Point(-1, -1);
        }

        /// <summary>
        /// Drops the image data and content of every range in the frame, then empties its job list,
        /// so the frame no longer holds references to rendered bitmaps.
        /// </summary>
        private void FreeRenderMemory(RenderFrame renderItemList)
        {
            foreach (RenderJobItem item in renderItemList.Job)
            {
                foreach (RangeRect rect in item.RenderTaskList)
                {
                    rect.ImageData = null;
                    rect.Content = null;
                }
            }
            renderItemList.Job.Clear();
        }

        /// <summary>
        /// Keeps cached pages only within five pages of the rendered range. For example, with
        /// RenderPageStart 10 and RenderPageEnd 12, pages 5 through 17 stay cached, while pages 4
        /// and 18 are cleared. The indices are removed in a second loop because removing items from
        /// CachePageList while enumerating it would throw.
        /// </summary>
        private void FreeCachePage()
        {
            if (renderViewer != null)
            {
                List<int> list = new List<int>();
                foreach (int pageIndex in CachePageList)
                {
                    if (pageIndex < renderViewer.RenderPageStart - 5 || pageIndex > renderViewer.RenderPageEnd + 5)
                    {
                        renderViewer.PageElementList[pageIndex].ClearPageCache();
                        list.Add(pageIndex);
                    }
                }
                foreach (int pageIndex in list)
                {
                    CachePageList.Remove(pageIndex);
                }
            }
        }

        /// <summary>
        /// Handles annotation visuals that are not in showVisualList. A visual on a page outside
        /// the rendered range, or any such visual while RebuildAnnot is set, is cleaned and removed
        /// from the visual tree. A visual still on a rendered page stays a child: OpenDraw and
        /// CloseDraw are called with nothing drawn in between, and only a WidgetView also gets
        /// RemoveClean.
        /// </summary>
        internal void ClearRenderVisualElement(List<VisualElement> showVisualList)
        {
            // The stale elements are gathered first, so AnnotControlList is not being enumerated
            // while visuals are removed.
            List<VisualElement> removeList = new List<VisualElement>();
            foreach (VisualElement element in AnnotControlList)
            {
                if (!showVisualList.Contains(element))
                {
                    removeList.Add(element);
                }
            }
            foreach (VisualElement element in removeList)
            {
                if (element.PageIndex < renderViewer.RenderPageStart || element.PageIndex > renderViewer.RenderPageEnd || RebuildAnnot)
                {
                    element.RemoveClean();
                    RemoveVisual(element);
                }
                else
                {
                    element.OpenDraw();
                    if (element is WidgetView)
                    {
                        element.RemoveClean();
                    }
                    element.CloseDraw();
                }
            }
        }

        /// <summary>
        /// An empty showVisualList removes every text edit visual, which is how the MouseMode
        /// setter clears them all.
        /// </summary>
        internal void ClearTextEditElement(List<TextEditVisual> showVisualList)
        {
            List<TextEditVisual> removeList = new List<TextEditVisual>();
            foreach (TextEditVisual element in TextEditControlList)
            {
                if (!showVisualList.Contains(element))
                {
                    removeList.Add(element);
                }
            }
            foreach (TextEditVisual element in removeList)
            {
                element.RemoveClean();
                RemoveVisual(element);
            }
        }

        /// <summary>
        /// Works like ClearTextEditElement, except that image visuals are only removed from the
        /// tree and get no RemoveClean call.
        /// </summary>
        internal void ClearImageEditElement(List<ImageEditVisual> showVisualList)
        {
            List<ImageEditVisual> removeList = new List<ImageEditVisual>();
            foreach (ImageEditVisual element in ImageEditControlList)
            {
                if (!showVisualList.Contains(element))
                {
                    removeList.Add(element);
                }
            }
            foreach (ImageEditVisual element in removeList)
            {
                RemoveVisual(element);
            }
        }

        /// <summary>
        /// WPF calls this with indices from 0 to VisualChildrenCount minus 1, and both read
        /// visualControlList.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return visualControlList[index];
        }

        /// <summary>
        /// Runs on its own thread while EnableAutoScroll stays true. Every 100 ms it scrolls by the
        /// vector from the middle-button press point to the current mouse point, using
        /// Dispatcher.Invoke because the offsets and the cursor are UI state. For example, a press
        /// at (100,100) with the mouse at (130,90) scrolls 30 right and 10 up per tick, about 300
        /// pixels per second to the right.
        /// </summary>
        private void DoScrollWork()
        {
            try
            {
                while (EnableAutoScroll)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Cursor = Cursors.ScrollAll;
                        Vector v = mouseCurrentPoint - mouseMiddleDownPoint;
                        SetHorizontalOffset(HorizontalOffset + v.X);
                        SetVerticalOffset(VerticalOffset + v.Y);
                    });
                    Thread.Sleep(100);
                }
            }
            catch (Exception)
            {
                // Any exception ends the loop and clears ScrollThread, including the
                // ThreadAbortException raised when OnMouseDown aborts the thread.
                ScrollThread = null;
            }
        }

        /// <summary>
        /// The middle button toggles auto-scroll. A press while the scroll thread runs aborts it,
        /// restores the pan cursor and returns. A press with no thread running starts a new one if
        /// auto-scroll is enabled.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                mouseMiddleButtonDown = true;
                mouseMiddleDownPoint = e.GetPosition(this);
                if (ScrollThread != null)
                {
                    ScrollThread.Abort();
                    ScrollThread = null;
                    InternalSetCursor(CursorTypes.PanTool);
                    return;
                }
                if (EnableAutoScroll)
                {
                    ScrollThread = new Thread(DoScrollWork);
                    ScrollThread.Start();
                }
            }
        }
        /// <summary>
        /// Releasing the middle button only clears the press flag. Auto-scroll keeps running until
        /// the next middle press stops it.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.MiddleButton == MouseButtonState.Released && mouseMiddleButtonDown)
            {
                mouseMiddleButtonDown = false;
            }
        }

        internal CPDFEditType TextEditMode { get; set; } = CPDFEditType.EditText | CPDFEditType.EditImage;

        protected override int VisualChildrenCount
        {
            get { return visualControlList.Count; }
        }
        #endregion


        #region Event handling

        /// <summary>
        /// The render thread calls this with its finished frame. All work happens inside
        /// Dispatcher.Invoke, so the frame fields are touched only on the UI thread, and the render
        /// thread waits until the swap is done. Both old frames release their bitmaps before the
        /// new frame becomes jobTaskList, and InvalidateVisual then causes the new frame to be
        /// drawn.
        /// </summary>
        private void NotifyRenderFinished(RenderFrame jobTaskList)
        {
            this.Dispatcher.Invoke(() =>
            {
                isRenderFinish = true;
                FreeRenderMemory(prevJobTaskList);
                FreeRenderMemory(this.jobTaskList);
                this.jobTaskList = jobTaskList;
                if (jobTaskList.cacheEnable)
                {
                    foreach (RenderJobItem item in jobTaskList.Job)
                    {
                        foreach (RangeRect rect in item.RenderTaskList)
                        {
                            if (!CachePageList.Contains(rect.PageIndex))
                            {
                                CachePageList.Add(rect.PageIndex);
                            }
                        }
                    }
                }
                InvalidateVisual();
            });
        }
        #endregion

        #region Events

        public event EventHandler AfterDocumentChanged;
        public event EventHandler DocumentLoaded;
        public event EventHandler DocumentClosed;
        /// <summary>
        /// Raised with null event args when an encrypted file cannot be unlocked with the given
        /// password.
        /// </summary>
        public event EventHandler NeedPassword;

        protected virtual void OnAfterDocumentChanged(EventArgs e)
        {
            AfterDocumentChanged?.Invoke(this, e);
        }

        protected virtual void OnDocumentLoaded(EventArgs e)
        {
            DocumentLoaded?.Invoke(this, e);
        }

        protected virtual void OnDocumentClosed(EventArgs e)
        {
            DocumentClosed?.Invoke(this, e);
        }

        #endregion

        #region Document

        /// <summary>
        /// Get document object
        /// </summary>
        public CPDFDocument Document
        {
            // Reading goes through Dispatcher.Invoke, so other threads such as the render thread
            // can read the dependency property. Setting does not marshal, so the setter must run
            // on the UI thread.
            get
            {
                return Dispatcher.Invoke(() =>
                {
                    return (CPDFDocument)GetValue(DocumentProperty);
                });
            }
            set
            {
                SetValue(DocumentProperty, value);
            }
        }

        /// <summary>
        /// Load pdf file from path
        /// </summary>
        /// <param name="path">Pdf file path</param>
        public void LoadDocument(string path, string password = null)
        {
            // Any open document is closed first. If the file is encrypted and the password does
            // not unlock it, NeedPassword is raised and the method returns before a RenderViewer
            // is built, so Document is set but nothing is laid out or drawn.
            if (Document != null)
            {
                CloseDocument();
            }

                Document = CPDFDocument.InitWithFilePath(path);
            if (Document.IsEncrypted && !Document.UnlockWithPassword(password))
            {
                NeedPassword?.Invoke(this, null);
                return;
            }

            // Rect.Empty never equals a real viewport rectangle, so the next check in
            // ReloadVisibleAnnots sees a change and forces a full redraw.
            LastViewRect = Rect.Empty;
            SetHorizontalOffset(0);
            SetVerticalOffset(0);
            // The RenderViewer has to exist before ZoomFactor is set, because the ZoomFactor
            // setter does nothing while renderViewer is null.
            renderViewer = new RenderViewer(Document);

            ZoomFactor = 1;
            renderViewer.ModeView = ModeView;
            renderViewer.ModeFit = ModeFit;
            renderViewer.RenderPadding = RenderPadding;
            renderViewer.ZoomFactor = ZoomFactor;
            // Layout runs in three steps: page sizes are computed, pages are arranged against the
            // DPI-adjusted viewport height to produce the scroll extent, and pages are aligned to
            // the DPI-adjusted viewport width.
            renderViewer.CalcExtendPageSize();
            extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportHeight));
            renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum((int)ViewportWidth));

            UpdateScrollInfo(extendSize);
            InvalidateVisual();
            OnDocumentLoaded(EventArgs.Empty);
            // Restarts the render thread when it was stopped earlier, for example by
            // StopRenderWork.
            if (jobThread.QuitThread)
            {
                jobThread.StartJob();
            }
        }

        /// <summary>
        /// Load CPDFDocument.
        /// </summary>
        /// <param name="kmdoc">The document object.</param>
        public void LoadDocument(CPDFDocument kmdoc)
        {
            // Follows the same layout sequence as the path overload, but takes an already opened
            // document, does no password check and does not raise DocumentLoaded.
            if (Document != null)
            {
                CloseDocument();
            }

            Document = kmdoc;
            LastViewRect = Rect.Empty;
            SetHorizontalOffset(0);
            SetVerticalOffset(0);
            renderViewer = new RenderViewer(Document);
            ZoomFactor = 1;
            renderViewer.ModeView = ModeView;
            renderViewer.ModeFit = ModeFit;
            renderViewer.RenderPadding = RenderPadding;
            renderViewer.ZoomFactor = ZoomFactor;
            renderViewer.CalcExtendPageSize();
            extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportHeight));
            renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum((int)ViewportWidth));

            UpdateScrollInfo(extendSize);
            InvalidateVisual();
            if (jobThread.QuitThread)
            {
                jobThread.StartJob();
            }
        }

        /// <summary>
        /// Releases the document, frees both render frames and drops the selection and the
        /// RenderViewer. Afterwards ZoomFactor reads 1 and ReCalcDocument does nothing until a
        /// document is loaded again.
        /// </summary>
        public void CloseDocument()
        {
            if (Document != null)
            {
                Document.Release();
                Document = null;
            }
            FreeRenderMemory(prevJobTaskList);
            FreeRenderMemory(jobTaskList);
            selectTextInfo = null;
            renderViewer = null;
            ImagePickHelper?.ClearImageItem();
        }
        #endregion

        #region View

        public void ReloadDocument()
        {
            ReCalcDocument();
            RefreshPagesView();
        }

        /// <summary>
        /// Does nothing when no document is loaded. It repeats the layout steps of LoadDocument so
        /// that extendSize matches the current viewport and page sizes.
        /// </summary>
        internal void ReCalcDocument()
        {
            if (renderViewer != null)
            {
                renderViewer.CalcExtendPageSize();
                extendSize = renderViewer.ArrangePage(Helpers.GetDpiRelatedNum(ViewportHeight));
                renderViewer.AdjustAlign((int)Helpers.GetDpiRelatedNum((int)ViewportWidth));
            }
        }

        /// <summary>
        /// Wrapped in Dispatcher.Invoke so it can be called from any thread. RebuildAnnot makes
        /// ClearRenderVisualElement remove every stale annotation visual, and ReloadAllAnnots
        /// clears the flag again.
        /// </summary>
        internal void RefreshPagesView()
        {
            this.Dispatcher.Invoke(() =>
            {
                UpdateScrollInfo(extendSize);
                LastViewRect = Rect.Empty;
                RebuildAnnot = true;
                ImagePickHelper?.ClearImageItem();
                InvalidateVisual();
            });
        }

        /// <summary>
        /// Refreshes annotations in place only when the viewport has not moved since the last
        /// render. Otherwise it invalidates the panel so that a full render runs instead.
        /// </summary>
        public void ReloadVisibleAnnots()
        {
            if (renderViewer != null)
            {
                // The offsets and sizes are cast to int, so sub-pixel scrolling, for example from
                // 10.0 to 10.4, still counts as an unchanged view.
                Rect currentRect = new Rect((int)HorizontalOffset, (int)VerticalOffset, (int)ViewportWidth, (int)ViewportHeight);
                if (this.LastViewRect != currentRect)
                {
                    InvalidateVisual();
                    return;
                }
                // Rebinds the annotation views of each page range in the current frame before the
                // visuals are built, removes the stale ones and paints the rest.
                foreach (RenderJobItem jobItem in jobTaskList.Job)
                {
                    foreach (RangeRect range in jobItem.RenderTaskList)
                    {
                        range.RenderPage.BindAnnotsView(Document, ZoomFactor, range);
                    }
                }
                List<VisualElement> showVisualList = renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, true);

                ClearRenderVisualElement(showVisualList);
                renderViewer.PaintRenderAnnot(this, jobTaskList.Job);
            }
        }

        /// <summary>
        /// Rebinds annotation views for every page, not only the rendered ones, and then builds and
        /// paints visuals against the current frame's jobs. Afterwards RebuildAnnot is cleared.
        /// </summary>
        public void ReloadAllAnnots()
        {
            if (renderViewer != null)
            {
                foreach (PageElement pageElement in renderViewer.PageElementList)
                {
                    pageElement.BindAnnotsView(Document, ZoomFactor, pageElement.RenderTask);
                }
                List<VisualElement> showVisualList = renderViewer.BuildRenderAnnot(this, jobTaskList.Job, ref MultiSelectAnnotList, true);
                ClearRenderVisualElement(showVisualList);
                renderViewer.PaintRenderAnnot(this, jobTaskList.Job);
                RebuildAnnot = false;
            }
        }
        #endregion

        #region IScrollInfo Member

        public bool CanVerticallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// The extent is the size returned by RenderViewer.ArrangePage, and the viewport is the
        /// panel's own ActualWidth and ActualHeight.
        /// </summary>
        public double ExtentWidth
        {
            get
            {
                return extendSize.Width;
            }
        }

        public double ExtentHeight
        {
            get
            {
                return extendSize.Height;
            }
        }

        public double ViewportWidth
        {
            get
            {
                return ActualWidth;
            }
        }

        public double ViewportHeight
        {
            get
            {
                return ActualHeight;
            }
        }

        /// <summary>
        /// Both offsets read scrollPosition, which the SetHorizontalOffset and SetVerticalOffset
        /// calls in this class update.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                return scrollPosition.X;
            }
        }

        public double VerticalOffset
        {
            get
            {
                return scrollPosition.Y;
            }
        }

        public Rect ClientRect
        {
            get { return new Rect(0, 0, ActualWidth, ActualHeight); }
        }

        /// <summary>
        /// Set in the constructor and copied onto each new RenderViewer when a document is loaded.
        /// </summary>
        public ViewMode ModeView { get; private set; }

        public FitMode ModeFit { get; private set; }

        public int RenderPadding { get; private set; }

        public ToolManager ToolManager { get; private set; }

        public UndoManager UndoManager { get; private set; }
        #endregion

        #region renderViewer Events

        /// <summary>
        /// Handlers attach to the RenderViewer in place when they subscribe, so a viewer created by
        /// a later LoadDocument starts without them.
        /// </summary>
        public event EventHandler<KeyValuePair<string, object>> InfoChanged
        {
            add
            {
                renderViewer.InfoChanged += value;
            }
            remove
            {
                renderViewer.InfoChanged -= value;
            }
        }

        #endregion

        #region Zoom

        /// <summary>
        /// Reads 1 while no document is loaded. The setter ignores values that are unchanged, and
        /// it informs the ToolManager whenever the zoom actually changes.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                if (renderViewer != null)
                {
                    return renderViewer.ZoomFactor;
                }
                return 1;
            }
            private set
            {
                if (renderViewer != null)
                {
                    if (renderViewer.ZoomFactor != value)
                    {
                        renderViewer.ZoomFactor = value;
                        ToolManager?.ArrangeZoom(value);
                    }
                }
            }
        }

        #endregion

        #region Page

        /// <summary>
        /// Current page index
        /// </summary>
        public int PageIndex { get; private set; }
        #endregion

        /// <summary>
        /// Every check in the setter compares the old mode from GetValue with the new value,
        /// because the new value is stored only at the end. WPF bindings and styles call SetValue
        /// directly, so this logic runs only when the CLR property itself is assigned.
        /// </summary>
        public MouseModes MouseMode
        {
            get { return (MouseModes)GetValue(MouseModeProperty); }
            set
            {
                if (MouseMode == value)
                {
                    return;
                }
                Cursor = Cursors.Arrow;
                // Iterates over a snapshot, so the list can change while each widget is cleaned
                // and leaves form-fill mode.
                foreach (VisualElement element in AnnotControlList.ToArray())
                {
                    if (element is WidgetView)
                    {
                        element.RemoveClean();
                        (element as WidgetView).IsFormFill = false;
                    }
                }
                // Entering or leaving PDFEdit empties LastViewRect, which forces a full re-render
                // of the pages.
                if ((MouseMode == MouseModes.PDFEdit && value != MouseModes.PDFEdit) ||
                (MouseMode != MouseModes.PDFEdit && value == MouseModes.PDFEdit))
                {
                    LastViewRect = Rect.Empty;
                    InvalidateVisual();
                }
                // Entering PDFEdit hooks text input and enables the IME for typing into text
                // areas. It then removes every current visual child, cleaning each VisualElement
                // first, from a snapshot of the list.
                if (MouseMode != MouseModes.PDFEdit && value == MouseModes.PDFEdit)
                {
                    TextCompositionManager.AddTextInputHandler(this, TextInputEventHandler);
                    InputMethod.SetIsInputMethodEnabled(this, true);
                    selectTextInfo = null;
                    LastPDFEditArgsList?.Clear();
                    foreach (var element in visualControlList.ToArray())
                    {
                        if (element is VisualElement)
                        {
                            (element as VisualElement)?.RemoveClean();
                        }
                        RemoveVisual(element);
                    }
                }
                else
                {
                    TextCompositionManager.RemoveTextInputHandler(this, TextInputEventHandler);
                    ClearTextEditElement(new List<TextEditVisual>());
                    ClearImageEditElement(new List<ImageEditVisual>());
                    ClearSelectPDFEdit(false);
                    LastPDFEditArgsList?.Clear();
                    // Leaving PDFEdit releases the pages, rebuilds the layout and clears the
                    // text-edit undo history, whose items hold edit pages.
                    if (this.MouseMode == MouseModes.PDFEdit && value != MouseModes.PDFEdit)
                    {
                        Document?.ReleasePages(-1);
                        ReloadDocument();
                        UndoManager?.ClearTextEditHistory();
                    }
                    if (value == MouseModes.FormEditTool)
                    {
                        selectTextInfo = null;
                    }
                    InvalidateVisual();
                }
                ShowLink = CurrentShowLink;
                ClearSelectAnnots(true);
                ClearSelectPDFEdit(true);
                if (ImagePickHelper != null && ImagePickHelper.ClearImageItem())
                {
                    InvalidateVisual();
                }
                SetValue(MouseModeProperty, value);
            }
        }

        public DrawModes DrawMode
        {
            get { return (DrawModes)GetValue(DrawModeProperty); }
            set
            {
                SetValue(DrawModeProperty, value);
            }
        }

        /// <summary>
        /// Pastes the copied edit items from LastPDFEditArgsList as one undo group. Their combined
        /// bounds are computed first: right holds the smallest Left, left the largest Right, top
        /// the smallest Top and bottom the largest Bottom. The group is then shifted by one offset,
        /// which is chosen from the right-click point when that point lies on a page, and from the
        /// current page otherwise.
        /// </summary>
        private void PastePDFEditData(bool pasteMatchStyle = false)
        {
            double right = 0;
            double left = 0;
            double top = 0;
            double bottom = 0;
            bool bInit = false;
            foreach (PDFEditCommandData commandArgs in LastPDFEditArgsList)
            {
                if (!bInit)
                {
                    right = commandArgs.ClientRect.Left;
                    left = commandArgs.ClientRect.Right;
                    top = commandArgs.ClientRect.Top;
                    bottom = commandArgs.ClientRect.Bottom;
                    bInit = true;
                }
                else
                {
                    right = Math.Min(right, commandArgs.ClientRect.Left);
                    left = Math.Max(left, commandArgs.ClientRect.Right);
                    top = Math.Min(top, commandArgs.ClientRect.Top);
                    bottom = Math.Max(bottom, commandArgs.ClientRect.Bottom);
                }
            }

            // Without a click on a page, the pasted items land 25 units right and 25 down from
            // their source, unless the clamping below changes that.
            int offsetX = 25, offsetY = 25;
            var point = rightPressPoint;
            // Resetting the point means a right-click position is used by one paste only.
            rightPressPoint = new Point(-1, -1);
            int pageIndex = this.PageIndex;
            bool hitPage = false;
            Point newPoint;
            var hitPageElement = ConvertPointToPage(point, out newPoint);
            if (hitPageElement != null)
            {
                hitPage = true;
                pageIndex = hitPageElement.PageIndex;
                // Moves the group's top-left corner to the click, with newPoint divided by
                // ZoomFactor. For example, newPoint (400,300) at zoom 2 with bounds Left 50 and
                // Top 80 gives offsets 150 and 70. If the page width is 250 and the largest Right
                // is 150, then 150 plus 150 exceeds the width, so offsetX becomes 100 and the
                // group's right edge ends at 250.
                offsetX = (int)(newPoint.X / ZoomFactor - right);
                offsetY = (int)(newPoint.Y / ZoomFactor - top);

                if (right + offsetX < 0)
                {
                    offsetX = (int)(-right);
                }
                if (left + offsetX > hitPageElement.PageSize.Width)
                {
                    offsetX = (int)(hitPageElement.PageSize.Width - left);
                }
                if (top + offsetY < 0)
                {
                    offsetY = (int)(-top);
                }

                if (bottom + offsetY > hitPageElement.PageSize.Height)
                {
                    offsetY = (int)(hitPageElement.PageSize.Height - bottom);
                }
            }
            else
            {
                // Without a hit page, the current PageIndex is used. If the group's bounds do not
                // intersect the visible part of that page, the offset is computed from the center
                // of the visible area instead of the default 25.
                hitPageElement = renderViewer.PageElementList[pageIndex];
                var pageElement = hitPageElement;
                Rect clipRect = new Rect((int)right, (int)top, (int)(left - right), (int)(bottom - top));
                Point center = new Point(pageElement.VisibleRect.Left / ZoomFactor + (pageElement.VisibleRect.Width / ZoomFactor) / 2,
                    pageElement.VisibleRect.Top / ZoomFactor + (pageElement.VisibleRect.Height / ZoomFactor) / 2);
                Rect visibleRect = new Rect(pageElement.VisibleRect.Left / ZoomFactor, pageElement.VisibleRect.Top / ZoomFactor, pageElement.VisibleRect.Width / ZoomFactor, pageElement.VisibleRect.Height / ZoomFactor);

                if (!visibleRect.IntersectsWith(clipRect))
                {
                    offsetX = (int)(right - center.X);
                    offsetY = (int)(top - center.Y);
                }
                if (right + offsetX < 0)
                {
                    offsetX = (int)(-right);
                }
                if (left + offsetX > pageElement.PageSize.Width)
                {
                    offsetX = (int)(pageElement.PageSize.Width - left);
                }
                if (top + offsetY < 0)
                {
                    offsetY = (int)(-top);
                }

                if (bottom + offsetY > pageElement.PageSize.Height)
                {
                    offsetY = (int)(pageElement.PageSize.Height - bottom);
                }

            }
            // Every undo item from this paste is collected here and sent to UndoManager as one
            // change, and only when at least one item exists.
            var undoGroup = new UndoHistoryItemGroup();
            var selectionList = new List<PDFEditSelectionData>();
            // For each page, this holds the edit index that the next added area is expected to
            // get. It starts from EditCount minus 1, floored at -1. With EditCount 3 it starts at
            // 2, so the first pasted area gets 3 and the second gets 4. With EditCount 0 the first
            // area gets 0.
            var sameEditIndex = new Dictionary<int, int>();
            foreach (PDFEditCommandData commandArgs in LastPDFEditArgsList)
            {
                // Every item is pasted onto the same pageIndex that was chosen above.
                PageElement pageElement = renderViewer.PageElementList[pageIndex];
                if (!sameEditIndex.ContainsKey(pageIndex))
                {
                    sameEditIndex[pageIndex] = Math.Max(-1, pageElement.EditCount - 1);
                }
                // The rectangle is clamped to the page again for each item, and the shifted
                // rectangle is written back into the command data.
                Rect clientRect = AddPasteOffset(commandArgs.ClientRect, offsetX, offsetY, pageElement.PageSize);
                commandArgs.ClientRect = clientRect;
                if (commandArgs.EditType == CPDFEditType.EditText)
                {
                    // With match-style paste of a copied area, the area is pasted at the
                    // rectangle's top-left, scaled by Helpers.InvertScaleFactor for the edit page
                    // API. An undo item and a new index are recorded only when the edit page
                    // reports that it can undo.
                    if (pasteMatchStyle && commandArgs.EditAreaCopied)
                    {
                        var editpage = this.Document.PageAtIndex(pageIndex, true).GetEditPage();
                        var rect = new Rect(clientRect.Left * Helpers.InvertScaleFactor, clientRect.Top * Helpers.InvertScaleFactor, clientRect.Width * Helpers.InvertScaleFactor, clientRect.Height * Helpers.InvertScaleFactor);
                        commandArgs.CopyArea?.PasteEditArea(editpage, new CPoint((float)rect.Left, (float)rect.Top));
                        if (editpage.CanUndo())
                        {
                            UndoHistoryItem item = new UndoHistoryItem();
                            item.Action = ActionType.TextEdit;
                            item.EditPage = editpage;
                            item.PageIndex = hitPageElement.PageIndex;
                            undoGroup.HistoryItemList.Add(item);
                            sameEditIndex[pageIndex] = sameEditIndex[pageIndex] + 1;
                            selectionList.Add(new PDFEditSelectionData() { EditIndex = sameEditIndex[pageIndex], PageIndex = hitPageElement.PageIndex, Action = ActionType.Add, EditType = CPDFEditType.EditText });
                        }
                    }
                    else if (!string.IsNullOrEmpty(commandArgs.TextContent))
                    {
                        TextEditVisual textEditVisual = null;
                        Point mouse = Mouse.GetPosition(this);
                        if (hitPage)
                        {
                            mouse = point;
                        }
                        // Hit-tests each existing text box against both the right-click point and
                        // the mouse point, and the first match wins. When a box is hit, its
                        // selected characters are deleted and the text is inserted into that box.
                        // When no box is hit, a new text area is created.
                        foreach (var editControl in TextEditControlList.ToArray())
                        {
                            if (editControl.ControlPointHitTest(point) != -1)
                            {
                                textEditVisual = editControl;
                                break;
                            }
                            if (editControl.ControlPointHitTest(mouse) != -1)
                            {
                                textEditVisual = editControl;
                                break;
                            }
                        }
                        if (textEditVisual != null)
                        {
                            if (textEditVisual.SelectTextRects.Count > 0)
                            {
                                textEditVisual.DeleteChars();
                                UndoHistoryItem item = textEditVisual.AddHistoryChange();
                                if (item != null)
                                {
                                    undoGroup.HistoryItemList.Add(item);
                                }
                            }
                            textEditVisual.SetText(commandArgs.TextContent, false);
                            UndoHistoryItem item1 = textEditVisual.AddHistoryChange();
                            if (item1 != null)
                            {
                                undoGroup.HistoryItemList.Add(item1);
                            }

                            selectionList.Add(new PDFEditSelectionData() { EditIndex = textEditVisual.EditIndex, PageIndex = textEditVisual.PageIndex, Action = ActionType.Modify, EditType = CPDFEditType.EditText });
                        }
                        else
                        {
                            var editpage = this.Document.PageAtIndex(pageIndex, true).GetEditPage();
                            var rect = new Rect(clientRect.Left * Helpers.InvertScaleFactor, clientRect.Top * Helpers.InvertScaleFactor, clientRect.Width * Helpers.InvertScaleFactor, clientRect.Height * Helpers.InvertScaleFactor);
                            // The new area uses fixed font settings. The first undo item records
                            // its creation, a second one records the inserted text, and the edit
                            // index only advances when the insertion succeeds. EndEdit closes the
                            // edit session on the page.
                            var textArea = editpage.CreateNewTextArea(rect, "Helvetica", 14.0f, new byte[] { 0, 0, 0 }, 0xff, false, false, TextAlignType.AlignLeft);
                            if (textArea != null)
                            {
                                UndoHistoryItem item = new UndoHistoryItem();
                                item.Action = ActionType.TextEdit;
                                item.EditPage = editpage;
                                item.PageIndex = hitPageElement.PageIndex;
                                undoGroup.HistoryItemList.Add(item);
                                if (textArea.InsertText(commandArgs.TextContent))
                                {
                                    UndoHistoryItem item1 = new UndoHistoryItem();
                                    item1.Action = ActionType.TextEdit;
                                    item1.EditPage = editpage;
                                    item1.PageIndex = hitPageElement.PageIndex;
                                    undoGroup.HistoryItemList.Add(item1);
                                    sameEditIndex[pageIndex] = sameEditIndex[pageIndex] + 1;
                                    selectionList.Add(new PDFEditSelectionData() { EditIndex = sameEditIndex[pageIndex], PageIndex = pageIndex, Action = ActionType.Add, EditType = CPDFEditType.EditText });
                                }
                                editpage.EndEdit();
                            }
                        }
                    }
                }
                // Image items are pasted only when an area was copied. Unlike the text case, the
                // undo item and the index increment are recorded without checking CanUndo.
                if (commandArgs.EditType == CPDFEditType.EditImage && commandArgs.EditAreaCopied)
                {
                    var editpage = this.Document.PageAtIndex(pageIndex, true).GetEditPage();
                    var rect = new Rect(clientRect.Left * Helpers.InvertScaleFactor, clientRect.Top * Helpers.InvertScaleFactor, clientRect.Width * Helpers.InvertScaleFactor, clientRect.Height * Helpers.InvertScaleFactor);
                    commandArgs.CopyArea?.PasteEditArea(editpage, new CPoint((float)rect.Left, (float)rect.Top));
                    UndoHistoryItem item = new UndoHistoryItem();
                    item.Action = ActionType.TextEdit;
                    item.EditPage = editpage;
                    item.PageIndex = hitPageElement.PageIndex;
                    undoGroup.HistoryItemList.Add(item);
                    sameEditIndex[pageIndex] = sameEditIndex[pageIndex] + 1;
                    selectionList.Add(new PDFEditSelectionData() { EditIndex = sameEditIndex[pageIndex], PageIndex = pageIndex, Action = ActionType.Add, EditType = CPDFEditType.EditImage });
                }
            }
            if (undoGroup.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(undoGroup);
            }

        }

        /// <summary>
        /// Shifts the rectangle and keeps it on the page. Negative Left and Top are moved to 0
        /// first, then an overhang on the right or bottom is pulled back. For example, X 40 with
        /// width 100 and offsetX 180 on a page 250 wide gives Right 320, so X becomes 150. A
        /// rectangle wider than the page ends at X 0. Rect is a struct, so the caller sees the
        /// result only through the return value.
        /// </summary>
        private Rect AddPasteOffset(Rect clientRect, int offsetX, int offsetY, Size pageSize)
        {
            clientRect.X += offsetX;
            clientRect.Y += offsetY;

            if (clientRect.Left < 0)
            {
                clientRect.X = 0;
            }
            if (clientRect.Top < 0)
            {
                clientRect.Y = 0;
            }

            if (clientRect.Right > pageSize.Width)
            {
                clientRect.X = pageSize.Width - Math.Min(clientRect.Width, pageSize.Width);
            }

            if (clientRect.Bottom > pageSize.Height)
            {
                clientRect.Y = pageSize.Height - Math.Min(clientRect.Height, pageSize.Height);
            }
            return clientRect;
        }

        internal Rect CompareRect { get; set; }

        internal int ComparePageIndex { get; set; }

        internal bool DrawCompareHit { get; set; }

        internal Pen DrawComparePen { get; set; }

        internal MultiActiveVisual MultiActiveBoundView { get; set; }

        internal BaseEditVisual HitEditVisual { get; set; }

        internal bool IsHitOnMultiSelect { get; set; }

        internal bool IsMouseMoved { get; set; }

        internal TextEditVisual CreatedTextEdit { get; set; }

        internal int TextCreateMode { get; set; }

        /// <summary>
        /// OnLostKeyboardFocus walks this list to hide the caret of each selected text edit visual.
        /// </summary>
        internal List<BaseEditVisual> MultiSelectEditList { get; set; } = new List<BaseEditVisual>();

        public bool ShowLink
        {
            get { return (bool)GetValue(ShowLinkProperty); }
            set
            {
                SetValue(ShowLinkProperty, value);
            }
        }

        /// <summary>
        /// Controls both whether a middle press starts the scroll thread and how long that thread
        /// keeps looping.
        /// </summary>
        internal bool EnableAutoScroll { get; set; } = true;

        public bool EnableMultiSelectAnnot { get; set; }

        public bool EnableMultiSelectEdit { get; set; }

        public bool IsFormFieldHighlight { get; set; }

        public Cursor PanToolCursor = Cursors.Hand;

        public Cursor PanTool2Cursor = Cursors.Hand;

        public Cursor AnnotEditCursor = Cursors.Arrow;

        internal string CopyText = string.Empty;

        /// <summary>
        /// Passed by ref to RenderViewer.BuildRenderAnnot, so the callee can replace this list
        /// instance itself.
        /// </summary>
        internal List<VisualElement> MultiSelectAnnotList = new List<VisualElement>();
    }
}
