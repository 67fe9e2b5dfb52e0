using System.Windows.Controls;

namespace Beldevo.Year_2021_Rep.CustomControl
{
    /// <summary>
    /// The data grid of the dialogs.
    /// </summary>
    public class DataGridExtend : DataGrid
    {
        /// <summary>
        /// A generated header shows its column name as it is: the header reads "_" as an access
        /// key mark, which would hide the one in names such as o_XXDM and i_XXDM.
        /// </summary>
        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Column.Header = e.PropertyName.Replace("_", "__");
            base.OnAutoGeneratingColumn(e);
        }
    }
}
