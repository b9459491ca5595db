/*
 * Builds the list of devices a therapist can pick for one patient panel instance and holds the
 * outcome of the pick. The constructor reads licensed hardware types from the licence XML. It
 * keeps only the types Device knows, and for home instances only those allowed for home therapy.
 * It wraps each type in a Device flagged with whether the instance can run it. AvailableDevices
 * stores that list without duplicate hardware IDs. The selector view model writes the result into
 * Device or CanceledEdit.
 */
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using ClosedXML.Excel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class DeviceSelectorModel
    {
        private ObservableCollection<Device> _availableDevices;

        public int NumberOfPlayers { get; set; } = 1;

        public DeviceSelectorModel(PatientPanelInstance selectedPPI)
        {
            SelectedPPI = selectedPPI;


            // Each child element name under a module's Hardware element is parsed as a
            // HardwareType, and names that do not parse become NotSpecified.
            List<HardwareType> hardwareTypes = InstanceFactory.GetInstance<XElement>(InstanceFactoryElements.IgeUserLicences.ToString()).Elements("Module")
                .SelectMany(xModule => xModule.Element("Hardware").Elements()
                    .Select(xHardware => xHardware.Name.LocalName.ParseEnum<HardwareType>(HardwareType.NotSpecified))).ToList();

            hardwareTypes = hardwareTypes.Distinct().ToList();

            hardwareTypes.Add(HardwareType.NoDevice);

            List<HardwareType> availableHardwareTypes = Device.GetAllHardwareTypes();

            // Intersect keeps the order of Device.GetAllHardwareTypes and drops duplicates, so the
            // licence order has no effect.
            availableHardwareTypes = availableHardwareTypes.Intersect(hardwareTypes).ToList();

            if (SelectedPPI.IsHomeInstance)
            {
                availableHardwareTypes = availableHardwareTypes.Intersect(Device.GetAllHardwareTypesForHomeTherapy()).ToList();
            }

            var uniqueDeviceTypes = availableHardwareTypes.Select(t => new Device(t)).ToList();

            uniqueDeviceTypes.ForEach(dev => dev.CanRunAtInstance = SelectedPPI.CanRun(dev));

            // Runnable devices come first, and the stable sort keeps the hardware-list order
            // within each half.
            AvailableDevices = new ObservableCollection<Device>(uniqueDeviceTypes.OrderByDescending(x => x.CanRunAtInstance));
        }

        public ObservableCollection<Device> AvailableDevices
        {
            get
            {
                return _availableDevices ??= new ObservableCollection<Device>();
            }
            set
            {
                // Only the first device per DeviceHardwareID is kept, in first-occurrence order,
                // and each kept device is marked as a parent device.
                _availableDevices = new ObservableCollection<Device>(value
                    .GroupBy(d => d.DeviceHardwareID)
                    .Select(group => group.First()));

                _availableDevices.ForEach(dev => dev.TreatAsParentDevice = true);
            }
        }

        public bool CanceledEdit { get; set; }

        public Device Device { get; set; }

        public PatientPanelInstance SelectedPPI { get; }
        public bool IsDeviceGrouped(Device device)
        {
            return device.HasParentDevice;
        }

        public ObservableCollection<Device> GetDeviceGroup(Device device)
        {
            // SingleOrDefault throws if the device sits in more than one subdevice group. A device
            // in no group gets a one-item group holding only itself.
            List<Device> devices = Device.GetSubdeviceGroups().SingleOrDefault(group => group.Devices.Contains(device))?.Devices;

            if (devices is null)
            {
                devices = new List<Device>();
                devices.Add(device);
            }

            return new ObservableCollection<Device>(devices);
        }
    }
}
