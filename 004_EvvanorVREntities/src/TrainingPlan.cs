using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class TrainingPlan
    {
        public TrainingPlan(int id, string xSummary, string xBody)
        {
            ID = id;
            this.xSummary = xSummary;
            this.xBody = xBody;
        }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string xSummary { get; set; }

        [DataMember]
        public string xBody { get; set; }
    }
}
