/*
 * On load, creates the serial link and initializes it, and connects to device index 0 only when
 * Initialize returned no error text. The status shows the first error or the connected device's
 * ID.
 */
using System;
using System.Windows;
using PrireTro.SerialCommunication;

namespace FennoVex
{
    /// <summary>
    /// Connects to the first camera found and opens the console on it.
    /// </summary>
    public partial class MainWindow : Window
    {
        private SerialGigE comClass;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comClass = new SerialGigE();
            string error = comClass.Initialize();
            if (string.IsNullOrEmpty(error))
                error = comClass.Connect(0);
            txbl_Status.Text = string.IsNullOrEmpty(error) ? "Connected to " + comClass.DeviceInfo.ID : error;

            // The console opens even when setup failed. As an owned window, it closes with this
            // one.
            ConsoleWindow console = new ConsoleWindow(comClass);
            console.Owner = this;
            console.Show();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            comClass.Dispose();
        }
    }
}
