/*
 * Hosts the codeImporter2 control and hands it the year to import for. The Closing event arguments
 * are passed to its CancelClosing, so that method decides how a close request ends.
 */
using Beldevo.Year_2021_Rep.Configuration;
using System.Windows;
using System.Windows.Controls;
using Beldevo.Year_2021_Rep.Unity;

namespace Beldevo.Year_2021_Rep.Module.dmdr2
{
    /// <summary>
    /// CodeImportWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class CodeImportWindow2 : Window
    {
        public CodeImportWindow2(int year)
        {
            InitializeComponent();
            this.Title = "代码导入";
            this.ShowInTaskbar = false;
            this.Closing += CodeImportWindow_Closing;
            // codeImporter2 exists only after InitializeComponent, so the year is set after that
            // call.
            this.codeImporter2.Year = year;
        }

        /// <summary>
        /// 窗口执行关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CodeImportWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //关闭
            this.codeImporter2.CancelClosing(e);
        }

    }
}
