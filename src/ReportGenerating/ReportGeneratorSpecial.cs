/*
 * Builds a two-channel test protocol in a spreadsheet document by moving a list-and-row cursor
 * down the sheet. GenerateProtocol stores the two channel reports and writes the header. For each
 * channel it then writes a caption, a results table, an unevenness graph and a pass line, and it
 * ends with a summary that combines both channels. Every print step reads the cursor, converts it
 * to a sheet row, writes at fixed offsets from that row and then advances the cursor, so the steps
 * must run in this order. The channel table fills the shared Globe.GraphGFClist, which the graph
 * step then renders, and the static helpers supply the ratios and percent deviations.
 */
using System;
using TorvaDor;
using ReportsTemplatesWorks;

namespace ReportGenerating
{
    public class ReportGeneratorSpecial : ReportGeneratorBase
    {
        /// <summary>
        /// Channel reports by index: 0 is the first channel and 1 the second. GenerateProtocol sets
        /// them, and each print step reads them from here rather than from parameters.
        /// </summary>
        private Report[] Reports;
        private string AchImagePath;
        /// <summary>
        /// Image file that the unevenness graph is rendered to and pasted from. Both channels reuse
        /// it, so each render overwrites the previous one.
        /// </summary>
        private string AfchImagePath;
        public ReportGeneratorSpecial(string achImagePath, string afchImagePath)
        {
            AchImagePath = achImagePath;
            AfchImagePath = afchImagePath;
        }


        /// <summary>
        /// InitBase is passed the document and the settings before any step writes to the sheet.
        /// The reports are stored before ProtocolInit and content generation because the print
        /// steps take them from Reports.
        /// </summary>
        public void GenerateProtocol(
            SpreadsheetWorks.ISpreadsheetDocument usingGenerator,
            Report reportChannel1,
            Report reportChannel2,
            ProtocolSettings protocolSettings)
        {
            InitBase(usingGenerator, protocolSettings);
            Reports = new Report[2] { reportChannel1, reportChannel2 };
            ProtocolInit();
            StandartProtocolContentGen();
            PostProcess();
        }

        private void StandartProtocolContentGen()
        {
            var commonReport = Reports[0]; //первый как главный
            // Both channel tables and the summary highlight this index from the first channel's
            // report, so the second channel's table highlights the same position even if its own
            // BaseXIndex differs.
            var basePointMeasureIndex = commonReport.BaseXIndex;
            // Places the cursor at the start of the content zone before the header is written.
            SetCursorRightInContentZone(0, 0, 0);

            PrintStandartProtocolHeaderWithChecks(commonReport);
            PrintChannelContent(0, basePointMeasureIndex);
            PrintChannelContent(1, basePointMeasureIndex);
            PrintSummary(commonReport, basePointMeasureIndex);

            // Moves the cursor to the following list once the summary is written.
            CursorList++;
        }


