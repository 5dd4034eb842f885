using System;
using System.Collections.Generic;
using PrireTro.SerialCommunication;
using Xunit;

public class SerialCommunicationTests
{
    // A serial link that answers with the bytes it is given, for SerialBase's own text rules.
    private class LoopbackSerial : SerialBase
    {
        public List<byte> Sent = new List<byte>();
        public uint LastTimeout;
        public Queue<byte> Answer = new Queue<byte>();

        public override uint AvailableBytes { get { return (uint)Answer.Count; } }
        public override string Initialize(params object[] parameters) { return string.Empty; }
        public override string Connect(uint serialIndex) { return string.Empty; }
        public override void Disconnect() { }
        public override void Flush() { Answer.Clear(); }
        public override bool SetBaudRate(uint baudRate) { return true; }

        public override uint Write(byte[] data, uint timeout)
        {
            Sent.AddRange(data);
            LastTimeout = timeout;
            return (uint)data.Length;
        }

        public override void Read(out byte[] data, uint numBytes, uint timeout)
        {
            // A request for 0 bytes takes the whole queue; any other request takes at most what is
            // queued, so a read never waits or fails.
            int count = numBytes == 0 ? Answer.Count : Math.Min((int)numBytes, Answer.Count);
            data = new byte[count];
            for (int i = 0; i < count; i++)
                data[i] = Answer.Dequeue();
        }
    }

    [Fact]
    public void SearchListsTheCameraOnce()
    {
        SerialGigE serial = new SerialGigE();
        Assert.Equal(string.Empty, serial.Initialize());
        // The finder always lists one camera, so there is one port. The value 255 is what
        // SerialGigE is expected to report for supported baud rates.
        Assert.Equal(1u, serial.AvailablePorts);
        Assert.Equal(255u, serial.SupportedBaudRates);
    }

    [Fact]
    public void UnconnectedLinkRefusesWritesAndReadsNothing()
    {
        SerialGigE serial = new SerialGigE();
        string sent = null;
        serial.CommandSent += (s, e) => sent = e.SentCommand;

        // Without Connect, CommandSent still fires with the text before Write throws. A read then
        // yields empty text, and SetBaudRate fails.
        Assert.Throws<InvalidOperationException>(() => serial.Write(":v"));
        Assert.Equal(":v", sent);
        string answer;
        serial.Read(out answer, 1000);
        Assert.Equal(string.Empty, answer);
        Assert.False(serial.SetBaudRate(0x10));
        Assert.Equal(0u, serial.AvailableBytes);
    }

    [Fact]
    public void TextIsSentAndReadAsLowBytesWithALengthBasedTimeout()
    {
        LoopbackSerial serial = new LoopbackSerial();
        string sent = null;
        serial.CommandSent += (s, e) => sent = e.SentCommand;

        Assert.Equal(3u, serial.Write(":v\u00e9"));
        Assert.Equal(":v\u00e9", sent);
        // Each character is sent as its low byte, so U+00E9 becomes 0xE9.
        Assert.Equal(new byte[] { 0x3A, 0x76, 0xE9 }, serial.Sent);
        // The timeouts are 100 for 3 characters and 120 for 60, which fits twice the length with a
        // floor of 100.
        Assert.Equal(100u, serial.LastTimeout);
        serial.Write(new string('x', 60));
        Assert.Equal(120u, serial.LastTimeout);

        foreach (byte b in new byte[] { 6, 0x41, 0xFF })
            serial.Answer.Enqueue(b);
        // CheckAcknowledged takes the first queued byte, ACK (6). Read then turns the rest, 0x41
        // and 0xFF, into characters by their byte value.
        Assert.Equal((char)6, serial.CheckAcknowledged());
        string answer;
        serial.Read(out answer, 1000);
        Assert.Equal("A\u00ff", answer);
        // With the queue empty, the zero character comes back.
        Assert.Equal((char)0, serial.CheckAcknowledged(20));
    }
}
