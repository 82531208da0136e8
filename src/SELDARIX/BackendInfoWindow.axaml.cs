using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Markup.Xaml;

namespace SELDARIX
{
    /// <summary>
    /// Diagnostic window that tells the user which document generator is currently active and,
    /// when LibreOffice/UNO could not be used, shows the captured <see cref="Exception"/>.
    /// </summary>
    public partial class BackendInfoWindow : Window
    {
        public BackendInfoWindow()
            : this(isUsingOpenOffice: false, unoFallbackException: null)
        {
        }

        /// <summary>
        /// With UNO active the fallback exception is ignored and the window keeps its compact
        /// height.
        /// </summary>
        public BackendInfoWindow(bool isUsingOpenOffice, Exception? unoFallbackException)
        {
            InitializeComponent();

            if (isUsingOpenOffice)
            {
                BackendNameBlock.Text = "LibreOffice / UNO";
                BackendNameBlock.Foreground = new SolidColorBrush(Color.Parse("#2E7D32"));
                return;
            }

            BackendNameBlock.Text = "Microsoft Excel";
            BackendNameBlock.Foreground = new SolidColorBrush(Color.Parse("#1565C0"));

            // The error section is shown only when Excel is in use and a UNO failure was captured.
            if (unoFallbackException is not null)
            {
                UnoErrorSection.IsVisible = true;
                UnoErrorBlock.Text = unoFallbackException.ToString();
                // The window cannot be resized by the user, so the height is raised here to fit
                // the scrollable error text.
                Height = 380;
            }
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
