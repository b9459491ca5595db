/*
 * Pairs a research group with the ID of the research it belongs to. The group manager view model
 * reads the group name and this ID to query members and to add or remove patients.
 */
using Evvanor.VR.WebServicesClient;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchGroupManagerModel
    {
        private ResearchGroup _group;
        private long _researchID;

        public ResearchGroupManagerModel(ResearchGroup group, long researchID)
        {
            _group = group;
            _researchID = researchID;
        }
        public ResearchGroup Group
        {
            get { return _group; }
            set { _group = value; }
        }
        public long ResearchID
        {
            get { return _researchID; }
            set { _researchID = value; }
        }
    }
}
