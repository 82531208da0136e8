/*
 * Starts the desktop application. On Windows it first points WebView2 at a loader DLL shipped
 * beside the executable and at a per-user data folder, then runs Avalonia with the desktop WebView
 * and exits the process once the lifetime returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.WebView.Desktop;
using Avalonia.Controls;
using Avalonia.Media;
using MsBox.Avalonia;
using Avalonia.Threading;

namespace SELDARIX;

class Program
{
    /// <summary>
    /// Resolves under the current user's local application data folder.
    /// </summary>
    internal static string WebViewUserDataFolder { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZALLARO-VV",
        "WebView2");

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args) 
    {
        if (OperatingSystem.IsWindows())
        {
            var webView2LoaderPath = Path.Combine(AppContext.BaseDirectory, "WebView2Loader.dll");
            // The loader folder is overridden only when the DLL actually sits in the base
            // directory.
            if (File.Exists(webView2LoaderPath))
            {
                Microsoft.Web.WebView2.Core.CoreWebView2Environment.SetLoaderDllFolderPath(AppContext.BaseDirectory);
            }

            // Set at process level, so it affects only this process and the processes it starts.
            Environment.SetEnvironmentVariable(
                "WEBVIEW2_USER_DATA_FOLDER",
                WebViewUserDataFolder,
                EnvironmentVariableTarget.Process);
        }

        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
        // Ends the process with code 0 even if foreground threads are still running.
        Environment.Exit(0);
    }


    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .UseDesktopWebView();
    
    /// <summary>
    /// Pumps the UI dispatcher for about 10 ms: a one-shot timer cancels the token, which ends the
    /// nested MainLoop and hands control back to the caller.
    /// </summary>
    public static void DoEvents()
    {
        var cancellationTokenSource = new CancellationTokenSource();

        DispatcherTimer.RunOnce(() => { cancellationTokenSource.Cancel(); }, TimeSpan.FromMilliseconds(10));
        Dispatcher.UIThread.MainLoop(cancellationTokenSource.Token);
    }
}
