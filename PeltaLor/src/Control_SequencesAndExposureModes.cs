/*
 * Handles the recording, sequence and exposure options of a WPF camera control. It loads
 * per-adapter stream parameters from an INI file and reports and restores the autosave state. It
 * turns frames-before and frames-after trigger input into positions on the trigger slider, and
 * maps record-sequence counts to combo box indexes before passing them to the exp* calls. It also
 * drives the single-record, max shutter, low light, fixed frame rate and dual slope options. Most
 * public entry points first check whether they are on the dispatcher thread and otherwise re-run
 * themselves through Dispatcher.Invoke or BeginInvoke. The _setValues flag is raised while code
 * changes controls itself, so handlers that test it skip their side effects.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using XMLHelper;
using PluginInterface;
using System.Windows.Threading;
using IniHelper;


namespace PeltaLor
{
    /// <summary>
    /// Interaction logic for Control.xaml
    /// </summary>
    public partial class Control : UserControl, ICameraPlugin
    {

        #region Public variables
        /// <summary>
        /// Fills conParam from the INI section named by macAddressNIC. It returns -1 if the file is
        /// missing, if any value fails its range check, or if any read or conversion throws.
        /// Available is cleared first and set only at the very end, so every early return leaves it
        /// false. Fields assigned before a failure stay changed in conParam, and the autosave
        /// directory is applied before any number is checked. On success it returns 0.
        /// </summary>
        public int getLastStreamSettings(ref CONNECTIONPARAMS conParam, string macAddressNIC)
        {
            conParam.Available = false;            
            string appDirectory = (string)Application.Current.Properties["AppDataPath"];

            // The INI file sits directly inside the folder stored in the application property
            // AppDataPath, for example <AppDataPath>\MFGGB.ini.
            string iniFileName = appDirectory + "\\" + "MFGGB.ini";
            FileInfo myFile = new FileInfo(iniFileName);
            if (!myFile.Exists)
                return -1;
            // Every key below is read from the section whose name is the adapter string passed in,
            // so each network adapter keeps its own settings.
            IniFile MyIni = new IniFile(iniFileName);
            try
            {
                string str = "";
                str = MyIni.IniReadValue(macAddressNIC, "AutoSaveDir");
                setAutosaveDirectory(str);
                str = MyIni.IniReadValue(macAddressNIC, "GevSCPSPacketSize");
                // Convert.ToInt32 throws on an empty or non-numeric string, so a missing numeric
                // key ends in the catch block and the whole load returns -1.
                int v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.GevSCPSPacketSize = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "FirstPacketTimeout");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.FirstPacketTimeout = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "PacketTimeout");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.PacketTimeout = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "RequestTimeout");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.RequestTimeout = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "DefaultImageTimeout");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.DefaultImageTimeout = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "AnswerTimeout");
                v = Convert.ToInt32(str);
                // AnswerTimeout and the two heartbeat values must be strictly positive, while the
                // values checked above also accept zero.
                if (v > 0)
                    conParam.AnswerTimeout = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "HeartbeatTimeout");
                v = Convert.ToInt32(str);
                if (v > 0)
                    conParam.HeartbeatTimeout = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "HeartbeatInterval");
                v = Convert.ToInt32(str);
                if (v > 0)
                    conParam.HeartbeatInterval = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "DefaultInterPacketDelay");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.InterPacketDelay = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "OutputInterPacketDelay");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.OutputPacketDelay = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "MaximumPendingResends");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.MaximumPendingResends = v;
                else
                    return -1;
                str = MyIni.IniReadValue(macAddressNIC, "OutputDataRate");
                v = Convert.ToInt32(str);
                if (v >= 0)
                    conParam.OutputDataRate = v;
                else
                    return -1;
                // An empty BlockTransferMode defaults to true. Otherwise Convert.ToBoolean accepts
                // "True" or "False" in any case, and other text throws, which makes the method
                // return -1.
                str = MyIni.IniReadValue(macAddressNIC, "BlockTransferMode");
                if (str == string.Empty)
                    _internalBlockTransferActive = true;
                else
                    _internalBlockTransferActive = Convert.ToBoolean(str);
                
                // The fast readout flag passed to the connection always mirrors the block transfer
                // setting just decided.
                conParam.FastReadoutActive = _internalBlockTransferActive;
                str = MyIni.IniReadValue(macAddressNIC, "RequestMode");
                if (str == string.Empty)
                    _RequestMode = 0; // use default RequestMode 
                else                
                {
                    // A numeric RequestMode outside 0..1, such as "3", falls back to 0 instead of
                    // failing. Non-numeric text still throws and yields -1.
                    _RequestMode = Convert.ToInt32(str);
                    if (_RequestMode < 0 || _RequestMode > 1)
                        _RequestMode = 0; // use default RequestMode in case out of bounds
                }
                conParam.RequestMode = _RequestMode;

            }
            catch (Exception)
            {
                return -1;
            }

            conParam.Available = true;

            return 0;
        }
        /// <summary>
        /// Copies the autosave fields into the ref arguments and always returns 0. In SINGLE record
        /// mode both frame counts are reported as -1, because the trigger range does not apply
        /// there. The fields are read directly, without going through the dispatcher.
        /// </summary>
        public int getAutoSaveState(ref bool active, ref string directory, ref string format, ref long framesBeforeTrigger, ref long framesAfterTrigger)
        {
            active = _autoSaveActive;
            directory = _exportDirectory;
            format = _exportFormat;
            if (_recordMode == RecordMode.SINGLE)
            {
                framesBeforeTrigger = -1;
                framesAfterTrigger = -1;
            }
            else
            {
                framesBeforeTrigger = _autosaveStartFrame;
                framesAfterTrigger = _autosaveEndFrame;
            }

            return 0;
        }
        /// <summary>
        /// Applies an autosave setup given relative to the trigger. It converts the frame counts
        /// into an absolute selection on the trigger slider. Example: with _currentTriggerPosition
        /// 99, 50 frames before and 100 after, start is 99+1-50 = 50 and end is 100+99+1 = 200. Off
        /// the UI thread it is only queued.
        /// </summary>
        private void setAutoSaveState(string directory, string format, long framesBeforeTrigger, long framesAfterTrigger)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                long startframe = _currentTriggerPosition + 1 - framesBeforeTrigger;
                long endframe = framesAfterTrigger + _currentTriggerPosition+1;

                // Clamping rules: a start below 0 or above _maxRecordFrames becomes 0, and an end
                // below 0 or above it becomes _maxRecordFrames. For example, with a maximum of
                // 1000 and 2000 frames after, end becomes 1000. An empty or reversed range resets
                // start to 0.
                if (startframe < 0)
                    startframe = 0;
                if (startframe > _maxRecordFrames)
                    startframe = 0;
                if (endframe < 0)
                    endframe = _maxRecordFrames;
                if (endframe > _maxRecordFrames)
                    endframe = _maxRecordFrames;
                if (startframe >= endframe)
                    startframe = 0;

                setAutosaveDirectory(directory);
                autosaveModeCB.IsChecked = true;
                // A format unknown to the combo box falls back to the position of the "rec" export
                // plugin, or to the first entry if that extension is not registered.
                if (exportFormatCB.Items.Contains(format))
                    exportFormatCB.SelectedItem = format;
                else
                {
                    string defaultExtension = "rec";
                    int index = ExportPluginServices.availableExportPlugins.getPosition(defaultExtension);
                    if (index == -1)
                        index = 0; // take first occurence
                    exportFormatCB.SelectedIndex = index;
                }

                // The flag is raised while the selection is changed in code, so handlers that test
                // _setValues treat it as a programmatic change.
                _setValues = true;
                // Both values were clamped to 0.._maxRecordFrames above, so the casts to int
                // cannot overflow as long as that maximum fits in an int.
                int start = (int)startframe;
                int end = (int)endframe;
                // start and end are passed by reference, so setSelectionRange receives whatever
                // values the slider leaves in them.
                triggerPosSLD.setRangeSelection(ref start, ref end);
                setSelectionRange(start, end);
                _setValues = false;

            }
            else
            {
                // BeginInvoke is asynchronous, so the caller returns before the state is applied.
                // The dispatcher passes directory and the three array items as the four
                // parameters.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new setAutoSaveStateDelegate(setAutoSaveState), directory, new Object[] { format, framesBeforeTrigger, framesAfterTrigger });
            }
        }

        #endregion
        #region Internal interface
        /// <summary>
        /// Flags a missing record file. An error expands the record panel and paints the file box
        /// red; clearing the error restores a white background.
        /// </summary>
        private void recordFileNotSelected(bool error)
        {
            if (error == true)
            {
                recordEXP.IsExpanded = true;
                recordFileTB.Background = Brushes.Red;
            }
            else
            {
                recordFileTB.Background = Brushes.White;
            }
        }
        /// <summary>
        /// On Return, takes the frames-before-trigger count and clamps it to 1.._maxRecordFrames.
        /// For example, with a maximum of 1000, 0 becomes 1 and 5000 becomes 1000. The slider value
        /// is this count directly. Non-numeric input throws, and the catch restores the text from
        /// the slider and shows an error box.
        /// </summary>
        private void framesBeforeTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int valex = 0;
                int minx = 1;
                int maxx = _maxRecordFrames;
                try
                {
                    valex = Convert.ToInt32(framesBeforeTB.Text);
                    if (valex > maxx)
                        valex = maxx;
                    else if (valex < minx)
                        valex = minx;
                    // setValue takes the value by reference and may adjust it, so the text box
                    // shows the value the slider actually accepted.
                    triggerPosSLD.setValue(ref valex);
                    framesBeforeTB.Text = valex.ToString();
                    updateCurrentTriggerPosition();
                }
                catch (Exception)
                {
                    framesBeforeTB.Text = (string)triggerPosSLD.getValue().ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }
        /// <summary>
        /// On Return, clamps the frames-after-trigger count to 0.._maxRecordFrames-1 and stores it
        /// on the slider as _maxRecordFrames minus that count. Example: with a maximum of 1000, 300
        /// frames after puts the slider at 700. Frames before and after share one slider this way.
        /// </summary>
        private void framesAfterTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int valex = 0;
                int minx = 0;
                int maxx = _maxRecordFrames-1;
                try
                {
                    valex = Convert.ToInt32(framesAfterTB.Text);
                    if (valex > maxx)
                        valex = maxx;
                    else if (valex < minx)
                        valex = minx;
                    int valex2 = _maxRecordFrames - valex;
                    triggerPosSLD.setValue(ref valex2);
                    // The text shows the clamped count, not any change setValue made to the slider
                    // value.
                    framesAfterTB.Text = valex.ToString();
                    updateCurrentTriggerPosition();
                }
                catch (Exception)
                {
                    int sliderValue = triggerPosSLD.getValue();
                    // Recovery inverts the mapping: a slider value of 700 with a maximum of 1000
                    // shows 300 frames after.
                    framesAfterTB.Text = (_maxRecordFrames - sliderValue).ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }

        /// <summary>
        /// Maps a sequence count of 1, 2, 4, 8 or 16 to combo indexes 0 to 4. Any other count
        /// leaves the selection unchanged. _setValues keeps recordSequenceCB_SelectionChanged from
        /// treating this as a user choice.
        /// </summary>
        public void setRecordSequences(int numberOfSequences)
        {
            _setValues = true;
            if (numberOfSequences == 1)
                recordSequenceCB.SelectedIndex = 0;
            else if (numberOfSequences == 2)
                recordSequenceCB.SelectedIndex = 1;
            else if (numberOfSequences == 4)
                recordSequenceCB.SelectedIndex = 2;
            else if (numberOfSequences == 8)
                recordSequenceCB.SelectedIndex = 3;
            else if (numberOfSequences == 16)
                recordSequenceCB.SelectedIndex = 4;
            _setValues = false;
        }

        /// <summary>
        /// Handles a user change of the sequence count. It refuses while _lockStack holds entries
        /// and reverts the combo box to the current count. If a recording exists, the user must
        /// confirm erasing it: No reverts the choice, and Yes drops the recording. The chosen index
        /// is then sent to the device as a sequence count.
        /// </summary>
        private void recordSequenceCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_setValues)
            {
                if (_lockStack.Count != 0)
                {
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_PleaseWaitUntilProcessHasFinished"));
                    setRecordSequences(_currentNumberOfRecordSequences);
                    return;
                }
                int retval = 0;
                if (_recordAvailable == true)
                {
                    MessageBoxResult msgBxResult = MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_ERASE_RECORDED_SEQUENCE"), (string)Application.Current.FindResource("Dict_MsgBoxWarning"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (msgBxResult == MessageBoxResult.No)
                    {
                        setRecordSequences(_currentNumberOfRecordSequences);
                        return;
                    }
                    else
                    {
                        _recordAvailable = false;
                        InvalidationArgs args = new InvalidationArgs(true, _pluginID);
                        // The invalidation handler is called directly only in Stop mode; in other
                        // modes only the flag is cleared.
                        if (_currentMode == ProgramModes.Stop)
                            internalStorageInvalidateHandler(null, args);
                    }
                }

                // Index-to-count mapping, the inverse of setRecordSequences: index 0 is 1
                // sequence, and indexes 1 to 4 are 2, 4, 8 and 16.
                if (recordSequenceCB.SelectedIndex == 0)
                {
                    retval = expSetNumberOfRecordSequences(1, _pluginID);
                    _currentNumberOfRecordSequences = 1;
                }
                else if (recordSequenceCB.SelectedIndex == 1)
                {
                    retval = expSetNumberOfRecordSequences(2, _pluginID);
                    _currentNumberOfRecordSequences = 2;
                }
                else if (recordSequenceCB.SelectedIndex == 2)
                {
                    retval = expSetNumberOfRecordSequences(4, _pluginID);
                    _currentNumberOfRecordSequences = 4;
                }
                else if (recordSequenceCB.SelectedIndex == 3)
                {
                    retval = expSetNumberOfRecordSequences(8, _pluginID);
                    _currentNumberOfRecordSequences = 8;
                }
                else if (recordSequenceCB.SelectedIndex == 4)
                {
                    retval = expSetNumberOfRecordSequences(16, _pluginID);
                    _currentNumberOfRecordSequences = 16;
                }

                // Only a successful device call recomputes frame limits and the trailer slider;
                // otherwise just the error box is shown.
                if (retval == 0)
                {
                    recordSequencesChanged();
                }
                else
                {
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_RECORD_SEQUENCES"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }

        /// <summary>
        /// Recomputes the limits that depend on the sequence count. It turns autosave off and reads
        /// the new frames per sequence into _maxRecordFrames, then refreshes the frame and time
        /// labels. It reads the trailer counter and finally sets up the trailer slider.
        /// </summary>
        private void recordSequencesChanged()
        {
            enableAutoSave(false);

            int minCount = 0;
            int maxCount = 0;
            int currentCount = 0;
            int errorCheck = 0;

            errorCheck = expGetMaxFramesPerSequence(ref currentCount, _pluginID);
            _maxRecordFrames = currentCount;

            updateRecordingFramesLabel(_maxRecordFrames);
            updateRecordingTimeLabel(_maxRecordFrames, _currentFrameRate);

            // The trailer counter is read before the error code of the frames query is checked,
            // and it reuses currentCount as its output.
            expGetTrailerCounter(ref minCount, ref maxCount, ref currentCount, _pluginID);

            // Error codes -1 and -2 from the frames query both zero the trailer fields and return
            // before the trailer slider is set up.
            if (errorCheck == -1)
            {
                _currentTrailerCounter = 0;
                _maxTrailerCounter = 0;
                return;
            }
            else if (errorCheck == -2)
            {
                _currentTrailerCounter = 0;
                _maxTrailerCounter = 0;
                return;
            }

            _currentTrailerCounter = currentCount;
            _maxTrailerCounter = maxCount;

            // check for loading a recorded sequence
            if (_ratioTotalFramesToAfterTriggerFrames == -1)
            {
                // set initialy the trailercounter
                _currentTrailerCounter = currentCount;
                // On first use the ratio of total to after-trigger frames is stored. Example: 1000
                // frames with a trailer of 250 gives a ratio of 4.
                _ratioTotalFramesToAfterTriggerFrames = (double)_maxRecordFrames / (double)_currentTrailerCounter;
            }
            else
            {
                // Later changes keep the same share of after-trigger frames. Example: with a ratio
                // of 4 and a new maximum of 500 frames, the trailer becomes 125.
                double frameCountdouble = _maxRecordFrames / (double)_ratioTotalFramesToAfterTriggerFrames;
                int trailerFrames = (int)frameCountdouble;

                // The range test uses the truncated int, but the clamp is written to the double,
                // which is truncated again on the next line. The result lies within
                // 0.._maxTrailerCounter.
                if (trailerFrames < 0)
                    frameCountdouble = 0;
                else if (trailerFrames > _maxTrailerCounter)
                    frameCountdouble = _maxTrailerCounter;
                _currentTrailerCounter = (int)frameCountdouble;
            }

            initTrailerSlider(minCount, _maxRecordFrames, _currentTrailerCounter);

        }


        /// <summary>
        /// Can be called from any thread. Off the UI thread it queues itself with BeginInvoke. On
        /// the UI thread it stops the state worker first, then raises recordingStoppedHandler if
        /// anyone subscribed.
        /// </summary>
        public void recordingStoppedByTrigger()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                stopCheckStateWorker();
                if (recordingStoppedHandler != null)
                    recordingStoppedHandler(this, new EventArgs());
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new recordingStoppedByTriggerDelegate(recordingStoppedByTrigger));
            }
        }

        /// <summary>
        /// Applies the single-record mode picked by the user, and ignores changes made while
        /// _setValues is raised. Index 0 records until the end, with no frame trigger and a burst
        /// count of 0. Index 1 records while the trigger is active. Index 2 is burst mode, with the
        /// count taken from burstCntSLD.
        /// </summary>
        private void singleModeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_setValues)
            {
                switch (singleModeCB.SelectedIndex)
                {
                    case 0:
                        burstCntSP.Visibility = Visibility.Hidden;
                        expSetSingleSettingRecordWhileTrigger(false, _pluginID);
                        expSetSingleSettingRecordBurstCnt(0, _pluginID);
                        enableFrameTrigger(false);
                        _singleRecordMode = SingleRecordMode.RECORDUNTILEND;
                        break;
                    case 1:
                        expSetSingleSettingRecordWhileTrigger(true, _pluginID);
                        burstCntSP.Visibility = Visibility.Hidden;
                        enableFrameTrigger(true);
                        _singleRecordMode = SingleRecordMode.RECORDWHILETRIGGER;
                        break;
                    case 2:
                        enableFrameTrigger(true);
                        expSetSingleSettingRecordWhileTrigger(false, _pluginID);
                        int minCount = 0;
                        int maxCount = 0;
                        int currentCount = 0;
                        // If the burst range query fails, the error box carries the suffix " -3".
                        // The frame trigger has already been enabled, but burst mode and
                        // _singleRecordMode are not set.
                        if (expGetSingleSettingRecordBurstCnt(ref minCount, ref maxCount, ref currentCount, _pluginID) != 0)
                        {
                            MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_INIT_SINGLE_RECORDING"), (string)Application.Current.FindResource("Dict_MsgBoxError")+" -3", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            burstCntSLD.Minimum = 1;
                            burstCntSLD.Maximum = maxCount;
                            // A device count of 0 is treated as unset and defaults to 10. The
                            // count is then read back from the slider because WPF coerces Value
                            // into Minimum..Maximum: with a maximum of 6, the default 10 becomes
                            // 6.
                            if (currentCount == 0)
                                burstCntSLD.Value = 10;
                            else
                                burstCntSLD.Value = currentCount;
                            _currentBurstCount = (int)burstCntSLD.Value;
                            expSetSingleSettingRecordBurstCnt((int)burstCntSLD.Value, _pluginID);
                            burstCntSP.Visibility = Visibility.Visible;
                            _singleRecordMode = SingleRecordMode.BURSTTRIGGER;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the burst slider value. From another thread it uses synchronous Invoke, so the
        /// caller blocks until the UI thread answers.
        /// </summary>
        public int getCurrentBurstCount()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
                return (int)burstCntSLD.Value;
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getCurrentBurstCountDelegate(getCurrentBurstCount));
        }

        /// <summary>
        /// Moves the burst slider one step per wheel notch, clamped to its range. A negative Delta
        /// steps down, and any other Delta, including 0, steps up.
        /// </summary>
        private void burstCntSLD_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double x = burstCntSLD.Value;
            if (e.Delta < 0)
            {
                x -= 1;
                if (x < burstCntSLD.Minimum)
                    x = burstCntSLD.Minimum;
                burstCntSLD.Value = x;
            }
            else
            {
                x += 1;
                if (x > burstCntSLD.Maximum)
                    x = burstCntSLD.Maximum;
                burstCntSLD.Value = x;
            }
        }
        private void maxShutterCB_Click(object sender, RoutedEventArgs e)
        {
            activateMaxShutter((bool)maxShutterCB.IsChecked);
        }
        public bool isMaxShutterActive()
        {
            if (this.CheckAccess() == false)
                return (bool)this.Dispatcher.Invoke(new Func<bool>(isMaxShutterActive));
            else
                return (bool)maxShutterCB.IsChecked;
        }
        /// <summary>
        /// Turning max shutter on checks the box and locks the manual shutter slider and text box.
        /// It then calls updateShutterTime(true). Turning it off only unlocks those controls and
        /// does not update the shutter time. Off the UI thread the call blocks through Invoke.
        /// </summary>
        private void activateMaxShutter(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    maxShutterCB.IsChecked = true;
                    shutterSLD.IsEnabled = false;
                    shutterTB.IsEnabled = false;
                    _maxShutterActive = true;
                    updateShutterTime(true);
                }
                else
                {
                    maxShutterCB.IsChecked = false;
                    _maxShutterActive = false;
                    shutterSLD.IsEnabled = true;
                    shutterTB.IsEnabled = true;
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new activateMaxShutterDelegate(activateMaxShutter), value);
            }

        }
        public void enableMaxShutter(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                maxShutterCB.IsEnabled = value;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableMaxShutterDelegate(enableMaxShutter), value);
            }
        }
        private void LowLightCB_Click(object sender, RoutedEventArgs e)
        {
            activateLowLightMode((bool)LowLightCB.IsChecked);
        }

        /// <summary>
        /// Permits access to the CheckBox named LowLightCB to read whether it is IsChecked or not.
        /// If Access is not permitted then the accessing thread has to wait until CheckBox can be accessed
        /// </summary>
        /// <returns>Returns the IsChecked state of CheckBox named LowLightCB</returns>
        public bool isLowLightActive()
        {
            // Off the UI thread the caller blocks through Invoke until the UI thread reads the
            // check box.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
                return (bool)LowLightCB.IsChecked;

            else
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new isLowLightActiveDelegate(isLowLightActive));
        }

        /// <summary>
        /// Switches low light mode, with the check box disabled during the switch. Enabling saves
        /// the max shutter state and turns max shutter off and locks it. It then freezes the frame
        /// rate control at _lowLightAndRoiControlFramerate. Disabling restores the frame rate, the
        /// earlier exposure and max shutter, and keeps the low light exposure for the next
        /// activation.
        /// </summary>
        public void activateLowLightMode(bool enable)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                LowLightCB.IsEnabled = false;
                if (enable)
                {
                    // This call is already on the UI thread, so it reads the check box directly.
                    if (isMaxShutterActive() == true)
                    {
                        _maxShutterStateBeforeLowLight = true;
                        activateMaxShutter(false);
                    }
                    else
                        _maxShutterStateBeforeLowLight = false;
                    enableMaxShutter(false);
                    LowLightCB.IsChecked = true;
                    enableFrameRate(false);
                    expSetFrameRate(_lowLightAndRoiControlFramerate, _pluginID);
                    // The normal exposure is saved before any low light exposure is applied, so
                    // disabling can restore it.
                    _lowLightShuttertime = _currentShuttertime;
                    // -1 means low light has not been left yet in this session, so there is no
                    // earlier low light exposure to re-apply, and updateShutterTime(true) is used
                    // instead.
                    if (_lastLowLightShutter == -1)
                    {
                        updateShutterTime(true);
                    }
                    else
                    {
                        expSetExposureTime(_lastLowLightShutter, _pluginID);

                        updateShutterTime(false);
                    }
                }
                else
                {

                    LowLightCB.IsChecked = false;
                    enableFrameRate(true);
                    int rmin = 0; int rmax = 0; int rcur = 0;
                    expGetFrameRate(ref rmin, ref rmax, ref rcur, _pluginID);
                    // The remembered rate is clamped into the device's current range. Example:
                    // with a range of 1..500, a stored 800 becomes 500.
                    if (_currentFrameRate > rmax)
                        _currentFrameRate = rmax;
                    else if (_currentFrameRate < rmin)
                        _currentFrameRate = rmin;
                    // The exposure used in low light is saved here so the next activation can
                    // re-apply it.
                    _lastLowLightShutter = _currentShuttertime;
                    // In ROI control mode the frame rate stays at the shared low light and ROI
                    // value instead of the remembered one.
                    if (_roiControlModeActive)
                    {
                        expSetFrameRate(_lowLightAndRoiControlFramerate, _pluginID);
                    }
                    else
                    {
                        expSetFrameRate(_currentFrameRate, _pluginID);
                    }
                    expSetExposureTime(_lowLightShuttertime, _pluginID);

                    updateShutterTime(false);

                    if (_maxShutterStateBeforeLowLight)
                    {
                        activateMaxShutter(true);
                    }

                    enableMaxShutter(true);
                }
                LowLightCB.IsEnabled = true;
                fpsFixCB.IsEnabled = true;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new activateLowLightModeDelegate(activateLowLightMode), enable);
            }

        }

        /// <summary>
        /// When the fixed frame rate option is visible and active, and _setValues is false, it
        /// tries to keep the requested rate. If the rate fits the ROI slider maximum and the
        /// maximum rate of the current width and height, nothing changes. Otherwise it searches for
        /// a larger region whose maximum rate no longer exceeds the request, and writes it to
        /// widthTB and heightTB. The request is always returned unchanged.
        /// </summary>
        public int seeToFixFrameRateFunctions(int valueFpsEingabe)
        {
            if ((fpsFixCB.Visibility == System.Windows.Visibility.Visible))
            {
                int XRes, YRes;
                int maxFramerate;
                maxFramerate = (int)getMaxFramerate_(Convert.ToUInt32(widthTB.Text), Convert.ToUInt32(heightTB.Text));
                XRes = (int)MaximumResX();
                // The starting height assumes a 3:2 ratio from the maximum width, for example 1920
                // wide gives 1280 high.
                YRes = 2 * XRes / 3;
                long YResgedreht = GetMaxResY((UInt32)valueFpsEingabe, (UInt32)XRes, (UInt32)YRes);


                if ((isFpsFix() == true) && (_setValues == false))
                {
                    if ((valueFpsEingabe <= (int)roifrmRateSLD.Maximum) && valueFpsEingabe <= maxFramerate)
                    {
                        XRes = Convert.ToInt32(widthTB.Text);
                        YRes = Convert.ToInt32(heightTB.Text);
                        return valueFpsEingabe;
                    }
                    else
                    {
                        _setValues = true;
                        int minXres = 0;
                        int minYres = 0;
                        int maxYres = 0;
                        // getMaxROI returns the largest height for the requested rate in maxYres.
                        // The width is then derived as 3*(height/2).
                        getMaxROI(valueFpsEingabe, ref minXres, ref minYres, ref XRes, ref maxYres);
                        YRes = maxYres;
                        XRes = 3 * (YRes / 2);
                        if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                        {
                            // Rounds the width up to the next step: 16 pixels for CUBE6 and
                            // CUBE6L, 32 for other cameras. Example: 450 becomes 480. A width that
                            // is already a multiple still gains a full step, so 480 becomes 512.
                            XRes = XRes + (16 - XRes % 16);
                        }
                        else
                        {
                            XRes = XRes + (32 - XRes % 32);
                        }
                        if (XRes > (int)MaximumResX())
                            XRes = (int)MaximumResX();
                        YRes = 2 * XRes / 3;
                        YResgedreht = GetMaxResY((UInt32)valueFpsEingabe, (UInt32)XRes, (UInt32)YRes);
                        maxFramerate = (int)getMaxFramerate_(XRes, YRes);

                        // Grows the region one width step at a time with a 4:3 height, forced
                        // even, until the maximum rate of the region is no longer above the
                        // request. A width below 128 is raised to 128 and grows only in height, by
                        // 2. The loop also stops when YResgedreht reaches the ROI control's
                        // maximum height, when full width is reached with YResgedreht at least
                        // YRes, or at 128x2 when the maximum rate has dropped below the request.
                        while (maxFramerate > valueFpsEingabe)
                        {
                            if (XRes < 128)
                            {
                                XRes = 128;
                                YRes = (YRes + 2);
                            }
                            else
                            {
                                if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                                {
                                    XRes = XRes + 16;
                                }
                                else
                                {
                                    XRes = XRes + 32;
                                }
                                if (XRes > (int)MaximumResX())
                                    XRes = (int)MaximumResX();
                                YRes = (3 * XRes / 4);
                            }
                            YRes = YRes - (YRes % 2);
                            maxFramerate = (int)getMaxFramerate_(XRes, YRes);

                            YResgedreht = GetMaxResY((UInt32)valueFpsEingabe, (UInt32)XRes, (UInt32)YRes);

                            if (YResgedreht >= _roiCtrlWndSettings.roiControlMaxHeight)
                            {
                                YResgedreht = maxYres;
                                YRes = (int)YResgedreht;
                                break;
                            }
                            else
                            {
                                if ((YResgedreht >= YRes) && (XRes >= (int)MaximumResX()))
                                    break;
                                else
                                {
                                    if (YResgedreht == 2)
                                        YRes = 2;
                                    if ((XRes == 128) && (YRes == 2) && (maxFramerate < valueFpsEingabe))
                                        break;
                                }
                            }
                        }

                        // For narrow regions it widens again step by step until the rate fits or
                        // full width is reached. It then takes one step back.
                        if (XRes <= 128)
                        {
                            maxFramerate = (int)getMaxFramerate_((UInt32)XRes, (UInt32)YRes);
                            YResgedreht = GetMaxResY((UInt32)valueFpsEingabe, (UInt32)XRes, (UInt32)YRes);
                            while (maxFramerate > valueFpsEingabe)
                            {
                                if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                                {
                                    XRes = XRes + 16;
                                }
                                else
                                {
                                    XRes = XRes + 32;
                                }
                                if (XRes >= (int)MaximumResX())
                                    break;
                                maxFramerate = (int)getMaxFramerate_((UInt32)XRes, (UInt32)YRes);
                            }
                            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                            {
                                XRes = XRes - 16;
                            }
                            else
                            {
                                XRes = XRes - 32;
                            }
                        }

                        maxFramerate = (int)getMaxFramerate_((UInt32)XRes, (UInt32)YRes);
                        // widthX holds the GetMaxResY result for the final region. It is passed
                        // after XRes to updateRoiControlPosition.
                        int widthX = (int)GetMaxResY((UInt32)valueFpsEingabe, (UInt32)XRes, (UInt32)YRes);
                        // If the ROI rate slider cannot show the computed rate, its maximum is
                        // raised to the rate of the smallest region, 128 by 2.
                        if (roifrmRateSLD.Maximum < maxFramerate)
                            roifrmRateSLD.Maximum = getFramerateforMinResolution(128, 2);

                        widthTB.Text = XRes.ToString();
                        heightTB.Text = YRes.ToString();
                        maxFramerate = (int)getMaxFramerate_((UInt32)Convert.ToInt32(widthTB.Text), (UInt32)widthX);
                        _valueFpsEingabe = valueFpsEingabe;
                        updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, XRes, widthX);
                    }
                }
            }
            return valueFpsEingabe;
        }
        /// <summary>
        /// Permits access to a CheckBox named fpsFixCB. If the accessing thread doesn't have the permission to access
        /// the CheckBox said thread will have to wait until it receives the permission. 
        /// </summary>
        /// <returns>Returns true if fpsFixCB is Checked. Otherwise it returns false.</returns>
        public bool isFpsFix()
        {
            if (this.CheckAccess() == false)            //Prüfung, ob Zugriff auf roifrmRateTB und fpsFixCB gewährt werden kann, sonst muss der Thread warten
            {
                return (bool)this.Dispatcher.Invoke(new Func<bool>(isFpsFix));
            }
            else
            {
                // In fixed mode, the value still shown in roifrmRateTB is copied into
                // _valueFpsEingabe. Non-numeric text would make Convert.ToInt32 throw to the
                // caller.
                if ((_fpsisFixed >0) || (fpsFixCB.IsChecked == true))
                {
                    _valueFpsEingabe = Convert.ToInt32(roifrmRateTB.Text);      //Anzeige der noch nicht aktualisierten FPS in der Textbox um ein auf schwarz setzen zu verhindern
                    return true;
                }
                else
                {                                
                    //_valueFpsEingabe not updated in this case
                    Binding binding = BindingOperations.GetBinding(roifrmRateTB, TextBox.TextProperty);
                    // Outside fixed mode, a stored binding is put back on roifrmRateTB once and
                    // then dropped, so later calls re-bind nothing.
                    if (roifrmRateTBBinding != null)
                        BindingOperations.SetBinding(roifrmRateTB, TextBox.TextProperty, roifrmRateTBBinding);    //nochmalige Bindung der Textbox für die Anzeige des aktuellen Wertes von _valueFpsEingabe (wird zum FPSfix geändert !)
                    roifrmRateTBBinding = null;
                    return (bool)fpsFixCB.IsChecked;
                }            
            
            }
        }
        /// <summary>
        /// Sends multiple slope mode 1 (dual slope) or 0 (off) to the device, then mirrors that
        /// mode in the controls.
        /// </summary>
        private void dualSlopeCB_Click(object sender, RoutedEventArgs e)
        {
            if (dualSlopeCB.IsChecked == true)
            {
                expSetMultipleSlopeMode(1, _pluginID);
                initMultipleSlopes(1);
            }
            else
            {
                expSetMultipleSlopeMode(0, _pluginID);
                initMultipleSlopes(0);
            }

        }
        /// <summary>
        /// Mode 0 hides the dual slope panel and zeroes the slider. Mode 1 shows it with the range
        /// and value read from the device. Any other mode leaves the controls untouched, but is
        /// still stored in _currentMultipleSlopeMode. Off the UI thread the call blocks through
        /// Invoke.
        /// </summary>
        public void initMultipleSlopes(int mode)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                int minDualSlope = 0;
                int maxDualSlope = 0;
                int currentDualSlope = 0;
                int _mode = mode;
                switch (_mode)
                {
                    case 0: // disable multiple slopes
                        dualSlopeSP.Visibility = System.Windows.Visibility.Hidden;
                        dualSlopeCB.IsChecked = false;
                        dualSlopeSLD.Minimum = 0;
                        dualSlopeSLD.Maximum = 0;
                        dualSlopeSLD.Value = 0;
                        _currentDualSlopeValue = 0;
                        break;
                    case 1: //enable dual slope
                        dualSlopeSP.Visibility = System.Windows.Visibility.Visible;
                        dualSlopeCB.IsChecked = true;
                        expGetMultipleSlopeDual(ref minDualSlope, ref maxDualSlope, ref currentDualSlope, _pluginID);
                        // The range is set before Value, so the device value is coerced against
                        // the new limits and not against the 0..0 range left by mode 0.
                        dualSlopeSLD.Minimum = minDualSlope;
                        dualSlopeSLD.Maximum = maxDualSlope;
                        dualSlopeSLD.Value = currentDualSlope;
                        _currentDualSlopeValue = currentDualSlope;
                        break;
                    default:
                        break;
                }
                _currentMultipleSlopeMode = mode;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new initMultipleSlopesDelegate(initMultipleSlopes), mode);
            }

        }
        /// <summary>
        /// Moves the dual slope slider one step per wheel notch, clamped to its range. Any Delta
        /// that is not negative counts as up.
        /// </summary>
        private void dualSlopeSLD_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double x = dualSlopeSLD.Value;
            if (e.Delta < 0)
            {
                x -= 1;
                if (x < dualSlopeSLD.Minimum)
                    x = dualSlopeSLD.Minimum;
                dualSlopeSLD.Value = x;
            }
            else
            {
                x += 1;
                if (x > dualSlopeSLD.Maximum)
                    x = dualSlopeSLD.Maximum;
                dualSlopeSLD.Value = x;
            }
        }
        /// <summary>
        /// Replaces the slider's own key handling: Right and Left change the value by 1, Up and
        /// Down by 10, PageUp and PageDown by 100, all clamped. For example, 95 with a maximum of
        /// 100 and PageUp gives 100. Every key is marked handled, so unlisted keys only re-apply
        /// the current value.
        /// </summary>
        private void dualSlopeSLD_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            double x = dualSlopeSLD.Value;
            if (e.Key == Key.Right)
            {
                x += 1;
            }
            else if (e.Key == Key.Left)
            {
                x -= 1;
            }
            else if (e.Key == Key.Up)
            {
                x += 10;
            }
            else if (e.Key == Key.Down)
            {
                x -= 10;
            }
            else if (e.Key == Key.PageUp)
            {
                x += 100;
            }
            else if (e.Key == Key.PageDown)
            {
                x -= 100;
            }

            if (x < dualSlopeSLD.Minimum)
                x = dualSlopeSLD.Minimum;
            if (x > dualSlopeSLD.Maximum)
                x = dualSlopeSLD.Maximum;

            dualSlopeSLD.Value = x;
        }
        public int getCurrentDualSlopeValue()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
                return (int)dualSlopeSLD.Value;
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getCurrentDualSlopeValueDelegate(getCurrentDualSlopeValue));
        }

        /// <summary>
        /// On Return, clamps the typed frame rate to the slider's current Minimum..Maximum and
        /// moves the slider there. Non-numeric input throws, and the catch restores the text from
        /// the slider and shows an error box.
        /// </summary>
        private void frmRateTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int valex = 0;
                int minx = 0;
                int maxx = 0;
                try
                {
                    valex = Convert.ToInt32(frmRateTB.Text);
                    minx = (int)frmRateSLD.Minimum;
                    maxx = (int)frmRateSLD.Maximum;
                    if (valex > maxx)
                        valex = maxx;
                    else if (valex < minx)
                        valex = minx;
                    frmRateSLD.Value = valex;
                    frmRateTB.Text = valex.ToString();
                }
                catch (Exception)
                {
                    frmRateTB.Text = frmRateSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }

        #endregion
    }
}
