using GalleFen.PDFAnnotation;
using MiveVo;
using MiveVo.AnnotView;
using MiveVo.PdfViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// Provide annotations change to external operations
    /// </summary>
    public class AnnotHandlerEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the current type of annotation
        /// </summary>
        public AnnotArgsType EventType { get; protected set; }

        /// <summary>
        /// Gets or sets the text content of annotation
        /// </summary>
        public string Content { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the plain text content for annotations that has a text markup appearance
        /// </summary>
        public string MarkupContent { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the creator name of annotation
        /// </summary>
        public string Author {  get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the create time of annotation
        /// </summary>
        public string CreateTime { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the update time of annotation
        /// </summary>
        public string UpdateTime { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the page Index of current annotation
        /// </summary>
        public int PageIndex { get; set;} = -1;

        /// <summary>
        /// Gets or sets the index of current annotation
        /// </summary>
        public int AnnotIndex { get; set; } = -1;

        /// <summary>
        /// Sets whether locked
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Sets whether click through
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the WidgetField
        /// </summary>
        public FormField FormField { get; set; }
        internal VisualElement AnnotVisual = null;

        public bool IsOnlyDrawRect = false;

        internal System.Windows.Rect ClientRect = new System.Windows.Rect();

        internal bool IsNeedDraw = true;

        internal List<AnnotAttrib> ChangedAttribList = new List<AnnotAttrib>();

        internal bool IsUpdateInternal = false;

        internal bool IsNeedSave = true;

        internal bool IsPasteParam = false;

        /// <summary>
        /// Initialize annotation args instance 
        /// </summary>
        public AnnotHandlerEventArgs()
        {
            this.EventType = AnnotArgsType.AnnotNone;
        }

        /// <summary>
        /// Update the annotation by custom args
        /// </summary>
        public void UpdateAnnotByEventArgs()
        {
            if (AnnotVisual != null && AnnotVisual.AnnotCore != null && AnnotVisual.AnnotCore.IsValid())
            {
                AnnotVisual.UpdateAnnotInternal(this);
            }

            ChangedAttribList.Clear();
        }
        /// <summary>
        /// Check whether two sets of data are equal
        /// </summary> 
        /// <param name="compareArgs"></param>
        /// <returns>If it is true, data is equal</returns>
        public virtual bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            return true;
        }

        /// <summary>
        /// Check whether two dash styles have the same dashes (a DashStyle compares by reference)
        /// </summary>
        internal static bool CheckDashEqual(DashStyle dash, DashStyle compareDash)
        {
            if (dash == null || compareDash == null)
            {
                return dash == compareDash;
            }
            return dash.Offset == compareDash.Offset && (dash.Dashes ?? new DoubleCollection()).SequenceEqual(compareDash.Dashes ?? new DoubleCollection());
        }


        /// <summary>
        /// Gets the current annotation object of the SDK
        /// </summary>
        /// <returns>The CPDFAnnotation of this annotation</returns>
        public virtual GalleFen.PDFAnnotation.CPDFAnnotation GetPDFAnnot()
        {
            if(this.AnnotVisual!=null)
            {
                return this.AnnotVisual.AnnotCore;
            }
            return null;
        }
        /// <summary>
        /// It is best to call this method when refreshing annotations externally
        /// </summary>
        public virtual void Draw()
        {
            if (this.AnnotVisual is LineMeasureAnnot)
            {
                (this.AnnotVisual as LineMeasureAnnot).PaintBitmap = null;
            }
            if (this.AnnotVisual is PolyLineMeasureAnnot)
            {
                (this.AnnotVisual as PolyLineMeasureAnnot).PaintBitmap = null;
            }
            if(this.AnnotVisual is PolygonMeasureAnnot)
            {
                (this.AnnotVisual as PolygonMeasureAnnot).PaintBitmap = null;
            }
            this.AnnotVisual?.OpenDraw();
            this.AnnotVisual?.Draw();
            this.AnnotVisual?.CloseDraw();
        }
        internal virtual void AddPasteOffset(int offsetX, int offsetY, System.Windows.Size pageSize)
        {
            ClientRect.X += offsetX;
            ClientRect.Y += offsetY;


            if (ClientRect.Left < 0)
            {
                ClientRect.X = 0;
            }
            if (ClientRect.Top < 0)
            {
                ClientRect.Y = 0;
            }
            if (ClientRect.Right > pageSize.Width)
            {
                ClientRect.X = pageSize.Width - Math.Min(ClientRect.Width, pageSize.Width);
            }
            if (ClientRect.Bottom > pageSize.Height)
            {
                ClientRect.Y = pageSize.Height - Math.Min(ClientRect.Height, pageSize.Height);
            }
        }

        internal virtual void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            
        }

        internal virtual Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            return new Dictionary<AnnotAttrib, object>();
        }

        internal virtual AnnotHandlerEventArgs Clone()
        {
            return new AnnotHandlerEventArgs
            {
                AnnotIndex = this.AnnotIndex,
                Author = this.Author,
                Content = this.Content,
                CreateTime = this.CreateTime,
                EventType = this.EventType,
                MarkupContent = this.MarkupContent,
                PageIndex = this.PageIndex,
                UpdateTime = this.UpdateTime,
                AnnotVisual = null,
                ChangedAttribList = new List<AnnotAttrib>(this.ChangedAttribList),
                ClientRect = this.ClientRect,

            };
        }
    }

    /// <summary>
    /// Gets data from selected annotations
    /// </summary>
    public class AnnotAttribEvent
    {
        public Dictionary<AnnotAttrib, object> Attribs = new Dictionary<AnnotAttrib, object>();
        internal List<AnnotHandlerEventArgs> AnnotItemsList = new List<AnnotHandlerEventArgs>();
        internal List<AnnotAttrib> ChangedAttribList = new List<AnnotAttrib>();
        internal PagesViewer pagesViewer;

        /// <summary>
        /// Sets whether reset during creation
        /// </summary>
        public bool IsAnnotCreateReset = false;
        internal static AnnotAttribEvent Empty { get; }

        /// <summary>
        /// Gets annotation attribute changed events from the specified annotation parameters
        /// </summary>
        /// <param name="annotArgs">Annotation parameters</param>
        /// <param name="annotAttrib">Attribute</param>
        /// <returns></returns>
        public static AnnotAttribEvent GetAnnotAttribEvent(AnnotHandlerEventArgs annotArgs, Dictionary<AnnotAttrib, object> annotAttrib)
        {
            if (annotArgs == null)
            {
                return Empty;
            }
            AnnotAttribEvent annotEvent = new AnnotAttribEvent();
            annotEvent.Attribs = annotAttrib;
            annotEvent.AnnotItemsList.AddCheck(annotArgs);
            foreach (var item in annotAttrib.Keys)
            {
                annotEvent.ChangedAttribList.Add(item);
            }
            if(annotArgs.AnnotVisual!=null)
            {
                annotEvent.pagesViewer = VisualTreeHelper.GetParent(annotArgs.AnnotVisual) as PagesViewer;
            }
            return annotEvent;
        }

        internal static AnnotAttribEvent GetAnnotAttribEvent(List<VisualElement> selectAnnotList)
        {
            if (selectAnnotList.Count > 0)
            {
                AnnotAttribEvent annotEvent = new AnnotAttribEvent();
                annotEvent.Attribs = selectAnnotList[0].GetAnnotAttrib();
                annotEvent.AnnotItemsList.AddCheck(selectAnnotList[0].GetAnnotEventArgs());
                for (int i = 1; i < selectAnnotList.Count; i++)
                {
                    var attrib = selectAnnotList[i].GetAnnotAttrib();
                    foreach (var iKey in annotEvent.Attribs.Keys.ToArray())
                    {
                        if (!attrib.ContainsKey(iKey))
                        {
                            annotEvent.Attribs.Remove(iKey);
                        }
                    }
                    annotEvent.AnnotItemsList.AddCheck(selectAnnotList[i].GetAnnotEventArgs());
                }
                AnnotHandlerEventArgs firstItemEvent = selectAnnotList[0].GetAnnotEventArgs();
                if (firstItemEvent != null && firstItemEvent.AnnotVisual != null)
                {
                    annotEvent.pagesViewer = VisualTreeHelper.GetParent(selectAnnotList[0].GetAnnotEventArgs().AnnotVisual) as PagesViewer;
                }
                return annotEvent;
            }
            return Empty;
        }

        /// <summary>
        /// Get dictionary of page index and Annotation index arrays
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<int>> GetPageAnnotsIndex()
        {
            Dictionary<int, List<int>> keyValuePairs = new Dictionary<int, List<int>>();
            foreach (var item in AnnotItemsList)
            {
                if (item.PageIndex != -1 && item.AnnotIndex != -1)
                {
                    if (!keyValuePairs.ContainsKey(item.PageIndex))
                    {
                        keyValuePairs[item.PageIndex] = new List<int>();
                    }
                    keyValuePairs[item.PageIndex].Add(item.AnnotIndex);
                }
            }
            return keyValuePairs;
        }

        /// <summary>
        /// Get AnnotHandlerEventArgs with type from the selected annotations
        /// </summary>
        /// <param name="argsType"></param>
        /// <returns></returns>
        public List<AnnotHandlerEventArgs> GetAnnotHandlerEventArgs(AnnotArgsType argsType)
        {
          return  this.AnnotItemsList.Where(x => x.EventType == argsType).ToList();
        }

        /// <summary>
        /// Modify the corresponding Attribute value
        /// </summary>
        /// <param name="attrib"></param>
        /// <param name="updateData"></param>
        public void UpdateAttrib(AnnotAttrib attrib, object updateData)
        {
            if(Attribs.ContainsKey(attrib))
            {
                Attribs[attrib] = updateData;
                if(!ChangedAttribList.Contains(attrib))
                {
                    ChangedAttribList.Add(attrib);
                }
            }
        }

        /// <summary>
        /// Update existing selected annotations
        /// </summary>
        public void UpdateAnnot()
        {
            if (ChangedAttribList.Count > 0)
            {
                UndoHistoryItemGroup pHistoryItemGroup = new UndoHistoryItemGroup();
                List<AnnotEditEvent> editEvents = new List<AnnotEditEvent>();
                bool isSignPending = false;
                foreach (var item in AnnotItemsList)
                {
                    foreach (var attribItem in ChangedAttribList)
                    {
                        if (Attribs.ContainsKey(attribItem))
                        {
                            if (attribItem == AnnotAttrib.Locked || (!item.Locked))
                            {
                                item.UpdateAnnotAttrib(attribItem, Attribs[attribItem]);
                            }
                        }
                    }
                    if (item.AnnotVisual != null)
                    {
                        if (!item.AnnotVisual.AnnotLocked||(!item.Locked))
                        {
                            if (item.AnnotVisual.AnnotCore != null && item.AnnotVisual.AnnotCore.IsValid())
                            {
                                item.IsUpdateInternal = false;
                                UndoHistoryItem pHistoryItem = new UndoHistoryItem();
                                pHistoryItem.Action = ActionType.Modify;
                                pHistoryItem.DataPrev = item.AnnotVisual.GetAnnotEventArgs();
                                pHistoryItem.DataPrev.ChangedAttribList = new List<AnnotAttrib>(item.ChangedAttribList);
                                item.UpdateAnnotByEventArgs();
                                pHistoryItem.DataCurrent = item.AnnotVisual.GetAnnotEventArgs();
                                pHistoryItem.DataCurrent.ChangedAttribList = new List<AnnotAttrib>(pHistoryItem.DataPrev.ChangedAttribList);
                                if (!pHistoryItem.DataPrev.CheckDataEqual(pHistoryItem.DataCurrent))
                                {
                                    pHistoryItemGroup.HistoryItemList.AddCheck(pHistoryItem);
                                }

                                AnnotEditEvent annotEdit = new AnnotEditEvent();
                                annotEdit.ChangedAttribs = item.AnnotVisual.GetAnnotAttrib();
                                annotEdit.EditAction = ActionType.Modify;
                                annotEdit.EditAnnotArgs = item.AnnotVisual.GetAnnotEventArgs();
                                annotEdit.AnnotIndex = annotEdit.EditAnnotArgs.AnnotIndex;
                                editEvents.Add(annotEdit);
                                isSignPending = true;
                            }
                        }
                    }
                }
                if (pagesViewer != null)
                {
                    AnnotSyncEvent annotSync = new AnnotSyncEvent();
                    annotSync.AnnotEvent = this;
                    annotSync.HistoryItemGroup = pHistoryItemGroup;
                    if (isSignPending)
                    {
                        pagesViewer.InvokeAnnotSyncChanged(annotSync);
                    }

                    if (pHistoryItemGroup.HistoryItemList.Count > 0)
                    {
                        pagesViewer.UndoManager.AddChange(pHistoryItemGroup);
                    }

                    if (editEvents.Count > 0)
                    {
                        pagesViewer.InvokeAnnotEditHandler(editEvents);
                    }
                }
            }

            ChangedAttribList.Clear();
        }

        /// <summary>
        /// Gets the annotation type of currently selected annotation
        /// </summary>
        /// <returns></returns>
        public AnnotArgsType GetAnnotTypes()
        {
            if (this.AnnotItemsList.Count == 1)
            {
                return AnnotItemsList[0].EventType;
            }
            return AnnotArgsType.AnnotNone;
        }
    }

    /// <summary>
    /// Provide annotations change to external operations
    /// </summary>
    public class AnnotEditEvent
    {
        /// <summary>
        /// Gets the edit type of annotations
        /// </summary>
        public ActionType EditAction { get; internal set; }

        /// <summary>
        /// Gets the page Index of current annotation
        /// </summary>
        public int PageIndex
        {
            get
            {
                if (EditAnnotArgs != null)
                {
                    return this.EditAnnotArgs.PageIndex;
                }
                return -1;
            }
        }

        /// <summary>
        /// Gets or sets the index of current annotation
        /// </summary>
        public int AnnotIndex { get; set; }

        /// <summary>
        /// Gets the parameters of current annotations
        /// </summary>
        public AnnotHandlerEventArgs EditAnnotArgs { get; internal set; }
        /// <summary>
        /// Gets the attributes changed of current annotations
        /// </summary> 
        public Dictionary<AnnotAttrib, object> ChangedAttribs { get; internal set; }
    }

    internal class AnnotSyncEvent
    {
        public AnnotAttribEvent AnnotEvent;
        public List<AnnotEditEvent> EditEventList;
        internal UndoHistoryItemGroup HistoryItemGroup;
        internal Dictionary<int, List<PageImageItem>> PageImageDict = null;
        internal bool ForceReload = false;
    }
}
