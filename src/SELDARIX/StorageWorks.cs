/*
 * Works out the application's storage folders and file paths under the user's app-data folder,
 * creates the storage and reports directories, and finds the drive of the recorder's flash
 * partition by its volume label. Every path join and directory check goes through an
 * IFileSystemService, which is SystemFileSystemService unless the caller passes one in. All paths
 * are set once in the constructor and only read afterwards. On Linux the recorder is found by
 * probing mount folders through that service. On Windows it is found through DriveInfo, first from
 * the drive list and then, if that throws, by trying each letter a to z.
 */
using System;
using System.IO;

namespace SELDARIX
{
    /// <summary>
    /// Доменный класс для работы с хранилищами данных (файловые системы)
    /// виз зависимостей от Avalonia
    /// </summary>
    public class StorageWorks
    {
        /// <summary>
        /// The same label is matched case-insensitively against Windows volume labels and used
        /// exactly as the mount folder name on Linux.
        /// </summary>
        private const string SeldaRixVolumeLabel = "ZALLARO-VV";  //имя раздела с Flash-памятью на рекордере
        private const string StorageReports_SubFolderName = "reports";
        private const string StorageLabels_FileName = "labels.txt";
        private const string HeaderImageFileName = "userSelectedImage.png";
        private const string ACHImageFileName = "tmpGraphACH.jpg";
        private const string AFCHImageFileName = "tmpGraphAFCH.jpg";
        private const string TempCsvFileName = "temp.csv";

        private readonly IFileSystemService fileSystemService;

        public bool IsLinux { get; private set; }
        public string AppData_Path { get; private set; }
        public string AppDataStorage_Path { get; private set; }
        public string AppDataStorageReports_Path { get; private set; }
        public string AppDataStorageLabels_FilePath { get; private set; }
        public string HeaderImageFilePath { get; private set; }
        public string ACHImageFilePath { get; private set; }
        public string AFCHImageFilePath { get; private set; }
        public string TempCsvFilePath { get; private set; }

        /// <summary>
        /// Example: with company "C" and product "P", storage is AppData/C/P and reports is
        /// AppData/C/P/reports; a null company just skips that level.
        /// </summary>
        public StorageWorks(bool isLinux, string storage_CompanySubFolderName, string storage_ProductSubFolderName, IFileSystemService fileSystemService = null) 
        {
            IsLinux = isLinux;
            this.fileSystemService = fileSystemService ?? new SystemFileSystemService();

            AppData_Path = this.fileSystemService.GetApplicationDataPath();

            AppDataStorage_Path = AppData_Path;
            if (storage_CompanySubFolderName != null)
                AppDataStorage_Path = this.fileSystemService.Combine(AppDataStorage_Path, storage_CompanySubFolderName);
            if (storage_ProductSubFolderName != null)
                AppDataStorage_Path = this.fileSystemService.Combine(AppDataStorage_Path, storage_ProductSubFolderName);
            else
                throw new Exception("StorageWorks(): storage_ProductSubFolderName must not be null");

            AppDataStorageReports_Path = this.fileSystemService.Combine(AppDataStorage_Path, StorageReports_SubFolderName);
            // Only the folders are created below; the labels file, the images and the CSV get
            // paths here but are never created by this class.
            AppDataStorageLabels_FilePath = this.fileSystemService.Combine(AppDataStorage_Path, StorageLabels_FileName);

            if (!this.fileSystemService.DirectoryExists(AppDataStorage_Path))
                this.fileSystemService.CreateDirectory(AppDataStorage_Path);
            if (!this.fileSystemService.DirectoryExists(AppDataStorageReports_Path))
                this.fileSystemService.CreateDirectory(AppDataStorageReports_Path);

            HeaderImageFilePath = this.fileSystemService.Combine(AppDataStorage_Path, HeaderImageFileName);
            ACHImageFilePath = this.fileSystemService.Combine(AppDataStorage_Path, ACHImageFileName);
            AFCHImageFilePath = this.fileSystemService.Combine(AppDataStorage_Path, AFCHImageFileName);
            TempCsvFilePath = this.fileSystemService.Combine(AppDataStorage_Path, TempCsvFileName);
        }

