using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Distributor : Facility
    {
        public override UserType UserType
        {
            get { return UserType.Distributor; }
        }

        [DataMember]
        public string xInventory { get; set; }
    }
}
