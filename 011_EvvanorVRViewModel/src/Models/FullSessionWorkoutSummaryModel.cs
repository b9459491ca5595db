/*
 * Builds a display-ready summary of one workout. The public constructor first narrows the report's
 * therapeutic tasks to finished ones that are analysed or cannot be analysed, excluding rejected
 * types. It then looks up each remaining task's configuration in the weekly results of the given
 * report categories and builds one TherapeuticTaskSummary per match. A task that fails is skipped
 * without stopping the others, and most failures are logged with XML snapshots of the task and of
 * the weekly reports around its start time. The Fake factories skip this pipeline and pass
 * prebuilt summaries to the protected constructor.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Models
{
  /// <summary> Wrapper for WorkoutResults that enables to compile the information stored as a WorkoutReport so that is ready to be displayed </summary>
  public class FullSessionWorkoutSummaryModel
  {
    /// <summary> Workout report from which the information was obtained </summary>
    public WorkoutReport WorkoutReport { get; private set; }
    /// <summary> Report with the information needed to summarize each of the therapeutic tasks </summary>
    public List<TherapeuticTaskSummary> TaskSummaries { get; private set; } = new List<TherapeuticTaskSummary>();
    /// <summary> Patient that has done the workout of this summary </summary>
    public Patient Patient { get; private set; }

    /// <summary> Whether a workout had tasks that should be analysed but it the analysis is unavailable </summary>
    public bool WorkoutContainedTasksThatNeedAnalysis { get; set; }

    /// <summary> Whether the summary contains no task summaries </summary>
    public bool IsEmpty
    {
      // True both when the report had no eligible tasks and when every eligible task failed to
      // produce a summary, because failed tasks are left out rather than added empty.
      get { return TaskSummaries.Count == 0; }
    }

    ///<summary> Creates a wrapper for WorkoutResults </summary>
    public FullSessionWorkoutSummaryModel(WorkoutReport workoutReport, ObservableCollection<ReportCategory> reportCategories, Patient patient)
    {
      // WorkoutReport and Patient must be assigned before CreateTaskSummaries runs, because its
      // error handlers call Patient.SerializeToString() for every task that fails.
      WorkoutReport = workoutReport;
      Patient = patient;
      // Filtering comes first because GetTasksToSummarize also sets
      // WorkoutContainedTasksThatNeedAnalysis as a side effect.
      List<TherapeuticTaskResults> tasksToSummarize = GetTasksToSummarize(workoutReport);
      CreateTaskSummaries(reportCategories, tasksToSummarize);
    }

    /// <summary>
    /// Stores the given list as it is, with no filtering or summary building, so
    /// WorkoutContainedTasksThatNeedAnalysis stays false for objects made through this path.
    /// </summary>
    protected FullSessionWorkoutSummaryModel(List<TherapeuticTaskSummary> taskSummaries, WorkoutReport workoutReport, Patient patient)
    {
      WorkoutReport = workoutReport;
      Patient = patient;
      TaskSummaries = taskSummaries;
    }

    /// <summary> Generates a fake FullSessionWorkoutSummaryModel with an fake WorkoutReport and fake TaskSummaries </summary>
    public static FullSessionWorkoutSummaryModel Fake()
    {
      // DateTime.Today is local midnight, so every fake task and data point shares that one
      // timestamp.
      DateTime now = DateTime.Today;
      TherapeuticTaskResults taskResults = TherapeuticTaskResults.CreateFakeResultsTemp(now);
      var statistics = new List<Statistic>();
      statistics.Add(Statistic.CreateFakeStatisticTemp(taskResults, StatisticCategories.Score, 23));
      statistics.Add(Statistic.CreateFakeStatisticTemp(taskResults, StatisticCategories.Score, 21));
      statistics.Add(Statistic.CreateFakeStatisticTemp(taskResults, StatisticCategories.OxygenSaturation, 1));
      long workoutId = 432454;

      // Builds one data point per statistic so the lists can be paired by index below: the values
      // are 200, 1 and 2 for the three statistics.
      var dataPoints = new List<DataPointEx>();
      dataPoints.Add(new DataPointEx(now, 200));
      for (int i = 1; i < statistics.Count; i++)
      {
        dataPoints.Add(new DataPointEx(now, i));
      }

      var statisticsInfo = new List<StatisticInfo>();
      foreach (Statistic statistic in statistics)
      {
        statisticsInfo.Add(new StatisticInfo(statistic));
      }

      var scoreInfos = new List<ScoreInfo>();
      for (int i = 0; i < statistics.Count; i++)
      {
        // Pairs index for index, which relies on dataPoints and statisticsInfo having the same
        // length as statistics.
        scoreInfos.Add(new ScoreInfo(dataPoints[i], statisticsInfo[i]));
      }

      Dictionary<string, List<ScoreInfo>> scores = new Dictionary<string, List<ScoreInfo>>();
      // The three keys share one list instance, so the first, best and workout scores are
      // identical in the fake.
      scores.Add("FirstScores", scoreInfos);
      scores.Add("BestScores", scoreInfos);
      scores.Add("WorkoutScores", scoreInfos);
      TherapeuticTaskSummary taskSummary = new TherapeuticTaskSummary(taskResults, scores);
      var taskSummaries = new List<TherapeuticTaskSummary>();
      taskSummaries.Add(taskSummary);
      // The same summary object is added twice, so the fake shows two tasks that are actually one
      // instance.
      taskSummaries.Add(taskSummary);

      WorkoutReport workoutReport = new WorkoutReport(workoutId);
      // The WorkoutReport built here holds only the id, and its tasks are not the ones in
      // taskSummaries.
      return new FullSessionWorkoutSummaryModel(taskSummaries, workoutReport, Patient.Fake());
    }

    public static FullSessionWorkoutSummaryModel FakeBasedOnRealWorkout(WorkoutReport workoutReport)
    {
      var summaries = new List<TherapeuticTaskSummary>();
      foreach (TherapeuticTaskResults result in workoutReport.TherapeuticTasks)
      {
        List<ScoreInfo> scoreInfos = new List<ScoreInfo>();
        foreach (Statistic statistic in result.Statistics)
        {
          // First() sits outside the try below, so every statistic must have at least one data
          // point; otherwise the exception leaves the whole factory.
          scoreInfos.Add(new ScoreInfo(statistic.DataPoints.First(), new StatisticInfo(statistic)));
        }
        Dictionary<string, List<ScoreInfo>> scores = new Dictionary<string, List<ScoreInfo>>();
        scores.Add("FirstScores", scoreInfos);
        scores.Add("BestScores", scoreInfos);
        scores.Add("WorkoutScores", scoreInfos);
        try
        {
          // A task whose summary cannot be built is silently dropped, so the result may have fewer
          // summaries than the report has tasks.
          TherapeuticTaskSummary summary = new TherapeuticTaskSummary(result, scores);
          summaries.Add(summary);
        }
        catch { }
      }

      return new FullSessionWorkoutSummaryModel(summaries, workoutReport, Patient.Fake());
    }

    private List<TherapeuticTaskResults> GetTasksToSummarize(WorkoutReport workoutReport)
    {
      // Step one keeps tasks that are not marked incomplete.
      List<TherapeuticTaskResults> finishedTasks = workoutReport.TherapeuticTasks.Where(task => !task.IsIncomplete).ToList();
      // Step two keeps tasks that either need no analysis or have already been analysed, so a
      // finished task still awaiting analysis is dropped here.
      List<TherapeuticTaskResults> validTasks = finishedTasks.Where(task => !task.CanBeAnalyzed || task.HasBeenAnalyzed).ToList();
      // Step three removes types listed in TaskTypesRejected, which holds only Idle here. These
      // removals do not affect the flag below, because it compares only the first two lists.
      List<TherapeuticTaskResults> validTherapeuticTasks = validTasks.Where(task => !TaskTypesRejected.Contains(task.TherapeuticTask.TaskType)).ToList();
      // Example: 5 finished tasks, 2 of them analysable but not yet analysed, gives 3 valid tasks,
      // so 5 > 3 sets the flag. The flag is only ever set to true here, never cleared.
      if (finishedTasks.Count > validTasks.Count)
      {
        WorkoutContainedTasksThatNeedAnalysis = true;
      }
      return validTherapeuticTasks;
    }

    /// <summary> Task types that under any circumstance must be rejected and should not be included as part of the summary analysis. </summary>
    public static List<TherapeuticTaskTypes> TaskTypesRejected { get; private set; } = new List<TherapeuticTaskTypes> { TherapeuticTaskTypes.Idle };

    private void CreateTaskSummaries(ObservableCollection<ReportCategory> reportCategories, List<TherapeuticTaskResults> therapeuticTasks)
    {
      // Replaces the field-initialised list, so summaries always start from empty.
      TaskSummaries = new List<TherapeuticTaskSummary>();
      foreach (TherapeuticTaskResults task in therapeuticTasks)
      {
        try
        {
          // Each task has its own try block, so one bad task does not stop the rest from being
          // summarised.
          AddTaskSummary(reportCategories, task);
        }
        catch (EvvanorException) { /* No Handling, cannot be handled */ }
        catch (DataException ex)
        {
          string therapeuticTaskResults = SerializeTherapeuticTaskResultsForLog(task);
          // The DataException that AddTaskSummary throws when no configuration matches ends up
          // here, so it is logged together with the XML snapshot of the task.
          ExceptionHandler.Handle(ex, "CreateTaskSummaries", Patient.SerializeToString(), task.WorkoutId, task.TimeStarted, therapeuticTaskResults);
        }
        catch (Exception ex)
        {
          // The serializer used here catches its own errors and returns text, so logging inside
          // this handler cannot raise a second exception that escapes the loop.
          string therapeuticTaskResults = SerializeTherapeuticTaskResultsForLog(task);
          ExceptionHandler.Handle(ex, "CreateTaskSummaries", Patient.SerializeToString(), task.WorkoutId, task.TimeStarted, therapeuticTaskResults);
        }
      }
    }

    private void AddTaskSummary(ObservableCollection<ReportCategory> reportCategories, TherapeuticTaskResults task)
    {
      // Matching uses the task's ConfigCompatibleWithLegacyParameters string against ConfigId, and
      // results are gathered from every category, statistic type and week.
      List<WeeklyConfigResult> configResults = SearchSameConfigResults(task.TherapeuticTask.ConfigCompatibleWithLegacyParameters, reportCategories);
      if (configResults.Count == 0)
      {
        // Diagnostics only: this branch always ends by throwing, and the gathered reports just
        // enrich the message.
        var reports = new List<WeeklyReport>();
        string weeklyReportsProblem = "";
        try
        {
          // If this lookup throws, the message carries the exception text instead of failing
          // again.
          reports = GetReportForTaskTimeInterval(task, reportCategories);
        }
        catch (Exception ex)
        {
          weeklyReportsProblem = $"Cannot obtain report for task time interval, cause: {ex}";
        }
        if (reports.Any())
        {
          // When matching reports exist, their serialized XML replaces any earlier text, one
          // report per line. If there are no reports and no exception, the text stays empty.
          weeklyReportsProblem = string.Join("\n", reports.Select(SerializeWeeklyReportForLog));
        }
        string message = $"Should be at least one task with specified configuration in report categories. " +
          $"Configuration: {task.TherapeuticTask.ConfigCompatibleWithLegacyParameters}, " +
          $"weeklyReport for time when task was performed:\n{weeklyReportsProblem}";
        throw new DataException(message);
      }
      // Reached only with at least one matching config result, which the summary is built from.
      TherapeuticTaskSummary taskSummary = new TherapeuticTaskSummary(task, configResults);
      TaskSummaries.Add(taskSummary);
    }

    private List<WeeklyConfigResult> SearchSameConfigResults(string config, ObservableCollection<ReportCategory> reportCategories)
    {
      // Flattens categories to statistic types, then weekly reports, then config results, and
      // keeps those whose ConfigId equals the config with ordinal string equality. Only
      // configResult is used from the anonymous pairs. Empty categories yield an empty list.
      List<WeeklyConfigResult> configResults =
        reportCategories.SelectMany(category => category.StatisticTypes, (category, statisticType) => new { category, statisticType })
        .SelectMany(a => a.statisticType.WeeklyReports, (a, report) => new { a, report })
        .SelectMany(a => a.report.ConfigResults, (a, configResult) => new { a, configResult })
        .Where(a => a.configResult.ConfigId == config)
        .Select(a => a.configResult)
        .ToList();
      return configResults;
    }

    private List<WeeklyReport> GetReportForTaskTimeInterval(TherapeuticTaskResults task, ObservableCollection<ReportCategory> reportCategories)
    {
      // Uses TaskTimeStarted, the same attribute written first in the task XML, as the moment to
      // locate.
      DateTime taskDate = task.TaskTimeStarted;
      // Keeps only categories and statistic types the task actually recorded, matched by category
      // and type id, then picks weeks whose range contains that moment. The interval is half-open:
      // with a week starting Monday 00:00 and ending the next Monday 00:00, a task starting
      // exactly at that next Monday falls into the following week.
      var statRep =
        reportCategories
        .Where(category => task.Statistics.Any(s => s.StatisticCategory == category.Type))
        .SelectMany(category => category.StatisticTypes, (category, statisticType) => new { category, statisticType })
        .Where(a => task.Statistics.Where(s => s.StatisticCategory == a.statisticType.ParentType).Any(ss => ss.StatisticType == a.statisticType.Id))
        .SelectMany(a => a.statisticType.WeeklyReports, (a, report) => new { a, report })
        .Where(a => a.report.StartDate <= taskDate && a.report.EndDate > taskDate)
        .Select(a => a.report)
        .ToList();
      return statRep;
    }

    // The following methods sre used to serialize objects from report and deserialize in other formats suitable for log analysis
    #region Serialization
    private string SerializeWeeklyReportForLog(WeeklyReport report)
    {
      // Failures return a message instead of throwing, because this runs while AddTaskSummary is
      // building its exception text.
      try
      {
        var reportElement = new XElement("WeeklyReport",
          new XAttribute("StartDate", report.StartDate),
          new XAttribute("EndDate", report.EndDate));
        // The parent statistic category is written both as its enum name and as its integer value.
        var parentElement = new XElement("StatisticInfo",
          new XAttribute("Id", report.Parent.Id),
          new XAttribute("StatisticCategory", report.Parent.ParentType),
          new XAttribute("StatisticCategoryId", (int)report.Parent.ParentType));
        var configResultsElement = new XElement("ConfigResults");
        foreach (WeeklyConfigResult configResult in report.ConfigResults)
        {
          var configResultElement = new XElement("ConfigResult", new XAttribute("Score", configResult.Score));
          // GetInside supplies each config result's inner content, placed under an element that
          // carries its Score.
          configResultElement.Add(configResult.GetInside());
          configResultsElement.Add(configResultElement);
        }
        reportElement.Add(parentElement);
        reportElement.Add(configResultsElement);
        return reportElement.ToString();
      }
      catch (Exception ex)
      {
        return $"cannot serialize WeeklyReport: {ex}";
      }
    }
    /// <summary>
    /// Serializes the task's own flags and times, its task definition, statistics and idles, then
    /// its TherapeuticTaskReport with pauses and the report's tasks. Failures return text because
    /// this is called from catch blocks.
    /// </summary>
    private string SerializeTherapeuticTaskResultsForLog(TherapeuticTaskResults taskResults)
    {
      try
      {
        var resultElement = new XElement("TherapeuticTaskResults",
          new XAttribute("TaskTimeStarted", taskResults.TaskTimeStarted),
          new XAttribute("TimeStarted", taskResults.TimeStarted),
          new XAttribute("TimeTo", taskResults.TimeTo),
          new XAttribute("WorkoutId", taskResults.WorkoutId),
          new XAttribute("IsFinished", taskResults.IsFinished),
          new XAttribute("WasModified", taskResults.WasModified),
          new XAttribute("IsIncomplete", taskResults.IsIncomplete),
          new XAttribute("IsForAnalysis", taskResults.IsForAnalysis),
          new XAttribute("Device", taskResults.Device)
          );
        resultElement.Add(taskResults.TherapeuticTask.Serialize());
        var resultStatisticElement = new XElement("Statistics");
        foreach (Statistic statistic in taskResults.Statistics)
        {
          resultStatisticElement.Add(SerializeStatisticForLog(statistic));
        }
        resultElement.Add(resultStatisticElement);
        var resultIdlesElement = new XElement("Idles");
        foreach (TherapeuticTaskIdle idle in taskResults.Idles)
        {
          resultIdlesElement.Add(SerializeIdleForLog(idle));
        }
        resultElement.Add(resultIdlesElement);
        var reportElement = new XElement("TherapeuticTaskReport",
          new XAttribute("TaskTimeStarted", taskResults.TherapeuticTaskReport.TaskTimeStarted),
          new XAttribute("IsFinished", taskResults.TherapeuticTaskReport.IsFinished),
          new XAttribute("ForcedStop", taskResults.TherapeuticTaskReport.ForcedStop)
          );

        var pausesElement = new XElement("Pauses");
        foreach (WorkoutPause pause in taskResults.TherapeuticTaskReport.Pauses)
        {
          var pauseElement = new XElement("Pause",
            new XAttribute("Type", pause.Type),
            new XAttribute("TimeFrom", pause.TimeFrom),
            new XAttribute("TimeTo", pause.TimeTo),
            new XAttribute("Duration", pause.Duration)
            );
          pausesElement.Add(pauseElement);
        }
        reportElement.Add(pausesElement);

        // The report's nested tasks get a shorter form: only two flags and two start times, plus
        // their statistics and idles.
        var therapeuticTasksElement = new XElement("TherapeuticTaskResults");
        foreach (TherapeuticTaskResults task in taskResults.TherapeuticTaskReport.TherapeuticTasks)
        {
          var taskElement = new XElement("TherapeuticTaskResult",
            new XAttribute("IsFinished", task.IsFinished),
            new XAttribute("IsIncomplete", task.IsIncomplete),
            new XAttribute("TimeStarted", task.TimeStarted),
            new XAttribute("TaskTimeStarted", task.TaskTimeStarted)
            );
          var resultsStatisticElement = new XElement("Statistics");
          foreach (Statistic statistic in task.Statistics)
          {
            resultsStatisticElement.Add(SerializeStatisticForLog(statistic));
          }
          taskElement.Add(resultsStatisticElement);
          var resultsIdlesElement = new XElement("Idles");
          foreach (TherapeuticTaskIdle idle in task.Idles)
          {
            resultsIdlesElement.Add(SerializeIdleForLog(idle));
          }
          taskElement.Add(resultsIdlesElement);

          therapeuticTasksElement.Add(taskElement);
        }
        reportElement.Add(therapeuticTasksElement);

        resultElement.Add(reportElement);
        return resultElement.ToString();
      }
      catch (Exception ex)
      {
        return $"cannot serialize TherapeuticTaskResults: {ex}";
      }
    }

    /// <summary>
    /// Has no try of its own, so errors here are caught by the calling serializer's try.
    /// </summary>
    private XElement SerializeStatisticForLog(Statistic statistic)
    {
      var statisticsElement = new XElement("Statistic",
        new XAttribute("RepresentativeValue", statistic.RepresentativeValue),
        new XAttribute("CategoryId", (int)statistic.StatisticCategory),
        new XAttribute("Type", statistic.StatisticType));

      foreach (DataPointEx datapoint in statistic.DataPoints)
      {
        // Each data point is written as t holding DateTime.Ticks (100-nanosecond units since
        // 0001-01-01) and v holding the value, to keep long series compact.
        statisticsElement.Add(new XElement("i",
          new XAttribute("t", datapoint.X.Ticks),
          new XAttribute("v", datapoint.Y)));
      }

      return statisticsElement;
    }

    private XElement SerializeIdleForLog(TherapeuticTaskIdle idle)
    {
      // XAttribute throws on a null value, so a missing TimeFinished is written as the text
      // "null". Its present value is formatted with ToString, unlike TimeStarted, which LINQ to
      // XML formats as an XML date.
      var idleElement = new XElement("Idle",
        new XAttribute("TimeStarted", idle.TimeStarted),
        new XAttribute("IsFinished", idle.IsFinished),
        new XAttribute("TimeFinished", idle.TimeFinished.HasValue ? idle.TimeFinished.ToString() : "null"));
      return idleElement;
    }

    #endregion
  }
}
