/*
 * Common base for test actions, built from an XML action element. The constructor resolves the
 * training-room service, reads the action type and replaces the element with its definition from
 * the test's Context when the element carries an Id. Derived actions use the protected helpers to
 * find the patient, the nearest preceding workout request and the workout report for the current
 * run.
 */
using Evvanor.Common;
using Evvanor.Common.TestAutomation;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using System.Linq;
using System.Xml.Linq;
using _TrainingRoom = Evvanor.VR.WebServicesClient._TrainingRoom;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions
{
    public abstract class ActionBase
    {
        protected readonly ITrainingRoomService trainingRoomService;

        public ActionBase(XElement xAction, Test parent)
        {
            trainingRoomService = InstanceFactory.GetInstance<ITrainingRoomService>();

            // The type comes from the element as written, before any Context lookup; an Id that is
            // absent becomes an empty string.
            Type = StaticHelpers.ParseEnum<ActionTypes>((string)xAction.Attribute("Type"));
            this.xAction = GetActionDetailsFromContext(xAction);
            Id = xAction.Attribute("Id") != null ? (string)xAction.Attribute("Id") : "";
            Parent = parent;
        }

        public XElement xAction { get; private set; }

        public ActionTypes Type { get; private set; }

        public string Id { get; private set; }

        public Test Parent { get; private set; }

        public XElement GetActionDetailsFromContext(XElement xAction)
        {
            var id = (string)xAction.Attribute("Id");
            if (!string.IsNullOrEmpty(id))
            {
                // The Context element sits on the grandparent of the action. Single throws when no
                // Context action, or more than one, has this Id.
                return xAction.Parent.Parent.Element("Context").Elements("Action").Single(e => (string)e.Attribute("Id") == id);
            }

            return xAction;
        }

        /// <summary>
        /// Returns null when there is no patient, no preceding workout request or no matching
        /// report. Only reports that started after the test began are considered, and the last of
        /// them is taken.
        /// </summary>
        protected WorkoutReport GetWorkoutReport()
        {
            long workoutId;
            WorkoutReport workoutReport = null;
            var patient = GetPatient();
            if (patient != null)
            {
                var actionWorkout = GetActionWorkoutRequest();
                if (actionWorkout != null)
                {
                    workoutId = actionWorkout.Workout.TimePlanned;
                    workoutReport = patient.WorkoutReports.LastOrDefault(report => report.WorkoutId == workoutId && report.WorkoutTimeStarted > Parent.TestStartedTimeStamp);
                }
            }

            return workoutReport;
        }

        protected _TrainingRoom.PatientLive GetPatient()
        {
            return trainingRoomService.TrainingRoom.FindPatient(Test.PatientId);
        }

        /// <summary>
        /// Searches backwards from this action's own position, including it, and returns the
        /// nearest RequestWorkout action or null. First throws if this instance is not in
        /// Parent.Actions.
        /// </summary>
        protected ActionRequestWorkout GetActionWorkoutRequest()
        {
            ActionRequestWorkout actionWorkout = null;
            var actionContext = Parent.Actions.First(e => ReferenceEquals(e, this));
            for (var i = Parent.Actions.IndexOf(actionContext); i >= 0; i--)
            {
                if (Parent.Actions[i].Type == ActionTypes.RequestWorkout)
                {
                    actionWorkout = Parent.Actions[i] as ActionRequestWorkout;
                    break;
                }
            }

            return actionWorkout;
        }
    }
}
