/*
 * Handles the camera display's tool panels for gamma, grid lines, image markers, colour mode and
 * flipping, passing each setting to _displayPanel or to stored fields. Line, ellipse and text
 * markers are each tied to a coloured CheckBox in a marker panel. Three collections map each
 * checked box to the id that the display panel returned for its element. Every marker query walks
 * one of these collections to reach the marker with a given index. Several public methods, such as
 * setGridSettings, the marker add methods and the colour getters, compare Dispatcher.Thread with
 * the calling thread and, when the two differ, run themselves again synchronously on the UI thread
 * through Dispatcher.Invoke. In playback mode, a change of colour mode, Bayer interpolation or
 * flip redraws _currentSourcePointer at once when it is non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;


using PluginInterface;

namespace DisplayWindow
{
    public partial class CameraDisplay : UserControl
    {
        private void GammaTBKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (_currentBMPResultType.format == ImageFormats.ImageType.GRAY8)
                {
                    try
                    {
                        double val = Convert.ToDouble(gammaGrayTB.Text);
                        if (val < 0.2)
                            val = 0.2;

                        if (val > 5.0)
                            val = 5.0;

                        gammaGrayTB.Text = val.ToString();
                        gammeGraySLD.Value = val;
                    }
                    catch (System.Exception)
                    {
                        // A gray value that fails to parse resets every gamma box and slider to
                        // 1.0, the colour ones included.
                        double val = 1.0;

                        gammaGrayTB.Text = val.ToString();
                        gammeGraySLD.Value = val;

                        gammaRedTB.Text = val.ToString();
                        gammeRedSLD.Value = val;

                        gammaGreenTB.Text = val.ToString();
                        gammeGreenSLD.Value = val;

                        gammaBlueTB.Text = val.ToString();
                        gammeBlueSLD.Value = val;
                    }
                }
                else
                {
                    // Each colour channel has its own try block, so an unparsable red value resets
                    // only red to 1.0, and green and blue are still parsed and clamped.
                    try
                    {
                        double val = Convert.ToDouble(gammaRedTB.Text);
                        if (val < 0.2)
                            val = 0.2;

                        if (val > 5.0)
                            val = 5.0;

                        gammaRedTB.Text = val.ToString();
                        gammeRedSLD.Value = val;
                    }
                    catch (System.Exception)
                    {
                        double val = 1.0;

                        gammaRedTB.Text = val.ToString();
                        gammeRedSLD.Value = val;
                    }

                    try
                    {
                        double val = Convert.ToDouble(gammaGreenTB.Text);
                        if (val < 0.2)
                            val = 0.2;

                        if (val > 5.0)
                            val = 5.0;

                        gammaGreenTB.Text = val.ToString();
                        gammeGreenSLD.Value = val;
                    }
                    catch (System.Exception)
                    {
                        double val = 1.0;

                        gammaGreenTB.Text = val.ToString();
                        gammeGreenSLD.Value = val;
                    }

                    try
                    {
                        double val = Convert.ToDouble(gammaBlueTB.Text);
                        if (val < 0.2)
                            val = 0.2;

                        if (val > 5.0)
                            val = 5.0;

                        gammaBlueTB.Text = val.ToString();
                        gammeBlueSLD.Value = val;
                    }
                    catch (System.Exception)
                    {
                        double val = 1.0;

                        gammaBlueTB.Text = val.ToString();
                        gammeBlueSLD.Value = val;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the gamma panel. On opening, it shows either the gray or the colour controls to
        /// match the format that is current at that moment; a later change of format does not
        /// switch them until the panel is reopened.
        /// </summary>
        private void gammaBtn_Click(object sender, RoutedEventArgs e)
        {
            if (gammaSP.Visibility == Visibility.Visible)
                gammaSP.Visibility = Visibility.Collapsed;
            else
            {
                gammaSP.Visibility = Visibility.Visible;

                if (_currentBMPResultType.format == ImageFormats.ImageType.GRAY8)
                {
                    colorGammaSP.Visibility = Visibility.Collapsed;
                    grayGammaSP.Visibility = Visibility.Visible;
                }
                else
                {
                    colorGammaSP.Visibility = Visibility.Visible;
                    grayGammaSP.Visibility = Visibility.Collapsed;
                }
            }
            // Called on both branches so the feature row takes the panel's new visibility into
            // account.
            updateFeatureRowHeight();
        }

        /// <summary>
        /// Toggles only the grid settings panel; any grid lines already drawn stay as they are.
        /// </summary>
        private void showGridBtn_Click(object sender, RoutedEventArgs e)
        {
            if (gridLineSP.Visibility == Visibility.Visible)
                gridLineSP.Visibility = Visibility.Collapsed;
            else
                gridLineSP.Visibility = Visibility.Visible;
            updateFeatureRowHeight();
        }

        /// <summary>
        /// Return in a grid box applies the grid. Any exception from enableGridLines, such as text
        /// that is not an integer, clears the grid instead and shows 0 in both boxes.
        /// </summary>
        private void gridTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    enableGridLines();
                }
                catch (System.Exception)
                {
                    disableGridLines();
                }
            }
        }

        /// <summary>
        /// Same apply-or-clear logic as the Return key path in gridTB_KeyDown.
        /// </summary>
        private void applyGrid_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                enableGridLines();
            }
            catch (System.Exception)
            {
                disableGridLines();
            }
        }

        private void disableGrid_Click(object sender, RoutedEventArgs e)
        {
            disableGridLines();
        }

        /// <summary>
        /// Throws if either grid box does not parse as an integer; gridTB_KeyDown and
        /// applyGrid_Click catch this and clear the grid.
        /// </summary>
        private void enableGridLines()
        {
            // Existing lines are removed first, so a successful call never draws a second grid
            // over the first, and a failure further down leaves no grid on screen.
            _displayPanel.removeGridLines();

            _gridHDist = Convert.ToInt32(gridHorzTB.Text);
            _gridVDist = Convert.ToInt32(gridVertTB.Text);
            // The combo's index is used directly as an index into _availableBrushes, so the two
            // must list the colours in the same order.
            _gridBrush = _availableBrushes[GridColourCB.SelectedIndex];

            // Both spacings zero means no grid: the boxes are rewritten with the parsed values and
            // addGridLines is not called.
            if ((_gridHDist == 0) && (_gridVDist == 0))
            {
                gridHorzTB.Text = _gridHDist.ToString();
                gridVertTB.Text = _gridVDist.ToString();
            }
            else
            {
                // A nonzero spacing below 10, negative values included, is raised to 10, so 3
                // becomes 10 and -4 becomes 10. A zero spacing stays zero and is passed through,
                // so input 3 and 0 gives addGridLines(10, 0, brush).
                if (_gridHDist != 0)
                {
                    if (_gridHDist < 10)
                        _gridHDist = 10;

                    gridHorzTB.Text = _gridHDist.ToString();

                }

                if (_gridVDist != 0)
                {
                    if (_gridVDist < 10)
                        _gridVDist = 10;

                    gridVertTB.Text = _gridVDist.ToString();
                }

                _displayPanel.addGridLines(_gridHDist, _gridVDist, _gridBrush);
            }
        }

       /// <summary>
       /// Resets both spacings to 0, which makes getGridSettings report no grid, shows 0 in the
       /// boxes and removes the lines. Off the UI thread it runs itself again through a synchronous
       /// Dispatcher.Invoke, so the caller waits until the grid is gone.
       /// </summary>
       private void disableGridLines()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                _gridHDist = 0;
                _gridVDist = 0;

                gridHorzTB.Text = _gridHDist.ToString();
                gridVertTB.Text = _gridVDist.ToString();

                _displayPanel.removeGridLines();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new disableGridLinesDelegate(disableGridLines));
            }
        }

        /// <summary>
        /// Returns the last applied spacings and brush. After a clear both spacings read 0, while
        /// the brush keeps its last value because disableGridLines does not touch it.
        /// </summary>
        public void getGridSettings(ref int hDist, ref int vDist, ref SolidColorBrush brush)
        {
            hDist = _gridHDist;
            vDist = _gridVDist;
            brush = _gridBrush;
        }

        /// <summary>
        /// Stores the settings, selects the combo entry for the given brush, fills the boxes and
        /// then applies them through enableGridLines.
        /// </summary>
        public void setGridSettings(int hDist, int vDist, SolidColorBrush brush)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                _gridHDist = hDist;
                _gridVDist = vDist;
                _gridBrush = brush;

                // The loop compares with ==, which for SolidColorBrush is reference equality, so
                // only the very same brush instance selects a combo entry, by way of the name at
                // the matching index.
                if (_availableBrushes.Contains(_gridBrush))
                {
                    for (int i = 0; i < _availableBrushes.Count(); i++)
                    {
                        if (_availableBrushes[i] == _gridBrush)
                            GridColourCB.SelectedItem = _availableBrushNames[i];
                    }
                }

                gridHorzTB.Text = _gridHDist.ToString();
                gridVertTB.Text = _gridVDist.ToString();

                // enableGridLines reads the boxes again and takes the brush from the combo's
                // selection, so the raise to 10 applies here too, and a brush not found in
                // _availableBrushes gives way to the combo's current choice. Exceptions from
                // enableGridLines are not caught here and reach the caller.
                enableGridLines();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setGridSettingsDelegate(setGridSettings), hDist, vDist, brush);
            }
        }

        /// <summary>
        /// Each count is the number of markers of that kind currently registered; valid marker
        /// indices for the getters below run from 0 to count - 1.
        /// </summary>
        public int getLineMarkerCount()
        {
            return _imageLineMarkerList.Count;
        }

        public int getEllipseMarkerCount()
        {
            return _imageEllipseMarkerList.Count;
        }

        public int getTextMarkerCount()
        {
            return _imageTextMarkerList.Count;
        }

        /// <summary>
        /// Finds the marker by counting keys in the collection's enumeration order until the count
        /// equals marker, then copies the line's two end points from the display panel. An index
        /// outside 0..count-1 matches no key and leaves x1 and x2 as passed in. The index is a
        /// position in that order, not a stable id, so adding or removing markers can shift it.
        /// Unlike the colour and text getters, it does not switch to the UI thread itself.
        /// </summary>
        public void getLineMarkerPosition(int marker, ref Point x1, ref Point x2)
        {
            int count = 0;
            double t_x1;
            double t_y1;
            double t_x2;
            double t_y2;
            foreach (object key in _imageLineMarkerList.Keys)
            {
                if (count == marker)
                {
                    // The temporaries are set before the call because they are passed by ref, and
                    // C# requires a ref argument to be definitely assigned.
                    t_x1 = 0.0;
                    t_y1 = 0.0;
                    t_x2 = 0.0;
                    t_y2 = 0.0;
                    _displayPanel.getLine((uint)_imageLineMarkerList[key], ref t_x1, ref t_y1, ref t_x2, ref t_y2);

                    x1.X = t_x1;
                    x1.Y = t_y1;
                    x2.X = t_x2;
                    x2.Y = t_y2;

                    break;
                }
                count++;
            }
        }

        /// <summary>
        /// Same index walk over the ellipse collection. Position and size come from the panel's
        /// getRoi, and pos, width and height stay unchanged when no marker has that index.
        /// </summary>
        public void getEllipseMarkerPosition(int marker, ref Point pos, ref double width, ref double height)
        {
            int count = 0;
            double t_x;
            double t_y;
            double t_width;
            double t_height;
            foreach (object key in _imageEllipseMarkerList.Keys)
            {
                if (count == marker)
                {
                    t_x = 0.0;
                    t_y = 0.0;
                    t_width = 0.0;
                    t_height = 0.0;
                    _displayPanel.getRoi((uint)_imageEllipseMarkerList[key], ref t_x, ref t_y, ref t_width, ref t_height);

                    pos.X = t_x;
                    pos.Y = t_y;
                    width = t_width;
                    height = t_height;

                    break;
                }
                count++;
            }
        }

        /// <summary>
        /// Text markers are stored as ROIs too, so the same getRoi call returns their box.
        /// </summary>
        public void getTextMarkerPosition(int marker, ref Point pos, ref double width, ref double height)
        {
            int count = 0;
            double t_x;
            double t_y;
            double t_width;
            double t_height;
            foreach (object key in _imageTextMarkerList.Keys)
            {
                if (count == marker)
                {
                    t_x = 0.0;
                    t_y = 0.0;
                    t_width = 0.0;
                    t_height = 0.0;
                    _displayPanel.getRoi((uint)_imageTextMarkerList[key], ref t_x, ref t_y, ref t_width, ref t_height);

                    pos.X = t_x;
                    pos.Y = t_y;
                    width = t_width;
                    height = t_height;

                    break;
                }
                count++;
            }
        }

        /// <summary>
        /// Same walk as getLineMarkerPosition, but it reads through the panel's getLineRaw instead
        /// of getLine.
        /// </summary>
        private void getLineMarkerPositionRaw(int marker, ref Point x1, ref Point x2)
        {
            int count = 0;
            double t_x1;
            double t_y1;
            double t_x2;
            double t_y2;
            foreach (object key in _imageLineMarkerList.Keys)
            {
                if (count == marker)
                {
                    t_x1 = 0.0;
                    t_y1 = 0.0;
                    t_x2 = 0.0;
                    t_y2 = 0.0;
                    _displayPanel.getLineRaw((uint)_imageLineMarkerList[key], ref t_x1, ref t_y1, ref t_x2, ref t_y2);

                    x1.X = t_x1;
                    x1.Y = t_y1;
                    x2.X = t_x2;
                    x2.Y = t_y2;

                    break;
                }
                count++;
            }
        }

        /// <summary>
        /// Raw counterpart of getEllipseMarkerPosition, reading through getRoiRaw.
        /// </summary>
        public void getEllipseMarkerPositionRaw(int marker, ref Point pos, ref double width, ref double height)
        {
            int count = 0;
            double t_x;
            double t_y;
            double t_width;
            double t_height;
            foreach (object key in _imageEllipseMarkerList.Keys)
            {
                if (count == marker)
                {
                    t_x = 0.0;
                    t_y = 0.0;
                    t_width = 0.0;
                    t_height = 0.0;
                    _displayPanel.getRoiRaw((uint)_imageEllipseMarkerList[key], ref t_x, ref t_y, ref t_width, ref t_height);

                    pos.X = t_x;
                    pos.Y = t_y;
                    width = t_width;
                    height = t_height;

                    break;
                }
                count++;
            }
        }

        /// <summary>
        /// Raw counterpart of getTextMarkerPosition, reading through getRoiRaw.
        /// </summary>
        public void getTextMarkerPositionRaw(int marker, ref Point pos, ref double width, ref double height)
        {
            int count = 0;
            double t_x;
            double t_y;
            double t_width;
            double t_height;
            foreach (object key in _imageTextMarkerList.Keys)
            {
                if (count == marker)
                {
                    t_x = 0.0;
                    t_y = 0.0;
                    t_width = 0.0;
                    t_height = 0.0;
                    _displayPanel.getRoiRaw((uint)_imageTextMarkerList[key], ref t_x, ref t_y, ref t_width, ref t_height);

                    pos.X = t_x;
                    pos.Y = t_y;
                    width = t_width;
                    height = t_height;

                    break;
                }
                count++;
            }
        }

        /// <summary>
        /// Walks the text collection to the index and asks the panel for that element's text. When
        /// no key matches, the method returns the value text was initialised with. From another
        /// thread the call runs on the UI thread, and Invoke's object result is cast back to
        /// string.
        /// </summary>
        public string getTextMarkerText(int marker)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                string text = "";
                int count = 0;
                foreach (object key in _imageTextMarkerList.Keys)
                {
                    if (count == marker)
                    {
                        string t_text = "";
                        _displayPanel.getRoiText((uint)_imageTextMarkerList[key], ref t_text);
                        text = t_text;
                        break;
                    }
                    count++;
                }
                return text;
            }
            else
            {
                return (string)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getTextMarkerTextDelegate(getTextMarkerText), marker);
            }
            
        }

        /// <summary>
        /// The colour getters share one pattern: walk the collection to the index, ask the panel
        /// for that element's colour, and return a default Color when the index matches nothing.
        /// Dispatcher.Invoke returns object, so a marshalled result is unboxed to Color.
        /// </summary>
        public Color getLineMarkerColor(int marker)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                Color color = new Color();
                int count = 0;
                foreach (object key in _imageLineMarkerList.Keys)
                {
                    if (count == marker)
                    {
                        _displayPanel.getLineColor((uint)_imageLineMarkerList[key], ref color);
                        break;
                    }
                    count++;
                }
                return color;
            }
            else
            {
                return (Color)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getLineMarkerColorDelegate(getLineMarkerColor), marker);
            }
        }

        /// <summary>
        /// Ellipse colour comes from the panel's ROI colour for the id stored at that index.
        /// </summary>
        public Color getEllipseMarkerColor(int marker)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                Color color = new Color();
                int count = 0;
                foreach (object key in _imageEllipseMarkerList.Keys)
                {
                    if (count == marker)
                    {
                        _displayPanel.getRoiColor((uint)_imageEllipseMarkerList[key], ref color);
                        break;
                    }
                    count++;
                }
                return color;
            }
            else
            {
                return (Color)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getEllipseMarkerColorDelegate(getEllipseMarkerColor), marker);
            }
        }

        /// <summary>
        /// Text markers use the same ROI colour lookup as ellipses.
        /// </summary>
        public Color getTextMarkerColor(int marker)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                Color color = new Color();
                int count = 0;
                foreach (object key in _imageTextMarkerList.Keys)
                {
                    if (count == marker)
                    {
                        _displayPanel.getRoiColor((uint)_imageTextMarkerList[key], ref color);
                        break;
                    }
                    count++;
                }
                return color;
            }
            else
            {
                return (Color)this.Dispatcher.Invoke(DispatcherPriority.Normal, new getTextMarkerColorDelegate(getTextMarkerColor), marker);
            }
        }

        /// <summary>
        /// Adds a line by claiming the first unchecked CheckBox in lineMarkerSP whose Foreground
        /// colour equals color. If every box of that colour is already checked, or no box has it,
        /// nothing is added and no error is raised. Setting IsChecked in code raises no Click, so
        /// markerCB_Click does not run, and this method creates and registers the line itself.
        /// Unchecking that box later removes the line through markerCB_Click.
        /// </summary>
        public void addLineMarker(Point x1, Point x2, Color color)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                uint id;

                foreach (Control c in lineMarkerSP.Children)
                {
                    if (c is CheckBox)
                    {
                        // Every CheckBox in the panel needs a SolidColorBrush Foreground, or this
                        // cast throws.
                        SolidColorBrush brush = (SolidColorBrush)((CheckBox)c).Foreground;
                        if (brush.Color == color)
                        {
                            if (((CheckBox)c).IsChecked == false)
                            {
                                ((CheckBox)c).IsChecked = true;
                                id = _displayPanel.addLine();
                                _displayPanel.setLine(id, x1.X, x1.Y, x2.X, x2.Y, (SolidColorBrush)((CheckBox)c).Foreground);
                                // SelectedItem is unboxed to int, so ThicknessCB must hold int
                                // items and have one selected.
                                _displayPanel.setLineStrokeThickness(id, (int)ThicknessCB.SelectedItem);
                                _displayPanel.setLineVisible(id, true);

                                // The CheckBox is the key, giving at most one line per box;
                                // markerCB_Click and removeAllImageMarkers use it later to find
                                // the panel id.
                                _imageLineMarkerList.Add((CheckBox)c, id);

                                break; // leave loop over checkboxes
                            }
                        }
                    }
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new addLineMarkerDelegate(addLineMarker), x1, x2, color);
            }
        }

        /// <summary>
        /// Same claim-a-checkbox scheme as addLineMarker, for ellipses in ellipseMarkerSP. pos,
        /// width and height go straight to setRoi instead of the default box that circleCB_Click
        /// picks.
        /// </summary>
        public void addEllipseMarker(Point pos, double width, double height, Color color)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                uint id;

                foreach (Control c in ellipseMarkerSP.Children)
                {
                    if (c is CheckBox)
                    {
                        SolidColorBrush brush = (SolidColorBrush)((CheckBox)c).Foreground;
                        if (brush.Color == color)
                        {
                            if (((CheckBox)c).IsChecked == false)
                            {
                                ((CheckBox)c).IsChecked = true;
                                id = _displayPanel.addEllipse();
                                _displayPanel.setRoi(id, pos.X, pos.Y, width, height, (SolidColorBrush)((CheckBox)c).Foreground);
                                _displayPanel.setCircleStrokeThickness(id, (int)ThicknessCB.SelectedItem);
                                _displayPanel.setRoiVisible(id, true);

                                _imageEllipseMarkerList.Add((CheckBox)c, id);

                                break; // leave loop over checkboxes
                            }
                        }
                    }
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new addEllipseMarkerDelegate(addEllipseMarker), pos, width, height, color);
            }
        }

        /// <summary>
        /// Same scheme for text markers in textMarkerSP. Unlike lines and ellipses, no stroke
        /// thickness is set, and the given text is stored with setRoiText.
        /// </summary>
        public void addTextMarker(Point pos, double width, double height, string text, Color color)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                uint id;

                foreach (Control c in textMarkerSP.Children)
                {
                    if (c is CheckBox)
                    {
                        SolidColorBrush brush = (SolidColorBrush)((CheckBox)c).Foreground;
                        if (brush.Color == color)
                        {
                            if (((CheckBox)c).IsChecked == false)
                            {
                                ((CheckBox)c).IsChecked = true;
                                id = _displayPanel.addTextBlock();
                                _displayPanel.setRoi(id, pos.X, pos.Y, width, height, (SolidColorBrush)((CheckBox)c).Foreground);
                                _displayPanel.setRoiText(id, text);
                                _displayPanel.setRoiVisible(id, true);

                                _imageTextMarkerList.Add((CheckBox)c, id);

                                break; // leave loop over checkboxes
                            }
                        }
                    }
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new addTextMarkerDelegate(addTextMarker), pos, width, height, text, color);
            }
        }

        /// <summary>
        /// Toggles the marker panel and updates the feature row height.
        /// </summary>
        private void imageMarkerBtn_Click(object sender, RoutedEventArgs e)
        {
            if (imageMarkerSP.Visibility == Visibility.Visible)
                imageMarkerSP.Visibility = Visibility.Collapsed;
            else
                imageMarkerSP.Visibility = Visibility.Visible;
            updateFeatureRowHeight();
        }

        /// <summary>
        /// Handles a user toggle of an ellipse checkbox. Checking creates an ellipse with a default
        /// box of 20, 20, 100, 100, which needs 20 + 100 + 1 = 121 pixels in each direction. A
        /// smaller image gets a square of its smaller side at the origin, so 640 x 100 gives 0, 0,
        /// 100, 100. Unchecking removes the ellipse only if this box has one registered.
        /// </summary>
        private void circleCB_Click(object sender, RoutedEventArgs e)
        {
            uint id;

            if (((CheckBox)sender).IsChecked == true)
            {
                id = _displayPanel.addEllipse();
                if ((_imgWidthSource < (20 + 100 + 1)) || (_imgHeightSource < (20 + 100 + 1)))
                {
                    if (_imgWidthSource < _imgHeightSource)
                    {
                        _displayPanel.setRoi(id, 0, 0, _imgWidthSource, _imgWidthSource, (SolidColorBrush)((CheckBox)sender).Foreground);
                    }
                    else
                    {
                        _displayPanel.setRoi(id, 0, 0, _imgHeightSource, _imgHeightSource, (SolidColorBrush)((CheckBox)sender).Foreground);
                    }
                }
                else
                {
                    _displayPanel.setRoi(id, 20, 20, 100, 100, (SolidColorBrush)((CheckBox)sender).Foreground);
                }
                _displayPanel.setCircleStrokeThickness(id, (int)ThicknessCB.SelectedItem);
                _displayPanel.setRoiVisible(id, true);

                _imageEllipseMarkerList.Add(sender, id);
            }
            else
            {
                if (_imageEllipseMarkerList.Contains(sender))
                {
                    _displayPanel.removeEllipse((uint)_imageEllipseMarkerList[sender]);
                    _imageEllipseMarkerList.Remove(sender);
                }
            }
        }

        /// <summary>
        /// Checking places a horizontal line at half the source height, inset 20 pixels at each
        /// end, so 640 x 480 gives (20, 240) to (620, 240). Images narrower than 100 get a line
        /// across the full width.
        /// </summary>
        private void markerCB_Click(object sender, RoutedEventArgs e)
        {
            uint id;

            if (((CheckBox)sender).IsChecked == true)
            {
                id = _displayPanel.addLine();

                if (_imgWidthSource < 100)
                {
                    _displayPanel.setLine(id, 0, (_imgHeightSource / 2), _imgWidthSource, (_imgHeightSource / 2), (SolidColorBrush)((CheckBox)sender).Foreground);
                }
                else
                {
                    _displayPanel.setLine(id, 20, (_imgHeightSource / 2), _imgWidthSource - 20, (_imgHeightSource / 2), (SolidColorBrush)((CheckBox)sender).Foreground);
                }
                
                _displayPanel.setLineStrokeThickness(id, (int)ThicknessCB.SelectedItem);
                _displayPanel.setLineVisible(id, true);

                _imageLineMarkerList.Add(sender, id);
            }
            else
            {
                if (_imageLineMarkerList.Contains(sender))
                {
                    _displayPanel.removeLine((uint)_imageLineMarkerList[sender]);
                    _imageLineMarkerList.Remove(sender);
                }
            }
        }

        /// <summary>
        /// For text, setRoi gets 20, 20, 160 and 40 only when the image is at least 161 wide and
        /// 121 high. Otherwise it gets a square of the smaller side at the origin, as for ellipses.
        /// No stroke thickness is set for text.
        /// </summary>
        private void textCB_Click(object sender, RoutedEventArgs e)
        {
            uint id;

            if (((CheckBox)sender).IsChecked == true)
            {
                id = _displayPanel.addTextBlock();
                if ((_imgWidthSource < (20 + 140 + 1)) || (_imgHeightSource < (20 + 100 + 1)))
                {
                    if (_imgWidthSource < _imgHeightSource)
                    {
                        _displayPanel.setRoi(id, 0, 0, _imgWidthSource, _imgWidthSource, (SolidColorBrush)((CheckBox)sender).Foreground);
                    }
                    else
                    {
                        _displayPanel.setRoi(id, 0, 0, _imgHeightSource, _imgHeightSource, (SolidColorBrush)((CheckBox)sender).Foreground);
                    }
                }
                else
                {
                    _displayPanel.setRoi(id, 20, 20, 20 + 140, 20 + 20, (SolidColorBrush)((CheckBox)sender).Foreground);
                }
                _displayPanel.setRoiVisible(id, true);

                _imageTextMarkerList.Add(sender, id);
            }
            else
            {
                if (_imageTextMarkerList.Contains(sender))
                {
                    _displayPanel.removeTextBlock((uint)_imageTextMarkerList[sender]);
                    _imageTextMarkerList.Remove(sender);
                }
            }
        }

        private void removeMarker_Click(object sender, RoutedEventArgs e)
        {
            removeAllImageMarkers();
        }

        /// <summary>
        /// Clears every marker. CheckAccess and the lambda marshal to the UI thread synchronously,
        /// like the explicit thread checks elsewhere. The checkboxes are unchecked first, but that
        /// raises no Click, so the per-box handlers remove nothing. The loops below delete each
        /// registered id from the panel and then empty each collection. Ellipse and text ids are
        /// removed with removeROI, not with the removeEllipse and removeTextBlock calls the
        /// handlers use.
        /// </summary>
        private void removeAllImageMarkers()
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)(() => removeAllImageMarkers()));
                return;
            }

            foreach (FrameworkElement c in lineMarkerSP.Children)
            {
                if (c is CheckBox)
                {
                    ((CheckBox)c).IsChecked = false;
                }
            }

            foreach (FrameworkElement c in ellipseMarkerSP.Children)
            {
                if (c is CheckBox)
                {
                    ((CheckBox)c).IsChecked = false;
                }
            }

            foreach (FrameworkElement c in textMarkerSP.Children)
            {
                if (c is CheckBox)
                {
                    ((CheckBox)c).IsChecked = false;
                }
            }

            foreach (object key in _imageLineMarkerList.Keys)
            {
                _displayPanel.removeLine((uint)_imageLineMarkerList[key]);
            }
            _imageLineMarkerList.Clear();

            foreach (object key in _imageEllipseMarkerList.Keys)
            {
                _displayPanel.removeROI((uint)_imageEllipseMarkerList[key]);
            }
            _imageEllipseMarkerList.Clear();

            foreach (object key in _imageTextMarkerList.Keys)
            {
                _displayPanel.removeROI((uint)_imageTextMarkerList[key]);
            }
            _imageTextMarkerList.Clear();
        }

        /// <summary>
        /// Swaps the open and close buttons and sets the toolbar column to Auto width or to 0,
        /// which hides the toolbar while leaving it in the layout. It sets controls directly and
        /// has no thread check, so it must be called on the UI thread.
        /// </summary>
        public void showToolBar(bool value)
        {
            if (value == true)
            {
                openToolBarBtn.Visibility = Visibility.Collapsed;
                closeToolBarBtn.Visibility = Visibility.Visible;
                ToolBarColumn.Width = GridLength.Auto;
            }
            else
            {
                openToolBarBtn.Visibility = Visibility.Visible;
                closeToolBarBtn.Visibility = Visibility.Collapsed;
                ToolBarColumn.Width = new GridLength(0);
            }
        }

        private void closeToolBar_Click(object sender, RoutedEventArgs e)
        {
            showToolBar(false);
        }

        private void openToolBar_Click(object sender, RoutedEventArgs e)
        {
            showToolBar(true);
        }

        /// <summary>
        /// A mouse press on a ROI raises windowSelected with this display's id, mode and window
        /// kind, so a press on a marker also selects the window. This is skipped in playback mode.
        /// </summary>
        private void _displayPanel_roiMouseDown(object sender, EventArgs e)
        {
            if (_displayMode != Mode.PLAYBACK)
            {
                SelectionArgs args = new SelectionArgs(DisplayID, DisplayMode, IsExternalWindow);
                windowSelected(this, args);
            }
        }

        /// <summary>
        /// Each close button below collapses its feature panel and calls updateFeatureRowHeight so
        /// the row fits the panels still shown.
        /// </summary>
        private void zoomClose_Click(object sender, RoutedEventArgs e)
        {
            zoomSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        private void brightnessClose_Click(object sender, RoutedEventArgs e)
        {
            brightnessSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        private void contrastClose_Click(object sender, RoutedEventArgs e)
        {
            contrastSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        private void gammaClose_Click(object sender, RoutedEventArgs e)
        {
            gammaSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        private void bayerClose_Click(object sender, RoutedEventArgs e)
        {
            bayerSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        private void commentClose_Click(object sender, RoutedEventArgs e)
        {
            commentSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        private void markerClose_Click(object sender, RoutedEventArgs e)
        {
            imageMarkerSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        private void gridClose_Click(object sender, RoutedEventArgs e)
        {
            gridLineSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }
        
        private void closeColorPicker_Click(object sender, RoutedEventArgs e)
        {
            colorPickerSP.Visibility = Visibility.Collapsed;
            updateFeatureRowHeight();
        }

        /// <summary>
        /// Stores the mode and selects the same index in ColorModeCB. A change of selection raises
        /// ColorModeCB_SelectionChanged, which stores the mode again and redraws in playback. The
        /// same number is both the combo position and the stored mode, so the combo items must
        /// follow the mode numbering.
        /// </summary>
        public void setColorMode(int mode)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                _currentColorMode = mode;
                ColorModeCB.SelectedIndex = mode;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setColorModeDelegate(setColorMode), mode);
            }
        }

        public int getColorMode()
        {
            return _currentColorMode;
        }

        /// <summary>
        /// Redraws only in playback, and only when _currentSourcePointer is non-null. Any exception
        /// is swallowed, and the new mode stays stored even if drawing failed.
        /// </summary>
        private void ColorModeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                _currentColorMode = ColorModeCB.SelectedIndex;

                if (_displayMode == Mode.PLAYBACK)
                {
                    if (_currentSourcePointer != IntPtr.Zero)
                    {
                        setPicture(_currentSourcePointer, 0);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Unlike setColorMode, this has no thread check and updates no control. In playback the
        /// current buffer is redrawn at once, and exceptions from setPicture are not caught here.
        /// </summary>
        public void setBayerInterpolationMode(int mode)
        {
            _currentBayerInterpolationMode = mode;

            if (_displayMode == Mode.PLAYBACK)
            {
                if (_currentSourcePointer != IntPtr.Zero)
                {
                    setPicture(_currentSourcePointer, 0);
                }
            }
        }

        /// <summary>
        /// The flip state holds one direction at a time: this button toggles between 2 and 0, and
        /// the vertical one toggles between 1 and 0. Pressing horizontal while vertical is active
        /// (1) sets 2, which replaces vertical rather than adding to it. The popup then closes, and
        /// in playback the current buffer is redrawn.
        /// </summary>
        private void flipHorzBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_currentFlipDirection == 2)
                _currentFlipDirection = 0;
            else
                _currentFlipDirection = 2;

            FlipPopupWnd.IsOpen = false;

            if (_displayMode == Mode.PLAYBACK)
            {
                if (_currentSourcePointer != IntPtr.Zero)
                {
                    setPicture(_currentSourcePointer, 0);
                }
            }
        }

        /// <summary>
        /// Vertical counterpart: 1 goes back to 0, and any other value becomes 1.
        /// </summary>
        private void flipVertBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_currentFlipDirection == 1)
                _currentFlipDirection = 0;
            else
                _currentFlipDirection = 1;

            FlipPopupWnd.IsOpen = false;

            if (_displayMode == Mode.PLAYBACK)
            {
                if (_currentSourcePointer != IntPtr.Zero)
                {
                    setPicture(_currentSourcePointer, 0);
                }
            }
        }

        /// <summary>
        /// Toggles the flip popup; the flip buttons close it again after a choice.
        /// </summary>
        private void flipBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FlipPopupWnd.IsOpen)
                FlipPopupWnd.IsOpen = false;
            else
                FlipPopupWnd.IsOpen = true;
        }

        /// <summary>
        /// Closes the flip popup for callers on any thread, running on the UI thread through
        /// Invoke. It does nothing if the popup is already closed.
        /// </summary>
        private void closeFlipPopupWindow()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (FlipPopupWnd.IsOpen)
                    FlipPopupWnd.IsOpen = false;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new closeFlipPopupWindowDelegate(closeFlipPopupWindow));  
            }
        }

        private void closeFlipBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FlipPopupWnd.IsOpen)
                FlipPopupWnd.IsOpen = false;
        }

        /// <summary>
        /// Only stores the method; nothing is redrawn here.
        /// </summary>
        public void setInterpolationMethod(INTERPOLATION_METHOD method)
        {
            _interpolationMethod = method;
        }

        public INTERPOLATION_METHOD getInterpolationMethod()
        {
            return _interpolationMethod;
        }

        /// <summary>
        /// Refits the image through FitToWindow with the flags true and false.
        /// </summary>
        private void resetZoomBtn_Click(object sender, RoutedEventArgs e)
        {
            FitToWindow(true, false);
        }
    }
}
