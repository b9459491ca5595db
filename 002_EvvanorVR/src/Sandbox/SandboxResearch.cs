/*
 * Wraps a Research and keeps two lists beside it, one of member wrappers and one of
 * workout-summary wrappers. These lists live only on the wrapper and are not part of the copied
 * Research. Both lists are created empty on first read, and again after being set to null, so
 * callers can add to them without a null check.
 */
using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxResearch : SandboxObjectContainer<Research>
    {
        private List<SandboxResearchMember> _researchMembers;
        private List<SandboxResearchWorkoutSummary> _researchWorkoutSummaries;

        public SandboxResearch(Research research)
        {
            SetContent(research);
        }

        public SandboxResearch(Research research, long id)
        {
            SetContent(research);
            // The given id replaces whatever ID the passed research carried, on the stored copy
            // only.
            _content.ID = id;
        }

        public List<SandboxResearchMember> ResearchMembers
        {
            get => _researchMembers ?? (_researchMembers = new List<SandboxResearchMember>());
            set => _researchMembers = value;
        }

        public List<SandboxResearchWorkoutSummary> ResearchWorkoutSummaries
        {
            get
            {
                if (_researchWorkoutSummaries == null) _researchWorkoutSummaries = new List<SandboxResearchWorkoutSummary>();
                return _researchWorkoutSummaries;
            }
            set => _researchWorkoutSummaries = value;
        }

        public long ID => _content.ID;

        public bool IsArchived
        {
            get => _content.IsArchived;
            set => _content.IsArchived = value;
        }

        public string xExecutions => _content.xExecutions;

        /// <summary>
        /// Built fresh on each read, so changing the returned list does not rename any group.
        /// </summary>
        public List<string> ResearchGroupsNames =>
            _content.ResearchGroups.Select(r => r.Name).ToList();

        protected override Research CopyObject(Research objectToCopy)
        {
            return objectToCopy.Copy();
        }
    }
}
