/*
 * Runs a database update package on a background thread. Init sets the package name, an optional
 * year and the option, and Execute starts the work. The handler reads each file entry of a
 * password-protected zip under DB\<option>\[<year>\]<package> as SQL text, then four tasks run
 * every script against each account database found for the year. Progress goes out through
 * ReportProgress as a step number and a message, and TotalStep holds the script count for scaling
 * it. Success is set only at the very end, so a missing package or a failing script leaves it
 * false.
 */
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model.Account;
using Beldevo.Year_2021_Rep.Model.Enums;
using Beldevo.Year_2021_Rep.Unity;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Beldevo.Year_2021_Rep.Module
{
    public class UpdateUserDataDatabase: BackgroundWorker
    {
        public int TotalStep { get; set; }
        public bool Success { get; private set; }

        /// <summary>
        /// WorkerReportsProgress must be true, otherwise ReportProgress throws
        /// InvalidOperationException.
        /// </summary>
        public UpdateUserDataDatabase()
        {
            WorkerReportsProgress = true;
            this.DoWork += CreateAccountDatabase_DoWork;
        }

        private string packageName;
        private int? year;        
        private Model.Enums.DataBaseOptions option = Model.Enums.DataBaseOptions.UserData;
        
        /// <summary>
        /// Call before Execute. It resets Success so a reused worker doesn't carry the previous
        /// result.
        /// </summary>
        public void Init(int? year, string packageName, Model.Enums.DataBaseOptions option)
        {
            this.packageName = packageName;
            this.year=year;
            this.option = option;
            Success = false;
        }
        
        public void Execute()
        {
            this.RunWorkerAsync();
        }
        
        private void CreateAccountDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            string path = string.Empty;
            // Example: option UserData, year 2021 and package p.zip give
            // <base>\DB\UserData\2021\p.zip; with no year, the year folder is left out.
            if (!year.HasValue)
                path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}", option.ToString(), packageName));
            else
                path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}\\{2}", option.ToString(), year, packageName));
             // A missing package is reported as step 1, followed by a two-second wait before the
             // run ends with Success still false.
             if (!System.IO.File.Exists(path))
            {
                ReportProgress(1, string.Format("更新包丢失 {0}",path));
                Thread.Sleep(2 * 1000);
                return;
            }
            // Holds [name, script] pairs; the worker tasks below take them with Pop until it
            // returns null.
            var pools = new ObjectSyncPool<string[]>();

            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (var zipInputStream = new ZipInputStream(fileStream))
                {
                    zipInputStream.Password = "<zip-package-password>";
                    ZipEntry entity;
                    string sqlCode = string.Empty;
                    string sqlStr = string.Empty;
                    while ((entity = zipInputStream.GetNextEntry()) != null)
                    {
                        if (entity.IsFile)
                        {
                            // The script name is the entry name without "obj_", ".sql" and ".txt",
                            // so obj_T1.sql becomes T1; it appears only in progress messages.
                            sqlCode = entity.Name.Replace("obj_", "").Replace(".sql", "").Replace(".txt", "");
                            sqlStr = string.Empty;     
                   
                            using (var memoryStream = new MemoryStream())
                            {
                                int size = 2048;
                                byte[] data = new byte[size];
                                while (true)
                                {
                                    size = zipInputStream.Read(data, 0, data.Length);
                                    if (size > 0)
                                        memoryStream.Write(data, 0, size);
                                    else
                                        break;
                                }
                                // UserData scripts are read as UTF-8 and the others as UTF-16.
                                // GetBuffer is read only up to Length because the buffer can be
                                // larger than the data.
                                if (option == Model.Enums.DataBaseOptions.UserData)
                                {
                                    sqlStr = System.Text.Encoding.UTF8.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                                    sqlStr = string.Format("\r\n{0}", sqlStr);
                                }
                                else
                                {
                                    sqlStr = System.Text.Encoding.Unicode.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                                    // The leading line break lets a GO on the script's first line
                                    // match "\r\nGO\r\n" as well. GO lines and the BOM character
                                    // are removed because the text runs as one batch.
                                    sqlStr = string.Format("\r\n{0}", sqlStr);
                                    sqlStr = sqlStr.Replace("\r\nGO\r\n", "\r\n").Replace("\uFEFF", "");
                                }
                                
                            }

                            pools.Push(new string[] { sqlCode, sqlStr });
                        }
                    }
                }
            }
        
            // Each script reports its counter plus one, so progress values run from 2 to TotalStep
            // + 1.
            TotalStep = pools.Count();
            IAccountdbsDAL accountdbsDAL = DALResolver.Instance.Resolve<IAccountdbsDAL>();
            // A package of no year updates the year databases in use of the current year.
            ObservableCollection<ModelAccountInfodbs> dbs = accountdbsDAL.Select(year ?? Configuration.UserContext.Instance.CurrentYear, 1);
            // When no databases are found, nothing runs, yet Success still becomes true.
            if (dbs != null && dbs.Count > 0)
            {
                ReportProgress(1, "更新用户数据库");
                // Four tasks drain the shared pool in parallel, so scripts run in no fixed order;
                // each task runs its current script on every database in turn.
                Task[] tasks = new Task[4];
                int createSqlIndex = 0;
                for (int i = 0; i < tasks.Length; i++)
                {
                    tasks[i] = Task.Factory.StartNew(() => {

                        string[] sqlPart = null;
                        while ((sqlPart = pools.Pop()) != null)
                        {
                            // Interlocked.Increment keeps each step number unique across the four
                            // tasks.
                            ReportProgress(Interlocked.Increment(ref createSqlIndex) + 1, string.Format("执行脚本[{0}]", sqlPart[0]));
                            
                            foreach (ModelAccountInfodbs account in dbs)
                            {
                                // Each script is prefixed with use [db]; doubling "]" keeps a name
                                // containing "]" inside the brackets, and a null DBName becomes
                                // [].
                                string sql = string.Format("use [{0}];\r\n{1}", (account.DBName ?? string.Empty).Replace("]", "]]"), sqlPart[1]);
                                DataBaseHelper.ExecuteNonQuery(sql);
                            }
                        }
                    });
                }
                // A failing script surfaces here as an AggregateException, which ends DoWork
                // before Success is set.
                Task.WaitAll(tasks);
            }       
            Success = true;
        }
    }
}
