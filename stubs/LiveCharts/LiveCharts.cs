// Stand-in for the LiveCharts package (not served here): the value and series containers the
// program fills.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>
    {
        public ChartValues() { }
        public ChartValues(IEnumerable<T> values) : base(values) { }
    }

    public class ChartPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public enum LegendLocation { None, Top, Right, Bottom, Left }

    public class SeriesCollection : ObservableCollection<object> { }
}

namespace LiveCharts.Defaults
{
    public class ObservableValue
    {
        public ObservableValue(double value) { Value = value; }
        public double Value { get; set; }
    }
}
