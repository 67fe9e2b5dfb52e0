using GemBox.Spreadsheet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Beldevo.Model;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.CustomControl;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.DataAccess.JTable;
using Beldevo.Year_2021_Rep.DataAccess.Region;
using Beldevo.Year_2021_Rep.DataAccess.School;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.DataTransService;
using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Model.Enums;
using Beldevo.Year_2021_Rep.Unity;
using Beldevo.Year_2021_Rep.JTableLibUnity;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using Newtonsoft.Json;
using Beldevo.Year_2021_Rep.Common.Utility;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    /// <summary>
    /// The constructor sets the worker up to report progress and accept cancellation. Each stage of
    /// DoWork checks CancellationPending and returns there, so a cancel takes effect at the next
    /// check, not at once. This class does not roll back work done before that check.
    /// </summary>
    public class CodeImportProcesser : BackgroundWorker
    {
        /// <summary>
        /// Per-type log4net logger. It receives the errors caught in DoWork, ImportPackageData,
        /// CopyCodePackage and the code sync, plus the timing of the paged school pass.
        /// </summary>
        private ILog log = LogManager.GetLogger(typeof(CodeImportProcesser));

        /// <summary>
        /// Compared with UnitTypes.UNITTYPE_REGION and UNITTYPE_SCHOOL to choose which stored
        /// record the version check and the unit check read. On a first import it is also saved as
        /// the "accounttype" app variable, in its decimal text.
        /// </summary>
        private int accountType = 0;
		/// <summary>
		/// Set by Begin. Records whose DQDM equals it supply the revision time shown to the user,
		/// and it is passed to CreateRegionFeiTongJi. The value "00" turns off the code-info check
		/// at the end of the classification import and becomes an empty DQDM filter in the account
		/// pass.
		/// </summary>
		internal string dqdm;
        /// <summary>
        /// Begin throws when it is empty. DoWork compares it case-insensitively with the stored
        /// rootdwdm and writes it back as rootdwdm after an import succeeds.
        /// </summary>
        private string dwdm;
        /// <summary>
        /// Used only as the account name inside progress messages.
        /// </summary>
        private string dwmc;
		/// <summary>
		/// Version of the incoming package. An update is refused when the stored region or school
		/// Ver is greater than this value, so an equal version still passes.
		/// </summary>
		public long packageVersion = 0;
        /// <summary>
        /// Path of the outer package. ImportPackageData reads it, CheckPackageHelper checks it, and
        /// CopyCodePackage backs it up.
        /// </summary>
        private string zipPackagePath;
        /// <summary>
        /// Overwritten by Begin. From 2016 the classification overload is used, from 2017 the
        /// classification tables are renamed into place, from 2018 the code-info check runs, and
        /// from 2019 the merged-school check runs.
        /// </summary>
        private int year = 2015;
        /// <summary>
        /// UpdateTime, as "yyyy-MM-dd HH:mm:ss", of the last region or school read whose DQDM
        /// equals dqdm; a later match overwrites an earlier one. It stays empty when nothing
        /// matches, and then DoWork skips its Yes/No question.
        /// </summary>
        private string time = string.Empty;

        /// <summary>
        /// Database name that every DAL call and table drop, create or rename in this class is
        /// given.
        /// </summary>
        private string targetDatabase;

        /// <summary>
        /// Case-insensitive set of region DQDMs already queued. Being a field, it spans nested
        /// packages, so a code seen in one entry is not queued again from another. The
        /// classification overload clears it after each region batch it writes.
        /// </summary>
        private HashSet<string> RegionDQDMCache = null;
        /// <summary>
        /// Holds the XXDM of each school already queued, despite its name. Only Begin clears it, so
        /// school codes are deduplicated across the whole run.
        /// </summary>
        private HashSet<string> SchoolDQDMCache = null;
        #region 班级数据
        /// <summary>
        /// DQDMs of queued region classification records; cleared whenever such a batch is written.
        /// </summary>
        private HashSet<string> RegionClassDQDMCache = null;
        /// <summary>
        /// DQDMs of queued school classification records; cleared whenever such a batch is written.
        /// </summary>
        private HashSet<string> SchoolClassDQDMCache = null;

        /// <summary>
        /// Scratch table that receives imported regions on the update path; at the end it is
        /// renamed to the live region table name.
        /// </summary>
        private string importRegionDatatableName = "regionimport";
        /// <summary>
        /// Live region table. The first import writes into it directly; the update path replaces it
        /// with the scratch table.
        /// </summary>
        private string regionInfo = "regioninfo";

        /// <summary>
        /// Created from the live region table, handed to CreateRegionOriginalNotHave and then to
        /// DeleteRegionData_DataState_VaildTip; dropped both before the comparison and after the
        /// swap.
        /// </summary>
        private string compareRegionOriginalHave = "regionoriginalhas";

        /// <summary>
        /// Scratch table for imported region classification records; renamed to regionClassInfo
        /// only for year 2017 or later.
        /// </summary>
        private string importRegionClassDatatableName = "regionclassificationinfoimport";
        /// <summary>
        /// Live region classification table.
        /// </summary>
        private string regionClassInfo = "regionclassificationinfo";

        /// <summary>
        /// Created from the live region classification table before the import; dropped at the
        /// start of the next comparison and after the swap.
        /// </summary>
        private string compareRegionClassOriginalHave = "regionclassificationinfooriginalhas";

        /// <summary>
        /// Scratch table for imported school classification records; renamed to schoolClassInfo
        /// under the same rule as the region one.
        /// </summary>
        private string importSchoolClassDatatableName = "schoolclassificationinfoimport";
        /// <summary>
        /// Live school classification table.
        /// </summary>
        private string schoolClassInfo = "schoolclassificationinfo";

        /// <summary>
        /// Created from the live school classification table; dropped with the other comparison
        /// tables.
        /// </summary>
        private string compareSchoolClassOriginalHave = "schoolclassificationinfooriginalhas";
        #endregion

        private HashSet<string> JTableDQDMCache = null;

        /// <summary>
        /// Scratch table that receives imported schools; it is the source for the comparison, the
        /// school-account check and the merged-school step, and becomes schoolInfo at the end.
        /// </summary>
        private string importSchoolDatatableName = "schoolimport";
        /// <summary>
        /// Created from the live school table, filled by CreateSchoolOriginalNotHave, and shown in
        /// CodeChangedDialog.
        /// </summary>
        private string compareSchoolOriginalHave = "schooloriginalhas";
        /// <summary>
        /// Filled by CreateSchoolDifferent; counted and paged through by the account pass and shown
        /// in CodeChangedDialog.
        /// </summary>
        private string compareSchoolDifference = "schooldifferent";
        /// <summary>
        /// Live school table. The first import writes into it directly; the update path replaces it
        /// with the scratch table.
        /// </summary>
        private string schoolInfo = "schoolinfo";
        /// <summary>
        /// Built by CreateSchoolZXX from the live school table; ManageCode reads it for the old
        /// child lists.
        /// </summary>
        private string schoolzxxTableName = "schoolzxx";
        /// <summary>
        /// Built by CreateSchoolZXX from the scratch school table; ManageCode reads it for the new
        /// child lists.
        /// </summary>
        private string schoolImportzxxTableName = "schoolimportzxx";

        /// <summary>
        /// Makes the "not a valid package" question appear at most once per run: the first
        /// unrecognised XML entry turns it false. Begin sets it back to true.
        /// </summary>
        private bool isCurrentData = true;

        /// <summary>
        /// Batch threshold. A pending list is written once it holds more than 3000 entries after a
        /// whole XML entry has been added, so a batch can be far larger. For example, 2900 pending
        /// plus 5000 from one file are written together as 7900.
        /// </summary>
        private int UpdateCount = 3000;


        /// <summary>
        /// The sets use OrdinalIgnoreCase, so "ab" and "AB" count as the same code.
        /// WorkerReportsProgress must be true because ShowProcessMsg calls ReportProgress, which
        /// throws InvalidOperationException when it is off.
        /// </summary>
        public CodeImportProcesser()
        {
            RegionDQDMCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            SchoolDQDMCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            RegionClassDQDMCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            SchoolClassDQDMCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            JTableDQDMCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.WorkerReportsProgress = true;
			this.WorkerSupportsCancellation = true;
            this.DoWork += new DoWorkEventHandler(CodeImportProcesser_DoWork);
        }

        /// <summary>
        /// Checks dwdm, resets the run state, stores the arguments and starts DoWork. Call it only
        /// while IsBusy is false: RunWorkerAsync then throws InvalidOperationException, and by that
        /// point the caches and fields have already been overwritten. Arguments other than dwdm are
        /// not checked.
        /// </summary>
        public void Begin(string targetDatabase,int accountType, string dqdm, string dwdm, string dwmc, long packageVersion, string zipPackagePath, int year)
        {
            // Throws before any state is touched, so a rejected call leaves the previous run's
            // fields as they were.
            if (string.IsNullOrEmpty(dwdm))
                throw new ArgumentException("dwdm 不能为空");
            //清理本地缓存
            RegionDQDMCache.Clear();
            SchoolDQDMCache.Clear();
            SchoolClassDQDMCache.Clear();
            RegionClassDQDMCache.Clear();
            JTableDQDMCache.Clear();
            // isCurrentData re-arms the one-time question. time and CodeInfo are emptied so the
            // checks in DoWork see only values read from this package.
            isCurrentData = true;
            time = string.Empty;
            CodeInfo = null;

            // These fields are assigned before RunWorkerAsync so the worker thread reads the new
            // values.
            this.targetDatabase = targetDatabase;
            this.accountType = accountType;
            this.dqdm = dqdm;
            this.dwdm = dwdm;
            this.dwmc = dwmc;
            this.packageVersion = packageVersion;
            this.zipPackagePath = zipPackagePath;
            this.year = year;
            // Raises DoWork on a thread-pool thread and returns at once; the outcome arrives
            // through e.Result and the progress events.
            RunWorkerAsync();
        }

        /// <summary>
        /// Runs the whole import on the worker thread. Every exception is caught and logged here,
        /// so RunWorkerCompleted sees no Error and a null Result after a failure.
        /// </summary>
        private void CodeImportProcesser_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Both DAL services are resolved per run from DALResolver.
                IDALController dalController = DALResolver.Instance.Resolve<IDALController>();
                IDALCode dalCode = DALResolver.Instance.Resolve<IDALCode>();

                // Whether a rootdwdm value exists decides between the first-import path and the
                // update path.
                ModelAPPVar appVarModel = dalCode.GetAppVar("rootdwdm", targetDatabase);
                if (appVarModel == null)
                {
                    ShowProcessMsg("系统里没代码，直接导入");
                    // Both app variables are built here but saved only after the import and
                    // post-processing succeed, so a failed first import stores no rootdwdm and the
                    // next run takes this path again.
                    appVarModel = new ModelAPPVar()
                    {
                        KeyName = "rootdwdm",
                        Value = dwdm
                    }; ModelAPPVar appVarModelaccounttype = new ModelAPPVar()
                    {
                        KeyName = "accounttype",
                        Value = accountType.ToString()
                    };
                    // The live tables are emptied first because this path imports straight into
                    // them. A failed or cancelled import leaves them holding whatever was written
                    // before the stop.
                    dalController.TruncateDatatable(targetDatabase,schoolInfo);
                    dalController.TruncateDatatable(targetDatabase, regionInfo);

                    bool bResult = false;

                    int schoolCount = 0;
                    bool existsMergedSchool = false;

                    // The classification overload is used from 2016 when UserContext has no
                    // AccountSchoolInfo; otherwise only regions and schools are read.
                    if (year >= 2016 && UserContext.Instance.AccountSchoolInfo == null)
                    {
                        // existsMergedSchool and schoolCount are filled through ref, including by
                        // nested packages, and read by the checks below.
                        bResult = ImportPackageData(zipPackagePath, regionInfo, schoolInfo, regionClassInfo, schoolClassInfo,
                            targetDatabase, ref existsMergedSchool, ref schoolCount);

                        if (year >= 2019)
                        {
                            // Checked after the import, so the rows already written stay in the
                            // live tables when this returns.
                            if (existsMergedSchool)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBox.Show(Application.Current.MainWindow, "该地区存在合并填报的学校，无法导入！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }));
                                return;
                            }
                        }

                        if (year >= 2018)
                        {
                            // The package must carry code info for the same year and a school
                            // count equal to the number of schools written. For example, year 2021
                            // with CodeInfo.Year "2021" and SchoolCount 1200 passes only if
                            // schoolCount is also 1200.
                            if (CodeInfo == null || CodeInfo.Year != year.ToString() || CodeInfo.SchoolCount != schoolCount)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBox.Show(Application.Current.MainWindow, "不是完整代码包，请接收完整代码包！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }));
                                return;
                            }
                        }
                    }
                    else
                    { 
                        // Regions and schools only, written into the live tables.
                        bResult = ImportPackageData(zipPackagePath, regionInfo, schoolInfo, targetDatabase);
                    }

                    // A cancel or a failed import skips the post-processing and app variables, so
                    // e.Result stays null.
                    if (this.CancellationPending || !bResult)
                        return;

                    // Post-processing runs on the live tables with dqdm, then both app variables
                    // are saved; a null second argument is passed to AppVarAddOrUpdate.
                    dalCode.CreateRegionFeiTongJi(dqdm, targetDatabase, regionInfo);
                    dalCode.DeleteRegionHasAny(targetDatabase, schoolInfo, regionInfo);
                    dalCode.AppVarAddOrUpdate(appVarModel, null, targetDatabase);
                    dalCode.AppVarAddOrUpdate(appVarModelaccounttype, null, targetDatabase);

                    // On this path e.Result becomes 1 only if the package backup also succeeds.
                    if (CopyCodePackage(zipPackagePath))
                        e.Result = 1;

                }
                else
                {
                    // Case-insensitive compare, so a stored "abc" matches an incoming "ABC"; any
                    // other difference ends the run.
                    if (string.Compare(appVarModel.Value, dwdm, true) != 0)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, string.Format("系统内代码为:{0},与导入包代码:{1} 不匹配，无法导入!", appVarModel.Value, dwdm),
                                "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }));

                        return;
                    }

                    // The stored root code is used for the lookups below, both in the live table
                    // and later in the scratch school table.
                    string oldDWDM = appVarModel.Value;

                    //检查导入代码包的版本，比系统内代码包是否大，否则不允许导入
                    bool goOn = false;
                    // Region accounts compare with their record in the live region table; every
                    // other account type uses the live school table.
                    if (accountType == (int)UnitTypes.UNITTYPE_REGION)
                    {
                        IDALRegion dalRegion = DALResolver.Instance.Resolve<IDALRegion>();
                        ModelRegionInfo modelRegion = dalRegion.Select(oldDWDM, false, regionInfo, targetDatabase);
                        if (modelRegion == null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(Application.Current.MainWindow, "系统内地区代码丢失，无法比较版本", "提示",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }));

                            return;
                        }

                        // Only a strictly greater stored version stops the update: stored Ver 7
                        // with package 7 continues, stored 8 with package 7 is refused.
                        if (modelRegion.Ver > packageVersion)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(Application.Current.MainWindow, "导入的代码版本小于系统内代码版本,导入取消", "提示",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }));

                            return;
                        }

                        goOn = true;  
                    }
                    else
                    {
                        // Same lookup and version rule as the region branch, using the live school
                        // table.
                        IDALSchool dalSchool = DALResolver.Instance.Resolve<IDALSchool>();
                        ModelSchoolInfo modelSchool = dalSchool.Select( oldDWDM, false, targetDatabase, schoolInfo);
                        if (modelSchool == null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(Application.Current.MainWindow, "系统内学校代码丢失，无法比较版本", "提示",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }));

                            return;
                        }

                        if (modelSchool.Ver > packageVersion)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(Application.Current.MainWindow, "导入的代码版本小于系统内代码版本,导入取消", "提示",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }));

                            return;
                        }

                        goOn = true;  
                    }

                    //版本检查通过
                    if (goOn)
                    {
                        bool bResult = false;
                        if (!bResult)
                        {
                            #region 比较导入代码与本地代码的差异
                            // All eleven scratch and comparison tables are dropped first, so the
                            // CreateFrom calls below start clean even if an earlier run stopped
                            // partway.
                            string[] forDropTableNames = new string[] {
                                importRegionDatatableName,
                                compareRegionOriginalHave,
                                importRegionClassDatatableName,
                                compareRegionClassOriginalHave,
                                importSchoolClassDatatableName,
                                compareSchoolClassOriginalHave,
                                importSchoolDatatableName,
                                compareSchoolOriginalHave,
                                compareSchoolDifference,
                                schoolzxxTableName,
                                schoolImportzxxTableName
                            };
                            foreach (var item in forDropTableNames)
                            {
                                dalController.DropDatatable(targetDatabase, item);
                            }

                            ShowProcessMsg("创建地区临时表");

                            // Each scratch table is created from its live counterpart;
                            // targetDatabase is passed as both target and source database.
                            dalCode.CreateFrom(importRegionDatatableName, targetDatabase, regionInfo, targetDatabase);
                            dalCode.CreateFrom(compareRegionOriginalHave, targetDatabase, regionInfo, targetDatabase);
                            if (CancellationPending)
                                return;

                            ShowProcessMsg("创建学校临时表");
                            dalCode.CreateFrom(importSchoolDatatableName, targetDatabase, schoolInfo, targetDatabase);
                            dalCode.CreateFrom(compareSchoolOriginalHave, targetDatabase, schoolInfo, targetDatabase);
                            if (CancellationPending)
                                return;

                            //高校不需要上报班级信息
                            if (UserContext.Instance.AccountSchoolInfo == null)
                            {
                                dalCode.CreateFrom(importRegionClassDatatableName, targetDatabase, regionClassInfo, targetDatabase);
                                dalCode.CreateFrom(compareRegionClassOriginalHave, targetDatabase, regionClassInfo, targetDatabase);
                                if (CancellationPending)
                                    return;

                                dalCode.CreateFrom(importSchoolClassDatatableName, targetDatabase, schoolClassInfo, targetDatabase);
                                dalCode.CreateFrom(compareSchoolClassOriginalHave, targetDatabase, schoolClassInfo, targetDatabase);
                                if (CancellationPending)
                                    return;
                            }

                            ShowProcessMsg("导入代码包到临时表");

                            bool importResult = false;
                            int schoolCount = 0;
                            bool existsMergedSchool = false;

                            // Same branch rule as the first import, but every target is a scratch
                            // table, so the live data stays untouched until the swap.
                            if (year >= 2016 && UserContext.Instance.AccountSchoolInfo == null)
                            {
                                importResult = ImportPackageData(zipPackagePath, importRegionDatatableName, importSchoolDatatableName,
                                    importRegionClassDatatableName, importSchoolClassDatatableName
                                    , targetDatabase,ref existsMergedSchool, ref schoolCount);

                                if (year >= 2019)
                                {
                                    if (existsMergedSchool)
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            MessageBox.Show(Application.Current.MainWindow, "该地区存在合并填报的学校，无法导入！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }));
                                        return;
                                    }
                                }
                                  
                                // Unlike the first-import path, this check applies to every year
                                // from 2016, not only from 2018, whenever the classification
                                // overload ran.
                                if (CodeInfo == null || CodeInfo.Year != year.ToString() || CodeInfo.SchoolCount != schoolCount)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        MessageBox.Show(Application.Current.MainWindow, "不是完整代码包，请接收完整代码包！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }));
                                    return;
                                }
                            }
                            else
                            {
                                // Regions and schools only, into the scratch tables.
                                importResult = ImportPackageData(zipPackagePath, importRegionDatatableName, importSchoolDatatableName, targetDatabase);
                            }

                            // Stopping here leaves the scratch tables filled and the live tables
                            // unchanged; the next run drops them first.
                            if (this.CancellationPending || !importResult)
                                return;


                            if (!string.IsNullOrEmpty(time))
                            {
                                // result starts as Yes; Dispatcher.Invoke is synchronous, so
                                // result holds the user's answer when the next check reads it.
                                var result = MessageBoxResult.Yes;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    result = MessageBox.Show(Application.Current.MainWindow, string.Format("导入代码版本的最后修订时间为：\n{0}！是否继续", time), "提示",
                                        MessageBoxButton.YesNo);
                                }));

                                if (result != MessageBoxResult.Yes)
                                    return;
                            }

                            #region 导入代码的合法性检查
                            // The package check runs after the scratch import; when it fails the
                            // run ends with the live tables unchanged.
                            if (!CheckPackageHelper.CheckPackage(zipPackagePath))
                            {
                                return;
                            }

                            // A school account may only update when the package contains its own
                            // unit with the same DQDM as the stored record.
                            if (accountType == (int)UnitTypes.UNITTYPE_SCHOOL)
                            {
                                IDALSchool dalSchool = DALResolver.Instance.Resolve<IDALSchool>();
                                // Looks the unit up in the scratch school table just filled from
                                // the package.
                                ModelSchoolInfo importSchool = dalSchool.Select(oldDWDM, false, targetDatabase, importSchoolDatatableName);
                                if (importSchool == null)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                            string.Format("导入的代码中没有单位【{0}】的信息", oldDWDM), "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }));

                                    return;
                                }

                                // oldSchool is the stored record already found in the live table
                                // during the version check, using the same code and table.
                                ModelSchoolInfo oldSchool = dalSchool.Select(oldDWDM, false, targetDatabase, schoolInfo);
                                if (oldSchool.DQDM != importSchool.DQDM)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                            string.Format("导入的代码单位【{0}】的地区代码与账套单位的地区代码不同，无法更新", oldDWDM), "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }));

                                    return;
                                }
                            }

                            // The same post-processing as the first import, applied to the scratch
                            // tables so the comparison below sees them in their final form.
                            dalCode.CreateRegionFeiTongJi(dqdm, targetDatabase, importRegionDatatableName);
                            dalCode.DeleteRegionHasAny(targetDatabase, importSchoolDatatableName, importRegionDatatableName);
                            #endregion

                            #region 对比代码
                            ShowProcessMsg("创建地区临时表数据");
                            // Comparison steps run in order: regions, then schools, then
                            // per-school differences, each followed by a cancellation check.
                            dalCode.CreateRegionOriginalNotHave(compareRegionOriginalHave,
                                regionInfo, importRegionDatatableName, targetDatabase);

                            if (CancellationPending)
                                return;

                            ShowProcessMsg("创建学校临时表数据");
                            dalCode.CreateSchoolOriginalNotHave(compareSchoolOriginalHave, 
                                schoolInfo, importSchoolDatatableName, targetDatabase);

                            if (CancellationPending)
                                return;

                            //比较学校变动内容
                            dalCode.CreateSchoolDifferent(compareSchoolDifference, schoolInfo, importSchoolDatatableName,
                                targetDatabase);

                            if (CancellationPending)
                                return;

                            //创建中心校数据
                            ShowProcessMsg("创建中心校数据");
                            // Builds the child-list tables from both the live and scratch school
                            // tables; ManageCode reads them page by page.
                            dalCode.CreateSchoolZXX(targetDatabase, schoolInfo, schoolzxxTableName);
                            if (CancellationPending)
                                return;
                            dalCode.CreateSchoolZXX(targetDatabase, importSchoolDatatableName, schoolImportzxxTableName);
                            if (CancellationPending)
                                return;

                            #endregion
                            #endregion
                        }



                        {
                            // The dialog runs on the UI thread; Invoke blocks the worker until it
                            // closes, and ContinueWork is read inside the same delegate.
                            bool continueImportCode = false;
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                CodeChangedDialog dialog = new CodeChangedDialog();
                                dialog.Owner = Application.Current.MainWindow;
                                dialog.Load(targetDatabase, compareSchoolOriginalHave, compareSchoolDifference);
                                dialog.ShowDialog();
                                continueImportCode = dialog.ContinueWork;
                                // The dialog's table references are cleared after use so it keeps
                                // no hold on the loaded rows.
                                dialog.deleteTable = null;
                                dialog.compareDifferentTable = null;
                                dialog.newDifferentTable = null;
                            }));

                            if (bResult) return;

                            // Declining leaves the scratch tables in place and the live tables
                            // unchanged; the next run drops them.
                            if (!continueImportCode)
                                return;

                            ShowProcessMsg("处理账套数据");

                            string targetAccountName = dwmc;
                            string targetDQDM = dqdm;

                            // "00" becomes an empty DQDM filter for the DAL calls below; any other
                            // dqdm, for example "1101", is passed unchanged.
                            if (targetDQDM == "00")
                                targetDQDM = string.Empty;
                            // targetDatabaseName and targetDatabase carry the same value here;
                            // both are passed along to the DAL.
                            string targetDatabaseName = targetDatabase;
                            //检查账套
                            {
                                ShowProcessMsg("处理账套【{0}】开始", new object[] { targetAccountName });
                                ShowProcessMsg("处理账套【{0}】删除的地区代码", new object[] { targetAccountName });

                                #region 地区检查
                                // Handles deleted region codes first, then deleted school codes,
                                // before the per-school differences are processed.
                                dalCode.DeleteRegionData_DataState_VaildTip(
                                    targetDQDM, targetDatabaseName, targetDatabase, compareRegionOriginalHave);
                                if (CancellationPending)
                                    return;

                                ShowProcessMsg("处理账套【{0}】删除的学校代码", new object[] { targetAccountName });
                                dalCode.DeleteSchoolData_DataState_VaildTip(targetDQDM, targetDatabaseName, targetDatabase
                                    , compareSchoolOriginalHave);
                                if (CancellationPending)
                                    return;

                                //学校检查
                                ShowProcessMsg("处理账套【{0}】版本不一致学校准备", new object[] { targetAccountName });

                                // On SQL Server the per-school differences are processed in the
                                // database by a stored procedure; other databases go through
                                // ManageCode in pages.
                                if (DataBaseHelper.Manager.DataBaseOption == DataBaseOptions.SQLServer)
                                {
                                    ShowProcessMsg("处理账套【{0}】版本不一致学校,请耐心等待...", new object[] { targetAccountName });
                                    dalCode.Createschooldifferent_proc(targetDatabase);
                                    // Single quotes in the DQDM are doubled before it is placed in
                                    // the EXEC text: a value a'b becomes 'a''b'.
                                    DataBaseHelper.ExecuteNonQuery(string.Format("EXEC {0}.dbo.schooldifferent_proc '{1}'", targetDatabase, (targetDQDM ?? string.Empty).Replace("'", "''")));
                                }
                                else
                                {

                                    Stopwatch sw = new Stopwatch();
                                    sw.Start();

                                    Trace.WriteLine(string.Format("开始处理版本不一致学校......"));
                                    // Page size in rows of the difference table that each
                                    // ManageCode call fetches.
                                    int _iRecordPageCount = 10000; // 每次统计多少条记录
                                    int k = 0;
                                    // Total number of difference rows for targetDQDM, which
                                    // decides how many pages are fetched.
                                    int _iTotalCnt = dalCode.CountSchooldifferent(targetDatabase, compareSchoolDifference, targetDQDM);

                                    // For 25000 rows, k runs 0 and 1 for offsets 0 and 10000 with
                                    // 10000 rows each, then the remainder call fetches 5000 from
                                    // 20000. For exactly 20000, only the two full pages run.
                                    if (_iTotalCnt >= _iRecordPageCount)
                                    {
                                        for (; k < _iTotalCnt / _iRecordPageCount; k++)
                                        {
                                            ManageCode(
                                               targetAccountName, targetDatabaseName, targetDatabase,
                                                targetDQDM, _iRecordPageCount * k, _iRecordPageCount);
                                        }
                                        // Only a partial last page needs this extra call; k
                                        // already equals the number of full pages.
                                        if (_iTotalCnt % _iRecordPageCount != 0)
                                        {
                                            ManageCode(
                                                targetAccountName, targetDatabaseName, targetDatabase,
                                                targetDQDM, k * _iRecordPageCount, _iTotalCnt % _iRecordPageCount);
                                        }
                                    }
                                    else
                                    {
                                        // Totals under one page use a single call: 7000 rows gives
                                        // ManageCode(0, 7000), and 0 rows gives ManageCode(0, 0),
                                        // which only reports that no school differs.
                                        ManageCode(
                                            targetAccountName, targetDatabaseName, targetDatabase,
                                            targetDQDM, 0, _iTotalCnt % _iRecordPageCount);
                                    }
                                    sw.Stop();

                                    // Integer division: 125000 ms is logged as 2 minutes (125
                                    // seconds).
                                    log.Info("处理版本不一致学校耗时：" + sw.ElapsedMilliseconds / 60000 + " 分钟 (" + sw.ElapsedMilliseconds / 1000 + "秒)");
                                }
                                ShowProcessMsg("处理账套【{0}】被合并学校数据", new object[] { targetAccountName });
                                // The merged-school step is given the scratch school table.
                                dalCode.DeleteZXXLB2SchoolData_DataState_VaildTip(targetDQDM, targetDatabaseName, targetDatabase,importSchoolDatatableName);
                                if (CancellationPending)
                                    return;
                                #endregion

                            }


                            #region 复制代码
                            // Drops the live tables and the comparison tables so the scratch
                            // tables can take the live names.
                            string[] forDropTableNames = new string[] {
                                regionInfo,
                                compareRegionOriginalHave,
                                regionClassInfo,
                                compareRegionClassOriginalHave,
                                schoolClassInfo,
                                compareSchoolClassOriginalHave,
                                schoolInfo,
                                compareSchoolOriginalHave,
                                compareSchoolDifference,
                                schoolzxxTableName,
                                schoolImportzxxTableName
                            };

                            foreach (var item in forDropTableNames)
                            {
                                dalController.DropDatatable(targetDatabase, item);
                            }

                            // The renames must follow the drops, because the live names have to be
                            // free first.
                            dalController.RenameDatatable(targetDatabase, importRegionDatatableName, regionInfo);
                            dalController.RenameDatatable(targetDatabase, importSchoolDatatableName, schoolInfo);

                            // Classification scratch tables are renamed only for year 2017 or
                            // later and only without AccountSchoolInfo.
                            if (year >= 2017 && UserContext.Instance.AccountSchoolInfo == null)
                            {
                                dalController.RenameDatatable(targetDatabase, importRegionClassDatatableName, regionClassInfo);
                                dalController.RenameDatatable(targetDatabase, importSchoolClassDatatableName, schoolClassInfo);
                            }

                            // The package is backed up once its codes have replaced the live ones.
                            CopyCodePackage(zipPackagePath);
                            // On this path e.Result is 1 whether or not the backup above
                            // succeeded.
                            e.Result = 1;

                            //更新 appvar.rootdwdm 的值
                            appVarModel.Value = dwdm;
                            // rootdwdm is rewritten with dwdm; since the earlier match ignored
                            // case, this can only change its letter case.
                            dalCode.AppVarAddOrUpdate(appVarModel, null, targetDatabase);
                            //立即同步代码
                            try
                            {
                                // The sync runs after the swap; a failure is only logged, and the
                                // imported codes stay in place.
                                var jTableDal = DALResolver.Instance.Resolve<IDALJTable>();
                                jTableDal.SyncData();
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex.Message, ex);
                            }



                            ShowProcessMsg("代码更新完毕");
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception on either path ends here; whatever tables were changed before it
                // stay as they are.
                log.Error("代码更新出现错误", ex);
            }
        }

        /// <summary>
        /// 获取导入代码包的信息
        /// </summary>
        private CodeInfo CodeInfo { get; set; }

        /// <summary>
        /// Reads regions and schools from the package into the given tables. The counters start at
        /// the values passed in and count only this call's writes for its progress messages.
        /// Returns false on a write error, a declined question or an exception; nested zip entries
        /// are extracted to the temp folder and read by a recursive call.
        /// </summary>
        private bool ImportPackageData(string zipPackagePath, string importRegionDatatableName,
            string importSchoolDatatableName, string databaseName
            , int schoolCount = 0, int regionCount = 0)
        {
            #region 导入代码

            // Archive password set on ZipInputStream; nested packages are opened with the same
            // value because they go through this same method.
            string password = "123456"; //密码

            // Pending lists are local, so each recursive call keeps and flushes its own; only the
            // code sets are shared.
            List<ModelRegionInfo> CacheRegions = new List<ModelRegionInfo>();
            List<ModelSchoolInfo> CacheSchools = new List<ModelSchoolInfo>();
            // Remembers the current entry so the error message and log name the file being read
            // when an exception occurs.
            string CurrentZipEntry = string.Empty;

         

            try
            {
                string tempPath = Path.GetTempPath();

                using (CodeImportHelper codeImportHelper = new CodeImportHelper(databaseName, year))
                using (var fs = new FileStream(zipPackagePath, FileMode.Open, FileAccess.Read))
                using (ZipInputStream s = new ZipInputStream(fs))
                {
                    s.Password = password;

                    var theEntry = s.GetNextEntry();
                    // The loop ends at the last entry or on cancellation; after a cancel the
                    // pending lists are still written below.
                    while (theEntry != null && !this.CancellationPending)
                    {
                        // Directory entries are skipped; only file entries are read.
                        if (theEntry.IsFile)
                        {
                            CurrentZipEntry = theEntry.Name;

                            if (theEntry.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                            {
                                // The nested package is written under the temp folder, keeping the
                                // entry's own subdirectory.
                                string directoryName = Path.Combine(tempPath, Path.GetDirectoryName(theEntry.Name));
                                string fileName = Path.GetFileName(theEntry.Name);

                                string newPath = Path.Combine(directoryName, fileName);
                                // Guard against entry paths that leave the temp folder:
                                // "../../x.zip" resolves outside it, so insideTempPath is false
                                // and the entry is neither written nor read.
                                bool insideTempPath = IsInsideFolder(tempPath, newPath);

                                if (insideTempPath && directoryName.Length > 0 && !Directory.Exists(directoryName))
                                {
                                    Directory.CreateDirectory(directoryName);
                                }

                                if (insideTempPath && fileName != String.Empty)
                                {
                                    // FileMode.Create overwrites a file left at the same path by
                                    // an earlier run.
                                    using (FileStream streamWriter = new FileStream(newPath, FileMode.Create, FileAccess.ReadWrite))
                                    {
                                        int size = 2048;
                                        byte[] data = new byte[size];

                                        while (true)
                                        {
                                            // Copies the current entry's decompressed bytes in
                                            // 2048-byte chunks until Read returns 0.
                                            size = s.Read(data, 0, data.Length);
                                            if (size > 0)
                                            {
                                                streamWriter.Write(data, 0, size);
                                            }
                                            else
                                                break;
                                        }
                                    }

                                    // The nested call shares the code sets, time and isCurrentData
                                    // with this one, and writes its own batches to the same
                                    // tables.
                                    ImportPackageData(newPath, importRegionDatatableName, importSchoolDatatableName, databaseName, schoolCount, regionCount);
                                }
                            }
                            else if (theEntry.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                            {
                                // XML entries are buffered whole in memory before parsing.
                                using (MemoryStream streamWriter = new MemoryStream())
                                {
                                    int size = 2048;
                                    byte[] data = new byte[size];
                                    while (true)
                                    {
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            streamWriter.Write(data, 0, size);
                                        }
                                        else
                                            break;
                                    }
                                    // Rewinds so the reader parses from the first byte instead of
                                    // the end of the written data.
                                    streamWriter.Position = 0;
                                    // CodeXMLReader.path is set to the entry name before each
                                    // read.
                                    CodeXMLReader.path = theEntry.Name;
                                    // Tested before the school test, so a name ending in
                                    // "regioninfo.xml" is always read as regions.
                                    if (theEntry.Name.EndsWith("regioninfo.xml", StringComparison.OrdinalIgnoreCase))
                                    {
                                        List<ModelRegionInfo> regions = CodeXMLReader.ReadRegion(streamWriter);

                                        foreach (ModelRegionInfo region in regions)
                                        {
                                            // A code already queued or written earlier in the run
                                            // is skipped, so the first occurrence wins.
                                            if (!RegionDQDMCache.Contains(region.DQDM))
                                            {
                                                time = region.DQDM == dqdm ? region.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss") : time;

                                                CacheRegions.Add(region);

                                                RegionDQDMCache.Add(region.DQDM);
                                            }
                                        }

                                        // Writes once more than UpdateCount regions are pending;
                                        // on a failed write the method stops with false after the
                                        // message.
                                        if (CacheRegions.Count > UpdateCount)
                                        {
                                            if (codeImportHelper.InsertRegionToDatabase(CacheRegions, importRegionDatatableName))
                                            {
                                                regionCount += CacheRegions.Count;
                                                // regionCount fills the {0} placeholder.
                                                ShowProcessMsg("已导入{0}个地区代码", regionCount);
                                                CacheRegions.Clear();
                                            }
                                            else
                                            {
                                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                               {
                                                   System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "写入数据库出现错误", "提示",
                                               MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                               }));

                                                return false;
                                            }
                                        }

                                    }
                                    else if (theEntry.Name.IndexOf("schoolinfo", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        // Matches any entry name containing "schoolinfo" in any
                                        // case, for example "data/SchoolInfo_2.xml".
                                        List<ModelSchoolInfo> schools = CodeXMLReader.ReadSchool(streamWriter);

                                        foreach (ModelSchoolInfo school in schools)
                                        {
                                            // Deduplicated by XXDM, so two schools with the same
                                            // XXDM in different files are queued once.
                                            if (!SchoolDQDMCache.Contains(school.XXDM))
                                            {
                                                time = school.DQDM == dqdm ? school.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss") : time;

                                                // An empty XXJGXZLBM is stored as "00".
                                                if (string.IsNullOrEmpty(school.XXJGXZLBM))
                                                    school.XXJGXZLBM = "00";
                                                CacheSchools.Add(school);

                                                SchoolDQDMCache.Add(school.XXDM);
                                            }
                                        }

                                        // Same batch rule as regions; the school code set is kept
                                        // after a write.
                                        if (CacheSchools.Count > UpdateCount)
                                        {
                                            if (codeImportHelper.InsertSchoolToDatabase(CacheSchools, importSchoolDatatableName))
                                            {
                                                schoolCount += CacheSchools.Count;
                                                ShowProcessMsg("已导入{0}个学校代码", schoolCount);
                                                CacheSchools.Clear();
                                            }
                                            else
                                            {
                                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "写入数据库出现错误", "提示",
                                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                }));

                                                return false;
                                            }
                                        }

                                    }
                                    else if (isCurrentData && UserContext.Instance.AccountSchoolInfo == null)
                                    {
                                        // The flag turns false before the question, so it is asked
                                        // once per run even across nested packages.
                                        isCurrentData = false;
                                        // Answering No returns false; batches written earlier stay
                                        // in the target table.
                                        if (MessageBox.Show("当前代码包不是2021年合法代码包，是否继续导入？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                            return false;
                                    }
                                }
                            }
                        }

                        theEntry = s.GetNextEntry();
                    }

                    // Writes the regions still pending after the last entry, then the schools.
                    if (CacheRegions.Count > 0)
                    {
                        if (codeImportHelper.InsertRegionToDatabase(CacheRegions, importRegionDatatableName))
                        {
                            regionCount += CacheRegions.Count;
                            ShowProcessMsg("共导入{0}个地区代码", regionCount);
                            CacheRegions.Clear();
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                             {
                                 System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "写入数据库出现错误", "提示",
                             MessageBoxButton.OK, MessageBoxImage.Asterisk);
                             }));

                            return false;
                        }
                    }

                    if (CacheSchools.Count > 0)
                    {
                        if (codeImportHelper.InsertSchoolToDatabase(CacheSchools, importSchoolDatatableName))
                        {
                            schoolCount += CacheSchools.Count;
                            ShowProcessMsg("共导入{0}个学校代码", schoolCount);
                            CacheSchools.Clear();
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "写入数据库出现错误", "提示",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }));


                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the entry that was being read and shows the error; every exception ends the
                // method with false.
                log.Error(string.Format("包文件:{0}出现错误:{1}", CurrentZipEntry, ex.Message), ex);

                // Only the exception's message text is searched for "duplicate" to choose the more
                // specific message.
                if (ex.Message.IndexOf("duplicate", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, string.Format("读取到包文件:{0} \n\r但可能出现重复学校代码 \n\r错误：{1} ", CurrentZipEntry, ex.Message), "提示",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, string.Format("读取到包文件:{0} \n\r出现错误:{1}", CurrentZipEntry, ex.Message), "提示",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }));

                }
                return false;
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Same streaming as the other overload, also reading code info and classification entries,
        /// adding derived region codes and checking for merged schools. existsMergedSchool and
        /// schoolCount pass through ref, so nested packages add to the caller's values. Returns
        /// false on a write error, a merged school, a failed code-info check, a declined question
        /// or an exception.
        /// </summary>
        private bool ImportPackageData(string zipPackagePath, string importRegionDatatableName,
            string importSchoolDatatableName,
            string regionClassDataTableName, string schoolClassDataTableName, string databaseName,
            ref bool existsMergedSchool, ref int schoolCount, int regionCount = 0)
        {
            #region 导入代码

            string password = "123456"; //密码

            List<ModelRegionInfo> CacheRegions = new List<ModelRegionInfo>();
            List<ModelSchoolInfo> CacheSchools = new List<ModelSchoolInfo>();
            List<ClassificationInfo> CacheRegionClass = new List<ClassificationInfo>();
            List<ClassificationInfo> CacheSchoolClass = new List<ClassificationInfo>();

            string CurrentZipEntry = string.Empty;
            try
            {
                string tempPath = Path.GetTempPath();

                using (CodeImportHelper codeImportHelper = new CodeImportHelper(databaseName, year))
                {
                    using (var fs = new FileStream(zipPackagePath, FileMode.Open, FileAccess.Read))
                    using (ZipInputStream s = new ZipInputStream(fs))
                    {
                        s.Password = password;

                        ZipEntry theEntry;
                        // The loop ends at the last entry or on cancellation; after a cancel the
                        // pending lists are still written below.
                        while ((theEntry = s.GetNextEntry()) != null && !this.CancellationPending)
                        {
                            if (theEntry.IsFile)
                            {
                                CurrentZipEntry = theEntry.Name;

                                if (theEntry.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                                {                                
                                    string directoryName = Path.Combine(tempPath, Path.GetDirectoryName(theEntry.Name));
                                    string fileName = Path.GetFileName(theEntry.Name);

                                    string newPath = Path.Combine(directoryName, fileName);
                                    bool insideTempPath = IsInsideFolder(tempPath, newPath);

                                    if (insideTempPath && directoryName.Length > 0 && !Directory.Exists(directoryName))
                                    {
                                        Directory.CreateDirectory(directoryName);
                                    }

                                    if (insideTempPath && fileName != String.Empty)
                                    {
                                        using (FileStream streamWriter = new FileStream(newPath, FileMode.Create, FileAccess.ReadWrite))
                                        {
                                            int size = 2048;
                                            byte[] data = new byte[size];

                                            while (true)
                                            {
                                                size = s.Read(data, 0, data.Length);
                                                if (size > 0)
                                                {
                                                    streamWriter.Write(data, 0, size);
                                                }
                                                else
                                                    break;
                                            }
                                        }

                                        // existsMergedSchool and schoolCount pass by ref, so
                                        // counts and the flag from the nested package reach the
                                        // caller.
                                        ImportPackageData(newPath, importRegionDatatableName,
                                            importSchoolDatatableName,
                                            regionClassDataTableName, schoolClassDataTableName, databaseName,
                                            ref existsMergedSchool, ref schoolCount, regionCount);
                                    }
                                }
                                else if (theEntry.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                                {
                                    using (MemoryStream streamWriter = new MemoryStream())
                                    {
                                        int size = 2048;
                                        byte[] data = new byte[size];

                                        while (true)
                                        {
                                            size = s.Read(data, 0, data.Length);
                                            if (size > 0)
                                            {
                                                streamWriter.Write(data, 0, size);
                                            }
                                            else
                                                break;
                                        }

                                        streamWriter.Position = 0;

                                        CodeXMLReader.path = theEntry.Name;

                                        // Region entries are tested first, then school, code info
                                        // and the two classification kinds.
                                        if (theEntry.Name.EndsWith("regioninfo.xml", StringComparison.OrdinalIgnoreCase))
                                        {
                                            List<ModelRegionInfo> regions = CodeXMLReader.ReadRegion(streamWriter);                               

                                            foreach (ModelRegionInfo region in regions)
                                            {
                                                if (!RegionDQDMCache.Contains(region.DQDM))
                                                {
                                                    time = region.DQDM == dqdm ? region.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss") : time;

                                                    CacheRegions.Add(region);
                                                    RegionDQDMCache.Add(region.DQDM);

                                                    //统计地区变成9位代码时再自动添加虚拟统计地区
                                                    if (region.DQDM.Length == 9 && "000" == region.DQDM.Substring(region.DQDM.Length - 3, 3))
                                                    {
                                                        // For a 9-character DQDM ending in "000", two extra
                                                        // codes are derived from its first six characters.
                                                        // "123456000" gives "12345699A" and "12345699B",
                                                        // each added once at level 3 with the same
                                                        // UpdateTime.
                                                        string jbDQDM = region.DQDM.Substring(0, 6) + "99A";
                                                        string ftjDQDM = region.DQDM.Substring(0, 6) + "99B";

                                                        if (!RegionDQDMCache.Contains(jbDQDM))
                                                        {
                                                            CacheRegions.Add(new ModelRegionInfo()
                                                            {
                                                                DQDM = jbDQDM,
                                                                DQMC = region.DQMC + "基补统计数据",
                                                                levelNum = 3,
                                                                UpdateTime = region.UpdateTime
                                                            });
                                                            RegionDQDMCache.Add(jbDQDM);
                                                        }

                                                        if (!RegionDQDMCache.Contains(ftjDQDM))
                                                        {
                                                            CacheRegions.Add(new ModelRegionInfo()
                                                            {
                                                                DQDM = ftjDQDM,
                                                                DQMC = region.DQMC + "非同级统计数据",
                                                                levelNum = 3,
                                                                UpdateTime = region.UpdateTime
                                                            });
                                                            RegionDQDMCache.Add(ftjDQDM);
                                                        }

                                                        string j5DQDM = region.DQDM.Substring(0, 6) + "99C";

                                                        // A third code is derived only when the DQDM also
                                                        // ends in seven zeros: "120000000" gives
                                                        // "12000099C", while "123456000" gets none.
                                                        if (region.DQDM.EndsWith("0000000") && !RegionDQDMCache.Contains(j5DQDM))
                                                        {
                                                            CacheRegions.Add(new ModelRegionInfo()
                                                            {
                                                                DQDM = j5DQDM,
                                                                DQMC = region.DQMC + "J5统计数据",
                                                                levelNum = 3,
                                                                UpdateTime = region.UpdateTime
                                                            });
                                                            RegionDQDMCache.Add(j5DQDM);
                                                        }
                                                    }
                                                }
                                            }

                                            // Same batch threshold as the other overload; the
                                            // derived regions count toward it.
                                            if (CacheRegions.Count > UpdateCount)
                                            {
                                                if (codeImportHelper.InsertRegionToDatabase(CacheRegions, importRegionDatatableName))
                                                {
                                                    // After each region write, DeleteDuplicateRegion
                                                    // runs on the table and the region set is cleared,
                                                    // so a code from an earlier batch can be queued
                                                    // again.
                                                    codeImportHelper.DeleteDuplicateRegion(importRegionDatatableName);

                                                    regionCount += CacheRegions.Count;

                                                    ShowProcessMsg("已导入{0}个地区代码", regionCount);

                                                    CacheRegions.Clear();
                                                    RegionDQDMCache.Clear();
                                                }
                                                else
                                                {
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "写入数据库出现错误", "提示",
                                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    }));

                                                    return false;
                                                }
                                            }

                                        }
                                        else if (theEntry.Name.IndexOf("schoolinfo", StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            // Deduplicated by XXDM against the set kept for the
                                            // whole run.
                                            List<ModelSchoolInfo> schools = CodeXMLReader.ReadSchool(streamWriter);

                                            foreach (ModelSchoolInfo school in schools)
                                            {
                                                if (!SchoolDQDMCache.Contains(school.XXDM))
                                                {
                                                    time = school.DQDM == dqdm ? school.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss") : time;

                                                    if (string.IsNullOrEmpty(school.XXJGXZLBM))
                                                        school.XXJGXZLBM = "00";

                                                    CacheSchools.Add(school);
                                                    SchoolDQDMCache.Add(school.XXDM);
                                                }
                                            }

                                            // Checks the schools still pending, after this entry's
                                            // schools are added; a hit sets the flag and ends the
                                            // import, and DoWork reports it from 2019.
                                            if (CheckPackageHelper.ExistsMergedSchools(CacheSchools,year))
                                            {
                                                existsMergedSchool = true;
                                                return false;
                                            }

                                            if (CacheSchools.Count > UpdateCount)
                                            {
                                                if (codeImportHelper.InsertSchoolToDatabase(CacheSchools, importSchoolDatatableName))
                                                {
                                                    schoolCount += CacheSchools.Count;
                                                    ShowProcessMsg("已导入{0}个学校代码", schoolCount);
                                                    // The school cache stays: it keeps a code that an
                                                    // earlier batch wrote from being counted again.
                                                    CacheSchools.Clear();
                                                }
                                                else
                                                {
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "写入数据库出现错误", "提示",
                                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    }));

                                                    return false;
                                                }
                                            }

                                        }
                                        else if (theEntry.Name.IndexOf("codeinfo", StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            // The entry is read as text and deserialized into
                                            // CodeInfo for the completeness checks.
                                            System.IO.StreamReader sr = new System.IO.StreamReader(streamWriter);
                                            string str = sr.ReadToEnd();

                                            CodeInfo = XmlSerializerHelper.XmlToObject<CodeInfo>(str);
                                        }
                                        else if (theEntry.Name.IndexOf("regionclassificationinfo", StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            // Region classification records are deduplicated by
                                            // DQDM.
                                            List<ClassificationInfo> classInfos = CodeXMLReader.ReadClassInfo(streamWriter, Beldevo.Year_2021_Rep.JTableLibUnity.TypeModel.Region);

                                            foreach (ClassificationInfo classInfo in classInfos)
                                            {
                                                if (!RegionClassDQDMCache.Contains(classInfo.DQDM))
                                                {
                                                    CacheRegionClass.Add(classInfo);
                                                    RegionClassDQDMCache.Add(classInfo.DQDM);
                                                }
                                            }

                                            // The && short-circuits: the insert is attempted only
                                            // while more than UpdateCount regions are pending;
                                            // otherwise the records wait for the final write.
                                            if (CacheRegions.Count > UpdateCount &&
                                                codeImportHelper.InsertClassInfoToDataBase(CacheRegionClass, regionClassDataTableName))
                                            {
                                                CacheRegionClass.Clear();
                                                RegionClassDQDMCache.Clear();
                                            }
                                        }
                                        else if (theEntry.Name.IndexOf("schoolclassificationinfo", StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            // School classification records are deduplicated by
                                            // DQDM under the same rule.
                                            List<ClassificationInfo> classInfos = CodeXMLReader.ReadClassInfo(streamWriter, Beldevo.Year_2021_Rep.JTableLibUnity.TypeModel.School);

                                            foreach (ClassificationInfo classInfo in classInfos)
                                            {
                                                if (!SchoolClassDQDMCache.Contains(classInfo.DQDM))
                                                {
                                                    CacheSchoolClass.Add(classInfo);
                                                    SchoolClassDQDMCache.Add(classInfo.DQDM);
                                                }
                                            }

                                            if (CacheRegions.Count > UpdateCount &&
                                                codeImportHelper.InsertClassInfoToDataBase(CacheSchoolClass, schoolClassDataTableName))
                                            {
                                                CacheSchoolClass.Clear();
                                                SchoolClassDQDMCache.Clear();
                                            }
                                        }
                                        else if (isCurrentData && UserContext.Instance.AccountSchoolInfo == null)
                                        {
                                            isCurrentData = false;
                                            if (MessageBox.Show("当前代码包不是2021年合法代码包，是否继续导入？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                                return false;
                                        }
                                    }
                                }
                            }

                        }

                        //插入剩余数据
                        if (CacheRegions.Count > 0)
                        {
                            // Final writes run in order: regions (followed by the duplicate
                            // cleanup), schools, school classifications, region classifications.
                            if (codeImportHelper.InsertRegionToDatabase(CacheRegions, importRegionDatatableName))
                            {
                                codeImportHelper.DeleteDuplicateRegion(importRegionDatatableName);

                                regionCount += CacheRegions.Count;

                                ShowProcessMsg("共导入{0}个地区代码", regionCount);

                                CacheRegions.Clear();
                                RegionDQDMCache.Clear();
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBox.Show(Application.Current.MainWindow, "写入数据库出现错误", "提示",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }));

                                return false;
                            }
                        }

                        if (CacheSchools.Count > 0)
                        {
                            if (codeImportHelper.InsertSchoolToDatabase(CacheSchools, importSchoolDatatableName))
                            {
                                schoolCount += CacheSchools.Count;

                                ShowProcessMsg("共导入{0}个学校代码", schoolCount);

                                CacheSchools.Clear();
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "写入数据库出现错误", "提示"
                                , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }));

                                return false;
                            }
                        }

                        // Classification lists are written last; the lists and their sets are
                        // cleared only when the insert succeeds.
                        if (CacheSchoolClass.Count > 0)
                        {
                            if (codeImportHelper.InsertClassInfoToDataBase(CacheSchoolClass, schoolClassDataTableName))
                            {
                                CacheSchoolClass.Clear();
                                SchoolClassDQDMCache.Clear();
                            }
                        }

                        if (CacheRegionClass.Count > 0)
                        {
                            if (codeImportHelper.InsertClassInfoToDataBase(CacheRegionClass, regionClassDataTableName))
                            {
                                CacheRegionClass.Clear();
                                RegionClassDQDMCache.Clear();
                            }
                        }
                    }

                    // From 2018, unless dqdm is "00", code info must match this helper's
                    // InsertSchoolCount; a mismatch returns false without a message here.
                    if (year >= 2018 && dqdm != "00")
                    {
                        // Example: year 2021, CodeInfo.Year "2021", SchoolCount 500 and
                        // InsertSchoolCount 499 makes the method return false.
                        if (CodeInfo == null || CodeInfo.Year != year.ToString() || CodeInfo.SchoolCount != codeImportHelper.InsertSchoolCount)
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("包文件:{0}出现错误:{1}", CurrentZipEntry, ex.Message), ex);

                // Same error reporting as the other overload, picked by whether the message
                // contains "duplicate".
                if (ex.Message.IndexOf("duplicate", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                     {
                         MessageBox.Show(Application.Current.MainWindow, string.Format("读取到包文件:{0} \n\r但可能出现重复学校代码 \n\r错误：{1} ", CurrentZipEntry, ex.Message), "提示",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                     }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                      {
                          MessageBox.Show(Application.Current.MainWindow, string.Format("读取到包文件:{0} \n\r出现错误:{1}", CurrentZipEntry, ex.Message), "提示",
                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                      }));

                }
                return false;
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Returns the command strings for one school whose stored and imported records differ. The
        /// first matching rule among the XXLBDM, ZXXLB and ZXXXXDM rules returns delete commands at
        /// once; otherwise update commands are returned when a listed field or the child list
        /// changed, and an empty list when none did.
        /// </summary>
        private List<string> CompareToChangeData(IDALCode codeDAL, ModelSchoolInfo orginalSchool, ModelSchoolInfo importSchool,
            DataTable schoolzxxTable, DataTable schoolimportzxxTable, string targetDatabaseName)
        {
            List<string> result = new List<string>();

            // An XXLBDM change involving any of these three values is handled like a change of
            // flag.
            short[] TVUniversitySchool = { 412, 414, 415 };

            #region 编辑代码修改XXLBDM及ZXXLB影响
            //编辑代码修改XXLBDM影响 
            if (orginalSchool.XXLBDM != importSchool.XXLBDM)
            {
                //学校类型在电大与非电大间进行修改 或
                //学校类型修改为其他级别学校 或
                //从其他级别修改为小学
                short originalFlag = orginalSchool.XXLBDM.ToString().StartsWith("1") ? (short)1 : (short)2;
                // The flag is 1 when XXLBDM's decimal text starts with "1", else 2: a change from
                // 211 to 111 moves from 2 to 1 and returns delete commands.
                short importFlag = importSchool.XXLBDM.ToString().StartsWith("1") ? (short)1 : (short)2;

                if (originalFlag != importFlag || TVUniversitySchool.Contains(orginalSchool.XXLBDM) || TVUniversitySchool.Contains(importSchool.XXLBDM))
                {
                    // The delete commands are returned alone; none of the later rules is checked.
                    result.AddRange(codeDAL.DeleteSchoolData_DataState_VaildTip(orginalSchool.XXDM, targetDatabaseName));
                    return result;
                }
            }

            //编辑代码修改ZXXLB影响 
            //将学校类型 由非中心校修改为中心校
            if (orginalSchool.ZXXLB == 0 || orginalSchool.ZXXLB == 1)
            {
                // A move of ZXXLB from 0 or 1 to 2 also returns delete commands.
                if (importSchool.ZXXLB == 2)
                {
                    result.AddRange(codeDAL.DeleteSchoolData_DataState_VaildTip(orginalSchool.XXDM, targetDatabaseName));
                    return result;
                }
            }


            //对中心校下属校的修改。只允许做小的改变，比如XXMC等，而且检查其他业务表内的中心校内容是否相同：
            //原中心校的下属学校发生改变，原学校与新学校的中心校不同，处理为删除
            if (!string.IsNullOrEmpty(orginalSchool.ZXXXXDM) && orginalSchool.ZXXXXDM != importSchool.ZXXXXDM)
            {
                // A school whose non-empty ZXXXXDM changes gets delete commands; the comparison is
                // case-sensitive.
                result.AddRange(codeDAL.DeleteSchoolData_DataState_VaildTip(orginalSchool.XXDM, targetDatabaseName));
                return result;
            }

            // Stays true when the school has no ZXXXXDM, so the child list plays no part in the
            // update check.
            bool checkSchoolZXXitem = true;
            //原中心校的下属学校列表发生改变，处理为删除
            if (!string.IsNullOrEmpty(orginalSchool.ZXXXXDM) && orginalSchool.ZXXXXDM == importSchool.ZXXXXDM)
            {
                #region 报表_学校
                // The rows of both child-list tables are selected by the stored school's XXDM.
                DataRow[] schoolzxxRows = schoolzxxTable.Select(string.Format("XXDM='{0}'", orginalSchool.XXDM));
                DataRow[] schoolimportzxxRows = schoolimportzxxTable.Select(string.Format("XXDM='{0}'", orginalSchool.XXDM));
                // Both tables must have rows for the school, with the same row count; otherwise
                // the child list counts as changed.
                if (schoolzxxRows != null && schoolimportzxxRows != null && schoolzxxRows.Length > 0 && schoolimportzxxRows.Length > 0 && schoolzxxRows.Length == schoolimportzxxRows.Length)
                {
                    // Child codes are split on both the ASCII and the full-width comma, so "A,B"
                    // and "b，a" both yield two codes and compare as unchanged.
                    string[] schoolzxxs = schoolzxxRows[0].Get<string>("ChildXXDM").Split(new char[] { ',', '，' });
                    string[] schoolimportzxxs = schoolimportzxxRows[0].Get<string>("ChildXXDM").Split(new char[] { ',', '，' });
                    if (schoolzxxs.Length == schoolimportzxxs.Length)
                    {
                        // The lists of equal length are unchanged only when every old child code
                        // appears in the new list (ignoring case).
                        checkSchoolZXXitem = Array.TrueForAll(schoolzxxs, itor => { return schoolimportzxxs.Contains(itor, StringComparer.OrdinalIgnoreCase); });
                    }
                    else
                        checkSchoolZXXitem = false;
                }
                else
                    checkSchoolZXXitem = false;
                #endregion
            }

            // Only these fields trigger update commands; a change in XXMC or Tel alone returns an
            // empty list.
            if (orginalSchool.CXFLDM != importSchool.CXFLDM
                || orginalSchool.LSGXDM != importSchool.LSGXDM
                || orginalSchool.DQDM != importSchool.DQDM
                || orginalSchool.DQDMAll != importSchool.DQDMAll
                || orginalSchool.JGS != importSchool.JGS
                || orginalSchool.XXLBDM != importSchool.XXLBDM
                || !checkSchoolZXXitem
                || orginalSchool.Ver != importSchool.Ver
                )
            {
                // The update commands take the imported values of the school's code, region and
                // classification fields.
                result.AddRange(codeDAL.UpdateSchoolData_DataState_VaildTip(importSchool.XXDM, importSchool.DQDMAll, importSchool.LSGXDM, importSchool.XXLBDM, importSchool.CXFLDM, targetDatabaseName));
            }

            #endregion

            return result;
        }

        /// <summary>
        /// Tells whether path resolves inside baseFolder. The trailing separator keeps a sibling
        /// folder from matching: with base "C:\Temp", "C:\Temp2\x.zip" does not start with
        /// "C:\Temp\" and returns false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // The compare ignores case, so "c:\temp\" and "C:\Temp\" are the same folder.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #region 显示过程
        /// <summary>
        /// Sends a progress message; with no arguments the format is sent as is, so braces in such
        /// a message stay literal.
        /// </summary>
        private void ShowProcessMsg(string msgformat, params object[] args)
        {
            if (args != null && args.Length > 0)
            {
                msgformat = string.Format(msgformat, args);
            }
            // Percent is always 0; the text travels as UserState for the ProgressChanged handler.
            this.ReportProgress(0, msgformat);
        }

        //备份导入的代码包到指定文件夹里
        private bool CopyCodePackage(string codePackagePath)
        {
            try
            {
                // The backup folder comes from UserContext; any exception below is logged and
                // makes the method return false.
                string codeFolder = UserContext.Instance.CodePackageFolder;

                // Deletes every file at the top of the folder so only the newest package is kept;
                // if the copy then fails, the folder is left empty.
                string[] existFile = Directory.GetFiles(codeFolder);
                if (existFile != null && existFile.Length > 0)
                {
                    foreach (var item in existFile)
                    {
                        File.Delete(item);
                    }
                }

                string fileName = Path.GetFileName(codePackagePath);

                // Overwrite is true, so a file of the same name is replaced.
                File.Copy(codePackagePath, Path.Combine(codeFolder, fileName), true);

                return true;
            }
            catch (Exception ex)
            {
                log.Error("拷贝代码包到备份点出现错误", ex);
                return false;
            }
        }
        #endregion
        
		/// <summary>
		/// Processes one page of the school difference table: it rebuilds the stored and imported
		/// records from each row, asks CompareToChangeData for commands and runs them in
		/// transactions of about 500. On a failed transaction it shows a message and stops; batches
		/// already run stay, and a cancel drops commands not yet run.
		/// </summary>
		private void ManageCode(
            string targetAccountName, string targetDatabaseName, string targetDatabase,
            string targetDQDM, int start, int limit)
        {
            IDALCode codeDAL = DALResolver.Instance.Resolve<IDALCode>();

            // Fetches limit rows starting at row start; DoWork's paging decides both values.
            DataTable schoolDiffTable = codeDAL.GetCodeUpdateCompareDifferent(targetDatabase, compareSchoolDifference, targetDQDM,
                                    start, limit);

            if (CancellationPending)
                return;

            // Both child-list tables are fetched whole for targetDQDM on every page.
            DataTable schoolzxxTable = codeDAL.GetCodeUpdateSchoolZXX(targetDatabase, schoolzxxTableName, targetDQDM);

            if (CancellationPending)
                return;

            DataTable schoolimportzxxTable = codeDAL.GetCodeUpdateSchoolZXX(targetDatabase, schoolImportzxxTableName, targetDQDM);
            if (CancellationPending)
                return;
            // With no rows only a message is sent, as happens for DoWork's zero-row call.
            if (schoolDiffTable.Rows.Count > 0)
            {
                //中途提交
                List<string> sqlCommandList = new List<string>();

                for (int i = 0; i < schoolDiffTable.Rows.Count; i++)
                {
                    DataRow orginalRow = schoolDiffTable.Rows[i];
                    // Each row carries the stored record in o_ columns and the imported record in
                    // i_ columns.
                    ModelSchoolInfo oldSchool = new ModelSchoolInfo()
                    {
                        CXFLDM = orginalRow.Get<short>("o_CXFLDM"),
                        DQDM = orginalRow.Get<string>("o_DQDM"),
                        DQDMAll = orginalRow.Get<string>("o_DQDMAll"),
                        GXSXDM = orginalRow.Get<sbyte>("o_GXSXDM"),
                        JGS = orginalRow.Get<short>("o_JGS"),
                        JGSSYTJ = orginalRow.Get<short>("o_JGSSYTJ"),
                        LSGXDM = orginalRow.Get<short>("o_LSGXDM"),
                        SFZDY = orginalRow.Get<sbyte>("o_SFZDY"),
                        SYQK = orginalRow.Get<sbyte>("o_SYQK"),
                        Tel = orginalRow.Get<string>("o_Tel"),
                        Updater = orginalRow.Get<string>("o_Updater"),
                        UpdateTime = orginalRow.Get<DateTime>("o_UpdateTime"),
                        Ver = orginalRow.Get<long>("o_Ver"),
                        XXDM = orginalRow.Get<string>("o_XXDM"),
                        XXLBDM = orginalRow.Get<short>("o_XXLBDM"),
                        XXLBDMSFKXG = orginalRow.Get<sbyte>("o_XXLBDMSFKXG"),
                        XXMC = orginalRow.Get<string>("o_XXMC"),
                        XXMCSZM = orginalRow.Get<string>("o_XXMCSZM"),
                        ZXXLB = orginalRow.Get<short>("o_ZXXLB"),
                        ZXXXXDM = orginalRow.Get<string>("o_ZXXXXDM")
                    };

                    ModelSchoolInfo importSchool = new ModelSchoolInfo()
                    {
                        CXFLDM = orginalRow.Get<short>("i_CXFLDM"),
                        DQDM = orginalRow.Get<string>("i_DQDM"),
                        DQDMAll = orginalRow.Get<string>("i_DQDMAll"),
                        GXSXDM = orginalRow.Get<sbyte>("i_GXSXDM"),
                        JGS = orginalRow.Get<short>("i_JGS"),
                        JGSSYTJ = orginalRow.Get<short>("i_JGSSYTJ"),
                        LSGXDM = orginalRow.Get<short>("i_LSGXDM"),
                        SFZDY = orginalRow.Get<sbyte>("i_SFZDY"),
                        SYQK = orginalRow.Get<sbyte>("i_SYQK"),
                        Tel = orginalRow.Get<string>("i_Tel"),
                        Updater = orginalRow.Get<string>("i_Updater"),
                        UpdateTime = orginalRow.Get<DateTime>("i_UpdateTime"),
                        Ver = orginalRow.Get<long>("i_Ver"),
                        XXDM = orginalRow.Get<string>("i_XXDM"),
                        XXLBDM = orginalRow.Get<short>("i_XXLBDM"),
                        XXLBDMSFKXG = orginalRow.Get<sbyte>("i_XXLBDMSFKXG"),
                        XXMC = orginalRow.Get<string>("i_XXMC"),
                        XXMCSZM = orginalRow.Get<string>("i_XXMCSZM"),
                        ZXXLB = orginalRow.Get<short>("i_ZXXLB"),
                        ZXXXXDM = orginalRow.Get<string>("i_ZXXXXDM")
                    };

                    ShowProcessMsg("处理账套【{0}】学校【{1}】【{2}】", targetAccountName, oldSchool.XXDM, oldSchool.XXMC);
                    if (CancellationPending)
                        return;

                    // Commands from several schools accumulate in one list until the batch rule
                    // below fires.
                    sqlCommandList.AddRange(CompareToChangeData(codeDAL, oldSchool, importSchool, schoolzxxTable, schoolimportzxxTable, targetDatabaseName));
                    if (sqlCommandList.Count > 0)
                    {
                        // Runs when 500 or more commands are pending or at the last row: 300 plus
                        // 250 commands run together as 550, and anything left runs at the last
                        // row.
                        if (sqlCommandList.Count >= 500 || i == schoolDiffTable.Rows.Count - 1)
                        {
                            // ExecuteTransaction runs each batch together; returning false shows a
                            // message and ends this page.
                            if (!DataBaseHelper.ExecuteTransaction(sqlCommandList))
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "批量更新学校时出现错误", "提示",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                }));
                                return;
                            }

                            // The list is emptied only after a successful run, so no command runs
                            // twice.
                            sqlCommandList.Clear();
                        }
                    }
                }
            }
            else
            {
                // targetAccountName fills the {0} placeholder.
                ShowProcessMsg("账套【{0}】中无版本不一致学校",targetAccountName);
            }
            schoolDiffTable = null; schoolzxxTable = null; schoolimportzxxTable = null;

        }
    }
}
