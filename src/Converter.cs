/*
 * Xamarin.Forms binding converters that turn a count into a bool, join a label with a positive
 * count, or pick one of several bound values; all of them are one-way, since each ConvertBack
 * throws.
 */
using System;
using ProMISe.Custom;
using Xamarin.Forms;

namespace ProMISe
{
    public class DraftCountVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value counts as zero; any other value must be a boxed int or the cast throws,
            // e.g. 3 gives true while 0 or -1 gives false.
            if (value == null) return false;
            return (int) value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return false;
            return (int) value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    
    class HideWhenSecondParamZeroConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Logger.Log("param " + (parameter?.ToString()) + ", targetType " + targetType, "Convert");
            
            // Expects at least two values; e.g. "Drafts" and 2 give "Drafts: 2", while 0, a
            // negative count or a second value that is not an int gives an empty string.
            if (values[1] is int amount)
            {
                if (amount > 0)
                {
                    return string.Format("{0}: {1}", values[0], values[1]);
                }
            }
            
            return "";
        }
        
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class FirstParamBoolSwitchConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Needs at least four values: a non-null fourth value wins outright, otherwise a first
            // value of true picks the second value, and false, null or any non-bool picks the
            // third.
            if (values[3] != null)
            {
                // Text override
                return values[3];
            }
            
            if (values[0] is bool boolValue && boolValue)
            {
                // True
                return values[1];
            }

            // False
            return values[2];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
