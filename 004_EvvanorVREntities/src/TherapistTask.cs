using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A task for the therapist; its id is the time it was created and its kind is the name of a <see cref="TaskTypes"/> member.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class TherapistTask
    {
        public TherapistTask(long id, string xData, string taskType, bool isAnyDateTask, long timeFinished)
        {
            ID = id;
            this.xData = xData;
            TaskType = taskType;
            IsAnyDateTask = isAnyDateTask;
            TimeFinished = timeFinished;
        }

        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public string xData { get; set; }

        [DataMember]
        public string TaskType { get; set; }

        [DataMember]
        public bool IsAnyDateTask { get; set; }

        [DataMember]
        public long TimeFinished { get; set; }
    }
}
