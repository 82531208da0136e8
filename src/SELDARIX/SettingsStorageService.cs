/*
 * Finds settings files stored in version-named folders and copies a header image, with all file
 * access going through an injected file-system service that defaults to the real one. Folder names
 * are parsed as versions and sorted newest first, and only folders that actually hold the settings
 * file are returned.
 */
namespace SELDARIX
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public sealed class SettingsStorageService : ISettingsStorageService
    {
        private readonly IFileSystemService _fileSystemService;

        public SettingsStorageService(IFileSystemService? fileSystemService = null)
        {
            _fileSystemService = fileSystemService ?? new SystemFileSystemService();
        }

        /// <summary>
        /// Folders whose names do not parse as a Version, such as "beta" or a single number like
        /// "2", are skipped. Versions compare numerically, so "1.10" sorts before "1.2".
        /// </summary>
        public string[] GetVersionedSettingsFilePaths(string storagePath, string settingsFileName)
        {
            var versionedPaths = new List<KeyValuePair<Version, string>>();
            foreach (string directoryPath in _fileSystemService.GetDirectories(storagePath))
            {
                if (!Version.TryParse(Path.GetFileName(directoryPath), out Version? version))
                    continue;

                versionedPaths.Add(new KeyValuePair<Version, string>(version, directoryPath));
            }

            return versionedPaths
                .OrderByDescending(item => item.Key)
                .Select(item => _fileSystemService.Combine(item.Value, settingsFileName))
                .Where(_fileSystemService.FileExists)
                .ToArray();
        }

        /// <summary>
        /// Returns null without copying when the source path is blank or missing; otherwise it
        /// overwrites the destination and returns its path.
        /// </summary>
        public string? CopyHeaderImageIfExists(string? sourceImagePath, string destinationImagePath)
        {
            if (string.IsNullOrWhiteSpace(sourceImagePath))
                return null;

            if (!_fileSystemService.FileExists(sourceImagePath))
                return null;

            _fileSystemService.CopyFile(sourceImagePath, destinationImagePath, true);
            return destinationImagePath;
        }
    }
}
