/*
 * Builds the OxyPlot charts for a video report. Each of the first two groups in the model's
 * ChartData becomes its own chart, with a shared value axis and a time axis. When there are two
 * charts, their time axes are linked so zooming or panning one applies the same range to the
 * other. The constructor runs loadData, which calls generateNewPlotModel for each chart, hooks up
 * the handlers and then fills the parent's statistic values. On each mouse move, the handlers
 * write the time under the pointer to the parent and recompute the values from it.
 * getCurrentStatisticTypesValues reads that stored time, so the position must be set before the
 * recomputation.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.Shared;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    class VideoReportPresenter : IAnalyzePresenter
    {
        AnalyzeTestsViewModel _parent;
        VideoReportModel _model;

        /// <summary>
        /// Shared guard for the two axis handlers. It is true while one axis zooms the other, so
        /// the AxisChanged event raised on the second axis does not zoom the first back and start a
        /// loop.
        /// </summary>
        bool isInternalAxisChange = false;
        PlotModel _firstPlotModel = null;
        PlotModel _secondPlotModel = null;

        public VideoReportPresenter(VideoReportModel model, AnalyzeTestsViewModel parent)
        {
            _parent = parent;
            _model = model;
            loadData();
        }

        public AnalyzeTestsViewModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Builds a new list on every call: one entry when there is a single chart, two when a
        /// second group exists.
        /// </summary>
        public List<PlotModel> PlotModels
        {
            get { return _secondPlotModel != null ? new List<PlotModel> { _firstPlotModel, _secondPlotModel } : new List<PlotModel> { _firstPlotModel }; }
        }

        public ObservableCollection<ObservableCollection<string>> GenerateResults()
        {
            throw new NotImplementedException();
        }

        public XElement GenerateXMarkers()
        {
            throw new NotImplementedException();
        }

        public void PerformAutoAnalyze()
        {
            throw new NotImplementedException();
        }

        public void ResetPlotModel()
        {
            throw new NotImplementedException();
        }

        private void loadData()
        {
            try
            {
                // An empty ChartData gets one empty group so the first chart can always be built;
                // note that this changes the model's own list.
                if (_model.ChartData.Count == 0)
                {
                    _model.ChartData.Add(new List<VideoReportChartModel>());
                }
                _firstPlotModel = this.generateNewPlotModel(_model.ChartData[0]);
                // Converts the pointer's X pixel through the time axis keyed "d" into a DateTime.
                // It stores that on the parent first, because getCurrentStatisticTypesValues reads
                // Parent.ChartMousePosition.
                _firstPlotModel.MouseMove += (s, e) => 
                {
                    LinearAxis axis = _firstPlotModel.Axes.FirstOrDefault(ep => ep.Key == "d") as LinearAxis;
                    Parent.ChartMousePosition = DateTimeAxis.ToDateTime(axis.InverseTransform(e.Position.X));
                    Parent.CurrentStatisticTypesValues = this.getCurrentStatisticTypesValues();
                };
                // Only the first two groups are charted, yet getCurrentStatisticTypesValues still
                // walks every group in ChartData.
                if (_model.ChartData.Count > 1)
                {
                    _secondPlotModel = this.generateNewPlotModel(_model.ChartData[1]);

                    LinearAxis _firstAxis = _firstPlotModel.Axes.FirstOrDefault(x => x.Key == "d") as LinearAxis;
                    LinearAxis _secondAxis = _secondPlotModel.Axes.FirstOrDefault(x => x.Key == "d") as LinearAxis;

                    // Copies the first axis's actual visible range onto the second axis, then
                    // redraws the second chart without updating its data.
                    _firstAxis.AxisChanged += (s, e) => {
                        if (isInternalAxisChange)
                        {
                            return;
                        }
                        isInternalAxisChange = true;
                        _secondAxis.Zoom(_firstAxis.ActualMinimum, _firstAxis.ActualMaximum);
                        _secondPlotModel.InvalidatePlot(false);
                        isInternalAxisChange = false;
                    };
                    // Mirror of the handler above for the opposite direction, guarded by the same
                    // flag.
                    _secondAxis.AxisChanged += (s, e) => {
                        if (isInternalAxisChange)
                        {
                            return;
                        }
                        isInternalAxisChange = true;
                        _firstAxis.Zoom(_secondAxis.ActualMinimum, _secondAxis.ActualMaximum);
                        _firstPlotModel.InvalidatePlot(false);
                        isInternalAxisChange = false;
                    };

                    _secondPlotModel.MouseMove += (s, e) => 
                    {
                        LinearAxis axis = _secondPlotModel.Axes.FirstOrDefault(ep => ep.Key == "d") as LinearAxis;
                        Parent.ChartMousePosition = DateTimeAxis.ToDateTime(axis.InverseTransform(e.Position.X));
                        Parent.CurrentStatisticTypesValues = this.getCurrentStatisticTypesValues();
                    };
                }

                // Computes the initial values at whatever ChartMousePosition the parent already
                // holds.
                Parent.CurrentStatisticTypesValues = this.getCurrentStatisticTypesValues();
            }
            catch (Exception ex)
            {
                // Any failure while building the charts goes to the shared handler together with
                // the patient id and metadata, so the constructor still returns.
                ExceptionHandler.Handle(ex, "ld (amm m)", _model.PatientId, _model.XMetaData);
            }
        }


        private PlotModel generateNewPlotModel(List<VideoReportChartModel> data)
        {
            PlotModel model = new PlotModel
            {
                LegendBorderThickness = 0,
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = true,
                PlotAreaBorderColor = OxyColors.LightGray,
                LegendBackground = OxyColor.FromArgb(0, 255, 255, 255),
                LegendPlacement = LegendPlacement.Outside,
                LegendBorder = OxyColors.Black,
                LegendPosition = LegendPosition.TopLeft,
                LegendOrientation = LegendOrientation.Horizontal,
            };
            // This replaces the zero border thickness set in the initializer, so the plot area
            // ends up with a 1-unit border.
            model.PlotAreaBorderThickness = new OxyThickness(1);

            if (data.Count > 0)
            {
                // The unit of the first series sets the format and label of value axis "b", which
                // every series in this chart shares.
                string unit = StatisticHelpers.GetUnit((StatisticCategories)data.First().StatisticCategory, data.First().StatisticType);
                LinearAxis yAxis = new LinearAxis()
                {
                    Key = "b",
                    StringFormat = this.getStringFormat(unit),
                    Position = AxisPosition.Right,
                    MaximumPadding = 0.1,
                    MinimumPadding = 0.1,
                    MinorTickSize = 0,
                    MajorTickSize = 3,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    FontSize = 9,
                    TitleFont = "Segoe UI Light",
                    TitleColor = OxyColors.Gray,
                    TextColor = OxyColors.Gray,
                    TicklineColor = OxyColors.LightGray,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Dot,
                    MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                    MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                    Unit = unit,
                };

                // Largest and smallest Y values across all points of all series in the group.
                double max = data.Max(serie => serie.RawData.Max(point => point.Y));
                double min = data.Min(serie => serie.RawData.Min(point => point.Y));

                double step;
                // When both extremes lie within ±0.1, the axis is fixed at ±0.2 with step 0.2.
                // Otherwise step is the largest magnitude, so only a few major ticks appear.
                // Examples: min 2 and max 10 give axis 0 to 10.5 with step 10; min -10 and max -2
                // give axis -10.5 to 0; min -3 and max 8 give ±8.4 with step 8.
                if (Math.Abs(max) <= 0.1 && Math.Abs(min) <= 0.1)
                {
                    yAxis.Maximum = 0.2;
                    yAxis.Minimum = -0.2;
                    step = 0.2;
                }
                else if (max >= 0 && min >= 0)
                {
                    yAxis.Maximum = max * 1.05;
                    // Adds 5% headroom above the maximum and keeps zero visible. The lower edge
                    // drops below zero only if min minus 5% of max is negative.
                    yAxis.Minimum = Math.Min(0, min - max * 0.05);
                    step = Math.Max(Math.Abs(min), Math.Abs(max));
                }
                else if (max <= 0 && min <= 0)
                {
                    // Mirror of the all-positive case: 5% extra room below the minimum and zero
                    // kept in view.
                    yAxis.Maximum = Math.Max(0, max + min * 0.05);
                    yAxis.Minimum = min * 1.05;
                    step = Math.Max(Math.Abs(min), Math.Abs(max));
                }
                else
                {
                    // Mixed signs give a range symmetric around zero, sized by the larger
                    // magnitude plus 5%.
                    yAxis.Maximum = Math.Max(Math.Abs(min), Math.Abs(max)) * 1.05;
                    yAxis.Minimum = -Math.Max(Math.Abs(min), Math.Abs(max)) * 1.05;
                    step = Math.Max(Math.Abs(min), Math.Abs(max));
                }
                if (step != 0)
                {
                    yAxis.MajorStep = step;
                }

                model.Axes.Add(yAxis);
            }

            // Defaults to the task's start and end times; with series present, the span runs
            // instead from the first point of the first series to the last point of the last
            // series.
            DateTime startTime = _model.TherapeuticTask.TaskTimeStarted;
            DateTime endTime = _model.TherapeuticTask.TimeTo;
            if (data.Count > 0)
            {
                startTime = data.First().RawData.FirstOrDefault().X;
                endTime = data.Last().RawData.LastOrDefault().X;
            }

            // Time axis keyed "d", which the mouse handlers, the axis linking and every line
            // series look up. Setting MinimumRange and MaximumRange both to the full span holds
            // the visible width at that span.
            model.Axes.Add(new DateTimeAxis()
            {
                StringFormat = "HH:mm",
                IntervalType = DateTimeIntervalType.Seconds,
                IsZoomEnabled = true,
                IsPanEnabled = true,
                MaximumPadding = 0d,
                MinimumPadding = 0d,
                Key = "d",
                FontSize = 9,
                Angle = -90,
                TextColor = OxyColor.FromRgb(100, 100, 100),
                TicklineColor = OxyColors.LightGray,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.None,
                MajorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MinorGridlineColor = OxyColor.FromRgb(233, 233, 233),
                MajorTickSize = 1,
                MinorTickSize = 0.1,
                Position = AxisPosition.Bottom,
                MaximumRange = DateTimeAxis.ToDouble(endTime) - DateTimeAxis.ToDouble(startTime),
                MinimumRange = DateTimeAxis.ToDouble(endTime) - DateTimeAxis.ToDouble(startTime),
                Minimum = DateTimeAxis.ToDouble(startTime),
                Maximum = DateTimeAxis.ToDouble(endTime),
            });



            foreach (VideoReportChartModel serie in data)
            {             
                LineSeries line = new LineSeries
                {
                    CanTrackerInterpolatePoints = true,

                    XAxisKey = "d",
                    YAxisKey = "b",
                    Title = StatisticHelpers.GetName((StatisticCategories)serie.StatisticCategory, serie.StatisticType),
                };
                foreach (DataPointEx point in serie.RawData)
                {
                    line.Points.Add(new DataPoint((DateTimeAxis.ToDouble(point.X)), point.Y));
                }

                model.Series.Add(line);
            }

            return model;
        }

        private string getStringFormat(string unit)
        {
            // Kilograms and centimetres show at most one decimal (12.46 shows as 12.5); every
            // other unit shows up to two.
            if (unit == "kg" || unit == "cm")
            {
                return "0.#";
            }
            return "0.##";
        }

        /// <summary>
        /// Returns one entry per series across all groups, in order, each with its statistic name
        /// and unit.
        /// </summary>
        public List<StatisticTypeValue> getCurrentStatisticTypesValues()
        {
            var currentValues = new List<StatisticTypeValue>();
            foreach (List<VideoReportChartModel> container in _model.ChartData)
            {
                foreach (VideoReportChartModel serie in container)
                {
                    // Keeps whichever point lies closer in ticks to the stored mouse time. Because
                    // the comparison is strict, a tie goes to the later point.
                    DataPointEx nearestPoint = serie.RawData.Aggregate((dp1, dp2) =>
                        Math.Abs((dp1.X - Parent.ChartMousePosition).Ticks) < Math.Abs((dp2.X - Parent.ChartMousePosition).Ticks) ? dp1 : dp2);
                    // Treats the gap between the first two points as the series' sampling
                    // interval.
                    double resolution = (serie.RawData[1].X - serie.RawData[0].X).Ticks;
                    string name = StatisticHelpers.GetName((StatisticCategories)serie.StatisticCategory, serie.StatisticType);
                    string unit = StatisticHelpers.GetUnit((StatisticCategories)serie.StatisticCategory, serie.StatisticType);

                    // The value counts only if the nearest point is within ten intervals of the
                    // mouse time. For example, with points 1 s apart, a pointer 12 s from the
                    // nearest point gives a null value but keeps the name and unit.
                    if (Math.Abs((Parent.ChartMousePosition - nearestPoint.X).Ticks) <= resolution * 10)
                    {
                        currentValues.Add(new StatisticTypeValue(name, nearestPoint.Y, unit));
                    }
                    else
                    {
                        currentValues.Add(new StatisticTypeValue(name, null, unit));
                    }
                }
            }
            return currentValues;
        }
    }
}
