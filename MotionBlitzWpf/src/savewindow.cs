/*
 * Collects the settings for exporting a recorded image sequence: target folder, file name, export
 * format plugin, image ranges, camera selection, crop region, revert options and a comment. The
 * host builds the window, feeds it data through setters such as addExportList, setDimensions and
 * setRevertChangesMode, and reacts to its events (exportFileChanged, exportFormatChanged,
 * exportImagesClicked, cropImageActivated). It then reads the results back through the getters.
 * Window_Loaded fills the format list and installs the chosen plugin's options control, and each
 * later format change repeats that setup and resets the crop region. Image ranges are kept as a
 * flat list of inclusive start/end pairs, and the crop region as four ROI fields that equal the
 * full image when no crop is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PluginInterface;
using System.Collections;
using System.Windows.Media.Animation;
using System.Linq;

namespace MotionBlitzWpf
{
	/// <summary>
	/// Interaction logic for SaveWindow.xaml
	/// </summary>
	public partial class SaveWindow : System.Windows.Window
	{
		String _exportDirectory = "";
		/// <summary>
		/// Format name actually in use: copied from _exportType when the window loads, then taken
		/// from the plugin's getPluginType after each user change. _exportType is the requested
		/// name and may be replaced by the first available plugin.
		/// </summary>
		String _exportFormat = "";
		String _exportType = "";

		/// <summary>
		/// exportFormatCB_SelectionChanged does its work only while this is false.
		/// </summary>
		private bool _init = false;
		List<String> _availablePlugins = null;
		/// <summary>
		/// Plugin instance for the selected format. It stays null until Window_Loaded finds a
		/// registered plugin, and getSelectedPlugin hands it to the host.
		/// </summary>
		IExportPlugin dynControl = null;

		int _exportImageWidth = 0;
		int _exportImageHeight = 0;
		/// <summary>
		/// Rotation code as used by updateDimensionLabel: 0 and 2 keep width x height, 1 and -1
		/// swap them.
		/// </summary>
		int _exportImageRotation = 0;

		/// <summary>
		/// When true, the crop checkbox is hidden and unchecked, and the raw-data notice is shown
		/// whatever format is chosen.
		/// </summary>
		bool _rawModeActive = false;
		/// <summary>
		/// These three flags choose which revert checkboxes showRevertBoxes(true) makes visible.
		/// </summary>
		bool _revertGridAvailable;
		bool _revertInfoAvailable;
		bool _revertMarkerAvailable;

		IntPtr _windowHandle = IntPtr.Zero;

		long _numberOfAvailableImages;
		/// <summary>
		/// Flat list of inclusive image index pairs [start0, end0, start1, end1, ...]. For example,
		/// all of 100 images is [0, 99].
		/// </summary>
		List<long> _currentExportList = null;

		private String defaultWindowTitle = "";
		/// <summary>
		/// Text set by the host through setAppliedChangesText. It is shown in the information area
		/// for non-raw formats when not empty.
		/// </summary>
		private String appliedChangedText = "";

		/// <summary>
		/// Current crop region in image pixels. When it equals 0, 0 and the full image size,
		/// isExportRoiEnabled reports no crop.
		/// </summary>
		int roiOffsetX;
		int roiOffsetY;
		int roiWidth;
		int roiHeight;

		private string _exportName = string.Empty;

		public string DIRECTORY_NOT_AVAILABLE = "";
		public string ERROR_STRING = "";
		public string SAVING_RAW_IMAGE_DATA = "";

		/// <summary>
		/// Export format help tooltip that gains one section per registered plugin in
		/// Window_Loaded.
		/// </summary>
		CustomToolTip _exportFormatsHelp = null;

		public SaveWindow(String title, String exportDirectory, String exportType, String exportName, List<String> availablePlugins, long maxNumberOfImages)
		{
			InitializeComponent();

			// Starts with the revert options collapsed; only a later non-raw format change can
			// show them.
			showRevertBoxes(false);

			appliedChangedText = "";
			defaultWindowTitle = title;
			Title = defaultWindowTitle;
			_exportDirectory = exportDirectory;
			_exportType = exportType;
			setInformationTextVisible(false);
			
			_availablePlugins = availablePlugins;

			_rawModeActive = false;
			_currentExportList = new List<long>();
			_numberOfAvailableImages = maxNumberOfImages;
			_exportName = exportName;

			_revertGridAvailable = false;
			_revertInfoAvailable = false;
			_revertMarkerAvailable = false;

			// This tooltip has no format sections yet; setPluginInfo adds them while the window
			// loads.
			_exportFormatsHelp = new CustomToolTip((String)Application.Current.FindResource("Dict_Save_Export_Help_Tooltip"), 120, 500);

			CustomToolTip toolTip = new CustomToolTip((String)Application.Current.FindResource("Dict_Save_Help_Tooltip"), 120, 500);
			toolTip.AddContent((String)Application.Current.FindResource("Dict_Save_Help_Export_Selected_Images_Name"), (String)Application.Current.FindResource("Dict_Save_Help_Export_Selected_Images"));
			toolTip.AddContent((String)Application.Current.FindResource("Dict_Save_Help_Export_Directory_Name"), (String)Application.Current.FindResource("Dict_Save_Help_Export_Directory"));
			toolTip.AddContent((String)Application.Current.FindResource("Dict_Save_Help_Export_Name_Name"), (String)Application.Current.FindResource("Dict_Save_Help_Export_Name"));
			toolTip.AddContent((String)Application.Current.FindResource("Dict_Save_Help_Export_Format_Name"), (String)Application.Current.FindResource("Dict_Save_Help_Export_Format"));
			toolTip.AddContent((String)Application.Current.FindResource("Dict_Save_Help_Export_Size_Name"), (String)Application.Current.FindResource("Dict_Save_Help_Export_Size"));
			toolTip.AddContent((String)Application.Current.FindResource("Dict_Save_Help_Export_Comment_Name"), (String)Application.Current.FindResource("Dict_Save_Help_Export_Comment"));
			this.saveImagesToolTip.ToolTip = toolTip;

			DIRECTORY_NOT_AVAILABLE = (String)Application.Current.FindResource("Dict_SaveMsgBox_DIRECTORY_NOT_AVAILABLE");
			ERROR_STRING = (String)Application.Current.FindResource("Dict_MsgBoxError");
			SAVING_RAW_IMAGE_DATA = (String)Application.Current.FindResource("Dict_SaveMsg_SAVING_RAW_IMAGE_DATA");
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//GET THE WINDOW HANDLE TO LET OTHER APPLICATIONS SHOW FORMS ONTO IT
			_windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

			// Set when the requested export type appears among the offered plugin names.
			bool isExportFormatAvailable = false;

			String pluginInfo = "";
			String pluginTooltip = "";
			// Fills the combo box with every offered name and adds a help section for each name
			// the plugin registry knows.
			for (int i = 0; i < _availablePlugins.Count; i++)
			{
				exportFormatCB.Items.Add(_availablePlugins[i]);
				if (_availablePlugins[i] == _exportType)
				{
					isExportFormatAvailable = true;
				}
				int indexFormat = ExportPluginServices.availableExportPlugins.getPosition(_availablePlugins[i]);
				if (indexFormat != -1)
				{
					pluginTooltip="";
					String pluginHeaderInfo = ExportPluginServices.availableExportPlugins.getAt(indexFormat).Instance.getPluginInfo(ref pluginTooltip);
					pluginInfo = _availablePlugins[i].ToUpper()+" ("+pluginHeaderInfo+"):";
					setPluginInfo(pluginInfo, pluginTooltip);
				}
			}

			// Falls back to the first offered name, so the plugin list must not be empty here.
			if (!isExportFormatAvailable)
			{ //SELECT ANY ALTERNATIVE

				_exportType = _availablePlugins[0];
			}

			int index = ExportPluginServices.availableExportPlugins.getPosition(_exportType);
			// For a name the registry does not know, loading stops here: no plugin is selected and
			// the folder, free space and name fields are left unfilled.
			if (index == -1)
			{
				return;
			}

			dynControl = ExportPluginServices.availableExportPlugins.getAt(index).Instance;

			optionsStackPanel.Children.Clear();

			// A plugin may supply its own options control. It is hosted in the panel and given
			// this window's handle so its dialogs have a parent.
			if (dynControl.getUserControl() != null)
			{
				optionsStackPanel.Visibility = Visibility.Visible;
				dynControl.setParentHandle(_windowHandle);
				optionsStackPanel.Children.Add(dynControl.getUserControl());
			}
			else
			{
				optionsStackPanel.Visibility = Visibility.Collapsed;
			}

			_exportFormat = _exportType;
			
			// Because _init is false, changing the combo selection here raises
			// exportFormatCB_SelectionChanged, which runs the plugin setup again.
			setItemSelected(_exportFormat);

			// Raw output cannot be cropped, so the crop checkbox is hidden and unchecked and the
			// raw notice replaces any applied-changes text.
			if (dynControl.isRAWFormat() || _rawModeActive)
			{
				cropImageCB.Visibility = System.Windows.Visibility.Hidden;
				cropImageCB.IsChecked = false;
				setInformationText(SAVING_RAW_IMAGE_DATA);
				setInformationTextVisible(true);
			}
			else
			{
				if (!_rawModeActive)
				{
					cropImageCB.Visibility = System.Windows.Visibility.Visible;
				}
				if (appliedChangedText != String.Empty)
				{
					setInformationText(appliedChangedText);
					setInformationTextVisible(true);
				}
				else
				{
					setInformationTextVisible(false);
				}
			}

			// The tooltip text returned through pluginTooltip is not used here; only the header
			// goes into the label.
			formatInfoLB.Content = dynControl.getPluginInfo(ref pluginTooltip);

			DirectoryInfo info = new DirectoryInfo(_exportDirectory);
			if (!info.Exists)
			{
				// A missing folder falls back to the user's Personal (documents) folder.
				_exportDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
			exportFileTB.Text = _exportDirectory;
			exportFileTB.ToolTip = _exportDirectory;

			availableSpaceLB.Content = getFreeSpace(_exportDirectory);

			exportNameTB.Text = _exportName;
			_init = false;
		}

		/// <summary>
		/// Picks the largest binary unit that fits at least once by integer division. For example,
		/// 5,368,709,120 free bytes gives 0 TB, then 5 GB, so it returns "5.00" plus the GB label.
		/// Any exception, for example from an unusable path, yields "?".
		/// </summary>
		public String getFreeSpace(String directory)
		{
			try
			{
				DriveInfo info = new DriveInfo(directory);

				long freeSpace = info.TotalFreeSpace;

				//TBytes?
				long tbytes = 1099511627776;
				double calcSpace;
				if (freeSpace / tbytes > 0)
				{
					calcSpace = (double)freeSpace / (double)tbytes;
					return String.Format("{0:0.00} " + (String)Application.Current.FindResource("Dict_Global_TBytes"), calcSpace);
				}

				//GBytes?
				long gbytes = 1073741824;
				if (freeSpace / gbytes > 0)
				{
					calcSpace = (double)freeSpace / (double)gbytes;
					return String.Format("{0:0.00} " + (String)Application.Current.FindResource("Dict_Global_GBytes"), calcSpace);
				}

				//MBytes?
				long mbytes = 1048576;
				if (freeSpace / mbytes > 0)
				{
					calcSpace = (double)freeSpace / (double)mbytes;
					return String.Format("{0:0.00}  " + (String)Application.Current.FindResource("Dict_Global_MBytes"), calcSpace);
				}

				//KBytes?
				long kbytes = 1024;
				if (freeSpace / kbytes > 0)
				{
					calcSpace = (double)freeSpace / (double)kbytes;
					return String.Format("{0:0.00}  " + (String)Application.Current.FindResource("Dict_Global_KBytes"), calcSpace);
				}
				return String.Format(freeSpace + " " + (String)Application.Current.FindResource("Dict_Global_Bytes"));
			}
			catch (Exception)
			{
				return "?";
			}
		}

		/// <summary>
		/// Hides the crop options and removes "dng" from the list passed to the constructor. The
		/// combo box is filled from that list in Window_Loaded, so this must be called before the
		/// window loads to affect it.
		/// </summary>
		public void setMultiCameraMode()
		{
			cropImageGD.Visibility = Visibility.Collapsed;
			_availablePlugins.Remove("dng");
		}

		/// <summary>
		/// Expects the table's keys to be the ints 0 to Count-1, since entries are looked up by
		/// loop index. Checkbox positions therefore equal those keys.
		/// </summary>
		public void addAvailableCameras(Hashtable cameraHash)
		{
			for (int i = 0; i < cameraHash.Count; i++)
			{
				CheckBox checkBox = new CheckBox();
				checkBox.Content = cameraHash[i].ToString();
				checkBox.ToolTip = cameraHash[i].ToString();
				checkBox.IsChecked = true;
				checkBox.Margin = new Thickness(2);
				exportCamerasSP.Children.Add(checkBox);
			}
			exportCamerasGD.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Returns the positions of the checked camera boxes, which match the keys given to
		/// addAvailableCameras. For example, boxes 0 and 2 checked gives [0, 2].
		/// </summary>
		public List<int> getSelectedCameras()
		{
			List<int> selectedCam = new List<int>();
			for (int i = 0; i < exportCamerasSP.Children.Count; i++)
			{
				CheckBox cb = (CheckBox)exportCamerasSP.Children[i];
				if (cb.IsChecked.Value)
				{
					selectedCam.Add(i);
				}
			}
			selectedCam.Sort();
			return selectedCam;
		}

		private void setItemSelected(string item)
		{
			exportFormatCB.SelectedItem = item;
		}

		public event EventHandler<EventArgs> exportFileChanged;

		private void exportFileBtn_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
			folderDlg.SelectedPath = _exportDirectory;
			// Cancelling the dialog leaves the folder, labels and event untouched.
			if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				_exportDirectory = folderDlg.SelectedPath;
			}
			else
			{
				return;
			}

			// Guards against the chosen folder not existing, for example if it vanished after
			// selection.
			if (!System.IO.Directory.Exists(_exportDirectory))
			{
				System.Windows.MessageBox.Show(DIRECTORY_NOT_AVAILABLE, ERROR_STRING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				_exportDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}

			exportFileTB.Text = _exportDirectory;
			exportFileTB.ToolTip = _exportDirectory;
			availableSpaceLB.Content = getFreeSpace(_exportDirectory);

			exportFileChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Appends "5;" for a single image or "3-8;" for a range to the selection text.
		/// </summary>
		public void addSelectionItem(long start, long end)
		{
			String selection = String.Empty;
			if (start == end)
			{
				selection = start.ToString();
			}
			else
			{
				selection = start.ToString() + "-" + end.ToString();
			}

			selectionLB.Text += selection + ";";
			// Must come after the Text change: that change raises selectionLB_TextChanged, which
			// turns the text red as unapplied.
			selectionLB.Foreground = Brushes.Black;
		}

		/// <summary>
		/// The same list object returned by getExportList is cleared and refilled here. With null
		/// input the whole range 0 to N-1 is used; otherwise the list must hold an even number of
		/// entries. For example, [10, 20, 40, 40] shows "10-20;40;".
		/// </summary>
		public void addExportList(List<long> editList)
		{
			_currentExportList.Clear();
			if (editList == null)
			{
				addSelectionItem(0, _numberOfAvailableImages - 1);
				_currentExportList.Add(0);
				_currentExportList.Add(_numberOfAvailableImages - 1);
				return;
			}

			for (int i = 0; i < editList.Count() ; i += 2)
			{
				addSelectionItem(editList[i], editList[i + 1]);
				_currentExportList.Add(editList[i]);
				_currentExportList.Add(editList[i + 1]);
			}
		}

		public List<long> getExportList()
		{
			return _currentExportList;
		}

		public event EventHandler<EventArgs> exportFormatChanged;

		/// <summary>
		/// Repeats the plugin setup from Window_Loaded for the user's choice. An unknown name
		/// returns early and keeps the previous plugin.
		/// </summary>
		private void exportFormatCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!_init)
			{
				String value = exportFormatCB.SelectedItem as String;
				int index = ExportPluginServices.availableExportPlugins.getPosition(value);
				if (index == -1)
				{
					return;
				}
				dynControl = ExportPluginServices.availableExportPlugins.getAt(index).Instance;

				optionsStackPanel.Children.Clear();

				if (dynControl.getUserControl() != null)
				{
					optionsStackPanel.Visibility = Visibility.Visible;
					dynControl.setParentHandle(_windowHandle);
					optionsStackPanel.Children.Add(dynControl.getUserControl());
				}
				else
				{
					optionsStackPanel.Visibility = Visibility.Collapsed;
				}

				_exportFormat = dynControl.getPluginType();

				if (dynControl.isRAWFormat() || _rawModeActive)
				{
					cropImageCB.Visibility = System.Windows.Visibility.Hidden;
					cropImageCB.IsChecked = false;

					setInformationText(SAVING_RAW_IMAGE_DATA);
					setInformationTextVisible(true);

					// Raw output takes no revert options, so they are collapsed.
					showRevertBoxes(false);
				}
				else
				{
					if (!_rawModeActive)
					{
						cropImageCB.Visibility = System.Windows.Visibility.Visible;
					}
					if (appliedChangedText != String.Empty)
					{
						setInformationText(appliedChangedText);
						setInformationTextVisible(true);
					}
					else
					{
						setInformationTextVisible(false);
					}
					// Revert options reappear only for non-raw formats and only if the host
					// enabled at least one of them.
					if ((_revertGridAvailable) || (_revertInfoAvailable) || (_revertMarkerAvailable))
					{
						showRevertBoxes(true);
					}
				}

				String tooltip = "";
				formatInfoLB.Content = dynControl.getPluginInfo(ref tooltip);

				exportFormatChanged(null, EventArgs.Empty);
				// Any format change discards the crop region and tells the host through
				// cropImageActivated.
				clearExportSelection();
			}
		}

		/// <summary>
		/// Adds one plugin section and reassigns the tooltip so the updated content is attached.
		/// </summary>
		private void setPluginInfo(String header, String text)
		{
			_exportFormatsHelp.AddContent(header, text);
			FileFormatToolTip.ToolTip = _exportFormatsHelp;
		}

		/// <summary>
		/// True shows the panel and only those checkboxes whose availability flag is set; false
		/// collapses the panel and all three boxes.
		/// </summary>
		public void showRevertBoxes(bool value)
		{
			if (value)
			{
				revertChangesOptionsSP.Visibility = Visibility.Visible;
				if (_revertGridAvailable)
				{
					revertGridCB.Visibility = Visibility.Visible;
				}
				if (_revertInfoAvailable)
				{
					revertInfoLineCB.Visibility = Visibility.Visible;
				}
				if (_revertMarkerAvailable)
				{
					revertMarkersCB.Visibility = Visibility.Visible;
				}
			}
			else
			{
				revertChangesOptionsSP.Visibility = Visibility.Collapsed;
				revertInfoLineCB.Visibility = Visibility.Collapsed;
				revertGridCB.Visibility = Visibility.Collapsed;
				revertMarkersCB.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Only stores the flags; visibility follows on the next format change through
		/// showRevertBoxes.
		/// </summary>
		public void setRevertChangesMode(bool revertGridAvailable, bool revertInfoAvailable, bool revertMarkerAvailable)
		{
			_revertGridAvailable = revertGridAvailable;
			_revertInfoAvailable = revertInfoAvailable;
			_revertMarkerAvailable = revertMarkerAvailable;
		}

		/// <summary>
		/// The checkboxes mean "revert", so they are the inverse of the save flags. For example,
		/// saveGrid true leaves revertGridCB unchecked, and saveGridLines then returns true again.
		/// </summary>
		public void setCheckboxState(bool saveInfoLine, bool saveGrid, bool saveMarker)
		{
			revertMarkersCB.IsChecked = !saveMarker;
			revertInfoLineCB.IsChecked = !saveInfoLine;
			revertGridCB.IsChecked = !saveGrid;
		}

		public bool saveInfoLine()
		{
			return !(revertInfoLineCB.IsChecked.Value);
		}

		public bool saveGridLines()
		{
			return !(revertGridCB.IsChecked.Value);
		}

		public bool saveImageMarkers()
		{
			return !(revertMarkersCB.IsChecked.Value);
		}

		public void setInformationTextVisible(bool value)
		{
			if (value)
			{
				informationGD.Visibility = Visibility.Visible;
			}
			else
			{
				informationGD.Visibility = Visibility.Collapsed;
			}
		}

		public void setInformationText(String text)
		{
			informationLB.Text = text;
		}

		/// <summary>
		/// Stored for later; it is displayed on the next load or format change when a non-raw
		/// format is selected.
		/// </summary>
		public void setAppliedChangesText(String text)
		{
			appliedChangedText = text;
		}

		public IExportPlugin getSelectedPlugin()
		{
			return dynControl;
		}

		public String getExportDirectory()
		{
			return _exportDirectory;
		}

		public String getExportName()
		{
			return exportNameTB.Text;
		}

		public String getExportFormat()
		{
			return _exportFormat;
		}

		public String getComment()
		{
			return commentTB.Text;
		}

		/// <summary>
		/// Sets the comment box and returns the text that was assigned.
		/// </summary>
		public String setComment(String text)
		{
			return commentTB.Text = text;
		}

		public event EventHandler<EventArgs> exportImagesClicked;

		private void ExportImagesBtn_Click(object sender, RoutedEventArgs e)
		{
			exportImagesClicked(this, EventArgs.Empty);
		}

		/// <summary>
		/// Detaches the plugin's options control before the window closes, since a WPF element can
		/// belong to only one parent panel at a time.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			optionsStackPanel.Children.Clear();
		}

		/// <summary>
		/// Swaps the shown dimensions for rotation codes 1 and -1; any code outside 0, 1, -1 and 2
		/// leaves the label unchanged. For example, rotation 1 with 640 x 480 shows " 480 x 640".
		/// </summary>
		public void updateDimensionLabel(int rotation, int width, int height)
		{
			switch (rotation)
			{
				case 0:
					{
						exportSizeLB.Content = " " + (width) + " x " + (height);
						break;
					}
				case 1:
					{
						exportSizeLB.Content = " " + (height) + " x " + (width);
						break;
					}
				case -1:
					{
						exportSizeLB.Content = " " + (height) + " x " + (width);
						break;
					}
				case 2:
					{
						exportSizeLB.Content = " " + (width) + " x " + (height);
						break;
					}
			}
		}

		/// <summary>
		/// Records the full image size and resets the crop region to cover it, so
		/// isExportRoiEnabled reports false until the region changes.
		/// </summary>
		public void setDimensions(int width, int height, int rotation)
		{
			updateDimensionLabel(rotation, width, height);
			_exportImageWidth = width;
			_exportImageHeight = height;
			_exportImageRotation = rotation;

			roiOffsetX = 0;
			roiOffsetY = 0;
			roiWidth = _exportImageWidth;
			roiHeight = _exportImageHeight;
		}

		/// <summary>
		/// Hidden rather than Collapsed keeps the checkbox's layout space while raw mode is on.
		/// </summary>
		public void setCurrentRawState(bool active)
		{
			_rawModeActive = active;
			if (_rawModeActive)
			{
				cropImageCB.Visibility = System.Windows.Visibility.Hidden;
				cropImageCB.IsChecked = false;
			}
			else
			{
				cropImageCB.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Resets the region to the full image, informs the host with a full-size ROIArgs and
		/// restores the size label.
		/// </summary>
		private void clearExportSelection()
		{
			roiOffsetX = 0;
			roiOffsetY = 0;
			roiWidth = _exportImageWidth;
			roiHeight = _exportImageHeight;
			ROIArgs newSize = new ROIArgs(0, 0, 0, 0, 0, _exportImageWidth, _exportImageHeight, false);
			cropImageActivated(null, newSize);
			updateDimensionLabel(_exportImageRotation, roiWidth, roiHeight);
		}

		/// <summary>
		/// Any offset or size that differs from the full image counts as a crop. For example,
		/// offset 0, 0 with size 640 x 480 on a 640 x 480 image gives false.
		/// </summary>
		public bool isExportRoiEnabled()
		{
			if (((roiOffsetX == 0) && (roiOffsetY == 0)) && ((roiWidth == _exportImageWidth) && (roiHeight == _exportImageHeight)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Width is rounded down to a multiple of 4, raised to at least 4, then capped at the image
		/// width. Height is rounded up to even, raised to at least 2, then capped at the image
		/// height. For example, 643 x 481 on a 640 x 480 image becomes 640 x 480. Offsets are
		/// stored unchanged.
		/// </summary>
		public void ROIControlPositionChanged(int _exportOffsetX, int _exportOffsetY, int _exportWidth, int _exportHeight)
		{
			if ((_exportWidth % 4) != 0) //WIDTH HAS TO BE DEVIDER BY 4 (E.G. FOR DNG EXPORT)
			{
				_exportWidth = (_exportWidth / 4 * 4);
			}
			if (_exportWidth < 4) //WIDTH MUST BE A POSITIV VALUE
			{
				_exportWidth = 4;
			}
			if (_exportWidth > _exportImageWidth)
			{
				_exportWidth = _exportImageWidth;
			}

			if ((_exportHeight % 2) != 0) //HEIGHT HAS TO BE DEVIDER BY 2 (E.G. FOR JPG EXPORT)
			{
				_exportHeight += 1;
			}
			if (_exportHeight < 2) //HEIGHT MUST BE A POSITIV VALUE
			{
				_exportHeight = 2;
			}
			if (_exportHeight > _exportImageHeight)
			{
				_exportHeight = _exportImageHeight;
			}

			roiOffsetX = _exportOffsetX;
			roiOffsetY = _exportOffsetY;
			roiWidth = _exportWidth;
			roiHeight = _exportHeight;

			updateDimensionLabel(_exportImageRotation, _exportWidth, _exportHeight);
		}

		/// <summary>
		/// Returns the region after the rounding and capping done in ROIControlPositionChanged.
		/// </summary>
		public void getROIControlPosition(ref int _exportOffsetX, ref int _exportOffsetY, ref int _exportWidth, ref int _exportHeight)
		{
			_exportOffsetX = roiOffsetX;
			_exportOffsetY = roiOffsetY;
			_exportWidth = roiWidth;
			_exportHeight = roiHeight;
		}

		private void applySelectedImagesBtn_Click(object sender, RoutedEventArgs e)
		{
			// Clicking the button and pressing Return in the selection box both apply the typed
			// text.
			applySelectedImages();
			selectionLB.Foreground = Brushes.Black;
		}

		private void selectionLB_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				applySelectedImages();
			}
		}

		/// <summary>
		/// SequenceParser checks the text against the bounds 0 to N-1; its Sequences are read as
		/// start/end pairs and written back as normalized text. Any exception replaces the list
		/// with the full range and appends that range to the text.
		/// </summary>
		private void applySelectedImages()
		{
			try
			{
				SequenceParser sequenceParser = new SequenceParser(0, _numberOfAvailableImages - 1);
				sequenceParser.Parse(selectionLB.Text);
				_currentExportList = sequenceParser.Sequences;

				selectionLB.Clear();
				for (int i = 0; i < _currentExportList.Count(); i += 2)
				{
					addSelectionItem(_currentExportList[i], _currentExportList[i + 1]);
				}
			}
			catch (Exception)
			{
				_currentExportList.Clear();
				addSelectionItem(0, _numberOfAvailableImages - 1);
				_currentExportList.Add(0);
				_currentExportList.Add(_numberOfAvailableImages - 1);
			}
		}

		private void selectionLB_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Red marks selection text that has been edited but not yet applied; addSelectionItem
			// turns it black again.
			selectionLB.Foreground = Brushes.Red;
		}

		private void revertRegionBtn_Click(object sender, RoutedEventArgs e)
		{
			clearExportSelection();
		}


		public event EventHandler<ROIArgs> cropImageActivated;

		private void cropImageCB_Click(object sender, RoutedEventArgs e)
		{
			// Checked sends the current region to the host so it can start cropping; unchecked
			// resets the region to the full image.
			e.Handled = true; //DONT FIRE THE CHECKBOX'S CLICK EVENT.
			if (cropImageCB.IsChecked.Value)
			{
				ROIArgs newSize = new ROIArgs(1, roiOffsetX, roiOffsetY, roiWidth, roiHeight, _exportImageWidth, _exportImageHeight, false);
				cropImageActivated(null, newSize);
			}
			else
			{
				clearExportSelection();
			}
		}

		/// <summary>
		/// Sets the checkbox directly; only user clicks run cropImageCB_Click, so this updates the
		/// box without notifying the host.
		/// </summary>
		public void setCurrentCropState(bool active)
		{
			cropImageCB.IsChecked = active;
		}

		private void saveWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape closes the window, which runs Window_Closing and detaches the plugin control.
			if (e.Key == Key.Escape)
			{
				this.Close();
			}
		}
	}
}
