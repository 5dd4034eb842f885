using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PluginInterface;

namespace MBApplicationControl
{
    /// <summary>
    /// The main window's transport bar: live, record, stop, playback, open, save, close and delete
    /// buttons, the frame scroll bar (SliderControl) with its markers and selected regions, and
    /// the jumps to trigger, marker, sequence and burst. It only raises events; the host does the
    /// work and sets the bar's state through the public methods.
    /// </summary>
    public partial class MBAppControl : UserControl
    {
        /// <summary>
        /// Where the host shows the bar. Floating is the name the host uses for the floating window
        /// at start; it is the same state as EXTERNAL.
        /// </summary>
        public enum DockState { TOP, BOTTOM, EXTERNAL, Floating = EXTERNAL }

        public delegate void scrollDelegate(object sender, ValueArgs e);

        public event RoutedPropertyChangedEventHandler<DockState> DockStateChanged;
        public event EventHandler<EventArgs> OpenClicked;
        public event EventHandler<EventArgs> removeSelClicked;
        public event EventHandler<EventArgs> removeAllSelections;
        public event EventHandler<EventArgs> stopClicked;
        public event EventHandler<EventArgs> closeClicked;
        public event EventHandler<EventArgs> deleteClicked;
        public event EventHandler<EventArgs> liveViewClicked;
        public event EventHandler<EventArgs> recordClicked;
        public event EventHandler<EventArgs> playBackwardClicked;
        public event EventHandler<EventArgs> playForwardClicked;
        public event EventHandler<EventArgs> saveClicked;
        public event EventHandler<EventArgs> moveWindow;
        public event EventHandler<EventArgs> jumpToTriggerEvent;
        public event EventHandler<EventArgs> controlHeightChanged;
        public event EventHandler<EventArgs> editSelectionChanged;
        public event scrollDelegate scroll;
        public event EventHandler<TimeSpanArgs> computeTimeSpan;
        public event EventHandler<ValueArgs> jumpToSequence;
        public event EventHandler<ValueArgs> searchForFrame;
        /// <summary>
        /// -1: previous marker, -2: next marker, 0 or more: the one-based marker number typed in.
        /// </summary>
        public event EventHandler<LongArgs> jumpToMarker;
        /// <summary>
        /// -1: previous burst, -2: next burst, 0 or more: the one-based burst number typed in.
        /// </summary>
        public event EventHandler<LongArgs> jumpToBurst;

        private DockState _dockState = DockState.BOTTOM;
        private bool _connected = false;
        private bool _recordingModeAvailable = false;
        private bool _roiControlMode = false;
        private string _dockText = "";
        private string _undockText = "";
        private string _burstText = "";

        public MBAppControl()
        {
            InitializeComponent();

            // A missing resource leaves this and the following texts empty.
            try
            {
                openBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_Open");
                saveBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_Save");
                closeBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_Close");
                deleteBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_Delete");
                liveBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_Live");
                recordBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_Record");
                stopBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_Stop");
                triggerBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_JumpToTrigger");
                timeSpanBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_TimeSpan");
                removeSelBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_RemoveSelection");
                removeAllBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_RemoveAllSelections");
                markerLB.Text = (string)Application.Current.FindResource("Dict_AppControl_Marker");
                sequenceLB.Text = (string)Application.Current.FindResource("Dict_AppControl_Sequence");
                dockSideBtn.Content = (string)Application.Current.FindResource("Dict_AppControl_TopBottom");
                _burstText = (string)Application.Current.FindResource("Dict_AppControl_Burst");
                _dockText = (string)Application.Current.FindResource("Dict_AppControl_Dock");
                _undockText = (string)Application.Current.FindResource("Dict_AppControl_Undock");
            }
            catch (Exception) { }

            scrollBar.ValueChangedEvent += scrollBar_ValueChangedEvent;
            scrollBar.editSelectionChanged += scrollBar_editSelectionChanged;
            // SliderControl raises editModeActive without a null check; the bar has nothing to do
            // when an edit starts.
            scrollBar.editModeActive += scrollBar_editModeActive;
            setDockIcon(true);
            enableScrollBar(false);
            enableTimeSearch(false);
        }

