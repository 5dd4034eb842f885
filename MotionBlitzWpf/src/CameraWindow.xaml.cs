/*
 * Loads the window's XAML on construction; when the window closes and its Tag holds a MainWindow,
 * that window is asked to close and re-dock its external control window.
 */
using System;
using System.Windows;

using DisplayWindow;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaction logic for CameraWindow.xaml
    /// </summary>
    public partial class CameraWindow : System.Windows.Window
    {
        public CameraWindow()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.Tag is MainWindow)
            {
                ((MainWindow)Tag).closeExternalControlWindow();
            }
        }
    }
}
