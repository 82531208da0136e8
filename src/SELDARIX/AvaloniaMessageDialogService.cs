/*
 * Shows message boxes through the MsBox.Avalonia library and turns the pressed button into a bool
 * or a ButtonResult. Each public helper builds a MessageDialogOptions record through the factory,
 * which fixes the button set and icon for each kind of dialog, and then calls ShowAsync. ShowAsync
 * picks the active desktop window as the owner. ShowCoreAsync then either builds a custom box with
 * its own labels for Yes/No and OK/Cancel, or uses the library's standard box for every other
 * button set.
 */
using MsBox.Avalonia.Enums;

namespace SELDARIX;

using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Models;
using MsBox.Avalonia.Base;
using System.Linq;
public sealed record MessageDialogOptions(string Title, string Message, ButtonEnum Buttons, Icon Icon);

/// <summary>
/// Question and confirmation both use the question icon and differ only in their buttons, Yes/No
/// versus OK/Cancel; the other three kinds show a single OK button.
/// </summary>
public static class MessageDialogOptionsFactory
{
    public static MessageDialogOptions CreateQuestion(string title, string message) =>
        new(title, message, ButtonEnum.YesNo, Icon.Question);

    public static MessageDialogOptions CreateConfirmation(string title, string message) =>
        new(title, message, ButtonEnum.OkCancel, Icon.Question);

    public static MessageDialogOptions CreateInfo(string title, string message) =>
        new(title, message, ButtonEnum.Ok, Icon.Info);

    public static MessageDialogOptions CreateWarning(string title, string message) =>
        new(title, message, ButtonEnum.Ok, Icon.Warning);
    
    public static MessageDialogOptions CreateError(string title, string message) =>
        new(title, message, ButtonEnum.Ok, Icon.Error);
}

public sealed class AvaloniaMessageDialogService : IMessageDialogService
{
    /// <summary>
    /// True only when the result is Yes; No or any other result gives false.
    /// </summary>
    public async Task<bool> AskQuestionAsync(string title, string message) =>
        await ShowAsync(MessageDialogOptionsFactory.CreateQuestion(title, message)) == ButtonResult.Yes;

    public async Task<bool> AskConfirmationAsync(string title, string message) =>
        await ShowAsync(MessageDialogOptionsFactory.CreateConfirmation(title, message)) == ButtonResult.Ok;

    public async Task ShowInfoAsync(string title, string message) =>
        await ShowAsync(MessageDialogOptionsFactory.CreateInfo(title, message));

    public async Task ShowWarningAsync(string title, string message) =>
        await ShowAsync(MessageDialogOptionsFactory.CreateWarning(title, message));
    
    public async Task ShowErrorAsync(string title, string message) =>
        await ShowAsync(MessageDialogOptionsFactory.CreateError(title, message));

    public Task<ButtonResult> ShowAsync(MessageDialogOptions options)
    {
        // When no active window is found, the box opens as a standalone window instead of a dialog
        // bound to an owner.
        Window? owner = FindActiveWindow();
        return ShowCoreAsync(options, owner);
    }

    /// <summary>
    /// Returns null when the application has no classic desktop lifetime or when none of its
    /// windows is active; if several windows are active, the first one wins.
    /// </summary>
    private static Window? FindActiveWindow() =>
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?
        .Windows.FirstOrDefault(w => w.IsActive);

    private static async Task<ButtonResult> ShowCoreAsync(MessageDialogOptions options, Window? owner)
    {
        // Yes/No gets custom buttons with labels in the UI language; the first button is the
        // default and the second is the cancel button.
        if (options.Buttons == ButtonEnum.YesNo)
        {
            MessageBoxCustomParams parameters = new MessageBoxCustomParams
            {
                ContentTitle = options.Title,
                ContentMessage = options.Message,
                Icon = options.Icon,
                Topmost = true,
                ButtonDefinitions = new[]
                {
                    new ButtonDefinition { Name = "Да", IsDefault = true },
                    new ButtonDefinition { Name = "Нет", IsCancel = true }
                }
            };

            IMsBox<string> box = MessageBoxManager.GetMessageBoxCustom(parameters);
            string result = owner is not null ? await box.ShowWindowDialogAsync(owner) : await box.ShowAsync();
            // The custom box returns the name of the clicked button as a string, so the result is
            // compared with the first label; any other string maps to No.
            return result == "Да" ? ButtonResult.Yes : ButtonResult.No;
        }

        if (options.Buttons == ButtonEnum.OkCancel)
        {
            MessageBoxCustomParams parameters = new MessageBoxCustomParams
            {
                ContentTitle = options.Title,
                ContentMessage = options.Message,
                Icon = options.Icon,
                Topmost = true,
                ButtonDefinitions = new[]
                {
                    new ButtonDefinition { Name = "ОК", IsDefault = true },
                    new ButtonDefinition { Name = "Отмена", IsCancel = true }
                }
            };

            IMsBox<string> box = MessageBoxManager.GetMessageBoxCustom(parameters);
            string result = owner is not null ? await box.ShowWindowDialogAsync(owner) : await box.ShowAsync();
            // Same matching as above: only the first label gives Ok, and everything else maps to
            // Cancel.
            return result == "ОК" ? ButtonResult.Ok : ButtonResult.Cancel;
        }

        // Every other button set, here the single OK used by info, warning and error, goes through
        // the standard box, whose ButtonResult is returned unchanged.
        var standardParameters = new MessageBoxStandardParams
        {
            ContentTitle = options.Title,
            ContentMessage = options.Message,
            ButtonDefinitions = options.Buttons,
            Icon = options.Icon,
            Topmost = true
        };

        IMsBox<ButtonResult> messageBox = MessageBoxManager.GetMessageBoxStandard(standardParameters);
        return owner is not null ? await messageBox.ShowWindowDialogAsync(owner) : await messageBox.ShowAsync();
    }
}
