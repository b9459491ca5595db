namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    /// <summary>
    /// Marks a chart rectangle annotation (e.g. a pause) whose vertical extent follows the chart's Y range
    /// when the chart rescales (SmallChartModel.AdjustRectangleAnnotations).
    /// </summary>
    public interface IAdjustableRectangleAnnotation
    {
    }
}
