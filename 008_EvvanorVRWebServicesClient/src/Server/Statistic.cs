using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient._TrainingRoom;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A statistic a running or finished therapeutic task recorded, as the patient panel sends it:
    /// &lt;statistic CategoryId Type RepresentativeValue&gt;&lt;i t v/&gt;...
    /// </summary>
    public class Statistic : StatisticBaseInfo
    {
        private readonly List<DataPointEx> _dataPoints = new List<DataPointEx>();
        private readonly HashSet<DateTime> _times = new HashSet<DateTime>();

        /// <summary>
        /// Adds the statistic to the task's results, or brings the one it has up to date (values not yet known are added).
        /// </summary>
        public static Statistic CreateOrUpdateStatistic(TherapeuticTaskResults parent, XElement xStatistic)
        {
            var category = (StatisticCategories)(int)xStatistic.Attribute("CategoryId");
            var type = (int)xStatistic.Attribute("Type");
            Statistic statistic = parent.Statistics.SingleOrDefault(s => s.StatisticCategory == category && s.StatisticType == type);
            if (statistic == null)
            {
                statistic = new Statistic(parent, category, type);
                parent.Statistics.Add(statistic);
            }

            statistic.Update(xStatistic);
            return statistic;
        }

        private Statistic(TherapeuticTaskResults parent, StatisticCategories statisticCategory, int statisticType)
            : base(statisticCategory, statisticType)
        {
            TherapeuticTaskResults = parent;
        }

        public TherapeuticTaskResults TherapeuticTaskResults { get; private set; }

        public double RepresentativeValue { get; private set; }

        public List<DataPointEx> DataPoints
        {
            get { return _dataPoints; }
        }

        private void Update(XElement xStatistic)
        {
            RepresentativeValue = (double?)xStatistic.Attribute("RepresentativeValue") ?? 0;
            ResourceId = (string)xStatistic.Attribute("ResourceId") ?? ResourceId;
            foreach (XElement xValue in xStatistic.Elements("i"))
            {
                var time = new DateTime((long)xValue.Attribute("t"));
                if (_times.Add(time))
                {
                    _dataPoints.Add(new DataPointEx(time, (double)xValue.Attribute("v")));
                }
            }
        }

        /// <summary>
        /// The id of the workout's resource that holds the statistic's values (a movie, a skeleton, a long recording),
        /// which the results then carry no values for; null when the values come with the results.
        /// </summary>
        public string ResourceId { get; private set; }

        public bool NeedsLoadingResources
        {
            get { return ResourceId != null && !IsMovie && !IsSkeleton && !_dataPoints.Any(); }
        }

        public bool NeedsLoadingMovie
        {
            get { return ResourceId != null && IsMovie && MoviePath == null; }
        }

        public bool NeedsLoadingSkeleton
        {
            get { return ResourceId != null && IsSkeleton && Skeleton == null; }
        }

        /// <summary>
        /// Where the movie of a movie statistic was saved once loaded.
        /// </summary>
        public string MoviePath { get; set; }

        public SkeletonData Skeleton { get; private set; }

        /// <summary>
        /// Takes the values from the statistic's resource (&lt;statistic&gt;&lt;i t v/&gt;...).
        /// </summary>
        public void ApplyResource(XElement xResource)
        {
            var xValues = new XElement(xResource);
            xValues.SetAttributeValue("RepresentativeValue", RepresentativeValue);
            Update(xValues);
        }

        public void ParseSkeleton(byte[] resource)
        {
            Skeleton = new SkeletonData(resource);
        }

        /// <summary>
        /// A statistic with no values yet, added to the results (for the example reports of the brochures).
        /// </summary>
        public static Statistic CreateFakeStatisticTemp(TherapeuticTaskResults parent, StatisticCategories statisticCategory, int statisticType)
        {
            var statistic = new Statistic(parent, statisticCategory, statisticType);
            parent.Statistics.Add(statistic);
            return statistic;
        }

        public DateTime TimeStarted
        {
            get { return TherapeuticTaskResults.TimeStarted; }
        }

        public DateTime TimeTo
        {
            get { return TherapeuticTaskResults.TimeTo; }
        }

        /// <summary>
        /// Whether the statistic has its values (a resource of the workout, or values that came with the results).
        /// </summary>
        public bool HasResources
        {
            get { return _dataPoints.Any(); }
        }

        /// <summary>
        /// The statistic as the patient panel sends it: &lt;statistic CategoryId Type RepresentativeValue [ResourceId]&gt;&lt;i t v/&gt;...
        /// </summary>
        public string Serialize()
        {
            return new XElement("statistic", new XAttribute("CategoryId", (int)StatisticCategory), new XAttribute("Type", StatisticType),
                new XAttribute("RepresentativeValue", RepresentativeValue), ResourceId == null ? null : new XAttribute("ResourceId", ResourceId),
                _dataPoints.Select(dp => new XElement("i", new XAttribute("t", dp.X.Ticks), new XAttribute("v", dp.Y)))).ToString();
        }

        /// <summary>
        /// The statistic of the category and type in the task's results, added without values when the results have
        /// none (the ECG leads the client derives from the recorded ones).
        /// </summary>
        public static Statistic CreateOrGetStatistic(TherapeuticTaskResults parent, StatisticCategories statisticCategory, int statisticType)
        {
            return parent.Statistics.SingleOrDefault(s => s.StatisticCategory == statisticCategory && s.StatisticType == statisticType)
                ?? CreateFakeStatisticTemp(parent, statisticCategory, statisticType);
        }

        /// <summary>
        /// Adds the value unless the statistic has one at that time already.
        /// </summary>
        public void AddDataPoint(DateTime time, double value)
        {
            if (_times.Add(time))
            {
                _dataPoints.Add(new DataPointEx(time, value));
            }
        }

        /// <summary>
        /// Adds the value without looking for one at that time (the caller adds each time once).
        /// </summary>
        public void AddDataPointWithoutCheckingForCopys(DateTime time, double value)
        {
            _times.Add(time);
            _dataPoints.Add(new DataPointEx(time, value));
        }
    }
}
