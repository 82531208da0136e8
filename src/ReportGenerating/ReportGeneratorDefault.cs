/*
 * Builds a vibration-transducer verification or calibration protocol in a spreadsheet, either for
 * one sensor or for several measuring channels at once. Each public Generate method resets the
 * pass flag and then runs in a fixed order: setup, content, list frames, post-processing. The
 * content methods move a shared cursor (list, row, column) held by the base class, and each one
 * starts where the previous one stopped. They also share the unit strings Val1 to Val3, the
 * coefficient Coeff and the pass flag Good. List frames are drawn after the content because the
 * "Листов" total is only known once the content is laid out.
 */
using ReportsTemplatesWorks;
using static ReportsTemplatesWorks.Settings;
using SpreadsheetWorks;
using System;
using System.Collections.Generic;

namespace ReportGenerating
{
	/// <summary>
	/// Reusable generator: each Generate call re-initialises the base state and resets Good, so one
	/// instance can produce several protocols one after another.
	/// </summary>
	public class ReportGeneratorDefault : ReportGeneratorBase
	{
		/// <summary>
		/// Source data for the single-sensor protocol. It is only read by the standard-protocol
		/// methods.
		/// </summary>
		private Report CurrentReport;
		/// <summary>
		/// Source data for the multi-channel protocol. The content methods also write into its
		/// Multiply, PassedAmpls and PassedGFCs arrays.
		/// </summary>
		private ThroughChannelsReport CurrentCHReport;

		/// <summary>
		/// Conversion coefficient used for expected values. The standard header sets it, and the
		/// frequency-response table overwrites it with the base-point coefficient.
		/// </summary>
		private double Coeff;
		/// <summary>
		/// Number of leading non-null channel entries, set by ThroughChannelsProtocolContentGen
		/// before any channel loop runs.
		/// </summary>
		private int ChannelsCount;

		/// <summary>
		/// File paths the amplitude and frequency graph images are saved to and then pasted from.
		/// </summary>
		private string AchImagePath, AfchImagePath;

		/// <summary>
		/// Unit or wording fragments chosen by the header methods. In the standard protocol they
		/// are the quantity unit, the output unit and the inverse-quantity suffix; in the channels
		/// protocol they are the detector word, the quantity word and the unit.
		/// </summary>
		private string Val1 = "", Val2 = "", Val3 = "";
		/// <summary>
		/// Overall verdict for the standard protocol. Any out-of-tolerance cell clears it, and the
		/// conclusion reads it.
		/// </summary>
		private bool Good = true;

		/// <summary>Typed text such as "7/26" or "0417" behind an apostrophe, so the spreadsheet does not read it as a date or a number.</summary>
		private static string AsTypedText(string value) => string.IsNullOrEmpty(value) ? "" : "'" + value;


		/// <summary>
		/// Only stores the two graph image paths; all other state is set per Generate call.
		/// </summary>
		public ReportGeneratorDefault(string achImagePath, string afchImagePath)
		{
			AchImagePath = achImagePath;
			AfchImagePath = afchImagePath;
		}

		/// <summary>
		/// Content must run before AddAndProcessLists, because the content leaves CursorList equal
		/// to the number of lists used.
		/// </summary>
		public void GenerateStandartProtocol(ISpreadsheetDocument usingGenerator, Report report, ProtocolSettings protocolSettings)
		{
			InitBase(usingGenerator, protocolSettings);
			CurrentReport = report;
			Good = true;

			ProtocolInit();
			StandartProtocolContentGen();
			AddAndProcessLists(true);
			PostProcess();
		}

		/// <summary>
		/// Same pipeline as the standard protocol, but channel pass/fail is tracked in the report's
		/// arrays, not in Good.
		/// </summary>
		public void GenerateThroughChannelProtocol(ISpreadsheetDocument usingGenerator, ThroughChannelsReport chReport, ProtocolSettings protocolSettings)
		{
			InitBase(usingGenerator, protocolSettings);
			CurrentCHReport = chReport;
			Good = true;

			ProtocolInit();
			ThroughChannelsProtocolContentGen();
			AddAndProcessLists(false);
			PostProcess();
		}

		/// <summary>
		/// Frames one list: the top header, the list/protocol number block, then a style over the
		/// whole list area of CellsCountForStdListWidth by CellsCountForStdListHeight cells.
		/// </summary>
		private void CreateAndFormatNewListFrom(int listNumber, int totalListsCount, bool trueStandart_falseThroughChannels)
		{
			int listStart = ListNumberToStartRowNumberOfList(listNumber);
			StandartTopGen(listNumber);
			StandartHeaderGen(listNumber, listStart, totalListsCount, trueStandart_falseThroughChannels);
			SpreadsheetWorksLink.JustSetRangeCellsStyle(0, listStart, CellsCountForStdListWidth - 1, listStart + CellsCountForStdListHeight - 1, null, false, true, false, false, false, false, false, false, false, false, 16777215);
		}

		/// <summary>
		/// Lays out three rows below the top header: list number at start+5, list total at start+6
		/// and the protocol number at start+7. The label and number columns differ between the two
		/// protocol kinds.
		/// </summary>
		private void StandartHeaderGen(int currentListNumber, int currentListStartRowNumber, int totalListsCount, bool trueStandart_falseThroughChannels)
		{
			int listStart = RowNumberToRowAdress(currentListStartRowNumber) + 4;
			int listNumberRow = listStart + 1;
			int listsCountRow = listNumberRow + 1;

			SpreadsheetWorksLink.JustMergeSetTextAlignWrap("AB", listNumberRow, "AD", listNumberRow, "Лист", CellHoriJustify.CENTER, CellVertJustify.CENTER, false);
			SpreadsheetWorksLink.JustMergeSetTextAlignWrap("AA", listsCountRow, "AD", listsCountRow, "Листов", CellHoriJustify.CENTER, CellVertJustify.CENTER, false);
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("AE", listNumberRow, "AG", listNumberRow, (currentListNumber + 1).ToString());
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("AE", listsCountRow, "AG", listsCountRow, totalListsCount.ToString());

			if (trueStandart_falseThroughChannels)
			{
				SpreadsheetWorksLink.JustSetCellTextOnVCenter("L", listsCountRow + 1, "Протокол №");
			}
			else
			{
				SpreadsheetWorksLink.JustSetCellTextOnVCenter("J", listsCountRow + 1, "Протокол поверки №");
			}
			SpreadsheetWorksLink.SetRowHeight(listsCountRow + 1, 556);
			SpreadsheetWorksLink.SetRowHeight(listsCountRow - 2, 344);
			// Only the first list receives the typed protocol number. Later lists get a formula to
			// S8 or T8, the cell where the first list's number is expected, so the number is
			// written once and repeated by reference.
			string protNum = (currentListNumber > 0) ? "=" + (trueStandart_falseThroughChannels ? "S8" : "T8") : AsTypedText(ProtocolSettings.ProtocolNumber);
			if (trueStandart_falseThroughChannels)
			{
				SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("S", listsCountRow + 1, "W", listsCountRow + 1, protNum);
			}
			else
			{
				SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("T", listsCountRow + 1, "X", listsCountRow + 1, protNum);
			}
			SpreadsheetWorksLink.JustSetRangeTextStyle("E", listsCountRow + 1, "AD", listsCountRow + 1, false, 0, 12, true, false, null, false);
		}

