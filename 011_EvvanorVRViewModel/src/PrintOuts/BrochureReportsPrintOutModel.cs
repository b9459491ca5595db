using Evvanor.Common.Utility;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// The page of a module brochure showing sample reports of one therapeutic task (print-outs of a recorded workout).
    /// </summary>
    public class BrochureReportsPrintOutModel : IBrochurePagePrintOutModel
    {
        public BrochureReportsPrintOutModel(string taskName, int taskID, string taskCategory, List<BasePrintOutModel> reports, int pageNumber, string translatedText)
        {
            TaskName = taskName;
            TaskID = taskID;
            TaskCategory = taskCategory;
            Reports = reports;
            PageNumber = pageNumber;
            ReportsText = translatedText;
        }

        public string TaskName { get; }
        public int TaskID { get; }
        public string TaskLogoPath => PathProvider.GetTherapeuticTaskLogoPath(TaskID);
        public string TaskCategory { get; }
        public List<BasePrintOutModel> Reports { get; }

        /// <summary>
        /// The heading of the reports in the brochure's language.
        /// </summary>
        public string ReportsText { get; }

        public int PageNumber { get; set; }
    }
}
