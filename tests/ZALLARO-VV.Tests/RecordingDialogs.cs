using Avalonia.Platform.Storage;
using MsBox.Avalonia.Enums;
using SELDARIX;

namespace ZALLARO_VV.Tests;

/// <summary>Answers the program's message and file dialogs in place of the user, keeping the messages shown.</summary>
internal sealed class RecordingDialogs(string[]? openPaths = null, string? savePath = null) : IMessageDialogService, IFileDialogService
{
    /// <summary>
    /// Holds every message in the order it was shown, so a test can use Single or Empty to check
    /// how many dialogs the code under test raised.
    /// </summary>
    public List<string> Messages { get; } = new();
    public string? SuggestedName { get; private set; }
    /// <summary>
    /// Questions and confirmations always answer false, so the code under test takes its "no"
    /// branch.
    /// </summary>
    public Task<bool> AskQuestionAsync(string title, string message) { Messages.Add(message); return Task.FromResult(false); }
    public Task<bool> AskConfirmationAsync(string title, string message) { Messages.Add(message); return Task.FromResult(false); }
    public Task ShowInfoAsync(string title, string message) { Messages.Add(message); return Task.CompletedTask; }
    public Task ShowWarningAsync(string title, string message) { Messages.Add(message); return Task.CompletedTask; }
    public Task ShowErrorAsync(string title, string message) { Messages.Add(message); return Task.CompletedTask; }
    public Task<ButtonResult> ShowAsync(MessageDialogOptions options) { Messages.Add(options.Message); return Task.FromResult(ButtonResult.None); }
    /// <summary>
    /// Without constructor paths it returns an empty array, never null.
    /// </summary>
    public Task<string[]> ShowOpenFileDialogPathsAsync(IStorageProvider storageProvider, string title, bool allowMultiple, FilePickerFileType[] fileTypeFilter, string? suggestedFileName = null) => Task.FromResult(openPaths ?? Array.Empty<string>());
    public Task<string?> ShowSaveFileDialogPathAsync(IStorageProvider storageProvider, string title, string defaultExtension, FilePickerFileType[] fileTypeFilter, string? suggestedFileName = null)
    {
        // Kept so that a test can check the file name the code proposed.
        SuggestedName = suggestedFileName;
        return Task.FromResult(savePath);
    }
}
