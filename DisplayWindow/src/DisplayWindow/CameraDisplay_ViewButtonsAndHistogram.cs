/*
 * Handles the camera display's view buttons, image colour settings, info line, pixel readout and
 * histogram window. Button and keyboard handlers change view state such as rotation, Bayer and
 * gamma factors. In playback they re-render the stored source frame through setPicture; otherwise
 * the new state is picked up on the next frame. A periodic timer copies slider values into the
 * stored factors, so slider edits take effect on the next tick. Histogram data is gathered from
 * raw frame pointers and passed to the Histogram control, which must be the first child of the
 * histogram window's content pane. Methods that may run off the UI thread check the dispatcher and
 * re-invoke themselves through Dispatcher.Invoke before touching controls.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interop;
using PluginInterface;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using System.Windows.Media.Effects;
#endregion Usings

namespace DisplayWindow
{
    /// <summary>
    /// Interaktionslogik für CameraDisplay.xaml
    /// </summary>
    public partial class CameraDisplay : UserControl
    {
 
        #region Events
        /// <summary>
        /// Is called if the tile button is clicked
        /// </summary>
        public event EventHandler<SelectionArgs> tileWindowsClicked;

        /// <summary>
        /// Button 'tile windows clicked'
        /// forwarding the slot parameter
        /// </summary>
        private void tileBtn_Click(object sender, RoutedEventArgs e)
        {
            // For an embedded display, the parent does the tiling: the buttons are swapped and the
            // event carries this display's ID, mode and external-window flag. An external window
            // instead restores itself to a normal 600 by 450 window and refits the image.
            if (!_isExtWindow)
            {
                // Event handler of the class is called
                tileBtn.Visibility = Visibility.Hidden;
                maximizeBtn.Visibility = Visibility.Visible;
                SelectionArgs args = new SelectionArgs(DisplayID, DisplayMode, IsExternalWindow);
                tileWindowsClicked(this, args);
            }
            else
            {
                // External window path: the control owns _extParentWnd, so it resizes that window
                // itself instead of raising tileWindowsClicked.
                tileBtn.Visibility = Visibility.Hidden;
                maximizeBtn.Visibility = Visibility.Visible;
                _externalWindowView = ExternalWindowView.NORMAL;
                _extParentWnd.WindowState = WindowState.Normal;
                _extParentWnd.Width = 600;
                _extParentWnd.Height = 450;
                FitToWindow(true, false);
            }
        }

        /// <summary>
        /// Is called if the maximize button is clicked
        /// </summary>
        public event EventHandler<SelectionArgs> maxWindowsClicked;

        /// <summary>
        /// Button 'maximize windows clicked'
        /// forwarding the slot parameter
        /// </summary>
        private void maximizeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Button changes
            tileBtn.Visibility = Visibility.Visible;
            maximizeBtn.Visibility = Visibility.Hidden;
            // The button swap above happens in both paths; only an embedded display raises
            // maxWindowsClicked for the parent to lay out.
            if (!_isExtWindow)
            {
                // Event handler of the class is called
                SelectionArgs args = new SelectionArgs(DisplayID, DisplayMode, IsExternalWindow);
                maxWindowsClicked(this, args);
            }
            else
            {
                // The view state is recorded before the window is maximized, and FitToWindow then
                // rescales the image to the larger window.
                _externalWindowView = ExternalWindowView.MAXIMIZED;
                _extParentWnd.WindowState = WindowState.Maximized;
                FitToWindow(true, false);
            }
        }
        /// <summary>Is called by parent control if window is tiled.</summary>
        public void windowTiled()
        {
            // Only the button state is synchronised here; no event is raised, so the parent can
            // call this without it calling back into the parent.
            maximizeBtn.Visibility = Visibility.Visible;
            tileBtn.Visibility = Visibility.Hidden;
        }   
        /// <summary>Is called by parent control if window is maximized.</summary>
        public void windowMaximized()
        {
            maximizeBtn.Visibility = Visibility.Hidden;
            tileBtn.Visibility = Visibility.Visible;
        }     
        #endregion events

        #region Ctrl buttons
        /// <summary>
        /// The fit and original-size buttons both use FitToWindow and differ only in the two flags
        /// passed.
        /// </summary>
        private void fitBtn_Click(object sender, RoutedEventArgs e)
        {
            FitToWindow(true, true);
        }

        private void originalSizeBtn_Click(object sender, RoutedEventArgs e)
        {
            FitToWindow(false, false);
        }

        private void turnLeftBtn_Click(object sender, RoutedEventArgs e)
        {
            // A click is ignored while _imageRotationSet is false. It is cleared here, so further
            // clicks are dropped until it is set true again.
            if (!_imageRotationSet)
            {
                return;
            }
            _imageRotationSet = false;
            _currentFlipDirection = 0;
            // Rotation is a four-state cycle. A left turn steps 0 to -1 to 2 to 1 and back to 0,
            // the reverse of turnRightBtn_Click. A value outside these four has no case and stays
            // unchanged. Any flip is reset to 0 whenever a rotation is applied.
            switch (_currentDisplayRotation)
            {
                case 0:
                    _currentDisplayRotation = -1;
                    break;
                case 1:
                    _currentDisplayRotation = 0;
                    break;
                case -1:
                    _currentDisplayRotation = 2;
                    break;
                case 2:
                    _currentDisplayRotation = 1;
                    break;
            }
            // Rotation can swap width and height, so the dimensions are marked dirty for the next
            // render to recompute the layout.
            _displayDimensionsChanged = true;
            // In playback no new frame arrives by itself, so the stored source frame is rendered
            // again at once to show the rotation.
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
            {
                setPicture(_currentSourcePointer, 0);
            }
        }

        private void turnRightBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!_imageRotationSet)
            {
                return;
            }
            _imageRotationSet = false;
            _currentFlipDirection = 0;
            // Right turns step 0 to 1 to 2 to -1 and back to 0. For example, two right turns from
            // 0 give 2, and one left turn from 2 gives 1.
            switch (_currentDisplayRotation)
            {
                case 0:
                    _currentDisplayRotation = 1;
                    break;
                case 1:
                    _currentDisplayRotation = 2;
                    break;
                case -1:
                    _currentDisplayRotation = 0;
                    break;
                case 2:
                    _currentDisplayRotation = -1;
                    break;
            }
            _displayDimensionsChanged = true;
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
            {
                setPicture(_currentSourcePointer, 0);
            }
        }
        /// <summary>
        /// Returns the rotation state, one of -1, 0, 1 or 2 when it was set by the turn buttons.
        /// </summary>
        public int getCurrentDisplayRotation()
        {
            return _currentDisplayRotation;
        }
        public void setCurrentDisplayRotation(int position)
        {
            // The dimensions are marked dirty only on a real change, so setting the same value
            // does not force a relayout. No re-render is started here, even in playback.
            if(_currentDisplayRotation != position)
            {
                _currentDisplayRotation = position;
                _displayDimensionsChanged = true;
            }
        }

        public int getCurrentFlipPosition()
        {
            return _currentFlipDirection;
        }
        /// <summary>
        /// Unlike the rotation setter, this only stores the value and does not mark the display
        /// dimensions as changed.
        /// </summary>
        public void setCurrentFlipPosition(int position)
        {
            _currentFlipDirection = position;
        }

        /// <summary>
        /// Zoom is updated on every tick. Each update method checks the thread itself and
        /// re-invokes on the dispatcher, so this handler does not marshal.
        /// </summary>
        private void _updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            updateZoom();

            // In record preview only zoom follows the controls. Brightness, contrast, colour
            // picker, gamma and Bayer values stay as they were.
            if (_displayMode == Mode.RECORD_PREVIEW)
            {
                // update of settings not possible
                return;
            }
            UpdateBrightness();
            UpdateContrast();
            updateColorPicker();
            updateGamma();
            updateBayer();
        }
        #endregion ctrl buttons

        #region Visual settings
        public void updateBayer()
        {
            // When called from another thread, the method re-invokes itself synchronously on the
            // UI thread, because the sliders can only be read there.
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                // The stored factors change only when a slider differs from them. This way an
                // unchanged tick does not re-render the playback frame.
                if (_currentBayerRed != bayerRedSLD.Value || _currentBayerGreen != bayerGreenSLD.Value || _currentBayerBlue != bayerBlueSLD.Value)
                {
                    _currentBayerRed = bayerRedSLD.Value;
                    _currentBayerGreen = bayerGreenSLD.Value;
                    _currentBayerBlue = bayerBlueSLD.Value;
                    if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                    {
                        // no intermediate results are available
                        this.setPicture(_currentSourcePointer, 0);
                    }
                }
            }
            else
            {
                // Dispatcher.Invoke blocks the timer thread until the UI thread has run the
                // comparison.
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateBayerDelegate(updateBayer));
            }
        }
        public void updateGamma()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                // A GRAY8 result has one channel, so the single gray slider drives all three gamma
                // factors and only the red factor is compared.
                if (_currentBMPResultType.format == ImageFormats.ImageType.GRAY8)
                {
                    if (_currentGammaRed != gammeGraySLD.Value)
                    {
                        _currentGammaRed = gammeGraySLD.Value;
                        _currentGammaGreen = gammeGraySLD.Value;
                        _currentGammaBlue = gammeGraySLD.Value;
                        if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                        {
                            // no intermediate results are available
                            this.setPicture(_currentSourcePointer, 0);
                        }
                    }
                }
                else
                {
                    // For colour results each channel has its own slider, and a change in any one
                    // of the three re-renders the playback frame.
                    if (_currentGammaRed != gammeRedSLD.Value || _currentGammaGreen != gammeGreenSLD.Value || _currentGammaBlue != gammeBlueSLD.Value)
                    {
                        _currentGammaRed = gammeRedSLD.Value;
                        _currentGammaGreen = gammeGreenSLD.Value;
                        _currentGammaBlue = gammeBlueSLD.Value;
                        if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                        {
                            // no intermediate results are available
                            this.setPicture(_currentSourcePointer, 0);
                        }
                    }
                }
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateGammaDelegate(updateGamma));
            }
        }


        /// <summary>
        /// Brightness is applied at once rather than on the next timer tick, so the reset shows
        /// without delay.
        /// </summary>
        private void resetBrightnessBtn_Click(object sender, RoutedEventArgs e)
        {
            brightnessSLD.Value = 0.0;
            UpdateBrightness();
        }

        /// <summary>
        /// Same as the brightness reset: contrast is set to zero and applied at once.
        /// </summary>
        private void resetContrastBtn_Click(object sender, RoutedEventArgs e)
        {
            contrastSLD.Value = 0.0;
            UpdateContrast();
        }

        /// <summary>
        /// Sets the stored factors and the sliders together. The next updateBayer therefore sees no
        /// difference and does not re-render. No range check is made here, unlike SetGammaFactors.
        /// </summary>
        public void SetBayerFactors(double red, double green, double blue)
        {
            if (!this.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<double, double, double>(
                                                            this.SetBayerFactors), red, green, blue);
                return;

            }
            // If writing a slider throws, all three factors and sliders fall back to 1.0, so
            // stored values and sliders stay matched.
            try
            {
                _currentBayerRed = red;
                _currentBayerGreen = green;
                _currentBayerBlue = blue;
                bayerRedSLD.Value = _currentBayerRed;
                bayerGreenSLD.Value = _currentBayerGreen;
                bayerBlueSLD.Value = _currentBayerBlue;
            }
            catch (Exception )
            {
                // The fallback also overrides channels that were set successfully before the
                // exception.
                _currentBayerRed = 1.0;
                _currentBayerGreen = 1.0;
                _currentBayerBlue = 1.0;
                bayerRedSLD.Value = _currentBayerRed;
                bayerGreenSLD.Value = _currentBayerGreen;
                bayerBlueSLD.Value = _currentBayerBlue;
            }

        }

        /// <summary>
        /// Returns the stored factors, which can lag behind the sliders until the next updateBayer
        /// copies them over.
        /// </summary>
        public void getBayerFactors(ref double red, ref double green, ref double blue)
        {
            red = _currentBayerRed;
            green = _currentBayerGreen;
            blue = _currentBayerBlue;
        }

        public void SetGammaFactors(double red, double green, double blue)
        {
            if (!this.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<double, double, double>(
                                                            this.SetGammaFactors), red, green, blue);
                return;

            }
            // Each gamma outside 0.2 to 5.0 is replaced by 1.0, not clamped. For example, 0.1
            // becomes 1.0, 5.0 is kept and 5.1 becomes 1.0.
            if (red < 0.2 || red > 5.0)
            {
                red = 1.0;
            }
            if (green < 0.2 || green > 5.0)
            {
                green = 1.0;
            }
            if (blue < 0.2 || blue > 5.0)
            {
                blue = 1.0;
            }
            _currentGammaRed = red;
            _currentGammaGreen = green;
            _currentGammaBlue = blue;
            // The gray slider takes the red factor, matching updateGamma, which treats red as the
            // gray gamma for GRAY8 images.
            gammeGraySLD.Value = _currentGammaRed;
            gammeRedSLD.Value = _currentGammaRed;
            gammeGreenSLD.Value = _currentGammaGreen;
            gammeBlueSLD.Value = _currentGammaBlue;
        }

        public void getGammaFactors( ref double red, ref double green, ref double blue)
        {
            red = _currentGammaRed;
            green = _currentGammaGreen;
            blue = _currentGammaBlue;
        }


        /// <summary>
        /// Only the sliders are reset here. The next updateBayer sees them differ from the stored
        /// factors and applies 1.0 to all channels.
        /// </summary>
        private void resetBayerBtn_Click(object sender, RoutedEventArgs e)
        {
            bayerRedSLD.Value = 1.0;
            bayerGreenSLD.Value = 1.0;
            bayerBlueSLD.Value = 1.0;
        }

        /// <summary>
        /// The flag is only set here. In playback the frame is rendered again so the automatic
        /// white balance runs without waiting for a new frame.
        /// </summary>
        private void autoBayerBtn_Click(object sender, RoutedEventArgs e)
        {
            _autoWhiteBalanceActive = true;
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
            {
                // no intermediate results are available
                setPicture(_currentSourcePointer, 0);
            }
        }
        #endregion Visual settings

        #region Keyboard
        /// <summary>
        /// Pressing Enter in the handled text box re-reads all three Bayer text boxes, whichever
        /// box raised the event. Each box is parsed independently, so a bad entry in one does not
        /// affect the others.
        /// </summary>
        private void bayerTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                try
                {
                    Double ret;
                    ret = Convert.ToDouble(bayerRedTB.Text);
                    if (ret < 0.0)
                    {
                        ret = 0.0;
                    }
                    else if (ret > 5.0)
                    {
                        ret = 5.0;
                    }
                    // Writing the value back shows the clamped number in the box, and the slider
                    // update lets the next timer tick apply it.
                    bayerRedTB.Text = ret.ToString();
                    bayerRedSLD.Value = ret;
                }
                catch (Exception)
                {
                    // Text that cannot be parsed, such as "abc", resets that channel to 1.0 in
                    // both the box and the slider.
                    Double ret = 1.0;
                    bayerRedTB.Text = ret.ToString();
                    bayerRedSLD.Value = ret;
                }
                
                try
                {
                    Double ret;
                    ret = Convert.ToDouble(bayerGreenTB.Text);
                    if (ret < 0.0)
                    {
                        ret = 0.0;
                    }
                    else if (ret > 5.0)
                    {
                        ret = 5.0;
                    }
                    bayerGreenTB.Text = ret.ToString();
                    bayerGreenSLD.Value = ret;
                }
                catch (Exception)
                {
                    Double ret = 1.0;
                    bayerGreenTB.Text = ret.ToString();
                    bayerGreenSLD.Value = ret;
                }

                try
                {
                    Double ret;
                    ret = Convert.ToDouble(bayerBlueTB.Text);
                    if (ret < 0.0)
                    {
                        ret = 0.0;
                    }
                    else if (ret > 5.0)
                    {
                        ret = 5.0;
                    }
                    bayerBlueTB.Text = ret.ToString();
                    bayerBlueSLD.Value = ret;
                }
                catch (Exception)
                {
                    Double ret = 1.0;
                    bayerBlueTB.Text = ret.ToString();
                    bayerBlueSLD.Value = ret;
                }
            }
        }

        #endregion

        #region Info line
        /// <summary>
        /// The displayed text is the status text, a newline, then the user text. For example,
        /// "Frame 12" and "test run" give "Frame 12\ntest run".
        /// </summary>
        public void SetInfoLineText(String text)
        {
            _currentInfoLineText = text;
            _currentDisplayedInfoLineText = _currentInfoLineText + "\n" + _userDefinedInfoText;
        }

        /// <summary>
        /// Setting the user text rebuilds the combined text in the same way as SetInfoLineText, so
        /// both parts stay in the displayed line.
        /// </summary>
        public String UserDefinedInfoText
        {
            get
            {
                return _userDefinedInfoText;
            }
            set
            {
                _userDefinedInfoText = value;
                _currentDisplayedInfoLineText = _currentInfoLineText + "\n" + _userDefinedInfoText;
            }
        }

        /// <summary>
        /// _infoLineEnabled records the request. The line is only shown when raw mode is off, while
        /// disabling hides it in every mode.
        /// </summary>
        public void EnableInfoLine(Boolean enable)
        {
            if (!this.CheckAccess())
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<Boolean>(
                                                            this.EnableInfoLine), enable);
                return;

            }
            if (enable)
            {
                _infoLineEnabled = true;
                if (!_rawActive)
                {
                    displayInfoLine(true);
                }
            }
            else
            {
                // Hiding does not depend on raw mode, so a disabled line never remains on screen.
                _infoLineEnabled = false;
                displayInfoLine(false);
            }
        }

        /// <summary>
        /// Shows or hides the info panel together with its comment button, and keeps
        /// _infoLineTextEnabled in step with what is actually visible.
        /// </summary>
        private void displayInfoLine(Boolean enable)
        {
            if (!this.CheckAccess())
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<Boolean>(
                        displayInfoLine), enable);
                return;
            }
            if (enable)
            {
                showInfoLineEditBtn(true);
                // The info panel is placed directly under the display panel, with the same left
                // edge and at the panel's rendered height. It therefore needs the display panel to
                // be laid out first.
                Canvas.SetLeft(_infoPanel, Canvas.GetLeft(_displayPanel));
                Canvas.SetTop(_infoPanel, Canvas.GetTop(_displayPanel) + _displayPanel.ActualHeight);
                _infoPanel.Visibility = Visibility.Visible;
                _infoLineTextEnabled = true;
                updateImageText();
            }
            else
            {
                showInfoLineEditBtn(false);
                _infoPanel.Visibility = Visibility.Hidden;
                _infoLineTextEnabled = false;
            }
        }

        /// <summary>
        /// Reports whether the line is actually shown, which can be false while _infoLineEnabled is
        /// true, for example in raw mode.
        /// </summary>
        public Boolean IsInfoLineEnabled
        {
            get
            {
                return _infoLineTextEnabled;
            }
        }

        /// <summary>
        /// Changes whether the comment button can be clicked, without changing its visibility.
        /// </summary>
        private void enableInfoLineEditBtn(Boolean value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<Boolean>(enableInfoLineEditBtn), value);
                return;
            }
            infoLineCommentBtn.IsEnabled = value;
          
        }

        private void showInfoLineEditBtn(Boolean value)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<Boolean>(showInfoLineEditBtn), value);
                return;
            }
            // Collapsed removes the button from layout, unlike Hidden, which would keep its space.
            infoLineCommentBtn.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles the comment editor. On opening, the box is preloaded with the current user text.
        /// The feature row height is recomputed in both cases because the panel's space changes.
        /// </summary>
        private void infoLineCommentBtn_Click(object sender, RoutedEventArgs e)
        {
            if (commentSP.Visibility == Visibility.Visible)
            {
                commentSP.Visibility = Visibility.Collapsed;
            }
            else
            {
                commentTB.Text = _userDefinedInfoText;
                commentSP.Visibility = Visibility.Visible;
            }
             updateFeatureRowHeight();
        }
        #endregion Info line

        #region Mouse Functions
        /// <summary>
        /// Sequential layout of two 32-bit ints matches the Win32 POINT that GetCursorPos fills
        /// during marshalling.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        [ComVisibleAttribute(false)]
        private struct POINT{
           public int X;
           public int Y;
        }

        /// <summary>
        /// GetCursorPos returns the cursor position in screen coordinates, independent of any WPF
        /// element.
        /// </summary>
        [DllImport("user32.dll")]
	    [return: MarshalAs(UnmanagedType.Bool)]
	    private extern static bool GetCursorPos(out POINT lpPoint);
        
        /// <summary>
        /// Builds the status text for the pixel under the cursor, or a prompt when the cursor is
        /// outside the displayed image.
        /// </summary>
        private string getPixelColor()
        {
            POINT nextcoord;
            GetCursorPos(out nextcoord);
            Point nextPt = new Point(nextcoord.X, nextcoord.Y);
            // PointFromScreen converts the screen position into display-panel coordinates, so the
            // bounds test below is against the panel's own size.
            Point pt = _displayPanel.PointFromScreen(nextPt);

            if (pt.X >= 0 && pt.X < _displayPanel.ActualWidth && pt.Y >= 0 && pt.Y < _displayPanel.ActualHeight)
            {
                int x = (int)pt.X;
                if (x < 0)
                {
                    x = 0;
                }
                int y = (int)pt.Y;
                if (y < 0)
                {
                    y = 0;
                }

                // The scale maps panel pixels to image pixels. For example, a panel 800 wide
                // showing an image 400 wide gives scale 2, so panel x 300 becomes image x 150. If
                // the scale is not positive, the panel coordinates are kept.
                double scale = _displayPanel.ActualWidth / _imgWidthDisplay;
                if (scale > 0)
                {
                    x = (int)(x / scale);
                    y = (int)(y / scale);
                }

                byte red = 0;
                byte green = 0;
                byte blue = 0;
                // The colour is read with the screen point, not the image coordinates computed
                // above, which are used only in the text.
                GetPixelColor(new Point(nextcoord.X, nextcoord.Y), ref red, ref green, ref blue);
                // Full R, G and B are shown only for RGB32 results when raw mode is off. Otherwise
                // the channel average is shown, for example (30 + 60 + 90) / 3 = 60. The d3 format
                // pads to three digits, so 7 prints as 007.
                if (_currentBMPResultType.format == ImageFormats.ImageType.COLOR_RGB32)
                {
                    if (!_rawActive)
                    {
                        return String.Format("Position: X:{0:d3} Y:{1:d3}  Value: R:{2:d3} G:{3:d3} B:{4:d3}", x, y, red, green, blue);
                    }
                    else
                    {
                        return String.Format("Position: X:{0:d3} Y:{1:d3}  Value: {2:d3}", x, y, ((int)red + (int)green + (int)blue) / 3);
                    }
                }
                return String.Format("Position: X:{0:d3} Y:{1:d3}  Value: {2:d3}", x, y, ((int)red + (int)green + (int)blue) / 3);
            }
            return "Move the mouse over the displayed image.";
        }
        #endregion Mouse functions

        #region Histogram

        /// <summary>
        /// Closing the window raises histogramWnd_Closing, which does the cleanup and sets
        /// _histogramWnd to null.
        /// </summary>
        public void DisableHistogram()
        {
            if (_histogramWnd != null)
            {
                _histogramWnd.Close();
            }
        }

        /// <summary>
        /// Fills the 256-bin area histogram from the control ROI of a raw frame and passes it to
        /// the Histogram control. When called from another thread it re-invokes itself
        /// synchronously, so the frame memory must stay valid until the call returns.
        /// </summary>
        public unsafe void setHistogramData(IntPtr data, int imageWidth, int imageHeight, int stride, HistogramControl.Histogram.Mode mode)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                int histogramLength = imageWidth * imageHeight;
                int pos = 0;
                double x = 0;
                double y = 0;
                double width = 0;
                double height = 0;
                // A non-zero return from getRoiRaw aborts the update, leaving the histogram as it
                // was drawn before.
                int ret = _displayPanel.getRoiRaw((uint)_controlRoi, ref x, ref y, ref width, ref height);
                if (ret != 0)
                {
                    return;
                }
                int yPos = (int)y;
                int xPos = (int)x;
                int w = (int)width;
                int h = (int)height;

                // All 256 bins are cleared so counts from the previous frame are not carried over.
                for (int i = 0; i < 256; i++)
                {
                    _histogramBuffer[i] = 0;
                }
                if (mode == HistogramControl.Histogram.Mode.GRAY)
                {
                    // Gray data is addressed by stride per row. The check against stride*height
                    // drops pixels past the buffer instead of reading beyond it.
                    pos = yPos * stride;
                    int current = 0;
                    for (int j = 0; j < h; j++)
                    {
                        for (int k = xPos; k < xPos + w; k++)
                        {
                            if (pos + k < stride * imageHeight)
                            {
                                current = ((byte*)data.ToPointer())[pos + k];
                                _histogramBuffer[current]++;
                            }
                        }
                        pos = pos + stride;
                    }
                }
                else if (mode == HistogramControl.Histogram.Mode.COLOR)
                {
                    // Colour frames hold 4 bytes per pixel, so the byte limit becomes width times
                    // height times 4; for 640 by 480 that is 1,228,800.
                    histogramLength = histogramLength * 4;
                    
                    // The colour type is read from the Histogram control: 0 counts the channel
                    // average, 1 red, 2 green and 3 blue. Any other value counts nothing.
                    int histogramType = ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).getCurrentSelectedHistogramColorType();
                    // Colour rows are addressed as imageWidth times 4 bytes, not by stride. For
                    // example, with width 640 and ROI top 5, the first row starts at byte 12,800.
                    pos = yPos * imageWidth * 4;
                    int red = 0;
                    int green = 0;
                    int blue = 0;
                    int buffer = 0;
                    for (int j = 0; j < h; j++)
                    {
                        for (int k = xPos; k < xPos + w; k++)
                        {
                            // Pixels are stored as blue, green, red at byte offsets 0, 1 and 2.
                            // The check on the red byte keeps the last read inside the frame.
                            if (pos + k * 4 + 2 < histogramLength)
                            {
                                red = ((byte*)data.ToPointer())[pos + k*4 + 2];
                                green = ((byte*)data.ToPointer())[pos + k*4 + 1];
                                blue = ((byte*)data.ToPointer())[pos + k*4 ];
                                if (histogramType == 0)
                                {
                                    buffer = (red + green + blue) / 3;
                                    _histogramBuffer[buffer] = _histogramBuffer[buffer] + 1;
                                }
                                else if (histogramType == 1)
                                {
                                    buffer = red;
                                    _histogramBuffer[buffer] = _histogramBuffer[buffer] + 1;
                                }
                                else if (histogramType == 2)
                                {
                                    buffer = green;
                                    _histogramBuffer[buffer] = _histogramBuffer[buffer] + 1;
                                }
                                else if (histogramType == 3)
                                {
                                    buffer = blue;
                                    _histogramBuffer[buffer] = _histogramBuffer[buffer] + 1;
                                }
                            }
                        }
                        pos = pos + imageWidth * 4;
                    }
                }
                // All four colour choices and the gray path produce 256 bins, so the size passed
                // is fixed.
                drawHistogram(_histogramBuffer, 256, mode);
                return;
            }
            else
            {
                // Invoke is synchronous, so the pointer and dimensions are used on the UI thread
                // before the caller continues.
                Dispatcher.Invoke(DispatcherPriority.Normal, new setHistogramDataDelegate(setHistogramData), data, imageWidth, imageHeight, stride, mode);
                return;
            }
        }


        /// <summary>
        /// Hands the bins to the Histogram control, which must be the first child of the content
        /// pane. The call is marshalled to the UI thread if needed.
        /// </summary>
        public void drawHistogram(Int32[] buffer, int bufferSize, HistogramControl.Histogram.Mode mode)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).setHistogramData(buffer, bufferSize, mode);
                return;
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new drawHistogramDelegate(drawHistogram), buffer, bufferSize, mode);
                return;
            }
        }

        /// <summary>
        /// Samples the pixels along the control line of a raw frame into _lineHistogramBuffer and
        /// passes them to the Histogram control. Nothing is drawn when no control line exists,
        /// signalled by -1.
        /// </summary>
        public unsafe void setLineData(IntPtr data, int imageWidth, int imageHeight, int stride, HistogramControl.Histogram.Mode mode)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                List<int> pixels = null;
                if (_histogramCtrlLine != -1)
                {
                    double x1 = 0;
                    double y1 = 0;
                    double x2 = 0;
                    double y2 = 0;
                    _displayPanel.getLineRaw((uint)_histogramCtrlLine, ref x1, ref y1, ref x2, ref y2);
                    double swap;
                    // The endpoints are swapped as pairs so the line always runs left to right,
                    // which keeps the sample order stable whichever end was dragged.
                    if (x1 > x2)
                    {
                        swap = x2;
                        double swap2 = y2;
                        x2 = x1;
                        y2 = y1;
                        x1 = swap;
                        y1 = swap2;
                    }
                    // FindPixelsOnLine returns a flat list of x, y pairs, so the loops step by
                    // two, reading x from i and y from i + 1.
                    pixels = FindPixelsOnLine((int)x1, (int)y1, (int)x2, (int)y2);
                    int size = pixels.Count;
                    int colorChannel = 0;
                    if (mode == HistogramControl.Histogram.Mode.GRAY)
                    {
                        // Gray frames use one byte per pixel at y times stride plus x, and one
                        // output byte is written per line point.
                        for (int i = 0; i < size; i = i + 2)
                        {
                            int posPixel = pixels[i + 1] * stride + pixels[i];
                            _lineHistogramBuffer[colorChannel] = ((byte*)data.ToPointer())[posPixel];
                            colorChannel++;
                        }
                    }
                    else if (mode == HistogramControl.Histogram.Mode.COLOR)
                    {
                        // The line types differ from the area histogram: 0 writes an R, G, B
                        // triple per point, 1 to 3 a single channel, and 4 the channel average.
                        int histogramType = ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).getCurrentSelectedLineColorType();
                        for (int i = 0; i < size; i = i + 2)
                        {
                            if (histogramType == 0)
                            {
                                int posPixel = ((pixels[i + 1] * imageWidth + pixels[i]) * 4);
                                _lineHistogramBuffer[colorChannel] = ((byte*)data.ToPointer())[posPixel + 2];
                                _lineHistogramBuffer[colorChannel + 1] = ((byte*)data.ToPointer())[posPixel + 1];
                                _lineHistogramBuffer[colorChannel + 2] = ((byte*)data.ToPointer())[posPixel];
                                // In RGB mode colorChannel advances by 3 per point, so 100 line
                                // points fill 300 bytes. This is why the buffer is allocated three
                                // times larger for colour images.
                                colorChannel = colorChannel + 3;
                            }
                            else if (histogramType == 1) // red
                            {
                                int posPixel = (pixels[i + 1] * imageWidth + pixels[i]) * 4;
                                _lineHistogramBuffer[colorChannel] = ((byte*)data.ToPointer())[posPixel + 2];
                                ++colorChannel;
                            }
                            else if (histogramType == 2) // green
                            {
                                int posPixel = (pixels[i + 1] * imageWidth + pixels[i]) * 4;
                                _lineHistogramBuffer[colorChannel] = ((byte*)data.ToPointer())[posPixel + 1];
                                ++colorChannel;
                            }
                            else if (histogramType == 3) // blue
                            {
                                int posPixel = (pixels[i + 1] * imageWidth + pixels[i]) * 4;
                                _lineHistogramBuffer[colorChannel] = ((byte*)data.ToPointer())[posPixel + 0];
                                ++colorChannel;
                            }
                            else if (histogramType == 4) // gray 
                            {
                                // The average uses integer division. For example, R 200, G 100 and
                                // B 51 give 351 / 3 = 117.
                                int posPixel = (pixels[i + 1] * imageWidth + pixels[i]) * 4;
                                _lineHistogramBuffer[colorChannel] = (byte)(((int)((byte*)data.ToPointer())[posPixel + 2] + (int)((byte*)data.ToPointer())[posPixel + 1] + (int)((byte*)data.ToPointer())[posPixel]) / 3);
                                ++colorChannel;
                            }
                        }
                    }
                    // colorChannel now holds the number of bytes written, which is passed as the
                    // size of the valid data in the buffer.
                    drawLine(_lineHistogramBuffer, colorChannel, mode);
                    return;
                }
            }
            else
            {
                // Marshalled synchronously like setHistogramData, so the raw frame is read before
                // the caller continues.
                Dispatcher.Invoke(DispatcherPriority.Normal, new setLineDataDelegate(setLineData), data, imageWidth, imageHeight, stride, mode);
                return;
            }
        }

        /// <summary>
        /// Passes the line samples to the Histogram control at Children[0], marshalling to the UI
        /// thread if needed.
        /// </summary>
        public void drawLine(byte[] buffer, int bufferSize, HistogramControl.Histogram.Mode mode)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).setLineData(buffer, bufferSize, mode);
                return;
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new drawLineDelegate(drawLine), buffer, bufferSize, mode);
                return;
            }
        }

        /// <summary>
        /// The button toggles the window. If a window is open, it is closed and its Closing handler
        /// does the cleanup; otherwise a new window is built and opened in line mode.
        /// </summary>
        private void histogramBtn_Click(object sender, RoutedEventArgs e)
        {
            histogramBtn.IsEnabled = false; // to prevent a second opening o the histogram window due to the plugin reaction time
            if (_histogramWnd != null)
            {
                _histogramWnd.Close();
                histogramBtn.IsEnabled = true;
                return;
            }
            // The Histogram control must be added as the first child before anything uses it,
            // because every other method reaches it through Children[0].
            _histogramWnd = new Display.HistogramWnd();
            _histogramWnd.Closing += new System.ComponentModel.CancelEventHandler(histogramWnd_Closing);

            _histogramWnd.contentPane.Children.Add(new HistogramControl.Histogram());
            _histogramWnd.histogramModeChanged += new EventHandler<Display.HistogramModeArgs>(CameraDisplay_histogramModeChanged);
            ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).resetHistogram += new EventHandler<EventArgs>(CameraDisplay_resetHistogram);
            ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).lineTypeChanged += new EventHandler<LineChangedArgs>(CameraDisplay_lineTypeChanged);
            ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).histogramTypeChanged += new  EventHandler<HistogramChangedArgs>(CameraDisplay_histogramTypeChanged);
            // The last saved position and size, which the Closing handler stores, are restored so
            // the window reopens where it was.
            _histogramWnd.Left = _lastHistogramPos.x;
            _histogramWnd.Top = _lastHistogramPos.y;
            _histogramWnd.Width = _lastHistogramPos.width;
            _histogramWnd.Height = _lastHistogramPos.height;
            FitToWindow(true, false);

            // A new control line is drawn across the middle row of the source image. For example,
            // for a 640 by 480 image it runs from (0, 240) to (639, 240) in green.
            _histogramCtrlLine = (int)_displayPanel.addLine();
            _displayPanel.setLineVisible((uint)_histogramCtrlLine, true);
            double histogramX1 = 0;
            double histogramY1 = _imgHeightSource / 2;
            double histogramX2 = _imgWidthSource - 1;
            double histogramY2 = _imgHeightSource / 2;
            _displayPanel.setLine((uint)_histogramCtrlLine, histogramX1, histogramY1, histogramX2, histogramY2, Brushes.Green);
            // The buffer is sized from the list that the full image diagonal yields, plus a margin
            // of 100. Colour images get three bytes per entry for the RGB line type.
            List<int> pixels = FindPixelsOnLine(0, 0, _imgWidthSource, _imgHeightSource);
            int maxPixelsInLine = pixels.Count + 100;
            if (_currentBMPResultType.format == ImageFormats.ImageType.GRAY8)
            {
                _lineHistogramBuffer = new byte[maxPixelsInLine];
            }
            else
            {
                _lineHistogramBuffer = new byte[maxPixelsInLine * 3];
            }
            // In playback the stored frame is rendered again, so the new line histogram is filled
            // without waiting for a new frame.
            _currentUsedHistogram = HistogramMode.LINE;
            showHistogramWindow(HistogramControl.Histogram.Type.LINE);
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
            {
            // image size could have changed
                setPicture(_currentSourcePointer, 0);
            }
            histogramBtn.IsEnabled = true;
        }

        /// <summary>
        /// Runs for every close, whether from the button, DisableHistogram or the window itself,
        /// and returns the display to its non-histogram state.
        /// </summary>
        private void histogramWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _currentUsedHistogram = HistogramMode.NONE;
            // The position is saved before the handlers are detached, so the next
            // histogramBtn_Click reopens the window in the same place.
            _lastHistogramPos = new HistogramPosition((int)_histogramWnd.Left, (int)_histogramWnd.Top, (int)_histogramWnd.ActualWidth, (int)_histogramWnd.ActualHeight);
            // Removing with new delegate instances works because delegates compare equal when they
            // have the same target and method.
            _histogramWnd.Closing -= new CancelEventHandler(histogramWnd_Closing);
            _histogramWnd.histogramModeChanged -= new EventHandler<Display.HistogramModeArgs>(CameraDisplay_histogramModeChanged);
            ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).resetHistogram -= new EventHandler<EventArgs>(CameraDisplay_resetHistogram);
            ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).lineTypeChanged -= new EventHandler<LineChangedArgs>(CameraDisplay_lineTypeChanged);
            ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).histogramTypeChanged -= new EventHandler<HistogramChangedArgs>(CameraDisplay_histogramTypeChanged);
            // The children are cleared only after the handlers on Children[0] have been removed.
            _histogramWnd.contentPane.Children.Clear();
            // stopHistogramMode removes the control line and drops both buffers. The window
            // reference is then cleared, so histogramBtn_Click opens a new window next time.
            stopHistogramMode();
            _histogramWnd = null;
            // Rotation is re-enabled only outside raw mode, while image reset is re-enabled in
            // both modes.
            if (!_rawActive)
            {   // image rotation must be available in normal mode
                enableImageRotation(true);
            }
            enableImageReset(true);
            
        }

        /// <summary>
        /// Undoes the histogram overlays on the display: the control line is removed if one was
        /// added, both buffers are dropped and the histogram ROI is hidden.
        /// </summary>
        private void stopHistogramMode()
        {
            _currentUsedHistogram = HistogramMode.NONE;
            if (_histogramCtrlLine != -1)
            {
                _displayPanel.removeLine((uint)_histogramCtrlLine);
            }
            _lineHistogramBuffer = null;
            _histogramBuffer = null;
            SetRoiVisible(false, USED_ROI.HISTOGRAMM);
        }

        /// <summary>
        /// Switches the Histogram control to the requested type, shows the window and records which
        /// histogram mode is in use, so the frame handling can choose between line and area data.
        /// </summary>
        private void showHistogramWindow(HistogramControl.Histogram.Type type)
        {
            ((HistogramControl.Histogram)_histogramWnd.contentPane.Children[0]).setMode(type);
            _histogramWnd.Show();
            if (type == HistogramControl.Histogram.Type.LINE)
            {
                _currentUsedHistogram = HistogramMode.LINE;
            }
            else 
            {
                _currentUsedHistogram = HistogramMode.HISTOGRAM;
            }
        }

        #endregion Histogram
    }
}
