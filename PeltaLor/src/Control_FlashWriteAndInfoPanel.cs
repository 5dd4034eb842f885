/*
 * Drives a camera plugin's flash-write workflow, a serial console, the ROI frame-rate slider and
 * text box, several option checkboxes that are passed to the device, and a compact info panel that
 * mirrors the main controls. User events call the exp* functions with _pluginID, so every device
 * call targets this plugin instance. A flash write runs on a BackgroundWorker: setLockFunc wraps
 * the whole run, UI changes are marshalled to the dispatcher thread, and the worker polls
 * expIsStateIdle until the device goes idle or the connection drops. A timer handler polls device
 * state under _lockObject and calls recordingStoppedByTrigger. The bfromcheckfixFps flag keeps the
 * slider and text box from re-triggering each other when code changes the frame rate.
 */
namespace PeltaLor
{
    using ObnoBex;
    using PluginInterface;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    public partial class Control : UserControl, ICameraPlugin
    {
        /// <summary>
        /// Timer callback that checks up to three device states in order (idle, trailer recording,
        /// flash write). Any one of them reporting true calls recordingStoppedByTrigger once, and
        /// the remaining queries are skipped.
        /// </summary>
        private void _checkStateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // TryEnter without a timeout returns at once. A tick that finds _lockObject held does
            // nothing, so slow ticks cannot pile up behind each other.
            if (Monitor.TryEnter(_lockObject))
            {
                try
                {
                    bool state = false;
                    // The same ref flag is reused for the later queries. It is only passed on
                    // after the previous query left it false, so an earlier true can never leak
                    // into the next check.
                    expIsStateIdle(ref state, this._pluginID);
                    if (state)
                    {
                        this.recordingStoppedByTrigger();
                    }
                    else
                    {
                        expIsTrailerRecordingActive(ref state, this._pluginID);
                        if (state)
                        {
                            this.recordingStoppedByTrigger();
                        }
                        else
                        {
                            expIsStateFlashWrite(ref state, this._pluginID);
                            if (state)
                            {
                                this.recordingStoppedByTrigger();
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
        }

        /// <summary>
        /// Sends the checkbox state to the device and keeps _isIRIGBEnabled in step with it.
        /// IsChecked.Value requires a non-null (two-state) check value.
        /// </summary>
        private void irigBCB_Click(object sender, RoutedEventArgs e)
        {
            if (irigBCB.IsChecked.Value)
            {
                expSetIRIGBState(true, _pluginID);
                this._isIRIGBEnabled = true;
            }
            else
            {
                expSetIRIGBState(false, _pluginID);
                this._isIRIGBEnabled = false;
            }
        }

        /// <summary>
        /// Shows or collapses the special-settings expander. Off the UI thread, the call re-enters
        /// itself synchronously through Dispatcher.Invoke, so the visibility change always happens
        /// on the dispatcher thread.
        /// </summary>
        private void showDebugMode(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value)
                {
                    this.specialSettingsEXP.Visibility = Visibility.Visible;
                }
                else
                {
                    this.specialSettingsEXP.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new showDebugModeDelegate(this.showDebugMode), new object[] { value });
            }
        }

        private void showGEVWindow_Click(object sender, RoutedEventArgs e)
        {
            expShowGEVParams(this._pluginID);
        }

        private void showStreamWindow_Click(object sender, RoutedEventArgs e)
        {
            expShowStreamParams(this._pluginID);
        }

        /// <summary>
        /// Unchecking hides the serial panel and clears both the transcript and the input box, so a
        /// stale session is not shown when the panel is reopened.
        /// </summary>
        private void serialComCB_Click(object sender, RoutedEventArgs e)
        {
            if (this.serialComCB.IsChecked.Value)
            {
                this.serComSP.Visibility = Visibility.Visible;
            }
            else
            {
                this.serComSP.Visibility = Visibility.Collapsed;
                this.readSerialLB.Text = "";
                this.writeSerialTB.Text = "";
            }
        }

        /// <summary>
        /// On Enter, sends the input text to the device and shows the reply. The text is copied
        /// byte-per-char into unmanaged memory and written, then echoed to the transcript. After a
        /// 100 ms pause, the reply is read back into the same buffer. For example, "ABC" allocates
        /// max(1024, 4) = 1024 bytes holding 41 42 43 00, and 3 bytes are written.
        /// </summary>
        private unsafe void writeSerialTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    // One buffer holds both the outgoing command and the reply: at least 1024 bytes,
                    // and more when the text plus its terminating zero needs it.
                    ptr = Marshal.AllocCoTaskMem(Math.Max(0x400, this.writeSerialTB.Text.Length + 1));
                    // Each UTF-16 char is narrowed to a byte, which keeps only its low 8 bits.
                    int index = 0;
                    while (index < this.writeSerialTB.Text.Length)
                    {
                        ((byte*) ptr.ToPointer())[index] = (byte) this.writeSerialTB.Text[index];
                        index++;
                    }
                    ((byte*) ptr.ToPointer())[index] = 0;
                    // The length passed excludes the terminating zero, so the terminator is not
                    // sent.
                    expWriteData((byte*) ptr.ToPointer(), this.writeSerialTB.Text.Length, this._pluginID);
                    this.readSerialLB.Text = this.readSerialLB.Text + "\n" + this.writeSerialTB.Text;
                    // The pause blocks the calling (UI) thread for 100 ms before the reply is
                    // read.
                    Thread.Sleep(100);
                    // length is in/out. It goes in as the read capacity, fixed at 1024 even if the
                    // buffer was allocated larger, and comes back as the number of bytes read.
                    int length = 0x400;
                    expReadData((byte*) ptr.ToPointer(), ref length, this._pluginID);
                    string str = "";
                    if (length > 0)
                    {
                        // PtrToStringAnsi decodes up to the first zero byte, and Substring then
                        // keeps the first length characters of that string.
                        str = Marshal.PtrToStringAnsi(ptr).Substring(0, length);
                    }
                    if (str != string.Empty)
                    {
                        this.readSerialLB.Text = this.readSerialLB.Text + "\n" + str;
                        this.readSerialLB.ScrollToLine(this.readSerialLB.LineCount - 1);
                    }
                    // There is no finally block, so the buffer is released both here on success
                    // and in the catch, which also swallows the exception.
                    Marshal.FreeCoTaskMem(ptr);
                }
                catch (Exception)
                {
                    Marshal.FreeCoTaskMem(ptr);
                }
            }
        }

