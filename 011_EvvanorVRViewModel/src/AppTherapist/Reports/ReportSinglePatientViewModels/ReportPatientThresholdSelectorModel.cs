/*
 * Holds the threshold that the selector dialog reads when it opens and overwrites on save. It also
 * supplies the fixed list of choices that the dialog turns into buttons.
 */
using System.Collections.Generic;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPatientThresholdSelectorModel
    {
        public RoundedValueWithUnit SelectedValue { get; set; }

        public ReportPatientThresholdSelectorModel() { }

        public static ReportPatientThresholdSelectorModel Fake()
        {
            var model = new ReportPatientThresholdSelectorModel();
            model.SelectedValue = new RoundedValueWithUnit(4.5, "%");

            return model;
        }

        /// <summary>
        /// Returns a new list on every call, so callers may change its items freely; the NaN entry
        /// comes first, and the selector treats the last entry as its custom slot.
        /// </summary>
        public static List<RoundedValueWithUnit> CreateAllDefinedThresholds()
        {
            var allThresholds = new List<RoundedValueWithUnit>()
            {
                new RoundedValueWithUnit(double.NaN, "%", 2),
                new RoundedValueWithUnit(0, "%", 2),
                new RoundedValueWithUnit(1, "%", 2),
                new RoundedValueWithUnit(5, "%", 2),
                new RoundedValueWithUnit(10, "%", 2),
                new RoundedValueWithUnit(20, "%", 2),
            };

            return allThresholds;
        }
    }
}
