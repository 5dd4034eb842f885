/*
 * Plain data holders for playback offsets, crop rectangles, tool availability flags and the
 * per-view display state of a camera display. DisplayProperties can be built empty, copied from
 * another instance, or reset in place. The copy constructor rebuilds each of the three marker
 * lists item by item, so markers added to or removed from a copy leave the source lists unchanged;
 * scalar fields and gridBrush are assigned directly, so the brush object is shared between the
 * two. resetSettings sets the same values as the parameterless constructor but empties the
 * existing lists instead of replacing them.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Pairs an offset with an enabled flag; the parameterless constructor gives offset 0 and
    /// enabled.
    /// </summary>
    public class PLAYBACK_PARAMS
    {
        public long _offset;
        public bool _isEnabled = true;
        public PLAYBACK_PARAMS()
        {
            _offset = 0;
            _isEnabled = true;
        }

        public PLAYBACK_PARAMS(long offset, bool isEnabled)
        {
            _offset = offset;
            _isEnabled = isEnabled;
        }
    }

    /// <summary>
    /// A crop rectangle given by offset and size, plus a flag for whether cropping applies; by
    /// default it is inactive with a zero-sized rectangle at the origin.
    /// </summary>
    public class CROP_PARAMETERS
    {
        public bool active;
        public int OffsetX;
        public int OffsetY;
        public int Width;
        public int Height;
        public CROP_PARAMETERS()
        {
            active = false;
            OffsetX = 0;
            OffsetY = 0;
            Width = 0;
            Height = 0;
        }
    }

    /**
      * use this flag to set selected/available value of the
      * flag is set and available is set too, then this tool will be used, if selected but not available, tool will become invisible but saved
      */
    public class ControlParams
    {
        /// <summary>
        /// The -1 initializer never survives construction, because the only constructor overwrites
        /// _ID.
        /// </summary>
        public int _ID = -1;
        public bool _available;

        /// <summary>
        /// Both values come from the caller; there is no parameterless constructor.
        /// </summary>
        public ControlParams(int ID, bool available)
        {
            _ID = ID;
            _available = available;
        }
    };

    /** properties which are connected with one view, refering to CameraDisplay of DisplayWnd.dll */
    public class DisplayProperties
    {
        /** all marker for the display view */
        public class ImageLineMarker
        {
            /// <summary>
            /// A line marker runs from p1 to p2 and is drawn in color.
            /// </summary>
            public System.Windows.Point p1;
            public System.Windows.Point p2;
            public System.Windows.Media.Color color;
            /// <summary>
            /// Both points start at (0,0), and the default Color has all four channels at zero.
            /// </summary>
            public ImageLineMarker()
            {
                p1 = new System.Windows.Point();
                p2 = new System.Windows.Point();
                color = new System.Windows.Media.Color();
            }

            /// <summary>
            /// The points are rebuilt from their coordinates and color is assigned directly.
            /// </summary>
            public ImageLineMarker(System.Windows.Point _p1, System.Windows.Point _p2, System.Windows.Media.Color _color)
            {
                p1 = new System.Windows.Point(_p1.X, _p1.Y);
                p2 = new System.Windows.Point(_p2.X, _p2.Y); ;
                color = _color;
            }
        }

        public class ImageTextMarker
        {
            public System.Windows.Point pos;
            public double width;
            public double height;
            /// <summary>
            /// The initializer keeps text non-null even before a constructor sets it.
            /// </summary>
            public string text = "";
            public System.Windows.Media.Color color;
            /// <summary>
            /// Starts at position (0,0) with zero size, empty text and a Color whose channels are
            /// all zero.
            /// </summary>
            public ImageTextMarker()
            {
                pos = new System.Windows.Point();
                width = 0;
                height = 0;
                text = "";
                color = new System.Windows.Media.Color();
            }

            public ImageTextMarker(System.Windows.Point _pos, double _width, double _height, string _text, System.Windows.Media.Color _color)
            {
                pos = new System.Windows.Point(_pos.X, _pos.Y);
                width = _width;
                height = _height;
                text = _text;
                color = _color;
            }
        }

        /// <summary>
        /// Describes an ellipse by position, width and height; equal width and height give a
        /// circle.
        /// </summary>
        public class ImageEllipseMarker
        {
            public System.Windows.Point pos;
            public double width;
            public double height;
            public System.Windows.Media.Color color;
            /// <summary>
            /// Starts at (0,0) with zero width and height, so it has no area until a size is set.
            /// </summary>
            public ImageEllipseMarker()
            {
                pos = new System.Windows.Point();
                width = 0;
                height = 0;
                color = new System.Windows.Media.Color();
            }

            public ImageEllipseMarker(System.Windows.Point _pos, double _width, double _height, System.Windows.Media.Color _color)
            {
                pos = new System.Windows.Point(_pos.X, _pos.Y);
                width = _width;
                height = _height;
                color = _color;
            }
        }

        /// <summary>
        /// A zoom of 1 is the value the parameterless constructor and resetSettings use.
        /// </summary>
        public double zoom = 1;
        public double brightness;
        public double contrast;
        public int rotation;
        public string userDefinedInfoString;
        public int gridVDist;
        public int gridHDist;
        /// <summary>
        /// Both the parameterless constructor and resetSettings set this to the shared
        /// Brushes.Black instance.
        /// </summary>
        public System.Windows.Media.SolidColorBrush gridBrush;
        public List<ImageLineMarker> imageLineMarker;               // all lines which will be placed over the image
        public List<ImageTextMarker> imageTextMarker;               // place text over the image
        public List<ImageEllipseMarker> imageEllipseMarker;         // place ellipse or circle over the image
        public int flipDirection;
        public double xPos;              // position if image is larger than display window
        public double yPos;

        /// <summary>
        /// construct with one other object as reference
        /// </summary>
        /// <param name="properties"></param>
        public DisplayProperties(DisplayProperties properties)
        {
            // properties and its three marker lists must be non-null, since their Count is read
            // below without checks.
            zoom = properties.zoom;
            brightness = properties.brightness;
            contrast = properties.contrast;
            rotation = properties.rotation;
            userDefinedInfoString = properties.userDefinedInfoString;
            gridVDist = properties.gridVDist;
            gridHDist = properties.gridHDist;
            // Only the brush reference is copied, so both instances point to the same brush
            // object.
            gridBrush = properties.gridBrush;

            // Each new list gets a fresh marker built from the source marker's values, so the two
            // lists hold separate marker objects.
            imageLineMarker = new List<ImageLineMarker>();
            flipDirection = properties.flipDirection;
            for (int i = 0; i < properties.imageLineMarker.Count; i++)
            {
                imageLineMarker.Add(new ImageLineMarker(properties.imageLineMarker[i].p1,
                                                        properties.imageLineMarker[i].p2,
                                                        properties.imageLineMarker[i].color));
            }

            xPos = properties.xPos;
            yPos = properties.yPos;

            // Text markers are copied the same way, including their text string.
            imageTextMarker = new List<ImageTextMarker>();
            for (int i = 0; i < properties.imageTextMarker.Count; i++)
            {
                imageTextMarker.Add(new ImageTextMarker(properties.imageTextMarker[i].pos,
                                                        properties.imageTextMarker[i].width,
                                                        properties.imageTextMarker[i].height,
                                                        properties.imageTextMarker[i].text,
                                                        properties.imageTextMarker[i].color));
            }

            // Ellipse markers are copied the same way as the line and text markers above.
            imageEllipseMarker = new List<ImageEllipseMarker>();
            for (int i = 0; i < properties.imageEllipseMarker.Count; i++)
            {
                imageEllipseMarker.Add(new ImageEllipseMarker(properties.imageEllipseMarker[i].pos,
                                                              properties.imageEllipseMarker[i].width,
                                                              properties.imageEllipseMarker[i].height,
                                                              properties.imageEllipseMarker[i].color));
            }
        }

        /// <summary>
        /// Sets the same values as resetSettings but creates new, empty marker lists.
        /// </summary>
        public DisplayProperties()
        {
            zoom = 1;
            brightness = 0;
            contrast = 0;
            rotation = 0;
            userDefinedInfoString = "";
            gridVDist = 0;
            gridHDist = 0;
            gridBrush = System.Windows.Media.Brushes.Black;
            imageLineMarker = new List<ImageLineMarker>();
            imageTextMarker = new List<ImageTextMarker>();
            imageEllipseMarker = new List<ImageEllipseMarker>();
            flipDirection = 0;
            xPos = 0;
            yPos = 0;
        }

        /// <summary>
        /// reset settings to default
        /// </summary>
        public void resetSettings()
        {
            // Sets the fields back to the parameterless constructor's values.
            zoom = 1;
            brightness = 0;
            contrast = 0;
            rotation = 0;
            userDefinedInfoString = "";
            gridVDist = 0;
            gridHDist = 0;
            gridBrush = System.Windows.Media.Brushes.Black;
            // The lists are cleared in place, not replaced, so any other code holding these list
            // objects sees them become empty.
            imageLineMarker.Clear();
            imageTextMarker.Clear();
            imageEllipseMarker.Clear();
            flipDirection = 0;
            xPos = 0;
            yPos = 0;
        }
    }
}
