/*
 * Wraps a report category for one patient, with one result entry per statistic type, and averages
 * those entries' trends into a single overall trend that skips NaN values.
 */
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;
using System.Linq;
namespace Evvanor.VR.ViewModel.Models
{
    public class ReportPatientCategory : IReportPatientCategory
    {
        protected ReportPatientCategory() { }
        public ReportPatientCategory(IReportCategory category)
        {
            Category = category;
            PatientStatisticResults = new List<IReportPatientStatisticResults>();
            foreach (var sr in category.StatisticTypes)
            {
                PatientStatisticResults.Add(new ReportPatientStatisticResults(sr));
            }
        }

        public static ReportPatientCategory Fake()
        {
            return new ReportPatientCategory(ReportCategory.GetFakeCategories().FirstOrDefault());
        }

        public IReportCategory Category { get; protected set; }
        public List<IReportPatientStatisticResults> PatientStatisticResults { get; protected set; }
        public StatisticCategories Type => Category.Type;

        public string NameExpressionId => Category.NameExpressionId;
        public string LogoPath => Category.LogoPath;

        public double TotalTrend
        {
            get
            {
                // NaN trends are dropped before averaging so one missing value doesn't make the
                // whole average NaN; trends 2, NaN and 4 give 3.
                var trends = PatientStatisticResults.Select(r => r.TotalTrend).Where(t => !double.IsNaN(t));
                // With no results, or only NaN trends, NaN is returned, because Average throws on
                // an empty sequence.
                if (!trends.Any()) return double.NaN;
                return trends.Average();
            }
        }
    }
}
