/*
 * Lets a group of radio buttons share one bound value: a button shows as checked when the value
 * equals its ConverterParameter, and checking it writes that parameter back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace torderel.View.Converter
{
    public class RadioButtonCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns Binding.DoNothing, so the button being cleared does not overwrite
            // the value that the newly checked button has just set.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
