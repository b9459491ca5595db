namespace Evvanor.Common.Utility
{
    public interface IRoundedValueWithUnit : ISingleValueWithUnit, IValueWithUnit
    {
        int Precision { get; set; }                 // number of digits after comma
        double RoundedValue { get; }                // value rounded
        double RoundedAbsValue { get; }             // absolute value rounded
    }
}
