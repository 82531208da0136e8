/*
 * Runs the program's stand code against the simulated HID stand, which the constructor switches on
 * through an environment variable. The higher-level tests run SeldaRix_Works, TemplateWork and the
 * window view models inside OnUiThread, which owns the Avalonia dispatcher until the test cancels
 * the token passed to it. Values captured inside that callback are asserted only after the loop
 * returns. The lower-level tests talk to SeldaRix_UsbHidDevice directly through OpenDevice.
 * FailingOnceDevice and FailingOnceFactory make one chosen device call fail, to check that the
 * code recovers.
 */
using System.Reflection;
using Avalonia.Threading;
using ReportsTemplatesWorks;
using SELDARIX;
using TorvaDor;
using Xunit;

namespace ZALLARO_VV.Tests;

/// <summary>The jobs on the stand, over the simulated stand of stubs/HidApi (ZALLARO_VV_SIMULATED_STAND=1).</summary>
public class StandTests
{
    /// <summary>
    /// The VID/PID pair the stand is looked up by; the simulated stand has to answer to the same
    /// pair.
    /// </summary>
    private const int Vid = 0x0483, Pid = 0x5719;

    /// <summary>
    /// xunit builds a new instance for every test, so the variable is set again before each one.
    /// This matters because the not-found test empties it.
    /// </summary>
    public StandTests() => Environment.SetEnvironmentVariable("ZALLARO_VV_SIMULATED_STAND", "1");

    /// <summary>
    /// Each test gets its own SeldaRix_Works, with its storage in that test's temporary folder.
    /// </summary>
    private static SeldaRix_Works NewSeldaRix(string folder) =>
        new(new StorageWorks(true, null, folder));

    /// <summary>
    /// Runs start on the UI dispatcher until it cancels end, as the window does. Avalonia gives
    /// that dispatcher for good to the first thread that touches it and the stand's waits pump it
    /// (Program.DoEvents), while xunit runs tests on any of its threads: so the test takes it for
    /// its own thread, as the program's Main thread has it, and lets it go at the end.
    /// </summary>
    private static void OnUiThread(Action<CancellationTokenSource> start)
    {
        // The reset method is non-public and reached by reflection. The ! makes the test fail at
        // once if the method is not found.
        var resetDispatcher = typeof(Dispatcher).GetMethod("ResetBeforeUnitTests", BindingFlags.NonPublic | BindingFlags.Static)!;
        resetDispatcher.Invoke(null, null);
        // The one-minute timeout ends the loop if a callback never cancels, so a hang cannot block
        // the whole run.
        var end = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        try
        {
            // The callback is posted rather than called, so start runs inside MainLoop on this
            // thread once the loop is pumping.
            Dispatcher.UIThread.Post(() => start(end));
            Dispatcher.UIThread.MainLoop(end.Token);
        }
        finally
        {
            // The reset runs in finally, so the dispatcher is released even if the loop throws and
            // the next test can claim it from its own thread.
            resetDispatcher.Invoke(null, null);
        }
    }

    private static SeldaRix_UsbHidDevice OpenDevice()
    {
        var device = new SeldaRix_UsbHidDevice(Vid, Pid);
        // findTargetDevice sets isDeviceAttached and LastErrorString. The error text becomes the
        // assertion message if attaching fails.
        device.findTargetDevice();
        Assert.True(device.isDeviceAttached, device.LastErrorString);
        return device;
    }

