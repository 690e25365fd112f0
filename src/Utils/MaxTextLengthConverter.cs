/*
 * Binding converter that cuts a value's text to at most the number of characters given as the
 * converter parameter; null passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace lansaTor.Utils
{
    public class MaxTextLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return value;

            // The parameter may arrive as a XAML string such as "4", which Convert.ToInt32 parses;
            // with 4, "abcdef" becomes "abcd".
            int maxLength = System.Convert.ToInt32(parameter);
            string original = value.ToString();

            if (original.Length <= maxLength)
                return original;
            else
                return original.Substring(0, maxLength);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
