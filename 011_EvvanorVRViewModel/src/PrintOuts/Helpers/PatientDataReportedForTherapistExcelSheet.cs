/*
 * Supplies the patient block for the therapist report sheet as a label column and a value column;
 * the base sheet adds the therapist block, note, layout and formatting.
 */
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
            // Model serves the patient fields here, while ReportDataModel serves the base class's
            // institution, owner, date and note.
            ReportDataModel = model;
        }

        public override List<List<string>> ReportObjectDetails
        {
            get
            {
                var labelBlock = new List<string>();
                labelBlock.Add(_dialogService.GetText("patient") + ":");
                if (!string.IsNullOrEmpty(Model.SubjectExtId))
                {
                    labelBlock.Add(_dialogService.GetText("externalId") + ":");
                }
                if (!string.IsNullOrEmpty(Model.SubjectExtId2))
                {
                    labelBlock.Add(_dialogService.GetText("externalId2") + ":");
                }
                // Values are added under the same checks as the labels, so each row pairs up; with
                // only SubjectExtId2 set, both columns hold two rows.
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
                return new List<List<string>>() { labelBlock, valueBlock };
            }
        }
    }
}
