/*
 * Shows a therapist which workout templates a patient ran in the last 30, 60 or 90 days, one
 * summary per template, and lets them preview one or pick it. Initialize receives a
 * PatientWorkoutHistoryModel, selects the 30-day span and starts loading workout days from the
 * therapist service without waiting. refreshSummaries flattens those days into workouts, groups
 * them by template hash and sorts the groups into Summaries. Finish writes the selected template
 * and its preplay duration into the shared model before navigating back, and Back clears the
 * choice. The parameterless constructor instead fills Summaries from a week of made-up workouts.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using WSC = Evvanor.VR.WebServicesClient;

using Evvanor.Common.Utility;
using Evvanor.Common;

using Evvanor.VR.Business.AppTherapist;
using Evvanor.Common.Services;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class PatientWorkoutHistoryViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// One row of the list, grouping every loaded workout that shares a template hash.
        /// </summary>
        public class WorkoutTemplateSummary : ObservableObject
        {
            bool _isselected = false;
            public WorkoutTemplateSummary(
                WorkoutTemplate workoutTemplate,
                IEnumerable<Workout> executions,
                PatientPanelInstance patientPanelInstance
            )
            {
                WorkoutTemplate = workoutTemplate;

                // Newest first, so Executions.First() is the latest run; refreshSummaries sorts on
                // that.
                Executions = executions.OrderByDescending(wt => wt.DateInCalendar);

                // Writes onto the template object itself, so any other holder of the same
                // WorkoutTemplate sees the new IsAvailable value.
                WorkoutTemplate.IsAvailable = patientPanelInstance.CanRun(WorkoutTemplate);


            }
            public WorkoutTemplate WorkoutTemplate { get; set; }
            public IEnumerable<Workout> Executions { get; set; }
            public PreplayDurationPreset PreplayDuration { get; set; }
            public bool IsSelected { get { return _isselected; } set { _isselected = value; RaisePropertyChanged("IsSelected"); } }
        }
        /// <summary>
        /// One look-back choice; SelectedTimeSpan uses SingleOrDefault, so at most one of TimeSpans
        /// may have IsSelected set at a time or reading it throws.
        /// </summary>
        public class SummaryTimeSpan : ObservableObject
        {
            bool _isselected = false;
            public int NumberOfDays { get; set; }

            public bool IsSelected { get { return _isselected; } set { _isselected = value; RaisePropertyChanged("IsSelected"); } }
        }
        /// <summary>
        /// Builds a view model with made-up data and no navigation or therapist service; commands
        /// are not created here.
        /// </summary>
        public PatientWorkoutHistoryViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            // Model must be set before refreshSummaries, which reads Model.PatientPanelInstance
            // for each summary.
            Model = new PatientWorkoutHistoryModel(WSC.Server.Patient.Fake(), PatientPanelInstance.UnspecifiedOfflineInstance);
            string wts1Name = dialogService.GetText("workoutTemplate") + " 1";
            string wts2Name = dialogService.GetText("workoutTemplate") + " 2";
            string wts3Name = dialogService.GetText("workoutTemplate") + " 3";
            string wts4Name = dialogService.GetText("workoutTemplate") + " 4";
            List<WorkoutDay> workoutDays = new List<WorkoutDay>();
            // Seven days, today through today plus six, each starting with an empty collection
            // that is replaced further down.
            for (int i = 0; i < 7; i++)
            {
                workoutDays.Add(new WorkoutDay()
                {
                    Date = DateTime.Now.AddDays(i),
                    Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>()
                });
            }
            // For example getXResults(90, 58) returns the text <results Completeness="90"
            // AvgAccuracy="58" />.
            string getXResults(int completeness, int avgAccuracy)
            {
                XElement value = new XElement("results");
                value.Add(new XAttribute("Completeness", completeness));
                value.Add(new XAttribute("AvgAccuracy", avgAccuracy));
                return value.ToString();
            }
            // Each time is that day's date plus a random 30 to 199 minutes, since Random.Next
            // excludes its upper bound.
            Workout wts1Workout_1 = Workout.FakeWorkout(workoutDays[0].Date.AddMinutes(new Random().Next(30, 200)), wts1Name);
            wts1Workout_1.xResultsSummary = getXResults(90, 58);

            Workout wts1Workout_2 = Workout.FakeWorkout(workoutDays[1].Date.AddMinutes(new Random().Next(30, 200)), wts1Name);
            wts1Workout_2.xResultsSummary = getXResults(91, 68);

            Workout wts2Workout_1 = Workout.FakeWorkout(workoutDays[3].Date.AddMinutes(new Random().Next(30, 200)), wts1Name);
            wts2Workout_1.xResultsSummary = getXResults(89, 67);

            Workout wts1Workout_3 = Workout.FakeWorkout(workoutDays[5].Date.AddMinutes(new Random().Next(30, 200)), wts1Name);
            wts1Workout_3.xResultsSummary = getXResults(95, 80);

            Workout wts3Workout_1 = Workout.FakeWorkout(workoutDays[2].Date.AddMinutes(new Random().Next(30, 200)), wts2Name);
            wts3Workout_1.xResultsSummary = getXResults(78, 56);

            Workout wts2Workout_2 = Workout.FakeWorkout(workoutDays[4].Date.AddMinutes(new Random().Next(30, 200)), wts2Name);
            wts2Workout_2.xResultsSummary = getXResults(79, 54);

            Workout wts3Workout_2 = Workout.FakeWorkout(workoutDays[6].Date.AddMinutes(new Random().Next(30, 200)), wts2Name);
            wts3Workout_2.xResultsSummary = getXResults(81, 67);

            Workout wts4Workout_1 = Workout.FakeWorkout(workoutDays[2].Date.AddMinutes(new Random().Next(30, 200)), wts3Name);
            wts4Workout_1.xResultsSummary = getXResults(98, 98);

            // Passes false as an extra argument and gets no results summary, unlike the other
            // workouts.
            Workout wts4Workout_2 = Workout.FakeWorkout(workoutDays[4].Date.AddMinutes(new Random().Next(30, 200)), wts3Name, false);

            Workout wts5Workout_1 = Workout.FakeWorkout(workoutDays[1].Date.AddMinutes(new Random().Next(30, 200)), wts4Name);
            wts5Workout_1.xResultsSummary = getXResults(95, 55);

            Workout wts5Workout_2 = Workout.FakeWorkout(workoutDays[5].Date.AddMinutes(new Random().Next(30, 200)), wts4Name);
            wts5Workout_2.xResultsSummary = getXResults(91, 45);

            // Days 1, 2, 4 and 5 hold two workouts each; the rest hold one.
            workoutDays[0].Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>(new List<Workout>() { wts1Workout_1 });
            workoutDays[1].Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>(new List<Workout>() { wts1Workout_2, wts5Workout_1 });
            workoutDays[2].Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>(new List<Workout>() { wts3Workout_1, wts4Workout_1 });
            workoutDays[3].Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>(new List<Workout>() { wts2Workout_1 });
            workoutDays[4].Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>(new List<Workout>() { wts2Workout_2, wts4Workout_2 });
            workoutDays[5].Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>(new List<Workout>() { wts1Workout_3, wts5Workout_2 });
            workoutDays[6].Workouts = new System.Collections.ObjectModel.ObservableCollection<Workout>(new List<Workout>() { wts3Workout_2 });
            refreshSummaries(workoutDays);
        }


        /// <summary>
        /// Model stays null here until Initialize supplies it.
        /// </summary>
        public PatientWorkoutHistoryViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService, ITrainingRoomService trainingRoomService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe<PatientWorkoutHistoryViewModel>(this);
        }

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        #region Properties
        public string Title
        {
            get
            {
                return string.Format(dialogService.GetText("selectWorkoutTemplateFromPatientHistory"));
            }
        }

        public string SubTitle
        {
            get
            {
                // Empty until a model with a patient is present.
                if (Model?.Patient == null)
                {
                    return "";
                }

                return String.Format("{0} {1}", Model.Patient.FirstName, Model.Patient.LastName);
            }
        }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand<SummaryTimeSpan> ChangeTimeSpanCommand { get; set; }
        public RelayCommand<WorkoutTemplate> PreviewWorkoutTemplateCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }

        bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        PatientWorkoutHistoryModel _model;
        public PatientWorkoutHistoryModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }


        /// <summary>
        /// Raised from the Summaries setter, so it follows each reload.
        /// </summary>
        public bool AreThereAnyWorkoutsInSelectedTimeSpan
        {
            get
            {
                return Summaries.Any();
            }
        }

        public bool IsAnySummarySelected
        {
            get
            {
                return SelectedSummary != null;
            }
        }

        List<WorkoutTemplateSummary> _summaries;
        public List<WorkoutTemplateSummary> Summaries
        {
            get
            {
                // Created on first read so bindings and Any() get an empty list instead of null.
                return _summaries ?? (_summaries = new List<WorkoutTemplateSummary>());
            }
            set
            {
                // Dependent properties are raised as well so bindings re-read them after a reload.
                _summaries = value;
                RaisePropertyChanged("Summaries");
                RaisePropertyChanged("AreThereAnyWorkoutsInSelectedTimeSpan");
                RaisePropertyChanged("SelectedSummary");
                RaisePropertyChanged("IsAnySummarySelected");
            }
        }

        WorkoutTemplateSummary _selectedSummary;
        public WorkoutTemplateSummary SelectedSummary
        {
            get
            {
                return _selectedSummary;
            }
            set
            {
                _selectedSummary = value;
                RaisePropertyChanged("SelectedSummary");
                RaisePropertyChanged("IsAnySummarySelected");
            }
        }


        /// <summary>
        /// Derived from the IsSelected flags; null when none is set, for example after a failed
        /// load.
        /// </summary>
        public SummaryTimeSpan SelectedTimeSpan
        {
            get
            {
                return TimeSpans.SingleOrDefault(summary => summary.IsSelected);
            }
        }

        List<SummaryTimeSpan> _timeSpans;
        public List<SummaryTimeSpan> TimeSpans
        {
            get
            {
                // Built once and kept, so IsSelected flags survive between Initialize calls;
                // resetTimeSpans clears them.
                return _timeSpans ?? (_timeSpans = new List<SummaryTimeSpan>() { new SummaryTimeSpan() { NumberOfDays = 30 }, new SummaryTimeSpan() { NumberOfDays = 60 }, new SummaryTimeSpan() { NumberOfDays = 90 } });
            }
        }
        public bool CanUserAddOrDeleteTemplate
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The param is read with as, so anything other than a PatientWorkoutHistoryModel leaves
        /// Model null.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model = param as PatientWorkoutHistoryModel;
            resetTimeSpans();
            // Initialize returns before the data arrives; IsBusy is true during the wait.
            StaticHelpers.FireAndForget(loadSummaries(SelectedTimeSpan));
        }

        private void InitializeCommands()
        {
            // Clearing the choice makes the caller's model report Canceled.
            BackCommand = new RelayCommand(async () =>
            {
                Model.ChosenWorkoutTemplate = null;
                await navigationService.GoBack(Key);
            });

            ChangeTimeSpanCommand = new RelayCommand<SummaryTimeSpan>(async (summaryTimeSpan) =>
            {
                // If the passed span is already the one flagged selected, no reload happens.
                if (summaryTimeSpan == SelectedTimeSpan)
                {
                    return;
                }
                await loadSummaries(summaryTimeSpan);
            });

            PreviewWorkoutTemplateCommand = new RelayCommand<WorkoutTemplate>(async (wt) =>
            {
                // Single throws unless exactly one summary holds this very template object, which
                // is the representative object refreshSummaries stored.
                WorkoutTemplateSummary summaryToSelect = Summaries.Single(summary => summary.WorkoutTemplate == wt);

                SelectedSummary = summaryToSelect;

                await Task.Delay(1);
                // Opens the template in therapist mode with the summary's preplay duration.
                WorkoutTemplateModel workoutTemplateModel
                = new WorkoutTemplateModel(
                          wt
                        , this.Model.PatientPanelInstance
                        , UserType.Therapist
                        , ""
                        , summaryToSelect.PreplayDuration
                );
                // The navigation is awaited until the preview returns; setting the same summary
                // again then re-raises SelectedSummary and IsAnySummarySelected.
                await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", workoutTemplateModel, WorkoutTemplateVisualStates.PreviewState.ToString(), this.Key);

                SelectedSummary = summaryToSelect;
            });
            FinishCommand = new RelayCommand(async () =>
            {
                // Needs a selected summary, since SelectedSummary is dereferenced directly; an
                // unavailable template leaves the screen as it is.
                if (SelectedSummary.WorkoutTemplate.IsAvailable)
                {
                    Model.ChosenWorkoutTemplate = SelectedSummary.WorkoutTemplate;
                    Model.PreplayDuration = SelectedSummary.PreplayDuration;
                    await navigationService.GoBack(Key);
                }
            });

        }

        /// <summary>
        /// Requests days from N minus one days ago up to now: with N = 30 the start is 29 days
        /// back, so today counts as one of the 30 days.
        /// </summary>
        private async Task loadSummaries(SummaryTimeSpan summaryTimeSpan)
        {
            // Starts empty so that, if the service call fails, the finally block refreshes with
            // nothing.
            IEnumerable<WorkoutDay> workoutDays = new List<WorkoutDay>();
            IsBusy = true;
            try
            {
                workoutDays = await therapistService.GetPatientWorkoutDays(
                    Model.Patient.ID,
                    new System.Collections.ObjectModel.ObservableCollection<Note>(),
                    DateTime.Now.AddDays(-summaryTimeSpan.NumberOfDays + 1),
                    DateTime.Now);
            }
            catch
            {
                // Unflagging the span leaves SelectedTimeSpan null until another span is loaded;
                // the return below still runs the finally block.
                summaryTimeSpan.IsSelected = false;
                return;
            }
            finally
            {
                // Runs on success and failure alike, so a failed load shows an empty list.
                refreshSummaries(workoutDays);
                IsBusy = false;
            }
        }
        /// <summary>
        /// Clears any selection left from an earlier visit, then flags the 30-day span; Single
        /// requires exactly one 30-day entry.
        /// </summary>
        private void resetTimeSpans()
        {
            if (SelectedTimeSpan != null)
            {
                SelectedTimeSpan.IsSelected = false;
            }
            TimeSpans.Single(ts => ts.NumberOfDays == 30).IsSelected = true;
        }

        /// <summary>
        /// Each group is non-empty, so First and Average are defined. The first workout's template
        /// stands for the group. Ordering puts available templates first, then the latest run, then
        /// the number of runs, then average completeness; two available templates last run on the
        /// same day are ordered by run count, three before two.
        /// </summary>
        private void refreshSummaries(IEnumerable<WorkoutDay> workoutDays)
        {
            Summaries
                = workoutDays
                .SelectMany(wDay => wDay.Workouts)
                .GroupBy(workout => workout.WorkoutTemplate.Hash)
                .Select((group) => new WorkoutTemplateSummary(
                            group.First().WorkoutTemplate,
                            group,
                            Model.PatientPanelInstance))
                .OrderByDescending(summary => summary.WorkoutTemplate.IsAvailable)
                .ThenByDescending(summary => summary.Executions.First().DateInCalendar)
                .ThenByDescending(summary => summary.Executions.Count())
                .ThenByDescending(summary => summary.Executions.Average(execution => execution.Completeness))
                .ToList();
        }
        #endregion




        #region IViewModel Members
        /// <summary>
        /// Explicit interface members forward to the base class implementations.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }
        NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }
        #endregion
    }
}
