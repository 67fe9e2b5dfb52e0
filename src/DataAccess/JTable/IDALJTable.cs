namespace Beldevo.Year_2021_Rep.DataAccess.JTable
{
    /// <summary>
    /// The report data (table jtabledata) of the database in use.
    /// </summary>
    public interface IDALJTable
    {
        /// <summary>
        /// Brings the report data's code columns in line with the school codes.
        /// </summary>
        void SyncData();
    }
}
