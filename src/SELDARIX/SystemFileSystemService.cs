/*
 * Implements IFileSystemService by forwarding each call directly to the .NET Environment, Path,
 * Directory, File and FileStream APIs.
 */
using System;
using System.IO;

namespace SELDARIX
{
	public sealed class SystemFileSystemService : IFileSystemService
	{
		public string GetApplicationDataPath()
		{
			// The Create option makes the per-user application data folder exist before its path
			// is returned.
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
		}

		public string Combine(params string[] paths)
		{
			return Path.Combine(paths);
		}

		public string[] GetDirectories(string path)
		{
			return Directory.GetDirectories(path);
		}

		public bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}
		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}
		public bool FileExists(string path)
		{
			return File.Exists(path);
		}
		public Stream OpenRead(string path)
		{
			return File.OpenRead(path);
		}
		public Stream OpenWrite(string path, bool append)
		{
			// Append mode writes after any existing content, otherwise the file is created or
			// truncated. Other readers may open the file meanwhile, and the stream uses a
			// 1024-byte buffer.
			return new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read, 1024);
		}
		public void DeleteFile(string path)
		{
			File.Delete(path);
		}

		public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite)
		{
			File.Copy(sourceFileName, destinationFileName, overwrite);
		}
	}
}
