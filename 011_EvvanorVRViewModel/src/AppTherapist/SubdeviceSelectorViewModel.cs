/*
 * Lets the user pick one device from Model.Devices and hands the choice back to the calling page.
 * Initialize takes a SubdeviceSelectorModel, spreads its devices over up to three bindable columns
 * with assignDevices, and marks a starting device. With more than 12 devices the list is halved by
 * Side; ManualexPro angle or force lists are sorted and split into Left, centre and Right columns;
 * other lists are dealt out by index. Finish or Choose writes the device to Model.Device and
 * navigates back, while Back sets Model.CanceledEdit first so the caller can tell that nothing was
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class SubdeviceSelectorViewModel : BaseViewModel,
    IViewModel
    {
        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand<Device> SelectDeviceCommand { get; set; }
        public RelayCommand<Device> ChooseDeviceCommand { get; set; }

        #endregion

        #region Properties

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string SubTitle
        {
            get { return string.Empty; }
        }

        public string Title => dialogService.GetText("selectDevice");

        private SubdeviceSelectorModel _model;
        public SubdeviceSelectorModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Selection is kept as the IsSelected flag on each device, not in a field here. If several
        /// devices share an Id, all are flagged and the first one in list order wins.
        /// </summary>
        public Device SelectedDevice => Model.Devices.FirstOrDefault(e => e.IsSelected);

        private ObservableCollection<Device> _firstColumn;
        public ObservableCollection<Device> FirstColumn
        {
            // The column getters create an empty collection on first read, so bindings and
            // IsThirdColumnVisible never see null.
            get => _firstColumn ?? (_firstColumn = new ObservableCollection<Device>());
            set
            {
                _firstColumn = value;
                RaisePropertyChanged(nameof(FirstColumn));
            }
        }

        private ObservableCollection<Device> _secondColumn;
        public ObservableCollection<Device> SecondColumn
        {
            get => _secondColumn ?? (_secondColumn = new ObservableCollection<Device>());
            set
            {
                _secondColumn = value;
                RaisePropertyChanged(nameof(SecondColumn));
            }
        }

        private ObservableCollection<Device> _thirdColumn;
        public ObservableCollection<Device> ThirdColumn
        {
            get => _thirdColumn ?? (_thirdColumn = new ObservableCollection<Device>());
            set
            {
                _thirdColumn = value;
                RaisePropertyChanged(nameof(ThirdColumn));
            }
        }

        /// <summary>
        /// Computed with no change notice of its own, so Initialize raises it by hand once the
        /// columns are built.
        /// </summary>
        public bool IsThirdColumnVisible => ThirdColumn.Any();

        /// <summary>
        /// A null Model gives a null count, and null &gt; 12 is false, so the switch stays off.
        /// </summary>
        public bool IsSideSelectionEnabled => Model?.Devices.Count() > 12;

        private Side _side;
        public Side Side
        {
            get => _side;
            set
            {
                // The layout is rebuilt only on a real change. Setting the current side again does
                // nothing, which is why assignDevices also calls RecalculateSides directly.
                if (Side != value)
                {
                    _side = value;
                    RecalculateSides(value);
                    RaisePropertyChanged(nameof(Side));
                }
            }
        }

        #endregion

        #region Private fields

        private INavigationService navigationService;
        private IDialogService dialogService;

        #endregion
        /// <summary>
        /// These are sort keys for the angle layout. Left and Right variants share a key, so after
        /// a stable sort each pair stays together in its original order. Every device in an angle
        /// list must have its Id here, or the indexer in assignDevices throws KeyNotFoundException.
        /// </summary>
        private ReadOnlyDictionary<HardwareType, uint> ManualexAngleIndexes = new ReadOnlyDictionary<HardwareType, uint>(new Dictionary<HardwareType, uint>()
        {
            { HardwareType.ManualexProAngle_FlexionExtensionStick, 1 },
            { HardwareType.ManualexProAngle_FlexionExtension_Left, 2 },
            { HardwareType.ManualexProAngle_FlexionExtension_Right, 2 },
            { HardwareType.ManualexProAngle_PronationSupination_Left,3 },
            { HardwareType.ManualexProAngle_PronationSupination_Right,3 },
            { HardwareType.ManualexProAngle_Thumb,4 },
            { HardwareType.ManualexProAngle_GripStraight, 5 },
            { HardwareType.ManualexProAngle_GripScissors, 6 },
            { HardwareType.ManualexProAngle_Jar, 7 },
            { HardwareType.ManualexProAngle_RadialUlnarDeviation, 8 },
            { HardwareType.ManualexProAngle_FingerFlexionExtension , 9}
        });

        /// <summary>
        /// This is the same ordering scheme as ManualexAngleIndexes, used for force lists.
        /// </summary>
        private ReadOnlyDictionary<HardwareType, uint> ManualexForceIndexes = new ReadOnlyDictionary<HardwareType, uint>(new Dictionary<HardwareType, uint>()
        {
            { HardwareType.ManualexProForce_FlexionExtensionStick, 1 },
            { HardwareType.ManualexProForce_FlexionExtension_Left, 2 },
            { HardwareType.ManualexProForce_FlexionExtension_Right, 2 },
            { HardwareType.ManualexProForce_PronationSupination_Left,3 },
            { HardwareType.ManualexProForce_PronationSupination_Right,3 },
            { HardwareType.ManualexProForce_Thumb,4 },
            { HardwareType.ManualexProForce_GripStraight, 5 },
            { HardwareType.ManualexProForce_GripScissors, 6 },
            { HardwareType.ManualexProForce_Jar, 7 },
            { HardwareType.ManualexProForce_RadialUlnarDeviation, 8 },
            { HardwareType.ManualexProForce_FingerFlexionExtension, 9 }
        });

        #region Constructors

        /// <summary>
        /// Builds a one-device model and lays it out. It sets no navigation or dialog service and
        /// creates no commands.
        /// </summary>
        public SubdeviceSelectorViewModel()
        {
            Model = new SubdeviceSelectorModel(
                new Device(HardwareType.ManualexProAngle),
                PatientPanelInstance.UnspecifiedOnlineInstance);
            this.assignDevices();
        }

        public SubdeviceSelectorViewModel(
            INavigationService navigationService,
            IDialogService dialogService
            )
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            InitializeCommands();
            RegisterMe(this);
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // The flag is set before navigating, so the caller already sees it when this page
                // closes.
                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            FinishCommand = new RelayCommand(async () =>
            {
                // Acts on whichever device is currently flagged. If none is flagged, it shows a
                // message instead of leaving.
                await chooseDeviceAndReturn(SelectedDevice);
            });

            SelectDeviceCommand = new RelayCommand<Device>(device =>
            {
                selectDevice(device);
            });

            // Acts on the device passed from the view and ignores the current selection.
            ChooseDeviceCommand = new RelayCommand<Device>(async device =>
            {
                await chooseDeviceAndReturn(device);
            });
        }

        #endregion

        #region Methods

        public void Initialize(object parameter, string visualStateName = null)
        {
            // Any parameter other than a SubdeviceSelectorModel leaves the current Model in place.
            switch (parameter)
            {
                case SubdeviceSelectorModel subdeviceModel:
                    Model = subdeviceModel;
                    break;
            }

            this.assignDevices();

            // An existing choice is restored by Id match in selectDevice, so an equal-Id copy of
            // the device still counts. If there is no choice yet, the first device in the first
            // column is picked, or none when that column is empty.
            if (Model.Device == null)
            {
                this.selectDevice(this.FirstColumn.FirstOrDefault());
            }
            else
            {
                this.selectDevice(Model.Device);
            }

            this.RaisePropertyChanged(nameof(IsSideSelectionEnabled));
            this.RaisePropertyChanged(nameof(IsThirdColumnVisible));
        }

        private void selectDevice(Device device)
        {
            foreach (var d in Model.Devices)
            {
                // A null device clears every flag.
                d.IsSelected = device != null && d.Id == device.Id;
            }
            
            // The column collections are not replaced here. Raising their change notices makes
            // views read them again and show the new IsSelected flags.
            RefreshColumns();
        }

        private async Task chooseDeviceAndReturn(Device device)
        {
            // The page stays open, and Model.Device is left as it was.
            if (device == null)
            {
                await dialogService.ShowMessage("selectDevice", "info", true);
                return;
            }

            Model.Device = device;
            await navigationService.GoBack(Key);
        }

        private void assignDevices()
        {
            // The branches are checked in order, so a list of more than 12 devices always takes
            // the side layout, even if it holds angle or force hardware.
            if (this.IsSideSelectionEnabled)
            {
                this.Side = Side.Left;
                // This repeats the layout when the Side setter skipped it because Side already
                // equalled Side.Left.
                RecalculateSides(this.Side);
            }
            else if (Model.Devices.Any(d => d.DeviceHardwareID.StartsWith("ManualexProAngle_")))
            {
                // Model.Devices is replaced by the sorted copy, so later selection and
                // SelectedDevice follow the new order.
                Model.Devices = new ObservableCollection<Device>(Model.Devices.OrderBy(d => ManualexAngleIndexes[d.Id]));
                // Columns are chosen by the enum name of the Id. For example,
                // ManualexProAngle_FlexionExtension_Left goes to the first column, ..._Right goes
                // to the third, and ManualexProAngle_Thumb goes to the middle one.
                this.FirstColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) =>
                device.Id.ToString().EndsWith("Left")));

                this.SecondColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) =>
                    !device.Id.ToString().EndsWith("Left") &&
                    !device.Id.ToString().EndsWith("Right")));

                this.ThirdColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) =>
                device.Id.ToString().EndsWith("Right")));
            }
            else if (Model.Devices.Any(d => d.DeviceHardwareID.StartsWith("ManualexProForce_")))
            {
                // The force branch follows the same steps as the angle branch, using
                // ManualexForceIndexes.
                Model.Devices = new ObservableCollection<Device>(Model.Devices.OrderBy(d => ManualexForceIndexes[d.Id]));
                this.FirstColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) =>
                device.Id.ToString().EndsWith("Left")));

                this.SecondColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) =>
                    !device.Id.ToString().EndsWith("Left") &&
                    !device.Id.ToString().EndsWith("Right")));

                this.ThirdColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) =>
                device.Id.ToString().EndsWith("Right")));
            }
            else
            {
                // Devices are dealt out round-robin. With 8 devices, indices 0, 3 and 6 go to the
                // first column, 1, 4 and 7 to the second, and 2 and 5 to the third.
                if (Model.Devices.Count > 6)
                {
                    this.FirstColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) => i % 3 == 0));
                    this.SecondColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) => i % 3 == 1));
                    this.ThirdColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) => i % 3 == 2));
                }
                else
                {
                    this.FirstColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) => i % 2 == 0));
                    this.SecondColumn = new ObservableCollection<Device>(Model.Devices.Where((device, i) => i % 2 == 1));
                    // With six or fewer devices, two columns are used. The third is emptied so
                    // that IsThirdColumnVisible turns false.
                    this.ThirdColumn = new ObservableCollection<Device>();
                }
            }
        }

        private void RefreshColumns()
        {
            RaisePropertyChanged(nameof(FirstColumn));
            RaisePropertyChanged(nameof(SecondColumn));
            RaisePropertyChanged(nameof(ThirdColumn));
        }

        private void RecalculateSides(Side side)
        {
            if (!IsSideSelectionEnabled)
                return;

            // Devices are taken at every second list index, and the numeric value of side picks
            // even or odd positions. With 14 devices and a side value of 0, positions 0, 2 … 12
            // give 7 devices. These split 3, 2 and 2 over the columns.
            var sideOfBodyDevice = Model.Devices.Where((device, i) => i % 2 == (int)side);
            this.FirstColumn = new ObservableCollection<Device>(sideOfBodyDevice.Where((device, i) => i % 3 == 0));
            this.SecondColumn = new ObservableCollection<Device>(sideOfBodyDevice.Where((device, i) => i % 3 == 1));
            this.ThirdColumn = new ObservableCollection<Device>(sideOfBodyDevice.Where((device, i) => i % 3 == 2));
            // A side change always resets the selection to the first device on the new side.
            selectDevice(FirstColumn.FirstOrDefault());
        }

        #region IViewModel Members

        /// <summary>
        /// The explicit interface members pass navigation events to BaseViewModel.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion

        #endregion
    }
}
