/*
 * Shows one patient's dementia test result on a therapist printout and exports it to Excel. The
 * model keeps the report and a device string, and its properties read the score and skill values
 * straight from the report. ExportData passes the model to a nested sheet provider. That
 * provider's FirstPage reuses the shared patient sheet with a device block added. Its CreateData
 * builds two aligned columns of localized labels and values, and FormatWorksheet sizes, wraps and
 * merges cells.
 */
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using ClosedXML.Excel;
namespace Evvanor.VR.ViewModel
{
    public class DementiaPrintOutModel : PatientDataReportedPrintOutModel
    {
        private IDialogService _dialogService;

        public override bool IsDataExportable
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the therapist and patient fields that the base classes read for owner, institution
        /// and subject. The device is turned into text here, so a null device throws in the
        /// constructor rather than at print time.
        /// </summary>
        public DementiaPrintOutModel(Therapist therapist, Patient patient, DementiaReport dementiaReport, Device device)
        {
            _dialogService = InstanceFactory.GetInstance<ModalDialogService>();
            _therapistToPrint = therapist;
            _patientToPrint = patient;
            DementiaReport = dementiaReport;
            Device = device.ToString();
        }

        /// <summary>
        /// Builds a sample model from fake therapist and patient objects and the sample report
        /// data, so no server data is needed.
        /// </summary>
        public static DementiaPrintOutModel Fake()
        {
            return new DementiaPrintOutModel(Therapist.Fake(), Patient.Fake(), new DementiaReport(DementiaReport.SampleXElement1), new Device(HardwareType.Stu));
        }

        /// <summary>
        /// Takes the Value of the first entry in Scores and divides it by 100; the export
        /// multiplies it by 100 again before adding the percent sign. An empty Scores collection
        /// makes First throw.
        /// </summary>
        public double Score { get { return DementiaReport.Scores.First().Value / 100; } }
        public double MotorSkills { get { return DementiaReport.Skills.MotorSkillsAssessment; } }
        public double CogniSkills { get { return DementiaReport.Skills.CogniSkillsAssessment; } }
        public double DecisionSkills { get { return DementiaReport.Skills.DecisionSkillsAssessment; } }
        public double LangSkills { get { return DementiaReport.Skills.LangSkillsAssessment; } }
        public double MaxAge { get { return DementiaReport.Skills.ReferenceGroupMaxAge; } }
        public double MinAge { get { return DementiaReport.Skills.ReferenceGroupMinAge; } }
        /// <summary>
        /// Shows the suggestion against a fixed maximum of five, so a suggestion of 3 reads "3/5".
        /// </summary>
        public string SuggestedCognitiveDifficulty { get { return $"{DementiaReport.SuggestedCognitiveDifficulty}/5"; } }
        public DementiaReport DementiaReport { get; private set; }
        public string Device { get; private set; }

        public override IExcelSheet ExportData()
        {
            var service = InstanceFactory.GetInstance<ModalDialogService>();
            return new ExcelSheetProvider(this, service);
        }

        private class ExcelSheetProvider : AnyTypeExcelSheet, IExcelSheetWithFirstPage
        {
            IDialogService _dialogService;
            private DementiaPrintOutModel _model;

            public override string SheetName
            {
                get { return string.Empty; }
            }

            public ExcelSheetProvider(DementiaPrintOutModel model, IDialogService dialogService)
            {
                _dialogService = dialogService;
                _model = model;
            }

            public IExcelSheet FirstPage
            {
                get
                {
                    // A new sheet is built on each read: the shared therapist patient sheet,
                    // extended with the two device rows from CreateDementiaReportDetails.
                    return new PrintOuts.Helpers.PatientDataReportedForTherapistExcelSheet(_model, _dialogService) { AdditionalInfo = CreateDementiaReportDetails()};
                }
            }

            public override void FormatWorksheet(IXLWorksheet ws)
            {
                // Size, wrapping and centering are applied to the whole sheet first; the two rows
                // below then override alignment and height.
                ws.Rows().Height = 22;
                ws.Columns().Width = 40;
                ws.Columns().Style.Alignment.WrapText = true;
                ws.Rows().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.Rows().Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                // RangeUsed is null on a sheet with no content, so the merges are skipped.
                if (ws.RangeUsed() != null)
                {
                    // When the columns start at row 1, these row numbers line up with the third
                    // and ninth entries of each list in CreateDementiaInfo. Each of those entries
                    // pairs a long text with an empty cell, and merging columns 1 and 2 lets the
                    // text use both widths.
                    int headerRow = 3;
                    int resultsRow = 9;
                    // headers
                    ws.Row(headerRow).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;

                    ws.Range(headerRow, 1, headerRow, 2).Merge();
                    ws.Range(resultsRow, 1, resultsRow, 2).Merge();
                    ws.Row(headerRow).Height = 40;
                    ws.Row(resultsRow).Height = 40;
                }
            }

            public override AnyTypeData CreateData()
            {
                AnyTypeData anyTypeData = new AnyTypeData();
                // The two lists become two side-by-side columns, with labels in the first and
                // values in the second.
                anyTypeData.AddDataColumns(CreateDementiaInfo());
                return anyTypeData;
            }

            private List<List<object>> CreateDementiaReportDetails()
            {
                // Each row starts with an empty cell, so the label and the device text land in the
                // second column. A null device prints as an empty cell.
                return new List<List<object>>
                {
                    new List<object>{"", _dialogService.GetText("device") + ":"},
                    new List<object>{"", _model.Device ?? ""}
                };
            }

            private List<List<object>> CreateDementiaInfo()
            {
                // Missing texts fall back to empty strings because string.Format throws on a null
                // format.
                var tMark = (_dialogService.GetText("dementiaComparison") ?? "");
                var tSug = (_dialogService.GetText("dementiaDifficultySuggestion") ?? "");
                var tBet = (_dialogService.GetText("dementiaBetterThan") ?? "");

                // Holds nine entries, and index i here matches index i in info2. Entry 3 fills the
                // comparison text with the reference group's minimum and maximum age, and entry 9
                // fills the suggestion text with a value such as "3/5". A null label plus ":"
                // gives just ":".
                var info1 = new List<object>
                {
                    _dialogService.GetText("dementiaTest") + ":",
                    "",
                    string.Format(tMark, _model.MinAge, _model.MaxAge),
                    _dialogService.GetText("motorSkills") + ":",
                    _dialogService.GetText("cognitiveSkills") + ":",
                    _dialogService.GetText("languageSkills") + ":",
                    _dialogService.GetText("decisionSkills") + ":",
                    "",
                    string.Format(tSug,_model.SuggestedCognitiveDifficulty)
                  };

				// Multiplying Score by 100 undoes the division in the Score property before the
				// percent unit is added. Each skill value fills the "better than" text beside its
				// label. The empty strings keep this list at nine entries, aligned with info1.
				var info2 = new List<object>
				{
                    StaticHelpers.FormatValueWithUnit(_model.Score * 100, "%") ?? "",
					"",
                    "",
                    string.Format(tBet, _model.MotorSkills),
                    string.Format(tBet, _model.CogniSkills),
                    string.Format(tBet, _model.LangSkills),
                    string.Format(tBet, _model.DecisionSkills),
                    "",
                    ""
                  };

                return new List<List<object>> { info1, info2 };
            }
        }
    }
}
