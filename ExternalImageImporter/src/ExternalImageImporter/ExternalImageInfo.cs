/*
 * Loads a still-image sequence or a user-picked list of image files from disk and serves each
 * frame as raw pixels in one unmanaged buffer. Call setImageMode and fill the path fields first.
 * allocate then finds the first file that exists, takes its size and bit depth and allocates the
 * buffer, and getImagePtr decodes each requested frame into that same buffer. getInfoControl
 * lazily builds an info row whose column widths follow a header control shared by every instance.
 * Annotation edits made in that row are saved to an INI file.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Runtime.InteropServices;
using PluginInterface;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using IniHelper;

namespace ExternalImageImporter
{
    public class ExternalImageInfo 
    {
        /// <summary>
        /// Static, so every instance hands out the same header control, and createInfoControl's
        /// visibility changes to it affect all rows.
        /// </summary>
        static private InfoHeader _infoHeader = new InfoHeader();

        public int _id;
        private InfoPanel _infoPanel = null;
        /// <summary>
        /// A _bayerMode of -1 selects 8-bit gray in allocate; 1 to 4 select a Bayer layout.
        /// </summary>
        public int _width, _height, _bpp, _bayerMode = -1;
        public ImageFormats _format;
        public GammaInfo _gammaInfo;
        public BayerInfo _bayerInfo;
        public string _directory, _extension;
        /// <summary>
        /// Unmanaged buffer sized in allocate and overwritten by every successful getImagePtr call.
        /// </summary>
        private IntPtr _ptrPlaybackImage = IntPtr.Zero;
        private string _currentDisplayedFileName = "";
        public long _count = 0;
        public List<string> _openedFilesList;
        /// <summary>
        /// Read in triples: index i is the first file number of a run, and index i+2 is how many
        /// frames the run holds. Index i+1 is not read here.
        /// </summary>
        public List<long> _openedFilesRange;
        public string _externalImageInfoComment;
        public string _recordDate;
        public int _framerate, _exposureTime;
        public string _camera, _serial, _firmware;
        public bool _additionalInfoAvailable;
        public string _additionalInfoFilePath;
        public string _exportName;
        public string _source;
        public ImageBLITZInfo _imageBlitz;
        public ExternalFileMode _externalFileMode;
        public FileInfo _ffinfo;

        /// <summary>
        /// Index of the first file that exists, found by allocate. getImagePtr adds it to each
        /// requested frame, so frame 0 is the first readable file.
        /// </summary>
        private long _firstAvailableFrame;

        public event EventHandler<ImageBLITZOnFile> imageBLITZOnFileClicked;
        /// <summary>
        /// Stamps this instance's id into the event args before re-raising, so listeners can tell
        /// which file the click came from.
        /// </summary>
        private void _infoPanel_imageBLITZOnFileClicked(object sender, ImageBLITZOnFile e )
        {
            e._file = _id;
            imageBLITZOnFileClicked( this, e);
        }

        public enum ExternalFileMode { USERSELECTED, SEQUENCE };

        public ExternalImageInfo(int ID)
        {
            _id = ID;
            _format = new ImageFormats();
            _bayerInfo = new BayerInfo( 1,1,1);
            _gammaInfo = new GammaInfo(1,1,1);
            _bayerMode = -1;
            _directory = "";
            _extension = "";
            _count = 0;
            _openedFilesList = new List<string>();
            _openedFilesRange = new List<long>();
            _externalImageInfoComment = string.Empty;
            _recordDate = string.Empty;
            _framerate = 0;
            _exposureTime = 0;
            _camera = string.Empty;
            _serial = string.Empty;
            _firmware = string.Empty;
            _additionalInfoAvailable = false;
            _additionalInfoFilePath = string.Empty;
            _exportName = string.Empty;
            _ptrPlaybackImage = IntPtr.Zero;
            _imageBlitz = new ImageBLITZInfo();
        }
        public void setImageMode( ExternalFileMode mode)
        {
            _externalFileMode = mode;
        }
        /// <summary>
        /// Maps a zero-based frame index to a full path, or returns "" when there is no file for
        /// that index.
        /// </summary>
        private string getImagePath(long image)
        {
            if (_externalFileMode == ExternalFileMode.SEQUENCE)
            {
                if (image > _count)
                {
                    return "";
                }
                // Walks the runs, adding up their frame counts until the total passes the index.
                // For example, with runs (100, _, 5) and (200, _, 3), image 6 gives frame=8 in the
                // second run, so rframe = 200+2-(8-7) = 201. That is file 201, padded to ten
                // digits.
                long frame = 0;
                for( int i = 0; i < _openedFilesRange.Count; i+=3)
                {
                    frame += _openedFilesRange[i + 2];
                    if (frame >= (image + 1))
                    {
                        long rframe = _openedFilesRange[i] + (_openedFilesRange[i+2]-1) - (frame - (image+1));
                        return _directory + "\\" + _exportName + string.Format("{0:0000000000}", rframe) + _extension;
                    }
                }
                return "";
            }
            if (_openedFilesList.Count == 0)
            {
                return "";
            }
            // In user-selected mode, an index past the end is clamped to the last file instead of
            // failing.
            if (image >= _openedFilesList.Count)
            {
                image = _openedFilesList.Count - 1;
            }
            return _directory + "\\" + _openedFilesList[(int)image];
        }
        public long getNumberOfImages()
        {
            return _count;
        }
        public void free()
        {
            // Releases the buffer from allocate. Only call it when no caller still holds a pointer
            // returned by getImagePtr.
            if( _ptrPlaybackImage != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(_ptrPlaybackImage);
            }
        }
        /// <summary>
        /// Returns 0 once the format and buffer are ready. Returns -1 when there are no images, no
        /// file exists, or the first file is empty or is neither 8 nor 32 bits per pixel.
        /// </summary>
        public int allocate()
        {
            long Count = getNumberOfImages();
            if (Count > 0)
            {
                long firstAvailableFrame = -1;
                // Scans from frame 0 and stops at the first existing file. Missing leading files
                // are skipped, and the rest of the sequence is assumed to match this file's
                // format.
                for (int i = 0; i < Count; i++)
                {
                    if (File.Exists(getImagePath(i)))
                    {
                        firstAvailableFrame = i;
                        break;
                    }
                }
                if (firstAvailableFrame == -1)
                {
                    // Width and height are reset only in this case. The other failure paths leave
                    // whatever the decode set.
                    _width = 0;
                    _height = 0;
                    return -1;
                }
                _firstAvailableFrame = firstAvailableFrame;
                Uri imageUri = new Uri(getImagePath(firstAvailableFrame), UriKind.Absolute);
                BitmapSource tmp = new BitmapImage(imageUri);
                _width = tmp.PixelWidth;
                _height = tmp.PixelHeight;
                _bpp = tmp.Format.BitsPerPixel;
                // Only 8-bit and 32-bit images get a buffer. Other depths fail before any
                // allocation.
                if ((_width == 0) || (_height == 0) || (!(_bpp == 8 || _bpp == 32))) return -1;
                if (_bpp == 8)
                {
                    switch (_bayerMode)
                    {
                        case -1:
                            _format.format = ImageFormats.ImageType.GRAY8;
                            break;

                        case 1:
                            _format.format = ImageFormats.ImageType.BAYER_GRBG;
                            break;
                        case 2:
                            _format.format = ImageFormats.ImageType.BAYER_GBRG;
                            break;
                        case 3:
                            _format.format = ImageFormats.ImageType.BAYER_RGGB;
                            break;
                        case 4:
                            _format.format = ImageFormats.ImageType.BAYER_BGGR;
                            break;
                        // Any other Bayer value leaves _format.format as it was.
                        default:
                            break;
                    }
                    // One byte per pixel for 8-bit images, four for 32-bit. For example, 640x480
                    // needs 307200 or 1228800 bytes.
                    _ptrPlaybackImage = Marshal.AllocCoTaskMem(_width * _height);
                }
                else
                {
                    _format.format = ImageFormats.ImageType.COLOR_RGB32;
                    _ptrPlaybackImage = Marshal.AllocCoTaskMem(_width * _height * 4);
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Requires a successful allocate first. Every frame must match the first file's width,
        /// height and bit depth exactly, or IntPtr.Zero is returned.
        /// </summary>
        public IntPtr getImagePtr(long frame)
        {
            try
            {
                frame += _firstAvailableFrame;
                _currentDisplayedFileName = getImagePath(frame);
                if (_currentDisplayedFileName == "")
                {
                    return IntPtr.Zero;
                }
                _ffinfo = new FileInfo(_currentDisplayedFileName);
                if( !_ffinfo.Exists )
                {
                    return IntPtr.Zero;
                }
                Uri imageUri = new Uri(_currentDisplayedFileName, UriKind.Absolute);
                BitmapSource tmp = new BitmapImage(imageUri);

                if ((_height != tmp.PixelHeight) || (_width != tmp.PixelWidth) || (_bpp != tmp.Format.BitsPerPixel))
                {
                    return IntPtr.Zero;
                }
                // matching image
                tmp.CopyPixels(System.Windows.Int32Rect.Empty, _ptrPlaybackImage, (_width * _height * _bpp / 8), (_width * _bpp / 8));
                return _ptrPlaybackImage;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
        /// <summary>
        /// Hands out the shared header and this instance's panel, creating the panel on first use.
        /// The heights are fixed pixel values.
        /// </summary>
        public void getInfoControl(ref UserControl infoHeader, ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight)
        {
            if (_infoPanel == null)
            {
                createInfoControl();
            }
            infoHeader = _infoHeader;
            infoControl = _infoPanel;
            infoHeaderHeight = 51;
            infoControlHeight = 26;
        }
        /// <summary>
        /// Subscribes the panel's events, fills its labels from the current fields, and binds
        /// column widths. Call it after allocate and the metadata fields are set, because the
        /// values are copied in only once.
        /// </summary>
        public void createInfoControl()
        {
            _infoPanel = new InfoPanel();
            _infoPanel.refreshFileAnnotationClicked += new EventHandler<EventArgs>(infoPanel_refreshFileAnnotationClicked);
            _infoPanel.updateFileAnnotationClicked += new EventHandler<EventArgs>(infoPanel_updateFileAnnotationClicked);
            _infoPanel.imageBLITZOnFileClicked += new EventHandler<ImageBLITZOnFile>(_infoPanel_imageBLITZOnFileClicked);

            _infoPanel.FileFormatLB.Content = _extension.Replace(".", "").ToString();
            _infoPanel.FrameCountLB.Content = _count.ToString();
            _infoPanel.ImageSizeLB.Content = _width.ToString() + " x " + _height.ToString();

            // User-selected files carry no camera metadata, so those columns show "--" and
            // annotation editing is hidden.
            if (_externalFileMode == ExternalFileMode.USERSELECTED)
            {
                _infoPanel.ShutterLB.Content = "--";
                _infoPanel.FramerateLB.Content = "--";
                _infoPanel.RecordDateLB.Content = "--";
                _infoPanel.CameraModelLB.Content = "--";
                _infoPanel.AnnotationEmptyLB.Visibility = System.Windows.Visibility.Visible;
                _infoPanel.FileAnnotationBtn.Visibility = System.Windows.Visibility.Collapsed;
                _infoPanel.FileIDLB.Content = _id;
            }
            else
            {
                // A zero or empty metadata value shows as "--". The camera name has one fixed text
                // removed.
                _infoPanel.ShutterLB.Content = _exposureTime == 0 ? "--" : _exposureTime.ToString();
                _infoPanel.FramerateLB.Content = _framerate == 0 ? "--" : _framerate.ToString();
                _infoPanel.RecordDateLB.Content = _recordDate == string.Empty ? "--" : _recordDate.ToString();
                _infoPanel.CameraModelLB.Content = _camera == string.Empty ? "--" : _camera.Replace("MotionBLITZ", "");
                _infoPanel.CameraModelLB.ToolTip = _firmware.ToString() + " SN:" + _serial.ToString();
                _infoPanel.FileAnnotationTB.Text = _externalImageInfoComment.ToString();
                _infoPanel.FileAnnotationTB.MaxLength = 512;
                _infoPanel.FileAnnotationBtn.Visibility = System.Windows.Visibility.Visible;
                _infoPanel.AnnotationEmptyLB.Visibility = System.Windows.Visibility.Collapsed;
                _infoPanel.FileIDLB.Content = _id;
            }

            // Each panel column's width follows the ActualWidth of the matching header label, so
            // rows stay aligned with the header.
            var wi = new Binding("ActualWidth");
            wi.Source = _infoHeader.FileFormatLB;
            _infoPanel.FileFormatLB.SetBinding(FrameworkElement.WidthProperty, wi);

            var wi2 = new Binding("ActualWidth");
            wi2.Source = _infoHeader.FrameCountLB;
            _infoPanel.FrameCountLB.SetBinding(FrameworkElement.WidthProperty, wi2);

            var wi3 = new Binding("ActualWidth");
            wi3.Source = _infoHeader.ImageSizeLB;
            _infoPanel.ImageSizeLB.SetBinding(FrameworkElement.WidthProperty, wi3);

            var wi4 = new Binding("ActualWidth");
            wi4.Source = _infoHeader.ShutterLB;
            _infoPanel.ShutterLB.SetBinding(FrameworkElement.WidthProperty, wi4);

            var wi5 = new Binding("ActualWidth");
            wi5.Source = _infoHeader.FramerateLB;
            _infoPanel.FramerateLB.SetBinding(FrameworkElement.WidthProperty, wi5);

            var wi6 = new Binding("ActualWidth");
            wi6.Source = _infoHeader.RecordDateLB;
            _infoPanel.RecordDateLB.SetBinding(FrameworkElement.WidthProperty, wi6);

            var wi7 = new Binding("ActualWidth");
            wi7.Source = _infoHeader.CameraModelLB;
            _infoPanel.CameraModelLB.SetBinding(FrameworkElement.WidthProperty, wi7);

            var wi8 = new Binding("ActualWidth");
            wi8.Source = _infoHeader.FileIDLB;
            _infoPanel.FileIDLB.SetBinding(FrameworkElement.WidthProperty, wi8);

            var wi9 = new Binding("ActualWidth");
            wi9.Source = _infoHeader.AnnotationLB;
            // Both the empty-annotation label and the annotation button sit in the header's
            // annotation column.
            _infoPanel.AnnotationEmptyLB.SetBinding(FrameworkElement.WidthProperty, wi9);

            var wi10 = new Binding("ActualWidth");
            wi10.Source = _infoHeader.AnnotationLB;
            _infoPanel.FileAnnotationBtn.SetBinding(FrameworkElement.WidthProperty, wi10);

            // The header is shared, so the image-blitz column ends up shown or hidden according to
            // whichever instance built its panel last.
            _infoHeader.IBLITZSP.Visibility = System.Windows.Visibility.Collapsed;
            _infoPanel.IBLITZSP.Visibility = System.Windows.Visibility.Collapsed;
            if (_imageBlitz.enabled)
            {
                _infoHeader.IBLITZSP.Visibility = System.Windows.Visibility.Visible;
                _infoPanel.IBLITZSP.Visibility = System.Windows.Visibility.Visible;
            }

            var wi11 = new Binding("ActualWidth");
            wi11.Source = _infoHeader.FileImageBLITZLB;
            _infoPanel.ImageBLITZCB.SetBinding(FrameworkElement.WidthProperty, wi11);
        }

        /// <summary>
        /// After a Yes confirmation, stores the textbox text, truncated to 512 characters to match
        /// the textbox limit. It then writes the text to the COMMENT/Comment key of the
        /// additional-info INI file.
        /// </summary>
        void infoPanel_updateFileAnnotationClicked(object sender, EventArgs e)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("Overwrite the current file annotation? Proceed?", "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;

            _externalImageInfoComment = _infoPanel.FileAnnotationTB.Text;
            if (_externalImageInfoComment.Length > 512)
                _externalImageInfoComment = _externalImageInfoComment.Substring(0, 512);
            _infoPanel.FileAnnotationTB.ToolTip = _externalImageInfoComment.ToString();
            
            IniFile ini = new IniFile(_additionalInfoFilePath);
            ini.IniWriteValue("COMMENT", "Comment", _externalImageInfoComment);
            ini = null;
        }
        /// <summary>
        /// Discards unsaved edits by restoring the last stored annotation.
        /// </summary>
        void infoPanel_refreshFileAnnotationClicked(object sender, EventArgs e)
        {
            _infoPanel.FileAnnotationTB.Text = _externalImageInfoComment;
        }
    }
}
