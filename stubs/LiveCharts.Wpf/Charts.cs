// Stand-in for the LiveCharts.Wpf package (not served here): chart, axis and series types that
// hold what the program sets; the charts draw nothing, and the gauge shows its value as text.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class Separator : FrameworkElement
    {
        public double Step { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Axis : FrameworkElement
    {
        public string Title { get; set; }
        public string[] Labels { get; set; }
        public double LabelsRotation { get; set; }
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;
        public Separator Separator { get; set; }
    }

    public class AxesCollection : System.Collections.ObjectModel.ObservableCollection<Axis> { }

    public class CartesianChart : LiveCharts.Wpf.Charts.Base.Chart
    {
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
    }

    public static class DefaultGeometries
    {
        public static readonly Geometry Circle = new EllipseGeometry(new Point(0, 0), 1, 1);
    }

    public abstract class Series
    {
        public string Title { get; set; }
        public IEnumerable Values { get; set; }
        public bool DataLabels { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public Func<ChartPoint, string> LabelPoint { get; set; }
    }

    public class ColumnSeries : Series
    {
        public double MaxColumnWidth { get; set; }
    }

    public class LineSeries : Series
    {
        public Geometry PointGeometry { get; set; }
        public double PointGeometrySize { get; set; }
        public double LineSmoothness { get; set; }
    }

    public class PieSeries : Series { }

    /// <summary>Shows its value as a number in large type, e.g. 72.6 as "73"; no dial is drawn.</summary>
    public class Gauge : ContentControl
    {
        private double value;
        public double From { get; set; }
        public double To { get; set; } = 100;
        public double Value
        {
            get => value;
            set { this.value = value; Content = new TextBlock { Text = value.ToString("N0"), FontSize = 48, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }; }
        }
    }
}

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>What every chart holds: its series and how the legend and animations behave.</summary>
    public abstract class Chart : Control
    {
        public SeriesCollection Series { get; set; }
        public LegendLocation LegendLocation { get; set; }
        public bool DisableAnimations { get; set; }
    }
}
