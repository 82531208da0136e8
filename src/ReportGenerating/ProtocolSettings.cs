/*
 * Builds the page-layout and report-text settings for a protocol sheet. GetFrom first copies the
 * text fields from the caller's report settings. It then picks margins and graph placement by
 * whether the OpenOffice generator is used, and the cell grid, content rows and default font by
 * whether the special protocol is used. The two choices are independent except for
 * DefaultColWidth, which depends on both. ReportGeneratorBase.InitBase later copies the layout
 * values into the generator's own properties.
 */
using System.Collections.Generic;
using System.Text;

namespace ReportGenerating
{
	public class ProtocolSettings
	{
		/// <summary>
		/// Standard cell width: in the OpenOffice layout it is both GraphsLeft and the unit for
		/// GraphsWidth, and it is the standard protocol's cell width.
		/// </summary>
		public const int StandardProtocolCellWidthMmMul100 = 500;
		public const int StandardProtocolCellHeightMmMul100 = 450;

		public string Temperature { get; set; }
		public string Pressure { get; set; }
		public string Humidity { get; set; }
		public string Name { get; set; }
		public bool Calibration { get; set; }
		public string RegistryNumber { get; set; }
		public string VerificationDocument { get; set; }
		public double TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL { get; set; }
		public string DocumentHeaderString { get; set; }
		public string DocumentHeaderImageFilepath { get; set; }
		public string ProtocolNumber { get; set; }
		public string DebugString { get; set; }
		/// <summary>
		/// GetFrom never leaves this null: a missing source list becomes an empty list. An object
		/// made with the constructor alone keeps it null.
		/// </summary>
		public List<TorvaDor.SerializableKeyValuePair<string,string>> AdditionalFields {get;set;}
		public bool NextPoverkaDateDayInDay { get; set; }


		/// <summary>
		/// The layout values below are set only inside GetFrom; an object made with the constructor
		/// alone keeps them at zero, false or null.
		/// </summary>
		public bool EnableImagePosCorrection { get; private set; }

		public int MarginLeftRight { get; private set; }
		public int MarginTopBottom { get; private set; }

		public int GraphsLeft { get; private set; }
		public int GraphsWidth { get; private set; }
		public int GraphsHeight { get; private set; }


		public int PrintScale { get; private set; }
		public int CellsCountForStdListHeight { get; private set; }
		public int CellsCountForStdListWidth { get; private set; }
		public int CellsStdHeightInMmMul100 { get; private set; }
		public int CellsStdWidthInMmMul100 { get; private set; }
		public double CellsStdWidthInPoints_ForExcel { get; private set; }
		public double DefaultRowHeight { get; private set; }
		public double DefaultColWidth { get; private set; }


		/// <summary>
		/// Per-row amount that GetRowOffsetInMmMul100 multiplies by the absolute row index, rounds
		/// once and subtracts from the plain offset.
		/// </summary>
		public double CellsRealSizeAndCalcSizeDifferAtCell { get; private set; }

		public int ContentStartRow { get; private set; }
		public int ContentLastRow { get; private set; }

		public string DefaultFontName { get; private set; }
		public float DefaultFontHeight { get; private set; }
		
		public ProtocolSettings()
		{
			Temperature = Pressure = Humidity = Name = DocumentHeaderImageFilepath = DocumentHeaderString = DebugString = null;
			Calibration = false;
			// GetFrom always overwrites this starting value with the caller's argument.
			TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL = -100500;
		}

