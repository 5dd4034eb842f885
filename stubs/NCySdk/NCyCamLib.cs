// Stand-in for the GigE SDK's NCyCamLib (device finder and grabber): it behaves as the SDK does with no camera on the network.
using System;
using System.Collections.Generic;
using NCyComLib;
using NCyImgLib;

namespace NCyCamLib
{
    public enum NCyGrabberFlag
    {
        NONE
    }

    public class NCyChannel
    {
    }

    /// <summary>
    /// Searches the network for devices; no camera answers, so every search comes back empty.
    /// </summary>
    public class NCyDeviceFinder
    {
        public class DeviceEntry
        {
            public NCyAdapterID AdapterID;
            public string AddressMAC;
            public string AddressIP;
            public NCyDeviceAccessMode Mode;
            public string ManufacturerName;
            public string DeviceVersion;
        }

        public NCyResult Find(NCyDeviceAccessMode mode, List<DeviceEntry> list, uint timeout, bool ignoreSubnet)
        {
            list.Clear();
            return NCyResult.OK;
        }

        /// <summary>
        /// With no device listed, nothing can be selected.
        /// </summary>
        public NCyResult SelectDevice(DeviceEntry entry)
        {
            return NCyResult.NO_DEVICE;
        }

        public NCyResult SetIP(NCyDeviceAccessMode mode, ref NCyAdapterID id, string mac, string ip)
        {
            return NCyResult.NO_DEVICE;
        }

        public NCyResult SetIP(NCyDeviceAccessMode mode, ref NCyAdapterID id, string mac, string ip, string subnet)
        {
            return NCyResult.NO_DEVICE;
        }
    }

    /// <summary>
    /// Image grabber of one device; no device answers, so it never connects.
    /// </summary>
    public class NCyGrabber
    {
        public NCyResult Connect(NCyConfig config)
        {
            return NCyResult.NO_DEVICE;
        }

        public NCyResult Disconnect()
        {
            return NCyResult.OK;
        }

        public NCyDevice GetDevice()
        {
            return null;
        }

        public NCyResult SetParameter(uint index, long value)
        {
            return NCyResult.NOT_CONNECTED;
        }

        public NCyResult GetParameter(uint index, ref long value)
        {
            return NCyResult.NOT_CONNECTED;
        }

        public NCyResult SaveConfig()
        {
            return NCyResult.NOT_CONNECTED;
        }

        public NCyResult StartContinuous(NCyChannel channel)
        {
            return NCyResult.NOT_CONNECTED;
        }

        public NCyResult StopContinuous(NCyChannel channel)
        {
            return NCyResult.NOT_CONNECTED;
        }

        public NCyResult Grab(NCyChannel channel, NCyUserBuffer buffer, NCyGrabberFlag flag)
        {
            return NCyResult.NOT_CONNECTED;
        }
    }
}
