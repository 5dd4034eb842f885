/*
 * Runs the feature panels of a camera display control: it shows and hides the slider rows, steps
 * sliders by mouse wheel or keys, enables and disables groups of controls, moves the control
 * between a borderless owned window and its docked place, and resets image settings. Public
 * methods that touch UI elements check the calling thread and, when it is not the dispatcher
 * thread, re-invoke themselves through Dispatcher.Invoke and block until they finish. Every panel
 * toggle ends in updateFeatureRowHeight, which sizes featureRow from the visible panels and starts
 * or stops _updateTimer. rawModeActive and ResetSettings chain slider resets,
 * UpdateBrightness/UpdateContrast and closeFeatureRow.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;

namespace DisplayWindow
{
	/// <summary>
	/// Interaction logic for CameraDisplay.xaml
	/// </summary>
	public partial class CameraDisplay : UserControl
	{
		#region custom controls

		#region tiny image button control
		/// <summary>
		/// Maps the USED_ROI value to a region index on _displayPanel. TRIGGER colours the
		/// _triggerRoi entry, while ROI_CONTROL and HISTOGRAMM both colour the _controlRoi entry.
		/// Any other value changes nothing.
		/// </summary>
		public void setRoiColor(SolidColorBrush brush, USED_ROI roi)
		{
			// Off the UI thread, the same call is re-posted synchronously with the same brush and
			// roi, and the branch above then runs on the dispatcher thread.
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				if (roi == USED_ROI.TRIGGER) _displayPanel.setRoiColor((uint)_triggerRoi, brush);
				else if (roi == USED_ROI.ROI_CONTROL) _displayPanel.setRoiColor((uint)_controlRoi, brush);
				else if (roi == USED_ROI.HISTOGRAMM) _displayPanel.setRoiColor((uint)_controlRoi, brush);
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setRoiColorDelegate(setRoiColor), brush, roi);
		}
		#endregion

		#region common controls
		/// <summary>
		/// UpdateLayout forces a pending measure/arrange pass first, so ActualWidth reflects recent
		/// size changes. The int cast truncates, so 640.7 becomes 640. A call from another thread
		/// blocks until the UI thread returns the boxed width.
		/// </summary>
		public int getControlWidth()
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				UpdateLayout();
				return (int)imageCanvas.ActualWidth;
			}
			else return (int)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new getControlWidthDelegate(getControlWidth));
		}
		/// <summary>
		/// Same pattern as getControlWidth, but it reads imageCanvas.ActualHeight, truncated to an
		/// int.
		/// </summary>
		public int getControlHeight()
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				UpdateLayout();
				return (int)imageCanvas.ActualHeight;
			}
			else return (int)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new getControlHeightDelegate(getControlHeight));
		}

		/// <summary>
		/// Releases the three unmanaged CoTaskMem blocks and zeroes their pointers. FreeCoTaskMem
		/// ignores IntPtr.Zero, so a repeated call frees nothing twice.
		/// </summary>
		private void freeMemory()
		{
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(_preProcPixelPtr1);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(_preProcPixelPtr2);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(_currentInfoPointer);
			_preProcPixelPtr1 = System.IntPtr.Zero;
			_preProcPixelPtr2 = System.IntPtr.Zero;
			_currentInfoPointer = System.IntPtr.Zero;
		}

		/// <summary>
		/// Mirrors _isExtWindow. setExternalWindow, setInternalWindow and extWindowBtn_Click all
		/// change that flag.
		/// </summary>
		public bool IsExternalWindow
		{
			get {
				return _isExtWindow;
			}
		}

		/// <summary>
		/// Builds a borderless, owned window that is not in the taskbar and hosts this control in a
		/// DockPanel. The window is placed 5 px right of and below the given point. Width and
		/// Height are copied into the window before they are set to NaN, because reversing that
		/// order would give the window a NaN size. WPF allows an element only one logical parent,
		/// so the caller must detach the control from its docked container before calling, or
		/// Children.Add throws.
		/// </summary>
		public void setExternalWindow(Point position, Window owner)
		{
			_isExtWindow = true;
			_extParentWnd = new Window();
			_extParentWnd.WindowStyle = WindowStyle.None;
			_extParentWnd.ShowInTaskbar = false;
			_extParentWnd.Background = Brushes.DarkGray;
			_extParentWnd.Width = Width;
			_extParentWnd.Height = Height;
			_extParentWnd.Top = position.Y + 5;
			_extParentWnd.Left = position.X + 5;
			_extParentWnd.Owner = owner;
			_extParentWnd.Focusable = false;

			DockPanel newWndDP = new DockPanel();
			// Borders are removed while floating, because the host window supplies the frame.
			// setInternalWindow restores them.
			this.mainBorder1.BorderThickness = new Thickness(0);
			this.mainBorder2.BorderThickness = new Thickness(0);
			_extParentWnd.Content = newWndDP;
			newWndDP.Children.Add(this);
			// NaN means auto size, so the control stretches with the DockPanel when the user
			// resizes the window.
			Width = double.NaN;
			Height = double.NaN;
			_extParentWnd.Show();
		}

		/// <summary>
		/// Returns null until setExternalWindow has run. setInternalWindow does not clear the
		/// field.
		/// </summary>
		public Window getExternalWindow()
		{
			return _extParentWnd;
		}

		/// <summary>
		/// Does nothing if the control was never moved out. Otherwise it restores the split 2 px
		/// border across mainBorder1 and mainBorder2, takes the control out of the DockPanel so it
		/// can be re-parented, and closes the host window. The Content cast relies on
		/// setExternalWindow having set a DockPanel.
		/// </summary>
		public void setInternalWindow()
		{
			if (_extParentWnd != null)
			{
				this.mainBorder1.BorderThickness = new Thickness(2, 2, 0, 0);
				this.mainBorder2.BorderThickness = new Thickness(0, 0, 2, 2);

				_isExtWindow = false;
				((DockPanel)_extParentWnd.Content).Children.Remove(this);
				_extParentWnd.Close();
			}
		}

		/// <summary>
		/// Raised by extWindowBtn_Click with a null sender. The SelectionArgs carry the new
		/// floating state.
		/// </summary>
		public event EventHandler<SelectionArgs> extWindowClick;
		/// <summary>
		/// Only flips _isExtWindow and swaps the dock, undock, tile and maximize buttons. It
		/// creates or closes no window here, but reports the new state to extWindowClick
		/// subscribers. The event is raised without a null check, so a subscriber must be attached
		/// before the button can be clicked.
		/// </summary>
		private void extWindowBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_isExtWindow)
			{
				this.extWindowDockBtn.Visibility = Visibility.Visible;
				this.extWindowBtn.Visibility = Visibility.Collapsed;

				_isExtWindow = false; //this enables FitToWindow in docked Mode!

				// When the control goes back to docked, the tile/maximize pair follows the
				// internal view. A MAXIMIZED layout offers tile, and a TILED layout offers
				// maximize.
				if (_internalWindowView == InternalWindowView.MAXIMIZED)
				{
					this.tileBtn.Visibility = Visibility.Visible;
					this.maximizeBtn.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.tileBtn.Visibility = Visibility.Collapsed;
					this.maximizeBtn.Visibility = Visibility.Visible;
				}

				// The arrow cursor shows the title no longer drags, because
				// wndTitleLabel_MouseDown only calls DragMove while floating.
				this.wndTitleLabel.Cursor = Cursors.Arrow;
			}
			else
			{
				this.extWindowDockBtn.Visibility = Visibility.Collapsed;
				this.extWindowBtn.Visibility = Visibility.Visible;

				//update isExtWindow variable
				_isExtWindow = true;

				//set view style for extWindow
				_externalWindowView = ExternalWindowView.NORMAL;
				this.tileBtn.Visibility = Visibility.Collapsed;
				this.maximizeBtn.Visibility = Visibility.Visible;

				// The SizeAll cursor marks the title label as a drag handle for the floating
				// window.
				this.wndTitleLabel.Cursor = Cursors.SizeAll;
			}
			SelectionArgs arg = new SelectionArgs(DisplayID, _displayMode, _isExtWindow);
			extWindowClick(null, arg);
		}

		public event EventHandler<SelectionArgs> windowSelected;
		/// <summary>
		/// Any button press on the title first raises windowSelected, so the owner can mark this
		/// display as current. Only a left press while floating then starts moving the window.
		/// </summary>
		private void wndTitleLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			//select the windows as current window
			SelectionArgs arg = new SelectionArgs(DisplayID, DisplayMode, IsExternalWindow);
			windowSelected(this, arg);

			if (_isExtWindow && e.ChangedButton == MouseButton.Left)
			{
				// DragMove throws if the left button is no longer down when it runs, and that case
				// is swallowed so a quick click does not fail.
				try { _extParentWnd.DragMove(); }
				catch (Exception) { }
			}
		}

		/// <summary>
		/// When floating, the double-click handles the window size here. When docked, the owner is
		/// asked through maxWindowsClicked or tileWindowsClicked instead.
		/// </summary>
		private void wndTitleLabel_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (IsExternalWindow)
			{
				// A window in NORMAL view stays NORMAL and is restored to 600 by 450. Any other
				// view is set to MAXIMIZED. Either way FitToWindow then rescales the image to the
				// new client size.
				if (_externalWindowView == ExternalWindowView.NORMAL)
				{
					//set to main window location; reset window size!
					_externalWindowView = ExternalWindowView.NORMAL;

					//set window
					_extParentWnd.WindowState = WindowState.Normal;
					_extParentWnd.Width = 600;
					_extParentWnd.Height = 450;

					tileBtn.Visibility = Visibility.Collapsed;
					maximizeBtn.Visibility = Visibility.Visible;
				}
				else
				{
					//set to full screen
					_externalWindowView = ExternalWindowView.MAXIMIZED;

					//set window
					_extParentWnd.WindowState = WindowState.Maximized;
					tileBtn.Visibility = Visibility.Visible;
					this.maximizeBtn.Visibility = Visibility.Collapsed;
				}
				FitToWindow(true, false);
			}
			else
			{
				SelectionArgs arg = new SelectionArgs(DisplayID, DisplayMode, IsExternalWindow);
				// Docked, the request is handed up: a TILED layout asks for maximize and anything
				// else asks for tile. The owner then rearranges the windows.
				if (_internalWindowView == InternalWindowView.TILED) maxWindowsClicked(this, arg);
				else tileWindowsClicked(this, arg);
			}
		}

		/// <summary>
		/// Each wheel event moves the slider by exactly 0.01, whatever the size of Delta, and a
		/// Delta of 0 counts as upward. The result is clamped to the slider's range: at Value 0.995
		/// with Maximum 1.0, 1.005 becomes 1.0. UpdateBrightness then applies the value to the
		/// image.
		/// </summary>
		private void brightnessSLD_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			double newValue = brightnessSLD.Value;

			if (e.Delta < 0)
			{
				newValue -= 0.01;
				if (newValue < brightnessSLD.Minimum)
				{
					newValue = brightnessSLD.Minimum;
				}

				brightnessSLD.Value = newValue;
			}
			else
			{
				newValue += 0.01;
				if (newValue > brightnessSLD.Maximum)
				{
					newValue = brightnessSLD.Maximum;
				}

				brightnessSLD.Value = newValue;
			}

			UpdateBrightness();
		}

		/// <summary>
		/// Handled is set for every key, so the slider's built-in key stepping never runs.
		/// Right/Left step by 0.01, Up/Down by 0.1 and PageUp/PageDown by 1. Other keys, including
		/// Tab, leave the value unchanged but are still swallowed and still trigger
		/// UpdateBrightness. Example: Value 0.5 with Minimum 0 and PageDown gives -0.5, which is
		/// clamped to 0.
		/// </summary>
		private void brightnessSLD_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;
			double newValue = brightnessSLD.Value;

			if (e.Key == Key.Right)
			{
				newValue += 0.01;
			}
			else if (e.Key == Key.Left)
			{
				newValue -= 0.01;
			}
			else if (e.Key == Key.Up)
			{
				newValue += 0.1;
			}
			else if (e.Key == Key.Down)
			{
				newValue -= 0.1;
			}
			else if (e.Key == Key.PageUp)
			{
				newValue += 1;
			}
			else if (e.Key == Key.PageDown)
			{
				newValue -= 1;
			}

			if (newValue < brightnessSLD.Minimum)
			{
				newValue = brightnessSLD.Minimum;
			}

			if (newValue > brightnessSLD.Maximum)
			{
				newValue = brightnessSLD.Maximum;
			}

			brightnessSLD.Value = newValue;

			UpdateBrightness();
		}

		/// <summary>
		/// Same wheel stepping and clamping as the brightness slider, followed by UpdateContrast.
		/// </summary>
		private void contrastSLD_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			double newValue = contrastSLD.Value;

			if (e.Delta < 0)
			{
				newValue -= 0.01;
				if (newValue < contrastSLD.Minimum)
				{
					newValue = contrastSLD.Minimum;
				}

				contrastSLD.Value = newValue;
			}
			else
			{
				newValue += 0.01;
				if (newValue > contrastSLD.Maximum)
				{
					newValue = contrastSLD.Maximum;
				}

				contrastSLD.Value = newValue;
			}

			UpdateContrast();
		}

		/// <summary>
		/// Same key steps (0.01, 0.1, 1), clamping and swallowing of every key as the brightness
		/// handler, followed by UpdateContrast.
		/// </summary>
		private void contrastSLD_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;
			double newValue = contrastSLD.Value;

			if (e.Key == Key.Right)
			{
				newValue += 0.01;
			}
			else if (e.Key == Key.Left)
			{
				newValue -= 0.01;
			}
			else if (e.Key == Key.Up)
			{
				newValue += 0.1;
			}
			else if (e.Key == Key.Down)
			{
				newValue -= 0.1;
			}
			else if (e.Key == Key.PageUp)
			{
				newValue += 1;
			}
			else if (e.Key == Key.PageDown)
			{
				newValue -= 1;
			}

			if (newValue < contrastSLD.Minimum)
			{
				newValue = contrastSLD.Minimum;
			}

			if (newValue > contrastSLD.Maximum)
			{
				newValue = contrastSLD.Maximum;
			}

			contrastSLD.Value = newValue;

			UpdateContrast();
		}

		/// <summary>
		/// Wheel stepping of 0.01 on the zoom slider, clamped to its range, then updateZoom
		/// rescales the display.
		/// </summary>
		private void zoomSLD_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			double newValue = zoomSLD.Value;

			if (e.Delta < 0)
			{
				newValue -= 0.01;
				if (newValue < zoomSLD.Minimum)
				{
					newValue = zoomSLD.Minimum;
				}

				zoomSLD.Value = newValue;
			}
			else
			{
				newValue += 0.01;
				if (newValue > zoomSLD.Maximum)
				{
					newValue = zoomSLD.Maximum;
				}

				zoomSLD.Value = newValue;
			}

			updateZoom();
		}

		/// <summary>
		/// Key steps 0.01, 0.1 and 1 on the zoom slider, clamped, then updateZoom. Every key is
		/// marked handled.
		/// </summary>
		private void zoomSLD_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;
			double newValue = zoomSLD.Value;

			if (e.Key == Key.Right)
			{
				newValue += 0.01;
			}
			else if (e.Key == Key.Left)
			{
				newValue -= 0.01;
			}
			else if (e.Key == Key.Up)
			{
				newValue += 0.1;
			}
			else if (e.Key == Key.Down)
			{
				newValue -= 0.1;
			}
			else if (e.Key == Key.PageUp)
			{
				newValue += 1;
			}
			else if (e.Key == Key.PageDown)
			{
				newValue -= 1;
			}

			if (newValue < zoomSLD.Minimum)
			{
				newValue = zoomSLD.Minimum;
			}

			if (newValue > zoomSLD.Maximum)
			{
				newValue = zoomSLD.Maximum;
			}

			zoomSLD.Value = newValue;

			updateZoom();
		}

		/// <summary>
		/// Shared by several gamma sliders through the sender cast. Only the slider's Value changes
		/// here, and no update method is called from this handler.
		/// </summary>
		private void gammeSLD_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			double newValue = ((Slider)sender).Value;

			if (e.Delta < 0)
			{
				newValue -= 0.01;
				if (newValue < ((Slider)sender).Minimum)
				{
					newValue = ((Slider)sender).Minimum;
				}

				((Slider)sender).Value = newValue;
			}
			else
			{
				newValue += 0.01;
				if (newValue > ((Slider)sender).Maximum)
				{
					newValue = ((Slider)sender).Maximum;
				}

				((Slider)sender).Value = newValue;
			}
		}

		/// <summary>
		/// Key stepping for whichever gamma slider raised the event, with the same steps, clamping
		/// and key swallowing as the other sliders. No update method is called here.
		/// </summary>
		private void gammeSLD_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;
			double newValue = ((Slider)sender).Value;

			if (e.Key == Key.Right)
			{
				newValue += 0.01;
			}
			else if (e.Key == Key.Left)
			{
				newValue -= 0.01;
			}
			else if (e.Key == Key.Up)
			{
				newValue += 0.1;
			}
			else if (e.Key == Key.Down)
			{
				newValue -= 0.1;
			}
			else if (e.Key == Key.PageUp)
			{
				newValue += 1;
			}
			else if (e.Key == Key.PageDown)
			{
				newValue -= 1;
			}

			if (newValue < ((Slider)sender).Minimum)
			{
				newValue = ((Slider)sender).Minimum;
			}

			if (newValue > ((Slider)sender).Maximum)
			{
				newValue = ((Slider)sender).Maximum;
			}

			((Slider)sender).Value = newValue;
		}

		/// <summary>
		/// Shared wheel handler for the bayer colour sliders. It steps the sender by 0.01 within
		/// its range and changes nothing else.
		/// </summary>
		private void bayerSLD_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			double newValue = ((Slider)sender).Value;

			if (e.Delta < 0)
			{
				newValue -= 0.01;
				if (newValue < ((Slider)sender).Minimum)
				{
					newValue = ((Slider)sender).Minimum;
				}

				((Slider)sender).Value = newValue;
			}
			else
			{
				newValue += 0.01;
				if (newValue > ((Slider)sender).Maximum)
				{
					newValue = ((Slider)sender).Maximum;
				}

				((Slider)sender).Value = newValue;
			}
		}

		/// <summary>
		/// Shared key handler for the bayer sliders with the usual 0.01, 0.1 and 1 steps and
		/// clamping. Every key is marked handled.
		/// </summary>
		private void bayerSLD_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;
			double newValue = ((Slider)sender).Value;

			if (e.Key == Key.Right)
			{
				newValue += 0.01;
			}
			else if (e.Key == Key.Left)
			{
				newValue -= 0.01;
			}
			else if (e.Key == Key.Up)
			{
				newValue += 0.1;
			}
			else if (e.Key == Key.Down)
			{
				newValue -= 0.1;
			}
			else if (e.Key == Key.PageUp)
			{
				newValue += 1;
			}
			else if (e.Key == Key.PageDown)
			{
				newValue -= 1;
			}

			if (newValue < ((Slider)sender).Minimum)
			{
				newValue = ((Slider)sender).Minimum;
			}

			if (newValue > ((Slider)sender).Maximum)
			{
				newValue = ((Slider)sender).Maximum;
			}

			((Slider)sender).Value = newValue;
		}

		#endregion


		#region color picker control button
		/// <summary>
		/// Toggles the picker panel, then updateFeatureRowHeight resizes the row and starts or
		/// stops the update timer.
		/// </summary>
		private void colorPickerBtn_Click(object sender, RoutedEventArgs e)
		{
			if (colorPickerSP.Visibility == Visibility.Visible) colorPickerSP.Visibility = Visibility.Collapsed;
			else colorPickerSP.Visibility = Visibility.Visible;

			updateFeatureRowHeight();
		}
		/// <summary>
		/// Panel visibility is the only state that marks the picker as active. Other threads get
		/// the answer through a blocking Invoke.
		/// </summary>
		public bool isColorPickerActive()
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				if (colorPickerSP.Visibility == Visibility.Visible) return true;
				else return false;
			}
			else return (bool)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new isColorPickerActiveDelegate(isColorPickerActive));
		}
		public void updateColorPicker()
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				// The label is refreshed only while the picker panel is shown, so a hidden picker
				// keeps its last text.
				if (isColorPickerActive()) colorPickerLB.Content = getPixelColor();
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new updateColorPickerDelegate(updateColorPicker));
		}
		#endregion

		#region zoom control button
		private void zoomBtn_Click(object sender, RoutedEventArgs e)
		{
			if (zoomSP.Visibility == Visibility.Visible)
			{
				zoomSP.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Before the panel opens, the slider is set to the current scale, panel width
				// divided by displayed image width. For example, an 800 px panel over a 1600 px
				// image gives 0.5.
				zoomSLD.Value = _displayPanel.ActualWidth / _imgWidthDisplay;
				zoomSP.Visibility = Visibility.Visible;
			}

			updateFeatureRowHeight();
		}
		#endregion

		#region brightness control button
		private void brightnessBtn_Click(object sender, RoutedEventArgs e)
		{
			if (brightnessSP.Visibility == Visibility.Visible)
			{
				brightnessSP.Visibility = Visibility.Collapsed;
			}
			else
			{
				brightnessSP.Visibility = Visibility.Visible;
			}
			updateFeatureRowHeight();
		}
		#endregion

		#region contrast control button
		private void contrastBtn_Click(object sender, RoutedEventArgs e)
		{
			if (contrastSP.Visibility == Visibility.Visible)
			{
				contrastSP.Visibility = Visibility.Collapsed;
			}
			else
			{
				contrastSP.Visibility = Visibility.Visible;
			}
			updateFeatureRowHeight();
		}
		#endregion

		#region bayer control button
		private void bayerBtn_Click(object sender, RoutedEventArgs e)
		{
			if (bayerSP.Visibility == Visibility.Visible)
			{
				bayerSP.Visibility = Visibility.Collapsed;
			}
			else
			{
				bayerSP.Visibility = Visibility.Visible;
			}
			updateFeatureRowHeight();
		}
		#endregion

		#region update
		/// <summary>
		/// UpdateLayout must run first, because a panel that was just made Visible still reports
		/// ActualHeight 0 until it is measured. The row is 2 px plus the truncated height of each
		/// visible panel: brightness at 30.6 and zoom at 30 give 62.
		/// </summary>
		private void updateFeatureRowHeight()
		{
			this.UpdateLayout();

			int featureRowHeight = 2;
			if (brightnessSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)brightnessSP.ActualHeight;
			}
			if (zoomSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)zoomSP.ActualHeight;
			}
			if (contrastSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)contrastSP.ActualHeight;
			}
			if (bayerSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)bayerSP.ActualHeight;
			}
			if (colorModeSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)colorModeSP.ActualHeight;
			}
			if (colorPickerSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)colorPickerSP.ActualHeight;
			}
			if (commentSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)commentSP.ActualHeight;
			}
			if (gammaSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)gammaSP.ActualHeight;
			}
			if (gridLineSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)gridLineSP.ActualHeight;
			}
			if (imageMarkerSP.Visibility == Visibility.Visible)
			{
				featureRowHeight += (int)imageMarkerSP.ActualHeight;
			}
			featureRow.Height = new GridLength(featureRowHeight);

			// The timer runs only while brightness, zoom, contrast, bayer, colour picker or gamma
			// is open. The colour mode, comment, grid and marker panels do not keep it running.
			if (brightnessSP.Visibility == Visibility.Visible ||
				zoomSP.Visibility == Visibility.Visible ||
				contrastSP.Visibility == Visibility.Visible ||
				bayerSP.Visibility == Visibility.Visible ||
				colorPickerSP.Visibility == Visibility.Visible ||
				gammaSP.Visibility == Visibility.Visible)
			{
				if (_updateTimer != null) _updateTimer.Start();
			}
			else
			{
				if (_updateTimer != null) _updateTimer.Stop();
			}
		}
		#endregion

		#region interface members

		/// <summary>
		/// Enables or disables the brightness toggle, slider and reset button together, through the
		/// dispatcher when called off-thread.
		/// </summary>
		public void enableBrightnessCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				brightnessBtn.IsEnabled = enable;
				brightnessSLD.IsEnabled = enable;
				resetBrightnessBtn.IsEnabled = enable;
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableBrightnessCtrlDelegate(enableBrightnessCtrl), enable);
		}
		/// <summary>
		/// Also switches zoomLB2 together with the zoom toggle, slider and reset button.
		/// </summary>
		public void enableZoomCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				zoomBtn.IsEnabled = enable;
				zoomSLD.IsEnabled = enable;
				zoomLB2.IsEnabled = enable;
				resetZoomBtn.IsEnabled = enable;
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableZoomCtrlDelegate(enableZoomCtrl), enable);
		}
		public void enableContrastCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				contrastBtn.IsEnabled = enable;
				contrastSLD.IsEnabled = enable;
				resetContrastBtn.IsEnabled = enable;
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableContrastCtrlDelegate(enableContrastCtrl), enable);
		}
		/// <summary>
		/// Uses CheckAccess instead of comparing threads, with the same effect. After the
		/// synchronous Invoke it returns so the controls are not touched from the wrong thread.
		/// </summary>
		public void EnableBayerCtrl(bool enable)
		{
			if (!CheckAccess())
			{
				Dispatcher.Invoke(new Action<bool>(EnableBayerCtrl), System.Windows.Threading.DispatcherPriority.Normal, enable);
				return;
			}
			bayerBtn.IsEnabled = enable;
			bayerRedSLD.IsEnabled = enable;
			bayerRedTB.IsEnabled = enable;
			bayerGreenSLD.IsEnabled = enable;
			bayerGreenTB.IsEnabled = enable;
			bayerBlueSLD.IsEnabled = enable;
			bayerBlueTB.IsEnabled = enable;
			resetBayerBtn.IsEnabled = enable;
			autoBayerBtn.IsEnabled = enable;

		}
		/// <summary>
		/// The label text is cleared on both enable and disable, so a re-enabled picker starts
		/// blank.
		/// </summary>
		public void enableColorPickerCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				colorPickerBtn.IsEnabled = enable;
				colorPickerLB.IsEnabled = enable;
				colorPickerLB.Content = "";
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableColorPickerCtrlDelegate(enableColorPickerCtrl), enable);
		}
		public void enableCommentCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				infoLineCommentBtn.IsEnabled = enable;
				commentTB.IsEnabled = enable;
				applyCommentBtn.IsEnabled = enable;
				clearCommentBtn.IsEnabled = enable;
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableCommentCtrlDelegate(enableCommentCtrl), enable);
		}
		/// <summary>
		/// Switches the gamma toggle, all four channel sliders with their text boxes, and the reset
		/// button.
		/// </summary>
		public void enableGammaCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				gammaBtn.IsEnabled = enable;
				gammeRedSLD.IsEnabled = enable;
				gammaRedTB.IsEnabled = enable;
				gammeGreenSLD.IsEnabled = enable;
				gammaGreenTB.IsEnabled = enable;
				gammeBlueSLD.IsEnabled = enable;
				gammaBlueTB.IsEnabled = enable;
				gammeGraySLD.IsEnabled = enable;
				gammaGrayTB.IsEnabled = enable;
				resetGammaBtn1.IsEnabled = enable;
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableGammaCtrlDelegate(enableGammaCtrl), enable);
		}
		public void enableGridCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				showGridBtn.IsEnabled = enable;
				gridHorzTB.IsEnabled = enable;
				gridVertTB.IsEnabled = enable;
				GridColourCB.IsEnabled = enable;
				applyGrid.IsEnabled = enable;
				disableGrid.IsEnabled = enable;
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableGridCtrlDelegate(enableGridCtrl), enable);
		}
		public void enableMarkerCtrl(bool enable)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				imageMarkerBtn.IsEnabled = enable;
				markerSP.IsEnabled = enable;
				removeMarker.IsEnabled = enable;
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableMarkerCtrlDelegate(enableMarkerCtrl), enable);
		}

		/// <summary>
		/// Null clears every hosted control and collapses the export row to 0. A control is added
		/// without clearing, so repeated calls stack controls inside a 110 px row. UpdateLayout
		/// runs before FitToWindow so the fit uses the space left after the row change.
		/// </summary>
		public void setExportProgressInfoControl(Control control)
		{
			if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
			{
				if (control == null)
				{
					exportInfoPanel.Children.Clear();
					exportRow.Height = new GridLength(0);
					this.UpdateLayout();
					FitToWindow(true, false);
				}
				else
				{
					exportInfoPanel.Children.Add(control);
					exportRow.Height = new GridLength(110);
					this.UpdateLayout();
					FitToWindow(true, false);
				}
			}
			else Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new setExportProgressInfoControlDelegate(setExportProgressInfoControl), control);
		}

		/// <summary>
		/// Stops _updateTimer with no null check, so the timer must already exist. It sets the row
		/// to 0 directly instead of recomputing it, and it leaves colorModeSP as it is.
		/// </summary>
		private void closeFeatureRow()
		{
			_updateTimer.Stop();
			brightnessSP.Visibility = Visibility.Collapsed;
			zoomSP.Visibility = Visibility.Collapsed;
			contrastSP.Visibility = Visibility.Collapsed;
			bayerSP.Visibility = Visibility.Collapsed;
			colorPickerSP.Visibility = Visibility.Collapsed;
			commentSP.Visibility = Visibility.Collapsed;
			gammaSP.Visibility = Visibility.Collapsed;
			gridLineSP.Visibility = Visibility.Collapsed;
			imageMarkerSP.Visibility = Visibility.Collapsed;

			featureRow.Height = new GridLength(0);
			this.UpdateLayout();
		}

		#endregion

		#region extern actions

		/// <summary>
		/// Turning raw mode on zeroes and applies brightness and contrast, closes the panels, and
		/// hides the info line while leaving its edit button visible but disabled. It also clears
		/// rotation and flip, disables the editing control groups, removes markers and grid lines,
		/// and locks the rotation buttons. Zoom and colour picker controls stay enabled.
		/// </summary>
		public void rawModeActive(bool enabled)
		{
			if (enabled)
			{
				//reset all running controls
				contrastSLD.Value = 0.0;
				brightnessSLD.Value = 0.0;

				//apply controls
				UpdateBrightness();
				UpdateContrast();

				//close control elements and histogram
				closeFeatureRow();

				//close infoLine n internal Window
				if (_infoLineEnabled)
				{
					displayInfoLine(false);
					showInfoLineEditBtn(true);
					enableInfoLineEditBtn(false);
				}

				//reset any rotation display
				setCurrentDisplayRotation(0);
				_currentFlipDirection = 0;

				//disable control buttons
				enableBrightnessCtrl(false);
				enableContrastCtrl(false);
				EnableBayerCtrl(false);
				enableGammaCtrl(false);
				enableGridCtrl(false);
				enableMarkerCtrl(false);

				//remove elements
				removeAllImageMarkers();
				disableGridLines();

				//disable rotation
				enableImageRotation(false);
			}
			else
			{
				//re-set infoLine N internal Window
				if (_infoLineEnabled)
				{
					displayInfoLine(true);
				}

				//switch to previous mode
				DisplayMode = _displayMode;
			}
		}

		/// <summary>
		/// Zoom is always reset to 1.0. With resetAll, bayer and gamma go to 1, brightness and
		/// contrast to 0, grid lines are removed and the panels are closed. Raw mode is left if
		/// available, and markers, rotation, flip and the display mode are always reset. In
		/// playback with a current source pointer, setPicture redraws the image.
		/// </summary>
		public void ResetSettings(bool resetAll)
		{
			//reset zoom
			zoomSLD.Value = 1.0;
			updateZoom();

			if (resetAll)
			{
				//reset color balancing controls
				SetBayerFactors(1, 1, 1);

				//reset gamma
				SetGammaFactors(1, 1, 1);

				//reset brightness/contrast
				contrastSLD.Value = 0.0;
				UpdateContrast();
				brightnessSLD.Value = 0.0;
				UpdateBrightness();

				//remove Gridlines
				disableGridLines();

				//close open control rows
				closeFeatureRow();
				updateFeatureRowHeight();
			}

			//leave raw mode
			if (_rawModeAvailable)
			{
				setRawModeActive(false);
			}

			//reset image markers
			removeAllImageMarkers();

			//reset rotation
			FitToWindow(true, false);
			setCurrentDisplayRotation(0);
			closeFlipPopupWindow();
			_currentFlipDirection = 0;

			//go back to PREVIEW mode
			DisplayMode = _displayMode;

			if (_displayMode == Mode.PLAYBACK && _currentSourcePointer != IntPtr.Zero)
			{
				setPicture(_currentSourcePointer, 0);
			}
		}

		/// <summary>
		/// The revert button performs the full reset, including colour balance, gamma, brightness
		/// and contrast.
		/// </summary>
		private void revertSettingsBtn_Click(object sender, RoutedEventArgs e)
		{
			ResetSettings(true);
		}

		private void enableImageReset(bool value)
		{
			revertSettingsBtn.IsEnabled = value;
		}

		/// <summary>
		/// Turn left, turn right and flip are switched together. rawModeActive locks them with
		/// false.
		/// </summary>
		private void enableImageRotation(bool value)
		{
			turnLeftBtn.IsEnabled = value;
			turnRightBtn.IsEnabled = value;
			flipBtn.IsEnabled = value;
		}

		private void enableHistogramms(bool value)
		{
			histogramBtn.IsEnabled = value;
		}
		#endregion
	}
	#endregion
}
