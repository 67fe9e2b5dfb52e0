/*
 * Drives the account-creation and update workers against a live database and checks the databases
 * they leave behind. ResetWithCodes rebuilds the acc main and code databases and seeds regions and
 * schools. Begin and CreateAccount then copy those codes into, or register, a per-account
 * database. Every worker runs through TestDb.Run, which waits for it to finish and rethrows a
 * worker error wrapped in a plain Exception, so the failure checks read InnerException. Update
 * writes a throwaway package, runs UpdateUserDataDatabase and reads dbVer back from the account's
 * year database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model.Account;
using Beldevo.Year_2021_Rep.Model.Enums;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Beldevo.Year_2021_Rep.Module.Tests
{
    /// <summary>
    /// Runs in the db collection, which disables parallel runs, because every test here rewrites
    /// the static database names in SqlHelper and drops and recreates shared databases.
    /// </summary>
    [Collection("db")]
    public class CreateAccountDatabaseTests
    {
        /// <summary>
        /// Code database with zero-padded regions 110000000 > 110100000 > 110101000 and 120000000,
        /// and schools S1, S2 in 110101001 and S3 in 120101001.
        /// </summary>
        private static void ResetWithCodes()
        {
            // Reset also drops every jyjf2_ account database, so account ids start over, and
            // acc_main and acc_code come back from their templates with no rows.
            TestDb.Reset("acc");
            string code = SqlHelper.DBCodeName;
            // The regions use nine-digit codes, while the accounts below pass six-digit ones such
            // as 110000. The schools sit under 110101001 and 120101001, so S3 and 120000000 are
            // the only codes outside the 11 branch.
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "INSERT INTO {0} (DQDM, DQMC, Ver, levelNum) VALUES ('110000000', 'A', 1, 1), ('110100000', 'B', 1, 2), ('110101000', 'C', 1, 3), ('120000000', 'D', 1, 1);" +
                "INSERT INTO {1} (XXDM, XXMC, DQDM) VALUES ('S1', 'a', '110101001'), ('S2', 'b', '110101001'), ('S3', 'c', '120101001');",
                DataBaseHelper.Table(code, "regioninfo"), DataBaseHelper.Table(code, "schoolinfo")));
        }

        private static string[] Codes(string db, string table, string column)
        {
            // Sorted, so the asserts can compare whole arrays whatever the insert order; each
            // value is cast to string, so a NULL in the column would throw.
            return DataBaseHelper.ExecuteDataTable(string.Format("SELECT {0} FROM {1} ORDER BY {0}", column, DataBaseHelper.Table(db, table)))
                .Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
        }

        private static bool TableExists(string db, string table)
        {
            // A schema and table pair matches at most one row in information_schema, so a count of
            // 1 means the table exists.
            return Convert.ToInt32(DataBaseHelper.ExecuteScalar(
                "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = @db AND TABLE_NAME = @t",
                new MySqlConnector.MySqlParameter("@db", db), new MySqlConnector.MySqlParameter("@t", table))) == 1;
        }

        private static void Begin(int type, string db, string dqdm, string dwdm)
        {
            // Dropping first lets successive runs reuse the same database name.
            TestDb.Drop(db);
            var creator = new CreateAccountDatabase();
            // t0.zip stays open with read sharing while the worker runs, so the worker must open
            // it for reading only.
            using (TestDb.HoldTemplate("t0.zip"))
            {
                TestDb.Run(creator, () => creator.Begin(type, db, dqdm, dwdm, TestDb.Year, DataBaseOptions.MySql));
            }
        }

        [Fact]
        public void RegionAccountGetsBothTemplatesAndEverySchoolOfItsRegion()
        {
            ResetWithCodes();
            // Type 1 with region and unit 110000: the three regions under 11 and the schools S1
            // and S2 are expected, while 120000000 and S3 are left out.
            Begin(1, "acc_region", "110000", "110000");

            Assert.True(TableExists("acc_region", "jtablehz"));
            Assert.Equal(new[] { "110000000", "110100000", "110101000" }, Codes("acc_region", "regioninfo", "DQDM"));
            Assert.Equal(new[] { "S1", "S2" }, Codes("acc_region", "schoolinfo", "XXDM"));
            var dal = DALResolver.Instance.Resolve<IDALCode>();
            Assert.Equal("110000", dal.GetAppVar("rootdwdm", "acc_region").Value);
            Assert.Equal("1", dal.GetAppVar("accounttype", "acc_region").Value);
            // dbVer is absent right after creation; Update below is what writes it.
            Assert.Null(dal.GetAppVar("dbVer", "acc_region"));
        }

        [Fact]
        public void SchoolAccountGetsOnlyItsSchoolAndKeepsItsUnitAsRoot()
        {
            ResetWithCodes();
            // Type 0 with unit S2: only that school is copied, and S2, not the region 110101,
            // becomes rootdwdm.
            Begin(0, "acc_school", "110101", "S2");

            // jtablehz appears only for the type 1 account above, while jtabledata exists in both.
            Assert.False(TableExists("acc_school", "jtablehz"));
            Assert.True(TableExists("acc_school", "jtabledata"));
            Assert.Equal(new[] { "S2" }, Codes("acc_school", "schoolinfo", "XXDM"));
            Assert.Equal("S2", DALResolver.Instance.Resolve<IDALCode>().GetAppVar("rootdwdm", "acc_school").Value);
        }

        [Fact]
        public void EmptyUnitCodeIsRefused()
        {
            // Called directly, with no reset and no TestDb.Run, because the empty unit code is
            // rejected synchronously before any database work; the message is matched exactly.
            var error = Assert.Throws<ArgumentException>(() => new CreateAccountDatabase().Begin(1, "acc_x", "11", "", TestDb.Year, DataBaseOptions.MySql));
            Assert.Equal("dwdm 不能为空", error.Message);
        }

        /// <summary>
        /// The package "none.zip" does not exist, so the worker reaches the import and fails there
        /// (failedStep), or fails before it.
        /// </summary>
        private static ModelAccountInfodbs CreateAccount(string dqdm, string dwdm, int type, string failedStep = "导入代码包代码失败")
        {
            var account = new ModelAccountInfo() { DQDM = dqdm, DWDM = dwdm, DWMC = "单位", Type = type };
            var creator = new CreateAccountDatabase2();
            // Assert.Throws<Exception> matches the exact type that TestDb.Run throws, and the step
            // that failed is in InnerException.Message.
            var error = Assert.Throws<Exception>(() => TestDb.Run(creator, () => creator.Begin(account, TestDb.Year, DataBaseOptions.MySql, "none.zip", 1)));
            Assert.Equal(failedStep, error.InnerException.Message);
            // Read after the failure: the account record and its database already exist by then,
            // which the account test relies on.
            return creator.CreatedModelAccountInfodbs;
        }

        [Fact]
        public void AccountIsRegisteredWithItsYearDatabaseBeforeTheImport()
        {
            ResetWithCodes();
            var first = CreateAccount("11", "11", 1);
            var second = CreateAccount("110101", "S1", 0);

            // Ids rise by one per account, which the last step uses to predict the next account's
            // database name.
            Assert.Equal(first.AccountID + 1, second.AccountID);
            // The name is built from the account id, the DQDM passed in (110101, not the unit S1)
            // and the year.
            Assert.Equal(CreateAccountDatabase.GetUserDatabaseName(second.AccountID, "110101", TestDb.Year), second.DBName);
            var dbs = DALResolver.Instance.Resolve<IAccountdbsDAL>().Select(TestDb.Year, 1);
            // Both records come back for the year in creation order.
            Assert.Equal(new[] { first.DBName, second.DBName }, dbs.Select(d => d.DBName).ToArray());
            Assert.True(DALResolver.Instance.Resolve<IDALController>().DatabaseExists(second.DBName));
            Assert.True(TableExists(second.DBName, "jtabledata"));
            Assert.False(TableExists(second.DBName, "jtablehz"));
            // copyFromCode is false: the codes come from the package, not the code database.
            Assert.Empty(Codes(second.DBName, "schoolinfo", "XXDM"));

            // A database left under the next account's name: its year database can't be made.
            DataBaseHelper.ExecuteNonQuery("CREATE DATABASE " + DataBaseHelper.Quote(CreateAccountDatabase.GetUserDatabaseName(second.AccountID + 1, "12", TestDb.Year)));
            // With that name taken, creation stops at the year-database step instead of the
            // import, so failedStep changes.
            CreateAccount("12", "12", 1, "创建账套年份库失败");
        }

        /// <summary>
        /// Writes an update package DB\MySql\[year\]upd_test.zip setting dbVer to value, runs it while another
        /// reader holds it, and returns the dbVer of the year database.
        /// </summary>
        private static string Update(int? year, string value, ModelAccountInfodbs dbs)
        {
            // With no year, the empty segment drops out of Path.Combine and the package lands
            // directly in DB\MySql.
            string package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DB", "MySql", year.HasValue ? year.ToString() : "", "upd_test.zip");
            using (var zip = new ZipOutputStream(File.Create(package)) { Password = "<zip-package-password>" })
            {
                zip.PutNextEntry(new ZipEntry("obj_appvar.sql"));
                // UTF-16 text with a byte-order mark: one statement followed by a GO line. REPLACE
                // lets repeated runs overwrite dbVer.
                byte[] script = Encoding.Unicode.GetBytes("\uFEFFREPLACE INTO appvar (KeyName, Value) VALUES ('dbVer', '" + value + "');\r\nGO\r\n");
                zip.Write(script, 0, script.Length);
            }
            try
            {
                var updater = new UpdateUserDataDatabase();
                updater.Init(year, "upd_test.zip", DataBaseOptions.MySql);
                List<string> messages;
                // The package stays open for reading during Execute, so the updater has to open it
                // with read sharing.
                using (File.Open(package, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    messages = TestDb.Run(updater, updater.Execute);
                }

                Assert.True(updater.Success);
                // The progress text names the appvar script, showing that the script ran and not
                // only that Success was set.
                Assert.Contains("执行脚本[appvar]", messages);
                return DALResolver.Instance.Resolve<IDALCode>().GetAppVar("dbVer", dbs.DBName).Value;
            }
            finally
            {
                // Deleted even when an assert fails, so a later Update does not find a leftover
                // package.
                File.Delete(package);
            }
        }

        [Fact]
        public void UpdatePackageRunsInEveryYearDatabaseInUse()
        {
            ResetWithCodes();
            var dbs = CreateAccount("11", "11", 1);

            // A package for the year reaches the account database that CreateAccount left, even
            // though its import failed.
            Assert.Equal("upd_year", Update(TestDb.Year, "upd_year", dbs));
            // A package of no year: the year databases of the current year.
            UserContext.Instance.CurrentYear = TestDb.Year;
            // A different value shows that this second run wrote dbVer and that the value is not
            // left over from the first run.
            Assert.Equal("upd_all", Update(null, "upd_all", dbs));
        }

        [Fact]
        public void MissingUpdatePackageIsReported()
        {
            var updater = new UpdateUserDataDatabase();
            updater.Init(TestDb.Year, "absent.zip", DataBaseOptions.MySql);
            // Unlike CreateDatabase with a missing package, this worker ends without an error, so
            // Run returns and the failure shows only in Success and a single message.
            var messages = TestDb.Run(updater, updater.Execute);

            Assert.False(updater.Success);
            Assert.StartsWith("更新包丢失", messages.Single());
        }
    }
}
