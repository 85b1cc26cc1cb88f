/*
 * Passes a bool through a WPF binding unchanged, or negated when Inverse is set.
 */
using System;
using System.Windows.Data;

namespace RenreFen.Models
{
    public class BoolInverterConverter : IValueConverter
    {
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool)value;
            return Inverse ? !val : val;
        }

        /// <summary>
        /// A false value gives null, which leaves the source unset. A true value gives !Inverse:
        /// with Inverse true, a checked control writes false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool)value;
            if (!val)
            {
                return null;
            }
            return !Inverse;
        }
    }
}
