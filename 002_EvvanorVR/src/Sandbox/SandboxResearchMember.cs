/*
 * Wraps a ResearchMember, exposes its group and task XML, and copies first and last names over
 * from a Patient. Assigned task IDs are read from xTasks as the numeric values of the root's
 * direct Task children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxResearchMember : SandboxObjectContainer<ResearchMember>
    {
        public SandboxResearchMember(ResearchMember researchMember)
        {
            SetContent(researchMember);
        }

        public string PatientId => _content.PatientId;

        public string GroupId
        {
            get => _content.GroupId;
            set => _content.GroupId = value;
        }

        public string xTasks
        {
            get => _content.xTasks;
            set => _content.xTasks = value;
        }

        public void AssignSharedProperties(Patient patient)
        {
            _content.FirstName = patient.FirstName;
            _content.LastName = patient.LastName;
        }

        public List<long> GetAssignedTasksIds()
        {
            return GetAssignedTasksIds(_content);
        }

        public static List<long> GetAssignedTasksIds(ResearchMember member)
        {
            // A null or empty xTasks means no tasks. Otherwise a root holding
            // <Task>5</Task><Task>9</Task> yields [5, 9], and a non-numeric Task value makes
            // Convert.ToInt64 throw.
            if (string.IsNullOrEmpty(member.xTasks)) return new List<long>();

            return XElement.Parse(member.xTasks).Elements("Task").Select(t => t.Value)
                .Select(id => Convert.ToInt64(id)).ToList();
        }

        protected override ResearchMember CopyObject(ResearchMember objectToCopy)
        {
            return Serialization.FromString<ResearchMember>(Serialization.SerializeToString(objectToCopy));
        }
    }
}
