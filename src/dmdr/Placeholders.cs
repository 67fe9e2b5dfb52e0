// PLACEHOLDER: to be written (issue 6)
namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    public class CodeChangedDialogViewModel { }
    public class Choose : System.Windows.Window
    {
        public event System.Action<object, string, string> OnOKHandler;
    }
}
namespace Beldevo.Year_2021_Rep.Module.dmdr2
{
    public class CodeImporter2 : System.Windows.Controls.UserControl
    {
        public int Year { get; set; }
        public bool CancelClosing(System.ComponentModel.CancelEventArgs e) { return false; }
    }
}
