/*
 * Sorts go/no-go task statistics into a distraction group, a no-distraction group and a leftover
 * group, and builds small multi-series charts from them. GetStatisticGoNoGoTaskType is the single
 * classifier, and IsDistraction and IsNoDistraction wrap it. CreateChartsForTask picks
 * representative statistics and builds one chart from each. The constructor then adds same-group
 * sibling statistics from the task results as extra series. The time-range helpers, the title and
 * the summary properties read the same grouping, so changing the classifier changes them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallGoNoGoChartModel : MultiChartModel
    {
        #region Enums
        /// <summary>
        /// Group a statistic falls into; Remain covers every category and type pair the classifier
        /// does not recognise.
        /// </summary>
        public enum PossibleGoNoGoTaskStatisticTypes
        {
            Distraction,
            NoDistraction,
            Remain,
        }
        #endregion
        /// <summary>
        /// Builds at most one NoDistraction chart, then at most one Distraction chart, then one
        /// chart per Remain statistic, in that order. For the first two groups only the first match
        /// becomes a chart. Example: [GONOGO reaction time, GONOGO task results, unknown] gives
        /// charts for task results, reaction time, unknown. An empty input returns an empty list.
        /// </summary>
        public static List<SmallChartModel> CreateChartsForTask(List<Statistic> statistics, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
        {
            List<Statistic> possibleStatisticsForStatistic = new List<Statistic>();

            var noDistraction = statistics.FirstOrDefault(s => IsNoDistraction(s));
            if (noDistraction != null)
            {
                possibleStatisticsForStatistic.Add(noDistraction);
            }
            var distraction = statistics.FirstOrDefault(s => IsDistraction(s));
            if (distraction != null)
            {
                possibleStatisticsForStatistic.Add(distraction);
            }
            var remain = statistics.Where(s => GetStatisticGoNoGoTaskType(s) == PossibleGoNoGoTaskStatisticTypes.Remain).ToList();
            if (remain != null && remain.Count > 0)
            {
                possibleStatisticsForStatistic.AddRange(remain);
            }
            List<SmallChartModel> charts = new List<SmallChartModel>();
            foreach (var s in possibleStatisticsForStatistic)
            {
                charts.Add(SmallChartModel.GetSmallChartInstance(s, isPlotManipulationEnabled, isPlotMouseWheelEnabled));
            }
            return charts;
        }

        /// <summary>
        /// Earliest TimeStarted among the task's statistics in the same group as the given one;
        /// anything that is not Distraction, Remain included, is measured against the NoDistraction
        /// group. Min throws InvalidOperationException when that group is empty.
        /// </summary>
        public static DateTime FirstPointInSmallChart(Statistic statistic)
        {
            List<Statistic> dps = new List<Statistic>();
            if (IsDistraction(statistic))
            {
                dps = statistic.TherapeuticTaskResults.Statistics.Where(s => IsDistraction(s)).ToList();
            }
            else
            {
                dps = statistic.TherapeuticTaskResults.Statistics.Where(s => IsNoDistraction(s)).ToList();
            }
            return dps.Min(s => s.TimeStarted);
        }

        /// <summary>
        /// Same grouping as FirstPointInSmallChart but takes the latest TimeTo, so the pair gives
        /// one time range per group.
        /// </summary>
        public static DateTime LastPointInSmallChart(Statistic statistic)
        {
            List<Statistic> dps = new List<Statistic>();
            if (IsDistraction(statistic))
            {
                dps = statistic.TherapeuticTaskResults.Statistics.Where(s => IsDistraction(s)).ToList();
            }
            else
            {
                dps = statistic.TherapeuticTaskResults.Statistics.Where(s => IsNoDistraction(s)).ToList();
            }
            return dps.Max(s => s.TimeTo);
        }

        public SmallGoNoGoChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
            : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
            // Siblings from the same task results, minus any with this chart's StatisticType and
            // minus every Remain statistic; only the type number is compared here, not the
            // category.
            var remainStatistics = TherapeuticTaskResults.Statistics.Where(s => s.StatisticType != Statistic.StatisticType && GetStatisticGoNoGoTaskType(s) != PossibleGoNoGoTaskStatisticTypes.Remain).ToList();
            if (remainStatistics.Any())
            {
                // Keeps only siblings in this chart's own group and adds each as a series;
                // RemainStatistics is not assigned here when the first filter leaves nothing.
                // Example: a chart for GONOGO reaction time gets mean reaction time and
                // tick-stimulus counts, while task results are dropped as NoDistraction.
                if (IsDistractionType)
                {
                    RemainStatistics = remainStatistics.Where(s => IsDistraction(s)).ToList();
                }
                else
                {
                    RemainStatistics = remainStatistics.Where(s => IsNoDistraction(s)).ToList();
                }
                if (RemainStatistics.Any())
                {
                    foreach (var s in RemainStatistics)
                    {
                        AddSeries(s);
                    }
                }
            }
        }
        /// <summary>
        /// Distraction charts use the "distraction" text; all others, Remain included, use
        /// "noDistraction".
        /// </summary>
        public override string Title { get { if (IsDistraction(Statistic)) { return dialogService.GetText("distraction"); } else { return dialogService.GetText("noDistraction"); } } }
        /// <summary>
        /// First of AllStatistics with either colour-task reaction-time type, whatever this chart's
        /// group; null when none matches.
        /// </summary>
        public Statistic StatisticForSummary { get { return AllStatistics.FirstOrDefault(s => s.StatisticType == (int)StatisticTypes.STAT_TYPE_GONOGO_REACTION_TIME_NOGO_DISTRACTION || s.StatisticType == (int)StatisticTypes.STAT_TYPE_GONOGO_REACTION_TIME_GO_NOGO); } }
        public override string ChartSummaryTitle { get { return StatisticForSummary?.Name; } }
        /// <summary>
        /// Returns a new list copied from the summary statistic's data points, or an empty list,
        /// never null, when there is no summary statistic.
        /// </summary>
        public override List<DataPointEx> DataPointsToCalculateChartSummary
        {
            get
            {
                var dataPointsToCalculateChartSummary = new List<DataPointEx>();
                if (StatisticForSummary != null)
                {
                    dataPointsToCalculateChartSummary = StatisticForSummary.DataPoints.ToList();
                }
                return dataPointsToCalculateChartSummary;
            }
        }
        public bool IsDistractionType { get { return IsDistraction(Statistic); } }
        /// <summary>
        /// Chooses a drawing style from category and type; any pair not listed throws, so every
        /// Remain statistic throws here.
        /// </summary>
        public override SeriesTypes GetSeriesType(Statistic statistic)
        {
            int statisticType = statistic.StatisticType;
            StatisticCategories statisticCategory = statistic.StatisticCategory;
            switch (statisticCategory)
            {
                case StatisticCategories.STAT_CATEGORY_GONOGO:
                    switch (statisticType)
                    {
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__TASK_RESULTS:
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__REACTION_TIME:
                            return SeriesTypes.RedCrossLine;
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__MEAN_REACTION_TIME:
                            return SeriesTypes.RedBar;
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__NUMBER_OF_TICK_STUMULES:
                            return SeriesTypes.GreenTickLine;
                        default:
                            throw new Exception("wrong statistic type");
                    }

                // For colour-task statistics only the two reaction-time types have a style, both
                // green bars.
                case StatisticCategories.STAT_CATEGORY_COLOR_TASK:
                    if (statisticType == (int)StatisticTypes.STAT_TYPE_GONOGO_REACTION_TIME_NOGO_DISTRACTION || statisticType == (int)StatisticTypes.STAT_TYPE_GONOGO_REACTION_TIME_GO_NOGO)
                    {
                        return SeriesTypes.GreenBar;
                    }
                    else
                    {
                        throw new Exception("wrong statistic type");
                    }
                default:
                    throw new Exception("wrong statistic category");
            }
        }
        public override string GetLegendDescription(Statistic statistic)
        {
            return statistic.Name;
        }

        public static bool IsDistraction(Statistic statistic) { return GetStatisticGoNoGoTaskType(statistic) == PossibleGoNoGoTaskStatisticTypes.Distraction; }
        public static bool IsNoDistraction(Statistic statistic) { return GetStatisticGoNoGoTaskType(statistic) == PossibleGoNoGoTaskStatisticTypes.NoDistraction; }
        /// <summary>
        /// Falls back to Remain for unknown pairs instead of throwing. Example: GONOGO task results
        /// gives NoDistraction, GONOGO mean reaction time gives Distraction, colour-task
        /// NOGO_DISTRACTION gives NoDistraction and GO_NOGO gives Distraction.
        /// </summary>
        public static PossibleGoNoGoTaskStatisticTypes GetStatisticGoNoGoTaskType(Statistic statistic)
        {
            int statisticType = statistic.StatisticType;
            StatisticCategories statisticCategory = statistic.StatisticCategory;
            switch (statisticCategory)
            {
                case StatisticCategories.STAT_CATEGORY_GONOGO:
                    switch (statisticType)
                    {
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__TASK_RESULTS:
                            return PossibleGoNoGoTaskStatisticTypes.NoDistraction;
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__REACTION_TIME:
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__MEAN_REACTION_TIME:
                        case (int)StatisticTypes.STAT_TYPE_GONOGO__NUMBER_OF_TICK_STUMULES:
                            return PossibleGoNoGoTaskStatisticTypes.Distraction;
                        default:
                            return PossibleGoNoGoTaskStatisticTypes.Remain;
                    }
                case StatisticCategories.STAT_CATEGORY_COLOR_TASK:
                    switch (statisticType)
                    {
                        case (int)StatisticTypes.STAT_TYPE_GONOGO_REACTION_TIME_NOGO_DISTRACTION:
                            return PossibleGoNoGoTaskStatisticTypes.NoDistraction;
                        case (int)StatisticTypes.STAT_TYPE_GONOGO_REACTION_TIME_GO_NOGO:
                            return PossibleGoNoGoTaskStatisticTypes.Distraction;
                        default:
                            return PossibleGoNoGoTaskStatisticTypes.Remain;
                    }
                default:
                    return PossibleGoNoGoTaskStatisticTypes.Remain;
            }
        }
    }
}
