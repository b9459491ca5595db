/*
 * Provides a report chart whose two report axes cannot be zoomed or panned, plus static factories
 * for three kinds of annotation. The factories create a transparent text label at a data point, a
 * black selection ring and a wide, faint vertical line. Each Create method starts from its Basic
 * template and then sets the position. AddSeriesDescription adds a label and then lowers
 * ReportDateTimeAxis.Minimum when needed, so the label's week stays inside the visible date range.
 * The ring and the line are tagged "temp"; labels carry the caller's tag.
 */
using GalaSoft.MvvmLight.Messaging;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Windows.Media;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    class ReportConfigChartModel : ReportMainChartModel
    {
        public ReportConfigChartModel()
        {
            DisableZoomAndPan();
        }

        public static PointAnnotation BasicSeriesDescription()
        {
            return new PointAnnotation
            {
                TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Right,
                TextVerticalAlignment = OxyPlot.VerticalAlignment.Middle,
                Fill = OxyColors.Transparent,
                Stroke = OxyColors.Transparent,
                YAxisKey = LinearAxisKey,
                Size = 8,
                StrokeThickness = 1
            };
        }

        public static PointAnnotation BasicPointSelectionBorder()
        {
            return new PointAnnotation
            {
                Fill = OxyColors.Transparent,
                Stroke = OxyColors.Black,
                YAxisKey = LinearAxisKey,
                Size = 8,
                StrokeThickness = 1,
                Tag = "temp"
            };
        }


        public static LineAnnotation BasicLineAnnotation()
        {
            // The colour comes from ColorProvider with these fixed arguments; only its RGB is
            // kept, and the alpha is set below.
            var c = ColorProvider.GetColor(0, 0, 255);
            return new LineAnnotation
            {
                XAxisKey = DateTimeAxisKey,
                StrokeThickness = 10,
                Type = LineAnnotationType.Vertical,
                LineStyle = LineStyle.Solid,
                Layer = AnnotationLayer.BelowSeries,
                Color = OxyColor.FromArgb(30, c.R, c.G, c.B),
                Tag = "temp"
            };
        }


        public static PointAnnotation CreateSeriesDescription(DataPoint position, string text, object tag = null)
        {
            var result = BasicSeriesDescription();
            result.X = position.X;
            result.Y = position.Y;
            result.Text = text;
            // Overwrites the template's tag, so a label created without a tag ends up with a null
            // Tag.
            result.Tag = tag;
            return result;
        }

        public static PointAnnotation CreatePointSelectionBorder(double x, double y)
        {
            var result = BasicPointSelectionBorder();
            result.X = x;
            result.Y = y;
            return result;
        }

        public static LineAnnotation CreateLineAnnotation(double x)
        {
            var result = BasicLineAnnotation();
            result.X = x;
            return result;
        }

        public void AddSeriesDescription(DataPoint position, string text, object tag = null)
        {
            var point = CreateSeriesDescription(position, text, tag);
            _plotModel.Annotations.Add(point); // Warning: it should be posible to store series description data in Series object, but it is not working with current OxyPlot library, so, PointAnnotation for desciption has been used
            //it ensure constraint so there is no point description outside visible scope of chart
            EnsureVisibilityOfSeriesDescription(position);
        }

        private void EnsureVisibilityOfSeriesDescription(DataPoint position)
        {
            // The label's date is moved back seven days and then snapped by
            // StaticHelpers.GetWeekStartDate, so the lower bound sits on a week boundary one week
            // before the label.
            DateTime position2 = StaticHelpers.GetWeekStartDate(DateTimeAxis.ToDateTime(position.X).AddDays(-7));//subtract 7 days, becase in fasto axis, description ends with line that will be displayed on fasto axix beginning
            // NaN means the axis has no explicit minimum yet, so the first label sets it directly.
            if (double.IsNaN(ReportDateTimeAxis.Minimum))
            {
                ReportDateTimeAxis.Minimum = DateTimeAxis.ToDouble(position2);
            }
            else
            {
                DateTime minimumPosition = DateTimeAxis.ToDateTime(ReportDateTimeAxis.Minimum);
                // Minimum is only ever lowered. Across several labels, the range grows leftwards
                // to the earliest label's week and never shrinks back.
                if (position2 < minimumPosition)
                {
                    ReportDateTimeAxis.Minimum = DateTimeAxis.ToDouble(position2);
                }
            }
        }

        /// <summary>
        /// Called from the constructor, so both report axes are locked from the start.
        /// </summary>
        private void DisableZoomAndPan()
        {
            ReportLinearAxis.IsZoomEnabled = false;
            ReportLinearAxis.IsPanEnabled = false;
            ReportDateTimeAxis.IsZoomEnabled = false;
            ReportDateTimeAxis.IsPanEnabled = false;
        }
    }
}
