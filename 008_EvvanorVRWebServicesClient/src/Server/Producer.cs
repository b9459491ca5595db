using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The producer, who keeps the database of subscription plans and supplies the suppliers.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Producer : User
    {
        [DataMember]
        public string xSubscriptionPlansDatabase { get; set; }

        [DataMember]
        public string xModulesDatabase { get; set; }
    }
}
