/*
 * Serves as the camera plugin's panel for the region of interest (ROI) and the setting sliders. It
 * checks the camera's version string, swaps the ROI panel and the main settings panel with a short
 * shrink-then-grow animation, and writes a new ROI to the camera one field at a time. It also
 * turns slider movements, keys and wheel steps into shutter, frame rate, black level and digital
 * gain values. Public members called from other threads re-invoke themselves on the control's
 * dispatcher. Writes to sliders and text boxes are bracketed by setting _setValues to true and
 * then back to false.
 */
using System;
using System.Windows.Controls;
using PluginInterface;
using System.Windows.Forms;
using System.Windows;
using System.Threading;
using XMLHelper;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SliderRangeControl;


namespace PeltaLor
{
    /// <summary>
    /// Interaction logic for Control.xaml
    /// </summary>
    public partial class Control : System.Windows.Controls.UserControl, ICameraPlugin
    {

        /// <summary>
        /// Returns 0 when the version string meets the minimum for the camera type and variant, and
        /// -1 otherwise. On -1 it also puts the whole string into message; on 0, message stays
        /// empty.
        /// </summary>
        private int checkFirmwareVersion(string cameraVersionString, int cameraType, bool isMini, ref string message)
        {
            int fpgaVersion = 0;
            int firmwareVersion = 0;
            // The string must split on '-' into exactly three parts. In parts 1 and 2 the first
            // character is dropped and the dots are removed before parsing. For example
            // "A-b0.83-c4.64" gives an FPGA value of 83 and a firmware value of 464.
            string[] splittedString = cameraVersionString.Split('-');
            message = "";

            // A string without exactly three parts, or one whose parts fail to parse or overflow,
            // leaves both values at 0. Types 0 and 1 then always fail, because their firmware
            // minimum is above 0.
            if(splittedString.Count() == 3)
            {
                try
                {
                    string fpgaString = splittedString[1].Substring(1).Replace(".", "");
                    fpgaVersion = Convert.ToInt32(fpgaString);
                    string firmwareString = splittedString[2].Substring(1).Replace(".", "");
                    firmwareVersion = Convert.ToInt32(firmwareString);
                }
                catch (Exception ex)
                {
                    fpgaVersion = 0;
                    firmwareVersion = 0;
                }
            }

            // Type 0 compares against firmware 464 and a stored FPGA minimum that differs for the
            // mini variant. Type 1 uses firmware 463 and FPGA 83 for both variants.
            if (cameraType == 0)
            { //cube
                if (isMini)
                { //mini
                    if(firmwareVersion < 464 || fpgaVersion < _requiredFPGAVersionMini1)
                    {
                        message = cameraVersionString;
                        return -1;
                    }
                    else
                        return 0;
                }
                else
                { //not mini
                    if (firmwareVersion < 464 || fpgaVersion < _requiredFPGAVersionCube6)
                    {
                        message = cameraVersionString;
                        return -1;
                    }
                    else
                        return 0;
                }
            }
            else if (cameraType == 1)
            { //cube6L
                if (isMini)
                { //mini
                    if (firmwareVersion < 463 || fpgaVersion < 83)
                    {
                        message = cameraVersionString;
                        return -1;
                    }
                    else
                        return 0;
                }
                else
                { //not mini
                    if (firmwareVersion < 463 || fpgaVersion < 83)
                    {
                        message = cameraVersionString;
                        return -1;
                    }
                    else
                        return 0;
                }
            }
            else
            {
                //no valid information          
                if (firmwareVersion <0  || fpgaVersion < 0)
                {
                    message = cameraVersionString;
                    return -1;
                }
                else
                    return 0;
            }

        }

