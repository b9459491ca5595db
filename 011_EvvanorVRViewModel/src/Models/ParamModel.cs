/*
 * Pairs a parameter with a flag saying whether it may be modified.
 */
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.Models
{
    public class ParamModel
    {
        public bool IsModificationsAllowed { get; set; }

        public IParam Parameter { get; set; }

    }
}
