using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A task a therapist sets a patient (an analysis, a survey, a follow-up ...); xData holds its content.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class TherapistTask
    {
        public TherapistTask()
        {
        }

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

        public TaskTypes Type
        {
            get { return (TaskTypes)Enum.Parse(typeof(TaskTypes), TaskType); }
        }
    }
}
