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
    }
}
