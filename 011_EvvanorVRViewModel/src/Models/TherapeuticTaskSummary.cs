/*
 * Compares a patient's scores for one reference therapeutic task across three sets: first scores,
 * best scores up to the task, and the task's own workout scores. It then derives one percent trend
 * per statistic from the first and last sets. The first constructor builds the sets from raw
 * weekly config results: it picks the statistics whose results hold a score at the task's TimeTo,
 * gathers all their points, then selects scores by date or by best value. The second rebuilds from
 * a prepared dictionary, taking statistics from the task itself. All lists follow the order of
 * Statistics, with NaN placeholders for gaps, and several steps throw when data is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.Shared;
using _TrainingRoom = Evvanor.VR.WebServicesClient._TrainingRoom;
using Server = Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class TherapeuticTaskSummary
    {
        public TherapeuticTaskSummary(_TrainingRoom.TherapeuticTaskResults referenceTask, List<Server.WeeklyConfigResult> sameConfigResults)
        {
            ReferenceTask = referenceTask;
            // Must run first, because the score lookups below all index by position into
            // Statistics.
            SelectStatisticsToComparison(sameConfigResults);
            var statisticsScores = FindAllScoresInStatistics(sameConfigResults);

            var workoutScores = FindWorkoutScores(statisticsScores);

            var firstScores = CreateSetOfFirstScores(statisticsScores);
            
            // firstScores has one entry per statistic in Statistics order, so this is
            // Statistics[0]'s entry. If that statistic had no point on the earliest date, its
            // entry is a placeholder dated DateTime.MinValue, and the best-score period then
            // covers everything up to TimeTo.
            var firstScoreDate = firstScores.First().Date;
            var bestScores = FindBestScoresInPeriod(statisticsScores, firstScoreDate, referenceTask.TimeTo);

            // The order of Values feeds PrepareComparisonForTrend, where each trend compares the
            // first set with the last. As the dictionary enumerates them here, that means
            // FirstScores against WorkoutScores.
            ScoresComparison = new Dictionary<string, List<ScoreInfo>>();
            ScoresComparison.Add("FirstScores", firstScores);
            ScoresComparison.Add("BestScores", bestScores);
            ScoresComparison.Add("WorkoutScores", workoutScores);
            CalculateTrend();
        }

        /// <summary>
        /// Takes statistics from ReferenceTask.Statistics rather than from results, and copies the
        /// keys as given.
        /// </summary>
        public TherapeuticTaskSummary(_TrainingRoom.TherapeuticTaskResults referenceTask, Dictionary<string, List<ScoreInfo>> summary)
        {
            ReferenceTask = referenceTask;
            SelectStatisticsToComparison();
            ScoresComparison = new Dictionary<string, List<ScoreInfo>>();
            foreach (string key in summary.Keys)
            {
                // Each incoming list is rebuilt in Statistics order. Missing statistics get NaN
                // placeholders, and scores for statistics outside Statistics are dropped.
                ScoresComparison[key] = EnsureCompleteScoreSet(summary[key]);
            }
            CalculateTrend();
        }

        public _TrainingRoom.TherapeuticTaskResults ReferenceTask { get; private set; }
        public Dictionary<string, List<ScoreInfo>> ScoresComparison { get; private set; }
        public List<Common.Utility.PercentTrend> Trend { get; private set; }

        /// <summary>
        /// Categories kept out of the comparison; they are filtered both in the Statistics setter
        /// and in SelectStatisticsToComparison.
        /// </summary>
        public static StatisticCategories[] RejectedStatisticCategories = new[]
        {
            StatisticCategories._950_TherapeuticTask
        };

        List<Server.StatisticInfo> _statistics;
        public List<Server.StatisticInfo> Statistics
        {
            get { return _statistics; }
            // Copies value into a new list without rejected categories; a null value throws in the
            // foreach. The getter hands out the internal list, so items added to it later skip
            // this filter, which is why the method below checks again.
            set
            {
                _statistics = new List<Server.StatisticInfo>();
                foreach (Server.StatisticInfo info in value)
                {
                    if (!RejectedStatisticCategories.Contains(info.Category))
                        _statistics.Add(info);
                }
            }
        }

        void SelectStatisticsToComparison()
        {
            // Starts from an empty list, then appends through the getter.
            Statistics = new List<Server.StatisticInfo>();
            foreach (Server.Statistic stat in ReferenceTask.Statistics)
            {
                if (!RejectedStatisticCategories.Contains(stat.StatisticCategory))
                    Statistics.Add(new Server.StatisticInfo(stat));
            }

            if (Statistics.Count < 1)
                throw new EvvanorException("Task does not contain statistic to summarize");
        }

        private void SelectStatisticsToComparison(List<Server.WeeklyConfigResult> sameConfigResults)
        {
            List<Server.WeeklyConfigResult> resultsForReferenceTask = GetResultsForReferenceTask(sameConfigResults);
            List<Server.StatisticInfo> uniqueStatistics = GetUniqueStatisticsFromResults(resultsForReferenceTask);
            Statistics = uniqueStatistics;
            if (Statistics.Count < 1)
                throw new EvvanorException("Task does not contain statistic to summarize");
        }

        private List<Server.WeeklyConfigResult> GetResultsForReferenceTask(List<Server.WeeklyConfigResult> sameConfigResults)
        {
            DateTime taskDate = ReferenceTask.TimeTo;
            // A result appears once for every score component dated exactly TimeTo. A result with
            // two such components is listed twice, and the duplicates are removed in
            // GetUniqueStatisticsFromResults.
            List<Server.WeeklyConfigResult> resultsForReferenceTask = sameConfigResults
                .SelectMany(result => result.ScoreComponents,
                    (result, scoreComponent) => new { result, scoreComponent })
                .Where(a => a.scoreComponent.X == taskDate)
                .Select(a => a.result)
                .ToList();

            if (resultsForReferenceTask.Count < 1)
                throw new System.Data.DataException("Report categories should contain scores for reference task");

            return resultsForReferenceTask;
        }

        private List<Server.StatisticInfo> GetUniqueStatisticsFromResults(List<Server.WeeklyConfigResult> results)
        {
            List<Server.StatisticInfo> uniqueStatistics = new List<Server.StatisticInfo>();
            foreach (Server.WeeklyConfigResult result in results)
            {
                Server.StatisticInfo statisticInfo = new Server.StatisticInfo(result.CategoryId, result.StatisticTypeId);
                // Uniqueness depends on StatisticInfo's equality. First-appearance order is kept,
                // and it fixes the order of every later score list.
                if (!uniqueStatistics.Contains(statisticInfo))
                    uniqueStatistics.Add(statisticInfo);
            }

            return uniqueStatistics;
        }

        private List<ScoreInfo> FindWorkoutScores(List<List<Server.DataPointEx>> statisticsScores)
        {
            // Unlike the first and best sets, the workout set is not padded: a statistic missing a
            // score at TimeTo makes this throw.
            List<ScoreInfo> correspondingScores = FindScoresByDate(statisticsScores, ReferenceTask.TimeTo);
            if (!IsScoreSetComplete(correspondingScores))
                throw new System.Data.DataException("Report categories should contain complete set of scores of task with specific date");
            return correspondingScores;
        }

        private List<ScoreInfo> CreateSetOfFirstScores(List<List<Server.DataPointEx>> statisticsScores)
        {
            List<ScoreInfo> firstScores = FindFirstScores(statisticsScores);
            firstScores = EnsureCompleteScoreSet(firstScores);
            return firstScores;
        }

        private List<ScoreInfo> FindFirstScores(List<List<Server.DataPointEx>> statisticsScores)
        {
            // The earliest date across all statistics. Min cannot see an empty sequence here,
            // because FindScoresInStatistic already throws for any statistic without points.
            DateTime firstDate = statisticsScores.SelectMany(statistic => statistic, (statistic, score) => score.X).ToList().Min();
            return FindScoresByDate(statisticsScores, firstDate);
        }

        private bool IsScoreSetComplete(List<ScoreInfo> scores)
        {
            // SequenceEqual needs the same statistics in the same order and count. A set holding
            // every statistic in another order counts as incomplete and gets rebuilt.
            return scores.Select(score => score.StatisticInfo).ToList().SequenceEqual(Statistics);
        }

        List<ScoreInfo> EnsureCompleteScoreSet(List<ScoreInfo> scores)
        {
            if (IsScoreSetComplete(scores))
                return scores;
            return FillEmptyStatisticsScores(scores);
        }

        /// <summary>
        /// Builds a new list in Statistics order, taking the first match for each statistic. Absent
        /// statistics get a placeholder dated DateTime.MinValue with NaN value.
        /// </summary>
        List<ScoreInfo> FillEmptyStatisticsScores(List<ScoreInfo> scoreInfos)
        {
            List<ScoreInfo> newScoreInfos = new List<ScoreInfo>();
            var defaultScore = new Server.DataPointEx(DateTime.MinValue, double.NaN);
            foreach (Server.StatisticInfo statistic in Statistics)
            {
                var find = scoreInfos.Where(score => score.StatisticInfo.Equals(statistic)).ToList();
                if (find.Count > 0)
                    newScoreInfos.Add(find.First());
                else
                    newScoreInfos.Add(new ScoreInfo(defaultScore, statistic));
            }
            return newScoreInfos;
        }

        /// <summary>
        /// scoresByStatistics[i] belongs to Statistics[i] because FindAllScoresInStatistics built
        /// it in the same order.
        /// </summary>
        private List<ScoreInfo> FindBestScoresInPeriod(List<List<Server.DataPointEx>> scoresByStatistics, DateTime startDate, DateTime endDate)
        {
            List<ScoreInfo> bestScoreInfos = new List<ScoreInfo>();
            for (int i = 0; i < Statistics.Count; i++)
            {
                // Copies the list so that RemoveAll does not change the shared per-statistic
                // points.
                List<Server.DataPointEx> scoresInDatePeriod = scoresByStatistics[i].ToList();
                // Both bounds are inclusive: with start on day 1 and end on day 10, points on days
                // 1 and 10 stay.
                scoresInDatePeriod.RemoveAll(s => s.X < startDate || s.X > endDate);
                // A statistic with no points in range is skipped here and padded afterwards by
                // EnsureCompleteScoreSet.
                if (scoresInDatePeriod.Count > 0)
                {
                    Server.DataPointEx bestScore = GetBestScoreForStatistic(scoresInDatePeriod, Statistics[i]);
                    bestScoreInfos.Add(new ScoreInfo(bestScore, Statistics[i]));
                }
            }
            bestScoreInfos = EnsureCompleteScoreSet(bestScoreInfos);
            return bestScoreInfos;
        }

        private Server.DataPointEx GetBestScoreForStatistic(List<Server.DataPointEx> dataPoints, Server.StatisticInfo statistic)
        {
            // These categories still get an entry, but it is a NaN point dated DateTime.MinValue.
            if (!BestValueMakesSense(statistic))
                return new Server.DataPointEx(DateTime.MinValue, double.NaN);

            if (statistic.Category == StatisticCategories._10002_Romberg)
                return GetBestValueForRomberg(dataPoints, statistic);

            return GetDefaultBestValue(dataPoints, statistic);
        }

        private bool BestValueMakesSense(Server.StatisticInfo statistic)
        {
            var irrelevantCategories = new List<StatisticCategories>{ StatisticCategories._10007_RotationalTrackTest, StatisticCategories._10001_PosturalRetroPulsion, StatisticCategories._10005_Vos };
            if (irrelevantCategories.Contains(statistic.Category))
                return false;
            return true;
        }

        private Server.DataPointEx GetBestValueForRomberg(List<Server.DataPointEx> dataPoints, Server.StatisticInfo statistic)
        {
            // Only the four listed Romberg types get a real best value; any other type gets a NaN
            // point.
            var romberg = (RombergTestTypes)statistic.Type;
            switch (romberg)
            {
                case RombergTestTypes.BestObtainedTime:
                case RombergTestTypes.LastObtainedTime:
                case RombergTestTypes.AbsoluteObtainedTime:
                case RombergTestTypes.RelativeObtainedTime:
                    return GetDefaultBestValue(dataPoints, statistic);
            }
            return new Server.DataPointEx(DateTime.MinValue, double.NaN);
        }

        private Server.DataPointEx GetDefaultBestValue(List<Server.DataPointEx> dataPoints, Server.StatisticInfo statistic)
        {
            // Ranks points by GetStatisticValueForTrend rather than raw Y, so that conversion
            // decides which point is best for this category and type; ties keep the later point.
            // dataPoints is non-empty because the caller checks its count.
            Server.DataPointEx bestValue = dataPoints.Aggregate((i1, i2) => 
            Server.StatisticTypeResults.GetStatisticValueForTrend(i1.Y, statistic.Category, statistic.Type) > Server.StatisticTypeResults.GetStatisticValueForTrend(i2.Y, statistic.Category, statistic.Type) ? i1 : i2);
            return bestValue;
        }

        private List<ScoreInfo> FindScoresByDate(List<List<Server.DataPointEx>> statisticsScores, DateTime date)
        {
            List<ScoreInfo> correspondingScores = new List<ScoreInfo>();
            for (int i = 0; i < Statistics.Count; i++)
            {
                // A statistic with no score on the date is silently skipped. The result can then
                // be shorter than Statistics and out of alignment with it, so callers check or pad
                // it.
                try
                {
                    Server.DataPointEx correspondingScore = FindScoreByDate(statisticsScores[i], date);
                    correspondingScores.Add(new ScoreInfo(correspondingScore, Statistics[i]));
                }
                catch (ArgumentException) { }
            }
            return correspondingScores;
        }

        private Server.DataPointEx FindScoreByDate(List<Server.DataPointEx> statisticScores, DateTime date)
        {
            // Matches the DateTime exactly; if several points share the date, the first one wins.
            List<Server.DataPointEx> findResult = statisticScores.Where(s => s.X.Equals(date)).ToList();
            if (findResult.Count == 0)
                throw new ArgumentException("There is no score with specified date");
            return findResult.First();
        }

        private List<List<Server.DataPointEx>> FindAllScoresInStatistics(List<Server.WeeklyConfigResult> sameConfigResults)
        {
            List<List<Server.DataPointEx>> statisticsScores = new List<List<Server.DataPointEx>>();
            for (int i = 0; i < Statistics.Count; i++)
            {
                statisticsScores.Add(FindScoresInStatistic(sameConfigResults, Statistics[i]));
            }
            return statisticsScores;
        }

        private List<Server.DataPointEx> FindScoresInStatistic(List<Server.WeeklyConfigResult> sameConfigResults, Server.StatisticInfo statistic)
        {
            // Points from every matching result are concatenated in result order, so one statistic
            // can collect points from many weeks.
            List<Server.DataPointEx> scores = sameConfigResults
                .Where(result => result.CategoryId == (int)statistic.Category && result.StatisticTypeId == statistic.Type).ToList()
                .SelectMany(result => result.ScoreComponents)
                .ToList();

            if (scores.Count < 1)
                throw new System.Data.DataException("Config results do not contain scores in selected statistic");

            return scores;
        }

        private void CalculateTrend()
        {
            // Rebuilt from scratch, so each call replaces the earlier trends.
            Trend = new List<Common.Utility.PercentTrend>();
            foreach (var comparison in PrepareComparisonForTrend())
            {
                // For one statistic's values [10, 12, 15] across the three sets, the trend is
                // built from 10 and 15. A NaN placeholder in either end set is passed on
                // unchanged.
                Trend.Add(new Common.Utility.PercentTrend(comparison.First(), comparison.Last()));
            }
        }

        List<double[]> PrepareComparisonForTrend()
        {
            // Each ScoresComparison value is one set spanning all statistics; each rearranged
            // entry is used as one statistic's values across the sets. This relies on every set
            // having the same length and order, which EnsureCompleteScoreSet and the workout
            // completeness check provide.
            List<List<ScoreInfo>> comparison = Common.Utility.StaticHelpers.RearrangeColListToRowList(ScoresComparison.Values.ToList());
            List<double[]> averages = new List<double[]>();
            foreach (List<ScoreInfo> statisticComparison in comparison)
            {
                double[] statisticComparisonAverages = GetValuesForTrend(statisticComparison);
                averages.Add(statisticComparisonAverages);
            }
            return averages;
        }

        double[] GetValuesForTrend(List<ScoreInfo> comparison)
        {
            // Uses the converted ValueForTrend, so placeholders contribute NaN.
            return comparison.Select(s => s.ValueForTrend).ToArray();
        }
    }
}
