using System.Linq;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// Ids of therapeutic tasks the screens name, found in the therapeutic-task database by the task's name attribute
    /// (&lt;TherapeuticTask id name="RiseFromChair" ...&gt;); -1 when the database has no such task.
    /// </summary>
    public static class TherapeuticTaskKeys
    {
        public static int RiseFromChair => Find(nameof(RiseFromChair));

        public static int OneLegStanding => Find(nameof(OneLegStanding));

        internal static int Find(string name)
        {
            var xTask = TherapeuticTask.GetAllTasksFromDatabase().FirstOrDefault(x => (string)x.Attribute("name") == name);
            return xTask == null ? -1 : (int)xTask.Attribute("id");
        }
    }
}

namespace Evvanor.VR.ViewModel.Helpers
{
    /// <summary>
    /// Therapeutic tasks the workout template screen treats specially (see TherapeuticTaskKeys).
    /// </summary>
    public static class TherapeuticTasks
    {
        /// <summary>
        /// The task that starts the recording of a therapy plan.
        /// </summary>
        public static int StartRecording => TherapeuticTaskKeys.Find(nameof(StartRecording));
    }
}
