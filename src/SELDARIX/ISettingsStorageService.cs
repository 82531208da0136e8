/*
 * Finds versioned settings files in a storage folder and copies a header image if it exists.
 */
namespace SELDARIX
{
    public interface ISettingsStorageService
    {
        string[] GetVersionedSettingsFilePaths(string storagePath, string settingsFileName);
        string CopyHeaderImageIfExists(string sourceImagePath, string destinationImagePath);
    }
}
