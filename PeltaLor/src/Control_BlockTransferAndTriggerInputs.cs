/*
 * Part of the Control class that ties WPF controls to the camera plugin; every plugin call passes
 * _pluginID. Return-key handlers turn typed integers into slider values: each value is clamped to
 * the slider range and written back to both controls. Block-transfer methods forward their
 * arguments to the plugin, and the frame-info method builds a readable IO and timestamp string.
 * getMaxROI searches candidate sizes through getMaxFramerate, and GetMaxResY inverts the same
 * per-camera timing formulas; both depend on _cameraType and _decimationModeActive. Trigger and
 * sync-in handlers keep check boxes and paired polarity buttons in step with the plugin, and
 * dispatcher-marshalled getters read the polarity back from whichever button is visible.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PeltaLor
{
    public partial class Control
    {
        #region Event Handling Functions

        //change shutter per gui
        private void shutterTB_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key commits the typed value; other keys are ignored here and left to
            // the text box.
            if(e.Key == Key.Return)
            {
                // Convert.ToInt32 throws for empty, non-numeric or out-of-int-range text, and
                // every such exception lands in the catch below.
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue = Convert.ToInt32(shutterTB.Text);
                    int minValue;
                    int maxValue;
                    //calculate actual boundaries of the slider
                    if (_logarithmicShutter)
                    {
                        // A logarithmic slider stores log10 of (shutter + _shutterOffset), so the
                        // real shutter bounds are 10^Minimum minus the offset and 10^Maximum minus
                        // the offset; for example, Minimum 1 and Maximum 4 give 10 and 10000, each
                        // minus the offset.
                        minValue = (int)Math.Round(Math.Pow(10, shutterSLD.Minimum)) - _shutterOffset;
                        maxValue = (int)Math.Round(Math.Pow(10, shutterSLD.Maximum)) - _shutterOffset;
                    }
                    else
                    {
                        // A linear slider stores the shutter value directly, so its range is used
                        // as is.
                        minValue = (int)shutterSLD.Minimum;
                        maxValue = (int)shutterSLD.Maximum;
                    }

                    // Values above the range become the maximum and values below become the
                    // minimum, so an out-of-range entry is accepted in clamped form, not rejected.
                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;
                    //set value according to actual scesors value
                    if (_logarithmicShutter)
                    {
                        // This is the inverse of the bound calculation: the offset is added back
                        // before log10 (with offset 0, a typed 100 sets the slider to 2). The text
                        // box is then rewritten with the clamped integer, so it shows the value
                        // actually applied.
                        shutterSLD.Value = Math.Log(newValue + _shutterOffset, 10);
                        shutterTB.Text = newValue.ToString();
                    }
                    else
                    {
                        // The clamped value goes straight to the slider, and the rewritten text
                        // also normalises entries such as "007" to "7".
                        shutterSLD.Value = newValue;
                        shutterTB.Text = newValue.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // On failure, the text box is rebuilt from the current slider value, mapped
                    // back from log scale and rounded when needed, so the rejected text does not
                    // stay on screen.
                    if(_logarithmicShutter)
                        shutterTB.Text = ((int)Math.Round(Math.Pow(10, shutterSLD.Value)) - _shutterOffset).ToString();
                    else
                        shutterTB.Text = shutterSLD.Value.ToString();
                    // The message and caption come from application resources, and every handler
                    // in this region uses the same keys.
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //change blacklevel per gui
        private void blacklevelTB_KeyDown(object sender, KeyEventArgs e)
        {
            // This uses the same commit pattern as the shutter box but always on a linear scale.
            if (e.Key == Key.Return)
            {
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue = Convert.ToInt32(blacklevelTB.Text);
                    // Slider bounds are doubles cast to int, so any fractional part of Minimum or
                    // Maximum is dropped before clamping.
                    int minValue = (int)blacklevelSLD.Minimum;
                    int maxValue = (int)blacklevelSLD.Maximum;
                    
                    // For example, with a range of 0 to 255, typing 300 applies 255 and typing -5
                    // applies 0.
                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;

                    blacklevelSLD.Value = newValue;
                    blacklevelTB.Text = newValue.ToString();

                }
                catch (Exception ex)
                {
                    // Unlike the shutter fallback, this writes the raw double Value without
                    // rounding.
                    blacklevelTB.Text = blacklevelSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //change digital gain per gui
        private void digitalTB_KeyDown(object sender, KeyEventArgs e)
        {
            // This is the digital gain version of the same pattern: parse, clamp to digitalSLD,
            // then write to both controls.
            if (e.Key == Key.Return)
            {
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue = Convert.ToInt32(digitalTB.Text);
                    // The bounds are read fresh on each Return, so any change to the slider range
                    // elsewhere is honoured.
                    int minValue = (int)digitalSLD.Minimum;
                    int maxValue = (int)digitalSLD.Maximum;

                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;

                    digitalSLD.Value = newValue;
                    digitalTB.Text = newValue.ToString();

                }
                catch (Exception ex)
                {
                    // The slider's current value is restored as text when parsing fails.
                    digitalTB.Text = digitalSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //change dualslope factor per gui
        private void dualTB_KeyDown(object sender, KeyEventArgs e)
        {
            // This is the dual-slope version of the pattern; the text box dualTB is paired with
            // dualSlopeSLD.
            if (e.Key == Key.Return)
            {
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue    = Convert.ToInt32(dualTB.Text);
                    int minValue    = (int)dualSlopeSLD.Minimum;
                    int maxValue    = (int)dualSlopeSLD.Maximum;

                    // Clamping keeps the value inside dualSlopeSLD's range before it is assigned.
                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;

                    dualSlopeSLD.Value = newValue;
                    dualTB.Text = newValue.ToString();

                }
                catch (Exception ex)
                {
                    dualTB.Text = dualSlopeSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //change trigger gray threshold per gui

        private void triggerGrayValTB_KeyDown(object sender, KeyEventArgs e)
        {
            // The trigger gray threshold uses the same parse-clamp-write sequence against
            // triggerGrayValSLD.
            if (e.Key == Key.Return)
            {
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue    = Convert.ToInt32(triggerGrayValTB.Text);
                    int minValue    = (int)triggerGrayValSLD.Minimum;
                    int maxValue    = (int)triggerGrayValSLD.Maximum;

                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;

                    triggerGrayValSLD.Value = newValue;
                    triggerGrayValTB.Text = newValue.ToString();

                }
                catch (Exception ex)
                {
                    // On bad input, the text reverts to the slider value and an error box appears.
                    triggerGrayValTB.Text = triggerGrayValSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //change trigger change threshold per gui
        private void triggerChangeValTB_KeyDown(object sender, KeyEventArgs e)
        {
            // The trigger change threshold follows the same pattern with triggerChangeValSLD.
            if (e.Key == Key.Return)
            {
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue    = Convert.ToInt32(triggerChangeValTB.Text);
                    int minValue    = (int)triggerChangeValSLD.Minimum;
                    int maxValue    = (int)triggerChangeValSLD.Maximum;

                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;

                    triggerChangeValSLD.Value   = newValue;
                    triggerChangeValTB.Text     = newValue.ToString();

                }
                catch (Exception ex)
                {
                    triggerChangeValTB.Text = triggerChangeValSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //change recordsize per gui
        private void recordSizeTB_KeyDown(object sender, KeyEventArgs e)
        {
            // The record size follows the same pattern with recordSizeSLD; values above its
            // maximum are reduced to the maximum.
            if (e.Key == Key.Return)
            {
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue    = Convert.ToInt32(recordSizeTB.Text);
                    int minValue    = (int)recordSizeSLD.Minimum;
                    int maxValue    = (int)recordSizeSLD.Maximum;

                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;

                    recordSizeSLD.Value = newValue;
                    recordSizeTB.Text   = newValue.ToString();

                }
                catch (Exception ex)
                {
                    recordSizeTB.Text = recordSizeSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        //change burst count per gui
        private void burstCntTB_KeyDown(object sender, KeyEventArgs e)
        {
            // The burst count follows the same pattern with burstCntSLD.
            if (e.Key == Key.Return)
            {
                try
                {
                    //read textbox data and compare it with slider bounaries
                    int newValue    = Convert.ToInt32(burstCntTB.Text);
                    int minValue    = (int)burstCntSLD.Minimum;
                    int maxValue    = (int)burstCntSLD.Maximum;

                    if (newValue > maxValue)
                        newValue = maxValue;
                    else if (newValue < minValue)
                        newValue = minValue;

                    burstCntSLD.Value   = newValue;
                    burstCntTB.Text     = newValue.ToString();

                }
                catch (Exception ex)
                {
                    // The fallback shows the last valid slider value again.
                    burstCntTB.Text = burstCntSLD.Value.ToString();
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }          

        #endregion

        #region Block Transfer Functions

        public bool supportsBlockTransfer(ref int maxNumberOfFrames, ref int numberOfBuffers)
        {
            // Block transfer is reported only when _internalBlockTransferActive is set, and only
            // then does the plugin fill maxNumberOfFrames. numberOfBuffers is passed by ref but
            // never written here, so callers keep the value they passed in.
            if (_internalBlockTransferActive == true)
                expGetFrameBlockSize(ref maxNumberOfFrames, _pluginID);
            else
                return false;

            return true;
        }

        public int startBlockTransferMode()
        { 
            // The plugin's status code is returned unchanged.
            return expStartFrameBlockTransfer(_pluginID); 
        }

        public int stopBlockTransferMode()
        {
            // The stream sequence is reset to 0 in both the plugin and
            // _currentSelectedStreamSequence before stopping, so the field and the plugin agree
            // afterwards.
            expSetCurrentStreamSequence(0, _pluginID);
            _currentSelectedStreamSequence = 0;
            return expStopFrameBlockTransfer(_pluginID); 
        }

        public int getRecordedFrameBlock(int bufferID, int sequence, long startFrame, long numberOfFrames)
        {
            // This requests numberOfFrames frames from startFrame of the given sequence into
            // bufferID and returns the plugin's status.
            return expGetRecordedFrameBlock(bufferID, sequence, startFrame, numberOfFrames, _pluginID); 
        }

        public IntPtr getRecordedFrameBlockResult(int bufferID, ref long numberOfFrames, ref int result)
        { 
            // The same bufferID is used here; the plugin writes the frame count and a status
            // through the ref arguments and returns a pointer.
            return expGetRecordedFrameBlockResult(bufferID, ref numberOfFrames, ref result, _pluginID); 
        }

        public int abortBlockRequest()
        {
            // This forwards the abort to the plugin and returns its status code.
            return expAbortCurrentFrameBlockRequest(_pluginID); 
        }

        public int getRecordedFrameBlockInfo(int bufferID, int frame, ref double timeStampInMS, ref string ioValues)
        {
            // The plugin call below fills ios (digital input bits), analogIN (raw analog byte) and
            // timestamp (raw ticks). It also returns the frame's data buffer, which is later used
            // for the IRIGB text.
            byte ios                    = 0x00;
            byte analogIN               = 0x00;
            long timestamp              = 0;
                          
            //get block data buffer
            IntPtr blockDataBuffer = expGetRecordedFrameBlockInfo(bufferID, frame, ref timestamp, ref ios, ref analogIN, _pluginID);

            //check digital inputs
            int d1                      = 0x00;
            int d2                      = 0x00;
            int d3                      = 0x00;
            int d4                      = 0x00;

            // checkIOs takes the IO byte and writes one value for each digital input into d1 to
            // d4.
            checkIOs(ios, ref d1, ref d2, ref d3, ref d4);
            
            //calc timestamp in ms
            //integrate bandwidth in time basis
            timeStampInMS               = (timestamp * TIMER_BASIS) * Math.Pow(10, -3);

            // The timestamp above is raw ticks times TIMER_BASIS, then times 10^-3. a1 scales the
            // raw analog byte linearly, with _analogInputA as gain and _analogInputB as offset;
            // for example, gain 0.1 and offset 0 turn a raw 200 into 20.
            double a1 = _analogInputA * analogIN + _analogInputB;

            // Mini cameras show a single input: the d4 value is printed under the label D1, and no
            // analog value appears. Otherwise, the format string is built at run time, with
            // _analogFormat inserted as the format of placeholder 4 and the unit appended.
            if(_isMiniCamera)
            {
                ioValues = string.Format("IO: D1:{0:d}", d4);
            }
            else
            {
                //show IO Values
                ioValues = string.Format("IOs: D1:{0:d} D2:{1:d} D3:{2:d} D4:{3:d} A1:{4:" + _analogFormat + "} {5}", d1, d2, d3, d4, a1, _analogInputUnit);
            }
            
            // The IRIGB text is decoded from the buffer returned by the info call and appended
            // after a space.
            if(_isIRIGBEnabled)
            {
                //if availvable show IRIGB value
                ioValues += " " + getIRIGBValue(blockDataBuffer);
            }

            // This always returns 0; the plugin call's outcome is not reflected in the return
            // value.
            return 0;
        }
        #endregion
        /// <summary>
        /// taking specified roi frametimes and framerates into account
        /// </summary>
        /// <param name="fps">frame-rate the roi has to reach</param>
        /// <param name="offsetX">new offsetX</param>
        /// <param name="offsetY">new offsetY</param>
        /// <param name="width">new width</param>
        /// <param name="height">new height</param>
        public void getMaxROI(int fps, ref int offsetX, ref int offsetY, ref int width, ref int height)
        {
            // fpsUsed holds the integer framerate of the current candidate size. The ref outputs
            // are written only inside the camera branches below, so for any other camera type all
            // four keep their incoming values.
            int fpsUsed = 0;

            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
            {
                // getMaxFramerate caps CUBE6L at 1000, so a higher request could never be met;
                // limiting fps here lets the search succeed.
                if (_cameraType == SUPPORTEDCAMERAS.CUBE6L && fps > 1000)
                    fps = 1000;

                // With decimation, each candidate is evaluated at half width and half height, and
                // the step sizes, minimum sizes and offset grid double compared with the normal
                // path.
                if (_decimationModeActive)
                {
                    try
                    {
                        // The first pass keeps full width and lowers the height in steps of 4 down
                        // to 20, and the first height whose framerate meets fps wins. The return
                        // leaves the method, but the finally block still runs and sets the
                        // offsets.
                        for (int y = _roiCtrlWndSettings.roiControlMaxHeight; y >= 20; y -= 4)
                        {
                            fpsUsed = (int)getMaxFramerate(_roiCtrlWndSettings.roiControlMaxWidth / 2, y / 2);

                            if (fpsUsed >= fps)
                            {
                                width   = _roiCtrlWndSettings.roiControlMaxWidth;
                                height  = y;
                                return;
                            }
                        }

                        // The second pass is reached only when even height 20 is too slow. The
                        // height stays 20 (evaluated as 10 after halving) while the width drops in
                        // steps of 32 down to 256.
                        for (int x = _roiCtrlWndSettings.roiControlMaxWidth; x >= 256; x -= 32)
                        {
                            fpsUsed = (int)getMaxFramerate(x / 2, 10);

                            if (fpsUsed >= fps)
                            {
                                width   = x;
                                height  = 20;
                                return;
                            }
                        }

                        // When neither pass meets the target, the smallest size is used, and the
                        // finally block still centres it.
                        width = 256;
                        height = 20;
                    }
                    finally
                    {
                        //adapt x position according to step size
                        int tempX = ((_roiCtrlWndSettings.roiControlMaxWidth / 2) - (width / 2));
                        // The x offset centres the ROI: half the maximum width minus half the ROI
                        // width, floored at 0.
                        if (tempX < 0)
                            tempX = 0;

                        // The x offset snaps to the nearest multiple of 192 and is limited to half
                        // the maximum width minus 64. For example, maximum width 1280 and ROI
                        // width 1000 give 640 − 500 = 140; 140 / 192 ≈ 0.73 rounds to 1, so the
                        // offset becomes 192, well under the limit of 576.
                        if (tempX % 192 != 0)
                        {
                            double temp = (double)tempX / 192;
                            // Convert.ToInt32 on a double rounds to the nearest integer, with
                            // halves going to the even integer, so this rounds rather than
                            // truncates.
                            tempX = Convert.ToInt32(temp) * 192;
                            if (tempX > ((_roiCtrlWndSettings.roiControlMaxWidth / 2) - 64))
                                tempX = ((_roiCtrlWndSettings.roiControlMaxWidth / 2) - 64);
                        }

                        //adapt y position according to step size (2 step size)
                        int tempY = ((_roiCtrlWndSettings.roiControlMaxHeight / 2) - (height / 2));
                        // The y offset is centred the same way; maximum height 1024 and height 500
                        // give 512 − 250 = 262, which is already even.
                        if (tempY < 0)
                            tempY = 0;

                        // Odd y offsets become even with ties to even: 263 / 2 = 131.5 becomes
                        // 132, giving 264, while 261 gives 130.5, then 130, then 260. The result
                        // is capped at half the maximum height.
                        if (tempY % 2 != 0)
                        {
                            double temp = (double)tempY / 2;
                            tempY = Convert.ToInt32(temp) * 2;
                            if (tempY > ((_roiCtrlWndSettings.roiControlMaxHeight / 2)))
                                tempY = (_roiCtrlWndSettings.roiControlMaxHeight / 2);
                        }

                        // Both offsets are assigned on every path through this branch, including
                        // the early returns from the search loops.
                        offsetX = tempX;
                        offsetY = tempY;
                    }
                }
                else
                {
                    // The non-decimated search runs the same two passes at full resolution: height
                    // steps of 2 down to _lowLightAndRoiControlFramerate, then width steps of 16
                    // down to 128.
                    try
                    {
                        for (int y = _roiCtrlWndSettings.roiControlMaxHeight; y >= _lowLightAndRoiControlFramerate; y -= 2)
                        {
                            fpsUsed = (int)getMaxFramerate(_roiCtrlWndSettings.roiControlMaxWidth, y);

                            if (fpsUsed >= fps)
                            {
                                width   = _roiCtrlWndSettings.roiControlMaxWidth;
                                height  = y;
                                return;
                            }
                        }

                        // Width candidates are evaluated at height 10, while the height written
                        // out is _lowLightAndRoiControlFramerate.
                        for (int x = _roiCtrlWndSettings.roiControlMaxWidth; x >= 128; x -= 16)
                        {
                            fpsUsed = (int)getMaxFramerate(x, 10);

                            if (fpsUsed >= fps)
                            {
                                width   = x;
                                height  = _lowLightAndRoiControlFramerate;
                                return;
                            }
                        }

                        // When no candidate meets fps, the smallest width of 128 is used.
                        width = 128;
                        height = _lowLightAndRoiControlFramerate;
                    }
                    finally
                    {
                        //adapt x position according to step size
                        int tempX = ((_roiCtrlWndSettings.roiControlMaxWidth / 2) - (width / 2));
                        if (tempX < 0)
                            tempX = 0;

                        // Here the x offset snaps to multiples of 96 instead of 192, with the same
                        // limit of half the maximum width minus 64.
                        if (tempX % 96 != 0)
                        {
                            double temp = (double)tempX / 96;
                            tempX = Convert.ToInt32(temp) * 96;
                            if (tempX > ((_roiCtrlWndSettings.roiControlMaxWidth / 2) - 64))
                                tempX = ((_roiCtrlWndSettings.roiControlMaxWidth / 2) - 64);
                        }

                        //adapt y position according to step size (2 step size)
                        int tempY = ((_roiCtrlWndSettings.roiControlMaxHeight / 2) - (height / 2));
                        if (tempY < 0)
                            tempY = 0;

                        if (tempY % 2 != 0)
                        {
                            double temp = (double)tempY / 2;
                            tempY = Convert.ToInt32(temp) * 2;
                            if (tempY > ((_roiCtrlWndSettings.roiControlMaxHeight / 2)))
                                tempY = (_roiCtrlWndSettings.roiControlMaxHeight / 2);
                        }

                        offsetX = tempX;
                        offsetY = tempY;
                    }
                }
            }
            else if (_cameraType == SUPPORTEDCAMERAS.CUBE7)
            {
                // CUBE7 uses fixed sensor bounds instead of the ROI window settings: width 1696
                // and a maximum height of 1710 rows.
                try
                {
                    for (int y = 1710; y >= _lowLightAndRoiControlFramerate; y -= 2)
                    {
                        //Get Framerate for specified framerate
                        fpsUsed = (int)getMaxFramerate(1696, y);

                        if (fpsUsed >= fps)
                        {
                            width = 1696;
                            height = y;
                            return;
                        }
                    }

                    // The fallback search lowers the width in steps of 16 down to 128, evaluating
                    // each at height 10.
                    for (int x = 1696; x >= 128; x -= 16)
                    {
                        //get framerate for minimum y and actual x
                        fpsUsed = (int)getMaxFramerate(x, 10);

                        if (fpsUsed >= fps)
                        {
                            width = x;
                            height = _lowLightAndRoiControlFramerate;
                            return;
                        }
                    }

                    width = 128;
                    height = _lowLightAndRoiControlFramerate;
                }
                finally
                {
                    //adapt x position according to step size
                    int tempX = 848 - (width / 2);
                    if (tempX < 0)
                        tempX = 0;

                    // 848 is half of 1696 and 855 is half of 1710, so these centre the ROI, and x
                    // snaps to multiples of 64. For example, width 1000 gives 848 − 500 = 348; 348
                    // / 64 ≈ 5.44 rounds to 5, so the offset is 320.
                    if (tempX % 64 != 0)
                    {
                        double temp = (double)tempX / 64;
                        tempX = Convert.ToInt32(temp) * 64;
                        if (tempX > 848)
                            tempX = 848;
                    }

                    //adapt y position according to step size (2 step size)
                    int tempY = 855 - (height / 2);
                    if (tempY < 0)
                        tempY = 0;

                    // Odd y offsets are rounded to even as in the CUBE6 branches and capped at
                    // 855.
                    if (tempY % 2 != 0)
                    {
                        double temp = (double)tempY / 2;
                        tempY = Convert.ToInt32(temp) * 2;
                        if (tempY > 855)
                            tempY = 855;
                    }

                    // The offsets are assigned even when the search returned early.
                    offsetX = tempX;
                    offsetY = tempY;
                }
            }
        }

        /// <summary>
        /// This gives the maximum sensor width for each camera type; any other type yields 0.
        /// </summary>
        public long MaximumResX()
        {
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                return 1280;
            else if (_cameraType == SUPPORTEDCAMERAS.CUBE7)
                return 1696;
            else if (_cameraType == SUPPORTEDCAMERAS.CUBE8)
                return 2336;

            return 0;           
        }

        /// <summary>
        /// The function calculates the frame-rate reached at the minimum resolution.
        /// </summary>
        /// <param name="linelen">not used</param>
        /// <param name="numlin">not used</param>
        /// <returns>frame-rate at minimum resolution in 64 bit</returns>
        public long getFramerateforMinResolution(long linelen, long numlin)
        {
            // The parameters are ignored; the framerate is always computed for a 128 × 2 frame of
            // the current camera type.
            long xRes = 128;
            long yRes = 2;

            return getMaxFramerate(xRes, yRes);
        }

        public long getMaxFramerate_(long linelen, long numlin)
        {
            // Under decimation, the framerate is looked up for half the width and half the height,
            // matching how getMaxROI evaluates candidates. The result passes through int before
            // widening back to long.
            if (_decimationModeActive)
                return (int)getMaxFramerate(linelen / 2, numlin / 2);
            else
                return (int) getMaxFramerate(linelen, numlin);
        }

        /// <summary>
        /// The function calculates the maximum frame-rate for the camera series.
        /// </summary>
        /// <param name="linelen">target resolution in x(64 bit)</param>
        /// <param name="numlin">target resolution in y(64 bit)</param>
        /// <returns>max frame-rate in 64 bit</returns>
        public long getMaxFramerate(long linelen, long numlin)
        {

            // For CUBE6 and CUBE6L, the rate is 10^9 divided by the get_shutter_time result plus
            // 8000. For example, 1280 × 1024 gives 1,966,712, plus 8000 is 1,974,712, and 10^9 /
            // 1,974,712 = 506 frames per second.
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
            {
                ulong shutterTime    = get_shutter_time((uint)linelen, (uint)numlin, 65600u);
                shutterTime         += 8000; //8 us smear time

                // frametime holds a rate in frames per second; multiplying by 100 and then
                // dividing by 100 yields the same integer.
                ulong frametime      = (1000000000/shutterTime) * 100 / 100;

                // Decimation lowers the rate by 2.5% and floors it; GetMaxResY divides by the same
                // 0.975 to invert this.
                if(_decimationModeActive)
                    frametime = (ulong)Math.Floor((double)frametime * 0.975);

                // CUBE6L never reports more than 1000.
                if (_cameraType == SUPPORTEDCAMERAS.CUBE6L && frametime > 1000)
                    frametime = 1000;

                return (long)frametime;
            }
            else if(_cameraType == SUPPORTEDCAMERAS.CUBE7)
            {
                //Cube7 config
                uint focFreq   = 26125u;
                // In the CUBE7 timing, each line costs h blocks of 32 pixels plus hLineByte
                // overhead, and each frame adds four sync widths. For example, 1696 × 1710 gives h
                // = 53; since 53 + 2 is odd, hLineByte = 5. Then tVertical = 44·4 + 1710·58 =
                // 99356, and the rate is 52,250,000 / 99356 = 525.
                uint feByte    = 2u;
                uint syncOffset = 37u;

                uint tdi_x      = (uint)linelen;
                uint tdi_y      = (uint)numlin;

                uint hSyncWidth = syncOffset + 7;
                uint h          = tdi_x / 32;

                // A partial block of 32 pixels counts as a whole block, so widths round up.
                if ((tdi_x % 32) != 0)
                    h++;

                // The overhead is feByte + 2 when h + feByte is even and feByte + 3 when it is
                // odd, so h + hLineByte is always even.
                uint hLineByte  = ((((h + feByte) % 2) == 0) ? (feByte + 2u) : (feByte + 3u));
                uint tVertical   = (hSyncWidth * 4) + tdi_y * (hLineByte + h);

                // All of this is unsigned 32-bit arithmetic with integer division; focFreq × 2000
                // = 52,250,000 fits.
                ulong framerate   = (ulong)(focFreq * 2000u / tVertical);

                return (long)framerate;
            }
            else if (_cameraType == SUPPORTEDCAMERAS.CUBE8)
            {
                // CUBE8 depends only on numlin, and linelen is unused. cisLineFactor × 10^-6 is
                // the per-line term, and the frame counts numlin + 1 lines. For example, numlin
                // 1023 gives 1 / (1024 × 1.188·10^-6), which truncates to 822.
                double axisFreq = 133;
                double axisPeriode = 1 / axisFreq;
                double cisLineFactor = 158 * axisPeriode;

                ulong frametime = ((ulong)(1 / ((numlin + 1) * cisLineFactor * Math.Pow(10, -6))));

                return (long)frametime;
            }

            // Any other camera type reports 0.
            return 0;
        }


        /// <summary>
        /// The function calculates the most height possible frame for a fixed framerate.
        /// Workaround: With the given framerate, the camera seems to tend for bigger deviations from the fps to go down with the resolution - thus the check loop in the original algo had to be modified.
        /// </summary>
        /// <param name="fpsRequired">target frame-rate to achieve(32 bit)</param>
        /// <param name="xRes">target resolution in x(32 bit)</param>
        /// <param name="yRes">target resolution in y(32 bit)</param>
        /// <returns>max y-resolution(64 bit)</returns>
        public long GetMaxResY(uint fpsRequired, uint xRes, uint yRes)
        {
            // This is the inverse of getMaxFramerate: it finds the largest even height that still
            // reaches fpsRequired at width xRes. res starts as yRes, but every camera branch
            // overwrites it, and any other type returns 0.
            long res = yRes;

            // Under decimation, the width is halved before the timing math, and only the CUBE6
            // branch doubles its height result afterwards.
            if(_decimationModeActive)
            {
                xRes /= 2;
                yRes /= 2;
                    
            }
            
            if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
            {
                ulong shutterTime = 0;
                // frametime starts as the required rate; under decimation it is divided by 0.975
                // to undo the reduction applied in getMaxFramerate. An fpsRequired of 0 makes the
                // integer division below throw DivideByZeroException.
                ulong frametime = fpsRequired;
                uint pixelClock = 65600u;

                if(_decimationModeActive)
                    frametime = (ulong)Math.Floor((double)frametime / 0.975);
                    
                shutterTime = 1000000000 / frametime;
                
                // This removes the 8000 that getMaxFramerate adds, floored at 0 so the unsigned
                // value cannot wrap.
                if(shutterTime < 8000)
                    shutterTime = 0;
                else
                    shutterTime -= 8000;

                // The per-row cost repeats get_shutter_time: groups of 24 pixels rounded up, two
                // row times per group, plus 18 row times for readout.
                ulong temp      = xRes / 24u;
                ulong rowTime   = (1000000000 / pixelClock);
                ulong readOutTime   = rowTime * 18;

                if ((xRes % 24u) != 0)
                    temp++;

                // Multiplying by 1000 undoes the division by 1000 in get_shutter_time. For
                // example, 506 fps at width 1280 gives 10^9 / 506 = 1,976,284, minus 8000 =
                // 1,968,284; that times 1000, divided by the row cost of 1,920,618, gives 1024.
                res = ((long)(shutterTime * 1000 / ((rowTime * temp * 2) + (readOutTime))));
                
                // The result is at least 2 rows and always even; after the decimation doubling it
                // is capped at 1024 rows.
                if (res  < 2)
                    res = 2;

                res -= (res % 2);

                if (_decimationModeActive)
                    res *= 2;

                if (res > 1024)
                    res = 1024;

                return res;
            }
            else if (_cameraType == SUPPORTEDCAMERAS.CUBE7)
            {
                //cube7 sensor clock
                uint focFreq    = 26125u;
                uint feByte     = 2u;
                uint syncOffset = 37u;

                uint hSyncWidth = syncOffset + 7;
                // CUBE7 solves tVertical = 4·hSyncWidth + rows·(hLineByte + h) for rows within
                // 52,250,000 / fpsRequired. For example, 525 fps at width 1696 gives 52,250,000 /
                // 525 = 99523, minus 176 = 99347, and 99347 / 58 = 1712.
                uint h          = xRes / 32;

                if ((xRes % 32) != 0)
                    h++;

                uint hLineByte  = (((h + feByte) % 2) == 0) ? (feByte + 2u) : (feByte + 3u);

                res = (focFreq * 2000 / fpsRequired - (hSyncWidth * 4)) / (hLineByte + h) ;
                // The result is rounded down to an even row count; no upper cap is applied for
                // CUBE7.
                res -= (res % 2);

                return res; 
            }
            else if(_cameraType == SUPPORTEDCAMERAS.CUBE8)
            {
                double axisFreq = 133;
                double axisPeriode = 1 / axisFreq;
                double cisLineFactor = 158 * axisPeriode;

                // frametime is the reciprocal of the per-line term, about 841,772. res divides
                // that by fpsRequired and subtracts the one extra line that getMaxFramerate
                // counts. For example, 822 fps gives 841,772 / 822 ≈ 1024.05, truncated to 1024,
                // minus 1 = 1023, which matches the CUBE8 framerate example.
                double frametime = (1 / (cisLineFactor * Math.Pow(10, -6)));

                res = ((long)(frametime / fpsRequired)) - 1;

                return res;
            }

            return 0;
        }

        /// <summary>
        /// Calculates the time for one cmos sensor shutter
        /// </summary>
        /// <param name="xRes">Set resolution</param>
        /// <param name="yRes">Set resolutiuon</param>
        /// <param name="sensorClock">Sensorclock</param>
        /// <returns></returns>
        private ulong get_shutter_time(uint xRes, uint yRes, uint sensorClock)
        {
            // Pixels are read in groups of 24, and a partial group counts as a full one; for
            // example, width 1280 gives 53 full groups plus one partial, so 54.
            ulong temp      = xRes / 24u;
            
            if ((xRes % 24u) != 0)
                    temp++;

            // rowTime is 10^9 / sensorClock in integer division; a clock of 65600 gives 15243.
            ulong rowTime   = (1000000000 / sensorClock);
            ulong readOutTime = rowTime * 18;

            // Each row costs two row times per group plus a fixed 18-row readout. For example,
            // 15243 · 54 · 2 + 274374 = 1,920,618 per row; times 1024 rows, divided by 1000, that
            // gives 1,966,712.
            ulong shutterTime = (yRes) * ((rowTime) * (temp) * 2 + readOutTime);
            shutterTime /= 1000;

            return shutterTime;
        }

        /// <summary>
        /// read out ext Trigger state wit all depending states
        /// </summary>
        /// <returns>in case of failure return -1</returns>
        private int readExternalTriggerState()
        {
            int ret;
            int polarity    = 0;
            bool isExtTrgEnabled = false;

            // Any failed plugin call returns -1 at once. The check box is set before the polarity
            // is read, so a failed polarity read still leaves the check box updated.
            ret = expIsExternalTriggerEnabled(ref isExtTrgEnabled, _pluginID);
            if(ret != (int)AcquisitionStatus.ACQ_STATUS_OK)
                return  -1;

            extTriggerCB.IsChecked = isExtTrgEnabled;

            //read polarity
            ret = expGetExternalTriggerPolarity(ref polarity, _pluginID);
            if(ret != (int)AcquisitionStatus.ACQ_STATUS_OK)
                return  -1;

            // Only polarity 0 or 1 changes the two buttons; any other value keeps the current
            // graphic and still returns 0. The pair encodes polarity: externalIOPolarityBtn1
            // visible means 0 and externalIOPolarityBtn visible means 1, which
            // getExtTriggerPolarity reads back.
            if(polarity >= 0 && polarity <= 1)
            {
                if (polarity == 0)
                {
                    //rising eddge
                    externalIOPolarityBtn.Visibility	= Visibility.Collapsed      ;
                    externalIOPolarityBtn1.Visibility	= Visibility.Visible         ;
                }
                else
                {
                    //falling eddge
                    externalIOPolarityBtn.Visibility	= Visibility.Visible         ;
                    externalIOPolarityBtn1.Visibility	= Visibility.Collapsed       ;
                }
            }

           return 0;
        }

        /// <summary>
        /// trigger event to enable/disable SW init trigger via style xaml file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void extTriggerCB_Click(object sender, RoutedEventArgs e)
        {
            // The check box has already toggled when this runs, and its new state is sent to the
            // plugin. On failure, only an error message is shown, and the check box keeps the
            // clicked state.
            if (extTriggerCB.IsChecked.Value == true)
            {
                //enable initTrigger
                int ret = expEnableExternalTrigger(true, _pluginID);
                if (ret != (int)AcquisitionStatus.ACQ_STATUS_OK)
                   MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " Ext Trg.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                //disable initTrigger
                int ret = expEnableExternalTrigger(false, _pluginID);
                if (ret != (int)AcquisitionStatus.ACQ_STATUS_OK)
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_DISABLE_THE_SELECTED_FEATURE"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " Ext Trg.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// thread safe function to ask if external trigger mode is active
        /// </summary>
        /// <returns>status external trigger mode</returns>
        private bool isExtTriggerActive()
        {
            // Called from another thread, this re-invokes itself synchronously on the UI thread
            // through the Dispatcher, where the check box can be read; the caller blocks until the
            // result returns.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
                return extTriggerCB.IsChecked.Value;
            else
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new isExtTriggerActiveDelegate(isExtTriggerActive));
        }

        /// <summary>
        /// thread safe function to get external trigger polarity
        /// </summary>
        /// <returns>current polarity value</returns>
        private int getExtTriggerPolarity()
        {
            // The polarity is not queried from the plugin; it is read from which of the two
            // buttons is visible.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if(externalIOPolarityBtn1.Visibility == Visibility.Visible)
                    return 0;
                else
                    return 1;
            }

            // Off the UI thread, this returns the value computed by the same method run on the
            // dispatcher.
            return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getExtTriggerPolarityDelegate(getExtTriggerPolarity));
        }

        /// <summary>
        /// thread safe function to set ext trigger state
        /// </summary>
        /// <param name="active"></param>
        private void setExtTriggerState(bool active, int polarity)
        {
            // The plugin is changed first; if enabling or disabling fails, the method returns
            // without touching the check box, polarity or buttons. Off the UI thread, both
            // arguments are forwarded through Dispatcher.Invoke.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                int ret = expEnableExternalTrigger(active, _pluginID);

                if (ret != (int)AcquisitionStatus.ACQ_STATUS_OK)
                    return;

                extTriggerCB.IsChecked = active;

                // Polarity outside 0..1 is skipped, so only the enable state changes. The status
                // of the polarity call is not checked, and the buttons are updated regardless.
                if(polarity >= 0 && polarity <= 1)
                {
                    expSetExternalTriggerPolarity(polarity, _pluginID);

                    if (polarity == 0)
                    {
                        //rising eddge
                        externalIOPolarityBtn.Visibility    = Visibility.Collapsed;
                        externalIOPolarityBtn1.Visibility   = Visibility.Visible;
                    }
                    else
                    {
                        //falling eddge
                        externalIOPolarityBtn.Visibility    = Visibility.Visible;
                        externalIOPolarityBtn1.Visibility   = Visibility.Collapsed;
                    }
                }
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setExtTriggerStateDelegate(setExtTriggerState), active, polarity);            
        }

        /// <summary>
        /// trigger event to change ext trigger polarity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void externalIOPolarityBtn_Click(object sender, RoutedEventArgs e)
        {
            // This toggles based on the current graphic. The visibility swap happens before the
            // plugin call, so on failure the buttons already show the new polarity while the error
            // is reported.
            if(externalIOPolarityBtn.Visibility == Visibility.Collapsed)
            {
                //change graphic
                externalIOPolarityBtn.Visibility    = Visibility.Visible    ;
                externalIOPolarityBtn1.Visibility   = Visibility.Collapsed  ;

                //set polarity to external
                if (expSetExternalTriggerPolarity(1, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_POLARITY"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);  
            }
            else
            {
                //change graphic
                externalIOPolarityBtn.Visibility    = Visibility.Collapsed  ;
                externalIOPolarityBtn1.Visibility   = Visibility.Visible    ;

                //set polarity to internal
                if (expSetExternalTriggerPolarity(0, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_POLARITY"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);           
            }
        }

        /// <summary>
        /// init call to read out current sync in state
        /// </summary>
        /// <returns>sync in state (if fails returns -1)</returns>
        private int readSyncInState()
        {
            // Sync-in follows the readExternalTriggerState pattern and adds a red status label
            // while sync-in is enabled.
            bool syncIn = false;

            //get sync in state
            if (expIsSyncInEnabled(ref syncIn, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                return -1;

            syncInCB.IsChecked = syncIn;
            if (syncIn)
            {
                triggerModusLB.Content = (string)Application.Current.FindResource("Dict_GEV_Msg_Sync_Active");
                triggerModusLB.Foreground = Brushes.Red;
            }
            else
            {
                // Disabling clears only the text; the foreground is left as it was.
                triggerModusLB.Content = "";
            }

            //get polarity
            int polarity = 0;
            // This returns -1 on failure; by then the check box and label have already been
            // updated.
            if (expGetSyncInPolarity(ref polarity, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                return -1;

            // As with the trigger buttons, syncInIOPolarityBtn1 visible means 0 and
            // syncInIOPolarityBtn visible means 1; other values leave the graphic unchanged.
            if(polarity >= 0 && polarity <= 1)
            {
                if (polarity == 0)
                {
                    //rising eddge
                    syncInIOPolarityBtn.Visibility		= Visibility.Collapsed      ;
                    syncInIOPolarityBtn1.Visibility		= Visibility.Visible        ;
                }
                else
                {
                    //falling eddge
                    syncInIOPolarityBtn.Visibility		= Visibility.Visible        ;
                    syncInIOPolarityBtn1.Visibility		= Visibility.Collapsed      ;
                }
            }
           
           return 0;
        }

        /// <summary>
        /// trigger event to enable/disable Sync in feature
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void syncInCB_Click(object sender, RoutedEventArgs e)
        {
            // The label changes only after the plugin accepts the new state. On failure, the
            // method returns after the message, so the label keeps its old text while the check
            // box shows the clicked state.
            if (syncInCB.IsChecked.Value == true)
            {
                //try enable Sync In
                if (expEnableSyncIn(true, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                {
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_ENABLE_THE_SELECTED_FEATURE"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " Sync in", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }             
                triggerModusLB.Content = (string)Application.Current.FindResource("Dict_GEV_Msg_Sync_Active");
                triggerModusLB.Foreground = Brushes.Red;
            }
            else
            {
                //try disable Sync In
                if (expEnableSyncIn(false, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                {
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_DISABLE_THE_SELECTED_FEATURE"), (string)Application.Current.FindResource("Dict_MsgBoxError") + " Sync in", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                triggerModusLB.Content = "";          
            }
        }

        /// <summary>
        /// trigger event to change sync in polarity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void syncInIOPolarityBtn_Click(object sender, RoutedEventArgs e)
        {
            // The graphic is swapped before the plugin call, so a failed call leaves the new
            // graphic in place alongside the error message.
            if (syncInIOPolarityBtn.Visibility == Visibility.Collapsed)
            {
                syncInIOPolarityBtn.Visibility  = Visibility.Visible    ;
                syncInIOPolarityBtn1.Visibility = Visibility.Collapsed  ;

                if (expSetSyncInPolarity(1, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_POLARITY"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                syncInIOPolarityBtn.Visibility  = Visibility.Collapsed  ;
                syncInIOPolarityBtn1.Visibility = Visibility.Visible    ;

                if (expSetSyncInPolarity(0, _pluginID) != (int)AcquisitionStatus.ACQ_STATUS_OK)
                    MessageBox.Show((string)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_POLARITY"), (string)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);     
            }
        }

        /// <summary>
        /// thread safe function to ask if Sync In mode is active
        /// </summary>
        /// <returns>status sync in</returns>
        private bool isSyncInActive()
        {
            // Off the UI thread, this is re-run synchronously on the dispatcher to read the check
            // box.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
                return syncInCB.IsChecked.Value;
            else
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new isSyncInActiveDelegate(isSyncInActive));
        }

        /// <summary>
        /// thread safe function to ask if Sync In polarity
        /// </summary>
        /// <returns>polarity sync in</returns>
        private int getSyncInPolarity()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // The polarity comes from the visible button, as in getExtTriggerPolarity.
                if(syncInIOPolarityBtn1.Visibility == Visibility.Visible)
                    return 0;
                else
                    return 1;
            }
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getSyncInPolarityDelegate(getSyncInPolarity));
        }
    }
}
