/*
 * Holds the data for an ECG task report: the therapist, patient, task factory, device, start time,
 * the ECG small charts and the task statistics, printed three charts per page. ExportData passes
 * the task details and a copy of the statistics to the standard task sheet, without the extra
 * summary block the detailed chart report adds. Fake builds an instance from embedded resources.
 * It rebuilds a sample workout, with its results zipped and Base64-encoded, reads that workout's
 * last task, and applies chart resources to its statistics. It then keeps only the ECG chart
 * models.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using Evvanor.Common.Utility;
using PdfSharp.Pdf;
using Evvanor.VR.Shared;
using Evvanor.Common;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel
{
    public class ECGPrintOutModel : TaskDataReportedPrintOutModel
    {

        IDialogService _dialogService;

        private ObservableCollection<SmallChartModel> _smallCharts;

        public static int ChartsPerPage => 3;

        public ObservableCollection<SmallChartModel> SmallCharts {
            get { 
                try { 
                    return _smallCharts;
                } catch { return _smallCharts; } }
        }
        private List<Statistic> _statistics;

        public override bool IsDataExportable => true;

        public ECGPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, ObservableCollection<SmallChartModel> smallCharts, string device, DateTime timeStarted, List<Statistic> statistics)
        {
            _dialogService = InstanceFactory.GetInstance<ModalDialogService>();
            _therapistToPrint = therapist;
            _patientToPrint = patient;
            _therapeuticTaskFactory = ttf;
            _statistics = statistics;
            _smallCharts = smallCharts;
            // This lookup must follow the assignment of _therapeuticTaskFactory, because it reads
            // that field's TherapeuticTaskNameId.
            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);
            _device = device;
            _executionDate = timeStarted;
        }

        public static ECGPrintOutModel Fake()
        {
            var testWorkout = GetFakeECGWorkout();
            var testWorkoutReport = new WorkoutReport(testWorkout);
            var testTaskResults = testWorkoutReport.TherapeuticTasks.LastOrDefault();

            var testStatistics = testTaskResults.Statistics;
            // The resources must be applied before GetSmallCharts runs, so that the charts are
            // built from statistics that already carry them.
            ApplyFakeResources(testStatistics);

            // Only the small charts of type SmallECGChartModel are kept; any other chart models
            // built from these statistics are dropped.
            var testSmallCharts = SmallChartModel.GetSmallCharts(testStatistics.ToList(), false).OfType<SmallECGChartModel>();

            var model = new ECGPrintOutModel(Therapist.Fake(),
                                             Patient.Fake(),
                                             new TherapeuticTaskFactory(testTaskResults.TherapeuticTask, NavigationKeys.ConsolePanel, null),
                                             new ObservableCollection<SmallChartModel>(testSmallCharts),
                                             "Kinect",
                                             DateTime.Today.AddDays(-5),
                                             testStatistics.ToList());

            return model;
        }

        public override IExcelSheet ExportData()
        {
            TaskDetails taskDetails = new TaskDetails()
            {
                DeviceName = Device,
                TaskDate = StaticHelpers.DateToLongFormat(ExecutionDate),
                TaskName = TherapeuticTaskName,
                TTFImage = TherapeuticTaskFactory.Image,
            };

            return new StandardTaskReportExcelSheet(_statistics.ToList(), _dialogService, this, taskDetails);
        }

        private static Workout GetFakeECGWorkout()
        {
            var resultDataXml = XElement.Parse(CommonResources.ECGWorkout_2020_02_17_johcar6566);

            var workout = new Workout(resultDataXml)
            {
                TimeFinished = (long)resultDataXml.Attribute("TimeFinished")
            };

            // The results XML is parsed and re-serialized, then zipped and Base64-encoded into
            // xResults, the string form the Workout instance holds for its results.
            var xResults = XElement.Parse(CommonResources.ECGWorkoutResults_2020_02_17_johcar6566).ToString();
            var compressedResults = CompressionUtility.Zip(xResults);
            workout.xResults = Convert.ToBase64String(compressedResults);

            return workout;
        }

        private static void ApplyFakeResources(BlockingCollection<Statistic> ECGStatistics)
        {
            // The resources are applied only when there are exactly two statistics. The first
            // statistic gets one resource and the last gets the other; any other count leaves the
            // statistics unchanged.
            if (ECGStatistics.Count != 2)
            {
                return;
            }

            var EogStatistic = ECGStatistics.FirstOrDefault();
            var EmgStatistic = ECGStatistics.LastOrDefault();

            EogStatistic.ApplyResource(XElement.Parse(CommonResources.resourcesECGStatisticType24_2020_02_17_johcar6566));
            EmgStatistic.ApplyResource(XElement.Parse(CommonResources.resourcesECGStatisticType25_2020_02_17_johcar6566));
        }

    }
}
