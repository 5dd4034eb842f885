/*
 * Holds the application's settings as public fields and fills them with defaults on construction.
 * The constructor first picks defaultDirectory from the "OperationMode" and "AppTitle" entries of
 * Application.Current.Properties, then calls setDefault, which copies that directory into the
 * export and open directories and sets every other field. OperationMode is cast to int in both
 * places, so that entry must already exist and hold an int before an instance is created. A mode
 * of 1 or more uses the personal folder as is and turns the two startup options on; a lower mode
 * uses a per-application subfolder and turns them off.
 */
using System;
using System.IO;
using System.Windows;

namespace MotionBlitzWpf
{
    public class AppSettings
    {
        public AppSettings()
        {
            // Modes of 1 or more use the personal folder itself; any lower value takes the else
            // branch and gets an application-specific subfolder.
            if((int)Application.Current.Properties["OperationMode"] >= 1)
            {
                defaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString();
            }
            else
            {
                // The subfolder name is the AppTitle property with "Videos" appended, so an
                // AppTitle of "X" gives <Personal>\XVideos.
                defaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString() + @"\" + (string)Application.Current.Properties["AppTitle"] + "Videos";
                // The folder is created only when missing, so later export and open dialogs can
                // start in a directory that exists.
                if (!Directory.Exists(defaultDirectory))
                {
                    Directory.CreateDirectory(defaultDirectory);
                }
            }
            // Must run after defaultDirectory is set, because setDefault copies it into
            // currentExportDirectory and currentOpenDirectory.
            setDefault();
        }

        public string language = "";
        public string defaultDirectory = "";
        
        public string currentExportDirectory;
        public string currentOpenDirectory;
        public string currentExportName;           
        public string currentExportFormat;
        public uint infoLineParameters;
        public int liveViewFPS;
        public int bayerInterpolationMode;
        public int quadInterpolationMode;
        public int playbackTimerInterval;
        public bool connectCameraOnStartup;
        public bool loadStartupConfiguration;
        public bool displayWhileExport;
        public bool startLiveViewOnConnect;
        public bool displayInfoLine;
        public bool infoPanelActive;
        public bool useLogSlider;
        public bool syncRecordActivated;
        public bool mouseWheelOverWindowOnlyWithStrgKeyPressed;
        public bool displayWarningRecordLostWhenShuttingDown;
        public int fixFrameRateMode;

        /// <summary>
        /// set defaults
        /// </summary>
        public void setDefault()
        {
            language = "English";
            // Calling setDefault again later resets both directories to the folder chosen in the
            // constructor, not to the last one used.
            currentExportDirectory = this.defaultDirectory;
            currentOpenDirectory = this.defaultDirectory;
            currentExportName = "Export";
            currentExportFormat = "bmp";
            infoLineParameters = 7423u;
            liveViewFPS = 10;

            quadInterpolationMode = 1;
            bayerInterpolationMode = 0;
            bayerInterpolationMode = 2;

            /* ask for initial startup settings */
            if ((int)Application.Current.Properties["OperationMode"] >= 1)
            {
                // Same mode test as in the constructor: modes of 1 or more connect the camera and
                // load the startup configuration when the program starts.
                connectCameraOnStartup = true;
                loadStartupConfiguration = true;
            }
            else
            {
                connectCameraOnStartup = false;
                loadStartupConfiguration = false;
            }

            playbackTimerInterval = 10;                             // do not choose to low value, because display will be blocked
            displayWhileExport = true;
            startLiveViewOnConnect = true;
            displayInfoLine = true;
            this.infoPanelActive = true;
            useLogSlider = false;
            syncRecordActivated = false;
            mouseWheelOverWindowOnlyWithStrgKeyPressed = false;
            displayWarningRecordLostWhenShuttingDown = true;
            fixFrameRateMode = 0;
        }
    }
}
