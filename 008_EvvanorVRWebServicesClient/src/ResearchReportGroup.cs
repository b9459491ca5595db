namespace Evvanor.VR.WebServicesClient
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Common.Infrastructure;

	public class ResearchReportGroup : ObservableObject
	{
		private List<ResearchReportPatient> _patients;
		private ResearchReportExecution _parent;
		private string _groupId;

		public ResearchReportGroup(ResearchReportExecution parent, string groupId)
        {
			_patients = new List<ResearchReportPatient>();
			_parent = parent;
			_groupId = groupId;
        }

		public void AddResults(double avgValue, string patientId, long workoutId, long therapeuticTaskTimeStarted)
        {
			var patient = new ResearchReportPatient(this, patientId, avgValue, workoutId, therapeuticTaskTimeStarted);

			_patients.Add(patient);
		}

		#region Properties
		public ResearchReportExecution Parent
        {
			get
            {
				return _parent;
            }
        }

		public string GroupId
        {
			get
            {
				return _groupId;
            }
        }

		public int GroupIndex
        {
			get
            {
				return (int)GroupId[0] - 65;
            }
        }

		public List<ResearchReportPatient> Patients
		{
			get
			{
				return _patients;
			}
		}

		public double AvgResultInGroup
		{
			get
			{
				return Patients.Average(e => e.ResultValue);
			}
		}

		public double AvgResultInGroupRelativelyTo(int indexOfFirstExecution)
        {
			var results = Patients.Select(e => e.GetRelativeResult(indexOfFirstExecution)).Where(e => e != Int32.MinValue);

			if(results.Count() > 0)
            {
				return results.Average();
            }

			// This executions wasn't in main group, returning MinValue to ommit
			return Int32.MinValue;
        }
		#endregion
	}
}
