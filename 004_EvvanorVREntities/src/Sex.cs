using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum Sex
    {
        [EnumMember]
        Male = 0,
        [EnumMember]
        Female = 1,
    }
}
