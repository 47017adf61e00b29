using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using static System.Net.Mime.MediaTypeNames;

namespace MiveVo
{
    /// <summary>
    /// The custom can drag the pop-up box of note annotation
    /// </summary>
    public class StickyPopupExt : UserControl
    {
        #region Property
        /// <summary>
        /// Get or set the horizontal placement position in Canvas, always in user's view
        /// </summary>
        public double Left
        {
            get
            {
                return Canvas.GetLeft(this);
            }
            set
            {
                Canvas.SetLeft(this, value);
            }

        }
        /// <summary>
        /// Get or set the vertical placement position in Canvas, always in user's view
        /// </summary>
        public double Top
        {
            get
            {
                return Canvas.GetTop(this);
            }
            set
            {
                Canvas.SetTop(this, value);
            }
        }

        /// <summary>
        /// Drag container
        /// </summary>
        public FrameworkElement ContainerElement
        {
            get
            {
                return ParentViewr;
            }
        }

        /// <summary>
        /// Page number
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// Annotation serial number
        /// </summary>
        public int AnnotIndex { get; set; }
        /// <summary>
        /// Read-only
        /// </summary>
        public bool IsReadOnly { get; private set; } = false;
        /// <summary>
        /// Annotation content
        /// </summary>
        public string StickyNote { get; private set; }
        /// <summary>
        /// author
        /// </summary>
        public string Author { get; private set; }
        /// <summary>
        /// Annotation time
        /// </summary>
        public string DateText { get; private set; }
        /// <summary>
        /// color
        /// </summary>
        public Color StickyColor { get; private set; }
        #endregion

        internal PagesViewer ParentViewr = null;
        private static List<StickyPopupExt> PopStickList = new List<StickyPopupExt>();
        public EventHandler Closed;
        public EventHandler PlaceChange;
        private AdornerContentPresenter LayerContent;
        private AdornerLayer Poplayer;

        /// <summary>
        /// constructor
        /// </summary>
        public StickyPopupExt()
        {
            PopStickList.Add(this);
        }

        /// <summary>
        /// Get the text content of the sticky annot
        /// </summary>
        public virtual string GetText()
        {
            return string.Empty;
        }

        /// <summary>
        /// When the pop-up box input content is inaccessible, the data is saved and the annotation note property is updated.
        /// </summary>
        public virtual void Close()
        {

        }

        /// <summary>
        /// Setting Sticky Comment Popup Permissions
        /// </summary>
        /// <param name="readOnly">Read-only</param>
        public virtual void SetReadOnly(bool readOnly)
        {
            IsReadOnly = readOnly;
        }
        /// <summary>
        /// Set text content
        /// </summary>
        public virtual void SetStickyNote(string note)
        {
            StickyNote = note;
        }
        /// <summary>
        /// Set Author
        /// </summary>
        public virtual void SetAuthor(string author)
        {
            Author = author;
        }
        /// <summary>
        /// Set time text
        /// </summary>
        public virtual void SetDateText(string dateText)
        {
            DateText = dateText;
        }
        /// <summary>
        /// Set the annotated comment color
        /// </summary>
        public virtual void SetStickyColor(Color newColor)
        {
            StickyColor = newColor;
        }

        /// <summary>
        /// Remove the pop-up window from the sticky list.
        /// </summary>
        public void RemoveFromStickyList()
        {
            if (PopStickList != null)
            {
                PopStickList.Remove(this);
            }
        }

        internal static StickyPopupExt FindPopSticky(int findPageIndex, int findAnnotIndex)
        {
            foreach (StickyPopupExt pop in PopStickList)
            {
                if (pop.PageIndex == findPageIndex && pop.AnnotIndex == findAnnotIndex)
                {
                    return pop;
                }
            }
            return null;
        }

        internal void AddToLayer(PagesViewer pageView)
        {
            ParentViewr = pageView;
            if (ParentViewr != null)
            {
                Poplayer = AdornerLayer.GetAdornerLayer(pageView);
                LayerContent = new AdornerContentPresenter(pageView);
                LayerContent.VisualContent = this;
                Poplayer.Add(LayerContent);
            }
        }

        /// <summary>
        /// 弹出框从图层中移除
        /// </summary>
        public void RemoveFromLayer()
        {
            if (PopStickList != null)
            {
                PopStickList.Remove(this);
            }
            if (Poplayer != null)
            {
                Poplayer.Remove(LayerContent);
            }
        }

        /// <summary>
        /// 重新更新方法
        /// </summary>
        public void RefreshPosition()
        {
            if (LayerContent != null)
            {
                LayerContent.InvalidateArrange();
            }
        }
    }
}
