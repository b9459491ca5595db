using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class WorkoutTemplate
    {
        public WorkoutTemplate(int id, string xBody)
        {
            Id = id;
            this.xBody = xBody;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string xBody { get; set; }
    }
}
