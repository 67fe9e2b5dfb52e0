/*
 * View model for a code import screen. It exposes the package path, a loading indicator and tip,
 * the built-in region code, the code version and a message list as bindable properties. Every
 * setter stores the value and raises PropertyChanged with the property's name so bound controls
 * refresh. No setter checks whether the value actually changed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using System.Windows.Threading;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    public class CodeImporterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults are display placeholders until real values are assigned.
        /// </summary>
        string _CodeDQDM = "无内置";

        string _CodeVersion = "无版本号";

        private string _PackageFilePath;

        private bool _LoadingVisible;

        private string _LoadingTip;


        private ObservableCollection<string> _MsgSources;

        public CodeImporterViewModel()
        {
            // The list is created here so bindings never start with null. Replacing it through the
            // setter raises a change notification; added items are announced by
            // ObservableCollection's own collection events.
            MsgSources = new ObservableCollection<string>();
        }



        public string PackageFilePath
        {
            get
            {
                return _PackageFilePath;
            }
            set
            {

                _PackageFilePath = value;

                RaisePropertyChanged("PackageFilePath");
            }

        }


        public bool LoadingVisible
        {
            get
            {
                return _LoadingVisible;
            }
            set
            {

                _LoadingVisible = value;

                RaisePropertyChanged("LoadingVisible");
            }

        }


        public string LoadingTip
        {
            get
            {
                return _LoadingTip;
            }
            set
            {

                _LoadingTip = value;

                RaisePropertyChanged("LoadingTip");
            }

        }



        public string CodeDQDM
        {
            get
            {
                return _CodeDQDM;
            }
            set
            {

                _CodeDQDM = value;

                RaisePropertyChanged("CodeDQDM");
            }

        }

        /// <summary>
        /// 代码版本
        /// </summary>
        public string CodeVersion
        {
            get
            {
                return _CodeVersion;
            }
            set
            {

                _CodeVersion = value;

                RaisePropertyChanged("CodeVersion");
            }
        }


        public ObservableCollection<string> MsgSources
        {
            get { return _MsgSources; }
            set
            {
                _MsgSources = value;
                RaisePropertyChanged("MsgSources");
            }
        }


        /// <summary>
        /// This class never assigns it, so it stays null until set from outside.
        /// </summary>
        public RelayCommand<object> CommandObjectArg { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Does nothing when no handler is subscribed. Property names are passed as string
        /// literals, so renaming a property means updating its string too.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }



    }
}
