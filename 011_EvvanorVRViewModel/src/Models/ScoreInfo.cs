/*
 * Pairs one data point with the statistic it belongs to, taking the point's X as the date and Y as
 * the raw value. ValueForTrend is recomputed on every read through the server's conversion for
 * that statistic's category and type.
 */
using System;
using Server = Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Models
{
    public class ScoreInfo
    {
        public Server.StatisticInfo StatisticInfo { get; private set; }
        public DateTime Date { get; private set; }
        public double Value { get; private set; }
        public double ValueForTrend { get { return Server.StatisticTypeResults.GetStatisticValueForTrend(Value, StatisticInfo.Category, StatisticInfo.Type); } }

        public ScoreInfo(Server.DataPointEx score, Server.StatisticInfo statistic)
        {
            StatisticInfo = statistic;
            Date = score.X;
            Value = score.Y;
        }
    }
}
