using System;
using ExcelApp = Microsoft.Office.Interop.Excel.Application;
using _Excel = Microsoft.Office.Interop.Excel;

namespace SpreadsheetWorks.ExcelReportGenerating
{
	/// <summary>
	/// Excel document generator
	/// </summary>
	public class ExcelSpreadsheetGenerator : ExcelDocHelper, ISpreadsheetDocument
	{
		// Используемые данным объектом типы линий (перекодировка используемых в проекте типов линий
		// в типы линий Excel)
		private readonly _Excel.XlVAlign[] XlVAlignConvert = {
			_Excel.XlVAlign.xlVAlignCenter,
			_Excel.XlVAlign.xlVAlignTop,
			_Excel.XlVAlign.xlVAlignCenter,
			_Excel.XlVAlign.xlVAlignBottom,
			_Excel.XlVAlign.xlVAlignJustify
		};
		/// <summary>
		/// Indexed by (int)CellHoriJustify. Entry 0 is never read from SetStyleOfCellsText, because
		/// STANDARD skips the lookup.
		/// </summary>
		private readonly _Excel.XlHAlign[] XlHAlignConvert = {
			_Excel.XlHAlign.xlHAlignLeft,
			_Excel.XlHAlign.xlHAlignLeft,
			_Excel.XlHAlign.xlHAlignCenter,
			_Excel.XlHAlign.xlHAlignRight,
			_Excel.XlHAlign.xlHAlignJustify,
			_Excel.XlHAlign.xlHAlignDistributed
		};
		/// <summary>
		/// Indexed by (int)CellBorderWeight. A weight outside 0..3 throws IndexOutOfRangeException
		/// in SetBordersOfCellsRange.
		/// </summary>
		private readonly _Excel.XlBorderWeight[] XlBorderWeightConvert = {
			_Excel.XlBorderWeight.xlHairline,
			_Excel.XlBorderWeight.xlThin,
			_Excel.XlBorderWeight.xlMedium,
			_Excel.XlBorderWeight.xlThick
		};
		/// <summary>
		/// Used by every text-writing method below. Changing it through SetDefaultFontName affects
		/// only cells written after the change.
		/// </summary>
		private string DefaultFontName = "Times New Roman";
		// Значение в point-ах
		private float DefaultFontHeight = 14;
		/// <summary>
		/// Colour 0 with a thin weight.
		/// </summary>
		private BorderLine _defaultBorderLine = new BorderLine(0, CellBorderWeight.THIN);
		/// <summary>
		/// Пропущенный необязательный параметр COM-вызовов Excel
		/// </summary>
		private readonly object missing = Type.Missing;
		
		/// <summary>
		/// Конструктор
		/// </summary>
		public ExcelSpreadsheetGenerator() : base(null)
		{
		} // end constructor

		/// <summary>
		/// Задать параметры печати документа
		/// </summary>
		/// <param name="marginLeft">левое внешнее поле</param>
		/// <param name="marginRight">правое внешнее поле</param>
		/// <param name="marginTop">верхнее внешнее поле</param>
		/// <param name="marginBottom">нижнее внешнее поле</param>
		/// <param name="paperOrientationLandscape">true - альбомная ориентация страниц</param>
		/// <param name="printScale">Масштаб печати в процентах</param>
		public void SetDocumentPrintParams(int marginLeft = 2000, int marginRight = 2000, int marginTop = 2000, int marginBottom = 2000, bool paperOrientationLandscape = false, int printScale = 100)
		{
			// В миллиметрах
			m_workSheet.PageSetup.TopMargin = m_app.CentimetersToPoints(marginTop / 1000.0);
			// All margins arrive in hundredths of a millimetre. Dividing by 1000 gives
			// centimetres, so the default 2000 gives a 2 cm margin.
			m_workSheet.PageSetup.BottomMargin = m_app.CentimetersToPoints(marginBottom / 1000.0);
			m_workSheet.PageSetup.LeftMargin = m_app.CentimetersToPoints(marginLeft / 1000.0);
			m_workSheet.PageSetup.RightMargin = m_app.CentimetersToPoints(marginRight / 1000.0);
			// Header and footer margins are forced to zero whatever the caller passes.
			m_workSheet.PageSetup.HeaderMargin = m_app.CentimetersToPoints(0);
			m_workSheet.PageSetup.FooterMargin = m_app.CentimetersToPoints(0);

			// Размер бумаги
			m_workSheet.PageSetup.PaperSize = _Excel.XlPaperSize.xlPaperA4;
			// Горизонтальная ориентация страниц
			m_workSheet.PageSetup.Orientation = paperOrientationLandscape ? _Excel.XlPageOrientation.xlLandscape : _Excel.XlPageOrientation.xlPortrait;
			// Масштаб печати
			m_workSheet.PageSetup.Zoom = printScale;
			// Заголовки и линии сетки
			m_workSheet.PageSetup.PrintHeadings = false;
			// Only the cell borders set by this class appear on paper, not Excel's gridlines or
			// row and column headings.
			m_workSheet.PageSetup.PrintGridlines = false;
			// Упрощённое оформление
			m_workSheet.PageSetup.Draft = false;
		} // end SetDocumentPrintParams method

		/// <summary>
		/// Задать область печати
		/// </summary>
		/// <param name="endColumn">Конец области печати (индекс колонки конечной ячейки)</param>
		/// <param name="endRow">Конец области печати (индекс строки конечной ячейки)</param>
		/// <param name="pageHeight">Высота страницы (0-без учёта высоты страниц)</param>
		public void SetPrintArea(int endColumn, int endRow, int pageHeight)
		{
			// The print area always starts at A1. endColumn and endRow are 0-based, so endColumn 5
			// and endRow 9 give A1:F10.
			m_workSheet.PageSetup.PrintArea = GetRangeByIndexes(0, 0, endColumn, endRow).Address[missing, missing, 
			                                                                                     _Excel.XlReferenceStyle.xlA1, missing, missing];
			// Clears breaks from earlier calls so that repeated calls do not pile up breaks.
			m_workSheet.ResetAllPageBreaks();
			// A pageHeight of 0 or less adds no manual breaks, and Excel paginates on its own.
			if (pageHeight > 0)
				for (var rowPageBreak = pageHeight; rowPageBreak <= endRow; rowPageBreak += pageHeight)
				{
					// Row index pageHeight is Excel row pageHeight+1, and a break is placed above
					// it. With pageHeight 40, every page holds 40 rows: breaks fall above rows 41,
					// 81 and so on, up to endRow.
					var hRange = GetRangeByIndexes(0, rowPageBreak, 0, rowPageBreak);
					m_workSheet.HPageBreaks.Add(hRange);
				}
		} // end SetPrintArea method

		/// <summary>
		/// Задать дефолтные размеры строк и столбцов
		/// </summary>
		/// <param name="rowHeight">Высота строки (в mm * 100)</param>
		/// <param name="colWidth">Ширина столбца (в mm * 100)</param>
		/// <param name="columnCount">Кол-во столбцов</param>
		public void SetDefaultRowsHeightsAndColsWidths(double rowHeight, double colWidth, int columnCount = 0)
		{
			// Sets one height for every row on the sheet. rowHeight is in hundredths of a
			// millimetre, so 500 gives 0.5 cm.
			m_workSheet.Cells.RowHeight = m_app.CentimetersToPoints(rowHeight / 1000.0);
			SetDefaultColumnWidthInMmMul100(colWidth, columnCount);
		} // end SetDefaultRowsHeightsAndColsWidths method
		
