using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Command of the snapshot tool
    /// </summary>
    public class SnapshotCommandArgs : CommandArgs
    {
        /// <summary>
        /// Whether the command was started on the snapshot area
        /// </summary>
        public bool HitSnapshotTool;
        public int PageIndex = -1;
        /// <summary>
        /// Snapshot area on the page at zoom 1
        /// </summary>
        public Rect RawSnapshotRect;
        public double ZoomFactor = 1;
        public int CropLeft;
        public int CropTop;

        public SnapshotCommandArgs()
        {
            CommandTarget = TargetType.SnapshotTool;
        }

        /// <summary>
        /// Copy: puts the image of the snapshot area on the clipboard
        /// </summary>
        public override bool DoCommand()
        {
            if (pageViewer == null || pageViewer.Document == null || CommandType != CommandType.Copy)
            {
                return false;
            }
            try
            {
                Rect rect = Helpers.GetDpiRelatedRect(new Rect((int)(RawSnapshotRect.Left * ZoomFactor), (int)(RawSnapshotRect.Top * ZoomFactor), (int)(RawSnapshotRect.Width * ZoomFactor), (int)(RawSnapshotRect.Height * ZoomFactor)));
                rect = new Rect((int)(rect.Left + CropLeft * ZoomFactor), (int)(rect.Top + CropTop * ZoomFactor), (int)rect.Width, (int)rect.Height);
                if (rect.Width <= 0 || rect.Height <= 0)
                {
                    return false;
                }
                byte[] image = CPDFWrapper.RenderPDFPageToArray(pageViewer.Document, PageIndex, rect, ZoomFactor, true, true, DrawModes.Draw_Mode_Normal, uint.MaxValue);
                if (image == null)
                {
                    return false;
                }
                WriteableBitmap clipboardBitmap = new WriteableBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Bgra32, null);
                clipboardBitmap.WritePixels(new Int32Rect(0, 0, (int)rect.Width, (int)rect.Height), image, clipboardBitmap.BackBufferStride, 0);
                Clipboard.SetImage(clipboardBitmap);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
