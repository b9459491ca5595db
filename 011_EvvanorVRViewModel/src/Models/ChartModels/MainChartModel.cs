/*
 * Holds the shared OxyPlot setup for the main workout chart, which subclasses draw into. The
 * constructor builds the plot model, hides its title and legend, and adds a bottom date-time axis
 * keyed "X" and a fixed left Y axis. The DateTimeAxis property finds that axis again by its key,
 * and the workout annotation converts times to axis values with the same conversion the series
 * use.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using System.Linq;

using System.Windows;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public abstract class MainChartModel
    {
        /// <summary>
        /// Created once in the constructor and exposed through PlotModel, so subclasses add series
        /// and annotations to this same instance.
        /// </summary>
        protected PlotModel _plotModel;

        public MainChartModel()
        {
            _plotModel = new PlotModel();
            plotModelSetup(_plotModel);
            _plotModel.Axes.Add(getDateTimeAxis());
            _plotModel.Axes.Add(getYAxis());
        }

        public PlotModel PlotModel
        {
            get
            {
                return _plotModel;
            }
        }

        protected DateTimeAxis DateTimeAxis
        {
            get
            {
                // Returns null if no axis has the key "X" and throws if more than one does, so a
                // second axis with that key must not be added.
                return _plotModel.Axes.SingleOrDefault(a => a.Key == "X") as DateTimeAxis;
            }
        }

        private void plotModelSetup(PlotModel plotModel)
        {
            plotModel.TitleColor = OxyColors.Transparent;
            // A transparent colour plus a 1-point font keeps any title from showing or taking up
            // space.
            plotModel.TitleFontSize = 1;
            // NaN margins let OxyPlot size the margins automatically around the axis labels.
            plotModel.PlotMargins = new OxyThickness(double.NaN);
            plotModel.IsLegendVisible = false;
            plotModel.PlotAreaBorderThickness = new OxyThickness(0);
        }

        protected OxyPlot.Annotations.RectangleAnnotation getCurrentPointInTimeAnnotation(WorkoutReport workoutReport)
        {
            // Spans the workout from its start to WorkoutTimeTo along X and from 0 to 3 along Y,
            // so it sits as a thin band along the bottom of the 0 to 120 Y axis.
            var annotation = new OxyPlot.Annotations.RectangleAnnotation()
            {
                MinimumY = 0,
                MaximumY = 3,
                MinimumX = DateTimeAxis.ToDouble(workoutReport.WorkoutTimeStarted),
                MaximumX = DateTimeAxis.ToDouble(workoutReport.WorkoutTimeTo),
                Fill = OxyColor.Parse(ColorProvider.GetColorString(0, 0, 255))
            };
            return annotation;
        }

        private DateTimeAxis getDateTimeAxis()
        {
            DateTimeAxis axis = new DateTimeAxis();
            // This key is what the DateTimeAxis property looks up.
            axis.Key = "X";
            axis.IsZoomEnabled = false;
            axis.IsPanEnabled = false;
            axis.TickStyle = TickStyle.None;
            axis.MajorGridlineColor = OxyColors.WhiteSmoke;
            axis.FontSize = 8;
            axis.MajorGridlineStyle = LineStyle.Dot;
            axis.Position = AxisPosition.Bottom;
            // Labels show only the hour and minute, so workouts spanning several days have
            // ambiguous labels.
            axis.StringFormat = "HH:mm";
            axis.IntervalType = DateTimeIntervalType.Hours;
            return axis;
        }

        private LinearAxis getYAxis()
        {
            LinearAxis axis = new LinearAxis();
            axis.MajorTickSize = 0;
            axis.MinorTickSize = 0;
            // With the range fixed at 0 to 120, major gridlines fall at 0, 50 and 100, and minor
            // ones every 10.
            axis.MajorStep = 50;
            axis.MinorGridlineThickness = 1;
            axis.MajorGridlineThickness = 1;
            axis.MajorGridlineStyle = LineStyle.Solid;
            axis.MinorGridlineStyle = LineStyle.Solid;
            axis.MajorGridlineColor = OxyColors.LightGray;
            axis.MinorGridlineColor = OxyColors.WhiteSmoke;
            axis.FontSize = 10;
            axis.MinorStep = 10;
            axis.IsZoomEnabled = false;
            axis.IsPanEnabled = false;
            axis.Maximum = 120;
            axis.Minimum = 0;
            axis.Position = AxisPosition.Left;
            return axis;
        }
    }
}
