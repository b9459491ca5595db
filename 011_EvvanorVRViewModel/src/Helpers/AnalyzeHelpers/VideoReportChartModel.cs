/*
 * Holds a list of data points with two integer codes, a statistic category and a statistic type.
 * All three are set once in the constructor and exposed read-only.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    public class VideoReportChartModel
    {
        private List<DataPointEx> _rawData;
        private int _statisticCategory;
        private int _statisticType;

        public VideoReportChartModel(List<DataPointEx> rawData, int statisticCategory, int statisticType)
        {
            // The list reference is stored as passed and handed out as is by RawData, so changes
            // to its contents are visible to every holder.
            _rawData = rawData;
            _statisticCategory = statisticCategory;
            _statisticType= statisticType;
        }

        public List<DataPointEx> RawData { get { return _rawData; } }
        public int StatisticCategory { get { return _statisticCategory; } }
        public int StatisticType { get { return _statisticType; } }
    }
}
