/*
 * Code-behind for a window that builds its view model from a SeldaRix_Works instance, starts the
 * view model's asynchronous initialization when the window opens and disposes it when the window
 * closes. The button and Enter-key handlers forward to view-model commands, each only when the
 * data context is of the type that handler checks for.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace SELDARIX
{
    public partial class TrialWindow : Window
    {
        /// <summary>
        /// Builds a default SeldaRix_Works over a new StorageWorks, passing whether the process
        /// runs on Linux.
        /// </summary>
        public TrialWindow() : this(new SeldaRix_Works(new StorageWorks(OperatingSystem.IsLinux(), null, "ZALLARO-VV-Avalonia")))
        {
        }

        public TrialWindow(SeldaRix_Works seldaRix, IMessageDialogService? messageDialogService = null)
        {
            InitializeComponent();
            this.DataContext = new TrialWindowViewModel(seldaRix, messageDialogService);
            // The handler is async void, so an exception from InitializeAsync is not returned to
            // any caller.
            this.Opened += async (_, _) =>
            {
                if (this.DataContext is RemoteControlWindowViewModel viewModel)
                {
                    await viewModel.InitializeAsync();
                }
            };
            this.Closed += (_, _) =>
            {
                if (this.DataContext is RemoteControlWindowViewModel viewModel)
                {
                    viewModel.Dispose();
                }
            };
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            if (this.DataContext is RemoteControlWindowViewModel viewModel)
            {
                viewModel.CloseCommand.Execute(null);
            }

            // Closes whatever the data context is; false becomes the result of a ShowDialog call
            // awaiting this window.
            this.Close(false);
        }

        private void FrequencyRangeField_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && this.DataContext is TrialWindowViewModel viewModel)
            {
                viewModel.ApplyRandomNowCommand.Execute(null);
            }
        }

        private void AmplitudeField_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && this.DataContext is RemoteControlWindowViewModel viewModel)
            {
                viewModel.ApplyAmplitudeCommand.Execute(null);
            }
        }
    }
}
