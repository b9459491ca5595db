/*
 * Sizes an ECG chart in physical units, using a fixed 2.5 cm per second sweep. Pixels per
 * centimetre come from 96 DPI, divided by the main view model's WindowScale unless the chart is a
 * printout. A set of fixed centimetre offsets, and a 5 cm plot height, are exposed as pixel values
 * for binding. All of these are computed getters, so bound views only update after
 * RefreshECGPlotSize raises their change notifications. The axes add a light grid, millisecond
 * time labels and a fixed −2.5 to 2.5 value range.
 */
using Evvanor.Common;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using OxyPlot;
using OxyPlot.Axes;
using System.Windows;

namespace Evvanor.VR.ViewModel.Models.ChartModels
{
    public class SmallECGChartModel : SmallLineAreaChartModel
    {
        /// <summary>
        /// Choosing print output switches WindowScale to unscaled pixels. As a plain field it
        /// raises no notification, so RefreshECGPlotSize must follow a change.
        /// </summary>
        public bool IsPrintOut = false;


        /// <summary>
        /// Converts a pixel width to seconds of signal: at WindowScale 1, 945 px / ≈37.8 px per cm
        /// = 25 cm, and 25 cm / 2.5 cm/s = 10 s.
        /// </summary>
        public static double GetChartTimeSpan(double chartPxWidth)
        {
            return chartPxWidth / CmToPxScaled / CmPerSec;
        }

        /// <summary>
        /// 96 px per inch divided by 2.54 cm per inch gives ≈37.8 px per cm.
        /// </summary>
        public static double CmToPx {
            get { return (96 / 2.54); }
        }

        public static double CmToPxScaled
        {
            // Reads the main view model's current scale on every call, so results change with the
            // window scale without any cached state.
            get { return CmToPx / InstanceFactory.GetInstance<MainViewModel>(null).WindowScale; }
        }

        public static double CmPerSec
        {
            get { return 2.5; }
        }

        public SmallECGChartModel(Statistic statistic, bool isPlotManipulationEnabled = false, bool isPlotMouseWheelEnabled = false) : base(statistic, isPlotManipulationEnabled, isPlotMouseWheelEnabled)
        {
        }

        /// <summary>
        /// Mouse wheel is always off for this chart, whatever the constructor was given.
        /// </summary>
        public override bool IsPlotMouseWheelEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Despite its name, this is pixels per centimetre, not the main view model's window scale.
        /// </summary>
        public double WindowScale
        {
            get
            {
                if (IsPrintOut)
                {
                    return SmallECGChartModel.CmToPx;
                }
                return SmallECGChartModel.CmToPxScaled;
            }
        }

        /// <summary>
        /// Each of the following getters is a fixed centimetre offset times pixels per centimetre.
        /// For example, this one is −0.5 cm, ≈ −18.9 px at scale 1.
        /// </summary>
        public double X11
        {
            get
            {
                
                return -0.5 * WindowScale;
            }
        }
        public double X12
        {
            get
            {
                return -0.3 * WindowScale;
            }
        }
        public double X13
        {
            get
            {
                return -0.31 * WindowScale;
            }
        }
        public double X14
        {
            get
            {
                return 0.3 * WindowScale;
            }
        }
        public double X15
        {
            get
            {
                return 0.29 * WindowScale;
            }
        }
        public double X21
        {
            get
            {
                return -0.29 * WindowScale;
            }
        }
        public double X22
        {
            get
            {
                return -0.3 * WindowScale;
            }
        }
        public double X23
        {
            get
            {
                return 0.31 * WindowScale;
            }
        }
        public double X24
        {
            get
            {
                return 0.3 * WindowScale;
            }
        }
        public double X25
        {
            get
            {
                return 0.5 * WindowScale;
            }
        }

        public double Y11
        {
            get
            {
                return 0;
            }
        }
        public double Y12
        {
            get
            {
                return 0;
            }
        }
        public double Y13
        {
            get
            {
                return -1 * WindowScale;
            }
        }
        public double Y14
        {
            get
            {
                return -1 * WindowScale;
            }
        }
        public double Y15
        {
            get
            {
                return 0;
            }
        }
        public double Y21
        {
            get
            {
                return 0;
            }
        }
        public double Y22
        {
            get
            {
                return -1 * WindowScale;
            }
        }
        public double Y23
        {
            get
            {
                return -1 * WindowScale;
            }
        }
        public double Y24
        {
            get
            {
                return 0;
            }
        }
        public double Y25
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 5 cm tall, so the 5-unit Y range from −2.5 to 2.5 gets one unit per centimetre.
        /// </summary>
        public double PlotHeight
        {
            get
            {
                return 5 * WindowScale;
            }
        }

        /// <summary>
        /// Call this after the main view model's scale or IsPrintOut changes. Every offset,
        /// PlotHeight and WindowScale are recomputed on read, but bindings only re-read them on
        /// these notifications.
        /// </summary>
        public void RefreshECGPlotSize()
        {
            RaisePropertyChanged("X11");
            RaisePropertyChanged("X12");
            RaisePropertyChanged("X13");
            RaisePropertyChanged("X14");
            RaisePropertyChanged("X15");
            RaisePropertyChanged("X21");
            RaisePropertyChanged("X22");
            RaisePropertyChanged("X23");
            RaisePropertyChanged("X24");
            RaisePropertyChanged("X25");
            RaisePropertyChanged("Y11");
            RaisePropertyChanged("Y12");
            RaisePropertyChanged("Y13");
            RaisePropertyChanged("Y14");
            RaisePropertyChanged("Y15");
            RaisePropertyChanged("Y21");
            RaisePropertyChanged("Y22");
            RaisePropertyChanged("Y23");
            RaisePropertyChanged("Y24");
            RaisePropertyChanged("Y25");
            RaisePropertyChanged("PlotHeight");
            RaisePropertyChanged("WindowScale");
        }


        protected override DateTimeAxis createDateTimeAxis()
        {
            DateTimeAxis axis = base.createDateTimeAxis();
            axis.MajorGridlineStyle = LineStyle.Solid;
            axis.MinorGridlineStyle = LineStyle.Solid;
            axis.MajorGridlineColor = OxyColor.FromRgb(233, 233, 233);
            axis.MinorGridlineColor = OxyColor.FromRgb(233, 233, 233);
            axis.AxisDistance = -15;
            axis.TickStyle = TickStyle.None;
            // Labels show milliseconds, as in "12:03:07.250", since one second spans only 2.5 cm.
            axis.LabelFormatter += (double d) => { return OxyPlot.Axes.DateTimeAxis.ToDateTime(d).ToString("HH:mm:ss.fff"); };
            return axis;
        }

        protected override LinearAxis createYAxis()
        {
            LinearAxis axis = base.createYAxis();
            axis.Minimum = -2.5;
            axis.Maximum = 2.5;
            axis.MajorStep = 0.5;
            // A font size of 0.1 makes the value labels practically invisible while the axis still
            // sets the range and grid spacing.
            axis.FontSize = 0.1;
            axis.AxisDistance = -15;
            return axis;
        }

        protected override bool HasTransparentPauses
        {
            get
            {
                return true;
            }
        }
    }
}
