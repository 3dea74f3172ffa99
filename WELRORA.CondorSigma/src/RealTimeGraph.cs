/*
 * Draws the force reader's raw count as a scrolling line in a SparkLine. An idle-priority
 * DispatcherTimer samples every 250 ms into a buffer of 240 values bound as the chart's source.
 * Init fills that buffer, placing the ADC minimum and maximum in its first two slots, which the
 * tick never removes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Syncfusion.Windows.Chart;
using System.Windows.Shapes;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;


namespace WELRORA.CondorSigma
{
	public class RealTimeGraph
	{
		private int graphBufferSize = 240;
		private int graphWidth = 500;
		/// <summary>
		/// The first two slots hold MinADCount and MaxADCount so the plotted range always spans the
		/// full ADC range.
		/// </summary>
		private int nrOfElementsReservedForTrickForMinMax = 2;
		private ObservableCollection<double> graphbuffer = new ObservableCollection<double>();

		private SparkLine realtimeGraph;

		private DispatcherTimer graphtimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
		private double adclevellimit;

		private readonly IForceReaderExtended forceReader;

		private bool useTrickToPreventAutoScalingByPresettingMinMax = true;
		private bool useTrickForScreenUpdate = true;

		public RealTimeGraph(IForceReaderExtended forceReader)
		{
			this.forceReader = forceReader;
		}

		internal UIElement GetRealTimeGraph(int height, bool big)
		{
			UIElement result = GetRealTimeGraphWithFrame(height, big);

			graphtimer.Interval = TimeSpan.FromMilliseconds(250);
			graphtimer.Tick += graphtimer_Tick;
			graphtimer.Start();

			return result;
		}

		private UIElement GetRealTimeGraphWithFrame(int height, bool big)
		{
			Rectangle frame = new Rectangle
			{
				Fill = new SolidColorBrush(Color.FromArgb(255, 168, 168, 168)),
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Height = height,
				Width = 1 + nrOfElementsReservedForTrickForMinMax * (int)Math.Ceiling((double)graphWidth / (double)graphBufferSize)
			};

			Grid result = new Grid() { Width = graphWidth, Height = height, Background = Brushes.White };
			result.Children.Add(GetSparkLine(height));

			if (useTrickToPreventAutoScalingByPresettingMinMax)
			{
				result.Children.Add(frame);
			}

			return result;
		}

		private UIElement GetSparkLine(int height)
		{
			realtimeGraph = new SparkLine()
			{
				SparkLineType = SparkLineTypes.Line,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				ItemsSource = graphbuffer,
				Height = height,
				Background = Brushes.White
			};

			realtimeGraph.VerticalAxisMaximumValue = (double)forceReader.MaxADCount;
			realtimeGraph.VerticalAxisMinimumValue = (double)forceReader.MinADCount;

			return realtimeGraph;
		}

		void graphtimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (useTrickForScreenUpdate)
				{
					// Detaching and reattaching ItemsSource around the change makes the chart take
					// up the new contents.
					realtimeGraph.ItemsSource = null;					
				}

				if (graphbuffer.Count == graphBufferSize)
				{
					// Once full, the oldest real sample at index 2 is dropped, keeping the length
					// at 240 and the pinned pair in place.
					graphbuffer.RemoveAt(nrOfElementsReservedForTrickForMinMax);
				}

				double forceCounts = forceReader.CurrentForceCountUnNulled;

				if (useTrickToPreventAutoScalingByPresettingMinMax)
				{
					graphbuffer.Add(forceCounts);	

					if (useTrickForScreenUpdate)
					{
						realtimeGraph.ItemsSource = graphbuffer;
					}
				}
				else
				{
					graphbuffer.Add(forceCounts);
					if (useTrickForScreenUpdate)
					{
						realtimeGraph.ItemsSource = graphbuffer;					
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
				// Any error stops sampling so the same failure is not reported every tick.
				graphtimer.Stop();
			}
		}

		internal void Init()
		{			
			graphbuffer.Clear();

			if (useTrickToPreventAutoScalingByPresettingMinMax)
			{
				adclevellimit = (forceReader.MaxADCount - forceReader.MinADCount)/2;

				graphbuffer.Add((double)forceReader.MinADCount);
				graphbuffer.Add((double)forceReader.MaxADCount);
			}

			// Pads with zeros up to the buffer size, so the line starts flat and scrolls in from
			// the right.
			for (int i = nrOfElementsReservedForTrickForMinMax; i < graphBufferSize; i++)
			{
				graphbuffer.Add(0);
			}
		}
	}
}
