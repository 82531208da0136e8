/*
 * Builds a one-line version string for a protocol from a workstation ("АРМ") version, a stand
 * firmware version and a report generator version, where the generator version gets an "o" or "e"
 * suffix depending on the OpenOffice flag. The constructor stores all inputs, and GetString
 * branches on the workstation flag and on whether a measuring version is present. Two private
 * helpers format the firmware and generator parts.
 */
namespace SELDARIX
{
    public class ProtocolDebugString
    {
        private bool IsFileGeneratorIsARM { get; set; }
        private string? MeasuringArmString { get; set; }
        private string? GenArmString { get; set; }
        private int StandFirmwareVersion { get; set; }
        private bool IsGeneratorOpenOffice { get; set; }

        public ProtocolDebugString(bool isFileGeneratorIsARM, string? measuringArmString, int standFirmwareVersion, string? genArmString, bool isGeneratorOpenOffice)
        {
            this.IsFileGeneratorIsARM = isFileGeneratorIsARM;
            this.MeasuringArmString = measuringArmString;
            this.StandFirmwareVersion = standFirmwareVersion;
            this.GenArmString = genArmString;
            this.IsGeneratorOpenOffice = isGeneratorOpenOffice;
        }

        public string GetString()
        {
            string s = string.Empty;

            // Without the workstation flag, only the firmware name and the generator part appear,
            // giving e.g. "ZALLARO-VV; Генератор протокола v1.2e.".
            if (IsFileGeneratorIsARM)
            {
                s += "АРМ";
                if (MeasuringArmString != null)
                {
                    // When both versions are equal the generator suffix is attached here and the
                    // separate generator part is dropped below, giving e.g. "АРМ v2.0o; ZALLARO-VV
                    // v3.14.".
                    if (MeasuringArmString != GenArmString)
                        s += " v" + MeasuringArmString + "; ";
                    else
                        s += " v" + MeasuringArmString + (IsGeneratorOpenOffice ? "o" : "e") + "; ";
                    s += StandFirmwareVersionToString(StandFirmwareVersion);
                    if (MeasuringArmString != GenArmString)
                        s += GetReportGeneratorString(GenArmString, IsGeneratorOpenOffice);
                    else
                        s += ".";
                }
                else
                {
                    // With no measuring version, the firmware number is not used and the result is
                    // "АРМ; ZALLARO-VV; Генератор протокола v…".
                    s += "; ";
                    s += "ZALLARO-VV";
                    s += GetReportGeneratorString(GenArmString, IsGeneratorOpenOffice);
                }
            }
            else
            {
                s += "ZALLARO-VV";
                s ??= "";
                s += GetReportGeneratorString(GenArmString, IsGeneratorOpenOffice);

            }
            return s;	// end of function GetString()

        }
        /// <summary>
        /// Splits the number into thousands and remainder with no zero padding, so 2014 gives
        /// "ZALLARO-VV v2.14" and 2005 gives "v2.5". Zero gives the bare name with no version.
        /// </summary>
        string StandFirmwareVersionToString(int standFirmwareVersion)
        {
            if (standFirmwareVersion != 0)
                return "ZALLARO-VV " + "v" + (standFirmwareVersion / 1000).ToString() + "." + (standFirmwareVersion % 1000).ToString();
            else
                return "ZALLARO-VV";
        }
        /// <summary>
        /// A null version concatenates as empty, producing "v" followed directly by the suffix,
        /// e.g. "; Генератор протокола vo.".
        /// </summary>
        string GetReportGeneratorString(string? genArmString, bool isGeneratorOpenOffice)
        {
            return "; Генератор протокола " + "v" + genArmString + (isGeneratorOpenOffice ? "o" : "e") + ".";
        }
    }
}
