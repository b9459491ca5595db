using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// The page of a module brochure describing one therapeutic task: its name, category, the description for the patient,
    /// its control modes on the module's hardware, its adjustable parameters and objectives, with the headings translated.
    /// </summary>
    public class BrochureTaskPrintOutModel : IBrochurePagePrintOutModel
    {
        public BrochureTaskPrintOutModel(string taskName, int taskID, string taskCategory, string categoryDescription, string patientDescription,
            List<ControlMode> controlModes, string hardwareID, List<string> parameters, List<string> objectives, int? pageNumber, string[] translatedTexts)
        {
            TaskName = taskName;
            TaskID = taskID;
            TaskCategory = taskCategory;
            CategoryDescription = categoryDescription;
            PatientDescription = patientDescription;
            ControlModes = controlModes;
            HardwareID = hardwareID;
            Parameters = parameters;
            Objectives = objectives;
            PageNumber = pageNumber ?? 0;
            TranslatedTexts = translatedTexts;
        }

        public string TaskName { get; }
        public int TaskID { get; }
        public string TaskLogoPath => PathProvider.GetTherapeuticTaskLogoPath(TaskID);
        public string TaskCategory { get; }
        public string CategoryDescription { get; }
        public string PatientDescription { get; }
        public List<ControlMode> ControlModes { get; }
        public string HardwareID { get; }
        public List<string> Parameters { get; }
        public List<string> Objectives { get; }

        /// <summary>
        /// The headings: control modes, description for patient, objectives, adjustments, reports.
        /// </summary>
        public string[] TranslatedTexts { get; }

        public int PageNumber { get; set; }
    }
}
