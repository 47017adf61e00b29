/*
 * Shows a sticky note as a 32-unit colored icon and manages a popup editor linked to it. A double
 * press on the icon opens or reuses the popup and registers a position notify with the viewer, so
 * the popup follows vertical scrolling. Moving the popup raises PlaceChange, which computes a
 * triangular connector that is drawn once on the next draw. Closing the popup unregisters the
 * notify, writes changed text back to the core as an undoable modify, and raises edit and sync
 * events. UpdateAnnotInternal and RemoveClean keep the brush, lock state and popup in step with
 * outside edits and with removal.
 */
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#nullable enable
namespace MiveVo
{
    internal class StickyNoteAnnot : AnnotVisualRect
    {
        /// <summary>
        /// -1 means no position notify is registered; both places that remove one reset it to -1.
        /// </summary>
        int notifyId = -1;
        /// <summary>
        /// Path markup parsed once in the constructor into iconGeometry.
        /// </summary>
        string iconData = "M28.8,4.8 L28.8,24 L16,24 L8,28.8 L8,24 L3.2,24 L3.2,4.8 L28.8,4.8 Z M24,15.2 L8,15.2 L8,17.6 L24,17.6 L24,15.2 Z M17.6,9.6 L8,9.6 L8,12 L17.6,12 L17.6,9.6 Z";
        PathGeometry iconGeometry;

        /// <summary>
        /// Time of the previous press, compared with the next press to detect a double press; its
        /// default value means the first press never counts.
        /// </summary>
        DateTime LastPressTime;
        StickyPopupControl? popCanvas;
        /// <summary>
        /// One-shot flag, set by PlaceChange and cleared by the draw that paints the connector, so
        /// the connector shows only until the next redraw.
        /// </summary>
        bool IsDrawPath = false;
        /// <summary>
        /// PopLeft and PopRight are the popup-side corners of the connector triangle, and
        /// ConnetPoint is its tip at the icon.
        /// </summary>
        Point PopLeft;
        Point PopRight;
        Point ConnetPoint;
        /// <summary>
        /// Popup position in raw page units, which the viewer watches to report visibility changes.
        /// </summary>
        PoistionNotify? notifyData;

        public StickyNoteAnnot(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex)
        {
            CPDFTextAnnotation? noteAnnot = AnnotCore as CPDFTextAnnotation;

            this.DrawPen = new Pen(Brushes.Black,1);
            // ARGB is built from the core's transparency and RGB; only a fully transparent white
            // equals Colors.Transparent, and that case falls back to a yellow brush.
            FillBrush = new SolidColorBrush(Color.FromArgb(noteAnnot.Transparency, noteAnnot.Color[0], noteAnnot.Color[1], noteAnnot.Color[2]));
            if (FillBrush.Color == Colors.Transparent)
            {
                FillBrush = new SolidColorBrush(Colors.Yellow);
            }
           
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Geometry));
            // Converts the markup through the WPF geometry type converter; the result is reused
            // for every icon render.
            iconGeometry = PathGeometry.CreateFromGeometry((Geometry)converter.ConvertFrom(iconData));

