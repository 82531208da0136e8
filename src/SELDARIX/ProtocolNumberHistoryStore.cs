/*
 * Keeps an insertion-ordered, de-duplicated history of protocol numbers, capped at MaxHistorySize,
 * and persists it as XML through a file-system service. The constructor loads at once, replaying
 * saved numbers through AddValue so trimming, de-duplication and the cap also apply to loaded
 * data. Save must be called explicitly to persist. A linked list holds the order while an ordinal
 * hash set answers membership, and the two must always change together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SELDARIX
{
    /// <summary>
    /// Serialization shape for the history file, with a public settable list as XmlSerializer
    /// requires.
    /// </summary>
    public class ProtocolNumberHistoryData
    {
        public List<string> Numbers { get; set; } = new();
    }

    public class ProtocolNumberHistoryStore
    {
        public const int MaxHistorySize = 500;

        private readonly string _filePath;
        private readonly IFileSystemService _fileSystemService;
        private readonly LinkedList<string> _numbers = new LinkedList<string>();
        private readonly HashSet<string> _set = new HashSet<string>(System.StringComparer.Ordinal);

        public ProtocolNumberHistoryStore(string filePath, IFileSystemService? fileSystemService = null)
        {
            _filePath = filePath;
            _fileSystemService = fileSystemService ?? new SystemFileSystemService();
            Load();
        }

        /// <summary>Последний добавленный/отображаемый номер (удобно при возврате из открытого протокола).</summary>
        public string? LastValue => _numbers.Count > 0 ? _numbers.Last!.Value : null;

        /// <summary>
        /// Input is trimmed first, so " 12 " matches a stored "12", while null or whitespace always
        /// gives false.
        /// </summary>
        public bool Contains(string? number)
        {
            var v = number?.Trim() ?? "";
            return v.Length > 0 && _set.Contains(v);
        }

        public void AddValue(string? number)
        {
            var v = number?.Trim() ?? "";
            // A duplicate is ignored rather than moved, so re-adding an existing number keeps its
            // original position and LastValue does not change.
            if (v.Length == 0 || _set.Contains(v))
                return;

            _numbers.AddLast(v);
            _set.Add(v);

            // Eviction drops the oldest entry: adding a 501st distinct number removes the first
            // one from both the list and the set.
            if (_numbers.Count > MaxHistorySize)
            {
                var first = _numbers.First!.Value;
                _numbers.RemoveFirst();
                _set.Remove(first);
            }
        }

        private void Load()
        {
            if (!_fileSystemService.FileExists(_filePath))
                return;

            // Any read or parse failure is swallowed, keeping whatever numbers were added before
            // the exception.
            try
            {
                using var stream = _fileSystemService.OpenRead(_filePath);
                var serializer = new XmlSerializer(typeof(ProtocolNumberHistoryData));
                var data = (ProtocolNumberHistoryData?)serializer.Deserialize(stream);
                if (data?.Numbers == null)
                    return;

                foreach (var n in data.Numbers)
                    AddValue(n);
            }
            catch
            {
                // ignore
            }
        }

        public void Save()
        {
            try
            {
                var data = new ProtocolNumberHistoryData
                {
                    Numbers = _numbers.ToList()
                };

                // Overwrites the file with the current list in order. Failures are swallowed, so
                // callers get no signal that nothing was saved.
                using var stream = _fileSystemService.OpenWrite(_filePath, append: false);
                var serializer = new XmlSerializer(typeof(ProtocolNumberHistoryData));
                serializer.Serialize(stream, data);
            }
            catch
            {
                // ignore
            }
        }
    }
}
