/*
 * Configures a five-column table with a three-row header: a fixed frequency title, val1 in the
 * level title, val2 in the measured title, and val2 followed by val3 in the coefficient title.
 * Geometry comes from the report generator; widths, number formats, sample values and titles share
 * one column order.
 */
using System.Collections.Generic;

namespace ReportGenerating
{
    public class Table_AFCH_generator : Table_generator
    {
        public Table_AFCH_generator(ReportGeneratorBase reportGenerator, SpreadsheetWorks.ISpreadsheetDocument spreadSheetWorksLink, string val1, string val2, string val3)
        {
            SpreadsheetWorksLink = spreadSheetWorksLink;
            content_last_row = reportGenerator.ContentLastRow;
            next_lists_start_row = reportGenerator.ContentStartRow;
            cellsCountForStdListHeight = reportGenerator.CellsCountForStdListHeight;
            header_height = 3;
            content_row_height = 1;
            columns_widths = new int[5] { 5, 6, 7, 7, 7 };
            columns_numberFormats = new string[5] { "0,0", "0,00", "0,0000", "0,000000", "0,00" };
            header_content = new string[5] {
                "Заданная частота, Гц",
                "Заданный уровень, " + val1,
                "Измеренное значение, " + val2,
                "Коэффициент преобразования, " + val2 + val3,
                "Неравномерность АЧХ, %" };
            sample_content = new string[5] { "", "10.00", "6.7897", "0.278970", "-12.08" };
            forRedPaint = new List<ForRedPaint>();
        }
    }
}
