/*
 * Implements a frame slider control where the user moves a position with the mouse, the wheel,
 * keys and two step buttons, marks frame ranges as selections and sees point markers beside the
 * track. User changes to the slider value reach the ValueChanged handler, which draws the live
 * edit range, highlights the selection under the position and raises ValueChangedEvent for the
 * host. A System.Timers.Timer repeats steps while a step button is held. Its Elapsed handler runs
 * off the UI thread, so the public getters and setters marshal to the Dispatcher. Selections are
 * kept sorted by start frame in a list whose order matches the children of the drawing canvas, so
 * index-based removals apply to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Timers;
using System.Windows.Threading;


namespace SliderControl
{
    public partial class SliderControl:UserControl
    {
        /// <summary>
        /// Shared live rectangle drawn from the edit anchor to the current position while edit mode
        /// is active; it is added to the drawing canvas on demand and removed when the range is
        /// committed.
        /// </summary>
        private DrawRectangle _currentMovingSelection;
        /// <summary>
        /// These four flags are checked by the input handlers so one source does not start moving
        /// the position while another is active: a held mouse on the slider, a held step key, a
        /// held step button (_fastForwardFlg) and host-reported playback.
        /// </summary>
        private bool _mouseDownFlag;
        private bool _keyDownFlag;
        private bool _fastForwardFlg;
        private bool _playbackRunningFlag;
        /// <summary>
        /// _editModeActive is true between the call that starts a range and the call that ends it;
        /// _editModeAvailable gates both and starts false, so enableSelection(true) must be called
        /// before the C key or startStopEditMode has any effect.
        /// </summary>
        private bool _editModeActive;
        private bool _editModeAvailable;
        /// <summary>
        /// Committed ranges sorted by startPos; the rectangles in _paintCanvas.Children are kept in
        /// the same order so the same indices remove from both.
        /// </summary>
        private List<DrawRectangle> _selections = new List<DrawRectangle>();
        /// <summary>
        /// Point markers sorted by position, mirrored in order by the children of _markerCanvas.
        /// </summary>
        private List<DrawRectangle> _markers = new List<DrawRectangle>();
        /// <summary>
        /// Cleared by setSliderRange and setSliderValue so programmatic changes skip the
        /// ValueChanged work and do not raise ValueChangedEvent.
        /// </summary>
        private bool _notify = true;
        /// <summary>
        /// Selects which step the key and timer path applies: the number is the frame count and POS
        /// or NEG the direction; MOUSE means the timer re-applies the current value instead of
        /// stepping.
        /// </summary>
        public enum UpdateEvent
        {
            KEY_1_POS,
            KEY_1_NEG,
            KEY_10_POS,
            KEY_10_NEG,
            KEY_100_POS,
            KEY_100_NEG,
            MOUSE
        }
        private bool _selectionEnabled = true;
        /// <summary>
        /// Detached placeholders until mainSLD_Loaded swaps in the canvases from the slider
        /// template.
        /// </summary>
        private Canvas _paintCanvas = new Canvas();
        private Canvas _markerCanvas = new Canvas();
        /// <summary>
        /// Edit anchor frame recorded when edit mode starts; -1 until then.
        /// </summary>
        private long _editValueFrom = -1;
        private long _editValueTo = -1;
        /// <summary>
        /// Repeats steps every 100 ms while a step button is held; its Elapsed event runs on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer _updateTimer = new System.Timers.Timer();
        private UpdateEvent _updateEvent = UpdateEvent.MOUSE;
        /// <summary>
        /// Wires the slider, button and timer handlers; preview events let this control see input
        /// before the slider's own handling.
        /// </summary>
        public SliderControl()
        {
            InitializeComponent();
            _currentMovingSelection = new DrawRectangle();
            mainSLD.ValueChanged +=mainSLD_ValueChanged;
            mainSLD.PreviewMouseLeftButtonDown += mainSLD_PreviewMouseLeftButtonDown;
            mainSLD.PreviewMouseLeftButtonUp += mainSLD_PreviewMouseLeftButtonUp;
            StepBackwardButton.PreviewMouseDown += StepBackwardButton_PreviewMouseDown;
            StepForwardButton.PreviewMouseDown += StepForwardButton_PreviewMouseDown;
            StepForwardButton.PreviewMouseUp += Button_PreviewMouseUp;
            StepBackwardButton.PreviewMouseUp +=Button_PreviewMouseUp;
            mainSLD.PreviewKeyDown +=mainSLD_PreviewKeyDown;
            mainSLD.PreviewKeyUp +=mainSLD_PreviewKeyUp;
            mainSLD.PreviewMouseWheel += mainSLD_PreviewMouseWheel;
            mainSLD.Loaded +=mainSLD_Loaded;
            mainSLD.SizeChanged +=mainSLD_SizeChanged;
            _updateTimer.Elapsed +=_updateTimer_Elapsed; 
            _keyDownFlag = false;
            _mouseDownFlag = false;
            _fastForwardFlg = false;
            _editValueFrom = -1;
            _editValueTo = -1;
            _editModeActive = false;
            _editModeAvailable = false;
            _playbackRunningFlag = false;
        }

        /// <summary>
        /// Steps one frame forward at once, then lets the timer repeat the step every 100 ms until
        /// Button_PreviewMouseUp stops it. Focus moves to the slider first so the step keys work
        /// afterwards.
        /// </summary>
        void StepForwardButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isFocusSetToSlider())
            {
                setFocusToSlider();
            }
            // Ignored while another input source is active or playback runs, so a second source
            // does not start stepping on top of the first.
            if (_fastForwardFlg || _keyDownFlag || _playbackRunningFlag|| _mouseDownFlag)
            {
                return;
            }
            _fastForwardFlg = true;
            // The timer is stopped before the interval is set and the first step is taken
            // directly, so the first move happens on press rather than after 100 ms.
            _updateTimer.Stop();
            _updateEvent = UpdateEvent.KEY_1_POS;
            keyUpdateEvent(_updateEvent);
            _updateTimer.Interval = 100;
            _updateTimer.Start();
        }
        /// <summary>
        /// Mirror of the forward handler, stepping one frame back; below the minimum keyUpdateEvent
        /// wraps to the maximum.
        /// </summary>
        void StepBackwardButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isFocusSetToSlider())
            {
                setFocusToSlider();
            }
            if (_fastForwardFlg|| _keyDownFlag || _playbackRunningFlag || _mouseDownFlag)
            {
                return;
            }
            _fastForwardFlg = true;
            _updateTimer.Stop();
            _updateEvent = UpdateEvent.KEY_1_NEG;
            keyUpdateEvent(_updateEvent);
            _updateTimer.Interval = 100;
            _updateTimer.Start();
        }
        /// <summary>
        /// Shared by both step buttons: ends the repeat started on press.
        /// </summary>
        void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _updateTimer.Stop();
            _fastForwardFlg = false;
        }
        /// <summary>
        /// Toggles range editing. The first call raises editModeActive and records the current
        /// frame as the anchor. The second call commits anchor-to-current as a selection with the
        /// bounds ordered, raises editSelectionChanged and removes the live rectangle. Example:
        /// anchor 120 and current 80 give addSelectionRange(80, 120).
        /// </summary>
        public void startStopEditMode()
        {
            if (_editModeAvailable)
            {
                if (_editModeActive)
                {
                    _editValueTo = getSliderValue();
                    if (_editValueTo < _editValueFrom)
                    {
                        addSelectionRange(_editValueTo, _editValueFrom);
                    }
                    else
                    {
                        addSelectionRange(_editValueFrom, _editValueTo);
                    }
                    editSelectionChanged(this, EventArgs.Empty);
                    // The live rectangle is only on the canvas once the value has changed during
                    // editing, so its removal is guarded.
                    if (_paintCanvas.Children.Contains(_currentMovingSelection.rect))
                    {
                        _paintCanvas.Children.Remove(_currentMovingSelection.rect);
                    }
                    _editModeActive = false;
                }
                else
                {
                    editModeActive(this, EventArgs.Empty);
                    _editValueFrom = getSliderValue();
                    _editModeActive = true;
                }
            }
        }
        public void setFocusToSlider()
        {
            FocusHelper.Focus(mainSLD);
        }

        private delegate bool isFocusSetToSliderDelegate();
        /// <summary>
        /// Returns whether the slider has both logical focus and keyboard focus; when called from a
        /// non-UI thread it runs itself on the Dispatcher and returns that result.
        /// </summary>
        public bool isFocusSetToSlider()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new isFocusSetToSliderDelegate(isFocusSetToSlider));
            } 
            else {
                return this.mainSLD.IsFocused && Keyboard.FocusedElement == this.mainSLD;
            }
            
        }
        public event EventHandler<EventArgs> editModeActive;
        /// <summary>
        /// Handles keyboard stepping: Right/Left move 1 frame, Up/Down 10, PageUp/PageDown 100,
        /// each wrapping at the ends as keyUpdateEvent does; C toggles edit mode when playback is
        /// not running.
        /// </summary>
        void mainSLD_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // C is checked before the input-source guard, so it toggles edit mode even while a
            // button or the mouse is held.
            if (e.Key == Key.C && _playbackRunningFlag==false)
            {
                startStopEditMode();
                return;
            }
            if (_fastForwardFlg || _mouseDownFlag)
            {
                return;
            }

            if (e.Key == Key.Up)
            {
                _updateEvent = UpdateEvent.KEY_10_POS;
            }
            else if (e.Key == Key.Down)
            {
                _updateEvent = UpdateEvent.KEY_10_NEG;
            }
            else if (e.Key == Key.Right)
            {
                _updateEvent = UpdateEvent.KEY_1_POS;
            }
            else if (e.Key == Key.Left)
            {
                _updateEvent = UpdateEvent.KEY_1_NEG;
            }
            else if (e.Key == Key.PageUp)
            {
                _updateEvent = UpdateEvent.KEY_100_POS;
            }
            else if (e.Key == Key.PageDown)
            {
                _updateEvent = UpdateEvent.KEY_100_NEG;
            }
            else
            {
                // Any other key clears the flag and is left unhandled, so the slider and its
                // parents still receive it.
                _keyDownFlag = false;
                return;
            }
            _keyDownFlag = true;
            keyUpdateEvent(_updateEvent);
            // Marking the event handled keeps the slider's built-in key handling from also acting
            // on the same key.
            e.Handled = true;
        }

        public event EventHandler<EventArgs> editSelectionChanged;
        void mainSLD_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only step keys clear the flag; releasing other keys leaves it as the last key down
            // set it.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.PageUp || e.Key == Key.PageDown)
            {
                _keyDownFlag = false;
            }
        }
        /// <summary>
        /// Re-lays out every selection and marker rectangle at the new size. Selections map frames
        /// onto (Maximum - Minimum + 1) slots across the canvas width. Example: range 0..99 on a
        /// 200 px canvas gives 2 px per frame, so selection 10..19 is 20 px wide at left 20.
        /// Markers use (Maximum - Minimum) as the divisor and are clamped to 1-2 px.
        /// </summary>
        void mainSLD_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (_selections.Count != 0 )
                {
                    // Clearing and re-adding in list order restores the index match between canvas
                    // children and _selections; this also drops the live edit rectangle, which
                    // mainSLD_ValueChanged adds back on the next move.
                    _paintCanvas.Children.Clear();
                    for (int i = 0; i < _selections.Count; ++i)
                    {
                        double width = (_selections[i].endPos - _selections[i].startPos + 1) * _paintCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum + 1);
                        if (width < 1)
                        {
                            width = 1;
                        }
                        _selections[i].rect.Width = width;
                        _selections[i].rect.Height = _paintCanvas.ActualHeight;
                        _selections[i].rect.Fill = Brushes.LightBlue;
                        _paintCanvas.Children.Add(_selections[i].rect);
                        Canvas.SetLeft(_selections[i].rect, (_selections[i].startPos - mainSLD.Minimum) * _paintCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum + 1));
                    }
                }
                if (_markers.Count != 0 )
                {
                    _markerCanvas.Children.Clear();
                    for (int i = 0; i < _markers.Count; ++i)
                    {
                        double width = (_markers[i].endPos - _markers[i].startPos + 1) * _markerCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum);
                        if (width < 1)
                        {
                            width = 1;
                        }
                        if (width > 2)
                        {
                            width = 2;
                        }
                        _markers[i].rect.Width = width;
                        _markers[i].rect.Height = _markerCanvas.ActualHeight;
                        _markers[i].rect.Fill = _markers[i].rect.Fill;
                        _markerCanvas.Children.Add(_markers[i].rect);
                        Canvas.SetLeft(_markers[i].rect, (_markers[i].startPos - mainSLD.Minimum) * _markerCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum) );
                    }
                }
                
            }
            catch (Exception)
            {
                // Any exception during layout is swallowed here, so it does not leave the handler.
                ;
            }
        }
        /// <summary>
        /// Replaces the placeholder canvases with the template parts named drawPanel and
        /// sequencePanel; anything drawn before this point goes to the detached placeholders.
        /// </summary>
        void mainSLD_Loaded(object sender, RoutedEventArgs e)
        {
            _paintCanvas = (Canvas)mainSLD.Template.FindName("drawPanel", mainSLD);
            _markerCanvas = (Canvas)mainSLD.Template.FindName("sequencePanel", mainSLD);
        }
        /// <summary>
        /// Adds the inclusive frame range start..end (start is expected not to exceed end) as a
        /// selection, merging it with any selections it touches or covers. Bounds are clamped to
        /// the slider range, then each bound that falls inside an existing selection is widened to
        /// that selection's edge. The four branches below remove the absorbed selections from both
        /// the list and the canvas, and then the merged range is inserted at its sorted position.
        /// </summary>
        public void addSelectionRange(long start, long end)
        {
            try
            {
                // At 150 selections a message from the application resources is shown and the
                // range is dropped.
                if (_selections.Count >= 150)
                {
                    System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("Dict_AppControl_MaxSequencesMsg"));
                    return;
                }
                // check if this new range overlaps old ranges
                DrawRectangle dr = new DrawRectangle();
                if (start < mainSLD.Minimum)
                {
                    start = (long)mainSLD.Minimum;
                }
                if (end > mainSLD.Maximum)
                {
                    end = (long)mainSLD.Maximum;
                }
                int StartIndex = -1;
                int EndIndex = -1;
                // StartIndex and EndIndex record which existing selection, if any, contains each
                // bound.
                for (int i = 0; i < _selections.Count; ++i)
                {
                    if (start >= _selections[i].startPos && start <= _selections[i].endPos)
                    {
                        start = _selections[i].startPos;
                        StartIndex = i;
                    }
                    if (end >= _selections[i].startPos && end <= _selections[i].endPos)
                    {
                        end = _selections[i].endPos;
                        EndIndex = i;
                    }
                }
                if (StartIndex != -1 && EndIndex != -1)
                {
                    // Both bounds fall inside one selection, so the range is already covered and
                    // nothing is added.
                    if (StartIndex == EndIndex)
                    {
                        return;
                    }
                    else
                    {
                        // Bounds fall in two different selections, so those two and every
                        // selection between them are absorbed. Example: [10-20],[30-40],[50-60]
                        // with 15..55 becomes 10..60, and all three are removed.
                        _paintCanvas.Children.RemoveRange(StartIndex, EndIndex - StartIndex + 1);
                        _selections.RemoveRange(StartIndex, EndIndex - StartIndex + 1);
                        
                    }
                }
                else if (StartIndex != -1 && EndIndex == -1)
                {
                    // Start is inside a selection and end is in a gap: this removes that selection
                    // plus each following one whose end lies before the new end.
                    int iCount = 1;
                    for (int i = StartIndex; i < _selections.Count - 1; ++i)
                    {
                        if (end > _selections[i + 1].endPos)
                        {
                            ++iCount;
                        }
                    }
                     _paintCanvas.Children.RemoveRange(StartIndex, iCount);
                     _selections.RemoveRange(StartIndex, iCount);
                }
                else if (StartIndex == -1 && EndIndex != -1)
                {
                    // Start is in a gap and end is inside a selection: istart counts selections
                    // starting before start, which is the index of the first covered one. Example:
                    // [10-20],[30-40],[50-60] with 25..55 gives istart 1 and EndIndex 2, leaving
                    // [10-20] and adding 25..60.
                    int istart = 0;
                    for (int i = 0; i < _selections.Count; ++i)
                    {
                        if (start > _selections[i].startPos)
                        {
                            ++istart;
                        }
                    }
                    _paintCanvas.Children.RemoveRange(istart, EndIndex - istart + 1);
                    _selections.RemoveRange(istart, EndIndex - istart + 1);
                }
                else if (StartIndex == -1 && EndIndex == -1)
                {
                    // Both bounds are in gaps: this removes selections from the first one starting
                    // after start up to, but not including, the first one ending at or after end.
                    // Example: with the same list, 5..45 gives istart 0 and iend 2, so [10-20] and
                    // [30-40] go and [50-60] stays.
                    int istart = 0;
                     for (int i = 0; i < _selections.Count; ++i)
                    {
                        if (start > _selections[i].startPos)
                        {
                            ++istart;
                        }
                    }
                     int iend = 0;
                    for (int i = 0; i < _selections.Count; ++i)
                    {
                        if (end > _selections[i].endPos)
                        {
                            ++iend;
                        }
                    }
                    _paintCanvas.Children.RemoveRange(istart, iend-istart);
                    _selections.RemoveRange(istart, iend - istart);
                }
                dr.startPos = start;
                dr.endPos = end;
                // The pixel width uses the same per-frame scale as mainSLD_SizeChanged but is
                // raised to at least 2 px so one-frame ranges stay visible.
                double width =0;
                if (end - start == 0)
                {
                    width = 1;
                }
                else
                {
                    width = (end - start + 1);
                }
               double w = width * _paintCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum + 1);
                if (w < 2)
                {
                    w = 2;
                }
                dr.rect.Width = w;
                dr.rect.Height = _paintCanvas.ActualHeight;
                dr.rect.Fill = Brushes.LightBlue;
                dr.isSelected = true;
                string toolTip;
                // The tooltip shows the frame count and bounds, for example 11 frames (10-20),
                // with singular wording for a single frame.
                if (end - start + 1 == 1)
                {
                    toolTip = (end - start + 1).ToString() + " frame (" + start.ToString() + "-" + end.ToString() + ")";
                }
                else
                {
                    toolTip = (end - start + 1).ToString() + " frames (" + start.ToString() + "-" + end.ToString() + ")";
                }
                dr.rect.ToolTip = toolTip;
                ToolTipService.SetInitialShowDelay(dr.rect, 0);
                Canvas.SetLeft(dr.rect, (start - mainSLD.Minimum) * _paintCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum + 1));
                // The insert index is the count of selections starting earlier, which keeps the
                // list sorted; both collections are inserted at that same index.
                int index = 0;
                for (int i = 0; i < _selections.Count; ++i)
                {
                    if (dr.startPos > _selections[i].startPos)
                    {
                        ++index;
                    }
                }
                _paintCanvas.Children.Insert(index, dr.rect);
                _selections.Insert(index, dr);
            }
            catch (Exception)
            {
                // Errors are swallowed, so the caller receives no exception from a failed add.
                ;
            }
        }
        /// <summary>
        /// Adds a point marker at a frame; positions outside the slider range are ignored. Type 0
        /// draws a red marker and type 1 a green one, each with its own tooltip; any other type
        /// keeps the rectangle's default fill and gets no tooltip. Duplicate positions are allowed,
        /// and the newest marker goes before existing ones at the same frame.
        /// </summary>
        public void addMarker(long position, int type)
        {
            try
            {
                if (position < mainSLD.Minimum || position > mainSLD.Maximum)
                {
                    return;
                }
                DrawRectangle marker = new DrawRectangle();
                marker.startPos = position;
                marker.endPos = position;
                double width = 1;
                // The width is one frame on the marker scale, clamped to 1-2 px so markers stay
                // thin lines. Example: 1000 frames on 500 px gives 0.5, which is raised to 1.
                double w = width * _markerCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum);
                if (w < 1)
                {
                    w = 1;
                }
                else if (w > 2)
                {
                    w = 2;
                }
                marker.rect.Width = w;
                marker.rect.Height = _paintCanvas.ActualHeight;
                if (type == 0)
                {
                    marker.rect.ToolTip = "Marker at frame " + position.ToString();
                    marker.rect.Fill = Brushes.Red;
                } 
                if (type == 1)
                {
                    marker.rect.ToolTip = "ImageBLITZ marker at frame " + position.ToString();
                    marker.rect.Fill = Brushes.Green;
                }
                marker.isSelected = true;
                ToolTipService.SetInitialShowDelay(marker.rect, 0);
                Canvas.SetLeft(marker.rect, (position - mainSLD.Minimum) * _markerCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum));
                int index = 0;
                for (int i = 0; i < _markers.Count; ++i)
                {
                    if (marker.startPos > _markers[i].startPos)
                    {
                        ++index;
                    }
                }
                _markerCanvas.Children.Insert(index, marker.rect);
                _markers.Insert(index, marker);
            }
            catch (Exception)
            {
                ;
            }
        }
        private delegate void checkSelectionDelegate(long value);
        /// <summary>
        /// Re-highlights selections for a position. All selections are reset to light blue and
        /// unselected; then, if selection is enabled, the first one containing the value turns blue
        /// and is marked selected. At most one selection is marked at a time, which is the one
        /// removeCurrentSelection and getCurrentSelectionSpan act on. Marshals to the UI thread
        /// when needed.
        /// </summary>
        private void checkSelection(long value)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new checkSelectionDelegate(checkSelection), value);
                return;
            }
            for (int i = 0; i < _selections.Count; ++i)
            {
                _selections[i].rect.Fill = Brushes.LightBlue;
                _selections[i].isSelected = false;
            }
            if (_selectionEnabled)
            {
                for (int i = 0; i < _selections.Count; ++i)
                {
                    if (value >= _selections[i].startPos && value <= _selections[i].endPos)
                    {
                        _selections[i].rect.Fill = Brushes.Blue;
                        _selections[i].isSelected = true;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Flattens the selections into start/end pairs in sorted order, so [10-20],[30-40] gives
        /// 10,20,30,40; the result is empty when there are none.
        /// </summary>
        public List<long> getCurrentSelections()
        {
            List<long> selections = new List<long>();
            for (int i = 0; i < _selections.Count; ++i)
            {
                selections.Add(_selections[i].startPos);
                selections.Add( _selections[i].endPos);
            }
            return selections;
        }
        /// <summary>
        /// Counts canvas children rather than list entries, so the live edit rectangle also counts
        /// while editing.
        /// </summary>
        public bool isRegionSelected()
        {
            if (_paintCanvas.Children.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stopping the timer first ends any held-button repeat before the controls change state.
        /// </summary>
        public void enableControl(bool value)
        {
            _updateTimer.Stop();
            this.StepBackwardButton.IsEnabled = value;
            this.StepForwardButton.IsEnabled = value;
            this.mainSLD.IsEnabled = value;
           
        }
        /// <summary>
        /// Turning selection off clears the highlight and blocks starting or ending edit mode;
        /// turning it on also makes edit mode available. An edit already in progress stays active.
        /// </summary>
        public void enableSelection(bool value)
        {
            if (value == false)
            {
                for (int i = 0; i < _selections.Count; ++i)
                {
                    _selections[i].rect.Fill = Brushes.LightBlue;
                    _selections[i].isSelected = false;
                }
            }
            _selectionEnabled = value;
            _editModeAvailable = value;
        }
        /// <summary>
        /// Commits an active edit in the same way as the second startStopEditMode call and does
        /// nothing when not editing; the remove methods call it first, so an open edit is committed
        /// before anything is removed.
        /// </summary>
        public void resetEditMode()
        {
            if (_editModeActive)
            {
                _editValueTo = getSliderValue();
                if (_editValueTo < _editValueFrom)
                {
                    addSelectionRange(_editValueTo, _editValueFrom);
                }
                else
                {
                    addSelectionRange(_editValueFrom, _editValueTo);
                }
                editSelectionChanged(this, EventArgs.Empty);
                if (_paintCanvas.Children.Contains(_currentMovingSelection.rect))
                {
                    _paintCanvas.Children.Remove(_currentMovingSelection.rect);
                }
                _editModeActive = false;
            }
        }
        public void removeAllMarkers()
        {
            _markerCanvas.Children.Clear();
            _markers.Clear();
        }
        public void removeAllSelections()
        {
            resetEditMode();
            _paintCanvas.Children.Clear();
            _selections.Clear();
        }

        
        
    
        /// <summary>
        /// Commits any open edit, then removes the selection marked by checkSelection and returns
        /// 0; returns -1 when none is marked.
        /// </summary>
        public int removeCurrentSelection()
        {
            resetEditMode();
            for (int i = 0; i < _selections.Count; ++i)
            {
                if (_selections[i].isSelected)
                {
                    _paintCanvas.Children.Remove(_selections[i].rect);
                    _selections.RemoveAt(i);
                    return 0;
                }
            }
            return -1;
        }
        /// <summary>
        /// Writes the marked selection's bounds into start and end and returns 0; with none marked
        /// it returns -1 and leaves both arguments unchanged.
        /// </summary>
        public int getCurrentSelectionSpan(ref long start, ref long end)
        {
            for (int i = 0; i < _selections.Count; ++i)
            {
                if (_selections[i].isSelected)
                {
                    start = _selections[i].startPos;
                    end = _selections[i].endPos;
                    return 0;
                }
            }
            return -1;
        }
        /// <summary>
        /// Moves one frame per wheel event whatever the size of Delta, clamped at the ends rather
        /// than wrapping as key steps do; ignored while another input source is held. Setting Value
        /// directly runs mainSLD_ValueChanged.
        /// </summary>
        void mainSLD_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(_fastForwardFlg || _keyDownFlag|| _mouseDownFlag)
            {
                return;
            }
            if (!isFocusSetToSlider())
            {
                setFocusToSlider();
            }
            // move the slider up/down by 1 frame
            double value = this.mainSLD.Value;
            if (e.Delta > 0)
            {
                ++value;
                if (value > mainSLD.Maximum)
                {
                    value = mainSLD.Maximum;
                }
            }
            else if (e.Delta < 0)
            {
                --value;
                if (value < mainSLD.Minimum)
                {
                    value = mainSLD.Minimum;
                }
            }
            mainSLD.Value = value;
        }
        /// <summary>
        /// Jumps the slider to the clicked point and treats the mouse as held until button up. A
        /// held step-button flag is cleared, and a held key blocks the jump.
        /// </summary>
        void mainSLD_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // determine the point that has been clicked by the user..
            if(!isFocusSetToSlider())
            {
                setFocusToSlider();
            }
            if (_fastForwardFlg)
            {
                _fastForwardFlg = false;
            }
            if (_keyDownFlag)
            {                                                        
                return;
            }
            // The timer is stopped and put in MOUSE mode, in which an Elapsed call only re-applies
            // the current value.
            _updateTimer.Stop();
            _updateTimer.Interval = 100;
            _updateEvent = UpdateEvent.MOUSE;
            _mouseDownFlag = true;
            // Maps x linearly onto the range and truncates the result: with range 0..1000 on a 500
            // px slider, a click at x = 250 sets the value to 500.
            Point point = e.GetPosition(mainSLD);
            // set the value of the slider as this point..
            mainSLD.Value = (long)(mainSLD.Minimum + point.X / mainSLD.ActualWidth * (mainSLD.Maximum - mainSLD.Minimum));
        }
        
        void mainSLD_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDownFlag = false;
        }
        /// <summary>
        /// Runs on a timer thread; the getters and updateSliderValue it reaches marshal their work
        /// to the UI thread.
        /// </summary>
        void _updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_updateEvent == UpdateEvent.MOUSE)
            {
                long currentValue = getSliderValue();
                updateSliderValue(currentValue);
            }
            else {
                keyUpdateEvent(_updateEvent);            
            }
        }
        /// <summary>
        /// Applies one step of the given size from the current value, wrapping instead of clamping:
        /// past the maximum it jumps to the minimum, and below the minimum it jumps to the maximum.
        /// Example: range 0..500 at 495 with KEY_10_POS gives 505, so the value becomes 0. MOUSE
        /// changes nothing here.
        /// </summary>
        void keyUpdateEvent(UpdateEvent keyEvent)
        {
            long sliderMinimumValue = getMinimumSliderValue();
            long sliderMaximumValue = getMaximumSliderValue();
            long currentPos = getSliderValue();
            if (keyEvent == UpdateEvent.KEY_10_POS)
            {
                long value = currentPos;
                value += 10;
                if (value > sliderMaximumValue)
                {
                    value = sliderMinimumValue;
                }
                updateSliderValue(value);
            }
            else if (keyEvent == UpdateEvent.KEY_10_NEG)
            {
                long value = currentPos;
                value -= 10;
                if (value < sliderMinimumValue)
                {
                    value = sliderMaximumValue;
                }
                updateSliderValue(value);
            }
            else if (keyEvent == UpdateEvent.KEY_1_POS)
            {
                long value = currentPos;
                value += 1;
                if (value > sliderMaximumValue)
                {
                    value = sliderMinimumValue;
                }
                updateSliderValue(value);
            }
            else if (keyEvent == UpdateEvent.KEY_1_NEG)
            {
                long value = currentPos;
                value -= 1;
                if (value < sliderMinimumValue)
                {
                    value = sliderMaximumValue;
                }
                updateSliderValue(value);
            }
            else if (keyEvent == UpdateEvent.KEY_100_POS)
            {
                long value = currentPos;
                value += 100;
                if (value > sliderMaximumValue)
                {
                    value = sliderMinimumValue;
                }
                updateSliderValue(value);
            }
            else if (keyEvent == UpdateEvent.KEY_100_NEG)
            {
                long value = currentPos;
                value -= 100;
                if (value < sliderMinimumValue)
                {
                    value = sliderMaximumValue;
                }
                updateSliderValue(value);
            }
        }
        public Boolean isPlaybackRunning()
        {
            return _playbackRunningFlag;
        }
        /// <summary>
        /// Set by the host; while true, the step buttons and the C key are ignored.
        /// </summary>
        public void playbackRunning(Boolean running)
        {
            _playbackRunningFlag = running;
        }
        public void enableFastForwardControls(Boolean enable)
        {
            StepForwardButton.IsEnabled = enable;
            StepBackwardButton.IsEnabled = enable;
        }
        /// <summary>
        /// Raised for each value change not suppressed by _notify, after the selection highlight is
        /// updated.
        /// </summary>
        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChangedEvent;
        /// <summary>
        /// Central value handler. While editing, it resizes the live rectangle to span the anchor
        /// and the new value in either direction; then it highlights the selection under the value
        /// and forwards the change. It does nothing when _notify is false.
        /// </summary>
        void mainSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_notify)
            {
                try
                {
                    if (_editModeActive)
                    {
                        double width;
                        if (!_paintCanvas.Children.Contains(_currentMovingSelection.rect))
                        {
                            _paintCanvas.Children.Add(_currentMovingSelection.rect);
                        }
                        // Bounds are ordered so moving below the anchor still gives start not
                        // above end; for example, anchor 120 and value 80 span 80..120.
                        if (e.NewValue < _editValueFrom)
                        {
                            _currentMovingSelection.startPos = (long)e.NewValue;                            
                            _currentMovingSelection.endPos = _editValueFrom;
                        }
                        else
                        {
                            _currentMovingSelection.startPos = _editValueFrom;
                            _currentMovingSelection.endPos = (long)e.NewValue; 
                        }
                        
                        width = 0;
                        if (_currentMovingSelection.endPos - _currentMovingSelection.startPos == 0)
                        {
                            width = 1;
                        }
                        else
                        {
                            width = (_currentMovingSelection.endPos - _currentMovingSelection.startPos + 1);
                        }
                        // Uses the same per-frame scale as committed selections, but the minimum
                        // width here is 1 px.
                        double w = width * _paintCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum + 1);
                        if (w < 1)
                        {
                            w = 1;
                        }
                        _currentMovingSelection.rect.Width = w;
                        _currentMovingSelection.rect.Height = _paintCanvas.ActualHeight;
                        _currentMovingSelection.rect.Fill = Brushes.Blue;
                        _currentMovingSelection.isSelected = true;
                        Canvas.SetLeft(_currentMovingSelection.rect, (_currentMovingSelection.startPos - mainSLD.Minimum) * _paintCanvas.ActualWidth / (mainSLD.Maximum - mainSLD.Minimum + 1));
                    }
                }
                catch (Exception)
                {
                    ;
                }
                RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(e.OldValue, e.NewValue);
                checkSelection((long)e.NewValue);
                ValueChangedEvent(this, args);
            }
        }
        /// <summary>
        /// Sets the range with notifications suppressed, so a Value that WPF coerces into the new
        /// range does not reach ValueChangedEvent. The finally block restores _notify even if a
        /// setter throws.
        /// </summary>
        public void setSliderRange(long min, long max)
        {
            try
            {
                _notify = false;
                this.mainSLD.Minimum = min;
                this.mainSLD.Maximum = max;
            }
            finally
            {
                _notify = true;
            }
        }
        private delegate void setSliderValueDelegate(long value);
        /// <summary>
        /// Programmatic set that does not raise ValueChangedEvent. Because the handler is
        /// suppressed, it calls checkSelection itself so the highlight follows the value. Marshals
        /// to the UI thread when called from elsewhere.
        /// </summary>
        public void setSliderValue(long value)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setSliderValueDelegate(setSliderValue), value);
                return;
            }
            try
            {
                _notify = false;
                this.mainSLD.Value = value;
                checkSelection(value);
            }
            finally
            {
                _notify = true;
            }
        }
        private delegate void updateSliderValueDelegate(long value);
        /// <summary>
        /// Set used by stepping; it leaves notifications on, so mainSLD_ValueChanged runs and
        /// ValueChangedEvent is raised. The assignment happens only when the value differs from the
        /// current one.
        /// </summary>
        public void updateSliderValue(long value)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateSliderValueDelegate(updateSliderValue), value);
                return;
            }
            if (value != getSliderValue())
            {
                this.mainSLD.Value = value;
            }
        }
        private delegate long getMaximumValueDelegate();
        /// <summary>
        /// The range getters truncate the double bounds to long and run on the UI thread through
        /// Dispatcher.Invoke when called from another thread.
        /// </summary>
        public long getMaximumSliderValue()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                return (long)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getMaximumValueDelegate(getMaximumSliderValue));
            }
            return (long)mainSLD.Maximum;
        }
        private delegate long getMinimumValueDelegate();
        public long getMinimumSliderValue()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                return (long)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getMinimumValueDelegate(getMinimumSliderValue));
            }
            return (long)mainSLD.Minimum;
        }
        private delegate long getSliderValueDelegate();
        /// <summary>
        /// Returns the current position truncated to a whole frame; it can be called from any
        /// thread.
        /// </summary>
        public long getSliderValue()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                return (long)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getSliderValueDelegate(getSliderValue));
            }
            return (long)(mainSLD.Value);
        }
    }
    /// <summary>
    /// Pairs an inclusive frame range with the rectangle that draws it; markers use equal startPos
    /// and endPos. isSelected marks the one selection under the position.
    /// </summary>
    public class DrawRectangle
    {
        public Rectangle rect;
        public long startPos;
        public long endPos;
        public bool isSelected;
        public DrawRectangle()
        {
            rect = new Rectangle();
        }
        
    }
 
}
