/*
 * Implements the events and query methods of the ICameraPlugin contract for this partial user
 * control. Each plug-in event keeps its subscribers in a private delegate field, and that field is
 * updated with a lock-free compare-and-swap loop so that subscriptions made at the same time from
 * different threads do not overwrite each other. Most query methods either return state cached in
 * fields elsewhere in the class, such as frame rates, gamma, the ROI mode and feature flags, or
 * forward to native exp* calls that identify the device by the ID stored through setPluginID.
 * setPluginID therefore has to run before any method that passes _pluginID or getPluginID() to
 * those calls. The recorded-sequence checks combine a native frame count with a check of the
 * recorded data against the current image size, record mode and sequence count.
 */
using System;
using System.Windows.Controls;

using System.Runtime.InteropServices;
using System.Windows;
using PluginInterface;
using System.Windows.Forms;
using System.Timers;
using System.Windows.Media;
using System.Collections.Generic;

namespace PeltaLor
{
    public partial class Control : System.Windows.Controls.UserControl, ICameraPlugin
    {
        // Backing fields of the ICameraPlugin events below; the plug-in raises the events through them.
        private EventHandler<ImageBLITZArgs> frameTriggerActivatedHandler;
        private EventHandler<ROIArgs> roiControlActivationStateHandler;
        private EventHandler<DimensionArgs> roiControlSizeChangedHandler;
        private EventHandler<EventArgs> triggerOccuredHandler;
        private EventHandler<DataAvailableArgs> dataAvailableHandler;
        private EventHandler<EventArgs> recordingStoppedHandler;
        private EventHandler<InvalidationArgs> internalStorageInvalidateHandler;
        private EventHandler<DisableUIArgs> disableUserInterfaceHandler;
        private EventHandler<StringArgs> updateRecordStopInformationHandler;
        private EventHandler<EventArgs> connectionToDeviceLostHandler;
        private EventHandler<EventArgs> recordingStartedHandler;
        private EventHandler<RecordTimeDependsArgs> recordDependsChangedHandler;
        private EventHandler<ValueArgs> cameraSelectedHandler;
        private EventHandler<AppModeArgs> stopSelectedModeHandler;
        private EventHandler<AppModeArgs> startSelectedModeHandler;

