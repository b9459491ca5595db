/*
 * Drives an editor for the therapeutic-task database, seen from one control mode of one device.
 * CmEditorModel lists the device's control modes sorted by index, and the section properties split
 * that list for display. Choosing a mode through SelectedCM builds a TTDbEditorModel, which holds
 * one presenter per activity task for that mode plus hidden presenters for the same tasks under
 * sibling control modes. Commands change selection, settings, debug flags and copies on those
 * presenters. Saving writes every presenter, shown or sibling, into a new database file,
 * re-registers the XML databases and rebuilds both editors, reselecting the previous control mode
 * by id.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WorkoutGeneratorCode;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Evvanor.VR.ViewModel.AppTherapist.DbEditorsHelpers;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// View model for the per-control-mode task database editor; the parameterless constructor is
    /// private and is used only by Fake.
    /// </summary>
    public class TTDbEditorByControlModeViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Replacing the control-mode editor re-raises every section list and column count, because
        /// those are recomputed from CmEditor on each read. It does not touch TTDbEditor or
        /// SelectedCM, so callers reset those separately.
        /// </summary>
        public CmEditorModel CmEditor
        {
            get => _cmEditor;
            set
            {
                _cmEditor = value;
                RefreshCompatibleControlModes();
                RaisePropertyChanged(nameof(CmEditor));
            }
        }
        /// <summary>
        /// Null means no control mode is open; IsAnyControlModeSelected is derived from this
        /// property, so it is raised here too.
        /// </summary>
        public TTDbEditorModel TTDbEditor
        {
            get => _ttDbEditor;
            set
            {
                _ttDbEditor = value;
                RaisePropertyChanged(nameof(TTDbEditor));
                RaisePropertyChanged(nameof(IsAnyControlModeSelected));
            }
        }
        /// <summary>
        /// Holds copied per-task settings; only the constructor and Fake assign it, so copies
        /// survive device and control-mode changes.
        /// </summary>
        public CopiesInTTDbEditorModel<HardwareInTtDbCopyByTT> CopiesModel
        {
            get => _copiesModel;
            set
            {
                _copiesModel = value;
                RaisePropertyChanged(nameof(CopiesModel));
            }
        }
        /// <summary>
        /// Setting this starts SelectCM without awaiting it. A null value clears TTDbEditor before
        /// the setter returns; otherwise the editor is rebuilt after SelectCM's first await, so
        /// code that reads TTDbEditor right after the assignment can still see the previous editor.
        /// </summary>
        public ControlModePresenterEx SelectedCM
        {
            get => _selectedCM;
            set
            {
                _selectedCM = value;
                RaisePropertyChanged(nameof(SelectedCM));
                SelectCM();
            }
        }

        public bool IsAnyControlModeSelected => TTDbEditor is not null;
        /// <summary>
        /// Counts selected presenters in the shown list, giving 0 when no editor is open; in this
        /// class only RefreshOnPresenterSelection raises a change for it.
        /// </summary>
        public bool IsAnyTTSelected => (TTDbEditor?.HardwarePresenters?.Count(p => p.IsSelected) ?? 0) > 0;
        /// <summary>
        /// Raw text of task ids typed by the user; SelectIdsFromTextCommand overwrites it with the
        /// text form returned by GetIdsFromText.
        /// </summary>
        public string IdsByText
        {
            get => _idsByText;
            set
            {
                _idsByText = value;
                RaisePropertyChanged(nameof(IdsByText));
            }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        public string Title => string.Empty;
        public string SubTitle => string.Empty;
        public RelayCommand BackCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }
        public RelayCommand ChangeDeviceCommand { get; set; }
        public RelayCommand<ControlModePresenterEx> EditCommand { get; set; }
        public RelayCommand<ControlModePresenterEx> ShowControlModeInfoCommand { get; set; }
        public RelayCommand<HardwareInTTDbPresenterByTT> ShowInfoCommand { get; set; }
        public RelayCommand<HardwareInTTDbPresenterByTT> RemoveDebugOnlyFlagCommand { get; set; }
        public RelayCommand AssignSettingsCommand { get; set; }
        public RelayCommand AssignControlModeSettingsOnlyCommand { get; set; }
        public RelayCommand AssignDeviceSettingsOnlyCommand { get; set; }
        public RelayCommand ClearDebugOnlyFlagsForDeviceCommand { get; set; }
        public RelayCommand ClearDebugOnlyFlagsCommand { get; set; }
        public RelayCommand DeselectAllTasksCommand { get; set; }
        public RelayCommand SelectAllActiveTasksCommand { get; set; }
        public RelayCommand SelectIdsFromTextCommand { get; set; }
        public RelayCommand CopySelectedCommand { get; set; }
        public RelayCommand PasteCopiesCommand { get; set; }
        public RelayCommand DeselectAllCopiesCommand { get; set; }
        public RelayCommand DeleteCopiesCommand { get; set; }
        public RelayCommand<HardwareInTTDbPresenterByTT> ClearWasModifiedCommand { get; set; }

        /// <summary>
        /// Leaves navigationService null, creates no commands and skips registration; Fake fills in
        /// only what it needs.
        /// </summary>
        private TTDbEditorByControlModeViewModel() { }
        public TTDbEditorByControlModeViewModel
            (
                Contracts.INavigationService navigationService,
                IDialogService dialogService
            )
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            InitializeCommands();
            CopiesModel = new CopiesInTTDbEditorModel<HardwareInTtDbCopyByTT>();
            RegisterMe<TTDbEditorByControlModeViewModel>(this);
        }
        /// <summary>
        /// Builds a design-time instance on the default hardware with the first control mode by
        /// index already open. It assigns TTDbEditor directly instead of SelectedCM, so no
        /// asynchronous SelectCM runs, and the constructor's message is discarded.
        /// </summary>
        public static TTDbEditorByControlModeViewModel Fake()
        {
            TTDbEditorByControlModeViewModel viewModel = new TTDbEditorByControlModeViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>(),
                CopiesModel = new CopiesInTTDbEditorModel<HardwareInTtDbCopyByTT>()
            };
            Device device = new Device(defaultHardware);

            viewModel.CmEditor = new CmEditorModel(device);
            string message;
            viewModel.TTDbEditor = new TTDbEditorModel
                (
                    device,
                    viewModel.CmEditor.AvailableControlModes.FirstOrDefault(),
                    viewModel.CmEditor.AvailableControlModes,
                    out message
                );

            return viewModel;
        }
        /// <summary>
        /// Resets to the default hardware with no control mode open; setting SelectedCM to null
        /// clears TTDbEditor before IsBusy is lowered.
        /// </summary>
        public void Initialize(object model, string visualStateName = null)
        {
            IsBusy = true;

            Device selectedDevice = new Device(defaultHardware);
            CmEditor = new CmEditorModel(selectedDevice);
            SelectedCM = null;

            IsBusy = false;
        }
        /// <summary>
        /// Raises IsAnyTTSelected, which none of the selection methods in this class raise on their
        /// own.
        /// </summary>
        public void RefreshOnPresenterSelection()
        {
            RaisePropertyChanged(nameof(IsAnyTTSelected));
        }
        /// <summary>
        /// Notifies every property computed from CmEditor.AvailableControlModes; a new section
        /// property added below must be listed here, or the view keeps showing its old value.
        /// </summary>
        private void RefreshCompatibleControlModes()
        {
            RaisePropertyChanged(nameof(NumberOfColumnsForUpperCms));
            RaisePropertyChanged(nameof(NumberOfColumnsForFullCms));
            RaisePropertyChanged(nameof(NumberOfColumnsForLowerCms));
            RaisePropertyChanged(nameof(AllCMs));
            RaisePropertyChanged(nameof(CMsUpperLeft));
            RaisePropertyChanged(nameof(CMsUpper));
            RaisePropertyChanged(nameof(CMsUpperRight));
            RaisePropertyChanged(nameof(CMsFull));
            RaisePropertyChanged(nameof(CMsLowerLeft));
            RaisePropertyChanged(nameof(CMsLower));
            RaisePropertyChanged(nameof(CMsLowerRight));
        }

        /// <summary>
        /// Snapshot of one device's control modes wrapped in new presenters. A new instance is
        /// built on every device change and after every save, so presenter objects are not carried
        /// over between reloads.
        /// </summary>
        public class CmEditorModel : ObservableObject
        {
            public CmEditorModel(Device device)
            {
                Device = device;
                foreach (var cm in ControlMode.GetAll(device, false))
                {
                    ControlModePresenterEx cmp = new ControlModePresenterEx(cm);
                    AvailableControlModes.Add(cmp);
                }
                // Orders by ControlMode.Index ascending, so indexes 3, 1, 2 become 1, 2, 3; the
                // section lists and Fake's first mode follow this order.
                AvailableControlModes.Sort(delegate (ControlModePresenterEx a, ControlModePresenterEx b)
                {
                    return a.ControlMode.Index.CompareTo(b.ControlMode.Index);
                });
            }

            public List<ControlModePresenterEx> AvailableControlModes { get; } = new List<ControlModePresenterEx>();
            public Device Device { get; }

        }
        /// <summary>
        /// Holds the task presenters for one device and control mode, together with the settings
        /// chosen for assignment to them.
        /// </summary>
        public class TTDbEditorModel : ObservableObject
        {
            /// <summary>
            /// Order matters here: both settings lists must exist before First picks the defaults,
            /// and controlModeSiblingsIds must be set before FillHardwarePresenters, which loops
            /// over it.
            /// </summary>
            public TTDbEditorModel(Device device,
                                    ControlModePresenterEx selectedControlModePresenter,
                                    List<ControlModePresenterEx> allControlModePresenters,
                                    out string message
                                  )
            {
                Device = device;
                ControlModePresenter = selectedControlModePresenter;

                AvailableControlModeSettings = ControlModeDatabaseHelper.GetAvailableCmSettingsIds(ControlModePresenter.ControlMode.Id);
                AvailableDeviceSettings = DeviceDatabaseHelper.GetAvailableDeviceSettingsIds(device.Id);
                // First throws if either settings list is empty, so any control mode and device
                // opened here need at least one settings id each.
                SelectedControlModeSettings = AvailableControlModeSettings.First();
                SelectedDeviceSettings = AvailableDeviceSettings.First();

                // The sibling ids come from GetSiblingsIdsForControlMode, which receives every
                // mode of the device and this mode's settings. Any note it produces is passed back
                // through message for the caller to show.
                controlModeSiblingsIds = GetSiblingsIdsForControlMode(
                                                                        device.Id,
                                                                        allControlModePresenters.Select(p => p.ControlMode).ToList(),
                                                                        selectedControlModePresenter.ControlMode,
                                                                        AvailableControlModeSettings,
                                                                        out message
                                                                     );

                FillHardwarePresenters();
                FillSiblingsControlModesPresenters();
            }

            #region Access
            /// <summary>
            /// Tasks shown for the selected control mode; sibling presenters are kept only in
            /// siblingsHardwarePresenters and allHardwarePresenters.
            /// </summary>
            public List<HardwareInTTDbPresenterByTT> HardwarePresenters { get; private set; }
            public Device Device { get; }
            public ControlModePresenterEx ControlModePresenter { get; }
            public List<SiblingControlModePresenter> SiblingsControlModesPresenters { get; private set; }
            public string SelectedControlModeSettings
            {
                get => selectedControlModeSettings;
                set
                {
                    selectedControlModeSettings = value;
                    RaisePropertyChanged(nameof(SelectedControlModeSettings));
                }
            }
            public string SelectedDeviceSettings
            {
                get => selectedDeviceSettings;
                set
                {
                    selectedDeviceSettings = value;
                    RaisePropertyChanged(nameof(SelectedDeviceSettings));
                }
            }
            public List<string> AvailableControlModeSettings
            {
                get => availableControlModeSettings;
                set
                {
                    availableControlModeSettings = value;
                    RaisePropertyChanged(nameof(AvailableControlModeSettings));
                }
            }
            public List<string> AvailableDeviceSettings
            {
                get => availableDeviceSettings;
                set
                {
                    availableDeviceSettings = value;
                    RaisePropertyChanged(nameof(AvailableDeviceSettings));
                }
            }
            #endregion
            #region Methods
            /// <summary>
            /// Applies both chosen settings to the selected shown presenters only; nothing is
            /// persisted until Save.
            /// </summary>
            public void AssignSettings()
            {
                AssignControlModeSettings();
                AssignDeviceSettings();
            }
            public void AssignControlModeSettings()
            {
                var presenters = GetSelectedPresenters();
                foreach (var presenter in presenters)
                {
                    presenter.SelectedControlModeSettings = SelectedControlModeSettings;
                }
            }
            public void AssignDeviceSettings()
            {
                var presenters = GetSelectedPresenters();
                foreach (var presenter in presenters)
                {
                    presenter.SelectedDeviceSettings = SelectedDeviceSettings;
                }
            }
            /// <summary>
            /// Acts on every shown presenter, selected or not, but on none of the sibling
            /// presenters.
            /// </summary>
            public void ClearDebugOnlyFlags()
            {
                foreach (var presenter in HardwarePresenters)
                {
                    presenter.RemoveDebugOnly();
                }
            }
            /// <summary>
            /// Clears the selection first so the result is exactly the active tasks. For example,
            /// with task 4 active and task 7 inactive but selected, only task 4 ends up selected.
            /// </summary>
            public void SelectAllActive()
            {
                DeselectAll();
                var presentersActive = HardwarePresenters.Where(hp => hp.IsActive);
                foreach (var presenter in presentersActive)
                {
                    presenter.IsSelected = true;
                }
            }
            /// <summary>
            /// Replaces the selection with the given task ids. First throws for an id that is not
            /// in the shown list, so callers must validate ids beforehand, as
            /// SelectIdsFromTextCommand does with CheckIdsAreOk. A duplicate id simply selects the
            /// same presenter again.
            /// </summary>
            public void SelectFromList(List<int> idsToSelect)
            {
                DeselectAll();
                foreach (var id in idsToSelect)
                {
                    var presenter = HardwarePresenters.First(hp => hp.IdToPresent == id);
                    presenter.IsSelected = true;
                }
            }
            public void DeselectAll()
            {
                foreach (var presenter in HardwarePresenters)
                {
                    presenter.IsSelected = false;
                }
            }
            /// <summary>
            /// Writes all presenters, shown and sibling, so settings for the sibling control modes
            /// of the same tasks are saved alongside. The list is copied into the base presenter
            /// type for GenerateNewTTDb.
            /// </summary>
            public void Save()
            {
                var tDb = GenerateNewTTDb(new List<HardwareInTTDbPresenter>(allHardwarePresenters));
                tDb.Save(PathProvider.TherapeuticTasksDatabasePath);
            }
            /// <summary>
            /// Siblings are the presenters for the same task under any other control mode, searched
            /// in allHardwarePresenters; for a sibling origin this also includes the shown
            /// presenter of that task. For example, with task 12 under modes 1, 2 and 3, origin
            /// mode 2 gets the presenters for modes 1 and 3.
            /// </summary>
            public List<HardwareInTTDbPresenterWithSiblingsSupport> GetSiblingsForHardwarePresenter(HardwareInTTDbPresenterByTT origin)
            {
                var siblings = allHardwarePresenters.Where(
                                                            siblingPresenter =>
                                                                siblingPresenter.TherapeuticTaskId == origin.TherapeuticTaskId
                                                                && siblingPresenter.ControlModeId != origin.ControlModeId
                                                          ).ToList().Cast<HardwareInTTDbPresenterWithSiblingsSupport>().ToList();
                return siblings;
            }
            #endregion
            #region Internal
            /// <summary>
            /// Creates one display item per sibling control mode id, in the order the helper
            /// returned them.
            /// </summary>
            private void FillSiblingsControlModesPresenters()
            {
                SiblingsControlModesPresenters = new List<SiblingControlModePresenter>();
                foreach (int cmId in controlModeSiblingsIds)
                {
                    SiblingsControlModesPresenters.Add(new SiblingControlModePresenter(cmId));
                }
            }
            /// <summary>
            /// The three steps must run in this order: sibling presenters are built from
            /// HardwarePresenters, and the merge needs both lists.
            /// </summary>
            private void FillHardwarePresenters()
            {
                FillHardwarePresentersToShow();
                FillSiblingsHardwarePresenters();
                MergePresentersToOneList();

                void FillHardwarePresentersToShow()
                {
                    List<HardwareInTTDbPresenterByTT> originalPrHardware = new List<HardwareInTTDbPresenterByTT>();
                    var tts = TherapeuticTasksDatabaseHelper.GetAllTherapeuticTaskIds();
                    // Only tasks of type Activity1D or Activity2D get presenters; every other type
                    // is skipped. The type attribute is parsed into TherapeuticTaskTypes by
                    // ParseEnum.
                    foreach (int tt in tts)
                    {
                        var xTt = TherapeuticTasksDatabaseHelper.GetTherapeuticTask(tt);
                        TherapeuticTaskTypes ttType = StaticHelpers.ParseEnum<TherapeuticTaskTypes>((string)xTt.Attribute("type"));
                        if (ttType != TherapeuticTaskTypes.Activity1D && ttType != TherapeuticTaskTypes.Activity2D)
                        {
                            continue;
                        }
                        var hp = new HardwareInTTDbPresenterByTT(this, tt, ControlModePresenter.ControlMode.Id, Device.Id);
                        originalPrHardware.Add(hp);
                    }
                    // Active tasks come first, because false sorts before true. Then ModuleId
                    // sorts descending as text, then task id ascending. Example: "3" comes before
                    // "12" because text comparison ranks "3" above "1", and tasks with an empty
                    // ModuleId go last within their group.
                    HardwarePresenters = originalPrHardware
                                            .OrderBy(e => !e.IsActive)
                                            .ThenByDescending(e => e.ModuleId)
                                            .ThenBy(e => e.TherapeuticTaskId).ToList();
                }
                void FillSiblingsHardwarePresenters()
                {
                    siblingsHardwarePresenters = new List<HardwareInTTDbPresenterByTT>();
                    // Creates one presenter per sibling mode per shown task. For example, 2
                    // sibling modes and 10 shown tasks give 20 sibling presenters, all on the same
                    // device and with this editor as parent.
                    foreach (int cmId in controlModeSiblingsIds)
                    {
                        foreach (var p in HardwarePresenters)
                        {
                            var hp = new HardwareInTTDbPresenterByTT(this, p.TherapeuticTaskId, cmId, Device.Id);
                            siblingsHardwarePresenters.Add(hp);
                        }
                    }
                }
                void MergePresentersToOneList()
                {
                    // Shown presenters come first, then siblings. The lists share the same
                    // presenter objects, so edits made through HardwarePresenters are exactly what
                    // Save writes.
                    allHardwarePresenters = new List<HardwareInTTDbPresenterByTT>(HardwarePresenters);
                    var copy = new List<HardwareInTTDbPresenterByTT>(siblingsHardwarePresenters);
                    allHardwarePresenters.AddRange(copy);
                }
            }
            /// <summary>
            /// Selection is read from the shown presenters only; sibling presenters are never
            /// selected by the methods here.
            /// </summary>
            private List<HardwareInTTDbPresenterByTT> GetSelectedPresenters()
            {
                return HardwarePresenters.Where(h => h.IsSelected).ToList();
            }
            #endregion
            #region Local
            /// <summary>
            /// Backing state; controlModeSiblingsIds, siblingsHardwarePresenters and
            /// allHardwarePresenters are set only during construction.
            /// </summary>
            protected List<string> availableControlModeSettings;
            protected List<string> availableDeviceSettings;
            protected string selectedControlModeSettings;
            protected string selectedDeviceSettings;
            protected List<int> controlModeSiblingsIds;
            protected List<HardwareInTTDbPresenterByTT> siblingsHardwarePresenters;
            protected List<HardwareInTTDbPresenterByTT> allHardwarePresenters;
            #endregion

            /// <summary>
            /// Display item for a sibling control mode, showing its id as text and the dark logo
            /// for that id.
            /// </summary>
            public class SiblingControlModePresenter : ObservableObject
            {
                private int _cmId;
                public SiblingControlModePresenter(int cmId)
                {
                    _cmId = cmId;
                }
                public string Info => $"{_cmId}";
                public string LogoPath => PathProvider.GetControlModeLogoPath(_cmId, Variants.DarkVariant);
            }
        }
        /// <summary>
        /// Task presenter for one control mode, identified by task id; its base class asks
        /// GetSiblingsFromParent for the same task under the other modes.
        /// </summary>
        public class HardwareInTTDbPresenterByTT : HardwareInTTDbPresenterWithSiblingsSupport
        {
            #region Access
            public List<int> ModuleIds { get; }
            /// <summary>
            /// Shows the module count only when the task belongs to more than one module. For
            /// example, ids [2, 5, 9] give "3", while one module or none gives an empty string.
            /// </summary>
            public string ManyModulesMarker
            {
                get
                {
                    if (ModuleIds.Count > 1)
                    {
                        return $"{ModuleIds.Count}";
                    }
                    return "";
                }
            }

            /// <summary>
            /// True when ModuleIds is empty, because joining an empty list yields an empty string.
            /// </summary>
            public bool IsNotInModule => string.IsNullOrEmpty(ModuleId);
            public string ModuleId
            {
                get => moduleId;
                set
                {
                    moduleId = value;
                    RaisePropertyChanged(nameof(ModuleId));
                }
            }
            #endregion
            #region Override
            public override string LogoPath => PathProvider.GetTherapeuticTaskLogoPath(therapeuticTaskId);
            /// <summary>
            /// Tasks are shown to the user, and matched during text selection, by their task id.
            /// </summary>
            public override int IdToPresent => therapeuticTaskId;
            #endregion
            #region Construction
            public HardwareInTTDbPresenterByTT
                (
                    TTDbEditorModel parent,
                    int ttId,
                    int controlModeId,
                    HardwareType deviceId
                ) : base(ttId, controlModeId, deviceId)
            {
                this.parent = parent;
                // ModuleIds is looked up once here. ModuleId starts as their comma-joined form, so
                // [2, 5] becomes "2,5", and this string is what HardwarePresenters is sorted by.
                ModuleIds = TherapeuticTaskPresenter.GetModuleIds(ttId, deviceId);
                ModuleId = string.Join(",", ModuleIds);
            }
            #endregion
            #region Overridable
            /// <summary>
            /// Delegates to the owning editor, which searches its merged list of shown and sibling
            /// presenters.
            /// </summary>
            protected override List<HardwareInTTDbPresenterWithSiblingsSupport> GetSiblingsFromParent()
            {
                return parent.GetSiblingsForHardwarePresenter(this);
            }
            #endregion

            #region Local
            private string moduleId;
            private TTDbEditorModel parent;
            #endregion
        }
        /// <summary>
        /// Copy entry that matches any presenter with the same task id, so settings copied under
        /// one control mode can be pasted onto the same tasks under another.
        /// </summary>
        public class HardwareInTtDbCopyByTT : HardwareInTTDbCopyPresenter
        {
            public override string LogoPath => PathProvider.GetTherapeuticTaskLogoPath(TherapeuticTaskId);
            public override int IdToPresent => TherapeuticTaskId;
            public override bool IsMyMatch(HardwareInTTDbPresenter origin) => origin.TherapeuticTaskId == TherapeuticTaskId;

            public HardwareInTtDbCopyByTT() { }
        }

        #region Global
        /// <summary>
        /// Column counts and section lists are recomputed on every read; a presenter appears in
        /// every section whose placement flag it has set.
        /// </summary>
        public int NumberOfColumnsForUpperCms => GetMaxNumberOfCmColumns(CMsUpper.Count);
        public int NumberOfColumnsForFullCms => GetMaxNumberOfCmColumns(CMsFull.Count);
        public int NumberOfColumnsForLowerCms => GetMaxNumberOfCmColumns(CMsLower.Count);
        /// <summary>
        /// The list properties yield null while CmEditor is null; AllCMs returns a new list each
        /// time, not the editor's own list.
        /// </summary>
        public List<ControlModePresenterEx> AllCMs => CmEditor?.AvailableControlModes.ToList();
        public List<ControlModePresenterEx> CMsUpperLeft => CmEditor?.AvailableControlModes.Where(e => e.PlacedInUpperLeftSection).ToList();
        public List<ControlModePresenterEx> CMsLowerLeft => CmEditor?.AvailableControlModes.Where(e => e.PlacedInLowerLeftSection).ToList();
        public List<ControlModePresenterEx> CMsUpper => CmEditor?.AvailableControlModes.Where(e => e.PlacedInUpperSection).ToList();
        public List<ControlModePresenterEx> CMsFull => CmEditor?.AvailableControlModes.Where(e => e.PlacedPlaceInFullSection).ToList();
        public List<ControlModePresenterEx> CMsLower => CmEditor?.AvailableControlModes.Where(e => e.PlacedInLowerSection).ToList();
        public List<ControlModePresenterEx> CMsUpperRight => CmEditor?.AvailableControlModes.Where(e => e.PlacedInUpperRightSection).ToList();
        public List<ControlModePresenterEx> CMsLowerRight => CmEditor?.AvailableControlModes.Where(e => e.PlacedInLowerRightSection).ToList();
        #endregion
        #region Commands Stuff
        private void InitializeCommands()
        {
            // Navigates back using this view model's key.
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack
                (
                 this.Key
                );
            });
            // ChangeDevice returns null when no device is picked, and the current editors are then
            // kept. Otherwise a new CmEditor is built and SelectedCM is set to null, which closes
            // the task editor.
            ChangeDeviceCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                Device selectedDevice = await DbEditorsHelpers.ChangeDevice(navigationService, Key, true);
                if (selectedDevice is not null)
                {
                    CmEditor = new CmEditorModel(selectedDevice);
                    SelectedCM = null;
                }
                IsBusy = false;
            });
            EditCommand = new RelayCommand<ControlModePresenterEx>(cmp =>
            {
                SelectedCM = cmp;
            });
            // Builds one dialog text from the control mode's Info, the device's database element
            // and the tasks listed for this mode.
            ShowControlModeInfoCommand = new RelayCommand<ControlModePresenterEx>(async cmp =>
            {
                string ttasks = DbEditorsHelpers.GetAllTherapeuticTasksForThisControlMode(cmp.ControlMode.Id, CmEditor.Device, dialogService);
                var deviceElement = DeviceDatabaseHelper.GetDevice(CmEditor.Device.Id);

                string cmInfo = cmp.Info;
                string infoText = $"Control mode:\n{cmInfo}\n\n Device:\n{deviceElement}\n\nTasks for this control mode:\n{ttasks}";
                await dialogService.ShowMessage(infoText, "info");
            });
            ShowInfoCommand = new RelayCommand<HardwareInTTDbPresenterByTT>(async hTTDb =>
            {
                await dialogService.ShowMessage(hTTDb.Info, "info");
            });
            RemoveDebugOnlyFlagCommand = new RelayCommand<HardwareInTTDbPresenterByTT>(cmp =>
            {
                cmp.RemoveDebugOnly();
            });
            // Each assign command changes the selected presenters and saves at once. When no
            // control mode is open, the assignment is skipped and SaveTTDbAndRefresh returns
            // immediately.
            AssignSettingsCommand = new RelayCommand(async () =>
            {
                TTDbEditor?.AssignSettings();
                await SaveTTDbAndRefresh();
            });
            AssignControlModeSettingsOnlyCommand = new RelayCommand(async () =>
            {
                TTDbEditor?.AssignControlModeSettings();
                await SaveTTDbAndRefresh();
            });
            AssignDeviceSettingsOnlyCommand = new RelayCommand(async () =>
            {
                TTDbEditor?.AssignDeviceSettings();
                await SaveTTDbAndRefresh();
            });
            // Works on the device's entries across the whole task database, not only the open
            // control mode, then re-registers the databases and rebuilds the editors so the
            // cleared flags show.
            ClearDebugOnlyFlagsForDeviceCommand = new RelayCommand(async () =>
            {
                if (CmEditor?.Device is null)
                {
                    await dialogService.ShowMessage("Selected device is null!", "info");
                    return;
                }
                IsBusy = true;
                try
                {
                    await Task.Delay(1);
                    DbEditorsHelpers.ClearDebugOnlyFlagsForDeviceInTTDb(CmEditor.Device);
                    RefreshDatabases();
                    ReloadEditors();
                }
                finally
                {
                    IsBusy = false;
                }
            });
            // Clears flags on every shown presenter of the open mode, then saves and reloads.
            ClearDebugOnlyFlagsCommand = new RelayCommand(async () =>
            {
                if (IsAnyControlModeSelected)
                {
                    TTDbEditor.ClearDebugOnlyFlags();
                    await SaveTTDbAndRefresh();
                }
            });
            DeselectAllTasksCommand = new RelayCommand(() =>
            {
                if (IsAnyControlModeSelected)
                {
                    TTDbEditor.DeselectAll();
                }
            });

            SelectAllActiveTasksCommand = new RelayCommand(() =>
            {
                if (IsAnyControlModeSelected)
                {
                    TTDbEditor.SelectAllActive();
                }
            });
            // The text is replaced by the form returned from GetIdsFromText before validation, so
            // the user sees it even when CheckIdsAreOk rejects the ids; in that case the selection
            // is left unchanged.
            SelectIdsFromTextCommand = new RelayCommand(async () =>
            {
                if (!IsAnyControlModeSelected) { return; }
                IsBusy = true;
                try
                {
                    var (modifiedIdsByText, idsFromText) = GetIdsFromText(IdsByText);
                    IdsByText = modifiedIdsByText;
                    // Ids are checked against the task ids of the shown presenters, which
                    // SelectFromList requires.
                    if (!await CheckIdsAreOk(idsFromText, TTDbEditor.HardwarePresenters.Select(hp => hp.IdToPresent).ToList(), dialogService))
                    {
                        return;
                    }
                    TTDbEditor.SelectFromList(idsFromText);
                }
                finally
                {
                    IsBusy = false;
                }
            });
            SaveCommand = new RelayCommand(async () =>
            {
                await SaveTTDbAndRefresh();
            });
            // Passes the full shown list, cast to the base presenter type, to CopiesModel.Copy;
            // PasteCopiesCommand hands the same kind of list to PasteTo.
            CopySelectedCommand = new RelayCommand(() =>
            {
                if (!IsAnyControlModeSelected) { return; }
                CopiesModel.Copy(TTDbEditor.HardwarePresenters.Select(acm => (HardwareInTTDbPresenter)acm).ToList());
            });
            PasteCopiesCommand = new RelayCommand(() =>
            {
                if (!IsAnyControlModeSelected) { return; }
                CopiesModel.PasteTo(TTDbEditor.HardwarePresenters.Select(acm => (HardwareInTTDbPresenter)acm).ToList());
            });
            DeselectAllCopiesCommand = new RelayCommand(() =>
            {
                CopiesModel.DeselectAllCopies();
            });
            DeleteCopiesCommand = new RelayCommand(() =>
            {
                CopiesModel.DeleteCopies();
            });
            ClearWasModifiedCommand = new RelayCommand<HardwareInTTDbPresenterByTT>(async ttp =>
            {
                ttp.ClearModificationFlags();
            });
        }
        /// <summary>
        /// Does nothing when no control mode is open. Task.Delay(1) makes the method yield once
        /// after IsBusy is set, so the rest runs as a continuation. The XML databases are
        /// registered again before the editors are rebuilt, so the new editors read what was just
        /// saved; IsBusy is reset in finally even if saving throws.
        /// </summary>
        private async Task SaveTTDbAndRefresh()
        {
            if (!IsAnyControlModeSelected) { return; }
            IsBusy = true;
            try
            {
                await Task.Delay(1);
                TTDbEditor.Save();
                RefreshDatabases();
                ReloadEditors();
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
        /// Remembers the open control mode id before CmEditor is replaced, because the new CmEditor
        /// holds new presenter objects. The mode is then reselected by id, which rebuilds
        /// TTDbEditor through SelectCM. If no mode with that id remains, FirstOrDefault gives null
        /// and the task editor closes; with no mode open, only CmEditor is rebuilt.
        /// </summary>
        private void ReloadEditors()
        {
            int? selectedCmId = TTDbEditor?.ControlModePresenter?.ControlMode.Id;
            CmEditor = new CmEditorModel(CmEditor.Device);
            if (!selectedCmId.HasValue)
            {
                return;
            }
            SelectedCM = CmEditor.AvailableControlModes.FirstOrDefault(cm => cm.ControlMode.Id == selectedCmId);
        }
        /// <summary>
        /// Null closes the task editor synchronously. Otherwise a new TTDbEditorModel is built for
        /// the current device and mode, and any message from the sibling lookup is shown. An
        /// exception, including one from the model constructor, goes to ExceptionHandler, and
        /// TTDbEditor then keeps its previous value.
        /// </summary>
        private async Task SelectCM()
        {
            if (SelectedCM is null)
            {
                TTDbEditor = null;
                return;
            }
            try
            {
                IsBusy = true;
                await Task.Delay(1);
                IsBusy = true;
                string message;
                TTDbEditor = new TTDbEditorModel
                (
                    CmEditor.Device,
                    SelectedCM,
                    CmEditor.AvailableControlModes,
                    out message
                );
                if (!string.IsNullOrEmpty(message))
                {
                    await dialogService.ShowMessage(message, "info");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "SCM()");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
        #region Local
        private TTDbEditorModel _ttDbEditor;
        private CmEditorModel _cmEditor;
        private CopiesInTTDbEditorModel<HardwareInTtDbCopyByTT> _copiesModel;
        private ControlModePresenterEx _selectedCM = null;

        private Contracts.INavigationService navigationService;
        private IDialogService dialogService;
        private bool _isBusy = false;
        private string _idsByText = null;

        /// <summary>
        /// The explicit interface members forward to BaseViewModel.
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
        #endregion
    }
}
