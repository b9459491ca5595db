/*
 * Draws a balance-deviation statistic as adjacent bars on a fixed −30 to +30 Y range. Each data
 * point ends a bar at its timestamp, and the bar reaches back one bar width, derived from the
 * task's reference speed. Every bar stacks two background rectangles spanning the full range under
 * a value rectangle coloured by sign. The X axis starts at the statistic's start time and is moved
 * earlier when the first point carries the double.MinValue marker, so that first bar stays
 * visible.
 */
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot;
using System.Linq;
using System;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallBalanceDeviationChartModel : SmallTwoColorChartModel
    {
        public static DateTime FirstPointInSmallChart(Statistic statistic)
        {
            DateTime firstX = statistic.TimeStarted;
            var firstDataPoint = statistic.DataPoints.FirstOrDefault();
            if (firstDataPoint != null)
            {
                // The marker point gets a bar like any other, so the axis is moved back by one bar
                // width to keep it on screen.
                if (firstDataPoint.Y == double.MinValue) // Special treatment if first point is the special "full amount sign" (= double.MinValue)
                {
                    firstX = firstDataPoint.X.AddSeconds(-getBarWidthInSeconds(statistic.TherapeuticTaskResults));
                }
            }
            return firstX;
        }
        
        #region constructors
        public SmallBalanceDeviationChartModel(Statistic statistic, bool isPlotManipulationEnabled=false, bool isPlotMouseWheelEnabled=false) 
            : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
            
        }
        #endregion
        private const double yScale = 30.0;

        private double BarWidthInSeconds()
        {
            return getBarWidthInSeconds(this.TherapeuticTaskResults);
        }

        protected override void addDatapoints(PlotModel plotmodel)
        {
            addDefaultLegend(plotmodel);
            // Background bars use the same ±30 as createYAxis, so together they fill the whole
            // visible height.
            var barBottom = -yScale;
            var barTop = yScale;
            foreach (var dp in Statistic.DataPoints)
            {
                // The bar ends at the sample time and starts one bar width earlier. For example,
                // with a width of 2 s, a point at 10:00:10 covers 10:00:08–10:00:10.
                var minX = DateTimeAxis.ToDouble(dp.X.AddSeconds(-BarWidthInSeconds()));
                var maxX = DateTimeAxis.ToDouble(dp.X);
                var r = new RectangleAnnotation { Layer = AnnotationLayer.BelowSeries };
                // Negative values take ColorOne, and zero or positive values take ColorTwo,
                // matching the background halves below and above zero.
                r.Fill = dp.Y < 0 ? ColorOne : ColorTwo;
                r.MinimumX = minX;
                r.MaximumX = maxX;
                r.MinimumY = 0;
                r.MaximumY = dp.Y;
                var bL1 = new RectangleAnnotation { Layer = AnnotationLayer.BelowSeries };
                bL1.Fill = ColorOneBackground;
                bL1.MinimumX = minX;
                bL1.MaximumX = maxX;
                bL1.MinimumY = barBottom;
                bL1.MaximumY = 0;
                var bL2 = new RectangleAnnotation { Layer = AnnotationLayer.BelowSeries };
                bL2.Fill = ColorTwoBackground;
                bL2.MinimumX = minX;
                bL2.MaximumX = maxX;
                bL2.MinimumY = 0;
                bL2.MaximumY = barTop;
                plotmodel.Annotations.Add(bL1);
                plotmodel.Annotations.Add(bL2);
                // The value rectangle is added after the backgrounds within the same layer, so it
                // is drawn over them.
                plotmodel.Annotations.Add(r);
            }
        }

        private static double getBarWidthInSeconds(Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTaskResults)
        {
            // Width is 60 / RefSpeed seconds; a RefSpeed of 30 gives 2 s. A zero RefSpeed falls
            // back to 1 s rather than dividing by zero.
            return therapeuticTaskResults.TherapeuticTask.ControlMode.RefSpeed == 0.0 ? 1.0 : 60.0 / therapeuticTaskResults.TherapeuticTask.ControlMode.RefSpeed;
        }

        protected override DateTimeAxis createDateTimeAxis()
        {
            var dtAxix = base.createDateTimeAxis();
            dtAxix.Minimum = DateTimeAxis.ToDouble(FirstPointInSmallChart(Statistic));
            // One extra second past the last point leaves space after the final bar.
            dtAxix.Maximum = DateTimeAxis.ToDouble(LastPointInSmallChart(Statistic).AddSeconds(1));
            return dtAxix;
        }

        protected override LinearAxis createYAxis()
        {
            var yAxis = base.createYAxis();
            yAxis.Minimum = -yScale;
            yAxis.Maximum = yScale;

            return yAxis;
        }
    }
}
