using System;
using System.IO;
using Evvanor.Common.DataComparer;
using Evvanor.Tests.Common;
using Evvanor.VR.ViewModel.Helpers.TestAutomation;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// A recorded test run and its reference, at the paths the test player's TestRunPathProvider gives them,
    /// checked by its ReferenceDataVerifier and compared by the 001 TestPlayerComparer as ActionAskQuestion.RunComparer does.
    /// </summary>
    public class TestPlayerRunTests : IDisposable
    {
        private const TestFiles RecordedData = TestFiles.Controller | TestFiles.Statistics | TestFiles.Scene;

        private readonly TestRunPathProvider paths = new TestRunPathProvider("evvanor-test-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            foreach (var path in paths.GetPaths(RecordedData | TestFiles.Device | TestFiles.Image | TestFiles.ImageDiff, true))
            {
                File.Delete(path);
            }

            foreach (var path in paths.GetPaths(RecordedData, false))
            {
                File.Delete(path);
            }
        }

        private void Record(bool isReference, bool reversedStatistics)
        {
            TestPlayerComparerTests.Frames(30, true).Save(paths.GetControllerPath(isReference));
            TestPlayerComparerTests.Frames(30, false).Save(paths.GetScenePath(isReference));
            TestPlayerComparerTests.Statistics(reversedStatistics).Save(paths.GetStatsPath(isReference));
        }

        [Fact]
        public void ReplayedRunIsComparedWithItsReference()
        {
            Record(true, false);
            Record(false, false);

            var verifier = new ReferenceDataVerifier();
            Assert.True(verifier.Verify(paths, TestFiles.Controller, null));
            var comparer = new TestPlayerComparer();
            Assert.True(comparer.Compare(paths, RecordedData));
            Assert.False(comparer.Report.IsFailed);

            Record(false, true);
            comparer = new TestPlayerComparer();
            Assert.False(comparer.Compare(paths, RecordedData));
        }

        [Fact]
        public void MissingReferenceRecordingFailsTheVerifier()
        {
            var verifier = new ReferenceDataVerifier();

            Assert.False(verifier.Verify(paths, TestFiles.Controller, null));
            Assert.True(verifier.Report.IsFailed);
        }
    }
}
