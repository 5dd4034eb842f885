using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObnoBex
{
    /// <summary>
    /// One summary row of a connected camera for the host's info area. The plug-in binds every
    /// field to its own settings controls (Control.createInfoControl); the column widths follow
    /// the shared InfoHeader.
    /// </summary>
    public partial class InfoPanel : UserControl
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

        private void InfoPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            cameraSelectionClicked(this, EventArgs.Empty);
        }
    }
}
