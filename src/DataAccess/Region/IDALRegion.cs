using Beldevo.Year_2021_Rep.Model;

namespace Beldevo.Year_2021_Rep.DataAccess.Region
{
    public interface IDALRegion
    {
        /// <summary>
        /// Rows of the region import table of the database in use with that code; when global is
        /// false, rows of that code and every code under it.
        /// </summary>
        int CountImport(string dqdm, bool global);

        /// <summary>
        /// Copies the rows of the region dqdm and the regions under it from the code database's
        /// table into the same table of databaseName.
        /// </summary>
        void CopyInto(string databaseName, string dqdm, string tableName);

        /// <summary>
        /// As CopyInto, but copyAll 1 copies every row of the table.
        /// </summary>
        void CopyInto(string databaseName, string dqdm, string tableName, int copyAll);

        /// <summary>
        /// The region with that code (like: the first whose code starts with it), or null.
        /// </summary>
        ModelRegionInfo Select(string dqdm, bool like, string tableName, string databaseName);

        /// <summary>
        /// Select on a region import table.
        /// </summary>
        ModelRegionInfo RegionImportSelect(string dqdm, bool like, string tableName, string databaseName);
    }
}
