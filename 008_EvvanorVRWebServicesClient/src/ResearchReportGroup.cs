/*
 * Collects the per-patient results of one group within one execution and averages them, either
 * directly or as percentage changes from a base execution. AverageOmittingMissing is shared with
 * the execution and config levels, which use Int32.MinValue as the marker for a missing result.
 */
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
			// Every call appends, so a patient added twice appears twice and counts twice in the
			// averages.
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
				// Subtracts 65, the code of 'A', from the first character: "A" gives 0 and "C"
				// gives 2. An empty GroupId throws.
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
				// Groups created by ResearchReportExecution.AddResults get a patient at once,
				// which keeps this Average from seeing an empty list.
				return Patients.Average(e => e.ResultValue);
			}
		}

		public double AvgResultInGroupRelativelyTo(int indexOfFirstExecution)
        {
			return AverageOmittingMissing(Patients.Select(e => e.GetRelativeResult(indexOfFirstExecution)));
        }

		/// <summary>The average of the results that are there; MinValue, which the averages above omit, when none is.</summary>
		internal static double AverageOmittingMissing(IEnumerable<double> results)
		{
			// Example: 10, Int32.MinValue and 20 give 15, while input made only of Int32.MinValue
			// gives Int32.MinValue.
			var found = results.Where(e => e != Int32.MinValue).ToList();

			// This executions wasn't in main group, returning MinValue to ommit
			return found.Count > 0 ? found.Average() : Int32.MinValue;
		}
		#endregion
	}
}