        /// <summary>
        /// Passes the checkbox state to the device as the flash-write-after-record-stop option.
        /// </summary>
        private void writeToFlashCB_Click(object sender, RoutedEventArgs e)
        {
            if (this.writeToFlashCB.IsChecked.Value)
            {
                expEnableFlashWriteAfterRecordStop(true, this._pluginID);
            }
            else
            {
                expEnableFlashWriteAfterRecordStop(false, this._pluginID);
            }
        }

        /// <summary>
        /// A flash write is refused while _lockStack holds any entry. Instead, a localized wait
        /// message is shown.
        /// </summary>
        private void WriteToFlash_Click(object sender, RoutedEventArgs e)
        {
            if (_lockStack.Count > 0)
            {
                MessageBox.Show((string) System.Windows.Application.Current.FindResource("Dict_GEV_PleaseWaitUntilProcessHasFinished"));
            }
            else
            {
                this.startWriteToFlash(false);
            }
        }

        /// <summary>
        /// alreadyStarted = true makes the worker skip the start command and only monitor and
        /// update the UI. A new BackgroundWorker is created for every call, and the flag travels as
        /// the boxed DoWork argument.
        /// </summary>
        private void startWriteToFlash(bool alreadyStarted)
        {
            this._flashWriteWorker = new BackgroundWorker();
            this._flashWriteWorker.DoWork += new DoWorkEventHandler(this._flashWriteWorker_DoWork);
            this._flashWriteWorker.RunWorkerAsync(alreadyStarted);
        }

