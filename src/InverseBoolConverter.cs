/*
 * Binding converter that negates boolean values and returns any other value, null included,
 * unchanged; converting back is unsupported and always throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ProMISe
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return value;
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
