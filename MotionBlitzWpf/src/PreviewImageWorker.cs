/*
 * Runs the live preview for every recording device of parent._recModule on whichever thread calls
 * Grabbing. Grabbing first records a fixed info snapshot and a fit-to-window flag per device, then
 * loops: for each device it reads the recording state and a preview image pointer from the module
 * and passes picture, info line and status text to the matching parent._recordPrevWnd window. Each
 * pass is paced to the liveViewFPS setting, capped at 15 frames per second, by sleeping for the
 * rest of the frame time. requestStop clears a volatile flag that the loop checks before each
 * device and before sleeping, so another thread can end the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;

namespace MotionBlitzWpf
{
    /// <summary>
    /// liveview might stop if camera is to slow
    /// </summary>
    public class PreviewImageWorker
    {
        /// <summary>
        /// Snapshot of one device's description and acquisition settings, taken once when Grabbing
        /// starts and reused for every info line.
        /// </summary>
        public class CamInfo
        {
            public string _model = "";
            public string _manufacturer = "";
            public string _name = "";
            public int _width;
            public int _height;
            public int _framerate;
            public int _shutter;
            /// <summary>
            /// Stays empty until the device reports its recording as done; the first time that
            /// happens it holds the elapsed time at that moment, and being non-empty stops the
            /// finished handling from repeating.
            /// </summary>
            public string _recordEndTime = string.Empty;
            public bool _quadMode;


            /// <summary>
            /// constructor sets camera information
            /// </summary>
            /// <param name="model"></param>
            /// <param name="manufacturer"></param>
            /// <param name="name"></param>
            /// <param name="width"></param>
            /// <param name="height"></param>
            /// <param name="framerate"></param>
            /// <param name="shutter"></param>
            public CamInfo(string model, string manufacturer, string name, int width, int height, int framerate, int shutter, bool quadMode)
            {

                _model = model;
                _manufacturer = manufacturer;
                _name = name;
                _width = width;
                _height = height;
                _quadMode = quadMode;
                _framerate = framerate;
                _shutter = shutter;
                _recordEndTime = string.Empty;
            }
        }

        private MainWindow parent;
        /// <summary>
        /// Set to true by Grabbing and to false by requestStop from another thread; volatile makes
        /// the loop see the change.
        /// </summary>
        private volatile bool run = false; // volatile is important because other function can access it
        /// <summary>
        /// camInfo and fitToWindow are indexed by the same device position i as _recordPrevWnd and
        /// the module calls.
        /// </summary>
        List<CamInfo> camInfo = new List<CamInfo>();
        List<bool> fitToWindow = new List<bool>();


        /// <summary>
        /// Pointer to the latest preview image from the module, passed straight to the display
        /// window.
        /// </summary>
        private IntPtr _dataPointer;
        /// <summary>
        /// Measures time since Grabbing started; its hours, minutes and seconds form the
        /// elapsed-time text shown in the status.
        /// </summary>
        private Stopwatch _stopWatch;

        /// <summary>
        /// Milliseconds one pass of the loop may take before the next starts.
        /// </summary>
        private double _timeForDisplay;                                        // this is time for display of one frame based on configured fps rate
        
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="main"></param>
        public PreviewImageWorker(MainWindow main)
        {
            this.parent = main;
            run = false;
            _stopWatch = new Stopwatch();
        }

        /// <summary>
        /// this function will request to stop displaying preview images
        /// </summary>
        public void requestStop()
        {
            // The loop stops at its next check of run, which happens before each device and before
            // the sleep, so the current device finishes first.
            run = false;
        }

        /// <summary>
        /// returns if loop is running
        /// </summary>
        /// <returns></returns>
        public bool isRunning()
        {
            return run;
        }

        /// <summary>
        /// this is the main function which will receive the images in a loop and display them
        /// </summary>
        public void Grabbing()
        {
            run = true;
            // Reset before Start makes the elapsed time begin at zero for each Grabbing call.
            _stopWatch.Reset();
            _stopWatch.Start();


            // The module's device count sets how many entries are added to camInfo and fitToWindow
            // and how many windows each pass updates.
            int numberOfModuleCameras = parent._recModule.getNumberOfRecordingDevicesInModule();

            // These locals receive ref outputs from getRecordingStateFromModule for one device at
            // a time; only _record_size_bytes is used later, in the info line.
            int _rec_frame_counter = 0;
            int _rec_frame_lost_counter = 0;
            int _timeToSleepDynamic = 0;
            double _processingStartTimeInMs = 0;
            double _processingEndTimeInMs = 0;
            long _record_size_bytes = 0;
            long _recordDuration_in_ms = 0;

            Point p;
            for( int i = 0; i < numberOfModuleCameras; i++)
            {
                // A display position of (0,0) is taken to mean the view has not been moved, so the
                // image is fitted to the window when the first picture arrives.
                p = parent._recordPrevWnd[i].getDisplayPosition();
                if( p.X == 0 && p.Y == 0)
                {
                    fitToWindow.Add(true);
                }
                else
                {
                    fitToWindow.Add(false);
                }
                /* add all Infos we need to display */
                int framerate = 0;
                // If the module returns no device at this position, framerate and shutter stay 0
                // in the snapshot.
                int shutter = 0;
                PluginInterface.ICameraPlugin cam = parent._recModule.getRecordingDeviceAtPositionFromModule(i);
                if( cam != null)
                {
                    cam.getAcquisitionSettings(ref framerate, ref shutter);
                }
                camInfo.Add(new CamInfo(parent._recordPrevWnd[i].DisplayedModel, 
                                        parent._recordPrevWnd[i].DisplayedManufacturer, 
                                        parent._recordPrevWnd[i].DisplayedName, 
                                        parent._recordPrevWnd[i].ImageSourceWidth, 
                                        parent._recordPrevWnd[i].ImageSourceHeight, 
                                        framerate, 
                                        shutter, 
                                        parent._recordPrevWnd[i].IsQuadModeActive));
                // Each window shows the wait text until the first pass writes a non-empty
                // recording state.
                parent._recordPrevWnd[i].SetDisplayWndInfo((string)Application.Current.FindResource("Dict_MainMsg_PLEASE_WAIT"));
            }

            String probeTimeStr = "";
            String eTimeStr = "";
            String infoStr = "";
            String recordState = "";

            int imageCounter = 0;

            while (run)
            {
                // Read every pass, so a changed liveViewFPS setting applies without restarting the
                // loop.
                int fps = parent._appSettings.liveViewFPS;
                if(fps > 15)
                    fps = 15;
                // For example 10 fps gives 100 ms per pass, and 30 fps is capped to 15, giving
                // about 66.7 ms.
                _timeForDisplay = (1D / fps) * 1000;

                // Environment.TickCount is in milliseconds and is compared with the same counter
                // after all devices are handled.
                _processingStartTimeInMs = Environment.TickCount;
                // Hours get at least two digits, so 1 h 2 min 3 s shows as "01:02:03".
                eTimeStr = String.Format("{0:##00}:{1:00}:{2:00}", _stopWatch.Elapsed.Hours, _stopWatch.Elapsed.Minutes, _stopWatch.Elapsed.Seconds);

                for (int i = 0; i < numberOfModuleCameras; i++)
                {
                    if( !run)
                    {
                        // request for disconnect while loop. Check this inside loop for faster reaction
                        break;
                    }
                    bool recDone = false;
                    // Returns the status text and fills size, duration, frame counts and the done
                    // flag for device i.
                    recordState = parent._recModule.getRecordingStateFromModule(i, ref _record_size_bytes, ref _recordDuration_in_ms, ref _rec_frame_counter, ref _rec_frame_lost_counter, ref recDone);
                    // On the first pass that reports done, the window switches to the finished
                    // info line and the current elapsed text is stored in the snapshot.
                    if (recDone)
                    {
                        if(camInfo[i]._recordEndTime == string.Empty)
                        {
                            parent._recordPrevWnd[i].EnableInfoPanel(true, DisplayWindow.CameraDisplay.InformationLineMode.RECORD_FINISHED);
                            camInfo[i]._recordEndTime = eTimeStr;
                        }
                        // Clearing the text drops the time from the status; since eTimeStr is
                        // formatted once per pass, devices handled later in the same pass also get
                        // no time.
                        eTimeStr = "";
                    }         

                    // An empty state leaves the window's previous status text unchanged.
                    if (recordState != "")
                    {
                        parent._recordPrevWnd[i].SetDisplayWndInfo(eTimeStr + " " + recordState);
                    }
                    // get image information
                    _dataPointer = parent._recModule.getRecordPreviewImageFromModule(i, ref imageCounter, ref probeTimeStr);
                    // A zero pointer means no preview image this pass, so the picture, info line,
                    // fit and ROI colour are all left unchanged.
                    if (_dataPointer != IntPtr.Zero)
                    {
                        parent._recordPrevWnd[i].setPicture(_dataPointer, 0);

                        // Combines the current local time, the snapshot values, the record size
                        // from this device's state call and the probe time returned with the
                        // image.
                        infoStr = parent.getImageInfoString(MainWindow.InfoStringMode.RECORD_PREVIEW,
                                                                                string.Format("{0:G}", DateTime.Now),
                                                                                0,
                                                                                0,
                                                                                camInfo[i]._model,
                                                                                camInfo[i]._name,
                                                                                camInfo[i]._manufacturer,
                                                                                camInfo[i]._width,
                                                                                camInfo[i]._height,
                                                                                camInfo[i]._framerate,
                                                                                camInfo[i]._shutter,
                                                                                _record_size_bytes,
                                                                                probeTimeStr,
                                                                                parent._currentSoftwareVersion,
                                                                                camInfo[i]._quadMode);

                        parent._recordPrevWnd[i].SetInfoLineText(infoStr);

                        // Fitting is done once per device, on its first image, and the flag is
                        // then cleared.
                        if (fitToWindow[i])
                        {
                            parent._recordPrevWnd[i].FitToWindow(true, false);
                            fitToWindow[i] = false;
                        }
                        // set roi color if frame trigger is set
                        int numberOfFrames = 0;
                        PluginInterface.ICameraPlugin cam = parent._recModule.getRecordingDeviceAtPositionFromModule(i);
                        // With frame triggering active, the ROI turns green when the image counter
                        // is 0 and red otherwise; without it the ROI colour is not touched.
                        if (cam != null && cam.isFrameTriggerActivated(ref numberOfFrames))
                        {
                            if (imageCounter == 0)
                            {
                                parent._recordPrevWnd[i].setRoiColor(Brushes.Green, 0);
                            }
                            else
                            {
                                parent._recordPrevWnd[i].setRoiColor(Brushes.Red, 0);
                            }
                        }
                    }
                }
                if (run)
                {
                    _processingEndTimeInMs = Environment.TickCount;
                    double _zeitdifferenz = _processingEndTimeInMs - _processingStartTimeInMs;
                    
                    // Sleeps only when the pass finished early and took measurable time; a pass
                    // longer than the frame time starts the next one at once. For example, with
                    // 100 ms per frame and 30 ms of work the thread sleeps 70 ms.
                    if (_zeitdifferenz < _timeForDisplay && _processingEndTimeInMs != _processingStartTimeInMs)
                    {
                        _timeToSleepDynamic = (int)_timeForDisplay - (int)(_processingEndTimeInMs - _processingStartTimeInMs);
                        Thread.Sleep(_timeToSleepDynamic);
                    }
                }
            }
            _stopWatch.Stop();
            // The last image pointer is dropped once the loop ends so it is not kept after the
            // preview stops.
            _dataPointer = IntPtr.Zero;
        }
    }
}
