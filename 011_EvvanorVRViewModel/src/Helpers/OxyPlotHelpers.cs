/*
 * Makes independent copies of OxyPlot annotations, series and axes. Each public method tests the
 * runtime type of its argument against a fixed list, builds a new object of the matched type and
 * sets the properties specific to that type. It then calls a private helper that copies the
 * properties the type shares with its base class. Subclasses are tested before the classes they
 * derive from, so the copy keeps the most specific type found. Data points are rebuilt as new
 * values, while reference-typed properties such as Tag, Font or LabelFormatter are assigned, not
 * cloned. Any type not in a list ends in NotSupportedException.
 */
using Evvanor.VR.ViewModel.Models.ChartModels;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;

namespace Evvanor.VR.ViewModel.Helpers
{
    /// <summary>
    /// contains various helpers for graphs behaviors
    /// </summary>
    public class OxyPlotHelpers
    {
        /// <summary>
        /// method for copying annotations of various types
        /// constanly spreading with new types needed
        /// </summary>
        /// <param name="anno"></param>
        /// <returns>clone of the Annotation object, reuturning implementated type</returns>
        public static Annotation CopyAnnotations(Annotation anno)
        {
            if (anno is EventBarAnnotation)
            {
                EventBarAnnotation current = anno as EventBarAnnotation;
                // The event bar is rebuilt through its constructor from end time, duration and
                // type. Whatever the constructor derives for bounds or text is then overwritten
                // with the original's values by the rectangle copy below.
                EventBarAnnotation copy = new EventBarAnnotation(current.EndTime, current.DurationInMiliseconds, current.Type)
                {
                    TextPadding = current.TextPadding
                };
                CopyRectangleAnnotationBasic(copy, current);
                return copy;
            }
            if (anno is PauseAnnotation)
            {
                PauseAnnotation current = anno as PauseAnnotation;
                // The rectangle and base helpers still run after Clone. The copy's bounds, text
                // and axis keys therefore equal the original's whatever Clone itself covers.
                PauseAnnotation copy = (PauseAnnotation)current.Clone(); 
                CopyRectangleAnnotationBasic(copy, current);
                return copy;
            }
            if (anno is RectangleAnnotationWithTextCollapsing)
            {
                RectangleAnnotationWithTextCollapsing current = anno as RectangleAnnotationWithTextCollapsing;
                RectangleAnnotationWithTextCollapsing copy = new RectangleAnnotationWithTextCollapsing()
                {
                    TextPadding = current.TextPadding,
                }; ;
                CopyRectangleAnnotationBasic(copy, current);
                return copy;
            }
            // This branch is reached only by rectangle annotations that did not match the three
            // checks above. Moving this check higher would turn those subclasses into plain
            // RectangleAnnotation copies and drop their extra fields.
            if (anno is RectangleAnnotation)
            {
                RectangleAnnotation current = anno as RectangleAnnotation;
                RectangleAnnotation copy = new RectangleAnnotation();
                CopyRectangleAnnotationBasic(copy, current);
                return copy;
            }
            if (anno is PointAnnotation)
            {
                PointAnnotation current = anno as PointAnnotation;
                PointAnnotation copy = new PointAnnotation()
                {
                    Shape = current.Shape,
                    Size = current.Size,
                    CustomOutline = current.CustomOutline,
                    Fill = current.Fill,
                    Text = current.Text,
                    TextMargin = current.TextMargin,
                    TextColor = current.TextColor,
                    TextHorizontalAlignment = current.TextHorizontalAlignment,
                    TextVerticalAlignment = current.TextVerticalAlignment,
                    TextRotation = current.TextRotation,
                    TextPosition = current.TextPosition,
                    StrokeThickness = current.StrokeThickness,
                };
                // Point, arrow, image, text and line annotations are not rectangles, so they take
                // only the base helper.
                CopyAnnotationBasic(copy, current);
                return copy;
            }

            if (anno is ArrowAnnotation)
            {
                ArrowAnnotation current = anno as ArrowAnnotation;
                ArrowAnnotation copy = new ArrowAnnotation()
                {
                    ArrowDirection = current.ArrowDirection,
                    Color = current.Color,
                    EndPoint = current.EndPoint,
                    StartPoint = current.StartPoint,
                    HeadLength = current.HeadLength,
                    HeadWidth = current.HeadWidth,
                    Text = current.Text,
                    TextPosition = current.TextPosition,
                    StrokeThickness = current.StrokeThickness,
                };
                CopyAnnotationBasic(copy, current);
                return copy;
            }
            if (anno is ImageAnnotation)
            {
                ImageAnnotation current = anno as ImageAnnotation;
                ImageAnnotation copy = new ImageAnnotation()
                {
                    HorizontalAlignment = current.HorizontalAlignment,
                    VerticalAlignment = current.VerticalAlignment,
                    Width = current.Width,
                    Height = current.Height,
                    ImageSource = current.ImageSource,
                    X = current.X,
                    Y = current.Y,
                    OffsetX = current.OffsetX,
                    OffsetY = current.OffsetY,
                };
                CopyAnnotationBasic(copy, current);
                return copy;
            }
            if (anno is TextAnnotation)
            {
                TextAnnotation current = anno as TextAnnotation;
                TextAnnotation copy = new TextAnnotation()
                {
                    StrokeThickness = current.StrokeThickness,
                    TextHorizontalAlignment = current.TextHorizontalAlignment,
                    TextVerticalAlignment = current.TextVerticalAlignment,
                    FontSize = current.FontSize,
                    TextPosition = current.TextPosition,
                    Text = current.Text,
                    Offset = current.Offset,
                    TextRotation = current.TextRotation,
                };
                CopyAnnotationBasic(copy, current);
                return copy;
            }
            if (anno is LineAnnotation)
            {
                LineAnnotation current = anno as LineAnnotation;
                // Type is copied together with X and Y, which keeps a horizontal or vertical line
                // at the same place on the same axis.
                LineAnnotation copy = new LineAnnotation()
                {
                    StrokeThickness = current.StrokeThickness,
                    TextHorizontalAlignment = current.TextHorizontalAlignment,
                    TextVerticalAlignment = current.TextVerticalAlignment,
                    FontSize = current.FontSize,
                    TextPosition = current.TextPosition,
                    Text = current.Text,
                    Type = current.Type,
                    LineStyle = current.LineStyle,
                    Color = current.Color,
                    X = current.X,
                    Y = current.Y
                };
                CopyAnnotationBasic(copy, current);
                return copy;
            }
            // A null argument fails every `is` test and reaches this line, where GetType throws
            // NullReferenceException instead of NotSupportedException.
            throw new NotSupportedException(String.Format("{0} not supported", anno.GetType()));
        }

