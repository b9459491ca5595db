/*
 * Stores a therapist task in the admin's partition under row key "therapistTask_" plus the task
 * id, and provides static rules about task types. Completion is tracked by TimeFinished, where 0
 * means unfinished. The static helpers decide whether a task type may run on any date and whether
 * it is a patient therapist task. Another helper reads the PatientId attribute from a task's XML.
 */
using Evvanor.VR.Entities;
using System;
using System.Xml.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class TherapistTaskEntity : TableEntity
    {
        public TherapistTaskEntity() : base()
        { }

        public TherapistTaskEntity(string adminID, string therapistID, long taskId, string xData, 
            TaskTypes taskType, bool isAnyDateTask, long timeFinished = 0) 
            : base(adminID, string.Format("therapistTask_{0}", taskId))
        {
            this.xData = xData;
            this.TaskType = taskType.ToString();
            IsAnyDateTask = isAnyDateTask;
            TimeFinished = timeFinished;
            this.ID = taskId;
            this.TherapistId = therapistID;
        }

        /// <summary>
        /// Builds an entity holding only its keys: the string properties are empty rather than
        /// null, and ID is 0.
        /// </summary>
        public TherapistTaskEntity(string adminID, long taskId)
            : base(adminID, string.Format("therapistTask_{0}", taskId))
        {
            TaskType = TherapistId = this.xData = string.Empty;
            ID = 0;
        }

        /// <summary>
        /// Keys and TherapistId are not touched.
        /// </summary>
        public void AssignProperties(TherapistTask therapistTask)
        {
            ID = therapistTask.ID;
            IsAnyDateTask = therapistTask.IsAnyDateTask;
            TimeFinished = therapistTask.TimeFinished;
            TaskType = therapistTask.TaskType.ToString();
            this.xData = therapistTask.xData;
        }

        public TherapistTask ConvertToTherapistTask()
        {
            return new TherapistTask(this.ID, this.xData, this.TaskType, this.IsAnyDateTask, this.TimeFinished);
        }

        public string xData { get; set; }

        public string TaskType { get; set; }

        public bool IsAnyDateTask { get; set; }

        public long TimeFinished { get; set; }

        public long ID { get; set; }

        public string TherapistId { get; set; }

        [IgnoreProperty]
        public bool IsCompleted { get { return TimeFinished > 0; } }

        /// <summary>
        /// Daily, initial, therapeutic and analysis tasks are always any-date. Follow-up and
        /// research tasks are any-date only for execution index 0, so index 2 gives false. Any
        /// other type throws.
        /// </summary>
        public static bool CheckIsAnyDateTask(TaskTypes taskType, int researchExecutionIndex)
        {
            switch (taskType)
            {
                case TaskTypes.Daily:
                case TaskTypes.Initial:
                case TaskTypes.Therapeutic:
                case TaskTypes.Analysis:
                    return true;
                case TaskTypes.Followup:
                case TaskTypes.Research:
                    return researchExecutionIndex == 0;
                default:
                    throw new Exception("Not supported task type");
            }
        }

        public static bool IsPatientTherapistTask(string stringTaskType)
        {
            TaskTypes taskType;
            // A name that does not parse returns false instead of throwing; the parse is
            // case-sensitive.
            if (!Enum.TryParse<TaskTypes>(stringTaskType, out taskType))
                return false;
            return IsPatientTherapistTask(taskType);
        }

        public static bool IsPatientTherapistTask(TaskTypes taskType)
        {
            // Only daily, follow-up and initial tasks count.
            switch (taskType)
            {
                case TaskTypes.Daily:
                case TaskTypes.Followup:
                case TaskTypes.Initial:
                    return true;
            }
            return false;
        }

        public static string GetPatientIdForPatientTherapistTask(string taskxData)
        {
            // The root must carry a PatientId attribute; otherwise Attribute returns null and
            // reading Value throws NullReferenceException.
            return XElement.Parse(taskxData).Attribute("PatientId").Value;
        }
    }
}
