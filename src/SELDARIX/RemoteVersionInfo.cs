using System;

namespace SELDARIX
{
    /// <summary>
    /// The result of one update check: the remote version found today, or the error that ended it.
    /// </summary>
    public sealed class RemoteVersionInfo
    {
        public RemoteVersionInfo(Version version, bool hasInfoAboutNewVersion)
        {
            DateStamp = DateTime.Today;
            VersionString = version.ToString(4);
            HasInfoAboutNewVersion = hasInfoAboutNewVersion;
        }

        public RemoteVersionInfo(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public DateTime DateStamp { get; }
        public string? VersionString { get; }
        public bool HasInfoAboutNewVersion { get; }
        public string? ErrorMessage { get; }
    }

    /// <summary>
    /// Handed to the subscribers before the app closes for an update; any of them may cancel it.
    /// </summary>
    public sealed class BeforeCloseAppAndUpdateInfo
    {
        public bool Cancel { get; set; }
    }
}
