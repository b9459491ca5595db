/*
 * Stores one result for one patient in one group and execution, with its workout id and start
 * time. It can express that result as a percentage change against the same patient's result in a
 * base execution of the same config. Int32.MinValue is returned when there is nothing to compare
 * with, and the averaging code drops it.
 */
namespace Evvanor.VR.WebServicesClient
{
	using System;
	using System.Linq;

	using Common.Infrastructure;

	public class ResearchReportPatient : ObservableObject
	{
		private ResearchReportGroup _parent;
		private string _patientId;
		private double _resultValue;
		private long _workoutId;
		private long _therapeuticTaskTimeStarted;

		public ResearchReportPatient(ResearchReportGroup parent, string patientId, double resultValue, long workoutId, long therapeuticTaskTimeStarted)
        {
			_parent = parent;
			_patientId = patientId;
			_resultValue = resultValue;
			_workoutId = workoutId;
			_therapeuticTaskTimeStarted = therapeuticTaskTimeStarted;
        }

		#region Properties

		public ResearchReportGroup Parent
        {
			get
            {
				return _parent;
            }
        }

		public string PatientId
        {
			get
            {
				return _patientId;
            }
        }

		public double ResultValue
        {
			get
            {
				return _resultValue;
            }
        }

		public long WorkoutId
        {
			get
            {
				return _workoutId;
            }
        }

		public long TherapeuticTaskTimeStarted
        {
			get
            {
				return _therapeuticTaskTimeStarted;
            }
        }

		#endregion

		/// <summary>
		/// Climbs from group to execution to config to reach the config's executions. The patient
		/// is searched across all groups of the base execution, and the first entry with the same
		/// PatientId is used.
		/// </summary>
		public double GetRelativeResult(int indexOfFirstExecution)
        {
			// Group belongs to an execution of a config, so we look up the first execution of that config by index
			var previousExecution = Parent.Parent.Parent.Executions.FirstOrDefault(e => e.ExecutionIndex == indexOfFirstExecution);
			
			if(previousExecution == null)
            {
				return Int32.MinValue;
            }

			var previousExecutionResult = previousExecution.Groups.SelectMany(e => e.Patients).FirstOrDefault(e => e.PatientId == PatientId);

			// If execution wasn't in our main group, we should skip it
			if (previousExecutionResult == null)
            {
				return Int32.MinValue;
            }

			double resultInPrevExecution = previousExecutionResult.ResultValue;
			// Percentage change rounded to two decimals: a base of 40 and a current value of 50
			// give 25, and a current value of 30 gives -25. A base of 0 gives infinity or NaN,
			// since this is double division.
			double result = Math.Round(((_resultValue - resultInPrevExecution) / resultInPrevExecution) * 100, 2);
			return result;
		}
	}
}
