/*
 * Holds one execution of a report config, with its results split into groups by group id and
 * averaged across those groups.
 */
namespace Evvanor.VR.WebServicesClient
{
    using System.Collections.Generic;
    using System.Linq;

	using Common.Infrastructure;

	public class ResearchReportExecution : ObservableObject
	{
		private List<ResearchReportGroup> _groups;
		private ResearchReportConfig _parent;
		private int _executionIndex;

		public ResearchReportExecution(ResearchReportConfig parent, int executionIndex)
        {
			_groups = new List<ResearchReportGroup>();
			_parent = parent;
			_executionIndex = executionIndex;
        }

		public void AddResults(double avgValue, string groupId, string patientId, long workoutId, long therapeuticTaskTimeStarted)
        {
			// Groups are created on first use of a groupId and kept in arrival order. Each call
			// adds one new patient entry to that group.
			ResearchReportGroup group = _groups.FirstOrDefault(e => e.GroupId == groupId);
			if(group == null)
            {
				group = new ResearchReportGroup(this, groupId);
				_groups.Add(group);
            }

			group.AddResults(avgValue, patientId, workoutId, therapeuticTaskTimeStarted);
        }

		#region Properties

		public ResearchReportConfig Parent
        {
			get
            {
				return _parent;
            }
        }

		public int ExecutionIndex
        {
			get
            {
				return _executionIndex;
            }
        }

		public List<ResearchReportGroup> Groups
        {
			get
            {
				return _groups;
            }
        }

		public double AvgResultInExecution
        {
			get
            {
				// This is the mean of the group means, not of all patients. Group A with one
				// result of 2 and group B with results 4 and 4 give 3, not 3.33. No groups throws.
				return Groups.Average(e => e.AvgResultInGroup);
            }
        }

		public double AvgResultInExececutionRelativelyTo(int indexOfFirstExecution)
        {
			// Groups without a usable relative result return Int32.MinValue and are left out. If
			// every group does, the result is Int32.MinValue.
			return ResearchReportGroup.AverageOmittingMissing(Groups.Select(e => e.AvgResultInGroupRelativelyTo(indexOfFirstExecution)));
        }

		#endregion
	}
}
