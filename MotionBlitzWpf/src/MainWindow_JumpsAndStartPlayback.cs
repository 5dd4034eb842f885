/*
 * Moves the shared playback position `_currentPlaybackImage` to record markers, trigger frames and
 * sequence starts. It also shows or hides the image-trigger region on playback windows, and builds
 * the playback windows when a recording, an external image set or an SD card import is opened. The
 * jump handlers write `_currentPlaybackImage` first and redraw only when `_progMode` is DISPLAY.
 * `StartPlayback` sets that mode once at least one playback window exists, so a jump made before
 * then moves the position without drawing. `StartPlayback` also fills `_playbackWnd` and the
 * scrollbar state that the jump handlers later read through `_recordMasterStream`.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#region Banned
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
#endregion

namespace MotionBlitzWpf
{
	public partial class MainWindow : Window
	{
		//
		//			PRIVATE FUNCTIONS
		//

		#region display event_handler

		// jump to the previous, next or directly selected record marker
		private void _appControl_jumpToMarker(object sender, PluginInterface.LongArgs e)
		{
			// `recordMarkerFound` tells the previous/next searches whether to wrap around.
			// `currentMarker` is the 1-based number sent to the marker display; it stays 0 when no
			// marker applies, for example with an empty marker list or a value below -2.
			bool recordMarkerFound = false;
			int currentMarker = 0;

			// e.value encodes the request: -1 steps back, -2 steps forward, and 0 or more is a
			// 1-based marker number typed by the user.
			if (e.value == -1)
			{
				// The search starts from the slider value rather than `_currentPlaybackImage`, so
				// it follows what the user sees on the scrollbar.
				long currentPlaybackImage = _appControl.getSliderValue();

				// With no markers neither search runs, the position is left alone and marker
				// number 0 is displayed.
				if (_recInfo[_recordMasterStream].recordMarkers.Count != 0)
				{
					// Walks from the last marker down and takes the first one strictly below the
					// slider, which assumes markers are stored in ascending position order.
					// Example: markers at 10, 50 and 90 with the slider on 50 skip 90 and 50 and
					// stop on 10.
					for (int i = _recInfo[_recordMasterStream].recordMarkers.Count - 1; i >= 0; i--)
					{
						if (_recInfo[_recordMasterStream].recordMarkers[i]._position < currentPlaybackImage)
						{
							_currentPlaybackImage = _recInfo[_recordMasterStream].recordMarkers[i]._position;
							if (_progMode == ProgramModes.DISPLAY)
							{
								displayPlaybackImage();
							}
							// Converts the 0-based list index into the 1-based number shown to the
							// user; in the example above, index 0 becomes marker 1.
							currentMarker = i + 1;
							recordMarkerFound = true;
							break;
						}
					}

					// no found record marker, jump to last one
					if (recordMarkerFound == false)
					{
						// Wraps around to the last marker when nothing lies before the slider.
						// Example: markers 10, 50 and 90 with the slider on 5 jump to 90 and show
						// marker 3.
						_currentPlaybackImage = _recInfo[_recordMasterStream].recordMarkers[_recInfo[_recordMasterStream].recordMarkers.Count - 1]._position;
						if (_progMode == ProgramModes.DISPLAY)
						{
							displayPlaybackImage();
						}
						currentMarker = _recInfo[_recordMasterStream].recordMarkers.Count;
					}
				}
			}
			else if (e.value == -2)
			{
				// Same start point as the backward search, so both directions measure from the
				// visible slider position.
				long currentPlaybackImage = _appControl.getSliderValue();

				if (_recInfo[_recordMasterStream].recordMarkers.Count != 0)
				{
					// Walks upward and takes the first marker strictly after the slider. Example:
					// markers 10, 50 and 90 with the slider on 50 land on 90, marker 3.
					for (int i = 0; i < _recInfo[_recordMasterStream].recordMarkers.Count; i++)
					{
						if (_recInfo[_recordMasterStream].recordMarkers[i]._position > currentPlaybackImage)
						{
							_currentPlaybackImage = _recInfo[_recordMasterStream].recordMarkers[i]._position;
							if (_progMode == ProgramModes.DISPLAY)
							{
								displayPlaybackImage();
							}
							currentMarker = i + 1;
							recordMarkerFound = true;
							break;
						}
					}

					// no found record marker, jump to first one
					if (recordMarkerFound == false)
					{
						// Wraps to the first marker when none lies after the slider. Example: with
						// the slider on 95 it jumps to 10 and shows marker 1.
						_currentPlaybackImage = _recInfo[_recordMasterStream].recordMarkers[0]._position;
						if (_progMode == ProgramModes.DISPLAY)
						{
							displayPlaybackImage();
						}
						currentMarker = 1;
					}
				}
			}
			else if (e.value >= 0)
			{
				// user has directly typed index in text window
				long _seekRecordMarker = e.value - 1;

				// Clamps the typed number into the valid index range. Example: with 3 markers,
				// typing 0 gives index 0, and typing 7 gives index 2, shown as marker 3.
				if (_seekRecordMarker < 0)
					_seekRecordMarker = 0;
				if (_seekRecordMarker > (_recInfo[_recordMasterStream].recordMarkers.Count - 1))
					_seekRecordMarker = _recInfo[_recordMasterStream].recordMarkers.Count - 1;

				_currentPlaybackImage = _recInfo[_recordMasterStream].recordMarkers[(int)_seekRecordMarker]._position;
				if (_progMode == ProgramModes.DISPLAY)
				{
					displayPlaybackImage();
				}
				currentMarker = (int)_seekRecordMarker + 1;
			}

			// display correct marker number in display window
			_appControl.setMarkerValue(currentMarker);
		}

		/// <summary>
		/// Jumps to the trigger frame of the opened data, which is stored 1-based and converted to
		/// a 0-based image index. A trigger of 0 or less falls back to the first image, and a
		/// trigger past the last image falls back to the last image.
		/// </summary>
		private void _appControl_jumpToTriggerEvent(object sender, EventArgs e)
		{
			// SD card mode uses the trigger of sequence 0 only. Example: trigger 1 gives image 0,
			// and trigger 120 with 100 frames gives image 99.
			if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
			{
				// set trigger to non-existing frame
				if (_sdImporter.triggerOnFrameInSequence[0] <= 0)
				{
					// first frame
					_currentPlaybackImage = 0;
				}
				else if (_sdImporter.triggerOnFrameInSequence[0] > _sdImporter.numberOfFramesInSequence[0])
				{
					// last frame
					_currentPlaybackImage = _sdImporter.numberOfFramesInSequence[0] - 1;
				}
				else
				{
					// trigger frame
					_currentPlaybackImage = _sdImporter.triggerOnFrameInSequence[0] - 1;
				}

				// In SD card mode only the image is redrawn; the scrollbar is not updated here.
				if (_progMode == ProgramModes.DISPLAY)
				{
					displayPlaybackImage();
				}
			}
			else if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
			{
				// set trigger to non-existing frame
				if (_recInfo[_recordMasterStream].triggerOnFrame <= 0)
				{
					// first frame
					_currentPlaybackImage = 0;
				}
				else if (_recInfo[_recordMasterStream].triggerOnFrame > _recInfo[_recordMasterStream].numberOfImages)
				{
					// last frame
					_currentPlaybackImage = _recInfo[_recordMasterStream].numberOfImages - 1;
				}
				else
				{
					// trigger frame
					_currentPlaybackImage = _recInfo[_recordMasterStream].triggerOnFrame - 1;
				}

				// Resets the scrollbar range with the new position as its value, which moves the
				// slider onto the trigger frame. Example: 500 images give a range of 0 to 499.
				if (_recInfo[_recordMasterStream].numberOfImages > 1)
				{
					_appControl.enableScrollBar(true);
					_appControl.setScrollBarRange(0, (_recInfo[_recordMasterStream].numberOfImages - 1), (long)_currentPlaybackImage);
				}
				else if (_recInfo[_recordMasterStream].numberOfImages == 1) // if only one JPEG is stored then the export functionality shall be also usable
				{
					// A single stored image has nothing to scroll, but the save button is still
					// enabled so that image can be exported.
					_appControl.enableScrollBar(false);
					_appControl.enabledSaveButton(true);
				}
				else
				{
					_appControl.enableScrollBar(false);
				}

				// Only when no external record files are open, the camera whose plugin ID matches
				// the master stream's window is selected in the camera list.
				if (_externalRecordFiles.Count == 0)
				{
					for (int j = 0; j < _connectedDevices.Count; j++)
					{
						if (_connectedDevices[j].getPluginID() == _playbackWnd[_recordMasterStream].DisplayID)
						{
							_camControl.setCameraListViewItemSelected(_connectedDevices[j].getPluginID());
						}
					}
				}

				// `updateAllRecordDisplays` redraws every record window at the same image index,
				// keeping all streams aligned with the master stream.
				if (_progMode == ProgramModes.DISPLAY)
				{
					updateAllRecordDisplays((long)_currentPlaybackImage);
				}
			}
		}

		/// <summary>
		/// Jumps to a sequence's trigger frame, converted to an absolute image index.
		/// `startAndEndFrameInSequence` is read at even index `seekSeq*2` as the sequence's first
		/// absolute frame, and the 1-based in-sequence trigger is added to it minus one. Example:
		/// sequence 2 starting at 400 with trigger 25 gives image 424.
		/// </summary>
		private void _appControl_jumpToSequence(object sender, PluginInterface.ValueArgs e)
		{
			if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
			{
				// `e._value` is used directly as the sequence index; no range check is made here.
				int seekSeq = (int)e._value;

				// now get the absolute frame
				long triggerFrame = _sdImporter.triggerOnFrameInSequence[seekSeq];
				long triggerOnPlaybackImage = 0;

				// A trigger of 0 or less, or one beyond the sequence length, lands on the
				// sequence's first frame instead of a frame outside the sequence.
				if (triggerFrame <= 0 || (triggerFrame > _sdImporter.numberOfFramesInSequence[seekSeq]))
				{
					long sequenceStartFrame = _sdImporter.startAndEndFrameInSequence[seekSeq * 2];
					triggerOnPlaybackImage = sequenceStartFrame;
				}
				else
				{
					long sequenceStartFrame = _sdImporter.startAndEndFrameInSequence[seekSeq * 2];
					triggerOnPlaybackImage = sequenceStartFrame + triggerFrame - 1;
				}

				_currentPlaybackImage = triggerOnPlaybackImage;
				if (_progMode == ProgramModes.DISPLAY)
				{
					displayPlaybackImage();
				}
			}
			else if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
			{
				// Same calculation as the SD branch, but the trigger and frame count come from the
				// master stream's per-sequence info.
				int seekSeq = (int)e._value;

				// now get the absolute frame
				long triggerFrame = _recInfo[_recordMasterStream].sequenceInfo[seekSeq].triggerOnFrameInSequence;
				long triggerOnPlaybackImage = 0;

				if (triggerFrame <= 0 || (triggerFrame > _recInfo[_recordMasterStream].sequenceInfo[seekSeq].numberOfFramesInSequence))
				{
					long sequenceStartFrame = _recInfo[_recordMasterStream].startAndEndFrameInSequence[seekSeq * 2];
					triggerOnPlaybackImage = sequenceStartFrame;
				}
				else
				{
					long sequenceStartFrame = _recInfo[_recordMasterStream].startAndEndFrameInSequence[seekSeq * 2];
					triggerOnPlaybackImage = sequenceStartFrame + triggerFrame - 1;
				}

				_currentPlaybackImage = triggerOnPlaybackImage;
				// This branch also moves the slider and rewrites the position text; the SD branch
				// only redraws the image.
				_appControl.setScrollBarValue((long)_currentPlaybackImage);
				_appControl.setPosEditText(_currentPlaybackImage.ToString());

				if (_progMode == ProgramModes.DISPLAY)
				{
					updateAllRecordDisplays((long)_currentPlaybackImage);
				}
			}
		}

		/// <summary>
		/// Shows or hides the yellow trigger region for external image files. `e._file` is matched
		/// as an ID against both `imageInfo._id` and the window `DisplayID`, not used as an index.
		/// Neither loop stops at the first match, so every matching window is updated.
		/// </summary>
		private void externalImageInfo_imageBLITZOnFileClicked(object sender, PluginInterface.ImageBLITZOnFile e)
		{
			foreach (ExternalImageImporter.ExternalImageInfo imageInfo in _externalImageInfoList)
			{
				if (imageInfo != null && imageInfo._id == e._file)
				{
					foreach (DisplayWindow.CameraDisplay wnd in _playbackWnd)
					{
						if (wnd != null && wnd.DisplayID == e._file)
						{
							if (e._enable)
							{
								// The region is placed, coloured, made visible and then disabled.
								// It is passed `enabled = false`, and the other handler in this
								// file makes the same four calls in the same order.
								wnd.setRoi(imageInfo._imageBlitz.offsetX, imageInfo._imageBlitz.offsetY, imageInfo._imageBlitz.sizeX, imageInfo._imageBlitz.sizeY, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
								wnd.setRoiColor(Brushes.Yellow, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
								wnd.SetRoiVisible(true, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
								wnd.setRoiEnabled(false, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
							}
							else
							{
								// Hiding only changes visibility; the region position and size set
								// earlier stay on the window.
								wnd.SetRoiVisible(false, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Does the same job for recorded streams, but here `e._file` is an index into both
		/// `_recInfo` and `_playbackWnd`. Each is bounds-checked before use.
		/// </summary>
		private void _recModule_showImageBLITZOnFile(object sender, PluginInterface.ImageBLITZOnFile e)
		{
			if (_recInfo != null && e._file < _recInfo.Count)
			{
				// When the record has imageBLITZ disabled, both show and hide requests are
				// ignored.
				if (_recInfo[e._file].imageBLITZ.enabled)
				{
					if (e._file < _playbackWnd.Count)
					{
						if (e._enable)
						{
							_playbackWnd[e._file].setRoi(_recInfo[e._file].imageBLITZ.offsetX, _recInfo[e._file].imageBLITZ.offsetY, _recInfo[e._file].imageBLITZ.sizeX, _recInfo[e._file].imageBLITZ.sizeY, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
							_playbackWnd[e._file].setRoiColor(Brushes.Yellow, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
							_playbackWnd[e._file].SetRoiVisible(true, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
							_playbackWnd[e._file].setRoiEnabled(false, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
						}
						else
						{
							_playbackWnd[e._file].SetRoiVisible(false, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
						}
					}
				}
			}
		}

		#endregion

		#region user_event

		/// <summary>
		/// Builds the playback windows for the opened data, restores saved display settings,
		/// configures the scrollbar, edit regions and auxiliary views, then switches to DISPLAY
		/// mode and lays out the canvas. Each branch calls `Add` on `_playbackWnd` and then indexes
		/// it with the loop counter, which relies on `_playbackWnd` being empty on entry.
		/// </summary>
		public void StartPlayback()
		{
			// Without the drag canvas nothing is set up and the program mode is left unchanged.
			if (_dragCanvas == null)
				return;

			// Clears earlier selections so that only the selections made below remain.
			_dragCanvas.deselectAllWindows();
			// Set only in the internal-file branch, when a window is titled from camera data and
			// `dynCamControl` exists; it later decides whether the info panel highlights a camera.
			bool highlightCameraWnd = false;

			// The display window for record j is taken from `_availableDisplayWnd` at the same
			// index, so that list needs at least as many entries as `_recInfo`.
			if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
			{
#region record_mode
				//
				// Recorded files opening procedure
				//
				for (int j = 0; j < _recInfo.Count; j++)
				{
					// load image into display
					_playbackWnd.Add(_availableDisplayWnd[j]);
					// The plugin ID becomes the window's `DisplayID`. It is the key used below for
					// the display-properties lookup and the connected-device match.
					_playbackWnd[j].DisplayMode = DisplayWindow.CameraDisplay.Mode.PLAYBACK;
					_playbackWnd[j].DisplayID = _recInfo[j].pluginID;

					int colorMatrix = getUsedColorMatrix(_recInfo[j].model);
					// A nonzero return skips all further configuration for this record, but the
					// window stays in `_playbackWnd` and still counts for the layout below.
					int ret = _playbackWnd[j].setImageData(_recInfo[j].imageWidth, _recInfo[j].imageHeight, _recInfo[j].format, colorMatrix);
					if (ret == 0)
					{
						// File-based titles are used after an HD record or whenever external
						// record files are open. File j is paired with record j by index.
						if (_lastRecordMode == LASTRECORDMODE.HD || _externalRecordFiles.Count != 0)
						{
							// no timestamps available or camera plugin not connected or pluginID isn't correct
							if (j < _externalRecordFiles.Count)
							{
								// `FileInfo` can throw on a malformed path; the fallback title
								// then uses "?" as the second argument. When the file does not
								// exist, no title is set at all.
								try
								{
									FileInfo f = new FileInfo(_externalRecordFiles[j]);
									if (f.Exists)
									{
										_playbackWnd[j].setWindowTitle(FILE_ID + " " + j.ToString() + "  " + f.Name, f.FullName);
									}
								}
								catch (Exception)
								{
									_playbackWnd[j].setWindowTitle(FILE_ID + " " + j, "?");
								}
							}
							else
							{
								_playbackWnd[j].setWindowTitle(FILE_ID + " " + j, "?");
							}
						}
						else
						{
							// Otherwise the title is model plus camera name. If a camera control
							// is active, its window is selected and the info panel highlight is
							// requested.
							_playbackWnd[j].setWindowTitle(_recInfo[j].model + " " + _recInfo[j].cameraName, _recInfo[j].model + " " + _recInfo[j].cameraName);
							if (dynCamControl != null)
							{
								highlightCameraWnd = true;
								_dragCanvas.setWindowSelected(dynCamControl.getPluginID());
							}
						}

						DisplayProperties displayProperties;
						// Saved settings come from the external hash whenever it holds any entry,
						// otherwise from the camera hash. Either way the window's `DisplayID` is
						// the key.
						if (_externalDisplayPropertiesHash.Count == 0)
						{
							displayProperties = (DisplayProperties)_cameraDisplayPropertiesHash[_playbackWnd[j].DisplayID];  // load image properties
						}
						else
						{
							displayProperties = (DisplayProperties)_externalDisplayPropertiesHash[_playbackWnd[j].DisplayID];
						}
						// Without saved properties the window keeps its defaults and gets no
						// restored markers.
						if (displayProperties != null)
						{
							_playbackWnd[j].InitBrightness(displayProperties.brightness);									// brightness value
							_playbackWnd[j].initZoom(displayProperties.zoom);												// zoom factor not really correct, because we call later on Fit2Window routine
							_playbackWnd[j].setDisplayPosition(new Point(displayProperties.xPos, displayProperties.yPos));	// display position
							_playbackWnd[j].InitContrast(displayProperties.contrast);                                        // contrast value
							_playbackWnd[j].setCurrentDisplayRotation(displayProperties.rotation);                           // display rotation (0,90,180,270 grad)
							_playbackWnd[j].setCurrentFlipPosition(displayProperties.flipDirection);                         // flip direction
							_playbackWnd[j].UserDefinedInfoText = displayProperties.userDefinedInfoString;					// display info string
							_playbackWnd[j].setGridSettings(displayProperties.gridHDist, displayProperties.gridVDist, displayProperties.gridBrush);		// grid settings

							// The saved line, ellipse and text markers are re-added in stored
							// order on top of the restored view.
							for (int s = 0; s < displayProperties.imageLineMarker.Count; s++)
							{
								_playbackWnd[j].addLineMarker(displayProperties.imageLineMarker[s].p1, displayProperties.imageLineMarker[s].p2, displayProperties.imageLineMarker[s].color);
							}

							for (int s = 0; s < displayProperties.imageEllipseMarker.Count; s++)
							{
								_playbackWnd[j].addEllipseMarker(displayProperties.imageEllipseMarker[s].pos, displayProperties.imageEllipseMarker[s].width, displayProperties.imageEllipseMarker[s].height, displayProperties.imageEllipseMarker[s].color);
							}

							for (int s = 0; s < displayProperties.imageTextMarker.Count; s++)
							{
								_playbackWnd[j].addTextMarker(displayProperties.imageTextMarker[s].pos, displayProperties.imageTextMarker[s].width, displayProperties.imageTextMarker[s].height, displayProperties.imageTextMarker[s].text, displayProperties.imageTextMarker[s].color);
							}
						}

						// Bayer, gamma and info-line settings come from the record itself. They
						// are applied whether or not saved display properties were found.
						_playbackWnd[j].SetWindowVisible(true);
						_playbackWnd[j].SetBayerFactors(_recInfo[j].bayerInfo.bayerRed, _recInfo[j].bayerInfo.bayerGreen, _recInfo[j].bayerInfo.bayerBlue);
						_playbackWnd[j].SetGammaFactors(_recInfo[j].gammaInfo.gammaRed, _recInfo[j].gammaInfo.gammaGreen, _recInfo[j].gammaInfo.gammaBlue);
						_playbackWnd[j].EnableInfoLine(_appSettings.displayInfoLine);

						// The trigger region is copied from a connected device only when no
						// external files are open, so the plugin IDs refer to live cameras.
						if (_externalRecordFiles.Count == 0)
						{
							for (int i = 0; i < _connectedDevices.Count; i++)
							{
								if (_connectedDevices[i].getPluginID() == _playbackWnd[j].DisplayID)
								{
									int maxSize = 0;
									if (_connectedDevices[i].isFrameTriggerActivated(ref maxSize) == true)
									{
										// found a camera plugin which has a frame trigger function implemented
										int frameWidth = 0;
										int frameHeight = 0;
										int xPos = 0;
										int yPos = 0;
										// The device call fills `yPos` before `xPos` in its
										// argument order. `setRoi` takes x first, so the variables
										// are passed in the order each call expects.
										_connectedDevices[i].getFrameTriggerPosition(ref yPos, ref xPos, ref frameWidth, ref frameHeight);
										_playbackWnd[j].setRoi(xPos, yPos, frameWidth, frameHeight, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
										_playbackWnd[j].setRoiMaxSize(maxSize, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
										_playbackWnd[j].setRoiColor(Brushes.Yellow, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
										_playbackWnd[j].SetRoiVisible(true, DisplayWindow.CameraDisplay.USED_ROI.TRIGGER);
									}
								}
							}
						}
					}
				}

				// Scrollbar, jump-to-trigger and auxiliary views are configured only when at least
				// one record exists; they are all driven by the master stream.
				if (_recInfo.Count > 0)
				{
					enableEditMode(true);                           // enable slider
					_appControl.enableScrollBar(true);
					_appControl.enableJumpToTrigger(true);

					// Without a stored edit list for the master stream, the slider starts at the
					// current position. Otherwise it starts at the first edit-list entry.
					if (_recordMasterStream >= _editList.Count || _editList[_recordMasterStream].Count == 0)
					{
						if (_recInfo[_recordMasterStream].numberOfImages > 1)
						{
							_appControl.setScrollBarRange(0, _recInfo[_recordMasterStream].numberOfImages - 1, (long)_currentPlaybackImage);
						}
						else if (_recInfo[_recordMasterStream].numberOfImages == 1) // if only one JPEG is stored then the export functionality shall be also usable
						{
							_appControl.enableScrollBar(false);
							_appControl.enabledSaveButton(true);
						}
						else
						{
							_appControl.enableScrollBar(false);
						}
						// Draws every record window at the starting position so all streams show
						// the same image index.
						updateAllRecordDisplays((long)_currentPlaybackImage);
					}
					else
					{
						if (_recInfo[_recordMasterStream].numberOfImages > 1)
						{
							_appControl.setScrollBarRange(0, _recInfo[_recordMasterStream].numberOfImages - 1, _editList[_recordMasterStream][0]);
						}
						else if (_recInfo[_recordMasterStream].numberOfImages == 1)
						{
							_appControl.enableScrollBar(false);
							_appControl.enabledSaveButton(true);
						}
						else
						{
							_appControl.enableScrollBar(false);
						}
						_playbackIndex = 0;
						// Playback resumes at the first stored edit-list entry, and
						// `_playbackIndex` is reset to match it.
						_currentPlaybackImage = _editList[_recordMasterStream][_playbackIndex];
						updateAllRecordDisplays((long)_currentPlaybackImage);
					}

					// recreate edit list stored for the selected master stream in the XML file
					if (_recordMasterStream < _editList.Count)
					{
						// Edit-list entries are read as start/end pairs. Example: [100, 200, 350,
						// 400] adds the scrollbar regions 100 to 200 and 350 to 400.
						for (int i = 0; i < _editList[_recordMasterStream].Count; i += 2)
						{
							_appControl.addScrollbarRegion(_editList[_recordMasterStream][i], _editList[_recordMasterStream][i + 1]);
						}
					}

					// In sync record mode the multi-sequence, burst and record-marker views and
					// the camera list selection are skipped entirely.
					if (_isSyncRecordModeActive == false) // no multi-sequence and record marker stuff available in sync mode
					{
						if (_recInfo[_recordMasterStream].numberOfSequences > 1)
						{
							setMultiSequenceViewData(_recordMasterStream);
							_appControl.enableMultiSequenceView(true);
						}
						else
						{
							_appControl.enableMultiSequenceView(false);
						}

						// A positive `burstCountModulo` turns the burst view on with that value;
						// otherwise the view is turned off with 0.
						if (_recInfo[_recordMasterStream].burstCountModulo > 0)
						{
							_appControl.enableBurstView(true, _recInfo[_recordMasterStream].burstCountModulo);
						}
						else
						{
							_appControl.enableBurstView(false, 0);
						}

						// Each record marker is drawn on the scrollbar with its type. These are
						// the same markers the marker-jump handler searches.
						if (_recInfo[_recordMasterStream].recordMarkers.Count != 0)
						{
							foreach (PluginInterface.RecordMarker marker in _recInfo[_recordMasterStream].recordMarkers)
							{
								_appControl.addScrollbarMarker(marker._position, marker._type);
							}
							_appControl.enableRecordMarkerView(true);
						}
						else
						{
							_appControl.enableRecordMarkerView(false);
						}

						// display camera name in camera list
						if (isCameraWithInternalStorageDisplayed() == true)
						{
							_camControl.setCameraListViewItemSelected(_recInfo[_recordMasterStream].pluginID);
						}
					}
					// The position text shows the final starting image, whichever edit-list case
					// set it.
					_appControl.setPosEditText(_currentPlaybackImage.ToString());
				}
#endregion
			}
			else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
			{
#region external_image_mode
				//
				// External image pictures opening procedure
				//

				// disable multi sequence view, because we alway display one ImageBLITZ file only
				_appControl.enableMultiSequenceView(false);

				// Edit mode, the scrollbar and keyboard focus are set again on every pass of this
				// loop. With an empty image list none of them are set.
				for (int j = 0; j < _externalImageInfoList.Count; j++)
				{
					enableEditMode(true);							// enable slider
					_appControl.enableScrollBar(true);
					FocusManager.SetFocusedElement(this, _appControl.getScrollBar());

					// load image into display
					_playbackWnd.Add(_availableDisplayWnd[j]);
					_playbackWnd[j].DisplayMode = DisplayWindow.CameraDisplay.Mode.PLAYBACK;
					// The window is keyed by the image info ID. The imageBLITZ click handler and
					// the property lookup match on this same ID.
					_playbackWnd[j].DisplayID = _externalImageInfoList[j]._id;

					int colorMatrix = getUsedColorMatrix(_externalImageInfoList[j]._camera);
					_playbackWnd[j].setImageData(_externalImageInfoList[j]._width, _externalImageInfoList[j]._height, _externalImageInfoList[j]._format, colorMatrix);
					_playbackWnd[j].EnableInfoLine(_appSettings.displayInfoLine);

					// restore display data
					DisplayProperties displayProperties = (DisplayProperties)_externalDisplayPropertiesHash[_playbackWnd[j].DisplayID];
					// With saved properties, Bayer and gamma factors are both applied. Without
					// them only the Bayer factors are set.
					if (displayProperties != null)
					{
						_playbackWnd[j].InitBrightness(displayProperties.brightness);									// brightness value
						_playbackWnd[j].initZoom(displayProperties.zoom);												// zoom factor not really correct, because we call later on Fit2Window routine
						_playbackWnd[j].setDisplayPosition(new Point(displayProperties.xPos, displayProperties.yPos));	// display position
						_playbackWnd[j].InitContrast(displayProperties.contrast);                                        // contrast value
						_playbackWnd[j].setCurrentDisplayRotation(displayProperties.rotation);                           // display rotation (0,90,180,270 grad)
						_playbackWnd[j].setCurrentFlipPosition(displayProperties.flipDirection);                         // flip direction
						_playbackWnd[j].setGridSettings(displayProperties.gridHDist, displayProperties.gridVDist, displayProperties.gridBrush);		// grid settings
						_playbackWnd[j].SetBayerFactors(_externalImageInfoList[j]._bayerInfo.bayerRed, _externalImageInfoList[j]._bayerInfo.bayerGreen, _externalImageInfoList[j]._bayerInfo.bayerBlue);
						_playbackWnd[j].SetGammaFactors(_externalImageInfoList[j]._gammaInfo.gammaRed, _externalImageInfoList[j]._gammaInfo.gammaGreen, _externalImageInfoList[j]._gammaInfo.gammaBlue);
						_playbackWnd[j].UserDefinedInfoText = displayProperties.userDefinedInfoString;					// display info string

						for (int s = 0; s < displayProperties.imageLineMarker.Count; s++)
						{
							_playbackWnd[j].addLineMarker(displayProperties.imageLineMarker[s].p1, displayProperties.imageLineMarker[s].p2, displayProperties.imageLineMarker[s].color);
						}

						for (int s = 0; s < displayProperties.imageEllipseMarker.Count; s++)
						{
							_playbackWnd[j].addEllipseMarker(displayProperties.imageEllipseMarker[s].pos, displayProperties.imageEllipseMarker[s].width, displayProperties.imageEllipseMarker[s].height, displayProperties.imageEllipseMarker[s].color);
						}

						for (int s = 0; s < displayProperties.imageTextMarker.Count; s++)
						{
							_playbackWnd[j].addTextMarker(displayProperties.imageTextMarker[s].pos, displayProperties.imageTextMarker[s].width, displayProperties.imageTextMarker[s].height, displayProperties.imageTextMarker[s].text, displayProperties.imageTextMarker[s].color);
						}
					}
					else
					{
						// received no saved display properties
						_playbackWnd[j].SetBayerFactors(_externalImageInfoList[j]._bayerInfo.bayerRed, _externalImageInfoList[j]._bayerInfo.bayerGreen, _externalImageInfoList[j]._bayerInfo.bayerBlue);
					}
					_playbackWnd[j].SetWindowVisible(true);
				}

				// The scrollbar range and first image come from image info 0 only, even when
				// several external images are open.
				if (_playbackWnd.Count > 0)
				{
					// Edit lists for external images are read from slot 0 rather than from
					// `_recordMasterStream`.
					if (_editList.Count == 0 || _editList[0].Count == 0)
					{
						if (_externalImageInfoList[0].getNumberOfImages() > 1)
						{
							_appControl.setScrollBarRange(0, _externalImageInfoList[0].getNumberOfImages() - 1, 0);
						}
						else if (_externalImageInfoList[0].getNumberOfImages() == 1) // if only one JPEG is stored then the export functionality shall be also usable
						{
							_appControl.enableScrollBar(false);
							_appControl.enabledSaveButton(true);
						}
						else
						{
							_appControl.enableScrollBar(false);
						}
						displayExternalImageFromFile((long)_currentPlaybackImage, -1);
					}
					else
					{
						// Unlike the case without an edit list, a single image here only disables
						// the scrollbar and does not enable the save button.
						if (_externalImageInfoList[0].getNumberOfImages() > 1)
						{
							_appControl.setScrollBarRange(0, _externalImageInfoList[0].getNumberOfImages() - 1, _editList[0][0]);
						}
						else
						{
							_appControl.enableScrollBar(false);
						}

						// recreate edit list stored for the selected master stream in the XML file
						for (int i = 0; i < _editList[0].Count; i += 2)
						{
							_appControl.addScrollbarRegion(_editList[0][i], _editList[0][i + 1]);
						}
						_playbackIndex = 0;
						_currentPlaybackImage = _editList[0][_playbackIndex];
						displayExternalImageFromFile((long)_currentPlaybackImage, -1);
					}
				}
#endregion
			}
			else if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
			{
#region sd_mode

				//
				// external images from SD card opening
				//
				if (_sdImporter.numberOfImages != 0)
				{
					// SD card data always uses one window, and only when the importer reports at
					// least one image.
					_appControl.enableJumpToTrigger(true);
					enableEditMode(true);							// enable slider
					_appControl.enableScrollBar(true);
					FocusManager.SetFocusedElement(this, _appControl.getScrollBar());

					// load image into display
					_playbackWnd.Add(_availableDisplayWnd[0]);
					_playbackWnd[0].DisplayMode = DisplayWindow.CameraDisplay.Mode.PLAYBACK;
					// `DisplayID` 0 is the key used to look up saved SD display properties in the
					// external hash.
					_playbackWnd[0].DisplayID = 0;

					int colorMatrix = getUsedColorMatrix(_sdImporter.cameraModel);
					_playbackWnd[0].setImageData(_sdImporter.imageWidth, _sdImporter.imageHeight, _sdImporter.format, colorMatrix);
					_playbackWnd[0].EnableInfoLine(_appSettings.displayInfoLine);

					_playbackWnd[0].setWindowTitle(SD_CARD, SD_CARD);

					// restore display data
					DisplayProperties displayProperties = (DisplayProperties)_externalDisplayPropertiesHash[_playbackWnd[0].DisplayID];
					if (displayProperties != null)
					{
						_playbackWnd[0].InitBrightness(displayProperties.brightness);									// brightness value
						_playbackWnd[0].initZoom(displayProperties.zoom);												// zoom factor not really correct, because we call later on Fit2Window routine
						_playbackWnd[0].setDisplayPosition(new Point(displayProperties.xPos, displayProperties.yPos));	// display position
						_playbackWnd[0].InitContrast(displayProperties.contrast);                                        // contrast value
						_playbackWnd[0].setCurrentDisplayRotation(displayProperties.rotation);                           // display rotation (0,90,180,270 grad)
						_playbackWnd[0].setCurrentFlipPosition(displayProperties.flipDirection);                         // flip direction
						_playbackWnd[0].setGridSettings(displayProperties.gridHDist, displayProperties.gridVDist, displayProperties.gridBrush);		// grid settings
						_playbackWnd[0].UserDefinedInfoText = displayProperties.userDefinedInfoString;					// display info string

						for (int s = 0; s < displayProperties.imageLineMarker.Count; s++)
						{
							_playbackWnd[0].addLineMarker(displayProperties.imageLineMarker[s].p1, displayProperties.imageLineMarker[s].p2, displayProperties.imageLineMarker[s].color);
						}

						for (int s = 0; s < displayProperties.imageEllipseMarker.Count; s++)
						{
							_playbackWnd[0].addEllipseMarker(displayProperties.imageEllipseMarker[s].pos, displayProperties.imageEllipseMarker[s].width, displayProperties.imageEllipseMarker[s].height, displayProperties.imageEllipseMarker[s].color);
						}

						for (int s = 0; s < displayProperties.imageTextMarker.Count; s++)
						{
							_playbackWnd[0].addTextMarker(displayProperties.imageTextMarker[s].pos, displayProperties.imageTextMarker[s].width, displayProperties.imageTextMarker[s].height, displayProperties.imageTextMarker[s].text, displayProperties.imageTextMarker[s].color);
						}
					}
					_playbackWnd[0].SetWindowVisible(true);

					// The sequence view is filled from slot 0 when the card holds more than one
					// sequence.
					if (_sdImporter.numberOfSequences > 1)
					{
						setMultiSequenceViewData(0);
						_appControl.enableMultiSequenceView(true);
					}
					else
					{
						_appControl.enableMultiSequenceView(false);
					}

					// As in the other modes, an empty edit list starts at the current position,
					// and a stored one starts at its first entry.
					if (_editList.Count == 0 || _editList[0].Count == 0)
					{
						if (_sdImporter.numberOfImages > 1)
						{
							_appControl.setScrollBarRange(0, _sdImporter.numberOfImages - 1, 0);
						}
						else if (_sdImporter.numberOfImages == 1) // if only one JPEG is stored then the export functionality shall be also usable
						{
							_appControl.enableScrollBar(false);
							_appControl.enabledSaveButton(true);
						}
						else
						{
							_appControl.enableScrollBar(false);
						}
						displayExternalImageFromSD((long)_currentPlaybackImage);
					}
					else
					{
						if (_sdImporter.numberOfImages > 1)
						{
							_appControl.setScrollBarRange(0, _sdImporter.numberOfImages - 1, _editList[0][0]);
						}
						else
						{
							_appControl.enableScrollBar(false);
						}

						// recreate edit list stored for the selected master stream in the XML file
						for (int i = 0; i < _editList[0].Count; i += 2)
						{
							_appControl.addScrollbarRegion(_editList[0][i], _editList[0][i + 1]);
						}
						_playbackIndex = 0;
						_currentPlaybackImage = _editList[0][_playbackIndex];
						displayExternalImageFromSD((long)_currentPlaybackImage);
					}
				}
#endregion
			}
			else if (_openedFileMode == PluginInterface.OpenFilesMode.NONE)
			{
				// NONE returns before the mode switch and layout. Any mode not handled above falls
				// through to the common setup with no windows added.
				return;
			}

			// DISPLAY mode is entered only after at least one window was added; the jump handlers
			// check this before redrawing.
			if (_playbackWnd.Count >= 1)
			{
				_progMode = ProgramModes.DISPLAY;
			}

			// only display wnd selected if no external camera and device is available for the record
			if (_playbackWnd.Count > 0 && _isSyncRecordModeActive == false)
			{
				// Outside sync mode, the first playback window is selected; otherwise, or with no
				// windows, all windows are selected.
				_dragCanvas.setWindowSelected(_playbackWnd[0].DisplayID);
			}
			else
			{
				_dragCanvas.selectAllWindows();
			}

			// The info panel is rebuilt from the new windows before any highlight is applied; -1
			// is passed when no camera control exists.
			if (_appSettings.infoPanelActive == true)
			{
				createCameraInfoPanel();

				if (highlightCameraWnd == true)
				{
					// highlight active camera
					if (dynCamControl != null)
						highlightInfoPanel(dynCamControl.getPluginID());
					else
						highlightInfoPanel(-1);
				}
			}

			// One window is shown maximized, and any other count is tiled.
			if (_playbackWnd.Count == 1)
			{
				_dragCanvas.setCurrentViewMode(DragCanvas.ViewMode.MAXIMIZED, false); // selected one image
			}
			else
			{
				_dragCanvas.setCurrentViewMode(DragCanvas.ViewMode.TILED, false); // automatically tiled view
			}

			// now init window sizes and the proper number of cameras
			_dragCanvas.updateView(mainCanvas.ActualWidth, mainCanvas.ActualHeight, false);

			// ensure Bayer adaption
			for (int i = 0; i < _playbackWnd.Count; i++)
			{
				// Only windows still at position (0,0) are fitted, so a restored display position
				// is kept.
				Point windowPos = _playbackWnd[i].getDisplayPosition();
				if (windowPos.X == 0 && windowPos.Y == 0)
				{
					// first fitting necessary because of filter algorithm
					_playbackWnd[i].FitToWindow(true, false);
				}
			}
			// The user interface is refreshed last, after mode, selection and layout are final.
			UpdateUserInterface();
		}		
		#endregion
	}
}
