/*
 * Code-behind for an Avalonia dialog window. Each button runs the matching view-model command,
 * then closes the window, returning the view model's DialogResult to the caller.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;

namespace SELDARIX
{
    // В файле WarningWindowWithFlagWindow.axaml.cs
    public partial class WarningWindowWithFlagWindow : Window
    {
        public WarningWindowWithFlagWindow() : this(null) { }
        public WarningWindowWithFlagWindow(WarningWindowWithFlagViewModel? viewModel = null)
        {
            // Without a passed view model, a default one is created, so the bindings always have a
            // DataContext to read.
            DataContext = viewModel ?? new WarningWindowWithFlagViewModel("Предупреждение", string.Empty, false, false);
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not this view model type, the click does nothing and the window
            // stays open.
            if (DataContext is WarningWindowWithFlagViewModel vm)
            {
                vm.OkCommand.Execute(null);
                // DialogResult is read after the command runs, so any value the command sets is
                // what the caller gets.
                Close(vm.DialogResult);
            }
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is WarningWindowWithFlagViewModel vm)
            {
                vm.CancelCommand.Execute(null);
                Close(vm.DialogResult);
            }
        }
    }



}
