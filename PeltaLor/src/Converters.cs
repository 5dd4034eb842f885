using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PeltaLor
{
    // Converters of the one-way bindings from the plug-in's settings to its info row
    // (createInfoControl).

    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected static Visibility VisibleIf(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Checked (true) shows the element; unchecked or undetermined collapses it.
    /// </summary>
    public class BoolToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return VisibleIf(value is bool && (bool)value);
        }
    }

    /// <summary>
    /// recordModeCB index 1 (ring) shows the element.
    /// </summary>
    public class RingVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return VisibleIf(value is int && (int)value == 1);
        }
    }

    /// <summary>
    /// recordModeCB index 0 (single) shows the element.
    /// </summary>
    public class SingleVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return VisibleIf(value is int && (int)value == 0);
        }
    }

    /// <summary>
    /// singleModeCB index 2 (burst trigger) shows the element.
    /// </summary>
    public class BurstTriggerModeToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return VisibleIf(value is int && (int)value == 2);
        }
    }

    /// <summary>
    /// The burst count slider value as a whole number.
    /// </summary>
    public class BurstFramesCntToStringConvertConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value).ToString();
        }
    }

    /// <summary>
    /// syncOutSelectCB index (the sync-out mode) as the name of the output signal.
    /// </summary>
    public class SyncOutConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is int && (int)value == 1) ? "ARM" : "Ready";
        }
    }
}
