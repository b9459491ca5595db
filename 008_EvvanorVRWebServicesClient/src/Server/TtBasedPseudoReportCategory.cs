using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A report category made up from the results of one therapeutic task (PseudoCategories.Pcs&lt;task&gt;) rather than read from the statistics database.
    /// </summary>
    public class TtBasedPseudoReportCategory : ReportCategory, IPseudoReportCategory
    {
        public TtBasedPseudoReportCategory(PseudoCategories pseudoType)
        {
            PseudoType = pseudoType;
        }

        public PseudoCategories PseudoType { get; private set; }

        public List<TherapeuticTasks> TherapeuticTasksTypes
        {
            get { return new List<TherapeuticTasks> { StaticHelpers.ParseEnum<TherapeuticTasks>(PseudoType.ToString().Substring("Pcs".Length)) }; }
        }

        private ReportCategoryVisualStates _visualState;

        /// <summary>
        /// The pseudo category of the results its parent category holds from the pseudo category's therapeutic task (the
        /// task of that name in the therapeutic-task database), shown in the given visual state.
        /// </summary>
        public TtBasedPseudoReportCategory(ReportCategory parent, PseudoCategories pseudoType, ReportCategoryVisualStates visualState)
            : base(parent.Type, parent.SubId, parent.Notes)
        {
            PseudoType = pseudoType;
            _visualState = visualState;
            var taskNames = TherapeuticTasksTypes.Select(t => t.ToString()).ToList();
            var taskIds = TherapeuticTask.GetAllTasksFromDatabase().Where(x => taskNames.Contains((string)x.Attribute("name"))).Select(x => (int)x.Attribute("id")).ToList();
            var configs = parent.AllConfigs.Where(c => taskIds.Contains(c.TherapeuticTaskId)).ToList();
            foreach (var statistic in parent.StatisticTypes)
            {
                var copy = new StatisticTypeResults(this, statistic.Id);
                foreach (var report in statistic.WeeklyReports)
                {
                    var weeklyCopy = new WeeklyReport(copy, report.StartDate);
                    foreach (var config in report.ConfigResults.Where(r => configs.Any(c => c.Id == r.ConfigId && c.StatisticTypeId == statistic.Id)))
                    {
                        AddNewBoundedConfigResults(weeklyCopy, config, DateTime.MinValue, DateTime.MaxValue);
                    }
                    if (weeklyCopy.ConfigResults.Any())
                    {
                        copy.WeeklyReports.Add(weeklyCopy);
                    }
                }
                if (copy.WeeklyReports.Any())
                {
                    StatisticTypes.Add(copy);
                }
            }
            AddNewUniqueConfigsIfIsInStatistics(this, configs);
        }

        public override ReportCategoryVisualStates VisualState
        {
            get { return _visualState; }
        }

        public static IEnumerable<PseudoCategories> GetAllPseudoCategories()
        {
            return Enum.GetValues(typeof(PseudoCategories)).Cast<PseudoCategories>();
        }

        /// <summary>
        /// The category whose results a pseudo category is made up from: the points of the therapeutic tasks.
        /// </summary>
        public static StatisticCategories GetParentType(PseudoCategories pseudoType)
        {
            return StatisticCategories.CAT_TT_PTS;
        }

        /// <summary>
        /// A pseudo category shown in the given visual state, its results not yet added.
        /// </summary>
        public TtBasedPseudoReportCategory(PseudoCategories pseudoType, ReportCategoryVisualStates visualState)
            : this(pseudoType)
        {
            _visualState = visualState;
        }
    }
}
