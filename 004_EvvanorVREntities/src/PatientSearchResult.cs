using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Base of <see cref="Patient"/>, as in the client proxy (008 Server/Patient.cs derives from it):
    /// it holds the patient's members that are neither <see cref="User"/>'s nor the proxy Patient's own.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public abstract class PatientSearchResult : User
    {
        [DataMember]
        public Sex Sex { get; set; }

        [DataMember]
        public DateTime BirthDate { get; set; }
    }
}
