/*
 * Builds OxyPlot line charts of report values against dates. The constructor creates a PlotModel
 * with three keyed axes: a hidden linear axis, a visible right-hand linear axis and a bottom date
 * axis. Series and annotations bind to them by those keys, and the axis properties find them again
 * by key. Line series are built from DataPoint lists with NaN points dropped. Each series added
 * through AddLineSeries widens the date axis to week-sized margins around its X range, and static
 * helpers switch a series between a bold and a regular look.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Evvanor.Common.Utility;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Evvanor.VR.ViewModel.Models.ChartModels {
    public class ReportMainChartModel {

        #region fields
        /// <summary>
        /// Holds the model built in the constructor; every instance method reads and changes it
        /// through PlotModel.
        /// </summary>
        protected PlotModel _plotModel;

        protected static string LinearAxisInvisibleYKey => _linearAxisInvisibleYKey;
        private static string _linearAxisInvisibleYKey = "invisibleY";

        /// <summary>
        /// Line series and text annotations bind to these keys; the lookup properties return null
        /// if no axis carries the matching key.
        /// </summary>
        protected static string LinearAxisKey => _linearAxisKey;
        private static string _linearAxisKey = "b";

        protected static string DateTimeAxisKey => _dateTimeAxisKey;
        private static string _dateTimeAxisKey = "d";
        #endregion

        #region constructors
        /// <summary>
        /// The date axis starts with Minimum and Maximum unset (NaN), which ExpandDateTimeAxis
        /// treats as having no bounds yet.
        /// </summary>
        public ReportMainChartModel(){
            _plotModel = BasicPlotModel();
            PlotModel.Axes.Add(BasicLinearAxisInvisibleY());
            PlotModel.Axes.Add(BasicLinearAxis());
            PlotModel.Axes.Add(BasicDateTimeAxis());
        }
        #endregion

        #region static factory
        /// <summary>
        /// Builds a model with ten points one week apart starting now, with Y values 0 to 9, one
        /// line series and one text annotation per point. Because DateTime.Now is used, the X
        /// values differ on every call.
        /// </summary>
        public static ReportMainChartModel FakeMainReportChartModel() {
            var dataPoints = new List<DataPoint>();
            for (int i = 0; i < 10; ++i) {
                DataPoint point = CreateWeeklyDataPoint(DateTime.Now.AddDays(7 * i), i);
                dataPoints.Add(point);
            }
            ReportMainChartModel model = new ReportMainChartModel();
            model.AddLineSeries(
                dataPoints,
                "test title",
                ColorProvider.GetColorString(1, 0, 255),
                ColorProvider.GetColorString(1, 0, 255));

            foreach (DataPoint dataPoint in dataPoints) {
                model.AddTextAnnotation(dataPoint, "przykladowa annotacja");
            }

            return model;
        }

        #endregion

        #region instance properties
        public PlotModel PlotModel
            => _plotModel;

        /// <summary>
        /// These lookups run on every access, and ExpandDateTimeAxis reads this one several times
        /// per call.
        /// </summary>
        public DateTimeAxis ReportDateTimeAxis
            => PlotModel.Axes.SingleOrDefault(a => a.Key == DateTimeAxisKey) as DateTimeAxis;

        public LinearAxis ReportLinearAxisInvisibleY
            => PlotModel.Axes.SingleOrDefault(a => a.Key == LinearAxisInvisibleYKey) as LinearAxis;

        public LinearAxis ReportLinearAxis
            => PlotModel.Axes.SingleOrDefault(a => a.Key == LinearAxisKey) as LinearAxis;
        #endregion

        /// <summary>
        /// Unlike the bar chart model, the plot area here gets a one-unit LightGray frame.
        /// </summary>
        public static PlotModel BasicPlotModel()
            => new PlotModel() {
                LegendBorderThickness = 0,
                PlotAreaBorderThickness = new OxyThickness(1),
                IsLegendVisible = false,
                PlotAreaBorderColor = OxyColors.LightGray,
            };
        #region Axes
        public static LinearAxis BasicLinearAxisInvisibleY()
            => new LinearAxis() {
                Key = LinearAxisInvisibleYKey,
                IsAxisVisible = false,
                MinimumPadding = 0.1,
                MaximumPadding = 0.1,
            };

        /// <summary>
        /// Fifteen percent padding leaves room above and below the line; minor ticks have zero
        /// length, so only major ticks of size 3 are drawn.
        /// </summary>
        public static LinearAxis BasicLinearAxis()
            => new LinearAxis() {
                Key = LinearAxisKey,
                Position = AxisPosition.Right,
                MaximumPadding = 0.15,
                MinimumPadding = 0.15,
                MinorTickSize = 0,
                MajorTickSize = 3,
                FontSize = 9,
                TitleFont = "Segoe UI Light",
                TitleColor = OxyColors.Gray,
                TextColor = OxyColors.Gray,
                TicklineColor = OxyColors.LightGray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
            };

        /// <summary>
        /// Labels are dates in yyyy-MM-dd form with weekly intervals, rotated to vertical; Minimum
        /// and Maximum are left to ExpandDateTimeAxis or SetDateTimeAxisBounds.
        /// </summary>
        public static DateTimeAxis BasicDateTimeAxis()
            => new DateTimeAxis() {
                StringFormat = "yyyy-MM-dd",
                IntervalType = DateTimeIntervalType.Weeks,
                Key = DateTimeAxisKey,
                FontSize = 9,
                Angle = -90,
                TextColor = OxyColor.FromRgb(100, 100, 100),
                TicklineColor = OxyColors.LightGray,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.None,
                MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MajorTickSize = 3,
                MinorTickSize = 0,
                Position = AxisPosition.Bottom,
            };
        #endregion

        #region Series
        /// <summary>
        /// Binds X to the date axis and Y to the right linear axis; with interpolation off, the
        /// tracker reports only actual points. These stroke and marker values are the ones
        /// MakeLineSeriesRegular restores.
        /// </summary>
        public static LineSeries BasicLineSeries()
            => new LineSeries() {
                CanTrackerInterpolatePoints = false,
                MarkerType = MarkerType.Circle,
                MarkerSize = 6,
                MarkerStroke = OxyColors.White,
                MarkerStrokeThickness = 2,
                StrokeThickness = 1,
                XAxisKey = DateTimeAxisKey,
                YAxisKey = LinearAxisKey,
            };

        /// <summary>
        /// Labels are rotated to vertical and drawn below the series on the visible linear axis, so
        /// the Y of a position is in that axis's units.
        /// </summary>
        public static TextAnnotation BasicTextAnnotation()
            => new TextAnnotation() {
                StrokeThickness = 0,
                TextHorizontalAlignment = HorizontalAlignment.Right,
                TextVerticalAlignment = VerticalAlignment.Middle,
                TextRotation = -90,
                Font = "Consolas",
                FontSize = 9,
                TextColor = OxyColors.Gray,
                Layer = AnnotationLayer.BelowSeries,
                YAxisKey = LinearAxisKey,
            };

        /// <summary>
        /// Opens the image relative to the process's current directory on every call, and
        /// FileMode.Open throws if the file is missing. The stream is closed once the OxyImage is
        /// built from it. The 20 by 20 screen-unit image uses the hidden axis for Y; callers set X
        /// and OffsetY.
        /// </summary>
        public static ImageAnnotation BasicImageNotesAnnotation() {
            OxyImage image;
            using (FileStream fs = new FileStream("..\\..\\Img\\NoteInfo.png", FileMode.Open, FileAccess.Read)) {
                image = new OxyImage(fs);
            }
            return new ImageAnnotation() {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Width = new PlotLength(20, PlotLengthUnit.ScreenUnits),
                Height = new PlotLength(20, PlotLengthUnit.ScreenUnits),
                YAxisKey = LinearAxisInvisibleYKey,
                ImageSource = image,
            };
        }
        #endregion
        #region static factory
        /// <summary>
        /// X becomes the date in DateTimeAxis's double form, so the point lines up with the date
        /// axis.
        /// </summary>
        public static DataPoint CreateWeeklyDataPoint(DateTime date, double y)
            => DateTimeAxis.CreateDataPoint(date, y);

        /// <summary>
        /// Both colours go through OxyColor.Parse; color sets the line and fillColor the marker
        /// interior.
        /// </summary>
        public static LineSeries CreateReportLineSeries(string title, string color, string fillColor, object tag = null) {
            LineSeries lineSeries = BasicLineSeries();
            lineSeries.Title = title;
            lineSeries.Color = OxyColor.Parse(color);
            lineSeries.MarkerFill = OxyColor.Parse(fillColor);
            lineSeries.Tag = tag;
            return lineSeries;
        }

        public static TextAnnotation CreateTextAnnotation(DataPoint position, string text) {
            TextAnnotation annotation = BasicTextAnnotation();
            annotation.TextPosition = position;
            annotation.Text = text;
            // Adds 5 screen units to the Y offset that BasicTextAnnotation left, nudging each
            // label off its data point.
            annotation.Offset = new ScreenVector(annotation.Offset.X, annotation.Offset.Y + 5);
            return annotation;
        }

        /// <summary>
        /// offset is a fraction of the plot area, 0.02 by default; X is the date in the date axis's
        /// double form.
        /// </summary>
        public static ImageAnnotation CreateBasicImageNotesAnnotation(DateTime date, double offset = 0.02, object tag = null) {
            ImageAnnotation annotation = BasicImageNotesAnnotation();
            annotation.X = new PlotLength(DateTimeAxis.ToDouble(date), PlotLengthUnit.Data);
            annotation.OffsetY = new PlotLength(offset, PlotLengthUnit.RelativeToPlotArea);
            annotation.Tag = tag;

            return annotation;
        }

        /// <summary>
        /// Builds the series, then goes through AddLineSeries(LineSeries), so the date axis is
        /// widened too.
        /// </summary>
        public void AddLineSeries(List<DataPoint> points, string title, string color, string fillColor, object tag = null) {
            LineSeries lineSeries = CreateLineSeries(points, title, color, fillColor, tag);
            AddLineSeries(lineSeries);
        }

        /// <summary>
        /// Points with NaN in either coordinate are skipped. Three input points, one with Y = NaN,
        /// give a two-point series; an empty list gives an empty series.
        /// </summary>
        public static LineSeries CreateLineSeries(List<DataPoint> points, string title, string color, string fillColor, object tag = null) {
            LineSeries lineSeries = CreateReportLineSeries(title, color, fillColor, tag);
            foreach(var point in points) {
                if (!double.IsNaN(point.Y) && !double.IsNaN(point.X)) {
                    lineSeries.Points.Add(point);
                }
            }

            return lineSeries;
        }

        /// <summary>
        /// The series is added before the axis is widened; adding a series straight to
        /// PlotModel.Series skips the axis update.
        /// </summary>
        public void AddLineSeries(LineSeries lineSeries) {
            PlotModel.Series.Add(lineSeries);
            UpdateOnAddLineSeries(lineSeries);
        }

        public void AddTextAnnotation(DataPoint position, string text) {
            TextAnnotation textAnnotation = CreateTextAnnotation(position, text);
            PlotModel.Annotations.Add(textAnnotation);
        }

        /// <summary>
        /// An empty series leaves the axis unchanged, which also keeps Min and Max from throwing on
        /// an empty sequence.
        /// </summary>
        protected void UpdateOnAddLineSeries(LineSeries lineSeries) {
            if (lineSeries.Points.Count == 0) {
                return;
            }
            var xMin = lineSeries.Points.Min(p => p.X);
            var xMax = lineSeries.Points.Max(p => p.X);
            ExpandDateTimeAxis(xMin, xMax);
        }

        /// <summary>
        /// Only widens: a bound is replaced when it is unset (NaN) or the new data falls outside
        /// it, and it is never narrowed. The new bound is the date GetWeekStartDate returns for the
        /// extreme point, moved seven days further out. If that date is a Monday for the earliest
        /// point, Minimum becomes the Monday one week before.
        /// </summary>
        protected void ExpandDateTimeAxis(double min, double max) {
            if (Double.IsNaN(ReportDateTimeAxis.Minimum) || ReportDateTimeAxis.Minimum > min) {
                var minDateTime = DateTimeAxis.ToDateTime(min);
                ReportDateTimeAxis.Minimum = DateTimeAxis.ToDouble(minDateTime.GetWeekStartDate().AddDays(-7));
            }

            if (Double.IsNaN(ReportDateTimeAxis.Maximum) || ReportDateTimeAxis.Maximum < max) {
                var maxDateTime = DateTimeAxis.ToDateTime(max);
                ReportDateTimeAxis.Maximum = DateTimeAxis.ToDouble(maxDateTime.GetWeekStartDate().AddDays(7));
            }
        }

        /// <summary>
        /// Overwrites both bounds exactly, without the week margins; a later AddLineSeries still
        /// widens them if its points fall outside.
        /// </summary>
        public void SetDateTimeAxisBounds(DateTime minDate, DateTime maxDate) {
            ReportDateTimeAxis.Minimum = DateTimeAxis.ToDouble(minDate);
            ReportDateTimeAxis.Maximum = DateTimeAxis.ToDouble(maxDate);
        }
        #endregion

        #region factory serialization
        /// <summary>
        /// lineStyle is converted to a LineStyle with ParseEnum; every other setting comes from the
        /// four-argument overload.
        /// </summary>
        public static LineSeries CreateReportLineSeries(string title, string color, string fillColor, string lineStyle, object tag = null) {
            LineSeries lineSeries = CreateReportLineSeries(title, color, fillColor, tag);
            lineSeries.LineStyle = lineStyle.ParseEnum<LineStyle>();
            return lineSeries;
        }
        #endregion

        #region factory serialization

        /// <summary>
        /// Gives a thicker line and larger black-outlined markers; MakeLineSeriesRegular sets these
        /// same four properties back to the BasicLineSeries values.
        /// </summary>
        public static void MakeLineSeriesBold(LineSeries lineSeries) {
            lineSeries.StrokeThickness = 3;
            lineSeries.MarkerSize = 7;
            lineSeries.MarkerStroke = OxyColors.Black;
            lineSeries.MarkerStrokeThickness = 1;
        }

        public static void MakeLineSeriesRegular(LineSeries lineSeries) {
            lineSeries.StrokeThickness = 1;
            lineSeries.MarkerSize = 6;
            lineSeries.MarkerStroke = OxyColors.White;
            lineSeries.MarkerStrokeThickness = 2;
        }

        #endregion
    }
}
