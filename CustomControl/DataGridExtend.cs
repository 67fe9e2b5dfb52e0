using System.Windows.Controls;

namespace Beldevo.Year_2021_Rep.CustomControl
{
    public class DataGridExtend : DataGrid
    {
    }
}
