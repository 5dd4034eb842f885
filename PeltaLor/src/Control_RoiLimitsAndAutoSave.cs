/*
 * Clamps and snaps a requested region of interest to the size and step limits of each supported
 * camera model, and drives the auto-save panel: export format choice, trigger position slider and
 * frame selection range. checkRoiValues picks a per-model rule set from _cameraType, and that rule
 * set corrects its four ref arguments in place, either centring the region or keeping the
 * requested offset. The auto-save code shares fields such as _currentTriggerPosition,
 * _currentTrailerCounter, _maxTrailerCounter and the selection bounds. Most handlers and
 * enableAutoSave end in setSelectionRange, which derives the export frame offsets, image count and
 * size. The _setValues flag is raised while code writes to controls, so the change handlers this
 * fires skip their own processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SliderRangeControl;
using System.Windows.Threading;
using ObnoBex;
using IniHelper;
using Microsoft.Win32;
using XMLHelper;
using System.Xml.Serialization;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using PluginInterface;
using static PluginInterface.ImageFormats;

namespace PeltaLor {
	public partial class Control : UserControl, ICameraPlugin {

		/// <summary>
		/// CUBE6 and CUBE6L share one rule set; any other camera type leaves all four values
		/// exactly as passed in.
		/// </summary>
		private void checkRoiValues(ref int xStart, ref int yStart, ref int xWidth, ref int yHeight) {
			if (_cameraType == SUPPORTEDCAMERAS.CUBE6 || _cameraType == SUPPORTEDCAMERAS.CUBE6L) {
				this.checkRoiValuesCube6(ref xStart, ref yStart, ref xWidth, ref yHeight);
			} else if (_cameraType == SUPPORTEDCAMERAS.CUBE7) {
				this.checkRoiValuesCube7(ref xStart, ref yStart, ref xWidth, ref yHeight);
			} else if (_cameraType == SUPPORTEDCAMERAS.CUBE8) {
				this.checkRoiValuesCube8(ref xStart, ref yStart, ref xWidth, ref yHeight);
			}
		}

		/// <summary>
		/// Limits depend on two switches. Decimation mode uses width steps of 64, offset steps of
		/// 192 and height steps of 4; normal mode uses 16, 96 and 2. The centre option ignores the
		/// passed offsets and recomputes them from the maximum width and height in
		/// _roiCtrlWndSettings. Each snap uses Convert.ToInt32 on a double, which rounds to the
		/// nearest integer with ties to even, so a value can move up as well as down.
		/// </summary>
		private void checkRoiValuesCube6(ref int xStart, ref int yStart, ref int xWidth, ref int yHeight) {
			if (_decimationModeActive) {
				if (this.isCenterRoiChecked()) {
					// Test X coordinates.
					if (xWidth < 256) {
						xWidth = 256;
					}
					if (xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xWidth = _roiCtrlWndSettings.roiControlMaxWidth;
					}
					// Snaps the width to the nearest multiple of 64. For example, 300 / 64 =
					// 4.6875 rounds to 5, giving 320, while 288 / 64 = 4.5 rounds to the even 4,
					// giving 256. The result is clamped again because rounding can leave the
					// allowed range.
					if (xWidth % 64 != 0) {
						double multiple = (double)xWidth / 64.0;
						multiple = Convert.ToInt32(multiple);
						xWidth = Convert.ToInt32(multiple * 64);
						if (xWidth < 256) { // min width
							xWidth = 256;
						}
						if (xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
							xWidth = _roiCtrlWndSettings.roiControlMaxWidth;
						}
					}

					// Centres the region at half the maximum width minus half the region width.
					// With a maximum of 2048 and a width of 320 the start is 1024 - 160 = 864.
					xStart = _roiCtrlWndSettings.roiControlMaxWidth / 2 - xWidth / 2;
					if (xStart < 0) {
						xStart = 0;
					}
					// The centred start is snapped to the nearest multiple of 192 and capped at 64
					// below the centre. For example, 864 / 192 = 4.5 rounds to the even 4, giving
					// 768.
					if (xStart % 192 != 0) {
						double multiple = (double)xStart / 192.0;
						multiple = Convert.ToInt32(multiple);
						xStart = Convert.ToInt32((multiple * 192.0));
						if (xStart > _roiCtrlWndSettings.roiControlMaxWidth / 2 - 64) {// center - first offset
							xStart = _roiCtrlWndSettings.roiControlMaxWidth / 2 - 64;
						}
					}


					// Test Y coordinates.
					if (yHeight < 4) {
						yHeight = 4;
					}
					if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
						yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
					}
					// Height follows the width pattern with a minimum and step of 4. For example,
					// 10 / 4 = 2.5 rounds to the even 2, giving 8.
					if (yHeight % 4 != 0) {
						double multiple = (double)yHeight / 4.0;
						multiple = Convert.ToInt32(multiple);
						yHeight = Convert.ToInt32(multiple * 4);
						if (yHeight < 4) { // min height
							yHeight = 4;
						}
						if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
							yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
						}
					}

					// The vertical centre is computed the same way, and the snapped start is kept
					// between 0 and half the maximum height.
					yStart = _roiCtrlWndSettings.roiControlMaxHeight / 2 - yHeight / 2;
					if (yStart < 0) {
						yStart = 0;
					}
					if (yStart % 4 != 0) {
						double multiple = (double)yStart / 4.0;
						multiple = Convert.ToInt32(multiple);
						yStart = Convert.ToInt32(multiple) * 4;
						if (yStart < 0) {
							yStart = 0;
						}
						if (yStart > _roiCtrlWndSettings.roiControlMaxHeight / 2) {
							yStart = _roiCtrlWndSettings.roiControlMaxHeight / 2;
						}
					}
				} else {
					// Test X coordinates.
					if (xStart < 0) {
						xStart = 0;
					}
					// Capping the start at the maximum width minus 256 leaves room for the minimum
					// 256-pixel width.
					if (xStart > (_roiCtrlWndSettings.roiControlMaxWidth - 256)) {
						xStart = _roiCtrlWndSettings.roiControlMaxWidth - 256;
					}
					if (xWidth < 256) {
						xWidth = 256;
					}
					if (xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xWidth = _roiCtrlWndSettings.roiControlMaxWidth;
					}
					// Test Y coordinates.
					if (yStart < 0) {
						yStart = 0;
					}
					// The same idea vertically: the start keeps room for the minimum height of 4
					// lines.
					if (yStart > _roiCtrlWndSettings.roiControlMaxHeight - 4) {
						yStart = _roiCtrlWndSettings.roiControlMaxHeight - 4; // min height
					}
					if (yHeight < 4) {
						yHeight = 4;
					}
					if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
						yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
					}

					// When the requested region overruns the right edge, the start is moved left
					// and the requested width is kept.
					if (xStart + xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xStart = _roiCtrlWndSettings.roiControlMaxWidth - xWidth; // offset
					}
					if (xStart % 192 != 0) {
						double multiple = (double)xStart / 192.0;
						multiple = Convert.ToInt32(multiple);
						xStart = Convert.ToInt32((multiple * 192.0));
						// xStart does not need to be checked here, because it´s value will be lower or same of your previous.
					}
					// Increment of width is 64
					if (xWidth % 64 != 0) {
						double multiple = (double)xWidth / 64.0;
						multiple = Convert.ToInt32(multiple);
						xWidth = Convert.ToInt32(multiple * 64.0);
					}

					// Check if width(frame) is inside FPGA size restriction.
					if (xStart + xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xStart = _roiCtrlWndSettings.roiControlMaxWidth - xWidth;
						if (xStart % 192 != 0) {
							int tmpX = xStart / 192;
							xStart = tmpX * 192;
						}
					}

					// Height and vertical start get the same treatment as X, with steps of 4 and a
					// final floor to a multiple of 4 when the region overruns the bottom.
					if (yHeight % 4 != 0) {
						double multiple = (double)yHeight / 4.0;
						multiple = Convert.ToInt32(multiple);
						yHeight = Convert.ToInt32(multiple * 4);
						if (yHeight < 4) { // min height
							yHeight = 4;
						}
						if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
							yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
						}
					}
					if (yStart % 4 != 0) {
						double multiple = (double)yStart / 4.0;
						multiple = Convert.ToInt32(multiple);
						yStart = Convert.ToInt32((multiple * 4.0));
						// yStart does not need to be checked here, because it´s value will be lower or same of your previous.
					}
					// Check if height(frame) is inside FPGA size restriction.
					if (yStart + yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
						yStart = _roiCtrlWndSettings.roiControlMaxHeight - yHeight;
						if (yStart % 4 != 0) {
							int tmpY = yStart / 4;
							yStart = tmpY * 4;
						}
					}
				}
			} else {
				// Without decimation the limits are finer: width at least 128 in steps of 16,
				// offsets in steps of 96, and height at least 2 in steps of 2.
				if (this.isCenterRoiChecked()) {
					// Test X coordinates.
					if (xWidth < 128) {
						xWidth = 128;
					}
					if (xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xWidth = _roiCtrlWndSettings.roiControlMaxWidth;
					}
					// For example, 200 / 16 = 12.5 rounds to the even 12, giving 192; 210 / 16 =
					// 13.125 gives 208.
					if (xWidth % 16 != 0) {
						double multiple = (double)xWidth / 16.0;
						multiple = Convert.ToInt32(multiple);
						xWidth = Convert.ToInt32(multiple * 16);
						if (xWidth < 128) { // min width
							xWidth = 128;
						}
						if (xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
							xWidth = _roiCtrlWndSettings.roiControlMaxWidth;
						}
					}


					// Centring as in the decimation branch, with the start then snapped to 96 and
					// capped at 64 below the centre.
					xStart = _roiCtrlWndSettings.roiControlMaxWidth / 2 - xWidth / 2;
					if (xStart < 0) {
						xStart = 0;
					}
					if (xStart % 96 != 0) {
						double multiple = (double)xStart / 96.0;
						multiple = Convert.ToInt32(multiple);
						xStart = Convert.ToInt32((multiple * 96.0));
						if (xStart > _roiCtrlWndSettings.roiControlMaxWidth / 2 - 64) {// center - first offset
							xStart = _roiCtrlWndSettings.roiControlMaxWidth / 2 - 64;
						}
					}

					// Test Y coordinates.
					if (yHeight < 2) {
						yHeight = 2;
					}
					if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
						yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
					}
					if (yHeight % 2 != 0) {
						double multiple = (double)yHeight / 2.0;
						multiple = Convert.ToInt32(multiple);
						yHeight = Convert.ToInt32(multiple * 2);
						if (yHeight < 2) { // min height
							yHeight = 2;
						}
						if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
							yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
						}
					}

					// The vertical centre is snapped to an even line and kept between 0 and half
					// the maximum height.
					yStart = _roiCtrlWndSettings.roiControlMaxHeight / 2 - yHeight / 2;
					if (yStart < 0) {
						yStart = 0;
					}
					if (yStart % 2 != 0) {
						double multiple = (double)yStart / 2.0;
						multiple = Convert.ToInt32(multiple);
						yStart = Convert.ToInt32(multiple) * 2;
						if (yStart < 0) {
							yStart = 0;
						}
						if (yStart > _roiCtrlWndSettings.roiControlMaxHeight / 2) {
							yStart = _roiCtrlWndSettings.roiControlMaxHeight / 2;
						}
					}
				} else {
					// Test X coordinates.
					if (xStart < 0) {
						xStart = 0;
					}
					if (xStart > (_roiCtrlWndSettings.roiControlMaxWidth - 228)) {
						xStart = _roiCtrlWndSettings.roiControlMaxWidth - 228;
					}
					if (xWidth < 128) {
						xWidth = 128;
					}
					if (xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xWidth = _roiCtrlWndSettings.roiControlMaxWidth;
					}
					// Test Y coordinates.
					if (yStart < 0) {
						yStart = 0;
					}
					if (yStart > _roiCtrlWndSettings.roiControlMaxHeight - 2) {
						yStart = _roiCtrlWndSettings.roiControlMaxHeight - 2; // min height
					}
					if (yHeight < 2) {
						yHeight = 2;
					}
					if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
						yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
					}

					// The same order as the decimation branch: move the start left on overrun,
					// snap the start and width, then re-check and floor the start to a multiple of
					// 96.
					if (xStart + xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xStart = _roiCtrlWndSettings.roiControlMaxWidth - xWidth; // offset
					}
					if (xStart % 96 != 0) {
						double multiple = (double)xStart / 96.0;
						multiple = Convert.ToInt32(multiple);
						xStart = Convert.ToInt32((multiple * 96.0));
						// xStart does not need to be checked here, because it´s value will be lower or same of your previous.
					}
					// Increment of width is 16
					if (xWidth % 16 != 0) {
						double multiple = (double)xWidth / 16.0;
						multiple = Convert.ToInt32(multiple);
						xWidth = Convert.ToInt32(multiple * 16.0);
					}

					// Check if width(frame) is inside FPGA size restriction.
					if (xStart + xWidth > _roiCtrlWndSettings.roiControlMaxWidth) {
						xStart = _roiCtrlWndSettings.roiControlMaxWidth - xWidth;
						if (xStart % 96 != 0) {
							int tmpX = xStart / 96;
							xStart = tmpX * 96;
						}
					}

					if (yHeight % 2 != 0) {
						double multiple = (double)yHeight / 2.0;
						multiple = Convert.ToInt32(multiple);
						yHeight = Convert.ToInt32(multiple * 2);
						if (yHeight < 2) { // min height
							yHeight = 2;
						}
						if (yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
							yHeight = _roiCtrlWndSettings.roiControlMaxHeight;
						}
					}
					// The vertical start is snapped to an even line, then re-checked against the
					// bottom edge and floored to even if it still overruns.
					if (yStart % 2 != 0) {
						double multiple = (double)yStart / 2.0;
						multiple = Convert.ToInt32(multiple);
						yStart = Convert.ToInt32((multiple * 2.0));
						// yStart does not need to be checked here, because it´s value will be lower or same of your previous.
					}
					// Check if height(frame) is inside FPGA size restriction.
					if (yStart + yHeight > _roiCtrlWndSettings.roiControlMaxHeight) {
						yStart = _roiCtrlWndSettings.roiControlMaxHeight - yHeight;
						if (yStart % 2 != 0) {
							int tmpY = yStart / 2;
							yStart = tmpY * 2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike CUBE6, this uses fixed constants rather than the window settings. The literals
		/// 1696 and 1710 in the centring formulas equal cMaxWidth and cMaxHeight.
		/// </summary>
		private void checkRoiValuesCube7(ref int xStart, ref int yStart, ref int xWidth, ref int yHeight) {

			const int cMinOffsetX = 0, cMaxOffsetX = 1536;
			const int cOffsetXInc = 64;
			const int cMinWidth = 128, cMaxWidth = 1696;
			const int cWidthInc = 16;
			const int cMinOffsetY = 0, cMaxOffsetY = 1708;
			const int cOffsetYInc = 2;
			const int cMinHeight = 2, cMaxHeight = 1710;
			const int cHeightInc = 2;


			if (this.isCenterRoiChecked()) {
				// Test X coordinates.
				// width > min.width
				if (xWidth < cMinWidth) {
					xWidth = cMinWidth;
				}

				// width <=> max.width
				if (xWidth > cMaxWidth) {
					xWidth = cMaxWidth;
				}
				// Is (width % incWidth) zero? => no rest
				if (xWidth % cWidthInc != 0) {
					double multiple = (double)xWidth / cWidthInc;
					multiple = Convert.ToInt32(multiple);
					xWidth = Convert.ToInt32(multiple * cWidthInc);
					if (xWidth < cMinWidth) {
						xWidth = cMinWidth;
					}
					if (xWidth > cMaxWidth) {
						xWidth = cMaxWidth;
					}
				}
				// With a width of 496 this gives 848 - 248 = 600. That is snapped below to 600 /
				// 64 = 9.375, rounding to 9, giving 576, which is under the cap of 848 - 64 = 784.
				xStart = (1696 / 2) - xWidth / 2; // width / 2 = (max width / 2) - (current width / 2)
				// offset >= 0
				if (xStart < cMinOffsetX) {
					xStart = cMinOffsetX;
				}
				if (xStart % cOffsetXInc != 0) {
					double multiple = (double)xStart / cOffsetXInc;
					multiple = Convert.ToInt32(multiple);
					xStart = Convert.ToInt32((multiple * cOffsetXInc));
					if (xStart > 1696 / 2 - 64) {// center - first offset
						xStart = 1696 / 2 - 64;
					}
				}

				// Test Y coordinates.
				// height >= min.height
				if (yHeight < cMinHeight) {
					yHeight = cMinHeight;
				}

				// height <=> max.height
				if (yHeight > cMaxHeight) {
					yHeight = cMaxHeight;
				}
				// Is (height % incHeight) zero? => no rest
				if (yHeight % cHeightInc != 0) {
					double multiple = (double)yHeight / cHeightInc;
					multiple = Convert.ToInt32(multiple);
					yHeight = Convert.ToInt32(multiple * cHeightInc);
					// height >= min.height
					if (yHeight < cMinHeight) {
						yHeight = cMinHeight;
					}

					// height <=> max.height
					if (yHeight > cMaxHeight) {
						yHeight = cMaxHeight;
					}
				}

				// With a height of 1000 this gives 855 - 500 = 355. Then 355 / 2 = 177.5 rounds to
				// the even 178, giving a start of 356.
				yStart = (1710 / 2) - yHeight / 2; // height / 2 = (max height / 2) - (current height / 2)
				// offset >= 0
				if (yStart < cMinOffsetY) {
					yStart = cMinOffsetY;
				}
				if (yStart % cOffsetYInc != 0) {
					double multiple = (double)yStart / cOffsetYInc;
					multiple = Convert.ToInt32(multiple);
					yStart = Convert.ToInt32((multiple * cOffsetYInc));
					// yStart > min.yStart
					if (yStart < cMinOffsetY) {
						yStart = cMinOffsetY;
					}
					// yStart <=> center
					if (yStart > cMaxHeight / 2) {
						yStart = cMaxHeight / 2;
					}
				}
			} else {
				// Test X coordinates.
				// offset => min.offset
				if (xStart < cMinOffsetX) {
					// In the non-centred branch each value is first clamped on its own; the
					// combined offset-plus-size limits follow.
					xStart = cMinOffsetX;
				}
				// offset <=> max.offset
				if (xStart > cMaxOffsetX) {
					xStart = cMaxOffsetX;
				}
				// width > min.width
				if (xWidth < cMinWidth) {
					xWidth = cMinWidth;
				}
				// width <=> max.width
				if (xWidth > cMaxWidth) {
					xWidth = cMaxWidth;
				}

				// Test Y coordinates.
				// offset => min.offset.
				if (yStart < cMinOffsetY) {
					yStart = cMinOffsetY;
				}
				// offset <=> max.offset.
				if (yStart > cMaxOffsetY) {
					yStart = cMaxOffsetY; // min height
				}
				// height >= min.height
				if (yHeight < cMinHeight) {
					yHeight = cMinHeight;
				}
				// height <=> max.height
				if (yHeight > cMaxHeight) {
					yHeight = cMaxHeight;
				}

				// offsetX + width <= 1696
				if (xStart + xWidth > cMaxWidth) {
					xStart = cMaxWidth - xWidth; // offset
				}
				// Is offsetX a multiple of incOffsetX?
				if (xStart % cOffsetXInc != 0) {
					double multiple = (double)xStart / cOffsetXInc;
					multiple = Convert.ToInt32(multiple);
					xStart = Convert.ToInt32((multiple * cOffsetXInc));
                    // xStart does not need to be checked here, because it´s value will be lower or same of your previous.
				}
				// Is width a multiple of incWidth?
				if (xWidth % cWidthInc != 0) {
					double multiple = (double)xWidth / cWidthInc;
					multiple = Convert.ToInt32(multiple);
					xWidth = Convert.ToInt32(multiple * cWidthInc);
				}

				// Check if width(frame) is inside FPGA size restriction.
				if (xStart + xWidth > cMaxWidth) {
					xStart = cMaxWidth - xWidth;
					if (xStart % cOffsetXInc != 0) {
						int tmpX = xStart / cOffsetXInc;
						xStart = tmpX * cOffsetXInc;
					}
				}
				// The vertical overrun is corrected before the height and start are snapped, and
				// again afterwards because snapping can push the sum back above 1710.
				if (yStart + yHeight > cMaxHeight) {
					yStart = cMaxHeight - yHeight;
				}

				if (yHeight % cHeightInc != 0) {
					double multiple = (double)yHeight / cHeightInc;
					multiple = Convert.ToInt32(multiple);
					yHeight = Convert.ToInt32(multiple * cHeightInc);
					if (yHeight < cMinHeight) { // min height
						yHeight = cMinHeight;
					}
					if (yHeight > cMaxHeight) {
						yHeight = cMaxHeight;
					}
				}
				if (yStart % cOffsetYInc != 0) {
					double multiple = (double)yStart / cOffsetYInc;
					multiple = Convert.ToInt32(multiple);
					yStart = Convert.ToInt32((multiple * cOffsetYInc));
				}
				// Check if height(frame) is inside FPGA size restriction.
				if (yStart + yHeight > cMaxHeight) {
					yStart = cMaxHeight - yHeight;
					if (yStart % cOffsetYInc != 0) {
						int tmpY = yStart / cOffsetYInc;
						yStart = tmpY * cOffsetYInc;
					}
				}
			}
		}

		/// <summary>
		/// Same structure as the CUBE7 rules with its own constants. Here the X offset step (16) is
		/// finer than the width step (32). In the centred branch the minimum height is the value of
		/// _lowLightAndRoiControlFramerate rather than a constant.
		/// </summary>
		private void checkRoiValuesCube8(ref int xStart, ref int yStart, ref int xWidth, ref int yHeight) {

			const int cMinOffsetX = 0, cMaxOffsetX = 2288;
			const int cOffsetXInc = 16;
			const int cMinWidth = 128, cMaxWidth = 2336;
			const int cWidthInc = 32;
			const int cMinOffsetY = 0, cMaxOffsetY = 1726;
			const int cOffsetYInc = 2;
			const int cMinHeight = 2, cMaxHeight = 1728;
			const int cHeightInc = 2;

			if (this.isCenterRoiChecked()) {
				// Test X coordinates.
				// width > min.width
				if (xWidth < cMinWidth) {
					xWidth = cMinWidth;
				}

				// width <=> max.width
				if (xWidth > cMaxWidth) {
					xWidth = cMaxWidth;
				}
				// Is (width % incWidth) zero? => no rest
				if (xWidth % cWidthInc != 0) {
					double multiple = (double)xWidth / cWidthInc;
					multiple = Convert.ToInt32(multiple);
					xWidth = Convert.ToInt32(multiple * cWidthInc);
					if (xWidth < cMinWidth) {
						xWidth = cMinWidth;
					}
					if (xWidth > cMaxWidth) {
						xWidth = cMaxWidth;
					}
				}
				// With a width of 992 this gives 1168 - 496 = 672, already a multiple of 16, so
				// the snap below is skipped.
				xStart = (2336 / 2) - xWidth / 2; // width / 2 = (max width / 2) - (current width / 2)
				// offset >= 0
				if (xStart < cMinOffsetX) {
					xStart = cMinOffsetX;
				}
				if (xStart % cOffsetXInc != 0) {
					double multiple = (double)xStart / cOffsetXInc;
					multiple = Convert.ToInt32(multiple);
					xStart = Convert.ToInt32((multiple * cOffsetXInc));
					// The snapped start is capped at one step below the centre, 1168 - 16 = 1152.
					if (xStart > 2336 / 2 - 16) {// center - first offset
						xStart = 2336 / 2 - 16;
					}
				}

				// Test Y coordinates.
				// height >= framerate dependent min.height
				if (yHeight < _lowLightAndRoiControlFramerate) {
					yHeight = _lowLightAndRoiControlFramerate;
				}

				// height <=> max.height
				if (yHeight > cMaxHeight) {
					yHeight = cMaxHeight;
				}
				// Is (height % incHeight) zero? => no rest
				if (yHeight % cHeightInc != 0) {
					double multiple = (double)yHeight / cHeightInc;
					multiple = Convert.ToInt32(multiple);
					yHeight = Convert.ToInt32(multiple * cHeightInc);
					// height >= framerate dependent min.height
					if (yHeight < _lowLightAndRoiControlFramerate) {
						yHeight = _lowLightAndRoiControlFramerate;
					}

					// height <=> max.height
					if (yHeight > cMaxHeight) {
						yHeight = cMaxHeight;
					}
				}

				yStart = (1728 / 2) - yHeight / 2; // height / 2 = (max height / 2) - (current height / 2)
				// offset >= 0
				if (yStart < cMinOffsetY) {
					yStart = cMinOffsetY;
				}
				if (yStart % cOffsetYInc != 0) {
					double multiple = (double)yStart / cOffsetYInc;
					multiple = Convert.ToInt32(multiple);
					yStart = Convert.ToInt32((multiple * cOffsetYInc));
					// yStart > min.yStart
					if (yStart < cMinOffsetY) {
						yStart = cMinOffsetY;
					}
					// yStart <=> center
					if (yStart > cMaxHeight / 2) {
						yStart = cMaxHeight / 2;
					}
				}
			} else {
				// Test X coordinates.
				// offset => min.offset
				if (xStart < cMinOffsetX) {
					xStart = cMinOffsetX;
				}
				// offset <=> max.offset
				if (xStart > cMaxOffsetX) {
					xStart = cMaxOffsetX;
				}
				// width > min.width
				if (xWidth < cMinWidth) {
					xWidth = cMinWidth;
				}
				// width <=> max.width
				if (xWidth > cMaxWidth) {
					xWidth = cMaxWidth;
				}

				// Test Y coordinates.
				// offset => min.offset.
				if (yStart < cMinOffsetY) {
					yStart = cMinOffsetY;
				}
				// offset <=> max.offset.
				if (yStart > cMaxOffsetY) {
					yStart = cMaxOffsetY; // min height
				}
				// height >= min.height
				if (yHeight < cMinHeight) {
					yHeight = cMinHeight;
				}
				// height <=> max.height
				if (yHeight > cMaxHeight) {
					yHeight = cMaxHeight;
				}

				// offsetX + width <= 2336
				if (xStart + xWidth > cMaxWidth) {
					xStart = cMaxWidth - xWidth; // offset
				}
				// Is offsetX a multiple of incOffsetX?
				if (xStart % cOffsetXInc != 0) {
					double multiple = (double)xStart / cOffsetXInc;
					multiple = Convert.ToInt32(multiple);
					xStart = Convert.ToInt32((multiple * cOffsetXInc));
                    // xStart does not need to be checked here, because it´s value will be lower or same of your previous.
				}
				// Is width a multiple of incWidth?
				if (xWidth % cWidthInc != 0) {
					double multiple = (double)xWidth / cWidthInc;
					multiple = Convert.ToInt32(multiple);
					xWidth = Convert.ToInt32(multiple * cWidthInc);
				}

				// Check if width(frame) is inside FPGA size restriction.
				if (xStart + xWidth > cMaxWidth) {
					xStart = cMaxWidth - xWidth;
					if (xStart % cOffsetXInc != 0) {
						int tmpX = xStart / cOffsetXInc;
						xStart = tmpX * cOffsetXInc;
					}
				}
				// is height < framerate
				if (yHeight < _lowLightAndRoiControlFramerate) {
					yHeight = _lowLightAndRoiControlFramerate;
				}
				// height + offset <= 1728
				if (yStart + yHeight > cMaxHeight) {
					yStart = cMaxHeight - yHeight;
				}

				if (yHeight % cHeightInc != 0) {
					double multiple = (double)yHeight / cHeightInc;
					multiple = Convert.ToInt32(multiple);
					yHeight = Convert.ToInt32(multiple * cHeightInc);
				}
				if (yStart % cOffsetYInc != 0) {
					double multiple = (double)yStart / cOffsetYInc;
					multiple = Convert.ToInt32(multiple);
					yStart = Convert.ToInt32((multiple * cOffsetYInc));
				}
				// Check if height(frame) is inside FPGA size restriction.
				if (yStart + yHeight > cMaxHeight) {
					yStart = cMaxHeight - yHeight;
					if (yStart % cOffsetYInc != 0) {
						int tmpY = yStart / cOffsetYInc;
						yStart = tmpY * cOffsetYInc;
					}
				}
			}
		}

		/// <summary>
		/// Always reports that recording is available.
		/// </summary>
		public bool isRecordModeAvailable() {
			return true;
		}

		/// <summary>
		/// Always reports that internal record storage is available.
		/// </summary>
		public bool internalRecordStorageAvailable() {
			return true;
		}


		/// <summary>
		/// Auto-save cannot be switched on while record standby is checked. In that case the box is
		/// unticked again and a message built from application resources names the conflicting
		/// option.
		/// </summary>
		private void autosaveModeCB_Click(object sender, RoutedEventArgs e) {
			if (autosaveModeCB.IsChecked == true) {
				if (recordStandbyCB.IsChecked == true) {
					autosaveModeCB.IsChecked = false;
					MessageBox.Show((string)global::System.Windows.Application.Current.FindResource("Dict_GEV_MsgBox_MODE_ACTIVATION_ERROR") + "\r\n" + ((TextBlock)recordStandbyCB.Content).Text, (string)global::System.Windows.Application.Current.FindResource("Dict_MsgBoxInfo"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			// Runs for both states. After a refused activation IsChecked is false, so this turns
			// auto-save off and hides its panel.
			enableAutoSave(autosaveModeCB.IsChecked.Value);
		}

		/// <summary>
		/// Sets up the trigger slider under the _setValues guard so that its change handlers ignore
		/// these writes. The slider shows the trigger as a 1-based position counted from the start
		/// of the trailer.
		/// </summary>
		public void initTrailerSlider(double min, double max, double value) {
			this._setValues = true;
			triggerPosSLD.setRange((int)min, (int)max);
			int selMin = (int)min;
			int selMax = (int)max;
			// value counts frames after the trigger. With _maxTrailerCounter 100 and value 30, the
			// position is 70, the slider shows 71, and the text boxes read 71 frames before and 30
			// after.
			this._currentTriggerPosition = this._maxTrailerCounter - (int)value;
			int toSet = this._currentTriggerPosition + 1;
			this.triggerPosSLD.setValue(ref toSet);
			this.triggerPosSLD.setRangeSelection(ref selMin, ref selMax);
			this.framesBeforeTB.Text = (this._currentTriggerPosition + 1).ToString();
			this.framesAfterTB.Text = (this._maxTrailerCounter - this._currentTriggerPosition).ToString();
			this.updatePreAndPostTimeLabel((this._currentTriggerPosition + 1), (this._maxTrailerCounter - this._currentTriggerPosition));
			this._setValues = false;
		}

		/// <summary>
		/// Turning on shows the panel, sets the selection to the full record length, and fills the
		/// export format list. Turning off disables the slider's range control, hides the panel and
		/// unticks the checkbox.
		/// </summary>
		private void enableAutoSave(bool enable) {
			if (enable) {
				autosaveModeSP.Visibility = Visibility.Visible;
				this._autoSaveActive = true;
				// Only ring mode enables range selection on the slider. Other modes just set the
				// selection data to frames 0 through _maxRecordFrames.
				if (this._recordMode == RecordMode.RING) {
					this.triggerPosSLD.enableRangeControl(true);
					ringModeAutoSaveExtensionSP.Visibility = Visibility.Visible;
					int selMin = 0;
					int selMax = this._maxRecordFrames;
					this.triggerPosSLD.setRangeSelection(ref selMin, ref selMax);
					this.setSelectionRange(selMin, selMax);
				} else {
					ringModeAutoSaveExtensionSP.Visibility = Visibility.Hidden;
					int selMax = this._maxRecordFrames;
					int selMin = 0;
					this.setSelectionRange(selMin, selMax);
				}
				this._setValues = true;
				// look for export plugins which can handle the camera's image type
				List<string> availablePluginList = new List<string>();
				// Color cameras list plugins that accept COLOR_RGB32 or RGB24_PLANAR; monochrome
				// cameras list those that accept GRAY8. Each match is identified by its
				// getPluginType string.
				for (int i = 0; i < ExportPluginServices.availableExportPlugins.Count; i++) {
					if (this._colorCamera) {
						if (ExportPluginServices.availableExportPlugins.getAt(i).Instance.getSupportedFormats().Contains(ImageType.COLOR_RGB32.ToString()) || ExportPluginServices.availableExportPlugins.getAt(i).Instance.getSupportedFormats().Contains(ImageType.RGB24_PLANAR.ToString())) {
							availablePluginList.Add(ExportPluginServices.availableExportPlugins.getAt(i).Instance.getPluginType());
						}
					} else {
						if (ExportPluginServices.availableExportPlugins.getAt(i).Instance.getSupportedFormats().Contains(ImageType.GRAY8.ToString())) {
							availablePluginList.Add(ExportPluginServices.availableExportPlugins.getAt(i).Instance.getPluginType());
						}
					}
				}
				this.exportFormatCB.Items.Clear();
				for (int i = 0; i < availablePluginList.Count; i++) {
					this.exportFormatCB.Items.Add(availablePluginList[i]);
				}
				// With no matching plugin the format list stays empty and no format is selected.
				if (availablePluginList.Count == 0) {
					return;
				}
				// A previously chosen format is kept; otherwise "rec" is tried first.
				string selectedExportType = "";
				if (this._exportFormat != String.Empty) {
					selectedExportType = this._exportFormat;
				} else {
					selectedExportType = "rec";
				}
				// getPosition gives a position in the full plugin registry, not in the filtered
				// combo list. When the type is not found (-1), the first registered plugin is
				// used.
				int index = ExportPluginServices.availableExportPlugins.getPosition(selectedExportType);
				if (index == -1) {
					index = 0;
				}
				IExportPlugin plugin = ExportPluginServices.availableExportPlugins.getAt(index).Instance;
				// The options button is offered only when the plugin supplies its own settings
				// control.
				if (plugin.getUserControl() != null) {
					this.formatOptionsBtn.Visibility = Visibility.Visible;
				} else {
					this.formatOptionsBtn.Visibility = Visibility.Hidden;
				}
				// _exportFormat is rewritten from the plugin itself, so it holds that plugin's
				// type even after the fallback to index 0. The combo is set while _setValues is
				// true so its SelectionChanged handler ignores this.
				this._exportFormat = ExportPluginServices.availableExportPlugins.getAt(index).Instance.getPluginType();
				this.exportFormatCB.SelectedItem = this._exportFormat;
				this._setValues = false;
			} else {
				triggerPosSLD.enableRangeControl(false);
				autosaveModeSP.Visibility = Visibility.Hidden;
				this._autoSaveActive = false;
				autosaveModeCB.IsChecked = false;
			}
		}

		/// <summary>
		/// Shows the selected plugin's settings in a modal window by placing the plugin, cast to
		/// UserControl, into the window's grid.
		/// </summary>
		private void formatOptionsBtn_Click(object sender, RoutedEventArgs e) {
			string selectedFormat = (string)this.exportFormatCB.SelectedItem;
			int index = ExportPluginServices.availableExportPlugins.getPosition(selectedFormat);
			if (index == -1) {
				return; // could not find plugin with type exportTypeCB....
			}
			IExportPlugin plugin = ExportPluginServices.availableExportPlugins.getAt(index).Instance;
			ExportOptionsWnd optionWnd = new ExportOptionsWnd();
			optionWnd.SizeToContent = SizeToContent.Height;
			optionWnd.ExportWndGD.Children.Add((UserControl)plugin);
			optionWnd.Title = selectedFormat + " options";
			optionWnd.ShowDialog();
			// Removing the plugin control after the dialog closes detaches it, since a WPF element
			// can have only one parent and the control must be addable again next time.
			optionWnd.ExportWndGD.Children.Clear();
			optionWnd = null;
		}

		/// <summary>
		/// Only user selections are handled. Code-driven changes under _setValues are ignored so
		/// enableAutoSave can set the combo without side effects.
		/// </summary>
		private void exportFormatCB_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (!this._setValues) {
				string selectedFormat = (string)this.exportFormatCB.SelectedItem;
				int index = ExportPluginServices.availableExportPlugins.getPosition(selectedFormat);
				if (index == -1) {
					return; // could not find plugin with type exportTypeCB....
				}
				IExportPlugin plugin = ExportPluginServices.availableExportPlugins.getAt(index).Instance;
				if (plugin.getUserControl() != null) {
					this.formatOptionsBtn.Visibility = Visibility.Visible;
				} else {
					this.formatOptionsBtn.Visibility = Visibility.Hidden;
				}
				this._exportFormat = ExportPluginServices.availableExportPlugins.getAt(index).Instance.getPluginType();
			}
		}

		// user controlled slider change
		private void triggerPosSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			// Slider values below 1 are pushed back to 1, so the trigger position stored below is
			// never negative.
			if (!this._setValues) {
				int currentValue = (int)e.NewValue;
				if (currentValue < 1) {
					currentValue = 1;
					this.triggerPosSLD.setValue(ref currentValue);
				}
				// With _maxTrailerCounter 1000, _maxRecordFrames 1000 and a slider value of 251,
				// the position is 250 and the trailer counter is 750. The ratio is then 1000 / 750
				// ≈ 1.33. Because this is double division, a trailer counter of 0 yields infinity
				// rather than an exception.
				this._currentTriggerPosition = currentValue - 1;
				this._currentTrailerCounter = this._maxTrailerCounter - this._currentTriggerPosition;
				this._ratioTotalFramesToAfterTriggerFrames = (double)this._maxRecordFrames / (double)this._currentTrailerCounter;
				this._setValues = true;
				this.framesBeforeTB.Text = (this._currentTriggerPosition + 1).ToString();
				this.framesAfterTB.Text = (this._maxTrailerCounter - this._currentTriggerPosition).ToString();
				this.updatePreAndPostTimeLabel((this._currentTriggerPosition + 1), (this._maxTrailerCounter - this._currentTriggerPosition));
				// The trigger moved, so the current slider selection is read back and the frame
				// texts and export values are recomputed relative to the new trigger.
				int selStart = 0, selEnd = 0;
				this.triggerPosSLD.getSelectedRange(ref selStart, ref selEnd);
				this.setSelectionRange(selStart, selEnd);
				this._setValues = false;
			}
		}

		// code controlled change
		private void triggerPosSLD_selectionChanged(object sender, TriggerPositionArgs e) {
			// Unlike the value handler this runs without checking _setValues. A slider value of 0
			// or less maps to position 0 through the check below.
			this._currentTriggerPosition = this.triggerPosSLD.getValue() - 1;
			if (this._currentTriggerPosition < 1) {
				this._currentTriggerPosition = 0;
			}
			this._currentTrailerCounter = this._maxTrailerCounter - this._currentTriggerPosition;
			this._ratioTotalFramesToAfterTriggerFrames = (double)this._maxRecordFrames / (double)this._currentTrailerCounter;
			this._setValues = true;
			this.framesBeforeTB.Text = (this._currentTriggerPosition + 1).ToString();
			this.framesAfterTB.Text = (this._maxTrailerCounter - this._currentTriggerPosition).ToString();
			this.updatePreAndPostTimeLabel((this._currentTriggerPosition + 1), (this._maxTrailerCounter - this._currentTriggerPosition));
			int selectionStart = 0, selectionEnd = 0;
			this.triggerPosSLD.getSelectedRange(ref selectionStart, ref selectionEnd);
			this.setSelectionRange(selectionStart, selectionEnd);
			this._setValues = false;
		}

		/// <summary>
		/// Releasing the mouse commits the final slider value through the same recalculation as a
		/// code-driven change.
		/// </summary>
		private void triggerPosSLD_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			this.updateCurrentTriggerPosition();
		}

		/// <summary>
		/// The same steps as triggerPosSLD_selectionChanged, callable without event arguments.
		/// </summary>
		private void updateCurrentTriggerPosition() {
			// user changesvalue of variable so set the new one
			this._currentTriggerPosition = this.triggerPosSLD.getValue() - 1;
			if (this._currentTriggerPosition < 1) {
				this._currentTriggerPosition = 0;
			}
			this._currentTrailerCounter = this._maxTrailerCounter - this._currentTriggerPosition;
			this._ratioTotalFramesToAfterTriggerFrames = (double)this._maxRecordFrames / (double)this._currentTrailerCounter;
			this._setValues = true;
			this.framesBeforeTB.Text = (this._currentTriggerPosition + 1).ToString();
			this.framesAfterTB.Text = (this._maxTrailerCounter - this._currentTriggerPosition).ToString();
			this.updatePreAndPostTimeLabel((this._currentTriggerPosition + 1), (this._maxTrailerCounter - this._currentTriggerPosition));
			int selectionStart = 0, selectionEnd = 0;
			this.triggerPosSLD.getSelectedRange(ref selectionStart, ref selectionEnd);
			this.setSelectionRange(selectionStart, selectionEnd);
			this._setValues = false;
		}

		/// <summary>
		/// User range drags are forwarded; ranges set by code under _setValues are ignored.
		/// </summary>
		private void triggerPosSLD_RangeChangedEvent(object sender, RangeSelectionChangedEventArgs e) {
			if (!this._setValues) {
				int selectionStart = (int)e.NewRangeStart;
				int selectionEnd = (int)e.NewRangeStop;
				this.setSelectionRange(selectionStart, selectionEnd);
			}
		}

		/// <summary>
		/// Turns a slider selection (start, end) into auto-save frame counts and export offsets
		/// relative to the trigger or record end. It also updates the text boxes and the size
		/// label, and resets all three text colors to black.
		/// </summary>
		public void setSelectionRange(int start, int end) {
			this.fromFrameTB.Foreground = System.Windows.Media.Brushes.Black;
			this.toFrameTB.Foreground = System.Windows.Media.Brushes.Black;
			this.totalImagesTB.Foreground = System.Windows.Media.Brushes.Black;
			this._currentSelectionStart = start;
			this._currentSelectionEnd = end;
			this._setValues = true;
			if (this._recordMode == RecordMode.RING) {
				// Ring mode counts frames around the trigger. With position 249, a selection of
				// 200 to 600 gives 50 frames before and 350 after.
				this._autosaveStartFrame = this._currentTriggerPosition + 1 - start;
				this._autosaveEndFrame = end - this._currentTriggerPosition - 1;
				this.fromFrameTB.Text = this._autosaveStartFrame.ToString();
				this.toFrameTB.Text = this._autosaveEndFrame.ToString();
				// Export offsets are negative frame indexes measured from the latest frame. With a
				// trailer counter of 751 and the example above, the start is -751 - 50 = -801 and
				// the end is -751 + 350 - 1 = -402. There are 400 images, with the trigger on
				// frame 350.
				this._exportImagesStart = -this._currentTrailerCounter - (this._currentTriggerPosition + 1 - start);
				this._exportImagesEnd = -this._currentTrailerCounter + (end - this._currentTriggerPosition - 1) - 1;
				this._exportTriggerOnFrame = end - this._currentTriggerPosition - 1;
				this._exportNumberOfImages = end - start;
			} else if (this._recordMode == RecordMode.SINGLE) {
				// Single mode uses the selection bounds directly. The offsets count back from
				// _maxRecordFrames, so 100 to 900 of 1000 gives -900 and -100. The image count is
				// the whole record length, not end - start.
				this._autosaveStartFrame = start;
				this._autosaveEndFrame = end;
				this.fromFrameTB.Text = this._autosaveStartFrame.ToString();
				this.toFrameTB.Text = this._autosaveEndFrame.ToString();
				this._exportImagesStart = -(this._maxRecordFrames - start);
				this._exportImagesEnd = -(this._maxRecordFrames - end);
				this._exportTriggerOnFrame = 0;
				this._exportNumberOfImages = this._maxRecordFrames;
			}
			// In any other record mode the export fields keep their previous values, but the text
			// box and size are still refreshed from them.
			this.totalImagesTB.Text = this._exportNumberOfImages.ToString();
			// Width times height per image, in long so that large counts do not overflow. For
			// example, 400 images at 1280 × 1024 give 524,288,000.
			long filesize = (long)this._exportNumberOfImages * (long)(this._imageWidth) * (long)this._imageHeight;
			this.exportSizeLB.Content = this.convertSpace(filesize);
			// Stored in whole MiB, truncated; the example above gives 500.
			this._exportSize = (int)(filesize / 1048576);
			this._setValues = false;
		}

		/// <summary>
		/// Return commits the typed start count immediately; losing focus commits it as well.
		/// </summary>
		private void fromFrameTB_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				this.setAutoSaveStartFrame();
			}
		}

		private void fromFrameTB_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			this.setAutoSaveStartFrame();
		}

		/// <summary>
		/// The text box holds the number of frames before the trigger, so the slider's selection
		/// start is the trigger position + 1 minus that count. With position 249, entering 50 gives
		/// a start of 200.
		/// </summary>
		private void setAutoSaveStartFrame() {
			int newValue = 0;
			try {
				newValue = Convert.ToInt32(this.fromFrameTB.Text);
			} catch (Exception) {
				// no values available or incorrect so revert to preset values
				int min = 0, max = 0;
				this.triggerPosSLD.getSelectedRange(ref min, ref max);
				newValue = this._currentTriggerPosition + 1 - min;
			}
			int newStartIndex = this._currentTriggerPosition + 1 - newValue;
			// Only the start moves; the selection end stays at its last value.
			int newStopIndex = (int)this._currentSelectionEnd;
			this._setValues = true;
			// The slider and the stored selection are updated together under _setValues so the
			// slider's range event does not recompute the selection a second time.
			this.triggerPosSLD.setRangeSelection(ref newStartIndex, ref newStopIndex);
			this.setSelectionRange(newStartIndex, newStopIndex);
			this._setValues = false;
		}

		/// <summary>
		/// Return commits the typed end count; losing focus does the same.
		/// </summary>
		private void toFrameTB_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				this.setAutoSaveEndFrame();
			}
		}

		private void toFrameTB_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			this.setAutoSaveEndFrame();
		}



	}
}
