/*
 * Edits one text block of a PDF page inside a PagesViewer. The visual draws the block's frame for
 * its current state, paints highlight rectangles for selected text, and places a blinking caret.
 * Mouse and keyboard handlers turn view points into edit-area points: subtract the paint offset,
 * divide by zoom, add crop, then scale by 72/96 or InvertScaleFactor. They pass those points to
 * the CPDFEditTextArea, then read back cursor points and selection line rects into CaretPos,
 * CaretHeight and SelectTextRects, which Draw and the caret visual use. Text, delete and style
 * changes end with EndEdit and, where history is produced, go to the viewer's UndoManager as one
 * group. The caret is added to the viewer as a separate visual, tracked through a position
 * notification, and detached again by RemoveCaret.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.PdfViewer;
using System.Text;
using System.Threading;

namespace MiveVo
{
    /// <summary>
    /// Holds the caret and selection state reported by one edit area, the style values shown in the
    /// toolbar event, and the press point that anchors a drag selection. Most public operations
    /// return early when RawData or its EditPage is null.
    /// </summary>
    internal class TextEditVisual : BaseEditVisual
    {
        /// <summary>
        /// Caret visual that is added to and removed from the viewer separately from this visual.
        /// Its CaretPos is in view units: the page caret position times zoom plus the paint offset.
        /// </summary>
        internal CaretVisual DrawTextCaret { get; set; }
        /// <summary>
        /// Selection line rects from the edit area, multiplied by Helpers.ScaleFactor. A non-empty
        /// list means a visible selection exists. In that case Draw hides the caret, DelaySetText
        /// and DeleteChars remove the range instead of one char, and GetSelectText returns text.
        /// </summary>
        internal List<Rect> SelectTextRects { get; set; } = new List<Rect>();
        /// <summary>
        /// Position notification for the caret. Its RawPageLeft and RawPageTop are kept equal to
        /// CaretPos so that the viewer can report the caret's view position back through
        /// NotifyData_NotifyChanged.
        /// </summary>
        private PoistionNotify notifyData = null;
        /// <summary>
        /// Caret top in page units, after the 96/72 scale and the crop subtraction but before zoom
        /// and paint offset are applied.
        /// </summary>
        internal Point CaretPos;
        /// <summary>
        /// Caret height in the same units as CaretPos. It is set to 0 while a selection exists,
        /// which leaves the drawn caret with no height.
        /// </summary>
        internal double CaretHeight;
        /// <summary>
        /// A value of -1 means no notification is registered. BindCaretEvent registers only in that
        /// case, and RemoveCaret deregisters and resets the value to -1.
        /// </summary>
        private int notifyId = -1;
        /// <summary>
        /// View point of the last press. HandleSelectMove uses it as the fixed start of a drag
        /// selection.
        /// </summary>
        private Point lastPressPoint;
        /// <summary>
        /// Anchor in edit-area units, placed at the cursor's left edge and vertical middle.
        /// JumpEditingLoction selects from this anchor to the new cursor when extending a range.
        /// </summary>
        private Point RawStartPos;
        /// <summary>
        /// Set while the caret should be shown. Draw in the Actived state shows the caret only when
        /// this is true.
        /// </summary>
        internal bool isDrawCaret = false;
        /// <summary>
        /// Converts PDF points (72 per inch) to WPF units (96 per inch). For example, a 12 pt
        /// cursor height becomes 16.
        /// </summary>
        private const double pdfScale = 96.0 / 72.0;
        /// <summary>
        /// The fields from here down are the style last read from or written to the edit area.
        /// GetPDFEditEvent copies them into the event sent to the toolbar.
        /// </summary>
        private Color textClickColor = Colors.Transparent;
        private double textClickSize = 0.0;
        private TextAlignType textAlign = TextAlignType.AlignLeft;
        private bool isItalic, isBold = false;
        private string fontName = string.Empty;
        /// <summary>
        /// Passed by ref to every GetTextStyle call, so the edit area overwrites it. 255 is used
        /// only until the first read.
        /// </summary>
        private byte transparency = 255;

        public TextEditVisual()
        {
            // The client rect starts empty, and the caret and notification objects are created
            // once per visual.
            this.ClientRect = new RefRect(Rect.Empty);
            this.DrawTextCaret = new CaretVisual();
            this.notifyData = new PoistionNotify();
            // CaretPos is still (0,0) here, so the notification starts at the page origin with a
            // height of 20 scaled units. Later caret placements overwrite only left and top.
            this.notifyData.RawPageLeft = CaretPos.X * Helpers.ScaleFactor;
            this.notifyData.RawPageTop = CaretPos.Y * Helpers.ScaleFactor;
            this.notifyData.RawWidth = (Helpers.ScaleFactor);
            this.notifyData.RawHeight = 20.0 * Helpers.ScaleFactor;
            this.EditType = CPDFEditType.EditText;
        }

        /// <summary>
        /// Draws according to StatueActive. Only the Actived state can show the caret. In every
        /// other state except ActivedMulti the caret is removed and the selection highlight is
        /// painted over the frame.
        /// </summary>
        public override void Draw()
        {
            switch (this.StatueActive)
            {
                case ActiveStatue.Actived:
                    {
                        this.DrawActive();
                        // DrawSelectText runs first, so the highlight is painted whenever rects
                        // exist. Its true result then hides the caret. Without a selection, the
                        // caret shows only if isDrawCaret is set and ControlPointIndex is not 9.
                        if (this.DrawSelectText() || !isDrawCaret || this.ControlPointIndex == 9)
                        {
                            this.RemoveCaret();
                        }
                        else
                        {
                            this.DrawCaret();
                        }
                    }
                    break;
                case ActiveStatue.ActiveMove:
                    {
                        this.DrawActive();
                        this.DrawMove();
                        this.RemoveCaret();
                        this.DrawSelectText();
                    }
                    break;
                case ActiveStatue.Hover:
                    {
                        this.DrawHover();
                        this.RemoveCaret();
                        this.DrawSelectText();
                    }
                    break;
                case ActiveStatue.NoActive:
                    {
                        this.DrawRaw();
                        this.RemoveCaret();
                        this.DrawSelectText();
                    }
                    break;
                // In multi-selection only the multi frame is drawn; the caret and the highlight
                // are left untouched here.
                case ActiveStatue.ActivedMulti:
                    {
                        this.DrawActiveMulti();
                    }
                    break;
                case ActiveStatue.Move:
                    {
                        this.DrawRaw();
                        this.DrawMove();
                        this.RemoveCaret();
                        this.DrawSelectText();
                    }
                    break;

            }
        }

        /// <summary>
        /// Does not paint anything itself. It attaches the caret visual to the viewer, registers
        /// the notification if needed and starts the blink timer through BindCaretEvent.
        /// </summary>
        private void DrawCaret()
        {
            BindCaretEvent();
        }
        /// <summary>
        /// True after SelectAllTextInvisible: the edit area holds a full char selection, but no
        /// highlight is painted.
        /// </summary>
        internal bool IsInvisibleSelect { get; set; } = false;
        /// <summary>
        /// Paints each selection rect in view units and returns true only when rects exist and are
        /// visible. Any exception is swallowed and yields false, so Draw then decides about the
        /// caret as if there were no selection.
        /// </summary>
        private bool DrawSelectText()
        {
            try
            {
                if (this.SelectTextRects.Count > 0 && !IsInvisibleSelect)
                {
                    foreach (var rect in this.SelectTextRects)
                    {
                        // Each coordinate is multiplied by zoom, moved by the paint offset,
                        // shifted back by crop times zoom, and truncated to int. For example, X
                        // 100, zoom 1.5, PaintOffset.X 20 and CropLeft 10 give 150 + 20 - 15 =
                        // 155.
                        Rect temp = new Rect((int)(rect.X * this.CurrentZoom + this.PaintOffset.X - this.RawData.CropLeft * this.CurrentZoom), (int)(rect.Y * this.CurrentZoom + this.PaintOffset.Y - this.RawData.CropTop * this.CurrentZoom),
                                          (int)(rect.Width * this.CurrentZoom), (int)(rect.Height * this.CurrentZoom));
                        this.DrawDC?.DrawRectangle(CommonDrawData.MoveBrush, null, Helpers.GetDpiUnrelatedRect(temp));
                    }
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Rescales the drawn caret height only when the zoom really changes, then stores the new
        /// zoom. The caret position is not recomputed here; the next placement applies the new
        /// zoom.
        /// </summary>
        public void ArrangeZoom(double CurrentZoom)
        {
            if (this.CurrentZoom != CurrentZoom)
            {
                this.DrawTextCaret.CaretHeight = this.CaretHeight * CurrentZoom;
            }
            this.CurrentZoom = CurrentZoom;
        }
        /// <summary>
        /// Handles a press on the block. The drag offset is reset and the press point stored before
        /// hit testing, so a following HandleSelectMove drags from here and SaveChange sees no move
        /// unless HandleBlockMove runs. Exceptions are swallowed.
        /// </summary>
        public override void HandleBlockPress(Point ClickPoint)
        {
            try
            {
                this.OffsetPos = new Point(0, 0);
                this.lastPressPoint = ClickPoint;
                this.ControlPointIndex = this.ControlPointHitTest(ClickPoint);

                // With ControlPointIndex 0 the selection becomes visible again, and an old char
                // selection is cleared only while the left button is down. Any other index removes
                // the caret.
                if (this.ControlPointIndex == 0)
                {
                    IsInvisibleSelect = false;
                    if (RawData != null && RawData.EditArea != null)
                    {
                        var editTextArea = RawData.EditArea as CPDFEditTextArea;
                        if (editTextArea.SelectLineRects.Count > 0 && Mouse.LeftButton == MouseButtonState.Pressed)
                        {
                            editTextArea.ClearSelectChars();
                        }
                    }
                }
                else
                {
                    this.RemoveCaret();
                }

                // For indexes 1 to 9 the whole text is selected invisibly, so the edit area holds
                // a full selection without a highlight. Index 0 and -1 skip this.
                var arry = new List<int>();
                arry.Add(1);
                arry.Add(2);
                arry.Add(3);
                arry.Add(4);
                arry.Add(5);
                arry.Add(6);
                arry.Add(7);
                arry.Add(8);
                arry.Add(9);
                if (arry.Contains(ControlPointIndex))
                {
                    SelectAllTextInvisible();
                }
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Places the caret at a click. The edit area selects the char at the converted point and
        /// reports the cursor's two end points. Caret position and height are built from those
        /// points, and the style at the cursor is cached for the toolbar event. Exceptions are
        /// swallowed.
        /// </summary>
        internal void EnterTextBlock(Point clickPoint, bool isPagePoint = false)
        {
            try
            {
                if (this.RawData != null && this.RawData.EditPage != null)
                {
                    // Set before any edit-area call, so the caret is meant to show even if a later
                    // step throws.
                    this.isDrawCaret = true;

                    CPDFEditPage editPage = this.RawData.EditPage;
                    Point editStartPoint = clickPoint;
                    if (!isPagePoint)
                    {
                        // A view point is converted to edit-area units. For example, DPI point X
                        // 220, offset 20, zoom 2 and crop 10 give (220 - 20) / 2 + 10 = 110, which
                        // is then scaled by InvertScaleFactor. When isPagePoint is set, the point
                        // is used as given.
                        Point DpiPoint = Helpers.GetDpiRelatedPoint(clickPoint);

                        editStartPoint = new Point(((DpiPoint.X - PaintOffset.X) / CurrentZoom + RawData.CropLeft) * Helpers.InvertScaleFactor,
                                                   ((DpiPoint.Y - PaintOffset.Y) / CurrentZoom + RawData.CropTop) * Helpers.InvertScaleFactor);
                    }

                    double charHeight = 0.0;

                    var editArea = (this.RawData.EditArea as CPDFEditTextArea);

                    var topPoint = new Point(0, 0);
                    var bottomPoint = new Point(0, 0);
                    // The char at the point must be selected before the cursor points are read,
                    // because the cursor points come from that placement.
                    editArea.SelectCharItemAtPos(editStartPoint);
                    editArea.GetTextCursorPoints(ref topPoint, ref bottomPoint);
                    charHeight = (topPoint - bottomPoint).Length;

                    // The Rect built from the two points normalizes their order, so Left and Top
                    // are the minimums whichever point is higher. The range anchor sits at the
                    // cursor's vertical middle.
                    var cursorRect = new Rect(topPoint, bottomPoint);

                    topPoint = new Point(cursorRect.Left, cursorRect.Top);

                    RawStartPos = new Point(cursorRect.Left, (cursorRect.Top + cursorRect.Bottom) / 2);

                    float fontSize = 0.0f;
                    Byte[] color = new Byte[3];
                    fontName = editArea.GetCharsFontName();

                    // The shared static font list is filled from the edit area only while it is
                    // empty; later calls reuse it.
                    if (SystemFontNameList == null || SystemFontNameList.Count == 0)
                    {
                        foreach (var name in editArea.GetFontList())
                        {
                            SystemFontNameList.Add(name);
                        }
                    }

                    this.textAlign = editArea.GetTextSectionAlign();

                    // GetTextStyle fills the local size and color and writes the transparency,
                    // bold and italic fields directly through ref.
                    editArea.GetTextStyle(ref fontSize, ref color, ref transparency, ref isBold, ref isItalic);

                    this.textClickSize = fontSize;
                    this.textClickColor = Color.FromRgb(color[0], color[1], color[2]);
                    // With a visible selection, bold and italic come from the selected chars and
                    // override GetTextStyle. Without one, the edit area's char selection is
                    // cleared so that the caret, not a range, is active.
                    if (this.SelectTextRects.Count > 0)
                    {
                        this.isItalic = editArea.IsCharsFontItalic();
                        this.isBold = editArea.IsCharsFontBold();
                    }
                    else
                    {
                        editArea.ClearSelectChars();
                    }

                    // A zero-length cursor falls back to the font size as the caret height.
                    charHeight = charHeight == 0.0 ? fontSize : charHeight;
                    this.textClickColor = Color.FromRgb(color[0], color[1], color[2]);

                    // The cursor top in edit-area units is multiplied by 96/72, and the crop,
                    // converted to DPI-unrelated units, is subtracted. This gives the page
                    // position stored in CaretPos; zoom and offset are applied only for the drawn
                    // caret.
                    this.CaretPos = new Point(topPoint.X * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropLeft),
                                              topPoint.Y * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                    this.notifyData.RawPageLeft = this.CaretPos.X;
                    this.notifyData.RawPageTop = this.CaretPos.Y;

                    this.CaretHeight = charHeight * pdfScale;

                    // A visible selection hides the caret by giving it zero height.
                    if (this.SelectTextRects != null && SelectTextRects.Count > 0)
                    {
                        this.CaretHeight = 0;
                    }

                    this.DrawTextCaret.CaretHeight = this.CaretHeight * this.CurrentZoom;
                    // Rotation is multiplied by 90 to give the caret angle in degrees, for example
                    // 1 becomes 90. Without page data the angle is 0.
                    this.DrawTextCaret.Angle = RawData != null && RawData.PageCore != null ? RawData.PageCore.Rotation * 90 : 0;
                    this.DrawTextCaret.CaretPos = new Point(this.CaretPos.X * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.X),
                                                            this.CaretPos.Y * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.Y));
                    // Draw(false) is paired with StartTimer when the caret is shown; Draw(true) is
                    // paired with StopTimer where it is hidden.
                    this.DrawTextCaret.Draw(false);
                    this.DrawTextCaret.StartTimer();
                }
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Refreshes the cached style fields from the edit area without moving the caret or
        /// repainting. Bold and italic are read again from the char-level queries after
        /// GetTextStyle, so those queries win. Exceptions are swallowed.
        /// </summary>
        internal void GetTextAreaInfo()
        {
            try
            {
                if (RawData != null && RawData.EditPage != null)
                {
                    float fontSize = 0.0f;
                    Byte[] color = new Byte[3];
                    var editArea = (this.RawData.EditArea as CPDFEditTextArea);

                    editArea.GetTextStyle(ref fontSize, ref color, ref transparency, ref isBold, ref isItalic);
                    fontName = editArea.GetCharsFontName();
                    if (SystemFontNameList == null || SystemFontNameList.Count == 0)
                    {
                        foreach (var name in editArea.GetFontList())
                        {
                            SystemFontNameList.Add(name);
                        }
                    }
                    this.textClickColor = Color.FromRgb(color[0], color[1], color[2]);
                    this.textAlign = editArea.GetTextSectionAlign();

                    this.textClickSize = fontSize;
                    this.isItalic = editArea.IsCharsFontItalic();
                    this.isBold = editArea.IsCharsFontBold();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Viewer callback for the registered notification. When the caret's position is not
        /// visible, blinking stops and the caret is hidden. Otherwise the caret moves to the
        /// reported view position and blinks again. Caret height is not changed here.
        /// </summary>
        private void NotifyData_NotifyChanged(object sender, PoistionNotifyEventArgs e)
        {
            if (!e.IsVisible)
            {
                this.DrawTextCaret.StopTimer();
                this.DrawTextCaret.Draw(true);
            }
            else
            {
                this.DrawTextCaret.Angle = RawData != null && RawData.PageCore != null ? RawData.PageCore.Rotation * 90 : 0;
                this.DrawTextCaret.CaretPos = new Point(e.ViewLeft, e.ViewTop);

                this.DrawTextCaret.StartTimer();
                this.DrawTextCaret.Draw(false);
            }
        }

        /// <summary>
        /// Only stores the drag offset, converted to DPI-related units. SaveChange or
        /// SaveMultiMovedChange applies it later.
        /// </summary>
        public override void HandleBlockMove(Point newOffset)
        {
            this.OffsetPos = Helpers.GetDpiRelatedPoint(newOffset);
        }

        /// <summary>
        /// Drag selection. The current point is clamped into the page's painted rect. The press
        /// point and current point are both converted to edit-area units, and the edit area selects
        /// the chars between them. The old char selection is cleared first, so each move replaces
        /// the range rather than extending it.
        /// </summary>
        public override void HandleSelectMove(Point currentPoint)
        {
            if (this.RawData != null && this.RawData.EditPage != null)
            {
                IsInvisibleSelect = false;
                Rect pageClientRect = new Rect(this.PaintRect.Left, this.PaintRect.Top, this.PaintRect.Width, this.PaintRect.Height);
                pageClientRect = Helpers.GetDpiUnrelatedRect(pageClientRect);

                // Clamping keeps the end point on the page, so dragging past an edge still selects
                // up to that edge.
                if (currentPoint.X > pageClientRect.Right)
                {
                    currentPoint.X = pageClientRect.Right;
                }
                if (currentPoint.X < pageClientRect.Left)
                {
                    currentPoint.X = pageClientRect.Left;
                }
                if (currentPoint.Y > pageClientRect.Bottom)
                {
                    currentPoint.Y = pageClientRect.Bottom;
                }
                if (currentPoint.Y < pageClientRect.Top)
                {
                    currentPoint.Y = pageClientRect.Top;
                }

                // For example, press X 300, offset 60, zoom 2 and crop 0 give (300 - 60) / 2 =
                // 120, and 120 × 72/96 = 90.
                Point startPoint = new Point(
                    ((this.lastPressPoint.X - Helpers.GetDpiUnrelatedNum(this.PaintOffset.X)) / this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.RawData.CropLeft)) * 72.0 / 96.0,
                    ((this.lastPressPoint.Y - Helpers.GetDpiUnrelatedNum(this.PaintOffset.Y)) / this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.RawData.CropTop)) * 72.0 / 96.0);

                Point endPoint = new Point(
                    ((currentPoint.X - Helpers.GetDpiUnrelatedNum(this.PaintOffset.X)) / this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.RawData.CropLeft))* 72.0/96.0,
                    ((currentPoint.Y - Helpers.GetDpiUnrelatedNum(this.PaintOffset.Y)) / this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.RawData.CropTop))*72.0/96.0);


                var editTextArea = (this.RawData.EditArea as CPDFEditTextArea);
                editTextArea.ClearSelectChars();
                editTextArea.GetSelectChars(startPoint, endPoint);

                // A zero caret height hides the caret while a range is being dragged.
                this.CaretHeight = 0.0;

                this.SelectTextRects.Clear();

                foreach (var textRect in editTextArea.SelectLineRects)
                {
                    this.SelectTextRects.Add(new Rect(textRect.X * Helpers.ScaleFactor,
                                                      textRect.Y * Helpers.ScaleFactor,
                                                      textRect.Width * Helpers.ScaleFactor,
                                                      textRect.Height * Helpers.ScaleFactor));
                }

                // Repaints this visual. In the Actived state Draw sees the new rects and hides the
                // caret.
                this.OpenDraw();
                this.Draw();
                this.CloseDraw();
            };
        }
        /// <summary>
        /// Selects the word at a clicked point, or the whole section when isWord is false. It uses
        /// the same clamping and conversion as HandleSelectMove. The click point becomes
        /// RawStartPos, so a later range extension starts here.
        /// </summary>
        public void HandleTextSelectClick(Point clickPoint, bool isWord = true)
        {
            if (this.RawData != null && this.RawData.EditPage != null)
            {
                IsInvisibleSelect = false;
                Rect pageClientRect = new Rect(this.PaintRect.Left, this.PaintRect.Top, this.PaintRect.Width, this.PaintRect.Height);
                pageClientRect = Helpers.GetDpiUnrelatedRect(pageClientRect);

                if (clickPoint.X > pageClientRect.Right)
                {
                    clickPoint.X = pageClientRect.Right;
                }
                if (clickPoint.X < pageClientRect.Left)
                {
                    clickPoint.X = pageClientRect.Left;
                }
                if (clickPoint.Y > pageClientRect.Bottom)
                {
                    clickPoint.Y = pageClientRect.Bottom;
                }
                if (clickPoint.Y < pageClientRect.Top)
                {
                    clickPoint.Y = pageClientRect.Top;
                }

                Point startPoint = new Point(
                    ((clickPoint.X - Helpers.GetDpiUnrelatedNum(this.PaintOffset.X)) / this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.RawData.CropLeft)) * 72.0 / 96.0,
                    ((clickPoint.Y - Helpers.GetDpiUnrelatedNum(this.PaintOffset.Y)) / this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.RawData.CropTop)) * 72.0 / 96.0);

                this.CaretHeight = 0.0;

                this.RawStartPos = startPoint;

                CPDFEditTextArea editTextArea = (this.RawData.EditArea as CPDFEditTextArea);
                editTextArea.ClearSelectChars();

                this.SelectTextRects.Clear();
                if (isWord)
                {
                    // A word gives a single rect; a section below can give one rect per line.
                    Rect wordRect = editTextArea.GetRectForWordAtPos(startPoint);
                    this.SelectTextRects.Add(new Rect(wordRect.X * Helpers.ScaleFactor,
                                                      wordRect.Y * Helpers.ScaleFactor,
                                                      wordRect.Width * Helpers.ScaleFactor,
                                                      wordRect.Height * Helpers.ScaleFactor));
                }
                else
                {
                    // GetSectionAtPos fills SelectLineRects, which are read right after.
                    editTextArea.GetSectionAtPos(startPoint);
                    foreach (var textRect in editTextArea.SelectLineRects)
                    {
                        this.SelectTextRects.Add(new Rect(textRect.X * Helpers.ScaleFactor,
                                                          textRect.Y * Helpers.ScaleFactor,
                                                          textRect.Width * Helpers.ScaleFactor,
                                                          textRect.Height * Helpers.ScaleFactor));
                    }
                }

                // Style is read and the toolbar event raised only when something was selected and
                // the parent is a PagesViewer. The repaint depends only on a selection existing.
                if (this.SelectTextRects.Count > 0)
                {

                    PagesViewer pageViewer = this.VisualParent as PagesViewer;
                    if (pageViewer != null)
                    {
                        float fontSize = 0.0f;
                        Byte[] color = new Byte[3];

                        editTextArea.GetTextStyle(ref fontSize, ref color, ref transparency, ref isBold, ref isItalic);
                        this.textClickSize = fontSize;
                        this.textClickColor = Color.FromRgb(color[0], color[1], color[2]);
                        this.isItalic = editTextArea.IsCharsFontItalic();
                        this.isBold = editTextArea.IsCharsFontBold();
                        fontName = editTextArea.GetCharsFontName();
                        this.textAlign = editTextArea.GetTextSectionAlign();

                        if (SystemFontNameList == null || SystemFontNameList.Count == 0)
                        {
                            foreach (var name in editTextArea.GetFontList())
                            {
                                SystemFontNameList.Add(name);
                            }
                        }

                        pageViewer.InvokePDFEditActiveHandler(this.GetPDFEditEvent());
                    }

                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }
        /// <summary>
        /// Commits a block move when the drag offset is more than 1 on either axis; smaller offsets
        /// count as a click and change nothing. The caret is stopped, the frame is converted to
        /// edit-area units and set, and the visual is repainted and re-added to the viewer. The
        /// offset is reset only when the threshold was passed.
        /// </summary>
        public override bool SaveChange(double currentZoom)
        {
            bool ret = false;

            if (Math.Abs(this.OffsetPos.X) > 1.0 || Math.Abs(this.OffsetPos.Y) > 1.0)
            {
                isDrawCaret = false;
                this.DrawTextCaret?.StopTimer();
                PagesViewer pageViewer = this.VisualParent as PagesViewer;
                if (this.RawData != null && this.RawData.EditPage != null && pageViewer != null)
                {
                    this.CalcVisualBound();
                    // The pen thickness is removed on each side before converting. For example,
                    // Left 120, offset 20, thickness 1 and zoom 2 give (120 - 20 + 1) / 2 = 50.5,
                    // plus crop, times InvertScaleFactor. A bound width of 202 gives (202 - 2) / 2
                    // = 100 before scaling.
                    Rect editRect = new Rect(((this.Left - this.PaintOffset.Left + CommonDrawData.ActivePen.Thickness) / pageViewer.ZoomFactor + this.RawData.CropLeft) * Helpers.InvertScaleFactor,
                                             ((this.Up - this.PaintOffset.Top + CommonDrawData.ActivePen.Thickness) / pageViewer.ZoomFactor + this.RawData.CropTop) * Helpers.InvertScaleFactor,
                                             (this.Right - this.Left - 2.0 * CommonDrawData.ActivePen.Thickness) / pageViewer.ZoomFactor * Helpers.InvertScaleFactor,
                                             (this.Down - this.Up - 2.0 * CommonDrawData.ActivePen.Thickness) / pageViewer.ZoomFactor * Helpers.InvertScaleFactor);

                    CPDFEditTextArea editSectionTextArea = this.RawData.EditArea as CPDFEditTextArea;

                    editSectionTextArea.SetFrame(editRect);

                    this.EndEdit();

                    this.PaintFrame(editSectionTextArea);

                    ret = true;

                    // Removing and re-adding the visual refreshes it in the viewer after the frame
                    // has changed.
                    pageViewer.RemoveVisual(this);
                    pageViewer.AddVisual(this);
                }

                this.OffsetPos = new Point(0, 0);
            }
            return ret;
        }
        /// <summary>
        /// Moves one member of a multi-selection. It uses the same threshold and pen handling as
        /// SaveChange, but divides by the passed currentZoom and converts through
        /// Helpers.GetRawRect. maxRect returns the union of the old and new frames for the caller
        /// to refresh. The offset is reset even when nothing is saved.
        /// </summary>
        public override bool SaveMultiMovedChange(double currentZoom, out Rect maxRect)
        {
            bool ret = false;
            maxRect = Rect.Empty;
            if (Math.Abs(this.OffsetPos.X) > 1.0 || Math.Abs(this.OffsetPos.Y) > 1.0)
            {
                isDrawCaret = false;
                this.DrawTextCaret?.StopTimer();
                PagesViewer pageViewer = VisualParent as PagesViewer;
                if (pageViewer!=null&&RawData!=null && RawData.EditArea != null)
                {
                    this.CalcVisualBound();
                    var editSectionTextArea = RawData.EditArea as CPDFEditTextArea;
                    Rect clientRect = new Rect(this.Left - this.PaintOffset.Left + CommonDrawData.ActivePen.Thickness,
                                               this.Up - this.PaintOffset.Top + CommonDrawData.ActivePen.Thickness,
                                               this.Right - this.Left - 2.0 * CommonDrawData.ActivePen.Thickness,
                                               this.Down - this.Up - 2.0 * CommonDrawData.ActivePen.Thickness);
                    Rect RawRect = Helpers.GetRawRect(new Rect(clientRect.Left / currentZoom + RawData.CropLeft,
                                                               clientRect.Top / currentZoom + RawData.CropTop,
                                                               clientRect.Width / currentZoom,
                                                               clientRect.Height / currentZoom));
                    // The old frame is read before SetFrame so that the union covers both
                    // positions.
                    var editRect = editSectionTextArea.GetFrame();
                    editSectionTextArea.SetFrame(RawRect); 

                    EndEdit();
                    UpdatePaintClient();
                    pageViewer.RemoveVisual(this);
                    pageViewer.AddVisual(this);
                    maxRect = editRect;
                    maxRect.Union(RawRect);
                    ret= true;
                }
            }
            this.OffsetPos = new Point(0, 0);

            return ret;
        }

        /// <summary>
        /// Applies typed content at the caret. A backspace string deletes the selection or the char
        /// before the caret; other content first replaces any selection and is then inserted. Each
        /// edit step is recorded with AddHistoryChange into one group, so a single undo reverts
        /// both the replace and the insert.
        /// </summary>
        private void DelaySetText(string content)
        {
            // Empty content does nothing and records no history.
            if (content == string.Empty || this.RawData == null || this.RawData.EditPage == null)
            {
                return;
            }

            Point topPoint = new Point(0d, 0d);
            Point bottomPoint = new Point(0d, 0d);
            var editTextArea = (this.RawData.EditArea as CPDFEditTextArea);

            UndoHistoryItemGroup historyGroup = new UndoHistoryItemGroup();

            if (content == "\b")
            {
                if (this.SelectTextRects.Count > 0)
                {
                    editTextArea.DeleteChars();

                    var history = AddHistoryChange();
                    if (history != null && historyGroup != null)
                        historyGroup.HistoryItemList.Add(history);

                    this.SelectTextRects.Clear();
                }
                else
                {
                    editTextArea.BackSpaceChar();

                    var history = AddHistoryChange();
                    if (history != null && historyGroup != null)
                        historyGroup.HistoryItemList.Add(history);
                }

                // The page edit is ended after the change and before the cursor is read back.
                EndEdit();
            }
            else
            {
                if (this.SelectTextRects.Count > 0)
                {
                    editTextArea.DeleteChars();
                    this.SelectTextRects.Clear();

                    var history = AddHistoryChange();
                    if (history != null && historyGroup != null)
                        historyGroup.HistoryItemList.Add(history);
                }
                editTextArea.InsertText(content);

                var history0 = AddHistoryChange();
                if (history0 != null && historyGroup != null)
                    historyGroup.HistoryItemList.Add(history0);

                EndEdit();
            }
            // A leftover char selection is cleared so that the cursor query below reports a caret,
            // not a range.
            if (editTextArea.SelectLineRects.Count > 0)
            {
                editTextArea.ClearSelectChars();
            }


            // The caret is rebuilt from the edit area's cursor with the same 96/72 and crop
            // conversion as EnterTextBlock, and the notification is kept in step with it.
            editTextArea.GetTextCursorPoints(ref topPoint, ref bottomPoint);
            double charHeight = (topPoint - bottomPoint).Length;
            var cursorRect = new Rect(topPoint, bottomPoint);

            topPoint = new Point(cursorRect.Left, cursorRect.Top);
            RawStartPos = new Point(cursorRect.Left, (cursorRect.Top + cursorRect.Bottom) / 2);
            this.CaretHeight = charHeight * pdfScale;

            this.DrawTextCaret.CaretHeight = this.CaretHeight * this.CurrentZoom;
            this.CaretPos = new Point(topPoint.X * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropLeft),
                                      topPoint.Y * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropTop));
            this.notifyData.RawPageLeft = this.CaretPos.X;
            this.notifyData.RawPageTop = this.CaretPos.Y;

            this.PaintFrame(editTextArea);

            this.DrawTextCaret.Angle = RawData != null && RawData.PageCore != null ? RawData.PageCore.Rotation * 90 : 0;
            this.DrawTextCaret.CaretPos = new Point(this.CaretPos.X * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.PaintOffset.X),
                                                    this.CaretPos.Y * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(this.PaintOffset.Y));
            this.isDrawCaret = true;
            this.DrawTextCaret.Draw(false);
            this.DrawTextCaret.StartTimer();

            PagesViewer pageViewer = this.VisualParent as PagesViewer;

            // Key.Down makes ScrollToCaret page forward only when the caret's bottom falls below
            // the viewport.
            this.ScrollToCaret(pageViewer, Key.Down);

            // The group reaches the undo manager only when at least one step produced history and
            // the parent is a PagesViewer.
            if (historyGroup != null && historyGroup.HistoryItemList.Count > 0)
            {
                pageViewer?.UndoManager.AddChange(historyGroup);
            }
        }

        /// <summary>
        /// Countdown shared between SetText and DelayThread. Each delayed keystroke adds one, so
        /// continued typing keeps the worker waiting.
        /// </summary>
        int DelayCount = 0;
        /// <summary>
        /// Collects delayed keystrokes. When it is null or empty, SetText starts a new worker.
        /// </summary>
        StringBuilder DelayTextBuilder { get; set; }

        /// <summary>
        /// Background loop that counts DelayCount down, sleeping 10 ms on the last tick and 1 ms on
        /// the others. It then switches to the dispatcher, takes and clears the buffered text, and
        /// applies it in one DelaySetText call. For example, three keys at once: counts 3 and 2
        /// sleep 1 ms each, count 1 sleeps 10 ms, then "abc" is inserted together.
        /// </summary>
        private void DelayThread()
        {
            while (DelayCount > 0)
            {
                if (DelayCount == 1)
                {
                    Thread.Sleep(10);
                }
                else
                {
                    Thread.Sleep(1);
                }
                Interlocked.Decrement(ref DelayCount);
            }

            if (DelayTextBuilder != null && DelayTextBuilder.Length > 0)
            {
                // DelaySetText touches the caret and the viewer, so it runs through the dispatcher
                // rather than on this worker.
                this.Dispatcher.Invoke(() =>
                {
                    string delayText = this.DelayTextBuilder.ToString();
                    this.DelayTextBuilder.Clear();
                    this.DelaySetText(delayText);
                }
                );
            }
        }
        /// <summary>
        /// Entry point for typed input. A backspace while no caret is shown acts on the whole
        /// block: with ControlPointIndex not 0 the text area is removed and the viewer is told
        /// nothing is active; with index 0 the char or selection is deleted. Other input is applied
        /// now or, with isDelay, buffered for DelayThread.
        /// </summary>
        public void SetText(string content, bool isDelay = false)
        {
            // If the parent is not a PagesViewer, this branch does nothing and the backspace is
            // not applied as text.
            if (content == "\b" && !isDrawCaret)
            {
                PagesViewer pageViewer = this.VisualParent as PagesViewer;
                if (pageViewer != null)
                {
                    if (ControlPointIndex != 0)
                    {
                        // The area is removed from the page first, then the caret visual is taken
                        // off the viewer, the cached view rect is cleared and a repaint is
                        // requested.
                        this.RemoveTextBlock();
                        pageViewer.RemoveVisual(this.DrawTextCaret);
                        pageViewer.LastViewRect = Rect.Empty;
                        pageViewer.InvalidateVisual();
                        pageViewer.InvokePDFEditActiveHandler(null);
                    }
                    else
                    {
                        this.DeleteChars();
                        this.EndEdit();
                    }
                    return;
                }
            }
            else
            {
                if (isDelay)
                {
                    Interlocked.Increment(ref DelayCount);

                    // Only the keystroke that finds the buffer empty starts a worker; later ones
                    // just append while it counts down.
                    if (DelayTextBuilder == null || DelayTextBuilder.Length == 0)
                    {
                        DelayTextBuilder = new StringBuilder();
                        DelayTextBuilder.Append(content);
                        System.Threading.Tasks.Task.Factory.StartNew(this.DelayThread);
                    }
                    else
                    {
                        DelayTextBuilder.Append(content);
                    }
                }
                else
                {
                    DelaySetText(content);
                }
            }
        }

        /// <summary>
        /// Returns the edit area's selected text only while visible rects exist. An invisible full
        /// selection therefore returns an empty string.
        /// </summary>
        public string GetSelectText()
        {
            if (SelectTextRects != null && SelectTextRects.Count > 0 && this.RawData != null && this.RawData.EditPage != null)
            {
                CPDFEditPage editPage = this.RawData.EditPage;

                var editArea = (this.RawData.EditArea as CPDFEditTextArea);
                return editArea.SelectText;
            }
            return string.Empty;
        }

        /// <summary>
        /// Selects all chars and shows them. The repaint is skipped when the edit area returns no
        /// line rects.
        /// </summary>
        public void SelectAllText()
        {
            if (this.RawData != null && this.RawData.EditPage != null)
            {
                IsInvisibleSelect = false;
                CPDFEditPage editPage = this.RawData.EditPage;
                var editArea = (this.RawData.EditArea as CPDFEditTextArea);
                editArea.SelectAllChars();
                this.SelectTextRects.Clear();
                foreach (var textRect in editArea.SelectLineRects)
                {
                    this.SelectTextRects.Add(new Rect(textRect.X * Helpers.ScaleFactor,
                                                      textRect.Y * Helpers.ScaleFactor,
                                                      textRect.Width * Helpers.ScaleFactor,
                                                      textRect.Height * Helpers.ScaleFactor));
                }

                if (this.SelectTextRects.Count > 0)
                {
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }

        /// <summary>
        /// Selects all chars in the edit area but keeps SelectTextRects empty and IsInvisibleSelect
        /// set. Style changes then cover the whole block without a visible range. It repaints only
        /// if rects were shown before, to erase them.
        /// </summary>
        internal void SelectAllTextInvisible()
        {
            if (this.RawData != null && this.RawData.EditPage != null)
            {
                IsInvisibleSelect = true;
                CPDFEditPage editPage = this.RawData.EditPage;
                var editArea = (this.RawData.EditArea as CPDFEditTextArea);
                editArea.SelectAllChars();
                var count = this.SelectTextRects.Count;
                this.SelectTextRects.Clear();
                if (count>0)
                {
                    this.OpenDraw();
                    this.Draw();
                    this.CloseDraw();
                }
            }
        }
        /// <summary>
        /// Moves the cursor one place for the four arrow keys; any other key leaves the cursor
        /// where it is but still refreshes the caret. If either coordinate of the reported cursor
        /// top is -1, nothing else happens. Otherwise the caret, anchor and cached style are
        /// updated, the toolbar event is raised and the view scrolls for Up or Down.
        /// </summary>
        public void MoveCaret(Key pressKey)
        {
            if (this.RawData == null || this.RawData.EditPage == null)
            {
                return;
            }

            CPDFEditPage editPage = this.RawData.EditPage;

            Point topPoint = new Point(0d, 0d);
            Point bottomPoint = new Point(0d, 0d);

            var editTextArea = (this.RawData.EditArea as CPDFEditTextArea);

            switch (pressKey)
            {
                case Key.Up:
                    editTextArea.GetUpCharPlace();
                    break;
                case Key.Down:
                    editTextArea.GetDownCharPlace();
                    break;
                case Key.Left:
                    editTextArea.GetPrevCharPlace();
                    break;
                case Key.Right:
                    editTextArea.GetNextCharPlace();
                    break;
            }

            editTextArea.GetTextCursorPoints(ref topPoint, ref bottomPoint);

            if (topPoint.X != -1 && topPoint.Y != -1)
            {
                double charHeight = (topPoint - bottomPoint).Length;
                var cursorRect = new Rect(topPoint, bottomPoint);

                topPoint = new Point(cursorRect.Left, cursorRect.Top);
                RawStartPos = new Point(cursorRect.Left, (cursorRect.Top + cursorRect.Bottom) / 2);

                this.CaretHeight = charHeight * pdfScale;

                // This converts to page units only; SetCaretPos then applies zoom and paint
                // offset.
                topPoint = new Point(topPoint.X * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropLeft),
                                      topPoint.Y * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropTop));

                // CaretHeight was set just above, which SetCaretPos needs because it scales the
                // current height.
                this.SetCaretPos(topPoint, null);

                PagesViewer pageViewer = this.VisualParent as PagesViewer;
                if (pageViewer != null)
                {
                    float fontSize = 0.0f;
                    Byte[] color = new Byte[3];

                    editTextArea.GetTextStyle(ref fontSize, ref color, ref transparency, ref isBold, ref isItalic);
                    this.textClickSize = fontSize;
                    this.textClickColor = Color.FromRgb(color[0], color[1], color[2]);
                    fontName = editTextArea.GetCharsFontName();

                    if (SystemFontNameList == null || SystemFontNameList.Count == 0)
                    {
                        foreach (var name in editTextArea.GetFontList())
                        {
                            SystemFontNameList.Add(name);
                        }
                    }

                    pageViewer.InvokePDFEditActiveHandler(this.GetPDFEditEvent());

                    this.ScrollToCaret(pageViewer, pressKey);
                }
            }
        }
        /// <summary>
        /// Deletes the visible selection, or a single char through DeleteChar when there is none.
        /// It then rebuilds the caret from the cursor points, repaints the frame and shows the
        /// caret. It records no undo history and does not call EndEdit itself; SetText calls
        /// EndEdit right after it.
        /// </summary>
        public void DeleteChars()
        {
            if (this.RawData != null && this.RawData.EditPage != null)
            {
                CPDFEditTextArea editTextArea = this.RawData.EditArea as CPDFEditTextArea;

                if (this.SelectTextRects.Count > 0)
                {
                    editTextArea.DeleteChars();
                    this.SelectTextRects.Clear();
                }
                else
                {
                    editTextArea.DeleteChar();
                    this.SelectTextRects.Clear();
                }

                // A leftover char selection is cleared so the cursor query reports a caret
                // position.
                if (editTextArea.SelectLineRects.Count > 0)
                {
                    editTextArea.ClearSelectChars();
                }


                Point topPoint = new Point(0d, 0d);
                Point bottomPoint = new Point(0d, 0d);


                editTextArea.GetTextCursorPoints(ref topPoint, ref bottomPoint);

                double charHeight = (topPoint - bottomPoint).Length;
                var cursorRect = new Rect(topPoint, bottomPoint);

                topPoint = new Point(cursorRect.Left, cursorRect.Top);
                RawStartPos = new Point(cursorRect.Left, (cursorRect.Top + cursorRect.Bottom) / 2);
                this.CaretHeight = charHeight * pdfScale;


                this.CaretPos = new Point(topPoint.X * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropLeft),
                                          topPoint.Y * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                this.notifyData.RawPageLeft = this.CaretPos.X;
                this.notifyData.RawPageTop = this.CaretPos.Y;

                this.PaintFrame(editTextArea);


                this.DrawTextCaret.Angle = RawData != null && RawData.PageCore != null ? RawData.PageCore.Rotation * 90 : 0;
                this.DrawTextCaret.CaretPos = new Point(this.CaretPos.X * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.X),
                                                        this.CaretPos.Y * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.Y));
                this.isDrawCaret = true;
                this.DrawTextCaret.Draw(false);
                this.DrawTextCaret.StartTimer();
            }
        }
        /// <summary>
        /// Takes a caret position in page units, stores it in CaretPos and the notification, and
        /// draws the caret at position times zoom plus paint offset using the current CaretHeight.
        /// For example, X 50, zoom 2 and offset 30 give 130. The caret is then bound to pageViewer,
        /// or to the visual parent when pageViewer is null.
        /// </summary>
        public void SetCaretPos(Point cursorPos, PagesViewer pageViewer)
        {
            if (this.DrawTextCaret != null)
            {
                this.CaretPos = cursorPos;

                this.isDrawCaret = true;

                this.notifyData.RawPageLeft = this.CaretPos.X;
                this.notifyData.RawPageTop = this.CaretPos.Y;

                this.DrawTextCaret.CaretHeight = this.CaretHeight * this.CurrentZoom;
                this.DrawTextCaret.Angle = RawData != null && RawData.PageCore != null ? RawData.PageCore.Rotation * 90 : 0;
                this.DrawTextCaret.CaretPos = new Point(this.CaretPos.X * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.X),
                                                        this.CaretPos.Y * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.Y));
                this.DrawTextCaret.Draw(false);
                this.DrawTextCaret.StartTimer();
            }
            this.BindCaretEvent(pageViewer);
        }
        /// <summary>
        /// Ends the page-level edit session. The text, style and frame operations here call it
        /// after each change and before repainting.
        /// </summary>
        public void EndEdit()
        {
            if (this.RawData != null && this.RawData.EditPage != null)
            {
                this.RawData.EditPage.EndEdit();
            }
        }

        /// <summary>
        /// Hides the caret, stops its timer and clears isDrawCaret. With a PagesViewer parent, it
        /// also removes the caret visual and the notification and resets notifyId, so the next
        /// BindCaretEvent registers again. Without such a parent, the registration and notifyId are
        /// left as they are.
        /// </summary>
        public override void RemoveCaret()
        {
            if (this.DrawTextCaret != null)
            {
                this.DrawTextCaret.Draw(true);
                this.DrawTextCaret.StopTimer();
                isDrawCaret = false;
                PagesViewer pageViewer = this.VisualParent as PagesViewer;
                if (pageViewer != null)
                {
                    pageViewer.RemoveVisual(this.DrawTextCaret);
                    pageViewer.DelPositionNotify(this.notifyId);

                    notifyId = -1;
                }
            }
        }
        /// <summary>
        /// Removes the caret before ending the edit session.
        /// </summary>
        public void RemoveClean()
        {
            this.RemoveCaret();
            this.EndEdit();
        }
        /// <summary>
        /// Builds the toolbar event from the cached fields, with the font size rounded to two
        /// decimals (11.996 becomes 12). ChangedAttribList is cleared so the event reports the
        /// current state, not changes. UpdateByEventArgs later reads that list to decide which
        /// attributes to apply.
        /// </summary>
        public override PDFEditEvent GetPDFEditEvent()
        {
            PDFEditEvent editEvent = new PDFEditEvent
            {
                EditVisual = this,
                EditType = CPDFEditType.EditText,
                FontSize = Math.Round(this.textClickSize, 2),
                FontColor = this.textClickColor,
                TextAlign = this.textAlign,
                FontName = this.fontName,
                IsBold = this.isBold,
                IsItalic = this.isItalic,
                SystemFontNameList = TextEditVisual.SystemFontNameList,
                Transparency=this.transparency
            };
            editEvent.ChangedAttribList.Clear();
            return editEvent;
        }
        /// <summary>
        /// Rebuilds SelectTextRects from the edit area's last selection after a style change, so
        /// the highlight follows the line rects the edit area reports after the change.
        /// </summary>
        private void UpdateSelectRect(CPDFEditTextArea textArea)
        {
            this.SelectTextRects.Clear();
            textArea.GetLastSelectChars();
            foreach (var textRect in textArea.SelectLineRects)
            {
                this.SelectTextRects.Add(new Rect(textRect.X * Helpers.ScaleFactor,
                                                  textRect.Y * Helpers.ScaleFactor,
                                                  textRect.Width * Helpers.ScaleFactor,
                                                  textRect.Height * Helpers.ScaleFactor));
            }
        }
        /// <summary>
        /// Applies each attribute listed in Args.ChangedAttribList to the edit area's chars, in
        /// this order: color, size, alignment, font name, italic, bold, transparency. A cached
        /// field changes only when AddHistoryChange returns an item. Without a passed group, the
        /// method makes its own, repaints and sends it to the undo manager. With a passed group, it
        /// only appends history and leaves repaint and undo to the caller.
        /// </summary>
        internal override void UpdateByEventArgs(PDFEditEvent Args, UndoHistoryItemGroup historyGroup)
        {
            if (this.RawData != null && this.RawData.EditPage != null)
            {
                CPDFEditTextArea editTextArea = this.RawData.EditArea as CPDFEditTextArea;

                bool bChange = false;

                bool bMulti = false;
                if (historyGroup == null)
                {
                    historyGroup = new UndoHistoryItemGroup();
                    bMulti = true;
                }

                // An invalid or missing area stops before any change, and the attribute list is
                // left as it was.
                if (editTextArea == null || !editTextArea.IsValid())
                {
                    return;
                }

                try
                {
                    // If no chars are selected and the visual is Actived or ActivedMulti with
                    // ControlPointIndex -1 or 1 to 9, all chars are selected invisibly so the
                    // change covers the whole block. Index 0 is left alone, so the change applies
                    // to the edit area's current selection or cursor. Exceptions here are
                    // swallowed.
                    var arry2 = new List<int>();
                    arry2.Add(-1);
                    arry2.Add(1);
                    arry2.Add(2);
                    arry2.Add(3);
                    arry2.Add(4);
                    arry2.Add(5);
                    arry2.Add(6);
                    arry2.Add(7);
                    arry2.Add(8);
                    arry2.Add(9);
                    var arry = new List<ActiveStatue>();
                    arry.Add(ActiveStatue.ActivedMulti);
                    arry.Add(ActiveStatue.Actived);
                    if (arry2.Contains(this.ControlPointIndex) && arry.Contains(this.StatueActive) && string.IsNullOrEmpty(editTextArea.SelectText))
                    {
                        this.SelectAllTextInvisible();
                    }
                }
                catch (System.Exception)
                {
                }

                if (Args.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    bChange = true;
                    editTextArea.SetCharsFontColor(Args.FontColor.R, Args.FontColor.G, Args.FontColor.B);
                    this.UpdateSelectRect(editTextArea);
                    // A color change stops the caret from being drawn until it is placed again.
                    this.isDrawCaret = false;
                    this.DrawTextCaret?.StopTimer();

                    var history = AddHistoryChange();
                    if (history != null)
                    {
                        this.textClickColor = Args.FontColor;

                        if (historyGroup != null)
                            historyGroup.HistoryItemList.Add(history);
                    }
                }
                if (Args.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                {
                    bChange = true;
                    // Args.AutoBlock is passed to the edit area together with the size.
                    editTextArea.SetCharsFontSize((float)Args.FontSize, Args.AutoBlock);
                    this.UpdateSelectRect(editTextArea);
                    this.isDrawCaret = false;
                    this.DrawTextCaret?.StopTimer();

                    var history = AddHistoryChange();
                    if (history != null)
                    {
                        this.textClickSize = Args.FontSize;

                        if (historyGroup != null)
                            historyGroup.HistoryItemList.Add(history);
                    }
                }
                if (Args.ChangedAttribList.Contains(AnnotAttrib.TextAlign))
                {
                    bChange = true;
                    // SetTextAlign does its own EndEdit, repaint and selection update; only the
                    // history is added here.
                    this.SetTextAlign(Args.TextAlign);

                    var history = AddHistoryChange();
                    if (history != null)
                    {
                        this.textAlign = Args.TextAlign;
                        if (historyGroup != null)
                            historyGroup.HistoryItemList.Add(history);
                    }
                }
                if (Args.ChangedAttribList.Contains(AnnotAttrib.FontName))
                {
                    // The font name is applied only when it is non-empty and SetCharsFontName
                    // reports success; a failed set records nothing.
                    if (Args.FontName != null && !string.IsNullOrEmpty(Args.FontName) && editTextArea.SetCharsFontName(Args.FontName))
                    {
                        bChange = true;

                        var history = AddHistoryChange();
                        if (history != null)
                        {
                            this.fontName = Args.FontName;
                            if (historyGroup != null)
                                historyGroup.HistoryItemList.Add(history);
                        }
                    }
                    // bChange can also be true from the color, size or alignment steps before this
                    // one, so the rects are rebuilt whenever any earlier change happened.
                    if (bChange)
                    {
                        this.SelectTextRects.Clear();
                        editTextArea.GetLastSelectChars();
                        foreach (var textRect in editTextArea.SelectLineRects)
                        {
                            this.SelectTextRects.Add(new Rect(textRect.X * Helpers.ScaleFactor,
                                                              textRect.Y * Helpers.ScaleFactor,
                                                              textRect.Width * Helpers.ScaleFactor,
                                                              textRect.Height * Helpers.ScaleFactor));
                        }
                    }
                }
                if (Args.ChangedAttribList.Contains(AnnotAttrib.IsItalic))
                {
                    bChange = true;
                    if (Args.IsItalic)
                    {
                        editTextArea.SetCharsFontItalic(true);
                    }
                    else
                    {
                        editTextArea.SetCharsFontItalic(false);
                    }
                    this.UpdateSelectRect(editTextArea);

                    var history = AddHistoryChange();
                    if (history != null)
                    {
                        this.isItalic = Args.IsItalic;

                        if (historyGroup != null)
                            historyGroup.HistoryItemList.Add(history);
                    }
                }
                if (Args.ChangedAttribList.Contains(AnnotAttrib.IsBold))
                {
                    bChange = true;
                    if (Args.IsBold)
                    {
                        editTextArea.SetCharsFontBold(true);
                    }
                    else
                    {
                        editTextArea.SetCharsFontBold(false);
                    }
                    this.UpdateSelectRect(editTextArea);

                    var history = AddHistoryChange();
                    if (history != null)
                    {
                        this.isBold = Args.IsBold;

                        if (historyGroup != null)
                            historyGroup.HistoryItemList.Add(history);
                    }
                }

                if (Args.ChangedAttribList.Contains(AnnotAttrib.Transparency))
                {
                    bChange = true;
                 
                    editTextArea.SetCharsFontTransparency((byte)Args.Transparency);
                    this.UpdateSelectRect(editTextArea);

                    var history = AddHistoryChange();
                    if (history != null)
                    {
                        this.transparency=(byte)Args.Transparency;
                        if (historyGroup != null)
                            historyGroup.HistoryItemList.Add(history);
                    }
                }
                // bMulti is true only when this call created the group, so only then does it
                // repaint and add the group to the undo manager.
                if (bChange)
                {
                    this.EndEdit();

                    if (bMulti)
                    {
                        this.PaintFrame(editTextArea);
                        this.DrawSelectText();
                        PagesViewer pageViewer = this.VisualParent as PagesViewer;
                        if (pageViewer != null && historyGroup.HistoryItemList.Count > 0)
                        {
                            pageViewer.UndoManager.AddChange(historyGroup);
                        }
                    }

                    // The attribute list is cleared only after a change, so an event that changed
                    // nothing keeps its list.
                    Args.ChangedAttribList.Clear();
                }
            }
        }
        /// <summary>
        /// Adds the caret visual to the viewer and, when no notification is registered, registers
        /// notifyData for this page. The handler is removed before it is added, so it is attached
        /// at most once. The timer starts even when no viewer is found.
        /// </summary>
        private void BindCaretEvent(PagesViewer pageViewer = null)
        {
            if (pageViewer == null)
            {
                pageViewer = this.VisualParent as PagesViewer;
            }

            if (pageViewer != null)
            {
                pageViewer.AddVisual(this.DrawTextCaret);
                if (this.notifyId == -1)
                {
                    this.notifyData.PageIndex = this.PageIndex;
                    this.notifyData.NotifyChanged -= NotifyData_NotifyChanged;
                    this.notifyData.NotifyChanged += NotifyData_NotifyChanged;
                    this.notifyId = pageViewer.AddPositionNotify(this.notifyData);
                }
            }
            this.DrawTextCaret.StartTimer();
        }
        /// <summary>
        /// Removes this area from the edit page by EditIndex and stops the caret. Removing the
        /// caret visual from the viewer is left to the caller, as SetText does.
        /// </summary>
        internal void RemoveTextBlock()
        {
            if (this.RawData == null || this.RawData.EditPage == null)
            {
                return;
            }

            this.RawData.EditPage.RemoveEditArea(this.EditIndex);
            DrawTextCaret?.StopTimer();
        }

        /// <summary>
        /// With a selection, the selected range is aligned and the rects are refreshed. Without
        /// one, ControlPointIndex 0 aligns the section at the cursor and re-places the caret, while
        /// any other index aligns the whole area and clears the rects. In every case the method
        /// then ends the edit and repaints the frame and highlight.
        /// </summary>
        internal void SetTextAlign(TextAlignType alignType)
        {
            if (this.RawData != null && this.RawData.EditArea != null)
            {
                CPDFEditTextArea editTextArea = this.RawData.EditArea as CPDFEditTextArea;
                if (editTextArea != null)
                {
                    if (editTextArea.SelectLineRects.Count > 0)
                    {
                        editTextArea?.SetTextRangeAlign(alignType);
                        editTextArea?.GetLastSelectChars();

                        this.SelectTextRects.Clear();

                        foreach (var textRect in editTextArea.SelectLineRects)
                        {
                            this.SelectTextRects.Add(new Rect(textRect.X * Helpers.ScaleFactor,
                                                              textRect.Y * Helpers.ScaleFactor,
                                                              textRect.Width * Helpers.ScaleFactor,
                                                              textRect.Height * Helpers.ScaleFactor));
                        }
                    }
                    else
                    {
                        if (ControlPointIndex == 0)
                        {
                            editTextArea.SetTextSectionAlign(alignType);

                            Point topPoint = new Point(0.0, 0.0);
                            Point bottomPoint = new Point(0.0, 0.0);
                            editTextArea.GetTextCursorPoints(ref topPoint, ref bottomPoint);

                            double charHeight = (topPoint - bottomPoint).Length;
                            var cursorRect = new Rect(topPoint, bottomPoint);

                            topPoint = new Point(cursorRect.Left, cursorRect.Top);
                            this.CaretHeight = charHeight * pdfScale;
                            Point caretPoint = new Point(topPoint.X * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropLeft),
                                                     topPoint.Y * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                            this.SetCaretPos(caretPoint, null);
                        }
                        else
                        {
                            editTextArea?.SetTextAreaAlign(alignType);
                            this.SelectTextRects.Clear();
                        }
                    }


                    EndEdit();

                    this.PaintFrame(editTextArea);

                    this.DrawSelectText();
                }
            }
        }

        /// <summary>
        /// Scrolls one viewport height up when the caret is above the view and Up was pressed, or
        /// down when its bottom is below the view and Down was pressed. Otherwise the current
        /// offset is set again unchanged. Offsets are truncated to long. For example, offset 1000,
        /// viewport 600 and caret bottom 650 with Down give 1600.
        /// </summary>
        private void ScrollToCaret(PagesViewer pageViewer, Key pressKey)
        {
            if (this.DrawTextCaret != null && pageViewer != null)
            {
                long verticalOffset = (long)pageViewer.VerticalOffset;
                if (this.DrawTextCaret.CaretPos.Y < 0 && pressKey == Key.Up)
                {
                    verticalOffset = (long)(pageViewer.VerticalOffset - pageViewer.ViewportHeight);
                }

                if ((this.DrawTextCaret.CaretPos.Y + this.DrawTextCaret.CaretHeight) > pageViewer.ViewportHeight && pressKey == Key.Down)
                {
                    verticalOffset = (long)(pageViewer.VerticalOffset + pageViewer.ViewportHeight);
                }

                pageViewer.SetVerticalOffset(verticalOffset);
            }
        }

        /// <summary>
        /// Moves the cursor to a named location. With isSelectRanage it selects from RawStartPos to
        /// the new cursor; otherwise it places the caret there and updates RawStartPos. It then
        /// refreshes the style and toolbar event, scrolls one viewport on each axis if the target
        /// is outside the view, and repaints when a selection was shown or made.
        /// </summary>
        internal void JumpEditingLoction(CEditingLocation editingLocation, bool isSelectRanage)
        {
            if (this.RawData == null || this.RawData.EditPage == null)
            {
                return;
            }

            CPDFEditTextArea editTextArea = this.RawData.EditArea as CPDFEditTextArea;

            switch (editingLocation)
            {
                case CEditingLocation.CEditingLocationLineBegin:
                    editTextArea.GetLineBeginCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypeLineEnd:
                    editTextArea.GetLineEndCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypeSectionBegin:
                    editTextArea.GetSectionBeginCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypeSectionEnd:
                    editTextArea.GetSectionEndCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypePreWord:
                    editTextArea.GetPreWordCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypeNextWord:
                    editTextArea.GetNextWordCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypePreCharPlace:
                    editTextArea.GetPrevCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypeNextCharPlace:
                    editTextArea.GetNextCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypeUpCharPlace:
                    editTextArea.GetUpCharPlace();
                    break;
                case CEditingLocation.CEditingLoadTypeDownCharPlace:
                    editTextArea.GetDownCharPlace();
                    break;
            }



            // topPoint starts at (-1,-1) so that an unset cursor is caught by the -1 check below.
            Point topPoint = new Point(-1d, -1d);
            Point bottomPoint = new Point(0, 0);

            Point scrollPoint = new Point(0.0, 0.0);

            double scrollToRange = 0.0;
            editTextArea.GetTextCursorPoints(ref topPoint, ref bottomPoint);

            editTextArea.ClearSelectChars();
            // Records whether a highlight was shown, because the rects are cleared just after and
            // the repaint must still erase it.
            bool isRolled = this.SelectTextRects.Count > 0;
            this.SelectTextRects.Clear();
            if (isSelectRanage)
            {
                var cursorRect = new Rect(topPoint, bottomPoint);
                Point startPoint = new Point(cursorRect.Left, (cursorRect.Top + cursorRect.Bottom) / 2);
                // RawStartPos is not changed in range mode, so repeated calls extend from the same
                // anchor.
                editTextArea.GetSelectChars(this.RawStartPos, startPoint);
                foreach (var item in editTextArea.SelectLineRects)
                {
                    this.SelectTextRects.Add(new Rect(item.X * Helpers.ScaleFactor,
                                                      item.Y * Helpers.ScaleFactor,
                                                      item.Width * Helpers.ScaleFactor,
                                                      item.Height * Helpers.ScaleFactor));
                }

                isRolled = true;
                scrollPoint = new Point(topPoint.X * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropLeft),
                                      topPoint.Y * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropTop));
                // In range mode, scrolling targets the cursor end, but the caret itself is not
                // placed.
                scrollToRange = (topPoint - bottomPoint).Length * pdfScale;
            }
            else
            {
                if (topPoint.X != -1 && topPoint.Y != -1)
                {
                    double charHeight = (topPoint - bottomPoint).Length;
                    var cursorRect = new Rect(topPoint, bottomPoint);

                    topPoint = new Point(cursorRect.Left, cursorRect.Top);
                    RawStartPos = new Point(cursorRect.Left, (cursorRect.Top + cursorRect.Bottom) / 2);

                    this.CaretHeight = charHeight * pdfScale;

                    topPoint = new Point(topPoint.X * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropLeft),
                                          topPoint.Y * pdfScale - Helpers.GetDpiUnrelatedNum(RawData.CropTop));


                    scrollPoint = topPoint;
                    scrollToRange = this.CaretHeight;
                    this.SetCaretPos(topPoint, null);
                }
            }

            PagesViewer pageViewer = this.VisualParent as PagesViewer;
            if (pageViewer != null)
            {
                float fontSize = 0.0f;
                Byte[] color = new Byte[3];

                editTextArea.GetTextStyle(ref fontSize, ref color, ref transparency, ref isBold, ref isItalic);
                this.textClickSize = fontSize;
                this.textClickColor = Color.FromRgb(color[0], color[1], color[2]);
                fontName = editTextArea.GetCharsFontName();

                if (SystemFontNameList == null || SystemFontNameList.Count == 0)
                {
                    foreach (var name in editTextArea.GetFontList())
                    {
                        SystemFontNameList.Add(name);
                    }
                }

                pageViewer.InvokePDFEditActiveHandler(this.GetPDFEditEvent());
            }

            // Scrolling is skipped when the page-unit target is negative. The view position is
            // then compared against each viewport edge.
            if (scrollPoint.X >= 0 && scrollPoint.Y >= 0 && pageViewer != null)
            {
                scrollPoint = new Point(scrollPoint.X * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.X),
                         scrollPoint.Y * this.CurrentZoom + Helpers.GetDpiUnrelatedNum(PaintOffset.Y));

                Point scrollOffset = new Point(pageViewer.HorizontalOffset, pageViewer.VerticalOffset);
                // For example, a target at view Y -40 moves the vertical offset back by one
                // viewport height; a target past ViewportWidth moves it forward by one viewport
                // width.
                if (scrollPoint.Y < 0)
                {
                    scrollOffset.Y = (long)(pageViewer.VerticalOffset - pageViewer.ViewportHeight);
                }

                if ((scrollPoint.Y + scrollToRange) > pageViewer.ViewportHeight)
                {
                    scrollOffset.Y = (long)(pageViewer.VerticalOffset + pageViewer.ViewportHeight);
                }

                if (scrollPoint.X < 0)
                {
                    scrollOffset.X = (long)(pageViewer.HorizontalOffset - pageViewer.ViewportWidth);
                }

                if (scrollPoint.X > pageViewer.ViewportWidth)
                {
                    scrollOffset.X = (long)(pageViewer.HorizontalOffset + pageViewer.ViewportWidth);
                }

                pageViewer.SetVerticalOffset(scrollOffset.Y);
                pageViewer.SetHorizontalOffset(scrollOffset.X);
            }


            if (isRolled)
            {
                this.OpenDraw();
                this.Draw();
                this.CloseDraw();
            }
        }

        /// <summary>
        /// Commits a multi-selection resize from MultiMoveRect in view units: pen thickness is
        /// removed, the result is divided by viewer zoom, crop is added and InvertScaleFactor is
        /// applied. A zero or negative size is ignored. maxRect returns the union of the old and
        /// new frames. MultiMoveRect is reset and the caret stopped even when nothing is saved.
        /// </summary>
        internal override bool SaveMultiResizeChange(double currentZoom, out Rect maxRect)
        {
            bool ret = false;

            this.isDrawCaret = false;
            maxRect = Rect.Empty;
            this.DrawTextCaret?.StopTimer();
            PagesViewer pageViewer = this.VisualParent as PagesViewer;
            if (this.RawData != null && this.RawData.EditPage != null && pageViewer != null)
            {
                CPDFEditTextArea editSectionTextArea = this.RawData.EditArea as CPDFEditTextArea;
                if (editSectionTextArea != null)
                {

                    double fPenWidth = CommonDrawData.ActivePen.Thickness;
                    var left = ((MultiMoveRect.Left - this.PaintOffset.Left + fPenWidth) / pageViewer.ZoomFactor + this.RawData.CropLeft) * Helpers.InvertScaleFactor;
                    var up = ((MultiMoveRect.Top - this.PaintOffset.Top + fPenWidth) / pageViewer.ZoomFactor + this.RawData.CropTop) * Helpers.InvertScaleFactor;
                    var width = (MultiMoveRect.Width - 2.0 * fPenWidth) / pageViewer.ZoomFactor * Helpers.InvertScaleFactor;
                    var height = (MultiMoveRect.Height - 2.0 * fPenWidth) / pageViewer.ZoomFactor * Helpers.InvertScaleFactor;

                    if (width > 0 && height > 0)
                    {
                        var editRect = editSectionTextArea.GetFrame();
                        Rect editRectNew = new Rect(left, up, width, height);

                        editSectionTextArea.SetFrame(editRectNew);
                        this.EndEdit();
                        this.UpdatePaintClient();
                        pageViewer.RemoveVisual(this);
                        pageViewer.AddVisual(this);
                        maxRect = editRect;
                        maxRect.Union(editRectNew);
                        ret= true;
                    }
                }
            }
            this.MultiMoveRect = Rect.Empty;
            return ret;
        }
        /// <summary>
        /// Static, so every text visual shares one font name list. It is filled from the first edit
        /// area queried and passed to each edit event.
        /// </summary>
        internal static List<string> SystemFontNameList { get; set; } = new List<string>();
    }
}
