// PLACEHOLDER: to be written (issue 5)
using System.Collections.Generic;
namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo { public static void SetLicense(string key) { } }
    public class ExcelCell { public object Value { get; set; } }
    public class ExcelRow { public List<ExcelCell> Cells { get; } = new List<ExcelCell>(); }
    public class ExcelWorksheet { public List<ExcelRow> Rows { get; } = new List<ExcelRow>(); }
    public class ExcelFile
    {
        public List<ExcelWorksheet> Worksheets { get; } = new List<ExcelWorksheet>();
        public static ExcelFile Load(string path) { throw new System.NotImplementedException(); }
    }
}
