using System.Collections.Generic;
using Evvanor.Common.Services;

namespace Evvanor.VR.ViewModel.PrintOuts.Helpers
{
    public class PatientDataReportedForTherapistExcelSheet : ReportDataForTherapistPrintOutModelExcelSheet
    {
        protected PatientDataReportedPrintOutModel Model { get; set; }
        protected PatientDataReportedForTherapistExcelSheet() { }

        public PatientDataReportedForTherapistExcelSheet(PatientDataReportedPrintOutModel model, IDialogService dialogService)
        {
            _dialogService = dialogService;

            Model = model;
            ReportDataModel = model;
        }

        public override List<List<string>> ReportObjectDetails
        {
            get
            {
                var visitedBlock = new List<string>();
                visitedBlock.Add(_dialogService.GetText("patient") + ":");
                if (!string.IsNullOrEmpty(Model.SubjectExtId))
                {
                    visitedBlock.Add(_dialogService.GetText("externalId") + ":");
                }
                if (!string.IsNullOrEmpty(Model.SubjectExtId2))
                {
                    visitedBlock.Add(_dialogService.GetText("externalId2") + ":");
                }
                var valueBlock = new List<string>();
                valueBlock.Add(Model.PrintOutSubject);
                if (!string.IsNullOrEmpty(Model.SubjectExtId))
                {
                    valueBlock.Add(Model.SubjectExtId);
                }
                if (!string.IsNullOrEmpty(Model.SubjectExtId2))
                {
                    valueBlock.Add(Model.SubjectExtId2);
                }
                return new List<List<string>>() { visitedBlock, valueBlock };
            }
        }
    }
}
