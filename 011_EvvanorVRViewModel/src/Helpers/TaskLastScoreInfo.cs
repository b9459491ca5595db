/*
 * Pairs a statistic with one score point and exposes them as flat read-only values: Date and Value
 * come from the point's X and Y, the rest from the statistic.
 */
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;


namespace Evvanor.VR.ViewModel.Helpers
{
    public class TaskLastScoreInfo
    {
        public StatisticBaseInfo Statistic { get; set; }
        public DataPointEx Score { get; set; }

        /// <summary>
        /// Both Score and Statistic must be set before any getter is read.
        /// </summary>
        public System.DateTime Date { get { return Score.X; } }
        public double Value { get { return Score.Y; } }
        public string Unit { get { return Statistic.Unit; } }
        public string Name { get { return Statistic.Name.ToLower();} }
        public StatisticCategories ParentType { get { return Statistic.StatisticCategory; } }
        public int StatisticType { get { return Statistic.StatisticType; } }
    }
}
