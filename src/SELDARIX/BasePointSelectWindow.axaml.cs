/*
 * Dialog window whose OK and Cancel buttons run the bound base-point selection view model's
 * commands, then close based on the view model's DialogResult.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ReportsTemplatesWorks;

namespace SELDARIX;

public partial class BasePointSelectWindow : Window
{
    /// <summary>
    /// Chains to the main constructor with a newly constructed Report.
    /// </summary>
    public BasePointSelectWindow()
        : this(new Report())
    {
    }

    public BasePointSelectWindow(Report report, BasePointSelectViewModel? viewModel = null)
    {
        DataContext = viewModel ?? new BasePointSelectViewModel(report);
        InitializeComponent();
    }

    private void OkButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is BasePointSelectViewModel viewModel)
        {
            viewModel.OkCommand.Execute(null);
            // The window stays open whenever the OK command leaves DialogResult anything other
            // than true.
            if (viewModel.DialogResult == true)
            {
                Close(true);
            }
        }
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is BasePointSelectViewModel viewModel)
        {
            viewModel.CancelCommand.Execute(null);
            // Cancel always closes, passing whatever result the command set, including null.
            Close(viewModel.DialogResult);
        }
    }
}
