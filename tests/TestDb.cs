using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model.Enums;
using Beldevo.Year_2021_Rep.Module;
using Xunit;

namespace Beldevo.Year_2021_Rep.Module.Tests
{
    /// <summary>
    /// The tests share one MariaDB (BELDEVO_CONNECTION) and the static settings, so they run
    /// one at a time; each test starts from fresh main and code databases of its own names.
    /// </summary>
    [CollectionDefinition("db", DisableParallelization = true)]
    public class DbCollection { }

    public static class TestDb
    {
        public const int Year = 2021;

        public static void Reset(string prefix)
        {
            SqlHelper.DBMainName = prefix + "_main";
            SqlHelper.DBCodeName = prefix + "_code";
            SqlHelper.DBDataName = null;
            ConnectionManager.Instance.ChangeDataBase(null);
            // Account year databases (jyjf2_<id>_...) restart from id 1 with the main database.
            var names = DataBaseHelper.ExecuteDataTable("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME LIKE 'jyjf2\\_%'")
                .Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]).ToList();
            names.Add(SqlHelper.DBMainName);
            names.Add(SqlHelper.DBCodeName);
            foreach (var name in names)
            {
                DataBaseHelper.ExecuteNonQuery("DROP DATABASE IF EXISTS " + DataBaseHelper.Quote(name));
            }
            Create(SqlHelper.DBMainName, "main.zip");
            Create(SqlHelper.DBCodeName, "code.zip");
        }

        /// <summary>
        /// The template DB\MySql\&lt;Year&gt;\name opened as another reader holds it: the workers, which
        /// only read it, still can.
        /// </summary>
        public static System.IO.FileStream HoldTemplate(string name)
        {
            return System.IO.File.Open(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DB", "MySql", Year.ToString(), name),
                System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
        }

        public static void Drop(string name)
        {
            DataBaseHelper.ExecuteNonQuery("DROP DATABASE IF EXISTS " + DataBaseHelper.Quote(name));
        }

        public static List<string> Create(string name, string package)
        {
            var creator = new CreateDatabase();
            creator.Init(Year, name, package, DataBaseOptions.MySql);
            return Run(creator, creator.Execute);
        }

        /// <summary>
        /// Starts the worker, waits for it and returns its progress messages; an error of the
        /// worker is thrown here.
        /// </summary>
        public static List<string> Run(BackgroundWorker worker, Action start)
        {
            var messages = new List<string>();
            var done = new ManualResetEvent(false);
            Exception error = null;
            worker.ProgressChanged += (s, e) => { lock (messages) messages.Add(Convert.ToString(e.UserState)); };
            worker.RunWorkerCompleted += (s, e) => { error = e.Error; done.Set(); };
            start();
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "worker did not finish");
            if (error != null)
            {
                throw new Exception("worker failed", error);
            }
            return messages;
        }
    }
}
