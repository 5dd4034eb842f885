/*
 * A splash window that shows a background image along with version, state and mode texts, plus a
 * selector that builds either this window or StartupWindow from an integer mode and forwards each
 * call to it. The window's update, open and close methods can be called from any thread. Off the
 * window's dispatcher thread, each method re-invokes itself through Dispatcher.Invoke, which
 * blocks the caller until the UI thread has run it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaktionslogik für StartupWindowLanravan.xaml
    /// </summary>
    public partial class StartupWindowLanravan : Window
    {
        /// <summary>
        /// Delegate types that let the methods below pass themselves back to Dispatcher.Invoke with
        /// matching signatures.
        /// </summary>
        delegate void setStateDelegate(string state);
        delegate void setModeDelegate(string mode);
        delegate void openWindowDelegate();
        delegate void closeWindowDelegate();


        public StartupWindowLanravan()
        {
            InitializeComponent();

            /// Border and Titlebar
            this.Topmost = false;
            this.ShowInTaskbar = false;
            this.Focusable = false;
            try
            {
                // Loads DefaultSplash.png from the folder of the running executable. Any exception
                // here is swallowed and the image source stays as it was.
                string directory = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                img_Background.Source = new BitmapImage(new Uri(directory + "\\DefaultSplash.png"));
            }
            catch (Exception)
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // TransformToDevice holds the display scale: 1 at 96 DPI and 1.25 at 120 DPI. Only a
            // scaled display switches the background to high-quality bitmap scaling. The
            // presentation source exists only once the window is loaded, which is why this runs in
            // Loaded.
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            if (m.M11 != 1 || m.M22 != 1)
            {
                RenderOptions.SetBitmapScalingMode(img_Background, BitmapScalingMode.HighQuality);
            }
        }

        public void setTitle(string version)
        {
        }
        public void SetVersion(string version)
        {

            // CheckAccess is false off the dispatcher thread. The call then repeats itself on that
            // thread and waits for it to finish.
            if (!CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<string>(SetVersion),version);
                
            }
            else
            {
                versionLB.Text = version;
            }
        }
        public void setState(string state)
        {
            // Uses the same marshaling as SetVersion, but compares threads directly and invokes at
            // Normal priority.
            if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                stateLB.Text = state;
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setStateDelegate(setState), state);
            }
        }
        public void setMode(string mode)
        {
            if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                modeLB.Text = mode;
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setModeDelegate(setMode), mode);
            }
        }
        public void open()
        {
            if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                Show();
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new openWindowDelegate(open));
            }
        }
        /// <summary>
        /// A closed WPF window cannot be shown again, so calling open after this throws, and
        /// another splash needs a new selector.
        /// </summary>
        public void closeWindow()
        {
            if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                Close();
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new closeWindowDelegate(closeWindow));
            }
        }

    }

    /// <summary>
    /// Wraps one of two splash windows chosen by mode: 0 gives StartupWindow, and any other value
    /// gives StartupWindowLanravan. Every method casts by the same _mode, so it must stay as set in
    /// the constructor.
    /// </summary>
    class StartupSplashSelector
    {
        /// <summary>
        /// Names for the two mode values. The constructor takes a plain int and treats every
        /// non-zero value like RALSAZA.
        /// </summary>
        public enum windowStyle { DEFAULT = 0, RALSAZA = 1 }

        /// <summary>
        /// Held as the base Window type and cast to the concrete class according to _mode in each
        /// method.
        /// </summary>
        Window startupWindow;
        private int _mode = 0;
        /// <summary>
        /// The window is created on the calling thread, which becomes its dispatcher thread. That
        /// thread must keep dispatching so that calls from other threads, blocked in
        /// Dispatcher.Invoke, can complete.
        /// </summary>
        public StartupSplashSelector(int mode)
        {
            _mode = mode;
            if (_mode == 0)
            {
                startupWindow = new StartupWindow();
            }
            else
            {
                startupWindow = new StartupWindowLanravan();
            }

        }

        /// <summary>
        /// Forwards to the chosen window, which marshals the call to its own thread.
        /// </summary>
        public void setState(string state)
        {
            if (_mode == 0)
            {
                ((StartupWindow)startupWindow).setState(state);
            }
            else
            {
                ((StartupWindowLanravan)startupWindow).setState(state);
            }
        }
        public void setMode(string mode)
        {
            if (_mode == 0)
            {
                ((StartupWindow)startupWindow).setMode(mode);
            }
            else
            {
                ((StartupWindowLanravan)startupWindow).setMode(mode);
            }
        }
        public void setVersion(string version)
        {
            if (_mode == 0)
            {
                ((StartupWindow)startupWindow).SetVersion(version);
            }
            else
            {
                ((StartupWindowLanravan)startupWindow).SetVersion(version);
            }
        }

        public void setTitle(string version)
        {
            if (_mode == 0)
            {
                ((StartupWindow)startupWindow).setTitle(version);
            }
            else
            {
                ((StartupWindowLanravan)startupWindow).setTitle(version);
            }
        }

        public void open()
        {
            if (_mode == 0)
            {
                ((StartupWindow)startupWindow).open();
            }
            else
            {
                ((StartupWindowLanravan)startupWindow).open();
            }
        }

        public void close()
        {
            if (_mode == 0)
            {
                ((StartupWindow)startupWindow).closeWindow();
            }
            else
            {
                ((StartupWindowLanravan)startupWindow).closeWindow();
            }
        }
    }
}
