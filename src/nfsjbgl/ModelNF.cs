/*
 * Represents one entry in a list of years, with its position, the year and a selection flag. It
 * notifies bindings whenever any of the three changes.
 */
using System;
using System.ComponentModel;

namespace Beldevo.Year_2021_Rep.Module.nfsjbgl
{
    public class ModelNF : INotifyPropertyChanged
    {
        #region 字段
        private int index;
        private int year;
        private sbyte selected;

        public int Index
        {
            get { return index; }
            set
            {
                // Each setter raises PropertyChanged only when the value actually changes, so
                // assigning the current value causes no refresh.
                if (index != value)
                {
                    index = value;
                    this.notify("Index");
                }
            }
        }
        public int Year
        {
            get { return year; }
            set
            {
                if (year != value)
                {
                    year = value;
                    this.notify("Year");
                }
            }
        }
        /// <summary>
        /// The flag is an sbyte because SelectedToEnabledConverter treats only a boxed SByte as a
        /// real value and returns false for anything else.
        /// </summary>
        public sbyte Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    this.notify("Selected");
                }
            }
        }
        #endregion

        #region 派生INotifyPropertyChange方式进行,
        #region INotifyPropertyChanged 成员

        /// <summary>
        /// Every setter calls this with its property name as a string, and that string must match
        /// the property for bindings to refresh.
        /// </summary>
        private void notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                //负责去触发这个事件的方法
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
        #endregion
    }
}
