/*
 * Shows what importing a code package would change before it happens: the schools it would delete,
 * change and add, each in a grid with a count, and the update time and version of the current and
 * incoming region codes. Load fills the three tables, and export and the grids depend on them.
 * ContinueWork becomes true only when the user confirms twice through the submit button. Every
 * other close asks whether to abandon the import and can be cancelled. Export writes copies of the
 * tables to an Excel file on a worker thread, then reloads them from the configured data database.
 */
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataTransService;
using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    public partial class CodeChangedDialog: Window
    {
        //ViewModel
        CodeChangedDialogViewModel viewModel;

        /// <summary>
        /// 删除学校列表
        /// </summary>
        public DataTable deleteTable;

        /// <summary>
        /// 对比不同中真实不同的学校列表
        /// </summary>
        public DataTable compareDifferentTable;

        /// <summary>
        /// 新增学校列表
        /// </summary>
        public DataTable newDifferentTable;

        /// <summary>
        /// 是否继续工作
        /// </summary>
        bool _ContinueWork = false;
        /// <summary>
        /// 是否继续工作
        /// </summary>
        public bool ContinueWork
        {
            get { return _ContinueWork; }
            private set { _ContinueWork = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public CodeChangedDialog()
        {
            InitializeComponent();
            viewModel = new CodeChangedDialogViewModel();
            DataContext = viewModel;
            // Closing can cancel the close, and both the title-bar close and the Close in
            // submit_Click pass through it.
            this.Closing += CodeChangedDialog_Closing;
        }

        /// <summary>
        /// 窗口执行关闭后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CodeChangedDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //判断 继续执行为true 
            if (ContinueWork)
            {
                // After a confirmed submit the window closes without asking again.
                return;
            }
            //弹出对话框
            if (MessageBox.Show("是否放弃导入代码包", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                // No keeps the window open; Yes lets it close with ContinueWork still false.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void Load(string targetDatabase, string compareSchoolOriginalHave, string compareSchoolDifference)
        {
            //获取数据服务

            var dalCode = DALResolver.Instance.Resolve<IDALCode>();

            // The deleted list comes from compareSchoolOriginalHave, while the changed and new
            // lists below both come from compareSchoolDifference.
            deleteTable = dalCode.GetCodeChangedDeleted(targetDatabase, compareSchoolOriginalHave);
            dataDelete.ItemsSource = deleteTable.DefaultView;
            TBdeleteSchoolCount.Text = deleteTable.Rows.Count.ToString();

            //获取数据对比不同列表
            compareDifferentTable = dalCode.GetCodeChangedDifferent(targetDatabase, compareSchoolDifference);
            dataChange.ItemsSource = compareDifferentTable.DefaultView;
            TBchangeSchoolCount.Text = compareDifferentTable.Rows.Count.ToString();


            //新增
            newDifferentTable = dalCode.GetCodeChangedNew(targetDatabase, compareSchoolDifference);
            dataNew.ItemsSource = newDifferentTable.DefaultView;
            TBNewSchoolCount.Text = newDifferentTable.Rows.Count.ToString();

            // Both lookups use the account's own region code with like false, which means an exact
            // code: once in the region table and once in the import table of targetDatabase.
            var regionDal = DALResolver.Instance.Resolve<DataAccess.Region.IDALRegion>();
            ModelRegionInfo mri;
            //1 获取源数据时间、版本号
            mri = regionDal.Select(UserContext.Instance.Account.DQDM, false,"regioninfo",targetDatabase);
            if (mri != null)
            {
                // The text reads as the update time followed by the version, e.g. Ver 3 ends in
                // (V3); '/' and ':' in the format are the current culture's separators. With no
                // row found, the text box keeps its previous text.
                txt_CrrentTime.Text = mri.UpdateTime.ToString("yyyy/MM/dd HH:mm:ss") + "(V" + mri.Ver + ")";
            }
            //2 获取导入数据 时间和版本号
            mri = regionDal.RegionImportSelect(UserContext.Instance.Account.DQDM,false,"regionimport", targetDatabase);
            if (mri != null)
            {
                txt_UpTime.Text = mri.UpdateTime.ToString("yyyy/MM/dd HH:mm:ss") + "(V" + mri.Ver + ")";
            }

        }

        /// <summary>
        /// 确定
        /// </summary>
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes sets ContinueWork before Close, so the Closing handler lets the window go
            // without a prompt of its own.
            if (MessageBox.Show(this, "再次确认是否继续导入代码包？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                ContinueWork = true;
                this.Close();
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        private void exportExcel_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.AddExtension = true;
            dialog.Filter = "excel（*.xls）|*.xls";
            dialog.FileName = "代码更新.xls";

            bool? flag = dialog.ShowDialog();
            // ShowDialog returns false or null when the user cancels; only true goes on to the
            // export.
            if (flag == true && flag != null)
            {
                // The overlay stays visible until one of the dispatcher callbacks below hides it.
                loading.Visibility = System.Windows.Visibility.Visible;
                //线程
                System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                {
                    try
                    {
                        // The order here matches sheetsName: deleted, changed, new. If Load has
                        // not filled a table, Copy throws and the catch reports the error.
                        List<DataTable> dtList = new List<DataTable>() { deleteTable.Copy(), compareDifferentTable.Copy(), newDifferentTable.Copy() };
                        ////导出时替换为中文
                        for (int i = 0; i < dtList.Count; i++)
                        {
                            for (int j = 0; j < dtList[i].Columns.Count; j++)
                            {
                                // Column names are renamed on copies, so the tables bound to the
                                // grids are not touched off the UI thread.
                                dtList[i].Columns[j].ColumnName = FiledToString(dtList[i].Columns[j].ColumnName);
                            }
                        }
                        //获取相应的数据集与sheets名称
                        string[] sheetsName = new string[] { "删除学校", "更新学校", "新增学校" };
                        // The workbook format follows the chosen file's extension, so the default
                        // name gives .xls.
                        GemBoxExcelHelper.ExportToExcel(dialog.FileName, dtList, sheetsName, null);
                    }
                    catch (Exception ex)
                    {
                        // Controls may be touched only on the dispatcher thread, so hiding the
                        // overlay and the message are posted back there. BeginInvoke does not wait
                        // for them.
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                        {
                            loading.Visibility = System.Windows.Visibility.Hidden;
                            MessageBox.Show("excel导出失败：" + ex.Message, "提示");
                        }));
                        // Returning here skips the success callback, so only one of the two
                        // messages appears.
                        return;
                    }

                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        loading.Visibility = System.Windows.Visibility.Hidden;
                        MessageBox.Show("excel导出成功！", "提示");
                        // The reload always uses the configured data database and the tables
                        // schooloriginalhas and schooldifferent, whatever Load was first given.
                        Load(SqlHelper.DBDataName,"schooloriginalhas","schooldifferent");
                    }));
                });

                // A new Thread is a foreground thread by default, so the process stays alive until
                // the export finishes.
                thread.Start();

            }


        }

        /// <summary>
        /// Builds a Chinese heading from a column name. It upper-cases the name, replaces the O_ or
        /// I_ prefix, then replaces the first field code the chain below finds. For example, o_xxdm
        /// becomes O_XXDM, then 原XXDM, then 原学校代码.
        /// </summary>
        private string FiledToString(string filed)
        {
            // o_ :原代码  ;i_ :导入代码
            filed = filed.ToUpper();
            // Only one prefix is replaced: a name holding O_ is not checked for I_.
            if (filed.Contains("O_"))
            {
                filed = filed.Replace("O_", "原");
            }
            else if (filed.Contains("I_"))
            {
                filed = filed.Replace("I_", "导入");
            }


            // The chain stops at the first code it finds, so at most one code in a name is
            // translated; I_DQMC becomes 导入地区名称.
            if (filed.Contains("XXDM"))
            {
                filed = filed.Replace("XXDM", "学校代码");
            }
            else if (filed.Contains("XXMC"))
            {
                filed = filed.Replace("XXMC", "学校名称");
            }
            else if (filed.Contains("DQDM"))
            {
                filed = filed.Replace("DQDM", "地区代码");
            }
            else if (filed.Contains("DQMC"))
            {
                filed = filed.Replace("DQMC", "地区名称");
            }
            else if (filed.Contains("SYQK"))
            {
                filed = filed.Replace("SYQK", "使用情况");
            }
            else if (filed.Contains("LSGXDM"))
            {
                filed = filed.Replace("LSGXDM", "隶属关系代码");
            }
            else if (filed.Contains("LSGXMC"))
            {
                filed = filed.Replace("LSGXMC", "隶属关系名称");
            }
            else if (filed.Contains("XXLBDM"))
            {
                filed = filed.Replace("XXLBDM", "学校类别代码");
            }
            else if (filed.Contains("XXLBMC"))
            {
                filed = filed.Replace("XXLBMC", "学校类别名称");
            }
            else if (filed.Contains("CXFLDM"))
            {
                filed = filed.Replace("CXFLDM", "城乡分类代码");
            }
            else if (filed.Contains("CXFLMC"))
            {
                filed = filed.Replace("CXFLMC", "城乡分类名称");
            }
            else if (filed.Contains("JGS"))
            {
                filed = filed.Replace("JGS", "机构数");
            }
            else if (filed.Contains("VER"))
            {
                filed = filed.Replace("VER", "版本号");
            }
            else if (filed.Contains("EDUC"))
            {
                filed = filed.Replace("EDUC", "教育部地区标识");
            }
            else if (filed.Contains("PROV"))
            {
                filed = filed.Replace("PROV", "省级地区标识");
            }
            else if (filed.Contains("CITY"))
            {
                filed = filed.Replace("CITY", "市级地区标识");
            }
            else if (filed.Contains("COUN"))
            {
                filed = filed.Replace("COUN", "县级地区标识");
            }

            // A name matching none of the codes comes back upper-cased only, e.g. remark becomes
            // REMARK.
            return filed;
        }

    }
}
