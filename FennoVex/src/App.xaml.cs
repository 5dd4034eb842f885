using System.Windows;

namespace FennoVex
{
    /// <summary>
    /// Shows MainWindow, which opens the serial console.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
