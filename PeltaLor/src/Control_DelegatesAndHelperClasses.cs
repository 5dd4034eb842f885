/*
 * Declares, as part of the Control plugin class, a set of private delegate types, and adds two
 * helper classes. UpdateWorker runs a polling loop that calls the control's updateUserInterface
 * about every 400 milliseconds until stop clears a flag shared with the thread running the loop.
 * Run blocks its caller until stopped, so the caller must give it a thread of its own.
 * ROIControlSettings is a plain mutable record of mouse, label and region-of-interest values with
 * fixed starting defaults.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Threading;

using System.Windows.Ink;

using PluginInterface;

namespace PeltaLor
{
    /// <summary>
    /// Interaction logic for Control.xaml
    /// </summary>
    public partial class Control : UserControl, ICameraPlugin
    {     
        /// <summary>
        /// Each delegate fixes a parameter list and return type, so a Control method of exactly
        /// that shape can be wrapped in an instance and invoked indirectly. Changing a target
        /// method's signature means changing the matching delegate too.
        /// </summary>
        private delegate void hideFlashWriteOptionsDelegate(bool value);
        private delegate void initMultipleSlopesDelegate(int mode);
        private delegate void invalidateFramerateDelegate();
        private delegate void invalidateTriggerLabelsDelegate();        
        private delegate bool isCenterRoiCheckedDelegate();
        private delegate bool isExtTriggerActiveDelegate();
        private delegate bool isLowLightActiveDelegate();
        private delegate bool isSyncInActiveDelegate();
        private delegate int loadConfigurationDelegate(String fileName, bool isStartupProfile);
        private delegate void recordingStoppedByTriggerDelegate();
        private delegate int refreshSettingsDelegate();
        private delegate void setAnalogInputValuesDelegate(double AnalogInputA, double AnalogInputB, string Unit, string AnalogFormat);
        private delegate void setAutoSaveStateDelegate(String directory, String format, Int64 framesBeforeTrigger, Int64 framesAfterTrigger);
        private delegate void setAutosaveDirectoryDelegate(string directory);
        private delegate void setBlackLevelValueDelegate();
        private delegate void setDecimationModeVisibleDelegate(Boolean value);
        private delegate void setDigitalGainValueDelegate(double currentValue);
        private delegate void setExtTriggerStateDelegate(bool active, int polarity);
        private delegate void setFramerateToTextBoxDelegate(int value);
        private delegate void setInkCanvasSizeDelegate(int width, int height);
        private delegate void setMaxRoiFrameRateDelegate(int value);
        private delegate void setSyncARMVisibleDelegate(bool visible, int mode);
        private delegate void setSyncInStateDelegate(bool active, int polarity);
        private delegate void setSyncOutStateDelegate(int mode, int polarity);
        private delegate void showAnalogConverterDelegate(Boolean value);
        private delegate void showAnalogConverterFormulaDelegate(Boolean value);
        private delegate void showDebugModeDelegate(Boolean value);
        private delegate void showFlashWriteOptionsDelegate(Boolean value);
        private delegate void showRecordStandbyDelegate(bool value);
        private delegate int startRecordModeDelegate();
        private delegate void startWriteToFlashDelegate(bool alreadyStarted);
        private delegate int stopLiveModeDelegate();
        private delegate void switchShutterSliderDelegate(bool defaultPosition);        
        private delegate int updateAvailableAutoSaveSpaceDelegate();
        private delegate void updateDecimationModeInfoDelegate(String text);
        private delegate void updateIRIGBStateDelegate(bool available, bool state);
        private delegate void updateLogSliderDelegate();
        private delegate void updatePreAndPostTimeLabelDelegate(double framesBefore, double framesAfter);
        private delegate void updateRecordOnPowerUpStateDelegate(bool available, bool state);
        private delegate void updateRecordingTimeLabelDelegate(int maxFrames, int currentFrameRate);
        private delegate void updateRoiFramerateSliderDelegate(int min, int max, int value);
        private delegate void updateShutterTimeDelegate(bool maximum);
        private delegate void updateTemperatureLabelDelegate(int value);
        private delegate void updateUIStateDelegate();
    }

    /// <summary>
    /// Threaded worker class that updates the UI and other live mode information
    /// </summary>
    public class UpdateWorker
    {
        /// <summary>
        /// Volatile so that a stop() call made on another thread is seen by the loop in Run rather
        /// than a cached value. It is the only state shared between the worker thread and whoever
        /// controls it.
        /// </summary>
        private volatile bool _run;

        int _id;
        Control _parentControl;
        /// <summary>
        /// Init
        /// </summary>
        /// <param name="mainControl"></param>
        public UpdateWorker(Control mainControl)
        {
            // The plugin ID is copied once at construction, so later changes to the control's
            // _pluginID are not seen here.
            _id = mainControl._pluginID;
            _parentControl = mainControl;
          _run = false;
        }

        //thread is in the Run method
        public bool isRunning()
        {
            // True from the moment Run starts until stop is called. It does not report whether the
            // thread has actually left the loop, because the last update may still be in progress.
            return _run;
        }

        /// <summary>
        /// Only clears the flag and returns at once. The loop ends after the current
        /// updateUserInterface call, or, if stop lands during the sleep, up to 400 ms later.
        /// </summary>
        public void stop()
        {
            _run = false;
        }

        /// <summary>
        /// UI Update Main Loop
        /// </summary>
        public void Run()
        {
            // Because the flag is set here, a stop() issued before Run begins is overwritten and
            // the loop still starts.
            _run = true;
            while (_run)
            {            
              // Runs on the worker thread, not the UI thread. Each pass calls it once, so the real
              // period is 400 ms plus the time this call takes.
              _parentControl.updateUserInterface();

              // Re-checking after the update skips the sleep when stop arrived during the update,
              // so shutdown is not delayed by an extra 400 ms pause.
              if (_run) 
              {
                  System.Threading.Thread.Sleep(400);
              }
              
            }
        }
    }

    /// <summary>
    /// Holds plain public fields that callers change directly, with no validation or locking.
    /// </summary>
    public class ROIControlSettings
    {
        /// <summary>
        /// A compile-time constant shared by all instances, so it cannot differ from one region to
        /// another.
        /// </summary>
        public const double BORDERSIZE = 9;
        public double mousePositionX;
        public double mousePositionY;
        public double currentLabelX;
        public double currentLabelY;
        public bool mouseDownOnLabel;
        public int roiControlMaxWidth;
        public int roiControlMaxHeight;
        public int roiControlOffsetX;
        public int roiControloffsetY;
        public int roiControlWidth;
        public int roiControlHeight;
        public int offsetXPrev;
        public int offsetYPrev;
        public int imageWidthPrev;
        public int imageHeightPrev;

        public ROIControlSettings()
        {
            mousePositionX = 0;
            mousePositionY = 0;
            currentLabelX = 0;
            currentLabelY = 0;
            mouseDownOnLabel = false;
            // The maximum region starts at 1280 by 1024 until a caller overwrites it. Width and
            // height start at zero, so a fresh instance describes an empty region at offset 0,0.
            roiControlMaxWidth = 1280;
            roiControlMaxHeight = 1024;
            roiControlOffsetX = 0;
            roiControloffsetY = 0;
            roiControlWidth = 0;
            roiControlHeight = 0;
            offsetXPrev = 0;
            offsetYPrev = 0;
            imageWidthPrev = 0;
            imageHeightPrev = 0;
        }
    }


}
