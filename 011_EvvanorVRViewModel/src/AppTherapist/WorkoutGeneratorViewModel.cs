/*
 * Backs a screen where a therapist picks a device, difficulty levels and weights for therapeutic
 * tasks and control modes, then gets a workout template: generated, empty, taken from history or a
 * template list, or built from a research study. All state lives in the nested
 * WorkoutGeneratorModel, which the caller hands to Initialize and reads back once this screen
 * navigates back; every choosing command writes its result into that model before going back. A
 * device change runs through ChangeDevice, which recomputes modules, task ids and filters before
 * LoadData rebuilds the task presenters. LoadData then has RefreshCompatibleControlModes rebuild
 * the control mode presenters from those tasks. Both reloads run on the thread pool and report
 * progress through three busy flags combined in IsBusy, and difficulty steps are debounced so a
 * burst of clicks causes one reload.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WorkoutGeneratorCode;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class WorkoutGeneratorViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Shared state object, replaced whole in Initialize; commands read it when they execute,
        /// so they always act on the model the caller last supplied.
        /// </summary>
        private WorkoutGeneratorModel _model;

        /// <summary>
        /// Services come from the injecting constructor; the standalone constructor resolves only
        /// dialogService and leaves these three null.
        /// </summary>
        INavigationService navigationService;
        IDialogService dialogService;
        ISharedService sharedService;
        ISettingsService settingsService;
        /// <summary>
        /// _isBusy is the general flag; the task and control mode flags start true so IsBusy
        /// reports busy until the first load clears them.
        /// </summary>
        bool _isBusy;
        bool _isBusyTasks = true, _isBusyControlModes = true;
        /// <summary>
        /// Time stamp of the most recent debounced request, overwritten by each
        /// ShallDelayedActionBeCanceled call; a pending call compares against it to learn whether a
        /// newer request arrived while it waited.
        /// </summary>
        DateTime dtActionDelayer;

        /// <summary>
        /// Standalone constructor that builds a working model without injected services: an offline
        /// unspecified instance, a device of the given hardware type, and task and control mode
        /// presenters computed at once. InitializeCommands and RegisterMe are not called, so every
        /// command property stays null; only dialogService is resolved, which
        /// TherapeuticTasksGroups needs to name groups.
        /// </summary>
        public WorkoutGeneratorViewModel(HardwareType hardwareType = HardwareType.Simulator)
        {
            _isBusyTasks = true;
            _isBusyControlModes = true;

            dialogService = InstanceFactory.GetInstance<IDialogService>();
            var ppi = PatientPanelInstance.UnspecifiedOfflineInstance;
            // Device must be set here because LoadControlModesFilters and
            // TherapeuticTaskPresenter.Get read it next; PhysicalDifficulty 1 equals the model
            // default.
            Model = new WorkoutGeneratorModel(ppi)
            {
                PhysicalDifficulty = 1,
                Device = new Device(hardwareType)
            };
            // Filters must exist before Get, which takes the ids of the selected ones; for a
            // device supporting both postures only Standing is selected at this point.
            LoadControlModesFilters(Model.Device);

            // Unlike the call in LoadData, this overload takes no module task id list; player mode
            // is single when NumberOfPlayers is 1, the default, and multi for any other value, 0
            // included.
            var allTihPresenters = TherapeuticTaskPresenter.Get(
                    Model.Device,
                    Model.CognitiveDifficulty,
                    Model.PhysicalDifficulty,
                    Model.InstanceToBeUsed.CanRun, 
                    Model.ControlModesFilters.Where(e => e.IsSelected).Select(e => e.Id),
                    Model.NumberOfPlayers == 1 ? TherapeuticTaskPlayerModes.SinglePlayer : TherapeuticTaskPlayerModes.MultiPlayer);
            Model.TherapeuticTasks = allTihPresenters;

            // Not awaited: the refresh runs on the thread pool and can still be working after the
            // constructor returns, setting IsBusyControlModes true and back to false after the
            // line below has cleared it. False copies no earlier weights, and
            // AvailableControlModes starts empty anyway.
            RefreshCompatibleControlModes(false);

            IsBusyControlModes = IsBusyTasks = IsBusy = false;
        }

        /// <summary>
        /// Runtime constructor: stores services, builds the commands and registers the instance.
        /// Model stays null until Initialize, so meanwhile the control mode list getters and
        /// TherapeuticTasksGroups return empty lists.
        /// </summary>
        public WorkoutGeneratorViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ISharedService sharedService, ISettingsService settingsService
            )
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.settingsService = settingsService;
            this.sharedService = sharedService;

            InitializeCommands();

            RegisterMe<WorkoutGeneratorViewModel>(this);
        }

        /// <summary>
        /// Builds a view model on the standalone constructor, passing device.Id as the hardware
        /// type, then gives weight 1 to the first Physiotherapist task in the model's sorted task
        /// list; if no such task exists all weights stay as Get computed them.
        /// </summary>
        public static WorkoutGeneratorViewModel FakeWorkoutGeneratorViewModel(Device device)
        {
            var viewModel = new WorkoutGeneratorViewModel(device.Id);
            var task = viewModel.Model.TherapeuticTasks.FirstOrDefault(e => e.TherapeuticTask.TaskType == TherapeuticTaskTypes.Physiotherapist);
            if (task != null)
                task.Weight = 1;
            return viewModel;
        }

        /// <summary>
        /// The setter also raises IsModulesSelectionPossible, whose value depends on which model is
        /// present.
        /// </summary>
        public WorkoutGeneratorModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
                RaisePropertyChanged("IsModulesSelectionPossible");
            }
        }

        public string Title { get { return string.Empty; } }

        public string SubTitle { get { return string.Empty; } }

        #region commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand ChangeDeviceCommand { get; set; }
        public RelayCommand MakePhysicallyHarderCommand { get; set; }
        public RelayCommand MakePhysicallyEasierCommand { get; set; }
        public RelayCommand MakeCognitivelyHarderCommand { get; set; }
        public RelayCommand MakeCognitivelyEasierCommand { get; set; }
        public RelayCommand BuildYourOwnCommand { get; set; }
        public RelayCommand SelectFromHistoryCommand { get; set; }
        public RelayCommand SelectWorkoutTemplateCommand { get; set; }
        public RelayCommand SelectResearchCommand { get; set; }
        public RelayCommand<ControlModePresenter> IncrementCMWeightCommand { get; set; }
        public RelayCommand<ControlModePresenter> DecrementCMWeightCommand { get; set; }
        public RelayCommand<TherapeuticTaskPresenter> IncrementTTWeightCommand { get; set; }
        public RelayCommand<TherapeuticTaskPresenter> DecrementTTWeightCommand { get; set; }
        public RelayCommand<TherapeuticTaskPresenter> ToggleTTAvailabilityCommand { get; set; }
        public RelayCommand<ControlModesFilter> ToggleControlModeFilterCommand { get; set; }
        public RelayCommand GenerateWorkoutTemplateCommand { get; set; }
        public RelayCommand GenerateWorkoutTemplateWithAllCMsCommand { get; set; }
        public RelayCommand GenerateWorkoutTemplateWithDebugOnlyCMsCommand { get; set; }
        public RelayCommand GenerateWorkoutTemplateWithAllTTsCommand { get; set; }
        public RelayCommand LoopDurationExtendCommand { get; set; }
        public RelayCommand LoopDurationShrinkCommand { get; set; }
        public RelayCommand SingleTaskDurationExtendCommand { get; set; }
        public RelayCommand SingleTaskDurationShrinkCommand { get; set; }
        public RelayCommand ToggleCMsFullCommand { get; set; }
        public RelayCommand ToggleCMsLowerCommand { get; set; }
        public RelayCommand ToggleCMsLowerLeftCommand { get; set; }
        public RelayCommand ToggleCMsLowerRightCommand { get; set; }
        public RelayCommand ToggleCMsUpperCommand { get; set; }
        public RelayCommand ToggleCMsUpperLeftCommand { get; set; }
        public RelayCommand ToggleCMsUpperRightCommand { get; set; }
        public RelayCommand<TherapeuticTasksGroup> ToggleTasksGroupCommand { get; set; }
        public RelayCommand ModuleSelectionChangedCommand { get; set; }

        #endregion

        #region bindable properties

        /// <summary>
        /// The getter ORs all three flags, while this setter changes only _isBusy, so setting
        /// IsBusy false during a reload still reads true until the reload clears its own flag. Each
        /// of the three setters raises all three names so bindings on any of them refresh after any
        /// change.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy || _isBusyTasks || _isBusyControlModes; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); ; RaisePropertyChanged("IsBusyControlModes"); RaisePropertyChanged("IsBusyTasks"); }
        }

        public bool IsBusyTasks
        {
            get { return _isBusyTasks; }
            set { _isBusyTasks = value; RaisePropertyChanged("IsBusy"); ; RaisePropertyChanged("IsBusyControlModes"); RaisePropertyChanged("IsBusyTasks"); }
        }

        public bool IsBusyControlModes
        {
            get { return _isBusyControlModes; }
            set { _isBusyControlModes = value; RaisePropertyChanged("IsBusy"); ; RaisePropertyChanged("IsBusyControlModes"); RaisePropertyChanged("IsBusyTasks"); }
        }

        /// <summary>
        /// Column count is the list size capped at 7: 10 upper middle modes give 7 columns, 3 give
        /// 3, none gives 0. Each read rebuilds CMsUpper.
        /// </summary>
        public int NumberOfColumnsForUpperCms => Math.Min(CMsUpper.Count, 7);

        public int NumberOfColumnsForFullCms => Math.Min(CMsFull.Count, 7);

        public int NumberOfColumnsForLowerCms => Math.Min(CMsLower.Count, 7);

        /// <summary>
        /// The seven lists split AvailableControlModes by body region flags. Each getter filters
        /// afresh and returns a new list, so changing the list leaves the model alone, but weights
        /// set on its items land on the shared presenters. An upper mode flagged both left and
        /// right shows in both UpperLeft and UpperRight; a left or right mode with neither upper
        /// nor lower shows in none of the seven.
        /// </summary>
        public List<ControlModePresenter> CMsUpperLeft
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenter>();
                return Model.AvailableControlModes.Where(e => e.ControlMode.IsUpper && e.ControlMode.IsLeft).ToList();
            }
        }
        public List<ControlModePresenter> CMsLowerLeft
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenter>();
                return Model.AvailableControlModes.Where(e => e.ControlMode.IsLower && e.ControlMode.IsLeft).ToList();
            }
        }
        public List<ControlModePresenter> CMsUpper
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenter>();
                return Model.AvailableControlModes.Where(e => e.ControlMode.IsUpper && !e.ControlMode.IsLeft && !e.ControlMode.IsRight).ToList();
            }
        }
        /// <summary>
        /// Full holds only modes with none of the four region flags set.
        /// </summary>
        public List<ControlModePresenter> CMsFull
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenter>();
                return Model.AvailableControlModes.Where(e => !e.ControlMode.IsUpper && !e.ControlMode.IsLower && !e.ControlMode.IsLeft && !e.ControlMode.IsRight).ToList();
            }
        }
        public List<ControlModePresenter> CMsLower
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenter>();
                return Model.AvailableControlModes.Where(e => e.ControlMode.IsLower && !e.ControlMode.IsLeft && !e.ControlMode.IsRight).ToList();
            }
        }
        public List<ControlModePresenter> CMsUpperRight
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenter>();
                return Model.AvailableControlModes.Where(e => e.ControlMode.IsUpper && e.ControlMode.IsRight).ToList();
            }
        }
        public List<ControlModePresenter> CMsLowerRight
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenter>();
                return Model.AvailableControlModes.Where(e => e.ControlMode.IsLower && e.ControlMode.IsRight).ToList();
            }
        }

        /// <summary>
        /// Rebuilt on every read from Model.TherapeuticTasks: tasks are bucketed by the name of
        /// their TaskType, a new group is titled with the localized text for that name in upper
        /// case, and groups are ordered by the name. Within a group tasks keep the model's order:
        /// active first, then by cognitive and physical difficulty. Example: tasks of types B, A, B
        /// give groups A then B, with B holding two tasks.
        /// </summary>
        public List<TherapeuticTasksGroup> TherapeuticTasksGroups
        {
            get
            {
                List<TherapeuticTasksGroup> ttgs = new List<TherapeuticTasksGroup>();
                if (Model != null)
                    foreach (TherapeuticTaskPresenter ttp in Model.TherapeuticTasks)
                    {
                        string groupId = ttp.TherapeuticTask.TaskType.ToString();
                        // Groups are found by a linear search on Id, which is the task type name,
                        // not the localized title.
                        var g = ttgs.FirstOrDefault(e => e.Id == groupId);
                        if (g == null)
                        {
                            g = new TherapeuticTasksGroup(dialogService.GetText(groupId).ToUpper(), groupId);
                            ttgs.Add(g);
                        }
                        g.List.Add(ttp);
                    }
                return ttgs.OrderBy(e => e.Id).ToList();
            }
        }

        /// <summary>
        /// True only when a device is chosen, it offers at least two modules and the instance is
        /// the unspecified one; then SelectProperModules selects just the first module and the user
        /// picks the rest. With one module, or with a specific instance, every module is selected
        /// and no choice is offered.
        /// </summary>
        public bool IsModulesSelectionPossible
        {
            get
            {
                if (Model?.Device != null && Model.ModulesAvailableForSelectedDevice.Count > 1)
                    return Model?.InstanceToBeUsed?.IsUnspecifiedInstance == true;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Called with the shared model when this screen is shown. If the model already holds a
        /// template with at least one segment nothing reloads, so coming back after a choice keeps
        /// it; otherwise a device is picked and loaded.
        /// </summary>
        public async void Initialize(object model, string visualStateName = null)
        {
            Model = (WorkoutGeneratorModel)model;

            if (Model.GeneratedWorkoutTemplate == null || Model.GeneratedWorkoutTemplate.SegmentsCount == 0)
            {
                Device device = null;
                // select first device from list of all devices or from last used

                string deviceName = settingsService.GetUserSettingByName(InstanceFactory.GetInstance<User>().ID, $"defaultDevice_{Model.InstanceToBeUsed.GlobalId}", null);
                // The saved hardware id is stored per user and per instance GlobalId by
                // ChangeDeviceCommand; when nothing matches it, the first available device is
                // used.
                var d = Model.InstanceToBeUsed.AvailableDevices.FirstOrDefault(e => e.DeviceHardwareID == deviceName);
                if (d != null)
                    device = d;

                // First throws InvalidOperationException when the instance offers no devices.
                if (device == null)
                    device = Model.InstanceToBeUsed.AvailableDevices.First();

                await ChangeDevice(device);
            }
        }

        /// <summary>
        /// Runs on the thread pool and returns the task so callers can await the whole reload. Task
        /// presenters are rebuilt from the module task ids, device, both difficulties, the
        /// instance's CanRun check, selected filter ids and player mode. True carries the user's
        /// control mode weights across by id and variant; the difficulty commands pass false so
        /// weights revert to what Get computes.
        /// </summary>
        public Task LoadData(bool restoreControlModesWeight = true)
        {
            return Task.Run(async () =>
            {
                try
                {
                    IsBusyTasks = IsBusyControlModes = true;
                    List<TherapeuticTaskPresenter> tihPresenters = TherapeuticTaskPresenter.Get(
                        Model.AllTherapeuticTasksAvailableInModules,
                        Model.Device,
                        Model.CognitiveDifficulty,
                        Model.PhysicalDifficulty,
                        Model.InstanceToBeUsed.CanRun, 
                        Model.ControlModesFilters.Where(e => e.IsSelected).Select(e => e.Id),
                        Model.NumberOfPlayers == 1 ? TherapeuticTaskPlayerModes.SinglePlayer : TherapeuticTaskPlayerModes.MultiPlayer);
                    Model.TherapeuticTasks = tihPresenters;
                    // Groups are derived from TherapeuticTasks and have no notification of their
                    // own, so they are raised explicitly after the new list is set.
                    RaisePropertyChanged("TherapeuticTasksGroups");

                    // Tasks are done, so their spinner stops while control modes are still being
                    // computed.
                    IsBusyTasks = false;

                    // Control modes are derived from the task list, so this must follow the
                    // assignment above or it would use the old tasks.
                    await RefreshCompatibleControlModes(restoreControlModesWeight);
                }
                catch (Exception ex)
                {
                    // On failure both flags are cleared so the screen is not left busy, and the
                    // exception goes to ExceptionHandler with the flag value as context; the
                    // returned task still completes normally.
                    IsBusyTasks = false;
                    IsBusyControlModes = false;
                    ExceptionHandler.Handle(ex, "LD(b rCMW)", restoreControlModesWeight);
                }
            });
        }

        /// <summary>
        /// Order matters: modules depend on Model.Device, SelectProperModules reads the module
        /// count through IsModulesSelectionPossible, GetPossibleTaskIds reads the IsSelected flags
        /// just set, filters depend on the device, and LoadData uses all of them. Reordering would
        /// compute from the previous device's data.
        /// </summary>
        private async Task ChangeDevice(Device newDevice)
        {
            Model.Device = newDevice;
            Model.ModulesAvailableForSelectedDevice = GetModulesAvailableForSelectedDevice();
            SelectProperModules();
            Model.AllTherapeuticTasksAvailableInModules = GetPossibleTaskIds();
            RaisePropertyChanged("IsModulesSelectionPossible");

            LoadControlModesFilters(newDevice);

            await LoadData();
        }

        /// <summary>
        /// An empty collection when instance or device is missing makes IsModulesSelectionPossible
        /// false and leaves nothing to select.
        /// </summary>
        private ObservableCollection<Module> GetModulesAvailableForSelectedDevice()
        {
            if (Model.InstanceToBeUsed == null || Model.Device == null)
                return new ObservableCollection<Module>();

            return new ObservableCollection<Module>(Module.GetModulesAvailableForSelectedInstanceAndDevice(Model.InstanceToBeUsed, Model.Device.Id));
        }

        /// <summary>
        /// Every flag is cleared first so selections left from the previous device do not survive.
        /// Example: three modules and an unspecified instance leave only the first selected; with a
        /// specific instance all three are selected.
        /// </summary>
        private void SelectProperModules()
        {
            foreach (var module in Model.ModulesAvailableForSelectedDevice)
            {
                module.IsSelected = false;
            }
            if (IsModulesSelectionPossible)
            {
                var firstModule = Model.ModulesAvailableForSelectedDevice.FirstOrDefault();
                if (firstModule != null)
                    firstModule.IsSelected = true;
            }
            else
            {
                foreach (var module in Model.ModulesAvailableForSelectedDevice)
                {
                    module.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Special devices skip modules and receive every task id in the database. Otherwise the
        /// ids of selected modules are merged without duplicates: A with 1, 2 and B with 2, 3 give
        /// 1, 2, 3; no selected module gives an empty list for LoadData. Model.Device must be set,
        /// since IsSpecialDevice is read without a check.
        /// </summary>
        private List<int> GetPossibleTaskIds()
        {
            if (Model.InstanceToBeUsed == null)
                return new List<int>();

            if (Model.Device.IsSpecialDevice)
            {
                return TherapeuticTasksDatabaseHelper.GetAllTherapeuticTaskIds();
            }

            return Model.ModulesAvailableForSelectedDevice.Where(module => module.IsSelected).SelectMany(module => module.TherapeuticTasksIds).Distinct().ToList();
        }

        /// <summary>
        /// Only devices supporting both sitting and standing modes get filters, Standing selected
        /// and Sitting not; others get an empty list, so no filter id reaches the presenter
        /// builders. The list is replaced, so earlier filter choices are dropped on a device
        /// change.
        /// </summary>
        private void LoadControlModesFilters(Device device)
        {
            List<ControlModesFilter> controlModesFilters = new List<ControlModesFilter>();
            if (device.SupportsBothSittingAndStandingCMs)
            {
                controlModesFilters.Add(new ControlModesFilter("Standing", true));
                controlModesFilters.Add(new ControlModesFilter("Sitting", false));
            }
            Model.ControlModesFilters = controlModesFilters;
        }

        /// <summary>
        /// Runs on the thread pool. The list is emptied and every region property raised before the
        /// possibly slow Get, so the grids show nothing during computation rather than stale modes.
        /// The new presenters are then assigned and raised again, and finally IsBusyControlModes
        /// clears even after a failure.
        /// </summary>
        private Task RefreshCompatibleControlModes(bool shouldRestoreWeights)
        {
            return Task.Run(() =>
                {
                    try
                    {
                        IsBusyControlModes = true;
                        // The old list is kept only to copy weights from; the null fallback lets
                        // the restore loop run on an empty list.
                        var previousControlModes = Model.AvailableControlModes ?? new List<ControlModePresenter>();
                        Model.AvailableControlModes = new List<ControlModePresenter>();

                        RaisePropertyChanged("CMsUpperLeft");
                        RaisePropertyChanged("CMsUpper");
                        RaisePropertyChanged("CMsUpperRight");
                        RaisePropertyChanged("CMsFull");
                        RaisePropertyChanged("CMsLowerLeft");
                        RaisePropertyChanged("CMsLower");
                        RaisePropertyChanged("CMsLowerRight");
                        RaisePropertyChanged("NumberOfColumnsForUpperCms");
                        RaisePropertyChanged("NumberOfColumnsForFullCms");
                        RaisePropertyChanged("NumberOfColumnsForLowerCms");

                        // Presenters depend on the current tasks with their weights, filters,
                        // difficulties and device, which is why the task toggles call this method.
                        var cmPresenters = ControlModePresenter.Get(Model.TherapeuticTasks, Model.ControlModesFilters, Model.PhysicalDifficulty, Model.CognitiveDifficulty, Model.Device);

                        // Weights match on Id and Variant together: an old mode with Id 4, variant
                        // V and weight 3 passes weight 3 to a new presenter with Id 4 and variant
                        // V; a new mode with no match keeps the weight Get gave it.
                        if (shouldRestoreWeights)
                        {
                            foreach (var cmp in cmPresenters)
                            {
                                var sameCP = previousControlModes.FirstOrDefault(e => e.ControlMode.Id == cmp.ControlMode.Id && e.ControlMode.Variant == cmp.ControlMode.Variant);
                                if (sameCP != null)
                                    cmp.Weight = sameCP.Weight;
                            }
                        }

                        Model.AvailableControlModes = cmPresenters;

                        RaisePropertyChanged("NumberOfColumnsForUpperCms");
                        RaisePropertyChanged("NumberOfColumnsForFullCms");
                        RaisePropertyChanged("NumberOfColumnsForLowerCms");
                        RaisePropertyChanged("CMsUpperLeft");
                        RaisePropertyChanged("CMsUpper");
                        RaisePropertyChanged("CMsUpperRight");
                        RaisePropertyChanged("CMsFull");
                        RaisePropertyChanged("CMsLowerLeft");
                        RaisePropertyChanged("CMsLower");
                        RaisePropertyChanged("CMsLowerRight");
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.Handle(ex, "rccm");
                    }
                    finally
                    {
                        IsBusyControlModes = false;
                    }
                });
        }

        /// <summary>
        /// Debounce: each call stamps the time, waits 750 ms and returns true when a later call
        /// restamped during the wait, as elapsed time since the stamp is then under 750 ms. Trace:
        /// clicks at 0 and 300 ms; the first wakes at 750 with stamp 300, elapsed 450, canceled;
        /// the second wakes at 1050, elapsed 750, goes on. The stamp is shared by all four
        /// difficulty commands, so a click on any cancels another's pending reload, which the
        /// surviving reload covers by reading all current values.
        /// </summary>
        private async Task<bool> ShallDelayedActionBeCanceled()
        {
            var timeout = 750;
            dtActionDelayer = DateTime.Now;
            await Task.Delay(timeout);
            return DateTime.Now.Subtract(dtActionDelayer).TotalMilliseconds < timeout;
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(
                async () =>
                {
                    // Clearing both tells the caller that nothing was chosen, since it reads these
                    // two back after navigation.
                    Model.GeneratedWorkoutTemplate = null;
                    Model.SelectedResearch = null;
                    await navigationService.GoBack(Key);
                }
                );
            ChangeDeviceCommand = new RelayCommand(async () =>
            {
                try
                {
                    // AwaitableNavigate returns once the selector screen closes, with the choice
                    // or the cancel flag written into dsm.
                    DeviceSelectorModel dsm = new DeviceSelectorModel(Model.InstanceToBeUsed);
                    await navigationService.AwaitableNavigate("Views/DeviceSelectorView.xaml", dsm, Key);
                    if (dsm.CanceledEdit)
                        return;

                    // All three flags are set before ChangeDevice; the finally clears only
                    // _isBusy, the other two are cleared by LoadData and the control mode refresh.
                    IsBusy = IsBusyTasks = IsBusyControlModes = true;

                    await ChangeDevice(dsm.Device);

                    // Saves the hardware id under the key Initialize reads, so the next opening
                    // for this instance preselects the device; reached only when ChangeDevice
                    // finishes without throwing.
                    settingsService?.SetUserSettingByName(InstanceFactory.GetInstance<User>().ID, $"defaultDevice_{Model.InstanceToBeUsed.GlobalId}", dsm.Device.DeviceHardwareID);
                }
                finally
                {
                    IsBusy = false;
                }
            });
            ToggleControlModeFilterCommand = new RelayCommand<ControlModesFilter>(async cmf =>
                    {
                        // A selected filter is not deselected while it is the only selected one,
                        // so one posture always stays on: with only Standing selected, clicking
                        // Standing does nothing, clicking Sitting adds it. Each accepted toggle
                        // reloads with weights restored.
                        if (cmf.IsSelected)
                        {
                            if (Model.ControlModesFilters.Count(e => e.IsSelected) <= 1)
                                return;
                        }
                        cmf.IsSelected = !cmf.IsSelected;
                        await LoadData();
                    });
            // The generator gets the current modes, tasks, device, durations, difficulties with
            // their maxima and the localized name "workout". A template is accepted only when
            // non-null with at least one segment; it is then stored and the screen goes back,
            // otherwise an info dialog shows and the screen stays. The three commands below repeat
            // this flow with the debug generation methods.
            GenerateWorkoutTemplateCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    var wg = await WorkoutGenerator.GetWorkoutGenerator(Model.AvailableControlModes, Model.TherapeuticTasks, Model.Device, Model.LoopDuration, Model.PhysicalDifficulty, Model.MaxPhysicalDifficulty, Model.CognitiveDifficulty, Model.MaxCognitiveDifficulty, Model.SingleTaskDuration, dialogService.GetText("workout"));
                    var wt = wg.Generate();
                    if (wt != null && wt.SegmentsCount > 0)
                    {
                        Model.GeneratedWorkoutTemplate = wt;
                        // Busy is cleared before going back so the flag is not left on for a later
                        // visit.
                        IsBusy = false;
                        await navigationService.GoBack(Key);
                    }
                    else
                    {
                        await dialogService.ShowMetroDialogAsync("noWorkoutTemplate", "info", true);
                        IsBusy = false;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Handle(e, "GenWT");
                    IsBusy = false;
                }
            });
            // Same flow as the command above, producing its template with GenerateDebugWithAllTTs.
            GenerateWorkoutTemplateWithAllTTsCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    var wg = await WorkoutGenerator.GetWorkoutGenerator(Model.AvailableControlModes, Model.TherapeuticTasks, Model.Device, Model.LoopDuration, Model.PhysicalDifficulty, Model.MaxPhysicalDifficulty, Model.CognitiveDifficulty, Model.MaxCognitiveDifficulty, Model.SingleTaskDuration, dialogService.GetText("workout"));
                    var wt = wg.GenerateDebugWithAllTTs();
                    if (wt != null && wt.SegmentsCount > 0)
                    {
                        Model.GeneratedWorkoutTemplate = wt;
                        IsBusy = false;
                        await navigationService.GoBack(Key);
                    }
                    else
                    {
                        await dialogService.ShowMetroDialogAsync("noWorkoutTemplate", "info", true);
                        IsBusy = false;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Handle(e, "GenWT");
                    IsBusy = false;
                }
            });
            // Same flow, calling GenerateDebugWithAllCMs with the debug-only flag false.
            GenerateWorkoutTemplateWithAllCMsCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    var wg = await WorkoutGenerator.GetWorkoutGenerator(Model.AvailableControlModes, Model.TherapeuticTasks, Model.Device, Model.LoopDuration, Model.PhysicalDifficulty, Model.MaxPhysicalDifficulty, Model.CognitiveDifficulty, Model.MaxCognitiveDifficulty, Model.SingleTaskDuration, dialogService.GetText("workout"));
                    var wt = wg.GenerateDebugWithAllCMs(includeOnlyControlModesWithDebugOnlyFlag: false);
                    if (wt != null && wt.SegmentsCount > 0)
                    {
                        Model.GeneratedWorkoutTemplate = wt;
                        IsBusy = false;
                        await navigationService.GoBack(Key);
                    }
                    else
                    {
                        await dialogService.ShowMetroDialogAsync("noWorkoutTemplate", "info", true);
                        IsBusy = false;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Handle(e, "GenWT");
                    IsBusy = false;
                }
            });
            // Same flow, calling GenerateDebugWithAllCMs with the debug-only flag true.
            GenerateWorkoutTemplateWithDebugOnlyCMsCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    var wg = await WorkoutGenerator.GetWorkoutGenerator(Model.AvailableControlModes, Model.TherapeuticTasks, Model.Device, Model.LoopDuration, Model.PhysicalDifficulty, Model.MaxPhysicalDifficulty, Model.CognitiveDifficulty, Model.MaxCognitiveDifficulty, Model.SingleTaskDuration, dialogService.GetText("workout"));
                    var wt = wg.GenerateDebugWithAllCMs(includeOnlyControlModesWithDebugOnlyFlag: true);
                    if (wt != null && wt.SegmentsCount > 0)
                    {
                        Model.GeneratedWorkoutTemplate = wt;
                        IsBusy = false;
                        await navigationService.GoBack(Key);
                    }
                    else
                    {
                        await dialogService.ShowMetroDialogAsync("noWorkoutTemplate", "info", true);
                        IsBusy = false;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.Handle(e, "GenWT");
                    IsBusy = false;
                }
            });
            // The level rises at once, capped at MaxPhysicalDifficulty, 5: at 5 the click is
            // ignored. The reload waits for the debounce and passes false, so control mode weights
            // reset; groups are raised again after it completes.
            MakePhysicallyHarderCommand = new RelayCommand(async () =>
                     {
                         if (Model.PhysicalDifficulty >= Model.MaxPhysicalDifficulty)
                             return;
                         Model.PhysicalDifficulty++;

                         var dtnb = await ShallDelayedActionBeCanceled();
                         if (dtnb)
                         {
                             return;
                         }
                         await LoadData(false);
                         RaisePropertyChanged("TherapeuticTasksGroups");
                     });
            // The floor is 1, so at 1 the click is ignored; otherwise it mirrors the command
            // above.
            MakePhysicallyEasierCommand = new RelayCommand(async () =>
                     {
                         if (Model.PhysicalDifficulty <= 1)
                             return;
                         Model.PhysicalDifficulty--;

                         var dtnb = await ShallDelayedActionBeCanceled();
                         if (dtnb)
                         {
                             return;
                         }
                         await LoadData(false);

                         RaisePropertyChanged("TherapeuticTasksGroups");
                     });
            // Same cap and debounce as the physical pair; groups are not raised again here, though
            // LoadData raises them itself.
            MakeCognitivelyHarderCommand = new RelayCommand(async () =>
                     {
                         if (Model.CognitiveDifficulty >= Model.MaxCognitiveDifficulty)
                             return;
                         Model.CognitiveDifficulty++;

                         var dtnb = await ShallDelayedActionBeCanceled();
                         if (dtnb)
                         {
                             return;
                         }
                         await LoadData(false);
                     });
            MakeCognitivelyEasierCommand = new RelayCommand(async () =>
                     {
                         if (Model.CognitiveDifficulty <= 1)
                             return;
                         Model.CognitiveDifficulty--;

                         var dtnb = await ShallDelayedActionBeCanceled();
                         if (dtnb)
                         {
                             return;
                         }
                         await LoadData(false);
                     });
            // Increments have no upper bound; decrements stop at 0. None of these four rebuilds
            // the control mode lists, unlike ToggleTTAvailabilityCommand.
            IncrementCMWeightCommand = new RelayCommand<ControlModePresenter>((ControlModePresenter cmp) => { cmp.Weight++; });
            DecrementCMWeightCommand = new RelayCommand<ControlModePresenter>((ControlModePresenter cmp) => { if (cmp.Weight > 0) cmp.Weight--; });
            IncrementTTWeightCommand = new RelayCommand<TherapeuticTaskPresenter>((ttp) => { ttp.Weight++; });
            DecrementTTWeightCommand = new RelayCommand<TherapeuticTaskPresenter>((ttp) => { if (ttp.Weight > 0) ttp.Weight--; });
            // Any nonzero weight becomes 0 and 0 becomes 1: weight 3 turns into 0 and then into 1,
            // so the earlier 3 is not restored. The refresh starts without being awaited and keeps
            // control mode weights.
            ToggleTTAvailabilityCommand = new RelayCommand<TherapeuticTaskPresenter>((ttp) =>
            {
                if (ttp.Weight == 0)
                {
                    ttp.Weight = 1;
                }
                else
                {
                    ttp.Weight = 0;
                }
                RefreshCompatibleControlModes(true);
            });
            // An empty template named with the localized "workout" text, or "" when that is null;
            // having no segments, it makes Initialize reload the device if this model is passed in
            // again.
            BuildYourOwnCommand = new RelayCommand(async () =>
                     {
                         Model.GeneratedWorkoutTemplate = new WorkoutTemplate() { Name = dialogService.GetText("workout") ?? "" };
                         await navigationService.GoBack(Key);
                     });
            ToggleCMsFullCommand = new RelayCommand(() => { toggleAvailabilityForCms(CMsFull); });
            ToggleCMsLowerCommand = new RelayCommand(() => { toggleAvailabilityForCms(CMsLower); });
            ToggleCMsLowerLeftCommand = new RelayCommand(() => { toggleAvailabilityForCms(CMsLowerLeft); });
            ToggleCMsLowerRightCommand = new RelayCommand(() => { toggleAvailabilityForCms(CMsLowerRight); });
            ToggleCMsUpperCommand = new RelayCommand(() => { toggleAvailabilityForCms(CMsUpper); });
            ToggleCMsUpperLeftCommand = new RelayCommand(() => { toggleAvailabilityForCms(CMsUpperLeft); });
            ToggleCMsUpperRightCommand = new RelayCommand(() => { toggleAvailabilityForCms(CMsUpperRight); });
            // Task.Delay(1) lets the handler return before the body runs. If any task in the group
            // reports IsActive, all its weights become 0; otherwise all become 1. The refresh is
            // not awaited.
            ToggleTasksGroupCommand = new RelayCommand<TherapeuticTasksGroup>(async (ttg) =>
            {
                await Task.Delay(1);
                if (ttg.List.Any(e => e.IsActive == true))
                {
                    foreach (var item in ttg.List)
                    {
                        item.Weight = 0;
                    }
                }
                else
                {
                    foreach (var item in ttg.List)
                    {
                        item.Weight = 1;
                    }
                }
                RefreshCompatibleControlModes(true);
            });
            // Adds 5 with no upper bound; shrinking works only from 10 up, so from the default 20
            // the steps are 15, 10, 5, and 5 then stays.
            LoopDurationExtendCommand = new RelayCommand(
                () =>
                {
                    Model.LoopDuration += 5;
                });
            LoopDurationShrinkCommand = new RelayCommand(
                () =>
                {
                    if (Model.LoopDuration >= 10)
                        Model.LoopDuration -= 5;
                });
            // Adds 30 with no upper bound; shrinking works only from 60 up, so from the default 90
            // the steps are 60, 30, and 30 then stays.
            SingleTaskDurationExtendCommand = new RelayCommand(
                () =>
                {
                    Model.SingleTaskDuration += 30;
                });
            SingleTaskDurationShrinkCommand = new RelayCommand(
                () =>
                {
                    if (Model.SingleTaskDuration >= 60)
                        Model.SingleTaskDuration -= 30;
                });
            // Opens the patient's workout history. On cancel, or when the instance cannot run the
            // chosen template, busy clears and the screen stays; otherwise a clone of the template
            // and the chosen preplay duration are stored before going back.
            SelectFromHistoryCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                var pwhm = new PatientWorkoutHistoryModel(Model.PatientToSelectWorkoutTemplateFor, Model.InstanceToBeUsed);
                await navigationService.AwaitableNavigate("Views/PatientWorkoutHistoryView.xaml", pwhm, Key);
                if (pwhm.Canceled)
                {
                    IsBusy = false;
                    return;
                }
                if (!Model.InstanceToBeUsed.CanRun(pwhm.ChosenWorkoutTemplate))
                {
                    await dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info", true);
                    IsBusy = false;
                    return;
                }

                IsBusy = false;
                Model.GeneratedWorkoutTemplate = pwhm.ChosenWorkoutTemplate.Clone(null);

                Model.PreplayDuration = pwhm.PreplayDuration;

                await navigationService.GoBack(Key);
            });
            // Opens the template list in its SelectorToStart state with the current player count;
            // a null template means nothing was chosen. The chosen template is stored as returned,
            // without cloning.
            SelectWorkoutTemplateCommand = new RelayCommand(
                async () =>
                {
                    IsBusy = true;
                    var wtsm = new WorkoutTemplateSelectorModel(Model.InstanceToBeUsed);
                    wtsm.NumberOfPlayers = Model.NumberOfPlayers;
                    await navigationService.AwaitableNavigate("Views/WorkoutTemplateSelectorView.xaml", wtsm, WorkoutTemplateSelectorViewStates.SelectorToStart.ToString(), Key);
                    if (wtsm.WorkoutTemplate == null)
                    {
                        IsBusy = false;
                        return;
                    }
                    if (!Model.InstanceToBeUsed.CanRun(wtsm.WorkoutTemplate))
                    {
                        await dialogService.ShowMessage("thisItemIsNotAvailableForSelectedPatientPanelInstance", "info", true);
                        IsBusy = false;
                        return;
                    }
                    IsBusy = false;
                    Model.GeneratedWorkoutTemplate = wtsm.WorkoutTemplate;
                    await navigationService.GoBack(Key);
                });
            // Wraps the chosen research's workout template; the instance must be able to run that
            // template and the research must be allowed on the instance, else a message shows.
            // Research and template are stored together, and the finally clears busy on every
            // path, exceptions included.
            SelectResearchCommand = new RelayCommand(
                async () =>
                {
                    try
                    {
                        IsBusy = true;
                        var rsm = new ResearchSelectorModel();
                        await navigationService.AwaitableNavigate("Views/ResearchView.xaml", rsm, ResearchesVisualStates.Selector.ToString(), Key);
                        if (rsm.SelectedResearch == null)
                        {
                            IsBusy = false;
                            return;
                        }
                        var wt = new WorkoutTemplate(rsm.SelectedResearch.xWorkoutTemplate, null);
                        if (!Model.InstanceToBeUsed.CanRun(wt) || !ResearchesHelpers.CanRunResearchOnPPI(Model.InstanceToBeUsed, rsm.SelectedResearch))
                        {
                            await dialogService.ShowMessage("thisResearchIsNotAvailableForSelectedPatientPanelInstance", "info", true);
                            IsBusy = false;
                            return;
                        }

                        Model.SelectedResearch = rsm.SelectedResearch;
                        Model.GeneratedWorkoutTemplate = wt;
                        IsBusy = false;
                        await navigationService.GoBack(Key);
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.Handle(e, "SRC");
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            // Task ids are recomputed from the modules' current IsSelected flags before the
            // reload, which keeps control mode weights.
            ModuleSelectionChangedCommand = new RelayCommand(async () =>
            {
                Model.AllTherapeuticTasksAvailableInModules = GetPossibleTaskIds();

                await LoadData();
            });
        }


        /// <summary>
        /// If any mode in the list has a nonzero weight all become 0; only when all are 0 do all
        /// become 1. Example: weights 0, 2, 0 become 0, 0, 0, and a second press makes them 1, 1,
        /// 1; an empty list changes nothing. The list holds the same presenters as
        /// Model.AvailableControlModes, so the changes reach the model.
        /// </summary>
        private void toggleAvailabilityForCms(List<ControlModePresenter> list)
        {
            if (list.Any(e => e.Weight != 0))
            {
                foreach (var item in list)
                {
                    item.Weight = 0;
                }
            }
            else
            {
                foreach (var item in list)
                {
                    item.Weight = 1;
                }
            }
        }

        /// <summary>
        /// Carries state between this screen and its caller: the instance and patient fixed at
        /// construction, the inputs (device, modules, filters, difficulties, durations, player
        /// count and presenter weights) and the outputs GeneratedWorkoutTemplate, SelectedResearch
        /// and PreplayDuration. GeneratedWorkoutTemplate, SelectedResearch and NumberOfPlayers
        /// raise no change notification.
        /// </summary>
        public class WorkoutGeneratorModel : ObservableObject
        {
            /// <summary>
            /// Upper bounds used by the harder commands; the lower bound of 1 is kept by the easier
            /// commands, not by the setters.
            /// </summary>
            readonly int maxPhysicalDifficulty = 5;
            readonly int maxCognitiveDifficulty = 5;

            public int MaxPhysicalDifficulty => maxPhysicalDifficulty;
            public int MaxCognitiveDifficulty => maxCognitiveDifficulty;

            WorkoutTemplate _generatedWorkoutTemplate;
            public WorkoutTemplate GeneratedWorkoutTemplate
            {
                get { return _generatedWorkoutTemplate; }
                set
                {
                    _generatedWorkoutTemplate = value;
                }
            }

            public Research SelectedResearch { get; set; }

            PatientPanelInstance _instanceToBeUsed;
            public PatientPanelInstance InstanceToBeUsed { get { return _instanceToBeUsed; } }

            IPatient _patientToSelectWorkoutTemplateFor;
            public IPatient PatientToSelectWorkoutTemplateFor { get { return _patientToSelectWorkoutTemplateFor; } }
            int _numberOfPlayers = 1;
            public int NumberOfPlayers { get { return _numberOfPlayers; } set { _numberOfPlayers = value; } }

            public WorkoutGeneratorModel(PatientPanelInstance instanceToBeUsed, IPatient patient = null)
            {
                _instanceToBeUsed = instanceToBeUsed;
                _patientToSelectWorkoutTemplateFor = patient;
            }

            int _loopDuration = 20;
            public int LoopDuration
            {
                get { return _loopDuration; }
                set
                {
                    _loopDuration = value;
                    RaisePropertyChanged("LoopDuration");
                }
            }
            PreplayDurationPreset _preplayDuration;
            public PreplayDurationPreset PreplayDuration
            {
                get { return _preplayDuration; }
                set
                {
                    _preplayDuration = value;
                    RaisePropertyChanged("PreplayDuration");
                }
            }

            /// <summary>
            /// Default 90; the duration commands step it by 30 and keep it at 30 or more.
            /// </summary>
            int _singleTaskDuration = 30 * 3;
            public int SingleTaskDuration
            {
                get { return _singleTaskDuration; }
                set
                {
                    _singleTaskDuration = value;
                    RaisePropertyChanged("SingleTaskDuration");
                }
            }
            List<ControlModesFilter> _controlModesFilters;
            public List<ControlModesFilter> ControlModesFilters
            {
                get { return _controlModesFilters; }
                set
                {
                    _controlModesFilters = value;
                    RaisePropertyChanged("ControlModesFilters");
                }
            }

            int _physicalDifficulty = 1;
            public int PhysicalDifficulty
            {
                get { return _physicalDifficulty; }
                set
                {
                    _physicalDifficulty = value;
                    RaisePropertyChanged("PhysicalDifficulty");
                    // TherapeuticTasks is raised as well, though the task list itself is only
                    // rebuilt by LoadData.
                    RaisePropertyChanged("TherapeuticTasks");
                }
            }
            int _cognitiveDifficulty = 1;
            public int CognitiveDifficulty
            {
                get { return _cognitiveDifficulty; }
                set
                {
                    _cognitiveDifficulty = value;
                    RaisePropertyChanged("CognitiveDifficulty");
                }
            }
            List<ControlModePresenter> availableControlModes = new List<ControlModePresenter>();
            public List<ControlModePresenter> AvailableControlModes
            {
                get { return availableControlModes; }
                set
                {
                    availableControlModes = value;
                    RaisePropertyChanged("AvailableControlModes");
                }
            }
            /// <summary>
            /// The getter returns a new sorted copy each time: active tasks first, then ascending
            /// task cognitive and then physical difficulty. Example: an inactive task at 1, 1 and
            /// an active one at 3, 2 come back active first. Adding to the returned list leaves the
            /// stored one unchanged; the presenters themselves are shared.
            /// </summary>
            List<TherapeuticTaskPresenter> therapeuticTasks = new List<TherapeuticTaskPresenter>();
            public List<TherapeuticTaskPresenter> TherapeuticTasks
            {
                get
                {
                    return therapeuticTasks.OrderByDescending(e => e.IsActive).ThenBy(e => e.TherapeuticTask.CognitiveDifficulty).ThenBy(e => e.TherapeuticTask.PhysicalDifficulty).ToList();
                }
                set
                {
                    therapeuticTasks = value;
                    RaisePropertyChanged("TherapeuticTasks");
                }
            }

            Device _device;
            public Device Device
            {
                get { return _device; }
                set { _device = value; RaisePropertyChanged("Device"); }
            }

            /// <summary>
            /// Replaced by ChangeDevice; the IsSelected flags of its modules drive
            /// GetPossibleTaskIds.
            /// </summary>
            ObservableCollection<Module> modulesAvailableForSelectedDevice = new ObservableCollection<Module>();
            public ObservableCollection<Module> ModulesAvailableForSelectedDevice
            {
                get { return modulesAvailableForSelectedDevice; }
                set
                {
                    modulesAvailableForSelectedDevice = value;
                    RaisePropertyChanged("ModulesAvailableForSelectedDevice");
                }
            }

            /// <summary>
            /// Task ids the current device and module selection allow; LoadData passes them to the
            /// presenter builder.
            /// </summary>
            List<int> allTherapeuticTasksAvailableInModules = new List<int>();
            public List<int> AllTherapeuticTasksAvailableInModules
            {
                get { return allTherapeuticTasksAvailableInModules; }
                set
                {
                    allTherapeuticTasksAvailableInModules = value;
                    RaisePropertyChanged("AllTherapeuticTasksAvailableInModules");
                }
            }

        }
        /// <summary>
        /// A bucket built by TherapeuticTasksGroups: Id is the task type name used for lookup and
        /// ordering, Name the localized upper case title. Only Name raises a change notification;
        /// List is filled without one.
        /// </summary>
        public class TherapeuticTasksGroup : ObservableObject
        {
            string _id;
            string _name;
            List<TherapeuticTaskPresenter> _list = new List<TherapeuticTaskPresenter>();

            public TherapeuticTasksGroup(string name, string id)
            {
                this._id = id;
                this._name = name;
            }

            public string Id
            {
                get { return _id; }
                set { _id = value; }
            }
            public List<TherapeuticTaskPresenter> List
            {
                get { return _list; }
                set { _list = value; }
            }
            public string Name
            {
                get { return _name; }
                set { _name = value; RaisePropertyChanged("Name"); }
            }
        }

        /// <summary>
        /// The explicit interface members forward to the base view model.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return Key; } }
    }
}
