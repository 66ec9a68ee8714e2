// Stand-in for the Excel program behind Microsoft.Office.Interop.Excel, which cannot be had here:
// it keeps the workbook the station fills in memory and shows nothing. Only the members that
// CommonFunction.OpenDeviceExampleExcel calls exist.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public string Caption { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>The cells of the active sheet.</summary>
        public Range Cells
        {
            get { return Workbooks.Active.Active.Cells; }
        }
    }

    public class Workbooks
    {
        private readonly List<_Workbook> books = new List<_Workbook>();
        internal _Workbook Active;

        public _Workbook Add(object template)
        {
            _Workbook book = new _Workbook();
            books.Add(book);
            Active = book;
            return book;
        }

        /// <summary>Index from 1, as in Excel.</summary>
        public _Workbook this[int index]
        {
            get { return books[index - 1]; }
        }
    }

    public class _Workbook
    {
        internal _Worksheet Active = new _Worksheet();

        public void Activate() { }

        public Sheets Worksheets
        {
            get { return new Sheets(Active); }
        }
    }

    public class Sheets
    {
        private readonly List<_Worksheet> sheets;

        internal Sheets(_Worksheet sheet)
        {
            sheets = new List<_Worksheet> { sheet };
        }

        /// <summary>Index from 1, as in Excel.</summary>
        public object this[int index]
        {
            get { return sheets[index - 1]; }
        }
    }

    public class _Worksheet
    {
        public string Name { get; set; }
        public Range Cells { get; } = new Range(new Dictionary<string, object>(), 1, 1, 1, 1);

        public void Activate() { }

        /// <summary>The block between two cells, as worksheet.Range[a, b].</summary>
        public RangeSelector Range
        {
            get { return new RangeSelector(Cells); }
        }
    }

    public class RangeSelector
    {
        private readonly Range cells;

        internal RangeSelector(Range cells)
        {
            this.cells = cells;
        }

        public Range this[object first, object last]
        {
            get
            {
                Range a = (Range)first;
                Range b = (Range)last;
                return new Range(cells.Values, a.Row, a.Column, b.Row, b.Column);
            }
        }
    }

    public class Range
    {
        internal readonly Dictionary<string, object> Values;
        internal readonly int Row, Column, LastRow, LastColumn;

        internal Range(Dictionary<string, object> values, int row, int column, int lastRow, int lastColumn)
        {
            Values = values;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        /// <summary>A cell, from 1; assigning to it stores the cell's value.</summary>
        public dynamic this[object row, object column]
        {
            get { return new Range(Values, (int)row, (int)column, (int)row, (int)column); }
            set { Values[row + "," + column] = value; }
        }

        public Range Columns
        {
            get { return this; }
        }

        public object Select() { return true; }

        public object AutoFit() { return true; }
    }
}
