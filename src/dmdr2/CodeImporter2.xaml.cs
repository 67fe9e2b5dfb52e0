using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Account;
using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Model.Account;
using Beldevo.Year_2021_Rep.Module.dmdr;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2021_Rep.Module.dmdr2
{
    /// <summary>
    /// CodeImporter2.xaml 的交互逻辑: imports one code package into the year databases of Year
    /// whose account the package is for, one database after another.
    /// </summary>
    public partial class CodeImporter2 : UserControl
    {
        private CodeImporterViewModel2 viewModel;
        private CodeImportProcesser processer;

        /// <summary>
        /// The year databases (with their accounts) still to import.
        /// </summary>
        private Queue<KeyValuePair<ModelAccountInfo, string>> pending = new Queue<KeyValuePair<ModelAccountInfo, string>>();
        private int succeeded;
        private int total;

        /// <summary>
        /// The host's database in use (SqlHelper.DBDataName), put back when the run ends.
        /// </summary>
        private string hostDataName;

        private int accountType;
        private string dqdm;
        private string dwdm;
        private string dwmc;
        private long packageVersion;
        private string codePackagePath;

        /// <summary>
        /// The year whose databases are imported; also the year a package name must end with.
        /// </summary>
        public int Year { get; set; }

        public CodeImporter2()
        {
            InitializeComponent();
            this.viewModel = new CodeImporterViewModel2();
            this.viewModel.CommandObjectArg = new GalaSoft.MvvmLight.Command.RelayCommand<object>(CommandObjectArgExecute);
            this.DataContext = viewModel;
            this.Unloaded += CodeImporter2_Unloaded;
        }

        /// <summary>
        /// Region package name as in CodeImporter, for Year: group 1 the code, 2 the name, 3 the version.
        /// </summary>
        private Regex RegionFileNameRegex()
        {
            return new Regex(@"^DQDM_([A-Z0-9]{2}|[A-Z0-9]{4}|[A-Z0-9]{6}|[A-Z0-9]{9})_([\u4E00-\u9FA5A-Za-z0-9]+[\u4E00-\u9FA5A-Za-z0-9()\[\]_（）,，]+)_V(\d+)_" + Year + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// School package name as in CodeImporter, for Year: groups 1 region code, 3 unit code,
        /// 4 unit name, 5 version.
        /// </summary>
        private Regex SchoolFileNameRegex()
        {
            return new Regex(@"^DWDM_([A-Z0-9]{2}|[A-Z0-9]{4}|[A-Z0-9]{6}|[A-Z0-9]{9})_([\u4E00-\u9FA5A-Za-z0-9]+[\u4E00-\u9FA5A-Za-z0-9()\[\]_（）,，]+)_([A-Z0-9]{11})_([\u4E00-\u9FA5A-Za-z0-9]+[\u4E00-\u9FA5A-Za-z0-9()\[\]_（）,，]+)_V(\d+)_" + Year + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns true only when an import is running and the user declines to cancel it, in which
        /// case the close is vetoed through e.Cancel.
        /// </summary>
        public bool CancelClosing(CancelEventArgs e)
        {
            if (processer == null)
            {
                return false;
            }
            if (!CancelProcessWarn())
            {
                e.Cancel = true;
                return e.Cancel;
            }
            return false;
        }

        void CodeImporter2_Unloaded(object sender, RoutedEventArgs e)
        {
            CancelProcess();
        }

        private void CommandObjectArgExecute(object cmd)
        {
            switch (cmd.ToString())
            {
                case "open":
                    {
                        var dialog = new OpenFileDialog();
                        dialog.DefaultExt = ".zip";
                        if (dialog.ShowDialog() == true)
                        {
                            viewModel.PackageFilePath = dialog.FileName;
                        }
                    }
                    break;
                case "import":
                    {
                        if (string.IsNullOrEmpty(viewModel.PackageFilePath))
                        {
                            MessageBox.Show(Application.Current.MainWindow, "请选择一个文件包", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        OpenZip();
                    }
                    break;
                case "cancel":
                    {
                        CancelProcessWarn();
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the package name, finds the accounts of Year it is for (region package: region
        /// accounts of that region code; school package: school accounts of that unit code), lets the
        /// user confirm them and then imports into their year databases.
        /// </summary>
        void OpenZip()
        {
            codePackagePath = viewModel.PackageFilePath;
            string fileName = System.IO.Path.GetFileNameWithoutExtension(codePackagePath);
            Match school = SchoolFileNameRegex().Match(fileName);
            Match region = RegionFileNameRegex().Match(fileName);
            if (school.Success)
            {
                accountType = (int)UnitTypes.UNITTYPE_SCHOOL;
                dqdm = school.Groups[1].Value;
                dwdm = school.Groups[3].Value;
                dwmc = school.Groups[4].Value;
                packageVersion = long.Parse(school.Groups[5].Value);
            }
            else if (region.Success)
            {
                accountType = (int)UnitTypes.UNITTYPE_REGION;
                dqdm = region.Groups[1].Value;
                // Region imports pass the region code as both region and unit code.
                dwdm = dqdm;
                dwmc = region.Groups[2].Value;
                packageVersion = long.Parse(region.Groups[3].Value);
            }
            else
            {
                if (!fileName.Trim().EndsWith(Year.ToString()))
                {
                    MessageBox.Show(Application.Current.MainWindow, string.Format("当前包不是{0}年代码包", Year), "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow, "当前包不是完整代码包", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                return;
            }

            var accountDal = DALResolver.Instance.Resolve<IAccountDAL>();
            var accounts = new ObservableCollection<ModelAccountInfo>();
            pending.Clear();
            foreach (ModelAccountInfodbs dbs in DALResolver.Instance.Resolve<IAccountdbsDAL>().Select(Year, 1))
            {
                ModelAccountInfo account = accountDal.Select(dbs.AccountID);
                if (account == null || account.Type != accountType)
                {
                    continue;
                }
                string unit = accountType == (int)UnitTypes.UNITTYPE_REGION ? account.DQDM : account.DWDM;
                if (string.Compare(unit, dwdm, true) != 0)
                {
                    continue;
                }
                accounts.Add(account);
                pending.Enqueue(new KeyValuePair<ModelAccountInfo, string>(account, dbs.DBName));
            }
            if (accounts.Count == 0)
            {
                MessageBox.Show(Application.Current.MainWindow, string.Format("{0}年没有与代码包单位代码匹配的账套", Year), "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var dialog = new CodeChangedDialog2(accounts);
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
            if (!dialog.ContinueWork)
            {
                pending.Clear();
                return;
            }
            total = pending.Count;
            succeeded = 0;
            hostDataName = Configuration.SqlHelper.DBDataName;
            viewModel.LoadingVisible = true;
            ImportNext();
        }

        /// <summary>
        /// Starts the import into the next pending year database, or reports the end when none is left.
        /// </summary>
        void ImportNext()
        {
            if (pending.Count == 0)
            {
                viewModel.LoadingVisible = false;
                if (succeeded > 0)
                {
                    viewModel.CodeDQDM = dwdm;
                    viewModel.CodeVersion = packageVersion.ToString();
                }
                MessageBox.Show(Application.Current.MainWindow, string.Format("代码导入完成：{0}个账套成功，共{1}个", succeeded, total), "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var next = pending.Dequeue();
            viewModel.LoadingTip = string.Format("导入账套：{0}", next.Key.DWMC);
            // The package check, the report-data sync and the dialog's reload act on the database
            // in use: while it is imported, that is the target.
            Configuration.SqlHelper.DBDataName = next.Value;
            processer = new CodeImportProcesser();
            processer.ProgressChanged += processer_ProgressChanged;
            processer.RunWorkerCompleted += processer_RunWorkerCompleted;
            processer.Begin(next.Value, accountType, dqdm, dwdm, dwmc, packageVersion, codePackagePath, Year);
        }

        void processer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Configuration.SqlHelper.DBDataName = hostDataName;
            var processer = sender as CodeImportProcesser;
            processer.ProgressChanged -= processer_ProgressChanged;
            processer.RunWorkerCompleted -= processer_RunWorkerCompleted;
            if (processer.CancellationPending)
            {
                // A cancel stops the whole run; the databases not yet reached stay as they were.
                pending.Clear();
                viewModel.LoadingVisible = false;
                MessageBox.Show(Application.Current.MainWindow, "代码导入取消", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (e.Error == null && e.Result != null && Convert.ToInt32(e.Result) == 1)
            {
                succeeded++;
            }
            this.processer = null;
            ImportNext();
        }

        void processer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                viewModel.LoadingTip = e.UserState.ToString();
            }
        }

        /// <summary>
        /// 取消代码包导入
        /// </summary>
        public void CancelProcess()
        {
            if (processer != null)
            {
                processer.CancelAsync();
                processer = null;
            }
            pending.Clear();
        }

        /// <summary>
        /// 取消提示
        /// </summary>
        bool CancelProcessWarn()
        {
            if (MessageBox.Show(Application.Current.MainWindow, "取消可能导致代码不完整，是否确定取消", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (MessageBox.Show(Application.Current.MainWindow, "取消可能导致代码不完整，是否确定取消", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    CancelProcess();
                    return true;
                }
            }
            return false;
        }
    }
}
