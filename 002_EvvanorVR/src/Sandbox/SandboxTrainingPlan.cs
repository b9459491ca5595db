/*
 * Wraps a TrainingPlan together with owner IDs for an admin and a therapist.
 */
namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxTrainingPlan : SandboxObjectContainer<WebServicesClient.Server.TrainingPlan>
    {
        public string AdminId { get; set; }
        public string TherapistId { get; set; }

        public SandboxTrainingPlan(WebServicesClient.Server.TrainingPlan trainingPlan)
        {
            SetContent(trainingPlan);
        }

        public SandboxTrainingPlan(WebServicesClient.Server.TrainingPlan trainingPlan, int id)
        {
            SetContent(trainingPlan);
            _content.ID = id;
        }

        public int ID => _content.ID;


        protected override WebServicesClient.Server.TrainingPlan CopyObject(WebServicesClient.Server.TrainingPlan objectToCopy)
        {
            // The ID is set from the source after Clone, so a copy always keeps its source's ID.
            // The id-taking constructor then overrides it on the stored copy.
            var newContent = objectToCopy.Clone();
            newContent.ID = objectToCopy.ID;
            return newContent;
        }
    }
}
