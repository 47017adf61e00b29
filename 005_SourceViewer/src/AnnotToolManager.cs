/*
 * Turns mouse input on a PDF page viewer into new annotations. A left press resolves the page
 * under the pointer, then either finishes or keeps the tool in progress, or builds a new drawing
 * tool from CurrentAnnotArgs.EventType. Moves feed points to that tool's Draw and set the cursor.
 * A release saves the tool once it reports CanSave. AnnotToolSave persists the tool, removes its
 * visual, records undo history, rebinds the affected pages' annotation views, repaints, and raises
 * the edit and sync events. The handlers share mouseDownPoint, clickPage, clickPagePoint,
 * mouseLeftButtonDown and currentAnnotTool, so the mouse-down handler must run before the move and
 * up handlers can act on a gesture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System.Windows.Documents;
using System.Windows.Media;

namespace MiveVo
{
    /// <summary>
    /// Annot create tool Instance table
    /// </summary>
    class AnnotToolManager
    {
        /// <summary>
        /// Whether the left mouse button is pressed
        /// </summary>
        private bool mouseLeftButtonDown;
        /// <summary>
        /// Record the point when the left mouse button is clicked
        /// </summary>
        private Point mouseDownPoint;
        /// <summary>
        /// PageView 控件
        /// </summary>
        private PagesViewer pageView;

        /// <summary>
        /// Last Left click the mouse event of the page
        /// </summary>
        private PageElement clickPage;
        /// <summary>
        /// The inverse coordinates of the last click on the page
        /// </summary>
        private Point clickPagePoint;

        /// <summary>
        /// 保存光标
        /// </summary>
        private Cursor saveCursor;
        /// <summary>
        /// Current cursor lighting graph
        /// </summary>
        private AdornerDrawing drawingAdorner;
        /// <summary>
        /// Current cursor drawing layer
        /// </summary>
        private AdornerLayer Poplayer;
        /// <summary>
        /// hide tool cursor
        /// </summary>
        private bool hideToolCursor;

        /// <summary>
        /// Tool for the annotation being drawn. Null means no drawing is in progress, and a drag is
        /// then treated as moving an existing annotation's edit rectangle.
        /// </summary>
        internal Tool currentAnnotTool;

        /// <summary>
        /// Annotation instrument type
        /// </summary>
        internal AnnotHandlerEventArgs CurrentAnnotArgs;

        /// <summary>
        /// 初始化新注释实例
        /// </summary>
        /// <param name="viewer">The viewer object that created the new instance</param>
        internal AnnotToolManager(PagesViewer viewer)
        {
            this.pageView = viewer;

            drawingAdorner = new AdornerDrawing(pageView);
            // The adorner sits over the viewer, so its own cursor is set to none so that only the
            // stamp image shows under the pointer.
            drawingAdorner.Cursor = Cursors.None;
        }

        /// <summary>
        /// Processing events the mouse leaves the view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnViewerMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse-leave work applies only in annotation-create mode.
            if (this.pageView.MouseMode != PdfViewer.MouseModes.AnnotCreate)
            {
                return;
            }
            // Drops the stamp preview when the pointer leaves. Nulling Poplayer lets
            // DrawHoverMouse attach the adorner again when the pointer returns.
            if (this.Poplayer != null && this.drawingAdorner != null)
            {
                this.Poplayer.Remove(this.drawingAdorner);
                this.Poplayer = null;
                hideToolCursor = false;
            }
        }


        /// <summary>
        /// Handling mouse left click down
        /// </summary>
        /// <param name="sender">The viewer object that created the new instance</param>
        /// <param name="e"></param>
        internal void OnViewerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // The press point and page are recorded before the mode check, so they reflect the
            // latest press even in other modes.
            mouseDownPoint = e.GetPosition(pageView);
            clickPagePoint = new Point(0, 0);

            // ConvertPointToPage returns the hit page or null and writes the page-relative point
            // to clickPagePoint.
            clickPage = pageView.ConvertPointToPage(mouseDownPoint, out clickPagePoint);
            if (pageView.MouseMode != PdfViewer.MouseModes.AnnotCreate)
            {
                return;
            }
            // Without a hit page or tool parameters, nothing is created or finished; only the link
            // check below can still run.
            if (clickPage != null && CurrentAnnotArgs != null)
            {

                mouseLeftButtonDown = true;


                //If the current tool has been created, it is determined that the click point is inside or outside the tool bounding region
                if (currentAnnotTool != null)
                {
                    // A snapshot-with-edit tool stays alive across presses while it is on the
                    // pressed page.
                    if (currentAnnotTool is SnapshotWithEditTool)
                    {
                        var tool = currentAnnotTool as SnapshotWithEditTool;
                        if (tool.PageIndex == clickPage.PageIndex)
                        {
                            // HandleAnnotPress returns the index of the handle under the press, or
                            // -1. A press on a handle leaves the tool untouched for resizing. Any
                            // other press on that page restarts its rectangle at the press point.
                            // A press on another page falls through to the generic save below.
                            var handleRectIndex = tool.HandleAnnotPress(mouseDownPoint);
                            if (handleRectIndex != -1)
                            {
                                return;
                            }
                            else
                            {
                                currentAnnotTool.StartPoint = mouseDownPoint;
                                currentAnnotTool.CurrentPoint = mouseDownPoint;
                                return;
                            }
                        }
                    }

                    // Polygon measurement keeps one tool across many presses, and each press adds
                    // a vertex.
                    if (currentAnnotTool is MiveVo.AnnotEdit.PolygonMeasureCreate)
                    {
                        var polygonTool = (currentAnnotTool as MiveVo.AnnotEdit.PolygonMeasureCreate);
                        //If the current tool is a polygon measurement tool, add the point coordinates of the click to the tool to get ready to draw the next line
                        polygonTool.SaveClickPoint(mouseDownPoint);
                        //Polygon Measurement: This figure can only draw the measurement box
                        if (CurrentAnnotArgs is PolygonMeasureArgs && (CurrentAnnotArgs as PolygonMeasureArgs).IsOnlyDrawRect)
                        {
                            ProcessMouseUpForAnnotToolSave(mouseDownPoint);
                            //release current tool
                            currentAnnotTool = null;
                            return;
                        }

                        //Double-click left mouse button
                        if (e.ClickCount >= 2)
                        {
                            if (!polygonTool.isOnlyDrawRect)
                            {
                                //Polygon measurement: bare polygon must have three vertices
                                if (polygonTool.DrawPoints.Count < 3)
                                {
                                    return;
                                }
                            }
                            ProcessMouseUpForAnnotToolSave(mouseDownPoint);
                            //release the tool
                            currentAnnotTool = null;
                        }
                        // Returning here keeps a polygon press from also starting a fresh
                        // annotation.
                        return;
                    }
                    // Polyline measurement also adds a vertex per press and finishes on a
                    // double-click, but it has no minimum point count.
                    if (currentAnnotTool is MiveVo.AnnotEdit.PolyLineMeasureCreate)
                    {
                        //If the current tool is a polyline measurement tool, add the point coordinates of the click to the tool to get ready to draw the next line
                        (currentAnnotTool as MiveVo.AnnotEdit.PolyLineMeasureCreate).SaveClickPoint(mouseDownPoint);
                        //Double left mouse button
                        if (e.ClickCount >= 2)
                        {
                            ProcessMouseUpForAnnotToolSave(mouseDownPoint);
                            //release current tool
                            currentAnnotTool = null;
                        }
                        return;
                    }
                    // A line measurement is created by its first press; the next press saves it
                    // and does not start a new line.
                    if (currentAnnotTool is MiveVo.AnnotEdit.LineMeasureCreate)
                    {
                        ProcessMouseUpForAnnotToolSave(mouseDownPoint);
                        //release current tool
                        currentAnnotTool = null;
                        return;
                    }
                    // Any other tool still alive, for example one whose release did not pass
                    // CanSave, is saved before this same press goes on to create a new annotation
                    // below.
                    ProcessMouseUpForAnnotToolSave(mouseDownPoint);
                    //release current tool
                    currentAnnotTool = null;
                }


                // Index fields are reset to -1 before a new tool is built from these args.
                CurrentAnnotArgs.AnnotIndex = -1;
                CurrentAnnotArgs.PageIndex = -1;

                switch (CurrentAnnotArgs.EventType)
                {
                    #region Create Image Annot
                    // Erase and snapshot tools skip the edit-rectangle hit test in
                    // CreateCommonAnnot and start drawing at once, after clearing any
                    // multi-selection.
                    case AnnotEvent.AnnotArgsType.AnnotErase:
                    case AnnotEvent.AnnotArgsType.SnapshotTool:
                        {
                            if (pageView.MultiSelectAnnotList.Count > 0)
                            {
                                pageView.ClearSelectPDFEdit(true);
                                pageView.ClearSelectAnnots(true);
                            }

                            this.ProcessMouseDownForAnnotToolCreate(mouseDownPoint);
                        }
                        break;
                    #endregion
                    #region Create Stamp Annot
                    // An unsaved stamp is placed directly. Once IsSaved is true, the press goes
                    // through CreateCommonAnnot, where a press on an edit rectangle edits instead
                    // of creating.
                    case AnnotEvent.AnnotArgsType.AnnotStamp:
                        StampAnnotArgs stampArgs = CurrentAnnotArgs as StampAnnotArgs;
                        if (!stampArgs.IsSaved)
                        {
                            if (pageView.MultiSelectAnnotList.Count > 0)
                            {
                                pageView.ClearSelectPDFEdit(true);
                                pageView.ClearSelectAnnots(true);
                            }

                            this.ProcessMouseDownForAnnotToolCreate(mouseDownPoint);
                        }
                        else
                        {
                            this.CreateCommonAnnot();
                        }
                        break;
                    #endregion
                    #region Redaction annot
                    // A redaction press either selects the redaction under the pointer or starts a
                    // new one.
                    case AnnotArgsType.AnnotRedaction:
                        this.CreateRedactionAnnot();
                        break;
                    #endregion
                    default:
                        {
                            this.CreateCommonAnnot();
                        }
                        break;
                }

            }

            // Annot link
            if (CurrentAnnotArgs != null && CurrentAnnotArgs.EventType == AnnotArgsType.AnnotLink)
            {
                // VisualTreeHelper.HitTest reports the topmost visual at the point, so only a link
                // annotation drawn on top is selected.
                HitTestResult hitTestResult = VisualTreeHelper.HitTest(pageView, mouseDownPoint);
                if (hitTestResult != null && (hitTestResult.VisualHit is VisualElement))
                {
                    VisualElement visualElement = hitTestResult.VisualHit as VisualElement;
                    if (visualElement.AnnotCore.Type == C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
                    {
                        // The link becomes the only selected annotation, then it is redrawn in its
                        // active state through the OpenDraw, Draw, CloseDraw sequence.
                        pageView.ClearSelectAnnots(true);
                        pageView.MultiSelectAnnotList.Add(visualElement);

                        visualElement.StatueActive = ActiveStatue.Actived;

                        visualElement.OpenDraw();
                        visualElement.Draw();
                        visualElement.CloseDraw();

                        // Listeners are told the active annotation changed; null args carry no
                        // attribute set.
                        pageView.InvokeAnnotActiveHandler(null, false);
                    }
                }
            }
        }




        /// <summary>
        /// Text marking related mouse operation management
        /// </summary>
        /// <param name="currentPoint">Mouse coordinates relative to the View Control</param>
        private void MouseOnTextProcess(Point currentPoint)
        {
            // Shows the I-beam cursor while hovering text with a text-markup or redaction tool,
            // with no button held.
            if (CurrentAnnotArgs != null)
            {
                var itemType = CurrentAnnotArgs.EventType;
                if (new List<AnnotEvent.AnnotArgsType>() { AnnotEvent.AnnotArgsType.AnnotHighlight,
                    AnnotEvent.AnnotArgsType.AnnotUnderline,
                    AnnotEvent.AnnotArgsType.AnnotStrikeout,
                    AnnotEvent.AnnotArgsType.AnnotSquiggly, AnnotEvent.AnnotArgsType.AnnotRedaction }.Contains(itemType))
                {
                    Point clickPagePoint;
                    PageElement clickPage = pageView.ConvertPointToPage(currentPoint, out clickPagePoint);
                    if (clickPage != null)
                    {
                        bool isContinueMouseOnText = true;
                        if (itemType == AnnotArgsType.AnnotRedaction)
                        {
                            // For redaction, hovering is only tracked on the page where the
                            // current text selection started.
                            if (pageView.selectTextInfo != null && pageView.selectTextInfo.StartPage != clickPage.PageIndex)
                            {
                                isContinueMouseOnText = false;
                            }
                        }
                        if (isContinueMouseOnText)
                        {
                            Point textPoint = new Point(0, 0);
                            bool ifPointOnViewer = false;
                            // The point counts as over text only when the topmost visual is the
                            // viewer itself and not an annotation or other child visual.
                            var ht = VisualTreeHelper.HitTest(pageView, currentPoint);
                            if (ht != null && ht.VisualHit is PagesViewer)
                            {
                                ifPointOnViewer = true;
                            }
                            if (pageView.IsPressOnText(clickPagePoint, clickPage.PageIndex, out textPoint) && ifPointOnViewer)
                            {
                                if (pageView.Cursor != Cursors.IBeam)
                                {
                                    pageView.Cursor = Cursors.IBeam;
                                }
                            }
                            else
                            {
                                // The cursor is reset only if it is the I-beam, so other cursors
                                // chosen elsewhere are not overwritten.
                                if (pageView.Cursor == Cursors.IBeam)
                                {
                                    pageView.Cursor = Cursors.Arrow;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handling mouse moves
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnViewerMouseMove(object sender, MouseEventArgs e)
        {
            if (pageView.MouseMode != PdfViewer.MouseModes.AnnotCreate)
            {
                return;
            }
            Point current = e.GetPosition(pageView);

            // While the stamp preview hides the pointer, no cursor changes are made.
            if (!hideToolCursor)
            {
                var isEditAnnotCursor = false;
                // The first selected annotation with a control point under the pointer picks the
                // resize cursor.
                foreach (var annotElement in pageView.MultiSelectAnnotList)
                {
                    // Control point indices pair up by direction: 0 and 4 get the NW-SE cursor, 2
                    // and 6 the NE-SW cursor, 1 and 5 horizontal, and 3 and 7 vertical. Any other
                    // value leaves the cursor unchanged.
                    var pointType = annotElement.GetControlPointAtPos(current);
                    switch (pointType)
                    {
                        case 0:
                        case 4:
                            pageView.Cursor = Cursors.SizeNWSE;
                            isEditAnnotCursor = true;
                            break;
                        case 1:
                        case 5:
                            //左右调整
                            pageView.Cursor = Cursors.SizeWE;
                            isEditAnnotCursor = true;
                            break;
                        case 2:
                        case 6:
                            pageView.Cursor = Cursors.SizeNESW;
                            isEditAnnotCursor = true;
                            break;
                        case 3:
                        case 7:
                            //上下调整
                            pageView.Cursor = Cursors.SizeNS;
                            isEditAnnotCursor = true;
                            break;
                        default:
                            break;
                    }
                    if (isEditAnnotCursor)
                    {
                        break;
                    }
                }

                // With no handle under the pointer, the cursor falls back to the viewer's
                // AnnotEditCursor, or a cross for the three measurement tools.
                if (!isEditAnnotCursor)
                {
                    var cursorTemp = pageView.AnnotEditCursor;

                    //Measurement annotation
                    if (CurrentAnnotArgs != null && new List<AnnotArgsType> { AnnotArgsType.LineMeasure, AnnotArgsType.PolyLineMeasure, AnnotArgsType.PolygonMeasure }.Contains(CurrentAnnotArgs.EventType))
                    {
                        cursorTemp = Cursors.Cross;
                    }

                    pageView.Cursor = cursorTemp;
                }
            }

            // Button held: either drawing with the current tool or dragging an existing
            // annotation.
            if (mouseLeftButtonDown)
            {
                //edit annot
                if (currentAnnotTool == null)
                {
                    // With no tool, the drag moves the selected annotation's edit rectangle; false
                    // means the move is not yet final, and the release handler passes true.
                    pageView.MoveAnnotEditRect(false);
                    return;
                }

                var itemType = CurrentAnnotArgs.EventType;
                //手动等比放缩
                if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                {
                    //矩形和圆形 手动等比例缩放
                    if (itemType == AnnotArgsType.AnnotCircle || itemType == AnnotArgsType.AnnotSquare)
                    {
                        // With Shift held, squares and circles get equal width and height. For
                        // example, a press at (100,50) and a pointer at (160,90) give Y = 60 + 50
                        // = 110, a 60 by 60 box. A pointer at (40,90) gives Y = -10, still a 60 by
                        // 60 box up and to the left.
                        current.Y = (current.X - this.mouseDownPoint.X) + this.mouseDownPoint.Y;
                    }
                }
                this.ProcessMouseMoveForAnnotToolDraw(current);


                // Text markup drags also extend the text selection. A redaction drag does so only
                // if its press landed on text, as recorded in IsTextSelected by
                // CreateRedactionAnnot.
                var isContinueMouseOnText = false;
                if (new List<AnnotEvent.AnnotArgsType>() { AnnotEvent.AnnotArgsType.AnnotHighlight,
                    AnnotEvent.AnnotArgsType.AnnotUnderline,
                    AnnotEvent.AnnotArgsType.AnnotStrikeout,
                    AnnotEvent.AnnotArgsType.AnnotSquiggly }.Contains(itemType))
                {
                    isContinueMouseOnText = true;
                }

                if (itemType == AnnotEvent.AnnotArgsType.AnnotRedaction)
                {
                    // redaction annot
                    var itemTool = currentAnnotTool as RedactionCreate;
                    if (itemTool != null)
                    {
                        isContinueMouseOnText = itemTool.IsTextSelected;
                    }
                }

                if (isContinueMouseOnText)
                {
                    Point clickPagePoint;
                    PageElement clickPage = pageView.ConvertPointToPage(current, out clickPagePoint);
                    if (clickPage != null)
                    {
                        var ishandle = true;
                        if (itemType == AnnotArgsType.AnnotRedaction)
                        {
                            // A redaction text selection is not extended onto a page other than
                            // the one where it started.
                            if (pageView.selectTextInfo != null && pageView.selectTextInfo.StartPage != clickPage.PageIndex)
                            {
                                ishandle = false;
                            }
                        }
                        if (ishandle)
                        {
                            // ProcessMouseMoveForSelectTextTool extends the selection to this page
                            // point and reports whether the pointer is over text, which drives the
                            // I-beam toggle.
                            var ifSelectText = pageView.ProcessMouseMoveForSelectTextTool(clickPagePoint, clickPage.PageIndex);
                            if (ifSelectText)
                            {
                                if (pageView.Cursor != Cursors.IBeam)
                                {
                                    pageView.Cursor = Cursors.IBeam;
                                }
                            }
                            else
                            {
                                if (pageView.Cursor == Cursors.IBeam)
                                {
                                    pageView.Cursor = Cursors.Arrow;
                                }
                            }
                        }
                    }
                }
                return;
            }
            else
            {
                // No button held: hover feedback only.
                var isContinueMouseOnText = false;
                if (CurrentAnnotArgs != null)
                {
                    if (CurrentAnnotArgs.EventType == AnnotArgsType.AnnotStamp)
                    {
                        // The stamp preview follows the pointer, and text hover is skipped.
                        Point currentPos = e.GetPosition(pageView);
                        this.DrawHoverMouse(currentPos);
                        isContinueMouseOnText = true;
                    }

                    // Between presses the measurement tools draw a rubber-band segment from the
                    // last vertex to the pointer, without any button held.
                    if (currentAnnotTool is MiveVo.AnnotEdit.LineMeasureCreate
                        || currentAnnotTool is MiveVo.AnnotEdit.PolyLineMeasureCreate
                        || currentAnnotTool is MiveVo.AnnotEdit.PolygonMeasureCreate)
                    {
                        currentAnnotTool.CurrentPoint = current;
                        currentAnnotTool.Draw();
                        isContinueMouseOnText = true;
                    }
                }
                // Text hover runs only when neither the stamp preview nor a measurement tool
                // handled the move.
                if (isContinueMouseOnText == false)
                {
                    this.MouseOnTextProcess(current);
                }
                return;
            }
        }

        /// <summary>
        /// left mouse button up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnViewerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (pageView.MouseMode != PdfViewer.MouseModes.AnnotCreate)
            {
                return;
            }
            Point current = e.GetPosition(pageView);
            // Only a press that started a draw or edit gesture in this mode is finished here.
            if (mouseLeftButtonDown)
            {
                //Draw annot
                if (currentAnnotTool != null)
                {
                    //Determine if the drawn graph can be saved if it can be saved
                    if (currentAnnotTool.CanSave())
                    {
                        // The release point becomes the tool's final point before it is saved.
                        currentAnnotTool.CurrentPoint = current;
                        this.ProcessMouseUpForAnnotToolSave(current);
                        //Release Current Drawing Tools
                        this.currentAnnotTool = null;
                    }
                    else
                    {
                        //If you continue drawing on different pages, the previous page will end the drawing and the current page will start the new drawing
                        this.ProcessMouseMoveForAnnotToolDraw(current, true);
                    }
                }
                else //edit Annot
                {
                    // Commits the dragged edit rectangle and turns scrolling and zooming back on.
                    pageView.MoveAnnotEditRect(true);
                    pageView.EnableScroll(true);
                    pageView.EnableZoom(true);
                }
                mouseLeftButtonDown = false;
                // Restores the cursor that the erase tool hid on press.
                if (this.saveCursor != null)
                {
                    pageView.Cursor = saveCursor;
                    saveCursor = null;
                }

            }
        }

        /// <summary>
        /// Set up annot Tools
        /// </summary>
        /// <param name="annotArgs"></param>
        internal void SetToolParam(AnnotHandlerEventArgs annotArgs)
        {
            // Switching tools first removes any stamp preview left by the previous tool.
            this.CurrentAnnotArgs = annotArgs;

            //Remove the cursor
            if (this.Poplayer != null && this.drawingAdorner != null)
            {
                this.Poplayer.Remove(this.drawingAdorner);
                this.Poplayer = null;
                this.hideToolCursor = false;
            }

            // If text is already selected, a text-markup tool is applied to that selection at
            // once, without a mouse gesture. Scrolling and zooming are off during the creation and
            // on again afterwards.
            if (this.pageView != null && this.pageView.selectTextInfo != null && this.pageView.selectTextInfo.PageSelectTextRectList.Count > 0)
            {
                //Text Annot
                pageView.EnableScroll(false);
                pageView.EnableZoom(false);

                Tool drawTool = null;
                switch (this.CurrentAnnotArgs.EventType)
                {
                    case AnnotEvent.AnnotArgsType.AnnotHighlight:
                        {
                            drawTool = new TextHighlightCreate(this.CurrentAnnotArgs);
                        }
                        break;
                    case AnnotEvent.AnnotArgsType.AnnotUnderline:
                        {
                            drawTool = new TextUnderlineCreate(this.CurrentAnnotArgs);
                        }
                        break;
                    case AnnotEvent.AnnotArgsType.AnnotStrikeout:
                        {
                            drawTool = new TextStrikeoutCreate(this.CurrentAnnotArgs);
                        }
                        break;
                    case AnnotEvent.AnnotArgsType.AnnotSquiggly:
                        {
                            drawTool = new TextSquigglyCreate(this.CurrentAnnotArgs);
                        }
                        break;
                    // Other tool types create nothing here and wait for a press.
                    default:
                        break;
                }

                if (drawTool != null)
                {
                    // The tool gets the document, is added as a visual, is initialized by Created,
                    // and is then saved and removed immediately. AnnotToolSave rebinds clickPage
                    // for a single-annotation result, so that page comes from the latest press.
                    drawTool.Document = pageView.Document;
                    pageView.AddVisual(drawTool);
                    drawTool.Created();

                    this.AnnotToolSave(ref drawTool);
                }

                pageView.EnableScroll(true);
                pageView.EnableZoom(true);
            }
            if (CurrentAnnotArgs.EventType == AnnotArgsType.AnnotLink)
            {
                // Choosing the link tool makes the viewer show existing links.
                pageView.ShowLink = true;
            }
        }

        /// <summary>
        /// Update stamp hover
        /// </summary>
        /// <param name="currentZoom"></param>
        internal void ArrangeZoom(double currentZoom)
        {
            // After a zoom change the stamp preview is redrawn at the pointer, so its size follows
            // the new ZoomFactor. It is skipped mid-drag.
            if (!mouseLeftButtonDown && pageView != null)
            {
                Point pagePoint = Mouse.GetPosition(pageView);
                this.DrawHoverMouse(pagePoint);
            }
        }

        /// <summary>
        /// Lighting graph on hover cursor
        /// </summary>
        /// <param name="cursorPoint">relative pageView coord</param>
        private void DrawHoverMouse(Point cursorPoint)
        {
            // Only an unsaved stamp tool shows a preview; once IsSaved is true, the preview is
            // removed instead.
            if (this.CurrentAnnotArgs != null && this.CurrentAnnotArgs.EventType == AnnotArgsType.AnnotStamp)
            {
                var stampArgs = this.CurrentAnnotArgs as StampAnnotArgs;
                if (!stampArgs.IsSaved) //saving is not shaded
                {
                    // A null drawing from GetStampDrawing leaves the preview as it was.
                    var bmp = stampArgs.GetStampDrawing();
                    if (bmp != null)
                    {
                        // The adorner is attached lazily on the first preview frame after each
                        // removal.
                        if (this.Poplayer == null)
                        {
                            this.Poplayer = AdornerLayer.GetAdornerLayer(pageView);
                            this.Poplayer.Add(this.drawingAdorner);
                        }
                        if (!hideToolCursor)
                        {
                            pageView.Cursor = Cursors.None;//hide default cursor
                            this.hideToolCursor = true;
                        }
                        //Cursor-hovering chart
                        DrawingVisual drawVisual = new DrawingVisual();
                        var dc = drawVisual.RenderOpen();
                        // The image is centered on the pointer and scaled by zoom. For example,
                        // SaveWidth 100, SaveHeight 40, zoom 1.5 and pointer (300,200) give a 150
                        // by 60 rectangle at left 225 and top 170.
                        dc.DrawImage(bmp, new Rect(cursorPoint.X - stampArgs.SaveWidth * pageView.ZoomFactor / 2.0, cursorPoint.Y - stampArgs.SaveHeight * pageView.ZoomFactor / 2.0, stampArgs.SaveWidth * pageView.ZoomFactor, stampArgs.SaveHeight * pageView.ZoomFactor));
                        dc.Close();
                        // Each frame replaces the adorner's drawing instead of adding a new
                        // adorner.
                        this.drawingAdorner.InvaildDraw(drawVisual.Drawing);
                    }
                }
                else //Cancel the tracking cursor when saving
                {
                    if (this.Poplayer != null && this.drawingAdorner != null)
                    {
                        this.Poplayer.Remove(this.drawingAdorner);
                        this.Poplayer = null;
                        this.hideToolCursor = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handling mouse down events when annot Tools create
        /// </summary>
        /// <param name="clickPoint">mouse click</param>
        private void ProcessMouseDownForAnnotToolCreate(Point clickPoint)
        {
            // Both flags stay false unless a text-markup or link tool sets them. Shape drawing
            // therefore runs with scroll and zoom off, while text-markup and link creation keep
            // them on. AnnotToolSave turns both back on.
            bool isNeedClearSelect = false;
            bool isNeedContinueMove = false;

            // Obtain different drawing tools based on different types of drawings
            switch (CurrentAnnotArgs.EventType)
            {
                case AnnotEvent.AnnotArgsType.AnnotSquare:
                    {
                        currentAnnotTool = new SquareCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotCircle:
                    {
                        currentAnnotTool = new CircleCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotLine:
                    {
                        currentAnnotTool = new LineCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotFreehand:
                    {
                        currentAnnotTool = new FreehandCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotErase:
                    {
                        // The eraser needs the viewer and page bounds before its first point. Its
                        // cursor is hidden and saved here, and the release handler restores it.
                        currentAnnotTool = new EraseCreate(this.CurrentAnnotArgs);
                        (currentAnnotTool as EraseCreate).PageView = this.pageView;

                        //Get PageObject with tool click points.
                        currentAnnotTool.PageBound = clickPage.RenderTask.PaintBorder;
                        //Calculates the relative position of the current mouse on the PageObject
                        currentAnnotTool.CurrentPoint = clickPoint;

                        this.saveCursor = pageView.Cursor;
                        pageView.Cursor = Cursors.None;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotSticky:
                    {
                        currentAnnotTool = new StickyNoteCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotFreeText:
                    {
                        currentAnnotTool = new FreeTextCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotHighlight:
                    {
                        currentAnnotTool = new TextHighlightCreate(this.CurrentAnnotArgs);
                        isNeedContinueMove = true;
                        isNeedClearSelect = true;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotUnderline:
                    {
                        currentAnnotTool = new TextUnderlineCreate(this.CurrentAnnotArgs);
                        isNeedContinueMove = true;
                        isNeedClearSelect = true;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotStrikeout:
                    {
                        currentAnnotTool = new TextStrikeoutCreate(this.CurrentAnnotArgs);
                        isNeedContinueMove = true;
                        isNeedClearSelect = true;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotSquiggly:
                    {
                        currentAnnotTool = new TextSquigglyCreate(this.CurrentAnnotArgs);
                        isNeedContinueMove = true;
                        isNeedClearSelect = true;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotStamp:
                    {
                        currentAnnotTool = new StampCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotLink:
                    {
                        currentAnnotTool = new LinkAnnotCreate(this.CurrentAnnotArgs);
                        isNeedContinueMove = true;
                        isNeedClearSelect = true;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotSelectTool:
                    {
                        currentAnnotTool = new SelectAnnotTool(this.CurrentAnnotArgs);
                        (currentAnnotTool as SelectAnnotTool).PageView = this.pageView;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.SnapshotTool:
                    {
                        currentAnnotTool = new SnapshotTool(this.CurrentAnnotArgs);
                        (currentAnnotTool as SnapshotTool).PageView = this.pageView;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.SnapshotWithEditTool:
                    {
                        currentAnnotTool = new SnapshotWithEditTool(this.CurrentAnnotArgs);
                        (currentAnnotTool as SnapshotWithEditTool).PageView = this.pageView;
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotSound:
                    {
                        currentAnnotTool = new SoundCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.AnnotRedaction:
                    {
                        currentAnnotTool = new RedactionCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.LineMeasure:
                    {
                        currentAnnotTool = new MiveVo.AnnotEdit.LineMeasureCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.PolyLineMeasure:
                    {
                        currentAnnotTool = new MiveVo.AnnotEdit.PolyLineMeasureCreate(this.CurrentAnnotArgs);
                    }
                    break;
                case AnnotEvent.AnnotArgsType.PolygonMeasure:
                    {
                        currentAnnotTool = new MiveVo.AnnotEdit.PolygonMeasureCreate(this.CurrentAnnotArgs);
                    }
                    break;
                // Types not listed create no tool here.
                default:
                    break;
            }

            pageView.EnableScroll(isNeedClearSelect);
            pageView.EnableZoom(isNeedContinueMove);

            // Callers check clickPage for null first; it supplies the page index, crop offsets and
            // paint bounds.
            if (currentAnnotTool != null)
            {
                currentAnnotTool.StartPoint = clickPoint;
                currentAnnotTool.CurrentPoint = clickPoint;
                currentAnnotTool.PageIndex = clickPage.PageIndex;
                currentAnnotTool.CropLeft = clickPage.CropLeft;
                currentAnnotTool.CropTop = clickPage.CropTop;
                // The zoom factor is captured at creation, so the tool maps viewer points to page
                // space with the zoom in effect at the press.
                currentAnnotTool.ZoomFactor = this.pageView.ZoomFactor;
                currentAnnotTool.PageBound = clickPage.RenderTask.PaintBorder;
                currentAnnotTool.Document = pageView.Document;


                //Create a drawing layer at the current page
                pageView.AddVisual(currentAnnotTool);
                currentAnnotTool.Created();
            }

        }

        /// <summary>
        /// Draw with the current annot tool
        /// </summary>
        /// <param name="currentPoint">Mouse coordinates relative to the View Control</param>
        /// <param name="drawFinished">Whether the drawing is completed or not.Supports drawing on different pages is divided into pre-end drawing and post-start drawing.</param>
        private void ProcessMouseMoveForAnnotToolDraw(Point currentPoint, bool drawFinished = false)
        {
            //Perform drawing operations directly if the record graphics are not empty
            if (currentAnnotTool != null)
            {
                // Each move replaces the tool's current point and redraws it.
                currentAnnotTool.CurrentPoint = currentPoint;
                currentAnnotTool.Draw();
                if (drawFinished)
                {
                    // With drawFinished set, the tool also closes its current stroke; only the
                    // release handler passes true.
                    currentAnnotTool.ProcessDrawFinish();
                }
            }
        }

        /// <summary>
        /// Processing events left mouse button up
        /// </summary>
        /// <param name="currentPoint">Mouse coordinates relative to the View Control</param>
        private void ProcessMouseUpForAnnotToolSave(Point currentPoint)
        {
            // The field is passed by ref so AnnotToolSave can clear it after saving.
            this.AnnotToolSave(ref this.currentAnnotTool);

            //Remove the cursor
            if (this.Poplayer != null && this.drawingAdorner != null)
            {
                this.Poplayer.Remove(this.drawingAdorner);
                this.Poplayer = null;
                this.hideToolCursor = false;
            }
        }

        /// <summary>
        /// Persists a finished tool and clears the caller's reference through ref. Scroll and zoom
        /// are turned back on even when there is no tool.
        /// </summary>
        private void AnnotToolSave(ref Tool SaveTool)
        {
            if (SaveTool != null)
            {
                // ProcessSave reports whether an annotation was written. The tool's visual is
                // removed either way, and undo, rebinding and events follow only when it reports
                // true.
                var isNeedSave = SaveTool.ProcessSave();
                pageView.RemoveVisual(SaveTool);

                if (isNeedSave)
                {
                    pageView.UndoManager.CanSave = true;
                    //Create History Item
                    UndoHistoryItemGroup historyItem = new UndoHistoryItemGroup();
                    List<AnnotEvent.AnnotEditEvent> listEvent = new List<AnnotEvent.AnnotEditEvent>();

                    // GetAnnotEventArgs can return three shapes: one args object, a list of args,
                    // or null. Each has its own undo and page-rebind handling below.
                    var saveEventParam = SaveTool.GetAnnotEventArgs();
                    if (saveEventParam is AnnotEvent.AnnotHandlerEventArgs)
                    {
                        AnnotHandlerEventArgs args = saveEventParam as AnnotHandlerEventArgs;
                        if (args != null)
                        {
                            // A single new annotation becomes one Add undo item with no previous
                            // data, so undoing it deletes the annotation.
                            UndoHistoryItem wp = new UndoHistoryItem();
                            wp.Action = ActionType.Add;
                            wp.DataPrev = null;
                            wp.DataCurrent = args;

                            historyItem.HistoryItemList.AddCheck(wp);
                            pageView.UndoManager.AddChange(historyItem);
                        }
                        // Only the pressed page's annotation views are rebound for a single
                        // result.
                        clickPage.BindAnnotsView(pageView.Document, pageView.ZoomFactor, clickPage.RenderTask);

                        AnnotEvent.AnnotEditEvent annotEvent = new AnnotEvent.AnnotEditEvent();
                        // The edit event is built from the tool's own AnnotArgs, not from the
                        // returned args object.
                        annotEvent.ChangedAttribs = SaveTool.AnnotArgs.GetAnnotAttrib();
                        annotEvent.EditAction = ActionType.Add;
                        annotEvent.EditAnnotArgs = SaveTool.AnnotArgs;
                        annotEvent.AnnotIndex = SaveTool.AnnotArgs.AnnotIndex;

                        listEvent.Add(annotEvent);
                    }
                    if (saveEventParam is List<AnnotEvent.AnnotHandlerEventArgs>)
                    {
                        var argsList = saveEventParam as List<AnnotEvent.AnnotHandlerEventArgs>;
                        // Every page that received an annotation is rebound once. For example,
                        // args on pages 2, 2 and 5 give the page list 2 and 5.
                        var pageList = (saveEventParam as List<AnnotEvent.AnnotHandlerEventArgs>).Where(x => x != null).Select(x => x.PageIndex).Distinct().ToList();

                        // Null entries are skipped. Every other entry adds one undo item to the
                        // shared group and one edit event.
                        foreach (var args in argsList)
                        {
                            if (args != null)
                            {
                                UndoHistoryItem wp = new UndoHistoryItem();
                                wp.Action = ActionType.Add;
                                wp.DataPrev = null;
                                wp.DataCurrent = args;

                                historyItem.HistoryItemList.AddCheck(wp);
                                AnnotEvent.AnnotEditEvent annotEvent = new AnnotEvent.AnnotEditEvent();
                                annotEvent.ChangedAttribs = args.GetAnnotAttrib();
                                annotEvent.EditAction = ActionType.Add;
                                annotEvent.EditAnnotArgs = args;
                                annotEvent.AnnotIndex = args.AnnotIndex;
                                listEvent.Add(annotEvent);
                            }
                        }

                        foreach (int pageIndex in pageList)
                        {
                            // PageElementList is indexed by page index here, so each index in the
                            // list must exist in the render viewer.
                            var targetView = pageView.renderViewer.PageElementList[pageIndex];
                            targetView.BindAnnotsView(pageView.Document, pageView.ZoomFactor, targetView.RenderTask);
                        }
                        pageView.UndoManager.AddChange(historyItem);
                    }
                    // With no returned args, no undo entry is made; the pressed page is rebound,
                    // and the sync event below asks for a full reload.
                    if (saveEventParam == null)
                    {
                        clickPage.BindAnnotsView(pageView.Document, pageView.ZoomFactor, clickPage.RenderTask);
                    }

                    //Reset the cache, forces re-coloring
                    var targetClearVisualElement = pageView.renderViewer.BuildRenderAnnot(pageView, pageView.jobTaskList.Job, ref pageView.MultiSelectAnnotList, false);
                    pageView.ClearRenderVisualElement(targetClearVisualElement);

                    pageView.renderViewer.PaintRenderAnnot(pageView, pageView.jobTaskList.Job);

                    //AnnotEditCreateEvent
                    pageView.InvokeAnnotEditHandler(listEvent);
                    var syncEvent = new AnnotEvent.AnnotSyncEvent { EditEventList = listEvent, HistoryItemGroup = historyItem };

                    if (saveEventParam == null)
                    {
                        syncEvent.ForceReload = true;
                    }

                    // Listeners receive both the edit events and the undo group that was recorded.
                    pageView.InvokeAnnotSyncChanged(syncEvent);

                    if (this.CurrentAnnotArgs != null && this.CurrentAnnotArgs.EventType == AnnotEvent.AnnotArgsType.AnnotStamp)
                    {
                        var stampArgs = this.CurrentAnnotArgs as StampAnnotArgs;
                        // After each saved stamp, ReduceStampArgs is called on the stamp args.
                        stampArgs.ReduceStampArgs();
                    }

                }

                SaveTool = null;
            }
            pageView.EnableScroll(true);
            pageView.EnableZoom(true);
        }

        /// <summary>
        /// Save the contents of the draft and release the current tool
        /// </summary>
        /// <param name="isContinueMode"></param>
        internal void ReleaseTool(bool isContinueMode = false)
        {
            // Removes the stamp preview. In continue mode the tool parameters stay, so the next
            // press reuses the same tool type.
            if (this.Poplayer != null && this.drawingAdorner != null)
            {
                this.Poplayer.Remove(this.drawingAdorner);
                this.Poplayer = null;
                this.hideToolCursor = false;
            }
            if (!isContinueMode)
            {
                this.CurrentAnnotArgs = null;
            }
            // A tool still in progress is saved rather than discarded.
            if (this.currentAnnotTool != null)
            {
                this.AnnotToolSave(ref this.currentAnnotTool);
            }
        }

        //Create On-demand Tools
        internal void CreateTool(Point clickPoint, AnnotHandlerEventArgs annotArgs)
        {
            // Starts a tool at a viewer point without a mouse press. It sets clickPage for the
            // later save, but it does not set mouseDownPoint or mouseLeftButtonDown.
            this.CurrentAnnotArgs = annotArgs;

            //Remove the cursor
            if (this.Poplayer != null && this.drawingAdorner != null)
            {
                this.Poplayer.Remove(this.drawingAdorner);
                this.Poplayer = null;
                this.hideToolCursor = false;
            }

            Point clickPagePoint = new Point(0, 0);
            this.clickPage = pageView.ConvertPointToPage(clickPoint, out clickPagePoint);
            if (clickPage != null && CurrentAnnotArgs != null)
            {
                this.ProcessMouseDownForAnnotToolCreate(clickPoint);
            }
        }


        /// <summary>
        ///Draw annot intermediate state tools
        /// </summary>
        /// <param name="toolList"></param>
        internal void ReleaseDrawTool(List<AnnotArgsType> toolList = null)
        {
            // By default only snapshot-with-edit, sticky-note and free-text tools are released. A
            // supplied list replaces this default rather than adding to it.
            List<AnnotArgsType> annotDrawTools = new List<AnnotArgsType> { AnnotArgsType.SnapshotWithEditTool, AnnotArgsType.AnnotSticky, AnnotArgsType.AnnotFreeText };
            if (toolList != null)
            {
                annotDrawTools = toolList;
            }

            // The in-progress tool is saved only when its type is in the list; ReleaseTool(true)
            // keeps the current tool parameters.
            if (currentAnnotTool != null && currentAnnotTool.AnnotArgs != null && annotDrawTools.Contains(currentAnnotTool.AnnotArgs.EventType))
            {
                ReleaseTool(true);
            }
        }

        private void CreateCommonAnnot()
        {
            int pressPartIndex = 0;
            VisualElement pressedVisual = null;
            // Erase and measurement types skip the edit-rectangle test, so pressPartIndex stays 0
            // and a tool is always created for them.
            var drawAnnots = new List<AnnotEvent.AnnotArgsType>
                {
                    AnnotEvent.AnnotArgsType.AnnotErase,
                    AnnotEvent.AnnotArgsType.LineMeasure,
                    AnnotEvent.AnnotArgsType.PolyLineMeasure,
                    AnnotEvent.AnnotArgsType.PolygonMeasure
                };

            // For other types, a press inside a selected annotation's edit rectangle creates
            // nothing, which leaves the press for editing.
            if ((CurrentAnnotArgs != null && drawAnnots.Contains(CurrentAnnotArgs.EventType)) || !pageView.PressedInAnnotEditRect(mouseDownPoint, out pressPartIndex, out pressedVisual))
            {
                // Creation goes on when pressPartIndex is 0, or 2 for any type other than link.
                if (pressPartIndex == 0||(pressPartIndex== 2&&CurrentAnnotArgs.EventType != AnnotEvent.AnnotArgsType.AnnotLink))
                {
                    // Before the tool is built, listeners receive the tool's attribute set flagged
                    // as a create reset.
                    var argParam = AnnotEvent.AnnotAttribEvent.GetAnnotAttribEvent(this.CurrentAnnotArgs, this.CurrentAnnotArgs.GetAnnotAttrib());
                    argParam.IsAnnotCreateReset = true;

                    pageView.InvokeAnnotActiveHandler(argParam, false);
                    this.ProcessMouseDownForAnnotToolCreate(mouseDownPoint);
                    AnnotEvent.AnnotArgsType itemType = CurrentAnnotArgs.EventType;
                    // Text-markup tools also begin a text selection at the press point. The page
                    // is resolved again into locals that shadow the fields.
                    if (new List<AnnotEvent.AnnotArgsType>() { AnnotEvent.AnnotArgsType.AnnotHighlight,
                AnnotEvent.AnnotArgsType.AnnotUnderline,
                AnnotEvent.AnnotArgsType.AnnotStrikeout,
                AnnotEvent.AnnotArgsType.AnnotSquiggly }.Contains(itemType))
                    {
                        Point clickPagePoint;
                        PageElement clickPage = pageView.ConvertPointToPage(mouseDownPoint, out clickPagePoint);
                        if (clickPage != null)
                        {
                            pageView.ProcessMouseDownForSelectTextTool(clickPagePoint, clickPage.PageIndex);
                        }
                    }
                }
            }

        }

        private void CreateRedactionAnnot()
        {
            // A press whose topmost visual is a redaction annotation selects that redaction
            // instead of creating one.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(pageView, mouseDownPoint);
            if (hitTestResult != null && (hitTestResult.VisualHit is RedactionAnnot))
            {
                RedactionAnnot redactionAnnot = hitTestResult.VisualHit as RedactionAnnot;
                if (mouseLeftButtonDown)
                {
                    // Reselecting is skipped when that redaction is already the only selected
                    // annotation.
                    if (pageView.MultiSelectAnnotList.Count != 1 || !pageView.MultiSelectAnnotList.Contains(redactionAnnot))
                    {
                        pageView.ClearSelectAnnots(true);
                        pageView.MultiSelectAnnotList.Add(redactionAnnot);

                        redactionAnnot.StatueActive = ActiveStatue.Actived;

                        redactionAnnot.OpenDraw();
                        redactionAnnot.Draw();
                        redactionAnnot.CloseDraw();

                        pageView.InvokeAnnotActiveHandler(null, false);
                    }
                }
            }
            else
            {
                // A press elsewhere clears the selection, sends the create-reset attributes and
                // starts a new redaction tool.
                if (pageView.MultiSelectAnnotList.Count > 0)
                {
                    pageView.ClearSelectAnnots(true);
                }

                var argParam = AnnotEvent.AnnotAttribEvent.GetAnnotAttribEvent(this.CurrentAnnotArgs, this.CurrentAnnotArgs.GetAnnotAttrib());
                argParam.IsAnnotCreateReset = true;

                pageView.InvokeAnnotActiveHandler(argParam, false);
                this.ProcessMouseDownForAnnotToolCreate(mouseDownPoint);

                if (CurrentAnnotArgs.EventType == AnnotEvent.AnnotArgsType.AnnotRedaction)
                {
                    RedactionCreate redactionTool = currentAnnotTool as RedactionCreate;
                    if (redactionTool != null)
                    {
                        // The redaction starts in rectangle mode on the pressed page. A press on
                        // text switches it to text mode and starts a text selection, which later
                        // moves extend instead of drawing a rectangle.
                        redactionTool.IsTextSelected = false;
                        redactionTool.HitPageIndex = clickPage.PageIndex;
                        Point textPoint = new Point(0, 0);
                        if (pageView.IsPressOnText(clickPagePoint, clickPage.PageIndex, out textPoint))
                        {
                            redactionTool.IsTextSelected = true;
                            pageView.ProcessMouseDownForSelectTextTool(clickPagePoint, clickPage.PageIndex);
                        }
                    }
                }
            }
        }
    }
}
