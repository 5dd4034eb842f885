/*
 * A free-standing WPF window with no owner that records whether it has been closed, so callers can
 * check isClosed before using it; display clears the flag and shows the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RecordingModule
{
    /// <summary>
    /// Interaction logic for infowindow.xaml.
    /// </summary>
    public partial class InfoWindow : Window
    {
        private bool _isClosed;

        public InfoWindow()
            : base()
        {
            InitializeComponent();
            Owner = null;
            Closed += new EventHandler(InfoWindow_Closed);
        }

        private void InfoWindow_Closed(object sender, EventArgs e)
        {
            _isClosed = true;
        }

        public bool isClosed()
        {
            return _isClosed;
        }

        public void display()
        {
            // Cleared before showing, so a freshly displayed window reads as open.
            _isClosed = false;
            Show();
        }

        public void close()
        {
            this.Close();
        }
    }
}
