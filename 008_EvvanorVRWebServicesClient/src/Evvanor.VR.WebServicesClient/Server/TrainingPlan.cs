using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A training plan: workout templates placed on days of weeks; xSummary and xBody hold it as XML.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class TrainingPlan
    {
        public TrainingPlan()
        {
        }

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
