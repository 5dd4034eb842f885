using System;
using System.Windows;
using System.Windows.Data;

namespace FileRecording
{
    /// <summary>
    /// Converter that makes an element visible only when the bound value equals 0 (ring mode).
    /// </summary>
    public class RingVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if ((int)value == 0)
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
