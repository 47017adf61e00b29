/*
 * Turns mouse input on the page viewer into PDF edits while the viewer is in PDFEdit mode. In
 * create mode 1 a press on empty page space starts a TextEditTool, dragging redraws it, and
 * release saves it as a new text area. In create mode 2 a stamp image follows the cursor on an
 * adorner, and release places it on the page as an image area. The handlers share the pressed
 * flag, the pressed page and the current tool. A tool left unsaved after one press is saved at the
 * start of the next press.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.AnnotEvent;
using MiveVo.AnnotView;
using MiveVo.PdfViewer;

namespace MiveVo
{
    class TextEditManager
    {
        /// <summary>
        /// Set only when a press lands on a page; the move and release handlers act on a drag only
        /// while it is true.
        /// </summary>
        private bool mouseLeftButtonDown;
        private Point mouseDownPoint;
        private PagesViewer pageView;
        /// <summary>
        /// Page under the most recent press; image placement and tool creation read its index, crop
        /// offsets and paint border.
        /// </summary>
        private PageElement clickPage;
        /// <summary>
        /// Set through SetToolParam; a StampAnnotArgs here drives both the hover preview and the
        /// image placement.
        /// </summary>
        private EventArgs ArgsParam { get; set; }

        /// <summary>
        /// Handed to each new TextEditTool so it can start from the chosen font, size, colour and
        /// alignment.
        /// </summary>
        private PDFEditEvent EditParam { get; set; }

        private ToolManager toolManager;

        /// <summary>
        /// Tool being dragged; it stays set when a release finds it unable to save, so the next
        /// press saves it first.
        /// </summary>
        internal Tool currentEditTool;
        private AdornerDrawing drawingAdorner;
        /// <summary>
        /// Non-null exactly while drawingAdorner is attached, so the adorner is added only once and
        /// removed only once.
        /// </summary>
        private AdornerLayer Poplayer;

        /// <summary>
        /// True while the stamp preview has hidden the mouse cursor; it stops the move handler from
        /// setting a cursor again.
        /// </summary>
        private bool hideToolCursor;

        private bool mouseDownMoved;
        /// <summary>
        /// Only these create modes are handled: 1 for text areas and 2 for image placement.
        /// </summary>
        private List<int> TextCreateList = new List<int> { 1, 2 };
        internal TextEditManager(PagesViewer viewer, ToolManager manager)
        {
            pageView = viewer;
            drawingAdorner = new AdornerDrawing(pageView);
            drawingAdorner.Cursor = Cursors.None;
            toolManager = manager;

        }

        /// <summary>
        /// Detaches the preview adorner and clears hideToolCursor, so the next mouse move may set a
        /// normal cursor again.
        /// </summary>
        internal void RemovePopLayer()
        {
            if (Poplayer != null && drawingAdorner != null)
            {
                Poplayer.Remove(drawingAdorner);
                Poplayer = null;
                hideToolCursor = false;
            }
        }

        internal void OnViewerMouseLeave(object sender, MouseEventArgs e)
        {

            if (pageView.MouseMode != MouseModes.PDFEdit) return;
            RemovePopLayer();
        }

        /// <summary>
        /// Clears mouseDownMoved first, so the release handler can tell a click from a drag.
        /// </summary>
        internal void OnViewerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool property = false;



            mouseDownMoved = false;

            if (pageView.MouseMode != MouseModes.PDFEdit || !TextCreateList.Contains(pageView.TextCreateMode)) return;

            mouseDownPoint = e.GetPosition(pageView);

            Point dataPoint = new Point(0, 0);
            // Gives null when the point is outside every page; such a press sets no pressed state.
            clickPage = pageView.ConvertPointToPage(mouseDownPoint, out dataPoint);


            if (clickPage != null)
            {
                mouseLeftButtonDown = true;


                // A tool left pending by an earlier press that could not save is saved and dropped
                // here before anything new starts.
                if (currentEditTool != null)
                {
                    ProcessMouseUpForEditToolSave(e.GetPosition(pageView));

                    currentEditTool = null;

                }


                // Needs bit 0b1 of TextEditMode together with create mode 1; in that mode the
                // method returns whether or not a tool was made.
                if (((int)pageView.TextEditMode & 0b1) == 0b1 && pageView.TextCreateMode == 1)
                {
                    // A press on an existing text, image or multi-selection visual creates
                    // nothing.
                    if (!(property || IsMouseInTextEditRect(mouseDownPoint) || IsMouseInImageEditRect(mouseDownPoint) || IsMouseInMultiActiveRect(mouseDownPoint)))
                    {
                        currentEditTool = new TextEditTool(EditParam);

                        ProcessMouseDownForEditToolCreate(mouseDownPoint, currentEditTool);
                    }
                    return;
                }
            }
        }

        internal void OnViewerMouseMove(object sender, MouseEventArgs e)
        {
            if (pageView.MouseMode != MouseModes.PDFEdit || !TextCreateList.Contains(pageView.TextCreateMode)) return;

            Point movePoint = e.GetPosition(pageView);

            // The cursor is changed only when it is unset, None or Arrow, so other cursors are
            // kept.
            if(!hideToolCursor)
            {
                if (pageView.Cursor == null || pageView.Cursor == Cursors.None || pageView.Cursor == Cursors.Arrow)
                {
                    if (pageView.TextCreateMode == 1)
                    {
                        pageView.Cursor = Cursors.IBeam;
                    }
                    else
                    {
                        pageView.Cursor = Cursors.Arrow;
                    }
                }
            }
            

            // While the button is down the move counts as a drag and redraws the tool; otherwise
            // the stamp preview follows the cursor.
            if (mouseLeftButtonDown)
            {
                mouseDownMoved = true;
                if (currentEditTool != null)
                {
                    ProcessMouseMoveForEditToolDraw(movePoint, false);
                }
            }
            else
            {
                Point cursorPoint = e.GetPosition(pageView);
                DrawHoverMouse(cursorPoint);
            }
        }

        internal void OnViewerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseLeftButtonDown)
            {
                mouseLeftButtonDown = false;
                if (currentEditTool != null)
                {
                    Point upPoint = e.GetPosition(pageView);
                    // When CanSave is false the tool stays in currentEditTool and is saved on the
                    // next press.
                    if (currentEditTool.CanSave())
                    {
                        currentEditTool.CurrentPoint = upPoint;
                        bool isSaveNormal = true;
                        // With click-create on, a release that did not move, or moved under 5
                        // pixels on both axes, saves at the default size. For example, a start of
                        // (100,100) and a release at (103,102) gives an offset of (3,2), so the
                        // default size is used.
                        if (toolManager.EnableClickCreate)
                        {
                            var v = upPoint - currentEditTool.StartPoint;
                            if (!mouseDownMoved || (Math.Abs(v.X) < 5 && Math.Abs(v.Y) < 5))
                            {
                                isSaveNormal = false;
                            }
                        }
                        ProcessMouseUpForEditToolSave(upPoint, isSaveNormal);
                        currentEditTool = null;
                    }
                }
                else
                {
                    // A release with no tool in create mode 2 and bit 0b10 set places the image.
                    // Create mode then returns to 0, so each selection places one image.
                    if (((int)pageView.TextEditMode & 0b10) == 0b10 && pageView.TextCreateMode == 2)
                    {
                        ProcessMouseUpForImageEditSave(e.GetPosition(pageView));
                        RemovePopLayer();
                        pageView.TextCreateMode = 0;
                        pageView.Cursor = Cursors.Arrow;
                    }
                }
            }
            mouseDownMoved = false;
        }

        internal void SetToolParam(EventArgs args)
        {
            ArgsParam = args;
        }

        internal void SetPDFEditParam(PDFEditEvent args)
        {
            EditParam = args;
        }

        /// <summary>
        /// Detaches the preview and drops both parameter sets; later previews and new tools then
        /// start without them.
        /// </summary>
        internal void ReleaseTool(bool isContinueMode = false)
        {
            RemovePopLayer();
            ArgsParam = null;
            EditParam = null;


        }

        /// <summary>
        /// Redraws the hover preview at the current mouse position, so its size follows the new
        /// ZoomFactor; a drag in progress is left alone.
        /// </summary>
        internal void ArrangeZoom(double currentZoom)
        {
            if (!mouseLeftButtonDown)
            {
                if (pageView != null)
                {
                    Point cursorPoint = Mouse.GetPosition(pageView);
                    DrawHoverMouse(cursorPoint);
                }
            }
        }

        /// <summary>
        /// Shows a preview only for an unsaved StampAnnotArgs that has a drawing. Any other case
        /// detaches the preview, for example once an image is placed and IsSaved becomes true.
        /// </summary>
        private void DrawHoverMouse(Point cursorPoint)
        {
            if (pageView.TextCreateMode == 2 && ArgsParam != null)
            {
                if (ArgsParam is StampAnnotArgs e && e.GetStampDrawing() != null && e.IsSaved == false)
                {

                    if (Poplayer == null)
                    {
                        Poplayer = AdornerLayer.GetAdornerLayer(pageView);
                        Poplayer.Add(drawingAdorner);
                    }

                    if (!hideToolCursor)
                    {
                        pageView.Cursor = Cursors.None;
                        hideToolCursor = true;
                    }
                    DrawingVisual visual = new DrawingVisual();

                    // Retrieve the DrawingContext in order to create new drawing content.
                    DrawingContext dc = visual.RenderOpen();

                    // The stamp is centred on the cursor and scaled by zoom. For example,
                    // SaveWidth 100 at zoom 1.5 gives a width of 150, so a cursor at X 400 gives a
                    // left edge of 325.
                    dc.DrawImage(e.GetStampDrawing(), new Rect(cursorPoint.X - e.SaveWidth * pageView.ZoomFactor / 2, cursorPoint.Y - e.SaveHeight * pageView.ZoomFactor / 2, e.SaveWidth * pageView.ZoomFactor, e.SaveHeight * pageView.ZoomFactor));
                    dc.Close();
                    drawingAdorner.InvaildDraw(visual.Drawing);
                }
                else
                {
                    RemovePopLayer();
                }
            }
        }

        /// <summary>
        /// Scrolling and zooming stay off for the whole drag; EditToolSave turns them back on.
        /// </summary>
        private void ProcessMouseDownForEditToolCreate(Point clickPoint, Tool editTool)
        {
            bool enableScroll = false;
            bool enableZoom = false;

            pageView.EnableScroll(enableScroll);
            pageView.EnableZoom(enableZoom);

            if (editTool != null)
            {


                // Page index, crop offsets, zoom and paint border are copied so the tool can
                // convert its screen rectangle into page coordinates.
                editTool.StartPoint = clickPoint;
                editTool.PageIndex = clickPage.PageIndex;
                editTool.CropLeft = clickPage.CropLeft;
                editTool.CropTop = clickPage.CropTop;
                editTool.ZoomFactor = pageView.ZoomFactor;
                editTool.PageBound = clickPage.RenderTask.PaintBorder;
                editTool.Document = pageView.Document;
                pageView.AddVisual(editTool);
                editTool.Created();
            }
        }

        private void ProcessMouseUpForEditToolSave(Point currentPoint, bool isSaveNormal = true)
        {
            EditToolSave(ref currentEditTool, isSaveNormal);

            RemovePopLayer();
        }

        private void ProcessMouseUpForImageEditSave(Point currentPoint)
        {
            // The page from the most recent press is used; without one nothing is placed.
            if (clickPage == null) return;
            if (ArgsParam is StampAnnotArgs e)
            {





                // CreateNewImageArea expects page-space rectangles. The cursor-centred screen
                // rectangle is converted by removing the page border, dividing by zoom, adding the
                // crop offset and scaling by InvertScaleFactor. For example, a converted left of
                // 325 with a border left of 25 at zoom 1.5 gives 200 plus CropLeft.
                CPDFEditPage editPage = pageView.Document.PageAtIndex(clickPage.PageIndex, true).GetEditPage();

                if (e.ImagePath != string.Empty || e.ImageArray != null)
                {

                    var size = new Rect(currentPoint.X - e.SaveWidth * pageView.ZoomFactor / 2, currentPoint.Y - e.SaveHeight * pageView.ZoomFactor / 2, e.SaveWidth * pageView.ZoomFactor, e.SaveHeight * pageView.ZoomFactor);

                    var pageBorder = clickPage.RenderTask.PaintBorder;
                    var zoomFactor = pageView.ZoomFactor;
                    Rect ImageRect = new Rect(
                        (Helpers.GetDpiRelatedNum(size.Left) - pageBorder.Left) / zoomFactor + clickPage.CropLeft,
                        (Helpers.GetDpiRelatedNum(size.Top) - pageBorder.Top) / zoomFactor + clickPage.CropTop,
                       Helpers.GetDpiRelatedNum(size.Width) / zoomFactor,
                       Helpers.GetDpiRelatedNum(size.Height) / zoomFactor);

                    var rect = new Rect(ImageRect.Left * Helpers.InvertScaleFactor, ImageRect.Top * Helpers.InvertScaleFactor, ImageRect.Width * Helpers.InvertScaleFactor, ImageRect.Height * Helpers.InvertScaleFactor);
                    CPDFEditImageArea imageArea = null;

                    // The file path is tried first; the byte array is used only when the path
                    // gives no area.
                    if (!string.IsNullOrEmpty(e.ImagePath))
                    {
                        imageArea = editPage.CreateNewImageArea(rect, e.ImagePath, string.Empty);
                    }
                    if (imageArea == null && e.ImageArray != null && e.ImageArray.Length > 0)
                    {
                        imageArea = editPage.CreateNewImageArea(rect, e.ImageArray, e.ImageWidth, e.ImageHeight);
                    }

                    editPage.EndEdit();
                    // Marking the args saved and emptying the image data ends the hover preview on
                    // the next draw.
                    e.IsSaved = true;
                    e.ImageArray = new byte[0];
                    e.ImageData = null;
                    // An undo entry is recorded only when an image area was actually created.
                    if (imageArea != null)
                    {
                        var undo = new UndoHistoryItem
                        {
                            Action = ActionType.TextEdit,
                            EditPage = editPage,
                            PageIndex = clickPage.PageIndex
                        };
                        pageView.UndoManager.AddChange(undo);
                        pageView.LastViewRect = Rect.Empty;


                        pageView.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the tool's current point and redraws it; ProcessDrawFinish runs only when
        /// drawFinished is true.
        /// </summary>
        private void ProcessMouseMoveForEditToolDraw(Point currentPoint, bool drawFinished = false)
        {
            //Draw
            if (currentEditTool != null)
            {
                currentEditTool.CurrentPoint = currentPoint;

                currentEditTool.Draw();

                if (drawFinished)
                {
                    currentEditTool.ProcessDrawFinish();
                }
            }
        }

        /// <summary>
        /// Tests only the topmost visual at the point; the two methods below do the same for image
        /// and multi-selection visuals.
        /// </summary>
        private bool IsMouseInTextEditRect(Point clickPoint)
        {
            HitTestResult hitTest = VisualTreeHelper.HitTest(pageView, clickPoint);
            if (hitTest != null)
            {
                if (hitTest.VisualHit is TextEditVisual)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsMouseInImageEditRect(Point clickPoint)
        {
            HitTestResult hitTest = VisualTreeHelper.HitTest(pageView, clickPoint);
            if (hitTest != null)
            {
                if (hitTest.VisualHit is ImageEditVisual)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsMouseInMultiActiveRect(Point clickPoint)
        {
            HitTestResult hitTest = VisualTreeHelper.HitTest(pageView, clickPoint);
            if (hitTest != null)
            {
                if (hitTest.VisualHit is MultiActiveVisual)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passed by ref so the caller's field is cleared. The tool's visual is removed whether or
        /// not the save worked.
        /// </summary>
        private void EditToolSave(ref Tool SaveTool, bool isSaveNormal)
        {
            if (SaveTool != null)
            {

                bool isSaved = false;

                if (isSaveNormal)
                {
                    isSaved = SaveTool.ProcessSave();
                }
                else
                {
                    // A click-create save uses ClickCreateWidth for both width and height.
                    isSaved = SaveTool.ProcessSave(toolManager.ClickCreateWidth, toolManager.ClickCreateWidth);

                }

                pageView.RemoveVisual(SaveTool);

                if (isSaved)
                {
                    pageView.UndoManager.CanSave = true;

                    if (SaveTool is TextEditTool)
                    {
                        TextEditTool textTool = (SaveTool as TextEditTool);

                        // The page's EditCount is read after the save and becomes the index of the
                        // new text visual.
                        var editIndex = pageView.renderViewer.PageElementList[SaveTool.PageIndex].EditCount;
                        pageView.LastViewRect = Rect.Empty;

                        TextEditVisual textEidtVisual = new TextEditVisual();
                        textEidtVisual.EditIndex = editIndex;
                        textEidtVisual.PageIndex = SaveTool.PageIndex;
                        textEidtVisual.CaretHeight = (SaveTool as TextEditTool).FontSize;
                        var clientRectOnPage = textTool.GetPaintRect();
                        // The caret sits at the top-right of the drawn rectangle in page units.
                        // For example, a right edge of 300 with a converted page-bound left of 100
                        // at zoom 2 gives X = (300-100)/2 = 100.
                        textEidtVisual.CaretPos = new Point((clientRectOnPage.Right - Helpers.GetDpiUnrelatedNum(SaveTool.PageBound.Left)) / textTool.ZoomFactor, (clientRectOnPage.Top - Helpers.GetDpiUnrelatedNum(SaveTool.PageBound.Top)) / textTool.ZoomFactor);
                        // The undo group and CreatedTextEdit are set only when the save recorded
                        // history items.
                        if (textTool.HistoryItemGroup != null && textTool.HistoryItemGroup.HistoryItemList.Count > 0)
                        {
                            pageView.UndoManager.AddChange(textTool.HistoryItemGroup);

                            pageView.CreatedTextEdit = textEidtVisual;
                        }


                    }
                    pageView.InvalidateVisual();
                }
                SaveTool = null;
            }

            // Runs even when there is no tool, so scroll and zoom are always turned back on.
            pageView.EnableScroll(true);
            pageView.EnableZoom(true);
        }

    }
}
