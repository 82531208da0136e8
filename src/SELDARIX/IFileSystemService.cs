/*
 * Puts file system access behind one interface: the application data path, path joining, listing
 * and creating directories, and checking, streaming, deleting and copying files.
 */
namespace SELDARIX
{
    public interface IFileSystemService
    {
        string GetApplicationDataPath();
        string Combine(params string[] paths);

        string[] GetDirectories(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);

        bool FileExists(string path);
        Stream OpenRead(string path);
        Stream OpenWrite(string path, bool append);
        void DeleteFile(string path);
        void CopyFile(string sourceFileName, string destinationFileName, bool overwrite);
    }
}
