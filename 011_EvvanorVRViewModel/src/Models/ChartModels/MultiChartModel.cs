/*
 * Draws one small OxyPlot chart from several Statistic objects: the base's Statistic plus a
 * RemainStatistics list. Subclasses pick a series type, summary title and summary data points for
 * each statistic. The sample count and Y range are computed over all statistics. Drawing, however,
 * only adds the main Statistic: addDatapoints sets up the legend, and AddSeries maps the chosen
 * SeriesTypes value to a line or area series, with one event-bar annotation per point for the tick
 * and cross types.
 */
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public abstract class MultiChartModel : SmallChartModel
    {
        public MultiChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
        }

        /// <summary>
        /// Backing field, created on first read by RemainStatistics.
        /// </summary>
        private List<Statistic> _statistics;

        public abstract SeriesTypes GetSeriesType(Statistic statistic);
        public abstract string ChartSummaryTitle { get; }
        public abstract List<DataPointEx> DataPointsToCalculateChartSummary { get; }
        /// <summary>
        /// AddSeries(statistic, seriesType) handles each of the six values, pairing CorrectColor or
        /// IncorrectColor with a line, area or annotated line series.
        /// </summary>
        public enum SeriesTypes { GreenLine, RedLine, GreenBar, RedBar, GreenTickLine, RedCrossLine }

        public static readonly OxyColor CorrectColor = OxyColor.FromRgb(124, 123, 0);
        public static readonly OxyColor IncorrectColor = OxyColor.FromRgb(124, 6, 10);

        /// <summary>
        /// Returns true only for task id 172, the same id GetChartsForMultiChartsTask checks.
        /// </summary>
        public static bool ContainsMultiChartStatistics(TherapeuticTaskResults therapeuticTaskResults)
        {
            if (172 == therapeuticTaskResults.TherapeuticTask.Id)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the first statistic's task id picks the chart kind. First() throws on an empty
        /// list, and any other id yields an empty list.
        /// </summary>
        public static List<SmallChartModel> GetChartsForMultiChartsTask(List<Statistic> statistics, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
        {
            var firstStatistic = statistics.First();

            if (firstStatistic.TherapeuticTaskResults.TherapeuticTask.Id == 172) // GoNoGo
            {
                return SmallGoNoGoChartModel.CreateChartsForTask(statistics, isPlotManipulationEnabled, isPlotMouseWheelEnabled);
            }

            return new List<SmallChartModel>();
        }

        /// <summary>
        /// The default empty text becomes the series Title in AddEventSeries.
        /// </summary>
        public virtual string GetLegendDescription(Statistic statistic)
        {
            return "";
        }

        /// <summary>
        /// The getter never returns null: a null assigned through the setter is replaced by a new
        /// empty list on the next read.
        /// </summary>
        public List<Statistic> RemainStatistics
        {
            get
            {
                if (_statistics == null)
                {
                    _statistics = new List<Statistic>();
                }

                return _statistics;
            }
            set
            {
                _statistics = value;
            }
        }

        /// <summary>
        /// Builds a new list on each call, with the remaining statistics first and the main
        /// Statistic last. For example, two remaining plus the main one gives three entries.
        /// </summary>
        public List<Statistic> AllStatistics
        {
            get
            {
                var allStatistics = new List<Statistic>();
                if (RemainStatistics != null)
                {
                    allStatistics.AddRange(RemainStatistics);
                }
                if (Statistic != null)
                {
                    allStatistics.Add(Statistic);
                }
                return allStatistics;
            }
        }


        public override int SamplesCount
        {
            get
            {
                return AllStatistics.Sum(s => s.DataPoints.Count);
            }
        }
        public override double YDataMax
        {
            get
            {
                // A statistic without points yields NaN, and Enumerable.Max on doubles only
                // returns NaN when every value is NaN. So maxima 5 and NaN give 5.
                return AllStatistics.Max(s => s.DataPoints.Any() ? s.DataPoints.Max(dp => dp.Y) : double.NaN);
            }
        }
        public override double YDataMin
        {
            get
            {
                // Empty statistics are filtered out because Enumerable.Min returns NaN if any
                // element is NaN. DefaultIfEmpty gives NaN when no statistic has points.
                return AllStatistics.Where(s => s.DataPoints.Any()).Select(s => s.DataPoints.Min(dp => dp.Y)).DefaultIfEmpty(double.NaN).Min();
            }
        }
        /// <summary>
        /// Only the main Statistic is drawn here, not RemainStatistics.
        /// </summary>
        protected override void addDatapoints(PlotModel plotmodel)
        {
            SetupLegend(SmallPlotModel);
            AddSeries(Statistic);
        }
        protected virtual void AddSeries(Statistic statistic)
        {
            AddSeries(statistic, GetSeriesType(statistic));
            // The Y axis is rescaled after each added series.
            ScaleYAxis(YAxis);
        }
        private void AddSeries(Statistic statistic, SeriesTypes seriesType)
        {
            switch (seriesType)
            {
                case SeriesTypes.GreenLine:
                    AddLineSeries(statistic, CorrectColor);
                    break;
                case SeriesTypes.RedLine:
                    AddLineSeries(statistic, IncorrectColor);
                    break;

                case SeriesTypes.GreenBar:
                    AddBarSeries(statistic, CorrectColor);
                    break;
                case SeriesTypes.RedBar:
                    AddBarSeries(statistic, IncorrectColor);
                    break;

                // Tick and cross types draw a line and also add an annotation for every data
                // point, including points with Y equal to double.MinValue, which the line itself
                // skips.
                case SeriesTypes.GreenTickLine:
                    AddGreenTickLineSeries(statistic);
                    break;
                case SeriesTypes.RedCrossLine:
                    AddRedCrossLineSeries(statistic);
                    break;
                    
            }
        }

        protected void AddLineSeries(Statistic statistic, OxyColor color)
        {
            var series = getDefaultEventBarTimeSeries(color);
            AddEventSeries(series, statistic);
        }

        protected void AddBarSeries(Statistic statistic, OxyColor color)
        {
            // OxyPlot's AreaSeries derives from LineSeries, so it can go through AddEventSeries.
            var series = new AreaSeries() { Color = color };
            AddEventSeries(series, statistic);
        }

        protected void AddGreenTickLineSeries(Statistic statistic)
        {
            var series = getDefaultEventBarTimeSeries(CorrectColor);
            AddEventSeries(series, statistic);

            foreach (var dataPoint in statistic.DataPoints)
            {
                var eventBarAnnnotation = new EventBarAnnotation(dataPoint.X, dataPoint.Y, EventBarAnnotation.EventType.Correct);
                _smallPlotModel.Annotations.Add(eventBarAnnnotation);
            }
        }

        protected void AddRedCrossLineSeries(Statistic statistic)
        {
            var series = getDefaultEventBarTimeSeries(IncorrectColor);
            AddEventSeries(series, statistic);

            foreach (var dataPoint in statistic.DataPoints)
            {
                var eventBarAnnnotation = new EventBarAnnotation(dataPoint.X, dataPoint.Y, EventBarAnnotation.EventType.Incorrect);
                _smallPlotModel.Annotations.Add(eventBarAnnnotation);
            }
        }

        /// <summary>
        /// The title is set and the points filled before the series is added to the plot.
        /// </summary>
        protected void AddEventSeries(LineSeries series, Statistic statistic)
        {
            series.Title = GetLegendDescription(statistic);
            FillEventBarTimeSeries(series, statistic);
            _smallPlotModel.Series.Add(series);
        }

        private void FillEventBarTimeSeries(LineSeries series, Statistic statistic)
        {
            foreach (var dataPoint in statistic.DataPoints)
            {
                // Points with Y equal to double.MinValue are left out of the series.
                if (dataPoint.Y != double.MinValue)
                {
                    EventBarTimeSeries.AddEventPoint(dataPoint, series);
                }
            }

            var timeStarted = statistic.TimeStarted;
            var dataPointStart = new DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(timeStarted), 0);
            series.Points.Add(dataPointStart);
        }

        /// <summary>
        /// Places a horizontal legend outside the plot at the top right, with no padding or margin,
        /// 8-point gray text and a white background.
        /// </summary>
        protected void SetupLegend(PlotModel plotmodel)
        {
            plotmodel.LegendPlacement = LegendPlacement.Outside;
            plotmodel.LegendPadding = plotmodel.LegendMargin = 0;
            plotmodel.LegendOrientation = LegendOrientation.Horizontal;
            plotmodel.LegendSymbolLength = 8;
            plotmodel.LegendPosition = LegendPosition.TopRight;
            plotmodel.LegendTextColor = OxyColors.Gray;
            plotmodel.LegendFontSize = 8;
            plotmodel.LegendBackground = OxyColors.White;
            plotmodel.IsLegendVisible = true;
        }
    }
}
