/*
 * Bundles a workout segment, the patient panel instance to use, a player count and optional
 * patient results. The segment, instance and player count are fixed at construction, while
 * PatientResults and CanceledEdit can change afterwards.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class WorkoutSegmentCreatorModel
    {
        private WorkoutSegment _segment = null;
        private PatientPanelInstance _instanceToBeUsed = null;
        private int _numberOfPlayers;

        private List<ReportCategory> _patientResults;

        public WorkoutSegmentCreatorModel(WorkoutSegment segment, PatientPanelInstance instanceToBeUsed,
            int numberOfPlayers = 1, List<ReportCategory> patientResults = null)            
        {
            this._segment = segment;
            this._instanceToBeUsed = instanceToBeUsed;
            this._numberOfPlayers = numberOfPlayers;
            this._patientResults = patientResults;
        }

        public bool CanceledEdit { get; set; }

        public WorkoutSegment Segment { get => _segment; }
        public PatientPanelInstance InstanceToBeUsed { get => _instanceToBeUsed; }
        public int NumberOfPlayers { get => _numberOfPlayers; }
        public List<ReportCategory> PatientResults
        {
            get { return _patientResults; }
            set { _patientResults = value; }
        }
    }
}
