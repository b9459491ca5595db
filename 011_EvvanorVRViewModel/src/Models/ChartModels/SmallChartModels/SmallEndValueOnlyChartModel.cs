/*
 * Makes a chart that shows no plotted data: it builds a bare, borderless PlotModel without a
 * legend or padding. The generatePlotModel override only creates this model and never calls
 * addDatapoints. addDatapoints throws InvalidOperationException, so any code path that does reach
 * it fails at once.
 */
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using System;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallEndValueOnlyChartModel : SmallChartModel
    {

        public SmallEndValueOnlyChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
        }

        protected override void generatePlotModel()
        {
            _smallPlotModel = new PlotModel
            {
                SubtitleFont = "Segoe UI",
                PlotMargins = new OxyThickness(double.NaN),
                PlotAreaBorderThickness = new OxyThickness(0),
                IsLegendVisible = false,
                Padding = new OxyThickness(0)
            };
        }

        protected override void addDatapoints(PlotModel plotmodel)
        {
            throw new InvalidOperationException();
        }
    }
}
