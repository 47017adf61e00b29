using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MiveVo.PdfViewer;

namespace MiveVo
{
    /// <summary>
    /// Attributes of a selected PDF-edit area (or of the text to create), given to and taken from the host
    /// </summary>
    public class PDFEditEvent : EventArgs
    {
        /// <summary>
        /// Attributes the host changed; only these are applied
        /// </summary>
        public List<AnnotAttrib> ChangedAttribList { get; set; } = new List<AnnotAttrib>();
        public CPDFEditType EditType { get; set; } = CPDFEditType.None;
        public Color FontColor { get; set; }
        public string FontName { get; set; } = string.Empty;
        public double FontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public TextAlignType TextAlign { get; set; } = TextAlignType.AlignLeft;
        public byte Transparency { get; set; } = 255;
        /// <summary>
        /// New text areas grow with their text
        /// </summary>
        public bool AutoBlock { get; set; }
        public List<string> SystemFontNameList { get; set; } = new List<string>();
        internal BaseEditVisual EditVisual;

        /// <summary>
        /// Applies the changed attributes to the edit area this event came from (one undo step)
        /// </summary>
        public void UpdatePDFEditByEventArgs()
        {
            EditVisual?.UpdateByEventArgs(this, null);
            ChangedAttribList.Clear();
        }

        /// <summary>
        /// Applies each event's changed attributes to its edit area, as one undo step
        /// </summary>
        public static void UpdatePDFEditList(List<PDFEditEvent> editEvents)
        {
            UndoHistoryItemGroup historyGroup = new UndoHistoryItemGroup();
            PagesViewer pageViewer = null;
            foreach (PDFEditEvent editEvent in editEvents)
            {
                if (editEvent.EditVisual != null)
                {
                    pageViewer = pageViewer ?? VisualTreeHelper.GetParent(editEvent.EditVisual) as PagesViewer;
                    editEvent.EditVisual.UpdateByEventArgs(editEvent, historyGroup);
                }
                editEvent.ChangedAttribList.Clear();
            }
            if (pageViewer != null && historyGroup.HistoryItemList.Count > 0)
            {
                pageViewer.UndoManager.AddChange(historyGroup);
            }
        }
    }

    /// <summary>
    /// Command (copy, cut, paste, delete, context menu) on PDF-edit areas
    /// </summary>
    public class PDFEditCommand : CommandArgs
    {
        public CPDFEditType EditType = CPDFEditType.None;
        /// <summary>
        /// Text to paste, or selected text
        /// </summary>
        public string SelectText = string.Empty;
        /// <summary>
        /// Whether copied edit areas wait to be pasted
        /// </summary>
        public bool TextAreaCopied;

        public PDFEditCommand()
        {
            CommandTarget = TargetType.TextEdit;
        }
    }

    /// <summary>
    /// One copied PDF-edit area, kept for paste
    /// </summary>
    internal class PDFEditCommandData
    {
        public CPDFEditType EditType;
        public Rect ClientRect;
        public string TextContent;
        public bool EditAreaCopied;
        public CPDFCopyEditArea CopyArea;
        public CPDFEditPage EditPage;
    }

    /// <summary>
    /// Result of hit testing selected PDF-edit areas: control point (-1 none, 0 inside, 1-8 handles, 9 frame)
    /// </summary>
    internal class PDFEditHitResult
    {
        public int HitControlIndex = -1;
        public BaseEditVisual HitEditVisual;
        public bool HitOnMulti;
    }

    /// <summary>
    /// Edit area to select after a paste
    /// </summary>
    internal class PDFEditSelectionData
    {
        public int EditIndex;
        public int PageIndex;
        public ActionType Action;
        public CPDFEditType EditType;
    }
}