        /// <summary>
        /// Delegates are immutable, so add and remove never edit the list in place. Each builds a
        /// new combined delegate and then swaps it into frameTriggerActivatedHandler.
        /// </summary>
        public event EventHandler<ImageBLITZArgs> frameTriggerActivated
        {
            add
            {
                // Takes a snapshot of the current subscriber list. The swap below succeeds only if
                // the field still holds this snapshot.
                EventHandler<ImageBLITZArgs> eventHandler = frameTriggerActivatedHandler;
                EventHandler<ImageBLITZArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Combine returns a new invocation list made of the snapshot followed by
                    // value. If value is null, the snapshot comes back unchanged.
                    EventHandler<ImageBLITZArgs> value2 = (EventHandler<ImageBLITZArgs>)System.Delegate.Combine(eventHandler2, value);
                    // CompareExchange stores the new list only if the field still equals the
                    // snapshot, and it returns what the field held. If another thread subscribed
                    // in between, the loop condition fails and the combine is retried on the newer
                    // list, so that subscriber is not lost.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ImageBLITZArgs>>(ref frameTriggerActivatedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                // The remove side uses the same snapshot-and-swap loop. Only the delegate
                // operation differs.
                EventHandler<ImageBLITZArgs> eventHandler = frameTriggerActivatedHandler;
                EventHandler<ImageBLITZArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Delegate.Remove drops the last occurrence of value. If value was never
                    // subscribed, the list is returned unchanged. Removing the only handler yields
                    // null, which is the empty state the raising code must allow for.
                    EventHandler<ImageBLITZArgs> value2 = (EventHandler<ImageBLITZArgs>)System.Delegate.Remove(eventHandler2, value);
                    // The swap succeeds only if no other thread changed the field since the
                    // snapshot. Otherwise the removal is redone on the newer list.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ImageBLITZArgs>>(ref frameTriggerActivatedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same thread-safe add/remove loop as frameTriggerActivated, kept in
        /// roiControlActivationStateHandler.
        /// </summary>
        public event EventHandler<ROIArgs> roiControlActivationState
        {
            add
            {
                EventHandler<ROIArgs> eventHandler = roiControlActivationStateHandler;
                EventHandler<ROIArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<ROIArgs> value2 = (EventHandler<ROIArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ROIArgs>>(ref roiControlActivationStateHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            // Unsubscribing a handler that was never added leaves roiControlActivationStateHandler
            // as it was, and the loop ends after one successful swap.
            remove
            {
                EventHandler<ROIArgs> eventHandler = roiControlActivationStateHandler;
                EventHandler<ROIArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<ROIArgs> value2 = (EventHandler<ROIArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ROIArgs>>(ref roiControlActivationStateHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// roiControlSizeChangedHandler.
        /// </summary>
        public event EventHandler<DimensionArgs> roiControlSizeChanged
        {
            add
            {
                EventHandler<DimensionArgs> eventHandler = roiControlSizeChangedHandler;
                EventHandler<DimensionArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<DimensionArgs> value2 = (EventHandler<DimensionArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<DimensionArgs>>(ref roiControlSizeChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<DimensionArgs> eventHandler = roiControlSizeChangedHandler;
                EventHandler<DimensionArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<DimensionArgs> value2 = (EventHandler<DimensionArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<DimensionArgs>>(ref roiControlSizeChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// triggerOccuredHandler.
        /// </summary>
        public event EventHandler<EventArgs> triggerOccured
        {
            add
            {
                EventHandler<EventArgs> eventHandler = triggerOccuredHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref triggerOccuredHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<EventArgs> eventHandler = triggerOccuredHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref triggerOccuredHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// dataAvailableHandler.
        /// </summary>
        public event EventHandler<DataAvailableArgs> dataAvailable
        {
            add
            {
                EventHandler<DataAvailableArgs> eventHandler = dataAvailableHandler;
                EventHandler<DataAvailableArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<DataAvailableArgs> value2 = (EventHandler<DataAvailableArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<DataAvailableArgs>>(ref dataAvailableHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<DataAvailableArgs> eventHandler = dataAvailableHandler;
                EventHandler<DataAvailableArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<DataAvailableArgs> value2 = (EventHandler<DataAvailableArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<DataAvailableArgs>>(ref dataAvailableHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// recordingStoppedHandler.
        /// </summary>
        public event EventHandler<EventArgs> recordingStopped
        {
            add
            {
                EventHandler<EventArgs> eventHandler = recordingStoppedHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref recordingStoppedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<EventArgs> eventHandler = recordingStoppedHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref recordingStoppedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// internalStorageInvalidateHandler.
        /// </summary>
        public event EventHandler<InvalidationArgs> internalStorageInvalidate
        {
            add
            {
                EventHandler<InvalidationArgs> eventHandler = internalStorageInvalidateHandler;
                EventHandler<InvalidationArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<InvalidationArgs> value2 = (EventHandler<InvalidationArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<InvalidationArgs>>(ref internalStorageInvalidateHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<InvalidationArgs> eventHandler = internalStorageInvalidateHandler;
                EventHandler<InvalidationArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<InvalidationArgs> value2 = (EventHandler<InvalidationArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<InvalidationArgs>>(ref internalStorageInvalidateHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// disableUserInterfaceHandler.
        /// </summary>
        public event EventHandler<DisableUIArgs> disableUserInterface
        {
            add
            {
                EventHandler<DisableUIArgs> eventHandler = disableUserInterfaceHandler;
                EventHandler<DisableUIArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<DisableUIArgs> value2 = (EventHandler<DisableUIArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<DisableUIArgs>>(ref disableUserInterfaceHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<DisableUIArgs> eventHandler = disableUserInterfaceHandler;
                EventHandler<DisableUIArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<DisableUIArgs> value2 = (EventHandler<DisableUIArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<DisableUIArgs>>(ref disableUserInterfaceHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// updateRecordStopInformationHandler.
        /// </summary>
        public event EventHandler<StringArgs> updateRecordStopInformation
        {
            add
            {
                EventHandler<StringArgs> eventHandler = updateRecordStopInformationHandler;
                EventHandler<StringArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<StringArgs> value2 = (EventHandler<StringArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<StringArgs>>(ref updateRecordStopInformationHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<StringArgs> eventHandler = updateRecordStopInformationHandler;
                EventHandler<StringArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<StringArgs> value2 = (EventHandler<StringArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<StringArgs>>(ref updateRecordStopInformationHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// connectionToDeviceLostHandler.
        /// </summary>
        public event EventHandler<EventArgs> connectionToDeviceLost
        {
            add
            {
                EventHandler<EventArgs> eventHandler = connectionToDeviceLostHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref connectionToDeviceLostHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<EventArgs> eventHandler = connectionToDeviceLostHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref connectionToDeviceLostHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// recordingStartedHandler.
        /// </summary>
        public event EventHandler<EventArgs> recordingStarted
        {
            add
            {
                EventHandler<EventArgs> eventHandler = recordingStartedHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref recordingStartedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<EventArgs> eventHandler = recordingStartedHandler;
                EventHandler<EventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref recordingStartedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// recordDependsChangedHandler.
        /// </summary>
        public event EventHandler<RecordTimeDependsArgs> recordDependsChanged
        {
            add
            {
                EventHandler<RecordTimeDependsArgs> eventHandler = recordDependsChangedHandler;
                EventHandler<RecordTimeDependsArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<RecordTimeDependsArgs> value2 = (EventHandler<RecordTimeDependsArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<RecordTimeDependsArgs>>(ref recordDependsChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<RecordTimeDependsArgs> eventHandler = recordDependsChangedHandler;
                EventHandler<RecordTimeDependsArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<RecordTimeDependsArgs> value2 = (EventHandler<RecordTimeDependsArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<RecordTimeDependsArgs>>(ref recordDependsChangedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// cameraSelectedHandler.
        /// </summary>
        public event EventHandler<ValueArgs> cameraSelected
        {
            add
            {
                EventHandler<ValueArgs> eventHandler = cameraSelectedHandler;
                EventHandler<ValueArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<ValueArgs> value2 = (EventHandler<ValueArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ValueArgs>>(ref cameraSelectedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<ValueArgs> eventHandler = cameraSelectedHandler;
                EventHandler<ValueArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<ValueArgs> value2 = (EventHandler<ValueArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ValueArgs>>(ref cameraSelectedHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Shares the AppModeArgs type with startSelectedMode but has its own field,
        /// stopSelectedModeHandler, so the two subscriber lists stay separate.
        /// </summary>
        public event EventHandler<AppModeArgs> stopSelectedMode
        {
            add
            {
                EventHandler<AppModeArgs> eventHandler = stopSelectedModeHandler;
                EventHandler<AppModeArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<AppModeArgs> value2 = (EventHandler<AppModeArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<AppModeArgs>>(ref stopSelectedModeHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<AppModeArgs> eventHandler = stopSelectedModeHandler;
                EventHandler<AppModeArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<AppModeArgs> value2 = (EventHandler<AppModeArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<AppModeArgs>>(ref stopSelectedModeHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// The same compare-and-swap subscription pattern, storing subscribers in
        /// startSelectedModeHandler.
        /// </summary>
        public event EventHandler<AppModeArgs> startSelectedMode
        {
            add
            {
                EventHandler<AppModeArgs> eventHandler = startSelectedModeHandler;
                EventHandler<AppModeArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<AppModeArgs> value2 = (EventHandler<AppModeArgs>)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<AppModeArgs>>(ref startSelectedModeHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler<AppModeArgs> eventHandler = startSelectedModeHandler;
                EventHandler<AppModeArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler<AppModeArgs> value2 = (EventHandler<AppModeArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<AppModeArgs>>(ref startSelectedModeHandler, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Stores the ID that every native exp* call in this file receives to address the device.
        /// It must be set before those methods run, or they all pass whatever _pluginID held
        /// before.
        /// </summary>
        public void setPluginID(int ID)
        {
            _pluginID = ID;
        }

        /// <summary>
        /// checkRecordedSequence and readOutSequenceInformation read the ID through this getter,
        /// while the other methods read _pluginID directly. Both give the same value.
        /// </summary>
        public int getPluginID()
        {
            return _pluginID;
        }

        /// <summary>
        /// Returns a constant true, so callers are always told that disconnecting during a
        /// recording is supported.
        /// </summary>
        public bool supportsDisconnectWhileRecording()
        {
            return true;
        }

        public int setUserDefinedName(string name)
        {
            // Forwards the native call's int result to the caller unchanged. No cached name field
            // is updated here.
            return expSetUserDefinedName(name, _pluginID);
        }

        /// <summary>
        /// The shutter time comes from _currentShuttertime in both branches. Only the frame rate
        /// switches to _currentRoiFrameRate while ROI control mode is active.
        /// </summary>
        public void getAcquisitionSettings(ref int frameRate, ref int shutterTime)
        {
            if (_roiControlModeActive)
            {
                frameRate = _currentRoiFrameRate;
                shutterTime = _currentShuttertime;
            }
            else
            {
                frameRate = _currentFrameRate;
                shutterTime = _currentShuttertime;
            }
        }

        public void setBayerInformation(double red, double green, double blue)
        {
            // The current native values are read first, so the native setter is called only when
            // something actually changed.
            double currentRed = 0.0;
            double currentGreen = 0.0;
            double currentBlue = 0.0;
            getBayerInformation(ref currentRed, ref currentGreen, ref currentBlue);
            // The comparison is exact on doubles. For example, current (1.0, 1.0, 1.0) against a
            // request of (1.0, 1.0, 1.0) sends nothing, while a request of 1.0000001 for red
            // counts as a change and sends all three values.
            if (currentRed != red || currentGreen != green || currentBlue != blue)
            {
                expSetColorInformation(red, green, blue, _pluginID);
            }
        }

        public void getBayerInformation(ref double red, ref double green, ref double blue)
        {
            // The colour flag is filled in by the native call but ignored; only the three channel values
            // are returned to the caller.
            bool isColor = false;
            expGetColorInformation(ref isColor, ref red, ref green, ref blue, _pluginID);
        }

        /// <summary>
        /// Gamma is only stored in fields, and nothing is sent to the device here.
        /// getGammaInformation therefore returns exactly the last three values passed in.
        /// </summary>
        public void setGammaInformation(double red, double green, double blue)
        {
            _currentGammaRed = red;
            _currentGammaGreen = green;
            _currentGammaBlue = blue;
        }

        public void getGammaInformation(ref double red, ref double green, ref double blue)
        {
            red = _currentGammaRed;
            green = _currentGammaGreen;
            blue = _currentGammaBlue;
        }

        /// <summary>
        /// Returns the cached _recordAvailable flag without asking the device.
        /// isRecordedSequenceAvailable below performs the live check instead.
        /// </summary>
        public bool recordedSequenceAvailable()
        {
            return _recordAvailable;
        }

        public bool isRecordedSequenceAvailable()
        {
            // The native return code is not checked. If the call leaves frameCount untouched it
            // stays 0, which is read as no recording.
            int frameCount = 0;
            expGetNumberOfAllRecordedFrames(ref frameCount, _pluginID);
            // Nothing recorded means there is nothing to validate, so the pointer and geometry
            // checks in checkRecordedSequence are skipped.
            if (frameCount == 0)
                return false;

            if (checkRecordedSequence())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Validates the recorded data by one of two paths chosen by _recordMode. Single mode
        /// inspects the first bytes of frame 0. Every other mode compares the recording's reported
        /// geometry, mode code and sequence count with the current settings.
        /// </summary>
        public unsafe bool checkRecordedSequence()
        {
            if (_recordMode == RecordMode.SINGLE)
            {
                long timestamp = 0;
                byte digitalIO = 0;
                byte analogIO = 0;
                // Only the returned pointer is used. The timestamp and IO outputs filled by the
                // call are discarded.
                IntPtr ptr = expGetFramePointer(0, ref timestamp, ref digitalIO, ref analogIO, getPluginID());

                // If no pointer to frame 0 is returned, this path treats the recording as not
                // valid.
                if (ptr == IntPtr.Zero)
                    return false;

                // These four reads go through a raw pointer, so the native frame buffer must hold
                // at least four bytes.
                byte pix1 = (byte)*(byte*)ptr.ToPointer();
                byte pix2 = (byte)*(byte*)((byte*)ptr.ToPointer()+1);
                byte pix3 = (byte)*(byte*)((byte*)ptr.ToPointer()+2);
                byte pix4 = (byte)*(byte*)((byte*)ptr.ToPointer()+3);
                // Only the exact byte sequence 0, 255, 0, 255 passes. For example, 0, 255, 0, 254
                // returns false.
                if (pix1 == 0 && pix2 == 255 && pix3 == 0 && pix4 == 255)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                int width = 0;
                int height = 0;
                int recordMode = 0;
                int numSequence = 0;
                // The native side reports the recorded width, height, record mode code and number
                // of sequences through the ref parameters.
                IntPtr ptr = expGetRecordInfoFramePointer(ref width, ref height, ref recordMode, ref numSequence, getPluginID());

                // Unlike the single-mode path, a null pointer here is accepted and returns true
                // before any field is compared.
                if (ptr == IntPtr.Zero)
                    return true;

                // Width and height must each lie between 1 and the ROI control maximum. For
                // example, a width of 0, or of the maximum plus one, rejects the recording.
                if (width <= 0 || width > _roiCtrlWndSettings.roiControlMaxWidth || height <= 0 || height > _roiCtrlWndSettings.roiControlMaxHeight)
                {
                    return false;
                }
                // The recorded size must also equal the current image size exactly, so a recording
                // made at another resolution is rejected.
                if (_imageWidth != width || _imageHeight != height)
                {
                    return false;
                }

                // In ring mode the reported mode code must be 1. Any other code rejects the
                // recording.
                if (_recordMode == RecordMode.RING && recordMode != 1)
                {
                    return false;
                }
                if(_recordMode == RecordMode.SINGLE && recordMode != 0)
                {
                    return false;
                }

                // The number of recorded sequences must equal _currentNumberOfRecordSequences. For
                // example, 4 recorded against 3 configured returns false.
                if (numSequence != _currentNumberOfRecordSequences)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Computes the frame count, trigger frame and trigger timestamp of one sequence from
        /// cached per-sequence counts. The trigger sits _recordTrailerCount frames before the end
        /// of the sequence. The method returns 0 on every path.
        /// </summary>
        public int getRecordedSequenceInformation(int sequence, ref long frameCount, ref long triggerOnFrame, ref double triggerTimestampInMS)
        {
            // The sequence index is used directly on the cached counts with no range check here.
            frameCount = _currentNumberOfFramesInSequence[sequence];
            // With 60 frames and a trailer of 20, the trigger is frame 40. For an empty sequence
            // this becomes minus the trailer count, for example -20.
            triggerOnFrame = frameCount - _recordTrailerCount;
            if (frameCount != 0)
            {
                long trigFrame;
                // For sequence 0 the absolute frame index is the one-based trigger frame minus
                // one. For example, trigger frame 40 reads frame 39.
                if (sequence == 0)
                {
                    trigFrame = triggerOnFrame - 1;
                }
                else
                {
                    // For later sequences, the lengths of all earlier sequences are added first.
                    // With counts [100, 80, 60], sequence 2 and a trailer of 20, the start is 180
                    // and the frame read is 180 + 39 = 219.
                    long sequenceStart = 0;
                    for (int i = 0; i < sequence; i++)
                    {
                        sequenceStart += _currentNumberOfFramesInSequence[i];
                    }
                    trigFrame = sequenceStart + (triggerOnFrame - 1);
                }

                // A trailer longer than the recording makes the index negative. For example, 10
                // frames with a trailer of 20 in sequence 0 gives -11, and the timestamp is then
                // reported as 0 without reading a frame.
                if(trigFrame < 0)
                {
                    triggerTimestampInMS = 0;
                }
                else
                {
                    // Only the timestamp written by getRecordedFrame reaches the caller. The
                    // digital and analog IO values are discarded.
                    string digitalIO = "";
                    int analogIO = 0;
                    getRecordedFrame(trigFrame, ref analogIO, ref triggerTimestampInMS, ref digitalIO);
                }
                
            }
            else
            {
                // An empty sequence reports a timestamp of 0 without calling getRecordedFrame.
                triggerTimestampInMS = 0;
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// The order of calls matters: the sequence is selected on the native side first, because
        /// the frame count read next refers to the currently selected stream sequence.
        /// triggerOnFrame is not written, so the caller's value is left as it was.
        /// </summary>
        public int readOutSequenceInformation(int sequence, ref long frameCount, ref long triggerOnFrame)
        {
            int ret = 0;
            ret = expSetCurrentStreamSequence(sequence, getPluginID());
            // A nonzero result is treated as failure and the selection is retried once. Only a
            // second failure returns -1.
            if (ret != 0)
            {
                ret = expSetCurrentStreamSequence(sequence, getPluginID());
                if (ret != 0)
                {
                    return -(1);
                }
            }

            int numFrames = 0;
            ret = expGetCurrentNumberOfFramesInSequence(ref numFrames, getPluginID());
            // The frame-count read gets the same single retry. frameCount is written only after a
            // successful read, so on -1 the caller's value is untouched.
            if (ret != 0)
            {
                ret = expGetCurrentNumberOfFramesInSequence(ref numFrames, getPluginID());
                if (ret != 0)
                {
                    return -(1);
                }
            }
            frameCount = numFrames;
            return 0;
        }

        /// <summary>
        /// Fills info from the local data format, a series of native text parameters and cached
        /// analog and feature fields. It returns a display label of the form model, space, user
        /// name.
        /// </summary>
        public unsafe string getCameraInformation(ref CameraInformation info)
        {
            IntPtr buf = IntPtr.Zero;

            try
            {
                // getDataType fills the format, and the enum name goes into the text. For example,
                // this gives "Color (BAYER_GRBG)" or "Monochrome (GRAY8)".
                PluginInterface.ImageFormats formats = new PluginInterface.ImageFormats();
                this.getDataType(ref formats);
                string format = "";
                if (_colorCamera)
                {
                    format = "Color (" + formats.format + ")";
                }
                else
                {
                    format = "Monochrome (" + formats.format + ")";
                }
                info.m_DataFormat = format;

                // One 50-byte unmanaged buffer is reused for every text parameter read below.
                buf = Marshal.AllocCoTaskMem(50);
                // The length is passed by ref, so it is reset to 50 before each read in case the
                // native side changes it.
                int bufferLenth = 50;
                expGetParam("ipAddress", buf.ToPointer(), ref bufferLenth, _pluginID);
                // PtrToStringAnsi reads up to the first zero byte, so each value depends on the
                // native side terminating its text within the 50 bytes.
                info.m_IPAdress = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("macAddress", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_MACAdress = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("ipAddressNIC", buf.ToPointer(), ref bufferLenth, _pluginID);
                string nicIP = Marshal.PtrToStringAnsi(buf);
                // Square brackets are removed anywhere in the NIC address text. For example,
                // "[abc]" becomes "abc".
                nicIP = nicIP.Replace("[", "");
                nicIP = nicIP.Replace("]", "");
                info.m_IPAdressNIC = nicIP;
                // The NIC MAC address comes from a cached field, not from a native parameter read.
                info.m_MACAdressNIC = _macAddressNIC;
                bufferLenth = 50;
                expGetParam("cameraName", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_userDefinedName = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("manufacturer", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_Manufacturer = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("model", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_Model = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("serialNumber", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_Serial = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("gigeVersion", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_GigEVersion = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("cameraVersion", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_CameraVersion = Marshal.PtrToStringAnsi(buf);
                bufferLenth = 50;
                expGetParam("memory", buf.ToPointer(), ref bufferLenth, _pluginID);
                info.m_AvailableRAM = Marshal.PtrToStringAnsi(buf);

                // The analog IO section is always marked as available, and its unit, factors and
                // format are copied from cached fields.
                info.m_analogConverterInfo.m_IOsAvailable = true;
                info.m_analogConverterInfo.m_AnalogConverterUnit = _analogInputUnit;
                info.m_analogConverterInfo.m_AnalogConverterA = _analogInputA;
                info.m_analogConverterInfo.m_AnalogConverterB = _analogInputB;
                info.m_analogConverterInfo.m_AnalogConverterFormat = _analogFormat;

                // Feature codes are appended in a fixed order and joined with ", ". For example,
                // if only the multisequence and colour flags are set, the result is "MS, C". If no
                // flag is set, the result is an empty string.
                List<string> tmpFeatures = new List<string>();
                info.m_AvailableFeatures = "";
                if (_multisequenceModeAvailable)
                {
                    tmpFeatures.Add("MS");
                }
                if (_frameTriggerAvailable)
                {
                    tmpFeatures.Add("IB");
                }
                if (_isIRIGBAvailable)
                {
                    tmpFeatures.Add("IG");
                }
                if (_isRecordStartAtPowerOnAvailable)
                {
                    tmpFeatures.Add("PR");
                }
                if (_sdAvailable)
                {
                    tmpFeatures.Add("SD");
                }
                if (_standbyModeAvailable)
                {
                    tmpFeatures.Add("SB");
                }
                if (_colorCamera)
                {
                    tmpFeatures.Add("C");
                }
                for (int i = 0; i < tmpFeatures.Count; i++)
                {
                    if (i > 0)
                    {
                        info.m_AvailableFeatures += ", ";
                    }
                    info.m_AvailableFeatures += tmpFeatures[i];
                }


                // The buffer is released here on the normal path. The catch block releases it when
                // an exception occurs during the reads.
                Marshal.FreeCoTaskMem(buf);

                // An empty user name is replaced by the camera MAC address in square brackets, so
                // the returned label is never just the model followed by a space.
                if (info.m_userDefinedName == string.Empty)
                {
                    info.m_userDefinedName = "[" + info.m_MACAdress + "]";
                }

                return info.m_Model + " " + info.m_userDefinedName;

            }

            catch (Exception)
            {
                // Any exception returns an empty label. info may then hold the values already
                // written before the failure.
                Marshal.FreeCoTaskMem(buf);
                return "";
            }
        }

        /// <summary>
        /// Fills the pixel format from _colorCamera and quad mode from _decimationModeActive.
        /// getCameraInformation relies on this method for its data format text.
        /// </summary>
        public void getDataType(ref ImageFormats formats)
        {
            if (_colorCamera)
            {
                // raw Bayer frames, one byte a pixel; the display converts them with the camera's
                // Bayer factors
                formats.format = ImageFormats.ImageType.BAYER_GRBG;
            }
            else
            {
                formats.format = ImageFormats.ImageType.GRAY8;
            }

            // quadModeEnabled is always written in both branches, so a value the caller set
            // beforehand never survives the call.
            if (_decimationModeActive)
            {
                formats.quadModeEnabled = true;
            }
            else
            {
                formats.quadModeEnabled = false;
            }
        }
    }
}
