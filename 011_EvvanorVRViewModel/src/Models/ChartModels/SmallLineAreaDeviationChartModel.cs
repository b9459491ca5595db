/*
 * Plots a statistic's data points as one two-colour area series whose colour switches at
 * LimitValue, after a two-entry legend that names the directions. Print mode fades the fills and
 * sets the plot background to white.
 */
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Evvanor.VR.Shared;


namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallLineAreaDeviationChartModel : SmallTwoColorChartModel
    {

        public SmallLineAreaDeviationChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled) { }

        /// <summary>
        /// Lowers both fill alphas from the 100 set in getAreaSeries to 25 and thins the stroke;
        /// the background still turns white when no area series exists.
        /// </summary>
        public override void SwitchToPrintMode()
        {
            if (AreaSeries != null && AreaSeries is TwoColorAreaSeries)
            {
                TwoColorAreaSeries mySeries = AreaSeries as TwoColorAreaSeries;
                mySeries.Fill = OxyColor.FromAColor(25, mySeries.Fill);
                mySeries.Fill2 = OxyColor.FromAColor(25, mySeries.Fill2);
                mySeries.StrokeThickness = 1.0;
            }

            _smallPlotModel.PlotAreaBackground = OxyColors.White;
        }
        /// <summary>
        /// Read only when getAreaSeries builds the series, so it must be set before the points are
        /// added; changing it afterwards does not move the colour split.
        /// </summary>
        public double LimitValue { get; set; }


        /// <summary>
        /// With fewer than 180 samples every point gets a circle marker; from 180 upwards the area
        /// is drawn without markers.
        /// </summary>
        protected int maxNumberOfPoints { get { return 180; } }

        /// <summary>
        /// The two legend series are added before the area series, so they come first in the plot's
        /// series list.
        /// </summary>
        protected override void addDatapoints(PlotModel plotmodel)
        {
            addDefaultLegend(plotmodel);

            AreaSeries = getAreaSeries();
            plotmodel.Series.Add(AreaSeries);
            
            foreach (var item in Statistic.DataPoints)
            {
                var point = new DataPoint(DateTimeAxis.ToDouble(item.X), item.Y);
                AreaSeries.Points.Add(point);
            }

        }

        protected TwoColorAreaSeries getAreaSeries()
        {
            // ColorTwo is the primary colour and ColorOne the secondary, matching the second and
            // first legend entries from the base class.
            TwoColorAreaSeries answer = new TwoColorAreaSeries
            {
                Color = ColorTwo,
                Fill = OxyColor.FromAColor(100, ColorTwo),
                Color2 = ColorOne,
                Fill2 = OxyColor.FromAColor(100, ColorOne),
                Limit = this.LimitValue,
            };

            if (SamplesCount < maxNumberOfPoints)
            {
                answer.MarkerType = MarkerType.Circle;
            }

            return answer;
        }

        /// <summary>
        /// Only posture control statistics enable transparent pauses.
        /// </summary>
        protected override bool HasTransparentPauses { get { return Statistic.StatisticCategory == StatisticCategories.PostureControlEvent; } }
    }


}
