using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A research: a workout template run by groups of patients in executions (xGroups, xExecutions hold them as XML).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Research
    {
        public Research()
        {
        }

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

        /// <summary>
        /// The groups of the research, read from xGroups: &lt;Groups&gt;&lt;Group Name Description/&gt;...&lt;/Groups&gt;.
        /// </summary>
        public List<ResearchGroup> ResearchGroups
        {
            get
            {
                return string.IsNullOrEmpty(xGroups) ? new List<ResearchGroup>() :
                    XElement.Parse(xGroups).Elements("Group").Select(g => new ResearchGroup((string)g.Attribute("Name"), (string)g.Attribute("Description"))).ToList();
            }
        }

        public Research Copy()
        {
            return (Research)MemberwiseClone();
        }
    }
}
