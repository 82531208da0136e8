/*
 * Writes and formats cells, merged blocks, table rows, images and page settings on the working
 * sheet of a UNO spreadsheet document. The public Just* methods find a range either by an A1-style
 * name (column letters plus row number) or by zero-based positions, and may merge it. They then
 * pass its property set to two private style routines, one for text and one for borders and fill,
 * and write the value into the range's top-left cell. The default font name and height held in
 * fields are read when each text-writing call runs, so the setters must come before the cells they
 * should affect. All sizes are in 1/100 mm; page setup goes through the sheet's page style, and
 * print areas are cut into row bands.
 */
using System;
using System.Text;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;

namespace SpreadsheetWorks.UnoReportGenerating
{
	/// <summary>
	/// Every method acts on whichever sheet WorkingSpreadsheet refers to at the moment of the call,
	/// so pointing it at another sheet between calls sends later output there.
	/// </summary>
	public class UnoSpreadsheetGenerator : UnoDocHelper, ISpreadsheetDocument
	{
		/// <summary>
		/// Applied by the text-writing Just* methods each time they run; changing it affects only
		/// cells written afterwards.
		/// </summary>
		private string DefaultFontName = "Times New Roman";
		/// <summary>
		/// Character height in points passed as CharHeight by the text-writing methods, e.g. 14.0
		/// gives 14 pt text.
		/// </summary>
		private float DefaultFontHeight = 14.0f;

		/// <summary>
		/// Black line with a width of 35 in the first width slot, i.e. 0.35 mm; used whenever a
		/// border call gets no line style.
		/// </summary>
		private unoidl.com.sun.star.table.BorderLine _defaultBorderLine = new unoidl.com.sun.star.table.BorderLine(0, 35, 0, 0);

		/// <summary>
		/// Margins are in 1/100 mm, as the other sizes. They and the paper go to the page style of
		/// the working sheet: A4, turned for landscape, no grid, headings, header or footer.
		/// </summary>
		public void SetDocumentPrintParams(int marginLeft = 2000, int marginRight = 2000, int marginTop = 2000, int marginBottom = 2000, bool paperOrientationLandscape = false, int printScale = 100)
		{
			// The page style is looked up by the name the sheet carries, so the changes go to that
			// shared style and reach every sheet using the same style.
			string pageStyleName = (string)((XPropertySet)this.WorkingSpreadsheet).getPropertyValue("PageStyle").Value;
			unoidl.com.sun.star.container.XNameAccess xStyleFamilies = ((unoidl.com.sun.star.style.XStyleFamiliesSupplier)this.Document).getStyleFamilies();
			unoidl.com.sun.star.container.XNameAccess xPageStyles = (unoidl.com.sun.star.container.XNameAccess)xStyleFamilies.getByName("PageStyles").Value;
			XPropertySet xPageProp = (XPropertySet)xPageStyles.getByName(pageStyleName).Value;
			xPageProp.setPropertyValue("LeftMargin", new uno.Any(marginLeft));
			xPageProp.setPropertyValue("RightMargin", new uno.Any(marginRight));
			xPageProp.setPropertyValue("TopMargin", new uno.Any(marginTop));
			xPageProp.setPropertyValue("BottomMargin", new uno.Any(marginBottom));
			xPageProp.setPropertyValue("HeaderIsOn", new uno.Any(false));
			xPageProp.setPropertyValue("FooterIsOn", new uno.Any(false));
			// A4 is 210 x 297 mm; landscape swaps the sides.
			xPageProp.setPropertyValue("IsLandscape", new uno.Any(paperOrientationLandscape));
			xPageProp.setPropertyValue("Width", new uno.Any(paperOrientationLandscape ? 29700 : 21000));
			xPageProp.setPropertyValue("Height", new uno.Any(paperOrientationLandscape ? 21000 : 29700));
			// PageScale is a short percentage: 100 prints at natural size, 50 at half; a
			// printScale beyond the short range does not survive the cast.
			xPageProp.setPropertyValue("PageScale", new uno.Any((short)printScale));
			xPageProp.setPropertyValue("PrintHeaders", new uno.Any(false));
			xPageProp.setPropertyValue("PrintGrid", new uno.Any(false));
		}

		public void SetPrintArea(int endColumn, int endRow, int pageHeight)
		{
			unoidl.com.sun.star.sheet.XPrintAreas xPrintAreas = (unoidl.com.sun.star.sheet.XPrintAreas)this.WorkingSpreadsheet;
			// Columns always span 0..endColumn; rows 0..endRow are split into
			// bands of `pageHeight` rows. pageHeight <= 0 means a single band
			// holding every row.
			//   bands = (total_rows + pageHeight - 1) / pageHeight
			//   band k covers rows [k*pageHeight, min(k*pageHeight+pageHeight-1, endRow)]
			int totalRows = endRow + 1;
			// Worked example: endRow 99, pageHeight 40 gives totalRows 100 and bands (100+39)/40 =
			// 3, covering rows 0-39, 40-79 and 80-99.
			int bands = pageHeight > 0 ? (totalRows + pageHeight - 1) / pageHeight : 1;

			unoidl.com.sun.star.table.CellRangeAddress[] ranges =
				new unoidl.com.sun.star.table.CellRangeAddress[bands];
			for (int i = 0; i < bands; i++)
			{
				int sr = i * pageHeight;
				// With pageHeight <= 0 there is one band, i is 0, so sr is 0 and the band ends at
				// endRow.
				int er = pageHeight > 0 ? System.Math.Min(sr + pageHeight - 1, endRow) : endRow;
				ranges[i] = new unoidl.com.sun.star.table.CellRangeAddress(
					0, 0, sr, endColumn, er);
			}

			// The array passed here becomes the sheet's whole set of print areas.
			xPrintAreas.setPrintAreas(ranges);
		}

