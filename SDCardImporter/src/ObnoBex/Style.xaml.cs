/*
 * Code-behind class for a WPF resource dictionary, including a TextBox GotFocus handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObnoBex
{
    public partial class Style : ResourceDictionary
    {
        public Style()
        {
        }

        public void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
