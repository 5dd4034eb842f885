/*
 * Shows a multi-camera checkbox and a sync tooltip target, and reports checkbox clicks to
 * subscribers through an event carrying the checked state. The public methods show or collapse the
 * checkbox, report whether it is visible, and set the tooltip. Each one works directly when called
 * on the control's UI thread. Otherwise it calls itself again through the Dispatcher
 * synchronously, so callers on other threads wait until the change is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PluginInterface;
using System.Threading;
using System.Windows.Threading;

namespace MotionBlitzWpf.ControlHeader
{
    /// <summary>
    /// Interaktionslogik für InfoHeader.xaml
    /// </summary>
    public partial class InfoHeader : UserControl
    {
        /// <summary>
        /// Raised with a null sender. A handler must be attached before the first click, because it
        /// is invoked without a null check.
        /// </summary>
        public event EventHandler<BooleanArgs> multiCamCBClicked;
        
        public InfoHeader()
        {
            InitializeComponent();
        }

        private void multiCamCB_Click(object sender, RoutedEventArgs e)
        {
            multiCamCBClicked(null, new BooleanArgs(multiCamCB.IsChecked.Value));
        }

        private delegate void showMultiCamModeDelegate(bool enable);
        public void showMultiCamMode(bool enable)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (enable)
                {
                    multiCamCB.Visibility = Visibility.Visible;
                }
                else
                {
                    multiCamCB.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // The re-entered call runs on the UI thread, so it takes the first branch.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new showMultiCamModeDelegate(this.showMultiCamMode), enable);
            }
        }

        private delegate bool isMultiCamModeDelegate();
        public bool isMultiCamMode()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // "Multi-cam mode" means the checkbox is visible, whatever its checked state.
                if (multiCamCB.Visibility == Visibility.Visible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Invoke returns object, so the boxed bool from the re-entered call is unboxed
                // here.
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new isMultiCamModeDelegate(this.isMultiCamMode));
            }
        }

        private delegate void setToolTipDelegate(ToolTip tooltip);
        public void setToolTip(ToolTip tooltip)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                SyncToolTip.ToolTip = tooltip;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setToolTipDelegate(this.setToolTip), tooltip);
            }
        }
    }
}