        public string GetCurrentVersionAsString()
        {
            return AppInfo.GetCurrentVersionAsString();
        }

        public string Combine(params string[] paths)
        {
            return fileSystemService.Combine(paths);
        }

        public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite)
        {
            fileSystemService.CopyFile(sourceFileName, destinationFileName, overwrite);
        }

        /// <summary>
        /// The order matters, because the Linux search returns the first match; for user "u" the
        /// order is /media/, /media/u/, /run/media/u/.
        /// </summary>
        public string[] GetLinuxDefaultMountDirPaths()
        {
            var defaultMountDirPaths = new string[]
            {
                "/media/",
                "/media/" + Environment.UserName + "/",
                "/run/media/" + Environment.UserName + "/"
            };
            return defaultMountDirPaths;
        }

        public string GetSeldaRixDrivePath()
        {
            if (IsLinux)
                return GetSeldaRixDrivePath_Linux();
            else
            {
                // The error message from the drive list is thrown away here; use
                // GetSeldaRixDrivePath_WithErrorMessage to get it.
                return GetSeldaRixDrivePath_Windows(out _);
            }
        }

        public string GetSeldaRixDrivePath_WithErrorMessage(out string? getDrivesFailed_ExMessage)
        {
            // On Linux the message stays null even when no drive is found, so null does not mean
            // the drive exists.
            getDrivesFailed_ExMessage = null;
            if (IsLinux)
                return GetSeldaRixDrivePath_Linux();
            else
                return GetSeldaRixDrivePath_Windows(out getDrivesFailed_ExMessage);
        }

        private string? GetSeldaRixDrivePath_New_Windows()
        {
            // Any exception, whether from GetDrives or from reading one drive's VolumeLabel,
            // leaves the whole loop and triggers the letter-by-letter fallback; a match returns
            // the root name such as "E:\\".
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.VolumeLabel.ToLower() == SeldaRixVolumeLabel.ToLower())
                    return di.Name;
            }

            return null;
        }

        private string? GetSeldaRixDrivePath_Old_Windows()
        {
            //fallback если есть проблемы с System.IO.DriveInfo.GetDrives в Windows
            for (char ch = 'a'; ch <= 'z'; ch++)
            {
                // Each letter has its own try, so a missing or unreadable letter is skipped; a
                // match returns the lowercase root, for example "e:\\".
                try
                {
                    DriveInfo di = new DriveInfo(ch.ToString());
                    if (di.VolumeLabel.ToLower() == SeldaRixVolumeLabel.ToLower())
                        return ch + ":\\";
                }
                catch { }
            }

            return null;
        }

        private string? GetSeldaRixDrivePath_Windows(out string? getDrivesFailed_ExMessage)
        {
            getDrivesFailed_ExMessage = null;
            try//новый метод
            {
                return GetSeldaRixDrivePath_New_Windows();
            }
            catch (Exception ex)
            {
                // The first method's message is kept even if the fallback then finds the drive, so
                // a non-null message can come with a valid path.
                getDrivesFailed_ExMessage = ex.Message;

                return GetSeldaRixDrivePath_Old_Windows();
            }
        }

        /// <summary>
        /// Each candidate has its own try, so an error on one mount folder does not stop the
        /// others; null means none of the three held a folder with the label.
        /// </summary>
        private string? GetSeldaRixDrivePath_Linux()
        {
            foreach (var dirPath in GetLinuxDefaultMountDirPaths())
            {
                try
                {
                    // The label is used as the mount folder name, for example /media/ZALLARO-VV or
                    // /run/media/<user>/ZALLARO-VV.
                    var mountVolumeLabelSubDir = fileSystemService.Combine(dirPath, SeldaRixVolumeLabel);
                    if (fileSystemService.DirectoryExists(mountVolumeLabelSubDir)) return mountVolumeLabelSubDir;
                }
                catch { }
            }
            return null;
        }
    }
}
