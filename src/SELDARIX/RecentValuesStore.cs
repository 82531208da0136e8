/*
 * Remembers recently entered values for each form field, keyed by a field name, in
 * most-recent-first order with at most MaxValuesPerField each, and persists them as XML through a
 * file-system service. The constructor loads at once. AddValue moves a value to the front of its
 * list. Save writes a snapshot of all lists. Load replays each saved list from last to first
 * through AddValue, so the front insertions rebuild the saved order and limits still apply.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SELDARIX
{
    /// <summary>
    /// Key/list pair used as the XML shape, since XmlSerializer cannot serialize a Dictionary
    /// directly.
    /// </summary>
    public class RecentFieldValues
    {
        public string Key { get; set; } = "";
        public List<string> Values { get; set; } = new();
    }

    public class RecentValuesStore
    {
        public const int MaxValuesPerField = 15;

        public const string SensorKey = "Sensor";
        public const string SerialNumberKey = "SerialNumber";
        public const string RegistryNumberKey = "RegistryNumber";
        public const string VerificationDocumentKey = "VerificationDocument";

        private readonly string _filePath;
        private readonly IFileSystemService _fileSystemService;
        private readonly Dictionary<string, List<string>> _values = new();

        public RecentValuesStore(string filePath, IFileSystemService? fileSystemService = null)
        {
            _filePath = filePath;
            _fileSystemService = fileSystemService ?? new SystemFileSystemService();
            Load();
        }

        /// <summary>
        /// Returns a read-only wrapper over the live list rather than a copy, so later AddValue
        /// calls are visible through it. An unknown key gives an empty array, never null.
        /// </summary>
        public IReadOnlyList<string> GetValues(string fieldKey)
        {
            if (!_values.TryGetValue(fieldKey, out var list))
                return Array.Empty<string>();
            return list.AsReadOnly();
        }

        /// <summary>
        /// A null value is treated as empty and ignored. A null fieldKey makes the dictionary
        /// lookup throw.
        /// </summary>
        public void AddValue(string fieldKey, string value)
        {
            var trimmed = value?.Trim() ?? "";
            if (trimmed.Length == 0) return;

            if (!_values.TryGetValue(fieldKey, out var list))
            {
                list = new List<string>();
                _values[fieldKey] = list;
            }

            // Removes earlier copies before inserting at the front, so adding B to [A, B, C] gives
            // [B, A, C].
            list.RemoveAll(v => string.Equals(v, trimmed, StringComparison.Ordinal));
            list.Insert(0, trimmed);

            // Trims from the tail, dropping the least recent values beyond 15.
            if (list.Count > MaxValuesPerField)
                list.RemoveRange(MaxValuesPerField, list.Count - MaxValuesPerField);
        }

        private void Load()
        {
            if (!_fileSystemService.FileExists(_filePath)) return;
            try
            {
                using var stream = _fileSystemService.OpenRead(_filePath);
                var serializer = new XmlSerializer(typeof(List<RecentFieldValues>));
                var data = (List<RecentFieldValues>?)serializer.Deserialize(stream);
                if (data == null) return;
                foreach (var item in data)
                {
                    // Entries with an empty key or a missing value list are skipped.
                    if (!string.IsNullOrEmpty(item.Key) && item.Values != null)
                    {
                        // Reverse order matters: saved [X, Y, Z] is added as Z, Y, X, which leaves
                        // [X, Y, Z].
                        for (int i = item.Values.Count - 1; i >= 0; i--)
                            AddValue(item.Key, item.Values[i]);
                    }
                }
            }
            catch { }
        }

        public void Save()
        {
            try
            {
                var list = new List<RecentFieldValues>();
                foreach (var kvp in _values)
                    list.Add(new RecentFieldValues { Key = kvp.Key, Values = new List<string>(kvp.Value) });

                using var stream = _fileSystemService.OpenWrite(_filePath, append: false);
                var serializer = new XmlSerializer(typeof(List<RecentFieldValues>));
                serializer.Serialize(stream, list);
            }
            catch { }
        }
    }
}
