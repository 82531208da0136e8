/*
 * Defines a spreadsheet document abstraction: enums for horizontal and vertical alignment and for
 * border weight, and an interface for working with a document. The interface creates, saves,
 * closes and exports the document to PDF, and sets print and default size parameters. It selects
 * and inserts sheets, writes text and numbers to cells, merges ranges, prints table rows, styles
 * text and borders, inserts images and measures rows and columns. Most range methods come in pairs
 * that take columns either as strings or as ints, while rows are ints in both forms.
 */
namespace SpreadsheetWorks
{
    /// <summary>
    /// Horizontal alignment choices: JustSetRangeTextStyle defaults to STANDARD, and
    /// JustMergeSetTextAlignWrap defaults to CENTER.
    /// </summary>
    public enum CellHoriJustify
    {
        STANDARD,
        LEFT,
        CENTER,
        RIGHT,
        BLOCK,
        REPEAT
    }

    /// <summary>
    /// Vertical alignment choices, with the same STANDARD and CENTER defaults in the methods that
    /// take them.
    /// </summary>
    public enum CellVertJustify
    {
        STANDARD,
        TOP,
        CENTER,
        BOTTOM,
        BLOCK
    }

    /// <summary>
    /// Four border weights, ordered from HAIRLINE to THICK.
    /// </summary>
    public enum CellBorderWeight
    {
        HAIRLINE,
        THIN,
        MEDIUM,
        THICK
    }

    /// <summary>
    /// Members group into document lifecycle (Connect_And_CreateDocument, SaveDocument,
    /// ExportToPdf, CloseDocument), page setup, sheet selection, cell writing, merging, styling,
    /// images and measurement of rows and columns.
    /// </summary>
    public interface ISpreadsheetDocument
    {
        void Connect_And_CreateDocument(string documentFullPath);
        /// <summary>
        /// Follows the Try pattern: the bool result reports whether connecting worked, and the out
        /// parameter hands back the exception.
        /// </summary>
        bool TryConnect(out Exception exception);
        void SaveDocument();
        void CloseDocument();
        void ExportToPdf(string pdfPath);

        /// <summary>
        /// Every argument has a default: four margins of 2000, portrait orientation and a scale of
        /// 100 percent. For example, calling with only paperOrientationLandscape: true keeps the
        /// 2000 margins and the 100 scale and switches to landscape.
        /// </summary>
        void SetDocumentPrintParams(
            int marginLeft = 2000,
            int marginRight = 2000,
            int marginTop = 2000,
            int marginBottom = 2000,
            bool paperOrientationLandscape = false,
            int printScale = 100 // in percents
        );
        void SetPrintArea(int endColumn, int endRow, int pageHeight);

        /// <summary>
        /// Takes row height and column width as doubles, unlike the int sizes taken by SetRowHeight
        /// and SetColWidth; columnCount defaults to 0.
        /// </summary>
        void SetDefaultRowsHeightsAndColsWidths(double rowHeight, double colWidth, int columnCount = 0);
        void SetDefaultFontName(string fontName);
        void SetDefaultFontHeight(float fontHeight);

        void SetRowHeight(int cellRow, int sizeInMmDiv100);

        int SpreadsheetsCount { get; }
        /// <summary>
        /// Pairs with SpreadsheetsCount to pick the working sheet by index.
        /// </summary>
        void SetWorkingSpreadsheet(int index);

        /// <summary>
        /// Takes the sheet position as a short, while SetWorkingSpreadsheet and SpreadsheetsCount
        /// use int.
        /// </summary>
        void InsertSpreadsheet(string name, short index);

        // simple cell value setting

        void JustSetCellNumericValue(string cellCol, int cellRow, double numericValue);
        void JustSetCellStringValue(string cellCol, int cellRow, string stringValue);
        void JustSetCellTextOnVCenter(string cellCol, int cellRow, string cellText);
        /// <summary>
        /// The bold variants take text segments in parameter order, normal then bold; the
        /// two-segment form goes normal1, bold1, normal2, bold2.
        /// </summary>
        void JustSetCellTextOnVCenterWithBoldSuffix(string cellCol, int cellRow, string normalText, string boldText);
        void JustSetCellTextOnVCenterWithBoldSegments(string cellCol, int cellRow, string normal1, string bold1, string normal2, string bold2);

        // merges and setting common text

        void JustMergeSetTextAtCenterWithUnderline(
            string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
            string cellText
        );

        /// <summary>
        /// Unlike the neighbouring merge methods, this one takes alignment and wrapping as
        /// parameters, defaulting to centred both ways and no wrap.
        /// </summary>
        public void JustMergeSetTextAlignWrap(
            string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
            string cellText,
            CellHoriJustify hAlign = CellHoriJustify.CENTER,
            CellVertJustify vAlign = CellVertJustify.CENTER,
            bool wrap = false
        );

