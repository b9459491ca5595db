using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A research: its workout template, groups and planned executions, each kept as an XML string.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Research
    {
        public Research(long id, string name, string description, string xWorkoutTemplate, string xGroups, string xExecutions, bool isArchived)
        {
            ID = id;
            Name = name;
            Description = description;
            this.xWorkoutTemplate = xWorkoutTemplate;
            this.xGroups = xGroups;
            this.xExecutions = xExecutions;
            IsArchived = isArchived;
        }

        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string xWorkoutTemplate { get; set; }

        [DataMember]
        public string xGroups { get; set; }

        [DataMember]
        public string xExecutions { get; set; }

        [DataMember]
        public bool IsArchived { get; set; }
    }
}
