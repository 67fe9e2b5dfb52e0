/*
 * Creates a new account and its year database in the background, then fills that database from a
 * code package. Begin stores its arguments in fields and starts the worker. DoWork then runs four
 * steps in order on the worker thread: insert the account, insert the account-year record whose
 * database name it derives, run a CreateAccountDatabase worker, and run a CodeImportProcesser.
 * Each child worker is awaited through one AutoResetEvent, and its progress text is relayed under
 * the current step number. A failure in either child ends this worker with an exception that wraps
 * the child's error.
 */
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Account;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.Model.Account;
using Beldevo.Year_2021_Rep.Model.Code;
using Beldevo.Year_2021_Rep.Model.Enums;
using Beldevo.Year_2021_Rep.Module.dmdr;
using System;
using System.ComponentModel;
using System.Threading;

namespace Beldevo.Year_2021_Rep.Module
{
    /// <summary>
    /// 账套创建
    /// </summary>
    public class CreateAccountDatabase2 : BackgroundWorker
    {
        /// <summary>
        /// Set by Begin; DoWork writes the generated AccountID back into this same object, so the
        /// caller's instance carries the new id after the insert.
        /// </summary>
        private ModelAccountInfo account;
        /// <summary>
        /// Replaced on every Begin call and passed to the database creator, while the Excel check
        /// in DoWork reads the option from UserContext instead.
        /// </summary>
        private DataBaseOptions option = DataBaseOptions.SQLServer;
        private string codePackagePath;
        private int year;

        private long packageVersion;
        private int _TotalStep;
        private int _Step;

        public int TotalStep
        {
            get { return _TotalStep; }
            set
            {
                _TotalStep = value;
            }
        }

        /// <summary>
        /// Passed as the percentProgress argument of ReportProgress, so progress events carry the
        /// step number (1 to 4), not a percentage.
        /// </summary>
        public int Step
        {
            get { return _Step; }
            set
            {
                _Step = value;
            }
        }

        public ModelAccountInfodbs CreatedModelAccountInfodbs { get; set; }

        public CreateAccountDatabase2()
        {
            // Needed because DoWork calls ReportProgress, which throws InvalidOperationException
            // when progress reporting is off.
            WorkerReportsProgress = true;
            this.DoWork += CreateAccountDatabase_DoWork;
        }

        public void Begin(ModelAccountInfo account, int year, DataBaseOptions option, string codePackagePath, long packageVersion)
        {
            // Reset before RunWorkerAsync so a reused instance numbers its steps from 1 again;
            // calling Begin while the worker is still busy makes RunWorkerAsync throw.
            this.Step = 1;
            this.account = account;
            this.year = year;
            this.option = option;
            this.codePackagePath = codePackagePath;
            this.packageVersion = packageVersion;
            RunWorkerAsync();
        }

        private void CreateAccountDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            // With the Excel option nothing is created, the worker completes without error and
            // CreatedModelAccountInfodbs is not set.
            if (UserContext.Instance.DataBaseOption == DataBaseOptions.Excel)
            {
                return;
            }
            //创建账套
            ReportProgress(Step, "创建账套");
            var accountDAL = DALResolver.Instance.Resolve<IAccountDAL>();
            // The returned id is needed before anything else, because the year record and the
            // database name are both built from it.
            int accountId = accountDAL.Insert(account);
            account.AccountID = accountId;
            // Step trace: 1 account, 2 year record, 3 year database, 4 code import; the import
            // step is reported as 4.
            Step++;
            //创建年份
            ReportProgress(Step, "创建年份");
            var accountdbsDAL = DALResolver.Instance.Resolve<IAccountdbsDAL>();
            var accountdbs = new ModelAccountInfodbs();
            accountdbs.AccountID = account.AccountID;
            accountdbs.Selected = (sbyte)DataBaseVersion.Default;
            accountdbs.Year = year;
            // Derived from the new account id, the DQDM code and the year, so it can only be
            // computed after the account insert.
            accountdbs.DBName = CreateAccountDatabase.GetUserDatabaseName(accountdbs.AccountID, account.DQDM, year);
            accountdbsDAL.InsertOrUpdate(accountdbs);
            // Published before the database exists, so the caller can read the record even if a
            // later step throws.
            this.CreatedModelAccountInfodbs = accountdbs;
            Step++;
            //创建账套年份库
            ReportProgress(Step, "创建账套年份库");
            // One event serves both child workers; it starts unsignalled so the first wait blocks
            // until the creator's completion handler sets it.
            var creatorEventHandler = new AutoResetEvent(false);
            // Shared by both completion handlers through their closures; the import handler
            // overwrites the creator's value.
            Exception childError = null;
            CreateAccountDatabase accountCreator = new CreateAccountDatabase();
            accountCreator.ProgressChanged += delegate(object s, ProgressChangedEventArgs ev)
            {
                // Child messages are relayed with this worker's current Step, so the number stays
                // fixed while the text changes.
                ReportProgress(Step, ev.UserState);
            };
            accountCreator.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs ev)
            {
                childError = ev.Error;
                creatorEventHandler.Set();
            };
            accountCreator.Begin(account.Type, accountdbs.DBName, account.DQDM, account.DWDM, accountdbs.Year, option, false);
            // The code import below needs the year database to exist, so it must not start before
            // the creator signals completion, nor after it failed.
            creatorEventHandler.WaitOne();
            if (childError != null)
                throw new Exception("创建账套年份库失败", childError);
            Step++;

