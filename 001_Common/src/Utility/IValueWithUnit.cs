namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Interface used for symbolic values with unit
    /// </summary>
    public interface IValueWithUnit
    {
        /// <summary>
        /// Numeric value of measure. Value may be abs or sign value.
        /// </summary>
        double Value { get; set; }

        /// <summary>
        /// Unit of measure. It may be unknown
        /// </summary>
        string Unit { get; set; }

        /// <summary>
        /// Value to show. If Value is NaN or Unit is empty then:
        ///     ValueToShow = Value
        /// else:
        ///     ValueToShow = string.Format("{0} {1}", Value, Unit)
        ///     So if Value == 1.0 && Unit == "kg" then ValueToShow == "1.0 kg"
        /// </summary>
        string ValueToShow { get; }

        /// <summary>
        /// Is value a NaN value
        /// </summary>
        bool IsNan { get; }
    }
}
