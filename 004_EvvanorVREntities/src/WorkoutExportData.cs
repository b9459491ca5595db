using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A completed workout together with the patient who did it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class WorkoutExportData
    {
        public WorkoutExportData(Workout workout, string patientID)
        {
            Workout = workout;
            PatientID = patientID;
        }

        [DataMember]
        public Workout Workout { get; set; }

        [DataMember]
        public string PatientID { get; set; }
    }
}
