/*
 * Turns each valid sample into a bar that runs from the previous sample's time to its own time,
 * with the sample's value as its height. Two series are filled together. The line series traces
 * the bar outline down to zero on both sides, and the area series fills between the bar top and
 * the zero baseline. Outline width depends on how many samples there are, and the fill is a
 * translucent version of a colour picked for the task result.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallBarChartModel : SmallChartModel
    {
        public SmallBarChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
        }

        protected override void addDatapoints(PlotModel plotmodel)
        {
            LineSeries = getLineSeries();
            AreaSeries = getAreaSeries();

            plotmodel.Series.Add(LineSeries);
            plotmodel.Series.Add(AreaSeries);

            var previousPoint = SmallChartModel.FirstPointInSmallChart(Statistic);
            foreach (DataPointEx dataPointEx in Statistic.DataPoints)
            {
                // Samples with Y equal to double.MinValue are skipped without moving
                // previousPoint, so the next bar widens back to the last drawn time.
                if (dataPointEx.Y != double.MinValue)
                {
                    // For prev = 10:00, X = 10:05, Y = 3, the outline gets (10:00,0), (10:00,3),
                    // (10:05,3), (10:05,0). The area gets only the two top corners, each paired
                    // with a zero point in Points2.
                    DataPoint startPoint = new DataPoint(DateTimeAxis.ToDouble(previousPoint), 0);
                    LineSeries.Points.Add(startPoint);

                    startPoint = new DataPoint(DateTimeAxis.ToDouble(previousPoint), dataPointEx.Y);
                    LineSeries.Points.Add(startPoint);
                    AreaSeries.Points.Add(startPoint);
                    AreaSeries.Points2.Add(new DataPoint(startPoint.X, 0));


                    DataPoint endPoint = new DataPoint(DateTimeAxis.ToDouble(dataPointEx.X), dataPointEx.Y);
                    LineSeries.Points.Add(endPoint);
                    AreaSeries.Points.Add(endPoint);
                    AreaSeries.Points2.Add(new DataPoint(endPoint.X, 0));

                    endPoint = new DataPoint(DateTimeAxis.ToDouble(dataPointEx.X), 0);
                    LineSeries.Points.Add(endPoint);

                    previousPoint = dataPointEx.X;
                }
            }
        }

        private LineSeries getLineSeries()
        {
            var _lineSeries = getDefaultAreaSeries();
            // With 30 or more samples the outline is hidden (thickness 0), so only the fill shows.
            if (SamplesCount < 30)
            {
                _lineSeries.StrokeThickness = 1.5;
            }
            else
            {
                _lineSeries.StrokeThickness = 0;
            }
            return _lineSeries;
        }

        private AreaSeries getAreaSeries()
        {
            var _areaSeries = getDefaultAreaSeries();
            OxyColor color = OxyColor.Parse(ColorProvider.GetColorString(TherapeuticTaskResults.SegmentIndex, TherapeuticTaskResults.IndexInParentingCollection, 255));
            // The alpha of 80 out of 255 makes the fill translucent while keeping the provider's
            // RGB.
            _areaSeries.Fill = OxyColor.FromArgb(80, color.R, color.G, color.B);
            return _areaSeries;
        }
    }
}
