/*
 * Main application window for the measurement workflow. The constructor builds
 * MainWindowViewModel, copies its shared objects into the *Link properties, and subscribes to
 * TemplateWorkView and UpdateService events. Menu clicks and the tunnelling key handler call the
 * same async operations: template new/open/save, start or stop of template work, writing the
 * template to the stand's drive, and building protocols from one or several measurement CSV files.
 * Most handlers dereference the links with !, so they rely on the constructor having filled them.
 * _isUiReady keeps tab-change focusing off until that wiring is done.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using TorvaDor;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Models;
using System.IO;
using System.Diagnostics;
using Avalonia.Platform;
using Avalonia.Layout;
using HidApi;
using ReportsTemplatesWorks;
using System.Text.Json;
using System.Xml.Serialization;

namespace SELDARIX
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Filled from the view model in the constructor. Later code reads Params from it with ! to
        /// get the template label, the base-point choice and the coefficient.
        /// </summary>
        public ReportsTemplatesWorks.FormMainTemplateControls? TemplateControlsLink
        {
            get;
            set;
        }
        public TemplateWorkView? TemplateWorkViewLink { get; set; }
        public TemplateWorkController? TemplateWorkControllerLink { get; set; }
        public TestText? TestTextLink { get; set; }

        /// <summary>
        /// Supplies the reports folder, the temporary CSV path, the stand drive lookup and the
        /// settings folder. The update-check save handler also needs it, so it must be set before
        /// any update event arrives.
        /// </summary>
        public StorageWorks? StorageWorksLink;
        /// <summary>
        /// Both controllers get ShowWarningDialogAsync as their dialog callback, so their warnings
        /// open as modal dialogs over this window.
        /// </summary>
        private ZeroAmplWarningController? ZeroPointWindowController;
        private BasePointWarningController? BasePointWindowController;

        /// <summary>
        /// Shared by the single-file and the multi-file measurement pickers.
        /// </summary>
        private FilePickerFileType CsvFileTypeFilter = new FilePickerFileType("Шаблон (*.csv)") { Patterns = new[] { "*.csv" } };
        private readonly IFileDialogService FileDialogService = new AvaloniaFileDialogService();
        private readonly IMessageDialogService MessageDialogService = new AvaloniaMessageDialogService();
        /// <summary>
        /// Becomes true only after the links and event handlers are in place. Any SelectionChanged
        /// raised earlier, for example while the XAML loads, is ignored.
        /// </summary>
        private bool _isUiReady;
        private MainWindowViewModel? _viewModel;
        private UpdateService? _updateService;
        /// <summary>
        /// Created on the first visible progress report, reused while open, and set back to null
        /// when the user closes it.
        /// </summary>
        private ProgressWindow? _updateProgressWindow;

        public MainWindow()
        {
            InitializeComponent();
            Title = "SELDARIX v." + AppInfo.GetCurrentVersionAsString();

            // Starts from the last check date and version stored in ReportSettings, so the service
            // can work from the previous check. Its found-update callback shows the dialog below
            // and returns the user's answer to the service.
            _updateService = new UpdateService(
                softwareName: "SELDARIX",
                lastUpdatesCheckDateStamp: TorvaDor.Globe.ReportSettings.LastUpdatesCheckDateStamp,
                lastUpdatesCheckVersionString: TorvaDor.Globe.ReportSettings.LastUpdatesCheckVersionString,
                automaticUpdatesCheckEnabled: TorvaDor.Globe.ReportSettings.AutomaticUpdatesCheckEnabled == true,
                showMessageBoxIsNewVersionJustFound: true,
                messageDialogService: MessageDialogService,
                changelogLink: "https://vendor.example/changelog",
                changelogLinkText: "Список изменений",
                showUpdateFoundDialogAsync: async remoteVersionInfo =>
                {
                    var vm = new UpdateFoundViewModel(
                        line1Text: $"Доступна новая версия приложения v{remoteVersionInfo.VersionString}",
                        changelogLink: "https://vendor.example/changelog",
                        changelogLinkText: "Список изменений",
                        line2Text: "Запустить обновление? (приложение будет закрыто)",
                        title: "Информация");

                    // ShowDialog completes only when the window closes. The answer is then taken
                    // from the view model's DialogResult, not from ShowDialog.
                    var window = new UpdateFoundWindow(vm);
                    await window.ShowDialog(this);
                    return vm.DialogResult;
                },
                updatesBaseUrl: TorvaDor.Globe.ReportSettings.UpdatesBaseUrl);
            _updateService.ProgressChangedEvent += UpdateService_ProgressChangedEvent;
            // The date and version of the last check go back into Settings.xml.
            _updateService.VersionUpdateCompletedEvent += _ => UpdateService_UpdateCheckCompletedEvent();
            // A finished version update and a plain check both run the same handler, so both
            // persist the check stamp.
            _updateService.UpdateCheckCompletedEvent += UpdateService_UpdateCheckCompletedEvent;

            // StorageProvider is passed as a getter, so the view model reads the window's provider
            // when it opens a picker rather than at construction.
            _viewModel = new MainWindowViewModel(
                storageProviderGetter: () => StorageProvider,
                parentWindow: this,
                messageDialogService: MessageDialogService,
                fileDialogService: FileDialogService,
                updateService: _updateService);
            DataContext = _viewModel;

            if (DataContext != null)
            {
                // The links point to objects owned by the view model. The window keeps references
                // and never replaces them.
                var vm = (MainWindowViewModel)DataContext;
                StorageWorksLink = vm.StorageWorks;
                TemplateControlsLink = vm.TemplateControls;
                TemplateWorkViewLink = vm.TemplateWorkView;
                TemplateWorkControllerLink = vm.TemplateWorkController;
                TestTextLink = vm.TestText;

                // TemplateWorkView raises these events during a run and awaits the two async
                // handlers before going on, so any answer written into the event args is ready
                // when it resumes.
                TemplateWorkViewLink.NeedDoAgainEventAsync += TemplateWorkView_NeedDoAgainEventAsync;
                TemplateWorkViewLink.NeedGenerateReportAsync += TemplateWorkView_NeedGenerateReportAsync;
                TemplateWorkViewLink.NeedChangeUiEnableVisible += TemplateWork_NeedChangeUiEnableVisible;
                // The user name is the label's resting text. The template callbacks and the
                // zero-point message overwrite it, and Validate restores it.
                label.Content = Environment.UserName;

                _isUiReady = true;

                ZeroPointWindowController = new ZeroAmplWarningController(ShowWarningDialogAsync);
                BasePointWindowController = new BasePointWarningController(ShowWarningDialogAsync);
                // Posted at Background priority so the grid is focused after the window has loaded
                // and laid out, when it can actually take focus.
                Dispatcher.UIThread.Post(FocusActiveTableForCurrentTab, DispatcherPriority.Background);
            }

            // The background update check starts only once the window is shown, so any dialog it
            // raises has a visible owner.
            Opened += MainWindow_Opened;
            // Tunnelling: the window sees its keys before a focused grid, which would take F2 to
            // start a cell edit.
            AddHandler(KeyDownEvent, MainWindow_KeyDown, RoutingStrategies.Tunnel);
        }

        /// <summary>
        /// Builds a warning view model with an optional checkbox and shows it modally over this
        /// window. The result comes from the view model once the window closes; flagVisible decides
        /// whether the checkbox appears and initialFlagState sets its starting value.
        /// </summary>
        private async Task<bool?> ShowWarningDialogAsync(string title, string message, bool flagVisible,
            bool initialFlagState)
        {
            var viewModel = new WarningWindowWithFlagViewModel(title, message, flagVisible, initialFlagState);
            var window = new WarningWindowWithFlagWindow(viewModel);
            await window.ShowDialog(this);
            return viewModel.DialogResult;
        }

        /// <summary>
        /// An invisible report only hides the window, keeping it for the next stage. A visible one
        /// creates the window if none exists, shows it, and updates its message and bar;
        /// IsIndeterminate selects a running bar instead of Percent.
        /// </summary>
        private void UpdateService_ProgressChangedEvent(UpdateProgressInfo info)
        {
            if (!info.IsVisible)
            {
                _updateProgressWindow?.HideWindow();
                return;
            }

            if (_updateProgressWindow == null)
            {
                _updateProgressWindow = new ProgressWindow();
                // A window the user closed cannot be shown again: the next progress makes a new one.
                _updateProgressWindow.Closed += (_, _) => _updateProgressWindow = null;
            }
            _updateProgressWindow.ShowWindow();
            _updateProgressWindow.SetMessage(info.Message);
            _updateProgressWindow.SetProgress(info.IsIndeterminate, info.Percent);
        }

        private void UpdateService_UpdateCheckCompletedEvent()
        {
            // Copies the service's latest check stamp and version into the global ReportSettings,
            // then writes the settings under the app-data folder so the next start sees them.
            TorvaDor.Globe.ReportSettings.LastUpdatesCheckDateStamp = _updateService!.LastUpdatesCheckDateStamp;
            TorvaDor.Globe.ReportSettings.LastUpdatesCheckVersionString = _updateService.LastUpdatesCheckVersionString;
            AvaloniaSettingsService.Save(StorageWorksLink!.AppDataStorage_Path);
        }

        /// <summary>
        /// Async void because it is an event handler. Without an update service it does nothing.
        /// </summary>
        private async void MainWindow_Opened(object? sender, EventArgs e)
        {
            if (_updateService == null)
            {
                return;
            }

            // The default token is never cancelled, so the background check runs until the service
            // finishes it.
            await _updateService.CheckForUpdates_BackgroundMode_Async(default);
        }
        
        public async Task<string[]?> ShowOpenFileDialog_AndGet_SelectedFilesPathsAsync(string title, bool allowMultiple, FilePickerFileType[] fileTypeFilter, string? suggestedFileName = null)
        {
            // Uses this window's StorageProvider, so the picker opens as a child of the main
            // window.
            return await FileDialogService.ShowOpenFileDialogPathsAsync(StorageProvider, title, allowMultiple, fileTypeFilter, suggestedFileName);
        }

        public async Task<string?> ShowSaveFileDialog_AndGet_SelectedFilePathAsync(string title, string defaultExtension, FilePickerFileType[] fileTypeFilter, string? suggestedFileName = null)
        {
            return await FileDialogService.ShowSaveFileDialogPathAsync(StorageProvider, title, defaultExtension, fileTypeFilter, suggestedFileName);
        }

        /////////////////////////////////// инновационный дообработчик событий из TemplateWorkView

        // вызывается из TemplateWorkView
        private void TemplateWork_NeedChangeUiEnableVisible(object? sender, EventArgs e)
        {
            // The args must be of this type or the cast throws. Each nullable property left null
            // means "leave that part unchanged". For example, only TemplateControlsEnabledFully =
            // false locks the controls and leaves the label as it is.
            var eConv = (TemplateWork_NeedChangeUiEnableVisibleEventArgs)e;
            if (eConv.Label4maZeroPtVisible.HasValue)
            {
                // Shown while the 4-20 mA output is read with no vibration applied. False clears
                // the label to an empty string.
                label.Content = eConv.Label4maZeroPtVisible.Value ? "Считываем значение 4-20 мА без вибрации..." : "";
            }

            if (eConv.TemplateControlsEnabledFully.HasValue)
            {
                SwitchOnOff(eConv.TemplateControlsEnabledFully.Value);
            }

            if (eConv.TemplateControlsEnabledForPause.HasValue)
            {
                SwitchOnOff_ForPause(eConv.TemplateControlsEnabledForPause.Value);
            }
        }

        /// <summary>
        /// Shows the box as a dialog owned by this window, so it stays above it and blocks input to
        /// it.
        /// </summary>
        private Task<T> ShowPinnedMsBoxAsync<T>(IMsBox<T> msBox)
        {
            return msBox.ShowWindowDialogAsync(this);
        }

        // вызывается из TemplateWorkView
        private async Task TemplateWorkView_NeedDoAgainEventAsync(object? sender, EventArgs e)
        {
            var eConv = (TemplateWork_NeedDoAgainEventArgs)e;
            var result = await new ChooseActionWindow(eConv.TemplateName).ShowDialog<bool?>(this);
            // The result is written back into the event args, so TemplateWorkView reads
            // NeedDoAgain after awaiting this handler. Closing the window without choosing "Да"
            // counts as "no".
            eConv.NeedDoAgain = result == true;
        }
        
        // вызывается из TemplateWorkView
        private async Task TemplateWorkView_NeedGenerateReportAsync(object? sender, EventArgs e)
        {
            // The args must be this type. The report comes from the run that just finished.
            var eConv = (TemplateWork_NeedGenerateReportEventArgs)e;
            var sensorPart = eConv.Report.Parameters.SensorNumber;
            // The name is "Name SensorNumber", trimmed, then sanitized. For example, an empty Name
            // and SensorNumber "5" gives " 5", which trims to "5". If both are empty the result is
            // blank and becomes "protocol".
            var fileBaseName = SanitizeFileName(($"{eConv.Report.Parameters.Name} {sensorPart}").Trim());
            if (string.IsNullOrWhiteSpace(fileBaseName))
            {
                fileBaseName = "protocol";
            }

            // Passes the live report, no through-channels report, and the zero-amplitude current
            // captured during this run instead of one recomputed from the report.
            await GenerateProtocolAsync(eConv.Report, null, eConv.TmpVarFor420CurrentAtZeroAmpl,
                fileBaseName);
        }

        /////////////////////////////////// обработка событий из TemplateWorkView end

        private void SwitchOnOff(bool on)
        {
            // false locks the menu, the settings tab and block, and makes all six grids read-only
            // while a run is in progress; true undoes all of it.
            MainMenu1.IsEnabled = on;
            SettingsTabItem1.IsEnabled = on;
            SettingsBlock1.IsEnabled = on;
            DataGridViewAmpl.IsReadOnly = !on;
            DataGridViewAmplY.IsReadOnly = !on;
            DataGridViewAmplZ.IsReadOnly = !on;
            DataGridViewGFC.IsReadOnly = !on;
            DataGridViewGFCY.IsReadOnly = !on;
            DataGridViewGFCZ.IsReadOnly = !on;
            if (!on)
            {
                // Focus moves off the grids to the tab control only when locking, so no grid keeps
                // keyboard focus while it is read-only.
                TabControl1.Focus(NavigationMethod.Unspecified);
            }
            Program.DoEvents();
        }

        private void SwitchOnOff_ForPause(bool on)
        {
            Program.DoEvents();
        }
        
        // кнопка "Шаблон/Новый" / Ctrl-N
        public void TemplateCreatedCallback()
        {
            // Handed to NewTemplateAsync by both the menu item and Ctrl+N, so either path ends
            // with the same label text.
            label.Content = "Template Created";
        }

        private async void MenuItemNewTemplate_Click(object? sender, RoutedEventArgs e) =>
            await NewTemplateAsync(TemplateCreatedCallback);

        // кнопка "Шаблон/Загрузить" / F3
        public void TemplateOpenedCallback()
        {
            label.Content = "Template Opened";
        }

        private async void MenuItemOpenTemplate_Click(object? sender, RoutedEventArgs e) =>
            await OpenTemplateAsync(TemplateOpenedCallback);

        // кнопка "Шаблон/Сохранить" / F2
        public void TemplateSavedCallback()
        {
            label.Content = "Template Saved";
        }

        private async void MenuItemSaveTemplate_Click(object? sender, RoutedEventArgs e) =>
            await SaveTemplateAsync(TemplateSavedCallback);

        // радиокнопка "На базовой частоте" на вкладке "Параметры"
        private async void UseBasePointCoefficientRadioButton_Click(object? sender, RoutedEventArgs e) =>
            await BasePointWindowController!.ShowAsync();

        // кнопка "Проверить"
        private async void MenuItemValidate_Click(object? sender, RoutedEventArgs e)
        {
            // The check result is not used to stop here; the HID listing below always follows.
            await CheckDataAsync(true);
            // Cleared first, then each device adds one block of fields ending in three newlines.
            TestTextLink!.Test = "";
            label.Content = Environment.UserName;
            try
            {
                // With vendor and product ids of 0, hidapi lists every HID device it can see.
                foreach (var device in Hid.Enumerate(0, 0))
                {
                    TestTextLink.Test += "\nBusType: " + device.BusType;
                    TestTextLink.Test += "\nInterfaceNumber: " + device.InterfaceNumber;
                    TestTextLink.Test += "\nManufacturerString: " + device.ManufacturerString;
                    TestTextLink.Test += "\nPath: " + device.Path;
                    TestTextLink.Test += "\nProductString: " + device.ProductString;
                    TestTextLink.Test += "\nReleaseNumber: " + device.ReleaseNumber;
                    TestTextLink.Test += "\nSerialNumber: " + device.SerialNumber;
                    TestTextLink.Test += "\nUsage: " + device.Usage;
                    TestTextLink.Test += "\nUsagePage: " + device.UsagePage;
                    // X4 gives four uppercase hex digits, e.g. a VendorId of 255 prints as 00FF.
                    TestTextLink.Test += "\nVendorId: " + device.VendorId.ToString("X4");
                    TestTextLink.Test += "\nProductId: " + device.ProductId.ToString("X4");
                    TestTextLink.Test += "\n\n\n";
                }
            }
            catch (Exception ex)
            {
                // Any failure during enumeration shows an error dialog and keeps what was already
                // written to Test.
                await MessageDialogService.ShowErrorAsync("Ошибка", "UsbDevice error:\n" + ex.Message);
            }
        }

        private void MenuItemExit_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }
        
        /// <summary>
        /// The modifier checks are exact, so Ctrl+Shift+N or Shift+F2 match nothing and pass
        /// through. Shortcuts: F1 help, Ctrl+N new, F2 save, F5 write to stand, F6 read and
        /// protocol, F3 open, Alt+X exit, F12 start or stop.
        /// </summary>
        private async void MainWindow_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.F1 && e.KeyModifiers == KeyModifiers.None)
            {
                // Handled is set before the await because routing goes on as soon as the async
                // void handler yields. Setting it afterwards would let the key reach the focused
                // control.
                e.Handled = true;
                await ShowHelpAsync();
                return;
            }

            if (e.Key == Key.N && e.KeyModifiers == KeyModifiers.Control)
            {
                e.Handled = true;
                await NewTemplateAsync(TemplateCreatedCallback);
                return;
            }

            if (e.Key == Key.F2 && e.KeyModifiers == KeyModifiers.None)
            {
                e.Handled = true;
                await SaveTemplateAsync(TemplateSavedCallback);
                return;
            }

            if (e.Key == Key.F5 && e.KeyModifiers == KeyModifiers.None)
            {
                e.Handled = true;
                await WriteTemplateToDeviceAsync();
                return;
            }

            if (e.Key == Key.F6 && e.KeyModifiers == KeyModifiers.None)
            {
                e.Handled = true;
                await ReadReportAndGenerateProtocolAsync();
                return;
            }

            if (e.Key == Key.F3 && e.KeyModifiers == KeyModifiers.None)
            {
                e.Handled = true;
                await OpenTemplateAsync(TemplateOpenedCallback);
                return;
            }

            if (e.Key == Key.X && e.KeyModifiers == KeyModifiers.Alt)
            {
                e.Handled = true;
                Close();
                return;
            }

            if (e.Key == Key.F12 && e.KeyModifiers == KeyModifiers.None)
            {
                e.Handled = true;
                await StartOrStopTemplateWorkAsync();
            }
        }

        private void TabControl1_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Ignores changes raised before the constructor finished wiring.
            if (!_isUiReady)
            {
                return;
            }

            FocusActiveTableForCurrentTab();
        }

        private void FocusActiveTableForCurrentTab()
        {
            // Tabs 1 to 6 map to the six grids in the order Ampl, AmplY, AmplZ, GFC, GFCY, GFCZ.
            // Any other index, such as 0, leaves focus where it is.
            switch (TabControl1.SelectedIndex)
            {
                case 1:
                    FocusDataGrid(DataGridViewAmpl);
                    break;
                case 2:
                    FocusDataGrid(DataGridViewAmplY);
                    break;
                case 3:
                    FocusDataGrid(DataGridViewAmplZ);
                    break;
                case 4:
                    FocusDataGrid(DataGridViewGFC);
                    break;
                case 5:
                    FocusDataGrid(DataGridViewGFCY);
                    break;
                case 6:
                    FocusDataGrid(DataGridViewGFCZ);
                    break;
            }
        }

        private static void FocusDataGrid(DataGrid? grid)
        {
            if (grid == null)
            {
                return;
            }

            grid.Focus(NavigationMethod.Unspecified);
            // Scrolls to the grid's selected row after focusing so the current row is visible. The
            // null column leaves horizontal scrolling unchanged.
            grid.ScrollIntoView(grid.SelectedItem, null);
        }

        // кнопка "Помощь" / F1
        private async void MenuItemHelp_Click(object? sender, RoutedEventArgs e)
        {
            await ShowHelpAsync();
        }

        // кнопка "О программе"
        private async void MenuItemAbout_Click(object? sender, RoutedEventArgs e)
        {
            await ShowAboutAsync();
        }

        private void MenuItemManagement_Click(object? sender, RoutedEventArgs e)
        {
            // The view model is told first. If tab 1 is still not selected afterwards, it is
            // selected here and its amplitude grid focused directly.
            _viewModel?.GoToManagementTab();
            if (TabControl1.SelectedIndex != 1)
            {
                TabControl1.SelectedIndex = 1;
                FocusActiveTableForCurrentTab();
            }
        }

        private async void MenuItemSettings_Click(object? sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // Does nothing when there is no view model.
                await _viewModel.OpenSettingsWindowAsync(false, null);
            }
        }

        private async void MenuItemWorkByTemplate_Click(object? sender, RoutedEventArgs e) =>
            await StartOrStopTemplateWorkAsync();

        private async void MenuItemWriteTemplate_Click(object? sender, RoutedEventArgs e) =>
            await WriteTemplateToDeviceAsync();

        private async void MenuItemReadResult_Click(object? sender, RoutedEventArgs e) =>
            await ReadReportAndGenerateProtocolAsync();

        private async void MenuItemThroughChannelsProtocol_Click(object? sender, RoutedEventArgs e) =>
            await GenerateThroughChannelsProtocolFromFilesAsync();

        private async void MenuItemOpenReportsFolder_Click(object? sender, RoutedEventArgs e) =>
            await OpenReportsFolderAsync();

        private async Task StartOrStopTemplateWorkAsync()
        {
            // Running or merely started both count as active, so F12 or the menu item asks to
            // stop. Declining leaves the run untouched.
            if (TemplateWorkControllerLink!.IsRunning || TemplateWorkControllerLink!.IsStarted)
            {
                var result = await MessageDialogService.AskQuestionAsync(
                    "Подтверждение",
                    "Остановить работу по шаблону?");

                if (!result)
                {
                    return;
                }

                TemplateWorkControllerLink!.Stop();
                return;
            }

            // A failed data check blocks the start, so nothing is copied into the settings.
            var checkResult = await CheckDataAsync(true);
            if (!checkResult)
            {
                return;
            }

            // The base-point choice and coefficient are copied into the global ReportSettings
            // before Start, so the run uses the values on screen at the moment it begins.
            TorvaDor.Globe.ReportSettings.UseBasePointCoeff =
                TemplateControlsLink!.Params.UseBasePointCoefficientRadioButton;
            TorvaDor.Globe.ReportSettings.Coefficient =
                TemplateControlsLink!.Params.GetNumericUpDownCoefficient_AsDouble();
            TemplateWorkControllerLink.Start();
        }

        private async Task OpenReportsFolderAsync()
        {
            var folderPath = StorageWorksLink!.AppDataStorageReports_Path;
            try
            {
                // UseShellExecute hands the folder path to the operating system, which opens it
                // with its default handler. Any failure is shown to the user instead of being
                // thrown.
                Process.Start(new ProcessStartInfo
                {
                    FileName = folderPath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Файлы замеров", $"Не удалось открыть папку с файлами замеров:\n{ex.Message}");
            }
        }

        private async Task WriteTemplateToDeviceAsync()
        {
            // The template data must pass the check before anything touches the stand's drive.
            var checkResult = await CheckDataAsync(true);
            if (!checkResult)
            {
                return;
            }

            var drivePath = StorageWorksLink!.GetSeldaRixDrivePath();
            if (string.IsNullOrWhiteSpace(drivePath))
            {
                await MessageDialogService.ShowErrorAsync("Запись шаблона", "Не удалось найти подключённый вибростенд.");
                return;
            }

            // The file name comes from the template's label. For example, an empty label produces
            // templates/template.csv on the stand.
            var fileBaseName = SanitizeFileName(TemplateControlsLink!.Params.TextBoxLabel);
            if (string.IsNullOrWhiteSpace(fileBaseName))
            {
                fileBaseName = "template";
            }

            var destinationDir = StorageWorksLink.Combine(drivePath, "templates");
            // Creates the templates folder on the stand if it is missing; a drive removed or not
            // writable gives the same message as a failed write.
            try
            {
                Directory.CreateDirectory(destinationDir);
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Запись шаблона", $"Не удалось записать шаблон:\n{ex.Message}");
                return;
            }

            var destinationFile = StorageWorksLink.Combine(destinationDir, fileBaseName + ".csv");
            // An existing file is replaced only after the user confirms. Declining ends the
            // command with no message.
            if (File.Exists(destinationFile))
            {
                var overwrite = await MessageDialogService.AskQuestionAsync("Запись шаблона", "Файл шаблона уже существует. Перезаписать его?");
                if (!overwrite)
                {
                    return;
                }
            }

            try
            {
                // The template is saved to the local temp CSV first and then copied. If saving
                // throws, the copy never runs and the file on the stand is left as it was.
                SaveTemplateBase(StorageWorksLink!.TempCsvFilePath, true);
                StorageWorksLink.CopyFile(StorageWorksLink!.TempCsvFilePath, destinationFile, true);
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Запись шаблона", $"Не удалось записать шаблон:\n{ex.Message}");
                return;
            }

            // Shown only after the copy returned without an exception.
            await MessageDialogService.ShowInfoAsync("Запись шаблона", "Шаблон записан на вибростенд.");
        }
        
        private async Task ReadReportAndGenerateProtocolAsync()
        {
            string[]? filePaths;
            try
            {
                // Single selection; only the first path is used.
                filePaths = await ShowOpenFileDialog_AndGet_SelectedFilesPathsAsync(
                    "Укажите файл замеров",
                    false,
                    new[] { CsvFileTypeFilter });
            }
            catch (Exception ex)
            {
                // Picker exceptions end the command with an error dialog.
                await MessageDialogService.ShowErrorAsync("Протокол",
                    "Internal error in StorageProvider.OpenFilePickerAsync():\n" + ex.Message);
                return;
            }

            if (filePaths.Length == 0)
            {
                return;
            }
            
            // A null report ends the command without a protocol.
            var report = await LoadReportFromPathAsync(filePaths[0]);
            if (report == null)
            {
                return;
            }

            // The amplitude data is sorted before the protocol is built, since a file read from
            // disk is not taken straight from a live run.
            SortParsedAmplData(report);
            var sensorPart = report.Parameters.SensorNumber;
            var fileBaseName = SanitizeFileName(($"{report.Parameters.Name} {sensorPart}").Trim());
            if (string.IsNullOrWhiteSpace(fileBaseName))
            {
                fileBaseName = "protocol";
            }

            // The zero-amplitude current is derived from the loaded report, since no live value
            // exists here.
            await GenerateProtocolAsync(report, null, Get420CurrentAtZeroAmpl(report), fileBaseName);
        }

        /// <summary>
        /// Each selected file becomes one channel in the order the picker returns them. With a
        /// capacity of N channels, choosing N+1 files loads the first N and then stops at the check
        /// below, producing no protocol.
        /// </summary>
        private async Task GenerateThroughChannelsProtocolFromFilesAsync()
        {
            string[]? filePaths;
            try
            {
                filePaths = await ShowOpenFileDialog_AndGet_SelectedFilesPathsAsync(
                    "Укажите файлы замеров",
                    true,
                    new[] { CsvFileTypeFilter });
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Протокол сквозных каналов",
                    "Internal error in StorageProvider.OpenFilePickerAsync():\n" + ex.Message);
                return;
            }

            if (filePaths.Length == 0)
            {
                return;
            }

            ThroughChannelsReport chReport = new ThroughChannelsReport();
            var parameter = ReportsTemplatesWorks.Settings.ParameterValues.Unknown;
            var detector = ReportsTemplatesWorks.Settings.DetectorValues.Unknown;

            var channelIndex = 0;
            foreach (var filePath in filePaths)
            {
                if (channelIndex >= chReport.Ampls.Length)
                {
                    await MessageDialogService.ShowErrorAsync("Протокол сквозных каналов",
                        $"Для протокола сквозных каналов можно выбрать не более {chReport.Ampls.Length} файлов.");
                    return;
                }

                var report = await LoadReportFromPathAsync(filePath);
                if (report == null)
                {
                    return;
                }

                // Only the X amplitude, X GFC and BaseX series are taken from each file, so all
                // three must be present.
                if (report.ReportAmplX == null || report.ReportGFCX == null || report.BaseX == null)
                {
                    await MessageDialogService.ShowErrorAsync("Протокол сквозных каналов",
                        "Файл замеров не содержит нужных данных.");
                    return;
                }

                // The first usable file fixes the parameter and detector; every later file must
                // match both. While parameter is still Unknown, the next file's values are adopted
                // instead of compared.
                if (parameter == ReportsTemplatesWorks.Settings.ParameterValues.Unknown)
                {
                    parameter = report.Parameters.Parameter;
                    detector = report.Parameters.Detector;
                }
                else if (report.Parameters.Parameter != parameter ||
                         report.Parameters.Detector != detector)
                {
                    await MessageDialogService.ShowErrorAsync("Протокол сквозных каналов",
                        "Выбранные файлы должны иметь одинаковые режим и детектор.");
                    return;
                }

                chReport.Ampls[channelIndex] = report.ReportAmplX;
                chReport.GFCs[channelIndex] = report.ReportGFCX;
                chReport.Setts[channelIndex] = report.Parameters;
                chReport.BaseX[channelIndex] = report.BaseX;
                channelIndex++;
            }

            if (channelIndex == 0)
            {
                return;
            }

            chReport.Parameter = parameter;
            chReport.Detector = detector;

            // Channel 0 supplies the name and sensor number for the output file, as with single
            // reports.
            var firstSettings = chReport.Setts[0];
            if (firstSettings == null)
            {
                throw new InvalidOperationException("Файл замеров не содержит данных по первому каналу.");
            }

            var sensorPart = firstSettings.SensorNumber;
            var fileBaseName = SanitizeFileName(($"{firstSettings.Name} {sensorPart}").Trim());
            if (string.IsNullOrWhiteSpace(fileBaseName))
            {
                fileBaseName = "protocol";
            }

            // There is no single report here, only the through-channels one; the third argument is
            // a fixed constant rather than a value read from the files.
            await GenerateProtocolAsync(null, chReport, -1.005e+08, fileBaseName);
        }

    }

}
