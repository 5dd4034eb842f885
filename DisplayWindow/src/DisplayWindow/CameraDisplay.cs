using System;
using System.Linq;
using System.Xml.Serialization;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Threading;

using HistogramControl;

using PluginInterface;

using DisplayWindow.evlavio.tech.ImageProcessing;


using System.Threading.Tasks;

namespace DisplayWindow
{
    /// <summary>
    /// Interaction logic for CameraDisplay.xaml
    /// </summary>
    public partial class CameraDisplay : UserControl
    {



        #region setBayerPicture...
        /// <summary>
        /// handles the display of RAW data. This has to be the Bayer version.
        /// the RAW data gets recalculated a rgb data and then shown in the 
        /// window.
        /// </summary>   
        /// <param name="data"></param>
        /// <param name="offset">This parameter is usually not needed (basically
        /// only for test reasons)</param>
        public void setBayerPicture(IntPtr data, Int32 offset)
        {
            try
            {
                bool multicore = Convert.ToBoolean(Application.Current.Properties["MultiCore"]);


                // The flags are read once into locals so a setting changed by another thread while
                // this frame is processed affects only the next frame, and every step of this
                // frame sees the same value.
                bool displayChange = _displayDimensionsChanged;
                if (displayChange)
                {
                    _displayDimensionsChanged = false;
                }
                bool infoLineEnabled = _infoLineTextEnabled;
                
                // The rotation is latched for this frame; the bitmap size, the turn and the window
                // resize below must all use the same value or the buffer sizes would not match.
                _usedDisplayRotation = _currentDisplayRotation;

                
                Int32 width = 0;
                Int32 height = 0;

                // do we need to request an auto wb calculation?
                if (_autoWhiteBalanceActive)
                {
                    double autowbRed = 0;
                    double autowbGreen = 0;
                    double autowbBlue = 0;
                    if (_quadModeEnabled)
                    {
                        // In quad mode the camera delivers a 2x2-binned frame, so the source holds
                        // only half the width and half the height of the nominal image; white
                        // balance is measured on that smaller frame.
                        autoWhiteBalance(_imgWidthSource / 2, _imgHeightSource / 2, data, (int)_currentBayerMode, ref autowbRed, ref autowbGreen, ref autowbBlue);
                    }
                    else
                    {
                        autoWhiteBalance(_imgWidthSource, _imgHeightSource, data, (int)_currentBayerMode, ref autowbRed, ref autowbGreen, ref autowbBlue);
                    }

                    // The computed factors are applied before the conversion below, so this very
                    // frame already uses them; the flag is cleared so the measurement runs once
                    // per request.
                    SetBayerFactors(autowbRed, autowbGreen, autowbBlue);
                    _autoWhiteBalanceActive = false;
                }

                // check and store available color lookup table to be used
                // for conversion later
                int mytablePtr = 0;
                // The table index is 0 for the default mode, the colour mode itself for matrix 1,
                // and the colour mode plus 3 for matrix 2; any other matrix value also leaves 0.
                // Example: colour mode 2 with matrix 2 gives index 5.
                if (_currentColorMode != (int)colorConvertMode.convertDefault)
                {
                    if (_currentColorMatrix == 1)
                    {
                        mytablePtr = (int)_currentColorMode;
                    }
                    else if (_currentColorMatrix == 2)
                    {
                        mytablePtr = (int)_currentColorMode + 3;
                    }
                }

                // check for quad and 2-part modes
                if (_displayMode == Mode.RECORD_PREVIEW)
                {
                    // Record preview passes Bayer interpolation mode 0 instead of the selected
                    // one, while live display uses _currentBayerInterpolationMode.
                    if (_quadModeEnabled)
                    {
                        // In quad mode the half-size frame is first converted into buffer 1 and
                        // then scaled up to full size into buffer 2, so buffer 2 always ends up
                        // holding the full-size RGB32 image before the turn step.
                        BayerToRGB(0, data, _preProcPixelPtr1, _imgWidthSource / 2, _imgHeightSource / 2,
                            (int)_currentBayerMode,
                                _currentBayerRed, _currentBayerGreen, _currentBayerBlue, mytablePtr, multicore);

                        interpolateRGB32Image((int)_interpolationMethod, _preProcPixelPtr1,
                            _imgWidthSource / 2, _imgHeightSource / 2, _preProcPixelPtr2,
                                _imgWidthSource, _imgHeightSource, multicore);
                    }
                    else
                    {
                        BayerToRGB(0, data, _preProcPixelPtr2,
                            _imgWidthSource, _imgHeightSource,
                                (int)_currentBayerMode,
                                    _currentBayerRed, _currentBayerGreen, _currentBayerBlue, mytablePtr, multicore);
                    }
                }
                else
                {
                    if (_quadModeEnabled)
                    {
                        BayerToRGB(_currentBayerInterpolationMode,
                            data, _preProcPixelPtr1,
                                _imgWidthSource / 2, _imgHeightSource / 2,
                                    (int)_currentBayerMode,
                                        _currentBayerRed, _currentBayerGreen, _currentBayerBlue, mytablePtr, multicore);

                        interpolateRGB32Image((int)_interpolationMethod,
                            _preProcPixelPtr1, _imgWidthSource / 2, _imgHeightSource / 2,
                                _preProcPixelPtr2,_imgWidthSource, _imgHeightSource, multicore);
                    }
                    else
                    {
                        BayerToRGB(_currentBayerInterpolationMode, data, _preProcPixelPtr2,
                            _imgWidthSource, _imgHeightSource, 
                                (int)_currentBayerMode,
                                     _currentBayerRed, _currentBayerGreen, _currentBayerBlue, mytablePtr, multicore);
                    }
                }

                // get the new bitmapsource for drawing
                if (displayChange)
                {
                    width = _imgWidthSource;
                    height = _imgHeightSource;

                    if (_cropImageEnabled)
                    {
                        width  = _croppedWidth;
                        height = _croppedHeight;            
                    }

                    getImageData(_usedDisplayRotation, _imgBppDisplay, ref width, ref height, ref _imgStrideDisplay);
                    createNewBitmapSource(width, height, PixelFormats.Bgr32, _imgStrideDisplay);
                }


                // rotate the image according to current settings
                width  = _imgWidthSource;
                height = _imgHeightSource;
                // The turn copies from buffer 2 back into buffer 1, so every later step (gamma,
                // lookup table, info text, screen and histogram) works on buffer 1.
                turnRGB32Image(_preProcPixelPtr2, _preProcPixelPtr1,
                                    ref width, ref height, _usedDisplayRotation,
                                        _currentFlipDirection,
                                            _croppedOffX, _croppedOffY, _croppedWidth, _croppedHeight);

                _imgWidthDisplay = width;
                _imgHeightDisplay = height;


                // in order to avoid flickering we need to prepare window size changes
                // after image has been turned
                if (displayChange)
                {
                    // change display size accordingly
                    turnImage();
                }


                // do the color gamma correction if changed
                if (_currentGammaRed != 1.0 || _currentGammaGreen != 1.0 || _currentGammaBlue != 1.0)
                {
                    DoColorGammaCorrection(_preProcPixelPtr1,
                        _currentGammaRed, _currentGammaGreen, _currentGammaBlue, 
                        _imgWidthDisplay, _imgHeightDisplay, multicore);
                }


                // perform display modifications via lookup table?
                if (_lookupTable.valuesUpdated())
                {
                    // The length is stride times displayed height, which covers all four bytes of
                    // each Bgr32 pixel, so the same grey table is applied to every channel.
                    updateBrightnessAndContrast(multicore, _preProcPixelPtr1, _imgStrideDisplay * _imgHeightDisplay);
                }

                // This pointer is what getDisplayedImage hands out for saving, so it must point at
                // the final processed buffer.
                _currentDisplayPointer = _preProcPixelPtr1;


                // create and insert info line text
                if (infoLineEnabled)
                {
                    _currentInfoTextHeight = createInfoText(_currentDisplayedInfoLineText, _imgWidthDisplay);
                    // The second call overwrites the height returned by createInfoText; the value
                    // kept is the one from insertImageText, and getDisplayedImage adds it to the
                    // height when the info line is saved.
                    _currentInfoTextHeight = insertImageText(((IntPtr)_currentDisplayPointer).ToInt64());
                }

                // does the display need to be updated this time?
                if(_displayImageOnScreen)
                {
                    // display the image
                    displayImageData(_preProcPixelPtr1, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay);

                    // display info DisplayInfoLine
                    if (infoLineEnabled)
                    {
                        createInfoLine();
                    }
                }

                // histogram window connected?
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
            
                // update display rotation value
                if (displayChange)
                {
                    // This is set only after the whole frame has been finished with the new
                    // dimensions.
                    _imageRotationSet = true;
                }
            }

            catch (Exception ex)
            {
                // On any failure the pointer is cleared, so getDisplayedImage returns false
                // instead of handing out a half-processed buffer; auto white balance is cleared so
                // it is not retried on every frame.
                _autoWhiteBalanceActive = false;
                _currentDisplayPointer = IntPtr.Zero;
                _imageRotationSet = true;
            }
        }
        #endregion


