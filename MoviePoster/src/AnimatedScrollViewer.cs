/*
 * Setting either property, directly or from an animation, scrolls the viewer through its callback.
 * Reading it back gives the last value set, not where the user may have dragged the scroll bar
 * since.
 */
using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// A ScrollViewer whose offsets can be animated: ScrollViewer's own offsets are read-only, so a
    /// storyboard animates CurrentVerticalOffset / CurrentHorizontalOffset and these scroll to it.
    /// </summary>
    public class AnimatedScrollViewer : ScrollViewer
    {
        /// <summary>
        /// The callback runs only when the value changes. If the property already holds 0 and the
        /// user has scrolled away, setting 0 again does not scroll back; the value has to change
        /// first.
        /// </summary>
        public static readonly DependencyProperty CurrentVerticalOffsetProperty =
            DependencyProperty.Register("CurrentVerticalOffset", typeof(double), typeof(AnimatedScrollViewer),
                new PropertyMetadata(0.0, (d, e) => ((AnimatedScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue)));

        public static readonly DependencyProperty CurrentHorizontalOffsetProperty =
            DependencyProperty.Register("CurrentHorizontalOffset", typeof(double), typeof(AnimatedScrollViewer),
                new PropertyMetadata(0.0, (d, e) => ((AnimatedScrollViewer)d).ScrollToHorizontalOffset((double)e.NewValue)));

        public double CurrentVerticalOffset
        {
            get { return (double)GetValue(CurrentVerticalOffsetProperty); }
            set { SetValue(CurrentVerticalOffsetProperty, value); }
        }

        public double CurrentHorizontalOffset
        {
            get { return (double)GetValue(CurrentHorizontalOffsetProperty); }
            set { SetValue(CurrentHorizontalOffsetProperty, value); }
        }
    }
}
