using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A finished workout as sent for analytics. Members as in the client proxy (008 WorkoutAnalytics.cs);
    /// the time the workout was planned is its id.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class WorkoutAnalytics
    {
        public long ID
        {
            get { return TimePlanned; }
        }

        [DataMember]
        public string AdminID { get; set; }

        [DataMember]
        public long TimePlanned { get; set; }

        [DataMember]
        public byte[] xResults { get; set; }

        [DataMember]
        public string xResultsSummary { get; set; }

        [DataMember]
        public byte[] xWorkoutTemplate { get; set; }
    }
}
