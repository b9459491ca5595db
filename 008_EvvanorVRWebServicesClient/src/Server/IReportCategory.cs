/*
 * Extends ICategory with a report category's type, notes, statistic results and configurations as
 * observable collections, plus an active time frame. BoundCopyToPeriod returns an IReportCategory
 * for a date range, and NotifySelectedStatisticTypesChanged lets callers report selection changes.
 */
using Evvanor.VR.Shared;
using System.Collections.ObjectModel;

namespace Evvanor.VR.WebServicesClient.Server
{
    using System;

    public interface IReportCategory : ICategory
    {
        int SubId { get; }
        StatisticCategories Type { get; }
        ObservableCollection<Note> Notes { get; }
        ObservableCollection<StatisticTypeResults> StatisticTypes { get; }
        ObservableCollection<Config> AllConfigs { get; }

        IReportCategory BoundCopyToPeriod(DateTime dateFrom, DateTime dateTo);

        ReportCategoryGenre Genre { get; }
        ObservableCollection<Config> ConfigsInSelectedStatisticTypes { get; }

        DateTime ActiveTimeFrameStart { get; }
        DateTime ActiveTimeFrameEnd { get; }
        int ActiveTimeFrameWeeks { get; }

        void NotifySelectedStatisticTypesChanged();
    }
}
