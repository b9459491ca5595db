/*
 * Builds a video report model from one therapeutic task result by picking statistics out of its
 * statistic list and grouping them into chart series. The static factory looks statistics up by
 * category and type, chooses the groups by a fixed precedence, turns each statistic's data points
 * into a VideoReportChartModel, and reads the movie path. It then calls the constructor, which
 * passes the patient id, workout id, result, workout metadata and movie Uri to BaseAnalyzeModel
 * and keeps only the chart groups itself.
 */
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    public class VideoReportModel : BaseAnalyzeModel
    {
        /// <summary>
        /// Outer list holds chart groups; each inner list holds the charts drawn together in one
        /// group.
        /// </summary>
        private List<List<VideoReportChartModel>> _chartData;

        /// <summary>
        /// Requires exactly one statistic with IsMovie set, because Single throws when there are
        /// none or more than one.
        /// </summary>
        public static VideoReportModel CreateUsingAdapterToOldConstructor(TherapeuticTaskResults therapeuticTaskResults, string patientId)
        {
            // FirstOrDefault returns null when no statistic matches, so each lookup below may be
            // null, and the branches test for that.
            var speed = therapeuticTaskResults.Statistics.FirstOrDefault(stat => stat.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && stat.StatisticType == 11);
            var maxSpeed = therapeuticTaskResults.Statistics.FirstOrDefault(stat => stat.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && stat.StatisticType == 12);
            var distance = therapeuticTaskResults.Statistics.FirstOrDefault(stat => stat.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && stat.StatisticType == 14);
            var maxDistance = therapeuticTaskResults.Statistics.FirstOrDefault(stat => stat.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && stat.StatisticType == 15);
            var impulsion = therapeuticTaskResults.Statistics.FirstOrDefault(stat => stat.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && stat.StatisticType == 19);
            var meanSpeed = therapeuticTaskResults.Statistics.FirstOrDefault(stat => stat.StatisticCategory == VR.Shared.StatisticCategories._950_TherapeuticTask && stat.StatisticType == 20);
            // These four lookups test the category as a raw int, and only their type numbers
            // differ.
            var startPositionsXStatistic = therapeuticTaskResults.Statistics.FirstOrDefault(stat => (int)stat.StatisticCategory == 10002 && stat.StatisticType == 1);
            var startPositionsYStatistic = therapeuticTaskResults.Statistics.FirstOrDefault(stat => (int)stat.StatisticCategory == 10002 && stat.StatisticType == 2);
            var endPositionsXStatistic = therapeuticTaskResults.Statistics.FirstOrDefault(stat => (int)stat.StatisticCategory == 10002 && stat.StatisticType == 3);
            var endPositionsYStatistic = therapeuticTaskResults.Statistics.FirstOrDefault(stat => (int)stat.StatisticCategory == 10002 && stat.StatisticType == 4);
            // The first non-null statistic in the order speed, distance, start X, impulsion picks
            // the groups; when none is found the list stays empty and the report gets no charts.
            var statList = new List<List<Statistic>>();
            if (speed != null)
            {
                statList.Add(new List<Statistic> { speed });
                statList.Add(new List<Statistic> { maxSpeed });
            }
            else if (distance != null)
            {
                statList.Add(new List<Statistic> { distance });
                statList.Add(new List<Statistic> { maxDistance });
            }
            else if (startPositionsXStatistic != null)
            {
                // Example: in this branch the groups are [start X, start Y] and [end X, end Y],
                // giving two groups of two charts each.
                statList.Add(new List<Statistic> { startPositionsXStatistic, startPositionsYStatistic });
                statList.Add(new List<Statistic> { endPositionsXStatistic, endPositionsYStatistic });
            }
            else if (impulsion != null)
            {
                statList.Add(new List<Statistic> { impulsion });
                statList.Add(new List<Statistic> { meanSpeed });
            }

            var chartData = new List<List<VideoReportChartModel>> { };
            // Impulsion takes precedence over statList here: when speed and impulsion are both
            // present, statList holds the speed groups, but the report gets one group with
            // impulsion and mean speed.
            if(impulsion != null)
            {
                var pointsAndTargets = new List<VideoReportChartModel>();
                pointsAndTargets.Add(new VideoReportChartModel(impulsion.DataPoints.ToList(),
                        (int)impulsion.StatisticCategory, impulsion.StatisticType));
                pointsAndTargets.Add(new VideoReportChartModel(meanSpeed.DataPoints.ToList(),
                    (int)meanSpeed.StatisticCategory, meanSpeed.StatisticType));

                chartData.Add(pointsAndTargets);
            }
            else
            {
                // Each inner statistic list becomes one chart group, and group order follows
                // statList.
                foreach (var statListTemp in statList)
                {
                    var charts = new List<VideoReportChartModel> { };

                    foreach (var statistic in statListTemp)
                    {
                        // ToList copies the data points into a new list for each chart.
                        charts.Add(new VideoReportChartModel(statistic.DataPoints.ToList(),
                            (int)statistic.StatisticCategory, statistic.StatisticType));
                    }

                    chartData.Add(charts);
                }
            }

            var moviePath = therapeuticTaskResults.Statistics.Single(stat => stat.IsMovie).MoviePath;

            // The Uri constructor throws on a null or malformed movie path.
            return new VideoReportModel(chartData, patientId, therapeuticTaskResults.WorkoutId, therapeuticTaskResults, therapeuticTaskResults.WorkoutReport.Workout.XMetadata, new Uri(moviePath));
        }

        /// <summary>
        /// The chart groups are stored as passed in, not copied; moviePath defaults to null for
        /// callers that have no video.
        /// </summary>
        public VideoReportModel(List<List<VideoReportChartModel>> chartData, string patientId, long workoutId, TherapeuticTaskResults therapeuticTask, XElement xMetaData, Uri moviePath=null) 
            : base(patientId, workoutId, therapeuticTask, xMetaData, moviePath)
        {
            _chartData = chartData;
        }

        /// <summary>
        /// The getter returns the stored list itself, so callers share it with this model.
        /// </summary>
        public List<List<VideoReportChartModel>> ChartData { get { return _chartData; } }
    }
}
