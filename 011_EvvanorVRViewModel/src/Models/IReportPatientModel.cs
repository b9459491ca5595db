/*
 * Contract for a patient report over a date range: patient id, workout count, total game time,
 * category breakdowns, and an Update method that takes new start and end dates.
 */
using System;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.Models
{
    public interface IReportPatientModel
    {
        string PatientID { get; }
        DateTime DateFrom { get; }
        DateTime DateTo { get; }
        int NumberOfWorkouts { get; }
        TimeSpan GamesTotalDuration { get; }

        List<IReportPatientCategory> ReportPatientCategories { get; }

        void Update(DateTime dateFrom, DateTime dateTo);
    }
}
