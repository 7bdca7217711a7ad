/*
 * Drives a hidden Excel instance through COM interop to fill a workbook. The constructor opens a
 * template file, or a blank workbook when no name is given, and selects one worksheet. The methods
 * then write cell values by range name or by row and column, read a named range's position, and
 * duplicate template rows. Alerts are switched off so operations run without prompts, and
 * MakeExcelVisible hands the result to the user.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using MSExcel = Microsoft.Office.Interop.Excel;
using fennevia.AFM.Shared;


namespace fennevia.AFM.Client
{
	internal class ExcelHelper
	{
		#region Private Members

		private MSExcel.Application ExcelApplication { get; set; }
		private MSExcel.Workbook CurrentWorkbook { get; set; }

		private MSExcel.Sheets CurrentWorksheets { get; set; }
		private MSExcel.Worksheet CurrentWorksheet { get; set; }

		private MSExcel.Range CurrentRegion { get; set; }

		#endregion

		#region Constructor

		public ExcelHelper(string templateFilename)
			:this(templateFilename, 1)
		{ }

		public ExcelHelper(string templateFilename, int sheetIndex)
		{
			this.ExcelApplication = new MSExcel.Application();
			this.ExcelApplication.Visible = false;

			//open the excel file
			if (!string.IsNullOrEmpty(templateFilename))
			{
				this.CurrentWorkbook = this.ExcelApplication.Workbooks.Open(templateFilename,
				Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
				Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
			}
			else
			{
				this.CurrentWorkbook = this.ExcelApplication.Workbooks.Add(Type.Missing);
			}
			

			this.CurrentWorksheets = this.CurrentWorkbook.Worksheets;
			// sheetIndex is 1-based, as in the interop collections, and the one-argument
			// constructor picks the first sheet.
			this.CurrentWorksheet = (MSExcel.Worksheet)this.CurrentWorksheets[sheetIndex];
			this.CurrentRegion = this.ExcelApplication.Rows.CurrentRegion;
			this.ExcelApplication.DisplayAlerts = false;
		}
		#endregion



		public void SetCellValue(string rangeName, object value)
		{
			MSExcel.Range range = this.CurrentWorksheet.get_Range(rangeName, Type.Missing);
			if (range != null && range.Cells != null)
			{
				range.Cells.Value2 = value;
			}
		}


		public int GetCellColumn(string rangeName)
		{
			MSExcel.Range range = this.CurrentWorksheet.get_Range(rangeName, Type.Missing);
			if (range != null)
				return range.Column;
			// Zero means no range, since real rows and columns start at 1.
			return 0;
		}


		public int GetCellRow(string rangeName)
		{
			MSExcel.Range range = this.CurrentWorksheet.get_Range(rangeName, Type.Missing);
			if (range != null)
				return range.Row;
			return 0;
		}


		public void SetCellValue(int row, int column, object value)
		{
			MSExcel.Range range = (MSExcel.Range)this.CurrentWorksheet.Cells[row, column];
			if (range != null)
				range.Value2 = value;
		}


		public void InsertNewRow(MSExcel.Range cell)
		{
			//get the whole row for this range
			cell = cell.EntireRow;
			cell.Insert(MSExcel.XlInsertShiftDirection.xlShiftDown, MSExcel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);
		}


		public void CopyRange(string rangeName, int count)
		{
			MSExcel.Range range = this.CurrentWorksheet.get_Range(rangeName, Type.Missing);
			if (range != null)
			{
				MSExcel.Range entireRow = range.EntireRow;

				// Inserts count - 1 rows above the named range and pastes the range into each one,
				// so the range appears count times in total. A count of 0 or 1 copies nothing.
				for (int i = 0; i < count - 1; i++)
				{
					entireRow.Insert(MSExcel.XlInsertShiftDirection.xlShiftDown, MSExcel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);
					range.Copy(Type.Missing);

					// After the insert the original range has moved down one row, so the row just
					// above it is the blank row that was inserted.
					MSExcel.Range rangeRef = range.get_Offset(-1, 0);
					Debug.WriteLine(string.Format("Range row: {0}. Inserted range row: {1}", range.Row, rangeRef.Row));

					rangeRef.PasteSpecial(MSExcel.XlPasteType.xlPasteAll, MSExcel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
				}
			}

			// Clears the copy marquee; this runs even when no copy was made.
			this.ExcelApplication.CutCopyMode = 0;
		}


		public void MakeExcelVisible()
		{
			this.ExcelApplication.Visible = true;
		}
	}
}
