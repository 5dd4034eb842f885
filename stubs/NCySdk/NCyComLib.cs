// Stand-in for the GigE SDK's NCyComLib (device communication): one camera with a serial link, found through this machine's loopback adapter.
using System;
using System.Collections.Generic;

namespace NCyComLib
{
    public enum NCyResult
    {
        OK,
        TIMEOUT,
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
    /// Network adapter through which a device was found: the one adapter is this machine's
    /// loopback, and every search hands out the same object for it.
    /// </summary>
    public class NCyAdapterID
    {
        internal static readonly NCyAdapterID Loopback = new NCyAdapterID();

        public string GetIdentifier()
        {
            return "loopback";
        }

        public static NCyResult GetAdapterIP(NCyDeviceAccessMode mode, NCyAdapterID id, ref string ip)
        {
            ip = "[127.0.0.1]";
            return NCyResult.OK;
        }
    }

    /// <summary>
    /// Connection settings of the device to connect; the one camera needs none of them.
    /// </summary>
    public class NCyConfig
    {
        public NCyResult AddDevice()
        {
            return NCyResult.OK;
        }

        public NCyResult SetParameter(uint index, object value)
        {
            return NCyResult.OK;
        }
    }

    /// <summary>
    /// The connected camera. Its serial port echoes each command it is sent and acknowledges it
    /// with ACK (6); the answers wait in a queue until they are read or reset.
    /// </summary>
    public class NCyDevice
    {
        private const byte Acknowledge = 6;
        private readonly Queue<byte> answers = new Queue<byte>();

        public NCyResult ResetAnswerQueue(NCyDevicePort port)
        {
            answers.Clear();
            return NCyResult.OK;
        }

        public NCyResult SendCommand(NCyDevicePort port, byte[] data, ref uint size)
        {
            for (uint i = 0; i < size; i++)
                answers.Enqueue(data[i]);
            answers.Enqueue(Acknowledge);
            return NCyResult.OK;
        }

        /// <summary>
        /// Takes up to size bytes from the answer queue; an empty queue times out at once.
        /// </summary>
        public NCyResult ReceiveAnswer(NCyDevicePort port, ref byte[] data, ref uint size, uint timeout)
        {
            uint count = 0;
            while (count < size && answers.Count > 0)
                data[count++] = answers.Dequeue();
            size = count;
            return count > 0 ? NCyResult.OK : NCyResult.TIMEOUT;
        }

        public uint GetAnswerQueueSize(NCyDevicePort port)
        {
            return (uint)answers.Count;
        }

        /// <summary>
        /// Takes a port setting of the form "8N1-&lt;baud rate&gt;".
        /// </summary>
        public NCyResult SetPortConfig(NCyDevicePort port, string config)
        {
            uint baudRate;
            return config.StartsWith("8N1-") && uint.TryParse(config.Substring(4), out baudRate) ? NCyResult.OK : NCyResult.NOT_SUPPORTED;
        }
    }
}