        /// <summary>
        /// Shrinks the ROI panel horizontally from full width to zero over 0.1 s. _roiControlOnTop
        /// is set false so that the completion handler grows the main settings panel in its place.
        /// </summary>
        private void setCameraControlOnTopAnim()
        {
            switchShutterSlider(true);
            fpsFixCB.Visibility = System.Windows.Visibility.Hidden;
            mainCameraSettingsSP.Visibility = System.Windows.Visibility.Hidden;
            roiControlSP.Visibility = System.Windows.Visibility.Visible;
            _roiControlOnTop = false;
            // A new animation object is created for each swap, so the Completed handler is
            // attached once per shrink and never piles up on a reused object.
            _animation = new DoubleAnimation();
            _animation.From = 1;
            _animation.To = 0;
            _animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
            _animation.Completed += new EventHandler(_animation_Completed);
            ScaleTransform scale = new ScaleTransform();
            // Centring the scale on half the current width makes the panel collapse toward its
            // middle rather than its left edge.
            scale.CenterX = roiControlSP.ActualWidth / 2;
            roiControlSP.RenderTransform = scale;
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, _animation);
        }
        /// <summary>
        /// Runs when a shrink animation ends and grows whichever panel _roiControlOnTop selects,
        /// from zero to full width. The grow animations get no Completed handler, so the swap ends
        /// after one shrink and one grow.
        /// </summary>
        void _animation_Completed(object sender, EventArgs e)
        {
            if (_roiControlOnTop)
            {
                roiControlSP.Visibility = System.Windows.Visibility.Visible;
                mainCameraSettingsSP.Visibility = System.Windows.Visibility.Hidden;
                _animation = new DoubleAnimation();
                _animation.From = 0;
                _animation.To = 1;
                _animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                ScaleTransform scale = new ScaleTransform();
                scale.CenterX = roiControlSP.ActualWidth / 2;
                roiControlSP.RenderTransform = scale;
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, _animation);
            }
            else
            {
                roiControlSP.Visibility = System.Windows.Visibility.Hidden;
                fpsFixCB.Visibility = System.Windows.Visibility.Hidden;
                mainCameraSettingsSP.Visibility = System.Windows.Visibility.Visible;
                _animation = new DoubleAnimation();
                _animation.From = 0;
                _animation.To = 1;
                _animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                ScaleTransform scale = new ScaleTransform();
                mainCameraSettingsSP.RenderTransform = scale;
                scale.CenterX = mainCameraSettingsSP.ActualWidth / 2;
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, _animation);
            }
        }

        /// <summary>
        /// Mirror of setCameraControlOnTopAnim. It turns the shutter slider mode off, shrinks the
        /// main settings panel and sets _roiControlOnTop so that the ROI panel grows next.
        /// </summary>
        private void setRoiControlOnTopAnim()
        {
            switchShutterSlider(false);
            roiControlSP.Visibility = System.Windows.Visibility.Hidden;
            fpsFixCB.Visibility = System.Windows.Visibility.Hidden;
            mainCameraSettingsSP.Visibility = System.Windows.Visibility.Visible;
            _roiControlOnTop = true;
            _animation = new DoubleAnimation();
            _animation.From = 1;
            _animation.To = 0;
            _animation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
            ScaleTransform scale = new ScaleTransform();
            mainCameraSettingsSP.RenderTransform = scale;
            scale.CenterX = mainCameraSettingsSP.ActualWidth / 2;
            // The handler is attached before BeginAnimation so it is in place when the 0.1 s
            // shrink finishes.
            _animation.Completed += new EventHandler(_animation_Completed);
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, _animation);
        }

        /// <summary>
        /// When checked, moves the ROI control to the stored window rectangle and reports that
        /// rectangle with the center agent and a true flag. When unchecked, it reports an all-zero
        /// rectangle with a false flag.
        /// </summary>
        private void centerRoiCB_Click(object sender, RoutedEventArgs e)
        {
            if (isCenterRoiChecked())
            {
                updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
                ROIArgs newRoiArgs = new ROIArgs((int)ROICHANGEAGENTSTATE.CHANGE_AGENT_CENTER, _roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight, 0, 0, true);
                roiControlActivationStateHandler(null, newRoiArgs);
                centerROIChanged(true);
            }
            else
            {
                ROIArgs newRoiArgs = new ROIArgs((int)ROICHANGEAGENTSTATE.CHANGE_AGENT_CENTER, 0, 0, 0, 0, 0, 0, false);
                roiControlActivationStateHandler(null, newRoiArgs);
                centerROIChanged(false);
            }
        }

        /// <summary>
        /// Returns the cached ROI fields, which setROIToCam updates only after a successful camera
        /// write. The camera itself is not queried.
        /// </summary>
        public void getROI(ref int offsetX, ref int offsetY, ref int width, ref int height)
        {
            offsetX = _offsetX;
            offsetY = _offsetY;
            width = _imageWidth;
            height = _imageHeight;
        }

        /// <summary>
        /// Applies an ROI and then restores or prepares the acquisition settings for the given
        /// mode. ROI_ADJUST_MODE is the entry step and DEFAULT is the closing step: the adjust call
        /// records the sync-in state that the default call later restores.
        /// </summary>
        public void setROI(ref int offsetX, ref int offsetY, ref int width, ref int height, ROISetMode mode)
        {
            SetROIToCamDelegate del = new SetROIToCamDelegate(setROIToCam);
            // Runs the camera writes on a thread-pool thread and pumps the Windows Forms message
            // loop until they finish, so the UI keeps repainting during the fixed sleeps in
            // setROIToCam. The values are copied back when the task has ended, and then carry
            // whatever the camera accepted.
            int x = offsetX, y = offsetY, w = width, ht = height;
            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() => del(ref x, ref y, ref w, ref ht));
            while (!task.IsCompleted)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            task.Wait();
            offsetX = x; offsetY = y; width = w; height = ht;

            // Frame rate recovery after the ROI change. The stored ROI frame rate is clamped into
            // the camera's new limits. When it is above the maximum, the normal frame rate is
            // preferred if it fits, and the exposure is then reapplied. For example, with limits
            // 1..500, an ROI rate of 800 and a normal rate of 300, the result is 300. With a
            // normal rate of 600 instead, the result is 500.
            if (mode == ROISetMode.DEFAULT)
            {
                enableAutoSave(false);
                //if all other plugins setroi finished, set frame rate back
                int minFramerate = 0, maxFramerate = 0, curFramerate = 0;
                expGetFrameRate(ref minFramerate, ref maxFramerate, ref curFramerate, _pluginID);
                if (_currentRoiFrameRate > maxFramerate)
                {
                    if (_currentFrameRate <= maxFramerate)
                    {
                        _currentRoiFrameRate = _currentFrameRate;
                        if (isMaxShutterActive())
                        {
                            updateShutterTime(true);
                        }
                        else
                        {
                            expSetExposureTime(_usedShuttertime, _pluginID);
                        }
                    }
                    else
                    {
                        _currentRoiFrameRate = maxFramerate;
                    }
                }
                else if (_currentRoiFrameRate < minFramerate)
                {
                    _currentRoiFrameRate = minFramerate;
                }
                expSetFrameRate(_currentRoiFrameRate, _pluginID);
                updateFramerateSlider(minFramerate, maxFramerate, _currentRoiFrameRate);

                updateShutterTime(false);
                updateRoiLabels(_offsetX, _offsetY, _imageWidth, _imageHeight);
                initRecordSettings();

                // This is true only if an earlier ROI_ADJUST_MODE call found sync-in active and
                // turned it off.
                if (_externalSyncActiveDuringROIAdjust)
                    expEnableSyncIn(true, this._pluginID);
            }
            else if (mode == ROISetMode.ROI_ADJUST_MODE)
            {
                //if first plugin calls set ROI set fps and shutter time
                _externalSyncActiveDuringROIAdjust = isSyncInActive();
                if (_externalSyncActiveDuringROIAdjust)
                {
                    expEnableSyncIn(false, this._pluginID);
                }
                expSetFrameRate(_lowLightAndRoiControlFramerate, _pluginID);
                updateShutterTime(false);
                enableAutoSave(false);
            }
        }

        /// <summary>
        /// Writes only the ROI fields that differ from the cache. Each setter takes its value by
        /// ref, so the caller receives any value the camera adjusted. A field's cache is updated
        /// only when its setter returns 0; a non-zero return only raises the error flag, and the
        /// remaining fields are still tried.
        /// </summary>
        private void setROIToCam(ref int offsetX, ref int offsetY, ref int width, ref int height)
        {
            // When the camera is not connected or the connection is lost, nothing is written and
            // the ref values come back unchanged.
            if (!_connected || _connectionToDeviceLost)
                return;

            bool errorOccurred = false;
            // The write order depends on whether either offset grows. If an offset grows, the
            // width and height are written before the offsets. Otherwise the offsets are written
            // first and the size after.
            if (offsetX > _offsetX || offsetY > _offsetY)
            {
                if (_imageWidth != width)
                {
                    if (setWidth(ref width) == 0)
                        _imageWidth = width;
                    else
                        errorOccurred = true;
                    
                    // Each write that happens is followed by a pause: 1000 ms in decimation mode,
                    // 200 ms otherwise. Changing all four fields outside decimation therefore
                    // costs 800 ms before the final pause.
                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
                if (_imageHeight != height)
                {
                    if (setHeight(ref height) == 0)
                        _imageHeight = height;
                    else
                        errorOccurred = true;

                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
                if (_offsetX != offsetX)
                {
                    if (setOffsetX(ref offsetX) == 0)
                        _offsetX = offsetX;
                    else
                        errorOccurred = true;

                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
                if (_offsetY != offsetY)
                {
                    if (setOffsetY(ref offsetY) == 0)
                        _offsetY = offsetY;
                    else
                        errorOccurred = true;

                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
            }
            else
            {
                if (_offsetX != offsetX)
                {
                    if (setOffsetX(ref offsetX) == 0)
                        _offsetX = offsetX;
                    else
                        errorOccurred = true;

                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
                if (_offsetY != offsetY)
                {
                    if (setOffsetY(ref offsetY) == 0)
                        _offsetY = offsetY;
                    else
                        errorOccurred = true;

                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
                if (_imageWidth != width)
                {
                    if (setWidth(ref width) == 0)
                        _imageWidth = width;
                    else
                        errorOccurred = true;

                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
                if (_imageHeight != height)
                {
                    if (setHeight(ref height) == 0)
                        _imageHeight = height;
                    else
                        errorOccurred = true;

                    if(_decimationModeActive)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(200);
                }
            }
            // The user set is saved even when one of the writes failed. In that case the camera
            // holds a mix of the new and the old fields.
            Thread.Sleep(_shutterOffset);
            expSaveUserSet(_pluginID);

            if (errorOccurred)
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_ROI"),
                   (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);


        }

        #region ICameraPlugin Members

        #region inkCanvas

        /// <summary>
        /// Sets the ink canvas size in device-independent units. A call from another thread is
        /// re-run synchronously on the dispatcher thread, where it takes the first branch. The
        /// methods below that compare Dispatcher.Thread follow the same pattern.
        /// </summary>
        public void setInkCanvasSize(int width, int height)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                inkCanvas.Width = (double)width;
                inkCanvas.Height = (double)height;
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new setInkCanvasSizeDelegate(setInkCanvasSize), width, height);
        }

        #endregion

        #region UI collapse/expand

        public void expandCameraSettings(bool value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                camSettingsEXP.IsExpanded = value;
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new expandCameraSettingsDelegate(expandCameraSettings), value);
        }


        public void expandRecordSettings(bool value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                recordEXP.IsExpanded = value;
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new expandRecordSettingsDelegate(expandRecordSettings), value);
        }

        #endregion

        #region UI updating

        /// <summary>
        /// Enables or disables the setting groups according to the program mode. A mode not listed
        /// here leaves the controls as they are.
        /// </summary>
        public void updateUIState()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (_currentMode == ProgramModes.Stop)
                {
                    // The decimation check box and record standby are enabled only in Stop with a
                    // camera connected. The frame rate control is enabled only when low light is
                    // off, because in that mode the frame rate is held elsewhere.
                    if (_connected)
                    {
                        enableCameraSettings(true);
                        decimationModeCB.IsEnabled = true;
                        updateDecimationModeInfo("");
                        enableRecordSettings(true);
                        if(!isLowLightActive())
                            enableFrameRate(true);
                        enableRecordStandby(true);
                        enableFlashWriteOptions(true);
                    }
                    else
                    {
                        enableCameraSettings(false);
                        enableRecordSettings(false);
                        enableFrameRate(false);
                        enableFlashWriteOptions(false);
                    }
                }
                else if (_currentMode == ProgramModes.Live)
                {
                    enableCameraSettings(true);
                    updateDecimationModeInfo("");
                    enableRecordSettings(true);
                    if(!isLowLightActive())
                        enableFrameRate(true);
                    enableRecordStandby(false);
                    enableFlashWriteOptions(false);
                }
                else if (_currentMode == ProgramModes.Record)
                {
                    enableCameraSettings(false);
                    enableRecordSettings(false);
                    enableFrameRate(false);
                    enableFlashWriteOptions(false);
                }
                else if (_currentMode == ProgramModes.ReadoutMode)
                {
                    enableCameraSettings(false);
                    enableRecordSettings(false);
                    enableFrameRate(false);
                    enableFlashWriteOptions(false);
                }
                else if (_currentMode == ProgramModes.FlashWrite)
                {
                    enableCameraSettings(false);
                    enableRecordSettings(false);
                    enableFlashWriteOptions(true);
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new updateUIStateDelegate(updateUIState));
            }
        }

        /// <summary>
        /// The offsets are not used. In decimation mode the label shows twice the width and height
        /// with a "(Q)" suffix, so 640 by 480 reads "1280 x 960 (Q)".
        /// </summary>
        private void updateRoiLabels(int offsetX, int offsetY, int width, int height)
        {
            if (_decimationModeActive)
            {
                FramesizeLB.Content = ((width * 2).ToString() + " x " + (height * 2).ToString()) + " (Q)";
                FrameModeLB.Content = "";
            }
            else
            {
                FramesizeLB.Content = (width.ToString() + " x " + height.ToString());
                FrameModeLB.Content = "";
            }
        }

        /// <summary>
        /// Fills the ROI text boxes with _setValues held true while they are written.
        /// </summary>
        private void updateROITextBoxes(int offsetX, int offsetY, int width, int height)
        {
            _setValues = true;
            offsetXTB.Text = offsetX.ToString();
            offsetYTB.Text = offsetY.ToString();
            widthTB.Text = width.ToString();
            // When fps fix is on, the height is capped to the largest height that GetMaxResY
            // allows for the entered frame rate and width. Any rows cut off are added to offsetY
            // so the bottom edge stays put. For example, a height of 1000 with a cap of 800 moves
            // offsetY down by 200 and shows a height of 800.
            if (isFpsFix())
            {
                int height_fpsfix = (int)GetMaxResY((uint)_valueFpsEingabe, (uint)width, (uint)height);
                if (height > height_fpsfix)
                {
                    if (Convert.ToInt32(offsetYTB.Text) == offsetY)
                    {
                        offsetY += height - height_fpsfix;
                        offsetYTB.Text = offsetY.ToString();
                    }
                    height = height_fpsfix;
                }
            }
            heightTB.Text = height.ToString();
            _setValues = false;
        }

        /// <summary>
        /// In logarithmic mode the slider runs on log10(value + _shutterOffset) in steps of 0.1,
        /// and the text box shows the raw value. For example, a value of 990 with an offset of 10
        /// puts the slider at 3. Linear mode snaps to whole units with a large step of 10. The
        /// tooltip always shows the raw limits.
        /// </summary>
        public void updateShutterSlider(int min, int max, int value)
        {
            _setValues = true;
            if (_logarithmicShutter)
            {
                this.shutterSLD.IsSnapToTickEnabled = false;
                this.shutterSLD.TickFrequency = 0.1;
                this.shutterSLD.SmallChange = 0.1;
                this.shutterSLD.LargeChange = 0.1;
                this.shutterSLD.Maximum = Math.Log(max + _shutterOffset, 10);
                this.shutterSLD.Minimum = Math.Log(min + _shutterOffset, 10);
                this.shutterSLD.Value = Math.Log(value + _shutterOffset, 10);
                shutterTB.Text = value.ToString();
                this.shutterSLD.ToolTip = "Min: " + min.ToString() + " Max: " + max.ToString();
            }
            else
            {
                this.shutterSLD.IsSnapToTickEnabled = true;
                this.shutterSLD.TickFrequency = 1;
                this.shutterSLD.SmallChange = 1;
                this.shutterSLD.LargeChange = 10;
                this.shutterSLD.Maximum = max;
                this.shutterSLD.Minimum = min;
                this.shutterSLD.Value = value;
                this.shutterSLD.ToolTip = "Min: " + min.ToString() + " Max: " + max.ToString();
            }
            _setValues = false;
        }

        public void updateFramerateSlider(int min, int max, int value)
        {
            _setValues = true;
            this.frmRateSLD.Maximum = max;
            this.frmRateSLD.Minimum = min;
            this.frmRateSLD.Value = value;
            // The text box is rewritten only when its number differs from the new value.
            if (value != Convert.ToInt32(frmRateTB.Text))
            {
                frmRateTB.Text = value.ToString();
            }
            _setValues = false;
        }

        /// <summary>
        /// With fps fix on, the maximum comes from getFramerateforMinResolution instead of the max
        /// argument. The value is assigned only when it changes.
        /// </summary>
        public void updateRoiFramerateSlider(int min, int max, int value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                _setValues = true;
                if (isFpsFix())
                    this.roifrmRateSLD.Maximum = getFramerateforMinResolution(128, 2);
                else
                    this.roifrmRateSLD.Maximum = max;
                this.roifrmRateSLD.Minimum = min;
                if (roifrmRateSLD.Value != value)
                    this.roifrmRateSLD.Value = value;
                _setValues = false;
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new updateRoiFramerateSliderDelegate(updateRoiFramerateSlider), min, max, value);
        }

        /// <summary>
        /// Returns the ROI frame rate slider value truncated to an int. Any exception, including
        /// one from the dispatcher call, yields 0.
        /// </summary>
        public int getCurrentRoiFramerateSliderValue()
        {
            try
            {
                if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
                {
                    return (int)roifrmRateSLD.Value;
                }
                else
                    return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new getCurrentRoiFramerateSliderValueDelegate(getCurrentRoiFramerateSliderValue));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        public void updateBlacklevelSlider(int min, int max, int value)
        {
            _setValues = true;
            blacklevelSLD.Maximum = max;
            blacklevelSLD.Minimum = min;
            blacklevelSLD.Value = value;
            _setValues = false;
        }

        public void updateDigitalGainSlider(double value)
        {
            _setValues = true;
            // Camera types CUBE6 and CUBE6L allow digital gain up to 4, all others up to 2, always
            // in steps of 0.5 starting at 1.
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                digitalSLD.Maximum = 4;
            else
                digitalSLD.Maximum = 2;

            // The value is assigned after the range, so it is held within the minimum and maximum
            // just set.
            digitalSLD.Minimum = 1;
            digitalSLD.TickFrequency = 0.5;
            digitalSLD.Value = value;
            _setValues = false;
        }




        #endregion

        #region SLD ValueChanged

        #region shutterSLD
        /// <summary>
        /// Moves the shutter by one raw unit per wheel notch, whatever the scale. Slider positions
        /// are converted back to raw units, stepped, clamped, and then converted again. For
        /// example, in log mode with offset 0, a slider at 2 is 100; a notch up gives 101, and the
        /// slider is set to log10(101).
        /// </summary>
        private void shutterSLD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Marking the event handled keeps the slider from applying its own wheel step on top
            // of this one.
            e.Handled = true;
            int current = 0;
            int max = 0;
            int min = 0;
            if (_logarithmicShutter)
            {
                current = (int)Math.Round(Math.Pow(10, shutterSLD.Value)) - _shutterOffset;
                min = (int)Math.Round(Math.Pow(10, shutterSLD.Minimum)) - _shutterOffset;
                max = (int)Math.Round(Math.Pow(10, shutterSLD.Maximum)) - _shutterOffset;
            }
            else
            {
                current = (int)shutterSLD.Value;
                min = (int)shutterSLD.Minimum;
                max = (int)shutterSLD.Maximum;
            }
            if (e.Delta < 0)
            {
                current -= 1;
                if (current < min)
                {
                    current = min;
                }
            }
            else
            {
                current += 1;
                if (current > max)
                {
                    current = max;
                }
            }
            if (_logarithmicShutter)
            {
                shutterSLD.Value = Math.Log(current + _shutterOffset, 10);
            }
            else
            {
                shutterSLD.Value = current;
            }
            shutterTB.Text = current.ToString();
        }


        /// <summary>
        /// Right and Left step by 1. Up and Down step by _lowLightAndRoiControlFramerate, and
        /// PageUp and PageDown by 100, all in raw shutter units. Every key is marked handled, so an
        /// unlisted key only rewrites the clamped current value and never reaches the slider's own
        /// key handling.
        /// </summary>
        private void shutterSLD_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
            int current = 0;
            int max = 0;
            int min = 0;
            if (_logarithmicShutter)
            {
                current = (int)Math.Round(Math.Pow(10, shutterSLD.Value)) - _shutterOffset;
                min = (int)Math.Round(Math.Pow(10, shutterSLD.Minimum)) - _shutterOffset;
                max = (int)Math.Round(Math.Pow(10, shutterSLD.Maximum)) - _shutterOffset;
            }
            else
            {
                current = (int)shutterSLD.Value;
                min = (int)shutterSLD.Minimum;
                max = (int)shutterSLD.Maximum;
            }

            if (e.Key == Key.Right)
                current++;
            else if (e.Key == Key.Left)
                current--;
            else if (e.Key == Key.Up)
                current += _lowLightAndRoiControlFramerate;
            else if (e.Key == Key.Down)
                current -= _lowLightAndRoiControlFramerate;
            else if (e.Key == Key.PageUp)
                current += 100;
            else if (e.Key == Key.PageDown)
                current -= 100;

            if (current < min)
                current = min;
            if (current > max)
                current = max;

            if (_logarithmicShutter)
            {
                shutterSLD.Value = Math.Log(current + _shutterOffset, 10);
            }
            else
            {
                shutterSLD.Value = current;
            }
            shutterTB.Text = current.ToString();
        }

        /// <summary>
        /// Keeps the text box in raw shutter units. In log mode the slider position is converted
        /// back and the offset is subtracted, rounded to a whole unit.
        /// </summary>
        private void shutterSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_logarithmicShutter)
            {
                shutterTB.Text = ((int)Math.Round(Math.Pow(10, shutterSLD.Value)) - _shutterOffset).ToString();
            }
            else
            {
                shutterTB.Text = shutterSLD.Value.ToString();
            }
        }
        #endregion

        #region recordOnPowerUpCB

        /// <summary>
        /// Shows the check box and sets its state when the feature is available. Otherwise it hides
        /// the box and leaves its checked state alone. Any exception, including one from the
        /// dispatcher call, is swallowed.
        /// </summary>
        public void updateRecordOnPowerUpState(bool available, bool state)
        {
            try
            {
                if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
                {
                    if (available)
                    {
                        recordOnPowerUpCB.Visibility = System.Windows.Visibility.Visible;
                        if (state)
                        {
                            recordOnPowerUpCB.IsChecked = true;
                        }
                        else
                        {
                            recordOnPowerUpCB.IsChecked = false;
                        }
                    }
                    else
                    {
                        recordOnPowerUpCB.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else
                    this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new updateRecordOnPowerUpStateDelegate(updateRecordOnPowerUpState), available, state);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region irigBCB
        /// <summary>
        /// Same show, set or hide logic as updateRecordOnPowerUpState, applied to the IRIG-B check
        /// box, and it also swallows any exception.
        /// </summary>
        public void updateIRIGBState(bool available, bool state)
        {
            try
            {
                if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
                {
                    if (available)
                    {
                        irigBCB.Visibility = System.Windows.Visibility.Visible;
                        if (state)
                        {
                            irigBCB.IsChecked = true;
                        }
                        else
                        {
                            irigBCB.IsChecked = false;
                        }
                    }
                    else
                    {
                        irigBCB.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else
                    this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new updateIRIGBStateDelegate(updateIRIGBState), available, state);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #endregion

        #region Misc


        /// <summary>
        /// Returns the shutter in raw units, reading the slider and undoing the log scale and
        /// offset when log mode is on.
        /// </summary>
        public int getCurrentShutter()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (_logarithmicShutter)
                {
                    return (int)Math.Round(Math.Pow(10, shutterSLD.Value)) - _shutterOffset;
                }
                else
                {
                    return (int)shutterSLD.Value;
                }
            }
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new getCurrentShutterDelegate(getCurrentShutter));
        }



        /// <summary>
        /// Steps the gain by 0.5 per wheel notch and clamps it to the slider range. This matches
        /// the 0.5 tick spacing set in updateDigitalGainSlider.
        /// </summary>
        public void digitalSLD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            double current = digitalSLD.Value;

            if (e.Delta < 0)
            {
                current -= 0.5;
                if (current < digitalSLD.Minimum)
                {
                    current = digitalSLD.Minimum;
                }
                digitalSLD.Value = current;
            }
            else
            {
                current += 0.5;
                if (current > digitalSLD.Maximum)
                {
                    current = digitalSLD.Maximum;
                }
                digitalSLD.Value = current;
            }

        }

        /// <summary>
        /// Steps the black level by 1 per wheel notch, clamped to the slider range.
        /// </summary>
        private void blacklevelSLD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            double current = blacklevelSLD.Value;

            if (e.Delta < 0)
            {
                current -= 1;
                if (current < blacklevelSLD.Minimum)
                {
                    current = blacklevelSLD.Minimum;
                }
                blacklevelSLD.Value = current;
            }
            else
            {
                current += 1;
                if (current > blacklevelSLD.Maximum)
                {
                    current = blacklevelSLD.Maximum;
                }
                blacklevelSLD.Value = current;
            }

        }

        /// <summary>
        /// Right and Left step by 1, Up and Down by 10, and PageUp and PageDown by 100, clamped to
        /// the range. Every key is marked handled.
        /// </summary>
        private void blacklevelSLD_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
            double current = blacklevelSLD.Value;

            if (e.Key == Key.Right)
                current++;
            else if (e.Key == Key.Left)
                current--;
            else if (e.Key == Key.Up)
                current += 10;
            else if (e.Key == Key.Down)
                current -= 10;
            else if (e.Key == Key.PageUp)
                current += 100;
            else if (e.Key == Key.PageDown)
                current -= 100;

            if (current < blacklevelSLD.Minimum)
            {
                current = blacklevelSLD.Minimum;
            }
            if (current > blacklevelSLD.Maximum)
            {
                current = blacklevelSLD.Maximum;
            }

            blacklevelSLD.Value = current;
        }

        /// <summary>
        /// Convert.ToInt32 rounds the slider value to the nearest integer, with halves going to the
        /// even neighbour. getCurrentBlacklevel truncates instead, so 127.6 is sent as 128 but read
        /// back as 127.
        /// </summary>
        public void setBlackLevelValue()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                int currentBlackLvl = Convert.ToInt32(blacklevelSLD.Value);
                expSetBlacklevel(currentBlackLvl, _pluginID);
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new setBlackLevelValueDelegate(setBlackLevelValue));
        }

        public int getCurrentBlacklevel()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                return (int)blacklevelSLD.Value;
            }
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new getCurrentBlacklevelDelegate(getCurrentBlacklevel));
        }

        /// <summary>
        /// The camera takes gain in hundredths, so a slider value of 1.5 is sent as 150. Any
        /// fraction below one hundredth is truncated.
        /// </summary>
        public void setDigitalGainValue(double currentValue)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                int currentGain = (int)(currentValue * 100);
                expSetGainRaw(currentGain, _pluginID);
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new setDigitalGainValueDelegate(setDigitalGainValue), currentValue);
        }

        /// <summary>
        /// Reads the raw gain from the camera, ignores the first two outputs and divides by 100, so
        /// 150 comes back as 1.5.
        /// </summary>
        public double getDigitalGainValue()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                double dummy1 = 0, dummy2 = 0;
                double currentGain = 0;
                expGetGainRaw(ref dummy1, ref dummy2, ref currentGain, _pluginID);
                return currentGain / 100;
            }
            else
                return (double)this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new getDigitalGainValueDelegate(getDigitalGainValue));
        }

        /// <summary>
        /// Reads the slider, not the camera, so the result can differ from getDigitalGainValue
        /// until setDigitalGainValue has run.
        /// </summary>
        public double getCurrentDigitalGain()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                return (double)digitalSLD.Value;
            }
            else
                return (double)this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new getCurrentDigitalGainDelegate(getCurrentDigitalGain));
        }

        /// <summary>
        /// Setting the gain to 0 is below the slider minimum of 1, so WPF coerces it to the
        /// minimum.
        /// </summary>
        private void defaultBtn_Click(object sender, RoutedEventArgs e)
        {
            blacklevelSLD.Value = 128;
            digitalSLD.Value = 0;
        }

        /// <summary>
        /// Same stepping as the black level keys, and End and Home jump to the maximum and minimum.
        /// Every key is marked handled.
        /// </summary>
        private void frmRateSLD_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
            double current = frmRateSLD.Value;

            if (e.Key == Key.Right)
                current++;
            else if (e.Key == Key.Left)
                current--;
            else if (e.Key == Key.Up)
                current += 10;
            else if (e.Key == Key.Down)
                current -= 10;
            else if (e.Key == Key.PageUp)
                current += 100;
            else if (e.Key == Key.PageDown)
                current -= 100;
            else if (e.Key == Key.End)
                current = frmRateSLD.Maximum;
            else if (e.Key == Key.Home)
                current = frmRateSLD.Minimum;

            if (current < frmRateSLD.Minimum)
            {
                current = frmRateSLD.Minimum;
            }
            if (current > frmRateSLD.Maximum)
            {
                current = frmRateSLD.Maximum;
            }

            frmRateSLD.Value = current;
        }

        /// <summary>
        /// Steps the frame rate by 1 per wheel notch, clamped to the slider range.
        /// </summary>
        public void frmRateSLD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            double current = frmRateSLD.Value;

            if (e.Delta < 0)
            {
                current -= 1;
                if (current < frmRateSLD.Minimum)
                {
                    current = frmRateSLD.Minimum;
                }
                frmRateSLD.Value = current;
            }
            else
            {
                current += 1;
                if (current > frmRateSLD.Maximum)
                {
                    current = frmRateSLD.Maximum;
                }
                frmRateSLD.Value = current;
            }

        }

        public int getCurrentFrameRate()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                return (int)frmRateSLD.Value;
            }
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new getCurrentFrameRateDelegate(getCurrentFrameRate));
        }

        /// <summary>
        /// The timer is stopped before it is started, so the call works the same whether the timer
        /// was running or not.
        /// </summary>
        private void startCheckStateWorker()
        {
            _checkStateTimer.Stop();
            _checkStateTimer.Start();
        }

        private void stopCheckStateWorker()
        {
            _checkStateTimer.Stop();
        }

        #endregion

        #endregion
    }
}
