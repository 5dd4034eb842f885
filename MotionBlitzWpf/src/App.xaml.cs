using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaction logic for App.xaml: sets the application properties the windows read and
    /// shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title;

            Properties["AppTitle"] = title;
            Properties["AppVersion"] = assembly.GetName().Version.ToString(3);
            Properties["AppVendor"] = assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company;
            Properties["OperationMode"] = 0; // 0 = CUBE, 1 = LTR, 2 = KIT, 3 = LTR CXP, 4 = CVR CXP

            string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), title);
            Directory.CreateDirectory(appDataPath);
            Properties["AppDataPath"] = appDataPath;

            Properties["AvailableLanguages"] = "English";
            Properties["SelectedLanguage"] = "English";
            Properties["AssignedFile"] = "";

            // An argument Name=Value sets that application property (OperationMode as a number,
            // the others as text); any other argument is the file to open.
            foreach (string arg in e.Args)
            {
                int split = arg.IndexOf('=');
                if (split > 0)
                {
                    string name = arg.Substring(0, split);
                    string value = arg.Substring(split + 1);
                    Properties[name] = name == "OperationMode" ? int.Parse(value) : value;
                }
                else
                {
                    Properties["AssignedFile"] = arg;
                }
            }

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
