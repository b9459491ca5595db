using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A workout planned for a patient, with its results once done. The time it was planned is its id.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Workout
    {
        /// <summary>
        /// For the XML serializer the server's error log writes the workouts of a failed commit with.
        /// </summary>
        public Workout()
        {
        }

        public Workout(long timePlanned, string xWorkoutTemplate, Guid patientPanelInstanceId, string adminID, string therapistID, string preplayDurationString = null)
        {
            TimePlanned = timePlanned;
            this.xWorkoutTemplate = xWorkoutTemplate;
            PatientPanelInstanceId = patientPanelInstanceId;
            AdminID = adminID;
            TherapistID = therapistID;
            PreplayDurationString = preplayDurationString;
        }

        public long ID
        {
            get { return TimePlanned; }
        }

        [DataMember]
        public long TimePlanned { get; set; }

        [DataMember]
        public long TimeFinished { get; set; }

        [DataMember]
        public string AdminID { get; set; }

        [DataMember]
        public string TherapistID { get; set; }

        [DataMember]
        public Guid PatientPanelInstanceId { get; set; }

        [DataMember]
        public string PreplayDurationString { get; set; }

        [DataMember]
        public string xWorkoutTemplate { get; set; }

        [DataMember]
        public string xResultsSummary { get; set; }

        [DataMember]
        public string xResults { get; set; }

        [DataMember]
        public string xMetadata { get; set; }
    }
}
