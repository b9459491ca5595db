using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Producer : User
    {
        public override UserType UserType
        {
            get { return UserType.Producer; }
        }

        [DataMember]
        public string xSubscriptionPlansDatabase { get; set; }

        [DataMember]
        public string xModulesDatabase { get; set; }
    }
}
