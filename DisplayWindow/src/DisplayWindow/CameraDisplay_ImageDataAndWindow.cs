/*
 * Configures a camera display control for a new image source, turns incoming frames into a
 * displayed bitmap, and drives the surrounding window chrome and adjustment sliders. setImageData
 * must run first: it resets per-source state, records the source format and size, sizes and
 * allocates the unmanaged pre-processing buffers, and creates the target bitmap. setPicture then
 * routes each frame by the stored format to the gray, color or Bayer path, and setColorPicture
 * shows the full color pipeline of rotate/flip/crop, gamma, brightness/contrast, info text,
 * display and histogram. Most public methods check the calling thread and, if it is not the UI
 * thread, re-invoke themselves synchronously through the Dispatcher, so capture or playback
 * threads can call them directly. Brightness and contrast keep a cached value next to the slider
 * and the lookup table, and the Update methods apply the slider only when it differs from the
 * cache.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Timers;
using Microsoft.Win32;
using PluginInterface;
using System.Windows.Threading;

namespace DisplayWindow
{
    /// <summary>
    /// Interaction logic for CameraDisplay.xaml
    /// </summary>
    /// 
    public partial class CameraDisplay : UserControl
    {
        /// <summary>
        /// Every call first restores the label to empty, 12pt, black text and hides the close
        /// button, so no styling from the previous mode survives. When state is true it also stops
        /// both icon animations and hides both icons, and the chosen mode then turns on only what
        /// it needs. The row height is 20 for most modes, 30 for ERROR and 0 when hidden.
        /// </summary>
        public void EnableInfoPanel(bool state, InformationLineMode mode)
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                // Dispatcher.Invoke is synchronous and re-enters this same method on the UI thread
                // with the same arguments, where CheckAccess succeeds and the else branch runs;
                // the same pattern repeats in the methods below.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool, InformationLineMode>(this.EnableInfoPanel), state, mode);
            }
            else // direct access possible
            {
                informationLabel.Text = String.Empty;
                informationLabel.FontSize = 12.0;
                informationLabel.Foreground = Brushes.Black;
                infoPanelClose.Visibility = Visibility.Collapsed;

                if (state)
                {
                    // Passing null to BeginAnimation removes any running opacity animation, so an
                    // icon that blinked in RECORD or SAVE mode does not keep animating in the next
                    // mode.
                    recImage.BeginAnimation(Image.OpacityProperty, null);
                    saveImage.BeginAnimation(Image.OpacityProperty, null);
                    recImage.Visibility = Visibility.Collapsed;
                    saveImage.Visibility = Visibility.Collapsed;
                    dockPanelInfo.Background = Brushes.LightGray;

                    if (mode == InformationLineMode.RECORD)
                    {
                        infoPanel.Visibility = Visibility.Visible;
                        infoRow.Height = new GridLength(20);
                        dockPanelInfo.Visibility = Visibility.Visible;
                        recImage.Visibility = Visibility.Visible;
                        // The animation keeps running until a later call to this method removes
                        // it, either on a mode change or when the panel is hidden.
                        recImage.BeginAnimation(Image.OpacityProperty, _animation);
                    }
                    else if (mode == InformationLineMode.RECORD_FINISHED)
                    {
                        infoPanel.Visibility = Visibility.Visible;
                        infoRow.Height = new GridLength(20);
                        dockPanelInfo.Visibility = Visibility.Visible;
                        // RECORD_FINISHED shows the same record icon but without the animation, so
                        // it stays static.
                        recImage.Visibility = Visibility.Visible;
                    }
                    else if (mode == InformationLineMode.SAVE)
                    {
                        infoPanel.Visibility = Visibility.Visible;
                        infoRow.Height = new GridLength(20);
                        dockPanelInfo.Visibility = Visibility.Visible;
                        saveImage.Visibility = Visibility.Visible;
                        saveImage.BeginAnimation(Image.OpacityProperty, _animation);
                    }
                    else if (mode == InformationLineMode.PLAYBACK)
                    {
                        // In PLAYBACK the info row keeps its 20 height and dockPanelInfo stays
                        // visible, but infoPanel itself is collapsed.
                        infoPanel.Visibility = Visibility.Collapsed;
                        infoRow.Height = new GridLength(20);
                        dockPanelInfo.Visibility = Visibility.Visible;
                    }
                    else if (mode == InformationLineMode.ERROR)
                    {
                        // ERROR uses larger red text on a white background and a taller 30 row,
                        // and it shows the close button, whose handler hides the panel again.
                        informationLabel.FontSize = 14.0;
                        informationLabel.Foreground = Brushes.Red;
                        dockPanelInfo.Background = Brushes.White;
                        infoPanelClose.Visibility = Visibility.Visible;
                        infoPanel.Visibility = Visibility.Visible;
                        infoRow.Height = new GridLength(30);
                        dockPanelInfo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Any other mode, NONE included when state is true, shows a plain panel
                        // with no icon.
                        infoPanel.Visibility = Visibility.Visible;
                        infoRow.Height = new GridLength(20);
                        dockPanelInfo.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // A row height of 0 removes the strip's space from the layout. The icon
                    // visibility is left as it was, because the next call with state true hides
                    // both icons before choosing a mode.
                    infoPanel.Visibility = Visibility.Collapsed;
                    infoRow.Height = new GridLength(0);
                    dockPanelInfo.Visibility = Visibility.Collapsed;
                    recImage.BeginAnimation(Image.OpacityProperty, null);
                    saveImage.BeginAnimation(Image.OpacityProperty, null);
                }
            }
        }

        /// <summary>
        /// Hides the info strip. The mode argument only matters when state is true, so NONE here is
        /// just a placeholder.
        /// </summary>
        private void infoPanelClose_Click(object sender, RoutedEventArgs e)
        {
            EnableInfoPanel(false, InformationLineMode.NONE);
        }

        /// <summary>
        /// Enables or disables input on the image panel, marshalling to the UI thread when needed.
        /// </summary>
        private void enableDisplay(bool state)
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool>(this.enableDisplay), state);
            }
            else // direct access possible
            {
                _displayPanel.IsEnabled = state;
            }
        }

        /// <summary>
        /// Enables or disables the external-window button, marshalling to the UI thread when
        /// needed.
        /// </summary>
        public void EnableExternalWndBtn(bool state)
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool>(this.EnableExternalWndBtn), state);
            }
            else // direct access possible
            {
                extWindowBtn.IsEnabled = state;
            }
        }

        /// <summary>
        /// Unlike most public methods here, this one has no Dispatcher check, so it runs on
        /// whatever thread calls it; _controlRoi is cast to uint for the panel call.
        /// </summary>
        public void setControlRoiCentered(bool value)
        {
            this._displayPanel.setRoiCentered((uint)_controlRoi, value);
        }

        /// <summary>
        /// Source width as stored by setImageData, already doubled in quad mode; rotation and
        /// cropping change only the display width, not this value.
        /// </summary>
        public int ImageSourceWidth
        {
            get
            {
                return _imgWidthSource;
            }
        }

        /// <summary>
        /// Source height as stored by setImageData, doubled in quad mode and unaffected by rotation
        /// or cropping.
        /// </summary>
        public int ImageSourceHeight
        {
            get
            {
                return _imgHeightSource;
            }
        }

        #region external

        /// <summary>
        /// Resets every per-source setting, derives the source and display bit depths from the
        /// format, allocates the buffers and creates the bitmap. It returns 0 on success and -1 if
        /// allocation runs out of memory. Called off the UI thread, it invokes itself synchronously
        /// through the Dispatcher and returns that call's result.
        /// </summary>
        public int setImageData(int width, int height, ImageFormats mode, int colorMatrix)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // Fit-to-window is switched off and the image canvas is disabled until setPicture
                // receives the first frame and enables it again.
                IsFitToWindow = false;
                enableImageCanvas(false);

                _currentColorMatrix = colorMatrix; // set color matrix
                setColorMode(0);	// activate image

                closeFlipPopupWindow();
                _currentFlipDirection = 0;

                _imageRotationSet = true;

                // Cropping is turned off and the crop rectangle is zeroed; setColorPicture still
                // passes these values to turnRGB32Image on every frame.
                _cropImageEnabled = false;
                _croppedOffX = 0;
                _croppedOffY = 0;
                _croppedWidth = 0;
                _croppedHeight = 0;

                // Markers and grid spacing from the previous source are dropped because their
                // coordinates refer to the old image size.
                _imageLineMarkerList.Clear();
                _imageEllipseMarkerList.Clear();
                _imageTextMarkerList.Clear();
                _gridHDist = 0;
                _gridVDist = 0;

                _sourceType = new ImageFormats(mode); // copy image format values to prevent synchronization problems
                // The result type starts empty and the format switch below fills in its format,
                // either GRAY8 or COLOR_RGB32.
                _currentBMPResultType = new ImageFormats();

                SetBayerFactors(1.0, 1.0, 1.0);

                _quadModeEnabled = false;

                // In quad mode the stored size covers all four quadrants, so for example a 640x480
                // input becomes 1280x960 in every size field below.
                _quadModeEnabled = mode.quadModeEnabled;
                if (_quadModeEnabled) // for quad mode only
                {
                    width *= 2;
                    height *= 2;
                }

                _userDefinedInfoText = String.Empty;
                _isInDrag = false;
                _currentInfoLineText = String.Empty;
                _currentDisplayedInfoLineText = String.Empty;

                // Source and display sizes start equal; rotation and cropping in setColorPicture
                // later change only the display values.
                _imgWidthSource = width;
                _imgHeightSource = height;

                _currentDisplayRotation = 0;
                _currentFlipDirection = 0;

                _rawActive = false;
                _rawModeChanged = false;

                _imgWidthDisplay = width;
                _imgHeightDisplay = height;

                // The panel is given the new size and moved back to the canvas origin so that a
                // pan offset from the previous image does not carry over.
                _displayPanel.setCurrentImageSize(_imgWidthDisplay, _imgHeightDisplay);

                Canvas.SetLeft(_displayPanel, 0);
                Canvas.SetTop(_displayPanel, 0);

                _infoLineBitmap = null;

                // The -1 cache values make the next UpdateBrightness or UpdateContrast see a
                // difference from any slider value other than -1, so the slider setting is applied
                // again to the new source.
                _currentContrastValue = -1.0;
                _currentBrightnessValue = -1.0;

                // Raw mode starts unavailable; only the Bayer cases below offer it again, and only
                // when quad mode is off.
                rawModeAvailable(false);

                // Bayer sources are 8-bit mosaics displayed as 32-bit color, RGB32 stays 32-bit,
                // and the three gray formats display as 8-bit gray. A format without a case leaves
                // the bit depths and Bayer mode from the previous source and the result format
                // unset.
                switch (mode.format)
                {
                    // The four Bayer cases differ only in the pattern stored in _currentBayerMode.
                    case ImageFormats.ImageType.BAYER_RGGB:
                        _imgBppSource = 8;
                        _currentBayerMode = BAYER_MODE.BAYER_RGGB;
                        _imgBppDisplay = 32;
                        if (!_quadModeEnabled) // disable for quad mode
                        {
                            rawModeAvailable(true);
                        }
                        bayerModeAvailable(true);
                        _currentBMPResultType.format = ImageFormats.ImageType.COLOR_RGB32;
                        break;

                    case ImageFormats.ImageType.BAYER_GBRG:
                        _imgBppSource = 8;
                        _currentBayerMode = BAYER_MODE.BAYER_GBRG;
                        _imgBppDisplay = 32;
                        if (!_quadModeEnabled) // disable for quad mode
                        {
                            rawModeAvailable(true);
                        }
                        bayerModeAvailable(true);
                        _currentBMPResultType.format = ImageFormats.ImageType.COLOR_RGB32;
                        break;

                    case ImageFormats.ImageType.BAYER_BGGR:
                        _imgBppSource = 8;
                        _currentBayerMode = BAYER_MODE.BAYER_BGGR;
                        _imgBppDisplay = 32;
                        if (!_quadModeEnabled) // disable for quad mode
                        {
                            rawModeAvailable(true);
                        }
                        bayerModeAvailable(true);
                        _currentBMPResultType.format = ImageFormats.ImageType.COLOR_RGB32;
                        break;

                    case ImageFormats.ImageType.BAYER_GRBG:
                        _imgBppSource = 8;
                        _currentBayerMode = BAYER_MODE.BAYER_GRBG;
                        _imgBppDisplay = 32;
                        if (!_quadModeEnabled) // disable for quad mode
                        {
                            rawModeAvailable(true);
                        }
                        bayerModeAvailable(true);
                        _currentBMPResultType.format = ImageFormats.ImageType.COLOR_RGB32;
                        break;

                    case ImageFormats.ImageType.COLOR_RGB32:
                        _imgBppSource = 32;
                        _imgBppDisplay = 32;
                        _currentBayerMode = BAYER_MODE.NONE;
                        rawModeAvailable(false);
                        bayerModeAvailable(false);
                        _currentBMPResultType.format = ImageFormats.ImageType.COLOR_RGB32;
                        break;

                    // GRAY8 passes through at 8 bits with no Bayer or raw controls.
                    case ImageFormats.ImageType.GRAY8:
                        _imgBppSource = 8;
                        _imgBppDisplay = 8;
                        _currentBayerMode = BAYER_MODE.NONE;
                        rawModeAvailable(false);
                        bayerModeAvailable(false);
                        _currentBMPResultType.format = ImageFormats.ImageType.GRAY8;
                        break;

                    case ImageFormats.ImageType.GRAY4:
                        // For GRAY4 and MONO1, _imgBppSource holds their bit depths 4 and 1. The
                        // display is still 8-bit gray.
                        _imgBppSource = 4;
                        _imgBppDisplay = 8;
                        _currentBayerMode = BAYER_MODE.NONE;
                        rawModeAvailable(false);
                        bayerModeAvailable(false);
                        _currentBMPResultType.format = ImageFormats.ImageType.GRAY8;
                        break;

                    case ImageFormats.ImageType.MONO1:
                        _imgBppSource = 1;
                        _imgBppDisplay = 8;
                        _currentBayerMode = BAYER_MODE.NONE;
                        rawModeAvailable(false);
                        bayerModeAvailable(false);
                        _currentBMPResultType.format = ImageFormats.ImageType.GRAY8;
                        break;
                }

                // Gamma and Bayer factors go back to 1.0; setColorPicture skips gamma correction
                // entirely while all three gamma factors are 1.0.
                SetGammaFactors(1.0, 1.0, 1.0);
                SetBayerFactors(1.0, 1.0, 1.0);

                // Each buffer must hold the image in either orientation, so it takes the larger of
                // the unrotated size (row stride times height) and the 90-degree size (stride of a
                // height-long row times width), plus room for the info line. Example for GRAY8
                // 641x480: stride1 is 5128+31=5159 rounded down to 5152 bits, which is 644 bytes,
                // and stride2 is 3840 bits, which is 480 bytes. Then 644*480=309120 is larger than
                // 480*641=307680, so channel2size is 309120 plus _maxInfoLineSize.
                int channel2size = 0;
                // Adding 31 and clearing the low five bits rounds the row length in bits up to a
                // multiple of 32, so each row starts on a 4-byte boundary; the shift by 3 converts
                // bits to bytes.
                int stride1 = (_imgWidthDisplay * _imgBppDisplay + 31) & ~31;
                stride1 >>= 3;
                int stride2 = (_imgHeightDisplay * _imgBppDisplay + 31) & ~31;
                stride2 >>= 3;
                if ((stride1 * _imgHeightDisplay) > (stride2 * _imgWidthDisplay))
                {
                    channel2size = stride1 * _imgHeightDisplay + _maxInfoLineSize;
                }
                else
                {
                    channel2size = stride2 * _imgWidthDisplay + _maxInfoLineSize;
                }

                // The initial display stride is the unrotated one; setColorPicture recomputes it
                // through getImageData when the rotation changes.
                _imgStrideDisplay = stride1;

                try
                {
                    freeMemory();

                    // Marshal.AllocCoTaskMem throws OutOfMemoryException when it cannot allocate,
                    // and the catch below turns that into a -1 result.
                    _currentInfoPointer = Marshal.AllocCoTaskMem(_maxInfoLineSize);

                    // Both pre-processing buffers get the orientation-independent size;
                    // setColorPicture writes its rotated, flipped and cropped copy into the first
                    // one.
                    _preProcPixelPtr1 = Marshal.AllocCoTaskMem(channel2size);
                    _preProcPixelPtr2 = Marshal.AllocCoTaskMem(channel2size);

                    // The bitmap pixel format follows the result type: Gray8 for the gray formats,
                    // Bgr32 for Bayer and RGB32 sources.
                    if (_currentBMPResultType.format == ImageFormats.ImageType.GRAY8)
                    {
                        createNewBitmapSource(_imgWidthDisplay, _imgHeightDisplay, PixelFormats.Gray8, _imgStrideDisplay);
                    }
                    else
                    {
                        createNewBitmapSource(_imgWidthDisplay, _imgHeightDisplay, PixelFormats.Bgr32, _imgStrideDisplay);
                    }
                }
                catch (System.OutOfMemoryException e)
                {
                    // freeMemory runs again after a partial allocation, the exception text is
                    // shown, and the method returns -1 without showing the toolbar.
                    freeMemory();
                    MessageBox.Show(e.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return -1;
                }

                showToolBar(true);

                return 0;
            }
            else
            {
                // The Dispatcher returns the result boxed as object, so it is cast back to int for
                // the caller.
                return (int)this.Dispatcher.Invoke(DispatcherPriority.Normal, new setImageDataDelegate(setImageData), width, height, mode, colorMatrix);
            }
        }


        /// <summary>
        /// Does nothing while _displayMode is NONE. UpdateLayout runs before FitToWindow so the fit
        /// works from the new width and height, and the toolbar is shown, whereas tile hides it.
        /// </summary>
        public void maximize(double width, double height, bool fitWindow)
        {
            if (_displayMode != Mode.NONE)
            {
                Canvas.SetLeft(this, 0.0);
                Canvas.SetTop(this, 0.0);
                this.Width = width;
                this.Height = height;
                this.UpdateLayout();
                if (fitWindow)
                {
                    FitToWindow(true/*fitWindow*/, false/*enlarge*/);
                }
                showToolBar(true);
            }
        }


        /// <summary>
        /// Same as maximize but at the given canvas position, and with the toolbar hidden.
        /// </summary>
        public void tile(double posX, double posY, double width, double height, bool fitWindow)
        {
            if (_displayMode != Mode.NONE)
            {
                Canvas.SetLeft(this, posX);
                Canvas.SetTop(this, posY);
                this.Width = width;
                this.Height = height;
                this.UpdateLayout();
                if (fitWindow)
                {
                    FitToWindow(true/*fitWindow*/, false/*enlarge*/);
                }
                showToolBar(false);
            }
        }


        /// <summary>
        /// Selected windows get a blue title gradient and unselected ones a gray gradient, each
        /// running vertically from top (0.5,0) to bottom (0.5,1). Both states use white title text
        /// and a black background title.
        /// </summary>
        public void setSelected(bool state)
        {
            Selected = state;
            if (state)
            {
                LinearGradientBrush topBackground = new LinearGradientBrush(new GradientStopCollection() { 
                    new GradientStop(Color.FromRgb(98, 147, 221), 0.5),
                    new GradientStop(Color.FromRgb(66, 113, 201), 1)
                });
                topBackground.StartPoint = new Point(0.5, 0);
                topBackground.EndPoint = new Point(0.5, 1);
                dockPanelTop.Background = topBackground;
                wndTitleLabel.Foreground = Brushes.White;
                setWindowBackgroundTitleColor(Brushes.Black);
            }
            else
            {
                LinearGradientBrush topBackground = new LinearGradientBrush(new GradientStopCollection() { 
                    new GradientStop(Color.FromRgb(200, 200, 200), 0.0),
                    new GradientStop(Color.FromRgb(125, 125, 125), 1)
                });
                topBackground.StartPoint = new Point(0.5, 0);
                topBackground.EndPoint = new Point(0.5, 1);
                dockPanelTop.Background = topBackground;
                wndTitleLabel.Foreground = Brushes.White;
                setWindowBackgroundTitleColor(Brushes.Black);
            }
        }

        public void setWindowOnTop()
        {
            // Visible and Hidden both keep mainPanel's layout space in WPF; only its contents are
            // shown or hidden.
            mainPanel.Visibility = Visibility.Visible;
        }

        public void setWindowToBack()
        {
            mainPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The title text goes to wndTitleLabel while the tooltip is set on titleLable.
        /// </summary>
        public void setWindowTitle(string title, string tooltip)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                wndTitleLabel.Text = title;
                titleLable.ToolTip = tooltip;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setWindowTitleDelegate(setWindowTitle), title, tooltip);
            }
        }

        /// <summary>
        /// The background title is always drawn at 15pt bold, whatever styling it had before.
        /// </summary>
        public void setWindowBackgroundTitle(string info)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                wndBackgroundTitleLabel.FontSize = 15.0;
                wndBackgroundTitleLabel.FontWeight = FontWeights.Bold;
                wndBackgroundTitleLabel.Content = info;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setWindowBackgroundTitleDelegate(setWindowBackgroundTitle), info);
            }
        }
        public void setWindowBackgroundTitleColor(Brush color)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                wndBackgroundTitleLabel.Foreground = color;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setWindowBackgroundTitleColorDelegate(setWindowBackgroundTitleColor), color);
            }
        }

        public bool IsInUse
        {
            get
            {
                return _isInUse;
            }
        }

        /// <summary>
        /// Showing the window first tidies the adjustment panels. Bayer factors are reset and the
        /// Bayer panel collapsed when the source has no Bayer pattern, or when the Bayer button is
        /// not visible while its panel is. The update timer restarts if any slider panel is open,
        /// the comment box is refreshed, and the feature row height is recomputed. The window then
        /// shows or hides either the external parent window or the control itself, and _isInUse
        /// follows the requested state.
        /// </summary>
        public void SetWindowVisible(bool state)
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool>(this.SetWindowVisible), state);
            }
            else // direct access possible
            {
                if (state)
                {
                    if ((_currentBayerMode == BAYER_MODE.NONE) || ((bayerBtn.Visibility != Visibility.Visible) && (bayerSP.Visibility == Visibility.Visible)))
                    {
                        SetBayerFactors(1.0, 1.0, 1.0);
                        bayerSP.Visibility = Visibility.Collapsed;
                    }
                    if ((gammaSP.Visibility == Visibility.Visible) || (contrastSP.Visibility == Visibility.Visible) || (brightnessSP.Visibility == Visibility.Visible) || (bayerSP.Visibility == Visibility.Visible))
                    {
                        // The timer is started only when a gamma, contrast, brightness or Bayer
                        // panel is visible.
                        _updateTimer.Start();
                    }
                    if (commentSP.Visibility == Visibility.Visible)
                    {
                        commentTB.Text = _userDefinedInfoText;
                    }
                    updateFeatureRowHeight();
                }
                if (state)
                {
                    // Drag state from before the window was hidden is dropped when it is shown
                    // again.
                    _isInDrag = false;
                    if (_isExtWindow)
                    {
                        _extParentWnd.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (_isExtWindow)
                    {
                        // Hidden, not Collapsed, is used here, so the control or external window
                        // keeps its layout size.
                        _extParentWnd.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.Visibility = Visibility.Hidden;
                    }
                }
                _isInUse = state;
            }
        }


        /// <summary>
        /// Records the fit flag and then either fits the image, passing enlarge on to fitImage, or
        /// shows it at original size.
        /// </summary>
        public void FitToWindow(bool fitWindow, bool enlarge)
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool, bool>(this.FitToWindow), fitWindow, enlarge);
            }
            else // direct access possible
            {
                IsFitToWindow = fitWindow;
                if (fitWindow)
                {
                    fitImage(enlarge);
                }
                else
                {
                    showOriginalSize();
                }
            }
        }

        /// <summary>
        /// Reads the value held by the lookup table rather than the slider, so it reflects what was
        /// last applied to the image.
        /// </summary>
        public double GetBrightness()
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                return (double)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Func<double>(this.GetBrightness));
            }
            else // direct access possible
            {
                return _lookupTable.GetBrightness();
            }
        }

        /// <summary>
        /// Sets the cache, the lookup table and the slider to the same value, so a following
        /// UpdateBrightness finds no difference unless the slider coerced the value into its range.
        /// </summary>
        public void InitBrightness(double value)
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<double>(this.InitBrightness), value);
            }
            else // direct access possible
            {
                _currentBrightnessValue = value;
                _lookupTable.SetBrightness(_currentBrightnessValue);
                brightnessSLD.Value = value;
            }
        }

        /// <summary>
        /// Applies the slider only when it differs from the cached value. In PLAYBACK mode it
        /// redraws the last frame so the change shows without waiting for a new one; setPicture
        /// returns -1, and the redraw is skipped, if a frame is being displayed.
        /// </summary>
        public void UpdateBrightness()
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(this.UpdateBrightness));
            }
            else // direct access possible
            {
                if (_currentBrightnessValue != brightnessSLD.Value)
                {
                    _currentBrightnessValue = brightnessSLD.Value;
                    _lookupTable.SetBrightness(_currentBrightnessValue);
                    // auto update on changing brightness of playback images
                    if ((_displayMode == Mode.PLAYBACK) && (_currentSourcePointer != IntPtr.Zero))
                    {
                        setPicture(_currentSourcePointer, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the contrast held by the lookup table, not the slider position.
        /// </summary>
        public double GetContrast()
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                return (double)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Func<double>(this.GetContrast));
            }
            else // direct access possible
            {
                return _lookupTable.GetContrast();
            }
        }

        /// <summary>
        /// Sets the contrast cache, the lookup table and the slider together, mirroring
        /// InitBrightness.
        /// </summary>
        public void InitContrast(double value)
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<double>(this.InitContrast), value);
            }
            else // direct access possible
            {
                _currentContrastValue = value;
                _lookupTable.SetContrast(_currentContrastValue);
                contrastSLD.Value = value;
            }
        }

        /// <summary>
        /// Same compare-then-apply logic as UpdateBrightness, including the redraw of the last
        /// playback frame.
        /// </summary>
        public void UpdateContrast()
        {
            // direct access or delegate service?
            if (!this.CheckAccess()) // background thread access is not allowed for gui changes -> delegate service (only in this case!)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(this.UpdateContrast));
            }
            else // direct access possible
            {
                if (_currentContrastValue != contrastSLD.Value)
                {
                    _currentContrastValue = contrastSLD.Value;
                    _lookupTable.SetContrast(_currentContrastValue);
                    // auto update on changing contrast of playback images
                    if ((_displayMode == Mode.PLAYBACK) && (_currentSourcePointer != IntPtr.Zero))
                    {
                        setPicture(_currentSourcePointer, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current zoom factor, marshalled to the UI thread when needed.
        /// </summary>
        public double getZoom()
        {
            // direct access or delegate service?
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                return getZoomFactor();
            }
            else // direct access not possible
            {
                return (double)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getZoomDelegate(getZoom));
            }
        }

        /// <summary>
        /// Applies the zoom factor and moves the slider to match it.
        /// </summary>
        public void initZoom(double value)
        {
            // direct access or delegate service?
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                setZoomFactor(value);
                zoomSLD.Value = value;
            }
            else // direct access not possible
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new initZoomDelegate(initZoom), value);
            }
        }

        /// <summary>
        /// Moving the slider away from the factor that fit-to-window computed turns fit mode off,
        /// so later layout changes no longer refit the image; the slider value is applied in either
        /// case.
        /// </summary>
        public void updateZoom()
        {
            // direct access or delegate service?
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (_FitToWindowZoomFactor != zoomSLD.Value)
                {
                    IsFitToWindow = false;
                }
                setZoomFactor(zoomSLD.Value);
            }
            else // direct access not possible
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateZoomDelegate(updateZoom));
            }
        }

        /// <summary>
        /// Renders the displayed info text at the panel's current width, shows it, and sizes
        /// _infoPanel to the text height that createInfoText returned.
        /// </summary>
        public void createInfoLine()
        {
            // direct access or delegate service?
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                int infotextHeight = createInfoText(_currentDisplayedInfoLineText, (int)_displayPanel.ActualWidth);
                displayInfoText();
                _infoPanel.Height = infotextHeight;
                _infoPanel.UpdateLayout();
            }
            else // direct access not possible
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new createInfoLineDelegate(createInfoLine));
            }
        }

        /// <summary>
        /// Returns -1 without doing anything when a frame is already being displayed or the pointer
        /// is null, and 0 after routing the frame. The _imageDisplayRunning flag is set before
        /// routing and cleared afterwards, so overlapping calls are rejected.
        /// </summary>
        public int setPicture(IntPtr data, int offset)
        {
            if (_imageDisplayRunning || data == IntPtr.Zero)
            {
                return -1;
            }

            // setImageData disables the canvas, so the first frame after a source change enables
            // it again.
            if (!isImageCanvasEnabled())
            {
                enableImageCanvas(true);
            }

            _imageDisplayRunning = true;

            // Only the pointer is kept, not the pixels, so Update methods can redraw the last
            // playback frame from it; the caller's buffer must stay valid for that.
            _currentSourcePointer = data;

            // get direct the data
            if ((_sourceType.format == ImageFormats.ImageType.GRAY8) || (_sourceType.format == ImageFormats.ImageType.GRAY4) || (_sourceType.format == ImageFormats.ImageType.MONO1))
            {
                setGrayPicture(data, offset);
            }
            else if (_sourceType.format == ImageFormats.ImageType.COLOR_RGB32)
            {
                setColorPicture(data, offset);
            }
            else
            {
                // A raw-mode toggle rebuilds the bitmap before this frame is drawn: raw shows the
                // mosaic as Gray8 at 8 bpp and otherwise the demosaiced image as Bgr32. For a 1280
                // width the stride becomes 1280 bytes in raw and 5120 bytes in color.
                if (_rawModeChanged)
                {
                    if (_rawActive)
                    {
                        _imgBppDisplay = 8;
                        _imgStrideDisplay = (_imgWidthDisplay * _imgBppDisplay + 31) & ~31;
                        _imgStrideDisplay >>= 3;
                        createNewBitmapSource(_imgWidthDisplay, _imgHeightDisplay, PixelFormats.Gray8, _imgStrideDisplay);
                    }
                    else
                    {
                        _imgBppDisplay = 32;
                        _imgStrideDisplay = (_imgWidthDisplay * _imgBppDisplay + 31) & ~31;
                        _imgStrideDisplay >>= 3;
                        createNewBitmapSource(_imgWidthDisplay, _imgHeightDisplay, PixelFormats.Bgr32, _imgStrideDisplay);
                    }
                    _rawModeChanged = false;
                }
                if (_rawActive)
                {
                    setGrayPicture(data, offset);
                }
                else
                {
                    setBayerPicture(data, offset);
                }
            }

            _imageDisplayRunning = false;
            return 0;
        }


        /// <summary>
        /// Runs the RGB32 pipeline. On a rotation change it recomputes the dimensions and stride
        /// and creates a new bitmap, then copies the frame rotated, flipped and cropped into
        /// _preProcPixelPtr1. Gamma, brightness/contrast and info text are applied in place in that
        /// buffer before it is displayed and sent to the histogram. Any exception drops the frame
        /// by clearing _currentDisplayPointer.
        /// </summary>
        public void setColorPicture(IntPtr data, int offset)
        {
            try
            {
                // Convert.ToBoolean yields false when the MultiCore property was never set (null).
                bool multicore = System.Convert.ToBoolean(System.Windows.Application.Current.Properties["MultiCore"]);

                // The flag is read and cleared once at the start, so a change flagged while this
                // frame is processed is handled by the next frame.
                bool rotationChanged = _displayDimensionsChanged;
                if (rotationChanged)
                {
                    _displayDimensionsChanged = false;
                }
                // The flag is read once so that text creation and display in this frame agree even
                // if it changes meanwhile.
                bool infoLineEnabled = _infoLineTextEnabled;

                _usedDisplayRotation = _currentDisplayRotation;
                int withPtr = 0;
                int heightPtr = 0;

                // first do a rotation and/or crop on the source image
                if (rotationChanged)
                {
                    // The bitmap is sized from the crop rectangle when cropping is on, otherwise
                    // from the source. getImageData receives width, height and _imgStrideDisplay
                    // by ref and may rewrite all three for the rotation before the new Bgr32
                    // bitmap is created with them.
                    withPtr = _imgWidthSource;
                    heightPtr = _imgHeightSource;
                    if (_cropImageEnabled)
                    {
                        withPtr = _croppedWidth;
                        heightPtr = _croppedHeight;
                    }
                    getImageData(_usedDisplayRotation, _imgBppDisplay, ref withPtr, ref heightPtr, ref _imgStrideDisplay);
                    createNewBitmapSource(withPtr, heightPtr, PixelFormats.Bgr32, _imgStrideDisplay);
                }

                // Width and height are reset to the source size because turnRGB32Image takes the
                // source dimensions and writes back the dimensions of the image it produced.
                withPtr = _imgWidthSource;
                heightPtr = _imgHeightSource;
                // image is copyied, rotated and flipped to a threadsave memory area
                turnRGB32Image(data, _preProcPixelPtr1, ref withPtr, ref heightPtr, _usedDisplayRotation, _currentFlipDirection, _croppedOffX, _croppedOffY, _croppedWidth, _croppedHeight);
                _imgWidthDisplay = withPtr;
                _imgHeightDisplay = heightPtr;

                // Layout is updated only after the new dimensions are known.
                if (rotationChanged)
                {
                    turnImage();
                }

                // Gamma correction is skipped while all three factors are exactly 1.0, the values
                // setImageData resets them to.
                if ((_currentGammaRed != 1.0) || (_currentGammaGreen != 1.0) || (_currentGammaBlue != 1.0))
                {
                    DoColorGammaCorrection(_preProcPixelPtr1, _currentGammaRed, _currentGammaGreen, _currentGammaBlue, _imgWidthDisplay, _imgHeightDisplay, multicore);
                }

                // Brightness and contrast run only when the lookup table reports changed values;
                // the byte count is stride times height of the rotated image.
                if (_lookupTable.valuesUpdated())
                {
                    updateBrightnessAndContrast(multicore, _preProcPixelPtr1, (_imgStrideDisplay*_imgHeightDisplay));
                }
                _currentDisplayPointer = _preProcPixelPtr1;

                if (infoLineEnabled)
                {
                    // createInfoText sets the height first, and insertImageText then overwrites it
                    // after drawing the text into the pixel buffer, which it receives as an Int64
                    // address.
                    _currentInfoTextHeight = createInfoText(_currentDisplayedInfoLineText, _imgWidthDisplay);
                    _currentInfoTextHeight = insertImageText((Int64)_currentDisplayPointer);
                }

                // With on-screen display off, the frame is still processed and the histogram still
                // gets its data.
                if (_displayImageOnScreen)
                {
                    displayImageData(_preProcPixelPtr1, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay);
                    if (infoLineEnabled)
                    {
                        createInfoLine();
                    }
                }
                // The histogram or line profile is computed from the processed buffer, after
                // gamma, brightness/contrast and info text were applied.
                if (_histogramWnd != null)
                {
                    if (_currentUsedHistogram == HistogramMode.HISTOGRAM)
                    {
                        setHistogramData(_preProcPixelPtr1, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay, HistogramControl.Histogram.Mode.COLOR);
                    }
                    else
                    {
                        setLineData(_preProcPixelPtr1, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay, HistogramControl.Histogram.Mode.COLOR);
                    }
                }
                if (rotationChanged)
                {
                    // The rotation flag is set only after the whole frame succeeded; the catch
                    // below sets it too.
                    _imageRotationSet = true;
                }
            }
            catch (Exception)
            {
                // On failure the display pointer is cleared, so there is no partly processed
                // buffer to display.
                _currentDisplayPointer = IntPtr.Zero;
                _imageRotationSet = true;
            }
        }
        #endregion
    }
}
