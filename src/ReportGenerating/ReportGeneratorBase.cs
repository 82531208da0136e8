/*
 * Base for report generators that lay a protocol out on a spreadsheet as a stack of fixed-height
 * lists (pages) of cells. InitBase must run first: it stores the document link and settings and
 * copies the layout values, which ProtocolInit then applies as document defaults. Subclasses move
 * a cursor of list, row and column through the content zone, convert between list-relative and
 * absolute rows, and place images at offsets computed from row and column sizes. PostProcess ends
 * the run: it sets the print area from the cursor's list and, for OpenOffice output, resizes empty
 * rows and columns so each page fills a fixed size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReportGenerating
{
	public abstract class ReportGeneratorBase
	{
		protected SpreadsheetWorks.ISpreadsheetDocument SpreadsheetWorksLink;
		protected ProtocolSettings ProtocolSettings;

		public const string HeaderTextNoImageFirstCol = "B";
		public const string HeaderTextNoImageLastCol = "AG";
		public const string HeaderTextWithImageFirstCol = "B";
		public const string HeaderTextWithImageLastCol = "W";
		public const string HeaderImageFirstCol = "X";
		public const string HeaderImageLastCol = "AG";
		public const int HeaderTextFirstColIndex = 1; // B
		public const int HeaderImageFirstColIndex = 23; // X
		public const int HeaderImageLastColIndex = 32; // AG
		/// <summary>
		/// Height of the header image box, counted in rows from the first row of a list.
		/// </summary>
		public const int HeaderRangeRowsCount = 4;
		/// <summary>
		/// Added to the header image's top offset.
		/// </summary>
		public const int HeaderImageVerticalOffsetMmMul100 = 43;

		/// <summary>
		/// Cursor state shared by the helpers below: CursorList is the list (page) index,
		/// CursorRowAtList the row inside it, and CursorCol the column to write next.
		/// </summary>
		protected int CursorList;
		protected int CursorRowAtList;
		protected int CursorCol;

		public int PrintScale { get; private set; }
		public int CellsCountForStdListHeight { get; private set; }
		public int CellsCountForStdListWidth { get; private set; }
		public int CellsStdHeightInMmMul100 { get; private set; }
		public int CellsStdWidthInMmMul100 { get; private set; }
		public double CellsStdWidthInPoints_ForExcel { get; private set; }
		public double DefaultRowHeight { get; private set; }
		public double DefaultColWidth { get; private set; }


		public double CellsRealSizeAndCalcSizeDifferAtCell { get; private set; }

		public int ContentStartRow { get; private set; }
		public int ContentLastRow { get; private set; }

		public string DefaultFontName { get; private set; }
		public float DefaultFontHeight { get; private set; }
		
		protected ReportGeneratorBase()
		{
		}

		/// <summary>
		/// Must run before any other member, because every other method reads SpreadsheetWorksLink
		/// or the copied grid sizes. Calling them first finds the link null and the sizes zero.
		/// </summary>
		protected void InitBase(SpreadsheetWorks.ISpreadsheetDocument spreadsheetWorksLink, ProtocolSettings protocolSettings)
		{
			SpreadsheetWorksLink = spreadsheetWorksLink;
			ProtocolSettings = protocolSettings;
			PrintScale = ProtocolSettings.PrintScale;
			CellsCountForStdListHeight = ProtocolSettings.CellsCountForStdListHeight;
			CellsCountForStdListWidth = ProtocolSettings.CellsCountForStdListWidth;
			CellsStdHeightInMmMul100 = ProtocolSettings.CellsStdHeightInMmMul100;
			CellsStdWidthInMmMul100 = ProtocolSettings.CellsStdWidthInMmMul100;
			CellsStdWidthInPoints_ForExcel = ProtocolSettings.CellsStdWidthInPoints_ForExcel;
			DefaultRowHeight = ProtocolSettings.DefaultRowHeight;
			DefaultColWidth = ProtocolSettings.DefaultColWidth;
			CellsRealSizeAndCalcSizeDifferAtCell = ProtocolSettings.CellsRealSizeAndCalcSizeDifferAtCell;
			ContentStartRow = ProtocolSettings.ContentStartRow;
			ContentLastRow = ProtocolSettings.ContentLastRow;
			DefaultFontName = ProtocolSettings.DefaultFontName;
			DefaultFontHeight = ProtocolSettings.DefaultFontHeight;
		}

		/// <summary>
		/// this function must be called by an element of using chain, which implies *table printing* system
		/// </summary>
		protected void ProtocolInit()
		{
			// Takes the sizes and margins from ProtocolSettings directly; after InitBase these
			// equal the copied properties.
			SpreadsheetWorksLink.SetDefaultFontName(DefaultFontName);
			SpreadsheetWorksLink.SetDefaultFontHeight(DefaultFontHeight);
			SpreadsheetWorksLink.SetDefaultRowsHeightsAndColsWidths(ProtocolSettings.DefaultRowHeight, ProtocolSettings.DefaultColWidth, ProtocolSettings.CellsCountForStdListWidth);
			SpreadsheetWorksLink.SetDocumentPrintParams(ProtocolSettings.MarginLeftRight, ProtocolSettings.MarginLeftRight, ProtocolSettings.MarginTopBottom, ProtocolSettings.MarginTopBottom, false, ProtocolSettings.PrintScale);
		}
		

		protected void PostProcess()
		{
			// CursorList is used as the page count here. With 63 rows per list and CursorList 3,
			// the second argument is 188 and AdjustPageSizes runs over pages 0 to 2.
			SpreadsheetWorksLink.SetPrintArea(CellsCountForStdListWidth - 1, (CursorList * CellsCountForStdListHeight) - 1, CellsCountForStdListHeight);
			if (SpreadsheetWorksLink.IsOpenOfficeGenerator())
			{
				AdjustPageSizes(CursorList);
			}
		}

		private void AdjustPageSizes(int totalPages)
		{
			// Fixed page dimensions minus both margins. The value built from the top/bottom margin
			// is the target for each page's summed row heights, and the other is the target for
			// the shared column widths. With the OpenOffice margins of 650 and 1800, these come to
			// 28400 and 17400.
			int printableWidth = 29700 - 2 * ProtocolSettings.MarginTopBottom;
			int printableHeight = 21000 - 2 * ProtocolSettings.MarginLeftRight;

			for (int page = 0; page < totalPages; page++)
			{
				// Rows are adjusted per page because each page is summed on its own. Columns are
				// shared by all pages, so they are adjusted once.
				AdjustPageRowHeights(page, printableWidth);
			}

			AdjustPageColWidths(totalPages, printableHeight);
		}

		private void AdjustPageRowHeights(int pageIndex, int targetHeightMmMul100)
		{
			int pageStartRow = pageIndex * CellsCountForStdListHeight;
			int pageEndRow = pageStartRow + CellsCountForStdListHeight - 1;

			// Sums every row of the page, filled or not. The difference is then spread only over
			// empty rows, so filled rows keep their heights.
			int currentHeight = 0;
			for (int row = pageStartRow; row <= pageEndRow; row++)
			{
				currentHeight += SpreadsheetWorksLink.GetRowHeightMmMul100(row);
			}

			int diff = targetHeightMmMul100 - currentHeight;
			if (diff == 0) return;

			// Find empty rows within this page
			var emptyRows = new List<int>();
			for (int row = pageStartRow; row <= pageEndRow; row++)
			{
				if (SpreadsheetWorksLink.IsRowEmpty(row, CellsCountForStdListWidth))
				{
					emptyRows.Add(row);
				}
			}

			// With no empty row the page is left as it is, even if it misses the target.
			if (emptyRows.Count == 0) return;

			// Distribute height diff across empty rows
			int deltaPerRow = diff / emptyRows.Count;
			int remainder = Math.Abs(diff % emptyRows.Count);
			int sign = diff > 0 ? 1 : -1;

			for (int i = 0; i < emptyRows.Count; i++)
			{
				int extra = i < remainder ? sign : 0;
				int currentRowHeight = SpreadsheetWorksLink.GetRowHeightMmMul100(emptyRows[i]);
				// Heights are floored at 1, so a large shrink can leave the page taller than the
				// target.
				int newHeight = Math.Max(1, currentRowHeight + deltaPerRow + extra);
				// SetRowHeight uses 1-based row indexing
				SpreadsheetWorksLink.SetRowHeight(emptyRows[i] + 1, newHeight);
			}
		}

		private void AdjustPageColWidths(int totalPages, int targetWidthMmMul100)
		{
			// Sum current col widths
			int totalRows = totalPages * CellsCountForStdListHeight;

			// Column widths are summed once for the whole document, since all pages share the same
			// columns.
			int currentWidth = 0;
			for (int col = 0; col < CellsCountForStdListWidth; col++)
			{
				currentWidth += SpreadsheetWorksLink.GetColWidthMmMul100(col);
			}

			int diff = targetWidthMmMul100 - currentWidth;
			if (diff == 0) return;

			// Find empty columns across the whole document
			var emptyCols = new List<int>();
			for (int col = 0; col < CellsCountForStdListWidth; col++)
			{
				// A column counts as empty only if it is empty over all rows of all pages, as
				// given by totalRows.
				if (SpreadsheetWorksLink.IsColEmpty(col, totalRows))
				{
					emptyCols.Add(col);
				}
			}

			if (emptyCols.Count == 0) return;

			// Distribute width diff across empty columns
			int deltaPerCol = diff / emptyCols.Count;
			int remainder = Math.Abs(diff % emptyCols.Count);
			int sign = diff > 0 ? 1 : -1;

			for (int i = 0; i < emptyCols.Count; i++)
			{
				int extra = i < remainder ? sign : 0;
				int currentColWidth = SpreadsheetWorksLink.GetColWidthMmMul100(emptyCols[i]);
				int newWidth = Math.Max(1, currentColWidth + deltaPerCol + extra);
				// Unlike the row setter above, the column setter is given the zero-based index
				// unchanged.
				SpreadsheetWorksLink.SetColWidth(emptyCols[i], newWidth);
			}
		}

		protected virtual void ProcessPendingUiEvents()
		{
		}

		/// <summary>
		/// here i describe what a cursor is:
		/// cursor points to a cell where we are going to append new content
		///
		///   so, when excessing allowed area. this function increments the position
		/// of our CURSOR.
		/// example:
		/// TOTAL_ALLOWED_ROW_COUNT = 61
		/// cursorRowInCurrentList = 61; procedureResultWithInputValues_61_60 = 0 : currentListNumber NOT incrementd
		/// cursorRowInCurrentList = 60; procedureResultWithInputValues_61_60 = 2 : currentListNumber IS incremented
		/// </summary>
		protected void IncrCursorIfItsNotFits(int heightInCellsToFit)
		{
			// Counts the rows left from the cursor to ContentLastRow inclusive. With
			// ContentLastRow 61 and the cursor at row 58, four rows remain: a block of 4 stays,
			// while a block of 5 moves to ContentStartRow of the next list.
			if ((ContentLastRow - CursorRowAtList + 1) < heightInCellsToFit)
			{
				CursorList++;
				CursorRowAtList = ContentStartRow;
			}
		}

		protected void SetCursorRightInContentZone(int listNumber, int rowNumberAtCurrentList, int cursorCol = -1)
		{
			if (cursorCol > -1)
				CursorCol = cursorCol;
			// Past the content zone, the cursor goes to the start of the list after the current
			// CursorList, and listNumber is not used.
			if (rowNumberAtCurrentList > ContentLastRow)
			{
				CursorList++;
				CursorRowAtList = ContentStartRow;
			}
			else
			{
				CursorList = listNumber;
				CursorRowAtList = rowNumberAtCurrentList;
			}
		}

		protected void SetCursorRightInContentZoneWithoutStartIncr(int listNumber, int rowNumberAtCurrentList, int cursorCol = -1)
		{
			// Does nothing when the cursor already sits at the top of a content zone, so a freshly
			// started list is not moved again.
			if (CursorRowAtList != ContentStartRow)
				SetCursorRightInContentZone(listNumber, rowNumberAtCurrentList, cursorCol);
		}


		protected int ListNumberToStartRowNumberOfList(int listNumber)
		{
			return listNumber * CellsCountForStdListHeight;
			
		}

		/// <summary>
		/// compute list number and row number inside that list from given total row number
		/// </summary>
		protected void RowNumberToListNumberAndRowNumber(int rowNumber, out int listNumber, out int rowNumberOfCurrentList)
		{
			// With 63 rows per list, absolute row 130 gives list 2, row 4;
			// RowNumberFromListNumberAndRowNumber maps it back to 130.
			listNumber = rowNumber / CellsCountForStdListHeight;
			rowNumberOfCurrentList = rowNumber % CellsCountForStdListHeight;
		}

		/// <summary>
		/// compute total row number from given list number and row number inside given list
		/// </summary>
		protected void RowNumberFromListNumberAndRowNumber(int listNumber, int rowNumberOfCurrentList, out int rowNumber)
		{
			rowNumber = (listNumber * CellsCountForStdListHeight) + rowNumberOfCurrentList;
		}
		
		protected int RowNumberToRowAdress(int rowNumber)
		{
			// Turns a zero-based row index into the one-based row number.
			return rowNumber + 1;
		}

		protected int GetRowOffsetInMmMul100(int listNumber, int rowAtListNumber)
		{
			// Absolute row times the standard cell height, minus the accumulated correction
			// rounded once. List 1, row 10 with 63 rows and height 450 is absolute row 73: 32850
			// minus round(15.34), giving 32835.
			return ((listNumber * CellsCountForStdListHeight) + rowAtListNumber) * CellsStdHeightInMmMul100 - (int)Math.Round(CellsRealSizeAndCalcSizeDifferAtCell * ((listNumber * CellsCountForStdListHeight) + rowAtListNumber));
		}

		protected int GetRowOffsetInMmMul100_NoCorr(int listNumber, int rowAtListNumber)
		{
			return ((listNumber * CellsCountForStdListHeight) + rowAtListNumber) * CellsStdHeightInMmMul100;
		}

		protected void PasteHeaderImage(string fullFilePath, int currentListNumber, bool enableCorrection)
		{
			int listStartRowNumber = ListNumberToStartRowNumberOfList(currentListNumber);
			// The columns before X give the image box's left edge, and columns X through AG
			// inclusive give its width.
			int imgColStartMmMul100 = SumColWidthsMmMul100(0, ReportGeneratorBase.HeaderImageFirstColIndex);
			int imgRangeWidthMmMul100 = SumColWidthsMmMul100(ReportGeneratorBase.HeaderImageFirstColIndex, ReportGeneratorBase.HeaderImageLastColIndex + 1);
			int imgColEndMmMul100 = imgColStartMmMul100 + imgRangeWidthMmMul100;
			int imgRowOffsetMmMul100 = enableCorrection ? GetRowOffsetInMmMul100(currentListNumber, 0) : GetRowOffsetInMmMul100_NoCorr(currentListNumber, 0);
			// The box height is the first HeaderRangeRowsCount rows of the list.
			int imgRangeHeightMmMul100 = SumRowHeightsMmMul100(listStartRowNumber, listStartRowNumber + ReportGeneratorBase.HeaderRangeRowsCount);

			GetImageNaturalSizeInMmMul100(fullFilePath, out int naturalWidthMmMul100, out int naturalHeightMmMul100);
			ComputeHeaderImageDisplaySize(imgRangeWidthMmMul100, imgRangeHeightMmMul100, naturalWidthMmMul100, naturalHeightMmMul100, out int dispWidth, out int dispHeight);

			// The left edge is the box's right end minus the display width, so narrower images sit
			// against the right side of AG.
			SpreadsheetWorksLink.InsertImage(fullFilePath, (imgColEndMmMul100 - dispWidth), imgRowOffsetMmMul100 + ReportGeneratorBase.HeaderImageVerticalOffsetMmMul100, dispWidth, dispHeight);
		}

		/// <summary>
		/// Calculate the display size for a header image by fitting its aspect ratio
		/// into the available range:
		/// 1. Compute natural scale factors relative to the rect
		/// 2. Apply a 4% safety margin to the vertical factor
		/// 3. Take the larger of the adjusted factors as the constraint
		/// 4. Scale the image to that constraint only if it fills more than 96% of the rect on either axis
		/// </summary>
		public static void ComputeHeaderImageDisplaySize(int rangeWidth, int rangeHeight, int naturalWidth, int naturalHeight, out int width, out int height)
		{
			// Step 1: natural scale factors relative to the rect
			double scaleW = (double)naturalWidth / rangeWidth;
			// Example: a 5000 by 2000 box and a 6000 by 1500 image give factors of 1.2 and 0.75.
			double scaleH = (double)naturalHeight / rangeHeight;

			// Step 2: apply a safety margin to the vertical axis
			double adjustedScaleH = scaleH * 1.04;
			double adjustedScaleW = scaleW;

			// Step 3: re-evaluate which axis has escaped after margins
			double finalScale;
			if (adjustedScaleH >= adjustedScaleW)
			{
				// Vertical constraint wins
				finalScale = adjustedScaleH;
			}
			else
			{
				// Horizontal constraint wins
				finalScale = adjustedScaleW;
			}

			// Scale to fit only if the image nearly fills or exceeds the rect
			double maxScale = Math.Max(scaleW, scaleH);
			// In that example the larger factor, 1.2, exceeds 0.96, so the image is divided by 1.2
			// to 5000 by 1250. A 4000 by 1000 image (0.8, 0.5) keeps its size. When height wins,
			// as for a 3000 by 2000 image, the result is 2885 by 1923, about 4% under the box
			// height.
			double extraShrink = maxScale > 0.96 ? 1.0 / finalScale : 1.0;

			// One factor is applied to both axes, so the aspect ratio is kept.
			width = (int)Math.Round(naturalWidth * extraShrink);
			height = (int)Math.Round(naturalHeight * extraShrink);
		}

		private int SumColWidthsMmMul100(int fromColIndexIncl, int toColIndexExcl)
		{
			int sum = 0;
			// The range includes the start and excludes the end; an empty range returns 0.
			for (int i = fromColIndexIncl; i < toColIndexExcl; i++)
				sum += SpreadsheetWorksLink.GetColWidthMmMul100(i);
			return sum;
		}

		private int SumRowHeightsMmMul100(int fromRowIndexIncl, int toRowIndexExcl)
		{
			int sum = 0;
			for (int i = fromRowIndexIncl; i < toRowIndexExcl; i++)
				sum += SpreadsheetWorksLink.GetRowHeightMmMul100(i);
			return sum;
		}

		private static void GetImageNaturalSizeInMmMul100(string fullFilePath, out int widthMmMul100, out int heightMmMul100)
		{
			// The file is opened only to read the bitmap's pixel size and DPI; both the stream and
			// the bitmap are disposed afterwards.
			using (System.IO.FileStream fs = System.IO.File.OpenRead(fullFilePath))
			using (var bitmap = new Avalonia.Media.Imaging.Bitmap(fs))
			{
				GetImageNaturalSizeInMmMul100(bitmap, out widthMmMul100, out heightMmMul100);
			}
		}

		public static void GetImageNaturalSizeInMmMul100(Avalonia.Media.Imaging.Bitmap bitmap, out int widthMmMul100, out int heightMmMul100)
		{
			// Pixels divided by DPI give inches, then times 25.4 and 100: 600 pixels at 96 DPI
			// gives 15875.
			widthMmMul100 = (int)Math.Round(bitmap.PixelSize.Width / bitmap.Dpi.X * 25.4 * 100.0);
			heightMmMul100 = (int)Math.Round(bitmap.PixelSize.Height / bitmap.Dpi.Y * 25.4 * 100.0);
		}

		protected void PasteImageAtCusor(string fullFilePath, int cursorList, int cursorRowAtList, int cursorCol, int widthMmMul100, int heightMmMul100, bool enableCorrection)
		{
			// The horizontal position here is GraphsLeft; only the vertical offset follows the
			// cursor.
			int colOffsetMmMul100 = ProtocolSettings.GraphsLeft;
			int rowOffsetMmMul100;
			if (enableCorrection)
			{
				rowOffsetMmMul100 = GetRowOffsetInMmMul100(cursorList, cursorRowAtList);
			}
			else
			{
				rowOffsetMmMul100 = GetRowOffsetInMmMul100_NoCorr(cursorList, cursorRowAtList);
			}
			SpreadsheetWorksLink.InsertImage(fullFilePath, colOffsetMmMul100, rowOffsetMmMul100, widthMmMul100, heightMmMul100);
		}

		protected string GetDate(DateTime dt, bool incrementOneYear = false, bool decrementOneDay = false)
		{
			if (incrementOneYear)
			{
				// The year is added before the day is removed, so setting both flags gives the day
				// before the same date one year later.
				dt = dt.AddYears(1);
			}
			if (decrementOneDay)
			{
				dt = dt.AddDays(-1);
			}
			// The dots are literal in this custom format, so the separator does not change with
			// the culture.
			return dt.ToString("dd.MM.yyyy");
		}
	}
}
