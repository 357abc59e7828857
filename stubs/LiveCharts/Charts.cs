// Stand-in for the LiveCharts pie chart (not the real library): the chart lists each series'
// title and value as text, with only the members this program uses.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts
{
    public class SeriesCollection : ObservableCollection<Wpf.PieSeries>
    {
    }

    public class ChartValues<T> : ObservableCollection<T>
    {
    }
}

namespace LiveCharts.Defaults
{
    public class ObservableValue
    {
        public ObservableValue(double value)
        {
            Value = value;
        }

        /// <summary>
        /// Setting Value here raises no change notice, so a chart already shown keeps the old
        /// number, whereas LiveCharts' ObservableValue notifies the chart, which redraws.
        /// </summary>
        public double Value { get; set; }

        public override string ToString() => Value.ToString();
    }
}

namespace LiveCharts.Wpf
{
    public class PieSeries
    {
        public string Title { get; set; }
        public IList Values { get; set; }
        public bool DataLabels { get; set; }

        public override string ToString() => $"{Title}: {string.Join(", ", Values.Cast<object>())}";
    }

    public class PieChart : ItemsControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(PieChart),
            new PropertyMetadata(null, (chart, e) => ((PieChart)chart).ItemsSource = (SeriesCollection)e.NewValue));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }
    }
}
