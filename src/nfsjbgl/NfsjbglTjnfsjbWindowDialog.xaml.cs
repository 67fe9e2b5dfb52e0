/*
 * Dialog for choosing a year. Init fills Years, selects the first entry, binds the window to
 * itself and hooks Loaded and Unloaded. OK raises OnYearSelectedHandler with the chosen year and
 * closes the window; Cancel closes it without raising the event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2021_Rep.Module.nfsjbgl
{
    public partial class NfsjbglTjnfsjbWindowDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Receives the dialog and the selected year; it is raised only by the OK button, and only
        /// when something is subscribed.
        /// </summary>
        public event Action<object, int> OnYearSelectedHandler;
        public NfsjbglTjnfsjbWindowDialog()
        {
            InitializeComponent();
            Init();
        }

        private ObservableCollection<int> _Years;
        public ObservableCollection<int> Years
        {
            get
            {
                return _Years;
            }
            set
            {
                _Years = value;
                this.NotifyPropertyChanged("Years");
            }
        }

        private int _SelectedYear;
        public int SelectedYear
        {
            get
            {
                return _SelectedYear;
            }
            set
            {
                _SelectedYear = value;
                this.NotifyPropertyChanged("SelectedYear");
            }
        }

        private void Init()
        {
            // Years holds a single entry, so SelectedYear starts at 2015 and that is the only
            // choice.
            Years = new ObservableCollection<int>();
            Years.Add(2015);
            SelectedYear = Years[0];
            // The window is its own binding source for Years and SelectedYear.
            this.DataContext = this;
            this.Loaded += MdiChild_Loaded;
            this.Unloaded += MdiChild_Unloaded;
        }

        private void MdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "添加年份数据表";
        }

        private void MdiChild_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (OnYearSelectedHandler != null)
                OnYearSelectedHandler(this, SelectedYear);
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            this.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
