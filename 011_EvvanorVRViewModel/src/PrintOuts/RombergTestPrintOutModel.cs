/*
 * Turns one task run's recordings and statistics into report data. Four XML recordings hold X and
 * Y deviation with eyes opened and eyes closed. The constructor works in a fixed order: it sorts
 * the recordings by their Type attribute, pairs X with Y samples and passes them to Fourier.Fft,
 * and reduces each result to at most about a thousand bucket peaks. It then formats the statistics
 * as display strings and builds path, deviation and spectrum charts; the spectrum charts share one
 * vertical limit. The chart properties return those cached models, except in research mode, where
 * each read builds a new one. ExportData feeds the same recordings, bucket lists and statistics
 * into an Excel sheet through the nested provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using System.Windows;
using System.Xml.Linq;
using Evvanor.VR.Shared;
using OxyPlot;
using Evvanor.VR.Contracts;
using Evvanor.Common;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Windows.Documents;
using Evvanor.Common.Services;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using ClosedXML.Excel;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// Report model for one task run. The patient, therapist, task factory, device, date and
    /// unit-system fields assigned in the constructor are inherited from the base model; this class
    /// adds the recording-specific strings, charts and export.
    /// </summary>
    public class RombergTestPrintOutModel : TaskDataReportedPrintOutModel
    {
        #region Private Properties

        /// <summary>
        /// Raw recordings chosen by fillResources: Type "1" is X opened, "3" Y opened, "2" X closed
        /// and "4" Y closed. Each holds child "i" elements whose "t" attribute is a tick count and
        /// whose "v" attribute is an invariant-culture number.
        /// </summary>
        private XElement _devXEyseOpened;
        private XElement _devYEyseOpened;
        private XElement _devXEyseClosed;
        private XElement _devYEyseClosed;

        /// <summary>
        /// Output of calculateFFTValues, one Point per sample pair. getFFTValues later cuts each
        /// list to its first half and sets its first entry to (0,0), so the public properties
        /// expose that trimmed list.
        /// </summary>
        private List<Point> _eyseOpenedFFTValues;
        private List<Point> _eysesClosedFFTValues;

        /// <summary>
        /// Display strings built by fillStatistics as "value unit", already converted when the
        /// imperial system is active. _pathLenght and _area hold eyes-closed to eyes-opened ratios
        /// with no unit.
        /// </summary>
        string _avgDevXEO;
        string _avgDevYEO;
        string _avgDevXEC;
        string _avgDevYEC;
        string _avgVelXEO;
        string _avgVelYEO;
        string _avgVelXEC;
        string _avgVelYEC;
        string _pathLenghtEO;
        string _pathLenghtEC;
        string _areaEO;
        string _areaEC;
        string _pathLenght;
        string _area;

        /// <summary>
        /// Charts built once by the constructor; they stay null when the constructor returns early
        /// on an empty statistics list.
        /// </summary>
        private PlotModel _pathEyesOpened;
        private PlotModel _pathEyesClosed;
        private PlotModel _deviationX;
        private PlotModel _deviationY;
        private PlotModel _fftX;
        private PlotModel _fftY;

        /// <summary>
        /// Largest bucket value over all four spectrum series, so the X and Y spectrum charts share
        /// one vertical scale.
        /// </summary>
        private double maxY;

        /// <summary>
        /// Bucket series from getFFTValues: index 0 holds the series taken from Point.X and index 1
        /// the series taken from Point.Y. These empty initial lists remain when the constructor
        /// returns early.
        /// </summary>
        private List<List<System.Windows.Point>> _eyesClosedFFT = new List<List<Point>>();
        private List<List<System.Windows.Point>> _eyesOpenedFFT = new List<List<Point>>();


        private List<Statistic> _statistics;

        /// <summary>
        /// color1 draws the eyes-opened series and color2 the eyes-closed series in every chart
        /// this class builds.
        /// </summary>
        private OxyColor color1;
        private OxyColor color2;

        private IDialogService _dialogService;

        #endregion Private Properties

        #region Methods and Functions

        /// <summary>
        /// Each step after the early return depends on the one before it. The recordings must be
        /// assigned before the transform, the bucket lists must exist before maxY is found, and
        /// maxY must exist before the spectrum charts are built.
        /// </summary>
        public RombergTestPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, List<XElement> resources, List<Statistic> statistics, string device, DateTime timeStarted)
        {
            _dialogService = InstanceFactory.GetInstance<ModalDialogService>();
            unitSystem = InstanceFactory.GetInstance<UnitSystems>();
            _patientToPrint = patient;
            _therapistToPrint = therapist;
            _therapeuticTaskFactory = ttf;

            color1 = OxyColor.FromRgb(113, 117, 0);
            color2 = OxyColor.FromRgb(243, 189, 0);

            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);
            _device = device;
            _executionDate = timeStarted;

            // With no statistics only the header fields are set. Recordings, strings, charts and
            // _statistics stay null, and the bucket lists stay empty, so ExportData and the
            // research-mode chart properties need the full construction path.
            if(statistics.Count == 0) return;

            fillResources(resources);


            // X samples come from the X recording and Y samples from the Y recording of the same
            // state, matched index by index.
            _eyseOpenedFFTValues = calculateFFTValues(_devXEyseOpened, _devYEyseOpened);
            _eysesClosedFFTValues = calculateFFTValues(_devXEyseClosed, _devYEyseClosed);

            // getFFTValues changes the lists it receives, and these are the same objects stored in
            // the two FFT value fields.
            _eyesClosedFFT = getFFTValues(_eysesClosedFFTValues);
            _eyesOpenedFFT = getFFTValues(_eyseOpenedFFTValues);

            fillStatistics(statistics);

            // Both path charts receive getPathPlotSize as their size argument: 20 for UH hardware,
            // otherwise 10.
            _pathEyesOpened = drawPath(_devXEyseOpened, _devYEyseOpened,getPathPlotSize());
            _pathEyesOpened.Title = _dialogService.GetText("eyesOpened");
            _pathEyesClosed = drawPath(_devXEyseClosed, _devYEyseClosed, getPathPlotSize());
            _pathEyesClosed.Title = _dialogService.GetText("eyesClosed");

            _deviationX = drawDeviations(_devXEyseOpened, _devXEyseClosed);
            _deviationX.Title = _dialogService.GetText("xAxisDeviation");
            _deviationY = drawDeviations(_devYEyseOpened, _devYEyseClosed);
            _deviationY.Title = _dialogService.GetText("yAxisDeviation");
            // maxY starts at 0, so it stays 0 when every bucket value is negative. Max throws if
            // any bucket list is empty.
            maxY = 0;
            foreach (var item in _eyesOpenedFFT)
            {
                var val = item.Max(e => e.Y);
                if(val > maxY) maxY = val;
            }
            foreach (var item in _eyesClosedFFT)
            {
                var val = item.Max(e => e.Y);
                if (val > maxY) maxY = val;
            }
            // First is the series built from Point.X and Last the one built from Point.Y, so _fftX
            // and _fftY line up with the X and Y deviation charts.
            _fftX = drawFTTValues(_eyesOpenedFFT.First(), _eyesClosedFFT.First(), maxY);
            _fftX.Title = _dialogService.GetText("xAxisFft");
            _fftY = drawFTTValues(_eyesOpenedFFT.Last(), _eyesClosedFFT.Last(), maxY);
            _fftY.Title = _dialogService.GetText("yAxisFft");

            // Stored unfiltered. The sheet provider removes the raw recording types from this list
            // itself.
            _statistics = statistics;
        }

        /// <summary>
        /// Builds the model from stored TherapeuticTaskResults. The four raw X and Y recordings in
        /// DevicesStatistics become the XML resources, and the complete statistics list is passed
        /// as the statistics argument.
        /// </summary>
        public static RombergTestPrintOutModel CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, Patient patient, Therapist therapist)
        {
            var statistics = new List<XElement>();
            // && binds tighter than ||, so each line is one category-and-type pair. A statistic
            // matches when it is in DevicesStatistics and has any of the four recording types.
            var xStatistics = therapeuticTaskResults.Statistics.Where(x => x.StatisticCategory == StatisticCategories.DevicesStatistics && x.StatisticType == (int)StatisticTypes.xEyesOpened ||
                                                                           x.StatisticCategory == StatisticCategories.DevicesStatistics && x.StatisticType == (int)StatisticTypes.xEyesClosed ||
                                                                           x.StatisticCategory == StatisticCategories.DevicesStatistics && x.StatisticType == (int)StatisticTypes.yEyesOpened ||
                                                                           x.StatisticCategory == StatisticCategories.DevicesStatistics && x.StatisticType == (int)StatisticTypes.yEyesClosed);

            foreach (var statistic in xStatistics)
            {
                // Each matching statistic becomes an XElement through its own Serialize output.
                // The rest of the class reads only the Type and CategoryId attributes and the
                // child elements of these.
                statistics.Add(XElement.Parse(statistic.Serialize()));
            }

            var ttf = new TherapeuticTaskFactory(therapeuticTaskResults.TherapeuticTask);
            var device = new Device(therapeuticTaskResults.Device);
            // The statistics list is passed whole, including the four recordings that were also
            // turned into resources.
            return new RombergTestPrintOutModel(therapist, patient, ttf, statistics, therapeuticTaskResults.Statistics.ToList(), device.Name, therapeuticTaskResults.TimeStarted);
        }


        /// <summary>
        /// Half-range for the path and deviation charts: 20 for UH hardware, 10 otherwise.
        /// drawDeviations uses it as ±cm on its vertical axis.
        /// </summary>
        private float getPathPlotSize()
        {
            return TherapeuticTaskFactory.TherapeuticTask.HardwareType == HardwareType.UH
                 ? 20
                 : 10;
        }

        /// <summary>
        /// Fixed to centimetres whatever the unit system, while the statistic strings below may
        /// already be imperial.
        /// </summary>
        public string DevUnit { get { return "cm"; } }
        public string AvgDevXEO { get { return _avgDevXEO; } }
        public string AvgDevYEO { get { return _avgDevYEO; } }
        public string AvgDevXEC { get { return _avgDevXEC; } }
        public string AvgDevYEC { get { return _avgDevYEC; } }
        public string AvgVelXEO { get { return _avgVelXEO; } }
        public string AvgVelYEO { get { return _avgVelYEO; } }
        public string AvgVelXEC { get { return _avgVelXEC; } }
        public string AvgVelYEC { get { return _avgVelYEC; } }
        public string PathLenghtEO { get { return _pathLenghtEO; } }
        public string PathLenghtEC { get { return _pathLenghtEC; } }
        public string AreaEO { get { return _areaEO; } }
        public string AreaEC { get { return _areaEC; } }
        public string PathLenght { get { return _pathLenght; } }
        public string Area { get { return _area; } }

        /// <summary>
        /// These lists are the halved ones left by getFFTValues, not the full transform output.
        /// </summary>
        public List<Point> EyseOpenedFFTValues { get { return _eyseOpenedFFTValues; } }
        public List<Point> EysesClosedFFTValues { get { return _eysesClosedFFTValues; } }

        /// <summary>
        /// In research mode each read builds a new PlotModel with a fixed size of 10 instead of the
        /// hardware-dependent size. Otherwise the model cached by the constructor is returned.
        /// </summary>
        public PlotModel PathEyesOpened
        {
            get
            {
                if (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.ResearchMode)
                {
                    var plot = drawPath(_devXEyseOpened, _devYEyseOpened, 10);
                    plot.Title = _dialogService.GetText("eyesOpened");
                    return plot;
                }
                return _pathEyesOpened;
            }
        }
        public PlotModel PathEyesClosed
        {
            get
            {
                if (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.ResearchMode)
                {
                    var plot = drawPath(_devXEyseClosed, _devYEyseClosed, 10);
                    plot.Title = _dialogService.GetText("eyesClosed");
                    return plot;
                }
                return _pathEyesClosed;
            }
        }
        /// <summary>
        /// In research mode each read builds a new model. Its axes match the cached one because
        /// drawDeviations reads getPathPlotSize itself.
        /// </summary>
        public PlotModel DeviationX
        {
            get
            {
                if (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.ResearchMode)
                {
                    var plot = drawDeviations(_devXEyseOpened, _devXEyseClosed);
                    plot.Title = _dialogService.GetText("xAxisDeviation");
                    return plot;
                }

                return _deviationX;
            }
        }
        public PlotModel DeviationY
        {
            get
            {
                if (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.ResearchMode)
                {
                    var plot = drawDeviations(_devYEyseOpened, _devYEyseClosed);
                    plot.Title = _dialogService.GetText("yAxisDeviation");
                    return plot;
                }
                return _deviationY;
            }
        }
        /// <summary>
        /// Research mode rebuilds the chart from the stored bucket lists and the shared maxY, so it
        /// matches the cached chart except for being a new instance.
        /// </summary>
        public PlotModel FftX
        {
            get
            {
                if (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.ResearchMode)
                {
                    var plot = drawFTTValues(_eyesOpenedFFT.First(), _eyesClosedFFT.First(), maxY);
                    plot.Title = _dialogService.GetText("xAxisFft");
                    return plot;
                }

                return _fftX;
            }
        }
        public PlotModel FftY
        {
            get
            {
                if (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.ResearchMode)
                {
                    var plot = drawFTTValues(_eyesOpenedFFT.Last(), _eyesClosedFFT.Last(), maxY);
                    plot.Title = _dialogService.GetText("yAxisFft");
                    return plot;
                }

                return _fftY;
            }
        }

        public override bool IsDataExportable => true;

        #endregion Methods and Functions

        #region Private Helpers

        void fillResources(List<XElement> resources)
        {
            foreach (var resource in resources)
            {
                // Resources whose Type is not "1" to "4" are ignored, and a later resource with
                // the same Type replaces an earlier one. A resource with no Type attribute throws,
                // because .Value is read from null.
                switch (resource.Attribute("Type").Value)
                {
                    case "1":
                        _devXEyseOpened = resource;
                        break;
                    case "2":
                        _devXEyseClosed = resource;
                        break;
                    case "3":
                        _devYEyseOpened = resource;
                        break;
                    case "4":
                        _devYEyseClosed = resource;
                        break;
                }
            }
            return;
        }

        /// <summary>
        /// Pairs the i-th "v" value of devX with the i-th "v" value of devY into one Point. It
        /// passes the list to Fourier.Fft and returns that same list.
        /// </summary>
        private List<Point> calculateFFTValues(XElement devX, XElement devY)
        {
            List<Point> result = new List<Point>();

            IList<XElement> xPoints = devX.Elements("i").ToList();
            IList<XElement> yPoints = devY.Elements("i").ToList();

            // Unequal sample counts give an empty list, and getFFTValues then throws when it
            // writes points[0].
            if (xPoints.Count != yPoints.Count) return new List<Point>();

            for (int i = 0; i < xPoints.Count; i++)
            {
                double x = Convert.ToDouble(xPoints[i].Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                double y = Convert.ToDouble(yPoints[i].Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                result.Add(new Point(x, y));
            }

            Fourier.Fft(result);

            return result;
        }

        /// <summary>
        /// Every display string follows one pattern. When the unit system is Imperial and the
        /// statistic's unit can be converted, the value is converted and printed with the
        /// complementary unit; otherwise the stored value and unit are printed. A null list leaves
        /// every string null.
        /// </summary>
        protected override void fillStatistics(List<Statistic> statistics)
        {
            if (statistics != null)
            {
                Statistic statistic = null;
                bool convert = (InstanceFactory.GetInstance<UnitSystems>() == UnitSystems.Imperial);

                // First throws InvalidOperationException when a type is absent, so all twelve
                // types used below must be present. If several statistics share a type, only the
                // first one is used.
                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.MaxDEVxEyesOpened);
                _avgDevXEO = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.MaxDEVxEyesClosed);
                _avgDevXEC = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.MaxDEVyEyesOpened);
                _avgDevYEO = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);


                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.MaxDEVyEyesClosed);
                _avgDevYEC = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.VELxEyesOpened);
                _avgVelXEO = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.VELxEyesClosed);
                _avgVelXEC = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);


                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.VELyEyesOpened);
                _avgVelYEO = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.VELyEyesClosed);
                _avgVelYEC = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.eyesOpenedPath);
                // The raw representative values are kept before any unit conversion, for the
                // ratios computed at the end.
                var pathEO = statistic.RepresentativeValue;
                _pathLenghtEO = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.eyesClosedPath);
                var pathEC = statistic.RepresentativeValue;
                _pathLenghtEC = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.eyesOpenedArea);
                var areaEO = statistic.RepresentativeValue;
                _areaEO = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                statistic = statistics.First(e => e.StatisticType == (int)StatisticTypes.eyesClosedArea);
                var areaEC = statistic.RepresentativeValue;
                _areaEC = string.Format("{0} {1}", (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.RepresentativeValue.ConvertValue(statistic.Unit, statistic.Unit.GetComplementaryUnit()).FormatValue() : statistic.RepresentativeValue.FormatValue(), (convert && statistic.Unit.CanUnitBeConverted()) ? statistic.Unit.GetComplementaryUnit() : statistic.Unit);

                // Ratios of eyes-closed to eyes-opened values, computed on the unconverted numbers
                // so the unit cancels. For example, a closed path of 75 against an opened path of
                // 50 gives 1.5.
                _pathLenght = string.Format("{0}", (pathEC / pathEO).FormatValue());
                _area = string.Format("{0}", (areaEC / areaEO).FormatValue());
            }
            return;
        }

        /// <summary>
        /// Builds one time chart from two recordings of the same axis. Each sample's time is its
        /// distance in seconds from the first sample of its own recording, taken from the "t" tick
        /// counts. Both lists need at least one "i" element, since First, Last and [0] are read.
        /// </summary>
        private PlotModel drawDeviations(XElement eyseOpendedValues, XElement eyseClosedValues)
        {
            IList<XElement> xPointsOpened = eyseOpendedValues.Elements("i").ToList();
            IList<XElement> xPointsClosed = eyseClosedValues.Elements("i").ToList();
            PlotModel tempPlot = new PlotModel();
            tempPlot.LegendBackground = OxyColor.FromArgb(200, 255, 255, 255);
            tempPlot.LegendPlacement = LegendPlacement.Inside;
            tempPlot.LegendBorder = OxyColors.Black;

            var pathEyeOpenedSeries = new LineSeries()
            {
                Color = color1,
                Title = _dialogService.GetText("eyesOpened")
            };
            var pathEyeClosedSeries = new LineSeries()
            {
                Color = color2,
                Title = _dialogService.GetText("eyesClosed")
            };
            LinearAxis xAxis = new LinearAxis();
            LinearAxis yAxis = new LinearAxis();
            // Ticks are 100-nanosecond units, so a last-minus-first difference of 300,000,000
            // ticks gives a 30 s axis. Only the eyes-opened recording sets this range, so a longer
            // eyes-closed recording extends past the axis maximum.
            var time = new DateTime(Convert.ToInt64(xPointsOpened.Last().Attribute("t").Value)) - new DateTime(Convert.ToInt64(xPointsOpened.First().Attribute("t").Value));
            xAxis.Minimum = 0;
            xAxis.Maximum = time.TotalSeconds;
            xAxis.Position = AxisPosition.Bottom;
            xAxis.Unit = "s";
            xAxis.MajorGridlineStyle = LineStyle.Solid;
            xAxis.MinorGridlineStyle = LineStyle.Dot;
            xAxis.IsZoomEnabled = false;

            // The vertical range is ±getPathPlotSize cm with a major step of 10. That gives
            // gridlines at -20, -10, 0, 10 and 20 for UH hardware, and at -10, 0 and 10 otherwise.
            yAxis.Minimum = -getPathPlotSize();
            yAxis.Maximum = getPathPlotSize();
            yAxis.Unit = "cm";
            yAxis.MajorStep = 10;
            yAxis.MajorGridlineStyle = LineStyle.Solid;
            yAxis.MinorGridlineStyle = LineStyle.Dot;
            yAxis.IsZoomEnabled = false;
            yAxis.StringFormat = "0.#";
            tempPlot.Axes.Add(xAxis);
            tempPlot.Axes.Add(yAxis);

            var currentTime = new DateTime(Convert.ToInt64(xPointsOpened[0].Attribute("t").Value));
            for (int i = 0; i < xPointsOpened.Count; i++)
            {
                DateTime time2 = new DateTime(Convert.ToInt64(xPointsOpened[i].Attribute("t").Value));
                // Only TimeOfDay is compared, so the date part of each tick count does not enter
                // the offset.
                double val1 = (time2.TimeOfDay - currentTime.TimeOfDay).TotalSeconds;
                double val2 = Convert.ToDouble(xPointsOpened[i].Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                pathEyeOpenedSeries.Points.Add(new DataPoint(val1, val2));
            }
            currentTime = new DateTime(Convert.ToInt64(xPointsClosed[0].Attribute("t").Value));
            for (int i = 0; i < xPointsClosed.Count; i++)
            {
                DateTime time2 = new DateTime(Convert.ToInt64(xPointsClosed[i].Attribute("t").Value));
                var val1 = (time2.TimeOfDay - currentTime.TimeOfDay).TotalSeconds;
                var val2 = Convert.ToDouble(xPointsClosed[i].Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                pathEyeClosedSeries.Points.Add(new DataPoint(val1, val2));
            }
            tempPlot.Series.Add(pathEyeOpenedSeries);
            tempPlot.Series.Add(pathEyeClosedSeries);
            return tempPlot;
        }

        /// <summary>
        /// Builds one spectrum chart from two bucket lists, plotting each Point's X against its Y.
        /// The vertical axis runs from 0 to the given maximum. The horizontal axis is fixed to 0 to
        /// 10 Hz, while getFFTValues produces X values up to about 15, so later buckets fall beyond
        /// the axis.
        /// </summary>
        private PlotModel drawFTTValues(List<Point> eyesOpened, List<Point> eyesClosed, double maxForYAxis)
        {
            PlotModel tempPlot = new PlotModel();
            tempPlot.LegendBackground = OxyColor.FromArgb(200, 255, 255, 255);
            tempPlot.LegendPlacement = LegendPlacement.Inside;
            tempPlot.LegendBorder = OxyColors.Black;

            var pathEyeOpenedSeries = new LineSeries()
            {
                Color = color1,
                Title = _dialogService.GetText("eyesOpened")
            };
            var pathEyeClosedSeries = new LineSeries()
            {
                Color = color2,
                Title = _dialogService.GetText("eyesClosed")
            };
            LinearAxis xAxis = new LinearAxis();
            LinearAxis yAxis = new LinearAxis();

            xAxis.Minimum = 0;
            xAxis.Maximum = 10;
            xAxis.Position = AxisPosition.Bottom;
            xAxis.Unit = "Hz";
            xAxis.MajorGridlineStyle = LineStyle.Solid;
            xAxis.MinorGridlineStyle = LineStyle.Dot;
            xAxis.IsZoomEnabled = false;
            yAxis.Minimum = 0;
            yAxis.Maximum = maxForYAxis;

            yAxis.MajorGridlineStyle = LineStyle.Solid;
            yAxis.MinorGridlineStyle = LineStyle.Dot;
            yAxis.IsZoomEnabled = false;
            tempPlot.Axes.Add(xAxis);
            tempPlot.Axes.Add(yAxis);

            foreach (var item in eyesOpened)
            {
                pathEyeOpenedSeries.Points.Add(new DataPoint(item.X, item.Y));
            }
            foreach (var item in eyesClosed)
            {
                pathEyeClosedSeries.Points.Add(new DataPoint(item.X, item.Y));
            }
            tempPlot.Series.Add(pathEyeOpenedSeries);
            tempPlot.Series.Add(pathEyeClosedSeries);

            return tempPlot;
        }


        /// <summary>
        /// Reduces one transform output to two series of bucket peaks and changes the passed list
        /// in place. The list is cut to its first half, then split into consecutive buckets. For
        /// each bucket the value with the largest magnitude, sign kept, is taken separately from X
        /// and from Y. Each peak is placed at x = pos / fullSize * 30, where pos is the index just
        /// past the bucket and fullSize is the length before trimming.
        /// </summary>
        private List<List<Point>> getFFTValues(List<Point> points)
        {
            int bagSize = 1000;
            List<Point> newPoints = new List<Point>();
            List<Point> newPoints2 = new List<Point>();
            Point point1 = new Point();
            Point point2 = new Point();

            // bagSize is the target bucket count, taken from the untrimmed length: 3000 points
            // give 1000, and 600 points give 600.
            bagSize = Math.Min(bagSize, points.Count);

            double fullSize = points.Count;
            // Removes Count/2 items from the middle onward, so 3000 leaves 1500 and 7 leaves 4.
            // The next line's write to points[0] throws on an empty list.
            points.RemoveRange(points.Count / 2, points.Count / 2);
            //leave Y asxis at zero
            points[0] = new Point(0, 0);

            double maxYScaled = 1.0 / 30;
            double curY = 0;
            // Average number of points consumed per bucket. 1500 remaining with bagSize 1000 gives
            // 1.5, so buckets alternate between one and two points. 300 remaining with bagSize 600
            // gives 0.5, so one point is consumed every second outer pass and each point becomes
            // its own bucket.
            double scale = (double)points.Count / bagSize;
            double intPart = 0;
            int pos = 0;

            do
            {
                Point max = new Point();
                // intPart carries the fractional remainder between passes. With scale 1.5 and
                // fullSize 3000, the first pass reaches 1.5, consumes index 0 and emits at x 0.01.
                // The second pass reaches 2.0, consumes indexes 1 and 2, and emits at x 0.03.
                intPart += scale;
                while (intPart >= 1 && pos < points.Count)
                {
                    if (Math.Abs(max.X) < Math.Abs(points[pos].X)) max.X = points[pos].X;
                    if (Math.Abs(max.Y) < Math.Abs(points[pos].Y)) max.Y = points[pos].Y;
                    pos++;
                    intPart--;
                    curY += maxYScaled;

                    // A bucket is emitted once its share of intPart is used up. If pos reaches the
                    // end while intPart is still at least 1, the points consumed since the last
                    // emission produce no bucket.
                    if (intPart < 1)
                    {
                        // point1 and point2 are System.Windows.Point structs, so each Add stores a
                        // copy, and reusing the same variables does not change earlier entries.
                        point1.X = (pos / fullSize) * 30;
                        point1.Y = max.X;
                        newPoints.Add(point1);
                        point2.X = (pos / fullSize) * 30;
                        point2.Y = max.Y;
                        newPoints2.Add(point2);
                    }
                }
            }
            while (pos < points.Count);

            // Index 0 holds the X-derived peaks and index 1 the Y-derived peaks. The constructor,
            // the spectrum properties and the sheet provider all rely on this order.
            return new List<List<Point>> { newPoints, newPoints2 };

        }

        #endregion Private Helpers

        #region Excel

        /// <summary>
        /// Needs the full constructor path to have run, because the provider filters _statistics
        /// and indexes into both bucket lists.
        /// </summary>
        public override IExcelSheet ExportData()
        {
            var taskDetails = new Evvanor.VR.ViewModel.PrintOuts.Helpers.TaskDetails
            {
                DeviceName = Device,
                TaskDate = StaticHelpers.DateToLongFormat(ExecutionDate),
                TaskName = TherapeuticTaskName,
                TTFImage = TherapeuticTaskFactory.Image
            };
            // Recordings are passed in the order X opened, Y opened, X closed, Y closed, which
            // becomes the order of the sheet's first column groups.
            var exportToExcelFile = new ExcelSheetProvider(_statistics, new List<XElement> { _devXEyseOpened, _devYEyseOpened, _devXEyseClosed, _devYEyseClosed }, _eyesOpenedFFT, _eyesClosedFFT, _dialogService, this, taskDetails);

            return exportToExcelFile;
        }

        /// <summary>
        /// Lays out the sheet as column groups, each a header over parallel columns: first the four
        /// raw recordings, then the four bucket spectra, then the remaining statistics.
        /// </summary>
        private class ExcelSheetProvider : TaskReportExcelSheet
        {
            private List<Statistic> _statistics;
            private List<XElement> _xStatistics;
            private List<List<Point>> _eyesOpenedFFT;
            private List<List<Point>> _eyesClosedFFT;

            public ExcelSheetProvider(
                List<Statistic> statistics,
                List<XElement> xStatistics,
                List<List<Point>> eyesOpenedFFT,
                List<List<Point>> eyesClosedFFT,
                IDialogService dialogService,
                PatientDataReportedPrintOutModel model,
                TaskDetails taskDetails) : base(dialogService, model, taskDetails)
            {
                {
                    // These four types are the raw recordings. When the model comes from
                    // CreateUsingAdapterToOldConstructor they are already written through
                    // xStatistics, so leaving them out here keeps them from appearing twice.
                    var exceptions = new List<int> {
                        (int)StatisticTypes.xEyesClosed,
                        (int)StatisticTypes.xEyesOpened,
                        (int)StatisticTypes.yEyesClosed,
                        (int)StatisticTypes.yEyesOpened,
                    };

                    var filteredStatistics = statistics.Where(x => !exceptions.Contains(x.StatisticType)).ToList();

                    _statistics = filteredStatistics;
                }
                _xStatistics = xStatistics;
                _eyesOpenedFFT = eyesOpenedFFT;
                _eyesClosedFFT = eyesClosedFFT;
            }

            /// <summary>
            /// The order of the three AddDataColumns calls fixes the left-to-right order of the
            /// groups.
            /// </summary>
            public override AnyTypeData CreateData()
            {
                AnyTypeData data = new();
                data.AddDataColumns(CreateResourcesInfo());
                data.AddDataColumns(CreateFFTInfo());
                data.AddDataColumns(CreateStatisticsInfo());

                return data;
            }

            private List<List<string>> CreateResourcesInfo()
            {
                List<List<string>> dataResult = new();

                foreach (XElement statistic in _xStatistics)
                {
                    dataResult.AddRange(CreateColumnGroup(statistic));
                }

                return dataResult;
            }

            /// <summary>
            /// The time column comes first and the value column second; InsertGroupHeader then
            /// labels the pair with the recording's localized name.
            /// </summary>
            private List<List<string>> CreateColumnGroup(XElement xStatistic)
            {
                List<List<string>> dataResult = new();
                dataResult.Add(GetTimeColumn(xStatistic));
                dataResult.Add(GetValueColumn(xStatistic));
                InsertGroupHeader(dataResult, GetName(xStatistic));
                return dataResult;
            }

            /// <summary>
            /// The first entry is the localized header and each later entry is one sample, so this
            /// column and GetValueColumn have the same length for the same element. All child
            /// elements are read here, not only those named "i".
            /// </summary>
            private List<string> GetTimeColumn(XElement xStatistic)
            {
                List<string> column = new();
                column.Add(_dialogService.GetText("time"));
                foreach (var item in xStatistic.Elements())
                {
                    // Each "t" value is read as a DateTime tick count, as in drawDeviations.
                    DateTime time = new(Convert.ToInt64(item.Attribute("t").Value));
                    column.Add(FormatTime(time));
                }
                return column;
            }

            /// <summary>
            /// Recording values are always labelled in centimetres. The element's CategoryId and
            /// Type are passed to FormatValue along with each parsed "v" value.
            /// </summary>
            private List<string> GetValueColumn(XElement xStatistic)
            {
                List<string> column = new();
                string unit = "cm";
                int category = xStatistic.Attribute("CategoryId").Value.CastTo<int>();
                int type = xStatistic.Attribute("Type").Value.CastTo<int>();
                column.Add(FormatValueHeader(unit));
                foreach (var item in xStatistic.Elements())
                {
                    double value = double.Parse(item.Attribute("v").Value, System.Globalization.CultureInfo.InvariantCulture);
                    column.Add(FormatValue(value, unit, (StatisticCategories)category, type));
                }
                return column;
            }

            /// <summary>
            /// The text key is built from both attributes; for example, CategoryId "3" and Type "7"
            /// give "statType_3_7".
            /// </summary>
            private string GetName(XElement xStatistic)
            {
                return _dialogService.GetText($"statType_{xStatistic.Attribute("CategoryId").Value}_{xStatistic.Attribute("Type").Value}");
            }

            /// <summary>
            /// Indexes 0 and 1 are the X-derived and Y-derived bucket series from getFFTValues; an
            /// empty outer list throws here.
            /// </summary>
            private List<List<string>> CreateFFTInfo()
            {
                List<List<string>> dataResult = new();

                dataResult.AddRange(GetFFTColumns(_eyesOpenedFFT[0], "xAxisFft", "eyesOpened"));
                dataResult.AddRange(GetFFTColumns(_eyesOpenedFFT[1], "yAxisFft", "eyesOpened"));
                dataResult.AddRange(GetFFTColumns(_eyesClosedFFT[0], "xAxisFft", "eyesClosed"));
                dataResult.AddRange(GetFFTColumns(_eyesClosedFFT[1], "yAxisFft", "eyesClosed"));

                return dataResult;
            }

            /// <summary>
            /// The header joins two localized texts, for example the X spectrum text followed by
            /// the eyes-opened text in parentheses.
            /// </summary>
            private List<List<string>> GetFFTColumns(List<Point> fftPoints, string axis, string state)
            {
                List<List<string>> dataResult = new();
                dataResult.Add(GetFrequencyColumn(fftPoints));
                dataResult.Add(GetValueColumn(fftPoints));
                var header = $"{_dialogService.GetText(axis)} ({_dialogService.GetText(state)})";
                InsertGroupHeader(dataResult, header);
                return dataResult;
            }

            private List<string> GetFrequencyColumn(List<Point> fftPoints)
            {
                List<string> column = new();
                string unit = "Hz";
                // The frequency header is a fixed string and is not localized, unlike the value
                // header.
                column.Add("f [Hz]");
                foreach (var point in fftPoints)
                {
                    column.Add(FormatValue(point.X, unit));
                }
                return column;
            }

            /// <summary>
            /// Bucket peaks carry no unit, so an empty unit is passed for the header and for every
            /// value.
            /// </summary>
            private List<string> GetValueColumn(List<Point> fftPoints)
            {
                List<string> column = new();
                column.Add(FormatValueHeader(""));
                foreach (var point in fftPoints)
                {
                    column.Add(FormatValue(point.Y, ""));
                }
                return column;
            }

            private List<List<string>> CreateStatisticsInfo()
            {
                List<List<string>> dataResult = new();

                foreach (Statistic statistic in _statistics)
                {
                    dataResult.AddRange(CreateColumnGroup(statistic));
                }

                return dataResult;
            }

            /// <summary>
            /// Same layout as the recording groups, but headed with Statistic.Name and filled from
            /// the statistic's DataPoints.
            /// </summary>
            private List<List<string>> CreateColumnGroup(Statistic statistic)
            {
                List<List<string>> dataResult = new();
                dataResult.Add(GetTimeColumn(statistic));
                dataResult.Add(GetValueColumn(statistic));

                InsertGroupHeader(dataResult, statistic.Name);

                return dataResult;
            }

            /// <summary>
            /// The X of each data point is handed to the list-based GetTimeColumn overload.
            /// </summary>
            private List<string> GetTimeColumn(Statistic statistic)
            {
                var timeList = statistic.DataPoints.Select(dp => dp.X).ToList();

                return GetTimeColumn(timeList);
            }

            /// <summary>
            /// Only the additional-test result in the supplementary category gets text values;
            /// every other statistic uses the Y values of its data points.
            /// </summary>
            private List<string> GetValueColumn(Statistic statistic)
            {
                if (statistic.StatisticCategory == StatisticCategories.supplementaryAdditionalTestStatistics && statistic.StatisticType == (int)StatisticTypes.ADDTTestResult)
                    return GetAdditionalTestColumn(statistic);

                return GetStandardValueColumn(statistic);
            }

            private List<string> GetStandardValueColumn(Statistic statistic)
            {
                var valueList = statistic.DataPoints.Select(dp => dp.Y).ToList();

                return GetValueColumn(valueList, statistic.Unit, statistic.StatisticCategory, statistic.StatisticType);
            }

            /// <summary>
            /// One row per data point keeps this column as long as the time column. Every row shows
            /// the same yes or no text, chosen by whether RepresentativeValue is exactly 1.
            /// </summary>
            private List<string> GetAdditionalTestColumn(Statistic statistic)
            {
                List<string> column = new();
                column.Add(FormatValueHeader(""));

                foreach (var datapoint in statistic.DataPoints)
                {
                    string value = _dialogService.GetText(statistic.RepresentativeValue == 1 ? "yes" : "no");
                    column.Add(value);
                }

                return column;
            }
        }

        #endregion Excel
    }
}
