/*
 * Holds the list of light patient records to choose from and the one currently picked.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.Models
{
    public class PatientSelectorModel
    {
        public PatientLight Patient { get; set; }
        public ObservableCollection<PatientLight> PatientsToChooseFrom { get; set; }
    }
}
