/*
 * Saves each playback window's view state when playback stops, and opens recordings from an SD
 * card, dropped files, the open dialog or export description files. The open paths share one
 * order: stopCurrentRunningMode, an optional prompt to keep the current internal record file,
 * clearLastRecordSource, closeOpenedFiles, and clearing the record module's devices. The file
 * paths then fill _externalImageInfoList or _externalRecordFiles. startExternalFilePlayback and
 * startRECFilePlayback accept one to four sequences and start playback; image sequences win when
 * both lists have entries. AVI files go to the shell and leave _openedFileMode at NONE, while
 * saveLastRecordSource and loadLastRecordSource keep the record medium and camera list in
 * _lastRecordMode and _lastRecordSourceDevices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using System.IO;
using System.Windows.Markup;
using System.Threading.Tasks;

using RecordingModule;
using SDCardImporter;
using DisplayWindow;
using DorleDor;
using MBApplicationControl;
using ExternalImageImporter;
using PluginInterface;

using IniHelper;
using XMLHelper;

using System.Security.Principal;
using System.Windows.Controls.Primitives;


namespace MotionBlitzWpf
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IComponentConnector
	{
		#region STOP_AND_PLAYBACK_MODE


		/// <summary>
		/// Copies each playback window's brightness, contrast, zoom, position, rotation, flip, info
		/// text, grid and markers into its DisplayProperties. Bayer and gamma factors go into the
		/// matching record or external image entry. The window list is then emptied. Markers,
		/// regions and the edit, trigger-jump, multi-sequence, record-marker and burst views are
		/// switched off first.
		/// </summary>
		public void stopPlayback()
		{
			_appControl.removeAllMarkers();
			_appControl.removeAllRegions();
			enableEditMode(false);
			_appControl.enableJumpToTrigger(false);
			_appControl.enableMultiSequenceView(false);
			_appControl.enableRecordMarkerView(false);
			_appControl.enableBurstView(false, 0);
			DisplayProperties displayProps = null;
			for (int i = 0; i < _playbackWnd.Count; i++)
			{
				// While any external sequence has display properties, windows are looked up in the
				// external table by DisplayID; otherwise the camera table is used. The choice
				// holds for the whole call, not per window.
				if (_externalDisplayPropertiesHash.Count == 0)
				{
					displayProps = (DisplayProperties)(_cameraDisplayPropertiesHash[_playbackWnd[i].DisplayID]);
				}
				else
				{
					displayProps = (DisplayProperties)(_externalDisplayPropertiesHash[_playbackWnd[i].DisplayID]);
				}

				// A window whose DisplayID has no entry saves no view state, but its Bayer and
				// gamma factors below are still stored.
				if (displayProps != null)
				{
					displayProps.brightness = _playbackWnd[i].GetBrightness();
					displayProps.contrast = _playbackWnd[i].GetContrast();
					displayProps.zoom = _playbackWnd[i].getZoom();
					displayProps.xPos = _playbackWnd[i].getDisplayPosition().X;
					displayProps.yPos = _playbackWnd[i].getDisplayPosition().Y;
					displayProps.rotation = _playbackWnd[i].getCurrentDisplayRotation();
					displayProps.flipDirection = _playbackWnd[i].getCurrentFlipPosition();
					displayProps.userDefinedInfoString = _playbackWnd[i].UserDefinedInfoText;
					_playbackWnd[i].getGridSettings(ref displayProps.gridHDist, ref displayProps.gridVDist, ref displayProps.gridBrush);

					// Marker lists are rebuilt from scratch on each stop, so markers deleted in
					// the window do not survive in the saved properties.
					displayProps.imageLineMarker.Clear();
					for (int k = 0; k < _playbackWnd[i].getLineMarkerCount(); k++)
					{
						System.Windows.Point pos1 = new System.Windows.Point();
						System.Windows.Point pos2 = new System.Windows.Point();
						Color col = _playbackWnd[i].getLineMarkerColor(k);
						_playbackWnd[i].getLineMarkerPosition(k, ref pos1, ref pos2);
						displayProps.imageLineMarker.Add(new DisplayProperties.ImageLineMarker(pos1, pos2, col));
					}

					displayProps.imageTextMarker.Clear();
					for (int k = 0; k < _playbackWnd[i].getTextMarkerCount(); k++)
					{
						System.Windows.Point pos = new System.Windows.Point();
						double width = 0;
						double height = 0;
						string text = "";
						Color col = _playbackWnd[i].getTextMarkerColor(k);
						_playbackWnd[i].getTextMarkerPosition(k, ref pos, ref width, ref height);
						text = _playbackWnd[i].getTextMarkerText(k);
						displayProps.imageTextMarker.Add(new DisplayProperties.ImageTextMarker(pos, width, height, text, col));
					}

                    displayProps.imageEllipseMarker.Clear();
                    for (int k = 0; k < _playbackWnd[i].getEllipseMarkerCount(); k++)
                    {
                        System.Windows.Point pos = new System.Windows.Point();
                        double width = 0;
                        double height = 0;
                        Color col = _playbackWnd[i].getEllipseMarkerColor(k);
                        _playbackWnd[i].getEllipseMarkerPosition(k, ref pos, ref width, ref height);
                        displayProps.imageEllipseMarker.Add(new DisplayProperties.ImageEllipseMarker(pos, width, height, col));
                    }
				}
			
				// Bayer and gamma factors are keyed by the window's position i, not by DisplayID:
				// window 0 writes to _recInfo[0] or _externalImageInfoList[0].
				double bayerRed =0, bayerGreen =0, bayerBlue=0;
				_playbackWnd[i].getBayerFactors(ref bayerRed, ref bayerGreen, ref bayerBlue);

				double gammaRed = 0, gammaGreen = 0, gammaBlue = 0;
				_playbackWnd[i].getGammaFactors(ref gammaRed, ref gammaGreen, ref gammaBlue);

							
				if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
				{
					// With more windows than record infos, the loop ends here and the remaining
					// windows are skipped, while the window list is still cleared below.
					if (i > _recInfo.Count - 1)
						break;
					_recInfo[i].bayerInfo.bayerRed = bayerRed;
					_recInfo[i].bayerInfo.bayerGreen = bayerGreen;
					_recInfo[i].bayerInfo.bayerBlue = bayerBlue;
					_recInfo[i].gammaInfo.gammaRed = gammaRed;
					_recInfo[i].gammaInfo.gammaGreen = gammaGreen;
					_recInfo[i].gammaInfo.gammaBlue = gammaBlue;
				}
				else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
				{
					_externalImageInfoList[i]._bayerInfo.bayerRed = bayerRed;
					_externalImageInfoList[i]._bayerInfo.bayerGreen = bayerGreen;
					_externalImageInfoList[i]._bayerInfo.bayerBlue = bayerBlue;
					_externalImageInfoList[i]._gammaInfo.gammaRed = gammaRed;
					_externalImageInfoList[i]._gammaInfo.gammaGreen = gammaGreen;
					_externalImageInfoList[i]._gammaInfo.gammaBlue = gammaBlue;
				}
			}

			if (_playbackWnd.Count != 0)
			{
				_playbackWnd.Clear();
				_dragCanvas.DisableWindows();
			}
		}

		/// <summary>
		/// Closes the opened recording and returns to STOP. The info panel is removed first and
		/// rebuilt only when the settings ask for it. In operation mode 1 or higher the remembered
		/// source is forgotten, so loadLastRecordSource returns false until saveLastRecordSource
		/// runs again.
		/// </summary>
		private void _appControl_closeClicked(object sender, EventArgs e)
		{
			deleteCameraInfoPanel();
			_appControl.enableCloseBtn(false);
			closeExternalFiles();

            if ((int)System.Windows.Application.Current.Properties["OperationMode"] >= 1)
            {
                //LTR
                clearLastRecordSource();                            
            }

			_progMode = ProgramModes.STOP;
			if (_appSettings.infoPanelActive)
			{
				createCameraInfoPanel();
			}


			try
			{
				// A failure here, such as a default directory that no longer exists, is swallowed
				// so closing still completes.
				Directory.SetCurrentDirectory(_appSettings.defaultDirectory);			//reset working_directory to default at close
			}
			catch (Exception) { }
		}
		

		
        /// <summary>
        /// Reopens the source stored by saveLastRecordSource and optionally starts playback.
        /// Returns true for the INTERNAL and HD modes and false for any other mode, which opens
        /// nothing.
        /// </summary>
        private bool loadLastRecordSource(bool startPlaybackMode)
        {
	        if (_lastRecordMode == LASTRECORDMODE.INTERNAL)
	        {
		        // The module is rebuilt from the remembered cameras, keeping only those still in
		        // _connectedDevices: if A and B were saved and only B is connected, only B is
		        // added before openInternalFiles runs.
		        _recModule.setRecordMedium(RecModule.RecordStorage.INTERNAL);
		        _recModule.clearAllRecordDevicesInModule();
                for (int i = 0; i < _lastRecordSourceDevices.Count(); i++)
                {
                    if (_connectedDevices.Contains(_lastRecordSourceDevices[i]))
                    {
                        _recModule.addRecordingDeviceToModule(_lastRecordSourceDevices[i],null);
                    }
                }

                openInternalFiles(false);

				if (startPlaybackMode)
				{
					StartPlayback();
				}
				return true;
	        }
	        else if (_lastRecordMode == LASTRECORDMODE.HD)
	        {
		        // HD recordings reopen without touching the module's device list.
		        openInternalFiles(false);
		        if (startPlaybackMode)
		        {
			        StartPlayback();
		        }
		        return true;
	        }

            return false;
        }


		/// <summary>
		/// The record medium maps to the remembered mode: INTERNAL keeps the camera list, HD
		/// becomes HD, and anything else becomes NONE. Nothing changes when _recModule is null.
		/// </summary>
		private void saveLastRecordSource()
		{
			List<string> sdFileNames = new List<string>();
			if (_recModule != null)
			{
				// The list is cleared whenever a module exists, so after HD or NONE it is empty
				// and only INTERNAL carries cameras.
				_lastRecordSourceDevices.Clear();

				if (_recModule.getCurrentRecordMedium(sdFileNames) == RecModule.RecordMedium.INTERNAL)
				{
					_lastRecordMode = LASTRECORDMODE.INTERNAL;
					for (int i = 0; i < _recModule.getRecordCameraCountInModule(); i++)
					{
						// Cameras are stored in the module's position order, which
						// loadLastRecordSource replays when re-adding them.
						_lastRecordSourceDevices.Add(_recModule.getRecordingDeviceAtPositionFromModule(i));
					}
				}
				else if (_recModule.getCurrentRecordMedium(sdFileNames) == RecModule.RecordMedium.HD)
				{
					_lastRecordMode = LASTRECORDMODE.HD;
				}
				else
				{
					_lastRecordMode = LASTRECORDMODE.NONE;
				}
			}
		}


		private void clearLastRecordSource()
		{
			_lastRecordMode = LASTRECORDMODE.NONE;
			_lastRecordSourceDevices.Clear();
		}


		/// <summary>
		/// Reads recordings from an SD card on a background task and enters playback with mode
		/// SDCARD. It returns at once while initialization runs, and shows ADMIN_RIGHTS_NEEDED
		/// unless the process runs as administrator.
		/// </summary>
		private void loadFileFromSDCard()
		{
			if (_initializationRunningFlag)
				return;

			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal(identity);
			if (!(principal.IsInRole(WindowsBuiltInRole.Administrator)))
			{
				MessageBox.Show(ADMIN_RIGHTS_NEEDED, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			// The running mode is stopped before the prompt below; answering No restarts playback
			// of the current internal record file instead of reading the card.
			stopCurrentRunningMode(true);
			UpdateLayout();

			//ask if current record file should be closed
			if ((int)System.Windows.Application.Current.Properties["OperationMode"] >= 0 && _openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count== 0)
			{
				MessageBoxResult result = MessageBox.Show(CLOSE_CURRENT_RECORD_FILE,INFO_STRING, MessageBoxButton.YesNo,MessageBoxImage.Information);
				if (result == MessageBoxResult.No)
				{
					StartPlayback();
					return;
				}
			}

			clearLastRecordSource();
			// While this table stays empty, stopPlayback uses the camera table for the card's
			// windows.
			_externalDisplayPropertiesHash.Clear();
			closeOpenedFiles(true);
			if (_recModule != null)
				_recModule.clearAllRecordDevicesInModule();

			// Both control panels stay disabled while the card is read, so no other open or mode
			// change can be started from them during the loop below.
			_appControl.IsEnabled = false;
			_camControl.IsEnabled = false;
			startWaitingControl(PLEASE_WAIT_READING_SD);

			_sdImporter = new SDCardImporter.SDCardImporter();
			Task<int> sdReadTask = Task.Factory.StartNew(() => 
			{
				return _sdImporter.readSDCard();
			});

			// The method does not return until the card has been read; DoEvents is called on each
			// pass while the task runs.
			while (!sdReadTask.IsCompleted)
			{
				DoEvents();
			}

			// A result above zero counts as success; zero or a negative value leaves no file open
			// (NONE).
			if (sdReadTask.Result > 0)
			{
				_openedFileMode = OpenFilesMode.SDCARD;
				stopWaitingControl();
				_appControl.IsEnabled = true;
				_camControl.IsEnabled = true;
			}
			else
			{
				_openedFileMode = OpenFilesMode.NONE;
				stopWaitingControl();
				_appControl.IsEnabled = true;
				_camControl.IsEnabled = true;
				MessageBox.Show(CANT_OPEN_SD_CARD, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			_currentPlaybackImage = 0;
			StartPlayback();

			if (_openedFileMode != OpenFilesMode.NONE)
			{
				_appControl.enableCloseBtn(true);
			}
		}
		
		
		/// <summary>
		/// Marking the drop handled keeps other handlers from processing it; GetData gives null
		/// when no file list is present, which openFiles ignores.
		/// </summary>
		private void Window_PreviewDrop(object sender, DragEventArgs e)
		{
			e.Handled = true;
			string[] openedFiles = (string[])e.Data.GetData(DataFormats.FileDrop, true);

			openFiles(openedFiles);
		}

		/// <summary>
		/// Opens files given as paths, as from a drop. The first path must exist and have a
		/// supported extension, and that extension alone picks the type. Images become one sequence
		/// with ID 1, .exp files are read as exports, .rec and .dat open only the first path, and
		/// .avi goes to the shell.
		/// </summary>
		private void openFiles(string[] openedFiles)
		{
			if(openedFiles == null)
				return;

			if(openedFiles.Count() == 0)
				return;

			FileInfo file = new FileInfo(openedFiles[0]);
			if (!file.Exists)
				return;

			string ext = file.Extension;

			if (!isFileTypeSupported(ext))
				return;

			stopCurrentRunningMode(true);
			UpdateLayout();


			_isSyncRecordModeActive = false;

			//ask if current record file should be closed
			if ((int)System.Windows.Application.Current.Properties["OperationMode"] == 0 && _openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count == 0)
			{
				// The prompt appears only in operation mode 0 while an internal record file is
				// open with no external record files; No restarts its playback and cancels the
				// open.
				MessageBoxResult result = MessageBox.Show(CLOSE_CURRENT_RECORD_FILE,INFO_STRING, MessageBoxButton.YesNo, MessageBoxImage.Information);
				if (result == MessageBoxResult.No)
				{
					StartPlayback();
					return;
				}
			}

			clearLastRecordSource();
			closeOpenedFiles(true);
			if (_recModule != null)
				_recModule.clearAllRecordDevicesInModule();

			// Both lists are emptied so only files from this call are played by the start methods
			// below.
			_externalRecordFiles.Clear();
			_externalImageInfoList.Clear();
			

			if (ext.ToLower() == ".exp")
			{
				openExportFile(openedFiles[0],1);
			}
			else if (ext.ToLower() == ".bmp" || ext.ToLower() == ".jpeg" || ext.ToLower() == ".jpg" || ext.ToLower() == ".tiff" || ext.ToLower() == ".tif" || ext.ToLower() == ".png")
			{
				ExternalImageInfo fileInfo = new ExternalImageInfo(1);
				fileInfo._bayerMode = -1;
				fileInfo._directory = file.DirectoryName;
				fileInfo._externalImageInfoComment = String.Empty;
				fileInfo._source = String.Empty;
				fileInfo.imageBLITZOnFileClicked += externalImageInfo_imageBLITZOnFileClicked;

				// Every given file except .exp goes in the sequence: a.png, b.png and notes.exp
				// give two image files.
				List<string> imageFiles = new System.Collections.Generic.List<string>();

				for (int j = 0; j < openedFiles.Count(); j++)
				{
					file = new FileInfo(openedFiles[j]);
					if (file.Extension.ToLower() != ".exp")
					{
						imageFiles.Add(openedFiles[j]);
					}
				}

				if (imageFiles.Count == 0)
				{
					return;
				}

				FileInfo firstImgFile = new FileInfo(imageFiles[0]);
				for (int i = 0; i < imageFiles.Count(); i++)
				{
					FileInfo imgFile = new FileInfo(imageFiles[i]);
					// Only existing files with the first image's extension are listed, by name
					// only; their folder is the first path's folder kept in _directory.
					if (imgFile.Exists && firstImgFile.Extension.ToLower().Equals(imgFile.Extension.ToLower()))
					{
						fileInfo._openedFilesList.Add(imgFile.Name);
					}
				}
				fileInfo._extension = ext;
				fileInfo._count = imageFiles.Count();
				fileInfo.setImageMode(ExternalImageImporter.ExternalImageInfo.ExternalFileMode.USERSELECTED);
				// allocate returning 0 is success; otherwise the sequence is not added and, with
				// no record file, nothing starts.
				if (fileInfo.allocate() == 0)
				{
					_externalImageInfoList.Add(fileInfo);
				}
				else
				{
					MessageBox.Show(CANT_OPEN_FILE, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
				}
				imageFiles.Clear();
			}
			else if (ext.ToLower() == ".rec" || ext.ToLower() == ".dat")
			{
				_externalRecordFiles.Add(openedFiles[0]);
			}
			else if (ext.ToLower() == ".avi")
			{
				_openedFileMode = OpenFilesMode.NONE;
				startAVIPlayback(openedFiles[0]);
			}

			// Record files are played only when no image sequence was added.
			if (_externalImageInfoList.Count != 0)
			{
				startExternalFilePlayback();
			}
			else if (_externalRecordFiles.Count != 0)
			{
				startRECFilePlayback();
			}
		}

		/// <summary>
		/// Comparison goes through ToLower, so ".PNG" is accepted; anything not listed, including
		/// an empty extension, returns false.
		/// </summary>
		private bool isFileTypeSupported(string extension)
		{
			if(extension.ToLower() == ".bmp" || extension.ToLower() == ".jpeg" || extension.ToLower() == ".jpg" || extension.ToLower() == ".tiff" || extension.ToLower() == ".tif" || extension.ToLower() == ".png"
				|| extension.ToLower() == ".exp" || extension.ToLower() == ".rec" || extension.ToLower() == ".dat" || extension.ToLower() == ".avi")
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Shows the open selector, in CUBE mode for operation mode 0 and LTR otherwise. Mode -1
		/// means cancel, 0 hands over to the SD card reader, and 1 with no streams shows
		/// NO_FILES_SELECTED; otherwise each stream is opened in turn.
		/// </summary>
		private void appControl_OpenClicked(object sender, EventArgs e)
		{
			string[] openedFiles = null;
			OpenSelector openSelector = null;

			/* CUBE */
			if ((int)System.Windows.Application.Current.Properties["OperationMode"] == 0)
			{
				openSelector = new OpenSelector(OpenSelector.OpenMode.CUBE);
			}
			/* LTR */
			else
			{
				openSelector = new OpenSelector(OpenSelector.OpenMode.LTR);
			}

			openSelector.setInitialDirectory(_appSettings.currentOpenDirectory);
			openSelector.Owner = Application.Current.MainWindow;
			openSelector.ShowDialog();

			if (openSelector.getOpenFileMode() == -1)
			{
				return;
			}

			if (openSelector.getOpenFileMode() == 0)
			{
				loadFileFromSDCard();
				return;
			}

			if (openSelector.getOpenFileMode() == 1 && openSelector.getNumberOfAvailableStreams() == 0)
			{
				MessageBox.Show(NO_FILES_SELECTED, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			
			// The chosen folder is stored in the settings before anything is closed, so it is kept
			// even if the user keeps the current file.
			openSelector.getLastDirectory(ref _appSettings.currentOpenDirectory);

			stopCurrentRunningMode(true);
			UpdateLayout();

			_isSyncRecordModeActive = false;

			//ask if current record file should be closed
			if ((int)System.Windows.Application.Current.Properties["OperationMode"] == 0 && _openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count== 0)
			{
				MessageBoxResult result = MessageBox.Show(CLOSE_CURRENT_RECORD_FILE,INFO_STRING, MessageBoxButton.YesNo,MessageBoxImage.Information);
				if (result == MessageBoxResult.No)
				{
					StartPlayback();
					return;
				}
			}
			clearLastRecordSource();
			closeOpenedFiles(true);
			if (_recModule != null)
				_recModule.clearAllRecordDevicesInModule();

			_externalRecordFiles.Clear();
			_externalImageInfoList.Clear();

            // Each stream gets ID fileID + 1: three streams give IDs 1, 2 and 3, which later key
            // the playback parameters and display properties.
            int streamCount = 1;
			if (openSelector != null)
			{
			    streamCount = openSelector.getNumberOfAvailableStreams();
			}
			
			for (int fileID = 0; fileID < streamCount; fileID++)
			{
				if (openSelector != null)
				{
					openedFiles = openSelector.getFileStream(fileID);
				}
				if (openedFiles != null && openedFiles.Count() != 0)
				{
					FileInfo file = new FileInfo(openedFiles[0]);
					string ext = file.Extension;
					if (ext.ToLower() == ".exp")
					{
						openExportFile(openedFiles[0],fileID+1);
					}
					else if (ext.ToLower() == ".bmp" || ext.ToLower() == ".jpeg" || ext.ToLower() == ".jpg" || ext.ToLower() == ".tiff" || ext.ToLower() == ".tif" || ext.ToLower() == ".png")
					{
						ExternalImageInfo fileInfo = new ExternalImageInfo(fileID+1);
						fileInfo._bayerMode = -1;
						fileInfo._directory = file.DirectoryName;
						fileInfo._externalImageInfoComment = String.Empty;
						fileInfo._source = String.Empty;
						fileInfo.imageBLITZOnFileClicked += externalImageInfo_imageBLITZOnFileClicked;

						List<string> imageFiles = new System.Collections.Generic.List<string>();

						for (int j = 0; j < openedFiles.Count(); j++)
						{
							file = new FileInfo(openedFiles[j]);
							if (file.Extension.ToLower() != ".exp")
							{
								imageFiles.Add(openedFiles[j]);
							}
						}

						if (imageFiles.Count == 0)
						{
							continue;
						}

						FileInfo firstImgFile = new FileInfo(imageFiles[0]);
						for (int i = 0; i < imageFiles.Count(); i++)
						{
							FileInfo imgFile = new FileInfo(imageFiles[i]);
							if (imgFile.Exists && firstImgFile.Extension.ToLower().Equals(imgFile.Extension.ToLower()))
							{
								fileInfo._openedFilesList.Add(imgFile.Name);
							}
						}

						fileInfo._extension = ext;
						fileInfo._count = imageFiles.Count();
						fileInfo.setImageMode(ExternalImageImporter.ExternalImageInfo.ExternalFileMode.USERSELECTED);
						if (fileInfo.allocate() == 0)
						{
							_externalImageInfoList.Add(fileInfo);
						}
						else
						{
							MessageBox.Show(CANT_OPEN_FILE, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
						}
						imageFiles.Clear();

					}
					else if (ext.ToLower() == ".rec" || ext.ToLower() == ".dat")
					{
						// Each record stream adds its first path, so several streams can play
						// together if there are at most four.
						_externalRecordFiles.Add(openedFiles[0]);
					}
					else if (ext.ToLower() == ".avi")
					{
						_openedFileMode = OpenFilesMode.NONE;
						startAVIPlayback(openedFiles[0]);
					}
				}
			}
			
			if (_externalImageInfoList.Count != 0)
			{
				startExternalFilePlayback();
			}
			else if (_externalRecordFiles.Count != 0)
			{
				startRECFilePlayback();
			}
		}

		/// <summary>
		/// Reads Type and Mode from the EXPORTINFO section, lowercased. DNG exports are refused
		/// with CANT_OPEN_DNG. Mode "multi" goes to openMultiExportFile, except for AVI, which is
		/// refused. Any other mode is a single export whose sequence ID is FileID.
		/// </summary>
		private void openExportFile(string exportFile,int FileID)
		{
			bool isMulti = false;
			IniFile reader = new IniFile(exportFile);
			string type = reader.IniReadValue("EXPORTINFO", "Type").ToLower();
			string mode = reader.IniReadValue("EXPORTINFO", "Mode").ToLower();
			if (mode == "multi")
			{
				isMulti = true;
			}

			if (type == "dng")
			{
				_openedFileMode = OpenFilesMode.NONE;
				MessageBox.Show(CANT_OPEN_DNG, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			if (!isMulti)
			{
				openSingleExportFile(exportFile, type,FileID);
			}
			else
			{
				if (type.ToLower() == "avi")
				{
					_openedFileMode = OpenFilesMode.NONE;
					MessageBox.Show(NOT_SUPPORTED_FOR_AVI, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				openMultiExportFile(exportFile, type, reader);
			}
		}

		/// <summary>
		/// Opens a single export whose data lies in the .exp file's folder. AVI exports play the
		/// first .avi found there through the shell. Rec and dat exports add the first matching
		/// file to _externalRecordFiles. Any other format is read as an image sequence by
		/// readExternalFileInfo.
		/// </summary>
		private void openSingleExportFile(string expFile, string exportFormat,int FileID)
		{
			FileInfo file = new FileInfo(expFile);
			if (!file.Exists)
			{
				return;
			}

			if (exportFormat.ToLower() == "avi")
			{
				_openedFileMode = OpenFilesMode.NONE;
				string[] files = null;
				try
				{
					// Directory.GetFiles gives no order guarantee, so with several videos the one
					// played is whichever is returned first.
					files = Directory.GetFiles(file.DirectoryName, "*.avi");
					if (files.Count() != 0)
					{
						startAVIPlayback(files[0]);
					}
					else
					{
						startAVIPlayback("");
					}
				}
				catch (Exception ex) 
				{
					MessageBox.Show(ex.Message,ERROR_STRING, MessageBoxButton.OK ,MessageBoxImage.Error);
				}
			}
			else if (exportFormat.ToLower() == "rec" || exportFormat.ToLower() == "dat")
			{
				string[] files = null;
				try
				{
					if (exportFormat.ToLower() == "rec")
					{
						files = Directory.GetFiles(file.DirectoryName, "*.rec");
					}
					else
					{
						files = Directory.GetFiles(file.DirectoryName, "*.dat");
					}
				}
				catch (Exception ex) 
				{
					MessageBox.Show(ex.Message, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				if (files.Count() == 0)
				{
					MessageBox.Show(FILE_NOT_FOUND, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				_externalRecordFiles.Add(files[0]);
			}
			else
			{
				ExternalImageInfo fileInfo = new ExternalImageInfo(FileID);
				readExternalFileInfo(file, ref fileInfo);
				// A sequence that fails to allocate is dropped here without a message.
				if (fileInfo.allocate() == 0)
				{
					_externalImageInfoList.Add(fileInfo);
				}

                fileInfo.imageBLITZOnFileClicked += externalImageInfo_imageBLITZOnFileClicked;

			}

		}

		/// <summary>
		/// Opens a multi-camera export whose EXPORTEDCAMERAS section holds entries keyed "0" to
		/// "3", each a path relative to the .exp folder. Rec and dat entries add the first matching
		/// file in their folder; image entries become sequences with IDs 1 to 4. CANT_OPEN_FILE is
		/// shown when the list is still empty.
		/// </summary>
		private void openMultiExportFile(string expFile, string exportFormat, IniFile reader)	
		{
			FileInfo file = new FileInfo(expFile);
			if (!file.Exists)
			{
				return;
			}

			if (exportFormat.ToLower() == "rec" || exportFormat.ToLower() == "dat")
			{
				string filter = "*." + exportFormat.ToLower();
				for (int i = 0; i < 4; i++)
				{
					string cameraIni = reader.IniReadValue("EXPORTEDCAMERAS", i.ToString());
					if (cameraIni!= String.Empty)
					{
						FileInfo recFile = new FileInfo(file.Directory + "\\" + cameraIni);
						if (recFile.Exists)
						{
							string[] files = null;
							try
							{
								files = Directory.GetFiles(recFile.DirectoryName, filter);
							}
							catch (Exception)
							{
								// A folder that cannot be listed skips only its own entry; later
								// entries are still tried.
								continue;
							}

							if (files.Count() != 0)
							{
								_externalRecordFiles.Add(files[0]);
							}
						}
					}
				}
				// This count includes record files added earlier in the same open, for example by
				// a previous stream.
				if(_externalRecordFiles.Count == 0)
				{
					MessageBox.Show(CANT_OPEN_FILE, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
			}
			else
			{
				for (int i = 0; i < 4; i++)
				{
					ExternalImageInfo fileInfo = new ExternalImageInfo(i+1);
					// Empty entries are skipped and IDs follow the key, not the count: if only
					// keys "0" and "2" hold paths, the sequences get IDs 1 and 3.
					string cameraIni = reader.IniReadValue("EXPORTEDCAMERAS", i.ToString());
					if (cameraIni != String.Empty)
					{
						FileInfo imageFile = new FileInfo(file.Directory + "\\" + cameraIni);
						if (imageFile.Exists)
						{
							readExternalFileInfo(imageFile, ref fileInfo);
							if (fileInfo.allocate() == 0)
							{
								_externalImageInfoList.Add(fileInfo);
							}
						}
					}
				    fileInfo.imageBLITZOnFileClicked += externalImageInfo_imageBLITZOnFileClicked;
				}

                if (_externalImageInfoList.Count == 0)
				{
					MessageBox.Show(CANT_OPEN_FILE, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
			}
		}

		/// <summary>
		/// Between one and four sequences start playback. Any other count discards the list and
		/// leaves the mode NONE, with the close button disabled.
		/// </summary>
		private void startExternalFilePlayback()
		{
			// Display properties are rebuilt for the new sequences and each one's playback
			// parameters reset to PLAYBACK_PARAMS(0, true) under its ID; sequences sharing an ID
			// share one entry.
			_externalDisplayPropertiesHash.Clear();
			for (int i = 0; i < _externalImageInfoList.Count; i++)
			{
				_playbackParams[_externalImageInfoList[i]._id] = new PLAYBACK_PARAMS(0,true);
				if (!_externalDisplayPropertiesHash.ContainsKey(_externalImageInfoList[i]._id))
				{
					_externalDisplayPropertiesHash.Add(_externalImageInfoList[i]._id, new DisplayProperties());
				}
			}

			// Five sequences, for instance, fail this check and the whole list is discarded rather
			// than its first four played.
			if (_externalImageInfoList.Count > 0 && _externalImageInfoList.Count <= 4)
			{
				_currentPlaybackImage = 0;
				_openedFileMode = OpenFilesMode.EXTERNALFILE;
				StartPlayback();
			}
			else
			{
				_externalImageInfoList.Clear();
				_currentPlaybackImage = 0;
				_openedFileMode = OpenFilesMode.NONE;
			}

			if (_openedFileMode != OpenFilesMode.NONE)
			{
				_appControl.enableCloseBtn(true);
			}
		}

		/// <summary>
		/// Opens one to four record files through openInternalFiles behind the PLEASE_WAIT_STRING
		/// wait control and starts playback; any other count clears the list and sets NONE. On
		/// success this method sets no mode itself, so the close button depends on the mode those
		/// calls leave.
		/// </summary>
		private void startRECFilePlayback()
		{
			if (_externalRecordFiles.Count > 0 && _externalRecordFiles.Count <= 4)
			{
				startWaitingControl(PLEASE_WAIT_STRING);

				openInternalFiles(false);

				stopWaitingControl();
				StartPlayback();
			}
			else
			{
				_externalRecordFiles.Clear();
				_currentPlaybackImage = 0;
				_openedFileMode = OpenFilesMode.NONE;
			}

			if (_openedFileMode != OpenFilesMode.NONE)
			{
				_appControl.enableCloseBtn(true);
			}
		}

		/// <summary>
		/// The video is opened with the shell's associated program, so the mode stays NONE and
		/// no close button is enabled. Errors from the launch are ignored.
		/// </summary>
		private void startAVIPlayback(string aviFile)
		{
			try
			{
				// The mode is set before the existence check, so a missing file also leaves no
				// file open.
				_openedFileMode = OpenFilesMode.NONE;
				FileInfo file = new FileInfo(aviFile);
				if(!file.Exists)
				{
					MessageBox.Show(FILE_NOT_FOUND,ERROR_STRING,MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = aviFile, UseShellExecute=true});
			}
			catch (Exception) { }
		}
		#endregion
	}
}
