/*
 * Wraps a WorkoutTemplate together with admin and therapist owner IDs. Copying first copies the
 * parent template, if there is one, passes that copy or null to Clone, and then restores the
 * source Id on the result.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxWorkoutTemplate : SandboxObjectContainer<WorkoutTemplate>
    {
        public string AdminId { get; set; }
        public string TherapistId { get; set; }

        public SandboxWorkoutTemplate(WorkoutTemplate template)
        {
            SetContent(template);
        }

        public SandboxWorkoutTemplate(WorkoutTemplate template, int id)
        {
            SetContent(template);
            _content.Id = id;
        }

        public int Id => _content.Id;

        protected override WorkoutTemplate CopyObject(WorkoutTemplate objectToCopy)
        {
            var parentCopy = objectToCopy.Parent?.Copy();
            var newContent = objectToCopy.Clone(parentCopy);
            newContent.Id = objectToCopy.Id;
            return newContent;
        }
    }
}
