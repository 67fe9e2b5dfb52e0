/*
 * Colours a grid cell red when the old and new values of the same field differ, and black
 * otherwise. The binding passes the whole DataRowView as the value and a field-name suffix as the
 * converter parameter.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Beldevo.Year_2021_Rep.Module.dmdr2
{
    public class DifferentSignColorConverter2 : IValueConverter
    {
        private string _Original;
        private string _Target;

        public string Original
        {
            get { return _Original; }
            set { _Original = value; }
        }

        public string Target
        {
            get { return _Target; }
            set { _Target = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is DataRowView) || parameter == null)
            {
                return new SolidColorBrush(Colors.Black);
            }
            var rowView = value as DataRowView;
            string fieldSuffix = parameter.ToString();
            string oldField = "o_" + fieldSuffix;
            // The suffix picks a column pair: the parameter "MC" compares "o_MC" with "i_MC".
            string newField = "i_" + fieldSuffix;

            if (
                (rowView.Row.Table.Columns.Contains(oldField)) &&
                (rowView.Row.Table.Columns.Contains(newField)) &&
                (rowView.Row[oldField] != null))
            {
                // Both values must be present and not DBNull, and the comparison ignores case. For
                // example, "abc" against "ABC" stays black, but "abc" against "abd" turns red. A
                // missing column or a DBNull on either side gives black.
                if (
                    (rowView.Row[oldField] != DBNull.Value) &&
                    (rowView.Row[newField] != null) &&
                    (rowView.Row[newField] != DBNull.Value) &&
                    (String.Compare(rowView.Row[oldField].ToString(), rowView.Row[newField].ToString(), true) != 0)
                    )
                {
                    return new SolidColorBrush(Colors.Red);
                }
            }
            return new SolidColorBrush(Colors.Black);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null because a colour cannot be turned back into row data; the binding works
            // in one direction only.
            return null;
        }
    }
}
