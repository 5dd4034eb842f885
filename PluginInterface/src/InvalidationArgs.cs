using System;

namespace PluginInterface
{
    /// <summary>
    /// Arguments class used when the internal storage of the plugin should be invalidated.
    /// </summary>
    public class InvalidationArgs : EventArgs
    {
        /// <summary>
        /// Id of the camera how sends the message
        /// </summary>
        public int cameraID;
        /// <summary>
        /// if true, the application will shutdown soon.
        /// </summary>
        public bool stopApp;
        /// <summary>
        /// Cosntructor
        /// </summary>
        /// <param name="_stopApp">true , if the app will stop.</param>
        public InvalidationArgs(bool _stopApp, int _cameraID)
        {
            // The camera id lets a host with several cameras invalidate only the storage of the
            // sender.
            cameraID = _cameraID;
            // When stopApp is true, receivers can skip reopening the sequence because the
            // application is about to close.
            stopApp = _stopApp;
        }
    }
}
