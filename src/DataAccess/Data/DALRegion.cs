using System;
using System.Data;
using Beldevo.Year_2021_Rep.Common.Utility;
using Beldevo.Year_2021_Rep.DataAccess.Region;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    public class DALRegion : IDALRegion
    {
        public int CountImport(string dqdm, bool global)
        {
            return Convert.ToInt32(DataBaseHelper.ExecuteScalar(
                string.Format("SELECT COUNT(*) FROM {0} WHERE {1}", DataBaseHelper.Table("", "regionimport"), Match("DQDM", !global)),
                new MySqlParameter("@code", dqdm)));
        }

        public void CopyInto(string databaseName, string dqdm, string tableName)
        {
            CopyInto(databaseName, dqdm, tableName, 0);
        }

        public void CopyInto(string databaseName, string dqdm, string tableName, int copyAll)
        {
            CopyFromCode(databaseName, tableName, copyAll == 1 ? "1 = 1" : Match("DQDM", true), dqdm);
        }

        public ModelRegionInfo Select(string dqdm, bool like, string tableName, string databaseName)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable(
                string.Format("SELECT DQDM, DQMC, Ver, UpdateTime, levelNum FROM {0} WHERE {1} ORDER BY DQDM LIMIT 1",
                    DataBaseHelper.Table(databaseName, tableName), Match("DQDM", like)),
                new MySqlParameter("@code", dqdm));
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            return new ModelRegionInfo()
            {
                DQDM = row.Get<string>("DQDM"),
                DQMC = row.Get<string>("DQMC"),
                Ver = row.Get<long>("Ver"),
                UpdateTime = row.Get<DateTime>("UpdateTime"),
                levelNum = row.Get<int>("levelNum")
            };
        }

        public ModelRegionInfo RegionImportSelect(string dqdm, bool like, string tableName, string databaseName)
        {
            return Select(dqdm, like, tableName, databaseName);
        }

        /// <summary>
        /// The condition on column for the parameter @code: equal, or like: lies under the region
        /// @code, that is starts with its prefix.
        /// </summary>
        internal static string Match(string column, bool like)
        {
            return like ? column + " LIKE CONCAT(" + Prefix("@code") + ", '%')" : column + " = @code";
        }

        /// <summary>
        /// The SQL for the prefix that the codes under a zero-padded region code share: a
        /// nine-digit code ending in 000 loses those digits, then each trailing 00 pair goes while
        /// more than two digits are left. 110000000 and 110000 give 11, 110101000 gives 110101.
        /// </summary>
        internal static string Prefix(string code)
        {
            return string.Format("REGEXP_REPLACE(IF(CHAR_LENGTH({0}) = 9 AND {0} LIKE '%000', LEFT({0}, 6), {0}), '(?<=.)(00)+$', '')", code);
        }

        /// <summary>
        /// Copies the rows of the code database's table that meet the condition on @code into
        /// the same table of databaseName.
        /// </summary>
        internal static void CopyFromCode(string databaseName, string tableName, string condition, string code)
        {
            DataBaseHelper.ExecuteNonQuery(
                string.Format("INSERT INTO {0} SELECT * FROM {1} WHERE {2}", DataBaseHelper.Table(databaseName, tableName),
                    DataBaseHelper.Table(Configuration.SqlHelper.DBCodeName, tableName), condition),
                new MySqlParameter("@code", code));
        }
    }
}
