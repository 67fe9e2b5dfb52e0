using System.ComponentModel;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    /// <summary>
    /// The DataContext of CodeChangedDialog. The dialog fills its grids and labels itself, so
    /// nothing is bound here yet.
    /// </summary>
    public class CodeChangedDialogViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
