/*
 * Wraps one server-side StatisticTypeResults object and exposes summary figures for a patient
 * report. Id and ParentType pass straight through, the trend figures come from the config trends,
 * and LastScore is taken from the most recent weekly report. Nothing is cached: every read of
 * ConfigTrends calls CalculateConfigTrends again, so TotalTrend and TrendSamplesCount each trigger
 * their own recalculation. A static switch on the category decides whether the last score is worth
 * showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public interface IReportPatientStatisticResults
    {
        int Id { get; }
        StatisticCategories ParentType { get; }
        double TotalTrend { get; }
        int TrendSamplesCount { get; }
        double LastScore { get; }
        List<PercentTrend> ConfigTrends { get; }
        bool IsLastScoreMeaningful();
        StatisticTypeResults StatisticTypeResults { get; }
    }

    public class ReportPatientStatisticResults :IReportPatientStatisticResults
    {
        public ReportPatientStatisticResults(StatisticTypeResults statisticTypeResults)
        {
            StatisticTypeResults = statisticTypeResults;
        }

        #region IReportPatientStatisticResults
        public StatisticTypeResults StatisticTypeResults { get; }

        public int Id => StatisticTypeResults.Id;

        public StatisticCategories ParentType => StatisticTypeResults.ParentType;

        public double TotalTrend
        {
            get
            {
                // Average throws on an empty sequence, so no trends yields NaN instead.
                if (!ConfigTrends.Any())
                    return Double.NaN;
                return ConfigTrends.Average(t => t.Value);
            }
        }
        public int TrendSamplesCount => ConfigTrends.Count;
        public List<PercentTrend> ConfigTrends => StatisticTypeResults.CalculateConfigTrends();

        public double LastScore {
            get {
                // Picks the report with the latest EndDate; on a tie the later report in the
                // sequence wins. Aggregate throws if WeeklyReports is empty.
                WeeklyReport lastWeekReport = StatisticTypeResults.WeeklyReports.Aggregate((i1,i2) => i1.EndDate > i2.EndDate ? i1 : i2);
                if (lastWeekReport.ConfigResults.Count == 1)
                    return lastWeekReport.ConfigResults.Last().Score;

                // With several config results, picks the one whose latest score component X is
                // greatest; ties keep the later result. Aggregate throws on an empty
                // ConfigResults, and Max throws if a result has no ScoreComponents.
                return lastWeekReport.ConfigResults.Aggregate((i1, i2) => i1.ScoreComponents.Max(c => c.X) > i2.ScoreComponents.Max(c => c.X) ? i1 : i2).Score;
            }
        }

        public bool IsLastScoreMeaningful()
        {
            return IsLastScoreMeaningful(ParentType);
        }

        #endregion

        /// <summary>
        /// Only the seven listed categories return false; every other category, including any not
        /// named here, returns true.
        /// </summary>
        public static bool IsLastScoreMeaningful(StatisticCategories parentType)
        {
            switch (parentType) {
                case StatisticCategories._540_VOR:
                case StatisticCategories._150_TestSacc:
                case StatisticCategories._160_TestPoursuite:
                case StatisticCategories._200_EquilibriumScore:
                case StatisticCategories._570_OptimAngulaire:
                case StatisticCategories._510_CERVICALTEST:
                case StatisticCategories._520_SubjectiveVerticalaxis:
                    return false;
            }
            return true;
        }
    }
}
