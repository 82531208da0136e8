/*
 * Checks a remote text file for a newer release of the named software and, after the user
 * confirms, downloads and starts its installer. The two public entry points set the
 * background/interactive flag that the shared check reads to decide whether to prompt, show
 * dialogs or stay silent. A confirmed, newer version leads into the download step, which raises a
 * cancellable before-close event, streams the installer to the temp folder with progress events,
 * then starts it. Listeners learn results only through the four events, and the last-check stamp
 * and version string persist across calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SELDARIX;

public class UpdateService
{
    private readonly IMessageDialogService _messageDialogService;
    private readonly IFileSystemService _fileSystemService;
    private readonly HttpClient _httpClient;
    private readonly IAppInfoProvider _appInfoProvider;
    private readonly string _softwareName;
    private readonly string _changelogLink;
    private readonly string _changelogLinkText;
    private readonly string _updatesBaseUrl;
    private bool _automaticUpdatesCheckEnabled;
    /// <summary>
    /// When set, a background check that finds a new version prompts the user, unless the saved
    /// values already recorded that version as newer.
    /// </summary>
    private bool _showMessageBoxIsNewVersionJustFound;
    /// <summary>
    /// Set by each public entry point just before the shared check runs; it selects between silent
    /// and dialog-showing behaviour.
    /// </summary>
    private bool _isUpdateCheckRunInBackgroundMode;
    /// <summary>
    /// Reset and recomputed only by the background entry point; true means the saved version string
    /// was already newer than the running version.
    /// </summary>
    private bool _isSavingVarsHasInfoAboutNewVersion;
    private readonly Func<RemoteVersionInfo, Task<bool>> _showUpdateFoundDialogAsync;

    public DateTime LastUpdatesCheckDateStamp { get; private set; }
    public string LastUpdatesCheckVersionString { get; private set; }
    /// <summary>
    /// Becomes true only after the installer process has been started.
    /// </summary>
    public bool IsUpdateStarted { get; private set; }
    public event Action<RemoteVersionInfo>? VersionUpdateCompletedEvent;
    public event Action? UpdateCheckCompletedEvent;
    public event Action<BeforeCloseAppAndUpdateInfo>? BeforeCloseAppAndUpdateEvent;
    public event Action<UpdateProgressInfo>? ProgressChangedEvent;

    public UpdateService(
        string softwareName,
        DateTime lastUpdatesCheckDateStamp,
        string lastUpdatesCheckVersionString,
        bool automaticUpdatesCheckEnabled,
        bool showMessageBoxIsNewVersionJustFound,
        IMessageDialogService? messageDialogService = null,
        IFileSystemService? fileSystemService = null,
        HttpClient? httpClient = null,
        IAppInfoProvider? appInfoProvider = null,
        string? changelogLink = null,
        string? changelogLinkText = null,
        Func<RemoteVersionInfo, Task<bool>>? showUpdateFoundDialogAsync = null,
        string? updatesBaseUrl = null)
    {
        _softwareName = softwareName;
        _updatesBaseUrl = updatesBaseUrl ?? TorvaDor.Globe.DefaultUpdatesBaseUrl;
        _messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();
        _fileSystemService = fileSystemService ?? new SystemFileSystemService();
        _appInfoProvider = appInfoProvider ?? AppInfo.Current;
        _changelogLink = changelogLink;
        _changelogLinkText = changelogLinkText;
        _showUpdateFoundDialogAsync = showUpdateFoundDialogAsync;
        LastUpdatesCheckDateStamp = lastUpdatesCheckDateStamp;
        LastUpdatesCheckVersionString = lastUpdatesCheckVersionString;
        _automaticUpdatesCheckEnabled = automaticUpdatesCheckEnabled;
        _showMessageBoxIsNewVersionJustFound = showMessageBoxIsNewVersionJustFound;
        IsUpdateStarted = false;

        // The User-Agent header is added only if absent, so a supplied client that already carries
        // one keeps it.
        _httpClient = httpClient ?? new HttpClient();
        if (!_httpClient.DefaultRequestHeaders.Contains("User-Agent"))
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "ZALLARO-VV-UpdateChecker");
    }

    /// <summary>
    /// The order matters: saved values are reported first, then a same-day check returns early,
    /// then a known newer version skips the network entirely.
    /// </summary>
    public async Task CheckForUpdates_BackgroundMode_Async(CancellationToken cancellationToken = default)
    {
        if (!_automaticUpdatesCheckEnabled)
            return;

        _isSavingVarsHasInfoAboutNewVersion = false;
        // Replays the saved result to listeners so they can show it without waiting for the
        // network; an unparsable string is skipped and the flag stays false.
        if (!string.IsNullOrEmpty(LastUpdatesCheckVersionString))
        {
            try
            {
                var savedVersion = Version.Parse(LastUpdatesCheckVersionString);
                bool hasInfoAboutNewVersion = savedVersion > _appInfoProvider.Version;
                _isSavingVarsHasInfoAboutNewVersion = hasInfoAboutNewVersion;
                OnVersionUpdateCompletedEvent(new RemoteVersionInfo(savedVersion, hasInfoAboutNewVersion));
            }
            catch
            {
                // Ignore broken local values and continue with a fresh remote check.
            }
        }

        if (IsUpdatesHasBeenCheckedToday())
            return;

        // A newer version is already known, so only the stamp is refreshed to today and completion
        // is signalled, with no prompt and no download.
        if (_isSavingVarsHasInfoAboutNewVersion)
        {
            LastUpdatesCheckDateStamp = DateTime.Today;
            OnUpdateCheckCompletedEvent();
            return;
        }

        _isUpdateCheckRunInBackgroundMode = true;
        await CheckForUpdatesAsync(cancellationToken);
    }

    public async Task CheckForUpdates_InteractiveMode_Async(CancellationToken cancellationToken = default)
    {
        // No enabled or same-day gating applies here; the check always contacts the server.
        _isUpdateCheckRunInBackgroundMode = false;
        await CheckForUpdatesAsync(cancellationToken);
    }

    private async Task CheckForUpdatesAsync(CancellationToken cancellationToken)
    {
        string versionUrl = _updatesBaseUrl + _softwareName + "_version.txt";
        OnProgressChangedEvent(new UpdateProgressInfo("Проверка обновлений", true, true, 0));

        try
        {
            // Cancellation surfaces as OperationCanceledException and ends the check quietly, with
            // no completion event and no dialog.
            string versionText = await _httpClient.GetStringAsync(versionUrl, cancellationToken);
            versionText = versionText.Trim();
            if (versionText.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                versionText = versionText.Substring(1);

            int[] versionParts = Array.ConvertAll(versionText.Split('.'), s => int.Parse(s));
            Version remoteVersion = new(versionParts[0], versionParts[1], versionParts[2], versionParts[3]);
            bool hasInfoAboutNewVersion = remoteVersion > _appInfoProvider.Version;

            RemoteVersionInfo remoteVersionInfo = new(remoteVersion, hasInfoAboutNewVersion);
            LastUpdatesCheckDateStamp = remoteVersionInfo.DateStamp;
            LastUpdatesCheckVersionString = remoteVersionInfo.VersionString;
            OnVersionUpdateCompletedEvent(remoteVersionInfo);

            if (hasInfoAboutNewVersion)
            {
                // Interactive checks always offer the update. Background checks offer it only when
                // the show flag is on and the saved values did not already know of this version.
                if (!_isUpdateCheckRunInBackgroundMode ||
                    ((!_isSavingVarsHasInfoAboutNewVersion) && _showMessageBoxIsNewVersionJustFound))
                {
                    OnProgressChangedEvent(new UpdateProgressInfo("Подготовка обновления", true, true, 0));
                    // A started update returns here, so the completion event is skipped; a
                    // declined or failed update falls through to raise it.
                    if (await RunUpdateAsync(remoteVersionInfo, cancellationToken))
                        return;
                }
            }
            else
            {
                if (!_isUpdateCheckRunInBackgroundMode)
                {
                    await _messageDialogService.ShowInfoAsync("Информация", "Вы используете актуальную версию v" + _appInfoProvider.Version.ToString(4));
                }
            }

            OnUpdateCheckCompletedEvent();
        }
        catch (OperationCanceledException)
        {
            // User cancelled update check.
        }
        catch (Exception ex)
        {
            // A failed check still raises the version event, carrying the error text. Only
            // background mode also raises completion; interactive mode shows the error dialog
            // instead.
            RemoteVersionInfo failedVersionInfo = new(ex.Message);
            OnVersionUpdateCompletedEvent(failedVersionInfo);
            if (!_isUpdateCheckRunInBackgroundMode)
                await _messageDialogService.ShowErrorAsync("Ошибка", "Не удалось проверить обновления: " + ex.Message);
            else
                OnUpdateCheckCompletedEvent();
        }
        finally
        {
            // Runs on every path, including a started update and cancellation, to clear the
            // progress display.
            OnProgressChangedEvent(new UpdateProgressInfo(string.Empty, false, true, 0));
        }
    }

    /// <summary>
    /// Returns true only when the installer process was started. A declined prompt, a cancelled
    /// before-close event, a download cancellation or any error returns false.
    /// </summary>
    private async Task<bool> RunUpdateAsync(RemoteVersionInfo remoteVersionInfo, CancellationToken cancellationToken)
    {
        bool confirmed = false;
        // A supplied dialog delegate replaces the built-in yes/no question.
        if (_showUpdateFoundDialogAsync is not null)
            confirmed = await _showUpdateFoundDialogAsync(remoteVersionInfo);
        else
            confirmed = await _messageDialogService.AskQuestionAsync("Информация", "Доступна новая версия приложения v" + remoteVersionInfo.VersionString + "\nЗапустить обновление? (приложение будет закрыто)");
        if (!confirmed)
            return false;

        BeforeCloseAppAndUpdateInfo beforeCloseInfo = new();
        // Handlers can set Cancel to stop the update before anything is downloaded.
        OnBeforeCloseAppAndUpdateEvent(beforeCloseInfo);
        if (beforeCloseInfo.Cancel)
            return false;

        string assetName = "setup_" + _softwareName + ".exe";
        // The local file name carries no version, while the download URL does, so each update
        // reuses the same temp path.
        string localPath = Path.Combine(Path.GetTempPath(), assetName);
        string versionedAssetName = $"setup_{_softwareName}_v{remoteVersionInfo.VersionString}.exe";
        string url = _updatesBaseUrl + versionedAssetName;

        try
        {
            OnProgressChangedEvent(new UpdateProgressInfo("Загрузка обновления: 0%", true, false, 0));
            // Reading starts once the headers arrive, so the body streams in chunks instead of
            // being buffered whole.
            using (HttpResponseMessage response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                response.EnsureSuccessStatusCode();

                using (Stream fs = _fileSystemService.OpenWrite(localPath, append: false))
                using (Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken))
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    long totalRead = 0;
                    long? totalLength = response.Content.Headers.ContentLength;
                    while ((read = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) > 0)
                    {
                        await fs.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                        totalRead += read;
                        // Percentages are reported only when the server sends a positive
                        // Content-Length. For a 40,960,000-byte body, after 250 full 81,920-byte
                        // chunks totalRead*100/total = 50%. The long arithmetic avoids overflow,
                        // and Min caps the value at 100.
                        if (totalLength.HasValue && totalLength.Value > 0)
                        {
                            int progressPercent = (int)Math.Min(100, (totalRead * 100) / totalLength.Value);
                            OnProgressChangedEvent(new UpdateProgressInfo($"Загрузка обновления: {progressPercent}%", true, false, progressPercent));
                        }
                    }
                }
            }

            // Sent even when the length was unknown, so listeners always see completion.
            OnProgressChangedEvent(new UpdateProgressInfo("Загрузка обновления: 100%", true, false, 100));
            if (!_fileSystemService.FileExists(localPath))
            {
                await _messageDialogService.ShowErrorAsync("Ошибка", "Загруженный файл не найден");
                return false;
            }

            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                FileName = localPath
            };

            Process.Start(startInfo);
            IsUpdateStarted = true;
            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Ошибка", "Не удалось загрузить или запустить обновление: " + ex.Message);
            return false;
        }
    }

    private bool IsUpdatesHasBeenCheckedToday()
    {
        // Uses <= so a stamp dated later than today also counts as already checked.
        return DateTime.Today <= LastUpdatesCheckDateStamp;
    }

    /// <summary>
    /// These raisers do nothing when no handler is attached.
    /// </summary>
    private void OnVersionUpdateCompletedEvent(RemoteVersionInfo remoteVersionInfo)
    {
        VersionUpdateCompletedEvent?.Invoke(remoteVersionInfo);
    }

    private void OnUpdateCheckCompletedEvent()
    {
        UpdateCheckCompletedEvent?.Invoke();
    }

    private void OnBeforeCloseAppAndUpdateEvent(BeforeCloseAppAndUpdateInfo info)
    {
        BeforeCloseAppAndUpdateEvent?.Invoke(info);
    }

    private void OnProgressChangedEvent(UpdateProgressInfo info)
    {
        ProgressChangedEvent?.Invoke(info);
    }
}