		/// <summary>
		/// Задать ширину столбцов в mm * 100
		/// </summary>
		private void SetDefaultColumnWidthInMmMul100(double widthMmMul100, int columnCount)
		{
			// Задать ширину стандартного столбца в mm * 100
			var targetWidth = m_app.CentimetersToPoints(widthMmMul100 / 1000.0);
			// Column A serves as the probe. It is measured, then overwritten below along with
			// every other column.
			var column = m_workSheet.Columns[1, missing] as _Excel.Range;

			// ColumnWidth is set in Excel's character units (0..255), but the point width it
			// produces is not linear and is rounded by Excel. So the target in points is found by
			// bisecting over the character-unit value and reading back Width.
			var lowWidth = 0D;
			var highWidth = 255D;
			var selectedOldWidth = 0D;
			var bestApproximationWidth = 0D;
			// 24 halvings of the 0..255 interval narrow it to about 1.5e-5 character units, which
			// is below Excel's own rounding.
			const int ITERATION_COUNT = 24;
			var oldExcelWidth = 255D;
			// MaxValue marks that no tried width reached the target.
			var lowestWidth = double.MaxValue;
			var lowestOldExcelWidth = 255D;
			
			for (var i = 0; i < ITERATION_COUNT; i++)
			{
				// Условный сдвиг бинарного поиска
				var mid = (lowWidth + highWidth) / 2D;
				// Пробную ширину устанавливаем как ширину стандартной колонки Excel
				column.ColumnWidth = mid;
				// Запоминаем её в пунктах
				var currentWidth = (double)column.Width;
				// Проверяем на соответствие с целевым
				if (currentWidth <= targetWidth && currentWidth >= bestApproximationWidth)
				{
					// Если ближе к целевой в сторону меньшей ширины, чем предыдущие варианты, то запоминаем
					bestApproximationWidth = currentWidth;
					// The width is read back from Excel instead of keeping mid, because Excel
					// snaps the value it stores.
					selectedOldWidth = (double)column.ColumnWidth;
				} // end if
				
				// Tracks the smallest tried width at or above the target, which forms the upper
				// bracket for the spreading step below.
				if (currentWidth >= targetWidth && currentWidth <= lowestWidth)
				{
					// Если ближе к целевой в сторону большей ширины, чем предыдущие варианты, то запоминаем
					lowestWidth = currentWidth;
					lowestOldExcelWidth = (double)column.ColumnWidth;
				} // end if
				
				// Готовим дальнейший подбор корректировкой бинарного поиска
				if (currentWidth < targetWidth)
					lowWidth = mid;
				else
					highWidth = mid;
			} // end for i
			
			// Every column gets the largest width not above the target. If no trial was at or
			// below the target, this stays 0.
			m_workSheet.Cells.ColumnWidth = selectedOldWidth;
			
			// The mixing step is skipped when no column count is given, when no width reached the
			// target, or when the two brackets coincide.
			if (columnCount <= 0 || lowestWidth == double.MaxValue || lowestWidth <= bestApproximationWidth)
				return;
			// Вычисляем насколько ближе к нижней границе подходит целевая ширина
			// относительно верхней и нижней границы найденных допустимых значений ширины для Excel:
			// 0 = самая нижняя из возможных, 1 = самая верхняя из возможных
			var formalTargetWidth = (targetWidth - bestApproximationWidth) / (lowestWidth - bestApproximationWidth);
			// Запоминаем кол-во столбцов
			var columnCountTarget = (int)Math.Round(formalTargetWidth * columnCount);
			// Корректируем, т.к. округляв могло и выходить за пределы количества столбцов
			columnCountTarget = Math.Max(0, Math.Min(columnCount, columnCountTarget));
			// Spreads the wider columns evenly instead of bunching them. In the 5-of-10 example,
			// k*5/10 steps up at k = 1, 3, 5, 7 and 9, which widens columns B, D, F, H and J.
			for (var k = 0; k < columnCount; k++)
			{
				// Определяем равномерно сколько столбцов имеет ширину selectedOldWidth (старая),
				// а сколько lowestOldExcelWidth (новая). При этом, если lowestOldExcelWidth ближе к исходной ширине
				// чем selectedOldWidth, то должно выйти больше столбцов первой группы, иначе больше второй
				var currentTargetIndex = k * columnCountTarget / columnCount;
				// Integer division. A column is widened only where the running share crosses the
				// next whole number.
				var nextTargetIndex = (k + 1) * columnCountTarget / columnCount;
				if (nextTargetIndex <= currentTargetIndex)
					continue;
				(m_workSheet.Columns[k + 1, missing] as _Excel.Range)!.ColumnWidth = lowestOldExcelWidth;
			} // end for
		} // end SetDefaultColumnWidthInMmMul100 method

		/// <summary>
		/// Задать дефолтный шрифт для вывода в ячейках
		/// </summary>
		/// <param name="fontName">Имя шрифта</param>
		public void SetDefaultFontName(string fontName)
		{
			// null is kept as is. The text methods then skip setting the font name.
			DefaultFontName = fontName;
		} // end SetDefaultFontName method
		
		/// <summary>
		/// Задать дефолтный размер шрифта для вывода в ячейках
		/// </summary>
		/// <param name="fontHeight">Размер шрифта</param>
		public void SetDefaultFontHeight(float fontHeight)
		{
			// A negative or NaN value makes the text methods leave the font size unchanged.
			DefaultFontHeight = fontHeight;
		} // end SetDefaultFontHeight method

		/// <summary>
		/// Изменить высоту строки
		/// </summary>
		/// <param name="cellRow">Индекс строки в ячейках</param>
		/// <param name="sizeInMmDiv100">Высота строки (в mm / 100)</param>
		public void SetRowHeight(int cellRow, int sizeInMmDiv100)
		{
			// The row is addressed as an A1 row reference "n:n", so cellRow here is 1-based,
			// unlike the 0-based rowIndex of GetRowHeightMmMul100.
			var row = m_workSheet.get_Range(cellRow.ToString() + ":" + cellRow.ToString(), missing);
			// The value is divided by 1000 to get centimetres, as with the margins: 600 gives 0.6
			// cm.
			row.RowHeight = m_app.CentimetersToPoints(sizeInMmDiv100 / 1000.0);
		} // end SetRowHeight method

		/// <summary>
		/// Получить высоту строки
		/// </summary>
		/// <param name="rowIndex">Индекс строки в ячейках</param>
		/// <returns>Высота строки (в mm / 100)</returns>
		public int GetRowHeightMmMul100(int rowIndex)
		{
			// rowIndex is 0-based. The result is in the same unit that SetRowHeight takes.
			return PointsToMmMul100((double)GetRangeByIndexes(0, rowIndex, 0, rowIndex).Height);
		} // end GetRowHeight method

		/// <summary>
		/// Пуста ли строка ячеек таблицы
		/// </summary>
		/// <param name="rowIndex">Номер строки</param>
		/// <param name="colCount">Кол-во столбцов для проверки</param>
		/// <returns>Пуста ли строка</returns>
		public bool IsRowEmpty(int rowIndex, int colCount)
		{
			return false;
		} // end IsRowEmpty method

		/// <summary>
		/// Получить ширину столбца
		/// </summary>
		/// <param name="colIndex">Индекс столбца</param>
		/// <returns>Ширина столбца (в mm / 100)</returns>
		public int GetColWidthMmMul100(int colIndex)
		{
			// colIndex is 0-based.
			return PointsToMmMul100((double)GetRangeByIndexes(colIndex, 0, colIndex, 0).Width);
		} // end GetColWidth method

		/// <summary>
		/// Конвертировать пункты в миллиметры, умноженные на 100
		/// </summary>
		private static int PointsToMmMul100(double points)
		{
			// 72 points make one inch (2.54 cm). Points × 2.54 / 72 gives centimetres, and × 1000
			// gives hundredths of a millimetre, so 72 pt gives 2540.
			return (int)Math.Round(points * 2.54 / 72.0 * 1000.0);
		} // end PointsToMmMul100 method

		/// <summary>
		/// Пуст ли столбец ячеек таблицы
		/// </summary>
		/// <param name="colIndex">Номер столбца</param>
		/// <param name="rowCount">Кол-во строк для проверки</param>
		/// <returns>Пуст ли столбец</returns>
		public bool IsColEmpty(int colIndex, int rowCount)
		{
			return false;
		} // end IsColEmpty method

		/// <summary>
		/// Установить ширину столбца
		/// </summary>
		/// <param name="colIndex">Индекс столбца</param>
		/// <param name="widthMmMul100">Ширина столбца (в mm * 100)</param>
		public void SetColWidth(int colIndex, int widthMmMul100)
		{
		} // end SetColWidth method

		/// <summary>
		/// Количество листов в документе (-1 - документ не создан)
		/// </summary>
		public int SpreadsheetsCount
		{
			get
			{
				if (m_workBook != null)
					return m_workBook.Worksheets.Count;

				return -1;
			}
		} // end SpreadsheetsCount property

