/*
 * A WPF dialog that lets the user pick a source: the loadFromSD button, or files, either as one
 * stream or as up to four streams. Each file picker calls openClicked, which shows a multi-select
 * dialog, reduces the selection to one file type and asks getFileFormat whether that format is
 * accepted and whether it may be used in several streams. Stream 0 sets the master format. Streams
 * 1 to 3 are kept only when compareFileFormats matches them to it and their format allows several
 * streams. After the window closes, the caller reads getOpenFileMode, getFileStream and
 * getNumberOfAvailableStreams. The window position is kept in static fields, so the next instance
 * reopens where the last one closed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IniHelper;
using System.Windows.Input;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaction logic for OpenSelector.xaml
    /// </summary>
    public partial class OpenSelector : Window
    {
        /// <summary>
        /// Shared by all instances and written in Window_Closing; -1 means no position has been
        /// recorded yet, so the constructor centres the window on its owner instead.
        /// </summary>
        private static int posX = -1;
        private static int posY = -1;
        /// <summary>
        /// Definiert den Modus, in dem die Datei-Öffnung ausgeführt wird
        /// </summary>
        public enum OpenMode
        {
            /// <summary>
            /// Links-Rechts-Modus
            /// </summary>
            LTR,
            CUBE
        };

        /// <summary>
        /// One array of full paths per stream. Null means the stream has no accepted files, which
        /// getNumberOfAvailableStreams relies on when it counts streams.
        /// </summary>
        private string[] openedFiles0;
        private string[] openedFiles1;
        private string[] openedFiles2;
        private string[] openedFiles3;

        /// <summary>
        /// Message texts loaded from application resources in the constructor; they stay empty if a
        /// lookup fails.
        /// </summary>
        string SELECT_FILE_BEFORE_NEW_STREAM = "";
        string FILE_FORMAT_NOT_SUPPORTED = "";
        string FILE_FORMAT_NOT_SUPPORTED1 = "";
        string SAME_FORMAT_FOR_ALL_STREAMS = "";
        string INFO_STRING = "";
        /// <summary>
        /// Folder the file dialog opens in; openClicked updates it to the folder of the first
        /// chosen file, and the caller can set or read it.
        /// </summary>
        private string _initialOpenDirectory = string.Empty;
        /// <summary>
        /// Format of stream 0, set by FileStream0Btn_Click and used as the reference when streams 1
        /// to 3 are checked.
        /// </summary>
        private string _masterFileFormat = string.Empty;
        private string _currentSelectedFileFormat = string.Empty;
        /// <summary>
        /// Initialisierung
        /// </summary>
        public OpenSelector(OpenSelector.OpenMode mode)
        {
            InitializeComponent();
            // LTR mode collapses the SD column to zero width and uses a narrower window; any other
            // mode keeps that column at 500 px.
            if (mode == OpenMode.LTR)
            {
                Width = 350;
                SDColumn.Width = new GridLength(0);
            }
            else
            {
                Width = 500;
            }
            // Negative coordinates left by a window closed partly off screen are clamped to 0 so
            // the dialog reopens at a visible edge.
            if (posX != -1 && posY != -1)
            {
                if (posX < 0)
                    posX = 0;
                if (posY < 0)
                    posY = 0;
                Top = posY;
                Left = posX;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // -1 stays the result if the window is closed without a choice, for example with
            // Escape.
            _openFileMode = -1;
            _currentSelectedFileFormat = string.Empty;
            _masterFileFormat = string.Empty;
            // FindResource throws when a key is missing, so the first failing lookup leaves it and
            // all later strings empty instead of stopping construction.
            try
            {
                SELECT_FILE_BEFORE_NEW_STREAM = (string)Application.Current.FindResource("Dict_MainSelectorMsgBox_SELECT_FILE_BEFORE_NEW_STREAM");
                FILE_FORMAT_NOT_SUPPORTED = (string)Application.Current.FindResource("Dict_MainSelectorMsgBox_FILE_FORMAT_NOT_SUPPORTED");
                FILE_FORMAT_NOT_SUPPORTED1 = (string)Application.Current.FindResource("Dict_MainSelectorMsgBox_FILE_FORMAT_NOT_SUPPORTED1");
                SAME_FORMAT_FOR_ALL_STREAMS = (string)Application.Current.FindResource("Dict_MainSelectorMsgBox_SAME_FORMAT_FOR_ALL_STREAMS");
                INFO_STRING = (string)Application.Current.FindResource("Dict_MsgBoxInfo");
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 0 after the loadFromSD choice, 1 after files are confirmed, -1 otherwise; read by the
        /// caller once the dialog has closed.
        /// </summary>
        int _openFileMode = -1;
        public int getOpenFileMode()
        {
            return _openFileMode;
        }

        /// <summary>
        /// The button is disabled before closing so a second click cannot fire while the window
        /// shuts.
        /// </summary>
        private void loadFromSD_Click(object sender, RoutedEventArgs e)
        {
            loadFromSD.IsEnabled = false;
            _openFileMode = 0;
            Close();
        }

        /// <summary>
        /// Switches to the multi-stream layout and drops any earlier selection, so no stale stream
        /// survives into the new one.
        /// </summary>
        private void multiFileSelectorBtn_Click(object sender, RoutedEventArgs e)
        {
            DefaultOpenGD.Visibility = Visibility.Collapsed;
            FileOpenGD.Visibility = Visibility.Visible;
            Height = 100;
            Width = 500;
            openedFiles0 = null;
            openedFiles1 = null;
            openedFiles2 = null;
            openedFiles3 = null;
        }

        /// <summary>
        /// Single-stream path: the chosen files go straight into stream 0 and the dialog closes at
        /// once. A cancel, an empty selection or an unsupported format leaves the window open.
        /// </summary>
        private void openFromFile_Click(object sender, RoutedEventArgs e)
        {
            string filerformat = string.Empty;
            bool supportsMultiMode = false;
            FileStream0TB.Text = "";
            openClicked(ref openedFiles0, ref filerformat, ref supportsMultiMode);
            if (openedFiles0 == null)
                return;
            if (openedFiles0.Count() == 0)
                return;

            _openFileMode = 1;
            Visibility = Visibility.Collapsed;
            Close();
        }

        /// <summary>
        /// Reveals the next hidden stream row, at most up to stream 3. A row is shown only when the
        /// row before it has accepted files, which is seen from its non-empty text box. The
        /// previous picker button is then disabled, so its format cannot change after later streams
        /// were checked against it.
        /// </summary>
        private void AddStreamButton_Click(object sender, RoutedEventArgs e)
        {
            if (FileStream1GD.Visibility == Visibility.Collapsed)
            {
                if (FileStream0TB.Text == string.Empty)
                {
                    MessageBox.Show(SELECT_FILE_BEFORE_NEW_STREAM, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                FileStream0Btn.IsEnabled = false;
                FileStream1GD.Visibility = Visibility.Visible;
                // Grows the window by one row height so the newly shown row fits.
                Height = ActualHeight + 25;
            }
            else if (FileStream2GD.Visibility == Visibility.Collapsed)
            {
                if (FileStream1TB.Text == string.Empty)
                {
                    MessageBox.Show(SELECT_FILE_BEFORE_NEW_STREAM, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                FileStream1Btn.IsEnabled = false;
                FileStream2GD.Visibility = Visibility.Visible;
                Height = ActualHeight + 25;
            }
            else if (FileStream3GD.Visibility == Visibility.Collapsed)
            {
                if (FileStream2TB.Text == string.Empty)
                {
                    MessageBox.Show(SELECT_FILE_BEFORE_NEW_STREAM, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                FileStream2Btn.IsEnabled = false;
                FileStream3GD.Visibility = Visibility.Visible;
                Height = ActualHeight + 25;
            }

        }

        /// <summary>
        /// Fills stream 0 and shows its file names as a semicolon-separated list. Its format
        /// becomes the master that streams 1 to 3 must match.
        /// </summary>
        private void FileStream0Btn_Click(object sender, RoutedEventArgs e)
        {
            string filerformat = string.Empty;
            bool supportsMultiMode = false;
            FileStream0TB.Text = "";
            openClicked(ref openedFiles0, ref filerformat, ref supportsMultiMode);
            if (openedFiles0 == null)
                return;
            if (openedFiles0.Count() == 0)
                return;

            for (int i = 0; i < openedFiles0.Count(); ++i)
            {
                FileInfo fi = new FileInfo(openedFiles0[i]);
                FileStream0TB.Text += fi.Name + ";"; 
            }
            FileStream0TB.ToolTip = FileStream0TB.Text;
           
            // The add button appears only for formats that getFileFormat marks as multi-stream
            // capable, for example not for avi or a multi-camera export.
            _masterFileFormat = filerformat;
            if (supportsMultiMode)
            {
                AddStreamButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Streams 1 to 3 use the same pattern: the text box is filled first, then cleared again
        /// together with the array if the check fails. This keeps an empty text box meaning no
        /// accepted files, which AddStreamButton_Click depends on.
        /// </summary>
        private void FileStream1Btn_Click(object sender, RoutedEventArgs e)
        {
            string filerformat = string.Empty;
            bool supportsMultiMode = false;
            FileStream1TB.Text = "";
            openClicked(ref openedFiles1, ref filerformat, ref supportsMultiMode);
            if (openedFiles1 == null)
                return;
            if (openedFiles1.Count() == 0)
                return;
            for (int i = 0; i < openedFiles1.Count(); ++i)
            {
                FileInfo fi = new FileInfo(openedFiles1[i]);
                FileStream1TB.Text += fi.Name + ";";
            }
            FileStream1TB.ToolTip = FileStream1TB.Text;
            // A format mismatch is checked before multi-stream support. For example, master "rec"
            // with client "png" gives the format-mismatch message, not the unsupported one.
            if (!compareFileFormats(_masterFileFormat, filerformat))
            {
                FileStream1TB.Text = "";
                FileStream1TB.ToolTip = FileStream1TB.Text;
                openedFiles1 = null;
                MessageBox.Show(SAME_FORMAT_FOR_ALL_STREAMS, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Even a matching format is rejected here if it cannot take part in several
                // streams.
                if (!supportsMultiMode)
                {
                    FileStream1TB.Text = "";
                    FileStream1TB.ToolTip = FileStream1TB.Text;
                    openedFiles1 = null;
                    MessageBox.Show(FILE_FORMAT_NOT_SUPPORTED, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Same checks as stream 1, applied to stream 2.
        /// </summary>
        private void FileStream2Btn_Click(object sender, RoutedEventArgs e)
        {
            string filerformat = string.Empty;
            bool supportsMultiMode = false;
            FileStream2TB.Text = "";
            openClicked(ref openedFiles2, ref filerformat, ref supportsMultiMode);
            if (openedFiles2 == null)
                return;
            if (openedFiles2.Count() == 0)
                return;

            for (int i = 0; i < openedFiles2.Count(); ++i)
            {
                FileInfo fi = new FileInfo(openedFiles2[i]);
                FileStream2TB.Text += fi.Name + ";";
            }
            FileStream2TB.ToolTip = FileStream2TB.Text;
            
            if (!compareFileFormats(_masterFileFormat, filerformat))
            {
                FileStream2TB.Text = "";
                FileStream2TB.ToolTip = FileStream2TB.Text;
                openedFiles2 = null;
                MessageBox.Show(SAME_FORMAT_FOR_ALL_STREAMS, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                if (!supportsMultiMode)
                {
                    FileStream2TB.Text = "";
                    FileStream2TB.ToolTip = FileStream2TB.Text;
                    openedFiles2 = null;
                    MessageBox.Show(FILE_FORMAT_NOT_SUPPORTED, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Same checks as stream 1, applied to stream 3.
        /// </summary>
        private void FileStream3Btn_Click(object sender, RoutedEventArgs e)
        {
            string filerformat = string.Empty;
            bool supportsMultiMode = false;
            FileStream3TB.Text = "";
            openClicked(ref openedFiles3, ref filerformat, ref supportsMultiMode);
            if (openedFiles3 == null)
                return;
            if (openedFiles3.Count() == 0)
                return;

            for (int i = 0; i < openedFiles3.Count(); ++i)
            {
                FileInfo fi = new FileInfo(openedFiles3[i]);
                FileStream3TB.Text += fi.Name + ";";
            }
            FileStream3TB.ToolTip = FileStream3TB.Text;

            if (!compareFileFormats(_masterFileFormat, filerformat))
            {
                FileStream3TB.Text = "";
                FileStream3TB.ToolTip = FileStream3TB.Text;
                openedFiles3 = null;
                MessageBox.Show(SAME_FORMAT_FOR_ALL_STREAMS, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                if (!supportsMultiMode)
                {
                    FileStream3TB.Text = "";
                    FileStream3TB.ToolTip = FileStream3TB.Text;
                    openedFiles3 = null;
                    MessageBox.Show(FILE_FORMAT_NOT_SUPPORTED, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Datei-Öffnung gewählt
        /// </summary>
        private void openClicked(ref string[] openedFiles, ref string fileFormat, ref bool supportsMultiMode)
        {
            // Any exception, for example from a folder that cannot be read, leaves openedFiles
            // null so callers treat it like a cancel.
            try
            {
                fileFormat = string.Empty;
                supportsMultiMode = false;
                System.Windows.Forms.OpenFileDialog od = new System.Windows.Forms.OpenFileDialog();
                od.Filter = "Formats(*.bmp; *.jpg; *.tiff; *.tif, *.exp; *.dat; *.png; *.rec; *.avi; *.dng)|*.BMP;*.JPG;*.TIFF;*.TIF;*.EXP;*.DAT;*.PNG;*.REC;*.AVI; *.DNG";
                od.CheckFileExists = true;
                od.Multiselect = true;
                od.InitialDirectory = _initialOpenDirectory;
                // Cancelling sets the array to null, which every caller checks before using it.
                if (od.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    openedFiles = null;
                    return;
                }

                openedFiles = od.FileNames;
                if (openedFiles.Count() == 0)
                {
                    openedFiles = null;
                    return;
                }

                // Remembers the folder so the next dialog opens where this one ended.
                FileInfo fi = new FileInfo(openedFiles[0]);
                if( fi.Exists )
                    _initialOpenDirectory = fi.DirectoryName;
                List<string> list = new List<string>();
                
                // Suche stat nachdem alle passenden Dateien
                FileInfo newFI = new FileInfo(openedFiles[0]);
                // With a single image picked, the whole folder is taken: picking img005.png
                // selects every .png in that folder, sorted by path, so one click loads a
                // sequence.
                if (openedFiles.Count() == 1)
                {
                    if (newFI.Extension.ToLower() == ".bmp" ||
                         newFI.Extension.ToLower() == ".jpg" ||
                         newFI.Extension.ToLower() == ".tif" || newFI.Extension.ToLower() == ".tiff" ||
                         newFI.Extension.ToLower() == ".png")
                    {
                        // The extension match ignores case, so a.PNG and b.png both join the list.
                        string[] dirFiles = Directory.GetFiles(fi.DirectoryName);
                        for( int i = 0; i < dirFiles.Length; ++i )
                        {
                            FileInfo tmpFI = new FileInfo(dirFiles[i]);
                            if (newFI.Extension.ToLower().Equals(tmpFI.Extension.ToLower()))
                            {
                                list.Add(dirFiles[i]);
                            }
                        }
                        list.Sort();
                    }
                    else
                    {
                        // Non-image single file: the loop runs once and keeps that file as it is.
                        for (int i = 0; i < openedFiles.Count(); ++i)
                        {
                            FileInfo tmpFI = new FileInfo(openedFiles[i]);
                            if (newFI.Extension.ToLower().Equals(tmpFI.Extension.ToLower()))
                            {
                                list.Add(openedFiles[i]);
                            }
                            if (tmpFI.Extension.ToLower() == ".exp")
                            {
                                list.Clear();
                                list.Add(openedFiles[i]);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Several files picked: only those with the first file's extension are kept.
                    // If any .exp file is met, the list is reset to that .exp file alone and the
                    // scan stops, so an export file overrides all other selections.
                    for (int i = 0; i < openedFiles.Count(); ++i)
                    {
                        FileInfo tmpFI = new FileInfo(openedFiles[i]);
                        if (newFI.Extension.ToLower().Equals(tmpFI.Extension.ToLower()))
                        {
                            list.Add(openedFiles[i]);
                        }
                        if (tmpFI.Extension.ToLower() == ".exp")
                        {
                            list.Clear();
                            list.Add(openedFiles[i]);
                            break;
                        }
                    }
                }
                // The list always holds at least the first picked file or an .exp file, so index 0
                // below exists.
                openedFiles = list.ToArray();
                bool mc = false;
                bool supported = false;
                // Only the first file is examined; the whole selection is assumed to share its
                // format.
                getFileFormat(openedFiles[0], ref mc, ref fileFormat, ref supported, ref supportsMultiMode);

                // Nicht unterstützte Formate auch nicht zulassen
                if (!supported)
                {
                    // An unsupported format drops the selection, and the message box uses the
                    // detected format as its caption.
                    openedFiles = null;
                    MessageBox.Show(FILE_FORMAT_NOT_SUPPORTED1, fileFormat, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception)
            {
                openedFiles = null;
            }
        }

        /// <summary>
        /// For .exp files, reads the EXPORTINFO section: Type gives the format and Mode "multi"
        /// marks a multi-camera export. Other files use their lower-case extension without the dot.
        /// Example: "clip.AVI" gives "avi", supported but not multi-stream. An .exp with Type=REC
        /// and Mode=Multi gives "rec", supported, yet multi-stream is turned off by the
        /// multi-camera flag. The supported flag is only ever set to true here, so callers pass it
        /// in as false.
        /// </summary>
        private void getFileFormat(string file, ref bool multiCamera, ref string format, ref bool supported, ref bool supportsMultiMode)
        {
            supportsMultiMode = false;
            multiCamera = false;
            format = string.Empty;

            FileInfo fi = new FileInfo(file);
            // A missing file leaves the format empty, so the file counts as unsupported.
            if( !fi.Exists)
                return;

            string ext = fi.Extension;
            if( ext.ToLower() == ".exp" )
            {
                IniFile ini = new IniFile(file);
                string type = ini.IniReadValue("EXPORTINFO", "Type");
                type = type.ToLower();
                string mode = ini.IniReadValue("EXPORTINFO", "Mode");
                mode = mode.ToLower();

                if( mode == "multi" )
                    multiCamera = true;
                else
                    multiCamera = false;
                format = type;
            }
            else
            {
                FileInfo fileInfo = new FileInfo(file);
                if( fileInfo.Exists )
                    format = fileInfo.Extension.ToLower().Replace(".", "");
            }

            // Every non-empty format except dng is accepted.
            if( (format != string.Empty ) && (format.ToLower() != "dng" ) )
                supported = true;

            // Multi-stream use additionally excludes avi.
            if ((format != string.Empty) && (format.ToLower() != "dng") && (format.ToLower() != "avi"))
                supportsMultiMode = true;

            // Multi-camera exports override the result above and never allow several streams.
            if (multiCamera)
                supportsMultiMode = false;
        }

        /// <summary>
        /// Call before showing the dialog to choose the folder the first file dialog opens in.
        /// </summary>
        public void setInitialDirectory(string directory)
        {
            _initialOpenDirectory = directory;
        }

        /// <summary>
        /// Returns the folder of the last accepted pick, or the value given to setInitialDirectory
        /// if nothing was picked.
        /// </summary>
        public void getLastDirectory(ref string directory)
        {
            directory = _initialOpenDirectory;
        }

        /// <summary>
        /// Streams are numbered 0 to 3; any other index returns null, as does a stream that was
        /// rejected or never filled.
        /// </summary>
        public string[] getFileStream(int stream)
        {
            if (stream == 0)
                return openedFiles0;
            if (stream == 1)
                return openedFiles1;
            if (stream == 2)
                return openedFiles2;
            if (stream == 3)
                return openedFiles3;
            return null;
        }

        /// <summary>
        /// Counts non-null streams. Rejected streams were set to null, so only accepted ones count,
        /// for example 2 after streams 0 and 1 succeed.
        /// </summary>
        public int getNumberOfAvailableStreams()
        {
            int numberOfStreams = 0;
            if (openedFiles0 != null)
                numberOfStreams++;
            if (openedFiles1 != null)
                numberOfStreams++;
            if (openedFiles2 != null)
                numberOfStreams++;
            if (openedFiles3 != null)
                numberOfStreams++;
            return numberOfStreams;
        }

        /// <summary>
        /// Confirms the multi-stream selection as file mode; the arrays as they are now become the
        /// result.
        /// </summary>
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            openFromFile.IsEnabled = false;
            _openFileMode = 1;
            Close();
        }

        /// <summary>
        /// Restores the initial multi-stream state: only stream 0 visible, every picker enabled, no
        /// files, no add button.
        /// </summary>
        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            Height = 100;
            openedFiles0 = null;
            openedFiles1 = null;
            openedFiles2 = null;
            openedFiles3 = null;
            FileStream0Btn.IsEnabled = true;
            FileStream1Btn.IsEnabled = true;
            FileStream2Btn.IsEnabled = true;
            FileStream3Btn.IsEnabled = true;
            FileStream1GD.Visibility = Visibility.Collapsed;
            FileStream2GD.Visibility = Visibility.Collapsed;
            FileStream3GD.Visibility = Visibility.Collapsed;

            FileStream0TB.Text = "";
            FileStream1TB.Text = "";
            FileStream2TB.Text = "";
            FileStream3TB.Text = "";
            AddStreamButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Image formats count as interchangeable: a master containing bmp, jpg, tif or png matches
        /// any client that contains one of them, so "png" with "tiff" is true. Any other master
        /// must equal the client ignoring case, so "rec" with "dat" is false.
        /// </summary>
        private bool compareFileFormats(string master, string client)
        {
            if (master.ToLower().Contains("bmp") || master.ToLower().Contains("jpg") || master.ToLower().Contains("tif") || master.ToLower().Contains("png"))
            {
                if (client.ToLower().Contains("bmp") || client.ToLower().Contains("jpg") || client.ToLower().Contains("tif") || client.ToLower().Contains("png"))
                    return true;
                else
                    return false;
            }
            else
            {
                if (master.ToLower() != client.ToLower())
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Saves the position for the next instance; the constructor clamps negative values.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            posX = (int)Left;
            posY = (int)Top;
        }

        /// <summary>
        /// Escape closes without changing _openFileMode, so the caller sees the value set before,
        /// normally -1.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
