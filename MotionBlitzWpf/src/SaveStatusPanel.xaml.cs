/*
 * Shows the progress of one image export: target directory, progress bar with percentage, and a
 * status line. startExport resets state and starts a 500 ms timer that animates dots on the status
 * text. The first setCurrentValue then runs startTransfer, which stops that timer and starts the
 * stopwatches that drive the remaining-time estimate. stopExport halts everything and shows the
 * wait text. A static list of all registered panels, guarded by thisLock, lets the
 * display-while-export checkbox be mirrored across every panel until deletePanel removes one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Diagnostics;

using System.Timers;
using System.Windows.Threading;
using PluginInterface;

namespace MotionBlitzWpf {
    /// <summary>
    /// Interaction logic for SaveStatusPanel.xaml
    /// </summary>
    public partial class SaveStatusPanel : System.Windows.Controls.UserControl {

        /// <summary>
        /// Measures time since the first progress value; the export speed is derived from it.
        /// </summary>
        System.Diagnostics.Stopwatch _stopWatch = null;
        /// <summary>
        /// Restarted after each estimate so the remaining time is refreshed at most every 2 s.
        /// </summary>
        System.Diagnostics.Stopwatch _stepWatch = null;
        System.Timers.Timer _timer = null;
        /// <summary>
        /// Holds the max passed to startExport and serves as the total for the percentage and the
        /// remaining count.
        /// </summary>
        Int64 numberOfImages = 0;
        /// <summary>
        /// Makes startTransfer act only on the first progress value of each export.
        /// </summary>
        bool _transferStarted = false;
        /// <summary>
        /// Cycles 0 to 3 and gives the number of dots appended to the status text.
        /// </summary>
        byte dotCounter = 0;
        private string defaultString = "";
        private string waitString = "";
        private string timeRemaining = "";
        /// <summary>
        /// Shared by all instances; every access goes through thisLock.
        /// </summary>
        private static List<SaveStatusPanel> panels = new List<SaveStatusPanel>();
        private static object thisLock = new object();
        
        public SaveStatusPanel(bool displayWhileExport) {

            InitializeComponent();
            updateInfoLabelContent(waitString);
            setDisplayWhileExport(displayWhileExport);

            // Stays registered until deletePanel is called.
            lock(thisLock) {
                panels.Add(this);
            }

            try {
                // FindResource throws when a key is missing; the catch leaves the remaining
                // strings at their initial values.
                defaultString = (String)Application.Current.FindResource("Dict_MainMsg_INIT_IMAGE_EXPORT");
                waitString = (String)Application.Current.FindResource("Dict_MainMsg_PLEASE_WAIT");
                timeRemaining = (String)Application.Current.FindResource("Dict_MainExportTimeRemaining");
            } catch (Exception) { }
       
        }

        

        /// <summary>
        /// Entfernt dieses Panel aus der Liste der verwalteten Panels.
        /// </summary>
        public void deletePanel() {
            lock (thisLock) {
                panels.Remove(this);
            }
        }

        /// <summary>
        /// Hiermit läuft ein Ticker, wenn der Export aufgrund der hohen Datenrate und des langsamen USB-Sticks noch nicht gestartet ist.
        /// Zum Start werden einige Punkte hinzugefügt und diese nach allen 500ms wieder gelöscht.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e) {
            
            // The counter goes 1, 2, 3, 0; every "..." is removed from the default text and 0 to 3
            // dots are appended, so the text grows dot by dot and restarts.
            dotCounter ++;
            if (dotCounter > 3) {
                dotCounter = 0;
            }
            String defStr = defaultString.Replace("...", "");
            for (byte i = 0; i < dotCounter; i++) {
                defStr += ".";
            }
            // Runs on a thread-pool thread, so the text goes through the marshalling setter.
            updateInfoLabelContent(defStr);
        }

        /// <summary>
        /// The delegate for the start export.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="exportDirectory"></param>
        private delegate void startExportDelegate(Int64 min, Int64 max, string exportDirectory);

        public void startExport(Int64 min, Int64 max, string exportDirectory){

            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {

                AbortBtn.IsEnabled = true;
                // The percentage is val / max; for example, val 250 with max 1000 shows "25.00%".
                numberOfImages = (Int64)max;
                imagePBar.Minimum = (Int64)min;
                imagePBar.Maximum = (Int64)max;
                imagePBar.Value = 0;

                // Fresh stopwatches each export, so elapsed time from a previous run doesn't carry
                // over.
                _stopWatch = new Stopwatch();
                _stepWatch = new Stopwatch();
                _transferStarted = false;

                directoryTB.Text = exportDirectory;
                directoryTB.ToolTip = exportDirectory;

                updateInfoLabelContent(defaultString);
                statusProgressTB.Text = String.Format("{0:F2}%", 0);
                
                // A new timer per export; its Elapsed handler runs off the UI thread.
                _timer = new System.Timers.Timer(500);
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
                _timer.Start();

            } else {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new startExportDelegate(startExport), min, max, exportDirectory);
            }
        }


        private delegate void stopExportDelegate();

        public void stopExport() {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                AbortBtn.IsEnabled = false;
                // The null checks let stopExport run before any startExport has created these
                // objects.
                if (_stopWatch != null)
                    _stopWatch.Stop();
                if (_stepWatch != null)
                    _stepWatch.Stop();
                if (_timer != null)
                    _timer.Stop();
                updateInfoLabelContent(waitString);
            }else{
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new stopExportDelegate(stopExport));
            }

        }

        /// <summary>
        /// Needs startExport to have run first, since it uses _timer and both stopwatches.
        /// </summary>
        private void startTransfer() {
            if (!_transferStarted) {
                _transferStarted = true;
                _timer.Stop();
                _stopWatch.Start();
                // -1 shows the placeholder text until the first real estimate.
                updateTimeRemaing(-1);
                _stepWatch.Start();
            }
        }

        private delegate void updateInfoLabelContentDelegate(String value);

        public void updateInfoLabelContent(String value) {
			if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
				exportInfoTB.Text = value;
			}else{
				imagePBar.Dispatcher.Invoke(DispatcherPriority.Normal, new updateInfoLabelContentDelegate(updateInfoLabelContent), value);
			}
        }


        private delegate void updateTimeRemaingDelegate(int second);

        public void updateTimeRemaing(int second) {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                if (second == -1) {
                    exportInfoTB.Text = timeRemaining + " ...";
                } else {
                    // Hours are dropped: 3725 s gives 3725 % 3600 = 125, so m = 2, s = 5, shown as
                    // "02:05".
                    Int64 m = ((((Int64)second) % 3600) / 60);
                    Int64 s = ((Int64)(((Int64)second) % 3600) % 60);
                    exportInfoTB.Text = timeRemaining + " " + String.Format("{0:00}:{1:00}", m, s);
                }
            } else {
                imagePBar.Dispatcher.Invoke(DispatcherPriority.Normal, new updateTimeRemaingDelegate(updateTimeRemaing), second);
            }
        }


        private delegate void setCurrentValueDelegate(long val);

        public void setCurrentValue(long val) {
            if (imagePBar.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                startTransfer();
                imagePBar.Value = val;
                statusProgressTB.Text = String.Format("{0:F2}%", (((double)val) / ((double)numberOfImages)) * 100);
                
                // Estimates start only after 5 s of transfer and are then repeated at most every 2
                // s.
                if (_stopWatch.ElapsedMilliseconds > 5000 && _stepWatch.ElapsedMilliseconds > 2000) {
                    // Verbrauchte Zeit zurücksetzen, um einen korrekten Wert zu erhalten
                    _stepWatch.Reset();
                    _stepWatch.Start();

                    // For example, 300 images after 10 000 ms is 30 images/s; with 1000 in total,
                    // (1000 − 300) / 30 truncates to 23 s, shown as "00:23".
                    double exportSpeed = (double)val / ((double)_stopWatch.ElapsedMilliseconds / 1000);
                    int finalTime = (int)(((double)numberOfImages - (double)val) / exportSpeed);
                    updateTimeRemaing(finalTime);

                }
            } else {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setCurrentValueDelegate(setCurrentValue), val);
            }
        }


        public event EventHandler<EventArgs> abortClicked = null;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AbortBtn_Click(object sender, RoutedEventArgs e) {
            abortClicked(this, EventArgs.Empty);
        }

        public event EventHandler<BooleanArgs> displayWhileExportClicked = null;
        private void displayExportCB_Click(object sender, RoutedEventArgs e) {
            // Listeners are told first; then the clicked panel's state is copied to every
            // registered panel, including this one.
            displayWhileExportClicked(this, new BooleanArgs((Boolean) displayExportCB.IsChecked));
            lock (thisLock) {
                // for every save status panel that is being tracked
                for (int i = 0; i < panels.Count; i++) {
                    // setDisplayWhileExport blocks on each panel's dispatcher while thisLock is
                    // held.
                    panels[i].setDisplayWhileExport((Boolean)displayExportCB.IsChecked);
                }
            }
        }
        private delegate void setDisplayWhileExportDelegate(bool set);
        public void setDisplayWhileExport(bool set) {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread) {
                // Setting IsChecked in code does not raise Click, so mirroring doesn't fire
                // displayWhileExportClicked again.
                displayExportCB.IsChecked = set;
            } else {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setDisplayWhileExportDelegate(setDisplayWhileExport), set);
            }
        }
    }
}
