/*
 * Enables a control only when the bound flag is a boxed sbyte equal to 0.
 */
using System;
using System.Windows.Data;

namespace Beldevo.Year_2021_Rep.Module.nfsjbgl
{
    class SelectedToEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SByte)
            {
                SByte n = (SByte)value;
                if (n == 0)
                    return true;
                else
                    return false;
            }
            else
            {
                // A value of any other type, even an int 0, gives false.
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack throws, so the binding must never write a value back.
            throw new NotSupportedException();
        }
    }
}
