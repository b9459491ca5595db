/*
 * Draws a percentage balance as stacked rectangles of two colours, one pair per sampled time span.
 * For each valid point, a lower rectangle covers 0 to Y in ColorOne and an upper one covers Y to
 * 100 in ColorTwo. Each pair spans from the previous plotted time to this point's time. Both axes
 * are fixed here, the time axis to the chart's first and last points and the value axis to 0–100,
 * so the rectangles fill the plot.
 */
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallBalanceChartModel : SmallTwoColorChartModel
    {
        public SmallBalanceChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
        }

        /// <summary>
        /// A single point still yields a full pair of rectangles, because its span starts at the
        /// chart's first point rather than at an earlier sample.
        /// </summary>
        protected override bool IsSingleValueOKForChart
        {
            get
            {
                return true;
            }
        }

        protected override void addDatapoints(PlotModel plotmodel)
        {
            addDefaultLegend(plotmodel);

            var previousPoint = SmallChartModel.FirstPointInSmallChart(Statistic);
            foreach (DataPointEx dataPointEx in Statistic.DataPoints)
            {
                // Points whose Y is double.MinValue are skipped, and previousPoint does not
                // advance, so the next rectangle starts at the last plotted time.
                if (dataPointEx.Y != double.MinValue)
                {
                    RectangleAnnotation annotationZero = new RectangleAnnotation();
                    annotationZero.Layer = AnnotationLayer.BelowSeries;
                    annotationZero.StrokeThickness = 1;
                    annotationZero.Stroke = annotationZero.TextColor = OxyColors.White;
                    annotationZero.FontSize = 9;
                    annotationZero.TextRotation = -90;
                    annotationZero.Fill = ColorOne;
                    annotationZero.MinimumX = DateTimeAxis.ToDouble(previousPoint);
                    annotationZero.MaximumX = DateTimeAxis.ToDouble(dataPointEx.X);
                    annotationZero.MinimumY = 0;
                    annotationZero.MaximumY = dataPointEx.Y;

                    RectangleAnnotation annotationNonZero = new RectangleAnnotation();
                    annotationNonZero.Layer = AnnotationLayer.BelowSeries;
                    annotationNonZero.StrokeThickness = 1;
                    annotationNonZero.Stroke = annotationNonZero.TextColor = OxyColors.White;
                    annotationNonZero.FontSize = 9;
                    annotationNonZero.TextRotation = -90;
                    annotationNonZero.Fill = ColorTwo;
                    annotationNonZero.MinimumX = DateTimeAxis.ToDouble(previousPoint);
                    annotationNonZero.MaximumX = DateTimeAxis.ToDouble(dataPointEx.X);
                    annotationNonZero.MinimumY = dataPointEx.Y;
                    annotationNonZero.MaximumY = 100.0;

                    // "0.#" keeps at most one decimal, so Y = 40 gives "40 %" below and "60 %"
                    // above.
                    annotationZero.Text = string.Format("{0:0.#} %", dataPointEx.Y);
                    annotationNonZero.Text = string.Format("{0:0.#} %", (100.0 - dataPointEx.Y));

                    // Labels are dropped or shrunk when their rectangle is thin. Y = 25 leaves the
                    // lower rectangle unlabelled, Y = 35 gives it font size 6, Y = 75 leaves the
                    // upper one unlabelled (25 % left), and Y = 65 shrinks the upper label.
                    if (dataPointEx.Y < 30)
                    {
                        annotationZero.Text = "";
                    }
                    else if (dataPointEx.Y < 40)
                    {
                        annotationZero.FontSize = 6;
                    }
                    else if (dataPointEx.Y > 70)
                    {
                        annotationNonZero.Text = "";
                    }
                    else if (dataPointEx.Y > 60)
                    {
                        annotationNonZero.FontSize = 6;
                    }

                    // The larger rectangle is always added after the smaller one, so it is drawn
                    // later. At Y = 50 the lower one goes first.
                    if (dataPointEx.Y <= 50)
                    {
                        plotmodel.Annotations.Add(annotationZero);
                        plotmodel.Annotations.Add(annotationNonZero);
                    }
                    else
                    {
                        plotmodel.Annotations.Add(annotationNonZero);
                        plotmodel.Annotations.Add(annotationZero);
                    }

                    previousPoint = dataPointEx.X;
                }
            }
        }

        protected override DateTimeAxis createDateTimeAxis()
        {
            DateTimeAxis axis = base.createDateTimeAxis();
            axis.Minimum = DateTimeAxis.ToDouble(SmallChartModel.FirstPointInSmallChart(Statistic));
            // The extra second keeps the last point's span inside the axis range.
            axis.Maximum = DateTimeAxis.ToDouble(SmallChartModel.LastPointInSmallChart(Statistic).AddSeconds(1));
            return axis;
        }

        protected override LinearAxis createYAxis()
        {
            LinearAxis axis = base.createYAxis();
            axis.Minimum = 0;
            axis.Maximum = 100;
            // A step of 50 puts ticks only at 0, 50 and 100.
            axis.MinorStep = axis.MajorStep = 50;
            return axis;
        }
    }
}