        private void PrintStandartProtocolHeaderWithChecks(Report commonReport)
        {
            int rowNumberAtSheet;
            // Converts the cursor's list and row into the sheet row that the merge calls take;
            // every header row below is an offset from it.
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            // Rows 0 and 1 hold the title, stamped with the current date and time at the moment of
            // generation.
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet, "F", rowNumberAtSheet + 1,
                "ПРОТОКОЛ ИСПЫТАНИЙ № XXXXX\nот " + System.DateTime.Now.ToShortDateString() + ", " + System.DateTime.Now.ToShortTimeString(),
                SpreadsheetWorks.CellHoriJustify.CENTER, SpreadsheetWorks.CellVertJustify.CENTER, false);

            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet + 3, "F", rowNumberAtSheet + 3,
                "Изделие: " + commonReport.Parameters.Name + " зав. № " + commonReport.Parameters.SensorNumber,
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);
            
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet + 5, "F", rowNumberAtSheet + 5,
                "1 Сведения об испытуемом изделии",
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);
            SpreadsheetWorksLink.JustSetRangeTextStyle("A", rowNumberAtSheet + 5, "F", rowNumberAtSheet + 5, false, 0);
            
            // The channel count is written as a fixed 2, matching the two reports this generator
            // takes.
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet + 6, "F", rowNumberAtSheet + 6,
                "Количество каналов: 2",
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);
            
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet + 7, "F", rowNumberAtSheet + 8,
                "Производитель: ООО «Образцовое приборное предприятие»",
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, true);
            
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet + 10, "F", rowNumberAtSheet + 10,
                "2 Результаты испытания",
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);
            SpreadsheetWorksLink.JustSetRangeTextStyle("A", rowNumberAtSheet + 10, "F", rowNumberAtSheet + 10, false, 0);

            // The header spans offsets 0 to 10. The first call targets the row 11 below its start,
            // and the second goes one row further to leave a gap before the channel caption.
            SetCursorRightInContentZone(CursorList, CursorRowAtList + 11, -1);
            SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
        }


        /// <summary>
        /// The table must run before the graph because it refills Globe.GraphGFClist. The table's
        /// pass flag feeds the conclusion line.
        /// </summary>
        private void PrintChannelContent(int channelIndex, int basePointMeasureIndex)
        {
            var currentReport = Reports[channelIndex];
            PrintChannelTableCaption(currentReport, channelIndex);
            var ok = PrintChannelTable(currentReport, channelIndex, basePointMeasureIndex);
            PrintChannelGraphAtCursorWithChecks(currentReport);
            PrintChannelConclusion(ok);
        }

        private void PrintChannelTableCaption(Report currentReport, int channelIndex)
        {
            int rowNumberAtSheet;
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            // Caption numbers are channelIndex + 1, so index 0 gives section 2.1 and index 1 gives
            // 2.2.
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet, "F", rowNumberAtSheet,
                "2." + (channelIndex + 1).ToString() + " Канал " + (channelIndex + 1).ToString(),
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet + 2, "F", rowNumberAtSheet + 2,
                "Таблица результатов измерений:",
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);

            // The caption and the table title sit two rows apart. The cursor moves to the title
            // row, then one row more, so the table starts below the title.
            SetCursorRightInContentZone(CursorList, CursorRowAtList + 2, -1);
            SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);

        }

        /// <summary>
        /// Fills a Channel_Table_generator with one row per ReportGFCX entry and computes each
        /// entry's transfer coefficient and its percent deviation from the base point's
        /// coefficient. It also tracks the largest absolute deviation. It returns false if any
        /// deviation lies outside that entry's MinusNonLine to PlusNonLine range.
        /// </summary>
        private bool PrintChannelTable(Report currentReport, int channelIndex, int basePointMeasureIndex)
        {
            var basePointTransferCoefficient = GetTransferCoefficientFor(currentReport.BaseX);
            double transferCoefficient, unevennessKf;
            // Starting at Double.MinValue means the first row always becomes the maximum; with no
            // rows, maxIndex stays -1.
            double max = Double.MinValue;
            var maxIndex = -1;
            var ok = true;

            int rowNumberAtSheet;
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            Channel_Table_generator table_generator = new Channel_Table_generator(this, SpreadsheetWorksLink, channelIndex);
            
            // Sheet row of the first data row, just under the one-row header; the styling calls
            // after GenerateTable are offsets from it.
            var curRow_table = rowNumberAtSheet + table_generator.header_height;
            table_generator.table_content = new string[currentReport.ReportGFCX.Count][];
            // Globe.GraphGFClist is shared static state; clearing it here keeps the first
            // channel's points out of the second channel's graph.
            Globe.GraphGFClist.Clear();
            int reachedList, reachedRow;
            for (int i = 0; i < currentReport.ReportGFCX.Count; i++)
            {
                table_generator.table_content[i] = new string[table_generator.header_content.Length];
                table_generator.table_content[i][0] = (i + 1).ToString();
                table_generator.table_content[i][1] = currentReport.ReportGFCX[i].Frequency.ToString();
                table_generator.table_content[i][2] = currentReport.ReportGFCX[i].Fixed.ToString();
                table_generator.table_content[i][3] = currentReport.ReportGFCX[i].Measured.ToString();
                transferCoefficient = GetTransferCoefficientFor(currentReport.ReportGFCX[i]);
                table_generator.table_content[i][4] = transferCoefficient.ToString();
                // Example: a Measured of 52 over a Fixed of 10 gives 5.2; against a base
                // coefficient of 5.0 this is (5.2 - 5.0) / 5.0 * 100 = 4 %.
                unevennessKf = GetRelativeDeviation_CoeffFromBasePointCoeff(transferCoefficient, basePointTransferCoefficient);
                table_generator.table_content[i][5] = unevennessKf.ToString();
                var relDevAbs = Math.Abs(unevennessKf);
                // The strict comparison keeps the first row when several rows share the largest
                // absolute deviation.
                if (relDevAbs > max)
                {
                    max = relDevAbs;
                    maxIndex = i;
                }

                // Only values strictly beyond a limit fail, so a deviation equal to a limit still
                // passes. The entry pairs index 5, the unevenness column filled above, with row i.
                if (unevennessKf < currentReport.ReportGFCX[i].MinusNonLine || unevennessKf > currentReport.ReportGFCX[i].PlusNonLine)
                {
                    ok = false;
                    table_generator.forRedPaint.Add(new ForRedPaint(5, i));
                }
                // Each graph point stores the percent unevenness, on the same scale as the
                // tolerance limits stored with it.
                Globe.GraphGFC point;
                point.Frequency = currentReport.ReportGFCX[i].Frequency;
                point.Value = unevennessKf;
                point.Plus = currentReport.ReportGFCX[i].PlusNonLine;
                point.Minus = currentReport.ReportGFCX[i].MinusNonLine;
                Globe.GraphGFClist.Add(point);
            }

            // GenerateTable reports through reachedList and reachedRow where the table ended, and
            // the cursor continues from there.
            table_generator.GenerateTable(false, CursorList, CursorRowAtList, CursorCol, out reachedList, out reachedRow);
            // Restyles the transfer-coefficient cell (column E) of the base row, and the
            // unevenness cell (column F) of the row with the largest absolute deviation.
            SpreadsheetWorksLink.JustSetRangeTextStyle("E", curRow_table + basePointMeasureIndex, "E", curRow_table + basePointMeasureIndex, false, 0);
            SpreadsheetWorksLink.JustSetRangeTextStyle("F", curRow_table + maxIndex, "F", curRow_table + maxIndex, false, 0);

            SetCursorRightInContentZone(reachedList, reachedRow, -1);
            SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
            return ok;
        }

        private void PrintChannelGraphAtCursorWithChecks(Report currentReport)
        {
            var graphWidth = ProtocolSettings.GraphsWidth;
            var graphHeight = ProtocolSettings.GraphsHeight;

            // The graph's row count is its height divided by CellsStdHeightInMmMul100, rounded.
            // Example: a height of 9000 with a cell height of 450 gives 20 rows. The same count
            // drives both the fit check and the cursor advance below.
            IncrCursorIfItsNotFits((int)Math.Round(graphHeight / (double)CellsStdHeightInMmMul100));

            // The graph always starts at column 0.
            CursorCol = 0;
            // Renders the points that the table step just stored; the image is then pasted at the
            // cursor with the configured width, height and position correction.
            GraphImageRenderer.SaveFrequencyGraph(AfchImagePath, TorvaDor.Globe.GraphGFClist, "Fзад, Гц", "δϕ, %", "Неравномерность частотной характеристики вибропреобразователя");
            PasteImageAtCusor(AfchImagePath, CursorList, CursorRowAtList, CursorCol, graphWidth, graphHeight, ProtocolSettings.EnableImagePosCorrection);
            CursorRowAtList += (int)Math.Round(graphHeight / (double)CellsStdHeightInMmMul100);
            SetCursorRightInContentZone(CursorList, CursorRowAtList, -1);
            SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
        }

        private void PrintChannelConclusion(bool ok)
        {
            int rowNumberAtSheet;
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet, "F", rowNumberAtSheet,
                "Результат теста: " + (ok ? "УСПЕШНО" : "ОГРАНИЧЕНИЯ ПРЕВЫШЕНЫ"),
                SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);

            // Continues on row 0 of the next list, so the second channel's block and the summary
            // each start on a fresh list.
            SetCursorRightInContentZone(CursorList + 1, 0, -1);
        }


        /// <summary>
        /// Caption first, then the combined-coefficient table with its derived figures, then the
        /// labelled results block that shows those figures again.
        /// </summary>
        private void PrintSummary(Report commonReport, int basePointMeasureIndex)
        {
            PrintSummaryCaption();
            var results = PrintSummaryTable(commonReport, basePointMeasureIndex);
            PrintResultsTable(results);
        }

        private void PrintSummaryCaption()
        {
            int rowNumberAtSheet;
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet, "F", rowNumberAtSheet,
                "3 ИТОГ", SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);
            SpreadsheetWorksLink.JustSetRangeTextStyle("A", rowNumberAtSheet, "F", rowNumberAtSheet, false, 0);
            SpreadsheetWorksLink.JustMergeSetTextAlignWrap("A", rowNumberAtSheet + 2, "F", rowNumberAtSheet + 2,
                "Итоговая таблица:", SpreadsheetWorks.CellHoriJustify.LEFT, SpreadsheetWorks.CellVertJustify.CENTER, false);

            SetCursorRightInContentZone(CursorList, CursorRowAtList + 2, -1);
            SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
        }

        /// <summary>
        /// Pairs report1 and report2 point by point. k1 and k2 are each channel's transfer
        /// coefficient, and their sum is compared with the sum of both base coefficients. Returns
        /// the derived figures for the results block.
        /// </summary>
        private ProtocolCalcResults PrintSummaryTable(Report commonReport, int basePointMeasureIndex)
        {
            var report1 = Reports[0]; //Для этих расчетов предполагается, что сечения одинаковые
            var report2 = Reports[1];

            double k1, k2, ksum, kbsum, unevenness;
            double max = Double.MinValue;
            var maxIndex = -1;

            int rowNumberAtSheet;
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            Summary_Table_generator table_generator = new Summary_Table_generator(this, SpreadsheetWorksLink, commonReport.Parameters.SensorNumber);
            var curRow_table = rowNumberAtSheet + table_generator.header_height;
            table_generator.table_content = new string[commonReport.ReportGFCX.Count][];
            // Combined base coefficient; for example, base coefficients of 5.0 and 5.1 give 10.1.
            kbsum = GetTransferCoefficientFor(report1.BaseX) + GetTransferCoefficientFor(report2.BaseX);

            // The row count follows commonReport, and report2 is indexed at the same positions, so
            // it must hold at least as many ReportGFCX entries.
            for (int i = 0; i < commonReport.ReportGFCX.Count; i++)
            {
                table_generator.table_content[i] = new string[table_generator.header_content.Length];
                table_generator.table_content[i][0] = commonReport.ReportGFCX[i].Frequency.ToString();
                k1 = GetTransferCoefficientFor(report1.ReportGFCX[i]);
                table_generator.table_content[i][1] = k1.ToString();
                k2 = GetTransferCoefficientFor(report2.ReportGFCX[i]);
                table_generator.table_content[i][2] = k2.ToString();
                ksum = k1 + k2;
                table_generator.table_content[i][3] = ksum.ToString();
                // Example: a k1 of 5.0 and a k2 of 5.2 give a ksum of 10.2; against a kbsum of
                // 10.0 this is 2 %.
                unevenness = GetRelativeDeviation_CoeffFromBasePointCoeff(ksum, kbsum);
                table_generator.table_content[i][4] = unevenness.ToString();
                var relDevAbs = Math.Abs(unevenness);
                if (relDevAbs > max)
                {
                    max = relDevAbs;
                    maxIndex = i;
                }
            }

            int reachedList, reachedRow;
            table_generator.GenerateTable(false, CursorList, CursorRowAtList, CursorCol, out reachedList, out reachedRow);
            // Restyles the combined coefficient at the base row, the deviation at its largest
            // absolute value, and then the frequency column over all data rows.
            SpreadsheetWorksLink.JustSetRangeTextStyle("D", curRow_table + basePointMeasureIndex, "D", curRow_table + basePointMeasureIndex, false, 0);
            SpreadsheetWorksLink.JustSetRangeTextStyle("E", curRow_table + maxIndex, "E", curRow_table + maxIndex, false, 0);
            SpreadsheetWorksLink.JustSetRangeTextStyle("A", curRow_table, "A", curRow_table + commonReport.ReportGFCX.Count - 1, false, 0, -1f, false, true);
            SetCursorRightInContentZone(reachedList, reachedRow, -1);

            //Подсчет результатов
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            // Percent deviation of the combined base coefficient from twice the nominal
            // Coefficient. Example: a Coefficient of 5 and a kbsum of 10.2 give (10.2 - 10) / 10 *
            // 100 = 2.
            var dkfsb = ((kbsum - 2 * commonReport.Parameters.Coefficient) / (2 * commonReport.Parameters.Coefficient)) * 100;
            // The number format is set on B to E over four rows before those cells are merged and
            // filled.
            SpreadsheetWorksLink.JustSetRangeTextStyle("B", rowNumberAtSheet, "E", rowNumberAtSheet + 3, false, 0, -1f, false, false, null, false, SpreadsheetWorks.CellHoriJustify.STANDARD, SpreadsheetWorks.CellVertJustify.STANDARD, "0,00");
            // Four-row merged cells below the table, aligned under the summary columns: A stays
            // empty, B:C holds dkfsb, D holds kbsum and E holds the largest absolute unevenness.
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("A", rowNumberAtSheet, "A", rowNumberAtSheet + 3, "");
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", rowNumberAtSheet, "C", rowNumberAtSheet + 3, "");
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("D", rowNumberAtSheet, "D", rowNumberAtSheet + 3, "");
            SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("E", rowNumberAtSheet, "E", rowNumberAtSheet + 3, "");
            SpreadsheetWorksLink.JustSetCellNumericValue("B", rowNumberAtSheet, dkfsb);
            SpreadsheetWorksLink.JustSetCellNumericValue("D", rowNumberAtSheet, kbsum);
            SpreadsheetWorksLink.JustSetCellNumericValue("E", rowNumberAtSheet, max);
            SpreadsheetWorksLink.JustSetRangeTextStyle("B", rowNumberAtSheet, "E", rowNumberAtSheet + 3, false, 0, 18f);
            // This call restyles B:C with 14 after the previous call styled all of B to E with 18,
            // so B:C ends up with the later setting.
            SpreadsheetWorksLink.JustSetRangeTextStyle("B", rowNumberAtSheet, "C", rowNumberAtSheet + 3, false, 0, 14f, false, true);


            // The result block is four rows tall, so the cursor moves past it and then one row
            // more.
            SetCursorRightInContentZone(CursorList, CursorRowAtList + 4, -1);
            SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
            // Arguments follow the constructor order, so kfsb receives kbsum and maxAbsDkfs
            // receives the largest absolute deviation.
            return new ProtocolCalcResults(dkfsb, kbsum, max);
        }


        /// <summary>
        /// Writes three label/value pairs, each four rows high, starting four rows below the
        /// cursor, with labels merged over A:C and values in D. The rows at +4, +8 and +12 receive
        /// kfsb, maxAbsDkfs and dkfsb.
        /// </summary>
        private void PrintResultsTable(ProtocolCalcResults results)
        {
            int rowNumberAtSheet;
            RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out rowNumberAtSheet);
            rowNumberAtSheet = RowNumberToRowAdress(rowNumberAtSheet);
            SpreadsheetWorksLink.JustSetRangeTextStyle("D", rowNumberAtSheet + 4, "D", rowNumberAtSheet + 15, false, 0, -1f, false, false, null, false, SpreadsheetWorks.CellHoriJustify.STANDARD, SpreadsheetWorks.CellVertJustify.STANDARD, "0,00");
            SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("A", rowNumberAtSheet + 4, "C", rowNumberAtSheet + 7, "Чувствительность на базовой частоте 31,5 Гц:");
            SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("D", rowNumberAtSheet + 4, "D", rowNumberAtSheet + 7, "");
            SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("A", rowNumberAtSheet + 8, "C", rowNumberAtSheet + 11, "Максимальное относительное отклонение коэффициента преобразования от значения действительного коэффициента преобразования на базовой частоте 31,5 Гц (%):");
            SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("D", rowNumberAtSheet + 8, "D", rowNumberAtSheet + 11, "");
            SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("A", rowNumberAtSheet + 12, "C", rowNumberAtSheet + 15, "Отклонение от номинальной чувствительности (%):");
            SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("D", rowNumberAtSheet + 12, "D", rowNumberAtSheet + 15, "");
            SpreadsheetWorksLink.JustSetCellNumericValue("D", rowNumberAtSheet + 4, results.kfsb);
            SpreadsheetWorksLink.JustSetCellNumericValue("D", rowNumberAtSheet + 8, results.maxAbsDkfs);
            SpreadsheetWorksLink.JustSetCellNumericValue("D", rowNumberAtSheet + 12, results.dkfsb);

            // Styles the whole A to D block from offset 4 to 15 and then applies thick black
            // border lines to it.
            SpreadsheetWorksLink.JustSetRangeTextStyle("A", rowNumberAtSheet + 4, "D", rowNumberAtSheet + 15, false, 0, -1f, true, false, null, true);
            SpreadsheetWorksLink.JustSetRangeCellsStyle("A", rowNumberAtSheet + 4, "D", rowNumberAtSheet + 15,
                new SpreadsheetWorks.BorderLine(System.Drawing.Color.Black.ToArgb(), SpreadsheetWorks.CellBorderWeight.THICK),
                false, false, false, true, true, true, true, false, false, false, 16777215);
            // The block ends at offset 15; the cursor moves there and then one row further.
            SetCursorRightInContentZone(CursorList, CursorRowAtList + 15, -1);
            SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
        }
        
        
        /// <summary>
        /// Ratio of Measured to Fixed, for example 52 / 10 = 5.2. Under double division a Fixed of
        /// 0 gives infinity or NaN rather than an exception.
        /// </summary>
        public static double GetTransferCoefficientFor(Measure measure) => measure.Measured / measure.Fixed;
        /// <summary>
        /// Percent deviation of k from kb: a k of 5.2 and a kb of 5.0 give 4. A kb of 0 gives
        /// infinity or NaN.
        /// </summary>
        public static double GetRelativeDeviation_CoeffFromBasePointCoeff(double k, double kb) => (k - kb) / kb * 100;

        /// <summary>
        /// Nominal output for each ReportAmplX point is Fixed times the report's Coefficient, plus
        /// 4 for the I420 interface. Example: a Fixed of 2 and a Coefficient of 3 give 6, or 10
        /// with I420.
        /// </summary>
        public static double[] GetNominalOutputValuesForReportAmpl(Report report)
        {
            var dcCorrection = report.Parameters.Interface == Settings.InterfaceValues.I420 ? 4 : 0;
            var result = new double[report.ReportAmplX.Count];
            for (int i = 0; i < report.ReportAmplX.Count; i++)
            {
                result[i] = report.ReportAmplX[i].Fixed * report.Parameters.Coefficient + dcCorrection;
            }
            return result;
        }

        /// <summary>
        /// Computes the same per-point deviation as the channel table's last column without writing
        /// anything: each ReportGFCX coefficient is measured against the BaseX coefficient.
        /// </summary>
        public static double[] GetRelativeDeviationValuesForReportGFC(Report report)
        {
            var basePointTransferCoefficient = GetTransferCoefficientFor(report.BaseX);
            var result = new double[report.ReportGFCX.Count];
            for (int i = 0; i < report.ReportGFCX.Count; i++)
            {
                var tk = GetTransferCoefficientFor(report.ReportGFCX[i]);
                result[i] = GetRelativeDeviation_CoeffFromBasePointCoeff(tk, basePointTransferCoefficient);
            }
            return result;
        }
    }

    /// <summary>
    /// Derived figures handed from the summary table to the results block.
    /// </summary>
    public class ProtocolCalcResults
    {
        public double dkfsb, kfsb, maxAbsDkfs;
        public ProtocolCalcResults(double dkfsb, double kfsb, double maxAbsDkfs)
        {
            this.dkfsb = dkfsb; 
            this.kfsb = kfsb;
            this.maxAbsDkfs = maxAbsDkfs;
        }
    }
}
