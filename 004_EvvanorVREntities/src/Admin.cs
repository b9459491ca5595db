using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Admin : Facility
    {
        public override UserType UserType
        {
            get { return UserType.Admin; }
        }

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
    }
}
