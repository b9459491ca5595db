using System.IO;

namespace Evvanor.Common
{
    /// <summary>
    /// Sample workout results, workout templates and statistic resources (XML), embedded in this assembly from the
    /// CommonResources folder, one file per name.
    /// </summary>
    public static class CommonResources
    {
        public static string sampleWorkoutResults => Read(nameof(sampleWorkoutResults));
        public static string sampleWorkoutResults1 => Read(nameof(sampleWorkoutResults1));
        public static string sampleWorkoutResults2 => Read(nameof(sampleWorkoutResults2));
        public static string sampleWorkoutResults3 => Read(nameof(sampleWorkoutResults3));
        public static string sampleWorkoutResults3a => Read(nameof(sampleWorkoutResults3a));
        public static string sampleWorkoutTemplate3 => Read(nameof(sampleWorkoutTemplate3));

        public static string singleTaskWorkoutResults_2024_05_21_zgredek => Read(nameof(singleTaskWorkoutResults_2024_05_21_zgredek));
        public static string singleTaskWorkoutTemplate_2024_05_21_zgredek => Read(nameof(singleTaskWorkoutTemplate_2024_05_21_zgredek));

        public static string resourceRombergStatisticType1 => Read(nameof(resourceRombergStatisticType1));
        public static string resourceRombergStatisticType2 => Read(nameof(resourceRombergStatisticType2));
        public static string resourceRombergStatisticType3 => Read(nameof(resourceRombergStatisticType3));
        public static string resourceRombergStatisticType4 => Read(nameof(resourceRombergStatisticType4));
        public static string resourceStabilityTestStatisticType11 => Read(nameof(resourceStabilityTestStatisticType11));
        public static string resourceStabilityTestStatisticType12 => Read(nameof(resourceStabilityTestStatisticType12));
        public static string resourcesStepsTestStatisticType14_2017_04_24_pp => Read(nameof(resourcesStepsTestStatisticType14_2017_04_24_pp));
        public static string resourcesStepsTestStatisticType15_2017_04_24_pp => Read(nameof(resourcesStepsTestStatisticType15_2017_04_24_pp));
        public static string resourcesECGStatisticType24_2020_02_17_johcar6566 => Read(nameof(resourcesECGStatisticType24_2020_02_17_johcar6566));
        public static string resourcesECGStatisticType25_2020_02_17_johcar6566 => Read(nameof(resourcesECGStatisticType25_2020_02_17_johcar6566));
        public static string ECGWorkout_2020_02_17_johcar6566 => Read(nameof(ECGWorkout_2020_02_17_johcar6566));
        public static string ECGWorkoutResults_2020_02_17_johcar6566 => Read(nameof(ECGWorkoutResults_2020_02_17_johcar6566));

        private static string Read(string name)
        {
            using (var stream = typeof(CommonResources).Assembly.GetManifestResourceStream("Evvanor.Common.CommonResources." + name + ".xml"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        // The sample workout of 2020-02-21 (a template and its results, shown with a patient's history) is not in the
        // repository: the sample pair 3 stands in for it.
        public static string sampleWorkoutTemplate_2020_02_21_isaasi1982 => sampleWorkoutTemplate3;
        public static string sampleWorkoutResults_2020_02_21_isaasi1982 => sampleWorkoutResults3;
    }
}
