/*
 * Contract for dialogs: the ask methods report the user's choice as a bool, the show methods only
 * wait for the dialog to close, and ShowAsync returns the raw button result.
 */
using MsBox.Avalonia.Enums;

namespace SELDARIX
{
    public interface IMessageDialogService
    {
        Task<bool> AskQuestionAsync(string title, string message);
        Task<bool> AskConfirmationAsync(string title, string message);
        Task ShowInfoAsync(string title, string message);
        Task ShowWarningAsync(string title, string message);
        Task ShowErrorAsync(string title, string message);
        Task<ButtonResult> ShowAsync(MessageDialogOptions options);
    }
}
