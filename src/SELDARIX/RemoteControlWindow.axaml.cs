/*
 * Builds a window whose view model wraps a SeldaRix_Works instance, and ties the view model's
 * lifetime to the window's. InitializeAsync is awaited once the window opens, and Dispose runs
 * when it closes. Click and key handlers only forward to view model commands.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace SELDARIX;

public partial class RemoteControlWindow : Window
{
    /// <summary>
    /// Parameterless constructor creates a default SeldaRix_Works and no dialog service, then
    /// chains to the main constructor.
    /// </summary>
    public RemoteControlWindow()
        : this(new SeldaRix_Works(new StorageWorks(OperatingSystem.IsLinux(), null, "ZALLARO-VV-Avalonia", null), null), null)
    {
    }

    public RemoteControlWindow(SeldaRix_Works seldaRix, IMessageDialogService? messageDialogService = null)
    {
        InitializeComponent();
        DataContext = new RemoteControlWindowViewModel(seldaRix, messageDialogService);
        // Initialization waits for Opened instead of running in the constructor.
        Opened += async (_, _) =>
        {
            if (DataContext is RemoteControlWindowViewModel viewModel)
            {
                await viewModel.InitializeAsync();
            }
        };
        Closed += (_, _) =>
        {
            if (DataContext is RemoteControlWindowViewModel viewModel)
            {
                viewModel.Dispose();
            }
        };
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        (DataContext as RemoteControlWindowViewModel)?.CloseCommand.Execute(null);
        // False becomes the result of a ShowDialog call, after CloseCommand has already run.
        Close(false);
    }

    private void FrequencyField_KeyDown(object? sender, KeyEventArgs e)
    {
        // Only Enter triggers the command, and e.Handled is left unset.
        if (e.Key == Key.Enter && DataContext is RemoteControlWindowViewModel viewModel)
        {
            viewModel.ApplyFrequencyCommand.Execute(null);
        }
    }

    private void AmplitudeField_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && DataContext is RemoteControlWindowViewModel viewModel)
        {
            viewModel.ApplyAmplitudeCommand.Execute(null);
        }
    }
}
