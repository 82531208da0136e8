/*
 * Holds a measurement plan: six measure lists (amplitude and GFC for each of the X, Y and Z axes)
 * plus a Settings header. It reads and writes the plan as semicolon-separated Windows-1251 text.
 * The file has fixed header lines, then a date block that differs between templates and reports, a
 * ";Отчет" marker, and sections each opened by a marker line. Load and save routines are shared
 * with Report through FileInterpretation, which also chooses the Measure line converters. Template
 * loading fills point delays from the header when points carry none. Template saving writes the
 * largest point delay back into the header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ReportsTemplatesWorks
{
    public class Template
    {
        public const double DefaultDelayValue = 5.0d;

        /// <summary>
        /// Section markers in the file route each measure line into one of these six lists.
        /// </summary>
        public List<Measure> ReportAmplX;
        public List<Measure> ReportAmplY;
        public List<Measure> ReportAmplZ;
        public List<Measure> ReportGFCX;
        public List<Measure> ReportGFCY;
        public List<Measure> ReportGFCZ;
        public Settings Parameters;

        public const string BasePointCoeffIndicator = "";
        /// <summary>
        /// Put into Parameters.Coefficient on load when the coefficient cell is empty; on save the
        /// cell is written empty whenever UseBasePointCoeff is set, whatever Coefficient holds.
        /// </summary>
        public const double CoeffValueWhenBasePointUsing = -100500.0d;
        /// <summary>
        /// Set from the first measure line when a report is loaded; template loading leaves it
        /// false.
        /// </summary>
        public bool IsReportGeneratorIsArm;
        private const string ArmVerPrefixString = "ARM_v";
        private const string StandVerPrefixString = "Stand_v";

        /// <summary>
        /// Parsed from the first line; written back after ArmVerPrefixString only for reports whose
        /// version is not null.
        /// </summary>
        public string MeasureFileGeneratorVersion;
        public int MeasureFileStandVersion;

        /// <summary>
        /// One converter of each kind is picked per load or save by FileInterpretation, so template
        /// and report lines share the section logic.
        /// </summary>
        protected delegate Measure GetMeasureFromLineDelegate(string[] splittedLine);
        protected delegate string GetLineFromMeasureDelegate(Measure measure, bool isNeedTemplateToWriteOnStand);

        protected enum FileInterpretation { Template, Report }

        public Template()
        {
            ReportAmplX = new List<Measure>();
            ReportAmplY = new List<Measure>();
            ReportAmplZ = new List<Measure>();
            ReportGFCX = new List<Measure>();
            ReportGFCY = new List<Measure>();
            ReportGFCZ = new List<Measure>();
            Parameters = new Settings();
            IsReportGeneratorIsArm = false;
            MeasureFileGeneratorVersion = null;
            MeasureFileStandVersion = 0;
        }

        /// <summary>
        /// Builds new lists and a new Settings, so adding or removing points in the copy leaves the
        /// source template's lists untouched.
        /// </summary>
        public Template(Template template)
        {
            ReportAmplX = GetListMeasureCopy(template.ReportAmplX);
            ReportAmplY = GetListMeasureCopy(template.ReportAmplY);
            ReportAmplZ = GetListMeasureCopy(template.ReportAmplZ);
            ReportGFCX = GetListMeasureCopy(template.ReportGFCX);
            ReportGFCY = GetListMeasureCopy(template.ReportGFCY);
            ReportGFCZ = GetListMeasureCopy(template.ReportGFCZ);
            Parameters = new Settings(template.Parameters);
            IsReportGeneratorIsArm = template.IsReportGeneratorIsArm;
            MeasureFileGeneratorVersion = template.MeasureFileGeneratorVersion;
            MeasureFileStandVersion = template.MeasureFileStandVersion;
        }

        /**************** STATIC FUNCTIONS *********************/
        /// <summary>
        /// Registers the code-page encodings, which .NET does not provide by default, when the
        /// assembly loads: every template, measurement and log file in Windows-1251 is read or
        /// written after it, whatever opens first.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterCodePages() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        /// <summary>
        /// Parsing exceptions propagate unchanged here. If every point delay is at most 0.5,
        /// including when there are no points, the header Delay is applied to all points.
        /// </summary>
        public static Template LoadFromFile(string path)
        {
            Template template = new Template();
            LoadFromFile_Routine(template, path, FileInterpretation.Template, out int _);

            if(!template.IsTemplateHasDelayForEachPoint())
            {
                template.SetDelaysOfAllPoints_FromParametersDelayValue();
            }

            return template;
        }

        /// <summary>
        /// For point delays 3, 8 and 5, the header Delay becomes the string for 8, so
        /// Parameters.Delay is overwritten as a side effect of every template save.
        /// </summary>
        public void SaveToFile(string path, bool isNeedTemplateToWriteOnStand)
        {
            SetParametersDelayValue_FromDelaysOfAllPoints(); // Перед сохранением обновить параметры задержки
            SaveToFile_Routine(path, FileInterpretation.Template, isNeedTemplateToWriteOnStand);
        }

        /// <summary>
        /// Header lines are read by position, not by label, so a missing or reordered line shifts
        /// every later value. Then comes the date block, which differs by interpretation, and
        /// finally the marker and measure lines. isNeedShowTimeError starts at 0 and gains a
        /// TimeErrorCode value for each report date that fails to parse.
        /// </summary>
        protected static void LoadFromFile_Routine(Template template, string path, FileInterpretation fileInterpretation, out int isNeedShowTimeError)
        {
            string line;
            string[] splittedLine;
            // Stays 0 until the first section marker; a measure line met while it is 0 throws.
            byte typeOfValue = 0;


            isNeedShowTimeError = 0;
            Measure measure;
            bool isReportGenFlagNeedToBeDetermined = (fileInterpretation == FileInterpretation.Report);
            GetMeasureFromLineDelegate getMeasureFromLineMethod;

            using (StreamReader file = new StreamReader(path, System.Text.Encoding.GetEncoding(1251)))
            {
                line = file.ReadLine(); // Первая строка - "Обозначение;..." // Новое: (можно расширить) Заголовок + версия + версия прошивки стенда
                // Also fills both version fields; the splitting of this line is done by
                // ReportTextFormat.
                ParseReportFirstLine(line, out template.Parameters.Name, out template.MeasureFileGeneratorVersion, out template.MeasureFileStandVersion);

                line = file.ReadLine(); // "Измеряемый параметр;..."
                splittedLine = line.Split(';');
                // The label cell is not checked: the second cell is taken whatever the first says,
                // and a line without ';' throws IndexOutOfRangeException.
                template.Parameters.Parameter_AsString = splittedLine[1];

                line = file.ReadLine(); // "Детектор;..."
                splittedLine = line.Split(';');
                template.Parameters.Detector_AsString = splittedLine[1];

                line = file.ReadLine(); // "Интерфейс;..."
                splittedLine = line.Split(';');
                template.Parameters.Interface_AsString = splittedLine[1];

                line = file.ReadLine(); // "Задержка;..."
                splittedLine = line.Split(';');
                template.Parameters.Delay = splittedLine[1];

                line = file.ReadLine(); // "Ток ICP;..."
                splittedLine = line.Split(';');
                template.Parameters.CurrentICP_AsString = splittedLine[1];

                file.ReadLine(); // "Количество точек;..." пропускается
                file.ReadLine(); // "Диапазон;..." Аналогично

                // After the two skipped lines, PointsCount and MeasRange keep their empty
                // constructor values.
                line = file.ReadLine(); // "Коэффициент преобразования;..."
                splittedLine = line.Split(';');
                // An empty cell marks base-point coefficient mode, the form SaveToFile_Routine
                // writes for it; otherwise a comma decimal is accepted, "1,25" being read as 1.25.
                if (splittedLine[1] == "")
                {
                    template.Parameters.UseBasePointCoeff = true;
                    template.Parameters.Coefficient = CoeffValueWhenBasePointUsing;
                }
                else
                {
                    template.Parameters.UseBasePointCoeff = false;
                    template.Parameters.Coefficient = Convert.ToDouble(splittedLine[1].Replace(',', '.'), CultureInfo.InvariantCulture);
                }

                line = file.ReadLine(); // "Детектор изм. канала;..."
                splittedLine = line.Split(';');
                template.Parameters.ChannelDetector_AsString = splittedLine[1];

                file.ReadLine(); // "Допуск;..." не используется при чтении
                
                // <ДАТЫ>
                if (fileInterpretation == FileInterpretation.Template)
                {
                    // Пропустить строки с датами
                    for(int i = 0; i < 7; i ++)
                    {
                        // Seven lines match what the template writer emits after the Допуск line:
                        // four label-only lines, a blank line, the ;Отчет marker and another blank
                        // line.
                        file.ReadLine();
                    }


                    getMeasureFromLineMethod = Measure.GetMeasureFromLine_ForTemplate;
                }
                else
                {

                    try
                    {
                        line = file.ReadLine(); // Дата поверки
                        splittedLine = line.Split(';');
                        splittedLine = splittedLine[1].Split('/');
                        // The date is rebuilt from its first three '/' parts, day/month/year as
                        // written, whatever the current culture; any failure, including a missing
                        // part, falls to the catch.
                        template.Parameters.Date = new DateTime(int.Parse(splittedLine[2]), int.Parse(splittedLine[1]), int.Parse(splittedLine[0]));
                    }
                    catch
                    {
                        template.Parameters.Date = DateTime.Now;
                        // A failed date is replaced by the current time and flagged; the two date
                        // lines add separate codes, so both failures are carried in one number.
                        isNeedShowTimeError += (int)TimeErrorCode.vch;
                    }

                    line = file.ReadLine(); // Серийный номер
                    splittedLine = line.Split(';');
                    // A missing second cell here throws and is not caught within this routine.
                    template.Parameters.StandNumber = splittedLine[1];

                    try
                    {
                        line = file.ReadLine(); // Дата поверки стенда
                        splittedLine = line.Split(';');
                        splittedLine = splittedLine[1].Split('/');
                        template.Parameters.StandDate = new DateTime(int.Parse(splittedLine[2]), int.Parse(splittedLine[1]), int.Parse(splittedLine[0]));
                    }
                    catch
                    {
                        template.Parameters.StandDate = DateTime.Now;
                        isNeedShowTimeError += (int)TimeErrorCode.stand;
                    }

                    line = file.ReadLine(); // Номер виброизмерителя
                    splittedLine = line.Split(';');
                    template.Parameters.SensorNumber = splittedLine[1];

                    
                    // Scans the remaining lines until the ;Отчет marker, picking up the two
                    // labelled lines in any order and ignoring others. Without a marker the scan
                    // reaches end of file and no measures are read.
                    while (!file.EndOfStream)
                    {
                        line = file.ReadLine();

                        if (line != null)
                        {
                            // Нормативный документ
                            if (line.StartsWith("Нормативный документ;"))
                            {
                                splittedLine = line.Split(';');
                                template.Parameters.VerificationDocument = splittedLine.Length > 1 ? splittedLine[1] : "";
                            }
                            // Номер в госреестре
                            else if (line.StartsWith("Номер в госреестре;"))
                            {
                                splittedLine = line.Split(';');
                                template.Parameters.RegistryNumber = splittedLine.Length > 1 ? splittedLine[1] : "";
                            }
                            // Пропустить строки до Отчет
                            else if (line.StartsWith(";Отчет"))
                            {
                                // Consumes the blank line the writer puts after ;Отчет.
                                file.ReadLine(); // Пустая строка
                                break;
                            }
                        }
                    }
                    getMeasureFromLineMethod = Measure.GetMeasureFromLine_ForReport;
                }

                // </ДАТЫ>
 
                // Считывание измерений отчета и проверенного диапазона
                while (!file.EndOfStream)
                {
                    // Each line is either a section marker, which only switches the target list,
                    // or a measure line that goes to the list last selected; markers must match
                    // exactly, trailing ';' included.
                    line = file.ReadLine(); 
                    switch (line)
                    {
                        // First digit 0 means amplitude and 1 means GFC; second digit 0, 1, 2
                        // means X, Y, Z; so ;1;2; routes to ReportGFCZ.
                        case ";0;0;": 
                            typeOfValue = 1;
                            break;
                        case ";0;1;": 
                            typeOfValue = 2; 
                            break;
                        case ";0;2;": 
                            typeOfValue = 3; 
                            break;
                        case ";1;0;": 
                            typeOfValue = 4; 
                            break;
                        case ";1;1;": 
                            typeOfValue = 5;
                            break;
                        case ";1;2;":
                            typeOfValue = 6;
                            break;

                        default:
                            splittedLine = line.Split(';');
                            try
                            {
                                if (isReportGenFlagNeedToBeDetermined)
                                {
                                    // Only the first measure line of a report decides; the flag is
                                    // cleared so later lines skip the check.
                                    template.IsReportGeneratorIsArm = DetermineReportGenerator_IsARM(splittedLine);
                                    isReportGenFlagNeedToBeDetermined = false; // Второй раз определять не нужно. Только лишний вызов функции.
                                }
                                // A failure in either call becomes the damaged-file message.
                                measure = getMeasureFromLineMethod(splittedLine);
                            }
                            catch
                            {
                                throw new Exception("Файл поврежден.");
                            }

                            switch (typeOfValue)
                            {
                                case 1: 
                                    template.ReportAmplX.Add(measure);
                                    break;
                                case 2:
                                    template.ReportAmplY.Add(measure);
                                    break;
                                case 3: 
                                    template.ReportAmplZ.Add(measure);
                                    break;
                                case 4: 
                                    template.ReportGFCX.Add(measure);
                                    break;
                                case 5: 
                                    template.ReportGFCY.Add(measure); 
                                    break;
                                case 6:
                                    template.ReportGFCZ.Add(measure); 
                                    break;
                                // Reached for a measure line that appears before any marker; this
                                // throw is outside the try, so its own message is kept here.
                                default: throw new Exception("Unknown typeOfValue in Template.LoadFromFile_Routine()");
                            }
                            break;
                    }
                }
            }
        }

        private static void ParseReportFirstLine(string reportFirstLine, out string name, out string measureFileGeneratorVersion, out int standFirmwareVersion)
        {
            ReportTextFormat.ParseReportFirstLine(reportFirstLine, out name, out measureFileGeneratorVersion, out standFirmwareVersion);
        }

        /// <summary>
        /// Reports with a non-null generator version get two extra cells, ARM_v plus the version
        /// and Stand_v plus the stand number; templates and reports without a version get only the
        /// name.
        /// </summary>
        private string GenerateReportFirstLine(FileInterpretation fileInterpretation)
        {
            if (MeasureFileGeneratorVersion != null && fileInterpretation == FileInterpretation.Report)
            {
                return "Обозначение;" + Parameters.Name + ";" +
ArmVerPrefixString + MeasureFileGeneratorVersion + ";" +
StandVerPrefixString + MeasureFileStandVersion.ToString();
            }
            else
            {
                return "Обозначение;" + Parameters.Name;
            }
        }

        private static bool DetermineReportGenerator_IsARM(string[] reportAmplOrGFCXExplodedLine)
        {
            return ReportTextFormat.DetermineReportGenerator_IsARM(reportAmplOrGFCXExplodedLine);
        }


        protected void SaveToFile_Routine(string path, FileInterpretation fileInterpretation, bool isNeedTemplateToWriteOnStand)
        {
            GetLineFromMeasureDelegate getLineFromMeasureMethod;

            // false overwrites any existing file; the same 1251 code page as the reader is used.
            using (StreamWriter file = new StreamWriter(path, false, System.Text.Encoding.GetEncoding(1251)))
            {

                file.WriteLine(GenerateReportFirstLine(fileInterpretation));
                file.WriteLine("Измеряемый параметр;" + Parameters.Parameter_AsString);
                file.WriteLine("Детектор;" + Parameters.Detector_AsString);
                file.WriteLine("Интерфейс;" + Parameters.Interface_AsString);
                file.WriteLine("Задержка;" + Parameters.Delay);
                // Unknown is written as CurrentICPDefaultStringForFile ("0"), because
                // CurrentICP_AsString would give null and leave the cell empty.
                file.WriteLine("Ток ICP;" + ((Parameters.CurrentICP == Settings.CurrentICPValues.Unknown) ? Settings.CurrentICPDefaultStringForFile : Parameters.CurrentICP_AsString) );


                file.WriteLine("Количество точек;" + Parameters.PointsCount);
                // Range is always written as 0-0 and tolerance as 0; the reader skips both lines.
                file.WriteLine("Диапазон;0-0");
                if (Parameters.UseBasePointCoeff)
                {
                    file.WriteLine("Коэффициент преобразования;");
                }
                else
                {
                    // Invariant culture writes '.' as the decimal separator, which the reader
                    // parses back with invariant culture.
                    file.WriteLine("Коэффициент преобразования;" + Parameters.Coefficient.ToString(CultureInfo.InvariantCulture).Replace(',', '.'));
                }

                file.WriteLine("Детектор изм. канала;" + Parameters.ChannelDetector_AsString);
                file.WriteLine("Допуск;0");

                // <ДАТЫ>
                if (fileInterpretation == FileInterpretation.Template)
                {
                    // Labels without values; for templates the reader skips these four lines
                    // together with the blank, marker and blank written below.
                    file.WriteLine("Дата поверки;");
                    file.WriteLine("Серийный №;");
                    file.WriteLine("Дата поверки стенда;");
                    file.WriteLine("Вибропреобразователь №;");

                    getLineFromMeasureMethod = Measure.GetLineFromMeasure_ForTemplate;
                }
                else // Если FileInterpretation.Report
                {
                    // Day and month are padded to two digits and the year to four, '/'-separated
                    // in the order the reader splits back.
                    file.WriteLine("Дата поверки;" + Parameters.Date.Day.ToString("00") + "/" + Parameters.Date.Month.ToString("00") + '/' + Parameters.Date.Year.ToString("0000"));
                    file.WriteLine("Серийный №;" + Parameters.StandNumber);
                    file.WriteLine("Дата поверки стенда;" + Parameters.StandDate.Day.ToString("00") + "/" + Parameters.StandDate.Month.ToString("00") + '/' + Parameters.StandDate.Year.ToString("0000"));
                    file.WriteLine("Вибропреобразователь №;" + Parameters.SensorNumber);

                    // Нормативный документ
                    file.WriteLine("Нормативный документ;" + Parameters.VerificationDocument);
                    
                    // Номер в госреестре
                    file.WriteLine("Номер в госреестре;" + Parameters.RegistryNumber);

                    getLineFromMeasureMethod = Measure.GetLineFromMeasure_ForReport;
                }
                // </ДАТЫ>

                file.WriteLine(string.Empty); // Не бойся это пустая строка
                file.WriteLine(";Отчет");
                file.WriteLine(string.Empty);


                // Sections are written per axis, amplitude then GFC; the reader routes by marker,
                // so loading does not depend on this order.
                PrintFileReportPart(file, ";0;0;", ReportAmplX, getLineFromMeasureMethod, isNeedTemplateToWriteOnStand);
                PrintFileReportPart(file, ";1;0;", ReportGFCX, getLineFromMeasureMethod, isNeedTemplateToWriteOnStand);

                PrintFileReportPart(file, ";0;1;", ReportAmplY, getLineFromMeasureMethod, isNeedTemplateToWriteOnStand);
                PrintFileReportPart(file, ";1;1;", ReportGFCY, getLineFromMeasureMethod, isNeedTemplateToWriteOnStand);

                PrintFileReportPart(file, ";0;2;", ReportAmplZ, getLineFromMeasureMethod, isNeedTemplateToWriteOnStand);
                PrintFileReportPart(file, ";1;2;", ReportGFCZ, getLineFromMeasureMethod, isNeedTemplateToWriteOnStand);
            }
        }

        private void PrintFileReportPart(StreamWriter file, string sectionIdentifier, List<Measure> dataSource, GetLineFromMeasureDelegate getLineFromMeasureMethod, bool isNeedTemplateToWriteOnStand)
        {
            // An empty list produces no marker line and reloads as an empty list.
            if(dataSource.Count>0)
            {
                file.WriteLine(sectionIdentifier);
            }

            foreach(Measure measure in dataSource)
            {
                file.WriteLine(getLineFromMeasureMethod(measure, isNeedTemplateToWriteOnStand));
            }
        }


        /**************** TIME DELAY *********************/

        private bool IsTemplateHasDelayForEachPoint()
        {
            // A largest delay above 0.5 counts as per-point delays being present; all delays at 0
            // fall below and trigger the header fallback.
            return (GetMaxDelayOfTemplatePoints() > 0.5d);
        }

        private double GetMaxDelayOfTemplatePoints()
        {
            // Each empty list contributes 0, so Max always has six values and returns 0 when there
            // are no points at all.
            double[] localMax = new double[]
            {
                GetListMeasureMaxDelay(ReportAmplX),
                GetListMeasureMaxDelay(ReportGFCX),
                GetListMeasureMaxDelay(ReportAmplY),
                GetListMeasureMaxDelay(ReportGFCY),
                GetListMeasureMaxDelay(ReportAmplZ),
                GetListMeasureMaxDelay(ReportGFCZ)
            };

            return localMax.Max();
        }

        private double GetListMeasureMaxDelay(List<Measure> measures)
        {
            if (measures.Count > 0)
            {
                return measures.Select(measure => measure.Delay).Max();
            }

            return 0;
        }

        /// <summary>
        /// Every point on every axis gets the same delay, converted from the header string by
        /// ReportTextFormat.
        /// </summary>
        private void SetDelaysOfAllPoints_FromParametersDelayValue()
        {
            double delay = GetDelay_FromDelayStringValue(Parameters.Delay);

            ReportAmplX.ForEach(measure => measure.Delay = delay);
            ReportGFCX.ForEach(measure => measure.Delay = delay);
            ReportAmplY.ForEach(measure => measure.Delay = delay);
            ReportGFCY.ForEach(measure => measure.Delay = delay);
            ReportAmplZ.ForEach(measure => measure.Delay = delay);
            ReportGFCZ.ForEach(measure => measure.Delay = delay);
        }

        private static double GetDelay_FromDelayStringValue(string delayStringValue)
        {
            return ReportTextFormat.GetDelay_FromDelayStringValue(delayStringValue);
        }

        /// <summary>
        /// With no points the value converted into the header is 0.
        /// </summary>
        public void SetParametersDelayValue_FromDelaysOfAllPoints()
        {
            Parameters.Delay = GetDelayStringValue_FromDelay(GetMaxDelayOfTemplatePoints());
        }

        private string GetDelayStringValue_FromDelay(double delay)
        {
            return ReportTextFormat.GetDelayStringValue_FromDelay(delay);
        }


        /// <summary>
        /// Each element goes through the Measure copy constructor into a new list, so adding or
        /// removing items in the copy does not change the source list.
        /// </summary>
        public static List<Measure> GetListMeasureCopy(List<Measure> listMeasure)
        {
            List<Measure> listMeasureCopy = new List<Measure>();
            foreach (Measure measure in listMeasure)
            {
                listMeasureCopy.Add(new Measure(measure));
            }

            return listMeasureCopy;
        }

        protected static int GetSignsAfterPointCountIn(string str)
        {
            return ReportTextFormat.GetSignsAfterPointCountIn(str);
        }
    }
}
