/*
 * Drives a therapist screen that assigns a training plan to a patient by editing a
 * TrainingPlanAssignerModel in place: weekday flags, start date and target server. The service
 * constructor wires the commands and fills AvailableServers from the therapist service's online
 * and offline flags, and Initialize must then receive the model before any command runs, because
 * the commands dereference TrainingPlanAssigner. The count of ticked weekdays is compared with
 * TrainingPlan.WorkoutsPerWeek, both for the live hint text and for the final check before
 * assigning. No result object is returned; the outcome is left on the shared model, and the screen
 * navigates back.
 */
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.Common.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class TrainingPlanAssignerViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private DateTime _startDate;

        private ObservableCollection<ServerElement> _availableServers = new ObservableCollection<ServerElement>();

        private bool _isBusy;

        private TrainingPlanAssignerModel _trainingPlanAssigner;

        public TrainingPlanAssignerViewModel()
            : base()
        {
            // Only the dialog service is resolved here, so navigationService and therapistService
            // stay null and InitializeCommands is never called, which leaves every command
            // property null on this instance.
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            //This constructor is only for design-time
            _availableServers.Add(new ServerElement(ServerTypes.CloudServer));
            _availableServers.Add(new ServerElement(ServerTypes.OfflineServer));
            TrainingPlanAssigner = new TrainingPlanAssignerModel("", null);
            TrainingPlanAssigner.StartDate = DateTime.Today;
            TrainingPlanAssigner.SelectedServer = this.AvailableServers.FirstOrDefault();
        }

        public TrainingPlanAssignerViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITherapistService therapistService)
            : base()
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();

            if(therapistService.IsServerOnline)
            {
                _availableServers.Add(new ServerElement(ServerTypes.CloudServer));
            }
            if(therapistService.IsServerOffline)
            {
                _availableServers.Add(new ServerElement(ServerTypes.OfflineServer));
            }
            base.RegisterMe(this);
        }

        /// <summary>
        /// Builds a parameterless instance with Monday, Wednesday and Friday ticked and
        /// WorkoutsPerWeek set to 3. noSelectedDays then counts 3, so IsCorrectNoSelectedDays is
        /// true and SelectedNoDaysInfo returns the correct-number text.
        /// </summary>
        public static TrainingPlanAssignerViewModel GetViewModelWithThreeDaysSelectedAndCorrect()
        {
            TrainingPlanAssignerViewModel t = new TrainingPlanAssignerViewModel();
            t.TrainingPlanAssigner.Monday = true;
            t.TrainingPlanAssigner.Wednesday = true;
            t.TrainingPlanAssigner.Friday = true;

            TrainingPlan tp = new TrainingPlan();
            tp.WorkoutsPerWeek = 3;
            t.TrainingPlanAssigner.TrainingPlan = tp;

            // The day flags were set directly on the model, so the derived properties are
            // re-announced here.
            t.refreshSelectedNoDays();

            return t;
        }

        #region Properties
        /// <summary>
        /// The heading comes from the dialog service's text lookup by key, so it follows whatever
        /// text source that service uses.
        /// </summary>
        public string Title => dialogService.GetText("assignTrainingPlan");

        public string SubTitle => String.Empty;

        public RelayCommand BackCommand { get; set; }

        public RelayCommand StartTodayCommand { get; set; }

        public RelayCommand StartTomorrowCommand { get; set; }

        public RelayCommand StartDateCustomCommand { get; set; }

        /// <summary>
        /// The day flags live on the model, and this view model does not listen to its changes, so
        /// the view invokes this command to re-announce the derived day-count properties.
        /// </summary>
        public RelayCommand RefreshSelectedNoDaysInfo { get; set; }

        public RelayCommand AssignTrainingPlanCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public TrainingPlanAssignerModel TrainingPlanAssigner
        {
            get { return _trainingPlanAssigner; }
            set
            {
                _trainingPlanAssigner = value;
                RaisePropertyChanged("TrainingPlanAssigner");
            }
        }

        /// <summary>
        /// Returns one of three texts by comparing the ticked-day count with WorkoutsPerWeek. For
        /// example, 2 ticked days against 3 workouts gives the too-few text, and 4 against 3 gives
        /// the too-many text. The result is empty while there is no model or no training plan.
        /// </summary>
        public string SelectedNoDaysInfo
        {
            get
            {
                if (TrainingPlanAssigner != null && TrainingPlanAssigner.TrainingPlan != null)
                {
                    if (noSelectedDays < TrainingPlanAssigner.TrainingPlan.WorkoutsPerWeek)
                    {
                        return dialogService.GetText("youHaveSelectedTooFewDays");
                    }
                    else if (noSelectedDays > TrainingPlanAssigner.TrainingPlan.WorkoutsPerWeek)
                    {
                        return dialogService.GetText("youHaveSelectedTooManyDays");
                    }
                    else
                    {
                        return dialogService.GetText("youHaveSelectedCorrectNumberOfDays");
                    }
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// False whenever the model or its plan is missing, so a view bound to it treats an
        /// uninitialised screen as not valid.
        /// </summary>
        public bool IsCorrectNoSelectedDays
        {
            get{
                return TrainingPlanAssigner != null && TrainingPlanAssigner.TrainingPlan != null
                    && TrainingPlanAssigner.TrainingPlan.WorkoutsPerWeek == noSelectedDays;
            }
        }

        /// <summary>
        /// Before Initialize the model is null, so this is false and server selection reads as
        /// available until a model arrives.
        /// </summary>
        public bool IsLocalPatient
        {
            get
            {
                return TrainingPlanAssigner != null
                    && User.IsUserLocalOnly(TrainingPlanAssigner.PatientId);
            }
        }

        /// <summary>
        /// If the patient is local-only, he can only choose offline server
        /// Otherwise the user should be able to select his preferred server and decide
        /// if he wishes to save the data to cloud or offline
        /// </summary>
        public bool IsServerSelectionAvailable
        {
            get
            {
                return !IsLocalPatient;
            }
        }

        public ObservableCollection<ServerElement> AvailableServers
        {
            get { return _availableServers; }
            set
            {
                _availableServers = value;
                RaisePropertyChanged("AvailableServers");
            }
        }

        /// <summary>
        /// The parameter must be exactly a TrainingPlanAssignerModel, because GetType is compared
        /// for equality, so a subclass is rejected with the exception below. A null parameter fails
        /// at the GetType call instead. The start date is reset to today on every call, which
        /// overrides any date already on the model.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param.GetType() == typeof(TrainingPlanAssignerModel))
            {
                TrainingPlanAssigner = param as TrainingPlanAssignerModel;
                TrainingPlanAssigner.StartDate = DateTime.Today;
                refreshSelectedNoDays();
                //Local-only patients need to be assigned training plans to offline server
                if(IsLocalPatient)
                {
                    // FirstOrDefault yields null when the offline server was not added at
                    // construction. AssignTrainingPlanCommand later catches that null and reports
                    // a connection problem.
                    TrainingPlanAssigner.SelectedServer = this.AvailableServers.FirstOrDefault(
                        e => e.Type == ServerTypes.OfflineServer);
                }
                else
                { 
                    //Clinician needs to select the server
                    if(therapistService.IsServerOffline)
                    {
                        // The offline server is preferred whenever the service reports it
                        // available. The cloud server is used only otherwise.
                        TrainingPlanAssigner.SelectedServer = this.AvailableServers.FirstOrDefault(
                            e => e.Type == ServerTypes.OfflineServer);
                    }
                    else
                    {
                        TrainingPlanAssigner.SelectedServer = this.AvailableServers.FirstOrDefault(
                            e => e.Type == ServerTypes.CloudServer);
                    }
                }
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing training plan assigner model.");
            }
            // IsServerSelectionAvailable depends on the newly set model's patient, so the view is
            // told to re-read it after the model changes.
            RaisePropertyChanged("IsServerSelectionAvailable");
        }

        /// <summary>
        /// Returns the first date on or after start that falls on the given weekday. For example,
        /// with start on a Wednesday (3) and day Monday (1), the offset is (1 - 3 + 7) % 7 = 5. The
        /// same weekday gives 0 and returns start itself.
        /// </summary>
        private DateTime getNextWeekday(DateTime start, DayOfWeek day)
        {
            int daysToAdd = ((int)day - (int)start.DayOfWeek + 7) % 7;
            return start.AddDays(daysToAdd);
        }
        /// <summary>
        /// Counts the ticked weekdays, from 0 to 7. It reports 0 when the model or its training
        /// plan is null, so the comparisons above never dereference a missing plan.
        /// </summary>
        private int noSelectedDays
        {
            get
            {
                int noSelectedDays = 0;
                if(TrainingPlanAssigner != null && TrainingPlanAssigner.TrainingPlan != null)
                { 
                    if(TrainingPlanAssigner.Monday)
                    {
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Tuesday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Wednesday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Thursday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Friday)
                    {
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Saturday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Sunday)
                    { 
                        noSelectedDays++;
                    }
                }
                return noSelectedDays;
            }
        }

        /// <summary>
        /// Holds a date separate from TrainingPlanAssigner.StartDate. The start-date commands write
        /// only the model's date, not this one.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                RaisePropertyChanged("StartDate");
            }
        }
    #endregion
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
                {
                    // The cancel flag is left on the shared model so its state records that this
                    // edit was abandoned.
                    TrainingPlanAssigner.CanceledEdit = true;
                    await navigationService.GoBack(Key);
                });

            StartTodayCommand = new RelayCommand(()=>
                {
                    TrainingPlanAssigner.StartDate = DateTime.Today;
                });

            StartTomorrowCommand = new RelayCommand(()=>
                {
                    TrainingPlanAssigner.StartDate = DateTime.Today.AddDays(1);
                });

            // Opens the date selector seeded with today and waits until it returns. The picked
            // date is kept only if it differs from the initial value and is not in the past;
            // otherwise the model's current start date stays unchanged.
            StartDateCustomCommand = new RelayCommand(async ()=>
                {
                    DateSelectorModel m = new DateSelectorModel(DateTime.Today);
                    await navigationService.AwaitableNavigate("SharedViews/DateSelectorView.xaml", m, Key);
                    if(m.Date != m.DateInitial && m.Date >= DateTime.Today)
                    {
                        TrainingPlanAssigner.StartDate = m.Date;
                    }
                });

            RefreshSelectedNoDaysInfo = new RelayCommand(refreshSelectedNoDays);

            // Runs its checks in a fixed order: start date not past, at least one day, day count
            // equal to WorkoutsPerWeek, a server chosen, then that server reachable. The first
            // failure shows a message and returns without navigating. Nothing is saved here;
            // success only navigates back, with the choices left on the model.
            AssignTrainingPlanCommand = new RelayCommand(async () =>
                {
                    // The date is checked again here, since the model's StartDate may have been
                    // set elsewhere, such as by Initialize on a previous day.
                    if(TrainingPlanAssigner.StartDate < DateTime.Today)
                    {
                        await dialogService.ShowMessage(
                            "selectedDateIsTooLow",
                            "",
                            DialogButton.OK,
                            DialogImage.Warning);
                        return;
                    }

                    if(!TrainingPlanAssigner.Monday
                        && !TrainingPlanAssigner.Tuesday
                        && !TrainingPlanAssigner.Wednesday
                        && !TrainingPlanAssigner.Thursday
                        && !TrainingPlanAssigner.Friday
                        && !TrainingPlanAssigner.Saturday
                        && !TrainingPlanAssigner.Sunday
                    )
                    { 
                        await dialogService.ShowMessage(
                            "atLeastOneOfTheDaysMustBeSelected",
                            "",
                            DialogButton.OK,
                            DialogImage.Warning);
                        return;
                    }
                    // Recounts the days inline. Unlike noSelectedDays, it has no null check on
                    // TrainingPlan, so a missing plan fails at the comparison below rather than
                    // counting 0.
                    int noSelectedDays = 0;
                    if(TrainingPlanAssigner.Monday)
                    {
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Tuesday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Wednesday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Thursday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Friday)
                    {
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Saturday)
                    { 
                        noSelectedDays++;
                    }
                    if(TrainingPlanAssigner.Sunday)
                    { 
                        noSelectedDays++;
                    }
                    // For example, with 4 days ticked and 3 workouts per week, the second branch
                    // shows the too-many message and the assignment stops.
                    if(noSelectedDays < TrainingPlanAssigner.TrainingPlan.WorkoutsPerWeek)
                    {
                        await dialogService.ShowMessage(
                            String.Format("tooLittleSelectedDays"),
                            "",
                            DialogButton.OK,
                            DialogImage.Warning);
                        return;
                    }
                    else if(noSelectedDays > TrainingPlanAssigner.TrainingPlan.WorkoutsPerWeek)
                    {
                        await dialogService.ShowMessage(
                            String.Format("tooManySelectedDays"),
                            "",
                            DialogButton.OK,
                            DialogImage.Warning);
                        return;
                    }
                    //Check if Internet is enabled in the event the training plan is assigned to cloud
                    if(TrainingPlanAssigner.SelectedServer == null)
                    {
                        await dialogService.ShowMessage("couldNotConnectToTheInternet.PleaseCheckYourInternetConnection", "info", isTextKey: true);
                        return;
                    }
                    // AvailableServers was built once at construction, so the service is asked
                    // again whether the chosen kind of server is available now. A server type not
                    // listed here skips both checks.
                    switch(TrainingPlanAssigner.SelectedServer.Type)
                    {
                        case ServerTypes.CloudServer:
                        {
                            //Cloud
                            if(!therapistService.IsServerOnline)
                            {
                                await dialogService.ShowMessage("couldNotConnectToTheInternet.PleaseCheckYourInternetConnection", "info", isTextKey: true);
                                return;
                            }
                            break;
                        }
                        case ServerTypes.OfflineServer:
                        {
                            if(!therapistService.IsServerOffline)
                            {
                                await dialogService.ShowMessage("couldNotConnectToTheInternet.PleaseCheckYourInternetConnection", "info", isTextKey: true);
                                return;
                            }
                            break;
                        }
                    }
                    await navigationService.GoBack(Key);

                });
        }

        /// <summary>
        /// Only raises change notifications; the values themselves are recomputed by the property
        /// getters when the view reads them.
        /// </summary>
        private void refreshSelectedNoDays()
        {
            RaisePropertyChanged("SelectedNoDaysInfo");
            RaisePropertyChanged("IsCorrectNoSelectedDays");
        }

        /// <summary>
        /// These explicit interface members forward navigation events and the key to the base
        /// class, so callers through IViewModel get the base behaviour.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => base.Key;
    }
}
