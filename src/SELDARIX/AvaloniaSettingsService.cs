/*
 * Keeps the shared TorvaDor.Globe.ReportSettings in step with an XML file in a given folder. Load
 * always leaves that property set: a missing, unreadable or wrongly typed file is replaced by
 * SetDefaults, and a loaded file has its absent update flag and field list filled in. Save writes
 * whatever the property holds at that moment and swallows any error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TorvaDor;
using static TorvaDor.Globe;

namespace SELDARIX
{
    /// <summary>
    /// Loads and saves the user's report settings as <c>Settings.xml</c> in the given application data folder.
    /// </summary>
    public static class AvaloniaSettingsService
    {
        private const string SettingsFileName = "Settings.xml";

        public static void Load(string appDataPath)
        {
            string path = Path.Combine(appDataPath, SettingsFileName);

            if (!File.Exists(path))
            {
                // No file yet, as on a first run: start from defaults without touching the disk.
                SetDefaults();
                return;
            }

            try
            {
                using FileStream fileStream = File.OpenRead(path);
                XmlSerializer serializer = new XmlSerializer(typeof(reportSettings));
                object? rawSettings = serializer.Deserialize(fileStream);

                if (rawSettings is reportSettings loaded)
                {
                    TorvaDor.Globe.ReportSettings = loaded;
                    // When the file has no element for this flag, it stays null after
                    // deserializing and is treated as enabled, matching the defaults.
                    if (!TorvaDor.Globe.ReportSettings.AutomaticUpdatesCheckEnabled.HasValue)
                        TorvaDor.Globe.ReportSettings.AutomaticUpdatesCheckEnabled = true;

                    // After a successful load, readers of AdditionalFields never see null.
                    if (TorvaDor.Globe.ReportSettings.AdditionalFields is null)
                        TorvaDor.Globe.ReportSettings.AdditionalFields = new List<SerializableKeyValuePair<string, string>>();
                }
                else
                {
                    SetDefaults();
                }
            }
            catch
            {
                // Any I/O or XML error, such as a truncated file, yields defaults instead of an
                // exception; the next Save then overwrites that file.
                SetDefaults();
            }
        }

        public static void Save(string appDataPath)
        {
            string path = Path.Combine(appDataPath, SettingsFileName);
            // The FileMode.Create open below truncates an existing file, so a shorter document
            // leaves no bytes of the old one behind.
            try
            {
                using FileStream fileStream = File.Open(path, FileMode.Create, FileAccess.Write);
                XmlSerializer serializer = new XmlSerializer(typeof(reportSettings));
                serializer.Serialize(fileStream, TorvaDor.Globe.ReportSettings);
            }
            catch
            {
                // Settings persistence is best-effort; a stale or missing file just yields the
                // defaults on the next load.
            }
        }

        private static void SetDefaults()
        {
            // Date is read from the clock when the defaults are built, so each fallback gets the
            // current moment.
            TorvaDor.Globe.ReportSettings = new reportSettings
            {
                Sensor = "",
                SerialNumber = "",
                RegistryNumber = "",
                VerificationDocument = "",
                UseBasePointCoeff = false,
                Coefficient = 0.0,
                Temperature = "25",
                Pressure = "100",
                Humidity = "75",
                SerialSELDARIX = "",
                Date = DateTime.Now,
                NextPoverkaDateDayInDay = false,
                Name = "",
                Calibration = false,

                DocumentHeaderString = "Метрологическая служба",
                DocumentHeaderImageFilepath = null,

                ProtocolNumber = "",
                AdditionalFields = new List<SerializableKeyValuePair<string, string>>(),
                GenerateReport_FileTypeCombobox_LastSelectedIndex = 0,

                AutomaticUpdatesCheckEnabled = true
            };
        }
    }
}
