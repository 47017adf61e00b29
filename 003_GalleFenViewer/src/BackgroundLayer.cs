/*
 * Wraps one BaseView as this layer's only child and forwards frame data, the background brush and
 * draw requests to it, so that view paints the background fill and page images.
 */
namespace MiveVo
{
    /// <summary>
    /// Background data layer implementation class
    /// </summary>
    public class BackgroundLayer : Layer.BaseLayer
    {
        BaseObject.BaseView baseView = null;
        public BackgroundLayer()
        {
            CurrentType = Layer.LayerType.kBackground;
            baseView = new BaseObject.BaseView();
            this.Children.Add(baseView);
        }
        internal void UpdataRenderFrame(RenderFrame renderFrame)
        {
            baseView.UpdataRenderFrame(renderFrame);
        }
        public void Draw(double ActualHeight, double ActualWidth)
        {
            // Height comes before width here, matching BaseView.Draw.
            baseView.Draw(ActualHeight, ActualWidth);
        }
        public void SetRenderBackground(System.Windows.Media.SolidColorBrush brush)
        {
            baseView.SetBackgroundBrush(brush);
        }
    }
}
