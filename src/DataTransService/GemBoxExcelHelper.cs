using System;
using System.Collections.Generic;
using System.Data;
using GemBox.Spreadsheet;

namespace Beldevo.Year_2021_Rep.DataTransService
{
    /// <summary>
    /// Excel export.
    /// </summary>
    public static class GemBoxExcelHelper
    {
        /// <summary>
        /// 导出Excel: one sheet a table, named by sheetNames in the same order; the first row holds
        /// the column names and each table row follows as a row. The format follows the file
        /// name's extension (.xls unless it ends in .xlsx). options is not used (the caller passes null).
        /// </summary>
        public static void ExportToExcel(string fileName, List<DataTable> tables, string[] sheetNames, object options)
        {
            ExcelFile ef = new ExcelFile();
            for (int i = 0; i < tables.Count; i++)
            {
                DataTable table = tables[i];
                ExcelWorksheet ws = ef.Worksheets.Add(sheetNames[i]);
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    ws.Rows[0].Cells[c].Value = table.Columns[c].ColumnName;
                }
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        object value = table.Rows[r][c];
                        ws.Rows[r + 1].Cells[c].Value = value == DBNull.Value ? null : value;
                    }
                }
            }
            ef.Save(fileName);
        }
    }
}
