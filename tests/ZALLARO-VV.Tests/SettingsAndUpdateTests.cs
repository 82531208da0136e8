/*
 * Tests that settings are saved and reloaded, and tests the update check. The settings tests fill
 * a SettingsViewModel, save it through AvaloniaSettingsService to a temporary folder, reset
 * Globe.ReportSettings and load it again. The update tests give UpdateService an HttpClient over
 * the in-memory UpdateServer handler, so each request is recorded and answered without a network.
 * RecordingDialogs collects whatever the service tells the user. Every test here shares the static
 * Globe.ReportSettings, which Load replaces.
 */
using System.Net;
using MsBox.Avalonia.Enums;
using SELDARIX;
using TorvaDor;
using Xunit;

namespace ZALLARO_VV.Tests;

public class SettingsAndUpdateTests
{
    /// <summary>
    /// UpdateService is given this base address and UpdateServer matches requests against it. The
    /// two must agree exactly, or the handler answers 404.
    /// </summary>
    private const string BaseUrl = "http://127.0.0.1:8000/software/";

    [Fact]
    public async Task SettingsConfirmedWithOkAreReadBackAtTheNextStart()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        AvaloniaSettingsService.Load(folder);
        var dialogs = new RecordingDialogs();
        var dialog = new SettingsViewModel(() => null, dialogs)
        {
            Sensor = "АР-40",
            Temperature = "21",
            UseBasePointCoeff = false,
            CoefficientText = "2,5",
            Calibration = false,
            DocumentHeaderString = "Лаборатория",
            AutomaticUpdatesCheckEnabled = false,
        };

        Assert.False(await dialog.SaveAsync()); // only '.' separates the decimals
        // The failed save shows exactly one message, the coefficient error.
        Assert.Equal("Неправильно задан коэффициент преобразования", dialogs.Messages.Single());
        dialog.CoefficientText = "2.5";
        Assert.True(await dialog.SaveAsync());
        AvaloniaSettingsService.Save(folder);
        // A fresh instance is installed before Load, so the values compared below come from the
        // file and not from what the first dialog left in memory.
        Globe.ReportSettings = new Globe.reportSettings();
        AvaloniaSettingsService.Load(folder);
        // A new view model takes its fields from the Globe.ReportSettings that Load just filled.
        var reopened = new SettingsViewModel(() => null, new RecordingDialogs());
        Directory.Delete(folder, true);

