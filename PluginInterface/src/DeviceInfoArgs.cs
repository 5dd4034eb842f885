using System;

namespace PluginInterface
{
    /// <summary>
    /// This class carries device identity between the plugin and the host, and every field starts
    /// at zero.
    /// </summary>
    public class DeviceInfoArgs : EventArgs
    {
        /// <summary>
        /// Current plugin ID
        /// </summary>
        public int pluginID;
        /// <summary>
        /// version after connection to the device, do not accept other changes.
        /// </summary>
        public UInt32 deviceID;
        /// <summary>
        /// The device number is kept apart from deviceID and is not derived from it.
        /// </summary>
        public int deviceNumber;
        public DeviceInfoArgs()
        {
            pluginID = 0;
            deviceID = 0;
            deviceNumber = 0;
        }
    }
}