		/// <summary>
		/// Выбрать лист, с которым работают дальнейшие вызовы
		/// </summary>
		/// <param name="index">Индекс листа (от 0; у Excel листы нумеруются от 1)</param>
		public void SetWorkingSpreadsheet(int index)
		{
			if (m_workBook != null)
				m_workSheet = (_Excel.Worksheet)m_workBook.Worksheets[index + 1];
			else
				throw new Exception("Document not created");
		} // end SetWorkingSpreadsheet method

		/// <summary>
		/// Вставить новый лист с указанным именем на указанную позицию
		/// </summary>
		/// <param name="name">Имя листа</param>
		/// <param name="index">Позиция листа (от 0)</param>
		public void InsertSpreadsheet(string name, short index)
		{
			if (m_workBook != null)
			{
				var sheets = m_workBook.Worksheets;
				// Excel inserts before or after an existing sheet, so a position past the last
				// sheet appends the new one at the end.
				var sheet = index < sheets.Count
					? (_Excel.Worksheet)sheets.Add(sheets[index + 1], missing, missing, missing)
					: (_Excel.Worksheet)sheets.Add(missing, sheets[sheets.Count], missing, missing);
				sheet.Name = name;
			}
			else
				throw new Exception("Document not created");
		} // end InsertSpreadsheet method

		#region Внутренние (private) методы
		/// <summary>
		/// Взять объект ячейки по значениям индексов
		/// примечание: у Excel первая строка - это индекс 0
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="rgSecondCol">Индекс второго столбца</param>
		/// <param name="rgSecondRow">Индекс второй строки</param>
		/// <returns>Объект ячейки</returns>
		private _Excel.Range GetRangeByIndexes(int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow)
		{
				// Converts 0-based indexes to Excel's 1-based Cells indexing. The range spans both
				// corners inclusively.
				return m_workSheet.get_Range(m_workSheet.Cells[rgFirstRow + 1, rgFirstCol + 1], m_workSheet.Cells[rgSecondRow + 1, rgSecondCol + 1]);
		} // end GetRangeByIndexes method

		/// <summary>
		/// Взять объект ячейки по буквенно-цифровым значениям
		/// </summary>
		/// <param name="rgFirstCol">Первый столбец</param>
		/// <param name="rgFirstRow">Первая строка</param>
		/// <param name="rgSecondCol">Второй столбец</param>
		/// <param name="rgSecondRow">Вторая строка</param>
		/// <returns>Объект ячейки</returns>
		private _Excel.Range GetRangeByName(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow)
		{
			// Builds A1 addresses such as "B" + 3 → "B3". Rows here are 1-based.
			return m_workSheet.get_Range(rgFirstCol + rgFirstRow.ToString(), rgSecondCol + rgSecondRow.ToString());
		} // end GetRange method

	    /// <summary>
	    /// Взять объект ячейки по буквенно-цифровым значениям
	    /// </summary>
	    /// <param name="col">Столбец</param>
	    /// <param name="row">Строка</param>
	    /// <returns>Объект ячейки</returns>
	    private _Excel.Range GetCellByName(string col, int row)
	    {
	        // Excel accepts a column letter as the second Cells index. row is 1-based.
	        return m_workSheet.Cells[row, col] as _Excel.Range;
	    } // end GetCellByName method

		/// <summary>
		/// Объединить ячейки в указанном диапазоне
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		private void MergeRange(_Excel.Range rg)
		{
			rg.Merge(null);
		} // end MergeRange method

		/// <summary>
		/// Задать значение указанной ячейке таблицы
		/// typical target value: Int values (numbers written with no spaces between groups), float values (written withh dot pointer, and integer part with no spaces between groups), string values (with quote signs at start and end of string),
		///   data values (number groups at form [day].[month].[year] [hour]:[minute]:[second], in which elements written with no loss zero to left if it need),
		///   functions (Excel functions with usual Excel format for functions - '=name of function(args separated by ";")', for example '=SIN(5)', '=SUM(A1;A2)', etc), defined name
		/// </summary>
		/// <param name="cellCol">Столбец</param>
		/// <param name="cellRow">Строка</param>
		/// <param name="value">Значение ячейки</param>
		private void SetItem(string cellCol, int cellRow, string value)
		{
			// A string written here is interpreted by Excel just as typed input would be, so text
			// beginning with "=" becomes a formula.
			m_workSheet.Cells[cellRow, cellCol] = value;
		} // end SetItem method

		/// <summary>
		/// Задать значение указанной ячейке таблицы
		/// typical target value: Int values (numbers written with no spaces between groups), float values (written withh dot pointer, and integer part with no spaces between groups), string values (with quote signs at start and end of string),
		///   data values (number groups at form [day].[month].[year] [hour]:[minute]:[second], in which elements written with no loss zero to left if it need),
		///   functions (Excel functions with usual Excel format for functions - '=name of function(args separated by ";")', for example '=SIN(5)', '=SUM(A1;A2)', etc), defined name
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="value">Значение ячейки</param>
		private void SetItem(int rgFirstCol, int rgFirstRow, string value)
		{
			// 0-based indexes. Row 0 and column 0 map to A1.
			m_workSheet.Cells[rgFirstRow + 1, rgFirstCol + 1] = value;
		} // end SetItem method

		/// <summary>
		/// Задать значение указанной ячейке таблицы
		/// typical target value: Int values (numbers written with no spaces between groups), float values (written withh dot pointer, and integer part with no spaces between groups), string values (with quote signs at start and end of string),
		///   data values (number groups at form [day].[month].[year] [hour]:[minute]:[second], in which elements written with no loss zero to left if it need),
		///   functions (Excel functions with usual Excel format for functions - '=name of function(args separated by ";")', for example '=SIN(5)', '=SUM(A1;A2)', etc), defined name
		/// </summary>
		/// <param name="cellCol">Столбец</param>
		/// <param name="cellRow">Строка</param>
		/// <param name="value">Значение ячейки</param>
		private void SetItem(string cellCol, int cellRow, double value)
		{
			m_workSheet.Cells[cellRow, cellCol] = value;
		} // end SetItem method

		/// <summary>
		/// Задать значение указанной ячейке таблицы
		/// typical target value: Int values (numbers written with no spaces between groups), float values (written withh dot pointer, and integer part with no spaces between groups), string values (with quote signs at start and end of string),
		///   data values (number groups at form [day].[month].[year] [hour]:[minute]:[second], in which elements written with no loss zero to left if it need),
		///   functions (Excel functions with usual Excel format for functions - '=name of function(args separated by ";")', for example '=SIN(5)', '=SUM(A1;A2)', etc), defined name
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="value">Значение ячейки</param>
		private void SetItem(int rgFirstCol, int rgFirstRow, double value)
		{
			// Writing a double keeps the cell numeric, so a number format set on it applies.
			m_workSheet.Cells[rgFirstRow + 1, rgFirstCol + 1] = value;
		} // end SetItem method
		
		/// <summary>
		/// Установить значения стилей оформления ячеек таблицы - всякие тонкие рамки вроде границ ячеек и т. п.
		/// </summary>
		/// <param name="rg">Диапазон ячеек таблицы</param>
		/// <param name="lb">По левой границе диапазона ячеек - тонкая рамка</param>
		/// <param name="rb">По правой границе диапазона ячеек - тонкая рамка</param>
		/// <param name="tb">По верхней границе диапазона ячеек - тонкая рамка</param>
		/// <param name="bb">По нижней границе диапазона ячеек - тонкая рамка</param>
		/// <param name="ivb">Внутренняя вертикальная граница диапазона ячеек - тонкая рамка</param>
		/// <param name="ihb">Внутренняя горизонтальная граница диапазона ячеек - тонкая рамка</param>
		private void SetDefaultBordersOfCellsRange(_Excel.Range rg, bool lb, bool rb, bool tb, bool bb, bool ivb, bool ihb)
		{
			// Only the line style is set, so colour and weight stay whatever Excel currently has
			// for that edge.
			if (lb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlEdgeLeft].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (rb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlEdgeRight].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (tb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlEdgeTop].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (bb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlEdgeBottom].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (ivb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlInsideVertical].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (ihb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlInsideHorizontal].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
		} // end SetDefaultBordersOfCellsRange method
		
