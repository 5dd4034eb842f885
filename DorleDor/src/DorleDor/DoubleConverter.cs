/*
 * WPF binding converter that shows a double with two decimals, using the current thread culture
 * rather than the culture argument.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace DorleDor
{
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-double value throws on the cast, and 3.14159 yields "3.14".
            System.String retValue = System.String.Format("{0:F2}", (double)value);
            return retValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
