using System.Diagnostics;
using System.Threading;

namespace MotionBlitzWpf
{
    /// <summary>
    /// thread class for playback of video or image, This handling will be used for all playback to ensure observing of frame time
    /// </summary>
    public class PlaybackImageWorker
    {
        private MainWindow parent;
        /// <summary>
        /// Cleared from another thread by requestStop; volatile makes the loop below see the
        /// change.
        /// </summary>
        private volatile bool run = false; // volatile is important because other function can access it

        private double _timeForDisplay;    // this is the time a frame shall be displayed
        private Stopwatch _stopWatch;
        private int timeToSleep;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="main"></param>
        public PlaybackImageWorker(MainWindow main)
        {
            this.parent = main;
            run = false;
            _stopWatch = new Stopwatch();
        }

        /// <summary>
        /// request stop, will stop the loop inside run() function in few milliseconds
        /// </summary>
        public void requestStop()
        {
            run = false;
        }

        /// <summary>
        /// returns is loop is running
        /// </summary>
        /// <returns></returns>
        public bool isRunning()
        {
            return run;
        }

        /// <summary>
        /// main function in which recorded images will be send to display
        /// </summary>
        public void Grabbing()
        {
            run = true;
            _stopWatch.Start();
            // The rate is read again on every frame, so changes to playbackTimerInterval take
            // effect right away. The setting is used as frames per second, and 0 gives an infinite
            // frame time.
            while (run)
            {
                // Example with the default of 10: 1000/10 = 100 ms per frame.
                _timeForDisplay =( 1D / (double) parent._appSettings.playbackTimerInterval) * 1000;
                _stopWatch.Reset();
                _stopWatch.Start();
                parent.updatePlaybackImageCounter();
                parent.displayPlaybackImage();
                // After a stop request, _playbackFactor keeps its last value and no sleep happens.
                if (run)
                {
                    _stopWatch.Stop();
                    long _calculationTime = _stopWatch.ElapsedMilliseconds;
                    // The frame time is truncated before the comparison, so 66.7 ms compares as 66
                    // ms.
                    if (_calculationTime <= (int)_timeForDisplay)         // _timeForDisplay is time for PlaybackTimerInterval which is equal to a display time from one frame
                    {
                        /* too fast for normal playback speed, normal image. Display each image */
                        parent._playbackFactor = 1;
                        timeToSleep = (int)_timeForDisplay - (int)_calculationTime;
                        Thread.Sleep(timeToSleep);
                    }
                    else
                    {
                        /* too slow -> so we skip images until we have again time for next image */
                        parent._playbackFactor = (int)(_calculationTime / _timeForDisplay);
                    }
                }
            }
        }
    }
}
