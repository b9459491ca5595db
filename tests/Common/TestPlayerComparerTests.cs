using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.DataComparer;
using Xunit;

namespace Evvanor.Tests.Common
{
    public class TestPlayerComparerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "evvanor-run-" + Guid.NewGuid());

        public TestPlayerComparerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private class RunPaths : ITestPlayerComparerPathProvider
        {
            private readonly string folder;

            public RunPaths(string folder)
            {
                this.folder = folder;
            }

            private string Get(string name, bool isReference) => Path.Combine(folder, (isReference ? "reference-" : "replay-") + name);

            public string GetControllerPath(bool isReference) => Get("controller.xml", isReference);
            public string GetStatsPath(bool isReference) => Get("statistics.xml", isReference);
            public string GetScenePath(bool isReference) => Get("scene.xml", isReference);
            public string GetImagePath(bool isReference) => Get("image.png", isReference);
            public string GetDiffImagePath() => Path.Combine(folder, "diff.png");
        }

        private static string F(double value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Frames every 1000/fps ms for 3 s, with one float item following a sine.
        /// </summary>
        internal static XElement Frames(double fps, bool controller)
        {
            var frameLength = 1000 / fps;
            var count = (int)(3000 / frameLength);
            var root = new XElement("root", Enumerable.Range(0, count).Select(i =>
                new XElement("frame", new XAttribute("T", F(1000 + i * frameLength)), controller ? new XAttribute("Available", "true") : null,
                    new XElement("item", new XAttribute("Name", "handX"), new XAttribute("Type", "float"), F(Math.Sin(i / 5.0))))));
            root.Add(new XElement("timeFinished", F(1000 + count * frameLength)));
            if (controller)
            {
                root.Add(new XAttribute("targetFPS", "30"));
            }

            return root;
        }

        internal static XElement Statistics(bool reversed)
        {
            var started = new DateTime(2026, 1, 1).Ticks;
            var values = Enumerable.Range(0, 20).Select(i => 10.0 + i).ToList();
            if (reversed)
            {
                values.Reverse();
            }

            return new XElement("root", new XAttribute("TimeStarted", started),
                new XElement("statistic", new XAttribute("CategoryId", (int)Evvanor.VR.Shared.StatisticCategories.Balance), new XAttribute("Type", "1"),
                    values.Select((v, i) => new XElement("i", new XAttribute("t", started + TimeSpan.FromMilliseconds(100 * i).Ticks), new XAttribute("v", F(v))))));
        }

        private void Record(bool isReference, double controllerFps, bool reversedStatistics)
        {
            var paths = new RunPaths(folder);
            Frames(controllerFps, true).Save(paths.GetControllerPath(isReference));
            Frames(30, false).Save(paths.GetScenePath(isReference));
            Statistics(reversedStatistics).Save(paths.GetStatsPath(isReference));
        }

        private const TestFiles RecordedData = TestFiles.Controller | TestFiles.Statistics | TestFiles.Scene;

        [Fact]
        public void ReplayEqualToItsReferencePasses()
        {
            Record(true, 30, false);
            Record(false, 30, false);
            var comparer = new TestPlayerComparer();

            Assert.True(comparer.Compare(new RunPaths(folder), RecordedData));
            Assert.False(comparer.Report.IsFailed);
            Assert.Contains(comparer.Report.Components, c => c.Description.StartsWith("Report for handX"));
        }

        [Fact]
        public void ReplayWithOtherStatisticValuesFailsWithAReport()
        {
            Record(true, 30, false);
            Record(false, 30, true);
            var comparer = new TestPlayerComparer();

            Assert.False(comparer.Compare(new RunPaths(folder), RecordedData));
            Assert.True(comparer.Report.IsFailed);
            Assert.Contains(comparer.Report.Components, c => c.Status == ReportComponentStatus.Failed && c.Description.StartsWith("Equal by correlation: False"));
        }

        [Fact]
        public void ReplayBelowTheDeclaredFrameRateFails()
        {
            Record(true, 30, false);
            Record(false, 15, false);
            var comparer = new TestPlayerComparer();

            Assert.False(comparer.Compare(new RunPaths(folder), TestFiles.Controller));
            Assert.Contains(comparer.Report.Components, c => c.Description == "Declared fps achieved: False" && c.Status == ReportComponentStatus.Failed);
        }
    }
}
