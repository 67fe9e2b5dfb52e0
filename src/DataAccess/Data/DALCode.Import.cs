/*
 * Builds MySQL work tables that compare an imported school and region code package with the live
 * code tables, reads them for the code-changed dialog and paging, and marks the report data
 * (jtabledata) those differences touch. CreateFrom clones a table's structure so that
 * InsertOriginalNotHave can fill it with live rows the import lacks, while CreateSchoolDifferent
 * and CreateSchoolZXX create their tables in one statement. The marking methods join those tables,
 * or the import table itself, against jtabledata of a target database and set DataState and
 * VaildTip. Region filtering pairs Under, which writes the condition, with Code, which supplies
 * the @dqdm it reads. The two list-returning overloads execute nothing; they return SQL with
 * values inlined through Literal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using MySqlConnector;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    /// <summary>
    /// The code-import part: the work tables that compare an imported code package with the live
    /// code tables, and the marks the changes leave on the report data (jtabledata).
    /// </summary>
    public partial class DALCode
    {
        /// <summary>
        /// DataState of report data whose school codes were changed by an import.
        /// </summary>
        private const int DataStateChanged = 1;

        /// <summary>
        /// DataState of report data whose school or region an import deleted or made invalid.
        /// </summary>
        private const int DataStateDeleted = 2;

        /// <summary>
        /// The columns of schoolinfo, in the order of the template.
        /// </summary>
        internal static readonly string[] SchoolColumns = new string[] {
            "XXDM", "XXMC", "XXMCSZM", "DQDM", "DQDMAll", "CXFLDM", "GXSXDM", "JGS", "JGSSYTJ", "LSGXDM", "SFZDY",
            "SYQK", "Tel", "Updater", "UpdateTime", "Ver", "XXLBDM", "XXLBDMSFKXG", "ZXXLB", "ZXXXXDM", "XXJGXZLBM" };

        /// <summary>
        /// The school columns the code-changed dialog shows.
        /// </summary>
        private static readonly string[] DialogColumns = new string[] {
            "XXMC", "DQDM", "DQDMAll", "LSGXDM", "XXLBDM", "CXFLDM", "JGS", "SYQK", "ZXXLB", "ZXXXXDM", "Ver" };

        public void CreateFrom(string newTable, string databaseName, string sourceTable, string sourceDatabase)
        {
            // Only columns, indexes and keys are copied, not rows, so the compare table has the
            // source's column order, which the SELECT o.* in InsertOriginalNotHave relies on.
            DataBaseHelper.ExecuteNonQuery(string.Format("CREATE TABLE {0} LIKE {1}",
                DataBaseHelper.Table(databaseName, newTable), DataBaseHelper.Table(sourceDatabase, sourceTable)));
        }

        public void CreateRegionFeiTongJi(string dqdm, string databaseName, string regionTable)
        {
            string table = DataBaseHelper.Table(databaseName, regionTable);
            // A nine-character code ending in 000 is fixed by its first six characters, so the
            // generated codes cannot collide with one another; only existing rows need the NOT
            // EXISTS check. Example: 110101000 gives 11010199A and 11010199B, and 110000000 also
            // gives 11000099C.
            string sql = string.Format(
                "INSERT INTO {0} (DQDM, DQMC, Ver, UpdateTime, levelNum) " +
                "SELECT v.DQDM, v.DQMC, 0, v.UpdateTime, 3 FROM (" +
                "SELECT CONCAT(LEFT(DQDM, 6), '99A') AS DQDM, CONCAT(IFNULL(DQMC, ''), '基补统计数据') AS DQMC, UpdateTime FROM {0} r WHERE {1} " +
                "UNION ALL SELECT CONCAT(LEFT(DQDM, 6), '99B'), CONCAT(IFNULL(DQMC, ''), '非同级统计数据'), UpdateTime FROM {0} r WHERE {1} " +
                "UNION ALL SELECT CONCAT(LEFT(DQDM, 6), '99C'), CONCAT(IFNULL(DQMC, ''), 'J5统计数据'), UpdateTime FROM {0} r WHERE {1} AND DQDM LIKE '%0000000'" +
                ") v WHERE NOT EXISTS (SELECT 1 FROM {0} e WHERE e.DQDM = v.DQDM)",
                table, "CHAR_LENGTH(DQDM) = 9 AND DQDM LIKE '%000' AND " + Under("DQDM", dqdm));
            // Code(dqdm) binds the @dqdm that Under writes into the WHERE; when Under gives 1 = 1
            // the parameter is bound but not read.
            DataBaseHelper.ExecuteNonQuery(sql, Code(dqdm));
        }

        /// <summary>
        /// A region, the virtual 99A/99B/99C ones included, is kept when some school's DQDM
        /// starts with its prefix (DALRegion.Prefix). The set of school prefixes is built once, for
        /// the prefix lengths the region table holds, so the delete does not compare every region
        /// with every school.
        /// </summary>
        public void DeleteRegionHasAny(string databaseName, string schoolTable, string regionTable)
        {
            string regions = DataBaseHelper.Table(databaseName, regionTable);
            // NOT IN compares each region's prefix with the school DQDMs cut to every prefix
            // length present, e.g. region 110101000 has prefix 110101 and is kept by a school in
            // 110101001. Schools with NULL DQDM are left out because a NULL in the NOT IN list
            // would make the test unknown and delete nothing. The region table is read inside the
            // derived table x, since MySQL rejects a DELETE whose subquery reads its own target
            // table directly.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "DELETE FROM {0} WHERE {2} NOT IN (SELECT p FROM (" +
                "SELECT DISTINCT LEFT(s.DQDM, n.len) AS p FROM {1} s " +
                "JOIN (SELECT DISTINCT CHAR_LENGTH({2}) AS len FROM {0}) n ON CHAR_LENGTH(s.DQDM) >= n.len " +
                "WHERE s.DQDM IS NOT NULL) x)",
                regions, DataBaseHelper.Table(databaseName, schoolTable), DALRegion.Prefix("DQDM")));
        }

        public void CreateRegionOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName)
        {
            // Regions are matched by DQDM alone, so a region whose name changed but whose code
            // stayed is not listed.
            InsertOriginalNotHave(compareTable, originalTable, importTable, databaseName, "DQDM");
        }

        public void CreateSchoolOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName)
        {
            InsertOriginalNotHave(compareTable, originalTable, importTable, databaseName, "XXDM");
        }

        private static void InsertOriginalNotHave(string compareTable, string originalTable, string importTable, string databaseName, string key)
        {
            // compareTable must have originalTable's columns in the same order, as CreateFrom
            // makes it, because rows are inserted positionally with o.*.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "INSERT INTO {0} SELECT o.* FROM {1} o WHERE NOT EXISTS (SELECT 1 FROM {2} i WHERE i.{3} = o.{3})",
                DataBaseHelper.Table(databaseName, compareTable), DataBaseHelper.Table(databaseName, originalTable),
                DataBaseHelper.Table(databaseName, importTable), key));
        }

        /// <summary>
        /// Creates compareTable (the caller drops it first). A school differs when any column
        /// differs, NULLs compared as values. Its key is i_XXDM.
        /// </summary>
        public void CreateSchoolDifferent(string compareTable, string originalTable, string importTable, string databaseName)
        {
            // Each of the 21 school columns appears twice, e.g. o.XXMC AS o_XXMC and i.XXMC AS
            // i_XXMC, so the new table has 42 columns.
            string columns = string.Join(", ", SchoolColumns.Select(c => "o." + c + " AS o_" + c)
                .Concat(SchoolColumns.Select(c => "i." + c + " AS i_" + c)));
            // <=> is MySQL's NULL-safe equality: two NULLs count as equal, so a column NULL on
            // both sides does not mark the school as changed.
            string same = string.Join(" AND ", SchoolColumns.Select(c => "o." + c + " <=> i." + c));
            // The LEFT JOIN keeps imported schools with no live match, whose o_ columns are all
            // NULL; live schools missing from the import never appear here. The primary key on
            // i_XXDM means the import must hold each XXDM once, otherwise the create fails.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "CREATE TABLE {0} (PRIMARY KEY (i_XXDM)) SELECT {1} FROM {2} i LEFT JOIN {3} o ON o.XXDM = i.XXDM " +
                "WHERE o.XXDM IS NULL OR NOT ({4})",
                DataBaseHelper.Table(databaseName, compareTable), columns, DataBaseHelper.Table(databaseName, importTable),
                DataBaseHelper.Table(databaseName, originalTable), same));
        }

        /// <summary>
        /// Creates zxxTable (XXDM, DQDM, ZXXXXDM, ChildXXDM); the caller drops it first.
        /// </summary>
        public void CreateSchoolZXX(string databaseName, string schoolTable, string zxxTable)
        {
            string schools = DataBaseHelper.Table(databaseName, schoolTable);
            // Schools with NULL or empty ZXXXXDM have no group to join and are left out. Example:
            // schools A and B, both with ZXXXXDM C, each get ChildXXDM 'A,B'.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "CREATE TABLE {0} (PRIMARY KEY (XXDM)) SELECT s.XXDM, s.DQDM, s.ZXXXXDM, g.ChildXXDM FROM {1} s JOIN (" +
                "SELECT ZXXXXDM, GROUP_CONCAT(XXDM ORDER BY XXDM SEPARATOR ',') AS ChildXXDM FROM {1} " +
                "WHERE ZXXXXDM IS NOT NULL AND ZXXXXDM <> '' GROUP BY ZXXXXDM) g ON g.ZXXXXDM = s.ZXXXXDM",
                DataBaseHelper.Table(databaseName, zxxTable), schools));
        }

        public DataTable GetCodeChangedDeleted(string databaseName, string compareTable)
        {
            // The table has schoolinfo's own structure, so the dialog columns keep their plain
            // names.
            return DataBaseHelper.ExecuteDataTable(string.Format("SELECT XXDM, {0} FROM {1} ORDER BY XXDM",
                string.Join(", ", DialogColumns), DataBaseHelper.Table(databaseName, compareTable)));
        }

        public DataTable GetCodeChangedDifferent(string databaseName, string compareTable)
        {
            // Pairs the live and imported value of each dialog column side by side: o_XXMC,
            // i_XXMC, o_DQDM, i_DQDM and so on.
            string columns = string.Join(", ", DialogColumns.Select(c => "o_" + c + ", i_" + c));
            // o_XXDM not NULL keeps only schools that exist live; new ones go to
            // GetCodeChangedNew.
            return DataBaseHelper.ExecuteDataTable(string.Format(
                "SELECT i_XXDM AS XXDM, {0} FROM {1} WHERE o_XXDM IS NOT NULL ORDER BY i_XXDM",
                columns, DataBaseHelper.Table(databaseName, compareTable)));
        }

        public DataTable GetCodeChangedNew(string databaseName, string compareTable)
        {
            // New schools have no live values, so only the i_ columns are shown, renamed to the
            // plain names.
            string columns = string.Join(", ", DialogColumns.Select(c => "i_" + c + " AS " + c));
            return DataBaseHelper.ExecuteDataTable(string.Format(
                "SELECT i_XXDM AS XXDM, {0} FROM {1} WHERE o_XXDM IS NULL ORDER BY i_XXDM",
                columns, DataBaseHelper.Table(databaseName, compareTable)));
        }

        public int CountSchooldifferent(string databaseName, string compareTable, string dqdm)
        {
            // The filter is on o_DQDM, the live region, so a school the import moves into dqdm
            // from elsewhere is not counted.
            return Convert.ToInt32(DataBaseHelper.ExecuteScalar(string.Format(
                "SELECT COUNT(*) FROM {0} WHERE o_XXDM IS NOT NULL AND {1}",
                DataBaseHelper.Table(databaseName, compareTable), Under("o_DQDM", dqdm)), Code(dqdm)));
        }

        public DataTable GetCodeUpdateCompareDifferent(string databaseName, string compareTable, string dqdm, int start, int limit)
        {
            // Uses the same filter and order as CountSchooldifferent so pages add up to its count;
            // e.g. start 20 and limit 10 return rows 21 to 30.
            return DataBaseHelper.ExecuteDataTable(string.Format(
                "SELECT * FROM {0} WHERE o_XXDM IS NOT NULL AND {1} ORDER BY i_XXDM LIMIT @start, @limit",
                DataBaseHelper.Table(databaseName, compareTable), Under("o_DQDM", dqdm)),
                Code(dqdm), new MySqlParameter("@start", start), new MySqlParameter("@limit", limit));
        }

        public DataTable GetCodeUpdateSchoolZXX(string databaseName, string zxxTable, string dqdm)
        {
            // Filters on the school's own DQDM, not on its center school's.
            return DataBaseHelper.ExecuteDataTable(string.Format(
                "SELECT XXDM, ChildXXDM FROM {0} WHERE {1} ORDER BY XXDM",
                DataBaseHelper.Table(databaseName, zxxTable), Under("DQDM", dqdm)), Code(dqdm));
        }

        public void DeleteRegionData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable)
        {
            // Report rows are matched on the exact DQDM of a deleted region, while the dqdm filter
            // works by prefix on the compare table's codes.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "UPDATE {0} j JOIN {1} c ON j.DQDM = c.DQDM SET j.DataState = @state, j.VaildTip = @tip WHERE {2}",
                DataBaseHelper.Table(targetDatabaseName, "jtabledata"), DataBaseHelper.Table(databaseName, compareTable), Under("c.DQDM", dqdm)),
                Code(dqdm), new MySqlParameter("@state", DataStateDeleted), new MySqlParameter("@tip", "地区代码已删除，数据失效"));
        }

        public void DeleteSchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string compareTable)
        {
            // The region filter applies to the compare table's DQDM, the live region of the
            // deleted school.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "UPDATE {0} j JOIN {1} c ON j.XXDM = c.XXDM SET j.DataState = @state, j.VaildTip = @tip WHERE {2}",
                DataBaseHelper.Table(targetDatabaseName, "jtabledata"), DataBaseHelper.Table(databaseName, compareTable), Under("c.DQDM", dqdm)),
                Code(dqdm), new MySqlParameter("@state", DataStateDeleted), new MySqlParameter("@tip", "学校代码已删除，数据失效"));
        }

        /// <summary>
        /// The SQL goes to DataBaseHelper.ExecuteTransaction, which takes no parameters: the
        /// string values are escaped with MySqlHelper.EscapeString.
        /// </summary>
        public List<string> DeleteSchoolData_DataState_VaildTip(string xxdm, string targetDatabaseName)
        {
            // The numeric state is formatted into the text; a null xxdm becomes XXDM = NULL, which
            // matches no row, so nothing is marked.
            return new List<string>() {
                string.Format("UPDATE {0} SET DataState = {1}, VaildTip = '学校类别或中心校变更，数据失效' WHERE XXDM = {2}",
                    DataBaseHelper.Table(targetDatabaseName, "jtabledata"), DataStateDeleted, Literal(xxdm)) };
        }

        /// <summary>
        /// The SQL goes to DataBaseHelper.ExecuteTransaction, which takes no parameters: the
        /// string values are escaped with MySqlHelper.EscapeString, the numbers are typed.
        /// </summary>
        public List<string> UpdateSchoolData_DataState_VaildTip(string xxdm, string dqdmAll, short lsgxdm, short xxlbdm, short cxfldm, string targetDatabaseName)
        {
            // The shorts are formatted as numbers; a null dqdmAll sets DQDM to NULL.
            return new List<string>() {
                string.Format("UPDATE {0} SET DQDM = {1}, LSGXDM = {2}, XXLBDM = {3}, CXFLDM = {4}, DataState = {5}, " +
                    "VaildTip = '学校代码信息已变更，请核对数据' WHERE XXDM = {6}",
                    DataBaseHelper.Table(targetDatabaseName, "jtabledata"), Literal(dqdmAll), lsgxdm, xxlbdm, cxfldm, DataStateChanged, Literal(xxdm)) };
        }

        public void DeleteZXXLB2SchoolData_DataState_VaildTip(string dqdm, string targetDatabaseName, string databaseName, string importTable)
        {
            // ZXXLB and the region filter are read from the imported row, so the new region of the
            // school decides whether it lies under dqdm.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "UPDATE {0} j JOIN {1} i ON j.XXDM = i.XXDM SET j.DataState = @state, j.VaildTip = @tip WHERE i.ZXXLB = 2 AND {2}",
                DataBaseHelper.Table(targetDatabaseName, "jtabledata"), DataBaseHelper.Table(databaseName, importTable), Under("i.DQDM", dqdm)),
                Code(dqdm), new MySqlParameter("@state", DataStateDeleted), new MySqlParameter("@tip", "学校已并入中心校填报，数据失效"));
        }

        public void Createschooldifferent_proc(string databaseName)
        {
            // Every call throws, whatever databaseName is.
            throw new NotSupportedException("schooldifferent_proc 仅用于 SQL Server");
        }

        /// <summary>
        /// The condition that column lies under the region @dqdm (starts with its prefix); none for
        /// all regions.
        /// </summary>
        private static string Under(string column, string dqdm)
        {
            // Returning 1 = 1 keeps the callers' WHERE ... AND {1} text valid when no region is
            // given. Example: dqdm 110000000 gives DQDM LIKE '11%'.
            return string.IsNullOrEmpty(dqdm) || dqdm == "00" ? "1 = 1" : column + " LIKE CONCAT(" + DALRegion.Prefix("@dqdm") + ", '%')";
        }

        /// <summary>
        /// The region code as @dqdm: "" and the national code "00" both mean all regions.
        /// </summary>
        private static MySqlParameter Code(string dqdm)
        {
            // Null also becomes the empty string, so the parameter always has a value even where
            // Under wrote 1 = 1.
            return new MySqlParameter("@dqdm", dqdm == "00" ? string.Empty : (dqdm ?? string.Empty));
        }

        private static string Literal(string value)
        {
            // Returns an unquoted NULL for null, otherwise the value escaped and wrapped in single
            // quotes.
            return value == null ? "NULL" : "'" + MySqlHelper.EscapeString(value) + "'";
        }
    }
}
