// Stand-in for the GigE SDK's NCyComLib (device communication): it behaves as the SDK does with no camera on the network.
using System;
using System.Collections.Generic;

namespace NCyComLib
{
    public enum NCyResult
    {
        OK,
        NO_DEVICE,
        NOT_CONNECTED,
        NOT_SUPPORTED
    }

    public enum NCyDeviceAccessMode
    {
        LOCAL_ONLY,
        RAWUDP_ONLY,
        RAWIP_ONLY,
        PROTOCOL_UDP,
        PROTOCOL_TCP
    }

    public enum NCyDevicePort
    {
        SERIAL_PORT
    }

    /// <summary>
    /// Network adapter through which a device was found; with no device found, none is known.
    /// </summary>
    public class NCyAdapterID
    {
        private readonly string identifier = string.Empty;

        public string GetIdentifier()
        {
            return identifier;
        }

        public static NCyResult GetAdapterIP(NCyDeviceAccessMode mode, NCyAdapterID id, ref string ip)
        {
            return NCyResult.NO_DEVICE;
        }
    }

    /// <summary>
    /// Connection settings, one parameter set per added device.
    /// </summary>
    public class NCyConfig
    {
        private readonly List<Dictionary<uint, object>> devices = new List<Dictionary<uint, object>>();

        public NCyResult AddDevice()
        {
            devices.Add(new Dictionary<uint, object>());
            return NCyResult.OK;
        }

        public NCyResult SetParameter(uint index, uint value)
        {
            return set(index, value);
        }

        public NCyResult SetParameter(uint index, long value)
        {
            return set(index, value);
        }

        public NCyResult SetParameter(uint index, string value)
        {
            return set(index, value);
        }

        private NCyResult set(uint index, object value)
        {
            if (devices.Count == 0)
                return NCyResult.NO_DEVICE;
            devices[devices.Count - 1][index] = value;
            return NCyResult.OK;
        }
    }

    /// <summary>
    /// A connected device; the stand-in connects none, so every call finds it gone.
    /// </summary>
    public class NCyDevice
    {
        public NCyResult ResetAnswerQueue(NCyDevicePort port)
        {
            return NCyResult.NOT_CONNECTED;
        }

        public NCyResult SendCommand(NCyDevicePort port, byte[] data, ref uint size)
        {
            size = 0;
            return NCyResult.NOT_CONNECTED;
        }

        public NCyResult ReceiveAnswer(NCyDevicePort port, ref byte[] data, ref uint size, uint timeout)
        {
            size = 0;
            return NCyResult.NOT_CONNECTED;
        }

        public uint GetAnswerQueueSize(NCyDevicePort port)
        {
            return 0;
        }

        public NCyResult SetPortConfig(NCyDevicePort port, string config)
        {
            return NCyResult.NOT_CONNECTED;
        }
    }
}
