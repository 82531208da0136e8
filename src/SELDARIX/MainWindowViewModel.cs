/*
 * Main-window view model: binds menu and toolbar actions to async handlers that edit, validate,
 * save and write test templates, run or pause template work, and turn measurement files into PDF
 * protocols. Template data lives in TemplateControls; the *Base methods move it between controls
 * and Template objects and throw wrapped exceptions, which the async wrappers catch and show
 * through the message dialog service. Protocol generation runs LoadReportFromPathAsync for each
 * chosen file and then GenerateProtocolAsync, which fills a spreadsheet document from the injected
 * factory and exports it to PDF. The constructor subscribes to TemplateWorkView events so that
 * settings, progress and end-of-work reports raised during a run open windows and dialogs here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using TorvaDor;
using ReportGenerating;
using ReportsTemplatesWorks;
using static ReportsTemplatesWorks.Settings;
using SpreadsheetWorks;
using System.Diagnostics;

namespace SELDARIX;

/// <summary>
/// Dialogs, file pickers and spreadsheet creation go through injected services. The rest of the
/// instance state is window references, lazily built commands and lazily built history stores.
/// </summary>
public class MainWindowViewModel : MainWindowWM
{
    private readonly IMessageDialogService _messageDialogService;
    private readonly IFileDialogService _fileDialogService;
    /// <summary>
    /// Called again for every picker request, so it can start returning a provider after
    /// construction; a null result makes the open picker give an empty array and the save picker
    /// give null.
    /// </summary>
    private readonly Func<IStorageProvider?> _storageProviderGetter;
    /// <summary>
    /// May be null; it is only passed on to the settings and about view models.
    /// </summary>
    private readonly UpdateService? _updateService;
    private readonly ISpreadsheetDocumentFactory _spreadsheetDocumentFactory;
    /// <summary>
    /// Backing field for the RecentValuesStore property, which builds the store on first access.
    /// </summary>
    private RecentValuesStore? _recentValuesStore;
    private ProtocolNumberHistoryStore? _protocolNumberHistoryStore;
    /// <summary>
    /// Owner for modal windows. Without it, the management and trial windows open modeless, while
    /// the settings and about windows are built but never shown.
    /// </summary>
    private Window? _parentWindow;
    /// <summary>
    /// Built on the first show request and reset to null by its Closed handler, so a closed
    /// progress window is rebuilt next time while a hidden one is reused.
    /// </summary>
    private ProgressWindow? _progressWindow;
    /// <summary>
    /// Holds at most one open help window; ShowHelpAsync activates it instead of opening a second
    /// one.
    /// </summary>
    private HelpWindow? _helpWindow;
    /// <summary>
    /// Command backing fields: each property builds its RelayCommand on first read and returns the
    /// cached instance afterwards, so every binding shares one command object.
    /// </summary>
    private RelayCommand? _newTemplateCommand;
    private RelayCommand? _openTemplateCommand;
    private RelayCommand? _saveTemplateCommand;
    private RelayCommand? _writeTemplateCommand;
    private RelayCommand? _readResultCommand;
    private RelayCommand? _openReportsFolderCommand;
    private RelayCommand? _throughChannelsProtocolCommand;
    private RelayCommand? _exitCommand;
    private RelayCommand? _managementCommand;
    private RelayCommand? _trialCommand;
    private RelayCommand? _workByTemplateCommand;
    private RelayCommand? _settingsCommand;
    private RelayCommand? _helpCommand;
    private RelayCommand? _aboutCommand;
    private RelayCommand? _startCommand;
    private RelayCommand? _pauseCommand;
    private RelayCommand? _validateCommand;

    /// <summary>
    /// Parameterless form: the storage provider getter always returns null, so every file picker
    /// acts as cancelled, and all services fall back to the defaults chosen in the main
    /// constructor.
    /// </summary>
    public MainWindowViewModel()
        : this(
            static () => null,
            null,
            null,
            null,
            null,
            null)
    {
    }

    public MainWindowViewModel(
        Func<IStorageProvider?> storageProviderGetter,
        Window? parentWindow = null,
        IMessageDialogService? messageDialogService = null,
        IFileDialogService? fileDialogService = null,
        UpdateService? updateService = null,
        ISpreadsheetDocumentFactory? spreadsheetDocumentFactory = null)
    {
        _parentWindow = parentWindow;
        _storageProviderGetter = storageProviderGetter;
        // Missing services are replaced with Avalonia-based defaults; the update service is the
        // only one that may remain null.
        _messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();
        _fileDialogService = fileDialogService ?? new AvaloniaFileDialogService();
        _updateService = updateService;
        _spreadsheetDocumentFactory = spreadsheetDocumentFactory ?? new SpreadsheetDocumentFactory();

        
        // Binding fields are initialised before the handlers are attached and before
        // NewTemplateBase fills the controls.
        TemplateWorkView.InitForBindingFields();
        TemplateWorkView.TemplateChanged += TemplateWorkView_TemplateChanged;
        TemplateWorkView.ShowSettingsEventAsync += TemplateWorkView_ShowSettingsEventAsync;
        TemplateWorkView.ShowProgressEvent += TemplateWorkView_ShowProgressEvent;
        TemplateWorkView.WorkPassedAsync += TemplateWorkView_WorkPassedAsync;

        
        // Seeds the controls with an empty template and phantom rows; NewTemplateBase rethrows
        // failures, so an error here escapes the constructor.
        NewTemplateBase();
    }

    /// <summary>
    /// Both stores keep XML files under the application data folder and are shared by every
    /// settings window opened from here, including those opened through TemplateWorkView events.
    /// </summary>
    private RecentValuesStore RecentValuesStore =>
        _recentValuesStore ?? (_recentValuesStore = new RecentValuesStore(
            StorageWorks.Combine(StorageWorks.AppDataStorage_Path, "RecentValues.xml")));

    private ProtocolNumberHistoryStore ProtocolNumberHistoryStore =>
        _protocolNumberHistoryStore ?? (_protocolNumberHistoryStore = new ProtocolNumberHistoryStore(
            StorageWorks.Combine(StorageWorks.AppDataStorage_Path, "ProtocolNumbersHistory.xml")));

    /// <summary>
    /// Each command property follows one pattern: an async lambda awaits the matching handler, and
    /// each handler shows its own errors.
    /// </summary>
    public RelayCommand NewTemplateCommand =>
        _newTemplateCommand ?? (_newTemplateCommand = new RelayCommand(async () =>
        {
            await NewTemplateAsync();
        }));

    public RelayCommand OpenTemplateCommand =>
        _openTemplateCommand ?? (_openTemplateCommand = new RelayCommand(async () =>
        {
            await OpenTemplateAsync();
        }));

    public RelayCommand SaveTemplateCommand =>
        _saveTemplateCommand ?? (_saveTemplateCommand = new RelayCommand(async () =>
        {
            await SaveTemplateAsync();
        }));

    public RelayCommand WriteTemplateCommand =>
        _writeTemplateCommand ?? (_writeTemplateCommand = new RelayCommand(async () =>
        {
            await WriteTemplateToDeviceAsync();
        }));

    public RelayCommand ReadResultCommand =>
        _readResultCommand ?? (_readResultCommand = new RelayCommand(async () =>
        {
            await ReadReportAndGenerateProtocolAsync();
        }));

    public RelayCommand OpenReportsFolderCommand =>
        _openReportsFolderCommand ?? (_openReportsFolderCommand = new RelayCommand(async () =>
        {
            await OpenReportsFolderCommandAsync();
        }));

    public RelayCommand ThroughChannelsProtocolCommand =>
        _throughChannelsProtocolCommand ?? (_throughChannelsProtocolCommand = new RelayCommand(async () =>
        {
            await GenerateThroughChannelsProtocolFromFilesAsync();
        }));

    public RelayCommand ExitCommand =>
        _exitCommand ?? (_exitCommand = new RelayCommand(() =>
        {
            ExitApp();
        }));

    public RelayCommand ManagementCommand =>
        _managementCommand ?? (_managementCommand = new RelayCommand(async () =>
        {
            await OpenManagementWindowAsync();
        }));

    public RelayCommand TrialCommand =>
        _trialCommand ?? (_trialCommand = new RelayCommand(async () =>
        {
            await OpenTrialWindowAsync();
        }));

    /// <summary>
    /// Bound to a compile-time constant, so the trial menu is always visible.
    /// </summary>
    public bool IsTrialMenuVisible => TrialMenuEnabled;

    private const bool TrialMenuEnabled = true;

    /// <summary>
    /// WorkByTemplateCommand and StartCommand both run the same start/stop toggle.
    /// </summary>
    public RelayCommand WorkByTemplateCommand =>
        _workByTemplateCommand ?? (_workByTemplateCommand = new RelayCommand(async () =>
        {
            await StartOrStopTemplateWorkAsync();
        }));

    public RelayCommand SettingsCommand =>
        _settingsCommand ?? (_settingsCommand = new RelayCommand(async () =>
        {
            await OpenSettingsWindowAsync();
        }));

    public RelayCommand HelpCommand =>
        _helpCommand ?? (_helpCommand = new RelayCommand(async () =>
        {
            await ShowHelpAsync();
        }));

    public RelayCommand AboutCommand =>
        _aboutCommand ?? (_aboutCommand = new RelayCommand(async () =>
        {
            await ShowAboutAsync();
        }));

    public RelayCommand StartCommand =>
        _startCommand ?? (_startCommand = new RelayCommand(async () =>
        {
            await StartOrStopTemplateWorkAsync();
        }));

    public RelayCommand PauseCommand =>
        _pauseCommand ?? (_pauseCommand = new RelayCommand(async () =>
        {
            await PauseResumeAsync();
        }));

    public RelayCommand ValidateCommand =>
        _validateCommand ?? (_validateCommand = new RelayCommand(async () =>
        {
            // Runs the full check, including the parameter block, as running template work does.
            await CheckDataAsync(true);
        }));

    /// <summary>
    /// Any failure from NewTemplateBase is shown in a dialog rather than thrown.
    /// </summary>
    public async Task NewTemplateAsync()
    {
        try
        {
            NewTemplateBase();
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Ошибка", ("Ошибка при создании шаблона:\n" + ex.Message));
        }
    }

    /// <summary>
    /// The picker allows only one file, so files[0] is the only path used; an empty array means the
    /// user cancelled or no storage provider was available.
    /// </summary>
    public async Task OpenTemplateAsync()
    {
        string[] files = await ShowOpenFileDialogAsync("Укажите файл шаблона", false, new[] { CsvFileTypeFilter });
        if (files.Length == 0)
        {
            return;
        }

        try
        {
            OpenTemplateBase(files[0]);
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Ошибка", ex.Message);
        }
    }

    /// <summary>
    /// Only the tables are checked before saving to a user-chosen path; the parameter block is
    /// checked only for device writes and runs.
    /// </summary>
    public async Task SaveTemplateAsync()
    {
        if (!(await CheckDataAsync(isNeedToCheckSettings: false)))
        {
            return;
        }

        string? path = await ShowSaveFileDialogAsync("Сохранить шаблон", "csv", new[] { CsvFileTypeFilter });
        if (path == null)
        {
            return;
        }

        try
        {
            SaveTemplateBase(path, isNeedTemplateToWriteOnStand: false);
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Ошибка", ex.Message);
        }
    }

    /// <summary>
    /// Writes the current template to the connected stand's drive under templates/&lt;label&gt;.csv
    /// after a full check. The file is built at a temporary path first and then copied over the
    /// destination.
    /// </summary>
    public async Task WriteTemplateToDeviceAsync()
    {
        if (!await CheckDataAsync(isNeedToCheckSettings: true))
        {
            return;
        }

        string seldaRixDrivePath = StorageWorks.GetSeldaRixDrivePath();
        // An empty or whitespace drive path means no stand was found.
        if (string.IsNullOrWhiteSpace(seldaRixDrivePath))
        {
            await _messageDialogService.ShowErrorAsync("Запись шаблона", "Не удалось найти подключённый вибростенд.");
            return;
        }

        // Example: a label "A/B." becomes "A_B" where '/' is an invalid file-name character; a
        // label that ends up empty falls back to "template".
        string fileBaseName = SanitizeFileName(TemplateControls.Params.TextBoxLabel);
        if (string.IsNullOrWhiteSpace(fileBaseName))
        {
            fileBaseName = "template";
        }

        string destinationDir = StorageWorks.Combine(seldaRixDrivePath, "templates");
        try
        {
            Directory.CreateDirectory(destinationDir);
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Запись шаблона", "Не удалось записать шаблон:\n" + ex.Message);
            return;
        }
        string destinationFile = StorageWorks.Combine(destinationDir, fileBaseName + ".csv");
        // Asks before replacing an existing template; answering no ends the write without any
        // change.
        if (File.Exists(destinationFile) && !(await _messageDialogService.AskQuestionAsync("Запись шаблона", "Файл шаблона уже существует. Перезаписать его?")))
        {
            return;
        }

        try
        {
            SaveTemplateBase(StorageWorks.TempCsvFilePath, isNeedTemplateToWriteOnStand: true);
            // The copy overwrites, because an existing file was either confirmed above or was not
            // there.
            StorageWorks.CopyFile(StorageWorks.TempCsvFilePath, destinationFile, overwrite: true);
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Запись шаблона", "Не удалось записать шаблон:\n" + ex.Message);
            return;
        }

        await _messageDialogService.ShowInfoAsync("Запись шаблона", "Шаблон записан на вибростенд.");
    }

    /// <summary>
    /// Builds a single-report protocol from one measurement file. A failed load returns null after
    /// LoadReportFromPathAsync has already shown its message.
    /// </summary>
    public async Task ReadReportAndGenerateProtocolAsync()
    {
        string[] files = await ShowOpenFileDialogAsync("Укажите файл замеров", false, new[] { CsvFileTypeFilter });
        if (files.Length == 0)
        {
            return;
        }

        Report? report = await LoadReportFromPathAsync(files[0]);
        if (report == null)
        {
            return;
        }

        // The X amplitude list must be sorted before Get420CurrentAtZeroAmpl scans it, so the
        // near-zero point found is the one with the lowest amplitude.
        SortParsedAmplData(report);
        // The suggested name is "Name SensorNumber". If both parts are empty, the trimmed and
        // sanitised result is empty and "protocol" is used.
        string fileName = SanitizeFileName((report.Parameters.Name + " " + report.Parameters.SensorNumber).Trim());
        if (string.IsNullOrWhiteSpace(fileName))
        {
            fileName = "protocol";
        }

        await GenerateProtocolAsync(report, null, Get420CurrentAtZeroAmpl(report), fileName);
    }

    /// <summary>
    /// Combines several measurement files into one through-channels protocol, one file per slot of
    /// ThroughChannelsReport. Any failing file ends the whole operation without a protocol.
    /// </summary>
    public async Task GenerateThroughChannelsProtocolFromFilesAsync()
    {
        string[] files = await ShowOpenFileDialogAsync("Укажите файлы замеров", true, new[] { CsvFileTypeFilter });
        if (files.Length == 0)
        {
            return;
        }

        ThroughChannelsReport chReport = new ThroughChannelsReport();
        ParameterValues parameter = ParameterValues.Unknown;
        DetectorValues detector = DetectorValues.Unknown;
        int channelIndex = 0;
        foreach (string path in files)
        {
            // The check runs before the next file is loaded. With a capacity of 2 and three files
            // chosen, two are loaded and the third file triggers the error.
            if (channelIndex >= chReport.Ampls.Length)
            {
                await _messageDialogService.ShowErrorAsync("Протокол сквозных каналов", "Для протокола сквозных каналов можно выбрать не более " + chReport.Ampls.Length + " файлов.");
                return;
            }

            Report? report = await LoadReportFromPathAsync(path);
            if (report == null)
            {
                return;
            }

            // Each file must supply X amplitude, X GFC and base data, because those fill the
            // per-channel arrays below.
            if (report.ReportAmplX == null || report.ReportGFCX == null || report.BaseX == null)
            {
                await _messageDialogService.ShowErrorAsync("Протокол сквозных каналов", "Файл замеров не содержит нужных данных.");
                return;
            }

            // The first file sets the mode and detector; every later file must match both.
            if (parameter == ParameterValues.Unknown)
            {
                parameter = report.Parameters.Parameter;
                detector = report.Parameters.Detector;
            }
            else if (report.Parameters.Parameter != parameter || report.Parameters.Detector != detector)
            {
                await _messageDialogService.ShowErrorAsync("Протокол сквозных каналов", "Выбранные файлы должны иметь одинаковые режим и детектор.");
                return;
            }

            chReport.Ampls[channelIndex] = report.ReportAmplX;
            chReport.GFCs[channelIndex] = report.ReportGFCX;
            chReport.Setts[channelIndex] = report.Parameters;
            chReport.BaseX[channelIndex] = report.BaseX;
            // The index must advance only after all four arrays are written for the slot.
            channelIndex++;
        }

        if (channelIndex == 0)
        {
            return;
        }

        chReport.Parameter = parameter;
        chReport.Detector = detector;
        // The protocol file name comes from the first channel's settings.
        Settings settings = chReport.Setts[0] ?? throw new InvalidOperationException("Файл замеров не содержит данных по первому каналу.");
        string fileName = SanitizeFileName((settings.Name + " " + settings.SensorNumber).Trim());
        if (string.IsNullOrWhiteSpace(fileName))
        {
            fileName = "protocol";
        }

        // No single report exists here, so the value passed is the one Get420CurrentAtZeroAmpl
        // returns for non-I420 reports.
        await GenerateProtocolAsync(null, chReport, -1.005E+08, fileName);
    }

    public void ExitApp()
    {
    }

    public void GoToManagementTab()
    {
        // Selects the second tab of the template-work view.
        TemplateWorkView.TabControl_SelectedIndex = 1;
    }

    /// <summary>
    /// Opens the remote-control window on SeldaRix. With no parent it uses Show, which returns at
    /// once instead of waiting for the window to close.
    /// </summary>
    public async Task OpenManagementWindowAsync()
    {
        try
        {
            RemoteControlWindow remoteControlWindow = new RemoteControlWindow(SeldaRix, _messageDialogService);
            if (_parentWindow != null)
            {
                await remoteControlWindow.ShowDialog(_parentWindow);
            }
            else
            {
                remoteControlWindow.Show();
            }
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Управление", "Не удалось открыть окно управления:\n" + ex.Message);
        }
    }

    /// <summary>
    /// Same pattern as the management window, using the trial window.
    /// </summary>
    public async Task OpenTrialWindowAsync()
    {
        try
        {
            TrialWindow trialWindow = new TrialWindow(SeldaRix, _messageDialogService);
            if (_parentWindow != null)
            {
                await trialWindow.ShowDialog(_parentWindow);
            }
            else
            {
                trialWindow.Show();
            }
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Испытание", "Не удалось открыть окно испытания:\n" + ex.Message);
        }
    }

    public void GoToSettings()
    {
    }

    /// <summary>
    /// Builds a settings view model that uses its own default dialog services but the shared value
    /// stores. Settings are saved to the application data folder only when the dialog result is
    /// exactly true; null or false saves nothing.
    /// </summary>
    public async Task OpenSettingsWindowAsync(bool isFullMode = false, StandReadenParams? standReadenParams = null)
    {
        SettingsViewModel settingsWindowDataContext = new SettingsViewModel(
            _storageProviderGetter,
            messageDialogService: null,
            fileDialogService: null,
            isFullMode: isFullMode,
            standReadenParams: standReadenParams,
            headerImageFilePath: StorageWorks.HeaderImageFilePath,
            updateService: _updateService,
            recentValuesStore: RecentValuesStore,
            protocolNumberHistoryStore: ProtocolNumberHistoryStore);
        SettingsWindow settingsWindow = new SettingsWindow(settingsWindowDataContext, isFullMode, standReadenParams, StorageWorks.HeaderImageFilePath);

        if (_parentWindow != null)
        {
            await settingsWindow.ShowDialog(_parentWindow);
        }

        bool? dialogResult = settingsWindowDataContext.DialogResult;
        if (dialogResult.HasValue && dialogResult.GetValueOrDefault())
        {
            AvaloniaSettingsService.Save(StorageWorks.AppDataStorage_Path);
        }
    }

    /// <summary>
    /// Looks for help/index.html under the application base directory and shows an error when it is
    /// missing.
    /// </summary>
    public async Task ShowHelpAsync()
    {
        string helpFilePath = System.IO.Path.Combine(AppContext.BaseDirectory, "help", "index.html");
        if (!File.Exists(helpFilePath))
        {
            await _messageDialogService.ShowErrorAsync("Справка", "Не найден файл справки:\n" + helpFilePath);
            return;
        }

        // On Linux the file is passed to the shell's default handler instead of being shown in a
        // HelpWindow.
        if (OperatingSystem.IsLinux())
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = helpFilePath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                await _messageDialogService.ShowErrorAsync("Справка", "Не удалось открыть файл справки:\n" + ex.Message);
            }
            return;
        }

        if (_helpWindow != null)
        {
            _helpWindow.Activate();
            return;
        }

        try
        {
            _helpWindow = new HelpWindow(new Uri(helpFilePath));
            // Clearing the field on close lets the next request build a fresh window instead of
            // activating a closed one.
            _helpWindow.Closed += (_, _) => _helpWindow = null;
            if (_parentWindow != null)
            {
                _helpWindow.Show(_parentWindow);
            }
            else
            {
                _helpWindow.Show();
            }
        }
        catch (Exception ex)
        {
            // Cleared so a half-built window is never activated later.
            _helpWindow = null;
            await _messageDialogService.ShowErrorAsync("Справка", "Не удалось открыть справку:\n" + ex.Message);
        }
    }

    public async Task ShowAboutAsync()
    {
        AboutWindow aboutWindow = new AboutWindow(new AboutViewModel(_storageProviderGetter, null, null, null, _updateService));
        if (_parentWindow != null)
        {
            await aboutWindow.ShowDialog(_parentWindow);
        }
    }

    /// <summary>
    /// Toggle: started or running work stops after a confirmation. Idle work starts only if the
    /// full check passes.
    /// </summary>
    public async Task StartOrStopTemplateWorkAsync()
    {
        if (TemplateWorkController.IsRunning || TemplateWorkController.IsStarted)
        {
            if (!(await _messageDialogService.AskQuestionAsync("Подтверждение", "Остановить работу по шаблону?")))
            {
                return;
            }

            TemplateWorkController.Stop();
        }
        else if (await CheckDataAsync(isNeedToCheckSettings: true))
        {
            // The coefficient choice is copied into Globe.ReportSettings before Start, so the run
            // begins with the values currently in the controls.
            Globe.ReportSettings.UseBasePointCoeff = TemplateControls.Params.UseBasePointCoefficientRadioButton;
            Globe.ReportSettings.Coefficient = TemplateControls.Params.GetNumericUpDownCoefficient_AsDouble();
            TemplateWorkController.Start();
        }
    }

    /// <summary>
    /// Does nothing unless work has started. Running work is paused; paused work resumes only when
    /// a table point is selected, which GetCurrentSelectedPoint reports with an index above -1.
    /// </summary>
    public async Task PauseResumeAsync()
    {
        if (!TemplateWorkController.IsStarted)
        {
            return;
        }

        if (TemplateWorkController.IsRunning)
        {
            TemplateWorkController.Pause();
            return;
        }

        TemplateWorkView.GetCurrentTab();
        if (TemplateWorkView.GetCurrentSelectedPoint() > -1)
        {
            TemplateWorkController.Resume();
        }
        else
        {
            await _messageDialogService.ShowInfoAsync("Предупреждение", "Выберите точку в таблице для продолжения работы");
        }
    }

    /// <summary>
    /// A new filter object is built on every read.
    /// </summary>
    private FilePickerFileType CsvFileTypeFilter =>
        new("Файл (*.csv)")
        {
            Patterns = new[] { "*.csv" }
        };

    /// <summary>
    /// Returns selected paths. An empty array covers both cancellation and a missing storage
    /// provider, and callers treat both as "do nothing".
    /// </summary>
    public async Task<string[]> ShowOpenFileDialogAsync(string title, bool allowMultiple, FilePickerFileType[] fileTypeFilter, string? suggestedFileName = null)
    {
        IStorageProvider? storageProvider = _storageProviderGetter();
        if (storageProvider == null)
        {
            return Array.Empty<string>();
        }

        return await _fileDialogService.ShowOpenFileDialogPathsAsync(storageProvider, title, allowMultiple, fileTypeFilter, suggestedFileName);
    }

    /// <summary>
    /// Returns null both on cancel and when no storage provider is available.
    /// </summary>
    public async Task<string?> ShowSaveFileDialogAsync(string title, string defaultExtension, FilePickerFileType[] fileTypeFilter, string? suggestedFileName = null)
    {
        IStorageProvider? storageProvider = _storageProviderGetter();
        if (storageProvider == null)
        {
            return null;
        }

        return await _fileDialogService.ShowSaveFileDialogPathAsync(storageProvider, title, defaultExtension, fileTypeFilter, suggestedFileName);
    }

    /// <summary>
    /// Hands the reports folder to the shell, which opens it with the system's default handler;
    /// failures are shown, not thrown.
    /// </summary>
    public async Task OpenReportsFolderCommandAsync()
    {
        string reportsFolderPath = StorageWorks.AppDataStorageReports_Path;
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = reportsFolderPath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Файлы замеров", "Не удалось открыть папку с файлами замеров:\n" + ex.Message);
        }
    }

    private void TemplateWorkView_TemplateChanged(object? sender, EventArgs e)
    {
        // The event always carries TemplateWork_TemplateChangedEventArgs; other argument types
        // would fail this cast.
        Template template = ((TemplateWork_TemplateChangedEventArgs)e).Template;
        TemplateControls.SetControlsFromTemplate(template);
        // Setting the controls may replace table contents, so the trailing phantom rows are
        // restored afterwards.
        EnsurePhantomRows();
    }

    /// <summary>
    /// Settings requested during template work always open in full mode, with the parameters read
    /// from the stand.
    /// </summary>
    private async Task TemplateWorkView_ShowSettingsEventAsync(object? sender, EventArgs e)
    {
        TemplateWork_ShowSettingsEventArgs args = (TemplateWork_ShowSettingsEventArgs)e;
        SettingsViewModel settingsWindowDataContext = new SettingsViewModel(
            _storageProviderGetter,
            messageDialogService: null,
            fileDialogService: null,
            isFullMode: true,
            standReadenParams: args.StandReadenParams,
            headerImageFilePath: StorageWorks.HeaderImageFilePath,
            updateService: _updateService,
            recentValuesStore: RecentValuesStore,
            protocolNumberHistoryStore: ProtocolNumberHistoryStore);
        SettingsWindow settingsWindow = new SettingsWindow(settingsWindowDataContext, isFullMode: true, args.StandReadenParams, StorageWorks.HeaderImageFilePath);

        if (_parentWindow != null)
        {
            await settingsWindow.ShowDialog(_parentWindow);
        }

        bool? dialogResult = settingsWindowDataContext.DialogResult;
        if (dialogResult.HasValue && dialogResult.GetValueOrDefault())
        {
            AvaloniaSettingsService.Save(StorageWorks.AppDataStorage_Path);
        }

        // MainTemplate is rebuilt from the controls whatever the dialog result was.
        args.MainTemplate = TemplateControls.GetTemplateFromControls(Globe.ReportSettings);
        dialogResult = settingsWindowDataContext.DialogResult;
        // Cancel is true unless DialogResult is exactly true, so a window closed without a result
        // (null) also cancels.
        args.Cancel = true != dialogResult;
    }

    private void TemplateWorkView_ShowProgressEvent(bool show)
    {
        if (show)
        {
            if (_progressWindow == null)
            {
                _progressWindow = new ProgressWindow();
                _progressWindow.Closed += (_, _) => _progressWindow = null;
            }

            _progressWindow.ShowWindow();
            // The message is reset on every show, so text set during an earlier run does not carry
            // over.
            _progressWindow.SetMessage("Подключаюсь к вибростенду...");
        }
        else
        {
            // Hiding keeps the instance for reuse; when no window exists, nothing happens.
            _progressWindow?.HideWindow();
        }
    }

    /// <summary>
    /// Reports end-of-work problems: a save failure is a warning, an algorithm failure is an error,
    /// and if both are set both dialogs are shown in turn.
    /// </summary>
    private async Task TemplateWorkView_WorkPassedAsync(object? sender, EventArgs e)
    {
        TemplateWork_PassedEventArgs args = (TemplateWork_PassedEventArgs)e;
        if (args.MeasureFileSaveErrorExMessage != null)
        {
            await _messageDialogService.ShowWarningAsync("Предупреждение", "Не удалось сохранить файл замеров:\n" + args.MeasureFileSaveErrorExMessage);
        }

        if (args.AlgorythmErrorExMessage != null)
        {
            await _messageDialogService.ShowErrorAsync("Ошибка", "Ошибка алгоритма при работе:\n" + args.AlgorythmErrorExMessage);
        }
    }

    /// <summary>
    /// Resets the controls to a default Template. Any failure is rethrown as a new exception that
    /// keeps only the original message text.
    /// </summary>
    public void NewTemplateBase()
    {
        try
        {
            Template template = new Template();
            TemplateControls.SetControlsFromTemplate(template);
            EnsurePhantomRows();
        }
        catch (Exception ex)
        {
            throw new Exception("Ошибка при создании шаблона:\n" + ex.Message);
        }
    }

    /// <summary>
    /// The two stages are wrapped separately, so the shown message tells a file load failure apart
    /// from a failure while filling the controls.
    /// </summary>
    public void OpenTemplateBase(string filePath)
    {
        Template template;
        try
        {
            template = Template.LoadFromFile(filePath);
        }
        catch (Exception ex)
        {
            throw new Exception("Ошибка при открытии шаблона:\n" + ex.Message);
        }

        try
        {
            TemplateControls.SetControlsFromTemplate(template);
            EnsurePhantomRows();
        }
        catch (Exception ex)
        {
            throw new Exception("Internal error in TemplateControls.SetControlsFromTemplate()\n:" + ex.Message);
        }
    }


    /// <summary>
    /// Removes any phantom rows from each table and appends exactly one
    /// trailing phantom row, as the editing UI expects. Safe to call even
    /// when a table has no rows.
    /// </summary>
    private void EnsurePhantomRows()
    {
        EnsurePhantomAmpl(TemplateControls.DataGridViewAmplX);
        EnsurePhantomAmpl(TemplateControls.DataGridViewAmplY);
        EnsurePhantomAmpl(TemplateControls.DataGridViewAmplZ);
        EnsurePhantomGFC(TemplateControls.DataGridViewGFCX);
        EnsurePhantomGFC(TemplateControls.DataGridViewGFCY);
        EnsurePhantomGFC(TemplateControls.DataGridViewGFCZ);
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift rows not yet visited. Example: [a, P, P] loses
    /// index 2, then index 1, keeps a, and ends as [a, P].
    /// </summary>
    private static void EnsurePhantomAmpl(ObservableCollection_DataGridItemAmpl table)
    {
        for (int index = table.Count - 1; index >= 0; index--)
        {
            if (table[index].IsPhantom)
            {
                table.RemoveAt(index);
            }
        }

        table.Add(new DataGridItemAmpl { IsPhantom = true });
    }

    /// <summary>
    /// Same backward removal and single trailing phantom row as EnsurePhantomAmpl, for GFC tables.
    /// </summary>
    private static void EnsurePhantomGFC(ObservableCollection_DataGridItemGFC table)
    {
        for (int index = table.Count - 1; index >= 0; index--)
        {
            if (table[index].IsPhantom)
            {
                table.RemoveAt(index);
            }
        }

        table.Add(new DataGridItemGFC { IsPhantom = true });
    }

    /// <summary>
    /// Builds a Template from the controls using Globe.ReportSettings and writes it to filePath.
    /// The flag tells SaveToFile whether the file is meant for the stand.
    /// </summary>
    public void SaveTemplateBase(string filePath, bool isNeedTemplateToWriteOnStand)
    {
        Template template;
        try
        {
            template = TemplateControls.GetTemplateFromControls(Globe.ReportSettings);
        }
        catch (Exception ex)
        {
            throw new Exception("Internal error in TemplateControls.SetControlsFromTemplate()\n:" + ex.Message);
        }

        try
        {
            template.SaveToFile(filePath, isNeedTemplateToWriteOnStand);
        }
        catch (Exception ex)
        {
            throw new Exception("Ошибка при сохранении шаблона:\n" + ex.Message);
        }
    }

    /// <summary>
    /// Returns true when everything passes. ValidateTables fills the ref locator as it goes, so
    /// after a throw it identifies the failing table, row and column.
    /// </summary>
    public async Task<bool> CheckDataAsync(bool isNeedToCheckSettings)
    {
        int table = -1;
        int row = -1;
        int col = -1;
        bool? tableType_trueAmpl_falseGFC = null;
        try
        {
            if (isNeedToCheckSettings)
            {
                TemplateControls.ValidateParams();
            }

            TemplateControls.ValidateTables(ref tableType_trueAmpl_falseGFC, ref table, ref row, ref col);
            return true;
        }
        catch (Exception ex)
        {
            // If ValidateParams threw, the table type is still null, so the message has no table
            // header and no cell is looked up.
            await ShowErrorMessage(tableType_trueAmpl_falseGFC, table, col, ex.Message, true);
            if (tableType_trueAmpl_falseGFC.HasValue)
            {
                LookupTableCell(tableType_trueAmpl_falseGFC.Value, table, row, col);
            }

            return false;
        }
    }


    /// <summary>
    /// Checks one edited cell. Amplitude cells also need the coefficient and 4-20 interface flag
    /// read from the controls, while GFC cells are checked alone.
    /// </summary>
    public async Task<bool> CheckCellInputAsync(bool tableType_trueAmpl_falseGFC, int table, int row, int col)
    {
        TemplateControls.Get_Coefficient_IsInterface420(out var coefficient, out var isInterface420);
        try
        {
            if (tableType_trueAmpl_falseGFC)
            {
                // An out-of-range table index makes GetAmplTable or GetGfcTable throw inside this
                // try, so it also ends up as an error dialog and a false result.
                GetAmplTable(table).ValidateCell(row, col, coefficient, isInterface420);
            }
            else
            {
                GetGfcTable(table).ValidateCell(row, col);
            }
        }
        catch (Exception ex)
        {
            await ShowErrorMessage(tableType_trueAmpl_falseGFC, table, col, ex.Message, false);
            LookupTableCell(tableType_trueAmpl_falseGFC, table, row, col);
            return false;
        }

        return true;
    }

    public async Task ShowErrorMessage(bool? tableType_trueAmpl_falseGFC, int table, int col, string exMessage, bool printCheckCellMessage)
    {
        // Header: none when the table type is unknown; "Амплитуда" for true; "АЧХ" for false.
        string header = ((!tableType_trueAmpl_falseGFC.HasValue) ? "" : ("Ошибка в таблице \"" + ((tableType_trueAmpl_falseGFC != true) ? "АЧХ" : "Амплитуда") + "\".\n"));
        // "ParseError" gets its own message naming the column. Every other code is turned into
        // text by Validation, and a period is added.
        if (tableType_trueAmpl_falseGFC.HasValue && exMessage == "ParseError")
        {
            string columnName = Validation.GetTableColumnName(tableType_trueAmpl_falseGFC.Value, col);
            await _messageDialogService.ShowErrorAsync("Ошибка", header + "Значение в столбце \"" + columnName + "\" должно быть числом.");
            return;
        }

        string message = Validation.ProcessErrorCode_InExMessage_And_GetExceptionMessage(exMessage, printCheckCellMessage);
        await _messageDialogService.ShowErrorAsync("Ошибка", header + message + ".");
    }

    /// <summary>
    /// Accepted table values are the Axis enum values cast to int; anything else throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public ObservableCollection_DataGridItemAmpl GetAmplTable(int table)
    {
        return table switch
        {
            (int)Axis.XAxis => TemplateControls.DataGridViewAmplX,
            (int)Axis.YAxis => TemplateControls.DataGridViewAmplY,
            (int)Axis.ZAxis => TemplateControls.DataGridViewAmplZ,
            _ => throw new ArgumentOutOfRangeException(nameof(table)),
        };
    }

    public ObservableCollection_DataGridItemGFC GetGfcTable(int table)
    {
        return table switch
        {
            (int)Axis.XAxis => TemplateControls.DataGridViewGFCX,
            (int)Axis.YAxis => TemplateControls.DataGridViewGFCY,
            (int)Axis.ZAxis => TemplateControls.DataGridViewGFCZ,
            _ => throw new ArgumentOutOfRangeException(nameof(table)),
        };
    }

    public void LookupTableCell(bool tableType_trueAmpl_falseGFC, int table, int row, int col)
    {
    }

    /// <summary>
    /// Loads and checks a measurement file and returns null after showing an error. A nonzero
    /// time-error code shows a message but still returns the report.
    /// </summary>
    private async Task<Report?> LoadReportFromPathAsync(string path)
    {
        int isNeedShowTimeError = 0;
        try
        {
            Report report = Report.LoadFromFile(path, out isNeedShowTimeError);
            report.CheckReport();
            if (isNeedShowTimeError != 0)
            {
                await _messageDialogService.ShowErrorAsync("Файл замеров", GetTimeErrorMessage(isNeedShowTimeError));
            }

            return report;
        }
        catch (Exception ex)
        {
            // The exception message "BASE_POINT_NOT_FOUND" is matched exactly to give a specific
            // text.
            if (ex.Message == "BASE_POINT_NOT_FOUND")
            {
                await _messageDialogService.ShowErrorAsync("Файл замеров", "Не указана базовая точка в файле замеров.");
            }
            else
            {
                await _messageDialogService.ShowErrorAsync("Файл замеров", "Не удалось загрузить файл замеров:\n" + ex.Message);
            }

            return null;
        }
    }

    private static void SortParsedAmplData(Report report)
    {
        // Replaces the list with a new one in ascending amplitude order. Example: amplitudes 5, 0,
        // 10 become 0, 5, 10.
        report.ReportAmplX = Enumerable.ToList(Enumerable.OrderBy(report.ReportAmplX, x => x.Amplitude));
    }

    /// <summary>
    /// For a non-I420 report, returns the fixed value -1.005E+08. Otherwise returns Measured of the
    /// first point, in list order, whose amplitude is below 0.01, or 4.0 if there is none. Example:
    /// points (0.0, 4.02) and (5, 12) give 4.02.
    /// </summary>
    private static double Get420CurrentAtZeroAmpl(Report report)
    {
        if (report.Parameters.Interface != InterfaceValues.I420)
        {
            return -1.005E+08;
        }

        foreach (Measure item in report.ReportAmplX)
        {
            if (item.Amplitude < 0.01)
            {
                return item.Measured;
            }
        }

        return 4.0;
    }

    /// <summary>
    /// Creates a spreadsheet document, asks for the PDF path, fills the document from either the
    /// single report or the through-channels report, exports it and cleans up. Returns true only
    /// when the success message is reached.
    /// </summary>
    private async Task<bool> GenerateProtocolAsync(Report? report, ThroughChannelsReport? chReport, double tmpVarFor420CurrentAtZeroAmpl, string suggestedFileName)
    {
        bool isUsingOpenOffice;
        Exception? exception;
        Exception? unoFallbackException;
        ISpreadsheetDocument? spreadsheetDocument = TryCreateSpreadsheetDocument(out isUsingOpenOffice, out exception, out unoFallbackException);
        if (spreadsheetDocument == null)
        {
            // With no exception details, the fixed install hint is shown instead.
            string errorMessage = ((exception != null) ? exception.ToString() : "Не удалось создать генератор отчётов. Установите Microsoft Excel (Windows) или LibreOffice (Linux) и запустите приложение ещё раз.");
            await _messageDialogService.ShowErrorAsync("Протокол", errorMessage);
            return false;
        }

        string? outputPath;
        try
        {
            outputPath = await ShowSaveFileDialogAsync("Укажите имя протокола", "pdf", GetProtocolFileTypeFilters(isUsingOpenOffice), suggestedFileName);
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Протокол", "Internal error in StorageProvider.SaveFilePickerAsync():\n" + ex.Message);
            return false;
        }

        if (outputPath == null)
        {
            return false;
        }

        // Version details are gathered only for a single report; the through-channels path passes
        // null.
        ProtocolDebugString? protocolDebugString = ((report != null) ? new ProtocolDebugString(report.IsReportGeneratorIsArm, report.MeasureFileGeneratorVersion, report.MeasureFileStandVersion, StorageWorks.GetCurrentVersionAsString(), isUsingOpenOffice) : null);
        ProtocolSettings settings = ProtocolSettings.GetFrom(Globe.ReportSettings, tmpVarFor420CurrentAtZeroAmpl, protocolDebugString, isUsingOpenOffice, isUsingSpecialProtocol: false);
        if (report != null)
        {
            // Empty verification document or registry number values appear as "-" in the protocol.
            settings.VerificationDocument = ((!string.IsNullOrEmpty(report.Parameters.VerificationDocument)) ? report.Parameters.VerificationDocument : "-");
            settings.RegistryNumber = ((!string.IsNullOrEmpty(report.Parameters.RegistryNumber)) ? report.Parameters.RegistryNumber : "-");
        }

        ReportGeneratorDefault generator = new ReportGeneratorDefault(StorageWorks.ACHImageFilePath, StorageWorks.AFCHImageFilePath);
        string tempRoot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "АРМ Вибростенда ТИК-ВВ");
        Directory.CreateDirectory(tempRoot);
        // A new GUID in "N" format (32 hex digits) is used in each temporary workbook name, so
        // separate calls do not reuse the same file.
        string tempXlsPath = System.IO.Path.Combine(tempRoot, $"~report_tmp_{Guid.NewGuid():N}.xls");
        try
        {
            spreadsheetDocument.Connect_And_CreateDocument(tempXlsPath);
            if (report != null)
            {
                generator.GenerateStandartProtocol(spreadsheetDocument, report, settings);
            }
            else if (chReport != null)
            {
                generator.GenerateThroughChannelProtocol(spreadsheetDocument, chReport, settings);
            }
            else
            {
                throw new InvalidOperationException("Нет данных для генерации протокола.");
            }

            // The PDF is exported before the workbook is saved to the temporary path.
            spreadsheetDocument.ExportToPdf(outputPath);
            spreadsheetDocument.SaveDocument();
        }
        catch (Exception ex)
        {
            await _messageDialogService.ShowErrorAsync("Протокол", "Не удалось сформировать протокол:\n" + ex.Message);
            return false;
        }
        finally
        {
            // Each cleanup step has its own empty catch, so a failed close does not skip deleting
            // the temporary file, and cleanup errors do not replace the result.
            try
            {
                spreadsheetDocument.CloseDocument();
            }
            catch
            {
            }

            try
            {
                if (File.Exists(tempXlsPath))
                {
                    File.Delete(tempXlsPath);
                }
            }
            catch
            {
            }
        }

        await _messageDialogService.ShowInfoAsync("Протокол", "Протокол успешно сформирован.");
        return true;
    }

    /// <summary>
    /// Returns null when no spreadsheet backend could be created. isUsingOpenOffice reports which
    /// backend was chosen and goes on into the protocol settings.
    /// </summary>
    private ISpreadsheetDocument? TryCreateSpreadsheetDocument(out bool isUsingOpenOffice, out Exception? exception, out Exception? unoFallbackException)
    {
        return _spreadsheetDocumentFactory.TryCreate(out isUsingOpenOffice, out exception, out unoFallbackException);
    }

    /// <summary>
    /// Returns one PDF filter matching "*.pdf".
    /// </summary>
    private static FilePickerFileType[] GetProtocolFileTypeFilters(bool isUsingOpenOffice)
    {
        return new[]
        {
            new FilePickerFileType("PDF - Portable Document Format (*.pdf)")
            {
                Patterns = new[] { "*.pdf" }
            }
        };
    }

    /// <summary>
    /// Adds the device name for the code: the transducer, the stand, or both. An unknown code adds
    /// nothing, and a period always ends the text.
    /// </summary>
    private static string GetTimeErrorMessage(int isNeedShowTimeError)
    {
        string text = "Проверьте настройки даты и времени в вибростенде.\r\nВ протоколе будет указана текущая дата поверки ";
        text += isNeedShowTimeError switch
        {
            (int)TimeErrorCode.vch => "вибропреобразователя",
            (int)TimeErrorCode.stand => "вибростенда",
            (int)TimeErrorCode.vchAndStand => "вибропреобразователя и вибростенда",
            _ => "",
        };
        return text + ".";
    }
    /// <summary>
    /// Null becomes empty. Every invalid file-name character becomes '_', then whitespace is
    /// trimmed at both ends and trailing dots are removed.
    /// </summary>
    private static string SanitizeFileName(string? fileName)
    {
        string text = fileName ?? string.Empty;
        char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
        foreach (char oldChar in invalidFileNameChars)
        {
            text = text.Replace(oldChar, '_');
        }

        return text.Trim().TrimEnd('.');
    }
}
