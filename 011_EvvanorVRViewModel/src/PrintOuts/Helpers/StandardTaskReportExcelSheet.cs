/*
 * Builds the table behind a task report spreadsheet from a list of statistics. Each statistic
 * becomes a pair of columns: one holds times taken from its data points' X values, the other holds
 * formatted values taken from their Y values. A header with the statistic's name sits above the
 * pair. CreateData lays these pairs side by side, then inserts a row of logo headers at row 0,
 * column 0, with one logo path per statistic and 2 passed, the width of each column pair.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel.PrintOuts.Helpers
{
    public class StandardTaskReportExcelSheet : TaskReportExcelSheet
    {
        protected List<Statistic> _statistics;

        public StandardTaskReportExcelSheet(List<Statistic> stats, IDialogService dialogService, PatientDataReportedPrintOutModel model, TaskDetails taskDetails) : base(dialogService, model, taskDetails)
        {
            _statistics = stats;
        }

        public override AnyTypeData CreateData()
        {
            AnyTypeData anyTypeData = new AnyTypeData();

            anyTypeData.AddDataColumns(CreateSummaryInfo());
            anyTypeData.InsertDataByRow(0, 0, CreateLogoHeaders());

            return anyTypeData;
        }

        protected List<List<string>> CreateSummaryInfo()
        {
            List<List<string>> columnGroups = new List<List<string>>();

            foreach (var statistic in _statistics)
            {
                // AddRange keeps the groups in statistic order, the same order CreateLogoHeaders
                // reads from _statistics, so each logo lines up with its column pair.
                columnGroups.AddRange(CreateColumnGroup(statistic));
            }

            return columnGroups;
        }

        protected List<List<string>> CreateColumnGroup(Statistic statistic)
        {
            List<List<string>> columnGroup = new List<List<string>>();

            columnGroup.Add(GetTimeColumn(statistic));
            columnGroup.Add(GetValueColumn(statistic));

            // The header is inserted only after both columns exist, so InsertGroupHeader receives
            // the finished two-column group.
            InsertGroupHeader(columnGroup, statistic.Name);

            return columnGroup;
        }

        protected List<string> GetTimeColumn(Statistic statistic)
        {
            List<DateTime> dates = statistic.DataPoints.Select(dp => dp.X).ToList();
            // Calls the base overload that takes a date list, not this method again.
            return base.GetTimeColumn(dates);
        }

        protected List<string> GetValueColumn(Statistic statistic)
        {
            List<double> values = statistic.DataPoints.Select(dp => dp.Y).ToList();
            return GetValueColumn(values, statistic.Unit, statistic.StatisticCategory, statistic.StatisticType);
        }

        protected List<string> CreateLogoHeaders()
        {
            List<string> logoPaths = _statistics.Select(s => s.LogoPath).ToList();
            return FormatLogoHeaders(logoPaths, 2);
        }
    }
}
