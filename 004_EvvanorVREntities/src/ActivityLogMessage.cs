using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// One entry of the activity log: who did what, when.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class ActivityLogMessage
    {
        public ActivityLogMessage(UserType performer, string userID, ActivityLogMessageType type, string parameters)
        {
            Performer = performer;
            UserID = userID;
            ActionType = type.ToString();
            ActionParameters = parameters;
            Date = DateTime.UtcNow;
        }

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
