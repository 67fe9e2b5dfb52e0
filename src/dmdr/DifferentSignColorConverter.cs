/*
 * WPF converter that colours a grid cell red when a data row's o_ and i_ values for a column
 * differ, and black otherwise.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Data;

namespace Beldevo.Year_2021_Rep.Module.dmdr
{
    /// <summary>
    /// 使用该转换器类来动态控制状态的变化，为相应状态设置样式
    /// </summary>
    public class DifferentSignColorConverter : IValueConverter
    {
        private string _Original;

        /// <summary>
        /// Convert never reads Original or Target; the column prefixes are fixed in code.
        /// </summary>
        public string Original
        {
            get { return _Original; }
            set { _Original = value; }
        }

        private string _Target;

        public string Target
        {
            get { return _Target; }
            set { _Target = value; }
        }

        /// <summary>
        /// parameter names the column; for example, "mc" compares columns o_mc and i_mc. The result
        /// is red only when both columns exist, both hold non-null values and their text differs
        /// ignoring case. A missing column, a DBNull value or a non-row value gives black.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is DataRowView && parameter != null)
            {
                DataRowView rowView = value as DataRowView;
                string column = parameter.ToString();

                string original_colname = "o_" + column;
                string target_colname = "i_" + column;

                if (rowView.Row.Table.Columns.Contains(original_colname) && rowView.Row.Table.Columns.Contains(target_colname)
                  && rowView.Row[original_colname] != null && rowView.Row[original_colname] != DBNull.Value
                  && rowView.Row[target_colname] != null && rowView.Row[target_colname] != DBNull.Value
                  && string.Compare(rowView.Row[original_colname].ToString(), rowView.Row[target_colname].ToString(), true) != 0)
                {
                    return new SolidColorBrush(Colors.Red);
                }
            }

            return new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// One-way converter: edits are never written back, so it returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}
