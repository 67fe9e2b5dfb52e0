namespace Beldevo.Year_2021_Rep.DataAccess.Controller
{
    /// <summary>
    /// Databases and tables as a whole.
    /// </summary>
    public interface IDALController
    {
        bool DatabaseExists(string databaseName);

        void CreateDatabase(string databaseName);

        void TruncateDatatable(string databaseName, string tableName);

        /// <summary>
        /// No error when the table is absent.
        /// </summary>
        void DropDatatable(string databaseName, string tableName);

        void RenameDatatable(string databaseName, string oldName, string newName);
    }
}
