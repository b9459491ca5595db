/*
 * A percent range tied to a reference range, whose feasible limits become a fixed -50 to 150 while
 * the linked parameter has MeasureInRuntime set. Otherwise it behaves like DependentRange. Range
 * clamps Min and Max against MinRange and MaxRange, so flipping that flag also changes the
 * clamping.
 */
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    // This range describes default range values  
    // which can be adjusted if some parameter is defined
    // as delayable.
    public class DelayableRange : DependentRange
    {
        private IParamMeasureInRuntime _delayableParam;

        public DelayableRange(IParamMeasureInRuntime paramDelayable, IRange referenceRange)
        {
            DelayableParam = paramDelayable;
            ReferenceRange = referenceRange;
        }

        public DelayableRange() { }

        public IParamMeasureInRuntime DelayableParam
        {
            get => _delayableParam;
            set
            {
                _delayableParam = value;
                RaisePropertyChanged(nameof(DelayableParam));
                // AreValuesUndefined is derived from the parameter, so it is re-announced whenever
                // a different parameter object is assigned.
                RaisePropertyChanged(nameof(AreValuesUndefined));
            }
        }

        public bool AreValuesUndefined
        {
            get => DelayableParam?.MeasureInRuntime ?? false;
        }

        public override double MinRange
        {
            get => AreValuesUndefined
                ? -50 : base.MinRange;
        }

        public override double MaxRange
        {
            get => AreValuesUndefined
                ? 150 : base.MaxRange;
        }

        /// <summary>
        /// Copies the raw bounds and the two references; the copy shares the same parameter and
        /// reference range objects.
        /// </summary>
        public DelayableRange Clone()
        {
            var clone = new DelayableRange
            {
                _delayableParam = this._delayableParam,
                _referenceRange = this._referenceRange,
                _min = this._min,
                _max = this._max
            };
            return clone;
        }
    }
}
