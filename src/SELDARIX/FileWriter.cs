/*
 * Writes lines of text to one file at a time through a stream from IFileSystemService, encoded
 * with code page 1251. A caller first connects with CreateAndConnectToFile or
 * ConnectToExistingFile, then calls AddLinesToFile, then CloseFile, which also allows connecting
 * again.
 */
using System;
using System.IO;
using System.Text;

namespace SELDARIX
{
	public class FileWriter
	{
		Stream WriteStream;
		StreamWriter TextWriter;
		private readonly IFileSystemService fileSystemService;

		public FileWriter(IFileSystemService fileSystemService = null)
		{
			this.fileSystemService = fileSystemService ?? new SystemFileSystemService();
			WriteStream = null;
			TextWriter = null;
		}

		public Stream BaseStream
		{
			get { return WriteStream; }
		}

		public void CreateAndConnectToFile(string filePath)
		{
			if (TextWriter == null)
			{
				try
				{
					// Opening in create mode creates or empties the file, and it is then reopened
					// in append mode for writing.
					WriteStream = fileSystemService.OpenWrite(filePath, false); // create file
					WriteStream.Close();
					WriteStream = fileSystemService.OpenWrite(filePath, true); // connect to existing file
					TextWriter = new StreamWriter(WriteStream, Encoding.GetEncoding(1251));
				}
				catch (Exception)
				{
					// Resets both fields so a later connect attempt is not refused, then rethrows.
					CloseFile();
					throw;
				}
			}
			else
			{
				throw new Exception("LogFileWriter.CreateAndConnectToFile(): File already opened and not closed.");
			}
		}

		public void ConnectToExistingFile(string filePath)
		{
			if (TextWriter == null)
			{
				try
				{
					WriteStream = fileSystemService.OpenWrite(filePath, true); // connect to existing file
					TextWriter = new StreamWriter(WriteStream, Encoding.GetEncoding(1251));
				}
				catch (Exception)
				{
					CloseFile();
					throw;
				}
			}
			else
			{
				throw new Exception("LogFileWriter.CreateAndConnectToFile(): File already opened and not closed.");
			}
		}
		public void CloseFile()
		{
			// Errors while closing are swallowed, and both fields are cleared regardless.
			try
			{
				if (TextWriter != null)
				{
					TextWriter.Close();
				}
				if (WriteStream != null)
				{
					WriteStream.Close();
				}
			}
			catch
			{
			}
			TextWriter = null;
			WriteStream = null;
		}

		public void AddLinesToFile(string[] lines)
		{
			// Requires an open connection, and the lines are flushed together after the loop.
			for (int i = 0; i < lines.Length; i++)
			{
				TextWriter.WriteLine(lines[i]);
			}
			TextWriter.Flush();
		}
	}
}
