/*
 * Loads a code package into an account's database, either from a zip file the user picks or from
 * one downloaded from the update service. On load it reads the account type and root unit code
 * from the target database's app variables and keeps the unit code that a package must match. A
 * package file name is checked against the school or region pattern, its codes and version are
 * taken from the name, and after confirmation a CodeImportProcesser imports it while progress text
 * and a loading flag go to the view model. The processer field marks a running import and is
 * cleared on completion or cancel; a successful import records the submit_enable app variable.
 */
using Beldevo.Model;
using Beldevo.Year_2021_Rep.Common;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.CustomControl;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Region;
using Beldevo.Year_2021_Rep.DataAccess.School;
using Beldevo.Year_2021_Rep.Model;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Text.RegularExpressions;
using Beldevo.Year_2021_Rep.Unity;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Beldevo.Year_2021_Rep.DataTransService;
using Beldevo.Year_2021_Rep.DataAccess.Data;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    /// <summary>
    /// CodeImporter.xaml 的交互逻辑
    /// </summary>
    public partial class CodeImporter : UserControl
    {
        private CodeImporterViewModel viewModel;
        /// <summary>
        /// Non-null only while an import started by OpenZip is running; CancelClosing, Running and
        /// CancelProcess decide from it.
        /// </summary>
        private CodeImportProcesser processer;
        /// <summary>
        /// Parsed from the "accounttype" app variable on load; decides whether OpenZip applies the
        /// school or the region file name pattern.
        /// </summary>
        private int accountType;
        private string accountdqdm;
        /// <summary>
        /// Unit code a package must match. For region accounts it holds the region code; if the app
        /// variables were missing it stays null and every package is refused as not matching.
        /// </summary>
        private string accountdwdm;
        private string accountdwmc;

        /// <summary>
        /// Returns false when the machine reports no connection; Update uses it only as an online
        /// check before calling the server.
        /// </summary>
        [DllImport("wininet")]
        static extern bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        private string _targetDatabase;
        /// <summary>
        /// Must be set before the control loads, since Loaded reads the app variables and unit
        /// record from this database and the import writes into it.
        /// </summary>
        public string targetDatabase
        {
            get { return _targetDatabase; }
            set { _targetDatabase = value; }
        }

        /// <summary>
        /// Matched case-insensitively against the file name without extension. Example:
        /// "DQDM_AB12_Name_V3_2021" gives group 1 "AB12" (2, 4, 6 or 9 letters or digits), group 2
        /// "Name" (at least two characters) and group 3 version "3".
        /// </summary>
        Regex regionFileNameRegex = new Regex(@"^DQDM_([A-Z0-9]{2}|[A-Z0-9]{4}|[A-Z0-9]{6}|[A-Z0-9]{9})_([\u4E00-\u9FA5A-Za-z0-9]+[\u4E00-\u9FA5A-Za-z0-9()\[\]_（）,，]+)_V(\d+)_2021$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Groups: 1 goes to dqdm, 2 is a name OpenZip ignores, 3 is an 11-character unit code, 4
        /// the unit name and 5 the version digits.
        /// </summary>
        Regex schoolFileNameRegex = new Regex(@"^DWDM_([A-Z0-9]{2}|[A-Z0-9]{4}|[A-Z0-9]{6}|[A-Z0-9]{9})_([\u4E00-\u9FA5A-Za-z0-9]+[\u4E00-\u9FA5A-Za-z0-9()\[\]_（）,，]+)_([A-Z0-9]{11})_([\u4E00-\u9FA5A-Za-z0-9]+[\u4E00-\u9FA5A-Za-z0-9()\[\]_（）,，]+)_V(\d+)_2021$", RegexOptions.IgnoreCase);

        public CodeImporter()
        {
            InitializeComponent();
            this.viewModel = new CodeImporterViewModel();
            // All view commands arrive through this one command with a string argument, dispatched
            // in CommandObjectArgExecute.
            this.viewModel.CommandObjectArg = new GalaSoft.MvvmLight.Command.RelayCommand<object>(CommandObjectArgExecute);
            this.DataContext = viewModel;
            this.Loaded += CodeImporter_Loaded;
            this.Unloaded += CodeImporter_Unloaded;
        }

        /// <summary>
        /// Returns true only when a running import should keep the host open, because the user
        /// declined a confirmation; e.Cancel is then set. If the user confirms both prompts, the
        /// import is cancelled and false is returned so closing continues; with no import, false
        /// comes back without asking.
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

        /// <summary>
        /// Returns true when no import is running (processer is null) and false while one is.
        /// </summary>
        public bool Running()
        {
            if (processer == null)
            {
                return true;
            }
            return false;
        }

        void CodeImporter_Loaded(object sender, RoutedEventArgs e)
        {
            var dal = DALResolver.Instance.Resolve<IDALCode>();
            var unittypevar = dal.GetAppVar("accounttype", this.targetDatabase);
            var rootdwdm = dal.GetAppVar("rootdwdm", this.targetDatabase);

            var mtype = UserContext.Instance.Account.Type;
            var levelNum = UserContext.Instance.AccountRegionInfo.levelNum;

            // Update is disabled for school accounts and for region levels 3 and deeper; either
            // check alone is enough.
            if (mtype == (int)UnitTypes.UNITTYPE_SCHOOL)
            {
                update.IsEnabled = false;

            }
            if (levelNum >= 3)
            {
                update.IsEnabled = false;
            }

            if (unittypevar != null && rootdwdm != null)
            {
                // A value that fails to parse leaves accountType at 0.
                int.TryParse(unittypevar.Value, out accountType);
                if (accountType == (int)UnitTypes.UNITTYPE_REGION)
                {
                    var regionDal = DALResolver.Instance.Resolve<IDALRegion>();
                    var info = regionDal.Select(rootdwdm.Value, false, "regioninfo", this.targetDatabase);
                    // When no unit record is found, the view model and the account code fields
                    // keep their previous values.
                    if (info != null)
                    {
                        viewModel.CodeDQDM = info.DQDM;
                        viewModel.CodeVersion = info.Ver.ToString();
                        accountdqdm = info.DQDM;
                        // For a region account both codes hold the region code, so OpenZip
                        // compares a package's region code against it.
                        accountdwdm = info.DQDM;
                        accountdwmc = info.DQMC;
                    }
                }
                else
                {
                    var schoolDal = DALResolver.Instance.Resolve<IDALSchool>();
                    var info = schoolDal.Select(rootdwdm.Value, false, "", "schoolinfo");
                    if (info != null)
                    {
                        viewModel.CodeDQDM = info.XXDM;
                        viewModel.CodeVersion = info.Ver.ToString();
                        accountdqdm = info.DQDM;
                        accountdwdm = info.XXDM;
                        accountdwmc = info.XXMC;
                    }
                }
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "账套内代码信息为空，为非法账套！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }


        }

        void CodeImporter_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the view cancels a running import without any confirmation.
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
                        var r = dialog.ShowDialog();
                        // GetValueOrDefault is true only for an OK result, so a cancelled dialog
                        // keeps the previous path.
                        if (r.GetValueOrDefault() && r.HasValue)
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
                case "update":
                    {
                        Update();
                    }
                    break;
                case "cancel":
                    {
                        // Asks even when nothing is running; CancelProcess then does nothing.
                        CancelProcessWarn();
                    }
                    break;
            }
        }

        private void Update()
        {
            try
            {
                int connectionDescription = 1;
                // Offline machines stop here, before any server call.
                if (!InternetGetConnectedState(out connectionDescription, 0))
                {
                    System.Windows.MessageBox.Show("您的电脑未连接网络,该功能暂不可用！");
                    return;
                }
                var dal = DALResolver.Instance.Resolve<IDALCode>();
                var unittypevar = dal.GetAppVar("accounttype", this.targetDatabase);
                var rootdwdm = dal.GetAppVar("rootdwdm", this.targetDatabase);
                var regionDal = DALResolver.Instance.Resolve<IDALRegion>();
                // A missing app variable or unit record throws in these lookups and ends in the
                // catch's generic failure message.
                var regioninfo = regionDal.Select(rootdwdm.Value, false, "regioninfo", this.targetDatabase);
                var schoolDal = DALResolver.Instance.Resolve<IDALSchool>();
                var schoolInfo = schoolDal.Select(rootdwdm.Value, false, "", "schoolinfo");
                // The version sent to the server always comes from the region record, also for
                // school accounts.
                viewModel.CodeVersion = regioninfo.Ver.ToString();
                if (Gloab.Login == "" || Gloab.Login == null)
                {
                    Password passwordForm = new Password();
                    passwordForm.OnOKHandler += OnOkPassHandler;
                    passwordForm.ShowDialog();
                }
                // Checked again after the modal dialog closes, because OnOkPassHandler only
                // reports a wrong password; an empty login stops the update.
                if (Gloab.Login == "" || Gloab.Login == null)
                {
                    return;
                }
                // Built by concatenation: only the password goes through JsonConvert.ToString,
                // which quotes and escapes it, while version and year are inserted as they are.
                string request = "{\"version\":\"" + viewModel.CodeVersion + "\",\"year\":\"" + UserContext.Instance.CurrentYear + "\",\"passwrod\":" + JsonConvert.ToString(Gloab.Login) + "}";
                string response = Common.PostSend(Gloab.interfaceurl + "user/codeUpdate?", request);
                Common.getreturn2 updateInfo = JsonConvert.DeserializeObject<Common.getreturn2>(response);
                // A false success flag is taken to mean no newer package is available.
                if (!updateInfo.success)
                {
                    MessageBox.Show("您的代码包已是最新版本！");
                    return;
                }
                // Only the first entry is used; its values go into the static fields read by
                // OnOkChooseHandler, which the Choose dialog invokes.
                version = updateInfo.data[0].version;
                downurl = updateInfo.data[0].fileId;
                filename = updateInfo.data[0].relativePath;
                Choose chooseForm = new Choose();
                chooseForm.OnOKHandler += OnOkChooseHandler;
                chooseForm.ShowDialog();
            }
            catch (Exception)
            {
                MessageBox.Show("更新失败！");
            }
        }

        /// <summary>
        /// Static, so shared by every instance and overwritten by each Update call.
        /// </summary>
        public static string downurl = "";
        public static string filename = "";
        public static string version = "";
        /// <summary>
        /// action "gx" downloads and imports, anything else only downloads; folder is the target
        /// folder.
        /// </summary>
        private void OnOkChooseHandler(object sender, string action, string folder)
        {
            // Rejects a server-supplied relative path that resolves outside the chosen folder,
            // such as one starting with "..\".
            if (!IsInsideFolder(folder, folder + "//" + filename))
            {
                MessageBox.Show("下载失败");
                return;
            }
            if (action == "gx")
            {

                
                // After the download the server is asked again with the downloaded version: false
                // means nothing newer than this file, so it is imported; true means the version
                // moved on, so the file is deleted and the user is told to download again.
                if (Common.Download(folder+"//" +filename, Gloab.interfaceurl + "download?fileId=" + downurl) == "ok")
                {
                    string request = "{\"version\":\"" + version + "\",\"year\":\"" + UserContext.Instance.CurrentYear + "\",\"passwrod\":" + JsonConvert.ToString(Gloab.Login) + "}";
                    string response = Common.PostSend(Gloab.interfaceurl + "user/codeUpdate?", request);
                    Common.getreturn2 updateInfo = JsonConvert.DeserializeObject<Common.getreturn2>(response);
                    if (!updateInfo.success)
                    {
                        // Goes through the same name checks and confirmation as a file picked by
                        // hand.
                        viewModel.PackageFilePath = folder + "//" + filename;
                        OpenZip();
                    }
                    else
                    {
                        Common.delete(folder + "//" + filename);
                        MessageBox.Show("检测到代码版本发生变动，请稍等重新下载");
                    }
                    
                }
            }
            else
            {
                
                // Same download and version recheck as above, but the file is only kept, not
                // imported.
                if (Common.Download(folder+"//" + filename,  Gloab.interfaceurl + "download?fileId=" + downurl) == "ok")
                {
                    string request = "{\"version\":\"" + version + "\",\"year\":\"" + UserContext.Instance.CurrentYear + "\",\"passwrod\":" + JsonConvert.ToString(Gloab.Login) + "}";
                    string response = Common.PostSend(Gloab.interfaceurl + "user/codeUpdate?", request);
                    Common.getreturn2 updateInfo = JsonConvert.DeserializeObject<Common.getreturn2>(response);
                    if (!updateInfo.success)
                    {
                        MessageBox.Show("下载成功");
                    }
                    else
                    {
                        Common.delete(folder + "//" + filename);
                        MessageBox.Show("检测到代码版本发生变动，请稍等重新下载");
                    }
                    
                }
                else
                {
                    MessageBox.Show("下载失败");
                }
            }
            
        }

        /// <summary>
        /// Trailing separators are trimmed and one is added, so "C:\d" becomes "C:\d\" and
        /// "C:\dx\a.zip" does not pass as a prefix match; "C:\d//..\a.zip" resolves to "C:\a.zip"
        /// and fails. Case is ignored, and a path that makes GetFullPath throw returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only reports a wrong password; Update reads the result from Gloab.Login after the dialog
        /// closes.
        /// </summary>
        private void OnOkPassHandler(object sender, bool passed)
        {
            if (!passed)
            {
                MessageBox.Show("您输入的密码不正确！");
                return;
            }

        }

        void OpenZip()
        {
            string codePackagePath = viewModel.PackageFilePath;
            // The patterns run on the name without extension, so "..._V3_2021.zip" is matched as
            // "..._V3_2021".
            string fileName = System.IO.Path.GetFileNameWithoutExtension(codePackagePath);
            string dqdm = string.Empty;
            string dwdm = string.Empty;
            string dwmc = string.Empty;
            long version = 0;
            bool ok = false;


                if (accountType == (int)UnitTypes.UNITTYPE_SCHOOL)
                {
                    if (!schoolFileNameRegex.IsMatch(fileName))
                    {
                        // When the pattern fails, the message depends on whether the name ends
                        // with the current year: wrong year, or not a complete package.
                        if (!fileName.Trim().EndsWith(string.Format("{0}", UserContext.Instance.CurrentYear)))
                        {
                            MessageBox.Show(Application.Current.MainWindow, string.Format("当前包不是{0}年学校代码包", UserContext.Instance.CurrentYear), "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show(Application.Current.MainWindow, "当前包不是学校完整代码包", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        return;
                    }
                    var mts = schoolFileNameRegex.Match(fileName);
                    dqdm = mts.Groups[1].Value;
                    dwdm = mts.Groups[3].Value;
                    dwmc = mts.Groups[4].Value;
                    // The pattern admits only digits, but a run beyond the long range makes
                    // long.Parse throw OverflowException.
                    version = long.Parse(mts.Groups[5].Value);
                    // Case-insensitive; the package's 11-character code must equal the account's
                    // unit code read on load.
                    if (string.Compare(dwdm, accountdwdm, true) != 0)
                    {
                        MessageBox.Show(Application.Current.MainWindow, "单位代码不匹配", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (MessageBox.Show(Application.Current.MainWindow, "导入代码需要一段时间，确定是否导入代码", "警告", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    ok = true;
                }
                else
                {
                    if (!regionFileNameRegex.IsMatch(fileName))
                    {
                        if (!fileName.Trim().EndsWith(string.Format("{0}", UserContext.Instance.CurrentYear)))
                        {
                            MessageBox.Show(Application.Current.MainWindow, string.Format("当前包不是{0}年地区代码包", UserContext.Instance.CurrentYear), "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show(Application.Current.MainWindow, "当前包不是地区完整代码包", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        return;
                    }
                    var mts = regionFileNameRegex.Match(fileName);
                    dqdm = mts.Groups[1].Value;
                    dwmc = mts.Groups[2].Value;
                    version = long.Parse(mts.Groups[3].Value);
                    // For region packages the region code is compared with accountdwdm, which
                    // Loaded set to the region code.
                    if (string.Compare(dqdm, accountdwdm, true) != 0)
                    {
                        MessageBox.Show(Application.Current.MainWindow, "单位代码不匹配", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // Region packages use the region code as both codes passed to the import.
                    dwdm = dqdm;
                    if (MessageBox.Show(Application.Current.MainWindow, "导入代码需要一段时间，确定是否导入代码", "警告", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    ok = true;
                }
                if (ok)
                {
                    // A new processer per import; its handlers are detached in
                    // processer_RunWorkerCompleted.
                    processer = new CodeImportProcesser();
                    processer.ProgressChanged += processer_ProgressChanged;
                    processer.RunWorkerCompleted += processer_RunWorkerCompleted;

                    processer.Begin(targetDatabase, accountType, dqdm, dwdm, dwmc, version, codePackagePath,UserContext.Instance.CurrentYear);

                    // Shows the loading state only after Begin has returned without throwing.
                    viewModel.LoadingVisible = true;
                }
        }
        void processer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Uses the sender, not the field, since CancelProcess may already have cleared the
            // field. Cancellation is checked first; success needs no error and a Result that
            // converts to 1. Any other outcome, an error included, only hides the loading state
            // without a message.
            var processer = sender as CodeImportProcesser;
            if (processer.CancellationPending)
            {
                MessageBox.Show(Application.Current.MainWindow, "代码导入取消", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (e.Error == null && e.Result != null && Convert.ToInt32(e.Result) == 1)
            {
                // Submission is enabled once a package is in.
                updateAppVar();
                viewModel.CodeDQDM = processer.dqdm;
                viewModel.CodeVersion = processer.packageVersion.ToString();
                MessageBox.Show(Application.Current.MainWindow, "代码导入成功", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            viewModel.LoadingVisible = false;

            processer.ProgressChanged -= processer_ProgressChanged;
            processer.RunWorkerCompleted -= processer_RunWorkerCompleted;
            this.processer = null;
        }

        void processer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A null UserState keeps the previous tip.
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
            // CancelAsync only requests cancellation; the handlers stay attached, so the
            // completion handler still runs and reports it. Clearing the field at once makes
            // Running and CancelClosing treat the control as idle.
            if (processer != null)
            {
                processer.CancelAsync();
                processer = null;
            }
        }
        /// <summary>
        /// 取消提示
        /// </summary>
        /// <returns></returns>
        bool CancelProcessWarn()
        {
            // Two prompts in a row must both be answered Yes; only then is the import cancelled
            // and true returned.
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

        public void updateAppVar()
        {
            ModelAPPVar model = new ModelAPPVar();
            // Stored under the "submit_enable" key with value "1", written through the code data
            // access layer.
            model.KeyName = "submit_enable";
            model.Value ="1";
            var dal =DALResolver.Instance.Resolve<IDALCode>();
            dal.AppVarAddOrUpdate(model, null, "");
        }
    }
}
