// Stand-in for OxyPlot.Wpf (the WPF control of OxyPlot), which no package registry serves here.
// Only the members the project calls: PlotView with its Model, InvalidatePlot, IsMouseWheelEnabled and
// DefaultTrackerTemplate (the rest comes from the WPF Control it derives from). It draws nothing.
using System.Windows;
using System.Windows.Controls;
using OxyPlot;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null));

        public static readonly DependencyProperty IsMouseWheelEnabledProperty =
            DependencyProperty.Register(nameof(IsMouseWheelEnabled), typeof(bool), typeof(PlotView), new PropertyMetadata(true));

        public static readonly DependencyProperty DefaultTrackerTemplateProperty =
            DependencyProperty.Register(nameof(DefaultTrackerTemplate), typeof(ControlTemplate), typeof(PlotView), new PropertyMetadata(null));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public bool IsMouseWheelEnabled
        {
            get { return (bool)GetValue(IsMouseWheelEnabledProperty); }
            set { SetValue(IsMouseWheelEnabledProperty, value); }
        }

        public ControlTemplate DefaultTrackerTemplate
        {
            get { return (ControlTemplate)GetValue(DefaultTrackerTemplateProperty); }
            set { SetValue(DefaultTrackerTemplateProperty, value); }
        }

        /// <summary>
        /// Asks the plot to be drawn again (with its data updated when updateData is true).
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (updateData)
            {
                ((IPlotModel)Model)?.Update(true);
            }

            InvalidateVisual();
        }
    }
}
