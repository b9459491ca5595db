/*
 * Drives a therapist's report screen for one patient. Initialize takes a ReportPatientModel as its
 * navigation parameter, loads the patient and builds two preset lists, one of time ranges and one
 * of thresholds, then calls UpdatePatientReport. UpdatePatientReport refreshes the model for the
 * current dates, rebuilds one presenter per report category, and decides which presenters are
 * visible. A time-range change reloads the whole report. A threshold change only pushes the new
 * value into the existing presenters and recomputes their visibility. The edit commands open
 * selector views, hand them a model object and read the user's choice back from that object once
 * the awaited navigation returns.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Implements IViewModel explicitly, and every member of that interface forwards to the base
    /// class.
    /// </summary>
    public class ReportPatientViewModel : BaseViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

        /// <summary>
        /// Set by Initialize from the therapist service, using the patient ID held in the report
        /// model.
        /// </summary>
        private Patient _patient;

        private string _title = "";
        private bool _isBusy;
        private bool _loadingFailed;
        /// <summary>
        /// While true, IsReportVisible is also true.
        /// </summary>
        private bool _isPatientReportModelUpdating;

        /// <summary>
        /// The selected threshold, which is also a node value in _thresholdCircList, so Find on
        /// that list can locate it.
        /// </summary>
        private RoundedValueWithUnit _threshold;

        /// <summary>
        /// Holds the report data, which is refreshed in place by Update(DateFrom, DateTo).
        /// </summary>
        private IReportPatientModel _model;

        /// <summary>
        /// The selected time range, which is an element of _timeRangeInfoCircList, so DateFrom and
        /// DateTo edits change that preset.
        /// </summary>
        private ReportPatientTimeRange _timeRangeInfo;
        private LinkedList<ReportPatientTimeRange> _timeRangeInfoCircList;

        private LinkedList<RoundedValueWithUnit> _thresholdCircList;

        private ObservableCollection<ReportPatientCategoryPresenter> _categoryPresenters;

        /// <summary>
        /// Used by Fake. It leaves the services, commands and param selectors unset and does not
        /// call RegisterMe.
        /// </summary>
        public ReportPatientViewModel()
        {
            _title = "reportPatient";
        }

        /// <summary>
        /// Commands and param selectors are created before RegisterMe(this), so they already exist
        /// when the instance is registered.
        /// </summary>
        public ReportPatientViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            _title = "reportPatient";

            InitializeCommands();
            InitializeParamSelectors();

            RegisterMe(this);
        }

        /// <summary>
        /// Builds a sample instance with only dialogService injected, so every presenter it creates
        /// receives null navigation and therapist services. Wait() blocks until the sample report
        /// has been updated.
        /// </summary>
        public static ReportPatientViewModel Fake()
        {
            var fakeVM = new ReportPatientViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>(),
                TimeRangeInfo = ReportPatientTimeRange.Fake(),
                Model = ReportPatientModel.Fake(),
                Patient = Patient.Fake(),
            };

            fakeVM.CreateCategoryPresenters();

            fakeVM.UpdatePatientReport().Wait();

            return fakeVM;
        }

        #region Properties

        public RelayCommand BackCommand { get; set; }
        public RelayCommand PrintReportCommand { get; set; }
        public RelayCommand EditTimeRangeCommand { get; set; }
        public RelayCommand EditThresholdCommand { get; set; }
        public RelayCommand EditCategoriesCommand { get; set; }
        public ReportPatientParamSelector TimeParamSelector { get; set; }
        public ReportPatientParamSelector ThresholdParamSelector { get; set; }
        public ReportPatientParamSelector CategoryParamSelector { get; set; }

        /// <summary>
        /// Looks up the localized text for the "reportPatient" key on each read, which needs
        /// dialogService to be set.
        /// </summary>
        public string Title { get { return dialogService.GetText(_title); } }
        public string SubTitle { get { return PatientDisplayedName; } }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Also raises IsReportVisible, because that property is computed from this flag.
        /// </summary>
        public bool LoadingFailed
        {
            get
            {
                return _loadingFailed;
            }
            set
            {
                _loadingFailed = value;
                RaisePropertyChanged(nameof(LoadingFailed));
                RaisePropertyChanged(nameof(IsReportVisible));
            }
        }

        public bool IsPatientReportModelUpdating
        {
            get
            {
                return _isPatientReportModelUpdating;
            }
            set
            {
                _isPatientReportModelUpdating = value;
                RaisePropertyChanged(nameof(IsPatientReportModelUpdating));
                RaisePropertyChanged(nameof(IsReportVisible));
            }
        }

        /// <summary>
        /// True while a model update is running or after the last update failed, and false
        /// otherwise.
        /// </summary>
        public bool IsReportVisible { get { return _isPatientReportModelUpdating || _loadingFailed; } }

        public Patient Patient
        {
            get
            {
                return _patient;
            }
            set
            {
                _patient = value;

                RaisePropertyChanged(nameof(Patient));
                RaisePropertyChanged(nameof(PatientDisplayedName));
                RaisePropertyChanged(nameof(SubTitle));
            }
        }

        public string PatientDisplayedName
        {
            get
            {
                // Returns an empty string until a patient has been loaded.
                return Patient != null ? Patient.DisplayedName : "";
            }
        }

        public ReportPatientTimeRange TimeRangeInfo
        {
            get
            {
                return _timeRangeInfo;
            }
            set
            {
                _timeRangeInfo = value;
                RaisePropertyChanged(nameof(TimeRangeInfo));
            }
        }

        /// <summary>
        /// Raises TimeRangeInfo as well as the list itself. The selected item is not changed here;
        /// Initialize sets it right after assigning the list.
        /// </summary>
        public LinkedList<ReportPatientTimeRange> TimeRangeInfoCircList
        {
            get { return _timeRangeInfoCircList; }
            set
            {
                _timeRangeInfoCircList = value;
                RaisePropertyChanged(nameof(TimeRangeInfo));
                RaisePropertyChanged(nameof(TimeRangeInfoCircList));
            }
        }

        public LinkedList<RoundedValueWithUnit> ThresholdCircList
        {
            get
            {
                return _thresholdCircList;
            }
            set
            {
                _thresholdCircList = value;

                RaisePropertyChanged(nameof(Threshold));
                RaisePropertyChanged(nameof(ThresholdCircList));
            }
        }

        /// <summary>
        /// The getter creates a default value on first read, so code that reads Threshold.Value
        /// never sees null before a preset is chosen.
        /// </summary>
        public RoundedValueWithUnit Threshold
        {
            get
            {
                if (_threshold == null)
                {
                    _threshold = new RoundedValueWithUnit();
                }
                return _threshold;
            }
            set
            {
                _threshold = value;

                // Pushes the value into the presenters before the change is raised. When
                // Initialize sets it, no presenters exist yet, so the loop does nothing.
                UpdateThresholdInCategories();

                RaisePropertyChanged(nameof(Threshold));
            }
        }

        /// <summary>
        /// Reads and writes go straight to the selected TimeRangeInfo, so the stored dates belong
        /// to that preset and stay with it when the user steps away and back. TimeRangeInfo must be
        /// set before these accessors are used.
        /// </summary>
        public DateTime DateFrom
        {
            get
            {
                return TimeRangeInfo.DateFrom;
            }
            set
            {
                TimeRangeInfo.DateFrom = value;
                RaisePropertyChanged(nameof(DateFrom));
            }
        }

        public DateTime DateTo
        {
            get
            {
                return TimeRangeInfo.DateTo;
            }
            set
            {
                TimeRangeInfo.DateTo = value;
                RaisePropertyChanged(nameof(DateTo));
            }
        }

        /// <summary>
        /// Gives the workout count as text and falls back to "0" when there is no model.
        /// </summary>
        public string FinishedWorkouts { get { return Model != null ? Model.NumberOfWorkouts.ToString() : "0"; } }

        /// <summary>
        /// Hours and minutes are exposed separately from GamesTotalDuration, and each is 0 when
        /// there is no model.
        /// </summary>
        public int WorkoutsDurationHours { get { return Model != null ? Model.GamesTotalDuration.Hours : 0; } }

        public int WorkoutsDurationMinutes { get { return Model != null ? Model.GamesTotalDuration.Minutes : 0; } }

        public IReportPatientModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        public ObservableCollection<ReportPatientCategoryPresenter> CategoryPresenters
        {
            get
            {
                if (_categoryPresenters == null)
                {
                    _categoryPresenters = new ObservableCollection<ReportPatientCategoryPresenter>();
                }
                return _categoryPresenters;
            }
            set
            {
                _categoryPresenters = value;

                RaisePropertyChanged(nameof(CategoryPresenters));
                RaisePropertyChanged(nameof(VisibleCategoryPresenters));
                RaisePropertyChanged(nameof(NumberOfVisibleCategories));
                RaisePropertyChanged(nameof(TotalNumberOfCategories));
            }
        }

        /// <summary>
        /// Builds a new collection on every read, so it is a snapshot. Any code that changes a
        /// presenter's IsVisible must raise this property and NumberOfVisibleCategories itself, as
        /// the category commands and HideEmptyCategory do.
        /// </summary>
        public ObservableCollection<ReportPatientCategoryPresenter> VisibleCategoryPresenters { get { return !CategoryPresenters.Any() ? new ObservableCollection<ReportPatientCategoryPresenter>() : new ObservableCollection<ReportPatientCategoryPresenter>(CategoryPresenters.Where(p => p.IsVisible)); } }

        public int NumberOfVisibleCategories { get { return VisibleCategoryPresenters.Count; } }

        public int TotalNumberOfCategories { get { return CategoryPresenters.Count; } }

        #endregion

        #region Methods

        /// <summary>
        /// async void, so callers cannot await it. Every failure, including a param that is not a
        /// ReportPatientModel, is caught here, clears IsBusy and goes to ExceptionHandler.
        /// </summary>
        public async void Initialize(object param, string visualStateName = null)
        {
            try
            {
                IsBusy = true;

                Model = (ReportPatientModel)param;

                Patient = await therapistService.GetPatient(Model.PatientID);

                navigationService.RequestMenuRefresh();

                var m_timeRangeInfo = ReportPatientTimeRange.CreateAllPossibleTimeRanges();
                TimeRangeInfoCircList = new LinkedList<ReportPatientTimeRange>(m_timeRangeInfo);
                // Starts on the preset whose TrendTimeRange equals
                // StatisticTypeResults.TrendTimeRange. First throws when no preset matches, and
                // that exception ends up in the catch below.
                TimeRangeInfo = TimeRangeInfoCircList.First(l => l.TrendTimeRange == StatisticTypeResults.TrendTimeRange);

                var m_threshold = ReportPatientThresholdSelectorModel.CreateAllDefinedThresholds();
                ThresholdCircList = new LinkedList<RoundedValueWithUnit>(m_threshold);
                // Selects the second defined threshold by default, which requires at least two
                // entries. Threshold must be set before UpdatePatientReport because each new
                // presenter copies Threshold.Value.
                Threshold = ThresholdCircList.ElementAt(1);

                // Runs only after both lists and their selections exist, because the update reads
                // DateFrom and DateTo through TimeRangeInfo.
                await UpdatePatientReport();

                RaisePropertyChanged(nameof(PatientDisplayedName));

                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ExceptionHandler.Handle(ex, "Initialize");
            }
        }

        public void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // Builds the printout from the current state of this view model and waits until the
            // print view is done. On failure it also tells the user that the report could not be
            // generated.
            PrintReportCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;

                    var toPrint = PrepareReportToPrint();
                    await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", toPrint, Key);

                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ExceptionHandler.Handle(ex, "PrintReportCommand");
                    await dialogService.ShowMessage("", "reportCantBeGenerated", true);
                }
            });

            EditTimeRangeCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;

                    // Passes copies of the current dates and TrendTimeRange plus the shared preset
                    // list. The selector edits this model object, and the values are read back
                    // from it after the await.
                    var timeRangeModel = new ReportPatientTimeRangeSelectorModel
                    {
                        DateFrom = TimeRangeInfo.DateFrom,
                        DateTo = TimeRangeInfo.DateTo,
                        TrendTimeRange = TimeRangeInfo.TrendTimeRange,
                        ParamsList = TimeRangeInfoCircList,
                    };

                    await navigationService.AwaitableNavigate("Views/ReportPatientTimeRangeSelectorView.xaml", timeRangeModel, Key);

                    // Selects the preset matching the chosen TrendTimeRange and then writes the
                    // chosen dates into it. For example, if the user switches to another range and
                    // picks new dates, that preset now keeps those dates, and the report is
                    // reloaded for them.
                    TimeRangeInfo = TimeRangeInfoCircList.FirstOrDefault(s => s.TrendTimeRange == timeRangeModel.TrendTimeRange);
                    TimeRangeInfo.DateFrom = timeRangeModel.DateFrom;
                    TimeRangeInfo.DateTo = timeRangeModel.DateTo;

                    await UpdatePatientReport();

                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ExceptionHandler.Handle(ex, "EditTimeRangeCommand");
                }
            });

            EditThresholdCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;

                    // Hands the selector a copy of the current value, so changes made in the
                    // selector do not touch the shared list entries.
                    var thresholdSelectorModel = new ReportPatientThresholdSelectorModel
                    {
                        SelectedValue = new RoundedValueWithUnit(Threshold.Value, Threshold.Unit),
                    };

                    await navigationService.AwaitableNavigate("Views/ReportPatientThresholdSelectorView.xaml", thresholdSelectorModel, Key);

                    // Matches presets by ValueToShow, not by object, so a chosen value equal to a
                    // preset selects that existing node.
                    var newThreshold = ThresholdCircList.FirstOrDefault(t => t.ValueToShow.Equals(thresholdSelectorModel.SelectedValue.ValueToShow));

                    if (newThreshold != null)
                        Threshold = newThreshold;
                    else
                    {
                        // A value that matches no preset overwrites the last node, so the list
                        // keeps the same length and repeated custom picks reuse that slot.
                        // Assigning Threshold then updates the presenters without reloading the
                        // report.
                        ThresholdCircList.Last.Value = thresholdSelectorModel.SelectedValue;

                        Threshold = ThresholdCircList.Last.Value;
                    }

                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ExceptionHandler.Handle(ex, "EditThresholdCommand");
                }
            });

            EditCategoriesCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;

                    // Passes the live presenter collection, so the selector changes presenters
                    // directly and nothing is read back here.
                    var categoriesSelectorModel = new ReportPatientCategorySelectorModel
                    {
                        CategoryPresenters = CategoryPresenters
                    };

                    await navigationService.AwaitableNavigate("Views/ReportPatientCategorySelectorView.xaml", categoriesSelectorModel, Key);

                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ExceptionHandler.Handle(ex, "EditCategoriesCommand");
                }
            });
        }

        /// <summary>
        /// Time-range steps reload the report. Threshold steps only assign Threshold, whose setter
        /// updates the existing presenters. Both find the current node with Find on the list and
        /// step to its neighbour through CircularLinkedList.
        /// </summary>
        public void InitializeParamSelectors()
        {
            TimeParamSelector = new ReportPatientParamSelector();
            TimeParamSelector.PreviousParamPresetCommand = new RelayCommand(async () =>
            {
                TimeRangeInfo = CircularLinkedList.PreviousCircular(TimeRangeInfoCircList.Find(TimeRangeInfo)).Value;
                await UpdatePatientReport();
            });
            TimeParamSelector.NextParamPresetCommand = new RelayCommand(async () =>
            {
                TimeRangeInfo = CircularLinkedList.NextCircular(TimeRangeInfoCircList.Find(TimeRangeInfo)).Value;
                await UpdatePatientReport();
            });

            ThresholdParamSelector = new ReportPatientParamSelector();
            ThresholdParamSelector.PreviousParamPresetCommand = new RelayCommand(() =>
            {
                Threshold = CircularLinkedList.PreviousCircular(ThresholdCircList.Find(Threshold)).Value;
            });
            ThresholdParamSelector.NextParamPresetCommand = new RelayCommand(() =>
            {
                Threshold = CircularLinkedList.NextCircular(ThresholdCircList.Find(Threshold)).Value;
            });

            CategoryParamSelector = new ReportPatientParamSelector();
            // Hides the last visible category. For example, visibility [shown, shown, hidden]
            // becomes [shown, hidden, hidden]. Nothing happens when no category is visible.
            CategoryParamSelector.PreviousParamPresetCommand = new RelayCommand(() =>
            {
                var lastVisibleCategory = CategoryPresenters
                                          .Where(p => p.IsVisible);

                if (lastVisibleCategory.Any())
                {
                    lastVisibleCategory.LastOrDefault().IsVisible = false;
                    RaisePropertyChanged(nameof(VisibleCategoryPresenters));
                    RaisePropertyChanged(nameof(NumberOfVisibleCategories));
                }

            });
            // Shows the first hidden category, which can include a category that HideEmptyCategory
            // hid. The next threshold change or report update applies the HideEmptyCategory rule
            // again.
            CategoryParamSelector.NextParamPresetCommand = new RelayCommand(() =>
            {
                var firstHiddenCategory = CategoryPresenters
                                          .Where(p => !p.IsVisible);

                if (firstHiddenCategory.Any())
                {
                    firstHiddenCategory.FirstOrDefault().IsVisible = true;
                    RaisePropertyChanged(nameof(VisibleCategoryPresenters));
                    RaisePropertyChanged(nameof(NumberOfVisibleCategories));
                }
            });
        }

        /// <summary>
        /// The order matters. The model is refreshed first, the new categories are then wrapped in
        /// presenters that use the current threshold, and visibility is decided last. These steps
        /// run even after a failed load, using whatever data Model still holds.
        /// </summary>
        private async Task UpdatePatientReport()
        {
            await UpdateReportPatientModel();

            UpdateModelBasedFields();
            CreateCategoryPresenters();
            HideEmptyCategory();
        }

        /// <summary>
        /// Model.Update is called synchronously. A failure is logged, shown to the user and
        /// recorded in LoadingFailed instead of being rethrown, so IsPatientReportModelUpdating is
        /// cleared on both paths.
        /// </summary>
        private async Task UpdateReportPatientModel()
        {
            IsPatientReportModelUpdating = true;

            try
            {
                Model.Update(DateFrom, DateTo);
                LoadingFailed = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "UpdateReportPatientModel");
                await dialogService.ShowMessage("updatingReportFailed", null, true);
                LoadingFailed = true;
            }

            IsPatientReportModelUpdating = false;
        }

        private void UpdateModelBasedFields()
        {
            // These properties read from Model, which was updated in place, so each one has to be
            // raised explicitly.
            RaisePropertyChanged(nameof(Model));
            RaisePropertyChanged(nameof(PatientDisplayedName));
            RaisePropertyChanged(nameof(FinishedWorkouts));
            RaisePropertyChanged(nameof(WorkoutsDurationHours));
            RaisePropertyChanged(nameof(WorkoutsDurationMinutes));
            RaisePropertyChanged(nameof(CategoryPresenters));
            RaisePropertyChanged(nameof(TotalNumberOfCategories));
            RaisePropertyChanged(nameof(VisibleCategoryPresenters));
            RaisePropertyChanged(nameof(NumberOfVisibleCategories));
        }

        /// <summary>
        /// Replaces the whole collection through the setter, which raises the collection, its
        /// visible subset and both counts. With no model, the result is an empty collection.
        /// </summary>
        private void CreateCategoryPresenters()
        {
            if (Model == null)
            {
                CategoryPresenters = new ObservableCollection<ReportPatientCategoryPresenter>();
                return;
            }

            var categoryPresenters = new ObservableCollection<ReportPatientCategoryPresenter>();

            foreach (var category in Model.ReportPatientCategories)
            {
                // Each presenter receives the category, the patient, the services and this view's
                // Key, plus the current threshold value.
                var newPresenter = new ReportPatientCategoryPresenter(category, Patient, navigationService, dialogService, therapistService, Key)
                {
                    StatisticTrendThreshold = Threshold.Value,
                };

                categoryPresenters.Add(newPresenter);
            }

            CategoryPresenters = categoryPresenters;
        }

        /// <summary>
        /// Copies the new threshold into every presenter and then recomputes visibility, which
        /// discards any categories the user showed or hid by hand.
        /// </summary>
        private void UpdateThresholdInCategories()
        {
            foreach (var categoryPresenter in CategoryPresenters)
            {
                categoryPresenter.StatisticTrendThreshold = Threshold.Value;
            }

            HideEmptyCategory();

            RaisePropertyChanged(nameof(CategoryPresenters));
            RaisePropertyChanged(nameof(VisibleCategoryPresenters));
        }

        /// <summary>
        /// A presenter is visible only if IsAnyFilteredStatistic or ShowNanStatistics is true.
        /// Otherwise it is hidden.
        /// </summary>
        private void HideEmptyCategory()
        {
            foreach (var categoryPresenter in CategoryPresenters)
            {
                if (categoryPresenter.IsAnyFilteredStatistic || categoryPresenter.ShowNanStatistics)
                {
                    categoryPresenter.IsVisible = true;
                }
                else
                {
                    categoryPresenter.IsVisible = false;
                }
            }

            RaisePropertyChanged(nameof(VisibleCategoryPresenters));
            RaisePropertyChanged(nameof(NumberOfVisibleCategories));
        }

        /// <summary>
        /// Passes this view model itself, so the printout reflects the current dates, threshold and
        /// visible categories. SplitReportPages turns the report into pages for PrintOutModel.
        /// </summary>
        public PrintOutModel PrepareReportToPrint()
        {
            var reportModel = new ReportPatientPrintOutModel(this, Patient, therapistService.LoggedInTherapist);

            return new PrintOutModel(reportModel.SplitReportPages(), ReportType.None);
        }

        #endregion

        #region IViewModel Interface

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        /// <summary>
        /// Exposes the base Key, which is the same value that navigation calls and presenters
        /// receive.
        /// </summary>
        NavigationKeys IViewModel.Key
        {
            get
            {
                return Key;
            }
        }

        #endregion
    }
}
