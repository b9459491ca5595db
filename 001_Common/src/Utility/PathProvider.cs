using System;
using System.IO;
using Evvanor.VR.Shared;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Paths of the data the panels ship with: the XML databases, dictionaries, legal texts and the images
    /// of the patient panel, all under the Resources folder beside the program.
    /// </summary>
    public static class PathProvider
    {
        public static string ResourcesPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        public static string PatientPanelResourcesPath => Path.Combine(ResourcesPath, "PatientPanel");

        public static string DatabasesPath => Path.Combine(ResourcesPath, "Databases");

        public static string TherapeuticTasksDatabasePath => Path.Combine(DatabasesPath, "TherapeuticTasks.xml");

        public static string ControlModeDatabasePath => Path.Combine(DatabasesPath, "ControlModes.xml");

        public static string StatisticsDatabasePath => Path.Combine(DatabasesPath, "Statistics.xml");

        public static string DevicesDatabasePath => Path.Combine(DatabasesPath, "Devices.xml");

        public static string DictionaryPath => Path.Combine(ResourcesPath, "Dictionary.xml");

        public static string FormalTextsPath => Path.Combine(ResourcesPath, "FormalTexts.xml");

        public static string TermsOfUsePath => Path.Combine(ResourcesPath, "TermsOfUse.xml");

        public static string PrivacyPolicyPath => Path.Combine(ResourcesPath, "PrivacyPolicy.xml");

        public static string GetEmptyImgPath()
        {
            return Path.Combine(PatientPanelResourcesPath, "Img", "empty.png");
        }

        public static string GetTherapeuticTaskLogoPath(int therapeuticTaskId)
        {
            return Path.Combine(PatientPanelResourcesPath, "Img", "TherapeuticTasks", therapeuticTaskId + ".png");
        }

        public static string GetControlModeLogoPath(int controlModeId, Variants variant)
        {
            return Path.Combine(PatientPanelResourcesPath, "Img", "ControlModes", variant.ToString(), controlModeId + ".png");
        }

        public static string GetCategoryLogoPath(int categoryId)
        {
            return Path.Combine(PatientPanelResourcesPath, "Img", "Categories", categoryId + ".png");
        }

        public static string BrochuresDictionaryPath => Path.Combine(ResourcesPath, "BrochuresDictionary.xml");

        /// <summary>
        /// The path of a brochure's XML description (its sections and pages), relative to the brochures folder of the resources.
        /// </summary>
        public static string GetXmlBrochurePath(string fileName)
        {
            return Path.Combine(ResourcesPath, "Brochures", fileName);
        }
    }
}