		/// <summary>
		/// Writes the document header text over four rows at the top of the given list. With a
		/// header image the text uses a different column range and is left-aligned; without one it
		/// is centred.
		/// </summary>
		private void StandartTopGen(int currentListNumber)
		{
			int row = ListNumberToStartRowNumberOfList(currentListNumber);
			int y = RowNumberToRowAdress(row);
			int headerLastRow = y + 3;
			bool hasHeaderImage = ProtocolSettings.DocumentHeaderImageFilepath != null;
			string textFirstCol = hasHeaderImage ? HeaderTextWithImageFirstCol : HeaderTextNoImageFirstCol;
			string textLastCol = hasHeaderImage ? HeaderTextWithImageLastCol : HeaderTextNoImageLastCol;
			var align = hasHeaderImage ? CellHoriJustify.LEFT : CellHoriJustify.CENTER;
			SpreadsheetWorksLink.JustMergeSetTextAlignWrap(textFirstCol, y, textLastCol, y + 3, ProtocolSettings.DocumentHeaderString, align, CellVertJustify.CENTER, true);
			SpreadsheetWorksLink.JustSetRangeTextStyle(textFirstCol, y, textLastCol, y + 3, false, 0, 11, false, true, null, false, align);
			// Styles the single row just below the four header rows, across columns B to AG.
			SpreadsheetWorksLink.JustSetRangeCellsStyle("B", headerLastRow + 1, "AG", headerLastRow + 1, null, false, false, false, false, false, true, false, false, false, false, 16777215);

			if (ProtocolSettings.DocumentHeaderImageFilepath != null)
			{
				PasteHeaderImage(ProtocolSettings.DocumentHeaderImageFilepath, currentListNumber, ProtocolSettings.EnableImagePosCorrection);
			}
		}

		/// <summary>
		/// Starts the cursor on list 0 at row 8. The amplitude and frequency sections are printed
		/// only when the report has points for them, so an empty section leaves no caption, table
		/// or graph.
		/// </summary>
		private void StandartProtocolContentGen()
		{
			SetCursorRightInContentZone(0, 8, 1);
			PrintStandartProtocolHeaderWithChecks();
			if (CurrentReport.ReportAmplX.Count > 0)
			{
				PrintACHCaptionAtCursorWithChecks();
				PrintACHTableAtCursorWithChecks();
				PrintGraphImageAtCursorWithChecks(false);
				ProcessPendingUiEvents();
			}
			if (CurrentReport.ReportGFCX.Count > 0)
			{
				PrintAFCHCaptionAtCursorWithChecks();
				PrintAFCHTableAtCursorWithChecks();
				PrintGraphImageAtCursorWithChecks(true);
				ProcessPendingUiEvents();
			}
			PrintConclusionAtCursorWithChecks();
			PrintPoveritelAtCursorWithChecks();
			ProcessPendingUiEvents();
			// The cursor holds the zero-based index of the last list used; incrementing it turns
			// that index into the list count. For example, content that ends on list index 1 gives
			// two lists.
			CursorList++;
		}

		/// <summary>
		/// The first part fills the current list; the second part is forced onto the next list; the
		/// results and signature follow. Missing or mismatched channel data throws before anything
		/// is printed.
		/// </summary>
		private void ThroughChannelsProtocolContentGen()
		{
			SetCursorRightInContentZone(0, 8, 1);
			int cntAmpls = CountNotNullElemsInMeasureColl(CurrentCHReport.Ampls);
			int cntGFs = CountNotNullElemsInMeasureColl(CurrentCHReport.GFCs);
			// Both experiments must cover the same number of channels, because later loops index
			// Ampls, GFCs, Setts and BaseX with the same channel index.
			if (cntAmpls != cntGFs)
			{
				throw new Exception("Counts of Channels, used in Amplitude and Frequency experiments is different!");
			}
			ChannelsCount = cntAmpls;
			if (ChannelsCount == 0)
			{
				throw new Exception("No channels data found in results file");
			}

			PrintThroughChannelsHeaderWithChecks();
			PrintThroughChannelsContent1WithChecks();
			ProcessPendingUiEvents();

			// The frequency-response table starts at the content start row of the next list,
			// whatever room is left on the current one.
			SetCursorRightInContentZone(CursorList + 1, ContentStartRow, -1);
			PrintThroughChannelsContent2WithChecks();
			ProcessPendingUiEvents();

			PrintThroughChannelsResultsWithChecks();
			PrintThroughChannelsPoveritelWithChecks();
			ProcessPendingUiEvents();
			CursorList++;
		}

		/// <summary>
		/// Counts entries up to the first null, not all non-null entries. For example, [a, b, null,
		/// c] gives 2.
		/// </summary>
		private int CountNotNullElemsInMeasureColl(List<Measure>[] coll)
		{
			for (int i = 0; i < coll.Length; i++)
			{
				if (coll[i] == null)
				{
					return i;
				}
			}
			return coll.Length;
		}

		/// <summary>
		/// Runs once per list counted by the content pass, passing the same total to each so every
		/// list shows the same "Листов" value.
		/// </summary>
		private void AddAndProcessLists(bool trueStandart_falseThroughChannels)
		{
			for (int i = 0; i < CursorList; i++)
			{
				CreateAndFormatNewListFrom(i, CursorList, trueStandart_falseThroughChannels);
				ProcessPendingUiEvents();
			}
		}


		/// <summary>
		/// Prints the sensor block, test conditions, stand table and coefficient rows starting at
		/// the cursor. It also sets Val1 to Val3 and Coeff, which the table methods depend on.
		/// </summary>
		private void PrintStandartProtocolHeaderWithChecks()
		{
			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);

			//Шапка
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("E", y, ProtocolSettings.Calibration ? "калибровки вибропреобразователя" : "поверки вибропреобразователя");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("S", y, "AD", y, CurrentReport.Parameters.Name);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("M", y + 1, "зав. №");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("P", y + 1, "U", y + 1, AsTypedText(CurrentReport.Parameters.SensorNumber));
			SpreadsheetWorksLink.JustSetRangeTextStyle("P", y + 1, "P", y + 1, false, 0, 12, false, false, null, false);

			SpreadsheetWorksLink.JustSetRangeTextStyle("E", y, "AD", y + 1, false, 0, -1, true, false);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("T", y + 3, ProtocolSettings.Calibration ? "Дата калибровки:" : "Дата поверки:");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("Y", y + 3, "AD", y + 3, GetDate(CurrentReport.Parameters.Date, false, false));
			// Each additional field takes one row starting at y+3, the same row as the date, but
			// in columns E to R. The date sits from column T onward.
			int k = 0;
			foreach (var kvp in ProtocolSettings.AdditionalFields)
			{
				SpreadsheetWorksLink.JustSetCellTextOnVCenter("E", y + 3 + k, "'" + kvp.Key + ":");
				SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("K", y + 3 + k, "R", y + 3 + k, kvp.Value);
				SpreadsheetWorksLink.JustSetRangeTextStyle("K", y + 3 + k, "R", y + 3 + k, false, 0, -1, false, false, null, false, CellHoriJustify.LEFT);
				k++;
			}
			// Every field beyond the first pushes the rest of the header down one row. For
			// example, 3 fields give an offset of 2, so the conditions label moves from y+5 to
			// y+7.
			int offsetMulK = k > 0 ? k - 1 : 0;
			SpreadsheetWorksLink.SetRowHeight(y + 1, 556);
			SpreadsheetWorksLink.SetRowHeight(y + 2, 397);
			SpreadsheetWorksLink.SetRowHeight(y + 4 + offsetMulK, 397);
			y += offsetMulK;

			//Table of temperature, humidity, etc.
			SpreadsheetWorksLink.JustSetCellTextOnVCenter(ProtocolSettings.Calibration ? "M" : "N", y + 5, ProtocolSettings.Calibration ? "Условия калибровки:" : "Условия поверки:");
			SpreadsheetWorksLink.JustSetRangeTextStyle("M", y + 5, "N", y + 5, false, 0, -1, true, false);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("E", y + 6, "температура окружающего воздуха:");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("R", y + 6, "S", y + 6, ProtocolSettings.Temperature);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("T", y + 6, "°С, влажность воздуха");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("AB", y + 6, "AC", y + 6, ProtocolSettings.Humidity);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("AD", y + 6, "%");

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("M", y + 7, "давление:");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("Q", y + 7, "S", y + 7, ProtocolSettings.Pressure);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("T", y + 7, " кПа");

