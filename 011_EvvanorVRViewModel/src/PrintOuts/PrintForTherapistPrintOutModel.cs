/*
 * Fills in a printout's institution, owner and date from the therapist in _therapistToPrint, which
 * subclasses set. The institution name is read through the therapist's Superior.
 */
using System;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    public abstract class PrintForTherapistPrintOutModel : BasePrintOutModel
    {
        protected Therapist _therapistToPrint;

        public override string InstitutionName 
        {
            get {return _therapistToPrint.Superior.InstitutionName; }
        }

        public override string PrintOutOwner
        {
            get { return _therapistToPrint.FullName; }
        }

        public override DateTime PrintOutDate 
        {
            // DateTime.Now is read on every access, so two reads of this property can return
            // different times.
            get { return DateTime.Now; } 
        }
    }
}
