using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// The print-out of a task's results: the small charts of its statistics, and their values for Excel.
    /// </summary>
    public class WorkoutResultsPrintOutModel : TaskDataReportedPrintOutModel
    {
        protected IDialogService _dialogService;
        protected List<Statistic> _statistics;
        private ObservableCollection<SmallChartModel> _smallCharts;

        public static WorkoutResultsPrintOutModel CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, Patient patient, Therapist therapist, ObservableCollection<SmallChartModel> charts)
        {
            return new WorkoutResultsPrintOutModel(therapist, patient, new TherapeuticTaskFactory(therapeuticTaskResults.TherapeuticTask), charts, new Device(therapeuticTaskResults.Device).Name, therapeuticTaskResults.TimeStarted, therapeuticTaskResults.Statistics);
        }

        public WorkoutResultsPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, ObservableCollection<SmallChartModel> smallCharts, string device, DateTime timeStarted, IEnumerable<Statistic> statistics)
        {
            unitSystem = InstanceFactory.GetInstance<UnitSystems>();
            _dialogService = InstanceFactory.GetInstance<IDialogService>();
            _patientToPrint = patient;
            _therapistToPrint = therapist;
            _therapeuticTaskFactory = ttf;
            _executionDate = timeStarted;
            _device = device;
            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);

            _smallCharts = smallCharts;
            _statistics = statistics.ToList();
        }

        public ObservableCollection<SmallChartModel> SmallCharts
        {
            get { return _smallCharts; }
        }

        public override bool IsDataExportable
        {
            get { return true; }
        }

        public override IExcelSheet ExportData()
        {
            TaskDetails taskDetails = new TaskDetails()
            {
                DeviceName = this.Device,
                TaskDate = StaticHelpers.DateToLongFormat(ExecutionDate),
                TaskName = this.TherapeuticTaskName,
                TTFImage = TherapeuticTaskFactory.Image
            };
            return new StandardTaskReportExcelSheet(_statistics, _dialogService, this, taskDetails);
        }
    }
}
