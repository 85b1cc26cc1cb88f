using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenreFen.Components
{
    /// <summary>
    /// Round progress display: an arc of Progress/100 of a full turn, starting at the top and
    /// running clockwise, with the percentage in the middle.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Centre and radius of the arc, in the middle of the 10 px ring of the 120 x 120 control.
        /// </summary>
        const double ArcCenter = 60.0;
        const double ArcRadius = 55.0;

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(CircularProgressBar),
                new PropertyMetadata(0.0, OnProgressChanged));

        public CircularProgressBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Progress in percent, 0 to 100.
        /// </summary>
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CircularProgressBar)d).UpdateArc((double)e.NewValue);
        }

        private void UpdateArc(double progress)
        {
            double percent = progress;
            txtProgress.Text = string.Format("{0:0}%", percent);

            if (percent <= 0.0)
            {
                pathProgressArc.Data = null;
            }
            else if (percent >= 100.0)
            {
                pathProgressArc.Data = new EllipseGeometry(new Point(ArcCenter, ArcCenter), ArcRadius, ArcRadius);
            }
            else
            {
                double angle = percent / 100.0 * 2.0 * Math.PI;
                Point start = new Point(ArcCenter, ArcCenter - ArcRadius);
                Point end = new Point(ArcCenter + ArcRadius * Math.Sin(angle), ArcCenter - ArcRadius * Math.Cos(angle));
                PathFigure figure = new PathFigure() { StartPoint = start };
                figure.Segments.Add(new ArcSegment(end, new Size(ArcRadius, ArcRadius), 0.0, percent > 50.0, SweepDirection.Clockwise, true));
                PathGeometry geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                pathProgressArc.Data = geometry;
            }
        }
    }
}
