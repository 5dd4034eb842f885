/*
 * Fetches recorded frames for playback, keeps the exposure and frame-rate controls in step with
 * the camera, lets the user edit the region of interest through text boxes, and manages the frame
 * trigger window. Frames are found by mapping a global frame number onto one of several recorded
 * sequences, switching the camera's stream sequence only when needed. ROI text box handlers parse
 * their text and hand a full rectangle to updateRoiControlPosition, and restore the stored
 * rectangle on any exception. The trigger window lives in the _trigger* fields; on CUBE6 and
 * CUBE6L they hold sensor coordinates that include the ROI offset, and on other cameras
 * coordinates relative to the image. Every window is clamped by checkFrameTriggerPosition before
 * it is written, and the geometry setters switch the trigger off.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


using PluginInterface;

namespace PeltaLor
{
    public partial class Control : System.Windows.Controls.UserControl,ICameraPlugin
    {
        /// <summary>
        /// Returns the native frame pointer for a global frame number, and fills in the sequence
        /// index, the timestamp in milliseconds and a text line of digital, analog and optional
        /// getIRIGBValue readings. With several sequences, _currentEndFrameInSequence holds each
        /// sequence's exclusive end frame. The frame is then read at its offset from the previous
        /// sequence's end.
        /// </summary>
        public IntPtr getRecordedFrame(Int64 frame, ref Int32 sequence, ref double timeStampInMS, ref string ioValues)
        {
            ioValues = "";
            sequence = 0;
            // Receive the four digital input states that checkIOs decodes from the usedBytes value
            // returned with the frame.
            Int32 d3 = 0, d2 = 0, d1 = 0, d0 = 0;
            Byte usedBytes = 0;
            Byte blitzBits = 0;
            // With one sequence or none, the frame number is used as it is and sequence stays 0.
            if (_currentNumberOfRecordSequences > 1)
            {
                Int32 count = 0;
                Int64 startFrame = 0;
                Int64 timeStampValue = 0;
                // Finds the first sequence whose end is beyond the frame. With ends {100, 250},
                // frame 120 fails index 0, passes index 1, so count = 1 and startFrame = 100. If
                // no end is beyond the frame, count ends equal to the sequence count and
                // startFrame stays 0.
                for (Int32 index = 0; index < _currentNumberOfRecordSequences; index++)
                {
                    if (frame < _currentEndFrameInSequence[index])
                    {
                        if (index > 0)
                            startFrame = _currentEndFrameInSequence[index - 1];
                        break;
                    }
                    count++;
                }
                sequence = count;
                // The camera's stream sequence is switched only when it differs from the cached
                // selection, so reading through one sequence needs no extra switching calls.
                if (_currentSelectedStreamSequence == count)
                {
                    IntPtr result = expGetFramePointer(frame - startFrame, ref timeStampValue, ref usedBytes, ref blitzBits, _pluginID);
                    // Converts the raw counter to milliseconds using TIMER_BASIS and a factor of
                    // 10^-3.
                    timeStampInMS = timeStampValue * TIMER_BASIS * Math.Pow(10, -3);
                    checkIOs(usedBytes, ref d3, ref d2, ref d1, ref d0);
                    // The analog reading is the linear map A * blitzBits + B, shown with the
                    // configured format string and unit.
                    double analog1 = _analogInputA * blitzBits + _analogInputB;
                    // The mini camera reports one digital line, labelled D1 but taken from d0.
                    // Otherwise D1..D4 list d3 down to d0.
                    if (_isMiniCamera)
                        ioValues = string.Format("IO: D1:{0:d}", d0);
                    else
                        ioValues = string.Format("IOs: D1:{0:d} D2:{1:d} D3:{2:d} D4:{3:d} A1:{4:" + _analogFormat + "} {5}", d3, d2, d1, d0, analog1, _analogInputUnit);
                    if( _isIRIGBEnabled)
                    {
                        ioValues += " " + getIRIGBValue(result);                        
                    }
                    return result;
                }
                else
                {
                    // The switch must happen before expGetFramePointer, because the frame offset
                    // is relative to the newly selected sequence.
                    expSetCurrentStreamSequence(count, _pluginID);
                    // Caching the selection lets the next call for the same sequence take the
                    // direct path above.
                    _currentSelectedStreamSequence = count;
                    IntPtr result = expGetFramePointer(frame - startFrame, ref timeStampValue, ref usedBytes, ref blitzBits, _pluginID);
                    checkIOs(usedBytes, ref d3, ref d2, ref d1, ref d0);
                    double analog2 = _analogInputA * blitzBits + _analogInputB;
                    if (_isMiniCamera)
                        ioValues = string.Format("IO: D1:{0:d}", d0);
                    else
                        ioValues = string.Format("IOs: D1:{0:d} D2:{1:d} D3:{2:d} D4:{3:d} A1:{4:" + _analogFormat + "} {5}", d3, d2, d1, d0, analog2, _analogInputUnit);
                    if (_isIRIGBEnabled)
                    {
                        ioValues = ioValues + " " + getIRIGBValue(result);
                    }
                    timeStampInMS = timeStampValue * TIMER_BASIS * Math.Pow(10, -3);
                    return result;
                }
            }
            else
            {
                Int64 timeStampValue = 0;
                IntPtr result = expGetFramePointer(frame, ref timeStampValue, ref usedBytes, ref blitzBits, _pluginID);
                checkIOs(usedBytes, ref d3, ref d2, ref d1, ref d0);
                double analog = this._analogInputA * blitzBits + this._analogInputB;
                if (_isMiniCamera)
                    ioValues = string.Format("IO: D1:{0:d}", d0);
                else
                    ioValues = string.Format("IOs: D1:{0:d} D2:{1:d} D3:{2:d} D4:{3:d} A1:{4:" + this._analogFormat + "} {5}", d3, d2, d1, d0, analog, this._analogInputUnit);
                if (_isIRIGBEnabled)
                {
                    ioValues = ioValues + " " + getIRIGBValue(result);
                }
                timeStampInMS = timeStampValue * TIMER_BASIS * Math.Pow(10, -3);
                return result;                    
            }
        }
        /// <summary>
        /// Reads exposure limits from the camera and pushes them to the shutter slider, optionally
        /// setting exposure to its maximum first. Calls from other threads are re-run synchronously
        /// on the UI thread through Dispatcher.Invoke.
        /// </summary>
        public void updateShutterTime( bool maximum  )
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                Int32 min = 0;
                Int32 max = 0;
                Int32 val = 0;

                // Outside ROI control mode the camera's own min, max and current values are used
                // unchanged.
                if (!_roiControlModeActive)
                {
                    expGetExposureTime(ref min, ref max, ref val, _pluginID);
                }
                else
                {
                    expGetExposureTime(ref min, ref max, ref val, _pluginID);
                    if (!isLowLightActive())
                    {
                        // In ROI mode exposure must fit inside one frame period, in millionths of
                        // a second less 2. At 1000 fps the period gives 1000 - 2 = 998. The result
                        // is clamped to at least 2 and at most the camera maximum.
                        Int32 roimax = (Int32)(1.0 / _currentRoiFrameRate * Math.Pow(10, 6) - 2);
                        if (roimax < 2)
                            roimax = 2;
                        else if (roimax > max)
                            roimax = max;
                        max = roimax;
                    }
                    // In ROI mode the slider minimum is always 2, whatever the camera reported.
                    min = 2;
                }                

                // Only when the maximum is requested is anything written to the camera. Otherwise
                // the current camera value is just mirrored.
                if (maximum)
                {
                    val = max;                    
                    expSetExposureTime(val, _pluginID);
                }
                _currentShuttertime = val;
                updateShutterSlider(min, max, val);
            }
            else
            {
                // Invoke blocks until the UI thread has run the call, so the cached shutter time
                // is set when this returns.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateShutterTimeDelegate(updateShutterTime), maximum);
            }
        }
        /// <summary>
        /// Shows "--" in the frame-rate box, switching to the UI thread if needed.
        /// </summary>
        public void invalidateFramerate()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                this.frmRateTB.Text = "--";
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new invalidateFramerateDelegate(invalidateFramerate));
            }
        }
        /// <summary>
        /// Writes a frame rate into the text box, switching to the UI thread if needed.
        /// </summary>
        public void setFramerateToTextBox(int value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                this.frmRateTB.Text = value.ToString();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setFramerateToTextBoxDelegate(setFramerateToTextBox), value);
            }
        }
        /// <summary>
        /// Reads frame-rate limits and the current rate from the camera, caches the rate and
        /// refreshes the labels and slider that depend on it.
        /// </summary>
        public void updateFramerate()
        {
            Int32 min = 0;
            Int32 max = 0;
            Int32 val = 0;

            expGetFrameRate(ref min, ref max, ref val, _pluginID);
            _currentFrameRate = val;
            updateRecordingTimeLabel(_maxRecordFrames, _currentFrameRate);
            updateFramerateSlider(min,max,val);
            // Pre-trigger frames are the trigger position plus one. Post-trigger frames are what
            // remains of _maxTrailerCounter after that position.
            updatePreAndPostTimeLabel(_currentTriggerPosition + 1, _maxTrailerCounter - _currentTriggerPosition);
        }
        /// <summary>
        /// when pressing the Return Key in the TextBox
        /// </summary>
        private void maxFpsTB_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return applies the value. Other keys fall through with no effect.
            if (e.Key == Key.Return)
            {
                try
                {
                    int tmpMaxFps = Convert.ToInt32(maxFpsTB.Text);
                    Int32 tOffsetX = new Int32();
                    Int32 tOffsetY = new Int32();
                    Int32 tWidth = new Int32();
                    Int32 tHeight = new Int32();
                    // getMaxROI turns the requested frame rate into an ROI rectangle, which is
                    // then applied as a whole.
                    getMaxROI(tmpMaxFps, ref tOffsetX, ref tOffsetY, ref tWidth, ref tHeight);
                    updateRoiControlPosition(tOffsetX, tOffsetY, tWidth, tHeight);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    // On failure the box is reset to the frame rate of the current ROI. In
                    // decimation mode both dimensions are halved first, so a 640×480 ROI is rated
                    // as 320×240.
                    if (_decimationModeActive)
                        maxFpsTB.Text = getMaxFramerate(_roiCtrlWndSettings.roiControlWidth / 2, _roiCtrlWndSettings.roiControlHeight / 2).ToString();
                    else
                        maxFpsTB.Text = getMaxFramerate(_roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight).ToString();
                    return;
                }
            }
        }
        /// <summary>
        /// when pressing the Return Key in the TextBox
        /// </summary>
        public void offsetXTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    int tmpOffset = Convert.ToInt32(this.offsetXTB.Text);
                    // Only the X offset comes from the text box. The other three values are the
                    // stored ROI settings.
                    updateRoiControlPosition(tmpOffset, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    // Any parse or apply exception puts all four boxes back to the stored ROI,
                    // dropping the invalid entry.
                    updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
                }
            }
        }
        /// <summary>
        /// /// when pressing the Return Key in the TextBox
        /// </summary>
        public void offsetYTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    // Only the Y offset comes from the text box. The other three values are the
                    // stored ROI settings.
                    int tmpOffset = Convert.ToInt32(this.offsetYTB.Text);
                    updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, tmpOffset, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
                }
            }
        }
        /// <summary>
        /// /// when pressing the Return Key in the TextBox
        /// </summary>
        public void widthTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    // Only the width comes from the text box. The other three values are the
                    // stored ROI settings.
                    int tmpWidth = Convert.ToInt32(this.widthTB.Text);
                    updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, tmpWidth, _roiCtrlWndSettings.roiControlHeight);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
                }
            }

        }
        /// <summary>
        ///when pressing the Return Key in the TextBox
        /// </summary>
        public void heightTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    int tmpHeight = Convert.ToInt32(this.heightTB.Text);
                    int tmpMaxRoiFps = Convert.ToInt32(this.roifrmRateTB.Text);
                    getMaxFramerate(Convert.ToInt32(this.widthTB.Text), tmpHeight);
                    // The limit is computed from the ROI frame-rate box and the width box, both
                    // parsed again here. A non-numeric entry in either one throws, and the catch
                    // below restores the stored values.
                    int tmpMax = (int)GetMaxResY((uint)tmpMaxRoiFps, (uint)Convert.ToInt32(this.widthTB.Text), (uint)tmpHeight);
                    // The height is capped only while isFpsFix() is true. Otherwise a taller ROI
                    // is passed on unchanged.
                    if (((tmpHeight > tmpMax) && this.isFpsFix()))
                    {
                        tmpHeight = tmpMax;
                        if (Convert.ToInt32(this.heightTB.Text) != tmpHeight)
                        {
                            this.heightTB.Text = tmpHeight.ToString();
                        }
                        tmpMaxRoiFps = (int)getMaxFramerate((uint)Convert.ToInt32(this.widthTB.Text), (uint)tmpHeight);
                    }
                    // The apply call uses the stored width, not the width typed in the box.
                    updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, tmpHeight);
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
                }
            }
        }
        /// <summary>
        /// Applies the X offset when the box loses focus, in the same way as the Return handler.
        /// </summary>
        private void offsetXTB_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int tmpOffset = Convert.ToInt32(this.offsetXTB.Text);
                updateRoiControlPosition(tmpOffset, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
        }
        /// <summary>
        /// Applies the Y offset when the box loses focus, in the same way as the Return handler.
        /// </summary>
        private void offsetYTB_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int tmpOffset = Convert.ToInt32(this.offsetYTB.Text);
                updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, tmpOffset, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
            catch (Exception )
            {
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), 
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
        }
        /// <summary>
        /// Applies the width when the box loses focus, in the same way as the Return handler.
        /// </summary>
        private void widthTB_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int tmpWidth = Convert.ToInt32(this.widthTB.Text);
                updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, tmpWidth, _roiCtrlWndSettings.roiControlHeight);
            }
            catch (Exception )
            {
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
        }
        /// <summary>
        /// Applies the height on focus loss. Unlike the Return handler, this path does not cap the
        /// height for a fixed frame rate.
        /// </summary>
        private void heightTB_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int tmpHeight = Convert.ToInt32(this.heightTB.Text);
                updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, tmpHeight);
            }
            catch (Exception )
            {
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"),
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
        }
        /// <summary>
        /// Applies a target frame rate on focus loss through getMaxROI. On failure it restores the
        /// four ROI boxes, whereas the Return handler recomputes the frame-rate box itself.
        /// </summary>
        private void maxFpsTB_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int tmpMaxRoiFps = Convert.ToInt32(this.maxFpsTB.Text);
                Int32 tOffsetX = new Int32();
                Int32 tOffsetY = new Int32();
                Int32 tWidth = new Int32();
                Int32 tHeight = new Int32();
                getMaxROI(tmpMaxRoiFps, ref tOffsetX, ref tOffsetY, ref tWidth, ref tHeight);
                updateRoiControlPosition(tOffsetX, tOffsetY, tWidth, tHeight);
            }
            catch (Exception )
            {
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), 
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
        }
        /// <summary>
        /// Writes the X offset to the camera. Because value is passed by ref, the stored field and
        /// the caller both get whatever the camera call leaves in it. Returns 0 on success or -1 on
        /// failure. Success disables an active frame trigger, since its window was placed for the
        /// old geometry.
        /// </summary>
        public int setOffsetX( ref int value)
        {
            int result = expSetOffsetX(ref value, _pluginID);
            if (result == 0)
            {
                _offsetX = value;
                disableFrameTrigger();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Same pattern as setOffsetX for the Y offset: store on success, turn the frame trigger
        /// off, and return 0 or -1.
        /// </summary>
        public int setOffsetY(ref int value)
        {
            int result = expSetOffsetY(ref value, _pluginID);
            if (result == 0)
            {
                _offsetY = value;
                disableFrameTrigger();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Same pattern for the image width. The stored width also limits later trigger windows
        /// through checkFrameTriggerPosition.
        /// </summary>
        public int setWidth(ref int value)
        {
            int result = expSetWidth(ref value, _pluginID);
            if (result == 0)
            {
                _imageWidth = value;
                disableFrameTrigger();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Same pattern for the image height, which limits the trigger window's height and top.
        /// </summary>
        public int setHeight(ref int value)
        {
            int result = expSetHeight(ref value, _pluginID);
            if (result == 0)
            {
                _imageHeight = value;
                disableFrameTrigger();
                return 0;
            }
            return -1;
        }
        /// <summary>
        /// Turns the frame trigger on or off from the checkbox. On enabling, the stored window is
        /// clamped to the current image, written, and listeners are notified through
        /// frameTriggerActivatedHandler with the 20480 area limit.
        /// </summary>
        public void frameTriggerCB_Click(object sender, RoutedEventArgs e)
        {
            if (frameTriggerCB.IsChecked == true)
            {
                frameTriggerSP.Visibility = Visibility.Visible;
                int result = expEnableFrameTrigger(true, _pluginID);
                // If enabling fails, the method returns early, leaving _frameTriggerActivated
                // unchanged and no notification sent.
                if (result != 0)
                {
                    MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + "  ImageBLITZ -1", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    // On CUBE6 and CUBE6L the stored window includes the ROI offset. It is moved
                    // into image coordinates for clamping, then moved back before writing.
                    if( _cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                    {
                        _triggerTop -= _offsetY;
                        _triggerLeft -= _offsetX;
                        checkFrameTriggerPosition(ref _triggerTop, ref _triggerLeft, ref _triggerWidth, ref _triggerHeight, _imageWidth, _imageHeight);
                        _triggerTop += _offsetY;
                        _triggerLeft += _offsetX;
                    }
                    else
                    {
                        checkFrameTriggerPosition(ref _triggerTop, ref _triggerLeft, ref _triggerWidth, ref _triggerHeight, _imageWidth, _imageHeight);
                    }
                    // A minimal 16×1 window at the origin is written first, the same order
                    // setFrameTriggerPosition uses, before the real window.
                    expSetFrameTrigger(0, 0, 16, 1, _changeVal, _grayVal, _pluginID);
                    result = expSetFrameTrigger(_triggerTop, _triggerLeft, _triggerWidth, _triggerHeight, _changeVal, _grayVal, _pluginID);
                    // If the real window is rejected, the panel and checkbox are reset so the UI
                    // does not show an active trigger.
                    if (result != 0)
                    {
                        MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + "  ImageBLITZ -2", MessageBoxButton.OK, MessageBoxImage.Hand);
                        frameTriggerSP.Visibility = Visibility.Hidden;
                        frameTriggerCB.IsChecked = false;
                        return;
                    }

                    _frameTriggerActivated = true;
                    ImageBLITZArgs e2 = new ImageBLITZArgs(_frameTriggerActivated, 20480);
                    frameTriggerActivatedHandler(this, e2);
                }
            }
            else
            {
                frameTriggerSP.Visibility = Visibility.Hidden;
                // If disabling fails, the flag stays true and no notification is sent, so UI and
                // camera may still agree that the trigger is on.
                Int32 result = expEnableFrameTrigger(false, _pluginID);
                if (result != 0)
                {
                    MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_DISABLE_THE_SELECTED_FEATURE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + "  ImageBLITZ -3", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    _frameTriggerActivated = false;
                    ImageBLITZArgs e2 = new ImageBLITZArgs(_frameTriggerActivated, 20480);
                    frameTriggerActivatedHandler(this, e2);
                }

            }
        }
        /// <summary>
        /// Restores the checkbox, panel, window and threshold sliders from the camera's current
        /// frame trigger settings. It rewrites the window only when clamping against the current
        /// image size changed it.
        /// </summary>
        public void initFrameTrigger(bool value)
        {
            if (value)
            {
                frameTriggerCB.IsChecked = true;
                frameTriggerSP.Visibility = Visibility.Visible;
                _frameTriggerActivated = true;
                // Fills all six trigger fields from the camera, overwriting any values held
                // before.
                expGetFrameTrigger(ref _triggerTop, ref _triggerLeft, ref _triggerWidth, ref _triggerHeight, ref _changeVal, ref _grayVal, _pluginID);
                if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                {

                    _triggerTop -= _offsetY;
                    _triggerLeft -= _offsetX;
                    // checkFrameTriggerPosition returns false when it had to adjust the window.
                    // Only then is the adjusted window sent back, after the offsets are restored.
                    if (!checkFrameTriggerPosition(ref _triggerTop, ref _triggerLeft, ref _triggerWidth, ref _triggerHeight, this._imageWidth, this._imageHeight))
                    {
                        _triggerTop += _offsetY;
                        _triggerLeft += _offsetX;
                        expSetFrameTrigger(_triggerTop, _triggerLeft, _triggerWidth, _triggerHeight, _changeVal, _grayVal, _pluginID);
                    }
                    else
                    {
                        _triggerTop += _offsetY;
                        _triggerLeft += _offsetX;
                    }
                }
                else
                {
                    if (!checkFrameTriggerPosition(ref _triggerTop, ref _triggerLeft, ref _triggerWidth, ref _triggerHeight, this._imageWidth, this._imageHeight))
                    {
                        expSetFrameTrigger(_triggerTop, _triggerLeft, _triggerWidth, _triggerHeight, _changeVal, _grayVal, _pluginID);
                    }
                }
                // _setValues blocks the slider ValueChanged handlers, so setting the sliders here
                // does not send expUpdateTriggerValues back to the camera.
                _setValues = true;
                triggerChangeValSLD.Value = _changeVal;
                triggerGrayValSLD.Value = _grayVal;
                _setValues = false;
            }
            else
            {
                // Unlike disableFrameTrigger, this path sends no notification to listeners.
                expEnableFrameTrigger(false, _pluginID);
                frameTriggerCB.IsChecked = false;
                frameTriggerSP.Visibility = Visibility.Hidden;

                _frameTriggerActivated = false;
            }
        }
        /// <summary>
        /// resets the frame trigger
        /// </summary>
        public void resetFrameTrigger()
        {
            int width = 100;
            int height = 100;
            if (this._imageHeight < 100)
                height = this._imageHeight;
            // A narrow image gets a width rounded down to a multiple of 16. A 90-pixel width gives
            // 90 / 16 * 16 = 80.
            if (this._imageWidth < 100)
                width = this._imageWidth / 16 * 16;
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
            {
                // On CUBE6 and CUBE6L the image origin is the ROI offset in sensor coordinates.
                _triggerTop = _offsetY;
                _triggerLeft = _offsetX;
                _triggerWidth = width;
                _triggerHeight = height;
            }
            else
            {
                _triggerTop = 0;
                _triggerLeft = 0;
                _triggerWidth = width;
                _triggerHeight = height;
            }
            _changeVal = 1;
            _grayVal = 1;
            expSetFrameTrigger(_triggerTop, _triggerLeft, width, height, _changeVal, _grayVal, _pluginID);
        }
        /// <summary>
        /// false turns off a running trigger and greys out the checkbox. true only re-enables the
        /// checkbox and does not start the trigger.
        /// </summary>
        public void enableFrameTrigger( bool value )
        {
            if (value == false)
            {
                disableFrameTrigger();
            }
            frameTriggerCB.IsEnabled = value;
        }
        /// <summary>
        /// Does nothing when the trigger is off. If the camera refuses to disable it, the flag and
        /// UI stay as they were, so a later call tries again.
        /// </summary>
        public void disableFrameTrigger()
        {
            if (_frameTriggerActivated)
            {
                Int32 result = expEnableFrameTrigger(false, _pluginID);
                if (result != 0)
                {
                    MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_DISABLE_THE_SELECTED_FEATURE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + " ImageBLITZ -7", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                ImageBLITZArgs e2 = new ImageBLITZArgs(false, 20480);
                frameTriggerActivatedHandler(this, e2);
                frameTriggerCB.IsChecked = false;
                frameTriggerSP.Visibility = Visibility.Hidden;
                _frameTriggerActivated = false;
            }
        }
        /// <summary>
        /// maxSize is always 20480, the same pixel-area limit that checkFrameTriggerPosition
        /// enforces.
        /// </summary>
        public bool isFrameTriggerActivated(ref Int32 maxSize)
        {
            maxSize = 20480;
            return _frameTriggerActivated;
        }
        /// <summary>
        /// Sends the new change threshold with the current gray threshold, unless initFrameTrigger
        /// is setting the slider.
        /// </summary>
        public void triggerChangeValSLD_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            if (!_setValues)
            {
                _changeVal = (Int32)e.NewValue;
                expUpdateTriggerValues(_changeVal, _grayVal, _pluginID);
            }
        }
        /// <summary>
        /// Sends the new gray threshold with the current change threshold, unless initFrameTrigger
        /// is setting the slider.
        /// </summary>
        public void triggerGrayValSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_setValues)
            {
                _grayVal = (Int32)e.NewValue;
                expUpdateTriggerValues(_changeVal, _grayVal, _pluginID);
            }
        }
        /// <summary>
        /// Only rewrites the window while the trigger is active, so an inactive trigger is never
        /// turned on from here.
        /// </summary>
        public void updateTriggerBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_frameTriggerActivated)
            {
                updateImageBlitz();
            }
        }
        /// <summary>
        /// Writes the stored window and thresholds, then turns the trigger off and on again. Each
        /// step stops at the first failure and reports its own error code from -4 to -6.
        /// </summary>
        public void updateImageBlitz()
        {
            Int32 result = expSetFrameTrigger(_triggerTop, _triggerLeft, _triggerWidth, _triggerHeight, _changeVal, _grayVal, _pluginID);
            if (result != 0)
            {
                MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"),
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + " ImageBLITZ -4", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                result = expEnableFrameTrigger(false, _pluginID);
                if (result != 0)
                {
                    MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"),
                        (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + " ImageBLITZ -5", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    result = expEnableFrameTrigger(true, _pluginID);
                    if (result != 0)
                    {
                        MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"),
                            (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + " ImageBLITZ -6", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }
        /// <summary>
        /// Clamps a trigger window to an image of the given size, changing the ref values in place.
        /// It returns true only if nothing had to change.
        /// </summary>
        public bool checkFrameTriggerPosition(ref Int32 top, ref Int32 left, ref Int32 width, ref Int32 height, Int32 imageWidth, Int32 imageHeight)
        {
            int retOldTop = top;
            int retOldLeft = left;
            int retOldWidth = width;
            int retOldHeight = height;

            //start with left and top
            if (left < 0)
                left = 0;
            if (top < 0)
                top = 0;
            // Width is kept between 16 and the image width, then rounded down to a multiple of 16.
            // A width of 300 becomes 288.
            if (width < 16)
                width = 16;
            if (width > imageWidth)
                width = imageWidth;

            int temp = width / 16;
            width = temp * 16;
            if (height < 1)
                height = 1;
            if (height > imageHeight)
                height = imageHeight;
            // Height shrinks one row at a time until the area is at most 20480 pixels. With width
            // 288, a height of 100 becomes 71, since 288 * 71 = 20448 and 288 * 72 = 20736.
            if (width * height > 20480)
            {
                while (width * height > 20480)
                {
                    height = height - 1;
                }
            }

            // The window is shifted left to fit inside the image, then left is rounded down to a
            // multiple of 16. On a 640-wide image, left 400 with width 288 becomes 352.
            if (left + width > imageWidth)
                left = imageWidth - width;
            temp = left / 16;
            left = temp * 16;
            if (top + height > imageHeight)
                top = imageHeight - height;

            // This final clamp guards against negative results from the shifts above.
            if (left < 0)
                left = 0;
            if (top < 0)
                top = 0;
            if (retOldWidth == width && retOldHeight == height &&
                retOldLeft == left && retOldTop == top)
                return true;
            return false;


        }
        /// <summary>
        /// Sets the trigger window from image-relative coordinates. The ref arguments come back
        /// clamped, and the window is applied by writing it and then cycling the trigger off and
        /// on.
        /// </summary>
        public void setFrameTriggerPosition(ref Int32 top, ref Int32 left, ref Int32 width, ref Int32 height)
        {
            // The minimal 16×1 window at the origin is written before clamping and before the real
            // window, as in frameTriggerCB_Click.
            expSetFrameTrigger(0, 0, 16, 1, _changeVal, _grayVal, _pluginID);

            checkFrameTriggerPosition(ref top, ref left, ref width, ref height, this._imageWidth, this._imageHeight);
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
            {
                // CUBE6 and CUBE6L store the window in sensor coordinates, so the ROI offset is
                // added here and removed again in getFrameTriggerPosition.
                _triggerTop = top + _offsetY;
                _triggerLeft = left + _offsetX;
                _triggerWidth = width;
                _triggerHeight = height;
            }
            else
            {
                _triggerTop = top;
                _triggerLeft = left;
                _triggerWidth = width;
                _triggerHeight = height;
            }
            Int32 result = expSetFrameTrigger(_triggerTop, _triggerLeft, _triggerWidth, _triggerHeight, _changeVal, _grayVal, _pluginID);
            if (result != 0)
            {
                MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_IMAGEBLITZ_POSITION"),
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + " -1", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // A failure at any step reports its own code from -1 to -3 and stops the remaining
            // steps.
            result = expEnableFrameTrigger(false, _pluginID);
            if (result != 0)
            {
                MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_IMAGEBLITZ_POSITION"),
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + " -2", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            result = expEnableFrameTrigger(true, _pluginID);
            if (result != 0)
            {
                MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_IMAGEBLITZ_POSITION"),
                    (string)System.Windows.Application.Current.FindResource("Dict_MsgBoxError") + " -3", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Returns the stored window in image-relative coordinates, removing the ROI offset on
        /// CUBE6 and CUBE6L. This undoes what setFrameTriggerPosition adds.
        /// </summary>
        public void getFrameTriggerPosition(ref Int32 top, ref Int32 left, ref Int32 width, ref Int32 height)
        {
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
            {
                top = _triggerTop - _offsetY;
                left = _triggerLeft - _offsetX;
                width = _triggerWidth;
                height = _triggerHeight;

            }
            else
            {
                top = _triggerTop;
                left = _triggerLeft;
                width = _triggerWidth;
                height = _triggerHeight;
            }
        }
        /// <summary>
        /// handle the mouse wheel on the slider
        /// </summary>
        public void triggerChangeValSLD_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double tmpSliderVal = triggerChangeValSLD.Value;
            // Each wheel event moves the value by exactly one step, whatever the size of Delta. A
            // zero Delta counts as an upward step.
            if (e.Delta < 0)
            {
                tmpSliderVal--;
                if (tmpSliderVal < triggerChangeValSLD.Minimum)
                    tmpSliderVal = triggerChangeValSLD.Minimum;
                // Setting Value fires triggerChangeValSLD_ValueChanged, which sends the new
                // threshold to the camera unless _setValues is set.
                triggerChangeValSLD.Value = tmpSliderVal;
            }
            else
            {
                tmpSliderVal++;
                if (tmpSliderVal > triggerChangeValSLD.Maximum)
                    tmpSliderVal = triggerChangeValSLD.Maximum;
                triggerChangeValSLD.Value = tmpSliderVal;
            }
        }
    }
}