        // merges and simple table drawing

        void JustMergeIntervalAsTableCellAndSetText(
            string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
            string cellText
        );
        /// <summary>
        /// Int-column form of the method above; the style methods further down split into string
        /// and int forms in the same way.
        /// </summary>
        void JustMergeIntervalAsTableCellAndSetText(
            int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow,
            string cellText
        );

        // table printing

        void JustPrintTableRow(
            int rgFirstCol, int rgFirstRow,
            string[] tableRowValues, int[] tableRowWidthesInCells, int tableRowHeightInCells
        );

        /// <summary>
        /// Adds columnsNumberFormats to the JustPrintTableRow arguments, and the next method also
        /// adds columnsThatNeedRedBackground. These arrays sit beside tableRowValues and
        /// tableRowWidthesInCells.
        /// </summary>
        void JustPrintTableRowWithNumberFormats(
            int rgFirstCol, int rgFirstRow,
            string[] tableRowValues, int[] tableRowWidthesInCells, int tableRowHeightInCells,
            string[] columnsNumberFormats
        );

        void JustPrintTableRowWithNumberFormatsAndRedPaint(
            int rgFirstCol, int rgFirstRow,
            string[] tableRowValues, int[] tableRowWidthesInCells, int tableRowHeightInCells,
            string[] columnsNumberFormats,
            bool[] columnsThatNeedRedBackground
        );

        // styles

        public void JustSetRangeTextStyle(
            string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
            bool setCharColor = false, int charColor = 0x000000, float charHeight = -1,
            bool setBold = false,
            bool setItalic = false,
            string setFontName = null,
            bool setWrap = false,
            CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
            CellVertJustify setVertJustify = CellVertJustify.STANDARD,
            string setNumberFormat = null
        );

        /// <summary>
        /// Every style parameter has a default, so callers can name only the ones they need.
        /// charColor comes with the setCharColor flag, charHeight defaults to -1, and setFontName
        /// and setNumberFormat default to null.
        /// </summary>
        public void JustSetRangeTextStyle(
            int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow,
            bool setCharColor = false, int charColor = 0x000000, float charHeight = -1,
            bool setBold = false,
            bool setItalic = false,
            string setFontName = null,
            bool setWrap = false,
            CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
            CellVertJustify setVertJustify = CellVertJustify.STANDARD,
            string setNumberFormat = null
        );

        /// <summary>
        /// lineStyle defaults to null, every border flag and isNeedToFill default to false, and
        /// fillColor defaults to 0xffffff.
        /// </summary>
        void JustSetRangeCellsStyle(
            string rgFirstCol, int rgFirstRow, string rgSecondCol, int rgSecondRow,
            BorderLine lineStyle = null,
            bool isNoneBorders = false,
            bool isAllOuterBorders = false,
            bool isAllBorders = false,
            bool lb = false,
            bool rb = false,
            bool tb = false,
            bool bb = false,
            bool ivb = false,
            bool ihb = false,
            bool isNeedToFill = false,
            int fillColor = 0xffffff
        );

        /// <summary>
        /// Int-column form of the method above, with the same defaults.
        /// </summary>
        void JustSetRangeCellsStyle(
            int rgFirstCol, int rgFirstRow, int rgSecondCol, int rgSecondRow,
            BorderLine lineStyle = null,
            bool isNoneBorders = false,
            bool isAllOuterBorders = false,
            bool isAllBorders = false,
            bool lb = false,
            bool rb = false,
            bool tb = false,
            bool bb = false,
            bool ivb = false,
            bool ihb = false,
            bool isNeedToFill = false,
            int fillColor = 0xffffff
        );

        // images

        void InsertImage(string fullFilepath, int x, int y, int width, int height);

        // sizes

        int GetRowHeightMmMul100(int rowIndex);
        /// <summary>
        /// IsRowEmpty and IsColEmpty take a count as their second argument: colCount for a row and
        /// rowCount for a column.
        /// </summary>
        bool IsRowEmpty(int rowIndex, int colCount);

        /// <summary>
        /// Reads widths as ints, the same type that SetColWidth takes.
        /// </summary>
        int GetColWidthMmMul100(int colIndex);
        bool IsColEmpty(int colIndex, int rowCount);

        void SetColWidth(int colIndex, int widthMmMul100);

        /// <summary>
        /// Reports whether the document is produced through OpenOffice; TryCreate in
        /// ISpreadsheetDocumentFactory also hands back an isUsingOpenOffice flag.
        /// </summary>
        bool IsOpenOfficeGenerator();
    }
}
