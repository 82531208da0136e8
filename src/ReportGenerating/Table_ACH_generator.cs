/*
 * Configures a six-column table with a four-row header whose titles carry unit text from the
 * caller. val1 goes in the first title, val2 in the next four, and val2 followed by val3 in the
 * coefficient title. Content-zone geometry comes from the report generator, and the red-paint list
 * starts empty.
 */
using System.Collections.Generic;

namespace ReportGenerating
{
    public class Table_ACH_generator : Table_generator
    {
        public Table_ACH_generator(ReportGeneratorBase reportGenerator, SpreadsheetWorks.ISpreadsheetDocument spreadSheetWorksLink, string val1, string val2, string val3)
        {
            SpreadsheetWorksLink = spreadSheetWorksLink;
            content_last_row = reportGenerator.ContentLastRow;
            next_lists_start_row = reportGenerator.ContentStartRow;
            cellsCountForStdListHeight = reportGenerator.CellsCountForStdListHeight;
            header_height = 4;
            content_row_height = 1;
            // Widths, number formats, titles and sample values share one column order.
            columns_widths = new int[6] { 4, 5, 6, 5, 6, 6 };
            columns_numberFormats = new string[6] { "0,00", "0,0000", "0,0000", "0,0000", "0,000000", "0,00" };
            header_content = new string[6] { 
                "Заданный уровень, " + val1,
                "Номинальное значение, " + val2,
                "Допустимое отклонение от номинального значения, " + val2,
                "Измеренное значение, " + val2,
                "Коэффициент преобразования, " + val2 + val3, 
                "Нелинейность амплитудной характеристики, %" };
            sample_content = new string[6] { "", "4,3200", "0,0544", "4,2425", "0,242500", "-21,00" };
            forRedPaint = new List<ForRedPaint>();
        }
    }
}
