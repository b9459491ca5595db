using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// The results of one execution of a research by one patient.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class ResearchWorkoutSummary
    {
        public ResearchWorkoutSummary(byte[] xResultsSummary, int executionIndex, string groupId, string patientId, int deviationFromPlan)
        {
            this.xResultsSummary = xResultsSummary;
            ExecutionIndex = executionIndex;
            GroupId = groupId;
            PatientId = patientId;
            DeviationFromPlan = deviationFromPlan;
        }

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
