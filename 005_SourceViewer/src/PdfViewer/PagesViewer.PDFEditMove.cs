/*
 * Moves and resizes the selected page-edit visuals during a mouse drag, draws live feedback for
 * them, and commits the result with undo history when the drag ends. Each drag step goes through
 * MoveSelectedPDFEditRect, which hit-tests the press point to learn whether the body was grabbed
 * (index 0, turned into 9 for a group) or one of the resize handles 1 to 8. A lone visual then
 * moves or resizes itself, while for a group the union rectangle is first clamped or checked
 * before DrawPDFEditMove or DrawPDFEditResize paint each member. MovePDFEditSave then updates
 * MultiSelectEditList from the click and Ctrl state, saves each moved or resized visual, and
 * records one undo entry or one group of entries. PDFEditMultiSelectProcess redraws the final
 * selection, and the shared MultiActiveBoundView overlay frames any group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFDocument;
using GalleFen.PDFAnnotation;
using MiveVo.PdfViewer;
using MiveVo;
using System.Windows.Interop;
using System.Windows.Ink;
using MiveVo.AnnotEvent;
using MiveVo.AnnotView;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Documents;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        #region Private Data
        /// <summary>
        /// Pointer to RenderViewer.
        /// </summary>
        internal RenderViewer renderViewer;

        /// <summary>
        /// Select text information.
        /// </summary>
        internal TextSelectInfo selectTextInfo = new TextSelectInfo();

        internal ImageSelectHelper ImagePickHelper = null;

        /// <summary>
        /// Static, so one value is shared by every PagesViewer instance rather than held per
        /// viewer.
        /// </summary>
        internal static AnnotCommandArgs lastCommandArgs;

        /// <summary>
        /// Whether left mouse button is pressed.
        /// </summary>
        private bool mouseLBtnPresssedInLink;

        private bool mouseLBtnPressedInAnnot;

        private bool mouseLBtnPressedInWidget;

        private bool mouseLBtnPressedOnAnnotEditRect;

        private int NotifyId;

        /// <summary>
        /// Point when right mouse button is pressed.
        /// </summary>
        internal Point rightPressPoint;

        /// <summary>
        /// Whether middle mouse button is pressed.
        /// </summary>
        private bool mouseMiddleButtonDown;

        /// <summary>
        /// Point when middle mouse button is pressed.
        /// </summary>
        private Point mouseMiddleDownPoint;

        private System.Threading.Thread ScrollThread;

        private RenderJobThread jobThread;

        private CursorTypes currentCursor;
        private Size prevSize;
        public uint CustomBgColor;
        internal int PagesViewerId;
        bool isRenderFinish = false;

        public bool CurrentShowLink = false;

        public CPDFViewer ParentView;
        internal RedactionAnnot HoverRedactionAnnot;
        /// <summary>
        /// Drag origin: MoveSelectedPDFEditRect measures every step as the current point minus this
        /// point, and hit-tests this point to choose the handle being dragged.
        /// </summary>
        private Point mousePressPoint;
        private Point mouseCurrentPoint;

        internal BaseEditVisual hoverEdit;
        internal bool RebuildAnnot = false;
        private bool cacheEnable;

        internal bool mouseLBtnPressed = false;
        internal bool mouseLBtnPressedInText = false;
        bool isOtherPage = false;
        bool isReplaced = false;
        bool isReplacing = false;

        C_Search_Options options;
        List<CPDFEditTextFindSelection> editTextFindSelectionList;
        CPDFEditTextFindSelection editTextFindSelection;
        CPDFEditPage findSelectionEditPage;

        string searchText;

        internal WriteableBitmap LastRenderImage = null;
        internal WriteableBitmap LastViewImage = null;
        internal Rect LastViewRect = new Rect();

        private TextEditVisual previousEditVisual;
        private TextEditVisual editVisual;
        #endregion

        #region CalcMoveEditBound
        /// <summary>
        /// Returns the offset, adjusted so that the padded rectangle, once shifted by it, keeps a
        /// margin of BOUND (2) inside PageBound. The left and top checks run first, so when the
        /// block is wider or taller than the page, the right and bottom checks win. Example:
        /// maxRect.Left 10, padding 0, offset X -20 and PageBound.Left 0 give newLeft -10. That is
        /// clamped to 2, so the returned X is 2 - 10 = -8.
        /// </summary>
        private Point CalcMoveEditBound(Rect maxRect, Point offsetPoint, Rect PageBound, double outBoundPadding)
        {
            const double BOUND = 2;

            double left = maxRect.Left - outBoundPadding;
            double right = maxRect.Right + outBoundPadding;
            double top = maxRect.Top - outBoundPadding;
            double bottom = maxRect.Bottom + outBoundPadding;

            double newLeft = left;
            double newRight = right;
            double newTop = top;
            double newBottom = bottom;

            {
                // MOVE
                newLeft = left + offsetPoint.X;
                newRight = right + offsetPoint.X;
                newTop = top + offsetPoint.Y;
                newBottom = bottom + offsetPoint.Y;

                // When the left edge is clamped, newRight is rebuilt from the new left, so the
                // right-edge test below sees the shifted block rather than the unclamped one.
                if (newLeft < PageBound.Left + BOUND)
                {
                    newLeft = PageBound.Left + BOUND;
                    newRight = maxRect.Width + newLeft;
                }

                if (newTop < PageBound.Top + BOUND)
                {
                    newTop = PageBound.Top + BOUND;
                    newBottom = maxRect.Height + newTop;
                }

                if (newRight > PageBound.Right - BOUND)
                {
                    newLeft = PageBound.Right - maxRect.Width - BOUND;
                }

                if (newBottom > PageBound.Bottom - BOUND)
                {
                    newTop = PageBound.Bottom - maxRect.Height - BOUND;
                }

                // Only the shift of the top-left corner is returned; newRight and newBottom serve
                // just for the overflow tests.
                offsetPoint = new Point(newLeft - left, newTop - top);
            }

            return offsetPoint;
        }

        /// <summary>
        /// Registers a visual through visualControlList.AddPrior and as both a visual and a logical
        /// child of this panel. The Contains guard makes repeated calls harmless. This matters
        /// because DrawPDFEditOutBounds calls this on every drag step, and WPF rejects adding a
        /// visual that already has a parent.
        /// </summary>
        internal void AddPriorChild(DrawingVisual priorChild)
        {
            if (!this.visualControlList.Contains(priorChild))
            {
                this.visualControlList.AddPrior(priorChild);

                this.AddVisualChild(priorChild);
                this.AddLogicalChild(priorChild);
            }
        }

        /// <summary>
        /// Decides whether dragging handle controlIndex by movePoint keeps the resized rectangle
        /// inside boundRect. It returns false for an empty or zero-sized rectangle. Judging from
        /// which edges each case moves, the handles are 1 top-left, 2 left-middle, 3 bottom-left, 4
        /// bottom-middle, 5 bottom-right, 6 right-middle, 7 top-right and 8 top-middle. Any other
        /// index leaves the rectangle unchanged. The math must stay identical to DrawPDFEditResize,
        /// or the check and the drawing will disagree.
        /// </summary>
        private bool CanResizeBound(int controlIndex, Point movePoint, Rect maxRect, Rect boundRect)
        {
            if (maxRect == Rect.Empty || maxRect.Width == 0 || maxRect.Height == 0)
            {
                return false;
            }

            // Both ratios keep the aspect ratio during a resize. For a 100x50 rectangle, ratioHW
            // is 0.5 and ratioWH is 2.
            double ratioHW = maxRect.Width > 0 ? (maxRect.Height / maxRect.Width) : 1;
            double ratioWH = maxRect.Height > 0 ? (maxRect.Width / maxRect.Height) : 1;

            Point actualMovePoint = movePoint;
            // Handles 1, 2, 3, 5, 6 and 7 keep the pointer's X and derive Y from it; handles 4 and
            // 8 keep Y and derive X. The sign is chosen so that pulling a handle outward grows the
            // box. Example, handle 1 on 100x50 with X -10: Y becomes -5, so left -10 and top -5
            // give a 110x55 rectangle. Handle 7 with X +10 gives Y -5, so right +10 and top -5.
            switch (controlIndex)
            {
                case 1:
                case 5:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? -1 : 1));
                    break;
                case 3:
                case 7:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? 1 : -1));
                    break;
                case 2:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? 1 : -1));
                    break;
                case 6:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? -1 : 1));
                    break;
                case 4:
                    actualMovePoint = new Point(Math.Abs(movePoint.Y) * ratioWH * (movePoint.Y < 0 ? 1 : -1), movePoint.Y);
                    break;
                case 8:
                    actualMovePoint = new Point(Math.Abs(movePoint.Y) * ratioWH * (movePoint.Y < 0 ? -1 : 1), movePoint.Y);
                    break;
            }

            double left = maxRect.Left;
            double top = maxRect.Top;
            double right = maxRect.Right;
            double bottom = maxRect.Bottom;

            // Corner handles move their two adjacent edges. Side handles move their own edge and
            // split the derived change equally between the two perpendicular edges, so the box
            // grows around its centre line. Example, handle 4 on 100x50 with Y +10: ratioWH 2
            // gives X -20, so left -10, right +10 and bottom +10 make a 120x60 rectangle of the
            // same shape.
            switch (controlIndex)
            {
                case 1:
                    left += actualMovePoint.X;
                    top += actualMovePoint.Y;
                    break;
                case 2:
                    left += actualMovePoint.X;
                    top -= actualMovePoint.Y / 2;
                    bottom += actualMovePoint.Y / 2;
                    break;
                case 3:
                    left += actualMovePoint.X;
                    bottom += actualMovePoint.Y;
                    break;
                case 4:
                    bottom += actualMovePoint.Y;
                    left += actualMovePoint.X / 2;
                    right -= actualMovePoint.X / 2;
                    break;
                case 5:
                    right += actualMovePoint.X;
                    bottom += actualMovePoint.Y;
                    break;
                case 6:
                    right += actualMovePoint.X;
                    top -= actualMovePoint.Y / 2;
                    bottom += actualMovePoint.Y / 2;
                    break;
                case 7:
                    right += actualMovePoint.X;
                    top += actualMovePoint.Y;
                    break;
                case 8:
                    top += actualMovePoint.Y;
                    left += actualMovePoint.X / 2;
                    right -= actualMovePoint.X / 2;
                    break;
            }

            // The two-point Rect constructor spans both points even if they are reversed. Any edge
            // that falls outside boundRect rejects the whole resize instead of clipping it.
            Rect NewMoveRect = new Rect(new Point(left, top), new Point(right, bottom));
            if (NewMoveRect.Left < boundRect.Left || NewMoveRect.Top < boundRect.Top || NewMoveRect.Bottom > boundRect.Bottom || NewMoveRect.Right > boundRect.Right)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the offset, adjusted so the padded rectangle stays fully inside PageBound with
        /// no margin. Its size is kept whenever the page is large enough. Example: left 100, right
        /// 200, offset X -150 and PageBound.Left 0 give newLeft -50. That is clamped to 0, so the
        /// returned X is -100. If the block is wider than the page, the later right check overrides
        /// the left one.
        /// </summary>
        private Point CalcMoveBound(Rect maxRect, Point offsetPoint, Rect PageBound, double outBoundPadding)
        {
            double left = maxRect.Left - outBoundPadding;
            double right = maxRect.Right + outBoundPadding;
            double top = maxRect.Top - outBoundPadding;
            double bottom = maxRect.Bottom + outBoundPadding;

            double newLeft = left;
            double newRight = right;
            double newTop = top;
            double newBottom = bottom;

            {
                // MOVE
                newLeft = left + offsetPoint.X;
                newRight = right + offsetPoint.X;
                newTop = top + offsetPoint.Y;
                newBottom = bottom + offsetPoint.Y;

                if (newLeft < PageBound.Left)
                {
                    newRight = right - left + PageBound.Left;
                    newLeft = PageBound.Left;
                }

                if (newTop < PageBound.Top)
                {
                    newBottom = bottom - top + PageBound.Top;
                    newTop = PageBound.Top;
                }

                // These checks run after the left and top clamps, so on an oversized block the
                // right and bottom edges decide the final position.
                if (newRight > PageBound.Right)
                {
                    newLeft = PageBound.Right - (right - left);
                    newRight = PageBound.Right;
                }

                if (newBottom > PageBound.Bottom)
                {
                    newTop = PageBound.Bottom - (bottom - top);
                    newBottom = PageBound.Bottom;
                }

                offsetPoint = new Point(newLeft - left, newTop - top);
            }

            return offsetPoint;
        }

        #endregion

        #region MovePDFEditRect
        /// <summary>
        /// Picks what a drag moves. A hit visual that is outside the selection is dragged on its
        /// own. Otherwise, including when nothing was hit, the MultiSelectEditList instance itself
        /// is passed on, not a copy.
        /// </summary>
        private void MovePDFEditRect(Point currentPoint)
        {
            List<BaseEditVisual> moveEditList = new List<BaseEditVisual>();
            if (HitEditVisual != null && !MultiSelectEditList.Contains(HitEditVisual))
            {
                moveEditList.Add(HitEditVisual);
            }
            else
            {
                moveEditList = MultiSelectEditList;
            }

            MoveSelectedPDFEditRect(currentPoint, moveEditList);
        }

        /// <summary>
        /// Applies one drag step to moveEditList. The first step that counts is reading the handle
        /// index at the press point. A single visual then moves or resizes itself. A group has its
        /// union rectangle clamped (move) or bounds-checked (resize) before every member is
        /// redrawn.
        /// </summary>
        private void MoveSelectedPDFEditRect(Point currentPoint, List<BaseEditVisual> moveEditList)
        {
            double left = 0;
            double top = 0;
            double right = 0;
            double bottom = 0;
            bool isFirst = false;
            bool allImages = true;

            Vector vector = currentPoint - mousePressPoint;
            // Steps shorter than one unit on both axes are ignored, so a plain click does not
            // redraw anything as a drag.
            if (Math.Abs(vector.X) < 1 && Math.Abs(vector.Y) < 1)
            {
                return;
            }
            if (moveEditList.Count == 0)
            {
                return;
            }
            // Hit-testing the press point, not the current point, keeps the same handle for the
            // whole drag, even after the pointer has left it.
            int controlIndex = PDFEditMultiHitTest(mousePressPoint, moveEditList).HitControlIndex;

            if (controlIndex == -1)
            {// OutSide Edits
                return;
            }
            else if (moveEditList.Count == 1)
            {// single select
                BaseEditVisual EditVisual = moveEditList[0];
                // Index 0 is the body: the visual moves itself from the absolute pointer position.
                // Any other index is a resize handle, driven by the offset from the press point.
                if (controlIndex == 0)
                {// move
                    EditVisual.HandleSelectMove(currentPoint);
                }
                else
                {
                    EditVisual.ControlPointIndex = controlIndex;
                    // A visual already in the selection gets ActiveMove, while a lone hit visual
                    // gets Move. The state is set before the redraw below.
                    if (MultiSelectEditList.Contains(EditVisual))
                    {
                        EditVisual.StatueActive = ActiveStatue.ActiveMove;
                    }
                    else
                    {
                        EditVisual.StatueActive = ActiveStatue.Move;
                    }
                    EditVisual.HandleBlockMove(new Point(currentPoint.X - mousePressPoint.X, currentPoint.Y - mousePressPoint.Y));

                    // The draw calls must stay in this OpenDraw, Draw, CloseDraw order, because
                    // drawing happens between opening and closing the visual's context.
                    EditVisual.OpenDraw();
                    EditVisual.Draw();
                    EditVisual.CloseDraw();
                }
            }
            else
            {// Multi Select
                // For a group, a body hit of 0 becomes 9, the index DrawMoveBounds treats as a
                // whole-block move with guides on all four edges.
                if (controlIndex == 0)
                {
                    controlIndex = 9;
                }

                // Builds the union of all PaintRects, seeded by the first item. allImages turns
                // false as soon as any member is a TextEditVisual, which later limits the handles
                // that are drawn.
                foreach (BaseEditVisual item in moveEditList)
                {
                    if (allImages && item is TextEditVisual)
                    {
                        allImages = false;
                    }
                    if (!isFirst)
                    {
                        left = item.PaintRect.Left;
                        top = item.PaintRect.Top;
                        right = item.PaintRect.Right;
                        bottom = item.PaintRect.Bottom;

                        isFirst = true;
                    }
                    else
                    {
                        left = Math.Min(left, item.PaintRect.Left);
                        top = Math.Min(top, item.PaintRect.Top);
                        right = Math.Max(right, item.PaintRect.Right);
                        bottom = Math.Max(bottom, item.PaintRect.Bottom);
                    }
                }

                // The offset is converted with GetDpiRelatedPoint to match the PaintRect union. It
                // is converted back with GetDpiUnrelatedPoint or GetDpiUnrelatedRect before being
                // handed to the visuals or drawn.
                var actualMovePoint = Helpers.GetDpiRelatedPoint(new Point(currentPoint.X - mousePressPoint.X, currentPoint.Y - mousePressPoint.Y));

                Rect actualMoveRect = new Rect(left, top, right - left, bottom - top);

                if (controlIndex == 9)
                {
                    // A group move is clamped, with zero padding, to the PaintOffset rectangle of
                    // the first item, so the whole block stops at its edges together.
                    Point movePoint = CalcMoveBound(actualMoveRect, actualMovePoint, moveEditList[0].PaintOffset, 0);
                    DrawPDFEditMove(movePoint, actualMoveRect, allImages, moveEditList);
                }
                else
                {
                    // A group resize is drawn only when the whole result stays inside that
                    // rectangle. Otherwise nothing is redrawn on this step and the previous frame
                    // stays visible.
                    if (CanResizeBound(controlIndex, actualMovePoint, actualMoveRect, moveEditList[0].PaintOffset))
                    {
                        DrawPDFEditResize(controlIndex, actualMovePoint, actualMoveRect, moveEditList[0].PaintOffset, allImages, moveEditList);
                    }
                }
            }
        }

        /// <summary>
        /// Shifts every member of a group by the same clamped offset and redraws it in its
        /// multi-active state. While the context of the last member is still open, it also draws
        /// the moved frame, the guides and the overlay around the original union.
        /// </summary>
        private void DrawPDFEditMove(Point movePoint, Rect maxRect, bool allImages, List<BaseEditVisual> hitEditList)
        {
            int lastIndex = hitEditList.Count - 1;
            double left = maxRect.Left;
            double top = maxRect.Top;
            double right = maxRect.Right;
            double bottom = maxRect.Bottom;

            for (int i = 0; i <= lastIndex; i++)
            {
                BaseEditVisual EditVisual = hitEditList[i];
                EditVisual.ControlPointIndex = 9;
                EditVisual.StatueActive = ActiveStatue.ActiveMove;
                // movePoint is in the DPI-related space of the union rectangle, so it is converted
                // back before the visual applies it.
                EditVisual.HandleBlockMove(Helpers.GetDpiUnrelatedPoint(movePoint));

                EditVisual.OpenDraw();
                EditVisual.DrawActiveMulti();
                // Only the last member draws the shared frame. It has to happen before CloseDraw,
                // because it paints into that member's DrawDC.
                if (i == lastIndex)
                {
                    // The frame is the union shifted by movePoint and grown by Padding on every
                    // side. Example: union (10,20)-(110,70), movePoint (5,5) and Padding 2 give
                    // Rect(13,23,104,54).
                    Rect boundRect = new Rect(left + movePoint.X - EditVisual.Padding, top + movePoint.Y - EditVisual.Padding, (right - left) + 2 * EditVisual.Padding, (bottom - top) + 2 * EditVisual.Padding);
                    boundRect = Helpers.GetDpiUnrelatedRect(boundRect);
                    DrawMoveBounds(EditVisual.DrawDC, 9, CommonDrawData.MovePen, CommonDrawData.MoveBrush, boundRect);
                    DrawPDFEditOutBounds(maxRect, allImages, EditVisual);
                }
                EditVisual.CloseDraw();
            }
        }

        /// <summary>
        /// Resizes a group around handle controlIndex, using the same aspect-ratio math as
        /// CanResizeBound. Each member is then mapped into the new rectangle in proportion to its
        /// place in the old one, and the result is stored in MultiMoveRect for MovePDFEditSave to
        /// commit. It returns early for an empty or zero-sized union.
        /// </summary>
        private void DrawPDFEditResize(int controlIndex, Point movePoint, Rect maxRect, Rect boundRect, bool allImages, List<BaseEditVisual> hitEditList)
        {
            if (maxRect == Rect.Empty || maxRect.Width == 0 || maxRect.Height == 0)
            {
                return;
            }

            double ratioHW = maxRect.Width > 0 ? (maxRect.Height / maxRect.Width) : 1;
            double ratioWH = maxRect.Height > 0 ? (maxRect.Width / maxRect.Height) : 1;

            Point actualMovePoint = movePoint;
            switch (controlIndex)
            {
                case 1:
                case 5:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? -1 : 1));
                    break;
                case 3:
                case 7:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? 1 : -1));
                    break;
                case 2:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? 1 : -1));
                    break;
                case 6:
                    actualMovePoint = new Point(movePoint.X, Math.Abs(movePoint.X) * ratioHW * (movePoint.X < 0 ? -1 : 1));
                    break;
                case 4:
                    actualMovePoint = new Point(Math.Abs(movePoint.Y) * ratioWH * (movePoint.Y < 0 ? 1 : -1), movePoint.Y);
                    break;
                case 8:
                    actualMovePoint = new Point(Math.Abs(movePoint.Y) * ratioWH * (movePoint.Y < 0 ? -1 : 1), movePoint.Y);
                    break;
            }

            double left = maxRect.Left;
            double top = maxRect.Top;
            double right = maxRect.Right;
            double bottom = maxRect.Bottom;

            switch (controlIndex) {
            case 1:
                left += actualMovePoint.X;
                top += actualMovePoint.Y;
                break;
            case 2:
                left += actualMovePoint.X;
                top -= actualMovePoint.Y / 2;
                bottom += actualMovePoint.Y / 2;
                break;
            case 3:
                left += actualMovePoint.X;
                bottom += actualMovePoint.Y;
                break;
            case 4:
                bottom += actualMovePoint.Y;
                left += actualMovePoint.X / 2;
                right -= actualMovePoint.X / 2;
                break;
            case 5:
                right += actualMovePoint.X;
                bottom += actualMovePoint.Y;
                break;
            case 6:
                right += actualMovePoint.X;
                top -= actualMovePoint.Y / 2;
                bottom += actualMovePoint.Y / 2;
                break;
            case 7:
                right += actualMovePoint.X;
                top += actualMovePoint.Y;
                break;
            case 8:
                top += actualMovePoint.Y;
                left += actualMovePoint.X / 2;
                right -= actualMovePoint.X / 2;
                break;
            }

            Rect moveRect = new Rect(new Point(left, top), new Point(right, bottom));
            // Intersect trims the new rectangle to boundRect. CanResizeBound has already checked
            // it against the same rectangle before this is called.
            moveRect.Intersect(boundRect);

            int lastIndex = hitEditList.Count - 1;
            for (int i = 0; i <= hitEditList.Count - 1; i++)
            {
                BaseEditVisual EditVisual = hitEditList[i];

                // Each member keeps its relative position and size. Example: old union 0 to 100
                // wide, new union 0 to 200, member from 25 to 50. resizedLeft = 200 * 25 / 100 + 0
                // = 50, and resizedRight = 200 - 2 * 50 = 100, so the member spans 50 to 100.
                double leftOffset = EditVisual.PaintRect.Left - maxRect.Left;
                double resizedLeft = moveRect.Width * leftOffset / maxRect.Width + moveRect.Left;

                double rightOffset = maxRect.Right - EditVisual.PaintRect.Right;
                double resizedRight = moveRect.Right - moveRect.Width / maxRect.Width * rightOffset;

                double topOffset = EditVisual.PaintRect.Top - maxRect.Top;
                double resizedTop = moveRect.Height * topOffset / maxRect.Height + moveRect.Top;

                double bottomOffset = maxRect.Bottom - EditVisual.PaintRect.Bottom;
                double resizedBottom = moveRect.Bottom - moveRect.Height / maxRect.Height * bottomOffset;

                Rect newMoveRect = new Rect(resizedLeft, resizedTop, resizedRight - resizedLeft, resizedBottom - resizedTop);

                // A member whose mapped rectangle has no area is neither stored nor redrawn. The
                // frame and overlay are drawn only if the last member passes this test.
                if (newMoveRect != Rect.Empty && newMoveRect.Width > 0 && newMoveRect.Height > 0)
                {
                    EditVisual.MultiMoveRect = newMoveRect;
                    var drawDC = EditVisual.OpenDraw();
                    EditVisual.DrawActiveMulti();
                    // The fill shows the member's new box over its current drawing.
                    drawDC?.DrawRectangle(CommonDrawData.MoveBrush, null, Helpers.GetDpiUnrelatedRect(newMoveRect));

                    if (lastIndex == i)
                    {
                        DrawMoveBounds(EditVisual.DrawDC, controlIndex, CommonDrawData.MovePen, CommonDrawData.MoveBrush, Helpers.GetDpiUnrelatedRect(moveRect));
                        DrawPDFEditOutBounds(maxRect, allImages, EditVisual);
                    }
                    EditVisual.CloseDraw();
                }
            }
        }
        /// <summary>
        /// Draws the group overlay into MultiActiveBoundView: a covered rectangle around maxRect,
        /// grown by the visual's Padding, with round control points on its corners and side
        /// midpoints. It is used both while dragging and after selection.
        /// </summary>
        private void DrawPDFEditOutBounds(Rect maxRect, bool allImages, BaseEditVisual editVisual)
        {
            if (this.MultiActiveBoundView == null)
            {
                // The overlay is created on first use and then reused. AddPriorChild attaches it
                // to the panel only once.
                MultiActiveBoundView = new MultiActiveVisual(); ;
            }
            AddPriorChild(MultiActiveBoundView);

            // RenderOpen replaces the overlay's previous content, so each call draws a fresh frame
            // instead of stacking frames.
            DrawingContext drawContext = MultiActiveBoundView.RenderOpen();

            Rect paintRect = new Rect(maxRect.Left - editVisual.Padding, maxRect.Top - editVisual.Padding, maxRect.Width + 2 * editVisual.Padding, maxRect.Height + 2 * editVisual.Padding);
            paintRect = Helpers.GetDpiUnrelatedRect(paintRect);

            Pen activePen = CommonDrawData.ActivePen;
            drawContext.DrawRectangle(CommonDrawData.CoverBrush, activePen, paintRect);

            // Positions 1 and 5 in the points list below are the left-middle and right-middle
            // points.
            List<int> arrowsControlPoints = new List<int> { 1, 5 };
            // The points run anticlockwise from the top-left corner: top-left, left-middle,
            // bottom-left, bottom-middle, bottom-right, right-middle, top-right, top-middle.
            var points = new List<Point>()
            {
                new Point(paintRect.Left, paintRect.Top),
                new Point(paintRect.Left, paintRect.Top + ((paintRect.Bottom - paintRect.Top) / 2)),
                new Point(paintRect.Left, paintRect.Bottom),
                new Point((paintRect.Left + paintRect.Right) / 2, paintRect.Bottom),
                new Point(paintRect.Right, paintRect.Bottom),
                new Point(paintRect.Right, paintRect.Top + ((paintRect.Bottom - paintRect.Top) / 2)),
                new Point(paintRect.Right, paintRect.Top),
                new Point((paintRect.Left + paintRect.Right) / 2, paintRect.Top)
            };
            
            GeometryGroup controlPointGeometryGroup = new GeometryGroup();
            for (int i = 0; i < 8; i++)
            {
                // Groups that contain any text get only the two side handles; image-only groups
                // get all eight.
                if (allImages || arrowsControlPoints.Contains(i))
                {
                    EllipseGeometry upColorCircleGeometry = new EllipseGeometry();
                    upColorCircleGeometry.RadiusX = editVisual.ControlRadius;
                    upColorCircleGeometry.RadiusY = editVisual.ControlRadius;
                    upColorCircleGeometry.Center = new Point(points[i].X, points[i].Y);
                    controlPointGeometryGroup.Children.Add(upColorCircleGeometry);
                }
            }

            // The circles are filled with the pen's own brush and outlined with the same pen.
            drawContext.DrawGeometry(activePen.Brush, activePen, controlPointGeometryGroup);

            drawContext.Close();
        }
        #endregion

        #region MovePDFEditSave
        /// <summary>
        /// Runs at the end of a press or drag. It first updates MultiSelectEditList from the hit
        /// visual, the Ctrl keys and whether the mouse moved, raising the active or multi-active
        /// events. It then saves each changed visual, pushes the undo history, repaints the changed
        /// area for groups and redraws the selection.
        /// </summary>
        private void MovePDFEditSave()
        {
            // A press on empty space clears the selection. ToolManager.MouseUpClear is flagged
            // only when there was something to clear.
            if (HitEditVisual == null && !IsHitOnMultiSelect)
            {
                if (MultiSelectEditList.Count > 0)
                {
                    ToolManager.MouseUpClear = true;
                }
                ClearSelectPDFEdit(true);
                return;
            }

            if (HitEditVisual != null)
            {
                if (MultiSelectEditList != null && MultiSelectEditList.Count > 0)
                {
                    // If the selection spans several pages, or lies on a page other than the hit
                    // visual's, it is cleared. Whatever selection is kept from here on holds only
                    // visuals on the hit visual's page.
                    var pages = MultiSelectEditList.AsEnumerable().Select(x => x.PageIndex).Distinct().ToList();
                    if (pages.Count > 1 || !pages.Contains(HitEditVisual.PageIndex))
                    {
                        ClearSelectPDFEdit(true);
                    }
                }

                // Without Ctrl, a click that did not move the pointer on an unselected visual
                // makes that visual the only selection and reports it.
                if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    if (!IsMouseMoved && !MultiSelectEditList.Contains(HitEditVisual))
                    {
                        ClearSelectPDFEdit(true);
                        MultiSelectEditList.Add(HitEditVisual);
                        InvokePDFEditActiveHandler(HitEditVisual.GetPDFEditEvent());
                    }

                    if (IsMouseMoved)
                    {
                        // A moved image whose offset is still zero counts as unmoved and becomes
                        // the only selection. Any other moved visual that is not selected is
                        // redrawn as NoActive.
                        if (HitEditVisual.EditType == CPDFEditType.EditImage && (HitEditVisual.OffsetPos.X == 0 && HitEditVisual.OffsetPos.Y == 0))
                        {
                            ClearSelectPDFEdit(true);
                            MultiSelectEditList.Add(HitEditVisual);
                            InvokePDFEditActiveHandler(HitEditVisual.GetPDFEditEvent());
                        }
                        else
                        {
                            if (!MultiSelectEditList.Contains(HitEditVisual))
                            {
                                HitEditVisual.StatueActive = ActiveStatue.NoActive;
                                HitEditVisual.OpenDraw();
                                HitEditVisual.Draw();
                                HitEditVisual.CloseDraw();
                            }
                        }
                    }
                }
                else
                {// ctrl down
                    // With Ctrl held, the hit visual's membership is toggled. When
                    // EnableMultiSelectEdit is off, the old selection is cleared first, so at most
                    // the new visual remains selected.
                    if (!MultiSelectEditList.Contains(HitEditVisual))
                    {
                        if (!EnableMultiSelectEdit)
                        {
                            ClearSelectPDFEdit(true);
                        }
                        MultiSelectEditList.Add(HitEditVisual);
                    }
                    else
                    {
                        MultiSelectEditList.Remove(HitEditVisual);
                        HitEditVisual.StatueActive = ActiveStatue.NoActive;
                        HitEditVisual.OpenDraw();
                        HitEditVisual.Draw();
                        HitEditVisual.CloseDraw();
                    }

                    // Visuals whose GetPDFEditEvent returns null are left out. One event raises
                    // the single-active handler, several raise the multi-active handler, and none
                    // raises neither.
                    List<PDFEditEvent> events = new List<PDFEditEvent>();
                    foreach (var item in MultiSelectEditList)
                    {
                        var e = item.GetPDFEditEvent();
                        if (e != null)
                        {
                            events.Add(e);
                        }
                    }
                    if (events.Count == 1)
                    {
                        InvokePDFEditActiveHandler(events[0]);
                    }
                    if (events.Count > 1)
                    {
                        InvokePDFEditMultiActiveHandler(events);
                    }
                }
            }

            // Saving covers the whole selection only when the hit visual belongs to it or the
            // press was on the group. A copy is taken, so the saved set is fixed for the loop
            // below.
            List<BaseEditVisual> saveEditList = new List<BaseEditVisual>();
            if (MultiSelectEditList.Contains(HitEditVisual) || IsHitOnMultiSelect)
            {
                saveEditList = new List<BaseEditVisual>(MultiSelectEditList);
            }
            else
            {
                if (HitEditVisual != null)
                {
                    saveEditList.Add(HitEditVisual);
                }
            }

            if (saveEditList.Count == 0)
            {
                return;
            }
            else if (saveEditList.Count == 1)
            {
                BaseEditVisual EditVisual = saveEditList[0];
                // A single visual is saved only if it carries a non-zero move offset. An undo
                // entry is added only when the save succeeds and produces one.
                if (EditVisual.OffsetPos.X != 0 || EditVisual.OffsetPos.Y != 0)
                {
                    if (EditVisual.SaveChange(this.ZoomFactor))
                    {
                        UndoHistoryItem undoHistoryItem = EditVisual.AddHistoryChange();
                        if (undoHistoryItem != null)
                        {
                            this.UndoManager?.AddChange(undoHistoryItem);
                        }
                    }
                }

                PDFEditMultiSelectProcess();
                return;
            }
            else
            {
                // All entries from a group go into one UndoHistoryItemGroup, so a single undo
                // reverts every member together.
                UndoHistoryItemGroup undoHistoryItemGroup = new UndoHistoryItemGroup();

                Rect allModifyRect = Rect.Empty;
                foreach (BaseEditVisual EditVisual in saveEditList)
                {
                    // A resize stored by DrawPDFEditResize is saved first. Its changed rectangle
                    // joins allModifyRect only when an undo entry was produced.
                    if (EditVisual.MultiMoveRect != Rect.Empty)
                    {
                        if (EditVisual.MultiMoveRect.Width > 0 && EditVisual.MultiMoveRect.Height > 0)
                        {
                            Rect changeRectPoint = Rect.Empty;
                            if (EditVisual.SaveMultiResizeChange(this.ZoomFactor, out changeRectPoint))
                            {
                                UndoHistoryItem undoHistoryItem2 = EditVisual.AddHistoryChange();
                                if (undoHistoryItem2 != null)
                                {
                                    // Rect.Union on an empty rectangle yields the other rectangle,
                                    // so starting from Rect.Empty makes the first change the seed
                                    // of the total.
                                    allModifyRect.Union(changeRectPoint);
                                    undoHistoryItemGroup.HistoryItemList.Add(undoHistoryItem2);
                                }
                            }
                        }
                    }

                    // Visuals with no move offset skip the move save; any resize was already
                    // handled above.
                    if (EditVisual.OffsetPos.X == 0 && EditVisual.OffsetPos.Y == 0)
                    {
                        continue;
                    }

                    bool isSaved = false;

                    if (saveEditList.Count == 1)
                    {
                        isSaved = EditVisual.SaveChange(ZoomFactor);
                    }
                    else
                    {
                        var outRect1 = Rect.Empty;
                        isSaved = EditVisual.SaveMultiMovedChange(ZoomFactor, out outRect1);
                        allModifyRect.Union(outRect1);
                    }

                    if (isSaved)
                    {
                        UndoHistoryItem undoHistoryItem = EditVisual.AddHistoryChange();
                        if (undoHistoryItem != null)
                        {
                            undoHistoryItemGroup.HistoryItemList.Add(undoHistoryItem);
                        }
                    }
                }

                // The group is pushed only when it holds at least one entry, so a release without
                // changes adds nothing to undo.
                if (undoHistoryItemGroup.HistoryItemList.Count > 0)
                {
                    this.UndoManager?.AddChange(undoHistoryItemGroup);
                }

                if (!allModifyRect.IsEmpty && allModifyRect.Width > 0 && allModifyRect.Height > 0)
                {
                    BaseEditVisual EditVisual = saveEditList[0];

                    // allModifyRect is in units of 72 per inch and is scaled to paint units by
                    // Helpers.Dpi and ZoomFactor. Example: 144 wide at Dpi 96 and zoom 1 gives 144
                    // / 72 * 96 = 192.
                    Rect allPaintRect = new Rect(allModifyRect.Left / 72 * Helpers.Dpi * ZoomFactor, allModifyRect.Top / 72 * Helpers.Dpi * ZoomFactor, allModifyRect.Width / 72 * Helpers.Dpi * ZoomFactor, allModifyRect.Height / 72 * Helpers.Dpi * ZoomFactor);
                    // One repaint of the combined area, routed through the first visual, covers
                    // every member that changed.
                    EditVisual.PaintChange(allPaintRect, allPaintRect);
                }

                PDFEditMultiSelectProcess();
            }
        }
        #endregion

        #region DrawMoveBounds
        /// <summary>
        /// Draws feedback for the rectangle being dragged. With DrawGuidesLine on, viewport-wide
        /// guide lines run along the edges that handle controlIndex moves (all four edges for 9),
        /// and the rectangle is filled. Otherwise the rectangle is only outlined with the pen. The
        /// null-conditional calls make a missing drawing context draw nothing.
        /// </summary>
        private void DrawMoveBounds(DrawingContext drawDc, int controlIndex, Pen activePen, Brush moveBrush, Rect moveRect)
        {
            if (CommonDrawData.DrawGuidesLine)
            {
                // The pairs follow the handle layout: 1 top and left, 3 bottom and left, 5 bottom
                // and right, 7 top and right. Side handles get a single line on their own edge.
                switch (controlIndex)
                {
                    case 8:
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Top), new Point(ViewportWidth, moveRect.Top));
                        break;
                    case 7:
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Top), new Point(ViewportWidth, moveRect.Top));
                        drawDc?.DrawLine(activePen, new Point(moveRect.Right, 0), new Point(moveRect.Right, ViewportHeight));
                        break;
                    case 6:
                        drawDc?.DrawLine(activePen, new Point(moveRect.Right, 0), new Point(moveRect.Right, ViewportHeight));
                        break;
                    case 5:
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Bottom), new Point(ViewportWidth, moveRect.Bottom));
                        drawDc?.DrawLine(activePen, new Point(moveRect.Right, 0), new Point(moveRect.Right, ViewportHeight));
                        break;
                    case 4:
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Bottom), new Point(ViewportWidth, moveRect.Bottom));
                        break;
                    case 3:
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Bottom), new Point(ViewportWidth, moveRect.Bottom));
                        drawDc?.DrawLine(activePen, new Point(moveRect.Left, 0), new Point(moveRect.Left, ViewportHeight));
                        break;
                    case 2:
                        drawDc?.DrawLine(activePen, new Point(moveRect.Left, 0), new Point(moveRect.Left, ViewportHeight));
                        break;
                    case 1:
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Top), new Point(ViewportWidth, moveRect.Top));
                        drawDc?.DrawLine(activePen, new Point(moveRect.Left, 0), new Point(moveRect.Left, ViewportHeight));
                        break;
                    case 9:
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Top), new Point(ViewportWidth, moveRect.Top));
                        drawDc?.DrawLine(activePen, new Point(0, moveRect.Bottom), new Point(ViewportWidth, moveRect.Bottom));
                        drawDc?.DrawLine(activePen, new Point(moveRect.Left, 0), new Point(moveRect.Left, ViewportHeight));
                        drawDc?.DrawLine(activePen, new Point(moveRect.Right, 0), new Point(moveRect.Right, ViewportHeight));
                        break;
                }

                drawDc?.DrawRectangle(moveBrush, null, moveRect);
            }
            else
            {
                drawDc?.DrawRectangle(null, activePen, moveRect);
            }
        }

        #endregion

        #region PDFEditMultiSelectProcess
        /// <summary>
        /// Redraws the settled selection. One visual is drawn as Actived. Two or more are drawn as
        /// ActivedMulti and framed by the overlay around their union. The overlay is removed
        /// whenever fewer than two remain.
        /// </summary>
        internal void PDFEditMultiSelectProcess()
        {
            // Removing the overlay first means a shrunk selection does not leave the old group
            // frame on screen.
            if (MultiSelectEditList.Count <= 1)
            {
                RemoveVisual(MultiActiveBoundView);
            }
            if (MultiSelectEditList.Count == 0)
            {
                return;
            }
            else if (MultiSelectEditList.Count == 1)
            {
                BaseEditVisual EditVisual = MultiSelectEditList[0];
                EditVisual.StatueActive = ActiveStatue.Actived;
                EditVisual.OpenDraw();
                EditVisual.Draw();
                EditVisual.CloseDraw();
            }
            else
            {
                double left = 0;
                double top = 0;
                double right = 0;
                double bottom = 0;
                bool isFirst = false;

                bool allImages = true;

                // The union and allImages are built the same way as in MoveSelectedPDFEditRect, so
                // the settled frame matches the one shown while dragging.
                foreach (BaseEditVisual editVisual in MultiSelectEditList)
                {
                    if (allImages && editVisual is TextEditVisual)
                    {
                        allImages = false;
                    }
                    if (!isFirst)
                    {
                        left = editVisual.PaintRect.Left;
                        top = editVisual.PaintRect.Top;
                        right = editVisual.PaintRect.Right;
                        bottom = editVisual.PaintRect.Bottom;

                        isFirst = true;
                    }
                    else
                    {
                        left = Math.Min(left, editVisual.PaintRect.Left);
                        top = Math.Min(top, editVisual.PaintRect.Top);
                        right = Math.Max(right, editVisual.PaintRect.Right);
                        bottom = Math.Max(bottom, editVisual.PaintRect.Bottom);
                    }
                }

                var lastIndex = MultiSelectEditList.Count - 1;
                for (int i = 0; i <= lastIndex; i++)
                {
                    BaseEditVisual EditVisual = MultiSelectEditList[i];
                    EditVisual.StatueActive = ActiveStatue.ActivedMulti;
                    EditVisual.OpenDraw();
                    EditVisual.DrawActiveMulti();
                    EditVisual.CloseDraw();
                    // The overlay is drawn once, after the loop reaches the last member, using
                    // that member's Padding and ControlRadius.
                    if (lastIndex == i)
                    {
                        DrawPDFEditOutBounds(new Rect(left, top, right - left, bottom - top), allImages, EditVisual);
                    }
                }
            }
        }
        #endregion
    }
}