        /// <summary>
        /// The order of checks is TwoColorAreaSeries, AreaSeries, LineSeries, ColumnSeries. All
        /// three area and line types go through CopyLineSeriesBasic, so a broader test placed first
        /// would catch the narrower types.
        /// </summary>
        public static Series CopySeries(Series series)
        {
            if (series is TwoColorAreaSeries)
            {
                TwoColorAreaSeries current = series as TwoColorAreaSeries;
                TwoColorAreaSeries copy = new TwoColorAreaSeries()
                {
                    Color2 = current.Color2,
                    Fill2 = current.Fill2,
                    Fill = current.Fill,
                };
                // Points2 holds the area's second boundary line. Each point is added as a new
                // DataPoint, so adding to or clearing the copy's lists leaves the original's lists
                // unchanged.
                foreach (var p in current.Points2)
                {
                    // Each point keeps its X and Y values.
                    copy.Points2.Add(new DataPoint(p.X, p.Y));
                }
                foreach (var p in current.Points)
                {
                    copy.Points.Add(new DataPoint(p.X, p.Y));
                }
                CopyLineSeriesBasic(copy, current);
                return copy;
            }
            if (series is AreaSeries)
            {
                AreaSeries current = series as AreaSeries;
                AreaSeries copy = new AreaSeries()
                {
                    Color2 = current.Color2,
                    Fill = current.Fill
                };
                foreach (var p in current.Points2)
                {
                    copy.Points2.Add(new DataPoint(p.X, p.Y));
                }
                foreach (var p in current.Points)
                {
                    copy.Points.Add(new DataPoint(p.X, p.Y));
                }
                CopyLineSeriesBasic(copy, current);
                return copy;
            }
            if (series is LineSeries)
            {
                LineSeries current = series as LineSeries;
                LineSeries copy = new LineSeries();
                foreach (var p in current.Points)
                {
                    copy.Points.Add(new DataPoint(p.X, p.Y));
                }
                CopyLineSeriesBasic(copy, current);
                return copy;
            }
            if (series is ColumnSeries)
            {
                ColumnSeries current = series as ColumnSeries;
                ColumnSeries copy = new ColumnSeries();
                foreach (var item in current.Items)
                {
                    // The constructor is given -1 as the category index, and it is replaced at
                    // once from the source item. An item with CategoryIndex 3 ends as 3 in the
                    // copy.
                    var ci = new ColumnItem(item.Value, -1)
                    {
                        Color = item.Color,
                        CategoryIndex = item.CategoryIndex
                    };
                    copy.Items.Add(ci);
                }
                // Items are added before the shared column properties are set. The helper does not
                // touch Items, so this order has no effect on the result.
                CopyColumnSeriesBasic(copy, current);

                return copy;
            }
            throw new NotSupportedException(String.Format("{0} not supported", series.GetType()));
        }

