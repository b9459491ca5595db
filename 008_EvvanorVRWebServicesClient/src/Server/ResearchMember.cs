using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The members the server's ResearchMember sends: the patient, its group, its tasks and its encrypted names.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public partial class ResearchMember
    {
        [DataMember]
        public string PatientId { get; set; }

        [DataMember]
        public string GroupId { get; set; }

        [DataMember]
        public string xTasks { get; set; }

        [DataMember]
        public string EncryptedSharedData { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>Whether the member was added in the group manager and is not yet on the server.</summary>
        public bool IsNewlyAdded { get; set; }
    }
}
