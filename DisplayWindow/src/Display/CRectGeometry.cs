using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Display
{
    /// <summary>
    /// A rectangle (ROI), ellipse or text box on the display panel's overlay canvas. Position and
    /// size are kept in image coordinates and drawn at the panel's zoom rate. The text box takes
    /// the marker text as the user types it. An ellipse gets a transparent helper rectangle
    /// (_moveRect) over its bounding box, so that its edges and corners can be grabbed like a
    /// rectangle's. Mouse events of the shape and of the helper are passed on with the element
    /// under the mouse as sender, also those the text box handles itself. A new shape is hidden
    /// until setVisible(true).
    /// </summary>
    public class CRectGeometry
    {
        public enum STYLE
        {
            RECTANGLE = 0,
            ELLIPSE = 1,
            TEXT = 2
        }

        /// <summary>Smallest width and height a mouse drag may leave, in image pixels.</summary>
        private const int MIN_SIZE = 16;

        public int ID;
        public bool _isCentered = false;
        public FrameworkElement _rect;
        public Rectangle _moveRect;

        public event EventHandler<MouseButtonEventArgs> MouseDown;
        public event EventHandler<MouseButtonEventArgs> MouseUp;
        public event EventHandler<MouseEventArgs> MouseMove;
        public event EventHandler<MouseEventArgs> MouseLeave;

        private STYLE _style;
        private double _x, _y, _w, _h;
        private int _maxSize = 0;
        private SolidColorBrush _brush = Brushes.Red;

        public CRectGeometry(STYLE style, Canvas canvas)
        {
            _style = style;
            switch (style)
            {
                case STYLE.ELLIPSE:
                    _rect = new Ellipse();
                    break;
                case STYLE.TEXT:
                    TextBox textBox = new TextBox();
                    textBox.Background = Brushes.Transparent;
                    _rect = textBox;
                    break;
                default:
                    // The transparent fill makes the inside of the ROI take the mouse, so it can
                    // be moved.
                    Rectangle rectangle = new Rectangle();
                    rectangle.Fill = Brushes.Transparent;
                    _rect = rectangle;
                    break;
            }
            _moveRect = new Rectangle();
            _moveRect.Fill = Brushes.Transparent;
            foreach (FrameworkElement element in new FrameworkElement[] { _rect, _moveRect })
            {
                element.Visibility = Visibility.Collapsed;
                element.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(shape_MouseDown), true);
                element.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(shape_MouseUp), true);
                element.MouseMove += new MouseEventHandler(shape_MouseMove);
                element.MouseLeave += new MouseEventHandler(shape_MouseLeave);
            }
            setColor(_brush);
        }

        public void setTooTip(string text)
        {
            _rect.ToolTip = text;
            _moveRect.ToolTip = text;
        }

        public void setText(string text)
        {
            if (_rect is TextBox)
            {
                ((TextBox)_rect).Text = text;
            }
        }

        public void getText(ref string text)
        {
            if (_rect is TextBox)
            {
                text = ((TextBox)_rect).Text;
            }
        }

        public SolidColorBrush getBrush()
        {
            return _brush;
        }

        public void setColor(SolidColorBrush brush)
        {
            _brush = brush;
            if (_rect is Shape)
            {
                ((Shape)_rect).Stroke = brush;
            }
            else
            {
                ((TextBox)_rect).Foreground = brush;
                ((TextBox)_rect).BorderBrush = brush;
            }
        }

        public void setStrokeThickness(int strokeThickness)
        {
            if (_rect is Shape)
            {
                ((Shape)_rect).StrokeThickness = strokeThickness;
            }
        }

        /// <summary>
        /// The largest area in image pixels (width x height); 0 means no limit.
        /// </summary>
        public void setMaxSize(int maxSize)
        {
            _maxSize = maxSize;
            setRect(_x, _y, _w, _h);
        }

        public int getMinSize()
        {
            return MIN_SIZE;
        }

        public void setVisible(bool state)
        {
            _rect.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            _moveRect.Visibility = (state && _style == STYLE.ELLIPSE) ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool isHelperRectVisible()
        {
            return _moveRect.Visibility == Visibility.Visible;
        }

        public void getRect(ref double x, ref double y, ref double width, ref double height)
        {
            x = _x;
            y = _y;
            width = _w;
            height = _h;
        }

        /// <summary>
        /// Stores the rectangle. Above the maximum area the height is cut to fit it.
        /// </summary>
        public void setRect(double x, double y, double width, double height)
        {
            if (_maxSize > 0 && width > 0 && width * height > _maxSize)
            {
                height = Math.Max(1, Math.Floor(_maxSize / width));
            }
            _x = x;
            _y = y;
            _w = width;
            _h = height;
        }

        /// <summary>
        /// Places the shape (and its helper rectangle) on the canvas at the given zoom rates.
        /// </summary>
        public void drawRect(double zoomRateX, double zoomRateY)
        {
            foreach (FrameworkElement element in new FrameworkElement[] { _rect, _moveRect })
            {
                Canvas.SetLeft(element, _x * zoomRateX);
                Canvas.SetTop(element, _y * zoomRateY);
                element.Width = Math.Max(0, _w * zoomRateX);
                element.Height = Math.Max(0, _h * zoomRateY);
            }
        }

        public void addToPanel(Canvas canvas)
        {
            canvas.Children.Add(_rect);
            canvas.Children.Add(_moveRect);
        }

        public void removeFromPanel(Canvas canvas)
        {
            canvas.Children.Remove(_rect);
            canvas.Children.Remove(_moveRect);
        }

        private void shape_MouseDown(object sender, MouseButtonEventArgs e)
        {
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
