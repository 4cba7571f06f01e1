// Stand-in for the Visifire WPF chart library, which no package registry here serves. It draws
// each QuickLine series as one plain line through its points, scaled to the control, with no axes,
// labels or legend; only the members GT1050 uses are here.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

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
        private static readonly Pen LinePen = new Pen(Brushes.Black, 1);

        public ObservableCollection<DataSeries> Series
        {
            get;
        } = new ObservableCollection<DataSeries>();

        public Chart()
        {
            Series.CollectionChanged += Series_CollectionChanged;
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataSeries series in e.NewItems)
                {
                    series.DataPoints.CollectionChanged += (s, args) => InvalidateVisual();
                }
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            foreach (DataSeries series in Series)
            {
                if (series.RenderAs != RenderAs.QuickLine || series.DataPoints.Count < 2)
                {
                    continue;
                }
                double minX = series.DataPoints.Min(p => p.XValue);
                double minY = series.DataPoints.Min(p => p.YValue);
                double spanX = series.DataPoints.Max(p => p.XValue) - minX;
                double spanY = series.DataPoints.Max(p => p.YValue) - minY;
                //A span of zero would divide by zero: the points then lie on the left edge or the bottom.
                double scaleX = spanX > 0 ? ActualWidth / spanX : 0;
                double scaleY = spanY > 0 ? ActualHeight / spanY : 0;

                Point previous = new Point();
                for (int i = 0; i < series.DataPoints.Count; i++)
                {
                    DataPoint dataPoint = series.DataPoints[i];
                    Point point = new Point((dataPoint.XValue - minX) * scaleX, ActualHeight - (dataPoint.YValue - minY) * scaleY);
                    if (i > 0)
                    {
                        drawingContext.DrawLine(LinePen, previous, point);
                    }
                    previous = point;
                }
            }
        }
    }
}
