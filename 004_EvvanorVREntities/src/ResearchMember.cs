using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A patient taking part in a research, in one of its groups, with the ids of the tasks planned for the patient.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class ResearchMember
    {
        public ResearchMember(string patientId, string groupId, string xTasks, string encryptedSharedData, string firstName, string lastName)
        {
            PatientId = patientId;
            GroupId = groupId;
            this.xTasks = xTasks;
            EncryptedSharedData = encryptedSharedData;
            FirstName = firstName;
            LastName = lastName;
        }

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
    }
}
