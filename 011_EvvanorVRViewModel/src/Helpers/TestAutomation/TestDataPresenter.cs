/*
 * Builds OxyPlot charts that overlay a reference recording and a run recording for one workout
 * request. Each public method creates a styled model, adds an axis where needed and adds series
 * from the reference file (true) and then the run file (false). A missing file is skipped, so the
 * chart holds only what exists. The reference is drawn thicker and fainter, with circle markers,
 * and carries a "(ref)" suffix; the run uses thin lines and diamond markers. GetLineSeries turns
 * each sequence into one line per component.
 */
using Evvanor.Common.DataComparer;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers.TestAutomation;
using OxyPlot.Annotations;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
    public class TestDataPresenter
    {
        public PlotModel GenerateControllerData(ActionRequestWorkout action)
        {
            var plotModel = GeneratePlotModel();
            plotModel.Axes.Add(new LinearAxis());

            // Reference first, then run, so both series sets share one chart and one axis.
            AddControllerData(plotModel, action.PathProvider.GetControllerPath(true), true);
            AddControllerData(plotModel, action.PathProvider.GetControllerPath(false), false);

            return plotModel;
        }

        public PlotModel GenerateSceneData(ActionRequestWorkout action)
        {
            var plotModel = GeneratePlotModel();
            plotModel.Axes.Add(new LinearAxis());

            AddSceneData(plotModel, action.PathProvider.GetScenePath(true), true);
            AddSceneData(plotModel, action.PathProvider.GetScenePath(false), false);

            return plotModel;
        }

        /// <summary>
        /// No axis is added here, so the plot model supplies its default axes.
        /// </summary>
        public PlotModel GenerateStatisticsData(ActionRequestWorkout action)
        {
            var plotModel = GeneratePlotModel();
            AddStatisticsData(plotModel, action.PathProvider.GetStatsPath(true), true);
            AddStatisticsData(plotModel, action.PathProvider.GetStatsPath(false), false);

            return plotModel;
        }

        public PlotModel GenerateFramesData(ActionRequestWorkout action)
        {
            var plotModel = GeneratePlotModel();
            plotModel.Axes.Add(new LinearAxis { Unit = "ms" });
            AddFramesData(plotModel, action.PathProvider.GetControllerPath(true), true);
            AddFramesData(plotModel, action.PathProvider.GetControllerPath(false), false);

            return plotModel;
        }

        /// <summary>
        /// Adds a series for each controller sequence, then marks each frame where the controller
        /// was not available with a vertical red line at that frame's timestamp.
        /// </summary>
        private void AddControllerData(PlotModel plotModel, string path, bool isReference)
        {
            if (!File.Exists(path))
            {
                return;
            }

            var cData = ControllerData.Parse(path);
            AddTestRunSeries(plotModel, isReference, cData.AsSequences);
            foreach (var frame in cData.Frames.OfType<ControllerData.ControllerFrame>().Where(frame => !frame.IsAvailable))
            {
                AddRedAnnotation(frame.TimeStamp, isReference, plotModel);
            }
        }

        private void AddSceneData(PlotModel plotModel, string path, bool isReference)
        {
            if (!File.Exists(path))
            {
                return;
            }

            var sData = TestRunData.Parse(path);
            AddTestRunSeries(plotModel, isReference, sData.AsSequences);
        }

        /// <summary>
        /// Each title is the component prefix ("X_", etc.) plus the column name plus the optional
        /// "(ref)". The colour index is the sequence's position in the list, so the same column in
        /// the reference and in the run shares a hue, while the second argument and the alpha (50
        /// vs 255) set the two apart.
        /// </summary>
        private void AddTestRunSeries(PlotModel plotModel, bool isReference, List<TestRunSequence> sequences)
        {
            foreach (var sequence in sequences)
            {
                var series = GetLineSeries(sequence.Sequence);
                foreach (var s in series)
                {
                    s.Title = s.Title + sequence.ColumnName + (isReference ? " (ref)" : "");

                    var color = OxyColor.Parse(ColorProvider.GetColorString(sequences.IndexOf(sequence), !isReference ? 1 : 0, (byte)(isReference ? 50 : 255)));

                    // Line style is picked by component index, so X, Y, Z and W lines differ; if
                    // the string does not parse, lineStyle keeps the enum's default value.
                    Enum.TryParse(ColorProvider.GetOxyLineStyle(series.IndexOf(s)), out LineStyle lineStyle);
                    s.LineStyle = lineStyle;
                    AddStyleToLineSeries(s, color, isReference);
                    plotModel.Series.Add(s);
                }
            }
        }

        /// <summary>
        /// Builds one titled series per statistic, with its name from category and type. Colour
        /// indices start at 2, with alpha 180 for both recordings; the reference gets stroke 7 and
        /// marker 10, the run stroke 3 and marker 4.
        /// </summary>
        private void AddStatisticsData(PlotModel plotModel, string path, bool isReference)
        {
            if (File.Exists(path))
            {
                var sStats = StatisticDataParser.Parse(path);
                foreach (var stat in sStats)
                {
                    var title = StatisticHelpers.GetName(StaticHelpers.ParseEnum<StatisticCategories>(stat.CategoryId), Convert.ToInt32(stat.Type)) + (isReference ? " (ref)" : "");
                    var color = OxyColor.Parse(ColorProvider.GetColorString(2 + sStats.IndexOf(stat), 0, 180));

                    var series = GetLineSeries(stat.Sequence);
                    foreach (var s in series)
                    {
                        s.Color = color;
                        s.StrokeThickness = isReference ? 7 : 3;
                        s.MarkerSize = isReference ? 10 : 4;
                        s.MarkerFill = color;
                        s.MarkerStrokeThickness = 1.0;
                        s.MarkerType = isReference ? MarkerType.Circle : MarkerType.Diamond;
                        s.Title += title;
                        s.MarkerStroke = OxyColors.White;
                        // A single-point series draws no line, so its marker is enlarged to 15 to
                        // stay visible.
                        if (s.Points.Count == 1)
                        {
                            s.MarkerSize = 15;
                        }

                        plotModel.Series.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Plots the gap between each controller frame and the one before it, in ms on the y axis.
        /// For T values 0, 16 and 33 the points are (0,0), (16,16) and (33,17). The first point's
        /// offset equals its own timestamp because the previous value starts at 0.
        /// </summary>
        private void AddFramesData(PlotModel plotModel, string path, bool isReference)
        {
            if (File.Exists(path))
            {
                var color = OxyColor.Parse(ColorProvider.GetColorString(!isReference ? 1 : 0, !isReference ? 1 : 0, (byte)(isReference ? 50 : 255)));

                var series = new LineSeries { Title = "Frames" + (isReference ? " (ref)" : ""), LineStyle = LineStyle.Solid };
                AddStyleToLineSeries(series, color, isReference);
                plotModel.Series.Add(series);

                var frames = XElement.Load(path).Elements("frame");
                var previousTimestamp = 0;
                foreach (var frame in frames)
                {
                    var timestamp = (int)frame.Attribute("T");
                    var offset = timestamp - previousTimestamp;
                    series.Points.Add(new DataPoint(timestamp, offset));
                    previousTimestamp = timestamp;
                }
            }
        }

        private void AddRedAnnotation(double t, bool isReference, PlotModel plotModel)
        {
            var red = new LineAnnotation
            {
                Color = OxyColor.FromAColor(20, OxyColors.Red),
                StrokeThickness = isReference ? 8 : 2,
                LineStyle = LineStyle.Solid,
                X = t,
                Type = LineAnnotationType.Vertical
            };
            plotModel.Annotations.Add(red);
        }

        /// <summary>
        /// Nominal and double sequences give one series each. Vector3 gives three series and
        /// quaternion gives four, filled from Decompose by index in X, Y, Z, W order. Any other
        /// sequence type throws ArgumentException.
        /// </summary>
        private List<LineSeries> GetLineSeries(ISequence sequence)
        {
            switch (sequence)
            {
                case SequenceNominal nominal:
                    IEnumerable<DataPoint> dps = nominal.Points.Select(p => new DataPoint(p.TimeStamp, p.Value));
                    var s = new LineSeries();
                    s.Points.AddRange(dps);
                    return new List<LineSeries> { s };

                case SequenceDouble d:
                    IEnumerable<DataPoint> doublePoints = d.Points.Select(p => new DataPoint(p.TimeStamp, p.Value));
                    var ss = new LineSeries();
                    ss.Points.AddRange(doublePoints);
                    return new List<LineSeries> { ss };

                case SequenceVector3 v:
                    var series = new List<LineSeries>
                    {
                        new LineSeries { Title = "X_" },
                        new LineSeries { Title = "Y_" },
                        new LineSeries { Title = "Z_" }
                    };

                    var subSequences = v.Decompose();
                    for (var index = 0; index < series.Count; index++)
                    {
                        series[index].Points.AddRange(subSequences[index].Select(c => new DataPoint(c.TimeStamp, c.Value)));
                    }

                    return series;

                case SequenceQuaternion q:
                    var seriesQuat = new List<LineSeries>
                    {
                        new LineSeries { Title = "X_" },
                        new LineSeries { Title = "Y_" },
                        new LineSeries { Title = "Z_" },
                        new LineSeries { Title = "W_" }
                    };

                    var subSeqQuat = q.Decompose();
                    for (var index = 0; index < seriesQuat.Count; index++)
                    {
                        seriesQuat[index].Points.AddRange(subSeqQuat[index].Select(c => new DataPoint(c.TimeStamp, c.Value)));
                    }

                    return seriesQuat;

                default:
                    throw new ArgumentException($"{sequence.GetType()} type is not supported");
            }
        }

        private void AddStyleToLineSeries(LineSeries s, OxyColor color, bool isReference)
        {
            s.Color = color;
            s.StrokeThickness = isReference ? 3 : 1;
            // With interpolation off, the tracker shows only points that were actually recorded.
            s.CanTrackerInterpolatePoints = false;
            s.MarkerSize = isReference ? 4 : 1.25;
            s.MarkerFill = color;
            s.MarkerStrokeThickness = 1.0;
            s.MarkerType = isReference ? MarkerType.Circle : MarkerType.Diamond;
        }

        private PlotModel GeneratePlotModel()
        {
            // The legend sits outside the plot at the top left, laid out horizontally on a fully
            // transparent background.
            return new PlotModel
            {
                LegendBorderThickness = 0,
                IsLegendVisible = true,
                PlotAreaBorderColor = OxyColors.LightGray,
                LegendBackground = OxyColor.FromArgb(0, 255, 255, 255),
                LegendPlacement = LegendPlacement.Outside,
                LegendBorder = OxyColors.Black,
                LegendPosition = LegendPosition.TopLeft,
                LegendOrientation = LegendOrientation.Horizontal,
                PlotAreaBorderThickness = new OxyThickness(1)
            };
        }
    }
}
