/*
 * Handles the interactive side of the camera display: histogram and line-profile modes, fitting,
 * zooming and dragging the image panel, ROI and line mouse-up events, rotation, raw and gamma
 * buttons, and the info-line text shown under the image. Layout methods follow one pattern: they
 * size or move _displayPanel, call UpdateLayout, refresh the panel's ROI and line overlays, and
 * then, when _infoLineTextEnabled is set, pin _infoPanel to the panel's bottom edge and rebuild
 * the text for the new width. The info text is rendered by createInfoText into rtb and into the
 * unmanaged _currentInfoPointer buffer. displayInfoText shows rtb on screen, and insertImageText
 * copies the buffer into an image buffer below its last row. Public members that may be called
 * from other threads check the dispatcher thread and re-invoke themselves through
 * Dispatcher.Invoke, and many handlers end by calling setPicture on the held frame in playback so
 * the change shows without a new frame.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Display;
using PluginInterface;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Globalization;
using System.Windows.Threading;

namespace DisplayWindow
{
    /// <summary>
    /// Interaction logic for CameraDisplay.xaml
    /// </summary>
    public partial class CameraDisplay : UserControl
    {
        #region HistogramFunctions

        /// <summary>
        /// Switches between the area histogram and the line profile. Each branch returns early if
        /// that mode is already active; otherwise it first calls stopHistogramMode so the ROI or
        /// line of the previous mode is removed before the new overlay is created.
        /// </summary>
        private void CameraDisplay_histogramModeChanged(object sender, HistogramModeArgs e)
        {
            if (e.selection == HistogramModeArgs.ModeSelection.Histogram)
            {
                if (_currentUsedHistogram == HistogramMode.HISTOGRAM)
                    return;

                //stop linedrawing 
                stopHistogramMode();

                // The view is refitted to the window before the full-image ROI is placed, so the
                // whole image, and with it the whole ROI, is visible.
                FitToWindow(true, false);
                // The histogram ROI starts out covering the entire source image, from (0,0) with
                // the full source width and height.
                setRoi(0, 0, _imgWidthSource, _imgHeightSource, USED_ROI.HISTOGRAMM);
                SetRoiVisible(true, USED_ROI.HISTOGRAMM);

                // One counter for each of the 256 possible 8-bit values.
                _histogramBuffer = new int[256];
                for (int i = 0; i < 256; i++)
                    _histogramBuffer[i] = 0;

                showHistogramWindow(HistogramControl.Histogram.Type.HISTOGRAM);
            }

            else
            {
                if (_currentUsedHistogram == HistogramMode.LINE)
                    return;

                //stop histogram
                stopHistogramMode();

                FitToWindow(true, false);

                // The profile line starts horizontal across the middle row, from x = 0 to the last
                // column. For a 640x480 source it runs from (0,240) to (639,240).
                _histogramCtrlLine = (int)_displayPanel.addLine();
                _displayPanel.setLineVisible((uint)_histogramCtrlLine, true);
                _displayPanel.setLine((uint)_histogramCtrlLine, 0, (double)(_imgHeightSource / 2), (double)_imgWidthSource - 1, (double)(_imgHeightSource / 2), Brushes.Green);
                // The buffer is sized from the pixel list of the full diagonal, and
                // FindPixelsOnLine returns two ints per pixel. For 640x480 it yields 641 pairs, or
                // 1282 entries, giving 1382 bytes for GRAY8 and three times that, 4146, for other
                // formats.
                List<int> points = FindPixelsOnLine(0, 0, _imgWidthSource, _imgHeightSource);
                int historgramBufferSize = points.Count + 100;
                if (_currentBMPResultType.format == ImageFormats.ImageType.GRAY8)
                    _lineHistogramBuffer = new byte[historgramBufferSize];
                else
                    _lineHistogramBuffer = new byte[historgramBufferSize * 3];

                showHistogramWindow(HistogramControl.Histogram.Type.LINE);
            }
            // refresh picture
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                setPicture(_currentSourcePointer, 0);
        }

        /// <summary>
        /// A change of histogram type or line type only needs the held playback frame redrawn; in
        /// other modes nothing is redrawn here.
        /// </summary>
        private void CameraDisplay_histogramTypeChanged(object sender, HistogramChangedArgs e)
        {
            // refresh picture
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                setPicture(_currentSourcePointer, 0);
        }

        private void CameraDisplay_lineTypeChanged(object sender, LineChangedArgs e)
        {
            // refresh picture
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                setPicture(_currentSourcePointer, 0);

        }

        /// <summary>
        /// Reset histogram
        /// </summary>
        private void CameraDisplay_resetHistogram(object sender, EventArgs e)
        {
            // Does nothing while no histogram window is open. Otherwise it puts the active overlay
            // back at its start position, either the ROI over the whole image or the line on the
            // middle row, and redraws the held playback frame.
            if (_histogramWnd != null)
            {
                if (_currentUsedHistogram == HistogramMode.HISTOGRAM)
                {
                    // Histogram
                    setRoi(0, 0, _imgWidthSource, _imgHeightSource, USED_ROI.HISTOGRAMM);
                }
                else
                {
                    //Diagramm
                    _displayPanel.setLine((uint)_histogramCtrlLine, 0, (double)(_imgHeightSource / 2), (double)_imgWidthSource - 1, (double)(_imgHeightSource / 2), Brushes.Green);
                }
                // refresh picture
                if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                    setPicture(_currentSourcePointer, 0);
            }
        }

        /// <summary>
        /// Traces the pixels between (x0,y0) and (x1,y1) with integer error stepping and returns
        /// them flattened as x,y,x,y,... For (0,0)-(4,2) it yields (0,0),(1,0),(2,1),(3,1),(4,2),
        /// which is ten ints. Identical endpoints give just that one pair.
        /// </summary>
        private List<int> FindPixelsOnLine(int x0, int y0, int x1, int y1)
        {
            List<int> points = new List<int>();

            int deltax = x1 - x0;
            int deltay = y1 - y0;
            // Lines steeper than 45 degrees, and exact diagonals, are walked along y by swapping
            // the axes, so the loop advances one unit per pixel along the axis with the larger
            // delta.
            bool swapxy = false;
            if (Math.Abs(deltay) >= Math.Abs(deltax))
                swapxy = true;

            int tmp;
            if (swapxy)
            {
                tmp = x0;
                x0 = y0;
                y0 = tmp;

                tmp = x1;
                x1 = y1;
                y1 = tmp;

                deltax = x1 - x0;
                deltay = y1 - y0;
            }

            // Both deltas are made non-negative and the direction is kept in the step values, so
            // the error terms below work for every direction.
            int xstep = 1;
            if (deltax < 0)
            {
                xstep = -1;
                deltax = -deltax;
            }

            int ystep = 1;
            if (deltay < 0)
            {
                ystep = -1;
                deltay = -deltay;
            }

            // besenham1 is added to the error when y stays and besenham2 when y moves one step;
            // besenhamErr starts at 2*dy - dx. For (0,0)-(4,2) these are 4, -4 and 0.
            int besenham1 = 2 * deltay;
            int besenham2 = besenham1 - 2 * deltax;
            int besenhamErr = besenham1 - deltax;

            int y = y0;
            // The loop stops before reaching x1, so the endpoint is appended separately after it.
            for (int x = x0; x != x1; x += xstep)
            {
                int myX;
                int myY;
                // Swapped coordinates are turned back before storing, so the caller gets x before
                // y in every pair.
                if (swapxy)
                {
                    myX = y;
                    myY = x;
                }
                else
                {
                    myX = x;
                    myY = y;
                }
                points.Add(myX);
                points.Add(myY);

                if (besenhamErr > 0)
                {
                    besenhamErr += besenham2;
                    y += ystep;
                }
                else
                {
                    besenhamErr += besenham1;
                }
            }

            // The swap is undone on the endpoint too before it is appended.
            if (swapxy)
            {
                tmp = y1;
                y1 = x1;
                x1 = tmp;
            }

            points.Add(x1);
            points.Add(y1);

            return points;
        }

        #endregion

        #region HelperFunctions

        /// <summary>
        /// Centres the image panel in imageCanvas; with the info line on, the panel and the text
        /// panel below it are centred as one block. For an 800x600 canvas, a 640x480 panel and 20
        /// px of text: left = 400 - 320 = 80 and top = 300 - 250 = 50.
        /// </summary>
        private void centerImage()
        {
            double newLeft = imageCanvas.ActualWidth/2 - _displayPanel.ActualWidth/2;

            double newTop = 0;
            if (_infoLineTextEnabled)
                newTop = (imageCanvas.ActualHeight/2 - (_displayPanel.ActualHeight + _infoPanel.ActualHeight)/2);
            else
                newTop = (imageCanvas.ActualHeight/2 - _displayPanel.ActualHeight/2);

            Canvas.SetLeft(_displayPanel, newLeft);
            Canvas.SetTop(_displayPanel, newTop);
            // Layout is updated before the overlays are refreshed so updateRoi and updateLine see
            // the new panel position.
            UpdateLayout();
            _displayPanel.updateRoi();
            _displayPanel.updateLine();

            if (_infoLineTextEnabled)
            {
                // The info panel is pinned under the panel's bottom edge and shares its left edge.
                Canvas.SetLeft(_infoPanel, Canvas.GetLeft(_displayPanel));
                Canvas.SetTop(_infoPanel, Canvas.GetTop(_displayPanel) + _displayPanel.ActualHeight);

                updateImageText();
            }
        }

        /// <summary>
        /// Scales _displayPanel to fit imageCanvas while keeping the aspect ratio, then centres it.
        /// An image larger than the canvas in a dimension is shrunk to fit. An image smaller in
        /// both is enlarged only when enlarge is true and is otherwise shown at 1:1. Returns 1 when
        /// the image size is zero and 0 otherwise, including when it stops early because the space
        /// would be negative.
        /// </summary>
        private int fitImage(bool enlarge)
        {
            double imgRatio = (double)_imgWidthDisplay / (double)_imgHeightDisplay;
            double availableWidth = imageCanvas.ActualWidth;
            double availableHeight = imageCanvas.ActualHeight;
            double targetWidth = 0;
            double targetHeight = 0;

            if (_imgWidthDisplay == 0 || _imgHeightDisplay == 0)
                return 1;

            // When the image is larger in both directions, it fits to width first and falls back
            // to height. For 2000x1000 in 800x600 the width fit gives 800x400, which fits, so it
            // is kept.
            if (_imgWidthDisplay >= availableWidth && _imgHeightDisplay >= availableHeight)
            {
                //both again available height and width
                targetWidth = availableWidth;
                targetHeight = availableWidth / imgRatio;
                if (targetHeight > availableHeight)
                {
                    targetHeight = availableHeight;
                    targetWidth = availableHeight * imgRatio;
                }

            }
            else if (_imgWidthDisplay >= availableWidth && _imgHeightDisplay < availableHeight)
            {
                // fit to width
                targetWidth = availableWidth;
                targetHeight = availableWidth / imgRatio;
            }
            else if (_imgWidthDisplay < availableWidth && _imgHeightDisplay >= availableHeight)
            {
                //fit to height
                targetHeight = availableHeight;
                targetWidth = availableHeight * imgRatio;
            }
            else
            {
                if (enlarge)
                {
                    // Enlarging a landscape image fits the width and falls back to the height if
                    // the result is too tall; a portrait or square image is fitted to the height
                    // only. A 320x240 image in an 800x600 canvas becomes 800x600.
                    if (_imgWidthDisplay > _imgHeightDisplay)
                    {
                        // fit to width
                        targetWidth = availableWidth;
                        targetHeight = availableWidth / imgRatio;
                        if (targetHeight > availableHeight)
                        {
                            targetHeight = availableHeight;
                            targetWidth = availableHeight * imgRatio;
                        }
                    }
                    else
                    {
                        //fit to height
                        targetHeight = availableHeight;
                        targetWidth = availableHeight * imgRatio;
                    }
                }
                else
                {
                    targetWidth = _imgWidthDisplay;
                    targetHeight = _imgHeightDisplay;
                }
            }

            // The text line's height depends on the width it wraps in, so it is measured at the
            // target width. If the panel and the text together exceed the canvas, the image height
            // is reduced to leave room and the width follows the ratio.
            if (_infoLineTextEnabled)
            {
                double textHeight = 0;
                textHeight = getImageTextHeight((int)targetWidth);
                if (textHeight + targetHeight > availableHeight)
                {
                    targetHeight = availableHeight - textHeight;
                    targetWidth = targetHeight * imgRatio;
                }

            }
            // A canvas shorter than the text band makes targetHeight negative, and such values
            // cannot be used as Width or Height, so the method returns without resizing.
            if (targetWidth < 0 || targetHeight < 0)
                return 0;

            _displayPanel.Width = targetWidth;
            _displayPanel.Height = targetHeight;
            _displayPanel.UpdateLayout();

            if (_infoLineTextEnabled)
            {
                updateImageText();
            }
            // The fit zoom factor is taken from the laid-out ActualWidth, which is why
            // UpdateLayout runs first; the slider is then set to match.
            _FitToWindowZoomFactor = _displayPanel.ActualWidth / _imgWidthDisplay;
            zoomSLD.Value = _FitToWindowZoomFactor;

            _displayPanel.updateRoi();
            _displayPanel.updateLine();
            UpdateLayout();
            centerImage();
            return 0;
        }

        /// <summary>
        /// Shows the image at 1:1, so the slider is set to Width divided by the image width, which
        /// is 1.
        /// </summary>
        public void showOriginalSize()
        {
            _displayPanel.Width = _imgWidthDisplay;
            _displayPanel.Height = _imgHeightDisplay;
            zoomSLD.Value = (double)(_displayPanel.Width) / (double)(_imgWidthDisplay);
            UpdateLayout();
            centerImage();
        }

        /// <summary>
        /// Subscribers are added to and removed from the applyROI handler, which panel_roiMouseUp
        /// raises with the released ROI.
        /// </summary>
        public event EventHandler<ROIPosition> displayROIMouseUp
        {
            add { applyROI += value; }
            remove { applyROI -= value; }
        }

        /// <summary>
        /// Reacts when a ROI drag ends. For the control ROI it only redraws the held frame while a
        /// histogram window is open, and otherwise reports the new ROI as ROI_CONTROL. The trigger
        /// ROI is reported in every case, as TRIGGER.
        /// </summary>
        private void panel_roiMouseUp(object sender, ROIMouseUp e)
        {
            if (e.id == _controlRoi)
            {
                if (_histogramWnd != null)
                {
                    // refresh
                    if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                        setPicture(_currentSourcePointer, 0);
                }
                else
                {
                    int x = e.roiXOff;
                    int y = e.roiYOff;
                    int w = e.roiWidth;
                    int h = e.roiHeight;

                    ROIPosition position = new ROIPosition(x, y, w, h, _displayID, USED_ROI.ROI_CONTROL);
                    applyROI(null, position);
                }
            }
            else if (e.id == _triggerRoi)
            {
                int x = e.roiXOff;
                int y = e.roiYOff;
                int w = e.roiWidth;
                int h = e.roiHeight;

                // In quad mode the reported values are halved with integer division: a ROI at
                // 200,100 sized 401x300 is reported at 100,50 sized 200x150.
                if (_quadModeEnabled)
                {
                    x = x / 2;
                    y = y / 2;
                    w = w / 2;
                    h = h / 2;
                }
                ROIPosition position = new ROIPosition(x, y, w, h, _displayID, USED_ROI.TRIGGER);
                applyROI(null, position);
            }

        }

        #endregion


        #region MouseFunctions

        /// <summary>
        /// Ends a drag started by ImageMouseDown by releasing the mouse capture and marking the
        /// event handled. A button release that did not follow a drag is left to other handlers.
        /// </summary>
        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isInDrag)
            {
                FrameworkElement elem = sender as FrameworkElement;
                elem.ReleaseMouseCapture();
                _isInDrag = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// While dragging, the panel moves by the mouse movement since the last event, and the
        /// current point then becomes the new anchor, so each move applies only its own step. Any
        /// drag leaves fit-to-window mode. The local named y carries the left offset and x carries
        /// the top offset.
        /// </summary>
        private void ImageMouseMove(object sender, MouseEventArgs e)
        {
            if (_isInDrag == true)
            {
                IsFitToWindow = false;
                _currentPoint = e.GetPosition(this);
                double y = Canvas.GetLeft(_displayPanel);
                y += _currentPoint.X - _anchorPoint.X;
                double x = Canvas.GetTop(_displayPanel);
                x += _currentPoint.Y - _anchorPoint.Y;
                Canvas.SetLeft(_displayPanel, y);
                Canvas.SetTop(_displayPanel, x);

                // Layout is updated so the info panel can be placed using the panel's current
                // ActualHeight.
                UpdateLayout();
                if (_infoLineTextEnabled)
                {
                    Canvas.SetLeft(_infoPanel, Canvas.GetLeft(_displayPanel));
                    Canvas.SetTop(_infoPanel, Canvas.GetTop(_displayPanel) + _displayPanel.ActualHeight);
                }
                _anchorPoint = _currentPoint;
            }
        }

        /// <summary>
        /// The left or right button starts a drag: the anchor is stored in this control's
        /// coordinates, the sender captures the mouse so moves outside it still arrive, and the
        /// event is marked handled. The middle button refits the image to the window.
        /// </summary>
        private void ImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right)
            {
                var uie = sender as FrameworkElement;
                _anchorPoint = e.GetPosition(this);
                uie.CaptureMouse();
                _isInDrag = true;
                e.Handled = true;
            }
            else if (e.ChangedButton == MouseButton.Middle)
            {
                FitToWindow(true, false);

            }
            //to be able to select an diaplay window with the left mouse button
            SelectionArgs select = new SelectionArgs(DisplayID, DisplayMode, IsExternalWindow);
            // Every button press, including the middle button, raises windowSelected so this
            // display can be chosen with a click.
            windowSelected(this, select);

        }

        /// <summary>
        /// The canvas and panel handlers all forward to the same three image mouse methods, so a
        /// drag behaves the same wherever it starts.
        /// </summary>
        private void imageCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageMouseDown(sender, e);
        }

        private void imageCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ImageMouseUp(sender, e);
        }

        private void imageCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            ImageMouseMove(sender, e);

        }

        private void panel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ImageMouseDown(sender, e);


        }

        private void panel_MouseMove(object sender, MouseEventArgs e)
        {
            ImageMouseMove(sender, e);

        }

        private void panel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ImageMouseUp(sender, e);

        }

        private void zoomLB2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    double val = Convert.ToDouble(zoomLB2.Text);
                    if ((val < 0.1) || (val > 10))
                        throw new ArgumentException();
                    zoomSLD.Value = val;

                }
                catch (Exception)
                {
                    FitToWindow(true, false);
                    zoomLB2.Text = string.Format("{0:F2}", zoomSLD.Value);
                }
            }
        }

        /// <summary>
        /// With _mouseWheelOverImageWithStrg set, the wheel zooms only while Ctrl is held;
        /// otherwise it zooms on every turn. Each event changes the factor by one 0.1 step and
        /// leaves fit-to-window mode, and a zero delta does nothing.
        /// </summary>
        private void imageCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_mouseWheelOverImageWithStrg)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
                {
                    IsFitToWindow = false;
                    if (e.Delta > 0)
                        zoomIn();
                    else if(e.Delta <0)
                        zoomOut();
                }    
            }
            else
            {
                IsFitToWindow = false;
                if (e.Delta > 0)
                    zoomIn();
                else if(e.Delta < 0)
                    zoomOut();
            }
            
        }

        /// <summary>
        /// Raises the zoom by 0.1, capped at 10, while keeping the point at the canvas centre fixed
        /// by scaling the panel's offset from that centre by new/old. With centre x 400, left -100
        /// and zoom going from 1.0 to 1.1, the offset -500 becomes -550, giving left -150.
        /// </summary>
        private void zoomIn()
        {
            double oldZoomFactor = getZoomFactor();
            double newZoomFactor = oldZoomFactor + 0.1;
            if (newZoomFactor >= 10)
                newZoomFactor = 10;
            double oldCenterX = imageCanvas.ActualWidth / 2;
            double oldCenterY = imageCanvas.ActualHeight / 2;

            double newWidth = _imgWidthDisplay * newZoomFactor;
            double newHeight = _imgHeightDisplay * newZoomFactor;
            _displayPanel.Width = newWidth;
            _displayPanel.Height = newHeight;
            // Offsets are measured from the canvas centre before they are scaled.
            double newLeft = Canvas.GetLeft(_displayPanel) - oldCenterX;
            double newTop = Canvas.GetTop(_displayPanel) - oldCenterY;
            newLeft = newLeft * newZoomFactor / oldZoomFactor;
            newTop = newTop * newZoomFactor / oldZoomFactor;
            Canvas.SetLeft(_displayPanel, oldCenterX + newLeft);
            Canvas.SetTop(_displayPanel, oldCenterY + newTop);

            // Keeps the slider in step with the new factor.
            zoomSLD.Value = newZoomFactor;
            _displayPanel.updateRoi();
            _displayPanel.updateLine();
            UpdateLayout();

            if (_infoLineTextEnabled)
            {
                Canvas.SetLeft(_infoPanel, Canvas.GetLeft(_displayPanel));
                Canvas.SetTop(_infoPanel, Canvas.GetTop(_displayPanel) + _displayPanel.ActualHeight);

                updateImageText();
            }
        }

        /// <summary>
        /// Follows the same steps as zoomIn, lowering the zoom by 0.1 with a floor of 0.1.
        /// </summary>
        private void zoomOut()
        {
            double oldZoomFactor = getZoomFactor();
            double newZoomFactor = oldZoomFactor - 0.1;
            if (newZoomFactor < 0.1)
                newZoomFactor = 0.1;

            double oldCenterX = imageCanvas.ActualWidth / 2;
            double oldCenterY = imageCanvas.ActualHeight / 2;

            double newWidth = _imgWidthDisplay * newZoomFactor;
            double newHeight = _imgHeightDisplay * newZoomFactor;
            _displayPanel.Width = newWidth;
            _displayPanel.Height = newHeight;
            double newLeft = Canvas.GetLeft(_displayPanel) - oldCenterX;
            double newTop = Canvas.GetTop(_displayPanel) - oldCenterY;
            newLeft = newLeft * newZoomFactor / oldZoomFactor;
            newTop = newTop * newZoomFactor / oldZoomFactor;
            Canvas.SetLeft(_displayPanel, oldCenterX + newLeft);
            Canvas.SetTop(_displayPanel, oldCenterY + newTop);

            zoomSLD.Value = newZoomFactor;
            _displayPanel.updateRoi();
            _displayPanel.updateLine();
            UpdateLayout();

            if (_infoLineTextEnabled)
            {
                Canvas.SetLeft(_infoPanel, Canvas.GetLeft(_displayPanel));
                Canvas.SetTop(_infoPanel, Canvas.GetTop(_displayPanel) + _displayPanel.ActualHeight);

                updateImageText();
            }
        }

        /// <summary>
        /// The current zoom is the laid-out panel width over the display image width. This is
        /// double division, so a zero image width gives infinity or NaN rather than an exception.
        /// </summary>
        private double getZoomFactor()
        {
            try
            {
                double zoomFactor = _displayPanel.ActualWidth / _imgWidthDisplay;
                return zoomFactor;
            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// Sets an absolute zoom with the same centre-preserving move as zoomIn but leaves zoomSLD
        /// unchanged. It does nothing when the factor is unchanged or when the current factor is
        /// NaN, which happens when the panel and image widths are both zero. Any exception is
        /// swallowed.
        /// </summary>
        private void setZoomFactor(double value)
        {
            try
            {
                double oldZoomFactor = getZoomFactor();
                double newZoomFactor = value;
                if (oldZoomFactor == newZoomFactor || double.IsNaN(oldZoomFactor))
                    return;
                double oldCenterX = imageCanvas.ActualWidth / 2;
                double oldCenterY = imageCanvas.ActualHeight / 2;

                double newWidth = _imgWidthDisplay * value;
                double newHeight = _imgHeightDisplay * value;
                _displayPanel.Width = newWidth;
                _displayPanel.Height = newHeight;
                double newLeft = Canvas.GetLeft(_displayPanel) - oldCenterX;
                double newTop = Canvas.GetTop(_displayPanel) - oldCenterY;
                newLeft = newLeft * newZoomFactor / oldZoomFactor;
                newTop = newTop * newZoomFactor / oldZoomFactor;
                Canvas.SetLeft(_displayPanel, oldCenterX + newLeft);
                Canvas.SetTop(_displayPanel, oldCenterY + newTop);
                _displayPanel.updateRoi();
                _displayPanel.updateLine();
                UpdateLayout();

                if (_infoLineTextEnabled)
                {
                    Canvas.SetLeft(_infoPanel, Canvas.GetLeft(_displayPanel));
                    Canvas.SetTop(_infoPanel, Canvas.GetTop(_displayPanel) + _displayPanel.ActualHeight);

                    updateImageText();
                }
            }
            catch (Exception) { }

        }
        #endregion

        #region Rotation
        /// <summary>
        /// Rotates the image by _currentDisplayRotation and refits it. A call from another thread
        /// is re-run on the UI thread through Dispatcher.Invoke, which blocks the caller until it
        /// is done.
        /// </summary>
        public void turnImage()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)    //handle cross threading error
            {
                _displayPanel.turnImage(_currentDisplayRotation);
                FitToWindow(true, false);
                UpdateLayout();
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new turnImageDelegate(turnImage));
            }

        }
        #endregion

        #region ImageTextFunctions
        /// <summary>
        /// Renders text in 13 pt Verdana, black on white and wrapped to imageWidth, into rtb, and
        /// copies the Pbgra32 pixels into _currentInfoPointer when that pointer is set. Returns the
        /// text band height. When imageWidth ends up 0, it returns the height without rendering and
        /// leaves rtb as it was.
        /// </summary>
        public int createInfoText(string text, int imageWidth)
        {

            if (this.Dispatcher.Thread == Thread.CurrentThread)    //handle cross threading error
            {

                FormattedText formattedText = new FormattedText(text,
               CultureInfo.GetCultureInfo("de"),
                System.Windows.FlowDirection.LeftToRight,
                new Typeface("Verdana"),
                13,
               System.Windows.Media.Brushes.Black);

                formattedText.MaxTextWidth = imageWidth;
                formattedText.SetFontSize(13);
                formattedText.SetFontWeight(FontWeights.Normal);
                formattedText.SetFontStyle(FontStyles.Normal);

                // The height gets 2 px of padding at top and bottom and is rounded up to an even
                // number: a measured 15.6 gives (int)19.6 = 19, then 20.
                int textHeight = (int)(formattedText.Height + 4);
                if ((textHeight % 2) != 0)
                    textHeight++;

                // This is the row stride in bytes, rounded up to 32 bits. With 32 bits per pixel
                // it is simply width * 4, so 640 pixels give 2560.
                int stride = (imageWidth * PixelFormats.Pbgra32.BitsPerPixel + 31 & ~31) >> 3;
                // If the bitmap would not fit in the _maxInfoLineSize bytes of the info buffer,
                // the width is cut to what fits at 4 bytes per pixel. With 100000 bytes and a 20
                // px band that is 1250 pixels.
                if (stride * textHeight > _maxInfoLineSize)
                {
                    imageWidth = _maxInfoLineSize / textHeight / 4;
                    stride = (imageWidth * PixelFormats.Pbgra32.BitsPerPixel + 31 & ~31) >> 3;
                }
                if (imageWidth == 0)
                    return textHeight;
                rtb = new RenderTargetBitmap(
                    imageWidth, // width 
                     textHeight, // height 
                     96, // dpi x 
                     96, // dpi y 
                     PixelFormats.Pbgra32 // pixelformat 
                     );

                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                // A white background is drawn first so the text band is opaque; the text is offset
                // by 2 px to match the padding in textHeight.
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, imageWidth, textHeight));
                drawingContext.DrawText(formattedText, new Point(2, 2));
                drawingContext.Close();
                rtb.Render(drawingVisual);
                if (_currentInfoPointer != IntPtr.Zero)
                {
                    // An empty Int32Rect copies the whole bitmap. The buffer size passed is
                    // _maxInfoLineSize, the limit enforced above.
                    rtb.CopyPixels(new Int32Rect(), _currentInfoPointer, _maxInfoLineSize, stride);
                }
                return textHeight;
            }
            else
            {
                return (int)Dispatcher.Invoke(DispatcherPriority.Normal, new createInfoTextDelegate(createInfoText), text, imageWidth);
            }
        }

        /// <summary>
        /// Shows rtb in _infoPanel, so createInfoText must have rendered it first. A first call or
        /// a size change creates a new WriteableBitmap. At the same size, the pixels are copied
        /// into the existing back buffer between Lock and Unlock, and the whole area is marked
        /// dirty so it is redrawn.
        /// </summary>
        public void displayInfoText()
        {
            if (_infoLineBitmap == null)
            {

                _infoLineBitmap = new WriteableBitmap(rtb);
                _infoPanel.Source = _infoLineBitmap;
            }
            else if (_infoLineBitmap.Width != rtb.Width || _infoLineBitmap.Height != rtb.Height)
            {
                _infoLineBitmap = null;
                _infoLineBitmap = new WriteableBitmap(rtb);
                _infoPanel.Source = _infoLineBitmap;
            }
            else
            {
                _infoLineBitmap.Lock();
                rtb.CopyPixels(new Int32Rect(), _infoLineBitmap.BackBuffer, (int)_infoLineBitmap.Width * 4 * (int)_infoLineBitmap.Height, (int)_infoLineBitmap.Width * 4);
                _infoLineBitmap.AddDirtyRect(new Int32Rect(0, 0, (int)_infoLineBitmap.Width, (int)_infoLineBitmap.Height));
                _infoLineBitmap.Unlock();
            }
        }
        /// <summary>
        /// Copies the rendered info text from _currentInfoPointer into the image at address,
        /// starting right after the last image row at offset height * stride, so that buffer needs
        /// room for _currentInfoTextHeight extra rows. The info buffer is read as 4 bytes per pixel
        /// for _imgWidthDisplay pixels per row, so it must hold text rendered at that width.
        /// Returns the text height.
        /// </summary>
        public unsafe int insertImageText(long address)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)    //handle cross threading error
            {
                IntPtr _imageSourcePointer = new IntPtr(address);
                // For 8-bit images only the first byte of each Pbgra32 pixel, the blue channel, is
                // written. After each row the target skips the stride padding (stride minus width)
                // to reach the start of the next row.
                if (_imgBppDisplay == 8)
                {


                    //read out 
                    int textHeight = _currentInfoTextHeight;
                    int strideDif = _imgHeightDisplay * _imgStrideDisplay;
                    int w = strideDif;
                    int strideSubstraction = _imgStrideDisplay - _imgWidthDisplay;
                    int mediaPixelCounter = 0;
                    for (int j = 0; j < textHeight; j++)
                    {
                        for (int i = 0; i < _imgWidthDisplay; i++)
                        {
                            ((byte*)_imageSourcePointer.ToPointer())[w] = ((byte*)_currentInfoPointer.ToPointer())[mediaPixelCounter]; ;
                            mediaPixelCounter += 4;
                            w += 1;
                        }
                        w += strideSubstraction;
                    }
                    return textHeight;   // gibt die höhe des Textes zurück für die Selektion der matrix im LVTask(2 mal hintereinander kopieren)
                }
                else
                {
                    //read out 
                    int textHeight = _currentInfoTextHeight;
                    // For other depths all four bytes of each pixel are copied, and target rows
                    // are taken as exactly width * 4 bytes with no padding skipped.
                    int strideDif = _imgHeightDisplay * _imgStrideDisplay;
                    int w = strideDif;

                    int PixelCounter = 0;
                    for (int j = 0; j < textHeight; j++)
                    {
                        for (int i = 0; i < _imgWidthDisplay; i++)
                        {
                            ((byte*)_imageSourcePointer.ToPointer())[w] = ((byte*)_currentInfoPointer.ToPointer())[PixelCounter]; ;
                            ((byte*)_imageSourcePointer.ToPointer())[w + 1] = ((byte*)_currentInfoPointer.ToPointer())[PixelCounter + 1]; ;
                            ((byte*)_imageSourcePointer.ToPointer())[w + 2] = ((byte*)_currentInfoPointer.ToPointer())[PixelCounter + 2]; ;
                            ((byte*)_imageSourcePointer.ToPointer())[w + 3] = ((byte*)_currentInfoPointer.ToPointer())[PixelCounter + 3]; ;
                            PixelCounter += 4;
                            w += 4;
                        }
                    }
                    return textHeight;   // gibt die höhe des Textes zurück für die Selektion der matrix im LVTask(2 mal hintereinander kopieren)
                }
            }
            else
            {
                // The address is boxed as an object so that Dispatcher.Invoke passes it as the
                // single argument.
                return (int)Dispatcher.Invoke(DispatcherPriority.Normal, new insertImageTextDelegate(insertImageText), (object)address);
            }



        }

        /// <summary>
        /// Measures the current info line at the given width. Because it calls createInfoText, this
        /// also re-renders rtb and the info buffer.
        /// </summary>
        public int getImageTextHeight(int availableWidth)
        {
            int textHeight = createInfoText(_currentDisplayedInfoLineText, availableWidth);
            return textHeight;
        }

        /// <summary>
        /// Rebuilds the info line for the panel's current width: it renders the text, shows the
        /// bitmap, and then sizes _infoPanel to the returned height.
        /// </summary>
        public void updateImageText()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)    //handle cross threading error
            {
                int infoHeight = createInfoText(_currentDisplayedInfoLineText, (int)_displayPanel.ActualWidth);
                displayInfoText();
                _infoPanel.Height = infoHeight;
                _infoPanel.UpdateLayout();
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateImageTextDelegate(updateImageText));
            }
        }

        #endregion

        #region RawFunctions

        /// <summary>
        /// Read-only view of _rawActive.
        /// </summary>
        public bool IsRawModeActive
        {
            get
            { return _rawActive; }
        }

        /// <summary>
        /// When raw mode becomes available, only the enable button is shown; when it is not
        /// available, both buttons are hidden. _rawModeAvailable keeps the state.
        /// </summary>
        private void rawModeAvailable(bool value)
        {
            if (value)
            {
                EnableRawBtn.Visibility = System.Windows.Visibility.Visible;
                DisableRawBtn.Visibility = System.Windows.Visibility.Collapsed;
                _rawModeAvailable = true;
            }
            else
            {
                EnableRawBtn.Visibility = System.Windows.Visibility.Collapsed;
                DisableRawBtn.Visibility = System.Windows.Visibility.Collapsed;
                _rawModeAvailable = false;
            }
        }

        /// <summary>
        /// Shows or collapses the bayer button.
        /// </summary>
        private void bayerModeAvailable(bool value)
        {
            if (value)
            {
                bayerBtn.Visibility = Visibility.Visible;
            }
            else
            {
                bayerBtn.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switches raw mode and redraws the held playback frame so the change shows without a new
        /// frame.
        /// </summary>
        private void EnableRawBtn_Click(object sender, RoutedEventArgs e)
        {
            setRawModeActive(true);
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                setPicture(_currentSourcePointer, 0);
        }

        private void DisableRawBtn_Click(object sender, RoutedEventArgs e)
        {
            setRawModeActive(false);
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                setPicture(_currentSourcePointer, 0);
        }

        #endregion

        #region UserTextFunctions

        /// <summary>
        /// Applies the comment box text. Non-blank text is kept as the recent comment and enables
        /// the button that recalls it. The view is refitted because the info line's height can
        /// change with the text.
        /// </summary>
        private void applyCommentBtn_Click(object sender, RoutedEventArgs e)
        {
            updateUserDefinedText();

            if (!string.IsNullOrWhiteSpace(_userDefinedInfoText))
            {
                _recentInfoLineText = _userDefinedInfoText;
                btn_InfoLine_RecentComment.IsEnabled = true;
            }
            FitToWindow(true, false);
        }

        /// <summary>
        /// Pressing Return in the comment box acts like the apply button.
        /// </summary>
        private void commentTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                applyCommentBtn_Click(sender,e);
            }
        }
        /// <summary>
        /// Copies the box text into UserDefinedInfoText and redraws the held playback frame.
        /// </summary>
        private void updateUserDefinedText()
        {
            UserDefinedInfoText = commentTB.Text;
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                setPicture(_currentSourcePointer, 0);           
        }

        /// <summary>
        /// Clears both the box and the stored text, then redraws; the recent comment is kept.
        /// </summary>
        private void clearCommentBtn_Click(object sender, RoutedEventArgs e)
        {


            commentTB.Text = string.Empty;
            UserDefinedInfoText = string.Empty;
            if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                setPicture(_currentSourcePointer, 0);
        }
        #endregion

        #region LinePropertyFunctions

        /// <summary>
        /// Refresh the picture after the histogram line was moved
        /// </summary>
        private void _displayPanel_lineMouseUp(object sender, LineMouseUp e)
        {
            // A redraw of the held playback frame happens only when the released line is the
            // histogram line and a histogram window is open.
            if (e.id == _histogramCtrlLine)
            {
                if (_histogramWnd != null)
                {
                    //Diagramm
                    // refresh picture
                    if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
                        setPicture(_currentSourcePointer, 0);
                }
            }
        }

        /// <summary>
        /// Resets gamma to 1: the gray slider and box for GRAY8 images, and otherwise the red,
        /// green and blue sliders and boxes.
        /// </summary>
        private void resetGammaBtn_Click(object sender, RoutedEventArgs e)
        {
            // set gamma to 1
            if (_currentBMPResultType.format == ImageFormats.ImageType.GRAY8)
            {
                double val = 1;
                gammeGraySLD.Value = val;
                gammaGrayTB.Text = val.ToString();
            }
            else
            {
                double val = 1;
                gammeRedSLD.Value = val;
                gammaRedTB.Text = val.ToString();
                gammeGreenSLD.Value = val;
                gammaGreenTB.Text = val.ToString();
                gammeBlueSLD.Value = val;
                gammaBlueTB.Text = val.ToString();
            }
        }
        #endregion

    }
}