		/// <summary>
		/// Only reads globeReportSettings, so that argument must be non-null. A null debugString
		/// yields an empty DebugString rather than null.
		/// </summary>
		public static ProtocolSettings GetFrom(TorvaDor.Globe.reportSettings globeReportSettings, double tmp_var_for_420_current_at_zero_ampl, SELDARIX.ProtocolDebugString debugString, bool isUsingOpenOfficeGenerator, bool isUsingSpecialProtocol = false)
		{
			var ps = new ProtocolSettings();
			ps.Temperature = globeReportSettings.Temperature;
			ps.Pressure = globeReportSettings.Pressure;
			ps.Humidity = globeReportSettings.Humidity;
			ps.Name = globeReportSettings.Name;
			ps.Calibration = globeReportSettings.Calibration;
			ps.RegistryNumber = globeReportSettings.RegistryNumber;
			ps.VerificationDocument = globeReportSettings.VerificationDocument;
			ps.TMP_VAR_FOR_420_CURRENT_AT_ZERO_AMPL = tmp_var_for_420_current_at_zero_ampl;
			ps.DocumentHeaderString = globeReportSettings.DocumentHeaderString;
			ps.DocumentHeaderImageFilepath = globeReportSettings.DocumentHeaderImageFilepath;
			ps.ProtocolNumber = globeReportSettings.ProtocolNumber;
			if (debugString != null)
			{
				ps.DebugString = debugString.GetString();
			}
			else
			{
				ps.DebugString = "";
			}
			if (globeReportSettings.AdditionalFields != null)
			{
				ps.AdditionalFields = globeReportSettings.AdditionalFields;
			}
			else
			{
				ps.AdditionalFields = new List<TorvaDor.SerializableKeyValuePair<string,string>>();
			}
			ps.NextPoverkaDateDayInDay = globeReportSettings.NextPoverkaDateDayInDay;
			

			if (isUsingOpenOfficeGenerator)
			{
				ps.EnableImagePosCorrection = true;
				// OpenOffice margins come to 1800 at the sides and 650 at top and bottom. The
				// graph box starts one standard cell in and is 16000 wide (32 cells) and 5875
				// high; the other branch keeps the side margin but uses 1000 at top and bottom and
				// fixed graph values.
				ps.MarginLeftRight = 500 * 4 - 200;
				ps.MarginTopBottom = 500 + 150;
				ps.GraphsLeft = ProtocolSettings.StandardProtocolCellWidthMmMul100;
				ps.GraphsWidth = ProtocolSettings.StandardProtocolCellWidthMmMul100 * 32;
				ps.GraphsHeight = 500 * 11 + 375;
			}
			else {
				ps.EnableImagePosCorrection = true;
				ps.MarginLeftRight = 500 * 4 - 200;
				ps.MarginTopBottom = 500 * 2;
				ps.GraphsLeft = 480;
				ps.GraphsWidth = 15260;
				ps.GraphsHeight = 5866;
			}


			// Special protocol: 7 columns by 73 rows per list, content on every row 0 to 72, print
			// scale 70. Standard protocol: 34 columns by 63 rows, content on rows 9 to 61.
			if (isUsingSpecialProtocol == true)
			{
				ps.PrintScale = 70;
				ps.CellsCountForStdListHeight = 73;
				ps.CellsCountForStdListWidth = 7;
				ps.CellsStdHeightInMmMul100 = 556;
				ps.CellsStdWidthInMmMul100 = 3500;
				ps.CellsStdWidthInPoints_ForExcel = 17.14;
				ps.ContentStartRow = 0;
				ps.ContentLastRow = ps.CellsCountForStdListHeight - 1;
				ps.DefaultFontName = "Times New Roman";
				ps.DefaultFontHeight = 12;
			}
			else
			{
				ps.PrintScale = 100;
				ps.CellsCountForStdListHeight = 63;
				ps.CellsCountForStdListWidth = 34;
				ps.CellsStdHeightInMmMul100 = StandardProtocolCellHeightMmMul100;
				ps.CellsStdWidthInMmMul100 = StandardProtocolCellWidthMmMul100;
				ps.CellsStdWidthInPoints_ForExcel = 1.86;
				ps.ContentStartRow = 9;
				ps.ContentLastRow = ps.CellsCountForStdListHeight - 2;
				ps.DefaultFontName = "Arial Cyr";
				ps.DefaultFontHeight = 10;
			}

			// Row height reuses the cell height (450 standard, 556 special). Column width is the
			// cell width under OpenOffice; otherwise it is one of two fixed values chosen by
			// protocol kind.
			ps.DefaultRowHeight = ps.CellsStdHeightInMmMul100;
			ps.DefaultColWidth = (isUsingOpenOfficeGenerator ? ps.CellsStdWidthInMmMul100 : (isUsingSpecialProtocol ? 3307.2916666667 : 4.7625 * 100.0));
			ps.CellsRealSizeAndCalcSizeDifferAtCell = 0.21008403361344538;
			return ps;
		}
	}
}
