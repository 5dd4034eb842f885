/*
 * Holds the shared declarations of the CameraDisplay control (a read-only BitmapSource dependency
 * property, a set of delegate types, and enums for window views, interpolation, image source
 * modes, information line modes and ROI use) along with three UI event handlers. The gamma handler
 * links or unlinks the red, green and blue sliders through WPF bindings. The recent-comment button
 * copies _recentInfoLineText back into the comment box. The thickness combo box pushes its
 * selection to every line and ellipse marker held in the marker dictionaries, through
 * _displayPanel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PluginInterface;
using Display;
using System.Windows.Interop;
using System.Windows.Shapes;
using HistogramControl;

namespace DisplayWindow
{
    public partial class CameraDisplay : System.Windows.Controls.UserControl
    {
        #region members

        /// <summary>
        /// Static and not readonly, so one value is shared by all CameraDisplay instances and can
        /// be reassigned at runtime.
        /// </summary>
        private static int MAX_COMMENT_LENGTH = 110;

        /// <summary>
        /// Registered as read-only with a null default. Only code holding this private key can set
        /// the value through SetValue, while other code reads or binds to it through the public
        /// BitmapSourceProperty below.
        /// </summary>
        private static readonly DependencyPropertyKey BitmapSourcePropertyKey = DependencyProperty.RegisterReadOnly("BitmapSource", typeof(System.Windows.Interop.InteropBitmap), typeof(CameraDisplay), new UIPropertyMetadata(null));
        public static readonly DependencyProperty BitmapSourceProperty = BitmapSourcePropertyKey.DependencyProperty;

        #endregion

        #region delegates

        /// <summary>
        /// Each delegate type fixes one method signature so a method of that shape can be wrapped
        /// and invoked through a delegate instance. The private ones are usable only inside
        /// CameraDisplay.
        /// </summary>
        private delegate void addMarkersToImageSourceDelegate(IntPtr source, int stride, int height, bool isColor);
        private delegate void addEllipseMarkerDelegate(Point pos, double width, double height, Color color);
        private delegate void addTextMarkerDelegate(Point pos, double width, double height, string text, Color color);
        private delegate void addLineMarkerDelegate(Point x1, Point x2, Color color);
        private delegate void createInfoLineDelegate();
        private delegate void disableGridLinesDelegate();
        private delegate void setGridSettingsDelegate(int hDist, int vDist, SolidColorBrush brush);
        private delegate void setHistogramDataDelegate(IntPtr data, int imageWidth, int imageHeight, int stride, HistogramControl.Histogram.Mode mode);
        private delegate void drawHistogramDelegate(int[] buffer, int bufferSize, HistogramControl.Histogram.Mode mode);
        private delegate void drawLineDelegate(byte[] buffer, int bufferSize, HistogramControl.Histogram.Mode mode);
        private delegate void setColorModeDelegate(int mode);
        private delegate Color getEllipseMarkerColorDelegate(int marker);
        private delegate Color getLineMarkerColorDelegate(int marker);
        private delegate Color getTextMarkerColorDelegate(int marker);
        private delegate string getTextMarkerTextDelegate(int marker);
        private delegate void enableCommentCtrlDelegate(bool enable);
        private delegate void enableContrastCtrlDelegate(bool enable);
        private delegate void enableBrightnessCtrlDelegate(bool enable);
        private delegate void enableGammaCtrlDelegate(bool enable);
        private delegate void enableGridCtrlDelegate(bool enable);
        private delegate void enableImageCanvasDelegate(bool enable);
        private delegate void enableMarkerCtrlDelegate(bool enable);
        private delegate void enableZoomCtrlDelegate(bool enable);
        private delegate void enableColorPickerCtrlDelegate(bool enable);
        private delegate void setDisplayPositionDelegate(Point pos);
        private delegate int getControlHeightDelegate();
        private delegate int getControlWidthDelegate();
        private delegate Point getDisplayPositionDelegate();
        private delegate double getZoomDelegate();
        private delegate void initZoomDelegate(double value);
        private delegate void closeFlipPopupWindowDelegate();
        private delegate bool isImageCanvasEnabledDelegate();
        private delegate bool isColorPickerActiveDelegate();
        private delegate int insertImageTextDelegate(long address);
        private delegate int setImageDataDelegate(int width, int height, ImageFormats mode, int colorMatrix);
        /// <summary>
        /// Public, unlike most delegate types here, so code outside CameraDisplay can create and
        /// pass delegates of this shape.
        /// </summary>
        public delegate void displayImageDataDelegate(IntPtr data, int width, int height, int stride);
        private delegate void setExportProgressInfoControlDelegate(System.Windows.Controls.Control control);

        // camera view manager externalal wnd delegates
        public delegate void createNewBitmapSourceDelegate(int imgWidthDisplay, int imgHeightDisplay,
                                                           System.Windows.Media.PixelFormat format, int imgStrideDisplay);
        /// <summary>
        /// Returns an int, so a wrapped method can hand a numeric result back to the caller.
        /// </summary>
        public delegate int createInfoTextDelegate(string text, int imageWidth);

        #endregion

        #region private enums

        /// <summary>
        /// Explicit values keep each member's numeric meaning fixed even if members are reordered
        /// or cast to int.
        /// </summary>
        private enum HistogramMode
        {
            LINE = 0,
            HISTOGRAM = 1,
            NONE = 2
        }

        #endregion

        #region public enums

        #region left alignment

        /// <summary>
        /// defines the view mode of an external wnd
        /// </summary>
        public enum ExternalWindowView
        {
            MAXIMIZED = 0,
            NORMAL = 1
        }

        /// <summary>
        /// defines the used view mode of a camera view management wnd
        /// </summary>
        public enum InternalWindowView
        {
            MAXIMIZED = 0,
            TILED = 1
        }

        /// <summary>
        /// defines all possible interpolation methods for bayer conversion
        /// </summary>
        public enum INTERPOLATION_METHOD
        {
            NEAREST_NEIGHBOUR = 0,
            BILINEAR = 1,
            BICUBIC = 2
        }

        /// <summary>
        /// defines all possible modes of an image source
        /// </summary>
        public enum Mode
        {
            LIVE = 0,
            RECORD_PREVIEW = 1,
            PLAYBACK = 2,
            NONE = 3
        }

        /// <summary>
        /// NONE is 0, so a default-initialized field of this type starts as NONE.
        /// </summary>
        public enum InformationLineMode
        {
            NONE = 0,
            RECORD = 1,
            SAVE = 2,
            PLAYBACK = 3,
            ERROR = 4,
            RECORD_FINISHED = 5
        }

        // CoaXPress velocity start
        /// <summary>
        /// defines all possible roi used
        /// </summary>
        public enum USED_ROI
        {
            TRIGGER = 0,
            HISTOGRAMM = 1,
            ROI_CONTROL = 2,
            RESET = 3
        }
        #endregion
        // CoaXPress velocity end

        #endregion


        #region methods

        private void ckb_Gamma_MoveAll_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats both unchecked and the
            // indeterminate null state as off.
            if (ckb_Gamma_MoveAll.IsChecked == true)
            {
                // Binding G and B on R!
                Binding BindRed = new Binding();
                BindRed.Source = gammeRedSLD;
                BindRed.Path = new PropertyPath(Slider.ValueProperty);
                BindRed.Mode = BindingMode.TwoWay;

                Binding BindBlue = new Binding();
                BindBlue.Source = gammeBlueSLD;
                BindBlue.Path = new PropertyPath(Slider.ValueProperty);
                BindBlue.Mode = BindingMode.TwoWay;

                // The bindings form a chain: blue follows red and green follows blue, so moving
                // red updates blue and then green. Because both bindings are TwoWay, moving blue
                // or green also pushes the value back up the chain to red.
                gammeBlueSLD.SetBinding(Slider.ValueProperty, BindRed);
                gammeGreenSLD.SetBinding(Slider.ValueProperty, BindBlue);

            }
            else
            {
                // Clear bindings of G and B
                BindingOperations.ClearBinding(gammeBlueSLD, Slider.ValueProperty);
                BindingOperations.ClearBinding(gammeGreenSLD, Slider.ValueProperty);
                // Adjust colors
                gammeBlueSLD.Value = gammeRedSLD.Value;
                gammeGreenSLD.Value = gammeRedSLD.Value;

            }

        }

        private void btn_InfoLine_RecentComment_Click(object sender, RoutedEventArgs e)
        {
            // A null, empty or whitespace-only recent text leaves the comment box untouched.
            if (string.IsNullOrWhiteSpace(_recentInfoLineText))
                return;

            commentTB.Text = _recentInfoLineText;
            commentTB.Focus();
            // Setting SelectionStart to the text length puts the caret after the last character,
            // so further typing appends to the restored comment.
            commentTB.SelectionStart = commentTB.Text.Length;
        }

                
        private void ThicknessCB_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, so there is no thickness to apply.
            // The IsLoaded check ignores selection changes raised before the control has finished
            // loading.
            if (this.IsLoaded && ThicknessCB.SelectedIndex!= -1)
            {
                // Each dictionary value is unboxed as uint and passed as the panel's first
                // argument. SelectedItem must hold a boxed int, otherwise the cast throws
                // InvalidCastException.
                foreach (object i in _imageLineMarkerList.Keys)
                    _displayPanel.setLineStrokeThickness((uint)_imageLineMarkerList[i], (int)ThicknessCB.SelectedItem);
                
                // Ellipse markers get the same selected thickness as line markers, so both marker
                // kinds stay consistent after one selection change.
                foreach (object i in _imageEllipseMarkerList.Keys)
                    _displayPanel.setCircleStrokeThickness((uint)_imageEllipseMarkerList[i], (int)ThicknessCB.SelectedItem);
            }
        }

        #endregion

        /// <summary>
        /// Static, so this flag is shared by every CameraDisplay instance rather than kept per
        /// control.
        /// </summary>
        private static bool _mouseWheelOverImageWithStrg = false;
    }
}
