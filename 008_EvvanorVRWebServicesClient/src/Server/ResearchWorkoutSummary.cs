using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The results summary of one research execution of one patient.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class ResearchWorkoutSummary
    {
        [DataMember]
        public byte[] xResultsSummary { get; set; }

        [DataMember]
        public int ExecutionIndex { get; set; }

        [DataMember]
        public string GroupId { get; set; }

        [DataMember]
        public string PatientId { get; set; }

        [DataMember]
        public int DeviationFromPlan { get; set; }
    }
}