			SpreadsheetWorksLink.JustSetCellTextOnVCenterWithBoldSegments("B", y + 8, "Нормативный документ по поверке: ", ProtocolSettings.VerificationDocument, ", номер в госреестре: ", ProtocolSettings.RegistryNumber);

			//Заголовок таблицы
			SpreadsheetWorksLink.JustSetCellTextOnVCenter(ProtocolSettings.Calibration ? "M" : "N", y + 9, ProtocolSettings.Calibration ? "Средства калибровки:" : "Средства поверки:");
			SpreadsheetWorksLink.JustSetRangeTextStyle("M", y + 9, "N", y + 9, false, 0, -1, true, false);

			string[] standHeaderRow = new string[] { "Наименование", "Тип прибора", "Заводской №", "Дата последней поверки", "Дата очередной поверки" };
			string[] standValuesRow = new string[]
			{
				ProtocolSettings.Calibration ? "Калибровочная виброустановка" : "Поверочная виброустановка",
				"ТИК-ВВ",
				CurrentReport.Parameters.StandNumber,
				GetDate(CurrentReport.Parameters.StandDate, false, false),
				GetDate(CurrentReport.Parameters.StandDate, true, ProtocolSettings.NextPoverkaDateDayInDay)

			};
			// Column widths for the five stand columns. The last argument of each row call, 2, is
			// the cell height in rows, so the header and value rows are printed two rows apart.
			int[] widths = new int[] { 6, 5, 5, 8, 8 };
			SpreadsheetWorksLink.JustPrintTableRow(1, y - 2 + 11, standHeaderRow, widths, 2);
			SpreadsheetWorksLink.JustPrintTableRow(1, y - 2 + 13, standValuesRow, widths, 2);

