/*
 * Shows a header row followed by one row per device, and passes device state between those rows
 * and outside listeners. createNewControlPanel fills the StackPanel controlSP with the shared
 * InfoHeader, then an InfoPanel for each available device or a text line plus separator for each
 * unavailable one. Each InfoPanel is kept in a Hashtable under its device ID. Master, playback and
 * offset events from the panels are raised again as this control's events, and the public set
 * methods push state back to the panel with the given ID. The help tooltip is built from
 * application resources and rebuilt whenever the header's multi-camera display changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PluginInterface;
using System.Threading;
using System.Windows.Threading;

namespace MotionBlitzWpf.ControlHeader
{
    /// <summary>
    /// Interaktionslogik für InfoControl.xaml
    /// </summary>
    public partial class InfoControl : UserControl
    {
        #region variables
        private InfoHeader _infoHeader;
        /// <summary>
        /// Maps a device ID to its InfoPanel. Every loop enumerates the keys as int, so each key
        /// must be a boxed int; a key of any other type would make the unboxing cast throw.
        /// </summary>
        private Hashtable _infoPanelHash = new Hashtable();
        public enum InfoMode
        {
            INTERNAL_FILE = 0,
            EXTERNAL_FILE = 1
        }
        /// <summary>
        /// Written by setMode and never read anywhere else in this class.
        /// </summary>
        private InfoMode _cameraMode;

        private delegate void createInfoTextDelegate();

        /// <summary>
        /// These help strings start empty and stay empty if the resource lookup below fails before
        /// reaching them.
        /// </summary>
        private string masterHelpName = "";
        private string masterCameraHelp = "";
        private string masterFileHelp = "";
        private string multiCamHelpName = "";
        private string multiCamHelp = "";
        private string playbackHelpName = "";
        private string playbackHelp = "";
        private string offsetHelpName = "";
        private string offsetHelp = "";
        private string mainSyncHelp = "";
        private string noImages = "";
        #endregion

        public InfoControl()
        {
            InitializeComponent();

            // FindResource throws if a key is missing, and the cast throws if a resource is not a
            // string. The empty catch swallows both, so strings loaded before the failing key keep
            // their text and the rest stay empty.
            try
            {
                masterHelpName = (string)Application.Current.FindResource("Dict_MainSyncMasterHelpName");
                masterCameraHelp = (string)Application.Current.FindResource("Dict_MainSyncMasterCameraHelp");
                masterFileHelp = (string)Application.Current.FindResource("Dict_MainSyncMasterFileHelp");
                multiCamHelpName = (string)Application.Current.FindResource("Dict_MainSyncMulticamHelpName");
                multiCamHelp = (string)Application.Current.FindResource("Dict_MainSyncMulticamHelp");
                playbackHelp = (string)Application.Current.FindResource("Dict_MainSyncPlaybackHelp");
                playbackHelpName = (string)Application.Current.FindResource("Dict_MainSyncPlaybackHelpName");
                offsetHelpName = (string)Application.Current.FindResource("Dict_MainSyncOffsetHelpName");
                offsetHelp = (string)Application.Current.FindResource("Dict_MainSyncOffsetHelp");
                mainSyncHelp = (string)Application.Current.FindResource("Dict_MainSyncHelp");
                noImages = (string)Application.Current.FindResource("Dict_MainSyncNoImages");
            }
            catch (Exception){}
            
            // The header is created in code and only enters the visual tree when
            // createNewControlPanel adds it to controlSP.
            _infoHeader = new InfoHeader();
            _infoHeader.multiCamCBClicked += new EventHandler<BooleanArgs>(_infoHeader_multiCamCBClicked);

            createInfoText();
        }

        /// <summary>
        /// Builds the header tooltip with mainSyncHelp as its main text. The master section uses
        /// the camera text in multi-camera mode and the file text otherwise. The multi-camera
        /// section is added only in that mode, while the playback and offset sections are always
        /// added.
        /// </summary>
        private void createInfoText()
        {
            if(this.Dispatcher.Thread == Thread.CurrentThread)
            {
                CustomToolTip helpTip = new CustomToolTip(mainSyncHelp, 120, 500);
                if(_infoHeader.isMultiCamMode())
                    helpTip.AddContent(masterHelpName, masterCameraHelp);
                else
                    helpTip.AddContent(masterHelpName, masterFileHelp);
                if(_infoHeader.isMultiCamMode())
                    helpTip.AddContent(multiCamHelpName, multiCamHelp);
                helpTip.AddContent(playbackHelpName, playbackHelp);
                helpTip.AddContent(offsetHelpName, offsetHelp);
                _infoHeader.setToolTip(helpTip);
            }
            else
            {
                // Dispatcher.Invoke blocks until the same method has run again on the UI thread,
                // where the first branch builds the tooltip.
                Dispatcher.Invoke(DispatcherPriority.Normal, new createInfoTextDelegate(createInfoText));
            }
        }

        #region offset and playback delegate
        /// <summary>
        /// Carries a device ID and the offset that applies to it.
        /// </summary>
        public class offsetStateArgs : EventArgs
        {
            public long _offset = 0;
            public long _id;

            public offsetStateArgs(long offset, long id)
            {
                _offset = offset;
                _id = id;
            }
        }

        public event EventHandler<offsetStateArgs> offsetStateValueChanged;
        /// <summary>
        /// The value in e is the ID of the panel whose offset changed. The matching key is found by
        /// scanning the table, and the panel's current offset is raised outward; an ID with no
        /// panel raises nothing.
        /// </summary>
        private void panel_offsetStateChanged(object sender, LongArgs e)
        {
            InfoPanel panel = null;
            foreach (int i in _infoPanelHash.Keys)
            {
                if (_infoPanelHash[i] is InfoPanel)
                {
                    panel = _infoPanelHash[i] as InfoPanel;
                    if (e.value == i)
                    {
                        if (offsetStateValueChanged != null)
                            offsetStateValueChanged(this, new offsetStateArgs(panel.getOffset(), i));
                    }
                }
            }
        }
        #endregion


        #region playbackstate
        public class controlStateArgs : EventArgs
        {
            public bool _enabled = false;
            public long _id;

            public controlStateArgs(bool enabled, long id)
            {
                _enabled = enabled;
                _id = id;
            }
        }
        public event EventHandler<controlStateArgs> playbackStateActive;
        /// <summary>
        /// Uses the same lookup as the offset handler. It raises the panel's current playback
        /// state, which can be true or false, for the clicked ID.
        /// </summary>
        private void panel_playbackStateClicked(object sender, LongArgs e)
        {
            // only one playback state can be clicked. 
            InfoPanel panel = null;
            foreach (int i in _infoPanelHash.Keys)
            {
                if (_infoPanelHash[i] is InfoPanel)
                {
                    panel = _infoPanelHash[i] as InfoPanel;
                    if (e.value == i)
                    {
                        bool state = panel.getPlaybackState();
                        if (playbackStateActive != null)
                            playbackStateActive(this, new controlStateArgs(state, i));
                    }
                }
            }
        }
        #endregion

        #region masterstate
        public event EventHandler<controlStateArgs> masterStateActive;
        /// <summary>
        /// User clicks on a master button go through the same path as programmatic calls, so both
        /// demote every other panel in the same way.
        /// </summary>
        private void panel_masterClicked(object sender, LongArgs e)
        {
            setMasterDevice((int)e.value);
        }
        #endregion

        /// <summary>
        /// Only the panel whose key equals ID is changed; an unknown ID is ignored. No event is
        /// raised here.
        /// </summary>
        public void setOffsetDevice(int ID, long offset, bool enabled)
        {
            InfoPanel panel = null;
            foreach (int i in _infoPanelHash.Keys)
            {
                if (_infoPanelHash[i] is InfoPanel)
                {
                    panel = _infoPanelHash[i] as InfoPanel;
                    if (panel != null)
                    {
                        if (i == ID)
                            panel.setOffset(offset, enabled);
                    }
                }
            }
        }

        /// <summary>
        /// Sets playback on the matching panel only. It neither clears other panels nor raises
        /// playbackStateActive.
        /// </summary>
        public void setPlaybackDevice(int ID)
        {
            InfoPanel panel = null;
            foreach (int i in _infoPanelHash.Keys)
            {
                if (_infoPanelHash[i] is InfoPanel)
                {
                    panel = _infoPanelHash[i] as InfoPanel;
                    if (i == ID)
                        panel.setPlaybackState(true);
                }
            }            
        }

        /// <summary>
        /// The tooltip is rebuilt after the header changes because createInfoText picks its
        /// sections from the header's multi-camera state.
        /// </summary>
        public void showMultiCamMode(Boolean enable)
        {
            if (_infoHeader != null)
            {
                _infoHeader.showMultiCamMode(enable);
                createInfoText();
            }
        }

        /// <summary>
        /// Rebuilds every row from the list. Handlers are first removed from the old panels so they
        /// can no longer call back into this control. The table and children are then cleared, and
        /// the header is re-added as the first child.
        /// </summary>
        public void createNewControlPanel(List<ControlParams> deviceIDsList)
        {
            if (_infoHeader != null)
                _infoHeader.multiCamCB.IsChecked = false;

            // unsubscriibe events
            InfoPanel panel = null;
            foreach (int i in _infoPanelHash.Keys)
            {
                if (_infoPanelHash[i] is InfoPanel)
                {
                    panel = _infoPanelHash[i] as InfoPanel;
                    if (panel != null)
                    {
                        panel.masterClicked -= panel_masterClicked;
                        panel.playbackStateClicked -= panel_playbackStateClicked;
                        panel.offsetStateChanged -= panel_offsetStateChanged;
                    }
                }
            }


            // clear hashtable
            _infoPanelHash.Clear();

            controlSP.Children.Clear();

            controlSP.Children.Add(_infoHeader);

            // create a panel for each deviceID
            foreach (ControlParams cParam in deviceIDsList)
            {
                // Unavailable devices get no InfoPanel and no table entry, so the ID-based setters
                // and setMasterDevice skip them.
                if (cParam._available == true)
                {
                    panel = new InfoPanel(cParam._ID);
                    panel.masterClicked += panel_masterClicked;
                    panel.playbackStateClicked += panel_playbackStateClicked;
                    panel.offsetStateChanged += panel_offsetStateChanged;

                    controlSP.Children.Add(panel);
                    // Hashtable.Add throws on a duplicate ID; by then the panel has already been
                    // subscribed and added to controlSP.
                    _infoPanelHash.Add(cParam._ID, panel);

                    // bind the infopanels size to the defined width
                    Binding bindingPlaybackGD = new Binding("ActualWidth");
                    bindingPlaybackGD.Source = _infoHeader.playbackLB;
                    // The binding source is the header label, so each panel's column grid tracks
                    // that label's ActualWidth and the panel columns stay aligned under the
                    // header.
                    panel.playbackGD.SetBinding(FrameworkElement.WidthProperty, bindingPlaybackGD);
                    Binding bindingMasterGD = new Binding("ActualWidth");
                    bindingMasterGD.Source = _infoHeader.masterLB;
                    panel.masterGD.SetBinding(FrameworkElement.WidthProperty, bindingMasterGD);
                    Binding bindingOffsetGD = new Binding("ActualWidth");
                    bindingOffsetGD.Source = _infoHeader.offsetLB;
                    panel.offsetGD.SetBinding(FrameworkElement.WidthProperty, bindingOffsetGD);
                }
                else
                {
                    // Placeholder row 25 units high that shows the no-images text on one line, cut
                    // off with an ellipsis if it is too long.
                    TextBlock textBlock = new TextBlock();
                    textBlock.TextAlignment = TextAlignment.Center;
                    textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                    textBlock.VerticalAlignment = VerticalAlignment.Center;

                    textBlock.TextWrapping = TextWrapping.NoWrap;
                    textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    textBlock.Height = 25;
                    textBlock.Text = noImages;

                    controlSP.Children.Add(textBlock);
                    
                    // separator line below the entry
                    Label whiteSpaceLabel = new Label();
                    whiteSpaceLabel.Height = 1;
                    whiteSpaceLabel.Background = Brushes.DarkGray;

                    controlSP.Children.Add(whiteSpaceLabel);
 
                }
            }
        }

        /// <summary>
        /// Ticks the header checkbox and resets every panel. Each offset becomes 0 with enabled
        /// false, and each master state is cleared. Both calls pass false as the second argument,
        /// whereas setMasterDevice passes true where its comments say it wants an event.
        /// </summary>
        public void activateMultiCamMode()
        {
            _infoHeader.multiCamCB.IsChecked = true;

            // make all offset values at 0
            // make all masterstates false
            InfoPanel panel = null;
            foreach (int i in _infoPanelHash.Keys)
            {
                if (_infoPanelHash[i] is InfoPanel)
                {
                    panel = _infoPanelHash[i] as InfoPanel;
                    if (panel != null)
                    {
                        panel.setOffset(0, false);
                        panel.setMasterState(false, false);
                    }
                }
            }
        }

        #region multicameraMode
        /// <summary>
        /// INTERNAL_FILE shows the multi-camera controls and EXTERNAL_FILE hides them.
        /// </summary>
        public void setMode(InfoMode mode)
        {
            _cameraMode = mode;
            if (_cameraMode == InfoMode.INTERNAL_FILE)
            {
                showMultiCamMode(true);
            }
            else
            {
                showMultiCamMode(false);
            }
        }

        public event EventHandler<BooleanArgs> multiCamModeChanged;
        private void _infoHeader_multiCamCBClicked(object sender, BooleanArgs e)
        {
            // Passes the header's checkbox click outward with a null sender.
            multiCamModeChanged(null, e);
        }

        #endregion
        /// <summary>
        /// Makes one panel the master. Example: with panels 1, 2 and 3, setMasterDevice(2) clears
        /// the master state of 1 and 3 and keeps their offsets enabled. Panel 2 becomes master with
        /// offset 0 disabled. The events raised are offset (0, 2), then playback (true, 2) only if
        /// playback was off, then master (true, 2). Hashtable order is unspecified, so other
        /// panels' events may come before or after these. An unknown ID demotes every panel and
        /// promotes none.
        /// </summary>
        public void setMasterDevice(int ID)
        {
            InfoPanel panel = null;
            // set all other states to false if not already set false
            foreach (int i in _infoPanelHash.Keys)
            {
                panel = _infoPanelHash[i] as InfoPanel;
                if (panel == null)
                {
                    return; // there are no panels to handle
                }
                else
                {
                    if (i != ID)
                    {
                        // remove master state and offset!
                        panel.setMasterState(false, true); // true, to make trigger event
                        // The panel keeps its current offset value and is re-enabled, so only the
                        // master's offset field ends up disabled.
                        panel.setOffset(panel.getOffset(), true);

                    }
                    else
                    {
                        // if its not set, make it true
                        bool state = panel.getMasterState();
                        if (state == false)
                            panel.setMasterState(true, true); // true, to make trigger event

                        panel.setOffset(0, false); // make no trigger happening

                        // Because setOffset was called with false, the zero offset is announced
                        // here directly so listeners learn that the master's offset is 0.
                        if (offsetStateValueChanged != null)
                            offsetStateValueChanged(this, new offsetStateArgs(0, i));

                        // set playback state to true
                        state = panel.getPlaybackState();
                        if (state == false)
                        {
                            panel.setPlaybackState(true);
                            if (playbackStateActive != null)
                                playbackStateActive(this, new controlStateArgs(true, i));
                        }

                        // trigger new master device
                        if (masterStateActive != null)
                            masterStateActive(this, new controlStateArgs(true, i)); // true, because we want it to be true
                    }
                }
            }
        }

        /// <summary>
        /// Returns this control once controlSP has any children, which createNewControlPanel
        /// guarantees by adding the header; before that it returns null.
        /// </summary>
        public UserControl getControlPanel()
        {
            if (controlSP.Children.Count != 0)
                return this;
            else
                return null;
        }
    }
}
