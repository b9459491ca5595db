/*
 * Gives patient printouts an editable description. Each set raises a PropertyChanged notification
 * for PrintOutDescription, even when the new value equals the old one, so bound views refresh.
 */
using System;

namespace Evvanor.VR.ViewModel
{
    public abstract class PatientDataReportedPrintOutModel : PatientPrintedForTherapistPrintOutModel, IReportDataForTherapistPrintOutModel, IDescribablePrintOutModel
    {
        protected String _printOutDescription;
        public virtual string PrintOutDescription
        {
            get
            {
                return _printOutDescription;
            }
            set
            {
                _printOutDescription = value;
                RaisePropertyChanged("PrintOutDescription");
            }
        }
    }
}
