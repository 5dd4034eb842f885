/*
 * Draws either a 256-bin intensity histogram or a line chart of byte samples inside drawPanel, and
 * fills the labels below it with count, min, max and mean. Callers pick the chart kind with
 * setMode, then pass data through setHistogramData or setLineData. Both compute the statistics,
 * rebuild the cached PathFigure segments only when their cached key (length, colour selection,
 * mode) differs, and finish by calling drawLine. drawLine only moves the points of existing
 * LineSegments to fit the panel's current size, so a resize just calls it again. Colour combo
 * changes are stored in fields and reported through events; they show on the next set call.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

using System.Windows.Media;

namespace HistogramControl
{
	/// <summary>
	/// histogram.xaml の相互作用ロジック
	/// </summary>
	public partial class Histogram : UserControl
	{
		//ラインチャート側で境界線などの線に使用する変数
		double _lineInterval;
		/// <summary>
		/// Pixels per sample horizontally and per value unit vertically, recomputed by drawLine and
		/// reused by the mouse-move handler to map the cursor back to an index.
		/// </summary>
		double _heightInterval;

		/// <summary>
		/// Number of interleaved series drawLine reads: 3 for the all-channel RGB line chart, 1
		/// otherwise; it is also the stride through _usedLineData.
		/// </summary>
		int _numberOfLines;
		/// <summary>
		/// Cache key for the segment lists; -1 never matches a real length, so the first set call
		/// always builds segments.
		/// </summary>
		int _lastDataLength = -1;
		int _lastLineSelection = -1;
		int _lastSelectedMode = -1;

		//描画サイズ
		int _dataLength;
		/// <summary>
		/// _maxHeight is the value drawn at the top edge and _maxWidth the sample count spanning
		/// the width; _drawLength is how many steps each figure draws.
		/// </summary>
		int _maxHeight;
		int _maxWidth;
		int _drawLength;

		//描画データ
		byte[] _usedLineData;
		/// <summary>
		/// Allocated only by setMode(Type.HISTOGRAM), so setHistogramData needs that call first.
		/// </summary>
		int[] _usedHistogramData;

		//描画モード
		public enum Mode
		{
			GRAY,COLOR
		}

		//タイプ
		public enum Type
		{
			LINE,
			HISTOGRAM
		}
		/// <summary>
		/// Defaults to LINE, the first enum member, until setMode is called.
		/// </summary>
		Type _currentType;

		//カラーセレクタ
		int _currentHistogramColorSelection;
		/// <summary>
		/// Combo indexes cached by the SelectionChanged handlers; both start at 0.
		/// </summary>
		int _currentLineColorSelection;

		/// <summary>
		/// Each geometry wraps one figure; all three are used for R/G/B lines, and only the first
		/// for gray, single-channel and histogram drawing.
		/// </summary>
		PathGeometry pathGeometry1 = new PathGeometry();
		PathGeometry pathGeometry2 = new PathGeometry();
		PathGeometry pathGeometry3 = new PathGeometry();

		PathFigure figure1 = new PathFigure();
		PathFigure figure2 = new PathFigure();
		PathFigure figure3 = new PathFigure();

		//初期化中かどうか
		bool _init;

		public Histogram()
		{
			// Guards the combo handlers so that any SelectionChanged raised while
			// InitializeComponent runs is ignored.
			_init = true;

			InitializeComponent();

			_usedLineData = null;
			_usedHistogramData = null;

			pathGeometry1.Figures.Add(figure1);
			pathGeometry2.Figures.Add(figure2);
			pathGeometry3.Figures.Add(figure3);

			// Thin strokes keep adjacent steps legible when many samples share few pixels.
			currentDrawing1.StrokeThickness = 0.5;
			currentDrawing2.StrokeThickness = 0.5;
			currentDrawing3.StrokeThickness = 0.5;

			// Start in the gray layout: colour row hidden and a 60-pixel info row.
			colorSP.Visibility = Visibility.Collapsed;

			infoRow.Height = new GridLength(60);

			_init = false;
		}

		//モード設定
		public void setMode(Type usedType)
		{
			// Clearing the length key makes the next set call rebuild segments for the new figure
			// style.
			_currentType = usedType;
			// Both modes share the segment cache, so a mode switch rebuilds the figure.
			_lastDataLength = -1;

			if (_currentType == Type.HISTOGRAM)
			{
				// A fresh 256-entry array is allocated on every call, discarding earlier counts.
				_usedHistogramData = new int[256];
				lineColorTypeCombo.Visibility = Visibility.Collapsed;
				histogramColorTypeCombo.Visibility = Visibility.Visible;
			}
			else{
				lineColorTypeCombo.Visibility = Visibility.Visible;
				histogramColorTypeCombo.Visibility = Visibility.Collapsed;
			}
		}

		//ヒストグラムを設定
		public void setHistogramData(int[] lineData, int dataLength, Mode mode)
		{
			// Clamp so the segment count never exceeds the supplied data; the statistics below
			// still read lineData[0..255], so the array needs at least 256 entries.
			if (dataLength > lineData.Length)
			{
				dataLength = lineData.Length;
			}

			// Grid lines belong to the line chart only.
			gridLine1.Visibility = Visibility.Collapsed;
			gridLine2.Visibility = Visibility.Collapsed;
			gridLine3.Visibility = Visibility.Collapsed;

			//ブラシを入れ込む
			currentDrawing1.Fill = Brushes.Black;
			currentDrawing2.Fill = Brushes.Black;
			currentDrawing3.Fill = Brushes.Black;

			currentDrawing1.Stroke = Brushes.Black;
			currentDrawing2.Stroke = Brushes.Black;
			currentDrawing3.Stroke = Brushes.Black;

			//描画線が前回と違う場合、セグメントを更新
			if (_lastDataLength != dataLength)
			{

				//全部のセグメントをクリアする
				figure1.Segments.Clear();
				figure2.Segments.Clear();
				figure3.Segments.Clear();

				// Histogram segments are cached by length only; colour changes reuse them.
				_lastDataLength = dataLength;

				Point point = new Point();

				//1つ目の線
				figure1.IsClosed = true;
				// Closed and filled so the area under the steps is painted with Fill.
				figure1.IsFilled = true;

				// dataLength*2 segments hold the two points per bin and one extra closes at the
				// bottom-right corner: 256 bins give 513 segments.
				for (int i = 0; i < (dataLength * 2); i++)
				{
					LineSegment linesegment = new LineSegment(point, true);
					figure1.Segments.Add(linesegment);
				}

				LineSegment linesegment2 = new LineSegment(point, true);
				figure1.Segments.Add(linesegment2);

			}

			//モノクロ
			if (mode == Mode.GRAY)
			{
				colorSP.Visibility = Visibility.Collapsed;
				infoRow.Height = new GridLength(60);

				_dataLength = dataLength;
				// The histogram always draws 256 bins whatever dataLength is; drawLine skips
				// points past the segment count.
				_drawLength = 256;

				//文字部分を計算
				double mean = 0;

				int max = 0;
				int min = 0;
				int numberofpixel = 0;

				// Tracks the tallest bin, the total count and the index-weighted sum, while
				// copying counts into the control's own array.
				for (int i = 0; i < 256; i++)
				{
					if (lineData[i] > max)
					{
						max = lineData[i];
					}

					numberofpixel += lineData[i];
					mean += (double)lineData[i] * i;

					_usedHistogramData[i] = lineData[i];
				}

				// Lowest and highest bins with a nonzero count; both stay 0 when every bin is
				// empty.
				int firstIndex = 0;
				int lastIndex = 0;
				for (int i = 0; i < 256; i++)
				{
					if (_usedHistogramData[i] > 0)
					{
						firstIndex = i;
						break;
					}
				}

				for (int i = 255; i >= 0; i--)
				{
					if (_usedHistogramData[i] > 0)
					{
						lastIndex = i;
						break;
					}
				}

				// Count-weighted mean bin index: 2 pixels at bin 10 and 2 at bin 30 give (20+60)/4
				// = 20. With a zero total this is 0/0, which is NaN in double arithmetic.
				mean /= numberofpixel;

				BottomLeftLB.Content = 0;
				BottomRightLB.Content = 255;

				leftTopLB.Content = String.Format("{0:#######}", (max + 10));

				leftBottomLB.Content = 0;
					
				// Ten units of headroom above the tallest bin: max 990 puts 1000 at the top edge
				// and in the label.
				_maxHeight = max + 10;
				_maxWidth = 256;

				CountLB.Content = numberofpixel;
				MinLB.Content = firstIndex;
				MaxLB.Content = lastIndex;
				MeanLB.Content = String.Format("{0:0.00}", mean);
			}
			//カラー画像
			else
			{
				// Same statistics as the gray branch, plus a colour-coded fill chosen by the
				// histogram combo.
				colorSP.Visibility = Visibility.Visible;
				infoRow.Height = new GridLength(80);

				_dataLength = dataLength;
				_drawLength = 256;

				int max = 0;
				double mean = 0;
				int numberofpixel = 0;


				for (int i = 0; i < 256; i++)
				{
					if (lineData[i] > max)
					{
						max = lineData[i];
					}

					numberofpixel += lineData[i];
					mean += (double)lineData[i] * i;

					_usedHistogramData[i] = lineData[i];
				}

				int firstIndex = 0;
				int lastIndex = 0;
				for (int i = 0; i < 256; i++)
				{
					if (_usedHistogramData[i] > 0)
					{
						firstIndex = i;
						break;
					}
				}

				for (int i = 255; i >= 0; i--)
				{
					if (_usedHistogramData[i] > 0)
					{
						lastIndex = i;
						break;
					}
				}

				// Indexes 0 to 3 map to black, red, green and blue; any other index keeps the
				// black set at the top of the method.
				if (_currentHistogramColorSelection == 0)
				{
					currentDrawing1.Fill = Brushes.Black;
					currentDrawing1.Stroke = Brushes.Black;
				}
				else if (_currentHistogramColorSelection == 1)
				{
					currentDrawing1.Fill = Brushes.Red;
					currentDrawing1.Stroke = Brushes.Red;
				}
				else if (_currentHistogramColorSelection == 2)
				{
					currentDrawing1.Fill = Brushes.Green;
					currentDrawing1.Stroke = Brushes.Green;
				}
				else if (_currentHistogramColorSelection == 3)
				{
					currentDrawing1.Fill = Brushes.Blue;
					currentDrawing1.Stroke = Brushes.Blue;
				}

				mean /= numberofpixel;


				BottomLeftLB.Content = 0;
				BottomRightLB.Content = 255;

				leftTopLB.Content = String.Format("{0:#######}", (max + 10));

				leftBottomLB.Content = 0;

				_maxHeight = max + 10;
				_maxWidth = 256;

				CountLB.Content = numberofpixel;
				MinLB.Content = firstIndex;
				MaxLB.Content = lastIndex;
				MeanLB.Content = String.Format("{0:0.00}", mean);
			}

			// Statistics and segments are ready; drawLine positions the points.
			drawLine();
		}

		//ラインチャートを設定
		public void setLineData(byte[] lineData, int dataLength, Mode mode)
		{
			// Clamp so sample loops never read past the buffer.
			if (dataLength > lineData.Length)
			{
				dataLength = lineData.Length;
			}

			//ブラシを入れ込む
			currentDrawing1.Fill = Brushes.Black;
			currentDrawing2.Fill = Brushes.Black;
			currentDrawing3.Fill = Brushes.Black;

			currentDrawing1.Stroke = Brushes.Black;
			currentDrawing2.Stroke = Brushes.Black;
			currentDrawing3.Stroke = Brushes.Black;

			// Line charts show the three quarter-height grid lines that histograms hide.
			gridLine1.Visibility = Visibility.Visible;
			gridLine2.Visibility = Visibility.Visible;
			gridLine3.Visibility = Visibility.Visible;

			if (mode == Mode.GRAY)
			{

				// Gray data is one series read with stride 1.
				_numberOfLines = 1;

				colorSP.Visibility = Visibility.Collapsed;
				infoRow.Height = new GridLength(60);

				_dataLength = dataLength;
				// Byte values span 0–255, so 255 maps to the top edge.
				_maxHeight = 255;
				_maxWidth = _dataLength;
				_drawLength = _dataLength;
				_usedLineData = lineData;

				//描画線が前回と違う場合、セグメントを更新
				if (_lastDataLength != _drawLength || _lastLineSelection != _currentLineColorSelection || _lastSelectedMode != (int)mode)
				{

					//全部のセグメントをクリアする
					figure1.Segments.Clear();
					figure2.Segments.Clear();
					figure3.Segments.Clear();

					// Record the key so later calls with the same length, selection and mode reuse
					// the segments.
					_lastDataLength = _drawLength;
					_lastLineSelection = _currentLineColorSelection;
					_lastSelectedMode = (int)mode;

					Point point = new Point();

					//1つ目の線
					figure1.IsClosed = false;
					// Open, unfilled polyline.
					figure1.IsFilled = false;

					// The first sample uses StartPoint plus one segment and each later sample two,
					// so n samples need 2n-1 segments: 100 samples give 199.
					for (int i = 0; i < (_lastDataLength * 2 - 1); i++)
					{
					
							LineSegment linesegment = new LineSegment(point, true);
							figure1.Segments.Add(linesegment);
					}

				}

				//文字などの情報更新

				BottomLeftLB.Content = 0;
				BottomRightLB.Content = _dataLength - 1;

				leftTopLB.Content = 255;

				leftBottomLB.Content = 0;

				CountLB.Content = _dataLength;
				// Take limits min and max to the declared count, ignoring bytes beyond dataLength.
				MinLB.Content = (int)_usedLineData.Take(_dataLength).Min();
				MaxLB.Content = (int)_usedLineData.Take(_dataLength).Max();

				double mean = 0;

				for (int i = 0; i < _dataLength; i++)
				{

					mean += lineData[i];

				}

				// Arithmetic mean of the first _dataLength bytes.
				mean /= _dataLength;

				MeanLB.Content = String.Format("{0:0.00}", mean);
			}
			else
			{
				colorSP.Visibility = Visibility.Visible;
				infoRow.Height = new GridLength(80);

				//描画線が前回と違う場合、セグメントを更新
				if (_currentLineColorSelection == 0)
				{
					// Selection 0 treats the buffer as interleaved RGB triples, so each channel
					// has a third of the bytes: 300 bytes give 100 points per channel.
					_dataLength = dataLength;
					_maxHeight = 255;
					_maxWidth = _dataLength / 3;
					_drawLength = _dataLength / 3;

					//描画線が前回と違う場合、セグメントを更新
					if (_lastDataLength != _drawLength || _lastLineSelection != _currentLineColorSelection || _lastSelectedMode != (int)mode)
					{

						//全部のセグメントをクリアする
						figure1.Segments.Clear();
						figure2.Segments.Clear();
						figure3.Segments.Clear();

						//1つ目の線
						figure1.IsClosed = false;
						figure1.IsFilled = false;
						//2つ目の線
						figure2.IsClosed = false;
						figure2.IsFilled = false;
						//3つ目の線
						figure3.IsClosed = false;
						figure3.IsFilled = false;

						_lastDataLength = _drawLength;
						_lastLineSelection = _currentLineColorSelection;
						_lastSelectedMode = (int)mode;

						Point point = new Point();
						// All three figures get 2n-1 segments each, one per channel.
						for (int i = 0; i < (_lastDataLength * 2 - 1); i++)
						{
							LineSegment linesegment = new LineSegment(point, true);
							figure1.Segments.Add(linesegment);

							LineSegment linesegment2 = new LineSegment(point, true);
							figure2.Segments.Add(linesegment2);

							LineSegment linesegment3 = new LineSegment(point, true);
							figure3.Segments.Add(linesegment3);
						}
					}
				}
				else
				{
					// Selections 1–4 draw the whole buffer as one series, so its length is the
					// full dataLength.
					_dataLength = dataLength;
					_maxHeight = 255;
					_maxWidth = _dataLength;
					_drawLength = _dataLength;

					//描画線が前回と違う場合、セグメントを更新
					if (_lastDataLength != _drawLength || _lastLineSelection != _currentLineColorSelection)
					{

						//全部のセグメントをクリアする
						figure1.Segments.Clear();
						figure2.Segments.Clear();
						figure3.Segments.Clear();

						figure1.IsClosed = false;
						figure1.IsFilled = false;

						_lastDataLength = _drawLength;
						_lastLineSelection = _currentLineColorSelection;
						Point point = new Point();
						for (int i = 0; i < (_lastDataLength * 2 - 1); i++)
						{
							LineSegment linesegment = new LineSegment(point, true);
							figure1.Segments.Add(linesegment);
						}
					}
				}

				// Default single series; the all-channel branch below raises it to 3.
				_numberOfLines = 1;
				_usedLineData = lineData;

				double mean = 0;


				//カラーから線を選んだとき
				if (_currentLineColorSelection == 0)
				{
					// Channel order in each triple is red, green, blue, matching figures 1, 2, 3.
					currentDrawing1.Stroke = Brushes.Red;
					currentDrawing2.Stroke = Brushes.Green;
					currentDrawing3.Stroke = Brushes.Blue;

					double meanR = 0;
					double meanG = 0;
					double meanB = 0;

					_numberOfLines = 3;
					int minR = 255;
					int maxR = 0;
					int minG = 255;
					int maxG = 0;
					int minB = 255;
					int maxB = 0;

					// Stride 3 visits one triple per pass: i is red, i+1 green, i+2 blue.
					for (int i = 0; i < _dataLength; i+=3)
					{
						meanR += _usedLineData[i];
						if (_usedLineData[i] < minR)
						{
							minR = _usedLineData[i];
						}
						if (_usedLineData[i] > maxR)
						{
							maxR = _usedLineData[i];
						}

						meanG += _usedLineData[i + 1];
						if (_usedLineData[i + 1] < minG)
						{
							minG = _usedLineData[i + 1];
						}
						if (_usedLineData[i + 1] > maxG)
						{
							maxG = _usedLineData[i + 1];
						}

						meanB += _usedLineData[i + 2];
						if (_usedLineData[i + 2] < minB)
						{
							minB = _usedLineData[i + 2];
						}
						if (_usedLineData[i + 2] > maxB)
						{
							maxB = _usedLineData[i + 2];
						}
					}

					// Divides by the per-channel sample count, using integer division of the
					// length: 300 bytes give 100.
					meanR /= _dataLength / 3;
					meanG /= _dataLength / 3;
					meanB /= _dataLength / 3;

					CountLB.Content = _dataLength / 3;
					MinLB.Content = String.Format("R:{0:000} G:{1:000} B:{2:000}", minR, minG, minB);
					MaxLB.Content = String.Format("R:{0:000} G:{1:000} B:{2:000}", maxR, maxG, maxB);
					MeanLB.Content = String.Format("R:{0:0.00} G:{1:0.00} B:{2:0.00}", meanR, meanG, meanB);

					BottomLeftLB.Content = 0;
					// Right axis label is the last per-channel sample index.
					BottomRightLB.Content = _dataLength/3 - 1;
					leftTopLB.Content = 255;
					leftBottomLB.Content = 0;
				}
				else if (_currentLineColorSelection == 1)
				{
					// Red selection: the stroke turns red and statistics cover every byte in the
					// buffer.
					currentDrawing1.Stroke = Brushes.Red;

					int min = 255;
					int max = 0;
					for (int i = 0; i < _dataLength; i++)
					{
						if (_usedLineData[i] < min)
						{
							min = _usedLineData[i];
						}
						if (_usedLineData[i] > max)
						{
							max = _usedLineData[i];
						}

						mean += _usedLineData[i];
					}

					CountLB.Content = _dataLength;
					MinLB.Content = min;
					MaxLB.Content = max;

					mean /= _dataLength;

					MeanLB.Content = String.Format("{0:0.00}", mean);

					BottomLeftLB.Content = 0;
					BottomRightLB.Content = _dataLength - 1;
					leftTopLB.Content = 255;
					leftBottomLB.Content = 0;
				}

				else if (_currentLineColorSelection == 2)
				{
					// Green selection: same statistics as red with a green stroke.
					currentDrawing1.Stroke = Brushes.Green;

					int min = 255;
					int max = 0;
					for (int i = 0; i < _dataLength; i++)
					{
						if (_usedLineData[i] < min)
						{
							min = _usedLineData[i];
						}
						if (_usedLineData[i] > max)
						{
							max = _usedLineData[i];
						}

						mean += _usedLineData[i];
					}

					CountLB.Content = _dataLength;
					MinLB.Content = min;
					MaxLB.Content = max;

					mean /= _dataLength;

					MeanLB.Content = String.Format("{0:0.00}", mean);

					BottomLeftLB.Content = 0;
					BottomRightLB.Content = _dataLength - 1;
					leftTopLB.Content = 255;
					leftBottomLB.Content = 0;
				}
				else if (_currentLineColorSelection == 3)
				{
					// Blue selection: same statistics with a blue stroke.
					currentDrawing1.Stroke = Brushes.Blue;

					int min = 255;
					int max = 0;
					for (int i = 0; i < _dataLength; i++)
					{
						if (_usedLineData[i] < min)
						{
							min = _usedLineData[i];
						}
						if (_usedLineData[i] > max)
						{
							max = _usedLineData[i];
						}

						mean += _usedLineData[i];
					}

					CountLB.Content = _dataLength;
					MinLB.Content = min;
					MaxLB.Content = max;

					mean /= _dataLength;

					MeanLB.Content = String.Format("{0:0.00}", mean);

					BottomLeftLB.Content = 0;
					BottomRightLB.Content = _dataLength - 1;
					leftTopLB.Content = 255;
					leftBottomLB.Content = 0;
				}
				else if (_currentLineColorSelection == 4)
				{
					// Selection 4 keeps the black stroke set at the top and computes the same
					// statistics.
					int min = 255;
					int max = 0;
					for (int i = 0; i < _dataLength; i++)
					{
						if (_usedLineData[i] < min)
						{
							min = _usedLineData[i];
						}
						if (_usedLineData[i] > max)
						{
							max = _usedLineData[i];
						}

						mean += _usedLineData[i];
					}

					CountLB.Content = _dataLength;
					MinLB.Content = min;
					MaxLB.Content = max;

					mean /= _dataLength;

					MeanLB.Content = String.Format("{0:0.00}", mean);

					BottomLeftLB.Content = 0;
					BottomRightLB.Content = _dataLength - 1;
					leftTopLB.Content = 255;
					leftBottomLB.Content = 0;
				}
			}

			drawLine();
		}

		//ラインチャートのラインを描画
		public void drawLine()
		{
			// Line mode needs sample data; histogram mode below needs the bin array.
			if (_currentType == Type.LINE)
			{
				if (_usedLineData != null && _usedLineData.Length != 0)
				{
					// Grid lines sit at one, two and three quarters of the panel height.
					double h = drawPanel.ActualHeight / 4;

					gridLine1.X1 = 0;
					gridLine1.Y1 = h;
					gridLine1.X2 = drawPanel.ActualWidth;
					gridLine1.Y2 = h;

					gridLine2.X1 = 0;
					gridLine2.Y1 = h * 2;
					gridLine2.X2 = drawPanel.ActualWidth;
					gridLine2.Y2 = h * 2;

					gridLine3.X1 = 0;
					gridLine3.Y1 = h * 3;
					gridLine3.X2 = drawPanel.ActualWidth;
					gridLine3.Y2 = h * 3;


					// Width 512 with 256 samples gives 2 pixels per step.
					_lineInterval = drawPanel.ActualWidth / _maxWidth;
					_heightInterval = drawPanel.ActualHeight / _maxHeight;

					Point point1 = new Point();
					Point point2 = new Point();

					int readingIndex = 0;
					// Each pass picks a figure and a start offset j and then reads every
					// _numberOfLines-th byte, so in RGB mode figure2 reads bytes 1, 4, 7 and so
					// on.
					for (int j = 0; j < _numberOfLines; j++)
					{
						
						PathFigure usedFigure = null;
						switch (j)
						{
							case 0:
								
								usedFigure = figure1;
								readingIndex = 0;
								break;
							case 1:
								
								usedFigure = figure2;
								readingIndex = 1;
								break;
							case 2:
								
								usedFigure = figure3;
								readingIndex = 2;
								break;
						}

						double drawingPoint = 0;

						int segmentIndex = 0;
						// i only counts; each pass draws one flat step from x to x+_lineInterval
						// at the sample's height.
						for (int i = 0; i < _drawLength * 2; i += 2)
						{

							point1.X = drawingPoint;
							drawingPoint += _lineInterval;
							point2.X = drawingPoint;

							// Y is flipped so larger values sit higher: height 510 over 255 gives
							// 2 pixels per unit, and value 100 lands at y = 310.
							point1.Y = drawPanel.ActualHeight - _heightInterval * _usedLineData[readingIndex];
							point2.Y = drawPanel.ActualHeight - _heightInterval * _usedLineData[readingIndex];

							// The first sample sets StartPoint and fills one segment; later
							// samples fill two, a jump to the new level at x and then the flat
							// run.
							if (i == 0)
							{
								usedFigure.StartPoint = point1;
							
								// Bounds check keeps writes within the segments built by the last
								// set call.
								if (segmentIndex < usedFigure.Segments.Count)
								{
									((LineSegment)usedFigure.Segments[segmentIndex]).Point = point2;
								}

								segmentIndex++;
							}


							else
							{
								if (segmentIndex < usedFigure.Segments.Count)
								{
									((LineSegment)usedFigure.Segments[segmentIndex]).Point = point1;
								}
								segmentIndex++;
								if (segmentIndex < usedFigure.Segments.Count)
								{
									((LineSegment)usedFigure.Segments[segmentIndex]).Point = point2;
								}
								segmentIndex++;
							}

							readingIndex += _numberOfLines;
						}

						// Assigning the geometry to its Path shows the updated points.
						switch (j)
						{
							case 0:
								currentDrawing1.Data = pathGeometry1;
								break;
							case 1:
								currentDrawing2.Data = pathGeometry2;
								break;
							case 2:
								currentDrawing3.Data = pathGeometry3;
								break;
						}
					}
				}
			}
			else
			{
				if (_usedHistogramData != null && _usedHistogramData.Length != 0)
				{
					PathFigure usedFigure = figure1;

					//線の間隔
					_lineInterval = drawPanel.ActualWidth / _maxWidth;

					_heightInterval = drawPanel.ActualHeight / _maxHeight;

					Point point1 = new Point();
					Point point2 = new Point();

					// Starting at the bottom-left lets the closed, filled figure run down to the
					// baseline.
					usedFigure.StartPoint = new Point(0, drawPanel.ActualHeight);

					double drawingPoint = 0;

					int readingIndex = 0;
					int segmentIndex = 0;
					// Each bin writes two segments, its left and right top corners, into
					// consecutive slots.
					for (int i = 0; i < _drawLength * 2; i += 2)
					{

						point1.X = drawingPoint;
						drawingPoint += _lineInterval;
						point2.X = drawingPoint;

						point1.Y = drawPanel.ActualHeight - _heightInterval * _usedHistogramData[readingIndex];
						point2.Y = drawPanel.ActualHeight - _heightInterval * _usedHistogramData[readingIndex];

						//i == 0はいらない
						if (segmentIndex < usedFigure.Segments.Count)
						{
							((LineSegment)usedFigure.Segments[segmentIndex]).Point = point1;
						}
						segmentIndex++;
						if (segmentIndex < usedFigure.Segments.Count)
						{
							((LineSegment)usedFigure.Segments[segmentIndex]).Point = point2;
						}
						segmentIndex++;

						readingIndex += 1;
					}
					// The last slot is moved to the bottom-right corner, so closing the figure
					// returns along the baseline; with 513 segments the 256 bins fill slots 0–511
					// and slot 512 is the corner.
					if (usedFigure.Segments.Count > 0)
					{
						((LineSegment)usedFigure.Segments[usedFigure.Segments.Count - 1]).Point = new Point(drawPanel.ActualWidth, drawPanel.ActualHeight);
					}
					currentDrawing1.Data = pathGeometry1;
				}
			}
		}


		//キャンバスのサイズが変更されたときの処理
		private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			//ラインをかき直す
			drawLine();
		}


		//ドラッグしたとき
		private void drawPanel_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (_currentType == Type.LINE)
			{
				if (_usedLineData != null && _usedLineData.Length != 0)
				{
					Point pt = e.GetPosition(drawPanel);

					// Maps the cursor back to a sample index with the last drawn spacing: x = 101
					// at 2 pixels per step gives 50.
					int tmpX = (int)(pt.X / _lineInterval);
					int tmpY = 0;

					// Positions right of the data clear the readout instead of indexing past the
					// array.
					if (tmpX < _usedLineData.Length)
					{
						tmpY = _usedLineData[tmpX];

						infoLB.Content = "x:" + tmpX + " y:" + tmpY;
					}
					else
					{
						infoLB.Content = "";
					}
				}
			}
			else
			{
				if (_usedHistogramData != null && _usedHistogramData.Length != 0)
				{
					Point pt = e.GetPosition(drawPanel);

					int tmpX = (int)(pt.X / _lineInterval);
					int tmpY = 0;

					if (tmpX < _usedHistogramData.Length)
					{
						tmpY = _usedHistogramData[tmpX];

						infoLB.Content = "x:" + tmpX + " y:" + tmpY;
					}
					else
					{
						infoLB.Content = "";
					}
				}
			}
		}

		//マウスがキャンバスから出た時
		private void drawPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Clear the readout when the cursor leaves the drawing area.
			infoLB.Content = "";
		}

		//ヒストグラムをリセットしたときの挙動を変更できるように
		public event EventHandler<EventArgs> resetHistogram;
		private void resetBtn_Click(object sender, RoutedEventArgs e)
		{
			// Resetting is left to the subscriber; the control itself keeps its data.
			if (resetHistogram != null)
			{
				resetHistogram(this, EventArgs.Empty);
			}
		}

		//ヒストグラムの色選択が変更されたとき
		public event EventHandler<HistogramChangedArgs> histogramTypeChanged;
		private void histogramColorTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignore changes raised during construction.
			if (_init == false)
			{
				_currentHistogramColorSelection = histogramColorTypeCombo.SelectedIndex;

				if (histogramTypeChanged != null)
				{
					// The combo index is cast directly to the selection enum, and the sender
					// passed is null.
					histogramTypeChanged(null, new HistogramChangedArgs((HistogramChangedArgs.HistogramSelection)_currentHistogramColorSelection));
				}
			}
		}

		//ラインチャートの色選択が変更されたとき
		public event EventHandler<LineChangedArgs> lineTypeChanged;
		private void lineColorTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_init == false)
			{
				// The stored index takes effect on the next setLineData call, not here.
				_currentLineColorSelection = lineColorTypeCombo.SelectedIndex;

				if (lineTypeChanged != null)
				{
					lineTypeChanged(null, new LineChangedArgs((LineChangedArgs.LineSelection)_currentLineColorSelection));
				}
			}
		}

		//現在ヒストグラムで選択されているカラーの取得
		public int getCurrentSelectedHistogramColorType()
		{
			// Reads the combo directly rather than the cached field.
			return histogramColorTypeCombo.SelectedIndex;
		}

		//現在ラインチャートで選択されているカラーの取得
		public int getCurrentSelectedLineColorType()
		{
			return lineColorTypeCombo.SelectedIndex;
		}

	}
}
