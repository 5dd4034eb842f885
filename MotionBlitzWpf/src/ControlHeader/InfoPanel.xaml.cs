/*
 * Shows one source's master flag, playback flag and signed frame offset, and reports user changes
 * through three events that carry only this panel's id. The public getters and setters can be
 * called from any thread: off the UI thread they re-invoke themselves through a blocking
 * Dispatcher.Invoke. The offset lives in _currentOffset and the text box only mirrors it. It
 * changes by typing (committed on Return or focus loss), by mouse wheel, or by holding a
 * plus/minus button, which steps once and then starts a 100 ms repeating timer that keeps stepping
 * in the direction stored in _mode until release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PluginInterface;

using DorleDor;
using System.Runtime.InteropServices;

using XMLHelper;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;

namespace MotionBlitzWpf.ControlHeader {
    /// <summary>
    /// Interaction logic for InfoPanel.xaml
    /// </summary>
    public partial class InfoPanel : System.Windows.Controls.UserControl {

        /// <summary>
        /// Single source of the offset, written by text entry, wheel, buttons, the repeat timer and
        /// setOffset.
        /// </summary>
        private long _currentOffset = 0;
        /// <summary>
        /// Passed in every event as LongArgs, so one handler shared by several panels can tell
        /// which one raised it.
        /// </summary>
        private int _ID;
        private Timer _updateImageTimer;

        /// <summary>
        /// Set by the last button press and read by the timer tick: plus increments, minus
        /// decrements.
        /// </summary>
        private enum Mode { OFFSETPLUS = 0, OFFSETMINUS }
        private Mode _mode = Mode.OFFSETMINUS;



        public InfoPanel(int id) {

            _ID = id;
            InitializeComponent();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the tick must reach
            // offsetTB through updateOffset; AutoReset keeps it firing every 100 ms until a
            // MouseUp or the wheel stops it.
            _updateImageTimer = new Timer();
            _updateImageTimer.AutoReset = true;
            _updateImageTimer.Elapsed += new ElapsedEventHandler(_updateImageTimer_Elapsed);
            _updateImageTimer.Interval = 100;
        }

        public event EventHandler<LongArgs> masterClicked = null;
        private void masterCB_Click(object sender, RoutedEventArgs e) {
           if(masterClicked != null){ masterClicked(this, new LongArgs(_ID)); }
        }

        private delegate void setMasterStateDelegate(bool value, bool enabled);
        public void setMasterState(bool value, bool enabled) {
            // The caller waits until the UI thread has applied both values.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                masterCB.IsChecked = value;
                masterCB.IsEnabled = enabled;
            } else {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setMasterStateDelegate(setMasterState), value, enabled);
            }
        }

        private delegate bool getMasterStateDelegate();
        public bool getMasterState() {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                return (bool)masterCB.IsChecked;
            } else {
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getMasterStateDelegate(getMasterState));
            }
        }


        private delegate void setOffsetDelegate(long value, bool enabled);
        public void setOffset(long value, bool enabled) {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                // Updates text and field together but raises no offsetStateChanged, so
                // programmatic changes are not reported back.
                offsetTB.Text = value.ToString();
                _currentOffset = value;

                // The flag enables or disables the text box and both buttons as one group.
                if (enabled) {
                    offsetTB.IsEnabled = true;
                    offsetPlusBtn.IsEnabled = true;
                    offsetMinusBtn.IsEnabled = true;
                } else {
                    offsetTB.IsEnabled = false;
                    offsetPlusBtn.IsEnabled = false;
                    offsetMinusBtn.IsEnabled = false;
                }

            } else {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setOffsetDelegate(setOffset), value, enabled);
            }
        }

        private delegate long getOffsetDelegate();
        public long getOffset() {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                // Returns the field rather than the text, so typing is not visible here until
                // Return or focus loss runs checkTextBox.
                return _currentOffset;
            } else {
                return (long)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getOffsetDelegate(getOffset));
            }
        }


        public event EventHandler<LongArgs> playbackStateClicked = null;
        private void playbackCB_Click(object sender, RoutedEventArgs e) {

            // Workaround, falls ein Kopplung aktiv ist und die HighSpeed Playback-Kamera angeklickt wird
            // In diesem Kalle wird das HS-Play-CB deaktiviert, daher wird es wieder zurück gesetzt
            if ((bool)masterCB.IsChecked) {
                if (!(bool)playbackCB.IsChecked) {
                    playbackCB.IsChecked = true;
                }
            }
            // Raised whether or not the checkbox was just reverted, so handlers see playback still
            // checked while master is set.
            if(playbackStateClicked != null){ playbackStateClicked(this, new LongArgs(_ID)); }
        }

        private delegate bool getPlaybackStateDelegate();
        public bool getPlaybackState() {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                return (bool)playbackCB.IsChecked;
            } else {
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getPlaybackStateDelegate(getPlaybackState));
            }
        }

        private delegate void setPlaybackStateDelegate(bool value);
        public void setPlaybackState(bool value) {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                playbackCB.IsChecked = value;
            } else {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setPlaybackStateDelegate(setPlaybackState), value);
            }
        }


        public event EventHandler<LongArgs> offsetStateChanged = null;

        private void offsetPlusBtn_Click(object sender, RoutedEventArgs e) {
        }

        private void offsetMinusBtn_Click(object sender, RoutedEventArgs e) {
        }

        private void offsetTB_KeyDown(object sender, KeyEventArgs e) {
            // Only Return commits; other keys leave _currentOffset unchanged until focus leaves.
            if (e.Key == Key.Return) {
                checkTextBox();
            }
        }

        private void offsetTB_LostFocus(object sender, RoutedEventArgs e) {
            checkTextBox();
        }

        private void checkTextBox() {
            try {
                // Non-numeric or out-of-range text makes Convert.ToInt64 throw; for example "12a"
                // resets both the field and the box to 0.
                _currentOffset = Convert.ToInt64(offsetTB.Text);
            } catch {
                _currentOffset = 0;
                offsetTB.Text = _currentOffset.ToString();
            }
            // Raised on every commit, even when focus leaves without any edit.
            if(offsetStateChanged != null){ offsetStateChanged(this, new LongArgs(_ID)); }
        }

        void _updateImageTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // Holding plus from 5 gives 6 on press, then 7 after 100 ms, 8 after 200 ms, and so
            // on.
            if (_mode == Mode.OFFSETPLUS) {
                _currentOffset++;
            } else {
                _currentOffset--;
            }
            updateOffset(_currentOffset);
            // Task.Run lets the tick return without waiting for handlers, unlike the other paths,
            // which run them synchronously on the UI thread.
            if (offsetStateChanged != null) { System.Threading.Tasks.Task.Run(() => offsetStateChanged(this, new LongArgs(_ID))); }
        }

        private void offsetMinusBtn_MouseDown(object sender, MouseButtonEventArgs e) {
            // The immediate step makes a short click move exactly one, before the timer adds any
            // repeats.
            _currentOffset--;
            offsetTB.Text = _currentOffset.ToString();
            if (offsetStateChanged != null) { offsetStateChanged(this, new LongArgs(_ID)); }
            _mode = Mode.OFFSETMINUS;
            _updateImageTimer.Start();
        }

        private void offsetMinusBtn_MouseUp(object sender, MouseButtonEventArgs e) {
            // Only stops the timer; the same instance is restarted by the next press.
            _updateImageTimer.Stop();
        }

        private void offsetPlusBtn_MouseDown(object sender, MouseButtonEventArgs e) {
            _currentOffset++;
            offsetTB.Text = _currentOffset.ToString();
            if (offsetStateChanged != null) { offsetStateChanged(this, new LongArgs(_ID)); }
            _mode = Mode.OFFSETPLUS;
            _updateImageTimer.Start();
        }

        private void offsetPlusBtn_MouseUp(object sender, MouseButtonEventArgs e) {
            _updateImageTimer.Stop();
        }
        private delegate void updateOffsetDelegate(long value);
        /// <summary>
        /// Writes only the text; callers update _currentOffset first.
        /// </summary>
        private void updateOffset(long value) {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                offsetTB.Text = value.ToString();
            } else {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateOffsetDelegate(updateOffset), value);
            }
        }

        private void offsetTB_MouseWheel(object sender, MouseWheelEventArgs e) {
            // Stops any running repeat so the wheel and the timer don't both move the offset;
            // negative delta decrements, zero or positive increments.
            _updateImageTimer.Stop();
            if (e.Delta < 0) {
                _currentOffset--;
            } else {
                _currentOffset++;
            }
            updateOffset(_currentOffset);
            if (offsetStateChanged != null) { offsetStateChanged(this, new LongArgs(_ID)); }
        }
    }
}