    [Fact]
    public void TemplateRunSavesTheMeasurementFileWithTheMeasuredValues()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var seldaRix = NewSeldaRix(folder);
        // The measurement file is expected in the reports folder under the temp folder.
        var work = new TemplateWork(seldaRix, "1.0.0.0", Path.Combine(folder, "reports"));
        var template = new Template();
        template.Parameters.Name = "Sensor1";
        template.Parameters.Parameter = Settings.ParameterValues.A;
        template.Parameters.Detector = Settings.DetectorValues.RMS;
        template.Parameters.Interface = Settings.InterfaceValues.U;
        template.Parameters.ChannelDetector = Settings.ChannelDetectorValues.ChRMS;
        template.Parameters.Coefficient = 1;
        template.Parameters.SensorNumber = "1234";
        // One amplitude point and one frequency-response point, both at frequency 80 and amplitude
        // 5.
        template.ReportAmplX.Add(new Measure { Frequency = 80, Amplitude = 5, Tolerance = 10 });
        template.ReportGFCX.Add(new Measure { Frequency = 80, Amplitude = 5, MinusNonLine = -10, PlusNonLine = 10, Tolerance = 1 });
        // The global sensor name starts the saved file's name and is matched by the pattern below.
        Globe.ReportSettings.Sensor = "AP2037";
        TemplateWork_PassedEventArgs? passed = null;
        string? askedTemplate = null;
        // The settings event stands in for the user by handing over the template. The repeat
        // question only records which template it asked about.
        work.ShowSettingsEventAsync += (_, e) => { ((TemplateWork_ShowSettingsEventArgs)e).MainTemplate = template; return Task.CompletedTask; };
        work.NeedDoAgainEventAsync += (_, e) => { askedTemplate = ((TemplateWork_NeedDoAgainEventArgs)e).TemplateName; return Task.CompletedTask; };

        OnUiThread(end =>
        {
            // The passed event marks the end of the run, so it stores the result and stops the
            // loop.
            work.WorkPassedAsync += (_, e) => { passed = (TemplateWork_PassedEventArgs)e; end.Cancel(); return Task.CompletedTask; };
            work.Start();
        });

