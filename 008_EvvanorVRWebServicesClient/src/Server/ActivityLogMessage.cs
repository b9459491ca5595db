using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// One entry of the activity log: who did what, with which parameters, when.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class ActivityLogMessage
    {
        [DataMember]
        public UserType Performer { get; set; }

        [DataMember]
        public string UserID { get; set; }

        [DataMember]
        public string ActionType { get; set; }

        [DataMember]
        public string ActionParameters { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }
}