		public void SetDefaultRowsHeightsAndColsWidths(double rowHeight, double colWidth, int columnCount = 0)
		{
			// Height and Width are set on the whole row and column collections, so they reach
			// every row and column of the sheet, not just a first block.
			unoidl.com.sun.star.table.XColumnRowRange xColumnRowRange = (unoidl.com.sun.star.table.XColumnRowRange)this.WorkingSpreadsheet;
			unoidl.com.sun.star.table.XTableColumns xColumns = xColumnRowRange.getColumns();
			XPropertySet xRowProp = (XPropertySet)xColumnRowRange.getRows();
			// The double is cut toward zero by the int cast: 452.9 becomes 452 (4.52 mm).
			xRowProp.setPropertyValue("Height", new uno.Any((int)rowHeight));
			XPropertySet xColProp = (XPropertySet)xColumns;
			xColProp.setPropertyValue("Width", new uno.Any((int)colWidth));
		}

		public void SetDefaultFontName(string fontName)
		{
			// Only stored; cells already written keep the font they were given.
			this.DefaultFontName = fontName;
		}
		public void SetDefaultFontHeight(float fontHeight)
		{
			this.DefaultFontHeight = fontHeight;
		}

		/// <summary>
		/// The row is named by repeating cellRow around a colon, so 7 gives the range name "7:7";
		/// the height goes to the first row of that range.
		/// </summary>
		public void SetRowHeight(int cellRow, int sizeInMmDiv100)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(cellRow.ToString()).Append(":").Append(cellRow.ToString());
			unoidl.com.sun.star.table.XCellRange xCellRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByName(sb.ToString());
            unoidl.com.sun.star.table.XColumnRowRange xColumnRowRange = (unoidl.com.sun.star.table.XColumnRowRange)xCellRange;
			unoidl.com.sun.star.container.XIndexAccess xIndexAccess = (unoidl.com.sun.star.container.XIndexAccess)xColumnRowRange.getRows();
			object objRow = xIndexAccess.getByIndex(0).Value;
            unoidl.com.sun.star.table.XCellRange xRow = (unoidl.com.sun.star.table.XCellRange)objRow;
            unoidl.com.sun.star.beans.XPropertySet xRowProp = (unoidl.com.sun.star.beans.XPropertySet)xRow;
            xRowProp.setPropertyValue("Height", new uno.Any(sizeInMmDiv100));
		}

