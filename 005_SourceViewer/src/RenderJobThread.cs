using System.Collections.Generic;
using System.Threading;
using GalleFen.PDFDocument;

namespace MiveVo
{
    /// <summary>
    /// Internal rendering data item
    /// </summary>
    internal class RenderJobItem
    {
        /// <summary>
        /// Render index
        /// </summary>
        public int RenderIndex;

        /// <summary>
        /// Render pages range list
        /// </summary>
        public List<RangeRect> RenderTaskList;
    }

    /// <summary>
    /// Internal rendering frame data
    /// </summary>
    internal class RenderFrame
    {
        /// <summary>
        /// Rendering start index 
        /// </summary>
        public int RenderStart;

        /// <summary>
        /// Rendering end index 
        /// </summary>
        public int RenderEnd;

        /// <summary>
        /// Zoom factor 
        /// </summary>
        public double ZoomFactor;

        /// <summary>
        /// Rendering draw mode 
        /// </summary>
        public DrawModes DrawMode;

        /// <summary>
        /// Custom background color 
        /// </summary>
		public uint CustomBgColor = 0xFFFFFFFF;

        /// <summary>
        /// Rendering document object 
        /// </summary>
        public CPDFDocument Doc;

        /// <summary>
        /// When set, a cache miss renders the page into the cache and then reads the bitmap back
        /// from it.
        /// </summary>
        public bool cacheEnable;

        /// <summary>
        /// Flag of rendering annotation or not
        /// </summary>
        public bool RenderAnnot;

        /// <summary>
        /// Flag of rendering text edit area
        /// </summary>
        public bool TextEditRender;

        /// <summary>
        /// Rendering job item list
        /// </summary>
        public List<RenderJobItem> Job = new List<RenderJobItem>();
    }

    /// <summary>
    /// Internal rendering page frame job threaded
    /// </summary>
	internal class RenderJobThread
    {
        /// <summary>
        /// Thread notify finished handler
        /// </summary>
        /// <param name="JobTaskList"></param>
        public delegate void NotifyRenderFinished(RenderFrame JobTaskList);

        /// <summary>
        /// Thread Notify finished method
        /// </summary>
        public NotifyRenderFinished NotifyFinshed;

        /// <summary>
        /// Flag of quitting the thread
        /// </summary>
        public bool QuitThread = false;

        /// <summary>
        /// Thread wait event
        /// </summary>
        public AutoResetEvent WaitEvent;

        /// <summary>
        /// Thread Object
        /// </summary>
        private Thread JobThread;

        /// <summary>
        /// Thread task locker
        /// </summary>
		private object TaskLock = new object();

        /// <summary>
        /// Flag of quit the thread
        /// </summary>
		private bool quitInternal;

        /// <summary>
        /// Wait render frame list
        /// </summary>
        private List<RenderFrame> RenderPageList = new List<RenderFrame>();

        /// <summary>
        /// Thread is quit totally
        /// </summary>
		public bool ThreadQuited
        {
            get
            {
                // DoWork clears JobThread as it leaves its loop, so this turns true only after the
                // worker has finished.
                return JobThread == null;
            }
        }

        /// <summary>
        /// The worker starts at construction, so a new instance already has a running thread.
        /// </summary>
        public RenderJobThread()
        {
            StartJob();
        }

        /// <summary>
        /// Work flow.
        /// </summary>
        private void DoWork()
        {
            // Both flags are checked once per pass, so a frame already being rendered is finished
            // before the thread exits.
            while (!QuitThread && !quitInternal)
            {
                if (RenderPageList.Count > 0)
                {
                    RenderFrame Task = new RenderFrame();
                    lock (TaskLock)
                    {
                        // Only the head frame is rendered. Every other queued frame is dropped,
                        // and its items lose their Content so nothing keeps holding that data.
                        Task = RenderPageList[0];
                        for (int k = 1; k < RenderPageList.Count; k++)
                        {
                            foreach (var frame in RenderPageList[k].Job)
                            {
                                foreach (var renderItem in frame.RenderTaskList)
                                {
                                    renderItem.Content = null;
                                }
                            }
                        }
                        RenderPageList.Clear();
                    }

                    // Rendering runs outside the lock, so AddTask can queue new frames meanwhile;
                    // they are picked up on the next pass.
                    foreach (var frame in Task.Job)
                    {
                        foreach (var renderItem in frame.RenderTaskList)
                        {
                            // Annotation views are bound for every item, whatever RenderAnnot
                            // says.
                            renderItem.RenderPage.BindAnnotsView(Task.Doc, Task.ZoomFactor, renderItem);
                            if (Task.TextEditRender)
                            {
                                renderItem.RenderPage.BindTextEditView(Task.Doc, Task.ZoomFactor, renderItem);
                            }
                            if (Task.cacheEnable && !renderItem.RenderPage.GetBitmapDataFromCache(renderItem, Task.ZoomFactor))
                            {
                                renderItem.RenderPage.RenderPdfToCache(renderItem, Task);
                                renderItem.RenderPage.GetBitmapDataFromCache(renderItem, Task.ZoomFactor);
                            }
                            else
                            {
                                // RenderAnnot is passed for both flag arguments, so they always
                                // match.
                                renderItem.ImageData = CPDFWrapper.RenderPDFPageToArray(Task.Doc, renderItem.PageIndex, renderItem.RectRange, Task.ZoomFactor, Task.RenderAnnot, Task.RenderAnnot, Task.DrawMode, Task.CustomBgColor);
                            }
                        }
                    }

                    // The handler is called on the worker thread, not on the thread that queued
                    // the frame.
                    if (NotifyFinshed != null)
                    {
                        //raise up render finished.
                        NotifyFinshed(Task);
                    }
                }
                if (RenderPageList.Count == 0)
                {
                    // AddTask never signals the event, so a new frame waits at most 10 ms. Waking
                    // on a timeout also lets the quit flags be seen without a Set.
                    WaitEvent.WaitOne(10);
                }
            }
            // ThreadQuited reads this, and it ends the wait loop in StartJob.
            JobThread = null;
        }

        /// <summary>
        /// Start the thread for rendering
        /// </summary>
		public void StartJob()
        {
            // Stops any earlier worker first: raise the internal flag, wake it, and poll every 100
            // ms until it has ended.
            while (JobThread != null && JobThread.IsAlive)
            {
                quitInternal = true;
                WaitEvent.Set();
                Thread.Sleep(100);
            }
            // Both flags must be reset before the new thread starts, or it would leave its loop at
            // once.
            QuitThread = false;
            quitInternal = false;
            JobThread = new Thread(DoWork);
            // DoWork waits on this event, so it has to exist before Start.
            WaitEvent = new AutoResetEvent(false);
            JobThread.Start();
        }

        /// <summary>
        /// Add a render task
        /// </summary>
        /// <param name="JobTask">Render content</param>
        /// <param name="InsertHead">Rendering in head of frame list or in order for end</param>
        public void AddTask(RenderFrame JobTask, bool InsertHead = false)
        {
            // Same lock as the take-and-clear in DoWork, so a frame is never added halfway through
            // that step.
            lock (TaskLock)
            {
                if (InsertHead)
                {
                    // A head frame is the one rendered next; anything queued behind it is
                    // discarded.
                    RenderPageList.Insert(0, JobTask);
                }
                else
                {
                    // An appended frame is discarded if another frame is still ahead of it when
                    // the worker picks up work.
                    RenderPageList.Add(JobTask);
                }
            }
        }
    }
}
