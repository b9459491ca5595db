using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Xunit;

namespace Evvanor.Tests.Common
{
    public class StatisticsTests
    {
        private const StatisticCategories Angle = StatisticCategories.MaximumAngle;
        private const int HoldingDistance = (int)RangeOfMotionTypes.MaxShoulderFlexionHoldingDistance;

        [Fact]
        public void StatisticNameUnitAndValueInMetricAndImperial()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse(
                "<Statistics><Category id='" + (int)Angle + "'><Name><Tag>maximumAngle</Tag></Name><Statistics>" +
                "<Statistic id='" + HoldingDistance + "'><Name><Tag>shoulder</Tag><Tag>flexionHoldingDistance</Tag></Name></Statistic>" +
                "</Statistics></Category></Statistics>"), InstanceFactoryElements.Statistics.ToString());

            Assert.Equal("shoulder | flexionHoldingDistance", StatisticHelpers.GetName(Angle, HoldingDistance));
            var unit = StatisticHelpers.GetUnit(Angle, HoldingDistance, "en");
            Assert.Equal("cm", unit);
            Assert.Equal("°", StatisticHelpers.GetUnit(Angle, 100, "en"));
            Assert.Equal("25.4 cm", StatisticHelpers.ConvertAndFormatStatisticValueWithUnit(25.4, unit, Angle, HoldingDistance, UnitSystems.Metric));
            Assert.Equal("10 in", StatisticHelpers.ConvertAndFormatStatisticValueWithUnit(25.4, unit, Angle, HoldingDistance, UnitSystems.Imperial));

            InstanceFactory.RegisterInstance(UnitSystems.Imperial);
            try
            {
                var value = new RoundedValueWithMetricalConversion(45.72, "cm");
                Assert.Equal(18, value.Value, 6);
                Assert.Equal("in", value.ConvertedUnit);
                Assert.Equal("1 ft 6 in", value.ValueDualUnit);
            }
            finally
            {
                InstanceFactory.RegisterInstance(UnitSystems.Metric);
            }
        }

        [Fact]
        public void RepresentativeValueFollowsTheCalculationMethodOfTheStatistic()
        {
            var scores = new List<double> { 3, 9, 6 };

            Assert.Equal(9, StatisticHelpers.GetRepresentativeValue(Angle, HoldingDistance, scores));
            Assert.Equal(6, StatisticHelpers.GetRepresentativeValue(Angle, (int)RangeOfMotionTypes.MaxShoulderInward, scores));
            Assert.True(double.IsNaN(StatisticHelpers.GetRepresentativeValue(Angle, HoldingDistance, new List<double>())));
            Assert.Equal(new List<double> { 6 }, StatisticHelpers.GetScoresValidForRepresentativeValueCalculations(StatisticCategories.InnerStrength, scores));
        }

        [Fact]
        public void AShorterGoNoGoReactionAndAHigherShareOfCorrectDecisionsAreBetter()
        {
            Assert.True(StatisticHelpers.IsLowerValueBetter(StatisticCategories.GoNoGo, (int)GoNoGoTestTypes.SimpleReaction));
            Assert.False(StatisticHelpers.IsLowerValueBetter(StatisticCategories.GoNoGo, (int)GoNoGoTestTypes.CorrectDecision));
        }
    }
}
