using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient;
using Xunit;

namespace Evvanor.Tests.Client
{
    public class ResearchReportTests
    {
        [Fact]
        public void Research_results_compare_each_group_to_the_first_execution_over_the_statistics_all_patients_have()
        {
            var category = new ResearchReportCategory(1);
            category.AddResults(Category(statisticTypes: new[] { 1, 2 }, value: 40), "A", "p1", 0, 100);
            category.AddResults(Category(statisticTypes: new[] { 1, 2 }, value: 50), "A", "p1", 1, 101);
            category.AddResults(Category(statisticTypes: new[] { 1 }, value: 20), "B", "p2", 0, 200);
            category.AddResults(Category(statisticTypes: new[] { 1 }, value: 15), "B", "p2", 1, 201);

            var comparable = Assert.Single(category.ComparableStatisticTypes);
            Assert.Equal(1, comparable.StatisticTypeId);
            Assert.Equal(25, category.MaxRelativeValue);
            Assert.Equal(-25, category.MinRelativeValue);
            Assert.Equal(new double[] { 25, -25 }, comparable.Configs.Single().Executions.Single(e => e.ExecutionIndex == 1).Groups.Select(g => g.AvgResultInGroupRelativelyTo(0)));
        }

        /// <summary>A category of a research workout's results summary: one value per statistic type, for one configuration.</summary>
        private static XElement Category(int[] statisticTypes, int value)
        {
            return new XElement("CAT_1", statisticTypes.Select(type => new XElement("ST_" + type,
                new XElement("CFG_aaaabbbb", new XAttribute("ttId", 12), new XAttribute("cmId", 3), new XAttribute("htId", "KinectOne"), new XAttribute("lId", "lvl1"),
                    new XElement("v", new XAttribute("t", 636286248300000000), value)))));
        }
    }
}
