/*
 * Edits which control modes are added to or disabled for one chosen device, then writes the
 * control mode and therapeutic task databases. Initialize or ChangeDeviceCommand builds a
 * CMDbEditorModel, which wraps every control mode from ControlMode.GetAll in a presenter sorted by
 * Index, and each presenter reads its starting status from the control mode database. Assigning
 * Model raises change notifications for the seven placement lists and three column counts, which
 * are all recomputed on read. A presenter edit marks WasModified and, when the model's
 * CopyForSiblings flag is set, spreads to presenters sharing its GroupId. SaveCommand writes the
 * files, re-registers the databases and rebuilds the model so statuses are read again.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    using Evvanor.Common;
    using Evvanor.Common.Services;
    using Evvanor.Common.Utility;
    using Evvanor.VR.Contracts;
    using Evvanor.VR.WebServicesClient;
    using Evvanor.VR.WebServicesClient.Server;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using OxyPlot;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using static Evvanor.VR.ViewModel.AppTherapist.CMDbEditorViewModel;

    public class CMDbEditorViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Holds the same two values as each presenter's options; IsConnectedToDeviceOption must
        /// equal one of them before AddCmsFromTextCommand assigns anything.
        /// </summary>
        public List<string> IsConnectedToDeviceOptions { get; } = CMDbControlModePresenter.GetIsConnectedToDeviceOptions();

        private CMDbEditorModel _model;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private bool _isBusy = false;
        private string _idsByText;
        private string _isConnectedToDeviceOption = null;
        /// <summary>
        /// Starts true and is passed to the first model, but SetCopyForSiblings replaces it from
        /// the device right after each model is built.
        /// </summary>
        private bool _copyForSiblings = true;

        /// <summary>
        /// Used only by Fake, so such an instance has no commands, no navigation service and is not
        /// registered through RegisterMe.
        /// </summary>
        private CMDbEditorViewModel() { }

        public CMDbEditorViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();

            RegisterMe(this);
        }

        public static CMDbEditorViewModel Fake()
        {
            var fake = new CMDbEditorViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>()
            };

            fake.Model = new Evvanor.VR.ViewModel.AppTherapist.CMDbEditorViewModel.CMDbEditorModel(
                new Evvanor.VR.WebServicesClient.Server.Device(DbEditorsHelpers.defaultHardware), true);

            return fake;
        }

        public CMDbEditorModel Model
        {
            get { return _model; }
            // Raising the section and column notifications before "Model" makes bound lists
            // rebuild from the new model's presenters.
            set
            {
                _model = value;

                RefreshCompatibleControlModes();

                RaisePropertyChanged("Model");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;

                RaisePropertyChanged("IsBusy");
            }
        }

        public string IdsByText
        {
            get { return _idsByText; }
            set
            {
                _idsByText = value;

                RaisePropertyChanged("IdsByText");
            }
        }

        public string IsConnectedToDeviceOption
        {
            get { return _isConnectedToDeviceOption; }
            set
            {
                _isConnectedToDeviceOption = value;

                RaisePropertyChanged("IsConnectedToDeviceOption");
            }
        }

        public bool CopyForSiblings
        {
            get { return _copyForSiblings; }
            // Presenters read the model's flag, not this field, so the mirror into Model is what
            // makes the change take effect; with no model yet, only the field keeps it.
            set
            {
                _copyForSiblings = value;

                RaisePropertyChanged("CopyForSiblings");

                if (Model != null)
                    Model.CopyForSiblings = value;
            }
        }

        #region Properties
        public string Title { get { return string.Empty; } }

        public string SubTitle { get { return string.Empty; } }
        #endregion

        #region Commands
        public RelayCommand BackCommand { get; set; }

        public RelayCommand SaveCommand { get; set; }

        public RelayCommand AddCmsFromTextCommand { get; set; }

        public RelayCommand ChangeDeviceCommand { get; set; }

        public RelayCommand<CMDbControlModePresenter> ShowInfoCommand { get; set; }
        public RelayCommand<CMDbControlModePresenter> ClearWasModifiedCommand { get; set; }

        #endregion

        #region Number of columns for the TableView of control modes

        /// <summary>
        /// A null Model or an empty section passes 0 to the column helper.
        /// </summary>
        public int NumberOfColumnsForUpperCms => DbEditorsHelpers.GetMaxNumberOfCmColumns(CMsUpper?.Count ?? 0);
        public int NumberOfColumnsForFullCms => DbEditorsHelpers.GetMaxNumberOfCmColumns(CMsFull?.Count ?? 0);
        public int NumberOfColumnsForLowerCms => DbEditorsHelpers.GetMaxNumberOfCmColumns(CMsLower?.Count ?? 0);

        #endregion

        #region Bindable control modes sections (4 corners)

        /// <summary>
        /// Each getter builds a new filtered list on every read, so bindings see changes only after
        /// RefreshCompatibleControlModes notifies them; with no model each returns null.
        /// </summary>
        public List<CMDbControlModePresenter> CMsUpperLeft => Model?.AvailableControlModes.Where(e => e.PlacedInUpperLeftSection).ToList();
        public List<CMDbControlModePresenter> CMsLowerLeft => Model?.AvailableControlModes.Where(e => e.PlacedInLowerLeftSection).ToList();
        public List<CMDbControlModePresenter> CMsUpper => Model?.AvailableControlModes.Where(e => e.PlacedInUpperSection).ToList();
        public List<CMDbControlModePresenter> CMsFull => Model?.AvailableControlModes.Where(e => e.PlacedPlaceInFullSection).ToList();
        public List<CMDbControlModePresenter> CMsLower => Model?.AvailableControlModes.Where(e => e.PlacedInLowerSection).ToList();
        public List<CMDbControlModePresenter> CMsUpperRight => Model?.AvailableControlModes.Where(e => e.PlacedInUpperRightSection).ToList();
        public List<CMDbControlModePresenter> CMsLowerRight => Model?.AvailableControlModes.Where(e => e.PlacedInLowerRightSection).ToList();

        #endregion


        #region IVIewModel

        /// <summary>
        /// Both parameters are ignored and the model is always built for the default hardware; the
        /// base Initialize is hidden, not overridden.
        /// </summary>
        public new void Initialize(object model, string visualStateName = null)
        {
            IsBusy = true;

            var device = new Evvanor.VR.WebServicesClient.Server.Device(DbEditorsHelpers.defaultHardware);

            Model = new CMDbEditorModel(device, CopyForSiblings);

            SetCopyForSiblings();

            IsBusy = false;
        }

        /// <summary>
        /// Siblings are copied only for a device without a parent device; a child device turns
        /// copying off for its model.
        /// </summary>
        private void SetCopyForSiblings()
        {
            CopyForSiblings = !Model.Device.HasParentDevice;
        }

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

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // A null device from the helper leaves the current model and copy flag untouched.
            ChangeDeviceCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                var device = await DbEditorsHelpers.ChangeDevice(navigationService, Key, includeAll: true);

                if (device != null)
                {
                    Model = new CMDbEditorModel(device, CopyForSiblings);
                    SetCopyForSiblings();
                }

                IsBusy = false;
            });

            // The order matters: the files are written first, the in-memory databases are
            // re-registered from them, and only then is the model rebuilt, so new presenters read
            // the saved statuses and start with WasModified false.
            SaveCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                try
                {
                    // Save databases
                    await Model.Save();

                    // Refresh main db in memory
                    SystemHelpers.RegisterXmlDatabases();

                    // Refresh available control modes
                    Model = new CMDbEditorModel(Model.Device, CopyForSiblings);
                }
                finally
                {
                    IsBusy = false;
                }
            });

            // The parsed ids are checked against the ids of the model's presenters, and on a
            // failed check the command returns early while the finally block still clears IsBusy.
            AddCmsFromTextCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                try
                {
                    var (formattedText, idsFromText) = DbEditorsHelpers.GetIdsFromText(IdsByText);

                    // Writes the helper's reformatted text back to the bound input.
                    IdsByText = formattedText;

                    var dbIds = Model.AvailableControlModes.Select(acm => acm.ControlMode.Id).ToList();

                    var areIdsOk = await DbEditorsHelpers.CheckIdsAreOk(idsFromText, dbIds, dialogService);

                    if (!areIdsOk)
                        return;

                    await SetCmsToSelectedConnectionOption(idsFromText);
                }
                finally
                {
                    IsBusy = false;
                }
            });

            // Joins the presenter's info, the device record found by the model's device id and the
            // task list into one untranslated message.
            ShowInfoCommand = new RelayCommand<CMDbControlModePresenter>(async (cmp) =>
            {
                var tasksForThisCM = DbEditorsHelpers.GetAllTherapeuticTasksForThisControlMode(cmp.ControlMode.Id, Model.Device, dialogService);
                var relevantDevice = DeviceDatabaseHelper.GetDevice(Model.Device.Id);
                var info = $"Control mode:\n{cmp.Info}\n\n Device:\n{relevantDevice}\n\nTasks for this control mode:\n{tasksForThisCM}";

                await dialogService.ShowMessage(info, "info", translateMessage: false);
            });

            // Only clears the flag; the selected option and the saved data stay as they are.
            ClearWasModifiedCommand = new RelayCommand<CMDbControlModePresenter>(async (cmp) =>
            {
                cmp.WasModified = false;
            });
        }

        /// <summary>
        /// Shows a message listing the valid options and assigns nothing unless the selected option
        /// is one of them.
        /// </summary>
        private async Task SetCmsToSelectedConnectionOption(List<int> cms)
        {
            if (IsConnectedToDeviceOptions.All(o => o != IsConnectedToDeviceOption))
            {
                await dialogService.ShowMessage($"Wybierz poprawna opcje do przypisania: {string.Join(", ", IsConnectedToDeviceOptions)}");
                return;
            }

            // Each id is matched by control mode id and assigned through the presenter setter, so
            // WasModified and sibling copying apply to every assignment.
            foreach (var cm in cms)
                Model.AvailableControlModes.First(acm => acm.ControlMode.Id == cm).IsConnectedToDeviceSelectedOption = IsConnectedToDeviceOption;
        }

        /// <summary>
        /// Covers every computed property that depends on Model, since none of them raise
        /// notifications on their own.
        /// </summary>
        private void RefreshCompatibleControlModes() 
        {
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

        public class CMDbControlModePresenter : DbEditorsHelpers.ControlModePresenterEx
        {
            /// <summary>
            /// A presenter is active only while its option equals the "added" value; every other
            /// value, including the missing-from-database marker, counts as inactive.
            /// </summary>
            private const string _connectedToDeviceExpression = "added";
            private const string _disabledForDeviceExpression = "disabled";
            private CMDbEditorModel _parent;
            private string _isConnectedToDeviceSelectedOption;
            private bool _wasModified = false;

            public static List<string> GetIsConnectedToDeviceOptions()
            {
                return new List<string>() { _connectedToDeviceExpression, _disabledForDeviceExpression };
            }

            public List<string> IsConnectedToDeviceOptions { get; } = GetIsConnectedToDeviceOptions();

            /// <summary>
            /// _parent must be set before reading the status, since the lookup uses the parent's
            /// device id; assigning the field directly means loading never marks WasModified or
            /// copies to siblings.
            /// </summary>
            public CMDbControlModePresenter(CMDbEditorModel parent, ControlMode controlMode) : base(controlMode)
            {
                _parent = parent;
                _isConnectedToDeviceSelectedOption = GetCmStatusFromDatabase();
            }

            public bool WasModified
            {
                get { return _wasModified; }
                set
                {
                    _wasModified = value;

                    RaisePropertyChanged("WasModified");
                }
            }

            public bool IsActive => IsConnectedToDeviceSelectedOption == _connectedToDeviceExpression;

            public string IsConnectedToDeviceSelectedOption
            {
                get { return _isConnectedToDeviceSelectedOption; }
                set
                {
                    // Assigning the value the presenter already holds leaves WasModified
                    // unchanged.
                    if (value != _isConnectedToDeviceSelectedOption)
                        WasModified = true;

                    _isConnectedToDeviceSelectedOption = value;

                    RaisePropertyChanged("IsConnectedToDeviceSelectedOption");
                    RaisePropertyChanged("IsActive");

                    // The field is assigned before copying, so this presenter is already excluded
                    // from the siblings still needing the value.
                    if (_parent.CopyForSiblings)
                        CopySettingsToSiblingCMs(value);
                }
            }

            /// <summary>
            /// Returns "NOT IN DB!" when the control mode is absent, otherwise "added" if the
            /// control mode lists this device's id as text, else "disabled".
            /// </summary>
            private string GetCmStatusFromDatabase()
            {
                var cmFromDb = ControlModeDatabaseHelper.GetControlMode(ControlMode.Id);

                if (cmFromDb == null)
                    return "NOT IN DB!";

                var deviceInCm = ControlModeDatabaseHelper.GetDeviceFromControlMode(cmFromDb, _parent.Device.Id.ToString());

                return deviceInCm != null ? _connectedToDeviceExpression : _disabledForDeviceExpression;
            }

            /// <summary>
            /// An empty or null GroupId means the control mode has no siblings.
            /// </summary>
            private void CopySettingsToSiblingCMs(string value)
            {
                if (string.IsNullOrEmpty(ControlMode.GroupId))
                    return;

                // The Where is lazy, which ends the recursion: setting A to "added" with siblings
                // B and C sets B, B's setter then sets C, and when A's loop reaches C the filter
                // finds it already "added" and skips it.
                var siblingCMs = GetSiblingsControlModes().Where(s => s.IsConnectedToDeviceSelectedOption != value);

                foreach (var sibling in siblingCMs)
                {
                    sibling.IsConnectedToDeviceSelectedOption = value;
                }
            }

            private List<CMDbControlModePresenter> GetSiblingsControlModes()
            {
                // The result includes this presenter itself, since it shares its own GroupId.
                return _parent.AvailableControlModes.Where(e => e.ControlMode.GroupId == ControlMode.GroupId).ToList();
            }
        }

        public class CMDbEditorModel : ObservableObject
        {
            /// <summary>
            /// Filled once in the constructor; the view model's section lists and id checks all
            /// read this list.
            /// </summary>
            public List<CMDbControlModePresenter> AvailableControlModes { get; } = new List<CMDbControlModePresenter>();

            public CMDbEditorModel(WebServicesClient.Server.Device device, bool copyForSiblings)
            {
                Device = device;
                // Set before the presenters are created so edits made through them see the flag
                // from the start.
                CopyForSiblings = copyForSiblings;

                var availableControlModes = ControlMode.GetAll();

                foreach (var av in availableControlModes)
                {
                    var cm = new CMDbControlModePresenter(this, av);
                    AvailableControlModes.Add(cm);
                }

                // Sorting by ControlMode.Index fixes the order that each section list shows.
                AvailableControlModes.Sort((a, b) => a.ControlMode.Index.CompareTo(b.ControlMode.Index));
            }

            public WebServicesClient.Server.Device Device { get; }

            /// <summary>
            /// Read by each presenter at the moment an option is set, so changing it later does not
            /// affect edits already made.
            /// </summary>
            public bool CopyForSiblings { get; set; }

            /// <summary>
            /// Builds the new control mode database from the presenters and device, passes it
            /// through CloneIStanderSettingsToActiveLife, derives the task database from the
            /// result, and only then writes both files to their PathProvider paths.
            /// </summary>
            public async Task Save()
            {
                var newControlModes = await DbEditorsHelpers.GenerateNewCMDb(AvailableControlModes, Device);

                DbEditorsHelpers.CloneIStanderSettingsToActiveLife(newControlModes);

                var ttdb = DbEditorsHelpers.AdjustTTDbToCmDb(newControlModes);

                newControlModes.Save(PathProvider.ControlModeDatabasePath);
                ttdb.Save(PathProvider.TherapeuticTasksDatabasePath);
            }
        }
    }
}
