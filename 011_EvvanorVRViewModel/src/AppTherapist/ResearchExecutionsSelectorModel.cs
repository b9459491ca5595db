/*
 * Holds one research and the list of research workout summaries that the caller passed in, and
 * exposes both read-only. It also carries an output list of summaries that starts null and changes
 * only when a caller assigns it through the OutputList setter, so readers must handle null until
 * then.
 */
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchExecutionsSelectorModel
    {
        ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchWorkoutSummary> _inputList;
        ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchWorkoutSummary> _outputList;
        Evvanor.VR.WebServicesClient.Server.Research _research;

        public ResearchExecutionsSelectorModel(Evvanor.VR.WebServicesClient.Server.Research research, ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchWorkoutSummary> inputList)
        {
            this._inputList = inputList;
            this._research = research;
        }

        public ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchWorkoutSummary> InputList
        {
            get { return _inputList; }
        }

        public ObservableCollection<Evvanor.VR.WebServicesClient.Server.ResearchWorkoutSummary> OutputList
        {
            get { return _outputList; }
            set { _outputList = value; }
        }

        public Evvanor.VR.WebServicesClient.Server.Research Research
        {
            get { return _research; }
        }
    }
}