        private void raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #region state set by the host

        /// <summary>
        /// Setting a new state raises DockStateChanged; the host then moves the bar.
        /// </summary>
        public DockState dockingStateProperty
        {
            get { return _dockState; }
            set
            {
                DockState oldState = _dockState;
                _dockState = value;
                if (oldState != value && DockStateChanged != null)
                    DockStateChanged(this, new RoutedPropertyChangedEventArgs<DockState>(oldState, value));
            }
        }

        public void isConnected(bool connected)
        {
            _connected = connected;
            updateModeButtons();
        }

        public void enableRecordingMode(bool enable)
        {
            _recordingModeAvailable = enable;
            updateModeButtons();
        }

        /// <summary>
        /// While the camera's ROI is adjusted in live view, only stop is offered; stop ends it, as
        /// does the host with stopModeSelected when the plugin ends the adjustment.
        /// </summary>
        public void roiControlModeSelected()
        {
            _roiControlMode = true;
            updateModeButtons();
        }

        public void stopModeSelected()
        {
            _roiControlMode = false;
            updateModeButtons();
        }

        private void updateModeButtons()
        {
            liveBtn.IsEnabled = _connected && !_roiControlMode;
            recordBtn.IsEnabled = _connected && _recordingModeAvailable && !_roiControlMode;
            openBtn.IsEnabled = !_roiControlMode;
            playBackwardBtn.IsEnabled = !_roiControlMode;
            playForwardBtn.IsEnabled = !_roiControlMode;
        }

        public void disableControl(bool disable)
        {
            this.IsEnabled = !disable;
        }

        public void enableDeleteBtn(bool enable)
        {
            deleteBtn.IsEnabled = enable;
        }

        public void enableCloseBtn(bool enable)
        {
            closeBtn.IsEnabled = enable;
        }

        public void enabledSaveButton(bool enable)
        {
            saveBtn.IsEnabled = enable;
        }

        /// <summary>
        /// The scroll bar and everything that works on the opened images (position, span, save)
        /// are switched together; the host enables saving again for a single image.
        /// </summary>
        public void enableScrollBar(bool enable)
        {
            scrollBar.enableControl(enable);
            posTB.IsEnabled = enable;
            timeSpanBtn.IsEnabled = enable;
            saveBtn.IsEnabled = enable;
        }

        /// <summary>
        /// A time typed into the box searches the frames of the opened recording; the host enables
        /// it only for recordings.
        /// </summary>
        public void enableTimeSearch(bool enable)
        {
            timeTB.IsEnabled = enable;
        }

        public void enableJumpToTrigger(bool enable)
        {
            triggerBtn.IsEnabled = enable;
        }

        public void enableSelection(bool enable)
        {
            scrollBar.enableSelection(enable);
        }

        public void showRemoveButtons(bool show)
        {
            showView(removeSelBtn, show);
            showView(removeAllBtn, show);
        }

        public void enableRecordMarkerView(bool enable)
        {
            showView(markerSP, enable);
        }

        public void enableMultiSequenceView(bool enable)
        {
            showView(sequenceSP, enable);
        }

        /// <summary>
        /// Fills the sequence list with the numbers 1..count; picking one raises jumpToSequence
        /// with its zero-based index.
        /// </summary>
        public void setNumberOfSequences(int count)
        {
            sequenceCB.Items.Clear();
            for (int i = 1; i <= count; ++i)
            {
                sequenceCB.Items.Add(i.ToString());
            }
        }

        public void enableBurstView(bool enable, int burstCountModulo)
        {
            burstLB.Text = _burstText + " (" + burstCountModulo.ToString() + ")";
            showView(burstSP, enable);
        }

