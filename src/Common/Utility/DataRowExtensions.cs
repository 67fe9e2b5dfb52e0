/*
 * Typed reading of data-row columns, used to map query rows onto models.
 */
using System;
using System.Data;

namespace Beldevo.Year_2021_Rep.Common.Utility
{
    public static class DataRowExtensions
    {
        /// <summary>
        /// The column's value as T; DBNull gives default(T).
        /// </summary>
        public static T Get<T>(this DataRow row, string column)
        {
            object value = row[column];
            if (value == null || value == DBNull.Value)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            // Other types are converted, e.g. a long 5 read as int gives 5; a value that can't be
            // converted throws.
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
