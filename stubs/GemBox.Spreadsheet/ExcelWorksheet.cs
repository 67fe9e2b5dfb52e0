// Stand-in for the spreadsheet library's worksheets, rows and cells, over NPOI (see ExcelFile):
// plain in-memory values; rows and cells come into being when first indexed.
using System.Collections;
using System.Collections.Generic;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// The worksheets of a workbook, in order.
    /// </summary>
    public class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly List<ExcelWorksheet> items = new List<ExcelWorksheet>();

        public ExcelWorksheet this[int index] => items[index];

        public int Count => items.Count;

        /// <summary>
        /// Adds an empty worksheet at the end.
        /// </summary>
        public ExcelWorksheet Add(string name)
        {
            ExcelWorksheet ws = new ExcelWorksheet(name);
            items.Add(ws);
            return ws;
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A worksheet: a name and its rows from the first (index 0).
    /// </summary>
    public class ExcelWorksheet
    {
        internal ExcelWorksheet(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public ExcelRowCollection Rows { get; } = new ExcelRowCollection();
    }

    /// <summary>
    /// The rows of a worksheet, enumerated from the first up to the last used one (blank rows
    /// between them included). Indexing past the end adds the rows up to that index.
    /// </summary>
    public class ExcelRowCollection : IEnumerable<ExcelRow>
    {
        private readonly List<ExcelRow> items = new List<ExcelRow>();

        public ExcelRow this[int index]
        {
            get
            {
                while (items.Count <= index)
                    items.Add(new ExcelRow());
                return items[index];
            }
        }

        public int Count => items.Count;

        public IEnumerator<ExcelRow> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A row.
    /// </summary>
    public class ExcelRow
    {
        public ExcelCellCollection Cells { get; } = new ExcelCellCollection();
    }

    /// <summary>
    /// The cells of a row. Indexing past the end adds empty cells up to that index.
    /// </summary>
    public class ExcelCellCollection
    {
        private readonly List<ExcelCell> items = new List<ExcelCell>();

        public ExcelCell this[int index]
        {
            get
            {
                while (items.Count <= index)
                    items.Add(new ExcelCell());
                return items[index];
            }
        }

        public int Count => items.Count;
    }

    /// <summary>
    /// A cell; Value is null when the cell is blank.
    /// </summary>
    public class ExcelCell
    {
        public object Value { get; set; }
    }
}
