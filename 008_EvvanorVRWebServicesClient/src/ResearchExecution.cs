/*
 * Observable pairing of a workout template name with the day of its next workout, where a next day
 * of 0 marks the last execution.
 */
using Evvanor.Common.Infrastructure;

namespace Evvanor.VR.WebServicesClient
{
	public class ResearchExecution : ObservableObject
	{
		int _nextWorkoutDay;

		public string WorkoutTemplateName { get; set; }

		public bool IsLastExecution => _nextWorkoutDay == 0;

		public int NextWorkoutDay
		{
			get
			{
				return _nextWorkoutDay;
			}
			set
			{
				// Raises both notifications because IsLastExecution is computed from this field
				// and has no setter of its own.
				_nextWorkoutDay = value;
				RaisePropertyChanged(nameof(NextWorkoutDay));
				RaisePropertyChanged(nameof(IsLastExecution));
			}
		}

		public ResearchExecution(string WorkoutTemplateName, int NextWorokutDay)
		{
			this.WorkoutTemplateName = WorkoutTemplateName;
			// Writes the field directly, so construction raises no property change.
			_nextWorkoutDay = NextWorokutDay;
		}
	}
}
