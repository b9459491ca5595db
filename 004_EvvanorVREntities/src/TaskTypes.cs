using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Kind of therapist task. Analysis, Research and Survey keep the numbers of the
    /// client proxy (008 Server/TaskTypes.cs, where 0 is spelled TaskAnalisys).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum TaskTypes
    {
        [EnumMember]
        Analysis = 0,
        [EnumMember]
        Research = 1,
        [EnumMember]
        Survey = 2,
        [EnumMember]
        Initial = 3,
        [EnumMember]
        Followup = 4,
        [EnumMember]
        Daily = 5,
        [EnumMember]
        Therapeutic = 6,
    }
}
