/*
 * View model for a code import screen. Each property raises PropertyChanged with its own name when
 * set, so bound WPF controls refresh. MsgSources is an observable list of message lines, created
 * empty by the constructor. CodeDQDM and CodeVersion hold placeholder texts until they are set.
 */
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Web;

namespace Beldevo.Year_2021_Rep.Module.dmdr2
{
    public class CodeImporterViewModel2 : INotifyPropertyChanged
    {

        public CodeImporterViewModel2()
        {
            MsgSources = new System.Collections.ObjectModel.ObservableCollection<string>();
        }

        private string _PackageFilePath;
        private bool _LoadingVisible;
        private string _LoadingTip;
        private System.Collections.ObjectModel.ObservableCollection<string> _MsgSources;
        /// <summary>
        /// Placeholder texts shown until real values are assigned.
        /// </summary>
        private string _CodeDQDM = "无内置";
        private string _CodeVersion = "无版本号";

        public string PackageFilePath
        {
            get => _PackageFilePath; set
            {
                _PackageFilePath = value;
                RaisePropertyChanged("PackageFilePath");
            }
        }

        public bool LoadingVisible
        {
            get => _LoadingVisible; set
            {
                _LoadingVisible = value;
                RaisePropertyChanged("LoadingVisible");
            }
        }

        public string LoadingTip
        {
            get => _LoadingTip; set
            {
                _LoadingTip = value;
                RaisePropertyChanged("LoadingTip");
            }
        }

        public string CodeDQDM
        {
            get => _CodeDQDM; set
            {
                _CodeDQDM = value;
                RaisePropertyChanged("CodeDQDM");
            }
        }
        public string CodeVersion
        {
            get => _CodeVersion; set
            {
                _CodeVersion = value;
                RaisePropertyChanged("CodeVersion");
            }
        }

        /// <summary>
        /// Replacing the whole collection raises MsgSources; adding lines notifies through the
        /// collection itself.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> MsgSources
        {
            get => _MsgSources; set
            {
                _MsgSources = value;
                RaisePropertyChanged("MsgSources");
            }
        }

        public RelayCommand<object> CommandObjectArg { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed on another thread
        /// between the check and the call can't lead to calling null.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler tmpUpdate = PropertyChanged;
            if (tmpUpdate != null)
                tmpUpdate(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
