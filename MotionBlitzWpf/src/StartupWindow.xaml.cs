/*
 * A startup window whose labels, visibility and closing can be driven from any thread. Each public
 * method checks whether it runs on the window's dispatcher thread and, if not, calls itself again
 * through Dispatcher.Invoke so the control change happens on the UI thread. The constructor loads
 * two images from the executable's folder and ignores any failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Media.Animation;

namespace MotionBlitzWpf
{
    /// <summary>
    /// StartupWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class StartupWindow : Window
    {
        public StartupWindow()
        {
            InitializeComponent();

            // Kept out of the taskbar and not focusable.
            this.Topmost = false;
            this.ShowInTaskbar = false;
            this.Focusable = false;

            try
            {
                // Image paths are built from the running executable's directory, not the working
                // directory. Any exception while loading is swallowed, so the window still opens
                // without the images.
                string exePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                IconImg.Source = new BitmapImage(new Uri(exePath + @"\DefaultIcon.png"));
                LogoImg.Source = new BitmapImage(new Uri(exePath + @"\DefaultLogo.png"));
            }
            catch (Exception)
            {
            }
        }

        public void setMode(String mode)
        {
        }

        public void setState(String state)
        {
            // Invoke is synchronous, so the caller blocks until the label is set. The repeated
            // call then runs on the UI thread and takes the else branch.
            if (this.Dispatcher.Thread != Thread.CurrentThread) this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setStateDelegate(setState), state);
            else stateLB.Content = state;
        }

        public void SetVersion(string version)
        {
            // CheckAccess does the same thread test that the other methods write out by hand.
            if (this.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(new Action<string>(SetVersion), version);
                return;
            }

            versionLB.Content = version;
        }

        public void setTitle(String title)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread) this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setTitleDelegate(setTitle), title);
            else titleLB.Content = title;
        }

        public void open()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread) this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new openWindowDelegate(open));
            else this.Show();
        }

        public void closeWindow()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread) this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new closeWindowDelegate(closeWindow));
            else this.Close();
        }

        /// <summary>
        /// These delegate types let each method pass itself to Dispatcher.Invoke. SetVersion uses
        /// Action&lt;string&gt; instead.
        /// </summary>
        private delegate void setStateDelegate(String state);
        private delegate void setTitleDelegate(String title);
        private delegate void closeWindowDelegate();
        private delegate void openWindowDelegate();
    }
}
