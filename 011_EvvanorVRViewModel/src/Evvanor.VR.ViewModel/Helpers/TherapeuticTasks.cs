using System.Linq;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Helpers
{
    /// <summary>
    /// Therapeutic tasks the screens treat specially, found in the therapeutic-task database by their name attribute.
    /// </summary>
    public static class TherapeuticTasks
    {
        /// <summary>
        /// The task that starts the recording of a therapy plan (name="StartRecording"); -1 when the database has none.
        /// </summary>
        public static int StartRecording
        {
            get
            {
                var xTask = TherapeuticTask.GetAllTasksFromDatabase().FirstOrDefault(x => (string)x.Attribute("name") == nameof(StartRecording));
                return xTask == null ? -1 : (int)xTask.Attribute("id");
            }
        }
    }
}
