/*
 * Carries the patient, an optional workout report and a forced-selection value to the workout
 * report view, and exposes flags derived from the report. PatientListAtInit falls back to a
 * one-patient list, and the report-dependent flags treat a missing report as not running and not
 * loading.
 */
using System.Collections.Generic;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class WorkoutReportModel
    {
        public WorkoutReportModel(IPatient patient, WorkoutReport workoutReport, long forceSelection = 0)
        {
            _patient = patient;
            _workoutReport = workoutReport;
            _forceSelection = forceSelection;
        }

        private IPatient _patient;
        public IPatient Patient { get { return _patient; } }

        private IEnumerable<IPatient> _patientListAtInit;

        public IEnumerable<IPatient> PatientListAtInit
        {
            // When unset, each read returns a new single-item list holding only Patient.
            get { return _patientListAtInit ?? new List<IPatient>() { _patient }; }
            set { _patientListAtInit = value; }
        }
        
        private WorkoutReport _workoutReport;
        public WorkoutReport WorkoutReport { get { return _workoutReport; } set { _workoutReport = value; } }

        private long _forceSelection;

        public long ForceSelection
        {
            get { return _forceSelection; }
        }

        public bool IsAnyWorkoutLoaded => WorkoutReport != null;

        public bool IsAnyWorkoutRunning => WorkoutReport?.IsRunning ?? false;
        public bool IsAnyWorkoutLoading => WorkoutReport?.IsLoading ?? false;

        /// <summary>
        /// True when no report is loaded, because the null checks fall through to true, and
        /// otherwise true when the workout is a research workout or its template is a dementia
        /// template.
        /// </summary>
        public bool BlockTTF => (WorkoutReport?.Workout.IsResearchWorkout ?? true) || (WorkoutReport?.Workout.WorkoutTemplate.IsDementiaTemplate ?? true);
    }
}
