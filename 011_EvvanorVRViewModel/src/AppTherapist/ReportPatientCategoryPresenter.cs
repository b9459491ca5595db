/*
 * Presents one report category of a patient for binding. It wraps each statistic result of the
 * category in a ReportPatientStatisticPresenter, filters and orders those presenters by trend, and
 * scales each bar against the largest trend. Setting StatisticTrendThreshold or the presenter
 * collection raises change notices for the derived lists, which are rebuilt on every read. Two
 * commands build a ReportCategoryModel from the category and patient and navigate to the category
 * view; the second first marks one statistic type as selected.
 */
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Evvanor.VR.ViewModel.AppTherapist
{
  public class ReportPatientCategoryPresenter : ObservableObject
  {
    /// <summary>
    /// Navigation key passed with each navigation the commands perform.
    /// </summary>
    private NavigationKeys Key;
    private INavigationService navigationService;
    private Common.Services.IDialogService dialogService;
    private ITherapistService therapistService;
    public Patient Patient { get; set; }

    public IReportPatientCategory Category { get; set; }

    /// <summary>
    /// Used by Fake: leaves Patient, Key and the services unset and IsVisible false.
    /// </summary>
    protected ReportPatientCategoryPresenter(IReportPatientCategory category)
    {
      this.Category = category;
      ConvertStatisticReportsToPresenters();
      InitializeCommands();
    }

    public ReportPatientCategoryPresenter(IReportPatientCategory category,
      Patient patient,
      INavigationService navigationService, Common.Services.IDialogService dialogService, ITherapistService therapistService,
      NavigationKeys key)
    {
      Key = key;

      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.therapistService = therapistService;

      this.Category = category;
      this.Patient = patient;
      ConvertStatisticReportsToPresenters();
      InitializeCommands();

      IsVisible = true;
    }

    public static ReportPatientCategoryPresenter Fake()
    {
      return new ReportPatientCategoryPresenter(ReportPatientCategory.Fake())
      {
        StatisticTrendThreshold=Double.NaN
      };
    }

    public RelayCommand GoToCategoryCommand { get; set; }
    public RelayCommand<object> GoToCategoryWithStatisticSelectedCommand { get; set; }

    /// <summary>
    /// NaN means no filter: every presenter passes, and presenters with a NaN trend are shown as a
    /// separate group through ShowNanStatistics.
    /// </summary>
    public double StatisticTrendThreshold
    {
      get
      {
        return _statisticTrendTreshold;
      }
      set
      {
        _statisticTrendTreshold = value;
        RaisePropertyChanged(nameof(StatisticTrendThreshold));
        RaisePropertyChanged(nameof(FilteredStatisticPresenters));
        RaisePropertyChanged(nameof(ShowNanStatistics));
      }
    }

    private ObservableCollection<ReportPatientStatisticPresenter> _reportPatientStatisticPresenters;

    private bool _isBusy;
    private bool _isVisible;
    private double _statisticTrendTreshold;
    private bool _isSelected;

    /// <summary>
    /// The getter creates an empty collection on first read; the setter notifies the derived lists
    /// because they are computed from this field.
    /// </summary>
    public ObservableCollection<ReportPatientStatisticPresenter> ReportPatientStatisticPresenters
    {
      get
      {
        if (_reportPatientStatisticPresenters == null)
        {
          _reportPatientStatisticPresenters = new ObservableCollection<ReportPatientStatisticPresenter>();
        }
        return _reportPatientStatisticPresenters;
      }
      set
      {
        _reportPatientStatisticPresenters = value;
        RaisePropertyChanged(nameof(ReportPatientStatisticPresenters));
        RaisePropertyChanged(nameof(FilteredStatisticPresenters));
        RaisePropertyChanged(nameof(NanStatisticPresenters));
        RaisePropertyChanged(nameof(ShowNanStatistics));
      }
    }

    /// <summary>
    /// Rebuilt on each read. With threshold 3 and rounded trends 2, 5 and -6, it keeps 5 and -6,
    /// ordered by signed value as -6 then 5, with relative heights 1 and 5/6. Presenters with a NaN
    /// trend never appear here, and reading this writes RelativeHeight on the kept presenters.
    /// </summary>
    public ObservableCollection<ReportPatientStatisticPresenter> FilteredStatisticPresenters
    {
      get
      {
        // Reads the field directly; both constructors set it through
        // ConvertStatisticReportsToPresenters.
        if (!_reportPatientStatisticPresenters.Any())
        {
          return new ObservableCollection<ReportPatientStatisticPresenter>();
        }
        var filteredPresenters = double.IsNaN(StatisticTrendThreshold) ? _reportPatientStatisticPresenters.ToList() :
                    _reportPatientStatisticPresenters.Where(p => p.Trend.RoundedAbsValue >= StatisticTrendThreshold)
                  .ToList();

        var result = filteredPresenters.Where(s => !s.Trend.IsNan).OrderBy(p => p.Trend.RoundedValue).ToList();
        FillStatisticsRelativeHeight(result);
        return new ObservableCollection<ReportPatientStatisticPresenter>(result);
      }
    }

    public ObservableCollection<ReportPatientStatisticPresenter> NanStatisticPresenters
    {
      get
      {
        return new ObservableCollection<ReportPatientStatisticPresenter>(_reportPatientStatisticPresenters.Where(s => s.Trend.IsNan));
      }
    }

    public bool IsAnyFilteredStatistic => FilteredStatisticPresenters.Any();

    /// <summary>
    /// True only when no threshold is set and at least one statistic has a NaN trend, since any
    /// threshold hides that group.
    /// </summary>
    public bool ShowNanStatistics => NanStatisticPresenters.Any() && double.IsNaN(StatisticTrendThreshold);

    /// <summary>
    /// Each height is the absolute rounded trend divided by the largest absolute rounded trend, so
    /// the largest bar gets 1; if that maximum is 0, NaN or infinite, every height is set to 0
    /// instead of dividing.
    /// </summary>
    private void FillStatisticsRelativeHeight(IEnumerable<ReportPatientStatisticPresenter> statisticPresenters)
    {
      if (statisticPresenters.Any())
      {
        var maxValue = statisticPresenters.Max(p => Math.Abs(p.Trend.RoundedValue));
        foreach (var result in statisticPresenters)
        {
          if (maxValue == 0.0 || Double.IsNaN(maxValue) || Double.IsInfinity(maxValue))
          {
            result.RelativeHeight = 0.0;
          }
          else
          {
            result.RelativeHeight = Math.Abs(result.Trend.RoundedValue) / maxValue;
          }
        }
      }
    }

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        RaisePropertyChanged(nameof(IsSelected));
      }
    }

    public bool IsBusy
    {
      get { return _isBusy; }
      set
      {
        _isBusy = value;
        RaisePropertyChanged(nameof(IsBusy));
      }
    }

    public bool IsVisible
    {
      get { return _isVisible; }
      set
      {
        _isVisible = value;
        RaisePropertyChanged(nameof(IsVisible));
      }
    }

    public StatisticCategories Type => Category.Type;

    /// <summary>
    /// Resolves the ModalDialogService from InstanceFactory on each read, looks up the localized
    /// text for the category's expression id and upper-cases it.
    /// </summary>
    public string Name
    {
      get
      {
        var dialogService = InstanceFactory.GetInstance<Common.Services.ModalDialogService>(null);
        string expressionId = Category.NameExpressionId;
        return dialogService.GetText(expressionId).ToUpper();
      }
    }

    public string LogoPath => Category.LogoPath;

    /// <summary>
    /// Category-wide trend with a percent unit, built the same way each statistic presenter builds
    /// its own.
    /// </summary>
    public IRoundedValueWithUnit Trend => new RoundedValueWithUnit(Category.TotalTrend, "%");


    // Methods
    public void ConvertStatisticReportsToPresenters()
    {
      // Replaces the collection through the setter so bound views get change notices, then fills
      // it in place with one presenter per statistic result, in the category's order.
      ReportPatientStatisticPresenters = new ObservableCollection<ReportPatientStatisticPresenter>();
      foreach (IReportPatientStatisticResults statistic in Category.PatientStatisticResults)
      {
        ReportPatientStatisticPresenters.Add(new ReportPatientStatisticPresenter(
        statistic as ReportPatientStatisticResults));
      }
    }

    public void InitializeCommands()
    {
      // IsBusy brackets the work; navigation happens only when the new ReportCategoryModel reports
      // at least one result.
      GoToCategoryCommand = new RelayCommand(async () =>
      {
        IsBusy = true;
        ReportCategoryModel reportCategoryModel = new ReportCategoryModel(Category.Category, Patient);
        if (reportCategoryModel.ReportCategory.IsAnyResultExists)
        {
          await navigationService.AwaitableNavigate(
  "Views/ReportCategoryView.xaml",
  reportCategoryModel, Key);
        }

        IsBusy = false;
      });

      // The parameter is the clicked statistic presenter; a null parameter skips navigation.
      GoToCategoryWithStatisticSelectedCommand = new RelayCommand<object>(async (selectedObject) =>
      {
        IsBusy = true;
        ReportPatientStatisticPresenter selectedStatisticPresenter = (ReportPatientStatisticPresenter)selectedObject;
        if(selectedStatisticPresenter != null)
        {
          await TryGoToCategoryPageWithStatisticSelected(selectedStatisticPresenter);
        }

        IsBusy = false;
      }
        );
    }

    /// <summary>
    /// Clears IsSelected on every statistic type of the category, then sets it on the one whose Id
    /// matches the clicked presenter, so the category view opens with that single statistic
    /// selected. Any exception in the try, including one from no type matching the Id, goes to
    /// ExceptionHandler under the command's name and no navigation follows.
    /// </summary>
    async Task TryGoToCategoryPageWithStatisticSelected(ReportPatientStatisticPresenter selectedStatisticPresenter)
    {
      foreach (var statistic in Category.Category.StatisticTypes)
      {
        statistic.IsSelected = false;
      }

      try
      {
        Category.Category.StatisticTypes.FirstOrDefault(s => s.Id == selectedStatisticPresenter.Id).IsSelected = true;
        ReportCategoryModel reportCategoryModel = new ReportCategoryModel(Category.Category, Patient);
        if (reportCategoryModel.ReportCategory.IsAnyResultExists)
        {
          await navigationService.AwaitableNavigate(
  "Views/ReportCategoryView.xaml",
  reportCategoryModel, Key);
        }
      }
      catch (Exception e)
      {
        ExceptionHandler.Handle(e, nameof(GoToCategoryWithStatisticSelectedCommand));
      }
    }
  }

  /// <summary>
  /// Plain holder for two commands that step to the previous and next parameter preset; it raises
  /// no change notices.
  /// </summary>
  public class ReportPatientParamSelector
  {    
    public RelayCommand PreviousParamPresetCommand { get; set; }

    public RelayCommand NextParamPresetCommand { get; set; }
  }
}
