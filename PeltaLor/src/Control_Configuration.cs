/*
 * Loads a camera profile from an XML file onto the connected device, writes the control's and
 * device's current settings back to such a file, stores GigE stream parameters in an INI section
 * keyed by the NIC MAC address, and keeps the autosave frame range on the trigger slider in step
 * with two text boxes. loadConfiguration first parses every value into locals, with -1 marking a
 * value that was not read, and only after parsing succeeds does it stop the update timer and push
 * values to the device. A file that fails to parse therefore returns -1 before any ROI, timing or
 * recording setting reaches the device. saveConfiguration writes the element names
 * loadConfiguration reads, and writes optional groups only when they apply, which matches the
 * presence checks on load. The two autosave helpers raise _setValues around their slider calls and
 * then pass the slider's possibly adjusted values to setSelectionRange.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;
using System.IO;
using System.Reflection;


using PluginInterface;

//DLL imports
using SliderRangeControl;
using XMLHelper;
using IniHelper;


namespace PeltaLor
{
    /// <summary>
    /// Interaction logic for Control.xaml
    /// </summary>
    /// 
    public partial class Control : UserControl, ICameraPlugin
    {
        /// <summary>
        /// Turns the number typed into toFrameTB, counted as frames after the trigger, into an
        /// absolute end index on the slider while keeping the current selection start. If the box
        /// holds no valid integer, the count is derived from the slider's current end, so the range
        /// stays put: with the trigger at 99 and the slider ending at 180, endFrame becomes 180 -
        /// 100 = 80 and the end index is rebuilt as 100 + 80 = 180.
        /// </summary>
        private void setAutoSaveEndFrame()
        {
            //is there any valid value in the textbox convertable to integer?
            int endFrame = 0;
            try
            {
                // Convert.ToInt32 throws on empty, non-numeric or out-of-range text, and each of
                // these lands in the catch below.
                endFrame = Convert.ToInt32(toFrameTB.Text);
            }
            catch (Exception) //no valid value there
            {
                int start = 0, end = 0;
                triggerPosSLD.getSelectedRange(ref start, ref end);

                endFrame = end - (_currentTriggerPosition + 1);
            }

            //get the current start value
            int startframe = _currentSelectionStart;
            //calculate the end frame index
            int endFrameIndex = _currentTriggerPosition + 1 + endFrame;

            // The flag must be raised before setRangeSelection and lowered only after
            // setSelectionRange has received the adjusted pair.
            _setValues = true; //prevent the interdependence calculation of start- and endframe

            // Example: trigger at 99 and 50 typed give an end index of 150. The slider may still
            // move it, which is why setSelectionRange below receives the values returned here
            // rather than the typed ones.
            triggerPosSLD.setRangeSelection(ref startframe, ref endFrameIndex);
            //slider has adjusted the values in case of skip +1frame. So I have to make sure that what the
            //user has entered is reflected here.
            setSelectionRange(startframe, endFrameIndex);

            _setValues = false;
        }

        /// <summary>
        /// Pressing Return applies the total image count immediately. Leaving the box does the same
        /// through the focus handler below, so both paths end in setAutosaveFrames.
        /// </summary>
        private void totalImagesTB_KeyDown(object sender, KeyEventArgs e)
        {
            //enter catched
            if (e.Key == Key.Return)
            {
                setAutosaveFrames();
            }
        }

        private void totalImagesTB_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            setAutosaveFrames();
        }

        /// <summary>
        /// Centres a block of frames, sized by totalImagesTB, on the frame after the trigger and
        /// writes it to the slider. If the slider clamped only one side, the block is shifted so
        /// the requested count is kept.
        /// </summary>
        private void setAutosaveFrames()
        {
            //is there any valid value in the textbox convertable to integer?
            int totalImageCount = 0;
            try
            {
                // Empty or non-numeric text falls back to _maxRecordFrames. A zero or negative
                // number is lifted to 1 just below.
                totalImageCount = Convert.ToInt32(totalImagesTB.Text);
            }
            catch (Exception) //no valid value there
            {
                totalImageCount = _maxRecordFrames;
            }

            //at least one frame
            if (totalImageCount < 1) totalImageCount = 1;

            //split the total count evenly around the trigger position
            int idealNuminStackPreTrigger = (_currentTriggerPosition + 1) - totalImageCount / 2;
            // Integer halving: a trigger at 99 and 10 images give 100 - 5 = 95 and 100 + 5 = 105.
            int idealNuminStackPostTrigger = (_currentTriggerPosition + 1) + totalImageCount / 2;

            int startFrame = idealNuminStackPreTrigger;
            int endFrame = idealNuminStackPostTrigger;

            _setValues = true; //prevent the interdependence calculation of start- and endframe

            triggerPosSLD.setRangeSelection(ref startFrame, ref endFrame);

            // Only the start moved, so the slider clamped the low side, and the end is recomputed
            // from the clamped start to keep the count. Example: a trigger at 3 and 20 images give
            // -6..14; if the slider returns a start of 0, the end becomes 20 and the pair is
            // submitted again.
            if (startFrame != idealNuminStackPreTrigger &&
                endFrame == idealNuminStackPostTrigger)
            {
                endFrame = startFrame + totalImageCount;
                triggerPosSLD.setRangeSelection(ref startFrame, ref endFrame);
            }
            else if (endFrame != idealNuminStackPostTrigger &&
                startFrame == idealNuminStackPreTrigger)
            {
                // Mirror case: only the end was clamped, so the start is pulled back by the full
                // count from the clamped end.
                startFrame = endFrame - totalImageCount;
                triggerPosSLD.setRangeSelection(ref startFrame, ref endFrame);
            }
            else
            {
                // Either neither side moved, or both did and the range is clamped at both ends;
                // the pair already returned is submitted once more as it is.
                triggerPosSLD.setRangeSelection(ref startFrame, ref endFrame);

            }


            //slider has adjusted the values in case of skip +1frame. So I have to make sure that what the
            //user has entered is reflected here.
            setSelectionRange(startFrame, endFrame);

            _setValues = false;
        }
        /// <summary>
        /// Applies a saved profile to the device. It returns 1 when no device is connected or the
        /// user chooses to keep a recorded sequence. It returns -1 when the current ROI cannot be
        /// read back, or when the file is missing, cannot be opened or fails to parse. It returns 0
        /// after the settings were pushed. isStartupProfile selects which check decides whether a
        /// recording would be lost.
        /// </summary>
        public int loadConfiguration(string fileName, bool isStartupProfile)
        {

            // Called off the UI thread, the method re-enters itself synchronously through the
            // dispatcher and passes the inner return code back. Everything below therefore runs on
            // the thread that owns the controls and the message boxes.
            if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                return (int)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new loadConfigurationDelegate(loadConfiguration), fileName, isStartupProfile);
            }
            else
            {



                if (!_connected || _connectionToDeviceLost)
                    return 1;

                bool invalidate = false;
                // Defaults to Yes, so with _disableWarnings set no box is shown and loading goes
                // on as if the user had agreed.
                MessageBoxResult mBoxResult = MessageBoxResult.Yes;

                //erase sequence currently available?
                if (!isStartupProfile)
                {
                    //erase sequence currently available?
                    if (_recordAvailable == true)
                    {
                        if (_disableWarnings == false) mBoxResult = MessageBox.Show((string)(Application.Current.FindResource("Dict_GEV_MsgBox_ERASE_RECORDED_SEQUENCE")), (string)(Application.Current.FindResource("Dict_MsgBoxWarning")), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                        if (mBoxResult == MessageBoxResult.No) return 1;
                        _recordAvailable = false;
                        invalidate = true;

                        if (invalidate) //invalidate visibility of playercontrols
                        {
                            // Tells the host, with this plugin's ID, that the recording is gone,
                            // so the player controls can be invalidated.
                            internalStorageInvalidateHandler(null, new InvalidationArgs(true, _pluginID));
                        }

                    }
                }
                else if (recordedSequenceAvailable() == true)
                {
                    // At startup the check asks recordedSequenceAvailable() instead of the
                    // _recordAvailable flag, and no invalidation is sent.
                    if (_disableWarnings == false) mBoxResult = MessageBox.Show((string)(Application.Current.FindResource("Dict_GEV_MsgBox_ERASE_RECORDED_SEQUENCE")), (string)(Application.Current.FindResource("Dict_MsgBoxWarning")), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (mBoxResult == MessageBoxResult.No) return 1;
                    _recordAvailable = false;
                }



                //deactivate light mode
                if (isLowLightActive()) activateLowLightMode(false);


                //deactivate max shuttermode
                if (isMaxShutterActive()) activateMaxShutter(false);

                //store current values
                if (expGetWidth(ref _imageWidth, _pluginID) != 0)
                    return -1;
                // Together with the width read just above, height and offsets are stored into the
                // fields that saveConfiguration writes as the ROI. Any failed read returns -1
                // before the file is opened.
                if (expGetHeight(ref _imageHeight, _pluginID) != 0)
                    return -1;
                if (expGetOffset(ref _offsetX, ref _offsetY, _pluginID) != 0)
                    return -1;

                // -1 marks a value not read from the file, and the apply phase below skips any
                // setting still holding it. Flags, Bayer factors and analog values start at
                // neutral defaults instead.
                int offsetX = -1, offsetY = -1, width = -1, height = -1;
                int framerate = -1, shuttertime = -1, blackLevel = -1;
                double gain = -1;

                int slopeMode = -1, slopeValue = -1, burstCount = -1;
                int singleRecordMode = -1, recordSequences = -1, trailerCount = -1;

                int grayVal = -1, changeVal = -1, triggerTop = -1, triggerLeft = -1, triggerWidth = -1, triggerHeight = -1;

                bool b_triggerActive = false;

                bool color = false;
                double bayerRed = 1.0, bayerGreen = 1.0, bayerBlue = 1.0;

                bool centerRoi = false, doSingle = false;
                bool quadMode = false;

                bool b_extTrigger = false, extTriggerState = false; int extTriggerValue = 0;
                bool b_syncIn = false, syncInState = false; int syncInValue = 0;
                bool b_syncOut = false; int syncOutType = 0, syncOutPolarity = 0;
                double analogA = 1, analogB = 0; string analogUnit = "", analogFormat = "";
                bool b_irigb = false;

                bool b_autoSave = false;
                string autoSaveFolderPath = "";
                string autosaveFormat = "";
                int preTrigFrames = 0;
                int postTrigFrames = 0;

                bool b_maxShutter = false;

                // A missing file returns -1 without opening the XML document.
                FileInfo fi = new FileInfo(fileName);
                if (!fi.Exists)
                    return -1;

                if (XMLHelper.XMLHelper.openDocument(fileName, XMLHelper.XMLHelper.OpenMethod.READ) != 0)
                {
                    return -1;
                }



                // val is shared by every read. Elements read without checking getElement's return
                // code are treated as required: any exception from their conversions jumps to the
                // catch, and the whole load returns -1. Elements read under a check for 0 are
                // optional, so files without them still load.
                string val;
                try
                {

                    val = "";
                    XMLHelper.XMLHelper.getElement("Device", "OffsetX", ref val); offsetX = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "OffsetY", ref val); offsetY = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "Width", ref val); width = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "Height", ref val); height = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "CenterROI", ref val); centerRoi = Convert.ToBoolean(val);

                    XMLHelper.XMLHelper.getElement("Device", "Framerate", ref val); framerate = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "Shuttertime", ref val); shuttertime = Convert.ToInt32(val);

                    if (XMLHelper.XMLHelper.getElement("Device", "MaxShutter", ref val) == 0) b_maxShutter = Convert.ToBoolean(val);

                    XMLHelper.XMLHelper.getElement("Device", "Blacklevel", ref val); blackLevel = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "Gain", ref val); gain = Convert.ToDouble(val);
                    XMLHelper.XMLHelper.getElement("Device", "SlopeMode", ref val); slopeMode = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "SlopeValue", ref val); slopeValue = Convert.ToInt32(val);

                    // Gamma is reset to 1.0 so that a file without gamma elements leaves neutral
                    // gamma. Unlike most values, these fields are written during parsing, not in
                    // the apply phase.
                    _currentGammaRed = 1.0;
                    _currentGammaGreen = 1.0;
                    _currentGammaBlue = 1.0;

                    XMLHelper.XMLHelper.getElement("Device", "Color", ref val); color = Convert.ToBoolean(val);

                    // Colour files carry separate Bayer and gamma values per channel. Monochrome
                    // files carry one Gamma that is copied to all three channels, and their Bayer
                    // factors stay 1.0.
                    if (color)
                    {
                        if (XMLHelper.XMLHelper.getElement("Device", "BayerRed", ref val) == 0) bayerRed = Convert.ToDouble(val);
                        if (XMLHelper.XMLHelper.getElement("Device", "BayerGreen", ref val) == 0) bayerGreen = Convert.ToDouble(val);
                        if (XMLHelper.XMLHelper.getElement("Device", "BayerBlue", ref val) == 0) bayerBlue = Convert.ToDouble(val);

                        if (XMLHelper.XMLHelper.getElement("Device", "GammaRed", ref val) == 0) this._currentGammaRed = Convert.ToDouble(val);
                        if (XMLHelper.XMLHelper.getElement("Device", "GammaGreen", ref val) == 0) this._currentGammaGreen = Convert.ToDouble(val);
                        if (XMLHelper.XMLHelper.getElement("Device", "GammaBlue", ref val) == 0) this._currentGammaBlue = Convert.ToDouble(val);
                    }
                    else
                    {
                        if (XMLHelper.XMLHelper.getElement("Device", "Gamma", ref val) == 0)
                        {
                            this._currentGammaRed = Convert.ToDouble(val);
                            this._currentGammaGreen = Convert.ToDouble(val);
                            this._currentGammaBlue = Convert.ToDouble(val);
                        }
                    }

                    XMLHelper.XMLHelper.getElement("Device", "AnalogA", ref val); analogA = Convert.ToDouble(val);
                    XMLHelper.XMLHelper.getElement("Device", "AnalogB", ref val); analogB = Convert.ToDouble(val);
                    XMLHelper.XMLHelper.getElement("Device", "AnalogUnit", ref val); analogUnit = val;
                    XMLHelper.XMLHelper.getElement("Device", "AnalogFormat", ref val); analogFormat = val;


                    XMLHelper.XMLHelper.getElement("Device", "QuadMode", ref val); quadMode = Convert.ToBoolean(val);

                    // _fpsisFixed and _viewTemperature go straight into fields; the temperature
                    // view is applied from the field further down.
                    XMLHelper.XMLHelper.getElement("Device", "FixFrameRateMode", ref val); _fpsisFixed = Convert.ToInt32(val);
                    XMLHelper.XMLHelper.getElement("Device", "ViewTemperature", ref val); _viewTemperature = Convert.ToBoolean(val);

                    XMLHelper.XMLHelper.getElement("Device", "TriggerActive", ref val);
                    // Assignment inside the condition: b_triggerActive takes the parsed flag, and
                    // the six trigger values are read only when it is true. Otherwise they stay -1
                    // and the frame trigger is disabled below.
                    if (b_triggerActive = Convert.ToBoolean(val))
                    {
                        XMLHelper.XMLHelper.getElement("Device", "GrayValue", ref val); grayVal = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "ChangeValue", ref val); changeVal = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "TriggerTop", ref val); triggerTop = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "TriggerLeft", ref val); triggerLeft = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "TriggerWidth", ref val); triggerWidth = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "TriggerHeight", ref val); triggerHeight = Convert.ToInt32(val);
                    }


                    //is the doc a new one with support of external trigger?
                    if (XMLHelper.XMLHelper.getElement("Device", "ExtTriggerActive", ref val) == 0)
                    {
                        // The element's presence, not its value, sets b_extTrigger. The apply
                        // phase touches external trigger, sync in and sync out only for the groups
                        // present in the file.
                        b_extTrigger = true; //yeah
                        extTriggerState = Convert.ToBoolean(val);
                        XMLHelper.XMLHelper.getElement("Device", "ExtTriggerPolarity", ref val); extTriggerValue = Convert.ToInt32(val);
                    }

                    //is the doc a new one with support of sync input?
                    if (XMLHelper.XMLHelper.getElement("Device", "SyncInActive", ref val) == 0)
                    {
                        b_syncIn = true; //yeah
                        syncInState = Convert.ToBoolean(val);
                        XMLHelper.XMLHelper.getElement("Device", "SyncInPolarity", ref val); syncInValue = Convert.ToInt32(val);
                    }

                    //is the doc a new one with support of sync output?
                    if (XMLHelper.XMLHelper.getElement("Device", "SyncOutMode", ref val) == 0)
                    {
                        b_syncOut = true; //yeah
                        syncOutType = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "SyncOutPolarity", ref val); syncOutPolarity = Convert.ToInt32(val);
                    }

                    XMLHelper.XMLHelper.getElement("Device", "RecordMode", ref val);
                    // Only the exact strings Single and Ring are recognised. Any other value
                    // leaves both parameter sets at -1, so the device's record mode is left
                    // unchanged.
                    if (val == "Single")
                    {
                        doSingle = true;
                        XMLHelper.XMLHelper.getElement("Device", "SingleRecordMode", ref val); singleRecordMode = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "BurstCount", ref val); burstCount = Convert.ToInt32(val);
                    }
                    else if (val == "Ring")
                    {
                        XMLHelper.XMLHelper.getElement("Device", "RecordSequences", ref val); recordSequences = Convert.ToInt32(val);
                        XMLHelper.XMLHelper.getElement("Device", "TrailerCount", ref val); trailerCount = Convert.ToInt32(val);
                    }

                    if (XMLHelper.XMLHelper.getElement("Device", "AutoSave", ref val) == 0)
                    {
                        // Autosave details are read only when the AutoSave element exists and is
                        // true. This matches saveConfiguration, which writes them only while
                        // autosave is active.
                        if (b_autoSave = Convert.ToBoolean(val))
                        {
                            XMLHelper.XMLHelper.getElement("Device", "FramesBeforeTrigger", ref val);
                            preTrigFrames = Convert.ToInt32(val);

                            XMLHelper.XMLHelper.getElement("Device", "FramesAfterTrigger", ref val);
                            postTrigFrames = Convert.ToInt32(val);

                            XMLHelper.XMLHelper.getElement("Device", "AutoSaveDirectory", ref val);
                            autoSaveFolderPath = val;

                            XMLHelper.XMLHelper.getElement("Device", "AutoSaveFormat", ref val);
                            autosaveFormat = val;
                        }
                    }

                    if (XMLHelper.XMLHelper.getElement("Device", "IRIGBEnabled", ref val) == 0)
                    {
                        b_irigb = Convert.ToBoolean(val);
                    }

                }
                catch (Exception)
                {
                    return -1;
                }


                // The update timer is stopped before any setting is pushed to the device.
                stopUpdateTimer();


                //===================================

                //The next block completly changes CMOS-Chip configuration. Parameters like offsets, ROI and
                //Exposure time have to be recomputed and set.


                bool decModeActive = false;
                // The device is asked for its actual decimation state. If that already matches the
                // file, only _decimationModeActive is synchronised; otherwise enableDecimationMode
                // switches the sensor.
                expIsDecimationModeEnabled(ref decModeActive, _pluginID);

                if (quadMode)
                {
                    if (!decModeActive)
                    {
                        enableDecimationMode(true);
                    }
                    else
                    {
                        this._decimationModeActive = true;
                    }
                }
                else
                {
                    if (decModeActive)
                    {
                        enableDecimationMode(false);
                    }
                    else
                    {
                        this._decimationModeActive = false;
                    }
                }

                // The ROI is applied only when all four values were read. In decimation mode the
                // file's width and height are doubled for checkRoiValues and halved again
                // afterwards, with offsets untouched: a width of 640 is checked as 1280 and sent
                // as 640.
                if (offsetX != -1 && offsetY != -1 && width != -1 && height != -1)
                {
                    if (_decimationModeActive)
                    {
                        width *= 2;
                        height *= 2;
                    }

                    //check if the input is valid; if not --> reset to max.
                    checkRoiValues(ref offsetX, ref offsetY, ref width, ref height);

                    if (_decimationModeActive)
                    {
                        width /= 2;
                        height /= 2;
                    }

                    //call change ROI function
                    setROIToCam(ref offsetX, ref offsetY, ref width, ref height);
                }

                // Only the frame rate also updates its field here; the other values go straight to
                // the device or through helpers.
                if (framerate != -1)
                {
                    _currentFrameRate = framerate;
                    expSetFrameRate(_currentFrameRate, _pluginID);
                }

                if (shuttertime != -1)
                {

                    expSetExposureTime(shuttertime, _pluginID);
                }

                if (gain != -1)
                {
                    setDigitalGainValue(gain);
                }

                if (blackLevel != -1)
                {
                    expSetBlacklevel(blackLevel, _pluginID);
                }

                // Slope settings need both values. A mode above 2 is reset to 0, and the dual
                // slope value is sent only for a non-zero mode; initMultipleSlopes then runs with
                // the possibly reset mode.
                if (slopeMode != -1 && slopeValue != -1)
                {
                    //is the value scale for single slope available
                    if (slopeMode > 2)
                    {
                        slopeMode = 0;
                    }

                    expSetMultipleSlopeMode(slopeMode, _pluginID);
                    if (slopeMode != 0)
                    {
                        expSetMultipleSlopeDual(slopeValue, _pluginID);
                    }
                    initMultipleSlopes(slopeMode);
                }

                // The frame trigger is enabled only when the file had it active and all six region
                // and threshold values were read. In every other case it is switched off.
                if (b_triggerActive && grayVal != -1 && changeVal != -1 && triggerTop != -1 &&
                    triggerLeft != -1 && triggerWidth != -1 && triggerHeight != -1)
                {
                    expEnableFrameTrigger(true, _pluginID);
                    expSetFrameTrigger(triggerTop, triggerLeft, triggerWidth, triggerHeight, changeVal, grayVal, _pluginID);
                }
                else
                {
                    expEnableFrameTrigger(false, _pluginID);
                }

                //recording mode
                if (doSingle && singleRecordMode != -1)
                {
                    expSetRecordMode((int)RecordMode.SINGLE, _pluginID);
                    switch (singleRecordMode)
                    {
                        // RECORDUNTILEND clears the burst count to 0. BURSTTRIGGER needs a burst count from the
                        // file and does nothing without one.
                        case (int)(SingleRecordMode.RECORDUNTILEND):
                            expSetSingleSettingRecordWhileTrigger(false, _pluginID);
                            expSetSingleSettingRecordBurstCnt(0, _pluginID);
                            break;
                        case (int)(SingleRecordMode.RECORDWHILETRIGGER):
                            expSetSingleSettingRecordWhileTrigger(true, _pluginID);
                            break;
                        case (int)(SingleRecordMode.BURSTTRIGGER):
                            if (burstCount == -1) break;
                            expSetSingleSettingRecordWhileTrigger(false, _pluginID);
                            expSetSingleSettingRecordBurstCnt(burstCount, _pluginID);
                            break;
                        // An unknown mode number leaves the single-record sub-settings as they
                        // were, although the record mode itself has already been set to SINGLE.
                        default:
                            break;

                    }


                }
                else if (!doSingle && recordSequences != -1 && trailerCount != -1)
                {

                    // Ring mode is applied only when both RecordSequences and TrailerCount were
                    // read.
                    expSetRecordMode((int)RecordMode.RING, _pluginID);
                    expSetNumberOfRecordSequences(recordSequences, _pluginID);
                    expSetTrailerCounter(trailerCount, _pluginID);

                }



                // IRIG-B is switched on or off only when the device reports it available; if the
                // query fails or the feature is absent, nothing is sent. A file without
                // IRIGBEnabled falls into the off branch.
                if (b_irigb)
                {
                    bool irigbAvailable = false;
                    if (expIsIRIGBAvailable(ref irigbAvailable, _pluginID) == 0)
                    {
                        if (irigbAvailable) expSetIRIGBState(true, _pluginID);
                    }
                }
                else
                {
                    bool irigbAvailable = false;
                    if (expIsIRIGBAvailable(ref irigbAvailable, _pluginID) == 0)
                    {
                        if (irigbAvailable) expSetIRIGBState(false, _pluginID);
                    }
                }

                //View temperature state -> doesn't block livemode
                if (_viewTemperature)
                {
                    // The checkbox and the temperature view both follow the _viewTemperature value
                    // read from the file.
                    this.temperatureCB.IsChecked = true;
                }
                else
                {
                    this.temperatureCB.IsChecked = false;
                }
                enableTemperatureView(this._viewTemperature);

                // Colour information is sent for every profile; for a monochrome file the Bayer
                // factors are the 1.0 defaults.
                expSetColorInformation(bayerRed, bayerGreen, bayerBlue, _pluginID);

                setAnalogInputValues(analogA, analogB, analogUnit, analogFormat);

                checkCenterRoi(centerRoi);

                // These three groups are applied only if their elements were present, so a file
                // without them leaves the device's current external trigger and sync settings in
                // place.
                if (b_extTrigger)
                {
                    setExtTriggerState(extTriggerState, extTriggerValue);
                }
                if (b_syncIn)
                {
                    setSyncInState(syncInState, syncInValue);
                }
                if (b_syncOut)
                {
                    setSyncOutState(syncOutType, syncOutPolarity);
                }

                // refreshSettings runs after all device values are set and before autosave and max
                // shutter are restored.
                refreshSettings();

                if (b_autoSave)
                {
                    enableAutoSave(true);
                    setAutoSaveState(autoSaveFolderPath, autosaveFormat, preTrigFrames, postTrigFrames);
                }

                // Max shutter, switched off before parsing, is turned back on last, and only when
                // the file asks for it.
                if (b_maxShutter) activateMaxShutter(true);

                return 0;
            }

        }


        /// <summary>
        /// Writes a new profile document: device identity metadata, then the setting elements
        /// loadConfiguration reads. Returns -1 if the document cannot be created or saved,
        /// otherwise 0. Values come mostly from this control's fields and helper getters; colour
        /// and Bayer data are queried from the device at save time.
        /// </summary>
        public int saveConfiguration(string fileName)
        {

            if(XMLHelper.XMLHelper.openDocument(fileName, XMLHelper.XMLHelper.OpenMethod.WRITE_NEW) != 0)
            {
                return -1;
            }

            CameraInformation camInfo = new CameraInformation();
            getCameraInformation(ref camInfo);

            // The header elements through MacAddressNIC are informational, and loadConfiguration
            // reads none of them.
            XMLHelper.XMLHelper.writeElement("Device", "DeviceType", "GIGE");
            XMLHelper.XMLHelper.writeElement("Device", "Time", DateTime.Now.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "Version", (string)Application.Current.Properties["AppVersion"]);
            XMLHelper.XMLHelper.writeElement("Device", "Title", (string)Application.Current.Properties["AppTitle"]);
            XMLHelper.XMLHelper.writeElement("Device", "Serial", camInfo.m_Serial);
            XMLHelper.XMLHelper.writeElement("Device", "Firmware", camInfo.m_CameraVersion);
            XMLHelper.XMLHelper.writeElement("Device", "GEVVersion", camInfo.m_GigEVersion);
            XMLHelper.XMLHelper.writeElement("Device", "RAM", camInfo.m_AvailableRAM);
            XMLHelper.XMLHelper.writeElement("Device", "Features", camInfo.m_AvailableFeatures);
            XMLHelper.XMLHelper.writeElement("Device", "Model", camInfo.m_Model);
            XMLHelper.XMLHelper.writeElement("Device", "Manufacturer", camInfo.m_Manufacturer);
            XMLHelper.XMLHelper.writeElement("Device", "IPAddress", camInfo.m_IPAdress);
            XMLHelper.XMLHelper.writeElement("Device", "MacAddress", camInfo.m_MACAdress);
            XMLHelper.XMLHelper.writeElement("Device", "IPAddressNIC", camInfo.m_IPAdressNIC);
            XMLHelper.XMLHelper.writeElement("Device", "MacAddressNIC", this._macAddressNIC);

            // The ROI is written from _offsetX, _offsetY, _imageWidth and _imageHeight, the fields
            // loadConfiguration refreshes from the device before applying a profile.
            XMLHelper.XMLHelper.writeElement("Device", "OffsetX", _offsetX.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "OffsetY", _offsetY.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "Width", _imageWidth.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "Height", _imageHeight.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "Framerate", _currentFrameRate.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "Shuttertime", _currentShuttertime.ToString());

            // Max Frame Rate Shutter ON or OFF
            XMLHelper.XMLHelper.writeElement("Device", "MaxShutter", isMaxShutterActive().ToString());

            XMLHelper.XMLHelper.writeElement("Device", "Blacklevel", _currentBlacklevel.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "Gain", _currentDigitalGain.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "SlopeMode", _currentMultipleSlopeMode.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "SlopeValue", _currentDualSlopeValue.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "QuadMode", this._decimationModeActive.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "CenterROI", isCenterRoiChecked().ToString());
            XMLHelper.XMLHelper.writeElement("Device", "FixFrameRateMode", _fpsisFixed.ToString());

            // TriggerActive is always written and the six trigger values only when it is true,
            // which is all loadConfiguration needs, since it reads them only in that case.
            XMLHelper.XMLHelper.writeElement("Device", "TriggerActive", this._frameTriggerActivated.ToString());

            if (_frameTriggerActivated)
            {
                XMLHelper.XMLHelper.writeElement("Device", "GrayValue", this._grayVal.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "ChangeValue", this._changeVal.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "TriggerTop", this._triggerTop.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "TriggerLeft", this._triggerLeft.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "TriggerWidth", this._triggerWidth.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "TriggerHeight", this._triggerHeight.ToString());
            }
            // The external trigger and sync elements are always written, so files from this method
            // pass every presence check on load.
            XMLHelper.XMLHelper.writeElement("Device", "ExtTriggerActive", isExtTriggerActive().ToString());
            XMLHelper.XMLHelper.writeElement("Device", "ExtTriggerPolarity", getExtTriggerPolarity().ToString());
            XMLHelper.XMLHelper.writeElement("Device", "SyncInActive", isSyncInActive().ToString());
            XMLHelper.XMLHelper.writeElement("Device", "SyncInPolarity", getSyncInPolarity().ToString());
            XMLHelper.XMLHelper.writeElement("Device", "SyncOutMode", getSyncOutState().ToString());
            XMLHelper.XMLHelper.writeElement("Device", "SyncOutPolarity", getSyncOutPolarity().ToString());

            // No RecordMode element is written for a mode other than SINGLE or RING. On load, a
            // value other than Single or Ring leaves the device's record mode untouched.
            if (this._recordMode == RecordMode.SINGLE)
            {
                XMLHelper.XMLHelper.writeElement("Device", "RecordMode", "Single");
                XMLHelper.XMLHelper.writeElement("Device", "SingleRecordMode", ((int)_singleRecordMode).ToString());
                XMLHelper.XMLHelper.writeElement("Device", "BurstCount", _currentBurstCount.ToString());
            }
            else if (this._recordMode == RecordMode.RING)
            {
                XMLHelper.XMLHelper.writeElement("Device", "RecordMode", "Ring");
                XMLHelper.XMLHelper.writeElement("Device", "RecordSequences", _currentNumberOfRecordSequences.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "TrailerCount", _currentTrailerCounter.ToString());
            }

            bool autoSaveActive = false;
            string directory = "", fileExtension = "";
            Int64 preTrigFrames = 0, postTrigFrames = 0;
            // The autosave details are written only while autosave is active, matching the
            // AutoSave check in loadConfiguration.
            getAutoSaveState(ref autoSaveActive, ref directory, ref fileExtension, ref preTrigFrames, ref postTrigFrames);

            XMLHelper.XMLHelper.writeElement("Device", "AutoSave", autoSaveActive.ToString());

            if (autoSaveActive == true)
            {
                XMLHelper.XMLHelper.writeElement("Device", "AutoSaveDirectory", directory.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "AutoSaveFormat", fileExtension.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "FramesBeforeTrigger", preTrigFrames.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "FramesAfterTrigger", postTrigFrames.ToString());
            }

            XMLHelper.XMLHelper.writeElement("Device", "AnalogA", _analogInputA.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "AnalogB", _analogInputB.ToString());
            XMLHelper.XMLHelper.writeElement("Device", "AnalogUnit", _analogInputUnit);
            XMLHelper.XMLHelper.writeElement("Device", "AnalogFormat", _analogFormat);
            // IRIGBEnabled is omitted when the device lacks IRIG-B. loadConfiguration then takes
            // the disable branch, which it applies only if the device reports the feature.
            if (_isIRIGBAvailable)
            {
                XMLHelper.XMLHelper.writeElement("Device", "IRIGBEnabled", _isIRIGBEnabled.ToString());
            }
            XMLHelper.XMLHelper.writeElement("Device", "ViewTemperature", _viewTemperature.ToString());

               bool color = false;
            double bayerRed = 1.0, bayerGreen = 1.0, bayerBlue = 1.0;

            // The device's own colour flag, not a stored one, decides between per-channel values
            // and the single Gamma element.
            expGetColorInformation(ref color, ref bayerRed, ref bayerGreen, ref bayerBlue, _pluginID);

            XMLHelper.XMLHelper.writeElement("Device", "Color", color.ToString());

            if (color)
            {
                XMLHelper.XMLHelper.writeElement("Device", "BayerRed", bayerRed.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "BayerGreen", bayerGreen.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "BayerBlue", bayerBlue.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "GammaRed", this._currentGammaRed.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "GammaGreen", this._currentGammaGreen.ToString());
                XMLHelper.XMLHelper.writeElement("Device", "GammaBlue", this._currentGammaBlue.ToString());
            }
            else
            {
                // Monochrome profiles store only the red gamma, and loadConfiguration copies it
                // back to all three channels.
                XMLHelper.XMLHelper.writeElement("Device", "Gamma", this._currentGammaRed.ToString());
            }

            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            FileInfo file = new FileInfo(thisExe.Location);

            // Nothing reaches the file until saveDocument; a failure here returns -1.
            if (XMLHelper.XMLHelper.saveDocument(fileName) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Copies GigE stream parameters from the device into MFGGB.ini under the application data
        /// path, in a section named by _macAddressNIC. Each parameter is written only when
        /// expGetStreamParam returns 0, so a failed query leaves that key as it already was in the
        /// file. BlockTransferMode, RequestMode and AutoSaveDir are always written, and the method
        /// always returns 0.
        /// </summary>
        public int saveStreamSettings()
        {
            string appDataPath = (string)Application.Current.Properties["AppDataPath"];
            string iniFileName = appDataPath + "\\MFGGB.ini";

            IniFile mfggbIni = new IniFile(iniFileName);

            // val is reused across queries, but it is written only right after a successful read,
            // so a stale value never lands under another key.
            int val = 0;
            int ret = 0;
            ret = expGetStreamParam("FirstPacketTimeout", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "FirstPacketTimeout", val.ToString());
            }
            ret = expGetStreamParam("PacketTimeout", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "PacketTimeout", val.ToString());
            }
            ret = expGetStreamParam("RequestTimeout", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "RequestTimeout", val.ToString());
            }
            ret = expGetStreamParam("DefaultImageTimeout", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "DefaultImageTimeout", val.ToString());
            }
            ret = expGetStreamParam("AnswerTimeout", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "AnswerTimeout", val.ToString());
            }
            ret = expGetStreamParam("HeartbeatTimeout", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "HeartbeatTimeout", val.ToString());
            }
            ret = expGetStreamParam("HeartbeatInterval", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "HeartbeatInterval", val.ToString());
            }
            ret = expGetStreamParam("GevSCPSPacketSize", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "GevSCPSPacketSize", val.ToString());
            }
            ret = expGetStreamParam("DefaultInterPacketDelay", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "DefaultInterPacketDelay", val.ToString());
            }
            ret = expGetStreamParam("OutputInterPacketDelay", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "OutputInterPacketDelay", val.ToString());
            }
            ret = expGetStreamParam("MaximumPendingResends", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "MaximumPendingResends", val.ToString());
            }

            mfggbIni.IniWriteValue(_macAddressNIC, "BlockTransferMode", _internalBlockTransferActive.ToString());

            mfggbIni.IniWriteValue(_macAddressNIC, "RequestMode", _RequestMode.ToString());

            // The DefaultOutputDataRate parameter is stored under the key OutputDataRate.
            ret = expGetStreamParam("DefaultOutputDataRate", ref val, _pluginID);
            if (ret == 0) 
            {
                mfggbIni.IniWriteValue(_macAddressNIC, "OutputDataRate", val.ToString());
            }

            mfggbIni.IniWriteValue(_macAddressNIC, "AutoSaveDir", _exportDirectory.ToString());

            return 0;
        }
    }
}
