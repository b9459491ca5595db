using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "LicenceType", Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities.Entities.Trade")]
    [Flags]
    public enum LicenceType
    {
        [EnumMember]
        Offline = 0,
        [EnumMember]
        Online = 1,
        [EnumMember]
        Unlimited = 2,

        // The offline licence under the name the screens give it.
        Local = Offline,

        // The time-limited licence of the admin brochure's sample order.
        A5_License = Online,
    }
}
