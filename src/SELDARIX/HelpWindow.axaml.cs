/*
 * Hosts a help page in an embedded web view and falls back to an error panel when the view cannot
 * start or the page fails to load. The Uri constructor chains to the parameterless one, so the
 * controls exist and both event handlers are attached before the Url is set. The stored Uri is
 * also what the open-in-browser button hands to the shell.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Diagnostics;

namespace SELDARIX;

public partial class HelpWindow : Window
{
    private Uri? _helpUrl;

    /// <summary>
    /// Built this way, the window has no help Uri, so the open-in-browser button does nothing.
    /// </summary>
    public HelpWindow()
    {
        InitializeComponent();

        HelpWebView.WebViewCreated += HelpWebView_WebViewCreated;
        HelpWebView.NavigationCompleted += HelpWebView_NavigationCompleted;
    }

    public HelpWindow(Uri helpUrl) : this()
    {
        _helpUrl = helpUrl;
        // Setting Url starts navigation, and its result arrives through the handlers attached
        // above.
        HelpWebView.Url = helpUrl;
    }

    private void HelpWebView_WebViewCreated(object? sender, WebViewCore.Events.WebViewCreatedEventArgs e)
    {
        if (!e.IsSucceed)
        {
            ShowWebViewError(e.Message ?? "WebView2 не удалось инициализировать.");
        }
    }

    private void HelpWebView_NavigationCompleted(object? sender, WebViewCore.Events.WebViewUrlLoadedEventArg e)
    {
        if (!e.IsSuccess)
        {
            ShowWebViewError("WebView2 не смог загрузить локальный файл справки.");
        }
    }

    /// <summary>
    /// Both failure paths end here, swapping the web view for the error panel so the user still
    /// sees the message.
    /// </summary>
    private void ShowWebViewError(string message)
    {
        HelpWebView.IsVisible = false;
        ErrorText.Text = message;
        ErrorPanel.IsVisible = true;
    }

    private void OpenInBrowser_Click(object? sender, RoutedEventArgs e)
    {
        if (_helpUrl is null)
        {
            return;
        }

        // LocalPath is passed to the shell, so this assumes a file Uri; UseShellExecute opens it
        // with the system's associated application.
        Process.Start(new ProcessStartInfo
        {
            FileName = _helpUrl.LocalPath,
            UseShellExecute = true
        });
    }
}
