using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace RenreFen.Components
{
    /// <summary>
    /// Binds a RadioButton's IsChecked to a number or enum setting. The button is checked when the
    /// setting is one of the comma-separated numbers of the ConverterParameter; checking it sets
    /// the first of them, and unchecking it leaves the setting to the button checked instead.
    /// </summary>
    public class ValueToCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int number = System.Convert.ToInt32(value);
            return ((string)parameter).Split(',').Any(item => int.Parse(item) == number);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(bool)value)
                return Binding.DoNothing;
            int number = int.Parse(((string)parameter).Split(',')[0]);
            return targetType.IsEnum ? Enum.ToObject(targetType, number) : number;
        }
    }
}
