using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using TorvaDor;

namespace SELDARIX
{
    public partial class App : Application
    {
        /// <summary>
        /// The WebView builder is configured before the base registration so every WebView shares
        /// the user data folder from Program.
        /// </summary>
        public override void RegisterServices()
        {
            AvaloniaWebView.AvaloniaWebViewBuilder.Initialize(config =>
            {
                config.UserDataFolder = Program.WebViewUserDataFolder;
            });
            base.RegisterServices();
        }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The process ends when the main window closes, even if dialogs such as
                // BackendInfoWindow are still open.
                desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
                // The view-model is set on the application, not the window; the window sees it
                // only if it does not set its own DataContext. Built first: it loads the settings
                // the window's update service reads.
                DataContext = new MainWindowWM();
                desktop.MainWindow = new MainWindow();
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
