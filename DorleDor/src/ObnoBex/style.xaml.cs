/*
 * Code-behind for a resource dictionary whose focus handler selects all text in the focused
 * TextBox.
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
            ((TextBox)sender).SelectAll();
        }
    }

}
