/*
 * Supplies the research block for the therapist report sheet: a one-row label column and value
 * column naming the research, while the base sheet adds everything else.
 */
using System.Collections.Generic;
using Evvanor.Common.Services;

namespace Evvanor.VR.ViewModel.PrintOuts.Helpers
{
    public class ResearchDataReportedForTherapistExcelSheet : ReportDataForTherapistPrintOutModelExcelSheet
    {
        protected ResearchDataReportedPrintOutModel Model { get; set; }
        protected ResearchDataReportedForTherapistExcelSheet() { }

        public ResearchDataReportedForTherapistExcelSheet(ResearchDataReportedPrintOutModel model, IDialogService dialogService)
        {
            _dialogService = dialogService;

            Model = model;
            // Also set as ReportDataModel so the base class reads institution, owner, date and
            // note from this model.
            ReportDataModel = model;
        }

        public override List<List<string>> ReportObjectDetails
        {
            get
            {
                var labelBlock = new List<string>();
                labelBlock.Add(_dialogService.GetText("research") + ":");

                var valueBlock = new List<string>();
                valueBlock.Add(Model.ResearchName);

                return new List<List<string>>() { labelBlock, valueBlock };
            }
        }
    }
}
