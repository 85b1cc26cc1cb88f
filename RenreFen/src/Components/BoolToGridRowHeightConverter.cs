using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenreFen.Components
{
	/// <summary> Converts boolean values to a GridRow height for two-way binding. </summary>
	[ValueConversion(typeof(bool), typeof(GridLength))]
	public class BoolToGridRowHeightConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// true gives a star row that fills the remaining space, and false collapses it to zero
			// height. A non-bool value throws on the cast.
			return (bool)value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return null;
		}
	}
}
