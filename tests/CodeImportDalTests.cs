/*
 * Runs the code-import data access against a freshly built account year database named imp_acc.
 * xUnit makes a new instance for each test, so the constructor drops and recreates that database
 * every time and points SqlHelper.DBDataName at it. School and Regions build models with fixed
 * field values, Write stores them through CodeImportHelper, and Rows reads back the first column
 * of any query. BuildCompareTables fills the live, import and comparison tables that the last two
 * tests read, so it has to run first in those tests. The expected strings in the asserts follow
 * directly from those fixed values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Beldevo.Year_2021_Rep.Common.Utility;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.DataAccess.Data;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.DataTransService;
using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Model.Enums;
using Xunit;

namespace Beldevo.Year_2021_Rep.Module.Tests
{
    /// <summary>
    /// The code-import work tables (DALCode), CodeImportHelper and DALJTable.SyncData on a school
    /// account's year database (t0 tables, no codes copied).
    /// </summary>
    [Collection("db")]
    public class CodeImportDalTests
    {
        /// <summary>
        /// The queries in the tests spell imp_acc out, so this constant and those strings must
        /// change together.
        /// </summary>
        private const string Db = "imp_acc";
        /// <summary>
        /// Created fresh with each test instance, so no DAL state carries from one test to the
        /// next.
        /// </summary>
        private readonly DALCode dal = new DALCode();

        public CodeImportDalTests()
        {
            TestDb.Reset("imp");
            // Dropping before creating gives every test empty tables, whatever an earlier test
            // left behind.
            TestDb.Drop(Db);
            var creator = new CreateAccountDatabase();
            TestDb.Run(creator, () => creator.Begin(0, Db, "11", "S0", TestDb.Year, DataBaseOptions.MySql));
            // Set only after the database exists, so DataBaseHelper calls that name no database go
            // to imp_acc.
            SqlHelper.DBDataName = Db;
        }

        /// <summary>
        /// Each school gets the fixed values XXLBDM 211, CXFLDM 111, DQDMAll = dqdm + "A" and
        /// UpdateTime 2021-03-05; the sync test expects to see exactly these after SyncData.
        /// </summary>
        private static ModelSchoolInfo School(string xxdm, string dqdm, short lsgxdm = 1, string zxxxxdm = "", short zxxlb = 0)
        {
            return new ModelSchoolInfo() { XXDM = xxdm, XXMC = "学校" + xxdm, DQDM = dqdm, DQDMAll = dqdm + "A", LSGXDM = lsgxdm, XXLBDM = 211,
                CXFLDM = 111, ZXXXXDM = zxxxxdm, ZXXLB = zxxlb, UpdateTime = new DateTime(2021, 3, 5), Ver = 1, XXJGXZLBM = "00" };
        }

        private static List<ModelRegionInfo> Regions(params string[] codes)
        {
            // Every region gets levelNum 1, so a later filter on levelNum = 3 shows only rows the
            // DAL added itself.
            return codes.Select(c => new ModelRegionInfo() { DQDM = c, DQMC = "区" + c, Ver = 1, UpdateTime = new DateTime(2021, 3, 5), levelNum = 1 }).ToList();
        }

        private static void Write(string table, List<ModelRegionInfo> regions, params ModelSchoolInfo[] schools)
        {
            using (var helper = new CodeImportHelper(Db, TestDb.Year))
            {
                // A null region list selects the school insert, and the insert must report
                // success; the helper is disposed after each call.
                Assert.True(regions == null ? helper.InsertSchoolToDatabase(schools.ToList(), table) : helper.InsertRegionToDatabase(regions, table));
            }
        }

        private static List<string> Rows(string sql)
        {
            // Convert.ToString turns a numeric column such as COUNT(*) into text, so a count is
            // compared as "501".
            return DataBaseHelper.ExecuteDataTable(sql).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToList();
        }

        [Fact]
        public void HelperSkipsCodesAnEarlierBatchWrote()
        {
            // The work tables get the columns of regioninfo and schoolinfo so that the import
            // models can be written into them.
            dal.CreateFrom("regionimport", Db, "regioninfo", Db);
            dal.CreateFrom("schoolimport", Db, "schoolinfo", Db);
            using (var helper = new CodeImportHelper(Db, TestDb.Year))
            {
                Assert.True(helper.InsertRegionToDatabase(Regions("11", "1101"), "regionimport"));
                var again = Regions("11", "1102");
                again[0].DQMC = "again";
                Assert.True(helper.InsertRegionToDatabase(again, "regionimport"));
                helper.DeleteDuplicateRegion("regionimport");

                Assert.True(helper.InsertSchoolToDatabase(new List<ModelSchoolInfo>() { School("S1", "1"), School("S2", "1") }, "schoolimport"));
                // The lower-case s2 counts as the existing S2, so only S3 is added: the count goes
                // 2 + 1 = 3 and no fourth row appears.
                Assert.True(helper.InsertSchoolToDatabase(new List<ModelSchoolInfo>() { School("s2", "1"), School("S3", "1") }, "schoolimport"));
                Assert.Equal(3, helper.InsertSchoolCount);
                // More rows than one statement takes.
                Assert.True(helper.InsertClassInfoToDataBase(Enumerable.Range(0, 501).Select(i => new ClassificationInfo() { DQDM = "D" + i, FLMC = "城区" }).ToList(), "regionclassificationinfo"));
                // A database error (a code too long for the key) writes nothing of the list.
                Assert.False(helper.InsertSchoolToDatabase(new List<ModelSchoolInfo>() { School("S4", "1"), School(new string('9', 30), "1") }, "schoolimport"));
                Assert.Equal(3, helper.InsertSchoolCount);
            }
            Assert.Equal(new[] { "11:区11", "1101:区1101", "1102:区1102" }, Rows("SELECT CONCAT(DQDM, ':', DQMC) FROM imp_acc.regionimport ORDER BY DQDM"));
            Assert.Equal(new[] { "S1", "S2", "S3" }, Rows("SELECT XXDM FROM imp_acc.schoolimport ORDER BY XXDM"));
            // All 501 rows arrive, so a list larger than one statement still lands in full.
            Assert.Equal(new[] { "501" }, Rows("SELECT COUNT(*) FROM imp_acc.regionclassificationinfo"));
        }

        [Fact]
        public void FeiTongJiRegionsAreAddedAndRegionsWithoutSchoolsPruned()
        {
            // Regions at two depths plus 11010199B, which already exists before the DAL adds
            // level-3 codes.
            Write("regioninfo", Regions("11", "110000000", "110101000", "11010199B", "120000000"));
            // S2 uses 11010199A, a code that regioninfo does not hold yet.
            Write("schoolinfo", null, School("S1", "110101001"), School("S2", "11010199A"));

            dal.CreateRegionFeiTongJi("11", Db, "regioninfo");
            // A second call must not add the same codes again; the expected list holds each code
            // once.
            dal.CreateRegionFeiTongJi("11", Db, "regioninfo");

            // 110000000 gains three codes, 11000099A, B and C, named after it; 110101000 gains
            // only 11010199A; 120000000 gains none.
            Assert.Equal(new[] { "11000099A 区110000000基补统计数据", "11000099B 区110000000非同级统计数据", "11000099C 区110000000J5统计数据",
                "11010199A 区110101000基补统计数据" }, Rows("SELECT CONCAT(DQDM, ' ', DQMC) FROM imp_acc.regioninfo WHERE levelNum = 3 ORDER BY DQDM"));
            // The existing 11010199B keeps its own name and is not overwritten by a generated one.
            Assert.Equal(new[] { "区11010199B" }, Rows("SELECT DQMC FROM imp_acc.regioninfo WHERE DQDM = '11010199B'"));
            // DISTINCT returns a single date, so the added rows carry the same UpdateTime as the
            // rows written by the test.
            Assert.Equal(new[] { "2021-03-05" }, Rows("SELECT DISTINCT DATE_FORMAT(UpdateTime, '%Y-%m-%d') FROM imp_acc.regioninfo"));

            dal.DeleteRegionHasAny(Db, "schoolinfo", "regioninfo");

            // After pruning, the only added code left is 11010199A, which S2 uses; 11010199B and
            // 120000000 are gone as well.
            Assert.Equal(new[] { "11", "110000000", "110101000", "11010199A" }, Rows("SELECT DQDM FROM imp_acc.regioninfo ORDER BY DQDM"));
        }

        /// <summary>
        /// Live: S1 center school of S4 and S5, S2 and S7 to change, S3 to delete; region 1102
        /// to delete. Import: S4 leaves the center school, S6 is new, S9 is merged (ZXXLB 2).
        /// </summary>
        private void BuildCompareTables()
        {
            Write("regioninfo", Regions("11", "1102"));
            Write("schoolinfo", null, School("S1", "110101001"), School("S2", "110101001"), School("S3", "120101001"), School("S4", "110101001", 1, "S1"),
                School("S5", "110101001", 1, "S1"), School("S7", "120101001"), School("S9", "110101001"));
            foreach (var table in new[] { "region", "school" })
            {
                dal.CreateFrom(table + "import", Db, table + "info", Db);
                dal.CreateFrom(table + "originalhas", Db, table + "info", Db);
            }
            // The import holds region 11 only, so 1102 ends up in regionoriginalhas.
            Write("regionimport", Regions("11"));
            // Against the live rows: S2 gets LSGXDM 2, S4 loses its center school, S7 moves to
            // 120101002, S9 gets center S1 and ZXXLB 2, S6 is new, S3 is missing.
            Write("schoolimport", null, School("S1", "110101001"), School("S2", "110101001", 2), School("S4", "110101001"), School("S5", "110101001", 1, "S1"),
                School("S6", "110101001"), School("S7", "120101002"), School("S9", "110101001", 1, "S1", 2));

            dal.CreateRegionOriginalNotHave("regionoriginalhas", "regioninfo", "regionimport", Db);
            dal.CreateSchoolOriginalNotHave("schooloriginalhas", "schoolinfo", "schoolimport", Db);
            dal.CreateSchoolDifferent("schooldifferent", "schoolinfo", "schoolimport", Db);
            // The center-school table is built from the live schoolinfo, where S1 is the center of
            // S4 and S5.
            dal.CreateSchoolZXX(Db, "schoolinfo", "schoolzxx");
        }

        [Fact]
        public void CompareTablesListDeletedChangedAndNewSchools()
        {
            BuildCompareTables();
            Func<DataTable, IEnumerable<string>> codes = t => t.Rows.Cast<DataRow>().Select(r => r.Get<string>("XXDM"));

            Assert.Equal(new[] { "1102" }, Rows("SELECT DQDM FROM imp_acc.regionoriginalhas"));
            Assert.Equal(new[] { "S3" }, codes(dal.GetCodeChangedDeleted(Db, "schooloriginalhas")));
            DataTable changed = dal.GetCodeChangedDifferent(Db, "schooldifferent");
            // S1 and S5 are the same in both tables, so they are absent; the rows come back
            // ordered by code.
            Assert.Equal(new[] { "S2", "S4", "S7", "S9" }, codes(changed));
            // The first row is S2; the o_ columns hold the live value 1 and the i_ columns the
            // imported value 2.
            Assert.Equal(new short[] { 1, 2 }, new[] { changed.Rows[0].Get<short>("o_LSGXDM"), changed.Rows[0].Get<short>("i_LSGXDM") });
            // New schools are read from the same schooldifferent table as the changed ones.
            Assert.Equal(new[] { "S6" }, codes(dal.GetCodeChangedNew(Db, "schooldifferent")));

            Assert.Equal(4, dal.CountSchooldifferent(Db, "schooldifferent", ""));
            // S7 lies under 12 both before and after its change, so the "11" filter leaves S2, S4
            // and S9.
            Assert.Equal(3, dal.CountSchooldifferent(Db, "schooldifferent", "11"));
            // With 1 and 1 the call returns one row, S4, which is second of the filtered S2, S4,
            // S9.
            DataRow page = dal.GetCodeUpdateCompareDifferent(Db, "schooldifferent", "11", 1, 1).Rows.Cast<DataRow>().Single();
            // The imported center school is empty, which leaves the trailing space in "S4 S1 ".
            Assert.Equal("S4 S1 ", page.Get<string>("o_XXDM") + " " + page.Get<string>("o_ZXXXXDM") + " " + page.Get<string>("i_ZXXXXDM"));
            Assert.Equal(new DateTime(2021, 3, 5), page.Get<DateTime>("i_UpdateTime"));
            // A page size of 0 yields no rows.
            Assert.Empty(dal.GetCodeUpdateCompareDifferent(Db, "schooldifferent", "", 0, 0).Rows);

            DataTable zxx = dal.GetCodeUpdateSchoolZXX(Db, "schoolzxx", "");
            // Both children of S1 are listed, and every row repeats the full child list "S4,S5".
            Assert.Equal(new[] { "S4:S4,S5", "S5:S4,S5" }, zxx.Rows.Cast<DataRow>().Select(r => r.Get<string>("XXDM") + ":" + r.Get<string>("ChildXXDM")));
            // S4 and S5 lie under 110101001, so the "12" filter finds nothing.
            Assert.Empty(dal.GetCodeUpdateSchoolZXX(Db, "schoolzxx", "12").Rows);
        }

        [Fact]
        public void ReportDataIsMarkedThenSynced()
        {
            BuildCompareTables();
            // The first row has an empty XXDM and stands for region 1102; 'S''X' stores S'X so
            // that quoting is exercised.
            DataBaseHelper.ExecuteNonQuery("INSERT INTO imp_acc.jtabledata (XXDM, DQDM) VALUES ('', '1102'), ('S3', '120101001'), " +
                "('S2', '110101001'), ('S4', '110101001'), ('S9', '110101001'), ('S1', '110101001'), ('S''X', '110101001')");

            // Region 1102 was deleted, so its row is marked DataState 2 with a tip.
            dal.DeleteRegionData_DataState_VaildTip("", Db, Db, "regionoriginalhas");
            // S3 lies outside the region 11.
            dal.DeleteSchoolData_DataState_VaildTip("11", Db, Db, "schooloriginalhas");
            var sql = dal.DeleteSchoolData_DataState_VaildTip("S4", Db);
            sql.AddRange(dal.UpdateSchoolData_DataState_VaildTip("S2", "110102001", 2, 312, 121, Db));
            // The quote and backslash in the code and region come back unchanged, as the expected
            // "110'\\" shows.
            sql.AddRange(dal.UpdateSchoolData_DataState_VaildTip("S'X", "110'\\", 3, 311, 122, Db));
            Assert.True(DataBaseHelper.ExecuteTransaction(sql));
            // S9 has ZXXLB 2 in schoolimport, so it is marked 2 like a deleted school.
            dal.DeleteZXXLB2SchoolData_DataState_VaildTip("", Db, Db, "schoolimport");

            // Each row is formatted as code=DataState, then * if VaildTip is set, then
            // DQDM/LSGXDM/XXLBDM/CXFLDM.
            Func<string> states = () => string.Join(" ", Rows("SELECT CONCAT(XXDM, '=', DataState, IF(VaildTip IS NULL, '', '*'), ':', " +
                "IFNULL(DQDM, ''), '/', IFNULL(LSGXDM, ''), '/', IFNULL(XXLBDM, ''), '/', IFNULL(CXFLDM, '')) FROM imp_acc.jtabledata ORDER BY ID"));
            Assert.Equal("=2*:1102/// S3=0:120101001/// S2=1*:110102001/2/312/121 S4=2*:110101001/// S9=2*:110101001/// " +
                "S1=0:110101001/// S'X=1*:110'\\/3/311/122", states());

            // As at the end of an import: the import table becomes schoolinfo.
            var controller = new DALController();
            controller.DropDatatable(Db, "schoolinfo");
            controller.RenameDatatable(Db, "schoolimport", "schoolinfo");
            new DALJTable().SyncData();
            Assert.Equal("=2*:1102/// S3=0:120101001/// S2=1*:110101001A/2/211/111 S4=2*:110101001A/1/211/111 S9=2*:110101001A/1/211/111 " +
                "S1=0:110101001A/1/211/111 S'X=1*:110'\\/3/311/122", states());
        }
    }
}
