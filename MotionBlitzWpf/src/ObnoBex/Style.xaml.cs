/*
 * Code-behind for a WPF resource dictionary, giving it a TextBox GotFocus handler that takes no
 * action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ObnoBex
{
    public partial class Style : ResourceDictionary
    {
        public void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
