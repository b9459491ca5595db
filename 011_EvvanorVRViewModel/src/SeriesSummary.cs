/*
 * Stores the minimum, maximum and average for one series, tagged with a GammaPartType. Type
 * returns the enum's name as text, and ShowSummary is the only value that can change after
 * construction.
 */
using System;

namespace Evvanor.VR.ViewModel
{
    public class SeriesSummary
    {
        private double _min, _max, _avg;
        private bool _showSummary;
        private GammaPartType _type;

        public SeriesSummary(double min, double max, double avg, GammaPartType type, bool showSummary)
        {
            _min = min;
            _max = max;
            _avg = avg;
            _type = type;
            _showSummary = showSummary;
        }

        public double Min { get { return _min; } }

        public double Max { get { return _max; } }

        public double Avg { get { return _avg; } }

        public string Type { get { return _type.ToString(); } }

        public bool ShowSummary
        {
            get { return _showSummary; }
            set { _showSummary = value; }
        }
    }
}
