/*
 * Holds the header values of a template or report file. It converts the parameter, detector,
 * interface, channel detector and ICP current between enum values and the fixed display strings
 * used in files. Each *_AsString property maps by position: the enum value is the index into the
 * matching string array. A value of -1 (Unknown) marks a missing or unrecognised string. The copy
 * constructor duplicates every field, so a copied template edits its own header.
 */
using System;
using System.Linq;

using static ReportsTemplatesWorks.Template;

namespace ReportsTemplatesWorks
{
    public class Settings
    {
        /// <summary>
        /// Positions must match CurrentICPValues; this array is declared before
        /// CurrentICPDefaultStringForFile because static field initializers run in text order and
        /// the next line reads it.
        /// </summary>
        public static readonly string[] CurrentICPItems = { "0", "3", "6", "9" };
        /// <summary>
        /// SetOnSeldaRix is 0, so the string written for an Unknown current is "0".
        /// </summary>
        public static readonly string CurrentICPDefaultStringForFile = CurrentICPItems[(int)CurrentICPValues.SetOnSeldaRix];

        public string Name;
        public Settings.ParameterValues Parameter;
        public Settings.DetectorValues Detector;
        public Settings.InterfaceValues Interface;
        public string Delay;
        public Settings.CurrentICPValues CurrentICP;
        public string PointsCount;
        public string MeasRange;
        /// <summary>
        /// Default 1; Template loading stores CoeffValueWhenBasePointUsing here when the
        /// coefficient cell is empty and UseBasePointCoeff is set.
        /// </summary>
        public double Coefficient;
        public bool UseBasePointCoeff;
        public Settings.ChannelDetectorValues ChannelDetector;
        public double Tolerance;
        public DateTime Date;
        public string StandNumber;
        public DateTime StandDate;
        public string SensorNumber;

        public string VerificationDocument;  // Нормативный документ
        public string RegistryNumber;        // Номер в госреестре

        /// <summary>
        /// Order must follow ParameterValues: index 0 is A, 1 is V, 2 is S.
        /// </summary>
        public static readonly string[] ParameterItems = { "Виброускорение", "Виброскорость", "Виброперемещение" };

        public static readonly string[] DetectorItems = { "СКЗ", "Размах", "Амплитуда" };

        public static readonly string[] InterfaceItems = { "ICP", "4-20", "U", "Q" };

        /// <summary>
        /// One entry longer than DetectorItems: index 3 maps to ChDC.
        /// </summary>
        public static readonly string[] ChannelDetectorItems = { "СКЗ", "Размах", "Амплитуда", "Пост." };

        public Settings()
        {
            Parameter = ParameterValues.Unknown;
            Detector = DetectorValues.Unknown;
            Interface = InterfaceValues.Unknown;
            CurrentICP = CurrentICPValues.Unknown;
            ChannelDetector = ChannelDetectorValues.Unknown;

            // Chained assignment gives all eight text fields the same empty-string start instead
            // of null.
            Name = Delay = PointsCount = MeasRange = StandNumber = SensorNumber = VerificationDocument = RegistryNumber = "";
            Coefficient = 1;
            Tolerance = 0;
            UseBasePointCoeff = false;
            // Both dates start as default DateTime, that is DateTime.MinValue, until a report load
            // sets them.
            Date = StandDate = new DateTime();

        }

        public Settings(Settings settings)
        {
            Name = settings.Name;
            Parameter = settings.Parameter;
            Detector = settings.Detector;
            Interface = settings.Interface;
            Delay = settings.Delay;
            CurrentICP = settings.CurrentICP;
            PointsCount = settings.PointsCount;
            MeasRange = settings.MeasRange;
            Coefficient = settings.Coefficient;
            UseBasePointCoeff = settings.UseBasePointCoeff;
            ChannelDetector = settings.ChannelDetector;
            Tolerance = settings.Tolerance;
            Date = settings.Date;
            StandNumber = settings.StandNumber;
            StandDate = settings.StandDate;
            SensorNumber = settings.SensorNumber;
            VerificationDocument = settings.VerificationDocument;
            RegistryNumber = settings.RegistryNumber;
        }

        /// <summary>
        /// The getter uses ElementAtOrDefault, so Unknown (-1) yields null instead of throwing. In
        /// the setter, a string not in ParameterItems gives IndexOf -1, which casts to Unknown; for
        /// example "Виброскорость" gives 1, which is V.
        /// </summary>
        public string Parameter_AsString
        {
            get
            {
                return ParameterItems.ElementAtOrDefault((int)Parameter);
            }
            set
            {
                Parameter = (ParameterValues)Array.IndexOf(ParameterItems, value);
            }
        }

        /// <summary>
        /// Same positional mapping: "Размах" gives 1, Range; the match is exact and case-sensitive.
        /// </summary>
        public string Detector_AsString
        {
            get
            {
                return DetectorItems.ElementAtOrDefault((int)Detector);
            }
            set
            {
                Detector = (DetectorValues)Array.IndexOf(DetectorItems, value);
            }
        }

        public string Interface_AsString
        {
            get
            {
                return InterfaceItems.ElementAtOrDefault((int)Interface);
            }
            set
            {
                Interface = (InterfaceValues)Array.IndexOf(InterfaceItems, value);
            }
        }

        /// <summary>
        /// "Пост." gives 3, ChDC; null or any other text gives Unknown.
        /// </summary>
        public string ChannelDetector_AsString
        {
            get => ChannelDetectorItems.ElementAtOrDefault((int)ChannelDetector);
            set => ChannelDetector = (ChannelDetectorValues)Array.IndexOf(ChannelDetectorItems, value);
        }

        /// <summary>
        /// "6" gives index 2, I6; a value such as "6 " with a trailing space becomes Unknown.
        /// </summary>
        public string CurrentICP_AsString
        {
            get
            {
                return CurrentICPItems.ElementAtOrDefault((int)CurrentICP);
            }
            set
            {
                CurrentICP = (CurrentICPValues)Array.IndexOf(CurrentICPItems, value);
            }
        }

        public enum ParameterValues
        {
            A = 0, V = 1, S = 2,
            Unknown = -1
        }

        public enum DetectorValues
        {
            RMS = 0, Range = 1, Amplitude = 2,
            Unknown = -1
        }

        public enum InterfaceValues
        {
            ICP = 0, I420 = 1, U = 2, Q = 3,
            Unknown = -1
        }

        public enum ChannelDetectorValues
        {
            ChRMS = 0, ChRange = 1, ChAmplitude = 2, ChDC = 3,
            Unknown = -1
        }

        /// <summary>
        /// These numeric values double as indexes into CurrentICPItems, so reordering either one
        /// breaks the mapping both ways.
        /// </summary>
        public enum CurrentICPValues
        {
            SetOnSeldaRix = 0, I3 = 1, I6 = 2, I9 = 3,
            Unknown = -1
        }
    }
}
