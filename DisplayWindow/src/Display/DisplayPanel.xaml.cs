/*
 * Shows an image-sized panel and overlays user-editable rectangles, ellipses, text blocks, lines
 * and grid lines on glassCanvas. Every shape's geometry is kept in pixel coordinates of the
 * currently displayed, possibly rotated, image, and is drawn scaled by the ratio of the control's
 * actual size to that image size. The add methods hand out IDs from one shared counter, and the
 * set, get and remove methods find shapes by a linear search on those IDs. Per-shape mouse
 * handlers run a hover, press, drag and release cycle that ends by raising lineMouseUp or
 * roiMouseUp with rounded coordinates. convertRectangle and convertLine translate between the
 * caller's unrotated source-image frame and the internal frame for the rotation chosen by
 * turnImage. setCurrentImageSize has to run before shapes are positioned, because every zoom rate
 * divides by the current image size.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DisplayWindow;

namespace Display
{
    /// <summary>
    /// Interaction logic for DisplayPanel.xaml
    /// </summary>
    public partial class DisplayPanel : UserControl
    {
        //*************************************************************************
        // Constructor
        //*************************************************************************
        #region DisplayPanel

        public DisplayPanel()
        {
            // Builds the XAML-declared elements, including glassCanvas and DisplayGrid, which the
            // rest of the class uses, so this call has to come first.
            InitializeComponent();
            // The control starts in the Default display type, so the conversion methods only clamp
            // and do not rotate until turnImage picks another type.
            _currentDisplayType = ((int)DisplayType.Default);
            // One list holds every rectangle, ellipse and text block, so all ROI lookups by ID
            // search the same list whatever the shape's style.
            _availableROIs = new List<CRectGeometry>();
            _availableLines = new List<CLine>();
            _availableGridLines = new List<CLine>();
        }

        #endregion

        //*************************************************************************
        // declaration
        //*************************************************************************
        #region declarationGrid
        //Type
        public enum ROI_MOVE_DIRECTION
        {
            /// <summary>
            /// Set by checkMouseOverROI while the pointer hovers and read by roi_MouseMove during a
            /// drag. NONE stops roi_MouseDown from starting a drag; ALL means translate without
            /// resizing; the other values name the edge or corner being dragged.
            /// </summary>
            LEFT = 0,
            TOP = 1,
            RIGHT = 2,
            BOTTOM = 3,
            TOPLEFT = 4,
            TOPRIGHT = 5,
            BOTTOMLEFT = 6,
            BOTTOMRIGHT = 7,
            NONE = 8,
            ALL = 9
        }

        /// <summary>
        /// Set by the hover branch of _line_MouseMove. RESIZE_LEFT moves the first endpoint
        /// (_point1), RESIZE_RIGHT the second (_point2), MOVE shifts both, and NONE stops
        /// _line_MouseDown from starting a drag.
        /// </summary>
        public enum LINE_MOVE_DIRECTION
        {
            RESIZE_LEFT = 0, 
            RESIZE_RIGHT = 1, 
            NONE = 2,
            MOVE = 3
        }

        /// <summary>
        /// One counter serves ROIs, ellipses, text blocks and lines, so IDs stay distinct across
        /// both lists. It is incremented before use, so the first ID returned is 1.
        /// </summary>
        private uint _IDCounter = 0;

        /// <summary>
        /// During a line drag, holds the line's endpoints in image coordinates as of the previous
        /// mouse event. Each move is applied as a delta from this value.
        /// </summary>
        private Line _linePosition;

        /// <summary>
        /// ROI counterpart of _linePosition: the rectangle in image coordinates as of the previous
        /// drag event.
        /// </summary>
        private Rect _roiPosition = Rect.Empty;
        /// <summary>
        /// Canvas-space pointer position of the previous drag event. Both line drags and ROI drags
        /// share it, so only one drag can be in progress at a time.
        /// </summary>
        private Point _anchorPoint;
        private Point _currentPoint;

        /// <summary>
        /// Hover results that decide what a following press does; each stays NONE when the pointer
        /// is over nothing draggable.
        /// </summary>
        private ROI_MOVE_DIRECTION _roiMoveDirection = ROI_MOVE_DIRECTION.NONE;
        private LINE_MOVE_DIRECTION _lineMoveDirection = LINE_MOVE_DIRECTION.NONE;
        
        /// <summary>
        /// Shared by line and ROI drags. It is set on press and cleared on release, and while it is
        /// true the hover hit-testing is skipped so the drag mode cannot change mid-drag.
        /// </summary>
        private bool _isInDrag = false;
        /// <summary>
        /// DisplayType value stored as an int; it is passed to convertRectangle and convertLine to
        /// choose the rotation.
        /// </summary>
        private int _currentDisplayType;

        /// <summary>
        /// Adds a grid in image coordinates: vertical lines every vDistance pixels along X and
        /// horizontal lines every hDistance pixels along Y. Lines on the image border are not
        /// drawn, and a spacing below 2 skips that direction. Existing grid lines are not removed
        /// first, which is why turnImage and updateLine call removeGridLines before calling this.
        /// </summary>
        public void addGridLines(int hDistance, int vDistance, SolidColorBrush brush)
        {
            // The parameters are stored so that turnImage and updateLine can rebuild the grid at
            // the new image size.
            _gridHDist = hDistance;
            _gridVDist = vDistance;
            _gridBrush = brush;

            //culcurate current ratio
            double zoomRateX = (double)this.ActualWidth / (double)_currentImageWidth;
            // Screen pixels per image pixel; for example, an ActualHeight of 600 for an image 300
            // pixels high gives 2.0.
            double zoomRateY = (double)this.ActualHeight / (double)_currentImageHeight;

            // Example: image width 100 and vDistance 30 give vertical lines at x = 30, 60 and 90.
            // A line at 0 is not drawn because i starts at vDistance, and 100 is excluded by the
            // strict less-than.
            if (vDistance >= 2)
            {
                for (int i = vDistance; i < _currentImageWidth; i += vDistance)
                {
                    CLine addLine = new CLine();
                    // Spans the full image height at x = i, in image coordinates rather than
                    // canvas pixels.
                    addLine.setLine(i, 0.0, i, _currentImageHeight);
                    addLine._line.StrokeThickness = 1;
                    addLine._line.Stroke = brush;
                    addLine._line.Visibility = Visibility.Visible;
                    // Drawn with the zoom rates above. Grid lines pass false as the third
                    // argument, while the drag and setLine paths pass true.
                    addLine.drawLine(zoomRateX, zoomRateY, false);
                    // Registered in the grid list before being added to the canvas, so
                    // removeGridLines can later detach every grid line it added.
                    _availableGridLines.Add(addLine);
                    addLine.addToPanel(glassCanvas);
                }
            }

            if (hDistance >= 2)
            {
                // Example: image height 50 and hDistance 20 give horizontal lines at y = 20 and
                // 40.
                for (int i = hDistance; i < _currentImageHeight; i += hDistance)
                {
                    CLine addLine = new CLine();
                    addLine.setLine(0.0, i, _currentImageWidth, i);
                    addLine._line.StrokeThickness = 1;
                    addLine._line.Stroke = brush;
                    addLine._line.Visibility = Visibility.Visible;
                    addLine.drawLine(zoomRateX, zoomRateY, false);
                    _availableGridLines.Add(addLine);
                    addLine.addToPanel(glassCanvas);
                }
            }
        }

        /// <summary>
        /// Detaches grid lines from glassCanvas one by one from the front until the list is empty.
        /// turnImage and updateLine check for an empty list to decide whether a grid exists. The
        /// stored spacing and brush are kept.
        /// </summary>
        public void removeGridLines()
        {
            while (_availableGridLines.Count != 0)
            {
                _availableGridLines[0].removeFromPanel(glassCanvas);
                _availableGridLines[0] = null;
                _availableGridLines.RemoveAt(0);
            }
        }

        /// <summary>
        /// Creates a rectangle ROI with a tooltip, gives it the next ID, and attaches the four
        /// mouse handlers that all ROIs share. The returned ID is the key for every later set, get
        /// and remove call. No position is set here; setRoi places the shape.
        /// </summary>
        public uint addROI(string tooltip)
        {
            CRectGeometry newROI = new CRectGeometry(CRectGeometry.STYLE.RECTANGLE, glassCanvas);
            _IDCounter++;
            newROI.ID = (int)_IDCounter;
            newROI.setTooTip(tooltip);
            // All ROIs share these handlers. The hover branch of roi_MouseMove finds the ROI under
            // the pointer by hit-testing, not from the sender.
            newROI.MouseDown += new EventHandler<MouseButtonEventArgs>(roi_MouseDown);
            newROI.MouseMove += new EventHandler<MouseEventArgs>(roi_MouseMove);
            newROI.MouseUp += new EventHandler<MouseButtonEventArgs>(roi_MouseUp);
            newROI.MouseLeave += new EventHandler<MouseEventArgs>(roi_MouseLeave);
            // Appended at the end. Hover tests run from last to first, so where ROIs overlap, the
            // one added most recently wins.
            _availableROIs.Add(newROI);
            newROI.addToPanel(glassCanvas);
            return _IDCounter;
        }

        /// <summary>
        /// Line counterpart of addROI. Unlike the ROI handlers, the line handlers compare the
        /// sender with each line's parts to find which line the pointer is over.
        /// </summary>
        public uint addLine()
        {
            CLine newLine = new CLine();
            _IDCounter++;
            newLine.ID = (int)_IDCounter;
            newLine.MouseLeave += new EventHandler<MouseEventArgs>(_line_MouseLeave);
            newLine.MouseMove += new EventHandler<MouseEventArgs>(_line_MouseMove);
            newLine.MouseUp += new EventHandler<MouseButtonEventArgs>(_line_MouseUp);
            newLine.MouseDown += new EventHandler<MouseButtonEventArgs>(_line_MouseDown);
            newLine.addToPanel(glassCanvas);
            _availableLines.Add(newLine);
            return _IDCounter;
        }

        #endregion 

        //*************************************************************************
        // Event Handle
        //*************************************************************************
        #region LineEvent

        void _line_MouseLeave(object sender, MouseEventArgs e)
        {
            // During a drag the pointer can leave the thin stroke while mouse capture still routes
            // events to the line. The mode and cursor are kept so the drag can continue.
            if (!_isInDrag)
            {
                _lineMoveDirection = LINE_MOVE_DIRECTION.NONE;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Raised once per finished line drag, with the endpoints rounded, converted to the
        /// source-image frame, and the ID of the dragged line.
        /// </summary>
        public event EventHandler<LineMouseUp> lineMouseUp;

        /// <summary>
        /// Ends a line drag. It releases capture, commits the last clamped endpoints to the line,
        /// and reports them in the external frame.
        /// </summary>
        private void _line_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isInDrag)
            {
                // Releases the capture taken in _line_MouseDown on the stroke, even if the drag
                // started on an endpoint handle.
                _currentSelectedLine._line.ReleaseMouseCapture();
                _isInDrag = false;
                e.Handled = true;

                // Commits the endpoints computed by the last move event. These are the clamped
                // values, not the raw pointer position.
                _currentSelectedLine.setLine(_tempX1, _tempY1, _tempX2, _tempY2);

                // Only the reported copies are rounded, before conversion, so the event carries
                // whole pixels while the stored line keeps its fractional values. For example,
                // 10.6 becomes 11.
                double adjX1 = Math.Round(_tempX1);
                double adjY1 = Math.Round(_tempY1);
                double adjX2 = Math.Round(_tempX2);
                double adjY2 = Math.Round(_tempY2);
                convertLine(1, _currentDisplayType, ref adjX1, ref adjY1, ref adjX2, ref adjY2);

                // The int casts do not lose anything here. The values were rounded, and
                // convertLine only adds or subtracts whole image sizes and clamps, so they stay
                // whole when the image sizes are whole.
                lineMouseUp(this, new LineMouseUp((int)adjX1, (int)adjY1, (int)adjX2, (int)adjY2, _currentSelectedLine.ID));
            }
        }

        /// <summary>
        /// In hover mode, finds which part of which line the pointer is over and sets the cursor
        /// and _lineMoveDirection. In drag mode, turns the pointer delta since the previous event
        /// into an image-pixel delta, applies it according to the mode, clamps the result to the
        /// image, and redraws.
        /// </summary>
        void _line_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isInDrag)
            {    
                // Every line visited becomes _currentSelectedLine, and the method returns on a
                // match. If nothing matches, the loop ends on index 0 with the mode at NONE, so a
                // following press does nothing.
                for (int i = _availableLines.Count - 1; i >= 0; i--)
                {
                    _currentSelectedLine = _availableLines[i];

                    if (sender == _currentSelectedLine._point1)
                    {
                        this.Cursor = Cursors.Cross;
                        _lineMoveDirection = LINE_MOVE_DIRECTION.RESIZE_LEFT;
                        return;
                    }

                    if (sender == _currentSelectedLine._point2)
                    {
                        this.Cursor = Cursors.Cross;
                        _lineMoveDirection = LINE_MOVE_DIRECTION.RESIZE_RIGHT;
                        return;
                    }

                    if (sender == _currentSelectedLine._line)
                    {
                        _lineMoveDirection = LINE_MOVE_DIRECTION.MOVE;
                        this.Cursor = Cursors.SizeAll;
                        return;
                    }

                    // Reached when the sender is none of this line's parts; the loop then goes on
                    // to earlier lines.
                    this.Cursor = Cursors.Arrow;
                    _lineMoveDirection = LINE_MOVE_DIRECTION.NONE;
                }
            }
            else
            {
                // Canvas position is used because _anchorPoint was recorded in the same canvas
                // space.
                _currentPoint = e.GetPosition(glassCanvas);

                //adjust current point
                if (_currentPoint.X < 0) _currentPoint.X = 0;
                // Keeps the pointer inside 0..ActualWidth-1 and 0..ActualHeight-1, so dragging
                // outside the control cannot push the line past the displayed area.
                if (_currentPoint.Y < 0) _currentPoint.Y = 0;
                if (_currentPoint.X > (this.ActualWidth - 1)) _currentPoint.X = (this.ActualWidth - 1);
                if (_currentPoint.Y > (this.ActualHeight - 1)) _currentPoint.Y = (this.ActualHeight - 1);

                // Recomputed on each move so the current control size is used to scale the delta.
                double zoomRateX = (double)this.ActualWidth / (double)_currentImageWidth;
                double zoomRateY = (double)this.ActualHeight / (double)_currentImageHeight;

                double diffX = (_currentPoint.X - _anchorPoint.X) / zoomRateX;
                double diffY = (_currentPoint.Y - _anchorPoint.Y) / zoomRateY;

                // Both endpoints shift by the same delta. When a coordinate leaves the image, it
                // is clamped and the other endpoint is shifted by the same amount, so length and
                // direction are kept. Example at width 100: X1 = 95 and X2 = 99 moved by +5 give
                // 100 and 104. The X1 check gives 99 and 103, then the X2 check gives 95 and 99.
                if (_lineMoveDirection == LINE_MOVE_DIRECTION.MOVE)
                {
                    _tempX1 = _linePosition.X1 + diffX;
                    _tempY1 = _linePosition.Y1 + diffY;
                    _tempX2 = _linePosition.X2 + diffX;
                    _tempY2 = _linePosition.Y2 + diffY;

                    if (_tempX1 < 0)
                    {
                        _tempX2 = _tempX2 + (-_tempX1);
                        _tempX1 = 0;
                    }
                    if (_tempX1 > (_currentImageWidth - 1))
                    {
                        _tempX2 = _tempX2 - (_tempX1 - (_currentImageWidth - 1));
                        _tempX1 = (_currentImageWidth-1);
                    }
                    if (_tempY1 < 0)
                    {
                        _tempY2 = _tempY2 + (-_tempY1);
                        _tempY1 = 0;
                    }
                    if (_tempY1 > (_currentImageHeight - 1))
                    {
                        _tempY2 = _tempY2 - (_tempY1 - (_currentImageHeight - 1));
                        _tempY1 = (_currentImageHeight - 1);
                    }
                    if (_tempX2 < 0)
                    {
                        _tempX1 = _tempX1 + (-_tempX2);
                        _tempX2 = 0;
                    }
                    if (_tempX2 > (_currentImageWidth - 1))
                    {
                        _tempX1 = _tempX1 - (_tempX2 - (_currentImageWidth - 1));
                        _tempX2 = (_currentImageWidth - 1);
                    }
                    if (_tempY2 < 0)
                    {
                        _tempY1 = _tempY1 + (-_tempY2);
                        _tempY2 = 0;
                    }
                    if (_tempY2 > (_currentImageHeight - 1))
                    {
                        _tempY1 = _tempY1 - (_tempY2 - (_currentImageHeight - 1));
                        _tempY2 = (_currentImageHeight - 1);
                    }
                }

                // Moves only the first endpoint and clamps it into the image. The second endpoint
                // keeps the value seeded at press time or set by the previous move.
                if (_lineMoveDirection == LINE_MOVE_DIRECTION.RESIZE_LEFT)
                {
                    _tempX1 = _linePosition.X1 + diffX;
                    _tempY1 = _linePosition.Y1 + diffY;

                    if (_tempX1 < 0) _tempX1 = 0;
                    if (_tempX1 > (_currentImageWidth - 1)) _tempX1 = (_currentImageWidth - 1);
                    if (_tempY1 < 0) _tempY1 = 0;
                    if (_tempY1 > (_currentImageHeight - 1)) _tempY1 = (_currentImageHeight - 1);

                    if (_tempX2 < 0) _tempX2 = 0;
                }

                // Mirror of RESIZE_LEFT for the second endpoint; the first endpoint stays where it
                // was.
                if (_lineMoveDirection == LINE_MOVE_DIRECTION.RESIZE_RIGHT)
                {
                    _tempX2 = _linePosition.X2 + diffX;
                    _tempY2 = _linePosition.Y2 + diffY;

                    if (_tempX2 < 0) _tempX2 = 0;
                    if (_tempX2 > (_currentImageWidth - 1)) _tempX2 = (_currentImageWidth - 1);
                    if (_tempY2 < 0) _tempY2 = 0;
                    if (_tempY2 > (_currentImageHeight - 1)) _tempY2 = (_currentImageHeight - 1);
                }

                // The base for the next delta becomes the clamped geometry at the clamped pointer.
                // Movement lost to clamping is therefore not replayed: a line held at X1 = 0
                // starts moving right as soon as the pointer reverses, not only after the pointer
                // returns to where the clamping began.
                _anchorPoint = _currentPoint;
                _linePosition = new Line();
                _linePosition.X1 = _tempX1;
                _linePosition.Y1 = _tempY1;
                _linePosition.X2 = _tempX2;
                _linePosition.Y2 = _tempY2;

                if (_currentSelectedLine != null)
                {
                    _currentSelectedLine.setLine(_tempX1, _tempY1, _tempX2, _tempY2);
                    // Redraws at the current zoom so the line follows the pointer during the drag,
                    // not only on release.
                    _currentSelectedLine.drawLine(zoomRateX, zoomRateY, true);
                }

                // Forces a synchronous layout pass so the moved shape is arranged before the next
                // input event is handled.
                this.UpdateLayout();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Starts a line drag only when the hover branch of _line_MouseMove left a mode other than
        /// NONE. It works on the _currentSelectedLine that the hover branch chose.
        /// </summary>
        void _line_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_lineMoveDirection != LINE_MOVE_DIRECTION.NONE)
            {
                _isInDrag = true;
                _linePosition = new Line();
                double tempX1 = 0;
                double tempY1 = 0;
                double tempX2 = 0;
                double tempY2 = 0;
                // Reads the line's current endpoints. They become both the drag base and the
                // working values, so a release without any movement reapplies the same geometry.
                _currentSelectedLine.getLine(ref tempX1, ref tempY1, ref tempX2, ref tempY2);
                _linePosition.X1 = tempX1;
                _linePosition.X2 = tempX2;
                _linePosition.Y1 = tempY1;
                _linePosition.Y2 = tempY2;
                // The working endpoints are seeded here because the resize modes overwrite only
                // one endpoint and rely on the other already holding the line's value.
                _tempX1 = tempX1;
                _tempX2 = tempX2;
                _tempY1 = tempY1;
                _tempY2 = tempY2;
                // Anchor for the first move's delta, in the same canvas space that _line_MouseMove
                // reads.
                _anchorPoint = e.GetPosition(glassCanvas);
                // Capturing on the stroke keeps move and up events coming to this line's handlers
                // when the pointer leaves the line or the control.
                _currentSelectedLine._line.CaptureMouse();
                e.Handled = true;
            }
        }

        #endregion

        #region RoiMethod

        /// <summary>
        /// Removes the ROI with this ID from the canvas and the list; an unknown ID does nothing.
        /// removeEllipse and removeTextBlock search the same list in the same way, so any of the
        /// three can remove any kind of ROI.
        /// </summary>
        public void removeROI(uint ID)
        {

            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == (int)ID)
                {
                    _availableROIs[i].removeFromPanel(glassCanvas);
                    _availableROIs.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Searches only the user lines; grid lines are in a separate list and are removed through
        /// removeGridLines.
        /// </summary>
        public void removeLine(uint ID)
        {
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == (int)ID)
                {
                    _availableLines[i].removeFromPanel(glassCanvas);
                    _availableLines.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Same as addROI but with the ELLIPSE style and no tooltip. The ellipse shares the ROI
        /// list, the ROI handlers and the ID counter.
        /// </summary>
        public uint addEllipse()
        {
            CRectGeometry newROI = new CRectGeometry(CRectGeometry.STYLE.ELLIPSE, glassCanvas);
            _IDCounter++;
            newROI.ID = (int)_IDCounter;
            newROI.MouseDown += new EventHandler<MouseButtonEventArgs>(roi_MouseDown);
            newROI.MouseMove += new EventHandler<MouseEventArgs>(roi_MouseMove);
            newROI.MouseUp += new EventHandler<MouseButtonEventArgs>(roi_MouseUp);
            newROI.MouseLeave += new EventHandler<MouseEventArgs>(roi_MouseLeave);
            _availableROIs.Add(newROI);
            newROI.addToPanel(glassCanvas);
            return _IDCounter;
        }

        /// <summary>
        /// Behaves exactly like removeROI, since ellipses live in the same list.
        /// </summary>
        public void removeEllipse(uint ID)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == (int)ID)
                {
                    _availableROIs[i].removeFromPanel(glassCanvas);
                    _availableROIs.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Same as addROI but with the TEXT style; its text is set later through setRoiText.
        /// </summary>
        public uint addTextBlock()
        {
            CRectGeometry newROI = new CRectGeometry(CRectGeometry.STYLE.TEXT, glassCanvas);
            _IDCounter++;
            newROI.ID = (int)_IDCounter;
            newROI.MouseDown += new EventHandler<MouseButtonEventArgs>(roi_MouseDown);
            newROI.MouseMove += new EventHandler<MouseEventArgs>(roi_MouseMove);
            newROI.MouseUp += new EventHandler<MouseButtonEventArgs>(roi_MouseUp);
            newROI.MouseLeave += new EventHandler<MouseEventArgs>(roi_MouseLeave);
            _availableROIs.Add(newROI);
            newROI.addToPanel(glassCanvas);
            return _IDCounter;
        }

        /// <summary>
        /// Behaves exactly like removeROI, since text blocks live in the same list.
        /// </summary>
        public void removeTextBlock(uint ID)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == (int)ID)
                {
                    _availableROIs[i].removeFromPanel(glassCanvas);
                    _availableROIs.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// The int ID is compared with the uint argument after both are widened to long, so the
        /// comparison is exact without a cast. An unknown ID changes nothing.
        /// </summary>
        public void setRoiTooTip(uint ID, String text)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    _availableROIs[i].setTooTip(text);
                    return;
                }
            }
        }

        public void setRoiText(uint ID, String text)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    _availableROIs[i].setText(text);
                    return;
                }
            }
        }

        /// <summary>
        /// The text is written only when the ID is found. On a miss the caller's variable keeps
        /// whatever it held before.
        /// </summary>
        public void getRoiText(uint ID, ref String text)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    _availableROIs[i].getText(ref text);
                    return;
                }
            }
        }

        public void setRoiColor(uint ID, SolidColorBrush brush)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    _availableROIs[i].setColor(brush);
                    return;
                }
            }
        }

        /// <summary>
        /// Takes the Color from the ROI's current brush. On a miss the caller's color is left
        /// unchanged, and there is no return code to tell the two cases apart.
        /// </summary>
        public void getRoiColor(uint ID, ref Color color)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    color = _availableROIs[i].getBrush().Color;
                    return;
                }
            }
        }

        public void setLineColor(uint ID, SolidColorBrush brush)
        {
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == ID)
                {
                    _availableLines[i].setColor(brush);
                    return;
                }
            }
        }

        /// <summary>
        /// Line counterpart of getRoiColor, with the same behaviour on a miss.
        /// </summary>
        public void getLineColor(uint ID, ref Color color)
        {
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == ID)
                {
                    color = _availableLines[i].getBrush().Color;
                    return;
                }
            }
        }

        public void setLineStrokeThickness(uint ID, int strokeThickness)
        {
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == ID)
                {
                    _availableLines[i].setStrokeThickness(strokeThickness);
                    return;
                }
            }
        }

        /// <summary>
        /// Searches the ROI list, so it applies to rectangles and text blocks as well as ellipses.
        /// </summary>
        public void setCircleStrokeThickness(uint ID, int strokeThickness)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    _availableROIs[i].setStrokeThickness(strokeThickness);
                    return;
                }
            }
        }

        /// <summary>
        /// Forwards the limit to the ROI; the drag code shown here enforces only the minimum size,
        /// through getMinSize.
        /// </summary>
        public void setRoiMaxSize(uint ID, int maxSize)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    _availableROIs[i].setMaxSize(maxSize);
                    return;
                }
            }
        }

        /// <summary>
        /// Also sets IsEnabled to true whatever state is passed, so showing or hiding an ROI also
        /// undoes an earlier setRoiEnabled(false).
        /// </summary>
        public void setRoiVisible(uint ID, Boolean state)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    _availableROIs[i]._rect.IsEnabled = true;
                    _availableROIs[i].setVisible(state);
                    return;
                }
            }
        }

        public void setLineVisible(uint ID, Boolean state)
        {
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == ID)
                {
                    _availableLines[i].setVisible(state);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the ROI's centered flag. When the flag is set, the ROI is moved to the middle of
        /// the current image with its size kept. A centered ROI cannot be translated by dragging,
        /// and its edge drags resize it symmetrically. Clearing the flag leaves the ROI where it
        /// is.
        /// </summary>
        public void setRoiCentered(uint ID, bool value)
        {
            int resultIndex = -1;

            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    resultIndex = i;
                    break;
                }
            }

            if (resultIndex == -1)
            {
                return;
            }

            _availableROIs[resultIndex]._isCentered = value;

            if (value == true)
            {
                double zoomRateX = (double)this.ActualWidth / (double)_currentImageWidth;
                double zoomRateY = (double)this.ActualHeight / (double)_currentImageHeight;

                double tempX = 0;
                double tempY = 0;
                double tempW = 0;
                double tempH = 0;

                _availableROIs[resultIndex].getRect(ref tempX, ref tempY, ref tempW, ref tempH);

                // Example: a 640x480 image and a 100x50 ROI give left 320 - 50 = 270 and top 240 -
                // 25 = 215.
                _availableROIs[resultIndex].setRect(((double)_currentImageWidth / 2) - (tempW / 2), ((double)_currentImageHeight / 2) - (tempH / 2), tempW, tempH);
                _availableROIs[resultIndex].drawRect(zoomRateX, zoomRateY);
            }

            this.UpdateLayout();
        }

        /// <summary>
        /// Places an ROI from coordinates in the unrotated source-image frame, converts them to the
        /// internal frame, then redraws and recolors it. An unknown ID returns without change.
        /// </summary>
        public void setRoi(uint ID, double left, double top, double width, double height, SolidColorBrush color)
        {
            // Runs layout first so ActualWidth and ActualHeight reflect any size just set by
            // setCurrentImageSize or turnImage before the zoom rates are taken from them.
            this.UpdateLayout();

            int index = -1;

            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return;
            }

            // Rotates into the current frame and clamps the result: the origin is forced to at
            // least 0 and at most size-1, width and height to at least 1, and then the size is
            // shrunk to fit. For example, left -5 becomes 0.
            convertRectangle((int)ConvMode.EXTERNAL_L_TO_INTERNAL, _currentDisplayType, ref left, ref top, ref width, ref height);

            double zoomRateX = (double)this.ActualWidth / (double)_currentImageWidth;
            double zoomRateY = (double)this.ActualHeight / (double)_currentImageHeight;

            _availableROIs[index].setRect(left, top, width, height);
            _availableROIs[index].drawRect(zoomRateX, zoomRateY);
            _availableROIs[index].setColor(color);

            this.UpdateLayout();
        }

        /// <summary>
        /// A disabled ROI is skipped by the hover test in roi_MouseMove, so it cannot be moved or
        /// resized but is still drawn.
        /// </summary>
        public void setRoiEnabled(uint ID, bool state)
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    if (state == true)
                    {
                        _availableROIs[i]._rect.IsEnabled = true;
                    }
                    else
                    {
                        _availableROIs[i]._rect.IsEnabled = false;
                    }
                    return;
                }
            }
        }
        #endregion

        #region LineMethod

        /// <summary>
        /// Line counterpart of setRoi. It takes endpoints in the source-image frame, converts them
        /// to the internal frame, stores them, and redraws and recolors the line.
        /// </summary>
        public void setLine(uint ID, double x1, double y1, double x2, double y2, SolidColorBrush color)
        {
            this.UpdateLayout();

            int index = -1;
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == ID)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return;
            }

            // Rotates the endpoints and clamps each coordinate into 0..size-1 of the current
            // image.
            convertLine((int)ConvMode.EXTERNAL_L_TO_INTERNAL, _currentDisplayType, ref x1, ref y1, ref x2, ref y2);

            _availableLines[index].setLine(x1, y1, x2, y2);

            double zoomRateX = (double)this.ActualWidth / (double)_currentImageWidth;
            double zoomRateY = (double)this.ActualHeight / (double)_currentImageHeight;

            _availableLines[index].setLine(x1, y1, x2, y2);

            _availableLines[index].drawLine(zoomRateX, zoomRateY, true);
            _availableLines[index].setColor(color);

            this.UpdateLayout();
        }

        /// <summary>
        /// Returns 0 and the endpoints in the source-image frame, or -1 with the outputs untouched
        /// when the ID is unknown.
        /// </summary>
        public int getLine(uint ID, ref double x1, ref double y1, ref double x2, ref double y2)
        {
            int index = -1;
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == ID)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return -1;
            }

            _availableLines[index].getLine(ref x1, ref y1, ref x2, ref y2);

            convertLine((int)ConvMode.INTERNAL_L_TO_EXTERNAL, _currentDisplayType, ref x1, ref y1, ref x2, ref y2);

            return 0;
        }
        
        /// <summary>
        /// Returns the stored endpoints in the internal, rotated frame without conversion, rounded
        /// to whole pixels and clamped into the current image.
        /// </summary>
        public int getLineRaw(uint ID, ref double x1, ref double y1, ref double x2, ref double y2)
        {
            int index = -1;
            for (int i = 0; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ID == ID)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return -1;
            }

            _availableLines[index].getLine(ref x1, ref y1, ref x2, ref y2);

            //round to integer
            x1 = Math.Round(x1);
            y1 = Math.Round(y1);
            x2 = Math.Round(x2);
            y2 = Math.Round(y2);

            // Example with a current width of 640: x1 = 640 is clamped to 639 and x1 = -2 is
            // clamped to 0.
            if (x1 < 0)
            {
                x1 = 0;
            }
            if (x1 >= _currentImageWidth)
            {
                x1 = _currentImageWidth - 1;
            }
            if (y1 < 0)
            {
                y1 = 0;
            }
            if (y1 >= _currentImageHeight)
            {
                y1 = _currentImageHeight - 1;
            }
            if (x2 < 0)
            {
                x2 = 0;
            }
            if (x2 >= _currentImageWidth)
            {
                x2 = _currentImageWidth - 1;
            }
            if (y2 < 0)
            {
                y2 = 0;
            }
            if (y2 >= _currentImageHeight)
            {
                y2 = _currentImageHeight - 1;
            }

            return 0;
        }
        #endregion

        #region ROI

        /// <summary>
        /// Returns 0 and the rectangle in the source-image frame, or -1 with the outputs untouched
        /// when the ID is unknown.
        /// </summary>
        public int getRoi(uint ID, ref double left, ref double top, ref double width, ref double height)
        {
            int index = -1;
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return -1;
            }

            _availableROIs[index].getRect(ref left, ref top, ref width, ref height);

            convertRectangle((int)ConvMode.INTERNAL_L_TO_EXTERNAL, _currentDisplayType, ref left, ref top, ref width, ref height);

            return 0;
        }

        /// <summary>
        /// Returns the rectangle in the internal frame, rounded to whole pixels. Overflow is
        /// corrected by moving the origin, not by shrinking the size.
        /// </summary>
        public int getRoiRaw(uint ID, ref double left, ref double top, ref double width, ref double height)
        {
            int index = -1;
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                if (_availableROIs[i].ID == ID)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return -1;
            }

            _availableROIs[index].getRect(ref left, ref top, ref width, ref height);

            //round to integer
            left = Math.Round(left, 0);
            top = Math.Round(top, 0);
            width = Math.Round(width, 0);
            height = Math.Round(height, 0);

            if (left < 0) left = 0;
            // Example with a current width of 640: left 600.4 and width 50 round to 600 and 50,
            // and 650 > 640 moves left to 590.
            if (left + width > _currentImageWidth) left = _currentImageWidth - width;
            if (top < 0) top = 0;
            if (top + height > _currentImageHeight) top = _currentImageHeight - height;

            return 0;
        }
                
        #endregion
        //*************************************************************************
        // Method
        //*************************************************************************
        #region displayImage

        public void setDisplayVisible(bool value)
        {
            // Collapsed also removes DisplayGrid from layout, unlike Hidden, which would keep its
            // space.
            if (value == false)
            {
                DisplayGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                DisplayGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Records the source image size, which is the frame for external coordinates, and resets
        /// the displayed size and display type to the unrotated state. Existing shapes keep their
        /// stored coordinates and are not redrawn here; updateRoi and updateLine redraw them at the
        /// new zoom.
        /// </summary>
        public void setCurrentImageSize(int width, int height)
        {
            _imageSrcWidth = width;
            _imageSrcHeight = height;

            _currentImageWidth = width;
            _currentImageHeight = height;

            //Size adjust
            this.Width = _imageSrcWidth;
            // The control is sized one control unit per image pixel. The zoom rates are
            // ActualWidth and ActualHeight divided by the image size, so they differ from 1.0 when
            // layout gives the control a different actual size.
            this.Height = _imageSrcHeight;

            _currentDisplayType = ((int)DisplayType.Default);

            this.UpdateLayout();
        }

        /// <summary>
        /// Switches the display rotation. Each shape is read in the internal frame, converted to
        /// the external frame with the old type, and passed back through setRoi or setLine, which
        /// convert it with the new type. The old type must be saved and the new one stored before
        /// those calls, or the round trip would use the same rotation twice.
        /// </summary>
        public void turnImage(int type)
        {
            // Quarter turns swap the displayed width and height. A type value not listed here
            // leaves the current size unchanged.
            switch (type)
            {
                case (int)DisplayType.Default:
                case (int)DisplayType.Rotate180:
                    _currentImageWidth = _imageSrcWidth;
                    _currentImageHeight = _imageSrcHeight;
                    break;
                case (int)DisplayType.Rotate90:
                case (int)DisplayType.Rotate270:
                    _currentImageWidth = _imageSrcHeight;
                    _currentImageHeight = _imageSrcWidth;
                    break;
            }

            //Size adjust
            this.Width = _currentImageWidth;
            // Resizes the control to the rotated dimensions, so a 640x480 source becomes 480 wide
            // and 640 high for Rotate90 and Rotate270.
            this.Height = _currentImageHeight;

            // Example, 640x480 source going from Default to Rotate90: an internal ROI
            // (10,20,100,50) goes out unchanged, then comes back as x = 480 - 50 - 20 = 410, y =
            // 10, width 50, height 100.
            int tempDisplayType = _currentDisplayType;
            _currentDisplayType = type;

            for (int i = 0; i < _availableROIs.Count; i++)
            {
                double tempX = 0, tempY = 0, tempW = 0, tempH = 0;
                _availableROIs[i].getRect(ref tempX, ref tempY, ref tempW, ref tempH);
                convertRectangle((int)ConvMode.INTERNAL_L_TO_EXTERNAL, tempDisplayType, ref tempX, ref tempY, ref tempW, ref tempH);
                setRoi((uint)_availableROIs[i].ID, tempX, tempY, tempW, tempH, _availableROIs[i].getBrush());
            }

            for (int i = 0; i < _availableLines.Count; i++)
            {
                double tempX1 = 0, tempY1 = 0, tempX2 = 0, tempY2 = 0;
                _availableLines[i].getLine(ref tempX1, ref tempY1, ref tempX2, ref tempY2);
                convertLine((int)ConvMode.INTERNAL_L_TO_EXTERNAL, tempDisplayType, ref tempX1, ref tempY1, ref tempX2, ref tempY2);
                setLine((uint)_availableLines[i].ID, tempX1, tempY1, tempX2, tempY2, _availableLines[i].getBrush());
            }

            // The grid is rebuilt only if one exists, using the stored spacing, so its lines span
            // the new width and height.
            if (_availableGridLines.Count != 0)
            {
                removeGridLines();
                addGridLines(_gridHDist, _gridVDist, _gridBrush);
            }

            this.UpdateLayout();
        }
        #endregion

        
        /// <summary>
        /// Working rectangle of an ROI drag in internal image coordinates. roi_MouseMove writes it
        /// on every move and roi_MouseUp commits and reports it.
        /// </summary>
        double _tempX = 0.0;
        double _tempY = 0.0;
        double _tempH = 0.0;
        double _tempW = 0.0;

        /// <summary>
        /// Working endpoints of a line drag. They are seeded in _line_MouseDown, updated on each
        /// move and committed in _line_MouseUp.
        /// </summary>
        double _tempX1 = 0.0;
        double _tempX2 = 0.0;
        double _tempY1 = 0.0;
        double _tempY2 = 0.0;

        /// <summary>
        /// Unrotated source image size. It is the frame for coordinates that callers pass in and
        /// receive.
        /// </summary>
        double _imageSrcWidth;
        double _imageSrcHeight;

        /// <summary>
        /// Displayed image size, swapped from the source size for the quarter turns. It is the
        /// frame for stored shape coordinates and the divisor of every zoom rate.
        /// </summary>
        double _currentImageWidth;
        double _currentImageHeight;
        


        /// <summary>
        /// Shapes owned by this control, in the order they were added; the position in a list
        /// affects only hover priority.
        /// </summary>
        List<CRectGeometry> _availableROIs;
        List<CLine> _availableLines;
        List<CLine> _availableGridLines;

        /// <summary>
        /// Last grid spacing and brush passed to addGridLines, kept so the grid can be rebuilt
        /// after a rotation or update.
        /// </summary>
        int _gridHDist;
        int _gridVDist;
        SolidColorBrush _gridBrush;

        
        /// <summary>
        /// The ROI or line that the last hover test settled on. The press and release handlers act
        /// on it.
        /// </summary>
        CRectGeometry _currentSelectedRect;
        CLine _currentSelectedLine;

        /// <summary>
        /// Raised when an ROI drag starts. The sender is null and the args are empty, so
        /// subscribers cannot tell from them which ROI was pressed.
        /// </summary>
        public event EventHandler<EventArgs> roiMouseDown;

        /// <summary>
        /// Starts an ROI drag only when the hover test left a direction other than NONE. It copies
        /// the selected ROI's rectangle into the drag base and the working fields, records the
        /// anchor, and captures the mouse.
        /// </summary>
        private void roi_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_roiMoveDirection != ROI_MOVE_DIRECTION.NONE)
            {
                double tempX = 0;
                double tempY = 0;
                double tempW = 0;
                double tempH = 0;
                // _currentSelectedRect is the ROI that the hover branch of roi_MouseMove settled
                // on for this press.
                _currentSelectedRect.getRect(ref tempX, ref tempY, ref tempW, ref tempH);
                _roiPosition = new Rect(tempX, tempY, tempW, tempH);
                _tempX = tempX;
                _tempY = tempY;
                _tempW = tempW;
                _tempH = tempH;
                _anchorPoint = e.GetPosition(glassCanvas);
                // Capture keeps move and up events coming to the ROI's handlers when the pointer
                // leaves the shape during the drag.
                _currentSelectedRect._rect.CaptureMouse();
                _isInDrag = true;
                e.Handled = true;
                roiMouseDown(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// In hover mode, tests visible, enabled ROIs from last to first and stops at the first
        /// hit, which leaves that ROI selected with its direction and cursor set. In drag mode,
        /// applies the image-pixel delta since the previous event according to the direction, keeps
        /// the result within the image and the minimum size, and redraws.
        /// </summary>
        private void roi_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isInDrag == false)
            {
                // On a miss the loop ends with _currentSelectedRect at index 0. If any ROI was
                // tested, the direction is left at NONE, so a following press does nothing.
                for (int i = _availableROIs.Count - 1; i >= 0; i--)
                {
                    _currentSelectedRect = _availableROIs[i];
                    if (_currentSelectedRect._rect.Visibility == Visibility.Visible && _currentSelectedRect._rect.IsEnabled == true)
                    {
                        Point point = e.GetPosition(glassCanvas);

                        int result = checkMouseOverROI(point);
                        if (result == 1)
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                // Unlike the line drag, the pointer is not clamped here; the resulting rectangle
                // is clamped instead.
                _currentPoint = e.GetPosition(glassCanvas);

                double zoomRateX = (double)this.ActualWidth / (double)_currentImageWidth;
                double zoomRateY = (double)this.ActualHeight / (double)_currentImageHeight;

                // Image-pixel delta since the previous event; for example, a zoom of 0.5 and a
                // pointer move of 4 screen pixels give 8 image pixels.
                double diffX = (_currentPoint.X - _anchorPoint.X) / zoomRateX;
                double diffY = (_currentPoint.Y - _anchorPoint.Y) / zoomRateY;

                //check minimal size 
                double minSize = (double)_currentSelectedRect.getMinSize();

                // Translation with the size unchanged, clamped so the whole ROI stays inside the
                // image. Example at width 640: left 600, width 50 and diffX +10 give 610, then 660
                // > 640 moves left to 590.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.ALL)
                {
                    // Centered ROIs cannot be translated. Returning here also skips the anchor
                    // update and the redraw.
                    if (_currentSelectedRect._isCentered)
                    {
                        return;
                    }
                    
                    _tempX = _roiPosition.Left + (diffX);
                    _tempY = _roiPosition.Top + (diffY);
                    _tempW = _roiPosition.Width;
                    _tempH = _roiPosition.Height;


                    if (_tempX < 0)
                    {
                        _tempX = 0;
                    }
                    if (_tempX + _tempW > _currentImageWidth)
                    {
                        _tempX = _currentImageWidth - _tempW;
                    }
                    if (_tempY < 0)
                    {
                        _tempY = 0;
                    }
                    if (_tempY + _tempH > _currentImageHeight)
                    {
                        _tempY = _currentImageHeight - _tempH;
                    }
                }
                // Dragging the left edge. A centered ROI changes width by twice the delta so the
                // right edge mirrors the left: left 100, width 200 and diffX +10 give left 110 and
                // width 180. Shrinking below the minimum size re-centers the ROI on the image at
                // minSize, and passing 0 makes it full width.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.LEFT)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left + diffX;
                        _tempY = _roiPosition.Top;
                        _tempW = _roiPosition.Width - (2.0 * diffX);
                        _tempH = _roiPosition.Height;

                        if (_tempW < minSize)
                        {
                            _tempX = ((double)_currentImageWidth / 2) - (minSize / 2);
                            _tempW = minSize;
                        }

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                            _tempW = _currentImageWidth;
                        }
                    }
                    else
                    {
                        _tempY = _roiPosition.Top;
                        _tempH = _roiPosition.Height;

                        _tempX = _roiPosition.Left + diffX;
                        if (_tempX < 0)
                        {
                            // The right edge stays fixed when the drag passes 0. Left 5, width 100
                            // and diffX -8 give tempX -3, then width 100 + (8 - 3) = 105 at left
                            // 0, so the right edge stays at 105.
                            _tempW = _roiPosition.Width + (Math.Abs(diffX) - Math.Abs(_tempX));
                            _tempX = 0;
                        }
                        else
                        {
                            _tempW = _roiPosition.Width - diffX;
                        }

                        if (_tempW < minSize)
                        {
                            // Too narrow: the right edge is kept and the left edge is pulled back
                            // to right minus minSize.
                            _tempX = _roiPosition.Right - minSize;
                            _tempW = minSize;
                        }
                    }
                }
                // Dragging the right edge. A centered ROI grows on both sides by the delta, is
                // re-centered at minSize when too narrow, and becomes full width when it would
                // pass the right border. Otherwise the left edge stays fixed and the width is
                // clamped between minSize and the distance to the image edge.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.RIGHT)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left - diffX;
                        _tempY = _roiPosition.Top;
                        _tempW = _roiPosition.Width + (2.0 * diffX);
                        _tempH = _roiPosition.Height;

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                        }

                        if (_tempW < minSize)
                        {
                            _tempX = ((double)_currentImageWidth / 2) - (minSize / 2);
                            _tempW = minSize;
                        }

                        if (_tempX + _tempW > _currentImageWidth)
                        {
                            _tempX = 0;
                            _tempW = _currentImageWidth;
                        }
                    }
                    else
                    {
                        _tempX = _roiPosition.Left;
                        _tempY = _roiPosition.Top;
                        _tempW = _roiPosition.Width + diffX;
                        _tempH = _roiPosition.Height;

                        if (_tempW < minSize)
                        {
                            _tempW = minSize;
                        }

                        if (_tempX + _tempW > _currentImageWidth)
                        {
                            _tempW = _currentImageWidth - _tempX;
                        }
                    }
                }
                // Vertical counterpart of the right-edge rules. A centered ROI grows
                // symmetrically; otherwise the top stays fixed and the height is clamped between
                // minSize and the space below the top.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.BOTTOM)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left;
                        _tempY = _roiPosition.Top - diffY;
                        _tempW = _roiPosition.Width;
                        _tempH = _roiPosition.Height + (2.0 * diffY);

                        if (_tempY < 0)
                        {
                            _tempY = 0;
                        }

                        if (_tempH < minSize)
                        {
                            _tempY = ((double)_currentImageHeight / 2) - (minSize / 2);
                            _tempH = minSize;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempY = 0;
                            _tempH = _currentImageHeight;
                        }
                    }
                    else
                    {
                        _tempX = _roiPosition.Left;
                        _tempY = _roiPosition.Top;
                        _tempW = _roiPosition.Width;
                        _tempH = _roiPosition.Height + diffY;

                        if (_tempH < minSize)
                        {
                            _tempH = minSize;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }
                    }
                }
                // Vertical counterpart of the left-edge rules. The bottom edge stays fixed for a
                // non-centered ROI. A centered ROI whose top would pass 0 becomes full height.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.TOP)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left;
                        _tempY = _roiPosition.Top + diffY;
                        _tempW = _roiPosition.Width;
                        _tempH = _roiPosition.Height - (2.0 * diffY);

                        if (_tempH < minSize)
                        {
                            _tempY = ((double)_currentImageHeight / 2) - (minSize / 2);
                            _tempH = minSize;
                        }

                        if (_tempY < 0)
                        {
                            _tempY = 0;
                            _tempH = _currentImageHeight;
                        }
                    }
                    else
                    {
                        _tempX = _roiPosition.Left;
                        _tempW = _roiPosition.Width;

                        _tempY = _roiPosition.Top + diffY;
                        if (_tempY < 0)
                        {
                            // Same bookkeeping as the left edge: when the top passes 0, the height
                            // grows only by the part of the drag that stayed inside the image, so
                            // the bottom edge stays where it was.
                            _tempH = _roiPosition.Height + (Math.Abs(diffY) - Math.Abs(_tempY));
                            _tempY = 0;
                        }
                        else
                        {
                            _tempH = _roiPosition.Height - diffY;
                        }

                        if (_tempH < minSize)
                        {
                            _tempY = _roiPosition.Bottom - minSize;
                            _tempH = minSize;

                        }
                    }
                }
                // Corner drag that applies the top-edge rules to Y and then the right-edge rules
                // to X. The vertical clamps run before the horizontal ones, and neither depends on
                // the other.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.TOPRIGHT)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left - diffX;
                        _tempY = _roiPosition.Top + diffY;
                        _tempW = _roiPosition.Width + (2.0 * diffX);
                        _tempH = _roiPosition.Height - (2.0 * diffY);

                        if (_tempH < minSize)
                        {
                            _tempY = ((double)_currentImageHeight / 2) - (minSize / 2);
                            _tempH = minSize;
                        }

                        if (_tempY < 0)
                        {
                            _tempY = 0;
                            _tempH = _currentImageHeight;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                        }

                        if (_tempW < minSize)
                        {
                            _tempX = ((double)_currentImageWidth / 2) - (minSize / 2);
                            _tempW = minSize;
                        }

                        if (_tempX + _tempW > _currentImageWidth)
                        {
                            _tempX = 0;
                            _tempW = _currentImageWidth;
                        }
                    }
                    else
                    {
                        // Non-centered top-right: the left and bottom edges are anchored while the
                        // top and right edges follow the pointer.
                        _tempX = _roiPosition.Left;
                        _tempY = _roiPosition.Top + diffY;
                        _tempW = _roiPosition.Width + diffX;
                        _tempH = _roiPosition.Height - diffY;

                        if (_tempY < 0)
                        {
                            _tempH = _roiPosition.Height + (Math.Abs(diffY) - Math.Abs(_tempY));
                            _tempY = 0;
                        }
                        else
                        {
                            _tempH = _roiPosition.Height - diffY;
                        }

                        if (_tempH < minSize)
                        {
                            _tempY = _roiPosition.Bottom - minSize;
                            _tempH = minSize;

                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                        }

                        if (_tempW < minSize)
                        {
                            _tempW = minSize;
                        }

                        if (_tempX + _tempW > _currentImageWidth)
                        {
                            _tempW = _currentImageWidth - _tempX;
                        }

                    }
                }
                // Corner drag that applies the top-edge rules to Y and the left-edge rules to X.
                // For a non-centered ROI, the right and bottom edges stay fixed.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.TOPLEFT)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left + diffX;
                        _tempY = _roiPosition.Top + diffY;
                        _tempW = _roiPosition.Width - (2.0 * diffX);
                        _tempH = _roiPosition.Height - (2.0 * diffY);

                        if (_tempH < minSize)
                        {
                            _tempY = ((double)_currentImageHeight / 2) - (minSize / 2);
                            _tempH = minSize;
                        }

                        if (_tempY < 0)
                        {
                            _tempY = 0;
                            _tempH = _currentImageHeight;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }

                        if (_tempW < minSize)
                        {
                            _tempX = ((double)_currentImageWidth / 2) - (minSize / 2);
                            _tempW = minSize;
                        }

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                            _tempW = _currentImageWidth;
                        }
                    }
                    else
                    {
                        _tempX = _roiPosition.Left + diffX;
                        _tempY = _roiPosition.Top + diffY;
                        _tempW = _roiPosition.Width - diffX;
                        _tempH = _roiPosition.Height - diffY;

                        if (_tempY < 0)
                        {
                            _tempH = _roiPosition.Height + (Math.Abs(diffY) - Math.Abs(_tempY));
                            _tempY = 0;
                        }
                        else
                        {
                            _tempH = _roiPosition.Height - diffY;
                        }

                        if (_tempH < minSize)
                        {
                            _tempY = _roiPosition.Bottom - minSize;
                            _tempH = minSize;

                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }

                        if (_tempX < 0)
                        {
                            _tempW = _roiPosition.Width + (Math.Abs(diffX) - Math.Abs(_tempX));
                            _tempX = 0;
                        }
                        else
                        {
                            _tempW = _roiPosition.Width - diffX;
                        }

                        if (_tempW < minSize)
                        {
                            _tempX = _roiPosition.Right - minSize;
                            _tempW = minSize;
                        }
                    }
                }
                // Corner drag that applies the bottom-edge rules to Y and the left-edge rules to
                // X. For a non-centered ROI, the top and right edges stay fixed.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.BOTTOMLEFT)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left + diffX;
                        _tempY = _roiPosition.Top - diffY;
                        _tempW = _roiPosition.Width - (2.0 * diffX);
                        _tempH = _roiPosition.Height + (2.0 * diffY);

                        if (_tempY < 0)
                        {
                            _tempY = 0;
                            _tempH = _currentImageHeight;
                        }

                        if (_tempH < minSize)
                        {
                            _tempY = ((double)_currentImageHeight / 2) - (minSize / 2);
                            _tempH = minSize;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }

                        if (_tempW < minSize)
                        {
                            _tempX = ((double)_currentImageWidth / 2) - (minSize / 2);
                            _tempW = minSize;
                        }

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                            _tempW = _currentImageWidth;
                        }
                    }
                    else
                    {
                        _tempX = _roiPosition.Left + diffX;
                        _tempY = _roiPosition.Top;
                        _tempW = _roiPosition.Width - diffX;
                        _tempH = _roiPosition.Height + diffY;

                        if (_tempH < minSize)
                        {
                            _tempH = minSize;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }

                        if (_tempX < 0)
                        {
                            _tempW = _roiPosition.Width + (Math.Abs(diffX) - Math.Abs(_tempX));
                            _tempX = 0;
                        }
                        else
                        {
                            _tempW = _roiPosition.Width - diffX;
                        }

                        if (_tempW < minSize)
                        {
                            _tempX = _roiPosition.Right - minSize;
                            _tempW = minSize;
                        }
                    }
                }
                // Corner drag that applies the bottom-edge rules to Y and the right-edge rules to
                // X. For a non-centered ROI, the top-left corner stays fixed.
                if (_roiMoveDirection == ROI_MOVE_DIRECTION.BOTTOMRIGHT)
                {
                    if (_currentSelectedRect._isCentered)
                    {
                        _tempX = _roiPosition.Left - diffX;
                        _tempY = _roiPosition.Top - diffY;
                        _tempW = _roiPosition.Width + (2.0 * diffX);
                        _tempH = _roiPosition.Height + (2.0 * diffY);

                        if (_tempY < 0)
                        {
                            _tempY = 0;
                        }

                        if (_tempH < minSize)
                        {
                            _tempY = ((double)_currentImageHeight / 2) - (minSize / 2);
                            _tempH = minSize;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempY = 0;
                            _tempH = _currentImageHeight;
                        }

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                        }

                        if (_tempW < minSize)
                        {
                            _tempX = ((double)_currentImageWidth / 2) - (minSize / 2);
                            _tempW = minSize;
                        }

                        if (_tempX + _tempW > _currentImageWidth)
                        {
                            _tempX = 0;
                            _tempW = _currentImageWidth;
                        }
                    }
                    else
                    {
                        _tempX = _roiPosition.Left;
                        _tempY = _roiPosition.Top;
                        _tempW = _roiPosition.Width + diffX;
                        _tempH = _roiPosition.Height + diffY;

                        if (_tempH < minSize)
                        {
                            _tempH = minSize;
                        }

                        if (_tempY + _tempH > _currentImageHeight)
                        {
                            _tempH = _currentImageHeight - _tempY;
                        }

                        if (_tempX < 0)
                        {
                            _tempX = 0;
                        }

                        if (_tempW < minSize)
                        {
                            _tempW = minSize;
                        }

                        if (_tempX + _tempW > _currentImageWidth)
                        {
                            _tempW = _currentImageWidth - _tempX;
                        }
                    }
                }
                

                // Advancing the anchor and the base rectangle makes the next delta incremental
                // from the clamped result, so pointer movement lost at a border or at the minimum
                // size is not replayed.
                _anchorPoint = e.GetPosition(glassCanvas);
                _roiPosition = new Rect(_tempX, _tempY, _tempW, _tempH);

                if (_currentSelectedRect != null)
                {
                    _currentSelectedRect.setRect(_tempX, _tempY, _tempW, _tempH);
                    // Redraws with the current zoom so the ROI follows the pointer; the geometry
                    // is also committed again on release.
                    _currentSelectedRect.drawRect(zoomRateX, zoomRateY);
                }
                this.UpdateLayout();
            }

            e.Handled = true;
        }

        //判定結果分のみ返却する用にした
        public int checkMouseOverROI(Point point)
        {
            // Resets the direction and cursor first, so a miss leaves NONE and Arrow. The method
            // returns 1 on a hit and 0 on a miss, and it works in coordinates local to the tested
            // shape.
            _roiMoveDirection = ROI_MOVE_DIRECTION.NONE;
            this.Cursor = Cursors.Arrow;

            //Objectの位置とサイズを取得
            double objLeft = 0;
            double objTop = 0;
            double objWidth = 0;
            double objHeight = 0;

            // When the helper rectangle is visible, both the hit test and the local coordinates
            // use _moveRect's position and size in place of _rect's.
            if (_currentSelectedRect.isHelperRectVisible())
            {
                // Moves the point into the shape's local space, so the bands below compare against
                // 0..width and 0..height.
                point.X = point.X - Canvas.GetLeft(_currentSelectedRect._moveRect);
                point.Y = point.Y - Canvas.GetTop(_currentSelectedRect._moveRect);

                objLeft = Canvas.GetLeft(_currentSelectedRect._moveRect);
                objTop = Canvas.GetTop(_currentSelectedRect._moveRect);
                objWidth = _currentSelectedRect._moveRect.ActualWidth;
                objHeight = _currentSelectedRect._moveRect.ActualHeight;
            }
            else
            {
                point.X = point.X - Canvas.GetLeft(_currentSelectedRect._rect);
                point.Y = point.Y - Canvas.GetTop(_currentSelectedRect._rect);

                objLeft = Canvas.GetLeft(_currentSelectedRect._rect);
                objTop = Canvas.GetTop(_currentSelectedRect._rect);
                objWidth = _currentSelectedRect._rect.ActualWidth;
                objHeight = _currentSelectedRect._rect.ActualHeight;
            }

            // Band width in canvas units, because the positions and ActualWidth used here are
            // canvas values; it is not scaled by zoom.
            double threthold = 8;

            // Shapes 8 px wide or high or less have no room for both bands. These tests come first
            // and, with the pointer over the shape, choose a single edge handle from the shape's
            // position. Reordering them would let the body and corner tests below catch thin shapes.
            bool pointerOver = point.X >= 0 && point.X <= objWidth && point.Y >= 0 && point.Y <= objHeight;
            // Example: an ROI 6 units wide at canvas left 10, with the pointer over it, has 10 <
            // 16, so the whole shape acts as a right-edge handle.
            if (pointerOver && objWidth <= threthold && objLeft < (threthold * 2))
            {
                _roiMoveDirection = ROI_MOVE_DIRECTION.RIGHT;
                this.Cursor = Cursors.SizeWE;
                return 1;
            }
            else if (pointerOver && objWidth <= threthold && objLeft >(objWidth - (threthold * 2)))
            {
                _roiMoveDirection = ROI_MOVE_DIRECTION.LEFT;
                this.Cursor = Cursors.SizeWE;
                return 1;
            }
            else if (pointerOver && objHeight <= threthold && objTop < (threthold * 2))
            {
                _roiMoveDirection = ROI_MOVE_DIRECTION.BOTTOM;
                this.Cursor = Cursors.SizeNS;
                return 1;
            }
            else if (pointerOver && objHeight <= threthold && objTop >(objHeight - (threthold * 2)))
            {
                _roiMoveDirection = ROI_MOVE_DIRECTION.TOP;
                this.Cursor = Cursors.SizeNS;
                return 1;
            }
            else if (point.X > threthold && point.X < (objWidth - threthold) && 
                    point.Y > threthold && point.Y < (objHeight - threthold))
            {
                // Over a centered ROI's interior, the test reports a hit so the hover search stops
                // at this ROI, but leaves NONE and Arrow, so pressing there starts no drag.
                if(_currentSelectedRect._isCentered)
                {
                    return 1;
                }
                // Interior hit, 8 units in from every side: a press translates the ROI.
                this.Cursor = Cursors.SizeAll;
                _roiMoveDirection = ROI_MOVE_DIRECTION.ALL;
                return 1;
            }
            else if (point.X <= threthold && point.X >= 0 && point.Y > threthold && point.Y < (objHeight - threthold))
            {
                // Edge bands exclude the 8-unit corner squares, which the corner tests below
                // handle. In a 100x60 ROI, (4,30) is LEFT and (4,4) is TOPLEFT.
                this.Cursor = Cursors.SizeWE;
                _roiMoveDirection = ROI_MOVE_DIRECTION.LEFT;
                return 1;
            }
            else if (point.X >= (objWidth - threthold) && point.X <= objWidth && point.Y > threthold && point.Y < (objHeight - threthold))
            {
                this.Cursor = Cursors.SizeWE;
                _roiMoveDirection = ROI_MOVE_DIRECTION.RIGHT;
                return 1;
            }
            else if (point.Y <= threthold && point.Y >= 0 && point.X > threthold && point.X < (objWidth - threthold))
            {
                this.Cursor = Cursors.SizeNS;
                _roiMoveDirection = ROI_MOVE_DIRECTION.TOP;
                return 1;
            }
            else if (point.Y >= (objHeight - threthold) && point.Y <= objHeight && point.X > threthold && point.X < (objWidth - threthold))
            {
                this.Cursor = Cursors.SizeNS;
                _roiMoveDirection = ROI_MOVE_DIRECTION.BOTTOM;
                return 1;
            }
            else if (point.Y <= threthold && point.Y >= 0 && point.X >= (objWidth - threthold) && point.X <= objWidth)
            {
                // Corner tests come after the edge tests; because the edge bands exclude the
                // corners, each corner square reaches only its own corner test.
                this.Cursor = Cursors.SizeNESW;
                _roiMoveDirection = ROI_MOVE_DIRECTION.TOPRIGHT;
                return 1;
            }
            else if (point.Y <= threthold && point.Y >= 0 && point.X <= threthold && point.X >= 0)
            {
                this.Cursor = Cursors.SizeNWSE;
                _roiMoveDirection = ROI_MOVE_DIRECTION.TOPLEFT;
                return 1;
            }
            else if (point.X <= threthold && point.X > 0 && point.Y >= (objHeight - threthold) && point.Y <= objHeight)
            {
                this.Cursor = Cursors.SizeNESW;
                _roiMoveDirection = ROI_MOVE_DIRECTION.BOTTOMLEFT;
                return 1;
            }
            else if (point.X >= (objWidth - threthold) && point.X <= objWidth && point.Y >= (objHeight - threthold) && point.Y <= objHeight)
            {
                this.Cursor = Cursors.SizeNWSE;
                _roiMoveDirection = ROI_MOVE_DIRECTION.BOTTOMRIGHT;
                return 1;
            }
            else
            {
                // Miss: the pointer is outside this shape and its bands, and the caller moves on
                // to the next ROI.
                this.Cursor = Cursors.Arrow;
                return 0;
            }
        }

        /// <summary>
        /// Raised once per finished ROI drag, with the rectangle rounded, converted to the
        /// source-image frame, and the ID of the ROI.
        /// </summary>
        public event EventHandler<ROIMouseUp> roiMouseUp;

        /// <summary>
        /// Ends an ROI drag. It releases capture, commits the working rectangle, and reports a
        /// rounded copy in the external frame.
        /// </summary>
        private void roi_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isInDrag)
            {
                _currentSelectedRect._rect.ReleaseMouseCapture();
                _isInDrag = false;
                e.Handled = true;


                // The stored rectangle keeps fractional values; only the reported copy is rounded.
                _currentSelectedRect.setRect(_tempX, _tempY, _tempW, _tempH);


                // Math.Round with 0 digits uses round-half-to-even, so 12.5 becomes 12 and 13.5
                // becomes 14.
                double tempX = Math.Round(_tempX, 0);
                double tempY = Math.Round(_tempY, 0);
                double tempW = Math.Round(_tempW, 0);
                double tempH = Math.Round(_tempH, 0);

                //Converting postion and size for external
                convertRectangle((int)ConvMode.INTERNAL_L_TO_EXTERNAL, _currentDisplayType, ref tempX, ref tempY, ref tempW, ref tempH);

                // Unlike roiMouseDown, this event passes the control as the sender and carries the
                // ROI's ID.
                roiMouseUp(this, new ROIMouseUp((int)tempX, (int)tempY, (int)tempW, (int)tempH, _currentSelectedRect.ID));
            }
        }

        /// <summary>
        /// Resets only the cursor and does not check _isInDrag. The direction is untouched, so a
        /// drag in progress continues under capture.
        /// </summary>
        private void roi_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Passes each ROI through setRoi by a round trip to the external frame with the same
        /// display type. The rotation cancels out, so the effect is re-clamping and redrawing at
        /// the current zoom, for example after the control's actual size changes.
        /// </summary>
        public void updateRoi()
        {
            for (int i = 0; i < _availableROIs.Count; i++)
            {
                double tempX = 0, tempY = 0, tempW = 0, tempH = 0;
                _availableROIs[i].getRect(ref tempX, ref tempY, ref tempW, ref tempH);
                convertRectangle((int)ConvMode.INTERNAL_L_TO_EXTERNAL, _currentDisplayType, ref tempX, ref tempY, ref tempW, ref tempH);
                setRoi((uint)_availableROIs[i].ID, tempX, tempY, tempW, tempH, _availableROIs[i].getBrush());
            }
        }
        
        /// <summary>
        /// Same round trip for user lines; it also rebuilds the grid, if one exists, at the current
        /// size.
        /// </summary>
        public void updateLine()
        {
            for (int i = 0; i < _availableLines.Count; i++)
            {
                double tempX1 = 0, tempY1 = 0, tempX2 = 0, tempY2 = 0;
                _availableLines[i].getLine(ref tempX1, ref tempY1, ref tempX2, ref tempY2);
                convertLine((int)ConvMode.INTERNAL_L_TO_EXTERNAL, _currentDisplayType, ref tempX1, ref tempY1, ref tempX2, ref tempY2);
                setLine((uint)_availableLines[i].ID, tempX1, tempY1, tempX2, tempY2, _availableLines[i].getBrush());
            }

            if (_availableGridLines.Count != 0)
            {
                removeGridLines();
                addGridLines(_gridHDist, _gridVDist, _gridBrush);
            }
        }

        //displayPosition not defined is default
        private void convertRectangle(int mode, int displayPosition, ref double x, ref double y, ref double width, ref double height)
        {
            // The inputs are copied because the outputs are the same ref variables; without the
            // copies, later assignments in a case would read values already overwritten. Default
            // and unlisted types skip the switch and are only clamped.
            double tempX = x;
            double tempY = y;
            double tempW = width;
            double tempH = height;

            //External to internal 
            if (mode == (int)ConvMode.EXTERNAL_L_TO_INTERNAL)
            {
                switch (displayPosition)
                {
                    // External to internal for Rotate90 with a 640x480 source: (10,20,100,50)
                    // gives y = 10, x = 480 - 50 - 20 = 410, width 50, height 100.
                    case (int)DisplayType.Rotate90:
                        y = tempX;
                        x = _imageSrcHeight - tempH - tempY;
                        width = tempH;
                        height = tempW;
                        break;
                    // Rotate270 with the same input: y = 640 - 100 - 10 = 530, x = 20, width 50,
                    // height 100. This fits in the 480x640 frame, since 530 + 100 = 630.
                    case (int)DisplayType.Rotate270:
                        y = _imageSrcWidth - tempW - tempX;
                        x = tempY;
                        width = tempH;
                        height = tempW;
                        break;
                    // Rotate180 keeps the size and mirrors both axes: x = 640 - 100 - 10 = 530 and
                    // y = 480 - 50 - 20 = 410.
                    case (int)DisplayType.Rotate180:
                        y = _imageSrcHeight - tempH - tempY;
                        x = _imageSrcWidth - tempW - tempX;
                        break;
                }

                // Clamps into the current frame: the origin to at least 0 and at most size-1,
                // width and height to at least 1, then the size shrinks to fit. For example, x 470
                // and width 50 in a frame 480 wide give width 10.
                if (x < 0)
                {
                    x = 0;
                }
                if (y < 0)
                {
                    y = 0;
                }
                if (width < 1)
                {
                    width = 1;
                }
                if (height < 1)
                {
                    height = 1;
                }
                if (x >= _currentImageWidth)
                {
                    x = _currentImageWidth - 1;
                }
                if (y >= _currentImageHeight)
                {
                    y = _currentImageHeight - 1;
                }
                if (x + width > _currentImageWidth)
                {
                    width = _currentImageWidth - x;
                }
                if (y + height > _currentImageHeight)
                {
                    height = _currentImageHeight - y;
                }
            }
            //Internal to external 
            else if (mode == (int)ConvMode.INTERNAL_L_TO_EXTERNAL)
            {
                switch (displayPosition)
                {
                    // Inverse of the Rotate90 mapping above. Internal (410,10,50,100) gives y =
                    // 480 - 50 - 410 = 20, x = 10, width 100, height 50, which is the original
                    // rectangle again.
                    case (int)DisplayType.Rotate90:
                        y = _imageSrcHeight - tempW - tempX;
                        x = tempY;
                        width = tempH;
                        height = tempW;
                        break;
                    // Inverse of the Rotate270 mapping. Internal (20,530,50,100) gives x = 640 -
                    // 100 - 530 = 10, y = 20, width 100, height 50.
                    case (int)DisplayType.Rotate270:
                        x = _imageSrcWidth - tempH - tempY;
                        y = tempX;
                        width = tempH;
                        height = tempW;
                        break;
                    case (int)DisplayType.Rotate180:
                        y = _imageSrcHeight - tempH - tempY;
                        x = _imageSrcWidth - tempW - tempX;
                        break;
                }

                // In the external source frame, overflow is corrected by moving the origin back,
                // without a minimum size and without shrinking the width or height.
                if (x < 0)
                {
                    x = 0;
                }
                if (x + width > _imageSrcWidth)
                {
                    x = _imageSrcWidth - width;
                }
                if (y < 0)
                {
                    y = 0;
                }
                if (y + height > _imageSrcHeight)
                {
                    y = _imageSrcHeight - height;
                }
            }

        }

        //displayPosition not defined is default
        private void convertLine(int mode, int displayPosition, ref double x1, ref double y1, ref double x2, ref double y2)
        {
            // Copied for the same reason as in convertRectangle. Points are mirrored with size-1
            // rather than size because they are pixel indices, not extents.
            double tempX1 = x1;
            double tempY1 = y1;
            double tempX2 = x2;
            double tempY2 = y2;

            if (mode == (int)ConvMode.EXTERNAL_L_TO_INTERNAL)
            {
                switch (displayPosition)
                {
                    // External to internal for Rotate90 with a 640x480 source: the point (10,20)
                    // maps to y = 10, x = 480 - 1 - 20 = 459.
                    case (int)DisplayType.Rotate90:
                        y1 = tempX1;
                        x1 = _imageSrcHeight - 1 - tempY1;
                        y2 = tempX2;
                        x2 = _imageSrcHeight - 1 - tempY2;
                        break;
                    // Rotate270: the point (10,20) maps to y = 640 - 1 - 10 = 629, x = 20.
                    case (int)DisplayType.Rotate270:
                        y1 = _imageSrcWidth - 1 - tempX1;
                        x1 = tempY1;
                        y2 = _imageSrcWidth - 1 - tempX2;
                        x2 = tempY2;
                        break;
                    // Rotate180 mirrors each point within the same dimensions: (10,20) maps to
                    // (629,459).
                    case (int)DisplayType.Rotate180:
                        y1 = _imageSrcHeight - 1 - tempY1;
                        x1 = _imageSrcWidth - 1 - tempX1;
                        y2 = _imageSrcHeight - 1 - tempY2;
                        x2 = _imageSrcWidth - 1 - tempX2;
                        break;
                }

                // Each coordinate is clamped into 0..size-1 of the current, rotated frame.
                if (x1 < 0)
                {
                    x1 = 0;
                }
                if (x1 >= _currentImageWidth)
                {
                    x1 = _currentImageWidth - 1;
                }
                if (y1 < 0)
                {
                    y1 = 0;
                }
                if (y1 >= _currentImageHeight)
                {
                    y1 = _currentImageHeight - 1;
                }
                if (x2 < 0)
                {
                    x2 = 0;
                }
                if (x2 >= _currentImageWidth)
                {
                    x2 = _currentImageWidth - 1;
                }
                if (y2 < 0)
                {
                    y2 = 0;
                }
                if (y2 >= _currentImageHeight)
                {
                    y2 = _currentImageHeight - 1;
                }
            }
            else if (mode == (int)ConvMode.INTERNAL_L_TO_EXTERNAL)
            {
                switch (displayPosition)
                {
                    // Inverse of the Rotate90 mapping: internal (459,10) gives y = 480 - 1 - 459 =
                    // 20 and x = 10.
                    case (int)DisplayType.Rotate90:
                        y1 = _imageSrcHeight - 1 - tempX1;
                        x1 = tempY1;
                        y2 = _imageSrcHeight - 1 - tempX2;
                        x2 = tempY2;
                        break;
                    // Inverse of the Rotate270 mapping: internal (20,629) gives x = 640 - 1 - 629
                    // = 10 and y = 20.
                    case (int)DisplayType.Rotate270:
                        x1 = _imageSrcWidth - 1 - tempY1;
                        y1 = tempX1;
                        x2 = _imageSrcWidth - 1 - tempY2;
                        y2 = tempX2;
                        break;
                    case (int)DisplayType.Rotate180:
                        y1 = _imageSrcHeight - 1 - tempY1;
                        x1 = _imageSrcWidth - 1 - tempX1;
                        y2 = _imageSrcHeight - 1 - tempY2;
                        x2 = _imageSrcWidth - 1 - tempX2;
                        break;
                }

                // Each coordinate is clamped into 0..size-1 of the unrotated source frame.
                if (x1 < 0)
                {
                    x1 = 0;
                }
                if (x1 >= _imageSrcWidth)
                {
                    x1 = _imageSrcWidth - 1;
                }
                if (y1 < 0)
                {
                    y1 = 0;
                }
                if (y1 >= _imageSrcHeight)
                {
                    y1 = _imageSrcHeight - 1;
                }
                if (x2 < 0)
                {
                    x2 = 0;
                }
                if (x2 >= _imageSrcWidth)
                {
                    x2 = _imageSrcWidth - 1;
                }
                if (y2 < 0)
                {
                    y2 = 0;
                }
                if (y2 >= _imageSrcHeight)
                {
                    y2 = _imageSrcHeight - 1;
                }
            }

        }

        /// <summary>
        /// Relays a mouse press on the panel, with the control as the sender and the original event
        /// args.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> panelMouseDown;

        private void displayImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            panelMouseDown(this, e);
        }

        /// <summary>
        /// Relays a mouse release on the panel in the same way as panelMouseDown.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> panelMouseUp;

        private void displayImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            panelMouseUp(this, e);
        }

        /// <summary>
        /// Relays every mouse move over the panel in the same way; this is separate from the
        /// per-shape move handlers above.
        /// </summary>
        public event EventHandler<MouseEventArgs> panelMouseMove;

        private void displayImage_MouseMove(object sender, MouseEventArgs e)
        {
            panelMouseMove(this, e);
        }



    }
}
