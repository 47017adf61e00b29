using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace GalleFen.PDFPage.Edit
{
    /// <summary>
    /// Keeps two kinds of native text position. charPlace is the cursor. startPlace and endPlace
    /// are the selection. Cursor moves, edits and hit tests pass charPlace in and write the new
    /// position back into the same field.
    /// </summary>
    public class CPDFEditTextArea : CPDFEditArea
    {

        #region public property
        /// <summary>
        /// Return the Selected text rects.
        /// </summary>
        public List<Rect> SelectLineRects { get; private set; }
        /// <summary>
        /// The selected text
        /// </summary>
        public string SelectText { get; private set; }

        #endregion

        #region internal property

        private Import.EditCharPlace_Cpp charPlace;
        /// <summary>
        /// A char_index of -1 in both places is the cleared-selection state set by
        /// ClearSelectChars.
        /// </summary>
        internal Import.EditCharPlace_Cpp startPlace;
        internal Import.EditCharPlace_Cpp endPlace;
        private List<string> fontList;
        /// <summary>
        /// Kept in a field so the delegate is not garbage-collected while native code holds its
        /// function pointer from GetFunctionPointerForDelegate.
        /// </summary>
        private Import.PtrCallback callback;


        #endregion

        internal CPDFEditTextArea(CPDFEditPage editPage, IntPtr editAreaPtr) :
            base(editPage, editAreaPtr, CPDFEditType.EditText)
        {
            SelectLineRects = new List<Rect>();
            SelectText = "";
        }

        /// <summary>
        /// Select the text of previous cursor.
        /// </summary>
        /// <returns></returns>
        public bool GetPrevCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            // The current cursor goes in by value and the moved cursor comes back by ref into the
            // same field.
            return NativeMethod.CPDFNative.GetPrevCharPlace(EditAreaPtr, charPlace, ref charPlace);
        }

        /// <summary>
        /// Select the next text.
        /// </summary>
        /// <returns></returns>
        public bool GetNextCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetNextCharPlace(EditAreaPtr, charPlace, ref charPlace);
        }

        /// <summary>
        /// Select the upper character of the cursor
        /// </summary>
        /// <returns></returns>
        public bool GetUpCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetUpCharPlace(EditAreaPtr, charPlace, ref charPlace);
        }

        /// <summary>
        /// Select the character below the cursor.
        /// </summary>
        /// <returns></returns>
        public bool GetDownCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetDownCharPlace(EditAreaPtr, charPlace, ref charPlace);
        }

        /// <summary>
        /// Sets the character that is selected to point the lower-left cursor.
        /// </summary>
        /// <param name="point">point</param>
        /// <returns></returns>
        public bool SelectCharItemAtPos(Point point)
        {
            if (!IsValid())
            {
                return false;
            }
            Import.CPoint cPoint = new Import.CPoint((float)point.X, (float)point.Y);
            // A hit test moves only the cursor. The selection fields and SelectLineRects are not
            // changed.
            return NativeMethod.CPDFNative.SelectCharItemAtPos(this.EditPage.Page.PagePtr, EditAreaPtr, cPoint, ref charPlace);
        }

        private void SelectCharsRangeAtPos(Point startPoint, Point endPoint)
        {
            Import.CPoint spoint = new Import.CPoint((float)startPoint.X, (float)startPoint.Y);
            Import.CPoint epoint = new Import.CPoint((float)endPoint.X, (float)endPoint.Y);
            // Both selection ends are written by native from the two points.
            NativeMethod.CPDFNative.SelectCharsRangeAtPos(this.EditPage.Page.PagePtr, EditAreaPtr, spoint, epoint, ref startPlace, ref endPlace);
        }

        private void GetSelectLineRects()
        {
            // A new list is created each time, so a list handed out earlier is never changed. With
            // zero rects the property stays empty.
            SelectLineRects = new List<Rect>();
            int rectCount = NativeMethod.CPDFNative.GetSelectLineRectsCounts(EditAreaPtr, this.startPlace, this.endPlace);
            if (rectCount == 0)
            {
                return;
            }
            // One CRect per line, read back by offset i times the struct size.
            var rectsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Import.CRect)) * rectCount);
            NativeMethod.CPDFNative.GetSelectLineRects(this.EditPage.Page.PagePtr, EditAreaPtr, startPlace, endPlace, rectsPtr);
            for (int i = 0; i < rectCount; i++)
            {
                Import.CRect item = (Import.CRect)Marshal.PtrToStructure(rectsPtr + i * Marshal.SizeOf(typeof(Import.CRect)), typeof(Import.CRect));
                Rect rect = new Rect(item.left, item.top, item.width(), item.height());
                SelectLineRects.Add(rect);
            }
            Marshal.FreeHGlobal(rectsPtr);
        }

        /// <summary>
        /// Gets the text in the range specified by two coordinate points.
        /// </summary>
        /// <param name="startPoint">start point</param>
        /// <param name="endPoint">end point</param>
        public void GetSelectChars(Point startPoint, Point endPoint)
        {
            if (!IsValid())
            {
                return;
            }
            // The range must be set first, because the rects and the text are both read from
            // startPlace and endPlace.
            SelectCharsRangeAtPos(startPoint, endPoint);
            GetSelectLineRects();
            SelectText = NativeMethod.CPDFNative.GetTextByRange(EditAreaPtr, startPlace, endPlace);
        }

        /// <summary>
        /// Returns the last selected text.
        /// </summary>
        public void GetLastSelectChars()
        {
            if (!IsValid())
            {
                return;
            }
            // The stored places go to native by ref and may come back adjusted. Rects and text are
            // therefore computed from the refreshed values.
            NativeMethod.CPDFNative.RefreshRange(this.EditAreaPtr, ref this.startPlace, ref this.endPlace);
            GetSelectLineRects();
            SelectText = NativeMethod.CPDFNative.GetTextByRange(EditAreaPtr, startPlace, endPlace);
        }

        /// <summary>
        /// Select all text.
        /// </summary>
        public void SelectAllChars()
        {
            if (!IsValid())
            {
                return;
            }
            NativeMethod.CPDFNative.GetBeginAndEndCharPlace(EditAreaPtr, ref this.startPlace, ref this.endPlace);
            // After selecting all, the cursor sits at the end of the text.
            charPlace = endPlace;
            GetSelectLineRects();
            SelectText = NativeMethod.CPDFNative.GetTextByRange(EditAreaPtr, startPlace, endPlace);
        }

        /// <summary>
        /// Clear selected text.
        /// </summary>
        public void ClearSelectChars()
        {
            // The cursor in charPlace is left where it was; only the selection is reset.
            SelectLineRects = new List<Rect>();
            SelectText = "";
            startPlace = new Import.EditCharPlace_Cpp();
            endPlace = new Import.EditCharPlace_Cpp();
            startPlace.char_index = -1;
            endPlace.char_index = -1;
        }

        /// <summary>
        /// Delete the text to the left of the cursor
        /// </summary>
        public bool BackSpaceChar()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.BackSpaceChar(EditAreaPtr, this.charPlace, ref this.charPlace, true);
        }

        /// <summary>
        /// Delete the character where the cursor is
        /// </summary>
        public bool DeleteChar()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.DeleteChar(EditAreaPtr, this.charPlace, ref this.charPlace, true);
        }

        /// <summary>
        /// Delete the text being selected
        /// </summary>
        public bool DeleteChars()
        {
            if (!IsValid())
            {
                return false;
            }
            // Deletes between the selection ends and writes the resulting cursor into charPlace.
            return NativeMethod.CPDFNative.DeleteChars(EditAreaPtr, this.startPlace, this.endPlace, ref this.charPlace, true);
        }

        /// <summary>
        /// Move the cursor to the starting position of the current line
        /// </summary>
        /// <returns></returns>
        public bool GetLineBeginCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetLineBeginCharPlace(EditAreaPtr, this.charPlace, ref this.charPlace);
        }

        /// <summary>
        /// Move the cursor to the end of the current line
        /// </summary>
        /// <returns></returns>
        public bool GetLineEndCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetLineEndCharPlace(EditAreaPtr, this.charPlace, ref this.charPlace);
        }

        /// <summary>
        /// Move the cursor to the beginning of the current paragraph
        /// </summary>
        /// <returns></returns>
        public bool GetSectionBeginCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetSectionBeginCharPlace(EditAreaPtr, this.charPlace, ref this.charPlace);
        }

        /// <summary>
        /// Move the cursor to the end of the current paragraph
        /// </summary>
        /// <returns></returns>
        public bool GetSectionEndCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetSectionEndCharPlace(EditAreaPtr, this.charPlace, ref this.charPlace);
        }

        /// <summary>
        /// Move the cursor to the next word
        /// </summary>
        /// <returns></returns>
        public bool GetNextWordCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetNextWordCharPlace(EditAreaPtr, this.charPlace, ref this.charPlace);
        }

        /// <summary>
        /// Move the cursor to the previous word
        /// </summary>
        /// <returns></returns>
        public bool GetPreWordCharPlace()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.GetPreWordCharPlace(EditAreaPtr, this.charPlace, ref this.charPlace);
        }

        /// <summary>
        /// Set font size of the selected text.
        /// </summary>
        public bool SetCharsFontSize(float fontSize, bool autoBlock)
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.SetCharsFontSize(EditAreaPtr, this.startPlace, this.endPlace, fontSize, autoBlock, true);
        }

        /// <summary>
        /// Set font color of the selected text.To complete the selection or sets the cursor position;Before setting the color
        /// </summary>
        public bool SetCharsFontColor(byte r, byte g, byte b)
        {
            if (!IsValid())
            {
                return false;
            }
            int[] color = new int[] { r, g, b };
            return NativeMethod.CPDFNative.SetCharsFontColor(EditAreaPtr, this.startPlace, this.endPlace, color, true);
        }

        /// <summary>
        /// Sets the transparency of the selected text. To complete the selection or sets the cursor position;Before setting the transparency
        /// </summary>
        public bool SetCharsFontTransparency(byte transparency)
        {
            if (!IsValid())
            {
                return false;
            }
            // Maps 0-255 to the 0-1 float that native takes: 255 becomes 1.0 and 128 becomes about
            // 0.502.
            return NativeMethod.CPDFNative.SetCharsFontTransparency(EditAreaPtr, this.startPlace, this.endPlace, transparency / 255f, true);
        }

        /// <summary>
        /// Set the selected text.
        /// </summary>
        /// <param name="isBold">Whether to bold. true is bold; false is not bold.</param>
        public bool SetCharsFontBold(bool isBold)
        {
            if (!IsValid())
            {
                return false;
            }
            // Removing bold uses a separate native clear call, not a flag on the set call.
            if (isBold)
            {
                return NativeMethod.CPDFNative.SetCharsFontBold(EditAreaPtr, this.startPlace, this.endPlace, true);
            }
            else
            {
                return NativeMethod.CPDFNative.ClearCharsFontBold(EditAreaPtr, this.startPlace, this.endPlace, true);
            }
        }

        /// <summary>
        /// Returns whether the selected one is a bold font. To complete the selection
        /// </summary>
        /// <returns></returns>
        public bool IsCharsFontBold()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.IsCharsFontBold(EditAreaPtr, this.startPlace, this.endPlace);
        }

        /// <summary>
        /// Set the selected text to italic.
        /// </summary>
        /// <param name="isItalic">boolean values to judge whether italic. true is italic, false is not italic</param>
        public bool SetCharsFontItalic(bool isItalic)
        {
            if (!IsValid())
            {
                return false;
            }
            if (isItalic)
            {
                return NativeMethod.CPDFNative.SetCharsFontItalic(EditAreaPtr, this.startPlace, this.endPlace, true);
            }
            else
            {
                return NativeMethod.CPDFNative.ClearCharsFontItalic(EditAreaPtr, this.startPlace, this.endPlace, true);
            }
        }

        /// <summary>
        /// Whether the selected text is italic
        /// </summary>
        /// <returns></returns>
        public bool IsCharsFontItalic()
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.IsCharsFontItalic(EditAreaPtr, this.startPlace, this.endPlace);
        }

        /// <summary>
        /// To set the selected text font.
        /// </summary>
        public bool SetCharsFontName(string fontName)
        {
            if (!IsValid() || string.IsNullOrEmpty(fontName))
            {
                return false;
            }
            return NativeMethod.CPDFNative.SetFontFromNativeTrueTypeFont(EditAreaPtr, this.startPlace, this.endPlace, fontName, true);
        }

        /// <summary>
        /// Gets the font name of the selected text.To complete the selection or to set the cursor position
        /// </summary>
        public string GetCharsFontName()
        {
            if (!IsValid())
            {
                return "";
            }
            // Reads the font at the cursor, not at the selection. The native string is copied to
            // managed memory first and then freed through DeleteCharsPtr, so the order of these
            // calls matters.
            IntPtr ptr = NativeMethod.CPDFNative.GetBaseFontName(EditAreaPtr, charPlace);
            string font = Marshal.PtrToStringAnsi(ptr);
            NativeMethod.CPDFNative.DeleteCharsPtr(ptr);
            return font;
        }

        /// <summary>
        /// Gets a list of available font names in the file.
        /// </summary>
        /// <returns></returns>
        public List<string> GetFontList()
        {
            if (!IsValid())
            {
                return new List<string>();
            }
            // Cached after the first successful call. Later calls return the same list instance
            // without asking native again, so callers that change it change the cache.
            if (fontList != null)
            {
                return fontList;
            }
            fontList = new List<string>();
            // Native calls GetFontName once per font name, and each call appends to fontList.
            callback = new Import.PtrCallback(GetFontName);
            NativeMethod.CPDFNative.GetNativeTrueTypeFont(EditAreaPtr, Marshal.GetFunctionPointerForDelegate(callback));
            return fontList;
        }

        private void GetFontName(IntPtr fontName)
        {
            fontList.Add(Marshal.PtrToStringAnsi(fontName));
        }

        /// <summary>
        /// Insert text at the mouse cursor position, not the range selected text.
        /// </summary>
        public bool InsertText(string text)
        {
            if (!IsValid())
            {
                return false;
            }
            // Text containing a backspace character is rejected before reaching native. text must
            // not be null, or Regex.IsMatch throws.
            if (Regex.IsMatch(text, "[\b]+"))
            {
                return false;
            }
            return NativeMethod.CPDFNative.InsertText(EditAreaPtr, this.charPlace, text, ref this.charPlace, true);
        }

        /// <summary>
        /// Gets the range of words that point to the upper left corner of the word.
        /// </summary>
        public Rect GetRectForWordAtPos(Point point)
        {
            if (!IsValid())
            {
                return new Rect(0, 0, 0, 0);
            }
            Import.CPoint cPoint = new Import.CPoint((float)point.X, (float)point.Y);
            Import.CRect rect = new Import.CRect();
            NativeMethod.CPDFNative.GetRectForWordAtPos(EditPage.Page.PagePtr, EditAreaPtr, cPoint, ref rect, ref startPlace, ref endPlace);
            // Selects the word under the point and puts the cursor at its end. SelectLineRects is
            // not refreshed; the returned rect covers the word.
            this.charPlace = endPlace;
            SelectText = NativeMethod.CPDFNative.GetTextByRange(EditAreaPtr, startPlace, endPlace);
            return new Rect(rect.left, rect.top, rect.width(), rect.height());
        }

        /// <summary>
        /// Gets the range of words that point to the upper left corner of the line.
        /// </summary>
        public Rect GetRectForLineAtPos(Point point)
        {
            if (!IsValid())
            {
                return new Rect(0, 0, 0, 0);
            }
            Import.CPoint cPoint = new Import.CPoint((float)point.X, (float)point.Y);
            Import.CRect rect = new Import.CRect();
            NativeMethod.CPDFNative.GetRectForLineAtPos(EditPage.Page.PagePtr, EditAreaPtr, cPoint, ref rect, ref startPlace, ref endPlace);
            // Same as the word case, but for a whole line. SelectLineRects is left unchanged.
            this.charPlace = endPlace;
            SelectText = NativeMethod.CPDFNative.GetTextByRange(EditAreaPtr, startPlace, endPlace);
            return new Rect(rect.left, rect.top, rect.width(), rect.height());
        }

        /// <summary>
        /// Select paragraph of the pointing text position.
        /// </summary>
        public bool GetSectionAtPos(Point point)
        {
            if (!IsValid())
            {
                return false;
            }
            Import.CPoint cPoint = new Import.CPoint((float)point.X, (float)point.Y);
            NativeMethod.CPDFNative.GetSectionAtPos(EditPage.Page.PagePtr, EditAreaPtr, cPoint, ref startPlace, ref endPlace);
            this.charPlace = endPlace;
            GetSelectLineRects();
            SelectText = NativeMethod.CPDFNative.GetTextByRange(EditAreaPtr, startPlace, endPlace);
            // Returns true whenever the area is valid, whatever native did.
            return true;
        }

        /// <summary>
        /// Gets the style of the currently positioned text, the return argument is true, and the argument fails if it is false.
        /// </summary>
        /// <param name="fontSize">fontSize.</param>
        /// <param name="fontColor">The array length is 3, and the color RGB value from 0 to 255.</param>
        /// <param name="transparency">transparency.</param>
        /// <param name="isBold">Whether to bold</param>
        /// <param name="isItalic">Whether to italic.</param>
        public bool GetTextStyle(ref float fontSize, ref byte[] fontColor, ref byte transparency, ref bool isBold, ref bool isItalic)
        {
            // GetFontList is called only to fill the font cache; its result is not used here.
            if (!IsValid())
            {
                return false;
            }
            //获取字体名称列表
            GetFontList();
            int[] color = new int[3];
            float transValue = 0f;
            // fontColor and transparency are replaced only on success. fontSize, isBold and
            // isItalic are passed to native by ref directly.
            if (NativeMethod.CPDFNative.GetTextStyle(EditAreaPtr, charPlace, ref fontSize, color, ref transValue, ref isBold, ref isItalic))
            {
                fontColor = new byte[3];
                fontColor[0] = (byte)color[0];
                fontColor[1] = (byte)color[1];
                fontColor[2] = (byte)color[2];
                // Maps native 0-1 back to 0-255. 0.5 gives 127.5, which Math.Round's default
                // to-even rule turns into 128.
                transparency = (byte)Math.Round(transValue * 255f);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the pixel position of the currently positioned cursor relative to the lower left corner of the page.
        /// </summary>
        /// <param name="lowPoint">low point.</param>
        /// <param name="highPoint">high point.</param>
        public bool GetTextCursorPoints(ref Point lowPoint, ref Point highPoint)
        {
            if (!IsValid())
            {
                return false;
            }
            Import.CPoint lowPointGet = new Import.CPoint();
            Import.CPoint highPointGet = new Import.CPoint();
            // The caller's points are overwritten only when native succeeds.
            if (NativeMethod.CPDFNative.GetTextCursorPoints(EditPage.Page.PagePtr, EditAreaPtr, charPlace, ref lowPointGet, ref highPointGet))
            {
                lowPoint = new Point(lowPointGet.x, lowPointGet.y);
                highPoint = new Point(highPointGet.x, highPointGet.y);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the entire text block alignment.
        /// </summary>
        /// <param name="alignType">align type.</param>
        public bool SetTextAreaAlign(TextAlignType alignType)
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.SetTextAligningBlock(EditAreaPtr, (int)alignType, true);
        }

        /// <summary>
        /// Sets the current paragraph alignment.
        /// </summary>
        /// <param name="alignType">align type.</param>
        public bool SetTextSectionAlign(TextAlignType alignType)
        {
            if (!IsValid())
            {
                return false;
            }
            // Aligns the paragraph containing the cursor. SetTextRangeAlign uses the selection
            // instead.
            return NativeMethod.CPDFNative.SetTextAligningSection(EditAreaPtr, (int)alignType, charPlace, true);
        }

        /// <summary>
        /// Sets the selected text alignment.
        /// </summary>
        /// <param name="alignType">align type.</param>
        public bool SetTextRangeAlign(TextAlignType alignType)
        {
            if (!IsValid())
            {
                return false;
            }
            return NativeMethod.CPDFNative.SetTextAligningRange(EditAreaPtr, (int)alignType, startPlace, endPlace, true);
        }

        /// <summary>
        /// Gets the current paragraph alignment.
        /// </summary>
        /// <returns></returns>
        public TextAlignType GetTextSectionAlign()
        {
            if (!IsValid())
            {
                return TextAlignType.AlignNone;
            }
            // The native int is cast straight to TextAlignType, so it must match that enum's
            // values.
            return (TextAlignType)NativeMethod.CPDFNative.GetTextSectionAlignType(EditAreaPtr, charPlace);
        }

        /// <summary>
        /// Returns all text in the text block.
        /// </summary>
        /// <returns></returns>
        public string GetAllChars()
        {
            if (!IsValid())
            {
                return "";
            }
            // These locals shadow the selection fields, so reading all text leaves the user's
            // selection untouched.
            Import.EditCharPlace_Cpp startPlace = new Import.EditCharPlace_Cpp();
            Import.EditCharPlace_Cpp endPlace = new Import.EditCharPlace_Cpp();
            NativeMethod.CPDFNative.GetBeginAndEndCharPlace(EditAreaPtr, ref startPlace, ref endPlace);
            return NativeMethod.CPDFNative.GetTextByRange(EditAreaPtr, startPlace, endPlace);
        }

        /// <summary>
        /// Update the text content
        /// </summary>
        /// <param name="replaceText">text to be replaced</param>
        /// <returns></returns>
        internal bool ReplaceText(string replaceText)
        {
            if (!IsValid())
            {
                return false;
            }
            // The selection is refreshed from native before replacing. Both ends come back by ref
            // and may change again after the replace.
            NativeMethod.CPDFNative.RefreshRange(EditAreaPtr, ref startPlace, ref endPlace);
            return NativeMethod.CPDFNative.ReplaceText(EditAreaPtr, ref startPlace, ref endPlace, replaceText, true);
        }
    }
}
