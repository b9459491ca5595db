/*
 * Wraps a numeric value with a unit and formats it for display. This covers rounding, a dash for
 * NaN, and conversion to the complementary unit when the UnitSystems instance from InstanceFactory
 * is imperial. RoundedValueWithUnit does the rounding and sign tests.
 * RoundedValueWithMetricalConversion overrides Value and Unit so metric units are converted when
 * read. DescribedValueWithUnit adds a localized prefix, and BalanceComplementaryValues shows two
 * described values side by side. The unit system is looked up on each read, so the same object
 * renders differently after the setting changes.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.Utility
{
    public class DescribedValueWithUnit : RoundedValueWithMetricalConversion
    {
        /// <summary>
        /// Resolved once in the constructor and used by Prefix to look up the prefix text.
        /// </summary>
        protected IDialogService dialogService;
        protected string _prefix;

        public DescribedValueWithUnit(double metricalValue, string metricalUnit, string prefix = "", int precision = 0)
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            Value = metricalValue;
            Unit = metricalUnit;
            Precision = precision;
            Prefix = prefix;
        }

        /// <summary>
        /// NaN renders as the prefix followed by a dash. When the imperial system is active and
        /// StaticHelpers.CanUnitBeConverted accepts Unit, the converted value and complementary
        /// unit are shown. Otherwise the rounded value and Unit are shown.
        /// </summary>
        public override string ValueToShow
        {
            get
            {
                if (IsNan)
                    return string.Format("{0}-", Prefix);

                if (InstanceFactory.GetInstance<UnitSystems>() == UnitSystems.imperial && StaticHelpers.CanUnitBeConverted(Unit))
                {
                    var complementaryUnit = StaticHelpers.GetComplementaryUnit(Unit);
                    return string.Format("{0}{1}{2}", Prefix, StaticHelpers.ConvertValue(RoundedValue, Unit, complementaryUnit), complementaryUnit);

                }

                return string.Format("{0}{1}{2}", Prefix, RoundedValue, Unit);
            }
        }

        public string Prefix
        {
            get
            {
                // A null or empty prefix is returned unchanged with no lookup. Otherwise the key
                // is passed to dialogService.GetText and a colon and space are appended.
                if (string.IsNullOrEmpty(_prefix))
                    return _prefix;
                
                return string.Format("{0}: ", dialogService.GetText(_prefix));
            }

            set
            {
                _prefix = value;
            }
        }

        public string DescribedRoundedValue
        {
            // Unlike ValueToShow, this has no NaN case and no unit.
            get { return Prefix + RoundedValue.ToString(); }
        }


    }

    public class BalanceComplementaryValues : IValueWithUnit
    {
        public DescribedValueWithUnit FirstValue { get; protected set; }
        public DescribedValueWithUnit ComplementaryValue { get; }
        protected string _unit;

        /// <summary>
        /// Both parts share the same unit and precision. Value keeps only the first value,
        /// unconverted.
        /// </summary>
        public BalanceComplementaryValues(double value, double complementaryValue, string valuePrefix, string complementaryPrefix, string unit, int precision=0)
        {
            FirstValue= new DescribedValueWithUnit(value, unit, valuePrefix, precision);
            ComplementaryValue = new DescribedValueWithUnit(complementaryValue, unit, complementaryPrefix, precision);
            this.Unit = unit;
            this.Value = value;
        }

        public string ValueToShow
        {
            get
            {
                return string.Format("{0} {1}", FirstValue.ValueToShow, ComplementaryValue.ValueToShow);
            }
        }

        public string Unit
        {
            get { return _unit; }
            set
            {
                // Spaces are removed on set, and a null unit throws from Replace.
                _unit = value.Replace(" ", "");
            }
        }
        /// <summary>
        /// Counts as NaN only when both parts are NaN.
        /// </summary>
        public bool IsNan => FirstValue.IsNan && ComplementaryValue.IsNan;

        public double Value { get; set; }
    }

    public class RoundedValueWithMetricalConversion : RoundedValueWithUnit
    {

        /// <summary>
        /// Units that IsMetricalUnit treats as metric. A match must be exact, including the
        /// superscript ².
        /// </summary>
        protected const string Metrical_cm = "cm";
        protected const string Metrical_cm_s = "cm/s";
        protected const string Metrical_m_s = "m/s";
        protected const string Metrical_cm_s2 = "cm/s²";
        protected const string Metrical_m_s2 = "m/s²";
        protected const string Metrical_cm2 = "cm²";
        protected const string Metrical_kg = "kg";


        protected double _value;

        protected RoundedValueWithMetricalConversion() : base()
        {

        }

        public RoundedValueWithMetricalConversion(double value, string unit) : base()
        {
            this.Value = value;
            this.Unit = unit;
        }

        /// <summary>
        /// The getter shows the converted unit with FormatUnit spacing. The setter strips spaces,
        /// so "cm / s" is stored as "cm/s" and matches IsMetricalUnit.
        /// </summary>
        public override string Unit
        {
            get { return FormatUnit(ConvertedUnit); }
            set { _unit = value.Replace(" ", ""); }
        }

        /// <summary>
        /// Under imperial units, a metric _value is passed through StaticHelpers.ConvertValue on
        /// each read. The stored number itself is never changed.
        /// </summary>
        public override double Value
        {
            get
            {
                if (NeedsMetricalConversion)
                {
                    return StaticHelpers.ConvertValue(_value, _unit);
                }

                return _value;
            }

            set
            {
                _value = value;
            }
        }

        public UnitSystems ActualUnitSystem
        {
            get
            {
                return InstanceFactory.GetInstance<UnitSystems>();
            }
        }

        public bool NeedsMetricalConversion
        {
            get
            {
                return ActualUnitSystem == UnitSystems.imperial && IsMetricalUnit(_unit);
            }
        }

        public string ConvertedUnit
        {
            get
            {
                if (NeedsMetricalConversion)
                    return StaticHelpers.GetComplementaryUnit(_unit);
                else return _unit;
            }
        }

        /// <summary>
        /// The feet-and-inches form is used only when conversion applies and SplitToDualUnit
        /// recognises the converted unit. Every other case falls back to ValueToShow.
        /// </summary>
        public string ValueDualUnit
        {
            get
            {
                if (NeedsMetricalConversion)
                {
                    var valueDualUnit = SplitToDualUnit(RoundedValue, ConvertedUnit);

                    if (String.IsNullOrEmpty(valueDualUnit))
                        return ValueToShow;
                    else
                        return valueDualUnit;
                }
                else
                    return ValueToShow;
            }
        }

        protected string SplitToDualUnit(double value, string unit)
        {
            switch (unit)
            {
                case "in":
                    // The cast to int truncates, so 70.9 is split as 70 inches.
                    return SplitToDualUnitInches((int)value);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Example: 70 gives 5 ft 10 in, 72 gives 6 ft, and 5 gives 0 ft 5 in. The inches part is
        /// added only when it is positive.
        /// </summary>
        protected string SplitToDualUnitInches(int value)
        {
            var feets = value / 12;
            var inches = value - feets * 12;

            var ft = feets.ToString() + " ft";
            if (inches > 0)
                ft = ft + " " + inches.ToString() + " in";

            return ft;
        }

        public static bool IsMetricalUnit(string unit)
        {
            return new[] { Metrical_cm, Metrical_cm_s, Metrical_m_s, Metrical_cm_s2, Metrical_m_s2, Metrical_cm2, Metrical_kg }.Contains(unit);
        }
    }


    public class RoundedValueWithUnit : IRoundedValueWithUnit
    {
        protected string _unit;
        /// <summary>
        /// The two-argument form rounds to two decimals.
        /// </summary>
        public RoundedValueWithUnit(double value, string unit) : this(value, unit, 2) { }
        public RoundedValueWithUnit(double value, string unit, int precision) : base()
        {
            this.Value = value;
            this.Unit = unit;
            this.Precision = precision;

        }

        /// <summary>
        /// The default state is NaN with an empty unit and zero precision, so ValueToShow yields a
        /// dash until a value is set. Derived constructors chain here, and these assignments go
        /// through their overridden setters.
        /// </summary>
        public RoundedValueWithUnit() : base()
        {
            this.Unit = "";
            this.Value = double.NaN;
            Precision = 0;
        }


        public virtual double Value { get; set; }

        public int Precision { get; set; }

        public virtual string Unit
        {
            get { return FormatUnit(_unit); }
            set { _unit = value.Replace(" ", ""); }
        }

        public virtual string ValueToShow
        {
            get
            {
                if (IsNan)
                    return "-";

                if (InstanceFactory.GetInstance<UnitSystems>() == UnitSystems.imperial && StaticHelpers.CanUnitBeConverted(Unit))
                {
                    var complementaryUnit = StaticHelpers.GetComplementaryUnit(Unit);
                    return string.Format("{0:0.#}{1}", StaticHelpers.ConvertValue(RoundedValue, Unit, complementaryUnit), complementaryUnit);
                }
                else
                {
                    return RoundedValue.ToString() + Unit;
                }
            }
        }

        public string RoundedValueToShow
        {
            get
            {
                if (IsNan)
                    return "-";
                else
                    return RoundedValue.ToString();
            }
        }

        public double RoundedValue
        {
            get
            {
                // Math.Round uses banker's rounding by default, so 2.5 at precision 0 gives 2 and
                // 3.5 gives 4.
                return Math.Round(Value, Precision);
            }
        }

        public double RoundedAbsValue
        {
            get
            {
                return Math.Round(Math.Abs(Value), Precision);
            }
        }

        public string SignedValueToShow
        {
            get
            {
                // Tests the unrounded Value, so 0.004 at precision 2 still gets a plus sign in
                // front of 0.
                if (Value > 0)
                    return "+" + ValueToShow;
                else
                    return ValueToShow;
            }
        }

        public string AbsValueToShow
        {
            get
            {
                // Checks the raw Value for NaN and uses RoundedAbsValue, without the imperial
                // conversion that ValueToShow applies.
                if (double.IsNaN(Value))
                    return "-";
                else
                    return RoundedAbsValue.ToString() + Unit;
            }
        }

        public bool IsNan
        {
            get { return double.IsNaN(RoundedValue); }
        }

        public bool IsNonNegative
        {
            get { return IsPositive || IsZero; }
        }

        public bool IsPositive
        {
            get { return RoundedValue > 0; }
        }

        public bool IsNegative
        {
            get { return RoundedValue < 0; }
        }

        /// <summary>
        /// Because the value is rounded first, -0.004 at precision 2 counts as zero rather than
        /// negative.
        /// </summary>
        public bool IsZero
        {
            get { return RoundedValue == 0; }
        }

        public bool IsSign
        {
            get { return !IsNan && !IsZero; }
        }

        /// <summary>
        /// StaticHelpers.GetSpaceForUnit decides the separator placed before the unit.
        /// </summary>
        protected string FormatUnit(string unit)
        {
            return StaticHelpers.GetSpaceForUnit(unit) + unit;
        }
    }

    public abstract class ValueWithUnit : IValueWithUnit
    {
        public abstract double Value
        {
            get;
            set;
        }

        public abstract string Unit
        {
            get;
            set;
        }

        /// <summary>
        /// Prints the raw value with no rounding and no unit spacing. Unlike
        /// RoundedValueWithUnit.ValueToShow, it is not virtual.
        /// </summary>
        public string ValueToShow
        {
            get
            {
                if (double.IsNaN(Value))
                    return "-";
                else
                    return Value.ToString() + Unit;
            }
        }
        public bool IsNan
        {
            get { return double.IsNaN(Value); }
        }
    }
}
