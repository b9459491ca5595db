/*
 * Records one patient's membership in a research study, stored in the admin's partition with row
 * key "researchMember_{researchId}_{patientId}"; research 12 and patient p1 give
 * "researchMember_12_p1".
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ResearchMemberEntity : TableEntity
    {
        public ResearchMemberEntity() : base()
        { }

        /// <summary>
        /// The underscore after the research id stops the prefix "researchMember_1_" from matching
        /// research 12's rows. Ids are not padded, so lexical key order is not numeric order.
        /// </summary>
        public ResearchMemberEntity(string adminID, string patientId, 
            long researchId, string groupId, string xTasks, string encryptedSharedData, string firstName, string lastName)
          : base(adminID, "researchMember" + "_" + researchId + "_" + patientId)
        {
            PatientId = patientId;
            GroupId = groupId;
            this.xTasks = xTasks;
            EncryptedSharedData = encryptedSharedData;
            FirstName = firstName;
            LastName = lastName;
        }

        public string GroupId { get; set; }
        public string PatientId { get; set; }
        /// <summary>
        /// Assigned planned tasks
        /// </summary>
        public string xTasks { get; set; }

        public string EncryptedSharedData { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
