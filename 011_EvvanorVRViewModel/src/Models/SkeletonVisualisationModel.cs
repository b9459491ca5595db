/*
 * Holds one skeleton data sample together with the patient it belongs to, both read-only after
 * construction.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class SkeletonVisualisationModel
    {
        public SkeletonVisualisationModel(SkeletonData skeletonData, IPatient patient)
        {
            Skeleton = skeletonData;
            Patient = patient;
        }

        public SkeletonData Skeleton { get; }
        public IPatient Patient { get; }
    }
}
