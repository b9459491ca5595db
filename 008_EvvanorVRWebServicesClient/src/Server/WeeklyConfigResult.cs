using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The results of one configuration (task, control mode, device, level) for a statistic type in a week, read from
    /// the weekly report: &lt;CFG_id ttId cmId htId lId&gt;&lt;v t workoutId&gt;value&lt;/v&gt;...
    /// </summary>
    public class WeeklyConfigResult
    {
        private readonly XElement _xConfigResult;

        public WeeklyConfigResult(WeeklyReport parent, XElement xConfigResult)
        {
            Parent = parent;
            _xConfigResult = xConfigResult;
        }

        public WeeklyReport Parent { get; private set; }

        public string ConfigId
        {
            get { return _xConfigResult.Name.LocalName.Replace("CFG_", ""); }
        }

        /// <summary>
        /// The values of the week in time order.
        /// </summary>
        public List<DataPointEx> ScoreComponents
        {
            get
            {
                return _xConfigResult.Elements("v")
                    .Select(xValue => new DataPointEx(new DateTime((long)xValue.Attribute("t")), (double)xValue, null, xValue))
                    .OrderBy(s => s.X)
                    .ToList();
            }
        }

        /// <summary>
        /// Change in percent from the first to the last value of the week (as the statistic type's trend counts it), none for a single value.
        /// </summary>
        public double? Trend
        {
            get
            {
                var scoreComponents = ScoreComponents;
                if (scoreComponents.Count < 2)
                {
                    return null;
                }

                var statisticType = Parent.Parent;
                var trend = new PercentTrend(scoreComponents.Select(s => StatisticTypeResults.GetStatisticValueForTrend(s.Y, statisticType.ParentType, statisticType.Id)).ToList(), 300).Value;
                return double.IsNaN(trend) || double.IsInfinity(trend) ? (double?)null : trend;
            }
        }

        /// <summary>
        /// A copy for another weekly report holding only the values from dateFrom to dateTo.
        /// </summary>
        public WeeklyConfigResult BoundedCopyFor(WeeklyReport parent, DateTime dateFrom, DateTime dateTo)
        {
            var xCopy = new XElement(_xConfigResult.Name, _xConfigResult.Attributes(),
                _xConfigResult.Elements("v").Where(xValue => new DateTime((long)xValue.Attribute("t")) >= dateFrom && new DateTime((long)xValue.Attribute("t")) <= dateTo)
                    .Select(xValue => new XElement(xValue)));
            return new WeeklyConfigResult(parent, xCopy);
        }

        /// <summary>
        /// The score of the configuration in the week: its latest value.
        /// </summary>
        public double Score
        {
            get { return ScoreComponents.Last().Y; }
        }

        public int CategoryId
        {
            get { return (int)Parent.Parent.ParentType; }
        }

        public int StatisticTypeId
        {
            get { return Parent.Parent.Id; }
        }

        /// <summary>
        /// A copy of the configuration's XML (&lt;CFG_id ...&gt;&lt;v t workoutId&gt;value&lt;/v&gt;...), for the log.
        /// </summary>
        public XElement GetInside()
        {
            return new XElement(_xConfigResult);
        }

        /// <summary>
        /// The result of one value of the configuration at the start of the week (the report screens' design-time data).
        /// </summary>
        public WeeklyConfigResult(WeeklyReport parent, string configId, double value)
            : this(parent, new XElement("CFG_" + configId, new XElement("v", new XAttribute("t", parent.StartDate.Ticks), value)))
        {
        }
    }
}
