/*
 * Holds process-wide static state shared across forms: the device version, a counter, graph point
 * lists, report channel names and a single reportSettings instance. It also declares the
 * serializable reportSettings class and the point structs. Every static field is public and
 * mutable, so any code can read or replace it.
 */
using System;
using System.Collections.Generic;

namespace TorvaDor
{
    public class Globe
    {
        public static float deviceVersion = 1.3f;
        public static int Num = 0;
        public static List<GraphAmplitude> GraphAmpl = new List<GraphAmplitude>();
        public static List<GraphGFC> GraphGFClist = new List<GraphGFC>();
        /// <summary>
        /// A single shared instance, so code that reads it sees changes made anywhere else.
        /// </summary>
        public static reportSettings ReportSettings = new reportSettings();
        public static List<string> reportChannels = new List<string>();
        public const string DefaultUpdatesBaseUrl = "https://updates.example/software/";

        [Serializable]
        public class reportSettings
        {
            public string Sensor;
            public string SerialNumber;
            public string RegistryNumber;
            public string VerificationDocument;
            public bool UseBasePointCoeff;
            public double Coefficient;
            public string Temperature;
            public string Pressure;
            public string Humidity;
            public string SerialSELDARIX;
            public DateTime Date;
            public bool NextPoverkaDateDayInDay;
            public string Name;

            public bool Calibration;
            public string DocumentHeaderString;
            public string DocumentHeaderImageFilepath;
            public string ProtocolNumber;
            public List<SerializableKeyValuePair<string, string>> AdditionalFields;

            public int GenerateReport_FileTypeCombobox_LastSelectedIndex;

            /// <summary>
            /// Nullable, so a choice that has not been made (null) stays distinct from an explicit
            /// false.
            /// </summary>
            public bool? AutomaticUpdatesCheckEnabled;
            public DateTime LastUpdatesCheckDateStamp;
            public string LastUpdatesCheckVersionString;
            // Folder on the update server holding <software>_version.txt and the setup files.
            public string UpdatesBaseUrl = DefaultUpdatesBaseUrl;
        }
        /// <summary>
        /// These are value types: an element read from a List is a copy, so a change has to be
        /// written back by index.
        /// </summary>
        public struct GraphAmplitude
        {
            public double Level;
            public double Value;
            public double Measured;
        }
        public struct GraphGFC
        {
            public double Frequency;
            public double Value;
            public double Plus;
            public double Minus;
        }
    }
}
