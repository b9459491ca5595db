/*
 * Contract for one statistic category in a patient report: its category, per-statistic results,
 * type, name expression id, logo path and overall trend value.
 */
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.Models
{
    public interface IReportPatientCategory
    {
        IReportCategory Category { get; }
        List<IReportPatientStatisticResults> PatientStatisticResults { get; }

        StatisticCategories Type { get; }
        string NameExpressionId { get; }
        string LogoPath { get; }
        double TotalTrend { get; }
    }
}
