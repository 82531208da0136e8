/*
 * Builds Avalonia picker option objects from plain arguments, so callers pass titles, filters and
 * suggested names without touching the option types.
 */
using Avalonia.Platform.Storage;

namespace SELDARIX
{
	public static class FileDialogOptionsFactory
	{
		public static FilePickerOpenOptions CreateOpenOptions(string title, bool allowMultiple, FilePickerFileType[] fileTypeFilter, string suggestedFileName = null)
		{
			return new FilePickerOpenOptions
			{
				Title = title,
				AllowMultiple = allowMultiple,
				FileTypeFilter = fileTypeFilter,
				SuggestedFileName = suggestedFileName
			};
		}

		public static FilePickerSaveOptions CreateSaveOptions(string title, string defaultExtension, FilePickerFileType[] fileTypeFilter, string suggestedFileName = null)
		{
			// The file-type list is offered as the save choices, and the overwrite prompt is
			// always requested.
			return new FilePickerSaveOptions
			{
				Title = title,
				DefaultExtension = defaultExtension,
				FileTypeChoices = fileTypeFilter,
				SuggestedFileName = suggestedFileName,
				ShowOverwritePrompt = true
			};
		}
	}
}
