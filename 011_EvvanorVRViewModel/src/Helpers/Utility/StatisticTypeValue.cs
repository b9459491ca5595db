/*
 * Holds one named statistic value with its unit; Value may be null, and all three properties stay
 * writable after construction.
 */
namespace Evvanor.VR.ViewModel.Helpers.Utility
{
    public class StatisticTypeValue
    {
        public string Name { get; set; }
        public double? Value { get; set; }
        public string Unit { get; set; }

        public StatisticTypeValue(string name, double? value, string unit)
        {
            this.Name = name;
            this.Value = value;
            this.Unit = unit;
        }
    }
}
