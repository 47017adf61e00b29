using System.Collections.Generic;
using System.Linq;

namespace MiveVo.AnnotView
{
    /// <summary>
    /// 隐藏注释数据
    /// </summary>
    public class AnnotHideData
    {
        /// <summary>
        /// 页码索引
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 注释索引
        /// </summary>
        public int AnnotIndex { get; set; }
    }
    /// <summary>
    /// 注释可见性助手
    /// </summary>
    internal class AnnotVisibleHelper
    {
        /// <summary>
        /// 当前可见的注释数据
        /// </summary>
        internal Dictionary<int,List<AnnotHideData>> ShowAnnotList { get; set; } = new Dictionary<int, List<AnnotHideData>>();


        public void Clear()
        {
            ShowAnnotList.Clear();
        }
        /// <summary>
        /// 判断注释是否可见
        /// </summary>
        /// <param name="pageIndex">页码索引</param>
        /// <param name="annotIndex">注释索引</param>
        /// <returns>注释是否可见</returns>
        public bool CheckAnnotVisible(int pageIndex, int annotIndex)
        {
            if (ShowAnnotList.ContainsKey(pageIndex))
            {
                foreach (var item in ShowAnnotList[pageIndex])
                {
                    if (item.PageIndex == pageIndex && item.AnnotIndex == annotIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 添加可见注释
        /// </summary>
        /// <param name="pageIndex">页码索引</param>
        /// <param name="annotIndex">注释索引</param>
        public void AddShowAnnot(int pageIndex, int annotIndex)
        {
            //pageIndex页面不存在字典，就先添加进去
            if (!ShowAnnotList.ContainsKey(pageIndex))
            {
                ShowAnnotList[pageIndex] = new List<AnnotHideData>();
            }

            var hidedatalist = ShowAnnotList[pageIndex];
            foreach (var item in hidedatalist)
            {
                //pageIndex + annotIndex是否已存在，已存在就不添加了
                if (item.PageIndex == pageIndex && item.AnnotIndex == annotIndex)
                {
                    return;
                }
            }
            //pageIndex + annotIndex不存在，添加进去
            hidedatalist.Add(new AnnotHideData { PageIndex = pageIndex, AnnotIndex = annotIndex });
        }
        /// <summary>
        /// 注释删除的时候进行更新可见注释数据
        /// </summary>
        public void AnnotRemoveUpdate(int pageIndex, int annotIndex)
        {
            if (ShowAnnotList.ContainsKey(pageIndex))
            {
                var annotdatalist = ShowAnnotList[pageIndex];
                var annotlist = annotdatalist.ToArray();
                foreach (var annot in annotlist)
                {
                    if (annot.AnnotIndex == annotIndex)
                    {
                        annotdatalist.Remove(annot);// 相等，删除
                        continue;
                    }
                    if (annot.AnnotIndex > annotIndex)
                    {
                        //前面的注释删除了，index需要往前递进1
                        annot.AnnotIndex--;
                    }
                }
            }
        }
    }
}
