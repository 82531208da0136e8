/*
 * Configures a five-column summary table with a two-row header, and replaces the base header
 * printing so the coefficient columns are grouped under the sensor number. The constructor copies
 * the content-zone geometry from the report generator and sets column widths, formats, titles and
 * sample values. PrintHeader lays out the header from start_column.
 */
using System.Collections.Generic;

namespace ReportGenerating
{
    public class Summary_Table_generator : Table_generator
    {
        /// <summary>
        /// Text merged over the four coefficient columns in the header's first row.
        /// </summary>
        string sensorNumber;
        public Summary_Table_generator(ReportGeneratorBase reportGenerator, SpreadsheetWorks.ISpreadsheetDocument spreadSheetWorksLink, string sensorNumber)
        {
            SpreadsheetWorksLink = spreadSheetWorksLink;
            content_last_row = reportGenerator.ContentLastRow;
            next_lists_start_row = reportGenerator.ContentStartRow;
            cellsCountForStdListHeight = reportGenerator.CellsCountForStdListHeight;
            header_height = 2;
            content_row_height = 1;

            columns_widths = new int[5] { 1, 1, 1, 1, 1 };
            columns_numberFormats = new string[5] { "", "0,00", "0,00", "0,00", "0,00" };
            header_content = new string[5] {
                "F (Гц)",
                "Kf1",
                "Kf2",
                "KfΣ",
                "δϕΣ (%)"};
            sample_content = new string[5] { "", "4,3200", "0,0544", "4,2425", "0,242500" };
            forRedPaint = new List<ForRedPaint>();

            this.sensorNumber = sensorNumber;
        }

        /// <summary>
        /// The frequency title spans both header rows in the first column. The four other titles
        /// sit on the second row, under the sensor number merged across columns 2 to 5 of the first
        /// row. The last call restyles the whole two-row header block.
        /// </summary>
        protected override void PrintHeader(int startRowNumber)
        {
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(start_column, startRowNumber, start_column, startRowNumber + 1, header_content[0]);
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(start_column + 1, startRowNumber + 1, start_column + 1, startRowNumber + 1, header_content[1]);
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(start_column + 2, startRowNumber + 1, start_column + 2, startRowNumber + 1, header_content[2]);
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(start_column + 3, startRowNumber + 1, start_column + 3, startRowNumber + 1, header_content[3]);
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(start_column + 4, startRowNumber + 1, start_column + 4, startRowNumber + 1, header_content[4]);

            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(start_column + 1, startRowNumber, start_column + 4, startRowNumber, sensorNumber);

            SpreadsheetWorksLink.JustSetRangeTextStyle(start_column, startRowNumber, start_column + 4, startRowNumber + 1, false, 0);
        }

    }
}
