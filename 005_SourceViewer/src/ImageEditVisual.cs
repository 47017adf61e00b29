using System;
using System.Windows;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.PdfViewer;

namespace MiveVo
{
    /// <summary>
    /// Visual of an image area in PDF editing: move, resize, crop (clip state), transparency, delete
    /// </summary>
    internal class ImageEditVisual : BaseEditVisual
    {
        /// <summary>
        /// In clip state a resize crops the image instead of scaling it
        /// </summary>
        public bool IsClipState { get; set; }

        public ImageEditVisual()
        {
            ClientRect = new RefRect(Rect.Empty);
            EditType = CPDFEditType.EditImage;
        }

        public void SetClipState(bool isClip)
        {
            IsClipState = isClip;
            OpenDraw();
            Draw();
            CloseDraw();
        }

        public void ArrangeZoom(double currentZoom)
        {
            CurrentZoom = currentZoom;
        }

        /// <summary>
        /// An image has no text: pressing inside moves it
        /// </summary>
        public override int ControlPointHitTest(Point mousePos)
        {
            int hitIndex = base.ControlPointHitTest(mousePos);
            return hitIndex == 0 ? 9 : hitIndex;
        }

        public override bool SaveChange(double currentZoom)
        {
            Rect maxRect;
            return SaveMultiMovedChange(currentZoom, out maxRect);
        }

        /// <summary>
        /// Writes the moved or resized frame to the image area
        /// </summary>
        public override bool SaveMultiMovedChange(double currentZoom, out Rect maxRect)
        {
            maxRect = Rect.Empty;
            bool ret = false;
            if (Math.Abs(OffsetPos.X) > 1.0 || Math.Abs(OffsetPos.Y) > 1.0)
            {
                CalcVisualBound();
                double thickness = CommonDrawData.ActivePen.Thickness;
                ret = SaveFrame(new Rect(Left + thickness, Up + thickness, Right - Left - 2 * thickness, Down - Up - 2 * thickness), currentZoom, out maxRect);
            }
            OffsetPos = new Point(0, 0);
            return ret;
        }

        internal override bool SaveMultiResizeChange(double currentZoom, out Rect maxRect)
        {
            maxRect = Rect.Empty;
            bool ret = false;
            if (!MultiMoveRect.IsEmpty)
            {
                double thickness = CommonDrawData.ActivePen.Thickness;
                ret = SaveFrame(new Rect(MultiMoveRect.Left + thickness, MultiMoveRect.Top + thickness, MultiMoveRect.Width - 2 * thickness, MultiMoveRect.Height - 2 * thickness), currentZoom, out maxRect);
            }
            MultiMoveRect = Rect.Empty;
            return ret;
        }

        /// <summary>
        /// paintRect: new area in the view (device pixels); maxRect: old and new frame together, in PDF points
        /// </summary>
        private bool SaveFrame(Rect paintRect, double currentZoom, out Rect maxRect)
        {
            maxRect = Rect.Empty;
            CPDFEditImageArea imageArea = RawData?.EditArea as CPDFEditImageArea;
            if (imageArea == null || paintRect.Width <= 0 || paintRect.Height <= 0)
            {
                return false;
            }
            Rect rawRect = Helpers.GetRawRect(new Rect((paintRect.Left - PaintOffset.Left) / currentZoom + RawData.CropLeft,
                                                       (paintRect.Top - PaintOffset.Top) / currentZoom + RawData.CropTop,
                                                       paintRect.Width / currentZoom, paintRect.Height / currentZoom));
            Rect oldRect = imageArea.GetClipRect();
            bool ret = IsClipState ? imageArea.CutWithRect(rawRect) : imageArea.SetFrame(rawRect);
            if (ret)
            {
                RawData.EditPage?.EndEdit();
                maxRect = oldRect;
                maxRect.Union(rawRect);
                UpdatePaintClient();
            }
            return ret;
        }

        public override PDFEditEvent GetPDFEditEvent()
        {
            CPDFEditImageArea imageArea = RawData?.EditArea as CPDFEditImageArea;
            PDFEditEvent editEvent = new PDFEditEvent
            {
                EditVisual = this,
                EditType = CPDFEditType.EditImage,
                Transparency = imageArea != null ? imageArea.GetImageTransparency() : (byte)255
            };
            editEvent.ChangedAttribList.Clear();
            return editEvent;
        }

        internal override void UpdateByEventArgs(PDFEditEvent Args, UndoHistoryItemGroup historyGroup)
        {
            CPDFEditImageArea imageArea = RawData?.EditArea as CPDFEditImageArea;
            if (imageArea == null || !Args.ChangedAttribList.Contains(AnnotAttrib.Transparency))
            {
                return;
            }
            if (imageArea.SetImageTransparency(Args.Transparency))
            {
                RawData.EditPage?.EndEdit();
                UndoHistoryItem history = AddHistoryChange();
                if (historyGroup != null)
                {
                    historyGroup.HistoryItemList.AddCheck(history);
                }
                else
                {
                    (VisualParent as PagesViewer)?.UndoManager.AddChange(history);
                }
                PaintChange(PaintRect, PaintRect);
            }
        }

        /// <summary>
        /// Removes the image area from its page; the undo step goes into historyGroup
        /// </summary>
        public void Delete(UndoHistoryItemGroup historyGroup)
        {
            if (RawData == null || RawData.EditPage == null)
            {
                return;
            }
            if (RawData.EditPage.RemoveEditArea(EditIndex))
            {
                RawData.EditPage.EndEdit();
                historyGroup?.HistoryItemList.AddCheck(AddHistoryChange());
                PagesViewer pageViewer = VisualParent as PagesViewer;
                PaintChange(PaintRect, PaintRect);
                pageViewer?.RemoveVisual(this);
            }
        }
    }
}
