// Stand-in for Visifire.Charts.DataPointCollection (Visifire WPF charts, not served): the points of
// one series.
using System.Collections.ObjectModel;

namespace Visifire.Charts
{
    public class DataPointCollection : ObservableCollection<IDataPoint>
    {
    }
}
