/*
 * Pairs one patient with one dementia category so the score view model gets both as a single
 * navigation parameter; Patient is fixed after construction, while the category stays writable.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class DementiaScoreModel
    {
        public DementiaScoreModel(Patient patient, DementiaCategory dementiaCategory)
        {
            Patient = patient;
            DementiaCategory = dementiaCategory;
        }

        public Patient Patient { get;private set; }
        public DementiaCategory DementiaCategory{ get; set; }

    }
}
