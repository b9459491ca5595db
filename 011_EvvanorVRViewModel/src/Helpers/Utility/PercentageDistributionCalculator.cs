using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.Helpers.Utility
{
    /// <summary>
    /// Calcutate percentages based on the Most Remainder Method
    /// https://en.wikipedia.org/wiki/Largest_remainder_method
    /// </summary>
    public class PercentageDistributionCalculator<TKey>
    {
        private int Sum => groupedData.Sum(gd => gd.Value);
        private int FloatingPointMultiplier => (int)Math.Pow(10 , decimalPlaces);
        private Dictionary<TKey, int> groupedData;
        private uint decimalPlaces;

        public static Dictionary<TKey, double> GetPercentageDistribution(Dictionary<TKey, int> groupedData, uint numberOfFloatingPoints = 0)
        {
            return new PercentageDistributionCalculator<TKey>(groupedData, numberOfFloatingPoints).GetPercentages();
        }

        private PercentageDistributionCalculator(Dictionary<TKey, int> groupedData, uint decimalPlaces)
        {
            this.groupedData = groupedData;
            this.decimalPlaces = decimalPlaces;
        }

        private Dictionary<TKey, double> GetPercentages()
        {
            var percentages = groupedData.ToDictionary(gd => gd.Key, gd => CalculatePercentages(gd.Value));
            var remaining = percentages.Sum(p => p.Value.Floor);

            percentages
                .OrderByDescending(p => p.Value.Remainder)
                .Take(100 * FloatingPointMultiplier - remaining)
                .ForEach(p => p.Value.Result += 1);

            return percentages.ToDictionary(p => p.Key, p => (double)p.Value.Result/ FloatingPointMultiplier);

        }

        private PercentageData CalculatePercentages(int count)
        {
            double percentageResult = (count * 100 * FloatingPointMultiplier) / (double)Sum;
            int floor = (int)Math.Floor(percentageResult);             
            double remainder = percentageResult - floor;
             
            return new PercentageData { Floor = floor , Remainder = remainder, Result = floor};
        } 


        private class PercentageData
        {
            public int Floor { get; set; }
            public double Remainder { get; set; }
            public int Result { get; set; }
        }
    }
}
