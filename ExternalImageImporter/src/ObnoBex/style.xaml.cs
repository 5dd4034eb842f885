/*
 * Code-behind for a resource dictionary with an empty focus handler.
 */
using System.Windows;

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
