/*
 * Declares open and save file dialogs built on Avalonia storage types. Each call takes the
 * IStorageProvider to use, a title, a file type filter and an optional suggested name. Opening
 * returns an array of paths, and saving returns one nullable path.
 */
using Avalonia.Platform.Storage;

namespace SELDARIX
{
    public interface IFileDialogService
    {
        Task<string[]> ShowOpenFileDialogPathsAsync(
            IStorageProvider storageProvider,
            string title,
            bool allowMultiple,
            FilePickerFileType[] fileTypeFilter,
            string? suggestedFileName = null
        );
        Task<string?> ShowSaveFileDialogPathAsync(
            IStorageProvider storageProvider,
            string title,
            string defaultExtension,
            FilePickerFileType[] fileTypeFilter,
            string? suggestedFileName = null
        );
    }
}
