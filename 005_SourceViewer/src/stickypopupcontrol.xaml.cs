/*
 * Shows a movable, resizable note popup for an annotation, hosted in the adorner layer of a
 * PagesViewer. Each popup built with a viewer joins a static registry that FindPopSticky searches
 * by page and annotation index, and closing removes it from both that registry and the adorner
 * layer. Dragging and resizing share PressPoint, where (0,0) means no drag is in progress, and
 * CanMove, which resizing clears so the same movement does not also move the popup. Focus on the
 * text makes the background opaque; losing focus restores the earlier alpha and, when PopupCreate
 * is set, closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MiveVo.PdfViewer;

namespace MiveVo
{
    /// <summary>
    /// 弹出的批注窗口
    /// </summary>
    internal partial class StickyPopupControl : UserControl
    {
        /// <summary>
        /// 弹出批注本身是否可以被移动
        /// </summary>
        public bool CanMove { get; set; } = true;
        /// <summary>
        /// 用于批注的移动
        /// </summary>
        Point PressPoint;
        public Point OffsetParent;
        /// <summary>
        /// 保存对应的pdf页面id
        /// </summary>
        public int PageIndex;
        /// <summary>
        /// 保存对应的批注在pdf页面中的排列位置
        /// </summary>
        public int AnnotIndex;
        /// <summary>
        /// 弹出窗口对应的viewer
        /// </summary>
        public PagesViewer ParentViewr;
        /// <summary>
        /// The presenter that wraps this control inside Poplayer; both are needed again to remove
        /// the popup on close.
        /// </summary>
        private AdornerContentPresenter LayerContent;
        private AdornerLayer Poplayer;
        public event EventHandler PlaceChange;
        public event EventHandler Closed;
        /// <summary>
        /// When true, the popup closes as soon as its text box loses focus.
        /// </summary>
        public bool PopupCreate = false;
        /// <summary>
        /// Holds the background alpha saved on focus so it can be restored on blur.
        /// </summary>
        private byte saveOpacity = 1;

        public StickyPopupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor registers the popup and attaches it to the viewer's adorner layer.
        /// The mouse handlers are added with handledEventsToo, so they still run after the text box
        /// or inner controls have handled the event.
        /// </summary>
        public StickyPopupControl(PagesViewer parentView)
        {
            InitializeComponent();

            ParentViewr = parentView;
            PopStickList.Add(this);

            Poplayer = AdornerLayer.GetAdornerLayer(ParentViewr);
            LayerContent = new AdornerContentPresenter(ParentViewr);
            LayerContent.VisualContent = this;
            Poplayer.Add(LayerContent);

            this.AddHandler(MouseUpEvent, new MouseButtonEventHandler(StickyPopupControl_MouseUp), true);
            this.ContentText.AddHandler(MouseDownEvent, new MouseButtonEventHandler(StickyPopupControl_MouseDown), true);
            this.Loaded += StickyPopupControl_Loaded;

            this.ContentText.GotFocus += ContentText_GotFocus;
            this.ContentText.LostFocus += ContentText_LostFocus;
        }

        /// <summary>
        /// Restores the alpha saved in ContentText_GotFocus; closing goes through the close-button
        /// path, so Closed is raised as well.
        /// </summary>
        private void ContentText_LostFocus(object sender, RoutedEventArgs e)
        {
            Color color = ((SolidColorBrush)GridUi.Background).Color;
            color.A = saveOpacity;
            GridUi.Background = new SolidColorBrush(color);
            if (PopupCreate)
            {
                CloseText_MouseDown(this, null);
            }
        }

        private void ContentText_GotFocus(object sender, RoutedEventArgs e)
        {
            Color color = ((SolidColorBrush)GridUi.Background).Color;
            saveOpacity = color.A;
            color.A = 255;
            GridUi.Background = new SolidColorBrush(color);
        }
        /// <summary>
        /// Putting the caret after the existing text means typing appends to the note.
        /// </summary>
        private void StickyPopupControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ContentText.Focus();
            this.ContentText.CaretIndex = this.ContentText.Text.Length;
        }

        /// <summary>
        /// A press inside the text box resets PressPoint to the no-drag sentinel, so selecting text
        /// does not move the popup.
        /// </summary>
        private void StickyPopupControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PressPoint = new Point(0, 0);
        }

        /// <summary>
        /// Ends a resize by re-enabling moves and releasing the grip capture taken in
        /// ResizeGrip_MouseMove.
        /// </summary>
        private void StickyPopupControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.CanMove = true;
            this.GripControl.ReleaseMouseCapture();
        }
        #region StickyPopupControl Properties
        /// <summary>
        /// Hides UserControl.Background and forwards to the inner grid; the getter casts, so the
        /// grid background must be a SolidColorBrush.
        /// </summary>
        public new SolidColorBrush Background
        {
            get { return (SolidColorBrush)GridUi.Background; }
            set { GridUi.Background = value; }
        }
        public string StickyText
        {
            get { return ContentText.Text; }
            set { ContentText.Text = value; }
        }
        /// <summary>
        /// Never reports less than the minimum size, which matters before layout while ActualWidth
        /// is still 0.
        /// </summary>
        public double StickyWidth
        {
            get { return Math.Max(GridUi.ActualWidth, GridUi.MinWidth); }
            set { GridUi.Width = value; }
        }
        public double StickyHeight
        {
            get { return Math.Max(GridUi.ActualHeight, GridUi.MinHeight); }
            set { GridUi.Height = value; }
        }
        public string StickyAuthor
        {
            get { return AuthorText.Text; }
            set { AuthorText.Text = value; }
        }
        public string StickyDate
        {
            get { return DateText.Text; }
            set
            {
                // Only the PDF date form with 14 digits right after "D:" (yyyyMMddHHmmss) is
                // handled; any other value leaves the shown date unchanged.
                if (Regex.IsMatch(value, "(?<=D\\:)[0-9]{14}"))
                {
                    // Parse failures are swallowed, so a value that forms no valid date keeps the
                    // previous text.
                    try
                    {
                        List<char> chars = Regex.Match(value, "(?<=D\\:)[0-9]{14}").Value.ToList();
                        // Each insert index counts the separators already added, so positions 4,
                        // 7, 10, 13 and 16 produce the layout yyyy-MM-dd HH:mm:ss that
                        // DateTime.Parse accepts.
                        chars.Insert(4, '-');
                        chars.Insert(7, '-');
                        chars.Insert(10, ' ');
                        chars.Insert(13, ':');
                        chars.Insert(16, ':');

                        StringBuilder strNow = new StringBuilder();
                        foreach (char c in chars)
                        {
                            strNow.Append(c);
                        }

                        DateText.Text = DateTime.Parse(strNow.ToString()).ToString("MM/dd/yyyy HH:mm");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// The grid's Canvas position, in the same coordinates that the drag and resize clamps
        /// compare with the viewport size.
        /// </summary>
        public double Left
        {
            get { return Canvas.GetLeft(GridUi); }
            set { Canvas.SetLeft(GridUi, value); }
        }
        public double Top
        {
            get { return Canvas.GetTop(GridUi); }
            set { Canvas.SetTop(GridUi, value); }
        }
        #endregion
        #region StickyPopupControl Event
        /// <summary>
        /// Grows the grid by the mouse delta since the last event, then makes the current point the
        /// new reference for the next delta.
        /// </summary>
        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point cliPoint = e.GetPosition(this);
                double newWidth = this.GridUi.ActualWidth + (cliPoint.X - PressPoint.X);
                double newHeight = this.GridUi.ActualHeight + (cliPoint.Y - PressPoint.Y);
                // The right and bottom edges are held 5 px inside the viewport: Left 300, viewport
                // width 800 and a new width of 520 give 800 - 300 - 5 = 495.
                if (Left + newWidth >= ParentViewr.ViewportWidth)
                {
                    newWidth = ParentViewr.ViewportWidth - Left - 5;
                }
                if (Top + newHeight >= ParentViewr.ViewportHeight)
                {
                    newHeight = ParentViewr.ViewportHeight - Top - 5;
                }
                this.GridUi.Width = newWidth;
                this.GridUi.Height = newHeight;
                PressPoint = cliPoint;
                // Clearing CanMove stops OnMouseMove from dragging during the resize, and capture
                // keeps moves arriving after the pointer leaves the grip.
                this.CanMove = false;
                if (!this.GripControl.IsMouseCaptured)
                {
                    this.GripControl.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// Setting PlaceChange to null drops every subscriber so no position updates fire after
        /// closing; unlike ClosePop, this also raises Closed.
        /// </summary>
        private void CloseText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PlaceChange = null;
            PopStickList.Remove(this);
            this.Poplayer.Remove(this.LayerContent);
            this.Closed?.Invoke(sender, EventArgs.Empty);
        }

       /// <summary>
       /// Detaches the popup the same way as the close button but without raising Closed.
       /// </summary>
       public void ClosePop()
        {
            PlaceChange = null;
            PopStickList.Remove(this);
            this.Poplayer.Remove(this.LayerContent);
        }

        /// <summary>
        /// Records the drag start relative to the control; a later move measures its delta from
        /// this point.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            PressPoint = e.GetPosition(this);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            e.Handled = true;
            PlaceChange?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Leaving the control cancels any pending drag by resetting PressPoint to the sentinel.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            e.Handled = true;
            PlaceChange?.Invoke(null, new EventArgs());
            PressPoint = new Point(0, 0);

        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.CanMove = true;
            this.PlaceChange?.Invoke(this, new EventArgs());
            PressPoint = new Point(0, 0);
            this.GripControl.ReleaseMouseCapture();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            e.Handled = true;
            // A drag needs the left button held, a source outside the text box and resize grip,
            // moving allowed, and a press recorded.
            if (e.LeftButton == MouseButtonState.Pressed && e.Source.GetType() != typeof(TextBox) && e.Source.GetType() != typeof(ResizeGrip))
            {
                if (!this.CanMove || (PressPoint.X == 0 && PressPoint.Y == 0))
                {
                    return;
                }
                Point cliPoint = e.GetPosition(this);
                double newX = Left + (cliPoint.X - PressPoint.X);
                double newY = Top + (cliPoint.Y - PressPoint.Y);
                // Clamping keeps the popup inside the viewport: Left 700, width 200, viewport 800
                // and a 50 px move right give 750, which is pulled back to 600.
                if (newX < 0)
                {
                    newX = 0;
                }
                if (newX + GridUi.ActualWidth > ParentViewr.ViewportWidth)
                {
                    newX = ParentViewr.ViewportWidth - GridUi.ActualWidth;
                }
                if (newY < 0)
                {
                    newY = 0;
                }
                if (newY + GridUi.ActualHeight > ParentViewr.ViewportHeight)
                {
                    newY = ParentViewr.ViewportHeight - GridUi.ActualHeight;
                }
                Left = newX;
                Top = newY;
                PressPoint = cliPoint;
                // Raised on every step of a drag, so subscribers can follow the popup's position
                // as it moves.
                PlaceChange?.Invoke(null, new EventArgs());
            }
        }
        #endregion
        #region StickyPopupControl Function
        /// <summary>
        /// 返回对应批注的批注窗
        /// </summary>
        /// <param name="findPageIndex"></param>
        /// <param name="findAnnotIndex"></param>
        /// <returns></returns>
        internal static StickyPopupControl FindPopSticky(int findPageIndex, int findAnnotIndex)
        {
            // A linear search that returns the first popup matching both indices, or null when
            // none does.
            foreach (StickyPopupControl sticky in PopStickList)
            {
                if (sticky.PageIndex == findPageIndex && sticky.AnnotIndex == findAnnotIndex)
                {
                    return sticky;
                }
            }
            return null;
        }


        /// <summary>
        /// Shared by every popup; entries are added by the viewer constructor and removed by either
        /// close method.
        /// </summary>
        static List<StickyPopupControl> PopStickList = new List<StickyPopupControl>();
        #endregion
    }
}
