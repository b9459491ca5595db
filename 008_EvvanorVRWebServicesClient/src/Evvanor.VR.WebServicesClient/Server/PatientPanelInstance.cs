using System;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A licensed installation of the patient panel, as the admin's subscription lists it:
    /// &lt;PatientPanelInstance GlobalId Name LicenceType SubscriptionPlanId ActiveTo&gt;.
    /// </summary>
    public class PatientPanelInstance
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
            ActiveTo = (DateTime?)xPatientPanelInstance.Attribute("ActiveTo");
        }

        public Guid GlobalId { get; private set; }

        public string Name { get; private set; }

        public LicenceType LicenceType { get; private set; }

        public string SubscriptionPlanId { get; private set; }

        public DateTime? ActiveTo { get; private set; }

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

    }
}
