using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Supplier : Facility
    {
        public override UserType UserType
        {
            get { return UserType.Supplier; }
        }

        [DataMember]
        public string xAllowedModules { get; set; }
    }
}
