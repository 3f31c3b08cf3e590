/*
 * A spinner control whose dependency properties drive its named XAML parts. SideLength resizes
 * LoadingCanvas and redraws the arc in LoadingPath. RingWith sets the arc's stroke thickness.
 * IsHideText hides LoadingTBK. IsLoading begins or stops the LoadingSB storyboard, whose target is
 * set in the constructor. Each change callback looks up its element by name.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace BraveVel.Views
{
    /// <summary>
    /// LoadingProgress.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingProgress
    {
        public LoadingProgress()
        {
            InitializeComponent();
            // The storyboard is begun without a containing element, so it names its target here.
            Storyboard.SetTarget((Storyboard)Resources["LoadingSB"], LoadingCanvas);
        }

        public double SideLength
        {
            get { return (double)GetValue(SideLengthProperty); }
            set { SetValue(SideLengthProperty, value); }
        }

        public static readonly DependencyProperty SideLengthProperty =
            DependencyProperty.Register("SideLength", typeof(double), typeof(LoadingProgress), new PropertyMetadata(0d, OnSideLengthChanged));

        private static void OnSideLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var temp = d as LoadingProgress;
            // The current canvas width is compared with the new side length so that an unchanged
            // size skips the redraw.
            var origin = (temp.FindName("LoadingCanvas") as System.Windows.Controls.Canvas).Width;

            // The new value is read through its string form; if parsing fails, result stays 0.
            double.TryParse(e.NewValue.ToString(), out var result);
            if (origin == result)
                return;

            var canvas = temp.FindName("LoadingCanvas") as System.Windows.Controls.Canvas;
            if (canvas == null)
                return;
            canvas.Width = result;
            canvas.Height = result;

            var path = temp.FindName("LoadingPath") as Path;
            if (path == null)
                return;

            var g = new StreamGeometry();
            g.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext gc = g.Open())
            {
                // The figure starts at top centre and arcs to middle right with radius half the
                // side. For side 40, it runs from (20,0) to (40,20) with radius 20. The large-arc
                // flag and counterclockwise sweep draw three quarters of the circle and leave a
                // quarter gap.
                gc.BeginFigure(new Point(result / 2, 0), false, false);
                gc.ArcTo(new Point(result, result / 2), new Size(result / 2, result / 2), 0, true, SweepDirection.Counterclockwise, true, false);
            }

            // A frozen geometry can no longer be changed, and WPF can render it without tracking
            // changes.
            g.Freeze();
            path.Data = g;
        }

        public bool IsHideText
        {
            get { return (bool)GetValue(IsHideTextProperty); }
            set { SetValue(IsHideTextProperty, value); }
        }

        public static readonly DependencyProperty IsHideTextProperty =
            DependencyProperty.Register("IsHideText", typeof(bool), typeof(LoadingProgress), new PropertyMetadata(false, OnIsHideTextChanged));

        private static void OnIsHideTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var temp = d as LoadingProgress;
            bool.TryParse(e.NewValue.ToString(), out var result);
            // Only true acts, so setting the property back to false leaves the text hidden.
            if (result)
                (temp.FindName("LoadingTBK") as System.Windows.Controls.TextBlock).Visibility = Visibility.Hidden;
        }

        public double RingWith
        {
            get { return (double)GetValue(RingWithProperty); }
            set { SetValue(RingWithProperty, value); }
        }

        public static readonly DependencyProperty RingWithProperty =
            DependencyProperty.Register("RingWith", typeof(double), typeof(LoadingProgress), new PropertyMetadata(0d, OnRingWithPropertyChanged));

        private static void OnRingWithPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var temp = d as LoadingProgress;
            var path = temp.FindName("LoadingPath") as Path;
            if (path == null)
                return;

            // The value is a double by registration, so it is cast directly.
            path.StrokeThickness = (double)e.NewValue;
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoadingProgress), new PropertyMetadata(false, OnIsLoadingPropertyChanged));

        private static void OnIsLoadingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var temp = d as LoadingProgress;
            if (temp == null)
                return;
            // Begin is called without a containing element, so it relies on the target the
            // constructor set on this same resource.
            var sb = temp.TryFindResource("LoadingSB") as Storyboard;
            if (sb == null)
                return;

            // Inside the callback, IsLoading already holds the new value.
            if (temp.IsLoading)
            {
                sb.Begin();
            }
            else
            {
                sb.Stop();
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
