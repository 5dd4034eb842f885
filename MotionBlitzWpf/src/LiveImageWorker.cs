/*
 * Drives the live view. Grabbing copies each used camera's display metadata once, then loops until
 * requestStop clears the volatile run flag. On each pass it takes the latest live image and
 * acquisition settings from every device in the parent MainWindow, builds an info line through the
 * parent, and hands both to the matching live view window. Each pass is padded with sleep to reach
 * the parent's liveViewFPS. Frames shown on the first camera are turned into a rate that is
 * reported to the parent about every three seconds, and that rate display is cleared when the loop
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.Diagnostics;
using System.Windows.Media;
using DisplayWindow;

namespace MotionBlitzWpf
{
    public class LiveImageWorker
    {
        /// <summary>
        /// Holds the pointer returned by getLiveImage for the camera being handled; it is reset to
        /// zero after each camera, after any exception and when the loop exits.
        /// </summary>
        private IntPtr _dataPointer = IntPtr.Zero;
        private MainWindow parent;
        /// <summary>
        /// Per-camera metadata captured at the start of Grabbing, indexed in step with
        /// parent._usedDevices and parent._liveViewWnd.
        /// </summary>
        private List<CamInfo> camInfo = new List<CamInfo>();
        /// <summary>
        /// Per-camera flag that is true when the display position was (0,0) at start; the first
        /// frame shown for that camera fits the image to the window and clears the flag.
        /// </summary>
        private List<bool> fitToWindow = new List<bool>();
        /// <summary>
        /// Target length of one loop pass in milliseconds, e.g. liveViewFPS 25 gives 1.0 / 25 *
        /// 1000 = 40 ms.
        /// </summary>
        private double _timeForDisplay;

        /// <summary>
        /// Volatile, so a write from requestStop on another thread is seen by the running loop
        /// without caching.
        /// </summary>
        volatile bool run = false;

        public class CamInfo
        {
            public string _model = "";
            public string _manufacturer = "";
            public string _name = "";
            public int _width;
            public int _height;
            public bool _quadMode;

            public CamInfo(string model, string manufacturer, string name, int width, int height, bool quadMode)
            {
                _model = model;
                _manufacturer = manufacturer;
                _name = name;
                _width = width;
                _height = height;
                _quadMode = quadMode;
            }
        }

        public LiveImageWorker(MainWindow main)
        {
            parent = main;
            run = false;
        }

        public void requestStop()
        {
            run = false;
        }

        public bool isRunning()
        {
            return run;
        }

        /// <summary>
        /// Blocks the calling thread until run is cleared; the camera count and the DisplayRate
        /// setting are read once here, so later changes to them are not picked up by this run.
        /// </summary>
        public void Grabbing()
        {
            run = true;
            bool displayRate = Convert.ToBoolean(System.Windows.Application.Current.Properties["DisplayRate"]);

            int width = 0;
            int isOver = 0;
            int camCount = parent._usedDevices.Count;
            int sleepTime = 0;
            int frameRate = 0;

            double begin = 0;
            double end = 0;

            Stopwatch _stopWatch = new Stopwatch();
            long internFrameRate = 0;
            _stopWatch.Start();

            // Copies model, name, size and quad mode now, so the info line does not query the live
            // view window again on every frame.
            for (int i = 0; i < camCount; i++)
            {
                camInfo.Add(new CamInfo(parent._liveViewWnd[i].DisplayedModel, parent._liveViewWnd[i].DisplayedManufacturer,
                    parent._liveViewWnd[i].DisplayedName, parent._liveViewWnd[i].ImageSourceWidth, parent._liveViewWnd[i].ImageSourceHeight,
                    parent._liveViewWnd[i].IsQuadModeActive));

                System.Windows.Point point = parent._liveViewWnd[i].getDisplayPosition();
                if (point.X == 0 && point.Y == 0)
                {
                    fitToWindow.Add(true);
                }
                else
                {
                    fitToWindow.Add(false);
                }
            }

            string infoString = "";
            while (run)
            {
                // Recomputed on each pass so that a change to liveViewFPS takes effect without
                // restarting the loop.
                _timeForDisplay = 1.0 / parent._appSettings.liveViewFPS * 1000;
                begin = Environment.TickCount;

                for (int i = 0; i < camCount; i++)
                {
                    try
                    {
                        // Leaves only the camera loop; the outer while then sees run is false and
                        // ends.
                        if (!run) break;

                        int exposure = 0;
                        int gain = 0;
                        string triggerStateString = "";

                        // Guards against the device list having shrunk since camCount was taken at
                        // start.
                        if (i > parent._usedDevices.Count - 1)
                            continue;

                        parent._usedDevices[i].getAcquisitionSettings(ref exposure, ref gain);

                        // width and isOver are filled by ref; a frame is shown only when width
                        // comes back 0 and a non-zero pointer is returned.
                        _dataPointer = parent._usedDevices[i].getLiveImage(ref width, ref isOver, ref triggerStateString);

                        infoString = parent.getImageInfoString(MainWindow.InfoStringMode.LIVE, String.Format("{0:G}", DateTime.Now),
                            0.0, 0.0, camInfo[i]._model, camInfo[i]._name, camInfo[i]._manufacturer, camInfo[i]._width, camInfo[i]._height,
                            exposure, gain, -1, triggerStateString, parent._currentSoftwareVersion, camInfo[i]._quadMode);

                        if (width == 0 && _dataPointer != IntPtr.Zero)
                        {
                            parent._liveViewWnd[i].SetInfoLineText(infoString);

                            // setPicture returning 0 counts as a shown frame, and only camera 0 is
                            // counted, so the reported rate reflects the first camera alone.
                            if (parent._liveViewWnd[i].setPicture(_dataPointer, 0) == 0)
                            {
                                if (i == 0) internFrameRate++;
                            }

                            if (fitToWindow[i])
                            {
                                parent._liveViewWnd[i].FitToWindow(true, false);
                                fitToWindow[i] = false;
                            }

                            int triggerState = 0;
                            // The trigger ROI is recolored only while frame triggering is active:
                            // green when isOver is 0, red otherwise.
                            if (parent._usedDevices[i].isFrameTriggerActivated(ref triggerState))
                            {
                                if (isOver == 0)
                                {
                                    parent._liveViewWnd[i].setRoiColor(Brushes.Green, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
                                }
                                else
                                {
                                    parent._liveViewWnd[i].setRoiColor(Brushes.Red, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
                                }
                            }
                        }
                        _dataPointer = System.IntPtr.Zero; 
                    }
                    catch (Exception)
                    {
                        // Any failure for one camera is swallowed, and the loop goes on with the
                        // next camera.
                        _dataPointer = System.IntPtr.Zero;
                    }
                }

                if (run)
                {
                    end = Environment.TickCount;

                    // If TickCount did not advance, the pass took less than one tick, so the whole
                    // interval is slept; otherwise only the remainder is slept, e.g. a 40 ms
                    // target after a 15 ms pass sleeps 25 ms, and an overlong pass sleeps not at
                    // all.
                    if (end != begin)
                    {
                        if ((end - begin) < _timeForDisplay)
                        {
                            sleepTime = (int)_timeForDisplay - (int)(end - begin);
                            Thread.Sleep(sleepTime);
                        }
                    }
                    else
                    {
                        Thread.Sleep((int)_timeForDisplay);
                    }

                    if (_stopWatch.ElapsedMilliseconds > 3000)
                    {
                        // Frames per second rounded to the nearest integer, e.g. 95 frames in 3100
                        // ms gives 95 / 3.1 = 30.6, then floor(31.1) = 31.
                        frameRate = (int)Math.Floor((internFrameRate / (_stopWatch.ElapsedMilliseconds / 1000.0)) + 0.5);

                        if (displayRate)
                        {
                            parent.setCurrentDisplayFrameRate(frameRate);
                        }

                        // Clearing the counter and restarting the stopwatch begins a fresh
                        // measuring window of about three seconds.
                        internFrameRate = 0;
                        _stopWatch.Reset();
                        _stopWatch.Start();
                    }
                }
            }
            // Runs once the loop has ended, so a stale rate is not left on display.
            parent.clearCurrentDisplayFrameRate();
            _dataPointer = System.IntPtr.Zero;
        }
    }
}
