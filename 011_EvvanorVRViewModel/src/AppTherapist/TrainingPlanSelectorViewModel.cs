/*
 * Lists training plan templates for either the institution or the logged-in therapist and lets the
 * user pick, preview, create, edit, copy, remove or import them. The tab in SelectedTab decides
 * which owner scope every service call uses: an empty therapist ID for Institutional, the
 * logged-in therapist's ID for Therapist. Most commands follow the same sequence: an optional
 * password check, loading the full plan, an awaited navigation to another view, then a refresh
 * through RefreshFilteredTrainingPlans. The refresh replaces the backing list and restores the
 * selection by ID. Results go back to the calling view through Model.TrainingPlan before GoBack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.WebServicesClient.Server;
using Microsoft.Win32;
using Evvanor.Common.Server;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Models;

namespace Evvanor.VR.ViewModel.AppTherapist {
    /// <summary>
    /// Initialize must run before any command, because the commands read Model. The tab, name
    /// filter and view state survive between uses of the same instance.
    /// </summary>
    public class TrainingPlanSelectorViewModel : BaseViewModel, IViewModel {

        private string _title;

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private bool _isBusy;

        private ObservableCollection<TrainingPlan> _filteredTrainingPlans;

        private TrainingPlan _selectedTrainingPlan;
        /// <summary>
        /// UserType.None marks an instance that has not been initialized yet. Initialize switches
        /// it to Therapist on its first run only.
        /// </summary>
        private UserType _selectedTab = UserType.None;

        private TrainingPlanSelectorModel _model;
        /// <summary>
        /// Holds the visual state name passed to Initialize. ChooseTrainingPlanCommand compares it
        /// with the Lister enum name to decide between previewing and returning a plan.
        /// </summary>
        private string _viewState;
        /// <summary>
        /// Created lazily by the RefreshFilteredTrainingPlans property, so every refresh goes
        /// through the same wrapper instance.
        /// </summary>
        private SelfCancellingAsyncTaskWrapper<Task> refreshFilteredTrainingPlans;
        private bool _isFilterMenuVisible;
        private string _byNameFilter;

        /// <summary>
        /// Fills the list with 20 placeholder plans (4 weeks, 2 workouts per week) and selects the
        /// first one. No services are stored and no commands are built, so only Title, the list and
        /// the selection are usable on this instance.
        /// </summary>
        public TrainingPlanSelectorViewModel() {
            _filteredTrainingPlans = new ObservableCollection<TrainingPlan>();
            for(int i = 0; i < 20; i++) {
                var tp = new TrainingPlan() { WeeksNumber = 4, WorkoutsPerWeek = 2 };
                FilteredTrainingPlans.Add(tp);
            }
            SelectedTrainingPlan = FilteredTrainingPlans.FirstOrDefault();
        }
        /// <summary>
        /// Commands are built here, once per instance. Their lambdas read the injected services,
        /// Model and SelectedTab when they execute, not when they are built.
        /// </summary>
        public TrainingPlanSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService) {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe<TrainingPlanSelectorViewModel>(this);
        }

        /// <summary>
        /// Builds a placeholder instance whose title matches the requested visual state. Only the
        /// dialog service is taken from InstanceFactory, because GetText needs it.
        /// </summary>
        public static TrainingPlanSelectorViewModel GetDefualtViewModelWithVisualState(string visualState) {
            var vm = new TrainingPlanSelectorViewModel();

            vm.dialogService = InstanceFactory.GetInstance<IDialogService>();

            // SelectorToSchedule is passed to ParseEnum as the default value. Only the two listed
            // states set a title; any other state leaves _title null.
            switch(visualState.ParseEnum(TrainingPlanSelectorViewStates.SelectorToSchedule)) {
                case TrainingPlanSelectorViewStates.SelectorToSchedule:
                    vm._title = vm.dialogService.GetText("selectTrainingPlan");
                    break;
                case TrainingPlanSelectorViewStates.Lister:
                    vm._title = vm.dialogService.GetText("trainingPlanTemplates");
                    break;
            }

            return vm;
        }

        /// <summary>
        /// Raised after the selection changes, so the view can bring SelectedTrainingPlan into
        /// view. Some call sites raise it without checking for subscribers.
        /// </summary>
        public event ListBoxScrollTo ScrollToSelectedTrainingPlanEvent;

        public string Title {
            get { return _title; }
        }

        public string SubTitle {
            get { return string.Empty; }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand<string> ChangeTabCommand { get; set; }
        public RelayCommand CreateNewTrainingPlanCommand { get; set; }
        public RelayCommand CopyAsInstitutionalTrainingPlanCommand { get; set; }
        public RelayCommand CopyAsTherapistTrainingPlanCommand { get; set; }
        public RelayCommand<TrainingPlan> EditTrainingPlanTemplateCommand { get; set; }
        public RelayCommand<TrainingPlan> RemoveTrainingPlanCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand ChooseTrainingPlanCommand { get; set; }
        public RelayCommand LoadFromFileCommand { get; set; }

        public RelayCommand GetFilterMenuCommand { get; set; }
        public RelayCommand CloseFilterMenuCommand { get; set; }
        public RelayCommand FilterElementsByNameCommand { get; set; }
        public bool IsBusy {
            get { return _isBusy; }
            set {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// The getter turns a null backing value into an empty string, so filtering code never sees
        /// null. The setter also raises IsByNameFilterOn because that value derives from the same
        /// field.
        /// </summary>
        public string ByNameFilter {
            get {
                if(_byNameFilter == null) {
                    _byNameFilter = string.Empty;
                }
                return _byNameFilter;
            }
            set {
                _byNameFilter = value;
                RaisePropertyChanged("ByNameFilter");
                RaisePropertyChanged("IsByNameFilterOn");
            }
        }


        /// <summary>
        /// Compares the backing field directly. It is true only when the field holds exactly an
        /// empty string, and false while the field is still null or holds any text.
        /// </summary>
        public bool IsByNameFilterOn
        {
            get { return _byNameFilter == string.Empty; }
        }

        /// <summary>
        /// With an empty filter, the getter returns the stored collection itself. Otherwise it
        /// returns a new collection of plans whose Name contains the filter, ignoring case. For
        /// example, filter "ARM" keeps "Upper arm routine". Items added to a filtered result do not
        /// reach the stored list.
        /// </summary>
        public ObservableCollection<TrainingPlan> FilteredTrainingPlans
        {
            get
            {
                if (_filteredTrainingPlans == null)
                {
                    _filteredTrainingPlans = new ObservableCollection<TrainingPlan>();
                }
                ObservableCollection<TrainingPlan> filteredElements;
                
                if (ByNameFilter == "")
                {
                    filteredElements = _filteredTrainingPlans;
                }
                else
                {
                    filteredElements =
                        new ObservableCollection<TrainingPlan>(
                            _filteredTrainingPlans.Where(e => e.Name.ToLower().Contains(ByNameFilter.ToLower())));
                }

                return filteredElements;
            }
            // Replaces the unfiltered backing list. The getter applies the current ByNameFilter on
            // the next read.
            set
            {
                _filteredTrainingPlans = value;
                RaisePropertyChanged("FilteredTrainingPlans");
            }
        }

        /// <summary>
        /// Also raises IsAnyTrainingPlanSelected, which is derived from this value.
        /// </summary>
        public TrainingPlan SelectedTrainingPlan {
            get { return _selectedTrainingPlan; }
            set {
                _selectedTrainingPlan = value;
                RaisePropertyChanged("SelectedTrainingPlan");
                RaisePropertyChanged("IsAnyTrainingPlanSelected");
            }
        }

        /// <summary>
        /// Raises the tab-derived flags together, so bindings on IsInstitutionTabSelected,
        /// IsMineTabSelected and CanUserAddTemplate update along with the tab.
        /// </summary>
        public UserType SelectedTab {
            get { return _selectedTab; }
            set {
                _selectedTab = value;

                RaisePropertyChanged("SelectedTab");
                RaisePropertyChanged("IsInstitutionTabSelected");
                RaisePropertyChanged("IsMineTabSelected");
                RaisePropertyChanged("CanUserAddTemplate");
            }
        }

        public bool IsFilterMenuVisible
        {
            get { return _isFilterMenuVisible; }
            set
            {
                _isFilterMenuVisible = value;
                RaisePropertyChanged("IsFilterMenuVisible");
            }
        }

        public TrainingPlanSelectorModel Model {
            get { return _model; }
            set {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        public bool IsAnyTrainingPlanSelected {
            get { return SelectedTrainingPlan != null; }
        }

        public bool IsInstitutionTabSelected {
            get { return SelectedTab == UserType.Institutional; }
        }

        public bool IsMineTabSelected {
            get { return SelectedTab == UserType.Therapist; }
        }

        /// <summary>
        /// Returns true regardless of the selected tab.
        /// </summary>
        public bool CanUserAddTemplate {
            get {
                return true;
            }
        }

        /// <summary>
        /// param must be non-null, and its runtime type must be exactly TrainingPlanSelectorModel;
        /// a derived type also reaches the exception. The filter menu and name filter are reset on
        /// every call, so each visit starts with the full list.
        /// </summary>
        public async void Initialize(object param, string visualStateName = null) {

            // Only the first initialization picks a tab, so returning to this view keeps the tab
            // the user chose last time.
            if(SelectedTab == UserType.None) {
                SelectedTab = UserType.Therapist;
            }
            IsFilterMenuVisible = false;
            ByNameFilter = "";
            if(param.GetType() == typeof(TrainingPlanSelectorModel)) {
                Model = param as TrainingPlanSelectorModel;
                // The list is fetched before _viewState is stored and before the title is set.
                await RefreshFilteredTrainingPlans.RunTask();
                _viewState = visualStateName;
            } else {
                throw new EvvanorException("Invalid arguments when initializing training plan selector view model.");
            }

            // The title is chosen the same way as in GetDefualtViewModelWithVisualState. Any state
            // other than the two listed keeps the previous title.
            switch(visualStateName.ParseEnum(TrainingPlanSelectorViewStates.SelectorToSchedule)) {
                case TrainingPlanSelectorViewStates.SelectorToSchedule:
                    _title = dialogService.GetText("selectTrainingPlan");
                    break;
                case TrainingPlanSelectorViewStates.Lister:
                    _title = dialogService.GetText("trainingPlanTemplates");
                    break;
            }
            // Asks the navigation service to rebuild its menu after the title has changed.
            navigationService.RequestMenuRefresh();
        }

        private void InitializeCommands() {
            // Clearing Model.TrainingPlan tells the caller that nothing was chosen when the user
            // leaves with Back.
            BackCommand = new RelayCommand(async () => {
                Model.TrainingPlan = null;
                await navigationService.GoBack(Key);
            });

            // The tab name arrives as a string from the view. Clicking the tab that is already
            // active returns early, so no fetch is made.
            ChangeTabCommand = new RelayCommand<string>(async tab => {
                var selectedTab = tab.ParseEnum<UserType>();
                
                if(selectedTab == SelectedTab)
                    return;

                SelectedTab = selectedTab;
                await RefreshFilteredTrainingPlans.RunTask();
            });

            // Model.TrainingPlan is set to a new 4-week plan with 3 workouts per week. The
            // TrainingPlanModel handed to the editor is a separate object that carries only the
            // owner type.
            CreateNewTrainingPlanCommand = new RelayCommand(async () => {
                Model.TrainingPlan = new TrainingPlan() { WeeksNumber = 4, WorkoutsPerWeek = 3 };
                var tpm = new TrainingPlanModel();
                tpm.TrainingPlanOwnerType = SelectedTab;

                // Only the Institutional tab requires the therapist password. A null result
                // cancels the creation before any navigation happens.
                switch(SelectedTab) {
                    case UserType.Institutional:
                        var actionPassword = await checkTherapistPassword();
                        if(actionPassword == null)
                            return;
                        break;
                }

                await navigationService.AwaitableNavigate("Views/TrainingPlanView.xaml", tpm, TrainingPlanVisualStates.CreateState.ToString(), Key);

                // After a saved edit, the list is refreshed and the plan whose ID matches
                // tpm.TrainingPlan becomes selected. SingleOrDefault throws if two listed plans
                // share that ID.
                if(tpm.CanceledEdit)
                    return;
                await RefreshFilteredTrainingPlans.RunTask();
                SelectedTrainingPlan = FilteredTrainingPlans.SingleOrDefault(x => x.ID == tpm.TrainingPlan.ID);
                ScrollToSelectedTrainingPlanEvent();
            });

            // Creates an institutional copy of the selected plan. The password is checked before
            // anything is loaded.
            CopyAsInstitutionalTrainingPlanCommand = new RelayCommand(async () => {
                var actionPassword = await checkTherapistPassword();
                if(actionPassword == null)
                    return;

                var selectedTrainingPlanFull = await loadTrainingPlanFull(SelectedTrainingPlan.ID);
                // loadTrainingPlanFull returns null on a service error or when no tab is set, and
                // the command stops there.
                if(selectedTrainingPlanFull == null) return;
                var tncm = new TemplateNameChangeModel { Name = selectedTrainingPlanFull.Name, Description = selectedTrainingPlanFull.Description };

                TrainingPlan copiedTrainingPlan;
                // Each pass shows the name dialog again and takes a fresh clone of the loaded
                // plan. Cancelling the server selector returns to the name dialog through
                // continue. Cancelling the name dialog ends the command.
                while(true) {
                    await navigationService.AwaitableNavigate("Views/TemplateNameChangeView.xaml", tncm, Key);
                    if(tncm.CanceledEdit)
                        return;

                    copiedTrainingPlan = selectedTrainingPlanFull.Clone();

                    IsBusy = true;
                    int copiedTrainingPlanId;
                    try {
                        try {
                            var selectedServerType = ServerTypes.Origin;
                            // The server choice is offered only when the clone has ID 0 and a
                            // companion server exists. Otherwise the copy is committed to the
                            // Origin server.
                            if(copiedTrainingPlan.ID == 0 && therapistService.CompanionServer != null) {
                                var ssm = new ServerSelectorModel();
                                await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                                if(ssm.IsCanceled) {
                                    IsBusy = false;
                                    continue;
                                }
                                selectedServerType = ssm.ServerType;
                            }
                            // The empty therapist ID stores the copy in the institutional scope,
                            // the same value the other institutional calls in this class pass.
                            copiedTrainingPlanId = await therapistService.CommitTrainingPlan(copiedTrainingPlan, therapistService.LoggedInTherapist.AdminID, "", selectedServerType);
                        } catch(EvvanorException) {
                            IsBusy = false;
                            return;
                        }

                        var createdTrainingPlan = copiedTrainingPlan;
                        createdTrainingPlan.ID = copiedTrainingPlanId;
                        // The view switches to the Institutional tab before refreshing, so the new
                        // copy is in the fetched list and can be selected by the returned ID.
                        SelectedTab = UserType.Institutional;
                        await RefreshFilteredTrainingPlans.RunTask();
                        SelectedTrainingPlan = FilteredTrainingPlans.SingleOrDefault(x => x.ID == createdTrainingPlan.ID);
                        // When the new copy is missing from the refreshed list, this exception
                        // goes to the outer catch and reaches ExceptionHandler with the given tag.
                        if(SelectedTrainingPlan == null)
                            throw new EvvanorException("Cannot find copied training plan");
                        SelectedTrainingPlan.IsSelected = true;
                        ScrollToSelectedTrainingPlanEvent();
                    } catch(Exception ex) {
                        ExceptionHandler.Handle(ex, "CAITPC");
                    }
                    break;
                }
                IsBusy = false;
            });

            // Same flow as the institutional copy, but with no password check. The copy is
            // committed under the logged-in therapist's ID, and the selection work runs after the
            // loop.
            CopyAsTherapistTrainingPlanCommand = new RelayCommand(async () => {
                var selectedTrainingPlanFull = await loadTrainingPlanFull(SelectedTrainingPlan.ID);
                if(selectedTrainingPlanFull == null) return;
                var tncm = new TemplateNameChangeModel { Name = selectedTrainingPlanFull.Name, Description = selectedTrainingPlanFull.Description };

                TrainingPlan copiedTrainingPlan;
                int copiedTrainingPlanId;
                while(true) {
                    await navigationService.AwaitableNavigate("Views/TemplateNameChangeView.xaml", tncm, Key);
                    if(tncm.CanceledEdit)
                        return;

                    copiedTrainingPlan = selectedTrainingPlanFull.Clone();

                    IsBusy = true;
                    try {
                        var selectedServerType = ServerTypes.Origin;
                        if(copiedTrainingPlan.ID == 0 && therapistService.CompanionServer != null) {
                            var ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                            if(ssm.IsCanceled) {
                                IsBusy = false;
                                continue;
                            }
                            selectedServerType = ssm.ServerType;
                        }
                        // Any EvvanorException from the server selector or the commit ends the
                        // command, with IsBusy cleared.
                        copiedTrainingPlanId = await therapistService.CommitTrainingPlan(copiedTrainingPlan, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, selectedServerType);
                    } catch(EvvanorException) {
                        IsBusy = false;
                        return;
                    }
                    break;
                }
                try {
                    var createdTrainingPlan = copiedTrainingPlan;
                    createdTrainingPlan.ID = copiedTrainingPlanId;
                    // The view switches to the Therapist tab so the refreshed list contains the
                    // copy committed under the therapist's ID.
                    SelectedTab = UserType.Therapist;
                    await RefreshFilteredTrainingPlans.RunTask();
                    SelectedTrainingPlan = FilteredTrainingPlans.SingleOrDefault(x => x.ID == createdTrainingPlan.ID);
                    if(SelectedTrainingPlan == null)
                        throw new EvvanorException("Cannot find copied training plan");
                    SelectedTrainingPlan.IsSelected = true;
                    ScrollToSelectedTrainingPlanEvent();
                } catch(Exception ex) {
                    ExceptionHandler.Handle(ex, "CATTPC");
                }
                IsBusy = false;
            });

            // Only institutional templates require the password. The editor opens in
            // EditAndSaveState for the given plan, or for the current selection when tp is null.
            EditTrainingPlanTemplateCommand = new RelayCommand<TrainingPlan>(async tp => {
                switch(SelectedTab) {
                    case UserType.Institutional:
                        var actionPassword = await checkTherapistPassword();
                        if(actionPassword == null)
                            return;
                        break;
                }
                await editTrainingPlanTemplate(tp, TrainingPlanVisualStates.EditAndSaveState);
            });

            // A null plan raises an exception rather than being ignored. A No answer in the
            // confirmation stops the command before IsBusy is set.
            RemoveTrainingPlanCommand = new RelayCommand<TrainingPlan>(async tp => {
                if(tp == null) {
                    throw new EvvanorException("Cannot find selected training plan");
                }

                var selectedAction = await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedTrainingPlan?", string.Empty, tp.Name);
                if(selectedAction == DialogResponse.No)
                    return;

                IsBusy = true;
                try {
                    // In the Institutional case, the password is asked after the confirmation and
                    // only then is the plan removed with an empty therapist ID. With no tab set,
                    // nothing is removed and nothing is refreshed.
                    switch(SelectedTab) {
                        case UserType.Institutional:
                            var actionPassword = await checkTherapistPassword();
                            if(actionPassword == null) {
                                IsBusy = false;
                                return;
                            }
                            await therapistService.RemoveTrainingPlan(tp.ID, therapistService.LoggedInTherapist.AdminID, string.Empty);
                            break;
                        case UserType.Therapist:
                            await therapistService.RemoveTrainingPlan(tp.ID, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID);
                            IsBusy = false;
                            break;
                        default:
                            IsBusy = false;
                            return;
                    }
                } catch(EvvanorException) {
                    IsBusy = false;
                    return;
                }
                IsBusy = false;
                // The list is refreshed only after a successful removal. The selection is cleared
                // if the removed plan was selected.
                await RefreshFilteredTrainingPlans.RunTask();
            });

            // CanRun on the patient panel instance decides whether the plan can be used there. If
            // so, the full plan is loaded into Model.TrainingPlan and the view returns to its
            // caller, which reads the plan from Model.
            FinishCommand = new RelayCommand(async () => {
                var tp = SelectedTrainingPlan;
                if(!Model.PatientPanelInstanceToBeUsed.CanRun(tp)) {
                    await dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info", true);
                    return;
                }

                IsBusy = true;
                Model.TrainingPlan = await loadTrainingPlanFull(tp.ID);
                if(Model.TrainingPlan == null) {
                    IsBusy = false;
                    return;
                }
                IsBusy = false;
                await navigationService.GoBack(Key);
            });

            // Works like FinishCommand, except that in the Lister state the plan is only previewed
            // and the view stays open.
            ChooseTrainingPlanCommand = new RelayCommand(async () => {

                var tp = SelectedTrainingPlan;
                if(!Model.PatientPanelInstanceToBeUsed.CanRun(tp)) {
                    await dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info", true);
                    return;
                }
                if(_viewState == TrainingPlanSelectorViewStates.Lister.ToString()) {
                    await previewTrainingPlanTemplate(tp);
                    return;
                }

                IsBusy = true;
                Model.TrainingPlan = await loadTrainingPlanFull(tp.ID);
                if(Model.TrainingPlan == null) {
                    IsBusy = false;
                    return;
                }
                IsBusy = false;
                await navigationService.GoBack(Key);
            });

            LoadFromFileCommand = new RelayCommand(async () => {
                // Several encrypted .bin files can be chosen at once.
                var fd = new OpenFileDialog {
                    Filter = "Binary files (.bin)|*.bin",
                    RestoreDirectory = true,
                    Multiselect = true,
                };
                if(fd.ShowDialog() != true)
                    return;

                // Every file is read before any plan is parsed. One unreadable file aborts the
                // whole import before anything is committed.
                var bytesList = new List<byte[]>();
                foreach(var fileName in fd.FileNames) {
                    try {
                        var fileBytes = File.ReadAllBytes(fileName);
                        bytesList.Add(fileBytes);
                    } catch {
                        await dialogService.ShowMessage("unableToUseSelectedFile", "", true);
                        return;
                    }
                }
                // Plans are committed one by one. If a password prompt or server selector is
                // cancelled, or any step throws, the remaining files are skipped and the list is
                // not refreshed, but plans committed earlier stay stored. A file that parses to
                // null is skipped silently.
                foreach(var fileBytes in bytesList) {
                    try {
                    var trainingPlan = TrainingPlan.ParseEncryptedBytes(fileBytes);
                    if(trainingPlan != null) {
                        if(SelectedTab == UserType.Institutional) {
                            var actionPassword = await checkTherapistPassword();
                            // Both a null and an empty password result stop the import here.
                            if(string.IsNullOrEmpty(actionPassword))
                                return;
                        }
                        var selectedServerType = ServerTypes.Origin;
                        if(trainingPlan.ID == 0 && therapistService.CompanionServer != null) {
                            var ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                            if(ssm.IsCanceled)
                                return;
                            selectedServerType = ssm.ServerType;
                        }
                        // The owner scope follows the tab: an empty therapist ID for
                        // Institutional, otherwise the logged-in therapist's ID.
                        await therapistService.CommitTrainingPlan(trainingPlan, therapistService.LoggedInTherapist.AdminID, SelectedTab == UserType.Institutional ? string.Empty : therapistService.LoggedInTherapist.ID, selectedServerType);
                    }
                    } catch {
                        await dialogService.ShowMessage("unableToUseSelectedFile", "", true);
                        return;
                    }
                }
                await RefreshFilteredTrainingPlans.RunTask();
                if(ScrollToSelectedTrainingPlanEvent != null)
                    ScrollToSelectedTrainingPlanEvent();
            });

            // Opening and closing both clear the name filter, so the menu always starts empty and
            // closing it shows the full list.
            GetFilterMenuCommand = new RelayCommand(() =>
            {
                IsFilterMenuVisible = !IsFilterMenuVisible;
                ResetFilter();
            });

            CloseFilterMenuCommand = new RelayCommand(() =>
            {
                IsFilterMenuVisible = false;
                ResetFilter();
            });

            // No filtering happens here. Raising the change makes bindings read
            // FilteredTrainingPlans again, and its getter applies ByNameFilter.
            FilterElementsByNameCommand = new RelayCommand(() =>
            {
                RaisePropertyChanged("FilteredTrainingPlans");
            });
        }

        private void ResetFilter()
        {
            ByNameFilter = string.Empty;
        }

        /// <summary>
        /// Fetches the full plan in the scope of the current tab. It returns null when the service
        /// throws an EvvanorException or when no tab is set, and every caller treats null as a
        /// reason to stop.
        /// </summary>
        private async Task<TrainingPlan> loadTrainingPlanFull(int trainingPlanId) {
            IsBusy = true;
            TrainingPlan trainingPlan;
            try {
                switch(SelectedTab) {
                    case UserType.Institutional:
                        trainingPlan = await therapistService.GetTrainingPlan(trainingPlanId, therapistService.LoggedInTherapist.AdminID, string.Empty);
                        break;
                    case UserType.Therapist:
                        trainingPlan = await therapistService.GetTrainingPlan(trainingPlanId, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID);
                        break;
                    default:
                        return null;
                }
            } catch(EvvanorException) {
                IsBusy = false;
                return null;
            }
            IsBusy = false;
            return trainingPlan;
        }

        /// <summary>
        /// Builds the wrapper on first access around refreshFilteredTrainingPlansMethod and reuses
        /// it for every later refresh.
        /// </summary>
        private SelfCancellingAsyncTaskWrapper<Task> RefreshFilteredTrainingPlans => refreshFilteredTrainingPlans ?? (refreshFilteredTrainingPlans = new SelfCancellingAsyncTaskWrapper<Task>(refreshFilteredTrainingPlansMethod));
        /// <summary>
        /// Fetches the plan list for the current tab, replaces the backing list and reselects the
        /// previously selected plan by ID. With no tab set, the list becomes empty.
        /// </summary>
        private async Task refreshFilteredTrainingPlansMethod(CancellationToken cancellationToken) {
            IsBusy = true;
            ObservableCollection<TrainingPlan> trainingPlans = new ObservableCollection<TrainingPlan>();
            try {
                switch(SelectedTab) {
                    case UserType.Institutional:
                        trainingPlans = await therapistService.GetTrainingPlans(therapistService.LoggedInTherapist.AdminID, string.Empty);
                        break;
                    case UserType.Therapist:
                        trainingPlans = await therapistService.GetTrainingPlans(therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID);
                        break;
                }
            } catch(EvvanorException) {
                IsBusy = false;
                return;
            }

            // If the token is cancelled by the time the fetch returns, the fetched list is dropped
            // and the displayed list stays unchanged.
            if(cancellationToken.IsCancellationRequested)
                return;
            // The selected ID is read after the fetch, so a selection made while the fetch was
            // running is the one kept.
            long selectedId = SelectedTrainingPlan == null ? 0 : SelectedTrainingPlan.ID;
            _filteredTrainingPlans = trainingPlans;

            RaisePropertyChanged("FilteredTrainingPlans");
            // The match goes through the filtered getter. For example, if plan 42 was selected and
            // is still in the new list, it stays selected. If it is gone, or the name filter hides
            // it, the selection becomes null.
            SelectedTrainingPlan = FilteredTrainingPlans.FirstOrDefault(tp => tp.ID == selectedId);
            IsBusy = false;
        }

        /// <summary>
        /// Delegates to the shared password dialog with this view's navigation key. Callers treat a
        /// null result as refusal and stop.
        /// </summary>
        private async Task<string> checkTherapistPassword() {
            return await SharedMethods.CheckTherapistPassword(navigationService, dialogService, therapistService, Key);
        }

        /// <summary>
        /// Loads the full plan, falling back to the current selection when tp is null, and opens
        /// the editor in the requested state. The list is refreshed whether the edit was saved or
        /// cancelled, so changes made by the editor show up.
        /// </summary>
        private async Task editTrainingPlanTemplate(TrainingPlan tp, TrainingPlanVisualStates targetState) {
            IsBusy = true;
            Model.TrainingPlan = tp != null ? await loadTrainingPlanFull(tp.ID) : await loadTrainingPlanFull(SelectedTrainingPlan.ID);
            if(Model.TrainingPlan == null) {
                IsBusy = false;
                return;
            }
            IsBusy = false;
            var tpm = new TrainingPlanModel(Model.PatientPanelInstanceToBeUsed, Model.TrainingPlan, SelectedTab);

            await navigationService.AwaitableNavigate("Views/TrainingPlanView.xaml", tpm, targetState.ToString(), Key);

            if(tpm.CanceledEdit) {

                await RefreshFilteredTrainingPlans.RunTask();
                return;
            }
            await RefreshFilteredTrainingPlans.RunTask();
        }

        /// <summary>
        /// Same sequence as editTrainingPlanTemplate, but the editor always opens in PreviewState.
        /// The list is refreshed after either outcome.
        /// </summary>
        private async Task previewTrainingPlanTemplate(TrainingPlan tp) {
            IsBusy = true;
            Model.TrainingPlan = tp != null ? await loadTrainingPlanFull(tp.ID) : await loadTrainingPlanFull(SelectedTrainingPlan.ID);
            if(Model.TrainingPlan == null) {
                IsBusy = false;
                return;
            }
            IsBusy = false;
            var tpm = new TrainingPlanModel(Model.PatientPanelInstanceToBeUsed, Model.TrainingPlan ,SelectedTab);

            await navigationService.AwaitableNavigate("Views/TrainingPlanView.xaml", tpm, TrainingPlanVisualStates.PreviewState.ToString(), Key);

            if(tpm.CanceledEdit) {

                await RefreshFilteredTrainingPlans.RunTask();
                return;
            }
            await RefreshFilteredTrainingPlans.RunTask();
        }

        #region Ignore

        /// <summary>
        /// These explicit interface members forward to the BaseViewModel implementations, so
        /// navigation callbacks and the key come from the base class.
        /// </summary>
        void IViewModel.OnNavigatedBack() {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut() {
            base.OnNavigatingOut();
        }
        NavigationKeys IViewModel.Key {
            get { return base.Key; }
        }
        #endregion
    }
}
