/*
 * Turns the samples of one measured quantity into per-window peak statistics and a line chart for
 * a printed multitest report. The constructor first builds a chart with one series per marker
 * window, taking each window's points from the list tagged with this part type. It then keeps the
 * highest Y value of every non-empty series and reduces those peaks to a minimum, maximum and
 * average. The statistics are converted to the active unit system, while the chart stays in the
 * metric unit of the stored data. The Data property hands the same dictionary to the Excel export.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Evvanor.VR.Shared;

namespace Evvanor.VR.ViewModel
{
    public class MultitestPhaseSummary : ObservableObject
    {
        double _minOfMaximums;

        double _maxOfMaximums;

        double _avgOfMaximums;

        /// <summary>
        /// Peak Y value of each marker window that has points. The values are in the stored metric
        /// units, before any conversion to the display unit system.
        /// </summary>
        List<double> _maximus = new List<double>();

        string _unit;

        string _metricalUnit;

        GammaPartType _type;

        /// <summary>
        /// Each entry is a window given as start and end DateTime ticks. Each entry becomes one
        /// chart series and one candidate peak.
        /// </summary>
        Dictionary<long, long> _markers;

        /// <summary>
        /// Keyed by the point list itself, with the part type as the value. A list is therefore
        /// found by searching the values, not by key lookup.
        /// </summary>
        Dictionary<List<DataPointEx>, GammaPartType> _data;

        IDialogService _dialogService;

        UnitSystems unitSystem;

        /// <summary>
        /// At least one window must contain points, and data must hold a list tagged with type.
        /// Otherwise Enumerable.Min on the empty peak list, or Max on a null list, throws.
        /// </summary>
        public MultitestPhaseSummary(GammaPartType type, Dictionary<List<DataPointEx>, GammaPartType> data, Dictionary<long, long> markers, bool showChart = false)
        {
            _dialogService = InstanceFactory.GetInstance<IDialogService>();
            unitSystem = InstanceFactory.GetInstance<UnitSystems>();

            _unit = getTypeUnit(type);
            _metricalUnit = GetMetricalUnit(type);

            _markers = markers;

            _data = data;

            _type = type;

            // The chart is built here only to read its series. Windows with no points are skipped,
            // so they don't pull the minimum down to nothing.
            foreach (LineSeries item in generatePlotModel(type).Series)
            {
                if (item.Points != null && item.Points.Count > 0)
                {
                    _maximus.Add(item.Points.Max(point => point.Y));
                }
            }

            // Aggregation happens before conversion. For example, peaks of 40, 50 and 60 kg give
            // min 40, max 60 and average 50, and each is then converted to lb only when the unit
            // system is not Metrical.
            _minOfMaximums = getValueForType(_maximus.Min(), type);
            _maxOfMaximums = getValueForType(_maximus.Max(), type);
            _avgOfMaximums = getValueForType(_maximus.Average(), type);

            ShowChart = showChart;
        }

        /// <summary>
        /// Builds a chart in which every marker window is overlaid from x = 0 in seconds. Series
        /// colours are picked by series index, and the Y axis spans all the samples of the type,
        /// padded by 2 on each side.
        /// </summary>
        private PlotModel generatePlotModel(GammaPartType type)
        {
            var pm1 = new PlotModel();
            pm1.Title = _dialogService.GetText(type.ToString());


            var xAxes = new LinearAxis();
            var yAxes = new LinearAxis();

            // FirstOrDefault returns a default pair when no list carries this type, which leaves
            // key null.
            var key = _data.FirstOrDefault(x => x.Value == type).Key;

            // The padding covers the whole list, not just the windows. Samples from 10 to 40 give
            // an axis from 8 to 42.
            yAxes.Maximum = key.Max(x => x.Y) + 2;
            yAxes.Minimum = key.Min(x => x.Y) - 2;

            xAxes.Minimum = 0;


            // Aims at about six major ticks. For the 8 to 42 range, (42 - 8) / 6 is about 5.67,
            // which rounds to a step of 6.
            yAxes.MajorStep = Math.Round((yAxes.Maximum - yAxes.Minimum) / 6);
            xAxes.MajorStep = 1;

            // The axis is labelled with the metric unit because the plotted points are the raw
            // stored values, which are not converted.
            yAxes.Unit = MetricalUnit;
            yAxes.StringFormat = "0.#";

            xAxes.Unit = "s";


            xAxes.Position = AxisPosition.Bottom;
            xAxes.MajorGridlineStyle = LineStyle.Solid;
            xAxes.MinorGridlineStyle = LineStyle.None;
            xAxes.IsZoomEnabled = false;

            yAxes.Position = AxisPosition.Left;
            yAxes.MajorGridlineStyle = LineStyle.Solid;
            yAxes.MinorGridlineStyle = LineStyle.None;
            yAxes.IsZoomEnabled = false;


            foreach (var item in _markers)
            {
                var ls = new LineSeries();

                // Passing the number of series already added gives each window a different colour
                // index.
                var color = ColorProvider.GetColor(pm1.Series.Count, 0, 255);
                ls.Color = OxyPlot.OxyColor.FromRgb(color.R, color.G, color.B);

                // Both window ends are inclusive, compared in ticks against each point's
                // timestamp.
                foreach (var item2 in key.Where(x => (x.X.Ticks >= item.Key && x.X.Ticks <= item.Value)).ToList())
                {
                    // X is measured from the start of the window. A sample taken 1.5 s after the
                    // window begins plots at x = 1.5.
                    var x = Convert.ToDouble((item2.X - new DateTime(item.Key)).TotalSeconds);
                    var y = Convert.ToDouble(item2.Y);

                    ls.Points.Add(new DataPoint(x, y));
                }

                pm1.Series.Add(ls);

                var cx = (new DateTime(item.Value) - new DateTime(item.Key)).TotalSeconds;

                xAxes.Maximum = xAxes.Maximum < cx ? cx : xAxes.Maximum;
            }

            pm1.Axes.Add(xAxes);
            pm1.Axes.Add(yAxes);

            return pm1;
        }

        /// <summary>
        /// Display unit for the statistics, which depends on the unit system. Force and Power keep
        /// their scaled metric labels in both systems, and unknown types get an empty string.
        /// </summary>
        private string getTypeUnit(GammaPartType type)
        {
            switch (type)
            {
                case GammaPartType.RightLegLoad:
                case GammaPartType.LeftLegLoad:
                    if (unitSystem == UnitSystems.Metrical)
                        return "kg";

                    else
                        return "lb";
                case GammaPartType.Force:
                    return "N/100";
                case GammaPartType.CenterOfMass:
                    if (unitSystem == UnitSystems.Metrical)
                        return "cm";

                    else
                        return "in";
                case GammaPartType.Velocity:
                    if (unitSystem == UnitSystems.Metrical)
                        return "m/s";

                    else
                        return "ft/s";
                case GammaPartType.Acceleration:
                    if (unitSystem == UnitSystems.Metrical)
                        return "m/s²";

                    else
                        return "ft/s²";
                case GammaPartType.Power:
                    return "W/100";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unit of the stored samples, whatever the unit system. It labels the chart axis and the
        /// exported value column.
        /// </summary>
        private string GetMetricalUnit(GammaPartType type)
        {
            switch (type)
            {
                case GammaPartType.RightLegLoad:
                case GammaPartType.LeftLegLoad:
                    return "kg";
                case GammaPartType.Force:
                    return "N/100";
                case GammaPartType.CenterOfMass:
                    return "cm";
                case GammaPartType.Velocity:
                    return "m/s";
                case GammaPartType.Acceleration:
                    return "m/s²";
                case GammaPartType.Power:
                    return "W/100";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converts a metric value to the matching imperial unit when the unit system is not
        /// Metrical. Force and Power always pass through unchanged, and any type not listed yields
        /// 0.
        /// </summary>
        private double getValueForType(double value, GammaPartType type)
        {
            switch (type)
            {
                case GammaPartType.Force:
                case GammaPartType.Power:
                    return value;
                case GammaPartType.RightLegLoad:
                case GammaPartType.LeftLegLoad:
                    if (unitSystem == UnitSystems.Metrical)
                        return value;

                    else
                        return StaticHelpers.ConvertValue(value, "kg", "lb");
                case GammaPartType.CenterOfMass:
                    if (unitSystem == UnitSystems.Metrical)
                        return value;

                    else
                        return StaticHelpers.ConvertValue(value, "cm", "in");
                case GammaPartType.Velocity:
                    if (unitSystem == UnitSystems.Metrical)
                        return value;

                    else
                        return StaticHelpers.ConvertValue(value, "m/s", "ft/s");
                case GammaPartType.Acceleration:
                    if (unitSystem == UnitSystems.Metrical)
                        return value;

                    else
                        return StaticHelpers.ConvertValue(value, "m/s²", "ft/s²");
            }

            return 0;
        }

        public double AvgOfMaximums
        {
            get { return _avgOfMaximums; }
        }

        public double MaxOfMaximums
        {
            get { return _maxOfMaximums; }
        }

        public double MinOfMaximums
        {
            get { return _minOfMaximums; }
        }

        public string Unit { get { return _unit; } }

        public string MetricalUnit { get { return _metricalUnit; } }

        /// <summary>
        /// Every read builds a new PlotModel from the stored data and markers, so bound views don't
        /// share one instance.
        /// </summary>
        public PlotModel Chart { get { return generatePlotModel(_type); } }

        public bool ShowChart { get; set; }

        public GammaPartType Type { get { return _type; } }

        /// <summary>
        /// Exposed so the Excel export can read the full sample list for this summary's type.
        /// </summary>
        public Dictionary<List<DataPointEx>, GammaPartType> Data { get { return _data; } }
    }
}
