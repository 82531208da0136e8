// Stand-in for the WebView package (a browser engine is not rebuilt): only the members the program
// names. The control never creates a browser; when shown it reports that the web view could not be
// created, so the window falls back to its own "open in browser" panel.
using Avalonia;
using Avalonia.Controls;

namespace AvaloniaWebView
{
    public class WebViewConfig
    {
        public string? UserDataFolder { get; set; }
    }

    public static class AvaloniaWebViewBuilder
    {
        public static void Initialize(Action<WebViewConfig> configure) => configure(new WebViewConfig());
    }

    public class WebView : Control
    {
        public Uri? Url { get; set; }

        public event EventHandler<WebViewCore.Events.WebViewCreatedEventArgs>? WebViewCreated;

        public event EventHandler<WebViewCore.Events.WebViewUrlLoadedEventArg>? NavigationCompleted;

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            WebViewCreated?.Invoke(this, new WebViewCore.Events.WebViewCreatedEventArgs
            {
                IsSucceed = false,
                Message = "Встроенный браузер недоступен в этой сборке."
            });
        }
    }
}

namespace WebViewCore.Events
{
    public class WebViewCreatedEventArgs : EventArgs
    {
        public bool IsSucceed { get; init; }
        public string? Message { get; init; }
    }

    public class WebViewUrlLoadedEventArg : EventArgs
    {
        public bool IsSuccess { get; init; }
    }
}

namespace Avalonia.WebView.Desktop
{
    public static class AppBuilderExtensions
    {
        public static AppBuilder UseDesktopWebView(this AppBuilder builder) => builder;
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public static class CoreWebView2Environment
    {
        public static void SetLoaderDllFolderPath(string folderPath) { }
    }
}
