/*
 * Configures a six-column table with a one-row header for one channel of the two-channel protocol.
 * The content-zone geometry is copied from the report generator, and the titles of the measurement
 * columns carry the channel's number. The caller fills table_content and forRedPaint before
 * generating the table.
 */
using System.Collections.Generic;

namespace ReportGenerating
{
    public class Channel_Table_generator : Table_generator
    {
        public Channel_Table_generator(ReportGeneratorBase reportGenerator, SpreadsheetWorks.ISpreadsheetDocument spreadSheetWorksLink, int channelIndex)
        {
            // Titles count channels from 1, so index 0 is shown as channel 1.
            var displayChannel = channelIndex + 1;
            SpreadsheetWorksLink = spreadSheetWorksLink;
            content_last_row = reportGenerator.ContentLastRow;
            next_lists_start_row = reportGenerator.ContentStartRow;
            cellsCountForStdListHeight = reportGenerator.CellsCountForStdListHeight;
            
            header_height = 1;
            content_row_height = 1;
                        
            columns_widths = new int[6] { 1, 1, 1, 1, 1, 1 };
            columns_numberFormats = new string[6] { "", "", "0,00", "0,00", "0,00", "0,00" };
            header_content = new string[6] { 
                "№ п.п.", 
                "Fзад. [Гц]",
                "Aскз." + displayChannel.ToString() + " [м/с^2]",
                "Uизм." + displayChannel.ToString() + " [мВ]",
                "Кf" + displayChannel.ToString() + " [мВ/(м/с^2)]",
                "δϕ" + displayChannel.ToString() + " [%]" };
            sample_content = new string[6] { "", "4,3200", "0,0544", "4,2425", "0,242500", "-21,00" };
            forRedPaint = new List<ForRedPaint>();
        }
    }
}
