/*
 * Holds one research, one report category, one selected report execution and an integer index as a
 * single value passed around together; the constructor is the only place these are set and the
 * read-only properties return them unchanged.
 */
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchReportExecutionModel
    {
        private Research _research;

        private ResearchReportCategory _reportCategory;

        private ResearchReportExecution _selectedExecution;

        private int _indexOfRelativeExecution;


        /// <summary>
        /// Arguments are stored as given, with no null checks, so any property may return null.
        /// </summary>
        public ResearchReportExecutionModel(ResearchReportCategory reportCategory, Research research, ResearchReportExecution selectedExecution, int indexOfRelativeExecution)
        {
            _reportCategory = reportCategory;
            _research = research;
            _selectedExecution = selectedExecution;
            _indexOfRelativeExecution = indexOfRelativeExecution;
        }

        public Research Research
        {
            get { return _research; }

        }

        public ResearchReportCategory ReportCategory
        {
            get { return _reportCategory; }

        }

        public ResearchReportExecution SelectedExecution
        {
            get { return _selectedExecution; }

        }

        /// <summary>
        /// The index is neither validated nor range-checked here.
        /// </summary>
        public int IndexOfRelativeExecution
        {
            get { return _indexOfRelativeExecution; }

        }
    }
}