        /// <summary>
        /// Runs on the worker thread. The sequence is: take the lock, switch the UI into
        /// flash-write mode, optionally issue the start command, poll until the device is idle or
        /// the connection is gone, then restore the UI. The finally block releases the lock even if
        /// a step throws.
        /// </summary>
        private void _flashWriteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.setLockFunc(true);
                this.WriteToFlashStarted();
                bool argument = (bool) e.Argument;
                if (!argument)
                {
                    expStartWriteToFlash(this._pluginID);
                    // 0x5dc is 1500 ms. The loop stops the first time the device reports idle, so
                    // without this wait an idle reading taken right after the start command would
                    // end the monitoring at once.
                    Thread.Sleep(0x5dc);
                }
                // The loop has no delay. It polls expIsStateIdle continuously and also ends when
                // _connectionToDeviceLost becomes true or _connected becomes false.
                while (!this._connectionToDeviceLost && this._connected)
                {
                    bool isIdle = false;
                    System.Windows.Forms.Application.DoEvents();
                    expIsStateIdle(ref isIdle, this._pluginID);
                    if (isIdle)
                    {
                        break;
                    }
                }
                this.WriteToFlashEnded();
            }
            finally
            {
                this.setLockFunc(false);
            }
        }

        /// <summary>
        /// Switches the UI into flash-write mode on the dispatcher thread. Controls are disabled
        /// only when _stopRecordRunningFlag is false. _currentMode becomes FlashWrite, the abort
        /// flag is reset, the write button is swapped for the abort button, and a fresh stopwatch
        /// starts for WriteToFlashEnded to read.
        /// </summary>
        private void WriteToFlashStarted()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (!this._stopRecordRunningFlag)
                {
                    this.disableUserInterfaceFunc(true, false);
                }
                this._currentMode = ProgramModes.FlashWrite;
                this.updateUIState();
                this._sdExportAborted = false;
                this.WriteToFlash.Visibility = Visibility.Collapsed;
                this.AbortWriteToFlash.Visibility = Visibility.Visible;
                this.AbortWriteToFlash.IsEnabled = true;
                this.flashProgressSP.Visibility = Visibility.Visible;
                // WriteToFlashEnded stops and reads this stopwatch, so WriteToFlashStarted must
                // run first in every flash-write cycle.
                this._flashWriteWatch = new Stopwatch();
                this._flashWriteWatch.Start();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new WriteToFlashStartedDelegate(this.WriteToFlashStarted), new object[0]);
            }
        }

        /// <summary>
        /// Restores the UI after a flash write. If the write took under 0x7d0 = 2000 ms, was not
        /// aborted, and the device is still connected, an SD-card hint is shown. Example: a fresh
        /// start sleeps 1500 ms, and if the first poll already sees idle, elapsed is about 1500 ms,
        /// which is under 2000, so the hint appears.
        /// </summary>
        private void WriteToFlashEnded()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                this._flashWriteWatch.Stop();
                this.flashProgressSP.Visibility = Visibility.Collapsed;
                if ((((this._flashWriteWatch.ElapsedMilliseconds < 0x7d0L) && !this._sdExportAborted) && !this._connectionToDeviceLost) && this._connected)
                {
                    MessageBox.Show((string) System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_PLEASE_CHECK_IF_YOU_HAVE_INSERTED_SD_CARD"), (string) System.Windows.Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                this.WriteToFlash.Visibility = Visibility.Visible;
                this.AbortWriteToFlash.Visibility = Visibility.Collapsed;
                // Mirrors WriteToFlashStarted: controls are re-enabled only if
                // _stopRecordRunningFlag is false, so a caller that set the flag keeps control of
                // the UI state.
                if (!this._stopRecordRunningFlag)
                {
                    this.disableUserInterfaceFunc(false, false);
                }
                // The mode returns to Stop whatever mode was active before the flash write
                // started.
                this._currentMode = ProgramModes.Stop;
                this.updateUIState();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new WriteToFlashEndedDelegate(this.WriteToFlashEnded), new object[0]);
            }
        }

        /// <summary>
        /// The abort button is disabled first so it cannot be pressed twice. _sdExportAborted
        /// suppresses the short-run SD-card hint. The worker keeps polling until the device reports
        /// idle after the stop command.
        /// </summary>
        private void AbortWriteToFlash_Click(object sender, RoutedEventArgs e)
        {
            this.AbortWriteToFlash.IsEnabled = false;
            this._sdExportAborted = true;
            expStopWriteToFlash(this._pluginID);
        }

        /// <summary>
        /// Builds the info panel. The panel keeps no settings of its own: each label is bound to a
        /// main-window control, and converters turn check states and selected indexes into
        /// visibility or text. Every column width follows the matching label in the shared static
        /// infoHeader, so panel and header stay aligned.
        /// </summary>
        public void createInfoControl()
        {
            this.infoPanel = new ObnoBex.InfoPanel();
            this.infoPanel.cameraSelectionClicked += new EventHandler<EventArgs>(this.infoPanel_cameraSelectionClicked);
            // Two fixed substrings are removed from the model name before it is shown. Replace is
            // case-sensitive, so other casings stay in the name.
            this.infoPanel.CameraModelLB.Content = this._cameraModel.Replace("MotionBLITZ", "").Replace("color", "");
            this.infoPanel.FrameRateLB.SetBinding(ContentControl.ContentProperty, new Binding("Text") { Source = this.frmRateTB });
            this.infoPanel.ShutterLB.SetBinding(ContentControl.ContentProperty, new Binding("Text") { Source = this.shutterTB });
            this.infoPanel.FrameSizeLB.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = this.FramesizeLB });
            this.infoPanel.BlacklevelLB.SetBinding(ContentControl.ContentProperty, new Binding("Value") { Source = this.blacklevelSLD });
            this.infoPanel.GainLB.SetBinding(ContentControl.ContentProperty, new Binding("Text") { Source = this.digitalTB });
            // DynRangeLB carries two bindings: the dual-slope checkbox decides whether it is
            // shown, and the slider supplies its value.
            this.infoPanel.DynRangeLB.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.dualSlopeCB, Converter = new BoolToVisibilityConverter() });
            this.infoPanel.DynRangeLB.SetBinding(ContentControl.ContentProperty, new Binding("Value") { Source = this.dualSlopeSLD });
            // Both Ring and Single stack panels bind to recordModeCB.SelectedIndex, each through
            // its own converter, so the converters alone decide which panel is shown for each
            // record mode.
            this.infoPanel.RingSP.SetBinding(UIElement.VisibilityProperty, new Binding("SelectedIndex") { Source = this.recordModeCB, Converter = new RingVisibilityConverter() });
            this.infoPanel.RingSequencesLB.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this.recordSequenceCB });
            this.infoPanel.RingPostFramesLB.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this.framesAfterTB });
            this.infoPanel.RingPreFramesLB.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this.framesBeforeTB });
            this.infoPanel.RecSizeLB.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = this.maxFramesLB });
            this.infoPanel.RecTimeLB.SetBinding(ContentControl.ContentProperty, new Binding("Content") { Source = this.maxTimeLB });
            this.infoPanel.SingleSP.SetBinding(UIElement.VisibilityProperty, new Binding("SelectedIndex") { Source = this.recordModeCB, Converter = new SingleVisibilityConverter() });
            this.infoPanel.SingleModeLB.SetBinding(ContentControl.ContentProperty, new Binding("Text") { Source = this.singleModeCB });
            this.infoPanel.ExtBurstFramesLB.SetBinding(UIElement.VisibilityProperty, new Binding("SelectedIndex") { Source = this.singleModeCB, Converter = new BurstTriggerModeToVisibilityConverter() });
            this.infoPanel.ExtBurstFramesLB.SetBinding(ContentControl.ContentProperty, new Binding("Value") { Source = this.burstCntSLD, Converter = new BurstFramesCntToStringConvertConverter() });
            this.infoPanel.SyncInGD.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.syncInCB, Converter = new BoolToVisibilityConverter() });
            // The rising- and falling-edge images copy the visibility of the two polarity buttons,
            // so the panel shows whichever edge button is shown in the main view.
            this.infoPanel.SyncInRisingEdgeImg.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.syncInIOPolarityBtn });
            this.infoPanel.SyncInFallingEdgeImg.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.syncInIOPolarityBtn1 });
            this.infoPanel.SyncOutLB.SetBinding(ContentControl.ContentProperty, new Binding("SelectedIndex") { Source = this.syncOutSelectCB, Converter = new SyncOutConverter() });
            this.infoPanel.ExtTriggerImgGD.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.extTriggerCB, Converter = new BoolToVisibilityConverter() });
            this.infoPanel.ExtTriggerRisingEdgeImg.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.externalIOPolarityBtn });
            this.infoPanel.ExtTriggerFallingEdgeImg.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.externalIOPolarityBtn1 });
            this.infoPanel.AutoSaveGD.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.autosaveModeCB, Converter = new BoolToVisibilityConverter() });
            // In this pair pattern, the SP element follows whether the option control is shown at
            // all, and the GD element follows whether it is checked.
            this.infoPanel.ImageBLITZSP.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.frameTriggerCB });
            this.infoPanel.ImageBLITZGD.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.frameTriggerCB, Converter = new BoolToVisibilityConverter() });
            this.infoPanel.StandbySP.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.recordStandbyCB });
            this.infoPanel.StandbyGD.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.recordStandbyCB, Converter = new BoolToVisibilityConverter() });
            this.infoPanel.PowerOnRecordSP.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.recordOnPowerUpCB });
            this.infoPanel.PowerOnRecordGD.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.recordOnPowerUpCB, Converter = new BoolToVisibilityConverter() });
            this.infoPanel.WriteToSDSP.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = this.writeToFlashCB });
            this.infoPanel.WriteToSDGD.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { Source = this.writeToFlashCB, Converter = new BoolToVisibilityConverter() });
            // From here on, width bindings size each panel column to the ActualWidth of its header
            // label.
            this.infoPanel.CameraModelLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.CameraModelLB });
            this.infoPanel.FrameSizeLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.FrameSizeLB });
            this.infoPanel.FrameRateLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.FrameRateLB });
            this.infoPanel.ShutterLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.ShutterLB });
            this.infoPanel.BlacklevelLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.BlacklevelLB });
            this.infoPanel.GainLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.GainLB });
            this.infoPanel.DynRangeGD.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.DynRangeLB });
            this.infoPanel.RecordOptionsGD.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.RecordModeLB });
            this.infoPanel.RecSizeLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.RecordSizeLB });
            this.infoPanel.RecTimeLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.RecordTimeLB });
            this.infoPanel.ExtTriggerGD.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.ExtTriggerLB });
            this.infoPanel.syncGD.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.SyncInLB });
            this.infoPanel.SyncOutLB.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.OutputLB });
            this.infoPanel.FeaturesSP.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = infoHeader.FeaturesLB });
        }

        /// <summary>
        /// Forwards a click on the panel to cameraSelectedHandler, with the plugin ID converted to
        /// double inside ValueArgs.
        /// </summary>
        private void infoPanel_cameraSelectionClicked(object sender, EventArgs e)
        {
            this.cameraSelectedHandler(this, new ValueArgs((double) this._pluginID));
        }

        /// <summary>
        /// Creates the info panel lazily on the first call and then returns the same instance each
        /// time. Header and panel heights are fixed at 0x33 = 51 and 0x1a = 26.
        /// </summary>
        public void getInfoControl(ref UserControl infoHeader, ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight)
        {
            if (this.infoPanel == null)
            {
                this.createInfoControl();
            }
            // The ref parameter infoHeader hides the static field of the same name, so the field
            // must be qualified with the class name.
            infoHeader = Control.infoHeader;
            infoControl = this.infoPanel;
            infoControlHeight = 0x1a;
            infoHeaderHeight = 0x33;
        }

        /// <summary>
        /// Passes the checkbox state to the device as the trigger-window option.
        /// </summary>
        private void enableTriggerWndCB_Click(object sender, RoutedEventArgs e)
        {
            if (this.enableTriggerWndCB.IsChecked.Value)
            {
                expEnableTriggerWindow(true, this._pluginID);
            }
            else
            {
                expEnableTriggerWindow(false, this._pluginID);
            }
        }

        /// <summary>
        /// seeToFixFrameRateFunctions may adjust the rate first. The result is then clamped to the
        /// slider's range; for example, with min 100 and max 5000, an input of 6000 becomes 5000.
        /// The text box and slider are written only when their value differs, which avoids needless
        /// change events. Callers set bfromcheckfixFps so that the slider's ValueChanged ignores
        /// this update.
        /// </summary>
        private void change_roifrmRateTB(int valueFps)
        {
            valueFps = this.seeToFixFrameRateFunctions(valueFps);
            int minFps = (int) this.roifrmRateSLD.Minimum;
            int maxFps = (int) this.roifrmRateSLD.Maximum;
            if (valueFps > maxFps)
            {
                valueFps = maxFps;
            }
            else if (valueFps < minFps)
            {
                valueFps = minFps;
            }
            // Convert.ToInt32 throws if the text box does not hold an integer. On the Enter-key
            // path, that exception is handled by the caller's catch.
            if (Convert.ToInt32(this.roifrmRateTB.Text) != valueFps)
            {
                this.roifrmRateTB.Text = valueFps.ToString();
            }
            if (this.roifrmRateSLD.Value != valueFps)
            {
                this.roifrmRateSLD.Value = valueFps;
            }
        }

        /// <summary>
        /// On Enter, parses the typed rate and applies it with the recursion guard set. If parsing
        /// or applying fails, the text box is reset to frmRateSLD's value and a localized error box
        /// appears.
        /// </summary>
        private void roifrmRateTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                try
                {
                    int valueFps = Convert.ToInt32(this.roifrmRateTB.Text);
                    this.bfromcheckfixFps = true;
                    this.change_roifrmRateTB(valueFps);
                    this.bfromcheckfixFps = false;
                }
                catch
                {
                    this.roifrmRateTB.Text = this.frmRateSLD.Value.ToString();
                    MessageBox.Show((string) System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_CANT_SET_VALUE"), (string) System.Windows.Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Each wheel notch moves the ROI frame rate by exactly 1, whatever the Delta magnitude,
        /// clamped to the slider range. Setting Value then runs the normal ValueChanged path.
        /// </summary>
        private void roifrmRateSLD_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double current = this.roifrmRateSLD.Value;
            if (e.Delta < 0)
            {
                current -= 1.0;
                if (current < this.roifrmRateSLD.Minimum)
                {
                    current = this.roifrmRateSLD.Minimum;
                }
                this.roifrmRateSLD.Value = current;
            }
            else
            {
                current += 1.0;
                if (current > this.roifrmRateSLD.Maximum)
                {
                    current = this.roifrmRateSLD.Maximum;
                }
                this.roifrmRateSLD.Value = current;
            }
        }

        /// <summary>
        /// Every key is marked handled, so the slider's built-in keyboard behaviour never runs.
        /// Right/Left step by 1, Up/Down by 10, PageUp/PageDown (Prior/Next) by 100, and End/Home
        /// jump to the ends. The result is clamped; for example, 995 with max 1000 plus PageUp
        /// gives 1095, which becomes 1000.
        /// </summary>
        private void roifrmRateSLD_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            double current = this.roifrmRateSLD.Value;
            e.Handled = true;
            // The A key sets a fixed value, toggles myDebugMode, and returns before the clamp
            // step.
            if (e.Key == Key.A)
            {
                current = 4914.0;
                this.roifrmRateSLD.Value = current;
                if (this.myDebugMode)
                {
                    this.myDebugMode = false;
                }
                else
                {
                    this.myDebugMode = true;
                }
                return;
            }
            if (e.Key == Key.Right)
            {
                current += 1.0;
            }
            else if (e.Key == Key.Left)
            {
                current -= 1.0;
            }
            else if (e.Key == Key.Up)
            {
                current += 10.0;
            }
            else if (e.Key == Key.Down)
            {
                current -= 10.0;
            }
            else if (e.Key == Key.Prior)
            {
                current += 100.0;
            }
            else if (e.Key == Key.Next)
            {
                current -= 100.0;
            }
            else if (e.Key == Key.End)
            {
                current = this.roifrmRateSLD.Maximum;
            }
            else if (e.Key == Key.Home)
            {
                current = this.roifrmRateSLD.Minimum;
            }
            if (current < this.roifrmRateSLD.Minimum)
            {
                current = this.roifrmRateSLD.Minimum;
            }
            if (current > this.roifrmRateSLD.Maximum)
            {
                current = this.roifrmRateSLD.Maximum;
            }
            this.roifrmRateSLD.Value = current;
        }

        /// <summary>
        /// Recomputes the maximum frame count and recording time from the ROI size. With decimation
        /// active, both dimensions are halved by integer division before the count is taken; for
        /// example, 1280×1024 is counted as 640×512.
        /// </summary>
        private void updateRecordingLabels()
        {
            int frames = 0;
            if (this._decimationModeActive)
            {
                frames = this.getMaxRecordFrames(this._roiCtrlWndSettings.roiControlWidth / 2, this._roiCtrlWndSettings.roiControlHeight / 2);
            }
            else
            {
                frames = this.getMaxRecordFrames(this._roiCtrlWndSettings.roiControlWidth, this._roiCtrlWndSettings.roiControlHeight);
            }
            this.updateRecordingFramesLabel(frames);
            this.updateRecordingTimeLabel(frames, this.getCurrentRoiFramerateSliderValue());
        }

        /// <summary>
        /// Scrolls an expander into view when it opens. Any exception from BringIntoView is
        /// ignored.
        /// </summary>
        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    ((Expander) sender).BringIntoView();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the analog converter formula exactly when the checkbox is checked.
        /// </summary>
        private void analogInputConverterCB_Click(object sender, RoutedEventArgs e)
        {
            if (this.analogInputConverterCB.IsChecked.Value)
            {
                this.showAnalogConverterFormula(true);
            }
            else
            {
                this.showAnalogConverterFormula(false);
            }
        }

        /// <summary>
        /// Changes made while bfromcheckfixFps is set come from code and are ignored. A user value
        /// is truncated to int (1234.7 becomes 1234). In fixed-fps mode it goes through
        /// change_roifrmRateTB under the guard; otherwise it goes to setFramerateToTextBox.
        /// </summary>
        private void roifrmRateSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.bfromcheckfixFps)
            {
                int newValue = (int) e.NewValue;
                if (this.isFpsFix())
                {
                    if (!this.bfromcheckfixFps)
                    {
                        this.bfromcheckfixFps = true;
                        this.change_roifrmRateTB(newValue);
                        this.bfromcheckfixFps = false;
                    }
                }
                else
                {
                    this.setFramerateToTextBox(newValue);
                }
            }
        }

        /// <summary>
        /// Unless _allowPowerOnAndStandby is set, power-on recording and standby recording cannot
        /// both be on. In that case the box is unchecked again and the message names the standby
        /// option using its TextBlock content. The state sent afterwards is the corrected one, so
        /// the device receives false.
        /// </summary>
        private void recordOnPowerUpCB_Click(object sender, RoutedEventArgs e)
        {
            if (!this._allowPowerOnAndStandby && this.recordOnPowerUpCB.IsChecked.Value && this.recordStandbyCB.IsChecked.Value)
            {
                this.recordOnPowerUpCB.IsChecked = false;
                MessageBox.Show(((string) System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_MODE_ACTIVATION_ERROR")) + "\r\n" + ((TextBlock) this.recordStandbyCB.Content).Text, (string) System.Windows.Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            if (this.recordOnPowerUpCB.IsChecked.Value)
            {
                expSetRecordAtPowerState(true, this._pluginID);
            }
            else
            {
                expSetRecordAtPowerState(false, this._pluginID);
            }
        }

        /// <summary>
        /// Public entry point that forwards to enableControl, which handles the thread marshalling.
        /// </summary>
        public void EnableUserControl(bool value)
        {
            this.enableControl(value);
        }

        /// <summary>
        /// Enables or disables the camera controls on the dispatcher thread, re-entering through
        /// Invoke if needed. When an SD card is available, the flash-write options are hidden while
        /// controls are disabled and shown again when enabled.
        /// </summary>
        private void enableControl(bool value)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                this.cameraControlSP.IsEnabled = value;
                if (this._sdAvailable)
                {
                    this.hideFlashWriteOptions(!value);
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableControlDelegate(this.enableControl), new object[] { value });
            }
        }

        /// <summary>
        /// With one argument, the text is the message and the file name comes from the current
        /// short date, with '/' and '\' replaced by '-', plus ".log", resolved against the current
        /// directory. For example, a date shown as day/month/year becomes day-month-year.log. With
        /// two arguments, the first is the path and the second the message, and further arguments
        /// are ignored. Text is appended in ASCII, and errors, including an empty argument list,
        /// end in a message box.
        /// </summary>
        private void WriteLogFile(params string[] list)
        {
            string strLogfilePath = "";
            try
            {
                string message;
                if (list.Length > 1)
                {
                    strLogfilePath = list[0];
                    message = list[1];
                }
                else
                {
                    message = list[0];
                }
                string strDate = DateTime.Now.ToShortDateString().Replace("/", "-").Replace(@"\", "-") + ".log";
                if (strLogfilePath == "")
                {
                    strLogfilePath = strDate;
                }
                StreamWriter writer = new StreamWriter(strLogfilePath, true, Encoding.ASCII);
                writer.Write(message);
                writer.Close();
            }
            catch (Exception exception)
            {
                MessageBox.Show(strLogfilePath + "  WriteLogFile. Error  .." + exception.Message);
            }
        }
    }
}
