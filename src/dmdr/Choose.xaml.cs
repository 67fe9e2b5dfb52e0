using System;
using System.Windows;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    /// <summary>
    /// Choose.xaml 的交互逻辑: asks whether to download and import the newer package or only
    /// download it, and into which folder.
    /// </summary>
    public partial class Choose : Window
    {
        /// <summary>
        /// Raised after OK with the action ("gx" downloads and imports, "xz" only downloads) and
        /// the chosen folder. Cancel raises nothing.
        /// </summary>
        public event Action<object, string, string> OnOKHandler;

        public Choose()
        {
            InitializeComponent();
        }

        private void browse_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtFolder.Text = dialog.SelectedPath;
                }
            }
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtFolder.Text))
            {
                MessageBox.Show(this, "请选择保存位置", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string action = rbImport.IsChecked == true ? "gx" : "xz";
            string folder = txtFolder.Text;
            // Closed first, so the download and import run with this window gone.
            this.Close();
            if (OnOKHandler != null)
            {
                OnOKHandler(this, action, folder);
            }
        }
    }
}
