/*
 * Carries the time range choice between a report screen and the selector dialog. ParamsList
 * supplies the entries to offer, while DateFrom, DateTo and TrendTimeRange carry the current
 * choice in and receive the saved one.
 */
using System;
using System.Collections.Generic;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPatientTimeRangeSelectorModel
    {        
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public TrendTimeRanges TrendTimeRange { get; set; }
        public IEnumerable<ReportPatientTimeRange> ParamsList { get; set; }

        public ReportPatientTimeRangeSelectorModel() { }

        /// <summary>
        /// Design-time data with a Custom range over the last three months; ParamsList stays null.
        /// </summary>
        public static ReportPatientTimeRangeSelectorModel Fake()
        {
            var model = new ReportPatientTimeRangeSelectorModel();

            model.TrendTimeRange = TrendTimeRanges.Custom;
            model.DateFrom = DateTime.Now.AddMonths(-3);
            model.DateTo = DateTime.Now;

            return model;
        }
    }
}
