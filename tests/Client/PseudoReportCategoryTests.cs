using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;

namespace Evvanor.Tests.Client
{
    /// <summary>
    /// The pseudo categories of the report categories screen: the results of one therapeutic task (found by name in
    /// the therapeutic-task database) taken from the task points category.
    /// </summary>
    public class PseudoReportCategoryTests
    {
        public PseudoReportCategoryTests()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<TherapeuticTasks><TherapeuticTask id=\"12\" name=\"BalloonPop\" type=\"Game\" /><TherapeuticTask id=\"13\" name=\"CirclingGame\" type=\"Game\" /></TherapeuticTasks>"),
                InstanceFactoryElements.TherapeuticTasks.ToString());
        }

        [Fact]
        public void A_pseudo_category_keeps_the_points_of_its_task_only_and_one_without_results_of_its_task_has_none()
        {
            var points = ReportCategory.CreateReportCategories(new ObservableCollection<byte[]> { Summary(1, 40, 70) })
                .Single(c => c.Type == TtBasedPseudoReportCategory.GetParentType(PseudoCategories.PcsBalloonPop));

            var balloonPop = new TtBasedPseudoReportCategory(points, PseudoCategories.PcsBalloonPop, ReportCategoryVisualStates.Enabled);
            var upAndDown = new TtBasedPseudoReportCategory(points, PseudoCategories.PcsUpAndDown, ReportCategoryVisualStates.Enabled);

            Assert.Equal(new double[] { 40 }, balloonPop.StatisticTypes.Single().GetAllScoreComponents().Select(p => p.Y));
            Assert.Equal(12, Assert.Single(balloonPop.AllConfigs).TherapeuticTaskId);
            Assert.Equal(ReportCategoryVisualStates.Enabled, balloonPop.VisualState);
            Assert.False(upAndDown.IsAnyResultExists);
            Assert.Equal(2, points.StatisticTypes.Single().GetAllScoreComponents().Count);
        }

        /// <summary>A workout's summary with the points of two tasks (12 and 13) in the task points category.</summary>
        private static byte[] Summary(long workoutId, double pointsOf12, double pointsOf13)
        {
            long time = DateTime.Today.AddDays(-2).Ticks;
            return CompressionUtility.Zip(new XElement("Summary", new XAttribute("workoutId", workoutId),
                new XElement("CAT_" + (int)StatisticCategories.CAT_TT_PTS,
                    new XElement("ST_1",
                        new XElement("CFG_aaaa", new XAttribute("ttId", 12), new XAttribute("cmId", 3), new XAttribute("lId", "l1"), new XAttribute("htId", "KinectOne"),
                            new XElement("v", new XAttribute("t", time), pointsOf12)),
                        new XElement("CFG_bbbb", new XAttribute("ttId", 13), new XAttribute("cmId", 3), new XAttribute("lId", "l1"), new XAttribute("htId", "KinectOne"),
                            new XElement("v", new XAttribute("t", time + 1), pointsOf13))))).ToString());
        }
    }
}
