/*
 * Wraps a single Research object behind a property that can be read and replaced, so callers can
 * pass the research around as one model.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchManagerModel
    {
        private Research _research;

        public ResearchManagerModel(Research research)
        {
            _research = research;
        }

        #region properties
        public Research Research
        {
            get => _research;
            set => _research = value;
        }
        #endregion
    }
}
