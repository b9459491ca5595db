/*
 * Static helpers that pick the start or end time of a chart range from a Statistic. Each one takes
 * the statistic's own time fields or the X of its first or last data point, or returns
 * DateTime.MinValue or MaxValue when there is nothing to use.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public static class ChartLastPoints
    {
        public static DateTime LastPointOrMaxValue(Statistic statistic)
        {
            // An empty DataPoints list makes LastOrDefault return null, so the ?? falls back to
            // DateTime.MaxValue.
            return statistic.DataPoints.LastOrDefault()?.X ?? DateTime.MaxValue;
        }

        public static DateTime MaxValue()
        {
            return DateTime.MaxValue;
        }

        public static DateTime StatisticTimeTo(Statistic statistic)
        {
            return statistic.TimeTo;
        }
    }

    public static class ChartFirstPoints
    {
        public static DateTime StatisticTimeStarted(Statistic statistic)
        {
            return statistic.TimeStarted;
        }

        public static DateTime FirstPointOrMinValue(Statistic statistic)
        {
            return statistic.DataPoints.FirstOrDefault()?.X ?? DateTime.MinValue;
        }

        public static DateTime MinValue()
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Starts from TimeStarted and switches to the first point's X only when that point's Y is
        /// exactly Double.MinValue. For example, a first point of (10:05, MinValue) gives 10:05,
        /// while an empty list or any other first Y keeps TimeStarted.
        /// </summary>
        public static DateTime StatisticTimeStartedOrMinValue(Statistic statistic)
        {
            DateTime val = statistic.TimeStarted;
            var firstDataPoint = statistic.DataPoints.FirstOrDefault();

            if(firstDataPoint != null && firstDataPoint.Y == Double.MinValue)
            {
                val = firstDataPoint.X;
            }

            return val;
        }
    }
}
