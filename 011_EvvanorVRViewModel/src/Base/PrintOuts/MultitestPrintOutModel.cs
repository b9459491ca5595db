/*
 * Builds the printable multitest report from analysed task results. The static factory reads the
 * phase markers and the statistics that carry resources, splits the samples of seven part types by
 * phase, and creates one print-out model per protocol phase. Each phase model holds a
 * MultitestPhaseSummary for every part type. Its converted statistics are also added, as a
 * PhaseSummary, to a separate summary print-out that goes at the end of the returned list. A
 * nested sheet provider exports the visible summaries of one phase as pairs of time and value
 * columns.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.Shared;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel
{
    public class MultitestPrintOutModel : TaskDataReportedPrintOutModel
    {
        /// <summary>
        /// Returns one MultitestPrintOutModel per protocol phase, in protocol order, followed by
        /// the summary print-out. The results must be analysed and must include a ParamProtocol
        /// parameter.
        /// </summary>
        public static List<BasePrintOutModel> CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, Patient patient, Therapist therapist)
        {
            // Analysis is a precondition, because the statistics and markers read below are only
            // used after it.
            if (therapeuticTaskResults.HasBeenAnalyzed == false)
            {
                throw new Exception("Analysis needed");
            }

            var l = new List<BasePrintOutModel>();

            var summariesInput = MultitestSummaryPrintOutModel.CreateUsingAdapterToOldConstructor(therapeuticTaskResults, patient, therapist);

            // The markers element from the result metadata is passed, with the phase count, to
            // MultitestReportParts.GetMarkers.
            XElement markers = new XElement("markers");
            markers = therapeuticTaskResults.XMetadata.Element("markers");

            var statisticsXelements = new List<XElement>();

            // Keeps only category 950 statistics of type 14 or 15 that have resources, serialised
            // to XML for MultitestReportParts along with the patient's body weight.
            foreach (var statistic in therapeuticTaskResults.Statistics.Where(x => (x.HasResources && (x.StatisticCategory == StatisticCategories._950_TherapeuticTask && x.StatisticType == 14 || x.StatisticCategory == StatisticCategories._950_TherapeuticTask && x.StatisticType == 15))))
            {
                statisticsXelements.Add(XElement.Parse(statistic.Serialize()));
            }

            var multitestReport = new MultitestReportParts(statisticsXelements, patient.BodyWeight);

            // This gives null when no ParamProtocol is present, and reading PhasesCount on null
            // then throws.
            var protocol = therapeuticTaskResults.TherapeuticTask.Parameters.FirstOrDefault(param => param is ParamProtocol) as ParamProtocol;

            var markersDictionary = multitestReport.GetMarkers(markers, protocol.PhasesCount);

            foreach (var phase in protocol.Phases)
            {
                var dict = new Dictionary<List<DataPointEx>, GammaPartType>();

                // Phase ids count from 1 and the marker dictionary is indexed from 0, so phase 1
                // reads markersDictionary[0].
                var idPhase = phase.Id - 1;

                // Each part type gets its own sample list for the phase's markers. The lists are
                // keyed by reference and the type is the value, which is the shape
                // MultitestPhaseSummary searches.
                dict.Add(multitestReport.GetPhaseData(GammaPartType.LeftLegLoad, markersDictionary[idPhase]), GammaPartType.LeftLegLoad);
                dict.Add(multitestReport.GetPhaseData(GammaPartType.RightLegLoad, markersDictionary[idPhase]), GammaPartType.RightLegLoad);
                dict.Add(multitestReport.GetPhaseData(GammaPartType.Acceleration, markersDictionary[idPhase]), GammaPartType.Acceleration);
                dict.Add(multitestReport.GetPhaseData(GammaPartType.CenterOfMass, markersDictionary[idPhase]), GammaPartType.CenterOfMass);
                dict.Add(multitestReport.GetPhaseData(GammaPartType.Force, markersDictionary[idPhase]), GammaPartType.Force);
                dict.Add(multitestReport.GetPhaseData(GammaPartType.Power, markersDictionary[idPhase]), GammaPartType.Power);
                dict.Add(multitestReport.GetPhaseData(GammaPartType.Velocity, markersDictionary[idPhase]), GammaPartType.Velocity);

                // The phase name id serves as the model's phase name and as its Excel sheet name.
                var pm = new MultitestPrintOutModel(therapist, patient, new TherapeuticTaskFactory(therapeuticTaskResults.TherapeuticTask), new Device(therapeuticTaskResults.Device).Name, therapeuticTaskResults.TimeStarted, dict, markersDictionary[idPhase], phase.PhaseNameId);

                // Building the phase model already computed its statistics, so SeriesSummary here
                // only copies them into the summary print-out.
                summariesInput.PhaseSummaries.Add(new PhaseSummary(pm.SeriesSummary, phase.PhaseNameId, InstanceFactory.GetInstance<IDialogService>()));

                l.Add(pm);
            }

            // The summary print-out is added after every phase, so it is always the last element.
            l.Add(summariesInput);

            return l;
        }

        string _phaseName;

        Dictionary<List<DataPointEx>, GammaPartType> _data;
        Dictionary<long, long> _markers;

        IDialogService _dialogService;

        /// <summary>
        /// One summary per part type, in the order the constructor adds them. That order also sets
        /// the order of SeriesSummary entries and of the exported column groups.
        /// </summary>
        private ObservableCollection<MultitestPhaseSummary> _summaries;

        /// <summary>
        /// Returns a new collection on each read, holding only the summaries whose ShowChart is
        /// true.
        /// </summary>
        public ObservableCollection<MultitestPhaseSummary> FiltredSummaries
        {
            get { return new ObservableCollection<MultitestPhaseSummary>(_summaries.Where(x => x.ShowChart)); }
        }

        public ObservableCollection<MultitestPhaseSummary> Summaries
        {
            get { return _summaries; }
            set { _summaries = value; }
        }

        /// <summary>
        /// Projects each summary into its converted min, max and average, its type and its
        /// ShowChart flag. The list is rebuilt on every read.
        /// </summary>
        public List<SeriesSummary> SeriesSummary
        {
            get
            {
                var l = new List<SeriesSummary>();

                foreach (var item in Summaries)
                {
                    l.Add(new SeriesSummary(item.MinOfMaximums, item.MaxOfMaximums, item.AvgOfMaximums, item.Type, item.ShowChart));
                }

                return l;
            }
        }

        /// <summary>
        /// Uses the translated text unless it begins with "tooAdd", in which case it falls back to
        /// the untranslated phase name.
        /// </summary>
        public string PhaseName
        {
            get
            {
                if (_dialogService.GetText(_phaseName).StartsWith("tooAdd") == false)
                {
                    return _dialogService.GetText(_phaseName);
                }

                return _phaseName;
            }
        }

        /// <summary>
        /// Picks the chart grid width from the number of visible charts. One chart gives 1 column,
        /// two to four give 2, and zero or five and more give 3, so the default seven give 3.
        /// </summary>
        public int GridColumnsCount
        {
            get
            {
                var value = _summaries.Where(x => x.ShowChart).Count();

                if (value == 2 || value == 3 || value == 4)
                {
                    return 2;
                }

                if (value == 1)
                {
                    return 1;
                }

                return 3;
            }
        }

        /// <summary>
        /// Fills the inherited report fields and then builds all seven summaries. Each summary
        /// builds and scans a chart in its own constructor, so data and markers must already
        /// satisfy MultitestPhaseSummary's preconditions.
        /// </summary>
        public MultitestPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, string device, DateTime timeStarted, Dictionary<List<DataPointEx>, GammaPartType> data, Dictionary<long, long> markers, string phaseName)
        {
            // The text service is resolved as ModalDialogService, while the summaries and
            // PhaseSummary are given an IDialogService.
            _dialogService = InstanceFactory.GetInstance<ModalDialogService>();
            unitSystem = InstanceFactory.GetInstance<UnitSystems>();

            _patientToPrint = patient;
            _therapistToPrint = therapist;
          
            _data = data;

            _markers = markers;

            _phaseName = phaseName;

            _therapeuticTaskFactory = ttf;

            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);

            _device = device;

            _executionDate = timeStarted;

            _summaries = new ObservableCollection<MultitestPhaseSummary>();

            // Every summary starts with ShowChart set to true.
            _summaries.Add(new MultitestPhaseSummary(GammaPartType.RightLegLoad, data,markers, true));
            _summaries.Add(new MultitestPhaseSummary(GammaPartType.LeftLegLoad, data, markers, true));
            _summaries.Add(new MultitestPhaseSummary(GammaPartType.Acceleration, data, markers, true));
            _summaries.Add(new MultitestPhaseSummary(GammaPartType.CenterOfMass, data, markers, true));
            _summaries.Add(new MultitestPhaseSummary(GammaPartType.Force, data, markers, true));
            _summaries.Add(new MultitestPhaseSummary(GammaPartType.Power, data, markers, true));
            _summaries.Add(new MultitestPhaseSummary(GammaPartType.Velocity, data, markers, true));
        }

        public override bool IsDataExportable => true;

        /// <summary>
        /// Only summaries with ShowChart set are exported, each becoming one column group on a
        /// sheet named after the phase.
        /// </summary>
        public override IExcelSheet ExportData()
        {
            var providerInput = new TaskDetails()
            {
                DeviceName = Device,
                TaskDate = Evvanor.Common.Utility.StaticHelpers.DateToLongFormat(ExecutionDate),
                TaskName = TherapeuticTaskName,
                TTFImage = TherapeuticTaskFactory.Image
            };

            return new ExcelSheetProvider(_summaries.Where(x => x.ShowChart).ToList(), _phaseName, _dialogService, this, providerInput);
        }

        /// <summary>
        /// Writes one phase as a sheet, with a pair of time and value columns for each summary, in
        /// summary order.
        /// </summary>
        private class ExcelSheetProvider : TaskReportExcelSheet
        {
            private List<MultitestPhaseSummary> _phaseSummaries;
            private string _phaseName;

            public ExcelSheetProvider(List<MultitestPhaseSummary> phaseSummaries, string phaseName, IDialogService dialogService, PatientDataReportedPrintOutModel model, TaskDetails taskDetails)
                : base(dialogService, model, taskDetails)
            {
                _phaseSummaries = phaseSummaries;
                _phaseName = phaseName;
            }

            public override string SheetName
            {
                // Unlike PhaseName, this has no "tooAdd" fallback and uses the translated text
                // directly.
                get { return _dialogService.GetText(_phaseName); }
            }

            public override AnyTypeData CreateData()
            {
                var data = new AnyTypeData();
                data.AddDataColumns<string>(CreatePhaseSummariesInfo());

                return data;
            }

            private List<List<string>> CreatePhaseSummariesInfo()
            {
                var fullData = new List<List<string>>();

                foreach (var summary in _phaseSummaries)
                {
                    fullData.AddRange(CreateColumnGroup(summary));
                }

                return fullData;
            }

            /// <summary>
            /// Makes two columns, time then value, and puts the translated part type name over them
            /// as a group header.
            /// </summary>
            private List<List<string>> CreateColumnGroup(MultitestPhaseSummary summary)
            {
                var group = new List<List<string>>();

                group.Add(GetTimeColumn(summary));
                group.Add(GetValueColumn(summary));

                var title = _dialogService.GetText(summary.Type.ToString());

                InsertGroupHeader(group, title);

                return group;
            }

            private List<string> GetTimeColumn(MultitestPhaseSummary summary)
            {
                // Uses every point in the type's list, not only the points inside marker windows.
                var time = summary.Data.FirstOrDefault(x => x.Value == summary.Type).Key.Select(dp => dp.X).ToList();

                return base.GetTimeColumn(time);
            }

            private List<string> GetValueColumn(MultitestPhaseSummary summary)
            {
                    // The raw stored values are exported under the metric unit, whatever unit
                    // system is active.
                    var values = summary.Data.FirstOrDefault(x => x.Value == summary.Type).Key.Select(dp => dp.Y).ToList();
                    return GetValueColumn(values, summary.MetricalUnit);
                }
        }
    }
}
