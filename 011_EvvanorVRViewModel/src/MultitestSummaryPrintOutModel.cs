/*
 * Collects what a printed multitest summary needs: patient, therapist, task name, device, start
 * time and a list of per-phase summaries. The base print-out model's fields receive these values.
 * The phase count sets the grid's column count. The static helper builds one from a task results
 * record.
 */
using System;
using System.Collections.Generic;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    public class MultitestSummaryPrintOutModel : TaskDataReportedPrintOutModel
    {
        private List<PhaseSummary> _phaseSummary;

        private IDialogService _dialogService;

        public static MultitestSummaryPrintOutModel CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, Patient patient, Therapist therapist)
        {
            // Wraps the results' task in a factory and reads the device name before calling the
            // main constructor.
            var o = new MultitestSummaryPrintOutModel(therapist, patient, new TherapeuticTaskFactory(therapeuticTaskResults.TherapeuticTask), new Device(therapeuticTaskResults.Device).Name, therapeuticTaskResults.TimeStarted);

            return o;
        }

        public List<PhaseSummary> PhaseSummaries
        {
            get { return _phaseSummary; }
            set { _phaseSummary = value; }
        }

        public int GridColumnsCount
        {
            // There is one column per phase summary, so setting PhaseSummaries to null makes this
            // getter throw.
            get { return _phaseSummary.Count; }
        }

        public MultitestSummaryPrintOutModel(Therapist therapist, Patient patient, TherapeuticTaskFactory ttf, string device, DateTime timeStarted)
        {
            _dialogService = InstanceFactory.GetInstance<IDialogService>();

            _patientToPrint = patient;
            _therapistToPrint = therapist;
            _therapeuticTaskFactory = ttf;

            _executionDate = timeStarted;
            _device = device;
            // This must follow the factory assignment, since the dialog service turns its name id
            // into display text.
            _therapeuticTaskName = _dialogService.GetText(_therapeuticTaskFactory.TherapeuticTaskNameId);

            // The list starts empty, so the column count is 0 until summaries are added.
            _phaseSummary = new List<PhaseSummary>();
        }

        public override IExcelSheet ExportData()
        {
            return null;
        }
    }
}
