/*
 * Therapist report print-out data: a settable description plus read-only institution, owner and
 * print date.
 */
using System;

namespace Evvanor.VR.ViewModel
{
    public interface IReportDataForTherapistPrintOutModel : IDescribablePrintOutModel
    {
        public string InstitutionName { get; }
        public string PrintOutOwner { get; }
        public DateTime PrintOutDate { get; }
    }
}
