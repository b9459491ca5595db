using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Therapist : User
    {
        public override UserType UserType
        {
            get { return UserType.Therapist; }
        }

        [DataMember]
        public string AdminID { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }
    }
}
