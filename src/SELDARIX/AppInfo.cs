using System;
using TorvaDor;

namespace SELDARIX
{
    /// <summary>
    /// Application version and metadata, read from the assembly manifest by default.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>
        /// Settable so another provider can replace the assembly manifest as the source.
        /// </summary>
        public static IAppInfoProvider Current { get; set; } = new AssemblyAppInfoProvider();

        public static string GetCurrentVersionAsString(IAppInfoProvider? provider = null)
        {
            Version ver = (provider ?? Current).Version;
            // Always four parts, e.g. version 1.2 prints as "1.2.-1.-1" because unset parts are
            // -1.
            return $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
        }
    }
}
