// Stand-in for the GigE SDK's NCyCamLib (device finder and grabber): one camera with a serial link, found through this machine's loopback adapter.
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
    /// Searches for devices: every search finds the one camera, on the subnet of the adapter.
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
            DeviceEntry entry = new DeviceEntry();
            describeCamera(entry, mode);
            list.Add(entry);
            return NCyResult.OK;
        }

        /// <summary>
        /// There is only one camera to select, so no selector is shown.
        /// </summary>
        public NCyResult SelectDevice(DeviceEntry entry)
        {
            describeCamera(entry, NCyDeviceAccessMode.LOCAL_ONLY);
            return NCyResult.OK;
        }

        /// <summary>
        /// The camera is already on the adapter's subnet and keeps its address.
        /// </summary>
        public NCyResult SetIP(NCyDeviceAccessMode mode, ref NCyAdapterID id, string mac, string ip, string subnet = null)
        {
            return NCyResult.NOT_SUPPORTED;
        }

        private static void describeCamera(DeviceEntry entry, NCyDeviceAccessMode mode)
        {
            entry.AdapterID = NCyAdapterID.Loopback;
            entry.AddressMAC = "00-00-00-00-00-01";
            entry.AddressIP = "[127.0.0.2]";
            entry.Mode = mode;
            entry.ManufacturerName = "Stand-in camera";
            entry.DeviceVersion = "1.0";
        }
    }

    /// <summary>
    /// Image grabber of the camera: it connects, hands out the camera's device and keeps the
    /// parameters it is given, starting at 640 x 480 (horizontal size 0, vertical size 1). It
    /// streams no images.
    /// </summary>
    public class NCyGrabber
    {
        private readonly NCyDevice device = new NCyDevice();
        private readonly Dictionary<uint, long> parameters = new Dictionary<uint, long> { { 0, 640 }, { 1, 480 } };

        public NCyResult Connect(NCyConfig config)
        {
            return NCyResult.OK;
        }

        public NCyResult Disconnect()
        {
            return NCyResult.OK;
        }

        public NCyDevice GetDevice()
        {
            return device;
        }

        public NCyResult SetParameter(uint index, long value)
        {
            parameters[index] = value;
            return NCyResult.OK;
        }

        public NCyResult GetParameter(uint index, ref long value)
        {
            return parameters.TryGetValue(index, out value) ? NCyResult.OK : NCyResult.NOT_SUPPORTED;
        }

        public NCyResult SaveConfig()
        {
            return NCyResult.OK;
        }

        public NCyResult StartContinuous(NCyChannel channel)
        {
            return NCyResult.NOT_SUPPORTED;
        }

        public NCyResult StopContinuous(NCyChannel channel)
        {
            return NCyResult.NOT_SUPPORTED;
        }

        public NCyResult Grab(NCyChannel channel, NCyUserBuffer buffer, NCyGrabberFlag flag)
        {
            return NCyResult.NOT_SUPPORTED;
        }
    }
}
