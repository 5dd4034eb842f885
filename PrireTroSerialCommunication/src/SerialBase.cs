using System;
using System.Diagnostics;

namespace PrireTro.SerialCommunication
{
    /// <summary>
    /// Base for a serial link to a camera module; subclasses supply connect, raw byte I/O, flush
    /// and baud setup, while this class maps strings to bytes and polls for an acknowledge.
    /// </summary>
    public abstract class SerialBase : IDisposable
    {
        /// <summary>
        /// Reused by CheckAcknowledged to time its polling loop; one instance per object, so
        /// concurrent checks on the same object would share it.
        /// </summary>
        private Stopwatch stopWatch;

        #region Members

        /// <summary>
        ///  Gets a value indicating whether the connection with the hardware is established.
        /// </summary>
        public bool IsConnected { get; protected set; }

        /// <summary>
        /// Gets the number of available serial ports available for connection.
        /// </summary>
        public uint AvailablePorts { get; protected set; }

        /// <summary>
        /// Gets the maximum baud rate the camera module supports.
        /// </summary>
        public uint SupportedBaudRates { get; protected set; }

        /// <summary>
        /// Gets the specifications of the connected camera module.
        /// </summary>
        public DeviceInfo DeviceInfo { get; protected set; }

        /// <summary>
        /// Gets the available number of bytes in the intermediate buffer.
        /// </summary>
        public abstract uint AvailableBytes { get; }

        /// <summary>
        /// Occurs when the serial command is sent to the underlying hardware.
        /// </summary>
        public event EventHandler<CommandSentEventArgs> CommandSent;


        /// <summary>
        /// Copies nothing before the null check, so a handler removed on another thread between
        /// check and call can still race.
        /// </summary>
        protected void OnCommandSent(CommandSentEventArgs e)
        {
            if (CommandSent != null)
                CommandSent(this, e);
        }

        #endregion Members

        /// <summary>
        /// Dispose only calls Disconnect, so each subclass must make Disconnect safe to call when
        /// never connected.
        /// </summary>
        public SerialBase()
        {
            stopWatch = new Stopwatch();
        }

        #region Methods

        /// <summary>
        /// Initializes a new instance of the SerialBase class.
        /// </summary>
        /// <param name="parameters">Additional configurations a subclass can accept.</param>
        /// <return>Returns an error string if applicable, otherwise return String.Empty.</return>
        public abstract string Initialize(params object[] parameters);

        /// <summary>
        /// Connect to the specified serial port.
        /// </summary>
        /// <param name="serialIndex">Index of the serial port.</param>
        /// <return>Returns an error string if applicable, otherwise return String.Empty.</return>
        public abstract string Connect(uint serialIndex);

        /// <summary>
        /// Disconnects the hardware.
        /// </summary>
        public abstract void Disconnect();

        /// <summary>
        ///  Writes data to the serial port.
        /// </summary>
        /// <param name="data">Data that is written to the serial port.</param>
        /// <param name="timeout">The time in milliseconds to wait for the bytes to be written.</param>
        /// <returns>The amount of bytes written.</returns>
        public abstract uint Write(byte[] data, uint timeout);

        /// <summary>
        /// Write the specified data bytes to the buffer, using a default max timeout.
        /// Throws exception if timed out.
        /// </summary>
        /// <param name="data">Byte array of characters to send</param>
        /// <returns>Returns number of bytes written</returns>
        public virtual uint Write(byte[] data)
        {
            //empirical approximation of the amount of time that it takes to send the data
            return Write(data, (uint)(data.Length < 50 ? 100 : data.Length * 2));
        }

        /// <summary>
        /// Write the specified string to the buffer.
        /// </summary>
        /// <param name="text">String of characters to send</param>
        /// <returns>Returns number of bytes written</returns>
        public virtual uint Write(string text, uint timeout)
        {
            // Each char is cut to its low byte, so only 8-bit text survives; for example 'é'
            // (U+00E9) stays 0xE9, while characters above U+00FF lose their high byte.
            char[] t = text.ToCharArray();
            byte[] b = new byte[t.Length];
            for (int i = 0; i < b.Length; ++i)
                b[i] = (byte)(t[i]);

            // The event fires before the bytes are written, so handlers see the command even if
            // the write then throws or sends fewer bytes.
            if (CommandSent != null)
                CommandSent(this, new CommandSentEventArgs(text));
            
            return Write(b, timeout);
        }

