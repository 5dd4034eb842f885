/*
 * Code-behind class for a XAML resource dictionary, with an empty constructor.
 */
using System.Windows;

namespace CameraDisplayWnd
{
    public partial class Style : ResourceDictionary
    {
        public Style()
        {
        }
    }
}
