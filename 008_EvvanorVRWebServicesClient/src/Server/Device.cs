using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A device (hardware type) as the devices database describes it: &lt;Device id group reversableDirection constantPhysicalDifficulty configTaskId&gt;.
    /// </summary>
    public class Device
    {
        public Device(HardwareType id)
        {
            Id = id;
        }

        public HardwareType Id { get; private set; }

        /// <summary>Name of the element that stands for the device in the therapeutic-task database.</summary>
        public string DeviceHardwareID
        {
            get { return Id.ToString(); }
        }

        /// <summary>Name of the device's group (devices of one group share it), or the id.</summary>
        public string Name
        {
            get { return (string)XDevice?.Attribute("group") ?? Id.ToString(); }
        }

        public bool HasReversableDirection
        {
            get { return (bool?)XDevice?.Attribute("reversableDirection") ?? false; }
        }

        public string IconPath
        {
            get { return Path.Combine(PathProvider.PatientPanelResourcesPath, "Img", "Devices", Id + ".png"); }
        }

        /// <summary>Whether the physical effort on the device is the same whatever the control mode (the devices database's constantPhysicalDifficulty).</summary>
        public bool HasConstantPhysicalDifficulty
        {
            get { return (bool?)XDevice?.Attribute("constantPhysicalDifficulty") ?? false; }
        }

        /// <summary>Id of the configuration task of the device, or 0 if it has none.</summary>
        public int GetConfigTaskId()
        {
            return (int?)XDevice?.Attribute("configTaskId") ?? 0;
        }

        /// <summary>The configuration task of the device, with the parameters of its first level.</summary>
        public TherapeuticTask GetConfigTask()
        {
            return new TherapeuticTask(new WorkoutSegment(null, this), GetConfigTaskId());
        }

        private XElement XDevice
        {
            get { return DeviceDatabaseHelper.GetDevice(Id); }
        }

        public bool IsSelected { get; set; }

        /// <summary>Whether the patient-panel instance in use can run the device (set by the screens that list devices).</summary>
        public bool CanRunAtInstance { get; set; }

        /// <summary>The special device: any therapeutic task of the database can be played on it.</summary>
        public bool IsSpecialDevice
        {
            get { return Id == HardwareType.Special; }
        }

        /// <summary>Whether the device belongs to a group of devices (a subdevice of the group's parent).</summary>
        public bool HasParentDevice
        {
            get { return XDevice?.Attribute("group") != null && GetSubdeviceGroups().Any(g => g.Devices.Count > 1 && g.Devices.Contains(this)); }
        }

        /// <summary>Whether the device's control modes include both sitting and standing ones.</summary>
        public bool SupportsBothSittingAndStandingCMs
        {
            get
            {
                var controlModes = ControlMode.GetAll(this);
                return controlModes.Any(cm => cm.IsSitting) && controlModes.Any(cm => cm.IsStanding);
            }
        }

        /// <summary>
        /// Every device of the devices database.
        /// </summary>
        public static List<HardwareType> GetAllHardwareTypes()
        {
            return AllXDevices().Select(x => StaticHelpers.ParseEnum((string)x.Attribute("id"), HardwareType.Unknown)).Where(h => h != HardwareType.Unknown).ToList();
        }

        /// <summary>
        /// The devices of the devices database a patient may use at home (homeTherapy="true").
        /// </summary>
        public static List<HardwareType> GetAllHardwareTypesForHomeTherapy()
        {
            return AllXDevices().Where(x => (bool?)x.Attribute("homeTherapy") ?? false)
                .Select(x => StaticHelpers.ParseEnum((string)x.Attribute("id"), HardwareType.Unknown)).Where(h => h != HardwareType.Unknown).ToList();
        }

        /// <summary>
        /// The devices of the devices database grouped by their group attribute (a device without one makes its own group).
        /// </summary>
        public static List<SubdeviceGroup> GetSubdeviceGroups()
        {
            return GetAllHardwareTypes().Select(h => new Device(h)).GroupBy(d => d.Name).Select(g => new SubdeviceGroup(g.Key, g.ToList())).ToList();
        }

        private static IEnumerable<XElement> AllXDevices()
        {
            return DocumentProvider.GetDocument(Evvanor.VR.Shared.InstanceFactoryElements.Devices).Element("Devices")?.Elements("Device") ?? Enumerable.Empty<XElement>();
        }

        public override bool Equals(object obj)
        {
            return obj is Device device && device.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Devices sharing a group in the devices database (one device with its subdevices).
        /// </summary>
        public class SubdeviceGroup
        {
            public SubdeviceGroup(string name, List<Device> devices)
            {
                Name = name;
                Devices = devices;
            }

            public string Name { get; private set; }

            public List<Device> Devices { get; private set; }
        }

        /// <summary>Whether a list shows the device for its whole group (set by the device selector).</summary>
        public bool TreatAsParentDevice { get; set; }

        /// <summary>Whether the device of that hardware type belongs to a group of devices.</summary>
        public static bool HasParent(HardwareType hardwareId)
        {
            return new Device(hardwareId).HasParentDevice;
        }

        /// <summary>The device's tags in the devices database, the primary one first.</summary>
        public List<DeviceTagAssignment> DeviceTags
        {
            get { return DeviceTag.Parse(XDevice); }
        }

        /// <summary>The device's first tag, or null.</summary>
        public DeviceTag PrimaryDeviceTag
        {
            get { return DeviceTags.FirstOrDefault(t => t.IsPrimary)?.DeviceTag; }
        }

        /// <summary>Whether two patients can play on the device at once (the devices database's multiplayer).</summary>
        public bool SupportsMultiplayer
        {
            get { return (bool?)XDevice?.Attribute("multiplayer") ?? false; }
        }

        /// <summary>Whether a list shows the device as unusable (set by the device selector).</summary>
        public bool IsGrayedOut { get; set; }
    }
}
