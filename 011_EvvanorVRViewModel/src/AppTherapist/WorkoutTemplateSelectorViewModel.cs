/*
 * Loads workout templates for one owner scope (global, this institution or the logged-in
 * therapist), narrows them by player count, required devices and name, and lets the user preview,
 * pick, create, edit, remove or import templates. Initialize takes a WorkoutTemplateSelectorModel
 * and starts a self-cancelling refresh. The refresh fetches the list from the therapist service,
 * keeps runnable templates first, restores the selection by id and rebuilds the device filter
 * list, and FilteredWorkoutTemplates is then recomputed from that list on every read. Commands
 * open other views with AwaitableNavigate and read their results once they return; a picked
 * template goes back to the caller through Model.WorkoutTemplate before GoBack. Changes on the
 * institution tab first ask for the therapist password, and Model must be set before any command
 * or filtered list is used.
 */
using ClosedXML.Excel;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Provides behavior for interacting with application's workout templates or selecting a workout template.
    /// A workout template represents a workout session which can be played. It contains exercises and information
    /// about workout.
    /// </summary>
    public class WorkoutTemplateSelectorViewModel : BaseViewModel, IViewModel
    {
        #region Private fields
        /// <summary>
        /// Set only by the injected constructor; the parameterless constructor sets dialogService
        /// alone, so navigationService and therapistService stay null there.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        /// <summary>
        /// Backs SelectedTab; it stays Unspecified until Initialize switches it to Mine on the
        /// first call.
        /// </summary>
        UserType _userType = UserType.Unspecified;
        private WorkoutTemplate _selectedWorkoutTemplate;
        private ObservableCollection<WorkoutTemplate> _filteredWorkoutTemplates;
        private WorkoutTemplateSelectorModel _workoutTemplateSelectorModel;
        private bool _isBusy;
        /// <summary>
        /// Compared as a string with WorkoutTemplateSelectorViewStates.Lister in
        /// ChooseWorkoutTemplateCommand and parsed by Title; Initialize assigns it only after the
        /// first refresh has been awaited.
        /// </summary>
        private string _visualState;
        private bool _isFilterMenuVisible;
        /// <summary>
        /// Id used to reselect a template after a refresh, but only when SelectedWorkoutTemplate is
        /// null or has id 0. It is written by EditWorkoutTemplate(wt, wtId), by the import loop and
        /// by SaveWorkoutTemplateOnServer, the last two with the id returned from
        /// CommitWorkoutTemplate.
        /// </summary>
        private int _selectedWtId;

        /// <summary>
        /// This task allows to cancel refreshment of workout templates
        /// if it becomes outdated during the running time.
        /// </summary>
        SelfCancellingAsyncTaskWrapper<Task> refreshFilteredWorkoutTemplates;
        /// <summary>
        /// May be null until ByNameFilter is first read, which replaces null with an empty string.
        /// </summary>
        string _byNameFilter;
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Builds a fixed list of five placeholder templates and a model on HomeInstance. It does
        /// not call InitializeCommands, so every command property stays null on an instance built
        /// this way.
        /// </summary>
        public WorkoutTemplateSelectorViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            TabFilteredWorkoutTemplates = new ObservableCollection<WorkoutTemplate>();

            // These strings are text keys: each one is translated through dialogService.GetText
            // and used as the name of a placeholder template.
            string[] fakeWTVisualNamesToBeTranslated = { "upperLimbs", "rightHand", "leftHand", "lowerLimbs", "fullBodyDynamics" };
            for (int i = 0; i < fakeWTVisualNamesToBeTranslated.Length; i++)
            {
                WorkoutTemplate wt = WorkoutTemplate.FakeWorkoutTemplate(dialogService.GetText(fakeWTVisualNamesToBeTranslated[i]));
                TabFilteredWorkoutTemplates.Add(wt);
            }
            // Selects the second placeholder (index 1 of the five), so SelectedWorkoutTemplate is
            // never null after this constructor.
            SelectedWorkoutTemplate = TabFilteredWorkoutTemplates.ElementAt(1);

            Model = new WorkoutTemplateSelectorModel(PatientPanelInstance.HomeInstance);
        }

        /// <summary>
        /// Runtime constructor: it stores the services and creates the commands, but Model stays
        /// null until Initialize receives one, and every command that reads Model depends on that.
        /// </summary>
        public WorkoutTemplateSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        /// <summary>
        /// This function is used to initialize this view model with the default model and visual state
        /// </summary>
        /// <returns></returns>
        public static WorkoutTemplateSelectorViewModel GetDefautlViewModelWithVisualState(string visualState)
        {
            var viewModel = new WorkoutTemplateSelectorViewModel();
            viewModel._visualState = visualState;
            return viewModel;
        }
        #endregion Constructor

        #region Properties
        public event ListBoxScrollTo ScrollToSelectedWorkoutTemplateEvent;
        /// <summary>
        /// Empty or null state gives an empty title. The Lister state shows the "workoutTemplates"
        /// text, both selection states share "selectWorkoutTemplate", and any other parsed value
        /// gives an empty string.
        /// </summary>
        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(_visualState))
                {
                    return "";
                }
                else
                {
                    var parsedVisualState = StaticHelpers.ParseEnum(_visualState, WorkoutTemplateSelectorViewStates.Lister);
                    switch (parsedVisualState)
                    {
                        case WorkoutTemplateSelectorViewStates.Lister:
                            {
                                return dialogService.GetText("workoutTemplates");
                            }
                        case WorkoutTemplateSelectorViewStates.SelectWorkoutTemplateForPlanner:
                        case WorkoutTemplateSelectorViewStates.SelectWorkoutForAdHocWorkout:
                            {
                                return dialogService.GetText("selectWorkoutTemplate");
                            }
                        default:
                            {
                                return "";
                            }
                    }
                }
            }
        }
        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand GetFilterMenuCommand { get; set; }
        public RelayCommand CloseFilterMenuCommand { get; set; }
        public RelayCommand<string> ChangeTabCommand { get; set; }
        public RelayCommand UpdateDeviceFilterCommand { get; set; }
        public RelayCommand CreateNewWorkoutTemplateCommand { get; set; }
        public RelayCommand<WorkoutTemplate> EditWorkoutTemplateCommand { get; set; }
        public RelayCommand<WorkoutTemplate> RemoveWorkoutTemplateCommand { get; set; }
        public RelayCommand<WorkoutTemplate> ChooseWorkoutTemplateCommand { get; set; }
        public RelayCommand<WorkoutTemplate> PreviewWorkoutTemplateCommand { get; set; }
        public RelayCommand FilterElementsByNameCommand { get; set; }
        public RelayCommand LoadFromFileCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        /// <summary>
        /// Also raises IsDeviceFilterAvailable because that property is computed from IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
                RaisePropertyChanged("IsDeviceFilterAvailable");
            }
        }
        /// <summary>
        /// False while busy or on the Global tab; the SelectedTab setter raises its change
        /// notification.
        /// </summary>
        public bool IsLoadFromFileAvailable
        {
            get
            {
                return !IsBusy && SelectedTab != UserType.Global;
            }
        }
        /// <summary>
        /// The getter turns null into an empty string, so the filtering code can compare with ""
        /// and call ToLower without a null check.
        /// </summary>
        public string ByNameFilter
        {
            get
            {
                if (_byNameFilter == null)
                {
                    _byNameFilter = string.Empty;
                }
                return _byNameFilter;
            }
            set
            {
                _byNameFilter = value;
                RaisePropertyChanged("ByNameFilter");
                RaisePropertyChanged("IsByNameFilterOn");
            }
        }
        /// <summary>
        /// Reads the field directly, so it is true only while the field holds exactly the empty
        /// string; before the getter first runs, a null field yields false.
        /// </summary>
        public bool IsByNameFilterOn
        {
            get { return _byNameFilter == string.Empty; }
        }
        /// <summary>
        /// Filtered workout templates hold here when tab (i.e. global, insitituon, private) is changed.
        /// </summary>
        public ObservableCollection<WorkoutTemplate> TabFilteredWorkoutTemplates
        {
            get
            {
                if (_filteredWorkoutTemplates == null)
                {
                    _filteredWorkoutTemplates = new ObservableCollection<WorkoutTemplate>();
                }
                return _filteredWorkoutTemplates;
            }
            set
            {
                _filteredWorkoutTemplates = value;
                RaisePropertyChanged("TabFilteredWorkoutTemplates");
                RaisePropertyChanged("FilteredWorkoutTemplates");
            }
        }
        /// <summary>
        /// Gets further filtered workout templates according to selected device filter(s) and filter by name.
        /// </summary>
        public ObservableCollection<WorkoutTemplate> FilteredWorkoutTemplates
        {
            get
            {
                ObservableCollection<WorkoutTemplate> coll;
                if (SelectedDevicesFilter.Count == 0 && ByNameFilter == "")
                {
                    coll = TabFilteredWorkoutTemplates;
                }
                else
                {
                    IEnumerable<WorkoutTemplate> col = TabFilteredWorkoutTemplates;

                    if (SelectedDevicesFilter.Count > 0)
                    {
                        // A template is kept if any one of the selected devices matches, by name,
                        // any of its required devices. For example, with devices A and C selected,
                        // a template needing only B is dropped and one needing B and C is kept.
                        col = col.Where(fwt => SelectedDevicesFilter.Any(dev => fwt.RequiredDevices.Any(dev2 => dev2.Name == dev.Name)));
                    }

                    // Case-insensitive substring match on the name: "arm" keeps "Upper Arm". An
                    // empty filter matches every template, so it can stay in the chain when only
                    // devices are selected.
                    col = col.Where(e => e.Name.ToLower().Contains(ByNameFilter.ToLower()));

                    coll = new ObservableCollection<WorkoutTemplate>(col);
                }

                foreach (WorkoutTemplate wt in coll)
                {
                    wt.IsAvailable = Model.PatientPanelInstanceToBeUsed.CanRun(wt);
                }
                return coll;
            }
        }
        /// <summary>
        /// Builds a new snapshot on every read from the IsSelected flags on AvailableDevices; it is
        /// empty when AvailableDevices is null.
        /// </summary>
        public ObservableCollection<Device> SelectedDevicesFilter
        {
            get
            {
                if (AvailableDevices == null)
                {
                    return new ObservableCollection<Device>();
                }
                return new ObservableCollection<Device>(
                    AvailableDevices.Where(dev => dev.IsSelected));
            }
        }
        /// <summary>
        /// The setter also raises IsAnyWorkoutTemplateSelected because that property depends on the
        /// selection.
        /// </summary>
        public WorkoutTemplate SelectedWorkoutTemplate
        {
            get { return _selectedWorkoutTemplate; }
            set
            {
                _selectedWorkoutTemplate = value;
                RaisePropertyChanged("SelectedWorkoutTemplate");
                RaisePropertyChanged("IsAnyWorkoutTemplateSelected");
            }
        }
        /// <summary>
        /// Auto-property with no notification of its own; refreshDeviceIcons and ResetFilters raise
        /// "AvailableDevices" by hand after changing it.
        /// </summary>
        public ObservableCollection<Device> AvailableDevices
        {
            get;
            set;
        }
        public bool AreThereAnyDevicesToSelect
        {
            get
            {
                return AvailableDevices != null && AvailableDevices.Any();
            }
        }
        public bool IsDeviceFilterAvailable
        {
            get
            {
                return !IsBusy && AreThereAnyDevicesToSelect;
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
        /// <summary>
        /// Raises every tab flag and IsLoadFromFileAvailable. CanUserAddOrDeleteTemplate is not
        /// raised here, so Initialize and ChangeTabCommand raise it separately after setting the
        /// tab.
        /// </summary>
        public UserType SelectedTab
        {
            get { return _userType; }
            set
            {
                _userType = value;
                RaisePropertyChanged("SelectedTab");
                RaisePropertyChanged("IsGlobalTabSelected");
                RaisePropertyChanged("IsInstitutionTabSelected");
                RaisePropertyChanged("IsMineTabSelected");
                RaisePropertyChanged("IsLoadFromFileAvailable");
            }
        }
        public WorkoutTemplateSelectorModel Model
        {
            get { return _workoutTemplateSelectorModel; }
            set
            {
                _workoutTemplateSelectorModel = value;
                RaisePropertyChanged("Model");
            }
        }
        public bool CanUserAddOrDeleteTemplate
        {
            get
            {
                return SelectedTab != UserType.Global;
            }
        }
        public bool IsAnyWorkoutTemplateSelected
        {
            get { return SelectedWorkoutTemplate != null; }
        }
        public bool IsGlobalTabSelected
        {
            get { return SelectedTab == UserType.Global; }
        }
        public bool IsInstitutionTabSelected
        {
            get { return SelectedTab == UserType.ThisInstitution; }
        }
        public bool IsMineTabSelected
        {
            get { return SelectedTab == UserType.Mine; }
        }
        #endregion Properties
        #region Methods
        /// <summary>
        /// Declared async void, so callers can't await it or catch the exception thrown for a wrong
        /// parameter. Later calls keep the tab chosen before, but they hide the filter menu, clear
        /// the name filter and replace the refresh wrapper.
        /// </summary>
        public async void Initialize(object param, string visualStateName = null)
        {
            if (SelectedTab == UserType.Unspecified)
            {
                SelectedTab = UserType.Mine;
            }
            IsFilterMenuVisible = false;
            ByNameFilter = "";
            refreshFilteredWorkoutTemplates = new SelfCancellingAsyncTaskWrapper<Task>(refreshFilteredWorkoutTemplatesMethod);
            // Exact type check: a subclass of WorkoutTemplateSelectorModel is rejected, and a null
            // param throws on GetType before the check runs.
            if (param.GetType() == typeof(WorkoutTemplateSelectorModel))
            {
                Model = param as WorkoutTemplateSelectorModel;
                // Model must already be set at this point, because the refresh filters by
                // Model.NumberOfPlayers and orders by what Model.PatientPanelInstanceToBeUsed can
                // run.
                await refreshFilteredWorkoutTemplates.RunTask();
                _visualState = visualStateName;
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing workout template selector view model.");
            }
            RaisePropertyChanged("CanUserAddOrDeleteTemplate");
            navigationService.RequestMenuRefresh();
        }
        /// <summary>
        /// Creates every command exposed by this view model; only the injected constructor calls
        /// it.
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Clearing the template tells the caller holding the same model that nothing was
                // chosen.
                Model.WorkoutTemplate = null;
                await navigationService.GoBack(Key);
            });
            FinishCommand = new RelayCommand(async () =>
            {
                // Checks whether the selected template can run on the model's patient panel
                // instance. If it can't, a message is shown and the selector stays open.
                if (!Model.PatientPanelInstanceToBeUsed.CanRun(SelectedWorkoutTemplate))
                {
                    await dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info");
                    return;
                }

                Model.WorkoutTemplate = SelectedWorkoutTemplate;
                await navigationService.GoBack(Key);
            });
            // The tab arrives as a string from the view and is parsed into UserType; choosing the
            // tab that is already active does nothing.
            ChangeTabCommand = new RelayCommand<string>(async (tab) =>
            {
                UserType selectedTab = tab.ParseEnum<UserType>();
                if (SelectedTab == selectedTab)
                {
                    return;
                }
                // The chained assignment runs the SelectedTab setter first and then copies the
                // same value into Model.Owner, so the model and the view agree on the owner before
                // the reload.
                Model.Owner = SelectedTab = selectedTab;
                RaisePropertyChanged("CanUserAddOrDeleteTemplate");

                await refreshFilteredWorkoutTemplates.RunTask();
            });
            // Device checkboxes change IsSelected on the Device objects directly, so raising the
            // notification is enough for the view to read the getter again and apply the new
            // selection.
            UpdateDeviceFilterCommand = new RelayCommand(() =>
            {
                RaisePropertyChanged("FilteredWorkoutTemplates");
            });
            GetFilterMenuCommand = new RelayCommand(() =>
            {
                // Both opening and closing the menu clear every device selection and the name
                // filter.
                IsFilterMenuVisible = !IsFilterMenuVisible; ResetFilters();
            });
            CloseFilterMenuCommand = new RelayCommand(() =>
            {
                IsFilterMenuVisible = false; ResetFilters();
            });
            FilterElementsByNameCommand = new RelayCommand(() =>
            {
                RaisePropertyChanged("FilteredWorkoutTemplates");
            });
            // Steps run in this order: generate, ask the password on the institution tab, edit,
            // rename, save, refresh and scroll. Any step that returns null or false, or a blank
            // password, ends the command before anything is saved.
            CreateNewWorkoutTemplateCommand = new RelayCommand(async () =>
            {
                var wgm = new WorkoutGeneratorViewModel.WorkoutGeneratorModel(PatientPanelInstance.UnspecifiedOfflineInstance);
                var wtm = await GenerateWorkoutTemplate(wgm);
                if (wtm == null)
                {
                    return;
                }

                if (SelectedTab == UserType.ThisInstitution)
                {
                    string adminPassword = await checkTherapistPassword();
                    if (string.IsNullOrEmpty(adminPassword))
                    {
                        return;
                    }
                }
                bool result = await EditWorkoutTemplate(wtm);

                if (!result)
                {
                    return;
                }

                result = await RenameWorkoutTemplate(wtm);
                if (!result)
                {
                    return;
                }

                result = await SaveWorkoutTemplateOnServer(wtm);
                if (!result)
                {
                    return;
                }
                // The refresh uses _selectedWtId, set from the save, only when no template with a
                // non-zero id is already selected.
                await refreshFilteredWorkoutTemplates.RunTask();

                ScrollToSelectedWorkoutTemplateEvent?.Invoke();
            });
            // Edits a clone together with the original id, so the list shown keeps the original
            // object until the refresh after the commit replaces it.
            EditWorkoutTemplateCommand = new RelayCommand<WorkoutTemplate>(async (wt) =>
            {
                if (SelectedTab == UserType.Global)
                {
                    return;
                }
                //"if provided with a null we consider that it is this.SelectedWorkoutTemplate, for interaction with the desktop helper"
                if (wt == null)
                {
                    wt = SelectedWorkoutTemplate;
                }
                // A null wt with no current selection would fail on Clone; the private overload
                // sets the selection to the clone it receives.
                await EditWorkoutTemplate(wt.Clone(), wt.Id);
                ScrollToSelectedWorkoutTemplateEvent?.Invoke();
            });
            // Removal asks for confirmation first. On the institution tab it also asks for the
            // password and removes with an empty therapist id; on the Mine tab it passes the
            // logged-in therapist's id.
            RemoveWorkoutTemplateCommand = new RelayCommand<WorkoutTemplate>(async (wt) =>
            {
                if (SelectedTab == UserType.Global)
                {
                    return;
                }

                //"if provided with a null we consider that it is this.SelectedWorkoutTemplate, for interaction with the desktop helper"
                if (wt == null)
                {
                    wt = SelectedWorkoutTemplate;
                }

                DialogResponse rsp = await dialogService.ShowYesNoMessage(wt.Name,
                                                                                              "areYouSureToRemoveSelectedWorkoutTemplate");
                if (rsp == DialogResponse.No)
                {
                    return;
                }

                IsBusy = true;
                switch (SelectedTab)
                {
                    case UserType.ThisInstitution:
                        {
                            string adminPassword = await checkTherapistPassword();
                            // Only a null password ends the command here; the busy flag is cleared
                            // before returning.
                            if (adminPassword == null)
                            {
                                IsBusy = false;
                                return;
                            }

                            IsBusy = true;
                            try
                            {
                                await therapistService.RemoveWorkoutTemplate(wt.Id, therapistService.LoggedInTherapist.AdminID, string.Empty);
                            }
                            catch (EvvanorException)
                            {

                                IsBusy = false;
                                return;
                            }
                            IsBusy = false;
                            break;
                        }
                    case UserType.Mine:
                        {
                            IsBusy = true;
                            try
                            {
                                await therapistService.RemoveWorkoutTemplate(wt.Id, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID);
                            }
                            catch (EvvanorException)
                            {
                                IsBusy = false;
                                return;
                            }
                            IsBusy = false;
                            break;
                        }
                    default:
                        return;
                }
                IsBusy = false;
                await refreshFilteredWorkoutTemplates.RunTask();
            });
            // Checks whether the template can run before acting. In the Lister state it opens a
            // preview of a clone; in any other state, including a null state, the template goes
            // back to the caller through Model.WorkoutTemplate.
            ChooseWorkoutTemplateCommand = new RelayCommand<WorkoutTemplate>(async (wt) =>
            {
                if (!Model.PatientPanelInstanceToBeUsed.CanRun(wt))
                {
                    await dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info");
                    return;
                }

                if (_visualState == WorkoutTemplateSelectorViewStates.Lister.ToString())
                {
                    var wtm = new WorkoutTemplateModel(wt.Clone(), Model.PatientPanelInstanceToBeUsed, SelectedTab);
                    wtm.NumberOfPlayers = Model.NumberOfPlayers;
                    await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wtm, WorkoutTemplateVisualStates.PreviewState.ToString(), Key);
                }
                else
                {
                    Model.WorkoutTemplate = wt; await navigationService.GoBack(Key);
                }
            });
            // Same navigation as the Lister branch of ChooseWorkoutTemplateCommand, but without
            // the availability check.
            PreviewWorkoutTemplateCommand = new RelayCommand<WorkoutTemplate>(async (wt) =>
                {
                    var wtm = new WorkoutTemplateModel(wt.Clone(), Model.PatientPanelInstanceToBeUsed, SelectedTab);
                    wtm.NumberOfPlayers = Model.NumberOfPlayers;
                    await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wtm, WorkoutTemplateVisualStates.PreviewState.ToString(), Key);
                });
            // Imports one or more .bin files into the current tab's scope; the Global tab is
            // read-only.
            LoadFromFileCommand = new RelayCommand(async () =>
            {
                UserType selectedTab = SelectedTab;
                switch (selectedTab)
                {
                    case UserType.Global:
                        {
                            return;
                        }
                    default:
                        {
                            var dialog = new OpenFileDialog { Filter = "Binary files (.bin)|*.bin", RestoreDirectory = true, Multiselect = true };
                            if (dialog.ShowDialog() != true)
                            {
                                return;
                            }

                            // Every selected file is read before any of them is imported, so a
                            // single unreadable file stops the import with nothing committed.
                            var bytesList = new List<byte[]>();
                            foreach (var filename in dialog.FileNames)
                            {
                                try
                                {
                                    bytesList.Add(File.ReadAllBytes(filename));
                                }
                                catch
                                {
                                    await dialogService.ShowMessage("unableToUseSelectedFile", "");
                                    return;
                                }
                            }
                            // Files are decoded and committed one at a time. A decode failure or a
                            // cancelled dialog partway through ends the command, leaving earlier
                            // files committed and the list not refreshed.
                            foreach (byte[] bytes in bytesList)
                            {
                                WorkoutTemplate wt;
                                try
                                {
                                    wt = new WorkoutTemplate(WorkoutTemplate.ParseEncryptedBytes(bytes).ToString());
                                }
                                catch
                                {
                                    await dialogService.ShowMessage("unableToUseSelectedFile", "");
                                    return;
                                }
                                if (wt == null)
                                {
                                    continue;
                                }

                                //Checking admin password
                                if (selectedTab == UserType.ThisInstitution)
                                {
                                    var adminPassword = await checkTherapistPassword();
                                    if (string.IsNullOrEmpty(adminPassword))
                                    {
                                        return;
                                    }
                                }

                                // Stays UnspecifiedOnServer unless a companion server exists, in
                                // which case the user picks the target server once per file.
                                ServerTypes savedServerType = ServerTypes.UnspecifiedOnServer;
                                if (therapistService.CompanionServer != null)
                                {
                                    //Means we must specify the server on which we should save this session (online server or companion server)
                                    var modalObject = new ServerSelectorModel();
                                    await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", modalObject, Key);
                                    if (modalObject.IsCanceled)
                                    {
                                        return;
                                    }

                                    savedServerType = modalObject.ServerType;
                                }
                                // Institution templates are committed with an empty therapist id
                                // and personal ones with the logged-in therapist's id; the
                                // returned id is kept so the refresh can reselect the last
                                // imported template.
                                _selectedWtId = await therapistService.CommitWorkoutTemplate(wt, therapistService.LoggedInTherapist.AdminID, selectedTab == UserType.ThisInstitution ? string.Empty : therapistService.LoggedInTherapist.ID, savedServerType);
                            }

                            await refreshFilteredWorkoutTemplates.RunTask();
                            ScrollToSelectedWorkoutTemplateEvent?.Invoke();

                        }
                        break;
                }
            });
        }
        /// <summary>
        /// Unchecks every available device, clears the name filter and raises AvailableDevices so
        /// the filter controls redraw.
        /// </summary>
        private void ResetFilters()
        {
            AvailableDevices.ForEach(d => d.IsSelected = false);
            ByNameFilter = String.Empty;
            RaisePropertyChanged("AvailableDevices");
        }

        #region Utility
        /// <summary>
        /// This method refreshes the observable collection of filtered workout templates 
        /// according to the type of user (i.e. unspecified, therapist, patient).
        /// </summary>
        private async Task refreshFilteredWorkoutTemplatesMethod(CancellationToken cancellationToken)
        {
            IsBusy = true;
            IsFilterMenuVisible = false;
            ObservableCollection<WorkoutTemplate> wts;
            try
            {
                wts = null;
                try
                {
                    switch (SelectedTab)
                    {
                        case UserType.Global:
                            {
                                wts = await therapistService.GetWorkoutTemplates(string.Empty, string.Empty);
                                break;
                            }
                        case UserType.ThisInstitution:
                            {
                                wts = await therapistService.GetWorkoutTemplates(therapistService.LoggedInTherapist.AdminID, string.Empty);
                                break;
                            }
                        case UserType.Mine:
                            {
                                wts = await therapistService.GetWorkoutTemplates(therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID);
                                break;
                            }
                    }

                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }

                // When a newer run has requested cancellation, this result is dropped so an
                // outdated list can't overwrite TabFilteredWorkoutTemplates; IsBusy is left as it
                // is.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // Prefers the current selection's id and falls back to _selectedWtId when nothing
                // is selected or the selection has id 0, as with a newly created template.
                long selectedId = SelectedWorkoutTemplate == null || SelectedWorkoutTemplate.Id == 0 ? _selectedWtId : SelectedWorkoutTemplate.Id;

                // OrderByDescending on a bool puts runnable templates (true) first; the sort is
                // stable, so the server's order is kept inside each group.
                TabFilteredWorkoutTemplates = new ObservableCollection<WorkoutTemplate>(
                    wts.Where(getWorkoutTemplateFilterPredicateOnNumberOfPlayers())
                    .OrderByDescending(wt => Model.PatientPanelInstanceToBeUsed.CanRun(wt)));
                // Selection becomes null when the remembered id is no longer in the list.
                SelectedWorkoutTemplate = TabFilteredWorkoutTemplates.FirstOrDefault(wt => wt.Id == selectedId);
                refreshDeviceIcons();
            }
            catch (Exception exc)
            {
                // Any other failure goes to ExceptionHandler with the tag "rFWT()", and the busy
                // flag is then cleared below.
                ExceptionHandler.Handle(exc, "rFWT()");
            }
            IsBusy = false;
        }
        /// <summary>
        /// Returns a filter for one or two players; for any other value of Model.NumberOfPlayers it
        /// returns null.
        /// </summary>
        private Func<WorkoutTemplate, bool> getWorkoutTemplateFilterPredicateOnNumberOfPlayers()
        {
            Func<WorkoutTemplate, bool> f = null;
            if (Model.NumberOfPlayers == 1)
            {
                f = (WorkoutTemplate wt) => wt.IsSuitableForSingleplayer;
            }
            else if (Model.NumberOfPlayers == 2)
            {
                f = (WorkoutTemplate wt) => wt.IsSuitableForMultiplayer;
            }
            return f;
        }

        /// <summary>
        /// Computes the device icons used for device filtering
        /// </summary>
        private void refreshDeviceIcons()
        {
            AvailableDevices = new ObservableCollection<Device>(
                TabFilteredWorkoutTemplates.SelectMany(wt => wt.RequiredDevices)
                                           .GroupBy(dev => dev.Name)
                                           .Select(devGroup => devGroup.First()));
            // AvailableDevices has no notifying setter, so the view and the derived properties are
            // told about the change here.
            RaisePropertyChanged("AvailableDevices");
            RaisePropertyChanged("FilteredWorkoutTemplates");

            RaisePropertyChanged("IsDeviceFilterAvailable");
        }
        /// <summary>
        /// Delegates to SharedMethods with this view's navigation key. Callers treat a null result,
        /// and in some places an empty one, as a cancelled check.
        /// </summary>
        private async Task<string> checkTherapistPassword()
        {
            return await SharedMethods.CheckTherapistPassword(navigationService, dialogService, therapistService, Key);
        }
        /// <summary>
        /// Remembers wtId for reselection, opens the editor on a clone, and on confirm commits the
        /// edited template back to the current tab's scope under the same id. It refreshes
        /// afterward in every path except the early returns for a refused password, a service
        /// failure or a tab other than institution or Mine.
        /// </summary>
        private async Task EditWorkoutTemplate(WorkoutTemplate wt, int wtId)
        {
            _selectedWtId = wtId;
            WorkoutTemplateModel wtm;
            // The command always passes a non-null clone; the else branch falls back to the
            // current selection.
            if (wt != null)//from the helper
            {
                Model.WorkoutTemplate = wt;
                SelectedWorkoutTemplate = wt;
                wtm = new WorkoutTemplateModel(wt.Clone(), Model.PatientPanelInstanceToBeUsed, SelectedTab);
            }
            else
            {
                Model.WorkoutTemplate = SelectedWorkoutTemplate;
                wtm = new WorkoutTemplateModel(SelectedWorkoutTemplate.Clone(), Model.PatientPanelInstanceToBeUsed, SelectedTab);
            }
            wtm.NumberOfPlayers = Model.NumberOfPlayers;
            if (SelectedTab == UserType.ThisInstitution)
            {
                var adminPassword = await checkTherapistPassword();
                if (adminPassword == null)
                {
                    return;
                }
            }
            await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wtm, WorkoutTemplateVisualStates.EditAndSaveState.ToString(), Key);
            // Cancelling the editor still reloads the list, so selection and availability flags
            // match the server data.
            if (wtm.CanceledEdit)
            {
                await refreshFilteredWorkoutTemplates.RunTask();
                return;
            }
            if (wtm.WorkoutTemplate != null)
            {
                var workoutTemplate = wtm.WorkoutTemplate;
                // The editor's result gets the original id back, so the commit carries the id of
                // the template being edited; with 0 it is treated as new.
                workoutTemplate.Id = wtId;
                IsBusy = true;
                ServerTypes serverType = ServerTypes.UnspecifiedOnServer;
                // The server chooser appears only for a new template (id 0) when a companion
                // server exists; otherwise the server type stays UnspecifiedOnServer.
                if (wtId == 0 && therapistService.CompanionServer != null) //ie this is a new WT, and we also have a companion server ==> show selector on companion or online server
                {
                    var modalObject = new ServerSelectorModel();
                    await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", modalObject, Key);
                    if (modalObject.IsCanceled)
                    {
                        await refreshFilteredWorkoutTemplates.RunTask();
                        return;
                    }

                    serverType = modalObject.ServerType;
                }
                try
                {
                    switch (SelectedTab)
                    {
                        case UserType.ThisInstitution:
                            {
                                try
                                {
                                    await therapistService.CommitWorkoutTemplate(workoutTemplate, therapistService.LoggedInTherapist.AdminID, string.Empty, serverType);
                                }
                                catch (EvvanorException)
                                {
                                    IsBusy = false;
                                    return;
                                }

                                break;
                            }
                        case UserType.Mine:
                            {
                                try
                                {
                                    await therapistService.CommitWorkoutTemplate(workoutTemplate, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, serverType);
                                }
                                catch (EvvanorException)
                                {
                                    IsBusy = false;
                                    return;
                                }
                                break;
                            }
                        default:
                            return;
                    }
                }
                catch (Exception exc)
                {
                    // Logs the template that was passed in, serialized, rather than the edited
                    // result.
                    ExceptionHandler.Handle(exc, "EWT(WT wt)", wt.Serialize());
                }
                IsBusy = false;
            }
            await refreshFilteredWorkoutTemplates.RunTask();
        }
        /// <summary>
        /// Opens the generator in its create-new state. A null result means the user left without
        /// generating anything, and null is returned.
        /// </summary>
        private async Task<WorkoutTemplateModel> GenerateWorkoutTemplate(WorkoutGeneratorViewModel.WorkoutGeneratorModel wgm)
        {
            await navigationService.AwaitableNavigate("Views/WorkoutGeneratorView.xaml", wgm, WorkoutGeneratorVisualStates.CreateNew.ToString(), Key);
            if (wgm.GeneratedWorkoutTemplate == null)
            {
                return null;
            }
            else
            {
                // The generated template is cloned and wrapped for the offline instance, with the
                // current tab as owner and the logged-in therapist's id; the player count is
                // copied from Model.
                var wtm = new WorkoutTemplateModel(wgm.GeneratedWorkoutTemplate.Clone(), PatientPanelInstance.UnspecifiedOfflineInstance,
                    SelectedTab, therapistService.LoggedInTherapist.ID);
                wtm.NumberOfPlayers = Model.NumberOfPlayers;
                return wtm;
            }
        }
        /// <summary>
        /// Opens the editor for the given model and returns false only when the edit was cancelled.
        /// </summary>
        private async Task<bool> EditWorkoutTemplate(WorkoutTemplateModel wtm)
        {
            await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wtm, WorkoutTemplateVisualStates.EditAndSaveState.ToString(), Key);
            if (wtm.CanceledEdit)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Prefills the rename dialog with the current name and description. A blank or whitespace
        /// name counts as cancel; otherwise both values are copied into the template.
        /// </summary>
        private async Task<bool> RenameWorkoutTemplate(WorkoutTemplateModel wtm)
        {
            var wrm = new WorkoutRenameModel() { WorkoutName = wtm.WorkoutTemplate.Name, WorkoutDescription = wtm.WorkoutTemplate.Description };
            await navigationService.AwaitableNavigate("Views/WorkoutRenameView.xaml", wrm, Key);
            if (string.IsNullOrWhiteSpace(wrm.WorkoutName))
            {
                return false;
            }

            wtm.WorkoutTemplate.Name = wrm.WorkoutName;
            wtm.WorkoutTemplate.Description = wrm.WorkoutDescription;
            return true;
        }
        /// <summary>
        /// Asks for the target server only when the template is new (id 0) and a companion server
        /// exists; a cancelled chooser returns false. The owner on the model decides the therapist
        /// id (empty for the institution), and service exceptions are not caught here, so they
        /// reach the calling command.
        /// </summary>
        private async Task<bool> SaveWorkoutTemplateOnServer(WorkoutTemplateModel wtm)
        {
            ServerTypes serverType = ServerTypes.UnspecifiedOnServer;
            if (wtm.WorkoutTemplate.Id == 0 && therapistService.CompanionServer != null)
            {
                //Means we must specify the server on which we should save this session (online server or companion server)
                var modalObject = new ServerSelectorModel();
                await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", modalObject, Key);
                if (modalObject.IsCanceled)
                {
                    return false;
                }

                serverType = modalObject.ServerType;
            }
            if (wtm.Owner == UserType.ThisInstitution)
            {
                // The returned id is stored so the following refresh can select the saved template
                // when no other template with a non-zero id is selected.
                _selectedWtId = await therapistService.CommitWorkoutTemplate(wtm.WorkoutTemplate, therapistService.LoggedInTherapist.AdminID, string.Empty, serverType);
            }
            else
            {
                _selectedWtId = await therapistService.CommitWorkoutTemplate(wtm.WorkoutTemplate, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, serverType);
            }
            return true;
        }
        #endregion Utility

        #region IViewModel interface implementation
        /// <summary>
        /// Explicit interface members that forward navigation events and the navigation key to the
        /// BaseViewModel implementation.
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
            get { return base.Key; }
        }
        #endregion IViewModel interface implementation
        #endregion Methods
    }
}
