using System.Windows.Input;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// Viewer commands that WPF does not define (ids in CustomCommandId)
    /// </summary>
    public static class CustomCommands
    {
        /// <summary>
        /// Paste text taking the style of the text it is pasted into
        /// </summary>
        public static readonly RoutedUICommand PasteMatchStyle = new RoutedUICommand("Paste and Match Style", CustomCommandId.PasteMatchStyle.ToString(), typeof(CustomCommands));
    }
}