        // The file name is the sensor from the settings, then the template's sensor number, with
        // the rest matched by the wildcard.
        string[] files = Directory.GetFiles(Path.Combine(folder, "reports"), "AP2037 1234 *.csv");
        var report = Report.LoadFromFile(Assert.Single(files), out _);
        Directory.Delete(folder, true);
        Assert.NotNull(passed);
        Assert.Equal((true, null, null), (passed.IsSuccessful, passed.AlgorythmErrorExMessage, passed.MeasureFileSaveErrorExMessage));
        Assert.Equal("Sensor1", askedTemplate);
        // Fixed is the set amplitude read back exactly. Measured may differ from 5 by up to 0.01.
        Assert.Equal(5, report.ReportAmplX[0].Fixed);
        Assert.Equal(5, report.ReportAmplX[0].Measured, 0.01);
        Assert.Equal(5, report.ReportGFCX[0].Measured, 0.01);
    }

    [Fact]
    public void RemoteControlAppliesFrequencyAmplitudeAndChannelSettingsToTheStand()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var seldaRix = NewSeldaRix(folder);
        var viewModel = new RemoteControlWindowViewModel(seldaRix);
        bool connected = false;
        (double, double, Settings.InterfaceValues)? stand = null;

        // As in the window, all runs on the UI thread, the readouts poll included.
        OnUiThread(async end =>
        {
            // InitializeAsync returns whether the connection to the stand succeeded.
            connected = await viewModel.InitializeAsync();
            await Task.Delay(2000); // past the settings push that follows the connection
            viewModel.SelectedParameterItem = Settings.ParameterItems[0];
            // The final assert expects interface U from list item 2.
            viewModel.SelectedInterfaceItem = Settings.InterfaceItems[2];
            viewModel.Frequency = 160m;
            viewModel.ApplyFrequencyCommand.Execute(null);
            viewModel.Amplitude = 7.5m;
            viewModel.ApplyAmplitudeCommand.Execute(null);
            // This status text shows the amplitude was sent to the device. The end token bounds
            // the wait.
            while (viewModel.StatusText != "Амплитуда отправлена на прибор." && !end.IsCancellationRequested)
                await Task.Delay(100);
            // Dispose ends the view model's use of the stand before the test reads the stand
            // directly.
            viewModel.Dispose();
            await Task.Delay(500);
            seldaRix.Connect();
            // The values are read from the stand itself, not from the view model, which proves the
            // settings reached it.
            stand = (seldaRix.ReadFreq(), seldaRix.ReadFixedValue(100), seldaRix.ReadSettings().Interface);
            end.Cancel();
        });
        Directory.Delete(folder, true);

        Assert.True(connected);
        Assert.Equal((160.0, 7.5, Settings.InterfaceValues.U), stand);
    }

    [Fact]
    public void RemoteControlOffersTheIcpCurrentRightAfterConnectingToAnIcpInputAndReadsItBack()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var seldaRix = NewSeldaRix(folder);
        var viewModel = new RemoteControlWindowViewModel(seldaRix);
        bool offered = false;
        // Records whether IsCurrentIcpEnabled ever turned true, because its value may change again
        // before the test checks it.
        viewModel.PropertyChanged += (_, e) => offered |= e.PropertyName == nameof(viewModel.IsCurrentIcpEnabled) && viewModel.IsCurrentIcpEnabled;

        OnUiThread(async end =>
        {
            // The stand is set to ICP input with current I6 and disconnected before the view model
            // connects, so the view model finds ICP already selected.
            seldaRix.Connect();
            seldaRix.UpdateSettings(new Settings { Detector = Settings.DetectorValues.Amplitude, Parameter = Settings.ParameterValues.V,
                Interface = Settings.InterfaceValues.ICP, CurrentICP = Settings.CurrentICPValues.I6, ChannelDetector = Settings.ChannelDetectorValues.ChRange });
            seldaRix.Disconnect_NoExcept();
            await viewModel.InitializeAsync();
            await Task.Delay(1000); // past the settings push that follows the connection
            viewModel.Dispose();
            end.Cancel();
        });
        Directory.Delete(folder, true);

        Assert.True(offered);
        // Current I6 shows in the view model as the item "6".
        Assert.Equal("6", viewModel.SelectedCurrentIcpItem);
    }

    [Fact]
    public void TrialApplyNowEnablesOnceConnectedAndSetsAFrequencyWithinTheRange()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var seldaRix = NewSeldaRix(folder);
        var viewModel = new TrialWindowViewModel(seldaRix) { FrequencyFrom = 60m, FrequencyTo = 200m };
        bool enabledBefore = true, reEnabled = false;
        double? frequency = null;
        // Records whether the command ever became executable, since one check at the end could
        // miss it.
        viewModel.ApplyRandomNowCommand.CanExecuteChanged += (_, _) => reEnabled |= viewModel.ApplyRandomNowCommand.CanExecute(null);

        OnUiThread(async end =>
        {
            // Before connecting, the command has to be disabled.
            enabledBefore = viewModel.ApplyRandomNowCommand.CanExecute(null);
            await viewModel.InitializeAsync();
            await Task.Delay(2000); // past the settings push that follows the connection
            viewModel.ApplyRandomNowCommand.Execute(null);
            // "-" is shown until a frequency has been applied, so the loop waits for the first
            // real value.
            while (viewModel.CurrentFrequencyText == "-" && !end.IsCancellationRequested)
                await Task.Delay(100);
            viewModel.Dispose();
            await Task.Delay(500);
            seldaRix.Connect();
            frequency = seldaRix.ReadFreq();
            end.Cancel();
        });
        Directory.Delete(folder, true);

        Assert.False(enabledBefore);
        Assert.True(reEnabled);
        Assert.InRange(frequency!.Value, 60, 200);
    }

    [Fact]
    public void FrequencyGoesInTenthsOfHertzAndAmplitudeTimesTheMultiplierBothCutTowardZero()
    {
        var device = OpenDevice();

        // 50.37 Hz is stored as 503 tenths and reads back as 50.3.
        device.SetFreq(50.37);
        // 1.2345 times 1000 is 1234.5, which is cut to 1234 and reads back as 1.234. The value is
        // truncated, not rounded.
        device.SetAmpl(1.2345, 1000);

        Assert.Equal((50.3, 1.234), (device.ReadFreq(), device.ReadFixed(1000)));
        device.Close();
    }

    [Fact]
    public void CompositeValueCarriesVibrationInBit31AndTheAmplitudeBelowIt()
    {
        var device = OpenDevice();
        // Amplitude 3 with multiplier 100 sits below bit 31 of the composite value.
        device.SetAmpl(3, 100);
        device.TurnOff_NoExcept();

        Assert.False(device.IsVibrReallyOn());
        Assert.Equal(3, device.ReadFixed(100));
        // Toggling flips only bit 31, so the amplitude reads back as 3 in both states.
        device.ToggleVibrStartStop();
        Assert.True(device.IsVibrReallyOn());
        Assert.Equal(3, device.ReadFixed(100));
        device.TurnOff_NoExcept();
        Assert.False(device.IsVibrReallyOn());
        device.Close();
    }

    [Theory]
    [InlineData(true, (1 << 24) | 9, (1 << 23) | 9)]
    [InlineData(false, (1 << 23) | 9, (1 << 24) | 9)]
    public void FeedbackBits23And24AreSetFromFeedbackEnabled(bool feedback, int written, int stored)
    {
        var device = OpenDevice();
        device.FeedbackEnabled = feedback;

        // The device rewrites bits 23 and 24 from FeedbackEnabled, whatever was written in them.
        device.SetControlRegister(written);

        Assert.Equal(stored, device.ReadControlRegister());
        device.Close();
    }

    [Theory]
    [InlineData(Settings.InterfaceValues.ICP, Settings.CurrentICPValues.I6, Settings.CurrentICPValues.I6)]
    [InlineData(Settings.InterfaceValues.I420, Settings.CurrentICPValues.I6, Settings.CurrentICPValues.Unknown)]
    public void ChannelSettingsGoToTheControlRegisterAndReadBack(Settings.InterfaceValues input, Settings.CurrentICPValues current, Settings.CurrentICPValues currentReadBack)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var seldaRix = NewSeldaRix(folder);
        var settings = new Settings
        {
            Detector = Settings.DetectorValues.Amplitude,
            Parameter = Settings.ParameterValues.V,
            Interface = input,
            CurrentICP = current,
            ChannelDetector = Settings.ChannelDetectorValues.ChRange
        };
        Settings? read = null, afterUnknown = null;
        Exception? unknownError = null;

        OnUiThread(end =>
        {
            seldaRix.Connect();
            seldaRix.UpdateSettings(settings);
            read = seldaRix.ReadSettings();
            // An Unknown parameter has to be rejected: UpdateSettings throws, and the stand keeps
            // V.
            settings.Parameter = Settings.ParameterValues.Unknown;
            // Record.Exception catches the throw so the callback still reaches Cancel.
            unknownError = Record.Exception(() => seldaRix.UpdateSettings(settings));
            afterUnknown = seldaRix.ReadSettings();
            end.Cancel();
        });
        Directory.Delete(folder, true);

        Assert.Equal((Settings.DetectorValues.Amplitude, Settings.ParameterValues.V, input, currentReadBack, Settings.ChannelDetectorValues.ChRange),
            (read!.Detector, read.Parameter, read.Interface, read.CurrentICP, read.ChannelDetector));
        Assert.NotNull(unknownError);
        Assert.Equal(Settings.ParameterValues.V, afterUnknown!.Parameter);
    }

    /// <summary>The simulated stand's device, whose call named in FailNext fails once; the calls made are kept.</summary>
    public class FailingOnceDevice : DispatchProxy
    {
        /// <summary>
        /// The real device the calls are passed to. FailingOnceFactory sets it when the stand code
        /// asks for a device.
        /// </summary>
        public ISeldaRixHidDevice Device = null!;
        public string? FailNext;
        public List<string> Calls { get; } = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // Every call is recorded by method name, whether it fails or not, so a test can check
            // which call came last.
            Calls.Add(method!.Name);
            if (method.Name == FailNext)
            {
                // Cleared before throwing, so only the next matching call fails.
                FailNext = null;
                throw new Exception("Ошибка чтения значения с вибростенда");
            }
            // All other calls go to the real device with the same arguments.
            return method.Invoke(Device, args);
        }
    }

    private sealed class FailingOnceFactory(ISeldaRixHidDevice device) : ISeldaRixHidDeviceFactory
    {
        public ISeldaRixHidDevice Create(int vid, int pid)
        {
            ((FailingOnceDevice)(object)device).Device = new SeldaRix_UsbHidDevice(vid, pid);
            return device;
        }
    }

    [Fact]
    public void AFailedDeviceCallFailsOnlyItselfAndTheNextCallsWork()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        // DispatchProxy.Create builds an object that implements the interface and routes every
        // call through FailingOnceDevice.Invoke.
        var device = DispatchProxy.Create<ISeldaRixHidDevice, FailingOnceDevice>();
        var failing = (FailingOnceDevice)(object)device;
        var seldaRix = new SeldaRix_Works(new StorageWorks(true, null, folder), new FailingOnceFactory(device));
        Exception? averagingError = null, setFreqError = null;
        double? frequency = null;

        OnUiThread(end =>
        {
            seldaRix.Connect();
            seldaRix.SetFreq(80);
            // A failed ReadMeasure makes averaging fail with the program's own message.
            failing.FailNext = nameof(ISeldaRixHidDevice.ReadMeasure);
            averagingError = Record.Exception(() => seldaRix.ReadMeasuredWithAveraging());
            // A failed SetFreq to 160 must leave the stand at 80, and the calls after it on the
            // same link must still work.
            failing.FailNext = nameof(ISeldaRixHidDevice.SetFreq);
            setFreqError = Record.Exception(() => seldaRix.SetFreq(160));
            seldaRix.ReadMeasuredWithAveraging();
            frequency = seldaRix.ReadFreq();
            seldaRix.Disconnect_NoExcept();
            end.Cancel();
        });
        Directory.Delete(folder, true);

        Assert.Equal("Не удалось прочитать измеренное значение", averagingError?.Message);
        Assert.NotNull(setFreqError);
        Assert.Equal(80, frequency);
    }

    [Fact]
    public void RemoteControlThatFailsToReadTheSettingsAfterConnectingClosesTheLink()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var device = DispatchProxy.Create<ISeldaRixHidDevice, FailingOnceDevice>();
        var failing = (FailingOnceDevice)(object)device;
        // The first control-register read, which comes while the settings are read after
        // connecting, fails.
        failing.FailNext = nameof(ISeldaRixHidDevice.ReadControlRegister);
        var viewModel = new RemoteControlWindowViewModel(new SeldaRix_Works(new StorageWorks(true, null, folder), new FailingOnceFactory(device)), new RecordingDialogs());
        bool connected = true;

        OnUiThread(async end =>
        {
            connected = await viewModel.InitializeAsync();
            end.Cancel();
        });
        Directory.Delete(folder, true);

        Assert.False(connected);
        // Close is the last device call, so the failed connection left the link closed.
        Assert.Equal("Close", failing.Calls.Last());
    }

    [Fact]
    public void ReadThatGetsNoReportIsAFailure()
    {
        var device = OpenDevice();
        // A 5-byte buffer, and no request was sent before the read.
        byte[] report = new byte[5];

        Assert.False(device.readSingleReportFromDevice(ref report)); // nothing was asked
        device.Close();
    }

    [Fact]
    public void WithoutTheStandConnectingGivesTheProgramsNotFoundText()
    {
        // An empty value turns the simulated stand off, so the lookup finds no device.
        Environment.SetEnvironmentVariable("ZALLARO_VV_SIMULATED_STAND", "");
        var device = new SeldaRix_UsbHidDevice(Vid, Pid);

        device.findTargetDevice();

        Assert.False(device.isDeviceAttached);
        // When no device matches, the lookup leaves its not-found text in LastErrorString.
        Assert.Equal("Устройство ZALLARO-VV не обнаружено в системе (нет HID-устройства с нужным VID/PID)", device.LastErrorString);
    }
}
