/*
 * Drives the recording side of the camera control: it keeps the on-screen settings in step with
 * the device, manages the autosave directory and its free space, switches between single and ring
 * recording, starts and stops recordings, and reports the recorded data. updateUserInterface
 * compares freshly read control values with cached _current* fields and sends only the changed
 * ones to the device through the exp* calls. A separate update thread is created by
 * startUpdateTimer and torn down by stopUpdateTimer. Several public methods can be called from any
 * thread: they check Dispatcher.Thread and, when needed, re-run themselves on the UI thread
 * through a blocking Dispatcher.Invoke. The _setValues flag is raised around programmatic control
 * changes so that event handlers which check it ignore them. A recording runs from startRecordMode
 * to stopRecordMode, and getRecordedFileInformation then assembles a RecordInformation from the
 * device and from settings captured at start.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Threading;
using System.Runtime;
using System.Windows.Input;
using Microsoft.Win32;
using PluginInterface;



namespace PeltaLor
{
    /// <summary>
    /// Interaction logic for Control.xaml
    /// </summary>
    public partial class Control : UserControl, ICameraPlugin
    {
        #region UpdateTimer

        /// <summary>
        /// Start updating the values for the current settings on the graphical user interface.
        /// </summary>
        private void startUpdateTimer()
        {
            // An existing worker is stopped first, and stopUpdateTimer waits for its thread to
            // end, so the old thread has finished before _updateWorker and _updateThread are
            // replaced.
            if (_updateWorker != null)
            {
                // Stop the thread first.
                stopUpdateTimer();
            }

            // Create a new worker.
            _updateWorker = new UpdateWorker(this);

            // Create the thread.
            _updateThread = new Thread(_updateWorker.Run);
            // The worker gets this control and its Run method runs on the new thread;
            // stopUpdateTimer later uses _updateThread to wait for that thread to end.
            _updateThread.Start();            
        }

        /// <summary>
        /// Stop updating the values for the current settings.
        /// </summary>
        private void stopUpdateTimer()
        {
            if (_updateWorker != null)
            {
                // stop() only signals the worker, and the loop below then waits for the thread to
                // actually leave Run.
                _updateWorker.stop();
                // The loop checks every 200 ms and calls DoEvents between checks, so the calling
                // UI thread keeps processing queued messages while it waits and any work the
                // worker has queued onto it can still run.
                while (_updateThread.IsAlive)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(200);
                }
                // Only _updateWorker is cleared, and it is the field that startUpdateTimer tests;
                // _updateThread keeps the finished thread until the next start replaces it.
                _updateWorker = null;
            }
        }


        /// <summary>
        /// Updates all user interface elements in the control.
        /// </summary>
        public void updateUserInterface()
        {
            // Each value is read once per call and compared below with its cached _current* field,
            // so a call in which nothing has changed sends no setting to the device. The
            // temperature query at the end is the exception.
            int shutterTime = getCurrentShutter();
            int blacklevel = getCurrentBlacklevel();
            double digitalGain = getCurrentDigitalGain();

            // In ROI control mode only the cached ROI frame rate, the shutter and the recording
            // labels are updated; unlike the other branch, no frame rate is sent to the device
            // here.
            if (_roiControlModeActive)
            {
                // Get the current ROI Frame rate.
                int frameRate = getCurrentRoiFramerateSliderValue();
                if (_currentRoiFrameRate != frameRate)
                {
                    _currentRoiFrameRate = frameRate;
                    if (_maxShutterActive)
                        updateShutterTime(true);
                    else
                        updateShutterTime(false);

                    updateRecordingLabels();
                }
            }
            else
            {
                // Get the current framerate.
                int frameRate = getCurrentFrameRate();
                if (_currentFrameRate != frameRate)
                {
                    // The device gets the new rate first, and the cache is updated before
                    // updateRecordingTimeLabel, which is passed _currentFrameRate.
                    expSetFrameRate(frameRate, _pluginID);
                    _currentFrameRate = frameRate;
                    updateRecordingTimeLabel(_maxRecordFrames, _currentFrameRate);
                    if (_maxShutterActive)
                        updateShutterTime(true);
                    else
                        updateShutterTime(false);

                    // The pre-trigger count is trigger position + 1 and the post-trigger count is
                    // the rest of _maxTrailerCounter. For example, position 9 with a maximum of
                    // 100 gives labels of 10 and 91.
                    updatePreAndPostTimeLabel(_currentTriggerPosition + 1, _maxTrailerCounter - _currentTriggerPosition);
                }
            }
            

            // Exposure is compared after the frame rate has been handled, so when both change in
            // the same pass the device receives the frame rate first and the exposure second.
            if (_currentShuttertime != shutterTime)
            {
                expSetExposureTime(shutterTime, _pluginID);
                _currentShuttertime = shutterTime;
            }

            if (_currentBlacklevel != blacklevel)
            {
                expSetBlacklevel(blacklevel, _pluginID);
                _currentBlacklevel = blacklevel;
            }

            // This is an exact double comparison, so any difference at all in the gain value
            // triggers setDigitalGainValue.
            if (_currentDigitalGain != digitalGain)
            {
                setDigitalGainValue(digitalGain);
                _currentDigitalGain = digitalGain;
            }

            // Update Burst Count
            if (_recordMode == RecordMode.SINGLE && _singleRecordMode == SingleRecordMode.BURSTTRIGGER)
            {
                // The burst count is only polled while single mode with burst trigger is active;
                // in the other modes its slider is ignored.
                int burstCount = getCurrentBurstCount();
                if (_currentBurstCount != burstCount)
                {
                    expSetSingleSettingRecordBurstCnt(burstCount, _pluginID);
                    _currentBurstCount = burstCount;
                }
            }

            // Update second slope ratio
            if (_currentMultipleSlopeMode == 1)
            {
                // The dual slope value is only sent while _currentMultipleSlopeMode is 1.
                int dualSlopeValue = getCurrentDualSlopeValue();
                if (_currentDualSlopeValue != dualSlopeValue)
                {
                    expSetMultipleSlopeDual(dualSlopeValue, _pluginID);
                    _currentDualSlopeValue = dualSlopeValue;
                }
            }

            if (_viewTemperature)
            {
                // Unlike the settings above, the temperature is queried on every call while
                // _viewTemperature is set. updateTemperatureLabel then moves the label update onto
                // the UI thread itself.
                int temperature = 0;
                expGetTemperature(ref temperature, _pluginID);
                updateTemperatureLabel(temperature);
            }
        }

        #endregion
        #region Temperature

        /// <summary>
        /// Updates the temperature label.
        /// </summary>
        /// <param name="value">Current temperature.</param>
        public void updateTemperatureLabel(int value)
        {
            // Off the UI thread, the else branch re-runs this method with the same value through
            // Dispatcher.Invoke, so the images and labels are only touched on the dispatcher
            // thread.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                // The comparison is strict: a value equal to _temperatureThreshold still shows OK.
                // With a threshold of 60, a reading of 60 shows OK and 61 shows the warning.
                if (value > _temperatureThreshold)
                {
                    TempWarningImg.Visibility = System.Windows.Visibility.Visible;
                    TempOkImg.Visibility = System.Windows.Visibility.Hidden;
                    TempLabel.ToolTip = "Temperature to high";
                    // infoPanel may be null, and the camera model colour mirrors the warning state
                    // only when the panel exists.
                    if (infoPanel != null)
                        infoPanel.CameraModelLB.Foreground = Brushes.Red;
                }
                else
                {
                    TempWarningImg.Visibility = System.Windows.Visibility.Hidden;
                    TempOkImg.Visibility = System.Windows.Visibility.Visible;
                    TempLabel.ToolTip = "Temperature OK";
                    if (infoPanel != null)
                        infoPanel.CameraModelLB.Foreground = Brushes.DarkGreen;
                }
            }
            else
            {
                // Invoke blocks the calling thread until the UI thread has finished the update.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new updateTemperatureLabelDelegate(updateTemperatureLabel), value);
            }
        }

        #endregion

       
        #region RecordFile

        /// <summary>
        /// Set the autosave directory for the record buffer. Also calculates the available free space.
        /// </summary>
        /// <param name="directory">Directory to save the autosave files to.</param>
        public void setAutosaveDirectory(string directory)
        {
            // Same pattern as updateTemperatureLabel: work on the UI thread, or a blocking
            // re-invoke from any other thread.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                try
                {
                    // An empty string or a directory that does not exist clears the setting and
                    // hides the free-space display, without calling recordFileNotSelected. A null
                    // or malformed path makes DirectoryInfo throw and ends in the catch block
                    // below with the same result.
                    if (directory == string.Empty || new DirectoryInfo(directory).Exists == false)
                    {
                        _exportDirectory = "";
                        setRecordFile(_exportDirectory);

                        freeSpaceGD.Visibility = System.Windows.Visibility.Hidden;
                        return;
                    }

                    // _exportDirectory must be set before updateAvailableAutoSaveSpace, because
                    // that method builds its DriveInfo from this field.
                    _exportDirectory = directory;
                    setRecordFile(_exportDirectory);
                    recordFileNotSelected(false);

                    updateAvailableAutoSaveSpace();
                    freeSpaceGD.Visibility = System.Windows.Visibility.Visible;
                }
                catch (Exception e)
                {
                    // Any exception resets the state exactly like the empty or not-found case.
                    _exportDirectory = "";
                    setRecordFile(_exportDirectory);

                    freeSpaceGD.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new setAutosaveDirectoryDelegate(setAutosaveDirectory), directory);
            }
        }

        /// <summary>
        /// Lets the user select the autosave directory.
        /// </summary>
        public void recordFileBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog();

            string currentAutoSaveFile = "";

            // The dialog is only pre-set to the previous directory if that directory still exists.
            // currentAutoSaveFile keeps the same value so the cancel branch can restore it.
            try
            {
                // Set the current directory.
                if (_exportDirectory != string.Empty && Directory.Exists(_exportDirectory))
                {
                    currentAutoSaveFile = _exportDirectory;
                }

                folderBrowseDialog.SelectedPath = currentAutoSaveFile;
            }
            catch (Exception except)
            {
                currentAutoSaveFile = "";
            }
            



            if (folderBrowseDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // On OK the chosen path replaces the setting, whatever was set before.
                _exportDirectory = folderBrowseDialog.SelectedPath;
                setRecordFile(_exportDirectory);
                recordFileNotSelected(false);

                // The returned value is in MB after a 50 MiB reserve. At 0 or below the user is
                // warned, but the directory is still kept.
                int freeSize = updateAvailableAutoSaveSpace();
                if (freeSize <= 0)
                    System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_NOT_ENOUGH_SPACE_AVAILABLE"), (string)Application.Current.FindResource("Dict_MsgBoxWarning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // keep the old file
                if (currentAutoSaveFile == "")
                {
                    _exportDirectory = "";
                    setRecordFile(_exportDirectory);
                    freeSpaceGD.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                else
                {
                    freeSpaceGD.Visibility = System.Windows.Visibility.Visible;

                    _exportDirectory = currentAutoSaveFile;
                    setRecordFile(_exportDirectory);
                    recordFileNotSelected(false);
                    updateAvailableAutoSaveSpace();
                }
            }

            // This applies after OK and after a restored cancel: if the directory no longer
            // exists, the setting and the text box are cleared and an error is shown.
            if (!System.IO.Directory.Exists(_exportDirectory))
            {
                freeSpaceGD.Visibility = System.Windows.Visibility.Hidden;
                _exportDirectory = "";
                recordFileTB.Text = "";
                System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_DIRECTORY_NOT_AVAILABLE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Updates the available free space on the autosavedisk.
        /// </summary>
        /// <returns>Number of free space in MB. </returns>
        public int updateAvailableAutoSaveSpace()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                int result;

                try
                {
                    // Any exception from DriveInfo or from reading the free space leads to the
                    // catch block, which returns 0 and leaves freeSpaceGD as it was.
                    DriveInfo driveInfo = new DriveInfo(_exportDirectory);
                    // 52428800 bytes is 50 * 1024 * 1024, held back from the reported space. For
                    // example, 1073741824 free bytes leave 1021313024, which the label shows
                    // formatted and which the method returns as 974 MB after the division below.
                    long space = driveInfo.TotalFreeSpace - 52428800L;
                    if (space < 0) space = 0; // Only positive

                    freeSpaceGD.Visibility = System.Windows.Visibility.Visible;
                    freeSpaceLB.Content = convertSpace(space);

                    // Convert to MB
                    space = space / 1048576;
                    if (space < 0) space = 0; // Only positive
                    result = (int)space;
                }
                catch (Exception e)
                {
                    // A result of 0 here is treated by recordFileBtn_Click the same as a full
                    // disk.
                    result = 0;
                }

                return result;
            }
            else
            {
                // Dispatcher.Invoke returns object, so the int result from the UI thread is cast
                // back.
                return (int)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new updateAvailableAutoSaveSpaceDelegate(updateAvailableAutoSaveSpace));
            }
        }

        /// <summary>
        /// Converts space in a string (Bytes, GBytes, KBytes,MBytes) to display in the recordFilesize Label.
        /// </summary>
        /// <param name="space">Space in Bytes.</param>
        /// <returns>Formatted space string.</returns>
        public string convertSpace(long space)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                try
                {
                    long sizeInBytes = space;
                    // The units are tried from TiB down to KiB, and integer division tells whether
                    // at least one whole block fits. For example, 1610612736 bytes gives 0 TiB but
                    // 1 GiB, so the result is 1.50 followed by the GBytes resource text.
                    long byteblock = (long)1024 * 1024 * 1024 * 1024;

                    if ((sizeInBytes / byteblock) > 0)
                    {
                        double size = (double)sizeInBytes / (double)byteblock;
                        return String.Format("{0:0.00} " + (string)Application.Current.FindResource("Dict_Global_TBytes"), size);
                    }

                    byteblock = (long)1024 * 1024 * 1024;
                    if ((sizeInBytes / byteblock) > 0)
                    {
                        double size = (double)sizeInBytes / (double)byteblock;
                        return String.Format("{0:0.00} " + (string)Application.Current.FindResource("Dict_Global_GBytes"), size);
                    }

                    byteblock = (long)1024 * 1024;
                    if ((sizeInBytes / byteblock) > 0)
                    {
                        double size = (double)sizeInBytes / (double)byteblock;
                        return String.Format("{0:0.00} " + (string)Application.Current.FindResource("Dict_Global_MBytes"), size);
                    }

                    byteblock = (long)1024;
                    if ((sizeInBytes / byteblock) > 0)
                    {
                        double size = (double)sizeInBytes / (double)byteblock;
                        return String.Format("{0:0.00} " + (string)Application.Current.FindResource("Dict_Global_KBytes"), size);
                    }

                    // Below 1024 the raw byte count is shown without decimals; 0 gives "0"
                    // followed by the Bytes text. A negative value also reaches this line, because
                    // every division above yields 0 or less.
                    return String.Format(sizeInBytes.ToString() + " " + (string)Application.Current.FindResource("Dict_Global_Bytes"));
                }
                catch (Exception e)
                {
                    // Any exception, such as a missing unit resource (FindResource throws when a
                    // key is not found), produces "?" instead of a size.
                    return "?";
                }
            }
            else
            {
                return (string)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new convertSpaceDelegate(convertSpace), space);
            }
        }

        /// <summary>
        /// Displays the given values for the autoSaveSlider range.
        /// </summary>
        /// <param name="min">Minimum value.</param>
        /// <param name="max">Maximum value.</param>
        /// <param name="value">Selected Value.</param>
        public void setRecordFileSize(double min, double max, double value)
        {
            // _setValues stops recordSizeSLD_ValueChanged from writing these programmatic changes
            // into _exportDirectorySize.
            _setValues = true;
            recordSizeSLD.Maximum = max;
            recordSizeSLD.Minimum = min;
            recordSizeSLD.Value = value;
            _setValues = false;
        }

        /// <summary>
        /// Displays the given string in the recordFileTB.
        /// </summary>
        /// <param name="value">String that is displayed.</param>
        public void setRecordFile(string value)
        {
            // The flag is raised so that handlers which check _setValues ignore this programmatic
            // text change.
            _setValues = true;
            recordFileTB.Text = value;
            if (value != string.Empty)
                recordFileTB.ToolTip = value;
            else
                recordFileTB.ToolTip = "No directory entered.";
            _setValues = false;
        }

        /// <summary>
        /// Slider ValueChanged Event. 
        /// Receives the selected value.
        /// </summary>
        public void recordSizeSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_setValues == false)
            {
                // Only changes made by the user reach this line. The cast to uint drops any
                // fraction, so a slider value of 12.7 is stored as 12.
                _exportDirectorySize = (uint)e.NewValue;
            }
        }

        /// <summary>
        /// Increments/Decrements the selected value in the recordSize slider.
        /// </summary>
        public void recordSizeSLD_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double current = recordSizeSLD.Value;

            // Each wheel event moves the slider by exactly 1, whatever the size of Delta, and the
            // result is clamped to the slider's Minimum and Maximum.
            if (e.Delta < 0)
            {
                current -= 1;
                if (current < recordSizeSLD.Minimum)
                    current = recordSizeSLD.Minimum;

                // _setValues is not raised here, so the resulting ValueChanged event stores the
                // new value in _exportDirectorySize.
                recordSizeSLD.Value = current;
            }
            else
            {
                current += 1;
                if (current > recordSizeSLD.Maximum)
                    current = recordSizeSLD.Maximum;

                recordSizeSLD.Value = current;
            }
        }

        #endregion
        #region Recording

        /// <summary>
        /// Initialise the graphical user interface for the current camera settings.
        /// </summary>
        private void initializeSingleRecording()
        {
            // Nothing is read or shown while the camera is disconnected or lost.
            if (!_connected || _connectionToDeviceLost)
                return;

            bool burstEnabled = false;
            int error = expGetSingleSettingRecordWhileTrigger(ref burstEnabled, _pluginID);

            // Each failed device query shows an error with its own suffix (-1 or -2) and returns
            // before _setValues is raised, so the controls stay as they were.
            if (error != 0)
            {
                System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_INIT_SINGLE_RECORDING"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " -1", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            int max = 0;
            int min = 0;
            int current = 0;
            error = expGetSingleSettingRecordBurstCnt(ref min, ref max, ref current, _pluginID);

            if (error != 0)
            {
                System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_INIT_SINGLE_RECORDING"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " -2", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _setValues = true;

            // The record-while-trigger flag takes precedence over the burst count. If it is not
            // set, a non-zero count selects burst trigger and zero selects record-until-end. The
            // combo box indices are 1, 2 and 0 respectively.
            if (burstEnabled == true)
            {
                // Record while trigger
                enableFrameTrigger(true);
                singleModeCB.SelectedIndex = 1;
                burstCntSP.Visibility = System.Windows.Visibility.Hidden;
                _singleRecordMode = SingleRecordMode.RECORDWHILETRIGGER;

            }
            else if(current != 0)
            {
                enableFrameTrigger(true);
                singleModeCB.SelectedIndex = 2;
                
                // The slider minimum is fixed at 1 and the device's min is not used. The count is
                // also cached so updateUserInterface does not send it back to the device at once.
                burstCntSLD.Minimum = 1;
                burstCntSLD.Maximum = max;
                burstCntSLD.Value = current;
                _currentBurstCount = current;
                burstCntSP.Visibility = System.Windows.Visibility.Visible;

                _singleRecordMode = SingleRecordMode.BURSTTRIGGER;
            }
            else
            {
                enableFrameTrigger(false);
                burstCntSP.Visibility = System.Windows.Visibility.Hidden;
                singleModeCB.SelectedIndex = 0;
                _singleRecordMode = SingleRecordMode.RECORDUNTILEND;
            }
      
            // The flag is lowered only after every control change, so none of the changes above
            // are taken as user input.
            _setValues = false;
        }

        /// <summary>
        /// On recordmode select changed.
        /// </summary>
        public void recordModeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made by code with _setValues raised are ignored entirely.
            if (_setValues == false)
            {
                // While _lockStack is not empty the change is refused. The combo box has only the
                // indices 0 and 1, so flipping to the other index restores the previous one, and
                // _setValues keeps this handler from running again.
                if (_lockStack.Count != 0)
                {
                    System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_PleaseWaitUntilProcessHasFinished"));

                    _setValues = true;
                    if (recordModeCB.SelectedIndex == 0)
                        recordModeCB.SelectedIndex = 1;
                    else
                        recordModeCB.SelectedIndex = 0;
                    _setValues = false;
                    return;
                }

                // An existing recording would be lost when the mode changes. Unless warnings are
                // disabled, the user is asked first; with warnings disabled the answer counts as
                // Yes.
                if (_recordAvailable == true)
                {
                    MessageBoxResult result = MessageBoxResult.Yes;
                    if (_disableWarnings == false)
                    {
                        result = System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_ERASE_RECORDED_SEQUENCE"), (string)Application.Current.FindResource("Dict_MsgBoxWarning"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    }
                    if (result == MessageBoxResult.No)
                    {
                        _setValues = true;
                        if (recordModeCB.SelectedIndex == 0)
                            recordModeCB.SelectedIndex = 1;
                        else
                            recordModeCB.SelectedIndex = 0;
                        _setValues = false;
                        return;
                    }
                    else
                    {
                        _recordAvailable = false;

                        // Send invalidate Event if live mode is activated.
                        InvalidationArgs ePlugin = new InvalidationArgs(true, _pluginID);
                        // After the recording is discarded, the invalidation event is only raised
                        // while _currentMode is Stop.
                        if (_currentMode == ProgramModes.Stop)
                            internalStorageInvalidateHandler(null, ePlugin);
                    }
                }
                // The frame trigger is disabled before every switch. Ring mode turns it back on,
                // and single mode lets initializeSingleRecording decide from the device settings.
                disableFrameTrigger();

                int error = 0;
                // The combo box index is also the value sent to the device: 0 for single, 1 for
                // ring.
                switch (Convert.ToInt32(recordModeCB.SelectedIndex))
                {
                    case 0:
                        _recordMode = RecordMode.SINGLE;
                        error = expSetRecordMode(0, _pluginID);
                        // A device error is only reported. The panels and the local mode still
                        // switch, but initRecordSettings is skipped further down.
                        if (error != 0)
                            System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_SELECTED_MODE"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " -1", MessageBoxButton.OK, MessageBoxImage.Error);

                        enableAutoSave(false);
                        initializeSingleRecording();

                        ringModeSP.Visibility = Visibility.Hidden;
                        singleModeSP.Visibility = Visibility.Visible;
                        break;

                    case 1:
                        _recordMode = RecordMode.RING;
                        error = expSetRecordMode(1, _pluginID);
                        if (error != 0)
                            System.Windows.MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_SELECTED_MODE"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " -2", MessageBoxButton.OK, MessageBoxImage.Error);

                        enableFrameTrigger(true);
                        enableAutoSave(false);
                        singleModeSP.Visibility = Visibility.Hidden;
                        ringModeSP.Visibility = Visibility.Visible;
                        break;
                }

                // The settings are re-read only when the device accepted the mode.
                if (error == 0)
                {
                    // Fetch current settings and apply to GUI
                    initRecordSettings();
                }
            }
        }

        /// <summary>
        /// Selects the recordmode from the recordComboBox. 
        /// 1. Single
        /// 2. Ring Mode
        /// </summary>
        /// <param name="mode">Selects the desired recordmode.</param>
        public void setRecordMode(int mode)
        {
            // Used to show a mode chosen elsewhere. _setValues keeps recordModeCB_SelectionChanged
            // from repeating the device calls, and values other than SINGLE or RING only turn
            // autosave off.
            _setValues = true;
            enableAutoSave(false);
            if (mode == (int)RecordMode.SINGLE)
            {
                this._recordMode = RecordMode.SINGLE;
                ringModeSP.Visibility = Visibility.Hidden;
                singleModeSP.Visibility = Visibility.Visible;
                recordModeCB.SelectedIndex = 0;
            }
            else if (mode == (int)RecordMode.RING)
            {
                enableFrameTrigger(true);
                this._recordMode = RecordMode.RING;
                ringModeSP.Visibility = Visibility.Visible;
                singleModeSP.Visibility = Visibility.Hidden;
                recordModeCB.SelectedIndex = 1;
            }
            _setValues = false;
        }
        #endregion
        #region StartRecording

          /// <summary>
        /// Starts the recording function and sets all necessary values.
        /// </summary>
        /// <returns>0, if no error occured.</returns>
        public int startRecordMode()
        {
            // Check if the dispatcher thread is the thread of this function.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                // If a recording is already running, no device call is made; the recording is
                // marked unavailable and the state worker is restarted.
                if (_currentMode == ProgramModes.Record)
                {
                    _recordAvailable = false;
                    startCheckStateWorker();
                    return (int)ErrorType.NO_ERROR;
                }

                // The mode and UI switch to Record before the device is started.
                // _currentRecordSequence is reset to -1 so the sequence tracking in
                // getRecordingState starts fresh.
                _currentMode = ProgramModes.Record;
                updateUIState();
                _currentRecordSequence = -1;

                if (isLowLightActive())
                {
                    activateLowLightMode(false);
                }   

                // The trailer counter is sent to the device only in ring mode.
                if (_recordMode == RecordMode.RING)
                {
                    //Set TrailerCounter
                    int error = expSetTrailerCounter(_currentTrailerCounter, _pluginID);
                    if (error != 0)
                    {
                        _currentMode = ProgramModes.Stop;
                        updateUIState();
                    }
                }

                // The frame rate, shutter and trailer count are captured at start, so
                // getRecordedFileInformation reports the settings used for this recording even if
                // the controls change later.
                getAcquisitionSettings(ref _recordFrameRate, ref _recordShuttertime);

                _recordTrailerCount = _currentTrailerCounter;

                int result = expStartRecordMode(_pluginID);
                // If the driver fails to start, the mode goes back to Stop and DRIVER_ERROR is
                // returned without starting the state worker.
                if (result != 0)
                {
                    _currentMode = ProgramModes.Stop;
                    updateUIState();
                    return (int)ErrorType.DRIVER_ERROR;
                }
                _recordAvailable = false;
                _currentMode = ProgramModes.Record;
                startCheckStateWorker();

                return (int)ErrorType.NO_ERROR;
            }
            else
            {
                // Off the UI thread the call is re-run there, and its int result is returned to
                // the caller.
                return (int)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new startRecordModeDelegate(startRecordMode));
            }
        }

        #endregion
        #region StopRecording

        /// <summary>
        /// Stops the recording function and sets all necessary settings.
        /// </summary>
        /// <param name="mode">HOW_TO_STOP0 = Only Stop, HOW_TO_STOP1 = Stop with Error, HOW_TO_STOP2 = Abort with no recorded images.</param>
        public int stopRecordMode(RecordStopMode mode)
        {
            try
            {
                // The flag and the lock cover the whole method, and the finally block clears both
                // even if a device call throws.
                _stopRecordRunningFlag = true;
                setLockFunc(true);
                // The state worker is stopped before the device is told to stop, so it does not
                // keep polling during the shutdown.
                stopCheckStateWorker();

                int error = 0;
                // STOP and STOP_BY_SOFTWARE_TRIGGER share the device stop path and ABORT has its
                // own. For any other mode no device call is made, but the mode still becomes Stop.
                if (mode == RecordStopMode.STOP || mode == RecordStopMode.STOP_BY_SOFTWARE_TRIGGER)
                {
                    error = expStopRecordMode(_pluginID);
                    // A result of 2 means the data is first written to flash: the flash options
                    // are shown, progress text is reported, and then the stop is tried once more
                    // before the options are hidden again.
                    if (error == 2)
                    {
                        // Write to SD
                        hideFlashWriteOptions(false);
                        updateRecordStopInformationHandler(null, new StringArgs((string)Application.Current.FindResource("Dict_GEV_WriteToSDProgress")));
                        startWriteToFlash(true);
                        error = expStopRecordMode(_pluginID);
                        updateRecordStopInformationHandler(null, new StringArgs((string)Application.Current.FindResource("Dict_GEV_Msg_Please_Wait")));
                        hideFlashWriteOptions(true);
                    }

                    // A result of 3 counts as success with nothing recorded. For any other result
                    // the frame count on the device decides whether a recording is available, and
                    // a non-zero error is still returned as -1 further down.
                    if (error == 3)
                    {
                        _recordAvailable = false;
                        error = (int)ErrorType.NO_ERROR;
                    }
                    else
                    {
                        int number = 0;
                        expGetNumberOfAllRecordedFrames(ref number, _pluginID);
                        if (number == 0)
                            _recordAvailable = false;
                        else
                            _recordAvailable = true;
                    }
                }
                else if (mode == RecordStopMode.ABORT)
                {
                    // An abort always discards the recording, whatever the device returns.
                    expAbortRecording(_pluginID);
                    _recordAvailable = false;
                }

                _currentMode = ProgramModes.Stop;
                // If a connection was made during the recording, the settings are refreshed now
                // and the trailer snapshot is taken again from them.
                if (_connectedWhileRecording)
                {
                    _connectedWhileRecording = false;
                    refreshSettings();
                    _recordTrailerCount = _currentTrailerCounter;
                }

                // Don't update UI State, because the camera may not be there anymore.
                if (mode != RecordStopMode.STOP_BY_SOFTWARE_TRIGGER)
                {
                    // Sequence data is re-read and the UI is updated only when the stop was not
                    // caused by a software trigger.
                    getCurrentStreamSequences();
                    updateUIState();                    
                }

                // Every non-zero device result is reduced to -1.
                if (error != 0)
                    return -1;

                return (int)ErrorType.NO_ERROR;
            }
            finally
            {
                _stopRecordRunningFlag = false;
                setLockFunc(false);
            }
        }

        public void getCurrentStreamSequences()
        {
            // With several sequences, the frame count of each sequence and the running end frame
            // are stored. For example, counts of 100, 50 and 80 give end frames of 100, 150 and
            // 230.
            if (_currentNumberOfRecordSequences > 1) // Get current Sequence settings
            {
                long numberOfImages = 0;
                long time = 0;
                int currentEnd = 0;

                for (int i = 0; i < _currentNumberOfRecordSequences; i++)
                {
                    // The loop stops early if the arrays are shorter than the sequence count,
                    // leaving the remaining entries as they were.
                    if (i >= _currentEndFrameInSequence.Count() || i >= _currentNumberOfFramesInSequence.Count()) // Something is wrong, the UI must not be updated correctly, escape here and recheck next time.
                        break;

                    readOutSequenceInformation(i, ref numberOfImages, ref time);
                    currentEnd += (int)numberOfImages;
                    _currentEndFrameInSequence[i] = currentEnd;
                    _currentNumberOfFramesInSequence[i] = (int)numberOfImages;
                }

            }

            // The current stream sequence is always reset to 0, both on the device and in
            // _currentSelectedStreamSequence.
            expSetCurrentStreamSequence(0, _pluginID);
            _currentSelectedStreamSequence = 0;
        }

        /// <summary>
        /// Interrupt function for deviceLost events.
        /// </summary>
        /// <param name="mode">Device mode.</param>
        public void stateChangedFunction(int mode)
        {
           // The flag is set before the handler is raised, so code that checks
           // _connectionToDeviceLost stops using the device straight away.
           _connectionToDeviceLost = true;
           // Raised on a pool thread so the device-lost callback returns at once and does not wait
           // for the handlers to run.
           System.Threading.Tasks.Task.Run(() => connectionToDeviceLostHandler(this, EventArgs.Empty));
        }
        #endregion
        #region Transfer
        /// <summary>
        /// Returns the current preview image. (Recording)
        /// </summary>
        /// <param name="triggerResult">Burst counter result.</param>
        /// <param name="ioValues">String cotaining the current io values.</param>
        /// <returns>Returns a camImage via a pointer. The area is already allocated.</returns>
        public IntPtr getRecordPreviewImage(ref int triggerResult, ref string ioValues)
        {
            // When not recording, the method returns IntPtr.Zero and leaves both ref arguments
            // unchanged.
            if (!_connected || _connectionToDeviceLost || _currentMode != ProgramModes.Record)
                return IntPtr.Zero;

            // triggerResult is always set to 0 on this path.
            triggerResult = 0;
            ioValues = string.Empty;

            byte ios = 0;
            byte analogIN = 0;
            IntPtr buffer = expGetPreviewImage(ref ios, ref analogIN, _pluginID);

            int d1 = 0, d2 = 0, d3 = 0, d4 = 0;
            // checkIOs splits the IO byte into four digital values.
            checkIOs(ios, ref d1, ref d2, ref d3, ref d4);

            // The raw analog byte is scaled linearly as A * raw + B. For example, A = 0.1 and B =
            // -5 turn a raw reading of 100 into 5.
            double a1 = (_analogInputA * analogIN + _analogInputB);


            if (_isMiniCamera)
            {
                // The mini camera shows only one input, taken from d4 and labelled D1.
                ioValues = string.Format("IO: D1:{0:d}", d4);
            }
            else
            {

                // _analogFormat is inserted into the format item for A1, so it controls how many
                // decimals the analog value shows.
                ioValues = string.Format("IOs: D1:{0:d} D2:{1:d} D3:{2:d} D4:{3:d} A1:{4:"+_analogFormat+"} {5}", d1, d2, d3, d4, a1, _analogInputUnit);
            }

            if (_isIRIGBEnabled)
            {
                // The IRIG-B text is read from the same preview buffer and appended to the IO
                // string.
                ioValues += " " + getIRIGBValue(buffer);
            }

            return buffer;
        }

        /// <summary>
        /// Gets the number of images in the given sequence.
        /// </summary>
        /// <param name="numberOfImages">current number of images</param>
        /// <param name="lostFrames">Number of lost images.</param>
        /// <param name="bufferStatus">buffer status 0...100%</param>
        /// <param name="currentSequence">Current sequence if available</param>
        public void getRecordingState(ref long numberOfImages, ref long lostFrames, ref int bufferStatus, ref int currentSequence)
        {
            // The -1 values mark "no data"; lostFrames and bufferStatus are left untouched in this
            // case.
            if (!_connected || _connectionToDeviceLost)
            {
                currentSequence = -1;
                numberOfImages = -1;
                return;
            }

            lostFrames = 0;
            bufferStatus = 0;
            if (_recordMode == RecordMode.SINGLE)
            {
                // In burst and record-while-trigger single modes no running count is reported,
                // only -1 for both values.
                if (_singleRecordMode == SingleRecordMode.BURSTTRIGGER || _singleRecordMode == SingleRecordMode.RECORDWHILETRIGGER)
                {
                    currentSequence = -1;
                    numberOfImages = -1;
                    return;
                }
            }

            // The device count is wrapped at the buffer size; with 1250 images and a buffer of
            // 1000 frames the result is 250. With a buffer size of 0, numberOfImages is left
            // unchanged.
            if (_maxRecordFrames != 0)
                numberOfImages = expGetCurrentNumberOfImages(_pluginID) % (uint)_maxRecordFrames;

            if (_currentNumberOfRecordSequences > 1)
            {
                expGetCurrentRecordingSequence(ref currentSequence, _pluginID);
                // The reported sequence never goes backwards: a lower device value is replaced by
                // the highest one seen since startRecordMode reset it to -1.
                if (currentSequence >= _currentRecordSequence)
                    _currentRecordSequence = currentSequence;
                else
                    currentSequence = _currentRecordSequence;
            }
            else
                currentSequence = -1;
        
        }  

        //! Gets the historical image informations.
        /*!
        \return 0, if data available
        */
        public int getRecordedFileInformation(ref RecordInformation recordedInfo)
        {
            // pluginID is filled in first, so it is set even on the early return.
            recordedInfo.pluginID = _pluginID;

            //! Get the image dimensions of the recorded file.
            int x = 0, y = 0, width = 0, height = 0;
            long numberOfImages = 0;
            long triggerPosition = 0;
            int numberOfSequences = 0;

            expGetRecordInfo(ref x, ref y, ref width, ref height, ref numberOfImages, ref triggerPosition, ref numberOfSequences, _pluginID);
            _currentRecordedFrames = numberOfImages;
            // With no recorded frames the method returns 0 with only pluginID filled in.
            if (_currentRecordedFrames == 0)
            {
                return 0;
            }

            // The sequence count comes from the cached _currentNumberOfRecordSequences, not from
            // numberOfSequences reported by expGetRecordInfo.
            int nrOfSequences = _currentNumberOfRecordSequences;

            //! Get the historical trigger timestamp and tick value.
            double triggerTimestamp = 0;

            int triggerIndex = 0;
            string test = "";

            // Trigger position rules: burst trigger uses frame 1 and passes the burst count as
            // modulo; other single modes use the last frame; several sequences give -1 with
            // timestamp 0; ring mode uses frames minus trailer. For example, 1000 frames with a
            // trailer of 200 give position 800, and the timestamp is read from index 799.
            if (_recordMode == RecordMode.SINGLE)
            {
                if (_singleRecordMode == SingleRecordMode.BURSTTRIGGER)
                {
                    triggerPosition = 1;
                    getRecordedFrame(triggerPosition - 1, ref triggerIndex, ref triggerTimestamp, ref test);
                    recordedInfo.burstCountModulo = _currentBurstCount;
                }
                else
                {
                    triggerPosition = numberOfImages;
                    if ((triggerPosition-1) >= 0)
                        getRecordedFrame(triggerPosition - 1, ref triggerIndex, ref triggerTimestamp, ref test);
                }
            }
            else if (nrOfSequences > 1)
            {
                triggerTimestamp = 0;
                triggerPosition = -1;
            }
            else
            {
                triggerPosition = numberOfImages - _recordTrailerCount;
                if ((triggerPosition - 1) >= 0)
                {
                    getRecordedFrame(triggerPosition - 1, ref triggerIndex, ref triggerTimestamp, ref test);
                }
                else
                {
                    // If the trailer is at least as long as the recording, the last frame is used
                    // as the trigger instead.
                    triggerPosition = numberOfImages;
                    getRecordedFrame(triggerPosition - 1, ref triggerIndex, ref triggerTimestamp, ref test);
                }
            }

            // startTicks is used as the image count of each sequence, and each sequence adds a
            // start and end pair. Counts of 100 and 50 give the pairs 0 to 99 and 100 to 149.
            // Sequences whose query fails are skipped.
            if (nrOfSequences > 1)
            {
                long numberOfSequenceImages = 0;
                long currentEnd = 0;
                for (int i = 0; i < nrOfSequences; i++)
                {
                    long startTicks = 0;
                    long time = 0;
                    double timestamp = 0;
                    if (getRecordedSequenceInformation(i, ref startTicks, ref time, ref timestamp) == 0)
                    {
                        numberOfSequenceImages += startTicks;
                        recordedInfo.sequenceInfo.Add(new SequenceInfo(startTicks, time, timestamp, 0));
                        recordedInfo.startAndEndFrameInSequence.Add(currentEnd);
                        recordedInfo.startAndEndFrameInSequence.Add(numberOfSequenceImages - 1);
                        currentEnd = currentEnd + startTicks;
                    }
                }
            }

            recordedInfo.timerBasis = TIMER_BASIS;
            recordedInfo.numberOfSequences = _currentNumberOfRecordSequences;
            // These are the frame rate and shutter captured in startRecordMode, not the current
            // settings.
            recordedInfo.framerate = _recordFrameRate;
            recordedInfo.shuttertime = _recordShuttertime;

            recordedInfo.imageOffsetX = x;
            recordedInfo.imageOffsetY = y;

            recordedInfo.imageWidth = width;
            recordedInfo.imageHeight = height;

            // For FrameIndex
            recordedInfo.numberOfImages = numberOfImages;
            recordedInfo.numberOfSequences = nrOfSequences;
            recordedInfo.triggerOnFrame = triggerPosition;
            recordedInfo.timeStampTrigger = triggerTimestamp;
            // The trigger tick count and start time are always left empty.
            recordedInfo.triggerTickCount = 0;
            recordedInfo.recordStartTime = "";

            int imageBlitzActive = 0;
            
            // The trigger area is copied only when the frame trigger is active; otherwise
            // imageBLITZ keeps the values it came in with.
            if (isFrameTriggerActivated(ref imageBlitzActive))
            {
                int blitzX = 0;
                int blitzY = 0;
                int blitzW = 0;
                int blitzH = 0;
                getFrameTriggerPosition(ref blitzY, ref blitzX, ref blitzW, ref blitzH);
                recordedInfo.imageBLITZ.enabled = true;
                recordedInfo.imageBLITZ.offsetX = blitzX;
                recordedInfo.imageBLITZ.offsetY = blitzY;
                recordedInfo.imageBLITZ.sizeX = blitzW;
                recordedInfo.imageBLITZ.sizeY = blitzH;
            }

            getDataType(ref recordedInfo.format);
            CameraInformation camInfo = new CameraInformation();
            getCameraInformation(ref camInfo);

            recordedInfo.manufacturer = camInfo.m_Manufacturer;
            recordedInfo.model = camInfo.m_Model;
            recordedInfo.cameraName = camInfo.m_userDefinedName;
            recordedInfo.serialnumber = camInfo.m_Serial;
            recordedInfo.firmware = camInfo.m_CameraVersion;

            // The colour factors start at 1, so 1 is reported if the getter does not change them;
            // the gamma values below work the same way.
            double bayerRed = 1, bayerGreen = 1, bayerBlue = 1;
            getBayerInformation(ref bayerRed, ref bayerGreen, ref bayerBlue);
            recordedInfo.bayerInfo.bayerRed = bayerRed;
            recordedInfo.bayerInfo.bayerGreen = bayerGreen;
            recordedInfo.bayerInfo.bayerBlue = bayerBlue;

            double gammaRed = 1, gammaGreen = 1, gammaBlue = 1;
            getGammaInformation(ref gammaRed, ref gammaGreen, ref gammaBlue);
            recordedInfo.gammaInfo.gammaRed = gammaRed;
            recordedInfo.gammaInfo.gammaGreen = gammaGreen;
            recordedInfo.gammaInfo.gammaBlue = gammaBlue;
            // IOs are always reported as available, together with the analog scaling used for the
            // live IO string.
            recordedInfo.analogConverterInfo.m_IOsAvailable = true;
            recordedInfo.analogConverterInfo.m_AnalogConverterA = _analogInputA;
            recordedInfo.analogConverterInfo.m_AnalogConverterB = _analogInputB;
            recordedInfo.analogConverterInfo.m_AnalogConverterUnit = _analogInputUnit;
            recordedInfo.analogConverterInfo.m_AnalogConverterFormat = _analogFormat;
            recordedInfo.irigBEnabled = _isIRIGBEnabled;

            return 0;
        }

        #endregion
    }
}
