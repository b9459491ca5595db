using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "TaskTypes", Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    [Flags]
    public enum TaskTypes
    {
        [EnumMember]
        TaskAnalisys = 0,
        [EnumMember]
        Research = 1,
        [EnumMember]
        Survey = 2,

        RESEARCH = Research,
    }
}
