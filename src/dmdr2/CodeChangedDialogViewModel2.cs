/*
 * Holds the account collection shown by CodeChangedDialog2 and tells bindings when it is replaced.
 */
using Beldevo.Year_2021_Rep.Model.Account;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Beldevo.Year_2021_Rep.Module.dmdr2
{
    public class CodeChangedDialogViewModel2 : INotifyPropertyChanged
    {
        ObservableCollection<ModelAccountInfo> _Accounts;

        public ObservableCollection<ModelAccountInfo> Accounts
        {

            get { return _Accounts; }
            // PropertyChanged is raised on every assignment, even of the same collection. Changes
            // inside the collection are reported by ObservableCollection itself.
            set { _Accounts = value; RaisePropertyChanged("Accounts"); }
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


    }
}
