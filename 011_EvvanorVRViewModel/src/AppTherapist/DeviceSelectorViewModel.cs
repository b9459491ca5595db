/*
 * Drives the device-selection screen over a DeviceSelectorModel handed over at navigation.
 * Initialize stores the model and grays out devices that fit neither the player count nor any
 * loadable task. It then runs FilterCommand, which rebuilds DevicesToShow from AvailableDevices by
 * name text, tags and sort order. Each Tag calls back into FilterCommand when its selection
 * changes, and _filterLock silences those calls during a bulk reset. A usable choice is written
 * into Model.Device before navigating back, while Back sets CanceledEdit and clears Model.Device.
 */
using ClosedXML.Excel;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class DeviceSelectorViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private bool _isBusy;
        private Device _selectedDevice;
        private DeviceSelectorModel _deviceSelectorModel;
        private ObservableCollection<Tag> _tags;
        private ObservableCollection<Device> _devicesToShow;
        private string _filter;
        /// <summary>
        /// While true, FilterCommand returns at once. Only ClearFiltersCommand sets it, so
        /// resetting each tag does not trigger a refilter.
        /// </summary>
        private bool _filterLock;

        #region Constructor
        /// <summary>
        /// Constructor for Design Time
        /// </summary>
        public DeviceSelectorViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            // The home instance limits the list to home-therapy hardware. No commands are created
            // in this constructor.
            Model = new DeviceSelectorModel(PatientPanelInstance.HomeInstance);

            DevicesToShow = Model.AvailableDevices;
        }
        /// <summary>
        /// Constructor for Run Time
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="dialogService"></param>
        /// <param name="therapistService"></param>
        public DeviceSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            base.RegisterMe(this);
        } 
        #endregion

        #region Properties
        public string Title
        {
            get
            {
                return dialogService.GetText("selectDevice");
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

        public RelayCommand FinishCommand { get; set; }

        public RelayCommand<Device> ChooseDeviceCommand { get; set; }

        public RelayCommand<Device> SelectDeviceCommand { get; set; }

        public RelayCommand FilterCommand { get; set; }

        public RelayCommand ClearFiltersCommand { get; set; }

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

        public DeviceSelectorModel Model
        {
            get
            {
                return _deviceSelectorModel;
            }
            set
            {
                _deviceSelectorModel = value;
                RaisePropertyChanged("Model");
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

                RaisePropertyChanged(nameof(SelectedDevice));
                // IsAnyDeviceSelected is derived from SelectedDevice, so its change is raised here
                // too.
                RaisePropertyChanged(nameof(IsAnyDeviceSelected));
            }
        }

        public ObservableCollection<Device> DevicesToShow
        {
            get
            {
                return _devicesToShow;
            }
            set
            {
                _devicesToShow = value;
                RaisePropertyChanged("DevicesToShow");
            }
        }

        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;

                RaisePropertyChanged(nameof(Filter));
                // IsAnyFilter depends on Filter, so bindings on it are refreshed with each text
                // change.
                RaisePropertyChanged(nameof(IsAnyFilter));
            }
        }

        public bool IsAnyDeviceSelected => SelectedDevice != null;

        public bool IsAnyFilter
        {
            get
            {
                // Only null or empty text counts as no filter, so a filter of spaces still counts
                // as active.
                return !string.IsNullOrEmpty(Filter) || Tags.Any(tag => tag.IsSelected);
            }
        }

        public ObservableCollection<Tag> Tags
        {
            get
            {
                // Created on first access with one Tag per DeviceTag value, each holding this view
                // model so its selection can trigger filtering.
                return _tags ??= new ObservableCollection<Tag>(DeviceTag.Values.Select(x => new Tag(x, this)));
            }
        }

        #endregion

        #region Public Methods
        public async void Initialize(object deviceSelectorModel, string visualStateName = null)
        {
            IsBusy = true;
            // Both the success and failure paths clear IsBusy. Exceptions inside the task go to
            // ExceptionHandler instead of escaping the async void method. These include the
            // InvalidCastException thrown when the argument is not a DeviceSelectorModel.
            await Task.Run(async () =>
            {
                try
                {
                    Model = (DeviceSelectorModel)deviceSelectorModel;

                    // A null model skips graying and filtering and leaves DevicesToShow as it was.
                    if (Model != null)
                    {
                        // For the unspecified instance no device is grayed out here.
                        if (!Model.SelectedPPI.IsUnspecifiedInstance)
                        {
                            // GrayOut unusable devices
                            await GrayOutDevices();
                        }

                        FilterCommand.Execute(null);
                    }

                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ExceptionHandler.Handle(ex, "i(o dsm, s vsn)");
                }
            });
        }

        /// <summary>
        /// Devices are checked one at a time. Because || short-circuits, CannotBeLoaded queries the
        /// service only for devices the multiplayer rule has not already excluded. For example,
        /// with NumberOfPlayers 2 a device without SupportsMultiplayer is grayed out without a
        /// service call.
        /// </summary>
        private async Task GrayOutDevices()
        {
            // GrayOut unusable devices
            foreach (var device in Model.AvailableDevices)
            {
                // For double therapy, we need to make sure the device supports multiplayer run
                device.IsGrayedOut = (Model.NumberOfPlayers > 1 && !device.SupportsMultiplayer)
                    || await CannotBeLoaded(device);
            }
        }

        #endregion

        #region Protected Methods
        private void InitializeCommands()
        {
            // Marking the edit canceled and clearing Model.Device tells the caller that no device
            // was chosen.
            BackCommand = new RelayCommand(async () =>
            {
                if (Model != null)
                {
                    Model.CanceledEdit = true;
                    Model.Device = null;
                }

                await navigationService.GoBack(Key);
            });

            FinishCommand = new RelayCommand(() =>
            {
                // With nothing selected, chooseDevice returns at once and the screen stays open.
                chooseDevice(SelectedDevice);

            });

            ChooseDeviceCommand = new RelayCommand<Device>((device) =>
            {
                chooseDevice(device);
            });

            FilterCommand = new RelayCommand(() =>
            {
                if (_filterLock)
                    return;

                // Each run starts again from all available devices, so the filters never compound
                // across runs.
                IEnumerable<Device> devicesToShow = Model.AvailableDevices;

                if (!string.IsNullOrEmpty(Filter))
                {
                    // The name match ignores case and finds the text anywhere in the name. For
                    // example, Filter "Pad" keeps a device named "TouchPad".
                    devicesToShow = devicesToShow.Where(dev => dev.Name.ToLower().Contains(Filter.ToLower()));
                }

                if (Tags.Any(tag => tag.IsSelected))
                {
                    // Selected tags combine with AND, so a device must carry every selected tag.
                    devicesToShow = devicesToShow.Where(dev =>
                        Tags.Where(tag => tag.IsSelected).All(tag => dev.DeviceTags.Select(d => d.DeviceTag)
                            .Contains(tag.DeviceTag))
                        );
                }

                // Legacy devices stay hidden unless the Legacy tag itself is selected.
                if (!Tags.Any(tag => tag.DeviceTag == DeviceTag.Legacy && tag.IsSelected))
                {
                    devicesToShow = devicesToShow.Where(dev => !dev.DeviceTags.Select(d => d.DeviceTag)
                        .Contains(DeviceTag.Legacy));
                }

                // Prototype devices follow the same rule with the Prototype tag.
                if (!Tags.Any(tag => tag.DeviceTag == DeviceTag.Prototype && tag.IsSelected))
                {
                    devicesToShow = devicesToShow.Where(dev => !dev.DeviceTags.Select(d => d.DeviceTag)
                        .Contains(DeviceTag.Prototype));
                }

                // Usable devices come before grayed-out ones, since false sorts before true. Then
                // come non-special devices before special ones, then primary tag, then name.
                // ToList fixes the result, so checkSelectedDevice and the new collection do not
                // rerun the filters.
                devicesToShow = devicesToShow.OrderBy(d => d.IsGrayedOut)
                    .ThenBy(d => d.IsSpecialDevice)
                    .ThenBy(d => d.PrimaryDeviceTag)
                    .ThenBy(d => d.Name)
                    .ToList();

                checkSelectedDevice(ref devicesToShow);

                DevicesToShow = new ObservableCollection<Device>(devicesToShow);
            });

            ClearFiltersCommand = new RelayCommand(() =>
            {
                // Each tag's setter runs FilterCommand, so the lock prevents one refilter per tag.
                // A single filter pass runs after unlocking.
                _filterLock = true;
                Filter = string.Empty;

                Tags.ForEach(tag =>
                {
                    tag.IsSelected = false;
                });

                RaisePropertyChanged(nameof(IsAnyFilter));

                _filterLock = false;

                FilterCommand.Execute(null);
            });
        }

        /// <summary>
        /// Grayed-out devices produce the "selectedDeviceCannotBeUsed" message and leave the screen
        /// open. Only usable devices close it.
        /// </summary>
        private async void chooseDevice(Device device)
        {
            if (device == null)
            {
                return;
            }

            if (device.IsGrayedOut)
            {
                await dialogService.ShowMessage("selectedDeviceCannotBeUsed", "", true);
                return;
            }

            // The model object is shared, so writing Model.Device is how the chosen device reaches
            // the code that opened the selector.
            Model.Device = device;
            await navigationService.GoBack(Key);

        }
        #endregion

        #region IViewModel implementation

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

        #region Private Methods

        // Returns true when none of the device's tasks runs in an allowed player mode.
        private async Task<bool> CannotBeLoaded(Device device)
        {
            // BASIC tasks always count. The second allowed mode is COMPETITIVE for more than one
            // player and SINGLE otherwise, so NumberOfPlayers 1 allows BASIC and SINGLE.
            List<TherapeuticTaskPlayerModes> allowedPlayerModes = new List<TherapeuticTaskPlayerModes>() {
                TherapeuticTaskPlayerModes.BASIC,
                Model.NumberOfPlayers > 1 ? TherapeuticTaskPlayerModes.COMPETITIVE :  TherapeuticTaskPlayerModes.SINGLE
            };


            // Queries task categories for a throwaway segment on an empty template, with no module
            // or task-type restriction. All task IDs are flattened, and the result is true when
            // none maps to an allowed mode. An empty result therefore also marks the device as
            // unloadable.
            return !(await therapistService.GetTherapeuticTaskCategories(
                        new WorkoutSegment(new WorkoutTemplate(), device), device, new List<Module>(), new List<TherapeuticTaskTypes>()))
                .Values
                .SelectMany(c => c)
                    .ToList()
                    .Any(id => allowedPlayerModes.Contains(TherapeuticTask.GetTaskPlayerMode(id)));
        }

        /// <summary>
        /// Clears the selection flags on the shown devices and resets SelectedDevice. The previous
        /// selection is restored only if that device is still listed, so a filtered-out device
        /// cannot stay selected. The ref parameter is never reassigned.
        /// </summary>
        private void checkSelectedDevice(ref IEnumerable<Device> devicesToShow)
        {
            Device selectedDevice = SelectedDevice;

            devicesToShow.ForEach(dev => dev.IsSelected = false);
            SelectedDevice = null;

            if (devicesToShow.Contains(selectedDevice))
            {
                SelectedDevice = selectedDevice;
                SelectedDevice.IsSelected = true;
            }
        }
        #endregion

        #region Types
        /// <summary>
        /// One filter entry per DeviceTag value. Changing IsSelected refilters the owning view
        /// model at once.
        /// </summary>
        public class Tag : ObservableObject
        {
            private bool _isSelected;

            private DeviceSelectorViewModel _viewModel;

            public Tag(DeviceTag deviceTag, DeviceSelectorViewModel viewModel)
            {
                DeviceTag = deviceTag;
                _viewModel = viewModel;
            }

            public DeviceTag DeviceTag { get; private set; }

            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    _isSelected = value;
                    
                    // The list is refiltered before the change notifications, so DevicesToShow is
                    // already updated when IsSelected and IsAnyFilter are reported. During
                    // ClearFiltersCommand the lock makes this call do nothing.
                    _viewModel.FilterCommand.Execute(null);

                    RaisePropertyChanged(nameof(IsSelected));
                    _viewModel.RaisePropertyChanged(nameof(_viewModel.IsAnyFilter));
                }
            }
        }
        #endregion
    }
}