        #region setGrayPicture...
        /// <summary>
        /// handles display of RAW (converted to RGB8) and 8-bpp data. What format 
        /// is disolayed depends on _bwRaw settings.
        /// converts the raw data to the needed grayscale image (is needed for 8-bpp figures prior 
        /// to display (1-bpp conversion to 8-bpp) and in all cases). the image then is rotated according to
        /// current settings and then displayed in the ImageCanvas
        /// </summary>
        /// <para name="data">pointer to the data</param>
        /// <param name="offset">a potenzial offset added to the data</param>
        public void setGrayPicture(IntPtr data, Int32 offset)
        {
            // shall use multicore?
            try
            {
                bool multicore = Convert.ToBoolean(Application.Current.Properties["MultiCore"]);

                bool displayChange = _displayDimensionsChanged;
                if (displayChange)
                {
                    _displayDimensionsChanged = false;
                }
                bool infoLineEnabled = _infoLineTextEnabled;

                _usedDisplayRotation = _currentDisplayRotation;


                 int width = 0;
                 int height = 0;


                // get the new bitmapsource for drawing

                if (displayChange)
                {
                    width  = _imgWidthSource;
                    height = _imgHeightSource;

                    if (_cropImageEnabled)
                    {
                        width  = _croppedWidth;
                        height = _croppedHeight;
                    }

                    getImageData(_usedDisplayRotation, _imgBppDisplay, ref width, ref height, ref _imgStrideDisplay);
                    createNewBitmapSource(width, height, PixelFormats.Gray8, _imgStrideDisplay);
                }


                // rotate the image according to current settings and do crop to/of section

                // is it a 1bpp image?
                if (_imgBppSource == 1)
                {
                    // convert 1bpp to 8bpp
                    width  = _imgWidthSource;
                    height = _imgHeightSource;

                    convert1BppTo8Bpp(data, width, height, _preProcPixelPtr1);
                    turnGray8Image(_preProcPixelPtr1, _preProcPixelPtr2,
                                        ref width, ref height,
                                            _usedDisplayRotation, 
                                                _currentFlipDirection,
                                                    _croppedOffX, _croppedOffY,
                                                        _croppedWidth, _croppedHeight);

                    _imgWidthDisplay = width;
                    _imgHeightDisplay = height;
                }
                else
                {
                    // apply only if compatible data available (newly aquired, or recorder data, since
                    // these have a _preprocPixelPtr1 buffer set as well
                    // is the camera currently operating on 2x2 quad mode...
                    width = _imgWidthSource;
                    height = _imgHeightSource;

                    if (_quadModeEnabled)
                    {
                        // In quad mode the half-size grey frame is scaled up to full size in
                        // buffer 1 before the turn; otherwise the turn reads the caller's data
                        // directly.
                        interpolateGrayImage((int)_interpolationMethod, data, width / 2, height / 2, _preProcPixelPtr1, width, height, multicore);
                        turnGray8Image(_preProcPixelPtr1, _preProcPixelPtr2,
                                            ref width, ref height, 
                                                _usedDisplayRotation, 
                                                    _currentFlipDirection,
                                                        _croppedOffX, _croppedOffY, 
                                                            _croppedWidth, _croppedHeight);
                    }
                    else
                    {
                        turnGray8Image(data, _preProcPixelPtr2,
                                            ref width, ref height,
                                                _usedDisplayRotation,
                                                    _currentFlipDirection, 
                                                        _croppedOffX, _croppedOffY,
                                                            _croppedWidth, _croppedHeight);
                    }
                    
                    _imgWidthDisplay = width;
                    _imgHeightDisplay = height;
                }


                // in order to avoid flickering we need to prepare window size changes
                // after image has been turned
                if (displayChange)
                {
                    // change display size accordingly
                    turnImage();
                }

                // do the color gamma correction if changed
                if ((_currentGammaRed != 1.0 || _currentGammaGreen != 1.0 || _currentGammaBlue != 1.0) && !_rawActive)
                {
                    DoGrayGammaCorrection(_preProcPixelPtr2, _currentGammaRed, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay, multicore);
                }



                // perform display modifications via lookup table?
                if (_lookupTable.valuesUpdated())
                {
                    // For Gray8 the size is one byte per pixel including stride padding, so the
                    // table is applied to the whole buffer.
                    updateBrightnessAndContrast(multicore, _preProcPixelPtr2, _imgStrideDisplay * _imgHeightDisplay);
                }

                _currentDisplayPointer = _preProcPixelPtr2;


                // create and insert info line text
                if (infoLineEnabled)
                {
                    _currentInfoTextHeight = createInfoText(_currentDisplayedInfoLineText, _imgWidthDisplay);
                    _currentInfoTextHeight = insertImageText(((IntPtr)_currentDisplayPointer).ToInt64());
                }


                // display on screen?
                if(_displayImageOnScreen)
                {
                    // display the image
                    displayImageData(_preProcPixelPtr2, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay);

                    // display info DisplayInfoLine
                    if (infoLineEnabled)
                    {
                        createInfoLine();
                    }
                }

                // histogram window connected?
                if (_histogramWnd != null)
                {
                    if (_currentUsedHistogram == HistogramMode.HISTOGRAM)
                    {
                        setHistogramData(_preProcPixelPtr2, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay,HistogramControl.Histogram.Mode.GRAY);
                    }
                    else
                    {
                        setLineData(_preProcPixelPtr2, _imgWidthDisplay, _imgHeightDisplay, _imgStrideDisplay, HistogramControl.Histogram.Mode.GRAY);
                    }
                }
                // update display rotation value
                if (displayChange)
                {
                    _imageRotationSet = true;
                }
            }

            catch (Exception ex)
            {
                // Clearing the pointer makes getDisplayedImage report that no image is present
                // after a failed frame.
                _currentDisplayPointer = IntPtr.Zero;
                _imageRotationSet = true;
            }
        }
        #endregion


