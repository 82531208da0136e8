/*
 * Shows an update-available dialog with two lines of text, an optional changelog link and Yes/No
 * buttons. The button handlers run the view model's commands, which set DialogResult, and then
 * close the window with that boolean as its result. The changelog link is opened through the
 * shell, and any failure is reported through the message dialog service.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SELDARIX
{
    public class UpdateFoundViewModel : ViewModelBase
    {
        private readonly IMessageDialogService _messageDialogService;

        public UpdateFoundViewModel(
            string line1Text,
            string changelogLink,
            string changelogLinkText,
            string line2Text,
            string title,
            IMessageDialogService? messageDialogService = null)
        {
            // With no service injected, a default dialog service is created so that error
            // reporting always has a target.
            _messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();

            Line1Text = line1Text;
            ChangelogLink = changelogLink;
            ChangelogLinkText = changelogLinkText;
            Line2Text = line2Text;
            WindowTitle = title;
            // The link counts as visible only when both the address and its label are non-blank;
            // OpenChangelogAsync checks this same flag.
            IsChangelogLinkVisible = !string.IsNullOrWhiteSpace(changelogLink) && !string.IsNullOrWhiteSpace(changelogLinkText);

            YesCommand = new RelayCommand(() =>
            {
                DialogResult = true;
            });
            NoCommand = new RelayCommand(() =>
            {
                DialogResult = false;
            });
            OpenChangelogCommand = new RelayCommand(async () => await OpenChangelogAsync());
        }

        public string Line1Text { get; }

        public string ChangelogLink { get; }

        public string ChangelogLinkText { get; }

        public string Line2Text { get; }

        public string WindowTitle { get; }

        public bool IsChangelogLinkVisible { get; }

        public bool DialogResult { get; private set; }

        public RelayCommand YesCommand { get; }

        public RelayCommand NoCommand { get; }

        public RelayCommand OpenChangelogCommand { get; }

        private async Task OpenChangelogAsync()
        {
            if (!IsChangelogLinkVisible)
            {
                return;
            }

            try
            {
                // UseShellExecute lets the operating system open the address with its default
                // handler instead of treating it as an executable path.
                Process.Start(new ProcessStartInfo
                {
                    FileName = ChangelogLink,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                await _messageDialogService.ShowErrorAsync("Ошибка", "Не удалось открыть список изменений:\n" + ex.Message);
            }
        }
    }

    public partial class UpdateFoundWindow : Window
    {
        /// <summary>
        /// The parameterless constructor chains to the view-model overload with null, which gives a
        /// default model whose empty strings hide the changelog link.
        /// </summary>
        public UpdateFoundWindow()
            : this(null)
        {
        }

        public UpdateFoundWindow(UpdateFoundViewModel? viewModel = null)
        {
            DataContext = viewModel ?? new UpdateFoundViewModel(string.Empty, string.Empty, string.Empty, string.Empty, "Информация");
            // DataContext is set before InitializeComponent, so bindings resolve against the view
            // model while the markup loads.
            InitializeComponent();
        }

        private void OpenChangelogButton_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is UpdateFoundViewModel vm)
            {
                vm.OpenChangelogCommand.Execute(null);
            }
        }

        private void YesButton_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is UpdateFoundViewModel vm)
            {
                vm.YesCommand.Execute(null);
                // The command runs first so that DialogResult is set before it is passed to Close
                // as the dialog's result.
                Close(vm.DialogResult);
            }
        }

        private void NoButton_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is UpdateFoundViewModel vm)
            {
                vm.NoCommand.Execute(null);
                Close(vm.DialogResult);
            }
        }
    }
}
