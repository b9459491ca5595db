/*
 * Holds an observable target interval (Min to Max) inside feasible limits (MinRange to MaxRange),
 * with a unit. Stored fields may be out of order or outside the limits; the Min and Max getters
 * correct this on read, while IsOutOfRange looks at the raw fields. Subclasses change behaviour by
 * overriding the virtual getters, which the clamping and equality code read.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public class Range : ObservableObject, IRange, ICloneable
    {
        protected double _min, _max;
        protected double _minRange, _maxRange;
        protected string _unit;

        [Description("Lower limit for the target's value.")]
        public virtual double Min
        {
            // The checks run in order, limits before the pair. With limits 0 to 100, a _min of 120
            // reads as 100; with _min 60 and _max 40, Min reads as 40.
            get
            {
                if (this._min > this.MaxRange)
                    return this.MaxRange;
                if (this._min < this.MinRange)
                    return this.MinRange;
                if (this._min > this._max)
                    return this._max;
                return this._min;
            }
            set
            {
                this._min = value;
                RaisePropertyChanged(nameof(Min));
                RaisePropertyChanged(nameof(IsOutOfRange));
            }
        }

        [Description("Upper limit for the target's value.")]
        public virtual double Max
        {
            // Mirrors Min: with _min 60 and _max 40 inside the limits, Max reads as 60, so an
            // inverted pair reads as a single point.
            get
            {
                if (this._max > this.MaxRange)
                    return this.MaxRange;
                if (this._max < this.MinRange)
                    return this.MinRange;
                if (this._max < this._min)
                    return this._min;
                return this._max;
            }
            set
            {
                this._max = value;
                RaisePropertyChanged(nameof(Max));
                RaisePropertyChanged(nameof(IsOutOfRange));
            }
        }
    
        [Description("Minimum for the acceptable target value.")]
        public virtual double MinRange
        {
            get => _minRange;
            set
            {
                _minRange = value;
                RaisePropertyChanged(nameof(MinRange));
                RaisePropertyChanged(nameof(IsOutOfRange));
            }
        }

        [Description("Maximum for the acceptable target value.")]
        public virtual double MaxRange
        {
            get => _maxRange;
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

        [Description("True if the range exceeds the maximum or is less than the minimum, false otherwise.")]
        public bool IsOutOfRange
        { 
            // Checks the raw fields against the limits; an inverted Min/Max pair that lies inside
            // the limits is not reported.
            get => _min < MinRange || _max > MaxRange;
        }

        public object Clone()
        {
            // Shallow copy of every field, returned as object, so callers cast it to the concrete
            // type.
            return this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (obj is null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            // Return true if the fields match.
            var other = obj as Range;
            // Compares through the getters, so the clamped values decide equality; a null unit
            // matches only a null unit. Doubles are compared exactly here, unlike the tolerant
            // IsEqual methods.
            return (this.Unit?.Equals(other.Unit) ?? (other.Unit is null))
                && this.Min.Equals(other.Min)
                && this.Max.Equals(other.Max)
                && this.MinRange.Equals(other.MinRange)
                && this.MaxRange.Equals(other.MaxRange);
        }

        public override int GetHashCode()
        {
            // Hashes the same getter values that Equals compares, so equal ranges hash alike.
            // Because the setters change those values, a range must not be modified while it
            // serves as a hash key.
            return (Unit, Min, Max, MinRange, MaxRange).GetHashCode();
        }
    }
}
