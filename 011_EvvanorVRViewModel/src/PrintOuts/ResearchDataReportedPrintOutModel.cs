/*
 * Base class for research printouts. It has a read-only research name and an editable description
 * whose setter raises a change notification on every assignment.
 */
using System;

namespace Evvanor.VR.ViewModel
{
    public abstract class ResearchDataReportedPrintOutModel : PrintForTherapistPrintOutModel, IReportDataForTherapistPrintOutModel, IDescribablePrintOutModel
    {
        /// <summary>
        /// ResearchName has no setter, so only subclasses can give this a value.
        /// </summary>
        protected String _researchName;
        protected String _printOutDescription;
        public string ResearchName
        {
            get
            {
                return _researchName;
            }
        }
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
