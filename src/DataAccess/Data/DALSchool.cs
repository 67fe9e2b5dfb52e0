/*
 * Copies school rows from the code database into an account database, and reads one school back as
 * a model. Filters come from DALRegion.Match with the code bound to @code, so a region code
 * selects every school whose DQDM starts with that region's prefix.
 */
using System;
using System.Data;
using Beldevo.Year_2021_Rep.Common.Utility;
using Beldevo.Year_2021_Rep.DataAccess.School;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    public class DALSchool : IDALSchool
    {
        public void CopyInto(string databaseName, string dqdm, string dwdm)
        {
            // With no unit code, every school under the region dqdm is copied, e.g. 110000 gives
            // DQDM LIKE '11%'. A unit code copies only the school whose XXDM equals it, and dqdm
            // is ignored.
            if (string.IsNullOrEmpty(dwdm))
            {
                DALRegion.CopyFromCode(databaseName, "schoolinfo", DALRegion.Match("DQDM", true), dqdm);
            }
            else
            {
                DALRegion.CopyFromCode(databaseName, "schoolinfo", DALRegion.Match("XXDM", false), dwdm);
            }
        }

        public void CopyInto(string databaseName, string dqdm, string tableName, int copyAll)
        {
            // copyAll 1 copies the whole table regardless of dqdm; any other value copies only the
            // rows under dqdm.
            DALRegion.CopyFromCode(databaseName, tableName, copyAll == 1 ? "1 = 1" : DALRegion.Match("DQDM", true), dqdm);
        }

        public ModelSchoolInfo Select(string xxdm, bool like, string databaseName, string tableName)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable(
                string.Format("SELECT * FROM {0} WHERE {1} ORDER BY XXDM LIMIT 1", DataBaseHelper.Table(databaseName, tableName), DALRegion.Match("XXDM", like)),
                new MySqlParameter("@code", xxdm));
            // With like set, the smallest XXDM under the prefix is returned; no match gives null.
            return table.Rows.Count == 0 ? null : ToModel(table.Rows[0]);
        }

        private static ModelSchoolInfo ToModel(DataRow row)
        {
            // Get<T> maps NULL columns to default values, e.g. a NULL ZXXXXDM becomes null and a
            // NULL Ver becomes 0. SELECT * must still return every column named here, or the row
            // lookup throws.
            return new ModelSchoolInfo()
            {
                CXFLDM = row.Get<short>("CXFLDM"),
                DQDM = row.Get<string>("DQDM"),
                DQDMAll = row.Get<string>("DQDMAll"),
                GXSXDM = row.Get<sbyte>("GXSXDM"),
                JGS = row.Get<short>("JGS"),
                JGSSYTJ = row.Get<short>("JGSSYTJ"),
                LSGXDM = row.Get<short>("LSGXDM"),
                SFZDY = row.Get<sbyte>("SFZDY"),
                SYQK = row.Get<sbyte>("SYQK"),
                Tel = row.Get<string>("Tel"),
                Updater = row.Get<string>("Updater"),
                UpdateTime = row.Get<DateTime>("UpdateTime"),
                Ver = row.Get<long>("Ver"),
                XXDM = row.Get<string>("XXDM"),
                XXLBDM = row.Get<short>("XXLBDM"),
                XXLBDMSFKXG = row.Get<sbyte>("XXLBDMSFKXG"),
                XXMC = row.Get<string>("XXMC"),
                XXMCSZM = row.Get<string>("XXMCSZM"),
                ZXXLB = row.Get<short>("ZXXLB"),
                ZXXXXDM = row.Get<string>("ZXXXXDM"),
                XXJGXZLBM = row.Get<string>("XXJGXZLBM")
            };
        }
    }
}
