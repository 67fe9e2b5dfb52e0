/*
 * Builds a new account database in the background from zipped SQL scripts, and can also fill it
 * with region and school codes. Begin checks and stores the parameters, then starts the worker.
 * DoWork reads every file entry from one or two archives under DB\{option}\{year} into a shared
 * pool, creates the database, switches the connection to it and runs the scripts on four parallel
 * tasks. After switching back to the previous database, it can copy region, school and
 * classification codes into the new database and record the root unit code and account type as app
 * variables. Progress is reported as a step count against TotalStep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Model;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Region;
using Beldevo.Year_2021_Rep.DataAccess.School;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using log4net;
using System.Windows;
using Beldevo.Year_2021_Rep.Unity;
using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Model.Enums;
using System.Threading.Tasks;

namespace Beldevo.Year_2021_Rep.Module
{
    /// <summary>
    /// Begin fills these fields and only the DoWork handler reads them, so Begin must set them
    /// before the worker starts and must not run while a previous run is still busy.
    /// </summary>
    public class CreateAccountDatabase : BackgroundWorker
    {
        /// <summary>
        /// 账户类型
        /// </summary>
        private int accountType;

        /// <summary>
        /// 数据库名称
        /// </summary>
        private string databaseName;

        /// <summary>
        /// 地区代码，用于合并代码表中的代码到新建账套中。
        /// </summary>
        private string dqdm;

        /// <summary>
        /// 单位代码
        /// </summary>
        private string dwdm;

        /// <summary>
        /// 年份
        /// </summary>
        private int year;

        /// <summary>
        /// 是否复制地区、学校代码等衍生数据
        /// </summary>
        private bool copyFromCode = true;

        /// <summary>
        /// Database engine; it names the archive folder and picks the script encoding: UTF-8 for
        /// SQLServer, UTF-16 otherwise.
        /// </summary>
        private DataBaseOptions option = DataBaseOptions.SQLServer;

        /// <summary>
        /// 记录日志
        /// </summary>
        private ILog log = LogManager.GetLogger(typeof(CreateAccountDatabase));

        public CreateAccountDatabase()
        {
            // Progress reporting must be enabled before DoWork calls ReportProgress, otherwise
            // BackgroundWorker throws InvalidOperationException.
            WorkerReportsProgress = true;
            DoWork += new DoWorkEventHandler(CreateAccountDatabase_DoWork);
        }

        /// <summary>
        /// Only dwdm is validated; accountType, databaseName, dqdm and year are stored as given.
        /// RunWorkerAsync throws if the worker is still busy with an earlier run.
        /// </summary>
        public void Begin(int accountType, string databaseName, string dqdm, string dwdm, int year, DataBaseOptions option, bool copyFromCode = true)
        {
            if (string.IsNullOrEmpty(dwdm))
            {
                throw new ArgumentException("dwdm 不能为空");
            }

            this.accountType = accountType;
            this.databaseName = databaseName;
            this.dqdm = dqdm;
            this.dwdm = dwdm;
            this.year = year;
            this.option = option;
            this.copyFromCode = copyFromCode;
            RunWorkerAsync();
        }
        /// <summary>
        /// Example: accountID 3, dqdm "110000" and year 2021 give jyjf2_3_110000_2021.
        /// </summary>
        public static string GetUserDatabaseName(int accountID, string dqdm, int year)
        {
            return string.Format("jyjf2_{0}_{1}_{2}", accountID, dqdm, year);
        }
        private int _TotalStep = 0;
        /// <summary>
        /// Maximum progress value for the UI. DoWork sets it to the script count, plus 6 when codes
        /// are copied, and it also decides whether the classification tables are copied.
        /// </summary>
        public int TotalStep
        {
            get { return _TotalStep; }
            set
            {
                _TotalStep = value;
            }
        }

        private void CreateAccountDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            List<string> path = new List<string>();
            // School accounts load only t0.zip; every other account type loads t0.zip and then
            // t1.zip.
            if (accountType == (int)UnitTypes.UNITTYPE_SCHOOL)
            {
                path.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}\\t0.zip", option.ToString(), year)));
            }
            else
            {
                path.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}\\t0.zip", option.ToString(), year)));
                path.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("DB\\{0}\\{1}\\t1.zip", option.ToString(), year)));
            }

            // Shared queue filled on the worker thread and drained later by four tasks; their loop
            // stops when Pop returns null.
            ObjectSyncPool<string[]> pools = new ObjectSyncPool<string[]>();

            foreach (var p in path)
            {
                // FileMode.Open throws if an archive is missing, which ends DoWork with that error
                // before any database is created.
                using (FileStream fileStream = new FileStream(p, FileMode.Open, FileAccess.Read))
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
                            // Label used in progress and logs; for example obj_student.sql becomes
                            // student.
                            name = theEntry.Name.Replace("obj_", "").Replace(".sql", "");
                            sql = string.Empty;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                int size = 2048;
                                byte[] dataBuffer = new byte[size];
                                while (true)
                                {
                                    // Read returns 0 at the end of the current entry, not the
                                    // whole archive, so each entry is copied whole into its own
                                    // memory stream.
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
                                    // GetBuffer can be longer than the written data, so only
                                    // Length bytes are decoded.
                                    sql = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
                                }
                                else
                                {
                                    // Non-SQLServer scripts are decoded as UTF-16, GO separator
                                    // lines are removed and any byte-order-mark character is
                                    // stripped.
                                    sql = Encoding.Unicode.GetString(stream.GetBuffer(), 0, (int)stream.Length).Replace("\r\nGO\r\n", "\r\n").Replace("\uFEFF", "");
                                }
                            }

                            pools.Push(new string[] { name, sql });
                        }
                    }
                }

            }

            if (copyFromCode)
            {
                // Example: 40 scripts give TotalStep 46, counting creation at step 1, scripts at 3
                // to 42 and four code steps at 43 to 46.
                TotalStep = pools.Count() + 6;
            }
            else
            {
                TotalStep = pools.Count();
            }
            int step = 1;

            IDALController controller = DALResolver.Instance.Resolve<IDALController>();
            ReportProgress(step, string.Format("创建库[{0}]", databaseName));
            // The database is created while the connection still points at the current database.
            controller.CreateDatabase(databaseName);

            // Remembers the main database so the connection can be switched back after the scripts
            // run.
            string curDatabase = SqlHelper.DBMainName;

            // These scripts carry no use prefix, so they rely on this switch to run against the
            // new database.
            ConnectionManager.Instance.ChangeDataBase(databaseName);

            // Four tasks drain the pool at the same time, so scripts run in no fixed order.
            Task[] taskArray = new Task[4];

            int createSqlIndex = 0;

            for (int i = 0; i < taskArray.Length; i++)
            {
                taskArray[i] = Task.Factory.StartNew(() =>
                {
                    string[] command = null;
                    while ((command = pools.Pop()) != null)
                    {
                        // Interlocked.Increment gives each script its own progress value; the +2
                        // puts the first script at step 3.
                        ReportProgress(System.Threading.Interlocked.Increment(ref createSqlIndex) + 2, string.Format("创建数据表[{0}]", command[0]));

                        // A failing script is logged with its SQL and skipped, so the other
                        // scripts still run.
                        try
                        {
                            DataBaseHelper.ExecuteNonQuery(command[1]);
                        }
                        catch (Exception ex)
                        {
                            log.Error(string.Format("创建数据表[{0}]失败:{1}  sql:{2}", command[0], ex, command[1]));
                        }
                    }
                });
            }

            Task.WaitAll(taskArray);
            // After all tasks finish, createSqlIndex equals the script count, so the code steps
            // continue from the last script's progress value.
            step = createSqlIndex + 2;

            // The connection is switched back only when a main database name was recorded; with an
            // empty name it stays on the new database.
            if (!string.IsNullOrEmpty(curDatabase))
            {
                ConnectionManager.Instance.ChangeDataBase(curDatabase);
            }

            if (copyFromCode)
            {
                step++;
                ReportProgress(step, "恢复地区代码");
                log.Debug("恢复地区代码");
                IDALRegion regionDAL = DALResolver.Instance.Resolve<IDALRegion>();
                // Each CopyInto call passes the new database, the region code and a table name.
                regionDAL.CopyInto(databaseName, dqdm, "regioninfo");


                step++;
                ReportProgress(step, "恢复非同级地区代码");
                log.Debug("恢复非同级地区代码");
                regionDAL.CopyInto(databaseName, dqdm, "regionfeitongji");

                step++;
                ReportProgress(step, "恢复地区分类代码");
                log.Debug("恢复地区分类代码");
                // Example: TotalStep above 100 means the archives held more than 94 scripts, since
                // 6 extra steps are included; only then are the classification tables copied.
                if (TotalStep > 100)
                {
                    regionDAL.CopyInto(databaseName, dqdm, "regionclassificationinfo", 1);
                }

                step++;
                ReportProgress(step, "恢复学校代码");
                log.Debug("恢复学校代码");
                IDALSchool schoolDAL = DALResolver.Instance.Resolve<IDALSchool>();
                if (TotalStep > 100)
                {
                    schoolDAL.CopyInto(databaseName, dqdm, "schoolclassificationinfo", 1);
                }
                // When dqdm and dwdm match, ignoring case, an empty filter is passed; otherwise
                // dwdm is passed as the filter.
                if (string.Compare(dqdm, dwdm, true) == 0)//省级要拷贝所有学校
                {
                    schoolDAL.CopyInto(databaseName, dqdm, "");
                }
                else
                {
                    schoolDAL.CopyInto(databaseName, dqdm, dwdm);
                }

                IDALCode codeDAL = DALResolver.Instance.Resolve<IDALCode>();

                ModelAPPVar variable = new ModelAPPVar();
                variable.KeyName = "rootdwdm";

                // rootdwdm stores the unit code for school accounts and the region code for every
                // other type.
                if (accountType == (int)UnitTypes.UNITTYPE_SCHOOL)
                {
                    variable.Value = dwdm;
                }
                else
                {
                    variable.Value = dqdm;
                }
                codeDAL.AppVarAddOrUpdate(variable, null, databaseName);

                ModelAPPVar accountTypeData = new ModelAPPVar()
                {
                    KeyName = "accounttype",
                    Value = accountType.ToString()
                };
                codeDAL.AppVarAddOrUpdate(accountTypeData, null, databaseName);

                // Reports the last step again, so the final progress equals TotalStep.
                ReportProgress(step, "恢复学校代码完成！");
                log.Debug("恢复学校代码完成");
            }
        }


    }
}
