/*
 * Drives a therapist's patient list screen. It keeps a backing list of light patient records and
 * exposes a filtered, sorted copy of it. When an entry is selected, it loads the full patient plus
 * alerts, therapist tasks, notes and a window of workout days. Selection goes through
 * SelectedPatientLight, whose setter puts SelectedPatient into a loading state and starts
 * LoadPatientDetailsMethod; that method fetches and caches the patient, merges the fresh list
 * entry back in, then refreshes tasks, notes and workout days in that order. Many commands
 * navigate to another view, await its return, then reload part of the selected patient or reselect
 * the same entry without a reload, while _doNotUpdatePatientOnLoad stops OnLoadCommand from
 * reloading once after such a return. Nested classes run the multi-step start-workout flows from a
 * busy screen and resolve a patient's research membership and next research task.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using ClosedXML.Excel;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Implements IViewModel explicitly near the end by forwarding navigation callbacks and the
    /// navigation key to BaseViewModel, so the navigation service can drive this screen like any
    /// other view model.
    /// </summary>
    public class PatientsViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// All services are injected by the full constructor. The parameterless constructor sets
        /// only dialogService, so therapistService and the others stay null there; IsServerOnline
        /// and the load and refresh methods test therapistService for null before using it.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private ISharedService sharedService;
        private ISettingsService settingsService;
        private ITrainingRoomService trainingRoomService;
        private ITradeService tradeService;
        private bool _isBusy;
        private bool _isLoadingWorkoutDays;
        private bool _isLoadingNotes;
        private bool _isLoadingTherapistTasks;
        private bool _isLoadingTherapistTaskView;
        private bool _isLoadingPatient;
        /// <summary>
        /// Set around actions that navigate away or call the server, so the view can show progress
        /// while the command's awaited work runs.
        /// </summary>
        private bool _isWaitingForActionResult;
        private bool _isShowingAllPatients;

        /// <summary>
        /// Bullet list of alert lines built by getPatientAlerts for the current list entry; cleared
        /// to an empty string whenever a new patient starts loading.
        /// </summary>
        private string _alertsAboutSelectedPatient;


        /// <summary>
        /// _selectedPatientLight is the list entry the user picked, and _selectedPatient is the
        /// full record loaded for it. While a load is in flight the two can hold different IDs,
        /// which is why several commands compare SelectedPatient.ID with SelectedPatientLight.ID
        /// before acting.
        /// </summary>
        private PatientLight _selectedPatientLight;
        private Patient _selectedPatient;
        private Note _selectedNote;
        private ObservableCollection<WorkoutDay> _selectedPatientWorkoutDays;
        private ObservableCollection<TherapistTask> _selectedPatientTherapistsTasks;
        private ObservableCollection<Note> _notesAboutSelectedPatient;

        private string _filter;

        /// <summary>
        /// One-shot flag. Commands set it before navigating to a child view; when this view loads
        /// again, OnLoadCommand sees it, skips re-selecting and reloading the patient, and clears
        /// it. A command that sets it and then does not navigate leaves it set until the next load
        /// consumes it.
        /// </summary>
        private bool _doNotUpdatePatientOnLoad;
        /// <summary>
        /// Backs IsIncludingSuspendedPatients and is passed to GetPatientLights on every reload of
        /// the list.
        /// </summary>
        private bool _showSuspendedPatients;

        /// <summary>
        /// Unfiltered, unsorted backing list. Everything that adds, removes or flags entries works
        /// on this list; the public Patients property only ever returns a filtered and sorted copy
        /// of it.
        /// </summary>
        private ObservableCollection<PatientLight> _patients;

        /// <summary>
        /// Builds a populated instance without services. It resolves only the dialog service from
        /// InstanceFactory, fills the view model through SetView_Default, and raises change
        /// notifications so bound views pick up the initial values. It neither creates the commands
        /// nor calls RegisterMe.
        /// </summary>
        public PatientsViewModel()
        {

            dialogService = InstanceFactory.GetInstance<IDialogService>();
            SetView_Default();
            RaisePropertyChanged("SelectedPatientLight");
            RaisePropertyChanged("SelectedPatient");
            RaisePropertyChanged("Patients");
            IsBusy = false;
        }
        /// <summary>
        /// Fills the list with four fixed patients, one of them suspended and one whose home
        /// therapy end date lies 30 days in the past. It also builds alert text from two dictionary
        /// keys, a single note, and a day-by-day workout calendar around today.
        /// </summary>
        private void SetView_Default()
        {
            // general Test -Workoutday, Note, TherapistTask

            _patients = new ObservableCollection<PatientLight>
                {
                    new PatientLight { FirstName = "Joe", LastName = "Zoe", LastWorkoutTime = DateTime.Now.AddDays(-5),HomeTherapyActiveTo=DateTime.Now.AddDays(30), IsFlagged = false, ID = "jz",ActiveTherapistTasks=new ObservableCollection<long>()},
                    new PatientLight { FirstName = "Bob", LastName = "Smith", LastWorkoutTime = DateTime.Now.AddDays(-5) ,HomeTherapyActiveTo=DateTime.Now.AddDays(40), ID = "@bs",ActiveTherapistTasks=new ObservableCollection<long>()},
                    new PatientLight { FirstName = "Joshua", LastName = "Levinsky", LastWorkoutTime = DateTime.Now.AddDays(-5),HomeTherapyActiveTo=DateTime.Now.AddDays(60), ID = "jl", IsSuspended = true,ActiveTherapistTasks=new ObservableCollection<long>()},
                    new PatientLight { FirstName = "Michael", LastName = "Anderson", LastWorkoutTime = DateTime.Now.AddDays(-5) ,HomeTherapyActiveTo=DateTime.Now.AddDays(-30), ID = "mj",ActiveTherapistTasks=new ObservableCollection<long>()},
                };

            Filter = "";
            // Patients returns the filtered and sorted copy, so this picks the fourth entry in
            // display order, which need not be the fourth entry in the literal list above.
            _selectedPatientLight = Patients[3];
            _selectedPatient = new Patient
            {
                IsSelected = true,
            };
            AlertsAboutSelectedPatient = "• " + dialogService.GetText("noActivityRecently") + "\n" +
                                         "• " + dialogService.GetText("unreadMail");
            NotesAboutSelectedPatient = new ObservableCollection<Note> { Note.FakeNote(((ILanguageService)dialogService).GetText("sampleNote", dialogService.LanguageId)) };
            ObservableCollection<WorkoutDay> workoutDays = new ObservableCollection<WorkoutDay>();
            // Creates 38 consecutive days, from 30 days ago to 7 days ahead. Take(30) in
            // SelectedPatientRecent30WorkoutDays then covers days -30 to -1, and Skip(30).Take(7)
            // covers days 0 to 6.
            for (int i = -30; i <= 7; i++)
            {
                DateTime newDate = DateTime.Now.Date.AddDays(i);

                workoutDays.Add(new WorkoutDay
                {
                    Workouts = new ObservableCollection<Workout>(),
                    Date = newDate
                });

                // C# remainder keeps the sign of the dividend, so negative multiples of 3 also
                // give 0. Workouts therefore land on days -30, -27 … 0, 3 and 6, which is 13 days
                // in all.
                if (i % 3 == 0)
                {
                    Workout workout = new Workout { TimePlanned = newDate.Ticks };
                    // Only days -30, -27 and -24 pass this test, so three of the 13 workouts get a
                    // finish time equal to their planned time and count as done on the same day.
                    if (i < -22)
                        workout.TimeFinished = newDate.Ticks;

                    workoutDays.Last().Workouts.Add(workout);
                }
            }
            SelectedPatientWorkoutDays = workoutDays;

        }

        private void SetView_FakePatientsViewModelSimple()
        {
            SetView_Default();
        }

        /// <summary>
        /// Production constructor. It stores the injected services, then creates every command
        /// through initializeCommands before calling RegisterMe, so the commands exist once the
        /// instance is registered.
        /// </summary>
        public PatientsViewModel(INavigationService navigationService, IDialogService dialogService,
            ISharedService sharedService, ISettingsService settingsService,
            ITherapistService therapistService, ITrainingRoomService trainingRoomService, ITradeService tradeService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.sharedService = sharedService;
            this.settingsService = settingsService;
            this.therapistService = therapistService;
            this.trainingRoomService = trainingRoomService;
            this.tradeService = tradeService;


            initializeCommands();
            RegisterMe(this);
        }

        /// <summary>
        /// Builds an instance with exactly one selected patient and one note. The parameterless
        /// constructor runs SetView_Default first, and the object initializer then replaces its
        /// Patients list.
        /// </summary>
        public static PatientsViewModel GetViewmodelWithOnePatientWithNote()
        {
            PatientsViewModel pvm = new PatientsViewModel
            {
                Patients = new ObservableCollection<PatientLight>
                {
                    new PatientLight { FirstName = "John", LastName = "Smith", IsSelected = true }
                }
            };
            // Assigns the backing fields directly rather than through the setters, so no detail
            // load starts; the RaisePropertyChanged calls below notify bindings by hand.
            pvm._selectedPatientLight = pvm.Patients[0];
            pvm._selectedPatient = new Patient
            {
                IsSelected = true
            };
            pvm.NotesAboutSelectedPatient = new ObservableCollection<Note>
                {
                    new Note{ Created=DateTime.Now, Text="Very important note about patient", AuthorFirstName="Bob", AuthorLastName="Doe", LastUpdate=DateTime.Now, IsSelected=true}
                };
            pvm.RaisePropertyChanged("SelectedPatientLight");
            pvm.RaisePropertyChanged("SelectedPatient");
            pvm.RaisePropertyChanged("Patients");
            return pvm;
        }

        /// <summary>
        /// Created on first use around LoadPatientDetailsMethod. Each RunTask hands the method a
        /// CancellationToken, which the method checks after its server calls before it touches the
        /// selection.
        /// </summary>
        private SelfCancellingAsyncTaskWrapper<Task> loadPatientDetails;
        private SelfCancellingAsyncTaskWrapper<Task> LoadPatientDetails
        {
            get { return loadPatientDetails ?? (loadPatientDetails = new SelfCancellingAsyncTaskWrapper<Task>(LoadPatientDetailsMethod)); }
        }

        /// <summary>
        /// Same lazy pattern for loadPatientsMethod. Initialize, the show-all and show-mine
        /// commands and RefreshPatientsCommand all start list reloads through this one instance.
        /// </summary>
        private SelfCancellingAsyncTaskWrapper<Task> loadPatients;

        private SelfCancellingAsyncTaskWrapper<Task> LoadPatients
        {
            get { return loadPatients ?? (loadPatients = new SelfCancellingAsyncTaskWrapper<Task>(loadPatientsMethod)); }
        }

        #region Interface implementations

        public string Title
        {
            get { return ""; }
        }
        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand OnLoadCommand { get; set; }

        public RelayCommand FilterPatientsCommand { get; set; }
        public RelayCommand RemoveSelectionsOnChangeCommand { get; set; }

        public RelayCommand AddConnectionToExistingPatientCommand { get; set; }

        public RelayCommand AddPatientCommand { get; set; }

        public RelayCommand DismissFlagCommand { get; set; }

        public RelayCommand<TherapistTask> RunTherapistTaskCommand { get; set; }

        public RelayCommand RemoveNoteCommand { get; set; }
        public RelayCommand EditNoteCommand { get; set; }
        public RelayCommand AddNoteCommand { get; set; }

        public RelayCommand<WorkoutDay> GoToCalendar { get; set; }

        public RelayCommand StartWorkoutCommand { get; set; }

        public RelayCommand StartMostRecentWorkoutCommand { get; set; }

        public RelayCommand ScheduleWorkoutCommand { get; set; }

        public RelayCommand ScheduleTrainingPlanCommand { get; set; }

        public RelayCommand RestorePatientCommand { get; set; }

        public RelayCommand SuspendPatientCommand { get; set; }

        public RelayCommand EditPatientCommand { get; set; }

        public RelayCommand ConvertPatientCommand { get; set; }

        public RelayCommand CollectAgreementsCommand { get; set; }

        public RelayCommand AssignSmartcardToPatientCommand { get; set; }

        public RelayCommand GoToCalendarCommand { get; set; }

        public RelayCommand GoToReportsCommand { get; set; }

        public RelayCommand GoToMessagesCommand { get; set; }

        public RelayCommand GoToHomeSubscriptionCommand { get; set; }

        public RelayCommand ShowAllPatientsCommand { get; set; }

        public RelayCommand ShowMyPatientsCommand { get; set; }

        public RelayCommand RefreshPatientsCommand { get; set; }


        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }


        public bool IsWaitingForActionResult
        {
            get { return _isWaitingForActionResult; }
            set
            {
                _isWaitingForActionResult = value;
                RaisePropertyChanged("IsWaitingForActionResult");
            }
        }

        /// <summary>
        /// Setting this reloads the whole list through RefreshPatientsCommand, and
        /// loadPatientsMethod reads _showSuspendedPatients, so the field must be assigned before
        /// the command runs. RefreshPatientsCommand is created only in initializeCommands.
        /// </summary>
        public bool IsIncludingSuspendedPatients
        {
            get { return _showSuspendedPatients; }
            set
            {
                _showSuspendedPatients = value;
                RefreshPatientsCommand.Execute(null);
                RaisePropertyChanged("IsIncludingSuspendedPatients");
            }
        }

        /// <summary>
        /// Also raises ArePatientButtonsVisible, because the action buttons are hidden while a
        /// patient's details are loading.
        /// </summary>
        public bool IsLoadingPatient
        {
            get { return _isLoadingPatient; }
            set
            {
                _isLoadingPatient = value;
                RaisePropertyChanged("IsLoadingPatient");
                RaisePropertyChanged("ArePatientButtonsVisible");
            }
        }

        public bool IsLoadingTherapistTasks
        {
            get { return _isLoadingTherapistTasks; }
            set
            {
                _isLoadingTherapistTasks = value;
                RaisePropertyChanged("IsLoadingTherapistTasks");
                RaisePropertyChanged("HideTaskFeed");
            }
        }
        public bool IsLoadingTherapistTaskView
        {
            get
            {
                return _isLoadingTherapistTaskView;
            }
            set
            {
                _isLoadingTherapistTaskView = value;
                RaisePropertyChanged("IsLoadingTherapistTaskView");
            }
        }
        public bool IsLoadingNotes
        {
            get { return _isLoadingNotes; }
            set
            {
                _isLoadingNotes = value;
                RaisePropertyChanged("IsLoadingNotes");
            }
        }
        
        public bool IsLoadingWorkoutDays
        {
            get { return _isLoadingWorkoutDays; }
            set
            {
                _isLoadingWorkoutDays = value;
                RaisePropertyChanged("IsLoadingWorkoutDays");
            }
        }

        /// <summary>
        /// Reports true when no therapist service is present, so an instance built without services
        /// behaves as if it were online.
        /// </summary>
        public bool IsServerOnline
        {
            get { return therapistService == null || therapistService.IsServerOnline; }
        }

        /// <summary>
        /// Local-only patients can be edited only while the service reports the offline server, and
        /// other patients only while it reports the online one. With no full patient loaded, the
        /// answer is false.
        /// </summary>
        public bool IsConnectedToMatchingServer
        {
            get
            {
                if (SelectedPatient == null) return false;

                if (SelectedPatientLight.IsLocalOnly == false) return therapistService.IsServerOnline;
                else return therapistService.IsServerOffline;
            }
        }

        /// <summary>
        /// Conversion is offered only for a loaded patient that exists locally, and only while the
        /// server is online.
        /// </summary>
        public bool IsPatientConvertible
        {
            get
            {
                if (SelectedPatient != null && SelectedPatient.IsLocalOnly && IsServerOnline)
                    return true;
                else
                    return false;
            }
        }

        public bool PatientNeedsAgreementsCollection
        {
            get
            {
                if (SelectedPatient != null && SelectedPatient.AnyAcceptanceNeedsUpdating)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Each read rebuilds a new collection: the backing list is filtered by the current Filter
        /// text, then sorted. Objects inside are shared with _patients, but the collection instance
        /// differs on every read, so bindings see a fresh list after each Patients change
        /// notification.
        /// </summary>
        public ObservableCollection<PatientLight> Patients
        {
            get
            {
                if (_patients == null)
                    _patients = new ObservableCollection<PatientLight>();
                var filteredPatients = filterPatients(_patients.ToList());
                return sortPatients(filteredPatients);
            }
            set
            {
                _patients = value;
                RaisePropertyChanged("Patients");
            }
        }

        /// <summary>
        /// Assigning a different entry drops the full patient into the loading state when the IDs
        /// no longer match, then starts a detail load. Code that only needs to mark an entry as
        /// selected without reloading uses LazySelectPatientOnList instead.
        /// </summary>
        public PatientLight SelectedPatientLight
        {
            get
            {
                return _selectedPatientLight;
            }
            set
            {
                _selectedPatientLight = value;
                RaisePropertyChanged("SelectedPatientLight");
                RaisePropertyChanged("IsAnyPatientSelected");
                RaisePropertyChanged("ArePatientButtonsVisible");

                // Keeps the loaded Patient only if it belongs to the newly selected entry.
                // Assigning null does not clear _selectedPatient (see the SelectedPatient setter);
                // it only switches IsLoadingPatient on.
                if (_selectedPatientLight == null || _selectedPatient == null || _selectedPatientLight.ID != _selectedPatient.ID)
                    SelectedPatient = null;

                // Even reselecting the same ID runs a full detail load; setting null only clears
                // the selection.
                if (_selectedPatientLight != null)
                    LoadPatientDetails.RunTask();
            }
        }
        /// <summary>
        /// Null is treated as "loading" rather than "no patient": the old object is kept and
        /// IsLoadingPatient becomes true. To really clear it, ClearSelectedPatientOnException
        /// writes null to the backing field first.
        /// </summary>
        public Patient SelectedPatient
        {
            get { return _selectedPatient; }
            set
            {
                if (value == null)
                {
                    IsLoadingPatient = true;
                    return;
                }

                // A non-null value ends the loading state and refreshes every property derived
                // from the full patient.
                _selectedPatient = value;
                RaisePropertyChanged("SelectedPatient");
                RaisePropertyChanged("AreThereAnyNotes");
                RaisePropertyChanged("IsPatientConvertible");
                RaisePropertyChanged("PatientNeedsAgreementsCollection");

                IsLoadingPatient = false;
            }
        }

        public string AlertsAboutSelectedPatient
        {
            get { return _alertsAboutSelectedPatient; }
            set
            {
                _alertsAboutSelectedPatient = value;
                RaisePropertyChanged("AlertsAboutSelectedPatient");
            }

        }

        public ObservableCollection<TherapistTask> SelectedPatientTherapistsTasks
        {
            get { return _selectedPatientTherapistsTasks ?? (_selectedPatientTherapistsTasks = new ObservableCollection<TherapistTask>()); }
            set
            {
                _selectedPatientTherapistsTasks = value;
                RaisePropertyChanged("SelectedPatientTherapistsTasks");
            }
        }
        public ObservableCollection<Note> NotesAboutSelectedPatient
        {
            get { return _notesAboutSelectedPatient ?? (_notesAboutSelectedPatient = new ObservableCollection<Note>()); }
            set
            {
                _notesAboutSelectedPatient = value;
                RaisePropertyChanged("NotesAboutSelectedPatient");
                RaisePropertyChanged("AreThereAnyNotes");
            }
        }
        /// <summary>
        /// The setter also notifies the three windows computed from this list, because they are
        /// derived on each read and have no storage of their own.
        /// </summary>
        public ObservableCollection<WorkoutDay> SelectedPatientWorkoutDays
        {
            get { return _selectedPatientWorkoutDays ?? (_selectedPatientWorkoutDays = new ObservableCollection<WorkoutDay>()); }
            set
            {
                _selectedPatientWorkoutDays = value;
                RaisePropertyChanged("SelectedPatientWorkoutDays");
                RaisePropertyChanged("SelectedPatientRecent30WorkoutDays");
                RaisePropertyChanged("SelectedPatientRecent30WorkoutDaysWithWorkoutsCompleted");
                RaisePropertyChanged("SelectedPatientNext7WorkoutDays");
            }
        }

        /// <summary>
        /// First 30 entries. RefreshSelectedPatientWorkoutDays asks for Today-29 through Today+7,
        /// so when the list holds one entry per date in order, these are the 30 days ending today.
        /// </summary>
        public ObservableCollection<WorkoutDay> SelectedPatientRecent30WorkoutDays
        {
            get
            {
                return new ObservableCollection<WorkoutDay>(SelectedPatientWorkoutDays.Take(30));
            }
        }

        /// <summary>
        /// Builds a view of the same 30 days in which each day lists the workouts finished on it
        /// rather than the workouts planned for it. A workout planned on the 3rd and finished on
        /// the 5th shows under the 5th.
        /// </summary>
        public ObservableCollection<WorkoutDay> SelectedPatientRecent30WorkoutDaysWithWorkoutsCompleted
        {
            get
            {
                ObservableCollection<WorkoutDay> recentWorkouts = new ObservableCollection<WorkoutDay>();

                // Make copy of day but without any workouts list items
                ObservableCollection<WorkoutDay> spwds = SelectedPatientRecent30WorkoutDays;

                foreach (WorkoutDay sd in spwds)
                {
                    WorkoutDay clonedWorkoutDay = new WorkoutDay { Notes = sd.Notes, Date = sd.Date, Workouts = new ObservableCollection<Workout>() };
                    recentWorkouts.Add(clonedWorkoutDay);
                }

                // Second pass over the originals. Finished workouts are matched to the cloned day
                // by finish date; if that date falls outside the 30-day window, FirstOrDefault
                // yields null and the workout is dropped.
                foreach (WorkoutDay sd in spwds)
                {
                    foreach (Workout w in sd.Workouts)
                    {
                        if (w.IsFinished)
                        {
                            DateTime dt = new DateTime(w.TimeFinished);
                            recentWorkouts.FirstOrDefault(rw => rw.Date == dt.Date)?.Workouts.Add(w);
                        }
                    }
                }
                return recentWorkouts;
            }
        }
        /// <summary>
        /// Skips the 30 past days and takes the next 7. With the fetched range Today-29..Today+7,
        /// that is tomorrow onwards, and the last day (Today+7) is left out.
        /// </summary>
        public ObservableCollection<WorkoutDay> SelectedPatientNext7WorkoutDays
        {
            get
            {
                return new ObservableCollection<WorkoutDay>(SelectedPatientWorkoutDays.Skip(30).Take(7));
            }
        }

        public Note SelectedNote
        {
            get
            {
                return _selectedNote;
            }
            set
            {
                _selectedNote = value;
                RaisePropertyChanged("SelectedNote");
                RaisePropertyChanged("IsAnyNoteSelected");
            }
        }

        /// <summary>
        /// The getter turns null into an empty string, which filterPatients and
        /// IsPatientCoveredByActualFilter rely on when they lowercase it. The setter does not raise
        /// Patients; callers that need the list refiltered raise it themselves.
        /// </summary>
        public string Filter
        {
            get { return _filter ?? (_filter = string.Empty); }
            set
            {
                _filter = value;
                RaisePropertyChanged("Filter");
                RaisePropertyChanged("IsAnyFilterOn");
            }
        }

        public bool IsAnyFilterOn
        {
            get
            {
                return _filter == string.Empty;
            }
        }

        /// <summary>
        /// The buttons need a chosen list entry and a finished detail load; IsLoadingPatient and
        /// SelectedPatientLight both raise this so the view stays in step.
        /// </summary>
        public bool ArePatientButtonsVisible
        {
            get
            {
                return IsAnyPatientSelected && !IsLoadingPatient;
            }
        }

        public bool IsAnyPatientSelected
        {
            get
            {
                if (SelectedPatientLight == null) return false;
                else return true;
            }
        }

        /// <summary>
        /// Not raised by the SelectedPatientWorkoutDays setter; RefreshSelectedPatientWorkoutDays
        /// raises it explicitly after each reload.
        /// </summary>
        public bool HasPatientAnyWorkoutScheduledOrDone
        {
            get { return SelectedPatientWorkoutDays.Any(x => x.IsAnyWorkoutScheduled || x.IsAnyWorkoutFinished); }
        }

        /// <summary>
        /// The task feed is hidden while tasks load and when the loaded list is empty, so an empty
        /// feed never flashes during a refresh.
        /// </summary>
        public bool HideTaskFeed { get { return NoTherapistTasks || IsLoadingTherapistTasks; } }

        public bool NoTherapistTasks
        {
            get { return !SelectedPatientTherapistsTasks.Any(); }
        }

        public bool AreThereAnyNotes
        {
            get { return NotesAboutSelectedPatient.Any(); }
        }

        public bool IsAnyNoteSelected
        {
            get
            {
                return SelectedNote != null;
            }
        }

        /// <summary>
        /// Persists the choice under the "ShowAllPatients" user setting for the logged-in
        /// therapist, as bool.ToString text, which Convert.ToBoolean in Initialize reads back.
        /// </summary>
        public bool IsShowingAllPatients
        {
            get { return _isShowingAllPatients; }
            set
            {
                _isShowingAllPatients = value;
                settingsService?.SetUserSettingByName(therapistService.LoggedInTherapist.ID, "ShowAllPatients", _isShowingAllPatients.ToString());
                RaisePropertyChanged("IsShowingAllPatients");
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Restores the show-all mode from user settings, defaulting to "true" when no value is
        /// stored, then loads the list only when the backing list is empty. Later initializations
        /// keep the loaded list and selection.
        /// </summary>
        public new void Initialize(object p, string visualStateName = null)
        {
            IsShowingAllPatients = Convert.ToBoolean(settingsService.GetUserSettingByName(therapistService.LoggedInTherapist.ID, "ShowAllPatients", "true"));

            if (_patients == null || _patients.Count == 0)
                LoadPatients.RunTask();
        }

        /// <summary>
        /// Creates every command. Most async lambdas capture SelectedPatientLight or
        /// SelectedPatient into locals before awaiting navigation, because the selection can change
        /// while another view is open.
        /// </summary>
        private void initializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // Runs each time the view loads. Unless a command has just returned from a child view,
            // it re-runs the filtering with a full reload of the selected patient; it always
            // consumes the one-shot flag.
            OnLoadCommand = new RelayCommand(() =>
            {
                if (!_doNotUpdatePatientOnLoad)
                {
                    RaisePatientsFiltering(false);
                }

                _doNotUpdatePatientOnLoad = false;
            });

            FilterPatientsCommand = new RelayCommand(() =>
            {
                RaisePatientsFiltering(true);
            });

            // Clears the IsSelected mark on every other backing-list entry, including ones hidden
            // by the filter, so only the current patient stays marked. RaisePatientsFiltering
            // falls back to that mark when nothing else is selected.
            RemoveSelectionsOnChangeCommand = new RelayCommand(() =>
            {
                if (SelectedPatientLight != null)
                    _patients.Where(p => p.ID != SelectedPatientLight.ID).ForEach(pp => pp.IsSelected = false);
            });

            // The flag is set before AddNewPatient navigates away, so the return to this view does
            // not reload the patient that AddNewPatient selects itself.
            AddPatientCommand = new RelayCommand(async () =>
            {
                IsWaitingForActionResult = true;
                try
                {
                    _doNotUpdatePatientOnLoad = true;
                    await AddNewPatient();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "APC");
                }
                IsWaitingForActionResult = false;
            });

            // Connecting to an existing patient needs the online server; clearing the selection
            // first keeps the previous patient's details from showing while the connection view is
            // open.
            AddConnectionToExistingPatientCommand = new RelayCommand(async () =>
            {
                if (!therapistService.IsServerOnline)
                {
                    await dialogService.ShowMessage("couldNotConnectToTheInternet.PleaseCheckYourInternetConnection", "info", true);
                    return;
                }
                SelectedPatientLight = null;
                await addExistingPatient();
                IsWaitingForActionResult = false;
            });

            // The list entry is captured first so the reselect applies to the same patient even if
            // the selection changes during the call. On a service error the flag stays set
            // locally; on success it is cleared and the dismissal time is stamped in local time.
            DismissFlagCommand = new RelayCommand(async () =>
            {
                IsLoadingPatient = true;
                IsBusy = true;
                PatientLight pl = SelectedPatientLight;
                try
                {
                    await therapistService.DismissFlag(pl.ID, DateTime.UtcNow);
                }
                catch (EvvanorException)
                {
                    IsLoadingPatient = false;
                    IsBusy = false;
                    return;
                }

                pl.IsFlagged = false;
                pl.FlagDismissedTime = DateTime.Now;
                ReselectPatientOnList(pl);
                IsLoadingPatient = false;
                IsBusy = false;
            });

            // A task that the service reports as already finished is treated as done and falls
            // through to the refresh; other failures of SharedMethods.RunTherapistTask are not
            // caught here, so the refresh runs only after a run that did not throw.
            RunTherapistTaskCommand = new RelayCommand<TherapistTask>(async (task) =>
            {
                if (task != null)
                {
                    try
                    {
                        IsLoadingTherapistTaskView = true;
                        await SharedMethods.RunTherapistTask(task, Key);
                    }
                    catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.TaskAlreadyFinished)
                    {
                        // Nothing to do, the list of tasks is refreshed below
                    }
                    finally
                    {
                        IsLoadingTherapistTaskView = false;
                    }
                    await RefreshSelectedPatientTherapistTasks();
                }
            });

            RemoveNoteCommand = new RelayCommand(async () =>
            {
                if (SelectedNote != null)
                {
                    if (await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedNote?",
                        string.Empty, SelectedNote.Text) == DialogResponse.No) return;

                    // The position is recorded before removal so the selection can move to a
                    // neighbouring note afterwards.
                    int selectedNoteIndex = NotesAboutSelectedPatient.IndexOf(SelectedNote);


                    try
                    {
                        // The service call and the local removal share one try block, so a failed
                        // server removal leaves the collection and selection unchanged.
                        await therapistService.RemoveNote(SelectedPatient.ID, SelectedNote);
                        NotesAboutSelectedPatient.Remove(SelectedNote);
                    }
                    catch (EvvanorException)
                    {
                        return;
                    }
                    // Picks the note that slid into the removed position, or the previous one when
                    // the last note went. With three notes, removing index 2 leaves two, so index
                    // 1 is selected; removing index 0 selects the former second note.
                    if (NotesAboutSelectedPatient.Any() == false)
                        SelectedNote = null;
                    else if (NotesAboutSelectedPatient.Count() <= selectedNoteIndex)
                        SelectedNote = NotesAboutSelectedPatient[selectedNoteIndex - 1];
                    else
                        SelectedNote = NotesAboutSelectedPatient[selectedNoteIndex];
                }
            });

            EditNoteCommand = new RelayCommand(async () =>
            {
                IsLoadingNotes = true;
                _doNotUpdatePatientOnLoad = true;
                await editNote(SelectedNote);
                IsLoadingNotes = false;
            });

            // The note model is pre-filled with the logged-in therapist as author. A note is
            // committed only when the note view returns one; the list is then reloaded from the
            // service and the first note is selected.
            AddNoteCommand = new RelayCommand(async () =>
            {
                IsLoadingNotes = true;
                if (SelectedPatient != null)
                {
                    AddNoteModel model = new AddNoteModel()
                    {
                        AuthorFirstName = therapistService.LoggedInTherapist.FirstName,
                        AuthorLastName = therapistService.LoggedInTherapist.LastName,
                        UserType = UserType.Therapist
                    };
                    _doNotUpdatePatientOnLoad = true;
                    await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, Key);
                    if (model.Note != null)
                    {
                        try
                        {
                            await therapistService.CommitNote(SelectedPatient.ID, model.Note);
                        }
                        catch (EvvanorException)
                        {
                            IsLoadingNotes = false;
                            return;
                        }
                        await RefreshSelectedPatientNotes();
                        SelectedNote = NotesAboutSelectedPatient.FirstOrDefault();
                    }
                }
                IsLoadingNotes = false;
            });

            // Marks in the calendar every distinct date touched by the clicked day's workouts:
            // each planned date and, for finished ones, the finish date. A workout planned Monday
            // and finished Tuesday selects both days. Workout days are reloaded after the calendar
            // closes.
            GoToCalendar = new RelayCommand<WorkoutDay>(async (workoutDay) =>
            {
                PatientCalendarModel model = new PatientCalendarModel(SelectedPatientLight, NotesAboutSelectedPatient);

                foreach (Workout workout in workoutDay.Workouts)
                {
                    DateTime wd = new DateTime(workout.TimePlanned).Date;
                    if (!model.DatesToSelect.Contains(wd))
                        model.DatesToSelect.Add(wd);

                    if (workout.IsFinished)
                    {
                        DateTime wf = new DateTime(workout.TimeFinished).Date;
                        if (!model.DatesToSelect.Contains(wf))
                            model.DatesToSelect.Add(wf);
                    }
                }

                await navigationService.AwaitableNavigate("Views/PatientCalendarView.xaml", model, Key);
                await RefreshSelectedPatientWorkoutDays();
            });

            GoToMessagesCommand = new RelayCommand(async () =>
            {
                MessagesModel model = new MessagesModel(SelectedPatientLight);
                await navigationService.AwaitableNavigate("Views/MessagesView.xaml", model, Key);
            });

            // Both selections are captured before navigating. After the transfer view closes, the
            // home therapy end date is recomputed from the model's patient for the therapist's
            // superior, and the alert text is rebuilt from it, because getPatientAlerts checks the
            // home therapy alert.
            GoToHomeSubscriptionCommand = new RelayCommand(async () =>
            {
                var patient = SelectedPatient;
                var patientLight = SelectedPatientLight;
                if (patient == null) return;

                var model = new TransferHomeSubscriptionModel(patient, therapistService.LoggedInTherapist);
                _doNotUpdatePatientOnLoad = true;
                await navigationService.AwaitableNavigate("Views/TransferHomeSubscriptionView.xaml", model, Key);
                patientLight.HomeTherapyActiveTo = model.CurrentPatient.GetHomeTherapyActiveTo(therapistService.LoggedInTherapist.Superior.ID);
                AlertsAboutSelectedPatient = getPatientAlerts(patientLight);
                RaisePropertyChanged("SelectedPatient");
                ReselectPatientOnList(patientLight);
            });

            // The whole start flow runs inside BusyView through StartWorkoutActionWrapper; the
            // finally block resets the waiting flag even if navigation throws.
            StartWorkoutCommand = new RelayCommand(async () =>
            {
                IsWaitingForActionResult = true;
                try
                {
                    await navigationService.AwaitableNavigate("Views/BusyView.xaml", new BusyModel()
                    {
                        BusyAction = new StartWorkoutActionWrapper(SelectedPatientLight, Key)
                    }, Key);
                }
                finally
                {
                    IsWaitingForActionResult = false;
                }

            });

            StartMostRecentWorkoutCommand = new RelayCommand(async () =>
            {
                IsWaitingForActionResult = true;
                try
                {
                    await RefreshSelectedPatientWorkoutDays();
                    // Workout days are refreshed first, then the finished workout with the latest
                    // finish time within the first 30 days is chosen. If none exists, a "no
                    // activity" message is shown instead of starting anything.
                    Workout workout = SelectedPatientRecent30WorkoutDays
                                                            .SelectMany(wd => wd.Workouts.Where(w => w.IsFinished))
                                                            .OrderByDescending(w => w.TimeFinished).FirstOrDefault();
                    if (workout == null)
                    {
                        await dialogService.ShowMessage("noActivityRecently", "", true);
                        return;
                    }
                    await navigationService.AwaitableNavigate("Views/BusyView.xaml", new BusyModel()
                    {
                        BusyAction = new StartMostRecentWorkoutActionWrapper(SelectedPatientLight, workout, Key)
                    }, Key);
                }
                catch (EvvanorException) { return; }
                finally
                {
                    IsWaitingForActionResult = false;
                }

            });

            ScheduleWorkoutCommand = new RelayCommand(async () =>
            {
                PatientCalendarModel model = new PatientCalendarModel(SelectedPatientLight, NotesAboutSelectedPatient);
                await navigationService.AwaitableNavigate("Views/PatientCalendarView.xaml", model, "Scheduling", Key);
                await RefreshSelectedPatientWorkoutDays();
            });

            // Three-step loop. The selector picks a plan, the editor works on a clone of it, and
            // the assigner picks start date, weekdays and server. Cancelling the editor goes back
            // to the selector, and cancelling the assigner goes back to the editor with the edited
            // plan kept. Leaving the selector without a plan ends the command.
            ScheduleTrainingPlanCommand = new RelayCommand(async () =>
            {
                PatientLight pl = SelectedPatientLight;

            loadTrainingPlanSelector:
                TrainingPlanSelectorModel tpsm = new TrainingPlanSelectorModel()
                {
                    PatientPanelInstanceToBeUsed = PatientPanelInstance.UnspecifiedOfflineInstance
                };
                await navigationService.AwaitableNavigate("Views/TrainingPlanSelectorView.xaml", tpsm,
                    TrainingPlanSelectorViewStates.SelectorToSchedule.ToString(), Key);
                if (tpsm.TrainingPlan == null) return;

                // Assigning new plan or finish editing selected, then we want to go editor
                TrainingPlanModel tpm = new TrainingPlanModel(tpsm.PatientPanelInstanceToBeUsed, tpsm.TrainingPlan.Clone(), UserType.Patient);

            loadTrainingPlanEditor:
                await navigationService.AwaitableNavigate("Views/TrainingPlanView.xaml", tpm,
                               TrainingPlanVisualStates.EditAndAssignState.ToString(), Key);

                // On Return from editor, if edit is canceled then loop back, else go to schedule picker
                if (tpm.CanceledEdit == true) goto loadTrainingPlanSelector;


                // The patient captured before the loop is used, so the plan is prepared for the
                // patient that was selected when scheduling began.
                TrainingPlanAssignerModel tpam = new TrainingPlanAssignerModel(pl.ID, tpm.TrainingPlan);
                await navigationService.AwaitableNavigate("Views/TrainingPlanAssignerView.xaml", tpam, Key);

                // On Return from scheduler, if schedule is canceled then loop back to editor, else assign plan
                if (tpam.CanceledEdit == true) goto loadTrainingPlanEditor;

                // A service error ends the command without opening the calendar; on success the
                // calendar opens in its "Scheduling" state and workout days are reloaded
                // afterwards.
                try
                {
                    await therapistService.AssignTrainingPlan(tpam.TrainingPlan, SelectedPatient.ID, tpam.StartDate, tpam.Monday, tpam.Tuesday, tpam.Wednesday, tpam.Thursday, tpam.Friday, tpam.Saturday, tpam.Sunday, tpam.SelectedServer.Type);
                }
                catch (EvvanorException) { return; }

                PatientCalendarModel model = new PatientCalendarModel(pl, NotesAboutSelectedPatient);
                await navigationService.AwaitableNavigate("Views/PatientCalendarView.xaml", model, "Scheduling", Key);
                await RefreshSelectedPatientWorkoutDays();
            });

            // Editing requires the server that matches the patient's storage, and it runs only
            // when the loaded patient belongs to the selected list entry, which excludes a
            // half-finished load.
            EditPatientCommand = new RelayCommand(async () =>
            {
                IsWaitingForActionResult = true;
                if (!IsConnectedToMatchingServer)
                {
                    await dialogService.ShowMessage("youAreNotConnectedToInternetServer", "", true);
                }
                else
                {
                    if (SelectedPatient.ID == SelectedPatientLight.ID)
                    {
                        _doNotUpdatePatientOnLoad = true;
                        PatientLight pl = SelectedPatientLight;

                        await SharedMethods.EditUser(new EditablePatient(SelectedPatient, SelectedPatientLight), Key);

                        RaisePropertyChanged("SelectedPatient");
                        ReselectPatientOnList(pl);
                    }
                }
                IsWaitingForActionResult = false;
            });

            // Conversion runs only when the loaded patient matches the selected entry; any
            // exception is passed to ExceptionHandler so the waiting flag is still reset.
            ConvertPatientCommand = new RelayCommand(async () =>
            {
                IsWaitingForActionResult = true;
                try
                {
                    if (SelectedPatient == null || SelectedPatient.ID != SelectedPatientLight?.ID)
                        return;

                    await ConvertPatient(SelectedPatient.ID);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "CPC");
                }
                IsWaitingForActionResult = false;
            });

            // The agreement state is re-read from the server first. If nothing needs accepting,
            // the local copy is updated from it and the command stops; otherwise the acceptance
            // view edits SelectedPatient directly.
            CollectAgreementsCommand = new RelayCommand(async () =>
            {
                IsWaitingForActionResult = true;
                if (SelectedPatientLight.ID != SelectedPatient.ID) return;

                Patient patient = await therapistService.GetPatient(SelectedPatient.ID);
                if (!patient.AnyAcceptanceNeedsUpdating)
                {
                    await dialogService.ShowMessage("patientHasAlreadyAcceptedLegalDocuments", "", true);
                    SelectedPatient.Agreements = patient.Agreements;
                    RaisePropertyChanged("PatientNeedsAgreementsCollection");
                    IsWaitingForActionResult = false;
                    return;
                }
                _doNotUpdatePatientOnLoad = true;
                PatientLight pl = SelectedPatientLight;
                await navigationService.AwaitableNavigate("Views/PatientAgreementsAcceptanceView.xaml", SelectedPatient, Key);

                ReselectPatientOnList(pl);
                IsWaitingForActionResult = false;
            });

            GoToCalendarCommand = new RelayCommand(async () =>
            {
                PatientCalendarModel model = new PatientCalendarModel(SelectedPatientLight, NotesAboutSelectedPatient);
                await navigationService.AwaitableNavigate("Views/PatientCalendarView.xaml", model, Key);
                await RefreshSelectedPatientWorkoutDays();
            });

            GoToReportsCommand = new RelayCommand(async () =>
            {
                await navigationService.Navigate("Views/ReportCategoriesView.xaml", Key, new ReportCategoriesModel(SelectedPatient, NotesAboutSelectedPatient));
            });

            // Suspension is set through the logged-in therapist's superior. The local flag changes
            // only after the service call succeeds.
            RestorePatientCommand = new RelayCommand(async () =>
            {
                PatientLight patient = SelectedPatientLight;
                IsBusy = true;
                try
                {
                    await therapistService.SetPatientSuspension(therapistService.LoggedInTherapist.Superior.ID, patient.ID, false);
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }
                patient.IsSuspended = false;
                ReselectPatientOnList(patient);
                IsBusy = false;
            });

            SuspendPatientCommand = new RelayCommand(async () =>
            {
                PatientLight patient = SelectedPatientLight;
                IsBusy = true;
                try
                {
                    await therapistService.SetPatientSuspension(therapistService.LoggedInTherapist.Superior.ID, patient.ID, true);
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }
                patient.IsSuspended = true;
                // When suspended patients are hidden, switching the filter on reloads the list,
                // and that reload keeps the same selection by ID, so the just-suspended patient
                // stays visible and selected.
                if (!IsIncludingSuspendedPatients)
                    IsIncludingSuspendedPatients = true; // this will also reselect, if needed
                else
                    ReselectPatientOnList(patient);
                IsBusy = false;
            });

            // Reports success only after the service call completes; a service error just ends the
            // busy state.
            AssignSmartcardToPatientCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    await therapistService.AssignSmartcardToPatient(SelectedPatient.ID);
                    await dialogService.ShowMessage("", "operationSuccessfullyCompleted", true);
                }
                catch (EvvanorException) { IsBusy = false; return; }
                IsBusy = false;
            });

            // Does nothing if already in all-patients mode. Otherwise it persists the mode through
            // the property setter and then reloads the list with it.
            ShowAllPatientsCommand = new RelayCommand(async () =>
            {
                if (IsShowingAllPatients) return;
                IsShowingAllPatients = true;
                await LoadPatients.RunTask();
            });

            ShowMyPatientsCommand = new RelayCommand(async () =>
            {
                if (!IsShowingAllPatients) return;
                IsShowingAllPatients = false;
                await LoadPatients.RunTask();
            });

            RefreshPatientsCommand = new RelayCommand(async () =>
            {
                await LoadPatients.RunTask();
            });
        }

        /// <summary>
        /// Loads the entry selected when the run starts. Its ID is captured first, the detail panes
        /// are emptied, the light record and the full patient are fetched and stored locally, and
        /// the result is applied only if the run was not cancelled and the same ID is still
        /// selected. Tasks, notes and workout days follow.
        /// </summary>
        private async Task LoadPatientDetailsMethod(CancellationToken cancellationToken)
        {
            string patientId = _selectedPatientLight?.ID;

            clearSelectedPatientViewModelToShowLoadingScreen();

            try
            {
                if (therapistService != null)
                {
                    // Loading Patient
                    PatientLight updatedPatientLight = await therapistService.GetPatientLight(patientId);
                    // Both fetches happen before CommitLocalPatient, which receives the full
                    // patient together with the refreshed light record.
                    Patient patient = await therapistService.GetPatient(patientId);
                    await therapistService.CommitLocalPatient(patient, updatedPatientLight);


                    // A cancelled run returns before touching the selection or the list, so a
                    // newer run can apply its own result.
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // If the user picked another patient meanwhile, the fetched data is not
                    // applied here, and the panes below are refreshed for whatever is selected
                    // now.
                    if (SelectedPatientLight?.ID == patientId)
                    {
                        updatePatientLightFromList(updatedPatientLight);
                        SelectedPatient = patient;
                    }
                }
            }
            catch (EvvanorException)
            {
                // Service errors clear the selection without a dialog here; any other exception is
                // also logged and reported with a generic "operationFailed" message.
                ClearSelectedPatientOnException();
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "LPDM(CT cT)");
                ClearSelectedPatientOnException();
                await dialogService.ShowMessage("operationFailed", "", true);
                return;
            }


            // The detail panes are refreshed in a separate try, so a failure there keeps the
            // patient selected and only reports that the details could not load.
            try
            {
                await updatePatientViewModel();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "LPDM(CT cT)");
                await dialogService.ShowMessage("failedToLoadPatientDetails", "", true);
            }
        }

        /// <summary>
        /// Reloads the backing list from the service and restores the previous selection by ID.
        /// Putting the detail view into loading first keeps stale details from showing while the
        /// list is replaced.
        /// </summary>
        private async Task loadPatientsMethod(CancellationToken cancellationToken)
        {
            IsBusy = true;

            if (IsAnyPatientSelected)
                SelectedPatient = null;
            ObservableCollection<PatientLight> pp;
            try
            {
                // An empty therapist ID requests every patient, while the logged-in therapist's ID
                // requests only that therapist's patients; suspended ones are included per
                // _showSuspendedPatients.
                if (_isShowingAllPatients)
                    pp = await therapistService.GetPatientLights("", _showSuspendedPatients);
                else
                    pp = await therapistService.GetPatientLights(therapistService.LoggedInTherapist.ID, _showSuspendedPatients);
            }
            catch (EvvanorException)
            {
                IsBusy = false;
                return;
            }
            if (cancellationToken.IsCancellationRequested) return;

            // The old entry is kept only to read its ID. The new list holds new objects, so the
            // selection is re-pointed to the new entry with the same ID, or set to null when that
            // patient is no longer returned.
            PatientLight tempSelectedPatientLight = SelectedPatientLight;

            Patients = pp;

            if (tempSelectedPatientLight != null)
            {
                SelectedPatientLight = pp.FirstOrDefault(e => e.ID == tempSelectedPatientLight.ID);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Re-applies the current filter and decides whether the selected patient must be reloaded.
        /// With doNotGetPatientFromServerIfPossible true and an existing selection whose full
        /// patient already matches, it only re-marks the entry; otherwise it puts the details into
        /// loading and reselects, which triggers a fresh detail load.
        /// </summary>
        private void RaisePatientsFiltering(bool doNotGetPatientFromServerIfPossible)
        {
            bool wasAnythingSelectedBefore = SelectedPatientLight != null;
            // With nothing selected, the entry still marked IsSelected in the backing list is
            // used, so the same patient can be picked up again after the list was refiltered.
            var patientLight = SelectedPatientLight ?? _patients.FirstOrDefault(p => p.IsSelected);
            RaisePropertyChanged("Patients");
            // Stops when the patient is filtered out; the selection and details are then left as
            // they were.
            if (patientLight == null || !Patients.Contains(patientLight)) return;

            // In AddPatientCommand, when new patient is added and put on list as selected it is somewhat causing event like filter was changed (it filters patients again) - see RaisePatientsFiltering
            // This, when Back command is clicked, it selects item that is correct but is conatined in filtered oollection - that is being disposed every time filter gets changed
            // and new collection is created - causing doubling the new patient.
            // So we need here only to select patient based on filtered collection
            // It would be good if Auto-generated back button code would call OnLoadCommand, but I go against it because of reason described in [*1] comment
            if (doNotGetPatientFromServerIfPossible & wasAnythingSelectedBefore) // [*1]
            {
                if (SelectedPatient?.ID == patientLight.ID)
                {
                    LazySelectPatientOnList(patientLight);
                    return;
                }
            }
            // Null only switches the details into the loading state; the light setter then starts
            // the reload.
            SelectedPatient = null;
            SelectedPatientLight = patientLight;

        }

        /// <summary>
        /// Matching is done by ViewModelStaticHelpers.SearchPatient on the lowercased filter text;
        /// input order is kept, and the result is a new collection.
        /// </summary>
        private ObservableCollection<PatientLight> filterPatients(List<PatientLight> patients)
        {
            List<PatientLight> returnedPatients = new List<PatientLight>();

            string lowerFilter = Filter.ToLower();

            foreach (PatientLight p in patients)
            {
                if (ViewModelStaticHelpers.SearchPatient(p, lowerFilter))
                    returnedPatients.Add(p);
            }

            return new ObservableCollection<PatientLight>(returnedPatients);

        }


        /// <summary>
        /// Boolean keys sorted descending put true first, so patients with any alert come first,
        /// then those with a therapist task alert, then alphabetically by last name and first name.
        /// </summary>
        private ObservableCollection<PatientLight> sortPatients(ObservableCollection<PatientLight> patientLights)
        {
            return new ObservableCollection<PatientLight>
                (patientLights
                            .OrderByDescending(x => x.IsThereAnyAlert)
                            .ThenByDescending(x => x.IsThereTherapistTaskAlert)
                            .ThenBy(x => x.LastName)
                            .ThenBy(x => x.FirstName));
        }

        /// <summary>
        /// Builds one bullet line per active alert. The home therapy alert appears only while the
        /// server is online, and the low activity alert carries the last workout date unless it
        /// equals StaticHelpers.VeryOldDate. For two alerts the text "• A\n• B (x: d)\n" loses its
        /// final newline.
        /// </summary>
        private string getPatientAlerts(PatientLight patientLight)
        {
            string alerts = "";

            if (patientLight.IsThereHomeTherapyAlert == true && IsServerOnline)
                alerts += prepareAlertMessage("homeTherapyIsEndingSoon");

            if (patientLight.IsThereLowActivityAlert == true)
                if (patientLight.LastWorkoutTime == StaticHelpers.VeryOldDate)
                    alerts += prepareAlertMessage("noActivityRecently");
                else
                    alerts += prepareAlertMessage("noActivityRecently", "lastWorkout", patientLight.LastWorkoutTime);

            if (patientLight.IsThereMessageAlert == true)
                alerts += prepareAlertMessage("unreadMail", "received", patientLight.LastMessageRecivedTime);

            if (!string.IsNullOrEmpty(alerts))
                alerts = alerts.Substring(0, alerts.Length - 1);

            return alerts;

        }
        private string prepareAlertMessage(string dictTextID)
        {
            string alertCause = dialogService.GetText(dictTextID);
            return string.Format("• {0}\n", alertCause);
        }

        /// <summary>
        /// Produces "• cause (details: date)\n" with both labels looked up by dictionary key and
        /// the date in short format.
        /// </summary>
        private string prepareAlertMessage(string alertCauseID, string detailsID, DateTime alertDate)
        {
            string alertCause = dialogService.GetText(alertCauseID);
            string alertDetails = dialogService.GetText(detailsID);
            string alertDateText = StaticHelpers.DateToShortFormat(alertDate);
            return string.Format("• {0} ({1}: {2})\n", alertCause, alertDetails, alertDateText);
        }

        /// <summary>
        /// Runs the create-patient dialog on a default patient. A duplicate user name reopens the
        /// same model so entered values stay; any other service error ends the command. After
        /// creation the new entry is added and selected, the patient is optionally logged in, and
        /// credentials are printed when a password was set.
        /// </summary>
        private async Task AddNewPatient()
        {
            // quickly unselect current patient so you don't see a leftover
            // edit when you add new patient
            SelectedPatientLight = null;

            // Creating Patient       
            Patient patientToCreate = CreateDefaultPatient();
            PatientManagerModel model = new PatientManagerModel(patientToCreate);
        loadCreate:
            await navigationService.AwaitableNavigate("Views/PatientManagerView.xaml", model, "Create", Key);
            // A null PatientToManage means the user closed the create view without saving.
            if (model.PatientToManage == null) return;

            try
            {
                await CreatePatient(model);
            }
            catch (EvvanorException ex)
            {
                if (ex.Type == EvvanorExceptionType.UserWithThisNameExists)
                    goto loadCreate;
                else return;
            }

            // The new entry is fetched by the ID of the object built by CreateDefaultPatient,
            // which was handed to the create view model.
            PatientLight patientLightToCreate = await therapistService.GetPatientLight(patientToCreate.ID);
            AddAndSelectNewPatientOnList(patientLightToCreate);

            if (model.LoginPatient) await LoginPatient(patientToCreate);

            if (ShallPrintPatientDetails(model.PatientToManage) == true)
                await PrintPatientDetails(model.PatientToManage, model.AssignedTherapist);
        }

        /// <summary>
        /// Starting values shown in the create form: birth date 1 January 1950, height 170 and
        /// weight 70.0.
        /// </summary>
        private Patient CreateDefaultPatient()
        {
            Patient createdPatient = new Patient
            {
                BirthDate = new DateTime(1950, 1, 1),
                BodyHeight = 170,
                BodyWeight = 70.0
            };
            return createdPatient;
        }

        /// <summary>
        /// Opens the connection view; a chosen, not cancelled patient is added to the list and
        /// selected, then opened in the user editor. Any exception while loading or editing is
        /// ignored, leaving the patient on the list.
        /// </summary>
        private async Task addExistingPatient()
        {
            AddPatientConnectionModel model = new AddPatientConnectionModel();
            _doNotUpdatePatientOnLoad = true;
            await navigationService.AwaitableNavigate("Views/AddPatientConnectionView.xaml", model, Key);
            if (model.PatientLightToConnect != null && !model.IsCanceled)
            {
                AddAndSelectNewPatientOnList(model.PatientLightToConnect);

                try
                {
                    Patient patient = await therapistService.GetPatient(model.PatientLightToConnect.ID);

                    EditablePatient eP = new EditablePatient(patient, SelectedPatientLight);
                    _doNotUpdatePatientOnLoad = true;
                    PatientLight pl = SelectedPatientLight;
                    await SharedMethods.EditUser(eP, Key);
                    ReselectPatientOnList(pl);

                }
                catch { }
            }
        }

        /// <summary>
        /// Needs a selected list entry. Tasks are sorted dated-first before being published; the
        /// loading flag is reset in finally, so it also clears when a service error ends the
        /// refresh.
        /// </summary>
        private async Task RefreshSelectedPatientTherapistTasks()
        {
            try
            {
                IsLoadingTherapistTasks = true;
                if (therapistService != null && SelectedPatientLight != null)
                {
                    ObservableCollection<TherapistTask> tasks = await therapistService.GetActiveTherapistTasks(SelectedPatientLight);

                    SelectedPatientTherapistsTasks = new ObservableCollection<TherapistTask>(sortTherapistTasks(tasks));
                }
                RaisePropertyChanged("NoTherapistTasks");
                RaisePropertyChanged("HideTaskFeed");
            }
            catch (EvvanorException)
            {
                return;
            }
            finally
            {
                IsLoadingTherapistTasks = false;
            }
        }
        private async Task RefreshSelectedPatientNotes()
        {
            try
            {
                IsLoadingNotes = true;
                if (therapistService != null && SelectedPatient != null)
                {
                    NotesAboutSelectedPatient = await therapistService.GetNotes(SelectedPatient.ID);
                    SelectedNote = NotesAboutSelectedPatient.FirstOrDefault(); // Loading notes updates and looks like (depending on exceutor) have its own dispatcher and as a result after loading, it nullifies previusly selected note. That breaks remove and edit note commands

                }
                RaisePropertyChanged("AreThereAnyNotes");
            }
            catch (EvvanorException)
            {
                return;
            }
            finally
            {
                IsLoadingNotes = false;
            }
        }
        /// <summary>
        /// Captures the full patient once, so the request uses the patient loaded when the refresh
        /// started. Notes are passed to the service, so notes must be loaded before workout days,
        /// as updatePatientViewModel does.
        /// </summary>
        private async Task RefreshSelectedPatientWorkoutDays()
        {
            // Loading Workouts
            try
            {
                // Requests 29 days back through 7 days ahead, inclusive, which the Recent30 and
                // Next7 properties then slice.
                DateTime fromDate = DateTime.Today.AddDays(-29);
                DateTime toDate = DateTime.Today.AddDays(7);
                Patient patient = SelectedPatient;
                if (patient != null)
                {
                    try
                    {
                        IsLoadingWorkoutDays = true;
                        if (therapistService != null)
                        {
                            SelectedPatientWorkoutDays = await therapistService.GetPatientWorkoutDays(patient.ID, NotesAboutSelectedPatient, fromDate, toDate);
                        }
                    }
                    catch (EvvanorException)
                    {
                        IsLoadingWorkoutDays = false;
                        return;
                    }
                }
                RaisePropertyChanged("HasPatientAnyWorkoutScheduledOrDone");
                IsLoadingWorkoutDays = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "refreshSelectedPatientWorkoutDays()");
            }
        }

        /// <summary>
        /// Converts a local-only patient. After the convert view returns, the login is changed on
        /// the server, the patient is created again from the same model, and the old list entry is
        /// replaced by the one fetched under the model's ID. Credentials are printed only when
        /// every step succeeded.
        /// </summary>
        private async Task ConvertPatient(string patientId)
        {
            Patient patient;
            try
            {
                patient = await therapistService.GetPatient(patientId);
            }
            catch (EvvanorException) { return; }

            PatientManagerModel model = new PatientManagerModel(patient);
            _doNotUpdatePatientOnLoad = true;
            await navigationService.AwaitableNavigate("Views/PatientManagerView.xaml", model, "Convert", Key);
            if (model.PatientToManage == null) return;

            try
            {
                // Order matters: the login change runs first and the create call second, as the
                // existing comment below explains.
                await therapistService.ChangePatientLogin(patientId, model.PatientToManage.Login);

                // Quick fix for some resulting problems, after change of login, patient is deleted on server and should be recreated(added as new to the server)
                await CreatePatient(model);

                PatientLight patientLight = await therapistService.GetPatientLight(model.PatientToManage.ID);
                // Removes the old entry through the backing field, so the setter does not start a
                // load for it before the new entry is selected.
                _patients.Remove(_selectedPatientLight);
                AddAndSelectNewPatientOnList(patientLight);

                if (model.LoginPatient) await LoginPatient(patientLight);

                await PrintPatientDetails(model.PatientToManage, model.AssignedTherapist);
            }
            catch (EvvanorException)
            {
                //no printout, if there's no success

                ClearSelectedPatientOnException();

            }
        }

        /// <summary>
        /// The existing note object goes into the edit view. On a successful commit the collection
        /// is only reordered by LastUpdate, newest first, without reloading from the service; a
        /// service error leaves the list as it is.
        /// </summary>
        private async Task editNote(Note note)
        {

            if (note != null)
            {
                AddNoteModel model = new AddNoteModel();
                model.Note = note;
                model.UserType = UserType.Therapist;
                await navigationService.AwaitableNavigate("SharedViews/AddNoteView.xaml", model, Key);
                if (model.Note != null)
                {
                    try
                    {
                        await therapistService.CommitNote(SelectedPatient.ID, model.Note);
                        NotesAboutSelectedPatient = new ObservableCollection<Note>(NotesAboutSelectedPatient.OrderByDescending(e => e.LastUpdate));
                    }
                    catch (EvvanorException)
                    {
                    }

                }
            }
        }

        /// <summary>
        /// With acceptance deferred the patient is created alone. Otherwise the acceptance model is
        /// bound to the new patient first, because AcceptAgreements needs the user set, and its
        /// result is sent with the create call.
        /// </summary>
        private async Task CreatePatient(PatientManagerModel model)
        {
            if (model.PatientAgreementsAcceptanceModel.AcceptanceWay == PatientAcceptanceWays.Later)
                await therapistService.CreatePatient(model.PatientToManage, model.SelectedServer, model.AssignedTherapistId);
            else
            {
                model.PatientAgreementsAcceptanceModel.User = model.PatientToManage;
                var ollAcceptedByUser = model.PatientAgreementsAcceptanceModel.AcceptAgreements();
                await therapistService.CreatePatientWithAgreements(model.PatientToManage, model.SelectedServer, model.AssignedTherapistId, new ObservableCollection<AgreementAcceptanceInfo>(ollAcceptedByUser));
            }
        }

        /// <summary>
        /// Lets the therapist choose a panel instance; if one is chosen, a forced login is
        /// requested with a token that cancels after 15 seconds.
        /// </summary>
        private async Task LoginPatient(IPatient patient)
        {
            PatientPanelInstance ppi = await SharedMethods.ChoosePPI(patient, Key, null, PatientPanelSelectorVisualStates.SelectInstance);
            if (ppi != null)
                trainingRoomService.ForcedLogin(patient.ID, ppi.GlobalId, new CancellationTokenSource(TimeSpan.FromSeconds(15)).Token);
        }

        /// <summary>
        /// True only when the patient has a password that is not empty or whitespace.
        /// </summary>
        private bool ShallPrintPatientDetails(Patient patient)
        {
            // FIRST CONDITION: you have set the patient's home training credentials
            if (!string.IsNullOrWhiteSpace(patient.Password))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Wraps a single password printout for the patient, naming the logged-in and assigned
        /// therapists, and shows it in the print view.
        /// </summary>
        private async Task PrintPatientDetails(Patient patient, string assignedTherapist)
        {

            List<BasePrintOutModel> printModel = new List<BasePrintOutModel>();
            PatientPasswordPrintOutModel ppModel = new PatientPasswordPrintOutModel(therapistService.LoggedInTherapist, patient, assignedTherapist);
            printModel.Add(ppModel);
            PrintOutModel viewModel = new PrintOutModel(printModel, ReportType.None);
            await navigationService.AwaitableNavigate("Views/PrintOutView.xaml", viewModel, Key);
        }

        /// <summary>
        /// Clearing the selection first lets the final assignment run as a real change and start a
        /// detail load. If the current filter would hide the new patient, the filter is cleared and
        /// the IsSelected marks on other entries are removed.
        /// </summary>
        private void AddAndSelectNewPatientOnList(PatientLight newPatient)
        {
            SelectedPatientLight = null;
            _patients.Add(newPatient);

            if (IsPatientCoveredByActualFilter(newPatient))
                RaisePropertyChanged("Patients");
            else
            {
                RemoveAllPatientsSelections();
                Filter = "";
            }
            SelectedPatientLight = newPatient;
        }

        /// <summary>
        /// Marks the same entry as selected again after an edit without reloading its details. It
        /// does nothing if the loaded patient is a different one or the entry lost its IsSelected
        /// mark.
        /// </summary>
        private void ReselectPatientOnList(PatientLight previouslySelectedPatient)
        {
            if (SelectedPatient == null ||
                SelectedPatient.ID != previouslySelectedPatient.ID ||
                previouslySelectedPatient.IsSelected == false)
                return;

            // When the edited patient still matches the filter, refreshing Patients is enough;
            // otherwise the filter is cleared so the entry can be shown again.
            if (IsPatientCoveredByActualFilter(previouslySelectedPatient))
            {
                // select same edited patient again (it may changed name, so "RaisePropertyChanged("Patients")" does not mass it up);
                RaisePropertyChanged("Patients");
            }
            else
            {
                SelectedPatientLight = null;
                RemoveAllPatientsSelections();
                Filter = "";
            }
            LazySelectPatientOnList(previouslySelectedPatient);
        }

        /// <summary>
        /// Writes the backing field and raises the notifications itself, bypassing the setter, so
        /// no detail load starts and the loaded Patient stays as it is. It also ends the loading
        /// state.
        /// </summary>
        private void LazySelectPatientOnList(PatientLight patientToSelect)
        {
            patientToSelect.IsSelected = true;
            _selectedPatientLight = patientToSelect;
            RaisePropertyChanged("SelectedPatientLight");
            RaisePropertyChanged("IsAnyPatientSelected");
            RaisePropertyChanged("ArePatientButtonsVisible");
            IsLoadingPatient = false;
        }

        private bool IsPatientCoveredByActualFilter(PatientLight patientLight)
        {
            string lowerFilter = Filter.ToLower();
            return ViewModelStaticHelpers.SearchPatient(patientLight, lowerFilter);
        }

        /// <summary>
        /// Fully clears the selection after a failed load or conversion. The backing field is
        /// nulled first because the setter ignores null, and the notification is raised by hand for
        /// the same reason.
        /// </summary>
        private void ClearSelectedPatientOnException()
        {
            _selectedPatient = null;
            SelectedPatient = null; // Fires Loading state in way of selecting null         

            RaisePropertyChanged("SelectedPatient");
            SelectedPatientLight = null;
            RemoveAllPatientsSelections();
        }

        private void RemoveAllPatientsSelections()
        {
            _patients.ForEach(pp => pp.IsSelected = false);
        }
        #endregion


        #region IViewModel Members

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return base.Key; } }

        #endregion

        /// <summary>
        /// Copies the freshly fetched values into the existing backing-list object, so views
        /// holding that object keep a valid reference. Throws ArgumentException when the ID is not
        /// in the list. A change that affects filtering or sorting refreshes Patients and re-points
        /// the selection to the list object.
        /// </summary>
        private void updatePatientLightFromList(PatientLight updatedPatient)
        {
            PatientLight patientToUpdate = _patients.FirstOrDefault(p => p.ID == updatedPatient.ID);
            if (patientToUpdate == null) throw new ArgumentException("Patient should be on list");

            bool changed = checkPatientLightForChangesAffectingListView(patientToUpdate, updatedPatient);

            patientToUpdate.CopyFrom(updatedPatient);
            patientToUpdate.IsSelected = true;

            if (changed)
            {
                RaisePropertyChanged("Patients");
                _selectedPatientLight = patientToUpdate;
            }

            RaisePropertyChanged("SelectedPatientLight");
            RaisePropertyChanged("IsAnyPatientSelected");
            RaisePropertyChanged("ArePatientButtonsVisible");

        }

        /// <summary>
        /// Compares the six fields that can move or restyle an entry in the list: the two alert
        /// flags used for sorting, full name, ID, the local-only flag and suspension. Any
        /// difference returns true.
        /// </summary>
        internal static bool checkPatientLightForChangesAffectingListView(PatientLight oldPatient, PatientLight newPatient)
        {
            if (newPatient.IsThereAnyAlert != oldPatient.IsThereAnyAlert) return true;
            if (newPatient.IsThereTherapistTaskAlert != oldPatient.IsThereTherapistTaskAlert) return true;
            if (newPatient.FullName != oldPatient.FullName) return true;
            if (newPatient.ID != oldPatient.ID) return true;
            if (newPatient.IsLocalOnly != oldPatient.IsLocalOnly) return true;
            if (newPatient.IsSuspended != oldPatient.IsSuspended) return true;

            return false;
        }

        /// <summary>
        /// Empties every detail pane before a load, so nothing from the previous patient stays
        /// visible while the new one loads.
        /// </summary>
        private void clearSelectedPatientViewModelToShowLoadingScreen()
        {

            AlertsAboutSelectedPatient = "";
            SelectedPatientWorkoutDays = new ObservableCollection<WorkoutDay>();
            NotesAboutSelectedPatient = new ObservableCollection<Note>();
            SelectedNote = null;
            SelectedPatientTherapistsTasks = new ObservableCollection<TherapistTask>();
        }

        /// <summary>
        /// Alerts are rebuilt from the list entry, then tasks, notes and workout days load one
        /// after another. Notes must come before workout days, because the workout request takes
        /// the loaded notes.
        /// </summary>
        private async Task updatePatientViewModel()
        {
            //Loading Alerts
            if (SelectedPatientLight != null)
            {
                AlertsAboutSelectedPatient = getPatientAlerts(SelectedPatientLight);
            }
            await RefreshSelectedPatientTherapistTasks();
            await RefreshSelectedPatientNotes();
            await RefreshSelectedPatientWorkoutDays();
        }

        /// <summary>
        /// OrderBy on IsAnyDateTask puts false first, so dated tasks lead, each group ordered by
        /// planned date. Tasks on the 5th, any-date and on the 2nd come out as 2nd, 5th, then the
        /// any-date task.
        /// </summary>
        internal static IOrderedEnumerable<TherapistTask> sortTherapistTasks(ICollection<TherapistTask> tasks)
        {
            return tasks.OrderBy(t => t.IsAnyDateTask).ThenBy(t => t.DatePlanned);
        }

        #region Commands' Wrappers

        /// <summary>
        /// Busy action that runs the start-workout flow for one patient. It resolves its services
        /// from InstanceFactory when constructed, and BusyView calls Start with a cancellation
        /// token that is passed on to the login and start call.
        /// </summary>
        public class StartWorkoutActionWrapper : BusyModel.IBusyAction
        {
            private INavigationService navigationService;
            private ITherapistService therapistService;
            private ITrainingRoomService trainingRoomService;
            private IDialogService dialogService;
            private PatientLight patientLight;

            public StartWorkoutActionWrapper(PatientLight patientLight, NavigationKeys key)
            {
                navigationService = InstanceFactory.GetInstance<INavigationService>();
                therapistService = InstanceFactory.GetInstance<ITherapistService>();
                trainingRoomService = InstanceFactory.GetInstance<ITrainingRoomService>();
                dialogService = InstanceFactory.GetInstance<IDialogService>();
                this.patientLight = patientLight;
                this.Key = key;
            }
            #region IBusyAction Members
            public NavigationKeys Key { get; set; }

            public Task Start(CancellationToken cancellationToken)
            {
                return StartWorkout(cancellationToken);
            }

            /// <summary>
            /// The labels form a loop. The panel instance is chosen first and the workout generator
            /// second; research workouts also need a member and a task; the template is previewed
            /// or edited; the workout is then committed and started, and a live report opens.
            /// </summary>
            private async Task StartWorkout(CancellationToken cancellationToken)
            {
            loadPatientPanel:
                PatientPanelInstance patientPanelInstanceToBeUsed = await SharedMethods.ChoosePPI(patientLight, Key,
                    null, PatientPanelSelectorVisualStates.StartWorkout);
                if (patientPanelInstanceToBeUsed == null) return;
                WorkoutGeneratorViewModel.WorkoutGeneratorModel wgm = new WorkoutGeneratorViewModel.WorkoutGeneratorModel(patientPanelInstanceToBeUsed, patientLight);
            // The research choice is reset before each generator visit, so a research picked on an
            // earlier pass does not carry over.
            loadWorkoutBuilder:
                wgm.SelectedResearch = null;
                await navigationService.AwaitableNavigate("Views/WorkoutGeneratorView.xaml", wgm, WorkoutGeneratorVisualStates.StartWorkout.ToString(), Key);
                // With no template, the flow goes back to the instance choice only when the
                // subscription has more than one patient panel instance; with one or none it ends.
                if (wgm.GeneratedWorkoutTemplate == null)
                {
                    if (therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.Count > 1)
                        goto loadPatientPanel;

                    return;
                }

                bool isResearch = wgm.SelectedResearch != null;
                TherapistTask therapistTask = null;
                PreplayDurationPreset preplayDuration = PreplayDurationPreset.Off;
                // Missing membership or task sends the user back to the generator; otherwise the
                // research's preplay duration replaces Off.
                if (isResearch)
                {
                    ResearchMember patientAsResearchMember = await StartResearchWorkoutHelpers.GetPatientAsResearchMember(wgm.SelectedResearch, patientLight, therapistService, navigationService, dialogService, Key);
                    if (patientAsResearchMember == null) goto loadWorkoutBuilder;

                    therapistTask = await StartResearchWorkoutHelpers.GetTherapistTaskToPerformForMember(patientAsResearchMember, therapistService, dialogService);
                    if (therapistTask == null) goto loadWorkoutBuilder;

                    preplayDuration = wgm.SelectedResearch.PreplayDuration;
                }

                WorkoutTemplateModel wbm = new WorkoutTemplateModel(wgm.GeneratedWorkoutTemplate.Clone(), patientPanelInstanceToBeUsed, UserType.Therapist, patientLight.ID, preplayDuration);

                // Research workouts open in a preview-and-start state, other workouts in
                // edit-and-start; cancelling either returns to the generator.
                await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, isResearch ? WorkoutTemplateVisualStates.PreviewAndStartState.ToString() : WorkoutTemplateVisualStates.EditAndStartState.ToString(), Key);
                if (wbm.CanceledEdit) goto loadWorkoutBuilder;

                // -- Login + Start
                Workout workoutToSend = await CommitWorkout(patientLight, patientPanelInstanceToBeUsed, wbm.WorkoutTemplate, wbm.PreplayDuration);

                // Research ID and task execution index are passed only for research workouts; both
                // are null otherwise. A session that fails to start ends the flow without the live
                // preview.
                bool trainingSessionStarted = await trainingRoomService.LoginAndStartWorkout(patientLight.ID, patientPanelInstanceToBeUsed.GlobalId, cancellationToken, workoutToSend, wgm.SelectedResearch?.ID, therapistTask?.ExecutionIndex);
                if (!trainingSessionStarted) return;

                WorkoutReport livePreviewWorkoutReport = new WorkoutReport(workoutToSend);
                await navigationService.AwaitableNavigate(
                    "Views/WorkoutReportView.xaml",
                    new WorkoutReportModel(patientLight, livePreviewWorkoutReport),
                    WorkoutReportVisualStates.LivePreview.ToString(),
                    Key);
            }

            /// <summary>
            /// Reuses the template's parent workout when it is in Ready state, updating only its
            /// preplay setting without a commit. Otherwise it builds a new workout from the
            /// serialized template, stamped with the current time, the therapist's admin and own
            /// IDs and the panel instance, and commits it for the patient.
            /// </summary>
            private async Task<Workout> CommitWorkout(PatientLight patientLight, PatientPanelInstance patientPanelInstanceToBeUsed, WorkoutTemplate workoutTemplate, PreplayDurationPreset preplayDuration)
            {
                Workout workoutToSend;

                if (workoutTemplate.Parent != null && workoutTemplate.Parent.WorkoutState == WorkoutState.Ready)
                {
                    workoutToSend = workoutTemplate.Parent;
                    workoutToSend.PreplayDurationString = Workout.GetPreplayDurationString(preplayDuration);
                }
                else
                {
                    workoutToSend = new Workout(
                       workoutTemplate.Serialize(),
                       DateTime.Now.Ticks,
                       therapistService.LoggedInTherapist.AdminID,
                       therapistService.LoggedInTherapist.ID,
                       patientPanelInstanceToBeUsed.GlobalId, preplayDuration);

                    await therapistService.CommitWorkouts(new ObservableCollection<Workout> { workoutToSend }, patientLight.ID);
                }

                return workoutToSend;
            }

            #endregion
        }

        /// <summary>
        /// Busy action that restarts a given finished workout: it starts from that workout's
        /// template and preplay duration instead of the generator.
        /// </summary>
        public class StartMostRecentWorkoutActionWrapper : BusyModel.IBusyAction
        {
            private INavigationService navigationService;
            private ITherapistService therapistService;
            private ITrainingRoomService trainingRoomService;
            private readonly PatientLight patientLight;
            private readonly Workout workout;

            public StartMostRecentWorkoutActionWrapper(
                PatientLight patientLight, Workout workout, NavigationKeys key)
            {
                navigationService = InstanceFactory.GetInstance<INavigationService>();
                therapistService = InstanceFactory.GetInstance<ITherapistService>();
                trainingRoomService = InstanceFactory.GetInstance<ITrainingRoomService>();
                this.patientLight = patientLight;
                this.workout = workout;
                Key = key;
            }

            #region IBusyAction Members

            public NavigationKeys Key { get; set; }

            public Task Start(CancellationToken cancellationToken)
            {
                return StartMostRecentWorkout(cancellationToken);
            }

            /// <summary>
            /// The panel chooser receives the workout's template; the clone opens in edit-and-start
            /// state, and the commit, start and live preview steps match StartWorkoutActionWrapper.
            /// </summary>
            private async Task StartMostRecentWorkout(CancellationToken cancellationToken)
            {
            operationLoop:
                PatientPanelInstance patientPanelInstanceToBeUsed = await SharedMethods.ChoosePPI(patientLight, Key, workout.WorkoutTemplate, PatientPanelSelectorVisualStates.StartWorkout);
                if (patientPanelInstanceToBeUsed == null) return;
                WorkoutTemplateModel wbm = new WorkoutTemplateModel(workout.WorkoutTemplate.Clone(), patientPanelInstanceToBeUsed, UserType.Therapist, patientLight.ID, workout.PreplayDuration);

                await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, WorkoutTemplateVisualStates.EditAndStartState.ToString(), Key);
                // Cancelling the template goes back to the instance choice only when the
                // subscription has more than one patient panel instance; otherwise the flow ends.
                if (wbm.CanceledEdit == true)
                {
                    if (therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.Count >
                        1)
                        goto operationLoop;

                    return;
                }

                // -- Login + Start

                Workout workoutToSend = await CommitWorkout(patientLight, patientPanelInstanceToBeUsed, wbm.WorkoutTemplate, wbm.PreplayDuration);

                bool trainingSessionStarted = await trainingRoomService.LoginAndStartWorkout(patientLight.ID, patientPanelInstanceToBeUsed.GlobalId, cancellationToken, workoutToSend);
                if (!trainingSessionStarted) return;

                WorkoutReport livePreviewWorkoutReport = new WorkoutReport(workoutToSend);
                await navigationService.AwaitableNavigate(
                    "Views/WorkoutReportView.xaml",
                    new WorkoutReportModel(patientLight,
                    livePreviewWorkoutReport),
                    WorkoutReportVisualStates.LivePreview.ToString(), Key);
            }

            /// <summary>
            /// Same rule as StartWorkoutActionWrapper.CommitWorkout: a Ready parent workout is
            /// reused with its preplay updated, anything else is committed as a new workout.
            /// </summary>
            private async Task<Workout> CommitWorkout(PatientLight patientLight, PatientPanelInstance patientPanelInstanceToBeUsed, WorkoutTemplate workoutTemplate, PreplayDurationPreset preplayDuration)
            {

                Workout workoutToSend;

                if (workoutTemplate.Parent != null && workoutTemplate.Parent.WorkoutState == WorkoutState.Ready)
                {
                    workoutToSend = workoutTemplate.Parent;
                    workoutToSend.PreplayDurationString = Workout.GetPreplayDurationString(preplayDuration);
                }
                else
                {
                    workoutToSend = new Workout(
                       workoutTemplate.Serialize(),
                       DateTime.Now.Ticks,
                       therapistService.LoggedInTherapist.AdminID,
                       therapistService.LoggedInTherapist.ID,
                       patientPanelInstanceToBeUsed.GlobalId, preplayDuration);

                    await therapistService.CommitWorkouts(new ObservableCollection<Workout> { workoutToSend }, patientLight.ID);
                }

                return workoutToSend;
            }

            #endregion
        }

        /// <summary>
        /// Helpers for research workouts; each returns null when the user declines or a step fails,
        /// and StartWorkout treats null as a reason to go back to the generator.
        /// </summary>
        public static class StartResearchWorkoutHelpers
        {
            /// <summary>
            /// Looks the patient up among all members of the research; if absent, asks whether to
            /// add them and does so. Service errors leave whatever member was found, possibly null,
            /// and other exceptions are also logged with the research and patient IDs.
            /// </summary>
            public static async Task<ResearchMember> GetPatientAsResearchMember(Research research, PatientLight patientLight, ITherapistService therapistService, INavigationService navigationService, IDialogService dialogService, NavigationKeys Key)
            {
                ResearchMember member = null;
                try
                {
                    var allMembers = await ResearchesHelpers.GetAllResearchMembers(research, therapistService);
                    member = allMembers.FirstOrDefault(m => m.PatientId == patientLight.ID);

                    if (member == null)
                    {
                        if (await dialogService.ShowYesNoMessage("AddPatientToResearchQuestion") == DialogResponse.Yes)
                            member = await AddPatientToResearch(research, patientLight, therapistService, dialogService, navigationService, Key);
                    }
                }
                catch (EvvanorException)
                { }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "GPARM(R r, PL pl, ITS ts, INS ns, IDS ds)", research.ID, patientLight.ID);
                }
                return member;
            }

            /// <summary>
            /// Fetches the member's next research task and returns null when IsTaskOkToPerform
            /// rejects it. After a service error the method returns whatever task had been fetched
            /// before the failure.
            /// </summary>
            public static async Task<TherapistTask> GetTherapistTaskToPerformForMember(ResearchMember member, ITherapistService therapistService, IDialogService dialogService)
            {
                TherapistTask therapistTask = null;
                try
                {
                    therapistTask = await ResearchesHelpers.GetNextResearchTaskToPerformForMember(member, therapistService);
                    if (!await IsTaskOkToPerform(therapistTask, dialogService))
                        return null;
                }
                catch (EvvanorException)
                { }
                catch (Exception ex)
                {
                    ExceptionHandler.Handle(ex, "GTTTPFM(RM m, ITS ts, IDS ds)", member.PatientId);
                }
                return therapistTask;
            }

            /// <summary>
            /// Chooses a group, adds the patient to it, then re-reads that group's members to
            /// obtain the member record. If the patient is still missing, a failure message is
            /// shown, a ValueCannotBeNull error is logged and null is returned.
            /// </summary>
            private static async Task<ResearchMember> AddPatientToResearch(Research research, PatientLight patientLight, ITherapistService therapistService, IDialogService dialogService, INavigationService navigationService, NavigationKeys Key)
            {
                ResearchGroup selectedGroup = await SelectResearchGroupForPatient(research, navigationService, Key);
                if (selectedGroup == null) return null;

                if (!(await ResearchesHelpers.AddPatientToResearch(patientLight, research.ID, selectedGroup, dialogService, therapistService)))
                    return null;

                var resMembers = await therapistService.GetResearchMembersGroup(research.ID, selectedGroup.Name);
                ResearchMember member = resMembers.FirstOrDefault(m => m.PatientId == patientLight.ID);

                if (member == null)
                {
                    await dialogService.ShowMessage("operationFailed", "", true);
                    ExceptionHandler.Handle(new EvvanorException(EvvanorExceptionType.ValueCannotBeNull), "APTR(r r, pl p)");
                }
                return member;
            }

            /// <summary>
            /// Uses the first group directly, which is null for a research without groups; with
            /// more than one group, the user's choice from the selector, which may be null,
            /// replaces it.
            /// </summary>
            private static async Task<ResearchGroup> SelectResearchGroupForPatient(Research research, INavigationService navigationService, NavigationKeys Key)
            {
                ResearchGroup eligibleGroup = research.ResearchGroups.FirstOrDefault();
                if (research.GroupsCount > 1)
                {
                    ResearchGroupSelectorModel model = new ResearchGroupSelectorModel { Research = research };
                    await navigationService.AwaitableNavigate("Views/ResearchGroupSelectorView.xaml", model, Key);
                    eligibleGroup = model.SelectedGroup;
                }
                return eligibleGroup;
            }

            /// <summary>
            /// Rejects a missing task with a message. A dated task planned for another day needs a
            /// yes answer, so a task planned for yesterday asks first, while any-date tasks and
            /// tasks planned for today pass.
            /// </summary>
            private static async Task<bool> IsTaskOkToPerform(TherapistTask task, IDialogService dialogService)
            {
                if (task == null)
                {
                    await dialogService.ShowMessage("noTaskToPerformForPatientInThisResearch", "", true);
                    return false;
                }

                if (!task.IsAnyDateTask)
                {
                    if (task.DatePlanned.Date != DateTime.Now.Date)
                    {
                        if (await dialogService.ShowYesNoMessage("researchTaskIsNotPlannedForTodayQuestion") !=
                            DialogResponse.Yes)
                            return false;
                    }
                }

                return true;
            }

        }

        #endregion
    }
}
