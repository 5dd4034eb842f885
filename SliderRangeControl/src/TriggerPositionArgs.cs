using System;

namespace SliderRangeControl
{
    /// <summary>
    /// The preset trigger position (0, 0.25, 0.5, 0.75 or 1 of the range) chosen with the buttons
    /// of RangeSliderControl.
    /// </summary>
    public class TriggerPositionArgs : EventArgs
    {
        public double Position { get; private set; }
        public TriggerPositionArgs(double position)
        {
            Position = position;
        }
    }
}
