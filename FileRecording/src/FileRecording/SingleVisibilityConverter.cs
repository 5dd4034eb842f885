/*
 * Converts a bound integer to WPF visibility. Exactly 1 shows the element and any other integer
 * collapses it, so the binding has to be one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PluginInterface;

namespace FileRecording
{
    /// <summary>
    /// Converter that makes an element visible only when the bound value equals 1.
    /// </summary>
    public class SingleVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed int. A long, a string or a null value throws here
            // instead of collapsing the element.
            if ((int)value == 1)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
