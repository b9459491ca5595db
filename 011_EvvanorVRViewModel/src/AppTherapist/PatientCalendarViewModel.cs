/*
 * Drives a patient's workout calendar for a therapist: a four-week window of workout days is
 * fetched from the therapist service, and a flat list mirrors the workouts of the days the user
 * has selected. Initialize starts loadData, which fixes the window, then calls refreshWorkoutDays
 * to fetch the days and refreshWorkoutsInSelectedDays to sync the flat list. Most commands
 * navigate to another view with AwaitableNavigate, passing a model object and reading the user's
 * result from that same object once navigation returns. Changes are committed through the
 * therapist service and followed by a refresh. WeeksOffset shifts the window, _visualStateName
 * switches the view into a pure workout picker, and IsBusy is raised around each service call.
 */
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Evvanor.VR.ViewModel.AppTherapist
{
  public class PatientCalendarViewModel : BaseViewModel, IViewModel
  {
    private bool _isBusy;

    #region Services

    private INavigationService navigationService;
    private Common.Services.IDialogService dialogService;
    private ITherapistService therapistService;
    private ITrainingRoomService trainingRoomService;

    #endregion

    #region Private Fields

    /// <summary>
    /// Number of whole weeks the fetched window is shifted from _dtFrom/_dtTo;
    /// GoBack/GoForwardInTime change it by one and loadData resets it to zero.
    /// </summary>
    private int _weeksOffset;
    private ObservableCollection<WorkoutDay> _workoutDays;
    private bool _isJumpInTimeOpen;
    /// <summary>
    /// Unshifted window bounds set by loadData: _dtFrom is a Monday and _dtTo is 28 days later,
    /// used as an exclusive end (refreshWorkoutDays subtracts one day).
    /// </summary>
    private DateTime _dtFrom;
    private DateTime _dtTo;
    private PatientCalendarModel _model;
    /// <summary>
    /// Visual state passed to Initialize; when it equals WorkoutSelector, tapping a workout returns
    /// it to the caller and scheduling is disabled.
    /// </summary>
    private string _visualStateName;
    private ObservableCollection<Workout> _workoutsInSelectedDays;
    /// <summary>
    /// Created just before a workout is started on a panel instance; BackCommand cancels it so
    /// leaving the view cancels a start still in progress.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Lock shared by the WPF binding system (via EnableCollectionSynchronization) and
    /// refreshWorkoutsInSelectedDays, because the flat list may be changed from a thread-pool
    /// thread.
    /// </summary>
    private readonly object _workoutsInSelectedDaysLocker = new object();

    #endregion 

    #region Constructors

    /// <summary>
    /// Builds fixed sample data with only the dialog service resolved; InitializeCommands and
    /// RegisterMe are not called here, so the command properties and other services are left unset.
    /// </summary>
    public PatientCalendarViewModel()
    {
      dialogService = InstanceFactory.GetInstance<Common.Services.IDialogService>();

      var wt = new WorkoutTemplate();
      wt.Segments = new List<WorkoutSegment>
      {
        new WorkoutSegment(wt, new Device(HardwareType.Trademill), Guid.Empty)
        {
          Duration = 5
        }
      };

      // Steps back one week, then day by day to a Monday: for a Wednesday the 10th, minus 7 gives
      // Wednesday the 3rd and the loop stops on Monday the 1st. The current time of day is kept in
      // each Date.
      var monday = DateTime.Now.AddDays(-7);
      while (monday.DayOfWeek != DayOfWeek.Monday)
        monday = monday.AddDays(-1);
      // 28 days means four full weeks starting on that Monday.
      for (int i = 0; i < 28; i++)
      {
        var day = new WorkoutDay
        {
          Date = monday.AddDays(i),
          Workouts = new ObservableCollection<Workout>(),
          Notes = new ObservableCollection<Note>(),
        };
        WorkoutDays.Add(day);
      }
      // Index 3 is the Thursday of the first week, which holds both sample workouts.
      WorkoutDays[3].IsSelected = true;

      var twt = wt.Serialize();
      // Planned 18 hours after that day's Date value; w1 also starts selected, so
      // IsAnyWorkoutSelected is true for the sample.
      var w1 = new Workout(twt, WorkoutDays[3].Date.AddHours(18).Ticks, "1", "1", Guid.Empty, PreplayDurationPreset.AtLeast1Minute)
      {
        IsSelected = true
      };
      WorkoutDays[3].Workouts.Add(w1);

      var twt2 = wt.Serialize();
      var w2 = new Workout(twt2, WorkoutDays[3].Date.AddHours(17).Ticks, "1", "1", Guid.Empty, PreplayDurationPreset.AtLeast1Minute);
      // Giving w2 a finish time equal to its planned time sets it apart from w1, which has none.
      w2.TimeFinished = w2.TimePlanned;
      WorkoutDays[3].Workouts.Add(w2);

      // Seeds the flat list directly, since refreshWorkoutsInSelectedDays needs the therapist
      // service data path.
      foreach (var item in WorkoutDays)
        foreach (var workout in item.Workouts)
          WorkoutsInSelectedDays.Add(workout);
    }

    /// <summary>
    /// Runtime constructor: services are stored first, because the command lambdas created by
    /// InitializeCommands read them when they run.
    /// </summary>
    public PatientCalendarViewModel(INavigationService navigationService, Common.Services.IDialogService dialogService, ITherapistService therapistService, ITrainingRoomService trainingRoomService)
    {
      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.therapistService = therapistService;
      this.trainingRoomService = trainingRoomService;

      InitializeCommands();

      RegisterMe(this);
    }

    #endregion

    #region Properties

    public string Title
    {
      // Title is the localized text for the given key, looked up through the dialog service.
      get => string.Format(dialogService.GetText("patient'sCalendar"));
    }

    public string SubTitle
    {
      // Empty until a model with a patient has been loaded, so bindings can read it before
      // Initialize.
      get => Model == null || Model.Patient == null
          ? ""
          : $"{Model.Patient.FirstName} {Model.Patient.LastName}";
    }

    #endregion 

    #region Command Properties

    public RelayCommand BackCommand { get; set; }
    public RelayCommand GoBackInTimeCommand { get; set; }
    public RelayCommand GoForwardInTimeCommand { get; set; }
    public RelayCommand ClearSelectedDaysCommand { get; set; }

    public RelayCommand<Workout> EditWorkoutCommand { get; set; }

    public RelayCommand<Workout> ShowFinishedWorkoutDetailsCommand { get; set; }

    public RelayCommand<Workout> ShowMissedWorkoutDetailsCommand { get; set; }

    public RelayCommand<Workout> RemoveWorkoutCommand { get; set; }

    public RelayCommand ScheduleWorkoutToSelectedDaysCommand { get; set; }

    public RelayCommand ScheduleTrainingPlanCommand { get; set; }

    public RelayCommand<DateTime> JumpInTimeCommand { get; set; }

    public RelayCommand UpdateSelectedDaysCommand { get; set; }

    public RelayCommand<DateTime> ShowNotePopupCommand { get; set; }

    public RelayCommand ToggleJumpInTimePopupCommand { get; set; }
    public RelayCommand<Workout> ShowWorkoutDetailsCommand { get; set; }
    public RelayCommand<Workout> ReturnSelectedWorkoutCommand { get; set; }
    public RelayCommand StartSelectedWorkoutCommand { get; set; }
    public RelayCommand WorkoutsInSelectedDaysSelectionChangedCommand { get; set; }
    public RelayCommand RefreshCalendarCommand { get; set; }
    /// <summary>
    /// Raises a change on every set, even when the value is the same.
    /// </summary>
    public bool IsBusy
    {
      get { return _isBusy; }
      set
      {
        _isBusy = value;
        RaisePropertyChanged(nameof(IsBusy));
      }
    }

    #endregion 

    #region Public Properties

    public ObservableCollection<Workout> WorkoutsInSelectedDays
    {
      // Created lazily; collection synchronization is registered later on the UI thread via
      // BeginInvoke, so it only takes effect after the dispatcher runs that callback.
      get
      {
        if (_workoutsInSelectedDays == null)
        {
          _workoutsInSelectedDays = new ObservableCollection<Workout>();
          Application.Current.Dispatcher.BeginInvoke(new Action(() =>
          {
            if (_workoutsInSelectedDays != null && _workoutsInSelectedDaysLocker != null)
              BindingOperations.EnableCollectionSynchronization(_workoutsInSelectedDays, _workoutsInSelectedDaysLocker);
          }));
        }
        return _workoutsInSelectedDays;
      }
      set
      {
        // Replacing the list also changes IsAnyWorkoutScheduledInTheSelectedDays, which has no
        // backing field of its own, so both are raised.
        _workoutsInSelectedDays = value;
        RaisePropertyChanged(nameof(WorkoutsInSelectedDays));
        RaisePropertyChanged(nameof(IsAnyWorkoutScheduledInTheSelectedDays));
      }
    }


    /// <summary>
    /// A deferred query: it is bound to the WorkoutDays instance current when the getter runs, and
    /// IsSelected is read again each time it is enumerated.
    /// </summary>
    public IEnumerable<WorkoutDay> SelectedDays
    {
      get => WorkoutDays.Where(day => day.IsSelected);
    }

    public ObservableCollection<WorkoutDay> WorkoutDays
    {
      // Lazily created; refreshWorkoutDays replaces the whole collection through the setter rather
      // than editing it in place.
      get => _workoutDays ?? (_workoutDays = new ObservableCollection<WorkoutDay>());
      set
      {
        _workoutDays = value;
        RaisePropertyChanged(nameof(WorkoutDays));
      }
    }

    public PatientCalendarModel Model
    {
      get { return _model; }
      set
      {
        _model = value;
        RaisePropertyChanged(nameof(Model));
      }
    }

    public int WeeksOffset
    {
      get { return _weeksOffset; }
      set
      {
        _weeksOffset = value;
        RaisePropertyChanged(nameof(WeeksOffset));
      }
    }

    /// <summary>
    /// This and the next two properties are computed on every read and raise no notifications
    /// themselves; refreshWorkoutsInSelectedDays and the selection-changed command raise them.
    /// </summary>
    public bool IsAnyWorkoutScheduledInTheSelectedDays
    {
      get => WorkoutsInSelectedDays.Any();
    }

    public bool IsAnyDaySelected
    {
      get => SelectedDays.Any();
    }

    public bool IsAnyWorkoutSelected
    {
      get => WorkoutsInSelectedDays.Any(x => x.IsSelected);
    }

    public bool IsJumpInTimeOpen
    {
      get => _isJumpInTimeOpen;
      set
      {
        _isJumpInTimeOpen = value;
        RaisePropertyChanged(nameof(IsJumpInTimeOpen));
      }
    }

    #endregion

    #region IViewModel

    /// <summary>
    /// Loading runs fire-and-forget only when param is a PatientCalendarModel; otherwise the
    /// previous model and days stay. The two notifications below run before loading has finished.
    /// </summary>
    public void Initialize(object param, string visualStateName = null)
    {
      _visualStateName = visualStateName;
      if (param is PatientCalendarModel)
        StaticHelpers.FireAndForget(loadData((PatientCalendarModel)param));
      RaisePropertyChanged(nameof(IsAnyWorkoutSelected));
      RaisePropertyChanged(nameof(IsAnyDaySelected));
    }

    #endregion

    #region Commands

    /// <summary>
    /// Sets the model and window, fetches the days, applies the initial selection, then syncs the
    /// flat list. Model must be non-null with a patient.
    /// </summary>
    async Task loadData(PatientCalendarModel model)
    {
      WeeksOffset = 0;
      Model = model;

      if (Model.StartDate != DateTime.MinValue)
      {
        // Window starts one week before StartDate on the Monday given by StartOfWeek: StartDate
        // Wed the 10th gives the 3rd, so the window runs from Monday the 1st up to the 29th
        // (exclusive), showing the 1st to the 28th.
        _dtFrom = Model.StartDate.AddDays(-7).StartOfWeek(DayOfWeek.Monday);
        _dtTo = _dtFrom.AddDays(28);

        await refreshWorkoutDays();
        // Each date in DatesToSelect must equal exactly one fetched day's Date; Single throws when
        // there is none or more than one.
        foreach (var dt in Model.DatesToSelect)
          WorkoutDays.Single(x => x.Date == dt).IsSelected = true;
      }
      else
      {
        // Without a start date the window is built around today, and today's date must be one of
        // the fetched days.
        _dtFrom = DateTime.Now.AddDays(-7).StartOfWeek(DayOfWeek.Monday);
        _dtTo = _dtFrom.AddDays(28);

        await refreshWorkoutDays();
        WorkoutDays.Single(x => x.Date == DateTime.Now.Date).IsSelected = true;
      }
      refreshWorkoutsInSelectedDays();
    }

    private void InitializeCommands()
    {
      BackCommand = new RelayCommand(async () =>
      {
        // Cancels a workout start begun by StartSelectedWorkout, if any; null when no workout was
        // started.
        _cancellationTokenSource?.Cancel();

        // Clears day and workout selection before leaving, since these objects may still be
        // referenced after navigating back.
        foreach (var day in WorkoutDays)
        {
          foreach (var workout in day.Workouts) workout.IsSelected = false;
          day.IsSelected = false;
        }

        await navigationService.GoBack(Key);
      });

      GoBackInTimeCommand = new RelayCommand(async () =>
      {
        // Moves the window seven days earlier; refreshWorkoutDays keeps the selection on days that
        // are still present.
        WeeksOffset -= 1;
        await refreshWorkoutDays();
      });

      GoForwardInTimeCommand = new RelayCommand(async () =>
      {
        WeeksOffset += 1;
        await refreshWorkoutDays();
      });

      ClearSelectedDaysCommand = new RelayCommand(() =>
      {
        foreach (var day in WorkoutDays)
          day.IsSelected = false;
      });

      ShowWorkoutDetailsCommand = new RelayCommand<Workout>(workout =>
      {
        // In picker mode every workout is returned to the caller, whatever its state.
        if (_visualStateName == nameof(PatientCalendarViewStates.WorkoutSelector))
        {
          ReturnSelectedWorkoutCommand.Execute(workout);
          return;
        }

        // Any state other than these three does nothing.
        switch (workout.WorkoutState)
        {
          case WorkoutState.WaitingToStart:
            EditWorkoutCommand.Execute(workout);
            break;
          case WorkoutState.Finished:
            ShowFinishedWorkoutDetailsCommand.Execute(workout);
            break;
          case WorkoutState.Missed:
            ShowMissedWorkoutDetailsCommand.Execute(workout);
            break;
        }
      });

      EditWorkoutCommand = new RelayCommand<Workout>(async workout =>
      {
        if (workout == null)
          return;

        // IsBusy is reset on every exit path below, including cancellations and service errors.
        IsBusy = true;

        // Returns (true, instance) when the workout can go ahead. An instance already known for
        // the workout is used directly; otherwise the user picks one, and picking none yields
        // (false, null).
        async Task<Tuple<bool, PatientPanelInstance>> getOrChoosePPI()
        {
          var ppi = therapistService.GetPatientPanelInstance(workout);
          if (ppi != null)
            return new Tuple<bool, PatientPanelInstance>(true, ppi);

          var ppism = new PatientPanelInstanceSelectorModel(Model.Patient.ID);
          await navigationService.AwaitableNavigate("Views/PatientPanelInstanceSelectorView.xaml", ppism, PatientPanelSelectorVisualStates.ScheduleWorkout.ToString(), Key);
          if (ppism.InstanceToBeUsed == null)
            return new Tuple<bool, PatientPanelInstance>(false, ppi);

          // Stores the chosen instance on the workout so the commit below carries it.
          workout.PatientPanelInstanceId = ppism.InstanceToBeUsed.BaseData.GlobalId;

          return new Tuple<bool, PatientPanelInstance>(true, ppism.InstanceToBeUsed.BaseData);
        }

        // Opens the template editor on a clone, so cancelling leaves the workout untouched. Only
        // when the edit is confirmed are preplay duration, template and therapist ID copied onto
        // the workout, which is returned as true.
        async Task<bool> handleEditWorkout(PatientPanelInstance ppiToBeUsed)
        {
          var wbm = new WorkoutTemplateModel(workout.WorkoutTemplate.Clone(new Workout()),
            ppiToBeUsed,
            UserType.Therapist,
            Model.Patient.ID,
            workout.PreplayDuration,
            null);

          string nextVisualState;
          // Only workouts still waiting to start can be edited and saved; any other state opens
          // read-only.
          switch (workout.WorkoutState)
          {
            case WorkoutState.WaitingToStart:
              nextVisualState = WorkoutTemplateVisualStates.EditAndSaveState.ToString();
              break;
            default:
              nextVisualState = WorkoutTemplateVisualStates.PreviewState.ToString();
              break;
          }

          await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml",
            wbm,
            nextVisualState, Key);
          if (wbm.CanceledEdit)
            return false;

          workout.PreplayDurationString = Workout.GetPreplayDurationString(wbm.PreplayDuration);
          workout.ChangeXWorkoutTemplate(wbm.WorkoutTemplate.Serialize());
          workout.TherapistID = therapistService.LoggedInTherapist.ID;
          return true;
        }

        var result = await getOrChoosePPI();
        if (!result.Item1)
        {
          IsBusy = false;
          return;
        }

        if (!await handleEditWorkout(result.Item2))
        {
          IsBusy = false;
          return;
        }

        try
        {
          // Commits just this one workout; on an EvvanorException the calendar is not refreshed.
          await therapistService.CommitWorkouts(new ObservableCollection<Workout> { workout }, Model.Patient.ID);
        }
        catch (EvvanorException ex)
        {
          IsBusy = false;
          return;
        }
        await refreshWorkoutDays();
        IsBusy = false;
      });

      ReturnSelectedWorkoutCommand = new RelayCommand<Workout>(async workout =>
      {
        if (workout == null)
        {
          await dialogService.ShowMessage("pleaseSelectAWorkoutFirst", "info", true);
          return;
        }

        // The caller that opened this view in picker mode reads the choice from the shared model
        // after navigating back.
        Model.ChosenWorkout = workout;
        await navigationService.GoBack(Key);
      });

      ShowFinishedWorkoutDetailsCommand = new RelayCommand<Workout>(async workout =>
      {
        if (workout == null)
          return;

        IsBusy = true;
        Workout wt;
        try
        {
          // The full workout is fetched again from the service, keyed by patient ID and planned
          // time, before the report is built.
          wt = await therapistService.GetPatientWorkout(Model.Patient.ID, workout.TimePlanned);
        }
        catch (EvvanorException ex)
        {
          IsBusy = false;
          return;
        }
        var r = new WorkoutReport(wt);
        var wrm = new WorkoutReportModel(Model.Patient, r, 0);
        await navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml", wrm, nameof(WorkoutReportVisualStates.Report), Key);
        IsBusy = false;
      });

      ShowMissedWorkoutDetailsCommand = new RelayCommand<Workout>(async workout =>
      {
        if (workout == null)
          return;

        IsBusy = true;

        // The panel instance is looked up in the training room by the ID stored on the workout,
        // and the template opens in preview on a clone.
        var ppi = trainingRoomService.TrainingRoom.FindInstance(workout.PatientPanelInstanceId);
        var wbm = new WorkoutTemplateModel(workout.WorkoutTemplate.Clone(), ppi, UserType.Therapist, Model.Patient.ID, workout.PreplayDuration, null);
        await navigationService.AwaitableNavigate(
            "Views/WorkoutTemplateView.xaml",
            wbm,
            nameof(WorkoutTemplateVisualStates.PreviewState),
            Key);
        if (wbm.CanceledEdit)
        {
          IsBusy = false;
          return;
        }
        await refreshWorkoutDays();
        IsBusy = false;
      });

      RemoveWorkoutCommand = new RelayCommand<Workout>(async workout =>
      {
        // The planned time is passed as an argument for the message text; only an explicit No
        // aborts, any other response goes on with removal.
        var confirmResult = await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedWorkout?", "", workout.TimePlanned);
        if (confirmResult == Common.Services.DialogResponse.No)
          return;

        IsBusy = true;

        try
        {
          await therapistService.RemoveWorkout(Model.Patient.ID, workout);
        }
        catch (EvvanorException ex)
        {
          IsBusy = false;
          return;
        }

        IsBusy = false;
        // Days are refetched first so the flat-list sync compares against fresh data.
        await refreshWorkoutDays();
        refreshWorkoutsInSelectedDays();
      });

      ScheduleWorkoutToSelectedDaysCommand = new RelayCommand(async () =>
      {
        if (_visualStateName == nameof(PatientCalendarViewStates.WorkoutSelector))
          return;

        if (!IsAnyDaySelected)
          return;

        // Any selected day dated before today blocks scheduling for all selected days.
        if (SelectedDays.Any(selectedDay => selectedDay.Date < DateTime.Today))
        {
          await dialogService.ShowMessage("youCannotScheduleWorkoutToTheDayInThePast", "", Common.Services.DialogButton.OK, Common.Services.DialogImage.Warning);
          return;
        }

        PatientPanelInstanceSelectorModel ppism;
        WorkoutTemplateModel wbm = null;
        bool generatorCanceled;
        // Nested retry loops: cancelling the instance picker ends the command; cancelling the
        // generator returns to the instance picker; cancelling the template editor returns to the
        // generator with the same generator model. The loops exit only when the editor is
        // confirmed.
        do
        {
          ppism = new PatientPanelInstanceSelectorModel(Model.Patient.ID);
          await navigationService.AwaitableNavigate("Views/PatientPanelInstanceSelectorView.xaml", ppism, nameof(PatientPanelSelectorVisualStates.ScheduleWorkout), Key);
          if (ppism.InstanceToBeUsed == null)
            return;

          var wgm = new WorkoutGeneratorViewModel.WorkoutGeneratorModel(ppism.InstanceToBeUsed.BaseData, Model.Patient);
          generatorCanceled = false;
          do
          {
            await navigationService.AwaitableNavigate("Views/WorkoutGeneratorView.xaml", wgm, WorkoutGeneratorVisualStates.Schedule.ToString(), Key);
            if (wgm.GeneratedWorkoutTemplate == null)
            {
              generatorCanceled = true;
              break;
            }

            wbm = new WorkoutTemplateModel(wgm.GeneratedWorkoutTemplate.Clone(), ppism.InstanceToBeUsed.BaseData, UserType.Therapist, Model.Patient.ID, wgm.PreplayDuration, null);

            await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml",
                wbm,
                WorkoutTemplateVisualStates.EditAndScheduleState.ToString(),
                Key);
          } while (wbm.CanceledEdit);
        } while (generatorCanceled);

        // One workout per selected day, all sharing the same serialized template; SelectedDays is
        // enumerated here, after the dialogs, so it reflects the selection at that moment.
        var workoutsToSend = new ObservableCollection<Workout>();

        var twt = wbm.WorkoutTemplate.Serialize();
        foreach (var day in SelectedDays)
        {
          // Only minutes, seconds and milliseconds of the current time are added, with zero hours:
          // at 14:37:12.500 a day whose Date is midnight gets 00:37:12.500.
          TimeSpan addTime = new TimeSpan(0, 0, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond);
          long finalDT = day.Date.Ticks + addTime.Ticks;
          var workout = new Workout(twt, finalDT, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, ppism.InstanceToBeUsed.BaseData.GlobalId, wbm.PreplayDuration);
          workoutsToSend.Add(workout);
        }

        IsBusy = true;
        try
        {
          // All new workouts are sent in one call; on an EvvanorException nothing is refreshed.
          await therapistService.CommitWorkouts(workoutsToSend, Model.Patient.ID);
        }
        catch (EvvanorException ex)
        {
          IsBusy = false;
          return;
        }
        IsBusy = false;
        await refreshWorkoutDays();
        refreshWorkoutsInSelectedDays();
      });

      ScheduleTrainingPlanCommand = new RelayCommand(async () =>
      {
        Models.TrainingPlanAssignerModel tpam = null;
        bool planEditCanceled;
        // Same retry pattern as scheduling: an empty plan choice ends the command; cancelling the
        // plan editor returns to plan selection; cancelling the assigner returns to the plan
        // editor with the same plan model.
        do
        {
          var tpsm = new Models.TrainingPlanSelectorModel();
          // The plan is chosen with an unspecified offline instance, and the editor works on a
          // clone of the chosen plan.
          tpsm.PatientPanelInstanceToBeUsed = PatientPanelInstance.UnspecifiedOfflineInstance;
          await navigationService.AwaitableNavigate(
              "Views/TrainingPlanSelectorView.xaml",
            tpsm, TrainingPlanSelectorViewStates.SelectorToSchedule.ToString(), Key);
          if (tpsm.TrainingPlan == null)
            return;
          var tpm = new TrainingPlanModel(tpsm.PatientPanelInstanceToBeUsed, tpsm.TrainingPlan.Clone(), UserType.Admin);

          planEditCanceled = false;
          do
          {
            await navigationService.AwaitableNavigate("Views/TrainingPlanView.xaml",
                tpm, TrainingPlanVisualStates.EditAndAssignState.ToString(), Key);
            if (tpm.CanceledEdit)
            {
              planEditCanceled = true;
              break;
            }

            tpam = new Models.TrainingPlanAssignerModel(Model.Patient.ID, tpm.TrainingPlan);
            await navigationService.AwaitableNavigate("Views/TrainingPlanAssignerView.xaml",
                tpam, Key);
          } while (tpam.CanceledEdit);
        } while (planEditCanceled);

        IsBusy = true;
        try
        {
          // Start date, the seven weekday flags and the selected server type all come from the
          // assigner model confirmed last.
          await therapistService.AssignTrainingPlan(tpam.TrainingPlan,
              Model.Patient.ID, tpam.StartDate,
              tpam.Monday, tpam.Tuesday,
              tpam.Wednesday, tpam.Thursday,
              tpam.Friday, tpam.Saturday,
              tpam.Sunday, tpam.SelectedServer.Type);
        }
        catch (EvvanorException ex)
        {
          IsBusy = false;
          return;
        }
        IsBusy = false;
        await refreshWorkoutDays();
        refreshWorkoutsInSelectedDays();
      });



      UpdateSelectedDaysCommand = new RelayCommand(() =>
      {
        // Runs the sync on a thread-pool thread; the changes to the flat list are guarded by
        // _workoutsInSelectedDaysLocker, which the binding system shares through collection
        // synchronization.
        Task.Run(() => { refreshWorkoutsInSelectedDays(); });
      });

      WorkoutsInSelectedDaysSelectionChangedCommand = new RelayCommand(() =>
      {
        // IsAnyWorkoutSelected is computed and has no setter, so the view has to be told when a
        // workout's selection changes.
        RaisePropertyChanged(nameof(IsAnyWorkoutSelected));
      });

      RefreshCalendarCommand = new RelayCommand(async () =>
      {
        await refreshWorkoutDays();
      });

      // Does nothing when no day in the window has exactly that date; SingleOrDefault throws if
      // more than one matches.
      ShowNotePopupCommand = new RelayCommand<DateTime>(dt =>
      {
        var workoutDay = WorkoutDays.SingleOrDefault(x => x.Date == dt);
        if (workoutDay == null)
          return;
        var notesToday = "";
        // Notes are joined with a dashed separator line between them, none after the last: notes
        // "a", "b" give "a\n---------------------\nb". A day without notes shows an empty message.
        for (int i = 0; i < workoutDay.Notes.Count; i++)
        {
          notesToday += workoutDay.Notes[i].Text;
          if (i != workoutDay.Notes.Count - 1)
            notesToday += "\n---------------------\n";
        }
        dialogService.ShowMessage(notesToday, "notes", false);
      });

      JumpInTimeCommand = new RelayCommand<DateTime>(async (dt) =>
      {
        // DatesToSelect is set to just dt before loadData runs, which selects it there when the
        // model has a start date.
        IsJumpInTimeOpen = false;
        Model.DatesToSelect.Clear();
        Model.DatesToSelect.Add(dt);
        // loadData builds the window from Model.StartDate or today, not from dt, so dt is selected
        // below only when it falls inside that window.
        await loadData(Model);

        WorkoutDays.ToList().ForEach(wd => wd.IsSelected = false);

        var selectedDate = WorkoutDays.FirstOrDefault(wd => wd.Date == dt);
        if (selectedDate != null)
        {
          selectedDate.IsSelected = true;
          // Raising WorkoutDays makes the view rebind after the selection flags were changed in
          // bulk.
          RaisePropertyChanged(nameof(WorkoutDays));
        }
      });

      ToggleJumpInTimePopupCommand = new RelayCommand(() =>
      {
        IsJumpInTimeOpen = !IsJumpInTimeOpen;
      });

      StartSelectedWorkoutCommand = new RelayCommand(async () =>
      {
        try
        {
          // IsBusy is cleared in finally, so it is reset on success, on an early return and on an
          // EvvanorException.
          IsBusy = true;
          await StartSelectedWorkout();
        }
        catch (EvvanorException ex)
        {
          return;
        }
        finally
        {
          IsBusy = false;
        }
      });
    }

    private async Task StartSelectedWorkout()
    {
      // Only the first selected workout in the flat list is started; with none selected nothing
      // happens.
      var wt = WorkoutsInSelectedDays.FirstOrDefault(x => x.IsSelected);
      if (wt == null)
        return;
      IPatient currentPatient = Model.Patient;
      PatientPanelInstance ppi;
      WorkoutTemplateModel wbm;
      // Repeats until the template editor is confirmed: choosing no instance ends it, and
      // cancelling the editor returns to instance choice only when the subscription has more than
      // one panel instance; otherwise cancelling ends it.
      while (true)
      {
        ppi = await SharedMethods.ChoosePPI(currentPatient, Key, wt.WorkoutTemplate, PatientPanelSelectorVisualStates.StartWorkout);
        if (ppi == null)
          return;
        wbm = new WorkoutTemplateModel(wt.WorkoutTemplate.Clone(new Workout()), ppi, UserType.Therapist, currentPatient.ID, wt.PreplayDuration, null);
        await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml",
            wbm,
            WorkoutTemplateVisualStates.EditAndStartState.ToString(), Key);
        if (wbm.CanceledEdit && therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.Count > 1)
          continue;
        if (wbm.CanceledEdit)
          return;
        break;
      }

      Workout workoutToSend;
      // A waiting workout is updated in place from the edited template and sent as it is; a
      // finished or missed one is repeated as a new workout planned for now, committed first with
      // the chosen instance.
      switch (wt.WorkoutState)
      {
        case WorkoutState.WaitingToStart:
          workoutToSend = wt;
          workoutToSend.PreplayDurationString = Workout.GetPreplayDurationString(wbm.PreplayDuration);
          workoutToSend.ChangeXWorkoutTemplate(wbm.WorkoutTemplate.Serialize());
          workoutToSend.TherapistID = therapistService.LoggedInTherapist.ID;
          break;
        case WorkoutState.Finished:
        case WorkoutState.Missed:
        default:
          workoutToSend = new Workout(wbm.WorkoutTemplate.Serialize(), DateTime.Now.Ticks, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, ppi.GlobalId, wbm.PreplayDuration);
          await therapistService.CommitWorkouts(new ObservableCollection<Workout>{workoutToSend}, Model.Patient.ID);
          break;
      }

      // A fresh source for each start, so BackCommand cancels only the latest one.
      _cancellationTokenSource = new CancellationTokenSource();
      // When the start is not confirmed, no report opens and the calendar is not refreshed.
      if (! await trainingRoomService.LoginAndStartWorkout(currentPatient.ID, 
        ppi.GlobalId,
        _cancellationTokenSource.Token,
        workoutToSend))
        return;

      var workoutReportModel = new WorkoutReportModel(currentPatient, new WorkoutReport(workoutToSend), 0);
      // Opens the live report for the workout that was sent, then refreshes the calendar once that
      // view returns.
      await navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml", workoutReportModel, nameof(WorkoutReportVisualStates.LivePreview), Key);
      await refreshWorkoutDays();
    }

    /// <summary>
    /// Refresh all days in the calendar from therapist service.
    /// </summary>
    private async Task refreshWorkoutDays()
    {
      //save tempSelectedDays
      var tempSelectedDays = SelectedDays;

      // tempSelectedDays is bound to the collection in place before the fetch, so after
      // WorkoutDays is replaced it still reads the old days and their IsSelected flags.
      IsBusy = true;
      try
      {
        // Fetches the shifted window with an inclusive end: with _dtFrom the 1st, _dtTo the 29th
        // and WeeksOffset -1, it asks for the 25th of the previous month through the 21st. On an
        // EvvanorException the old days are kept.
        WorkoutDays = await therapistService.GetPatientWorkoutDays(Model.Patient.ID, Model.Notes, _dtFrom.AddDays(7 * WeeksOffset), _dtTo.AddDays(7 * WeeksOffset - 1));
      }
      catch (EvvanorException ex)
      {
        IsBusy = false;
        return;
      }
      IsBusy = false;

      //restore tempSelectedDays
      foreach (var tempSelectedDay in tempSelectedDays)
      {
        // Selection moves to the new day objects by DayInfo; a day that left the window is
        // dropped, and DayInfo must be unique within the fetched days or SingleOrDefault throws.
        var day = WorkoutDays.SingleOrDefault(x => x.DayInfo == tempSelectedDay.DayInfo);
        if (day != null)
          day.IsSelected = true;
      }

      RaisePropertyChanged(nameof(IsAnyWorkoutSelected));
    }

    /// <summary>
    /// Refresh all workouts in selected days and add them to selected workouts list.
    /// </summary>
    private void refreshWorkoutsInSelectedDays()
    {
      // Diff-syncs the flat list with the workouts of the selected days, keyed by TimePlanned, so
      // unchanged Workout instances and their IsSelected flags survive. This query is deferred and
      // re-evaluated by each Any call.
      var workoutsInSelectedDays = SelectedDays.SelectMany(day => day.Workouts);
      lock (_workoutsInSelectedDaysLocker)
      {
        // A snapshot is iterated because the live list is changed inside the loop; the second loop
        // also compares against it, the list as it was before removals.
        var clonedWorkoutsInSelectedDays = WorkoutsInSelectedDays.ToList();
        foreach (var workout in clonedWorkoutsInSelectedDays)
        {
          // Removes entries whose planned time is gone, or whose TimeFinished differs from the
          // fresh copy: an entry planned at 17:00 that has since been finished is removed here and
          // added again from fresh data below.
          if (!workoutsInSelectedDays.Any(w => w.TimePlanned == workout.TimePlanned) ||
              workoutsInSelectedDays.Any(w => w.TimePlanned == workout.TimePlanned && w.TimeFinished != workout.TimeFinished))
            WorkoutsInSelectedDays.Remove(workout);
        }

        foreach (var workout in workoutsInSelectedDays)
        {
          // Adds workouts whose planned time was not in the snapshot, or whose TimeFinished
          // changed; fresh workouts matching an unchanged entry are skipped.
          if (clonedWorkoutsInSelectedDays.All(w => w.TimePlanned != workout.TimePlanned) ||
              clonedWorkoutsInSelectedDays.Any(w => w.TimePlanned == workout.TimePlanned && w.TimeFinished != workout.TimeFinished))
            WorkoutsInSelectedDays.Add(workout);
        }
      }

      // All four derived properties depend on the selection or the list and raise nothing
      // themselves.
      RaisePropertyChanged(nameof(SelectedDays));
      RaisePropertyChanged(nameof(IsAnyDaySelected));
      RaisePropertyChanged(nameof(IsAnyWorkoutScheduledInTheSelectedDays));
      RaisePropertyChanged(nameof(IsAnyWorkoutSelected));
    }

    #endregion

    /// <summary>
    /// Explicit interface members only forward to the base class implementation.
    /// </summary>
    void IViewModel.OnNavigatedBack()
    {
      base.OnNavigatedBack();
    }

    void IViewModel.OnNavigatingOut()
    {
      base.OnNavigatingOut();
    }

    Contracts.NavigationKeys IViewModel.Key { get => base.Key; }
  }
}
