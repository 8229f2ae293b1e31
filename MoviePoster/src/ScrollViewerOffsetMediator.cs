using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// Lets an animation scroll a ScrollViewer: animating ScrollableHeightMultiplier scrolls the
    /// bound ScrollViewer to that fraction of its scrollable height (0 top, 1 bottom; larger
    /// values stop at the bottom).
    /// </summary>
    public class ScrollViewerOffsetMediator : FrameworkElement
    {
        public static readonly DependencyProperty ScrollViewerProperty =
            DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(ScrollViewerOffsetMediator),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ScrollableHeightMultiplierProperty =
            DependencyProperty.Register("ScrollableHeightMultiplier", typeof(double), typeof(ScrollViewerOffsetMediator),
                new PropertyMetadata(0.0, (d, e) => ((ScrollViewerOffsetMediator)d).scrollTo()));

        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        }

        public double ScrollableHeightMultiplier
        {
            get { return (double)GetValue(ScrollableHeightMultiplierProperty); }
            set { SetValue(ScrollableHeightMultiplierProperty, value); }
        }

        private void scrollTo()
        {
            if (ScrollViewer != null)
            {
                ScrollViewer.ScrollToVerticalOffset(ScrollableHeightMultiplier * ScrollViewer.ScrollableHeight);
            }
        }
    }
}
