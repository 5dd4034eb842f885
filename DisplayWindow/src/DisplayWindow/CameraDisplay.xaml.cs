/*
 * A WPF user control that shows camera frames and manages the display options around them:
 * rotation, flip, crop, Bayer and gamma factors, brightness and contrast, grid lines, markers, an
 * information line and a histogram window. It declares native routines from ImageConverter.dll
 * that work on raw image pointers, and Win32 calls for reading screen pixels and moving the
 * cursor. createNewBitmapSource must run before anything is drawn, because it allocates the
 * WriteableBitmap shown in the display panel, a matching RenderTargetBitmap and a byte buffer of
 * the same size. Most public methods can be called from any thread: they check dispatcher access
 * and re-run themselves synchronously on the UI thread. The constructor sets up marker tables, the
 * lookup table, grid colours and slider ranges, and Loaded adds two ROIs once. The option fields
 * are summarised by getAppliedChanges, and freeMemory runs both in SetWindowDefaultState and in
 * the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Windows;
using Timers = System.Timers;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using PluginInterface;

namespace DisplayWindow
{
	/// <summary>
	/// Defines an control to display Images like a camera image view
	/// </summary>
	public partial class CameraDisplay : System.Windows.Controls.UserControl
	{
        #region member declarations

        #region DLL_IMPORTS
        /// <summary>
        /// Maps to RtlMoveMemory, which copies Length bytes from Source to Destination and gives a
        /// correct result even when the two ranges overlap.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern void CopyMemory(IntPtr Destination, IntPtr Source, Int32 Length);   

        /// <summary>
        /// Every ImageConverter.dll import declares cdecl, so it must match the native exports;
        /// with the default stdcall the stack would be left unbalanced in 32-bit processes. Width
        /// and height are ref parameters, so the native side can write values back that the caller
        /// has to read after the call.
        /// </summary>
        [DllImport("ImageConverter.dll",
        EntryPoint = "turnGray8Image", CallingConvention = CallingConvention.Cdecl)]
        public extern static int turnGray8Image(IntPtr source, IntPtr destination,
                                                ref int width, ref int height,
                                                int rotationDirection,
                                                int flipDirection, int cropOffsetX,
                                                int cropOffsetY, int cropWidth,
                                                int cropHeight); 

        /// <summary>
        /// Same parameter layout as turnGray8Image but for 32-bit RGB buffers; width and height can
        /// again be written back through the ref parameters.
        /// </summary>
        [DllImport("ImageConverter.dll",
        EntryPoint = "turnRGB32Image", CallingConvention = CallingConvention.Cdecl)]
        public extern static int turnRGB32Image(IntPtr source, IntPtr destination,
                                                ref int width, ref int height,
                                                int rotationDirection,
                                                int flipDirection, int cropOffsetX,
                                                int cropOffsetY, int cropWidth,
                                                int cropHeight);      

        [DllImport("ImageConverter.dll",
        EntryPoint = "convert1BppTo8Bpp", CallingConvention = CallingConvention.Cdecl)]
        public extern static int convert1BppTo8Bpp(IntPtr source, int sourceWidth,
                                                   int sourceHeight, IntPtr destination);      

        [DllImport("ImageConverter.dll",
        EntryPoint = "reduceBits", CallingConvention = CallingConvention.Cdecl)]
        public extern static int reduceBits(IntPtr source, int sourceWidth,
                                            int sourceHeight, byte mask);

        [DllImport("ImageConverter.dll",
        EntryPoint = "SetColorCorrection", CallingConvention = CallingConvention.Cdecl)]
        public extern static void SetColorCorrection(double fRed, double fGreen, double fBlue);

		/// <summary>
		/// The bool multiCore parameter uses default P/Invoke bool marshalling, a 4-byte Win32
		/// BOOL, so the native side receives an int-sized value.
		/// </summary>
		[DllImport("ImageConverter.dll",
		EntryPoint = "BayerToRGB", CallingConvention = CallingConvention.Cdecl)]
		public extern static int BayerToRGB(int mode, IntPtr inBytes, IntPtr outBytes,
											int imageWidth, int imageHeight, int iQuadrant,
											double fRed, double fGreen, double fBlue, int colorSpace, bool multiCore);

        /// <summary>
        /// Width, height and stride are all ref parameters, so the native side supplies the stride
        /// together with the size for the given direction and bpp.
        /// </summary>
        [DllImport("ImageConverter.dll", EntryPoint = "getImageData",
         CallingConvention = CallingConvention.Cdecl)]
        public extern static int getImageData(int direction, int bpp, ref int width, 
                                              ref int height, ref int stride);

        /// <summary>
        /// The computed factors come back through the red, green and blue ref parameters, so
        /// whatever values the caller passes in can be overwritten.
        /// </summary>
        [DllImport("ImageConverter.dll", EntryPoint = "autoWhiteBalance",
         CallingConvention = CallingConvention.Cdecl)]
        public extern static void autoWhiteBalance(int width, int height, IntPtr sourceImage,
                                                   int bayerMode, ref double red, ref double green,
                                                   ref double blue);

        /// <summary>
        /// Both interpolation imports take separate source and destination sizes, so one call
        /// scales a buffer, for example from 640x480 to 1280x960 for a factor of 2.
        /// </summary>
        [DllImport("ImageConverter.dll", EntryPoint = "interpolateGrayImage",
         CallingConvention = CallingConvention.Cdecl)]
        public extern static int interpolateGrayImage(int mode, IntPtr source, int sourceWidth, int sourceHeight,
                                    IntPtr destination, int destinationWidth, int destinationHeight, bool multiCore);

        [DllImport("ImageConverter.dll", EntryPoint = "interpolateRGB32Image",
         CallingConvention = CallingConvention.Cdecl)]
        public extern static int interpolateRGB32Image(int mode, IntPtr source, int sourceWidth, int sourceHeight,
                                    IntPtr destination, int destinationWidth, int destinationHeight, bool multiCore);

        /// <summary>
        /// There is only one buffer pointer, so any result can only be written back into that same
        /// buffer. Unlike the gray variant below, this one takes no stride.
        /// </summary>
        [DllImport("ImageConverter.dll", EntryPoint = "DoColorGammaCorrection",
        CallingConvention = CallingConvention.Cdecl)]
        public extern static void DoColorGammaCorrection(IntPtr bytePtr, double red, double green, 
                                                         double blue, int imageWidth, int imageHeight,
                                                         bool multicore);

        [DllImport("ImageConverter.dll", EntryPoint = "DoGrayGammaCorrection",
        CallingConvention = CallingConvention.Cdecl)]
        public extern static void DoGrayGammaCorrection(IntPtr bytePtr, double gammma, int imageWidth, int imageHeight,
                                                        int stride, bool multicore);

        /// <summary>
        /// GetPixel returns a COLORREF laid out as 0x00BBGGRR, which GetPixelColor unpacks into
        /// bytes.
        /// </summary>
        [DllImport("gdi32", EntryPoint = "GetPixel")]
        private static extern int GetPixel(int hdc, int nXPos, int nYPos);

        /// <summary>
        /// With a window handle of 0, GetWindowDC returns the device context of the whole screen,
        /// so GetPixel coordinates are screen coordinates. Each DC obtained this way has to be
        /// released with ReleaseDC.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetWindowDC")]
        private static extern int GetWindowDC(int hwnd);

        [DllImport("user32", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDC(int hWnd, int hDC);

        /// <summary>
        /// Moves the mouse pointer to the given screen coordinates in pixels.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetCursorPos")]
        static extern bool SetCursorPos(int X, int Y);        
        #endregion

        #region PRIVATE MEMBERS
        /// <summary>
        /// Shown through _displayPanel.displayImage. createNewBitmapSource replaces it rather than
        /// resizing it, so the image source always matches the latest requested display size.
        /// </summary>
        private WriteableBitmap _writeableBitmap = null;
        public bool _isExtWindow;
        private PluginInterface.BAYER_MODE _currentBayerMode = PluginInterface.BAYER_MODE.NONE;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler has to go
        /// through the Dispatcher to touch controls.
        /// </summary>
        private Timers.Timer _updateTimer = new Timers.Timer();
        private System.Windows.Media.Animation.DoubleAnimation _animation;
        private ExternalWindowView _externalWindowView = ExternalWindowView.NORMAL;
        private InternalWindowView _internalWindowView;
        private bool _isFitToWindow;
        private double _FitToWindowZoomFactor = -1;
        public Mode _displayMode = Mode.NONE;

        #region Image Cropping
        /// <summary>
        /// getAppliedChanges reports imageCrop from this flag alone, not from the offset and size
        /// fields below.
        /// </summary>
        private bool _cropImageEnabled = false;
        private int _croppedOffX = 0;
        private int _croppedOffY = 0;
        private int _croppedWidth = 0;
        private int _croppedHeight = 0;
        #endregion

        #region Image Information
        private int _imgWidthSource = 0;
        private int _imgHeightSource = 0;
        private int _imgBppSource = 0;

        private int _imgWidthDisplay = 0;
        private int _imgHeightDisplay = 0;
        private int _imgStrideDisplay = 0;
        private int _imgBppDisplay = 0;
        /// <summary>
        /// Any nonzero value makes getAppliedChanges report a rotation; _currentFlipDirection works
        /// the same way for imageFlip.
        /// </summary>
        private int _currentDisplayRotation = 0;
        private int _usedDisplayRotation = 0;
        private int _currentFlipDirection = 0;
        private bool _imageRotationSet = true;
        private bool _rawActive = false;
        private bool _rawModeAvailable = false;
        private bool _rawModeChanged = false;
        private bool _autoWhiteBalanceActive = false;
        private bool _displayDimensionsChanged = false;
        #endregion

        #region Camera Information
        private string _displayedCameraModel;
        private string _displayedCameraName;
        private string _displayedCameraManufacturer;
        private int _displayID;
        private int _canvasPosition;
        private bool _isSelected;
        #endregion

        #region Mouse positioning over image
        private System.Windows.Point _anchorPoint;
        private System.Windows.Point _currentPoint;
        private bool _isInDrag = false;
        #endregion

        #region Histogram
        private int _histogramCtrlLine = -1;
        private Display.HistogramWnd _histogramWnd = null;
        private PluginInterface.ImageFormats _currentBMPResultType;
        private PluginInterface.ImageFormats _sourceType;
        private HistogramPosition _lastHistogramPos;
        private HistogramMode _currentUsedHistogram = HistogramMode.NONE;
        private IntPtr _preProcPixelPtr1 = IntPtr.Zero;
        private IntPtr _preProcPixelPtr2 = IntPtr.Zero;
        private byte[] _lineHistogramBuffer = null;
        private int[] _histogramBuffer = null;
        private RenderTargetBitmap _targetBitmap = null;

        /// <summary>
        /// CPU-side byte copy sized for _targetBitmap; its width and height are stored alongside it
        /// by createNewBitmapSource.
        /// </summary>
        private byte[] _targetBitmapValues = null;
        private int _targetBitmapWidth = 0;
        private int _targetBitmapHeight = 0;

        /// <summary>
        /// These pointers start as IntPtr.Zero, and the constructor sets _currentDisplayPointer to
        /// IntPtr.Zero again.
        /// </summary>
        private IntPtr _currentSourcePointer = IntPtr.Zero;
        private IntPtr _currentDisplayPointer = IntPtr.Zero;
        private IntPtr _currentInfoPointer = IntPtr.Zero;
        /// <summary>
        /// getAppliedChanges treats 1.0 in every channel as unchanged for both the Bayer and the
        /// gamma factors below; any other value in any channel flags a change.
        /// </summary>
        private double _currentBayerRed;
        private double _currentBayerGreen;
        private double _currentBayerBlue;
        private int _currentBayerInterpolationMode = 0;

        private int _currentColorMode = 0;
        private int _currentColorMatrix = 0;

        private double _currentGammaRed;
        private double _currentGammaGreen;
        private double _currentGammaBlue;
        #endregion

        #region Image Grid
        private int _gridHDist = 0;
        private int _gridVDist = 0;
        private System.Windows.Media.SolidColorBrush _gridBrush;
        #endregion

        #region TILE ROIS
        /// <summary>
        /// A value of -1 means the ROI has not been created yet; UserControl_Loaded adds each ROI
        /// only while its index is still -1.
        /// </summary>
        private int _triggerRoi = -1;
        private int _controlRoi = -1;
        #endregion

        #region Brightness/Contrast
        private double _currentContrastValue = -1;
        private double _currentBrightnessValue = -1;
        #endregion

        #region Infolinetext
        private int _maxInfoLineSize = 524288;
        private System.Windows.Media.Imaging.RenderTargetBitmap rtb;
        private Window _extParentWnd = null;
        private Display.LookUp _lookupTable = null;
        private WriteableBitmap _infoLineBitmap = null;
        private string _userDefinedInfoText = string.Empty;
        private int _currentInfoTextHeight = 0;
        private bool _infoLineTextEnabled = false;
        private bool _infoLineEnabled = false;
        private string _currentInfoLineText = string.Empty;
        private string _recentInfoLineText = string.Empty;
        private string _currentDisplayedInfoLineText = string.Empty;
        private bool _quadModeEnabled = false;
        #endregion

        #region displayDetection
        private bool _isInUse = false;
        private bool _imageDisplayRunning = false;
        #endregion

        #region Image Markers
        /// <summary>
        /// Created in the constructor. getAppliedChanges reads the Count of each table, so they
        /// must exist before it is called.
        /// </summary>
        private System.Collections.Hashtable _imageLineMarkerList;
        private System.Collections.Hashtable _imageEllipseMarkerList;
        private System.Collections.Hashtable _imageTextMarkerList;
        #endregion

        #region DrawingToolbar
        private bool _imageProcessingToolbarEnabled = true;
        private bool _displayImageOnScreen = true;
        #endregion

        #region colorpicker
        /// <summary>
        /// Parallel arrays filled in the constructor: _availableBrushes[i] carries the display name
        /// _availableBrushNames[i], and GridColourCB lists the names in the same order.
        /// </summary>
        private System.Windows.Media.SolidColorBrush[] _availableBrushes;
        private string[] _availableBrushNames;
        #endregion

        #region interpolation
        INTERPOLATION_METHOD _interpolationMethod = INTERPOLATION_METHOD.BILINEAR;
        #endregion
        #endregion
        #endregion

        #region internal functions

        #region Set Functions

        /// <summary>
        /// Builds the display surfaces for a new display size. Called off the UI thread, it
        /// re-enters itself through Dispatcher.Invoke, which blocks until the UI thread has run it,
        /// so the bitmaps exist when the call returns. On the UI thread it creates a 96-DPI
        /// WriteableBitmap in the requested format and shows it. It also creates a Pbgra32
        /// RenderTargetBitmap of the same size and a byte buffer for that bitmap's pixels.
        /// </summary>
        public void createNewBitmapSource(int imgWidthDisplay, int imgHeightDisplay, System.Windows.Media.PixelFormat format, int imgStrideDisplay)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                try
                {
                    _writeableBitmap = new System.Windows.Media.Imaging.WriteableBitmap(imgWidthDisplay, imgHeightDisplay,
                        96,
                        96,
                        format,
                        null);  // pixel format pass in
                    
                    _displayPanel.displayImage.Source = _writeableBitmap;

                    _targetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(imgWidthDisplay, imgHeightDisplay, 96, 96,
                                                                           System.Windows.Media.PixelFormats.Pbgra32);

                    // Pbgra32 stores four bytes per pixel, so the buffer holds width*height*4
                    // bytes; for example, 640x480 gives 1,228,800 bytes.
                    _targetBitmapValues = new byte[imgWidthDisplay * imgHeightDisplay * 4];
                    _targetBitmapWidth = imgWidthDisplay;
                    _targetBitmapHeight = imgHeightDisplay;
                }
                catch (Exception e)
                {
                    // Any exception, such as WPF rejecting a zero size or the format, is shown in
                    // a message box instead of propagating. Fields assigned before the failing
                    // step keep their new values, and later ones keep their old values.
                    MessageBox.Show(e.Message);
                }
            }
            else
            {
                // The stride argument is forwarded unchanged with the other three, so the
                // UI-thread call receives exactly the same inputs.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new createNewBitmapSourceDelegate(this.createNewBitmapSource), imgWidthDisplay, imgHeightDisplay, format, imgStrideDisplay);
            }
        }

        /// <summary>
        /// Reads the colour of one screen pixel. The point is truncated to integer screen
        /// coordinates, and the DC is released before the value is unpacked. Red sits in the lowest
        /// byte of the COLORREF; for example, 0x00336699 gives red 0x99, green 0x66 and blue 0x33.
        /// </summary>
        private static void GetPixelColor(System.Windows.Point point, ref byte red, ref byte green, ref byte blue)
        {
            int hdc = GetWindowDC(0);
            int pixel = GetPixel(hdc, (int)point.X, (int)point.Y);
            ReleaseDC(0, hdc);

            blue = (byte)((pixel >> 16) & 0xFF);
            green = (byte)((pixel >> 8) & 0xFF);
            red = (byte)(pixel & 0xFF);
        }

        /// <summary>
        /// Only ever sets flags to true and never clears any, so the caller must pass in a value
        /// with every flag cleared to get an accurate report. Brightness and contrast count as
        /// changed when they are nonzero in the lookup table, and markers count when any of the
        /// three tables is non-empty. For example, gamma factors of 1.0, 1.2 and 1.0 set
        /// gammaFactors.
        /// </summary>
        public void getAppliedChanges(ref AppliedChanges changes)
        {
            if (_currentDisplayRotation != 0)
            {
                changes.rotation = true;
            }
            if (_lookupTable.m_dBrightness != 0)
            {
                changes.brightness = true;
            }
            if (_lookupTable.m_dContrast != 0)
            {
                changes.contrast = true;
            }
            if (_infoLineTextEnabled)
            {
                changes.informationField = true;
            }
            if (_currentGammaRed != 1.0 ||
                _currentGammaGreen != 1.0 ||
                _currentGammaBlue != 1.0)
            {
                changes.gammaFactors = true;
            }
            if (_currentBayerRed != 1.0 ||
                _currentBayerGreen != 1.0 ||
                _currentBayerBlue != 1.0)
            {
                changes.bayerFactors = true;
            }
            if (_cropImageEnabled)
            {
                changes.imageCrop = true;
            }
            if (_imageLineMarkerList.Count != 0 ||
                _imageEllipseMarkerList.Count != 0 ||
                _imageTextMarkerList.Count != 0)
            {
                changes.imageMarker = true;
            }
            if (_gridHDist != 0 || _gridVDist != 0)
            {
                changes.gridLines = true;
            }
            if (_currentFlipDirection != 0)
            {
                changes.imageFlip = true;
            }
        }

        /// <summary>
        /// Sets the zoom factor, which is used if the ZoomMode is set to FIT_WINDWOW.
        /// </summary>
        public double FitToWindowZoomFactor
        {
            get
            {
                return _FitToWindowZoomFactor;
            }

            set
            {
                _FitToWindowZoomFactor = value;
            }
        }

        /// <summary>
        /// Enables/Disables the FitToWindow-Mode.
        /// </summary>
        public bool IsFitToWindow
        {
            get { return _isFitToWindow; }
            set
            {
                _isFitToWindow = value;
            }
        }

        /// <summary>
        /// A static property, so one setting is shared by every CameraDisplay instance.
        /// </summary>
        public static bool UseMouseWheelOverImageWithStrg
        {
            get { return _mouseWheelOverImageWithStrg; }
            set { _mouseWheelOverImageWithStrg = value; }
        }

        /// <summary>
        /// Sets the different display modes, which are used for the two different display areas within ImageBLITZ 
        /// There are RECORD, PLAYBACK, PREVIEW and NONE possible.
        /// </summary>
        public Mode DisplayMode
        {
            get { return _displayMode; }
            // Each branch first switches the whole toolbar and only then adjusts single controls,
            // because EnableImageProcessingToolbar overwrites them. RECORD_PREVIEW disables the
            // toolbar and then re-enables the comment, zoom and marker controls. LIVE enables the
            // toolbar and then disables brightness and contrast. Titles come from application
            // resources, and FindResource throws if a key is missing. Any other Mode value is only
            // stored.
            set
            {
                _displayMode = value;

                if (_displayMode == Mode.RECORD_PREVIEW)
                {
                    EnableImageProcessingToolbar(false);
                    setWindowBackgroundTitle((string)Application.Current.FindResource("Dict_DisplayWindow_RecordMode"));
                    enableCommentCtrl(true);
                    enableZoomCtrl(true);
                    enableMarkerCtrl(true);
                }
                else if (_displayMode == Mode.LIVE)
                {
                    EnableImageProcessingToolbar(true);
                    setWindowBackgroundTitle((string)Application.Current.FindResource("Dict_DisplayWindow_LiveMode"));
                    enableBrightnessCtrl(false);
                    enableContrastCtrl(false);
                }
                else if (_displayMode == Mode.PLAYBACK)
                {
                    setWindowBackgroundTitle((string)Application.Current.FindResource("Dict_DisplayWindow_PlaybackMode"));
                    EnableImageProcessingToolbar(true);
                }
                else if (_displayMode == Mode.NONE)
                {
                    setWindowBackgroundTitle(string.Empty);
                    EnableImageProcessingToolbar(false);
                }

            }
        }

        public bool IsQuadModeActive
        {
            get { return _quadModeEnabled; }
        }

        public void EnableWindow(bool value)
        {
            // Invoke blocks until the UI thread has run the call, and the return stops the body
            // from running a second time on the calling thread.
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<bool>(this.EnableWindow), DispatcherPriority.Normal, value);
                return;
            }
            this.IsEnabled = value;
        }

        /// <summary>
        /// Sets the displayed camera model, which is used to display the model/Name and manufacturer within the headline of the window.
        /// </summary>
        public string DisplayedModel
        {
            get { return _displayedCameraModel; }
            set { _displayedCameraModel = value; }
        }

        /// <summary>
        /// Sets the displayed camera name, which is used to display the model/Name and manufacturer within the headline of the window.
        /// </summary>
        public string DisplayedName
        {
            get { return _displayedCameraName; }
            set { _displayedCameraName = value; }
        }

        /// <summary>
        /// Sets the displayed camera manufacturer, which is used to display the model/Name and manufacturer within the headline of the window.
        /// </summary>
        public string DisplayedManufacturer
        {
            get { return _displayedCameraManufacturer; }
            set { _displayedCameraManufacturer = value; }
        }

        /// <summary>
        /// Sets the mulit-ROI display area ID for the view control delegates.
        /// </summary>
        public int DisplayID
        {
            get { return _displayID; }
            set
            {
                _displayID = value;
            }
        }

        /// <summary>
        /// Sets the position of the control within the mulit-ROI display area which is important for the tile display and the ROIs.
        /// </summary>
        public int CanvasPosition
        {
            get { return _canvasPosition; }
            set
            {
                _canvasPosition = value;
            }
        }

        /// <summary>
        /// Sets the tile display mode to selected and only the frame of the camera display changes.
        /// The frame changes in the color Blue.
        /// </summary>
        public bool Selected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
            }
        }

        #region InformationLine
        public void SetDisplayActive(bool value)
        {
            _displayImageOnScreen = value;
        }
        #endregion
        #endregion

        #region View handling
        /// <summary>
        /// Sets the internal window view.
        /// </summary>
        /// <param name="view">View type</param>
        public void setCurrentViewMode(InternalWindowView view)
        {
            _internalWindowView = view;
        }

        /// <summary>
        /// Shared switch for the image-processing controls, marshalled to the UI thread like the
        /// other public setters. Any open histogram window is closed for both true and false. The
        /// comment button on the information line is changed only while it is visible, so a hidden
        /// button keeps its previous enabled state.
        /// </summary>
        public void EnableImageProcessingToolbar(bool value)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<bool>(this.EnableImageProcessingToolbar), DispatcherPriority.Normal, value);
                return;
            }

            _imageProcessingToolbarEnabled = value;
                
            if (_histogramWnd != null)
            {
                _histogramWnd.Close();
            }
            histogramBtn.IsEnabled = value;

            EnableRawBtn.IsEnabled = value;
            DisableRawBtn.IsEnabled = value;

            enableImageRotation(value);
            enableImageReset(value);
            enableBrightnessCtrl(value);
            enableZoomCtrl(value);
            enableContrastCtrl(value);
            EnableBayerCtrl(value);
            enableColorPickerCtrl(value);
            enableCommentCtrl(value);
            enableGammaCtrl(value);
            enableGridCtrl(value);
            enableMarkerCtrl(value);
            if (infoLineCommentBtn.Visibility == Visibility.Visible)
            {
                infoLineCommentBtn.IsEnabled = value;
            } 
        }

        /// <summary>
        /// Returns the control to its idle state. After being marshalled to the UI thread, it polls
        /// _imageDisplayRunning every 100 ms and blocks the UI thread until the flag is false. Only
        /// then does it hide the window, reset mode, ROIs, histogram, settings and information
        /// line, and call freeMemory last.
        /// </summary>
        public void SetWindowDefaultState()
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(this.SetWindowDefaultState), DispatcherPriority.Normal, null);
                return;
            }

            while (_imageDisplayRunning)
            {                
                Thread.Sleep(100);
            }
            
            this.SetWindowVisible(false);

            DisplayMode = Mode.NONE;
            DisplayID = -1;
            this.SetRoiVisible(false, USED_ROI.RESET);
            this.EnableExternalWndBtn(true);
            // Setting DisplayMode to NONE has just disabled the toolbar, so this call re-enables
            // it; the default state therefore leaves the toolbar enabled.
            this.EnableImageProcessingToolbar(true);
            this.DisableHistogram();
            this.SetDisplayActive(true);
  
            this.ResetSettings(false);
          
            this.EnableInfoLine(false);
            this.EnableInfoPanel(false, InformationLineMode.NONE);
            freeMemory();
        }


        public void SetDisplayWndInfo(string info)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<string>(this.SetDisplayWndInfo), DispatcherPriority.Normal, info);
                return;
            }
            
            this.informationLabel.Text = info;
        }

        #endregion

        #endregion

        #region eventhandler

        #region controlLoaded
        public event System.EventHandler<System.EventArgs> controlLoaded;
        #endregion

        #region SelectionChange
        public event System.EventHandler<SelectionArgs> selectionDown;
        public event System.EventHandler<SelectionArgs> selectionMove;
        #endregion

        #region mouseWheel
        public event System.EventHandler<SelectionArgs> wheelUp;
        public event System.EventHandler<SelectionArgs> wheelDown;
        #endregion

        #region applyConFirm
        #region RoiEvent
        public event System.EventHandler<ROIPosition> applyROI;
        #endregion
        #endregion

        #endregion

        /// <summary>
        /// Creates the fixed setup of the control. InitializeComponent has to come first, because
        /// named controls such as GridColourCB, zoomSLD and commentTB exist only after it runs.
        /// </summary>
        public CameraDisplay()
        {
            InitializeComponent();

            _lastHistogramPos = new HistogramPosition(0,0,400,300);

            #region colorpicker
            _availableBrushes = new System.Windows.Media.SolidColorBrush[6];
            _availableBrushNames = new string[6];

            _availableBrushes[0] = System.Windows.Media.Brushes.Black;
            _availableBrushNames[0] = (string)Application.Current.FindResource("Dict_DisplayWindow_GridBlack");

            _availableBrushes[1] = System.Windows.Media.Brushes.White;
            _availableBrushNames[1] = (string)Application.Current.FindResource("Dict_DisplayWindow_GridWhite");

            _availableBrushes[2] = System.Windows.Media.Brushes.Red;
            _availableBrushNames[2] = (string)Application.Current.FindResource("Dict_DisplayWindow_GridRed");

            _availableBrushes[3] = System.Windows.Media.Brushes.Blue;
            _availableBrushNames[3] = (string)Application.Current.FindResource("Dict_DisplayWindow_GridBlue");

            _availableBrushes[4] = System.Windows.Media.Brushes.Green;
            _availableBrushNames[4] = (string)Application.Current.FindResource("Dict_DisplayWindow_GridGreen");

            _availableBrushes[5] = System.Windows.Media.Brushes.Yellow;
            _availableBrushNames[5] = (string)Application.Current.FindResource("Dict_DisplayWindow_GridYellow");

            // Names are added in array order, so the SelectedIndex of GridColourCB equals the
            // matching index in _availableBrushes.
            foreach (var item in _availableBrushNames)
            {
                GridColourCB.Items.Add(item.ToString());
            }

            // Index 0 is black, so the grid colour starts as black.
            GridColourCB.SelectedIndex = 0;
            #endregion

            this._isExtWindow = false;

            //initialize the image markers
            _imageLineMarkerList = new System.Collections.Hashtable();
            _imageEllipseMarkerList = new System.Collections.Hashtable();
            _imageTextMarkerList = new System.Collections.Hashtable();

            //initialize the Information panel
            dockPanelInfo.Visibility = Visibility.Collapsed;
            // Both collapsing the panel and setting the row height to 0 are needed, so the
            // information panel takes no layout space until it is enabled.
            infoRow.Height = new GridLength(0);

            // Animation for Recording/Saving images
            _animation = new DoubleAnimation();
            // Runs from 1 to 0 in 0.5 s and back again, so one full cycle takes 1 s and repeats
            // forever; it is only created here, not started.
            _animation.From = 1;
            _animation.To = 0;
            _animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            _animation.RepeatBehavior = RepeatBehavior.Forever;
            _animation.AutoReverse = true;

            //initialize the slider bar values for gamma/brightness/contrast
            zoomSLD.Maximum = 10;
            zoomSLD.Minimum = 0.1;
            zoomSLD.Value = 1;
            contrastSLD.Maximum = 1;
            contrastSLD.Minimum = -1;
            contrastSLD.Value = 0;

            brightnessSLD.Maximum = 1;
            brightnessSLD.Minimum = -1;
            brightnessSLD.Value = 0;

            closeFeatureRow();

            setExportProgressInfoControl(null);

            tileBtn.Visibility = Visibility.Collapsed;
            maximizeBtn.Visibility = Visibility.Visible;

            // The interval is in milliseconds; the handler is attached here, but the timer is not
            // started.
            _updateTimer.Interval = 100;
            _updateTimer.Elapsed += new Timers.ElapsedEventHandler(_updateTimer_Elapsed);

            _currentDisplayPointer = IntPtr.Zero;
            _currentDisplayRotation = 0;
            _currentFlipDirection = 0;
            _displayDimensionsChanged = false;
            _isInDrag = false;
            _infoLineTextEnabled = false;

            _autoWhiteBalanceActive = false;

            // getAppliedChanges reads m_dBrightness and m_dContrast from this table, so it must be
            // created before that method is used.
            _lookupTable = new Display.LookUp();

            _displayImageOnScreen = true;
            _userDefinedInfoText = string.Empty;

            _currentBayerInterpolationMode = 0;

            // The same constant is returned by getMaxCommentLength, so the text box and its
            // callers use one limit.
            commentTB.MaxLength = MAX_COMMENT_LENGTH;

        }

        /// <summary>
        /// Runs on the finalizer thread, which cannot touch the histogram window directly.
        /// BeginInvoke queues Close on that window's own dispatcher without waiting for it. The
        /// field is copied to a local first so the queued call is bound to that window instance.
        /// freeMemory is then called, as in SetWindowDefaultState.
        /// </summary>
        ~CameraDisplay()
        {
            if (_histogramWnd != null)
            {
                Display.HistogramWnd histogramWnd = _histogramWnd;
                histogramWnd.Dispatcher.BeginInvoke(new Action(histogramWnd.Close));
            }

            freeMemory();
        }

        public static int getMaxCommentLength()
        {
            return MAX_COMMENT_LENGTH;
        }

        #region event Handler

        #region Loaded Event
        /// <summary>
        /// Loaded can fire more than once, for example when the control is removed from the visual
        /// tree and added again, so the -1 checks keep the two ROIs from being added twice. The
        /// first ROI gets a label and the second an empty one.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this._triggerRoi == -1)
            {
                _triggerRoi = (int)this._displayPanel.addROI("ImageBLITZ");
            }
            if (this._controlRoi == -1)
            {
                _controlRoi = (int)this._displayPanel.addROI(string.Empty);
            }

            // The event is raised only when a handler has been attached before the control loads.
            System.EventHandler<System.EventArgs> handler = this.controlLoaded;
            // The handler was copied into a local before this check, so an unsubscribe on another
            // thread between the check and the call cannot cause a NullReferenceException.
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }
        #endregion

        #endregion
    }

}
