/*
 * Bundles a patient, a workout report, one selected therapeutic task and its statistic for a small
 * chart card, and works out whether the card can show live data. Live preview needs the selected
 * task to be the latest task of a workout that is still running.
 */
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using _TrainingRoom = Evvanor.VR.WebServicesClient._TrainingRoom;
using System.Linq;


namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class DetailedSmallChartModel
    {
        private IPatient _patient;
        private WorkoutReport _workoutReport;
        private _TrainingRoom.TherapeuticTaskResults _selectedTherapeuticTask;
        private Statistic _statistic;
        private bool _isWorkoutInterupted;

        public DetailedSmallChartModel(IPatient patient, WorkoutReport workoutReport, _TrainingRoom.TherapeuticTaskResults selectedTherapeuticTask, Statistic statistic)
        {
            _patient = patient;
            _workoutReport = workoutReport;
            _statistic = statistic;
            _selectedTherapeuticTask = selectedTherapeuticTask;
        }

        public IPatient Patient
        {
            get
            {
                return _patient;
            }
        }

        public WorkoutReport WorkoutReport
        {
            get
            {
                return _workoutReport;
            }
            set
            {
                _workoutReport = value;
            }
        }

        public Statistic Statistic
        {
            get
            {
                return _statistic;
            }
        }

        public _TrainingRoom.TherapeuticTaskResults SelectedTherapeuticTask
        {
            get
            {
                return _selectedTherapeuticTask;
            }
        }

        public bool IsECG
        {
            get 
            { 
                return Statistic.IsECG;
            }
        }

        public bool IsLivePreviewAvailable
        {
            get
            {                
                // Tasks are matched by start time: the selected task counts as current only if it
                // started at the same moment as the last task in the report. An empty task list
                // gives false before Last() is reached.
                return WorkoutReport.TherapeuticTasks.Any() && WorkoutReport.TherapeuticTasks.Last().TaskTimeStarted == _selectedTherapeuticTask.TaskTimeStarted && IsWorkoutRunning;                
            }
        }

        /// <summary>
        /// Setting false marks the workout as interrupted. Setting true only clears that mark, so a
        /// finished workout still reads as not running.
        /// </summary>
        public bool IsWorkoutRunning
        {
            get
            {
                return (!WorkoutReport.Workout.IsFinished && !_isWorkoutInterupted);
            }
            set
            {
                _isWorkoutInterupted = !value;
            }
        }
    }
}
