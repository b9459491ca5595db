using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.Utility
{
    public static class ListExtensions
    {
        /// <summary>
        /// The differences between each value and the one before it.
        /// </summary>
        public static IEnumerable<double> CalculateDifferences(this List<double> values)
        {
            return values.Skip(1).Select((value, i) => value - values[i]);
        }

        /// <summary>
        /// The averages of each run of windowSize consecutive values.
        /// </summary>
        public static IEnumerable<double> GetMovingAverages(this List<double> values, int windowSize)
        {
            for (var i = 0; i + windowSize <= values.Count; i++)
            {
                yield return values.Skip(i).Take(windowSize).Average();
            }
        }

        public static void ForEach<T>(this IEnumerable<T> items, System.Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }
    }
}
