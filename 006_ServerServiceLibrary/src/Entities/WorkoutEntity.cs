/*
 * Stores a patient's workout as a table row, partitioned by patient ID with the planned time as
 * the row key. It converts the row to a Workout or to an XML string. AssignProperties copies the
 * scalar fields and text payloads from a Workout, and ConvertToWorkout rebuilds one from them.
 */
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Xml.Linq;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class WorkoutEntity : TableEntity
    {
        #region Constructors

        public WorkoutEntity()
        {
        }

        public WorkoutEntity(string patientId, Workout workout)
        {
            PartitionKey = patientId;
            // The row key is TimePlanned as unpadded decimal text, so 123 gives "123"; it must be
            // unique for each patient.
            RowKey = workout.TimePlanned.ToString();
            AssignProperties(workout);
        }

        #endregion  //Constructors

        #region Methods
        public void AssignProperties(Workout workout)
        {
            AdminID = workout.AdminID;
            TimePlanned = workout.TimePlanned;
            PatientPanelInstanceId = workout.PatientPanelInstanceId;
            TherapistID = workout.TherapistID;
            TimeFinished = workout.TimeFinished;
            PreplayDurationString = workout.PreplayDurationString;

            xWorkoutTemplate = workout.xWorkoutTemplate;
            xResultsSummary = workout.xResultsSummary;
            xMetadata = workout.xMetadata;
        }

        public Workout ConvertToWorkout()
        {
            return new Workout(TimePlanned, xWorkoutTemplate, PatientPanelInstanceId, AdminID, TherapistID, PreplayDurationString)
            {
                TimeFinished = TimeFinished,
                xResultsSummary = xResultsSummary,
                xWorkoutTemplate = xWorkoutTemplate,
                xMetadata = xMetadata,
            };
        }

        public string Serialize()
        {
            #region Create element from partial xml
            // XElement skips null content, so a TimeFinished of 0 or a null PreplayDurationString
            // leaves no attribute. AdminID and TherapistID must not be null, because XAttribute
            // rejects a null value.
            XElement xmlPartial = new XElement(
                "workout",
                new XAttribute("Id", TimePlanned),
                new XAttribute("PatientPanelInstanceId", PatientPanelInstanceId),
                new XAttribute("AdminID", AdminID),
                new XAttribute("TherapistID", TherapistID),
                TimeFinished == 0 ? null : new XAttribute("TimeFinished", TimeFinished),
                PreplayDurationString == null ? null : new XAttribute("PreplayDuration", PreplayDurationString)
                );
            // The element text becomes the placeholder {0}, giving a string like <workout Id="5"
            // ...>{0}</workout> for string.Format to fill.
            xmlPartial.SetValue("{0}");
            #endregion  //Create element from partial xml

            // The template, results summary and metadata are joined and inserted unescaped, so
            // they appear as raw markup inside the element; a null part adds nothing.
            return string.Format
            (
                xmlPartial.ToString(),
                xWorkoutTemplate
                + xResultsSummary
                + xMetadata
            );
        }
        #endregion  //Methods

        #region Properties

        #region PartitionKey and RowKey substitute

        public long TimePlanned { get; set; }
        public long TimeCommited { get; set; }

        public string AdminID { get; set; }
        public string TherapistID { get; set; }

        public string PreplayDurationString { get; set; }
        public Guid PatientPanelInstanceId { get; set; }

        #endregion  //PartitionKey and RowKey substitute

        public long TimeFinished { get; set; }
        public string xWorkoutTemplate { get; set; }
        public string xMetadata { get; set; }
        public byte[] xResults { get; set; }
        public string xResultsSummary { get; set; }
        public string xResultsPoints { get; set; }
        public byte[] xAggregateReport { get; set; }

        #endregion  //Properties
    }
}
