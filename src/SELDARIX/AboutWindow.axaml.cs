/*
 * Dialog window that binds to a given or newly built view model and closes with a false result
 * from its button.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SELDARIX
{
    public partial class AboutWindow : Window
    {
        public AboutWindow() : this((AboutViewModel?)null) { }

        public AboutWindow(AboutViewModel? viewModel = null)
        {
            // The lambda defers reading StorageProvider until the view model calls it.
            DataContext = viewModel ?? new AboutViewModel(() => StorageProvider);
            InitializeComponent();
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
