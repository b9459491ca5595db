/*
 * Holds a new workout name and description as plain strings.
 */
namespace Evvanor.VR.ViewModel.Models
{
    public class WorkoutRenameModel
    {
        public string WorkoutName { get; set; }
        public string WorkoutDescription { get; set; }
    }
}
