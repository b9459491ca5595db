/*
 * Draws a statistic as a row of coloured percentage bars, one unit-wide slot per colour index.
 * generatePlotModel builds a bare PlotModel, adds an X axis spanning 0 to the colour count and a
 * fixed 0–100 Y axis, then calls addDatapoints. addDatapoints turns the statistic's Y values into
 * a histogram and places one filled rectangle annotation per colour index. The colour list is
 * built once and cached, and its length sets both the axis range and the number of bars.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallColorBarChartModel : SmallChartModel
    {
        private List<Color> _colors;

        /// <summary>
        /// Filled by addDatapoints with one entry per colour index: X is the index passed through
        /// DateTimeAxis.ToDateTime, and Y is the bar height.
        /// </summary>
        public List<DataPointEx> DataPointsForChart { get; set; }

        /// <summary>
        /// Filled from GetColors on first read and reused after that; the X axis range and the bar
        /// loop both depend on its count.
        /// </summary>
        private List<Color> Colors
        {
            get
            {
                return _colors ?? (_colors = GetColors());
            }
        }

        public SmallColorBarChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
            : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {

        }

        protected override bool IsSingleValueOKForChart
        {
            get
            {
                return true;
            }
        }

        protected override void addDatapoints(PlotModel plotmodel)
        {
            // Y values are grouped and counted, and each key is truncated to int, so Y values 1,
            // 1, 3 give {1:2, 3:1}. Two Y values that truncate to the same int, such as 2.0 and
            // 2.4, make ToDictionary throw on the duplicate key.
            Dictionary<int, double> histogram = PercentageDistributionCalculator<int>.GetPercentageDistribution(
                Statistic.DataPoints.GroupBy(dp => dp.Y).ToDictionary(group => (int)group.Key, group => group.Count()));

            DataPointsForChart = new List<DataPointEx>();
            for (int i = 0; i < this.Colors.Count; i++)
            {
                // Only the R, G and B channels are copied into the OxyPlot fill below, so this
                // colour's alpha has no effect.
                Color color = this.Colors[i];
                // An index missing from the histogram gets height 0 but still gets a rectangle and
                // a label; histogram keys at or beyond the colour count are never drawn.
                double cur = histogram.ContainsKey(i) ? histogram[i] : 0;

                DataPointsForChart.Add(new DataPointEx(DateTimeAxis.ToDateTime(i), cur));

                var dp = new RectangleAnnotationWithTextCollapsing()
                {
                    Layer = AnnotationLayer.AboveSeries,
                    StrokeThickness = 1,
                    Stroke = OxyColors.White,
                    TextColor = OxyColors.White,
                    FontSize = 9,
                    TextRotation = 0,
                    Fill = OxyColor.FromRgb(color.R, color.G, color.B),
                    MinimumX = i,
                    MaximumX = i + 1,
                    MinimumY = 0,
                    MaximumY = cur,
                    Text = StaticHelpers.FormatValueWithUnit(cur, "%")
                };

                plotmodel.Annotations.Add(dp);
            }
        }

        protected override void generatePlotModel()
        {
            this._smallPlotModel = new PlotModel
            {
                SubtitleFont = "Segoe UI",
                PlotMargins = new OxyThickness(double.NaN),
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = false,
                Padding = new OxyThickness(0)
            };

            _smallPlotModel.Axes.Add(CreateXAxis());
            _smallPlotModel.Axes.Add(CreateYAxis());

            addDatapoints(_smallPlotModel);
        }

        private LinearAxis CreateXAxis()
        {
            // MajorStep and MinorStep of double.MaxValue leave no intermediate ticks or gridlines,
            // and the transparent text hides the labels, so this axis only fixes the 0 to
            // Colors.Count span.
            var result = new LinearAxis
            {
                Key = "X",
                Position = AxisPosition.Bottom,

                MinorStep = double.MaxValue,
                MajorStep = double.MaxValue,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                FontSize = 9,
                TitleFont = "Segoe UI Light",
                TitleColor = OxyColors.Transparent,
                TextColor = OxyColors.Transparent,
                TicklineColor = OxyColors.Transparent,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                Minimum = 0,
                Maximum = this.Colors.Count
            };

            return result;
        }

        private LinearAxis CreateYAxis()
        {
            // Takes the base class's createYAxis and pins it to 0–100, with minor steps of 25 and
            // major steps of 50.
            var result = createYAxis();
            result.Minimum = 0;
            result.Maximum = 100;
            result.MinorStep = 25;
            result.MajorStep = 50;

            return result;
        }

        private List<Color> GetColors()
        {
            List<Color> result = new List<Color>();

            // Only a task Id equal to 195 gets the five-colour list; any other task gets an empty
            // list, so the X axis spans 0 to 0 and no bars are drawn.
            if (TherapeuticTaskResults.TherapeuticTask.Id == 195)
                result = new List<Color>() {
                    Color.FromArgb(1, 19, 19, 19),
                    Color.FromArgb(1, 255, 200, 0),
                    Color.FromArgb(1, 182, 224, 0),
                    Color.FromArgb(1, 21, 149, 188),
                    Color.FromArgb(1, 188, 21, 122)
                };



            return result;
        }
    }
}
