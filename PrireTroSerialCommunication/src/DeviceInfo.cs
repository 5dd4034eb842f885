using System;

namespace PrireTro.SerialCommunication
{
    /// <summary>
    /// Description of the connected device; set on connect and cleared on disconnect.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Gets or sets the name of the manufacturer from the connected device.
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Gets or sets the ID of the connected device.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Gets or sets the version of the connected device.
        /// </summary>
        public string Version { get; set; }
    }
}
