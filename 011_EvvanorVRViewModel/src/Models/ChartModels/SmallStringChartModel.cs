/*
 * Shows a statistic as a text value instead of a plot: the plot model is created empty, with no
 * axes or points, and adding data points is rejected.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallStringChartModel : SmallChartModel
    {

        public SmallStringChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false)
            : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {

        }

        protected override string SingleValueToDisplay
        {
            get
            {
                // Looks up the nominal description for the statistic's type and representative
                // value, lowercases its first character, and passes that string to
                // dialogService.GetText.
                var stringVal = Statistic.StatisticCategory.GetNominalValueDescription(Statistic.StatisticType, Statistic.RepresentativeValue)
                    .ToLowerFirstChar();
                return dialogService.GetText(stringVal);
            }
        }

        protected override void generatePlotModel()
        {
            this._smallPlotModel = new PlotModel
            {
                SubtitleFont = "Segoe UI",
                PlotMargins = new OxyThickness(double.NaN),
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = false,
                Padding = new OxyThickness(0)
            };
        }

        /// <summary>
        /// Always throws InvalidOperationException, so nothing may call it for this chart type.
        /// </summary>
        protected override void addDatapoints(PlotModel plotmodel)
        {
            throw new System.InvalidOperationException();
        }

    }
}
