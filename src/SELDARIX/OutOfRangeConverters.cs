using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace SELDARIX
{
	/// <summary>
	/// Out-of-range flag (bool) to the cell background: light red when out of range.
	/// </summary>
	public class OutOfRangeToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			=> value is true ? new SolidColorBrush(Color.FromRgb(255, 205, 205)) : Brushes.Transparent;

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			=> throw new NotSupportedException();
	}

	/// <summary>
	/// Out-of-range flag (bool) to the text colour: dark red when out of range.
	/// </summary>
	public class OutOfRangeToForegroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			=> value is true ? Brushes.DarkRed : Brushes.Black;

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			=> throw new NotSupportedException();
	}

	/// <summary>
	/// Out-of-range flag (bool) to the font weight: bold when out of range.
	/// </summary>
	public class OutOfRangeToFontWeightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			=> value is true ? FontWeight.Bold : FontWeight.Normal;

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			=> throw new NotSupportedException();
	}
}
