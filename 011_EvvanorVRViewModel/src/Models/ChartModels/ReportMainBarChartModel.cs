/*
 * Builds OxyPlot column charts for reports. The constructor assembles a PlotModel with a hidden
 * linear Y axis, a category axis and a zero baseline. The static factories create preconfigured
 * column series and text, arrow and image annotations; no series are added here. Axes are found
 * again by their Key strings, so those keys must stay unique within the model. The note-image
 * annotation comes from ReportMainChartModel and resolves its axis only because both classes use
 * the same hidden-axis key string.
 */
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Evvanor.VR.ViewModel.Models.ChartModels {
    public class ReportMainBarChartModel {
        #region fields
        /// <summary>
        /// Created once in the constructor and exposed through PlotModel; the axis properties
        /// search its Axes collection on every read.
        /// </summary>
        protected PlotModel _plotModel;

        /// <summary>
        /// The hidden axis and the baseline annotation share this key; the line finds its axis
        /// through it, so changing the key on one side alone detaches the line.
        /// </summary>
        protected static string LinearAxisInvisibleYKey => _linearAxisInvisibleYKey;
        private static string _linearAxisInvisibleYKey = "invisibleY";

        protected static string CategoryAxisKey => _categoryAxisKey;
        private static string _categoryAxisKey = "columnAxis";
        #endregion

        #region constructors
        /// <summary>
        /// Each new instance gets its own axes and baseline; no series or labels are added here.
        /// </summary>
        public ReportMainBarChartModel() {
            _plotModel = BasicPlotModel();
            PlotModel.Axes.Add(BasicLinearAxisInvisibleY());
            PlotModel.Axes.Add(BasicCategoryAxis());
            PlotModel.Annotations.Add(BasicLineAnnotation());
        }
        #endregion

        #region instance properties
        public PlotModel PlotModel
            => _plotModel;

        /// <summary>
        /// SingleOrDefault returns null when no axis has the key or the match is not a LinearAxis,
        /// and throws InvalidOperationException if two axes share the key.
        /// </summary>
        public LinearAxis ReportLinearAxisInvisibleY
            => PlotModel.Axes.SingleOrDefault(a => a.Key == LinearAxisInvisibleYKey) as LinearAxis;

        public CategoryAxis CategoryAxis
            => PlotModel.Axes.SingleOrDefault(a => a.Key == CategoryAxisKey) as CategoryAxis;
        #endregion

        #region static factory
        /// <summary>
        /// Zero border thickness hides the plot-area frame, so the LightGray border colour shows
        /// only if the thickness is raised.
        /// </summary>
        public static PlotModel BasicPlotModel() {
            return new PlotModel() {
                LegendBorderThickness = 0,
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = false,
                PlotAreaBorderColor = OxyColors.LightGray,
            };
        }

        /// <summary>
        /// Ten percent padding on each end keeps the highest and lowest columns off the plot edges;
        /// the axis still scales the data while its labels and ticks stay hidden.
        /// </summary>
        public static LinearAxis BasicLinearAxisInvisibleY() {
            return new LinearAxis() {
                Key = LinearAxisInvisibleYKey,
                IsAxisVisible = false,
                MinimumPadding = 0.1,
                MaximumPadding = 0.1,
            };
        }

        public static CategoryAxis BasicCategoryAxis() {
            // Labels are rotated to vertical and read from each item's Key property; MinorStep 1
            // gives one step per category.
            return new CategoryAxis {
                Angle = -90,
                LabelField = "Key",
                TextColor = OxyColors.Gray,
                MinorStep = 1,
                TickStyle = TickStyle.None,
                FontSize = 10,
                Key = CategoryAxisKey,
            };
        }

        /// <summary>
        /// Draws a horizontal line at value 0 of the hidden axis, above the columns, marking the
        /// baseline between positive and negative bars.
        /// </summary>
        public static LineAnnotation BasicLineAnnotation() {
            return new LineAnnotation() {
                Layer = AnnotationLayer.AboveSeries,
                Y = 0,
                StrokeThickness = 1,
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromRgb(180, 180, 180),
                YAxisKey = LinearAxisInvisibleYKey,
            };
        }

        public static ColumnSeries BasicColumnSeries() {
            return new ColumnSeries {
                StrokeThickness = 1,
                StrokeColor = OxyColors.White,
            };
        }

        /// <summary>
        /// color goes through OxyColor.Parse, so it must be a string that parser accepts;
        /// trackerKey picks the tracker template for this series.
        /// </summary>
        public static ColumnSeries CreateColumnSeries(string color, string trackerKey) {
            ColumnSeries columnSeries = BasicColumnSeries();
            columnSeries.FillColor = OxyColor.Parse(color);
            columnSeries.TrackerKey = trackerKey;
            return columnSeries;
        }

        public static TextAnnotation BasicTextAnnotation()
            => new TextAnnotation() {
                TextHorizontalAlignment = HorizontalAlignment.Center,
                TextVerticalAlignment = VerticalAlignment.Middle,
                StrokeThickness = 0,
                FontSize = 8,
            };

        public static TextAnnotation CreateTextAnnotation(DataPoint position, string text) {
            TextAnnotation button = BasicTextAnnotation();
            button.TextPosition = position;
            button.Text = text;
            return button;
        }

        public static ArrowAnnotation BasicArrowAnnotation() {
            return new ArrowAnnotation() {
                TextRotation = -90,
                FontSize = 9,
                TextColor = OxyColors.Gray,
                Color = OxyColors.Green,

            };
        }

        /// <summary>
        /// The arrow points from 20% of y down to the zero line, with its label just past the tail
        /// at 22%; for y = 50 it runs from (0, 10) to (0, 0) with text at (0, 11). X is fixed at 0.
        /// Text aligns left for positive y and right for zero or negative y.
        /// </summary>
        public static ArrowAnnotation CreateArrowAnnotation(double y, string text) {
            ArrowAnnotation arrow = BasicArrowAnnotation();
            arrow.StartPoint = new DataPoint(0, 0.2 * y);
            arrow.TextPosition = new DataPoint(0, 0.22 * y);
            arrow.EndPoint = new DataPoint(0, 0);
            arrow.Text = text;
            arrow.TextVerticalAlignment = VerticalAlignment.Middle;
            if(y > 0) {
                arrow.TextHorizontalAlignment = HorizontalAlignment.Left;
            } else {
                arrow.TextHorizontalAlignment = HorizontalAlignment.Right;
            }
            return arrow;
        }

        /// <summary>
        /// Reuses the main chart's image annotation, including its YAxisKey; that key resolves here
        /// because this class uses the same hidden-axis key string.
        /// </summary>
        public static ImageAnnotation BasicImageNotesAnnotation()
            => ReportMainChartModel.BasicImageNotesAnnotation();

        /// <summary>
        /// x is in data units along the category axis and offset is a fraction of the plot area. A
        /// negative offset aligns the image's bottom to its point; zero or positive aligns its top.
        /// tag is stored on the annotation as given.
        /// </summary>
        public static ImageAnnotation CreateImageNotesAnnotation(double x, double offset, object tag = null) {
            ImageAnnotation annotation = BasicImageNotesAnnotation();
            annotation.Tag = tag;
            annotation.Layer = AnnotationLayer.AboveSeries;

            annotation.X = new PlotLength(x, PlotLengthUnit.Data);
            annotation.OffsetY = new PlotLength(offset, PlotLengthUnit.RelativeToPlotArea);
            if (offset < 0) {
                annotation.VerticalAlignment = VerticalAlignment.Bottom;
            } else {
                annotation.VerticalAlignment = VerticalAlignment.Top;
            }

            return annotation;
        }

        #endregion
    }
}
