/*
 * Builds a landscape print and Excel report for one workout session, with one summary table per
 * task and one comparison row per statistic holding first, best and today's score plus a trend.
 * The constructor builds all tables once from the workout summary's task summaries. SplitReport
 * then packs them into pages by their summed heights in centimetres and gives each page a shallow
 * copy of the model. ExportData returns a sheet provider that puts task images in the first three
 * columns and statistics in the next six. Task cells are padded with empty cells so each task
 * lines up with its statistic rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ClosedXML.Excel;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using static Evvanor.VR.WebServicesClient.Server.StatisticTypeResults;

namespace Evvanor.VR.ViewModel
{
  public class FullSessionReportPrintOutModel : PatientDataReportedPrintOutModel
  {
    /// <summary>
    /// Page budget used by SplitTabelsToPages; it is compared with summed TaskSummaryTable.Height
    /// values, which are also in centimetres.
    /// </summary>
    public static double MaxSummaryHeight { get; } = 15; // cm

    public FullSessionWorkoutSummaryModel WorkoutSummary { get; private set; }
    public ObservableCollection<TaskSummaryTable> Tabels { get; private set; }

    public static string UnitMaxSummaryHeight => MaxSummaryHeight + "cm";

    public override bool IsDataExportable => true;

    public FullSessionReportPrintOutModel(FullSessionWorkoutSummaryModel workoutSummary, Therapist therapist)
    {
      _therapistToPrint = therapist;
      _patientToPrint = workoutSummary.Patient;
      WorkoutSummary = workoutSummary;
      // The report prints in landscape.
      isPortraitOrientation = false;
      unitSystem = InstanceFactory.GetInstance<UnitSystems>();
      // Tabels is filled only here, so it must run before SplitReport or export reads it, and
      // later changes to WorkoutSummary.TaskSummaries are not reflected.
      CreateSummaryTabels();
    }

    public static FullSessionReportPrintOutModel Fake()
    {
      return new FullSessionReportPrintOutModel(FullSessionWorkoutSummaryModel.Fake(), Therapist.Fake())
      {
        PrintOutDescription = "Sample full session report model description"
      };
    }

    public static FullSessionReportPrintOutModel Fake(WorkoutReport wr)
    {
      return new FullSessionReportPrintOutModel(FullSessionWorkoutSummaryModel.FakeBasedOnRealWorkout(wr), Therapist.Fake())
      {
        PrintOutDescription = "Sample full session report model description"
      };
    }

    public List<BasePrintOutModel> SplitReport()
    {
      var result = new List<BasePrintOutModel>();
      foreach (var table in SplitTabelsToPages())
      {
        // MemberwiseClone is shallow, so every page shares WorkoutSummary, therapist and patient
        // with this model. Only Tabels is replaced, and the original keeps the full list. With no
        // tables the result is an empty list.
        var subreport = (FullSessionReportPrintOutModel) MemberwiseClone();
        subreport.Tabels = table;
        result.Add(subreport);
      }
      return result;
    }

    public override IExcelSheet ExportData()
    {
      // The dialog service supplies the localized texts that GetText returns for headers and date
      // labels.
      var dialogService = InstanceFactory.GetInstance<ModalDialogService>();
      return new ExcelSheetProvider(this, dialogService);
    }

    #region private methods
    private class ExcelSheetProvider : AnyTypeExcelSheet, IExcelSheetWithFirstPage
    {
      private IDialogService _dialogService;
      private FullSessionReportPrintOutModel _model;

      public override string SheetName { get; } = string.Empty;

      public ExcelSheetProvider(FullSessionReportPrintOutModel model, IDialogService dialogService)
      {
        _dialogService = dialogService;
        _model = model;
      }
      /// <summary>
      /// The first sheet is the shared patient/therapist sheet, extended with the session's start
      /// and end dates.
      /// </summary>
      public IExcelSheet FirstPage
      {
        get
        {
          return new PatientDataReportedForTherapistExcelSheet(_model, _dialogService)
          {
            AdditionalInfo = CreateFullSessionReportDetails()
          };
        }
      }

      /// <summary>
      /// Applies to the whole sheet: every row is 80 high and every column is 18 wide with wrapped,
      /// centred text. Borders and the 22-high bold first row are set only when the sheet has used
      /// cells. Column 3, the parameter images, is widened to 70.
      /// </summary>
      public override void FormatWorksheet(IXLWorksheet ws)
      {
        ws.Rows().Height = 80;
        ws.Columns().Width = 18;
        ws.Columns().Style.Alignment.WrapText = true;
        ws.Rows().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        ws.Rows().Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        var dataCells = ws.RangeUsed();
        if (dataCells != null)
        {
          dataCells.Style.Border.LeftBorder = XLBorderStyleValues.Medium;
          dataCells.Style.Border.RightBorder = XLBorderStyleValues.Medium;
          ws.FirstRow().Height = 22;
          dataCells.FirstRowUsed().Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
          dataCells.FirstRowUsed().Style.Font.Bold = true;
          dataCells.Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
        }
        ws.Column(3).Width = 70;
      }

      /// <summary>
      /// The three task columns come first, then the six statistic columns, matching the order of
      /// the nine header texts.
      /// </summary>
      public override AnyTypeData CreateData()
      {
        var data = new AnyTypeData();
        data.AddDataColumns(CreateTaskInfo());
        data.AddDataColumns(CreateStatisticsInfo());
        data.InsertDataByRow(0, 0, CreateHeaders());
        return data;
      }

      /// <summary>
      /// Two rows: the labels, then the formatted dates, each with an empty first cell. A null from
      /// DateToLongFormat becomes an empty string.
      /// </summary>
      private List<List<object>> CreateFullSessionReportDetails()
      {
        return new List<List<object>>
        {
          new List<object> {"", _dialogService.GetText("workoutStartDate") + ":", _dialogService.GetText("workoutEndDate") + ":"},
          new List<object> {"", StaticHelpers.DateToLongFormat(_model.WorkoutSummary.WorkoutReport.WorkoutTimeStarted) ?? "", StaticHelpers.DateToLongFormat(_model.WorkoutSummary.WorkoutReport.WorkoutTimeTo) ?? ""}
        };
      }

      private string[] CreateHeaders()
      {
        return new string[]
        {
          _dialogService.GetText("task"),
          _dialogService.GetText("controlMode"),
          _dialogService.GetText("parameters"),
          _dialogService.GetText("category"),
          _dialogService.GetText("statisticType"),
          _dialogService.GetText("firstScore"),
          _dialogService.GetText("bestScore"),
          _dialogService.GetText("todayScore"),
          _dialogService.GetText("trend")
        };
      }

      /// <summary>
      /// Each of the three columns has one entry per table. SplitWithEmptyRows pads them so each
      /// task entry spans as many rows as that task has statistics.
      /// </summary>
      private List<List<object>> CreateTaskInfo()
      {
        var taskData = new AnyTypeData();
        taskData.AddDataColumn(PrepareLogo());
        taskData.AddDataColumn(PrepareCM());
        taskData.AddDataColumn(PrepareParameters());
        return SplitWithEmptyRows(taskData);
      }

      /// <summary>
      /// Each of these gives one entry per table, in table order: the task logo path, the
      /// control-mode logo path, and the parameter image bytes, which may be null.
      /// </summary>
      private string[] PrepareLogo() => _model.Tabels.Select(table => table.TaskInfo.LogoPath).ToArray();
      private string[] PrepareCM() => _model.Tabels.Select(table => table.TaskInfo.SelectedControlMode.LogoPath).ToArray();
      private List<byte[]> PrepareParameters() => _model.Tabels.Select(table => table.ImageOfParameters).ToList();

      /// <summary>
      /// Each column flattens all tables in order, so its length is the sum of NumberOfRows.
      /// Category and statistic come from Statistics, and the scores come from ComparisonRows. Both
      /// have one entry per statistic, so they stay aligned. A statistic with a logo shows its logo
      /// path instead of its name.
      /// </summary>
      private List<string[]> CreateStatisticsInfo()
      {
        return new List<string[]>
        {
          _model.Tabels.SelectMany(table => table.TaskSummary.Statistics.Select(x => x.NameOfCategory)).ToArray(),
          _model.Tabels.SelectMany(table => table.TaskSummary.Statistics.Select(x => x.HasLogo ? x.LogoPath : x.NameOfStatistic)).ToArray(),
          _model.Tabels.SelectMany(table => table.ComparisonRows.Select(row => row.FirstScore.ValueWithData)).ToArray(),
          _model.Tabels.SelectMany(table => table.ComparisonRows.Select(row => row.BestScore.ValueWithData)).ToArray(),
          _model.Tabels.SelectMany(table => table.ComparisonRows.Select(row => row.WorkoutScore.ValueWithData)).ToArray(),
          _model.Tabels.SelectMany(table => table.ComparisonRows.Select(row => row.Trend.SignedValueToShow)).ToArray()
        };
      }

      /// <summary>
      /// Example: tables with 3 and 1 statistics give padding [2, 0], so column [A, B] becomes [A,
      /// null, null, B]. Each column must hold at least one entry per table, because it is read by
      /// the table index.
      /// </summary>
      private List<List<object>> SplitWithEmptyRows(AnyTypeData columns)
      {
        var numOfEmptyRows = _model.Tabels.Select(t => t.NumberOfRows - 1).ToArray();
        var newData = new List<List<object>>();
        foreach (var column in columns.Data)
        {
          var newColumn = new List<object>();
          int index = 0;
          foreach (var numOfEmptyRow in numOfEmptyRows)
          {
            newColumn.Add(column[index]);
            newColumn.AddRange(new object[numOfEmptyRow]);
            index++;
          }
          newData.Add(newColumn);
        }
        return newData;
      }
    }

    /// <summary>
    /// Creates one table per task summary, in summary order.
    /// </summary>
    private void CreateSummaryTabels()
    {
      Tabels = new ObservableCollection<TaskSummaryTable>();
      foreach (var taskSummary in WorkoutSummary.TaskSummaries)
      {
        var table = new TaskSummaryTable(taskSummary);
        Tabels.Add(table);
      }
    }

    /// <summary>
    /// Greedy packing with a 15 cm limit. For heights 6, 6 and 5 the running total reaches 17 on
    /// the third table, so page [6, 6] closes and the next page starts its total at 5. A table over
    /// 15 cm still goes alone onto an empty page, because of the Count guard. The last partial page
    /// is added after the loop.
    /// </summary>
    private List<ObservableCollection<TaskSummaryTable>> SplitTabelsToPages()
    {
      var result = new List<ObservableCollection<TaskSummaryTable>>();
      var onePage = new ObservableCollection<TaskSummaryTable>();
      double totalHeight = 0;
      foreach (var table in Tabels)
      {
        totalHeight += table.Height;
        if (totalHeight > MaxSummaryHeight && onePage.Count > 0)
        {
          totalHeight = table.Height;
          result.Add(onePage);
          onePage = new ObservableCollection<TaskSummaryTable>();
        }
        onePage.Add(table);
      }

      if (onePage.Count > 0) result.Add(onePage);
      return result;
    }
    #endregion
  }

  public class TaskSummaryTable
  {
    /// <summary>
    /// Height of a row with a logo, also used as the minimum table height.
    /// </summary>
    public static double RowWithImageHeight { get; } = 2f; // cm

    public TherapeuticTaskFactory TaskInfo { get; private set; }
    public TherapeuticTaskSummary TaskSummary { get; private set; }
    public List<ComparisonRow> ComparisonRows { get; private set; }
    public byte[] ImageOfParameters { get; set; }
    public bool IsImageOfParametersEmpty => ImageOfParameters == null;

    public static string UnitRowWithImageHeight => RowWithImageHeight + "cm";

    /// <summary>
    /// One row per statistic.
    /// </summary>
    public int NumberOfRows => TaskSummary.Statistics.Count;
    public double Height { get; private set; }

    public TaskSummaryTable(Models.TherapeuticTaskSummary taskSummary)
    {
      TaskSummary = taskSummary;
      TaskInfo = new TherapeuticTaskFactory(taskSummary.ReferenceTask.TherapeuticTask);
      CreateComparisonRows();
      double totalHeight = ComparisonRows.Sum(r => r.Height);
      // Example: a single text-only row sums to 1 cm and is raised to 2 cm, while two logo rows
      // give 4 cm.
      Height = totalHeight < RowWithImageHeight ? RowWithImageHeight : totalHeight;
    }

    #region private methods
    /// <summary>
    /// The three score lists and the Trend list are all indexed by statistic position, so each must
    /// have at least Statistics.Count entries.
    /// </summary>
    private void CreateComparisonRows()
    {
      ComparisonRows = new List<ComparisonRow>();
      var firstScores = GetComparisonColumn("FirstScores");
      var bestScores = GetComparisonColumn("BestScores");
      var workoutScores = GetComparisonColumn("WorkoutScores");
      var trends = TaskSummary.Trend;
      for (int i = 0; i < TaskSummary.Statistics.Count; ++i)
      {
        // The trend value and unit are wrapped with a precision argument of 2 before being stored
        // in the row.
        var roundedTrend = new RoundedValueWithUnit(trends[i].Value, trends[i].Unit, 2);
        ComparisonRows.Add(new ComparisonRow(TaskSummary.Statistics[i], firstScores[i], bestScores[i], workoutScores[i], roundedTrend));
      }
    }

    private List<ScoreInfo> GetComparisonColumn(string key)
    {
      return TaskSummary.ScoresComparison[key];
    }
    #endregion
  }

  public class ComparisonRow : GalaSoft.MvvmLight.ObservableObject
  {
    /// <summary>
    /// Reuses the table's value so a logo row and the minimum table height stay equal.
    /// </summary>
    public static double RowWithImageHeight { get { return TaskSummaryTable.RowWithImageHeight; } }
    public static double RowTextOnlyHeight { get; } = 1f; // cm

    public StatisticInfo StatisticInfo { get; private set; }
    public ScoreWithData FirstScore { get; private set; }
    public ScoreWithData BestScore { get; private set; }
    public ScoreWithData WorkoutScore { get; private set; }
    public IRoundedValueWithUnit Trend { get; private set; }
    public double Height { get; private set; }

    public string UnitHeight => Height + "cm";

    public ComparisonRow(StatisticInfo statisticInfo, ScoreInfo firstScore, ScoreInfo bestScore, ScoreInfo workoutScore, IRoundedValueWithUnit trend)
    {
      StatisticInfo = statisticInfo;
      FirstScore = new ScoreWithData(firstScore);
      BestScore = new ScoreWithData(bestScore);
      WorkoutScore = new ScoreWithData(workoutScore);
      Trend = trend;
      // This per-row height in cm is what TaskSummaryTable sums for its own height.
      Height = StatisticInfo.HasLogo ? RowWithImageHeight : RowTextOnlyHeight;
    }
  }

  public class ScoreWithData : GalaSoft.MvvmLight.ObservableObject
  {
    public ScoreInfo ScoreInfo { get; protected set; }

    public ScoreWithData(ScoreInfo scoreInfo)
    {
      ScoreInfo = scoreInfo;
    }

    /// <summary>
    /// Puts the value and the date on two lines for the cell. When there is no date, only the value
    /// is shown.
    /// </summary>
    public string ValueWithData
    {
      get
      {
        if (string.IsNullOrEmpty(DateToShow)) return ValueToShow;
        return ValueToShow + "\n" + DateToShow;      
      }
    }

    /// <summary>
    /// DateTime.MinValue counts as no date and gives an empty string.
    /// </summary>
    public string DateToShow { get { return ScoreInfo.Date == DateTime.MinValue ? "" : StaticHelpers.DateToShortFormat(ScoreInfo.Date); } }
    public string ValueToShow
    {
      get
      {
        // Formatting depends on the statistic's unit, category and type.
        return ConvertAndFormatValueWithUnit(ScoreInfo.Value, ScoreInfo.StatisticInfo.Unit, ScoreInfo.StatisticInfo.Category, ScoreInfo.StatisticInfo.Type);
      }
    }
  }
}
