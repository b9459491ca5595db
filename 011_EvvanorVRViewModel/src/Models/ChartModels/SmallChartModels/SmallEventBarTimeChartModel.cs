/*
 * Builds an event bar series pinned to zero at both ends of the statistic's time range, with each
 * valid sample added as an event in between. The start comes from the chart's first point and the
 * end from the statistic's end time, so the baseline covers the full range even when there are no
 * events.
 */
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using System;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallEventBarTimeChartModel : SmallChartModel
    {
        public SmallEventBarTimeChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
        }

        protected override void addDatapoints(PlotModel plotmodel)
        {
            var eventBarTimeSeries = getEventBarTimeSeries();
            LineSeries = eventBarTimeSeries;
            plotmodel.Series.Add(LineSeries);
            var startPoint = SmallChartModel.FirstPointInSmallChart(Statistic);
            var startPointFromAxis = new DataPoint(DateTimeAxis.ToDouble(startPoint), 0);
            LineSeries.Points.Add(startPointFromAxis);

            foreach (DataPointEx dataPointEx in Statistic.DataPoints)
            {
                // Samples with Y equal to double.MinValue are left out. The zero anchors stay in
                // place, so an all-skipped statistic still draws a flat line.
                if (dataPointEx.Y == double.MinValue)
                {
                    continue;
                }

                eventBarTimeSeries.AddEventPoint(dataPointEx);
            }

            DateTime endpoint = ChartLastPoints.StatisticTimeTo(Statistic);
            var endpointFromAxis = new DataPoint(DateTimeAxis.ToDouble(endpoint), 0);
            LineSeries.Points.Add(endpointFromAxis);
        }

        private EventBarTimeSeries getEventBarTimeSeries()
        {
            var lineSeries = getDefaultEventBarTimeSeries();
            lineSeries.StrokeThickness = 1.5;
            return lineSeries;
        }
    }
}
