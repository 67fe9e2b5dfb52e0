/*
 * Creates a database in the background from one zipped package of SQL scripts. Init stores the
 * year, database name, package file and engine. Exist can check beforehand whether the database is
 * already there, and Execute starts the worker. DoWork reads each file entry of the package into a
 * shared pool, prefixes every script with a use statement for the target database, creates the
 * database and runs the scripts on four parallel tasks. No codes are copied, and a failing script
 * is not caught.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.DataAccess.Region;
using Beldevo.Year_2021_Rep.DataAccess.School;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Unity;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using Beldevo.Year_2021_Rep.Model.Enums;

namespace Beldevo.Year_2021_Rep.Module
{
    /// <summary>
    /// 创建数据库
    /// </summary>
    public class CreateDatabase : BackgroundWorker
    {
        /// <summary>
        /// When null, string.Format inserts an empty year segment, giving a path like
        /// DB\SQLServer\\package.
        /// </summary>
        private int? year;
        /// <summary>
        /// 数据库名称
        /// </summary>
        private string databaseName;

        /// <summary>
        /// 购买的数据包的名称
        /// </summary>
        private string packageName;

        private int _TotalStep = 0;
        /// <summary>
        /// Set in DoWork to the package's script count; script progress then runs from 2 to
        /// count+1.
        /// </summary>
        public int TotalStep
        {
            get { return _TotalStep; }
            set
            {
                _TotalStep = value;
            }
        }

        private DataBaseOptions option = DataBaseOptions.SQLServer;


        public CreateDatabase()
        {
            // Enabled before DoWork is wired up, because DoWork calls ReportProgress.
            WorkerReportsProgress = true;
            DoWork += new DoWorkEventHandler(CreateAccountDatabase_DoWork);
        }

        /// <summary>
        /// Must be called before Exist or Execute; the values are stored without checks.
        /// </summary>
        public void Init(int? year, string databaseName, string packageName, DataBaseOptions option)
        {
            this.databaseName = databaseName;
            this.packageName = packageName;
            this.year = year;
            this.option = option;
        }


        /// <summary>
        /// Checks the databaseName given to Init.
        /// </summary>
        public bool Exist()
        {
            IDALController controller = DALResolver.Instance.Resolve<IDALController>();

            return controller.DatabaseExists(databaseName);
        }


        public void Execute()
        {
            RunWorkerAsync();
        }

        private void CreateAccountDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            var controller = DALResolver.Instance.Resolve<IDALController>();
            string path = string.Empty;
            // 2015 packages sit directly under the engine folder; every other year, 2016 included,
            // uses a year subfolder.
            if (year == 2015)
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}", option.ToString(), packageName));
            }
            else if (year == 2016) //增加了2016年的数据库模板结构
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}\\{2}", option.ToString(), year, packageName));
            }
            else
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}\\{2}", option.ToString(), year, packageName));
            }

            ObjectSyncPool<string[]> pools = new ObjectSyncPool<string[]>();
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (ZipInputStream zipInputStream = new ZipInputStream(fileStream))
            {
                zipInputStream.Password = "<zip-password>";

                string name = string.Empty;
                string sql = string.Empty;
                ZipEntry theEntry;
                while ((theEntry = zipInputStream.GetNextEntry()) != null)
                {
                    if (theEntry.IsFile)
                    {
                        // .txt is stripped too, so obj_student.txt and obj_student.sql both become
                        // student.
                        name = theEntry.Name.Replace("obj_", "").Replace(".sql", "").Replace(".txt", "");
                        sql = string.Empty;
                        using (MemoryStream stream = new MemoryStream())
                        {
                            int size = 2048;
                            byte[] dataBuffer = new byte[size];
                            while (true)
                            {
                                size = zipInputStream.Read(dataBuffer, 0, dataBuffer.Length);
                                if (size > 0)
                                {
                                    stream.Write(dataBuffer, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            if (option == DataBaseOptions.SQLServer)
                            {
                                sql = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
                                // The use prefix makes each script target the new database
                                // whatever database the connection currently uses.
                                sql = string.Format("use {0};\n{1}", databaseName, sql);
                            }
                            else
                            {
                                sql = Encoding.Unicode.GetString(stream.GetBuffer(), 0, (int)stream.Length);
                                sql = string.Format("use {0} \r\n{1}", databaseName, sql);
                                // The replacement runs after the prefix is added, so a GO line
                                // right after the use line is removed as well.
                                sql = sql.Replace("\r\nGO\r\n", "\r\n").Replace("\uFEFF", "");
                            }
                        }
                        pools.Push(new string[] { name, sql });
                    }
                }
            }


            TotalStep = pools.Count();

            ReportProgress(1, string.Format("创建库[{0}]", databaseName));
            // The database is created before any task starts, so every use statement finds it.
            controller.CreateDatabase(databaseName);

            Task[] taskArray = new Task[4];

            int createSqlIndex = 0;

            for (int i = 0; i < taskArray.Length; i++)
            {
                taskArray[i] = Task.Factory.StartNew(() =>
                {
                    string[] command = null;
                    while ((command = pools.Pop()) != null)
                    {
                        // The +1 puts the first script at step 2, after creation at step 1; for
                        // example, 30 scripts end at step 31.
                        ReportProgress(Interlocked.Increment(ref createSqlIndex) + 1, string.Format("创建数据表[{0}]", command[0]));

                        // Nothing is caught here. An exception faults only its own task while the
                        // others keep draining the pool; once all finish, Task.WaitAll throws an
                        // AggregateException and DoWork ends with that error.
                        DataBaseHelper.ExecuteNonQuery(command[1]);
                    }

                });
            }

            Task.WaitAll(taskArray);
        }


    }
}
