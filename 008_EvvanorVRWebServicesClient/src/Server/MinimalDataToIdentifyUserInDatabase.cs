using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// What the server needs to find a user: kind, login and the id of the superior (the admin of a therapist or patient).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class MinimalDataToIdentifyUserInDatabase
    {
        [DataMember]
        public UserType UserType { get; set; }

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string SuperiorID { get; set; }
    }
}
