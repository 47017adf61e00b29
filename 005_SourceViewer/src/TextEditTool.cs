/*
 * Creates a PDF text area from a dragged rectangle. Font, size, colour, transparency and alignment
 * come from the attributes marked as changed in a PDFEditEvent, and defaults are kept otherwise.
 * On save the rectangle's height becomes one line of the font size at the current zoom. The
 * rectangle is then converted into page coordinates, and an empty text area is created on the
 * page's edit page along with an undo group. The click-create overload builds the rectangle from a
 * fixed size before taking the same path.
 */
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace MiveVo
{
    class TextEditTool : SimpleShapeCreate
    {
        /// <summary>
        /// 文本区域EditArea.
        /// </summary>
        public CPDFEditArea EditArea { get; set; }

        /// <summary>
        /// 文本编辑器EditPage.
        /// </summary>
        public CPDFEditPage EditPage { get; set; }

        internal string FontName { get; set; } = "Helvetica";

        internal float FontSize { get; set; } = 14;

        internal PDFEditEvent EditParam { get; set; }

        internal System.Windows.Media.Color FontColor { get; set; } = Colors.Black;

        internal int Transparency { get; set; } = 255;

        internal TextAlignType Align { get; set; } = TextAlignType.AlignLeft;

        /// <summary>
        /// Filled by SaveInternal with one text-edit entry; TextEditManager adds it to the viewer's
        /// undo manager.
        /// </summary>
        internal UndoHistoryItemGroup HistoryItemGroup { get; set; }

        /// <summary>
        /// A value is taken only when its attribute appears in ChangedAttribList and passes its
        /// check. An empty font name, a size of 0 or less, or a transparency outside 0 to 255 keeps
        /// the default.
        /// </summary>
        public TextEditTool(PDFEditEvent editParam)
            : base(new AnnotHandlerEventArgs())
        {
            if (editParam != null)
            {
                EditParam = editParam;
                if (editParam.ChangedAttribList.Contains(AnnotAttrib.FontName))
                {
                    if (!string.IsNullOrEmpty(editParam.FontName))
                    {
                        FontName = editParam.FontName;
                    }
                }
                if (editParam.ChangedAttribList.Contains(AnnotAttrib.FontSize))
                {
                    if (editParam.FontSize > 0)
                    {
                        FontSize = (float)editParam.FontSize;
                    }
                }
                if (editParam.ChangedAttribList.Contains(AnnotAttrib.Transparency))
                {
                    if (editParam.Transparency >= 0 && editParam.Transparency <= 255)
                    {
                        Transparency = editParam.Transparency;
                    }
                }
                if (editParam.ChangedAttribList.Contains(AnnotAttrib.FontColor))
                {
                    FontColor = editParam.FontColor;
                }
                if (editParam.ChangedAttribList.Contains(AnnotAttrib.TextAlign))
                {
                    Align = editParam.TextAlign;
                }
            }
        }

        /// <summary>
        /// Draws the current drag bounds as an outline with the shared active pen.
        /// </summary>
        protected override void DrawRaw()
        {
            Rect rc = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);

            DrawContext?.DrawRectangle(null, CommonDrawData.ActivePen, rc);
        }
        /// <summary>
        /// Fails when the dragged height is 0 or less. Otherwise the height becomes FontSize times
        /// ZoomFactor, so size 14 at zoom 2 gives a 28-pixel box that, after the dpi conversion, is
        /// 14 page units tall.
        /// </summary>
        public override bool ProcessSave()
        {
            //调整矩形，使正好能容纳一行的文字

            double height = mDown - mUp;

            if (height <= 0)
            {
                return false;
            }
            if (FontSize > 0)
            {
                height = FontSize * ZoomFactor;
            }


            Rect saveRect = new Rect(mLeft, mUp, mRight - mLeft, height);
            Rect calcRect = Helpers.GetDpiRelatedRect(saveRect);
            // Removes the page border, divides by zoom and adds the crop offset to move from
            // viewer pixels to page units.
            ClientRect = new Rect((calcRect.Left - PageBound.Left) / ZoomFactor + CropLeft, (calcRect.Top - PageBound.Top) / ZoomFactor + CropTop, calcRect.Width / ZoomFactor, calcRect.Height / ZoomFactor);

            var result = SaveInternal();
            return result;
        }

        internal override bool SaveInternal()
        {
            try
            {
                // Rectangles 1 unit wide or tall, or smaller, are not saved and give false.
                if (ClientRect.Width > 1 && ClientRect.Height > 1)
                {
                    CPDFPage page = Document.PageAtIndex(PageIndex, true);

                    EditPage = page.GetEditPage();
                    var rect = new Rect(ClientRect.Left * Helpers.InvertScaleFactor, ClientRect.Top * Helpers.InvertScaleFactor, ClientRect.Width * Helpers.InvertScaleFactor, ClientRect.Height * Helpers.InvertScaleFactor);

                    byte[] fontColor = new byte[3];
                    fontColor[0] = FontColor.R;
                    fontColor[1] = FontColor.G;
                    fontColor[2] = FontColor.B;

                    HistoryItemGroup = new UndoHistoryItemGroup();

                    // With an EditParam the bold, italic and alignment settings are applied;
                    // otherwise plain, left-aligned text is used.
                    if (EditParam != null && EditParam.ChangedAttribList != null)
                    {
                        EditArea = EditPage.CreateNewTextArea(rect, FontName, FontSize, fontColor, (byte)Transparency, EditParam.IsBold, EditParam.IsItalic, Align);


                        //文本区域新建Undo操作

                        UndoHistoryItem textAreaItem = new UndoHistoryItem
                        {
                            Action = ActionType.TextEdit,
                            EditPage = EditPage,
                            PageIndex = PageIndex
                        };

                        HistoryItemGroup.HistoryItemList.Add(textAreaItem);

                    }
                    else
                    {
                        EditArea = EditPage.CreateNewTextArea(rect, FontName, FontSize, fontColor, (byte)Transparency, false, false, TextAlignType.AlignLeft);

                        var textAreaItem = new UndoHistoryItem
                        {
                            Action = ActionType.TextEdit,
                            EditPage = EditPage,
                            PageIndex = PageIndex
                        };

                        HistoryItemGroup.HistoryItemList.Add(textAreaItem);
                    }

                    // The edit is committed before true is returned; any exception is written to
                    // debug output and gives false.
                    EditPage.EndEdit();
                    return true;

                }
            }
            catch (Exception e)
            {

                Debug.WriteLine(e.Message);
            }

            return false;

        }

        /// <summary>
        /// 返回变化后的文本框
        /// </summary>
        internal Rect GetPaintRect()
        {
            return new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
        }
        /// <summary>
        /// Returns an undo entry only when the edit page reports that it can undo; otherwise it
        /// returns null.
        /// </summary>
        UndoHistoryItem AddHistoryChange(CPDFEditPage editPage)
        {
            if (editPage.CanUndo())
            {
                return new UndoHistoryItem
                {
                    Action = ActionType.TextEdit,
                    EditPage = editPage,
                    PageIndex = PageIndex
                };
            }
            return null;
        }

        /// <summary>
        /// Sets the end point to the start point plus the given size, so a start of (100,100) with
        /// size 200 ends at (300,300). The bounds are then recalculated, and the height is still
        /// replaced by the font line height.
        /// </summary>
        public override bool ProcessSave(int saveWidth, int saveHeight)
        {
            CurrentPoint = new System.Windows.Point(StartPoint.X + saveWidth, StartPoint.Y + saveHeight);

            CalcVisualBound();

            return ProcessSave();
        }
    }
}
