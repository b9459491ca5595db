using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A research: a workout template run by groups of patients in executions (xGroups, xExecutions hold them as XML).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Research
    {
        private string _xGroups;
        private string _xExecutions;
        private ObservableCollection<ResearchGroup> _researchGroups;
        private ObservableCollection<ResearchExecution> _researchExecutions;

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

        /// <summary>
        /// The groups as XML: &lt;groups&gt;&lt;group name description/&gt;...&lt;/groups&gt;; once ResearchGroups is read, written from it.
        /// </summary>
        [DataMember]
        public string xGroups
        {
            get { return _researchGroups == null ? _xGroups : new XElement("groups", _researchGroups.Select(g => new XElement("group", new XAttribute("name", g.Name ?? ""), new XAttribute("description", g.Description ?? "")))).ToString(); }
            set { _xGroups = value; _researchGroups = null; }
        }

        /// <summary>
        /// The executions as XML: &lt;executions&gt;&lt;execution workoutTemplateName nextWorkoutDay/&gt;...&lt;/executions&gt;
        /// (nextWorkoutDay: days to the next execution, 0 for the last); once ResearchExecutions is read, written from it.
        /// </summary>
        [DataMember]
        public string xExecutions
        {
            get { return _researchExecutions == null ? _xExecutions : new XElement("executions", _researchExecutions.Select(e => new XElement("execution", new XAttribute("workoutTemplateName", e.WorkoutTemplateName ?? ""), new XAttribute("nextWorkoutDay", e.NextWorkoutDay)))).ToString(); }
            set { _xExecutions = value; _researchExecutions = null; }
        }

        [DataMember]
        public bool IsArchived { get; set; }

        /// <summary>
        /// The groups of the research, read from xGroups; changes to them are what xGroups holds from then on.
        /// </summary>
        public ObservableCollection<ResearchGroup> ResearchGroups
        {
            get
            {
                return _researchGroups ?? (_researchGroups = new ObservableCollection<ResearchGroup>(string.IsNullOrEmpty(_xGroups) ? new List<ResearchGroup>() :
                    XElement.Parse(_xGroups).Elements("group").Select(g => new ResearchGroup((string)g.Attribute("name"), (string)g.Attribute("description")))));
            }
            set { _researchGroups = value; }
        }

        public Research Copy()
        {
            return (Research)MemberwiseClone();
        }

        /// <summary>
        /// A research being designed (no id from the server yet) with its groups, executions and workout template.
        /// </summary>
        public Research(string name, string xGroups, string xExecutions, long id, string xWorkoutTemplate)
        {
            Name = name;
            this.xGroups = xGroups;
            this.xExecutions = xExecutions;
            ID = id;
            this.xWorkoutTemplate = xWorkoutTemplate;
        }

        /// <summary>
        /// The executions of the research, read from xExecutions; changes to them are what xExecutions holds from then on.
        /// </summary>
        public ObservableCollection<ResearchExecution> ResearchExecutions
        {
            get
            {
                return _researchExecutions ?? (_researchExecutions = new ObservableCollection<ResearchExecution>(string.IsNullOrEmpty(_xExecutions) ? new List<ResearchExecution>() :
                    XElement.Parse(_xExecutions).Elements("execution").Select(e => new ResearchExecution((string)e.Attribute("workoutTemplateName"), (int?)e.Attribute("nextWorkoutDay") ?? 0))));
            }
            set { _researchExecutions = value; }
        }

        public int ExecutionsCount
        {
            get { return ResearchExecutions.Count; }
        }

        public int GroupsCount
        {
            get { return ResearchGroups.Count; }
        }

        /// <summary>
        /// The name of the research's workout template.
        /// </summary>
        public string WorkoutTemplateName
        {
            get { return string.IsNullOrEmpty(xWorkoutTemplate) ? string.Empty : (string)XElement.Parse(xWorkoutTemplate).Attribute("Name") ?? string.Empty; }
        }

        /// <summary>
        /// The preplay the research's workouts start with, kept as the PreplayDuration attribute of its workout template.
        /// </summary>
        public PreplayDurationPreset PreplayDuration
        {
            get
            {
                return string.IsNullOrEmpty(xWorkoutTemplate) ? PreplayDurationPreset.None :
                    StaticHelpers.ParseEnum((string)XElement.Parse(xWorkoutTemplate).Attribute("PreplayDuration"), PreplayDurationPreset.None);
            }
        }

        /// <summary>
        /// Whether the research is kept by the local (offline) server, whose research ids go up to 10001.
        /// </summary>
        public bool IsLocal
        {
            get { return ID <= 10001; }
        }

        public bool IsSelected { get; set; }
    }
}
