using System.Windows;

namespace SliderControl
{
    /// <summary>
    /// Moves the logical and the keyboard focus to a control, so that its key handlers receive the
    /// keys.
    /// </summary>
    public static class FocusHelper
    {
        public static void Focus(UIElement element)
        {
            element.Focus();
        }
    }
}
