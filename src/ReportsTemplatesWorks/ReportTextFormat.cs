/*
 * Converts between Measure records and the semicolon-separated lines of report and template files,
 * and parses a report's first line for a name and two version values. Numbers are written with the
 * invariant culture, so the decimal separator is a dot; on read, commas are turned into dots so
 * either separator parses. It also converts delays between an integer millisecond string and
 * seconds in a double. DetermineReportGenerator_IsARM decides whether a line was written by the
 * ARM generator by counting the decimal places in three of its fields.
 */
using System;
using System.Globalization;

namespace ReportsTemplatesWorks
{
    public static class ReportTextFormat
    {
        /// <summary>
        /// Each prefix must start its header field exactly; it is stripped before the version is
        /// used.
        /// </summary>
        private const string ArmVerPrefixString = "ARM_v";
        private const string StandVerPrefixString = "Stand_v";

        public static string GetLineFromMeasure_ForReport(Measure measure, bool isNeedTemplateToWriteOnStand)
        {
            // Nine fields written with fixed decimal places: frequency one, amplitude two, both
            // non-lines and tolerance four, measured seven, and Fixed in default format. For
            // example, Frequency 10 and Amplitude 1.5 start the line "10.0;1.50;".
            string[] lineToSaveReport = new string[9];
            lineToSaveReport[0] = measure.Frequency.ToString("0.0", CultureInfo.InvariantCulture).Replace(',', '.');
            lineToSaveReport[1] = measure.Amplitude.ToString("0.00", CultureInfo.InvariantCulture).Replace(',', '.');
            lineToSaveReport[2] = measure.MinusNonLine.ToString("0.0000", CultureInfo.InvariantCulture).Replace(',', '.');
            lineToSaveReport[3] = measure.PlusNonLine.ToString("0.0000", CultureInfo.InvariantCulture).Replace(',', '.');
            lineToSaveReport[4] = measure.Tolerance.ToString("0.0000", CultureInfo.InvariantCulture).Replace(',', '.');
            // Fields 5 and 8 are always "0.0", so a line read back with
            // GetMeasureFromLine_ForReport gets ForReport 0.
            lineToSaveReport[5] = "0.0";
            lineToSaveReport[6] = measure.Fixed.ToString(CultureInfo.InvariantCulture).Replace(',', '.');
            lineToSaveReport[7] = measure.Measured.ToString("0.0000000", CultureInfo.InvariantCulture).Replace(',', '.');
            lineToSaveReport[8] = "0.0";
            return string.Join(";", lineToSaveReport);
        }

        /// <summary>
        /// Reads the first five fields. Delay is read only when the line has more than nine fields,
        /// from index 9; otherwise it is left as Measure initializes it. A line with fewer than
        /// five fields throws IndexOutOfRangeException.
        /// </summary>
        public static Measure GetMeasureFromLine_ForTemplate(string[] splittedLine)
        {
            Measure c = new();
            c.Frequency = double.Parse(splittedLine[0].Replace(',', '.'), CultureInfo.InvariantCulture);
            c.Amplitude = double.Parse(splittedLine[1].Replace(',', '.'), CultureInfo.InvariantCulture);
            c.MinusNonLine = double.Parse(splittedLine[2].Replace(',', '.'), CultureInfo.InvariantCulture);
            c.PlusNonLine = double.Parse(splittedLine[3].Replace(',', '.'), CultureInfo.InvariantCulture);
            c.Tolerance = double.Parse(splittedLine[4].Replace(',', '.'), CultureInfo.InvariantCulture);
            if (splittedLine.Length > 9)
            {
                c.Delay = double.Parse(splittedLine[9].Replace(',', '.'), CultureInfo.InvariantCulture); //задержка в миллисекундах
            }

            return c;
        }

        /// <summary>
        /// Reads fields 0 to 7; field 8 and any later fields are ignored, and Delay is not read.
        /// </summary>
        public static Measure GetMeasureFromLine_ForReport(string[] splittedLine)
        {
            Measure c = new()
            {
                Frequency = double.Parse(splittedLine[0].Replace(',', '.'), CultureInfo.InvariantCulture),
                Amplitude = double.Parse(splittedLine[1].Replace(',', '.'), CultureInfo.InvariantCulture),
                MinusNonLine = double.Parse(splittedLine[2].Replace(',', '.'), CultureInfo.InvariantCulture),
                PlusNonLine = double.Parse(splittedLine[3].Replace(',', '.'), CultureInfo.InvariantCulture),
                Tolerance = double.Parse(splittedLine[4].Replace(',', '.'), CultureInfo.InvariantCulture),
                ForReport = double.Parse(splittedLine[5].Replace(',', '.'), CultureInfo.InvariantCulture),
                Fixed = double.Parse(splittedLine[6].Replace(',', '.'), CultureInfo.InvariantCulture),
                Measured = double.Parse(splittedLine[7].Replace(',', '.'), CultureInfo.InvariantCulture),
            };
            return c;
        }