		/// <summary>
		/// Установить значения стилей оформления ячеек таблицы - всякие тонкие рамки вроде границ ячеек и т. п.
		/// </summary>
		/// <param name="rg">Диапазон ячеек таблицы</param>
		/// <param name="lb">По левой границе диапазона ячеек - тонкая рамка</param>
		/// <param name="rb">По правой границе диапазона ячеек - тонкая рамка</param>
		/// <param name="tb">По верхней границе диапазона ячеек - тонкая рамка</param>
		/// <param name="bb">По нижней границе диапазона ячеек - тонкая рамка</param>
		/// <param name="ivb">Внутренняя вертикальная граница диапазона ячеек - тонкая рамка</param>
		/// <param name="ihb">Внутренняя горизонтальная граница диапазона ячеек - тонкая рамка</param>
		/// <param name="lineStyle">Стиль линии</param>
		private void SetBordersOfCellsRange(_Excel.Range rg, bool lb, bool rb, bool tb, bool bb, bool ivb, bool ihb, BorderLine lineStyle)
		{
			if (lb)
			{
				// For each edge, the colour and then the weight are applied before the line style
				// is set to continuous.
				rg.Borders[_Excel.XlBordersIndex.xlEdgeLeft].Color = lineStyle.Color;
				rg.Borders[_Excel.XlBordersIndex.xlEdgeLeft].Weight = XlBorderWeightConvert[(int)lineStyle.BorderWeight];
				rg.Borders[_Excel.XlBordersIndex.xlEdgeLeft].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (rb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlEdgeRight].Color = lineStyle.Color;
				rg.Borders[_Excel.XlBordersIndex.xlEdgeRight].Weight = XlBorderWeightConvert[(int)lineStyle.BorderWeight];
				rg.Borders[_Excel.XlBordersIndex.xlEdgeRight].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (tb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlEdgeTop].Color = lineStyle.Color;
				rg.Borders[_Excel.XlBordersIndex.xlEdgeTop].Weight = XlBorderWeightConvert[(int)lineStyle.BorderWeight];
				rg.Borders[_Excel.XlBordersIndex.xlEdgeTop].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (bb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlEdgeBottom].Color = lineStyle.Color;
				rg.Borders[_Excel.XlBordersIndex.xlEdgeBottom].Weight = XlBorderWeightConvert[(int)lineStyle.BorderWeight];
				rg.Borders[_Excel.XlBordersIndex.xlEdgeBottom].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (ivb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlInsideVertical].Color = lineStyle.Color;
				rg.Borders[_Excel.XlBordersIndex.xlInsideVertical].Weight = XlBorderWeightConvert[(int)lineStyle.BorderWeight];
				rg.Borders[_Excel.XlBordersIndex.xlInsideVertical].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
			
			if (ihb)
			{
				rg.Borders[_Excel.XlBordersIndex.xlInsideHorizontal].Color = lineStyle.Color;
				rg.Borders[_Excel.XlBordersIndex.xlInsideHorizontal].Weight = XlBorderWeightConvert[(int)lineStyle.BorderWeight];
				rg.Borders[_Excel.XlBordersIndex.xlInsideHorizontal].LineStyle = _Excel.XlLineStyle.xlContinuous;
			} // end if
		} // end SetBordersOfCellsRange method
		
		/// <summary>
		/// Сбросить все оформление границ ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		private void ResetBordersOfCellsRange(_Excel.Range rg)
		{
			// Clears all six border kinds, including the inner ones, which have no effect on a
			// single cell.
			rg.Borders[_Excel.XlBordersIndex.xlEdgeLeft].LineStyle = _Excel.XlLineStyle.xlLineStyleNone;
			rg.Borders[_Excel.XlBordersIndex.xlEdgeRight].LineStyle = _Excel.XlLineStyle.xlLineStyleNone;
			rg.Borders[_Excel.XlBordersIndex.xlEdgeTop].LineStyle = _Excel.XlLineStyle.xlLineStyleNone;
			rg.Borders[_Excel.XlBordersIndex.xlEdgeBottom].LineStyle = _Excel.XlLineStyle.xlLineStyleNone;
			rg.Borders[_Excel.XlBordersIndex.xlInsideVertical].LineStyle = _Excel.XlLineStyle.xlLineStyleNone;
			rg.Borders[_Excel.XlBordersIndex.xlInsideHorizontal].LineStyle = _Excel.XlLineStyle.xlLineStyleNone;
		} // end ResetBordersOfCellsRange method

		/// <summary>
		/// Задать цвет текста выделенных ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="color">Цвет ячеек</param>
		private void SetCellsCharColor(_Excel.Range rg, int color)
		{
            // color is 0xRRGGBB. FromArgb reads it with alpha 0, and ToOle reorders it into the
            // BGR integer Excel expects, so 0xFF0000 gives red.
            rg.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(color));
		} // end SetCellsCharColor method

		/// <summary>
		/// Установить высоту текста выделенных ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="height">Высота текста ячеек</param>
		private void SetCellsCharHeight(_Excel.Range rg, float height)
		{
			rg.Font.Size = height;
		} // end SetCellsCharHeight method
		
		/// <summary>
		/// Задать цвет фона выделенных ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="color">Цвет фона</param>
		private void SetCellsBackColor(_Excel.Range rg, int color)
		{
            // Same RRGGBB-to-OLE conversion as for the text colour.
            rg.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(color));
		} // end SetCellsBackColor method

		/// <summary>
		/// Делает шрифт выделенных ячеек жирным
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		private void SetCellsTextStyleToBold(_Excel.Range rg)
		{
			
			rg.Font.Bold = true;
		} // end SetCellsTextStyleToBold method

		/// <summary>
		/// Делает шрифт выделенных ячеек курсивом
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		private void SetCellsTextStyleToItalic(_Excel.Range rg)
		{
			
			rg.Font.Italic = true;
		} // end SetCellsTextStyleToItalic method

		/// <summary>
		/// Задать тип шрифта для выделенных ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="font">Идентификатор шрифта</param>
		private void SetCellsFontTo(_Excel.Range rg, string font)
		{
			rg.Font.Name = font;
		} // end SetCellsFontTo method

		/// <summary>
		/// Включить/выключить перенос слов в тексте выделенных ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="wrap">Словопереносить выделенные ячейки или нет</param>
		private void SetCellsTextWrapping(_Excel.Range rg, bool wrap)
		{
			
			rg.WrapText = wrap;
		} // end SetCellsTextWrapping method

		/// <summary>
		/// Установить горизонтальное выравнивание текста выбранных ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="xlHAlign">Регламент выравнивания</param>
		private void SetCellsTextHoriJustify(_Excel.Range rg, _Excel.XlHAlign xlHAlign)
		{
			
			rg.HorizontalAlignment = xlHAlign;
		} // end SetCellsTextHoriJustify method

		/// <summary>
		/// Установить вертикальное выравнивание текста выбранных ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="xlVAlign">Регламент выравнивания</param>
		private void SetCellsTextVertJustify(_Excel.Range rg, _Excel.XlVAlign xlVAlign)
		{
			rg.VerticalAlignment = xlVAlign;
		} // end SetCellsTextVertJustify method

		/// <summary>
		/// Установить строку формата числа в выбранных ячейках таблицы 
		/// </summary>
		/// <param name="rg">Диапазон ячеек</param>
		/// <param name="numberFormat">Строка формата числа</param>
		private void SetCellNumberFormatString(_Excel.Range rg, string numberFormat)
		{
			// The local format follows the user's regional settings for decimal and group
			// separators, so "# ##0,00" and "#,##0.00" can both be valid depending on locale.
			rg.NumberFormatLocal = numberFormat;
		} // end SetCellNumberFormatString method

