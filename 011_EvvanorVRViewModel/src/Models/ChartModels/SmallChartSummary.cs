/*
 * Computes summary statistics for the data behind a small chart model (count, min, max, mean and
 * sum) and draws them onto that model's plot. Every statistic is recomputed on each access from
 * DataPoints. DataPoints takes points from the model according to its concrete type and drops NaN
 * and the double extremes. DrawSummaryOnSmallChartPlot first tags the existing series with the
 * default tracker. When at least two samples remain, it then adds min and max dot series with text
 * labels and a horizontal mean line, using a time-weighted or plain mean chosen from the model
 * type in GetMeanType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Evvanor.VR.Shared;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallChartSummary
    {
        /// <summary>
        /// Interval weights each value by the seconds since the previous point, where the first
        /// value is measured against the chart's start time; Arithmetical is the plain average;
        /// None suppresses the mean line.
        /// </summary>
        public enum MeanTypes
        {
            Interval,
            Arithmetical,
            None
        }



        /// <summary>
        /// Every summary value is read from this model, and all drawing goes into its
        /// SmallPlotModel.
        /// </summary>
        protected SmallChartModel _smallChartModel;

        //for test only
        public static SmallChartSummary Fake()
        {
            var smallChartSummary = new SmallChartSummary(SmallChartModel.Fake());
            smallChartSummary.DrawSummaryOnSmallChartPlot();
            return smallChartSummary;
        }
        public SmallChartSummary(SmallChartModel smallChartModel)
        {
            _smallChartModel = smallChartModel;
        }

        /// <summary>
        /// Each call appends new min/max series and annotations without removing earlier ones, so a
        /// second call duplicates them. The tracker step runs first so that only series already on
        /// the plot get the "Default" key, and the min/max series added afterwards keep their own
        /// key.
        /// </summary>
        public void DrawSummaryOnSmallChartPlot()
        {
            AddTrackerToMainSeries();

            if (ShowSummary)
            {
                if (ShowMinMaxOnPlot)
                {
                    AddMinMaxPointsToChart();
                }

                if (ShowMean)
                {
                    AddMeanToChart();
                }
            }
        }
        public SmallChartModel SmallChartModel { get { return _smallChartModel; } }

        public int StatisticType
        {
            get
            {
                return SmallChartModel.Statistic.StatisticType;
            }
        }

        public string Unit
        {
            get
            {
                
                return SmallChartModel.Unit;
            }
        }
        public StatisticCategories StatisticCategory
        {
            get
            {
                return SmallChartModel.Statistic.StatisticCategory;
            }
        }
        
        public int NOSamples
        {
            get
            {
                return DataPoints.Count;
            }
        }

        /// <summary>
        /// With no samples this returns a placeholder point with a NaN value at DateTime.MinValue;
        /// otherwise the fold keeps the left point on ties, so Y values 3, 1, 1 yield the second
        /// point.
        /// </summary>
        public DataPointEx MinDPValue
        {
            get
            {
                if (NOSamples == 0)
                    return new DataPointEx(DateTime.MinValue, Double.NaN, null, null, 0, 0);

                return DataPoints.Aggregate((i1, i2) => i1.Y <= i2.Y ? i1 : i2);
            }
        }

        /// <summary>
        /// Same fold as MinDPValue with the comparison reversed, so the earliest of equal maxima
        /// wins.
        /// </summary>
        public DataPointEx MaxDPValue
        {
            get
            {
                if (NOSamples == 0)
                    return new DataPointEx(DateTime.MinValue, Double.NaN, null, null, 0, 0);

                return DataPoints.Aggregate((i1, i2) => i1.Y >= i2.Y ? i1 : i2);
            }
        }

        /// <summary>
        /// NaN for an empty list, and also, through MeanType, for a single sample or for a model
        /// type that has no mean.
        /// </summary>
        public double Mean
        {
            get
            {
                if (NOSamples == 0)
                    return Double.NaN;

                switch (MeanType)
                {
                    case MeanTypes.Interval: return CalculateIntervalTimeMean();
                    case MeanTypes.Arithmetical: return Values.Average();
                    default: return Double.NaN;
                }
            }
        }

        public double MinValue { get { return MinDPValue.Y; } }

        public double MaxValue { get { return MaxDPValue.Y; } }

        /// <summary>
        /// NaN rather than 0 when no valid samples remain.
        /// </summary>
        public double Sum
        {
            get
            {
                if (NOSamples == 0)
                    return Double.NaN;

                return Values.Sum();
            }
        }

        /// <summary>
        /// True for zero or one valid sample, which turns off the summary, the min/max markers and
        /// the mean.
        /// </summary>
        public bool IsSingleValue { get { return NOSamples < 2; } }

        /// <summary>
        /// Only MultiChartModel supplies a title; every other model gets an empty string.
        /// </summary>
        public string SummaryTitle
        {
            get
            {
                if (SmallChartModel is MultiChartModel)
                    return (SmallChartModel as MultiChartModel)?.ChartSummaryTitle;
                else
                    return "";

            }
        }
        public bool ShowSummary { get { return !IsSingleValue; } }

        /// <summary>
        /// Colour bar charts can still get a mean line but never the min/max dots and labels.
        /// </summary>
        public bool ShowMinMaxOnPlot { get { return !IsSingleValue && !(SmallChartModel is SmallColorBarChartModel); } }

        /// <summary>
        /// True for exactly one category/type pair, while Sum itself is computed for any chart.
        /// </summary>
        public bool ShowSum { get {
                if (StatisticCategory == StatisticCategories.LiftMovementEvent && StatisticType == 18 /*Arm angle changes*/)
                    return true;
                else
                    return false;
            } }
        public bool ShowMean
        {
            get
            {
                return MeanType != MeanTypes.None;
            }
        }

        public MeanTypes MeanType
        {
            get
            {
                if (IsSingleValue)
                    return MeanTypes.None;

                return GetMeanType();
            }
        }

        /// <summary>
        /// Values, Dates and DataPoints build new lists on every access; Values[i] and Dates[i]
        /// come from the same point as long as the model's points do not change between the two
        /// reads.
        /// </summary>
        private List<double> Values
        {
            get
            {
                return DataPoints.Select(dp => dp.Y).ToList();
            }
        }

        private List<DateTime> Dates
        {
            get
            {
                return DataPoints.Select(dp => dp.X).ToList();
            }
        }

        private List<DataPointEx> DataPoints
        {
            get
            {
                // Points whose Y is double.MinValue, double.MaxValue or NaN are excluded from
                // every statistic, including the count.
                return GetDataPointsToCalculateChartSummary().Where(dp => dp.Y != double.MinValue && dp.Y != double.MaxValue && !Double.IsNaN(dp.Y)).ToList();
            }
        }

        #region private methods
        /// <summary>
        /// Checks run in order and the first matching type wins. Bar and balance charts get a
        /// time-weighted mean, end-value and ECG charts get none, and any type not listed also gets
        /// none.
        /// </summary>
        private MeanTypes GetMeanType()
        {
            if (SmallChartModel is SmallEndValueOnlyChartModel)
                return MeanTypes.None;

            if (SmallChartModel is SmallECGChartModel)
                return MeanTypes.None;

            if (SmallChartModel is SmallBarChartModel)
                return MeanTypes.Interval;

            if (SmallChartModel is SmallBalanceChartModel)
                return MeanTypes.Interval;

            if (SmallChartModel is SmallEventBarTimeChartModel)
                return MeanTypes.Arithmetical;

            if (SmallChartModel is SmallLineAreaChartModel)
                return MeanTypes.Arithmetical;

            if (SmallChartModel is SmallBalanceDeviationChartModel)
                return MeanTypes.Arithmetical;

            if (SmallChartModel is SmallLineAreaDeviationChartModel)
                return MeanTypes.Arithmetical;

            if (SmallChartModel is SmallGoNoGoChartModel)
                return MeanTypes.Arithmetical;

            return MeanTypes.None;
        }

        private double CalculateIntervalTimeMean()
        {
        
            // The first value's interval starts at this time, taken from the model for the current
            // statistic, rather than at the first data point.
            DateTime timeStarted = SmallChartModel.FirstPointInSmallChart(SmallChartModel.Statistic);

            return CalculateIntervalTimeMean(timeStarted);
        }

        /// <summary>
        /// Prepending the start time makes the date list one longer than the value list, so the
        /// intervals derived from it pair one to one with the values.
        /// </summary>
        private double CalculateIntervalTimeMean(DateTime timeStarted)
        {
            List<DateTime> tempDates = new List<DateTime>(Dates);
            tempDates.Insert(0, timeStarted);
            return CalculateIntervalTimeMean(tempDates);
        }

        /// <summary>
        /// Example: start at t0 and points at t0+10s (value 4) and t0+30s (value 10) give offsets
        /// 0, 10, 30, weights 10 and 20, and a mean of (4·10 + 10·20) / 30 = 8.
        /// </summary>
        private double CalculateIntervalTimeMean(List<DateTime> dates)
        {
            var weightsSequence = CenterDatesToFirst(dates).ToList();
            var weights = SequenceInterval(weightsSequence);

            return CalculateWeightMean(Values, weights);
        }

        /// <summary>
        /// Offsets are relative to the first date, which is the inserted start time; this shift
        /// leaves the differences between neighbours unchanged.
        /// </summary>
        private IEnumerable<double> CenterDatesToFirst(List<DateTime> dates)
        {
            DateTime reference = dates.FirstOrDefault();
            foreach (var date in dates)
                yield return (date - reference).TotalSeconds;
        }


        /// <summary>
        /// Returns one entry fewer than the input, and an empty list for zero or one element.
        /// </summary>
        private List<double> SequenceInterval(List<double> sequence)
        {
            List<double> interval = new List<double>();

            for (int i = 1; i < sequence.Count; i++)
                interval.Add(sequence[i] - sequence[i - 1]);

            return interval;
        }


        /// <summary>
        /// Returns NaN on a length mismatch; if the weights sum to zero, the division yields NaN or
        /// an infinity.
        /// </summary>
        private double CalculateWeightMean(List<double> values, List<double> weights)
        {
            if (values.Count != weights.Count)
                return double.NaN;

            double weightedValueSum = 0;
            for (int i = 0; i < values.Count; i++)
                weightedValueSum += values[i] * weights[i];

            return weightedValueSum / weights.Sum();
        }

        /// <summary>
        /// Multi charts and colour bar charts supply their own prepared point lists; every other
        /// model falls back to the raw statistic points.
        /// </summary>
        private List<DataPointEx> GetDataPointsToCalculateChartSummary()
        {
            List<DataPointEx> dataPointsSummary = new List<DataPointEx>();

            if (SmallChartModel is MultiChartModel)
            {
                dataPointsSummary = (SmallChartModel as MultiChartModel)?.DataPointsToCalculateChartSummary;
            }
            else if (SmallChartModel is SmallColorBarChartModel)
            {
                dataPointsSummary = (SmallChartModel as SmallColorBarChartModel).DataPointsForChart;
            }
            else
            {
                dataPointsSummary = SmallChartModel.Statistic.DataPoints.ToList();
            }

            return dataPointsSummary;

        }
        /// <summary>
        /// Sets the "Default" key on each series present at call time and turns off interpolation
        /// on line series, so the tracker reports actual samples rather than positions between
        /// them.
        /// </summary>
        private void AddTrackerToMainSeries()
        {
            foreach (var serie in SmallChartModel.SmallPlotModel.Series)
            {
                serie.TrackerKey = "Default";
                if (serie is LineSeries)
                {
                    (serie as LineSeries).CanTrackerInterpolatePoints = false;
                }
            }
        }

        private void AddMinMaxPointsToChart()
        {
            DataPoint minPoint = ConvertToDataPoint(MinDPValue);
            AddPointSeriesToChart(minPoint, OxyColors.Yellow, "min");
            AddMinAnnotation(minPoint);

            DataPoint maxPoint = ConvertToDataPoint(MaxDPValue);
            AddPointSeriesToChart(maxPoint, OxyColors.OrangeRed, "max");
            AddMaxAnnotation(maxPoint);
        }

        /// <summary>
        /// The single-point series is keyed "MinMaxTracker", distinct from the "Default" key of the
        /// data series, and its Tag holds "min" or "max".
        /// </summary>
        private void AddPointSeriesToChart(DataPoint point, OxyColor color, string tagName)
        {
            LineSeries minSeries = CreateDotSeries(color);
            minSeries.Points.Add(point);
            minSeries.TrackerKey = "MinMaxTracker";
            minSeries.Tag = tagName;
            SmallChartModel.SmallPlotModel.Series.Add(minSeries);
        }

        /// <summary>
        /// The -6 offset here and the +6 offset for max move the two labels in opposite vertical
        /// directions from their points.
        /// </summary>
        private void AddMinAnnotation(DataPoint point)
        {
            TextAnnotation annotation = LegendAnnotation(point, "min");
            annotation.Offset = new ScreenVector(0, -6);
            SmallChartModel.SmallPlotModel.Annotations.Add(annotation);
        }

        private void AddMaxAnnotation(DataPoint point)
        {
            TextAnnotation annotation = LegendAnnotation(point, "max");
            annotation.Offset = new ScreenVector(0, 6);
            SmallChartModel.SmallPlotModel.Annotations.Add(annotation);
        }

        /// <summary>
        /// The line colour is transparent so only the circle marker shows; the given colour is
        /// applied at alpha 200.
        /// </summary>
        private LineSeries CreateDotSeries(OxyColor color)
        {
            OxyColor seriesColor = OxyColor.FromAColor(200, color);

            return new LineSeries
            {
                Color = OxyColors.Transparent,
                MarkerSize = 2,
                MarkerStrokeThickness = 1,
                MarkerType = MarkerType.Circle,
                MarkerStroke = seriesColor,
                MarkerFill = seriesColor
            };

        }

        /// <summary>
        /// The line's Y is the Mean at the moment of drawing; later data changes do not move it.
        /// </summary>
        private void AddMeanToChart()
        {
            LineAnnotation meanLine = CreateMeanAnnotation();
            SmallChartModel.SmallPlotModel.Annotations.Add(meanLine);
        }

        private DataPoint ConvertToDataPoint(DataPointEx point)
        {
            return new DataPoint(DateTimeAxis.ToDouble(point.X), point.Y);
        }
        /// <summary>
        /// The text is centred on the point itself and drawn above the series; any displacement
        /// comes from the Offset the callers set.
        /// </summary>
        private TextAnnotation LegendAnnotation(DataPoint dp, string text)
        {
            TextAnnotation legendText = new TextAnnotation
            {
                Font = "Consolas",
                FontSize = 9,
                TextColor = OxyColors.Gray,
                TextPosition = dp,
                Layer = AnnotationLayer.AboveSeries,
                StrokeThickness = 0,
                TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Center,
                TextVerticalAlignment = OxyPlot.VerticalAlignment.Middle,
                Text = text
            };

            legendText.Text = legendText.Text;

            return legendText;
        }

        /// <summary>
        /// A horizontal line labelled "avg" in semi-transparent dark orange, placed at Y = Mean.
        /// </summary>
        private LineAnnotation CreateMeanAnnotation()
        {
            OxyColor annLine = OxyColor.FromAColor(200, OxyColors.DarkOrange);

            LineAnnotation lineAnn = new LineAnnotation()
            {
                StrokeThickness = 1.25,
                Color = annLine,
                Type = LineAnnotationType.Horizontal,
                TextColor = OxyColors.Gray,
                Text = "avg",
                FontSize = 9,
                X = 0,
                Y = Mean
            };

            return lineAnn;
        }
        #endregion
    }
}
