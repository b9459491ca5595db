/*
 * Holds one observable number, limits for it and a unit. The stored field may lie outside the
 * limits: Value reads back clamped, while IsOutOfRange tests the stored field. A view can
 * therefore show the usable value and a warning side by side. Every numeric setter also announces
 * IsOutOfRange, because a change on either side can flip it.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public class LimitedValue : ObservableObject
    {
        protected double _value, _minRange, _maxRange;
        protected string _unit;

        [Description("Value.")]
        public virtual double Value
        {
            // Clamps only on read. With limits 0 and 10, a stored 12 reads as 10 and a stored -3
            // reads as 0, while the stored number itself is kept.
            get
            {
                if (this._value > this.MaxRange)
                    return this.MaxRange;
                if (this._value < this.MinRange)
                    return this.MinRange;
                return this._value;
            }
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(IsOutOfRange));
            }
        }

        [Description("Minimum of the feasible values.")]
        public virtual double MinRange 
        { 
            // Inverted limits are swapped on read: _minRange 10 and _maxRange 5 give MinRange 5
            // and MaxRange 10.
            get => _minRange > _maxRange ? _maxRange : _minRange;
            set
            {
                _minRange = value;
                RaisePropertyChanged(nameof(MinRange));
                RaisePropertyChanged(nameof(IsOutOfRange));
            }
        }

        [Description("Maximum of the feasible values.")]
        public virtual double MaxRange 
        {
            get => _maxRange < _minRange ? _minRange : _maxRange;
            set
            {
                _maxRange = value;
                RaisePropertyChanged(nameof(MaxRange));
                RaisePropertyChanged(nameof(IsOutOfRange));
            }
        }

        [Description("Measure unit.")]
        public virtual string Unit
        {
            get => _unit;
            set
            {
                _unit = value;
                RaisePropertyChanged(nameof(Unit));
            }
        }

        [Description("True if the current value exceeds the maximum or is less than the minimum, false otherwise.")]
        public bool IsOutOfRange
        { 
            // Tests the stored field against the ordered limits, so it is true exactly when the
            // Value getter is clamping.
            get => _value < MinRange || _value > MaxRange;
        }

        /// <summary>
        /// Copies the raw fields rather than going through the setters, so nothing is clamped or
        /// reordered, then announces every property once.
        /// </summary>
        public void AssignValues(LimitedValue other)
        {
            this._value     = other._value;
            this._minRange  = other._minRange;
            this._maxRange  = other._maxRange;
            this._unit      = other._unit;

            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(MinRange));
            RaisePropertyChanged(nameof(MaxRange));
            RaisePropertyChanged(nameof(Unit));
            RaisePropertyChanged(nameof(IsOutOfRange));
        }

        public virtual LimitedValue Clone()
        {
            var clone = new LimitedValue
            {
                _value      = this._value,
                _minRange   = this._minRange,
                _maxRange   = this._maxRange,
                _unit       = this._unit
            };
            return clone;
        }

        /// <summary>
        /// Compares the clamped and ordered values with a tolerance of 0.0001. Two instances whose
        /// stored values both exceed the same maximum therefore count as equal.
        /// </summary>
        public virtual bool IsEqual(LimitedValue other)
        {
            return this.Unit == other.Unit &&
                   Math.Abs(this.Value    - other.Value)      < 0.0001 &&
                   Math.Abs(this.MinRange - other.MinRange)   < 0.0001 &&
                   Math.Abs(this.MaxRange - other.MaxRange)   < 0.0001;
        }
    }
}
