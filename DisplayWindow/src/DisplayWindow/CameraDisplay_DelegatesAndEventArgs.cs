namespace DisplayWindow
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for CameraDisplay.xaml
    /// </summary>
    public partial class CameraDisplay : UserControl
    {
        private delegate void setLineDataDelegate(IntPtr data, int imageWidth, int imageHeight, int stride, HistogramControl.Histogram.Mode mode);

        private delegate int setPictureDelegate(IntPtr data, int offset);
        
        private delegate void updateColorPickerDelegate();

        private delegate void updateZoomDelegate();

        private delegate void updateGammaDelegate();

        private delegate void updateBayerDelegate();

        public delegate void updateImageTextDelegate();

        public delegate void turnImageDelegate();

        private delegate void setRoiEnabledDelegate(bool state, USED_ROI roi);

        private delegate void setRoiDelegate(int left, int top, int width, int height, USED_ROI roi);

        private delegate void setRoiColorDelegate(SolidColorBrush brush, USED_ROI roi);

        private delegate void setRoiMaxSizeDelegate(int size, USED_ROI roi);

        private delegate void setWindowBackgroundTitleDelegate(string info);

        private delegate void setWindowBackgroundTitleColorDelegate(Brush color);

        private delegate void setWindowTitleDelegate(string title, string tooltip);

    }

    /// <summary>
    /// Histogram Position class 
    /// </summary>
    public class HistogramPosition
    {
        /// <summary>
        /// x position
        /// </summary>
        public int x;

        /// <summary>
        /// y position
        /// </summary>
        public int y;

        /// <summary>
        /// width 
        /// </summary>
        public int width;

        /// <summary>
        /// height
        /// </summary>
        public int height;

        /// <summary>
        /// Public constructor for histogram position class
        /// </summary>
        public HistogramPosition(int posX, int posY, int w, int h)
        {
            // The values are stored as given with no range check, so zero or negative sizes and
            // off-screen positions are kept unchanged.
            x = posX;
            y = posY;
            width = w;
            height = h;
        }

        /// <summary>
        /// returns the current position of the histogram if this display has changed
        /// </summary>
        public void getPosition(ref int posX, ref int posY, ref int w, ref int h)
        {
            // The four ref arguments are overwritten with the stored values. Whatever the caller
            // passed in is discarded, so callers need no initial values beyond what C# requires
            // for ref.
            posX = x;
            posY = y;
            w = width;
            h = height;
        }
    }

    /// <summary>
    /// ROI Position class
    /// </summary>
    public class ROIPosition : EventArgs
    {
        /// <summary>
        /// x position of the ROI
        /// </summary>
        public int roiXOff;

        /// <summary>
        /// y position of the ROI
        /// </summary>
        public int roiYOff;

        /// <summary>
        /// width of the ROI
        /// </summary>
        public int roiWidth;

        /// <summary>
        /// height of the ROI
        /// </summary>
        public int roiHeight;

        /// <summary>
        /// Number of the ROI (1, 2, 3...)
        /// </summary>
        private CameraDisplay.USED_ROI roiUsed;

        /// <summary>
        /// ID of the display
        /// </summary>
        public int displayID;

        /// <summary>
        /// Public constructor for ROI position class
        /// </summary>
        public ROIPosition(int roix, int roiy, int roiwidth, int roiheight, int ID, CameraDisplay.USED_ROI roi)
        {
            // The fields are public and mutable. Any event handler can change them, and later
            // handlers of the same event then see the changed values.
            this.roiXOff = roix;
            this.roiYOff = roiy;
            this.roiWidth = roiwidth;
            this.roiHeight = roiheight;
            this.roiUsed = roi;
            // The display is identified here by displayID, but ROIMouseUp and LineMouseUp use id
            // for the same purpose. Handlers must read the field that matches the event type.
            this.displayID = ID;
        }
    }

    /// <summary>
    /// returns the new size of the ROI to the main class
    /// </summary>
    public class ROIMouseUp : EventArgs
    {
        /// <summary>
        /// x offset of the ROI
        /// </summary>
        public int roiXOff;

        /// <summary>
        /// y offset of the ROI
        /// </summary>
        public int roiYOff;

        /// <summary>
        /// width of the ROI
        /// </summary>
        public int roiWidth;

        /// <summary>
        /// height of the ROI
        /// </summary>
        public int roiHeight;

        /// <summary>
        /// ID of the display in which the ROI exists
        /// </summary>
        public int id;

        /// <summary>
        /// public constructor for ROI mouse up class
        /// </summary>
        public ROIMouseUp(int roix, int roiy, int roiwidth, int roiheight, int ID)
        {
            // The rectangle is passed through without clamping to the image size. A width or
            // height of zero arrives as given.
            this.roiXOff = roix;
            this.roiYOff = roiy;
            this.roiWidth = roiwidth;
            this.roiHeight = roiheight;
            id = ID;
        }
    }

    /// <summary>
    /// returns the new position of the profile line to the main class
    /// </summary>
    public class LineMouseUp : EventArgs
    {
        /// <summary>
        /// x position of the profile line start position
        /// </summary>
        public int x1;

        /// <summary>
        /// y position of the profile line start position
        /// </summary>
        public int y1;

        /// <summary>
        /// x position of the profile line end position
        /// </summary>
        public int x2;

        /// <summary>
        /// y position of the profile line end position
        /// </summary>
        public int y2;

        /// <summary>
        /// ID of the display in which the line exists
        /// </summary>
        public int id;

        /// <summary>
        /// public constructor for Line mouse up class
        /// </summary>
        public LineMouseUp(int _x1, int _y1, int _x2, int _y2, int ID)
        {
            // The start and end points are kept in the order given and are not sorted. x1 may be
            // greater than x2 and y1 greater than y2, so consumers must not assume a left-to-right
            // line.
            this.x1 = _x1;
            this.y1 = _y1;
            this.x2 = _x2;
            this.y2 = _y2;
            // If both points are equal, the line has zero length. Consumers computing a profile
            // from it get a single point.
            id = ID;
        }
    }

    /// <summary>
    /// Binds a double value with a defined format in xaml
    /// </summary>
    public class DoubleConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Double converter, used to convert values in XAMLs
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed straight to double, so a boxed int, a decimal or null throws
            // here instead of being formatted. Bind this converter only to double properties.
            string retVal = string.Format("{0:F2}", (double)value);
            return retVal;
        }

        /// <summary>
        /// Double converter back, always returns 0
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This returns a boxed int 0, not a double, whatever text was entered. Use the
            // converter only on one-way bindings, because a two-way binding would write 0 back to
            // the source.
            return 0;
        }
    }

    /// <summary>
    /// This class is designed to save changed settings after a reconnect.
    /// The Display class will not know nothing about the parameters after a reconnect.
    /// The CMainWindow will use these changes to apply them after the reconnect.
    /// </summary>
    public class AppliedChanges
    {
        /// <summary>
        /// Gamma factors which were applied but the Display class does not know this setting
        /// </summary>
        public bool gammaFactors;

        /// <summary>
        /// Bayer factors which were applied but the Display class does not know this setting
        /// </summary>
        public bool bayerFactors;

        /// <summary>
        /// Contrast setting  which were applied during a connection 
        /// but the Display class does not know this setting
        /// </summary>
        public bool contrast;

        /// <summary>
        /// Brightness setting which were applied during a connection 
        /// but the Display class does not know this setting
        /// </summary>
        public bool brightness;

        /// <summary>
        /// Image rotation setting which were applied during a connection 
        /// but the Display class does not know this setting
        /// </summary>
        public bool rotation;

        /// <summary>
        /// Image image light text which were applied during a connection 
        /// but the Display class does not know this setting
        /// </summary>
        public bool informationField;

        /// <summary>
        /// Image cropping setting which were applied during a connection 
        /// but the Display class does not know this setting
        /// </summary>
        public bool imageCrop;

        /// <summary>
        /// Image marker setting which were applied during a connection 
        /// but the Display class does not know this setting
        /// </summary>
        public bool imageMarker;

        /// <summary>
        /// Image grid lines which were applied during a connection 
        /// but the Display class does not know this setting
        /// </summary>
        public bool gridLines;

        /// <summary>
        /// if true image horizontal or vertical flipping image flipping
        /// is enabled
        /// </summary>
        public bool imageFlip;
    }

    /// <summary>
    /// Custom EventArg to emit the display ID and ROI mode
    /// </summary>
    public class SelectionArgs : EventArgs
    {
        /// <summary>
        /// Display window ID
        /// </summary>
        public int windowID;

        /// <summary>
        /// ROI, crop ...
        /// </summary>
        public CameraDisplay.Mode windowType;

        /// <summary>
        /// if true it is an external window otherwise it is not
        /// </summary>
        public bool externalWnd;

        /// <summary>
        /// public Constructor requires a parameter
        /// </summary>
        public SelectionArgs(int val, CameraDisplay.Mode mode, bool ext)
        {
            // The mode and external flag are stored without checking. Receivers distinguish an
            // external window only through externalWnd, not through windowID.
            windowID = val;
            windowType = mode;
            this.externalWnd = ext;
        }
    }

    /// <summary>
    /// Holds which overlays are saved together with an image.
    /// </summary>
    public class DisplayExceptions
    {
        /// <summary>
        /// The default value is true after the save that value is overwritten
        /// there will be a dialog window to ask for this parameter
        /// </summary>
        public bool saveImageMarkers;

        /// <summary>
        /// The default value is true after the save that value is overwritten
        /// there will be a dialog window to ask for this parameter
        /// </summary>
        public bool saveInfoLine;

        /// <summary>
        /// The default value is true after the save that value is overwritten
        /// there will be a dialog window to ask for this parameter
        /// </summary>
        public bool saveGridLines;

        /// <summary>
        /// public constructor for display exceptions
        /// </summary>
        public DisplayExceptions()
        {
            // All overlays are saved with an image by default. A fresh instance therefore includes
            // image markers, the info line and grid lines until a caller clears them.
            this.saveImageMarkers = true;
            this.saveInfoLine = true;
            this.saveGridLines = true;
        }
    }
}
