/*
 * Collects the devices of the subdevice group that holds a parent device, and flags each one by
 * whether the panel instance can run it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using ClosedXML.Excel;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class SubdeviceSelectorModel
    {
        public ObservableCollection<Device> Devices { get; set; }
        public Device Device { get; set; }
        public bool CanceledEdit { get; set; }

        public SubdeviceSelectorModel(Device parent, PatientPanelInstance ppi)
        {
            // SingleOrDefault throws if several groups contain the parent; if none does, reading
            // Devices from the null result throws.
            Devices = new ObservableCollection<Device>(
                Device.GetSubdeviceGroups().SingleOrDefault(group => group.Devices.Contains(parent)).Devices);
            Devices.ForEach(device => device.CanRunAtInstance = ppi.CanRun(device));
        }
    }
}
