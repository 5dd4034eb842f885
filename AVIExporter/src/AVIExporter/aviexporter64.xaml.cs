/*
 * Wraps a native AVI-writing library as an export plugin that doubles as its own WPF options
 * panel. Initialize fills the frame-rate and codec lists and restores saved settings. init then
 * passes the chosen codec and quality to the library and creates the output file, addImage hands
 * each frame's buffer to the library, and close finalizes the file and can open it. The export
 * path set in init is the state that addImage and close depend on, so init must run first. The UI
 * accessors marshal onto the dispatcher thread so the export calls can come from any thread, and
 * settings persist in aviCfg.xml between Initialize and Dispose.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace AVIExporter
{
    public partial class AviExporter : UserControl, PluginInterface.IExportPlugin
    {
        /// <summary>
        /// 100 MiB (100 × 1024 × 1024 bytes); addImage refuses a frame once the export drive has
        /// less free space than this.
        /// </summary>
        public const long MINIMUM_REQUIRED_EXPORT_SPACE = 104857600L;

        /// <summary>
        /// Rebuilt from the export path on every addImage call, so the free-space figure is current
        /// for each frame.
        /// </summary>
        DriveInfo _dirInfo;

        /// <summary>
        /// Native entry points return int status codes; close treats 0 as success, and the other
        /// codes are passed on to the caller unchanged.
        /// </summary>
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int initAviFile(int width, int height, int framerate, bool color, string directory);
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int writeData(IntPtr data);
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int openAviFile(string filename);
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int closeAviFile();
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setOptions(IntPtr handle);
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int initializePlugin();
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getNumberOfAvailableCodecs(ref int numberOfCodecs);
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setCodec(string name, [MarshalAs(UnmanagedType.LPStr)]string quality);
        [DllImport("AviExport64Dll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCodecName(int codec, StringBuilder buffer, int bufferSize);

        /// <summary>
        /// Stored by setParentHandle.
        /// </summary>
        IntPtr _windowHandle = IntPtr.Zero;
        /// <summary>
        /// Output path built by init; addImage checks this drive's free space and close opens this
        /// file.
        /// </summary>
        string _exportFileName = "";

        public AviExporter()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Persists the current panel values to aviCfg.xml; saveSettings swallows its own errors,
        /// so this cannot throw from there.
        /// </summary>
        public void Dispose()
        {
            saveSettings();
        }

        /// <summary>
        /// Comma-separated names of the only two image types that init accepts.
        /// </summary>
        public string getSupportedFormats()
        {
            return PluginInterface.ImageFormats.ImageType.GRAY8.ToString()
                + ","
                + PluginInterface.ImageFormats.ImageType.COLOR_RGB32.ToString();
        }
        public void setParentHandle(IntPtr handle)
        {
            this._windowHandle = handle;
        }
        /// <summary>
        /// The lists must be filled before the saved settings are applied, because setFPSSelection
        /// selects by item value and setCurrentSelectedCodec checks list membership.
        /// </summary>
        public void Initialize()
        {
            initializePlugin();

            // Adds 29 entries (2 through 30); index 0 selects 2 fps until the saved value is
            // applied.
            for (int i = 2; i <= 30; i++)
            {
                this.fpsCB.Items.Add(i);
            }
            this.fpsCB.SelectedIndex = 0;

            int numberCodecs = 0;
            getNumberOfAvailableCodecs(ref numberCodecs);
            // One buffer is reused for every codec; each getCodecName call overwrites it before it
            // is copied out by ToString.
            StringBuilder buffer = new StringBuilder(100);
            for (int i = 0; i < numberCodecs; i++)
            {
                getCodecName(i, buffer, 100);
                this.codecCB.Items.Add(buffer.ToString());
            }
            this.codecCB.SelectedIndex = 0;

            int quality = 0;
            int fps = 0;
            string codec = "";
            bool preview = true;
            // loadSettings fills all four values even when the file is missing or malformed, so
            // the setters below always get usable input.
            loadSettings(ref fps, ref quality, ref codec, ref preview);

            this.setPreviewSelection(preview);
            this.setFPSSelection(fps);
            setCurrentSelectedCodec(codec);
            setCurrentQuality(quality);

            // The quality panel is hidden only for the codec named "uncompressed", compared
            // case-insensitively.
            if (getCurrentSelectedCodec().ToLower() == "uncompressed")
                this.qualityGD.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.qualityGD.Visibility = System.Windows.Visibility.Visible;

        }
        /// <summary>
        /// Returns -1 without writing when free space is below the minimum or when building the
        /// drive info or querying it throws; otherwise it returns writeData's own status.
        /// </summary>
        public int addImage(IntPtr data, int datasize, ref string fileName)
        {
            try
            {
                _dirInfo = new DriveInfo(_exportFileName);
                if (_dirInfo.TotalFreeSpace < MINIMUM_REQUIRED_EXPORT_SPACE)
                    return -1;
                return writeData(data);
            }
            catch (Exception)
            {
                return -1;
            }            
        }
        /// <summary>
        /// Starts at -1 so an exception thrown by closeAviFile is reported as failure.
        /// </summary>
        public int close(bool displayImages)
        {
            int result = -1;
            try
            {
                result = closeAviFile();
                if (result == 0)
                {
                    // The file is opened only when the native close succeeded, the caller asks for
                    // it, the preview box is checked and init has set a path.
                    if (displayImages && getPreviewSelection() && _exportFileName != String.Empty)
                    {
                        System.Diagnostics.ProcessStartInfo p = new System.Diagnostics.ProcessStartInfo();
                        p.FileName = _exportFileName;
                        // Shell execution lets the system open the .avi with whatever application
                        // is associated with it.
                        p.UseShellExecute = true;
                        System.Diagnostics.Process.Start(p);
                    }
                }
            }
            catch (Exception) { }

            // If Process.Start throws after a successful close, the exception is swallowed and 0
            // is still returned, because result was assigned first.
            return result;
        }
        public string getPluginType()
        {
            return "avi";
        }
        /// <summary>
        /// Both strings come from application resources; the out parameter gets the mode text and
        /// the return value the info text.
        /// </summary>
        public string getPluginInfo(ref string extendendPluginInfo)
        {
            extendendPluginInfo = (string)System.Windows.Application.Current.FindResource("Dict_AVI_Modi");
            return (string)System.Windows.Application.Current.FindResource("Dict_AVI_Info");
        }
        public bool isRAWFormat()
        {
            return false;
        }
        public UserControl getUserControl()
        {
            return this;
        }
        /// <summary>
        /// Initialize makes the copy load the saved settings; codec, quality and fps are then
        /// overwritten with this panel's values, while the preview flag keeps the loaded value.
        /// </summary>
        public PluginInterface.IExportPlugin copyPlugin()
        {
            AviExporter newExporter = new AviExporter();
            newExporter.Initialize();
            newExporter.setCurrentQuality(this.getCurrentQuality());
            newExporter.setCurrentSelectedCodec(this.getCurrentSelectedCodec());
            newExporter.setFPSSelection(this.getFPSSelection());
            return newExporter;
        }
        /// <summary>
        /// setCodec runs before the format check, so the library receives codec and quality even
        /// when the format is rejected and -1 is returned.
        /// </summary>
        public int init(PluginInterface.ExportInformation info)
        {
            setCodec(getCurrentSelectedCodec(), getCurrentQuality().ToString());
            int quality = getCurrentQuality();
            int fps = getFPSSelection();
            int result = -1;

            if (info.format.format != PluginInterface.ImageFormats.ImageType.GRAY8 && 
                info.format.format != PluginInterface.ImageFormats.ImageType.COLOR_RGB32)
                return result;

            // For example, directory "D:\out" and name "run1" give "D:\out\run1.avi".
            string exportPath = info.exportDirectory + "\\"
                                       + info.exportName + ".avi";
            // Set before the file check, so the field holds the new path even if creating the file
            // throws.
            _exportFileName = exportPath;

            // OpenOrCreate creates an empty file if none exists and leaves an existing one
            // untruncated; an invalid or inaccessible directory throws here, and there is no catch
            // in this method.
            FileStream check = new FileStream(exportPath, FileMode.OpenOrCreate);
            check.Close();

            int exportResult = 0;
            // GRAY8 opens the AVI in grayscale mode (color false); the only other format reaching
            // here, COLOR_RGB32, opens it in color.
            if (info.format.format == PluginInterface.ImageFormats.ImageType.GRAY8)
            {
                exportResult = initAviFile(info.sizeX, info.sizeY, fps, false,
                                                exportPath);
            }
            else
            {
                exportResult = initAviFile(info.sizeX, info.sizeY, fps, true,
                                                exportPath);
            }
            return exportResult;
        }
        public bool optionsSet()
        {
            return true;
        }
        public bool isContainerFormat()
        {
            return true;
        }

        /// <summary>
        /// On a non-UI thread this calls itself through Dispatcher.Invoke, which blocks until the
        /// UI thread has run it and returns its value.
        /// </summary>
        public bool getPreviewSelection()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                return this.previewCB.IsChecked.Value;
            }
            return (bool)(this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new getPreviewSelectionDelegate(this.getPreviewSelection)));
        }
        public void setPreviewSelection(bool value)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                this.previewCB.IsChecked = value;
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setPreviewSelectionDelegate(this.setPreviewSelection), value);
            }
        }

        public int getFPSSelection()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                // The list holds boxed ints added in Initialize, so the unboxing cast matches
                // them.
                return (int)this.fpsCB.SelectedItem;
            }
            return (int)(this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new getFPSSelectionDelegate(this.getFPSSelection)));
        }
        public void setFPSSelection(int fps)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                // Selection works by value, so a number outside 2 to 30 matches no item.
                this.fpsCB.SelectedItem = fps;
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setFPSSelectionDelegate(this.setFPSSelection), fps);
            }
        }

        public string getCurrentSelectedCodec()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                return this.codecCB.SelectedItem.ToString();
            }
            return (string)(this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new getCurrentSelectedCodecDelegate(this.getCurrentSelectedCodec)));
        }
        public void setCurrentSelectedCodec(string codec)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                // An unknown name, such as a saved codec no longer reported by the library, falls
                // back to the first codec in the list.
                if (this.codecCB.Items.Contains(codec))
                    this.codecCB.SelectedItem = codec;
                else this.codecCB.SelectedIndex = 0;
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setCurrentSelectedCodecDelegate(this.setCurrentSelectedCodec), codec);
            }
        }

        public int getCurrentQuality()
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                return (int)this.qualitySD.Value;
            }
            return (int)(this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new getCurrentQualityDelegate(this.getCurrentQuality)));
        }
        public void setCurrentQuality(int quality)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                // Out-of-range values are clamped to the slider's Minimum and Maximum rather than
                // rejected.
                if (quality < qualitySD.Minimum)
                    quality = (int)qualitySD.Minimum;
                if (quality > qualitySD.Maximum)
                    quality = (int)qualitySD.Maximum;
                qualitySD.Value = quality;
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setCurrentQualityDelegate(this.setCurrentQuality), quality);
            }
        }

        #region Codec handling
        /// <summary>
        /// Delegate types that let each accessor pass itself to Dispatcher.Invoke with the matching
        /// signature.
        /// </summary>
        private delegate bool getPreviewSelectionDelegate();
        private delegate void setPreviewSelectionDelegate(bool value);

        private delegate int getFPSSelectionDelegate();
        private delegate void setFPSSelectionDelegate(int fps);

        private delegate string getCurrentSelectedCodecDelegate();
        private delegate void setCurrentSelectedCodecDelegate(string codec);

        private delegate int getCurrentQualityDelegate();
        private delegate void setCurrentQualityDelegate(int quality);

        /// <summary>
        /// Applies the same rule as Initialize each time the user picks a codec.
        /// </summary>
        private void codecCB_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (getCurrentSelectedCodec().ToLower() == "uncompressed")
                this.qualityGD.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.qualityGD.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Only the sign of Delta counts: each wheel event moves the slider 500 in that direction,
        /// clamped to its range. For example, a wheel-down at 3200 gives 2700, which is then raised
        /// to Minimum if Minimum is higher.
        /// </summary>
        private void qualitySD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            double value = this.qualitySD.Value;
            if (e.Delta < 0)
            {
                value -= 500.0;
                if (value < qualitySD.Minimum)
                    value = qualitySD.Minimum;
                qualitySD.Value = value;
            }
            else
            {
                value += 500.0;
                if (value > qualitySD.Maximum)
                    value = qualitySD.Maximum;
                qualitySD.Value = value;
            }
        }
        #endregion

        #region Settings handling
        public void loadSettings(ref int fps, ref int quality, ref string codec, ref bool startPreview)
        {
            // The folder comes from the application's "AppDataPath" property; the same path is
            // used by saveSettings.
            string appPath = (string)(System.Windows.Application.Current.Properties["AppDataPath"]);
            System.Xml.XmlDocument d = new System.Xml.XmlDocument();
            // Without a resolver, external resources referenced by the file are not fetched while
            // loading.
            d.XmlResolver = null;

            try
            {
                d.Load(appPath + "\\aviCfg.xml");
            }
            catch (System.Exception)
            {

                // A missing or unparsable file restores all defaults: 10 fps, quality 10000, codec
                // "Uncompressed", preview on.
                fps = 10;
                quality = 10000;
                codec = "Uncompressed";
                startPreview = true; 
                return;
            }

            System.Xml.XmlNode root = d.SelectSingleNode("AviSettings");
            if (root == null)
            {
                fps = 10;
                quality = 10000;
                codec = "Uncompressed";
                startPreview = true;
                return;
            }

            // Each element is read on its own with its own default, so one bad value does not
            // reset the others.
            System.Xml.XmlNode tmpNode = root.SelectSingleNode("FPS");
            if (tmpNode != null)
            {
                try
                {
                    fps = Convert.ToInt32(tmpNode.InnerText);
                    // Clamped to 5 to 30: for example "2" becomes 5, "60" becomes 30, and
                    // non-numeric text falls back to 10.
                    if (fps < 5) fps = 5;
                    else if (fps > 30) fps = 30;
                }
                catch (Exception)
                {
                    fps = 10;
                }
            }
            else
            {
                fps = 10;
            }

            tmpNode = root.SelectSingleNode("StartPreview");
            if (tmpNode != null)
            {
                try
                {
                    // Convert.ToBoolean accepts "True" and "False" in any case, matching what
                    // bool.ToString writes in saveSettings.
                    startPreview = Convert.ToBoolean(tmpNode.InnerText);
                }
                catch (Exception)
                {
                    startPreview = true;
                }
            }
            else
            {
                startPreview = true;
            }

            tmpNode = root.SelectSingleNode("Codec");
            if (tmpNode != null)
            {
                try
                {
                    codec = Convert.ToString(tmpNode.InnerText);
                }
                catch (Exception)
                {
                    codec = "Uncompressed";
                }
            }
            else
            {
                codec = "Uncompressed";
            }

            tmpNode = root.SelectSingleNode("Quality");
            if (tmpNode != null)
            {
                try
                {
                    quality = Convert.ToInt32(tmpNode.InnerText);
                    // Clamped to 3000 to 10000: for example "2500" becomes 3000, and non-numeric
                    // text falls back to 10000.
                    if (quality < 3000) quality = 3000;
                    else if (quality > 10000) quality = 10000;
                }
                catch (Exception)
                {
                    quality = 10000;
                }
            }
            else
            {
                quality = 10000;
            }
        }
        /// <summary>
        /// Reads the panel through the dispatcher-aware getters, so it works from any thread; any
        /// failure, including a missing AppDataPath, is swallowed and the file is left as it was.
        /// </summary>
        public void saveSettings()
        {
            try
            {
                string appPath = (string)(System.Windows.Application.Current.Properties["AppDataPath"]);

                System.Xml.XmlDocument d = new System.Xml.XmlDocument();
                System.Xml.XmlNode root = d.CreateElement("AviSettings");
                d.AppendChild(root);

                // Element order differs from loadSettings, which is harmless because each element
                // is looked up by name.
                System.Xml.XmlNode childNode = d.CreateElement("FPS");
                childNode.InnerText = getFPSSelection().ToString();
                root.AppendChild(childNode);

                childNode = d.CreateElement("StartPreview");
                childNode.InnerText = getPreviewSelection().ToString();
                root.AppendChild(childNode);

                childNode = d.CreateElement("Quality");
                childNode.InnerText = getCurrentQuality().ToString();
                root.AppendChild(childNode);

                childNode = d.CreateElement("Codec");
                childNode.InnerText = getCurrentSelectedCodec().ToString();
                root.AppendChild(childNode);

                // Overwrites any earlier aviCfg.xml in the same folder.
                d.Save(appPath + @"\aviCfg.xml");
            }
            catch (System.Exception)
            {                
            }
        }

        #endregion
    }
}
