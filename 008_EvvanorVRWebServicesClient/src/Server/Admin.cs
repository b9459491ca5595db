using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The institution (clinic) that holds the subscription; its therapists and patients belong to it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Admin : Facility
    {
        [DataMember]
        public string xSubscription { get; set; }

        [DataMember]
        public int HomeSubscriptionDaysLeft { get; set; }

        [DataMember]
        public DateTime FaceRecognitionActiveTo { get; set; }

        [DataMember]
        public DateTime CreditCardValidThru { get; set; }

        [DataMember]
        public DateTime SubscriptionPlanTrialUntil { get; set; }

        [DataMember]
        public string SubscriptionId { get; set; }

        [DataMember]
        public string CustomerId { get; set; }

        [DataMember]
        public long OfflineServerHardwareId { get; set; }

        /// <summary>
        /// The subscription read from xSubscription (the patient-panel instances the admin may run), unless one was set.
        /// </summary>
        [XmlIgnore]
        public Subscription Subscription
        {
            get { return _subscription ?? (string.IsNullOrEmpty(xSubscription) ? new Subscription() : new Subscription(xSubscription)); }
            set { _subscription = value; }
        }

        private Subscription _subscription;

        public static Admin Fake()
        {
            return new Admin
            {
                ID = "admin",
                InstitutionName = "Clinic",
                FirstName = "John",
                LastName = "Doe",
                Address = "Main Street 1",
                City = "Springfield",
                PostalCode = "00000",
                Email = "clinic@example.com"
            };
        }

        /// <summary>
        /// Whether the institution pays by a subscription plan (it has a plan subscription).
        /// </summary>
        public bool IsSubscriptionPlanClient
        {
            get { return !string.IsNullOrEmpty(SubscriptionId); }
        }

        /// <summary>
        /// Whether to remind the institution to extend its plan: the trial of its plan ends within a week.
        /// </summary>
        public bool ShouldBeWarnedAboutSubscriptionPlans
        {
            get { return IsSubscriptionPlanClient && SubscriptionPlanTrialUntil > DateTime.Now && SubscriptionPlanTrialUntil <= DateTime.Now.AddDays(7); }
        }
    }
}