			//Таблица параметров
			switch (CurrentReport.Parameters.Parameter)
			{
				case ParameterValues.V:
					Val1 = "мм/с"; Val3 = "*с/мм";
					break;
				case ParameterValues.A:
					Val1 = "м/с²"; Val3 = "*с²/м";
					break;
				case ParameterValues.S:
					Val1 = "мкм"; Val3 = "/мкм";
					break;
				default:
					throw new Exception("Unknown CurrentReport.Parameters.Parameter in OOOReportGenerator.PrintStandartProtocolHeaderWithChecks()");
			}
			switch (CurrentReport.Parameters.Interface)
			{
				case InterfaceValues.ICP:
					Val2 = "В";
					break;
				case InterfaceValues.I420:
					Val2 = "мА";
					break;
				case InterfaceValues.U:
					Val2 = "В";
					break;
				case InterfaceValues.Q:
					Val2 = "пКл";
					break;
				default:
					throw new Exception("Unknown CurrentReport.Parameters.Interface in OOOReportGenerator.PrintStandartProtocolHeaderWithChecks()");
			}

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 15, "Заданный коэффициент преобразования:");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("Q", y + 15, "U", y + 15, "-");
			SpreadsheetWorksLink.JustSetRangeTextStyle("Q", y + 15, "Q", y + 15, false, 0, -1, false, false, null, false, CellHoriJustify.STANDARD, CellVertJustify.STANDARD, "0,000000");
			// A negative coefficient leaves the "-" placeholder in the cell rather than printing a
			// number.
			if (CurrentReport.Parameters.Coefficient >= 0)
			{
				SpreadsheetWorksLink.JustSetCellNumericValue("Q", y + 15, CurrentReport.Parameters.Coefficient);
			}
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("V", y + 15, Val2 + Val3);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 16, "Коэффициент преобразования на базовой частоте:");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("T", y + 16, "X", y + 16, "-");
			SpreadsheetWorksLink.JustSetRangeTextStyle("T", y + 16, "T", y + 16, false, 0, -1, false, false, null, false, CellHoriJustify.STANDARD, CellVertJustify.STANDARD, "0,000000");
			// Requires a base fixed value above 0.009 before dividing. For current-loop output the
			// zero-amplitude current from the settings is subtracted first. A NaN result leaves
			// the "-" placeholder, and a negative result is shown as 0.
			if (CurrentReport.BaseX.Fixed > 0.009)
			{
				double baseCoeff = (CurrentReport.BaseX.Measured - (Val2 == "мА" ? ProtocolSettings.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL : 0)) / CurrentReport.BaseX.Fixed;
				if (!double.IsNaN(baseCoeff))
				{
					if (baseCoeff < 0)
					{
						baseCoeff = 0;
					}
					SpreadsheetWorksLink.JustSetCellNumericValue("T", y + 16, baseCoeff);
				}
			}
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("Y", y + 16, Val2 + Val3 + " (" + CurrentReport.BaseX.Fixed.ToString() + " " + Val1 + ", " + CurrentReport.BaseX.Frequency.ToString() + " Гц)");


			// Coeff drives the expected values in the amplitude table. It comes either from the
			// base point, computed the same way as above but without the 0.009 guard or clamping,
			// or from the configured coefficient.
			if (CurrentReport.Parameters.UseBasePointCoeff)
			{
				Coeff = (CurrentReport.BaseX.Measured - (Val2 == "мА" ? ProtocolSettings.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL : 0)) / CurrentReport.BaseX.Fixed;
			}
			else
			{
				Coeff = CurrentReport.Parameters.Coefficient;
			}

			// The cursor advances past the 17 header rows plus the additional-field offset.
			SetCursorRightInContentZone(CursorList, CursorRowAtList + 17 + offsetMulK, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Reserves 10 rows: if they do not fit on the current list, the cursor helper is asked to
		/// move on before the two caption rows are written.
		/// </summary>
		private void PrintACHCaptionAtCursorWithChecks()
		{
			IncrCursorIfItsNotFits(10);
			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y, "Определение коэффициента преобразования и нелинейности амплитудной характеристики");

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 1, "на базовой частоте");
			// The caption frequency is taken from the first amplitude point, so the list must be
			// non-empty. The caller checks Count > 0.
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("I", y + 1, "K", y + 1, CurrentReport.ReportAmplX[0].Frequency.ToString());
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("L", y + 1, "Гц (" + CurrentReport.Parameters.Parameter_AsString + ", " + CurrentReport.Parameters.Detector_AsString + ")");

			SetCursorRightInContentZone(CursorList, CursorRowAtList + 2, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Fills the amplitude table and the global amplitude graph list, marking failed cells red
		/// and clearing Good for any failure. It needs Coeff and Val2 set by the header method.
		/// </summary>
		private void PrintACHTableAtCursorWithChecks()
		{
			double avgCoeff = 0;
			int badElems = 0;
			var graphPoint = new TorvaDor.Globe.GraphAmplitude();
			TorvaDor.Globe.GraphAmpl.Clear();

			//Генерация эл-та таблицы
			Table_ACH_generator generator = new Table_ACH_generator(this, SpreadsheetWorksLink, Val1, Val2, Val3);
			// sampleContentLength is set to a value the generator class interprets.
			generator.sampleContentLength = 7;

			//Сбор данных для вывода
			for (int i = 0; i < CurrentReport.ReportAmplX.Count; i++)
			{
				if (CurrentReport.ReportAmplX[i].Amplitude < 0.01 || CurrentReport.ReportAmplX[i].Fixed == 0)
				{
					badElems++;
					continue;
				}
				avgCoeff += Math.Round((CurrentReport.ReportAmplX[i].Measured - (Val2 == "мА" ? ProtocolSettings.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL : 0)) / CurrentReport.ReportAmplX[i].Fixed, 6);
			}
			// The average coefficient is taken only over points with Amplitude of at least 0.01
			// and a nonzero Fixed. If every point is skipped, the divisor is zero and avgCoeff
			// becomes NaN, so every nonlinearity check below compares NaN and never marks a row
			// red.
			avgCoeff = Math.Round(avgCoeff / (CurrentReport.ReportAmplX.Count - badElems), 6);
			TorvaDor.Globe.GraphAmpl.Clear();


			// Every point gets a row, including the points left out of the average; those rows
			// show a level of 0 and dashes in the coefficient columns.
			generator.table_content = new string[CurrentReport.ReportAmplX.Count][];

			for (int i = 0; i < CurrentReport.ReportAmplX.Count; i++)
			{
				generator.table_content[i] = new string[generator.header_content.Length];
				bool elemIsNegOrNull = CurrentReport.ReportAmplX[i].Amplitude < 0.01;
				double ampl = elemIsNegOrNull ? 0 : CurrentReport.ReportAmplX[i].Fixed;
				generator.table_content[i][0] = ampl.ToString();
				// Expected output = level × Coeff, plus a 4 offset for current-loop output. For
				// example, level 10 and Coeff 0.1 on a current loop give 1 + 4 = 5.
				generator.table_content[i][1] = (ampl * Coeff + (Val2 == "мА" ? 4 : 0)).ToString();
				// The tolerance column is absolute for zero-level points and otherwise a
				// percentage of Amplitude × Coeff. For example, 10 × 0.1 × 5 / 100 = 0.05.
				generator.table_content[i][2] = elemIsNegOrNull ? CurrentReport.ReportAmplX[i].Tolerance.ToString() : (CurrentReport.ReportAmplX[i].Amplitude * Coeff * CurrentReport.ReportAmplX[i].Tolerance / 100).ToString();
				generator.table_content[i][3] = CurrentReport.ReportAmplX[i].Measured.ToString();

				if (elemIsNegOrNull)
				{
					// A zero-level point fails when the measured value differs from the zero
					// output (4 for current loop, else 0) by more than the absolute tolerance.
					// Column 3 is then painted red.
					if (Math.Abs(CurrentReport.ReportAmplX[i].Measured - (Val2 == "мА" ? 4 : 0)) > CurrentReport.ReportAmplX[i].Tolerance)
					{
						Good = false;
						generator.forRedPaint.Add(new ForRedPaint(3, i));
					}
				}
				else if (Math.Abs(CurrentReport.ReportAmplX[i].Fixed * Coeff + (Val2 == "мА" ? 4 : 0) - CurrentReport.ReportAmplX[i].Measured) > CurrentReport.ReportAmplX[i].Amplitude * Coeff * CurrentReport.ReportAmplX[i].Tolerance / 100)
				{
					Good = false;
					generator.forRedPaint.Add(new ForRedPaint(3, i));
				}

				// Per-point coefficient, with the same zero-current subtraction as the average. A
				// zero Fixed gives Infinity or NaN, and that row prints dashes.
				double pointCoeff = Math.Round((CurrentReport.ReportAmplX[i].Measured - (Val2 == "мА" ? ProtocolSettings.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL : 0)) / CurrentReport.ReportAmplX[i].Fixed, 6);
				if (pointCoeff < 0)
				{
					pointCoeff = 0;
				}
				if ((double.IsNaN(pointCoeff) || double.IsInfinity(pointCoeff)) | elemIsNegOrNull)
				{
					generator.table_content[i][4] = "'-";
				}
				else
				{
					generator.table_content[i][4] = pointCoeff.ToString();
				}

				if ((double.IsNaN(pointCoeff) || double.IsInfinity(pointCoeff)) | elemIsNegOrNull)
				{
					generator.table_content[i][5] = "'-";
				}
				else
				{
					// Nonlinearity is the percentage deviation from the average coefficient. For
					// example, 0.102 against 0.1 gives 2, which fails when PlusNonLine is below 2.
					generator.table_content[i][5] = Math.Round((pointCoeff - avgCoeff) * 100 / avgCoeff, 6).ToString();
					if (Math.Abs((pointCoeff - avgCoeff) * 100 / avgCoeff) > CurrentReport.ReportAmplX[i].PlusNonLine)
					{
						Good = false;
						generator.forRedPaint.Add(new ForRedPaint(5, i));
					}
				}

				graphPoint.Level = ampl;
				graphPoint.Value = ampl * Coeff + (Val2 == "мА" ? 4 : 0);
				graphPoint.Measured = CurrentReport.ReportAmplX[i].Measured;
				// The same graphPoint instance is reused and added on every pass, so the list
				// holds the same object many times. What it ends up containing depends on whether
				// GraphAmplitude is a class or a struct.
				TorvaDor.Globe.GraphAmpl.Add(graphPoint);
			}
			//Подготовка и отрисовка
			generator.GenerateTable(false, CursorList, CursorRowAtList, CursorCol, out int rList, out int rRow);
			SetCursorRightInContentZone(rList, rRow, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Reserves 9 rows for the caption before writing it.
		/// </summary>
		private void PrintAFCHCaptionAtCursorWithChecks()
		{
			IncrCursorIfItsNotFits(9);
			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y, "Определение неравномерности амплитудно-частотной характеристики");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 1, "(" + CurrentReport.Parameters.Parameter_AsString + ", " + CurrentReport.Parameters.Detector_AsString + ")");

			SetCursorRightInContentZone(CursorList, CursorRowAtList + 2, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Fills the frequency-response table and the global frequency graph list. Each point's
		/// coefficient is compared with the base-point coefficient.
		/// </summary>
		private void PrintAFCHTableAtCursorWithChecks()
		{
			// Always uses the base-point coefficient here, even when the header chose the
			// configured one, and leaves Coeff holding it.
			Coeff = (CurrentReport.BaseX.Measured - (Val2 == "мА" ? ProtocolSettings.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL : 0)) / CurrentReport.BaseX.Fixed;
			TorvaDor.Globe.GraphGFClist.Clear();
			var graphPoint = new TorvaDor.Globe.GraphGFC();

			//Генерация эл-та таблицы AFCH
			Table_AFCH_generator generator = new Table_AFCH_generator(this, SpreadsheetWorksLink, Val1, Val2, Val3);
			generator.sampleContentLength = 9;

			//Сбор данных для вывода
			TorvaDor.Globe.GraphAmpl.Clear();

			generator.table_content = new string[CurrentReport.ReportGFCX.Count][];

			for (int i = 0; i < CurrentReport.ReportGFCX.Count; i++)
			{
				generator.table_content[i] = new string[generator.header_content.Length];
				generator.table_content[i][0] = CurrentReport.ReportGFCX[i].Frequency.ToString();
				generator.table_content[i][1] = CurrentReport.ReportGFCX[i].Fixed.ToString();
				generator.table_content[i][2] = CurrentReport.ReportGFCX[i].Measured.ToString();
				double pointCoeff = Math.Round((CurrentReport.ReportGFCX[i].Measured - (Val2 == "мА" ? ProtocolSettings.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL : 0)) / CurrentReport.ReportGFCX[i].Fixed, 6);
				if (pointCoeff < 0)
				{
					pointCoeff = 0;
				}
				generator.table_content[i][3] = pointCoeff.ToString();
				double baseCoeff = Math.Round(Coeff, 6);
				// Deviation in percent from the base coefficient rounded to 6 places. For example,
				// pointCoeff 0.1287 against base 0.13 gives -1%. A base of 0 yields Infinity or NaN,
				// and "-" is printed.
				double unevenness = Math.Round((pointCoeff - baseCoeff) * 100 / baseCoeff, 6);
				if (double.IsNaN(unevenness) || double.IsInfinity(unevenness))
				{
					generator.table_content[i][4] = "'-";
				}
				else
				{
					generator.table_content[i][4] = unevenness.ToString();
					// A point passes when its unevenness lies within MinusNonLine to PlusNonLine,
					// limits included. Otherwise column 4 is red and Good is cleared.
					if (unevenness < CurrentReport.ReportGFCX[i].MinusNonLine || unevenness > CurrentReport.ReportGFCX[i].PlusNonLine)
					{
						Good = false;
						generator.forRedPaint.Add(new ForRedPaint(4, i));
					}
				}

				graphPoint.Frequency = CurrentReport.ReportGFCX[i].Frequency;
				graphPoint.Value = unevenness;
				graphPoint.Minus = CurrentReport.ReportGFCX[i].MinusNonLine;
				graphPoint.Plus = CurrentReport.ReportGFCX[i].PlusNonLine;
				// graphPoint is created once before the loop and added on each pass, as with the
				// amplitude graph.
				TorvaDor.Globe.GraphGFClist.Add(graphPoint);
			}
			//Подготовка и отрисовка
			generator.GenerateTable(false, CursorList, CursorRowAtList, CursorCol, out int rList, out int rRow);
			SetCursorRightInContentZone(rList, rRow, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Renders the chosen graph from the global list that the matching table method has just
		/// filled, pastes it at the cursor, and advances the cursor by the image height in rows.
		/// </summary>
		private void PrintGraphImageAtCursorWithChecks(bool type_trueAFCH_falseACH)
		{
			int graphWidth = ProtocolSettings.GraphsWidth;
			int graphHeight = ProtocolSettings.GraphsHeight;

			// Rows needed = graph height divided by the standard row height, rounded. A ratio of
			// 15.6 reserves 16 rows.
			IncrCursorIfItsNotFits((int)Math.Round((double)graphHeight / CellsStdHeightInMmMul100));
			// Graphs always start at column 1, whatever column the cursor held.
			CursorCol = 1;
			if (type_trueAFCH_falseACH)
			{
				GraphImageRenderer.SaveFrequencyGraph(AfchImagePath, TorvaDor.Globe.GraphGFClist, "Частота, Гц", "Отклонение, %");
				PasteImageAtCusor(AfchImagePath, CursorList, CursorRowAtList, CursorCol, graphWidth, graphHeight, ProtocolSettings.EnableImagePosCorrection);
			}
			else
			{
				GraphImageRenderer.SaveAmplitudeGraph(AchImagePath, TorvaDor.Globe.GraphAmpl, "Амплитуда, " + Val1, "Значение, " + Val2);
				PasteImageAtCusor(AchImagePath, CursorList, CursorRowAtList, CursorCol, graphWidth, graphHeight, ProtocolSettings.EnableImagePosCorrection);
			}
			CursorRowAtList += (int)Math.Round((double)graphHeight / CellsStdHeightInMmMul100);
			SetCursorRightInContentZone(CursorList, CursorRowAtList, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Must run after every table, because it prints the verdict from Good.
		/// </summary>
		private void PrintConclusionAtCursorWithChecks()
		{
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
			IncrCursorIfItsNotFits(7);
			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int x_list_content = RowNumberToRowAdress(row);

			// The "Заключение" title goes one row above the cursor row.
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("O", x_list_content - 1, "Заключение");
			SpreadsheetWorksLink.JustSetRangeTextStyle("O", x_list_content - 1, "O", x_list_content - 1, false, 0, -1, true, false);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", x_list_content, ProtocolSettings.Calibration ? "По результатам проведенной калибровки вибропреобразователь" : "По результатам проведенной поверки вибропреобразователь");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("X", x_list_content, "AG", x_list_content, CurrentReport.Parameters.Name);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", x_list_content + 1, "зав. №");
			// A formula to P10 rather than the serial-number text, so the cell shows whatever P10
			// holds.
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("E", x_list_content + 1, "I", x_list_content + 1, "=P10");

			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("K", x_list_content + 1, "Q", x_list_content + 1, Good ? "соответствует" : "не соответствует");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("R", x_list_content + 1, "требованиям описания типа");

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", x_list_content + 2, "и признан");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("F", x_list_content + 2, "I", x_list_content + 2, Good ? "годным" : "не годным");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("J", x_list_content + 2, "к эксплуатации.");

			SetCursorRightInContentZone(CursorList, CursorRowAtList + 3, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Places the signature block at ContentLastRow - 1 of the current list, so it sits at the
		/// bottom of the list whatever row the conclusion ended on.
		/// </summary>
		private void PrintPoveritelAtCursorWithChecks()
		{
			CursorRowAtList = ContentLastRow - 1;

			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);


			SpreadsheetWorksLink.JustSetCellTextOnVCenter("C", y, ProtocolSettings.Calibration ? "Калибровщик:" : "Поверитель:");
			SpreadsheetWorksLink.JustSetRangeTextStyle("C", y, "C", y, false, 0, -1, true, false);
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("I", y, "R", y, "");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("S", y, "/");
			SpreadsheetWorksLink.JustSetRangeTextStyle("S", y, "S", y, false, 0, -1, false, false, null, false, CellHoriJustify.CENTER, CellVertJustify.CENTER);
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("T", y, "AC", y, ProtocolSettings.Name);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("L", y + 1, "(подпись)");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("W", y + 1, "(расшифровка)");
			SpreadsheetWorksLink.JustSetRangeTextStyle("L", y + 1, "W", y + 1, false, 0, 8, false, false, null, false);
			SpreadsheetWorksLink.JustSetRangeTextStyle("AH", y + 2, "AH", y + 2, false, 0, 4, false, false, null, false, CellHoriJustify.RIGHT, CellVertJustify.BOTTOM);
			// ProtocolSettings.DebugString is written in font size 4, right-aligned at AH two rows
			// below the signature line.
			SpreadsheetWorksLink.JustSetCellStringValue("AH", y + 2, ProtocolSettings.DebugString);
		}

		/// <summary>
		/// Channels-protocol header: date, additional fields, conditions and stand row, then the
		/// detector, quantity and unit words stored in Val1 to Val3 for the tables below.
		/// </summary>
		private void PrintThroughChannelsHeaderWithChecks()
		{
			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("T", y + 1, "Дата поверки:");
			// The date is the current date at generation, not a date taken from the report.
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("Y", y + 1, "AD", y + 1, GetDate(DateTime.Now, false, false));
			// Additional fields start at y+1, sharing the date row, and each one beyond the first
			// shifts the rows below by one.
			int k = 0;
			foreach (var kvp in ProtocolSettings.AdditionalFields)
			{
				SpreadsheetWorksLink.JustSetCellTextOnVCenter("E", y + 1 + k, "'" + kvp.Key + ":");
				SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("K", y + 1 + k, "R", y + 1 + k, kvp.Value);
				SpreadsheetWorksLink.JustSetRangeTextStyle("K", y + 1 + k, "R", y + 1 + k, false, 0, -1, false, false, null, false, CellHoriJustify.LEFT);
				k++;
			}
			int offsetMulK = k > 0 ? k - 1 : 0;
			y += offsetMulK;

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("M", y + 3, "Условия поверки:");
			SpreadsheetWorksLink.JustSetRangeTextStyle("M", y + 3, "N", y + 3, false, 0, -1, true, false);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("E", y + 4, "температура окружающего воздуха:");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("R", y + 4, "S", y + 4, ProtocolSettings.Temperature);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("T", y + 4, "°С, влажность воздуха");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("AB", y + 4, "AC", y + 4, ProtocolSettings.Humidity);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("AD", y + 4, "%");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("M", y + 5, "давление:");
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("Q", y + 5, "S", y + 5, ProtocolSettings.Pressure);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("T", y + 5, " кПа");

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("M", y + 7, "Средства поверки:");
			SpreadsheetWorksLink.JustSetRangeTextStyle("M", y + 7, "N", y + 7, false, 0, -1, true, false);

			string[] standHeaderRow = new string[] { "Наименование", "Тип прибора", "Заводской №", "Дата последней поверки", "Дата очередной поверки" };
			string[] standValuesRow = new string[]
			{
				"Поверочная виброустановка",
				"ТИК-ВВ",
				CurrentCHReport.Setts[0].StandNumber.ToString(),
				GetDate(CurrentCHReport.Setts[0].StandDate, false, false),
				GetDate(CurrentCHReport.Setts[0].StandDate, true, ProtocolSettings.NextPoverkaDateDayInDay)
			};
			switch (CurrentCHReport.Detector)
			{
				case DetectorValues.RMS:
					Val1 = "СКЗ"; break;
				case DetectorValues.Range:
					Val1 = "размаха"; break;
				case DetectorValues.Amplitude:
					Val1 = "амплитуды"; break;
				default:
					throw new Exception("Unknown CurrentReport.Parameters.Detector in OOOReportGenerator.PrintThroughChannelsHeaderWithChecks()");
			}
			switch (CurrentCHReport.Parameter)
			{
				case ParameterValues.V:
					Val2 = "виброскорости"; Val3 = "мм/с"; break;
				case ParameterValues.A:
					Val2 = "виброускорения"; Val3 = "м/с²"; break;
				case ParameterValues.S:
					Val2 = "виброперемещения"; Val3 = "мкм"; break;
				default:
					throw new Exception("Unknown CurrentReport.Parameters.Parameter in OOOReportGenerator.PrintThroughChannelsHeaderWithChecks()");
			}
			int[] widths = new int[] { 6, 5, 5, 8, 8 };
			SpreadsheetWorksLink.JustPrintTableRow(1, y - 2 + 9, standHeaderRow, widths, 2);
			SpreadsheetWorksLink.JustPrintTableRow(1, y - 2 + 11, standValuesRow, widths, 2);


			// The header occupies 12 rows plus the additional-field offset.
			SetCursorRightInContentZone(CursorList, CursorRowAtList + 12 + offsetMulK, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Relative-error table at the base frequency: up to 7 amplitude points, three rows per
		/// channel (set, measured, delta), then a limits row. The point layout and tolerances are
		/// taken from channel 0.
		/// </summary>
		private void PrintThroughChannelsContent1WithChecks()
		{
			// At most 7 columns are printed. Channel 0's point count sets the width, so every
			// other channel must have at least that many points.
			int resCount = CurrentCHReport.Ampls[0].Count > 7 ? 7 : CurrentCHReport.Ampls[0].Count;
			if (resCount == 0)
			{
				return;
			}

			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);
			double baseFrequency = CurrentCHReport.BaseX[0].Frequency;

			//Текст, описание части протокола
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 1, "Определение основной относительной погрешности каналов измерения");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 2, Val1 + " " + Val2 + " на частоте " + baseFrequency.ToString() + " Гц");
			SpreadsheetWorksLink.JustSetRangeTextStyle("B", y + 1, "AF", y + 2, false, 0, -1, true, false);

			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", y + 4, "E", y + 5, "№ канала");
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("F", y + 4, "I", y + 5, "");

			int sourceRows = 1;
			int[] widths = new int[resCount];

			for (int i = 0; i < resCount; i++)
			{
				widths[i] = 3;
			}
			int valuesWidth = resCount * 3;
			// Each value column is 3 cells wide and starts at index 9, so the units column follows
			// them. With 7 points it starts at 9 + 21 = 30 and spans 30 to 32.
			int unitsCol = 9 + valuesWidth;
			List<ForRedPaint> forRedPaint = new List<ForRedPaint>();
			string[] rowValues = new string[resCount];
			string[] numberFormats = new string[resCount];

			// Index-based calls keep the same minus-one row offset as every other index-based call
			// in this file.
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(9, y + 4 - 1, unitsCol - 1, y + 5 - 1, "Контрольные значения " + Val2 + ", " + Val3);
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(unitsCol, y + 4 - 1, unitsCol + 2, y + 5 - 1, "");

			int x = y + 6;
			for (int i = 0; i < ChannelsCount; i++)
			{
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", x, "E", x + 2, AsTypedText(CurrentCHReport.Setts[i].SensorNumber));
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("F", x, "I", x, "Уст. знач.");
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("F", x + 1, "I", x + 1, "Изм. знач.");
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("F", x + 2, "I", x + 2, "δ");

				//Заданные значения
				for (int j = 0; j < resCount; j++)
				{
					// Zero-level points print 0 as the set value instead of Fixed.
					if (CurrentCHReport.Ampls[i][j].Amplitude < 0.01)
					{
						rowValues[j] = "0";
						numberFormats[j] = "0,00";
					}
					else
					{
						rowValues[j] = CurrentCHReport.Ampls[i][j].Fixed.ToString();
						numberFormats[j] = "0,00";
					}
				}
				SpreadsheetWorksLink.JustPrintTableRowWithNumberFormats(9, x - 1, rowValues, widths, sourceRows, numberFormats);

				//Измеренные значения
				forRedPaint = new List<ForRedPaint>();
				for (int j = 0; j < resCount; j++)
				{
					rowValues[j] = CurrentCHReport.Ampls[i][j].ForReport.ToString();
					numberFormats[j] = "0,00";
					// A zero-level point fails when the absolute reading exceeds its absolute
					// tolerance. It is painted red and the channel is flagged in PassedGFCs, which
					// the results table treats as a failure.
					if (CurrentCHReport.Ampls[i][j].Amplitude < 0.01 && Math.Abs(CurrentCHReport.Ampls[i][j].ForReport) > CurrentCHReport.Ampls[i][j].Tolerance)
					{
						forRedPaint.Add(new ForRedPaint(j, 0));
						CurrentCHReport.PassedGFCs[i] = 1;
					}
				}
				// This red map has a single row, because the marks above are added with row 0.
				SpreadsheetWorksLink.JustPrintTableRowWithNumberFormatsAndRedPaint(9, x + 1 - 1, rowValues, widths, sourceRows, numberFormats, ForRedPaint.ListOfXY_to2dBoolArray(forRedPaint, 1, resCount)[0]);

				//Относительная погрешность
				forRedPaint = new List<ForRedPaint>();
				for (int j = 0; j < resCount; j++)
				{
					if (CurrentCHReport.Ampls[i][j].Amplitude < 0.01)
					{
						rowValues[j] = "'-";
						numberFormats[j] = "0,0";
					}
					else
					{
						// Relative error in percent. For example, Fixed 10 and reading 10.3 give
						// 3, which fails a Tolerance of 2.
						double delta = (CurrentCHReport.Ampls[i][j].ForReport - CurrentCHReport.Ampls[i][j].Fixed) * 100 / CurrentCHReport.Ampls[i][j].Fixed;
						rowValues[j] = delta.ToString();
						numberFormats[j] = "0,0";
						if (Math.Abs(delta) > CurrentCHReport.Ampls[i][j].Tolerance)
						{
							forRedPaint.Add(new ForRedPaint(j, i));
							CurrentCHReport.PassedGFCs[i] = 1;
						}
					}
				}
				// This red map is sized for every channel and indexed by channel, matching the (j,
				// i) marks added above.
				SpreadsheetWorksLink.JustPrintTableRowWithNumberFormatsAndRedPaint(9, x + 2 - 1, rowValues, widths, sourceRows, numberFormats, ForRedPaint.ListOfXY_to2dBoolArray(forRedPaint, CurrentCHReport.Ampls.Length, resCount)[i]);

				//Единицы измерения
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(unitsCol, x - 1, unitsCol + 2, x + 1 - 1, Val3);
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(unitsCol, x + 2 - 1, unitsCol + 2, x + 2 - 1, "%");
				x += 3;
			}
			y = x; sourceRows = 3;
			// The limits row spans three rows, which is why sourceRows is set to 3.
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", y, "I", y + 2, "Максимальное допустимое отклонение");
			rowValues = new string[resCount]; numberFormats = new string[resCount];
			for (int i = 0; i < resCount; i++)
			{
				// Zero-level points show an absolute limit with the unit; other points show
				// ±percent.
				if (CurrentCHReport.Ampls[0][i].Amplitude < 0.01)
				{
					rowValues[i] = CurrentCHReport.Ampls[0][i].Tolerance.ToString() + " " + Val3;
					numberFormats[i] = "0,00";
				}
				else
				{
					rowValues[i] = "±" + CurrentCHReport.Ampls[0][i].Tolerance.ToString() + "%";
					numberFormats[i] = "0,0";
				}
			}
			SpreadsheetWorksLink.JustPrintTableRowWithNumberFormats(9, y - 1, rowValues, widths, sourceRows, numberFormats);
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(unitsCol, y - 1, unitsCol + 2, y + 2 - 1, "");
		}

		/// <summary>
		/// Frequency-response table: up to 10 frequency columns, 2 cells each, starting at index
		/// 13. It shows rows for frequency, amplitude and multiplier, two rows per channel, then
		/// the minus and plus limits.
		/// </summary>
		private void PrintThroughChannelsContent2WithChecks()
		{
			// Caps the table at 10 columns. Channel 0's point count sets the width and supplies
			// the frequencies, amplitudes and limits for all channels.
			int resCount = CurrentCHReport.GFCs[0].Count > 10 ? 10 : CurrentCHReport.GFCs[0].Count;
			if (resCount == 0)
			{
				return;
			}

			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 1, "Определение неравномерности АЧХ каналов измерения");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y + 2, Val1 + " " + Val2);
			SpreadsheetWorksLink.JustSetRangeTextStyle("B", y + 1, "AF", y + 2, false, 0, -1, true, false);
			y += 1;

			// The smaller default font stays in effect until the reset at the end. The early
			// return above happens before this change.
			SpreadsheetWorksLink.SetDefaultFontHeight(8);

			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", y + 3, "G", y + 4, "№ канала");
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("H", y + 3, "M", y + 4, "");

			// The "Контрольные частоты" cell spans every value column. With 10 points that is
			// indices 13 to 32.
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText(13, y + 3 - 1, 13 - 1 + resCount * 2, y + 3 - 1, "Контрольные частоты, Гц");

			int sourceRows = 1;
			int[] widths = new int[resCount];

			for (int i = 0; i < resCount; i++)
			{
				widths[i] = 2;
			}
			string[] rowValues = new string[resCount];
			string[] numberFormats = new string[resCount];

			for (int i = 0; i < resCount; i++)
			{
				rowValues[i] = CurrentCHReport.GFCs[0][i].Frequency.ToString();
				numberFormats[i] = "0";
			}

			SpreadsheetWorksLink.JustPrintTableRowWithNumberFormats(13,
				y + 4 - 1,
				rowValues,		// значение
				widths,
				sourceRows, // высота ячейки
				numberFormats
				);


			double baseAmpl = CurrentCHReport.BaseX[0].Amplitude;
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", y + 5, "M", y + 5, "Амплитуда, " + Val3);

			rowValues = new string[resCount]; numberFormats = new string[resCount];
			for (int i = 0; i < resCount; i++)
			{
				rowValues[i] = CurrentCHReport.GFCs[0][i].Amplitude.ToString();
				numberFormats[i] = "0,0";
			}

			SpreadsheetWorksLink.JustPrintTableRowWithNumberFormats(13, y + 5 - 1, rowValues, widths, sourceRows, numberFormats);

			for (int i = 0; i < resCount; i++)
			{
				// The multiplier scales each frequency point back to the base amplitude. For
				// example, base 10 and point amplitude 5 give 2. A zero point amplitude gives
				// Infinity.
				CurrentCHReport.Multiply[i] = baseAmpl / CurrentCHReport.GFCs[0][i].Amplitude;
			}
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", y + 6, "M", y + 6, "Коэффициент умножения");
			rowValues = new string[resCount]; numberFormats = new string[resCount];
			for (int i = 0; i < resCount; i++)
			{
				rowValues[i] = CurrentCHReport.Multiply[i].ToString();
				numberFormats[i] = "0,0";
			}
			SpreadsheetWorksLink.JustPrintTableRowWithNumberFormats(13, y + 6 - 1, rowValues, widths, sourceRows, numberFormats);

			int y_T0 = y + 7;
			for (int i = 0; i < ChannelsCount; i++)
			{
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", y_T0, "G", y_T0 + 1, AsTypedText(CurrentCHReport.Setts[i].SensorNumber));
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("H", y_T0, "M", y_T0, "Изм. знач.");
				SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("H", y_T0 + 1, "M", y_T0 + 1, "δ, %");
				// Each channel's reference is its own base-point reading.
				double ReferenceAmpl = CurrentCHReport.BaseX[i].ForReport;

				rowValues = new string[resCount]; numberFormats = new string[resCount];
				for (int j = 0; j < resCount; j++)
				{
					rowValues[j] = CurrentCHReport.GFCs[i][j].ForReport.ToString();
					numberFormats[j] = "0,0";
				}
				SpreadsheetWorksLink.JustPrintTableRowWithNumberFormats(13, y_T0 - 1, rowValues, widths, sourceRows, numberFormats);

				rowValues = new string[resCount]; numberFormats = new string[resCount];
				var forredpaint_list = new List<ForRedPaint>();
				for (int j = 0; j < resCount; j++)
				{
					// Deviation in percent of the scaled reading from the reference. For example,
					// reading 5.1, multiplier 2 and reference 10 give 2.
					double delta = 100 * ((CurrentCHReport.GFCs[i][j].ForReport * CurrentCHReport.Multiply[j]) - ReferenceAmpl) / ReferenceAmpl;
					if (double.IsNaN(delta) || double.IsInfinity(delta) || ReferenceAmpl == 0)
					{
						rowValues[j] = "'-";
					}
					else
					{
						rowValues[j] = delta.ToString();
					}
					numberFormats[j] = "0,0";

					// A cell passes only when the deviation is strictly between MinusNonLine and
					// PlusNonLine, so a limit value itself fails. NaN fails both comparisons, so
					// it is painted red and the channel is flagged in PassedAmpls.
					if (!(100 * ((CurrentCHReport.GFCs[i][j].ForReport * CurrentCHReport.Multiply[j]) - ReferenceAmpl) / ReferenceAmpl > CurrentCHReport.GFCs[0][j].MinusNonLine && 100 * ((CurrentCHReport.GFCs[i][j].ForReport * CurrentCHReport.Multiply[j]) - ReferenceAmpl) / ReferenceAmpl < CurrentCHReport.GFCs[0][j].PlusNonLine))
					{
						forredpaint_list.Add(new ForRedPaint(j, i));
						CurrentCHReport.PassedAmpls[i] = 1;
					}
				}
				SpreadsheetWorksLink.JustPrintTableRowWithNumberFormatsAndRedPaint(13, y_T0 + 1 - 1, rowValues, widths, sourceRows, numberFormats, ForRedPaint.ListOfXY_to2dBoolArray(forredpaint_list, CurrentCHReport.GFCs.Length, resCount)[i]);
				y_T0 += 2;
			}

			y = y_T0;
			SpreadsheetWorksLink.JustMergeIntervalAsTableCellAndSetText("B", y, "M", y + 1, "Максимальное допустимое отклонение, %");
			string[] plusOrMinus = new string[resCount];
			for (int i = 0; i < resCount; i++)
			{
				// Positive limits get a leading "+", with an apostrophe so the cell keeps it as
				// text. Negative limits show their own minus sign, and zero shows no sign.
				if (CurrentCHReport.GFCs[0][i].MinusNonLine > 0)
				{
					plusOrMinus[i] = "'+";
				}
				else
				{
					plusOrMinus[i] = "";
				}
			}
			rowValues = new string[resCount];
			for (int i = 0; i < resCount; i++)
			{
				rowValues[i] = plusOrMinus[i] + CurrentCHReport.GFCs[0][i].MinusNonLine.ToString();
			}
			SpreadsheetWorksLink.JustPrintTableRow(13, y - 1, rowValues, widths, sourceRows);

			for (int i = 0; i < resCount; i++)
			{
				if (CurrentCHReport.GFCs[0][i].PlusNonLine > 0)
				{
					plusOrMinus[i] = "'+";
				}
				else
				{
					plusOrMinus[i] = "";
				}
			}
			rowValues = new string[resCount];
			for (int i = 0; i < resCount; i++)
			{
				rowValues[i] = plusOrMinus[i] + CurrentCHReport.GFCs[0][i].PlusNonLine.ToString();
			}
			SpreadsheetWorksLink.JustPrintTableRow(13, y + 1 - 1, rowValues, widths, sourceRows);


			SpreadsheetWorksLink.SetDefaultFontHeight(10);
			// The cursor resumes two rows below the minus-limit row, just past the plus-limit row.
			RowNumberToListNumberAndRowNumber(y + 2, out int rList, out int rRow);
			SetCursorRightInContentZone(rList, rRow, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Two-column summary of channel verdicts, built from the flags set by both tables, so it
		/// must run after them.
		/// </summary>
		private void PrintThroughChannelsResultsWithChecks()
		{
			// Rows reserved = 4 + 2 per pair of channels (rounded up) + 1 + 3. For example, 5
			// channels give 4 + 6 + 1 + 3 = 14.
			int heightNeeded = 4 + ((ChannelsCount / 2 + ChannelsCount % 2) * 2) + 1 + 3;
			IncrCursorIfItsNotFits(heightNeeded);
			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row) + 1;

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("B", y, "Результаты проведенной поверки на соответствие метрологических характеристикам");
			SpreadsheetWorksLink.JustSetRangeTextStyle("B", y, "AG", y, false, 0, -1, true, false);

			// A channel passes only if neither the amplitude table nor the frequency table flagged
			// it.
			bool[] passedMapping = new bool[ChannelsCount];
			for (int i = 0; i < ChannelsCount; i++)
			{
				passedMapping[i] = CurrentCHReport.PassedAmpls[i] == 0 && CurrentCHReport.PassedGFCs[i] == 0;
			}

			int sourceRows = 2;
			int colWidth = 8;
			int[] widths = new int[4] { colWidth, colWidth, colWidth, colWidth };
			string[] rowValues = new string[4] { "№ канала", "Соответствие", "№ канала", "Соответствие" };



			// Each table row holds two channels. For example, 5 channels need Math.Ceiling(2.5) =
			// 3 rows.
			int tableRowsCount = (int)Math.Ceiling(ChannelsCount / 2f);

			SpreadsheetWorksLink.JustPrintTableRow(1, y + 2 - 1, rowValues, widths, sourceRows);



			y += 4;
			rowValues = new string[4] { "", "", "", "" };
			// Empty bordered rows are drawn first, and the values are written into them
			// afterwards.
			for (int i = 0; i < tableRowsCount; i++)
			{
				SpreadsheetWorksLink.JustPrintTableRow(1, y - 1 + i * sourceRows, rowValues, widths, sourceRows);
			}

			for (int i = 0; i < ChannelsCount; i++)
			{
				// Even-indexed channels go in the left half, odd ones in the right half of the
				// same row pair. For example, channel 3 is on the right at y+2.
				int yy = y + ((i / 2) * 2);
				if (i % 2 == 0)
				{
					SpreadsheetWorksLink.JustSetCellStringValue("B", yy, AsTypedText(CurrentCHReport.Setts[i].SensorNumber));
					SpreadsheetWorksLink.JustSetCellStringValue("J", yy, passedMapping[i] ? "Соответствует" : "Не соответствует");

					// A failed channel gets a different fill and text style over its half of the
					// row pair, two rows high.
					if (!passedMapping[i])
					{
						SpreadsheetWorksLink.JustSetRangeCellsStyle("B", yy, "Q", yy + 1, null, false, false, false, false, false, false, false, false, false, true, 0xff0000);
						SpreadsheetWorksLink.JustSetRangeTextStyle("B", yy, "Q", yy + 1, true, 0xffffff, -1, false, false, null, false);
					}
				}
				else
				{
					SpreadsheetWorksLink.JustSetCellStringValue("R", yy, AsTypedText(CurrentCHReport.Setts[i].SensorNumber));
					SpreadsheetWorksLink.JustSetCellStringValue("Z", yy, passedMapping[i] ? "Соответствует" : "Не соответствует");

					if (!passedMapping[i])
					{
						SpreadsheetWorksLink.JustSetRangeCellsStyle("R", yy, "AG", yy + 1, null, false, false, false, false, false, false, false, false, false, true, 0xff0000);
						SpreadsheetWorksLink.JustSetRangeTextStyle("R", yy, "AG", yy + 1, true, 0xffffff, -1, false, false, null, false);
					}
				}
			}
			// The cursor resumes at y + (ChannelsCount / 2) × 2 + 2. For example, 5 channels give
			// y + 6.
			RowNumberToListNumberAndRowNumber(y + (ChannelsCount / 2) * 2 + 2, out int rList, out int rRow);
			SetCursorRightInContentZone(rList, rRow, -1);
			SetCursorRightInContentZoneWithoutStartIncr(CursorList, CursorRowAtList + 1, -1);
		}

		/// <summary>
		/// Same signature block as the standard protocol, fixed to ContentLastRow - 1, with the
		/// verification label and without the debug string.
		/// </summary>
		private void PrintThroughChannelsPoveritelWithChecks()
		{
			CursorRowAtList = ContentLastRow - 1;

			RowNumberFromListNumberAndRowNumber(CursorList, CursorRowAtList, out int row);
			int y = RowNumberToRowAdress(row);

			SpreadsheetWorksLink.JustSetCellTextOnVCenter("C", y, "Поверитель:");
			SpreadsheetWorksLink.JustSetRangeTextStyle("C", y, "C", y, false, 0, -1, true, false);
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("I", y, "R", y, "");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("S", y, "/");
			SpreadsheetWorksLink.JustSetRangeTextStyle("S", y, "S", y, false, 0, -1, false, false, null, false, CellHoriJustify.CENTER, CellVertJustify.CENTER);
			SpreadsheetWorksLink.JustMergeSetTextAtCenterWithUnderline("T", y, "AC", y, ProtocolSettings.Name);
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("L", y + 1, "(подпись)");
			SpreadsheetWorksLink.JustSetCellTextOnVCenter("W", y + 1, "(расшифровка)");
			SpreadsheetWorksLink.JustSetRangeTextStyle("L", y + 1, "W", y + 1, false, 0, 8, false, false, null, false);
		}
	}
}