		/// <summary>
		/// Установить всевозможные свойства для диапазона ячеек, касающиеся заливки и границ ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек таблицы</param>
		/// <param name="lineStyle">Стиль линии</param>
		/// <param name="isNoneBorders">Сбросить все границы</param>
		/// <param name="isAllOuterBorders">Установить все обрамляющие границы - сверху, слева, справа, внизу</param>
		/// <param name="isAllBorders">Установить все границы - сверху, слева, справа, внизу, внутренние горизонтальные и вертикальные границы диапазона ячеек</param>
		/// <param name="lb">Левая граница диапазона ячеек</param>
		/// <param name="rb">Правая граница диапазона ячеек</param>
		/// <param name="tb">Верхняя граница диапазона ячеек</param>
		/// <param name="bb">Нижняя граница диапазона ячеек</param>
		/// <param name="ivb">Внутренняя вертикальная граница диапазона ячеек</param>
		/// <param name="ihb">Внутренняя горизонтальная граница диапазона ячеек</param>
		/// <param name="isNeedToFill">Требуется ли заполнить цветом заливки</param>
		/// <param name="fillColor">Цвет заливки</param>
		private void SetStyleOfCellsBorderFilling(_Excel.Range rg, BorderLine lineStyle = null, bool isNoneBorders = false, bool isAllOuterBorders = false, bool isAllBorders = false,
		                                          bool lb = false, bool rb = false, bool tb = false, bool bb = false, bool ivb = false, bool ihb = false, 
		                                          bool isNeedToFill = false, int fillColor = 0xFFFFFF)
		{
			// Fill is applied independently of the border options.
			if (isNeedToFill)
			{
				SetCellsBackColor(rg, fillColor);
			} // end if
					
			// With no line style, borders take Excel's default thin continuous look. The flags are
			// exclusive, checked in this order: isNoneBorders, isAllOuterBorders, isAllBorders,
			// then the individual edges.
			if (lineStyle == null)
			{
				if (isNoneBorders)
				{
					// Убираем все границы
					ResetBordersOfCellsRange(rg);
				}
				else if (isAllOuterBorders)
				{
					// Обрамляем со всех сторон
					SetDefaultBordersOfCellsRange(rg, true, true, true, true, false, false);
				}
				else if (isAllBorders)
				{
					// Все линии делаем черными
					SetDefaultBordersOfCellsRange(rg, true, true, true, true, true, true);
				}
				else
				{
					// Устанавливаем только требуемые линии определённого цвета
					SetDefaultBordersOfCellsRange(rg, lb, rb, tb, bb, ivb, ihb);
				} // end else
			}
			else
			{
				// Same precedence as above, but every chosen edge takes the colour and weight of
				// lineStyle.
				if (isNoneBorders)
				{
					// Убираем все границы
					ResetBordersOfCellsRange(rg);
				}
				else if (isAllOuterBorders)
				{
					// Обрамляем со всех сторон
					SetBordersOfCellsRange(rg, true, true, true, true, false, false, lineStyle);
				}
				else if (isAllBorders)
				{
					// Все линии делаем черными
					SetBordersOfCellsRange(rg, true, true, true, true, true, true, lineStyle);
				}
				else
				{
					// Устанавливаем только требуемые линии определённого цвета
					SetBordersOfCellsRange(rg, lb, rb, tb, bb, ivb, ihb, lineStyle);
				} // end else
			} // end else
		} // end SetStyleOfCellsBorderFilling method

		/// <summary>
		/// Установить всевозможные свойства для диапазона ячеек, касающиеся оформления текста ячеек
		/// </summary>
		/// <param name="rg">Диапазон ячеек таблицы</param>
		/// <param name="setCharColor">Установить цвет символов</param>
		/// <param name="charColor">Цвет символов</param>
		/// <param name="charHeight">Высота символов</param>
		/// <param name="setBold">Установить жирный текст</param>
		/// <param name="setItalic">Установить наклонный (курсивный) текст</param>
		/// <param name="setFontName">Установить выбранный шрифт (null - не выбирать)</param>
		/// <param name="setWrap">Установить перенос слов</param>
		/// <param name="setHoriJustify">Установить выравнивание по горизонтали</param>
		/// <param name="setVertJustify">Установить вырванивание по вертикали</param>
		/// <param name="setNumberFormat">Установить формат числа (например, '# ##0,00' или '#,##0.00' (оба случая - вывод с точностью до 2-х
		///  цифр после запятой (или точки - зависит от onfiguration))</param>
		private void SetStyleOfCellsText(_Excel.Range rg, bool setCharColor = false, int charColor = 0, float charHeight = -1, bool setBold = false, 
		                                 bool setItalic = false, string setFontName = null, bool setWrap = false, 
		                                 CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
		                                 CellVertJustify setVertJustify = CellVertJustify.STANDARD,
		                                 string setNumberFormat = null)
		{
			// Each property is applied only when requested, so calling with all defaults leaves
			// the range unchanged.
			if (setCharColor)
			{
				SetCellsCharColor(rg, charColor);
			} // end if
			
			// -1 (the default) and NaN both mean that the size is left as is. A size of 0 passes
			// this check.
			if ((charHeight >= 0) && (!float.IsNaN(charHeight)))
			{	
				SetCellsCharHeight(rg, charHeight);
			} // end if
			if (setBold)
			{
				SetCellsTextStyleToBold(rg);
			} // end if
			
			if (setItalic)
			{
				SetCellsTextStyleToItalic(rg);
			} // end if

			if (setFontName != null)
			{
				SetCellsFontTo(rg, setFontName);
			} // end if

			// STANDARD means the alignment is left untouched, not reset.
			if (setHoriJustify != CellHoriJustify.STANDARD)
			{
				SetCellsTextHoriJustify(rg, XlHAlignConvert[(int)setHoriJustify]);
			} // end if
			
			if (setVertJustify != CellVertJustify.STANDARD)
			{
				SetCellsTextVertJustify(rg, XlVAlignConvert[(int)setVertJustify]);
			} // end if
			
			// Wrapping can only be switched on here. A false value never clears existing wrapping.
			if (setWrap)
			{
				SetCellsTextWrapping(rg, setWrap);
			} // end if
			
			if (setNumberFormat != null)
			{
				SetCellNumberFormatString(rg, setNumberFormat);
			} // end if

		} // end SetStyleOfCellsText method
		#endregion

		#region Методы ISpreadsheetDocument, вызываемые node-контекстом
		/// <summary>
		/// Задать значение ячейки таблицы
		/// typical target value: Int values (numbers written with no spaces between groups), float values (written withh dot pointer, and integer part with no spaces between groups), string values (with quote signs at start and end of string),
		///   data values (number groups at form [day].[month].[year] [hour]:[minute]:[second], in which elements written with no loss zero to left if it need),
		///   functions (Excel functions with usual Excel format for functions - '=name of function(args separated by ";")', for example '=SIN(5)', '=SUM(A1;A2)', etc)
		/// </summary>
		/// <param name="cellCol">Столбец</param>
		/// <param name="cellRow">Строка</param>
		/// <param name="numericValue">Значение ячейки</param>
		public void JustSetCellNumericValue(string cellCol, int cellRow, double numericValue)
		{
			SetItem(cellCol, cellRow, numericValue);
		} // end JustSetCellNumericValue method

		/// <summary>
		/// Задать значение ячейки таблицы
		/// typical target value: Int values (numbers written with no spaces between groups), float values (written withh dot pointer, and integer part with no spaces between groups), string values (with quote signs at start and end of string),
		///   data values (number groups at form [day].[month].[year] [hour]:[minute]:[second], in which elements written with no loss zero to left if it need),
		///   functions (Excel functions with usual Excel format for functions - '=name of function(args separated by ";")', for example '=SIN(5)', '=SUM(A1;A2)', etc)
		/// </summary>
		/// <param name="cellCol">Столбец</param>
		/// <param name="cellRow">Строка</param>
		/// <param name="stringValue">Значение ячейки</param>
		public void JustSetCellStringValue(string cellCol, int cellRow, string stringValue)
		{
			SetItem(cellCol, cellRow, stringValue);
		} // end JustSetCellStringValue method

