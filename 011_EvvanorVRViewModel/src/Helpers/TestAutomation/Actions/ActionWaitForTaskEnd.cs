/*
 * Waits, in recording mode only, until one therapeutic task of the running workout has finished,
 * then stops the workout. It polls the workout report every 250 ms for the task whose instance id
 * came from the action's XML, and shows an instruction to the user while waiting.
 */
using Evvanor.VR.WebServicesClient._TrainingRoom;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions
{
    public class ActionWaitForTaskEnd : ActionBase, ITestAction
    {
        Guid therapeuticTaskInstanceId;

        public ActionWaitForTaskEnd(XElement xAction, Test parent) : base(xAction, parent)
        {
            therapeuticTaskInstanceId = (Guid)xAction.Attribute("TherapeuticTaskInstanceId");
        }

        public async Task PerformAction()
        {
            // Replaying records needs no live task, so the action does nothing.
            if (Parent.HasRecords)
                return;

            // Running Test in Recording mode - through TR
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("Waiting for Therapeutic Task to be finished. Please follow the task's instructions.", "instruction");

            while (true)
            {
                var workout = GetWorkoutReport();
                var therapeuticTask = workout?.TherapeuticTasks.FirstOrDefault(e => e.TherapeuticTask.InstanceId == therapeuticTaskInstanceId);

                if (therapeuticTask != null)
                {
                    if (therapeuticTask.IsFinished)
                    {
                        // Clears the instruction before stopping the workout.
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("", "instruction");

                        await Parent.StopWorkout();

                        break;
                    }
                }

                await Task.Delay(250);

                // Also stops waiting, without stopping the workout, once the parent test is no
                // longer running.
                if (!Parent.IsRunning)
                    break;
            }
        }
    }
}
