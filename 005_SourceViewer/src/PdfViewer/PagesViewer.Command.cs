/*
 * Routes WPF routed commands (Copy, Cut, Paste, Delete, SelectAll, Play) and keyboard and text
 * input for the page viewer panel to handlers chosen by the current MouseMode.
 * CommandBind_Executed and CommandCanExecute use the same mode switch, so a command is enabled by
 * the same branch that later runs it. Viewer and annotation modes build AnnotCommandArgs and raise
 * AnnotCommandHandler, snapshot mode drives the current SnapshotTool, and PDF edit mode works
 * directly on MultiSelectEditList, LastPDFEditArgsList and the system clipboard. Copy in edit mode
 * fills LastPDFEditArgsList, which Paste later reads, and deletions are recorded as undo items in
 * UndoManager. The text and key input handlers send typed characters, backspace, caret moves and
 * IME window placement to the single active text edit visual.
 */
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.AnnotEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        #region Event Handling

        #region Play
        /// <summary>
        /// Only sound and movie annotation views respond to Play. Any other hit element, or a
        /// missing parameter, does nothing, but the event is still marked handled.
        /// </summary>
        void PlayBind_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AnnotCommandArgs args = e.Parameter as AnnotCommandArgs;
            if (args != null && args.hitElement != null)
            {
                if (args.hitElement is SoundAnnotView)
                {
                    (args.hitElement as SoundAnnotView).Play();
                }
                if (args.hitElement is MovieAnnotView)
                {
                    (args.hitElement as MovieAnnotView).Play();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enables Play whenever the parameter carries a hit element of any type. It sets the
        /// result to false first, so a missing or foreign parameter leaves the command disabled.
        /// </summary>
        void PlayBind_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            var args = e.Parameter as AnnotCommandArgs;
            if (args != null && args.hitElement != null )
            {
                e.CanExecute = true;
            }
            e.Handled = true;
            // Stops the CanExecute query here so ancestor elements don't get to re-decide whether
            // Play is enabled.
            e.ContinueRouting = false;
        }
        #endregion

        #region MyRegion

        /// <summary>
        /// The handlers below switch on the command's Name, so a command that isn't a
        /// RoutedUICommand is ignored.
        /// </summary>
        void CommandBind_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var Command = e.Command as RoutedUICommand;
            if (Command == null)
                return;

            switch (MouseMode)
            {
                case MouseModes.Viewer:
                    {
                        ExecuteViewerModeCommand(Command);
                        break;
                    }
                case MouseModes.AnnotCreate:
                    {
                        // In annotation-create mode only the snapshot tool gets its own Copy and
                        // SelectAll handling. Every other creation tool shares the annotation
                        // command path.
                        if (ToolManager.CurrentAnnotArgs.EventType == AnnotArgsType.SnapshotTool)
                        {
                            ExecuteSnapshotCommand(Command);
                            break;
                        }

                        ExecuteAnnotCommand(Command);
                        break;
                    }
                case MouseModes.PanTool:
                case MouseModes.FormEditTool:
                case MouseModes.SelectTextTool:
                    {
                        ExecuteAnnotCommand(Command);
                        break;
                    }
                case MouseModes.PDFEdit:
                    {
                        ExecutePDFEditCommand(Command);
                        break;
                    }
                // Modes not listed execute nothing, and CommandCanExecute keeps such commands
                // disabled.
                default:
                    break;
            }

        }

        /// <summary>
        /// Mirrors CommandBind_Executed's switch case by case, so each mode's status check matches
        /// the handler that will run the command.
        /// </summary>
        void CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var Command = e.Command as RoutedUICommand;
            // Defaults to disabled and handled before any checks, so a null command, an unlisted
            // mode or an exception leaves the command disabled.
            e.CanExecute = false;
            e.Handled = true;
            if (Command == null)
                return;

            // An exception thrown inside a status check is swallowed, and CanExecute keeps
            // whatever value it had at the moment of the throw.
            try
            {
                switch (MouseMode)
                {
                    case MouseModes.Viewer:
                        {
                            CheckViewerModeCommandStatus(Command, e);
                            break;
                        }
                    case MouseModes.AnnotCreate:
                        {
                            if (ToolManager.CurrentAnnotArgs.EventType == AnnotArgsType.SnapshotTool)
                            {
                                CheckSnapshotCommandStatus(Command, e);
                            }
                            else
                            {
                                CheckAnnotCommandStatus(Command, e);
                            }
                            break;
                        }
                    case MouseModes.PanTool:
                    case MouseModes.FormEditTool:
                    case MouseModes.SelectTextTool:
                        {
                            CheckAnnotCommandStatus(Command, e);
                            break;
                        }
                    case MouseModes.PDFEdit:
                        {
                            CheckPDFEditCommandStatus(Command, e);
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }

        #region PDF Edit
        /// <summary>
        /// Runs clipboard-style commands on the selected edit visuals (text blocks and images) in
        /// PDF edit mode. Any exception is swallowed, so the command simply stops partway.
        /// </summary>
        private void ExecutePDFEditCommand(RoutedUICommand uiCommand, bool pastSimple = true)
        {
            try
            {
                string name = uiCommand.Name;
                switch (name)
                {
                    case "Copy":
                        CopyPDFEditData();
                        break;

                    // Cut copies first, so the clipboard and LastPDFEditArgsList hold the data
                    // before anything is removed. DelTextEditChar then tries a character-level
                    // delete inside a single text block. Whole selected blocks are removed only
                    // when it returns false.
                    case "Cut":
                        CopyPDFEditData();
                        if (!DelTextEditChar())
                        {
                            DelPDFEditData();
                            // After whole-block removal the selection is cleared, the cached view
                            // rect is reset to Rect.Empty and a re-render is requested.
                            if (MultiSelectEditList.Count > 0)
                            {
                                ClearSelectPDFEdit(true);
                                LastViewRect = Rect.Empty;
                                InvalidateVisual();
                            }
                        }
                        break;

                    case "Delete":
                        if (!DelTextEditChar())
                        {
                            DelPDFEditData();
                            if (MultiSelectEditList.Count > 0)
                            {
                                ClearSelectPDFEdit(true);
                                LastViewRect = Rect.Empty;
                                InvalidateVisual();
                            }
                        }
                        break;

                    case "Paste":
                        // If the clipboard text equals the text of an item copied internally, the
                        // internal list is kept and pasted as is. Otherwise the list is replaced
                        // by one plain text item. Example: copying a block reading "Hello" stores
                        // an item with TextContent "Hello". If the clipboard still reads "Hello",
                        // pasteSucess becomes true and that item is pasted. If the clipboard now
                        // reads "World", the list is cleared and a new EditText item with "World"
                        // is added.
                        if (Clipboard.ContainsText())
                        {
                            string pasteString = Clipboard.GetText();
                            bool pasteSucess = false;
                            if (LastPDFEditArgsList != null && LastPDFEditArgsList.Count > 0)
                            {
                                foreach (var item in LastPDFEditArgsList)
                                {
                                    if (item.EditType == CPDFEditType.EditText && pasteString == item.TextContent)
                                    {
                                        pasteSucess = true;
                                    }
                                }
                            }
                            if (!pasteSucess)
                            {
                                LastPDFEditArgsList?.Clear();
                                if (!string.IsNullOrEmpty(pasteString))
                                {
                                    PDFEditCommandData commandData = new PDFEditCommandData();
                                    commandData.EditType = CPDFEditType.EditText;
                                    commandData.TextContent = pasteString;
                                    // Places the new item at the center of the current page's
                                    // visible rect, as a zero-size rect at that point. Example:
                                    // VisibleRect (100, 200, 400, 600) gives the point (300, 500).
                                    PageElement pageElement = renderViewer.PageElementList[PageIndex];
                                    Point pastePot = new Point(pageElement.VisibleRect.Left + pageElement.VisibleRect.Width / 2, pageElement.VisibleRect.Top + pageElement.VisibleRect.Height / 2);
                                    commandData.ClientRect = new Rect(pastePot.X, pastePot.Y, 0, 0);
                                    LastPDFEditArgsList.Add(commandData);
                                }
                            }
                        }

                        // Also runs when the clipboard holds no text, so items copied earlier,
                        // such as images, are pasted from the internal list.
                        if (LastPDFEditArgsList.Count > 0)
                        {
                            PastePDFEditData(false);
                            LastViewRect = Rect.Empty;
                            InvalidateVisual();
                        }
                        break;

                    // SelectAll selects every character inside the one selected text block. It
                    // does nothing when several visuals, or an image, are selected.
                    case "SelectAll":
                        if (MultiSelectEditList != null && MultiSelectEditList.Count == 1 && MultiSelectEditList[0] is TextEditVisual)
                        {
                            (MultiSelectEditList[0] as TextEditVisual).SelectAllText();
                        }

                        break;

                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Viewer Mode
        /// <summary>
        /// Viewer mode handles only Copy. It gathers the selected page text into CopyText and
        /// raises AnnotCommandHandler. Any other command returns without raising the event.
        /// </summary>
        private void ExecuteViewerModeCommand(RoutedUICommand uiCommand)
        {
            AnnotCommandArgs _commandArgs = new AnnotCommandArgs(new List<AnnotHandlerEventArgs>());
            _commandArgs.pageViewer = this;
            string name = uiCommand.Name;
            switch (name)
            {
                case "Copy":
                    // CopyText is cleared first, so a Copy with no selection still raises the
                    // handler, with empty CopyText and PressOnSelectedText left false.
                    CopyText = string.Empty;
                    if (this.selectTextInfo != null)
                    {
                        StringBuilder copyString = new StringBuilder();
                        // Page texts are joined in the dictionary's enumeration order with no
                        // separator. Example: {0: "ab", 2: "cd"} yields "abcd".
                        foreach (int key in selectTextInfo.PageSelectText.Keys)
                        {
                            if (selectTextInfo.PageSelectText[key] != string.Empty)
                            {
                                copyString.Append(selectTextInfo.PageSelectText[key]);
                            }
                        }
                        if (copyString.Length > 0)
                        {
                            CopyText = copyString.ToString();
                            _commandArgs.PressOnSelectedText = true;
                        }
                    }
                    break;

                default:
                    return;
            }
            this.AnnotCommandHandler?.Invoke(this, _commandArgs);
        }
        #endregion

        #region Annot Command
        /// <summary>
        /// In annotation and tool modes, describes the command and the selected annotations in
        /// AnnotCommandArgs and leaves the actual copy, cut, paste or delete to the
        /// AnnotCommandHandler subscriber. Unnamed commands return without raising the event.
        /// </summary>
        private void ExecuteAnnotCommand(RoutedUICommand uiCommand)
        {
            AnnotCommandArgs _commandArgs = new AnnotCommandArgs(new List<AnnotHandlerEventArgs>());
            _commandArgs.pageViewer = this;
            var name = uiCommand.Name;
            switch (name)
            {
                case "Copy":
                    CopyText = string.Empty;
                    if (MultiSelectAnnotList.Count > 0)
                    {
                        // Selected annotations take priority over selected text. Text is copied
                        // only when no annotation is selected.
                        _commandArgs.CommandType = CommandType.Copy;
                        foreach (var item in MultiSelectAnnotList)
                        {
                            var ale = item.GetAnnotEventArgs();
                            // A copied radio button's event args have IsChecked set to false
                            // before they are listed.
                            if (ale is WidgetRadioButtonArgs)
                            {
                                (ale as WidgetRadioButtonArgs).IsChecked = false;
                            }
                            _commandArgs.AnnotEventArgsList.Add(ale);
                        }
                    }
                    else
                    {
                        // Without an annotation selection this falls back to copying text, the
                        // same way as viewer mode. CommandType keeps its default value, and
                        // PressOnSelectedText marks the text copy.
                        if (this.selectTextInfo != null)
                        {
                            StringBuilder copyString = new StringBuilder();
                            foreach (int key in selectTextInfo.PageSelectText.Keys)
                            {
                                if (selectTextInfo.PageSelectText[key] != string.Empty)
                                {
                                    copyString.Append(selectTextInfo.PageSelectText[key]);
                                }
                            }
                            if (copyString.Length > 0)
                            {
                                CopyText = copyString.ToString();
                                _commandArgs.PressOnSelectedText = true;
                            }
                        }
                    }
                    break;

                // Cut and Delete list every selected annotation without filtering. Locked or
                // unsupported items are kept out by the CanExecute checks, not here.
                case "Cut":
                    _commandArgs.CommandType = CommandType.Cut;
                    foreach (var item in MultiSelectAnnotList)
                    {
                        _commandArgs.AnnotEventArgsList.Add(item.GetAnnotEventArgs());
                    }

                    break;

                // Paste carries only the command type, with an empty annotation list.
                case "Paste":
                    _commandArgs.CommandType = CommandType.Paste;
                    break;

                case "Delete":
                    _commandArgs.CommandType = CommandType.Delete;
                    foreach (var item in MultiSelectAnnotList)
                    {
                        _commandArgs.AnnotEventArgsList.Add(item.GetAnnotEventArgs());
                    }
                    break;

                default:
                    return;
            }
            AnnotCommandHandler?.Invoke(this, _commandArgs);

        }
        #endregion

        #region snapshot
        /// <summary>
        /// In snapshot mode, Copy hands the current snapshot region to
        /// SnapshotCommandArgs.DoCommand. SelectAll rebuilds the tool so it covers the full page.
        /// </summary>
        private void ExecuteSnapshotCommand(RoutedUICommand uiCommand)
        {
            SnapshotCommandArgs _commandArgs = new SnapshotCommandArgs();
            _commandArgs.pageViewer = this;
            SnapshotTool snapTool = this.ToolManager.CurrentAnnotTool as SnapshotTool;
            var name = uiCommand.Name;
            switch (name)
            {
                case "Copy":
                    // Passes the page index, the tool's client rect, the current zoom and the crop
                    // offsets together, so DoCommand receives the region along with the zoom it
                    // was drawn at. Nothing happens if the current tool isn't a SnapshotTool.
                    if (snapTool != null)
                    {
                        _commandArgs.PageIndex = snapTool.PageIndex;
                        _commandArgs.RawSnapshotRect = snapTool.ClientRect;
                        _commandArgs.ZoomFactor = ZoomFactor;
                        _commandArgs.CropLeft = snapTool.CropLeft;
                        _commandArgs.CropTop = snapTool.CropTop;
                        if (_commandArgs != null)
                        {
                            _commandArgs.DoCommand();
                        }
                    }
                    break;

                // The old tool is released before the new one is created at rightPressPoint with
                // the same annotation args. Scroll and zoom are switched back on afterwards.
                case "SelectAll":
                    this.ToolManager.ReleaseTool(true);
                    this.ToolManager.CreateTool(this.rightPressPoint, this.ToolManager.CurrentAnnotArgs);
                    this.EnableScroll(true);
                    this.EnableZoom(true);
                    // CurrentAnnotTool is read again because the earlier reference belongs to the
                    // released tool. CoverFullPage must run on the new one.
                    snapTool = this.ToolManager.CurrentAnnotTool as SnapshotTool;
                    if (snapTool != null)
                    {
                        snapTool.CoverFullPage();
                    }

                    break;

                default:
                    break;
            }
        }
        #endregion

        #region Check Executed Status
        /// <summary>
        /// Copy in viewer mode is enabled by a copyable annotation selection or, failing that, by
        /// any non-empty selected page text.
        /// </summary>
        private void CheckViewerModeCommandStatus(RoutedUICommand uiCommand, CanExecuteRoutedEventArgs e)
        {
            var name = uiCommand.Name;
            switch (name)
            {
                case "Copy":
                    e.CanExecute = CheckCanDoCopyCut(false);
                    if (!e.CanExecute && this.selectTextInfo != null)
                    {
                        foreach (int key in selectTextInfo.PageSelectText.Keys)
                        {
                            if (selectTextInfo.PageSelectText[key] != string.Empty)
                            {
                                e.CanExecute = true;
                                break;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }
        private void CheckAnnotCommandStatus(RoutedUICommand uiCommand, CanExecuteRoutedEventArgs e)
        {
            var name = uiCommand.Name;
            switch (name)
            {
                case "Copy":
                    e.CanExecute = CheckCanDoCopyCut(false);
                    if (!e.CanExecute && this.selectTextInfo != null)
                    {
                        foreach (int key in selectTextInfo.PageSelectText.Keys)
                        {
                            if (selectTextInfo.PageSelectText[key] != string.Empty)
                            {
                                e.CanExecute = true;
                                break;
                            }
                        }
                    }
                    break;

                case "Cut":
                    e.CanExecute = CheckCanDoCopyCut(true);
                    break;

                case "Paste":
                    // Paste is enabled only while the viewer is visible and lastCommandArgs holds
                    // at least one annotation.
                    e.CanExecute = this.Visibility == Visibility.Visible && lastCommandArgs != null && lastCommandArgs.AnnotEventArgsList.Count > 0;
                    break;

                case "Delete":
                    {
                        // Delete needs a visible viewer and at least one selected annotation. It
                        // is turned off as soon as any selected item lacks AnnotCore or is locked.
                        e.CanExecute = this.Visibility == Visibility.Visible && this.MultiSelectAnnotList.Count > 0;
                        foreach (var item in MultiSelectAnnotList)
                        {
                            var adpAnnot = item.AnnotCore;
                            if (adpAnnot == null)
                            {
                                e.CanExecute = false;
                                break;
                            }
                            if (item.AnnotLocked)
                            {
                                e.CanExecute = false;
                                break;
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Snapshot mode enables every command. ExecuteSnapshotCommand acts only on Copy and
        /// SelectAll and ignores the rest.
        /// </summary>
        private void CheckSnapshotCommandStatus(RoutedUICommand uiCommand, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Returns true only if the viewer is visible, the selection is non-empty, and each
        /// selected item has an AnnotCore, isn't a sound or movie view and isn't a widget, link,
        /// popup or unknown type. For cut, no item may be locked. Example: one locked square
        /// annotation gives true for Copy and false for Cut.
        /// </summary>
        private bool CheckCanDoCopyCut(bool isCut = false)
        {
            if (this.Visibility != Visibility.Visible || this.MultiSelectAnnotList.Count == 0)
            {
                return false;
            }
            foreach (var item in MultiSelectAnnotList)
            {
                var adpAnnot = item.AnnotCore;
                if (adpAnnot == null)
                {
                    return false;
                }
                if (item.AnnotLocked && isCut)
                {
                    return false;
                }
                if (item is SoundAnnotView || item is MovieAnnotView)
                {
                    return false;
                }
                var type = adpAnnot.Type;
                if (type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET || type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_WIDGET || type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_LINK || type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_POPUP || type == GalleFen.PDFAnnotation.C_ANNOTATION_TYPE.C_ANNOTATION_UNKOWN)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Starts from the false set by CommandCanExecute and only ever switches commands on.
        /// Unlisted names stay disabled.
        /// </summary>
        private void CheckPDFEditCommandStatus(RoutedUICommand uiCommand, CanExecuteRoutedEventArgs e)
        {
            var name = uiCommand.Name;
            switch (name)
            {
                case "Copy":
                case "Cut":
                case "Delete":
                    {
                        if (MultiSelectEditList != null && MultiSelectEditList.Count > 0)
                        {
                            e.CanExecute = true;
                        }
                        break;
                    }
                case "SelectAll":
                    {
                        if (MultiSelectEditList != null && MultiSelectEditList.Count == 1)
                        {
                            var editVisual = MultiSelectEditList[0];
                            if (editVisual is TextEditVisual)
                            {
                                e.CanExecute = true;
                            }
                        }
                        break;
                    }
                // Paste is enabled by a stored text item with content, a stored image item whose
                // area copy succeeded, or any non-empty clipboard text. This matches the sources
                // the Paste branch can use.
                case "Paste":
                    {
                        foreach (var item in LastPDFEditArgsList)
                        {
                            if (item.EditType == CPDFEditType.EditText && !string.IsNullOrEmpty(item.TextContent))
                            {
                                e.CanExecute = true;
                                break;
                            }
                            if (item.EditType == CPDFEditType.EditImage && item.EditAreaCopied)
                            {
                                e.CanExecute = true;
                                break;
                            }
                        }
                        if (Clipboard.ContainsText() && !string.IsNullOrEmpty(Clipboard.GetText()))
                        {
                            e.CanExecute = true;
                        }
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion
        #endregion

        #region statc data

        /// <summary>
        /// Marks input handled up front, so WPF doesn't pass the text on. With exactly one active
        /// text block, the typed text goes into it and an undo entry is recorded. Otherwise only
        /// backspace acts, by deleting.
        /// </summary>
        private void TextInputEventHandler(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            BaseEditVisual editVisual = null;
            if (MultiSelectEditList.Count == 1)
            {
                editVisual = MultiSelectEditList[0];
            }
            if (editVisual != null && editVisual.EditType == CPDFEditType.EditText && editVisual.StatueActive == ActiveStatue.Actived)
            {
                TextEditVisual textEdit = editVisual as TextEditVisual;
                TextEditVisual textEditVisual = editVisual as TextEditVisual;
                if (editVisual is TextEditVisual)
                {
                    textEditVisual.SetText(e.Text, true);
                }
                // The history change is taken after SetText has applied the text. A null item
                // means no undo entry is added.
                UndoHistoryItem historyItem = textEdit.AddHistoryChange();
                if (historyItem != null)
                {
                    this.UndoManager.AddChange(historyItem);
                }
                return;
            }
            // "\x08" is the backspace control character. A character-level delete is tried first,
            // and whole selected visuals are removed only when that doesn't apply, just like the
            // Delete command.
            if (e.Text == "\x08" && !DelTextEditChar())
            {
                DelPDFEditData();
                if (MultiSelectEditList.Count > 0)
                {
                    ClearSelectPDFEdit(true);
                    LastViewRect = Rect.Empty;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Any exception raised while handling the key is swallowed.
        /// </summary>
        private void KeyInputEventHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyEventArgs keyArgs = e as KeyEventArgs;
                // In PDF edit mode, arrow keys move the text caret. Every other key moves the IME
                // composition window to the caret, so composed text appears at the insertion
                // point.
                if (MouseMode == MouseModes.PDFEdit)
                {
                    Key key = keyArgs.Key;
                    if (key == Key.Right || key == Key.Left || key == Key.Down || key == Key.Up)
                    {

                        MoveTextCaret(keyArgs);
                    }
                    else
                    {
                        SetIMEPosition();
                    }
                }
                // In pan mode, left and right arrows turn pages, and up and down arrows scroll as
                // the mouse wheel would. Other keys are left unhandled.
                if (MouseMode == MouseModes.PanTool)
                {
                    switch (keyArgs.Key)
                    {
                        case Key.Left:
                            {
                                PageLeft();
                                e.Handled = true;
                                break;
                            }
                        case Key.Right:
                            {
                                PageRight();
                                e.Handled = true;
                                break;
                            }
                        case Key.Up:
                            {
                                MouseWheelUp();
                                e.Handled = true;
                                break;
                            }
                        case Key.Down:
                            {
                                MouseWheelDown();
                                e.Handled = true;
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion
        #endregion

        #region Private Functions
        #region edit
        /// <summary>
        /// Fills LastPDFEditArgsList and the clipboard from the current edit selection. It does
        /// nothing when no visual is selected, so the previous copy survives.
        /// </summary>
        private void CopyPDFEditData()
        {
            if (MultiSelectEditList == null || MultiSelectEditList.Count == 0)
            {
                return;
            }
            #region Release the original copied data
            // Each distinct page that holds areas from the previous copy releases its copy-area
            // list before the list is replaced, so old copies are dropped before new ones are
            // made.
            if (LastPDFEditArgsList.Count > 0)
            {
                List<CPDFEditPage> copyPageLists = LastPDFEditArgsList.Select(x => x.EditPage).Distinct().AsEnumerable().ToList();
                foreach (var page in copyPageLists)
                {
                    page?.ReleaseCopyEditAreaList();
                }
            }
            #endregion
            LastPDFEditArgsList.Clear();
            #region Copy PDFEdit Visual Data
            // The clipboard is cleared first, so a copy of only images leaves no stale text
            // behind. Paste then uses the internal list instead of replacing it with old clipboard
            // text.
            Clipboard.Clear();
            try
            {
                foreach (var item in MultiSelectEditList.ToArray())
                {
                    PDFEditCommandData eventArgs = new PDFEditCommandData();
                    // Selected characters are copied as plain text. With no character selection,
                    // the whole block's edit area is copied on its page and its text is read back
                    // from that copy.
                    if (item is TextEditVisual)
                    {
                        TextEditVisual textEditVisual = item as TextEditVisual;
                        eventArgs.TextContent = textEditVisual.GetSelectText();
                        if (string.IsNullOrEmpty(eventArgs.TextContent))
                        {
                            CPDFEditPage page = textEditVisual.RawData.EditPage;
                            eventArgs.EditType = CPDFEditType.EditText;
                            eventArgs.EditAreaCopied = page.CopyEditArea(textEditVisual.RawData.EditArea);
                            if (eventArgs.EditAreaCopied)
                            {
                                List<CPDFCopyEditArea> copyEditAreasList = page.GetCopyEditAreaList();
                                // The copy just made is taken to be the last entry in the page's
                                // copy-area list.
                                CPDFCopyEditArea copyArea = copyEditAreasList[copyEditAreasList.Count - 1];
                                eventArgs.TextContent = copyArea.GetCopyTextAreaContent();
                                eventArgs.CopyArea = copyArea;
                                eventArgs.EditPage = page;
                            }
                        }
                        // Each text item overwrites the clipboard, so with several blocks selected
                        // the clipboard ends up holding the last block's text while
                        // LastPDFEditArgsList keeps all of them. Because that text matches a
                        // stored item, Paste keeps the full list.
                        Clipboard.Clear();
                        Clipboard.SetText(eventArgs.TextContent);
                        Clipboard.Flush();
                        eventArgs.ClientRect = (Rect)textEditVisual.ClientRect;
                        LastPDFEditArgsList.Add(eventArgs);
                    }

                    // Images are listed only when the area copy succeeds. A text item is listed
                    // even without an area copy, carrying only its selected characters.
                    if (item is ImageEditVisual)
                    {
                        ImageEditVisual imageEditVisual = item as ImageEditVisual;
                        CPDFEditPage imagePage = imageEditVisual.RawData.EditPage;
                        eventArgs.ClientRect = (Rect)imageEditVisual.ClientRect;
                        eventArgs.EditAreaCopied = imagePage.CopyEditArea(imageEditVisual.RawData.EditArea);
                        eventArgs.EditType = CPDFEditType.EditImage;
                        if (eventArgs.EditAreaCopied)
                        {
                            List<CPDFCopyEditArea> copyEditAreasList = imagePage.GetCopyEditAreaList();
                            eventArgs.CopyArea = copyEditAreasList[copyEditAreasList.Count - 1];
                            eventArgs.EditPage = imagePage;
                            LastPDFEditArgsList.Add(eventArgs);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            #endregion

        }
        /// <summary>
        /// Removes every selected edit visual and gathers all their undo items into one group, so a
        /// single undo restores the whole deletion.
        /// </summary>
        private void DelPDFEditData()
        {
            UndoHistoryItemGroup itemGroup = new UndoHistoryItemGroup();
            foreach (var item in MultiSelectEditList.ToArray())
            {
                if (item is TextEditVisual)
                {
                    TextEditVisual textEdit = item as TextEditVisual;
                    // RemoveTextBlock runs before AddHistoryChange, so the recorded change
                    // reflects the removal. The caret visual is taken off the canvas afterwards.
                    textEdit.RemoveTextBlock();

                    UndoHistoryItem undoItem = textEdit.AddHistoryChange();
                    if (undoItem != null)
                    {
                        itemGroup.HistoryItemList.Add(undoItem);
                    }

                    RemoveVisual(textEdit.DrawTextCaret);
                }
                if (item is ImageEditVisual)
                {
                    ImageEditVisual imageEdit = item as ImageEditVisual;
                    imageEdit.Delete(itemGroup);

                }
                // After each removal, later items on the same page have EditIndex decreased by
                // one, to follow the page's shifted area indices. Example: selected areas 2 and 5
                // on one page; deleting 2 turns the other into 4 before it is handled.
                foreach (var tempItem in MultiSelectEditList.ToArray().Where(x => x.PageIndex == item.PageIndex))
                {
                    if (tempItem.EditIndex > item.EditIndex)
                    {
                        tempItem.EditIndex--;
                    }
                }
            }
            // An empty group, for example when no undo items were produced, is not pushed to the
            // undo manager.
            if (itemGroup.HistoryItemList.Count > 0)
            {
                this.UndoManager?.AddChange(itemGroup);
            }
        }

        /// <summary>
        /// Returns true and deletes characters only when the single selected visual is a text block
        /// whose ControlPointIndex is 0. The caller then skips whole-block removal. In every other
        /// case it returns false without touching anything.
        /// </summary>
        private bool DelTextEditChar()
        {
            if (MultiSelectEditList != null && MultiSelectEditList.Count == 1)
            {
                if (MultiSelectEditList[0].EditType == CPDFEditType.EditText)
                {
                    TextEditVisual textEdit = MultiSelectEditList[0] as TextEditVisual;
                    if (textEdit != null && textEdit.ControlPointIndex == 0)
                    {
                        textEdit.DeleteChars();
                        textEdit.EndEdit();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the Win32 IMM API to move the composition window to the active text caret. It gets
        /// the default IME window of the calling thread (passing IntPtr.Zero) and that window's
        /// input context.
        /// </summary>
        private void SetIMEPosition()
        {
            if (MultiSelectEditList != null && MultiSelectEditList.Count == 1)
            {
                var focusElement = MultiSelectEditList[0];
                if (focusElement.EditType != CPDFEditType.EditText || focusElement.StatueActive != ActiveStatue.Actived)
                {
                    return;
                }

                IntPtr immWnd = IME.ImmGetDefaultIMEWnd(IntPtr.Zero);
                IntPtr imeContext = IntPtr.Zero;
                if (immWnd != IntPtr.Zero)
                {
                    imeContext = IME.ImmGetContext(immWnd);
                }

                if (imeContext != IntPtr.Zero)
                {
                    TextEditVisual textEdit = focusElement as TextEditVisual;
                    if (textEdit != null && textEdit.DrawTextCaret != null)
                    {
                        Window parentWindow = Window.GetWindow(this);
                        if (parentWindow != null)
                        {
                            // The caret position is translated into the parent window's
                            // coordinates and adjusted for DPI before being passed as a CFS_POINT
                            // position, because the IME works in window pixel coordinates.
                            Point imeWndPoint = this.TranslatePoint(textEdit.DrawTextCaret.CaretPos, parentWindow);
                            imeWndPoint = Helpers.GetDpiRelatedPoint(imeWndPoint);
                            IME.CompositionForm CForm = new IME.CompositionForm();
                            CForm.dwStyle = (int)IME.CompositionFormValue.CFS_POINT;
                            CForm.ptCurrentPos.x = (int)imeWndPoint.X;
                            CForm.ptCurrentPos.y = (int)imeWndPoint.Y;
                            IME.ImmSetCompositionWindow(imeContext, ref CForm);
                        }
                    }

                }
                // Every context obtained from ImmGetContext is released, even when no caret or
                // parent window was found.
                if (imeContext != IntPtr.Zero)
                {
                    IME.ImmReleaseContext(immWnd, imeContext);
                }
            }
        }

        /// <summary>
        /// Moves the caret only for unmodified arrow keys in the single active text block. Arrows
        /// pressed with a modifier such as Shift are left unhandled for other handlers.
        /// </summary>
        private void MoveTextCaret(KeyEventArgs keyArgs)
        {
            if (MultiSelectEditList != null && MultiSelectEditList.Count == 1)
            {
                var focusElement = MultiSelectEditList[0];
                if (focusElement.EditType != CPDFEditType.EditText || focusElement.StatueActive != ActiveStatue.Actived)
                {
                    return;
                }
                if (Keyboard.Modifiers == ModifierKeys.None && focusElement.ControlPointIndex == 0)
                {
                    TextEditVisual textEdit = focusElement as TextEditVisual;
                    if (textEdit != null)
                    {
                        // An existing highlighted selection is cleared and the block is redrawn
                        // before the caret moves, so the old highlight doesn't stay on screen.
                        if (textEdit.SelectTextRects != null && textEdit.SelectTextRects.Count > 0)
                        {
                            textEdit.SelectTextRects.Clear();
                            textEdit.OpenDraw();
                            textEdit.Draw();
                            textEdit.CloseDraw();
                        }
                        textEdit.MoveCaret(keyArgs.Key);
                    }
                    // The key is marked handled once an unmodified arrow reaches the active text
                    // element, even if it isn't a TextEditVisual.
                    keyArgs.Handled = true;
                }
            }
        }

        #endregion
        #endregion Private Functions ..
    }
}
