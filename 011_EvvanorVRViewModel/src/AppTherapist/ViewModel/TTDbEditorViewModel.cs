/*
 * Backs an editor screen for per-task control mode data on a chosen device. On initialization it
 * loads the list of flying-game and trajectory-tracing therapeutic tasks for the current device.
 * Picking a task builds a TTDbEditorModel. Commands edit, copy or select that model's control
 * modes, and saving writes it, re-registers the XML databases and rebuilds the model from the
 * saved data. Setting Model re-raises every derived layout property, so views bound to the control
 * mode sections follow each model swap. Two busy flags are used: IsBusy covers whole operations
 * and IsBusyControlModes covers only rebuilding the editor model.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Evvanor.Common;
    using Evvanor.Common.Utility;
    using Evvanor.VR.Contracts;
    using Evvanor.VR.WebServicesClient;
    using Evvanor.VR.Shared;
    using Evvanor.VR.WorkoutGeneratorCode;
    using GalaSoft.MvvmLight.Command;
    using Evvanor.Common.Services;
    using Evvanor.VR.WebServicesClient.Server;

    public class TTDbEditorViewModel : BaseViewModel, IViewModel
    {
        private TTDbEditorModel _model;

        /// <summary>
        /// Holds copied control mode settings. It outlives Model swaps, so copies taken under one
        /// task can be pasted into another.
        /// </summary>
        private DbEditorsHelpers.CopiesInTTDbEditorModel<HardwareInTtDbCopyByCm> _copiesModel;

        private INavigationService navigationService;

        private IDialogService dialogService;

        private bool _isBusy;

        /// <summary>
        /// Busy flag only for rebuilding the editor model, kept apart from IsBusy so the control
        /// mode area can show its own loading state.
        /// </summary>
        private bool _isBusyControlModes;

        /// <summary>
        /// Set by CmSelectionChangedCommand from the current selection count, not by the model
        /// itself.
        /// </summary>
        private bool _assignSettingsToMultiOption;

        private Device _selectedDevice;

        private List<TherapeuticTaskPresenter> _availableTherapeuticTasks;

        private TherapeuticTaskPresenter _selectedTTPresenter;

        /// <summary>
        /// Free text from which control mode ids are parsed. After parsing it is overwritten with
        /// the text the helper hands back.
        /// </summary>
        private string _idsByText;

        private TTDbEditorViewModel()
        { }

        /// <summary>
        /// Builds an instance through the private constructor, so no commands are created and there
        /// is no navigation service; only the dialog service is resolved. The two loading calls are
        /// not awaited: each runs up to its first await and finishes later. The editor is built for
        /// a fixed task id on the default hardware.
        /// </summary>
        public static TTDbEditorViewModel Fake()
        {
            Device fakeDevice = new Device(DbEditorsHelpers.defaultHardware);

            var returnValue = new TTDbEditorViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>(),

                SelectedDevice = fakeDevice,

                CopiesModel = new DbEditorsHelpers.CopiesInTTDbEditorModel<HardwareInTtDbCopyByCm>()
            };

            returnValue.LoadTherapeuticTasks();
            returnValue.GetNewTTDbEditor(100);

            return returnValue;
        }

        /// <summary>
        /// Commands are created before CopiesModel is set. Nothing in the command lambdas runs at
        /// construction, so this order does not matter.
        /// </summary>
        public TTDbEditorViewModel(
            INavigationService navigationService,
            IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();

            this.CopiesModel = new DbEditorsHelpers.CopiesInTTDbEditorModel<HardwareInTtDbCopyByCm>();

            this.RegisterMe<TTDbEditorViewModel>(this);
        }

        #region Properties

        public TTDbEditorModel Model
        {
            get
            {
                return this._model;
            }

            // Every layout list and column count below is computed from Model with no backing
            // field, so they are all re-raised here. Otherwise bound sections would keep showing
            // the previous task's control modes.
            set
            {
                this._model = value;
                this.RaisePropertyChanged("Model");
                RefreshControlModesRelatedFields();
            }
        }

        public DbEditorsHelpers.CopiesInTTDbEditorModel<HardwareInTtDbCopyByCm> CopiesModel
        {
            get
            {
                return this._copiesModel;
            }

            set
            {
                this._copiesModel = value;
                this.RaisePropertyChanged("CopiesModel");
            }
        }

        public TherapeuticTaskPresenter SelectedTTPresenter
        {
            get
            {
                return _selectedTTPresenter;
            }
            set
            {
                _selectedTTPresenter = value;
                RaisePropertyChanged("SelectedTTPresenter");
                RaisePropertyChanged("IsTTSelected");
            }
        }

        /// <summary>
        /// Computed, so the SelectedTTPresenter setter raises it by name. SelectIdsFromTextCommand
        /// uses it as a guard.
        /// </summary>
        public bool IsTTSelected => SelectedTTPresenter != null;

        public bool AssignSettingsToMultiOption
        {
            get
            {
                return _assignSettingsToMultiOption;
            }
            set
            {
                _assignSettingsToMultiOption = value;
                this.RaisePropertyChanged("AssignSettingsToMultiOption");
            }
        }

        public string IdsByText
        {
            get
            {
                return _idsByText;
            }

            set
            {
                _idsByText = value;
                this.RaisePropertyChanged("IdsByText");
            }
        }

        #endregion

        #region IViewModel

        /// <summary>
        /// Ignores both parameters. Each call resets the device to the default hardware and reloads
        /// the task list, but leaves any existing Model in place.
        /// </summary>
        public async void Initialize(object model, string visualStateName = null)
        {
            this.IsBusy = true;

            this.SelectedDevice = new Device(DbEditorsHelpers.defaultHardware);

            await this.LoadTherapeuticTasks();

            this.IsBusy = false;
        }

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        public string Title
        {
            get { return string.Empty; }
        }

        public string SubTitle
        {
            get { return string.Empty; }
        }

        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }
        #endregion

        #region commands

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(
                async () =>
                {
                    await this.navigationService.GoBack(base.Key);
                });

            // Turns the multi-option flag on only when more than two control modes are selected.
            // For example, three selected gives true and two gives false. It is recomputed on each
            // run, so deselecting switches it back off.
            this.CmSelectionChangedCommand = new RelayCommand(
                () =>
                {
                    this.AssignSettingsToMultiOption = this.Model.AvailableControlModes.Count(cm => cm.IsSelected) > 2;
                });

            this.DeselectAllCmsCommand = new RelayCommand(
                () => { this.Model.DeselectAll(); });

            this.SelectAllActiveCmsCommand = new RelayCommand(
                () => { this.Model.SelectAllActive(); });

            // The whole control mode list is passed, cast to the helper presenter type. Which
            // entries get copied is decided inside CopiesModel.
            this.CopySelectedCommand = new RelayCommand(
                () =>
                {
                    CopiesModel.Copy(Model.AvailableControlModes.Select(acm => (DbEditorsHelpers.HardwareInTTDbPresenter)acm).ToList());
                });

            this.PasteCopiesCommand = new RelayCommand(
                () =>
                {
                    CopiesModel.PasteTo(Model.AvailableControlModes.Select(acm => (DbEditorsHelpers.HardwareInTTDbPresenter)acm).ToList());
                });

            this.DeselectAllCopiesCommand = new RelayCommand(
                () =>
                {
                    CopiesModel.DeselectAllCopies();
                });

            this.DeleteCopiesCommand = new RelayCommand(
                () =>
                {
                    CopiesModel.DeleteCopies();
                });

            // Changes the model and then saves at once. SaveTTDbAndRefresh then replaces Model
            // with a freshly built one.
            this.AssignLevelIdToSelectedCommand = new RelayCommand(
                async () =>
                {
                    Model.AssignLevelIdToSelected();

                    await SaveTTDbAndRefresh();
                });

            // Clears the flags through the helper for the whole device, not through Model, so
            // Model.Save is not called. The reload replaces the current Model object, so edits not
            // yet saved in it are not carried over.
            ClearDebugOnlyFlagsForDeviceCommand = new RelayCommand(
                async () =>
                {
                    if (SelectedDevice == null)
                    {
                        await dialogService.ShowMessage("Selected device is null!", "info", false);

                        return;
                    }

                    IsBusy = true;

                    try
                    {
                        // Awaiting first hands control back to the caller before the synchronous
                        // database work, so the busy flag set above is already raised when that
                        // work runs.
                        await Task.Delay(1);
                        DbEditorsHelpers.ClearDebugOnlyFlagsForDeviceInTTDb(SelectedDevice);

                        RefreshDatabases();
                        await ReloadEditors();
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });

            ClearAllDebugOnlyFlagsCommand = new RelayCommand(
                async () =>
                {
                    Model.ClearDebugOnlyFlags();

                    await SaveTTDbAndRefresh();
                });

            // If the helper returns null, the device and task list stay unchanged. IsBusy is still
            // cleared by the finally block.
            ChangeDeviceCommand = new RelayCommand(
                async () =>
                {
                    try
                    {
                        IsBusy = true;

                        var nextDevice = await DbEditorsHelpers.ChangeDevice(this.navigationService, base.Key, false);

                        if (nextDevice != null)
                        {
                            SelectedDevice = nextDevice;

                            await LoadTherapeuticTasks();
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });

            SaveCommand = new RelayCommand(
                async () =>
                {
                    await SaveTTDbAndRefresh();
                });

            // A null presenter or a missing device clears both the model and the selection, which
            // empties every section list and sets IsTTSelected to false. Otherwise only Model is
            // rebuilt here; SelectedTTPresenter is not assigned in this path.
            SelectTherapeuticTaskCommand = new RelayCommand<TherapeuticTaskPresenter>(
                async (ttp) =>
                {
                    if (ttp == null || SelectedDevice == null)
                    {
                        this.Model = null;
                        this.SelectedTTPresenter = null;
                        return;
                    }

                    await GetNewTTDbEditor(ttp.TherapeuticTask.Id);
                });

            // Highlight and its opposite only toggle a flag on the presenter passed in. Nothing is
            // saved.
            HighlightCommand = new RelayCommand<HardwareInTTDbPresenterByCm>(
            (cmp) =>
            {
                cmp.IsHighlighted = true;
            });

            TurnOffHighlightCommand = new RelayCommand<HardwareInTTDbPresenterByCm>(
            (cmp) =>
            {
                cmp.IsHighlighted = false;
            });

            RemoveDebugOnlyFlagCommand = new RelayCommand<HardwareInTTDbPresenterByCm>(
            (cmp) =>
            {
                cmp.RemoveDebugOnly();
            });

            // Looks up tasks using the device stored in the current Model, not SelectedDevice. The
            // two can differ after a device change that has not yet rebuilt the model.
            ShowInfoCommand = new RelayCommand<HardwareInTTDbPresenterByCm>(
                async (cmp) =>
                {
                    var tasksForThisCM = DbEditorsHelpers.GetAllTherapeuticTasksForThisControlMode(
                                            cmp.ControlModeId,
                                            Model.Device,
                                            dialogService);

                    var infoString = $"Tasks for this control mode:\n{tasksForThisCM} \n\n {cmp.Info}";

                    await dialogService.ShowMessage(infoString, "info", false);
                    return;
                });

            // Returns early without any message when no task is selected. The finally block clears
            // IsBusy on both the normal path and the early return after a failed id check.
            SelectIdsFromTextCommand = new RelayCommand(
                async () =>
                {
                    if(!IsTTSelected)
                    {
                        return;
                    }

                    IsBusy = true;

                    try
                    {
                        // Item1 is the text written back into the text box and Item2 is the list
                        // of parsed ids.
                        var idsRes = DbEditorsHelpers.GetIdsFromText(IdsByText);
                        
                        IdsByText = idsRes.Item1;

                        var ids = idsRes.Item2;

                        // The ids are checked against each control mode's IdToPresent values. On
                        // failure the helper gets the dialog service, and the selection is left
                        // untouched.
                        if (!await DbEditorsHelpers.CheckIdsAreOk(ids, Model.AvailableControlModes.Select(acm => acm.IdToPresent).ToList(), dialogService))
                        {
                            return;
                        }

                        Model.SelectFromList(ids);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });

            ClearWasModifiedCommand = new RelayCommand<HardwareInTTDbPresenterByCm>(
                async (cmp) =>
                {
                    cmp.ClearModificationFlags();
                });
        }

        #endregion

        #region Methods

        #region privates

        /// <summary>
        /// Order matters: the model is saved, then the XML databases are re-registered, then the
        /// editor is rebuilt. This way the new model is built after the databases hold the saved
        /// data. The finally block clears IsBusy even if saving throws, but the exception itself
        /// still goes on to the caller.
        /// </summary>
        private async Task SaveTTDbAndRefresh()
        {
            IsBusy = true;

            try
            {
                await Task.Delay(1);

                this.Model.Save();

                RefreshDatabases();
                await ReloadEditors();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void RefreshDatabases()
        {
            SystemHelpers.RegisterXmlDatabases();
        }

        /// <summary>
        /// Does nothing when no task is loaded. Otherwise it rebuilds for the same task id, with
        /// the device as it is now.
        /// </summary>
        private async Task ReloadEditors()
        {
            if (Model == null)
            {
                return;
            }

            await GetNewTTDbEditor(Model.TherapeuticTaskId);
        }

        /// <summary>
        /// If the model constructor throws, the exception goes to ExceptionHandler with the task id
        /// and Model keeps its previous value. A warning coming back from the constructor is shown
        /// only after the new model has been assigned, so the sections already show it.
        /// </summary>
        private async Task GetNewTTDbEditor(int therapeuticTaskId)
        {
            try
            {
                this.IsBusyControlModes = true;

                await Task.Delay(1);

                string warningMessage;

                Model = new TTDbEditorModel(SelectedDevice, therapeuticTaskId, out warningMessage);

                if (!string.IsNullOrEmpty(warningMessage))
                {
                    await dialogService.ShowMessage(warningMessage, "Info", false);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "GNTTDE(i tti)", therapeuticTaskId);
            }
            finally
            {
                this.IsBusyControlModes = false;
            }
        }

        /// <summary>
        /// A null device yields an empty list rather than null, so bound lists always have a
        /// collection. Each task id from the database is wrapped for the device, and only
        /// flying-game and trajectory-tracing tasks are kept.
        /// </summary>
        private async Task LoadTherapeuticTasks()
        {
            await Task.Delay(1);

            if (SelectedDevice == null)
            {
                AvailableTherapeuticTasks = new List<TherapeuticTaskPresenter>();
                return;
            }

            var availableTherapeuticTasks = new List<TherapeuticTaskPresenter>();

            var taskIds = TherapeuticTasksDatabaseHelper.GetAllTherapeuticTaskIds();

            foreach (var taskId in taskIds)
            {
                var ttp = new TherapeuticTaskPresenter(taskId, SelectedDevice);

                if (ttp.TherapeuticTask.TaskType == TherapeuticTaskTypes.FlyingGame ||
                    ttp.TherapeuticTask.TaskType == TherapeuticTaskTypes.TrajectoryTracing)
                {
                    availableTherapeuticTasks.Add(ttp);
                }
            }

            // Sorted by task type, then by module id from high to low, then by task id. For
            // example, two flying-game tasks with module ids 2 and 5 list the module 5 task first.
            // Tasks that share a module are ordered by ascending id.
            AvailableTherapeuticTasks = availableTherapeuticTasks
                .OrderBy(e => e.TherapeuticTask.TaskType)
                .ThenByDescending(e => e.ModuleId)
                .ThenBy(e => e.TherapeuticTask.Id)
                .ToList();
        }

        /// <summary>
        /// Covers the column counts, the seven section lists and ActiveCMs. IsAnyCmSelected is not
        /// raised here; it changes through CallOnCmPresenterSelectionChanged.
        /// </summary>
        private void RefreshControlModesRelatedFields()
        {
            this.RaisePropertyChanged("NumberOfColumnsForUpperCms");
            this.RaisePropertyChanged("NumberOfColumnsForFullCms");
            this.RaisePropertyChanged("NumberOfColumnsForLowerCms");

            this.RaisePropertyChanged("CMsUpperLeft");
            this.RaisePropertyChanged("CMsUpper");
            this.RaisePropertyChanged("CMsUpperRight");
            this.RaisePropertyChanged("CMsFull");
            this.RaisePropertyChanged("CMsLowerLeft");
            this.RaisePropertyChanged("CMsLower");
            this.RaisePropertyChanged("CMsLowerRight");
            this.RaisePropertyChanged("ActiveCMs");
        }
        #endregion

        /// <summary>
        /// Lets code outside the class signal a selection change, because IsAnyCmSelected is
        /// computed and has no setter to raise it.
        /// </summary>
        public void CallOnCmPresenterSelectionChanged()
        {
            RaisePropertyChanged("IsAnyCmSelected");
        }

        #endregion

        #region commands

        public RelayCommand BackCommand { get; set; }

        public RelayCommand SaveCommand { get; set; }

        public RelayCommand ChangeDeviceCommand { get; set; }

        public RelayCommand CmSelectionChangedCommand { get; set; }

        public RelayCommand DeselectAllCmsCommand { get; set; }

        public RelayCommand SelectAllActiveCmsCommand { get; set; }

        public RelayCommand CopySelectedCommand { get; set; }

        public RelayCommand PasteCopiesCommand { get; set; }

        public RelayCommand DeselectAllCopiesCommand { get; set; }

        public RelayCommand DeleteCopiesCommand { get; set; }

        public RelayCommand AssignLevelIdToSelectedCommand { get; set; }

        public RelayCommand ClearAllDebugOnlyFlagsCommand { get; set; }

        public RelayCommand ClearDebugOnlyFlagsForDeviceCommand { get; set; }

        public RelayCommand SelectIdsFromTextCommand { get; set; }

        public RelayCommand<HardwareInTTDbPresenterByCm> ClearWasModifiedCommand { get; set; }

        public RelayCommand<TherapeuticTaskPresenter> SelectTherapeuticTaskCommand { get; set; }

        public RelayCommand<HardwareInTTDbPresenterByCm> HighlightCommand { get; set; }

        public RelayCommand<HardwareInTTDbPresenterByCm> TurnOffHighlightCommand { get; set; }

        public RelayCommand<HardwareInTTDbPresenterByCm> RemoveDebugOnlyFlagCommand { get; set; }

        public RelayCommand<HardwareInTTDbPresenterByCm> ShowInfoCommand { get; set; }

        /// <summary>
        /// False when there is no model or no control mode list; otherwise true if at least one is
        /// selected. Each read counts the selection again.
        /// </summary>
        public bool IsAnyCmSelected
        {
            get
            {
                if (this.Model?.AvailableControlModes != null)
                {
                    return this.Model.AvailableControlModes.Count(cm => cm.IsSelected) > 0;
                }

                return false;
            }
        }

        public List<TherapeuticTaskPresenter> AvailableTherapeuticTasks
        {
            get
            {
                return _availableTherapeuticTasks;
            }
            set
            {
                _availableTherapeuticTasks = value;
                this.RaisePropertyChanged("AvailableTherapeuticTasks");
            }
        }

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

        public bool IsBusyControlModes
        {
            get
            {
                return _isBusyControlModes;
            }

            set
            {
                _isBusyControlModes = value;
                this.RaisePropertyChanged("IsBusyControlModes");
            }
        }

        public Device SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }

            set
            {
                _selectedDevice = value;
                this.RaisePropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// A missing model counts as zero control modes, so the helper always gets a number. The
        /// same holds for the two properties below.
        /// </summary>
        public int NumberOfColumnsForUpperCms => DbEditorsHelpers.GetMaxNumberOfCmColumns(CMsUpper?.Count ?? 0);

        public int NumberOfColumnsForFullCms => DbEditorsHelpers.GetMaxNumberOfCmColumns(CMsFull?.Count ?? 0);

        public int NumberOfColumnsForLowerCms => DbEditorsHelpers.GetMaxNumberOfCmColumns(CMsLower?.Count ?? 0);

        /// <summary>
        /// Null when there is no Model. Every read builds a new filtered list from the current
        /// control modes, so it reflects flag changes only when re-raised.
        /// </summary>
        public List<HardwareInTTDbPresenterByCm> CMsUpperLeft => this.Model?.AvailableControlModes.Where(e => e.PlacedInUpperLeftSection).ToList();

        public List<HardwareInTTDbPresenterByCm> CMsLowerLeft => this.Model?.AvailableControlModes.Where(e => e.PlacedInLowerLeftSection).ToList();

        public List<HardwareInTTDbPresenterByCm> CMsUpper => this.Model?.AvailableControlModes.Where(e => e.PlacedInUpperSection).ToList();

        public List<HardwareInTTDbPresenterByCm> CMsFull => this.Model?.AvailableControlModes.Where(e => e.PlacedPlaceInFullSection).ToList();

        public List<HardwareInTTDbPresenterByCm> CMsLower => this.Model?.AvailableControlModes.Where(e => e.PlacedInLowerSection).ToList();

        public List<HardwareInTTDbPresenterByCm> CMsUpperRight => this.Model?.AvailableControlModes.Where(e => e.PlacedInUpperRightSection).ToList();

        public List<HardwareInTTDbPresenterByCm> CMsLowerRight => this.Model?.AvailableControlModes.Where(e => e.PlacedInLowerRightSection).ToList();

        /// <summary>
        /// Filters on IsActive rather than on placement, so its entries can overlap with the
        /// section lists above.
        /// </summary>
        public List<HardwareInTTDbPresenterByCm> ActiveCMs => this.Model?.AvailableControlModes.Where(e => e.IsActive).ToList();

        #endregion
    }
}
