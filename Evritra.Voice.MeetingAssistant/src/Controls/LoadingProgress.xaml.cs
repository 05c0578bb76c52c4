/*
 * A loading indicator drawn as an arc, whose size, ring thickness, caption and animation are set
 * through dependency properties. Each property's change callback looks up the named XAML parts
 * (LoadingCanvas, LoadingPath, LoadingTBK) or the LoadingSB storyboard resource and changes them
 * directly, so those names must exist. SideLength resizes the canvas and redraws the arc, RingWith
 * sets the stroke width, IsHideText hides the caption, and IsLoading starts or stops the
 * storyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public partial class LoadingProgress : UserControl
    {
        public LoadingProgress()
        {
            this.InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for SideLength. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SideLengthProperty =
            DependencyProperty.Register("SideLength", typeof(Double), typeof(LoadingProgress),
            new FrameworkPropertyMetadata(0.0,
                new PropertyChangedCallback(OnSideLengthChanged)));

        public double SideLength
        {
            get { return (double)GetValue(SideLengthProperty); }
            set { SetValue(SideLengthProperty, value); }
        }

        /// <summary>
        /// Work is skipped when the canvas already has the requested width. Otherwise the canvas
        /// becomes a square of that side and the arc is rebuilt. Change callbacks fire only on a
        /// real value change, and the default is 0.0, so an instance left at the default keeps the
        /// size and path its XAML gave it.
        /// </summary>
        private static void OnSideLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingProgress loadingProgress = d as LoadingProgress;

            Double oldWithValue = Convert.ToDouble((loadingProgress.FindName("LoadingCanvas") as Canvas).Width);

            Double sideLength;
            // If the boxed value's text fails to parse, TryParse leaves sideLength at 0.
            Double.TryParse(e.NewValue.ToString(), out sideLength);

            if (oldWithValue == sideLength)
                return;

            Canvas loadingCanvas = loadingProgress.FindName("LoadingCanvas") as Canvas;
            if (loadingCanvas == null)
                return;
            loadingCanvas.Width = sideLength;
            loadingCanvas.Height = sideLength;

            Path loadingPath = loadingProgress.FindName("LoadingPath") as Path;
            if (loadingPath == null)
                return;
            StreamGeometry loadingStreamGeometry = new StreamGeometry();
            loadingStreamGeometry.FillRule = FillRule.EvenOdd;

            using (StreamGeometryContext sgc = loadingStreamGeometry.Open())
            {
                // This draws three quarters of a circle inscribed in the square. For a side of 40,
                // the figure starts at the top (20,0), then runs as a large counterclockwise arc
                // of radius 20 round the left and bottom. It ends at the right (40,20). The figure
                // is open and unfilled, so only the stroke set by RingWith is visible.
                sgc.BeginFigure(new Point(sideLength / 2, 0), false, false);
                sgc.ArcTo(new Point(sideLength, sideLength / 2), new Size(sideLength / 2, sideLength / 2), 0, true, SweepDirection.Counterclockwise, true, false);
            }
            // Freezing makes the geometry immutable, so WPF need not track changes to it and it
            // can be shared across threads.
            loadingStreamGeometry.Freeze();

            loadingPath.Data = loadingStreamGeometry;
        }

        public static readonly DependencyProperty IsHideTextProperty =
          DependencyProperty.Register("IsHideText", typeof(bool), typeof(LoadingProgress),
          new FrameworkPropertyMetadata(false,
              new PropertyChangedCallback(OnIsHideTextChanged)));

        public bool IsHideText
        {
            get { return (bool)GetValue(IsHideTextProperty); }
            set { SetValue(IsHideTextProperty, value); }
        }

        /// <summary>
        /// Only a true value does anything: the caption becomes Hidden, which still reserves its
        /// layout space. Setting the property back to false does not make the caption visible
        /// again.
        /// </summary>
        private static void OnIsHideTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingProgress loadingProgress = d as LoadingProgress;

            Boolean isHide;
            Boolean.TryParse(e.NewValue.ToString(), out isHide);

            if (isHide)
            {
                (loadingProgress.FindName("LoadingTBK") as TextBlock).Visibility = Visibility.Hidden;
            }
        }

        public static readonly DependencyProperty RingWithProperty =
            DependencyProperty.Register("RingWith", typeof(Double), typeof(LoadingProgress),
            new FrameworkPropertyMetadata(0.0,
                new PropertyChangedCallback(OnRingWithPropertyChanged)));

        public double RingWith
        {
            get { return (Double)GetValue(RingWithProperty); }
            set { SetValue(RingWithProperty, value); }
        }

        /// <summary>
        /// The new value goes straight to the path's StrokeThickness. For example, a RingWith of 4
        /// draws the arc from OnSideLengthChanged as a 4-unit ring.
        /// </summary>
        private static void OnRingWithPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingProgress loadingProgress = d as LoadingProgress;

            Path loadingPath = loadingProgress.FindName("LoadingPath") as Path;
            if (loadingPath == null)
                return;

            loadingPath.StrokeThickness = (Double)e.NewValue;
        }

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(Boolean), typeof(LoadingProgress),
            new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(OnIsLoadingPropertyChanged)));

        public Boolean IsLoading
        {
            get { return (Boolean)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// TryFindResource searches this control's resources, then up the element tree and into the
        /// application. It returns null instead of throwing when LoadingSB is absent, and then the
        /// change has no visible effect. IsLoading already reads the new value here, because the
        /// callback runs after the value is stored.
        /// </summary>
        private static void OnIsLoadingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingProgress loadingProgress = d as LoadingProgress;
            if (loadingProgress == null)
                return;

            Storyboard loadingStoryboard = loadingProgress.TryFindResource("LoadingSB") as Storyboard;

            if (loadingStoryboard == null)
                return;

            if (loadingProgress.IsLoading)
            {
                loadingStoryboard.Begin();
            }
            else
            {
                loadingStoryboard.Stop();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
