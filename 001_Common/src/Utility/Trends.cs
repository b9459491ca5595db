/*
 * Computes trend figures from score series behind the ITrend interface. PercentTrend gives the
 * percent change between a first and a last value. LinearTrend gives a least-squares slope.
 * PeriodTrend feeds that slope with values rescaled to a percent of the first point and x
 * positions rescaled to periods. Results are computed once in the constructors and stored in
 * Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.Common.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PercentTrend : ITrend
    {
        public double First { get; protected set; }
        public double Last { get; protected set; }
        public double Value { get; protected set; }
        public string Unit { get; protected set; }


        /// <summary>
        /// Last is fixed to the final score, and each score in turn is tried as First until the
        /// change is within trendBound. NaN never passes the test, so zero first values are
        /// skipped. Example: scores [10, 50, 55] with bound 20. First 10 gives 450 and is rejected;
        /// first 50 gives 10 and is kept. An empty list throws from Last().
        /// </summary>
        public PercentTrend(List<double> scores, double trendBound)
        {
            Unit = "%";
            this.Last = scores.Last();
            foreach (var firstValue in scores)
            {
                this.First = firstValue;
                this.Value = CalculatePercentTrend();
            
                if (Value != double.NaN && Math.Abs(Value) <= trendBound)
                    break;
            }
        }

        public PercentTrend(List<double> scores)
        {
            // Uses the first finite, non-zero score. If there is none, First falls back to 0,
            // which makes Value NaN.
            this.First = GetProperFirstValue(scores);
            this.Last = scores.Last();
            Unit = "%";
            this.Value = CalculatePercentTrend();
        }

        public PercentTrend(double first, double last) : this(first, last, 2) { }

        public PercentTrend(double first, double last, int precision)
        {
            this.First = first;
            this.Last = last;
            Unit = "%";
            this.Value = CalculatePercentTrend();
        }

        public double CalculatePercentTrend()
        {
            if (First == 0)
                return double.NaN;

            // Dividing by the absolute first value ties the sign to the direction of change: First
            // -10 and Last -5 give +50.
            return (Last - First) / Math.Abs(First) * 100;
        }

        protected double GetProperFirstValue(List<double> scores)
        {
            return scores.FirstOrDefault(s => s != 0 && !double.IsNaN(s) && !double.IsInfinity(s));
        }
    }

    public class LinearTrend : ITrend
    {
        public double Value { get; protected set; }
        public string Unit { get; protected set; }

        public double[] X { get; protected set; }
        public double[] Y { get; protected set; }
        public double A { get; protected set; }
        /// <summary>
        /// The intercept is derived on every read from the current means and slope.
        /// </summary>
        public double B { get { return YMean - A * XMean; } }

        public double YMean { get { return Y.Average(); } }
        public double XMean { get { return X.Average(); } }

        public LinearTrend(double[] yPoints, double[] xPoints, string unit)
        {
            this.Y = yPoints;
            this.X = xPoints;
            this.Unit = unit;

            this.A = CalculateA();
            this.Value = A;
        }

        protected LinearTrend()
        {

        }

        /// <summary>
        /// Least-squares slope, sum((x-x̄)(y-ȳ)) / sum((x-x̄)²). For x [0,1,2] and y [1,3,5] this
        /// gives 4/2 = 2, and B = 3 - 2·1 = 1. Y needs at least as many points as X. If all x
        /// values are equal, the denominator is 0 and the result is NaN or infinite.
        /// </summary>
        public double CalculateA()
        {
            var deltaX = X.Select(e => e - XMean).ToArray();
            var deltaY = Y.Select(e => e - YMean).ToArray();

            var deltaCrossMultiplication = new List<double>();
            for (int i = 0; i < deltaX.Count(); i++)
            {
                deltaCrossMultiplication.Add(deltaX[i] * deltaY[i]);
            }

            var sumCrossMultiplication = deltaCrossMultiplication.Sum();
            var deltaXPowerSumed = deltaX.Sum(e => e * e);

            return sumCrossMultiplication / deltaXPowerSumed;
        }


    }

    public class PeriodTrend : LinearTrend
    {
        public double[] YOrigin { get; protected set; }
        public double[] XOrigin { get; protected set; }
        public double PeriodLength { get; protected set; }

        /// <summary>
        /// Example: x [0,7,14] with periodLength 7 rescales to [0,1,2], and y [10,12,14] becomes
        /// [100,120,140]. The slope of 20 then reads as 20 percent per period. A first y of 0 turns
        /// every scaled point into an infinity or NaN.
        /// </summary>
        public PeriodTrend(double[] yPoints, double[] xPoints, double periodLength) : base()
        {
            PeriodLength = periodLength;
            YOrigin = yPoints;
            XOrigin = xPoints;

            Y = ResizeYAxis(yPoints);
            X = ResizeXAxis(xPoints, periodLength);

            Unit = "%";

            this.A = CalculateA();
            this.Value = A;
        }
        private double[] ResizeYAxis(double[] y)
        {            
            var reference = y.First();
            return y.Select(e => e / Math.Abs(reference) * 100).ToArray();

        }
        private double[] ResizeXAxis(double[] x, double periodLength)
        {
            var ratio = (x.Max() - x.Min()) / periodLength;
            return Normalize(x, ratio).ToArray();
        }

        #region Normalization utils
        public static IEnumerable<double> Normalize(IEnumerable<double> sequence)
        {
            return Normalize(sequence, 1.0);
        }

        /// <summary>
        /// Maps the minimum to 0 and the maximum to max, and a constant sequence yields all zeros.
        /// The sequence is enumerated three times, and an empty one throws on first enumeration.
        /// </summary>
        public static IEnumerable<double> Normalize(IEnumerable<double> sequence, double max)
        {
            double xMax = sequence.Max();
            double xMin = sequence.Min();

            foreach (var val in sequence)
            {
                if ((xMax - xMin) == 0)
                {
                    yield return 0;
                    continue;
                }

                yield return ((val - xMin) / (xMax - xMin)) * max;

            }
        }
        #endregion
    }
}