        Assert.Equal(("АР-40", "21", "2.5", false, "Лаборатория", false),
            (reopened.Sensor, reopened.Temperature, reopened.CoefficientText, reopened.Calibration,
             reopened.DocumentHeaderString, reopened.AutomaticUpdatesCheckEnabled));
        // The dialog never set the update base address, so after the round trip it is still the
        // default.
        Assert.Equal(Globe.DefaultUpdatesBaseUrl, Globe.ReportSettings.UpdatesBaseUrl);
    }

    [Fact]
    public void ChoosingVerificationAlsoUpdatesTheVerificationChoice()
    {
        // Calibration starts true, so the later assignment of false is a real change that raises
        // PropertyChanged.
        var dialog = new SettingsViewModel(() => null, new RecordingDialogs()) { Calibration = true };
        var changed = new List<string?>();
        dialog.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        dialog.Calibration = false;

        // Verif is derived from Calibration, so its listeners must be told when Calibration
        // changes.
        Assert.Contains(nameof(dialog.Verif), changed);
    }

    [Fact]
    public void SettingsFileWrittenBeforeTheUpdateSettingsLoadsWithTheirDefaults()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        // A file that holds only Sensor, with none of the update settings.
        File.WriteAllText(Path.Combine(folder, "Settings.xml"),
            "<?xml version=\"1.0\"?><reportSettings><Sensor>АР-40</Sensor></reportSettings>");

        AvaloniaSettingsService.Load(folder);
        Directory.Delete(folder, true);

        Assert.Equal("АР-40", Globe.ReportSettings.Sensor);
        // Elements missing from the file keep the defaults of reportSettings.
        Assert.True(Globe.ReportSettings.AutomaticUpdatesCheckEnabled);
        Assert.Equal("https://updates.example/software/", Globe.ReportSettings.UpdatesBaseUrl);
    }

    [Theory]
    [InlineData("v9.9.9.9", true, null)]
    [InlineData("v1.0.0.0", false, "Вы используете актуальную версию v1.0.0.0")]
    [InlineData(null, false, "Не удалось проверить обновления")]
    public async Task InteractiveCheckAnswersByTheVersionOnTheServer(string? served, bool updateOffered, string? message)
    {
        // A null served version makes UpdateServer answer 404 to every request, which is the
        // failed-check case.
        var server = new UpdateServer(served);
        var dialogs = new RecordingDialogs();
        bool offered = false;
        // The offer callback records that an update was offered and declines it, so no setup is
        // requested afterwards.
        var service = new UpdateService("SELDARIX", DateTime.MinValue, null, true, true, dialogs,
            httpClient: new HttpClient(server),
            showUpdateFoundDialogAsync: _ => { offered = true; return Task.FromResult(false); },
            updatesBaseUrl: BaseUrl);

        await service.CheckForUpdates_InteractiveMode_Async();

        // Only one request, for the version file, because the declined offer fetches no setup.
        Assert.Equal(BaseUrl + "SELDARIX_version.txt", Assert.Single(server.Requests));
        Assert.Equal(updateOffered, offered);
        if (message == null)
            Assert.Empty(dialogs.Messages);
        else
            Assert.StartsWith(message, Assert.Single(dialogs.Messages));
        Assert.Equal(served?.TrimStart('v'), service.LastUpdatesCheckVersionString);
        // The date stamp moves to today only when the server answered. A failed check leaves it at
        // MinValue.
        Assert.Equal(served == null ? DateTime.MinValue : DateTime.Today, service.LastUpdatesCheckDateStamp);
    }

    [Fact]
    public async Task AcceptedUpdateIsDownloadedAndItsSetupStarted()
    {
        var server = new UpdateServer("v9.9.9.9");
        var dialogs = new RecordingDialogs();
        var service = new UpdateService("SELDARIX", DateTime.MinValue, null, true, true, dialogs,
            httpClient: new HttpClient(server),
            showUpdateFoundDialogAsync: _ => Task.FromResult(true),
            updatesBaseUrl: BaseUrl);

        await service.CheckForUpdates_InteractiveMode_Async();

        // The accepted offer makes a second request for the setup, whose name is built from the
        // served version.
        Assert.Equal(BaseUrl + "setup_SELDARIX_v9.9.9.9.exe", server.Requests[1]);
        // The downloaded setup is written to the temp folder under a name without the version.
        Assert.Equal(UpdateServer.Setup, File.ReadAllText(Path.Combine(Path.GetTempPath(), "setup_SELDARIX.exe")));
        if (OperatingSystem.IsLinux())
        {
            // A Windows setup cannot be started here: the program says so.
            Assert.False(service.IsUpdateStarted);
            // On Linux the failure reaches the user as a single message.
            Assert.StartsWith("Не удалось загрузить или запустить обновление", Assert.Single(dialogs.Messages));
        }
    }

    [Theory]
    [InlineData(true, 1, "v9.9.9.9", 1, true)]
    [InlineData(true, 1, "v1.0.0.0", 1, false)]
    [InlineData(true, 1, null, 1, false)]
    [InlineData(true, 0, "v9.9.9.9", 0, false)]
    [InlineData(false, 1, "v9.9.9.9", 0, false)]
    public async Task BackgroundCheckAsksTheServerOnceADayWhenEnabledAndSaysNothingUnlessNewer(
        bool enabled, int daysSinceLastCheck, string? served, int expectedRequests, bool updateOffered)
    {
        var server = new UpdateServer(served);
        var dialogs = new RecordingDialogs();
        bool offered = false;
        var service = new UpdateService("SELDARIX", DateTime.Today.AddDays(-daysSinceLastCheck), "1.0.0.0", enabled, true, dialogs,
            httpClient: new HttpClient(server),
            showUpdateFoundDialogAsync: _ => { offered = true; return Task.FromResult(false); },
            updatesBaseUrl: BaseUrl);

        await service.CheckForUpdates_BackgroundMode_Async();

        Assert.Equal(expectedRequests, server.Requests.Count);
        Assert.Equal(updateOffered, offered);
        // Unlike the interactive check, the background check shows no message, whether the version
        // is current or the check failed.
        Assert.Empty(dialogs.Messages);
    }

    /// <summary>Answers as the update server does: the version file and the setup it names, 404 otherwise.</summary>
    private sealed class UpdateServer(string? version) : HttpMessageHandler
    {
        public const string Setup = "setup";
        public List<string> Requests { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The full absolute URL is compared below and recorded for the tests.
            string url = request.RequestUri!.ToString();
            Requests.Add(url);
            // With a version set, only two exact URLs get an answer. The version file returns the
            // version plus a newline, and the setup returns the Setup text. Any other URL, or a
            // null version, gets 404.
            string? body = version == null ? null
                : url == BaseUrl + "SELDARIX_version.txt" ? version + "\n"
                : url == BaseUrl + "setup_SELDARIX_" + version + ".exe" ? Setup
                : null;
            return Task.FromResult(body == null
                ? new HttpResponseMessage(HttpStatusCode.NotFound)
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) });
        }
    }
}
