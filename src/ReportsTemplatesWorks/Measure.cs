/*
 * Holds one measurement point's settings and results as public doubles, and turns a point into
 * semicolon-separated text lines and back. Both constructors set all ten fields, either to zero or
 * by copying another Measure. The template line is built here, while report lines and parsing are
 * handed to ReportTextFormat.
 */
using System;
using System.Linq;

namespace ReportsTemplatesWorks
{
    public class Measure
    {
        public double Frequency;
        public double Amplitude;
        public double MinusNonLine;
        public double PlusNonLine;
        public double Tolerance;
        public double ForReport;
        public double Fixed;
        public double Measured;
        public double SideAmpl; //амплитуда боковой гармоники
        public double Delay; //задержка при измерениях



        public Measure()
        {
            Frequency = Amplitude = MinusNonLine = PlusNonLine = Tolerance = ForReport = Fixed = Measured = SideAmpl = Delay = 0;
        }
        
        /// <summary>
        /// Copies all ten fields by value, so changes to the copy leave the source untouched.
        /// </summary>
        public Measure(Measure measure)
        {
            Frequency = measure.Frequency;
            Amplitude = measure.Amplitude;
            MinusNonLine = measure.MinusNonLine;
            PlusNonLine = measure.PlusNonLine;
            Tolerance = measure.Tolerance;
            ForReport = measure.ForReport;
            Fixed = measure.Fixed;
            Measured = measure.Measured;
            SideAmpl = measure.SideAmpl;
            Delay = measure.Delay;
        }

        /// <summary>
        /// Builds six fields when isNeedTemplateToWriteOnStand is true, otherwise ten, with three
        /// empty fields before Delay. Field 5 is always 0.0, and the line ends with a semicolon.
        /// Example: 31.5, 10, -5, 5 and 1 with true give 31.5;10;-5;5;1;0.0;
        /// </summary>
        public static string GetLineFromMeasure_ForTemplate(Measure measure, bool isNeedTemplateToWriteOnStand)
        {
            var items = isNeedTemplateToWriteOnStand ? new string[6] : new string[10];
            items[0] = measure.Frequency.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',','.');
            items[1] = measure.Amplitude.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
            items[2] = measure.MinusNonLine.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
            items[3] = measure.PlusNonLine.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
            items[4] = measure.Tolerance.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
            items[5] = "0.0";
            if (!isNeedTemplateToWriteOnStand)
            {
                items[6] = "";
                items[7] = "";
                items[8] = "";
                items[9] = measure.Delay.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
            }
            return string.Join(";", items) + ";";
        }

        public static string GetLineFromMeasure_ForReport(Measure measure, bool isNeedTemplateToWriteOnStand) => ReportTextFormat.GetLineFromMeasure_ForReport(measure, isNeedTemplateToWriteOnStand);

        public static Measure GetMeasureFromLine_ForTemplate(string[] splittedLine) => ReportTextFormat.GetMeasureFromLine_ForTemplate(splittedLine);

        public static Measure GetMeasureFromLine_ForReport(string[] splittedLine) => ReportTextFormat.GetMeasureFromLine_ForReport(splittedLine);
    }
}
