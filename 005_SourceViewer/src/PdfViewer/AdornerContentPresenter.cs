/*
 * Draws arbitrary content over an adorned element by hosting one ContentPresenter as this
 * adorner's only visual child. Content set through VisualContent goes to that presenter, and
 * layout passes straight through to it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;


namespace MiveVo.PdfViewer
{
    internal class AdornerContentPresenter : Adorner
    {
        VisualCollection VisualChildren;

        ContentPresenter Content;

        public AdornerContentPresenter(UIElement adornedElement) : base(adornedElement)
        {
            // Parenting the collection to this adorner makes the presenter a visual child. The
            // GetVisualChild and VisualChildrenCount overrides below let WPF render and hit-test
            // it.
            VisualChildren = new VisualCollection(this);
            Content = new ContentPresenter();
            VisualChildren.Add(Content);
        }
        protected override Size MeasureOverride(Size constraint)
        {
            Content.Measure(constraint);
            return Content.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Placed at the adorner's origin and stretched to the full final size.
            Content.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));


            return Content.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // The collection holds one item, so only index 0 is valid.
            return VisualChildren[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return VisualChildren.Count;
            }
        }

        public object VisualContent
        {
            get
            {
                return Content.Content;
            }
            set
            {
                Content.Content = value;
            }
        }
    }
}
