/*
 * Defines a read-only contract for one patient statistic result: id, category, trend figures and
 * latest score.
 */
using Evvanor.VR.Shared;

namespace Evvanor.VR.ViewModel.Models
{
    public interface IReportPatientStatisticResults
    {
        int Id { get; }
        StatisticCategories ParentType { get; }
        double TotalTrend { get; }
        int TrendSamplesCount { get; }
        double LastScore { get; }

        /// <summary>
        /// Implementations decide the test; this contract sets no range or rule for LastScore.
        /// </summary>
        bool IsLastScoreMeaningful();
    }
}
