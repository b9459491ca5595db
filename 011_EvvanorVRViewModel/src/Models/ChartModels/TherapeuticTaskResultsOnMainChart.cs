/*
 * Draws one therapeutic task's results as a stepped coloured area on the main chart, with optional
 * thin white outlines between steps. The constructor picks the task-count statistic from the
 * results, turns its data points into flat bars, and fills the area series and, if asked, the line
 * series. DrawOnPlotModel then adds those series to a plot. IsSelected swaps the fill to black and
 * back to the given colour.
 */
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class TherapeuticTaskResultsOnMainChart
    {
        private bool _isSelected;
        private TherapeuticTaskResults _therapeuticTaskResults;
        private OxyColor _color;
        private bool _includeWhiteBorder;
        /// <summary>
        /// Both series are created lazily by their properties and filled once in the constructor;
        /// nothing clears or rebuilds them.
        /// </summary>
        private AreaSeries _areaSeries;
        private LineSeries _lineSeries;

        public TherapeuticTaskResultsOnMainChart(TherapeuticTaskResults therapeuticTaskResults, OxyColor color, bool includeWhiteBorder = false)
        {
            _therapeuticTaskResults = therapeuticTaskResults;
            _color = color;
            _includeWhiteBorder = includeWhiteBorder;

            populateAreaSeriesWithData();
            if (_includeWhiteBorder)
            {
                populateLineSeriesToGetWhiteBorder();
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                if (value)
                {
                    // Changing Fill does not redraw by itself; the plot must be refreshed for the
                    // change to show.
                    AreaSeries.Fill = OxyColors.Black;
                }
                else
                {
                    AreaSeries.Fill = _color;
                }
            }
        }

        public void DrawOnPlotModel(PlotModel plotModel)
        {
            // Each call adds the same series objects again, so calling it twice on one plot adds
            // them twice.
            plotModel.Series.Add(AreaSeries);
            if (_includeWhiteBorder)
            {
                plotModel.Series.Add(LineSeries);
            }
        }

        public TherapeuticTaskResults TherapeuticTaskResults
        {
            get
            {
                return _therapeuticTaskResults;
            }
        }

        private AreaSeries AreaSeries
        {
            get
            {
                // Also reached from IsSelected, so selection works even when no matching statistic
                // was found and no data was added.
                if (_areaSeries == null)
                {
                    _areaSeries = new AreaSeries()
                    {
                        Color = OxyColors.Transparent,
                        Fill = _color
                    };
                }
                return _areaSeries;
            }
        }

        private LineSeries LineSeries
        {
            get
            {
                if (_lineSeries == null)
                {
                    _lineSeries = new LineSeries()
                    {
                        Color = OxyColors.White,
                        MarkerType = MarkerType.None,
                        StrokeThickness = 0.1
                    };
                }
                return _lineSeries;
            }
        }

        private void populateAreaSeriesWithData()
        {
            // Only the first statistic with this category and type 1 is used; if there is none,
            // the series stay empty but can still be drawn.
            var trainingTaskCountStatistics = _therapeuticTaskResults.Statistics.FirstOrDefault(x => x.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && x.StatisticType == 1);
            if (trainingTaskCountStatistics == null)
            {
                return;
            }

            // The first bar starts at this time; each later bar starts where the previous data
            // point ended.
            DateTime previousPoint = ChartFirstPoints.StatisticTimeStartedOrMinValue(trainingTaskCountStatistics);
            foreach (var dataPoint in trainingTaskCountStatistics.DataPoints)
            {
                // Each data point becomes a flat top from the previous time to its own X at height
                // Y, and Points2 gives a matching baseline at 0. From a start at 10:00 with points
                // (10:05, 3) and (10:12, 5), the top runs (10:00,3), (10:05,3), (10:05,5),
                // (10:12,5), giving a step up at 10:05.
                DataPoint startPoint = new DataPoint(DateTimeAxis.ToDouble(previousPoint), dataPoint.Y);
                AreaSeries.Points.Add(startPoint);
                AreaSeries.Points2.Add(new DataPoint(startPoint.X, 0));

                DataPoint endPoint = new DataPoint(DateTimeAxis.ToDouble(dataPoint.X), dataPoint.Y);
                AreaSeries.Points.Add(endPoint);
                AreaSeries.Points2.Add(new DataPoint(endPoint.X, 0));

                previousPoint = dataPoint.X;
            }
        }

        private void populateLineSeriesToGetWhiteBorder()
        {
            // Must match the lookup in populateAreaSeriesWithData so the outline traces the same
            // bars.
            var trainingTaskCountStatistics = _therapeuticTaskResults.Statistics.FirstOrDefault(x => x.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && x.StatisticType == 1);
            if (trainingTaskCountStatistics == null)
            {
                return;
            }

            DateTime previousPoint = ChartFirstPoints.StatisticTimeStartedOrMinValue(trainingTaskCountStatistics);
            foreach (var dataPoint in trainingTaskCountStatistics.DataPoints)
            {
                // Traces each bar as up, across and down to 0, so neighbouring bars share a
                // vertical white edge. With the same example, the line runs (10:00,0), (10:00,3),
                // (10:05,3), (10:05,0), then (10:05,0), (10:05,5), (10:12,5), (10:12,0).
                LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(previousPoint), 0));
                LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(previousPoint), dataPoint.Y));
                LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(dataPoint.X), dataPoint.Y));
                LineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(dataPoint.X), 0));
                

                previousPoint = dataPoint.X;
            }
        }
    }
}
