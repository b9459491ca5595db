using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Evvanor.Common.Utility;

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

        public enum TherapistTaskState
        {
            planned,
            overdue,
            finished,
        }

        /// <summary>
        /// The body of the task (xData) as XML: the research task's ResearchId, ExecutionIndex, GroupId, PatientId, WorkoutId,
        /// or the analysis task's TherapeuticTaskTimeStarted, WorkoutId, PatientId.
        /// </summary>
        public XElement XData
        {
            get { return XElement.Parse(xData); }
        }

        public string PatientID
        {
            get { return (string)XData.Attribute("PatientId"); }
        }

        public long ResearchID
        {
            get { return (long?)XData.Attribute("ResearchId") ?? 0; }
        }

        public int ExecutionIndex
        {
            get { return (int?)XData.Attribute("ExecutionIndex") ?? 0; }
        }

        /// <summary>The workout whose therapeutic task an analysis task is about.</summary>
        public long AnalysisWorkoutID
        {
            get { return (long?)XData.Attribute("WorkoutId") ?? 0; }
        }

        /// <summary>The therapeutic task an analysis task is about, by the ticks of its start.</summary>
        public long AnalysisTaskID
        {
            get { return (long?)XData.Attribute("TherapeuticTaskTimeStarted") ?? 0; }
        }

        /// <summary>The day the task is planned for: its id is the ticks of that time.</summary>
        public DateTime DatePlanned
        {
            get { return new DateTime(ID).Date; }
        }

        public TherapistTaskState TaskState
        {
            get
            {
                if (TimeFinished > 0)
                {
                    return TherapistTaskState.finished;
                }

                return !IsAnyDateTask && DatePlanned < DateTime.Today ? TherapistTaskState.overdue : TherapistTaskState.planned;
            }
        }

        /// <summary>The name of the task's patient as the lists show it (set by the screen).</summary>
        public string PatientDisplayedName { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// A sample analysis task planned now, for the screens' design-time data.
        /// </summary>
        public static TherapistTask Fake()
        {
            var now = DateTime.Now.Ticks;
            return new TherapistTask(now, XmlGenerators.GenerateAnalysisTaskBody(now, now, "johndoe5285").ToString(), TaskTypes.TaskAnalisys.ToString(), false, 0);
        }

        /// <summary>
        /// A sample task of the first execution of the research for the patient, for the screens' design-time data.
        /// </summary>
        public static TherapistTask FakeResearchTask(long researchId, string patientId, TaskTypes type)
        {
            return new TherapistTask(DateTime.Now.Ticks, XmlGenerators.GenerateResearchTaskBody(researchId, 0, "A", patientId, 0).ToString(), type.ToString(), false, 0);
        }
    }
}
