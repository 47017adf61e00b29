using System.Collections.Generic;
using System.Windows;

namespace MiveVo.PdfViewer
{
    /// <summary>
    /// 选中文本节点
    /// </summary>
    public class TextSelectNode
    {
        /// <summary>
        /// 页面顺序号
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 选中的文字
        /// </summary>
        public string SelectText { get; set; }

        /// <summary>
        /// 文字开始的外边框
        /// </summary>
        public Point StartPoint { get; set; }

        /// <summary>
        /// 文字列表
        /// </summary>
        public List<Rect> RawRect { get; set; } = new List<Rect>();
    }
}
