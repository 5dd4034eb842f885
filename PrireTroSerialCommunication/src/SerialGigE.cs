/*
 * Drives a GigE camera through the NCy libraries, using its serial port for text commands and its
 * grabber for live image display. Initialize finds devices and fills deviceList; Connect uses an
 * index into that list, moves the camera onto the adapter's subnet if needed, and creates the
 * grabber and device. Write, Read, Flush and SetBaudRate need that connection, and Disconnect
 * releases it. StartDisplaying sizes a pixel buffer from width and height, opens a display window
 * and starts a background worker. The worker grabs frames until it is cancelled or the window
 * closes.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using NCyComLib;
using NCyCamLib;
using NCyDispLib;
using NCyImgLib;
using System.Net.NetworkInformation;
using System.Management;

namespace PrireTro.SerialCommunication
{
    public class SerialGigE : SerialBase
    {
        /// <summary>
        /// Parameter IDs passed to grabber.SetParameter and GetParameter; the values are used as
        /// given.
        /// </summary>
        private const uint GrabberHorizontalSize = 0;
        private const uint GrabberVerticalSize = 1;
        private const uint GrabberTriggerMode = 11;
        private const uint GrabberReloadDeviceGenParas = 20;

        /// <summary>
        /// Parameter IDs written into the NCyConfig that Connect builds for the selected device.
        /// </summary>
        private const uint DeviceGvspPayloadSize = 6;
        private const uint DeviceAccessMode = 8;
        private const uint DeviceAdapterId = 9;
        private const uint DeviceAddressIp = 10;
        private const uint DeviceAddressMac = 11;
        private const uint DeviceUseApiSendSerial = 16;
        private const uint DeviceUseApiFlashPara = 17;

        /// <summary>
        /// Created by Connect from the grabber; Write, Read, Flush, SetBaudRate and AvailableBytes
        /// call it only after IsConnected is set.
        /// </summary>
        private NCyDevice device;
        private NCyGrabber grabber;

        private NCyDeviceFinder deviceFinder;
        /// <summary>
        /// Filled by Initialize, one entry per distinct adapter and MAC pair; Connect's serialIndex
        /// indexes into it.
        /// </summary>
        private List<NCyDeviceFinder.DeviceEntry> deviceList;

        private NCyDisplayEx display;
        /// <summary>
        /// Frame memory from AllocHGlobal, sized width*height bytes by initBuffer and freed by
        /// initBuffer or Disconnect.
        /// </summary>
        private NCyUserBuffer buffer;
        private NCyChannel channel;
        /// <summary>
        /// Runs the grab-and-display loop off the calling thread so StartDisplaying returns at
        /// once.
        /// </summary>
        private BackgroundWorker displayWorker;

        #region Members

        /// <summary>
        /// Cached from the grabber in Connect and by the Width and Height setters; they size the
        /// buffer and every Display call.
        /// </summary>
        private int width;
        private int height;
        private bool isBayer;
        private bool isBinary;


        /// <summary>
        /// Gets or sets a value indicating whether the connected camera contains a bayer mask.
        /// </summary>
        public bool IsBayer 
        { 
            get { return isBayer; } 
            set { isBayer = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the connected camera outputs a binary image.
        /// </summary>
        public bool IsBinary
        {
            get { return isBinary; }
            set { isBinary = value;}
        }

        /// <summary>
        /// Gets or sets the width of the image from the camera.
        /// </summary>
        public int Width
        {
            get { return width; }
            set 
            {
                // The running worker uses a buffer sized from the old width, so it is stopped
                // before the size changes.
                if (IsDisplaying)
                    StopDisplaying();

                // Values below 1 are clamped; for example -5 stores 1.
                width = value < 1 ? 1 : value; 
                // Needs a prior Connect, which creates grabber; the new size is saved to the
                // camera configuration at once.
                grabber.SetParameter(GrabberHorizontalSize, (long)width);
                grabber.SaveConfig();
            }
        }

        /// <summary>
        /// Gets or sets the height of the image from the camera.
        /// </summary>
        public int Height
        {
            get { return height; }
            set 
            {
                if (IsDisplaying)
                    StopDisplaying();

                height = value < 1 ? 1 : value; 
                grabber.SetParameter(GrabberVerticalSize, (long)height); 
                grabber.SaveConfig();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the display worker is polling images from the camera.
        /// </summary>
        public bool IsDisplaying { get { return displayWorker.IsBusy; } }

        /// <summary>
        /// Gets the amount of available bytes in the intermediate buffer.
        /// </summary>
        public override uint AvailableBytes
        {
            get 
            {
                // Returns 0 before Connect so callers can poll without a device.
                if (!IsConnected)
                    return 0;

                // Reports how many reply bytes the device holds for the serial port, the same
                // queue that Read drains.
                return device.GetAnswerQueueSize(NCyDevicePort.SERIAL_PORT);
            }
        }
        #endregion Members

        public SerialGigE()
            : base()
        {
            this.deviceFinder = new NCyDeviceFinder();
            this.deviceList = new List<NCyDeviceFinder.DeviceEntry>();
            this.displayWorker = new BackgroundWorker();
            this.display = new NCyDisplayEx();
            this.channel = new NCyChannel();

            // StopDisplaying relies on cancellation support to end the loop.
            this.displayWorker.WorkerSupportsCancellation = true;
            this.displayWorker.DoWork += displayWorker_DoWork;
            this.displayWorker.RunWorkerCompleted += displayWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Runs after the loop exits, whether it was cancelled or the window closed, so continuous
        /// grabbing always stops before the display closes.
        /// </summary>
        private void displayWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            grabber.StopContinuous(channel);
            display.Close();
        }

        /// <summary>
        /// Loop body of the display worker; it reads buffer, width, height, isBinary and isBayer
        /// while it runs, so callers stop it before changing them.
        /// </summary>
        private unsafe void displayWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            grabber.StartContinuous(channel);

            // Used only for Bayer cameras, turning raw GRBG bytes into 32-bit RGB pixels.
            NCyPixelConverter converter = NCyPixelTypeFactory.GetConverter(NCyPixelTypeID.PIXEL_TYPE_RAW8_GRBG, NCyPixelTypeID.PIXEL_TYPE_RGB32);
            // Four bytes per pixel are reserved so the RGB32 output fits; the binary path uses
            // only the first buffer-size bytes.
            IntPtr bayerBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)buffer.GetBufferSize() * 4);

            // Also leaves when the user closes the display window, which lets RunWorkerCompleted
            // clean up.
            while (!displayWorker.CancellationPending)
            {
                if(!display.IsOpened())
                    break;

                // A failed grab is skipped and the loop simply tries again.
                NCyResult res = grabber.Grab(channel, buffer, NCyGrabberFlag.NONE);
                if (res == NCyResult.OK)
                {
                    // Binary takes precedence when both isBinary and isBayer are set.
                    if (isBinary)
                    {
                        // Each input byte holds eight pixels, lowest bit first; for example 0x05
                        // yields pixels 255, 0, 255, 0, 0, 0, 0, 0. Unpacking bufferSize/8 bytes
                        // fills bufferSize output bytes, one per pixel.
                        for (int i = 0; i < (buffer.GetBufferSize() / 8); i++)
                        {
                            byte b = *((byte*)buffer.GetBuffer() + i);
                            byte mask = 1;
                            for (int j = 0; j < 8; j++)
                            {
                                *((byte*)bayerBuffer + (i << 3) + j) = (((b & mask) == mask) ? (byte)255 : (byte)0);
                                mask <<= 1;
                            }
                        }
                        display.Display(bayerBuffer, buffer.GetBufferSize(), (ushort)width, (ushort)height, NCyPixelTypeID.PIXEL_TYPE_MONO8);
                    }
                    else if (isBayer)
                    {
                        // The final argument is passed to the converter as given.
                        converter.Convert(buffer.GetBuffer(), (uint)width, (uint)height, bayerBuffer, (uint)width, (uint)height, (uint)width, (uint)height, 16);

                        // The output length is four times the raw size because each RGB32 pixel
                        // takes four bytes.
                        display.Display(bayerBuffer, buffer.GetBufferSize() * 4, (ushort)width, (ushort)height, NCyPixelTypeID.PIXEL_TYPE_RGB32);
                    }
                    else
                        display.Display(buffer.GetBuffer(), buffer.GetBufferSize(), (ushort)width, (ushort)height, NCyPixelTypeID.PIXEL_TYPE_MONO8);
                }
            }
            // Released only after the loop ends, so no Display call can still read it.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(bayerBuffer);
        }

        #region Methods
        /// <summary>
        /// Allocates one byte per pixel; a 640 by 480 frame needs 307200 bytes.
        /// </summary>
        private void initBuffer()
        {
            uint bufferSize = (uint)width * (uint)height;
            // Memory from a previous buffer is released first, and any exception from freeing it
            // is ignored.
            if (buffer != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer.GetBuffer());
                }
                catch { }
            }
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)bufferSize);
            buffer = new NCyUserBuffer(ptr, bufferSize);
        }

        /// <summary>
        /// Displays camera images in a given parent window in a worker loop.
        /// </summary>
        /// <param name="parentWindow">The window pointer where the display will be drawn.</param>
        public void StartDisplaying(IntPtr parentWindow)
        {
            // A running loop is stopped first because initBuffer replaces the buffer it reads.
            if (IsDisplaying)
                StopDisplaying();

            // Rebuilding here makes the buffer match the current width and height.
            initBuffer();
            display.Open(parentWindow, NCyDisplayEx.DefaultPosition, NCyDisplayEx.DefaultPosition, (ushort)width, (ushort)height);
            display.SetWindowTitle("GigE Display");
            
            // The window must be open before the worker starts, since the loop exits as soon as
            // display.IsOpened is false.
            displayWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Stops the live worker from running and processing images.
        /// </summary>
        public void StopDisplaying()
        {
            // Blocks until the worker has fully finished; CancelAsync is sent only once.
            while (displayWorker.IsBusy)
            {
                if(!displayWorker.CancellationPending)
                    displayWorker.CancelAsync();
                Thread.Sleep(10);
                // Lets the window message loop run while waiting, so completion posted to this
                // thread can be processed and the UI stays responsive.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Initializes a new instance of the SerialBase class.
        /// </summary>
        /// <param name="parameters">Additional configurations a subclass can accept.</param>
        /// <return>Returns an error string if applicable, otherwise return String.Empty.</return>
        public override string Initialize(params object[] parameters)
        {
            // parameters[0] selects the device picker dialog and parameters[1] the search timeout;
            // a missing or wrongly typed value keeps its default. For example, Initialize(true)
            // gives the picker and a timeout of 100.
            bool showDeviceSelector = false;
            if (parameters.Length > 0 && parameters[0] is bool)
                showDeviceSelector = (bool)parameters[0];

            uint searchTimeout = 100;
            if (parameters.Length > 1 && parameters[1] is uint)
                searchTimeout = (uint)parameters[1];

            return Initialize(showDeviceSelector, searchTimeout);
        }
        #endregion Methods

        #region Methods Inherited From:SC

        /// <summary>
        /// Appends only entries whose adapter and MAC pair is not stored yet; an empty list changes
        /// nothing.
        /// </summary>
        private void addDeviceEntries(List<NCyDeviceFinder.DeviceEntry> list)
        {
            if (list.Count == 0)
                return;

            bool found;
            foreach (NCyDeviceFinder.DeviceEntry entry in list)
            {
                found = false;
                foreach (NCyDeviceFinder.DeviceEntry savedEntry in deviceList)
                {
                    if (savedEntry.AdapterID == entry.AdapterID && savedEntry.AddressMAC == entry.AddressMAC)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    deviceList.Add(entry);
            }
        }

        /// <summary>
        /// Any open connection is dropped first, because the rebuilt list can change what each
        /// index refers to.
        /// </summary>
        public string Initialize(bool useDeviceSelector, uint searchTimeout)
        {
            if (IsConnected)
                Disconnect();

            // The list is rebuilt from scratch on every call.
            deviceList.Clear();
            this.AvailablePorts = 0;
            if (!useDeviceSelector)
            {
                List<NCyDeviceFinder.DeviceEntry> entryList = new List<NCyDeviceFinder.DeviceEntry>();
                // Searches five access modes in turn; entryList is reused, and addDeviceEntries
                // skips any adapter and MAC pair already stored, so repeats across searches are
                // kept once.
                deviceFinder.Find(NCyDeviceAccessMode.LOCAL_ONLY, entryList, searchTimeout, true);
                addDeviceEntries(entryList);
                deviceFinder.Find(NCyDeviceAccessMode.RAWUDP_ONLY, entryList, searchTimeout, true);
                addDeviceEntries(entryList);
                deviceFinder.Find(NCyDeviceAccessMode.RAWIP_ONLY, entryList, searchTimeout, true);
                addDeviceEntries(entryList);
                deviceFinder.Find(NCyDeviceAccessMode.PROTOCOL_UDP, entryList, searchTimeout, true);
                addDeviceEntries(entryList);
                deviceFinder.Find(NCyDeviceAccessMode.PROTOCOL_TCP, entryList, searchTimeout, true);
                addDeviceEntries(entryList);
            }
            else
            {
                // The user picks one device; if the dialog does not return OK, the list stays
                // empty.
                NCyDeviceFinder.DeviceEntry e = new NCyDeviceFinder.DeviceEntry();
                if (deviceFinder.SelectDevice(e) == NCyResult.OK)
                {
                    deviceList.Add(e);
                    this.AvailablePorts = 1;
                }
            }

            // Counts come from the list, so the picker case yields 0 or 1.
            AvailablePorts = (uint)deviceList.Count;
            // 255 sets every bit from 0x1 to 0x80, the values SetBaudRate switches on; with no
            // device it is 0.
            SupportedBaudRates = (uint)(deviceList.Count > 0 ? 255 : 0);
            return String.Empty;
        }

        public override string Connect(uint serialIndex)
        {
            if (IsConnected)
                Disconnect();

            // Valid indexes run from 0 to AvailablePorts - 1; with two ports, index 2 gives 3 > 2
            // and is rejected.
            if (serialIndex + 1 > AvailablePorts)
                return "Serial index is not available!";

            NCyDeviceFinder.DeviceEntry dev = deviceList[(int)serialIndex];

            NCyResult res = NCyResult.OK;
            String camIP;
            String nicIP;
            camIP = dev.AddressIP;
            nicIP = String.Empty;
            // Gets the IP of the network adapter the camera was found on, for the subnet check
            // below.
            NCyAdapterID.GetAdapterIP(dev.Mode, dev.AdapterID, ref nicIP);
            // Queries WMI for every IP-enabled adapter to map its first address to its first
            // subnet mask.
            ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'");
            ManagementObjectCollection moc = mos.Get();
            Dictionary<string, string> subnetDict = new Dictionary<string, string>(); ;
            foreach (ManagementObject mo in moc)
            {
                String[] ipSubnet = (String[])(mo["IPSubnet"]);
                String[] ipAddress = (String[])(mo["IPAddress"]);
                // Keys and values are wrapped in square brackets so they can be looked up with
                // nicIP, whose brackets generateIP and isValidIP strip.
                if (ipSubnet.Length > 0 && ipAddress.Length > 0)
                    if (!subnetDict.ContainsKey("[" + ipAddress[0] + "]"))
                        subnetDict.Add("[" + ipAddress[0] + "]", "[" + ipSubnet[0] + "]");
            }
            {
                // A camera outside the adapter's subnet gets a free address on it; the subnet mask
                // is passed too when the adapter is listed.
                if (!isValidIP(dev.AddressIP, nicIP))
                {
                    camIP = generateIP(nicIP);
                    if (String.IsNullOrEmpty(camIP))
                        return "No free IP's!";
                    NCyAdapterID id = dev.AdapterID;
                    if (!subnetDict.ContainsKey(nicIP))
                        res = deviceFinder.SetIP(dev.Mode, ref id, dev.AddressMAC, camIP);
                    else
                        res = deviceFinder.SetIP(dev.Mode, ref id, dev.AddressMAC, camIP, subnetDict[nicIP]);

                    // If SetIP fails, the connection is still attempted at the camera's reported
                    // address.
                    if (res != NCyResult.OK)
                        camIP = dev.AddressIP;
                }

                // One device entry describes the camera: access mode, adapter, the possibly new
                // IP, MAC and fixed values for the payload size and API flags.
                NCyConfig config = new NCyConfig();
                config.AddDevice();
                config.SetParameter(DeviceAccessMode, (uint)dev.Mode);
                config.SetParameter(DeviceAdapterId, dev.AdapterID.GetIdentifier());
                config.SetParameter(DeviceAddressIp, camIP);
                config.SetParameter(DeviceAddressMac, dev.AddressMAC);
                config.SetParameter(DeviceGvspPayloadSize, 1440L);
                config.SetParameter(DeviceUseApiSendSerial, 0L);
                config.SetParameter(DeviceUseApiFlashPara, 1L);

                grabber = new NCyGrabber();
                try
                {
                    // An exception is returned as its message, while a non-OK result calls
                    // Disconnect and returns the result's name.
                    res = grabber.Connect(config);
                }
                catch (Exception e)
                {
                    return e.Message;
                }
                if (res != NCyResult.OK)
                {
                    Disconnect();
                    return res.ToString();
                }
                // The device object handles all serial traffic after this point.
                device = grabber.GetDevice();
                grabber.SetParameter(GrabberReloadDeviceGenParas, 1L);
                
                // Values are passed as given and saved to the camera before its size is read back.
                grabber.SetParameter(GrabberTriggerMode, 2L);
                grabber.SaveConfig();

                // The fields are set directly so the Width and Height setters do not write the
                // values back.
                long paras = 0;
                grabber.GetParameter(GrabberHorizontalSize, ref paras);
                width = (int)paras;
                grabber.GetParameter(GrabberVerticalSize, ref paras);
                height = (int)paras;

                // Set only after the grabber is configured, so methods that check IsConnected find
                // device ready; ID holds the address actually used.
                IsConnected = true;
                DeviceInfo = new DeviceInfo()
                {
                    Manufacturer = dev.ManufacturerName,
                    ID = camIP,
                    Version = dev.DeviceVersion
                };
                return String.Empty;
            }
        }
        

        public override void Disconnect()
        {
            // The worker is stopped first because it reads buffer and grabber.
            if (IsDisplaying)
                StopDisplaying();

            if (buffer != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer.GetBuffer());
                }
                catch { }
                buffer = null;
            }

            // Also runs after a failed Connect, since grabber is created before the connect
            // attempt.
            if (grabber != null)
                grabber.Disconnect();

            DeviceInfo = null;
            IsConnected = false;
        }

        /// <summary>
        /// Throws when not connected, and returns the byte count the device reports through
        /// numBytes.
        /// </summary>
        public override uint Write(byte[] data, uint timeout)
        {
            if (!IsConnected)
                throw new InvalidOperationException("Not connected!");

            uint numBytes = (uint)data.Length;
            // Clearing stale replies first means a following Read sees only answers to this
            // command.
            device.ResetAnswerQueue(NCyDevicePort.SERIAL_PORT);
            device.SendCommand(NCyDevicePort.SERIAL_PORT, data, ref numBytes);

            return numBytes;
        }

        /// <summary>
        /// Returns an empty array when not connected or when reading fails, never null.
        /// </summary>
        public override void Read(out byte[] data, uint numBytes, uint timeout)
        {
            data = new byte[0];
            if (!IsConnected)
                return; 

            // A fixed-length read either returns numBytes bytes or, on any non-OK result, an empty
            // array.
            if (numBytes > 0)
            {
                if (data.Length != numBytes)
                    data = new byte[numBytes];

                if (device.ReceiveAnswer(NCyDevicePort.SERIAL_PORT, ref data, ref numBytes, timeout) != NCyResult.OK)
                    data = new byte[0];
            }
            else
            {
                // With numBytes 0, bytes are read one at a time, each with the full timeout, until
                // a read fails or returns no byte; three queued bytes give three successful reads
                // and a fourth that ends the loop.
                List<byte> l_serialBuffer = new List<byte>();
                uint numRead = 1;
                byte[] temp = new byte[1];
                while (true)
                {
                    if (device.ReceiveAnswer(NCyDevicePort.SERIAL_PORT, ref temp, ref numRead, timeout) != NCyResult.OK || numRead != 1)
                        break;
                    l_serialBuffer.Add(temp[0]);
                }
                data = new byte[l_serialBuffer.Count];
                for (int i = 0; i < data.Length; ++i)
                    data[i] = l_serialBuffer[i];
            }

            return;
        }

        /// <summary>
        /// Discards replies queued from the device on the serial port; it does nothing when not
        /// connected.
        /// </summary>
        public override void Flush()
        {
            if (IsConnected)
                device.ResetAnswerQueue(NCyDevicePort.SERIAL_PORT);
        }

        public override bool SetBaudRate(uint baudRate)
        {
            if (!IsConnected)
                return false;

            string baudConfig = string.Empty;
            // One bit per rate, 0x2 to 0x80; 0x10 selects "8N1-115200", and any other value,
            // including 0x1, falls back to 9600.
            switch (baudRate)
            {
                case 0x2: baudConfig = "8N1-19200"; break;
                case 0x4: baudConfig = "8N1-38400"; break;
                case 0x8: baudConfig = "8N1-57600"; break;
                case 0x10: baudConfig = "8N1-115200"; break;
                case 0x20: baudConfig = "8N1-230400"; break;
                case 0x40: baudConfig = "8N1-460800"; break;
                case 0x80: baudConfig = "8N1-921600"; break;
                default: baudConfig = "8N1-9600"; break;
            }

            // Returns false when not connected or when the device rejects the port configuration.
            return (device.SetPortConfig(NCyDevicePort.SERIAL_PORT, baudConfig) == NCyResult.OK);
        }
        /// <summary>
        /// Picks a random free host number on the adapter's /24 network and returns it in brackets,
        /// or an empty string when none is found.
        /// </summary>
        private string generateIP(string nicIP)
        {
            nicIP = nicIP.Replace("[", string.Empty).Replace("]", string.Empty);
            String[] nicParts = nicIP.Split('.');
            List<int> nicIndexList = new List<int>();
            // The adapter's own last octet is marked as taken from the start.
            nicIndexList.Add(Int32.Parse(nicParts[3]));
            Random rdm = new Random();
            String result = String.Empty;
            int lastIndex;
            do
            {
                // Next(1, 255) yields 1 to 254, so 0 and 255 are never chosen.
                lastIndex = rdm.Next(1, 255); //first and last indexes are reserved
                // Redraws while the number was tried before, until 253 of the 254 numbers are
                // recorded.
                while (nicIndexList.Contains(lastIndex) && nicIndexList.Count < 253) //repeat process if found
                    lastIndex = rdm.Next(1, 255);
                result = string.Format("{0}.{1}.{2}.{3}", nicParts[0], nicParts[1], nicParts[2], lastIndex);
                Ping ping = new Ping();
                // A candidate that fails to answer a ping within 1000 ms is taken as unused and
                // returned.
                if (ping.Send(result, 1000).Status != IPStatus.Success) //check if this IP is already in use.
                    break; //good to move on
                nicIndexList.Add(lastIndex);
                // Gives up once 253 numbers, including the adapter's, have been recorded.
                if (nicIndexList.Count == 253)
                    return string.Empty;
            } while (true);
            return "[" + result + "]";
        }
        /// <summary>
        /// True when the camera shares the adapter's first three octets, and its last octet is not
        /// 0, not 255 and not the adapter's own; with the adapter ending in 10, a camera ending in
        /// 20 on the same network passes.
        /// </summary>
        private bool isValidIP(string camIP, string nicIP)
        {
            camIP = camIP.Replace("[", string.Empty).Replace("]", string.Empty);
            nicIP = nicIP.Replace("[", string.Empty).Replace("]", string.Empty);
            String[] camParts = camIP.Split('.');
            String[] nicParts = nicIP.Split('.');
            return camParts[0] == nicParts[0]
                && camParts[1] == nicParts[1]
                && camParts[2] == nicParts[2]
                && camParts[3] != "0"
                && camParts[3] != "255"
                && camParts[3] != nicParts[3];
        }
        #endregion Methods Inherited From:SC
    }
}
