using System;

namespace MBApplicationControl
{
    /// <summary>
    /// The two frame numbers between which the host shows the span of time.
    /// </summary>
    public class TimeSpanArgs : EventArgs
    {
        public long _start;
        public long _end;
        public TimeSpanArgs(long start, long end)
        {
            _start = start;
            _end = end;
        }
    }
}
