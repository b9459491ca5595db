using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A module (a product sold with a licence): the devices it covers and the therapeutic tasks it brings.
    /// The modules database (registered in InstanceFactory as InstanceFactoryElements.AllModulesFromDB) describes each:
    /// &lt;Module id&gt;&lt;Hardware&gt;&lt;VectisMini_Left/&gt;...&lt;/Hardware&gt;&lt;TherapeuticTasks&gt;&lt;TT id/&gt;...
    /// </summary>
    public class Module
    {
        public Module(XElement xModule, bool isDemo, bool isNewlyAdded = false, bool isDeleted = false)
        {
            XModule = xModule;
            Id = (int)xModule.Attribute("id");
            IsDemo = isDemo;
            IsNewlyAdded = isNewlyAdded;
            IsDeleted = isDeleted;
        }

        /// <summary>
        /// Every module of the modules database, each as full module and as demo.
        /// </summary>
        public static List<Module> AllAvailableModules
        {
            get
            {
                var xModules = InstanceFactory.GetInstance<XElement>(InstanceFactoryElements.AllModulesFromDB.ToString()).Elements("Module");
                return xModules.SelectMany(xModule => new[] { new Module(xModule, false), new Module(xModule, true) }).ToList();
            }
        }

        public XElement XModule { get; private set; }

        public int Id { get; private set; }

        public bool IsDemo { get; private set; }

        public bool IsNewlyAdded { get; set; }

        public bool IsDeleted { get; set; }

        public List<Device> Devices
        {
            get
            {
                return XModule.Element("Hardware").Elements()
                    .Select(xHardware => new Device(StaticHelpers.ParseEnum(xHardware.Name.LocalName, HardwareType.Unknown)))
                    .ToList();
            }
        }

        public List<int> TherapeuticTasksIds
        {
            get { return XModule.Element("TherapeuticTasks").Elements("TT").Select(xTask => (int)xTask.Attribute("id")).ToList(); }
        }

        /// <summary>
        /// The product name of the module, from the dictionary (product{id}Name).
        /// </summary>
        public string Name
        {
            get { return InstanceFactory.GetInstance<Common.Services.IDialogService>().GetText("product" + Id + "Name"); }
        }

        public bool IsArchived
        {
            get { return (bool?)XModule.Attribute("Archived") ?? false; }
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// The modules of the patient-panel instance that cover the device.
        /// </summary>
        public static List<Module> GetModulesAvailableForSelectedInstanceAndDevice(PatientPanelInstance instance, HardwareType hardwareType)
        {
            return instance.Modules.Where(m => m.Devices.Any(d => d.Id == hardwareType)).ToList();
        }

        /// <summary>
        /// The (full, not demo) modules of the modules database that cover the device.
        /// </summary>
        public static List<Module> GetAllAvailableModulesForDevice(HardwareType hardwareType)
        {
            return AllAvailableModules.Where(m => !m.IsDemo && m.Devices.Any(d => d.Id == hardwareType)).ToList();
        }

        /// <summary>
        /// Whether the module of the modules database may be sold with an online licence (unless its IsAvailableOnline says not).
        /// </summary>
        public static bool IsModuleAvailableOnline(int moduleId)
        {
            var xModule = InstanceFactory.GetInstance<XElement>(InstanceFactoryElements.AllModulesFromDB.ToString()).Elements("Module")
                .FirstOrDefault(m => (int)m.Attribute("id") == moduleId);
            return (bool?)xModule?.Attribute("IsAvailableOnline") ?? true;
        }

        /// <summary>
        /// A module sold by the distributor (the DistributorId of the instance's module).
        /// </summary>
        public Module(XElement xModule, string ownerDistributorId, bool isDemo, bool isNewlyAdded = false, bool isDeleted = false)
            : this(xModule, isDemo, isNewlyAdded, isDeleted)
        {
            OwnerDistributorId = ownerDistributorId;
        }

        public string OwnerDistributorId { get; private set; }
    }
}
