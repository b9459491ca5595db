/*
 * Holds the weekly reports for one statistic type inside a report category and turns them into
 * percent trends. Score components from every weekly config result are grouped by config id and
 * sorted by their X date. They can be limited to a date window, and each config with at least two
 * points becomes one PercentTrend. CalculateTrend averages the finite per-config trends, and
 * returns NaN when nothing is left. The remaining members supply display data: localized names,
 * unit, logo, and a color and letter code taken from the item's position in its parent's
 * StatisticTypes. Changing IsSelected also notifies the parent category.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    public class StatisticTypeResults : ObservableObject
    {
        private ObservableCollection<WeeklyReport> _weeklyReports; 
        private IReportCategory _parent;
        private int _id;
        private bool _isSelected;

        public StatisticTypeResults(IReportCategory parent, int id, ObservableCollection<WeeklyReport> weeklyReports = null)
        {
            _parent = parent;
            _id = id;
            _weeklyReports = weeklyReports;
        }
        #region Properties
        public ObservableCollection<WeeklyReport> WeeklyReports
        {
            get
            {
                // Created on first read, so callers can always add to it, even when the
                // constructor received null.
                if (_weeklyReports == null)
                {
                    _weeklyReports = new ObservableCollection<WeeklyReport>();
                }
                return _weeklyReports;
            }
        }
        public int Id { get { return _id; } }
        public IReportCategory Parent { get { return _parent; } }
        public StatisticCategories ParentType { get { return Parent.Type; } }
        public int IndexInParentingCollection { get { return _parent.StatisticTypes.IndexOf(this); } }
        /// <summary>
        /// A fixed range. Trend casts it to int and uses that number as the count of months to look
        /// back.
        /// </summary>
        public static TrendTimeRanges TrendTimeRange { get { return TrendTimeRanges.Last6Months; } }

        public static string GetName(StatisticCategories parentType, int statisticTypeId, string languageId)
        {
            string name = "";
            // Balance ids go through GetBalanceName because some of them encode a protocol and a
            // phase. Every other category uses a plain expression-id lookup.
            if (parentType == StatisticCategories.Balance)
            {
                name = GetBalanceName(statisticTypeId, languageId);
            }
            else
            {
                name = LanguageUtility.GetText(GetNameExpressionId(parentType, statisticTypeId), languageId);
            }
            return name;
        }

        public double Trend
        {
            get
            {
                int monthsCount = (int)TrendTimeRange;
                // The window runs from that many months before now up to now, and both ends are
                // read from the clock on each access.
                var startDate = DateTime.Now.AddMonths(-monthsCount);
                var endDate = DateTime.Now;
                return CalculateTrend(startDate, endDate);
            }
        }
        #endregion

        #region Methods
        //this is only for testing
        public static void AddFakeResultsToCategory(IReportCategory category, int statisticType, int weeksNumber, int startResult, int stepResult)
        {
            StatisticTypeResults statisticType1 = new StatisticTypeResults(category, statisticType);
            // Counts i down so the reports are added oldest first. With weeksNumber 3, startResult
            // 10 and stepResult 5, the values are 10 at 14 days ago, 15 at 7 days ago and 20
            // today.
            for (int i = weeksNumber - 1; i >= 0; i--)
            {
                DateTime dt = DateTime.Today.AddDays(-i * 7);
                WeeklyReport weeklyReport1 = new WeeklyReport(statisticType1, dt);
                XAttribute xAttribute = new XAttribute("t", weeklyReport1.StartDate.Ticks);
                // The report's start-date ticks are used both as the "t" attribute and as the
                // workoutId.
                XElement xValue = new XElement("v", startResult + (weeksNumber - 1 - i) * stepResult, xAttribute, new XAttribute("workoutId", weeklyReport1.StartDate.Ticks));
                if (category.Type == StatisticCategories.EmgProcessing)
                {
                    var attr = new XAttribute("d", 240);
                    xValue.Add(attr);
                }
                WeeklyConfigResult config1Weekly1 = new WeeklyConfigResult(weeklyReport1, new XElement("CFG_aaaabbbb", xValue));
                weeklyReport1.ConfigResults.Add(config1Weekly1);
                statisticType1.WeeklyReports.Add(weeklyReport1);
            }
            category.StatisticTypes.Add(statisticType1);
        }

        public double CalculateTrend(DateTime startDate, DateTime endDate)
        {
            // Returns NaN when there are no reports, before any grouping. Configs that have no
            // points inside the window are then dropped, configs with fewer than two points yield
            // no trend, and an empty result also ends as NaN through CalculateAverageTrend.
            if (!WeeklyReports.Any())
            {
                return Double.NaN;
            }
            var scoreComponentsInConfigs = GetScoreComponentsByConfigs();

            var scoreComponentsBoundedToPeriod = BoundScoreComponentsToPeriod(scoreComponentsInConfigs, startDate, endDate);

            var configTrends = CalculateConfigTrends(scoreComponentsBoundedToPeriod);
            
            return CalculateAverageTrend(configTrends.Values.ToList());
        }

        /// <summary>
        /// Unlike CalculateTrend, this uses every score component regardless of date, and it
        /// returns the per-config trends instead of their average.
        /// </summary>
        public List<PercentTrend> CalculateConfigTrends()
        {
            if (!WeeklyReports.Any())
            {
                return new List<PercentTrend>();
            }

            var scoreComponentsInConfigs = GetScoreComponentsByConfigs();

            var configTrends = CalculateConfigTrends(scoreComponentsInConfigs);

            return configTrends.Values.ToList();
        }

        public IEnumerable<string> GetAllConfigIds()
        {
            // Distinct removes repeated config ids across weeks, so each id becomes exactly one
            // dictionary key in GetScoreComponentsByConfigs and Add never meets a duplicate.
            var configs = WeeklyReports.SelectMany(report=>report.ConfigResults, (report, configResult) => configResult.ConfigId).Distinct();

            return configs;
        }

        public Dictionary<string, List<DataPointEx>> GetScoreComponentsByConfigs()
        {
            var allConfigIds = GetAllConfigIds();

            Dictionary<string, List<DataPointEx>> pairs = new Dictionary<string, List<DataPointEx>>();

            foreach (var config in allConfigIds)
            {
                pairs.Add(config, GetSameConfigScoreComponents(config));
            }
            return pairs;
        }

        public List<DataPointEx> GetSameConfigScoreComponents(string config)
        {
            // Gathers the components of every weekly result that shares this config id and sorts
            // them by their X date, so points from different weeks form one time series.
            var scoreComponents = WeeklyReports.SelectMany(r => r.ConfigResults)
                .Where(c => c.ConfigId == config).SelectMany(e => e.ScoreComponents).OrderBy(s=>s.X).ToList();

            return scoreComponents;
        }

        public List<DataPointEx> GetAllScoreComponents()
        {
            // Flattens every component of every config in report order, without sorting and
            // without grouping by config.
            return WeeklyReports.SelectMany(report=>report.ConfigResults, (report, configResult) => new {report, configResult})
                .SelectMany(a=>a.configResult.ScoreComponents, (a, scoreComponent) => scoreComponent).ToList();
        }

        private Dictionary<string, PercentTrend> CalculateConfigTrends(Dictionary<string, List<DataPointEx>> scoreComponentsInConfigs)
        {
            var configTrends = new Dictionary<string, PercentTrend>();

            foreach (var pair in scoreComponentsInConfigs)
            {
                // A config needs at least two points before a trend is built. Trends whose value
                // is NaN or infinite are left out, so they cannot turn the average into NaN or
                // infinity.
                if (pair.Value.Count > 1)
                {
                    var trend = CalculateConfigTrend(pair.Value, Parent.Type, Id);
                    if (!double.IsNaN(trend.Value) && !double.IsInfinity(trend.Value))
                    {
                        configTrends.Add(pair.Key, trend);
                    }
                }
            }

            return configTrends;
        }

        private PercentTrend CalculateConfigTrend(List<DataPointEx> scoreComponents, StatisticCategories categoryType, int statisticId)
        {
            // Each Y value is first passed through GetStatisticValueForTrend, so the trend is
            // computed on the adjusted values rather than the raw ones. The points are ordered by
            // X before that step.
            return new PercentTrend(scoreComponents.OrderBy(s => s.X).Select(s => GetStatisticValueForTrend(s.Y, categoryType, statisticId)).ToList(), 300);
        }

        private double CalculateAverageTrend(List<PercentTrend> trends)
        {
            if (!trends.Any())
            {
                return double.NaN;
            }
            // An unweighted mean, so a config with few points counts as much as one with many.
            return trends.Average(t => t.Value);
        }

        private Dictionary<string, List<DataPointEx>> BoundScoreComponentsToPeriod(Dictionary<string, List<DataPointEx>> scoreComponentsInConfigs, DateTime startDate, DateTime endDate)
        {
            var scoreComponentsBoundedToPeriod = new Dictionary<string, List<DataPointEx>>();

            foreach (var pair in scoreComponentsInConfigs)
            {
                var scoreComponents = pair.Value;

                var scoreComponentsInPeriod = FindScoreComponentsInPeriod(scoreComponents, startDate, endDate);

                if(scoreComponentsInPeriod.Any())
                {
                    var orderedScoreComponentsInPeriod = scoreComponentsInPeriod.OrderBy(e => e.X).ToList();
                    scoreComponentsBoundedToPeriod.Add(pair.Key, orderedScoreComponentsInPeriod);
                }
            }

            return scoreComponentsBoundedToPeriod;
        }

        private List<DataPointEx> FindScoreComponentsInPeriod(List<DataPointEx> scoreComponents, DateTime startDate, DateTime endDate)
        {
            // Both bounds are inclusive. A point dated exactly at startDate or at endDate stays in
            // the series.
            var scoreComponentsInPeriod = scoreComponents.Where(s => s.X >= startDate && s.X <= endDate).ToList();
            return scoreComponentsInPeriod;
        }
        #endregion

        #region Helpers
        private static string GetBalanceName(int statisticTypeId, string languageId)
        {
            // Ids above 500 hold a protocol and a phase: the protocol is (id - 500) / 20 and the
            // phase is (id - 500) % 20. For id 545 that gives protocol 2 and phase 5. Id 500 and
            // below use the ordinary name lookup.
            if (statisticTypeId > 500)
            {
                int protocolId = (statisticTypeId - 500) / 20;
                int phaseId = (statisticTypeId - 500) % 20;

                ParamProtocol protocolMeasurement = (ParamProtocol)(new ParamProtocol().GetPresetOptions().FirstOrDefault(e => ((ParamProtocol)e).ProtocolId == protocolId));
                if (protocolMeasurement != null)
                {
                    // When the phase index is inside the protocol's phase list, its localized
                    // phase name is used. Otherwise the text is "phase" followed by phaseId + 1
                    // with no space, so phase 5 shows as 6.
                    if (protocolMeasurement.PhasesCount > phaseId)
                    {
                        return string.Format("{0} | {1}", LanguageUtility.GetText(protocolMeasurement.ProtocolNameId, languageId),
                                             LanguageUtility.GetText(protocolMeasurement.Phases[phaseId].PhaseNameId, languageId));
                    }
                    return string.Format("{0} | {1}{2}", LanguageUtility.GetText(protocolMeasurement.ProtocolNameId, languageId),
                                             LanguageUtility.GetText("phase", languageId), phaseId + 1);
                }
                // When no preset protocol matches, the phase appears in parentheses as the
                // zero-based phaseId, unlike the one-based number used above.
                return string.Format("{0} ({1})", LanguageUtility.GetText("phase", languageId), phaseId);
            }
            return LanguageUtility.GetText(GetNameExpressionId(StatisticCategories.Balance, statisticTypeId), languageId);
        }

        private static string GetNameExpressionId(StatisticCategories categoryType, int statisticTypeId)
        {
            // For a category whose numeric value is 3 and type id 7, this produces "statType_3_7".
            return string.Format("statType_{0}_{1}", (int)categoryType, statisticTypeId);
        }

        /// <summary>
        /// Reshapes a raw value before it enters a trend. Balance protocol results and the Romberg
        /// lateral and anterior tests use the absolute value. Other Balance statistics use their
        /// distance from 50, so both 42 and 58 become 8. The Romberg instability tests use their
        /// distance from 1. Finally, the sign is flipped when StatisticHelpers marks lower values
        /// as better, so 8 becomes -8 and a falling raw series turns into a rising one.
        /// </summary>
        public static double GetStatisticValueForTrend(double value, StatisticCategories statisticCategory, int statisticId)
        {
            double tempResult = value;
            if (statisticCategory == StatisticCategories.Balance)
            {
                if (statisticId == (int)BalanceGeneralStatTypes.ProtocolResult)
                {
                    tempResult = Math.Abs(tempResult);
                }
                else //sve karakteristike vage trenutno, osim za protokole koji se mere po componentama cija je optimalna vrednost 50
                {
                    tempResult = Math.Abs(50 - tempResult);
                }
            }
            if (statisticCategory == StatisticCategories.Romberg)
            {
                // Romberg ids outside the eight listed cases keep their raw value, apart from the
                // sign flip below.
                switch ((RombergTestTypes)statisticId)
                {
                    case RombergTestTypes.LateralNormal:
                    case RombergTestTypes.LateralSpread:
                    case RombergTestTypes.AnteriorNormal:
                    case RombergTestTypes.AnteriorSpread:
                        tempResult = Math.Abs(tempResult);
                        break;
                    case RombergTestTypes.UnstabilityNormal:
                    case RombergTestTypes.UnstabilityNormalLeft:
                    case RombergTestTypes.UnstabilityNormalRight:
                    case RombergTestTypes.UnstabilityNormalLeftRight:
                        tempResult = Math.Abs(1 - tempResult);
                        break;
                }
            }
            if (StatisticHelpers.IsLowerValueBetter(statisticCategory, statisticId))
                tempResult = -tempResult;
            return tempResult;
        }
        #endregion

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Returns early when the value is unchanged, so the parent is notified only on a
                // real change, and only after this object has raised its own change.
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged("IsSelected");

                Parent.NotifySelectedStatisticTypesChanged();
            }
        }

        public string Unit{
            get{
                return StatisticHelpers.GetUnit(_parent.Type, Id);
            }
        }

        public string Name{
            get{
                // A localized name is returned only for types whose logo resolves to the
                // "empty.png" placeholder. Types that have a real logo return an empty string, so
                // the logo and the name are not both shown.
                if(LogoPath.EndsWith("empty.png") && Parent != null)
                    return GetName(Parent.Type, _id);
                else
                    return "";
            }
        }

        public string Color{
            get{
                // The color depends on the item's position in the parent's StatisticTypes, so
                // adding, removing or reordering items changes it.
                return ColorProvider.GetColorString(IndexInParentingCollection);
            }
        }

        public string Code{
            get{
                // Maps the position to a capital letter from 'A' (65): index 0 gives "A" and index
                // 2 gives "C".
                return ((char)((65 + IndexInParentingCollection))).ToString().ToUpper();
            }
        }

        public string LogoPath{
            get{
                return StatisticHelpers.GetRelativeLogoPath(_parent.Type, _id);
            }
        }

        public bool HasLogo{
            get{
                return !LogoPath.EndsWith("empty.png");
            }
        }

        public string RepresentativeValueCalculationMethod
        {
            get
            {
                return StatisticHelpers.GetRepresentativeValueCalculationMethod(Parent.Type, Id).ToString();
            }
        }

        public static string GetName(VR.Shared.StatisticCategories categoryType, int statisticTypeId)
        {
            // Takes the current language from the IDialogService registered with InstanceFactory,
            // so that service has to be registered before this is called.
            var dialogService = InstanceFactory.GetInstance<IDialogService>();
            return GetName(categoryType, statisticTypeId, dialogService.LanguageId);
        }

        public static string ConvertAndFormatValueWithUnit(double value, string unit, VR.Shared.StatisticCategories statisticCategory, int statisticTypeId)
        {
            // The unit system comes from InstanceFactory on each call rather than being passed in
            // by the caller.
            var unitSystem = InstanceFactory.GetInstance<UnitSystems>();

            return StatisticHelpers.ConvertAndFormatStatisticValueWithUnit(value, unit, statisticCategory, statisticTypeId, unitSystem);
        }

        public override string ToString()
        {
	        return string.Format("ST_{0}", Id);
        }
    }
}
