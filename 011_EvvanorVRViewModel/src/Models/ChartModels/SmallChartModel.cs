/*
 * Builds small OxyPlot chart view models for workout statistics. A static factory maps each
 * Statistic's category and type to one concrete subclass, and two parallel switches give the first
 * and last time point that kind of chart shows. The constructor sets a fixed order: store the
 * statistic, build the plot model (axes, then the subclass's data points through addDatapoints,
 * then pause annotations), create a controller with the left button unbound, and finally build and
 * draw the summary. Static group helpers then make a list of charts share one Y range and one time
 * range.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
	public abstract class SmallChartModel: ObservableObject
	{
		/// <summary>
		/// Presentation kind that the Type property picks for a chart.
		/// </summary>
		public enum SmallChartTypes
		{
			Chart,
			Value,
			ValueAndLink
		}

		/// <summary>
		/// Internal key chosen by getSmallChartModelType and read by three switches; a new value
		/// needs a case in each, otherwise it falls to the end-value-only class and
		/// MinValue/MaxValue time bounds.
		/// </summary>
		private enum SmallChartModelTypes
		{
			SmallBalanceChartModel,
			SmallBarChartModel,
			SmallECGChartModel,
			SmallEndValueOnlyChartModel,
			SmallEventBarTimeChartModel,
			SmallLineAreaChartModel,
			SmallBalanceDeviationChartModel,
			SmallLineAreaDeviationChartModel,
			SmallGoNoGoChartModel,
			SmallStringChartModel,
			SmallColorBarChartModel
		}

		protected IDialogService dialogService;
		protected PlotModel _smallPlotModel;
		protected SmallChartSummary _smallChartSummary;

		public SmallChartSummary SmallChartSummary
		{
			get
			{
				return _smallChartSummary;
			}
		}

		/// <summary>
		/// Called from generatePlotModel during the base constructor, so subclass constructor
		/// bodies have not run yet when it executes; it can rely only on Statistic, the axes
		/// already in plotmodel and values set by field initializers.
		/// </summary>
		protected abstract void addDatapoints(PlotModel plotmodel);

		private bool _isPlotManipulationEnabled = false;

		private bool _isPlotMouseWheelEnabled = false;

		/// <summary>
		/// Builds a chart from the last statistic of the first therapeutic task of the fake workout
		/// report, with manipulation and mouse wheel both on.
		/// </summary>
		public static SmallChartModel Fake()
		{
			return SmallChartModel.GetSmallChartInstance(WorkoutReportViewModel.Fake().Model.WorkoutReport.TherapeuticTasks.First().Statistics.LastOrDefault(), true, true);
		}

		/// <summary>
		/// Returns an empty list for empty input. Whether multi-charts are used is decided only
		/// from the first statistic's TherapeuticTaskResults, and then the whole list goes to
		/// MultiChartModel; otherwise there is one chart per statistic in input order.
		/// </summary>
		public static List<SmallChartModel> GetSmallCharts(List<Statistic> statistics, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
		{
			List<SmallChartModel> smallChartModels = new List<SmallChartModel>();

			if (!statistics.Any())
			{
				return smallChartModels;
			}

			if (MultiChartModel.ContainsMultiChartStatistics(statistics.First().TherapeuticTaskResults))
			{
					smallChartModels = MultiChartModel.GetChartsForMultiChartsTask(statistics, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
			}
			else
			{
				foreach (Statistic stat in statistics)
				{
					smallChartModels.Add(SmallChartModel.GetSmallChartInstance(stat, isPlotManipulationEnabled, isPlotMouseWheelEnabled));
				}
			}

			return smallChartModels;
		}

		/// <summary>
		/// Any key without its own case gets the end-value-only chart.
		/// </summary>
		public static SmallChartModel GetSmallChartInstance(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
		{
			switch (getSmallChartModelType(statistic))
			{
				case SmallChartModelTypes.SmallBalanceChartModel:
					return new SmallBalanceChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallBarChartModel:
					return new SmallBarChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallECGChartModel:
					return new SmallECGChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallEndValueOnlyChartModel:
					return new SmallEndValueOnlyChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallEventBarTimeChartModel:
					return new SmallEventBarTimeChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallLineAreaChartModel:
					return new SmallLineAreaChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallBalanceDeviationChartModel:
					return new SmallBalanceDeviationChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallLineAreaDeviationChartModel:
					return new SmallLineAreaDeviationChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallGoNoGoChartModel:
					return new SmallGoNoGoChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallStringChartModel:
					return new SmallStringChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				case SmallChartModelTypes.SmallColorBarChartModel:
					return new SmallColorBarChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
				default:
					return new SmallEndValueOnlyChartModel(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
			}
		}

		/// <summary>
		/// Time at which the matching chart kind starts: balance and bar charts use the statistic's
		/// start time, ECG, line-area and line-area-deviation use their first data point, and the
		/// value-only, string and color-bar kinds return ChartFirstPoints.MinValue().
		/// </summary>
		public static DateTime FirstPointInSmallChart(Statistic statistic)
		{
			switch (getSmallChartModelType(statistic))
			{
				case SmallChartModelTypes.SmallBalanceChartModel:
					return ChartFirstPoints.StatisticTimeStartedOrMinValue(statistic);
				case SmallChartModelTypes.SmallBarChartModel:
					return ChartFirstPoints.StatisticTimeStartedOrMinValue(statistic);
				case SmallChartModelTypes.SmallECGChartModel:
					return ChartFirstPoints.FirstPointOrMinValue(statistic);
				case SmallChartModelTypes.SmallEndValueOnlyChartModel:
					return ChartFirstPoints.MinValue();
				case SmallChartModelTypes.SmallEventBarTimeChartModel:
					return ChartFirstPoints.StatisticTimeStarted(statistic);
				case SmallChartModelTypes.SmallLineAreaChartModel:
					return ChartFirstPoints.FirstPointOrMinValue(statistic);
				case SmallChartModelTypes.SmallBalanceDeviationChartModel:
					return SmallBalanceDeviationChartModel.FirstPointInSmallChart(statistic);
				case SmallChartModelTypes.SmallLineAreaDeviationChartModel:
					return ChartFirstPoints.FirstPointOrMinValue(statistic);
				case SmallChartModelTypes.SmallGoNoGoChartModel:
					return SmallGoNoGoChartModel.FirstPointInSmallChart(statistic);
				case SmallChartModelTypes.SmallStringChartModel:
					return ChartFirstPoints.MinValue();
				case SmallChartModelTypes.SmallColorBarChartModel:
					return ChartFirstPoints.MinValue();
				default:
					return ChartFirstPoints.MinValue();
			}
		}

		/// <summary>
		/// Counterpart of FirstPointInSmallChart; event-bar charts end at the statistic's end time,
		/// the data-series kinds at their last point, and the value-only kinds at
		/// ChartLastPoints.MaxValue().
		/// </summary>
		public static DateTime LastPointInSmallChart(Statistic statistic)
		{
			switch (getSmallChartModelType(statistic))
			{
				case SmallChartModelTypes.SmallBalanceChartModel:
					return ChartLastPoints.LastPointOrMaxValue(statistic);
				case SmallChartModelTypes.SmallBarChartModel:
					return ChartLastPoints.LastPointOrMaxValue(statistic);
				case SmallChartModelTypes.SmallECGChartModel:
					return ChartLastPoints.LastPointOrMaxValue(statistic);
				case SmallChartModelTypes.SmallEndValueOnlyChartModel:
					return ChartLastPoints.MaxValue();
				case SmallChartModelTypes.SmallEventBarTimeChartModel:
					return ChartLastPoints.StatisticTimeTo(statistic);
				case SmallChartModelTypes.SmallLineAreaChartModel:
					return ChartLastPoints.LastPointOrMaxValue(statistic);
				case SmallChartModelTypes.SmallBalanceDeviationChartModel:
					return ChartLastPoints.LastPointOrMaxValue(statistic);
				case SmallChartModelTypes.SmallLineAreaDeviationChartModel:
					return ChartLastPoints.LastPointOrMaxValue(statistic);
				case SmallChartModelTypes.SmallGoNoGoChartModel:
					return SmallGoNoGoChartModel.LastPointInSmallChart(statistic);
				case SmallChartModelTypes.SmallStringChartModel:
					return ChartLastPoints.MaxValue();
				case SmallChartModelTypes.SmallColorBarChartModel:
					return ChartLastPoints.MaxValue();
				default:
					return ChartLastPoints.MaxValue();

			}
		}


		/// <summary>
		/// Gives every chart in the group the same Y range and step. If any chart has no Y axis
		/// (for example after generatePlotModel fell back to an empty PlotModel), the whole group
		/// is left unchanged.
		/// </summary>
		public static void AdjustYAxisInPlotGroup(List<SmallChartModel> smallChartModels)
		{
			if (smallChartModels.Any(schm => schm.YAxis == null))
			{
				return;
			}

			// Widest range across the group and its largest major step.
			double max = smallChartModels.Max(schm => schm.YAxis.Maximum);
			double min = smallChartModels.Min(schm => schm.YAxis.Minimum);
			double newStep = smallChartModels.Max(schm => schm.YAxis.MajorStep);

			// True when the range crosses zero (one bound strictly positive, the other strictly
			// negative) or any statistic is listed as zero-centered. The range is then made
			// symmetric with one step per side: min -3, max 5 gives step 5 and min -5; min -8, max
			// 2 gives step 8 and max 8.
			if ((!(max >= 0 && min >= 0) && !(max <= 0 && min <= 0)) || smallChartModels.Any(schm => isStatisticZeroCentered(schm.Statistic)))
			{
				newStep = Math.Max(Math.Abs(min), Math.Abs(max));

				if (Math.Abs(min) > Math.Abs(max))
				{
					max = -min;
				}
				else
				{
					min = -max;
				}
			}

			// Rectangle annotations are stretched to the new range as well, so they keep covering
			// the full plot height.
			foreach (SmallChartModel schm in smallChartModels)
			{
				schm.YAxis.Maximum = max;
				schm.YAxis.Minimum = min;
				schm.YAxis.MajorStep = newStep;

				AdjustRectangleAnnotations(schm, min, max);
			}
		}

		/// <summary>
		/// Sets every chart's X axis to the same bounds, converted to OxyPlot's double form for
		/// dates.
		/// </summary>
		public static void AdjustDateTimeAxisInPlotGroup(List<SmallChartModel> smallChartModels, DateTime minTime, DateTime maxTime)
		{
			foreach (SmallChartModel chartModel in smallChartModels)
			{
				chartModel.DateTimeAxis.Minimum = DateTimeAxis.ToDouble(minTime);
				chartModel.DateTimeAxis.Maximum = DateTimeAxis.ToDouble(maxTime);
			}
		}

		/// <summary>
		/// Only annotations that are both RectangleAnnotation and IAdjustableRectangleAnnotation
		/// are changed; a null chart, plot model or annotation list leaves the query null and
		/// nothing happens.
		/// </summary>
		protected static void AdjustRectangleAnnotations(SmallChartModel chartModel, double minY, double maxY)
		{
			var rectangleAnnotations = chartModel?.SmallPlotModel?.Annotations?.Where(a => a is IAdjustableRectangleAnnotation && a is RectangleAnnotation);

			if (rectangleAnnotations != null)
			{
				foreach (var annotation in rectangleAnnotations)
				{
					var rectangleAnnotation = annotation as RectangleAnnotation;

					rectangleAnnotation.MinimumY = minY;
					rectangleAnnotation.MaximumY = maxY;
				}
			}
		}

		/// <summary>
		/// (category, type) pairs whose Y range AdjustYAxisInPlotGroup keeps symmetric around zero;
		/// order does not matter because only Any is used.
		/// </summary>
		private static List<Tuple<StatisticCategories, int>> listOfZeroCenteredStatistics = new List<Tuple<StatisticCategories, int>>()
		{
			new Tuple<StatisticCategories, int>(StatisticCategories.ManipulationSpeedDeviation, 2),
			new Tuple<StatisticCategories, int>(StatisticCategories.ManipulationSpeedDeviation, 1),
			new Tuple<StatisticCategories, int>(StatisticCategories.ManipulationSpeedDeviation, 4),
			new Tuple<StatisticCategories, int>(StatisticCategories.ManipulationSpeedDeviation, 3),
		};

		/// <summary>
		/// A statistic matches only when both its category and its type equal one entry.
		/// </summary>
		private static bool isStatisticZeroCentered (Statistic statistic)
		{
			return listOfZeroCenteredStatistics.Any(stat => stat.Item1 == statistic.StatisticCategory && stat.Item2 == statistic.StatisticType);
		}


		/// <summary>
		/// Maps a statistic to a chart kind. Nominal single-value statistics become string charts
		/// before the category is looked at; otherwise category and type decide, for example Count
		/// type 3 gives GoNoGo and Count type 5 gives end value only.
		/// </summary>
		private static SmallChartModelTypes getSmallChartModelType (Statistic statistic)
		{
			if(StatisticHelpers.IsNominal(statistic.StatisticCategory, statistic.StatisticType) && StatisticHelpers.IsSingleValue(statistic.StatisticCategory, statistic.StatisticType))
			{
				return SmallChartModelTypes.SmallStringChartModel;
			}

			switch (statistic.StatisticCategory)
			{
				case StatisticCategories.Balance:
					switch (statistic.StatisticType)
					{
						case 67:
						case 68:
							return SmallChartModelTypes.SmallBarChartModel;
						default:
							return SmallChartModelTypes.SmallLineAreaChartModel;
					}
				// Only type 17 gets the deviation variant; every other BalanceDeviation type uses
				// the balance chart.
				case StatisticCategories.BalanceDeviation:
					if(statistic.StatisticType == 17)
					{
						return SmallChartModelTypes.SmallBalanceDeviationChartModel;
					}
					else
					{
						return SmallChartModelTypes.SmallBalanceChartModel;
					}
				case StatisticCategories.Conditions:
					return SmallChartModelTypes.SmallEventBarTimeChartModel;
				case StatisticCategories.Count:
					switch (statistic.StatisticType)
					{
						case 1:
						case 3:
							return SmallChartModelTypes.SmallGoNoGoChartModel;
						case 2:
						case 4:
						case 5:
						case 6:
						case 7:
							return SmallChartModelTypes.SmallEndValueOnlyChartModel;
						default:
							return SmallChartModelTypes.SmallEndValueOnlyChartModel;
					}
				case StatisticCategories.CountDeviation:
					switch(statistic.StatisticType)
					{
						case 1:
						case 2:
							return SmallChartModelTypes.SmallEndValueOnlyChartModel;
						case 3:
							return SmallChartModelTypes.SmallLineAreaDeviationChartModel;
						default:
							return SmallChartModelTypes.SmallEndValueOnlyChartModel;
					}
				case StatisticCategories.DistanceCalibration:
				case StatisticCategories.RepeatOrStimulate:
					return SmallChartModelTypes.SmallBarChartModel;
				case StatisticCategories.EcgPerSecond:
				case StatisticCategories.EcgPerSecondSeriesMax:
				case StatisticCategories.EcgPerSecondSeriesMin:
				case StatisticCategories.EcgQrsToQrsIntervals:
				case StatisticCategories.EcgSignalQualityEstimate:
				case StatisticCategories.EcgWindowed:
				case StatisticCategories.Sound:
					return SmallChartModelTypes.SmallLineAreaChartModel;
				// This inner switch has no default, so an unlisted Inclination type (for example
				// 7) drops out to the line-area return below.
				case StatisticCategories.Inclination:
					switch(statistic.StatisticType)
					{
						case 1:
						case 6:
						case 8:
						case 9:
						case 16:
						case 17:
						case 18:
						case 19:
						case 20:
						case 21:
						case 22:
						case 34:
						case 35:
						case 49:
							return SmallChartModelTypes.SmallBarChartModel;
						case 24:
						case 25:
						case 26:
						case 27:
						case 28:
						case 29:
							return SmallChartModelTypes.SmallECGChartModel;
						case 11:
						case 12:
							return SmallChartModelTypes.SmallLineAreaDeviationChartModel;
						case 30:
						case 31:
						case 32:
						case 33:
							return SmallChartModelTypes.SmallGoNoGoChartModel;
						case 46:
							return SmallChartModelTypes.SmallColorBarChartModel;
					}

					return SmallChartModelTypes.SmallLineAreaChartModel;
				case StatisticCategories.ManipulationSpeedDeviation:
					switch(statistic.StatisticType)
					{
						case 1:
						case 2:
						case 3:
						case 4:
							return SmallChartModelTypes.SmallLineAreaDeviationChartModel;
						case 9:
						case 10:
						case 11:
						case 12:
							return SmallChartModelTypes.SmallBarChartModel;
						default:
							return SmallChartModelTypes.SmallLineAreaChartModel;
					}
				case StatisticCategories.ManipulationSpeedWeighted:
					switch(statistic.StatisticType)
					{
						case 2:
							return SmallChartModelTypes.SmallBarChartModel;
						default:
							return SmallChartModelTypes.SmallLineAreaChartModel;
					}
				case StatisticCategories.PronunciationAssessment:
					// The type is read as a flags value; any type with the WordStatistic bit set
					// becomes a string chart, whatever its other bits.
					if(((PronunciationAssessmentTypes)statistic.StatisticType).HasFlag(PronunciationAssessmentTypes.WordStatistic))
					{
						return SmallChartModelTypes.SmallStringChartModel;
					}
					else
					{
						return SmallChartModelTypes.SmallEndValueOnlyChartModel;
					}
				// Listed explicitly but handled the same as the default.
				case StatisticCategories.SimilarityScoreAndErrors:
				default:
					return SmallChartModelTypes.SmallEndValueOnlyChartModel;
			}
		}


		/// <summary>
		/// Statistic and both flags are set before generatePlotModel because building the axes and
		/// data reads Unit, DataPoints and other virtual properties. The controller is created
		/// afterwards and loses OxyPlot's default left-button binding. The summary is created last,
		/// after the plot model and controller are in place.
		/// </summary>
		protected SmallChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
		{
			Statistic = statistic;
			dialogService = InstanceFactory.GetInstance<IDialogService>();
			IsPlotManipulationEnabled = isPlotManipulationEnabled;
			IsPlotMouseWheelEnabled = isPlotMouseWheelEnabled;
			generatePlotModel();
			PlotController = new PlotController();
			PlotController.UnbindMouseDown(OxyMouseButton.Left);
			_smallChartSummary = new SmallChartSummary(this);
			_smallChartSummary.DrawSummaryOnSmallChartPlot();
		}

		#region Properties

		public Statistic Statistic
		{
			get;
			private set;
		}

		public TherapeuticTaskResults TherapeuticTaskResults
		{
			get
			{
				return Statistic.TherapeuticTaskResults;
			}
		}

		/// <summary>
		/// Axis keyed "X" as created by createDateTimeAxis; null when the plot has no such axis (as
		/// in the empty fallback plot) or it is not a DateTimeAxis. SingleOrDefault throws if two
		/// axes share the key.
		/// </summary>
		public DateTimeAxis DateTimeAxis
		{
			get
			{
				return _smallPlotModel.Axes.SingleOrDefault(a => a.Key == "X") as DateTimeAxis;
			}
		}
		/// <summary>
		/// Axis keyed "Y" from createYAxis, with the same null and duplicate rules as DateTimeAxis.
		/// </summary>
		public LinearAxis YAxis
		{
			get
			{
				return _smallPlotModel.Axes.SingleOrDefault(a => a.Key == "Y") as LinearAxis;
			}
		}

		/// <summary>
		/// Only this setter raises a change notification; generatePlotModel writes the field
		/// directly, before any binding exists.
		/// </summary>
		public PlotModel SmallPlotModel
		{
			get
			{
				return _smallPlotModel;
			}
			set
			{
				_smallPlotModel = value;

				RaisePropertyChanged("SmallPlotModel");
			}
		}

		public bool IsPlotManipulationEnabled
		{
			get
			{
				return _isPlotManipulationEnabled;
			}
			set
			{
				_isPlotManipulationEnabled = value;

				RaisePropertyChanged("IsPlotManipulationEnabled");
			}
		}

		public virtual bool IsPlotMouseWheelEnabled
		{
			get
			{
				return _isPlotMouseWheelEnabled;
			}
			set
			{
				_isPlotMouseWheelEnabled = value;

				RaisePropertyChanged("IsPlotMouseWheelEnabled");
			}
		}

		public PlotController PlotController
		{
			get; private set;
		}

		public virtual string Title
		{
			get
			{
				return Statistic.Name;
			}
		}

		public virtual int GroupingId
		{
			get
			{
				return Statistic.GroupingId;
			}
		}

		/// <summary>
		/// Uses the statistic type number as the sort key within a chart group.
		/// </summary>
		public virtual int OrderInChartGroupId
		{
			get
			{
				return Statistic.StatisticType;
			}
		}

		public virtual int SamplesCount
		{
			get
			{
				return Statistic.DataPoints.Count;
			}
		}

		/// <summary>
		/// NaN points are ignored; the result is NaN when no point has a number.
		/// </summary>
		public virtual double YDataMax
		{
			get
			{
				var nonNaN = Statistic.DataPoints.Where(p => !double.IsNaN(p.Y));

				return nonNaN.Any() ? nonNaN.Max(p => p.Y) : double.NaN;
			}
		}

		public virtual double YDataMin
		{
			get
			{
				var nonNaN = Statistic.DataPoints.Where(p => !double.IsNaN(p.Y));

				return nonNaN.Any() ? nonNaN.Min(p => p.Y) : double.NaN;
			}
		}

		public virtual string Unit
		{
			get
			{
				return Statistic.Unit;
			}
		}

		public bool IsSingleValueStatistic
		{
			get
			{
				return Statistic.IsSingleValue;
			}
		}

		/// <summary>
		/// Any exception from SingleValueToDisplay is passed to ExceptionHandler with the
		/// statistic's category and type, and "?" is shown instead.
		/// </summary>
		public string SingleValue
		{
			get
			{
				try
				{
					return SingleValueToDisplay;

				}
				catch (Exception ex)
				{
					ExceptionHandler.Handle(ex, "sv", Statistic.StatisticCategory, Statistic.StatisticType);
					return "?";
				}
			}
		}

		public virtual string LogoPath
		{
			get
			{
				return Statistic.LogoPath;
			}
		}

		/// <summary>
		/// Checked in order. Five samples and not single-value gives Chart; otherwise a non-empty
		/// ResourceId gives ValueAndLink even for a multi-sample single-value statistic; one sample
		/// without a resource gives Value unless the subclass allows it on a chart; zero samples
		/// that are not single-value fall through to Chart.
		/// </summary>
		public SmallChartTypes Type
		{
			get
			{
				if (SamplesCount > 1 && !IsSingleValueStatistic)
				{
					return SmallChartTypes.Chart;
				}
				else if (!string.IsNullOrEmpty(Statistic.ResourceId))
				{
					return SmallChartTypes.ValueAndLink;
				}
				else if (IsSingleValueStatistic || (SamplesCount == 1 && !IsSingleValueOKForChart))
				{
					return SmallChartTypes.Value;
				}
				else
				{
					return SmallChartTypes.Chart;
				}
			}
		}

		protected virtual string SingleValueToDisplay
		{
			get
			{
				return StaticHelpers.FormatValue(Statistic.RepresentativeValue);
			}
		}

		/// <summary>
		/// Subclasses return true to let a one-sample statistic still be drawn as a chart.
		/// </summary>
		protected virtual bool IsSingleValueOKForChart
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Passed to PauseAnnotation.GetPauseAnnotations when pause annotations are built.
		/// </summary>
		protected virtual bool HasTransparentPauses
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Set by subclasses when they add their series; SwitchToPrintMode restyles whichever is
		/// set.
		/// </summary>
		protected AreaSeries AreaSeries
		{
			get; set;
		}

		protected LineSeries LineSeries
		{
			get; set;
		}

		#endregion

		/// <summary>
		/// Reduces the area fill to alpha 10 and hides its outline. A line series that was drawn
		/// transparent is made visible in the opaque area fill color at thickness 1, and the plot
		/// background becomes white.
		/// </summary>
		public virtual void SwitchToPrintMode()
		{
			if (AreaSeries != null)
			{
				AreaSeries.Fill = OxyColor.FromAColor(10, AreaSeries.Fill);
				AreaSeries.Color = OxyColors.Transparent;
			}

			if (LineSeries != null)
			{
				if (LineSeries.Color == OxyColors.Transparent)
				{
					LineSeries.Color = OxyColor.FromAColor(255, AreaSeries.Fill);
					LineSeries.StrokeThickness = 1;
				}
			}

			_smallPlotModel.PlotAreaBackground = OxyColors.White;
		}

		/// <summary>
		/// The Y axis must be in Axes before addPausesAnnotations reads YAxis for the annotation
		/// height. Any exception replaces the whole plot with an empty PlotModel without axes, so
		/// DateTimeAxis and YAxis then return null.
		/// </summary>
		protected virtual void generatePlotModel()
		{
			try
			{
				_smallPlotModel = new PlotModel
				{
					SubtitleFont = "Segoe UI",
					PlotMargins = new OxyThickness(double.NaN),
					PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0),
					IsLegendVisible = false,
					Padding = new OxyThickness(0)
				};

				_smallPlotModel.Axes.Add(createDateTimeAxis());
				_smallPlotModel.Axes.Add(createYAxis());

				addDatapoints(_smallPlotModel);
				addPausesAnnotations(_smallPlotModel);
			}
			catch
			{
				_smallPlotModel = new PlotModel();
			}
		}

		/// <summary>
		/// Bounds are left unset here; AdjustDateTimeAxisInPlotGroup can set them later for a group
		/// of charts.
		/// </summary>
		protected virtual DateTimeAxis createDateTimeAxis()
		{
			var axisX = new DateTimeAxis();

			axisX.Key = "X";
			axisX.IsZoomEnabled = false;
			axisX.IsPanEnabled = false;
			axisX.FontSize = 8;
			axisX.TextColor = OxyColors.Gray;
			axisX.TicklineColor = OxyColors.Gray;
			axisX.MajorTickSize = 3;
			axisX.MinorTickSize = 2;

			return axisX;
		}

		/// <summary>
		/// The label format depends on the unit, and ScaleYAxis then sets range and step from the
		/// data.
		/// </summary>
		protected virtual LinearAxis createYAxis()
		{
			var axisY = new LinearAxis
			{
				StringFormat = getStringFormat(Unit),
				Key = "Y",
				Position = AxisPosition.Left,
				MinorTickSize = 0,
				MajorTickSize = 0,
				IsZoomEnabled = false,
				IsPanEnabled = false,
				FontSize = 9,
				TitleFont = "Segoe UI Light",
				TitleColor = OxyColors.Gray,
				TextColor = OxyColors.Gray,
				TicklineColor = OxyColors.Gray,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Solid,
				MajorGridlineColor = OxyColor.FromRgb(0xE9, 0xE9, 0xE9),
				MinorGridlineColor = OxyColor.FromRgb(0xE9, 0xE9, 0xE9),
				Unit = Unit
			};

			ScaleYAxis(axisY);

			return axisY;
		}

		/// <summary>
		/// The range always includes zero and gets 5% headroom, and the step equals the full span,
		/// so only the ends are labeled. Data 2..40 gives min 0, max 42, step 40; data -10..30
		/// gives min -10.5, max 31.5, step 40; no samples give 0..105 with step 100. A zero span
		/// sets the step to NaN so OxyPlot chooses it.
		/// </summary>
		protected void ScaleYAxis(LinearAxis yAxis)
		{
			double ymax = Math.Max(SamplesCount > 0 ? YDataMax : 100, 0);
			double ymin = Math.Min(SamplesCount > 0 ? YDataMin : 0, 0);

			double newStep = Math.Round(Math.Abs(ymax - ymin), 2);
			yAxis.MajorStep = newStep != 0 ? newStep : double.NaN;
			yAxis.Maximum = ymax * 1.05;
			yAxis.Minimum = ymin * 1.05;

			ApplySpecificScaling (yAxis);
		}

		/// <summary>
		/// Overrides the generic scaling for specific statistics. The blocks run in order, so a
		/// later match overwrites an earlier one: a percent-unit Inclination 42 statistic ends with
		/// the oxygen-saturation range. Both Sound blocks return early.
		/// </summary>
		private void ApplySpecificScaling (LinearAxis yAxis)
		{
			// Scaling for percent Values
			if (Statistic.Unit == "%" && Statistic.StatisticCategory != StatisticCategories.BalanceDeviation
				&& !(Statistic.StatisticCategory == StatisticCategories.Inclination && Statistic.StatisticType == 9)
				&& !(Statistic.StatisticCategory == StatisticCategories.Inclination && Statistic.StatisticType == 48))
			{
				yAxis.MajorStep = 50;
				yAxis.MinorStep = 10;
				yAxis.Minimum = 0;
				yAxis.Maximum = 105;
			}

			// Scaling for OxygenSaturation
			if (Statistic.StatisticCategory == StatisticCategories.Inclination && Statistic.StatisticType == 42)
			{
				// The lower bound is at most 90; data down to 85 gives range 85..100 with major
				// step 15.
				double dataMin = Math.Min(SamplesCount > 0 ? YDataMin : 90, 90);
				yAxis.Minimum = dataMin;
				yAxis.Maximum = 100;

				double newStep = Math.Round(Math.Abs(100 - dataMin), 2);
				yAxis.MajorStep = newStep;
				yAxis.MinorStep = 2;
			}

			// Scaling for XCorreltaion
			if(Statistic.StatisticCategory == StatisticCategories.Sound && Statistic.StatisticType == 19)
			{
				yAxis.MajorStep = 0.5;
				yAxis.MinorStep = 0.1;
				yAxis.Minimum = -1.05;
				yAxis.Maximum = 0;
				return;
			}

			// Scaling for Frequency Modulation
			if (Statistic.StatisticCategory == StatisticCategories.Sound && Statistic.StatisticType == 20)
			{
				yAxis.MajorStep = 0.5;
				yAxis.MinorStep = 0.1;
				yAxis.Minimum = 0;
				yAxis.Maximum = 1.05;
				return;
			}
		}

		/// <summary>
		/// Each pause annotation is sized to the Y range set by createYAxis. InvalidatePlot(true)
		/// redraws the plot and updates its data.
		/// </summary>
		protected void addPausesAnnotations(PlotModel plotModel)
		{
			var pauseAnnotations = PauseAnnotation.GetPauseAnnotations(TherapeuticTaskResults, HasTransparentPauses);

			foreach (var annotation in pauseAnnotations)
			{
				annotation.SetYAxisRange(YAxis.Minimum, YAxis.Maximum);
				plotModel.Annotations.Add(annotation);
			}

			plotModel.InvalidatePlot(true);
		}

		/// <summary>
		/// The color depends on the task result's segment index and its index in the parent
		/// collection, so all series of one result share a color.
		/// </summary>
		protected LineSeries getDefaultLineSeries()
		{
			var color = OxyColor.Parse(ColorProvider.GetColorString(TherapeuticTaskResults.SegmentIndex, TherapeuticTaskResults.IndexInParentingCollection));

			return new LineSeries()
			{
				Color = color,
				MarkerFill = color,
				MarkerSize = 1.5,
				MarkerStroke = OxyColors.White,
				MarkerStrokeThickness = 1,
				MarkerType = MarkerType.None,
			};
		}

		/// <summary>
		/// Same base color as the line series, filled at alpha 50 with no outline.
		/// </summary>
		protected AreaSeries getDefaultAreaSeries()
		{
			var color = OxyColor.Parse(ColorProvider.GetColorString(TherapeuticTaskResults.SegmentIndex, TherapeuticTaskResults.IndexInParentingCollection));

			var areaSeries = new AreaSeries()
			{
				Color = OxyColors.Transparent,
				Fill = OxyColor.FromArgb(50, color.R, color.G, color.B)
			};

			return areaSeries;
		}

		/// <summary>
		/// Uses the same per-result color as the line and area series.
		/// </summary>
		protected EventBarTimeSeries getDefaultEventBarTimeSeries()
		{
			var color = OxyColor.Parse(ColorProvider.GetColorString(TherapeuticTaskResults.SegmentIndex, TherapeuticTaskResults.IndexInParentingCollection));

			return getDefaultEventBarTimeSeries(color);
		}

		protected EventBarTimeSeries getDefaultEventBarTimeSeries(OxyColor color)
		{
			return new EventBarTimeSeries()
			{
				Color = color,
				MarkerFill = color,
				MarkerSize = 1.5,
				MarkerStroke = OxyColors.White,
				MarkerStrokeThickness = 1,
				MarkerType = MarkerType.None,
			};
		}

		/// <summary>
		/// "ms" values are labeled as whole numbers; all others show up to two decimals, so 3.14159
		/// shows as "3.14" and 2 as "2".
		/// </summary>
		private string getStringFormat(string unit)
		{
			if(unit == "ms")
			{
				return "0";
			}
			else
			{
				return "0.##";
			}
		}
	}
}
