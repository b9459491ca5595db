/*
 * Plots samples as a connected line. With fewer than 180 samples it also adds circle markers and
 * an area filled down to zero. The area series is added before the line series, so the line is
 * drawn over the fill. The SamplesCount < 180 checks in addDatapoints and getLineSeries must
 * match, because AreaSeries is only assigned when the area is added.
 */
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallLineAreaChartModel : SmallChartModel
    {
        public SmallLineAreaChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
        }

        protected override void addDatapoints(PlotModel plotmodel)
        {
            LineSeries = getLineSeries();
            var areaSeries = getDefaultAreaSeries();

            if (SamplesCount < 180)
            {
                plotmodel.Series.Add(areaSeries);
                AreaSeries = areaSeries;
            }
            plotmodel.Series.Add(LineSeries);

            foreach (var dataPoint in Statistic.DataPoints)
            {
                var point = new DataPoint(DateTimeAxis.ToDouble(dataPoint.X), dataPoint.Y);

                LineSeries.Points.Add(point);
                // Points2 holds the zero baseline at the same X, so the fill runs from each value
                // straight down to zero.
                if (SamplesCount < 180)
                {
                    AreaSeries.Points.Add(point);
                    AreaSeries.Points2.Add(new DataPoint(point.X, 0));
                }
            }
        }

        private LineSeries getLineSeries()
        {
            var _lineSeries = getDefaultLineSeries();
            if (SamplesCount < 180)
            {
                _lineSeries.MarkerType = MarkerType.Circle;
            }
            return _lineSeries;
        }

        protected override bool HasTransparentPauses
        {
            get
            {
                // Returns true only for the single category given here as a raw number cast to the
                // enum.
                return Statistic.StatisticCategory == (VR.Shared.StatisticCategories)170;
            }
        }
    }
}
