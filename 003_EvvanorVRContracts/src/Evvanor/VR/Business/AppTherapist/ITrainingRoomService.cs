using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.AppTherapist
{
    /// <summary>
    /// The training room: the VR patient panels of the admin's subscription found on the network, the patients
    /// logged in to them and their live workouts, and the requests the therapist sends to them.
    /// </summary>
    public interface ITrainingRoomService
    {
        TrainingRoom TrainingRoom { get; }

        int TimeoutTimeInSeconds { get; set; }

        event EventHandler PatientPanelInstanceDetected;

        event EventHandler PatientPanelInstanceLost;

        event EventHandler PatientLoggedIn;

        event EventHandler PatientLoggedOut;

        event EventHandler WorkoutReceived;

        event EventHandler PatientStatisticsReceived;

        event EventHandler PatientPanelButtonsRecived;

        void Start();

        void RefreshSubscription();

        Task<bool> IsInstanceAccessible(PatientPanelInstance patientPanelInstance, string patientId);

        Task ForcedLogin(string patientId, Guid patientPanelInstanceId, CancellationToken cancellationToken);

        Task ForcedLogout(Guid patientPanelInstanceId);

        Task<bool> LoginAndStartWorkout(string patientId, Guid patientPanelInstanceId, CancellationToken cancellationToken, Workout workout, long? researchId = null, int? researchExecutionIndex = null);

        Task SendWorkoutRequestToTrainingRoom(Workout workout, Guid patientPanelInstanceId, IEnumerable<string> patientIds);

        Task SendPreplayDurationChangeRequestToTrainingRoom(Workout workout, Guid patientPanelInstanceId, IEnumerable<string> patientIds, PreplayDurationPreset preset);

        Task SendStopWorkoutToTrainingRoom(long workoutId, Guid patientPanelInstanceId);

        Task SendPauseWorkoutRequestToTrainingRoom(Guid patientPanelInstanceId, long workoutId, bool pause);

        Task SendStopPreplayToTrainingRoom(Guid patientPanelInstanceId, string patientId);

        Task SendJumpToNextTherapeuticTaskToTrainingRoom(Guid patientPanelInstanceId, string patientId);

        Task SendJumpToPrevTherapeuticTaskToTrainingRoom(Guid patientPanelInstanceId, string patientId);

        Task SendJumpToTherapeuticTaskToTrainingRoom(Guid patientPanelInstanceId, string patientId, Guid therapeuticTaskInstanceId);

        Task SendActionButtonRequestToTrainingRoom(Guid patientPanelInstanceId, string buttonName);

        Task SendResetDeviceRequestToTrainingRoom(Guid patientPanelInstanceId);

        Task SendToggleFullscreenRequestToTrainingRoom(Guid patientPanelInstanceId);

        Task SendVideoStreamRequestToTrainingRoom(Guid patientPanelInstanceId);

        Task SendStopVideoStreamRequestToTrainingRoom(Guid patientPanelInstanceId);

        Task SendShutdownRequestToTrainingrRoom(Guid patientPanelInstanceId);
    }
}