        // A view that appears or disappears changes the bar's height, which the host follows.
        private void showView(UIElement view, bool show)
        {
            Visibility visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (view.Visibility != visibility)
            {
                view.Visibility = visibility;
                raise(controlHeightChanged);
            }
        }

        public void setDockIcon(bool docked)
        {
            dockBtn.Content = docked ? _undockText : _dockText;
            dockSideBtn.Visibility = docked ? Visibility.Visible : Visibility.Collapsed;
        }

        public void setMarkerValue(int marker)
        {
            markerTB.Text = marker.ToString();
        }

        public void setBurstValue(long burst)
        {
            burstTB.Text = burst.ToString();
        }

        /// <summary>
        /// While playback runs, the slider's step buttons and its edit key (C) do nothing.
        /// </summary>
        public void playbackRunning(bool running)
        {
            scrollBar.playbackRunning(running);
        }

        #endregion

        #region values the playback and live threads set

        // SliderControl.setSliderValue passes a call from another thread on to its own.
        public void setScrollBarValue(long value)
        {
            scrollBar.setSliderValue(value);
        }

        public void setPosEditText(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string>(setPosEditText), text);
                return;
            }
            posTB.Text = text;
        }

        /// <summary>
        /// Time of the shown frame relative to the trigger, in ms.
        /// </summary>
        public void setRelativeTimestamp(double time)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<double>(setRelativeTimestamp), time);
                return;
            }
            timeTB.Text = time.ToString("0.000");
        }

        public void SetCurrentDisplayFrameRate(int frameRate)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<int>(SetCurrentDisplayFrameRate), frameRate);
                return;
            }
            fpsLB.Text = frameRate.ToString() + " fps";
        }

        public void ClearDisplayFrameRate()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ClearDisplayFrameRate));
                return;
            }
            fpsLB.Text = "";
        }

        #endregion

        #region scroll bar

        public void setScrollBarRange(long min, long max, long value)
        {
            scrollBar.setSliderRange(min, max);
            scrollBar.setSliderValue(value);
            posTB.Text = value.ToString();
        }

        public long getSliderValue()
        {
            return scrollBar.getSliderValue();
        }

        public IInputElement getScrollBar()
        {
            return scrollBar;
        }

        public void addScrollbarMarker(long position, int type)
        {
            scrollBar.addMarker(position, type);
        }

        public void removeAllMarkers()
        {
            scrollBar.removeAllMarkers();
        }

        public void addScrollbarRegion(long start, long end)
        {
            scrollBar.addSelectionRange(start, end);
        }

        public void removeAllRegions()
        {
            scrollBar.removeAllSelections();
        }

        /// <summary>
        /// The selected regions as start/end pairs.
        /// </summary>
        public List<long> getCurrentSelections()
        {
            return scrollBar.getCurrentSelections();
        }

        // The frame-number box follows the slider; the host draws the frame.
        void scrollBar_ValueChangedEvent(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            posTB.Text = ((long)e.NewValue).ToString();
            if (scroll != null)
                scroll(this, new ValueArgs(e.NewValue));
        }

        void scrollBar_editSelectionChanged(object sender, EventArgs e)
        {
            raise(editSelectionChanged);
        }

        void scrollBar_editModeActive(object sender, EventArgs e)
        {
        }

        #endregion

        #region size

        /// <summary>
        /// The height the bar needs at its current width, so a docked row can follow it.
        /// </summary>
        public double getCurrentControlHeight()
        {
            mainPanel.Measure(new Size(ActualWidth > 0 ? ActualWidth : double.PositiveInfinity, double.PositiveInfinity));
            return mainPanel.DesiredSize.Height;
        }

        public double getCurrentControlWidth()
        {
            if (ActualWidth > 0)
                return ActualWidth;
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return DesiredSize.Width;
        }

        // A new width can wrap the buttons into more or fewer lines.
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
                raise(controlHeightChanged);
        }

        #endregion

        #region buttons

        private void dockBtn_Click(object sender, RoutedEventArgs e)
        {
            dockingStateProperty = (_dockState == DockState.EXTERNAL) ? DockState.BOTTOM : DockState.EXTERNAL;
        }

        private void dockSideBtn_Click(object sender, RoutedEventArgs e)
        {
            dockingStateProperty = (_dockState == DockState.TOP) ? DockState.BOTTOM : DockState.TOP;
        }

        // The floating window is dragged by the bar's free space.
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_dockState == DockState.EXTERNAL)
                raise(moveWindow);
        }

        private void openBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(OpenClicked);
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(saveClicked);
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(closeClicked);
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(deleteClicked);
        }

        private void liveBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(liveViewClicked);
        }

        private void recordBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(recordClicked);
        }

        private void stopBtn_Click(object sender, RoutedEventArgs e)
        {
            _roiControlMode = false;
            updateModeButtons();
            raise(stopClicked);
        }

        private void playBackwardBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(playBackwardClicked);
        }

        private void playForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(playForwardClicked);
        }

        private void triggerBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(jumpToTriggerEvent);
        }

        // The span between the first and last frame of the highlighted region.
        private void timeSpanBtn_Click(object sender, RoutedEventArgs e)
        {
            long start = 0;
            long end = 0;
            if (scrollBar.getCurrentSelectionSpan(ref start, ref end) == 0 && computeTimeSpan != null)
                computeTimeSpan(this, new TimeSpanArgs(start, end));
        }

        // The region is removed from the scroll bar first, so the host reads the remaining ones.
        private void removeSelBtn_Click(object sender, RoutedEventArgs e)
        {
            scrollBar.removeCurrentSelection();
            raise(removeSelClicked);
        }

        private void removeAllBtn_Click(object sender, RoutedEventArgs e)
        {
            raise(removeAllSelections);
        }

        // A typed frame number moves the scroll bar, which then raises scroll.
        private void posTB_KeyDown(object sender, KeyEventArgs e)
        {
            long frame;
            if (e.Key == Key.Enter && long.TryParse(posTB.Text, out frame))
                scrollBar.updateSliderValue(frame);
        }

        private void timeTB_KeyDown(object sender, KeyEventArgs e)
        {
            double time;
            if (e.Key == Key.Enter && double.TryParse(timeTB.Text, out time) && searchForFrame != null)
                searchForFrame(this, new ValueArgs(time));
        }

        private void prevMarkerBtn_Click(object sender, RoutedEventArgs e)
        {
            raiseJump(jumpToMarker, -1);
        }

        private void nextMarkerBtn_Click(object sender, RoutedEventArgs e)
        {
            raiseJump(jumpToMarker, -2);
        }

        private void markerTB_KeyDown(object sender, KeyEventArgs e)
        {
            raiseTypedJump(jumpToMarker, markerTB, e);
        }

        private void prevBurstBtn_Click(object sender, RoutedEventArgs e)
        {
            raiseJump(jumpToBurst, -1);
        }

        private void nextBurstBtn_Click(object sender, RoutedEventArgs e)
        {
            raiseJump(jumpToBurst, -2);
        }

        private void burstTB_KeyDown(object sender, KeyEventArgs e)
        {
            raiseTypedJump(jumpToBurst, burstTB, e);
        }

        // Enter sends the typed one-based number; negative numbers are left to the buttons.
        private void raiseTypedJump(EventHandler<LongArgs> handler, TextBox box, KeyEventArgs e)
        {
            long number;
            if (e.Key == Key.Enter && long.TryParse(box.Text, out number) && number >= 0)
                raiseJump(handler, number);
        }

        private void raiseJump(EventHandler<LongArgs> handler, long value)
        {
            if (handler != null)
                handler(this, new LongArgs(value));
        }

        private void sequenceCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sequenceCB.SelectedIndex >= 0 && jumpToSequence != null)
                jumpToSequence(this, new ValueArgs(sequenceCB.SelectedIndex));
        }

        #endregion
    }
}
