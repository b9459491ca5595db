using System.Configuration;

namespace Evvanor.VR.Shared
{
    /// <summary>
    /// The web survey patients fill in (a research's survey results task sends them to it).
    /// </summary>
    public static class Survey
    {
        /// <summary>
        /// The survey's address for the patient: the program's settings file gives it (appSettings SurveyAddress, {0} standing for the patient's id).
        /// </summary>
        public static string GetAddress(string patientId)
        {
            return string.Format(ConfigurationManager.AppSettings["SurveyAddress"] ?? string.Empty, patientId);
        }
    }
}