        /// <summary>
        /// Write the specified string to the buffer, using a default max timeout.
        /// Throws exception if timed out.
        /// </summary>
        /// <param name="text">String of characters to send</param>
        /// <returns>Returns number of bytes written</returns>
        public virtual uint Write(string text)
        {
            // Same 8-bit truncation as the overload above; the default timeout is picked by
            // Write(byte[]).
            char[] t = text.ToCharArray();
            byte[] b = new byte[t.Length];
            for (int i = 0; i < b.Length; ++i)
                b[i] = (byte)(t[i]);

            if (CommandSent != null)
                CommandSent(this, new CommandSentEventArgs(text));
            
            // Goes through Write(byte[]), which sets the timeout from the length: 30 bytes give
            // 100 ms, 200 bytes give 400 ms.
            return Write(b);
        }

        /// <summary>
        /// Reads the specified amount of bytes from the serial buffer within a maximum amount of time.
        /// </summary>
        /// <param name="data">Array of read bytes.</param>
        /// <param name="numBytes">Number of bytes to read, or 0 to read until the buffer is empty.</param>
        /// <param name="timeout">Maximum amount of time to read data in milliseconds.</param>
        public abstract void Read(out byte[] data, uint numBytes, uint timeout);

        /// <summary>
        /// Read an array of bytes from the serial buffer within a maximum amount of time.
        /// </summary>
        /// <param name="data">Array of read bytes.</param>
        /// <param name="timeout">Maximum amount of time to read data in milliseconds.</param>
        public virtual void Read(out byte[] data, uint timeout)
        {
            // A count of 0 means read until the buffer is empty or a read fails.
            Read(out data, 0, timeout);
        }

        /// <summary>
        /// Reads the specified amount of characters from the serial buffer within a maximum amount of time.
        /// </summary>
        /// <param name="text">String containing read characters.</param>
        /// <param name="timeout">Maximum amount of time to read data in milliseconds.</param>
        public virtual void Read(out string text, uint numBytes, uint timeout)
        {
            // Each byte becomes the char of the same code, the reverse of the 8-bit mapping used
            // by Write.
            text = string.Empty;
            byte[] b;
            Read(out b, numBytes, timeout);
            foreach (byte c in b)
                text += (char)c;
        }

        /// <summary>
        /// Reads data from the serial buffer as a string within a maximum amount of time.
        /// Stops reading if timeout is reached or no more characters are in the buffer.
        /// </summary>
        /// <param name="text">String containing read characters.</param>
        /// <param name="timeout">Maximum amount of time to read data in milliseconds.</param>
        public virtual void Read(out string text, uint timeout)
        {
            text = string.Empty;
            byte[] b;
            Read(out b, 0, timeout);
            foreach (byte c in b)
                text += (char)c;
        }

        /// <summary>
        /// Checks if the device has sent an acknowledge character.
        /// </summary>
        /// <param name="timeout">The time in milliseconds to check for the ACK flag.</param>
        /// <returns>Returns the first character in the buffer, or the ACK flag if applicable.</returns>
        public virtual char CheckAcknowledged(uint timeout = 2000)
        {
            // Polls one byte at a time with a 10 ms read timeout until a byte arrives or the total
            // timeout passes, so the real wait can run past the timeout by up to one read.
            stopWatch.Restart();
            byte[] data;
            do
            {
                Read(out data, 1, 10);
            }
            while (data.Length <= 0 && stopWatch.ElapsedMilliseconds <= timeout);
            stopWatch.Stop();
            // Returns char 0 when nothing arrived; any first byte is returned as is, not only an
            // ACK.
            if (data.Length == 0)
                return (char)0;
            else
                return (char)data[0];
        }

        /// <summary>
        /// Clears the internal buffer that contains the pending serial characters to be sent. 
        /// </summary>
        public abstract void Flush();

        /// <summary>
        /// Disconnects the hardware.
        /// </summary>
        public void Dispose()
        {
            // Dispose does no more than Disconnect and does not suppress finalization.
            Disconnect();
        }

        /// <summary>
        /// Sets the BaudRate to the device using the supported baud rates.
        /// </summary>
        /// <param name="baudRate">The baudrate to set.</param>
        /// <return>Returns the boolean executed status.</return>
        public abstract bool SetBaudRate(uint baudRate);

        #endregion Methods
    }
}
