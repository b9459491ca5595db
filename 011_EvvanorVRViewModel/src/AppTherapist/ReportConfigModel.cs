/*
 * Holds the three values a report configuration step works on: a report category, a patient and a
 * selected config. The constructor sets them once, and the read-only properties only return them.
 */
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportConfigModel
    {
        private Patient _patient = null;

        private IReportCategory _reportCategory = null;

        private Config _selectedConfig = null;

        public ReportConfigModel(IReportCategory reportCategory, Patient patient, Config selectedConfig)
        {
            _reportCategory = reportCategory;
            _patient = patient;
            _selectedConfig = selectedConfig;
        }

        public Patient Patient { get => _patient;}
        public IReportCategory ReportCategory { get => _reportCategory;}
        public Config SelectedConfig { get => _selectedConfig;}
    }
}
