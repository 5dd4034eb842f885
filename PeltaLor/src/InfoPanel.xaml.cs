using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using PluginInterface;

namespace ObnoBex
{
    /// <summary>
    /// One summary row of a connected camera for the host's info area. The plug-in binds every
    /// field to its own settings controls (Control.createInfoControl); the column widths follow
    /// the shared InfoHeader.
    /// </summary>
    public partial class InfoPanel : UserControl, IInfoPanel
    {
        /// <summary>
        /// Raised when the user clicks the row, so the plug-in can tell the host that this camera
        /// was selected.
        /// </summary>
        public event EventHandler<EventArgs> cameraSelectionClicked;

        public InfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The host marks the row of the selected camera.
        /// </summary>
        public void highlight(bool highlight)
        {
            Background = highlight ? Brushes.LightSteelBlue : null;
        }

        private void InfoPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            cameraSelectionClicked(this, EventArgs.Empty);
        }
    }
}
