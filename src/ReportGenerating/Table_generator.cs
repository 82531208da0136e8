/*
 * Prints a table split across the fixed-height lists of a spreadsheet, repeating the header at the
 * top of each list. The caller fills the public layout and content fields beforehand.
 * GenerateTable works out how many rows fit on the first and later lists, prints each list's
 * header and row slice, and returns where the table ended. Cells marked in forRedPaint become a
 * per-row flag matrix for the content rows, and the list is cleared at the end.
 */
using System.Collections.Generic;

using SpreadsheetWorks;

namespace ReportGenerating
{
	public abstract class Table_generator
	{
		protected ISpreadsheetDocument SpreadsheetWorksLink;
		public int start_row, start_column;
		public int start_list;
		public int content_last_row;
		public int next_lists_start_row;
		public int cellsCountForStdListHeight;
		public int header_height, content_row_height;
		public int[] columns_widths;
		public string[] columns_numberFormats;
		public string[] header_content;
		public string[][] table_content;
		public string[] sample_content;
		public int sampleContentLength;
		public List<ForRedPaint> forRedPaint;
		protected virtual void ProcessPendingUiEvents()
		{
		}

		private bool[][] forRedPaintBinMatrix;

		public void GenerateTable(bool printSampleContent, int start_list, int start_offset_at_list, int start_col, out int reachedList, out int reachedRowIndexAtList)
		{
			this.start_list = start_list;
			start_row = start_offset_at_list;
			start_column = start_col;


			// Counts rows of height content_row_height that fit below the header, up to
			// content_last_row inclusive. Last row 61, start 20, header 2 and row height 1 give
			// 40; from next_lists_start_row 9 the count is 51. content_row_height must not be
			// zero.
			int rowsInFirstList = (content_last_row - start_row - header_height + 1) / content_row_height;
			int rowsInNextList = (content_last_row - next_lists_start_row - header_height + 1) / content_row_height;
			int surplus_rows;
			int currentListNumber = this.start_list;
			int currentRowIndexAtGlobalTable = 0;
			int fullNextLists;

			int rowCount = printSampleContent ? sampleContentLength : table_content.Length;


			// Continuing the example, 100 rows leave 60 after the first list: one full next list
			// of 51 and 9 surplus rows on a third list. If rowsInNextList is zero, this branch
			// throws DivideByZeroException.
			if (rowCount <= rowsInFirstList)
			{
				fullNextLists = 0;
				surplus_rows = 0;
				rowsInFirstList = rowCount;
			}
			else
			{
				fullNextLists = (rowCount - rowsInFirstList) / rowsInNextList;
				surplus_rows = (rowCount - rowsInFirstList) % rowsInNextList;
			}

			// Built even for sample output. Each forRedPaint entry must fall inside rowCount rows
			// and header_content.Length columns, or indexing throws.
			forRedPaintBinMatrix = ForRedPaint.ListOfXY_to2dBoolArray(forRedPaint, rowCount, header_content.Length);

			//first list
			PrintTableWithContentRange(currentListNumber, start_row, currentRowIndexAtGlobalTable, rowsInFirstList, printSampleContent);
			currentRowIndexAtGlobalTable += rowsInFirstList;

			//othere lists
			if (fullNextLists > 0)
			{
				for (int nextList = 0; nextList < fullNextLists; nextList++)
				{
					currentListNumber++;
					PrintTableWithContentRange(currentListNumber, next_lists_start_row, currentRowIndexAtGlobalTable, rowsInNextList, printSampleContent);
					currentRowIndexAtGlobalTable += rowsInNextList;
					ProcessPendingUiEvents();
				}
			}

			//residual list
			if (surplus_rows > 0)
			{
				currentListNumber++;
				PrintTableWithContentRange(currentListNumber, next_lists_start_row, currentRowIndexAtGlobalTable, surplus_rows, printSampleContent);
			}

			reachedList = currentListNumber;
			// The returned row is just below the last table row on the last page used; with no
			// remainder that page is a full later page.
			if (fullNextLists > 0 || surplus_rows > 0)
			{
				// In the example above this gives 9 + 2 + 9 = 20.
				reachedRowIndexAtList = next_lists_start_row + header_height + (surplus_rows > 0 ? surplus_rows : rowsInNextList) * content_row_height;
			}
			else
			{
				reachedRowIndexAtList = start_row + header_height + rowsInFirstList * content_row_height;
			}

			// Cleared so marks apply to this call only.
			forRedPaint.Clear();
		}

		private void PrintTableWithContentRange(int listNumber, int startRowNumberAtCurrentList, int outputOffset, int outputCount, bool printSampleContent)
		{
			// Each list starts at a multiple of cellsCountForStdListHeight, which is how the
			// header repeats on every list.
			int absoluteRowStart = startRowNumberAtCurrentList + listNumber * cellsCountForStdListHeight;
			PrintHeader(absoluteRowStart);
			PrintContentRange(absoluteRowStart + header_height, outputOffset, outputCount, printSampleContent);
		}

		protected virtual void PrintHeader(int startRowNumber)
		{
			SpreadsheetWorksLink.JustPrintTableRow(start_column, startRowNumber, header_content, columns_widths, header_height);
		}

		private void PrintContentRange(int startRowNumber, int outputOffset, int outputCount, bool printSampleContent)
		{
			if (printSampleContent)
			{
				for (int row = outputOffset; row < outputOffset + outputCount; row++)
				{
					PrintSampleContentRow(startRowNumber + row - outputOffset, row);
				}
			}
			else
			{
				for (int row = outputOffset; row < outputOffset + outputCount; row++)
				{
					PrintContentRow(startRowNumber + row - outputOffset, row);
				}
			}
		}

		private void PrintSampleContentRow(int startRowNumber, int realTableRowNumber)
		{
			// Writes the zero-based global row index into the first sample cell; the shared array
			// keeps the last value after the call.
			if (sample_content.Length > 0) sample_content[0] = realTableRowNumber.ToString();
			SpreadsheetWorksLink.JustPrintTableRow(start_column, startRowNumber, sample_content, columns_widths, content_row_height);
		}

		private void PrintContentRow(int startRowNumber, int realTableRowNumber)
		{
			// Passes this row's flag array so the marked cells are painted.
			SpreadsheetWorksLink.JustPrintTableRowWithNumberFormatsAndRedPaint(start_column, startRowNumber, table_content[realTableRowNumber], 
				columns_widths, content_row_height, columns_numberFormats, forRedPaintBinMatrix[realTableRowNumber]);
		}
	}

	public class ForRedPaint
	{
		public int col, row;
		public ForRedPaint(int col, int row)
		{
			this.col = col;
			this.row = row;
		}

		/// <summary>
		/// Creates a rows-by-cols matrix of false values, then sets each listed cell. Duplicate
		/// entries just set the same flag again.
		/// </summary>
		public static bool[][] ListOfXY_to2dBoolArray(List<ForRedPaint> forRedPaintList, int rows, int cols)
		{
			bool[][] result = new bool[rows][];
			for (int row = 0; row < result.Length; row++)
			{
				result[row] = new bool[cols];
				for (int col = 0; col < cols; col++)
				{
					result[row][col] = false;
				}
			}
			foreach (ForRedPaint element in forRedPaintList)
			{
				result[element.row][element.col] = true;
			}
			return result;
		}
	}

}
