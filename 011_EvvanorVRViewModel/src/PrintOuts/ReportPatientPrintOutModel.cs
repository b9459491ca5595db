/*
 * Builds a printable, Excel-exportable patient report from a report view model, a patient and a
 * therapist. SplitReportPages spreads the visible categories over several print models, and each
 * one keeps the same view model, patient and therapist. ExportData returns a nested sheet
 * provider. Its CreateData turns every category into a group of two or three columns and records
 * each group's width in ColumnsGroup. FormatWorksheet reads those widths to merge header cells and
 * draw group borders, so it only shapes groups after CreateData has run. FirstPage is a separate
 * therapist sheet that carries a two-row block of report details.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.PrintOuts.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel
{
  public class ReportPatientPrintOutModel : PatientDataReportedPrintOutModel
  {
    /// <summary>
    /// Number of categories per printed page; it is static and settable, so changing it affects
    /// every instance.
    /// </summary>
    public static int MaxRowsForPage = 5;

    public ReportPatientViewModel ReportPatientViewModel { get; set; }
    public List<ReportPatientCategoryPresenter> CategoryPresenters { get; set; }

    public ReportPatientPrintOutModel(ReportPatientViewModel reportPatientViewModel,
      Patient patient, Therapist therapist) : base()
    {
      ReportPatientViewModel = reportPatientViewModel;
      // ToList takes a snapshot, so later changes to the view model's visible categories do not
      // change this model's list.
      CategoryPresenters = reportPatientViewModel.VisibleCategoryPresenters.ToList();

      // These backing fields come from the base class; SplitReportPages passes them on to every
      // page it creates.
      _patientToPrint = patient;
      _therapistToPrint = therapist;
    }

    /// <summary>
    /// Builds a sample instance from the Fake factories of each dependency, with a fixed
    /// description.
    /// </summary>
    public static ReportPatientPrintOutModel Fake()
    {
      var fakeReportPatientViewModel = ReportPatientViewModel.Fake();
      var fakePatient = Patient.Fake();
      var fakeTherapist = Therapist.Fake();

      ReportPatientPrintOutModel printOut =
        new ReportPatientPrintOutModel(fakeReportPatientViewModel, fakePatient, fakeTherapist);

      printOut.PrintOutDescription = "Sample report patient description";

      return printOut;
    }

    /// <summary>
    /// Marks this print-out as exportable, which makes ExportData usable.
    /// </summary>
    public override bool IsDataExportable => true;

    public List<BasePrintOutModel> SplitReportPages()
    {
      List<BasePrintOutModel> splittedPages = new List<BasePrintOutModel>();

      // With fewer than MaxRowsForPage categories the model itself is the only page. A count
      // exactly equal to MaxRowsForPage still goes through the split below.
      if (CategoryPresenters.Count < MaxRowsForPage)
      {
        splittedPages.Add(this);
        return splittedPages;
      }

      var piecesOfCategories = StaticHelpers.CutListToPieces(CategoryPresenters, MaxRowsForPage);

      foreach (var categoriesSplit in piecesOfCategories)
      {
        // Each page is built from the same view model, so its constructor fills CategoryPresenters
        // with all visible categories before the next line replaces them with the slice. Values
        // set on this instance after construction, such as PrintOutDescription, are not copied by
        // this loop.
        ReportPatientPrintOutModel splittedPage =
          new ReportPatientPrintOutModel(ReportPatientViewModel, _patientToPrint, _therapistToPrint);
        splittedPage.CategoryPresenters = categoriesSplit;

        splittedPages.Add(splittedPage);
      }

      return splittedPages;
    }

    public override IExcelSheet ExportData()
    {
      // Services are resolved at export time and handed to the provider, which uses them for
      // localized texts and unit conversion.
      ModalDialogService dialogService = InstanceFactory.GetInstance<ModalDialogService>();
      UnitSystems unitSystem = InstanceFactory.GetInstance<UnitSystems>();

      return new ExcelSheetProvider(this, dialogService, unitSystem);
    }

    private class ExcelSheetProvider : AnyTypeExcelSheet, IExcelSheetWithFirstPage
    {
      protected IDialogService _dialogService;
      protected UnitSystems _unitSystem;
      /// <summary>
      /// Width of each category's column group, in category order; it is created lazily by
      /// ColumnsGroup and filled by CreateColumnGroup.
      /// </summary>
      protected List<int> _columnsGroup;

      protected ReportPatientPrintOutModel Model { get; set; }

      public ExcelSheetProvider(ReportPatientPrintOutModel model, IDialogService dialogService, UnitSystems unitSystem)
      {
        _dialogService = dialogService;
        _unitSystem = unitSystem;
        Model = model;
      }

      public List<int> ColumnsGroup
      {
        get 
        {
          if (_columnsGroup == null)
          {
            _columnsGroup = new List<int>();
          }

          return _columnsGroup;
        }
      }

      public override AnyTypeData CreateData()
      {
        AnyTypeData data = new AnyTypeData();

        // The data is the columns of all categories laid side by side, in the order of
        // Model.CategoryPresenters.
        data.AddDataColumns(CreateCategoriesInfo());

        return data;
      }

      public IExcelSheet FirstPage
      {
        get
        {
          // A new first-page sheet is built on every access, with the two detail rows from
          // CreateReportPatientDetails.
          return new PatientDataReportedForTherapistExcelSheet(Model, _dialogService)
          {
            AdditionalInfo = CreateReportPatientDetails(),
          };
        }
      }

      public override string SheetName => string.Empty;

      /// <summary>
      /// Rows 1 and 2 hold each category's name and trend, row 3 holds the column labels, and the
      /// statistics follow below.
      /// </summary>
      public override void FormatWorksheet(IXLWorksheet ws)
      {
        ws.ColumnsUsed().Style.Alignment.WrapText = true;
        ws.RowsUsed().Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        ws.RowsUsed().Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        // All used rows are set to 60 first, and rows 1 to 3 are then lowered to 30; reversing
        // this order would undo the header heights.
        ws.RowsUsed().Height = 60;
        ws.ColumnsUsed().Width = 20;

        ws.Row(1).Height = 30;
        ws.Row(2).Height = 30;
        ws.Row(3).Height = 30;

        ws.Row(1).Style.Font.Bold = true;
        ws.Row(2).Style.Font.Bold = true;

        // Both values are null on an empty sheet, and a lifted comparison with null is false, so
        // the loops below then do nothing.
        int? rows = ws.RangeUsed()?.RowCount();
        int? cols = ws.RangeUsed()?.ColumnCount();

        int startColumnNumber = 1;
        // Example: groups [3, 2] merge columns 1–3 and 4–5 in rows 1 and 2, so each category's
        // name and trend span its whole group.
        foreach (int columnsNumber in ColumnsGroup)
        {
          ws.Range(1, startColumnNumber, 1, startColumnNumber + (columnsNumber - 1)).Merge();
          ws.Range(2, startColumnNumber, 2, startColumnNumber + (columnsNumber - 1)).Merge();

          startColumnNumber += columnsNumber;
        }

        startColumnNumber = 1;
        foreach (int columnsNumber in ColumnsGroup)
        {
          // Only the first column of each group is narrowed to 15; the other columns keep the
          // width of 20 set above.
          ws.Column(startColumnNumber).Width = 15;

          startColumnNumber += columnsNumber;
        }

        for (int c = 1; c <= cols; c++)
        {
          ws.Row(2).Cell(c).Style.Border.BottomBorder = XLBorderStyleValues.Medium;

          ws.Row(3).Cell(c).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
        }

        startColumnNumber = 1;
        foreach (int columnsNumber in ColumnsGroup)
        {
          // A medium left border runs down the first column of each group, which separates the
          // categories visually.
          for (int r = 1; r <= rows; r++)
          {
            ws.Column(startColumnNumber).Cell(r).Style.Border.LeftBorder = XLBorderStyleValues.Medium;
          }

          startColumnNumber += columnsNumber;
        }

        ws.RangeUsed()?.Style.Border.SetOutsideBorder(XLBorderStyleValues.Medium);
      }

      /// <summary>
      /// Returns a label row and a value row, each starting with an empty cell; values pair with
      /// labels by position only, so timeSpent sits above the workout duration and workoutsDone
      /// above the finished-workout count.
      /// </summary>
      private List<List<object>> CreateReportPatientDetails()
      {
        List<List<object>> patientDetails = new List<List<object>>();

        string timeRange = _dialogService.GetText("timeRange") + ":";
        string threshold = _dialogService.GetText("threshold") + ":";
        string visibleCategoriesText = _dialogService.GetText("visibleCategories") + ":";
        string timeSpentText = _dialogService.GetText("timeSpent") + ":";
        string workoutsDoneText = _dialogService.GetText("workoutsDone") + ":";

        patientDetails.Add(new List<object>()
        {
          "",
          timeRange,
          threshold,
          visibleCategoriesText,
          timeSpentText,
          workoutsDoneText,
        });

        var timeFrame = StaticHelpers.DateToShortFormat(Model.ReportPatientViewModel.DateFrom)
          + " - " + StaticHelpers.DateToShortFormat(Model.ReportPatientViewModel.DateTo);
        var thresholdValue = "|%| ≥ " + Model.ReportPatientViewModel.Threshold.ValueToShow;
        // Example: 3 visible categories out of 7 give "3 from 7", using the localized, lowercased
        // word for "from".
        var visibleCategories = $"{Model.ReportPatientViewModel.NumberOfVisibleCategories} " +
          $"{_dialogService.GetText("from").ToLower()} {Model.ReportPatientViewModel.TotalNumberOfCategories}";
        // Example: 2 hours and 15 minutes give "2 h 15 min", using localized shortcuts.
        var workoutDone = $"{Model.ReportPatientViewModel.WorkoutsDurationHours} " +
          $"{_dialogService.GetText("hourShortcut")} {Model.ReportPatientViewModel.WorkoutsDurationMinutes} " +
          $"{_dialogService.GetText("minShortcut")}";
        var finishedWorkouts = Model.ReportPatientViewModel.FinishedWorkouts;

        patientDetails.Add(new List<object>()
        {
          "",
          timeFrame,
          thresholdValue,
          visibleCategories,
          workoutDone,
          finishedWorkouts,
        });

        return patientDetails;
      }

      private List<List<string>> CreateCategoriesInfo()
      {
        List<List<string>> categoriesInfo = new List<List<string>>();

        foreach (ReportPatientCategoryPresenter reportPatientCategoryPresenter in Model.CategoryPresenters)
        {
          categoriesInfo.AddRange(CreateColumnGroup(reportPatientCategoryPresenter));
        }

        return categoriesInfo;
      }

      private List<List<string>> CreateColumnGroup(ReportPatientCategoryPresenter category)
      {
        List<ReportPatientStatisticPresenter> statisticsToDraw = category.FilteredStatisticPresenters.ToList();
        // NaN statistics are appended after the filtered ones, so they form the last rows of the
        // group.
        if (category.ShowNanStatistics)
        {
          statisticsToDraw.AddRange(category.NanStatisticPresenters.ToList());
        }

        List<List<string>> columns = new List<List<string>>();

        columns.Add(GetStatisticImageColumn(statisticsToDraw));
        columns.Add(GetStatisticTrendColumn(statisticsToDraw));

        var lastValueColumn = GetStatisticLastValueColumn(statisticsToDraw);
        // With the last-value column dropped the group has two columns instead of three, and
        // ColumnsGroup records that smaller width.
        if (lastValueColumn.Count > 0)
        {
          columns.Add(lastValueColumn);
        }

        InsertColumnHeader(columns, category);
        // The width is recorded after the header rows are added, because only this count matters
        // for merging.
        ColumnsGroup.Add(columns.Count);

        return columns;
      }

      private List<string> GetStatisticImageColumn(List<ReportPatientStatisticPresenter> statistics)
      {
        List<string> column = new List<string>();

        foreach (ReportPatientStatisticPresenter statistic in statistics)
        {
          string logoOrName = GetLogoOrName(statistic);
          column.Add(logoOrName);
        }

        // The label goes in after the values, at index 0, so it sits above the statistic rows.
        column.Insert(0, _dialogService.GetText("statisticType").ToLower());

        return column;
      }

      private string GetLogoOrName(ReportPatientStatisticPresenter statistic)
      {
        // Without a logo the cell shows the statistic name; otherwise it shows the logo path
        // string.
        if (!StatisticHelpers.HasLogo(statistic.LogoPath))
        {
          return statistic.Name;
        }

        return statistic.LogoPath;
      }

      private List<string> GetStatisticTrendColumn(List<ReportPatientStatisticPresenter> statistics)
      {
        List<string> column = new List<string>();

        foreach (ReportPatientStatisticPresenter statistic in statistics)
        {
          string trend = GetTrend(statistic);
          column.Add(trend);
        }

        column.Insert(0, _dialogService.GetText("trend").ToLower());

        return column;
      }

      private string GetTrend(ReportPatientStatisticPresenter statistic)
      {
        return statistic.Trend.ValueToShow;
      }

      private List<string> GetStatisticLastValueColumn(List<ReportPatientStatisticPresenter> statistics)
      {
        List<string> column = new List<string>();

        foreach (ReportPatientStatisticPresenter statistic in statistics)
        {
          string lastValue = GetLastValue(statistic);
          column.Add(lastValue);
        }

        // Hidden scores count as blank, and an empty statistics list also passes TrueForAll, so
        // either case leaves out the column.
        if (column.TrueForAll(v => string.IsNullOrWhiteSpace(v)))
        {
          return new List<string>();
        }

        column.Insert(0, _dialogService.GetText("lastWeeklyValue").ToLower());

        return column;
      }

      private string GetLastValue(ReportPatientStatisticPresenter statistic)
      {
        // A hidden score becomes an empty cell rather than being skipped, which keeps rows aligned
        // with the other columns.
        if (!statistic.IsLastScoreVisible)
        {
          return "";
        }

        return CreateLastValue(statistic);
      }

      private string CreateLastValue(ReportPatientStatisticPresenter statistic)
      {
        double score = statistic.LastScore;
        string unit = statistic.Unit;
        StatisticCategories parentType = statistic.ParentType;
        int statisticId = statistic.Id;

        // Conversion uses the unit system resolved in ExportData.
        return StatisticHelpers.ConvertAndFormatStatisticValueWithUnit(score, unit,
          parentType, statisticId, _unitSystem);
      }

      /// <summary>
      /// Afterwards the first column starts with name, trend and label, and every other column
      /// starts with two empty cells and its label, so all columns of the group share three header
      /// rows.
      /// </summary>
      private void InsertColumnHeader(List<List<string>> column, ReportPatientCategoryPresenter category)
      {
        column[0].Insert(0, category.Trend.ValueToShow);
        column[0].Insert(0, category.Name);

        for (int i = 1; i < column.Count; i++)
        {
          column[i].Insert(0, "");
          column[i].Insert(0, "");
        }
      }
    }
  }
}
