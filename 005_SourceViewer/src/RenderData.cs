/*
 * Carries a page index and whether a render came from the mouse wheel, false by default.
 */
namespace MiveVo
{
    public class RenderData
    {
        /// <summary>
        /// 页面编号
        /// </summary>
        public int PageIndex
        {
            get; set;
        }

        /// <summary>
        /// 是否由鼠标滚轮触发
        /// </summary>
        public bool IsMouseWheel
        {
            get; set;
        } = false;
    }
}