        public static Axis CopyAxis(Axis axis)
        {
            // The specific axis types are tested before LinearAxis, so a date or category axis is
            // not copied as a plain linear axis.
            if (axis is DateTimeAxis)
            {
                DateTimeAxis current = axis as DateTimeAxis;
                DateTimeAxis copy = new DateTimeAxis()
                {
                    IntervalType = current.IntervalType
                };
                CopyAxisBasic(copy, current);
                return copy;
            }
            if (axis is CategoryAxis)
            {
                CategoryAxis current = axis as CategoryAxis;
                CategoryAxis copy = new CategoryAxis();
                copy.LabelField = current.LabelField;
                copy.GapWidth = current.GapWidth;
                copy.IsTickCentered = current.IsTickCentered;
                // Labels are copied one by one into the copy's own ActualLabels list, so the two
                // axes do not share one list.
                foreach (string label in current.ActualLabels)
                {
                    copy.ActualLabels.Add(label);
                }
                CopyAxisBasic(copy, current);
                return copy;
            }
            if (axis is LinearAxis)
            {
                LinearAxis current = axis as LinearAxis;
                LinearAxis copy = new LinearAxis();
                // A plain LinearAxis has no extra fields here and takes only the shared axis
                // properties.
                CopyAxisBasic(copy, current);
                return copy;
            }

            throw new NotSupportedException(String.Format("{0} not supported", axis.GetType()));
        }
        /// <summary>
        /// Copies the rectangle's bounds, fill, stroke, text layout and font, then chains into
        /// CopyAnnotationBasic. Every rectangle branch therefore needs one call to get both layers.
        /// </summary>
        private static void CopyRectangleAnnotationBasic(RectangleAnnotation copy, RectangleAnnotation origin)
        {
            copy.MaximumX = origin.MaximumX;
            copy.MinimumX = origin.MinimumX;
            copy.MaximumY = origin.MaximumY;
            copy.MinimumY = origin.MinimumY;
            copy.Fill = origin.Fill;
            copy.Text = origin.Text;
           
            copy.TextPosition = origin.TextPosition;
            copy.StrokeThickness = origin.StrokeThickness;
            copy.TextRotation = origin.TextRotation;
            copy.TextHorizontalAlignment = origin.TextHorizontalAlignment;
            copy.TextVerticalAlignment = origin.TextVerticalAlignment;
            // Font is set here and set again with the same value by the base helper.
            copy.Font = origin.Font;
            copy.FontSize = origin.FontSize;
            copy.Stroke = origin.Stroke;
            CopyAnnotationBasic(copy, origin);
        }


        /// <summary>
        /// Holds the properties every annotation branch shares. XAxisKey and YAxisKey tie the copy
        /// to axes by Key. The copy therefore only lines up with axes carrying the same keys, and
        /// CopyAxisBasic keeps those keys.
        /// </summary>
        private static void CopyAnnotationBasic(Annotation copy, Annotation origin)
        {
            copy.Layer = origin.Layer;            
            copy.TextColor = origin.TextColor;
            copy.Font = origin.Font;
            copy.Tag = origin.Tag;
            copy.XAxisKey = origin.XAxisKey;
            copy.YAxisKey = origin.YAxisKey;
        }

