/*
 * Checks that CreateDatabase rebuilds a dropped database from its zipped template, and that a
 * missing package ends as an I/O error inside the worker. Init only sets the target. Exist reports
 * whether that database is present. Execute runs in the background through TestDb.Run.
 */
using System;
using System.Collections.Generic;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model.Enums;
using Xunit;

namespace Beldevo.Year_2021_Rep.Module.Tests
{
    [Collection("db")]
    public class CreateDatabaseTests
    {
        [Fact]
        public void BuildsBlankDatabaseFromTemplate()
        {
            TestDb.Reset("cd");
            var creator = new CreateDatabase();
            creator.Init(TestDb.Year, SqlHelper.DBMainName, "main.zip", DataBaseOptions.MySql);
            // Reset has already built cd_main from main.zip, so it exists until it is dropped.
            Assert.True(creator.Exist());
            TestDb.Drop(SqlHelper.DBMainName);
            Assert.False(creator.Exist());

            List<string> messages;
            using (TestDb.HoldTemplate("main.zip"))
            {
                messages = TestDb.Run(creator, creator.Execute);
            }

            Assert.True(creator.Exist());
            Assert.Equal(2, creator.TotalStep);
            Assert.Contains("创建数据表[accountinfo]", messages);
            // The rebuilt database has its tables but no account records.
            Assert.Equal(0L, Convert.ToInt64(DataBaseHelper.ExecuteScalar(
                "SELECT COUNT(*) FROM " + DataBaseHelper.Table(SqlHelper.DBMainName, "accountinfodbs"))));
        }

        [Fact]
        public void MissingPackageEndsInWorkerError()
        {
            TestDb.Reset("cd");
            var creator = new CreateDatabase();
            creator.Init(TestDb.Year, "cd_missing", "nothing.zip", DataBaseOptions.MySql);
            var error = Assert.Throws<Exception>(() => TestDb.Run(creator, creator.Execute));
            // IsAssignableFrom accepts any IOException subtype, such as a file-not-found error.
            Assert.IsAssignableFrom<System.IO.IOException>(error.InnerException);
        }
    }
}
