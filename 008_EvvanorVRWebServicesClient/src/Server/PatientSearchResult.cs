using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A patient as a search finds it: the user fields with sex and birth date.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public abstract class PatientSearchResult : User
    {
        [DataMember]
        public Sex Sex { get; set; }

        [DataMember]
        public DateTime BirthDate { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public enum Sex
    {
        [EnumMember]
        Male = 0,
        [EnumMember]
        Female = 1,
    }
}