        /// <summary>
        /// The name is field 1, read outside the try block, so a line without a ';' throws to the
        /// caller. With more than three fields, the last two give the versions:
        /// "a;Name;b;ARM_v1.2;Stand_v7" yields "1.2" and 7. With three or fewer fields the result
        /// is null and 0. A missing prefix or a non-integer firmware gives "-" and 0, which lets
        /// callers tell absent versions from malformed ones.
        /// </summary>
        public static void ParseReportFirstLine(string reportFirstLine, out string name, out string measureFileGeneratorVersion, out int standFirmwareVersion)
        {
            string[] splittedFirstLine = reportFirstLine.Split(';');
            name = splittedFirstLine[1];
            try
            {
                if (splittedFirstLine.Length > 3)//содержит название отчета, дату отчета и, возможно, версии прошивки
                {
                    // Indices from the end, so extra fields in the middle do not shift the version
                    // fields.
                    string verARMs = splittedFirstLine[^2];
                    string verStands = splittedFirstLine[^1];
                    if (verARMs.IndexOf(ArmVerPrefixString) == 0)
                    {
                        // Strips the prefix, so "Stand_v7" becomes "7".
                        verARMs = verARMs.Substring(ArmVerPrefixString.Length, verARMs.Length - ArmVerPrefixString.Length);
                    }
                    else throw new Exception();

                    if (verStands.IndexOf(StandVerPrefixString) == 0)
                    {
                        verStands = verStands.Substring(StandVerPrefixString.Length, verStands.Length - StandVerPrefixString.Length);
                    }
                    else throw new Exception();

                    measureFileGeneratorVersion = verARMs;
                    standFirmwareVersion = Convert.ToInt32(verStands);
                }
                else
                {
                    measureFileGeneratorVersion = null;
                    standFirmwareVersion = 0;
                }
            }
            catch
            {
                measureFileGeneratorVersion = "-";
                standFirmwareVersion = 0;
            }
        }

        public static bool DetermineReportGenerator_IsARM(string[] reportAmplOrGFCXExplodedLine)
        {
            // True only when fields 2, 3 and 4 each have exactly four digits after the separator,
            // matching the "0.0000" format GetLineFromMeasure_ForReport uses for those fields.
            // "0.1000" counts 4, but "0.1" counts 1 and gives false.
            return
                    (ReportTextFormat.GetSignsAfterPointCountIn(reportAmplOrGFCXExplodedLine[2]) == 4) &&
                    (ReportTextFormat.GetSignsAfterPointCountIn(reportAmplOrGFCXExplodedLine[3]) == 4) &&
                    (ReportTextFormat.GetSignsAfterPointCountIn(reportAmplOrGFCXExplodedLine[4]) == 4);
        }


        public static double GetDelay_FromDelayStringValue(string delayStringValue)
        {
            // The string is whole milliseconds, so "250" gives 0.25. Text that is not an integer,
            // such as "2,5", gives the template default, while a null string converts to 0 and
            // gives 0.
            try { return Convert.ToInt32(delayStringValue, CultureInfo.InvariantCulture) / 1000.0; } //задержка в секундах
            catch { return Template.DefaultDelayValue; } //задержка в секундах
        }


        public static string GetDelayStringValue_FromDelay(double delay)
        {
            // The inverse conversion: seconds times 1000, rounded to a whole number, so 0.2504
            // becomes "250".
            return Math.Round(delay * 1000).ToString(CultureInfo.InvariantCulture).Replace('.', ',');
        }


        public static int GetSignsAfterPointCountIn(string str)
        {
            // Counts characters after the last dot, or, if there is no dot, after the last comma.
            // The dot takes precedence, so "1,234.5" gives 1 and "12" gives 0.
            int dotIndex = str.LastIndexOf('.');
            if (dotIndex != -1)
                return str.Length - dotIndex - 1;
            int commaIndex = str.LastIndexOf(',');
            if (commaIndex != -1)
                return str.Length - commaIndex - 1;
            return 0;
        }
    }
}
