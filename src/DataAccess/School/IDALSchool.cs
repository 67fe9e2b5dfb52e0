using Beldevo.Year_2021_Rep.Model;

namespace Beldevo.Year_2021_Rep.DataAccess.School
{
    public interface IDALSchool
    {
        /// <summary>
        /// Copies schools from the code database into databaseName: with dwdm "" every school of
        /// the region dqdm and the regions under it, else the school dwdm.
        /// </summary>
        void CopyInto(string databaseName, string dqdm, string dwdm);

        /// <summary>
        /// As IDALRegion.CopyInto: rows under dqdm of the table, or with copyAll 1 every row.
        /// </summary>
        void CopyInto(string databaseName, string dqdm, string tableName, int copyAll);

        /// <summary>
        /// The school with that code (like: the first whose code starts with it), or null; the
        /// database "" is the database in use.
        /// </summary>
        ModelSchoolInfo Select(string xxdm, bool like, string databaseName, string tableName);
    }
}
