// Stand-in for the Visifire WPF chart library, which no package registry here serves. It holds
// the series and points that GT1050 hands it and draws nothing; only the members GT1050 uses are
// here.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Visifire.Charts
{
    public enum RenderAs
    {
        QuickLine
    }

    public class DataPoint
    {
        public double XValue
        {
            get;set;
        }
        public double YValue
        {
            get;set;
        }
    }

    public class DataSeries
    {
        public RenderAs RenderAs
        {
            get;set;
        }
        public ObservableCollection<DataPoint> DataPoints
        {
            get;
        } = new ObservableCollection<DataPoint>();
    }

    public class Chart : Control
    {
        public ObservableCollection<DataSeries> Series
        {
            get;
        } = new ObservableCollection<DataSeries>();
    }
}
