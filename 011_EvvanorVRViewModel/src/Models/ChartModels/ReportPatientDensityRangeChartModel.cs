/*
 * Draws angle ranges as filled sectors of a unit circle on a plot with two hidden linear axes,
 * each spanning -1.2 to 1.2. Angles in degrees are converted to radians and mapped to x = sin and
 * y = cos, so 0° points up and angles grow clockwise. Each sector is an AreaSeries whose Points
 * trace the arc and whose Points2 holds only the origin, which closes the filled area back to the
 * centre. Fake assembles a sample: a grey full disc, a white widest range, one yellow-green slice
 * per sample angle, and an image overlay read from a relative path.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class ReportPatientDensityRangeChartModel
    {
        /// <summary>
        /// Protected so derived models can add to the same plot that the PlotModel property
        /// exposes.
        /// </summary>
        protected PlotModel _plotModel;
        /// <summary>
        /// Key linking the image annotation to the hidden Y axis; it must match the axis Key set in
        /// BasicInvisibleYAxis.
        /// </summary>
        private static string _linearAxisInvisibleYKey = "invisibleY";
        private static string _linearAxisInvisibleXKey = "invisibleX";
        protected static string LinearAxisInvisibleYKey { get => _linearAxisInvisibleYKey; }
        protected static string LinearAxisInvisibleXKey { get => _linearAxisInvisibleXKey; }

        public PlotModel PlotModel { get => _plotModel;}

        public static ReportPatientDensityRangeChartModel Fake()
        {
   
            // Sample angles in degrees; each becomes a slice that ends at 180°, which is straight
            // down.
            var angles = new double[] { 40,50,70,91,133,120,121,140,150,170,190};
            var result = new ReportPatientDensityRangeChartModel();

            //Adding axis color range
            result.AddBackgroundSeries();
            //Adding full handed mode
            result.AddMaxRanges(180 - angles.Max(), 180, 0.1);

            //Adding slices
            for (int i = 0; i < angles.Length; i++)
            {
                // For example, angle 40 gives a slice from 140° to 180°, a wedge between the lower
                // right and straight down. Series added later are drawn over earlier ones.
                result.AddSlice(180 - angles[i], 180, 0.1);
            }

            //Add a side image
            OxyImage oxyImage;
            // The path is resolved against the process's current directory, and FileMode.Open
            // throws if the file is not there; the using block closes the file once the image is
            // constructed.
            using (var stream = new FileStream(@"..\..\Img\Others\ParamsIcons\FullHandRightSide.png", FileMode.Open))
            {
                oxyImage = new OxyImage(stream);
            }
            var image = CreateImageNotesAnnotation(oxyImage);
            result._plotModel.Annotations.Add(image);

            return result;
        }

        public ReportPatientDensityRangeChartModel()
        {
            // The plot has no border and no legend; the hidden axes added next define the
            // coordinate space for every sector.
            _plotModel = BasicPlotModel();
            AddAxes();
        }

        private void AddAxes()
        {
            _plotModel.Axes.Add(BasicInvisibleXAxis());
            _plotModel.Axes.Add(BasicInvisibleYAxis());
        }

        public static PlotModel BasicPlotModel()
        {
            return new PlotModel
            {
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = false,
            };
        }

        private LinearAxis BasicInvisibleXAxis()
        {
            return new LinearAxis
            {
                IsAxisVisible = false,
                Position = AxisPosition.Bottom,
                Key = LinearAxisInvisibleXKey,
                Maximum = 1.2,
                Minimum = -1.2
            };
        }

        private LinearAxis BasicInvisibleYAxis()
        {
            return new LinearAxis
            {
                IsAxisVisible = false,
                Position = AxisPosition.Left,
                Key = LinearAxisInvisibleYKey,
                Maximum = 1.2,
                Minimum = -1.2
            };
        }

        public void AddSlice(double min, double max, double rate)
        {
            var series = BasicSliceSeries();
            var circleCoords = CreateCircleSeries(min, max, rate);
            series.Points.AddRange(circleCoords);
            // A single origin point as the second boundary makes the filled area run from the arc
            // back to the centre, giving a wedge.
            series.Points2.Add(new DataPoint(0, 0));
            _plotModel.Series.Add(series);
        }

        public void AddMaxRanges(double min, double max, double rate)
        {
            var series = BasicMaxRangesSeries();
            var circleCoords = CreateCircleSeries(min, max, rate);
            series.Points.AddRange(circleCoords);
            series.Points2.Add(new DataPoint(0, 0));
            _plotModel.Series.Add(series);
        }

        public void AddBackgroundSeries()
        {
            var series = BasicBackgroundSeries();
            // The range 0 to 360° becomes 0 to 2π radians at a 0.1 step: about 63 stepped points
            // plus the exact 2π endpoint, closing the full disc.
            var circleCoords = CreateCircleSeries(0, 360, 0.1);
            series.Points.AddRange(circleCoords);
            series.Points2.Add(new DataPoint(0, 0));
            _plotModel.Series.Add(series);
        }

        public static AreaSeries BasicMaxRangesSeries()
        {
            return new AreaSeries
            {
                Color = OxyColors.White,
                StrokeThickness = 2,
            };
        }

        public static AreaSeries BasicBackgroundSeries()
        {
            return new AreaSeries
            {
                Color = OxyColor.FromRgb(210, 210, 210),
                StrokeThickness = 0
            };
        }

        public static AreaSeries BasicSliceSeries()
        {
            return new AreaSeries
            {
                Color = OxyColor.FromAColor(255, OxyColors.YellowGreen),
                StrokeThickness = 2
            };
        }

        public static LineSeries BasicBoundRangeSeries()
        {
            return new LineSeries
            {
                MarkerType = MarkerType.None,
                Color = OxyColors.Black,
                LineStyle = LineStyle.Dash
            };
        }

        public void AddBoundRangeSeries(double angle)
        {
            var series = CreateBoundRangeSeries(angle);
            _plotModel.Series.Add(series);
        }

        public LineSeries CreateBoundRangeSeries(double angle)
        {
            var serie = BasicBoundRangeSeries();
            // Builds a dashed black radius from the circle's edge at the given angle back to the
            // centre; for example, 90° runs from (1, 0) to (0, 0).
            var radians = ConvertToRadians(angle);
            var xy = GetCircleCoord(radians);
            serie.Points.Add(xy);
            serie.Points.Add(new DataPoint(0, 0));
            return serie;
        }

        private List<DataPoint> CreateCircleSeries(double min, double max, double rate)
        {
            // Conversion happens before CreateRange, so the rate is a step in radians, not
            // degrees; 0.1 is about 5.7°.
            double minRadians = ConvertToRadians(min);
            double maxRadians = ConvertToRadians(max);
            List<double> range = CreateRange(minRadians, maxRadians, rate);
            List<DataPoint> result = new List<DataPoint>();
            for (int i = 0; i < range.Count; i++)
            {
                DataPoint xy = GetCircleCoord(range[i]);
                result.Add(xy);
            }
            return result;
        }

        public DataPoint GetCircleCoord(double radians)
        {
            // Sin goes to x and cos goes to y, so 0° maps to (0, 1), 90° to (1, 0) and 180° to (0,
            // -1).
            var x = System.Math.Sin(radians);
            var y = System.Math.Cos(radians);
            return new DataPoint(x, y);
        }

        public double ConvertToRadians(double angle)
        {
            return (System.Math.PI / 180) * angle;
        }

        public List<double> CreateRange(double min, double max, double rate)
        {
            List<double> result = new List<double>();
            // If min is not less than max, the loop adds nothing and the empty list is returned.
            // The step is accumulated in floating point, so the last stepped value can fall just
            // short of max.
            for (double i = min; i < max; i += rate)
            {
                result.Add(i);
            }
            // For 140° to 180° (about 2.443 to 3.142 radians) at a 0.1 step, the loop yields 7
            // values ending at about 3.043, and max is appended as the 8th so the arc ends exactly
            // on the bound.
            if (min < max) // if circle, that will prevent anomaly collapsing
                result.Add(max);
            return result;
        }

        public static ImageAnnotation BasicBackgroundImageAnnotation()
        {
            return new ImageAnnotation
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Middle,
                Width = new PlotLength(200, PlotLengthUnit.ScreenUnits),
                Height = new PlotLength(200, PlotLengthUnit.ScreenUnits),
                YAxisKey = LinearAxisInvisibleYKey,
                XAxisKey = LinearAxisInvisibleXKey
            };
        }

        public static ImageAnnotation CreateImageNotesAnnotation(OxyImage infoNoteImage)
        {
            var image = BasicBackgroundImageAnnotation();
            image.ImageSource = infoNoteImage;
            // The image is drawn above the series, so it overlays the sectors rather than sitting
            // behind them.
            image.Layer = AnnotationLayer.AboveSeries;
            return image;
        }
    }
}
