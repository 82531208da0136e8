/*
 * Shows the platform open and save pickers through a caller-supplied storage provider and turns
 * the chosen storage items into local file-system paths, with the picker options built by
 * FileDialogOptionsFactory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;

namespace SELDARIX
{
	public sealed class AvaloniaFileDialogService : IFileDialogService
	{
		public async Task<string[]> ShowOpenFileDialogPathsAsync(IStorageProvider storageProvider, string title, bool allowMultiple, FilePickerFileType[] fileTypeFilter, string suggestedFileName = null)
		{
			var options = FileDialogOptionsFactory.CreateOpenOptions(title, allowMultiple, fileTypeFilter, suggestedFileName);
			var files = await storageProvider.OpenFilePickerAsync(options);
			// Each picked item maps to its local path, and no picked items give an empty array.
			return files.Select(f => f.Path.LocalPath).ToArray();
		}

		public async Task<string> ShowSaveFileDialogPathAsync(IStorageProvider storageProvider, string title, string defaultExtension, FilePickerFileType[] fileTypeFilter, string suggestedFileName = null)
		{
			var options = FileDialogOptionsFactory.CreateSaveOptions(title, defaultExtension, fileTypeFilter, suggestedFileName);
			var file = await storageProvider.SaveFilePickerAsync(options);
			// A null file from the save picker makes this return null.
			return file?.Path?.LocalPath;
		}
	}
}
