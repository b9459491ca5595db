using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A licensed installation of the patient panel, as the admin's subscription lists it:
    /// &lt;PatientPanelInstance GlobalId Name LicenceType SubscriptionPlanId ActiveTo&gt;.
    /// </summary>
    public class PatientPanelInstance : GalaSoft.MvvmLight.ObservableObject
    {
        public static readonly PatientPanelInstance HomeInstance = new PatientPanelInstance(new Guid("00000000-0000-0000-0000-000000000001"), LicenceType.Online);

        public static readonly PatientPanelInstance UnspecifiedOnlineInstance = new PatientPanelInstance(new Guid("00000000-0000-0000-0000-000000000002"), LicenceType.Online);

        public static readonly PatientPanelInstance UnspecifiedOfflineInstance = new PatientPanelInstance(new Guid("00000000-0000-0000-0000-000000000003"), LicenceType.Offline);

        private PatientPanelInstance(Guid globalId, LicenceType licenceType)
        {
            GlobalId = globalId;
            LicenceType = licenceType;
        }

        public PatientPanelInstance(XElement xPatientPanelInstance)
        {
            GlobalId = (Guid)xPatientPanelInstance.Attribute("GlobalId");
            Name = (string)xPatientPanelInstance.Attribute("Name");
            LicenceType = (LicenceType)Enum.Parse(typeof(LicenceType), (string)xPatientPanelInstance.Attribute("LicenceType") ?? LicenceType.Offline.ToString());
            SubscriptionPlanId = (string)xPatientPanelInstance.Attribute("SubscriptionPlanId");
            ActiveTo = (DateTime?)xPatientPanelInstance.Attribute("ActiveTo") ?? DateTime.MaxValue;
            xModuleIds = xPatientPanelInstance.Element("ModuleIds") ?? new XElement("ModuleIds");
            MachineName = (string)xPatientPanelInstance.Attribute("MachineName") ?? string.Empty;
            ActiveHardwareId = (string)xPatientPanelInstance.Attribute("ActiveHardwareId") ?? string.Empty;
            IsAwaitingPayment = xPatientPanelInstance.Element("AwaitingPayments")?.HasElements ?? false;
        }

        public Guid GlobalId { get; private set; }

        public string Name { get; private set; }

        public LicenceType LicenceType { get; private set; }

        public string SubscriptionPlanId { get; private set; }

        public DateTime ActiveTo { get; private set; } = DateTime.MaxValue;

        public bool HasSubscriptionPlan
        {
            get { return !string.IsNullOrEmpty(SubscriptionPlanId); }
        }

        public bool IsOnlineLicense
        {
            get { return LicenceType == LicenceType.Online; }
        }

        public bool IsOfflineLicense
        {
            get { return LicenceType == LicenceType.Offline; }
        }

        public static PatientPanelInstance FakePatientPanelInstance(string name)
        {
            return new PatientPanelInstance(Guid.NewGuid(), LicenceType.Offline) { Name = name };
        }

        private XElement xModuleIds;
        private ObservableCollection<Module> _modules;

        /// <summary>
        /// The modules licensed to the instance (&lt;ModuleIds&gt;&lt;int IsDemo DistributorId&gt;id&lt;/int&gt;...);
        /// an instance not read from a subscription (home, unspecified) is bound to no licence and has all modules.
        /// </summary>
        public ObservableCollection<Module> Modules
        {
            get
            {
                if (_modules == null)
                {
                    var allModules = Module.AllAvailableModules;
                    _modules = new ObservableCollection<Module>(xModuleIds == null ? allModules :
                        xModuleIds.Elements("int").Select(xId => allModules.FirstOrDefault(m => m.Id == (int)xId && m.IsDemo == ((bool?)xId.Attribute("IsDemo") ?? false)))
                            .Where(m => m != null));
                }
                return _modules;
            }
        }

        /// <summary>
        /// Whether one of the instance's modules brings the therapeutic task and covers the hardware.
        /// </summary>
        public bool CanRun(int therapeuticTaskId, HardwareType hardwareType)
        {
            return Modules.Any(m => m.TherapeuticTasksIds.Contains(therapeuticTaskId) && m.Devices.Any(d => d.Id == hardwareType));
        }

        /// <summary>
        /// The id of the unspecified instance a workout gets when it is planned on the server of the type (online or local)
        /// before the patient chooses where to run it.
        /// </summary>
        public static Guid GetUnspecifiedInstanceId(Evvanor.Common.Server.ServerTypes serverType)
        {
            return serverType == Evvanor.Common.Server.ServerTypes.Online || serverType == Evvanor.Common.Server.ServerTypes.OnlineTR
                ? UnspecifiedOnlineInstance.GlobalId
                : UnspecifiedOfflineInstance.GlobalId;
        }

        /// <summary>
        /// An instance with the data the subscription gives (the screens' design-time data).
        /// </summary>
        public PatientPanelInstance(Guid globalId, string activeHardwareId, string machineName, DateTime activeTo, string subscriptionPlanId, List<Module> modules)
            : this(globalId, LicenceType.Offline)
        {
            ActiveHardwareId = activeHardwareId;
            MachineName = machineName;
            ActiveTo = activeTo;
            SubscriptionPlanId = subscriptionPlanId;
            _modules = new ObservableCollection<Module>(modules);
        }

        /// <summary>The name of the computer the instance is activated on (empty until it is).</summary>
        public string MachineName { get; private set; } = string.Empty;

        /// <summary>The hardware id of the computer the instance is activated on (empty until it is).</summary>
        public string ActiveHardwareId { get; private set; } = string.Empty;

        public bool IsExpired
        {
            get { return ActiveTo < DateTime.Now; }
        }

        public bool IsHomeInstance
        {
            get { return GlobalId == HomeInstance.GlobalId; }
        }

        /// <summary>One of the instances a workout gets before the patient chooses where to run it.</summary>
        public bool IsUnspecifiedInstance
        {
            get { return GlobalId == UnspecifiedOnlineInstance.GlobalId || GlobalId == UnspecifiedOfflineInstance.GlobalId; }
        }

        /// <summary>
        /// The devices the instance's modules cover, each once.
        /// </summary>
        public List<Device> AvailableDevices
        {
            get { return Modules.SelectMany(m => m.Devices).GroupBy(d => d.Id).Select(g => g.First()).ToList(); }
        }

        public bool CanRun(Device device)
        {
            return Modules.Any(m => m.Devices.Any(d => d.Id == device.Id));
        }

        /// <summary>
        /// Whether the instance can run every task of the template on its device.
        /// </summary>
        public bool CanRun(WorkoutTemplate workoutTemplate)
        {
            return workoutTemplate != null && workoutTemplate.Segments.SelectMany(s => s.Tasks).All(t => CanRun(t.Id, t.HardwareType));
        }

        /// <summary>
        /// Whether the instance can run every workout template of the plan.
        /// </summary>
        public bool CanRun(TrainingPlan trainingPlan)
        {
            return trainingPlan != null && trainingPlan.Elements.All(e => CanRun(e.WorkoutTemplate));
        }

        /// <summary>
        /// An instance as the admin's inventory screen edits it: its modules, those awaiting deletion among them.
        /// </summary>
        public PatientPanelInstance(Guid globalId, string endPoint, string machineName, DateTime activeTo, string activeHardwareId, List<Module> modules,
            bool isAwaitingPayment, List<Module> deletedModules, string subscriptionPlanId)
            : this(globalId, activeHardwareId, machineName, activeTo, subscriptionPlanId, modules.Concat(deletedModules ?? new List<Module>()).ToList())
        {
            EndPoint = endPoint;
            IsAwaitingPayment = isAwaitingPayment;
        }

        public string EndPoint { get; private set; }

        /// <summary>Whether an order of the instance awaits payment (its AwaitingPayments hold any).</summary>
        public bool IsAwaitingPayment { get; private set; }

        public int DaysLeft
        {
            get { return ActiveTo == DateTime.MaxValue ? int.MaxValue : (int)(ActiveTo - DateTime.UtcNow).TotalDays; }
        }
    }
}
