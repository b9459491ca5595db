/*
 * Shared by the caller and the group selector: the caller sets Research, and the selector's finish
 * command writes SelectedGroup back.
 */
using Evvanor.Common.Services;
using Evvanor.VR.WebServicesClient;
using Research = Evvanor.VR.WebServicesClient.Server.Research;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchGroupSelectorModel
    {
        public Research Research { get; set; }
        public ResearchGroup SelectedGroup { get; set; }
        public ResearchGroupSelectorModel()
        {
        }
    }
}
