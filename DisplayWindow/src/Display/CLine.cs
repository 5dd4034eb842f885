/*
 * Keeps a line's end points in image coordinates and turns them into canvas coordinates only when
 * drawLine multiplies them by the zoom rates, so setLine alone changes nothing on screen until
 * drawLine runs again. Two squares are centred on the scaled end points. Whether the squares show
 * depends on both the showPoints flag of the last drawLine and the line's own visibility, so
 * updatePointVisibility runs after either one changes. Mouse events from the line and both squares
 * go out through this class's own events with the original shape as sender, which lets a handler
 * tell the line from _point1 or _point2.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Display
{
    /// <summary>
    /// A line on the display panel's overlay canvas. The end points are kept in image coordinates
    /// and drawn at the panel's zoom rate. Two small squares (_point1, _point2) mark the end points
    /// and can be dragged. Mouse events of the line and of the squares are passed on with the
    /// shape under the mouse as sender. A new line is hidden until setVisible(true).
    /// </summary>
    public class CLine
    {
        /// <summary>
        /// Side of each end-point square in canvas units. drawLine subtracts half of it so the
        /// square's centre sits on the end point: an end at (100, 50) puts the square's top-left
        /// corner at (96, 46).
        /// </summary>
        private const double POINT_SIZE = 8;

        public int ID;
        public Line _line;
        public Rectangle _point1;
        public Rectangle _point2;

        public event EventHandler<MouseButtonEventArgs> MouseDown;
        public event EventHandler<MouseButtonEventArgs> MouseUp;
        public event EventHandler<MouseEventArgs> MouseMove;
        public event EventHandler<MouseEventArgs> MouseLeave;

        /// <summary>
        /// Unscaled image coordinates; setLine and getLine copy them in and out without applying
        /// any zoom.
        /// </summary>
        private double _x1, _y1, _x2, _y2;
        /// <summary>
        /// Only drawLine sets this, so setVisible keeps whatever the last draw chose.
        /// </summary>
        private bool _showPoints = false;

        public CLine()
        {
            _line = new Line();
            _line.Stroke = Brushes.Green;
            _line.StrokeThickness = 1;
            _line.Visibility = Visibility.Collapsed;
            _point1 = new Rectangle();
            _point2 = new Rectangle();
            // One handler set serves all three shapes, and each handler passes on the sender it
            // receives unchanged.
            foreach (Shape shape in new Shape[] { _line, _point1, _point2 })
            {
                shape.MouseDown += new MouseButtonEventHandler(shape_MouseDown);
                shape.MouseUp += new MouseButtonEventHandler(shape_MouseUp);
                shape.MouseMove += new MouseEventHandler(shape_MouseMove);
                shape.MouseLeave += new MouseEventHandler(shape_MouseLeave);
            }
            foreach (Rectangle point in new Rectangle[] { _point1, _point2 })
            {
                point.Width = POINT_SIZE;
                point.Height = POINT_SIZE;
                // The squares start with the line's brush, and setColor keeps all three in step
                // afterwards.
                point.Fill = _line.Stroke;
                point.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only stores the values; call drawLine to move the shape on the canvas.
        /// </summary>
        public void setLine(double x1, double y1, double x2, double y2)
        {
            _x1 = x1;
            _y1 = y1;
            _x2 = x2;
            _y2 = y2;
        }

        public void getLine(ref double x1, ref double y1, ref double x2, ref double y2)
        {
            x1 = _x1;
            y1 = _y1;
            x2 = _x2;
            y2 = _y2;
        }

        /// <summary>
        /// Places the line on the canvas at the given zoom rates. showPoints shows the end-point
        /// squares (user lines); grid lines are drawn without them.
        /// </summary>
        public void drawLine(double zoomRateX, double zoomRateY, bool showPoints)
        {
            _showPoints = showPoints;
            // Example: _x1 = 200 at zoomRateX 0.5 gives X1 = 100 on the canvas.
            _line.X1 = _x1 * zoomRateX;
            _line.Y1 = _y1 * zoomRateY;
            _line.X2 = _x2 * zoomRateX;
            _line.Y2 = _y2 * zoomRateY;
            Canvas.SetLeft(_point1, _line.X1 - POINT_SIZE / 2);
            Canvas.SetTop(_point1, _line.Y1 - POINT_SIZE / 2);
            Canvas.SetLeft(_point2, _line.X2 - POINT_SIZE / 2);
            Canvas.SetTop(_point2, _line.Y2 - POINT_SIZE / 2);
            // Runs after the positions are set, so the squares appear only if the line is visible
            // as well as showPoints being true.
            updatePointVisibility();
        }

        public void addToPanel(Canvas canvas)
        {
            // The line is added before the squares, so the squares lie above it in the canvas's
            // drawing order.
            canvas.Children.Add(_line);
            canvas.Children.Add(_point1);
            canvas.Children.Add(_point2);
        }

        public void removeFromPanel(Canvas canvas)
        {
            canvas.Children.Remove(_line);
            canvas.Children.Remove(_point1);
            canvas.Children.Remove(_point2);
        }

        /// <summary>
        /// The cast holds as long as _line.Stroke is set only by the constructor or setColor, since
        /// _line is a public field.
        /// </summary>
        public SolidColorBrush getBrush()
        {
            return (SolidColorBrush)_line.Stroke;
        }

        public void setColor(SolidColorBrush brush)
        {
            _line.Stroke = brush;
            _point1.Fill = brush;
            _point2.Fill = brush;
        }

        public void setStrokeThickness(int strokeThickness)
        {
            // Changes the line only; the squares keep their POINT_SIZE.
            _line.StrokeThickness = strokeThickness;
        }

        public void setVisible(bool state)
        {
            _line.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            updatePointVisibility();
        }

        private void updatePointVisibility()
        {
            // Example: drawLine(…, true) while the line is collapsed leaves the squares collapsed
            // until setVisible(true).
            Visibility pointVisibility = (_showPoints && _line.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
            _point1.Visibility = pointVisibility;
            _point2.Visibility = pointVisibility;
        }

        private void shape_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Raised only when there are subscribers; the sender is the shape that was hit, not
            // this object.
            if (MouseDown != null) MouseDown(sender, e);
        }

        private void shape_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseUp != null) MouseUp(sender, e);
        }

        private void shape_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseMove != null) MouseMove(sender, e);
        }

        private void shape_MouseLeave(object sender, MouseEventArgs e)
        {
            if (MouseLeave != null) MouseLeave(sender, e);
        }
    }
}
