/*
 * Turns a 0/1 flag into one of two kinds of text, chosen by the converter parameter, and back
 * again. With "state" it shows the current state: 0 becomes 禁用 (disabled) and 1 becomes 在用 (in
 * use). With "text" it shows the opposite action: 0 becomes 启用 (enable) and 1 becomes 禁用
 * (disable).
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Beldevo.Year_2021_Rep.Module.nfsjbgl
{
    /// <summary>
    /// 转换器：的目的就是为了做到显示值与实际数据相反。
    /// </summary>
    public class NFSJSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be set, because ToString on a null parameter throws. Any
            // parameter other than "state" or "text" returns null.
            switch (parameter.ToString())
            {
                case "state":
                    if (value == null)
                    {
                        return "禁用";
                    }
                    else 
                    {
                        // Convert.ToByte throws for values outside 0 to 255 or for non-numeric
                        // text, such as 300 or an sbyte of -1. A value such as 2 falls through to
                        // break and returns null.
                        if (System.Convert.ToByte(value) == 0)
                        {
                            return "禁用";
                        }
                        else if (System.Convert.ToByte(value) == 1)
                        {
                            return "在用";
                        }
                    }
                    break;
                case "text":
                    if (value != null)
                    {
                        if (System.Convert.ToByte(value) == 0)
                        {
                            return "启用";
                        }
                        else if (System.Convert.ToByte(value) == 1)
                        {
                            return "禁用";
                        }
                    }
                    else 
                    {
                        // A null value counts as 0 here, which gives 启用.
                        return "启用";
                    }
                    break;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Maps each label back to its flag as a boxed int. A label not listed for the
            // parameter returns null.
            switch (parameter.ToString())
            {
                case "state":
                    if (value == null)
                    {
                        return 0;
                    }
                    else 
                    {
                        switch (value.ToString())
                        {
                            case "禁用":
                                return 0;
                            case "在用":
                                return 1;
                        }
                    }
                    break;
                case "text":
                    if (value != null)
                    {
                        switch (value.ToString())
                        {
                            case "禁用":
                                return 1;
                            case "启用":
                                return 0;
                        }
                    }
                    else 
                    {
                        // Under "text" a null label maps to 1, while under "state" it maps to 0,
                        // which matches how Convert reads null.
                        return 1;
                    }
                    break;
            }
            return null;
        }
    }
}
