/*
 * Shows a confirmation dialog before an import goes on: it lists the given accounts through
 * CodeChangedDialogViewModel2 and records whether the user chose to continue. ContinueWork becomes
 * true only after submit_Click's second confirmation. Any other way of closing asks whether to
 * abandon the import, and the close is cancelled unless the user answers Yes.
 */
using Beldevo.Year_2021_Rep.Model.Account;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2021_Rep.Module.dmdr2
{
    public partial class CodeChangedDialog2 : Window
    {
        //ViewModel
        CodeChangedDialogViewModel2 viewModel;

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
        public CodeChangedDialog2(ObservableCollection<ModelAccountInfo> Accounts)
        {
            InitializeComponent();
            viewModel = new CodeChangedDialogViewModel2();
            // The caller's collection reference is stored as it is, so the dialog shows whatever
            // that collection holds.
            viewModel.Accounts = Accounts;
            this.DataContext = viewModel;
            this.Loaded += CodeChangedDialog_Loaded;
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
                // A close started by submit_Click goes through without a second prompt.
                return;
            }
            //弹出对话框
            if (MessageBox.Show("是否放弃导入代码包", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 加载
        /// </summary>
        void CodeChangedDialog_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// 确定
        /// </summary>
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, "再次确认是否继续导入代码包？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                // ContinueWork must be set before Close, because Close raises Closing and the
                // handler checks this flag.
                ContinueWork = true;
                this.Close();
            }
        }

    }
}
