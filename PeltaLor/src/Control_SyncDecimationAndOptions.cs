/*
 * Drives the camera's sync-in, sync-out and ARM polarity settings, the decimation mode switch,
 * analog input scaling, record-standby, flash-write and temperature display controls, and computes
 * auto-trigger slider values from live frames. Many methods follow one pattern: off the UI thread
 * they re-run themselves through Dispatcher.Invoke, which blocks the caller until the UI work is
 * done, and on the UI thread they update controls, often after an exp* device call with _pluginID.
 * Long operations are serialized through _lockStack: setLockFunc pushes or pops an entry, and the
 * decimation and auto-trigger handlers refuse to start while it is non-empty. The decimation
 * switch runs its device work on a worker task while the UI thread keeps pumping messages, then
 * re-reads image size, frame rate and exposure ranges from the camera.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;

using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace PeltaLor
{
    public partial class Control : System.Windows.Controls.UserControl, PluginInterface.ICameraPlugin
    {
        /// <summary>
        /// Enables or disables sync input on the device and reflects it in syncInCB and the two
        /// polarity buttons. On the UI thread the work is done directly; from any other thread the
        /// same call is marshalled with Dispatcher.Invoke, which waits for it to finish, so callers
        /// see the state applied when it returns.
        /// </summary>
        private void setSyncInState(bool active, int polarity)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // A non-zero device result returns before any control changes, so the UI keeps
                // showing the last state the device accepted.
                if (expEnableSyncIn(active, _pluginID) != 0) return;

                syncInCB.IsChecked = active;

                // Only 0 and 1 are applied; any other polarity, such as -1, switches sync-in
                // without writing a polarity or touching the buttons.
                if (polarity >= 0 && polarity <= 1)
                {
                    expSetSyncInPolarity(polarity, _pluginID);
                    // Exactly one of the two polarity buttons is shown: syncInIOPolarityBtn1 for
                    // falling edge, syncInIOPolarityBtn for the other accepted value. Collapsed
                    // removes the unused one from layout.
                    if (polarity == (int)POLARITY.FALLING_EDGE)
                    {
                        syncInIOPolarityBtn.Visibility = Visibility.Collapsed;
                        syncInIOPolarityBtn1.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        syncInIOPolarityBtn.Visibility = Visibility.Visible;
                        syncInIOPolarityBtn1.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new setSyncInStateDelegate(setSyncInState), active, polarity);
        }

        /// <summary>
        /// Toggles the ARM polarity. The active edge is read from which button is visible: with
        /// positiveARMBtn hidden the click switches to rising edge, otherwise to falling edge.
        /// </summary>
        private void ARMSignalBtn_Click(object sender, RoutedEventArgs e)
        {
            if (positiveARMBtn.Visibility == Visibility.Hidden)
            {
                positiveARMBtn.Visibility = Visibility.Visible;
                negativeARMBtn.Visibility = Visibility.Hidden;
                // set to rising edge
                if (expSetSyncARMPolarity((int)POLARITY.RISING_EDGE, _pluginID) != 0)
                {
                    // A failed device write is reported with localized texts looked up by key in
                    // the application resources at call time.
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_POLARITY"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
            }
            else
            {
                positiveARMBtn.Visibility = Visibility.Hidden;
                negativeARMBtn.Visibility = Visibility.Visible;
                // set to falling edge
                if (expSetSyncARMPolarity((int)POLARITY.FALLING_EDGE, _pluginID) != 0) MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_POLARITY"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Shows the button for the ARM polarity in mode, or hides both when visible is false.
        /// Hidden keeps their layout space. getSyncOutPolarity reads this visibility back as the
        /// polarity, so both methods must agree on which button means which edge.
        /// </summary>
        public void setSyncARMVisible(bool visible, int mode)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (visible)
                {
                    // Any mode other than rising edge, including out-of-range values, shows the
                    // falling-edge button.
                    if (mode == (int)POLARITY.RISING_EDGE)
                    {
                        // Rising Edge
                        positiveARMBtn.Visibility = Visibility.Visible;
                        negativeARMBtn.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // Falling Edge
                        positiveARMBtn.Visibility = Visibility.Hidden;
                        negativeARMBtn.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // Both hidden is the state getSyncOutPolarity reports as -1.
                    positiveARMBtn.Visibility = Visibility.Hidden;
                    negativeARMBtn.Visibility = Visibility.Hidden;
                }
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new setSyncARMVisibleDelegate(setSyncARMVisible), visible, mode);
        }

        /// <summary>
        /// Reads sync-out mode and ARM polarity from the device and pushes them into the UI.
        /// Returns -1 as soon as either read fails, before any control is changed, and 0 otherwise.
        /// </summary>
        private int readSyncOutState()
        {
            int syncOutState = 0;
            if(expGetSyncOut(ref syncOutState, _pluginID) != 0) return -1;

            int polarity = 0;
            if(expGetSyncARMPolarity(ref polarity, _pluginID) != 0) return -1;

            // Only 0 and 1 map to combo-box entries; another value leaves the selection as it was
            // and still reaches the ARM check below, which hides the buttons unless the value
            // equals ARM_OUT.
            if (syncOutState >= 0 && syncOutState <= 1)
            {
                syncOutSelectCB.SelectedIndex = syncOutState;
            }

            if (syncOutState == (int)SYNCOUTSTATE.ARM_OUT) setSyncARMVisible(true, polarity);
            else setSyncARMVisible(false, 0);
    
            return 0;

        }

        /// <summary>
        /// Writes the user's sync-out choice to the device. It does nothing while _setValues is
        /// true, so selection changes made while that flag is set never reach the camera.
        /// </summary>
        private void syncOutSelectCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_setValues)
            {
                // The combo-box index is sent as the device mode value, so the item order must
                // match the SYNCOUTSTATE values.
                if (expSetSyncOut(syncOutSelectCB.SelectedIndex, _pluginID) != 0)
                {
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                // In ARM mode the polarity is read from the device to show the matching button;
                // polarity starts at 0 and is filled in by that read.
                if (syncOutSelectCB.SelectedIndex == (int)SYNCOUTSTATE.ARM_OUT)
                {
                    int polarity = 0;
                    expGetSyncARMPolarity(ref polarity, _pluginID);
                    setSyncARMVisible(true, polarity);
                }
                else setSyncARMVisible(false, 0);
            }
        }

        /// <summary>
        /// Reports the sync-out mode from the combo box rather than the device: ARM_OUT when that
        /// entry is selected, READY_OUT for every other index, including -1 for no selection. Off
        /// the UI thread the result comes back boxed from Dispatcher.Invoke and is unboxed by the
        /// cast.
        /// </summary>
        private int getSyncOutState()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (syncOutSelectCB.SelectedIndex == (int)SYNCOUTSTATE.ARM_OUT) return (int)SYNCOUTSTATE.ARM_OUT;
                else return (int)SYNCOUTSTATE.READY_OUT;
            }
            return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getSyncOutStateDelegate(getSyncOutState));
        }

        /// <summary>
        /// Derives the ARM polarity from which button setSyncARMVisible left visible; -1 means
        /// neither is shown, which is the case whenever sync-out is not in ARM mode.
        /// </summary>
        private int getSyncOutPolarity()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (positiveARMBtn.Visibility == Visibility.Visible) return (int)SYNCARMPOLARITY.RISING_EDGE;
                else if (negativeARMBtn.Visibility == Visibility.Visible) return (int)SYNCARMPOLARITY.FALLING_EDGE;
                return -1;
            }
            return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getSyncOutPolarityDelegate(getSyncOutPolarity));
        }

        /// <summary>
        /// Applies a sync-out mode and ARM polarity on the UI thread, marshalling the call there
        /// from other threads.
        /// </summary>
        private void setSyncOutState(int mode, int polarity)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {

                // A rejected mode returns at once, so neither the combo box nor the polarity
                // changes.
                if (expSetSyncOut(mode, _pluginID) != 0) return;

                if (mode >= 0 && mode <= 1)
                {
                    syncOutSelectCB.SelectedIndex = mode;
                }

                // A polarity outside 0..1 skips both the device write and the button update, so
                // the ARM buttons keep whatever state they had even if the mode changed.
                if (polarity >= 0 && polarity <= 1)
                {
                    expSetSyncARMPolarity(polarity, _pluginID);
                    if (mode == (int)SYNCOUTSTATE.ARM_OUT) setSyncARMVisible(true, polarity);
                    else setSyncARMVisible(false, 0);

                }
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new setSyncOutStateDelegate(setSyncOutState), mode, polarity);
        }
        //--------

        public void setDecimationModeVisible(bool value)
        {
            // Hidden rather than Collapsed keeps decimationModeGD's layout space when it is
            // switched off.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value) decimationModeGD.Visibility = Visibility.Visible;
                else decimationModeGD.Visibility = Visibility.Hidden;
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new setDecimationModeVisibleDelegate(setDecimationModeVisible), value);
        }

        /// <summary>
        /// Sets the status text of the decimation option; decimationModeCB_Click writes the
        /// animated wait text through it from the UI thread and clears it with an empty string at
        /// the end.
        /// </summary>
        public void updateDecimationModeInfo(string text)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                decimationModeInfoLB.Content = text;
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateDecimationModeInfoDelegate(updateDecimationModeInfo), text);
        }

        /// <summary>
        /// Switches decimation on the device and resizes the image window and ROI to match. It runs
        /// on the worker task started by decimationModeCB_Click, which polls for its result.
        /// Returns 0 without touching the device when not connected or the connection was lost, so
        /// the caller treats that as success; otherwise it returns the device result of the enable
        /// or disable call.
        /// </summary>
        private int enableDecimationMode(bool value)
        {
            if (!_connected || _connectionToDeviceLost) return 0;

            int result = 0;
            int roiLeft = 0;
            int roiTop = 0;
            int roiWidth = 0;
            int roiHeight = 0;

            // The ROI is read before the mode changes so it can be rescaled from the old mode's
            // coordinates.
            getROI(ref roiLeft, ref roiTop, ref roiWidth, ref roiHeight);

            if (value)
            {
                
                // Every step after the switch runs only when the device accepted it; on failure
                // the fields and ROI stay unchanged and the error code is returned.
                if ((result = expEnableDecimationMode(true, _pluginID)) == 0)
                {
                    // With five one-second pauses a switch takes at least five seconds, during
                    // which the caller's loop keeps animating the wait text.
                    Thread.Sleep(1000);
                    _decimationModeActive = true;

                    // The image window is reset to offset 0,0 and 640 by 512 pixels; the fields
                    // are passed by ref, so the called functions can change them.
                    _offsetX = 0;
                    _offsetY = 0;
                    _imageWidth = 640;
                    _imageHeight = 512;
                    expSetOffsetX(ref _offsetX, _pluginID);
                    Thread.Sleep(1000);
                    expSetOffsetY(ref _offsetY, _pluginID);
                    Thread.Sleep(1000);
                    expSetWidth(ref _imageWidth, _pluginID);
                    Thread.Sleep(1000);
                    expSetHeight(ref _imageHeight, _pluginID);
                    Thread.Sleep(1000);

                    // Enabling checks the ROI first and then halves its size, leaving left and top
                    // as they were. Example: an 800 by 600 ROI at 100,50 that the check leaves
                    // unchanged becomes 400 by 300 at 100,50.
                    checkRoiValues(ref roiLeft, ref roiTop, ref roiWidth, ref roiHeight);
                    roiWidth /= 2;
                    roiHeight /= 2;

                    setROIToCam(ref roiLeft, ref roiTop, ref roiWidth, ref roiHeight);

                }


            }
            else
            {
                if ((result = expEnableDecimationMode(false, _pluginID)) == 0)
                {
                    Thread.Sleep(1000);
                    _decimationModeActive = false;

                    _offsetX = 0;
                    _offsetY = 0;
                    // Disabling restores a 1280 by 1024 window at offset 0,0.
                    _imageWidth = 1280;
                    _imageHeight = 1024;
                    expSetOffsetX(ref _offsetX, _pluginID);
                    Thread.Sleep(1000);
                    expSetOffsetY(ref _offsetY, _pluginID);
                    Thread.Sleep(1000);
                    expSetWidth(ref _imageWidth, _pluginID);
                    Thread.Sleep(1000);
                    expSetHeight(ref _imageHeight, _pluginID);
                    Thread.Sleep(1000);

                    // Here the order is reversed: the size is doubled first and the doubled ROI
                    // goes through checkRoiValues before it is sent. Example: 400 by 300 becomes
                    // 800 by 600 before the check.
                    roiWidth *= 2;
                    roiHeight *= 2;

                    checkRoiValues(ref roiLeft, ref roiTop, ref roiWidth, ref roiHeight);
                    
                    setROIToCam(ref roiLeft, ref roiTop, ref roiWidth, ref roiHeight);

                }
            }

            return result;
        }

        /// <summary>
        /// Handles the decimation checkbox. WPF has already toggled IsChecked when Click fires, so
        /// every refusal path inverts it again to show the unchanged state. The flow is: take the
        /// lock, stop live mode, confirm discarding a recording, disable settings panels, run
        /// enableDecimationMode on a task while pumping messages, then reread geometry, clamp frame
        /// rate and exposure to the new limits, save the user set on success and restore the UI.
        /// </summary>
        private void decimationModeCB_Click(object sender, RoutedEventArgs e)
        {

            // Another locked operation is in progress, so the click is undone without taking the
            // lock.
            if (_lockStack.Count != 0)
            {
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_PleaseWaitUntilProcessHasFinished"));
                decimationModeCB.IsChecked = !decimationModeCB.IsChecked;
                return;
            }

            // Records that live mode was stopped here so that finally restarts it, even when the
            // method leaves early or throws.
            bool appModeMustReset = false;

            try
            {
                
                // Once the lock is taken, every exit from the try, including the early return
                // after a No answer, passes through finally, which re-enables the UI, restarts
                // live mode if needed and pops the lock.
                setLockFunc(true);
                //  Stop live mode if the camera is running in live mode
                if (_currentMode == ProgramModes.Live)
                {
                    appModeMustReset = true;
                    stopSelectedModeHandler(null, new PluginInterface.AppModeArgs(PluginInterface.AppModeArgs.AppMode.LIVE));
                }

                if (_recordAvailable)
                {

                    MessageBoxResult messageResult = MessageBoxResult.Yes;

                    // With _disableWarnings set the question is skipped and the answer counts as
                    // Yes, so the recording is discarded without asking.
                    if (!_disableWarnings) messageResult = MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_ERASE_RECORDED_SEQUENCE"), (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxWarning"), MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    if (messageResult == MessageBoxResult.No)
                    {
                        // Declining undoes the click; live mode stopped above is still restarted
                        // by finally.
                        decimationModeCB.IsChecked = !decimationModeCB.IsChecked;
                        return;
                    }

                    // The recording is marked gone before the mode change; the invalidation is
                    // raised through internalStorageInvalidateHandler only when the program is in
                    // Stop mode.
                    _recordAvailable = false;

                    PluginInterface.InvalidationArgs args = new PluginInterface.InvalidationArgs(true, _pluginID);

                    if (_currentMode == ProgramModes.Stop) internalStorageInvalidateHandler(null, args);
                }

                //disable Flash options
                enableFlashWriteOptions(false);
                //disable CameraSettings
                enableCameraSettings(false);
                //disable Record Settings
                enableRecordSettings(false);

                // Asks the host to disable its UI through disableUserInterfaceHandler, with
                // disconnecting not allowed.
                disableUserInterfaceFunc(true, false);

                //show please wait message
                updateDecimationModeInfo((string)System.Windows.Application.Current.FindResource("Dict_GEV_Msg_Please_Wait"));

                //disable Internal records 
                disableFrameTrigger();
                enableAutoSave(false);

                //Enable Decimation Mode
                Stopwatch sw = new Stopwatch();
                // dotCounter drives the wait-text animation below; the stopwatch limits updates to
                // one every 500 ms.
                int dotCounter = 0;
                string dotString = "";

                sw.Start();

                // The checkbox value is read here on the UI thread and captured in the lambda,
                // because WPF controls can only be read on the thread that owns them.
                bool enabled = decimationModeCB.IsChecked.Value;

                // The device work runs on a thread-pool thread via Task.Factory.StartNew.
                Task<int> task = Task.Factory.StartNew<int>(() => enableDecimationMode(enabled));

                // Busy-wait loop on the UI thread: Windows Forms Application.DoEvents processes
                // pending messages so the window repaints and the wait text animates. Clicks that
                // arrive through DoEvents find _lockStack non-empty and are refused by the
                // handlers that check it.
                while (!task.IsCompleted)
                {
                    if (sw.ElapsedMilliseconds > 500)
                    {

                        // Trace: dotCounter 0 gives no dots, 1 gives one, 2 two, 3 three; at 4 it
                        // is reset to 0 before building, so the cycle repeats every four ticks.
                        // Dots in the resource text are stripped with Replace so only the
                        // generated ones show.
                        dotString = "";
                        if (dotCounter > 3) dotCounter = 0;
                        for (int i = 0; i < dotCounter; i++) dotString += ".";
                        dotCounter++;

                        updateDecimationModeInfo(((string)System.Windows.Application.Current.FindResource("Dict_GEV_Msg_Please_Wait")).Replace(".", "") + dotString);
                        sw.Restart();
                    }
                    System.Windows.Forms.Application.DoEvents();  
                }

                sw.Stop();
                // A refused switch leaves the camera in its old mode, so the checkbox goes back and
                // the user is told.
                if (task.Result != 0)
                {
                    decimationModeCB.IsChecked = !decimationModeCB.IsChecked;
                    MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Geometry is read back from the device whether or not the switch succeeded, so
                // the fields reflect the camera's actual state in either case.
                expGetOffset(ref _offsetX, ref _offsetY, _pluginID);
                expGetWidth(ref _imageWidth, _pluginID);
                expGetHeight(ref _imageHeight, _pluginID);

                //Set max/min FrameRate if current settings are greater/smaller than the maximium/minimum value
                int shutterMin = 0;
                // Frame rate: the current rate is clamped into the device's min..max, written
                // back, and the range is read again after the write to feed the slider. Example:
                // with range 1..200 and _currentFrameRate 350, 200 is sent.
                int shutterMax = 0;
                int shutterInc = 0;

                expGetFrameRate(ref shutterMin, ref shutterMax, ref shutterInc, _pluginID);

                if (_currentFrameRate > shutterMax) _currentFrameRate = shutterMax;
                else if (_currentFrameRate < shutterMin) _currentFrameRate = shutterMin;

                expSetFrameRate(_currentFrameRate, _pluginID);

                expGetFrameRate(ref shutterMin, ref shutterMax, ref shutterInc, _pluginID);

                updateFramerateSlider(shutterMin, shutterMax, shutterInc);

                //Set max/min Shutter if current settings are greater/smaller than the maximium/minimum value
                int framerateMin = 0;
                // Same clamp for exposure time through expGetExposureTime, here held in the
                // framerate* locals; a value below the minimum is raised to it.
                int framerateMax = 0;
                int framerateInc = 0;

                expGetExposureTime(ref framerateMin, ref framerateMax, ref framerateInc, _pluginID);

                if (_currentShuttertime > framerateMax) _currentShuttertime = framerateMax;
                else if (_currentShuttertime < framerateMin) _currentShuttertime = framerateMin;

                expSetExposureTime(_currentShuttertime, _pluginID);

                expGetExposureTime(ref framerateMin, ref framerateMax, ref framerateInc, _pluginID);

                updateShutterSlider(framerateMin, framerateMax, framerateInc);

                // ROI labels show the geometry read back above, then the record settings are
                // initialized again.
                updateRoiLabels(_offsetX, _offsetY, _imageWidth, _imageHeight);
                initRecordSettings();

                // The user set is saved on the camera only when the switch succeeded.
                if (task.Result == 0) expSaveUserSet(_pluginID);

                updateDecimationModeInfo("");

                updateUIState();
                
            }
            catch (Exception)
            {
                // Exceptions end the operation without a message; the UI is re-enabled and the
                // lock released here as well.
                disableUserInterfaceFunc(false, false);
                setLockFunc(false);
            }
            finally
            {
                // Runs on every exit: re-enables the host UI, restarts live mode when it was
                // stopped above, and releases the lock taken by setLockFunc(true).
                disableUserInterfaceFunc(false, false);
                if (appModeMustReset) startSelectedModeHandler(null, new PluginInterface.AppModeArgs(PluginInterface.AppModeArgs.AppMode.LIVE));
                setLockFunc(false);
                
            }
        }

        /// <summary>
        /// Stores the UI-disabled flag and, when the host has subscribed, raises
        /// disableUserInterfaceHandler with the flag and whether disconnecting is allowed.
        /// </summary>
        private void disableUserInterfaceFunc(bool value, bool allowDisconnect)
        {
            _disableUserInterfaceFlag = value;
            if(disableUserInterfaceHandler != null) disableUserInterfaceHandler(null, new PluginInterface.DisableUIArgs(value, allowDisconnect));
            
        }

        /// <summary>
        /// Each true pushes one entry and each false pops one if any remain, so _lockStack.Count is
        /// the number of lock calls not yet matched by an unlock. _lockFlag only records the most
        /// recent call.
        /// </summary>
        private void setLockFunc(bool value)
        {
            _lockFlag = value;

            if (value) _lockStack.Push(new object());
            else if (_lockStack.Count != 0) _lockStack.Pop();
        }

        /// <summary>
        /// Reads the analog scaling values A and B and the display format from the text boxes,
        /// falling back to A = 1 and B = 0 when a value does not parse, and passes them to
        /// setAnalogInputValues, which writes the normalized text back.
        /// </summary>
        private void applyAnalogInputBtn_Click(object sender, RoutedEventArgs e)
        {
            double valueA = 1;

            string textValueA;
            try
            {
                textValueA = AnalogInputALB.Text;
                valueA = System.Convert.ToDouble(textValueA);
            }
            catch (Exception)
            {
                valueA = 1;
            }

            double valueB = 0;

            string textValueB;
            try
            {
                textValueB = AnalogInputBLB.Text;
                valueB = System.Convert.ToDouble(textValueB);
            }
            catch (Exception)
            {
                valueB = 0;
            }

            string analogFormat = ""; 

            string textAnalogFormat;
            try
            {
                // The format is reduced to a digit mask: commas become dots, a dot is appended
                // when none is present, more than one dot resets it to 00.00, and every other
                // character becomes 0. Examples: 1,25 becomes 0.00; 123 becomes 000. with a
                // trailing dot; 1.2.3 becomes 00.00.
                textAnalogFormat = AnalogFormatLB.Text;
                textAnalogFormat = textAnalogFormat.Replace(",",".");
                if (!textAnalogFormat.Contains(".")) textAnalogFormat = textAnalogFormat + ".";
                if (textAnalogFormat == string.Empty) textAnalogFormat = "00.00";
                char[] array = { '.' };
                string[] numbers = textAnalogFormat.Split(array);
                if (numbers.Count() > 2) textAnalogFormat = "00.00";
                string textReplace = "";
                for (int i = 0; i < textAnalogFormat.Count(); i++)
                {
                    if (textAnalogFormat[i] == '.')
                    {
                        textReplace += ".";
                    }
                    else textReplace += "0";
                }
                textAnalogFormat = textReplace;
                analogFormat = textAnalogFormat;
              
            }
            catch (Exception)
            {
                // Reached only if reading or processing the text throws, for example when Text is
                // null.
                analogFormat = "00.00";
            }

            string unit = AnalogInputUnitLB.Text;

            setAnalogInputValues(valueA, valueB, unit, analogFormat);
        }

        /// <summary>
        /// Stores the analog scaling in the fields and shows it in the text boxes, numbers
        /// formatted with ToString in the current culture; callable from any thread.
        /// </summary>
        public void setAnalogInputValues(double AnalogInputA, double AnalogInputB, string Unit, string AnalogFormat)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                AnalogInputALB.Text = AnalogInputA.ToString();
                AnalogInputBLB.Text = AnalogInputB.ToString();
                AnalogInputUnitLB.Text = Unit.ToString();
                AnalogFormatLB.Text = AnalogFormat;

                _analogInputA = AnalogInputA;
                _analogInputB = AnalogInputB;
                _analogInputUnit = Unit;
                _analogFormat = AnalogFormat;
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new setAnalogInputValuesDelegate(setAnalogInputValues), AnalogInputA, AnalogInputB, Unit, AnalogFormat);
        }

        /// <summary>
        /// Mirrors the checkbox into _viewTemperature and shows or hides the temperature indicators
        /// accordingly.
        /// </summary>
        private void temperatureCB_Click(object sender, RoutedEventArgs e)
        {
            if (temperatureCB.IsChecked.Value)
            {
                _viewTemperature = true;
            }
            else
            {
                _viewTemperature = false;
            }

            enableTemperatureView(_viewTemperature);
        }

        /// <summary>
        /// Reads the centre-ROI checkbox from any thread; off the UI thread the boxed bool returned
        /// by Dispatcher.Invoke is unboxed.
        /// </summary>
        private bool isCenterRoiChecked()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                return centerRoiCB.IsChecked.Value;
            }
            return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new isCenterRoiCheckedDelegate(isCenterRoiChecked));
        }

        /// <summary>
        /// Sets the checkbox and applies the matching offset-box state in one step, so both stay in
        /// sync when the value is set from code.
        /// </summary>
        private void checkCenterRoi(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                centerRoiCB.IsChecked = value;
                centerROIChanged(value);
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new checkCenterRoiDelegate(checkCenterRoi), value);
        }

        /// <summary>
        /// While the ROI is centred the offset text boxes are disabled and the image size label
        /// shows the arrow cursor; otherwise the boxes are enabled and the cursor is SizeAll.
        /// </summary>
        private void centerROIChanged(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    offsetXTB.IsEnabled = false;
                    offsetYTB.IsEnabled = false;
                    imageSizeLabel.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    offsetXTB.IsEnabled = true;
                    offsetYTB.IsEnabled = true;
                    imageSizeLabel.Cursor = System.Windows.Input.Cursors.SizeAll;
                }
                
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new centerROIChangedDelegate(centerROIChanged), value);
        }

        /// <summary>
        /// On enable the indicator starts in the OK state: OK image shown, warning hidden, tooltip
        /// set, and the camera model label in infoPanel turned dark green when that panel exists.
        /// On disable all three indicators are hidden and the label goes back to black.
        /// </summary>
        private void enableTemperatureView(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    TempLabel.Visibility = Visibility.Visible;
                    TempWarningImg.Visibility = Visibility.Hidden;
                    TempOkImg.Visibility = Visibility.Visible;
                    TempLabel.ToolTip = "Temperature OK";

                    if (infoPanel != null)
                    {
                        infoPanel.CameraModelLB.Foreground = Brushes.DarkGreen;
                    }

                }
                else
                {
                    TempLabel.Visibility = Visibility.Hidden;
                    TempWarningImg.Visibility = Visibility.Hidden;
                    TempOkImg.Visibility = Visibility.Hidden;
                    TempLabel.ToolTip = string.Empty;
                    if (infoPanel != null)
                    {
                        infoPanel.CameraModelLB.Foreground = Brushes.Black;
                    }
                }
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableTemperatureViewDelegate(enableTemperatureView), value);
        }

       
        /// <summary>
        /// Writes the record-standby checkbox to the device after enforcing exclusivity: standby
        /// cannot be on together with record-on-power-up unless _allowPowerOnAndStandby is true,
        /// nor ever together with autosave. A conflict clears standby, names the conflicting option
        /// in the message, and the cleared state is what gets written.
        /// </summary>
        private void recordStandbyCB_Click(object sender, RoutedEventArgs e)
        {
            if (!_allowPowerOnAndStandby)
            {
                if (recordOnPowerUpCB.IsChecked.Value && recordStandbyCB.IsChecked.Value)
                {
                    recordStandbyCB.IsChecked = false;
                    // The conflicting option's label is taken from its Content, which is cast to
                    // TextBlock.
                    MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_MODE_ACTIVATION_ERROR") + "\r\n" + ((TextBlock)recordOnPowerUpCB.Content).Text, (string)Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            
            // GetValueOrDefault treats an indeterminate checkbox as unchecked.
            if (autosaveModeCB.IsChecked.GetValueOrDefault() &&  recordStandbyCB.IsChecked.GetValueOrDefault())
            {
                recordStandbyCB.IsChecked = false;

                MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_MODE_ACTIVATION_ERROR") + "\r\n" + ((TextBlock)autosaveModeCB.Content).Text, (string)Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.OK, MessageBoxImage.Information);
            }

            //enable Record Standby
            expEnableRecordStandby(recordStandbyCB.IsChecked.Value, _pluginID);
        }

        /// <summary>
        /// Loads the standby state from the device; a failed read shows the checkbox unchecked.
        /// </summary>
        private void getCurrentRecordStandbyMode()
        {
            bool result = false;

            int e = expIsRecordStandbyEnabled(ref result, _pluginID);

            if (e == 0)
            {
                recordStandbyCB.IsChecked = result;
            }
            else recordStandbyCB.IsChecked = false;
        }

        /// <summary>
        /// Hidden keeps the checkbox's layout space.
        /// </summary>
        private void showRecordStandby(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    recordStandbyCB.Visibility = Visibility.Visible;
                }
                else recordStandbyCB.Visibility = Visibility.Hidden;
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new showRecordStandbyDelegate(showRecordStandby), value);
        }

        /// <summary>
        /// Shows or hides the flash-write checkbox and its panel together.
        /// </summary>
        private void showFlashWriteOptions(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if(value)
                {
                    writeToFlashCB.Visibility = Visibility.Visible;
                    flashSP.Visibility = Visibility.Visible;  
                }
                else
                {
                    writeToFlashCB.Visibility = Visibility.Hidden;
                    flashSP.Visibility = Visibility.Hidden;  
                }
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new showFlashWriteOptionsDelegate(showFlashWriteOptions), value);
        }

        /// <summary>
        /// Despite the name, true only disables flashControlSP; its visibility is not changed.
        /// </summary>
        private void hideFlashWriteOptions(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                flashControlSP.IsEnabled = !value;
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new hideFlashWriteOptionsDelegate(hideFlashWriteOptions), value);
        }

        /// <summary>
        /// Loads the flash-write-after-record-stop setting into writeToFlashCB and returns what the
        /// checkbox now shows; a failed read counts as off.
        /// </summary>
        private bool getCurrentFlashState()
        {
            bool result = false;

            int e = expIsFlashWriteAfterRecordStopEnabled(ref result, _pluginID);
            if (e != 0)
            {
                writeToFlashCB.IsChecked = false;
                return false;
            }
            if (result)
            {
                writeToFlashCB.IsChecked = true;
                return true;
            }
            else
            {
                writeToFlashCB.IsChecked = false;
                return false;
            }
 
        }

        /// <summary>
        /// Enables or disables the flash-write checkbox and panel together; decimationModeCB_Click
        /// disables them before the switch.
        /// </summary>
        private void enableFlashWriteOptions(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    writeToFlashCB.IsEnabled = true;
                    flashSP.IsEnabled = true;
                }
                else
                {
                    writeToFlashCB.IsEnabled = false;
                    flashSP.IsEnabled = false;
                }
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableFlashWriteOptionsDelegate(enableFlashWriteOptions), value);
        }

        private void showAnalogConverter(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    AnalogConverterSP.Visibility = Visibility.Visible;
                }
                else AnalogConverterSP.Visibility = Visibility.Hidden;
                
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new showAnalogConverterDelegate(showAnalogConverter), value);
        }

        private void showAnalogConverterFormula(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    AnalogFormulaSP.Visibility = Visibility.Visible;
                }
                else AnalogFormulaSP.Visibility = Visibility.Hidden;
 
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new showAnalogConverterFormulaDelegate(showAnalogConverterFormula), value);
        }

        private void enableRecordStandby(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    recordStandbyCB.IsEnabled = true;
                }
                else
                {
                    recordStandbyCB.IsEnabled = false;
                }
            }
            else this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableRecordStandbyDelegate(enableRecordStandby), value);
        }


        /// <summary>
        /// Derives auto-trigger slider values from live images: it grabs one reference frame, then
        /// up to five more 200 ms apart, and measures how much each pixel of the trigger area
        /// changes. The average change plus 6 goes to triggerGrayValSLD and the share of pixels
        /// changing more than average, plus 6, goes to triggerChangeValSLD as a percentage.
        /// </summary>
        private unsafe void autoTriggerBtn_Click(object sender, RoutedEventArgs e)
        {
            // Refused while another operation holds _lockStack; this handler does not take the
            // lock itself.
            if (_lockStack.Count != 0)
            {
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_PleaseWaitUntilProcessHasFinished"));
                return;
            }

            // Outside live mode the click only starts live mode; no measurement happens until a
            // later click.
            if (_currentMode != ProgramModes.Live)
            {
                startSelectedModeHandler(null, new PluginInterface.AppModeArgs(PluginInterface.AppModeArgs.AppMode.LIVE));
                return;
            }
            
            updateImageBlitz();
            int roiTop = 0;
            int roiLeft = 0;
            int roiWidth = 0;
            int roiHeight = 0;

            // For CUBE6 and CUBE6L the stored trigger rectangle is shifted by the current image
            // offsets before use; for other cameras it is used as stored.
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
            {
                roiTop = _triggerTop - _offsetY;
                roiLeft = _triggerLeft - _offsetX;
                roiWidth = _triggerWidth;
                roiHeight = _triggerHeight;
            }
            else
            {
                roiTop = _triggerTop;
                roiLeft = _triggerLeft;
                roiWidth = _triggerWidth;
                roiHeight = _triggerHeight;
                
            }
            // One byte per ROI pixel for the reference frame and one int per pixel for the summed
            // differences.
            masterIBLITZ = new Byte[roiWidth * roiHeight];
            framesIBLITZ = new int[roiWidth * roiHeight];
            //Set array to zero
            for (int i = 0; i < roiWidth * roiHeight; i++)
            {
                framesIBLITZ[i] = 0;
            }

            //Mittelwert aus letzen 5 Bildern + 1 berechnen.

            int imageHeight = 0;
            int imageWidth = 0;
            Byte darkest = 0;
            Byte brightest = 0;
            int imagePosAct = 0;
            int pos = 0;
            int temp = 0;
            // The returned pointer is read directly as 8-bit pixels. A missing frame is retried
            // once after 200 ms; a second failure abandons the operation with the sliders
            // unchanged.
            IntPtr masterPointer = expGetSingleImage(ref imageWidth, ref imageHeight, ref darkest, ref brightest, _pluginID);

            if (masterPointer == System.IntPtr.Zero)
            {
                Thread.Sleep(200);
                masterPointer = expGetSingleImage(ref imageWidth, ref imageHeight, ref darkest, ref brightest, _pluginID);
                if (masterPointer == System.IntPtr.Zero) return;
            }

            //copy master image:
            pos = 0;
            // Copies the trigger rectangle row by row; a pixel's index is row times _imageWidth
            // plus column, e.g. _imageWidth 640, row 10, column 5 gives 6405.
            for (int j = roiTop; j < roiTop + roiHeight; j++)
            {
                for (int i = roiLeft; i < roiLeft + roiWidth; i++)
                {
                    imagePosAct = (j * _imageWidth) + i;
                    masterIBLITZ[pos] = ((Byte*)masterPointer)[imagePosAct];
                    pos++;
                }
            }

            int counter = 0;
            // Five more frames are requested; counter counts only those that arrived and is the
            // divisor for the per-pixel average below.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(200);
                IntPtr pointer2 = expGetSingleImage(ref imageWidth, ref imageHeight, ref darkest, ref brightest, _pluginID);

                if (pointer2 == System.IntPtr.Zero) continue;

                counter++;

                //Differenz zum Originalbild auf Spalten addieren
                pos = 0;
                for (int j = roiTop; j < roiTop + roiHeight; j++)
                {
                    for (int k = roiLeft; k < roiLeft + roiWidth; k++)
                    {
                        imagePosAct = (j * _imageWidth) + k;
                        // Each pixel accumulates the absolute difference to the reference frame,
                        // e.g. reference 100 with frames 104 and 97 adds 4 + 3 = 7.
                        framesIBLITZ[pos] += Math.Abs(masterIBLITZ[pos] - ((Byte*)pointer2)[imagePosAct]);
                        pos++;
                    }
                }

            }

            //Mittelwert der Abweichung
            double mean = 0;

            int percentage = 0;
            int brightness = 0;

            pos = 0;
            for (int i = 0; i < roiWidth * roiHeight; i++)
            {
                // Each pixel's sum is divided by counter first, so mean becomes the ROI-wide
                // average of per-frame differences once divided by pos, which ends as the pixel
                // count.
                mean += (double)framesIBLITZ[i] / counter;
                pos++;
            }
            mean = mean / pos;


            //Anzahl der Werte über Mittelwert ermitteln
            for (int i = 0; i < (roiWidth * roiHeight); i++)
            {
                // Counts pixels whose average difference is above the mean.
                if ((double)framesIBLITZ[i] / counter > mean)
                {
                    percentage++;
                }
            }
            // Worked example: mean 10.7 truncates to 10, giving brightness 16; 30 of 100 pixels
            // above the mean give 30 + 6 = 36 percent. Both are then clamped, brightness to 1..255
            // and percentage to 1..100, before going to the sliders.
            brightness = (int)mean + 6;
            percentage = (int)(((double)percentage / (roiWidth * roiHeight)) * 100) + 6;

            if (brightness < 1) brightness = 1;
            if (brightness > 255) brightness = 255;
            if (percentage < 1) percentage = 1;
            if (percentage > 100) percentage = 100;

            triggerChangeValSLD.Value = percentage;
            triggerGrayValSLD.Value = brightness;

        }
    }
}
