/*
 * Builds the shared Excel layout for task reports with ClosedXML. Derived sheets assemble columns
 * as string lists topped by a header. GetTimeColumn and GetValueColumn fill those columns,
 * converting values to the configured unit system first, and InsertGroupHeader and
 * FormatLogoHeaders add rows that span groups of columns. FormatWorksheet then merges, widens and
 * borders the sheet along groups of ColumnsInGroup columns. FirstPage pairs the report with a
 * patient summary sheet carrying the task details, and the dialog service supplies every localized
 * label.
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
    public abstract class TaskReportExcelSheet : AnyTypeExcelSheet, IExcelSheetWithFirstPage
    {
        protected IDialogService _dialogService;

        protected PatientDataReportedPrintOutModel Model { get; set; }
        protected TaskDetails TaskDetails { get; set; }

        /// <summary>
        /// Leaves the dialog service, model and task details unset, so a derived class using it
        /// must assign them before FirstPage or any helper that reads them.
        /// </summary>
        protected TaskReportExcelSheet() { }

        public TaskReportExcelSheet(
            IDialogService dialogService,
            PatientDataReportedPrintOutModel model,
            TaskDetails taskDetails)
        {
            _dialogService = dialogService;
            Model = model;
            TaskDetails = taskDetails;
        }

        /// <summary>
        /// Step size for header merges, widened columns, left borders and logo merges in
        /// FormatWorksheet.
        /// </summary>
        public virtual int ColumnsInGroup => 2;

        public override string SheetName => string.Empty;

        /// <summary>
        /// A new summary sheet is built on each read. Its formatting callback enlarges the row five
        /// below where the task details begin.
        /// </summary>
        public IExcelSheet FirstPage => new PatientDataReportedForTherapistExcelSheet(Model, _dialogService)
        {
            AdditionalInfo = CreateTaskDetails(TaskDetails),
            AdditionalWorksheetFormatting = (ws, additionalInfoStartRow) =>
            {
                ws.Row(additionalInfoStartRow + 5).Height = 400;
            }
        };

        // Wspólne operacje wykonywane przy formatowaniu worksheet
        public override void FormatWorksheet(IXLWorksheet ws)
        {
            // wyrównanie zawartości komórek
            ws.ColumnsUsed().Style.Alignment.WrapText = true;
            ws.RowsUsed().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.RowsUsed().Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

            // szerokość kolumn
            ws.ColumnsUsed().Width = 20;

            // nagłówki
            bool hasLogo = ws.Pictures?.Count > 0;
            // A picture on the sheet means row 1 holds logos, which pushes the header down to row
            // 2.
            int headerRow = hasLogo ? 2 : 1;
            ws.Row(headerRow).Height = 30;
            ws.Row(headerRow).Style.Font.Bold = true;

            // rowCount takes the used range's column count and columnCount its row count. The
            // loops below use them that way: rowCount bounds column indexes and columnCount is the
            // last row bordered. With no used range both start at 0.
            int rowCount = ws.RangeUsed()?.ColumnCount() ?? 0;
            int columnCount = ws.RangeUsed()?.RowCount() ?? 0;

            if (hasLogo)
                columnCount += 1;

            // formatowanie nagłówków
            for (int i = 1; i <= rowCount; i += ColumnsInGroup)
                ws.Range(headerRow, i, headerRow, i + (ColumnsInGroup - 1)).Merge();

            // formatowanie szerokości kolumn
            for (int i = 1; i <= rowCount; i += ColumnsInGroup)
                ws.Column(i).Width = 25;

            // obramowania
            for (int i = 1; i <= rowCount; i++)
                ws.Row(headerRow).Cell(i).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
            // Left borders go on the first column of each group. For example, with six used
            // columns and ColumnsInGroup 2, the loops above merge header cells 1–2, 3–4 and 5–6
            // and widen columns 1, 3 and 5, and this loop borders those same columns.
            for (int i = 1; i <= rowCount; i += ColumnsInGroup)
                for (int j = headerRow; j <= columnCount; j++)
                    ws.Column(i).Cell(j).Style.Border.LeftBorder = XLBorderStyleValues.Medium;
            // RangeUsed returns null on an empty sheet, hence the check.
            var usedRange = ws.RangeUsed();
            if (usedRange != null)
                usedRange.Style.Border.OutsideBorder = XLBorderStyleValues.Medium;

            // formatowanie logo
            if (hasLogo)
            {
                // Logo cells in row 1 merge per group, matching FormatLogoHeaders, which writes
                // one logo followed by blanks. The tall row gives the pictures space.
                for (int i = 1; i <= rowCount; i += ColumnsInGroup)
                    ws.Range(1, i, 1, i + (ColumnsInGroup - 1)).Merge();
                ws.Row(1).Height = 110;
            }
        }

        /// <summary>
        /// Returns two parallel rows, labels and values, each led by an empty cell so entries line
        /// up. TTFImage is passed as-is, which is why the lists hold object.
        /// </summary>
        protected List<List<object>> CreateTaskDetails(TaskDetails taskDetails)
        {
            return new List<List<object>>()
            {
                new List<object>()
                {
                    string.Empty,
                    _dialogService.GetText("task") + ":",
                    _dialogService.GetText("date") + ":",
                    _dialogService.GetText("device") + ":",
                    _dialogService.GetText("parameters") + ":"
                },
                new List<object>()
                {
                    string.Empty,
                    taskDetails.TaskName,
                    taskDetails.TaskDate,
                    taskDetails.DeviceName,
                    taskDetails.TTFImage
                }
            };
        }

        /// <summary>
        /// Header cell first, then one timestamp per entry, giving times.Count + 1 cells. An empty
        /// list yields only the header.
        /// </summary>
        protected List<string> GetTimeColumn(List<DateTime> times)
        {
            var timeColumn = new List<string>();
            timeColumn.Add(_dialogService.GetText("time"));

            foreach (var time in times)
                timeColumn.Add(FormatTime(time));

            return timeColumn;
        }

        /// <summary>
        /// Unlike GetColumn, each value goes through the category-aware FormatValue, so Balance
        /// statistics use the balance formatter with statisticTypeId.
        /// </summary>
        protected List<string> GetValueColumn(List<double> values, string unit, StatisticCategories statisticCategory, int statisticTypeId)
        {
            var valueColumn = new List<string>();
            valueColumn.Add(FormatValueHeader(unit));

            foreach (var value in values)
                valueColumn.Add(FormatValue(value, unit, statisticCategory, statisticTypeId));

            return valueColumn;
        }

        protected List<string> GetValueColumn(List<double> values, string unit)
        {
            var header = FormatValueHeader(unit);
            return GetColumn(values, unit, header);
        }

        /// <summary>
        /// Each value is unit-converted and written as plain text under the caller's header.
        /// </summary>
        protected List<string> GetColumn(List<double> values, string unit, string header)
        {
            var valueColumn = new List<string>();
            valueColumn.Add(header);

            foreach (var value in values)
                valueColumn.Add(FormatValue(value, unit));

            return valueColumn;
        }

        /// <summary>
        /// Adds a top cell to every column in place, then labels only the first column, so
        /// FormatWorksheet's merge can span the rest of the group. An empty group makes the
        /// indexing throw.
        /// </summary>
        protected void InsertGroupHeader(List<List<string>> group, string header)
        {
            foreach (var column in group)
            {
                column.Insert(0, string.Empty);
            }
            group[0][0] = header;
        }

        /// <summary>
        /// Each logo takes groupLength slots, so two paths with groupLength 2 give [p1, "", p2,
        /// ""]. A missing logo becomes a single space, which counts as whitespace here. When no
        /// path has a logo, an empty list is returned.
        /// </summary>
        protected List<string> FormatLogoHeaders(List<string> logoPaths, int groupLength = 2)
        {
            var formatedLogos = new List<string>();

            foreach (var logo in logoPaths)
            {
                formatedLogos.Add(FormatLogo(logo));
                for (int i = 1; i < groupLength; i++)
                    formatedLogos.Add(string.Empty);
            }

            if (formatedLogos.Any(h => !string.IsNullOrWhiteSpace(h)))
                return formatedLogos;
            else
                return new List<string>();
        }

        protected string FormatLogo(string logoPath)
        {
            if (!StatisticHelpers.HasLogo(logoPath))
                return " ";
            else
                return logoPath;
        }

        /// <summary>
        /// Time uses the 24-hour clock with milliseconds after a colon, for example 14:05:09:250.
        /// </summary>
        protected string FormatTime(DateTime date)
        {
            return $"{StaticHelpers.DateToShortFormat(date)} {date.ToString("HH:mm:ss:fff")}";
        }

        /// <summary>
        /// Appends the converted unit in brackets: kg adds " [kg]", while an empty unit adds
        /// nothing.
        /// </summary>
        protected string FormatValueHeader(string unit)
        {
            var unitSystem = InstanceFactory.GetInstance<UnitSystems>();
            var convertedUnit = unit.ConvertUnit(unitSystem);
            return _dialogService.GetText("value") + (string.IsNullOrEmpty(convertedUnit) ? "" : $" [{convertedUnit}]");
        }

        /// <summary>
        /// Only the Balance category uses the balance formatter. Every other category falls through
        /// to FormatValueToString.
        /// </summary>
        protected string FormatValue(double value, string unit, StatisticCategories statisticCategory, int statisticTypeId)
        {
            var unitSystem = InstanceFactory.GetInstance<UnitSystems>();
            var convertedValue = value.ConvertValue(unit, unitSystem);

            if (statisticCategory == StatisticCategories.Balance)
                return StatisticHelpers.FormatBalanceValue(convertedValue, statisticTypeId);

            return FormatValueToString(convertedValue);
        }

        protected string FormatValue(double value, string unit)
        {
            var unitSystem = InstanceFactory.GetInstance<UnitSystems>();
            var convertedValue = value.ConvertValue(unit, unitSystem);
            return FormatValueToString(convertedValue);
        }

        /// <summary>
        /// double.ToString with no arguments follows the current culture, so the decimal separator
        /// depends on locale.
        /// </summary>
        protected string FormatValueToString(double value)
        {
            return value.ToString();
        }
    }
}
