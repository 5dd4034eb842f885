using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SliderRangeControl
{
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);

    /// <summary>
    /// Range selector under the trigger slider: a track from RangeStart to RangeStop with two thumbs
    /// that mark the selection RangeStartSelected..RangeStopSelected, at least MinRange apart. While
    /// a lock position is set (setRangeLock), the selection keeps it inside: start below it, stop at
    /// or above it. Every change of the selection raises RangeSelectionChanged.
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        #region Private Fields
        private long _minRange;
        private long _rangeStart;
        private long _rangeStop;
        private long _rangeStartSelected;
        private long _rangeStopSelected;
        private bool _rangeLocked;
        private long _rangeLock;
        #endregion
        public event RangeSelectionChangedEventHandler RangeSelectionChanged;
        public RangeSlider()
        {
            InitializeComponent();
        }
        public long MinRange
        {
            get { return _minRange; }
            set { _minRange = value; ReCalculateRanges(); }
        }
        public long RangeStart
        {
            get { return _rangeStart; }
            set { _rangeStart = value; ReCalculateRanges(); }
        }
        public long RangeStop
        {
            get { return _rangeStop; }
            set { _rangeStop = value; ReCalculateRanges(); }
        }
        public long RangeStartSelected
        {
            get { return _rangeStartSelected; }
            set { setSelection(value, _rangeStopSelected, true); }
        }
        public long RangeStopSelected
        {
            get { return _rangeStopSelected; }
            set { setSelection(_rangeStartSelected, value, false); }
        }
        /// <summary>
        /// Keeps position inside the selection from now on and moves the selection to hold it.
        /// </summary>
        public void setRangeLock(long position)
        {
            _rangeLocked = true;
            _rangeLock = position;
            ReCalculateRanges();
        }
        /// <summary>
        /// Brings the selection back within the bounds, MinRange and the lock position.
        /// </summary>
        public void ReCalculateRanges()
        {
            setSelection(_rangeStartSelected, _rangeStopSelected, true);
        }
        /// <summary>
        /// The three star columns share the track in the proportions of the values.
        /// </summary>
        public void ReCalculateWidths()
        {
            leftColumn.Width = new GridLength(Math.Max(0, _rangeStartSelected - _rangeStart), GridUnitType.Star);
            selectedColumn.Width = new GridLength(Math.Max(0, _rangeStopSelected - _rangeStartSelected), GridUnitType.Star);
            rightColumn.Width = new GridLength(Math.Max(0, _rangeStop - _rangeStopSelected), GridUnitType.Star);
        }
        /// <summary>
        /// The end that was moved wins against MinRange; the bounds win against everything.
        /// </summary>
        private void setSelection(long start, long stop, bool startMoved)
        {
            if (_rangeLocked)
            {
                start = Math.Min(start, _rangeLock - 1);
                stop = Math.Max(stop, _rangeLock);
            }
            if (startMoved)
            {
                stop = Math.Max(stop, start + _minRange);
            }
            else
            {
                start = Math.Min(start, stop - _minRange);
            }
            start = Math.Max(_rangeStart, Math.Min(start, _rangeStop));
            stop = Math.Max(start, Math.Min(stop, _rangeStop));
            bool changed = start != _rangeStartSelected || stop != _rangeStopSelected;
            _rangeStartSelected = start;
            _rangeStopSelected = stop;
            ReCalculateWidths();
            if (changed && RangeSelectionChanged != null)
            {
                RangeSelectionChanged(this, new RangeSelectionChangedEventArgs(start, stop));
            }
        }
        /// <summary>
        /// Converts a thumb drag in pixels into a change of the selected value.
        /// </summary>
        private long dragToValue(double pixels)
        {
            double trackWidth = this.ActualWidth - startThumb.ActualWidth - stopThumb.ActualWidth;
            if (trackWidth <= 0)
            {
                return 0;
            }
            return (long)Math.Round(pixels * (_rangeStop - _rangeStart) / trackWidth);
        }
        private void startThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            setSelection(_rangeStartSelected + dragToValue(e.HorizontalChange), _rangeStopSelected, true);
        }
        private void stopThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            setSelection(_rangeStartSelected, _rangeStopSelected + dragToValue(e.HorizontalChange), false);
        }
    }
}
