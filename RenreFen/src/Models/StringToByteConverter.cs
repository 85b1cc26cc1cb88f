/*
 * Converts between a byte and hex text for WPF bindings, showing two uppercase hex digits and
 * parsing hex input back, with zero returned for unusable input.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenreFen.Models
{
    /// <summary>
    /// Binding converter for converting a hex only string into a byte to assign to 1 byte object properties
    /// </summary>
    public class StringToByteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: 10 formats as "A" and is padded to "0A". A value that is not a boxed byte
            // throws on the cast.
            return ((byte)value).ToString("X").PadLeft(2, '0');
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string tmpval;
            if (value is string)
            {
                tmpval = (string)value;
                // Up to four characters pass this check, but Byte.Parse still rejects values above
                // FF, such as "1FF", which then reach the catch.
                if (!string.IsNullOrEmpty(tmpval) && tmpval.Length <= 4)
                {
                    byte _byte = 0;
                    try
                    {
                        _byte = Byte.Parse(tmpval, NumberStyles.HexNumber);

                    }
                    catch (Exception)
                    {

                        MessageBox.Show("Error: " + $"{tmpval} Value is out of range. Please try again.");
                        return (byte)0;
                    }


                    return _byte;
                }
            }

            // Null, non-string, empty or over-long input yields zero without a message.
            return (byte)0;

        }

    }
}
