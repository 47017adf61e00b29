using System.Windows;

namespace MiveVo
{
    /// <summary>
    /// Click on the hyperlink area, the parameter typed in OnCustomNotify
    /// </summary>
    public enum CustomNotifyType
    {
        /// <summary>
        /// invalid
        /// </summary>
        None,
        /// <summary>
        /// Through OnCustomNotify to return the area determined by the hyperlink, 
        /// you need to convert the AreaLocate object of NotifyData to Rect (you can get the pixel rectangle of the target page rendering by using the GetPageRenderInfoByIndex method of the PdfViewer control), 
        /// and the availableSize used for the size of the rectangle shown below. Size calculation (when the mouse button is remagnified or reduced) to draw the framed area for this hyperlink.
        /// PaintRect = new Rect(data.Area.Left * availableSize.Width / data.PageBound.Width + data.PaintRect.Left, 
        /// data.Area.Top * availableSize. Height /data.PageBound.Height+data.PaintRect.Top, 
        /// data.Area.Width * availableSize.Width / data.PageBound.Width, 
        /// data.Area.Height * availableSize.Height / data.PageBoundHeight);                        
        /// </summary>
        LinkAreaLocate,
        /// <summary>
        /// PDF editing, image editing, NotifyData must provide the image path
        /// </summary>
        PDFEditImage
    }

    /// <summary>
    /// Target area, type: AreaLocate
    /// </summary>
    public class AreaLocate
    {
        /// <summary>
        /// Target area of the hyperlink
        /// </summary>
        public Rect Area { get; set; }
        /// <summary>
        /// Hyper-linked target page number
        /// </summary>
        public int PageIndex { get; set; }
    }

}
