/*
 * Lays out a one-sheet Excel report as stacked blocks, each a list of columns: a subject block
 * from the subclass, the therapist block, optional additional info and an optional note.
 * CreateData stacks them top to bottom, and the row-count properties use the same order to find
 * where each block starts. FormatWorksheet uses those start rows to size the note row and to pass
 * the additional-info start row to a pluggable formatter. ReportDataModel and _dialogService must
 * be set before any block is read.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel.PrintOuts.Helpers
{
    public abstract class ReportDataForTherapistPrintOutModelExcelSheet : AnyTypeExcelSheet
    {
        /// <summary>
        /// Hook for extra styling; it receives the worksheet and the number of rows above the
        /// additional-info block.
        /// </summary>
        public delegate void FormatWorksheetOperations(IXLWorksheet ws, int additionalInfoStartRow);

        protected IDialogService _dialogService;

        protected List<List<string>> _therapistDetails;
        protected List<List<object>> _additionalInfo;
        protected List<List<string>> _reportDescription;
        protected FormatWorksheetOperations _additionalWorksheetFormatting;

        protected IReportDataForTherapistPrintOutModel ReportDataModel;

        public abstract List<List<string>> ReportObjectDetails { get; }

        public int ReportObjectDetailsRows
        {
            get => GetBlockRowsNumber(ReportObjectDetails);
        }

        public int TherapistDetailsRows
        {
            get => GetBlockRowsNumber(TherapistDetails);
        }

        public int AdditionalInfoRows
        {
            get => GetBlockRowsNumber(AdditionalInfo);
        }

        public int ReportDescriptionRows
        {
            get => GetBlockRowsNumber(ReportDescription);
        }

        public int AdditionalInfoStartRow
        {
            // Rows above the additional info; e.g. a patient with both external ids gives 3 + 3 =
            // 6.
            get => ReportObjectDetailsRows + TherapistDetailsRows;
        }

        public int DescriptionStartRow
        {
            get => AdditionalInfoStartRow + AdditionalInfoRows;
        }

        public List<List<string>> TherapistDetails
        {
            get
            {
                // Built once and cached, so changes to ReportDataModel after the first read do not
                // show.
                if (_therapistDetails == null)
                {
                    _therapistDetails = new List<List<string>>();
                    var institutionName = _dialogService.GetText("institution") + ":";
                    var therapistName = _dialogService.GetText("therapist") + ":";
                    var printOutDate = _dialogService.GetText("printOutDate") + ":";
                    _therapistDetails.Add(new List<string>() { institutionName, therapistName, printOutDate });
                    _therapistDetails.Add(new List<string>() {
                        ReportDataModel.InstitutionName,
                        ReportDataModel.PrintOutOwner,
                        StaticHelpers.DateToLongFormat(ReportDataModel.PrintOutDate)
                    });
                }

                return _therapistDetails;
            }
        }

        public virtual List<List<object>> AdditionalInfo
        {
            get
            {
                if (_additionalInfo == null)
                {
                    _additionalInfo = new List<List<object>>();
                }
                return _additionalInfo;
            }
            // Setting null makes the next read return a fresh empty block.
            set => _additionalInfo = value;
        }

        public virtual List<List<string>> ReportDescription
        {
            get
            {
                if (_reportDescription == null)
                {
                    _reportDescription = new List<List<string>>();
                    // With no note the block stays empty and adds no rows; otherwise an empty
                    // first row sits above the label and text.
                    if (!String.IsNullOrEmpty(ReportDataModel.PrintOutDescription))
                    {
                        var description = _dialogService.GetText("note") + ":";
                        _reportDescription.Add(new List<string>() { String.Empty, description });
                        _reportDescription.Add(new List<string>() { String.Empty, ReportDataModel.PrintOutDescription });
                    }
                }
                return _reportDescription;
            }
        }

        public override string SheetName
        {
            get { return _dialogService.GetText("details"); }
        }

        public FormatWorksheetOperations AdditionalWorksheetFormatting
        {
            get
            {
                if (_additionalWorksheetFormatting == null)
                {
                    // A no-op default lets FormatWorksheet call the hook without a null check.
                    _additionalWorksheetFormatting = (ws, additionalInfoStartRow) => { };
                }
                return _additionalWorksheetFormatting;
            }
            set => _additionalWorksheetFormatting = value;
        }

        public override AnyTypeData CreateData()
        {
            AnyTypeData data = new AnyTypeData();

            // Blocks go in from the bottom up, each inserted at the origin, giving the
            // top-to-bottom order the start-row properties count on.
            data.AddDataColumns(ReportDescription);
            data.InsertDataByCols(0, 0, AdditionalInfo);
            data.InsertDataByCols(0, 0, TherapistDetails);
            data.InsertDataByCols(0, 0, ReportObjectDetails);

            return data;
        }

        public override void FormatWorksheet(IXLWorksheet ws)
        {
            StandardFormatWorksheet(ws);
            FormatDescriptionWorksheet(ws);
            AdditionalWorksheetFormatting(ws, AdditionalInfoStartRow);
        }

        public void StandardFormatWorksheet(IXLWorksheet ws)
        {
            // All columns get width 20 first and column 2 then gets 50; reversing these lines
            // would let the general width override the value column.
            ws.Columns().Width = 20;
            ws.Column(2).Width = 50;
            ws.Columns().Style.Alignment.WrapText = true;
            ws.Rows().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            ws.Rows().Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        }

        public void FormatDescriptionWorksheet(IXLWorksheet ws)
        {
            if (ReportDescriptionRows > 0)
            {
                // E.g. 6 rows above, no additional info and a 2-row note give row 8, which is made
                // 40 high.
                var indexOfEmptyDescLogRow = DescriptionStartRow + ReportDescriptionRows;
                ws.Row(indexOfEmptyDescLogRow).Height = 40;
            }
        }

        protected int GetBlockRowsNumber<T>(List<List<T>> block)
        {
            // Max throws on an empty sequence, so an empty block counts as zero rows.
            if (block.Count == 0)
            {
                return 0;
            }

            // A block's height is its longest column; label and value columns of 3 give 3.
            return block.Max(b => b.Count);
        }
    }
}
