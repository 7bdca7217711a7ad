// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel): Excel is a host program these machines lack.
// It holds only the members that the client's ExcelHelper calls. Workbooks live in memory: a sheet keeps the cells it is given,
// ranges are A1 references ("B3", "A1:C4"), inserting shifts the cells below down and the ranges on them with them, as Excel
// moves its references; copy and paste-special copy cell values.
// Nothing is shown and no file is read or written: Open only checks that the template file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlInsertShiftDirection { xlShiftDown, xlShiftToRight }

    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove, xlFormatFromRightOrBelow }

    public enum XlPasteType { xlPasteAll, xlPasteValues }

    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public bool Visible { get; set; }

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; private set; }

        /// <summary>The cells last copied; setting CutCopyMode to 0 clears them.</summary>
        internal Range Clipboard { get; set; }

        public int CutCopyMode
        {
            get { return Clipboard == null ? 0 : 1; }
            set { if (value == 0) Clipboard = null; }
        }

        internal Worksheet ActiveSheet { get; set; }

        /// <summary>All rows of the active sheet.</summary>
        public Range Rows
        {
            get { return new Range(ActiveSheet, 1, 1, Worksheet.MaxRows, Worksheet.MaxColumns); }
        }
    }

    public class Workbooks
    {
        private readonly Application application;

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        public Workbook Add(object template)
        {
            Workbook workbook = new Workbook(application);
            application.ActiveSheet = (Worksheet)workbook.Worksheets[1];
            return workbook;
        }

        public Workbook Open(string filename, object updateLinks, object readOnly, object format, object password, object writeResPassword,
            object ignoreReadOnlyRecommended, object origin, object delimiter, object editable, object notify, object converter,
            object addToMru, object local, object corruptLoad)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("The workbook could not be found", filename);
            return Add(filename);
        }
    }

    public class Workbook
    {
        internal Workbook(Application application)
        {
            Worksheets = new Sheets();
            for (int i = 1; i <= 3; i++)
                Worksheets.Add(new Worksheet(application));
        }

        public Sheets Worksheets { get; private set; }
    }

    public class Sheets
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        internal void Add(Worksheet sheet)
        {
            sheets.Add(sheet);
        }

        /// <summary>The sheet at a 1-based index.</summary>
        public object this[object index]
        {
            // Only a number works as the index. A sheet name, which Excel also accepts, fails to
            // convert here.
            get { return sheets[Convert.ToInt32(index) - 1]; }
        }
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        /// <summary>The values of the cells set so far, by (row, column).</summary>
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        /// <summary>The ranges made on this sheet, which move down with their cells.</summary>
        internal readonly List<WeakReference> Ranges = new List<WeakReference>();

        internal Worksheet(Application application)
        {
            Application = application;
        }

        internal Application Application { get; private set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, MaxRows, MaxColumns); }
        }

        public Range get_Range(object cell1, object cell2)
        {
            Range first = Parse(Convert.ToString(cell1));
            if (cell2 == null || cell2 == Type.Missing)
                return first;
            Range second = Parse(Convert.ToString(cell2));
            return new Range(this, Math.Min(first.Row, second.Row), Math.Min(first.Column, second.Column),
                Math.Max(first.LastRow, second.LastRow), Math.Max(first.LastColumn, second.LastColumn));
        }

        private Range Parse(string address)
        {
            string[] parts = (address ?? "").Replace("$", "").ToUpperInvariant().Split(':');
            int[] first = ParseCell(parts[0], address);
            int[] last = parts.Length > 1 ? ParseCell(parts[1], address) : first;
            return new Range(this, Math.Min(first[0], last[0]), Math.Min(first[1], last[1]), Math.Max(first[0], last[0]), Math.Max(first[1], last[1]));
        }

        private static int[] ParseCell(string cell, string address)
        {
            int column = 0, i = 0;
            while (i < cell.Length && cell[i] >= 'A' && cell[i] <= 'Z')
                column = column * 26 + (cell[i++] - 'A' + 1);
            int row;
            if (column == 0 || column > MaxColumns || !int.TryParse(cell.Substring(i), out row) || row < 1 || row > MaxRows)
                throw new ArgumentException(string.Format("'{0}' is not a cell reference", address));
            return new[] { row, column };
        }

        /// <summary>Moves the cells at or below firstRow, within the columns given, down by count rows.</summary>
        internal void ShiftDown(int firstRow, int firstColumn, int lastColumn, int count)
        {
            var moving = Values.Where(cell => cell.Key.Item1 >= firstRow && cell.Key.Item2 >= firstColumn && cell.Key.Item2 <= lastColumn)
                .OrderByDescending(cell => cell.Key.Item1).ToList();
            foreach (var cell in moving)
            {
                Values.Remove(cell.Key);
                // A cell pushed past the last row is dropped; Excel refuses an insert that would
                // push filled cells off the sheet.
                if (cell.Key.Item1 + count <= MaxRows)
                    Values[Tuple.Create(cell.Key.Item1 + count, cell.Key.Item2)] = cell.Value;
            }
            foreach (Range range in Ranges.Select(reference => reference.Target).OfType<Range>())
                if (range.Row >= firstRow && range.Column >= firstColumn && range.LastColumn <= lastColumn)
                    range.MoveDown(count);
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
            sheet.Ranges.Add(new WeakReference(this));
        }

        internal void MoveDown(int count)
        {
            Row += count;
            LastRow += count;
        }

        /// <summary>First row (1-based).</summary>
        public int Row { get; private set; }

        /// <summary>First column (1-based).</summary>
        public int Column { get; private set; }

        internal int LastRow { get; private set; }

        internal int LastColumn { get; private set; }

        public Range Cells { get { return this; } }

        /// <summary>The cell at a 1-based row and column relative to this range.</summary>
        public object this[object rowIndex, object columnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(rowIndex) - 1, column = Column + Convert.ToInt32(columnIndex) - 1;
                return new Range(sheet, row, column, row, column);
            }
        }

        /// <summary>The value of the first cell; setting it sets every cell of the range.</summary>
        public object Value2
        {
            get
            {
                object value;
                // For a range of several cells this gives only the first cell's value, where Excel
                // gives a two-dimensional array.
                return sheet.Values.TryGetValue(Tuple.Create(Row, Column), out value) ? value : null;
            }
            set
            {
                for (int row = Row; row <= LastRow; row++)
                    for (int column = Column; column <= LastColumn; column++)
                        Set(row, column, value);
            }
        }

        public Range EntireRow
        {
            get { return new Range(sheet, Row, 1, LastRow, Worksheet.MaxColumns); }
        }

        /// <summary>The region of set cells around the first cell: the bounds of all the sheet's set cells.</summary>
        public Range CurrentRegion
        {
            get
            {
                // Excel stops the region at the empty rows and columns around this cell; here
                // distant set cells count too.
                if (sheet.Values.Count == 0)
                    return new Range(sheet, Row, Column, Row, Column);
                var keys = sheet.Values.Keys;
                return new Range(sheet, keys.Min(k => k.Item1), keys.Min(k => k.Item2), keys.Max(k => k.Item1), keys.Max(k => k.Item2));
            }
        }

        public Range get_Offset(object rowOffset, object columnOffset)
        {
            int rows = Convert.ToInt32(rowOffset), columns = Convert.ToInt32(columnOffset);
            return new Range(sheet, Row + rows, Column + columns, LastRow + rows, LastColumn + columns);
        }

        /// <summary>Inserts blank cells in the place of this range, moving the cells below down; this range moves with its cells.</summary>
        public object Insert(XlInsertShiftDirection shift, XlInsertFormatOrigin copyOrigin)
        {
            if (shift != XlInsertShiftDirection.xlShiftDown)
                throw new NotSupportedException("Only xlShiftDown is supported by this stand-in");
            sheet.ShiftDown(Row, Column, LastColumn, LastRow - Row + 1);
            return true;
        }

        /// <summary>Copies this range's cells to the application's clipboard.</summary>
        public object Copy(object destination)
        {
            // The destination is ignored; Excel copies straight to it when one is given.
            sheet.Application.Clipboard = new Range(sheet, Row, Column, LastRow, LastColumn);
            foreach (var cell in sheet.Values.Where(c => c.Key.Item1 >= Row && c.Key.Item1 <= LastRow && c.Key.Item2 >= Column && c.Key.Item2 <= LastColumn))
                sheet.Application.Clipboard.copied[Tuple.Create(cell.Key.Item1 - Row, cell.Key.Item2 - Column)] = cell.Value;
            return true;
        }

        private readonly Dictionary<Tuple<int, int>, object> copied = new Dictionary<Tuple<int, int>, object>();

        /// <summary>Pastes the clipboard's cells with this range's first cell as their top left.</summary>
        public object PasteSpecial(XlPasteType paste, XlPasteSpecialOperation operation, object skipBlanks, object transpose)
        {
            // Paste type, operation, skipBlanks and transpose are ignored, so only values are
            // pasted; Excel honours all four.
            Range clipboard = sheet.Application.Clipboard;
            if (clipboard == null)
                throw new InvalidOperationException("Nothing has been copied");
            for (int row = 0; row <= clipboard.LastRow - clipboard.Row; row++)
                for (int column = 0; column <= clipboard.LastColumn - clipboard.Column; column++)
                {
                    object value;
                    clipboard.copied.TryGetValue(Tuple.Create(row, column), out value);
                    Set(Row + row, Column + column, value);
                }
            return true;
        }

        private void Set(int row, int column, object value)
        {
            if (value == null)
                sheet.Values.Remove(Tuple.Create(row, column));
            else
                sheet.Values[Tuple.Create(row, column)] = value;
        }
    }
}
