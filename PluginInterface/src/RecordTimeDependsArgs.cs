using System;

namespace PluginInterface
{
    /// <summary>
    /// Arguments class for the recordDependsChanged event.
    /// </summary>
    public class RecordTimeDependsArgs : EventArgs
    {
        /// <summary>
        /// Current framerate of the camera
        /// </summary>
        public int framerate;
        /// <summary>
        /// Current framesize
        /// </summary>
        public int framesize;
        /// <summary>
        /// current plugin id.
        /// </summary>
        public int id;
        /// <summary>
        /// true , if this event is caused by the connection of the camera.
        /// </summary>
        public bool firstConnect;
        /// <summary>
        /// current device id.
        /// </summary>
        public uint deviceID;
        /// <summary>
        /// Constructor with parameterss
        /// </summary>
        /// <param name="_framerate">Current framerate of the camera</param>
        /// <param name="_framesize">Current framesize</param>
        /// <param name="_pluginID">current plugin id.</param>
        /// <param name="_firstConnect">true , if this event</param>
        public RecordTimeDependsArgs(int _framerate, int _framesize, int _pluginID, uint _deviceID, bool _firstConnect)
        {
            // The framerate and framesize together drive every time or size dependent value, so
            // both are sent in one event.
            framerate = _framerate;
            framesize = _framesize;
            id = _pluginID;
            // The firstConnect flag separates the values reported on connection from later
            // changes.
            firstConnect = _firstConnect;
            deviceID = _deviceID;
        }
    }
}
