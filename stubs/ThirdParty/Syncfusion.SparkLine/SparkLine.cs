// Stand-in for Syncfusion's WPF SparkLine chart (not served by any registry here): a plain line of the values it gets.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Chart
{
    /// <summary>
    /// How a sparkline draws its values.
    /// </summary>
    public enum SparkLineTypes
    {
        Line
    }

    /// <summary>
    /// A small chart of the numbers in ItemsSource, left to right over the full width, scaled between
    /// VerticalAxisMinimumValue (bottom) and VerticalAxisMaximumValue (top).
    /// </summary>
    public class SparkLine : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SparkLine),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnItemsSourceChanged));

        public static readonly DependencyProperty VerticalAxisMinimumValueProperty = DependencyProperty.Register(
            nameof(VerticalAxisMinimumValue), typeof(double), typeof(SparkLine),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty VerticalAxisMaximumValueProperty = DependencyProperty.Register(
            nameof(VerticalAxisMaximumValue), typeof(double), typeof(SparkLine),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        public SparkLineTypes SparkLineType { get; set; } = SparkLineTypes.Line;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The value at the bottom edge; NaN: the smallest value shown.
        /// </summary>
        public double VerticalAxisMinimumValue
        {
            get { return (double)GetValue(VerticalAxisMinimumValueProperty); }
            set { SetValue(VerticalAxisMinimumValueProperty, value); }
        }

        /// <summary>
        /// The value at the top edge; NaN: the largest value shown.
        /// </summary>
        public double VerticalAxisMaximumValue
        {
            get { return (double)GetValue(VerticalAxisMaximumValueProperty); }
            set { SetValue(VerticalAxisMaximumValueProperty, value); }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sparkLine = (SparkLine)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= sparkLine.ItemsChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += sparkLine.ItemsChanged;
            }
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = new Size(ActualWidth, ActualHeight);
            if (Background != null)
            {
                drawingContext.DrawRectangle(Background, null, new Rect(size));
            }

            var values = ItemsSource?.Cast<object>().Select(item => System.Convert.ToDouble(item)).ToList();
            if (values == null || values.Count < 2 || size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            double minimum = double.IsNaN(VerticalAxisMinimumValue) ? values.Min() : VerticalAxisMinimumValue;
            double maximum = double.IsNaN(VerticalAxisMaximumValue) ? values.Max() : VerticalAxisMaximumValue;
            double range = maximum - minimum;
            double step = size.Width / (values.Count - 1);

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                for (int i = 0; i < values.Count; i++)
                {
                    // A flat range draws the line through the middle.
                    double fraction = range > 0 ? (values[i] - minimum) / range : 0.5;
                    var point = new Point(i * step, size.Height * (1 - fraction));
                    if (i == 0)
                    {
                        context.BeginFigure(point, false, false);
                    }
                    else
                    {
                        context.LineTo(point, true, false);
                    }
                }
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, new Pen(Foreground ?? Brushes.Black, 1), geometry);
        }
    }
}
