/*
 * Expresses a range as percentages of ReferenceRange. Min and Max are percents, MinRange and
 * MaxRange map the reference's feasible limits into percent, and AdjustedMin and AdjustedMax map
 * the percents back into the reference's units. Without a reference the percent limits are 0, and
 * Min and Max return their raw stored values.
 */
using System;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public interface IDependentRange : IRange
    {
        IRange ReferenceRange { get; set; }
    }

    public class DependentRange : Range, IDependentRange
    {
        protected IRange _referenceRange = null;

        public DependentRange(IRange referenceRange)
        {
            ReferenceRange = referenceRange;
        }

        public DependentRange() { }

        public override double Min
        {
            // With no reference, the base getter would clamp against limits of 0 and 0, so the raw
            // value is returned instead.
            get => ReferenceRange is null ? _min : base.Min;
            set
            {
                base.Min = value;
                // AdjustedMin is computed from Min, so it is announced as well.
                RaisePropertyChanged(nameof(AdjustedMin));
            }
        }
        public override double Max
        {
            get => ReferenceRange is null ? _max : base.Max;
            set
            {
                base.Max = value;
                RaisePropertyChanged(nameof(AdjustedMax));
            }
        }

        public override double MinRange
        {
            // Maps the reference's feasible minimum into percent of its Min-to-Max span: Min 10,
            // Max 20 and MinRange 5 give (5-10)/10*100 = -50. A span under 0.0001 gives 0, which
            // avoids dividing by nearly zero.
            get => ReferenceRange is null || Math.Abs(ReferenceRange.Max - ReferenceRange.Min) < 0.0001
                ? 0 : (ReferenceRange.MinRange - ReferenceRange.Min) / (ReferenceRange.Max - ReferenceRange.Min) * 100;
        }

        public override double MaxRange
        {
            get => ReferenceRange is null || Math.Abs(ReferenceRange.Max - ReferenceRange.Min) < 0.0001
                ? 0 : (ReferenceRange.MaxRange - ReferenceRange.Min) / (ReferenceRange.Max - ReferenceRange.Min) * 100;
        }

        public override string Unit
        {
            get => "%";
        }

        /// <summary>
        /// The inverse mapping: with reference Min 10 and Max 20, a Min of 50 percent gives
        /// 10/100*50+10 = 15.
        /// </summary>
        public virtual double AdjustedMin
        {
            get => ReferenceRange is null ? 0
                : (ReferenceRange.Max - ReferenceRange.Min) / 100.0 * Min + ReferenceRange.Min;
        }
        public virtual double AdjustedMax
        {
            get => ReferenceRange is null ? 0
                : (ReferenceRange.Max - ReferenceRange.Min) / 100.0 * Max + ReferenceRange.Min;
        }

        public virtual string ReferenceUnit
        {
            get => ReferenceRange is null ? "" : ReferenceRange.Unit;
        }
        public IRange ReferenceRange
        {
            get => _referenceRange;
            set
            {
                // Every derived value depends on the reference, so all of them are announced when
                // it is replaced.
                _referenceRange = value;
                RaisePropertyChanged("ReferenceRange");
                RaisePropertyChanged("MinRange");
                RaisePropertyChanged("MaxRange");
                RaisePropertyChanged("AdjustedMin");
                RaisePropertyChanged("AdjustedMax");
                RaisePropertyChanged("ReferenceUnit");
                RaisePropertyChanged("IsOutOfRange");
            }
        }
    }
}
