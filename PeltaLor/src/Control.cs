using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Timers;
using System.Threading;
using PluginInterface;

namespace PeltaLor
{
    #region UI Members
    /// <summary>
    /// Interaktionslogik für Control.xaml
    /// </summary>
    public partial class Control : System.Windows.Controls.UserControl, ICameraPlugin
    {
        #region public
        /// <summary>
        /// Construktor
        /// </summary>
        public Control()
        {
            _setValues = true;
            _disableUserInterfaceFlag = false;
            _lockFlag = false;
            _connectedWhileRecording = false;
            

            //init WPF-Controls
            InitializeComponent();

            //camera is not connected
            enableTemperatureView(false);
            setAnalogInputValues(1, 0, "", "00.00");
            showAnalogConverter(false);
            showAnalogConverterFormula(false);

            //plugin is not visible
            this.Visibility = Visibility.Hidden;
            _setValues = false;
            updateUIState();

            //Selektiert das ImageSize Label zum laden der ToolTips
            this.inkCanvas.Select(new UIElement[] { imageSizeLabel });
            _checkStateTimer = new System.Timers.Timer();
            _checkStateTimer.Interval = 1000;
            _checkStateTimer.Elapsed += new ElapsedEventHandler(_checkStateTimer_Elapsed);
            _connectionToDeviceLost = false;

            fpsFixCB.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Initialisierungsmethode. Muss bei jedem Verbindungsaufbau mit einer Kamera ausgeführt werden.
        /// </summary>
        public void Initialize()
        {
            if (!_connected)
                return;

            _maxShutterActive = false;
            _firstCameraConnect = true;

            if (refreshSettings() != 0)
            {
                return;
            }

#if DEBUG
            long startRange = DateTime.Now.Ticks;
#endif
            dataAvailableCallback = new DataAvailableDelegate(dataAvailableCallbackFunction);
            expSetDataAvailableCallback(dataAvailableCallback, _pluginID);
            stateChangedCallback = new StateChangedDelegate(stateChangedFunction);
            expSetChangedCallback(stateChangedCallback, _pluginID);
#if DEBUG
            long endRange = DateTime.Now.Ticks;
            System.Diagnostics.Debug.WriteLine("Callback Init: " + ((long)endRange - (long)startRange));
#endif
            this.Visibility = Visibility.Visible;

            updateUIState();

            try
            {

                CustomToolTip camSettingsToolTip = new CustomToolTip((string)Application.Current.FindResource("Dict_GEVCameraSettings_Help"), 120, _shutterOffset);
                camSettingsToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_FramesizeName"), (String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_Framesize"));
                camSettingsToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_FramerateName"), (String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_Framerate"));
                camSettingsToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_ShutterName"), (String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_Shutter"));
                camSettingsToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_LowLightName"), (String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_Shutter_LowLight"));
                camSettingsToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_Shutter_MaxName"), (String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_Shutter_Max"));
                camSettingsToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_AdjustROIName"), (String)Application.Current.FindResource("Dict_GEVCameraSettings_Help_AdjustROI"));
                this.camSettingsHelp.ToolTip = camSettingsToolTip;

                CustomToolTip flashToolTip = new CustomToolTip((string)Application.Current.FindResource("Dict_GEVImageBLITZ_Help"), 120, _shutterOffset);
                String general = (String)Application.Current.FindResource("Dict_GEVImageBLITZ_Help_General");
                String update = (String)Application.Current.FindResource("Dict_GEVImageBLITZ_Help_Update");
                String autoadjust = (String)Application.Current.FindResource("Dict_GEVImageBLITZ_Help_AutoAdjust");
                flashToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVImageBLITZ_Help_GeneralName"), general);
                flashToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVImageBLITZ_Help_UpdateName"), update);
                flashToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVImageBLITZ_Help_AutoAdjustName"), autoadjust);
                this.IBLITZToolTip.ToolTip = flashToolTip;

                CustomToolTip ioToolTip = new CustomToolTip((string)Application.Current.FindResource("Dict_GEVIO_Help"), 120, _shutterOffset);
                String ioGeneral = (String)Application.Current.FindResource("Dict_GEVIO_Help_General");
                String extTrigger = (String)Application.Current.FindResource("Dict_GEVIO_Help_ExtTrigger");
                String syncIn = (String)Application.Current.FindResource("Dict_GEVIO_Help_SyncIn");
                String output = (String)Application.Current.FindResource("Dict_GEVIO_Help_Output");
                String inputConverter = (String)Application.Current.FindResource("Dict_GEVIO_Help_InputConverter");
                String irigB = (String)Application.Current.FindResource("Dict_GEVIO_Help_IrigB");
                ioToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVIO_Help_GeneralName"), ioGeneral);
                ioToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVIO_Help_ExtTriggerName"), extTrigger);
                ioToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVIO_Help_SyncInName"), syncIn);
                ioToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVIO_Help_OutputName"), output);
                if (!_isMiniCamera)
                {
                    ioToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVIO_Help_InputConverterName"), inputConverter);
                }
                if (_isIRIGBAvailable)
                {
                    ioToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVIO_Help_IrigBName"), irigB);
                }
                this.IOToolTip.ToolTip = ioToolTip;

                CustomToolTip advancedToolTip = new CustomToolTip((string)Application.Current.FindResource("Dict_GEVAdvanced_Help"), 120, _shutterOffset);
                String adBlacklevel = (String)Application.Current.FindResource("Dict_GEVAdvanced_Help_Blacklevel");
                String adGain = (String)Application.Current.FindResource("Dict_GEVAdvanced_Help_Gain");
                String adDynRange = (String)Application.Current.FindResource("Dict_GEVAdvanced_Help_DynRange");
                String adQuadMode = (String)Application.Current.FindResource("Dict_GEVAdvanced_Help_QuadMode");
                String adCheckTemperature = (String)Application.Current.FindResource("Dict_GEVAdvanced_Help_CheckTemperature");
                advancedToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVAdvanced_Help_BlacklevelName"), adBlacklevel);
                advancedToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVAdvanced_Help_GainName"), adGain);
                advancedToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVAdvanced_Help_DynRangeName"), adDynRange);
                if (_decimationModeAvailable)
                {
                    advancedToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVAdvanced_Help_QuadModeName"), adQuadMode);
                }
                advancedToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVAdvanced_Help_CheckTemperatureName"), adCheckTemperature);
                this.AdvancedToolTip.ToolTip = advancedToolTip;

                CustomToolTip recordToolTip = new CustomToolTip((string)Application.Current.FindResource("Dict_GEVRecord_Help"), 120, _shutterOffset);
                String recRingMode = (String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordRingMode");
                String recMultisequenceMode = (String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordRingMultisequenceMode");
                String recSingleMode = (String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordSingle");
                String autosave = (String)Application.Current.FindResource("Dict_GEVRecord_Help_Autosave");
                String imageBlitz = (String)Application.Current.FindResource("Dict_GEVRecord_Help_ImageBLITZ");
                String recStandby = (String)Application.Current.FindResource("Dict_GEVRecord_Help_Standby");
                String recPowerUp = (String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordOnPowerUp");
                String sd = (String)Application.Current.FindResource("Dict_GEVRecord_Help_SD");
                if (_multisequenceModeAvailable)
                {
                    recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordRingModeName"), recRingMode + recMultisequenceMode);
                }
                else
                {
                    recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordRingModeName"), recRingMode);
                }
                recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordSingleModeName"), recSingleMode);
                recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_AutosaveName"), autosave);
                if (_frameTriggerAvailable)
                {
                    recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_ImageBLITZName"), imageBlitz);
                }
                if (_standbyModeAvailable)
                {
                    recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_StandbyName"), recStandby);
                }
                if (_isRecordStartAtPowerOnAvailable)
                {
                    recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_RecordOnPowerUpName"), recPowerUp);
                }
                if (_sdAvailable)
                {
                    recordToolTip.AddContent((String)Application.Current.FindResource("Dict_GEVRecord_Help_SDName"), sd);
                }
                this.RecordSettingsToolTip.ToolTip = recordToolTip;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Lese aktuelle Parameter aus der Kamera aus.
        /// </summary>
        /// <returns>0 bei Erfolg, -1 bei Fehlern</returns>
        public int refreshSettings()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                bool fetchParamError = false;
                if (!_connected)
                    return -1;
                if (_connectionToDeviceLost == true)
                    return -1;
                _ratioTotalFramesToAfterTriggerFrames = -1;

                if (expGetWidth(ref _imageWidth, _pluginID) != 0)
                    fetchParamError = true;
                
                if (expGetHeight(ref _imageHeight, _pluginID) != 0)
                    fetchParamError = true;
                
                if (expGetOffset(ref _offsetX, ref _offsetY, _pluginID) != 0)
                    fetchParamError = true;

                double digitalGain = getDigitalGainValue();
                updateDigitalGainSlider(digitalGain);
                _currentDigitalGain = digitalGain;

                int value1 = 0, value2 = 0, value3 = 0;
                if (expGetExposureTime(ref value1, ref value2, ref value3, _pluginID) != 0)
                    fetchParamError = true;
                updateShutterSlider(value1, value2, value3);
                _currentShuttertime = value3;

                if (!_connectedWhileRecording)
                {
                    if (expGetFrameRate(ref value1, ref value2, ref value3, _pluginID) != 0)
                        fetchParamError = true;
                    _currentFrameRate = value3;
                    updateFramerateSlider(value1, value2, value3);
                }
                else
                {
                    invalidateFramerate();
                }

                if (expGetBlacklevel(ref value1, ref value2, ref value3, _pluginID) != 0)
                    fetchParamError = true;
                updateBlacklevelSlider(value1, value2, value3);
                _currentBlacklevel = value3;
                
                //multiSlope
                if (expGetMultipleSlopeMode(ref value3, _pluginID) != 0)
                {
                    fetchParamError = true;
                    value3 = 0;
                }
                if (value3 == 2) //KneePoint Array is set -> reset to 0
                {
                    expSetMultipleSlopeMode(0, _pluginID);
                    value3 = 0;
                }

                //trigger
                if (readExternalTriggerState() != 0)
                    fetchParamError = true;

                if (readSyncInState() != 0)
                    fetchParamError = true;


                //syncOut
                if (readSyncOutState() != 0)
                    fetchParamError = true;                
                

                //decimationMode
                if (_cameraType == SUPPORTEDCAMERAS.CUBE7 || _cameraType == SUPPORTEDCAMERAS.CUBE8 || _cameraType == SUPPORTEDCAMERAS.CUBE6L)
                {
                    _decimationModeActive = false;
                    _decimationModeAvailable = false;
                    setDecimationModeVisible(false);
                }
                else
                {
                    bool decimationMode = false;
                    if (expIsDecimationModeEnabled(ref decimationMode, _pluginID) == 0)
                    {
                        _decimationModeAvailable = true;
                        decimationModeCB.IsChecked = decimationMode;
                        _decimationModeActive = decimationMode;
                    }
                    else
                    {                        
                        _decimationModeActive = false;
                        setDecimationModeVisible(false);
                        _decimationModeAvailable = false;
                    }
                }

                //isPowerOnRecordingAvailable
                if( expIsRecordAtPowerOnAvailable( ref _isRecordStartAtPowerOnAvailable,_pluginID) != 0 )
                {
                  _isRecordStartAtPowerOnAvailable=false;
                }
                if( _isRecordStartAtPowerOnAvailable )
                {
                   bool valueRecordPowerOn =false;
                   expGetRecordAtPowerState( ref valueRecordPowerOn, _pluginID );
                   updateRecordOnPowerUpState( true, valueRecordPowerOn ); 
                }
                else
                {
                 updateRecordOnPowerUpState( false, false );
                }

                //isIRIGB available
                if( expIsIRIGBAvailable( ref _isIRIGBAvailable, _pluginID)!=0)
                {
                    _isIRIGBAvailable=false;
                    _isIRIGBEnabled=false;
                }
                if( _isIRIGBAvailable )
                {
                    bool valueIRIGB=false;
                    expGetIRIGBState( ref valueIRIGB, _pluginID );
                    if( valueIRIGB)
                    {
                        updateIRIGBState( true , true);
                        _isIRIGBEnabled=true;
                    }
                    else
                    {
                        updateIRIGBState( true, false);
                        _isIRIGBEnabled=false;
                    }                    
                }
                else
                {
                    updateIRIGBState( false, false);
                    _isIRIGBEnabled=false;
                }




                //SD
                _sdAvailable = false;
                expIsFlashCardAvailable(ref _sdAvailable, _pluginID);
                if (_sdAvailable)
                {
                    showFlashWriteOptions(true);
                    getCurrentFlashState();
                }
                else
                {
                    showFlashWriteOptions(false);
                }


                //MultiRecording
                _multisequenceModeAvailable = false;
                expIsMultiSequenceModeAvailable(ref _multisequenceModeAvailable, _pluginID);
                //FrameTrigger
                _frameTriggerAvailable = false;
                expIsImageBlitzAvailable(ref _frameTriggerAvailable, _pluginID);

                updateRoiLabels(_offsetX, _offsetY, _imageWidth, _imageHeight);
                
                initMultipleSlopes(value3);

                expandCameraSettings(true);

                //Record Settings
                if (_connectedWhileRecording)
                {
                    if (expGetMaxFramesPerSequence(ref value3, _pluginID) == 0)
                        _maxRecordFrames = value3;
                    expandRecordSettings(false);
                }
                else
                {

                    initRecordSettings();
                    expandRecordSettings(true);
                }
                if (fetchParamError)
                {
                    MessageBox.Show((String)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_READ_PARAMETERS"), (String)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    //fehler beim abrufen der kameraparameter - abbrechen
                    return -1;
                }
                startUpdateTimer();
                
                return 0;
            }
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new refreshSettingsDelegate(refreshSettings));
        }
                
        public void initRecordSettings()
        {
            if (!_connected)
                return;
            if (_connectionToDeviceLost == true)
                return;
            bool settingError = false;
            enableAutoSave(false);
            int value1 = 0, value2 = 0, value3 = 0;

            int returnValue = 0;
            int recordModeValue = 0;
            if (expGetRecordMode(ref recordModeValue, _pluginID) != 0)
                settingError = true;
            setRecordMode(recordModeValue);
            if (recordModeValue == 0)
                initializeSingleRecording();

            if ( expGetMaxFramesPerSequence(ref value3, _pluginID) != 0)
                settingError = true;
            _maxRecordFrames = value3;            
            updateRecordingFramesLabel(_maxRecordFrames);
             updateRecordingTimeLabel(_maxRecordFrames, _currentFrameRate);

            //Multi Record Sequence
            if (_multisequenceModeAvailable)
            {
                recordSequencesGD.Visibility = Visibility.Visible;
                returnValue = expGetNumberOfRecordSequences(ref value3, _pluginID);
                if (returnValue == -1)
                {
                    settingError = true;
                    this.setRecordSequences(value3);
                    _currentNumberOfRecordSequences = value3;
                }
                else if (returnValue == -2)
                {
                    _currentNumberOfRecordSequences = 1;
                }
                else
                {
                    this.setRecordSequences(value3);
                    _currentNumberOfRecordSequences = value3;
                }
            }
            else
            {
                recordSequencesGD.Visibility = Visibility.Collapsed;
                _currentNumberOfRecordSequences = 1;
            }
            if (_currentNumberOfRecordSequences > 1)
            {
                getCurrentStreamSequences();
            }

            //after Trigger
            returnValue = expGetTrailerCounter(ref value1, ref value2, ref value3, _pluginID);
            if (returnValue == -1)
            {
                settingError = true;
            }
            else if (returnValue == -2)
            {
                _currentTrailerCounter = 0;
                _maxTrailerCounter = 0;
            }
            else
            {
                _currentTrailerCounter = value3;
                _maxTrailerCounter = value2;
                if (_ratioTotalFramesToAfterTriggerFrames == -1)
                {
                    _currentTrailerCounter = value3;
                    _ratioTotalFramesToAfterTriggerFrames = (double)_maxRecordFrames / (double)_currentTrailerCounter;
                }
                else
                {
                    double newTrailerValue;
                    newTrailerValue = _maxRecordFrames / _ratioTotalFramesToAfterTriggerFrames;
                    if ((int)newTrailerValue < 0)
                    {
                        newTrailerValue = 0;
                    }
                    else if ((int)newTrailerValue > _maxTrailerCounter)
                    {
                        newTrailerValue = _maxTrailerCounter;
                    }
                    _currentTrailerCounter = (int)newTrailerValue;
                }
                initTrailerSlider(value1, _maxRecordFrames, _currentTrailerCounter);
            }
            if (_frameTriggerAvailable)
            {
                bool frameTrigger = false;
                if (recordModeValue == 1)
                {
                    //nicht möglich bei SingleRecord
                    if (expIsFrameTriggerEnabled(ref frameTrigger, _pluginID) == -1)
                    {
                        settingError = true;
                        frameTrigger = false;
                    }
                }
                initFrameTrigger(frameTrigger);
            }
            else
            {
                this.frameTriggerCB.Visibility = Visibility.Collapsed;
                this.frameTriggerSP.Visibility = Visibility.Collapsed;
            }
            getCurrentRecordStandbyMode();
            if (_firstCameraConnect)
            {
                _recordFrameRate = _currentFrameRate;
                _recordShuttertime = _currentShuttertime;
                _recordTrailerCount = _currentTrailerCounter;
                if (_currentMode == ProgramModes.Record)
                {
                    _recordAvailable = false;
                }
                else
                {
                    _recordAvailable = this.isRecordedSequenceAvailable();
                }
            }
            _firstCameraConnect = false;
            if (settingError)
                MessageBox.Show((String)Application.Current.FindResource("Dict_GEV_MsgBox_INIT_RECORD_SETTINGS_ERROR"), (String)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);
        }


        /// <summary>
        /// Aufruf wenn neue Daten von der Kamera verfügbar sind.
        /// </summary>
        /// <param name="data">Daten</param>
        /// <param name="size">Datengröße</param>
        /// <param name="frames">Anzahl von Frames im Buffer</param>
        /// <param name="triggerOnFrame">Trigger-Frame</param>
        /// <param name="bpp">Unused</param>
        /// <param name="errors">Fehler</param>
        public void dataAvailableCallbackFunction(IntPtr data, Int32 size, Int32 frames, Int32 triggerOnFrame, Int32 bpp, Int32 errors)
        {
            DataAvailableArgs eventArguments = new DataAvailableArgs(_pluginID, data, size, frames, triggerOnFrame, bpp, errors);
            dataAvailableHandler(null, eventArguments);
        }



        /// <returns>Die maximale Anzahl der Frames, die auf aufgenommen werden können</returns>
        public int getMaxRecordFrames(int imageWidth, int imageHeight)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                Int64 availableOSRam = 0;
                availableOSRam = _roiCtrlWndSettings.roiControlMaxWidth * _roiCtrlWndSettings.roiControlMaxHeight * 2;//Quasi nur ein kleiner Offset

                Int64 availableRamBytes = _availableInternalRAM * 1024L * 1024L * 1024L / _currentNumberOfRecordSequences;
                availableRamBytes -= availableOSRam;
                Int64 maxFrames = availableRamBytes / (imageWidth * imageHeight);
                return (Int32)maxFrames;
            }
            else
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getMaxRecordFramesDelegate(this.getMaxRecordFrames), imageWidth, imageHeight);
        }

        public void updateRecordingFramesLabel(int maxFrames)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<int>(updateRecordingFramesLabel), maxFrames);
                return;
            }
            this.maxFramesLB.Content = maxFrames.ToString();
        
        }

        public void updateRecordingTimeLabel(int maxFrames, int currentFrameRate)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (currentFrameRate <= 0)
                    this.maxTimeLB.Content = "--";
                else
                    this.maxTimeLB.Content = String.Format("{0:F2}", (double)maxFrames / (double)currentFrameRate);
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateRecordingTimeLabelDelegate(this.updateRecordingTimeLabel), maxFrames, currentFrameRate);
        }

        public void updatePreAndPostTimeLabel(double framesBefore, double framesAfter)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if(_currentFrameRate > 0)
                {
                    this.timeBeforeTB.Content = String.Format("{0:F2}", (double)framesBefore / _currentFrameRate) + " [s]";
                    this.timeAfterTB.Content = String.Format("{0:F2}", (double)framesAfter / _currentFrameRate) + " [s]";
                }
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updatePreAndPostTimeLabelDelegate(this.updatePreAndPostTimeLabel), framesBefore, framesAfter);
        }

        public void invalidateTriggerLabels()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                this.timeBeforeTB.Content = "-";
                this.timeAfterTB.Content = "-";
                this.framesBeforeTB.Text = "-";
                this.framesAfterTB.Text = "-";
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new invalidateTriggerLabelsDelegate(this.invalidateTriggerLabels));
        }


        /// <summary>
        /// Resourcenfreigabe.
        /// </summary>
        public void Dispose()
        {
            disconnectCamera();
        }

        public UserControl getUserControl()
        {
            return this;
        }

        /// <summary>
        /// Einstellungen werden an das Plugin übergeben.
        /// </summary>
        /// <param name="settings">Die Einstellungen</param>
        public void setPluginSettings(PluginInterface.PluginSettings settings)
        {
            if (settings.DebugMode)
            {
                showDebugMode(true);
            }
            else
            {
                showDebugMode(false);
            }

            if (settings.UseLogSlider)
            {
                _logarithmicShutter = true;
            }
            else
            {
                _logarithmicShutter = false;

            }

            if (settings.DisableWarnings)
            {
                _disableWarnings = true;
            }
            else
            {
                _disableWarnings = false;
            }

            if (settings.PowerOnRecordingAndStandy)
            {
                _allowPowerOnAndStandby = true;
            }
            else
            {
                _allowPowerOnAndStandby = false;
            }

            updateLogSlider();
        }

        /// <summary>
        /// Aktualisiert den Slider zu Belichtungszeiteinstellung um die neue Regelung. Setzt die Werte der AIN_GEV Oberfläche
        /// neu, so dass der neue Wert übernommen wird.
        /// </summary>
        public void updateLogSlider()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                int value1 = 0, value2 = 0, value3 = 0;
                expGetExposureTime(ref value1, ref value2, ref value3, _pluginID);
                updateShutterSlider(value1, value2, value3);
                _currentShuttertime = value3;
            }
            else
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateLogSliderDelegate(this.updateLogSlider));
        }

        #endregion

        #region private
        /// <summary>
        /// Verbindet mit der Kamera
        /// </summary>
        /// <returns>0 wenn erfolgreich, -1 wenn kein Adapter gefunden, -2 wenn user abbricht, -3 bei sonstigem Fehler</returns>
        public int connectCamera(int cardID, int portID)
        {
            return -1;//not available for GigEPugins
        }

        public int connectCamera(String macAddress, String ipAddress, String macAddressNIC, bool isValid)
        {
            if (_connected)
                return 0;

            _macAddressNIC = macAddressNIC;


            CONNECTIONPARAMS conParamsStruct = new CONNECTIONPARAMS();
            getLastStreamSettings(ref conParamsStruct, macAddressNIC);
            int recordStillAvailable = expConnectGrabber(macAddress, ipAddress, isValid, conParamsStruct, _pluginID);

            if (recordStillAvailable == -1)
            {
                MessageBox.Show((String)Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_AUTO_IP"), (String)Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.OK, MessageBoxImage.Information);
                recordStillAvailable = expConnectGrabber("", "", false, conParamsStruct, _pluginID);
            }

            if (recordStillAvailable < 0)
                return -1;

            //SD-Card write
            MessageBoxResult messageBoxResult;
            if (recordStillAvailable == 1)
            {
                messageBoxResult = MessageBoxResult.Yes;
                messageBoxResult = MessageBox.Show((String)Application.Current.FindResource("Dict_GEV_MsgBox_WRITING_TO_SD"), (String)Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (messageBoxResult == MessageBoxResult.No)
                {
                    expDisconnectGrabber(_pluginID);
                    return -2;
                }
                else
                {
                    expStopWriteToFlash(_pluginID);
                    Thread.Sleep(100);
                }
            }


            int returnCode = expInitializeGrabber(conParamsStruct, _pluginID);

            if (returnCode < 0)
            {
                expDisconnectGrabber(_pluginID);
                if (returnCode == -2)
                {
                    expDisconnectGrabber(_pluginID);
                    MessageBox.Show((String)Application.Current.FindResource("Dict_GEV_MsgBox_CAMERA_WAS_UPDATED"), (String)Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return -2;
                }
                else
                {
                    return -1;
                }
            }

            bool hasColorInformation = false;
            double gammaRed = 0, gammaGreen = 0, gammaBlue = 0;
            expGetColorInformation(ref hasColorInformation, ref gammaRed, ref gammaGreen, ref gammaBlue, _pluginID);


            _colorCamera = hasColorInformation;


            CameraInformation cameraInformation = new CameraInformation();
            getCameraInformation(ref cameraInformation);
            try
            {
                _availableInternalRAM = Convert.ToInt32(cameraInformation.m_AvailableRAM);
                _cameraModel = cameraInformation.m_Model;
            }
            catch (Exception ex)
            {
                _availableInternalRAM = 2;
                _cameraModel = "";
            }
            int cameraType = expGetUsedCameraType(ref _isMiniCamera, _pluginID, ref _roiCtrlWndSettings.roiControlMaxWidth, ref _roiCtrlWndSettings.roiControlMaxHeight);
            _cameraType = (SUPPORTEDCAMERAS)cameraType;
            switch (_cameraType)
            {
                case SUPPORTEDCAMERAS.CUBE6:
                case SUPPORTEDCAMERAS.CUBE6L:
                    setInkCanvasSize(150, 120);
                    break;
                case SUPPORTEDCAMERAS.CUBE7:
                    setInkCanvasSize(140, 126);
                    break;
                case SUPPORTEDCAMERAS.CUBE8:
                    setInkCanvasSize(160, 118);
                    break;
            }
            string message = "";
            int returnGev = checkGEVVersion(cameraInformation.m_GigEVersion, ref message);
            string message2 = "";
            int returnFirmware = checkFirmwareVersion(cameraInformation.m_CameraVersion, cameraType, _isMiniCamera, ref message2);

            if (returnGev != 0 || returnFirmware != 0)
            {
                if (!_disableWarnings)
                {
                    MessageBox.Show((String)Application.Current.FindResource("Dict_GEV_MsgBox_CAMERA_UPDATE_NEEDED") + "\n" + message + "\n" + message2, (String)Application.Current.FindResource("Dict_MsgBoxWarning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            if (_isMiniCamera)
            {
                _standbyModeAvailable = false;
                showRecordStandby(false);
                showAnalogConverter(false);
            }
            else
            {
                _standbyModeAvailable = true;
                showAnalogConverter(true);
            }

            //set fpsisFixedCB, customdata
            // bit 0 == 1, Checkbox checked, customdata  == 1
            // bit 1 == 1, FpsisFixed,       customdata  == 2
            uint customData = (uint)0;
            expGetCustomInformation(ref customData, _pluginID);
            if (customData == uint.MaxValue)
            {
                checkCenterRoi(false);
            }
            else
            {
                if (((customData & 0x01)) == 0x01)   // 00000001
                {
                    checkCenterRoi(true);
                }
                else if (customData == 0)
                {
                    checkCenterRoi(false);
                }
                
            }

            _fpsisFixed = 0;
            if (customData != uint.MaxValue)
            {
                if ( ( customData & 0x02 )> 0)   // 00000010
                {
                    _fpsisFixed = 1; 
                }
            }

            _currentGammaRed = 1;
            _currentGammaGreen = 1;
            _currentGammaBlue = 1;
            _connected = true;

            if (returnCode == 1)
            {
                _connectedWhileRecording = true;
                _currentMode = ProgramModes.Record;
                updateUIState();
            }
            else
            {
                _connectedWhileRecording = false;
            }

            return returnCode;
        }


        public int disconnectCamera()
        {
            uint customData = (uint)0;

            if (_connected)
            {
                _connected = false;
               
                if (this.isCenterRoiChecked())
                    customData = 1;
                else
                    customData = 0;

                if (_fpsisFixed > 0)
                    customData |= (uint)2;
                
                expSetCustomInformation(customData,_pluginID);
                System.Console.WriteLine("Disconnect..customData " + customData + " isCenterRoiChecked()=" + this.isCenterRoiChecked() + " _fpsisFixed= " + _fpsisFixed);

                stopUpdateTimer();
                stopCheckStateWorker();
                saveStreamSettings();
                if (_disableUserInterfaceFlag)
                {
                    disableUserInterfaceFunc(false, false);
                }
                if (_lockFlag)
                {
                    setLockFunc(false);
                }
                                
                expDisconnectGrabber(_pluginID);
            }
            return 0;
        }


        public bool isConnected()
        {
            return _connected;
        }

        private int checkGEVVersion(String gevVersionString, ref String message)
        {

            string firmwareVersion = gevVersionString;
            message = "";
            int version;
            try
            {
                firmwareVersion = firmwareVersion.Substring(8, 6);
                version = Convert.ToInt32(firmwareVersion.Replace(".", ""));
            }
            catch (Exception e)
            {
                version = 0;
            }
            if (version < _requiredGEVVersion)
            {
                message = firmwareVersion;
                return -1;
            }
            return 0;
        }
        #endregion

        #region members
        private ProgramModes _currentMode = ProgramModes.Stop;
        private bool _internalBlockTransferActive = true;

        private bool _firstCameraConnect = true;

        private Double _currentGammaRed = 1, _currentGammaGreen = 1, _currentGammaBlue = 1;
        private Double _analogInputA = 1;
        private string _analogInputUnit = "";
        private string _analogFormat = "00.00";

        private string _cameraModel = "";
        private string _macAddressNIC = "";

        private Int32 _lastLowLightShutter = -1;

        private Int32[] _currentNumberOfFramesInSequence = new Int32[16];
        private Int32[] _currentEndFrameInSequence = new Int32[16];
        private String _exportFormat = String.Empty;
        private String _exportDirectory = String.Empty;

        private double _ratioTotalFramesToAfterTriggerFrames = -1;

        private RecordMode _recordMode = RecordMode.RING;
        private Int32 _grayVal = 1;
        private Int32 _changeVal = 1;

        private int _triggerHeight = 100;
        private int _triggerWidth = 96;
        
        private ROIControlSettings _roiCtrlWndSettings = new ROIControlSettings();
        private object _lockObject = new Object();
        #endregion
    }

    #endregion
}
