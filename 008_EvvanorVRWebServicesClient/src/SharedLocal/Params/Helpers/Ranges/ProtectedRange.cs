/*
 * A Range whose feasible limits may be entered in either order. The getters swap inverted limits,
 * so MinRange 10 and MaxRange 5 read back as 5 and 10. Range then clamps Min and Max against this
 * ordered pair.
 */
using System;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public class ProtectedRange : Range
    {
        public override double MinRange
        {
            get => _minRange > _maxRange ? _maxRange : _minRange;
            set
            {
                _minRange = value;
                RaisePropertyChanged("MinRange");
                RaisePropertyChanged("IsOutOfRange");
            }
        }

        public override double MaxRange
        {
            get => _maxRange < _minRange ? _minRange : _maxRange;
            set
            {
                _maxRange = value;
                RaisePropertyChanged("MaxRange");
                RaisePropertyChanged("IsOutOfRange");
            }
        }

        /// <summary>
        /// Copies the raw fields, so limits stay as they were entered rather than as they read
        /// back.
        /// </summary>
        public ProtectedRange Clone()
        {
            var clone = new ProtectedRange
            {
                _min = this._min,
                _max = this._max,
                _minRange = this._minRange,
                _maxRange = this._maxRange,
                _unit = this._unit
            };
            return clone;
        }

        /// <summary>
        /// Compares read-back values within 0.001, so differences hidden by clamping or swapping do
        /// not count.
        /// </summary>
        public bool IsEqual(ProtectedRange other)
        {
            return this.Unit == other.Unit &&
                   Math.Abs(this.Min      - other.Min)      < 0.001 &&
                   Math.Abs(this.Max      - other.Max)      < 0.001 &&
                   Math.Abs(this.MinRange - other.MinRange) < 0.001 &&
                   Math.Abs(this.MaxRange - other.MaxRange) < 0.001;
        }
    }
}
