namespace Evvanor.Common.Utility
{
    public interface ISingleValueWithUnit : IValueWithUnit
    {
        string SignedValueToShow { get; }       // value to show with + or - 
        string AbsValueToShow { get; }          // absolute value to show as string
        bool IsPositive { get; }                // is value higher than 0
        bool IsNonNegative { get; }             // is value higher or equal zero
        bool IsNegative { get; }                // is value lower than 0
        bool IsZero { get; }                    // is value equal 0
        bool IsSign { get; }                    // is value higher or lower then 0
    }
}
