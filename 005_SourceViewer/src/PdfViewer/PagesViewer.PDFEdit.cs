/*
 * Handles PDF content editing inside the page panel. It hit-tests the selected edit visuals
 * against their own handles or a shared group frame, chooses the cursor, and tracks hover, press
 * and right-click state on edit visuals. It clears the selection, aligns or distributes several
 * selected visuals with one grouped undo step, and wires the clipboard, play and paste-match-style
 * commands. The methods share MultiSelectEditList, hoverEdit, HitEditVisual and
 * LastPDFEditArgsList. Hover and press change these fields, and the cursor, alignment and command
 * methods read them back. The commands only route here after BindCommand has run.
 */
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using GalleFen.PDFAnnotation;
using GalleFen.Import;
using MiveVo.AnnotView;
using Point = System.Windows.Point;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// 当前显示的pages的panel
    /// </summary>
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        #region PDF Edit

        /// <summary>
        /// 复数个控制点命中检测的功能
        /// </summary>
        /// <param name="mousePos"></param>
        /// <param name="hitEditList"></param>
        /// <returns></returns>
        internal PDFEditHitResult PDFEditMultiHitTest(Point mousePos, List<BaseEditVisual> hitEditList)
        {
            //输出点命中结果
            PDFEditHitResult PDFEditHitResult = new PDFEditHitResult();
            //如果只包含一个对象
            if (hitEditList.Count == 1)
            {
                // With one visual, handle numbering is left to that visual's own
                // ControlPointHitTest. The method returns before HitOnMulti is touched, so a
                // single-visual hit never reports HitOnMulti.
                BaseEditVisual currHitEdit = hitEditList[0];
                PDFEditHitResult.HitControlIndex = currHitEdit.ControlPointHitTest(mousePos);
                PDFEditHitResult.HitEditVisual = currHitEdit;
                return PDFEditHitResult;
            }
            // For several visuals, the mouse is tested against one frame built around their
            // combined PaintRect, not against each visual separately.
            if (hitEditList.Count > 1)
            {
                //如果包含多个对象
                //首先获取这个组合对象的边界
                double left = default(double), top = default(double), right = default(double), bottom = default(double);
                // gotFlag records whether the first rectangle has seeded the bounds. Without it,
                // Min and Max would start from zero and stretch the frame toward the origin.
                bool gotFlag = false;
                //在没有被锁定的元素中是否包含文本
                bool containsText = true;
                foreach (BaseEditVisual bEdit in hitEditList)
                {
                    // containsText starts true and turns false as soon as any TextEditVisual is
                    // met. After the loop it is true only when the group holds no text visual.
                    if (containsText && bEdit is TextEditVisual)
                    {
                        containsText = false;
                    }
                    if (!gotFlag)
                    {
                        left = bEdit.PaintRect.Left;
                        top = bEdit.PaintRect.Top;
                        right = bEdit.PaintRect.Right;
                        bottom = bEdit.PaintRect.Bottom;
                        gotFlag = true;
                    }
                    else
                    {
                        // Example: PaintRects (100,50)-(150,90) and (120,80)-(200,150) give left
                        // 100, top 50, right 200 and bottom 150.
                        left = Math.Min(left, bEdit.PaintRect.Left);
                        top = Math.Min(top, bEdit.PaintRect.Top);
                        right = Math.Max(right, bEdit.PaintRect.Right);
                        bottom = Math.Max(bottom, bEdit.PaintRect.Bottom);
                    }
                }
                //调整10个控制点的位置
                int controlCount = hitEditList.Count - 1;
                // Padding and ControlRadius are read from the last visual in the list and applied
                // to the whole group frame.
                BaseEditVisual currentEdit = hitEditList[controlCount];
                //控制点的画布赋值范围
                Rect MultiRect = new Rect((int)(left - currentEdit.Padding), (int)(top - currentEdit.Padding),
                 (int)(right - left + 2 * currentEdit.Padding), (int)(bottom - top + 2 * currentEdit.Padding));
                // MultiRect is the union grown by Padding on every side, and InnerMultiRect is the
                // bare union; both truncate to whole units. With the union above and Padding 4,
                // MultiRect is (96, 46, 108, 108) and InnerMultiRect is (100, 50, 100, 100).
                Rect InnerMultiRect = new Rect((int)(left), (int)(top),
                (int)(right - left), (int)(bottom - top));
                //遍历计算10个命中情况
                List<Point> points = new List<Point>() {
                            new Point(MultiRect.Left,MultiRect.Top),//左上
                            new Point(MultiRect.Left,(MultiRect.Top+MultiRect.Bottom)/2),//左中
                            new Point(MultiRect.Left,MultiRect.Bottom),//左下
                            new Point((MultiRect.Left+MultiRect.Right)/2,MultiRect.Bottom),//中下
                            new Point(MultiRect.Right,MultiRect.Bottom),//右下
                            new Point(MultiRect.Right,(MultiRect.Top+MultiRect.Bottom)/2),//右中
                            new Point(MultiRect.Right,MultiRect.Top),//右上
                            new Point((MultiRect.Left+MultiRect.Right)/2,MultiRect.Top),//中上
                        };
                // The mouse position is converted with GetDpiRelatedPoint before it is compared
                // with the frame built from PaintRect values.
                Point currentPointDpi = Helpers.GetDpiRelatedPoint(mousePos);
                //当前允许拉伸的控制点类型
                List<int> supportRectList = new List<int>() { 1,5 };
                // Handles are tried in list order: top-left, left-middle, bottom-left,
                // bottom-middle, bottom-right, right-middle, top-right, top-middle, numbered 1 to
                // 8. The first one within the radius wins.
                foreach (Point point in points)
                {
                    // Squared distance is compared with the squared ControlRadius, which avoids a
                    // square root. The test is strict: with radius 5, an offset of (3,4) gives 25
                    // and misses, while (3,3) gives 18 and hits.
                    if ((currentPointDpi.X - point.X) * (currentPointDpi.X - point.X) + (currentPointDpi.Y - point.Y) * (currentPointDpi.Y - point.Y) < currentEdit.ControlRadius * currentEdit.ControlRadius)
                    {
                        // IndexOf returns the first equal Point, so if handles coincide (a
                        // zero-size union with zero Padding) the lowest number is reported.
                        int cPointIndex = points.IndexOf(point) + 1;
                        //如果存在一个非文本元素，则鼠标变为移动状态
                        if (!containsText && !supportRectList.Contains(cPointIndex - 1))
                        {
                            // When the group contains a text visual, only list positions 1 and 5
                            // count, which are handles 2 (left-middle) and 6 (right-middle). Any
                            // other handle leaves the index unset, so the point falls through to
                            // the body and frame checks below.
                            break;
                        }
                        //设置控制点索引
                        PDFEditHitResult.HitControlIndex = cPointIndex;
                        break;
                    }
                }
                //如果不是点击到了拉伸的控制点，但是还是点击到了内部
                if (PDFEditHitResult.HitControlIndex == -1 && InnerMultiRect.Contains(currentPointDpi))
                {
                    // Index 0: the point lies inside the bare union but on no accepted handle.
                    PDFEditHitResult.HitControlIndex = 0;
                }
                //如果不是点击到了拉伸的控制点，也不是点击到了内部，但是点击到了外面的旋转控制框框
                if (PDFEditHitResult.HitControlIndex == -1 && MultiRect.Contains(currentPointDpi))
                {
                    // Index 9: the point lies in the padding band between InnerMultiRect and
                    // MultiRect. A point outside MultiRect leaves the index as it was.
                    PDFEditHitResult.HitControlIndex = 9;
                }
            }
            // Only the multi-visual path reaches here with a handle result, because the single
            // path has already returned. An empty list runs neither branch.
            if (PDFEditHitResult.HitControlIndex != -1)
            {
                PDFEditHitResult.HitOnMulti = true;
            }
            return PDFEditHitResult;
        }
        /// <summary>
        /// 计算当前鼠标应该处于的状态
        /// </summary>
        /// <param name="mousePos"></param>
        /// <returns></returns>
        internal CursorTypes PDFEditMultiSelectCursors(Point mousePos)
        {
            //复数个对象的命中检测
            List<BaseEditVisual> checkList = new List<BaseEditVisual>();
            // The hovered visual is tried first, so the pointer over an unselected visual gets
            // that visual's own cursor.
            if (this.hoverEdit != null)
            {
                checkList.Add(hoverEdit);
            }
            // If the hovered visual belongs to the selection, the whole selection is tested as a
            // group instead. checkList then refers to the MultiSelectEditList object itself, not a
            // copy.
            if (MultiSelectEditList.Contains(this.hoverEdit))
            {
                checkList = MultiSelectEditList;
            }
            // With nothing hovered, the selection is tested; with neither a hover nor a selection,
            // the cursor stays Arrow.
            if (checkList.Count == 0)
            {
                checkList = MultiSelectEditList;
            }
            if (checkList.Count == 0)
            {
                return CursorTypes.Arrow;
            }
            PDFEditHitResult hitResult = PDFEditMultiHitTest(mousePos, checkList);
            // The mapping follows the handle order of PDFEditMultiHitTest. 1 (top-left) and 5
            // (bottom-right) share one diagonal, 3 (bottom-left) and 7 (top-right) the other. 2
            // and 6 are the side middles, and 4 and 8 the top and bottom middles.
            switch (hitResult.HitControlIndex)
            {
                case 1:
                    return CursorTypes.NWSE;
                case 2:
                    return CursorTypes.WE;
                case 3:
                    return CursorTypes.NESW;
                case 4:
                    return CursorTypes.NS;
                case 5:
                    return CursorTypes.NWSE;
                case 6:
                    return CursorTypes.WE;
                case 7:
                    return CursorTypes.NESW;
                case 8:
                    return CursorTypes.NS;
                case 9:
                    // Index 9, the frame band, shows the move cursor.
                    return CursorTypes.SizeAll;
                case 0:
                    // Body hit: a group or an image gets the move cursor, while a single visual of
                    // any other kind, such as text, shows the I-beam.
                    if (hitResult.HitOnMulti || hitResult.HitEditVisual is ImageEditVisual)
                    {
                        return CursorTypes.SizeAll;
                    }
                    else
                    {
                        return CursorTypes.HBeam;
                    }
                default:
                    // Any other index, including an unset one, falls back to Arrow.
                    return CursorTypes.Arrow;
            }
        }

        /// <summary>
        /// 清除选中文本
        /// </summary>
        internal void PDFEditClearSelectedTexts()
        {
            //循环遍历
            foreach (var item in MultiSelectEditList.ToArray())
            {
                // Only text visuals hold selected ranges. They are cleared without any redraw
                // being issued here.
                if (item is TextEditVisual)
                {
                    (item as TextEditVisual).SelectTextRects?.Clear();
                }
            }
        }

        /// <summary>
        /// 点击空白区域去掉选中的元素
        /// </summary>
        /// <param name="triggerEvent"></param>
        public void ClearSelectPDFEdit(bool triggerEvent = true)
        {
            // The loop works on a copy of the selection, so changes to MultiSelectEditList made by
            // the called methods cannot break the enumeration.
            foreach (BaseEditVisual activveEdit in MultiSelectEditList.ToArray())
            {
                // A text visual in the active editing state is taken out of it: editing ends, the
                // caret is removed and its height reset to 0.
                if (activveEdit.StatueActive == ActiveStatue.Actived && activveEdit is TextEditVisual)
                {
                    TextEditVisual textEdit = (TextEditVisual)activveEdit;
                    textEdit.EndEdit();
                    textEdit.RemoveCaret();
                    textEdit.CaretHeight = 0.00;
                }
                //如果是图片对象，则退出裁剪状态
                if (activveEdit is ImageEditVisual)
                {
                    // An image in crop mode leaves crop mode before it is deactivated.
                    ImageEditVisual imageEige = activveEdit as ImageEditVisual;
                    if (imageEige.IsClipState)
                    {
                        imageEige.SetClipState(false);
                    }
                }
                // Every selected visual goes back to NoActive and is redrawn. As elsewhere in this
                // class, Draw is bracketed by OpenDraw and CloseDraw.
                activveEdit.StatueActive = ActiveStatue.NoActive;
                activveEdit.OpenDraw();
                activveEdit.Draw();
                activveEdit.CloseDraw();
            }
            // The count is taken before Clear so the matching event can still be chosen afterward.
            int beforeCount = MultiSelectEditList.Count;
            if (beforeCount > 0)
            {
                MultiSelectEditList.Clear();
                // The group frame visual is removed whenever anything was selected.
                RemoveVisual(MultiActiveBoundView);
                // Passing false clears silently. Otherwise one former selection raises the
                // single-active event with null, several raise the multi-active event with null,
                // and an empty selection raises neither.
                if (triggerEvent)
                {
                    if (beforeCount == 1)
                    {
                        InvokePDFEditActiveHandler(null);
                    }
                    if (beforeCount > 1)
                    {
                        InvokePDFEditMultiActiveHandler(null);
                    }
                }
            }
        }

        /// <summary>
        /// hover 状态的控制
        /// </summary>
        /// <param name="clickPoint"></param>
        /// <returns></returns>
        private BaseEditVisual HoverInPDFEditRect(Point clickPoint, bool isCheckHover = true)
        {
            // Returns the topmost BaseEditVisual under the point, or null. State and hoverEdit
            // only change when isCheckHover is false.
            BaseEditVisual baseEdit = null;
            // VisualTreeHelper.HitTest reports the topmost visual at the point, so among
            // overlapping visuals the one rendered on top wins.
            HitTestResult hitTest = VisualTreeHelper.HitTest(this, clickPoint);
            //如果存在可点击的元素
            if (hitTest != null && hitTest.VisualHit is BaseEditVisual)
            {
                baseEdit = hitTest.VisualHit as BaseEditVisual;
                //并且不是在激活态下的文本以及hover状态下的baseedit。
                if (baseEdit.StatueActive != ActiveStatue.Actived && baseEdit.StatueActive != ActiveStatue.ActivedMulti && (!isCheckHover))
                {
                    // With the default isCheckHover true, this block is skipped and the hit is
                    // only reported. Visuals that are Actived or ActivedMulti are never lowered to
                    // Hover.
                    baseEdit.StatueActive = ActiveStatue.Hover;
                    //存在hover的元素，把元素变成非激活态
                    if (this.hoverEdit != null && this.hoverEdit != baseEdit)
                    {
                        // The previous hover visual is reset to NoActive and redrawn, unless it is
                        // an image in crop mode, which keeps its state.
                        bool needReset = true;
                        if (hoverEdit is ImageEditVisual && (hoverEdit as ImageEditVisual).IsClipState)
                        {
                            needReset = false;
                        }
                        if (needReset)
                        {
                            this.hoverEdit.StatueActive = ActiveStatue.NoActive;
                            this.hoverEdit.OpenDraw();
                            this.hoverEdit.Draw();
                            this.hoverEdit.CloseDraw();
                        }
                    }
                    //处于hover态下的对象就是自己，把自己重置
                    if (this.hoverEdit != baseEdit)
                    {
                        // The new hover visual is redrawn only when it was not already hoverEdit,
                        // so moving within one visual does not redraw on every call. Its state is
                        // still reassigned above.
                        baseEdit.OpenDraw();
                        baseEdit.Draw();
                        baseEdit.CloseDraw();
                    }
                    this.hoverEdit = baseEdit;
                }
                // The visual is returned even when it is active and its state was left alone.
                return baseEdit;
            }
            else
            {
                //如果没有发生命中，则去掉原有存在的元素的hover状态
                if (this.hoverEdit != null && (!isCheckHover))
                {
                    // On a miss, the hover visual is dropped only if it is not selected; a
                    // selected one keeps its state and stays in hoverEdit.
                    if (!(MultiSelectEditList.Contains(hoverEdit)))
                    {
                        this.hoverEdit.StatueActive = ActiveStatue.NoActive;
                        this.hoverEdit.OpenDraw();
                        this.hoverEdit.Draw();
                        this.hoverEdit.CloseDraw();
                        hoverEdit = null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 鼠标按下事件判别，是否点击到了元素区域内
        /// </summary>
        /// <param name="clickPoint"></param>
        /// <returns>是否点击到了元素区域内</returns>
        private bool PressedInPDFEditRect(Point clickPoint)
        {
            HitTestResult hitTest = VisualTreeHelper.HitTest(this, clickPoint);
            //如果单选命中了一个基础元素
            if (hitTest != null && hitTest.VisualHit is BaseEditVisual)
            {
                // HitEditVisual is assigned only on a direct hit. Otherwise it keeps the value it
                // had on entry, and the checks below read that value.
                HitEditVisual = hitTest.VisualHit as BaseEditVisual;
            }
            //如果没有命中任何元素，并且命中了复选的区域
            if (HitEditVisual == null && hitTest != null && hitTest.VisualHit is MultiActiveVisual && MultiSelectEditList.Count > 0)
            {
                // When the press lands on the group frame and no visual was hit directly, the
                // first BaseEditVisual in visualControlList whose own handle test claims the point
                // becomes the hit visual.
                foreach (var item in visualControlList.ToArray())
                {
                    if (item is BaseEditVisual)
                    {
                        BaseEditVisual baseEdit = item as BaseEditVisual;
                        int currHitIndex = baseEdit.ControlPointHitTest(clickPoint);
                        if (currHitIndex != -1)
                        {
                            HitEditVisual = baseEdit;
                            break;
                        }
                    }
                }
            }

            //若命中的元素不为空
            if (HitEditVisual != null)
            {
                // Every selected visual drops the handle index left from an earlier gesture before
                // the new press is handled.
                foreach (var bsitem in MultiSelectEditList)
                {
                    bsitem.ControlPointIndex = -1;
                }
                // The pressed visual stops being tracked as the hover visual.
                if (this.hoverEdit == HitEditVisual)
                {
                    this.hoverEdit = null;
                }
                foreach (BaseEditVisual activveEdit in MultiSelectEditList.ToArray())
                {
                    // Carets of all selected text visuals are hidden. The pressed visual's
                    // HandleBlockPress runs last, after this.
                    if (activveEdit is TextEditVisual)
                    {
                        (activveEdit as TextEditVisual).isDrawCaret = false;
                        (activveEdit as TextEditVisual).CaretHeight = 0.0;
                        activveEdit.RemoveCaret();
                    }
                }
                this.HitEditVisual.HandleBlockPress(clickPoint);
            }
            //清除已经选中的文本
            foreach (var textVisual in TextEditControlList)
            {
                // On every press, hit or not, each text visual that has a text selection is
                // cleared and redrawn.
                if (textVisual.SelectTextRects != null && textVisual.SelectTextRects.Count > 0)
                {
                    textVisual.SelectTextRects.Clear();
                    textVisual.OpenDraw();
                    textVisual.Draw();
                    textVisual.CloseDraw();
                }
            }
            //先计算是否点击到了复数选中的区域
            if (hitTest != null && hitTest.VisualHit is MultiActiveVisual)
            {
                // A group-frame hit sets IsHitOnMultiSelect and returns true, even when no single
                // visual was found.
                IsHitOnMultiSelect = true;
                return true;
            }
            if (HitEditVisual != null)
            {
                return true;
            }
            else
            {
                // On a miss, the hover visual is redrawn and forgotten; its state value is not
                // changed here.
                if (this.hoverEdit != null)
                {
                    this.hoverEdit.OpenDraw();
                    this.hoverEdit.Draw();
                    this.hoverEdit.CloseDraw();
                    this.hoverEdit = null;
                }
                return false;
            }
        }

        /// <summary>
        /// 右键事件
        /// </summary>
        /// <param name="clickPoint"></param>
        internal PDFEditCommand PDFEditRightClickProcess(Point clickPoint)
        {
            HitTestResult hitTest = VisualTreeHelper.HitTest(this, clickPoint);
            if (hitTest != null && hitTest.VisualHit is BaseEditVisual)
            {
                HitEditVisual = hitTest.VisualHit as BaseEditVisual;
                // Right-clicking an unselected visual replaces the selection with it. The clear
                // events fire first, then the single-active event with its data, then
                // PDFEditMultiSelectProcess. A visual that is already selected keeps the current
                // selection.
                if (!MultiSelectEditList.Contains(HitEditVisual))
                {
                    ClearSelectPDFEdit(true);
                    MultiSelectEditList.Add(HitEditVisual);
                    InvokePDFEditActiveHandler(HitEditVisual.GetPDFEditEvent());
                    //汇报多选动作
                    PDFEditMultiSelectProcess();
                }
                PDFEditCommand command = new PDFEditCommand();
                command.CommandType = CommandType.Context;
                command.EditType = HitEditVisual.EditType;
                if (HitEditVisual.EditType == CPDFEditType.EditText)
                {
                    TextEditVisual textEdit = HitEditVisual as TextEditVisual;
                    // The selected text is read before ControlPointHitTest runs at the click
                    // point.
                    command.SelectText = textEdit.GetSelectText();
                    textEdit.ControlPointHitTest(clickPoint);
                    // Any exception ends the check. PressOnSelectedText keeps whatever was set so
                    // far, and the command is still returned.
                    try
                    {
                        foreach (var item in textEdit.SelectTextRects)
                        {
                            // Each selected text rectangle is mapped from page units to the view:
                            // scaled by CurrentZoom, shifted by PaintOffset, reduced by the crop
                            // scaled by zoom, truncated, then passed through GetDpiUnrelatedRect.
                            // Example: X 100, zoom 1.5, PaintOffset.X 20 and CropLeft 10 give 150
                            // + 20 − 15 = 155.
                            Rect currentTextRect = Helpers.GetDpiUnrelatedRect(new Rect((int)(item.X * textEdit.CurrentZoom + textEdit.PaintOffset.X - textEdit.RawData.CropLeft * textEdit.CurrentZoom), (int)(item.Y * textEdit.CurrentZoom + textEdit.PaintOffset.Y - textEdit.RawData.CropTop * textEdit.CurrentZoom), (int)(item.Width * textEdit.CurrentZoom), (int)(item.Height * textEdit.CurrentZoom)));
                            if (currentTextRect.Contains(clickPoint))
                            {
                                // Set when the click lies in any selected rectangle; the loop
                                // keeps going, but the flag cannot be unset.
                                command.PressOnSelectedText = true;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                return command;
            }
            // A right-click on the group frame gives a mixed text-and-image context command.
            // TextAreaCopied is set when copied edit data is waiting in LastPDFEditArgsList.
            if (hitTest != null && hitTest.VisualHit is MultiActiveVisual)
            {
                PDFEditCommand command = new PDFEditCommand();
                command.CommandType = CommandType.Context;
                command.EditType = CPDFEditType.EditTextAndImage;
                if (LastPDFEditArgsList != null && LastPDFEditArgsList.Count > 0)
                {
                    command.TextAreaCopied = true;
                }
                return command;
            }
            // Blank area: the selection is cleared first. Copied edit data, or failing that
            // clipboard text, then decides the paste menu; with neither, null is returned.
            ClearSelectPDFEdit(true);
            if (LastPDFEditArgsList != null && LastPDFEditArgsList.Count > 0)
            {
                return new PDFEditCommand() { CommandType = CommandType.Context, EditType = CPDFEditType.EditTextAndImage, TextAreaCopied = true };
            }
            else if (Clipboard.ContainsText())
            {
                //如果剪切板不为空
                return new PDFEditCommand() { CommandType = CommandType.Context, EditType = CPDFEditType.EditText, SelectText = Clipboard.GetText() };
            }
            return null;
        }
        #endregion

        #region 设置对象的对其方式

        /// <summary>
        /// 设置对齐方式
        /// </summary>
        /// <param name="align"></param>
        internal void SetPDFEditAlignment(AlignModes align)
        {
            //如果选择小于2个的情况下，不对齐
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 1 || align == AlignModes.AlignNone) 
            {
                // Fewer than two selected visuals, or AlignNone, does nothing. The distribute
                // methods need more than two.
                return;
            }
            //不同对齐方式分发
            Dictionary<AlignModes, Action> actions = new Dictionary<AlignModes, Action>();
            // The dispatch table is rebuilt on each call. Any AlignModes value without an entry is
            // skipped by ContainsKey.
            actions[AlignModes.AlignLeft] = SetPDFEditAlignLeft;
            actions[AlignModes.AlignVerticalCenter] = SetPDFEditAlignVerticalCenter;
            actions[AlignModes.AlignRight] = SetPDFEditAlignRight;
            actions[AlignModes.AlignTop] = SetPDFEditAlignTop;
            actions[AlignModes.AlignHorizonCenter] = SetPDFEditAlignHorizonCenter;
            actions[AlignModes.AlignBottom] = SetPDFEditAlignBottom;
            actions[AlignModes.DistributeHorizontal] = SetPDFEditDistributeHorizontal;
            actions[AlignModes.DistributeVertical] = SetPDFEditDistributeVertical;
            if (actions.ContainsKey(align))
            {
                actions[align]();
            }
        }

        /// <summary>
        /// 计算最大矩形
        /// </summary>
        /// <returns></returns>
        internal Rect CalcPDFEditMaxRect()
        {
            // No selection gives Rect.Empty.
            if (MultiSelectEditList == null || MultiSelectEditList.Count == 0)
                return Rect.Empty;
            double left = default(double), top = default(double), right = default(double), bottom = default(double);
            // Here gotFlag starts true and means the first rectangle has not been seen yet, the
            // reverse of the flag in PDFEditMultiHitTest.
            bool gotFlag = true;
            foreach (BaseEditVisual bEdit in MultiSelectEditList)
            {
                if (gotFlag)
                {
                    gotFlag = false;

                    left = bEdit.PaintRect.Left;
                    top = bEdit.PaintRect.Top;
                    right = bEdit.PaintRect.Right;
                    bottom = bEdit.PaintRect.Bottom;
                }
                else
                {
                    left = Math.Min(left, bEdit.PaintRect.Left);
                    top = Math.Min(top, bEdit.PaintRect.Top);
                    right = Math.Max(right, bEdit.PaintRect.Right);
                    bottom = Math.Max(bottom, bEdit.PaintRect.Bottom);
                }
            }
            // Example: (10,10,50,20) and (100,40,30,30) give (10,10,120,60). Zero width or height
            // gives Empty, which the align methods treat as nothing to do.
            if (bottom > top && right > left)
            {
                return new Rect(left, top, (right - left), (bottom - top));
            }
            return Rect.Empty;
        }

        /// <summary>
        /// 所有对象左侧对齐
        /// </summary>
        private void SetPDFEditAlignLeft()
        {
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 1)
                return;
            //获取最后的矩形边界
            Rect targetRect = CalcPDFEditMaxRect();
            // Empty or zero-area bounds stop the alignment before anything moves.
            if (targetRect == Rect.Empty || targetRect.Width * targetRect.Height == 0)
            {
                return;
            }
            // All moves from one call go into one group, so a single undo reverts the whole
            // alignment.
            UndoHistoryItemGroup group = new UndoHistoryItemGroup();
            foreach (BaseEditVisual bEdit in MultiSelectEditList.ToArray())
            {
                //targetRect.left 减去bedit的左侧边界
                Point point = new Point(targetRect.Left - bEdit.PaintRect.Left, 0);
                // The delta is worked out in PaintRect units and converted with
                // GetDpiUnrelatedPoint before HandleBlockMove. Example: bounds left 10 and item
                // left 100 give −90 in X.
                point = Helpers.GetDpiUnrelatedPoint(point);
                // 9 is the index PDFEditMultiHitTest gives the frame band, which shows the move
                // cursor. It is set on each visual before its move.
                bEdit.ControlPointIndex = 9;
                bEdit.HandleBlockMove(point);
                // A visual already in place ends with a zero OffsetPos and is neither saved nor
                // recorded.
                if (bEdit.OffsetPos.X != 0 || bEdit.OffsetPos.Y != 0)
                {
                    // A history entry is taken only after SaveChange(ZoomFactor) succeeds; a null
                    // entry is skipped.
                    if (bEdit.SaveChange(ZoomFactor))
                    {
                        UndoHistoryItem undo = bEdit.AddHistoryChange();
                        if (undo != null)
                        {
                            group.HistoryItemList.Add(undo);
                        }
                    }
                }
            }
            // Undo registration and the selection report happen only when at least one visual
            // changed.
            if (group.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(group);
                PDFEditMultiSelectProcess();
            }
        }

        /// <summary>
        /// 所有对象垂直照常中对齐
        /// </summary>
        private void SetPDFEditAlignVerticalCenter()
        {
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 1)
                return;
            //获取最后的矩形边界
            Rect targetRect = CalcPDFEditMaxRect();
            if (targetRect == Rect.Empty || targetRect.Width * targetRect.Height == 0)
            {
                return;
            }
            UndoHistoryItemGroup group = new UndoHistoryItemGroup();
            foreach (BaseEditVisual bEdit in MultiSelectEditList.ToArray())
            {
                //将当前对象设置到中心位置
                Point point = new Point((targetRect.Left + targetRect.Right - bEdit.PaintRect.Left - bEdit.PaintRect.Right) / 2, 0);
                // Moves along X only. Half the difference of the edge sums is the bounds' center X
                // minus the item's center X. Example: bounds 10..130 (center 70) and item 100..130
                // (center 115) give −45.
                point = Helpers.GetDpiUnrelatedPoint(point);
                bEdit.ControlPointIndex = 9;
                bEdit.HandleBlockMove(point);
                if (bEdit.OffsetPos.X != 0 || bEdit.OffsetPos.Y != 0)
                {
                    if (bEdit.SaveChange(ZoomFactor))
                    {
                        UndoHistoryItem undo = bEdit.AddHistoryChange();
                        if (undo != null)
                        {
                            group.HistoryItemList.Add(undo);
                        }
                    }
                }
            }
            if (group.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(group);
                PDFEditMultiSelectProcess();
            }
        }

        /// <summary>
        /// 所有对象向右水平对齐
        /// </summary>
        private void SetPDFEditAlignRight()
        {
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 1)
                return;
            //获取最后的矩形边界
            Rect targetRect = CalcPDFEditMaxRect();
            if (targetRect == Rect.Empty || targetRect.Width * targetRect.Height == 0)
            {
                return;
            }
            UndoHistoryItemGroup group = new UndoHistoryItemGroup();
            foreach (BaseEditVisual bEdit in MultiSelectEditList.ToArray())
            {
                //将当前区域设置到目标的右侧边界
                Point point = new Point(targetRect.Right - bEdit.PaintRect.Width - bEdit.PaintRect.Left, 0);
                // Right − Width − Left equals bounds Right minus item Right. Example: bounds right
                // 130 and item 10..60 give +70.
                point = Helpers.GetDpiUnrelatedPoint(point);
                bEdit.ControlPointIndex = 9;
                bEdit.HandleBlockMove(point);
                if (bEdit.OffsetPos.X != 0 || bEdit.OffsetPos.Y != 0)
                {
                    if (bEdit.SaveChange(ZoomFactor))
                    {
                        UndoHistoryItem undo = bEdit.AddHistoryChange();
                        if (undo != null)
                        {
                            group.HistoryItemList.Add(undo);
                        }
                    }
                }
            }
            if (group.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(group);
                PDFEditMultiSelectProcess();
            }
        }

        /// <summary>
        /// 所有对象向顶部对齐
        /// </summary>
        private void SetPDFEditAlignTop()
        {
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 1)
                return;
            //获取最后的矩形边界
            Rect targetRect = CalcPDFEditMaxRect();
            if (targetRect == Rect.Empty || targetRect.Width * targetRect.Height == 0)
            {
                return;
            }
            UndoHistoryItemGroup group = new UndoHistoryItemGroup();
            foreach (BaseEditVisual bEdit in MultiSelectEditList.ToArray())
            {
                //将当前区域设置到目标的顶部边界
                Point point = new Point(0, targetRect.Top - bEdit.PaintRect.Top);
                // Moves along Y only. Example: bounds top 10 and item top 40 give −30.
                point = Helpers.GetDpiUnrelatedPoint(point);
                bEdit.ControlPointIndex = 9;
                bEdit.HandleBlockMove(point);
                if (bEdit.OffsetPos.X != 0 || bEdit.OffsetPos.Y != 0)
                {
                    if (bEdit.SaveChange(ZoomFactor))
                    {
                        UndoHistoryItem undo = bEdit.AddHistoryChange();
                        if (undo != null)
                        {
                            group.HistoryItemList.Add(undo);
                        }
                    }
                }
            }
            if (group.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(group);
                PDFEditMultiSelectProcess();
            }
        }

        /// <summary>
        /// 所有对象水平居中对齐
        /// </summary>
        private void SetPDFEditAlignHorizonCenter()
        {
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 1)
                return;
            //获取最后的矩形边界
            Rect targetRect = CalcPDFEditMaxRect();
            if (targetRect == Rect.Empty || targetRect.Width * targetRect.Height == 0)
            {
                return;
            }
            UndoHistoryItemGroup group = new UndoHistoryItemGroup();
            foreach (BaseEditVisual bEdit in MultiSelectEditList.ToArray())
            {
                //将当前区域设置到目标的水平中心位置
                Point point = new Point(0, (targetRect.Bottom + targetRect.Top - bEdit.PaintRect.Top - bEdit.PaintRect.Bottom) / 2);
                // Moves along Y only, by the bounds' center Y minus the item's center Y. Example:
                // bounds 10..70 (center 40) and item 40..70 (center 55) give −15.
                point = Helpers.GetDpiUnrelatedPoint(point);
                bEdit.ControlPointIndex = 9;
                bEdit.HandleBlockMove(point);
                if (bEdit.OffsetPos.X != 0 || bEdit.OffsetPos.Y != 0)
                {
                    if (bEdit.SaveChange(ZoomFactor))
                    {
                        UndoHistoryItem undo = bEdit.AddHistoryChange();
                        if (undo != null)
                        {
                            group.HistoryItemList.Add(undo);
                        }
                    }
                }
            }
            if (group.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(group);
                PDFEditMultiSelectProcess();
            }
        }

        /// <summary>
        /// 所有对象向底部对齐
        /// </summary>
        private void SetPDFEditAlignBottom()
        {
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 1)
                return;
            //获取最后的矩形边界
            Rect targetRect = CalcPDFEditMaxRect();
            if (targetRect == Rect.Empty || targetRect.Width * targetRect.Height == 0)
            {
                return;
            }
            UndoHistoryItemGroup group = new UndoHistoryItemGroup();
            foreach (BaseEditVisual bEdit in MultiSelectEditList.ToArray())
            {
                //将当前区域设置到目标的底部边界
                Point point = new Point(0, targetRect.Bottom - bEdit.PaintRect.Height - bEdit.PaintRect.Top);
                // Bottom − Height − Top equals bounds Bottom minus item Bottom, so each visual's
                // lower edge meets the lowest one.
                point = Helpers.GetDpiUnrelatedPoint(point);
                bEdit.ControlPointIndex = 9;
                bEdit.HandleBlockMove(point);
                if (bEdit.OffsetPos.X != 0 || bEdit.OffsetPos.Y != 0)
                {
                    if (bEdit.SaveChange(ZoomFactor))
                    {
                        UndoHistoryItem undo = bEdit.AddHistoryChange();
                        if (undo != null)
                        {
                            group.HistoryItemList.Add(undo);
                        }
                    }
                }
            }
            if (group.HistoryItemList.Count > 0)
            {
                UndoManager?.AddChange(group);
                PDFEditMultiSelectProcess();
            }
        }

        /// <summary>
        /// 进行水平均匀分布
        /// </summary>
        private void SetPDFEditDistributeHorizontal()
        {
            //数量必须大于2个才可以进行
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 2)
            {
                // At least three visuals are needed, because the first and last stay fixed and
                // only the middle ones move.
                return;
            }
            //将元素按照元素的中心x大小进行排序
            List<BaseEditVisual> baseEditList = new List<BaseEditVisual>(MultiSelectEditList.ToArray());
            // A pairwise exchange sort runs on a copy, with about n²/2 comparisons. Equal centers
            // keep their order, and MultiSelectEditList itself is not reordered.
            for (int i = 0; i < baseEditList.Count - 1; i++)
            {
                for (int j = i + 1; j < baseEditList.Count; j++)
                {
                    BaseEditVisual edita = baseEditList[i];
                    BaseEditVisual editb = baseEditList[j];
                    double aCenterX = edita.PaintRect.Left + edita.PaintRect.Width / 2;
                    double bCenterX = editb.PaintRect.Left + editb.PaintRect.Width / 2;
                    if (aCenterX > bCenterX)
                    {
                        baseEditList[i] = editb;
                        baseEditList[j] = edita;
                    }
                }
            }
            if (baseEditList.Count > 2)
            {
                //进行移动
                BaseEditVisual first = baseEditList[0];
                BaseEditVisual last = baseEditList[baseEditList.Count - 1];
                double lastCenterX = last.PaintRect.Right - last.PaintRect.Width / 2;
                double firstCenterX = first.PaintRect.Left + first.PaintRect.Width / 2;
                // The span between the outer centers is split into Count − 1 equal gaps. Example:
                // centers 0, 30 and 100 give a spacing of 50, so the middle visual moves to 50, a
                // delta of +20.
                double xSecond = (lastCenterX - firstCenterX) / (baseEditList.Count - 1);
                UndoHistoryItemGroup group = new UndoHistoryItemGroup();
                // Only indices 1 to Count − 2 are moved; the outermost two anchor the spacing.
                for (int i = 1; i < baseEditList.Count - 1; i++)
                {
                    BaseEditVisual edita = baseEditList[i];
                    //移动这个点到特定地方
                    Point point = new Point(firstCenterX + i * xSecond - edita.PaintRect.Left - edita.PaintRect.Width / 2, 0);
                    point = Helpers.GetDpiUnrelatedPoint(point);
                    edita.ControlPointIndex = 9;
                    edita.HandleBlockMove(point);
                    if (edita.OffsetPos.X != 0 || edita.OffsetPos.Y != 0)
                    {
                        if (edita.SaveChange(ZoomFactor))
                        {
                            UndoHistoryItem undo = edita.AddHistoryChange();
                            if (undo != null)
                            {
                                group.HistoryItemList.Add(undo);
                            }
                        }
                    }
                }
                // Same grouped undo step and selection report as the align methods.
                if (group.HistoryItemList.Count > 0)
                {
                    UndoManager?.AddChange(group);
                    PDFEditMultiSelectProcess();
                }
            }
        }

        /// <summary>
        /// 进行垂直均匀分布
        /// </summary>
        private void SetPDFEditDistributeVertical()
        {
            //数量必须大于2个才可以进行
            if (MultiSelectEditList == null || MultiSelectEditList.Count <= 2)
            {
                return;
            }
            //将元素按照元素的中心y大小进行排序
            List<BaseEditVisual> baseEditList = new List<BaseEditVisual>(MultiSelectEditList.ToArray());
            // Same exchange sort, keyed on center Y.
            for (int i = 0; i < baseEditList.Count - 1; i++)
            {
                for (int j = i + 1; j < baseEditList.Count; j++)
                {
                    BaseEditVisual edita = baseEditList[i];
                    BaseEditVisual editb = baseEditList[j];
                    double aCenterY = edita.PaintRect.Top + edita.PaintRect.Height / 2;
                    double bCenterY = editb.PaintRect.Top + editb.PaintRect.Height / 2;
                    if (aCenterY > bCenterY)
                    {
                        baseEditList[i] = editb;
                        baseEditList[j] = edita;
                    }
                }
            }
            if (baseEditList.Count > 2)
            {
                //进行移动
                BaseEditVisual first = baseEditList[0];
                BaseEditVisual last = baseEditList[baseEditList.Count - 1];
                double lastCenterY = last.PaintRect.Bottom - last.PaintRect.Height / 2;
                double firstCenterY = first.PaintRect.Top + first.PaintRect.Height / 2;
                // Example: centers 10, 20, 70 and 130 give a spacing of 40, so the middle two move
                // to 50 and 90, deltas +30 and +20.
                double ySecond = (lastCenterY - firstCenterY) / (baseEditList.Count - 1);
                UndoHistoryItemGroup group = new UndoHistoryItemGroup();
                for (int i = 1; i < baseEditList.Count - 1; i++)
                {
                    BaseEditVisual edita = baseEditList[i];
                    //移动这个点到特定地方
                    Point point = new Point(0, firstCenterY + i * ySecond - edita.PaintRect.Top - edita.PaintRect.Height / 2);
                    point = Helpers.GetDpiUnrelatedPoint(point);
                    edita.ControlPointIndex = 9;
                    edita.HandleBlockMove(point);
                    if (edita.OffsetPos.X != 0 || edita.OffsetPos.Y != 0)
                    {
                        if (edita.SaveChange(ZoomFactor))
                        {
                            UndoHistoryItem undo = edita.AddHistoryChange();
                            if (undo != null)
                            {
                                group.HistoryItemList.Add(undo);
                            }
                        }
                    }
                }
                if (group.HistoryItemList.Count > 0)
                {
                    UndoManager?.AddChange(group);
                    PDFEditMultiSelectProcess();
                }
            }
        }
        #endregion

        #region 编辑指令

        /// <summary>
        /// 编辑视图子功能绑定
        /// </summary>
        internal void BindCommand()
        {
            // Copy, Cut, Paste, Delete and SelectAll share CommandCanExecute and
            // CommandBind_Executed, which receive all five commands.
            CommandBinding commandBinding_Copy = new CommandBinding(ApplicationCommands.Copy);
            commandBinding_Copy.CanExecute += CommandCanExecute;
            commandBinding_Copy.Executed += CommandBind_Executed;
            // Bindings go into this panel's CommandBindings. Each call of BindCommand adds a
            // further set of bindings and another key handler.
            CommandBindings.Add(commandBinding_Copy);

            CommandBinding commandBinding_Cut = new CommandBinding(ApplicationCommands.Cut);
            commandBinding_Cut.CanExecute += CommandCanExecute;
            commandBinding_Cut.Executed += CommandBind_Executed;
            CommandBindings.Add(commandBinding_Cut);

            CommandBinding commandBinding_Paste = new CommandBinding(ApplicationCommands.Paste);
            commandBinding_Paste.CanExecute += CommandCanExecute;
            commandBinding_Paste.Executed += CommandBind_Executed;
            CommandBindings.Add(commandBinding_Paste);

            CommandBinding commandBinding_Delete = new CommandBinding(ApplicationCommands.Delete);
            commandBinding_Delete.CanExecute += CommandCanExecute;
            commandBinding_Delete.Executed += CommandBind_Executed;
            CommandBindings.Add(commandBinding_Delete);

            CommandBinding commandBinding_SelectAll = new CommandBinding(ApplicationCommands.SelectAll);
            commandBinding_SelectAll.CanExecute += CommandCanExecute;
            commandBinding_SelectAll.Executed += CommandBind_Executed;
            CommandBindings.Add(commandBinding_SelectAll);

            //绑定键盘事件
            AddHandler(UIElement.KeyDownEvent, new RoutedEventHandler(KeyInputEventHandler));

            //绑定媒体播放事件
            CommandBinding commandBinding_Play = new CommandBinding(MediaCommands.Play);
            // Play has its own handler pair.
            commandBinding_Play.CanExecute += PlayBind_CanExecute;
            commandBinding_Play.Executed += PlayBind_Executed;
            CommandBindings.Add(commandBinding_Play);

            //自定义指令，右键菜单传递
            CommandBinding commandBinding_PasteMatch = new CommandBinding(CustomCommands.PasteMatchStyle);
            // The custom PasteMatchStyle command is routed like the built-in ones, for example
            // from a context menu.
            commandBinding_PasteMatch.CanExecute += PastMatchStyle_CanExecute;
            commandBinding_PasteMatch.Executed += PastMatchStyle_Executed;
            CommandBindings.Add(commandBinding_PasteMatch);
        }


        /// <summary>
        /// 匹配新添加的样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PastMatchStyle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs only when copied edit data exists; PastePDFEditData(true) requests the
            // match-style paste. LastViewRect is reset to Empty before InvalidateVisual asks for a
            // new render.
            if (LastPDFEditArgsList.Count > 0)
            {
                PastePDFEditData(true);//粘贴匹配样式
                LastViewRect = Rect.Empty;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// 匹配新添加的样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PastMatchStyle_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any exception, such as from clipboard access, leaves CanExecute as it was when the
            // exception hit.
            try
            {
                //如果选中了2个以上的元素，则不能粘贴匹配。
                if (MultiSelectEditList != null && MultiSelectEditList.Count > 1)
                {
                    // With more than one visual selected, match-style paste is disabled.
                    e.CanExecute = false;
                    return;
                }

                //判断属性条件是否都满足，上面的条件满足跳转到下面判断
                if (LastPDFEditArgsList != null && LastPDFEditArgsList.Count > 0)
                {
                    //粘贴属性时候需要判断btnPasteMatch.IsEnabled  为-0时候在输入文本的时候点击粘贴不生效
                    if (this.HitEditVisual != null && this.HitEditVisual is TextEditVisual)
                    {
                        // The saved rightPressPoint is used, not the current mouse position. A
                        // null page from ConvertPointToPage means the point is on no page, which
                        // disables the command.
                        TextEditVisual currentEditVisual = (TextEditVisual)this.HitEditVisual;
                        Point relatedPoint = this.rightPressPoint;
                        Point outPoint = new Point(-1, -1);
                        PageElement currentPageElement = this.ConvertPointToPage(relatedPoint, out outPoint);
                        if (currentPageElement == null)
                        {
                            e.CanExecute = false;
                            return;
                        }
                        //右键点击在当前编辑区域内的话
                        Rect currentEditARect = Helpers.GetDpiUnrelatedRect(currentEditVisual.PaintRect);
                        // Disabled when the right-click lies inside the text visual being edited,
                        // on that visual's page.
                        if (currentPageElement.PageIndex == this.HitEditVisual.PageIndex && currentEditARect.Contains(relatedPoint))
                        {
                            e.CanExecute = false;
                            return;
                        }
                    }
                    // Enabled only when the clipboard text exactly equals the TextContent of a
                    // copied text entry flagged EditAreaCopied.
                    if (Clipboard.ContainsText())
                    {
                        //当且仅当剪切板内为文本的时候，才可以粘贴匹配，否则不可以粘贴匹配
                        string clipContent = Clipboard.GetText();
                        foreach (PDFEditCommandData commandData in LastPDFEditArgsList)
                        {
                            if (commandData.EditAreaCopied && commandData.EditType == CPDFEditType.EditText && clipContent == commandData.TextContent)
                            {
                                e.CanExecute = true;
                                return;
                            }
                        }
                    }
                    // Otherwise disabled. With no copied data, CanExecute is never assigned and
                    // keeps the false default of CanExecuteRoutedEventArgs.
                    e.CanExecute = false;
                }
            }
            catch (Exception)
            {


            }

        }
        #endregion

    }
}