        /// <summary>
        /// rowIndex is zero-based into the sheet's rows; an index outside the sheet makes
        /// getByIndex throw.
        /// </summary>
        public int GetRowHeightMmMul100(int rowIndex)
        {
            unoidl.com.sun.star.table.XColumnRowRange xColumnRowRange = (unoidl.com.sun.star.table.XColumnRowRange)this.WorkingSpreadsheet;
            unoidl.com.sun.star.container.XIndexAccess xIndexAccess = (unoidl.com.sun.star.container.XIndexAccess)xColumnRowRange.getRows();
            object objRow = xIndexAccess.getByIndex(rowIndex).Value;
            unoidl.com.sun.star.beans.XPropertySet xRowProp = (unoidl.com.sun.star.beans.XPropertySet)objRow;
            return (int)xRowProp.getPropertyValue("Height").Value;
        }
        /// <summary>
        /// Looks at columns 0..colCount-1 of the row and returns false at the first cell that is
        /// not EMPTY, so a formula or number counts as content; colCount 0 gives true.
        /// </summary>
        public bool IsRowEmpty(int rowIndex, int colCount)
        {
            unoidl.com.sun.star.table.XCellRange xSheetRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet);
            for (int icolIndex = 0; icolIndex < colCount; icolIndex++)
            {
                unoidl.com.sun.star.table.XCell xcell = xSheetRange.getCellByPosition(icolIndex, rowIndex);
                if (xcell.getType() != unoidl.com.sun.star.table.CellContentType.EMPTY)
                {
                    return false;
                }
            }
            return true;
        }
        public int GetColWidthMmMul100(int colIndex)
        {
            unoidl.com.sun.star.table.XColumnRowRange xColumnRowRange = (unoidl.com.sun.star.table.XColumnRowRange)this.WorkingSpreadsheet;
            unoidl.com.sun.star.container.XIndexAccess xIndexAccess = (unoidl.com.sun.star.container.XIndexAccess)xColumnRowRange.getColumns();
            object objCol = xIndexAccess.getByIndex(colIndex).Value;
            unoidl.com.sun.star.beans.XPropertySet xColumnProp = (unoidl.com.sun.star.beans.XPropertySet)objCol;
            return (int)xColumnProp.getPropertyValue("Width").Value;
        }
        /// <summary>
        /// Same scan down one column, rows 0..rowCount-1; rowCount 0 gives true.
        /// </summary>
        public bool IsColEmpty(int colIndex, int rowCount)
        {
            unoidl.com.sun.star.table.XCellRange xSheetRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet);
            for (int irowIndex = 0; irowIndex < rowCount; irowIndex++)
            {
                unoidl.com.sun.star.table.XCell xcell = xSheetRange.getCellByPosition(colIndex, irowIndex);
                if (xcell.getType() != unoidl.com.sun.star.table.CellContentType.EMPTY)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// colIndex is zero-based, so 0 is column A; width is in 1/100 mm, e.g. 2500 gives 25 mm.
        /// </summary>
        public void SetColWidth(int colIndex, int widthMmMul100)
		{
			unoidl.com.sun.star.table.XColumnRowRange xColumnRowRange = (unoidl.com.sun.star.table.XColumnRowRange)this.WorkingSpreadsheet;
			unoidl.com.sun.star.container.XIndexAccess xIndexAccess = (unoidl.com.sun.star.container.XIndexAccess)xColumnRowRange.getColumns();
			object objCol = xIndexAccess.getByIndex(colIndex).Value;
			unoidl.com.sun.star.table.XCellRange xCol = (unoidl.com.sun.star.table.XCellRange)objCol;
			unoidl.com.sun.star.beans.XPropertySet xColProp = (unoidl.com.sun.star.beans.XPropertySet)xCol;
            xColProp.setPropertyValue("Width", new uno.Any(widthMmMul100));
		}

		/// <summary>
		/// Builds an A1 range name whose row numbers count from 1, so ("A", 3, "F", 3) gives
		/// "A3:F3"; the int overloads elsewhere count rows and columns from 0, so "B3" is position
		/// (1, 2).
		/// </summary>
		private unoidl.com.sun.star.table.XCellRange GetRangeByName(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(rgFirstCol).Append(rgFirstRow).Append(":").Append(rgSecondCol).Append(rgSecondRow); //A3:F3
			return ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByName(sb.ToString());
		}
		/// <summary>
		/// Resolves the name and returns the top-left cell of what it names, so a name like "B2"
		/// yields that single cell.
		/// </summary>
		private unoidl.com.sun.star.table.XCell GetCellByName(string col, int row)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(col).Append(row); //"A2" or "F5"
			unoidl.com.sun.star.table.XCellRange xCellRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByName(sb.ToString());
			return xCellRange.getCellByPosition(0, 0);
		}

		/// <summary>
		/// merge(true) joins the range into one merged cell whose display comes from its top-left
		/// cell, which is why callers write text there afterwards.
		/// </summary>
		private void MergeRange(unoidl.com.sun.star.table.XCellRange xCellRange)
		{
			unoidl.com.sun.star.util.XMergeable xMergeable = (unoidl.com.sun.star.util.XMergeable)xCellRange;
			xMergeable.merge(true);
		}
		/// <summary>
		/// One line style is shared by all four sides; the Is*Valid flags decide which of the lines
		/// the sheet actually takes, and a line whose flag is false is left as it was.
		/// </summary>
		private void SetBordersOfCellsRange(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, bool lb, bool rb, bool tb, bool bb, bool ivb, bool ihb, unoidl.com.sun.star.table.BorderLine lineStyle)
		{
			unoidl.com.sun.star.table.TableBorder tableBorder = new unoidl.com.sun.star.table.TableBorder();
			tableBorder.TopLine = tableBorder.BottomLine = tableBorder.LeftLine = tableBorder.RightLine = lineStyle;
			tableBorder.IsLeftLineValid = lb;
			tableBorder.IsRightLineValid = rb;
			tableBorder.IsTopLineValid = tb;
			tableBorder.IsBottomLineValid = bb;
			tableBorder.IsVerticalLineValid = ivb;
			tableBorder.IsHorizontalLineValid = ihb;
			// The struct is wrapped with its explicit UNO type so the property receives a
			// TableBorder value.
			xCellsProperties.setPropertyValue("TableBorder", new uno.Any(typeof(unoidl.com.sun.star.table.TableBorder), tableBorder));
		}
		/// <summary>
		/// Colors are 0x00RRGGBB integers: 0x00FF0000 is red, 0x00FFFFFF white.
		/// </summary>
		private void SetCellsCharColor(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, int color)
		{
			xCellsProperties.setPropertyValue("CharColor", new uno.Any(color));
		}
		private void SetCellsCharHeight(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, float height)
		{
			xCellsProperties.setPropertyValue("CharHeight", new uno.Any(height));
		}
		private void SetCellsBackColor(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, int color)
		{
			xCellsProperties.setPropertyValue("CellBackColor", new uno.Any(color));
		}
		private void SetCellsTextStyleToBold(unoidl.com.sun.star.beans.XPropertySet xCellsProperties)
		{
			// 150 is the same weight the bold-segment writers put on the text cursor, so both bold
			// paths give the same weight.
			xCellsProperties.setPropertyValue("CharWeight", new uno.Any(150f)/*com.sun.star.awt.FontWeight.BOLD*/);
		}
		/// <summary>
		/// The enum is wrapped with its type so CharPosture receives a FontSlant, not a bare
		/// number.
		/// </summary>
		private void SetCellsTextStyleToItalic(unoidl.com.sun.star.beans.XPropertySet xCellsProperties)
		{
			xCellsProperties.setPropertyValue("CharPosture", new uno.Any(typeof(unoidl.com.sun.star.awt.FontSlant), unoidl.com.sun.star.awt.FontSlant.ITALIC/* = 2 */));
		}
		private void SetCellsFontTo(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, string font)
		{
			xCellsProperties.setPropertyValue("CharFontName", new uno.Any(font));
		}
		private void SetCellsTextWrapping(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, bool wrap)
		{
			xCellsProperties.setPropertyValue("IsTextWrapped", new uno.Any(true));
		}
		private void SetCellsTextHoriJustify(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, unoidl.com.sun.star.table.CellHoriJustify horiJustify)
		{
			xCellsProperties.setPropertyValue("HoriJustify", new uno.Any(typeof(unoidl.com.sun.star.table.CellHoriJustify), horiJustify));
		}
		/// <summary>
		/// The vertical alignment arrives as the enum's number and is sent as a plain int.
		/// </summary>
		private void SetCellsTextVertJustify(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, long vertJustify)
		{
			xCellsProperties.setPropertyValue("VertJustify", new uno.Any((int)vertJustify));
		}
		/// <summary>
		/// queryKey only looks up a format already known for the locale; a -1 result means no
		/// match, and the cells then keep their current number format.
		/// </summary>
		private void SetCellNumberFormatString(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, string numberFormat)
		{
			int formatKey = _xNumberFormats.queryKey(numberFormat, _currentLocale, false);
			if (formatKey != -1)
			{
				xCellsProperties.setPropertyValue("NumberFormat", new uno.Any(formatKey));
			}
		}

		/// <summary>
		/// Turns the caller's border settings into one TableBorder and an optional fill; the flags
		/// are checked in a fixed order, so only the first true one of isNoneBorders,
		/// isAllOuterBorders and isAllBorders counts, and the six single flags are read only when
		/// all three are false.
		/// </summary>
		private void SetStyleOfCellsBorderFilling(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, BorderLine lineStyle = null, bool isNoneBorders = false, bool isAllOuterBorders = false, bool isAllBorders = false, bool lb = false, bool rb = false, bool tb = false, bool bb = false, bool ivb = false, bool ihb = false, bool isNeedToFill = false, int fillColor = 0x00FFFFFF)
		{
            unoidl.com.sun.star.table.BorderLine lineAttributes;
			if (lineStyle != null)
			{
				// Width is 35 per unit of weight, so weight 1 matches the default 0.35 mm and
				// weight 2 gives 70; the unchecked cast lets values past 32767 wrap instead of
				// throwing.
				lineAttributes = new unoidl.com.sun.star.table.BorderLine(lineStyle.Color, unchecked((short)(35 * (int)lineStyle.BorderWeight)), 0, 0);
			}
			else
			{
				lineAttributes = _defaultBorderLine;
			}
			if (isNoneBorders == true)
			{
				// All validity flags false means no side is replaced, so any existing borders
				// stay.
				this.SetBordersOfCellsRange(xCellsProperties, false, false, false, false, false, false, lineAttributes);
            }
            else if (isAllOuterBorders == true)
			{
				// The four sides only; lines between cells inside the range are not requested.
				this.SetBordersOfCellsRange(xCellsProperties, true, true, true, true, false, false, lineAttributes);
			}
			else if (isAllBorders == true)
			{
				this.SetBordersOfCellsRange(xCellsProperties, true, true, true, true, true, true, lineAttributes);
			}
			else
			{
				this.SetBordersOfCellsRange(xCellsProperties, lb, rb, tb, bb, ivb, ihb, lineAttributes);
			}
			// The fill is applied only on request; fillColor is ignored otherwise.
			if (isNeedToFill)
			{
				this.SetCellsBackColor(xCellsProperties, fillColor);
			}
		}
		/// <summary>
		/// Each property is written only when its argument asks for it, so omitted settings keep
		/// what the cells already have; bold and italic can be turned on here but never off.
		/// </summary>
		private void SetStyleOfCellsText(unoidl.com.sun.star.beans.XPropertySet xCellsProperties, 
			bool setCharColor = false, int charColor = 0x00000000, float charHeight = -1f,
			bool setBold = false, bool setItalic = false, string setFontName = null, bool setWrap = false,
			unoidl.com.sun.star.table.CellHoriJustify setHoriJustify = unoidl.com.sun.star.table.CellHoriJustify.STANDARD,
			unoidl.com.sun.star.table.CellVertJustify setVertJustify = unoidl.com.sun.star.table.CellVertJustify.STANDARD,
			string setNumberFormat = null
			)
		{
			if (setCharColor)
			{
				this.SetCellsCharColor(xCellsProperties, charColor);
			}
			// The default -1 and NaN both mean leave the size unchanged; 0 passes the check and is
			// sent.
			if ((charHeight >= 0) && (float.IsNaN(charHeight) == false))
			{
				this.SetCellsCharHeight(xCellsProperties, charHeight);
			}
			if (setBold)
			{
				this.SetCellsTextStyleToBold(xCellsProperties);
			}
			if (setItalic)
			{
				this.SetCellsTextStyleToItalic(xCellsProperties);
			}
			if (setFontName != null)
			{
				this.SetCellsFontTo(xCellsProperties, setFontName);
			}
			// STANDARD stands for leave unchanged, so this routine cannot reset a range back to
			// standard alignment.
			if (setHoriJustify != unoidl.com.sun.star.table.CellHoriJustify.STANDARD)
			{
				this.SetCellsTextHoriJustify(xCellsProperties, setHoriJustify);
			}
			if (setVertJustify != unoidl.com.sun.star.table.CellVertJustify.STANDARD)
			{
				this.SetCellsTextVertJustify(xCellsProperties, ((int)setVertJustify));
			}
			if (setWrap)
			{
				this.SetCellsTextWrapping(xCellsProperties, setWrap);
			}
			if (setNumberFormat != null)
			{
				this.SetCellNumberFormatString(xCellsProperties, setNumberFormat);
			}
		}

		/// <summary>
		/// Stores a number, so the cell's number format governs how it shows.
		/// </summary>
		public void JustSetCellNumericValue(string cellCol, int cellRow, double numericValue)
		{
			unoidl.com.sun.star.table.XCell xcell = this.GetCellByName(cellCol, cellRow);
			xcell.setValue(numericValue);
		}
		/// <summary>
		/// Cell named in A1 form, e.g. ("C", 4) writes C4.
		/// </summary>
		public void JustSetCellStringValue(string cellCol, int cellRow, string stringValue)
		{
			unoidl.com.sun.star.table.XCell xcell = this.GetCellByName(cellCol, cellRow);
			// setFormula treats text starting with '=' as a formula and reads numbers and dates as
			// such; a leading apostrophe keeps the text as typed.
			xcell.setFormula(stringValue);
		}
		public void JustSetCellTextOnVCenter(string cellCol, int cellRow, string cellText)
		{
			unoidl.com.sun.star.table.XCell xcell = this.GetCellByName(cellCol, cellRow);
			unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xcell;
			// Style goes on before the text, so the cell shows the default font, default height
			// and vertical centering once the text lands.
			this.SetStyleOfCellsText(xProper, setNumberFormat: null, setCharColor: false, charColor: 0x00000000, charHeight: this.DefaultFontHeight, setBold: false, setItalic: false, setFontName: this.DefaultFontName, setWrap: false, setHoriJustify: unoidl.com.sun.star.table.CellHoriJustify.STANDARD, setVertJustify: unoidl.com.sun.star.table.CellVertJustify.CENTER);
			xcell.setFormula(cellText);
		}
		/// <summary>
		/// Writes plain text followed by optional bold text into one cell, using the same style as
		/// the vertically centered writer.
		/// </summary>
		public void JustSetCellTextOnVCenterWithBoldSuffix(string cellCol, int cellRow, string normalText, string boldText)
		{
			unoidl.com.sun.star.table.XCell xcell = this.GetCellByName(cellCol, cellRow);
			unoidl.com.sun.star.text.XText xText = (unoidl.com.sun.star.text.XText)xcell;
			unoidl.com.sun.star.text.XTextCursor xTextCursor = xText.createTextCursor();
			unoidl.com.sun.star.beans.XPropertySet xp = (unoidl.com.sun.star.beans.XPropertySet)xTextCursor;
			unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xcell;
			this.SetStyleOfCellsText(xProper, setNumberFormat: null, setCharColor: false, charColor: 0x00000000, charHeight: this.DefaultFontHeight, setBold: false, setItalic: false, setFontName: this.DefaultFontName, setWrap: false, setHoriJustify: unoidl.com.sun.star.table.CellHoriJustify.STANDARD, setVertJustify: unoidl.com.sun.star.table.CellVertJustify.CENTER);
			// The weight is set on the cursor, so it applies to text inserted at the cursor from
			// here on; each insert moves the cursor past the new text, so the next segment follows
			// it.
			xp.setPropertyValue("CharWeight", new uno.Any(typeof(float), 100f)); //normal letters
			// A null normalText becomes empty, so only the bold part may show.
			xText.insertString(xTextCursor, normalText ?? "", false);
			// An empty or null boldText leaves the cell with just the normal text.
			if (!string.IsNullOrEmpty(boldText))
			{
				xp.setPropertyValue("CharWeight", new uno.Any(typeof(float), 150f)); //bold letters
				xText.insertString(xTextCursor, boldText, false);
			}
		}
		/// <summary>
		/// Writes up to four alternating segments, normal then bold then normal then bold, each
		/// with its weight set on the cursor just before it is inserted.
		/// </summary>
		public void JustSetCellTextOnVCenterWithBoldSegments(string cellCol, int cellRow, string normal1, string bold1, string normal2, string bold2)
		{
			unoidl.com.sun.star.table.XCell xcell = this.GetCellByName(cellCol, cellRow);
			unoidl.com.sun.star.text.XText xText = (unoidl.com.sun.star.text.XText)xcell;
			unoidl.com.sun.star.text.XTextCursor xTextCursor = xText.createTextCursor();
			unoidl.com.sun.star.beans.XPropertySet xp = (unoidl.com.sun.star.beans.XPropertySet)xTextCursor;
			unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xcell;
			this.SetStyleOfCellsText(xProper, setNumberFormat: null, setCharColor: false, charColor: 0x00000000, charHeight: this.DefaultFontHeight, setBold: false, setItalic: false, setFontName: this.DefaultFontName, setWrap: false, setHoriJustify: unoidl.com.sun.star.table.CellHoriJustify.STANDARD, setVertJustify: unoidl.com.sun.star.table.CellVertJustify.CENTER);
			xp.setPropertyValue("CharWeight", new uno.Any(typeof(float), 100f)); //normal letters
			// The first normal segment is always inserted, null as empty; each later segment is
			// skipped when null or empty, and the weight change that goes with it is skipped too.
			xText.insertString(xTextCursor, normal1 ?? "", false);
			if (!string.IsNullOrEmpty(bold1))
			{
				xp.setPropertyValue("CharWeight", new uno.Any(typeof(float), 150f)); //bold letters
				xText.insertString(xTextCursor, bold1, false);
			}
			if (!string.IsNullOrEmpty(normal2))
			{
				xp.setPropertyValue("CharWeight", new uno.Any(typeof(float), 100f)); //normal letters
				xText.insertString(xTextCursor, normal2, false);
			}
			if (!string.IsNullOrEmpty(bold2))
			{
				xp.setPropertyValue("CharWeight", new uno.Any(typeof(float), 150f)); //bold letters
				xText.insertString(xTextCursor, bold2, false);
			}
		}
		/// <summary>
		/// Merges the named range, centers its text both ways with the default font, and draws only
		/// its bottom border, which forms the underline under the text.
		/// </summary>
		public void JustMergeSetTextAtCenterWithUnderline(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow, string cellText)
		{
			unoidl.com.sun.star.table.XCellRange xCellRange = this.GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			this.MergeRange(xCellRange);
			unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xCellRange;
			this.SetStyleOfCellsText(xProper, setNumberFormat: null, setCharColor: false, charColor: 0x00000000, charHeight: this.DefaultFontHeight, setBold: false, setItalic: false, setFontName: this.DefaultFontName, setWrap: false, setHoriJustify: unoidl.com.sun.star.table.CellHoriJustify.CENTER, setVertJustify: unoidl.com.sun.star.table.CellVertJustify.CENTER);
			// Only bb is true and no style is given, so the bottom edge of the merged block gets
			// the default 0.35 mm black line.
			this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, null, isNoneBorders: false, isAllOuterBorders: false, isAllBorders: false, lb: false, rb: false, tb: false, bb: true, ivb: false, ihb: false, isNeedToFill: false, fillColor: 0x00FFFFFF);
			xCellRange.getCellByPosition(0, 0).setFormula(cellText);
		}
		/// <summary>
		/// Merges a named range and writes text with the chosen alignment and wrap; no borders or
		/// number format are applied.
		/// </summary>
		public void JustMergeSetTextAlignWrap(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
			string cellText, CellHoriJustify hAlign = CellHoriJustify.CENTER, CellVertJustify vAlign = CellVertJustify.CENTER, bool wrap = false)
		{
			unoidl.com.sun.star.table.XCellRange xCellRange = this.GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			this.MergeRange(xCellRange);
			unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xCellRange;
			// Arguments are positional in the style routine's order: no color, default height, not
			// bold, not italic, default font, the wrap flag, then the two alignments.
			this.SetStyleOfCellsText(xProper, false, 0x00000000, this.DefaultFontHeight, false, false, this.DefaultFontName, wrap, (unoidl.com.sun.star.table.CellHoriJustify)hAlign, (unoidl.com.sun.star.table.CellVertJustify)vAlign);
			xCellRange.getCellByPosition(0, 0).setFormula(cellText);
		}
		/// <summary>
		/// Merges a named range into one bordered table cell: text centered both ways with wrapping
		/// on, outer border on all four sides, no fill.
		/// </summary>
		public void JustMergeIntervalAsTableCellAndSetText(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow, string cellText)
		{
			unoidl.com.sun.star.table.XCellRange xCellRange = this.GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			this.MergeRange(xCellRange);
			unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xCellRange;
			this.SetStyleOfCellsText(xProper, false, 0x00000000, this.DefaultFontHeight, false, false, this.DefaultFontName, true, unoidl.com.sun.star.table.CellHoriJustify.CENTER, unoidl.com.sun.star.table.CellVertJustify.CENTER);
			// Positional flags: only isAllOuterBorders is true, so the four outer sides get the
			// default line.
			this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, null, false, true, false, false, false, false, false, false, false, false, 0x00FFFFFF);
			xCellRange.getCellByPosition(0, 0).setFormula(cellText);
		}
		/// <summary>
		/// Same as the named overload, but columns and rows are zero-based positions, so (0, 0, 2,
		/// 1) covers A1:C2.
		/// </summary>
		public void JustMergeIntervalAsTableCellAndSetText(int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow, string cellText)
		{
			unoidl.com.sun.star.table.XCellRange xCellRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByPosition(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			this.MergeRange(xCellRange);
			unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xCellRange;
			this.SetStyleOfCellsText(xProper, false, 0x00000000, this.DefaultFontHeight, false, false, this.DefaultFontName, true, unoidl.com.sun.star.table.CellHoriJustify.CENTER, unoidl.com.sun.star.table.CellVertJustify.CENTER);
            this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, null, false, true, false, false, false, false, false, false, false, false, 0x00FFFFFF);
			xCellRange.getCellByPosition(0, 0).setFormula(cellText);
		}
		/// <summary>
		/// Lays one table row out left to right from (rgFirstCol, rgFirstRow): each value gets its
		/// own merged block, as wide as its entry in tableRowWidthesInCells and
		/// tableRowHeightInCells rows tall, bordered and centered like a table cell.
		/// </summary>
		public void JustPrintTableRow(int rgFirstCol, int rgFirstRow, string[] tableRowValues, int[] tableRowWidthesInCells, int tableRowHeightInCells)
		{
			// The length check runs before anything is written, so a mismatch leaves the sheet
			// untouched.
			if (tableRowValues.Length != tableRowWidthesInCells.Length)
			{
				throw new System.Exception("tableRowValues.Length not corresponds tableRowWidthesInCells.Length!");
			}
			unoidl.com.sun.star.table.XCellRange xCellRange;
            int fromColDelta = 0;
			for (int i = 0; i < tableRowValues.Length; i++)
			{
				// Entries with width 0 or less are skipped and do not move the next block: with
				// rgFirstCol 2, widths {3, 0, 2} and height 2, the first value fills columns 2-4,
				// the second is dropped and the third fills columns 5-6, all on rows
				// rgFirstRow..rgFirstRow+1; a height of 0 or less skips every entry.
				if ((tableRowWidthesInCells[i] > 0) && (tableRowHeightInCells > 0))
				{
					xCellRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByPosition(rgFirstCol + fromColDelta, rgFirstRow, (rgFirstCol + fromColDelta) + tableRowWidthesInCells[i] - 1, (rgFirstRow + tableRowHeightInCells) - 1);
					this.MergeRange(xCellRange);
					unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xCellRange;
					this.SetStyleOfCellsText(xProper, false, 0x00000000, this.DefaultFontHeight, false, false, this.DefaultFontName, true, unoidl.com.sun.star.table.CellHoriJustify.CENTER, unoidl.com.sun.star.table.CellVertJustify.CENTER);
					this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, null, false, true, false, false, false, false, false, false, false, false, 0x00FFFFFF);
					xCellRange.getCellByPosition(0, 0).setFormula(tableRowValues[i]);
					// Advances by the merged width so the next block starts right after this one.
					fromColDelta += tableRowWidthesInCells[i];
				}
			}
		}
		/// <summary>
		/// Same layout as JustPrintTableRow, with a per-column number format; a null format writes
		/// the text as given.
		/// </summary>
		public void JustPrintTableRowWithNumberFormats(int rgFirstCol, int rgFirstRow, string[] tableRowValues, int[] tableRowWidthesInCells, int tableRowHeightInCells, string[] columnsNumberFormats)
		{
			if ((tableRowValues.Length != tableRowWidthesInCells.Length) || (tableRowValues.Length != columnsNumberFormats.Length))
			{
				throw new System.Exception("tableRowValues.Length not corresponds tableRowWidthesInCells.Length or columnsNumberFormats.Length or isNeedRedPaint.Length!");
			}
            unoidl.com.sun.star.table.XCellRange xCellRange;
            double numericValue;
			int fromColDelta = 0;
			for (int i = 0; i < tableRowValues.Length; i++)
			{
				if ((tableRowWidthesInCells[i] > 0) && (tableRowHeightInCells > 0))
				{
					xCellRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByPosition(rgFirstCol + fromColDelta, rgFirstRow, (rgFirstCol + fromColDelta) + tableRowWidthesInCells[i] - 1, (rgFirstRow + tableRowHeightInCells) - 1);
					this.MergeRange(xCellRange);
					unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xCellRange;
					this.SetStyleOfCellsText(xProper, false, 0x00000000, this.DefaultFontHeight, false, false, this.DefaultFontName, true, unoidl.com.sun.star.table.CellHoriJustify.CENTER, unoidl.com.sun.star.table.CellVertJustify.CENTER);
					this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, null, false, true, false, false, false, false, false, false, false, false, 0x00FFFFFF);
					// The format is set before the value, so a number written next shows in that
					// format.
					if (columnsNumberFormats[i] != null)
					{
						this.SetCellNumberFormatString((unoidl.com.sun.star.beans.XPropertySet)xCellRange, columnsNumberFormats[i]);
                        // TryParse follows the current culture, so whether "1,5" reads as a number
                        // depends on it; text that does not parse is written through setFormula.
                        if (double.TryParse(tableRowValues[i], out numericValue))
                        {
                            xCellRange.getCellByPosition(0, 0).setValue(numericValue);
                        }
                        else
                        {
                            xCellRange.getCellByPosition(0, 0).setFormula(tableRowValues[i]);
                        }
                    }
                    else
                    {
						xCellRange.getCellByPosition(0, 0).setFormula(tableRowValues[i]);
					}
					fromColDelta += tableRowWidthesInCells[i];
				}
			}
		}

		/// <summary>
		/// Same as JustPrintTableRowWithNumberFormats, and every column flagged in
		/// columnsThatNeedRedBackground also gets a red fill with white text.
		/// </summary>
		public void JustPrintTableRowWithNumberFormatsAndRedPaint(int rgFirstCol, int rgFirstRow, string[] tableRowValues, int[] tableRowWidthesInCells, int tableRowHeightInCells, string[] columnsNumberFormats, bool[] columnsThatNeedRedBackground)
		{
			// All four arrays must match in length; otherwise it throws before any cell is
			// touched.
			if ((tableRowValues.Length != tableRowWidthesInCells.Length) || (tableRowValues.Length != columnsNumberFormats.Length) || (tableRowValues.Length != columnsThatNeedRedBackground.Length))
			{
				throw new System.Exception("tableRowValues.Length not corresponds tableRowWidthesInCells.Length or columnsNumberFormats.Length or isNeedRedPaint.Length!");
			}
            unoidl.com.sun.star.table.XCellRange xCellRange;
            double numericValue;
			int fromColDelta = 0;
			for (int i = 0; i < tableRowValues.Length; i++)
			{
				if ((tableRowWidthesInCells[i] > 0) && (tableRowHeightInCells > 0))
				{
					xCellRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByPosition(rgFirstCol + fromColDelta, rgFirstRow, (rgFirstCol + fromColDelta) + tableRowWidthesInCells[i] - 1, (rgFirstRow + tableRowHeightInCells) - 1);
					this.MergeRange(xCellRange);
					unoidl.com.sun.star.beans.XPropertySet xProper = (unoidl.com.sun.star.beans.XPropertySet)xCellRange;
					this.SetStyleOfCellsText(xProper, false, 0x00000000, this.DefaultFontHeight, false, false, this.DefaultFontName, true, unoidl.com.sun.star.table.CellHoriJustify.CENTER, unoidl.com.sun.star.table.CellVertJustify.CENTER);
					this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, null, false, true, false, false, false, false, false, false, false, false, 0x00FFFFFF);
					if (columnsNumberFormats[i] != null)
					{
						this.SetCellNumberFormatString((unoidl.com.sun.star.beans.XPropertySet)xCellRange, columnsNumberFormats[i]);
						if (double.TryParse(tableRowValues[i], out numericValue))
						{
							xCellRange.getCellByPosition(0, 0).setValue(numericValue);
						}
						else
						{
							xCellRange.getCellByPosition(0, 0).setFormula(tableRowValues[i]);
						}
					}
					else
					{
						xCellRange.getCellByPosition(0, 0).setFormula(tableRowValues[i]);
					}
					// Runs after the value and borders are written, so only the colors change.
					if (columnsThatNeedRedBackground[i] == true)
					{
						// All border flags are false here, so every side validity flag is false
						// and the outer border drawn just above stays; only the red fill
						// 0x00FF0000 is added.
						this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, null, false, false, false, false, false, false, false, false, false, true, 0x00FF0000);
						// White text keeps the value readable on the red fill.
						this.SetCellsCharColor((unoidl.com.sun.star.beans.XPropertySet)xCellRange, 0x00FFFFFF);
					}
					fromColDelta += tableRowWidthesInCells[i];
				}
			}
		}
		/// <summary>
		/// Applies text styling to a named range without merging or writing; every argument left at
		/// its default leaves that property unchanged.
		/// </summary>
		public void JustSetRangeTextStyle(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow, 
			bool setCharColor = false, int charColor = 0x00000000, float charHeight = -1f,
			bool setBold = false, bool setItalic = false, string setFontName = null, bool setWrap = false,
			CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
			CellVertJustify setVertJustify = CellVertJustify.STANDARD,
			string setNumberFormat = null
			)
		{
			unoidl.com.sun.star.table.XCellRange xCellRange = this.GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			// Both alignment values are converted by number into the UNO enums, so the two enum
			// types must keep the same numeric values.
			this.SetStyleOfCellsText((unoidl.com.sun.star.beans.XPropertySet)xCellRange, setCharColor, charColor, charHeight, setBold, setItalic, setFontName, setWrap, (unoidl.com.sun.star.table.CellHoriJustify)setHoriJustify, (unoidl.com.sun.star.table.CellVertJustify)setVertJustify, setNumberFormat);
		}
		/// <summary>
		/// Same as the named overload, with zero-based column and row positions.
		/// </summary>
		public void JustSetRangeTextStyle(int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow,
			bool setCharColor = false, int charColor = 0x00000000, float charHeight = -1f,
			bool setBold = false, bool setItalic = false, string setFontName = null, bool setWrap = false,
			CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
			CellVertJustify setVertJustify = CellVertJustify.STANDARD,
			string setNumberFormat = null
			)
		{
			unoidl.com.sun.star.table.XCellRange xCellRange = ((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByPosition(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			this.SetStyleOfCellsText((unoidl.com.sun.star.beans.XPropertySet)xCellRange, setCharColor, charColor, charHeight, setBold, setItalic, setFontName, setWrap, (unoidl.com.sun.star.table.CellHoriJustify)setHoriJustify, (unoidl.com.sun.star.table.CellVertJustify)setVertJustify, setNumberFormat);
		}
		/// <summary>
		/// Applies borders and an optional fill to a named range, with the same precedence among
		/// the border flags as the private border routine.
		/// </summary>
		public void JustSetRangeCellsStyle(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow, BorderLine lineStyle = null,
			bool isNoneBorders = false, bool isAllOuterBorders = false, bool isAllBorders = false,
			bool lb = false, bool rb = false, bool tb = false, bool bb = false, //Left, Right, Top, Bottom
			bool ivb = false, bool ihb = false,  //Vertical, Horisontal
			bool isNeedToFill = false, int fillColor = 0x00FFFFFF
			)
		{
			unoidl.com.sun.star.table.XCellRange xCellRange = this.GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)xCellRange, lineStyle, isNoneBorders, isAllOuterBorders, isAllBorders,
				lb, rb, tb, bb, ivb, ihb, isNeedToFill, fillColor);
		}
		/// <summary>
		/// Zero-based position version of the border and fill call.
		/// </summary>
		public void JustSetRangeCellsStyle(int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow, BorderLine lineStyle = null,
			bool isNoneBorders = false, bool isAllOuterBorders = false, bool isAllBorders = false,
			bool lb = false, bool rb = false, bool tb = false, bool bb = false, //Left, Right, Top, Bottom
			bool ivb = false, bool ihb = false,  //Vertical, Horisontal
			bool isNeedToFill = false, int fillColor = 0x00FFFFFF
			)
		{
			this.SetStyleOfCellsBorderFilling((unoidl.com.sun.star.beans.XPropertySet)((unoidl.com.sun.star.table.XCellRange)WorkingSpreadsheet).getCellRangeByPosition(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow), 
				lineStyle, isNoneBorders, isAllOuterBorders, isAllBorders,
				lb, rb, tb, bb, ivb, ihb, isNeedToFill, fillColor);
		}
		/// <summary>
		/// Loads an image file and places it as a shape on the sheet's draw page at (x, y) with the
		/// given size, all in 1/100 mm, e.g. width 5000 gives 5 cm.
		/// </summary>
		public void InsertImage(string fullFilepath, int x, int y, int width, int height)
		{
            // The shape comes from the document's factory so it can live on this document's draw
            // page; the graphic provider comes from the base factory.
            unoidl.com.sun.star.drawing.XShape MyShape = (unoidl.com.sun.star.drawing.XShape)MSDocumentFactory.createInstance("com.sun.star.drawing.GraphicObjectShape");
            unoidl.com.sun.star.graphic.XGraphicProvider MyGraphicProvider = (unoidl.com.sun.star.graphic.XGraphicProvider)MSBaseFactory.createInstance("com.sun.star.graphic.GraphicProvider");
            PropertyValue[] urlArray = new PropertyValue[1];
            urlArray[0] = new PropertyValue();
            urlArray[0].Name = "URL";
            // The Windows path is turned into the URL form the graphic provider reads.
            urlArray[0].Value = new uno.Any(this.winPath2OOoPath(fullFilepath));
            unoidl.com.sun.star.graphic.XGraphic MyGraphic = MyGraphicProvider.queryGraphic(urlArray);
			((unoidl.com.sun.star.beans.XPropertySet)MyShape).setPropertyValue("Graphic", new uno.Any(typeof(unoidl.com.sun.star.graphic.XGraphic), MyGraphic));
			//Set position of the picture: in 1/100 of MM
			Point pointObj = new Point(x, y);
            MyShape.setPosition(pointObj);
            //Set size of the graphic object: in 1/100 of MM
            Size sizeObj = new Size(width, height);
			MyShape.setSize(sizeObj);
			//Add the graphic object to the draw page of the spreadsheet
			((unoidl.com.sun.star.drawing.XShapes)((unoidl.com.sun.star.drawing.XDrawPageSupplier)this.WorkingSpreadsheet).getDrawPage()).add(MyShape);
			// Zooms to 90 and then to 100, so the view ends at 100 percent.
			this.SetDocumentZoom(90);
			this.SetDocumentZoom(100);
		}
		/// <summary>
		/// Sets the view zoom by sending the ZoomSlider command through the dispatch helper to the
		/// document's dispatch provider, with the percentage as the ZoomSlider.CurrentZoom
		/// argument.
		/// </summary>
		private void SetDocumentZoom(int zoomValue)
		{
			unoidl.com.sun.star.beans.PropertyValue[] args = new unoidl.com.sun.star.beans.PropertyValue[1];
			args[0] = new unoidl.com.sun.star.beans.PropertyValue();
			args[0].Name = "ZoomSlider.CurrentZoom";
			args[0].Value = new uno.Any(zoomValue);
			this.DispatchHelper.executeDispatch(DispatchProvider, ".uno:ZoomSlider", "", 0, args);
		}
		public bool IsOpenOfficeGenerator()
		{
			// Returns true regardless of any state.
			return true;
		}
	}
}
