/*
 * A read-only view of another range with its ends swapped: Min is the reference's Max, MinRange is
 * its MaxRange, and so on. A reference with Min 20 and Max 80 reads as Min 80 and Max 20. A null
 * reference gives zeros and an empty unit.
 */
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public class ReversedRange : ObservableObject, IDependentRange
    {
        protected IRange _referenceRange;

        public ReversedRange(IRange referenceRange) 
        {
            ReferenceRange = referenceRange;
        }

        public IRange ReferenceRange 
        {
            get => _referenceRange;
            set 
            { 
                // Every property is derived from the reference, so all of them are announced when
                // it is replaced. Changes inside the reference are not raised by this class.
                _referenceRange = value;
                RaisePropertyChanged("ReferenceRange");
                RaisePropertyChanged("MinRange");
                RaisePropertyChanged("MaxRange");
                RaisePropertyChanged("Min");
                RaisePropertyChanged("Max");
                RaisePropertyChanged("Unit");
            }
        }

        public double Min => ReferenceRange?.Max ?? 0;
        public double Max => ReferenceRange?.Min ?? 0;
        public double MinRange => ReferenceRange?.MaxRange ?? 0;
        public double MaxRange => ReferenceRange?.MinRange ?? 0;
        public string Unit => ReferenceRange?.Unit ?? "";
    }
}