            ReportProgress(Step, "导入代码包代码");
            // Makes sure the event is unsignalled before the second child starts, since the same
            // event is waited on again below.
            creatorEventHandler.Reset();
            CodeImportProcesser processer = new CodeImportProcesser();
            processer.ProgressChanged += delegate(object s, ProgressChangedEventArgs ev)
            {
                ReportProgress(Step, ev.UserState);
            };
            bool imported = false;
            processer.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs ev)
            {
                // The import sets its result only once the package is in.
                childError = ev.Error;
                // Example: Error null and a non-null Result give true; any error, or a null Result
                // without error, gives false.
                imported = ev.Error == null && ev.Result != null;
                creatorEventHandler.Set();
            };
            processer.Begin(accountdbs.DBName, account.Type, account.DQDM, account.DWDM, account.DWMC, packageVersion, codePackagePath, year);
            // Keeps DoWork alive until the import finishes, so this worker's own completion also
            // means the import has ended, and ends in an error when it did not import the package.
            creatorEventHandler.WaitOne();
            // When the import ended without an exception but with a null Result, childError is
            // null and the thrown exception has no inner exception.
            if (!imported)
                throw new Exception("导入代码包代码失败", childError);
        }

        /// <summary>
        /// Completion handler for a CreateDatabase worker: it detaches itself from the sender so it
        /// runs once per subscription, then checks the code database; a sender of another type
        /// makes the cast yield null and the unsubscribe throw.
        /// </summary>
        void accountCreator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var accountCreator = sender as CreateDatabase;
            accountCreator.RunWorkerCompleted -= accountCreator_RunWorkerCompleted;
            CreateCodeDatabase();
        }

        private void CreateCodeDatabase()
        {
            var dal = DALResolver.Instance.Resolve<IDALController>();
            // Creates the code database from "code.zip" for the stored year when it is absent;
            // otherwise brings the existing one up to the current version.
            if (!dal.DatabaseExists(SqlHelper.DBCodeName))
            {
                var creator = new CreateDatabase();
                creator.Init(year, SqlHelper.DBCodeName, "code.zip", DALResolver.Instance.DataBaseOption);
                creator.Execute();
            }
            else
            {
                UpdateUserDatabase();
            }
        }

        private void UpdateUserDatabase()
        {
            var dal = DALResolver.Instance.Resolve<IDALCode>();
            // Version stored in the code database under the "dbVer" key.
            var dbver = dal.GetAppVar("dbVer", SqlHelper.DBCodeName);
            if (dbver == null)
            {
                // A missing record is replaced by a new model so the comparison below runs instead
                // of dereferencing null.
                dbver = new Beldevo.Model.ModelAPPVar();
            }
            // Case-insensitive; any difference, not only an older version, runs the update, whose
            // package is named after the target version, for example DBVersion "7" loads "7.zip".
            if (string.Compare(dbver.Value, UserContext.Instance.DBVersion, true) != 0)
            {
                //更新
                var updater = new UpdateUserDataDatabase();
                updater.Init(UserContext.Instance.CurrentYear, UserContext.Instance.DBVersion + ".zip", DALResolver.Instance.DataBaseOption);
                updater.Execute();
            }
        }
    }
}
