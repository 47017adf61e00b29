/*
 * Carries a viewer command between handlers: its type and target, the context menu to show, and
 * flags telling what the press landed on, such as an annotation, selected text, a link, media or a
 * form.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using System.Drawing.Text;



namespace MiveVo
{
    public class CommandArgs
    {
        public bool Handle;
        public ContextMenu PopupMenu;
        public CommandType CommandType;
        public TargetType CommandTarget;
        public Boolean PressOnAnnot;
        public Boolean PressOnSelectedText;
        public Boolean PressOnLink;
        public bool PressOnMedia;
        public bool PressOnSound;
        internal bool PressOnForm;
        internal PdfViewer.PagesViewer pageViewer;
        public CommandArgs()
        {
            CommandTarget = TargetType.None;
        }

        /// <summary>
        /// The base does nothing and returns false; subclasses override it to run a command.
        /// </summary>
        public virtual bool DoCommand()
        {
            return false;
        }
    }

}