            VisualElement.OutBoundPadding = 0;
            // Moves the paint rect so its top sits 32 units above its former bottom, matching the
            // icon height.
            PaintRect.Y = PaintRect.Bottom - 32;
            
        }

        protected override void DrawRaw()
        {
            // The icon takes a fixed 32 by 32 square anchored at the paint rect's bottom-left
            // corner.
            Rect iconRect = new Rect(Helpers.GetDpiUnrelatedNum(PaintRect.Left), Helpers.GetDpiUnrelatedNum(PaintRect.Bottom - 32), 32, 32);

            var iconImage = GetStickyIcon();
            DrawContext?.DrawImage(iconImage, iconRect);

            if (IsDrawPath)
            {
                // The connector is a filled triangle from the icon tip to the two popup-side
                // points; with no pen, only the fill shows.
                PathGeometry pathGeometry = new PathGeometry();
                PathFigure pathFigure = new PathFigure();
                pathFigure.StartPoint = Helpers.GetDpiUnrelatedPoint(ConnetPoint);
                LineSegment line1 = new LineSegment(PopLeft, false);
                LineSegment line2 = new LineSegment(PopRight, false);
                LineSegment line3 = new LineSegment(pathFigure.StartPoint, true);
                pathFigure.Segments.Add(line1);
                pathFigure.Segments.Add(line2);
                pathFigure.Segments.Add(line3);
                pathGeometry.Figures = new PathFigureCollection();
                pathGeometry.Figures.Add(pathFigure);

                DrawContext?.DrawGeometry(FillBrush, null, pathGeometry);
                // Cleared here so the connector disappears on the next draw unless PlaceChange
                // sets the flag again.
                IsDrawPath = false;
            }

            // After a redraw, reattaches to a popup already open for this page and annotation
            // index, so its placement and close events still reach this instance.
            if (popCanvas == null)
            {
                popCanvas = StickyPopupControl.FindPopSticky(PageIndex, AnnotIndex);
                if (popCanvas != null)
                {
                    popCanvas.PlaceChange += PopCanvas_PlaceChange;
                    popCanvas.Closed += PopCanvas_Closed;
                }
            }
        }
        
        /// <summary>
        /// Renders the icon geometry with the fill brush into a new 32 by 32 bitmap at 96 DPI on
        /// every call.
        /// </summary>
        protected RenderTargetBitmap GetStickyIcon()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawGeometry(FillBrush, null, iconGeometry);
            drawingContext.Close();

            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(32, 32, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(drawingVisual);

            return renderBitmap;
        }

        protected override void DrawActive()
        {
            // Bounds are recalculated before mLeft and mDown are used for the outline around the
            // icon.
            CalcVisualBound();
            Rect iconRect = new Rect(Helpers.GetDpiUnrelatedNum(mLeft), Helpers.GetDpiUnrelatedNum(mDown - 32), 32, 32);

            DrawContext?.DrawRoundedRectangle(null, ActivePen, iconRect, 2, 2);
        }

        public override void HandleAnnotPress(Point ClickPoint)
        {
            base.HandleAnnotPress(ClickPoint);
            DateTime curTime = DateTime.Now;
            // Two presses less than 500 ms apart open the popup, but only when none is attached;
            // presses at 0 and 300 ms open it, presses 600 ms apart do not.
            if ((curTime - LastPressTime).TotalMilliseconds < 500 && popCanvas == null)
            {
                PagesViewer? pagesViewer = this.VisualParent as PagesViewer;
                popCanvas = StickyPopupControl.FindPopSticky(PageIndex, AnnotIndex);
                // A new popup is created only when none exists for this page and annotation index;
                // a popup that is found is reused without registering a new notify.
                if (popCanvas == null)
                {
                    popCanvas = new StickyPopupControl(pagesViewer);
                    popCanvas.ContentText.IsReadOnly = AnnotLocked;
                    popCanvas.PageIndex = PageIndex;
                    popCanvas.AnnotIndex = AnnotIndex;
                    // Places the popup's top-left at the center of the viewport.
                    popCanvas.Left = pagesViewer.ViewportWidth/2;
                    popCanvas.Top = pagesViewer.ViewportHeight/2;
                    popCanvas.PlaceChange += PopCanvas_PlaceChange;
                    popCanvas.Closed += PopCanvas_Closed;

                    notifyData = new PoistionNotify();
                    notifyData.NotifyChanged += NotifyData_NotifyChanged;

                    notifyData.PageIndex = PageIndex;
                    // Converts view pixels to raw page units, e.g. popup left 400, paint offset
                    // 100 and zoom 2 give a raw left of 150.
                    notifyData.RawPageLeft = (popCanvas.Left - PaintOffset.Left) / CurrentZoom;
                    notifyData.RawPageTop = (popCanvas.Top - PaintOffset.Top) / CurrentZoom;
                    notifyData.RawWidth = 280;
                    notifyData.RawHeight = 184;
                    notifyId = pagesViewer.AddPositionNotify(notifyData);
                }
                var item = AnnotCore as CPDFTextAnnotation;
                popCanvas.StickyText = item.GetContent();
                popCanvas.StickyAuthor = item.GetAuthor();
                popCanvas.StickyDate = item.GetModifyDate();
                // Falls back to the creation date when the note has no modify date.
                if (popCanvas.StickyDate == string.Empty)
                {
                    popCanvas.StickyDate = item.GetCreationDate();
                }

                popCanvas.Background = FillBrush;
            }
            // Updated on every press, so a third quick press is measured from the second.
            LastPressTime = curTime;
        }

        /// <summary>
        /// Only the vertical position changes: a visible popup follows the reported top, clamped at
        /// 0, and a hidden one is pinned to the top or bottom edge of the viewport.
        /// </summary>
        private void NotifyData_NotifyChanged(object? sender, PoistionNotifyEventArgs e)
        {
            if (popCanvas == null) return;
            if (e.IsVisible == true)
            {
                popCanvas.Top = e.ViewTop < 0 ? 0 : e.ViewTop;
            }
            else
            {
                if (e.PlaceTop == true)
                {
                    popCanvas.Top = 0;
                }
                if (e.PlaceTop == false)
                {
                    popCanvas.Top = e.ViewPortHeight - popCanvas.StickyHeight;
                }
            }
        }

        private void PopCanvas_Closed(object? sender, EventArgs e)
        {
            PagesViewer? pagesViewer = this.VisualParent as PagesViewer;
            // Unregisters position tracking first so the closed popup gets no further
            // notifications.
            if (pagesViewer != null && notifyId != -1)
            {
                pagesViewer.DelPositionNotify(notifyId);
                notifyId = -1;
            }

            StickyAnnotArgs curAttrs = GetAnnotEventArgs() as StickyAnnotArgs;
            // The popup text is compared with the stored content; an unchanged note creates no
            // history entry and raises no events.
            if (curAttrs.StickyNote != popCanvas.StickyText)
            {
                UndoHistoryItem item = new UndoHistoryItem();

                // The previous args are captured before SetContent, so the undo item holds both
                // the old and the new state.
                item.DataPrev = curAttrs;
                (AnnotCore as CPDFTextAnnotation).SetContent(popCanvas.StickyText);
                item.DataCurrent = GetAnnotEventArgs();
                item.Action = ActionType.Modify;
                this.AddChange(item);

                if (pagesViewer != null)
                {
                    AnnotEditEvent editEvent = new AnnotEditEvent();
                    editEvent.EditAction = ActionType.Modify;
                    editEvent.ChangedAttribs = GetAnnotAttrib();
                    editEvent.EditAnnotArgs = GetAnnotEventArgs();
                    editEvent.AnnotIndex = editEvent.EditAnnotArgs.AnnotIndex;
                    pagesViewer.InvokeAnnotEditHandler(new List<AnnotEditEvent>() { editEvent });
                    // Handlers get the edit twice: once as an edit event and once as a sync event
                    // carrying the same history item.
                    pagesViewer.InvokeAnnotSyncChanged(new AnnotSyncEvent() { EditEventList = new List<AnnotEditEvent>() { editEvent }, HistoryItemGroup = new UndoHistoryItemGroup(item) });
                }
            }

            // The popup is dropped and the flag cleared before the redraw, so the connector is
            // removed.
            this.popCanvas = null;
            IsDrawPath = false;
            this.OpenDraw();
            this.Draw();
            this.CloseDraw();
        }

        /// <summary>
        /// Builds the connector triangle from where the popup sits relative to the icon; the checks
        /// run in order and later matches overwrite earlier ones, so the overlap case wins. With
        /// the icon at left 100, a popup at left 200 matches both the &gt;124 and &gt;148 checks
        /// and gets a 40-unit base on its left edge with the tip at x 124; a popup spanning 90 to
        /// 300 matches only the overlap case, with the tip at x 112.
        /// </summary>
        private void PopCanvas_PlaceChange(object? sender, EventArgs args)
        {
            // A null sender only refreshes tracking and PopLeft, without drawing a connector.
            IsDrawPath = (sender != null);
            Point popLeft = new Point(popCanvas.Left, popCanvas.Top);
            
            // Keeps the tracked raw position in step with the popup while a notify is registered.
            if (notifyId != -1 && notifyData != null)
            {
                notifyData.RawPageLeft = (popCanvas.Left - PaintOffset.Left) / CurrentZoom;
                notifyData.RawPageTop= (popCanvas.Top - PaintOffset.Top) / CurrentZoom;
            }
            if (sender != null)
            {
                Rect popRect = new Rect(popCanvas.Left, popCanvas.Top, popCanvas.StickyWidth, popCanvas.StickyHeight);
                double connectHeight = 40;
                if (popRect.Right < PaintRect.Left)
                {
                    popLeft.X = popRect.Right - 20;
                    ConnetPoint = new Point(PaintRect.Left, PaintRect.Bottom);
                    PopRight = new Point(popRect.Right, popLeft.Y);
                }
                // When the popup is more than 24 units to the left, the base becomes a vertical
                // 40-unit edge on the popup's right side.
                if (popRect.Right < PaintRect.Left - 24)
                {
                    popLeft.X = popRect.Right;
                    ConnetPoint = new Point(PaintRect.Left, PaintRect.Bottom);
                    PopRight = new Point(popRect.Right, popLeft.Y + connectHeight);
                }
                if (popRect.Left > PaintRect.Left + 24)
                {
                    popLeft.X = popRect.Left + 20;
                    ConnetPoint = new Point(PaintRect.Left + 24, PaintRect.Bottom);
                    PopRight = new Point(popRect.Left, popLeft.Y);
                }
                if (popRect.Left > PaintRect.Left + 48)
                {
                    popLeft.X = popRect.Left;
                    ConnetPoint = new Point(PaintRect.Left + 24, PaintRect.Bottom);
                    PopRight = new Point(popRect.Left, popLeft.Y + connectHeight);
                }
                // A popup overlapping the icon's 24-unit span gets a 30-unit horizontal base
                // starting just left of the popup's center.
                if(popRect.Left<PaintRect.Left+24 && popRect.Right > PaintRect.Left)
                {
                    popLeft.X = (popRect.Left + popRect.Right -10) / 2;
                    ConnetPoint = new Point((PaintRect.Left + 24 + PaintRect.Left)/2, PaintRect.Bottom);
                    PopRight = new Point(popLeft.X + 30, popLeft.Y);
                }
            }
            PopLeft = popLeft;
            this.OpenDraw();
            this.Draw();
            this.CloseDraw();
        }

        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            StickyAnnotArgs curArgs = new StickyAnnotArgs();
            CPDFTextAnnotation? noteAnnot = AnnotCore as CPDFTextAnnotation;
            // Transparency is reported as 0–1 from the core, while color comes from the live
            // brush.
            curArgs.Transparency = noteAnnot.Transparency / 255.0;
            curArgs.Color = FillBrush.Color;
            curArgs.AnnotVisual = this;
            curArgs.ClientRect = this.ClientRect;
            curArgs.AnnotIndex = AnnotIndex;
            curArgs.PageIndex = PageIndex;

            // StickyNote and Content both carry the core's text.
            curArgs.StickyNote = AnnotCore.GetContent();
            curArgs.CreateTime = AnnotCore.GetCreationDate();
            curArgs.UpdateTime = AnnotCore.GetModifyDate();
            curArgs.Author = AnnotCore.GetAuthor();
            curArgs.Content = AnnotCore.GetContent();
            curArgs.Locked = AnnotCore.GetIsLocked();

            return curArgs;
        }

        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            // Args of any other type are ignored.
            StickyAnnotArgs curArgs = Args as StickyAnnotArgs;
            if(curArgs == null)
            {
                return;
            }
            CPDFTextAnnotation annotCore = AnnotCore as CPDFTextAnnotation;

            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.NoteText))
            {
                if (curArgs.IsNeedSave)
                {
                    annotCore.SetContent(curArgs.StickyNote);
                }
            }
            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Color))
            {
                FillBrush.Color = curArgs.Color.GetRGBColor();
                if (curArgs.IsNeedSave)
                {
                    byte[] colorByte = new byte[] { curArgs.Color.R, curArgs.Color.G, curArgs.Color.B };
                    annotCore.SetColor(colorByte);
                }
                // An open popup takes the new color as its background.
                if (popCanvas != null)
                {
                    popCanvas.Background = new SolidColorBrush(curArgs.Color.GetRGBColor());
                }
            }
            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                FillBrush.Opacity = curArgs.Transparency;
                if (curArgs.IsNeedSave)
                {
                    // Rounded rather than truncated, so 0.5 becomes 128.
                    byte nTrans = (byte)Math.Round(curArgs.Transparency*255);
                    annotCore.SetTransparency(nTrans);
                }
            }
            // The popup text is refreshed only for updates raised internally.
            if (popCanvas != null && Args.IsUpdateInternal == true)
            {
                popCanvas.StickyText = curArgs.StickyNote;
            }
            // Any saved update stamps the modify date, even when no attribute changed.
            if (curArgs.IsNeedSave)
            {
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }

            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                this.AnnotLocked = curArgs.Locked;
                // The lock state also switches the popup text box to read-only.
                if (popCanvas != null && popCanvas.ContentText != null)
                {
                    popCanvas.ContentText.IsReadOnly = this.AnnotLocked;
                }
                                
                AnnotCore.SetIsLocked(curArgs.Locked);
            }

            if (curArgs.ChangedAttribList.Contains(AnnotAttrib.Author))
            {
                AnnotCore.SetAuthor(curArgs.Author);
            }

            if (curArgs.IsNeedDraw)
            {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }
        /// <summary>
        /// Acts only while a popup is attached: it detaches the handlers before closing the popup,
        /// so closing it does not run the write-back in PopCanvas_Closed, then unregisters
        /// tracking.
        /// </summary>
        public override void RemoveClean()
        {
            if (popCanvas != null)
            {
                popCanvas.PlaceChange -= this.PopCanvas_PlaceChange;
                popCanvas.Closed -= PopCanvas_Closed;
                popCanvas.ClosePop();
                popCanvas = null;

                PagesViewer? pagesViewer = this.VisualParent as PagesViewer;
                if (pagesViewer != null && notifyId != -1)
                {
                    pagesViewer.DelPositionNotify(notifyId);
                    notifyId = -1;
                }
            }
        }
        /// <summary>
        /// Snapshot of every supported attribute for edit events, with transparency from the core
        /// and color from the brush.
        /// </summary>
        internal override Dictionary<AnnotAttrib, Object> GetAnnotAttrib()
        {
            Dictionary<AnnotAttrib, Object> result = new Dictionary<AnnotAttrib, Object>();
            CPDFTextAnnotation noteAnnot = AnnotCore as CPDFTextAnnotation;

            result[AnnotAttrib.Color] = FillBrush.Color;
            result[AnnotAttrib.Transparency] = noteAnnot.Transparency / 255.0;
            result[AnnotAttrib.NoteText] = AnnotCore.GetContent();
            result[AnnotAttrib.Locked] = AnnotCore.GetIsLocked();
            result[AnnotAttrib.Author] = AnnotCore.GetAuthor();

            return result;
        }
    }
}
#nullable restore