        /// <summary>
        /// Copies the styling, marker, title and axis-key properties shared by line and area
        /// series. Points are copied by each caller, because area series also carry Points2.
        /// </summary>
        private static void CopyLineSeriesBasic(LineSeries copy, LineSeries origin)
        {
            copy.Background = origin.Background;
            copy.Font = origin.Font;
            copy.Tag = origin.Tag;
            copy.Title = origin.Title;
            copy.Color = origin.Color;
            copy.LineStyle = origin.LineStyle;
            copy.MarkerFill = origin.MarkerFill;
            copy.MarkerSize = origin.MarkerSize;
            copy.MarkerStroke = origin.MarkerStroke;
            copy.MarkerType = origin.MarkerType;
            copy.MarkerStrokeThickness = origin.MarkerStrokeThickness;
            copy.StrokeThickness = origin.StrokeThickness;
            copy.XAxisKey = origin.XAxisKey;
            copy.YAxisKey = origin.YAxisKey;
        }

        /// <summary>
        /// Copies display, range, step, gridline and interaction settings from one axis to another.
        /// Key is included so that series and annotations copied with matching XAxisKey or YAxisKey
        /// still find this axis.
        /// </summary>
        private static void CopyAxisBasic(Axis copy, Axis origin)
        {
            copy.StringFormat = origin.StringFormat;

            copy.IsZoomEnabled = origin.IsZoomEnabled;
            copy.IsPanEnabled = origin.IsPanEnabled;
            copy.MaximumPadding = origin.MaximumPadding;
            copy.MinimumPadding = origin.MinimumPadding;
            copy.Key = origin.Key;
            copy.FontSize = origin.FontSize;
            copy.TitleColor = origin.TitleColor;
            copy.Angle = origin.Angle;
            copy.TextColor = origin.TextColor;
            copy.TicklineColor = origin.TicklineColor;
            copy.MajorGridlineStyle = origin.MajorGridlineStyle;
            copy.MinorGridlineStyle = origin.MinorGridlineStyle;
            copy.MajorGridlineColor = origin.MajorGridlineColor;
            copy.MinorGridlineColor = origin.MinorGridlineColor;
            copy.MajorTickSize = origin.MajorTickSize;
            copy.MinorTickSize = origin.MinorTickSize;
            copy.Position = origin.Position;
            // Minimum and Maximum copy the configured limits. Limits left unset stay unset on the
            // copy.
            copy.Minimum = origin.Minimum;
            copy.Maximum = origin.Maximum;
            copy.MajorStep = origin.MajorStep;
            copy.MinorStep = origin.MinorStep;
            copy.IsAxisVisible = origin.IsAxisVisible;
            copy.Unit = origin.Unit;
            copy.Font = origin.Font;
            copy.Tag = origin.Tag;
            copy.Title = origin.Title;
            // LabelFormatter is a delegate, so both axes format labels with the same function
            // instance.
            copy.LabelFormatter = origin.LabelFormatter;
            copy.AxisDistance = origin.AxisDistance;
            copy.TickStyle = origin.TickStyle;
       }
        /// <summary>
        /// Copies the column styling, label and axis-key properties. The caller copies the column
        /// items, because this helper does not touch Items.
        /// </summary>
        public static void CopyColumnSeriesBasic(ColumnSeries copy, ColumnSeries origin)
        {
            copy.ColumnWidth = origin.ColumnWidth;
            copy.Background = origin.Background;
            copy.StrokeThickness = origin.StrokeThickness;
            copy.StrokeColor  = origin.StrokeColor;
            copy.FillColor = origin.FillColor;
            copy.TrackerKey = origin.TrackerKey;
            copy.ColorField = origin.ColorField;
            copy.Font = origin.Font;
            copy.FontSize      = origin.FontSize;
            copy.FontWeight = origin.FontWeight;
            copy.NegativeFillColor = origin.NegativeFillColor;
            copy.TextColor = origin.TextColor;
            copy.ToolTip = origin.ToolTip;
            copy.XAxisKey = origin.XAxisKey;
            copy.YAxisKey = origin.YAxisKey;
            copy.Title = origin.Title;
            copy.LabelFormatString        = origin.LabelFormatString;
            copy.LabelMargin = origin.LabelMargin;
            copy.LabelPlacement = origin.LabelPlacement;
        }

    }
}
