/*
 * Backs a yes/no dialog shown after template work completes. The window builds or receives a view
 * model, and each button runs the matching command to set DialogResult. The window then closes
 * with that value, which becomes the dialog result for the caller. A small converter that flips
 * booleans sits alongside.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia;
using Avalonia.Interactivity;

namespace SELDARIX
{
	public class BooleanNegationConverter : Avalonia.Data.Converters.IValueConverter
	{
		public static readonly BooleanNegationConverter Instance = new BooleanNegationConverter();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Non-boolean values, including null, pass through unchanged in both directions.
			if (value is bool b)
				return !b;
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool b)
				return !b;
			return value;
		}
	}

	public class ChooseActionViewModel : ViewModelBase
	{
		private readonly IMessageDialogService _messageDialogService;
		private readonly string _templateName;

		public string Message { get; }
		/// <summary>
		/// Stays null until YesCommand or NoCommand runs.
		/// </summary>
		public bool? DialogResult { get; private set; }

		public RelayCommand YesCommand { get; }
		public RelayCommand NoCommand { get; }

		public ChooseActionViewModel(string templateName = null, IMessageDialogService messageDialogService = null)
		{
			_messageDialogService = messageDialogService ?? new AvaloniaMessageDialogService();
			// Without a template name, a fixed phrase is put into the message instead.
			_templateName = templateName ?? "текущему шаблону";
			Message = $"Работа по шаблону успешно завершена!\nПродолжить работу с шаблоном \"{_templateName}\"?";

			YesCommand = new RelayCommand(() => {
				DialogResult = true;
			});
			NoCommand = new RelayCommand(() => {
				DialogResult = false;
			});
		}
	}

	public partial class ChooseActionWindow : Window
	{
		/// <summary>
		/// Passes nulls, so a new view model without a template name is created.
		/// </summary>
		public ChooseActionWindow() : this(null, null) { }

		public ChooseActionWindow(string templateName = null, ChooseActionViewModel viewModel = null)
		{
			DataContext = viewModel ?? new ChooseActionViewModel(templateName);
			InitializeComponent();
		}

		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as ChooseActionViewModel;
			// If DataContext is not this view model type, the click neither runs a command nor
			// closes the window.
			if (vm != null)
			{
				vm.YesCommand.Execute(null);
				Close(vm.DialogResult);
			}
		}

		private void NoButton_Click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as ChooseActionViewModel;
			if (vm != null)
			{
				vm.NoCommand.Execute(null);
				Close(vm.DialogResult);
			}
		}
	}

}
