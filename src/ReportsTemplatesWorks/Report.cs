/*
 * Extends the template data with a per-axis base point, the measure taken as reference in the
 * final calculation. Loading parses the file as a report and then picks base points.
 * SetBasepointFromGfcxAtIndex rewrites the X-axis GFC flags and picks again. CheckReport rejects
 * reports with unknown header values, no measures at all, or no X base point. The Base fields and
 * indexes change only in InitializeBasePointMeasures, so it must run again after the lists are
 * edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReportsTemplatesWorks
{
    // У  Амплитуд точек на данный момент нет характеристик допуска!!

    public class Report: Template
    {
        /// <summary>
        /// Used as the exception message when BaseX is null, so a caller can compare the message
        /// with this constant to tell that case from a damaged file.
        /// </summary>
        public const string BasePointNotFoundString = "BASE_POINT_NOT_FOUND";

        // Точки-основы по осям, которые участвуют в окончательном расчете. Собираются отдельно
        // для удобства расчетов. Например BaseX ссылается на одну из точек в ReportAmplX или в ReportGFCX
        public Measure BaseX;
        public Measure BaseY;
        public Measure BaseZ;

        /// <summary>
        /// Position of the base point in its source list, or -1 when there is none; it indexes the
        /// GFC list when that axis has GFC points, otherwise the amplitude list.
        /// </summary>
        public int BaseXIndex;
        public int BaseYIndex;
        public int BaseZIndex;
        
        public Report() : base() {
            BaseX = null;
            BaseY = null;
            BaseZ = null;
            BaseXIndex = -1;
            BaseYIndex = -1;
            BaseZIndex = -1;
        }

        /// <summary>
        /// The copied template carries no base points yet; they stay null with index -1 until
        /// InitializeBasePointMeasures runs.
        /// </summary>
        public Report(Template template) : base(template) {
            BaseX = null;
            BaseY = null;
            BaseZ = null;
            BaseXIndex = -1;
            BaseYIndex = -1;
            BaseZIndex = -1;
        }

        /// <summary>
        /// Any exception from parsing, including one from opening the file, is replaced by the
        /// generic damaged-file message. Unlike Template.LoadFromFile, no delay fallback is applied
        /// here.
        /// </summary>
        public static Report LoadFromFile(string path, out int isNeedShowTimeError) {
		    Report report = new Report();

            try {
                LoadFromFile_Routine(report, path, FileInterpretation.Report, out isNeedShowTimeError);
            }
            catch {
                throw new Exception("Файл поврежден.");
            }

            report.InitializeBasePointMeasures();
		    return report;
	    }

        public void SaveToFile(string path) {
            SaveToFile_Routine(path, FileInterpretation.Report, false);
        }

        /// <summary>Если отчёт пуст, один из его параметров равен Unknown или не найдена точка основы, выбрасывает исключение</summary>
        public void CheckReport() {
            if (Parameters.Parameter == Settings.ParameterValues.Unknown) {
                throw new Exception("Файл поврежден - некорректное значение параметра \"Измеряемый параметр\".");
            }
            if (Parameters.Detector == Settings.DetectorValues.Unknown) {
                throw new Exception("Файл поврежден - некорректное значение параметра \"Детектор\".");
            }
            if (Parameters.Interface == Settings.InterfaceValues.Unknown) {
                throw new Exception("Файл поврежден - некорректное значение параметра \"Интерфейс\".");
            }
            if (Parameters.ChannelDetector == Settings.ChannelDetectorValues.Unknown) {
                throw new Exception("Файл поврежден - некорректное значение параметра \"Детектор измерительного канала\".");
            }
            // An empty list on every axis counts as an empty file even if the header parsed.
            if((ReportAmplX.Count + ReportAmplY.Count + ReportAmplZ.Count + ReportGFCX.Count + ReportGFCY.Count + ReportGFCZ.Count) == 0) {
                throw new Exception("Файл пуст.");
            }
            // Only BaseX is required; BaseY and BaseZ may stay null and pass this check.
            if(BaseX == null) {
                throw new Exception(BasePointNotFoundString);
            }
        }

        /// <summary>
        /// GFC Tolerance doubles as the base-point flag: every X entry is cleared to 0, the chosen
        /// one set to 1, then all three axes are recomputed. An index outside ReportGFCX throws
        /// after the flags have already been cleared.
        /// </summary>
        public void SetBasepointFromGfcxAtIndex(int index) {
            foreach(Measure gfc in ReportGFCX) {
                gfc.Tolerance = 0;
            }
            ReportGFCX[index].Tolerance = 1;
            InitializeBasePointMeasures();
        }

        public void InitializeBasePointMeasures()
        {
            BaseX = GetBasePointMeasure_ForAxis(ReportAmplX, ReportGFCX, out BaseXIndex);
            BaseY = GetBasePointMeasure_ForAxis(ReportAmplY, ReportGFCY, out BaseYIndex);
            BaseZ = GetBasePointMeasure_ForAxis(ReportAmplZ, ReportGFCZ, out BaseZIndex);
        }

        /// <summary>
        /// GFC points take priority: when the axis has any, the first with Tolerance above 0.5 is
        /// the base, and if none is flagged the result is null even though amplitude points may
        /// exist. Only an axis with no GFC points falls back to the amplitude point with the
        /// largest Amplitude.
        /// </summary>
        private Measure GetBasePointMeasure_ForAxis(List<Measure> reportAmplForAxis, List<Measure> reportGFCForAxis, out int basePointIndex)
        { 
            if (reportGFCForAxis.Count > 0)
            {
                basePointIndex = reportGFCForAxis.FindIndex(elem => elem.Tolerance > 0.5);

                if (basePointIndex == -1)
                {
                    return null;
                }

                return reportGFCForAxis[basePointIndex];
            }
            else
            {
                if (reportAmplForAxis.Count > 0)
                {
                    double maxAmplitude = reportAmplForAxis.Max(e => e.Amplitude);
                    // Matching within 0.0001 picks the first of near-equal maxima: amplitudes 2.0,
                    // 5.0, 5.00005 give a max of 5.00005, yet index 1 (5.0) is chosen.
                    basePointIndex = reportAmplForAxis.FindIndex(elem => Math.Abs(maxAmplitude - elem.Amplitude) < 0.0001);

                    return reportAmplForAxis[basePointIndex];
                }
                else
                {
                    basePointIndex = -1;

                    return null;
                }
            }
        }
    }
}
