using Evvanor.Common.DataComparer;

namespace Evvanor.Common.TestAutomation
{
    /// <summary>
    /// What a test of each purpose has the patient panel record and compares with its reference recordings.
    /// </summary>
    public static class TestPurpose
    {
        public static TestFiles GetReportElements(TestPurposes purpose)
        {
            switch (purpose)
            {
                case TestPurposes.Manual:
                    return TestFiles.None;
                case TestPurposes.Visual:
                    return TestFiles.Image | TestFiles.ImageDiff;
                case TestPurposes.Statistics_DeviceDependent:
                case TestPurposes.Statistics_DeviceIndependent:
                    return TestFiles.Controller | TestFiles.Scene | TestFiles.Statistics;
                case TestPurposes.ImagesAndDataWithoutDiff:
                    return TestFiles.Controller | TestFiles.Scene | TestFiles.Statistics | TestFiles.Image;
                default:
                    return TestFiles.Controller | TestFiles.Scene | TestFiles.Statistics | TestFiles.Image | TestFiles.ImageDiff;
            }
        }
    }
}
