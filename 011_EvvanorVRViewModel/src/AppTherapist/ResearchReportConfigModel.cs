/*
 * Read-only holder of a report category, its research and the config the user clicked.
 * ResearchReportCategoryViewModel builds it with a clone of its category and passes it as the
 * navigation parameter to the config view.
 */
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public class ResearchReportConfigModel
	{
		#region fields

		private Research _research;
		private ResearchReportCategory _reportCategory;

		private ResearchReportConfig _selectedConfig;

		#endregion



		#region ctors

		public ResearchReportConfigModel(ResearchReportCategory reportCategory, Research research, ResearchReportConfig selectedConfig)
		{
			_reportCategory = reportCategory;
			_research = research;
			_selectedConfig = selectedConfig;
		}

		#endregion


		#region props

		public Research Research
		{
			get { return _research; }
		}

		public ResearchReportCategory ReportCategory
		{
			get { return _reportCategory; }
		}

		public ResearchReportConfig SelectedConfig
		{
			get { return _selectedConfig; }
		}

		#endregion
	}
}
