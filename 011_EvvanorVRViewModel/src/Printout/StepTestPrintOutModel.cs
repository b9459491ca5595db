/*
 * Builds a printable step-test report and its spreadsheet export from analysed task results.
 * CreateUsingAdapterToOldConstructor pulls the marker XML and the two raw force series out of the
 * results and hands them to SteptestReportParts. SteptestReportParts cuts each series into Step
 * objects, one per pair of start and end markers. Each Step derives its duration, stance time,
 * swing time and peak load. The print-out model then formats per-leg minimum, average and maximum
 * values, builds one overlaid load curve per leg, and passes the same step lists to the nested
 * ExcelSheetProvider for export.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


namespace Evvanor.VR.ViewModel
{
    public class StepTestPrintOutModel : TaskDataReportedPrintOutModel
    {
        private IDialogService _dialogService;
        private SteptestReportParts _stepsParts;

        /// <summary>
        /// Refuses unanalysed results because markers and step statistics only exist after
        /// analysis. The series are added in the order Statistics yields them, and
        /// SteptestReportParts reads index 0 as left leg and index 1 as right leg, so that order
        /// decides which leg each series is assigned to.
        /// </summary>
        public static StepTestPrintOutModel CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, Patient patient, Therapist therapist)
        {
            if (!therapeuticTaskResults.HasBeenAnalyzed)
            {
                throw new Exception("Analysis needed");
            }
            XElement xmlRawData = new XElement("markers");
            xmlRawData = therapeuticTaskResults.XMetadata.Element("markers");

            List<List<DataPointEx>> rawData = new List<List<DataPointEx>>();
            SteptestReportParts steptestReportParts;
            // Only SpecificStepTest statistics of type 14 or 15 are collected; any other statistic
            // is ignored.
            foreach (var statistic in therapeuticTaskResults.Statistics.Where(x => (x.StatisticCategory == StatisticCategories.SpecificStepTest && x.StatisticType == 14) || (x.StatisticCategory == StatisticCategories.SpecificStepTest && x.StatisticType == 15)))
            {
                rawData.Add(statistic.DataPoints.ToList());
            }

            steptestReportParts = new SteptestReportParts(xmlRawData, rawData);

            return new StepTestPrintOutModel(therapist, patient, new TherapeuticTaskFactory(therapeuticTaskResults.TherapeuticTask), new Device(therapeuticTaskResults.Device).Name, therapeuticTaskResults.TimeStarted, steptestReportParts);
        }

        private OxyPlot.PlotModel _leftLegPlot;
        public OxyPlot.PlotModel LeftLegPlot
        {
            get { return _leftLegPlot; }
        }

        private OxyPlot.PlotModel _rightLegPlot;
        public OxyPlot.PlotModel RightLegPlot
        {
            get { return _rightLegPlot; }
        }

        /// <summary>
        /// Lowest per-step peak load on the left leg. The value is stored in kg and converted to lb
        /// only when the unit system is not metric. For example, peaks of 40, 52 and 47 give "40.00
        /// kg" in metric.
        /// </summary>
        public string WeightLeftLegMin
        {
            get
            {
                string unit = unitSystem == UnitSystems.Metric ? "kg" : "lb";
                var value = _stepsParts.LeftLegSteps.Min(x => x.MaxWeight);
                value = unitSystem == UnitSystems.Metric ? value : StaticHelpers.ConvertValue(value, "kg", "lb");
                return value.ToString("0.00") + " " + unit;
            }
        }

        public string WeightLeftLegAvg
        {
            get
            {
                string unit = unitSystem == UnitSystems.Metric ? "kg" : "lb";
                var value = _stepsParts.LeftLegSteps.Average(x => x.MaxWeight);
                value = unitSystem == UnitSystems.Metric ? value : StaticHelpers.ConvertValue(value, "kg", "lb");
                return value.ToString("0.00") + " " + unit;
            }
        }

        public string WeightLeftLegMax
        {
            get
            {
                string unit = unitSystem == UnitSystems.Metric ? "kg" : "lb";
                var value = _stepsParts.LeftLegSteps.Max(x => x.MaxWeight);
                value = unitSystem == UnitSystems.Metric ? value : StaticHelpers.ConvertValue(value, "kg", "lb");
                return value.ToString("0.00") + " " + unit;
            }
        }

        public string WeightRightLegMin
        {
            get
            {
                string unit = unitSystem == UnitSystems.Metric ? "kg" : "lb";
                var value = _stepsParts.RightLegSteps.Min(x => x.MaxWeight);
                value = unitSystem == UnitSystems.Metric ? value : StaticHelpers.ConvertValue(value, "kg", "lb");
                return value.ToString("0.00") + " " + unit;
            }
        }

        public string WeightRightLegAvg
        {
            get
            {
                string unit = unitSystem == UnitSystems.Metric ? "kg" : "lb";
                var value = _stepsParts.RightLegSteps.Average(x => x.MaxWeight);
                value = unitSystem == UnitSystems.Metric ? value : StaticHelpers.ConvertValue(value, "kg", "lb");
                return value.ToString("0.00") + " " + unit;
            }
        }

        public string WeightRightLegMax
        {
            get
            {
                string unit = unitSystem == UnitSystems.Metric ? "kg" : "lb";
                var value = _stepsParts.RightLegSteps.Max(x => x.MaxWeight);
                value = unitSystem == UnitSystems.Metric ? value : StaticHelpers.ConvertValue(value, "kg", "lb");
                return value.ToString("0.00") + " " + unit;
            }
        }

        /// <summary>
        /// Step durations come from Step.Duration in seconds, and the format string appends the
        /// unit directly, as in "0.83 s". Min, Average and Max throw if the leg has no steps.
        /// </summary>
        public string StepDurationLeftLegMin
        {
            get { return _stepsParts.LeftLegSteps.Min(x => x.Duration).ToString("0.00 s"); }
        }

        public string StepDurationLeftLegAvg
        {
            get { return _stepsParts.LeftLegSteps.Average(x => x.Duration).ToString("0.00 s"); }
        }

        public string StepDurationLeftLegMax
        {
            get { return _stepsParts.LeftLegSteps.Max(x => x.Duration).ToString("0.00 s"); }
        }

        public string StepDurationRightLegMin
        {
            get { return _stepsParts.RightLegSteps.Min(x => x.Duration).ToString("0.00 s"); }
        }

        public string StepDurationRightLegAvg
        {
            get { return _stepsParts.RightLegSteps.Average(x => x.Duration).ToString("0.00 s"); }
        }

        public string StepDurationRightLegMax
        {
            get { return _stepsParts.RightLegSteps.Max(x => x.Duration).ToString("0.00 s"); }
        }

        /// <summary>
        /// Stance times are the part of each step where the rounded load is non-zero; see the Step
        /// constructor.
        /// </summary>
        public string StanceDurationLeftLegMin
        {
            get { return _stepsParts.LeftLegSteps.Min(x => x.StancePhaseTime).ToString("0.00 s"); }
        }

        public string StanceDurationLeftLegAvg
        {
            get { return _stepsParts.LeftLegSteps.Average(x => x.StancePhaseTime).ToString("0.00 s"); }
        }

        public string StanceDurationLeftLegMax
        {
            get { return _stepsParts.LeftLegSteps.Max(x => x.StancePhaseTime).ToString("0.00 s"); }
        }

        public string StanceDurationRightLegMin
        {
            get { return _stepsParts.RightLegSteps.Min(x => x.StancePhaseTime).ToString("0.00 s"); }
        }

        public string StanceDurationRightLegAvg
        {
            get { return _stepsParts.RightLegSteps.Average(x => x.StancePhaseTime).ToString("0.00 s"); }
        }

        public string StanceDurationRightLegMax
        {
            get { return _stepsParts.RightLegSteps.Max(x => x.StancePhaseTime).ToString("0.00 s"); }
        }

        /// <summary>
        /// Swing time is each step's duration minus its stance time, so the three timing groups of
        /// one step always add up consistently.
        /// </summary>
        public string SwingDurationLeftLegMin
        {
            get { return _stepsParts.LeftLegSteps.Min(x => x.SwingPhaseTime).ToString("0.00 s"); }
        }

        public string SwingDurationLeftLegAvg
        {
            get { return _stepsParts.LeftLegSteps.Average(x => x.SwingPhaseTime).ToString("0.00 s"); }
        }

        public string SwingDurationLeftLegMax
        {
            get { return _stepsParts.LeftLegSteps.Max(x => x.SwingPhaseTime).ToString("0.00 s"); }
        }

        public string SwingDurationRightLegMin
        {
            get { return _stepsParts.RightLegSteps.Min(x => x.SwingPhaseTime).ToString("0.00 s"); }
        }

        public string SwingDurationRightLegMax
        {
            get { return _stepsParts.RightLegSteps.Max(x => x.SwingPhaseTime).ToString("0.00 s"); }
        }
        public string SwingDurationRightLegAvg
        {
            get { return _stepsParts.RightLegSteps.Average(x => x.SwingPhaseTime).ToString("0.00 s"); }
        }
        /// <summary>
        /// Shows left, right and mean cadence, separated by slashes, followed by the localised
        /// steps-per-minute label. Left 50 and right 48 give "50.00/48.00/49.00" and the label. The
        /// mean is the plain average of the two leg cadences, not a rate recomputed over all steps.
        /// </summary>
        public string Cadence
        {
            get {
                var stepsPerMin = _dialogService.GetText("stepsPerMin");
                double combined = (_stepsParts.CadenceLeftLeg + _stepsParts.CadenceRightLeg) / 2;
                return _stepsParts.CadenceLeftLeg.ToString("0.00") + "/" + _stepsParts.CadenceRightLeg.ToString("0.00") + "/"+ combined.ToString("0.00") + " " + stepsPerMin;
            }
        }

        /// <summary>
        /// Formats the step counts as left + right = total, for example "12 + 11 = 23".
        /// </summary>
        public string NumberOfSteps
        {
            get { return string.Format("{0} + {1} = {2}", _stepsParts.LeftLegSteps.Count, _stepsParts.RightLegSteps.Count , _stepsParts.LeftLegSteps.Count + _stepsParts.RightLegSteps.Count); }
        }

        /// <summary>
        /// The unit system and dialog service come from InstanceFactory, so the weight getters use
        /// whatever unit system is registered when the model is built. Both plots are built eagerly
        /// here. Both step lists must therefore be present and non-empty, because generatePlotModel
        /// takes the Max of their peak loads.
        /// </summary>
        public StepTestPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, String device, DateTime timeStarted, SteptestReportParts steps)
        {
            unitSystem = InstanceFactory.GetInstance<UnitSystems>();
            _dialogService = InstanceFactory.GetInstance<IDialogService>();
            _patientToPrint = patient;
            _therapistToPrint = therapist;
            _therapeuticTaskFactory = ttf;
            _executionDate = timeStarted;
            _device = device;
            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);

            _stepsParts = steps;

            // Plot titles and axes stay in kg whatever unit system is active; only the weight
            // summary strings are converted.
            _leftLegPlot = generatePlotModel(steps.LeftLegSteps, string.Format("{0} [{1}]" ,_dialogService.GetText("LeftLegLoad"), "kg"));
            _rightLegPlot = generatePlotModel(steps.RightLegSteps, string.Format("{0} [{1}]", _dialogService.GetText("RightLegLoad"), "kg"));
        }

        public string Unit
        {
            get {
                return "kg";
            }
        }

        public override bool IsDataExportable
        {
            get { return true; }
        }

        /// <summary>
        /// The export receives the same step lists as the plots, plus task details taken from the
        /// base model's device, date, name and image.
        /// </summary>
        public override IExcelSheet ExportData()
        {
            TaskDetails taskDetails = new TaskDetails()
            {
                DeviceName = this.Device,
                TaskDate = StaticHelpers.DateToLongFormat(ExecutionDate),
                TaskName = this.TherapeuticTaskName,
                TTFImage = TherapeuticTaskFactory.Image
            };
            return new ExcelSheetProvider(_stepsParts, _dialogService, this, taskDetails);
        }

        /// <summary>
        /// Overlays every step of one leg as a separate line, each shifted so that its first sample
        /// sits at 0 s. This lets steps of different lengths be compared side by side.
        /// </summary>
        private PlotModel generatePlotModel(List<Step> steps, String plotTitle)
        {
            PlotModel plotModel = new PlotModel();
            OxyPlot.Axes.LinearAxis xAxis = new OxyPlot.Axes.LinearAxis();
            OxyPlot.Axes.LinearAxis yAxis = new OxyPlot.Axes.LinearAxis();

            plotModel.Title = plotTitle;

            // The y range runs from -2 to the highest peak plus 2 kg, which leaves a small margin
            // around the curves.
            yAxis.Maximum = steps.Max(x => x.MaxWeight) + 2;
            yAxis.Minimum = -2;

            xAxis.Minimum = -0.1;
            // The grid step is 1 below 10 kg, 10 from 10 up to 100 kg, and 20 from 100 kg upward.
            // A highest peak of 73 gives a maximum of 75 and a step of 10.
            yAxis.MajorStep = yAxis.Maximum >= 10 ? 10 : 1;
            yAxis.MajorStep = yAxis.Maximum >= 100 ? 20 : yAxis.MajorStep;
            yAxis.StringFormat = "0";
            xAxis.MajorStep = 1;
            yAxis.Unit = "kg";
            xAxis.Unit = "s";
            xAxis.Position = AxisPosition.Bottom;
            xAxis.MajorGridlineStyle = LineStyle.Solid;
            xAxis.MinorGridlineStyle = LineStyle.None;
            xAxis.IsZoomEnabled = false;
            // The x range starts at 0.1 s and is widened in the loop to the end of the longest
            // step.
            xAxis.Maximum = 0.1;

            yAxis.Position = AxisPosition.Left;
            yAxis.MajorGridlineStyle = LineStyle.Solid;
            yAxis.MinorGridlineStyle = LineStyle.None;
            yAxis.IsZoomEnabled = false;

            foreach (Step step in steps)
            {
                var lineSeriesStepData = new LineSeries();

                // The colour is chosen by the number of series already added, so each step gets
                // the next colour in the ColorProvider sequence.
                System.Windows.Media.Color color = ColorProvider.GetColor(plotModel.Series.Count, 0, 0xFF);
                lineSeriesStepData.Color = OxyColor.FromRgb(color.R, color.G, color.B);
                lineSeriesStepData.LineStyle = LineStyle.Solid;
                lineSeriesStepData.StrokeThickness = 0.5;

                // Samples are converted to seconds since the earliest sample of the step. A sample
                // 0.4 s after step start plots at x = 0.4.
                var stepStart = step.StepData.Min(x => x.X);
                foreach (var dataPoint in step.StepData)
                {
                    var xValue = (dataPoint.X - stepStart).TotalSeconds;
                    var yValue = dataPoint.Y;
                    lineSeriesStepData.Points.Add(new DataPoint(xValue, yValue));
                }
                plotModel.Series.Add(lineSeriesStepData);

                var steptStepEnd = lineSeriesStepData.Points.Max(x => x.X);
                xAxis.Maximum = xAxis.Maximum < steptStepEnd ? steptStepEnd : xAxis.Maximum;
            }

            plotModel.Axes.Add(xAxis);
            plotModel.Axes.Add(yAxis);
            return plotModel;
        }

        /// <summary>
        /// Exports one group of three columns per leg, left leg first. ColumnsInGroup has to stay 3
        /// because CreateColumnGroup emits exactly three columns, in the order time, step index and
        /// load.
        /// </summary>
        private class ExcelSheetProvider : TaskReportExcelSheet
        {
            private SteptestReportParts _steptestReportParts;

            public ExcelSheetProvider(SteptestReportParts steptestReportParts, IDialogService dialogService, PatientDataReportedPrintOutModel model, TaskDetails taskDetails) : base(dialogService, model, taskDetails)
            {
                _steptestReportParts = steptestReportParts;
            }

            public override int ColumnsInGroup
            {
                get { return 3; }
            }

            public override AnyTypeData CreateData()
            {
                var data = new AnyTypeData();
                data.AddDataColumns(CreateStepsInfo());
                return data;
            }

            private List<List<String>> CreateStepsInfo()
            {
                List<List<String>> listOfStepsColumns = new List<List<String>>();
                listOfStepsColumns.AddRange(CreateColumnGroup(_steptestReportParts.LeftLegSteps, "LeftLegLoad"));
                listOfStepsColumns.AddRange(CreateColumnGroup(_steptestReportParts.RightLegSteps, "RightLegLoad"));
                return listOfStepsColumns;
            }

            private List<List<String>> CreateColumnGroup(List<Step> steps, String name)
            {
                List<List<String>> columnsGroup = new List<List<string>>();
                columnsGroup.Add(GetTimeColumn(steps));
                columnsGroup.Add(GetStepIndexColumn(steps));
                columnsGroup.Add(GetValueColumn(steps));
                // The group header is the localised leg name, looked up with the same keys the
                // plot titles use.
                InsertGroupHeader(columnsGroup, _dialogService.GetText(name));

                return columnsGroup;
            }

            /// <summary>
            /// Repeats each 1-based step number once per sample in that step, so its rows line up
            /// with the flattened time and load columns. Steps with 3 and 2 samples give 1, 1, 1,
            /// 2, 2.
            /// </summary>
            private List<String> GetStepIndexColumn(List<Step> steps)
            {
                List<double> list = new List<double>();
                for (int i = 0; i < steps.Count; i++)
                {
                    var collectionCount = steps[i].StepData.Count;
                    IEnumerable<double> collectionOfIndices = Enumerable.Repeat((double)i + 1, collectionCount);
                    list.AddRange(collectionOfIndices);
                }

                var unitText = _dialogService.GetText("stepIndex");
                return GetColumn(list, "", unitText);
            }

            /// <summary>
            /// Flattens the timestamps of all steps in list order and formats them through the
            /// inherited time-column helper.
            /// </summary>
            private List<String> GetTimeColumn(List<Step> steps)
            {
                var concatedSteps = steps.SelectMany(s => s.StepData).Select(dp => dp.X).ToList();
                return GetTimeColumn(concatedSteps);
            }

            /// <summary>
            /// Flattens the load values in the same order as the time column, labelled in kg.
            /// </summary>
            private List<String> GetValueColumn(List<Step> steps)
            {
                var concatedSteps = steps.SelectMany(s => s.StepData).Select(dp => dp.Y).ToList();
                return GetValueColumn(concatedSteps, "kg");
            }

        }

    }


    /// <summary>
    /// Holds the per-leg step lists that the print-out, the plots and the export all read.
    /// </summary>
    public class SteptestReportParts
    {

        private List<Step> _leftLegSteps;
        private List<Step> _rightLegSteps;

        public List<Step> LeftLegSteps
        {
            get { return _leftLegSteps; }
        }

        public List<Step> RightLegSteps
        {
            get { return _rightLegSteps; }
        }

        /// <summary>
        /// Steps per minute, computed as the step count divided by the total step time in minutes.
        /// Ten steps lasting 12 s in all give 10 / 0.2 = 50.
        /// </summary>
        public double CadenceLeftLeg
        {
            get
            {
                return (_leftLegSteps.Count /(_leftLegSteps.Sum(x => x.Duration) / 60));
            }
        }

        public double CadenceRightLeg
        {
            get
            {
                return (_rightLegSteps.Count /(_rightLegSteps.Sum(x => x.Duration) / 60));
            }
        }

        /// <summary>
        /// When markers are null, or a leg element is absent, that leg's list stays null. rawData
        /// must hold at least as many series as the legs that are present: index 0 for the left leg
        /// and index 1 for the right leg.
        /// </summary>
        public SteptestReportParts(XElement xMarkers, List<List<DataPointEx>> rawData)
        {
         
            if (xMarkers != null)
            {
                if (xMarkers.Element("leftLeg") != null)
                {
                    _leftLegSteps = generateStepsData(xMarkers.Element("leftLeg"), rawData[0]);
                }
                if (xMarkers.Element("rightLeg") != null)
                {
                    _rightLegSteps = generateStepsData(xMarkers.Element("rightLeg"), rawData[1]);
                }
            }
        }

        /// <summary>
        /// Walks the markers in pairs. The marker at each even position supplies the start tick,
        /// and the following marker supplies the end tick, both read from attribute t. An unpaired
        /// final marker yields end tick 0, which stops the loop, so a trailing start marker
        /// produces no step.
        /// </summary>
        private List<Step> generateStepsData(XElement xMarkers, List<DataPointEx> data)
        {
            List<Step> steps = new List<Step>();

            for (var i = 0; i < xMarkers.Elements().Count(); i++)
            {
                if (i % 2 == 0)
                {
                    Int64 stepStartTime = Convert.ToInt64(xMarkers.Descendants().ToArray()[i].Attribute("t").Value);
                    Int64 stepEndTime = Convert.ToInt64(i + 1 < xMarkers.Elements().Count() ? xMarkers.Descendants().ToArray()[i + 1].Attribute("t").Value : "0");
                    if (stepEndTime == 0)
                    {
                        break;
                    }

                    // Keeps samples from the start tick up to 9999 ticks past the end tick. With
                    // 10,000 ticks per millisecond, that admits samples up to just under 1 ms
                    // after the end marker.
                    List<DataPointEx> stepRawData = data.Where(x => x.X.Ticks >= stepStartTime && x.X.Ticks - stepEndTime <= 9999).ToList();

                    // Any failure while building a step is reported as improperlyMarkedSteps
                    // instead of the underlying exception. An empty sample slice always fails,
                    // because Max over no elements throws.
                    try
                    {
                        Step step = new Step(stepRawData);
                        steps.Add(step);
                    }
                    catch
                    {
                        throw new EvvanorException("improperlyMarkedSteps");
                    }
                }

            }
            return steps;
        }
    }

    /// <summary>
    /// Derives the timing and peak load of one step from its time-ordered samples.
    /// </summary>
    public class Step
    {
        public Step(List<DataPointEx> stepData)
        {
            {
                this._stepData = stepData;
                // Duration is the time from the first sample to the last sample, in seconds, so
                // the samples are assumed to be in time order.
                duration = new TimeSpan(stepData.LastOrDefault().X.Ticks - stepData.FirstOrDefault().X.Ticks).TotalSeconds;

                // Stance runs from the first sample whose rounded load is non-zero to the first
                // later sample whose rounded load rounds to zero. Math.Round rounds half to even
                // by default, so readings of 0.5 and below count as unloaded. Loads of 0.2, 3.1,
                // 20 and 0.4 put stance between the 3.1 and 0.4 samples.
                var startOfStancePhase = stepData.FirstOrDefault(x => !Math.Round(x.Y).Equals(0)).X.Ticks;
                var endOfStancePhase = stepData.FirstOrDefault(x => Math.Round(x.Y).Equals(0) && x.X.Ticks > startOfStancePhase).X.Ticks;
                this.stancePhaseTime = new TimeSpan(endOfStancePhase - startOfStancePhase).TotalSeconds;
                // Swing is whatever part of the step is not stance. Example: a 1.00 s step with
                // 0.62 s of stance has 0.38 s of swing.
                swingPhaseTime = this.duration - this.stancePhaseTime;

                // Peak load in kg, used for the weight statistics and for scaling the plot's y
                // axis.
                this.maxWeight = stepData.Max(x => x.Y);
            }
        }

        private List<DataPointEx> _stepData;
        public List<DataPointEx> StepData
        {
            get { return _stepData; }
        }

        private double duration;
        public double Duration
        {
            get { return duration; }
        }

        private double swingPhaseTime;
        public double SwingPhaseTime
        {
            get { return swingPhaseTime; }
        }

        private double stancePhaseTime;
        public double StancePhaseTime
        {
            get { return stancePhaseTime; }
        }

        private double maxWeight;
        public double MaxWeight
        {
            get { return maxWeight; }
        }
    }
}