        #region displayImageDataDLL...
        /// <summary>
        /// performs the copy of the transmitted data to the display. This is fairly
        /// quick operation
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="stride"></param>
        public void displayImageData(IntPtr data, Int32 width, Int32 height, Int32 stride)
        {
            // WritePixels-style access to the back buffer is only allowed on the dispatcher
            // thread, so calls from the acquisition thread are marshalled there and run
            // synchronously; the caller's buffer must stay valid until Invoke returns.
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                _writeableBitmap.Lock();
                // The whole stride * height block is copied, so the source buffer must use the
                // same stride and pixel format as the bitmap created by createNewBitmapSource; a
                // smaller source buffer overruns. Example: 640 wide Bgr32 gives stride 2560, so
                // 480 rows copy 1228800 bytes.
                CopyMemory(_writeableBitmap.BackBuffer, data, stride * height);
                // The dirty rectangle tells WPF which area to re-render; without it the copied
                // pixels would not appear until something else invalidated the bitmap.
                _writeableBitmap.AddDirtyRect(new Int32Rect(0,0,width, height));
                _writeableBitmap.Unlock();
            }
            else
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new displayImageDataDelegate(this.displayImageData),
                        data, new object[] { width, height, stride });
        }
        #endregion


        #region updateBrightnessAndContrast...
        /// <summary>
        /// recalculates the display region using the LUT table (to achieve changes in brightness and contrast,
        /// note: this is a one letter difference :) ), performed for Gray data.
        /// </summary>
        /// <param name="multicore">if enabled use multicore processor and method</param>
        /// <param name="data">pointer to source data</param>
        /// <param name="dataSize">size of source data (don't forget to consider bitdepth</param>
        public unsafe void updateBrightnessAndContrast(bool multicore, IntPtr data, Int32 dataSize)
        {

            if (multicore)
            {
                // Each index is read and written by only one iteration, so the parallel loop does
                // not need locking. The table must have 256 entries, since it is indexed directly
                // by a byte value.
                Parallel.For(0, dataSize, i =>
                {
                    ((byte*)data.ToPointer())[i] = _lookupTable.ConvertGrey[((byte*)data.ToPointer())[i]];	
                });
            }
            else
            {
                for (int i = 0; i < dataSize; ++i)
                {
                    ((byte*)data.ToPointer())[i] = _lookupTable.ConvertGrey[((byte*)data.ToPointer())[i]];
                }
            }
        }
        #endregion


        #region cropImage...
        /// <summary>
        /// sets needed flags if user wants to crop the image before display
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void cropImage(bool enable, Int32 offsetX, Int32 offsetY, Int32 width, Int32 height)
        {
            // Both branches mark the dimensions as changed, so the next frame recreates the bitmap
            // at the new size. The crop values are not checked against the image size here.
            if (enable)
            {
                _cropImageEnabled = true;
                _croppedOffX = offsetX;
                _croppedOffY = offsetY;
                _croppedWidth = width;
                _croppedHeight = height;
                _displayDimensionsChanged = true;
            }
            else
            {
                _croppedOffX = 0;
                _croppedOffY = 0;
                _croppedWidth = 0;
                _croppedHeight = 0;
                _cropImageEnabled = false;
                _displayDimensionsChanged = true;
            }
        }
        #endregion


        #region setRawModeActive...
        /// <summary>
        /// sets the image conversion control flag
        /// </summary>
        /// <param name="value"></param>
        private void setRawModeActive(bool value)
        {
            if (value)
            {
                EnableRawBtn.Visibility = Visibility.Hidden;
                DisableRawBtn.Visibility = Visibility.Visible;
                _rawActive = true;
                rawModeActive(true);
            }
            else
            {
                EnableRawBtn.Visibility = Visibility.Visible;
                DisableRawBtn.Visibility = Visibility.Hidden;
                _rawActive = false;
                rawModeActive(false);
            }
            // This flag records that the mode changed; the buttons are swapped so only the action
            // that is currently possible is shown.
            _rawModeChanged = true;
        }
        #endregion


        #region getDisplayedImageType...
        /// <summary>
        /// returns the current source image format (ie 1/8/xx bit source)
        /// are maintained by the display
        /// </summary>
        /// <returns></returns>
        public ImageFormats getDisplayedImageType()
        {
            return _currentBMPResultType;
        }
        #endregion

        #region getSourceImageType...
        public ImageFormats getSourceImageType()
        {
            return _sourceType;
        }
        #endregion

        #region IsRawModeEnabled...
        /// <summary>
        /// returns whether the RAW image mode is curently enabled or not
        /// </summary>
        public bool IsRawModeEnabled
        {
            get
            {
                return _rawActive;
            }
        }
        #endregion


        #region addGridLinesToImageSource...
        /// <summary>
        /// adds image markers to the image (source has to be 32bpp or 8p)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="width"></param>
        /// <param name="stride"></param>
        /// <param name="height"></param>
        /// <param name="isColor"></param>
        public unsafe void addGridLinesToImageSource(IntPtr source, int width, int stride, int height, bool isColor)
        {
            // any markers to draw?
            if (_gridHDist == 0 && _gridVDist == 0)
            {
                return;
            }

            // get the total size of the memory space
            int totalSize = (int)(stride * height);


            // generate color value

            // make sure it is a real gray value!
            int effGray;
            
            // The grid colour is reduced to a luma value with weights 0.3, 0.59 and 0.11 for 8-bit
            // images. Example: pure red 255 gives 76.
            effGray = (int)(0.3 * _gridBrush.Color.R + 0.59 * _gridBrush.Color.G + 0.11 * _gridBrush.Color.B);
            
            // range checking
            if (effGray < 0d)
            {
                effGray = 0;
            }
            if (effGray > 255d)
            {
                effGray = 255;
            }


            // A distance of 0 disables that direction; both being 0 returns early. The lines start
            // at one distance, not at 0, so there is no line on the image edge.
            int pixPos;
            if (_gridVDist != 0)
            {
                // do vertical lines first
                for (int y = 0; y < height; ++y)
                {
                   for (int x = _gridVDist; x < width; x += _gridVDist)
                   {
                        // coloured image?
                        if (isColor)
                        {
                            // calculate to color array entry
                            pixPos = y * stride + x * 4;

                            // double check entry
                            if (pixPos >= 0 && pixPos < totalSize)
                            {
                                ((byte*)source.ToPointer())[pixPos + 0] = _gridBrush.Color.B;
                                ((byte*)source.ToPointer())[pixPos + 1] = _gridBrush.Color.G;
                                ((byte*)source.ToPointer())[pixPos + 2] = _gridBrush.Color.R;
                            }
                        }
                        else
                        {
                            // gray shade image, calc to array entry
                            pixPos = y * stride + x;

                            // double check
                            if (pixPos >= 0 && pixPos < totalSize)
                            {
                                ((byte*) source.ToPointer())[pixPos] = (byte)effGray;
                            }
                        }
                    }
                }
            }

            if (_gridHDist != 0)
            {
                // do horizontal lines
                for (int y = _gridHDist; y < height; y += _gridHDist)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        if (isColor)
                        {
                            // calculate to color array entry
                            pixPos = y * stride + x * 4;

                            // double check entry
                            if (pixPos >= 0 && pixPos < totalSize)
                            {
                                ((byte*)source.ToPointer())[pixPos + 0] = _gridBrush.Color.B;
                                ((byte*)source.ToPointer())[pixPos + 1] = _gridBrush.Color.G;
                                ((byte*)source.ToPointer())[pixPos + 2] = _gridBrush.Color.R;
                            }
                        }
                        else
                        {
                            // gray shade image, calc to array entry
                            pixPos = y * stride + x;

                            // double check
                            if (pixPos >= 0 && pixPos < totalSize)
                            {
                                ((byte*)source.ToPointer())[pixPos] = (byte)effGray;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region addMarkersToImageSource...
        /// <summary>
        /// adds image markers to the image (source has to be 32bpp or 8p)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="stride"></param>
        /// <param name="height"></param>
        /// <param name="isColor"></param>
        public unsafe void addMarkersToImageSource(IntPtr source, int stride, int height, bool isColor)
        {
            // The markers are rendered on the dispatcher thread into _targetBitmap and copied as
            // 32-bit pixels to _targetBitmapValues. From other threads the render is invoked
            // there, and the merge below then runs on the calling thread.
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();

                _targetBitmap.Clear();

                // draw lines into buffer
                for (int i = 0; i < getLineMarkerCount(); ++i)
                {
                    Point p1 = new Point();
                    Point p2 = new Point();
                    getLineMarkerPositionRaw(i, ref p1, ref p2);

                    // get the color
                    Color lMarkerColor = getLineMarkerColor(i);

                    // draw it
                    drawingContext.DrawLine(new Pen(new SolidColorBrush(lMarkerColor), (int)ThicknessCB.SelectedItem), p1, p2);
                }

                // draw ellipses into buffer
                for (int i = 0; i < getEllipseMarkerCount(); ++i)
                {
                    Point p1 = new Point();
                    double width = 0;
                    double markerHeight = 0;
                    getEllipseMarkerPositionRaw(i, ref p1, ref width, ref markerHeight);

                    // need to shift center point to left upper point
                    p1.X += width / 2.0;
                    p1.Y += markerHeight / 2.0;

                    // need to half values as well
                    width = width / 2.0;
                    markerHeight = markerHeight / 2.0;

                    // get the color
                    Color lMarkerColor = getEllipseMarkerColor(i);

                    // draw it
                    drawingContext.DrawEllipse(null, new Pen(new SolidColorBrush(lMarkerColor), (int)ThicknessCB.SelectedItem), p1, width, markerHeight);
                }


                // draw text into buffer
                for (int i = 0; i < getTextMarkerCount(); ++i)
                {
                    Point p1 = new Point();
                    double width = 0;
                    double markerHeight = 0;
                    getTextMarkerPositionRaw(i, ref p1, ref width, ref markerHeight);

                    string text = getTextMarkerText(i);

                    // The text is drawn almost black (1,1,1) instead of 0, so it still passes the
                    // greater-than-zero test used by the merge below, which treats zero pixels as
                    // transparent.
                    FormattedText ft = new FormattedText(text, CultureInfo.GetCultureInfo("de"), FlowDirection.LeftToRight, new Typeface("verdana"), 13, new SolidColorBrush(Color.FromRgb(0x01, 0x01, 0x01)));

                    ft.MaxTextWidth = width;
                    ft.MaxTextHeight = markerHeight;
                    ft.SetFontSize(13);
                    ft.SetFontWeight(FontWeights.Normal);
                    ft.SetFontStyle(FontStyles.Normal);

                    drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1.0), new Rect(p1, new Size(width, markerHeight)));

                    Point textPoint = new Point(p1.X + 2, p1.Y + 2);
                    drawingContext.DrawText(ft, textPoint);

                }

                drawingContext.Close();
                _targetBitmap.Render(drawingVisual);
                _targetBitmap.CopyPixels(Int32Rect.Empty, _targetBitmapValues, _targetBitmapWidth * 4, 0);
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new addMarkersToImageSourceDelegate(this.addMarkersToImageSource),
                        source, new object[]{stride, height, isColor});
            }


            // any markers to draw?
            if (getLineMarkerCount() == 0 && getEllipseMarkerCount() == 0 && getTextMarkerCount() == 0)
            {
                return;
            }

           
            // put it over to manipulation 
            int targetPosition = 0;
            int pixPosition = 0;
            for (int y = 0; y < _targetBitmapHeight; ++y)
            {
                if (isColor)
                {
                    // The merge walks the marker bitmap's own width and height, so that bitmap is
                    // expected to match the displayed image size.
                    targetPosition = y * _targetBitmapWidth * 4;
                    pixPosition = y * _targetBitmapWidth * 4;
                }
                else
                {
                    targetPosition = y * stride;
                    pixPosition = y * _targetBitmapWidth;
                }

                for (int x = 0; x < _targetBitmapWidth; ++x)
                {
                    if (isColor)
                    {
                        // Only non-black marker pixels overwrite the image; black is treated as
                        // "no marker", so a marker drawn in pure black would not show.
                        if (_targetBitmapValues[pixPosition + 0] > 0 ||
                            _targetBitmapValues[pixPosition + 1] > 0 ||
                            _targetBitmapValues[pixPosition + 2] > 0)
                        {
                            ((byte*)source.ToPointer())[targetPosition + 0] = _targetBitmapValues[pixPosition + 0];
                            ((byte*)source.ToPointer())[targetPosition + 1] = _targetBitmapValues[pixPosition + 1];
                            ((byte*)source.ToPointer())[targetPosition + 2] = _targetBitmapValues[pixPosition + 2];
                        }

                        targetPosition += 4;
                        pixPosition += 4;
                    }
                    else
                    {
                        // In grey mode pixPosition counts pixels, so the 32-bit marker buffer is
                        // read at pixPosition * 4 while the destination advances one byte per
                        // pixel within a row of the given stride.
                        if (_targetBitmapValues[pixPosition * 4 + 0] > 0 ||
                            _targetBitmapValues[pixPosition * 4 + 1] > 0 ||
                            _targetBitmapValues[pixPosition * 4 + 2] > 0)
                        {
                            // The marker colour is converted to grey with the same weights as the
                            // grid, reading R at offset 2 and B at offset 0 of the Bgr32 pixel.
                            double effGray = (0.3 * _targetBitmapValues[pixPosition * 4 + 2] + 
                                              0.59 * _targetBitmapValues[pixPosition * 4 + 1] + 
                                              0.11 * _targetBitmapValues[pixPosition * 4 + 0]);
                            // range checking
                            if (effGray < 0d)
                            {
                                effGray = 0d;
                            }
                            else if (effGray > 255d)
                            {
                                effGray = 255d;
                            }

                            // transfere to grayscale pixel
                            ((byte*)source.ToPointer())[targetPosition] = (byte)effGray;
                        }

                        ++targetPosition;
                        ++pixPosition;
                    }
                }
            }
        }
        #endregion


        #region getDisplayedImage...
        /// <summary>
        /// gets the currently displayed image (after conversion). De/Activating measurement overlays
        /// gives different displayed images as well
        /// </summary>
        /// <param name="source">destination for displayed source</param>
        /// <param name="type">type of image source. This depends on current settings or recorder data</param>
        /// <param name="width">Width of result</param>
        /// <param name="height">Height of result</param>
        /// <param name="bpp">bitdepth of displayed image</param>
        /// <param name="stride">Stride of image</param>
        /// <param name="buffersize">RAM usage of source</param>
        /// <returns>true on success, false failure (no image present)</returns>
        public bool getDisplayedImage(ref IntPtr source, ref ImageFormats type, ref int width, ref int height, ref int bpp, ref int stride, ref int buffersize, DisplayExceptions exceptions)
        {
            // does an image exist?
            if (_currentDisplayPointer != IntPtr.Zero)
            {
                // always false for the displayed data! no need to use quad processes to extract
                // the data
                
                type.quadModeEnabled = false;
                

                // set the format. if we got a 8-bit image from a 1bpp image we set it to 1bpp and then let it
                // act as source again
                if (!_rawActive)
                {
                    // In raw mode the displayed buffer keeps the source format, so that format is
                    // reported instead of the converted result type.
                    type.format = _currentBMPResultType.format;
                }
                else
                {
                    // raw conversion does a ourtput to source wind!
                    type.format = _sourceType.format;
                }

                // get the refering pointer
                if(_infoLineTextEnabled && exceptions != null && exceptions.saveInfoLine)
                {
                    // The info text rows lie below the image in the same buffer, so the height and
                    // buffer size are increased by the text height when it is saved with the
                    // image.
                    int offset = _currentInfoTextHeight;

                    source = _currentDisplayPointer;
                    width  = _imgWidthDisplay;
                    height = _imgHeightDisplay + offset;
                    stride = _imgStrideDisplay;
                    bpp    = _imgBppDisplay;
                    buffersize = _imgStrideDisplay * height;
                }
                else
                {
                    source = _currentDisplayPointer;
                    width  = _imgWidthDisplay;
                    height = _imgHeightDisplay;
                    stride = _imgStrideDisplay;
                    bpp    = _imgBppDisplay;
                    buffersize = _imgStrideDisplay * _imgHeightDisplay;
                }

                // image markers?
                if (_imgBppDisplay == 8)
                {
                    if (exceptions != null && exceptions.saveGridLines)
                    {
                        addGridLinesToImageSource(_currentDisplayPointer,
                                                    _imgWidthDisplay, _imgStrideDisplay, _imgHeightDisplay, false);
                    }
                    if (exceptions != null && exceptions.saveImageMarkers)
                    {
                        addMarkersToImageSource(_currentDisplayPointer, _imgStrideDisplay, height, false);
                    }
                }
                else
                {
                    if (exceptions != null && exceptions.saveGridLines)
                    {
                        addGridLinesToImageSource(_currentDisplayPointer,
                                                    _imgWidthDisplay, _imgStrideDisplay, _imgHeightDisplay, true);
                    }
                    if (exceptions != null && exceptions.saveImageMarkers)
                    {
                        addMarkersToImageSource(_currentDisplayPointer, _imgStrideDisplay, height, true);
                    }
                }


                return true;
            }
            return false;
        }
        #endregion

        #region getDisplayPosition...
        /// <summary>
        /// returns top left position of visual image region in imageCanvas.
        /// </summary>
        /// <returns>Top left position of displayed image.</returns>
        public Point getDisplayPosition()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                // In fit-to-window mode the panel is always reported at the origin.
                if (IsFitToWindow)
                {
                    return new Point(0,0);
                }
                else
                {
                    return new Point(Canvas.GetLeft(_displayPanel), Canvas.GetTop(_displayPanel));
                }
            }
            else
            {
                return (Point)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new getDisplayPositionDelegate(this.getDisplayPosition));
            }
        }
        #endregion

        #region setDisplayPosition...
        /// <summary>
        /// sets top left position of visual image region in imageCanvas.
        /// </summary>
        /// <param name="pos"></param>
        public void setDisplayPosition(Point pos)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                // if display is outside imageCanvas -> fit to window
                // this is only the case if the display does not overlap with the imagecanvas for more than 100 pixels

                double w = _displayPanel.ActualWidth;
                double h = _displayPanel.ActualHeight;

                // is panel outside  canvas?
                if ((pos.X + w < 100) || (pos.Y + h < 100))
                {
                    Canvas.SetLeft(_displayPanel, 0);
                    Canvas.SetTop(_displayPanel, 0);
                    return;
                }
                else if ((pos.X > imageCanvas.ActualWidth - 100) || (pos.Y > imageCanvas.ActualHeight - 100))
                {
                    Canvas.SetLeft(_displayPanel, 0);
                    Canvas.SetTop(_displayPanel, 0);
                    return;
                }
                else if(pos.X == 0 && pos.Y == 0)
                {
                    this.FitToWindow(true, false);
                }
                else
                {
                    // no outside issue
                    Canvas.SetLeft(_displayPanel, pos.X);
                }

                Canvas.SetTop(_displayPanel, pos.Y);             
            }
            else
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new setDisplayPositionDelegate(this.setDisplayPosition),
                            pos);
        }
        #endregion

        #region getRawImageSource...
        /// <summary>
        /// returns the RAW image in its actual size -, format -, and dim state. Is used to 
        /// record data.
        /// </summary>
        /// <param name="source">RAW Data ptr to be recorded</param>
        /// <param name="type">Export output image format</param>
        /// <param name="width">Image width (pixel)</param>
        /// <param name="height">Image height (pixel)</param>
        /// <param name="bpp">Bitdepth of image</param>
        /// <param name="stride">Image Stride</param>
        /// <param name="buffersize">Image size (in memory)</param>
        /// <returns></returns>
        public bool getRawImageSource(ref IntPtr source, ref ImageFormats type, ref int width, ref int height, ref int bpp, ref int stride, ref int buffersize)
        {
            // does a source image exist?
            if (_currentSourcePointer != IntPtr.Zero)
            {
                // set the original source format

                type.quadModeEnabled = _sourceType.quadModeEnabled;
                type.format = _sourceType.format;

                // In quad mode the raw frame is half the width and half the height; the buffer
                // size assumes 1 byte per pixel, so it is width times height divided by 4.
                // Example: 1280x1024 gives 640x512 and 327680 bytes.
                if (_sourceType.quadModeEnabled)
                {
                    source = _currentSourcePointer;
                    width  = _imgWidthSource / 2;
                    height = _imgHeightSource / 2;
                    bpp    = _imgBppSource;
                    // The stride is the width of the returned frame in both modes, not the width
                    // times bytes per pixel.
                    stride = _imgWidthSource / 2;
                    buffersize = _imgWidthSource * _imgHeightSource / 4;
                }
                else
                {
                    source = _currentSourcePointer;
                    width  = _imgWidthSource;
                    height = _imgHeightSource;
                    bpp = _imgBppSource;
                    stride = _imgWidthSource;
                    buffersize = _imgWidthSource * _imgHeightSource * bpp / 8;
                }

                return true;
            }
            return false;
        }
        #endregion

        #region enableImageCanvas...
        /// <summary>
        /// if the display shall be emabled or disabled
        /// </summary>
        /// <param name="enable"></param>
        public void enableImageCanvas(bool enable)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (enable)
                {
                    imageCanvas.Visibility = Visibility.Visible;
                }
                else
                {
                    imageCanvas.Visibility = Visibility.Hidden;
                }             
            }
            else
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new enableImageCanvasDelegate(this.enableImageCanvas),
                            enable);
        }
        #endregion

        #region isImageCanvasEnabled...
        /// <summary>
        /// if the display is currently enabled or not
        /// </summary>
        /// <returns></returns>
        public bool isImageCanvasEnabled()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if((Visibility)imageCanvas.Visibility == Visibility.Visible) return true;
                return false;
            }
            else
                return (bool)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new isImageCanvasEnabledDelegate(this.isImageCanvasEnabled));
        }
        #endregion

        public void setRoi(int left, int top, int width, int height, USED_ROI  roi)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (roi == USED_ROI.TRIGGER)
                {
                    // The trigger ROI arrives in binned coordinates in quad mode and is doubled to
                    // match the full-size displayed image.
                    if (_quadModeEnabled)
                    {
                        _displayPanel.setRoi((UInt32)_triggerRoi, left * 2, top * 2, width * 2, height * 2, Brushes.Red);
                    }
                    else
                    {
                        _displayPanel.setRoi((UInt32)_triggerRoi, left, top, width, height, Brushes.Red);
                    }
                }
                else if (roi == USED_ROI.ROI_CONTROL) 
                {
                    _displayPanel.setRoi((UInt32)_controlRoi, left, top, width, height, Brushes.Red);
                }
                else if (roi == USED_ROI.HISTOGRAMM)
                {
                    // The histogram ROI has no region of its own and shares the control ROI, so
                    // setting one moves the other.
                    _displayPanel.setRoi((UInt32)_controlRoi, left, top, width, height, Brushes.Red);
                }
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new setRoiDelegate(this.setRoi),
                            left, new object[] { top, width, height, roi });
            }
        }

        public void setRoiEnabled(bool state, USED_ROI roi)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (roi == USED_ROI.TRIGGER)
                {
                    _displayPanel.setRoiEnabled((UInt32)_triggerRoi, state);
                }
                else if (roi == USED_ROI.ROI_CONTROL)
                {
                    _displayPanel.setRoiEnabled((UInt32)_controlRoi, state);
                }
                else if (roi == USED_ROI.HISTOGRAMM)
                {
                    _displayPanel.setRoiEnabled((UInt32)_controlRoi, state);
                }
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new setRoiEnabledDelegate(this.setRoiEnabled),
                        state, new object[] { roi });
            }
        }

        public void setRoiMaxSize(int size, USED_ROI roi)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (roi == USED_ROI.ROI_CONTROL)
                {
                    _displayPanel.setRoiMaxSize((UInt32)_controlRoi, size);
                }
                if (roi == USED_ROI.TRIGGER)
                {
                    _displayPanel.setRoiMaxSize((UInt32)_triggerRoi, size);
                }
                if (roi == USED_ROI.HISTOGRAMM)
                {
                    _displayPanel.setRoiMaxSize((UInt32)_controlRoi, size);
                }
             }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new setRoiMaxSizeDelegate(this.setRoiMaxSize),
                        size, new object[] { roi });
            }
        }

        public void SetRoiVisible(bool state, USED_ROI roi)
        {
            if (!this.CheckAccess())
            {
                // Marshalled to the UI thread because it changes controls and ROI visibility.
                Dispatcher.Invoke(new Action<bool, USED_ROI>(SetRoiVisible), DispatcherPriority.Normal, state, roi);
                return;
            }

            if (state)
            {
                if (roi == USED_ROI.ROI_CONTROL)
                {
                    // While the control ROI is shown, histograms, rotation and image markers are
                    // disabled and the existing markers are removed, so they do not conflict with
                    // the ROI.
                    enableHistogramms(false);
                    enableImageRotation(false);
                    imageMarkerBtn.IsEnabled = false;
                    removeAllImageMarkers();
                    _displayPanel.setRoiVisible((UInt32)_controlRoi, true);
                }
                
                if (roi == USED_ROI.TRIGGER)
                {
                    _displayPanel.setRoiVisible((UInt32)_triggerRoi, true);
                }

                if (roi == USED_ROI.HISTOGRAMM)
                {
                    enableImageReset(false);
                    enableImageRotation(false);
                    _displayPanel.setRoiVisible((UInt32)_controlRoi, true);
                }
            }
            else
            {
                // Hiding any ROI, including RESET, turns off control ROI centring.
                setControlRoiCentered(false);
                
                if (roi == USED_ROI.ROI_CONTROL)
                {
                    if (_imageProcessingToolbarEnabled)
                    {
                        enableHistogramms(true);
                    }
                    _displayPanel.setRoiVisible((UInt32)_controlRoi, false);
                }
                else if (roi == USED_ROI.TRIGGER)
                {
                    _displayPanel.setRoiVisible((UInt32)_triggerRoi, false);
                }
                else if (roi == USED_ROI.HISTOGRAMM)
                {
                    enableImageReset(true);
                    _displayPanel.setRoiVisible((UInt32)_controlRoi, false);
                }
                else if (roi == USED_ROI.RESET)
                {
                    if (_imageProcessingToolbarEnabled)
                    {
                        enableHistogramms(true);
                        enableImageReset(true);
                    }
                    _displayPanel.setRoiVisible((UInt32)_triggerRoi, false);
                    _displayPanel.setRoiVisible((UInt32)_controlRoi, false);
                }
                // Rotation is enabled again only when the toolbar is enabled and raw mode is off,
                // whichever ROI was hidden.
                if (_imageProcessingToolbarEnabled && !_rawActive)
                {
                    enableImageRotation(true);
                }
            }
        }
    }
}
