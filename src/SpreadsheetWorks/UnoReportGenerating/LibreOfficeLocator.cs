/*
 * Finds an installed LibreOffice or OpenOffice soffice executable for the current OS by probing
 * fixed install paths, PATH directories and, on Linux, /opt/libreoffice* folders, and returns the
 * first file that exists. The match is then resolved through symbolic links, so a symlink found on
 * PATH yields the real program directory. GetUnoRuntimePath uses that result to look for uno.jar
 * beside the executable. Other operating systems and failed searches give null.
 */
using System;
using System.IO;

namespace SpreadsheetWorks.UnoReportGenerating;

/// <summary>
/// Помогает найти LibreOffice/OpenOffice executable для UNO bootstrap и загрузки env vars.
/// На Linux собирает стандартные пути; на Windows — из PATH и Program Files.
/// </summary>
public static class LibreOfficeLocator
{
    /// <summary>
    /// Ищет LibreOffice executable. Возвращает null, если не найден.
    /// </summary>
    public static string FindLibreOfficeExecutable()
    {
        // Each platform search returns a raw path or null, and ResolveExecutablePath turns null or
        // blank into null, so callers only need to test for null.
        if (OperatingSystem.IsLinux())
            return ResolveExecutablePath(FindOnLinux());

        if (OperatingSystem.IsWindows())
            return ResolveExecutablePath(FindOnWindows());

        return null;
    }

    /// <summary>
    /// Returns the full path of uno.jar in the directory of the resolved executable, or null when
    /// no executable is found or the jar is not there; no other directory is searched.
    /// </summary>
    public static string GetUnoRuntimePath()
    {
        string executable = FindLibreOfficeExecutable();

        if (executable == null)
            return null;

        string runtimeDirectory = Path.GetDirectoryName(executable);

        if (runtimeDirectory != null)
        {
            string candidate = Path.Combine(runtimeDirectory, "uno.jar");

            if (File.Exists(candidate))
                return candidate;
        }

        return null;
    }

    /// <summary>
    /// Поиск на Linux: стандартные пути, затем PATH, затем /opt.
    /// </summary>
    private static string FindOnLinux()
    {
      // Fixed locations are probed in array order before PATH, so a listed install wins over one
      // reachable through PATH.
      string[] commonPaths = 
      {
          "/usr/lib/libreoffice/program/soffice",
          "/usr/lib64/libreoffice/program/soffice",
          "/opt/libreoffice/program/soffice",
          "/opt/libreoffice5.4/program/soffice",
          "/opt/libreoffice6.0/program/soffice",
          "/opt/libreoffice6.1/program/soffice",
          "/opt/libreoffice6.2/program/soffice",
          "/opt/libreoffice6.3/program/soffice",
          "/opt/libreoffice6.4/program/soffice",
          "/opt/libreoffice7.0/program/soffice",
          "/opt/libreoffice7.1/program/soffice",
          "/opt/libreoffice7.2/program/soffice",
          "/opt/libreoffice7.3/program/soffice",
          "/opt/libreoffice7.4/program/soffice",
          "/opt/libreoffice7.5/program/soffice",
          "/opt/libreoffice7.6/program/soffice",
          "/opt/libreoffice10.0/program/soffice"
      };

      foreach (string p in commonPaths)
      {
          if (File.Exists(p))
              return p;
      }

      // PATH is split on the platform separator (':' on Linux), and each entry is joined with the
      // bare name soffice.
      string pathEnv = Environment.GetEnvironmentVariable("PATH");

      if (!string.IsNullOrEmpty(pathEnv))
      {
          string[] pathDirs = pathEnv.Split(Path.PathSeparator);

          foreach (string dir in pathDirs)
          {
              string candidate = Path.Combine(dir, "soffice");
              if (File.Exists(candidate))
                  return candidate;
          }
      }

      // The /opt scan catches every exception, so a missing or unreadable /opt simply ends the
      // search with null.
      try
      {
          string[] dirs = Directory.GetDirectories("/opt", "libreoffice*", SearchOption.TopDirectoryOnly);

          foreach (string d in dirs)
          {
              string candidate = Path.Combine(Path.Combine(d, "program"), "soffice");
              if (File.Exists(candidate))
                  return candidate;
          }
      }
      catch { }

      return null;
    }

    /// <summary>
    /// Поиск на Windows: PATH, затем стандартные install-пути.
    /// </summary>
    private static string FindOnWindows()
    {
        // Windows reverses the Linux order: PATH entries are tried before the fixed Program Files
        // locations.
        string pathEnv = Environment.GetEnvironmentVariable("PATH");
        
        if (!string.IsNullOrEmpty(pathEnv))
        {
            string[] paths = pathEnv.Split(Path.PathSeparator);
            
            foreach (string p in paths)
            {
                string candidate = Path.Combine(p, "soffice.exe");
                if (File.Exists(candidate))
                    return candidate;
            }
        }

        string[] commonWin = 
        {
            @"C:\Program Files\LibreOffice\program\soffice.exe",
            @"C:\Program Files (x86)\LibreOffice\program\soffice.exe",
            @"C:\Program Files\OpenOffice 4\program\soffice.exe"
        };

        foreach (string c in commonWin)
        {
            if (File.Exists(c))
                return c;
        }

        return null;
    }

    private static string ResolveExecutablePath(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
          return null;

      try
      {
          // With returnFinalTarget a chain of links is followed to its last target; a path that is
          // not a link gives null, and the original path is kept.
          FileSystemInfo resolvedTarget = new FileInfo(path).ResolveLinkTarget(returnFinalTarget: true);
          return resolvedTarget?.FullName ?? path;
      }
      catch
      {
          // Any failure while resolving falls back to the unresolved path instead of losing the
          // match.
          return path;
      }
    }
}
