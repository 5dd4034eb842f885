/*
 * Runs a camera's live mode and the editor for its region of interest, and keeps the control's
 * panels usable from any thread. Public setters check whether they are on the dispatcher thread
 * and otherwise re-post themselves through the Dispatcher. getLiveImage fetches one frame and
 * builds a status line from the IO byte, an analog reading and, optionally, BCD digits read from
 * the frame. The region editor keeps its working state in _roiCtrlWndSettings.
 * roiControlButton_Click opens it and saves the previous region; drags, resizes and buttons all
 * pass through updateRoiControlPosition or setRoiControlPosition; setRoiBtn_Click applies the
 * region, while revertRoiBtn_Click or stopLiveMode restores the saved one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Threading;
using System.Windows.Threading;
using PluginInterface;

namespace PeltaLor
{
    /// <summary>
    /// Interaction logic for Control.xaml
    /// </summary>
    public partial class Control : UserControl, ICameraPlugin
    {
        /// <summary>
        /// Moves the slider one step per wheel event, whatever the size of Delta, and clamps it to
        /// the slider's range. A Delta of zero counts as an upward step. At Maximum 255 and Value
        /// 255, an upward turn leaves it at 255.
        /// </summary>
        public void triggerGrayValSLD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            double val = triggerGrayValSLD.Value;
            if (e.Delta < 0)
            {
                val--;
                if (val < triggerGrayValSLD.Minimum)
                {
                    val = triggerGrayValSLD.Minimum;
                }
                triggerGrayValSLD.Value = val;
            }
            else
            {
                val++;
                if (val > triggerGrayValSLD.Maximum)
                {
                    val = triggerGrayValSLD.Maximum;
                }
                triggerGrayValSLD.Value = val;
            }
            
        }

        /// <summary>
        /// Both helpers marshal to the dispatcher thread themselves, so this can be called from a
        /// worker thread.
        /// </summary>
        public void enableFrameRate(bool value)
        {
            enableFrameRateSlider(value);
            enableFrameRateTextBox(value);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a call from another thread returns only after the
        /// slider has changed.
        /// </summary>
        public void enableFrameRateSlider(bool value)
        {
            if (frmRateSLD.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                //enable/disable threadsafe
                frmRateSLD.IsEnabled = value;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableFrameRateSliderDelegate(enableFrameRateSlider), value);
            }
        }

        public void enableFrameRateTextBox(bool value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                //enable/disable threadsafe
                frmRateTB.IsEnabled = value;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableFrameRateTextBoxDelegate(enableFrameRateTextBox), value);
            }
        }

        /// <summary>
        /// Enables or disables the four camera-settings panels together, including the
        /// region-editor panel.
        /// </summary>
        public void enableCameraSettings(bool value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                //enable/disable threadsafe
                mainCamSettingsSP.IsEnabled = value;
                advancedCameSettingsSP.IsEnabled= value;
                ioCamSettingsSP.IsEnabled = value;
                roiControlSP.IsEnabled = value;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableCameraSettingsDelegate(enableCameraSettings), value);
            }
        }

        public void enableRecordSettings(bool value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                //enable/disable threadsafe
                recordingSP.IsEnabled = value;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableRecordSettingsDelegate(enableRecordSettings), value);
            }

        }

        /// <summary>
        /// Maps bits 4 to 7 of data onto d1 to d4 as 0 or 1; the low nibble is ignored. For data
        /// 0xA0 (bits 5 and 7 set), d1=0, d2=1, d3=0 and d4=1.
        /// </summary>
        public void checkIOs(byte data, ref int d1, ref int d2, ref int d3, ref int d4)
        {
            d1 = data & 16;
            if (d1 == 16)
            {
                d1 = 1;
            }
            else
            {
                d1 = 0;
            }

            d2 = data & 32;
            if (d2 == 32)
            {
                d2 = 1;
            }
            else
            {
                d2 = 0;
            }

            d3 = data & 64;
            if (d3 == 64)
            {
                d3 = 1;
            }
            else
            {
                d3 = 0;
            }

            d4 = data & 128;
            if (d4 == 128)
            {
                d4 = 1;
            }
            else
            {
                d4 = 0;
            }
        }

        /// <summary>
        /// Turns one packed BCD byte into two decimal characters, high nibble first. A nibble above
        /// 9 is clamped to 9, so 0x47 gives "47" and 0x4A gives "49".
        /// </summary>
        private string strBCD2ASCII2(byte value)
        {
            int digit1 = (value >> 4) & 0xF;
            int digit2 = (value) & 0xF;
            if (digit1 > 9)
                digit1 = 9;
            if (digit2 > 9)
                digit2 = 9;
            string strReturn = String.Format("{0:d}", digit1) + String.Format("{0:d}", digit2);
            return strReturn;
        }

        /// <summary>
        /// Formats bytes 25 to 31 of the frame buffer as BCD digit pairs in the shape "DDDD
        /// HH:MM:SS.FFFF". The first pair comes from the high nibble of byte 27 only, so its first
        /// character is always "0". The caller must make sure the buffer holds at least 32 bytes. A
        /// null pointer gives an empty string.
        /// </summary>
        private unsafe string getIRIGBValue(IntPtr data)
        {
            if (data != IntPtr.Zero)
            {
                return strBCD2ASCII2((byte)((*((byte*)data.ToPointer() + 27)) >> 4)) + strBCD2ASCII2(*((byte*)data.ToPointer() + 28))
                    + " " + strBCD2ASCII2(*((byte*)data.ToPointer() + 29))
                    + ":" + strBCD2ASCII2(*((byte*)data.ToPointer() + 30))
                    + ":" + strBCD2ASCII2(*((byte*)data.ToPointer() + 31))
                    + "." + strBCD2ASCII2(*((byte*)data.ToPointer() + 25)) + strBCD2ASCII2(*((byte*)data.ToPointer() + 26));
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns 0 and switches _currentMode to Live only when expStartLiveMode reports 0. Any
        /// other result returns -1 and leaves the mode and the UI unchanged.
        /// </summary>
        public int startLiveMode()
        {

            if (expStartLiveMode(_pluginID) == 0)
            {
                _currentMode = ProgramModes.Live;

                updateUIState();
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero and leaves every ref argument untouched unless the device is
        /// connected, still reachable and in Live mode. Otherwise it returns the native frame
        /// pointer and fills ioSettings from the IO byte and ADC byte that the same native call
        /// returned.
        /// </summary>
        public IntPtr getLiveImage(ref int functionResult, ref int triggerResult, ref string ioSettings)
        {
            if (!_connected || _connectionToDeviceLost || _currentMode != ProgramModes.Live)
            {
                return IntPtr.Zero;
            }

            ioSettings = String.Empty;
            byte data = 0;
            byte adcValue = 0;
            IntPtr pData = expGetSingleImage(ref functionResult, ref triggerResult, ref data, ref adcValue, _pluginID);
            // Linear scaling of the raw ADC byte. For example, _analogInputA 0.5, _analogInputB 1
            // and adcValue 20 give 11.
            double value = ((_analogInputA * adcValue) + _analogInputB);
            int data1 = 0, data2 = 0, data3 = 0, data4 = 0;
            checkIOs(data, ref data1, ref data2, ref data3, ref data4);

            // The mini camera reports a single line, and that line comes from bit 7 (data4), even
            // though it is labelled D1.
            if (_isMiniCamera)
            {
                ioSettings = String.Format("IO: D1:{0:d}", data4);
            }
            else
            {
                // _analogFormat is inserted into the format item itself, so it must be a valid
                // numeric format string such as "F2". Otherwise String.Format throws.
                ioSettings = String.Format("IOs: D1:{0:d} D2:{1:d} D3:{2:d} D4:{3:d} A1:{4:"
                    + _analogFormat + "} {5}", data1, data2, data3, data4, value, _analogInputUnit);
            }

            if (_isIRIGBEnabled)
            {

                ioSettings = ioSettings + " " + getIRIGBValue(pData);
            }

            return pData;
        }

        /// <summary>
        /// Must touch UI elements, so off-thread calls are run synchronously on the dispatcher
        /// thread, and the unboxed int result is passed back. The mode becomes Stop even if the
        /// native stop fails, and the return value then is -1.
        /// </summary>
        public int stopLiveMode()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                int returnValue = expStopLiveMode(_pluginID);
                _currentMode = ProgramModes.Stop;
                // If the region editor is still open, it is closed and the region saved when it
                // opened is sent back through a ROIArgs whose first argument is -1.
                if (_roiControlModeActive)
                {
                    _roiControlModeActive = false;
                    setCameraControlOnTopAnim();
                   
                    ROIArgs e = new ROIArgs(-1, _roiCtrlWndSettings.offsetXPrev, _roiCtrlWndSettings.offsetYPrev, _roiCtrlWndSettings.imageWidthPrev, _roiCtrlWndSettings.imageHeightPrev, 0, 0, false);
                    roiControlActivationStateHandler(this, e);

                    if (isLowLightActive() == true)
                    {
                        activateLowLightMode(true);
                    }
                }
                updateUIState();

                if (returnValue == 0)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else  //accessing GUI items needs to be threadsafe
            {
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new stopLiveModeDelegate(stopLiveMode));
            }
        }

        /// <summary>
        /// Forwards to the connection-lost handler with a null sender and empty args.
        /// </summary>
        public void DllCallback()
        {
            connectionToDeviceLostHandler(null, EventArgs.Empty);
        }

        /// <summary>
        /// Takes in pixels the label position left after a drag, clamps it so that the whole label
        /// stays inside the border, and then converts it to region units. Only the offsets change
        /// here; width and height are kept.
        /// </summary>
        private void inkCanvas_SelectionMoved(object sender, EventArgs e)
        {
            //Constrain position of selection to canvas area because WPF Adorners are buggy
            if (Convert.ToInt32(imageSizeLabel.GetValue(InkCanvas.TopProperty)) < ROIControlSettings.BORDERSIZE)
            {
                InkCanvas.SetTop(imageSizeLabel, ROIControlSettings.BORDERSIZE);
            }
            if (Convert.ToInt32(imageSizeLabel.GetValue(InkCanvas.LeftProperty)) < ROIControlSettings.BORDERSIZE)
            {
                InkCanvas.SetLeft(imageSizeLabel, ROIControlSettings.BORDERSIZE);
            }
            if (Convert.ToInt32(imageSizeLabel.GetValue(InkCanvas.LeftProperty)) + imageSizeLabel.Width > inkCanvas.Width - ROIControlSettings.BORDERSIZE)
            {
                InkCanvas.SetLeft(imageSizeLabel, inkCanvas.Width - ROIControlSettings.BORDERSIZE - imageSizeLabel.Width);
            }
            if (Convert.ToInt32(imageSizeLabel.GetValue(InkCanvas.TopProperty)) + imageSizeLabel.Height > inkCanvas.Height - ROIControlSettings.BORDERSIZE)
            {
                InkCanvas.SetTop(imageSizeLabel, inkCanvas.Height - ROIControlSettings.BORDERSIZE - imageSizeLabel.Height);
            }

            double scaledWidth = 0;
            double scaledHeight = 0;


            // Pixels per region unit. For example, a canvas 520 wide with a border of 10 and a max
            // width of 1000 gives 500/1000 = 0.5.
            scaledWidth = (inkCanvas.Width - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxWidth;
            scaledHeight = (inkCanvas.Height - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxHeight;

            //update global variables for further processing
            int tmpOx = Convert.ToInt32((InkCanvas.GetLeft(imageSizeLabel) - ROIControlSettings.BORDERSIZE) / scaledWidth);
           
            // With scale 0.5 and a label left of 110, the offset is (110-10)/0.5 = 200.
            // Convert.ToInt32 rounds to the nearest integer, with ties going to even.
            _roiCtrlWndSettings.roiControlOffsetX = tmpOx;
            _roiCtrlWndSettings.roiControloffsetY = Convert.ToInt32((InkCanvas.GetTop(imageSizeLabel) - ROIControlSettings.BORDERSIZE) / scaledHeight);

            //update textboxes and perform roi
           updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
        }

        /// <summary>
        /// After a resize, shrinks the label so that no edge crosses the border, rather than moving
        /// it. Then it converts position and size to region units, stores them and reapplies them.
        /// </summary>
        private void inkCanvas_SelectionResized(object sender, EventArgs e)
        {
            {
                double top = InkCanvas.GetTop(imageSizeLabel);
                double left = InkCanvas.GetLeft(imageSizeLabel);
                //Constrain position of selection to canvas area because WPF Adorners are buggy
                if (top < ROIControlSettings.BORDERSIZE)
                {
                    InkCanvas.SetTop(imageSizeLabel, ROIControlSettings.BORDERSIZE);
                    // Shrinks the label by the part that went past the border. For a top of 4, a
                    // border of 10 and a height of 100, the label ends at top 10 with height 94,
                    // so its bottom edge stays where it was.
                    imageSizeLabel.Height = imageSizeLabel.Height + top - ROIControlSettings.BORDERSIZE;
                }
                else if (top + imageSizeLabel.Height > inkCanvas.Height - ROIControlSettings.BORDERSIZE)
                {
                    // The label overshot the bottom, so its height is trimmed to end at the inner
                    // border. Top is left as is.
                    imageSizeLabel.Height = inkCanvas.Height - top - ROIControlSettings.BORDERSIZE;
                }
                if (left < ROIControlSettings.BORDERSIZE)
                {
                    InkCanvas.SetLeft(imageSizeLabel, ROIControlSettings.BORDERSIZE);
                    imageSizeLabel.Width = imageSizeLabel.Width + left - ROIControlSettings.BORDERSIZE;
                }
                else if (left + imageSizeLabel.Width > inkCanvas.Width - ROIControlSettings.BORDERSIZE)
                {
                    imageSizeLabel.Width = inkCanvas.Width - left - ROIControlSettings.BORDERSIZE;
                }
                double scaledWidth = 0;
                double scaledHeight = 0;


                scaledWidth = (inkCanvas.Width - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxWidth;
                scaledHeight = (inkCanvas.Height - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxHeight;

                //update global variables for further processing
                int tmpOx = Convert.ToInt32((Convert.ToDouble(imageSizeLabel.GetValue(InkCanvas.LeftProperty)) - ROIControlSettings.BORDERSIZE) / scaledWidth);
                double tmpW = imageSizeLabel.Width / scaledWidth;

                _roiCtrlWndSettings.roiControlOffsetX =  tmpOx;
                _roiCtrlWndSettings.roiControloffsetY = Convert.ToInt32((InkCanvas.GetTop(imageSizeLabel) - ROIControlSettings.BORDERSIZE) / scaledHeight);
                _roiCtrlWndSettings.roiControlWidth = Convert.ToInt32(tmpW);
                _roiCtrlWndSettings.roiControlHeight = Convert.ToInt32(imageSizeLabel.Height / scaledHeight);

                //update textboxes and perform roi
                updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX,
                    _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }
        }

        /// <summary>
        /// Computes the highest frame rate for a width and height, halving both when decimation is
        /// active. It then clamps the region frame-rate slider to the range 1 to that maximum,
        /// keeping its current value when that still fits.
        /// </summary>
        private void getmaxFrameRateforSlider(int width, int height)
        {
            int maxWidth = width;
            int maxHeight = height;
            int maxFPS = 0;
            if (_decimationModeActive)
            {
                maxFPS = (int)getMaxFramerate(maxWidth/2, maxHeight/2);
            }
            else
            {
                maxFPS = (int)getMaxFramerate(maxWidth, maxHeight);
            }

            setMaxRoiFrameRate(maxFPS);
            int value = getCurrentRoiFramerateSliderValue();
            if (value > maxFPS)
            {
                value = maxFPS;
            }
            updateRoiFramerateSlider(1, maxFPS, value);
        }

        /// <summary>
        /// Central path for drags, resizes and buttons. It caps the height for a fixed frame rate,
        /// centres the region when asked, constrains it, then updates the stored settings, label,
        /// text boxes, frame-rate limit and labels. Finally it raises the size-changed event.
        /// </summary>
        private void updateRoiControlPosition(int x, int y, int width, int height)
        {
            ////check if selection positions have to be fixed
            int maxy = 0;
            if (isFpsFix())
            {
                
                // With a fixed frame rate, GetMaxResY gives the tallest height allowed for that
                // rate and width. A taller selection is cut down to that height, and its offset is
                // kept.
                maxy = (int)GetMaxResY((uint)_valueFpsEingabe, (uint)width, (uint)height);
                if (height > maxy)
                {
                    height = maxy;       
                }
            }

            if (isCenterRoiChecked())
            {
                // Centres the selection horizontally and snaps x to the nearest multiple of 96.
                // For a max width of 2000 and a width of 600, h = 1000-300 = 700; 700/96 = 7.29,
                // which rounds to 7, so x = 672.
                if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                {
                    int h = _roiCtrlWndSettings.roiControlMaxWidth / 2 - width / 2;
                    double o = h / 96.0;
                    x = Convert.ToInt32(o) * 96;
                y = _roiCtrlWndSettings.roiControlMaxHeight / 2 - height / 2;
                }
                else if (_cameraType == SUPPORTEDCAMERAS.CUBE7) 
                {

                    // This model centres on fixed values rather than the max size. For a width of
                    // 600, h = 848-300 = 548; 548/96 = 5.71, which rounds to 6, so x = 576.
                    int h = 848 - width / 2;
                    double o = h / 96.0;
                    x = Convert.ToInt32(o) * 96;
                    y = 855 - height / 2;

                } else if (_cameraType == SUPPORTEDCAMERAS.CUBE8)
                {
                    // Same scheme with a step of 16. For a width of 600, h = 1168-300 = 868;
                    // 868/16 = 54.25, which rounds to 54, so x = 864.
                    int h = 1168 - width / 2;
                    double o = h / 16.0;
                    x = Convert.ToInt32(o) * 16;
                    y = 864 - height / 2;


                }
            }

            // Centring can produce values that still need limiting, so all four are constrained
            // only after it. Other camera types reach this point with x and y unchanged.
            checkRoiValues(ref x, ref y, ref width, ref height);

            //update global variables for further processing
            _roiCtrlWndSettings.roiControlOffsetX = x;
            _roiCtrlWndSettings.roiControloffsetY = y;
            _roiCtrlWndSettings.roiControlWidth = width;
            _roiCtrlWndSettings.roiControlHeight = height;

            //update roi control
            double scaledWidth = 0;
            double scaledHeight = 0;

            scaledWidth = (inkCanvas.Width - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxWidth;
            scaledHeight = (inkCanvas.Height - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxHeight;

            // Maps region units back to canvas pixels, the inverse of the division in the
            // selection handlers.
            imageSizeLabel.SetValue(InkCanvas.LeftProperty, Convert.ToDouble(ROIControlSettings.BORDERSIZE + scaledWidth * x));
            imageSizeLabel.SetValue(InkCanvas.TopProperty, Convert.ToDouble(ROIControlSettings.BORDERSIZE + scaledHeight * y));

            imageSizeLabel.Width = Convert.ToDouble(width * scaledWidth);
            imageSizeLabel.Height = Convert.ToDouble(height * scaledHeight);

            //update textboxes
            updateROITextBoxes(x, y, width, height);

            //change maximum framerate according to selection
            int maxWidth = width;
            int maxHeight = height;
            int maxFPS = 0;
            // Under decimation the sensor delivers half the width and height, so the frame-rate
            // limit is computed for the halved size.
            if (_decimationModeActive)
            {
                maxFPS = (int)getMaxFramerate(maxWidth / 2, maxHeight / 2);
            }
            else
            {
                maxFPS = (int)getMaxFramerate(maxWidth, maxHeight);
            }

            setMaxRoiFrameRate(maxFPS);
            int value = getCurrentRoiFramerateSliderValue();
            if (value > maxFPS)
            {
                value = maxFPS;
            }
            updateRoiFramerateSlider(1, maxFPS, value);

            //update recording labels
            updateRecordingLabels();

            // The labels show the output size, so width and height are halved under decimation
            // while the offsets are kept.
            if (_decimationModeActive)
            {
                updateRoiLabels(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth / 2, _roiCtrlWndSettings.roiControlHeight / 2);
            }
            else
            {
                updateRoiLabels(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
            }

            //do regionOfInterest
            DimensionArgs args = new DimensionArgs(x, y, width, height);
            // Without a fixed frame rate, the rate typed in the region box becomes the requested
            // rate before the new size is published.
            if (isFpsFix() == false)
            {
                _valueFpsEingabe = Convert.ToInt32(roifrmRateTB.Text);                   // Text-box  from event
                _currentRoiFrameRate = (int)_valueFpsEingabe;
            }
            roiControlSizeChangedHandler(null, args);

        }

        /// <summary>
        /// With a fixed frame rate, the offsets typed in the text boxes are kept. Either way, width
        /// and height grow to the maximum, and updateRoiControlPosition then caps the height and
        /// constrains the result.
        /// </summary>
        private void maximizeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (isFpsFix() == false)
            {
               
                _roiCtrlWndSettings.roiControlOffsetX = 0;
                _roiCtrlWndSettings.roiControloffsetY = 0;
            }
            else
            {
                _roiCtrlWndSettings.roiControlOffsetX = Convert.ToInt32(offsetXTB.Text);
                _roiCtrlWndSettings.roiControloffsetY = Convert.ToInt32(offsetYTB.Text);
            }
            _roiCtrlWndSettings.roiControlWidth = _roiCtrlWndSettings.roiControlMaxWidth;
            _roiCtrlWndSettings.roiControlHeight = _roiCtrlWndSettings.roiControlMaxHeight;

            updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX,
               _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
        }

        /// <summary>
        /// Spans the full width from x = 0 and keeps the vertical offset and height.
        /// </summary>
        private void fullWidthBtn_Click(object sender, RoutedEventArgs e)
        {
            _roiCtrlWndSettings.roiControlOffsetX = 0;
            _roiCtrlWndSettings.roiControlWidth = _roiCtrlWndSettings.roiControlMaxWidth;

            updateRoiControlPosition(_roiCtrlWndSettings.roiControlOffsetX,
             _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events coming to the label even when the pointer
        /// leaves it. The start pointer and label positions are stored so that moves can be applied
        /// as deltas.
        /// </summary>
        private void imageSizeLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            imageSizeLabel.CaptureMouse();
            _roiCtrlWndSettings.mouseDownOnLabel = true;
            _roiCtrlWndSettings.mousePositionX = e.GetPosition(inkCanvas).X;
            _roiCtrlWndSettings.mousePositionY = e.GetPosition(inkCanvas).Y;
            _roiCtrlWndSettings.currentLabelX = InkCanvas.GetLeft(imageSizeLabel);
            _roiCtrlWndSettings.currentLabelY = InkCanvas.GetTop(imageSizeLabel);
        }

        private void imageSizeLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // A centred region is positioned by updateRoiControlPosition, so dragging is ignored.
            // The mouse-up still recentres it through inkCanvas_SelectionMoved.
            if (isCenterRoiChecked())
            {
                return;
            }


            if (_roiCtrlWndSettings.mouseDownOnLabel)
            {
                double xDelta;
                double yDelta;
                xDelta = e.GetPosition(inkCanvas).X - _roiCtrlWndSettings.mousePositionX;
                yDelta = e.GetPosition(inkCanvas).Y - _roiCtrlWndSettings.mousePositionY;
                // The label follows the pointer freely here; clamping and conversion to region
                // units wait for the mouse-up.
                InkCanvas.SetLeft(imageSizeLabel, xDelta + _roiCtrlWndSettings.currentLabelX);
                InkCanvas.SetTop(imageSizeLabel, yDelta + _roiCtrlWndSettings.currentLabelY);
            }
        }

        /// <summary>
        /// Ends a drag by releasing capture and committing the final position, which is clamped,
        /// converted and then applied to the camera through the size-changed event.
        /// </summary>
        private void imageSizeLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_roiCtrlWndSettings.mouseDownOnLabel)
            {
                imageSizeLabel.ReleaseMouseCapture();
                _roiCtrlWndSettings.mouseDownOnLabel = false;
                inkCanvas_SelectionMoved(null, System.EventArgs.Empty);
            }
        }

        //keeps the roi label selected so its resize handles stay visible
        private void inkCanvas_SelectionChanged(object sender, EventArgs e)
        {
            inkCanvas.Select(new UIElement[] { imageSizeLabel });
        }

        /// <summary>
        /// Like updateRoiControlPosition but without centring and without raising the size-changed
        /// event. The constrained values are written back through the ref parameters, so callers
        /// passing _roiCtrlWndSettings fields see the result.
        /// </summary>
        public void setRoiControlPosition(ref int offsetX, ref int offsetY, ref int width, ref int height)
        {
            int maxy = 0;
            int deltaYpos;
            if (isFpsFix())
            {
                maxy = (int)GetMaxResY((uint)_valueFpsEingabe, (uint)width, (uint)height);
                if (height > maxy)
                {                  
                    try
                    {
                        deltaYpos = Convert.ToInt32(offsetYTB.Text);
                        // The offset is shifted only when the caller left it unchanged from the
                        // text box. For a height of 1000 capped to 800 at offsetY 100, a changed
                        // width gives 200 (centred) and an unchanged width gives 300 (bottom edge
                        // kept).
                        if (deltaYpos == offsetY)
                        {
                            if (Convert.ToInt32(widthTB.Text) != width )
                            {
                                offsetY = offsetY + (height - maxy) / 2;
                            }
                            else
                            {
                                offsetY = offsetY + (height - maxy);
                            }
                            
                        }
                    }
                    catch (Exception)
                    {
                        // If the text boxes don't parse, offsetY stays as it was, and the height
                        // is still capped below.
                        if (myDebugMode)
                        {
                            WriteLogFileLine(" 01-setRoiControlPosition catch" + offsetX + "," + offsetY + "," + width + "," + height + "  offset X " + offsetXTB.Text + " Y " + offsetYTB.Text);
                        }
                    }
                    


                    height = maxy;
                }
            }

            //constrain ROI values
            checkRoiValues(ref offsetX, ref offsetY, ref width, ref height);

            //update global variables for further processing
            _roiCtrlWndSettings.roiControlOffsetX = offsetX;
            _roiCtrlWndSettings.roiControloffsetY = offsetY;
            _roiCtrlWndSettings.roiControlWidth = width;
            _roiCtrlWndSettings.roiControlHeight = height;

            //update roi control
            double scaledWidth = 0;
            double scaledHeight = 0;

            scaledWidth = (inkCanvas.Width - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxWidth;
            scaledHeight = (inkCanvas.Height - (ROIControlSettings.BORDERSIZE * 2)) / _roiCtrlWndSettings.roiControlMaxHeight;

            imageSizeLabel.SetValue(InkCanvas.LeftProperty, Convert.ToDouble(ROIControlSettings.BORDERSIZE + scaledWidth * _roiCtrlWndSettings.roiControlOffsetX));
            imageSizeLabel.SetValue(InkCanvas.TopProperty, Convert.ToDouble(ROIControlSettings.BORDERSIZE + scaledHeight * _roiCtrlWndSettings.roiControloffsetY));
            imageSizeLabel.Width = Convert.ToDouble(_roiCtrlWndSettings.roiControlWidth * scaledWidth);
            imageSizeLabel.Height = Convert.ToDouble(_roiCtrlWndSettings.roiControlHeight * scaledHeight);

            //update textboxes
            updateROITextBoxes(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);

            //change maximum framerate according to selection
            int maxFPS = 0;
            // Under decimation, both the frame-rate limit and the displayed size use half the
            // width and height.
            if (_decimationModeActive)
            {
                maxFPS = (int)getMaxFramerate(width / 2, height / 2);

                updateRoiLabels(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth / 2, _roiCtrlWndSettings.roiControlHeight / 2);

            }
            else
            {
                maxFPS = (int)getMaxFramerate(width, height);
                updateRoiLabels(_roiCtrlWndSettings.roiControlOffsetX, _roiCtrlWndSettings.roiControloffsetY, _roiCtrlWndSettings.roiControlWidth, _roiCtrlWndSettings.roiControlHeight);

            }

            setMaxRoiFrameRate(maxFPS);
            int value = getCurrentRoiFramerateSliderValue();
            if (value > maxFPS)
            {
                value = maxFPS;
            }
            updateRoiFramerateSlider(1, maxFPS, value);

            //update recording labels
            updateRecordingLabels();
        }
//update maxFPS label threadsafe
        public void setMaxRoiFrameRate(int value)
        {
            // Dispatcher.Invoke is synchronous, so a call from another thread returns only after
            // the text has changed.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                maxFpsTB.Text = value.ToString();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setMaxRoiFrameRateDelegate(setMaxRoiFrameRate), value);
            }
        }

        /// <summary>
        /// Reads the limit back from maxFpsTB, returning 0 when the text is not a valid integer.
        /// Off-thread calls run synchronously on the dispatcher thread, and the boxed result is
        /// unboxed.
        /// </summary>
        public int getMaxRoiFrameRate()
        {
            int retValue;
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                try
                {
                    retValue = Convert.ToInt32(maxFpsTB.Text);
                }
                catch (Exception)
                {
                    retValue = 0;
                }
                
            }
            else
            {
                return (int)(this.Dispatcher.Invoke(DispatcherPriority.Normal, new getMaxRoiFrameRateDelegate(getMaxRoiFrameRate)));

            }
            return retValue;
        }

        

        //pressed roiControlButton
        public void roiControlButton_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to open the editor while any entry is left on _lockStack.
            if (_lockStack.Count != 0)
            {
                MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_PleaseWaitUntilProcessHasFinished"));
                return;
            }

            bool clearSequenceCalled = false;

            // An existing recording is discarded before the region can change. A "No" answer
            // returns with nothing changed, and with warnings disabled the recording is discarded
            // without asking.
            if (_recordAvailable)
            {
                MessageBoxResult result = MessageBoxResult.Yes;

                if (_disableWarnings == false)
                {
                    result = MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_ERASE_RECORDED_SEQUENCE"),
                              (string)Application.Current.FindResource("Dict_MsgBoxWarning"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                }

                if (result == MessageBoxResult.No)
                {
                    return;
                }

                _recordAvailable = false;
                clearSequenceCalled = true;
                

            }

            if (clearSequenceCalled)
            {
                internalStorageInvalidateHandler(null, new InvalidationArgs(true, _pluginID));
            }

            disableFrameTrigger();

            enableRoiControl(true);
            // The current region is saved in the Prev fields; revertRoiBtn_Click and stopLiveMode
            // restore it from there.
            getROI(ref _roiCtrlWndSettings.offsetXPrev, ref _roiCtrlWndSettings.offsetYPrev, ref _roiCtrlWndSettings.imageWidthPrev, ref _roiCtrlWndSettings.imageHeightPrev);
            _roiCtrlWndSettings.roiControlOffsetX = _roiCtrlWndSettings.offsetXPrev;
            _roiCtrlWndSettings.roiControloffsetY = _roiCtrlWndSettings.offsetYPrev;
            _roiCtrlWndSettings.roiControlWidth = _roiCtrlWndSettings.imageWidthPrev;
            _roiCtrlWndSettings.roiControlHeight = _roiCtrlWndSettings.imageHeightPrev;
            // The editor works in full-size units, so a decimated region is doubled here (320x256
            // becomes 640x512). setRoiBtn_Click halves it again.
            if (_decimationModeActive)   
            {
                _roiCtrlWndSettings.roiControlWidth = _roiCtrlWndSettings.roiControlWidth * 2;
                _roiCtrlWndSettings.roiControlHeight = _roiCtrlWndSettings.roiControlHeight * 2;
            }

            // A requested rate of zero is left at zero; any other stale value is synced to the
            // main slider.
            if (_valueFpsEingabe != 0 && _valueFpsEingabe != (int)frmRateSLD.Value)
            {
                _valueFpsEingabe = (int)frmRateSLD.Value;
            }

            // The region frame-rate slider starts with the main slider's range and value;
            // setRoiControlPosition then clamps it to what the region allows.
            updateRoiFramerateSlider((int)frmRateSLD.Minimum, (int)frmRateSLD.Maximum, (int)frmRateSLD.Value);

            updateRecordingLabels();

            //set roi available selection to current values
            setRoiControlPosition(ref _roiCtrlWndSettings.roiControlOffsetX, ref _roiCtrlWndSettings.roiControloffsetY, ref _roiCtrlWndSettings.roiControlWidth, ref _roiCtrlWndSettings.roiControlHeight);

            // The first ROIArgs argument is 1 when the editor opens, 0 when it is applied or
            // reverted, and -1 when live mode stops.
            if (_decimationModeActive)
            {
                ROIArgs args = new ROIArgs(1, _roiCtrlWndSettings.roiControlOffsetX,
                                            _roiCtrlWndSettings.roiControloffsetY,
                                            _roiCtrlWndSettings.roiControlWidth,
                                            _roiCtrlWndSettings.roiControlHeight, 640, 512, isCenterRoiChecked()); //simulate decimation for pretty screenshot when recording

                roiControlActivationStateHandler(null, args);
            }
            else
            {
                ROIArgs args = new ROIArgs(1, _roiCtrlWndSettings.roiControlOffsetX,
                                            _roiCtrlWndSettings.roiControloffsetY,
                                            _roiCtrlWndSettings.roiControlWidth,
                                            _roiCtrlWndSettings.roiControlHeight,
                                            _roiCtrlWndSettings.roiControlMaxWidth,
                                            _roiCtrlWndSettings.roiControlMaxHeight,
                                            isCenterRoiChecked());


                roiControlActivationStateHandler(null, args);
            }

            _roiControlModeActive = true;

            updateShutterTime(isMaxShutterActive());

            setRoiControlOnTopAnim();

            enableRecordSettings(false);

            invalidateTriggerLabels();

            // Only the last assignment to each box remains in effect, so all five end up centred.
            offsetXTB.TextAlignment = TextAlignment.Left;
            offsetYTB.TextAlignment = TextAlignment.Left;
            heightTB.TextAlignment = TextAlignment.Left;
            widthTB.TextAlignment = TextAlignment.Left;
            maxFpsTB.TextAlignment = TextAlignment.Left;
            offsetXTB.TextAlignment = TextAlignment.Center;
            offsetYTB.TextAlignment = TextAlignment.Center;
            heightTB.TextAlignment = TextAlignment.Center;
            widthTB.TextAlignment = TextAlignment.Center;
            maxFpsTB.TextAlignment = TextAlignment.Center;

            fpsFixCB.Visibility = Visibility.Visible;
            // A stored fixed flag re-checks the box, and the flag is then read back from the box.
            // A null IsChecked leaves _fpsisFixed unchanged.
            if (_fpsisFixed > 0)
            {
                fpsFixCB.IsChecked = true;

            }
            if (fpsFixCB.IsChecked == true)
            {
                _fpsisFixed = 1;
            }
            if (fpsFixCB.IsChecked == false)
            {
                _fpsisFixed = 0;
            }

            // Snapshot of the shutter time in effect when the editor opened.
            _usedShuttertime = _currentShuttertime;

        }

        public bool isRoiControlActive()
        {
            return _roiControlModeActive;
        }

        /// <summary>
        /// Moves the shutter slider panel, the first child, between shutterSP1 and shutterSP2.
        /// Clearing the old container first detaches it, because a WPF element can have only one
        /// parent. Off-thread calls use BeginInvoke, so they return before the move happens.
        /// </summary>
        public void switchShutterSlider(bool defaultPosition)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (defaultPosition)
                {
                    //move slider back to default position
                    if (shutterSP2.Children.Count > 0)
                    {
                        StackPanel sp = (StackPanel)shutterSP2.Children[0];
                        shutterSP2.Children.Clear();
                        shutterSP1.Children.Add(sp);
                    }

                }
                else
                {
                    //switch shutter slider control
                    if (shutterSP1.Children.Count > 0)
                    {
                        StackPanel sp = (StackPanel)shutterSP1.Children[0];
                        shutterSP1.Children.Clear();
                        shutterSP2.Children.Add(sp);
                    }
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new switchShutterSliderDelegate(switchShutterSlider), defaultPosition);
            }
        }

        //pressed setROIButton
        private void setRoiBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_currentRoiFrameRate != Convert.ToInt32(roifrmRateTB.Text))
            { 
                _currentRoiFrameRate = Convert.ToInt32(roifrmRateTB.Text);
                // With a fixed rate, the new rate also goes through change_roifrmRateTB.
                if (isFpsFix())
                { 
                    change_roifrmRateTB( _currentRoiFrameRate);
                }
            }

         


            if (isLowLightActive() == true)
            {
                activateLowLightMode(false);
            }
            fpsFixCB.Visibility = Visibility.Collapsed;
            enableRoiControl(false);
            _roiControlModeActive = false;
            // Undoes the doubling made on opening, so the camera receives decimated dimensions;
            // 640x512 becomes 320x256.
            if (_decimationModeActive)
            {
                _roiCtrlWndSettings.roiControlWidth = _roiCtrlWndSettings.roiControlWidth / 2;
                _roiCtrlWndSettings.roiControlHeight = _roiCtrlWndSettings.roiControlHeight / 2;
            }

            ROIArgs args = new ROIArgs(0, _roiCtrlWndSettings.roiControlOffsetX,
                                            _roiCtrlWndSettings.roiControloffsetY,
                                            _roiCtrlWndSettings.roiControlWidth,
                                            _roiCtrlWndSettings.roiControlHeight,
                                            0,
                                            0,
                                            false);

            roiControlActivationStateHandler(null, args);

            setCameraControlOnTopAnim();

            enableRecordSettings(true);
        }

        //pressed restoreROI Button
        private void revertRoiBtn_Click(object sender, RoutedEventArgs e)
        {
            if (isLowLightActive() == true)
            {
                activateLowLightMode(false);
            }
            enableRoiControl(false);
            _roiControlModeActive = false;

            ROIArgs args = new ROIArgs(0, _roiCtrlWndSettings.offsetXPrev,
                                            _roiCtrlWndSettings.offsetYPrev,
                                            _roiCtrlWndSettings.imageWidthPrev,
                                            _roiCtrlWndSettings.imageHeightPrev,
                                            0,
                                            0,
                                            false);

            roiControlActivationStateHandler(null, args);

            setCameraControlOnTopAnim();

            enableRecordSettings(true);
            fpsFixCB.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets IsEnabled directly without marshalling, so callers must already be on the
        /// dispatcher thread.
        /// </summary>
        public void enableRoiControl(bool state)
        {
            roiControlSP.IsEnabled = state;

        }
    }
}
