using System;
using System.IO;
using Evvanor.Common.DataComparer;
using Evvanor.VR.ViewModel.Helpers.TestAutomation;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The test player's ReferenceDataVerifier at the paths its TestRunPathProvider gives (the comparison of a replayed
    /// run goes through TestPlayerViewModelTests).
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

        [Fact]
        public void MissingReferenceRecordingFailsTheVerifier()
        {
            var verifier = new ReferenceDataVerifier();

            Assert.False(verifier.Verify(paths, TestFiles.Controller, null));
            Assert.True(verifier.Report.IsFailed);
        }
    }
}
