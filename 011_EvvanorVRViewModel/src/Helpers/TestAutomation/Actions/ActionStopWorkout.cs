using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.Contracts.AppTherapist;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions
{
    public class ActionStopWorkout : ActionBase, ITestAction
    {
        readonly ITherapistService therapistService;

        public ActionStopWorkout(XElement xAction, Test parent) : base(xAction, parent)
        {
            therapistService = InstanceFactory.GetInstance<ITherapistService>();
        }

        public async Task PerformAction()
        {
            // Need to make sure if, workout is not running, that we don't send stop when already stopped
            PatientLive p = GetPatient();
            // A null patient or a patient with no workout reports skips the stop, as does a
            // workout that is no longer running.
            var lastWorkout = p?.WorkoutReports.LastOrDefault();
            if (lastWorkout != null && lastWorkout.IsRunning)
            {
                int oldTimeoutInSeconds = trainingRoomService.TimeoutTimeInSeconds;
                // However, even if it is running, due to rubbish TR, it still might not work
                // So, it needs at least 60 seconds
                // Because attempt to send stop to ended completed workout will fail with timeotu exception
                // There is nothing we can specify to force TR to reattempt
                trainingRoomService.TimeoutTimeInSeconds = 60;
                await trainingRoomService.SendStopWorkoutToTrainingRoom(lastWorkout.WorkoutId, Test.PatientPanelInstanceId);
                // Put back the earlier timeout, because the training room service is shared with
                // later actions that expect their own value.
                trainingRoomService.TimeoutTimeInSeconds = oldTimeoutInSeconds;
            }
        }
    }
}
