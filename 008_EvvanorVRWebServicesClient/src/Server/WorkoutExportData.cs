using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A completed workout with the id of its patient, as the data export gets it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class WorkoutExportData
    {
        [DataMember]
        public Workout Workout { get; set; }

        [DataMember]
        public string PatientID { get; set; }
    }
}
