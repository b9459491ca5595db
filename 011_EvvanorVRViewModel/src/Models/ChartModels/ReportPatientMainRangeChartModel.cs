/*
 * Builds OxyPlot chart models that show patient values as circle markers laid along a horizontal
 * bar, all drawn on a hidden X axis and a hidden Y axis fixed to 0–100. The constructor creates a
 * borderless plot with no legend and adds both hidden axes. Later calls add rectangle annotations
 * for the bar (either one colour-graded segment per pair of range limits, or one plain bar) and
 * line series whose points also get text labels. AddBasicBarRange, AddBar and every point added
 * through AddScore widen the hidden X axis, so it covers all bars and points added that way. The
 * Fake factories and the two Get...Plot methods build whole charts this way on a new instance and
 * return it or its PlotModel.
 */
using GalaSoft.MvvmLight.CommandWpf;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common.Utility;
using System.Windows.Input;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    /// <summary>
    /// All chart state lives in _plotModel. The axes are not held in fields: the properties below
    /// look them up by key each time they are read.
    /// </summary>
    class ReportPatientMainRangeChartModel
    {
        /// <summary>
        /// Rectangles, series and value labels find their axis through these keys, so each key must
        /// differ from the other two.
        /// </summary>
        private static string _linearAxisInvisibleYKey = "invisibleY";
        private static string _linearAxisInvisibleXKey = "invisibleX";
        private static string _categoryAxisKey = "category";

        protected PlotModel _plotModel;

        protected static string LinearAxisInvisibleYKey => _linearAxisInvisibleYKey;
        protected static string LinearAxisInvisibleXKey => _linearAxisInvisibleXKey;
        protected static string CategoryAxisKey => _categoryAxisKey;

        /// <summary>
        /// GetReferencePlot reads one entry per value in its three-item list, so that list must not
        /// grow past the length of this array.
        /// </summary>
        protected static OxyColor[] colors = { OxyColors.LightGreen, OxyColors.GreenYellow, OxyColors.LightGoldenrodYellow };

        public PlotModel PlotModel => _plotModel;
        /// <summary>
        /// SingleOrDefault returns null when no axis has the key and throws when two axes share it.
        /// The constructor adds exactly one hidden X axis and one hidden Y axis, but the category
        /// axis exists only after AddCategories, and calling that twice makes this property throw.
        /// </summary>
        public LinearAxis LinearAxisInvisibleY => PlotModel.Axes.SingleOrDefault(a => a.Key == LinearAxisInvisibleYKey) as LinearAxis;
        public LinearAxis LinearAxisInvisibleX => PlotModel.Axes.SingleOrDefault(a => a.Key == LinearAxisInvisibleXKey) as LinearAxis;
        public CategoryAxis CategoryAxis => PlotModel.Axes.SingleOrDefault(a => a.Key == CategoryAxisKey) as CategoryAxis;
        /// <summary>
        /// Two-row sample with bars at Y 25 and 75. With the default half height of 15 they fill
        /// 10–40 and 60–90 on the 0–100 axis. "first value" marks X 8 on the row at 25 and X 1 on
        /// the row at 75. Every point lies inside 0–9, so the X axis stays 0–9.
        /// </summary>
        public static ReportPatientMainRangeChartModel FakeMultiReportMainRangeChartModel()
        {
                        ReportPatientMainRangeChartModel chartModel = new ReportPatientMainRangeChartModel();
            chartModel.AddCategories(new string[] { "left", "right" });

            double[] ranges = { 0, 1.2, 4, 5, 9 };

            chartModel.AddBasicBarRange(25, ranges);
            chartModel.AddBasicBarRange(75, ranges);
            var text1 = "first value";
            List<DataPoint> pts = new List<DataPoint>
            {
                new DataPoint(8, 25),
                new DataPoint(1, 75),
            };
            chartModel.AddBasicFirstSeries(pts, text1, "%", text1);

            var text2 = "last value";
            List<DataPoint> pts2 = new List<DataPoint>
            {
                new DataPoint(2, 25),
                new DataPoint(4, 75),
            };
            chartModel.AddBasicLastSeries(pts2, text2, "%", text2);

            return chartModel;
        }

        /// <summary>
        /// Single-row sample at Y 50. Markers sit at 8 and 2 inside the 0–9 bar and are labelled
        /// "8%" and "2%".
        /// </summary>
        public static ReportPatientMainRangeChartModel FakeSingleReportMainRangeChartModel()
        {
            ReportPatientMainRangeChartModel chartModel = new ReportPatientMainRangeChartModel();

            double[] ranges = { 0, 1.2, 4, 5, 9 };
            chartModel.AddBasicBarRange(50, ranges);
            var text1 = "first value";
            List<DataPoint> pts = new List<DataPoint>
            {
                new DataPoint(8, 50)
            };
            chartModel.AddBasicFirstSeries(pts, text1, "%", text1);

            var text2 = "last value";
            List<DataPoint> pts2 = new List<DataPoint>
            {
                new DataPoint(2, 50)
            };
            chartModel.AddBasicLastSeries(pts2, text2, "%", text2);

            return chartModel;
        }

        /// <summary>
        /// A translucent yellow bar from 0 to 100 with half height 3 spans Y 47–53. No unit or
        /// caption is passed, so the markers are labelled only "8" and "2", and the X axis becomes
        /// 0–100.
        /// </summary>
        public static ReportPatientMainRangeChartModel FakeNoRangeChartModel()
        {
            ReportPatientMainRangeChartModel chartModel = new ReportPatientMainRangeChartModel();
            OxyColor barColor1 = OxyColor.FromAColor(50, OxyColors.Yellow);
            chartModel.AddBar(50, 0, 100, barColor1, 3);

            var text1 = "first value";
            List<DataPoint> pts = new List<DataPoint>
            {
                new DataPoint(8, 50)
            };
            chartModel.AddBasicFirstSeries(pts, text1);

            var text2 = "last value";
            List<DataPoint> pts2 = new List<DataPoint>
            {
                new DataPoint(2, 50)
            };
            chartModel.AddBasicLastSeries(pts2, text2);

            return chartModel;
        }

        /// <summary>
        /// The axes must exist before any Add call, because ExpandXAxisRange reads the hidden X
        /// axis by key and would get null without it.
        /// </summary>
        public ReportPatientMainRangeChartModel()
        {
            _plotModel = BasicPlotModel();
            AddAxes();
        }

        /// <summary>
        /// plot model with only single range bar
        /// </summary>
        /// <param name="ranges"></param>
        /// <param name="firstValue"></param>
        /// <param name="lastValue"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public PlotModel GetSingleRangeBarPlot(
            double[] ranges, double firstValue, double lastValue, string unit)
        {
            // Fixed row in the middle of the 0–100 hidden Y axis.
            var singleBarYNumber = 50;

            // The chart is built on a fresh instance, so this instance's plot is not changed and
            // the caller gets a separate PlotModel.
            ReportPatientMainRangeChartModel chartModel = new ReportPatientMainRangeChartModel();

            chartModel.AddBasicBarRange(singleBarYNumber, ranges);
            var text1 = "first value";
            List<DataPoint> pts = new List<DataPoint>
            {
                new DataPoint(firstValue, singleBarYNumber)
            };
            chartModel.AddBasicFirstSeries(pts, text1);

            var text2 = "last value";
            List<DataPoint> pts2 = new List<DataPoint>
            {
                new DataPoint(lastValue, singleBarYNumber)
            };
            chartModel.AddBasicLastSeries(pts2, text2);

            return chartModel.PlotModel;
        }

        /// <summary>
        /// Draws one bar from the smallest to the largest of the three values and then one marker
        /// per value in its own colour. For example, first 3, last 6 and reference 5 give a bar
        /// over X 3–6 and Y 43–57, with markers at 3, 6 and 5, each captioned with its title.
        /// </summary>
        public PlotModel GetReferencePlot(double referenceValue, double firstValue, double lastValue, string unit)
        {
            var singleBarYNumber = 50;

            ReportPatientMainRangeChartModel chartModel = new ReportPatientMainRangeChartModel();

            List<double> values = new List<double>{ firstValue, lastValue, referenceValue };
            List<string> titles = new List<string> { "first", "last", "reference" };

            var barColor = OxyColor.FromAColor(50, OxyColors.Yellow);
            var minX = values.Min();
            var maxX = values.Max();
            chartModel.AddBar(singleBarYNumber, minX, maxX, barColor, 7);

            for (int i = 0; i < values.Count; i++)
            {
                chartModel.AddSeries(
                    new DataPoint(values[i], singleBarYNumber),
                    titles[i],
                    colors[i],
                    OxyColor.FromAColor(100, colors[i]),
                    unit,
                    titles[i]);
            }

            return chartModel.PlotModel;
        }

        /// <summary>
        /// Each segment runs from one ranges entry to the next. An empty array adds no segments,
        /// but ranges.Min() then throws InvalidOperationException.
        /// </summary>
        public void AddBasicBarRange(double y, double[] ranges, string unit = "")
        {
            foreach (var barPart in CreateBasicRangeBar(y, ranges,unit))
            {
                PlotModel.Annotations.Add(barPart);
            }

            ExpandXAxisRange(ranges.Min(), ranges.Max());
        }


        /// <summary>
        /// Adds one unlabelled rectangle covering y ± height.
        /// </summary>
        public void AddBar(double y, double minX, double maxX, OxyColor color, double height)
        {
            RectangleAnnotation barPart = CreateBarAnnotation(y, minX, maxX, color, height);
            PlotModel.Annotations.Add(barPart);

            ExpandXAxisRange(minX, maxX);
        }

        /// <summary>
        /// AddScore adds the value and caption labels straight to the plot's annotations as each
        /// point is added, and the series itself is attached last.
        /// </summary>
        public void AddBasicFirstSeries(List<DataPoint> points, string title, string unit="", string annotations="")
        {
            LineSeries lineSeries = CreateBasicFirstSeries(title);
            foreach (var p in points)
            {
                AddScore(lineSeries, p, unit, annotations);
            }
            PlotModel.Series.Add(lineSeries);
        }

        public void AddBasicLastSeries(List<DataPoint> points, string title, string unit="", string annotations="")
        {
            LineSeries lineSeries = CreateBasicLastSeries(title);
            foreach (var p in points)
            {
                AddScore(lineSeries, p, unit, annotations);
            }
            PlotModel.Series.Add(lineSeries);
        }


        /// <summary>
        /// Single-point overload: one series with one marker and its labels.
        /// </summary>
        public void AddSeries(DataPoint point, string title, OxyColor strokeColor, OxyColor fillColor, string unit = "", string annotation = "")
        {
            LineSeries lineSeries = CreateLineSeries(title, strokeColor, fillColor);
            AddScore(lineSeries, point, unit, annotation);
            PlotModel.Series.Add(lineSeries);
        }

        public void AddSeries(List<DataPoint> points, string title, OxyColor strokeColor, OxyColor fillColor, string unit = "", string annotation = "")
        {
            LineSeries lineSeries = CreateLineSeries(title, strokeColor, fillColor);
            foreach (var p in points)
            {
                    AddScore(lineSeries, p, unit, annotation);
            }
            PlotModel.Series.Add(lineSeries);
        }

        public LineSeries CreateBasicFirstSeries(string title)
        {
            OxyColor strokeColor = OxyColor.FromAColor(180, OxyColors.White);
            OxyColor fillColor = OxyColors.Yellow;
            return CreateLineSeries(title, fillColor, strokeColor);
        }

        public LineSeries CreateBasicLastSeries(string title)
        {
            OxyColor strokeColor = OxyColor.FromAColor(180, OxyColors.White);
            OxyColor fillColor = OxyColor.Parse(ColorProvider.GetColorString(2));

            return CreateLineSeries(title, fillColor, strokeColor);
        }

        /// <summary>
        /// The category names go on their own left axis with a separate key, while bars and markers
        /// keep using the hidden Y axis.
        /// </summary>
        public void AddCategories(string[] categories)
        {
            CategoryAxis categoryAxis = BasicCategoryAxis();
            categoryAxis.ItemsSource = categories;
            PlotModel.Axes.Add(categoryAxis);
        }

        public static PlotModel BasicPlotModel()
        {
            return new PlotModel
            {
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = false,
            };
        }

        /// <summary>
        /// Centred on the point and drawn above the series so the number sits over the marker. The
        /// Y axis key puts it in the same Y units as the series.
        /// </summary>
        public static TextAnnotation BasicScoreValueAnnotation()
        {
            TextAnnotation basicScoreValueAnnotation = new TextAnnotation
            {
                StrokeThickness = 0,
                TextHorizontalAlignment = HorizontalAlignment.Center,
                TextVerticalAlignment = VerticalAlignment.Middle,
                Font = "Consolas",
                FontSize = 9,
                TextColor = OxyColors.SaddleBrown,
                Layer = AnnotationLayer.AboveSeries,
                YAxisKey = LinearAxisInvisibleYKey
            };
            return basicScoreValueAnnotation;
        }

        /// <summary>
        /// The line colour has alpha 0, so the segments joining points are invisible and a
        /// multi-point series shows only separate size-12 circle markers.
        /// </summary>
        public static LineSeries BasicLineSeries()
        {
            LineSeries result = new LineSeries
            {
                CanTrackerInterpolatePoints = false,
                MarkerType = MarkerType.Circle,
                MarkerSize = 12,
                MarkerStrokeThickness = 3,
                Color = OxyColor.FromAColor(0, OxyColors.White),
            };

            return result;
        }

        public TextAnnotation CreateScoreValueAnnotation(DataPoint position, string text)
        {
            TextAnnotation result = BasicScoreValueAnnotation();
            result.TextPosition = position;
            result.Text = text;
            return result;
        }

        /// <summary>
        /// With top alignment and a screen offset of −20 (screen Y grows downward), the caption
        /// sits above the value label at the same data point.
        /// </summary>
        public TextAnnotation CreateScoreAnnotation(DataPoint position, string text)
        {
            TextAnnotation result = BasicScoreAnnotation();
            result.TextPosition = position;
            result.Text = text;
            result.Offset = new ScreenVector(result.Offset.X, result.Offset.Y - 20);
            return result;
        }

        /// <summary>
        /// add to plot model
        /// </summary>
        /// <param name="position"></param>
        /// <param name="text"></param>
        public void AddScoreValueAnnotation(DataPoint position, string text)
        {
            TextAnnotation currentScoreValueAnnotation = CreateScoreValueAnnotation(position, text);
            PlotModel.Annotations.Add(currentScoreValueAnnotation);
        }

        public void AddScoreAnnotation(DataPoint position, string text)
        {
            TextAnnotation currentScoreAnnotation = CreateScoreAnnotation(position, text);
            PlotModel.Annotations.Add(currentScoreAnnotation);
        }


        /// <summary>
        /// Fixed 0–100 range, so every row Y and bar half height in this class is in those units.
        /// </summary>
        private LinearAxis BasicInvisibleYAxis()
        {
            LinearAxis result = new LinearAxis
            {
                IsAxisVisible = false,
                Position = AxisPosition.Left,
                Key = LinearAxisInvisibleYKey,
                Minimum = 0,
                Maximum = 100,
                
            };

            return result;
        }

        /// <summary>
        /// No Minimum or Maximum is set here; ExpandXAxisRange sets them as content is added.
        /// </summary>
        private LinearAxis BasicInvisibleXAxis()
        {
            LinearAxis result = new LinearAxis
            {
                IsAxisVisible = false,
                Position = AxisPosition.Bottom,
                Key = LinearAxisInvisibleXKey,
            };
            return result;
        }

        private CategoryAxis BasicCategoryAxis()
        {
            CategoryAxis result = new CategoryAxis
            {
                Position = AxisPosition.Left,
                Key = CategoryAxisKey,
                TextColor = OxyColors.Gray,
                FontSize = 8,
                MajorGridlineColor = OxyColors.Gray,
                AxislineColor = OxyColors.Gray,
                TicklineColor = OxyColors.Gray,
                Angle = -90,
            };
            return result;
        }

        private RectangleAnnotation BasicRectangleAnnotation()
        {
            RectangleAnnotation result = new RectangleAnnotation
            {
                Layer = AnnotationLayer.BelowSeries,
                StrokeThickness = .5,
                TextColor = OxyColors.White,
                Stroke = OxyColors.White,
                FontSize = 9,
                XAxisKey = LinearAxisInvisibleXKey,
                YAxisKey = LinearAxisInvisibleYKey
            };
            return result;
        }

        /// <summary>
        /// Colours run from yellow-green to orange-red, both at alpha 180, across the segments.
        /// </summary>
        private List<RectangleAnnotation> CreateBasicRangeBar(double y, double[] ranges, string unit = "")
        {
            byte alpha = 180;
            var from = OxyColor.FromAColor(alpha, OxyColors.YellowGreen);
            var to = OxyColor.FromAColor(alpha, OxyColors.OrangeRed);

            //minus one until last
            var count = ranges.Length - 1;

            List<RectangleAnnotation> barParts = new List<RectangleAnnotation>();

            for (int i = 0; i < count; i++)
            {
                // progress spans 0 to 1 over the segments: with count 4 the values are 0, 1/3, 2/3
                // and 1, so the first segment is pure yellow-green and the last pure orange-red.
                var progress = i / (count - 1d);
                var nextColor = OxyColor.Interpolate(from, to, progress);

                barParts.Add((CreateBarRangeAnnotation(y, ranges[i], ranges[i + 1], nextColor, unit)));
            }
            return barParts;
        }

        private RectangleAnnotation CreateBarRangeAnnotation(double y, double minRange, double maxRange, OxyColor color, string unit = "", double height = 15)
        {
            RectangleAnnotation newRectangle = CreateBarAnnotation(y, minRange, maxRange, color, height);

            // The label shows the segment's upper limit with the unit, for example "1.2 %"
            // followed by spaces, anchored at the segment's right edge. ToString uses the current
            // culture.
            newRectangle.Text = maxRange.ToString() + " " + unit + "       ";
            newRectangle.TextPosition = new DataPoint(newRectangle.MaximumX, y); ;
            newRectangle.TextHorizontalAlignment = HorizontalAlignment.Left;

            return newRectangle;
        }

        /// <summary>
        /// height is a half height, so y 50 with height 15 covers Y 35–65 in hidden-axis units.
        /// </summary>
        private RectangleAnnotation CreateBarAnnotation(double y, double minRange, double maxRange, OxyColor color, double height = 15)
        {
            RectangleAnnotation newRectangle = BasicRectangleAnnotation();

            newRectangle.Fill = color;
            newRectangle.MinimumY = y - height;
            newRectangle.MaximumY = y + height;
            newRectangle.MinimumX = minRange;
            newRectangle.MaximumX = maxRange;
            return newRectangle;
        }


        

        /// <summary>
        /// Top alignment lets the text hang from its position; CreateScoreAnnotation then shifts it
        /// upward by its offset.
        /// </summary>
        public static TextAnnotation BasicScoreAnnotation()
        {
            TextAnnotation basicScoreValueAnnotation = new TextAnnotation
            {
                StrokeThickness = 0,
                TextHorizontalAlignment = HorizontalAlignment.Center,
                TextVerticalAlignment = VerticalAlignment.Top,
                Font = "Consolas",
                FontSize = 9,
                TextColor = OxyColors.Gray,
                Layer = AnnotationLayer.AboveSeries
            };
            return basicScoreValueAnnotation;
        }

        /// <summary>
        /// Both axis keys are set so the markers share coordinates with the bars and labels.
        /// </summary>
        private LineSeries CreateLineSeries(string title, OxyColor strokeColor, OxyColor fillColor)
        {
            LineSeries lineSeries = BasicLineSeries();

            lineSeries.Title = title;

            lineSeries.MarkerFill = fillColor;
            lineSeries.MarkerStroke = strokeColor;

            lineSeries.XAxisKey = LinearAxisInvisibleXKey;
            lineSeries.YAxisKey = LinearAxisInvisibleYKey;
            return lineSeries;
        }


        /// <summary>
        /// add to series, changes both plot model and series
        /// </summary>
        /// <param name="series"></param>
        /// <param name="point"></param>
        /// <param name="unit"></param>
        private void AddScore(LineSeries series, DataPoint point, string unit = "", string annotation = "")
        {
            // The label is X followed by the unit, so X 8 with unit "%" gives "8%".
            series.Points.Add(point);
            AddScoreValueAnnotation(point, point.X.ToString() + unit);

            // A caption is added only for non-blank text, so the default "" adds none.
            if (!String.IsNullOrWhiteSpace(annotation))
            {
                AddScoreAnnotation(point, annotation);
            }
            // Widening with the point's own X keeps markers outside the bar visible: a point at 12
            // with ranges 0–9 raises the maximum to 12.
            ExpandXAxisRange(point.X, point.X);
        }

        /// <summary>
        /// Both hidden axes carry the keys that the Linear...Invisible properties and every
        /// annotation and series rely on.
        /// </summary>
        private void AddAxes()
        {
            PlotModel.Axes.Add(BasicInvisibleXAxis());
            PlotModel.Axes.Add(BasicInvisibleYAxis());
        }

        /// <summary>
        /// Turns the legend on outside the plot at top right, laid out horizontally in small grey
        /// text, undoing the IsLegendVisible false set in BasicPlotModel.
        /// </summary>
        private void AddLegend()
        {
            PlotModel.LegendPlacement = LegendPlacement.Outside;
            PlotModel.LegendPadding = 0;
            PlotModel.LegendMargin = 0;
            PlotModel.LegendOrientation = LegendOrientation.Horizontal;
            PlotModel.LegendSymbolLength = 1;
            PlotModel.LegendPosition = LegendPosition.TopRight;
            PlotModel.LegendTextColor = OxyColors.Gray;
            PlotModel.LegendFontSize = 8;
            PlotModel.LegendBackground = OxyColors.White;
            PlotModel.IsLegendVisible = true;
            PlotModel.LegendSymbolMargin = 15;
        }

        /// <summary>
        /// expand larger of will be wider
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private void ExpandXAxisRange(double min, double max)
        {
            // A new LinearAxis has NaN limits, so the first call sets both. Later calls only
            // widen: after a 0–9 bar, a point at 8 changes nothing, while a point at −1 lowers the
            // minimum to −1. The range never shrinks.
            if (Double.IsNaN(LinearAxisInvisibleX.Minimum) || LinearAxisInvisibleX.Minimum > min)
            {
                LinearAxisInvisibleX.Minimum = min;
            }
            if (Double.IsNaN(LinearAxisInvisibleX.Maximum) || LinearAxisInvisibleX.Maximum < max)
            {
                LinearAxisInvisibleX.Maximum = max;
            }
        }
    }
}
