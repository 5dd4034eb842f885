/*
 * A WPF user control pairs a main value slider (mainSLD) with a range slider (rangeSLD) that stays
 * hidden until enableRangeControl(true). Wheel and button input move the main value. When range
 * control is on, each main value change widens the selected range to contain it, locks the range
 * to it, and is then re-raised as ValueChangedEvent. Range changes are forwarded as
 * RangeChangedEvent unless _setValues is set. setRange keeps both sliders on the same bounds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SliderRangeControl
{
    public partial class RangeSliderControl : UserControl
    {
        public static readonly RoutedEvent MouseUpEvent;
        #region Private Fields
        /// <summary>
        /// Set only by enableRangeControl; decides whether main value changes push and lock the
        /// range selection.
        /// </summary>
        private bool _rangeControlEnabled;
        /// <summary>
        /// True while a main value change is being applied, so that any RangeSelectionChanged
        /// raised in that window is not forwarded as RangeChangedEvent.
        /// </summary>
        private bool _setValues;
        #endregion
        #region Public Methods
        public RangeSliderControl()
        {
            InitializeComponent();
            // setRange reapplies this same MinRange after changing bounds.
            this.rangeSLD.MinRange = 1;
            this.rangeSLD.RangeSelectionChanged += new RangeSelectionChangedEventHandler(rangeSLD_RangeSelectionChanged);
            this.mainSLD.ValueChanged += new RoutedPropertyChangedEventHandler<double>(mainSLD_ValueChanged);
            this.mainSLD.PreviewMouseWheel += new MouseWheelEventHandler(mainSLD_PreviewMouseWheel);
            // Hidden at start; enableRangeControl makes it visible.
            rangeSLD.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Each wheel event moves the value by exactly 1, whatever the size of Delta, clamped to
        /// the bounds. For example, value 10 with maximum 10 scrolled up gives 11, which is clamped
        /// back to 10. A Delta of zero reassigns the unchanged value.
        /// </summary>
        void mainSLD_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double currentValue = this.mainSLD.Value;
            if (e.Delta > 0)
            {
                currentValue++;
                if (currentValue > this.mainSLD.Maximum) currentValue = this.mainSLD.Maximum;
            }
            else if (e.Delta < 0)
            {
                currentValue--;
                if (currentValue < this.mainSLD.Minimum) currentValue = this.mainSLD.Minimum;
            }
            this.mainSLD.Value = currentValue;
        }
        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChangedEvent;
        void mainSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _setValues = true;
            if (_rangeControlEnabled)
            {
                // A value at or below the start pulls the start to one below the truncated value:
                // value 5 with start 7 gives start 4. A value above the stop moves the stop onto
                // it: value 12 with stop 10 gives stop 12.
                if (e.NewValue <= rangeSLD.RangeStartSelected)
                {
                    rangeSLD.RangeStartSelected = ((long)e.NewValue) - 1;
                }
                else if (e.NewValue > rangeSLD.RangeStopSelected)
                {
                    rangeSLD.RangeStopSelected = (long)e.NewValue;
                }
                // The lock follows the bound adjustment, so it receives a value already inside the
                // selection.
                rangeSLD.setRangeLock((long)e.NewValue);
            }

            _setValues = false;
            if (!_setValues && ValueChangedEvent != null)
            {
                ValueChangedEvent(this, e);
            }


        }
        public event EventHandler<RangeSelectionChangedEventArgs> RangeChangedEvent;
        void rangeSLD_RangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            if (!_setValues)
            {
                // New arguments carrying the same start and stop, raised with this control as the
                // sender.
                RangeSelectionChangedEventArgs _new = new RangeSelectionChangedEventArgs(e.NewRangeStart, e.NewRangeStop);
                if (RangeChangedEvent != null)
                    RangeChangedEvent(this, _new);
            }
        }
        public void enableRangeControl(bool state)
        {
            if (state)
            {
                _rangeControlEnabled = true;
                rangeSLD.Visibility = System.Windows.Visibility.Visible;
                // Recalculated after becoming visible and before locking to the current main
                // value.
                rangeSLD.ReCalculateRanges();
                rangeSLD.ReCalculateWidths();
                rangeSLD.setRangeLock((long)mainSLD.Value);
            }
            else
            {
                _rangeControlEnabled = false;
                rangeSLD.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Main and range sliders receive identical bounds, so main values map onto range
        /// positions.
        /// </summary>
        public void setRange(int min, int max)
        {
            this.mainSLD.Minimum = min;
            this.mainSLD.Maximum = max;
            rangeSLD.RangeStart = min;
            rangeSLD.RangeStop = max;
            rangeSLD.MinRange = 1;
        }
        public void getRange(ref int min, ref int max)
        {
            min = (int)this.mainSLD.Minimum;
            max = (int)this.mainSLD.Maximum;
        }
        /// <summary>
        /// The ref arguments are refreshed from rangeSLD afterwards, so the caller sees any
        /// adjustment the range slider made to the requested selection.
        /// </summary>
        public void setRangeSelection(ref int min, ref int max)
        {
            this.rangeSLD.RangeStartSelected = min;
            this.rangeSLD.RangeStopSelected = max;
            min = (int)this.rangeSLD.RangeStartSelected;
            max = (int)this.rangeSLD.RangeStopSelected;
        }
        public void getSelectedRange(ref int min, ref int max)
        {
            min = (int)this.rangeSLD.RangeStartSelected;
            max = (int)this.rangeSLD.RangeStopSelected;
        }
        /// <summary>
        /// Clamps the caller's value to the slider bounds and writes it back through ref. For
        /// example, 150 with maximum 100 returns 100.
        /// </summary>
        public void setValue(ref int value)
        {
            _setValues = true;
            if (value > (int)this.mainSLD.Maximum)
            {
                value = (int)this.mainSLD.Maximum;
            }
            else if (value < (int)this.mainSLD.Minimum)
            {
                value = (int)this.mainSLD.Minimum;
            }
            this.mainSLD.Value = value;
            _setValues = false;
        }
        public int getValue()
        {
            return (int)this.mainSLD.Value;
        }
        #endregion
        public event EventHandler<TriggerPositionArgs> selectionChanged;

        /// <summary>
        /// Jumps to a quarter of the span, truncated: minimum 0 and maximum 10 give 2. It then
        /// raises selectionChanged with a null sender and the fraction 0.25 rather than the value.
        /// </summary>
        private void Button1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mainSLD.Value = (int)(mainSLD.Minimum + (mainSLD.Maximum - mainSLD.Minimum) * 0.25);
            TriggerPositionArgs newValue = new TriggerPositionArgs(0.25);
            if (selectionChanged != null)
                selectionChanged(null, newValue);
        }

        private void Button2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mainSLD.Value = (int)(mainSLD.Minimum + (mainSLD.Maximum - mainSLD.Minimum) * 0.5);
            TriggerPositionArgs newValue = new TriggerPositionArgs(0.5);
            if (selectionChanged != null)
                selectionChanged(null, newValue);
        }

        private void Button3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mainSLD.Value = (int)(mainSLD.Minimum + (mainSLD.Maximum - mainSLD.Minimum) * 0.75);
            TriggerPositionArgs newValue = new TriggerPositionArgs(0.75);
            if (selectionChanged != null)
                selectionChanged(null, newValue);
        }

        /// <summary>
        /// Goes to the minimum and reports fraction 0; Button4 mirrors this with the maximum and
        /// fraction 1.
        /// </summary>
        private void Button0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mainSLD.Value = mainSLD.Minimum;
            TriggerPositionArgs newValue = new TriggerPositionArgs(0);
            if (selectionChanged != null)
                selectionChanged(null, newValue);
        }

        private void Button4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mainSLD.Value = mainSLD.Maximum;
            TriggerPositionArgs newValue = new TriggerPositionArgs(1);
            if (selectionChanged != null)
                selectionChanged(null, newValue);
        }




    }
}
