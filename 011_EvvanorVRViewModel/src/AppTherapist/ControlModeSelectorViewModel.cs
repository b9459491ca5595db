/*
 * Presents the control modes available for a therapeutic task, lets the user select one, and can
 * strip the debugOnly marker from a mode's entry in the therapeutic-task XML database.
 * ControlModeSelectorModel wraps each ControlMode in a ControlModePresenterEx, marks the one whose
 * Id matches the given selection, and reads each mode's debug-only state from the XML. The view
 * model receives that model through Initialize and groups its presenters into position lists
 * (corners, upper and lower rows, full), which are rebuilt on every read. It raises change
 * notifications for all of those lists whenever the model or the selection changes. The calling
 * page holds the same model object and reads the outcome from it after the GoBack navigation.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WorkoutGeneratorCode;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ControlModeSelectorModel : ObservableObject
    {
        #region Constructors

        /// <summary>
        /// Builds one presenter per available mode, in input order. A mode is marked selected when
        /// its Id equals selectedControlMode.Id, so selectedControlMode must not be null, and if
        /// two entries share that Id both start selected. The debug-only flag is looked up
        /// separately for each mode through isDebugOnly, which queries the XML database once per
        /// mode.
        /// </summary>
        public ControlModeSelectorModel(List<ControlMode> availableControlModes, ControlMode selectedControlMode, TherapeuticTask therapeuticTask)
        {
            this.therapeuticTask = therapeuticTask;

            foreach (ControlMode cm in availableControlModes)
            {
                bool debugOnly = isDebugOnly(cm.Id, therapeuticTask);
                ControlModeSelectorViewModel.ControlModePresenterEx cmPresenter = new ControlModeSelectorViewModel.ControlModePresenterEx(cm, debugOnly);

                if (cmPresenter.ControlMode.Id == selectedControlMode.Id)
                    cmPresenter.IsSelected = true;

                _availableControlModes.Add(cmPresenter);
            }

        }

        #endregion Constructors

        #region Properties

        public TherapeuticTask TherapeuticTask
        {
            get
            {
                return therapeuticTask;
            }
        }


        public ControlModeSelectorViewModel.ControlModePresenterEx SelectedControlMode
        {
            get
            {
                // Returns the first presenter in list order that has IsSelected set, or null when
                // none does. SelectControlModeCommand keeps at most one set, but the model itself
                // does not enforce that.
                return (from ControlModeSelectorViewModel.ControlModePresenterEx e in _availableControlModes where e.IsSelected == true select e).FirstOrDefault();
            }
        }

        public List<ControlModeSelectorViewModel.ControlModePresenterEx> AvailableControlModes
        {
            get
            {
                return _availableControlModes;
            }
            set
            {
                _availableControlModes = value;
                RaisePropertyChanged("AvailableControlModes");
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Clears IsSelected on every presenter, after which SelectedControlMode returns null until
        /// something marks a presenter again.
        /// </summary>
        public void ResetCMSelection()
        {
            foreach (ControlModeSelectorViewModel.ControlModePresenterEx cmp in AvailableControlModes)
            {
                cmp.IsSelected = false;
            }
        }
        #endregion Methods

        #region Private members
        /// <summary>
        /// If control mode doesn't have debug only flag present it is not "debug only"
        /// This may happen when user adds new controlmode by manually adding record to database
        /// Initial value set at false
        /// </summary>
        private bool isDebugOnly(int cmId, TherapeuticTask tt)
        {
            // Walks from the task element to the control-mode element, then to its Hardware child,
            // then to the child named after the task's required device hardware ID. Any missing
            // step, or a null DeviceRequired, leaves the result false.
            bool isDebugOnly = false;
            XElement ttXml = TherapeuticTasksDatabaseHelper.GetTherapeuticTask(tt.Id);
            if (ttXml != null)
            {
                XElement cmsNode = TherapeuticTasksDatabaseHelper.GetControlModeFromTask(ttXml, cmId);
                if (cmsNode != null)
                {
                    XElement hardwareNode = cmsNode.Element("Hardware");
                    if (hardwareNode != null && tt.Parent.DeviceRequired != null)
                    {
                        XElement hardwareTypeNode = hardwareNode.Element(tt.Parent.DeviceRequired.DeviceHardwareID);
                        if (hardwareTypeNode != null)
                        {
                            // Only the presence of the attribute counts, not its value, so
                            // debugOnly="false" still yields true.
                            if (hardwareTypeNode.Attribute("debugOnly") != null)
                                isDebugOnly = true;
                        }
                    }

                }
            }
            return isDebugOnly;
        }
        #endregion Private members
        #region Private members -> Variables

        private TherapeuticTask therapeuticTask;
        /// <summary>
        /// Starts empty so the constructor can append to it. Assigning through
        /// AvailableControlModes replaces the whole list instead.
        /// </summary>
        private List<ControlModeSelectorViewModel.ControlModePresenterEx> _availableControlModes = new List<ControlModeSelectorViewModel.ControlModePresenterEx>();
        #endregion Private members -> Variables
    }

    public class ControlModeSelectorViewModel : BaseViewModel, IViewModel
    {
        #region Constructors


        /// <summary>
        /// The parameterless constructor builds a fixed sample of modes for a Haptech-device task
        /// with id 112, without any services or commands.
        /// </summary>
        public ControlModeSelectorViewModel()
            : base()
        {
            List<ControlMode> availableCMs = new List<ControlMode>();

            ControlMode tmpcm = null;
            tmpcm = new ControlMode(120, null, Variants.Unknown, ""); tmpcm.IsSelected = true; availableCMs.Add(tmpcm);
            tmpcm = new ControlMode(130, null, Variants.Unknown, ""); availableCMs.Add(tmpcm);

            availableCMs.Add(new ControlMode(1, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(2, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(3, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(4, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(5, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(6, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(121, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(122, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(44, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(45, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(46, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(17, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(19, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(22, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(26, null, Variants.Unknown, ""));
            availableCMs.Add(new ControlMode(27, null, Variants.Unknown, ""));

            ControlModeSelectorModel model = new ControlModeSelectorModel(availableCMs, tmpcm,
                new TherapeuticTask(new WorkoutSegment(null, new Device(HardwareType.Haptech)), 112));

            model.AvailableControlModes.First().IsSelected = true;

            this.Model = model;
            
            // Initialize(null) changes nothing because null fails its type test; Model was already
            // assigned directly above.
            Initialize(null);
        }

        /// <summary>
        /// Stores the services, builds the commands, then registers the instance through
        /// RegisterMe. The model arrives later through Initialize.
        /// </summary>
        public ControlModeSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService) : base()
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        #endregion Constructors

        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand<ControlModePresenterEx> ChooseAndComeBackCommand { get; set; }
        public RelayCommand FinishEditingCommand { get; set; }
        public RelayCommand<ControlModePresenterEx> SelectControlModeCommand { get; set; }
        public RelayCommand<ControlModePresenterEx> RemoveDebugOnlyFlagCommand { get; set; }

        #endregion Commands

        #region Properties

        public string Title
        {
            get
            {
                return dialogService.GetText("controlModeSelector");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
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
                RaisePropertyChanged("IsBusyControlModes");
            }
        }

        public ControlModeSelectorModel Model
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

        public int NumberOfColumnsForUpperCms
        {
            get
            {
                // Caps the column count at 12: with 15 upper modes the grid gets 12 columns, with
                // 3 it gets 3, and with none it gets 0. The count comes from CMsUpper, so each
                // read builds that list again.
                return Math.Min(CMsUpper.Count, 12);
            }
        }

        public int NumberOfColumnsForFullCms
        {
            get
            {
                return Math.Min(CMsFull.Count, 12);
            }
        }

        public int NumberOfColumnsForLowerCms
        {
            get
            {
                return Math.Min(CMsLower.Count, 12);
            }
        }

        /// <summary>
        /// Each position list is rebuilt from Model.AvailableControlModes on every read and is
        /// empty while Model is null. The corner lists pair upper or lower with left or right. A
        /// mode flagged upper, lower and left therefore appears in both left lists, while a mode
        /// flagged only left or only right belongs to none of the seven lists.
        /// </summary>
        public List<ControlModePresenterEx> CMsUpperLeft
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenterEx>();
                return (from ControlModePresenterEx e in Model.AvailableControlModes where (e.ControlMode.IsUpper && e.ControlMode.IsLeft) select e).ToList();
            }
        }

        public List<ControlModePresenterEx> CMsLowerLeft
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenterEx>();
                return (from ControlModePresenterEx e in Model.AvailableControlModes where (e.ControlMode.IsLower && e.ControlMode.IsLeft) select e).ToList();
            }
        }

        public List<ControlModePresenterEx> CMsUpper
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenterEx>();
                // Middle upper row: upper modes that are neither left nor right.
                return (from ControlModePresenterEx e in Model.AvailableControlModes where (e.ControlMode.IsUpper && !e.ControlMode.IsLeft && !e.ControlMode.IsRight) select e).ToList();
            }
        }

        public List<ControlModePresenterEx> CMsFull
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenterEx>();
                // Modes with none of the four position flags set.
                return (from ControlModePresenterEx e in Model.AvailableControlModes where (e.ControlMode.IsUpper == false && e.ControlMode.IsLower == false && e.ControlMode.IsLeft == false && e.ControlMode.IsRight == false) select e).ToList();
            }
        }

        public List<ControlModePresenterEx> CMsLower
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenterEx>();
                return (from ControlModePresenterEx e in Model.AvailableControlModes where (e.ControlMode.IsLower && !e.ControlMode.IsLeft && !e.ControlMode.IsRight) select e).ToList();
            }
        }

        public List<ControlModePresenterEx> CMsUpperRight
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenterEx>();
                return (from ControlModePresenterEx e in Model.AvailableControlModes where (e.ControlMode.IsUpper && e.ControlMode.IsRight) select e).ToList();
            }
        }

        public List<ControlModePresenterEx> CMsLowerRight
        {
            get
            {
                if (Model == null)
                    return new List<ControlModePresenterEx>();
                return (from ControlModePresenterEx e in Model.AvailableControlModes where (e.ControlMode.IsLower && e.ControlMode.IsRight) select e).ToList();
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Only a ControlModeSelectorModel argument replaces Model; any other value, null included,
        /// keeps the current model. After a replacement the position lists are announced again,
        /// because the Model setter only notifies for Model itself.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param is ControlModeSelectorModel)
            {
                Model = (ControlModeSelectorModel)param;
                refreshCompatibleControlModes();
            }
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Clearing the selection before leaving means a caller that reads
                // Model.SelectedControlMode after returning gets null. FinishEditingCommand and
                // ChooseAndComeBackCommand leave the selection in place.
                Model.ResetCMSelection();
                await navigationService.GoBack(base.Key);
            });

            FinishEditingCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(base.Key);
            });

            ChooseAndComeBackCommand = new RelayCommand<ControlModePresenterEx>(async (cm) =>
            {
                // Goes back with whatever selection is current in the model.
                await navigationService.GoBack(base.Key);
            });

            SelectControlModeCommand = new RelayCommand<ControlModePresenterEx>((cm) =>
            {
                // Resetting first keeps a single presenter selected. The refresh then announces
                // the position lists again so bound views query them anew.
                Model.ResetCMSelection();
                cm.IsSelected = true;
                refreshCompatibleControlModes();
            });

            RemoveDebugOnlyFlagCommand = new RelayCommand<ControlModePresenterEx>((cmp) =>
            { 
                // The presenter flag is cleared at once, whether or not the XML entry is found
                // below.
                cmp.IsDebugOnly = false;
                // Obtains the therapeutic-tasks XDocument from InstanceFactory and edits it in
                // memory.
                XDocument doc = InstanceFactory.GetInstance<XDocument>(InstanceFactoryElements.DBTherapeuticTasks.ToString());
                TherapeuticTask tt = Model.TherapeuticTask;
                
                // Follows the same path as isDebugOnly, except that the task element is found here
                // directly by its integer id attribute.
                XElement ttXml = doc.Descendants("TherapeuticTask").FirstOrDefault(e => (int)e.Attribute("id") == tt.Id);
                if (ttXml != null)
                {
                    XElement cmsNode = TherapeuticTasksDatabaseHelper.GetControlModeFromTask(ttXml, cmp.ControlMode.Id);
                    if (cmsNode != null)
                    {
                        XElement hardwareNode = cmsNode.Element("Hardware");
                        if (hardwareNode != null && tt.Parent.DeviceRequired != null)
                        {
                            XElement hardwareTypeNode = hardwareNode.Element(tt.Parent.DeviceRequired.DeviceHardwareID);
                            if (hardwareTypeNode != null)
                            {
                                XAttribute debugOnlyNode = hardwareTypeNode.Attribute("debugOnly");
                                // Removes the attribute itself, since its presence alone marks a
                                // mode as debug-only.
                                if (debugOnlyNode != null) debugOnlyNode.Remove();
                            }
                        }
                    }
                }
                // The document is written back to disk on every execution, even when no attribute
                // was found or removed.
                doc.Save(PathProvider.TherapeuticTasksDatabasePath);
            });
        }

        /// <summary>
        /// Raises change notifications for all ten computed layout properties. None of them has a
        /// backing field, so bindings only see a new model or selection through these calls.
        /// </summary>
        private void refreshCompatibleControlModes()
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

        #endregion Methods

        #region Private Members

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;


        private ControlModeSelectorModel _model;
        private bool _isBusy;
        private bool _isBusyControlModes;
        /// <summary>
        /// Adds selection and debug-only state to a ControlModePresenter. Both setters raise their
        /// own change notifications, so a view bound to one presenter updates without a list
        /// refresh.
        /// </summary>
        public class ControlModePresenterEx : ControlModePresenter
        {
            public ControlModePresenterEx(ControlMode controlMode, bool isDebugOnly)
                : base(controlMode)
            {
                this.isDebugOnly = isDebugOnly;
            }

            public bool IsDebugOnly
            {
                get
                {
                    return isDebugOnly;
                }
                set
                {
                    isDebugOnly = value;
                    RaisePropertyChanged("IsDebugOnly");
                }
            }

            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
            #region Private Members
            private bool isDebugOnly;
            
            private bool _isSelected;
            #endregion
        }

        #endregion Private Memebers

        #region Interface Implementation

        /// <summary>
        /// The explicit IViewModel members forward to the BaseViewModel implementations.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        Evvanor.VR.Contracts.NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }
        #endregion Interface Implementation


    }
}