        /// <summary>
        /// Залить ячейку по центру по вертикали
        /// </summary>
        /// <param name="cellCol">Столбец</param>
        /// <param name="cellRow">Строка</param>
        /// <param name="cellText">Текст</param>
        public void JustSetCellTextOnVCenter(string cellCol, int cellRow, string cellText)
        {
            // Style is applied before the value is written. The font and size are always the class
            // defaults.
            var crange = GetCellByName(cellCol, cellRow);
            SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setVertJustify: CellVertJustify.CENTER);
            SetItem(cellCol, cellRow, cellText);
        } // end JustSetCellTextOnVCenter method
        
        /// <summary>
        /// Залить ячейку по центру по вертикали, часть текста с жирным шрифтом
        /// </summary>
        public void JustSetCellTextOnVCenterWithBoldSuffix(string cellCol, int cellRow, string normalText, string boldText)
        {
            var crange = GetCellByName(cellCol, cellRow);
            SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setVertJustify: CellVertJustify.CENTER);
            var normal = normalText ?? "";
            var bold = boldText ?? "";
            SetItem(cellCol, cellRow, normal + bold);
            // Characters is 1-based, so the bold part starts right after the normal text. For "ab"
            // + "cd", the span starts at 3 with length 2.
            if (bold.Length > 0)
                crange.Characters[normal.Length + 1, bold.Length].Font.Bold = true;
        }

        /// <summary>
        /// Залить ячейку по центру по вертикали, две части текста с жирным шрифтом
        /// </summary>
        public void JustSetCellTextOnVCenterWithBoldSegments(string cellCol, int cellRow, string normal1, string bold1, string normal2, string bold2)
        {
            // null segments count as empty strings, so the offsets below stay correct.
            var crange = GetCellByName(cellCol, cellRow);
            SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setVertJustify: CellVertJustify.CENTER);
            var n1 = normal1 ?? "";
            var b1 = bold1 ?? "";
            var n2 = normal2 ?? "";
            var b2 = bold2 ?? "";
            SetItem(cellCol, cellRow, n1 + b1 + n2 + b2);
            if (b1.Length > 0)
                crange.Characters[n1.Length + 1, b1.Length].Font.Bold = true;
            // The second bold span starts after the three preceding segments. For "a" + "bb" + "c"
            // + "dd", it starts at 5 with length 2.
            if (b2.Length > 0)
                crange.Characters[n1.Length + b1.Length + n2.Length + 1, b2.Length].Font.Bold = true;
        }

        // Cell styles init procedture methods ************************************************************

		/// <summary>
		/// Объединить ячейки в указанном диапазоне, задать ему обрамляющие границы, разместить текст по центру
		/// </summary>
        /// <param name="rgFirstCol">Первый столбец</param>
        /// <param name="rgFirstRow">Первая строка</param>
        /// <param name="rgSecondCol">Второй столбец</param>
        /// <param name="rgSecondRow">Вторая строка</param>
        /// <param name="cellText">Текст</param>
		public void JustMergeSetTextAtCenterWithUnderline(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow, string cellText)
		{
			// Letters and 1-based rows. The value goes into the top-left cell, which holds the
			// content of a merged area.
			var crange = GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			MergeRange(crange);
			SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setHoriJustify: CellHoriJustify.CENTER, setVertJustify: CellVertJustify.CENTER);
			// Only the bottom edge gets a border, which forms the underline.
			SetStyleOfCellsBorderFilling(crange, bb: true);
			SetItem(rgFirstCol, rgFirstRow, cellText);
		} // end JustMergeSetTextAtCenterWithUnderline method

		/// <summary>
		/// Объединить ячейки в указанном диапазоне, задать выравнивание текста и перенос слов
		/// </summary>
		/// <param name="rgFirstCol">Первый столбец</param>
		/// <param name="rgFirstRow">Первая строка</param>
		/// <param name="rgSecondCol">Второй столбец</param>
		/// <param name="rgSecondRow">Вторая строка</param>
		/// <param name="cellText">Текст</param>
		/// <param name="hAlign">Выравнивание по горизонтали</param>
		/// <param name="vAlign">Выравнивание по вертикали</param>
		/// <param name="wrap">Перенос слов</param>
		public void JustMergeSetTextAlignWrap(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow, string cellText,
		                                      CellHoriJustify hAlign = CellHoriJustify.CENTER, CellVertJustify vAlign = CellVertJustify.CENTER, bool wrap = false)
		{
			var crange = GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			MergeRange(crange);
			SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setWrap: wrap, setHoriJustify: hAlign, setVertJustify: vAlign);
			SetItem(rgFirstCol, rgFirstRow, cellText);
		} // end JustMergeSetTextAlignWrap method

		/// <summary>
		/// Объединить ячейки в указанном диапазоне, задать ему обрамляющие границы, разместить текст по центру,
		///   включить перенос слов
		/// примечание: у Excel первая строка - это индекс 1
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="rgSecondCol">Индекс второго столбца</param>
		/// <param name="rgSecondRow">Индекс второй строки</param>
		/// <param name="cellText">Текст</param>
		public void JustMergeIntervalAsTableCellAndSetText(string rgFirstCol, int rgFirstRow,
		                                                   string rgSecondCol, int rgSecondRow, string cellText)
		{
			// Letters and 1-based rows.
			var crange = GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			MergeRange(crange);
			SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setWrap: true, setHoriJustify: CellHoriJustify.CENTER, setVertJustify: CellVertJustify.CENTER);
			SetStyleOfCellsBorderFilling(crange, isAllOuterBorders: true);
			SetItem(rgFirstCol, rgFirstRow, cellText);
		} // end JustMergeIntervalAsTableCellAndSetText method

		/// <summary>
		/// Объединить ячейки в указанном диапазоне, задать ему обрамляющие границы, разместить текст по центру,
		///   включить перенос слов
		/// примечание: у Excel первая строка - это индекс 0
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="rgSecondCol">Индекс второго столбца</param>
		/// <param name="rgSecondRow">Индекс второй строки</param>
		/// <param name="cellText">Текст</param>
		public void JustMergeIntervalAsTableCellAndSetText(int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow, string cellText)
		{
			// 0-based indexes, converted inside GetRangeByIndexes and SetItem.
			var crange = GetRangeByIndexes(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			MergeRange(crange);
			SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setWrap: true, setHoriJustify: CellHoriJustify.CENTER, setVertJustify: CellVertJustify.CENTER);
			SetStyleOfCellsBorderFilling(crange, isAllOuterBorders: true);
			SetItem(rgFirstCol, rgFirstRow, cellText);
		} // end JustMergeIntervalAsTableCellAndSetText method

		/// <summary>
		/// Печатать строку таблицы
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="tableRowValues">Значения ячеек строки таблицы</param>
		/// <param name="tableRowWidthesInCells">Ширина ячеек строки таблицы</param>
		/// <param name="tableRowHeightInCells">Высота ячеек строки таблицы</param>
		public void JustPrintTableRow(int rgFirstCol, int rgFirstRow, string[] tableRowValues,
		                              int[] tableRowWidthesInCells, int tableRowHeightInCells)
		{
			// Values and widths are matched by position, so their lengths must agree.
			if (tableRowValues.Length != tableRowWidthesInCells.Length)
			{
				throw new Exception("tableRowValues.Length not corresponds tableRowWidthesInCells.Length!");
			} // end if
			
			// Running column offset from rgFirstCol. Entries with a width of 0 or less are skipped
			// and do not advance it, so the next cell takes their place.
			var prevColumnIndexSum = 0;
			for (var i = 0; i < tableRowValues.Length; i++)
			{
				// A row height of 0 or less skips every cell, leaving the row untouched.
				if ((tableRowWidthesInCells[i] > 0) && (tableRowHeightInCells > 0))
				{
					// A cell spans widths[i] columns and tableRowHeightInCells rows. For example,
					// widths {2,3} starting at column 0 merge columns 0–1 and 2–4.
					var crange = GetRangeByIndexes(rgFirstCol + prevColumnIndexSum, rgFirstRow,
						rgFirstCol + prevColumnIndexSum + tableRowWidthesInCells[i] - 1, rgFirstRow + tableRowHeightInCells - 1);
					MergeRange(crange);
					SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setWrap: true, setHoriJustify: CellHoriJustify.CENTER, setVertJustify: CellVertJustify.CENTER);
					SetStyleOfCellsBorderFilling(crange, isAllOuterBorders: true);
					// Written into the top-left cell of the merged block.
					SetItem(rgFirstCol + prevColumnIndexSum, rgFirstRow, tableRowValues[i]);
					prevColumnIndexSum += tableRowWidthesInCells[i];
				} // end if
			} // end for i
		} // end JustPrintTableRow method

		/// <summary>
		/// Печатать строку таблицы
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="tableRowValues">Значения ячеек строки таблицы</param>
		/// <param name="tableRowWidthesInCells">Ширина ячеек строки таблицы</param>
		/// <param name="tableRowHeightInCells">Высота ячеек строки таблицы</param>
		/// <param name="columnsNumberFormats">Форматы чисел в строковом формате для каждой ячейки</param>
		public void JustPrintTableRowWithNumberFormats(int rgFirstCol, int rgFirstRow, string[] tableRowValues,
		                                               int[] tableRowWidthesInCells, int tableRowHeightInCells,
		                                               string[] columnsNumberFormats)
		{
			// All three arrays are matched by position.
			if ((tableRowValues.Length != tableRowWidthesInCells.Length) || 
				(tableRowValues.Length != columnsNumberFormats.Length))
			{
				throw new Exception("tableRowValues.Length not corresponds tableRowWidthesInCells.Length or columnsNumberFormats.Length or isNeedRedPaint.Length!");
			} // end if
			
			var prevColumnIndexSum = 0;
			for (var i = 0; i < tableRowValues.Length; i++)
			{
				if ((tableRowWidthesInCells[i] > 0) && (tableRowHeightInCells > 0))
				{
					var crange = GetRangeByIndexes(rgFirstCol + prevColumnIndexSum, rgFirstRow,
						rgFirstCol + prevColumnIndexSum + tableRowWidthesInCells[i] - 1, rgFirstRow + tableRowHeightInCells - 1);
					MergeRange(crange);
					SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setWrap: true, setHoriJustify: CellHoriJustify.CENTER, setVertJustify: CellVertJustify.CENTER);
					SetStyleOfCellsBorderFilling(crange, isAllOuterBorders: true);
					// A null format leaves the Excel format alone and writes the text as given.
					if (columnsNumberFormats[i] != null)
					{
						// The format is set before the value, and numeric text is written as a
						// double so that the format governs its display.
						SetCellNumberFormatString(crange, columnsNumberFormats[i]);
						// Parsing uses the current culture, so the decimal separator the values
						// need depends on the machine.
						if (double.TryParse(tableRowValues[i], out var value))
						{
							SetItem(rgFirstCol + prevColumnIndexSum, rgFirstRow, value);
						}
						else
						{
							SetItem(rgFirstCol + prevColumnIndexSum, rgFirstRow, tableRowValues[i]);
						} // end else
					}
					else
					{						
						SetItem(rgFirstCol + prevColumnIndexSum, rgFirstRow, tableRowValues[i]);
					} // end else
					prevColumnIndexSum += tableRowWidthesInCells[i];
				} // end if
			} // end for i
		} // end JustPrintTableRowWithNumberFormats method

		/// <summary>
		/// Печатать строку таблицы
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="tableRowValues">Значения ячеек строки таблицы</param>
		/// <param name="tableRowWidthesInCells">Ширина ячеек строки таблицы</param>
		/// <param name="tableRowHeightInCells">Высота ячеек строки таблицы</param>
		/// <param name="columnsNumberFormats">Форматы чисел в строковом формате для каждой ячейки</param>
		/// <param name="columnsThatNeedRedBackground">Входят ли каждые ячейки в группу ячеек, окрашиваемых красным цветом при
		///  определённых условиях</param>
		public void JustPrintTableRowWithNumberFormatsAndRedPaint(int rgFirstCol, int rgFirstRow, string[] tableRowValues,
		                                                          int[] tableRowWidthesInCells, int tableRowHeightInCells,
		                                                          string[] columnsNumberFormats, bool[] columnsThatNeedRedBackground)
		{
			// All four arrays are matched by position.
			if ((tableRowValues.Length != tableRowWidthesInCells.Length) || 
				(tableRowValues.Length != columnsNumberFormats.Length) ||
				(tableRowValues.Length != columnsThatNeedRedBackground.Length))
			{
				throw new Exception("tableRowValues.Length not corresponds tableRowWidthesInCells.Length or columnsNumberFormats.Length or isNeedRedPaint.Length!");
			} // end if
			
			var prevColumnIndexSum = 0;
			for (var i = 0; i < tableRowValues.Length; i++)
			{
				if ((tableRowWidthesInCells[i] > 0) && (tableRowHeightInCells > 0))
				{
					var crange = GetRangeByIndexes(rgFirstCol + prevColumnIndexSum, rgFirstRow,
						rgFirstCol + prevColumnIndexSum + tableRowWidthesInCells[i] - 1, rgFirstRow + tableRowHeightInCells - 1);
					MergeRange(crange);
					SetStyleOfCellsText(crange, charHeight: DefaultFontHeight, setFontName: DefaultFontName, setWrap: true, setHoriJustify: CellHoriJustify.CENTER, setVertJustify: CellVertJustify.CENTER);
					SetStyleOfCellsBorderFilling(crange, isAllOuterBorders: true);
					if (columnsNumberFormats[i] != null)
					{
						SetCellNumberFormatString(crange, columnsNumberFormats[i]);
						if (double.TryParse(tableRowValues[i], out var value))
						{
							SetItem(rgFirstCol + prevColumnIndexSum, rgFirstRow, value);
						}
						else
						{
							SetItem(rgFirstCol + prevColumnIndexSum, rgFirstRow, tableRowValues[i]);
						} // end else
					}
					else
					{						
						SetItem(rgFirstCol + prevColumnIndexSum, rgFirstRow, tableRowValues[i]);
					} // end else															
					// Applied after the border and value steps, so the red fill and white text
					// override the defaults set above.
					if (columnsThatNeedRedBackground[i])
					{
						// Окрашиваем в красный цвет фон
						SetStyleOfCellsBorderFilling(crange, isNeedToFill: true, fillColor: 0xFF0000);
						// Красим буквы в белый цвет
						SetCellsCharColor(crange, 0xFFFFFF);
					} // end if
					prevColumnIndexSum += tableRowWidthesInCells[i];
				} // end if
			} // end for i
		} // end JustPrintTableRowWithNumberFormatsAndRedPaint method

		/// <summary>
		/// Установить стиль текста ячеек выбранного диапазона
		/// примечание: у Excel первая строка - это индекс 1
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="rgSecondCol">Индекс второго столбца</param>
		/// <param name="rgSecondRow">Индекс второй строки</param>
		/// <param name="setCharColor">Установить цвет символов</param>
		/// <param name="charColor">Цвет символов</param>
		/// <param name="charHeight">Высота символов</param>
		/// <param name="setBold">Установить жирный текст</param>
		/// <param name="setItalic">Установить наклонный (курсивный) текст</param>
		/// <param name="setFontName">Установить выбранный шрифт (null - не выбирать)</param>
		/// <param name="setWrap">Установить перенос слов</param>
		/// <param name="setHoriJustify">Установить выравнивание по горизонтали</param>
		/// <param name="setVertJustify">Установить вырванивание по вертикали</param>
		/// <param name="setNumberFormat">Установить формат числа (например, '# ##0,00' или '#,##0.00' (оба случая - вывод с точностью до 2-х
		///  цифр после запятой (или точки - зависит от onfiguration))</param>
		public void JustSetRangeTextStyle(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
		                                  bool setCharColor = false, int charColor = 0, float charHeight = -1, bool setBold = false, 
		                                  bool setItalic = false, string setFontName = null, bool setWrap = false, 
		                                  CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
		                                  CellVertJustify setVertJustify = CellVertJustify.STANDARD,
		                                  string setNumberFormat = null)
		{
			// Letters and 1-based rows.
			var rg = GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			SetStyleOfCellsText(rg, setCharColor, charColor, charHeight, setBold, setItalic, setFontName, setWrap, setHoriJustify, setVertJustify, setNumberFormat);
		} // end JustSetRangeTextStyle method

		/// <summary>
		/// Установить стиль текста ячеек выбранного диапазона
		/// примечание: у Excel первая строка - это индекс 0
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="rgSecondCol">Индекс второго столбца</param>
		/// <param name="rgSecondRow">Индекс второй строки</param>
		/// <param name="setCharColor">Установить цвет символов</param>
		/// <param name="charColor">Цвет символов</param>
		/// <param name="charHeight">Высота символов</param>
		/// <param name="setBold">Установить жирный текст</param>
		/// <param name="setItalic">Установить наклонный (курсивный) текст</param>
		/// <param name="setFontName">Установить выбранный шрифт (null - не выбирать)</param>
		/// <param name="setWrap">Установить перенос слов</param>
		/// <param name="setHoriJustify">Установить выравнивание по горизонтали</param>
		/// <param name="setVertJustify">Установить вырванивание по вертикали</param>
		/// <param name="setNumberFormat">Установить формат числа (например, '# ##0,00' или '#,##0.00' (оба случая - вывод с точностью до 2-х
		///  цифр после запятой (или точки - зависит от onfiguration))</param>
		public void JustSetRangeTextStyle(int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow,
		                                  bool setCharColor = false, int charColor = 0, float charHeight = -1, bool setBold = false, 
		                                  bool setItalic = false, string setFontName = null, bool setWrap = false, 
		                                  CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
		                                  CellVertJustify setVertJustify = CellVertJustify.STANDARD,
		                                  string setNumberFormat = null)
		{
			// 0-based indexes.
			var rg = GetRangeByIndexes(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			SetStyleOfCellsText(rg, setCharColor, charColor, charHeight, setBold, setItalic, setFontName, setWrap, setHoriJustify, setVertJustify, setNumberFormat);
		} // end JustSetRangeTextStyle method

		/// <summary>
		/// Установить стиль оформления клеток выбранного диапазона
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="rgSecondCol">Индекс второго столбца</param>
		/// <param name="rgSecondRow">Индекс второй строки</param>
		/// <param name="lineStyle">Стиль линии</param>
		/// <param name="isNoneBorders">Сбросить все границы</param>
		/// <param name="isAllOuterBorders">Установить все обрамляющие границы - сверху, слева, справа, внизу</param>
		/// <param name="isAllBorders">Установить все границы - сверху, слева, справа, внизу, внутренние горизонтальные и вертикальные границы диапазона ячеек</param>
		/// <param name="lb">Левая граница диапазона ячеек</param>
		/// <param name="rb">Правая граница диапазона ячеек</param>
		/// <param name="tb">Верхняя граница диапазона ячеек</param>
		/// <param name="bb">Нижняя граница диапазона ячеек</param>
		/// <param name="ivb">Внутренняя вертикальная граница диапазона ячеек</param>
		/// <param name="ihb">Внутренняя горизонтальная граница диапазона ячеек</param>
		/// <param name="isNeedToFill">Требуется ли заполнить цветом заливки</param>
		/// <param name="fillColor">Цвет заливки</param>
		public void JustSetRangeCellsStyle(string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
		                                   BorderLine lineStyle = null, bool isNoneBorders = false, bool isAllOuterBorders = false, bool isAllBorders = false,
		                                   bool lb = false, bool rb = false, bool tb = false, bool bb = false, bool ivb = false, bool ihb = false, 
		                                   bool isNeedToFill = false, int fillColor = 0xFFFFFF)
		{
			// Letters and 1-based rows.
			var rg = GetRangeByName(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			SetStyleOfCellsBorderFilling(rg, lineStyle, isNoneBorders, isAllOuterBorders, isAllBorders,
			                             lb, rb, tb, bb, ivb, ihb, isNeedToFill, fillColor);
		} // end JustSetRangeCellsStyle method
		
		/// <summary>
		/// Установить стиль оформления клеток выбранного диапазона
		/// </summary>
		/// <param name="rgFirstCol">Индекс первого столбца</param>
		/// <param name="rgFirstRow">Индекс первой строки</param>
		/// <param name="rgSecondCol">Индекс второго столбца</param>
		/// <param name="rgSecondRow">Индекс второй строки</param>
		/// <param name="lineStyle">Стиль линии</param>
		/// <param name="isNoneBorders">Сбросить все границы</param>
		/// <param name="isAllOuterBorders">Установить все обрамляющие границы - сверху, слева, справа, внизу</param>
		/// <param name="isAllBorders">Установить все границы - сверху, слева, справа, внизу, внутренние горизонтальные и вертикальные границы диапазона ячеек</param>
		/// <param name="lb">Левая граница диапазона ячеек</param>
		/// <param name="rb">Правая граница диапазона ячеек</param>
		/// <param name="tb">Верхняя граница диапазона ячеек</param>
		/// <param name="bb">Нижняя граница диапазона ячеек</param>
		/// <param name="ivb">Внутренняя вертикальная граница диапазона ячеек</param>
		/// <param name="ihb">Внутренняя горизонтальная граница диапазона ячеек</param>
		/// <param name="isNeedToFill">Требуется ли заполнить цветом заливки</param>
		/// <param name="fillColor">Цвет заливки</param>
		public void JustSetRangeCellsStyle(int rgFirstCol, int rgFirstRow,int rgSecondCol, int rgSecondRow,
		                                   BorderLine lineStyle = null, bool isNoneBorders = false, bool isAllOuterBorders = false, bool isAllBorders = false,
		                                   bool lb = false, bool rb = false, bool tb = false, bool bb = false, bool ivb = false, bool ihb = false, 
		                                   bool isNeedToFill = false, int fillColor = 0xFFFFFF)
		{
			// 0-based indexes.
			var rg = GetRangeByIndexes(rgFirstCol, rgFirstRow, rgSecondCol, rgSecondRow);
			SetStyleOfCellsBorderFilling(rg, lineStyle, isNoneBorders, isAllOuterBorders, isAllBorders,
			                             lb, rb, tb, bb, ivb, ihb, isNeedToFill, fillColor);
		} // end JustSetRangeCellsStyle method
		
		/// <summary>
		/// Вставить в документ изображение
		/// </summary>
		/// <param name="fullFilepath">Полный путь</param>
		/// <param name="x">Координата графической ссылки (левый верхний угол)</param>
		/// <param name="y">Координата графической ссылки (левый верхний угол)</param>
		/// <param name="width">Ширина графической ссылки</param>
		/// <param name="height">Высота графической ссылки</param>
		public void InsertImage(string fullFilepath, int x, int y, int width, int height)
		{
			// Position and size arrive in hundredths of a millimetre and are converted to points,
			// so x = 1000 gives 1 cm from the sheet's left edge.
			var left = (float)m_app.CentimetersToPoints(x / 1000.0);
			var top = (float)m_app.CentimetersToPoints(y / 1000.0);
			var ww = (float)m_app.CentimetersToPoints(width / 1000.0);
			var hh = (float)m_app.CentimetersToPoints(height / 1000.0);
			// The picture is embedded, not linked (link false, save true). The -1 sizes keep its
			// native size until it is resized below.
			var shape = m_workSheet.Shapes.AddPicture(fullFilepath, Microsoft.Office.Core.MsoTriState.msoFalse, 
				Microsoft.Office.Core.MsoTriState.msoTrue, 0.0f, 0.0f, -1.0f, -1.0f);
			shape.Left = left; // Присваивает свойству Left графического объекта значение x.
			shape.Top = top; // Присваивает свойству Top графического объекта значение y.
			// Aspect locking is turned off before the width and height are set, so both are
			// applied exactly. Otherwise setting the height would rescale the width.
			shape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoFalse; // Разрешает графическому объекту изменять свои пропорции.
			// Free-floating, so the picture keeps its size and place when rows or columns are
			// later resized.
			shape.Placement = _Excel.XlPlacement.xlFreeFloating;
			shape.Width = ww; // Присваивает объекту ширину.
			shape.Height = hh; // Присваивает объекту высоту.
		} // end InsertImage method
		
		/// <summary>
		/// Является ли документ OpenOffice-овым документом
		/// </summary>
		/// <returns>Является или нет</returns>
		public bool IsOpenOfficeGenerator()
		{
			return false;
		} // end IsOpenOfficeGenerator method
		#endregion
	} // end ExcelSpreadsheetGenerator class
} // end file-scope namespace
