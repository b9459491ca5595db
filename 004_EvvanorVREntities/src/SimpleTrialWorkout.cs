using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A workout done in the simple trial, on a computer identified by its hardware id.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class SimpleTrialWorkout
    {
        [DataMember]
        public string ComputerHardwareId { get; set; }

        [DataMember]
        public long TimeStamp { get; set; }

        [DataMember]
        public string WorkoutTemplateName { get; set; }

        [DataMember]
        public int Completeness { get; set; }

        [DataMember]
        public int AvgAccuracy { get; set; }
    }
}
