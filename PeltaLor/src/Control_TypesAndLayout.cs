/*
 * Declares the nested types of the camera control (a connection-parameter struct, mode and
 * polarity enums, delegate signatures) and builds its whole WPF visual tree in code.
 * InitializeComponent first subscribes each control's event to a handler of the partial class. It
 * then fills the combo boxes that are selected by index and binds nine text boxes to their
 * sliders. Next it nests the field-created panels, grids and controls into five expanders under a
 * root StackPanel, which becomes the control's Content. AddChildren, AddColumns, BindText and
 * SetIcon do the repeated placing, binding and icon drawing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PluginInterface;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows.Ink;
using ObnoBex;
using SliderRangeControl;

namespace PeltaLor
{
    /// <summary>
    /// A User Control to control a high speed camera through the camera plugin interface
    /// </summary>
    public partial class Control : UserControl, ICameraPlugin
    {
        #region "Structs"
        /// <summary>
        /// Some connection parameters to set ethernet stream modus
        /// </summary>
        public struct CONNECTIONPARAMS
        {
            /// <summary>
            /// All fields are public and mutable, and the type is a struct. A copy read from a
            /// field or a collection is changed on its own, and the change does not reach the
            /// stored value unless it is written back.
            /// </summary>
            public bool Available;
            public int GevSCPSPacketSize;
            public int InterPacketDelay;
            public int OutputPacketDelay;
            public int FirstPacketTimeout;
            public int PacketTimeout;
            public int RequestTimeout;
            public int DefaultImageTimeout;
            public int AnswerTimeout;
            public int HeartbeatTimeout;
            public int HeartbeatInterval;
            public int MaximumPendingResends;
            public bool FastReadoutActive;
            public int RequestMode;
            public int  OutputDataRate;
        }
        #endregion
        /// <summary>
        /// Static, so every Control instance in the process shares this one stack, and it lives as
        /// long as the type does.
        /// </summary>
        public static Stack<object> _lockStack = new Stack<object>();
        /// <summary>
        /// Static as well, so all instances read and write the same header object.
        /// </summary>
        private static InfoHeader infoHeader= new InfoHeader();

        #region "Enums"
        /// <summary>
        /// The members have no explicit values, so they number 0 to 4 in declaration order.
        /// Reordering them changes every value that is cast to or from int.
        /// </summary>
        private enum ProgramModes
        {
            Record,
            Live,
            Stop,
            ReadoutMode,
            FlashWrite
        }

        /// <summary>
        /// SINGLE = 0 and RING = 1 line up with the indexes of the "Single" and "Ring" items that
        /// InitializeComponent gives recordModeCB.
        /// </summary>
        private enum RecordMode
        {
            SINGLE,
            RING
        }

        /// <summary>
        /// Implicit values 0 to 4 in declaration order. CUBES is last, so adding a member before it
        /// shifts its number.
        /// </summary>
        private enum SUPPORTEDCAMERAS
        {
            CUBE6,
            CUBE7,
            CUBE8,
            CUBE6L,
            // not yet identified
            CUBES
        }

        /// <summary>
        /// The order matches singleModeCB's items ("Record until end", "Record while trigger",
        /// "Burst trigger"), so index 2 is BURSTTRIGGER.
        /// </summary>
        private enum SingleRecordMode
        {
            RECORDUNTILEND,
            RECORDWHILETRIGGER,
            BURSTTRIGGER
        }

        /// <summary>
        /// Result code of the driver's I/O calls.
        /// </summary>
        private enum AcquisitionStatus
        {
            /// <summary>
            /// Only success has a name. Any other driver result is compared against ACQ_STATUS_OK
            /// or used as a plain int.
            /// </summary>
            ACQ_STATUS_OK = 0
        }

        /// <summary>
        /// Result of startRecordMode and stopRecordMode for the host.
        /// </summary>
        private enum ErrorType
        {
            NO_ERROR = 0,
            DRIVER_ERROR = -1
        }

        /// <summary>
        /// Edge of the sync-in and ARM signals as the driver takes it; polarity 0 shows the second
        /// (falling edge) button, as readSyncInState does.
        /// </summary>
        private enum POLARITY
        {
            FALLING_EDGE = 0,
            RISING_EDGE = 1
        }

        /// <summary>
        /// Uses the same numbers as POLARITY, 0 for falling and 1 for rising. A value cast from one
        /// enum to the other keeps its meaning.
        /// </summary>
        private enum SYNCARMPOLARITY
        {
            FALLING_EDGE = 0,
            RISING_EDGE = 1
        }

        /// <summary>
        /// Sync-out mode, the same value as the index in syncOutSelectCB.
        /// </summary>
        private enum SYNCOUTSTATE
        {
            READY_OUT = 0,
            ARM_OUT = 1
        }
        #endregion

        #region "Delegates"
        public delegate void DataAvailableDelegate(IntPtr data, int size, int frames, int triggerOnFrame, int bpp, int errors);
        /// <summary>
        /// All four ROI values are passed by ref, so the called method can adjust offsets or sizes
        /// in place. The caller then sees the adjusted values after the call returns.
        /// </summary>
        private delegate void SetROIToCamDelegate(ref int offsetX, ref int offsetY, ref int width, ref int height);
        public delegate void StateChangedDelegate(int mode);
        private delegate void WriteToFlashEndedDelegate();
        private delegate void WriteToFlashStartedDelegate();
        private delegate void activateLowLightModeDelegate(bool enable);
        private delegate void activateMaxShutterDelegate(bool value);
        private delegate void centerROIChangedDelegate(bool value);
        private delegate void checkCenterRoiDelegate(bool value);
        /// <summary>
        /// Turns a byte count held in a long into display text, such as the free-space label shows.
        /// </summary>
        private delegate string convertSpaceDelegate(long space);
        private delegate void dllTriggerDelegate();
        private delegate void enableCameraSettingsDelegate(bool value);
        private delegate void enableControlDelegate(bool value);
        private delegate int enableDecimationModeDelegate(bool value);
        private delegate void enableFlashWriteOptionsDelegate(bool value);
        private delegate void enableFrameRateSliderDelegate(bool value);
        private delegate void enableFrameRateTextBoxDelegate(bool value);
        private delegate void enableMaxShutterDelegate(bool value);
        private delegate void enableRecordSettingsDelegate(bool value);
        private delegate void enableRecordStandbyDelegate(bool value);
        private delegate void enableTemperatureViewDelegate(bool value);
        private delegate void expandCameraSettingsDelegate(bool value);
        private delegate void expandRecordSettingsDelegate(bool value);
        private delegate int getCurrentBlacklevelDelegate();
        private delegate int getCurrentBurstCountDelegate();
        private delegate double getCurrentDigitalGainDelegate();
        private delegate int getCurrentDualSlopeValueDelegate();
        private delegate int getCurrentFrameRateDelegate();
        private delegate int getCurrentRoiFramerateSliderValueDelegate();
        private delegate int getCurrentShutterDelegate();
        private delegate double getDigitalGainValueDelegate();
        private delegate int getExtTriggerPolarityDelegate();
        private delegate int getMaxRecordFramesDelegate(int imageWidth, int imageHeight);
        private delegate int getMaxRoiFrameRateDelegate();
        private delegate int getSyncInPolarityDelegate();
        private delegate int getSyncOutPolarityDelegate();
        private delegate int getSyncOutStateDelegate();
        #endregion

        #region "Layout"
        /// <summary>
        /// Every layout element is created by a field initializer, so it exists before the
        /// constructor body runs. InitializeComponent then only arranges, binds and subscribes
        /// these instances and creates few of its own.
        /// </summary>
        private StackPanel flashControlSP = new StackPanel();
        private StackPanel cameraControlSP = new StackPanel();
        private StackPanel mainCameraSettingsSP = new StackPanel();
        private StackPanel mainCamSettingsSP = new StackPanel();
        private StackPanel shutterSP1 = new StackPanel();
        private StackPanel ioCamSettingsSP = new StackPanel();
        private StackPanel AnalogConverterSP = new StackPanel();
        private StackPanel advancedCameSettingsSP = new StackPanel();
        private StackPanel dualSlopeSP = new StackPanel();
        private StackPanel roiControlSP = new StackPanel();
        private StackPanel shutterSP2 = new StackPanel();
        private StackPanel roiCanvasSP = new StackPanel();
        private StackPanel recordingSP = new StackPanel();
        private StackPanel singleModeSP = new StackPanel();
        private StackPanel burstCntSP = new StackPanel();
        private StackPanel ringModeSP = new StackPanel();
        private StackPanel autosaveModeSP = new StackPanel();
        private StackPanel ringModeAutoSaveExtensionSP = new StackPanel();
        private StackPanel frameTriggerSP = new StackPanel();
        private StackPanel debugSP = new StackPanel();
        private StackPanel serComSP = new StackPanel();

        /// <summary>
        /// Each grid here is filled by AddColumns, which gives every child its own equal-width
        /// column in one row.
        /// </summary>
        private Grid flashSP = new Grid();
        private Grid flashProgressSP = new Grid();
        private Grid sizeGD1 = new Grid();
        private Grid frmRateGD = new Grid();
        private Grid blacklevelGD = new Grid();
        private Grid digitalGD = new Grid();
        private Grid defaultGD = new Grid();
        private Grid dualSlopeGD = new Grid();
        private Grid decimationModeGD = new Grid();
        private Grid roiSizeGD = new Grid();
        private Grid offsetXGD = new Grid();
        private Grid offsetYGD = new Grid();
        private Grid offsetWidthGD = new Grid();
        private Grid offsetHeightGD = new Grid();
        private Grid maxFramerateGD = new Grid();
        private Grid roiControlOptionsGD1 = new Grid();
        private Grid roiControlOptionsGD2 = new Grid();
        private Grid recordModeGD = new Grid();
        private Grid maxImagesGD = new Grid();
        private Grid recordSequencesGD = new Grid();
        private Grid totalImagesGD = new Grid();
        private Grid savePositionFromGD = new Grid();
        private Grid savePositionToGD = new Grid();
        private Grid SizeImagesGD = new Grid();
        private Grid RecordFileGD = new Grid();
        private Grid freeSpaceGD = new Grid();
        private Grid recordSizeGD = new Grid();
        private Grid triggerGrayValGD = new Grid();
        private Grid triggerChangeValGD = new Grid();

        /// <summary>
        /// WriteToFlash and AbortWriteToFlash sit side by side in flashSP. The abort button starts
        /// collapsed, along with the progress grid.
        /// </summary>
        private Button WriteToFlash = new Button();
        private Button AbortWriteToFlash = new Button();
        private Button roiControlButton = new Button();
        /// <summary>
        /// externalIOPolarityBtn and externalIOPolarityBtn1 share one Click handler, as do the two
        /// sync-in buttons and the two ARM buttons. The handler sees which one was pressed through
        /// its sender argument.
        /// </summary>
        private Button externalIOPolarityBtn = new Button();
        private Button externalIOPolarityBtn1 = new Button();
        private Button syncInIOPolarityBtn = new Button();
        private Button syncInIOPolarityBtn1 = new Button();
        private Button positiveARMBtn = new Button();
        private Button negativeARMBtn = new Button();
        private Button applyAnalogInputBtn = new Button();
        private Button defaultBtn = new Button();
        private Button maximizeBtn = new Button();
        private Button fullWidthBtn = new Button();
        private Button revertRoiBtn = new Button();
        private Button setRoiBtn = new Button();
        private Button recordFileBtn = new Button();
        private Button formatOptionsBtn = new Button();
        private Button updateTriggerBtn = new Button();
        private Button autoTriggerBtn = new Button();
        private Button showStreamWindow = new Button();
        private Button showGEVWindow = new Button();

        /// <summary>
        /// Only camSettingsEXP, recordEXP and specialSettingsEXP subscribe expander_Expanded.
        /// cameraIOEXP and advancedEXP expand without it.
        /// </summary>
        private Expander camSettingsEXP = new Expander();
        private Expander cameraIOEXP = new Expander();
        private Expander advancedEXP = new Expander();
        private Expander recordEXP = new Expander();
        private Expander specialSettingsEXP = new Expander();

        /// <summary>
        /// These images get no file source; SetIcon draws each one as a 16 by 16 vector figure.
        /// </summary>
        private Image camSettingsHelp = new Image();
        private Image TempWarningImg = new Image();
        private Image TempOkImg = new Image();
        private Image IOToolTip = new Image();
        private Image AdvancedToolTip = new Image();
        private Image RecordSettingsToolTip = new Image();
        private Image IBLITZToolTip = new Image();

        private Label triggerModusLB = new Label();
        /// <summary>
        /// TempLabel and the two temperature images sit in the camera-settings expander header, so
        /// they stay visible while the expander is collapsed.
        /// </summary>
        private Label TempLabel = new Label();
        private Label FramesizeLB = new Label();
        private Label FrameModeLB = new Label();
        private Label decimationModeInfoLB = new Label();
        private Label imageSizeLabel = new Label();
        private Label maxFramesLB = new Label();
        private Label maxTimeLB = new Label();
        private Label timeBeforeTB = new Label();
        private Label timeAfterTB = new Label();
        private Label exportSizeLB = new Label();
        private Label freeSpaceLB = new Label();

        /// <summary>
        /// Of these ten sliders, nine are bound to a text box through BindText. shutterSLD is the
        /// only one without a binding, so shutterTB's text is not updated from it automatically.
        /// </summary>
        private Slider frmRateSLD = new Slider();
        private Slider shutterSLD = new Slider();
        private Slider blacklevelSLD = new Slider();
        private Slider digitalSLD = new Slider();
        private Slider dualSlopeSLD = new Slider();
        private Slider roifrmRateSLD = new Slider();
        private Slider burstCntSLD = new Slider();
        private Slider recordSizeSLD = new Slider();
        private Slider triggerGrayValSLD = new Slider();
        private Slider triggerChangeValSLD = new Slider();

        /// <summary>
        /// Several of these text boxes mirror a slider value through a binding, and the ROI boxes
        /// take typed values on KeyDown or on losing focus.
        /// </summary>
        private TextBox frmRateTB = new TextBox();
        private TextBox shutterTB = new TextBox();
        private TextBox AnalogInputALB = new TextBox();
        private TextBox AnalogInputBLB = new TextBox();
        private TextBox AnalogFormatLB = new TextBox();
        private TextBox AnalogInputUnitLB = new TextBox();
        private TextBox blacklevelTB = new TextBox();
        private TextBox digitalTB = new TextBox();
        private TextBox dualTB = new TextBox();
        private TextBox roifrmRateTB = new TextBox();
        private TextBox offsetXTB = new TextBox();
        private TextBox offsetYTB = new TextBox();
        private TextBox widthTB = new TextBox();
        private TextBox heightTB = new TextBox();
        private TextBox maxFpsTB = new TextBox();
        private TextBox burstCntTB = new TextBox();
        private TextBox framesBeforeTB = new TextBox();
        private TextBox framesAfterTB = new TextBox();
        private TextBox totalImagesTB = new TextBox();
        private TextBox fromFrameTB = new TextBox();
        private TextBox toFrameTB = new TextBox();
        private TextBox recordFileTB = new TextBox();
        private TextBox recordSizeTB = new TextBox();
        private TextBox triggerGrayValTB = new TextBox();
        private TextBox triggerChangeValTB = new TextBox();
        private TextBox writeSerialTB = new TextBox();
        private TextBox readSerialLB = new TextBox();

        private CheckBox LowLightCB = new CheckBox();
        private CheckBox maxShutterCB = new CheckBox();
        private CheckBox fpsFixCB = new CheckBox();
        private CheckBox extTriggerCB = new CheckBox();
        private CheckBox syncInCB = new CheckBox();
        private CheckBox analogInputConverterCB = new CheckBox();
        private CheckBox irigBCB = new CheckBox();
        private CheckBox dualSlopeCB = new CheckBox();
        private CheckBox decimationModeCB = new CheckBox();
        private CheckBox temperatureCB = new CheckBox();
        private CheckBox centerRoiCB = new CheckBox();
        private CheckBox autosaveModeCB = new CheckBox();
        private CheckBox frameTriggerCB = new CheckBox();
        private CheckBox recordStandbyCB = new CheckBox();
        private CheckBox recordOnPowerUpCB = new CheckBox();
        private CheckBox writeToFlashCB = new CheckBox();
        private CheckBox serialComCB = new CheckBox();
        private CheckBox enableTriggerWndCB = new CheckBox();

        /// <summary>
        /// exportFormatCB gets no items here, unlike the other four combo boxes.
        /// </summary>
        private ComboBox syncOutSelectCB = new ComboBox();
        private ComboBox recordModeCB = new ComboBox();
        private ComboBox singleModeCB = new ComboBox();
        private ComboBox recordSequenceCB = new ComboBox();
        private ComboBox exportFormatCB = new ComboBox();

        /// <summary>
        /// A Border holds a single child, so the formula inputs and the apply button are grouped in
        /// one StackPanel set as its Child.
        /// </summary>
        private Border AnalogFormulaSP = new Border();
        /// <summary>
        /// The canvas holds imageSizeLabel as its only child. Its selection moved, resized and
        /// changed events carry the ROI placement to the handlers.
        /// </summary>
        private InkCanvas inkCanvas = new InkCanvas();
        /// <summary>
        /// Its PreviewMouseUp is subscribed through a cast to UIElement. Its value, range and
        /// selection events are the control's own.
        /// </summary>
        private RangeSliderControl triggerPosSLD = new RangeSliderControl();

        /// <summary>
        /// Builds the visual tree of the control and connects the event handlers
        /// </summary>
        private void InitializeComponent()
        {
            // event handlers
            WriteToFlash.Click += WriteToFlash_Click;
            AbortWriteToFlash.Click += AbortWriteToFlash_Click;
            camSettingsEXP.Expanded += expander_Expanded;
            frmRateSLD.MouseWheel += frmRateSLD_MouseWheel;
            frmRateSLD.PreviewKeyDown += frmRateSLD_PreviewKeyDown;
            frmRateTB.KeyDown += frmRateTB_KeyDown;
            shutterSLD.MouseWheel += shutterSLD_MouseWheel;
            shutterSLD.PreviewKeyDown += shutterSLD_PreviewKeyDown;
            shutterSLD.ValueChanged += shutterSLD_ValueChanged;
            shutterTB.KeyDown += shutterTB_KeyDown;
            LowLightCB.Click += LowLightCB_Click;
            maxShutterCB.Click += maxShutterCB_Click;
            fpsFixCB.Click += fpsFixCB_Click;
            fpsFixCB.PreviewMouseDown += FpsFixCB_PreviewMouseDown;
            roiControlButton.Click += roiControlButton_Click;
            extTriggerCB.Click += extTriggerCB_Click;
            externalIOPolarityBtn.Click += externalIOPolarityBtn_Click;
            externalIOPolarityBtn1.Click += externalIOPolarityBtn_Click;
            syncInCB.Click += syncInCB_Click;
            syncInIOPolarityBtn.Click += syncInIOPolarityBtn_Click;
            syncInIOPolarityBtn1.Click += syncInIOPolarityBtn_Click;
            syncOutSelectCB.SelectionChanged += syncOutSelectCB_SelectionChanged;
            positiveARMBtn.Click += ARMSignalBtn_Click;
            negativeARMBtn.Click += ARMSignalBtn_Click;
            analogInputConverterCB.Click += analogInputConverterCB_Click;
            applyAnalogInputBtn.Click += applyAnalogInputBtn_Click;
            irigBCB.Click += irigBCB_Click;
            blacklevelTB.KeyDown += blacklevelTB_KeyDown;
            blacklevelSLD.MouseWheel += blacklevelSLD_MouseWheel;
            blacklevelSLD.PreviewKeyDown += blacklevelSLD_PreviewKeyDown;
            digitalTB.KeyDown += digitalTB_KeyDown;
            digitalSLD.MouseWheel += digitalSLD_MouseWheel;
            defaultBtn.Click += defaultBtn_Click;
            dualSlopeCB.Click += dualSlopeCB_Click;
            dualSlopeSLD.MouseWheel += dualSlopeSLD_MouseWheel;
            dualSlopeSLD.PreviewKeyDown += dualSlopeSLD_PreviewKeyDown;
            dualTB.KeyDown += dualTB_KeyDown;
            decimationModeCB.Click += decimationModeCB_Click;
            temperatureCB.Click += temperatureCB_Click;
            roifrmRateSLD.MouseWheel += roifrmRateSLD_MouseWheel;
            roifrmRateSLD.PreviewKeyDown += roifrmRateSLD_PreviewKeyDown;
            roifrmRateSLD.ValueChanged += roifrmRateSLD_ValueChanged;
            roifrmRateTB.KeyDown += roifrmRateTB_KeyDown;
            roifrmRateTB.PreviewMouseDown += roifrmRateTB_PreviewMouseDown;
            inkCanvas.SelectionMoved += inkCanvas_SelectionMoved;
            inkCanvas.SelectionResized += inkCanvas_SelectionResized;
            inkCanvas.SelectionChanged += inkCanvas_SelectionChanged;
            imageSizeLabel.MouseDown += imageSizeLabel_MouseDown;
            imageSizeLabel.MouseMove += imageSizeLabel_MouseMove;
            imageSizeLabel.MouseUp += imageSizeLabel_MouseUp;
            offsetXTB.KeyDown += offsetXTB_KeyDown;
            offsetXTB.LostKeyboardFocus += offsetXTB_LostKeyboardFocus;
            offsetYTB.KeyDown += offsetYTB_KeyDown;
            offsetYTB.LostKeyboardFocus += offsetYTB_LostKeyboardFocus;
            widthTB.KeyDown += widthTB_KeyDown;
            widthTB.LostKeyboardFocus += widthTB_LostKeyboardFocus;
            heightTB.KeyDown += heightTB_KeyDown;
            heightTB.LostKeyboardFocus += heightTB_LostKeyboardFocus;
            heightTB.PreviewMouseDoubleClick += heightTB_PreviewMouseDoubleClick;
            maxFpsTB.KeyDown += maxFpsTB_KeyDown;
            maxFpsTB.LostKeyboardFocus += maxFpsTB_LostKeyboardFocus;
            centerRoiCB.Click += centerRoiCB_Click;
            maximizeBtn.Click += maximizeBtn_Click;
            fullWidthBtn.Click += fullWidthBtn_Click;
            revertRoiBtn.Click += revertRoiBtn_Click;
            setRoiBtn.Click += setRoiBtn_Click;
            recordEXP.Expanded += expander_Expanded;
            recordModeCB.SelectionChanged += recordModeCB_SelectionChanged;
            singleModeCB.SelectionChanged += singleModeCB_SelectionChanged;
            burstCntTB.KeyDown += burstCntTB_KeyDown;
            burstCntSLD.MouseWheel += burstCntSLD_MouseWheel;
            recordSequenceCB.SelectionChanged += recordSequenceCB_SelectionChanged;
            framesBeforeTB.KeyDown += framesBeforeTB_KeyDown;
            framesAfterTB.KeyDown += framesAfterTB_KeyDown;
            triggerPosSLD.ValueChangedEvent += triggerPosSLD_ValueChanged;
            ((UIElement)triggerPosSLD).PreviewMouseUp += triggerPosSLD_MouseUp;
            triggerPosSLD.RangeChangedEvent += triggerPosSLD_RangeChangedEvent;
            triggerPosSLD.selectionChanged += triggerPosSLD_selectionChanged;
            autosaveModeCB.Click += autosaveModeCB_Click;
            totalImagesTB.KeyDown += totalImagesTB_KeyDown;
            totalImagesTB.LostKeyboardFocus += totalImagesTB_LostKeyboardFocus;
            fromFrameTB.KeyDown += fromFrameTB_KeyDown;
            fromFrameTB.LostKeyboardFocus += fromFrameTB_LostKeyboardFocus;
            toFrameTB.KeyDown += toFrameTB_KeyDown;
            toFrameTB.LostKeyboardFocus += toFrameTB_LostKeyboardFocus;
            recordFileBtn.Click += recordFileBtn_Click;
            recordSizeTB.KeyDown += recordSizeTB_KeyDown;
            recordSizeSLD.ValueChanged += recordSizeSLD_ValueChanged;
            recordSizeSLD.MouseWheel += recordSizeSLD_MouseWheel;
            exportFormatCB.SelectionChanged += exportFormatCB_SelectionChanged;
            formatOptionsBtn.Click += formatOptionsBtn_Click;
            frameTriggerCB.Click += frameTriggerCB_Click;
            triggerGrayValTB.KeyDown += triggerGrayValTB_KeyDown;
            triggerGrayValSLD.ValueChanged += triggerGrayValSLD_ValueChanged;
            triggerGrayValSLD.MouseWheel += triggerGrayValSLD_MouseWheel;
            triggerChangeValTB.KeyDown += triggerChangeValTB_KeyDown;
            triggerChangeValSLD.ValueChanged += triggerChangeValSLD_ValueChanged;
            triggerChangeValSLD.MouseWheel += triggerChangeValSLD_MouseWheel;
            updateTriggerBtn.Click += updateTriggerBtn_Click;
            autoTriggerBtn.Click += autoTriggerBtn_Click;
            recordStandbyCB.Click += recordStandbyCB_Click;
            recordOnPowerUpCB.Click += recordOnPowerUpCB_Click;
            writeToFlashCB.Click += writeToFlashCB_Click;
            specialSettingsEXP.Expanded += expander_Expanded;
            showStreamWindow.Click += showStreamWindow_Click;
            showGEVWindow.Click += showGEVWindow_Click;
            serialComCB.Click += serialComCB_Click;
            writeSerialTB.KeyDown += writeSerialTB_KeyDown;
            enableTriggerWndCB.Click += enableTriggerWndCB_Click;

            // items the code selects by index, texts the code reads and values the text boxes show
            recordModeCB.ItemsSource = new string[] { "Single", "Ring" };
            singleModeCB.ItemsSource = new string[] { "Record until end", "Record while trigger", "Burst trigger" };
            recordSequenceCB.ItemsSource = new string[] { "1", "2", "4", "8", "16" };
            syncOutSelectCB.ItemsSource = new string[] { "Ready", "ARM" };
            recordOnPowerUpCB.Content = new TextBlock { Text = "Record on power up" };
            autosaveModeCB.Content = new TextBlock { Text = "Autosave" };
            recordStandbyCB.Content = new TextBlock { Text = "Record standby" };
            BindText(frmRateTB, frmRateSLD);
            BindText(roifrmRateTB, roifrmRateSLD);
            BindText(blacklevelTB, blacklevelSLD);
            BindText(digitalTB, digitalSLD);
            BindText(dualTB, dualSlopeSLD);
            BindText(burstCntTB, burstCntSLD);
            BindText(recordSizeTB, recordSizeSLD);
            BindText(triggerGrayValTB, triggerGrayValSLD);
            BindText(triggerChangeValTB, triggerChangeValSLD);
            // the frame rates are read back from their text boxes as whole numbers, the gain steps
            // by 0.5 (updateDigitalGainSlider), and the ImageBLITZ thresholds span the ranges
            // autoTriggerBtn_Click clamps them to
            frmRateSLD.IsSnapToTickEnabled = true;
            roifrmRateSLD.IsSnapToTickEnabled = true;
            digitalSLD.IsSnapToTickEnabled = true;
            triggerGrayValSLD.Minimum = 1;
            triggerGrayValSLD.Maximum = 255;
            triggerChangeValSLD.Minimum = 1;
            triggerChangeValSLD.Maximum = 100;

            // flash write
            AddColumns(flashSP, WriteToFlash, AbortWriteToFlash);
            AddChildren(flashControlSP, flashSP, flashProgressSP);
            // shown only while a flash write runs (WriteToFlashStarted)
            AbortWriteToFlash.Visibility = Visibility.Collapsed;
            flashProgressSP.Visibility = Visibility.Collapsed;

            // camera settings
            AddColumns(sizeGD1, FramesizeLB, FrameModeLB);
            AddColumns(frmRateGD, frmRateSLD, frmRateTB);
            // switchShutterSlider moves this one panel between shutterSP1 and shutterSP2
            StackPanel shutterPanel = new StackPanel();
            AddChildren(shutterPanel, shutterSLD, shutterTB);
            AddChildren(shutterSP1, shutterPanel);
            AddChildren(mainCamSettingsSP, sizeGD1, frmRateGD, shutterSP1, LowLightCB, maxShutterCB, fpsFixCB, roiControlButton);
            AddChildren(mainCameraSettingsSP, mainCamSettingsSP);
            StackPanel camSettingsHeader = new StackPanel { Orientation = Orientation.Horizontal };
            AddChildren(camSettingsHeader, camSettingsHelp, triggerModusLB, TempLabel, TempWarningImg, TempOkImg);
            camSettingsEXP.Header = camSettingsHeader;
            // the ROI panel takes the place of the camera settings while the ROI is adjusted
            Grid camSettingsGD = new Grid();
            AddChildren(camSettingsGD, mainCameraSettingsSP, roiControlSP);
            roiControlSP.Visibility = Visibility.Hidden;
            camSettingsEXP.Content = camSettingsGD;

            // camera I/O
            StackPanel analogFormulaPanel = new StackPanel();
            AddChildren(analogFormulaPanel, AnalogInputALB, AnalogInputBLB, AnalogFormatLB, AnalogInputUnitLB, applyAnalogInputBtn);
            AnalogFormulaSP.Child = analogFormulaPanel;
            AddChildren(AnalogConverterSP, analogInputConverterCB, AnalogFormulaSP);
            AddChildren(ioCamSettingsSP, extTriggerCB, externalIOPolarityBtn, externalIOPolarityBtn1, syncInCB, syncInIOPolarityBtn, syncInIOPolarityBtn1,
                syncOutSelectCB, positiveARMBtn, negativeARMBtn, AnalogConverterSP, irigBCB);
            cameraIOEXP.Header = IOToolTip;
            cameraIOEXP.Content = ioCamSettingsSP;

            // advanced settings
            AddColumns(blacklevelGD, blacklevelTB, blacklevelSLD);
            AddColumns(digitalGD, digitalTB, digitalSLD);
            AddColumns(defaultGD, defaultBtn);
            AddColumns(dualSlopeGD, dualSlopeSLD, dualTB);
            AddChildren(dualSlopeSP, dualSlopeGD);
            AddColumns(decimationModeGD, decimationModeCB, decimationModeInfoLB);
            AddChildren(advancedCameSettingsSP, blacklevelGD, digitalGD, defaultGD, dualSlopeCB, dualSlopeSP, decimationModeGD, temperatureCB);
            advancedEXP.Header = AdvancedToolTip;
            advancedEXP.Content = advancedCameSettingsSP;

            // record settings
            AddColumns(recordModeGD, recordModeCB);
            AddColumns(maxImagesGD, maxFramesLB, maxTimeLB);
            AddChildren(burstCntSP, burstCntTB, burstCntSLD);
            AddChildren(singleModeSP, singleModeCB, burstCntSP);
            AddColumns(recordSequencesGD, recordSequenceCB);
            AddColumns(totalImagesGD, totalImagesTB);
            AddColumns(savePositionFromGD, fromFrameTB);
            AddColumns(savePositionToGD, toFrameTB);
            AddChildren(ringModeAutoSaveExtensionSP, totalImagesGD, savePositionFromGD, savePositionToGD);
            AddColumns(SizeImagesGD, exportSizeLB);
            AddChildren(autosaveModeSP, ringModeAutoSaveExtensionSP, SizeImagesGD);
            AddChildren(ringModeSP, recordSequencesGD, framesBeforeTB, timeBeforeTB, framesAfterTB, timeAfterTB, triggerPosSLD, autosaveModeCB, autosaveModeSP);
            AddColumns(RecordFileGD, recordFileTB, recordFileBtn);
            AddColumns(freeSpaceGD, freeSpaceLB);
            AddColumns(recordSizeGD, recordSizeTB, recordSizeSLD);
            AddColumns(triggerGrayValGD, triggerGrayValTB, triggerGrayValSLD);
            AddColumns(triggerChangeValGD, triggerChangeValTB, triggerChangeValSLD);
            AddChildren(frameTriggerSP, triggerGrayValGD, triggerChangeValGD, updateTriggerBtn, autoTriggerBtn);
            AddChildren(recordingSP, recordModeGD, maxImagesGD, singleModeSP, ringModeSP, RecordFileGD, freeSpaceGD, recordSizeGD,
                exportFormatCB, formatOptionsBtn, frameTriggerCB, frameTriggerSP, IBLITZToolTip, recordStandbyCB, recordOnPowerUpCB, writeToFlashCB);
            recordEXP.Header = RecordSettingsToolTip;
            recordEXP.Content = recordingSP;

            // special settings
            AddChildren(serComSP, writeSerialTB, readSerialLB);
            AddChildren(debugSP, showStreamWindow, showGEVWindow, serialComCB, serComSP, enableTriggerWndCB);
            specialSettingsEXP.Content = debugSP;

            AddChildren(cameraControlSP, camSettingsEXP, cameraIOEXP, advancedEXP, recordEXP, specialSettingsEXP);

            // region of interest
            // the ROI label lives in the canvas, which selects and places it
            AddChildren(roiCanvasSP, inkCanvas);
            inkCanvas.Children.Add(imageSizeLabel);
            AddColumns(offsetXGD, offsetXTB);
            AddColumns(offsetYGD, offsetYTB);
            AddColumns(offsetWidthGD, widthTB);
            AddColumns(offsetHeightGD, heightTB);
            AddColumns(maxFramerateGD, maxFpsTB);
            AddColumns(roiSizeGD, offsetXGD, offsetYGD, offsetWidthGD, offsetHeightGD, maxFramerateGD);
            AddColumns(roiControlOptionsGD1, centerRoiCB, maximizeBtn, fullWidthBtn);
            AddColumns(roiControlOptionsGD2, revertRoiBtn, setRoiBtn);
            AddChildren(roiControlSP, roifrmRateSLD, roifrmRateTB, shutterSP2, roiCanvasSP, roiSizeGD, roiControlOptionsGD1, roiControlOptionsGD2);

            // plain drawn icons: a grey dot for the help tool tips, a green dot and a red triangle
            // for the temperature state
            SetIcon(Brushes.Gray, "M0,8 A8,8 0 1 1 16,8 A8,8 0 1 1 0,8 Z", camSettingsHelp, IOToolTip, AdvancedToolTip, RecordSettingsToolTip, IBLITZToolTip);
            SetIcon(Brushes.Green, "M0,8 A8,8 0 1 1 16,8 A8,8 0 1 1 0,8 Z", TempOkImg);
            SetIcon(Brushes.Red, "M8,0 L16,16 H0 Z", TempWarningImg);

            StackPanel root = new StackPanel();
            AddChildren(root, flashControlSP, cameraControlSP);
            Content = root;
        }

        /// <summary>
        /// Shows the slider's value in the text box. The binding keeps the text box's own two-way
        /// mode, so it stays in place when the code writes the text (KeyDown handlers,
        /// invalidateFramerate, change_roifrmRateTB).
        /// </summary>
        private static void BindText(TextBox textBox, Slider slider)
        {
            // TextBox.Text binds two-way by default and pushes typed text to the source only on
            // losing focus. For example, typing "300" into triggerGrayValTB and tabbing away sets
            // the slider's Value, which the slider coerces into its Minimum..Maximum range (1..255
            // here). Text that does not convert to double leaves the slider unchanged.
            textBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("Value") { Source = slider });
        }

        /// <summary>
        /// Draws the figure as the images' 16 by 16 icon.
        /// </summary>
        private static void SetIcon(Brush brush, string figure, params Image[] images)
        {
            // Each image gets its own DrawingImage parsed from the same path text. The pen is
            // null, so the figure is filled with the brush and has no outline.
            foreach (Image image in images)
            {
                image.Source = new DrawingImage(new GeometryDrawing(brush, null, Geometry.Parse(figure)));
                // The figures used are drawn inside a 0..16 box, so a 16 by 16 size shows them
                // unscaled.
                image.Width = 16;
                image.Height = 16;
            }
        }

        /// <summary>
        /// Children are added in argument order, which is their stacking order in a StackPanel. In
        /// a Grid without rows or columns, the later child is drawn on top of the earlier one. That
        /// is how roiControlSP covers mainCameraSettingsSP in camSettingsGD; it is set Hidden
        /// rather than Collapsed, so it still keeps its layout space. A WPF element can have only
        /// one parent, so each element may be passed here once.
        /// </summary>
        private static void AddChildren(Panel panel, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
                panel.Children.Add(element);
        }

        /// <summary>
        /// Each element gets a new ColumnDefinition, whose default width is 1*, so the columns
        /// share the width equally. For example, AddColumns(frmRateGD, frmRateSLD, frmRateTB) puts
        /// the slider in column 0 and the text box in column 1, each taking half. Column indexes
        /// start at 0 on each call, so a grid is filled in a single call.
        /// </summary>
        private static void AddColumns(Grid grid, params UIElement[] elements)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(elements[i], i);
                grid.Children.Add(elements[i]);
            }
        }
        #endregion
    }
}
