/*
 * Window that shows progress by driving its own ProgressViewModel, which stays its DataContext for
 * the window's whole lifetime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace SELDARIX;
public partial class ProgressWindow : Window
{
    private readonly ProgressViewModel _viewModel;

    public ProgressWindow()
    {
        _viewModel = new ProgressViewModel();
        // Assigned before InitializeComponent so that bindings find the view model when the markup
        // loads.
        DataContext = _viewModel;
        InitializeComponent();
    }

    public void ShowWindow()
    {
        _viewModel.Show();
        // Each showing resets the bar to indeterminate at 0 percent, while the previous message is
        // kept.
        _viewModel.SetProgress(true, 0);
        Show();
    }

    public void HideWindow()
    {
        _viewModel.Hide();
        Hide();
    }
    public void SetMessage(string message)
    {
        _viewModel.SetMessage(message);
    }
    public void SetProgress(bool isIndeterminate, int percent)
    {
        _viewModel.SetProgress(isIndeterminate, percent);
    }
}
