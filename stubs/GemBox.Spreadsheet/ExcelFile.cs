// Stand-in for the spreadsheet library's ExcelFile, over NPOI: the workbook is held as plain
// worksheets of cell values, read from and written to a file through NPOI.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// A workbook.
    /// </summary>
    public class ExcelFile
    {
        public ExcelWorksheetCollection Worksheets { get; } = new ExcelWorksheetCollection();

        /// <summary>
        /// Reads an .xls or .xlsx file (the format is taken from the content). A cell holds a
        /// string, a double, a DateTime (date-formatted numbers), a bool, or null when blank;
        /// a formula cell holds its cached result.
        /// </summary>
        public static ExcelFile Load(string path)
        {
            ExcelFile ef = new ExcelFile();
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IWorkbook workbook = WorkbookFactory.Create(fs))
            {
                for (int s = 0; s < workbook.NumberOfSheets; s++)
                {
                    ISheet sheet = workbook.GetSheetAt(s);
                    ExcelWorksheet ws = ef.Worksheets.Add(sheet.SheetName);
                    for (int r = 0; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        ExcelRow excelRow = ws.Rows[r];
                        for (int c = 0; row != null && c < row.LastCellNum; c++)
                        {
                            ICell cell = row.GetCell(c);
                            if (cell != null)
                                excelRow.Cells[c].Value = ReadValue(cell);
                        }
                    }
                }
            }
            return ef;
        }

        private static object ReadValue(ICell cell)
        {
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes the workbook: .xlsx when the path ends so, otherwise .xls. Numbers are written
        /// as numbers, DateTime as a formatted date, bool as bool, null as a blank cell and any
        /// other value as its text.
        /// </summary>
        public void Save(string path)
        {
            using (IWorkbook workbook = path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook())
            {
                ICellStyle dateStyle = workbook.CreateCellStyle();
                dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
                foreach (ExcelWorksheet ws in Worksheets)
                {
                    ISheet sheet = workbook.CreateSheet(ws.Name);
                    for (int r = 0; r < ws.Rows.Count; r++)
                    {
                        IRow row = sheet.CreateRow(r);
                        for (int c = 0; c < ws.Rows[r].Cells.Count; c++)
                        {
                            object value = ws.Rows[r].Cells[c].Value;
                            if (value == null)
                                continue;
                            ICell cell = row.CreateCell(c);
                            TypeCode code = Type.GetTypeCode(value.GetType());
                            if (code == TypeCode.DateTime)
                            {
                                cell.SetCellValue((DateTime)value);
                                cell.CellStyle = dateStyle;
                            }
                            else if (code == TypeCode.Boolean)
                                cell.SetCellValue((bool)value);
                            else if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                                cell.SetCellValue(Convert.ToDouble(value));
                            else
                                cell.SetCellValue(value.ToString());
                        }
                    }
                }
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
            }
        }
    }
}
