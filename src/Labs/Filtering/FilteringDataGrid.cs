using System.Windows.Controls;

namespace Labs.Filtering
{
    /// <summary>
    /// The report's data grid.
    /// </summary>
    public class FilteringDataGrid : DataGrid
    {
    }
}
