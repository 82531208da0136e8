/*
 * Backs an About dialog by exposing application info from an IAppInfoProvider for binding, along
 * with four commands: two open web pages in the system browser, one runs an update check and one
 * closes the dialog. Dependencies are optional constructor arguments that fall back to the
 * Avalonia dialog services and AppInfo.Current. The update service can stay null, in which case
 * the update command only shows an information message.
 */
using Avalonia.Platform.Storage;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using SELDARIX;

namespace SELDARIX
{
    public class AboutViewModel : ViewModelBase
    {
        private readonly IMessageDialogService _messageDialogService;
        private readonly IFileDialogService _fileDialogService;
        private readonly Func<IStorageProvider?> _storageProviderGetter;
        private readonly IAppInfoProvider _appInfoProvider;
        private readonly UpdateService _updateService;

        /// <summary>
        /// Only storageProviderGetter is required; passing other implementations for the remaining
        /// parameters replaces the default services.
        /// </summary>
        public AboutViewModel(Func<IStorageProvider?> storageProviderGetter, IMessageDialogService? messageDialogService = null, IFileDialogService? fileDialogService = null, IAppInfoProvider? appInfoProvider = null, UpdateService? updateService = null)
        {
            _storageProviderGetter = storageProviderGetter;
            _messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();
            _fileDialogService = fileDialogService ?? new AvaloniaFileDialogService();
            _appInfoProvider = appInfoProvider ?? AppInfo.Current;
            _updateService = updateService;

            // The two page-opening methods catch their own failures and report them in an error
            // dialog.
            OpenHomePageCommand = new RelayCommand(async () => await OpenHomePageAsync());
            OpenChangelogCommand = new RelayCommand(async () => await OpenChangelogAsync());
            CheckUpdatesCommand = new RelayCommand(async () => await CheckUpdatesAsync());
            // Closing only sets DialogResult to false, and the auto-property raises no change
            // notification.
            CloseCommand = new RelayCommand(() => { DialogResult = false; });
        }

        public string Title { get { return _appInfoProvider.Title; } }
        /// <summary>
        /// Formatted from the provider by AppInfo.GetCurrentVersionAsString.
        /// </summary>
        public string Version { get { return AppInfo.GetCurrentVersionAsString(_appInfoProvider); } }
        public string Description { get { return _appInfoProvider.Description; } }
        public string ChangelogLink { get { return "https://vendor.example/software/changelog"; } }
        public string Product { get { return _appInfoProvider.Product; } }
        public string Company { get { return _appInfoProvider.Company; } }
        public string Copyright { get { return _appInfoProvider.Copyright; } }
        /// <summary>
        /// Static multi-line text joined with \n.
        /// </summary>
        public static string ContactInfo { get { return "Контактная информация:" +
                                                 "\n" + "000000, г. Примерск, ул. Образцовая, 1" +
                                                 "\n" + "Тел. многоканальный: +7 (000) 000-00-00" +
                                                 "\n" + "Техническая поддержка 24/7: 8 (800) 000 00 00" +
                                                 "\n" + "Электронная почта: info@vendor.example"; } }
        public bool? DialogResult { get; set; }

        public RelayCommand OpenHomePageCommand { get; }
        public RelayCommand OpenChangelogCommand { get; }
        public RelayCommand CheckUpdatesCommand { get; }
        public RelayCommand CloseCommand { get; }

        private async Task OpenHomePageAsync()
        {
            try
            {
                // UseShellExecute = true lets the OS open the address with its default handler;
                // with false, .NET would try to start it as an executable and fail.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://vendor.example",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                await _messageDialogService.ShowErrorAsync("Ошибка", "Не удалось открыть страницу:\n" + ex.Message);
            }
        }

        private async Task OpenChangelogAsync()
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = ChangelogLink,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                await _messageDialogService.ShowErrorAsync("Ошибка", "Не удалось открыть список изменений:\n" + ex.Message);
            }
        }

        private async Task CheckUpdatesAsync()
        {
            // Without an update service, an information dialog is shown in place of the check and
            // the method returns.
            if (_updateService is null)
            {
                await _messageDialogService.ShowInfoAsync("Проверка обновлений", "Проверка обновлений пока не подключена к сервису.");
                return;
            }

            // Hands the whole check over to the update service's interactive mode.
            await _updateService.CheckForUpdates_InteractiveMode_Async();
        }
    }
}
