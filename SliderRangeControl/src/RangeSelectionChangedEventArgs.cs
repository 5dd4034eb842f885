using System;

namespace SliderRangeControl
{
    /// <summary>
    /// The new selection of a RangeSlider, raised with RangeSelectionChanged and passed on by
    /// RangeSliderControl.RangeChangedEvent.
    /// </summary>
    public class RangeSelectionChangedEventArgs : EventArgs
    {
        public long NewRangeStart { get; private set; }
        public long NewRangeStop { get; private set; }
        public RangeSelectionChangedEventArgs(long newRangeStart, long newRangeStop)
        {
            NewRangeStart = newRangeStart;
            NewRangeStop = newRangeStop;
        }
    }
}
